/*
 * Layered map whose values come from the abstract getValue with no outside argument. Typed getters
 * read through get and convert with PHU, using 0 and false as defaults. values merges this layer
 * with ParamsMap bases, keeping the first value found for each key.
 */
using System.Collections;
using System.Collections.Generic;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder ;

namespace com.zalrenex.wijilib.config
{
	public abstract class ParamsMap<K,V> : ParamsMapBase<K,V> 
	, INodeMap <K, V>
	where V : INode
	{
		protected abstract object getValue(V node) ;
		
		public ParamsMap(IDictionary<K, V> dic, MathParser parser) : base(dic, parser)
		{ 
		}
		
		public object get(K name)
		{
			// A missing name passes the default V to getValue, which must cope with it.
			return this.getValue(this.find(name));
		}
		
		public double getd(K name)
		{
			return PHU.asDouble(get(name)) ;
		}
		
		public int geti(K name)
		{
			return this.geti(name, 0) ;
		}
		
		public int geti(K name, int nullValue) {
			return PHU.asInt(get(name), nullValue) ;
		}
		
		public string[] getsa(K name)
		{
			return PHU.asStringArray(get(name));
		}
		
		public string gets(K name)
		{
			return PHU.asString(get(name)) ;
		}
		
		public bool getb(K name)
		{
			return this.getb(name, false);
		}
			
		public bool getb(K name, bool notExistsValue)
		{
			return PHU.asBool(get(name), notExistsValue) ;
		}

		public IDictionary<K, object> values()
		{
			return this.addValues(null);
		}

		public IDictionary<K, object> addValues (IDictionary<K, object> dic)
		{
			if (dic == null)
			{
				dic = new Dictionary<K, object>();
			}
			// Only a base that is itself a ParamsMap<K,V> adds values; any other base type is left
			// out.
			ParamsMap<K,V> baseMap = this._base as ParamsMap<K,V> ;
			foreach(KeyValuePair<K, V> kvp in this._elements)
			{
				// Keys already in dic are kept, so upper layers win over the base they cover.
				if (!dic.ContainsKey(kvp.Key))
				{
					dic[kvp.Key] = getValue(kvp.Value);
				}
			}
			if (baseMap != null)
				baseMap.addValues(dic) ;
			return dic;
		}
	}
}
