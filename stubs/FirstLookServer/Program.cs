// An in-memory replacement of the FirstLook playtest API server, for local runs and tests.
// It is not the real service: it serves only the routes the SDK client calls, keeps all data in
// memory, and computes every answer from the request and that state. Games and surveys come from
// games.json beside the program. Start it with --urls http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using QRCoder;
using FirstLookServer;

ServerHost.Create(args, ServerState.Load(Path.Combine(AppContext.BaseDirectory, "games.json"))).Run();

namespace FirstLookServer
{
    /// <summary>All data of the server. Tests may keep one instance across hosts to restart with the same state.
    /// Players are looked up by one of their accounts, written "platform:id", e.g. "anonymous:UUID", "steam:TICKET",
    /// "google:ID_TOKEN", "xbox:USER_ID" (the ticket when no user id was sent).</summary>
    public sealed class ServerState
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        internal readonly object Gate = new object();
        internal readonly List<Game> Games = new List<Game>();
        internal readonly Dictionary<string, Player> Accounts = new Dictionary<string, Player>();
        internal readonly Dictionary<string, Player> Tokens = new Dictionary<string, Player>();
        private int _nextResponseId = 1;

        public static ServerState Load(string path)
        {
            var state = new ServerState();
            state.Games.AddRange(JsonSerializer.Deserialize<GameFile>(File.ReadAllText(path), Json).Games);
            return state;
        }

        public IReadOnlyDictionary<string, long> Counters(string account) => Read(account, p => new Dictionary<string, long>(p.Counters));

        public string LastBuildVersion(string account) => Read(account, p => p.LastBuildVersion);

        /// <summary>The length in seconds of each ended session, in the order they ended.</summary>
        public IReadOnlyList<double> EndedSessions(string account) => Read(account, p => p.Ended.ToList());

        /// <summary>The accounts of the other player this player must merge with, or null when no merge is pending.</summary>
        public IReadOnlyList<string> PendingMerge(string account) => Read(account, p => p.MergeWith?.Accounts.ToList());

        public IReadOnlyDictionary<string, string> Answers(string account, int surveyId) =>
            Read(account, p => p.Progress.TryGetValue(surveyId, out var pr) ? new Dictionary<string, string>(pr.Answers) : null);

        private T Read<T>(string account, Func<Player, T> read)
        {
            lock (Gate) return Accounts.TryGetValue(account, out var player) ? read(player) : default;
        }

        internal Player PlayerFor(string account, Game game)
        {
            if (!Accounts.TryGetValue(account, out var player)) Link(player = new Player { Game = game }, account);
            return player;
        }

        internal void Link(Player player, string account)
        {
            Accounts[account] = player;
            if (!player.Accounts.Contains(account)) player.Accounts.Add(account);
        }

        internal string Issue(Player player)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            Tokens[token] = player;
            return token;
        }

        internal Player PlayerOf(string authorization) =>
            authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && Tokens.TryGetValue(authorization.Substring(7).Trim(), out var p) ? p : null;

        internal Progress ProgressOf(Player player, Survey survey)
        {
            if (!player.Progress.TryGetValue(survey.Id, out var progress))
                player.Progress[survey.Id] = progress = new Progress { Survey = survey, ResponseId = _nextResponseId++ };
            return progress;
        }
    }

    public static class ServerHost
    {
        private static readonly string[] ConsolePlatforms = { "playstation", "xbox", "discord", "epic" };
        private static JsonSerializerOptions Json => ServerState.Json;

        public static WebApplication Create(string[] args, ServerState state)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            void Map(string method, string route, bool auth, Func<Call, IResult> handle) =>
                app.MapMethods(route, new[] { method }, async (HttpContext http) =>
                {
                    JsonObject body = null;
                    try { body = await JsonNode.ParseAsync(http.Request.Body) as JsonObject; }
                    catch (JsonException) { }
                    lock (state.Gate)
                    {
                        Player player = null;
                        if (auth && (player = state.PlayerOf(http.Request.Headers.Authorization.ToString())) == null)
                            return Error(401, "a bearer token issued by this server is required");
                        return handle(new Call(http, body ?? new JsonObject(), player));
                    }
                });

            Map("POST", "/client/v1/auth", false, c =>
            {
                var game = state.Games.FirstOrDefault(g => g.Slug == c.Str("game_slug"));
                if (game == null) return Error(403, "unknown game");
                string account = null;
                if (c.Has("anon_id")) account = Account("anonymous", c.Str("anon_id"));
                else if (c.Has("id_token")) account = Account("google", c.Str("id_token"));
                else if (c.Has("platform")) account = Blank(c.Str("platform")) ? null : Account(c.Str("platform"), Blank(c.Str("platform_user_id")) ? c.Str("ticket") : c.Str("platform_user_id"));
                else if (c.Has("ticket") && c.Has("app_id"))
                {
                    if (Blank(c.Str("ticket")) || c.Str("app_id") != game.SteamAppId.ToString(CultureInfo.InvariantCulture))
                        return Results.Json(new { code = "AttemptAnonymous", error = "the Steam ticket is blank or for another app" }, Json, statusCode: 400);
                    account = Account("steam", c.Str("ticket"));
                }
                if (account == null) return Error(400, "a non-blank credential is required");
                var player = state.PlayerFor(account, game);
                return Results.Json(new { jwt_token = state.Issue(player), linked_platforms = player.Platforms(), merge_required = false }, Json);
            });

            foreach (var platform in ConsolePlatforms)
                Map("POST", "/api/client/v0/auth/" + platform, false, c =>
                {
                    var anonymous = Account("anonymous", c.Str("uuid"));
                    if (anonymous == null || Blank(c.Str("ticket"))) return Error(400, "uuid and ticket are required");
                    var player = state.PlayerFor(anonymous, state.Games[0]);
                    var account = Account(platform, Blank(c.Str("platform_user_id")) ? c.Str("ticket") : c.Str("platform_user_id"));
                    state.Accounts.TryGetValue(account, out var holder);
                    if (holder == null) state.Link(player, account);
                    var merge = holder != null && holder != player;
                    if (merge) player.MergeWith = holder;
                    return Results.Json(new
                    {
                        jwt_token = state.Issue(player),
                        linked_platforms = player.Platforms(),
                        merge_required = merge,
                        conflicts = merge ? holder.Data() : null,
                        combined_data = merge ? MergeData.Combine(player.Data(), holder.Data()) : null,
                    }, Json);
                });

            Map("POST", "/api/client/v0/auth/resolve-merge", true, c =>
            {
                var player = c.Player;
                var other = player.MergeWith;
                if (other == null) return Error(409, "no merge is pending");
                MergeData data;
                try { data = c.Body.Deserialize<MergeData>(Json); }
                catch (JsonException) { return Error(400, "playtime, purchases, preferences and stats are expected"); }
                player.Resolved = data;
                player.MergeWith = null;
                foreach (var account in other.Accounts) state.Link(player, account);
                other.Accounts.Clear();
                return Results.Json(new { jwt_token = state.Issue(player) }, Json);
            });

            Map("POST", "/client/v0/analytics", true, c =>
            {
                var id = c.Str("session_id");
                if (Blank(id)) return Error(400, "session_id is required");
                switch (c.Str("event_type"))
                {
                    case "session_start":
                        c.Player.Open.TryAdd(id, DateTime.UtcNow);
                        return Results.Json(new { session_id = id, open_sessions = c.Player.Open.Count }, Json);
                    case "session_end":
                        if (!c.Player.Open.Remove(id, out var started)) return Error(400, "the session is not open");
                        var seconds = (DateTime.UtcNow - started).TotalSeconds;
                        c.Player.Ended.Add(seconds);
                        return Results.Json(new { session_id = id, seconds }, Json);
                    default:
                        return Error(400, "event_type must be session_start or session_end");
                }
            });

            Map("POST", "/client/v0/analytics/counter_event", true, c =>
            {
                var name = c.Str("counter_name");
                if (!c.Player.Open.ContainsKey(c.Str("session_id") ?? "")) return Error(400, "the session is not open");
                if (Blank(name)) return Error(400, "counter_name is required");
                c.Player.Counters[name] = c.Player.Counters.GetValueOrDefault(name) + Int(c.Body["count"]);
                if (c.Has("build_version")) c.Player.LastBuildVersion = c.Str("build_version");
                return Results.Json(new { counter_name = name, total = c.Player.Counters[name] }, Json);
            });

            Map("POST", "/client/v1/analytics/duration_event_start", true, c =>
            {
                if (Blank(c.Str("duration_name"))) return Error(400, "duration_name is required");
                c.Player.Durations[c.Str("session_id") + "/" + c.Str("duration_name")] = DateTime.UtcNow;
                return Results.Json(new { duration_name = c.Str("duration_name"), open_durations = c.Player.Durations.Count }, Json);
            });

            Map("POST", "/client/v1/analytics/duration_event_end", true, c =>
            {
                if (!c.Player.Durations.Remove(c.Str("session_id") + "/" + c.Str("duration_name"), out var started))
                    return Error(400, "the duration event was not started");
                return Results.Json(new { duration_name = c.Str("duration_name"), seconds = (DateTime.UtcNow - started).TotalSeconds }, Json);
            });

            Map("POST", "/client/v1/surveys/events", true, c =>
            {
                var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in c.Body["event_data"] as JsonArray ?? new JsonArray())
                    if (item is JsonObject e && e["name"] != null) counts[e["name"].ToString()] = Int(e["value"]);
                var player = c.Player;
                var survey = player.Game.Surveys.FirstOrDefault(s => s.Trigger != null
                    && counts.TryGetValue(s.Trigger.Event ?? "", out var count) && count >= s.Trigger.Count
                    && !player.Offered.Any(o => o.Survey == s) && player.Progress.GetValueOrDefault(s.Id)?.Finished != true);
                if (survey == null) return NullBody();
                var progress = state.ProgressOf(player, survey);
                player.Offered.Insert(0, progress);
                return Results.Json(PageResponse(player.Game, survey, progress.PageIndex, progress.ResponseId), Json);
            });

            Map("GET", "/client/v1/surveys/triggered", true, c =>
            {
                var limit = int.TryParse(c.Http.Request.Query["limit"], out var n) ? Math.Max(0, n) : int.MaxValue;
                return Results.Json(c.Player.Offered.Where(o => !o.Finished).Take(limit)
                    .Select(o => PageResponse(c.Player.Game, o.Survey, o.PageIndex, o.ResponseId)).ToList(), Json);
            });

            Map("GET", "/client/v1/surveys/feedback", true, c =>
            {
                var survey = c.Player.Game.Surveys.FirstOrDefault(s => s.Feedback);
                if (survey == null) return NullBody();
                return Results.Json(PageResponse(c.Player.Game, survey, 0, state.ProgressOf(c.Player, survey).ResponseId), Json);
            });

            Map("POST", "/client/v1/surveys/{id:int}/responses", true, c =>
            {
                var survey = c.Survey();
                if (survey == null) return Error(404, "unknown survey");
                var progress = state.ProgressOf(c.Player, survey);
                foreach (var answer in c.Answers()) progress.Answers[answer.Key] = answer.Value;
                return Results.Json(new { response_id = progress.ResponseId, answers = progress.Answers.Count }, Json);
            });

            Map("POST", "/client/v1/surveys/{id:int}/pages", true, c =>
            {
                var survey = c.Survey();
                var index = survey?.Pages.FindIndex(p => p.Id == c.Str("page_id")) ?? -1;
                if (index < 0) return Error(404, "unknown survey or page");
                var answers = c.Answers();
                var missing = survey.Pages[index].Questions.FirstOrDefault(q => q.Config?.Required == true && Blank(answers.GetValueOrDefault(q.Uuid ?? "")));
                if (missing != null) return Error(400, $"question {missing.Uuid} is required");
                var progress = state.ProgressOf(c.Player, survey);
                foreach (var answer in answers) progress.Answers[answer.Key] = answer.Value;
                progress.PageIndex = index + 1;
                if (progress.PageIndex < survey.Pages.Count)
                    return Results.Json(PageResponse(c.Player.Game, survey, progress.PageIndex, progress.ResponseId), Json);
                progress.Finished = true;
                return Results.Json(new { completed = true, response_id = progress.ResponseId }, Json);
            });

            Map("POST", "/client/v1/player_claims/create", true, c =>
            {
                var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
                var url = c.Player.Game.ClientUrl.TrimEnd('/') + "/claim/" + code;
                using var generator = new QRCodeGenerator();
                using var qr = generator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
                var png = new PngByteQRCode(qr).GetGraphic(8);
                return Results.Json(new { claim_url = url, claim_qr_code = "data:image/png;base64," + Convert.ToBase64String(png) }, Json);
            });

            return app;
        }

        private static object PageResponse(Game game, Survey survey, int pageIndex, int responseId) => new
        {
            completed = false,
            survey = new
            {
                survey.Id,
                survey.Uuid,
                game_id = game.Id,
                survey.Name,
                survey.Description,
                settings = new Dictionary<string, object>
                {
                    ["SurveyV2"] = new
                    {
                        pages = survey.Pages,
                        distribution = new { allow_responses = survey.AllowResponses, platforms = new { client = survey.Client } },
                    },
                },
            },
            page = survey.Pages[pageIndex],
            page_index = pageIndex,
            response_id = responseId,
        };

        private static IResult Error(int status, string message) => Results.Json(new { error = message }, Json, statusCode: status);

        private static IResult NullBody() => Results.Text("null", "application/json");

        private static bool Blank(string value) => string.IsNullOrWhiteSpace(value);

        private static string Account(string platform, string id) => Blank(id) ? null : platform.Trim().ToLowerInvariant() + ":" + id;

        internal static int Int(JsonNode node) =>
            node is JsonValue v && v.TryGetValue<int>(out var i) ? i : int.TryParse(node?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
    }

    internal sealed class Call
    {
        public Call(HttpContext http, JsonObject body, Player player) { Http = http; Body = body; Player = player; }
        public HttpContext Http { get; }
        public JsonObject Body { get; }
        public Player Player { get; }
        public bool Has(string key) => Body.ContainsKey(key);
        public string Str(string key) => Body[key] is JsonValue v ? v.ToString() : null;

        public Survey Survey() =>
            Player.Game.Surveys.FirstOrDefault(s => s.Id.ToString(CultureInfo.InvariantCulture) == Http.Request.RouteValues["id"]?.ToString());

        public Dictionary<string, string> Answers() =>
            (Body["data"] as JsonObject ?? new JsonObject()).ToDictionary(kv => kv.Key, kv => kv.Value?.ToString() ?? "");
    }

    internal sealed class Player
    {
        public Game Game;
        public readonly List<string> Accounts = new List<string>();
        public readonly Dictionary<string, long> Counters = new Dictionary<string, long>();
        public string LastBuildVersion;
        public readonly Dictionary<string, DateTime> Open = new Dictionary<string, DateTime>();
        public readonly List<double> Ended = new List<double>();
        public readonly Dictionary<string, DateTime> Durations = new Dictionary<string, DateTime>();
        public readonly Dictionary<int, Progress> Progress = new Dictionary<int, Progress>();
        public readonly List<Progress> Offered = new List<Progress>();
        public Player MergeWith;
        public MergeData Resolved;

        public List<string> Platforms() => Accounts.Select(a => a.Substring(0, a.IndexOf(':'))).Distinct().ToList();

        public MergeData Data() => Resolved ?? new MergeData
        {
            Playtime = (int)Ended.Sum(),
            Stats = Counters.ToDictionary(kv => kv.Key, kv => kv.Value.ToString(CultureInfo.InvariantCulture)),
        };
    }

    internal sealed class Progress
    {
        public Survey Survey;
        public int PageIndex;
        public bool Finished;
        public int ResponseId;
        public readonly Dictionary<string, string> Answers = new Dictionary<string, string>();
    }

    internal sealed class MergeData
    {
        public int Playtime;
        public Dictionary<string, string> Purchases = new Dictionary<string, string>();
        public Dictionary<string, string> Preferences = new Dictionary<string, string>();
        public Dictionary<string, string> Stats = new Dictionary<string, string>();

        public static MergeData Combine(MergeData a, MergeData b)
        {
            var stats = new Dictionary<string, string>(b.Stats ?? new Dictionary<string, string>());
            foreach (var kv in a.Stats ?? new Dictionary<string, string>())
                stats[kv.Key] = stats.TryGetValue(kv.Key, out var other) && long.TryParse(other, out var x) && long.TryParse(kv.Value, out var y)
                    ? (x + y).ToString(CultureInfo.InvariantCulture) : kv.Value;
            return new MergeData { Playtime = a.Playtime + b.Playtime, Purchases = Union(a.Purchases, b.Purchases), Preferences = Union(a.Preferences, b.Preferences), Stats = stats };
        }

        private static Dictionary<string, string> Union(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            var all = new Dictionary<string, string>(b ?? new Dictionary<string, string>());
            foreach (var kv in a ?? new Dictionary<string, string>()) all[kv.Key] = kv.Value;
            return all;
        }
    }

    internal sealed class GameFile
    {
        public List<Game> Games = new List<Game>();
    }

    internal sealed class Game
    {
        public int Id;
        public string Slug;
        public int SteamAppId;
        public string ClientUrl;
        public List<Survey> Surveys = new List<Survey>();
    }

    internal sealed class Survey
    {
        public int Id;
        public string Uuid;
        public string Name;
        public string Description;
        public Trigger Trigger;
        public bool Feedback;
        public ClientConfig Client = new ClientConfig();
        public bool AllowResponses = true;
        public List<Page> Pages = new List<Page>();
    }

    internal sealed class Trigger
    {
        public string Event;
        public int Count;
    }

    internal sealed class ClientConfig
    {
        public bool Enabled;
        public string Distribution;
    }

    internal sealed class Page
    {
        public string Id;
        public string Title;
        public string Description;
        public List<Question> Questions = new List<Question>();
    }

    internal sealed class Question
    {
        public string Kind;
        public string Title;
        public string Uuid;
        public QuestionConfig Config = new QuestionConfig();
        public List<Option> Options;
    }

    internal sealed class QuestionConfig
    {
        public bool Required;
        public int? Scale;
        public bool? MultipleLines;
        public bool? ShowLabels;
    }

    internal sealed class Option
    {
        public string Label;
        public string Value;
    }
}
