/*
 * Holds bytes in one growable array with a read index and a write index. Writes append at
 * writeIndex, reads consume from readIndex, and the unread data is the span between them. Space
 * freed by reading comes back only when CompactBuffer shifts the unread span to the front. Every
 * public member except GetEmptyLength locks on the instance.
 */
using System;

namespace LightNet
{
    public class CycleBuffer
    {
        byte[] buffer;
        int readIndex;
        int bufferLength;
        int writeIndex;

        public CycleBuffer(int bufferSize)
        {
            buffer = new byte[bufferSize];
            bufferLength = bufferSize;
        }

        /// <summary>
        /// Counts only the free space after writeIndex; consumed bytes before readIndex are not
        /// included.
        /// </summary>
        public int GetEmptyLength()
        {
            return bufferLength - writeIndex;
        }

        public int GetBufferLength()
        {
            lock (this)
            {
                return writeIndex - readIndex;
            }
        }

        public void CompactBuffer()
        {
            lock (this)
            {
                // Compacts only once more than 1024 consumed bytes sit at the front, then moves
                // the unread bytes down so readIndex becomes 0.
                if (readIndex > 1024)
                {
                    for (var i = readIndex; i < writeIndex; ++i)
                    {
                        buffer[i - readIndex] = buffer[i];
                    }
                    writeIndex -= readIndex;
                    readIndex = 0;
                }
            }
        }

        public void ResetBuffer()
        {
            lock (this)
            {
                readIndex = 0;
                writeIndex = 0;
            }
        }

        void IncreaseBuffer(int minimalSize)
        {
            var newBufferLength = bufferLength;
            // Grows by 20% plus the shortfall. With length 1000 and writeIndex 900, writing 300
            // leaves a shortfall of 200, so the new length is 1000 + 200 + 200 = 1400.
            newBufferLength += bufferLength * 20 / 100;
            newBufferLength += minimalSize;

            Array.Resize(ref buffer, newBufferLength);
            bufferLength = newBufferLength;
        }

        public void WriteBytes(byte[] source, int length)
        {
            lock (this)
            {
                if (length > GetEmptyLength())
                {
                    IncreaseBuffer(length - GetEmptyLength());
                }

                Array.Copy(source, 0, buffer, writeIndex, length);
                writeIndex += length;
            }
        }

        public bool ReadBytes(byte[] destination, int length)
        {
            lock (this)
            {
                if (length <= 0)
                {
                    return false;
                }

                // Clamps the request to the unread count. With nothing stored it copies zero bytes
                // and still returns true, so the result does not show how many bytes were copied.
                if (readIndex + length > writeIndex)
                {
                    length = writeIndex - readIndex;
                }

                Array.Copy(buffer, readIndex, destination, 0, length);
                readIndex += length;
                return true;
            }
        }

        /// <summary>
        /// Works like ReadBytes but leaves readIndex in place, so the same bytes can be peeked and
        /// then read.
        /// </summary>
        public bool AccessBytes(byte[] destination, int length)
        {
            lock (this)
            {
                if (length <= 0)
                {
                    return false;
                }

                if (readIndex + length > writeIndex)
                {
                    length = writeIndex - readIndex;
                }

                Array.Copy(buffer, readIndex, destination, 0, length);
                return true;
            }
        }

        public bool SkipBytes(int length)
        {
            lock (this)
            {
                if (length <= 0)
                {
                    return false;
                }

                if (readIndex + length > writeIndex)
                {
                    length = writeIndex - readIndex;
                }

                readIndex += length;
                return true;
            }
        }
    }
}
