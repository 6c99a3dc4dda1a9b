// Stand-in for UnityEngine.Networking: UnityWebRequest does real HTTP through HttpClient. The host fills
// `redirects` from its settings, so that the fixed addresses in the code reach the stand-in server on
// this machine; `downloadHandler.data` is null when the connection fails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            if (contents != null)
            {
                files.Add((fieldName, contents, fileName, mimeType));
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] data;
        public string contentType;

        public void Dispose()
        {
        }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>
        /// Redirects are not followed here, so a 3xx reply reaches the caller as a ProtocolError,
        /// since IsSuccessStatusCode covers only 200 to 299. UnityWebRequest follows redirects by
        /// default, up to its redirectLimit.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        // Prefix of a fixed address in the code -> the address on this machine that stands in for it.
        public static readonly Dictionary<string, string> redirects = new Dictionary<string, string>();

        public string url;
        public string method = "GET";
        public int timeout;
        public DownloadHandler downloadHandler = new DownloadHandlerBuffer();
        public UploadHandler uploadHandler;
        HttpContent content;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var r = new UnityWebRequest(uri, "POST");
            if (form.files.Count == 0)
            {
                r.content = new FormUrlEncodedContent(form.fields);
            }
            else
            {
                var multi = new MultipartFormDataContent();
                foreach (var f in form.fields)
                {
                    multi.Add(new StringContent(f.Value), f.Key);
                }
                foreach (var f in form.files)
                {
                    multi.Add(new ByteArrayContent(f.data), f.name, f.file);
                }
                r.content = multi;
            }
            return r;
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, "POST");
            r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = contentType };
            return r;
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public static string Redirect(string address)
        {
            foreach (var kv in redirects)
            {
                if (address.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Value + address.Substring(kv.Key.Length);
                }
            }
            return address;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            op.doneField = false;
            Interlocked.Increment(ref Engine.RequestsInFlight);
            Task.Run(async () =>
            {
                try
                {
                    var msg = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                    if (uploadHandler != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    else
                    {
                        msg.Content = content;
                    }
                    foreach (var h in headers)
                    {
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    // A timeout of zero or less becomes 100 seconds here, whereas Unity's
                    // UnityWebRequest applies no timeout at all when timeout is zero.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 100));
                    HttpResponseMessage resp = await client.SendAsync(msg, cts.Token);
                    responseCode = (long)resp.StatusCode;
                    downloadHandler.data = await resp.Content.ReadAsByteArrayAsync();
                    if (resp.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    downloadHandler.data = null;
                    result = Result.ConnectionError;
                    error = e.Message;
                }
                op.doneField = true;
                Interlocked.Decrement(ref Engine.RequestsInFlight);
            });
            return op;
        }

        public void Dispose()
        {
        }
    }
}
