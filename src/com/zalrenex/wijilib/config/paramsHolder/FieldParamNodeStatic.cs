/*
 * Parameter node that holds a fixed value given at construction, used for values such as the
 * action flag. It is never calculated, and updateValue is a no-op. The value is converted to the
 * config type of its parameter type through the parent's definition.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
	public class FieldParamNodeStatic : FieldParamNodeBase
	{
		private FBase _type;

		public FieldParamNodeStatic(FBase type, IFieldNode parent, object value)
		{
			_parent = parent;
			_type = type;
			_currentValue = value;
			_name = _type.ToString();

			// The conversion needs the parent's definition, so without a parent the value is kept
			// as given.
			if( _currentValue!=null && _parent!=null )
				_currentValue = _parent.getDefinition().updateValueType(getConfigType(), _currentValue, true);
		}

		public override ConfigType getConfigType()
		{
			return _type.baseType();
		}

		public override FBase getParamType()
		{
			return _type;
		}

		public override bool isCalc()
		{
			return false;
		}

		public override bool isInDouble()
		{
			return FBase.isInDouble(getConfigType());
		}

		/// <summary>
		/// Always reports a change, even when the value is the same. The value is converted the
		/// same way as in the constructor.
		/// </summary>
		public override bool setValue(object value)
		{
			if (!getBlock().getParent().IsSuspendedWriteCalc())
			{
				_hasValue = true;
			}
			if (value != null && _parent != null)
				value = _parent.getDefinition().updateValueType(getConfigType(), value, true);

			_currentValue = value;
			return true;
		}

		/// <summary>
		/// There is no formula to re-evaluate, so this never reports a change.
		/// </summary>
		public override bool updateValue()
		{
			return false;
		}

		protected override bool isArrayWithLabel()
		{
			return false;
		}

		protected override bool isForcedObjectArray() {
			return false;
		}

		protected override JToken specificToJson(IParamsFilter filter, object value)
		{
			return null;
		}
	}
}
