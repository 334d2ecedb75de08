/*
 * Abstracts the HTTP layer as one cancellable asynchronous call that sends a request and returns
 * its response.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Fendezo.FirstLook.Transport
{
    public interface IFirstLookTransport
    {
        Task<FirstLookHttpResponse> SendAsync(FirstLookHttpRequest request, CancellationToken cancellationToken = default);
    }
}
