/*
 * Result of one HTTP call as a transport reports it, kept apart from whether a network failure
 * occurred.
 */
namespace Fendezo.FirstLook.Transport
{
    public sealed class FirstLookHttpResponse
    {
        public int StatusCode { get; set; }
        public string Body { get; set; } = "";
        public bool IsNetworkError { get; set; }
        public string Error { get; set; } = "";

        /// <summary>
        /// The 2xx range is inclusive: 200 and 299 succeed, while 300 does not.
        /// </summary>
        public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode <= 299;
    }
}
