/*
 * Wraps another IContext with a name-to-value cache. Reads are served from the cache when possible
 * and fill it on a miss, writes go to both the cache and the wrapped context, and contextual
 * operations and the math parser are delegated to the wrapped context. Because the dictionary can
 * be supplied by the caller, several wrappers may share one cache.
 */
using System.Collections.Generic;

namespace com.zalrenex.parser
{
    public class CachedContext : IContext, IWithBaseContext, IWithMathParser
    {
        protected IContext _context;
        public Dictionary<string, ValueElement> dic;

        public CachedContext(IContext context) : this(context, null)
        {
        }

        /// <summary>
        /// A null dictionary is replaced with an empty one, so the methods can use dic without null
        /// checks unless a caller later assigns null to the public field.
        /// </summary>
        public CachedContext(IContext context, Dictionary<string, ValueElement> dic)
        {
            this.dic = dic;
            this._context = context;
            if (this.dic == null)
                this.dic = new Dictionary<string, ValueElement>();

        }

        public void setValue(string name, double value)
        {
            dic[name] = new ValueElement(value);
            _context.setValue(name, value);
        }

        public void setValue(string name, string value)
        {
            dic[name] = new ValueElement(value);
            _context.setValue(name, value);
        }

        public void setValue(string name, ValueElement value)
        {
            // A ValueElement is not cached here; the entry is only dropped, so the next getValue
            // reads back whatever the wrapped context stored.
            dic.Remove(name);
            _context.setValue(name, value);
        }

        public void unsetValue(string name)
        {
            dic.Remove(name);
            _context.unsetValue(name);
        }

        public bool hasValue(string name)
        {
            if (dic.ContainsKey(name))
                return true;
            return _context.hasValue(name);
        }

        public ValueElement getValue(string name)
        {
            ValueElement value;
            if (dic.TryGetValue(name, out value))
                return value;

            ValueElement val = _context.getValue(name);
            // Only non-null results are cached. A miss returns NullElement without caching, so the
            // wrapped context is asked again next time.
            if (val != null)
            {
                dic[name] = val;
                return val;
            }
            return ValueElement.NullElement;
        }

        /* Manage contextual calls */
        public virtual ValueElement DoContextOperation(ContextOperatorInfo operation, MathElement[] ops, IContext context)
        {
            return _context.DoContextOperation(operation, ops, context);
        }

        public IContext getBaseContext()
        {
            return _context;
        }

        public MathParser getMathParser()
        {
            /* Check if base context encapsulates a math parser */
            if (_context is IWithMathParser)
                return (_context as IWithMathParser).getMathParser();

            return null; // We don't have a math parser
        }

     }

}
