// Stand-in for the Unity engine (UnityEngine.Networking and WWW): real HTTP through System.Net.Http, answers handed over on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One GET on the thread pool. A new HttpClient per request, so HttpClient.DefaultProxy or
    // http_proxy (read when its handler is made) decides where the request goes.
    internal sealed class HttpFetch
    {
        static readonly List<HttpFetch> inFlight = new List<HttpFetch>();

        Task task;
        Action<HttpFetch> done;
        public long code;
        public byte[] data;
        public string error;
        public bool connectionError;

        static HttpFetch()
        {
            Engine.BeforeFrame += TakeOver;
        }

        // timeout in seconds, 0 = none.
        public static void Get(string url, int timeout, Action<HttpFetch> done)
        {
            HttpFetch f = new HttpFetch();
            f.done = done;
            f.task = Task.Run(() => f.Run(url, timeout));
            inFlight.Add(f);
        }

        async Task Run(string url, int timeout)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan;
                    using (HttpResponseMessage answer = await client.GetAsync(url))
                    {
                        code = (long)answer.StatusCode;
                        data = await answer.Content.ReadAsByteArrayAsync();
                        if (!answer.IsSuccessStatusCode)
                            error = "HTTP/1.1 " + code + " " + answer.ReasonPhrase;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                Fail("Request timeout");
            }
            catch (HttpRequestException e)
            {
                Fail(e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
        }

        void Fail(string message)
        {
            error = message;
            connectionError = true;
        }

        // Waits (real time, at most 3 s) for requests in flight, then hands over every finished answer.
        static void TakeOver(float dt)
        {
            if (inFlight.Count == 0) return;
            Task.WaitAll(inFlight.ConvertAll(f => f.task).ToArray(), 3000);
            foreach (HttpFetch f in inFlight.ToArray())
            {
                if (!f.task.IsCompleted) continue;
                inFlight.Remove(f);
                f.done(f);
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        byte[] data;
        bool disposed;

        public WWW(string url)
        {
            this.url = url;
            HttpFetch.Get(url, 0, Answer);
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return data != null ? Texture2D.FromPng(data) : null; } }
        /// <summary>
        /// Progress and bytesDownloaded stay at zero until the whole answer has been handed over,
        /// then jump to their end values, while Unity's WWW reports them as the download goes on.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { return isDone ? bytes.Length : 0; } }
        public override bool keepWaiting { get { return !isDone; } }

        void Answer(HttpFetch f)
        {
            if (disposed) return;
            data = f.data;
            error = f.error;
            isDone = true;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data != null ? Encoding.UTF8.GetString(data) : null; } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url;
        public int timeout;
        public DownloadHandler downloadHandler;
        UnityWebRequestAsyncOperation operation;
        bool disposed;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string url)
        {
            UnityWebRequest request = new UnityWebRequest(url);
            request.downloadHandler = new DownloadHandlerBuffer();
            return request;
        }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            operation.webRequest = this;
            HttpFetch.Get(url, timeout, Answer);
            return operation;
        }

        void Answer(HttpFetch f)
        {
            if (disposed) return;
            responseCode = f.code;
            error = f.error;
            if (downloadHandler != null) downloadHandler.data = f.data;
            result = f.error == null ? Result.Success : f.connectionError ? Result.ConnectionError : Result.ProtocolError;
            isDone = true;
            operation.progress = 1f;
            operation.isDone = true;
        }

        public void Dispose()
        {
            // Only marks the request so that its answer is dropped when it arrives; the HTTP fetch
            // itself runs on, whereas Unity's Dispose releases the request's resources.
            disposed = true;
        }
    }
}
