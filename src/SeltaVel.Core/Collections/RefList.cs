/*
 * Keeps elements in an array that doubles when full and returns references into it. A reference
 * taken before an Add that grows the array points into the old array.
 */
using System;

namespace SeltaVel.Core.Collections
{
    /// <summary>
    /// A list whose indexer returns a reference, so struct elements can be changed in place.
    /// </summary>
    public class RefList<T>
    {
        private T[] _items = new T[4];

        public int Count { get; private set; }

        public ref T this[int index]
        {
            get
            {
                // Casting to uint turns a negative index into a huge one, so one test rejects both
                // ends.
                if ((uint) index >= (uint) Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return ref _items[index];
            }
        }

        public void Add(T item)
        {
            if (Count == _items.Length)
                Array.Resize(ref _items, _items.Length * 2);
            _items[Count++] = item;
        }

        public void Clear()
        {
            Array.Clear(_items, 0, Count);
            Count = 0;
        }

        public void RemoveRange(int index, int count)
        {
            if (index < 0 || count < 0 || index + count > Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            Array.Copy(_items, index + count, _items, index, Count - index - count);
            // With Count 5, RemoveRange(1, 2) shifts items 3 and 4 down, then zeroes slots 3 and
            // 4.
            Array.Clear(_items, Count - count, count);
            Count -= count;
        }
    }
}
