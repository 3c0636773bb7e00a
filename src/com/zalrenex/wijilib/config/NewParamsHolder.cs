/*
 * Holds a configuration as a dictionary of named blocks built from templates, and keeps calculated
 * nodes current as values change. Value changes and block additions reach OnOptionChanged, which
 * records the change in the current transaction, invalidates the in/out and data-id controllers,
 * and queues dependent calculations in one shared ordered set that updateNeededCalcs drains.
 * updateLinks rebuilds the dependency graph from each calc node's declared dependencies, sending
 * names it cannot resolve to event lists, substring or regex triggers, or an always-recalculate
 * list. Inside a non-auto-commit transaction recalculation waits for commitTransaction, which
 * repeats in/out and data-id updates until no new change is seen. Fields flagged unique are kept
 * distinct by renumbering, and the configuration round-trips through a compact JSON form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config {
	/// <summary>
	/// Most mutating methods take _lock; the unique-value bookkeeping locks _uniqueNodes instead,
	/// so the two are guarded separately.
	/// </summary>
	public class NewParamsHolder : IParamsHolder {

		/// <summary>
		/// Shared by every instance and keyed by pattern text; a pattern that failed to compile is
		/// stored as null, so it is not compiled again and its node is never registered.
		/// </summary>
		protected static Dictionary<string, Regex> _cachedRegex = null;

		/// <summary>
		/// When true, cleanDefinitionName lowercases names with the invariant culture before block
		/// lookups.
		/// </summary>
		private bool _ignoreCase;
		private MathContext _context;

		private IParamsHolderHelper _helper;

		/// <summary>
		/// Block name to block. Sub-blocks of a container template are stored under "child|parent"
		/// keys next to their parent.
		/// </summary>
		private Dictionary<string, BlockNode> _values = new Dictionary<string, BlockNode>();

		/// <summary>
		/// Starts as an auto-commit transaction; beginTRansaction pushes nested transactions with
		/// the current one as parent, and commitTransaction pops back to that parent.
		/// </summary>
		public ITransaction _transaction = new AutoCommitTransaction();
		private IBlockInfo _baseTemplate = null;

		private Object _lock = new Object();
		public List<IBlockInfo> _availableTemplates = new List<IBlockInfo>();
		
		/// <summary>
		/// Pending calculations. Being a set, a node queued twice is held once; updateNeededCalcs
		/// always takes the last element under the set's ordering.
		/// </summary>
		protected C5.TreeSet<INodeBlock> _calcsToUpdate = new C5.TreeSet<INodeBlock>();
		/// <summary>
		/// Nodes recomputed on every pass; they are copied into the pending set whenever a change
		/// arrives while that set is empty.
		/// </summary>
		private List<INodeBlock> _alwaysRecalc = new List<INodeBlock>();
		/// <summary>
		/// Event name to the nodes OnEvent queues for it; filled by updateLinksForNode for
		/// dependencies that name no node.
		/// </summary>
		private Dictionary<string, List<INodeBlock>> _recalcsOnEvents = new Dictionary<string, List<INodeBlock>>();

		/// <summary>
		/// Created on first use. Keys are substrings tested against a changed node's full name.
		/// </summary>
		private Dictionary<string, List<INodeBlock>> _recalcsOnContains = null;
		/// <summary>
		/// Created on first use. Patterns are tested against "fullName=value" of a changed node.
		/// </summary>
		private Dictionary<Regex, List<INodeBlock>> _recalcsOnRegex = null;

		protected Dictionary<string, string> _extraValues = new Dictionary<string, string>();

		private InOutController _inouts;
		private DataIdController _dataIds;

		/// <summary>
		/// Last block number handed out when numbering blocks automatically.
		/// </summary>
		private int _blockNums;

		/// <summary>
		/// Tick count of the latest change; commitTransaction compares it before and after a pass
		/// to detect that recalculation caused further changes.
		/// </summary>
		protected int _lastChanged;

		/// <summary>
		/// Re-entry guard for updateNeededCalcs; it is read outside the lock and reset to zero in a
		/// finally block.
		/// </summary>
		protected int _isUpdating = 0;

		public static readonly string EV_BLOCK = "BLOCK";
		public static readonly string EV_INOUT = "INOUT";
		public static readonly string EV_DTID = "DTID";
		public static readonly string EV_STATE = "STATE";
		public static readonly string EV_APP_STATE = "APP_STATE";
		public static readonly string EV_OLD = "OLD";

		protected Dictionary<string, object> _templateChanges;

		/// <summary>
		/// Unique-flagged nodes grouped by their short field name, so the same field in different
		/// blocks is compared as one group.
		/// </summary>
		public Dictionary<string, List<IFieldNode>> _uniqueNodes = new Dictionary<string, List<IFieldNode>>();
		private List<IFieldNode> _uniqueNodesList = new List<IFieldNode>();
		/// <summary>
		/// Re-entry guard so that values assigned during renumbering do not start another
		/// renumbering pass.
		/// </summary>
		protected int _updatingUnique;

		public bool _dontUseIn = false;

		/// <summary>
		/// Nesting counter; every SuspendWriteCalc needs a matching ResumeWriteCalc.
		/// </summary>
		private int _suspendWiteCalc;
		
		/// <summary>
		/// While above zero, the four-argument setValue skips applying the definition's
		/// constraints.
		/// </summary>
		private int _suspendValidateSetValues = 0;

		/// <summary>
		/// Names queued by addToValidateValueLater, each held once.
		/// </summary>
		private List<string> _toValidateValues = new List<string>();

		/// <summary>
		/// The controllers and the math context get a back reference to this holder, so they are
		/// built after the helper is stored.
		/// </summary>
		public NewParamsHolder(IParamsHolderHelper helper) {
			_helper = helper;
			_inouts = new InOutController(this);
			_dataIds = new DataIdController(this);
			_context = new MathContext(this);
		}

		public IBlockInfo getBaseTemplate() {
			return _baseTemplate;
		}

		public void setBaseTemplate(IBlockInfo tmpl) {
			_baseTemplate = tmpl;
		}

		public ParamsMathContext getDefaultMathContext() {
			return _context;
		}

		/// <summary>
		/// A forced invalidation with nothing pending seeds the always-recalculate nodes, so the
		/// next updateNeededCalcs still refreshes them.
		/// </summary>
		public void invalidateInOuts(bool force) {
			lock (_lock) {
				if (force && _calcsToUpdate.Count == 0) {
					_calcsToUpdate.AddAll(_alwaysRecalc);
				}
				_inouts.invalidate(force);
			}
		}

		public IParamsHolderHelper getHelper() {
			return _helper;
		}

		public Dictionary<string, BlockNode> getBlocks() {
			return _values;
		}

		/// <summary>
		/// Leaves the substring and regex triggers, the unique-node lists, the extra values and the
		/// current transaction as they are.
		/// </summary>
		public void clear() {
			lock (_lock) {
				_values.Clear();
				_inouts.invalidate(true);
				_dataIds.invalidate(true);
				_blockNums = 0;
				_calcsToUpdate.Clear();
				_alwaysRecalc.Clear();
				_recalcsOnEvents.Clear();
				_baseTemplate = null;
			}
		}

		/// <summary>
		/// Central change hook: records the change, invalidates whatever depends on the node's kind
		/// or name, queues calculations, maintains unique numbering, and recalculates at once only
		/// outside a deferred transaction.
		/// </summary>
		public void OnOptionChanged(BlockNode block, INodeBlock node, Object oldValue, Object newValue, NodeChangeType type) {
			lock (_lock) {
				_lastChanged = Environment.TickCount;
				if (_transaction != null) {
					// replaceChange keeps one entry per node in the transaction, holding this
					// latest change.
					_transaction.replaceChange(node, new NodeChange(_transaction, node, oldValue, newValue, type));
				}
				// Changing an input or output node, or a parameter of one, alters wiring, so the
				// in/out controller is invalidated.
				if (node.getType() == ConfigType.outputType || node.getType() == ConfigType.inputType) {
					invalidateInOuts(false);
				} else if (node is FieldParamNode && (((FieldParamNode)node).getField().getType() == ConfigType.outputType || ((FieldParamNode)node).getField().getType() == ConfigType.inputType)){
					invalidateInOuts(false);
				}
				//refresh dataids
				if (node.getType() == ConfigType.modbusCommandTableType || (node is IFieldNode && ((IFieldNode)node).getParam(FBase.dataId) != null) || (node is FieldParamNode && ((FieldParamNode)node).getField().getParam(FBase.dataId) != null)) {
					// Nodes whose name begins with "tags." never trigger the data-id refresh or
					// the DTID event.
					if (!node.name().StartsWith("tags.")) {
						OnEvent(EV_DTID);
						_dataIds.invalidate();
					}
				}

				// "$block:exists" is tested first; it raises the block event and invalidates both
				// controllers, while a name only containing "blockexists" invalidates just the
				// in/outs.
				if (node.fullName().Contains("$block:exists")) {
					OnEvent(EV_BLOCK);
					invalidateInOuts(false);
					_dataIds.invalidate(false);
				} else if (node.fullName().Contains("blockexists")) {
					invalidateInOuts(false);
				}

				//recalc always if calcsToUpdate
				if (_calcsToUpdate.Count == 0) {
					_calcsToUpdate.AddAll(_alwaysRecalc);
				}
				// UI_ONLY changes queue no dependants, and the final step below also skips
				// recalculation for them.
				if (node.getDependantNodes().Count > 0 && type != NodeChangeType.UI_ONLY) {
					foreach (INodeBlock f in node.getDependantNodes()) {
						addSet(_calcsToUpdate, f);
					}
				}

				if (_recalcsOnContains != null) {
					String nodeFullName = node.fullName();
					foreach (KeyValuePair<String, List<INodeBlock>> item in _recalcsOnContains) {
						if (nodeFullName.Contains(item.Key)) {
							_calcsToUpdate.AddAll(item.Value);
						}
					}
				}
				if (_recalcsOnRegex != null) {
					// The subject joins name and value, so a rule can fire on a specific value:
					// node "a.b" set to 3 is tested as "a.b=" followed by 3 as rendered by
					// PHU.asString.
					String nodeFullName = node.fullName() + "="+PHU.asString(newValue);
					foreach (KeyValuePair<Regex, List<INodeBlock>> item in _recalcsOnRegex) {
						if (item.Key.IsMatch(nodeFullName)) {
							_calcsToUpdate.AddAll(item.Value);
						}
					}
				}
				//notify
				if (node is IFieldNode && _uniqueNodesList.Contains((IFieldNode)node)) {
					// A changed unique node is passed as origin, so it keeps its new number and
					// the other holder of that number is renumbered.
					updateUniqueValues(node.name(), (IFieldNode)node);
				}
				// Adding or deleting a block registers or drops its unique-flagged fields.
				if (node is BlockInfoNode && type == NodeChangeType.ADD) {
					addUnique(node.getBlock());
				}
				if (node is BlockInfoNode && type == NodeChangeType.DELETE) {
					removeUnique(node.getBlock());
				}
				// With a deferred transaction the queued calculations stay pending until
				// commitTransaction runs them.
				if (_transaction == null || _transaction.isAutocommit()) {
					if (type != NodeChangeType.UI_ONLY) {
						updateNeededCalcs();
					}
				}
			}
		}

		public String cleanDefinitionName(String name) {
			if (_ignoreCase) {
				return name.ToLowerInvariant();
			} else {
				return name;
			}
		}

		/// <summary>
		/// Strips the option prefix and the postfix. "ab'blk.f:min" gives "blk.f" (after the quote,
		/// before the colon); "blk.f:min" gives "blk.f" when 'b' is not a return-type prefix. With
		/// no quote but a return-type prefix as first character, p1 becomes 0 then 1, dropping that
		/// character. A name with neither marker is returned unchanged.
		/// </summary>
		public static String getDefinitionNameOnly(String name) {
			if (name != null && name.Length > 0) {
				int p1 = name.IndexOf('\'');
				int p2 = name.IndexOf(':');
				if (p1 < 0 && Array.IndexOf(PHU.RETURN_TYPE_PREFIX, name[0]) >= 0) {
					p1 = 0;
				}
				if (p1 >= 0 || p2 >= 0) {
					if (p1 < 0) {
						p1 = 0;
					} else {
						p1++;
					}
					if (p2 < 0) {
						p2 = name.Length;
					}
					return name.Substring(p1, (p2 - p1));
				}
			}
			return name;
		}

		/// <summary>
		/// Returns the text before the quote, e.g. "ab" for "ab'blk.f", or just the leading
		/// return-type prefix character; otherwise an empty string.
		/// </summary>
		public static string getDefinitionOptions(string name) {
			if (name != null && name.Length > 0) {
				int p1 = name.IndexOf('\'');
				if (p1 < 0 && Array.IndexOf(PHU.RETURN_TYPE_PREFIX, name[0]) >= 0) {
					p1 = 1;
				}
				if (p1 >= 0) {
					return name.Substring(0, p1);
				}
			}
			return "";
		}

		/// <summary>
		/// Returns everything after the first colon: "blk.f:min" gives "min"; an empty string when
		/// there is no colon.
		/// </summary>
		public static String getDefinitionPostfix(String name) {
			if (name != null && name.Length > 0) {
				int p2 = name.IndexOf(':');
				if (p2 >= 0) {
					return name.Substring(p2 + 1, name.Length - p2 - 1);
				}
			}
			return "";
		}

		public List<IBlockInfo> getAvailableTemplates() {
			return _availableTemplates;
		}

		public IParamsHolder setAvailableTemplates(List<IBlockInfo> availableTemplates) {
			invalidateInOuts(true);
			_availableTemplates = availableTemplates;
			return this;
		}

		public DataIdController getDataIds() {
			return _dataIds;
		}

		public InOutController getInOuts() {
			return _inouts;
		}

		/// <summary>
		/// Exact, case-sensitive template name match; returns null when no template matches, and -1
		/// asks for automatic numbering.
		/// </summary>
		public String addBlock(String templateName) {
			IBlockInfo template = null;
			foreach (IBlockInfo bi in _availableTemplates) {
				if (bi.name().Equals(templateName)) {
					template = bi;
					break;
				}
			}
			if (template == null) {
				return null;
			}
			return addBlock(template, -1);
		}

		/// <summary>
		/// Scans the sorted positive block numbers for the first gap. For 1,2,4: ret goes 2, then
		/// 3, then 4 &gt; 3 with i+1 = 3 &gt;= 3 stops, giving 3. For 2,3 the first check stops at
		/// once, giving 1. With no numbered blocks the result is 1.
		/// </summary>
		public int getNextAvailableBlockNum() {
			List<int> nums = new List<int>();
			foreach (BlockNode bn in _values.Values) {
				if (bn.getBlockNumber() > 0) {
					nums.Add(bn.getBlockNumber());
				}
			}
			nums.Sort();
			int ret = 1;
			for (int i = 0; i < nums.Count; i++) {
				if (nums[i] > ret) {
					//saut
					if (i+1 >= ret) {
						break;
					}
				}
				ret = nums[i] + 1;
			}
			if (nums.Contains(ret)) {
				Console.WriteLine("BUG in nums !");
			}
			return ret;
		}

		public String addBlock(IBlockInfo template) {
			return addBlock(template, -1);
		}

		/// <summary>
		/// Creates a block, and for a container template its sub-blocks, registers them, then
		/// queues their calculations and writes each block number into "&lt;name&gt;._n". A
		/// supplied blockName is used as is, with blockNum as its number.
		/// </summary>
		public String addBlockAdvanced(IBlockInfo template, String blockName, int blockNum, bool ignoreBlockTemplates) {
			lock (_lock) {
				List<BlockNode> others = null;
				int t0 = Environment.TickCount;
				BlockNode nb = null;
				try {
					// Paired with ResumeWriteCalc in the finally block, including on the early
					// null return.
					SuspendWriteCalc();
					string nameBase = template.getBlockFamily();
					//find new id
					int nextBlockNum = blockNum;
					bool uniqueBlock = false;
					if (blockName == null) {
						// A dot separates block from field in node names, so dots in the family
						// become underscores.
						if (nameBase.IndexOf(".") >= 0) {
							nameBase = nameBase.Replace(".", "_");
						}
						// When the template's isUniqueBlock is false the block is numbered: family
						// "relay" with next free number 3 becomes "relay3" and gets number 3.
						if (!template.isUniqueBlock()) {
							uniqueBlock = true;
						}
						if (uniqueBlock) {
							_blockNums = getNextAvailableBlockNum();
						}
						blockName = nameBase;
						if (string.IsNullOrEmpty(blockName)) {
							blockName = template.name();
						}
						if (uniqueBlock && blockNum < 0) {
							blockName += _blockNums.ToString();
						} else if (blockNum >= 0) {
							blockName += blockNum.ToString();
							if (_blockNums < blockNum) {
								_blockNums = blockNum;
							}
						}
						if (uniqueBlock && blockNum < 0) {
							nextBlockNum = _blockNums;
						}
					}
					t0 = Environment.TickCount;
					nb = new BlockNode(blockName, template, nextBlockNum, this);
					Console.WriteLine("addBlock " + blockName+" : "+((Environment.TickCount-t0)/1000.0d)+" s");
					//block templates, generate numbered blocks
					if (ignoreBlockTemplates && template.isBlockTemplate() && nb.getTemplate().getContainedBlocksOverrides()!=null) {
						foreach (string ov in nb.getTemplate().getContainedBlocksOverrides().Keys) {
							nb.getNodes().Remove(ov);
						}
						if (nb.getNodes().Count <= 1) {
							return null;
						}
					}
					t0 = Environment.TickCount;

					invalidateInOuts(false);
					Console.WriteLine("addBlock invalidate " + blockName+" : "+((Environment.TickCount - t0) / 1000.0d)+" s");


					t0 = Environment.TickCount;
					_dataIds.invalidate();

					Console.WriteLine("addBlock invalidate2 " + blockName + " : " + ((Environment.TickCount - t0) / 1000.0d) + " s");

					t0 = Environment.TickCount;
					// Stored under its name, replacing any block already stored under the same
					// name.
					_values[blockName] = nb;
					//container block : first = Block itself. rest = sub blocks
					if (!ignoreBlockTemplates && template.isBlockTemplate()) {
						others = new List<BlockNode>();
						foreach (KeyValuePair<String, IBlockOverrideInfo> block in template.getContainedBlocksOverrides()) {
							// Sub-blocks are named "override|parent" and numbered after the
							// parent: a parent numbered 3 with two overrides gives children 4 and
							// 5.
							String bName = block.Key + "|" + blockName;
							BlockNode bChildNode = new BlockNode(bName, block.Value, ++nextBlockNum, nb);
							others.Add(bChildNode);
							_values[bName] = bChildNode;
							// Inside a deferred transaction each child's "$block" node is recorded
							// once as an ADD.
							if (_transaction != null && !_transaction.isAutocommit() && !_transaction.changedValues().ContainsKey(_values[bName].getNodes()["$block"])) {
								_transaction.addChange(_values[bName].getNodes()["$block"], new NodeChange(_transaction, _values[bName].getNodes()["$block"], null, (_values[bName]), NodeChangeType.ADD));
							}
							if (uniqueBlock) {
								_blockNums = nextBlockNum + 1;
							}

						}
					}

					OnEvent(EV_BLOCK);


					// Auto-commit rebuilds every dependency link now; otherwise the ADD is
					// recorded and commitTransaction rebuilds links when a changed node is a
					// BlockInfoNode.
					if (_transaction == null || _transaction.isAutocommit()) {
						updateLinks();
					} else {
						if (_transaction != null && !_transaction.changedValues().ContainsKey(_values[blockName].getNodes()["$block"])) {
							_transaction.addChange(_values[blockName].getNodes()["$block"], new NodeChange(_transaction, _values[blockName].getNodes()["$block"], null, (_values[blockName]), NodeChangeType.ADD));
						}
					}
					t0 = Environment.TickCount;
					Console.WriteLine("addBlock events " + blockName+" : "+((Environment.TickCount - t0) / 1000.0d)+" s");

					t0 = Environment.TickCount;

				} finally {
					t0 = Environment.TickCount;
					ResumeWriteCalc();
					// Queues the new block's calculations; they run on the next updateNeededCalcs.
					recalcAfterAddBlock(nb);
					Console.WriteLine("addBlock invalidate4 " + blockName + " : " + ((Environment.TickCount- t0) / 1000.0d) + " s");
				}
				if (nb.getBlockNumber() > 0) {
					// Written without validation and outside the UI path.
					setValue(nb.blockName()+"._n", nb.getBlockNumber(), false, false);
				}
				if (others != null) {
					//container block : first = Block itself. rest = sub blocks
					if (!ignoreBlockTemplates && template.isBlockTemplate()) {
						foreach (BlockNode block in others) {
							if (block.getBlockNumber() > 0) {
								setValue(block.blockName() + "._n", block.getBlockNumber(), false, false);
							}
						}
					}
				}
				t0 = Environment.TickCount;
				// A final forced invalidation after the block numbers are written.
				invalidateInOuts(true);
				_dataIds.invalidate(true);
				Console.WriteLine("addBlock invalidate4 " + blockName + " : " + ((Environment.TickCount - t0) / 1000.0d) + " s");
				return blockName;
			}
		}

		/// <summary>
		/// The set ignores a node already present.
		/// </summary>
		private static void addSet(C5.TreeSet<INodeBlock> l, INodeBlock v) {
			l.Add(v);
		}

		/// <summary>
		/// Only queues calculations, skipping parameter names containing ".&amp;"; a null block, as
		/// from the early return in addBlockAdvanced, is ignored.
		/// </summary>
		public void recalcAfterAddBlock(BlockNode b) {
			if (b==null) {
				return;
			}
			foreach (IFieldNode node in b.getNodes().Values) {
				foreach (IFieldParamNode node2 in node.getParamNodes().Values) {
					if (node2.isCalc() && node2.name().IndexOf(".&", StringComparison.Ordinal)<0) {
						addSet(_calcsToUpdate, node2);
					}
				}
				if (node.isCalc()) {
					addSet(_calcsToUpdate, node);
				}
			}
		}

		public String addBlock(IBlockInfo template, int num) {
			return addBlockAdvanced(template, null, num, false);
		}

		/// <summary>
		/// Returns false for an unknown name. Sub-blocks are removed with the parent, and the
		/// DELETE is reported only after removal so lookups no longer find the block.
		/// </summary>
		public bool removeBlock(string name) {
			lock (_lock) {
				if (!_values.ContainsKey(name)) {
					return false;
				}
				BlockNode bN = _values[name];
				if (bN != null && bN.getChildrenTemplateBlock() != null) {
					foreach (BlockNode bChild in bN.getChildrenTemplateBlock()) {
						_values.Remove(bChild.blockName());
					}
				}
				_values.Remove(name);
				OnEvent(EV_BLOCK);
				OnOptionChanged(bN, bN.getNodes()["$block"], bN, null, NodeChangeType.DELETE);
				// Inputs fed by this block's outputs are cleared so they hold no value from the
				// removed block.
				foreach (OutputNode outp in bN.getOutputs()) {
					foreach (InputNode inp in outp.getDestinations()) {
						inp.setValue(null);
					}
				}
				invalidateInOuts(true);
				_dataIds.invalidate(true);
				return true;
			}
		}

		/**
   * only first node !
   * @param name
   * @return
   */

		public IFieldNode getOptionNode(String name) {
			return getOptionNodes(name, null);
		}

		/**
   * Returns list of nodes matching 'block.field:option' or 'block|template.field:option' or '&amp;block.field:option'
   * @param name
   * @return
   */

		public List<IFieldNode> getOptionNodes(String name) {
			List<IFieldNode> ret = new List<IFieldNode>();
			getOptionNodes(name, ret);
			return ret;
		}

		/**
   * Returns first node matching 'ui:TEXT' or 'rule:ANY_NUMBER' up to the nodes limit parameter
   * @param name
   * @return
   */

		public IFieldNode getOptionNodeWithUi(String ui, List<IFieldNode> nodes) {
			IFieldNode ret = null;

			// Iterates a copy of the block dictionary, so blocks added or removed by callbacks
			// during the scan do not break enumeration.
			foreach (KeyValuePair<String, BlockNode> entry in new Dictionary<String, BlockNode>(_values)) {
				foreach (KeyValuePair<String, IFieldNode> entry2 in entry.Value.getNodes()) {
					// Control type is compared by exact string equality. With nodes null the first
					// match is returned; otherwise every match is added and the first is still
					// returned.
					if (entry2.Value.getDefinition() != null && entry2.Value.getDefinition().getControlType() == ui) {
						if (ret == null) {
							ret = entry2.Value;
						}
						if (nodes == null) {
							break;
						} else {
							nodes.Add(entry2.Value);
						}
					}
				}
				if (nodes == null && ret != null) {
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// A leading "*" matches by suffix, a trailing "*" by prefix, both by substring, none by
		/// whole name, all ignoring case: "*temp" matches "airTemp".
		/// </summary>
		public IFieldNode getOptionNodeWithType(string type, List<IFieldNode> nodes) {
			IFieldNode ret = null;

			int notType = 0;
			if (type.StartsWith("*")) {
				notType |= 1;
				type = type.Substring(1);
			}
			if (type.EndsWith("*")) {
				notType |= 2;
				type = type.Substring(0, type.Length - 1);
			}
			foreach (KeyValuePair<String, BlockNode> entry in new Dictionary<String, BlockNode>(_values)) {
				foreach (KeyValuePair<String, IFieldNode> entry2 in entry.Value.getNodes()) {
					if (entry2.Value.getDefinition() != null) {
						string t = entry2.Value.getDefinition().getTypeName();
						if ((notType==0 && string.Equals(t, type, StringComparison.OrdinalIgnoreCase)) 
							|| (notType == 1 && t.EndsWith(type, StringComparison.OrdinalIgnoreCase))
							|| (notType == 2 && t.StartsWith(type, StringComparison.OrdinalIgnoreCase))
							|| (notType == 3 && t.IndexOf(type, StringComparison.OrdinalIgnoreCase) >= 0)) {
							if (ret == null) {
								ret = entry2.Value;
							}
							if (nodes == null) {
								break;
							} else {
								nodes.Add(entry2.Value);
							}
						}
					}
				}
				if (nodes == null && ret!=null) {
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// The part before the first dot names the block. "relay1.coil|state" is rewritten to block
		/// "coil|relay1" with the field searched after the '|'. "*" or "**" searches every block,
		/// "**" skipping that rewrite; a name without a dot past position 0 finds nothing.
		/// </summary>
		public IFieldNode getOptionNodes(String name, List<IFieldNode> nodes) {
			IFieldNode ret = null;
			name = cleanDefinitionName(getDefinitionNameOnly(name));
			if (name != null) {
				int p1 = name.IndexOf('.');
				if (p1 > 0) {
					int p2 = name.LastIndexOf('|');
					string basename = name.Substring(0, p1);
					if (p2 > p1 && basename != "**") {
						basename = name.Substring(p1 + 1, p2 - p1) + basename;
						p1 = p2;
					}
					if (basename == "**" || basename == "*") {
						foreach (KeyValuePair<String, BlockNode> entry in new Dictionary<String, BlockNode>(_values)) {
							ret = entry.Value.findNode(name, p1 + 1, nodes);
							if (ret != null && nodes == null) {
								return ret;
							}
						}
					} else {
						BlockNode bNode;
						if (_values.TryGetValue(basename, out bNode)) {
							ret = bNode.findNode(name, p1 + 1, nodes);
							if (ret != null) {
								return ret;
							}
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Drops a node from the pending set, for a node about to recompute itself.
		/// </summary>
		public void updatingCalc(INodeBlock n) {
			lock (_lock) {
				_calcsToUpdate.Remove(n);
			}
		}


		/// <summary>
		/// Runs two passes: the pending set is drained from its last element, then the
		/// always-recalculate nodes run once more. Nodes queued during a pass, for instance by a
		/// nested OnOptionChanged that returns at the guard, are picked up by the same while loop.
		/// </summary>
		public void updateNeededCalcs() {
			if (_isUpdating > 0) {
				return;
			}
			lock (_lock) {
				_isUpdating++;
				int nbUpds = 0;
				int nbUpds2 = 0;
				int nbUpds3 = 0;
				int nbUpds4 = 0;
				int nbTot = 0;
				try {
					//update inouts
					_inouts.getAllInputs();
					nbTot = _calcsToUpdate.Count;
					while (_calcsToUpdate.Count > 0) {
						INodeBlock arrayNode = _calcsToUpdate[_calcsToUpdate.Count - 1];
						if (arrayNode != null && arrayNode.updateValue()) {
							nbUpds2++;
						}
						if (arrayNode != null) {
							nbUpds4++;
							_calcsToUpdate.Remove(arrayNode);
						}
					}
					_calcsToUpdate.AddAll(_alwaysRecalc);
					while (_calcsToUpdate.Count > 0) {
						INodeBlock arrayNode = _calcsToUpdate[_calcsToUpdate.Count - 1];
						if (arrayNode != null && arrayNode.updateValue()) {
							nbUpds++;
							Console.WriteLine("ALWAYS_RECALC_CHANGE : "+arrayNode.fullName()+" / "+arrayNode.isAlwaysRecalc()+((arrayNode is IFieldNode) ? " / "+((IFieldNode)arrayNode).getValue(ParamReturnType.ONLY_CURRENT) : "")+((arrayNode is IFieldParamNode) ? " / "+((IFieldParamNode)arrayNode).getValue() : ""));
						}
						nbUpds3++;
						if (arrayNode != null) {
							nbUpds4++;
							_calcsToUpdate.Remove(arrayNode);
						}
					}
				} finally {
					_isUpdating = 0;
				}
				// The counters only feed this log line.
				if (nbUpds > 0 || nbUpds2 > 0) {
					Console.WriteLine("UPD " + nbUpds + " + " + nbUpds2 + " / " + nbUpds4 + "(" + nbUpds3 + "+" + nbTot + ") ; " + _alwaysRecalc.Count);
				}
			}
		}

		/// <summary>
		/// Clears every dependant list, rebuilds them from each node's declared dependencies,
		/// queues all calc nodes, then recalculates. Parameters of type calcValue and names
		/// containing ".&amp;" are not linked.
		/// </summary>
		public void updateLinks() {
			cleanLinks();
			Dictionary<string, BlockNode> vals = new Dictionary<string, BlockNode>(_values);
			foreach (BlockNode v2 in vals.Values) {
				foreach (INodeBlock f in new List<IFieldNode>(v2.getNodes().Values)) {
					updateLinksForNode(f);
					if (f.isCalc()) {
						addSet(_calcsToUpdate, f);
					}
					if (f is INodeWithParam) {
						foreach (INodeBlock p in ((INodeWithParam)f).getParamNodes().Values) {
							if (((IFieldParamNode)p).getParamType()!=FBase.calcValue && p.name().IndexOf(".&",StringComparison.Ordinal)<0) {
								updateLinksForNode(p);
								if (p.isCalc()) {
									addSet(_calcsToUpdate, p);
								}
							}
						}
					}
				}
			}

			updateNeededCalcs();
		}

		/// <summary>
		/// A node is listed once per event however many dependencies name it.
		/// </summary>
		protected void addRecalcOnEvent(string eventName, INodeBlock node) {
			List<INodeBlock> calcs = null;
			if (!_recalcsOnEvents.TryGetValue(eventName, out calcs)) {
				_recalcsOnEvents[eventName] = calcs = new List<INodeBlock>();
			}
			if (!calcs.Contains(node)) {
				calcs.Add(node);
			}
		}

		protected void addRecalcOnContains(string needle, INodeBlock node) {
			if (_recalcsOnContains == null) {
				_recalcsOnContains = new Dictionary<string, List<INodeBlock>>();
			}
			List<INodeBlock> calcs = null;
			if (!_recalcsOnContains.TryGetValue(needle, out calcs)) {
				_recalcsOnContains[needle] = calcs = new List<INodeBlock>();
			}
			if (!calcs.Contains(node)) {
				calcs.Add(node);
			}
		}

		/// <summary>
		/// A pattern that fails to compile is logged and cached as null, and the node is not
		/// registered for it.
		/// </summary>
		protected void addRecalcOnRegex(string regex, INodeBlock node) {
			if (_recalcsOnRegex == null) {
				_recalcsOnRegex = new Dictionary<Regex, List<INodeBlock>>();
			}
			if (_cachedRegex == null) {
				_cachedRegex = new Dictionary<string, Regex>();
			}
			List<INodeBlock> calcs = null;
			Regex r = null;
			if (!_cachedRegex.TryGetValue(regex, out r)) {
				try {
					r = new Regex(regex, RegexOptions.Compiled);
				} catch (Exception) {
					Trace.WriteLine("Error compiling regex " + regex);
				}
				_cachedRegex[regex] = r;
			}
			if (r != null) {
				if (!_recalcsOnRegex.TryGetValue(r, out calcs)) {
					_recalcsOnRegex[r] = calcs = new List<INodeBlock>();
				}
				if (!calcs.Contains(node)) {
					calcs.Add(node);
				}
			}
		}

		/// <summary>
		/// A null value removes the entry, so getExtraValue then returns null.
		/// </summary>
		public void AddExtraValue(string name, string value) {
			if (value == null) {
				_extraValues.Remove(name);
				return;
			}
			_extraValues[name] = value;
		}

		public string getExtraValue(string name) {
			string value;
			if (_extraValues.TryGetValue(name, out value)) {
				return value;
			}
			return null;
		}

		/// <summary>
		/// Every node passed here must implement ICalc. Ordinary names are resolved in the node's
		/// own block first, then globally; "%text" becomes a substring trigger, "~pattern" a regex
		/// trigger; "_", "_.x", "i" and "NOW" are ignored; the listed "//" prefixes map to events;
		/// anything else lands in the always-recalculate list.
		/// </summary>
		private void updateLinksForNode(INodeBlock f) {
			if (f.name().IndexOf(".&",StringComparison.Ordinal)>=0) {
				return;
			}
			if (f.isAlwaysRecalc() && !_alwaysRecalc.Contains(f)) {
				_alwaysRecalc.Add(f);
			}
			foreach (string dep in ((ICalc)f).getCalcDependFrom()) {
				INodeBlock onode = null;
				if (!dep.StartsWith("//") && !dep.StartsWith("%") && !dep.StartsWith("~")) {
					string newName = getDefinitionNameOnly(dep);
					onode = f.getBlock().findNode(newName, null);
					if (onode == null) {
						onode = getOptionNode(newName);
					}

					if (onode != null) {
						// A dependency "blk.f:min" resolves node blk.f, then its parameter "min",
						// and this node is added to that parameter's dependants so changing it
						// queues this node.
						newName = getDefinitionPostfix(dep);
						if (newName.Length > 0 && onode is INodeWithParam) {
							onode = ((INodeWithParam)onode).getParam(newName);
						}
					}
				}
				if (onode != null) {
					if (!onode.getDependantNodes().Contains(f)) {
						onode.getDependantNodes().Add(f);
					}
				} else if (dep.StartsWith("%")) {
					//contains
					addRecalcOnContains(dep.Substring(1), f);
				} else if (dep.StartsWith("~")) {
					addRecalcOnRegex(dep.Substring(1), f);
				} else if (dep.Equals("_") || dep.StartsWith("_.") || dep.Equals("i") || dep.Equals("NOW")) {
					//do nothing
				} else {
					//non resolved dependancies
					if (dep.StartsWith("_V") || dep.StartsWith("//periphLen/") || dep.StartsWith("//periph/") || dep.StartsWith("//card/")
						|| dep.Equals("F") || dep.Equals("SN") || dep.Equals("//uid") || dep.Equals("MB") || dep.Equals("FT")) {
						addRecalcOnEvent(EV_STATE, f);
					} else if (dep.StartsWith("//old/")) {
						addRecalcOnEvent(EV_OLD, f);
					} else if (dep.Equals("//adv")) {
						addRecalcOnEvent(EV_APP_STATE, f);
					} else if (dep.StartsWith("//state/")) {
						addRecalcOnEvent(EV_STATE, f);
				} else if (dep.StartsWith("//blocks/")) {
						addRecalcOnEvent(EV_BLOCK, f);
				} else if (dep.StartsWith("//inouts/")) {
					addRecalcOnEvent(EV_INOUT, f);
				} else if (dep.StartsWith("//dtid/")) {
					addRecalcOnEvent(EV_DTID, f);
					} else if (dep.StartsWith("//") || dep.Contains("#")) {
						//unstoppable calcs, must be computed everytime
						if (!_alwaysRecalc.Contains(f)) {
							_alwaysRecalc.Add(f);
						} else {
							Trace.TraceWarning("Can't find calc element '" + dep + "' for " + f.fullName());
						}
					} else {
						if (!_alwaysRecalc.Contains(f)) {
							_alwaysRecalc.Add(f);
							Trace.TraceWarning("[ALWAYS_RECALC] unresolved dep '{0}' for {1}", dep, f.fullName());
						}
					}

				}
			}
		}

		/// <summary>
		/// Queues the event's nodes without running them and returns how many were queued, zero for
		/// an event with none; the always-recalculate nodes are seeded first when nothing is
		/// pending.
		/// </summary>
		public int OnEvent(string eventName) {
			List<INodeBlock> evs = null;
			int nbRecalcs = 0;
			if (_recalcsOnEvents.TryGetValue(eventName, out evs)) {
				if (_calcsToUpdate.Count == 0) {
					_calcsToUpdate.AddAll(_alwaysRecalc);
				}
				for (int y = 0; y < evs.Count; y++) {
					addSet(_calcsToUpdate, evs[y]);
					nbRecalcs++;
				}
			}
			return nbRecalcs;
		}

		/// <summary>
		/// Substring and regex triggers are kept; since their adders skip nodes already listed,
		/// rebuilding does not duplicate them.
		/// </summary>
		public void cleanLinks() {
			_alwaysRecalc.Clear();
			_recalcsOnEvents.Clear();
			foreach (BlockNode v2 in _values.Values) {
				foreach (INodeBlock f in v2.getNodes().Values) {
					f.getDependantNodes().Clear();
					if (f is INodeWithParam) {
						foreach (IFieldParamNode p in ((INodeWithParam)f).getParamNodes().Values) {
							p.getDependantNodes().Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// Any option prefix or postfix in the name is stripped before lookup; null when no node
		/// matches.
		/// </summary>
		public IFieldInfoWithContext getDefinition(String name) {
			IFieldNode n = getOptionNode(getDefinitionNameOnly(name));
			if (n != null) {
				return n.getDefinition();
			}
			return null;
		}

		public IFieldInfo getDefinitionOld(String name) {
			IFieldInfoWithContext fc = getDefinition(name);
			if (fc != null) {
				return fc.withoutContext();
			}
			return null;
		}

		public Dictionary<String, Object> getAllParameters(ParamReturnType returnOptions) {
			return getAllParameters(returnOptions, false);
		}

		public Dictionary<String, Object> getAllParameters(ParamReturnType returnOptions, bool addParams) {
			Dictionary<String, Object> ret = new Dictionary<String, Object>();
			foreach (BlockNode entry2 in _values.Values) {
				entry2.toDictionary(true, returnOptions, addParams, ret);
			}
			return ret;
		}

		public Dictionary<String, Object> getAllParameters(String name, ParamReturnType returnOptions) {
			return getAllParameters(name, returnOptions, false);
		}

		/// <summary>
		/// Returns only the named block's values, or null when no block has that name.
		/// </summary>
		public Dictionary<String, Object> getAllParameters(String name, ParamReturnType returnOptions, Boolean addParams) {
			BlockNode n;
			if (_values.TryGetValue(cleanDefinitionName(name), out n)) {
				Dictionary<String, Object> ret = new Dictionary<String, Object>();
				n.toDictionary(true, returnOptions, addParams, ret);
				return ret;
			}
			return null;
		}

		public IBlockInfo getTemplateFromName(String name) {
			PHU.cleanDefinitionName(name);
			BlockNode n;
			if (_values.TryGetValue(cleanDefinitionName(name), out n)) {
				return n.getTemplate();
			}
			return null;
		}

		/// <summary>
		/// BACK origins reuse an existing CommitLaterTransaction, passing a null change to it;
		/// otherwise a new one is wrapped around the current transaction and its timer hooked.
		/// Other origins always push a plain Transaction.
		/// </summary>
		public void beginTRansaction(TransactionOrigin origin) {
			lock (_lock) {
				if (origin == TransactionOrigin.BACK) {
					if (_transaction is CommitLaterTransaction) {
						_transaction.addChange(null, null);
					} else {
						CommitLaterTransaction clt = new CommitLaterTransaction(origin, _transaction, 200);
						clt.TimeElapsed += Clt_TimeElapsed;
						_transaction = clt;
					}
				} else {
					_transaction = new Transaction(origin, _transaction);
				}
			}
		}

		public event EventHandler<EventArgs> UnattendedChanged;

		/// <summary>
		/// Only the current transaction's timer, with changes pending, raises UnattendedChanged.
		/// </summary>
		private void Clt_TimeElapsed(object sender, EventArgs e) {
			if (sender == _transaction) {
				if (_transaction.changedValues().Count > 0) {
					if (UnattendedChanged != null) {
						UnattendedChanged(sender, e);
					}
				}
			}
		}

		public ITransaction commitTransaction() {
			return commitTransaction(false);
		}

		/// <summary>
		/// force also runs the commit steps when the current transaction is auto-commit, as
		/// fromCompactConfigJson does. Afterwards the current transaction is popped to its parent
		/// if it has one, and the committed transaction is returned.
		/// </summary>
		public ITransaction commitTransaction(bool force) {
			lock (_lock) {
				int t0 = Environment.TickCount;
				int y = 0;
				if (_transaction != null) {
					if (force || !_transaction.isAutocommit()) {
						foreach (INodeBlock node in _transaction.changedValues().Keys) {
							if (node is BlockInfoNode) {
								updateLinks();
								break;
							}
						}

						// In/out events stay suspended through all passes and resume in the
						// finally block.
						getInOuts().suspendEvent();
						try {
							int rev = _lastChanged;
							updateNeededCalcs();
							getInOuts().invalidate(true);
							getDataIds().invalidate(true);
							bool ok = getInOuts().update();
							// The data-id update comes first in the expression, so it runs even
							// when the in/out update already reported a change.
							ok = getDataIds().update() || ok;
							if (ok) {
								OnEvent(EV_INOUT);
							}
							updateNeededCalcs();
							
							y = 0;
							// Repeats while a pass recorded a new change; y counts passes, and at
							// most 11 extra passes run before the loop stops.
							while (rev != _lastChanged) {
								if (y++ > 10) {
									break;
								}
								rev = _lastChanged;
								getInOuts().invalidate(true);
								getDataIds().invalidate(true);
								ok = getInOuts().update();
								ok = getDataIds().update() || ok;
								if (ok) {
									OnEvent(EV_INOUT);
								}
								updateNeededCalcs();
							}

						} finally {
							getInOuts().resumeEvent();
						}
					}
				}

				var tr = _transaction;
				if (_transaction.getParent() != null) {
					_transaction = _transaction.getParent();
					if (tr is CommitLaterTransaction) {
						((CommitLaterTransaction)tr).TimeElapsed -= Clt_TimeElapsed;
					}
				}
				Console.WriteLine("Commit " + ((Environment.TickCount-t0) / 1000.0d) + " s "+y+" loops");
				return tr;
			}
		}

		public ITransaction getTransaction() {
			return _transaction;
		}

		/// <summary>
		/// A name ending with a definition postfix sets that parameter of the node.
		/// </summary>
		private static bool setPostfixParam(IFieldNode node, String name, Object value) {
			// Returns false when there is no postfix or the node lacks that parameter, so the
			// caller sets the main value.
			string param = getDefinitionPostfix(name);
			if (!string.IsNullOrEmpty(param)) {
				INodeBlock pr = node.getParam(param);
				if (pr != null) {
					pr.setValue(value);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A postfix parameter is set directly, skipping UI conversion and validation. Otherwise a
		/// UI value is converted first, then constraints apply unless suspended; DError.Instance,
		/// compared by reference, rejects the value and returns false.
		/// </summary>
		public Boolean setValue(String name, Object value, Boolean validate, Boolean fromUi) {
			lock (_lock) {
				IFieldNode node = getOptionNode(name);
				if (node != null) {
					if (setPostfixParam(node, name, value)) {
						return true;
					}
					if (fromUi) {
						value = node.updateValueFromUi(value);
					}
					if (validate && node.getDefinition() != null) {
						if (!IsSuspendedValidateSetValues()) {
							value = node.getDefinition().applyMainValueConstraints(value, true);
						}
						if (value == DError.Instance) {
							return false;
						}
					}
					return node.setValue(value);
				}
				return false;
			}
		}

		/// <summary>
		/// Same flow, reporting the value after conversion and constraints through
		/// transformedValue; constraints here apply even while validation is suspended.
		/// </summary>
		public Boolean setValue(String name, Object value, Boolean validate, Boolean fromUi, out Object transformedValue) {
			lock (_lock) {
				IFieldNode node = getOptionNode(name);
				transformedValue = value;
				if (node != null) {
					if (setPostfixParam(node, name, value)) {
						return true;
					}
					if (fromUi) {
						value = node.updateValueFromUi(value);
						transformedValue = value;
					}
					
					if (validate && node.getDefinition() != null) {
						value = node.getDefinition().applyMainValueConstraints(value, true);
						
						transformedValue = value;
						if (value == DError.Instance) {
							return false;
						}
					}
					//block node ?
					if (node is BlockInfoNode && name.Contains(":")) {
						//block visibility...
						IBaseNode n2 = getNode(name);
						if (n2 is INodeBlock) {
							return ((INodeBlock)n2).setValue(value);
						}
					}
					return node.setValue(value);

				}
				return false;
			}
		}

		/// <summary>
		/// "blk" returns the block, "blk:vis" the "vis" parameter of its "$block" node, "blk.f" the
		/// field, and "blk.f:min" that field's parameter. Null when any part is missing.
		/// </summary>
		public IBaseNode getNode(String name) {
			name = cleanDefinitionName(name);
			int p2 = name.IndexOf(':');
			string param = null;
			string sub = null;
			if (p2 > 0) {
				param = name.Substring(p2 + 1);
				name = name.Substring(0, p2);
			}
			p2 = name.IndexOf('.');
			if (p2 > 0) {
				sub = name.Substring(p2 + 1);
				name = name.Substring(0, p2);
			}
			if (sub == null || sub.Length == 0) {
				if (param == null || param.Length == 0) {
					BlockNode bNode;
					_values.TryGetValue(name, out bNode);
					return bNode;
				}
				sub = "$block";
			}
			IFieldNode fNode = getOptionNode(name + "." + sub);
			if (param == null || param.Length == 0) {
				return fNode;
			}
			if (fNode == null) {
				return null;
			}
			return fNode.getParam(param);
		}

		public object getValue(string name, ParamReturnType returnDefault) {
			object newValue = null;
			// A ValueRequested handler that cancels supplies the value and skips the lookup.
			if (OnValueRequested(name, ref newValue)) {
				return newValue;
			}
			int p2 = name.IndexOf(':');
			string param = null;
			if (p2 > 0) {
				param = name.Substring(p2 + 1);
				name = name.Substring(0, p2);
			}
			// "blk.:x" reads parameter "x" of "blk.$block".
			if (param != null && name.EndsWith(".")) {
				name = name + "$block";
			}
			IFieldNode ret = getOptionNode(name);
			if (ret != null) {
				if (param != null) {
					IFieldParamNode pr = ret.getParam(param);
					if (pr == null) {
						return null;
					}
					return pr.getValue();
				}
				return ret.getValue(returnDefault);
			}
			return null;
		}

		/// <summary>
		/// Returns null, not an empty array, when nothing matches; with ":param" each node's
		/// parameter is fetched by name through FView.postText.byName.
		/// </summary>
		public Object[] getValues(String name, ParamReturnType returnType) {
			int p2 = name.IndexOf(':');
			string param = null;
			if (p2 > 0) {
				param = name.Substring(p2 + 1);
				name = name.Substring(0, p2);
			}
			List<IFieldNode> rets = getOptionNodes(name);
			if (rets.Count == 0) {
				return null;
			}
			Object[] vals = new Object[rets.Count];
			for (int i = 0; i < rets.Count; i++) {
				if (param!=null) {
					vals[i] = rets[i].getParamValue(FView.postText.byName(param, true));
				} else {
					vals[i] = rets[i].getValue(returnType);
				}
			}
			return vals;
		}

		public void addUnique(BlockNode block) {
			foreach (IFieldNode node in block.getNodes().Values) {
				bool? u = node.getParamValueBool(FBase.unique);
				if (u == true) {
					addUnique(node);
				}
			}
		}

		public void removeUnique(BlockNode block) {
			foreach (IFieldNode node in block.getNodes().Values) {
				bool? u = node.getParamValueBool(FBase.unique);
				if (u == true) {
					removeUnique(node);
				}
			}
		}

		/// <summary>
		/// Only int-typed nodes or nodes with an enum definition are tracked. A newly added node
		/// triggers a renumbering pass for its group.
		/// </summary>
		public void addUnique(IFieldNode node) {
			lock (_uniqueNodes) {
				if (node == null) {
					return;
				}
				List<IFieldNode> lst;
				string optName = node.name();
				if (node.getType() != ConfigType.intType && !node.getDefinition().isEnum()) {
					return;
				}
				if (!_uniqueNodes.TryGetValue(optName, out lst)) {
					_uniqueNodes[optName] = lst = new List<IFieldNode>();
				}
				if (!lst.Contains(node)) {
					lst.Add(node);
					_uniqueNodesList.Add(node);
					updateUniqueValues(optName, null);
				}
			}
		}

		/// <summary>
		/// Removal does not renumber the remaining nodes.
		/// </summary>
		public void removeUnique(IFieldNode node) {
			lock (_uniqueNodes) {
				if (node == null) {
					return;
				}
				List<IFieldNode> lst;
				string optName = node.name();
				if (_uniqueNodes.TryGetValue(optName, out lst)) {
					lst.Remove(node);
				}
				_uniqueNodesList.Remove(node);
			}
		}

		/// <summary>
		/// Gives each node in a group a distinct number; non-numeric values also count as needing
		/// one. For values 1,1,2 with no origin, the first 1 is cleared and refilled with the
		/// lowest free number from the minimum: minimum 0 gives 0,1,2. When origin is set, the node
		/// equal to origin keeps its value and the other holder of that number is renumbered.
		/// </summary>
		public void updateUniqueValues(string name, IFieldNode origin) {
			if (_updatingUnique > 0) {
				return;
			}
			lock (_uniqueNodes) {
				_updatingUnique++;
				try {
					List<IFieldNode> lst;
					if (_uniqueNodes.TryGetValue(name, out lst)) {
						bool dupli = false;
						int[] nums = new int[lst.Count];
						for (int i = 0; i < nums.Length; i++) {
							int ov = int.MinValue;
							object val = lst[i].getValue(ParamReturnType.ONLY_CURRENT);
							if ((lst[i].getType() == ConfigType.intType || lst[i].getDefinition().isEnum()) && (val != null && val is double)) {
								ov = (int) (double) val;
							}
							if (i > 0) {
								int n = Array.IndexOf(nums, ov, 0, i);
								if (n >= 0) {
									if (origin == null || !origin.Equals(lst[n])) {
										nums[n] = int.MinValue;
										dupli = true;
									} else {
										ov = int.MinValue;
									}
								}
							}
							if (ov == int.MinValue) {
								dupli = true;
							}
							nums[i] = ov;
						}
						if (dupli) {
							for (int i = 0; i < nums.Length; i++) {
								if (nums[i] == int.MinValue) {
									double min = lst[i].getParamValueDouble(FBase.minimum);
									int minInt = 0;
									if (!double.IsNaN(min) && min >= 0 && min < int.MaxValue) {
										minInt = (int)min;
									}
									// The search covers minimum to minimum+count-1; at least one
									// slot holds int.MinValue, so at most count-1 numbers are
									// taken and a free one is always found.
									for (int j = nums.Length + minInt, j2 = minInt; j2 < j; j2++) {
										if (Array.IndexOf(nums, j2) < 0) {
											nums[i] = j2;
											lst[i].setValue(((double) j2));
											break;
										}
									}
								}
							}
						}
					}
				} finally {
					_updatingUnique--;
				}
			}
		}

		public event EventHandler<ModifiableParametersEventArgs> ValueRequested;

		/// <summary>
		/// The handler signals a supplied value by cancelling the event; newValue then receives the
		/// handler's value.
		/// </summary>
		public bool OnValueRequested(string name, ref object newValue) {
			if (ValueRequested != null && name!=null) {
				ModifiableParametersEventArgs ev = new ModifiableParametersEventArgs(name, 0, name.Length, null, null, newValue);
				ValueRequested(this, ev);
				if (ev.getCancel()) {
					newValue = ev.getNewValue();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// One object per block name: "v" template version, "b" template name, "i" visibility when
		/// set, "n" block number, "o" non-calculated fields with a modified value.
		/// </summary>
		public JObject toCompactConfigJson() {
			JObject d = new JObject();
			foreach (BlockNode f in getBlocks().Values) {
				JObject t = new JObject();
				t.Add("v", f.getTemplate().getVersion());
				t.Add("b", f.getTemplate().name());
				if (f.getBlockInfo().getVisibilityBool()!=null) {
					t.Add("i", f.getBlockInfo().getVisibilityBool().Value);
				}
				t.Add("n", f.getBlockNumber());
				JObject options = new JObject();
				t.Add("o", options);
				d.Add(f.blockName(), t);
				foreach (IFieldNode j in f.getNodes().Values) {
					JToken val = j.getJsonModifiedValue();
					if (!j.isCalc() && val != null) {
						options.Add(j.name(), val);
					}
				}
			}
			return d;
		}

		public void SuspendWriteCalc() {
			_suspendWiteCalc++;
		}

		public void ResumeWriteCalc() {
			_suspendWiteCalc--;
		}

		public bool IsSuspendedWriteCalc() {
			return _suspendWiteCalc > 0;
		}

		public void SuspendValidateSetValues() {
			_suspendValidateSetValues++;
		}

		public void ResumeValidateSetValues() {
			_suspendValidateSetValues--;
		}

		public bool IsSuspendedValidateSetValues() {
			return _suspendValidateSetValues > 0;
		}

		public void addToValidateValueLater(string name) {
			if (!_toValidateValues.Contains(name)) {
				_toValidateValues.Add(name);
			}
		}
		
		/// <summary>
		/// Loads inside a LOAD transaction: clears all blocks and links, recreates top-level blocks
		/// with their stored numbers, maps "child|parent" keys onto the new parent names, collects
		/// field values, then sets them with validation after suspension ends and commits with
		/// force.
		/// </summary>
		public void fromCompactConfigJson(JObject jo) {
			beginTRansaction(TransactionOrigin.LOAD);
			_dontUseIn = true;
			int prev = Environment.TickCount;
			SuspendWriteCalc();
			SuspendValidateSetValues();
			List<KeyValuePair<string, object>> valuesToSet = new List<KeyValuePair<string, object>>();
			try {
				getBlocks().Clear();
				_inouts.invalidate(true);
				_dataIds.invalidate(true);
				cleanLinks();
				OnEvent(EV_STATE);
				OnEvent(EV_APP_STATE);
				Dictionary<string, string> renames = new Dictionary<string, string>();
				string templateId = jo.Value<string>("$tv");
				// Properties that are not objects, such as "$tv", are skipped.
				foreach (JProperty prop in jo.Properties()) {
					if (prop.Value is JObject) {
						int version = ((JObject)prop.Value).Value<int>("v");
						string blockId = prop.Name;
						string blockName = ((JObject)prop.Value).Value<string>("b");
						if (blockName != null) {
							int nums = ((JObject)prop.Value).Value<int>("n");
							JToken vis;
							bool? vis2 = null;
							if (((JObject)prop.Value).TryGetValue("i",out vis)) {
								vis2 = vis.Value<bool>();
							}

							IBlockInfo bName = null;
							foreach (IBlockInfo info in _helper.getBoardsInfoReader().getConfigTemplates(templateId)) {
								if (info != null && info.name() == blockName) {
									bName = info;
									break;
								}
							}
							if (bName != null) {
								string id;
								// Sub-block keys are resolved through names recorded for
								// already-created parents; a sub-block listed before its parent is
								// skipped.
								if (blockId.IndexOf("|")>=0) {
									//block container ?
									int p = blockId.IndexOf("|");
									string blockId2 = blockId.Substring(p + 1);
									string bName2;
									if (!renames.TryGetValue(blockId2, out bName2)) {
										continue;
									}
									id = blockId.Substring(0, p + 1) + bName2;
								} else {
									int tt0 = Environment.TickCount;
									// The new name can differ from the stored key, so container
									// parents are recorded in renames under their stored key.
									id = addBlock(bName, nums);
									Console.WriteLine("fromConfigFile add " + id + " : " + ((Environment.TickCount - tt0) / 1000.0d) + " s");
								}

								JObject vals = ((JObject)prop.Value).Value<JObject>("o");
								if (vals != null) {
									if (getBlocks().ContainsKey(id)) {
										BlockNode nb = getBlocks()[id];
										if (nb.getChildrenTemplateBlock() != null) {
											renames[blockId] = id;
										}
										if (vis2!=null) {
											nb.setBlockVisibility(vis2);
										}
										foreach (JProperty p in vals.Properties()) {
											if (p.Value != null) {
												valuesToSet.Add(new KeyValuePair<string, object>(id + "." + p.Name, p.Value.ToObject<object>()));
											}
										}
									}
								}
							}
						}

					}
				}
			} finally {
				ResumeValidateSetValues();
				ResumeWriteCalc();
			}
			// Values are set only after validation resumes, so each is checked against its
			// definition.
			foreach (var kv in valuesToSet) {
				setValue(kv.Key, kv.Value, true, false);
			}
			Console.WriteLine("fromCompact "+ ((Environment.TickCount - prev) / 1000.0d) + " s");
			commitTransaction(true);
		}

		public String configToJson() {
			JsonSerializerSettings j = new JsonSerializerSettings();
			// Auto type names let polymorphic members of the blocks come back as their concrete
			// types; configFromJson uses the same setting.
			j.TypeNameHandling = TypeNameHandling.Auto;
			return JsonConvert.SerializeObject(_values, j);
		}

		public void configFromJson(String value) {
			JsonSerializerSettings j = new JsonSerializerSettings();
			j.TypeNameHandling = TypeNameHandling.Auto;
			_values = JsonConvert.DeserializeObject<Dictionary<string, BlockNode>>(value, j);
		}

		/// <summary>
		/// Only top-level blocks are re-added, under the same names and numbers; their sub-blocks
		/// come from the templates. Values are then copied without validation.
		/// </summary>
		public IParamsHolder clone() {
			NewParamsHolder ret = new NewParamsHolder(_helper);
			ret.setAvailableTemplates(new List<IBlockInfo>(_availableTemplates));
			foreach (BlockNode b in _values.Values) {
				if (b.blockName().IndexOf("|") < 0) {
					ret.addBlockAdvanced(b.getTemplate(), b.blockName(), b.getBlockNumber(), false);
				}
			}
			foreach (KeyValuePair<string, object> v in getAllParameters(ParamReturnType.NO_OUT)) {
				ret.setValue(v.Key, v.Value, false, false);
			}
			return ret;
		}

		public Dictionary<string, object> getRealValues(Dictionary<String, Object> all) {
			Dictionary<string, object> ret = new Dictionary<string, object>();
			foreach (var v in all) {
				ret[v.Key] = getRealValue(v.Key, v.Value);
			}
			return ret;
		}

		/// <summary>
		/// Converts through the node's definition; unknown names or nodes without a definition
		/// return the value unchanged.
		/// </summary>
		public Object getRealValue(String name, Object value) {
			IFieldNode n = getOptionNode(name);
			if (n != null && n.getDefinition() != null) {
				return n.getDefinition().getRealValue(value);
			}
			return value;
		}

		/// <summary>
		/// A block's own context when the prefix names a block, otherwise the holder's default.
		/// </summary>
		public IContext getMathContext(string prefix) {
			if (_values.ContainsKey(prefix)) {
				return _values[prefix].getMathContext();
			}
			return getDefaultMathContext();
		}
	}

}
