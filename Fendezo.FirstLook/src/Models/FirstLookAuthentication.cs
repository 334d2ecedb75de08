/*
 * Models for signing in and for its outcome. Each static factory of FirstLookAuthRequest sets
 * Method plus just the fields that its sign-in path uses, leaving the rest null or zero.
 * FirstLookAuthResult carries the outcome of one sign-in attempt. FirstLookAuthSessionResult pairs
 * that outcome with whether a session was then started.
 */
using System;
using System.Collections.Generic;

namespace Fendezo.FirstLook.Models
{
    /// <summary>
    /// Setters are private, so fields are filled only by the factories below; an instance made with
    /// a bare new has every field unset.
    /// </summary>
    public sealed class FirstLookAuthRequest
    {
        public FirstLookAuthMethod Method { get; private set; }
        public string AnonymousId { get; private set; }
        public string SteamTicket { get; private set; }
        public int SteamAppId { get; private set; }
        public string PlatformName { get; private set; }
        public string PlatformTicket { get; private set; }
        public string PlatformUserId { get; private set; }
        public string GoogleIdTokenValue { get; private set; }

        /// <summary>
        /// A null id is stored as null, since nothing here generates one.
        /// </summary>
        public static FirstLookAuthRequest Anonymous(string anonymousId = null)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Anonymous,
                AnonymousId = anonymousId,
            };
        }

        public static FirstLookAuthRequest Steam(string steamTicket, int steamAppId)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Steam,
                SteamTicket = steamTicket,
                SteamAppId = steamAppId,
            };
        }

        public static FirstLookAuthRequest GoogleIdToken(string idToken)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Google,
                GoogleIdTokenValue = idToken,
            };
        }

        /// <summary>
        /// This is the generic path: PlatformName names the platform, whereas the dedicated
        /// factories below encode the platform in Method instead.
        /// </summary>
        public static FirstLookAuthRequest Platform(string platformName, string platformTicket, string platformUserId = null)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Platform,
                PlatformName = platformName,
                PlatformTicket = platformTicket,
                PlatformUserId = platformUserId,
            };
        }

        /// <summary>
        /// PlayStation, Xbox, Discord and Epic all reuse PlatformTicket and PlatformUserId for
        /// their credential and user id and leave PlatformName null, so Method is the only field
        /// that tells these requests apart.
        /// </summary>
        public static FirstLookAuthRequest PlayStation(string authCode, string userId = null)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.PlayStation,
                PlatformTicket = authCode,
                PlatformUserId = userId,
            };
        }

        public static FirstLookAuthRequest Xbox(string xstsToken, string userId = null)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Xbox,
                PlatformTicket = xstsToken,
                PlatformUserId = userId,
            };
        }

        public static FirstLookAuthRequest Discord(string accessToken, string userId = null)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Discord,
                PlatformTicket = accessToken,
                PlatformUserId = userId,
            };
        }

        public static FirstLookAuthRequest Epic(string authToken, string userId = null)
        {
            return new FirstLookAuthRequest
            {
                Method = FirstLookAuthMethod.Epic,
                PlatformTicket = authToken,
                PlatformUserId = userId,
            };
        }
    }

    public sealed class FirstLookAuthResult
    {
        public bool Success { get; set; }
        public string JwtToken { get; set; }
        public string Error { get; set; }
        public int StatusCode { get; set; }
        public FirstLookClientErrorCode? Code { get; set; }
        public bool MergeRequired { get; set; }
        /// <summary>
        /// It starts as an empty array, so readers can enumerate it without a null check unless a
        /// caller assigns null.
        /// </summary>
        public IReadOnlyList<string> LinkedPlatforms { get; set; } = Array.Empty<string>();
    }

    public sealed class FirstLookAuthSessionResult
    {
        public bool SessionStarted { get; set; }
        public string SessionId { get; set; }
        public FirstLookAuthResult AuthResult { get; set; }

        /// <summary>
        /// This is true only when all three conditions hold; a successful sign-in whose session did
        /// not start gives false, and so does a null AuthResult.
        /// </summary>
        public bool Success => AuthResult != null && AuthResult.Success && SessionStarted;
    }
}
