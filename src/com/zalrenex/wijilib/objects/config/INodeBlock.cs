/*
 * Contracts for a tree of parameter nodes. Every node knows its parent and its full name and can
 * update itself from another node. List nodes keep their children sorted by name and can find or
 * set a child by name. Final nodes hold a value.
 */
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.parser;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.Objects.config
{
    public interface IParamNode
    {
        IListParamNode getParent();
        void setParent(IListParamNode parent);
        bool update(IParamNode node);
        string fullName();
    }
    public interface IListParamNode : IParamNode
    {
        SortedDictionary<string,IParamNode> getNodes();
        /// <summary>
        /// The nodes list argument is passed in by the caller. The from overloads take a starting
        /// position.
        /// </summary>
        IParamNode findNode(string name, List<IParamNode> nodes);
        IParamNode findNode(string name, int from, List<IParamNode> nodes);
        bool setNode(string name, IParamNode node);
        bool setNode(string name, int from, IParamNode node);
    }
    public interface IFinalParamNode : IParamNode
    {
        object getValue();
        bool setValue(object value);
    }
}
