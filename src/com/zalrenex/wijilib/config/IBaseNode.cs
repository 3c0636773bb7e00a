/*
 * Lookup contracts for named node maps. IBaseNodeMap finds or tests entries by key, with an
 * onlyLocal variant, and lists keys and the whole map. INodeMap adds getters that convert to bool,
 * double, int, string and string array. INodePMap has the same getters, but each one also takes an
 * extra argument of type P.
 */
using System.Collections.Generic;
using com.zalrenex.parser;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public interface IBaseNodeMap<K, V>
    {
        V find(K name);
        V find(K name, bool onlyLocal);
        bool has(K name);
        bool has(K name, bool onlyLocal);
        IEnumerable<K> names();

        IDictionary<K, V> map();
        int TotalCount { get; }

        void getNeededVariables(Dictionary<string, MathElementVariable> dic, IContext context);
    }
    public interface INodeMap<K, V>: IBaseNodeMap<K, V> where V:INode
    {
        object get(K name);
        bool getb(K name);
        bool getb(K name, bool notExistsValue);
        double getd(K name);
        int geti(K name);
        int geti(K name, int nullValue);
        string gets(K name);
        string[] getsa(K name);
        IDictionary<K,object> values();
    }
    public interface INodePMap<K, V, P> : IBaseNodeMap<K,V> where V: INodeP<P>
    {
        object get(K name, P c);
        bool getb(K name, P c);
        bool getb(K name, P c, bool notExistsValue);
        double getd(K name, P c);
        int geti(K name, P c);
        int geti(K name, P c, int nullValue);
        string gets(K name, P c);
        string[] getsa(K name, P c);
        IDictionary<K,object> values(P c);
        /// <summary>
        /// Binds a P value and returns a plain INodeMap whose getters no longer take it.
        /// </summary>
        INodeMap<K,V> with(P c);
    }
}
