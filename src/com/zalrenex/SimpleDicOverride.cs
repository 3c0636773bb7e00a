using System.Collections.Generic;
using p = com.zalrenex.parser;

namespace com.zalrenex
{
    public class SimpleDicOverride : SimpleDicImpl, p.IWithMathContext, p.IWithBaseContext, p.IWithMathParser, p.IContext
	{
		private ISimpleDic _baseDic;
        private p.IContext _baseContext;
		public SimpleDicOverride(ISimpleDic baseDic)
			: this(null, baseDic)
		{
		}

		public SimpleDicOverride(IDictionary<string, object> dic, ISimpleDic baseDic)
			: base(dic)
		{
			_baseDic = baseDic;
            _baseContext = getMathContextImpl();
		}

		public override object get(string name)
		{
			object value = base.get(name);
			if (value == null && name != null && name.Length > 0)
			{
				return _baseDic.get(name);
			}
			return value;
		}

		public override ISimpleDic duplicate()
		{
			SimpleDicOverride dic = new SimpleDicOverride(new Dictionary<string, object>(_dic), _baseDic);
			return dic;
		}
		public override bool has(string name)
		{
			return base.has(name) || _baseDic.has(name);
		}

        #region Interfaces Numerics.IWithMathContext IWithBaseContext
        protected p.IContext getMathContextImpl()
        {
            if (_baseDic is p.IWithMathContext)
            {
                return ((p.IWithMathContext)_baseDic).getMathContext();
            }
            if (_baseDic is p.IWithBaseContext)
            {
                return ((p.IWithBaseContext)_baseDic).getBaseContext();
            }
            return null;
        }
		public p.IContext getMathContext()
        {
			return _baseContext;
		}
		public p.IContext getBaseContext()
		{
			return _baseContext;
		}
		public p.MathParser getMathParser()
		{
			if (_baseDic is p.IWithMathParser)
			{
				return ((p.IWithMathParser)_baseDic).getMathParser();
			}
			return null;
		}
        #endregion
        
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
                if (value is bool)
                {
                    return new p.ValueElement((bool)value ? 1 : 0);
                }
                if (value == null)
                {
                    return new p.ValueElement(null);
                }
                return new p.ValueElement(value.ToString());
            }
            else if (_baseDic is p.IContext)
            {
                return ((p.IContext)_baseDic).getValue(name);
            }
            else if (_baseContext == null)
            {
                return p.ValueElement.NullElement;
            }
            return _baseContext.getValue(name);
        }
        public p.ValueElement DoContextOperation(p.ContextOperatorInfo operatorInfo, p.MathElement[] ops, p.IContext context)
        {
            if (_baseContext == null)
            {
                return p.ValueElement.NullElement;
            }
            return _baseContext.DoContextOperation(operatorInfo, ops, this);
        }
        #endregion
	}
}
