using System.Collections;
using System.Collections.Generic;

namespace com.zalrenex
{
	/// <summary>
	/// Dictionary that keeps its keys in insertion order: enumeration, Keys, Values and GetByIndex
	/// follow that order. Replacing the value of a key keeps its place, also while enumerating.
	/// </summary>
	public class OrderedDictionary<K, V> : IDictionary<K, V>
	{
		private readonly Dictionary<K, V> _dic;
		private readonly List<K> _keys = new List<K>();

		public OrderedDictionary()
		{
			_dic = new Dictionary<K, V>();
		}

		public V this[K key]
		{
			get { return _dic[key]; }
			set
			{
				if (!_dic.ContainsKey(key))
				{
					_keys.Add(key);
				}
				_dic[key] = value;
			}
		}

		public ICollection<K> Keys
		{
			get { return _keys.AsReadOnly(); }
		}

		public ICollection<V> Values
		{
			get
			{
				List<V> values = new List<V>(_keys.Count);
				foreach (K key in _keys)
				{
					values.Add(_dic[key]);
				}
				return values;
			}
		}

		public int Count
		{
			get { return _keys.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public KeyValuePair<K, V> GetByIndex(int index)
		{
			K key = _keys[index];
			return new KeyValuePair<K, V>(key, _dic[key]);
		}

		public void Add(K key, V value)
		{
			_dic.Add(key, value);
			_keys.Add(key);
		}

		public void Add(KeyValuePair<K, V> item)
		{
			Add(item.Key, item.Value);
		}

		public bool ContainsKey(K key)
		{
			return _dic.ContainsKey(key);
		}

		public bool Contains(KeyValuePair<K, V> item)
		{
			V value;
			return _dic.TryGetValue(item.Key, out value) && EqualityComparer<V>.Default.Equals(value, item.Value);
		}

		public bool Remove(K key)
		{
			if (!_dic.Remove(key))
			{
				return false;
			}
			int i = _keys.FindIndex(k => _dic.Comparer.Equals(k, key));
			_keys.RemoveAt(i);
			return true;
		}

		public bool Remove(KeyValuePair<K, V> item)
		{
			return Contains(item) && Remove(item.Key);
		}

		public bool TryGetValue(K key, out V value)
		{
			return _dic.TryGetValue(key, out value);
		}

		public void Clear()
		{
			_dic.Clear();
			_keys.Clear();
		}

		public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			for (int i = 0; i < _keys.Count; i++)
			{
				array[arrayIndex + i] = GetByIndex(i);
			}
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
		{
			for (int i = 0; i < _keys.Count; i++)
			{
				yield return GetByIndex(i);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
