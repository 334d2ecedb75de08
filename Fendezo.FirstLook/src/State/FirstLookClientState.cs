/*
 * Mutable per-client state: the auth token, the active session, the current survey position, a
 * draft of survey answers, and per-key trigger counts and active durations.
 */
using System;
using System.Collections.Generic;
using Fendezo.FirstLook.Models;

namespace Fendezo.FirstLook.State
{
    internal sealed class FirstLookClientState
    {
        public string JwtToken { get; set; }
        public string SessionId { get; set; }
        public bool IsSessionActive { get; set; }
        public int? CurrentSurveyId { get; set; }
        public string CurrentSurveyPageId { get; set; }
        public Dictionary<string, FirstLookSurveyResultAnswer> SurveyAnswersDraft { get; } = new Dictionary<string, FirstLookSurveyResultAnswer>();
        /// <summary>
        /// Trigger counts and durations ignore case, so "Boss" and "boss" share one entry, whereas
        /// answer drafts use the default case-sensitive comparer.
        /// </summary>
        public Dictionary<string, int> SurveyTriggerCounts { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> ActiveDurations { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }
}
