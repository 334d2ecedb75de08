/*
 * Maintains a single shared client that signs a player in against a remote API, tracks a play
 * session, posts analytics events and fetches and submits surveys, reporting outcomes through C#
 * events. Each public call builds a dictionary payload and hands it to SendRequestInternalAsync.
 * That method resolves the URL, adds the locale header and, when needed, the bearer token, sends
 * through the transport, reacts to 401 and 403, and may queue retryable failures. Tick, called
 * once per frame, periodically runs ProcessQueueAsync, which resends one due queued request with
 * exponential backoff. Token, session, duration names, survey progress and trigger counts all live
 * in _state. Call Initialize first, then AuthenticateAsync, then StartSessionAsync before any
 * analytics call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fendezo.FirstLook.Identity;
using Fendezo.FirstLook.Internal;
using Fendezo.FirstLook.Logging;
using Fendezo.FirstLook.Models;
using Fendezo.FirstLook.State;
using Fendezo.FirstLook.Transport;
using UnityEngine;

namespace Fendezo.FirstLook
{
    public sealed class FirstLookClient
    {
        /// <summary>
        /// Sent as the User-Agent header on every request built by SendRequestInternalAsync,
        /// including resends from the retry queue.
        /// </summary>
        private const string UserAgent = "FirstLookUnitySDK/3.0";
        /// <summary>
        /// Written into the "source" field of survey trigger, partial response and page submission
        /// payloads.
        /// </summary>
        private const string ClientSource = "client";
        /// <summary>
        /// Shared mutable state read and written by nearly every method: the JWT, session id and
        /// flag, active duration names, current survey and page ids, answer drafts and per-event
        /// trigger counts.
        /// </summary>
        private readonly FirstLookClientState _state = new FirstLookClientState();
        private readonly FirstLookSettings _settings;
        private readonly IFirstLookTransport _transport;
        private readonly FirstLookLogger _logger;
        /// <summary>
        /// Holds requests that failed with a retryable response and were sent with queueOnRetry
        /// set. ProcessQueueAsync takes the first due entry in list order, so entries are retried
        /// roughly in the order they failed.
        /// </summary>
        private readonly List<QueuedRequest> _retryQueue = new List<QueuedRequest>();
        private readonly IFirstLookIdentityStore _identityStore;
        /// <summary>
        /// Keeps ProcessQueueAsync to one resend in flight. Tick starts it without awaiting, so
        /// without this flag a slow request could overlap with the next flush.
        /// </summary>
        private volatile bool _isProcessingQueue;
        /// <summary>
        /// Used as a 0/1 flag through Interlocked so that a second EndSessionAsync started while
        /// one is awaiting returns false instead of sending another session_end.
        /// </summary>
        private int _isEndingSession;

        /// <summary>
        /// True from the first enqueue until the queue drains, so OnRecoveryStarted and
        /// OnRecoveryCompleted fire once per recovery period rather than once per request.
        /// </summary>
        private bool _recoveryActive;
        /// <summary>
        /// Counts Tick calls since the last queue flush; reset to zero each time a flush is
        /// started.
        /// </summary>
        private int _frameCounter;

        private FirstLookClient(FirstLookSettings settings,
                                IFirstLookTransport transport,
                                FirstLookLogger logger,
                                IFirstLookIdentityStore identityStore)
        {
            _settings = settings;
            _transport = transport;
            _logger = logger;
            // With no identity store supplied, a file-based store is created with a null argument.
            _identityStore = identityStore ?? new FirstLookFileIdentityStore(null);
            // LoadOrCreateUuid logs through _logger and reads _identityStore, so it has to run
            // after both are assigned above.
            _userUuid = LoadOrCreateUuid();
            // Seeds the locale from the system; SetLocale can replace it later, and every request
            // sends it as the Frontend-Locale header.
            _locale = FirstLookLocaleHelper.DetectSystemLocale();
        }

        /// <summary>
        /// Set only by Initialize and cleared only by Reset; the private constructor leaves no
        /// other way to obtain a client.
        /// </summary>
        public static FirstLookClient Instance { get; private set; }

        /// <summary>
        /// Raised by ProcessTriggeredSurvey when the survey's client distribution is Native; the
        /// data carries the survey, its first page and an empty answer dictionary.
        /// </summary>
        public event Action<FirstLookSurveyData> OnNewNativeSurveyAvailable;

        /// <summary>
        /// Raised by ProcessFeedbackSurvey for a Native feedback survey, with the same data shape
        /// as the triggered case.
        /// </summary>
        public event Action<FirstLookSurveyData> OnNewFeedbackSurveyAvailable;

        /// <summary>
        /// Receives the survey UUID for any non-Native distribution, from both the triggered and
        /// feedback paths; ActivateSurveyBrowserOverlay takes the same UUID.
        /// </summary>
        public event Action<string> OnNewBrowserSurveyAvailable;

        /// <summary>
        /// Raised with the channel whenever a survey fetch fails, returns an empty or "null" body,
        /// cannot be parsed, or has no enabled client configuration.
        /// </summary>
        public event Action<FirstLookSurveyChannel> OnNoSurveyAvailable;

        public event Action<FirstLookSurveyPage> OnNewSurveyPageAvailable;

        private void RaiseNoSurveyAvailable(FirstLookSurveyChannel channel)
        {
            OnNoSurveyAvailable?.Invoke(channel);
        }

        /// <summary>
        /// Raised by SubmitSurveyPageAsync only when the server reports the survey as completed,
        /// after the survey progress in _state has been cleared.
        /// </summary>
        public event Action OnSurveySubmitted;

        /// <summary>
        /// Raised by SubmitSurveyPageAsync when the send fails, the response cannot be parsed, or
        /// it deserializes to null.
        /// </summary>
        public event Action OnSurveySubmitFailed;

        /// <summary>
        /// Raised by AuthenticateAsync with the response's conflicts and combined data when the
        /// server flags a merge; the game answers through ResolveMergeConflictAsync.
        /// </summary>
        public event Action<FirstLookMergeConflict, FirstLookMergeConflict> OnAccountMergeRequired;

        /// <summary>
        /// Receives the claim URL and QR code from GetPlayerClaimAsync.
        /// </summary>
        public event Action<string, string> OnPlayerClaimAvailable;

        /// <summary>
        /// Raised for any 403 response; the request still goes on to fail, because 403 is not
        /// retryable.
        /// </summary>
        public event Action OnGameAccessForbidden;

        /// <summary>
        /// Raised after a 401 has cleared the cached token, so handlers see IsAuthenticated as
        /// false and can re-authenticate.
        /// </summary>
        public event Action OnAuthenticationLost;

        /// <summary>
        /// The three recovery events follow the retry queue: started on the first enqueue, failed
        /// once per dropped request, completed when the queue becomes empty.
        /// </summary>
        public event Action OnRecoveryStarted;
        public event Action OnRecoveryCompleted;
        public event Action OnRecoveryFailed;

        /// <summary>
        /// Only checks that a token is present; the token is never validated or checked for expiry
        /// locally and is cleared only by a 401.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrWhiteSpace(_state.JwtToken);

        /// <summary>
        /// Both the flag and a non-blank id are required, the same test EnsureSession applies.
        /// </summary>
        public bool IsSessionActive => _state.IsSessionActive && !string.IsNullOrWhiteSpace(_state.SessionId);

        public string CurrentSessionId => _state.SessionId;

        public int? ActiveSurveyId => _state.CurrentSurveyId;

        /// <summary>
        /// Marks the session active before sending so the session_start payload carries the new id.
        /// A queued session_start counts as started, and calling again while a session is active
        /// returns true without sending anything.
        /// </summary>
        public async Task<bool> StartSessionAsync(CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            if (_state.IsSessionActive)
            {
                _logger.Warning("Session", "Session already active.");
                return true;
            }

            // Must be assigned before SubmitSessionEventAsync, which reads _state.SessionId into
            // the payload.
            _state.SessionId = Guid.NewGuid().ToString();
            _state.IsSessionActive = true;

            bool sessionResult;
            try
            {
                sessionResult = await SubmitSessionEventAsync("session_start", cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // A cancelled start is rolled back the same way before the exception reaches the
                // caller.
                _state.IsSessionActive = false;
                _state.SessionId = null;
                throw;
            }

            // A plain failure, meaning neither delivered nor queued, rolls back the id and flag so
            // a later call can retry with a fresh id.
            if (!sessionResult)
            {
                _state.IsSessionActive = false;
                _state.SessionId = null;
                return false;
            }

            _logger.Info("Session", $"Session started: {_state.SessionId}");
            return true;
        }

        /// <summary>
        /// Needs both a token and an active session. Session state is cleared after the send
        /// whatever its outcome; the return value only says whether session_end was delivered or
        /// queued.
        /// </summary>
        public async Task<bool> EndSessionAsync(CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            // Swaps 0 for 1 only when no other end is in progress; any other caller sees 1 and
            // returns false.
            if (Interlocked.CompareExchange(ref _isEndingSession, 1, 0) != 0)
            {
                _logger.Debug("Session", "Session end already in progress.");
                return false;
            }

            try
            {
                if (!_state.IsSessionActive || string.IsNullOrWhiteSpace(_state.SessionId))
                {
                    _logger.Warning("Session", "No active session to end.");
                    return false;
                }

                // Kept for the log line below, since the session id is cleared before logging.
                var endingSessionId = _state.SessionId;
                var sessionResult = await SubmitSessionEventAsync("session_end", cancellationToken);

                // The session and its open durations are cleared even if session_end was not
                // delivered or queued, so StartSessionAsync can begin a new one.
                _state.IsSessionActive = false;
                _state.SessionId = null;
                _state.ActiveDurations.Clear();

                if (sessionResult)
                {
                    _logger.Info("Session", $"Session ended: {endingSessionId}");
                }

                return sessionResult;
            }
            finally
            {
                // Runs on every exit path, including exceptions and the no-session return, so the
                // flag never stays set.
                Interlocked.Exchange(ref _isEndingSession, 0);
            }
        }

        /// <summary>
        /// Posts one counter value tagged with the current session and a UTC timestamp in the
        /// round-trip "O" format. A retryable failure is queued and still reported as true.
        /// </summary>
        public async Task<bool> PostCounterEventAsync(string counterName, int count, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated() || !EnsureSession())
            {
                return false;
            }

            var payload = new Dictionary<string, object>
            {
                ["session_id"] = _state.SessionId,
                ["counter_name"] = counterName,
                ["count"] = count,
                ["timestamp"] = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            };

            // A non-blank override wins; the default empty override falls back to
            // settings.buildVersion, and when both are blank the build_version field is left out.
            var effectiveBuildVersion = string.IsNullOrWhiteSpace(_buildVersionOverride)
                ? _settings.buildVersion
                : _buildVersionOverride;
            if (!string.IsNullOrWhiteSpace(effectiveBuildVersion))
            {
                payload["build_version"] = effectiveBuildVersion;
            }

            // Passing queueOnRetry lets a 5xx, 408, 429 or network failure be queued, which the
            // return below treats as success.
            var result = await SendRequestInternalAsync("POST", "/client/v0/analytics/counter_event", payload, true, true, $"Counter event {counterName}", cancellationToken);
            return result.Success || result.Queued;
        }

        /// <summary>
        /// Duration names are tracked in _state.ActiveDurations so one name can have only one open
        /// start. The name is recorded only after the start was delivered or queued, so a hard
        /// failure leaves it free to start again.
        /// </summary>
        public async Task<bool> StartDurationEventAsync(string durationName, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated() || !EnsureSession())
            {
                return false;
            }

            if (_state.ActiveDurations.Contains(durationName))
            {
                _logger.Warning("Analytics", $"Duration event already active: {durationName}");
                return false;
            }

            var payload = BuildDurationPayload(durationName);
            var result = await SendRequestInternalAsync("POST", "/client/v1/analytics/duration_event_start", payload, true, true, $"Duration start {durationName}", cancellationToken);
            if (result.Success || result.Queued)
            {
                _state.ActiveDurations.Add(durationName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts only names that are currently open, and removes the name only after the end was
        /// delivered or queued; a hard failure leaves it open so the end can be retried.
        /// </summary>
        public async Task<bool> EndDurationEventAsync(string durationName, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated() || !EnsureSession())
            {
                return false;
            }

            if (!_state.ActiveDurations.Contains(durationName))
            {
                _logger.Warning("Analytics", $"Duration event is not active: {durationName}");
                return false;
            }

            var payload = BuildDurationPayload(durationName);
            var result = await SendRequestInternalAsync("POST", "/client/v1/analytics/duration_event_end", payload, true, true, $"Duration end {durationName}", cancellationToken);
            if (result.Success || result.Queued)
            {
                _state.ActiveDurations.Remove(durationName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared by session start and end; event_type distinguishes them, and the payload reads
        /// the session id at the moment it is built.
        /// </summary>
        private async Task<bool> SubmitSessionEventAsync(string eventType, CancellationToken cancellationToken)
        {
            var payload = new Dictionary<string, object>
            {
                ["session_id"] = _state.SessionId,
                ["event_type"] = eventType,
                ["timestamp"] = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            };

            var result = await SendRequestInternalAsync("POST", "/client/v0/analytics", payload, true, true, $"Session event {eventType}", cancellationToken);
            return result.Success || result.Queued;
        }

        /// <summary>
        /// Start and end use the same payload shape, so the server pairs them by session id and
        /// duration name.
        /// </summary>
        private Dictionary<string, object> BuildDurationPayload(string durationName)
        {
            return new Dictionary<string, object>
            {
                ["session_id"] = _state.SessionId,
                ["duration_name"] = durationName,
                ["timestamp"] = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Sends method-specific credentials, caches the returned JWT, replaces the linked platform
        /// list and raises the merge event when needed. Failures are returned as results with
        /// status, error and any parsed error code rather than thrown; only a null request throws.
        /// </summary>
        public async Task<FirstLookAuthResult> AuthenticateAsync(FirstLookAuthRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Only the four methods listed in RequiresGameSlug put game_slug in the payload, so
            // the console and store methods can authenticate without one.
            if (string.IsNullOrWhiteSpace(_settings.gameSlug) && RequiresGameSlug(request.Method))
            {
                return new FirstLookAuthResult
                {
                    Success = false,
                    Error = "FirstLook gameSlug is required before authentication.",
                };
            }

            var payload = BuildAuthPayload(request);
            var route = GetAuthRoute(request.Method);
            // requiresAuth is false because there is no token yet, and queueOnRetry is false so a
            // failed sign-in is reported immediately instead of being queued.
            var result = await SendRequestInternalAsync("POST", route, payload, false, false, "Authenticate", cancellationToken);
            if (!result.Success)
            {
                // Body may be null, for example when the transport threw, in which case no error
                // code is read.
                var errorCode = TryReadClientErrorCode(result.Response.Body);
                return new FirstLookAuthResult
                {
                    Success = false,
                    Error = result.Response.Error,
                    StatusCode = result.Response.StatusCode,
                    Code = errorCode,
                };
            }

            var document = JsonConvert.DeserializeObject<FirstLookPlatformLinkResponse>(result.Response.Body);
            var jwtToken = document?.JwtToken;
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                return new FirstLookAuthResult
                {
                    Success = false,
                    Error = "Auth succeeded but jwt_token was missing from response.",
                    StatusCode = result.Response.StatusCode,
                };
            }

            // Replaces any earlier token, so signing in again switches identity for all later
            // requests.
            _state.JwtToken = jwtToken;

            // The cached list is replaced only when the response includes one; a response without
            // it keeps the previous list.
            if (document?.LinkedPlatforms != null)
            {
                _linkedPlatforms.Clear();
                _linkedPlatforms.AddRange(document.LinkedPlatforms);
            }

            // Raised after the token is stored, so a handler can call ResolveMergeConflictAsync,
            // which requires authentication.
            if (document != null && document.MergeRequired)
            {
                OnAccountMergeRequired?.Invoke(document.Conflicts, document.CombinedData);
            }

            _logger.Info("Auth", "Authentication succeeded.");
            return new FirstLookAuthResult
            {
                Success = true,
                JwtToken = jwtToken,
                StatusCode = result.Response.StatusCode,
                MergeRequired = document?.MergeRequired ?? false,
                LinkedPlatforms = (IReadOnlyList<string>)document?.LinkedPlatforms ?? Array.Empty<string>(),
            };
        }

        /// <summary>
        /// SessionStarted needs StartSessionAsync to return true and a session to be active
        /// afterwards; when a session was already running it reports that existing session's id. On
        /// auth failure only AuthResult is set.
        /// </summary>
        public async Task<FirstLookAuthSessionResult> AuthenticateAndStartSessionAsync(FirstLookAuthRequest request, CancellationToken cancellationToken = default)
        {
            var authResult = await AuthenticateAsync(request, cancellationToken);
            if (!authResult.Success)
            {
                return new FirstLookAuthSessionResult { AuthResult = authResult };
            }

            var sessionStarted = await StartSessionAsync(cancellationToken) && IsSessionActive;
            return new FirstLookAuthSessionResult
            {
                AuthResult = authResult,
                SessionStarted = sessionStarted,
                SessionId = _state.SessionId,
            };
        }

        /// <summary>
        /// Sends the chosen resolution object as the body without queueing. Once the server accepts
        /// it the method returns true, even when the response body cannot be read.
        /// </summary>
        public async Task<bool> ResolveMergeConflictAsync(FirstLookMergeConflict resolution, CancellationToken cancellationToken = default)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException(nameof(resolution));
            }

            var result = await SendRequestInternalAsync(
                "POST", "/api/client/v0/auth/resolve-merge", resolution, true, false,
                "Resolve merge conflict", cancellationToken);
            if (!result.Success)
            {
                return false;
            }

            // A committed merge may return a new JWT for the player; cache it when present.
            try
            {
                // JObject.Parse throws on an empty or non-object body; the catch below only logs,
                // because the merge itself already succeeded.
                var body = JObject.Parse(result.Response.Body);
                var newJwt = body.Value<string>("jwt_token");
                if (!string.IsNullOrWhiteSpace(newJwt))
                {
                    _state.JwtToken = newJwt;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("Auth", $"Merge resolution succeeded but response parse failed: {ex.Message}");
            }

            return true;
        }

        /// <summary>
        /// Returns the stored id when it is non-blank; otherwise generates a GUID and tries to save
        /// it. Load and save failures are only logged, so the client always gets an id, though an
        /// unsaved one lasts only for this run.
        /// </summary>
        private string LoadOrCreateUuid()
        {
            try
            {
                var stored = _identityStore.LoadUuid();
                if (!string.IsNullOrWhiteSpace(stored))
                {
                    return stored;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("Auth", $"Identity store load failed: {ex.Message}");
            }

            var fresh = Guid.NewGuid().ToString();
            try
            {
                if (!_identityStore.SaveUuid(fresh))
                {
                    _logger.Warning("Auth", "Generated anonymous UUID could not be persisted. Anonymous identity may reset on next launch.");
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("Auth", $"Identity store save failed: {ex.Message}");
            }

            return fresh;
        }

        /// <summary>
        /// Anonymous, Steam, Google and Platform share a payload with game_slug. PlayStation, Xbox,
        /// Discord and Epic instead send the persistent uuid plus the ticket, and add
        /// platform_user_id only when it is non-blank.
        /// </summary>
        private object BuildAuthPayload(FirstLookAuthRequest request)
        {
            switch (request.Method)
            {
                case FirstLookAuthMethod.Anonymous:
                    return new Dictionary<string, object>
                    {
                        ["game_slug"] = _settings.gameSlug,
                        ["anon_id"] = string.IsNullOrWhiteSpace(request.AnonymousId) ? _userUuid : request.AnonymousId,
                    };
                case FirstLookAuthMethod.Steam:
                    return new Dictionary<string, object>
                    {
                        ["game_slug"] = _settings.gameSlug,
                        ["ticket"] = request.SteamTicket,
                        ["app_id"] = request.SteamAppId,
                    };
                case FirstLookAuthMethod.Google:
                    return new Dictionary<string, object>
                    {
                        ["game_slug"] = _settings.gameSlug,
                        ["id_token"] = request.GoogleIdTokenValue,
                    };
                case FirstLookAuthMethod.Platform:
                    return new Dictionary<string, object>
                    {
                        ["game_slug"] = _settings.gameSlug,
                        ["platform"] = request.PlatformName,
                        ["ticket"] = request.PlatformTicket,
                        ["platform_user_id"] = request.PlatformUserId,
                    };
                case FirstLookAuthMethod.PlayStation:
                case FirstLookAuthMethod.Xbox:
                case FirstLookAuthMethod.Discord:
                case FirstLookAuthMethod.Epic:
                    var clientPayload = new Dictionary<string, object>
                    {
                        ["uuid"] = _userUuid,
                        ["ticket"] = request.PlatformTicket,
                    };
                    if (!string.IsNullOrWhiteSpace(request.PlatformUserId))
                    {
                        clientPayload["platform_user_id"] = request.PlatformUserId;
                    }
                    return clientPayload;
                default:
                    // Any method outside the listed cases throws here, before a request is sent;
                    // GetAuthRoute rejects the same set.
                    throw new ArgumentOutOfRangeException(nameof(request.Method), request.Method, "Unsupported auth method.");
            }
        }

        /// <summary>
        /// Must match the cases in BuildAuthPayload that write game_slug; the check in
        /// AuthenticateAsync relies on it.
        /// </summary>
        private static bool RequiresGameSlug(FirstLookAuthMethod method)
        {
            return method == FirstLookAuthMethod.Anonymous
                || method == FirstLookAuthMethod.Steam
                || method == FirstLookAuthMethod.Google
                || method == FirstLookAuthMethod.Platform;
        }

        /// <summary>
        /// Reads a string "code" property and maps it to the enum by name, case-sensitively; a
        /// numeric string also parses. A missing or non-string code, an unknown name, or a body
        /// that is not a JSON object yields null.
        /// </summary>
        private static FirstLookClientErrorCode? TryReadClientErrorCode(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                var root = JObject.Parse(body);
                var token = root["code"];
                if (token == null || token.Type != JTokenType.String)
                {
                    return null;
                }

                return Enum.TryParse<FirstLookClientErrorCode>(token.Value<string>(), out var code)
                    ? code
                    : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Requests a claim with an empty JSON object body and no queueing. A blank or literal
        /// "null" body means no claim and returns false; otherwise the URL and QR code are passed
        /// to OnPlayerClaimAvailable.
        /// </summary>
        public async Task<bool> GetPlayerClaimAsync(CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            var payload = new Dictionary<string, object>();
            var result = await SendRequestInternalAsync("POST", "/client/v1/player_claims/create", payload, true, false, "Get Player Claim", cancellationToken);
            if (!result.Success)
            {
                return false;
            }

            var body = result.Response.Body?.Trim();
            if (string.IsNullOrEmpty(body) || body == "null")
            {
                return false;
            }

            var playerClaim = JsonConvert.DeserializeObject<FirstLookGetPlayerClaimResponse>(body);
            OnPlayerClaimAvailable?.Invoke(playerClaim.ClaimUrl, playerClaim.ClaimQrCode);
            return true;
        }

        /// <summary>
        /// The four game-slug methods share one v1 route, while each console or store method has
        /// its own route under /api/client/v0/auth.
        /// </summary>
        private static string GetAuthRoute(FirstLookAuthMethod method)
        {
            switch (method)
            {
                case FirstLookAuthMethod.Anonymous:
                    return "/client/v1/auth";
                case FirstLookAuthMethod.Steam:
                    return "/client/v1/auth";
                case FirstLookAuthMethod.Google:
                    return "/client/v1/auth";
                case FirstLookAuthMethod.Platform:
                    return "/client/v1/auth";
                case FirstLookAuthMethod.PlayStation:
                    return "/api/client/v0/auth/playstation";
                case FirstLookAuthMethod.Xbox:
                    return "/api/client/v0/auth/xbox";
                case FirstLookAuthMethod.Discord:
                    return "/api/client/v0/auth/discord";
                case FirstLookAuthMethod.Epic:
                    return "/api/client/v0/auth/epic";
                default:
                    throw new ArgumentOutOfRangeException(nameof(method), method, "Unhandled auth method in GetAuthRoute.");
            }
        }

        /// <summary>
        /// Call once per frame. With queueFlushIntervalFrames at 60, every 60th call starts one
        /// ProcessQueueAsync and resets the counter; values of 1 or less flush on every call. When
        /// autoStartQueueProcessing is off the counter does not advance.
        /// </summary>
        public void Tick()
        {
            if (!_settings.autoStartQueueProcessing)
            {
                return;
            }

            _frameCounter++;
            if (_frameCounter < _settings.queueFlushIntervalFrames)
            {
                return;
            }

            _frameCounter = 0;
            // Deliberately not awaited, so Tick never blocks the frame; _isProcessingQueue
            // prevents a second run from overlapping.
            _ = ProcessQueueAsync();
        }

        /// <summary>
        /// Logs an error whenever a call is made without a token, which also happens for queued
        /// resends after a 401.
        /// </summary>
        private bool EnsureAuthenticated()
        {
            if (IsAuthenticated)
            {
                return true;
            }

            _logger.Error("Auth", "Not authenticated. Call AuthenticateAsync first.");
            return false;
        }

        private bool EnsureSession()
        {
            if (_state.IsSessionActive && !string.IsNullOrWhiteSpace(_state.SessionId))
            {
                return true;
            }

            _logger.Error("Session", "No active session. Call StartSessionAsync first.");
            return false;
        }

        /// <summary>
        /// Central request path used by every endpoint and by queue resends. It returns Succeeded
        /// on a 2xx response, Enqueued when a retryable failure was queued, and Failed otherwise.
        /// Transport exceptions other than cancellation become a synthetic network-error response.
        /// </summary>
        private async Task<SendRequestResult> SendRequestInternalAsync(string method, string route, object body, bool requiresAuth, bool queueOnRetry, string description, CancellationToken cancellationToken)
        {
            var url = BuildUrl(route);
            var request = new FirstLookHttpRequest
            {
                Method = method,
                Url = url,
                Body = body,
                TimeoutSeconds = _settings.requestTimeoutSeconds,
            };

            request.AddHeader("User-Agent", UserAgent);
            request.AddHeader("Frontend-Locale", FirstLookLocaleHelper.ToHeaderValue(_locale));

            // A missing token fails at once without sending or queueing, and returns a synthetic
            // response that has no status code.
            if (requiresAuth)
            {
                if (!EnsureAuthenticated())
                {
                    return SendRequestResult.Failed(new FirstLookHttpResponse { Error = "Missing auth token." });
                }

                // The header is built from the token current at send time, so a queued request
                // resent after re-authentication uses the new token.
                request.AddHeader("Authorization", $"Bearer {_state.JwtToken}");
            }

            FirstLookHttpResponse response;
            try
            {
                response = await _transport.SendAsync(request, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // StatusCode 0 plus IsNetworkError makes ShouldRetry treat a thrown transport
                // error as retryable.
                response = new FirstLookHttpResponse { StatusCode = 0, Error = ex.Message, IsNetworkError = true };
            }

            if (response.StatusCode == 403)
            {
                OnGameAccessForbidden?.Invoke();
            }

            // Clearing the token makes later EnsureAuthenticated checks fail until
            // AuthenticateAsync succeeds again; 401 is not retryable, so the request is not
            // queued.
            if (response.StatusCode == 401)
            {
                _state.JwtToken = null;
                _logger.Warning("Auth", "Received 401. Cleared cached auth token.");
                OnAuthenticationLost?.Invoke();
            }

            if (response.IsSuccessStatusCode)
            {
                _logger.Debug("Network", $"{description} succeeded ({response.StatusCode}).");
                return SendRequestResult.Succeeded(response);
            }

            // Response bodies appear in the warning only when includeResponseBodiesInErrorLogs is
            // on.
            var bodySuffix = _settings.includeResponseBodiesInErrorLogs ? $" Body: {response.Body}" : string.Empty;
            _logger.Warning("Network", $"{description} failed ({response.StatusCode}) Error={response.Error}.{bodySuffix}");

            // The route rather than the full URL is stored, so BuildUrl runs again on each resend.
            // Attempt starts at 0 and the entry is due immediately, so the next flush can pick it
            // up.
            if (queueOnRetry && ShouldRetry(response))
            {
                EnqueueRetry(new QueuedRequest
                {
                    Method = method,
                    Route = route,
                    Body = body,
                    RequiresAuth = requiresAuth,
                    Description = description,
                    Attempt = 0,
                    NextAttemptUtc = DateTime.UtcNow,
                });
                return SendRequestResult.Enqueued(response);
            }

            return SendRequestResult.Failed(response);
        }

        /// <summary>
        /// Resends at most one due request per call, with queueOnRetry false so a failed resend
        /// adjusts the existing entry instead of adding a duplicate. CancellationToken.None keeps
        /// the resend independent of the original caller's token.
        /// </summary>
        private async Task ProcessQueueAsync()
        {
            if (_isProcessingQueue)
            {
                return;
            }

            QueuedRequest queuedRequest = null;
            if (_retryQueue.Count > 0)
            {
                var now = DateTime.UtcNow;
                // Scans in list order and takes the first entry whose NextAttemptUtc has passed;
                // entries still backing off are skipped.
                for (int i = 0; i < _retryQueue.Count; i++)
                {
                    if (_retryQueue[i].NextAttemptUtc <= now)
                    {
                        queuedRequest = _retryQueue[i];
                        break;
                    }
                }
            }
            if (queuedRequest == null)
            {
                return;
            }

            _isProcessingQueue = true;
            try
            {
                var result = await SendRequestInternalAsync(
                    queuedRequest.Method,
                    queuedRequest.Route,
                    queuedRequest.Body,
                    queuedRequest.RequiresAuth,
                    false,
                    queuedRequest.Description,
                    CancellationToken.None);

                if (result.Success)
                {
                    _retryQueue.Remove(queuedRequest);
                    CheckRecoveryCompleted();
                    return;
                }

                var shouldRetry = ShouldRetry(result.Response);
                // With maxRetryAttempts 3, a queued entry is resent with Attempt 0, becomes 1,
                // then 2; when the resend at Attempt 2 fails, 3 < 3 is false and the entry is
                // dropped after three resends. A maxRetryAttempts of 1 or less drops it after the
                // first failed resend.
                if (shouldRetry && queuedRequest.Attempt + 1 < _settings.maxRetryAttempts)
                {
                    queuedRequest.Attempt++;
                    // Attempt has already been incremented, so the first backoff uses attempt 1,
                    // the initial delay.
                    queuedRequest.NextAttemptUtc = DateTime.UtcNow.AddSeconds(CalculateRetryDelaySeconds(queuedRequest.Attempt));
                    // Logs Attempt + 1 so the message shows the number of the upcoming try.
                    _logger.Warning("Recovery", $"Queued retry for {queuedRequest.Description} attempt {queuedRequest.Attempt + 1}");
                    return;
                }

                // Reached for a non-retryable response or when retries run out. OnRecoveryFailed
                // fires for this one request, and if the queue is now empty OnRecoveryCompleted
                // fires as well.
                _retryQueue.Remove(queuedRequest);
                OnRecoveryFailed?.Invoke();
                _logger.Error("Recovery", $"Queued request permanently failed: {queuedRequest.Description}");
                CheckRecoveryCompleted();
            }
            finally
            {
                // Cleared in finally so a thrown resend cannot leave the queue stuck.
                _isProcessingQueue = false;
            }
        }

        /// <summary>
        /// Adds to the queue and starts a recovery period only if none is active, so a burst of
        /// failures raises OnRecoveryStarted once.
        /// </summary>
        private void EnqueueRetry(QueuedRequest request)
        {
            _retryQueue.Add(request);
            if (!_recoveryActive)
            {
                _recoveryActive = true;
                OnRecoveryStarted?.Invoke();
                _logger.Info("Recovery", $"Recovery started. Queue size={GetPendingQueueCount()}");
            }
        }

        /// <summary>
        /// Ends the recovery period only when the queue is empty and recovery had begun, whether
        /// the last entry succeeded or was dropped.
        /// </summary>
        private void CheckRecoveryCompleted()
        {
            if (_retryQueue.Count == 0 && _recoveryActive)
            {
                _recoveryActive = false;
                OnRecoveryCompleted?.Invoke();
                _logger.Info("Recovery", "Recovery completed. Queue empty.");
            }
        }

        private int GetPendingQueueCount()
        {
            return _retryQueue.Count;
        }

        /// <summary>
        /// Doubles the delay per attempt from initialRetryDelaySeconds, capped at
        /// maxRetryDelaySeconds. With initial 2 and max 30, attempts 1 to 5 give 2, 4, 8, 16 and
        /// then 30 instead of 32. The Max keeps attempt 0 at the initial delay.
        /// </summary>
        private float CalculateRetryDelaySeconds(int attempt)
        {
            return Mathf.Min(_settings.initialRetryDelaySeconds * Mathf.Pow(2, Mathf.Max(0, attempt - 1)), _settings.maxRetryDelaySeconds);
        }

        /// <summary>
        /// Retries transport failures, missing or non-positive statuses, 408, 429 and any 5xx.
        /// Other 4xx responses, including 401 and 403, fail without queueing.
        /// </summary>
        private bool ShouldRetry(FirstLookHttpResponse response)
        {
            if (response == null)
            {
                return true;
            }

            if (response.IsNetworkError || response.StatusCode <= 0)
            {
                return true;
            }

            return response.StatusCode == 408 || response.StatusCode == 429 || response.StatusCode >= 500;
        }

        /// <summary>
        /// Absolute http or https routes pass through unchanged. Otherwise a trailing slash is
        /// trimmed from apiUrl and a leading slash is ensured on the route, so exactly one slash
        /// joins them; query strings in the route are kept as they are.
        /// </summary>
        private string BuildUrl(string route)
        {
            if (route.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                route.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return route;
            }

            var baseUrl = _settings.apiUrl.TrimEnd('/');
            var normalizedRoute = route.StartsWith("/") ? route : "/" + route;
            return baseUrl + normalizedRoute;
        }
        /// <summary>
        /// Increments this event's count and then sends every count accumulated so far, not just
        /// this event. After "a", "a", "b" the payload holds a=2 and b=1. Counts stay in _state and
        /// rise even when the send fails, and the request is never queued.
        /// </summary>
        public async Task<bool> PostSurveyTriggerEventAsync(string eventName, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            // TryGetValue leaves triggerCount at 0 for a first-seen name, so the first call stores
            // 1.
            _state.SurveyTriggerCounts.TryGetValue(eventName, out var triggerCount);
            _state.SurveyTriggerCounts[eventName] = triggerCount + 1;

            var eventData = new List<Dictionary<string, object>>();
            foreach (var triggerCountEntry in _state.SurveyTriggerCounts)
            {
                eventData.Add(new Dictionary<string, object>
                {
                    ["name"] = triggerCountEntry.Key,
                    ["value"] = triggerCountEntry.Value,
                });
            }

            var payload = new Dictionary<string, object>
            {
                ["event_data"] = eventData,
                ["source"] = ClientSource,
            };

            var result = await SendRequestInternalAsync("POST", "/client/v1/surveys/events", payload, true, false, $"Survey trigger {eventName}", cancellationToken);
            if (!result.Success)
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Triggered);
                return false;
            }

            // A blank or "null" body means no survey for this trigger; the call still returns
            // true, since the request itself succeeded.
            var responseBody = result.Response.Body?.Trim();
            if (string.IsNullOrEmpty(responseBody) || responseBody == "null")
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Triggered);
                return true;
            }

            try
            {
                var pageResponse = JsonConvert.DeserializeObject<FirstLookSurveyPageResponse>(responseBody);
                ProcessTriggeredSurvey(pageResponse);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Survey", $"Failed to parse survey trigger response: {ex.Message}");
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Triggered);
                return false;
            }
        }

        /// <summary>
        /// Queueing is allowed. Once the answers are delivered or queued, the survey id is recorded
        /// and the answers are merged into the draft, with later answers overwriting earlier ones
        /// for the same key.
        /// </summary>
        public async Task<bool> SubmitPartialSurveyResponseAsync(int surveyId, Dictionary<string, FirstLookSurveyResultAnswer> surveyAnswers, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            var payload = new Dictionary<string, object>
            {
                ["data"] = SerializeSurveyAnswers(surveyAnswers),
                ["source"] = ClientSource,
            };

            var result = await SendRequestInternalAsync("POST", $"/client/v1/surveys/{surveyId}/responses", payload, true, true, $"Survey partial response {surveyId}", cancellationToken);
            if (result.Success || result.Queued)
            {
                _state.CurrentSurveyId = surveyId;
                foreach (var answerEntry in surveyAnswers)
                {
                    _state.SurveyAnswersDraft[answerEntry.Key] = answerEntry.Value;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends one page without queueing. A completed response clears the current survey, page
        /// and draft and raises OnSurveySubmitted; otherwise the next page's ids are stored and the
        /// page is handed to OnNewSurveyPageAvailable.
        /// </summary>
        public async Task<bool> SubmitSurveyPageAsync(int surveyId, string surveyPageId, Dictionary<string, FirstLookSurveyResultAnswer> surveyAnswers, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            var payload = new Dictionary<string, object>
            {
                ["page_id"] = surveyPageId,
                ["data"] = SerializeSurveyAnswers(surveyAnswers),
                ["source"] = ClientSource,
            };

            var result = await SendRequestInternalAsync("POST", $"/client/v1/surveys/{surveyId}/pages", payload, true, false, $"Survey page response {surveyId}:{surveyPageId}", cancellationToken);
            if (!result.Success)
            {
                OnSurveySubmitFailed?.Invoke();
                return false;
            }

            FirstLookSurveyPageResponse pageResponse;
            try
            {
                pageResponse = JsonConvert.DeserializeObject<FirstLookSurveyPageResponse>(result.Response.Body);
            }
            catch (Exception ex)
            {
                _logger.Error("Survey", $"Failed to parse survey page response: {ex.Message}");
                OnSurveySubmitFailed?.Invoke();
                return false;
            }

            if (pageResponse == null)
            {
                _logger.Error("Survey", "Survey page response was null.");
                OnSurveySubmitFailed?.Invoke();
                return false;
            }

            if (pageResponse.Completed)
            {
                _state.CurrentSurveyId = null;
                _state.CurrentSurveyPageId = null;
                _state.SurveyAnswersDraft.Clear();
                OnSurveySubmitted?.Invoke();
                return true;
            }

            // For an incomplete survey the next page is read directly from the response's Survey
            // and Page.
            _state.CurrentSurveyId = pageResponse.Survey.Id;
            _state.CurrentSurveyPageId = pageResponse.Page.Id;
            OnNewSurveyPageAvailable?.Invoke(pageResponse.Page);
            return true;
        }

        /// <summary>
        /// Opens the system browser on clientUrl with the current JWT in the path and the survey
        /// route as a query value. It needs a token, a survey UUID and a client URL; if any is
        /// missing it logs and returns without opening anything.
        /// </summary>
        public void ActivateSurveyBrowserOverlay(string surveyUuid)
        {
            if (!EnsureAuthenticated())
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(surveyUuid))
            {
                _logger.Warning("Survey", "Cannot open browser survey overlay without survey UUID.");
                return;
            }

            if (string.IsNullOrWhiteSpace(_settings.clientUrl))
            {
                _logger.Warning("Survey", "Cannot open browser survey overlay without client URL setting.");
                return;
            }

            var baseUrl = _settings.clientUrl.TrimEnd('/');
            Application.OpenURL($"{baseUrl}/auth/client/{_state.JwtToken}?route=/client/survey/v2/{surveyUuid}?source=unity");
        }

        /// <summary>
        /// Fetches the feedback survey with a GET whose body is an empty dictionary. A true result
        /// covers both a shown survey and "none available"; false means the request or parsing
        /// failed.
        /// </summary>
        public async Task<bool> GetFeedbackSurveyAsync(CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            var payload = new Dictionary<string, object>();
            var result = await SendRequestInternalAsync("GET", "/client/v1/surveys/feedback", payload, true, false, "Get Feedback Survey", cancellationToken);
            if (!result.Success)
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Feedback);
                return false;
            }

            var body = result.Response.Body?.Trim();
            if (string.IsNullOrEmpty(body) || body == "null")
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Feedback);
                return true;
            }

            try
            {
                var pageResponse = JsonConvert.DeserializeObject<FirstLookSurveyPageResponse>(body);
                ProcessFeedbackSurvey(pageResponse);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Survey", $"Failed to parse feedback survey response: {ex.Message}");
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Feedback);
                return false;
            }
        }

        /// <summary>
        /// Asks for at most one triggered survey and processes the first, which records its ids in
        /// _state and raises the native or browser event.
        /// </summary>
        public async Task<bool> GetLatestTriggeredSurveyAsync(CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return false;
            }

            var (fetchSucceeded, responses) = await FetchTriggeredSurveyResponsesAsync(1, cancellationToken);
            if (!fetchSucceeded)
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Triggered);
                return false;
            }

            if (responses.Count == 0)
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Triggered);
                return true;
            }

            ProcessTriggeredSurvey(responses[0]);
            return true;
        }

        /// <summary>
        /// Returns triggered surveys whose client configuration is enabled, without raising events
        /// or changing survey state. Failure and "none available" both produce an empty list.
        /// </summary>
        public async Task<List<FirstLookSurveyData>> GetTriggeredSurveysAsync(int? limit = null, CancellationToken cancellationToken = default)
        {
            if (!EnsureAuthenticated())
            {
                return new List<FirstLookSurveyData>();
            }

            var (fetchSucceeded, responses) = await FetchTriggeredSurveyResponsesAsync(limit, cancellationToken);
            if (!fetchSucceeded || responses.Count == 0)
            {
                return new List<FirstLookSurveyData>();
            }

            var results = new List<FirstLookSurveyData>();
            foreach (var pageResponse in responses)
            {
                if (TryGetEnabledClientConfig(pageResponse) == null)
                {
                    continue;
                }

                results.Add(new FirstLookSurveyData
                {
                    Survey = pageResponse.Survey,
                    SurveyPage = pageResponse.Page,
                    SurveyAnswers = new Dictionary<string, FirstLookSurveyResultAnswer>(),
                });
            }

            return results;
        }

        /// <summary>
        /// Appends limit as a query parameter only when it is given. The list in the returned tuple
        /// is never null; the flag is false only for a failed request or unparseable JSON.
        /// </summary>
        private async Task<(bool fetchSucceeded, List<FirstLookSurveyPageResponse> responses)> FetchTriggeredSurveyResponsesAsync(int? limit, CancellationToken cancellationToken)
        {
            var url = limit.HasValue
                ? $"/client/v1/surveys/triggered?limit={limit.Value}"
                : "/client/v1/surveys/triggered";
            var result = await SendRequestInternalAsync("GET", url, new Dictionary<string, object>(), true, false, "Get triggered surveys", cancellationToken);
            if (!result.Success)
            {
                return (false, new List<FirstLookSurveyPageResponse>());
            }

            var body = result.Response.Body?.Trim();
            if (string.IsNullOrEmpty(body) || body == "null")
            {
                return (true, new List<FirstLookSurveyPageResponse>());
            }

            try
            {
                var responses = JsonConvert.DeserializeObject<List<FirstLookSurveyPageResponse>>(body);
                if (responses == null || responses.Count == 0)
                {
                    return (true, new List<FirstLookSurveyPageResponse>());
                }

                return (true, responses);
            }
            catch (Exception ex)
            {
                _logger.Error("Survey", $"Failed to parse triggered surveys response: {ex.Message}");
                return (false, new List<FirstLookSurveyPageResponse>());
            }
        }

        /// <summary>
        /// Converts each answer to a string with SerializeAnswer, keeping the question keys.
        /// </summary>
        private Dictionary<string, string> SerializeSurveyAnswers(Dictionary<string, FirstLookSurveyResultAnswer> surveyAnswers)
        {
            var data = new Dictionary<string, string>();
            foreach (var entry in surveyAnswers)
            {
                data[entry.Key] = SerializeAnswer(entry.Value);
            }

            return data;
        }

        /// <summary>
        /// Uses the first usable form: a non-negative AnswerInt, then non-blank AnswerText, then a
        /// comma-joined AnswerArray. AnswerInt 0 gives "0", so text is used only when AnswerInt is
        /// negative. AnswerInt -1, blank text and array ["a","b"] give "a,b"; a null answer gives
        /// "".
        /// </summary>
        private static string SerializeAnswer(FirstLookSurveyResultAnswer answer)
        {
            if (answer == null)
            {
                return string.Empty;
            }

            if (answer.AnswerInt >= 0)
            {
                return answer.AnswerInt.ToString(CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrWhiteSpace(answer.AnswerText))
            {
                return answer.AnswerText;
            }

            if (answer.AnswerArray != null && answer.AnswerArray.Count > 0)
            {
                return string.Join(",", answer.AnswerArray);
            }

            return string.Empty;
        }

        private static FirstLookSurveyClientConfig TryGetEnabledClientConfig(FirstLookSurveyPageResponse pageResponse)
        {
            // A null at any level of the settings chain, or a disabled config, returns null, which
            // callers treat as "no survey".
            var clientConfig = pageResponse?.Survey?.Settings?.SurveyV2?.Distribution?.Platforms?.Client;
            if (clientConfig == null || !clientConfig.Enabled)
            {
                return null;
            }

            return clientConfig;
        }

        /// <summary>
        /// Records the survey and page ids before raising events, so a handler can submit pages at
        /// once. Native surveys go to OnNewNativeSurveyAvailable with empty answers; every other
        /// distribution gets the browser event with the survey UUID.
        /// </summary>
        private void ProcessTriggeredSurvey(FirstLookSurveyPageResponse pageResponse)
        {
            var clientConfig = TryGetEnabledClientConfig(pageResponse);
            if (clientConfig == null)
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Triggered);
                return;
            }

            _state.CurrentSurveyId = pageResponse.Survey.Id;
            _state.CurrentSurveyPageId = pageResponse.Page.Id;

            if (clientConfig.Distribution == FirstLookSurveyClientDistribution.Native)
            {
                OnNewNativeSurveyAvailable?.Invoke(new FirstLookSurveyData
                {
                    Survey = pageResponse.Survey,
                    SurveyPage = pageResponse.Page,
                    SurveyAnswers = new Dictionary<string, FirstLookSurveyResultAnswer>(),
                });
                return;
            }

            OnNewBrowserSurveyAvailable?.Invoke(pageResponse.Survey.Uuid);
        }

        /// <summary>
        /// Same dispatch as the triggered path, except it does not record the survey in _state and
        /// the native case raises OnNewFeedbackSurveyAvailable.
        /// </summary>
        private void ProcessFeedbackSurvey(FirstLookSurveyPageResponse pageResponse)
        {
            var clientConfig = TryGetEnabledClientConfig(pageResponse);
            if (clientConfig == null)
            {
                RaiseNoSurveyAvailable(FirstLookSurveyChannel.Feedback);
                return;
            }

            if (clientConfig.Distribution == FirstLookSurveyClientDistribution.Native)
            {
                OnNewFeedbackSurveyAvailable?.Invoke(new FirstLookSurveyData
                {
                    Survey = pageResponse.Survey,
                    SurveyPage = pageResponse.Page,
                    SurveyAnswers = new Dictionary<string, FirstLookSurveyResultAnswer>(),
                });
                return;
            }

            OnNewBrowserSurveyAvailable?.Invoke(pageResponse.Survey.Uuid);
        }

        // Persistent UUID for anonymous auth, resolved via the injected identity store and
        // fixed at construction for the client's lifetime.
        private readonly string _userUuid;
        private FirstLookLocale _locale;
        /// <summary>
        /// Empty means no override, so PostCounterEventAsync falls back to settings.buildVersion.
        /// </summary>
        private string _buildVersionOverride = string.Empty;

        // Linked platforms accumulated from auth responses
        private readonly List<string> _linkedPlatforms = new List<string>();

        /// <summary>
        /// Carries one of three outcomes from SendRequestInternalAsync; Success and Queued are
        /// never both true, and Response is always set, though it may be a synthetic response built
        /// locally.
        /// </summary>
        private readonly struct SendRequestResult
        {
            private SendRequestResult(bool success, bool queued, FirstLookHttpResponse response)
            {
                Success = success;
                Queued = queued;
                Response = response;
            }

            public bool Success { get; }

            public bool Queued { get; }

            public FirstLookHttpResponse Response { get; }

            public static SendRequestResult Succeeded(FirstLookHttpResponse response)
            {
                return new SendRequestResult(true, false, response);
            }

            public static SendRequestResult Enqueued(FirstLookHttpResponse response)
            {
                return new SendRequestResult(false, true, response);
            }

            public static SendRequestResult Failed(FirstLookHttpResponse response)
            {
                return new SendRequestResult(false, false, response);
            }
        }

        /// <summary>
        /// The first successful call creates the client; later calls return that instance and
        /// ignore their arguments until Reset. Without a transport, a UnityWebRequest-based one is
        /// used.
        /// </summary>
        public static FirstLookClient Initialize(FirstLookSettings settings, IFirstLookTransport transport = null, IFirstLookIdentityStore identityStore = null)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (Instance != null)
            {
                return Instance;
            }

            var effectiveTransport = transport ?? new UnityWebRequestTransport();
            Instance = new FirstLookClient(settings, effectiveTransport, new FirstLookLogger(settings.logLevel, "FirstLook"), identityStore);
            Instance._logger.Info("Init", "FirstLook client initialized.");
            return Instance;
        }

        public FirstLookLocale Locale => _locale;

        /// <summary>
        /// Affects only requests built after the call, including queued resends, since the header
        /// is added at send time.
        /// </summary>
        public void SetLocale(FirstLookLocale locale)
        {
            _locale = locale;
            _logger.Info("Locale", $"Locale set to {FirstLookLocaleHelper.ToHeaderValue(_locale)}");
        }

        /// <summary>
        /// The id fixed at construction, used for anonymous sign-in and for the console and store
        /// payloads.
        /// </summary>
        public string GetUserUUID()
        {
            return _userUuid;
        }

        /// <summary>
        /// Returns the live internal list typed as read-only, so it reflects later replacements
        /// made by AuthenticateAsync.
        /// </summary>
        public IReadOnlyList<string> GetLinkedPlatforms()
        {
            return _linkedPlatforms;
        }

        /// <summary>
        /// Null is stored as empty, which restores the settings build version for later counter
        /// events.
        /// </summary>
        public void OverrideBuildVersion(string buildVersion)
        {
            _buildVersionOverride = buildVersion ?? string.Empty;
            _logger.Info("Analytics", $"Build version override set: {_buildVersionOverride}");
        }

        /// <summary>
        /// Clears only the static reference; the next Initialize builds a new client with fresh
        /// state and an empty retry queue.
        /// </summary>
        internal static void Reset()
        {
            Instance = null;
        }
    }
}
