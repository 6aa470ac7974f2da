// Stand-in for the Unity engine (UnityEngine.Networking: UnityWebRequest and its download
// handlers; UnityEngine.WWW and AudioType): a request is carried out in full when it is sent.
// Plain paths and file:// URLs read local files; http:// and https:// do a real GET.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG,
        WAV
    }

    public class WWW
    {
        /// <summary>Percent-encodes UTF-8 bytes, spaces as '+'; letters, digits and -_.!*() stay.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || "-_.!*()".IndexOf(c) >= 0)
                {
                    result.Append(c);
                }
                else if (c == ' ')
                {
                    result.Append('+');
                }
                else
                {
                    result.Append('%').Append(b.ToString("x2"));
                }
            }
            return result.ToString();
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public float downloadProgress { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>Does the whole transfer now; the returned operation is already done.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The whole transfer runs inside this call, so the returned operation is already done;
            // in Unity the request runs in the background and finishes on a later frame.
            var operation = new UnityWebRequestAsyncOperation();
            try
            {
                if (url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                {
                    GetHttp();
                }
                else
                {
                    GetFile();
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            operation.Complete();
            return operation;
        }

        void GetFile()
        {
            string path = url ?? "";
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = new Uri(path).LocalPath;
            }
            if (!File.Exists(path))
            {
                Fail("Cannot connect to destination host");
                return;
            }
            Receive(File.ReadAllBytes(path));
            responseCode = 200;
        }

        void GetHttp()
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (request.RequestUri.IsLoopback)
            {
                request.Proxy = null;
            }
            request.Timeout = timeout > 0 ? timeout * 1000 : System.Threading.Timeout.Infinite;
            request.ReadWriteTimeout = request.Timeout;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError && e.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)e.Response;
            }
            catch (WebException e)
            {
                Fail(e.Status == WebExceptionStatus.Timeout ? "Request timeout"
                    : e.Status == WebExceptionStatus.NameResolutionFailure ? "Cannot resolve destination host"
                    : e.Status == WebExceptionStatus.ConnectFailure ? "Cannot connect to destination host"
                    : e.Message);
                return;
            }
            using (response)
            {
                responseCode = (long)response.StatusCode;
                using (var body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    Receive(body.ToArray());
                }
                if (responseCode >= 400)
                {
                    isHttpError = true;
                    error = "HTTP/1.1 " + responseCode + " " + response.StatusDescription;
                }
            }
        }

        void Receive(byte[] data)
        {
            downloadHandler?.Receive(data);
            downloadProgress = 1f;
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
            responseCode = 0;
        }

        /// <summary>Nothing is held open once a request is done.</summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        byte[] received;

        internal void Receive(byte[] data)
        {
            received = data;
        }

        public byte[] data => received;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;

        /// <summary>
        /// The readable flag is ignored in this stub; in Unity, passing false leaves the texture's
        /// pixel data unreadable from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                {
                    decoded = Texture2D.FromBytes(data);
                }
                return decoded;
            }
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string name;
        readonly AudioType type;
        AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            string path = Uri.TryCreate(url ?? "", UriKind.Absolute, out var uri) ? Uri.UnescapeDataString(uri.AbsolutePath) : url ?? "";
            name = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            if (name.LastIndexOf('.') > 0)
            {
                name = name.Substring(0, name.LastIndexOf('.'));
            }
            type = audioType;
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            var handler = www.downloadHandler as DownloadHandlerAudioClip;
            if (handler == null)
            {
                throw new InvalidOperationException("The request has no DownloadHandlerAudioClip.");
            }
            if (handler.clip == null && handler.data != null)
            {
                handler.clip = AudioClip.FromBytes(handler.data, handler.name, handler.type);
            }
            return handler.clip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }
}
