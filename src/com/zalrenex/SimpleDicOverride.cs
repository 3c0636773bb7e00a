/*
 * Layers a local dictionary over a base ISimpleDic: reads check local entries first and fall back
 * to the base, while all writes stay local. It also acts as a parser context, turning local
 * entries into ValueElement. Otherwise it delegates to the base dictionary when that is itself a
 * context, or else to a math or base context taken from it. That context is captured once in the
 * constructor, so the base must already expose it when the override is built.
 */
using System.Collections.Generic;

namespace com.zalrenex
{
    public class SimpleDicOverride : SimpleDicImpl, parser.IWithMathContext, parser.IWithBaseContext, parser.IWithMathParser, parser.IContext
	{
		private ISimpleDic _baseDic;
        private parser.IContext _baseContext;
		public SimpleDicOverride(ISimpleDic baseDic)
			: this(null, baseDic)
		{
		}

		public SimpleDicOverride(IDictionary<string, object> dic, ISimpleDic baseDic)
			: base(dic)
		{
			_baseDic = baseDic;
            // Runs after _baseDic is assigned because it reads it; a base offering neither
            // interface leaves the context null.
            _baseContext = getMathContextImpl();
		}

		public override object get(string name)
		{
			object value = base.get(name);
			// A stored null also falls back, so setting a local key to null cannot hide a base
			// value; an empty name never reaches the base.
			if (value == null && name != null && name.Length > 0)
			{
				return _baseDic.get(name);
			}
			return value;
		}

		public override ISimpleDic duplicate()
		{
			// Copies local entries only; the base dictionary stays shared with the original.
			SimpleDicOverride dic = new SimpleDicOverride(new Dictionary<string, object>(_dic), _baseDic);
			return dic;
		}
		public override bool has(string name)
		{
			return base.has(name) || _baseDic.has(name);
		}

        #region Interfaces parser.IWithMathContext IWithBaseContext
        protected parser.IContext getMathContextImpl()
        {
            // The math context takes precedence when the base offers both interfaces.
            if (_baseDic is parser.IWithMathContext)
            {
                return ((parser.IWithMathContext)_baseDic).getMathContext();
            }
            if (_baseDic is parser.IWithBaseContext)
            {
                return ((parser.IWithBaseContext)_baseDic).getBaseContext();
            }
            return null;
        }
		public parser.IContext getMathContext()
        {
			return _baseContext;
		}
		public parser.IContext getBaseContext()
		{
			return _baseContext;
		}
		public parser.MathParser getMathParser()
		{
			if (_baseDic is parser.IWithMathParser)
			{
				return ((parser.IWithMathParser)_baseDic).getMathParser();
			}
			return null;
		}
        #endregion
        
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
            // Stores a double when the element has one, evaluated against this dictionary,
            // otherwise its string form.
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
            // Unlike get, a local key holding null is returned as a null element instead of
            // falling back to the base. Booleans become 1 or 0.
            if (_dic.ContainsKey(name))
            {
                object value = _dic[name];
                if (value is double)
                {
                    return new parser.ValueElement((double)value);
                }
                if (value is bool)
                {
                    return new parser.ValueElement((bool)value ? 1 : 0);
                }
                if (value == null)
                {
                    return new parser.ValueElement(null);
                }
                return new parser.ValueElement(value.ToString());
            }
            else if (_baseDic is parser.IContext)
            {
                // A base dictionary that is itself a context is asked directly, ahead of the
                // captured context.
                return ((parser.IContext)_baseDic).getValue(name);
            }
            else if (_baseContext == null)
            {
                // With no context available, an unknown name yields the shared null element.
                return parser.ValueElement.NullElement;
            }
            return _baseContext.getValue(name);
        }
        public parser.ValueElement DoContextOperation(parser.ContextOperatorInfo operatorInfo, parser.MathElement[] ops, parser.IContext context)
        {
            if (_baseContext == null)
            {
                return parser.ValueElement.NullElement;
            }
            // Passes this instead of the received context, so operands resolve names through the
            // local layer first.
            return _baseContext.DoContextOperation(operatorInfo, ops, this);
        }
        #endregion
	}
}
