// Stand-in for SRDebugger's CircularBuffer<T>: a fixed-capacity buffer; PushBack adds at the back and, when full,
// drops the oldest item. Index 0 is the oldest item kept.
using System;

namespace SRDebugger
{
    public class CircularBuffer<T>
    {
        private readonly T[] buffer;
        private int start;
        private int count;

        public CircularBuffer(int capacity)
        {
            if (capacity < 1) {
                throw new ArgumentException("capacity must be at least 1", "capacity");
            }
            buffer = new T[capacity];
        }

        public int Count { get { return count; } }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= count) {
                    throw new IndexOutOfRangeException("index " + index + " outside the " + count + " items kept");
                }
                return buffer[(start + index) % buffer.Length];
            }
        }

        public void PushBack(T item)
        {
            if (count == buffer.Length) {
                buffer[start] = item;
                start = (start + 1) % buffer.Length;
            }
            else {
                buffer[(start + count) % buffer.Length] = item;
                count++;
            }
        }
    }
}
