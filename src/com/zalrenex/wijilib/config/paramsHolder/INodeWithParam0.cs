/*
 * Parameters of type V are stored by name in a SortedDictionary, so they come back ordered by key.
 */
using System.Collections.Generic;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    // Gestion des params
    public interface INodeWithParam0<V> : INode
    {
        SortedDictionary<string, V> getParamNodes();
        V getParam(string name);
    }
}
