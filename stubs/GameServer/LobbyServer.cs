// Stands in for the game's HTTP lobby/platform server: a loopback listener that decodes the client's
// `msg_id`/`msg` forms into GameMessages requests and answers each with its reply class as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using GameMessages;
using LightNet;
using Newtonsoft.Json;

namespace GameServer
{
    public partial class LobbyServer
    {
        public readonly int Port;
        /// <summary>Base URL, "http://127.0.0.1:PORT/": the lobby endpoint for GameHttpManager.URL.</summary>
        public readonly string URL;
        public TextWriter Log = Console.Error;

        readonly object m_Lock = new object();
        readonly HttpListener m_Listener = new HttpListener();
        readonly Dictionary<Type, MethodInfo> m_Handlers = new Dictionary<Type, MethodInfo>();
        readonly List<object> m_Received = new List<object>();
        string m_IP;

        /// <summary>Port 0 picks a free one; the match ports go into the one loopback area handed out.</summary>
        public LobbyServer(int port = 0, int matchPort = 0, int matchUdpPort = 0)
        {
            Port = port != 0 ? port : FreePort();
            URL = "http://127.0.0.1:" + Port + "/";
            m_Listener.Prefixes.Add(URL);
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
                if (m.Name == "Handle")
                    m_Handlers[m.GetParameters()[0].ParameterType] = m;
            m_AreaIPs = new[] { new AreaIP { ip = "127.0.0.1", areaID = 1, port = matchPort, portUdp = matchUdpPort } };
            Seed();
        }

        public void Start()
        {
            lock (m_Lock) LoadState();
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "LobbyServer" }.Start();
            Write("listening at " + URL);
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        /// <summary>Every request decoded so far, of the given type, in arrival order.</summary>
        public List<T> Received<T>()
        {
            lock (m_Lock) return m_Received.OfType<T>().ToList();
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_Listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse rsp = ctx.Response;
            string type = "application/json; charset=utf-8";
            byte[] body;
            int status = 200;
            try
            {
                byte[] data;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); data = ms.ToArray(); }
                string path = req.Url.AbsolutePath.Trim('/');
                if (path.StartsWith("upload/"))
                    body = Utf8(Upload(path, req.Headers["Authorization"], req.ContentType, data));
                else if (path.StartsWith("photos/"))
                {
                    body = PhotoFile(path.Substring(7));
                    type = "image/jpeg";
                    if (body == null) { status = 404; body = new byte[0]; }
                }
                else if (path == "ipRegion")
                {
                    body = Utf8(Region(req.QueryString["ip"]));
                    type = "text/plain; charset=utf-8";
                }
                else
                    body = Utf8(Message(Form(data), req.RemoteEndPoint.Address.ToString()));
            }
            catch (Exception e)
            {
                Write(e.ToString());
                status = 500;
                body = Utf8(e.Message);
            }
            try
            {
                rsp.StatusCode = status;
                rsp.ContentType = type;
                rsp.ContentLength64 = body.Length;
                rsp.OutputStream.Write(body, 0, body.Length);
                rsp.Close();
            }
            catch (Exception) { }
        }

        /// <summary>Decodes one lobby request, runs its Handle method under the lock and answers JSON.</summary>
        string Message(Dictionary<string, string> form, string ip)
        {
            string id, msg;
            ushort msgID;
            Type type;
            if (!form.TryGetValue(LightMessageRegister.MSG_ID, out id) || !ushort.TryParse(id, out msgID) ||
                !LightMessageRegister.MessageID2Type.TryGetValue(msgID, out type) || !m_Handlers.ContainsKey(type))
                return Error(Err.BadRequest, "unknown message " + id);
            // Built without constructors: the request classes' field initialisers read the client's login state.
            object request = RuntimeHelpers.GetUninitializedObject(type);
            try
            {
                if (form.TryGetValue(LightMessageRegister.MSG_CONTENT, out msg) && !string.IsNullOrEmpty(msg))
                    JsonConvert.PopulateObject(msg, request);
            }
            catch (JsonException e)
            {
                return Error(Err.BadValue, e.Message);
            }
            lock (m_Lock)
            {
                m_Received.Add(request);
                m_IP = ip;
                try
                {
                    MethodInfo handler = m_Handlers[type];
                    object[] args = handler.GetParameters().Length == 1 ? new[] { request } : new[] { request, Authorize(request) };
                    return JsonConvert.SerializeObject(handler.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null));
                }
                catch (LobbyError e)
                {
                    Write(type.Name + ": error " + e.Code + " " + e.Message);
                    return Error(e.Code, e.Message);
                }
                finally
                {
                    SaveState();
                }
            }
        }

        static string Error(int code, string message)
        {
            return JsonConvert.SerializeObject(new HttpResponseBase { errorCode = code, errorMsg = message });
        }

        /// <summary>The client's WWWForm fields (URL-encoded).</summary>
        static Dictionary<string, string> Form(byte[] data)
        {
            var form = new Dictionary<string, string>();
            var q = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(data));
            foreach (string key in q)
                if (key != null)
                    form[key] = q[key];
            return form;
        }

        /// <summary>Parts of a multipart/form-data body by field name (content between the header's blank line and the CRLF before the next boundary).</summary>
        static Dictionary<string, byte[]> Multipart(string contentType, byte[] body)
        {
            var parts = new Dictionary<string, byte[]>();
            int b = contentType == null ? -1 : contentType.IndexOf("boundary=");
            if (b < 0)
                return parts;
            byte[] delim = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Split(';')[0].Trim('"'));
            byte[] blank = { 13, 10, 13, 10 };
            int pos = IndexOf(body, delim, 0);
            while (pos >= 0)
            {
                int start = pos + delim.Length, next = IndexOf(body, delim, start), head = IndexOf(body, blank, start);
                if (next < 0)
                    break;
                if (head >= 0 && head < next)
                {
                    Match name = Regex.Match(Encoding.UTF8.GetString(body, start, head - start), "name=\"([^\"]*)\"");
                    if (name.Success)
                        parts[name.Groups[1].Value] = body.AsSpan(head + 4, Math.Max(0, next - 2 - head - 4)).ToArray();
                }
                pos = next;
            }
            return parts;
        }

        static int IndexOf(byte[] data, byte[] find, int from)
        {
            int i = data.AsSpan(from).IndexOf(find);
            return i < 0 ? -1 : i + from;
        }

        static byte[] Utf8(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        void Write(string line)
        {
            TextWriter log = Log;
            if (log != null)
                log.WriteLine("[server] " + line);
        }

        static int Now
        {
            get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        static string Token()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    /// <summary>A wrong request: answered as a body with errorCode (a row of the error table) and errorMsg.</summary>
    public class LobbyError : Exception
    {
        public readonly int Code;

        public LobbyError(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
