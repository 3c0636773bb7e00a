/*
 * Fixes one parameter value P over an INodePMap, so callers get the parameterless INodeMap
 * getters. Value reads such as get, getb, geti and values pass the stored _with to the base map.
 * Lookups that need no parameter, such as find, has, map and names, go straight through.
 * getNeededVariables uses the context passed in, not _with. ParamsMapP.with creates these
 * wrappers.
 */
using System.Collections.Generic; 
using com.zalrenex.parser ;

namespace com.zalrenex.wijilib.config
{
	public class MapWith<K, V, P> : INodeMap<K, V> where V : paramsHolder.INodeP<P>
	{
		protected INodePMap<K, V, P> _baseMap ;
		protected P _with ;

		public MapWith(INodePMap<K, V, P> baseMap, P with) 
		{
			this._baseMap = baseMap ;
			this._with = with ;
		}

		public int TotalCount {
			get {return _baseMap.TotalCount ;}
		}

		public V find (K name)
		{
			return _baseMap.find (name) ;
		}

		public V find (K name, bool onlyLocal)
		{
			return _baseMap.find (name, onlyLocal) ;
		}

		public object get (K name)
		{
			// Evaluated on every call with the stored parameter; nothing is cached here.
			return this._baseMap.get(name, this._with) ;
		}

		public bool getb (K name)
		{
			return this._baseMap.getb(name, this._with) ;
		}

		public bool getb (K name, bool notExistsValue)
		{
			return this._baseMap.getb(name, this._with, notExistsValue) ;
		}

		public double getd (K name)
		{
			return this._baseMap.getd(name, this._with) ;
		}

		public int geti (K name)
		{
			return this._baseMap.geti(name, this._with) ;
		}

		public int geti (K name, int nullValue)
		{
			return this._baseMap.geti(name, this._with, nullValue) ;
		}

		public void getNeededVariables (Dictionary<string, MathElementVariable> dic, IContext context)
		{
			this._baseMap.getNeededVariables(dic, context);
		}

		public string gets (K name)
		{
			return this._baseMap.gets(name, this._with);
		}

		public string[] getsa (K name)
		{
			return this._baseMap.getsa(name, this._with);
		}

		public bool has (K name)
		{
			return this._baseMap.has(name) ;
		}

		public bool has (K name, bool onlyLocal)
		{
			return this._baseMap.has(name, onlyLocal) ;
		}

		public IDictionary<K, V> map ()
		{
			return this._baseMap.map() ;
		}

		public IEnumerable<K> names ()
		{
			return this._baseMap.names() ;
		}

		public IDictionary<K, object> values ()
		{
			return this._baseMap.values(this._with) ;
		}
	}
}
