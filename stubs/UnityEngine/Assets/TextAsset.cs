// Stand-in for UnityEngine.TextAsset: the contents of a text asset file.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        /// <summary>
        /// The bytes read as UTF-8, without a byte order mark.
        /// </summary>
        public string text
        {
            get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); }
        }
    }
}
