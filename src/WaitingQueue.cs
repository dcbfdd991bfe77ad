using System.Collections;
using System.Collections.Generic;

namespace ElriVik
{
    /// <summary>
    /// The first-in, first-out queue that the stages share. Enumerating it walks a snapshot, so a
    /// search such as Any never sees the queue change under it.
    /// </summary>
    public class WaitingQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> _items = new Queue<T>();

        public int Count
        {
            get
            {
                lock (_items)
                {
                    return _items.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (_items)
            {
                _items.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (_items)
            {
                return _items.Dequeue();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items)
            {
                return new List<T>(_items).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
