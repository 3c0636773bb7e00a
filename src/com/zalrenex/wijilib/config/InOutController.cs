/*
 * Builds and caches the connection map of the parent's blocks: which output each input is wired
 * to, which inputs each output feeds, and which blocks lie upstream of each block. doUpdate
 * gathers the inputs and outputs of existing blocks, sorts them by full name, resolves each
 * input's value to an output by binary search, and swaps the new lists in only when something
 * changed. It then notifies every node and, unless events are suspended, raises EV_INOUT on the
 * parent. The two-step invalidate flags decide when update() rebuilds, and every query that reads
 * the caches calls update() first. Other methods walk the graph up or down through these lookups,
 * filter candidate connections by type, units, visibility and loops, and convert names between UI
 * and internal forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Implements IComparer so that one full-name ordering both sorts the input and output lists
    /// and drives findByName's binary search; the comparer and the search must stay in step.
    /// </summary>
    public class InOutController : IComparer<IFieldNode>
    {

        /// <summary>
        /// Input-type fields that can be created from the parent's available templates; doUpdate
        /// refreshes this whether or not the map changed.
        /// </summary>
        private List<IFieldInfo> _creatableInputs;
        /// <summary>
        /// Sorted by full name via Compare; findByName binary-searches it, so it may only be
        /// replaced by a list sorted the same way.
        /// </summary>
        private List<IFieldNode> _outputs;
        /// <summary>
        /// Sorted by full name via Compare and index-parallel to _inputNumToOutput.
        /// </summary>
        private List<IFieldNode> _inputs;
        /// <summary>
        /// Parallel to _inputs: entry i is the output that input i is connected to, or null when
        /// its value names no known output.
        /// </summary>
        private List<IFieldNode> _inputNumToOutput;
        /// <summary>
        /// Parallel to _outputs: entry i lists every input whose value resolved to output i;
        /// getInputs hands these lists out directly.
        /// </summary>
        private List<List<IFieldNode>> _outputNumToInput;
        protected NewParamsHolder _parent;
        /// <summary>
        /// Only controls whether update() raises EV_INOUT; the rebuild itself still runs while
        /// events are suspended.
        /// </summary>
        private bool _doLaunchEvent=true;
        /// <summary>
        /// Maps each block to the blocks upstream of it, direct sources first and then the blocks
        /// appended by doUpdate's expansion; the filter methods use it to refuse connections that
        /// would close a loop.
        /// </summary>
        private Dictionary<BlockNode, List<BlockNode>> _previousBlocks;
        /// <summary>
        /// Advanced level read from "//adv" at the last rebuild; visibleForUser hides nodes whose
        /// advanced threshold exceeds it.
        /// </summary>
        private int _adv;
        /// <summary>
        /// Holds one character per input from the last rebuild, compared as a whole string to
        /// detect a change.
        /// </summary>
        public string _activeInputs;
        /// <summary>
        /// Set by an unforced invalidation; a later forced invalidation only takes effect while
        /// this is set.
        /// </summary>
        protected bool _defferInvalidate;
        /// <summary>
        /// Starts true so the first update() builds the caches; doUpdate clears it at its start.
        /// </summary>
        protected bool _invalidate = true;
        public InOutController(NewParamsHolder parent)
        {
            _parent = parent;

        }

        /// <summary>
        /// Collects the inputs and outputs of blocks whose exists() is true into the caller's
        /// lists, then sorts both with Compare so findByName can binary-search them.
        /// </summary>
        protected void fillInputOutput(List<IFieldNode> inputs, List<IFieldNode> outputs)
        {
            foreach (BlockNode bn in _parent.getBlocks().Values)
            {
                if (bn.exists())
                {
                    foreach (InputNode i in bn.getInputs())
                        inputs.Add(i);
                    foreach (IFieldNode o in bn.getOutputs())
                        outputs.Add(o);
                }
            }
            inputs.Sort(this);
            outputs.Sort(this);            
        }

        /// <summary>
        /// Reports a difference when there is no previous list, the counts differ, or any position
        /// holds a different object. The comparison is by reference and order-sensitive, so sorting
        /// in fillInputOutput is what keeps unchanged sets comparing equal.
        /// </summary>
        protected bool isDiff(List<IFieldNode> oldone, List<IFieldNode> newone)
        {
            if (oldone == null)
            {
                return true;
            }
            if (oldone.Count != newone.Count)
            {
                return true;
            }
            for (int i = 0; i < oldone.Count; i++)
            {
                if (oldone[i] != newone[i])
                {
                    return true;
                }
            }
            return false;
        }

        public void suspendEvent()
        {
            _doLaunchEvent = false;
        }

        public void resumeEvent()
        {
            _doLaunchEvent = true;
        }

        /// <summary>
        /// Rebuilds only when _invalidate is set and returns whether the caches changed; the public
        /// queries call this first, so a pending invalidation is applied lazily on the next read.
        /// </summary>
        public bool update()
        {

            if (!_invalidate)
            {
                return false;
            }
            return doUpdate(_doLaunchEvent);
        }

        /// <summary>
        /// Rebuilds every cache into local lists and swaps them into the fields only when something
        /// changed, so readers never see a half-built map.
        /// </summary>
        protected bool doUpdate(bool launchEvent)
        {
            int start = Environment.TickCount;
            bool changed = false;
            string activeInputs = "";
            _invalidate = false;
            _defferInvalidate = false;
            // A missing or non-numeric level gives NaN and falls back to 0; otherwise the cast
            // truncates, so 2.7 becomes 2.
            double advDbl= PHU.asDouble(_parent.getValue("//adv", ParamReturnType.ONLY_CURRENT));
            if (double.IsNaN(advDbl))
            {
                _adv = 0;
            }
            else
            {
                _adv = (int)advDbl;
            }
            List<IFieldNode> inputs = new List<IFieldNode>();
            List<IFieldNode> outputs = new List<IFieldNode>();
            List<IFieldInfo> creatableInputs = getCreatableInputs(_parent.getAvailableTemplates());
            fillInputOutput(inputs, outputs);
            Dictionary<BlockNode, List<BlockNode>> previousBlocks = new Dictionary<BlockNode, List<BlockNode>>();
            // Already changed when no cache exists yet or the sorted node lists differ; the
            // per-input check below can still set it.
            changed = (_inputs == null || _inputNumToOutput==null || isDiff(_inputs, inputs) || isDiff(_outputs, outputs));
            List<IFieldNode> inputNumToOutput = new List<IFieldNode>(inputs.Count);
            // Pre-filled with one empty list per output so that each resolved input can be
            // appended by output index.
            List<List<IFieldNode>> outputNumToInput = new List<List<IFieldNode>>(outputs.Count);
            for (int i=0;i<outputs.Count;i++)
                outputNumToInput.Add(new List<IFieldNode>());
            for (int i = 0; i < inputs.Count; i++)
            {
                BlockNode bn = inputs[i].getBlock();

                bool active = PHU.asBool(inputs[i].getParamValue(FViewExt.active), true);
                
                activeInputs+="1";
                // Every block that has an input gets an entry, even when none of its inputs
                // resolves.
                if (!previousBlocks.ContainsKey(bn))
                {
                    previousBlocks[bn] = new List<BlockNode>();
                }
                // The input's own value is the full name of the output it is connected to.
                string outName = PHU.asString(inputs[i].getValue(ParamReturnType.NO_IN));

                int outIndex=-1;
                // A name with '|' after its first character, on a block inside a template, gets
                // the parent template block's name inserted after the '|': with parent block T,
                // "a|b" is looked up as "a|T.b".
                if (outName!=null && outName.IndexOf('|')>0 && bn.getParentTemplateBlock()!=null)
                {
                    int idx = outName.IndexOf('|');
                    string ext = (bn.getParentTemplateBlock().blockName());
                    outName = outName.Substring(0, idx + 1) + ext + "." + outName.Substring(idx + 1);
                    outIndex = findByName(outputs, outName);
                }
                else
                {
                    outIndex = findByName(outputs, outName);
                }

                IFieldNode foundOutput = null;

                if (outIndex >= 0)
                {
                    foundOutput = outputs[outIndex];
                    BlockNode bno = foundOutput.getBlock();
                    outputNumToInput[outIndex].Add(inputs[i]);
                    // Records the source block as a direct predecessor only once, and never the
                    // block itself, so a self-connection adds no loop edge.
                    if (!previousBlocks[bn].Contains(bno) && bn !=  bno)
                    {
                        previousBlocks[bn].Add(bno);
                    }
                }
                else if (outName != null && outName != "")
                {
                    // Only a non-empty name that resolves to nothing is reported; a null or empty
                    // value just leaves the input unconnected.
                    Console.WriteLine("WARNING: no output found named "+ outName);
                }
                // Added even when null so that index i stays aligned with inputs[i].
                inputNumToOutput.Add(foundOutput);
                // Compares the entry just added with the same position in the previous map,
                // guarded by the old list's length, so a rewired input is detected even when the
                // node lists are identical.
                if (!changed && _inputNumToOutput.Count>=inputNumToOutput.Count && inputNumToOutput[inputNumToOutput.Count-1]!= _inputNumToOutput[inputNumToOutput.Count - 1])
                {
                    changed = true;
                }
                
            }

            // Extends each block's predecessor list with the predecessors of every block in it;
            // because j runs up to the list's growing Count, entries appended here are expanded in
            // turn, reaching beyond the direct sources.
            foreach(KeyValuePair<BlockNode, List<BlockNode>> pair in previousBlocks)
            {
                for(int j=0;j< pair.Value.Count;j++)
                {
                    if (previousBlocks.ContainsKey(pair.Value[j]))
                    {
                        pair.Value.AddRange((previousBlocks[pair.Value[j]]));
                    }
                }
            }

            if (!changed && activeInputs != _activeInputs)
            {
                changed = true;
            }

            _creatableInputs = creatableInputs;

            // Environment.TickCount is in milliseconds, so the difference is divided by 1000 to
            // log seconds.
            Console.WriteLine("InOut update " + ((Environment.TickCount - start)/1000.0).ToString()+" s");
            if (changed)
            {
                // All cached lists are swapped together because they are index-parallel; replacing
                // only some would misalign the lookups in getInputs and getOutputs.
                _inputs = inputs;
                _outputs = outputs;

                _inputNumToOutput = inputNumToOutput;
                _previousBlocks = previousBlocks;
                _outputNumToInput = outputNumToInput;
                _activeInputs = activeInputs;
                
                // Each node is told that the map was rebuilt; the cast to OutputNode below
                // requires every block output to be one.
                foreach(IFieldNode fn in inputs)
                {
                    ((InputNode)fn).inOutInvalidated();
                }

                foreach (IFieldNode fn in outputs)
                {
                    ((OutputNode)fn).inOutInvalidated();
                }

                

                // Raised only after the new caches are in place, so handlers that query this
                // controller see the new map.
                if (launchEvent)
                {
                    _parent.OnEvent(NewParamsHolder.EV_INOUT);
                }

                Console.WriteLine("***** -- INOUT  -- *****");
            }else
            Console.WriteLine("***** -- INOUT NoChange");
            return changed;
        }

        

        /// <summary>
        /// Two-step invalidation: an unforced call only arms _defferInvalidate, a forced call while
        /// armed sets _invalidate so the next update() rebuilds, and a forced call while not armed
        /// does nothing. doUpdate clears both flags.
        /// </summary>
        public void invalidate(bool force)
        {
            if (force & _defferInvalidate)// Immediate update if already second invalidation. Happens during deserialization
            {
                _invalidate = true;
                return;
            }
            if (!force)// immediate second invalidation. Defer first
            {
                _defferInvalidate = true;
            }
        }

        /// <summary>
        /// Only arms the deferred flag, like invalidate(false); no rebuild happens until a forced
        /// invalidation follows.
        /// </summary>
        public void invalidate()
        {
            _defferInvalidate = true;
        }

        /// <summary>
        /// Binary search by full name over a list sorted with Compare, returning the index or -1.
        /// Because end starts at Count, test can reach Count, and the bounds check turns that into
        /// a miss. Example: for names [a, c, e] and "e", test 1 gives "c" &lt; "e" so start becomes
        /// 2, then test 2 matches. A null name compares below every string, so it ends in -1.
        /// </summary>
        private static int findByName(List<IFieldNode> nodes, string name)
        {
            if (nodes.Count==0)
            {
                return -1;
            }
            int start = 0;
            int end = nodes.Count;
            int test;

            while (start<=end)
            {
                test = (start + end) / 2;
                if (test<0 || test>=nodes.Count)
                {
                    break;
                }
                int comp = nodes[test].fullName().CompareTo(name);
                if (comp == 0)
                {
                    return test;
                }
                else if (comp>0)
                {
                    end = test - 1;
                }
                else
                {
                    start = test + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches the cached inputs or outputs and assumes update() has already built them, as
        /// the public callers ensure.
        /// </summary>
        protected int findByName(bool input, string name)
        {
            List<IFieldNode> nodes = _inputs;
            if (!input)
            {
                nodes = _outputs;                
            }
            return findByName(nodes, name);
        }

        /// <summary>
        /// For a known output, returns the cached list itself, so changes to it alter the map; an
        /// unknown name gets a new empty list.
        /// </summary>
        public List<IFieldNode> getInputs(string outputName)
        {
            update();
            int pos = this.findByName(false, outputName);
            if (pos<0)
            {
                return new List<IFieldNode>();
            }
            return _outputNumToInput[pos];
        }

        /// <summary>
        /// Gives the one output the named input resolves to, or null when the input is unknown or
        /// unconnected.
        /// </summary>
        public IFieldNode getOutputs(string inputName)
        {
            update();
            int pos = this.findByName(true, inputName);
            if (pos<0)
            {
                return null;
            }
            return _inputNumToOutput[pos];
        }

        /// <summary>
        /// Walks upstream from a block and collects each source output once in outputNodes, which
        /// is shared across the recursion and serves as the visited set. depth counts down one per
        /// level and 0 stops the walk. An explicit filterInput is used as given, while a null
        /// filter takes all of the block's inputs and, with followOnlyActiveIn, skips inactive
        /// ones, with active defaulting to true.
        /// </summary>
        public List<IFieldNode> getOutputsHierarchy(BlockNode block, List<InputNode> filterInput, bool followOnlyActiveIn, List<IFieldNode> outputNodes, int depth)
        {
            if (outputNodes == null)
            {
                outputNodes = new List<IFieldNode>();
            }
            if (depth==0)
            {
                return outputNodes;
            }
            bool filter = true;
            if (filterInput == null)
            {
                filterInput = block.getInputs();
                filter = false;
            }
            
            foreach(InputNode il in filterInput)
            {
                if (followOnlyActiveIn && !filter)
                {
                    if (!PHU.asBool(il.getParamValue(FViewExt.active), true))
                    {
                        continue;
                    }
                }
                IFieldNode ol = getOutputs(il.fullName());
                if (ol!=null && !outputNodes.Contains(ol))
                {
                    outputNodes.Add(ol);
                    // At a depth of -1000 or above, which includes every positive depth, recursion
                    // always continues; below -1000 it goes on only through blocks with at most
                    // one connected input.
                    if (depth >= -1000 || getUsedInputs(ol.getBlock(), false) <= 1)
                    {
                        getOutputsHierarchy(ol.getBlock(), null, followOnlyActiveIn, outputNodes, depth - 1);
                    }
                }
            }
            // A negative depth post-filters the collected outputs, keeping those of origin blocks
            // and, below -1000, also those of blocks with more than one connected input. The
            // filtered list is returned rather than written into the caller's list, so only the
            // outermost call's filtering reaches its result.
            if (depth < 0)
            {
                List<IFieldNode> properFormOutput = new List<IFieldNode>();
                foreach(IFieldNode fn in outputNodes)
                {
                    if (isOriginBlock(fn.getBlock()))
                    {
                        properFormOutput.Add(fn);
                        continue;
                    }
                    if (depth < -1000 && getUsedInputs(fn.getBlock(), false) > 1)
                    {
                        properFormOutput.Add(fn);
                    }
                }
                outputNodes = properFormOutput;
            }
            return outputNodes;
        }

        /// <summary>
        /// Walks downstream depth-first and adds each reached block once to outBlocks, which also
        /// prevents revisits. When followersOutputs is given, each output that led to a newly
        /// reached block is recorded once. With followOnlyActiveIn, inactive inputs are skipped.
        /// </summary>
        public List<BlockNode> getFollowers(BlockNode block, List<OutputNode> outFilter,bool followOnlyActiveIn, List<BlockNode> outBlocks, List<OutputNode> followersOutputs)
        {
            if (outBlocks==null)
            {
                outBlocks = new List<BlockNode>();
            }
            if (outFilter==null)
            {
                outFilter = block.getOutputs();
            }
            string blockTiming = block.getTiming();
            // Blocks of the "in" family skip the timing filter below, so all of their outputs are
            // followed.
            bool isInBlock= block.getTemplate().getBlockFamily() == "in";            
            foreach (OutputNode ol in outFilter)
            {

                if (!isInBlock)
                {
                    DataIdController.DataIdInfos dii = block.getParent().getDataIds().find(ol);
                    if (dii!=null && !dii.getTiming().StartsWith(blockTiming))
                    {// for not analogs, we need to filter following blocks with the timing as the DataID - important for blocks like Delays
                        continue;
                    }
                }
                
                // getInputs calls update(), so the first lookup of a walk may rebuild the map.
                List<IFieldNode> newInputNodes = getInputs(ol.fullName());

                foreach (InputNode il in newInputNodes)
                {


                    if (followOnlyActiveIn)
                    {
                        if (!PHU.asBool(il.getParamValue(FViewExt.active), true))
                        {
                            continue;
                        }
                    }

                    if (!outBlocks.Contains(il.getBlock()))
                    {
                        if (followersOutputs!=null && !followersOutputs.Contains(ol))
                        {
                            followersOutputs.Add(ol);
                        }
                        outBlocks.Add(il.getBlock());
                        getFollowers(il.getBlock(), null, followOnlyActiveIn, outBlocks,followersOutputs);
                    }
                }
            }
            return outBlocks;
        }

        /// <summary>
        /// A block counts as an origin when its _cronref node has a value, or when it has no inputs
        /// at all.
        /// </summary>
        public bool isOriginBlock(BlockNode block)
        {
            IFieldNode dtid = block.findNode("_cronref", null);
            if (dtid!=null &&  dtid.getValue(ParamReturnType.BASIC)!=null)
            {
                return true;
            }
            if (block.getInputs().Count==0)
            {
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Counts the inputs that have a source. With activeOnly, the active parameter must also be
        /// true, and here it defaults to false, unlike the other active checks in this class, which
        /// default to true.
        /// </summary>
        public int getUsedInputs(BlockNode block, bool activeOnly)
        {
            int count = 0;
            List<InputNode> inputs = block.getInputs();
            for (int i = 0; i < inputs.Count; i++)
            {
                if (inputs[i].getSource() != null)
                {
                    if (!activeOnly || inputs[i].getParamValueBool(FViewExt.active, false))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Collects the origin blocks upstream of a block, including the block itself when it is
        /// one, with each block listed once; depth 1000 keeps getOutputsHierarchy from
        /// post-filtering, so the origins are picked out here.
        /// </summary>
        public List<BlockNode> getOriginBlocks(BlockNode block, List<InputNode> filterInput, bool followOnlyActiveIn)
        {
            List<IFieldNode> outputNodes = getOutputsHierarchy(block, filterInput, followOnlyActiveIn, null,1000);
            if (outputNodes==null)
            {
                return null;
            }

            List<BlockNode> properOut = new List<BlockNode>();
            
            if (isOriginBlock(block))
            {
                properOut.Add(block);
            }

            foreach (IFieldNode fn in outputNodes)
            {
                if (!properOut.Contains(fn.getBlock()) && isOriginBlock(fn.getBlock()))
                {
                    properOut.Add(fn.getBlock());
                    continue;
                }                
            }
            return properOut;
        }

        /// <summary>
        /// True when this block has no inputs and no _cronref value, or when any of its inputs
        /// leads through active inputs to a block like that.
        /// </summary>
        public bool hasOriginAsyncBlock(BlockNode block)
        {            
            foreach (InputNode inp in block.getInputs())
            {
                if (hasOriginAsyncBlock(inp))
                {
                    return true;
                }
            }
            if (block.getInputs().Count== 0)
            {
                IFieldNode dtid = block.findNode("_cronref", null);
                if (dtid == null || dtid.getValue(ParamReturnType.BASIC) == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the input's source block upward: an unconnected or inactive input gives false, a
        /// source block with no inputs and no _cronref value gives true, and otherwise the source
        /// block's own inputs are tried recursively.
        /// </summary>
        public bool hasOriginAsyncBlock(InputNode n)
        {
            if (n==null || n.getSource()==null)
            {
                return false;
            }
            if (PHU.asBool(n.getParamValue(FViewExt.active), true))
            {                
                if (n.getSource().getBlock().getInputs().Count== 0)
                {
                    IFieldNode dtid = n.getSource().getBlock().findNode("_cronref", null);
                    if (dtid == null || dtid.getValue(ParamReturnType.BASIC) == null)
                    {
                        return true;
                    }
                }
                foreach (InputNode parent in n.getSource().getBlock().getInputs())
                {
                    if (hasOriginAsyncBlock(parent))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Collects the distinct non-empty dummy channel strings of a block's connected inputs, in
        /// input order.
        /// </summary>
        public string[] getDummyInChannels(BlockNode bn)
        {
            List<string> result = new List<string>();
            
            foreach (InputNode inp in bn.getInputs())
            {
                if (inp != null && inp.getSource()!=null)
                {
                    string value = getDummyInChannel( inp);
                    if (!string.IsNullOrEmpty(value) && !result.Contains(value))
                    {
                        result.Add(value);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Looks for an existing DataId entry on the source block whose "dataIdDummy" tag lists the
        /// source's dataId. If one is found, it returns that entry's output channel and the input
        /// name joined by a tab; otherwise it returns an empty string.
        /// </summary>
        public string getDummyInChannel(InputNode n)
        {
            if (n==null || n.getSource()==null)
            {
                return String.Empty;
            }
            string srcDataId = PHU.asString(n.getSource().getParamValue(FBase.dataId));

            foreach (DataIdController.DataIdInfos dii in _parent.getDataIds().getAll().Values)
            {
                if (dii._block == n.getSource().getBlock() && dii.getExists())
                {
                    string[] dummyValues = PHU.asStringArray(dii.getTagValue("dataIdDummy"));
                    if (dummyValues!=null && Array.IndexOf( dummyValues,srcDataId)>=0)
                    {
                        return dii._outChannel+"\t"+n.name();
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Checks every block fed by this block's outputs, and recursively the blocks further
        /// downstream, returning true at the first one whose significant inputs do not all share
        /// one timing.
        /// </summary>
        public bool isNeedsDummyOutputOnNoData(BlockNode block)
        {
            if (block==null || block.getOutputs()==null)
            {
                return false;
            }
            foreach(OutputNode o in block.getOutputs())
            {
                if (o==null || o.getDestinations()==null)
                {
                    continue;
                }
                foreach(InputNode i in o.getDestinations())
                {
                    if (i!=null && i.getBlock()!=null)
                    {
                        if (i.getBlock().getInputs()!=null && i.getBlock().getInputs().Count>1)// Need to have more than 1 input, else any active significant sample should be enough to trigger activity
                        {
                            // at least 1 significant inputs without dummy. No activity on it, should trigger a dummy on dependent output(s)
                            int significantInputsFound = 0;
                            // Starts at 1 because the first significant input sets currentTiming
                            // and matches itself; each later input with the same timing adds one.
                            // Example: timings A, A, B give 3 found and 2 here, so a dummy is
                            // needed; A, A, A give 3 and 3, so none is.
                            int significantInputsWoDummy = 1;
                            string currentTiming=null;
                            foreach (InputNode j in i.getBlock().getInputs())
                            {
                                if (j.getSource()!=null)
                                {
                                    DataIdController.DataIdInfos dii = this._parent.getDataIds().find(j.getSource());
                                    // A significant input has a source, a DataId entry for that
                                    // source, and no async origin upstream.
                                    if (dii!=null && !hasOriginAsyncBlock(j))
                                    {
                                        significantInputsFound++;
                                        if (currentTiming==null)
                                        {
                                            currentTiming = dii.getTiming();
                                        }else
                                        if (currentTiming== dii.getTiming())
                                        {
                                            significantInputsWoDummy++;
                                        }
                                    }
                                }
                            }
                            if (significantInputsFound>1 && significantInputsWoDummy!= significantInputsFound)//at least one of significant inputs must stay unaffected by dummy, else a dummy will be sent on every no-data event
                            {
                                return true;
                            }
                        }
                        // The check continues downstream even when this block needs no dummy.
                        if (isNeedsDummyOutputOnNoData(i.getBlock()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies any pending rebuild, then returns the cached list itself, so callers share it
        /// with the controller.
        /// </summary>
        public List<IFieldInfo> getAllCreatableInputs()
        {
            update();
            return _creatableInputs;
        }

        /// <summary>
        /// Returns the cached sorted inputs themselves after any pending rebuild.
        /// </summary>
        public List<IFieldNode> getAllInputs()
        {
            update();
            return _inputs;
        }

        /// <summary>
        /// Returns the cached sorted outputs themselves after any pending rebuild.
        /// </summary>
        public List<IFieldNode> getAllOutputs()
        {
            update();
            return _outputs;
        }

        /// <summary>
        /// Takes every input-type field of each available template without filtering, plus the
        /// input-type fields of contained-block overrides, from which fields with a calculated
        /// value or with a non-calculated visible parameter that is false are left out.
        /// </summary>
        protected List<IFieldInfo> getCreatableInputs(List<IBlockInfo> availableTemplates)
        {
            List<IFieldInfo> creatableInputs = new List<IFieldInfo>();
            foreach (IBlockInfo bi in availableTemplates)
            {
                foreach (IFieldInfo fi in bi.getFields().Values)
                {
                    if (fi.getType() == ConfigType.inputType)
                    {
                        creatableInputs.Add(fi);
                    }
                }
                if (bi.getContainedBlocksOverrides()!=null)
                {
                    foreach (KeyValuePair<string, IBlockOverrideInfo> bo in bi.getContainedBlocksOverrides())
                    {
                        foreach (IFieldInfo fi in bo.Value.getFields().Values)
                        {
                            if (fi.getType() == ConfigType.inputType)
                            {
                                if (fi.has(FBase.calcValue))
                                {// not input if value is calculated in block config
                                    continue;
                                }
                                FieldParamInfoBase vis = fi.find(FView.visible);
                                // Only a fixed visibility can be judged here, so a calculated one
                                // is kept; a value that does not read as a boolean counts as false
                                // and is skipped.
                                if (vis!=null && !vis.isCalc() && !PHU.asBool(vis.getValue(),false))
                                {
                                    continue;
                                }
                                creatableInputs.Add(fi);
                            }
                        }
                    }
                }
            }
            return creatableInputs;
        }

        /// <summary>
        /// Resolves a "templateName#fieldName" key, the form that getNames(List&lt;IFieldInfo&gt;)
        /// produces, by linear search. It reads _creatableInputs without calling update(), so it
        /// depends on an earlier rebuild having filled that list.
        /// </summary>
        public IFieldInfo findCreatableInput(String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            string[] splt = name.Split(new char[] { '#' });
            if (splt.Length != 2) // templateName#tagName
            {
                return null;
            }
            for (int i = 0; i < _creatableInputs.Count; i++)
            {
                if (_creatableInputs[i].name() == splt[1] && _creatableInputs[i].getTemplate().name()== splt[0])
                {
                    return _creatableInputs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Names that do not resolve are dropped, so the result can be shorter than the array.
        /// </summary>
        public List<IFieldInfo> getCreatableInputs(string[] names)
        {
            List<IFieldInfo> ifis = new List<IFieldInfo>();
            for (int i=0;i<names.Length;i++)
            {
                IFieldInfo ifi = findCreatableInput(names[i]);
                if (ifi!=null)
                {
                    ifis.Add(ifi);
                }
            }
            return ifis;
        }

        /// <summary>
        /// Keeps the creatable inputs whose inputType tag fits the output's data type: an empty tag
        /// or "all" always, "analog" for analog outputs and "bool" for boolean ones. A null data
        /// type gives an empty list.
        /// </summary>
        public List<IFieldInfo> filterCreatableInputs(IFieldNode outputNode)
        {
            update();
            List<IFieldInfo> creatableInputs = _creatableInputs;
            DataTypeProbe outputDataType = outputNode.getOutputDatatype();
            List<IFieldInfo> filteredByType = new List<IFieldInfo>();
            if (outputDataType == null)
            {
                return filteredByType;
            }

            foreach(IFieldInfo inp in creatableInputs)
            {
                string inputType = inp.getTagS("inputType", null);
                if (string.IsNullOrEmpty(inputType) || inputType=="all")
                {
                    filteredByType.Add(inp);
                    continue;
                }
             if (outputDataType.isAnalog() && inputType== "analog")
                {
                    filteredByType.Add(inp);
                }
                if (outputDataType.isBoolean() && inputType == "bool")
                {
                    filteredByType.Add(inp);
                }
            }
            return filteredByType;
        }

        /// <summary>
        /// Lists existing inputs that the output could connect to. It skips inputs on the output's
        /// own block, inputs hidden from the user, inputs whose block is already upstream of the
        /// output's block (connecting would close a loop), and inputs whose inputUnits list lacks
        /// the output's import number. The rest pass through the same type matching as
        /// filterCreatableInputs.
        /// </summary>
        public List<INodeBlock> filterExistingInputs(IFieldNode outputNode)
        {
            update();
            List<IFieldNode> inputs = _inputs;
            DataTypeProbe outputDataType = outputNode.getOutputDatatype();
            List<INodeBlock> filteredByType = new List<INodeBlock>();
            if (outputDataType == null)
            {
                return filteredByType;
            }

            foreach (IFieldNode inp in inputs)
            {
                string inputType = inp.getDefinition().getTags().gets("inputType", inp.getMathContext());
                if (outputNode.getBlock() == inp.getBlock())
                {
                    continue; // cannot connect to myself
                }

                if (! visibleForUser(inp))
                {
                    continue;
                }

                if (_previousBlocks.ContainsKey(outputNode.getBlock()) && _previousBlocks[outputNode.getBlock()].Contains(inp.getBlock()))
                {
                    continue; // creates loop                    
                }                
                string[] allowedUnits = null;
                FieldParamNode inputUnits = inp.getTag("inputUnits");
                if (inputUnits!=null)
                {
                    allowedUnits = PHU.asStringArray(inputUnits.getValue(ParamReturnType.NO_OUT));
                }
                if (allowedUnits!=null)
                {
                    // The units list holds strings, so the import number is concatenated with ""
                    // to get its text before the lookup.
                    if (Array.IndexOf<string>(allowedUnits, outputDataType.getImportNum() + "")<0)
                    {
                        continue;// filter by inputUnits
                    }
                }

                if (string.IsNullOrEmpty(inputType) || inputType == "all")
                {
                    filteredByType.Add(inp);
                    continue;
                }
                if (outputDataType.isAnalog() && inputType == "analog")
                {
                    filteredByType.Add(inp);
                }
                if (outputDataType.isBoolean() && inputType == "bool")
                {
                    filteredByType.Add(inp);
                }
            }
            return filteredByType;
        }

        /// <summary>
        /// A node is hidden when it is not visible, when its block does not exist, or when its
        /// advanced threshold exceeds the level read in doUpdate: a threshold of 2 with level 1
        /// hides it, and a missing (NaN) threshold never does.
        /// </summary>
        public bool visibleForUser(IFieldNode n)
        {
            if (!n.visible())
            {
                return false;
            }
            if (!n.getBlock().exists())
            {
                return false;
            }
            double thresh = n.getParamValueDouble(FView.advanced);
            if (!double.IsNaN(thresh) && thresh > (_adv))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the full names in list order, one per node.
        /// </summary>
        public static string[] getNames<T>(List<T> nodes) where T: INodeBlock
        {
            string[] names = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                names[i] = nodes[i].fullName();
            }
            return names;
        }

        /// <summary>
        /// Builds the "templateName#fieldName" keys that findCreatableInput accepts.
        /// </summary>
        public static string[] getNames(List<IFieldInfo> nodes)
        {
            string[] names = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                names[i] = nodes[i].getTemplate().name() + "#" + nodes[i].name();
            }
            return names;
        }

        /// <summary>
        /// Translates each name in place and returns the same array.
        /// </summary>
        public static string[] translateVirtualFromUi( string[] names)
        {
            if (names!=null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = translateVirtualFromUi(names[i]);
                }
            }
            return names;
        }

        public static string[] translateVirtualToUi(string[] names)
        {
            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = translateVirtualToUi(names[i]);
                }
            }
            return names;
        }

        /// <summary>
        /// When a '|' comes after the first '#' (or after the first '.' when there is no '#'),
        /// moves the text between that separator and the last '|' to the front. Example: "a.b|c"
        /// becomes "b|a.c". Other names are returned unchanged.
        /// </summary>
        public static string translateVirtualFromUi(string name)
        {
            int i = name.IndexOf('|');
            if (i>0)
            {
                int j = name.IndexOf('#');
                int k = name.IndexOf('.');
                if (j<0)
                {
                    j = k;
                }
                if (j>0 && i>j)
                {
                    i = name.LastIndexOf('|');
                    name = name.Substring(j+1, i-j)+name.Substring(0,j+1)+name.Substring(i+1);
                }
            }
            return name;
        }

        /// <summary>
        /// Reverses translateVirtualFromUi: when the first '|' comes before the separator, the part
        /// after the last '|' before it, up to and including the separator, moves to the front.
        /// Example: "b|a.c" becomes "a.b|c". A null name is returned as null.
        /// </summary>
        public static string translateVirtualToUi(string name)
        {
            if (name!=null)
            {
                int i = name.IndexOf('|');
                if (i > 0)
                {
                    int j = name.IndexOf('#');
                    int k = name.IndexOf('.');
                    if (j < 0)
                    {
                        j = k;
                    }
                    if (j > 0 && i < j)
                    {
                        i = name.LastIndexOf('|',j);
                        name = name.Substring(i+1, j-i) + name.Substring(0, i + 1) + name.Substring(j + 1);
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Lists outputs that the given input could connect to, mirroring filterExistingInputs.
        /// Here the loop check rejects outputs whose block already has the input's block upstream.
        /// The type constraint comes from the inputType tag's value; a value that is not a string
        /// becomes null and is treated like "all".
        /// </summary>
        public List<INodeBlock> filterExistingOutputs(IFieldNode inputNode)
        {
            update();
            List<IFieldNode> outputs = _outputs;
            FieldParamNode inputType = inputNode.getTag("inputType");
            FieldParamNode inputUnits = inputNode.getTag("inputUnits");
            string constraint = "all";
            if (inputType!=null)
            {
                constraint = inputType.getValue(ParamReturnType.NO_OUT) as string;
            }
            string[] allowedUnits = null;
            if (inputUnits != null)
            {
                allowedUnits = PHU.asStringArray(inputUnits.getValue(ParamReturnType.NO_OUT));
            }
            // The input's current value names its connected output, which is left out of the list
            // below.
            string preferedTL = inputNode.getValue(ParamReturnType.NO_CALC) as string;
            List<INodeBlock> filteredByType = new List<INodeBlock>();
            foreach (IFieldNode inp in outputs)
            {
                DataTypeProbe outputDataType = inp.getOutputDatatype();
                if (outputDataType == null)
                {
                    continue;
                }
                if (inputNode.getBlock() == inp.getBlock())
                {
                    continue; // cannot connect to myself
                }

                if (!visibleForUser(inp))
                {
                    continue;
                }

                if (_previousBlocks.ContainsKey(inp.getBlock()) && _previousBlocks[inp.getBlock()].Contains(inputNode.getBlock()))
                {
                    continue; // creates loop                    
                }
                
                if (inp.fullName()== preferedTL)// always on top
                {
                    continue;
                }

                if (allowedUnits != null)
                {
                    if (Array.IndexOf<string>(allowedUnits, outputDataType.getImportNum() + "") < 0)
                    {
                        continue;// filter by inputUnits
                    }
                }

                if (string.IsNullOrEmpty(constraint) || constraint == "all")
                {
                    filteredByType.Add(inp);
                    continue;
                }
                if (outputDataType.isAnalog() && constraint == "analog")
                {
                    filteredByType.Add(inp);
                }
                if (outputDataType.isBoolean() && constraint == "bool")
                {
                    filteredByType.Add(inp);
                }
            }
            return filteredByType;
        }

        /// <summary>
        /// Removes entries in place from the caller's list and returns that same list; the i--
        /// after each RemoveAt keeps the next element from being skipped.
        /// </summary>
        protected List<T> filterList<T>( List<T> nodes, ConfigType type, bool forUser) where T: IFieldNode
        {
            for (int i=0;i< nodes.Count;i++)
            {
                if (nodes[i].getType()!=type)
                {
                    nodes.RemoveAt(i--);
                    continue;
                }
                if (forUser && !visibleForUser(nodes[i]))
                {
                    nodes.RemoveAt(i--);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Nulls sort first; otherwise full names are compared with string.CompareTo, the same
        /// comparison findByName uses, which is what lets it search the sorted lists.
        /// </summary>
        public int Compare(IFieldNode x, IFieldNode y)
        {
            if (x==null && y==null)
            {
                return 0;
            }
            if (x==null)
            {
                return -1;
            }
            if (y==null)
            {
                return 1;
            }
            return x.fullName().CompareTo(y.fullName());
        }
    }
}
