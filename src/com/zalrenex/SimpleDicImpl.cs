/*
 * Holds objects under string keys in a given or newly created dictionary; the indexer and the
 * subclasses read and write through get and set.
 */
using System.Collections.Generic;

namespace com.zalrenex
{
	public class SimpleDicImpl : ISimpleDic
	{
		protected IDictionary<string, object> _dic;

		public object this[string name]
		{
			get { return get(name); }
			set { set(name, value); }
		}

		public SimpleDicImpl()
			: this(null)
		{
		}
		public SimpleDicImpl(IDictionary<string, object> dic)
		{
			_dic = dic;
			if (_dic == null)
			{
				_dic = new Dictionary<string, object>();
			}
		}
		public virtual object get(string name)
		{
			// A null name, a missing key and a stored null all give null, so callers cannot tell
			// them apart here.
			object value = null;
			if (name != null)
			{
				_dic.TryGetValue(name, out value);
			}
			return value;
		}
		public void set(string name, object val)
		{
			_dic[name] = val;
		}
		public void del(string name)
		{
			_dic.Remove(name);
		}
		public virtual bool has(string name)
		{
			return _dic.ContainsKey(name);
		}
		public IEnumerable<string> keys()
		{
			return _dic.Keys;
		}
		public int count()
		{
			return _dic.Count;
		}
		public void copyTo(ISimpleDic dic)
		{
			copyTo(dic, "");
		}
		public void copyTo(ISimpleDic dic, string prefix)
		{
			// Each key gets the prefix prepended, so prefix "a." turns "x" into "a.x"; keys
			// already in the target are overwritten.
			foreach (var item in _dic)
			{
				dic.set(prefix + item.Key, item.Value);
			}
		}
		public void Clear()
		{
			_dic.Clear();
		}

		public virtual ISimpleDic duplicate()
		{
			// The new dictionary holds the same entries, but the value objects themselves are
			// shared.
			SimpleDicImpl dic = new SimpleDicImpl(new Dictionary<string, object>(_dic));
			return dic;
		}
	}
}
