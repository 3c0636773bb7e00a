/*
 * ParamsMap that evaluates every node with the one IContext given to the constructor; a missing
 * node yields null.
 */
using System.Collections;
using System.Collections.Generic;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder ;

namespace com.zalrenex.wijilib.config
{
	public class ParamsMapWithContext<K,V> : ParamsMap<K,V> 
	where V : INodeP<IContext> 
	{
		protected IContext _context ;

		public ParamsMapWithContext(IContext c, IDictionary<K, V> dic, MathParser parser) : base(dic, parser)
		{ 
			this._context = c ;
		}
		
		protected override object getValue(V node)
		{
			if (node == null) 
				return null ;
			return node.getValue(this._context);
		}
	}
}
