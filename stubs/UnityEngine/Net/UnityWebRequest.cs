// Stand-in for UnityEngine.Experimental.Networking (Unity 5.3): UnityWebRequest and its upload and download handlers, over real HTTP.
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace UnityEngine.Experimental.Networking
{
    public class UnityWebRequest
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        string m_Url;
        string m_Method;
        UploadHandler m_UploadHandler;

        public DownloadHandler downloadHandler;
        public bool useHttpContinue = true;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            m_Url = url;
            m_Method = method;
            this.downloadHandler = downloadHandler;
            m_UploadHandler = uploadHandler;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (KeyValuePair<string, string> h in formData.headers)
                request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        /// <summary>
        /// True when the call got no answer (no connection, timeout); an HTTP error status is not one.
        /// </summary>
        public bool isError { get { return error != null; } }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers[name] = value;
        }

        /// <summary>
        /// Starts the call; the operation is done once the answer or the error is in.
        /// </summary>
        public AsyncOperation Send()
        {
            AsyncOperation operation = new AsyncOperation();
            HttpStandIn.Send(m_Method, m_Url, m_Headers, m_UploadHandler == null ? null : m_UploadHandler.data, useHttpContinue,
                (code, data, err) =>
                {
                    // These fields are written on a worker thread as soon as the answer lands, not
                    // during the engine's main loop as in Unity; the barrier makes them visible
                    // before isDone turns true.
                    error = err;
                    if (downloadHandler != null)
                        downloadHandler.data = data;
                    Thread.MemoryBarrier();
                    operation.isDone = true;
                });
            return operation;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
