/*
 * Lifecycle and runtime tests: the auto-lifecycle component driven the way the engine would
 * (fields set, then Start and OnApplicationQuit sent), session start and end, a cancelled start,
 * the offline queue and its recovery while the fixture's server is stopped and restarted, loss of
 * authentication, the retry policy read through private methods, and the frame interval for
 * flushing the queue. Queue processing moves forward only when a frame is simulated, either by
 * sending Update to the driver or by calling Tick, so tests that wait for recovery pump frames
 * while they poll.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fendezo.FirstLook;
using Fendezo.FirstLook.Transport;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FirstLookStartTests : FirstLookTest
    {
        /// <summary>
        /// The stub's Resources.Load reads this file, so writing it gives the lifecycle a settings
        /// asset to find when its own field is null.
        /// </summary>
        private static readonly string SettingsAsset = Path.Combine(System.AppContext.BaseDirectory, "Resources", "FirstLookSettings.json");

        public FirstLookStartTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>What the engine does: a GameObject with the component, its Inspector fields, then Start.</summary>
        private static Task<bool> RunLifecycle(out FirstLookAutoLifecycle lifecycle, out GameObject host, FirstLookSettings settings = null, FirstLookAuthMode mode = FirstLookAuthMode.Anonymous)
        {
            host = new GameObject("Game");
            lifecycle = host.AddComponent<FirstLookAutoLifecycle>();
            // The private fields are set by reflection, as the Inspector would; a null settings
            // field makes the lifecycle fall back to the asset.
            typeof(FirstLookAutoLifecycle).GetField("firstLookSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lifecycle, settings);
            typeof(FirstLookAutoLifecycle).GetField("authMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lifecycle, mode);
            var ready = new TaskCompletionSource<bool>();
            lifecycle.OnReady += ready.SetResult;
            host.SendMessage("Start");
            // The task holds the OnReady value; if OnReady is never raised, WaitAsync throws a
            // TimeoutException after 15 seconds.
            return ready.Task.WaitAsync(System.TimeSpan.FromSeconds(15));
        }

        [Fact]
        public async Task AutoLifecycleLoadsSettingsSignsInAndEndsItsSessionOnQuit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsAsset));
            // Only apiUrl and gameSlug are written; every other field keeps the default of a new
            // FirstLookSettings.
            File.WriteAllText(SettingsAsset, JsonConvert.SerializeObject(new { apiUrl = Server.Url, gameSlug = "sample-game" }));
            try
            {
                Assert.True(await RunLifecycle(out var lifecycle, out var host));
                var client = lifecycle.Client;
                // The ended-session count is taken before quitting so the check is relative to
                // whatever the shared server state already holds.
                var ended = Server.State.EndedSessions(Account(client)).Count;
                Assert.True(client.IsSessionActive);

                host.SendMessage("OnApplicationQuit");
                // The session ends asynchronously after OnApplicationQuit, so the test polls until
                // it is inactive before counting.
                await Until(() => !client.IsSessionActive);
                Assert.Equal(ended + 1, Server.State.EndedSessions(Account(client)).Count);
                UnityEngine.Object.Destroy(host);
            }
            finally
            {
                // The asset is deleted even on failure, so tests that expect no settings asset
                // still see none.
                File.Delete(SettingsAsset);
            }
        }

        [Fact]
        public async Task AutoLifecycleIsNotReadyWithoutSettingsOrGameSlug()
        {
            // With no settings field and no asset the lifecycle reports false and logs the missing
            // settings.
            Assert.False(await RunLifecycle(out _, out _));
            Assert.Contains(Logs, log => log.Contains("Missing FirstLookSettings"));

            var settings = Settings();
            // A blank slug also makes the lifecycle report false, and its client stays
            // unauthenticated.
            settings.gameSlug = " ";
            Assert.False(await RunLifecycle(out var lifecycle, out _, settings));
            Assert.False(lifecycle.Client.IsAuthenticated);
        }

        [Fact]
        public async Task AutoLifecycleInSteamModeLogsItsErrorAndFallsBackToAnonymous()
        {
            // Steam mode has nothing to sign in with here, so the lifecycle logs an error, signs
            // in anonymously and still reports ready.
            Assert.True(await RunLifecycle(out var lifecycle, out _, Settings(), FirstLookAuthMode.Steam));
            Assert.Contains(Logs, log => log.Contains("Steam auth mode selected"));
            Assert.Equal(new[] { "anonymous" }, lifecycle.Client.GetLinkedPlatforms());
        }

        [Fact]
        public async Task SessionsStartAndEndOnTheServer()
        {
            var client = Start(store: NewStore());
            // Starting a session before any sign-in fails.
            Assert.False(await client.StartSessionAsync());

            var result = await client.AuthenticateAndStartSessionAsync(Fendezo.FirstLook.Models.FirstLookAuthRequest.Anonymous());
            Assert.True(result.Success);
            Assert.Equal(client.CurrentSessionId, result.SessionId);
            // A second start while a session is active succeeds and keeps the same session id.
            Assert.True(await client.StartSessionAsync());
            Assert.Equal(result.SessionId, client.CurrentSessionId);

            Assert.True(await client.EndSessionAsync());
            Assert.False(client.IsSessionActive);
            Assert.Single(Server.State.EndedSessions(Account(client)));
            // Ending a session when none is active fails.
            Assert.False(await client.EndSessionAsync());
        }

        [Fact]
        public async Task ACancelledSessionStartLeavesNoSessionBehind()
        {
            // Only the analytics route throws, and FakeTransport throws it synchronously; sign-in
            // gets a token, and the cancellation must surface from StartSessionAsync with no
            // session left marked active.
            var client = Start(transport: new FakeTransport(request => request.Url.EndsWith("/client/v0/analytics")
                ? throw new System.OperationCanceledException()
                : new FirstLookHttpResponse { StatusCode = 200, Body = "{\"jwt_token\":\"token\"}" }));
            Assert.True((await client.AuthenticateAsync(Fendezo.FirstLook.Models.FirstLookAuthRequest.Anonymous())).Success);

            await Assert.ThrowsAnyAsync<System.OperationCanceledException>(() => client.StartSessionAsync());
            Assert.False(client.IsSessionActive);
        }

        private async Task<FirstLookClient> SignedInWithSession(FirstLookSettings settings = null)
        {
            var client = Start(settings);
            Assert.True((await client.AuthenticateAndStartSessionAsync(Fendezo.FirstLook.Models.FirstLookAuthRequest.Anonymous())).Success);
            return client;
        }

        [Fact]
        public async Task DriverUpdateReplaysQueuedEventsAndDestroyResetsTheClient()
        {
            var client = await SignedInWithSession();
            bool started = false, completed = false;
            client.OnRecoveryStarted += () => started = true;
            client.OnRecoveryCompleted += () => completed = true;

            await Server.StopAsync();
            try
            {
                // With the server down, the event is still accepted (true) because it is queued,
                // and recovery starts.
                Assert.True(await client.PostCounterEventAsync("kills", 2));
                Assert.True(started);
            }
            finally
            {
                // Restarted with the same state, so the queued event reaches the same account.
                await Server.StartAsync();
            }

            var driver = GameObject.Find("FirstLookRuntimeDriver");
            // Each Update sent to the driver is a frame; with a one-frame interval, every one
            // tries to flush the queue until recovery completes.
            await Until(() => completed, () => driver.SendMessage("Update"));
            // The replayed event is counted once: 2 kills.
            Assert.Equal(2, Server.State.Counters(Account(client))["kills"]);

            driver.SendMessage("OnApplicationQuit");
            await Until(() => !client.IsSessionActive);
            Assert.Single(Server.State.EndedSessions(Account(client)));

            // Destroying the driver resets the singleton, so Instance becomes null.
            UnityEngine.Object.Destroy(driver);
            Assert.Null(FirstLookClient.Instance);
        }

        [Fact]
        public async Task QueuedRequestIsDroppedAfterMaxRetryAttempts()
        {
            var client = await SignedInWithSession();
            bool failed = false, completed = false;
            client.OnRecoveryFailed += () => failed = true;
            // Completion only counts once a failure was reported, so the wait ends on the recovery
            // that follows dropping the request.
            client.OnRecoveryCompleted += () => completed = failed;

            await Server.StopAsync();
            try
            {
                Assert.True(await client.PostCounterEventAsync("kills", 1));
                // The server stays down while Tick pumps retries; with delays of 0.01 to 0.05
                // seconds the attempts run out quickly, and the dropped event never reaches the
                // server.
                await Until(() => completed, client.Tick);
            }
            finally
            {
                await Server.StartAsync();
            }
            Assert.False(Server.State.Counters(Account(client)).ContainsKey("kills"));
        }

        [Fact]
        public async Task UnauthorizedClearsTheTokenAndForbiddenIsRaised()
        {
            var client = await SignedInWithSession();
            var lost = false;
            client.OnAuthenticationLost += () => lost = true;
            await Server.StopAsync();
            // A fresh state makes the server forget the account and its token, so the next event
            // gets 401: the client raises OnAuthenticationLost, clears its token and the post
            // fails.
            await Server.StartAsync(ServerFixture.NewState());

            Assert.False(await client.PostCounterEventAsync("kills", 1));
            Assert.True(lost);
            Assert.False(client.IsAuthenticated);

            DestroyDriver();
            var settings = Settings();
            // A slug the server does not know gives 403 on sign-in and raises
            // OnGameAccessForbidden.
            settings.gameSlug = "unknown-game";
            client = Start(settings);
            var forbidden = false;
            client.OnGameAccessForbidden += () => forbidden = true;
            var result = await client.AuthenticateAsync(Fendezo.FirstLook.Models.FirstLookAuthRequest.Anonymous());
            Assert.Equal(403, result.StatusCode);
            Assert.True(forbidden);
        }

        /// <summary>
        /// Calls a private instance method by name through reflection and casts its result.
        /// </summary>
        private static T Call<T>(FirstLookClient client, string method, params object[] arguments) =>
            (T)typeof(FirstLookClient).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, arguments);

        [Fact]
        public void RetryDelayDoublesUpToTheCapAndOnlyTransientFailuresRetry()
        {
            var settings = Settings();
            settings.initialRetryDelaySeconds = 2;
            settings.maxRetryDelaySeconds = 30;
            var client = Start(settings);
            // Worked through with initial 2 and cap 30: attempts 0 and 1 both give 2, then 4, 8
            // and 16, and attempt 5 would give 32 but is capped at 30.
            Assert.Equal(new[] { 2f, 2f, 4f, 8f, 16f, 30f }, new[] { 0, 1, 2, 3, 4, 5 }.Select(a => Call<float>(client, "CalculateRetryDelaySeconds", a)));

            // Status 0 (no reply), 408, 429 and server errors retry; other 4xx codes do not.
            var retried = new[] { 0, 408, 429, 500, 503, 400, 401, 404, 409 }
                .Where(status => Call<bool>(client, "ShouldRetry", new FirstLookHttpResponse { StatusCode = status }));
            Assert.Equal(new[] { 0, 408, 429, 500, 503 }, retried);
            // A network error retries even with status 200.
            Assert.True(Call<bool>(client, "ShouldRetry", new FirstLookHttpResponse { StatusCode = 200, IsNetworkError = true }));
        }

        [Fact]
        public async Task QueueIsFlushedOncePerIntervalOfFrames()
        {
            var settings = Settings();
            // With an interval of 3 frames, two ticks must not flush: the 300 ms wait gives a
            // flush time to finish, and only the third tick delivers the queued event.
            settings.queueFlushIntervalFrames = 3;
            var client = await SignedInWithSession(settings);
            var completed = false;
            client.OnRecoveryCompleted += () => completed = true;
            await Server.StopAsync();
            await client.PostCounterEventAsync("kills", 1);
            await Server.StartAsync();

            client.Tick();
            client.Tick();
            await Task.Delay(300);
            Assert.False(completed);
            client.Tick();
            await Until(() => completed);

            // With automatic queue processing off, six ticks, two full intervals, must flush
            // nothing.
            settings.autoStartQueueProcessing = false;
            await Server.StopAsync();
            await client.PostCounterEventAsync("kills", 1);
            await Server.StartAsync();
            completed = false;
            for (var i = 0; i < 6; i++)
                client.Tick();
            await Task.Delay(300);
            Assert.False(completed);
        }
    }
}
