/*
 * JSON shapes returned by the platform-linking and player-claim calls, mapped from snake_case keys
 * through Newtonsoft attributes. FirstLookPlatformLinkResponse carries a token and the linked
 * platforms. For account merges it also holds two FirstLookMergeConflict snapshots of the same
 * shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fendezo.FirstLook.Models
{
    public sealed class FirstLookPlatformLinkResponse
    {
        [JsonProperty("jwt_token")]
        public string JwtToken { get; set; }

        [JsonProperty("merge_required")]
        public bool MergeRequired { get; set; }

        /// <summary>
        /// Collections and nested objects start non-null, so a response that omits these keys
        /// leaves them empty rather than null.
        /// </summary>
        [JsonProperty("linked_platforms")]
        public List<string> LinkedPlatforms { get; set; } = new List<string>();

        /// <summary>
        /// Conflicts and CombinedData share one type, so each holds a playtime value plus the three
        /// string maps.
        /// </summary>
        [JsonProperty("conflicts")]
        public FirstLookMergeConflict Conflicts { get; set; } = new FirstLookMergeConflict();

        [JsonProperty("combined_data")]
        public FirstLookMergeConflict CombinedData { get; set; } = new FirstLookMergeConflict();
    }

    public sealed class FirstLookMergeConflict
    {
        [JsonProperty("playtime")]
        public int Playtime { get; set; }

        [JsonProperty("purchases")]
        public Dictionary<string, string> Purchases { get; set; } = new Dictionary<string, string>();

        [JsonProperty("preferences")]
        public Dictionary<string, string> Preferences { get; set; } = new Dictionary<string, string>();

        [JsonProperty("stats")]
        public Dictionary<string, string> Stats { get; set; } = new Dictionary<string, string>();
    }

    public sealed class FirstLookGetPlayerClaimResponse
    {
        [JsonProperty("claim_url")]
        public string ClaimUrl { get; set; }

        [JsonProperty("claim_qr_code")]
        public string ClaimQrCode { get; set; }
    }
}
