/*
 * Shared test setup: a fixture runs the real server on a loopback port with a state that outlives
 * restarts, and a base class gives each test settings aimed at that server, a private identity
 * folder, a log capture and teardown of the client's runtime driver. Every test class in the
 * FirstLook collection gets the same fixture instance, and the collection runs serially, because
 * the server state and the client singleton are shared. Tests call Start to initialise the client,
 * may stop and restart the server to simulate outages, and rely on Dispose to destroy the driver
 * so the next test can initialise again. FakeTransport lets a test answer requests itself without
 * the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Fendezo.FirstLook;
using Fendezo.FirstLook.Identity;
using Fendezo.FirstLook.Transport;
using FirstLookServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Hosts the API replacement on a free loopback port; it can be taken down and brought back with the same state.</summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public ServerFixture()
        {
            // Binding to port 0 lets the operating system pick a free port; the listener is
            // stopped straight away so the server can take that port in StartAsync.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        public string Url { get; }
        /// <summary>
        /// Loaded once per fixture, so counters, sessions and accounts build up across every test
        /// in the collection unless a test passes a fresh state.
        /// </summary>
        public ServerState State { get; private set; } = NewState();
        public string LastLocale { get; private set; }

        public static ServerState NewState() => ServerState.Load(Path.Combine(AppContext.BaseDirectory, "games.json"));

        public async Task StartAsync(ServerState state = null)
        {
            // A null argument keeps the current state, so a stop and start cycle resumes with the
            // same data; passing NewState() makes the server forget every account and token.
            State = state ?? State;
            _app = ServerHost.Create(new[] { "--urls", Url }, State);
            // Added after the host is built so it runs for every request and remembers the locale
            // header of the latest one, which the locale test reads back.
            _app.Use((context, next) =>
            {
                LastLocale = context.Request.Headers["Frontend-Locale"];
                return next(context);
            });
            await _app.StartAsync();
        }

        public async Task StopAsync()
        {
            // The app is disposed rather than only stopped because StartAsync builds a new one
            // each time.
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public Task InitializeAsync() => StartAsync();

        public Task DisposeAsync() => StopAsync();
    }

    /// <summary>
    /// Parallel runs would let tests share the client singleton and the static log event at the
    /// same moment, so they are run one at a time.
    /// </summary>
    [CollectionDefinition("FirstLook", DisableParallelization = true)]
    public sealed class FirstLookCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>The client is a singleton: each test starts its own and destroys the runtime driver after, as the engine would.</summary>
    [Collection("FirstLook")]
    public abstract class FirstLookTest : IDisposable
    {
        protected readonly ServerFixture Server;
        protected readonly List<string> Logs = new List<string>();
        /// <summary>
        /// A fresh folder per test instance, so identity files written by one test never reach
        /// another.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "firstlook-tests-" + Guid.NewGuid());

        protected FirstLookTest(ServerFixture server)
        {
            Server = server;
            // The log event is static, so the handler is removed in Dispose; otherwise earlier
            // tests would keep collecting later tests' logs.
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            // Logs can arrive from request tasks running on other threads, hence the lock.
            lock (Logs)
                Logs.Add(condition);
        }

        protected FirstLookSettings Settings()
        {
            var settings = ScriptableObject.CreateInstance<FirstLookSettings>();
            settings.apiUrl = Server.Url;
            settings.clientUrl = Server.Url;
            settings.gameSlug = "sample-game";
            settings.buildVersion = "1.0";
            // Very short retry delays and a one-frame flush interval keep outage and recovery
            // tests within the 15-second polling limit.
            settings.initialRetryDelaySeconds = 0.01f;
            settings.maxRetryDelaySeconds = 0.05f;
            settings.queueFlushIntervalFrames = 1;
            settings.requestTimeoutSeconds = 5;
            return settings;
        }

        /// <summary>
        /// Without a name each call gives a new file and so a new anonymous identity; tests pass
        /// the same name to reopen one identity.
        /// </summary>
        protected FirstLookFileIdentityStore NewStore(string name = null) =>
            new FirstLookFileIdentityStore(Path.Combine(_folder, (name ?? Guid.NewGuid().ToString()) + ".json"));

        /// <summary>Initialises the client (a given transport first, as a game would) and its runtime driver.</summary>
        protected FirstLookClient Start(FirstLookSettings settings = null, IFirstLookTransport transport = null, IFirstLookIdentityStore store = null)
        {
            settings ??= Settings();
            FirstLookClient.Initialize(settings, transport, store ?? NewStore());
            return FirstLookBootstrap.InitializeWithSettings(settings);
        }

        /// <summary>
        /// Destroying the driver is what resets the client singleton; when it is not found, Find
        /// returns null and Destroy returns at once.
        /// </summary>
        protected static void DestroyDriver() => UnityEngine.Object.Destroy(GameObject.Find("FirstLookRuntimeDriver"));

        /// <summary>
        /// Matches the key the server state uses for anonymous accounts, "anonymous:" followed by
        /// the client's UUID.
        /// </summary>
        protected static string Account(FirstLookClient client) => "anonymous:" + client.GetUserUUID();

        /// <summary>
        /// Polls every 10 ms and may run a frame callback such as Update or Tick; after 15 seconds
        /// Task.Delay throws a cancellation, which fails the test.
        /// </summary>
        protected static async Task Until(Func<bool> condition, Action eachFrame = null)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            while (!condition())
            {
                eachFrame?.Invoke();
                await Task.Delay(10, timeout.Token);
            }
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            DestroyDriver();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }
    }

    /// <summary>A transport that records each request and answers from the test's function.</summary>
    public sealed class FakeTransport : IFirstLookTransport
    {
        private readonly Func<FirstLookHttpRequest, FirstLookHttpResponse> _respond;

        public FakeTransport(Func<FirstLookHttpRequest, FirstLookHttpResponse> respond)
        {
            _respond = respond;
        }

        public List<FirstLookHttpRequest> Requests { get; } = new List<FirstLookHttpRequest>();

        public Task<FirstLookHttpResponse> SendAsync(FirstLookHttpRequest request, CancellationToken cancellationToken = default)
        {
            Requests.Add(request);
            // The function runs before the task is made, so an exception it throws comes straight
            // out of SendAsync instead of through a faulted task.
            return Task.FromResult(_respond(request));
        }
    }
}
