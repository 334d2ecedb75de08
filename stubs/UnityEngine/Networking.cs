// Part of the plain engine stand-in: UnityWebRequest carried over HttpClient, with only the members
// the SDK's transport calls.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private readonly HttpRequestMessage _message;
        private bool _aborted;

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest(string url, string method)
        {
            _message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public UploadHandlerRaw uploadHandler { get; set; }
        public DownloadHandlerBuffer downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;

        public void SetRequestHeader(string name, string value)
        {
            if (!_message.Headers.TryAddWithoutValidation(name, value))
                (_message.Content ??= new ByteArrayContent(uploadHandler?.data ?? Array.Empty<byte>())).Headers.TryAddWithoutValidation(name, value);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (uploadHandler != null && _message.Content == null)
                _message.Content = new ByteArrayContent(uploadHandler.data);
            if (timeout > 0)
                _abort.CancelAfter(TimeSpan.FromSeconds(timeout));
            // Unity throws an InvalidOperationException when SendWebRequest is called on a request
            // that was already sent; this stub makes no such check before starting a second send
            // of the same message.
            return new UnityWebRequestAsyncOperation(SendAsync());
        }

        private async Task SendAsync()
        {
            try
            {
                using var response = await Http.SendAsync(_message, _abort.Token);
                responseCode = (long)response.StatusCode;
                var body = await response.Content.ReadAsByteArrayAsync(_abort.Token);
                if (downloadHandler != null)
                    downloadHandler.text = Encoding.UTF8.GetString(body);
                result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
                error = result == Result.ProtocolError ? $"HTTP/1.1 {responseCode} {response.ReasonPhrase}" : null;
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = timeout > 0 && !_aborted ? "Request timeout" : "Request aborted";
            }
            catch (HttpRequestException ex)
            {
                result = Result.ConnectionError;
                error = ex.Message;
            }
            catch (Exception ex)
            {
                result = Result.DataProcessingError;
                error = ex.Message;
            }
        }

        public void Abort()
        {
            _aborted = true;
            _abort.Cancel();
        }

        public void Dispose()
        {
            _message.Dispose();
            _abort.Dispose();
        }
    }

    public sealed class UnityWebRequestAsyncOperation
    {
        private readonly Task _task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            _task = task;
        }

        public bool isDone => _task.IsCompleted;
    }

    public sealed class UploadHandlerRaw
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }

        public byte[] data { get; }
    }

    public sealed class DownloadHandlerBuffer
    {
        public string text { get; internal set; }
    }
}
