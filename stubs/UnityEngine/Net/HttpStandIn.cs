// Not a Unity type: the one HttpClient behind the WWW and UnityWebRequest stand-ins.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class HttpStandIn
    {
        static readonly HttpClient s_Client = new HttpClient();

        /// <summary>
        /// Runs the call on a background task, then calls done(status, body, error); error is
        /// null when an answer came back, whatever its status.
        /// </summary>
        internal static void Send(string method, string url, Dictionary<string, string> headers, byte[] body,
            bool expectContinue, Action<long, byte[], string> done)
        {
            Task.Run(async () =>
            {
                long code = 0;
                byte[] data = new byte[0];
                string error = null;
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (body != null)
                        request.Content = new ByteArrayContent(body);
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    request.Headers.ExpectContinue = expectContinue;
                    using (HttpResponseMessage response = await s_Client.SendAsync(request))
                    {
                        code = (long)response.StatusCode;
                        data = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done(code, data, error);
            });
        }
    }
}
