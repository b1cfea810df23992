// A LightNet packet: the protocol id and the payload, of which the first Length bytes are valid.
namespace LightNet
{
    public class BinaryPacket
    {
        public ushort protocalID;
        public byte[] data;
        public int Length;
    }
}
