/*
 * Describes one HTTP call independently of any transport, holding the body as an object for the
 * transport to serialize.
 */
using System.Collections.Generic;

namespace Fendezo.FirstLook.Transport
{
    public sealed class FirstLookHttpRequest
    {
        public string Url { get; set; } = "";
        public string Method { get; set; } = "GET";
        public Dictionary<string, string> Headers { get; } = new();
        public object Body { get; set; }
        public int TimeoutSeconds { get; set; } = 20;

        public FirstLookHttpRequest AddHeader(string key, string value)
        {
            // Replaces any existing value under the same case-sensitive key and returns this so
            // that calls can chain.
            Headers[key] = value;
            return this;
        }
    }
}
