/*
 * Abstract base for parameter nodes attached to a field. Naming, math context, parser and block
 * are all taken from the parent field. toJson turns the node's value into JSON through an
 * IParamsFilter, with subclass hooks for special formats, forced arrays and labelled arrays.
 */
using com.zalrenex.parser;
using com.zalrenex.units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace com.zalrenex.wijilib.config.paramsHolder
{
	public abstract class FieldParamNodeBase : FinalNode, IFieldParamNode
	{
		/// <summary>
		/// Assigned by subclass constructors, since the protected constructor leaves it unset.
		/// </summary>
		protected IFieldNode _parent;

		public override string fullName()
		{
			// For field "b.x" and a parameter named "minimum" the result is "b.x:minimum".
			return _parent.fullName() + ":" + _name;
		}

		public abstract ConfigType getConfigType();
		public abstract FBase getParamType();

		public IFieldNode getField()
		{
			return _parent;
		}

		#region --- context & math element watchdog implementation -------
		public override IContext getMathContext()
		{
			return _parent.getMathContext();
		}

		public override MathParser getMathParser()
		{
			return _parent.getDefinition().getMathParser();
		}

		public override BlockNode getBlock()
		{
			return _parent.getBlock();
		}


		#endregion
		/// <summary>
		/// Parameter nodes apply no constraints of their own.
		/// </summary>
		public override bool applyConstraints()
		{
			return false;
		}

		/// <summary>
		/// A filter rejection or a null value yields null. A double in a bool parameter becomes
		/// true when it is non-zero and not NaN. A single value is wrapped when the subclass forces
		/// an array, and specificToJson takes precedence over the generic output. Array elements
		/// that are null are skipped.
		/// </summary>
		public JToken toJson(IParamsFilter filter)
		{
			if (!filter.accept(this))
				return null;

			object val = getValue(ParamReturnType.NO_OUT);
			if (val == null)
				return null;
			if (getConfigType() == ConfigType.boolType && val is double)
				val = (((double)val) != 0.0) && (!double.IsNaN((double)val));

			if (isForcedObjectArray() && !(val is object[]))
				val = new object[] { val };
			var token = specificToJson(filter, val);
			if (token != null)
				return token;

			if (val is Array)
			{
				var arr = new JArray();
				foreach (var elem in ((Array)val))
				{
					var ioptionelem = elem;
					// Array elements follow the parent field's type and count as true only for
					// exactly 1.0, unlike the non-zero rule used for scalars.
					if (_parent.getType() == ConfigType.boolType && ioptionelem is double)
						ioptionelem = (((double)ioptionelem) == 1.0);

					if (elem != null)
					{
						if (isArrayWithLabel())
						{
							var obj = new JObject();
							obj.Add("value", new JValue(ioptionelem));
							if (_parent.getDefinition() == null || elem == null)
								Console.WriteLine("");
							if (_parent.getTag("listName") == null)
							{
								string key = null;
								if (key == null)
								{
									// Without a listName tag, the label comes from the translation
									// "options.<field>.<element>". If no translation exists, it
									// falls back to a block with that name, a node in this block,
									// then an option node of the parent.
									key = _parent.getDefinition().getTranslation("options." + _parent.name() + "." + elem, elem.ToString(), null);
									if (key == elem.ToString())
									{
										if (_parent.getBlock().getParent().getBlocks().ContainsKey(elem.ToString()))
											key = _parent.getBlock().getParent().getBlocks()[elem.ToString()].getTranslatedName();
										else if (_parent.getBlock().findNode(elem.ToString(), null) != null)
											key = _parent.getBlock().findNode(elem.ToString(), null).getParamValueString(FBase.label);
										else if (_parent.getBlock().getParent().getOptionNode(elem.ToString()) != null)
											key = _parent.getBlock().getParent().getOptionNode(elem.ToString()).getParamValueString(FBase.label);
									}
								}
								obj.Add("label", new JValue(key));
							}
							arr.Add(obj);
						}
						else
							arr.Add(new JValue(ioptionelem));
					}
				}
				return arr;
			}
			if (filter.acceptParamValue(this, name(), val))
				return new JValue(val);
			return null;
		}

		protected FieldParamNodeBase() { }


		protected abstract JToken specificToJson(IParamsFilter filter, object value);

		protected abstract bool isForcedObjectArray();
		protected abstract bool isArrayWithLabel();
	}
}
