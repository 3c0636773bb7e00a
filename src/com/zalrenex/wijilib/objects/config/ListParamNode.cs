/*
 * Stores parameters as a tree keyed by path segments split on '.', '[' and ']'. List nodes map
 * segment names to children and leaves hold values. Segments may use '*' and '?', and a "**"
 * segment matches any number of levels. findNode either returns the first match or, when given a
 * list, gathers every match. setNode finds matches first, then deletes, updates or creates nodes
 * along the path. deleteNode also removes parent lists that become empty.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.Objects.config
{
    public class ListParamNode : IListParamNode
    {
        protected IListParamNode _parent;
        protected string _fullName;
        protected SortedDictionary<string, IParamNode> _nodes = new SortedDictionary<string, IParamNode>();

        public ListParamNode(IListParamNode parent, String fullname)
        {
            _fullName = fullname;
            // Closes a dangling bracket, so "a[3" is stored as "a[3]".
            if (_fullName.LastIndexOf('[') > _fullName.LastIndexOf(']'))
                _fullName = _fullName + ']';
            _parent = parent;
        }

        public IParamNode findNode(string name, List<IParamNode> nodes)
        {
            return findNode(name, 0, nodes);
        }

        /// <summary>
        /// Matches the pattern name[from..to) against testWith starting at withFrom. '*' may match
        /// zero or more characters, and a literal must equal the next character.
        /// </summary>
        static public bool testStars(string name, int from, int to, string testWith, int withFrom)
        {
            int wi = withFrom;
            for (int i = from; i < to; i++)
            {// Pour chaque caractère (ou '*') dans name
                if (name[i] == '*')
                {// Cas d'un '*'
                    // A '*' that ends the pattern accepts whatever remains.
                    if (i + 1 == to)
                    {// si c'est le dernier * tout va bien
                        return true;
                    }
                    // sinon chercher le prochain caractère ou '*' dans testWith
                    for (int j = wi; j < testWith.Length; j++)
                    {
                        if (testStars(name, i + 1, to, testWith, j))
                            return true;
                    }
                    return false;
                }
                else if (name[i] == '?')
                {
                    if (wi < testWith.Length)
                    {
                        wi++;
                        // A '?' consumes exactly one character, then the pattern comparison goes on.
                    }
                    else
                        return false;
                }
                else if (wi >= testWith.Length || name[i] != testWith[wi])
                {// différence de caractère
                    return false;
                }
                else
                {// egalité de caractère
                    wi++;
                    // Once testWith is used up, the match holds only if the pattern also ends here
                    // or only a final '*' is left.
                    if (wi == testWith.Length)
                    {// on a atteind la limite de testWith si c'est asez on pass à la suite
                        if (i + 1 == to || (i + 1 == to - 1 && name[i + 1] == '*'))
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Skips a run of separators so the next segment starts on a name character; for "a[2].b"
        /// the end of "2" is index 3, and "]." is skipped to reach index 5.
        /// </summary>
        protected int getNextFrom(string name, int to)
        {
            if (to < 0)
                return to;
            while (to < name.Length)
            {
                if (Array.IndexOf(_separators, name[to]) < 0)
                    return to;
                to++;
            }
            return name.Length;
        }

        public IParamNode findNode(string name, int from, List<IParamNode> nodes)
        {
            IParamNode ret = null;
            // A null name or a start past its end finds nothing.
            if (name == null || from >= name.Length)
                return null;
            int to = name.IndexOfAny(_separators, from);
            if (to < 0)
                to = name.Length;
            int to2 = getNextFrom(name, to);
            if (name.IndexOfAny(_search, from, to - from) >= 0)
            {
                // "**" is tried first as zero levels, by matching the rest of the path here. Then
                // it is passed unchanged into every child list, so it can go deeper.
                if (to - from == 2 && name[from] == '*' && name[from + 1] == '*')
                {
                    ret = findNode(name, to2, nodes);
                    if (ret != null && nodes == null)
                        return ret;
                    foreach (KeyValuePair<String, IParamNode> kvp in _nodes)
                    {
                        if (kvp.Value is IListParamNode)
                            ret = ((IListParamNode)kvp.Value).findNode(name, from, nodes);
                        // When "**" is the last segment, every leaf child at this level matches.
                        if (to2 == name.Length && kvp.Value is IFinalParamNode)
                        {
                            ret = kvp.Value;
                            if (nodes != null)
                                nodes.Add(ret);
                        }
                        if (ret != null && nodes == null)
                            return ret;
                    }
                }
                else
                {
                    foreach (KeyValuePair<String, IParamNode> kvp in _nodes)
                    {
                        // Each key is tested against the wildcard segment. On the last segment a
                        // match is a result; otherwise the search descends into matching child
                        // lists.
                        if (testStars(name, from, to, kvp.Key, 0))
                        {
                            if (to == name.Length)
                            {
                                ret = kvp.Value;
                                if (nodes != null && ret!=null)
                                    nodes.Add(ret);
                                else
                                    return ret;
                                continue;
                            }
                            if (kvp.Value is IListParamNode)
                                ret = ((IListParamNode)kvp.Value).findNode(name, to2, nodes);
                            if (nodes == null && ret != null)
                                return ret;
                        }
                    }
                }
            }
            else
            {
                // A segment without wildcards needs an exact key. A leaf met before the path ends
                // yields null.
                if (_nodes.TryGetValue(name.Substring(from, to - from), out ret))
                {
                    if (to == name.Length)
                    {
                        if (nodes != null && ret != null)
                            nodes.Add(ret);
                        return ret;
                    }
                    if (ret is IListParamNode)
                        return ((IListParamNode)ret).findNode(name, to2, nodes);
                }
                return null;
            }
            // When collecting, this is only the last value assigned and may be null; the gathered
            // list holds the results.
            return ret;
        }

        /// <summary>
        /// Removes the node from its own parent, not from this list, by comparing references.
        /// </summary>
        public bool deleteNode(IParamNode node, List<IParamNode> deleted)
        {
            bool ret = false;
            if (node.getParent() != null)
            {
                SortedDictionary<String, IParamNode> nodes = node.getParent().getNodes();
                foreach (KeyValuePair<String, IParamNode> kvp in nodes)
                {
                    if (kvp.Value == node)
                    {
                        nodes.Remove(kvp.Key);
                        if (deleted != null)
                            deleted.Add(node);
                        ret = true;
                        // Stopping right after Remove keeps the SortedDictionary from being
                        // enumerated after a change, which would throw.
                        break;
                    }
                }
                // A parent left empty is removed in turn, so empty branches are pruned upward; a
                // node without a parent is never removed.
                if (nodes.Count == 0 && ret)
                    deleteNode(node.getParent(), deleted);
            }
            return ret;
        }

        public bool setNode(string name, IParamNode node)
        {
            return setNode(name, 0, node);
        }

        public bool setNode(string name, int from, IParamNode node)
        {
            List<IParamNode> nodes = null;
            // A wildcard anywhere in the rest of the name switches to collecting every match.
            if (name.IndexOfAny(_search, from) >= 0)
            {
                nodes = new List<IParamNode>();
            }

            IParamNode r = findNode(name, from, nodes);
            // A null node means delete: every collected match, or the single match found.
            if (node == null && r != null)
            {
                if (nodes != null)
                {
                    for (int i = 0; i < nodes.Count; i++)
                        deleteNode(nodes[i], null);
                }
                else
                    return deleteNode(r, null);
                return true;
            }
            else if (r != null)
            {
                if (nodes != null)
                {
                    // Existing matches take the new content through update; leaves copy a leaf's
                    // value, lists refuse.
                    for (int i = 0; i < nodes.Count; i++)
                        nodes[i].update(node);
                }
                else
                    r.update(node);
                return true;
            }
            else
            {
                // No match: the path is built below this list.
                int to = name.IndexOfAny(_separators, from);
                if (to < 0)
                {// pas de sous noeud
                    // Without a separator the rest of the name becomes the key of the new node,
                    // which is re-parented here; a null node adds nothing and ends in false.
                    if (node != null)
                    {
                        _nodes[name.Substring(from)] = node;
                        node.setParent(this);
                        return true;
                    }
                }
                else
                {// Il reste des noeuds
                    string sub = name.Substring(from, to - from);
                    IParamNode subnode = null;
                    if (!getNodes().TryGetValue(sub, out subnode))
                    {
                        // il faut créer un noeud intermediaire
                        _nodes[sub] = subnode = new ListParamNode(this, name.Substring(0, to));
                    }
                    // A leaf sitting where the path needs a list stops the insert with false.
                    if (subnode is IListParamNode)
                    {
                        int next = getNextFrom(name, to);
                        return ((IListParamNode)subnode).setNode(name, next, node);
                    }
                }
            }
            return false;
        }





        public bool update(IParamNode node)
        {
            // A list never takes content from another node, so setNode on a matched list returns
            // true without changing it.
            return false;
        }

        public string fullName()
        {
            return _fullName;
        }

        public SortedDictionary<string, IParamNode> getNodes()
        {
            return _nodes;
        }

        public IListParamNode getParent()
        {
            return _parent;
        }

        public void setParent(IListParamNode parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Shared by all instances: '.', '[' and ']' end a segment, while '*' and '?' mark wildcard
        /// segments.
        /// </summary>
        protected static char[] _separators = new char[] { '.', '[', ']' };
        protected static char[] _search = new char[] { '*', '?' };
       

        public override string ToString()
        {
            // Shows the full name and the number of direct children.
            return _fullName + " (" + _nodes.Count + ")";
        }
    }
}
