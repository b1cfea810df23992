// Stand-in for UnityEngine.Texture, Texture2D and Sprite: sizes and pixels, no image codec (binary PPM in place of JPEG); nothing is drawn.
using System;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            Reset(width, height);
        }

        void Reset(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
        }

        /// <summary>Rows bottom to top, as Unity gives them.</summary>
        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length)
                throw new ArgumentException("SetPixels: " + colors.Length + " colours for a " + width + "x" + height + " texture");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        /// <summary>
        /// Apply does nothing in this stub, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>A binary PPM gets its size and pixels; a PNG or JPEG only its size.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h, offset;
            if (ReadPPM(data, out w, out h, out offset))
            {
                Reset(w, h);
                for (int i = 0; i < w * h; i++)
                {
                    int s = offset + ((h - 1 - i / w) * w + i % w) * 3;
                    m_Pixels[i] = new Color(data[s] / 255f, data[s + 1] / 255f, data[s + 2] / 255f, 1f);
                }
                return true;
            }
            // A PNG or JPEG only gets its size here and its pixels come out blank, unlike Unity,
            // which decodes them; Unity's LoadImage does not read PPM at all.
            if (!ImageSize(data, out w, out h))
                return false;
            Reset(w, h);
            return true;
        }

        /// <summary>Not a JPEG: a binary PPM of the pixels, rows top to bottom; quality is ignored.</summary>
        public byte[] EncodeToJPG(int quality)
        {
            byte[] header = Encoding.ASCII.GetBytes("P6\n" + width + " " + height + "\n255\n");
            var data = new byte[header.Length + width * height * 3];
            header.CopyTo(data, 0);
            for (int i = 0; i < width * height; i++)
            {
                Color32 c = m_Pixels[(height - 1 - i / width) * width + i % width];
                data[header.Length + i * 3] = c.r;
                data[header.Length + i * 3 + 1] = c.g;
                data[header.Length + i * 3 + 2] = c.b;
            }
            return data;
        }

        static bool ReadPPM(byte[] b, out int w, out int h, out int offset)
        {
            w = h = offset = 0;
            if (b == null || b.Length < 2 || b[0] != 'P' || b[1] != '6')
                return false;
            string[] fields = Encoding.ASCII.GetString(b, 0, Math.Min(b.Length, 64)).Split(new[] { ' ', '\n' }, 5);
            if (fields.Length < 5 || !int.TryParse(fields[1], out w) || !int.TryParse(fields[2], out h))
                return false;
            offset = fields[0].Length + fields[1].Length + fields[2].Length + fields[3].Length + 4;
            return b.Length >= offset + w * h * 3;
        }

        /// <summary>Reads the size from a PNG header or a JPEG frame header.</summary>
        static bool ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b == null)
                return false;
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = BE(b, 16) << 16 | BE(b, 18);
                h = BE(b, 20) << 16 | BE(b, 22);
                return true;
            }
            for (int i = 2; b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length && b[i] == 0xFF; i += 2 + BE(b, i + 2))
            {
                int m = b[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = BE(b, i + 5);
                    w = BE(b, i + 7);
                    return true;
                }
            }
            return false;
        }

        static int BE(byte[] b, int i) { return b[i] << 8 | b[i + 1]; }
    }

    public class Sprite : Object
    {
        /// <summary>No sprite art loads here, so none has a texture.</summary>
        public Texture2D texture { get { return null; } }
    }
}
