/*
 * Base for nodes that own named parameter nodes, kept in a SortedDictionary whose keys are
 * lowercased names. Subclasses fill it with appendParamNode, typically while being constructed.
 * Lookups by string, by FBase (through its ToString) or by tag (under a "tags." prefix) lowercase
 * the key as well, so matching ignores case. The typed helpers convert the found value through
 * PHU.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public abstract class FinalNodeWithParam : FinalNode, INodeWithParam
    {
        public SortedDictionary<string, IFieldParamNode> getParamNodes()
        {
            return _paramNodes;
        }

        protected void appendParamNode(IFieldParamNode node)
        {
            // A node whose name matches an existing key in any case replaces it, so the last one
            // appended wins.
            _paramNodes[node.name().ToLowerInvariant()] = node;
        }


        public FieldParamNode getParam(FBase type)
        {
            if (type == null) return null;
            var node = null as IFieldParamNode;
            // The FBase key is its ToString lowercased. The cast throws InvalidCastException when
            // the stored node is not a FieldParamNode.
            getParamNodes().TryGetValue((type.ToString()).ToLowerInvariant(), out node);
            return ((FieldParamNode)node);
        }


        public IFieldParamNode getParam(string name)
        {
            if (name == null) return null;
            var node = null as IFieldParamNode;
            getParamNodes().TryGetValue(name.ToLowerInvariant(), out node);
            return (node);
        }

        public FieldParamNode getTag(string tagName)
        {
            var node = null as IFieldParamNode;
            // Tags are stored as "tags.<name>". Unlike getParam, a null tagName throws
            // NullReferenceException at ToLowerInvariant.
            getParamNodes().TryGetValue("tags." + (tagName.ToLowerInvariant()), out node);
            return ((FieldParamNode)node);
        }

        public object getTagValue(string name)
        {
            var node = this.getTag(name);
            if (node == null) return null;
            return node.getValue();
        }

        public object getParamValue(string name)
        {
            var node = this.getParam(name);
            if (node == null) return null;
            return (node.getValue());
        }

        public object getParamValue(FBase type)
        {
            var node = this.getParam(type);
            if (node == null) return null;
            return (node.getValue());
        }

        virtual public bool? getParamValueBool(FBase type)
        {
            // A missing parameter reaches PHU.asBool as null.
            return (PHU.asBool(this.getParamValue(type)));
        }

        virtual public bool getParamValueBool(FBase type, bool defaultValue)
        {
            return (PHU.asBool(this.getParamValue(type), defaultValue));
        }

        virtual public double getParamValueDouble(FBase type)
        {
            return (PHU.asDouble(this.getParamValue(type)));
        }

        virtual public string getParamValueString(FBase type)
        {
            return (PHU.asString(this.getParamValue(type)));
        }

        public override string ToString()
        {
            return (this._name + "=" + this._currentValue);
        }

        /// <summary>
        /// for subclasses to call in the c# constructor
        /// </summary>
        protected FinalNodeWithParam()
        {
        }

        /// <summary>
        /// Keys are always lowercase, and their sorted order fixes the order in which
        /// BlockInfoNode.toJson emits parameters.
        /// </summary>
        SortedDictionary<string, IFieldParamNode> _paramNodes = new SortedDictionary<string, IFieldParamNode>();
       
    }
}
