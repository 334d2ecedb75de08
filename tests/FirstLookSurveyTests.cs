/*
 * Exercises FirstLookClient against the server fixture from FirstLookTest. It covers counter and
 * duration events, survey trigger events with their native, browser and no-survey callbacks,
 * feedback surveys, answer storage, page submission, the browser overlay URL, player claims and
 * lenient JSON reading. Most tests first sign in anonymously and start a session through
 * SignedInWithSession. They then check the client's callbacks and return values, or the server's
 * per-account State. The last test swaps in a FakeTransport with a fixed body so that empty and
 * malformed JSON reach the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendezo.FirstLook;
using Fendezo.FirstLook.Models;
using Fendezo.FirstLook.Transport;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class FirstLookSurveyTests : FirstLookTest
    {
        public FirstLookSurveyTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Authenticates anonymously and starts the session in one call and asserts success, so the
        /// client can post events that need a session; without a session, the counter post in the
        /// first test is expected to return false.
        /// </summary>
        private async Task<FirstLookClient> SignedInWithSession()
        {
            var client = Start();
            Assert.True((await client.AuthenticateAndStartSessionAsync(FirstLookAuthRequest.Anonymous())).Success);
            return client;
        }

        /// <summary>
        /// The third level_complete post is the one that offers native survey 101, tutorial_done
        /// offers nothing, and boss_defeated offers browser survey 102, so afterwards both surveys
        /// have been triggered for this client.
        /// </summary>
        private static async Task OfferAllSurveys(FirstLookClient client)
        {
            foreach (var name in new[] { "level_complete", "level_complete", "level_complete", "tutorial_done", "boss_defeated" })
                await client.PostSurveyTriggerEventAsync(name);
        }

        [Fact]
        public async Task CounterEventsAddUpWithTheirBuildVersion()
        {
            var client = Start();
            await client.AuthenticateAsync(FirstLookAuthRequest.Anonymous());
            // Without a session the post returns false and adds nothing: the final total of 5
            // comes from 2 + 3 + 1 only.
            Assert.False(await client.PostCounterEventAsync("kills", 1));
            await client.StartSessionAsync();

            Assert.True(await client.PostCounterEventAsync("kills", 2));
            Assert.Equal("1.0", Server.State.LastBuildVersion(Account(client)));
            client.OverrideBuildVersion("2.0-beta");
            Assert.True(await client.PostCounterEventAsync("kills", 3));
            Assert.Equal("2.0-beta", Server.State.LastBuildVersion(Account(client)));
            // A whitespace-only override is not used; the server records "1.0" again, the same
            // default checked after the first post.
            client.OverrideBuildVersion(" ");
            // "Kills" adds to the same "kills" counter, so counter names match case-insensitively
            // and the total is 2 + 3 + 1 = 5.
            Assert.True(await client.PostCounterEventAsync("Kills", 1));
            Assert.Equal("1.0", Server.State.LastBuildVersion(Account(client)));
            Assert.Equal(5, Server.State.Counters(Account(client))["kills"]);
        }

        [Fact]
        public async Task DurationEventsStartOnceAndEndOnce()
        {
            var client = await SignedInWithSession();
            Assert.True(await client.StartDurationEventAsync("boss"));
            // Duration names ignore case too, so "Boss" counts as already started, and a second
            // end of the same event returns false.
            Assert.False(await client.StartDurationEventAsync("Boss"));
            Assert.True(await client.EndDurationEventAsync("boss"));
            Assert.False(await client.EndDurationEventAsync("boss"));
        }

        [Fact]
        public async Task TriggerEventsOfferNativeBrowserOrNoSurvey()
        {
            var client = await SignedInWithSession();
            var native = new List<FirstLookSurveyData>();
            var browser = new List<string>();
            var none = new List<FirstLookSurveyChannel>();
            client.OnNewNativeSurveyAvailable += native.Add;
            client.OnNewBrowserSurveyAvailable += browser.Add;
            client.OnNoSurveyAvailable += none.Add;

            // Trigger names ignore case; the first two posts each raise OnNoSurveyAvailable on the
            // Triggered channel and the third offers a native survey.
            await client.PostSurveyTriggerEventAsync("Level_Complete");
            await client.PostSurveyTriggerEventAsync("level_complete");
            Assert.Equal(new[] { FirstLookSurveyChannel.Triggered, FirstLookSurveyChannel.Triggered }, none);
            Assert.True(await client.PostSurveyTriggerEventAsync("LEVEL_COMPLETE"));
            Assert.Equal((101, "page-1"), (native.Single().Survey.Id, native.Single().SurveyPage.Id));
            // Offering a native survey makes it the client's active survey.
            Assert.Equal(101, client.ActiveSurveyId);

            // A browser survey arrives only as an id string passed to OnNewBrowserSurveyAvailable,
            // not as survey data.
            await client.PostSurveyTriggerEventAsync("boss_defeated");
            Assert.Equal("3f6c2a10-0b1e-4c1a-9a51-102000000102", browser.Single());
            await client.PostSurveyTriggerEventAsync("tutorial_done");
            // tutorial_done offers nothing, so only the none list grows, to three.
            Assert.Equal(3, none.Count);
            Assert.Single(native);
            Assert.Single(browser);
        }

        [Fact]
        public async Task TriggeredSurveysListOfferedOnesForTheClient()
        {
            var client = await SignedInWithSession();
            var browser = new List<string>();
            client.OnNewBrowserSurveyAvailable += browser.Add;
            await OfferAllSurveys(client);
            // Dropped so that the only entry checked below comes from
            // GetLatestTriggeredSurveyAsync.
            browser.Clear();

            // Newest first: 102 was triggered after 101. The optional argument caps the list, here
            // at one entry.
            Assert.Equal(new[] { 102, 101 }, (await client.GetTriggeredSurveysAsync()).Select(s => s.Survey.Id));
            Assert.Equal(new[] { 102 }, (await client.GetTriggeredSurveysAsync(1)).Select(s => s.Survey.Id));
            // Fetching the latest triggered survey raises the browser callback again for survey
            // 102.
            Assert.True(await client.GetLatestTriggeredSurveyAsync());
            Assert.Equal("3f6c2a10-0b1e-4c1a-9a51-102000000102", browser.Single());
        }

        [Fact]
        public async Task FeedbackSurveyIsOffered()
        {
            var client = await SignedInWithSession();
            FirstLookSurveyData feedback = null;
            client.OnNewFeedbackSurveyAvailable += data => feedback = data;
            Assert.True(await client.GetFeedbackSurveyAsync());
            // Survey 104 is the feedback survey; its page has two questions.
            Assert.Equal((104, 2), (feedback.Survey.Id, feedback.SurveyPage.Questions.Count));
            Assert.True(feedback.SurveyPage.Questions[0].Config.Required);
        }

        [Fact]
        public async Task SurveyAnswersAreKeptAndPagesWalkedToTheEnd()
        {
            var client = await SignedInWithSession();
            await OfferAllSurveys(client);
            var answers = new Dictionary<string, FirstLookSurveyResultAnswer>
            {
                ["number"] = new FirstLookSurveyResultAnswer { AnswerInt = 2, AnswerText = "ignored" },
                ["text"] = new FirstLookSurveyResultAnswer { AnswerText = "faster" },
                ["list"] = new FirstLookSurveyResultAnswer { AnswerArray = new List<string> { "a", "b" } },
                ["none"] = null,
            };
            // The server stores each answer as a string: the int wins over text ("2", not
            // "ignored"), text is kept as given, arrays join with commas, and a null answer
            // becomes an empty string.
            Assert.True(await client.SubmitPartialSurveyResponseAsync(101, answers));
            Assert.Equal(new Dictionary<string, string> { ["number"] = "2", ["text"] = "faster", ["list"] = "a,b", ["none"] = "" },
                Server.State.Answers(Account(client), 101));

            int failed = 0, submitted = 0;
            FirstLookSurveyPage next = null;
            client.OnSurveySubmitFailed += () => failed++;
            client.OnSurveySubmitted += () => submitted++;
            client.OnNewSurveyPageAvailable += page => next = page;
            // An empty answer to q-enjoying is rejected: the call returns false and
            // OnSurveySubmitFailed fires.
            Assert.False(await client.SubmitSurveyPageAsync(101, "page-1", new Dictionary<string, FirstLookSurveyResultAnswer> { ["q-enjoying"] = new FirstLookSurveyResultAnswer() }));
            Assert.Equal(1, failed);

            var firstPage = new Dictionary<string, FirstLookSurveyResultAnswer> { ["q-enjoying"] = new FirstLookSurveyResultAnswer { AnswerInt = 1 } };
            // A valid first page returns true and raises OnNewSurveyPageAvailable with page-2.
            Assert.True(await client.SubmitSurveyPageAsync(101, "page-1", firstPage));
            Assert.Equal("page-2", next.Id);
            // Submitting the last page with no answers finishes the survey: OnSurveySubmitted
            // fires once, ActiveSurveyId clears, and 101 drops out of the triggered list.
            Assert.True(await client.SubmitSurveyPageAsync(101, "page-2", new Dictionary<string, FirstLookSurveyResultAnswer>()));
            Assert.Equal(1, submitted);
            Assert.Null(client.ActiveSurveyId);
            Assert.Equal(new[] { 102 }, (await client.GetTriggeredSurveysAsync()).Select(s => s.Survey.Id));

            // After DestroyDriver a fresh client completes survey 101 without being offered it
            // first. The three level_complete posts that would normally offer it then each raise
            // OnNoSurveyAvailable, so a finished survey is not offered again.
            DestroyDriver();
            var finishedFirst = await SignedInWithSession();
            var none = new List<FirstLookSurveyChannel>();
            finishedFirst.OnNoSurveyAvailable += none.Add;
            Assert.True(await finishedFirst.SubmitSurveyPageAsync(101, "page-1", firstPage));
            Assert.True(await finishedFirst.SubmitSurveyPageAsync(101, "page-2", new Dictionary<string, FirstLookSurveyResultAnswer>()));
            for (var i = 0; i < 3; i++) Assert.True(await finishedFirst.PostSurveyTriggerEventAsync("level_complete"));
            Assert.Equal(3, none.Count);
        }

        [Fact]
        public async Task BrowserOverlayOpensTheClientUrlWithTheToken()
        {
            var client = Start();
            var token = (await client.AuthenticateAsync(FirstLookAuthRequest.Anonymous())).JwtToken;
            // The logged OpenURL joins the server URL, an auth path carrying the JWT from
            // authentication, and the survey route for the given id.
            client.ActivateSurveyBrowserOverlay("uuid-1");
            Assert.Contains($"[Application] OpenURL {Server.Url}/auth/client/{token}?route=/client/survey/v2/uuid-1?source=unity", Logs);
            // A whitespace-only id opens nothing, so one OpenURL log remains.
            client.ActivateSurveyBrowserOverlay(" ");
            Assert.Single(Logs, log => log.Contains("OpenURL"));
        }

        [Fact]
        public async Task PlayerClaimGivesAUrlAndAPngQrCode()
        {
            var client = await SignedInWithSession();
            string url = null, qr = null;
            // The callback receives the claim URL and the QR image as a data URI.
            client.OnPlayerClaimAvailable += (u, q) => (url, qr) = (u, q);
            Assert.True(await client.GetPlayerClaimAsync());
            Assert.StartsWith("http://127.0.0.1:5000/claim/", url);
            Assert.StartsWith("data:image/png;base64,", qr);
            // Substring(22) skips the 22-character "data:image/png;base64," prefix; the decoded
            // bytes must begin with the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(qr.Substring(22)).Take(4));
        }

        [Fact]
        public void LenientConvertersReadLooseValues()
        {
            // Every value is loose: a string id, a null game_id, a fractional page_index, a
            // non-numeric response_id, numbers and strings for booleans, and an object for icon.
            var response = JsonConvert.DeserializeObject<FirstLookSurveyPageResponse>(
                "{\"survey\":{\"id\":\"12\",\"game_id\":null},\"page_index\":2.5,\"response_id\":\"x\",\"page\":{\"questions\":[" +
                "{\"config\":{\"scale\":\"5\",\"required\":1,\"multiple\":\"true\",\"other\":\"yes\",\"max_selections\":3.0,\"icon\":{\"a\":1}}},{\"config\":null}]}}");
            // "12" reads as 12, null game_id as 0, 2.5 as 2, and "x" falls back to -1.
            Assert.Equal((12, 0, 2, -1), (response.Survey.Id, response.Survey.GameId, response.PageIndex, response.ResponseId));
            var config = response.Page.Questions[0].Config;
            // "5" gives 5, 1 and "true" give true, "yes" gives false, 3.0 gives 3, and the icon
            // object is kept as its raw JSON text.
            Assert.Equal((5, true, true, false, 3, "{\"a\":1}"), (config.Scale, config.Required, config.Multiple, config.Other, config.MaxSelections, config.Icon));
            // A null config still reads as a config, with scale -1.
            Assert.Equal(-1, response.Page.Questions[1].Config.Scale);
            // An array in place of the config object is not tolerated and throws.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<FirstLookSurveyQuestion>("{\"config\":[1]}"));
        }

        [Fact]
        public async Task EmptyOrMalformedSurveyBodiesMeanNoSurvey()
        {
            var body = "{\"jwt_token\":\"token\"}";
            // The fake transport answers every request with status 200 and whatever body holds at
            // call time, because the lambda captures the variable. The first body therefore serves
            // as the authentication reply. No session is started.
            var client = Start(transport: new FakeTransport(_ => new FirstLookHttpResponse { StatusCode = 200, Body = body }));
            await client.AuthenticateAsync(FirstLookAuthRequest.Anonymous());
            var none = new List<FirstLookSurveyChannel>();
            client.OnNoSurveyAvailable += none.Add;

            // A "null" body means no survey: GetFeedbackSurveyAsync still returns true but raises
            // OnNoSurveyAvailable on Feedback, and GetTriggeredSurveysAsync returns an empty list
            // without raising anything.
            body = "null";
            Assert.True(await client.GetFeedbackSurveyAsync());
            Assert.Empty(await client.GetTriggeredSurveysAsync());
            // With truncated JSON each of the next three calls returns false and still raises
            // OnNoSurveyAvailable on its own channel, giving the four entries checked last.
            body = "{\"survey\": [";
            Assert.False(await client.PostSurveyTriggerEventAsync("level_complete"));
            Assert.False(await client.GetFeedbackSurveyAsync());
            Assert.False(await client.GetLatestTriggeredSurveyAsync());
            Assert.Equal(new[] { FirstLookSurveyChannel.Feedback, FirstLookSurveyChannel.Triggered, FirstLookSurveyChannel.Feedback, FirstLookSurveyChannel.Triggered }, none);
        }
    }
}
