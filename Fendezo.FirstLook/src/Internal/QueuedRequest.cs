/*
 * Describes one HTTP call held in a queue, with an attempt counter and a UTC due time that
 * defaults to when the object was created.
 */
using System;

namespace Fendezo.FirstLook.Internal
{
    internal sealed class QueuedRequest
    {
        public string Method { get; set; }
        public string Route { get; set; }
        public object Body { get; set; }
        public bool RequiresAuth { get; set; } = true;
        public string Description { get; set; }
        public int Attempt { get; set; }
        public DateTime NextAttemptUtc { get; set; } = DateTime.UtcNow;
    }
}
