/*
 * Sign-in tests, against the loopback server and against FakeTransport: every kind of auth request
 * with its route, payload and resulting account, the merge flow when a console account already
 * belongs to another player, locale detection from the culture and its request header, anonymous
 * identity kept in the file store across clients, and how error bodies become error codes. The
 * tests with FakeTransport check exactly what the client sends, while the server tests check what
 * it recorded, through ServerState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fendezo.FirstLook;
using Fendezo.FirstLook.Models;
using Fendezo.FirstLook.Transport;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class FirstLookSignInTests : FirstLookTest
    {
        public FirstLookSignInTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task EachSignInMethodReachesTheServerAndLinksItsPlatform()
        {
            var settings = Settings();
            var client = Start(settings);
            // The expected account keys show how the server names accounts: anonymous by the
            // client's UUID or a given id, Switch, PlayStation and Discord by the user id, and
            // Steam, Google, Xbox and Epic by their token.
            var signIns = new (FirstLookAuthRequest request, string account)[]
            {
                (FirstLookAuthRequest.Anonymous(), Account(client)),
                (FirstLookAuthRequest.Anonymous("given-id"), "anonymous:given-id"),
                (FirstLookAuthRequest.Steam("steam-ticket", 480), "steam:steam-ticket"),
                (FirstLookAuthRequest.GoogleIdToken("google-token"), "google:google-token"),
                (FirstLookAuthRequest.Platform("switch", "switch-ticket", "switch-user"), "switch:switch-user"),
                (FirstLookAuthRequest.PlayStation("psn-code", "psn-user"), "playstation:psn-user"),
                (FirstLookAuthRequest.Xbox("xsts-token"), "xbox:xsts-token"),
                (FirstLookAuthRequest.Discord("discord-token", "discord-user"), "discord:discord-user"),
                (FirstLookAuthRequest.Epic("epic-token"), "epic:epic-token"),
            };
            foreach (var (request, account) in signIns)
            {
                // Each sign-in must succeed, make the server create that account's counters and
                // add its platform (the key before the colon) to the linked list.
                var result = await client.AuthenticateAsync(request);
                Assert.True(result.Success, account);
                Assert.NotNull(Server.State.Counters(account));
                Assert.Contains(account.Split(':')[0], client.GetLinkedPlatforms());
            }
            // Steam, Google and Switch each passed the check inside the loop yet are missing here,
            // so the list is not simply every platform signed in so far.
            Assert.Equal(new[] { "anonymous", "playstation", "xbox", "discord", "epic" }, client.GetLinkedPlatforms());

            // The same Steam ticket with app id 999 instead of 480 is refused with the
            // AttemptAnonymous code.
            var steam = await client.AuthenticateAsync(FirstLookAuthRequest.Steam("steam-ticket", 999));
            Assert.Equal(FirstLookClientErrorCode.AttemptAnonymous, steam.Code);

            // With an empty slug, the four requests that go to /client/v1/auth and carry game_slug
            // are refused with status 0 and an error naming gameSlug, while Epic, whose payload
            // has no slug, still succeeds.
            settings.gameSlug = "";
            foreach (var request in new[] { FirstLookAuthRequest.Anonymous(), FirstLookAuthRequest.Steam("t", 480), FirstLookAuthRequest.GoogleIdToken("g"), FirstLookAuthRequest.Platform("switch", "t") })
            {
                var refused = await client.AuthenticateAsync(request);
                Assert.Equal((false, 0), (refused.Success, refused.StatusCode));
                Assert.Contains("gameSlug", refused.Error);
            }
            Assert.True((await client.AuthenticateAsync(FirstLookAuthRequest.Epic("epic-token"))).Success);
        }

        [Fact]
        public async Task ConsoleSignInOfAnotherPlayersAccountAsksForAMerge()
        {
            // The first player scores 4 kills and links Xbox user "xbox-user"; destroying the
            // driver resets the singleton, and the next Start uses a new store and so a new
            // anonymous account.
            var first = Start();
            await first.AuthenticateAndStartSessionAsync(FirstLookAuthRequest.Anonymous());
            await first.PostCounterEventAsync("kills", 4);
            await first.AuthenticateAsync(FirstLookAuthRequest.Xbox("xsts-1", "xbox-user"));
            var firstAccount = Account(first);
            DestroyDriver();

            var client = Start();
            await client.AuthenticateAndStartSessionAsync(FirstLookAuthRequest.Anonymous());
            await client.PostCounterEventAsync("kills", 1);
            FirstLookMergeConflict conflicts = null, combined = null;
            // The handler gets the other account's values and the combined ones: 4 kills there and
            // 1 here give conflicts "4" and combined "5".
            client.OnAccountMergeRequired += (c, d) => (conflicts, combined) = (c, d);
            var result = await client.AuthenticateAsync(FirstLookAuthRequest.Xbox("xsts-2", "xbox-user"));
            Assert.True(result.MergeRequired);
            Assert.Equal("4", conflicts.Stats["kills"]);
            Assert.Equal("5", combined.Stats["kills"]);
            // Until it is resolved, the server holds a pending merge listing the old anonymous
            // account and the Xbox account.
            Assert.Equal(new[] { firstAccount, "xbox:xbox-user" }, Server.State.PendingMerge(Account(client)));

            // Resolving the merge must give the client a new token, read from the overlay URL
            // before and after.
            var tokenBefore = OverlayToken(client);
            Assert.True(await client.ResolveMergeConflictAsync(combined));
            Assert.NotEqual(tokenBefore, OverlayToken(client));
            Assert.Null(Server.State.PendingMerge(Account(client)));
            // After the merge both accounts report the same counters, and a later event still
            // posts with the new token.
            Assert.Equal(Server.State.Counters(Account(client)), Server.State.Counters(firstAccount));
            Assert.True(await client.PostCounterEventAsync("kills", 1));
        }

        /// <summary>The token the client sends, as the browser overlay's URL carries it.</summary>
        private string OverlayToken(FirstLookClient client)
        {
            client.ActivateSurveyBrowserOverlay("survey");
            // The stub's OpenURL only logs the URL, so the newest OpenURL log line holds the
            // overlay address; the token is the part from "/auth/client/" to the end.
            var url = Logs.Last(log => log.Contains("OpenURL"));
            return url.Substring(url.IndexOf("/auth/client/", StringComparison.Ordinal));
        }

        private static FirstLookLocale Detect(string uiCulture, string culture = "")
        {
            // Both cultures are saved and restored in finally so the change cannot leak into other
            // tests; an empty name gives the invariant culture.
            var (ui, current) = (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture);
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo(uiCulture);
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                return FirstLookLocaleHelper.DetectSystemLocale();
            }
            finally
            {
                (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture) = (ui, current);
            }
        }

        [Fact]
        public async Task LocaleComesFromTheCultureAndSetLocaleChangesTheHeader()
        {
            var ui = CultureInfo.CurrentUICulture;
            // The locale is read when the client starts, so pt-BR only needs to be set around
            // Start; the client keeps PT after the culture is restored.
            CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
            FirstLookClient client;
            try
            {
                client = Start();
            }
            finally
            {
                CultureInfo.CurrentUICulture = ui;
            }
            Assert.Equal(FirstLookLocale.PT, client.Locale);
            await client.AuthenticateAsync(FirstLookAuthRequest.Anonymous());
            Assert.Equal("pt", Server.LastLocale);

            // SetLocale changes the Frontend-Locale header on the next request, from "pt" to
            // "zh-TW".
            client.SetLocale(FirstLookLocale.ZH_TW);
            await client.AuthenticateAsync(FirstLookAuthRequest.Anonymous());
            Assert.Equal("zh-TW", Server.LastLocale);
        }

        /// <summary>
        /// The cases show: only es-ES and pt-PT keep a regional locale, other Spanish and
        /// Portuguese regions fall back to the language; Hong Kong and the Traditional script give
        /// ZH_TW, zh-CN gives ZH; a region such as Austria is dropped; an invariant UI culture
        /// falls back to the current culture (fr-FR gives FR); and both invariant give EN.
        /// </summary>
        [Theory]
        [InlineData("es-ES", "", FirstLookLocale.ES_ES)]
        [InlineData("es-MX", "", FirstLookLocale.ES)]
        [InlineData("pt-PT", "", FirstLookLocale.PT_PT)]
        [InlineData("zh-HK", "", FirstLookLocale.ZH_TW)]
        [InlineData("zh-Hant", "", FirstLookLocale.ZH_TW)]
        [InlineData("zh-CN", "", FirstLookLocale.ZH)]
        [InlineData("de-AT", "", FirstLookLocale.DE)]
        [InlineData("", "fr-FR", FirstLookLocale.FR)]
        [InlineData("", "", FirstLookLocale.EN)]
        public void CultureNamesMapToLocales(string uiCulture, string culture, FirstLookLocale expected)
        {
            Assert.Equal(expected, Detect(uiCulture, culture));
        }

        [Fact]
        public async Task AnonymousIdentitySurvivesANewClient()
        {
            // Naming the store "player" makes both clients use the same file, so the second must
            // load the first one's UUID.
            var client = Start(store: NewStore("player"));
            var uuid = client.GetUserUUID();
            await client.AuthenticateAndStartSessionAsync(FirstLookAuthRequest.Anonymous());
            await client.PostCounterEventAsync("kills", 2);
            DestroyDriver();

            var store = NewStore("player");
            client = Start(store: store);
            Assert.Equal(uuid, client.GetUserUUID());
            await client.AuthenticateAndStartSessionAsync(FirstLookAuthRequest.Anonymous());
            await client.PostCounterEventAsync("kills", 3);
            // Both sessions count toward one account: 2 kills then 3 kills give 5.
            Assert.Equal(5, Server.State.Counters("anonymous:" + uuid)["kills"]);

            // A blank UUID is rejected and the stored one stays as it was.
            Assert.False(store.SaveUuid(" "));
            Assert.Equal(uuid, store.LoadUuid());
            // With the stored UUID cleared, the next client must make a different one.
            store.ClearUuid();
            DestroyDriver();
            Assert.NotEqual(uuid, Start(store: store).GetUserUUID());
        }

        [Fact]
        public async Task EachMethodSendsItsPayloadToItsRoute()
        {
            // Every request gets a 200 reply holding a token, so each sign-in succeeds without the
            // server; the server URL only forms the expected request URLs.
            var transport = new FakeTransport(_ => new FirstLookHttpResponse { StatusCode = 200, Body = "{\"jwt_token\":\"token\"}" });
            var client = Start(transport: transport);
            var uuid = client.GetUserUUID();
            // The /client/v1/auth payloads carry game_slug, and Platform sends platform_user_id as
            // null when none is given; the v0 routes carry the client's UUID instead, with a blank
            // Discord user id left out while Epic's "u" is sent.
            var expected = new (FirstLookAuthRequest request, string route, object payload)[]
            {
                (FirstLookAuthRequest.Anonymous(), "/client/v1/auth", new { game_slug = "sample-game", anon_id = uuid }),
                (FirstLookAuthRequest.Steam("t", 480), "/client/v1/auth", new { game_slug = "sample-game", ticket = "t", app_id = 480 }),
                (FirstLookAuthRequest.GoogleIdToken("g"), "/client/v1/auth", new { game_slug = "sample-game", id_token = "g" }),
                (FirstLookAuthRequest.Platform("switch", "t"), "/client/v1/auth", new { game_slug = "sample-game", platform = "switch", ticket = "t", platform_user_id = (string)null }),
                (FirstLookAuthRequest.PlayStation("c", "u"), "/api/client/v0/auth/playstation", new { uuid, ticket = "c", platform_user_id = "u" }),
                (FirstLookAuthRequest.Xbox("x"), "/api/client/v0/auth/xbox", new { uuid, ticket = "x" }),
                (FirstLookAuthRequest.Discord("d", " "), "/api/client/v0/auth/discord", new { uuid, ticket = "d" }),
                (FirstLookAuthRequest.Epic("e", "u"), "/api/client/v0/auth/epic", new { uuid, ticket = "e", platform_user_id = "u" }),
            };
            foreach (var (request, route, payload) in expected)
            {
                await client.AuthenticateAsync(request);
                var sent = transport.Requests.Last();
                Assert.Equal(Server.Url + route, sent.Url);
                // Both sides are serialised to JSON text, so property names, values and their
                // order must all match.
                Assert.Equal(JsonConvert.SerializeObject(payload), JsonConvert.SerializeObject(sent.Body));
            }
        }

        /// <summary>
        /// Only a JSON body whose code is a known name yields a code: HTML, an unknown name, the
        /// number 0 and an empty body all leave Code null, while Success stays false and the status
        /// stays 400.
        /// </summary>
        [Theory]
        [InlineData("<html>bad gateway</html>", null)]
        [InlineData("{\"code\":\"SomethingElse\"}", null)]
        [InlineData("{\"code\":0}", null)]
        [InlineData("", null)]
        [InlineData("{\"code\":\"AttemptAnonymous\"}", FirstLookClientErrorCode.AttemptAnonymous)]
        public async Task ErrorCodeIsReadOnlyFromAKnownCodeString(string body, FirstLookClientErrorCode? code)
        {
            var client = Start(transport: new FakeTransport(_ => new FirstLookHttpResponse { StatusCode = 400, Body = body }));
            var result = await client.AuthenticateAsync(FirstLookAuthRequest.Steam("t", 480));
            Assert.Equal((false, 400, code), (result.Success, result.StatusCode, result.Code));
        }
    }
}
