/*
 * Keeps only the most recent elements, up to the capacity, in first-in, first-out order. Adding to
 * a full buffer drops the oldest element before queuing the new one, so Count never exceeds
 * Capacity.
 */
using System.Collections.Generic;

namespace Ixsavio.Sdk.Audio
{
    class CircularBuffer<T>
    {
        private readonly Queue<T> buffer;
        private readonly int capacity;

        public CircularBuffer(int cap)
        {
            buffer = new Queue<T>(cap);
            capacity = cap;
        }

        public void Add(T element)
        {
            if (buffer.Count == capacity)
            {
                buffer.Dequeue();
                buffer.Enqueue(element);
            }
            else
            {
                buffer.Enqueue(element);
            }
        }

        /// <summary>
        /// Like Queue.Dequeue and Queue.Peek, Read and Peek throw InvalidOperationException on an
        /// empty buffer.
        /// </summary>
        public T Read()
        {
            return buffer.Dequeue();
        }

        public T Peek()
        {
            return buffer.Peek();
        }

        public void Clear()
        {
            buffer.Clear();
        }

        public int Count
        {
            get
            {
                return buffer.Count;
            }
        }

        public int Capacity
        {
            get
            {
                return capacity;
            }
        }
    }
}
