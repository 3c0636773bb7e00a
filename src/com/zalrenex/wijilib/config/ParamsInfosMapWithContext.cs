/*
 * Binds one IContext to an IParamsInfosMapRW, so the value getters need no context argument. Each
 * get, getb, getd, geti, gets, getsa and values call passes the stored context to the wrapped map,
 * while find, has, names and map forward directly. del returns this for chaining. The
 * getNeededVariables overload that takes a context uses that argument instead of the stored one.
 * Changes go to the wrapped map, so other holders of it see them.
 */
using System.Collections.Generic; 
using com.zalrenex.parser ;
using com.zalrenex.wijilib.config ;
using com.zalrenex.wijilib.config.paramsHolder ;

namespace com.zalrenex.wijilib.config
{
	public class ParamsInfosMapWithContext : IParamsInfosMapWithContext<FBase, FieldParamInfoBase>
	{
		private IParamsInfosMapRW <FBase, FieldParamInfoBase> _map ;
		private IContext _context ;
		
		public int TotalCount {
			get {return _map.TotalCount ;}
		}

		public ParamsInfosMapWithContext(IParamsInfosMapRW<FBase, FieldParamInfoBase> baseMap, IContext context)
		{
			this._map = baseMap ;
			this._context = context ;
		}
		
		public IParamsInfosMapWithContext<FBase, FieldParamInfoBase> del(FBase name) 
		{
			// Deletes in the wrapped map itself, with its layering rules.
			this._map.del(name);
			return this ;
		}

		
		public FieldParamInfoBase find (FBase name)
		{
			return _map.find (name) ;
		}
		
		public FieldParamInfoBase find (FBase name, bool onlyLocal)
		{
			return _map.find (name, onlyLocal) ;
		}
		
		public object get (FBase name)
		{
			return this._map.get(name, this._context) ;
		}
		
		public bool getb (FBase name)
		{
			return this._map.getb(name, this._context) ;
		}
		
		public bool getb (FBase name, bool notExistsValue)
		{
			return this._map.getb(name, this._context, notExistsValue) ;
		}
		
		public double getd (FBase name)
		{
			return this._map.getd(name, this._context) ;
		}
		
		public int geti (FBase name)
		{
			return this._map.geti(name, this._context) ;
		}
		
		public int geti (FBase name, int nullValue)
		{
			return this._map.geti(name, this._context, nullValue) ;
		}
		
		public IContext getMathContext ()
		{
			return this._context;
		}
		
		public MathParser getMathParser ()
		{
			return this._map.getMathParser() ;
		}
		
		public void getNeededVariables (Dictionary<string, MathElementVariable> dic)
		{
			// Collects variables with the context given at construction.
			this._map.getNeededVariables(dic, this._context);
		}
		
		public string gets (FBase name)
		{
			return this._map.gets(name, this._context);
		}
		
		public string[] getsa (FBase name)
		{
			return this._map.getsa(name, this._context);
		}
		
		public bool has (FBase name)
		{
			return this._map.has(name) ;
		}
		
		public IDictionary<FBase, FieldParamInfoBase> map ()
		{
			return this._map.map() ;
		}
		
		public IEnumerable<FBase> names ()
		{
			return this._map.names() ;
		}

		public IDictionary<FBase, object> values ()
		{
			return this._map.values(this._context);
		}
		
		public bool has (FBase name, bool onlyLocal)
		{
			return this._map.has(name, onlyLocal) ;
		}
		
		public void getNeededVariables (Dictionary<string, MathElementVariable> dic, IContext context)
		{
			// Uses the caller's context and ignores the stored one.
			this._map.getNeededVariables (dic, context) ;
		}
	}
}
