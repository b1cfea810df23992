// Reflected CRC-32 (polynomial 0xEDB88320). The seed continues from a previous CRC as zlib's crc32
// does; invert gives the standard form (register inverted before and after), so seed 0 with invert
// is plain CRC-32, and without invert the raw register starts at the seed.
namespace LightNet
{
    public static class CRC
    {
        public static uint crc32(byte[] data, int length, bool invert, byte seed)
        {
            uint crc = invert ? ~(uint)seed : seed;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return invert ? ~crc : crc;
        }
    }
}
