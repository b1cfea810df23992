/*
 * Attributes that tag message classes with a protocol kind, a message ID or a discardable marker,
 * and tag fields with a fixed string size or 16-bit float packing. The two packing attributes
 * carry their own conversion, which scales a float against maxRange to span the full range of the
 * integer type.
 */
using System;
namespace LightNet
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class Protocal : System.Attribute
    {
        public ProtocalKind type;

        public Protocal(ProtocalKind _type)
        {
            type = _type;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class MessageID : System.Attribute
    {
        public ushort id;

        public MessageID(ushort value)
        {
            id = value;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class Discardable : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class FixedSizeString : System.Attribute
    {
        public int size;

        public FixedSizeString(int value)
        {
            size = value;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class PackFloatAsUInt16 : System.Attribute
    {
        public float maxRange;

        public PackFloatAsUInt16(float value)
        {
            maxRange = value;
        }

        public float UnPack(ushort value)
        {
            return maxRange * value / ushort.MaxValue;
        }

        public ushort Pack(float value)
        {
            // With maxRange 100, Pack(50) gives 32767.5, which the cast truncates to 32767;
            // UnPack(32767) then returns about 49.999.
            return (ushort)(value / maxRange * ushort.MaxValue);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class PackFloatAsInt16 : System.Attribute
    {
        public float maxRange;

        public PackFloatAsInt16(float value)
        {
            maxRange = value;
        }

        public float UnPack(short value)
        {
            return maxRange * value / short.MaxValue;
        }

        public short Pack(float value)
        {
            // Signed variant: with maxRange 10, Pack(-5) gives -16383.5, which is truncated toward
            // zero to -16383.
            return (short)(value / maxRange * short.MaxValue);
        }
    }
}
