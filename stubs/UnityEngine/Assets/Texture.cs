// Stand-in for UnityEngine.Texture, Texture2D and Sprite: sizes only; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Needs an image codec, which no stand-in has yet.
        /// </summary>
        public byte[] EncodeToJPG(int quality)
        {
            throw new NotSupportedException("Texture2D.EncodeToJPG has no image codec in this stand-in");
        }
    }

    public class Sprite : Object
    {
    }
}
