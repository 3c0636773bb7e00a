using System;
using System.Collections.Generic;
using System.Linq;

using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Transaction is a object which catch and group changes on a parameter
    /// </summary>
    public class Transaction : ITransaction
    {
        /// <summary>
        /// Ids come from a static counter that is not synchronized.
        /// </summary>
        protected static int _transactionsCounter = 0;

        private int _id;
        private Dictionary<INodeBlock, INodeChange> _change;
        private TransactionOrigin _origin;
        protected ITransaction _parent;
        protected List<WeakReference> _children;

        /// <summary>
        /// Registering with the parent lets the parent track its children.
        /// </summary>
        public Transaction(TransactionOrigin origin, ITransaction parent)
        {
            _id = _transactionsCounter++;
            _origin = origin;
            _change = new Dictionary<INodeBlock, INodeChange>();
            _parent = parent;
            if (_parent != null)
                _parent.addTransaction(this);
        }

        public virtual bool isAutocommit()
        {
            return false;
        }

        /// <summary>
        /// Get the unique id of the transaction
        /// </summary>
        /// <returns>the id</returns>
        public int getId()
        {
            return _id;
        }

        /// <summary>
        /// Add a change on a node on the node changes list.
        /// </summary>
        /// <param name="n">Node which was changed</param>
        /// <param name="change">Change</param>
        /// <returns>The change added</returns>
        public virtual INodeChange addChange(INodeBlock n, INodeChange change)
        {
            // The first change recorded for a node wins. Later ones are ignored here, and
            // replaceChange is needed to overwrite.
            if (n == null)
                return null;

            if (!_change.ContainsKey(n))
                _change.Add(n, change);

            return change;
        }

        /// <summary>
        /// replace a change on a node on the node changes list.
        /// </summary>
        /// <param name="n">Node of the change</param>
        /// <param name="change">Change</param>
        /// <returns>The change added</returns>
        public virtual INodeChange replaceChange(INodeBlock n, INodeChange change)
        {
            if (n == null)
                return null;
            _change[n] = change;
            return change;
        }

        /// <summary>
        /// Gets the changes list
        /// </summary>
        /// <returns>Change list</returns>
        public Dictionary<INodeBlock, INodeChange> changedValues()
        {
            return _change;
        }

        /// <summary>
        /// Get the origin of the transaction
        /// </summary>
        /// <returns>the origin</returns>
        public TransactionOrigin getOrigin()
        {
            return _origin;
        }

        /// <summary>
        /// Add a child to this transaction.
        /// </summary>
        /// <param name="child">The child to add.</param>
        public void addTransaction(ITransaction child)
        {
            // Dead weak references are pruned on each add, so the list holds children only as long
            // as something else keeps them alive.
            if (_children == null && child != null)
                _children = new List<WeakReference>();
            else if (_children != null)
            {
                int i = 0;
                while (i < _children.Count)
                {
                    if (!_children[i++].IsAlive)
                        _children.RemoveAt(--i);
                }
            }
            if (child != null)
                _children.Add(new WeakReference(child));
        }

        /// <summary>
        /// Get the parent of the transaction
        /// </summary>
        /// <returns>The parent transaction.</returns>
        public ITransaction getParent()
        {
            return _parent;
        }

        /// <summary>
        /// Get the childen list
        /// </summary>
        public System.Collections.Generic.IList<System.WeakReference> getChildren()
        {
            return _children;
        }

        public override string ToString()
        {
            // Appends the parent's text, so the output lists the whole chain up to the head.
            return ("Transaction " + _id.ToString() + " nChanges=" + _change.Count.ToString()) + (_parent == null ? " (HEAD)" : _parent.ToString());
        }
    }
}
