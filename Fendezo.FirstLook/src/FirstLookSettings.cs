/*
 * An Inspector-editable asset holding the endpoints, game identity, retry, timeout, queue and
 * logging options that a FirstLook client is configured from.
 */
using Fendezo.FirstLook.Logging;
using UnityEngine;

namespace Fendezo.FirstLook
{
    [CreateAssetMenu(menuName = "FirstLook/Settings", fileName = "FirstLookSettings")]
    public sealed class FirstLookSettings : ScriptableObject
    {
        public bool includeResponseBodiesInErrorLogs = false;

        [Header("Endpoints")]
        public string apiUrl = "https://api.playtest.example";
        public string clientUrl = "https://playtest.example";

        [Header("Game")]
        public string gameSlug = "";
        public string buildVersion = "";

        /// <summary>
        /// The Min attributes only clamp values entered in the Inspector; values set from code are
        /// not checked by this class.
        /// </summary>
        [Header("Reliability")]
        [Min(1)]
        public int maxRetryAttempts = 3;

        [Min(0.1f)]
        public float initialRetryDelaySeconds = 1f;

        [Min(0.5f)]
        public float maxRetryDelaySeconds = 30f;

        [Min(1)]
        public int requestTimeoutSeconds = 20;

        [Header("Queue")]
        public bool autoStartQueueProcessing = true;

        /// <summary>
        /// This is counted in frames, so the wall-clock interval changes with frame rate.
        /// </summary>
        [Min(1)]
        public int queueFlushIntervalFrames = 30;

        [Header("Logging")]
        public FirstLookLogLevel logLevel = FirstLookLogLevel.Error;
    }
}
