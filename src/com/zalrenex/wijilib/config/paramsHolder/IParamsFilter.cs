using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    /// <summary>
    /// Decides which fields, params and blocks are written to JSON, and under which names.
    /// </summary>
    public interface IParamsFilter
    {
        bool accept(IFieldNode node);
        bool accept(IFieldParamNode node);
        bool accept(BlockNode node);
        bool acceptParamValue(INodeBlock node, string name, object value);
        /**
         * add params to the json node
         * @param obj json object that holds @node serializarion
         * @param node node to serialize
         * @param name name of the parameter used for value
         * @param value param value formatted as string
         * @return  false, if we don't want to add any value, neither an empty one
         */
        bool addParamValue(JObject obj, INodeBlock node, string name, object value);
        /// <summary>
        /// Lets the filter rename a parameter before it is written.
        /// </summary>
        string updateParamName(INodeBlock node, string name);
        bool addFamilies();
        bool addBlockTypes();
        bool createGroups(BlockNode node);
        string[] deletedGroups();
    }
}
