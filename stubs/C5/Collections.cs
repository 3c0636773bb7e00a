// Stand-in for the C5 generic collection library: HashSet, TreeSet, ArrayList and the Fun delegates, as far as the program uses them.
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    public delegate R Fun<R>();
    public delegate R Fun<A1, R>(A1 x1);
    public delegate R Fun<A1, A2, R>(A1 x1, A2 x2);

    /// <summary>
    /// Unordered set with the items' own equality.
    /// </summary>
    public class HashSet<T> : IEnumerable<T>
    {
        private readonly System.Collections.Generic.HashSet<T> _items = new System.Collections.Generic.HashSet<T>();

        public int Count { get { return _items.Count; } }

        public bool Add(T item)
        {
            return _items.Add(item);
        }

        public void AddAll(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                _items.Add(item);
            }
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public bool Remove(T item)
        {
            return _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Set kept sorted by the items' natural order (IComparable), indexed by rank:
    /// this[0] is the smallest, this[Count - 1] the largest.
    /// </summary>
    public class TreeSet<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly IComparer<T> _comparer = Comparer<T>.Default;

        public int Count { get { return _items.Count; } }

        public T this[int i] { get { return _items[i]; } }

        public bool Add(T item)
        {
            int i = _items.BinarySearch(item, _comparer);
            if (i >= 0)
            {
                return false;
            }
            _items.Insert(~i, item);
            return true;
        }

        public void AddAll(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public bool Remove(T item)
        {
            int i = _items.BinarySearch(item, _comparer);
            if (i < 0)
            {
                return false;
            }
            _items.RemoveAt(i);
            return true;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// List on an array; Push adds at the end, RemoveFirst takes from the front.
    /// </summary>
    public class ArrayList<T> : IEnumerable<T>
    {
        private readonly List<T> _items;

        public ArrayList(int capacity)
        {
            _items = new List<T>(capacity);
        }

        public int Count { get { return _items.Count; } }

        public T this[int i] { get { return _items[i]; } }

        public void Push(T item)
        {
            _items.Add(item);
        }

        public T RemoveFirst()
        {
            T first = _items[0];
            _items.RemoveAt(0);
            return first;
        }

        public T RemoveAt(int i)
        {
            T item = _items[i];
            _items.RemoveAt(i);
            return item;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
