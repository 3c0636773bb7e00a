using System;
using System.Collections.Generic;
using p = com.zalrenex.parser;

namespace com.zalrenex
{
	public class SimpleDicWithContext : SimpleDicImpl, p.IContext, p.IWithMathParser, p.IWithBaseContext
	{
		private p.IContext _context;
		private p.MathParser _mathParser;
		public SimpleDicWithContext(p.IContext context)
			: this(null, context, null)
		{
		}

		public SimpleDicWithContext(IDictionary<string, object> dic, p.IContext context, p.MathParser mathParser)
			: base(dic)
		{
			_context = context;
			_mathParser = mathParser;
			if (mathParser == null && context is p.IWithMathParser)
			{
				_mathParser = ((p.IWithMathParser)context).getMathParser();
			}
		}

		public override object get(string name)
		{
			object value = base.get(name);
			if (value == null && name != null && name.Length > 0)
			{
				if (_context is p.IContextWithRawValue)
				{
					value = ((p.IContextWithRawValue)_context).getRawValue(name);
				}
				else
				{
					p.ValueElement ve = _context.getValue(name);
					value = ve != null ? (ve.hasDoubleValue(_context) ? (object)ve.getDoubleValue(_context) : (object)ve.getStringValue(_context)) : null;
				}
				if (value != null)
				{
					_dic[name] = value;
				}
			}
			return value;
		}

		public override ISimpleDic duplicate()
		{
			SimpleDicWithContext dic = new SimpleDicWithContext(new Dictionary<string, object>(_dic), _context, _mathParser);
			return dic;
		}
		public override bool has(string name)
		{
			return base.has(name) || _context.hasValue(name);
		}

		#region Interfaces Numerics.IContext et Numerics.IWithMathParser et p.IWithBaseContext
		public void setValue(string name, double value)
		{
			_dic[name] = value;
		}

		public void setValue(string name, string value)
		{
			_dic[name] = value;
		}

		public void setValue(string name, p.ValueElement value)
		{
			_dic[name] = value == null ? null : (value.hasDoubleValue(this) ? (object)value.getDoubleValue(this) : (object)value.getStringValue(this));
		}
		public void unsetValue(string name)
		{
			_dic.Remove(name);
		}
		public bool hasValue(string name)
		{
			return has(name);
		}
		public p.ValueElement getValue(string name)
		{
			if (_dic.ContainsKey(name))
			{
				object value = _dic[name];
				if (value is double)
				{
					return new p.ValueElement((double)value);
				}
				if (value is float)
				{
					return new p.ValueElement((double)(float)value);
				}
				if (value is bool)
				{
					return new p.ValueElement((bool)value ? 1 : 0);
				}
				if (value == null)
				{
					return new p.ValueElement(null);
				}
				if (value is string)
				{
					return new p.ValueElement(value.ToString());
				}
				if (value is TimeSpan)
				{
					return new p.ValueElement(((TimeSpan)value).TotalSeconds);
				}
				return new p.ValueElement(value.ToString());
			}
			return _context.getValue(name);
		}
		public p.ValueElement DoContextOperation(p.ContextOperatorInfo operatorInfo, p.MathElement[] ops, p.IContext context)
		{
			return _context.DoContextOperation(operatorInfo, ops, this);
		}

		public p.MathParser getMathParser()
		{
			return _mathParser;
		}
		public p.IContext getBaseContext()
		{
			return _context;
		}
		#endregion
	}
}
