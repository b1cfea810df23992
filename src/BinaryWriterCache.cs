/*
 * Pools Writer objects, each a BinaryWriter over a MemoryStream that wraps the Writer's own byte
 * array. Acquire takes a writer from the queue or builds a new one, and Release returns it to the
 * queue. s_CachedNumber is Acquire calls minus Release calls, and a warning is logged once it
 * passes 64.
 */
using System.Collections.Generic;
using System.IO;

public static class BinaryWriterCache
{
    public class Writer
    {
        public BinaryWriter writer;
        public byte[] data;

        /// <summary>
        /// Bytes written since Acquire, read from the stream position, because Acquire rewinds a
        /// reused writer to offset 0.
        /// </summary>
        public int length
        {
            get
            {
                if (writer != null)
                {
                    return (int)(writer.BaseStream.Position);
                }
                return 0;
            }
        }
    }

    static int s_CachedNumber;
    static Queue<Writer> s_Queue = new Queue<Writer>();

    public static Writer Acquire(int length)
    {
        s_CachedNumber++;
        if (s_CachedNumber > 64)
        {
            LogUtility.LogWarning("Possible memory leak in BinaryWriterCache");
        }

        if (s_Queue.Count != 0)
        {
            var writer = s_Queue.Dequeue();
            if (writer.data.Length < length)
            {
                System.Array.Resize(ref writer.data, RoundCount(length));
                writer.writer = new BinaryWriter(new MemoryStream(writer.data));
            }
            else
            {
                writer.writer.Seek(0, SeekOrigin.Begin);
            }
            return writer;
        }
        var newWriter = new Writer();
        newWriter.data = new byte[RoundCount(length)];
        newWriter.writer = new BinaryWriter(new MemoryStream(newWriter.data));
        return newWriter;
    }

    static int RoundCount(int x)
    {
        // Rounds up to a multiple of 1000: 1 and 1000 give 1000, and 1001 gives 2000.
        return (x + 999) / 1000 * 1000;
    }

    public static void Release(Writer writer)
    {
        s_CachedNumber--;
        s_Queue.Enqueue(writer);
    }

    public static int cachedNumber
    {
        get { return s_CachedNumber; }
    }
}
