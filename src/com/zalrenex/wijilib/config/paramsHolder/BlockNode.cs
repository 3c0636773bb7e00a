/*
 * Holds one configuration block: the constructor binds a BlockMathContext to the block, and
 * createOptionNodes turns the template's fields into FieldNode, InputNode or OutputNode objects.
 * Those nodes are keyed by cleaned name in _nodes, next to a BlockInfoNode under "$block", and are
 * also ordered by UI weight in _nodesUiWeight. A block can hang under a parent template block,
 * which attaches it to the field named by the part of the child's name before '|'. Value changes
 * climb through OnOptionChanged, which classifies them and reports them to the owning
 * NewParamsHolder. findNode and setNode resolve dotted paths with '*' and '?' wildcards and '|'
 * block prefixes, while toJson, toDictionary and toFiles turn the nodes into JSON, a flat map or
 * generated configuration files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.IO;
using System.Text;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class BlockNode : IWithMathContext, IBaseNodeBlock
    {
        /// <summary>
        /// Characters that split a node path into segments in findNode; getNextFrom skips any run
        /// of them between segments.
        /// </summary>
        protected static char[] _separators = new char[] { '.' };
        /// <summary>
        /// A path segment holding either of these characters is matched against node keys with
        /// testStars instead of being looked up directly.
        /// </summary>
        protected static char[] _search = new char[] { '*', '?' };

        /// <summary>
        /// Given at construction; createOptionNodes writes it into a template field keyed "_n", and
        /// getFilesRenumbered passes it to getRealOutputPath.
        /// </summary>
        protected int _blockNumber;
        protected NewParamsHolder _parent;
        /// <summary>
        /// The field of the parent template block that this block is attached to; it is set only by
        /// the parent's addChildrenTemplateBlock and stays null otherwise.
        /// </summary>
        protected IFieldNode _parentNode;

        /// <summary>
        /// The parent template block, null for a root block; isInBlock, getTopBlock and findNode
        /// walk up this link.
        /// </summary>
        protected BlockNode _parentTemplateBlock;
        /// <summary>
        /// The child blocks registered through addChildrenTemplateBlock; a non-empty list makes
        /// findNode and toJson look into children.
        /// </summary>
        protected List<BlockNode> _childrenTemplateBlock = new List<BlockNode>();
        /// <summary>
        /// Every node of the block, including the block info under "$block"; lookups, deletion,
        /// toDictionary and toFiles go through this map.
        /// </summary>
        protected SortedDictionary<string, IFieldNode> _nodes = new SortedDictionary<string, IFieldNode>();
        /// <summary>
        /// Output order for toJson. The block info sits under a fixed large negative key so it
        /// sorts first, and fields with a negative UI weight are never added here, so toJson does
        /// not emit them directly.
        /// </summary>
        protected SortedList<double, IFieldNode> _nodesUiWeight = new SortedList<double, IFieldNode>();
        protected string _blockName;
        /// <summary>
        /// Created before createOptionNodes runs, because every field definition is bound to it
        /// through withContext.
        /// </summary>
        protected IContext _mathContext;

        protected List<InputNode> _inputs = new List<InputNode>();
        protected List<OutputNode> _outputs = new List<OutputNode>();
        
		protected bool _isActive = true;

        protected IBlockInfo _template;
        private BlockInfoNode _blockInfo;

        /// <summary>
        /// Filled by getFilesRenumbered: it maps only the file paths whose output name differs from
        /// the source name.
        /// </summary>
        protected SortedList<string, string> _filesRenumbered;
        /// <summary>
        /// Filled by getFilesRenumbered: it maps every known file path, whether it changes or not.
        /// </summary>
        protected SortedList<string, string> _filesAll;

		/// <summary>
		/// -1 means no number has been assigned yet; getBlockDuplicateNum also leaves it at -1 for
		/// unique templates.
		/// </summary>
		protected int _blockDuplicateNum = -1;

        /// <summary>
        /// Builds a child block inside its parent template block's holder. The chained constructor
        /// must run first, because addChildrenTemplateBlock writes into this block's _blockInfo,
        /// which createOptionNodes creates.
        /// </summary>
        public BlockNode(string blockName, IBlockInfo template, int blockNumber, BlockNode templateBlock)
			: this(blockName, template, blockNumber, templateBlock.getParent())
        {
            _parentTemplateBlock = templateBlock;
            // Registering here binds this block to a field of the parent and sets up its "exists"
            // parameter.
            templateBlock.addChildrenTemplateBlock(this);
        }

        /// <summary>
        /// Builds a root block: it stores the identity fields, creates the math context and
        /// immediately builds all field nodes from the template.
        /// </summary>
        public BlockNode(string blockName, IBlockInfo template, int blockNumber, NewParamsHolder parent)
        {
            _blockName = blockName;
            _template = template;
            _blockNumber = blockNumber;
            _parent = parent;
            // The context must exist before createOptionNodes, which binds each field definition
            // to it.
            _mathContext = new BlockMathContext(this);

            createOptionNodes();
        }

        public BlockNode getParentTemplateBlock()
        {
            return _parentTemplateBlock;
        }

        /// <summary>
        /// True when the name equals this block's name or the name of any ancestor along the
        /// _parentTemplateBlock chain; the comparison is exact.
        /// </summary>
        public bool isInBlock(String name)
        {
            if (_blockName == name)
                return true;
            for (BlockNode parent = _parentTemplateBlock; parent != null; parent = parent.getParentTemplateBlock())
            {
                if (parent.name() == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks up the chain and returns the ancestor that has no parent. For a chain C -&gt; B
        /// -&gt; A, it checks B, whose parent A is not null, then returns A; a block without a
        /// parent returns itself.
        /// </summary>
        public BlockNode getTopBlock()
        {
            for (BlockNode parent = _parentTemplateBlock; parent != null; parent = parent.getParentTemplateBlock())
            {
                if (parent.getParentTemplateBlock() == null)
                    return parent;
            }
            return this;
        }

        public List<BlockNode> getChildrenTemplateBlock()
        {
            return _childrenTemplateBlock;
        }

        /// <summary>
        /// Called from a child's constructor. The child's name must contain '|', and the text
        /// before the first '|' must be a key in _nodes. For example, child "sub|main" is bound to
        /// field "sub"; without a '|', Substring receives -1 and throws.
        /// </summary>
        public void addChildrenTemplateBlock(BlockNode block)
        {
            _childrenTemplateBlock.Add(block);

            string parentName = block.blockName().Substring(0, block.blockName().IndexOf('|'));

            ((FieldNode)_nodes[parentName]).setVirtualBlock(block);
            // The link goes both ways: the field points at the virtual block, and the block's
            // parent node is that field.
            block._parentNode = _nodes[parentName];

            // When the field carries a blockExists tag, the child's existence follows that tag,
            // and the field's visibility is replaced by an expression that reads the same tag.
            IFieldParamNode childrenExists = _nodes[parentName].getTag("blockExists");
            if (childrenExists != null)
            {
                block._blockInfo.getParamNodes()["exists"] = new ParamBlockExists(block._blockInfo, childrenExists);
                _nodes[parentName].getParamNodes()["visible"] = new FieldParamNode(FView.visible, _nodes[parentName], "=${"+ _nodes[parentName].fullName() + ":tags.blockExists}");
            }
            else
            {
                // Without that tag, a non-group field makes the child's existence depend on an
                // expression over the field's own value.
                if (_nodes[parentName].getParamValueString(FView.controlType) != "group")
                {
                    block._blockInfo.getParamNodes()["exists"] = new ParamBlockExists(block._blockInfo, new FieldParamNode("exists", _nodes[parentName] , "=${|" + parentName + "} ", false));
                }
                else
                {
                    // A group field gives the child a ParamBlockExists without a source parameter.
                    block._blockInfo.getParamNodes()["exists"] = new ParamBlockExists(block._blockInfo, null);
                }
            }
        }

        /// <summary>
        /// Evaluated in this block's math context; isTerminal depends on it, and toFiles writes
        /// nothing for a block that does not exist.
        /// </summary>
        public bool exists()
        {
            return _blockInfo.exists(_mathContext);
        }

        /// <summary>
        /// Reports a display-only change to the holder, without old or new values.
        /// </summary>
        public void OnUiChanged(INodeBlock node)
        {
            _parent.OnOptionChanged(this, node, null, null, NodeChangeType.UI_ONLY); 
        }
        /// <summary>
        /// Classifies the change before forwarding it. Later tests override earlier ones: a
        /// calculated node gives CALC, a null old value gives ADD, and a null new value gives
        /// DELETE. So (node, null, 5) is ADD, and two null values end as DELETE.
        /// </summary>
        public void OnOptionChanged(INodeBlock node, object oldValue, object newValue)
        {
            NodeChangeType change = NodeChangeType.CHANGE;
            if (node != null && node.isCalc()) change = NodeChangeType.CALC;
            if (oldValue == null) change = NodeChangeType.ADD;
            if (newValue == null) change = NodeChangeType.DELETE;
            // For a parameter node, a unit change is handed to the owning field. A change to
            // exists, inValue, outValue or defaultValue raises an extra notification for the
            // owning field, with null values, before the one for the parameter itself.
            if (node is FieldParamNode)
            {
                FBase cfg = ((FieldParamNode)node).getParamType();
                if (cfg == FBase.unit)
                    ((FieldParamNode)node).getField().unitUpdated(oldValue, newValue);
                else if (cfg == FBase.exists || cfg == FBase.inValue || cfg == FBase.outValue || cfg == FBase.defaultValue)
                    _parent.OnOptionChanged(this, ((FieldParamNode)node).getField(), null, null, change);
            }
            // Runs the field's "tags.&onChange" parameter, if there is one. Any exception is
            // swallowed so that the final notification to the holder still happens.
            try
            {
                if (node is IFieldNode && ((IFieldNode)node).getParam("tags.&onChange") != null)
                {
                    IFieldParamNode tmp = ((IFieldNode)node).getParam("tags.&onChange");
                    if (tmp != null)
                        tmp.updateValue();
                }
            }
            catch (Exception) { }

            _parent.OnOptionChanged(this, node, oldValue, newValue, change); 
        }

        public List<InputNode> getInputs()
        {
            return _inputs;
        }

        public List<OutputNode> getOutputs()
        {
            return _outputs;
        }

		/// <summary>
		/// A block is terminal when it exists and has no active output that reaches an active
		/// destination.
		/// </summary>
		public bool isTerminal()
		{
			return exists() && outputsCount(true) == 0;
		}

		/// <summary>
		/// Without onlyActive, it counts outputs with at least one destination. With onlyActive, it
		/// skips outputs whose data-id timing does not start with the block timing, when both are
		/// known, and counts an output only if a non-null destination has "active" true, which
		/// defaults to true. With block timing "A", an output timed "AB" is kept and one timed "B"
		/// is skipped.
		/// </summary>
		public int outputsCount(bool onlyActive)
		{
			string timing = null;
			if (onlyActive)
				timing = getTiming();
			int count = 0;
			foreach (var node in _outputs)
			{
				if (onlyActive)
				{
					// Outputs with no data-id info are not filtered by timing.
					var info = getParent().getDataIds().find(node);
					if (info != null && timing != null && !info.getTiming().StartsWith(timing))
						continue;
				}

				if (node.getDestinations().Length != 0)
				{
					if (onlyActive)
					{
						bool hasDestination = false;
						foreach (var nodeDestination in node.getDestinations())
						{
							if (nodeDestination != null && nodeDestination.getParamValueBool(FViewExt.active, true))
							{
								hasDestination = true;
								break;
							}
						}
						if (hasDestination)
							count++;
					}
					else
					{
						count++;
					}
				}
			}
			return count;
		}

        public BlockInfoNode getBlockInfo()
        {
            return _blockInfo;
        }

        /// <summary>
        /// Does nothing when no block info exists yet.
        /// </summary>
        public void setBlockVisibility(Nullable<bool> inner)
        {
            if (_blockInfo != null)
                _blockInfo.setVisibility(inner);
        }

        /// <summary>
        /// Rebuilds _nodes and _nodesUiWeight from the template. It adds the block info first, then
        /// one node per template field, and raises an ADD notification for each field and finally
        /// for the block info. The measured build times are written to the console.
        /// </summary>
        public void createOptionNodes()
        {
            int ta = Environment.TickCount;
            int tf = 0;
            int to = 0;
            int nbOfParams = 0;
            // In template-edit mode, fields whose template is an IBlockOverrideInfo are skipped.
            bool isJsonEditor = !String.IsNullOrEmpty(getParent().getHelper().getTemplateEdit());
            _nodes.Clear();
            _nodesUiWeight.Clear();
            _blockInfo = new BlockInfoNode(this);
            Console.WriteLine("addBlockInfoNode " + _blockName + " : " + ((Environment.TickCount - ta) / 1000.0).ToString() + " s");
            // The block info is reachable under the reserved key "$block", which toJson leaves out
            // when it merges virtual child blocks.
            _nodes.Add("$block", _blockInfo);
            _nodesUiWeight.Add(-51288853, _blockInfo);

            Dictionary<FieldNode, double> groupNodes = new Dictionary<FieldNode, double>();

            foreach (var entry in _template.getFields())
            {
                if (isJsonEditor && entry.Value.getTemplate() is IBlockOverrideInfo)
                {
                    continue;
                }
                ta = Environment.TickCount;
                FieldNode node;
                // The field's config type decides the node class; inputs and outputs are also
                // appended to _inputs and _outputs for the routing and timing queries.
                if (entry.Value.getType() == ConfigType.inputType)
                    _inputs.Add((InputNode)(node = new InputNode(this, entry.Value.withContext(getMathContext()))));
                else if (entry.Value.getType() == ConfigType.outputType)
                    _outputs.Add((OutputNode)(node = new OutputNode(this, entry.Value.withContext(getMathContext()))));
                else
                    node = new FieldNode(this, entry.Value.withContext(getMathContext()));
                // Build time is summed separately for inputs and outputs and for ordinary fields,
                // for the console report.
                if (node is BaseInOutNode)
                    to += Environment.TickCount - ta;
                else
                    tf += Environment.TickCount - ta;

                nbOfParams += node.getParamNodes().Count;

                // The key is the holder's cleaned form of the template name; two fields that clean
                // to the same key make Add throw.
                _nodes.Add(_parent.cleanDefinitionName(entry.Key), node);
                // A negative UI weight keeps the node out of _nodesUiWeight. An equal weight is
                // nudged up in steps of 0.00001, so three fields at weight 10 end at 10, 10.00001
                // and 10.00002.
                double uiWeight = node.getDefinition().getUiWeight();
                if (uiWeight >= 0)
                {
                    while (_nodesUiWeight.ContainsKey(uiWeight))
                        uiWeight+=0.00001;
                    _nodesUiWeight.Add(uiWeight, node);
                }
                // Fields whose inGroup names a key not yet in _nodes are collected with their
                // weight.
                if (node.getParamValueString(FView.inGroup) != null && !_nodes.ContainsKey(node.getParamValueString(FView.inGroup)))
                {
                    groupNodes.Add(node, uiWeight);
                }
                // Each field is announced with a null old value, which OnOptionChanged-style
                // handling treats as an addition.
                _parent.OnOptionChanged(this, node, null, node, NodeChangeType.ADD);

                // The reserved "_n" field receives this block's number.
                if (entry.Key == "_n")
                    node.setValue(_blockNumber);
            }
            foreach (var entry in groupNodes)
            {
                var group = entry.Key.getParamValueString(FView.inGroup);
                _nodes.TryGetValue(group, out IFieldNode parent);
            }
            // The block info is announced after all fields exist.
            _parent.OnOptionChanged(this, _blockInfo, null, _blockInfo, NodeChangeType.ADD);

            Console.WriteLine("addBlockFields " + _blockName + "/" + _nodes.Count.ToString() +  "/" + nbOfParams.ToString() + " : " + (tf / 1000.0).ToString() + " s");
            Console.WriteLine("addBlockInOuts " + _blockName + "/" + _nodes.Count.ToString() + " : " + (to / 1000.0).ToString() + " s");
        }

        public IContext getMathContext()
        {
            return _mathContext;
        }

        public NewParamsHolder getParent()
        {
            return _parent;
        }

        public int getBlockNumber()
        {
            return _blockNumber;
        }

        public IFieldNode findNode(string name, List<IFieldNode> nodes)
        {
            return findNode(name, 0, nodes);
        }

        /// <summary>
        /// Glob-matches name[from, to) against testWith, starting at withFrom. A trailing '*'
        /// matches the rest; an inner '*' retries the remaining pattern at every later position of
        /// testWith. For "f*r" against "foobar", 'f' matches, then the recursion finds 'r' at index
        /// 5, which ends testWith together with the pattern.
        /// </summary>
        public static bool testStars(string name, int from, int to, string testWith, int withFrom)
        {
            int w = withFrom;
            for (int n = from; n < to; n++)
            {
                if (name[n] == '*')
                {
                    // A '*' that closes the segment accepts whatever remains.
                    if (n + 1 == to)
                        return true;
                    for (int ww = w; ww < testWith.Length; ww++)
                    {
                        if (testStars(name, n + 1, to, testWith, ww))
                            return true;
                    }
                    return false;
                }
                    
                // A '?' consumes exactly one character, then the pattern comparison goes on.
                if (name[n] == '?')
                {
                    if (w < testWith.Length)
                    {
                        w++;
                        continue;
                    }
                    return false;
                }
                // A literal character fails when testWith has run out or the character differs.
                if (w >= testWith.Length || name[n] != testWith[w])
                    return false;
                w++;
                // Once testWith is used up, the match holds only if the pattern also ended or only
                // a final '*' is left.
                if (w == testWith.Length)
                    return n + 1 == to || (n + 1 == to - 1 && name[n + 1] == '*');
            }
            return true;
        }

        /// <summary>
        /// Skips any run of separators from position to and returns where the next segment begins.
        /// For "a..b" with to = 1 it returns 3; a negative to is returned unchanged, and the end of
        /// the string gives name.Length.
        /// </summary>
        protected int getNextFrom(String name, int to)
        {
            if (to < 0) return to;
            while (to < name.Length)
            {
                bool found = false;
                for (int n = 0; n < _separators.Length; n++)
                {
                    if (name[to] == _separators[n])
                    {
                        to++;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return to;
            }
            return name.Length;
        }

        /// <summary>
        /// Resolves the path segment that starts at from. A wildcard segment is matched against the
        /// keys in _nodes, a segment holding '|' is sent to the parent or to a child block, and any
        /// other segment is a direct key lookup. With a list, matches are collected; without one,
        /// the first hit is returned.
        /// </summary>
        public IFieldNode findNode(string name, int from, List<IFieldNode> nodes)
        {
            IFieldNode node = null;
            // A null name, or a start past the end, resolves to nothing.
            if (name == null || from >= name.Length)
                return null;
            int to = name.IndexOfAny(_separators, from);
            if (to < 0) to = name.Length;
            int next = getNextFrom(name, to);
            if (name.IndexOfAny(_search, from, to - from) >= 0)
            {
                // For "**", the rest of the path after it is resolved first. Without a list, the
                // result, which may be null, is returned; with a list, every node of this block is
                // added.
                if (to - from == 2 && name[from] == '*' && name[from + 1] == '*')
                {
                    node = findNode(name, next, nodes);
                    if (node != null && nodes == null)
                        return node;
                    foreach (var n in _nodes)
                    {
                        if (nodes == null)
                            return node;
                        nodes.Add(n.Value);
                    }
                }
                else
                {
                    foreach (var n in _nodes)
                    {
                        // A matching key counts only when this segment is the last one; with a
                        // list it is collected and the scan goes on.
                        if (testStars(name, from, to, n.Key, 0))
                        {
                            if (to == name.Length)
                            {
                                node = n.Value;
                                if (nodes != null && node != null)
                                {
                                    nodes.Add(node);
                                    continue;
                                }
                                return node;
                            }
                            else if (nodes == null && node != null)
                            {
                                return node;
                            }
                        }
                    }
                }
            }
            else
            {
                // Searches backwards, within the current segment only, for a '|' that marks a
                // block prefix.
                int blockPos = name.LastIndexOf("|", to - 1 < 0 ? 0 : to - 1, to - from);
                // A child block hands the whole name to its parent template block, which resolves
                // it from the start.
                if (blockPos >= 0 && getParentTemplateBlock() != null)
                {
                    node = getParentTemplateBlock().findNode(name, nodes);
                    if (node != null)
                        return node;
                }
                else if (blockPos >= 0 && getChildrenTemplateBlock().Count > 0 && blockPos >= 0)
                {
                    // In a parent with children, "sub|speed" looked up in block "main" reads block
                    // "sub|main" from the holder and resolves "speed" there.
                    string blockName = name.Substring(from, blockPos - from);
                    name = name.Substring(blockPos + 1, to - blockPos - 1);
                    BlockNode block = null;
                    if (blockPos > 0 && _parent.getBlocks().TryGetValue(blockName + "|" + _blockName, out block) && block != this)
                    {
                        node = block.findNode(name, nodes);
						return node;
                    }
                    else
                    {
                        // When no such block exists, name now holds only the text after '|', so
                        // the end index is shifted to match.
                        to -= blockPos + 1;
                    }
                }
                // Keeps the substring length inside the possibly shortened name.
                if (to - from > name.Length)
                    to = name.Length - from;
                // A direct hit counts only for the final segment; a match followed by further
                // segments returns null, because nodes are not searched below this level.
                if (_nodes.TryGetValue(name.Substring(from, to - from), out node))
                {
                    if (to == name.Length)
                    {
                        if (nodes != null && node != null) nodes.Add(node);
                        return node;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Looks in the node's owning block, which may differ from this one, and finds the entry by
        /// reference. It then reports a DELETE through this block and returns whether anything was
        /// removed.
        /// </summary>
        public bool deleteNode(IFieldNode node, List<IFieldNode> deleted)
        {
            bool ret = false;
            if (node.getBlock() != null)
            {
                var nn = node.getBlock().getNodes();
                foreach (var entry in nn)
                {
                    if (entry.Value == node)
                    {
                        // Removing while enumerating is allowed only because the break follows
                        // right after; another MoveNext would throw InvalidOperationException.
                        nn.Remove(entry.Key);
                        if (deleted != null)
                            deleted.Add(node);
                        // The value is read after removal, with NO_OUT, to serve as the old value
                        // of the notification.
                        OnOptionChanged(node, node.getValue(ParamReturnType.NO_OUT), null);
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        public bool setNode(string name, IFieldNode node)
        {
            return setNode(name, 0, node);
        }

        /// <summary>
        /// A wildcard name acts on every match. A null node deletes the match or matches, an
        /// existing match is updated from the node, and otherwise the node is stored under
        /// name.Substring(from) and owned by this block. It returns false only when nothing was
        /// found and no node was given.
        /// </summary>
        public bool setNode(string name, int from, IFieldNode node)
        {
            List<IFieldNode> all = null;
            // A wildcard in the name switches findNode into collecting mode.
            if (name.IndexOfAny(_search, from) >= 0) all = new List<IFieldNode>();
            IFieldNode oldNode = findNode(name, all);
            if (node == null && oldNode != null)
            {
                if (all != null)
                {
                    for (int n = 0; n < all.Count; n++)
                        deleteNode(all[n], null);
                }
                else
                {
                    return deleteNode(oldNode, null);
                }
                return true;
            }
            if (oldNode != null)
            {
                if (all != null)
                {
                    for (int n = 0; n < all.Count; n++)
                        all[n].update(node);
                }
                else
                {
                    oldNode.update(node);
                }
                return true;
            }
            if (node != null)
            {
                // The key is the raw remainder of the name, not cleaned by the holder, and no ADD
                // notification is raised here.
                _nodes[name.Substring(from)] = node;
                node.setBlock(this);
                return true;
            }
            
            return false;
        }
        
        public string blockName()
        {
            return _blockName;
        }

        public SortedDictionary<string, IFieldNode> getNodes()
        {
            return _nodes;
        }

        public IBlockInfo getTemplate()
        {
            return _template;
        }

        public override String ToString()
        {
            return _blockName + "[" + _template.name() + "] (" + _nodes.Count.ToString() + ")";
        }

        /// <summary>
        /// Rebuilds both file maps, with all paths lowercased. Template files map their path to
        /// this block's real output path, and enter res only when the two differ. A field with a
        /// file parameter maps its definition filename from before recalculation, or the file
        /// itself, to the current file name; a field entry replaces a template entry with the same
        /// key.
        /// </summary>
        public SortedList<string, string> getFilesRenumbered()
        {
            var res = new SortedList<string, string>();
            var all = new SortedList<string, string>();
            // add files from template

            foreach (var file in _template.getFiles())
            {
                // The output path depends on the block number, so blocks of one template can write
                // differently named files.
                var od = file.getRealOutputPath(getBlockNumber()).ToLowerInvariant();
                if (od != file.getPath().ToLowerInvariant())
                    res[file.getPath().ToLowerInvariant()] = od;
                all[file.getPath().ToLowerInvariant()] = od;
            }
            foreach (var n in _nodes.Values)
            {
                string file = n.getParamValueString(FBase.file);
                if(!String.IsNullOrEmpty(file))
                {
                    string od = n.getDefinition().getFilenameWithoutRecalc();
                    if(od != null)
                        od = od.ToLowerInvariant();
                    file = file.ToLowerInvariant();
                    // A field whose current file name equals its definition file name is recorded
                    // only in the map of all files.
                    if (od != null && od != file)
                        res[od] = file;
                    if(od == null)
                        od = file;
                    all[od] = file;
                }
            }
            _filesRenumbered = res;
            _filesAll = all;
            return _filesRenumbered;
        }

        /// <summary>
        /// Recomputes both maps on every call, so the result reflects the current field values.
        /// </summary>
        public SortedList<string, string> getAllFiles()
        {
            getFilesRenumbered();
            return _filesAll;
        }

        /// <summary>
        /// Emits the nodes in UI-weight order. Non-calculated inputs with content go under
        /// "$inputs" and outputs under "$outputs", while other nodes pass through the filter. The
        /// JSON of a virtual child block is merged with keys prefixed by the field name and '|';
        /// fields grouped in such blocks are then moved right after their group.
        /// </summary>
        public virtual JToken toJson(IParamsFilter filter)
        {
            // Names of the group fields met so far; a later node can join only the most recent
            // one.
            List<string> groups = new List<string>();

            JObject block = new JObject();
            JObject inputs = null;
            JObject outputs = null;
            JToken jProp;

            List<string> virtualBlocksChildrens = null;
            // The list of children to move is needed only when this block has virtual child
            // blocks.
            bool hasVirtualBlocks = getChildrenTemplateBlock().Count > 0;
            if (hasVirtualBlocks) virtualBlocksChildrens = new List<string>();

            foreach (var node in _nodesUiWeight.Values)
            {
                if (node.getType() == ConfigType.inputType)
                {
                    // Calculated inputs are left out of "$inputs"; outputs have no such check.
                    if (!node.isCalc())
                    {
                        jProp = node.toJson(filter);
                        if (jProp != null && jProp.HasValues)
                        {
                            if (inputs == null)
                            {
                                inputs = new JObject();
                                block.Add("$inputs", inputs);
                            }
                            inputs.Add(node.name(), jProp);
                        }
                    }
                }
                else if (node.getType() == ConfigType.outputType)
                {
                    jProp = node.toJson(filter);
                    if (jProp != null && jProp.HasValues)
                    {
                        if (outputs == null)
                        {
                            outputs = new JObject();
                            block.Add("$outputs", outputs);
                        }
                        outputs.Add(node.name(), jProp);
                    }
                }
                else if (filter.accept(node))
                {
                    jProp = node.toJson(filter);
                    // A field with a virtual block is processed even when its own JSON is null, so
                    // that its children are still merged.
                    if (jProp != null || node.getVirtualBlock() != null)
                    {
                        string group = node.getDefinition() != null ? node.getDefinition().getGroupName() : null;
                        // When the node's group name matches the end of the latest group field's
                        // name after a '/', inGroup is set to that field's full name, provided the
                        // filter creates groups.
                        if (!String.IsNullOrEmpty(group) && filter.createGroups(this) && groups.Count > 0 && groups[groups.Count - 1].EndsWith("/" + group))
                        {
                            ((JObject)jProp).Property("inGroup").Value = new JValue(groups[groups.Count - 1]);
                        }
                        if (jProp != null)
                            block.Add(node.name(), jProp);
                        if (node.getVirtualBlock() != null)
                        {
                            // The child's properties are renamed "field|name", so field "sub" with
                            // child property "speed" yields "sub|speed". The child's "$block"
                            // entry is dropped.
                            foreach (JProperty prop in ((JObject)node.getVirtualBlock().toJson(filter)).Properties())
                            {
                                if (prop.Name == "$inputs")
                                {
                                    foreach (JProperty prop2 in ((JObject)prop.Value).Properties())
                                    {
                                        if (inputs == null)
                                        {
                                            inputs = new JObject();
                                            block.Add("$inputs", inputs);
                                        }
                                        inputs.Add(node.name() + "|" + prop2.Name, prop2.Value);
                                    }
                                }
                                else if (prop.Name.StartsWith("$outputs"))
                                {
                                    foreach (JProperty prop2 in ((JObject)prop.Value).Properties())
                                    {
                                        if (outputs == null)
                                        {
                                            outputs = new JObject();
                                            block.Add("$outputs", outputs);
                                        }
                                        outputs.Add(node.name() + "|" + prop2.Name, prop2.Value);
                                    }
                                }
                                else if (prop.Name != "$block")
                                {
                                    block.Add(node.name() + "|" + prop.Name, prop.Value);
                                }
                            }

                        }
                        else if (hasVirtualBlocks && jProp is JObject && ((JObject)jProp).Property("inGroup") != null)
                        {
                            // Ordinary fields that carry inGroup are remembered for the reordering
                            // pass below.
                            virtualBlocksChildrens.Add(node.name());
                        }
                        if (node.getDefinition() != null && node.getDefinition().getIsGroup())
                        {
                            string name = node.name();
                            groups.Add(name);
                        }
                    }

                }
            }

            // Each remembered field is moved to sit right after the property named by its inGroup
            // string, when that property exists in the output.
            if (hasVirtualBlocks && virtualBlocksChildrens.Count > 0)
            {
                foreach (string childrenName in virtualBlocksChildrens)
                {
                    JProperty children = block.Property(childrenName);
                    if (children != null && children.Value is JObject)
                    {
                        JProperty childrenGroup = ((JObject)children.Value).Property("inGroup");
                        if (childrenGroup != null && childrenGroup.Value.Type == JTokenType.String)
                        {
                            string groupName = childrenGroup.Value.ToString();
                            JProperty parentChildren = block.Property(groupName);
                            if (parentChildren != null)
                            {
                                children.Remove();
                                parentChildren.AddAfterSelf(children);
                            }
                        }
                    }
                }
            }
            return block;
        }

        /// <summary>
        /// Same as the overload below, without parameter entries.
        /// </summary>
        public Dictionary<string, object> toDictionary(bool fullName, ParamReturnType ret, Dictionary<string, object> addTo)
        {
            return toDictionary(fullName, ret, false, addTo);
        }

        /// <summary>
        /// Writes each node's value under its short name or full name, and with addParams each
        /// parameter under "key:parameterName". A given addTo is filled and returned, and entries
        /// already under the same keys are overwritten.
        /// </summary>
        public Dictionary<string, object> toDictionary(bool fullName, ParamReturnType ret, bool addParams, Dictionary<string, object> addTo)
        {
            Dictionary<string, object> res = addTo == null ? new Dictionary<string, object>() : addTo;

            foreach (var node in _nodes.Values)
            {
                res[fullName ? node.fullName() : node.name()] = node.getValue(ret);
                if (addParams)
                {
                    foreach (var p in node.getParamNodes().Values)
                    {
                        res[(fullName ? node.fullName() : node.name()) + ":" + p.name()] = p.getValue();
                    }
                }
            }
            return res;
        }

        public string name()
        {
            return _blockName;
        }

        public string fullName()
        {
            return _blockName;
        }

        public BlockNode getBlock()
        {
            return this;
        }

        /// <summary>
        /// Null unless this block was attached to a field of a parent template block.
        /// </summary>
        public IBaseNode getParentNode()
        {
            return _parentNode;
        }
        /// <summary>
        /// Returns the block itself; getTopBlock is the method that walks to the root template
        /// block.
        /// </summary>
        public IBaseNode getTopNode()
        {
            return this;
        }

        /// <summary>
        /// The display name comes from the block info's "label" parameter.
        /// </summary>
        public string getTranslatedName()
        {
            return PHU.asString(_blockInfo.getParamValue("label"));
        }

        /// <summary>
        /// Gives the first call a number one higher than the largest number among blocks of the
        /// same template, and caches it. Unique blocks keep -1. Blocks not yet numbered are not
        /// counted.
        /// </summary>
        public int getBlockDuplicateNum()
        {
			if (_blockDuplicateNum < 0 && !getTemplate().isUniqueBlock())
			{
				int duplicates = 0;
				foreach (var node in getSameBlocks())
				{
					// Other blocks of the template numbered 0 and 2 give this block 3; blocks
					// still at -1 never pass the test.
					if (node._blockDuplicateNum >= duplicates)
						duplicates = node._blockDuplicateNum + 1;
				}
				_blockDuplicateNum = duplicates;
			}
            return _blockDuplicateNum;
        }

		/// <summary>
		/// Template identity is compared by reference, and this block is excluded.
		/// </summary>
		public List<BlockNode> getSameBlocks()
		{
			List<BlockNode> res = new List<BlockNode>();
			foreach (var block in _parent.getBlocks().Values)
			{
				if (block != this && block.getTemplate() == this.getTemplate())
				{
					res.Add(block);
				}
			}
            return res;
		}

        /// <summary>
        /// The block timing is the block info's "timing" parameter; outputsCount compares output
        /// timings against it as a prefix.
        /// </summary>
        public string getTiming()
        {
            return PHU.asString(_blockInfo.getParamValue("timing"));
        }

        /// <summary>
        /// It collects the non-empty "timing" values of inputs whose "active" parameter is true,
        /// which is the default. Duplicates are kept.
        /// </summary>
        public string[] getInputTimings()
        {
            List<string> res = new List<string>();
            if (_inputs != null && _inputs.Count > 0)
            {
                for (int n = 0; n < _inputs.Count; n++)
                {
                    if (PHU.asBool(_inputs[n].getParamValue(FViewExt.active), true))
                    {
                        string timing = PHU.asString(_inputs[n].getParamValue("timing"));
                        if (!String.IsNullOrEmpty(timing))
                            res.Add(timing);
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Groups the holder's data ids that belong to this block, matched by block name, by their
        /// non-empty timing. With onlyRec, only entries whose getRec is true are kept.
        /// </summary>
        public Dictionary<string, List<DataIdController.DataIdInfos>> getAllTimings(bool onlyRec)
        {
            Dictionary<string, List<DataIdController.DataIdInfos>> res = new Dictionary<string, List<DataIdController.DataIdInfos>>();
            foreach (var d in _parent.getDataIds().getAllSorted(false).Values)
            {
                if (d._block.name() == name() && (!onlyRec || d.getRec()))
                {
                    if (!String.IsNullOrEmpty(d.getTiming()))
                    {
                        if (!res.TryGetValue(d.getTiming(), out List<DataIdController.DataIdInfos> infos))
                            res[d.getTiming()] = infos = new List<DataIdController.DataIdInfos>();
                        infos.Add(d);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the timings this block produces itself, meaning those not arriving through an
        /// active input. With addId, a tab is appended, followed by the first data id's name only
        /// when more than one timing exists. Inputs ["T1"] and recs {T1:[x], T2:[y]} give
        /// ["T2\ty"], and recs {T2:[y]} alone gives ["T2\t"].
        /// </summary>
        public string[] getCreatedTimings(bool rec, bool addId)
        {
            var inputTimings = getInputTimings();
            var res = new List<string>();
            var recs = getAllTimings(rec);
            bool recHasMoreThanOne = recs.Count > 1;
            foreach (var d in recs)
            {
                if (Array.IndexOf(inputTimings, d.Key) < 0)
                    res.Add(d.Key + (addId ? (recHasMoreThanOne ? "\t" + d.Value[0].name() : "\t") : ""));
            }
            return res.ToArray();
        }

        /// <summary>
        /// Generates this block's files into configFiles and returns the map. Values are taken as
        /// TRANSFORM_OUT, per-input dt, channel and ttl entries are added, and each template file
        /// is rendered. Fields of timezone type then add the timezone data, and fields with a file
        /// parameter add their raw contents.
        /// </summary>
        public Dictionary<string, ConfigFile> toFiles(Dictionary<string, ConfigFile> configFiles, SortedList<string, string> fileNamesChanges)
        {
            var bt = this;
            if (configFiles == null) configFiles = new Dictionary<string, ConfigFile>();
            // A block that does not exist adds no files.
            if (!bt.exists()) return configFiles;
            // This also refreshes the cached file maps that getAllFiles returns.
            var toRenumber = bt.getFilesRenumbered();

            ISimpleDic sd = new SimpleDicWithContext(bt.toDictionary(false, ParamReturnType.TRANSFORM_OUT, null), 
                bt.getMathContext(), bt.getParent().getBaseTemplate().getMathParser());

            // manage the ttl
            foreach (var ip in bt.getInputs())
            {
                // Each input exposes "name:dt", "name:channel" and "name:ttl" to the file
                // templates.
                sd[ip.name() + ":dt"] = ip.getParamValue("dt");
                sd[ip.name() + ":channel"] = ip.getParamValue("channel");
                sd[ip.name() + ":ttl"] = ip.getParamValue("ttl");
            }
            if (sd.count() == 0) return configFiles;

            foreach (var tf in bt.getTemplate().getFiles())
            {
                ConfigFile conf = null;
                string original = tf.getPath().ToLowerInvariant();
                string final = original;
                // A "multiTSV" file is rendered once per line of a tab-separated field value,
                // instead of once per block.
                if (tf.getExtraInfos() != null && tf.getExtraInfos().getExtraInfos() != null && Array.IndexOf(tf.getExtraInfos().getExtraInfos(), "multiTSV") >= 0)
                {
                    int ext = final.LastIndexOf('.');
                    int name = -1;
                    int indice = 0;
                    string fieldName = null;
                    // The options read are "name=" (a column holding the full file name),
                    // "indice=" (a column inserted before the extension, default 0) and "field="
                    // (the field that holds the rows). A name column takes priority over indice.
                    for (int n = 0; n < tf.getExtraInfos().getExtraInfos().Length; n++)
                    {
                        if (tf.getExtraInfos().getExtraInfos()[n].StartsWith("name="))
                        {
                            name = StringUtilities.parseInt(tf.getExtraInfos().getExtraInfos()[n].Substring(5), -1);
                        }
                        if (tf.getExtraInfos().getExtraInfos()[n].StartsWith("indice="))
                        {
                            indice = StringUtilities.parseInt(tf.getExtraInfos().getExtraInfos()[n].Substring(7), 0);
                        }
                        if (tf.getExtraInfos().getExtraInfos()[n].StartsWith("field="))
                        {
                            fieldName = tf.getExtraInfos().getExtraInfos()[n].Substring(6);
                        }
                    }
                    if (fieldName != null)
                    {
                        var fieldStr = PHU.asString(sd.get(fieldName));
                        if (!String.IsNullOrEmpty(fieldStr))
                        {
                            var listStr = fieldStr.Split('\n');
                            for (int n = 0; n < listStr.Length; n++)
                            {
                                var fileName = String.Empty;
                                var fields = listStr[n].Trim().Split('\t');
                                if (name >= 0)
                                {
                                    if (name >= fields.Length)
                                        continue;
                                    fileName = fields[name];
                                }
                                else if (indice >= 0)
                                {
                                    if (indice >= fields.Length)
                                        continue;
                                    // With path "/data/x.tsv", indice 1 and row "a\tb", the file
                                    // name becomes "/data/xb.tsv"; a path without an extension
                                    // leaves the name empty, and the row is skipped.
                                    if (ext >= 0)
                                        fileName = final.Substring(0, ext) + fields[indice] + final.Substring(ext);
                                }

                                // Only names starting with '/' are written. Each row's columns are
                                // exposed as "@0", "@1" and so on, in an overlay on the shared
                                // values.
                                if (!String.IsNullOrEmpty(fileName) && fileName.StartsWith("/"))
                                {
                                    ISimpleDic sdField = new SimpleDicOverride(sd);
                                    for (int i = 0; i < fields.Length; i++)
                                        sdField["@" + i] = fields[i];
                                    configFiles.TryGetValue(fileName, out conf);
                                    var content = tf.getFileContent(sdField, conf, bt.getMathContext());
                                    if (conf != null)
                                        conf.setContent(content);
                                    else
                                        configFiles[fileName] = conf = ConfigFile.getConfigFile(original, content);
                                    ConfigFile.resolveRenumFilenames(conf, toRenumber, true);
                                }
                            }

                        }
                    }
                }
                else
                {
                    // The renumbered path is used only when fileNamesChanges is supplied, and the
                    // change is recorded there. Otherwise the original path is kept.
                    if (toRenumber.TryGetValue(original, out final) && fileNamesChanges != null)
                        fileNamesChanges[original] = final;
                    else
                        final = original;
                    // A file already present at that path is passed to the template and then has
                    // its content replaced, instead of a new entry being created.
                    configFiles.TryGetValue(final, out conf);
                    var content = tf.getFileContent(sd, conf, bt.getMathContext());
                    if (conf != null)
                        conf.setContent(content);
                    else
                        configFiles[final] = conf = ConfigFile.getConfigFile(original, content);
                    ConfigFile.resolveRenumFilenames(conf, toRenumber, true);
                }
            }

            foreach (var node in bt.getNodes().Values)
            {
                if (node.getDefinition() != null)
                {
                    // A timezone field maps its city value to a timezone data file, and writes
                    // that file's bytes under the fixed path "/system/tzdata", replacing any
                    // earlier entry.
                    if (node.getDefinition().getType() == ConfigType.timezoneType)
                    {
                        object tzCity = sd.get(node.name());
                        if (tzCity != null)
                        {
                            string tzFile;
                            byte[] newTzData = null;
                            if (tzCity != null && TimeZoneUtilities.GetOlsonFilesMap().TryGetValue(tzCity as string, out tzFile))
                            {
                                newTzData = File.ReadAllBytes(tzFile);
                                configFiles["/system/tzdata"] = new ConfigFile("/system/tzdata", newTzData);
                            }
                        }
                    }
                    else
                    {
                        var fileName = node.getParamValueString(FBase.file);
                        if (!String.IsNullOrEmpty(fileName))
                        {
                            object v = sd.get(node.name());
                            if (v != null)
                            {
                                // A byte-array value is written as is; any other value is
                                // converted to text and then to bytes with the 8-bit encoding.
                                byte[] val = v as byte[];
                                if (val == null && v != null)
                                {
                                    val = StringUtilities.get8BitEncoding().GetBytes(v.ToString());
                                }
                                if (val != null)
                                {
                                    fileName = node.getParamValueString(FBase.file);
                                    if (!String.IsNullOrEmpty(fileName))
                                    {
                                        string od = node.getDefinition().getFilenameWithoutRecalc();
                                        if (od != null)
                                            od = od.ToLowerInvariant();
                                        fileName = fileName.ToLowerInvariant();
                                        // A file field whose name changed from its definition is
                                        // recorded in fileNamesChanges when that map is given.
                                        if (od != null && od != fileName && fileNamesChanges != null)
                                            fileNamesChanges[od] = fileName;
                                        configFiles[fileName] = new ConfigFile(fileName, val);
                                        ConfigFile.resolveRenumFilenames(configFiles[fileName], toRenumber, true);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            return configFiles;
        }
    }
}
