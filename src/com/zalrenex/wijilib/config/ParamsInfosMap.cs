/*
 * Layered map of FieldParamInfoBase entries keyed by FBase and evaluated with an IContext, adding
 * write operations through abstract setters. A map may sit on a base map set with setBase, and
 * lookups fall back to that base. del, has and find take this layering into account, and
 * updateMissingFromElMap copies plain entries from another map.
 */
using System;
using System.Collections.Generic; 
using com.zalrenex.parser ;
using com.zalrenex.wijilib.config ;
using com.zalrenex.wijilib.config.paramsHolder ;

namespace com.zalrenex.wijilib.config
{
	public abstract class ParamsInfosMap : ParamsMapP<FBase, FieldParamInfoBase, IContext>
	, IParamsInfosMapRW<FBase,FieldParamInfoBase>
	{
		public ParamsInfosMap (IDictionary<FBase, FieldParamInfoBase> dic, MathParser parser) : base(dic, parser)
		{
		}

		public void setBase (ParamsInfosMap map)
		{
			this._base = map ;
		}
		
		public void updateMissingFromElMap (ParamsInfosMap map)
		{
			// Copies references, not clones, only for keys absent here, and skips composite and
			// translated infos.
			foreach (KeyValuePair<FBase, FieldParamInfoBase> kvp in map._elements)
			{
				if (!this._elements.ContainsKey(kvp.Key)
					&& !(kvp.Value is ICompositeFieldParamInfo) 
				    && !(kvp.Value is FieldParamInfoTranslated)
				    )
				{
					this._elements[kvp.Key] = kvp.Value ;
				}
			}
		}
		
		public abstract FieldParamInfoString set(FBase name, string value) ;

		public abstract FieldParamInfoString set(FBase name, string value, bool forceCalc, bool valueToLower) ;

		public abstract FieldParamInfoInt seti(FBase name, string value, bool forceCalc) ;
			
		public abstract FieldParamInfoBool setb(FBase name, string value, bool forceCalc) ;

		public abstract FieldParamInfoDouble setd(FBase name, string value, bool forceCalc) ;

		public abstract FieldParamInfoInt set(FBase name, int value) ;

		public abstract FieldParamInfoObject seto(FBase name, string value, bool force) ;

		public abstract FieldParamInfoBool set(FBase name, bool value) ;

		/* call for double */
		public abstract FieldParamInfoDouble set(FBase name, double value) ;

		public abstract FieldParamInfoList set(FBase name, string[] value, bool distinct, bool allowNull) ;
		
		public void del(FBase name)
		{
			if (this._base != null)
			{
				// With a base, a null entry stays under the key so it hides the base value: find
				// returns null, though the key is still present locally.
				this._elements[name] = null ;
			} else {
				this._elements.Remove(name) ;
			}
		}
		
		public bool has (FBase name, bool onlyLocal, bool onlyCreatedByUser)
		{
			if (!onlyCreatedByUser)
			{
				// Uses ContainsKey, so a name blanked by del still reports true here; the
				// onlyCreatedByUser path goes through find and reports false for it.
				return (this._elements.ContainsKey(name) || (!onlyLocal && this._base != null && this._base.has(name))) ;
			}
			return (this.find(name, onlyLocal, onlyCreatedByUser) != null) ;
		}
		
		public FieldParamInfoBase find(FBase name, bool onlyLocal, bool onlyCreatedByUser)
		{
			FieldParamInfoBase el = null ;
			if (!this._elements.TryGetValue(name, out el) && this._base != null && !onlyLocal)
			{
				// The base is searched through all its layers; the user filter below applies to
				// whatever was found.
				el = this._base.find(name, false) ;
			}
			if (el != null && onlyCreatedByUser && el.isPostCreated())
			{
				return null;
			}
			return el ;
		}
		
		public override String ToString()
		{
			return "ElMap " + this._elements.Count +
				((this._base != null) ? " on "+ this._base : "" ); 
		}
	}
}
