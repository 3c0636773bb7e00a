/*
 * Layered map whose nodes compute their value from a parameter P supplied at each call. The typed
 * getters read through get and convert with PHU, defaulting to 0 and false. values merges layers
 * with the same parameter, and with wraps the map and one fixed parameter in a MapWith.
 */
using System.Collections;
using System.Collections.Generic;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder ;

namespace com.zalrenex.wijilib.config
{
	public class ParamsMapP<K,V,P> : ParamsMapBase<K,V>, INodePMap <K,V,P> where V : INodeP<P>
	{
		public ParamsMapP(IDictionary<K, V> dic, MathParser parser) : base(dic, parser)
		{ 

		}
		
		protected object getValue(V node, P param)
		{
			// A missing name gives null, which the PHU conversions then turn into their default
			// values.
			if (node == null) 
				return null ;
			return node.getValue(param);
		}
		
		public object get(K name, P c)
		{
			return this.getValue(this.find(name), c);
		}
		
		public double getd(K name, P c)
		{
			return PHU.asDouble(get(name, c)) ;
		}
		
		public int geti(K name, P c)
		{
			return geti(name, c, 0) ;
		}
		
		public int geti(K name, P c, int nullValue) {
			return PHU.asInt(get(name, c), nullValue) ;
		}
		
		public virtual string[] getsa(K name, P c)
		{
			return PHU.asStringArray(get(name, c));
		}
		
		public string gets(K name, P c)
		{
			return PHU.asString(get(name, c)) ;
		}
		
		public bool getb(K name, P c)
		{
			return getb(name, c, false);
		}

		public bool getb(K name, P c, bool notExistsValue)
		{
			return PHU.asBool(get(name, c), notExistsValue) ;
		}

		public IDictionary<K, object> values(P c)
		{
			return this.addValues(c, null);
		}

		public IDictionary<K, object> addValues (P c, IDictionary<K, object> dic)
		{
			if (dic == null)
			{
				dic = new Dictionary<K, object>();
			}
			// Only a base that is a ParamsMapP<K,V,P> contributes; its values are computed with
			// the same parameter c.
			ParamsMapP<K,V,P> baseMap = this._base as ParamsMapP<K,V,P> ;
			foreach(KeyValuePair<K, V> kvp in this._elements)
			{
				// First layer to supply a key wins, so local values hide base ones.
				if (!dic.ContainsKey(kvp.Key))
				{
					dic[kvp.Key] = getValue(kvp.Value, c);
				}
			}
			if (baseMap != null)
				baseMap.addValues(c, dic) ;
			return dic;
		}
		
		/** Map with a given parameters c */
		public INodeMap<K, V> with(P c)
		{
			return new MapWith<K,V,P>(this, c);
		}

	}
}
