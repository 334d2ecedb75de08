/*
 * Sends a FirstLookHttpRequest through UnityWebRequest and turns the outcome into a
 * FirstLookHttpResponse. A non-null body is serialized to JSON with Newtonsoft and sent as UTF-8,
 * and the request headers are copied on. Completion is then awaited by yielding in a loop that
 * checks the cancellation token on every pass.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Fendezo.FirstLook.Transport
{
    public sealed class UnityWebRequestTransport : IFirstLookTransport
    {
        public async Task<FirstLookHttpResponse> SendAsync(FirstLookHttpRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            using var unityRequest = new UnityWebRequest(request.Url, request.Method);
            unityRequest.timeout = request.TimeoutSeconds;

            unityRequest.downloadHandler = new DownloadHandlerBuffer();
            if (request.Body != null)
            {
                var serialized = JsonConvert.SerializeObject(request.Body);
                var payload = Encoding.UTF8.GetBytes(serialized);
                unityRequest.uploadHandler = new UploadHandlerRaw(payload);
                unityRequest.SetRequestHeader("Content-Type", "application/json");
            }

            // These are applied after the JSON Content-Type, so a Content-Type given in
            // request.Headers is the one set last.
            foreach (var header in request.Headers)
                unityRequest.SetRequestHeader(header.Key, header.Value);

            var operation = unityRequest.SendWebRequest();

            while (!operation.isDone)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    // The native request is aborted before OperationCanceledException is thrown,
                    // so a cancelled call does not keep downloading.
                    unityRequest.Abort();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                await Task.Yield();
            }

            // The response is built before the using declaration disposes the request. HTTP errors
            // such as 404 are not network errors: they arrive with IsNetworkError false and the
            // status code set.
            return new FirstLookHttpResponse
            {
                StatusCode = (int)unityRequest.responseCode,
                Body = unityRequest.downloadHandler?.text ?? string.Empty,
                Error = unityRequest.error ?? string.Empty,
                IsNetworkError = unityRequest.result == UnityWebRequest.Result.ConnectionError || unityRequest.result == UnityWebRequest.Result.DataProcessingError
            };
        }
    }
}
