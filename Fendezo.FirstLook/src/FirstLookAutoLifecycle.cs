/*
 * Unity component that prepares the FirstLook client when the scene starts, or when run from the
 * inspector context menu. It loads settings, initializes the shared client, optionally
 * authenticates with a Steam-then-anonymous fallback, optionally starts a session, and reports the
 * result through OnReady. Every awaited call shares one cancellation source, which each run
 * recreates and OnDestroy cancels. A session started by this component is marked as owned, so
 * quitting ends only that session and leaves any session that was already active alone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Fendezo.FirstLook.Models;

namespace Fendezo.FirstLook
{
    [DisallowMultipleComponent]
    public sealed class FirstLookAutoLifecycle : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private FirstLookSettings firstLookSettings;

        [Header("Authentication")]
        [SerializeField] private bool authenticateOnStart = true;
        [SerializeField] private FirstLookAuthMode authMode;
        [Tooltip("Used when Auth Mode is Anonymous.")]
        [SerializeField] private string anonymousId = string.Empty;

        [Header("Session")]
        [SerializeField] private bool startSessionOnStart = true;
        [SerializeField] private bool endOwnedSessionOnApplicationQuit = true;

        private FirstLookClient _client;
        private CancellationTokenSource _cancellation;
        private bool _isRunning;
        /// <summary>
        /// Set true only when this component's own StartSessionAsync call succeeds. It is reset at
        /// the start of every run and decides whether OnApplicationQuit ends the session.
        /// </summary>
        private bool _ownsSession;

        /// <summary>
        /// Raised once per finished run with the overall success flag. It is not raised when the
        /// run was cancelled or skipped by the re-entrancy guard.
        /// </summary>
        public event Action<bool> OnReady;

        public FirstLookClient Client => _client;

        /// <summary>
        /// Nothing escapes this async void method, because RunLifecycleAsync catches every
        /// exception itself.
        /// </summary>
        private async void Start()
        {
            await RunLifecycleAsync();
        }

        [ContextMenu("Run Auto Lifecycle")]
        public async void RunAutoLifecycleNow()
        {
            await RunLifecycleAsync();
        }

        private async Task RunLifecycleAsync()
        {
            // A second call while a run is still awaiting returns here at once, without raising
            // OnReady.
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            _ownsSession = false;
            // Each run gets a fresh token, so an earlier cancellation does not abort the new run.
            _cancellation?.Dispose();
            _cancellation = new CancellationTokenSource();

            var success = false;
            var cancelled = false;
            try
            {
                success = await RunLifecycleCoreAsync();
            }
            catch (OperationCanceledException)
            {
                cancelled = true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[FirstLookAutoLifecycle] Unexpected error: {ex}");
            }
            finally
            {
                // This flag is cleared in finally, so a failed or cancelled run can be started
                // again.
                _isRunning = false;
            }

            // A cancellation means OnDestroy ran, so listeners are not notified.
            if (!cancelled)
            {
                OnReady?.Invoke(success);
            }
        }

        private async Task<bool> RunLifecycleCoreAsync()
        {
            var resolvedSettings = ResolveSettings();
            if (resolvedSettings == null)
            {
                Debug.LogError("[FirstLookAutoLifecycle] Missing FirstLookSettings. Assign settings or create Resources/FirstLookSettings.");
                return false;
            }

            _client = FirstLookBootstrap.InitializeWithSettings(resolvedSettings);
            if (_client == null)
            {
                Debug.LogError("[FirstLookAutoLifecycle] Failed to initialize FirstLookClient.");
                return false;
            }

            // Authentication is skipped when the shared client is already authenticated, for
            // example from an earlier run.
            if (authenticateOnStart && !_client.IsAuthenticated)
            {
                var authResult = await AuthenticateWithFallbackAsync();
                if (!authResult.Success)
                {
                    return false;
                }
            }

            // With session start disabled, success means only that initialization and any
            // authentication worked.
            if (!startSessionOnStart)
            {
                return true;
            }

            // This is reached when authenticateOnStart is off and the shared client was never
            // authenticated.
            if (!_client.IsAuthenticated)
            {
                Debug.LogWarning("[FirstLookAutoLifecycle] Session start skipped because client is not authenticated.");
                return false;
            }

            // An existing session counts as success, but _ownsSession stays false, so quitting
            // will not end it.
            if (_client.IsSessionActive)
            {
                return true;
            }

            // If OnDestroy nulled the source during an earlier await, this throws, and
            // RunLifecycleAsync treats the run as cancelled.
            var sessionStarted = await _client.StartSessionAsync(_cancellation?.Token ?? throw new OperationCanceledException());
            if (!sessionStarted)
            {
                Debug.LogWarning("[FirstLookAutoLifecycle] StartSessionAsync returned false.");
                return false;
            }

            _ownsSession = true;
            return true;
        }

        private async Task<FirstLookAuthResult> AuthenticateWithFallbackAsync()
        {
            if (TryBuildSteamRequest(out var steamRequest))
            {
                var steamResult = await _client.AuthenticateAsync(steamRequest, _cancellation.Token);
                if (steamResult.Success)
                {
                    return steamResult;
                }

                // Only the AttemptAnonymous code falls through to anonymous auth. Every other
                // Steam failure is returned unchanged.
                if (steamResult.Code != FirstLookClientErrorCode.AttemptAnonymous)
                {
                    Debug.LogError($"[FirstLookAutoLifecycle] Steam authentication failed (status={steamResult.StatusCode}) error={steamResult.Error}");
                    return steamResult;
                }

                Debug.LogWarning("[FirstLookAutoLifecycle] Steam authentication returned AttemptAnonymous; falling back to anonymous auth.");
            }

            return await AuthenticateAnonymousAsync();
        }

        private async Task<FirstLookAuthResult> AuthenticateAnonymousAsync()
        {
            // A null, empty or whitespace-only anonymousId is passed on as null.
            var request = string.IsNullOrWhiteSpace(anonymousId)
                ? FirstLookAuthRequest.Anonymous(null)
                : FirstLookAuthRequest.Anonymous(anonymousId);

            var anonymousResult = await _client.AuthenticateAsync(request, _cancellation.Token);
            if (!anonymousResult.Success)
            {
                Debug.LogError($"[FirstLookAutoLifecycle] Anonymous authentication failed (status={anonymousResult.StatusCode}) error={anonymousResult.Error}");
            }

            return anonymousResult;
        }

        private bool TryBuildSteamRequest(out FirstLookAuthRequest request)
        {
            request = null;

            if (authMode != FirstLookAuthMode.Steam)
            {
                return false;
            }

            // In Steam mode this logs an error and returns false, so AuthenticateWithFallbackAsync
            // goes straight to anonymous authentication.
            Debug.LogError("[FirstLookAutoLifecycle] Steam auth mode selected but Steamworks.NET is not installed. " +
                           "Add com.rlabrecque.steamworks.net to your manifest.json, or switch Auth Mode to Anonymous.");
            return false;
        }

        private FirstLookSettings ResolveSettings()
        {
            if (firstLookSettings != null)
            {
                return firstLookSettings;
            }

            // The fallback loads an asset named FirstLookSettings from any Resources folder. It
            // returns null if there is none, which fails the run.
            return Resources.Load<FirstLookSettings>("FirstLookSettings");
        }

        private void OnApplicationQuit()
        {
            if (!endOwnedSessionOnApplicationQuit || !_ownsSession || _client == null)
            {
                return;
            }

            // The call is fire-and-forget with no token, because the app is quitting and
            // _cancellation may already be gone.
            _ = _client.EndSessionAsync(default(CancellationToken));
        }

        private void OnDestroy()
        {
            if (_cancellation == null)
            {
                return;
            }

            // Cancelling unblocks any in-flight awaits of a running lifecycle before the source is
            // disposed and cleared.
            _cancellation.Cancel();
            _cancellation.Dispose();
            _cancellation = null;
        }
    }
}
