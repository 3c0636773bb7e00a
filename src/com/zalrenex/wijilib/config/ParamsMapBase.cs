/*
 * Core layered map holding nodes in _elements, with optional fallback to a _base map. find and has
 * search the local layer first, then the base chain unless onlyLocal is set. map, names,
 * GetEnumerator and getNeededVariables merge the layers, with upper layers hiding base entries of
 * the same key. Values themselves are produced by subclasses; this class only stores nodes and the
 * MathParser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder ;

namespace com.zalrenex.wijilib.config
{
	/** 
	 * stores field and interpret variables based on a mathparser object.
	 */
	public abstract class ParamsMapBase<K,V> 
	: IBaseNodeMap<K,V> where V : INode
	{
		protected MathParser _mathParser ;
		protected IDictionary<K, V> _elements ;
		protected ParamsMapBase<K,V> _base ;

		public ParamsMapBase<K,V> getBaseMap()
		{
			return _base ;
		}

		public ParamsMapBase(IDictionary<K, V> dic, MathParser parser)
		{ 
			this._elements = dic ;
			this._mathParser = parser ;
			
			if (this._elements == null)
			{
				// A null dictionary gives a sorted one, so local keys enumerate in key order.
				this._elements = new SortedDictionary<K, V>();
			}
		}
		
		public int TotalCount {
			get {
				if (_base == null)
					return _elements.Count ;
				else
					return _base.TotalCount + _elements.Count ;
			}
		}


		/** return true if name exists in this layer.
		*/
		public bool hasLocal(K name)
		{
			return _elements.ContainsKey(name) ;
		}

		public bool has(K name)
		{
			return has(name, false);
		}

		public bool has(K name, bool onlyLocal) 
		{
			return (_elements.ContainsKey(name) || (!onlyLocal && _base != null && _base.has(name) )) ;
		}
		/** return IFieldParamInfo if exists.
		*/
		public V find(K name, bool onlyLocal) 
		{
			V el = default(V);
			if (!_elements.TryGetValue(name, out el) && _base != null && !onlyLocal)
			{
				// Base lookup runs only when the key is absent locally; a key stored with a null
				// value stops the search.
				el = _base.find(name, false) ;
			}
			return el ;
		}
		
		public bool isCalc(K name)
		{
			V el = find(name) ;
			// isCalc and isScalar both return false for a missing or null node.
			return (el != null && el.isCalc()) ;
		}
		
		public bool isScalar(K name)
		{
			V el = find(name) ;
			return (el != null && !el.isCalc()) ;
		}
		
		public V find(K name) 
		{
			return find(name, false);
		}

		/** gets all variables. 
		*/
		public virtual void getNeededVariables(Dictionary<string, MathElementVariable> dic, IContext context)
		{
			// With a base, the merged map is used so an overridden name is read from its top
			// layer; each non-null value is cast to IFieldParamInfo by the foreach.
			foreach(IFieldParamInfo f in (this._base == null ? _elements.Values : map().Values))
			{
				if (f == null)
					continue;
				_mathParser.getVariables(f.getMathElement(), context, dic);
			}
		}
		

		public MathParser getMathParser()
		{
			return this._mathParser;
		}
		
		public IEnumerable<K> names ()
		{
			return this.addNames(null);
		}

		public IEnumerable<K> addNames (IList<K> l)
		{
			if (l == null)
			{
				if (this._base == null)
				{
					// With no base this returns the dictionary's live key collection, not a copy.
					return this._elements.Keys;
				} else {
					l = new List<K>();
				}
			}
			foreach(K n in this._elements.Keys)
			{
				// Contains on a list makes merging linear per key; it drops names already added by
				// upper layers.
				if (!l.Contains(n))
				{
					l.Add(n);
				}
			}
			if (this._base != null)
				this._base.addNames(l) ;
			return l;
		}
		
		/** flatten value of field param and returns it in dictionary.
		*/
		public IDictionary<K, V> map()
		{
			return this.addToMap(null);
		}

		public IDictionary<K, V> addToMap (IDictionary<K, V> map)
		{
			if (map == null)
			{
				map = new Dictionary<K, V>(_elements) ;
			} else {
				foreach (KeyValuePair<K, V> kvp in _elements) 
				{
					// Existing keys are kept, so upper layers override their bases.
					if (!map.ContainsKey(kvp.Key))
					{
						map[kvp.Key] = kvp.Value ;
					}
				}
			}
			if (this._base != null)
				this._base.addToMap(map) ;
			return map;
		}

		public IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<K, V> kvp in _elements)
			{
				yield return kvp ;
			}
			if (_base != null)
			{
				foreach (KeyValuePair<K, V> kvp in _base)
				{
					// Base pairs are yielded only when this layer lacks the key, so each key
					// appears once.
					if (!has(kvp.Key, true))
						yield return kvp ;
				}
			}
		}
		
		public override String ToString()
		{
			return "ElMap " + this._elements.Count +
				((this._base != null) ? " on "+ this._base : "" ); 
		}
	}
}
