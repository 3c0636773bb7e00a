/*
 * Backs a dictionary with a parser context: missing keys are read from the context and cached
 * locally, and writes stay local. The dictionary itself serves as a context that answers from
 * local entries before asking the wrapped one. The math parser is either given or taken from the
 * context.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex
{
	public class SimpleDicWithContext : SimpleDicImpl, parser.IContext, parser.IWithMathParser, parser.IWithBaseContext
	{
		private parser.IContext _context;
		private parser.MathParser _mathParser;
		public SimpleDicWithContext(parser.IContext context)
			: this(null, context, null)
		{
		}

		public SimpleDicWithContext(IDictionary<string, object> dic, parser.IContext context, parser.MathParser mathParser)
			: base(dic)
		{
			_context = context;
			_mathParser = mathParser;
			// A parser passed explicitly wins over the one the context provides.
			if (mathParser == null && context is parser.IWithMathParser)
			{
				_mathParser = ((parser.IWithMathParser)context).getMathParser();
			}
		}

		public override object get(string name)
		{
			object value = base.get(name);
			if (value == null && name != null && name.Length > 0)
			{
				// Raw values are preferred when the context offers them; otherwise the element is
				// turned into a double or a string.
				if (_context is parser.IContextWithRawValue)
				{
					value = ((parser.IContextWithRawValue)_context).getRawValue(name);
				}
				else
				{
					parser.ValueElement ve = _context.getValue(name);
					value = ve != null ? (ve.hasDoubleValue(_context) ? (object)ve.getDoubleValue(_context) : (object)ve.getStringValue(_context)) : null;
				}
				if (value != null)
				{
					// Found values are cached, so later reads return this copy even if the context
					// changes; nulls are not cached and are looked up each time.
					_dic[name] = value;
				}
			}
			return value;
		}

		public override ISimpleDic duplicate()
		{
			// Cached values are copied along with local ones; context and parser are shared.
			SimpleDicWithContext dic = new SimpleDicWithContext(new Dictionary<string, object>(_dic), _context, _mathParser);
			return dic;
		}
		public override bool has(string name)
		{
			// The context must not be null, since has, get, getValue and DoContextOperation call
			// it without checking.
			return base.has(name) || _context.hasValue(name);
		}

		#region Interfaces parser.IContext et parser.IWithMathParser et parser.IWithBaseContext
		public void setValue(string name, double value)
		{
			_dic[name] = value;
		}

		public void setValue(string name, string value)
		{
			_dic[name] = value;
		}

		public void setValue(string name, parser.ValueElement value)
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
		public parser.ValueElement getValue(string name)
		{
			if (_dic.ContainsKey(name))
			{
				object value = _dic[name];
				if (value is double)
				{
					return new parser.ValueElement((double)value);
				}
				if (value is float)
				{
					// A float is widened to double.
					return new parser.ValueElement((double)(float)value);
				}
				if (value is bool)
				{
					return new parser.ValueElement((bool)value ? 1 : 0);
				}
				if (value == null)
				{
					return new parser.ValueElement(null);
				}
				if (value is string)
				{
					return new parser.ValueElement(value.ToString());
				}
				if (value is TimeSpan)
				{
					// A TimeSpan is passed as total seconds, so 1 min 30 s gives 90.
					return new parser.ValueElement(((TimeSpan)value).TotalSeconds);
				}
				// Any other type is passed in its string form.
				return new parser.ValueElement(value.ToString());
			}
			return _context.getValue(name);
		}
		public parser.ValueElement DoContextOperation(parser.ContextOperatorInfo operatorInfo, parser.MathElement[] ops, parser.IContext context)
		{
			// Passes this as the context so operators see local values before the wrapped context.
			return _context.DoContextOperation(operatorInfo, ops, this);
		}

		public parser.MathParser getMathParser()
		{
			return _mathParser;
		}
		public parser.IContext getBaseContext()
		{
			return _context;
		}
		#endregion
	}
}
