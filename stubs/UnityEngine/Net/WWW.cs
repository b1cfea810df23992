// Stand-in for UnityEngine.WWW: a real HTTP GET or form POST, yieldable until it ends.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        volatile bool m_Done;
        byte[] m_Bytes;
        string m_Error;

        public WWW(string url) : this(url, null)
        {
        }

        /// <summary>
        /// Posts the form, or gets the url when there is none.
        /// </summary>
        public WWW(string url, WWWForm form)
        {
            HttpStandIn.Send(form == null ? "GET" : "POST", url, form == null ? new Dictionary<string, string>() : form.headers,
                form == null ? null : form.data, true, (code, data, error) =>
                {
                    m_Bytes = data;
                    m_Error = error != null ? error : code >= 400 ? code.ToString() + " " + (System.Net.HttpStatusCode)code : null;
                    m_Done = true;
                });
        }

        /// <summary>
        /// Null until done and when the call succeeded; an HTTP status of 400 or more is an error.
        /// </summary>
        public string error
        {
            get { return m_Done ? m_Error : null; }
        }

        public string text
        {
            get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : string.Empty; }
        }

        public override bool keepWaiting
        {
            get { return !m_Done; }
        }
    }
}
