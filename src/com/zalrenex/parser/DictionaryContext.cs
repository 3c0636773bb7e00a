/*
 * Layers a local name/value store over an optional inner context. Reads look in the local store
 * first, then in the inner context, then fall back to ValueElement.NullElement. Writes and unsets
 * go to the local store when creation is allowed or the name already exists locally, and are
 * mirrored to the inner context when _alwaysUpdateInner is set; otherwise they go straight to the
 * inner context. Context operations and the MathParser lookup are delegated to the inner context.
 */
using System.Collections.Generic;

namespace com.zalrenex.parser
{
  public class DictionaryContext : IContext, IWithBaseContext, IWithMathParser
  {
    /// <summary>
    /// Public local store; the constructor substitutes an empty SimpleDicImpl for null, so it is
    /// set after construction.
    /// </summary>
    public ISimpleDic dic;

    protected IContext _innerContext;
    /// <summary>
    /// When false, only names already present locally are written here; new names are passed to the
    /// inner context instead.
    /// </summary>
    protected bool _canCreateValues = true;
    /// <summary>
    /// When true, local writes and unsets are also applied to the inner context, so both layers
    /// hold the same value.
    /// </summary>
    protected bool _alwaysUpdateInner = true;

    public DictionaryContext() : this(null)
    {
    }

    public DictionaryContext(IContext context) : this((ISimpleDic)null, context) { }

    public DictionaryContext(IDictionary<string, object> dic, IContext context) : this(new SimpleDicImpl(dic), context) { }

    public DictionaryContext(ISimpleDic dic, IContext context)
    {
      this.dic = dic;
      this._innerContext = context;
      if (this.dic == null) this.dic = new SimpleDicImpl();
    }

    public bool canCreateValues()
    {
      return _canCreateValues;
    }

    public void setCanCreateValues(bool value)
    {
      _canCreateValues = value;
    }

    public bool getAlwaysUpdateInner()
    {
      return _alwaysUpdateInner;
    }

    public void setAlwaysUpdateInner(bool value)
    {
      _alwaysUpdateInner = value;
    }

    public void setValue(string name, double value)
    {
      // Example: with _canCreateValues false and "x" absent locally, setValue("x", 2) skips the
      // local store and only the inner context gets it; with no inner context the write is
      // dropped.
      if (_canCreateValues || dic.has(name))
      {
        dic[name] = value;
        if (_alwaysUpdateInner && _innerContext != null)
          _innerContext.setValue(name, value);
      }
      else if (_innerContext != null)
        _innerContext.setValue(name, value);
    }

    public void setValue(string name, string value)
    {
      if (_canCreateValues || dic.has(name))
      {
        dic[name] = value;
        if (_alwaysUpdateInner && _innerContext != null)
          _innerContext.setValue(name, value);
      }
      else if (_innerContext != null)
        _innerContext.setValue(name, value);
    }

    public void setValue(string name, ValueElement value)
    {
      if (_canCreateValues || dic.has(name))
      {
        // Kept locally as its string form, so getValue later re-parses it into a number; value is
        // dereferenced and must not be null. The inner context receives the original ValueElement.
        dic[name] = value.getStringValue(this);
        if (_alwaysUpdateInner && _innerContext != null)
          _innerContext.setValue(name, value);
      }
      else if (_innerContext != null)
        _innerContext.setValue(name, value);
    }

    public void unsetValue(string name)
    {
      if (_canCreateValues || dic.has(name))
      {
        // After the local delete a later read falls through to the inner context, which still has
        // the name unless it was unset there as well.
        dic.del(name);
        if (_alwaysUpdateInner && _innerContext != null)
          _innerContext.unsetValue(name);
      }
      else if (_innerContext != null)
        _innerContext.unsetValue(name);
    }

    public bool hasValue(string name)
    {
      return dic.has(name)
        || (_innerContext != null && _innerContext.hasValue(name));
    }

    public ValueElement getValue(string name)
    {
      // Local entries shadow the inner context; a null from the local store falls through to the
      // inner context.
      object o = dic.get(name);
      if (o != null)
      {
        if (o is string)
          return new ValueElement((string)o);
        if (o is double)
          return new ValueElement((double)o);
        // Booleans come back as 1 or 0; any other stored type is returned as its ToString text.
        if (o is bool)
          return new ValueElement((bool)o ? 1 : 0);
        if (o != null)
          return new ValueElement(o.ToString());
      }
      if (_innerContext != null)
        return _innerContext.getValue(name);
      return ValueElement.NullElement;
    }

    public virtual ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] ops, IContext context)
    {
      if (_innerContext != null)
        return _innerContext.DoContextOperation(operatorInfo, ops, this);
      return ValueElement.NullElement;
    }

    public IContext getBaseContext()
    {
      return _innerContext;
    }

    /// <summary>
    /// Null when there is no inner context or the inner context does not provide a parser.
    /// </summary>
    public MathParser getMathParser()
    {
      if (_innerContext is IWithMathParser)
        return ((IWithMathParser)_innerContext).getMathParser();
      return null;
    }
  }
}
