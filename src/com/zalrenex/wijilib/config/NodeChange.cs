/*
 * Records one change made within a transaction: the transaction, the node or just its name, the
 * old and new values, and the change type. The fields are set only by the constructors here and
 * read back through the getters, and ToString joins them for display.
 */
using System;

using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// A change of a node within a transaction
    /// </summary>
    public class NodeChange : INodeChange
    {
        protected string _name;
        protected NodeChangeType _changeType;
        protected Object _newValue;
        protected Object _oldValue;
        protected INodeBlock _node;
        protected ITransaction _transaction;

        /// <summary>
        /// Name-only form: no node is kept, so getNode returns null for changes built this way.
        /// </summary>
        public NodeChange(ITransaction transaction, String name, Object oldValue, Object newValue, NodeChangeType type)
        {
            _transaction = transaction;
            _name = name;
            _oldValue = oldValue;
            _newValue = newValue;
            _changeType = type;
        }

        public NodeChange(ITransaction transaction, INodeBlock node, Object oldValue, Object newValue, NodeChangeType type)
        {
            _transaction = transaction;
            _node = node;
            // A null node leaves the name null as well.
            _name = (node != null ? node.name() : null);
            _oldValue = oldValue;
            _newValue = newValue;
            _changeType = type;
        }

        public String getName()
        {
            return _name;
        }

        public NodeChangeType getChangeType()
        {
            return _changeType;
        }

        public Object getNewValue()
        {
            return _newValue;
        }

        public INodeBlock getNode()
        {
            return _node;
        }

        public Object getOldValue()
        {
            return _oldValue;
        }

        public ITransaction getTransaction()
        {
            return _transaction;
        }

        public override string ToString()
        {
            // Null parts print as empty text. For example, a change of "port" from 80 to 8080
            // reads "port <type> / 80 => 8080".
            return _name + " " + _changeType + " / " + _oldValue + " => " + _newValue;
        }
    }
}
