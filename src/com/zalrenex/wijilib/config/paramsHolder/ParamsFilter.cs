using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;

namespace  com.zalrenex.wijilib.config.paramsHolder
{
	// Older copy of IParamsFilter (IParamsFilter.cs holds the full one): not built.
#if PARAMSFILTER_OLD_COPY
	public interface IParamsFilter
	{
		Boolean accept(IFieldNode node);
		Boolean accept(BlockNode node);
		Boolean accept(IFieldParamNode node);

		Boolean acceptParamValue(INodeBlock node, String name, Object value);
		String updateParamName(INodeBlock node, String name);

		Boolean addFamilies();
		Boolean addBlockTypes();

		Boolean createGroups(BlockNode node);
		String[] deletedGroups();
	}
#endif

	public abstract class ParamsFilter : IParamsFilter
	{
		protected Boolean _inTemplateEditMode;
		public virtual Boolean accept(IFieldNode node)
		{
			if(_inTemplateEditMode && node.getTag(UtilBlockHelper.UTIL_FAMILY) != null)
				return false;
			else
				return true;
		}
		public virtual Boolean accept(IFieldParamNode node)
		{
			return true;
		}
		public virtual Boolean accept(BlockNode node)
		{
			return true;
		}
		public virtual Boolean acceptParamValue(INodeBlock node, String name, Object value)
		{
			return true;
		}

		public virtual String updateParamName(INodeBlock node, String name)
		{
			return name;
		}

		/// <summary>
		/// Checks run from node acceptance to value acceptance, and a null renamed name drops the
		/// value too.
		/// </summary>
		public Boolean addParamValue(JObject obj, INodeBlock node, String name, Object value)
		{
			if (node is BlockNode && !accept((BlockNode) node))
				return false;
			if (node is IFieldNode && !accept((IFieldNode) node))
				return false;
			if (node is IFieldParamNode && !accept((IFieldParamNode) node))
				return false;
			if (!acceptParamValue(node, name, value))
				return false;

			name = updateParamName(node, name);
			if (name == null)
				return false;

			innerAddParamValue(obj, node, name, value);

			return true;
		}

		protected virtual bool innerAddParamValue(JObject obj, INodeBlock node, String name, Object value)
		{
			try
			{
				// Arrays become JArray; values JValue cannot hold are skipped without error and
				// still reported as added.
				if (value is JToken)
					obj[name] = (JToken)value;
				else if (value != null && value.GetType().IsArray)
					obj[name] = new JArray(value);
				else
					obj[name] = new JValue(value);
			}
			catch (Exception e)
			{
			}
			return true;
		}

		public virtual Boolean addFamilies()
		{
			return false;
		}
		public virtual Boolean addBlockTypes()
		{
			return false;
		}

		public virtual Boolean createGroups(BlockNode node)
		{
			return false;
		}

		public virtual String[] deletedGroups()
		{
			return null;
		}
	}

	public class UIchangeFilter : UIReplaceFilter
	{
		protected ITransaction _transaction;
		private Dictionary<String,Object> _extraInfos = new Dictionary<string, object>();
		public UIchangeFilter(ITransaction transaction, Boolean inTemplateEditMode)
			: base(inTemplateEditMode)
		{
			_transaction = transaction;
		}

		public override Boolean acceptParamValue(INodeBlock node, String name, Object value)
		{
			if (node is IFieldParamNode)
			{
				// Flagged action/state params are recorded as extras even when they are not part
				// of the change set below.
				if (true.Equals(value) || "1".Equals(value))
				{
					if (((IFieldParamNode) node).getParamType() == FViewExt.action
						|| node.name() == "tags.alwaysEnabled"
						|| node.name() == "tags.actionShowState")
					{
						_extraInfos[node.fullName()] = true;
					}
				}
			}
			// Only nodes changed in the current transaction are sent.
			if (node == null || !_transaction.changedValues().ContainsKey(node))
				return false;

			return base.acceptParamValue(node, name, value);
		}
		public override Boolean addFamilies()
		{
			return false;
		}
		public override Boolean addBlockTypes()
		{
			return false;
		}

		public override Boolean createGroups(BlockNode node)
		{
			return false;
		}

		public Dictionary<String, Object> getExtras()
		{
			return _extraInfos;
		}
	}
	public class UIChangingFilter : UIchangeFilter
	{
		String[] _changingNames;
		public UIChangingFilter(ITransaction transaction, String[] changing, Boolean inTemplateEditMode)
			: base(transaction, inTemplateEditMode)
		{
			_changingNames = changing;
		}

		public override Boolean acceptParamValue(INodeBlock node, String name, Object value)
		{
			// Names being edited are excluded so the update does not overwrite the input in
			// progress.
			if (node != null && Array.IndexOf(_changingNames, node.fullName()) >= 0)
				return false;
			// Only value, enum, visibility, enabled state and description go out with change
			// updates.
			return (name == "value" || name == "enum" || name == "visible" || name == "enabled" || name == "description") && base.acceptParamValue(node, name, value);
		}

		/// <summary>
		/// Splits changing into block and param at the first '.', moves that param and every min,
		/// max, enum and uiWeight into a new result, and removes them from jo. Returns jo unchanged
		/// when it has no "blocks".
		/// </summary>
		public static JObject FilterResult(JObject jo, String changing)
		{
			String b = changing;
			String p = null;
			int in_block = changing.IndexOf('.');
			if (in_block >= 0)
			{
				b = changing.Substring(0, in_block);
				p = changing.Substring(in_block + 1);
			}
			JObject nRoot = new JObject();
			JObject nBlocks = new JObject();
			nRoot.Add("blocks", nBlocks);

			JObject blocks = (JObject)jo.GetValue("blocks");
			if (blocks == null)
				return jo;
			foreach (JProperty pp in blocks.Properties())
			{
				JObject block = pp.Value as JObject;
				if (block != null)
				{
					if (pp.Name == b && p != null && block.GetValue(p) != null)
					{
						if (nBlocks.Property(pp.Name) == null)
							nBlocks.Add(pp.Name, new JObject());
						((JObject)nBlocks.GetValue(pp.Name)).Add(p, block.GetValue(p));
						block.Remove(p);
					}
					foreach (JProperty par in block.Properties())
					{
						JObject param = par.Value as JObject;
						if (param != null)
						{
							JObject back = new JObject();
							removeProp(param, "min", back);
							removeProp(param, "max", back);
							removeProp(param, "enum", back);
							removeProp(param, "uiWeight", back);
							if (back.Count > 0)
							{
								if (nBlocks.Property(pp.Name) == null)
									nBlocks.Add(pp.Name, new JObject());
								((JObject)nBlocks.GetValue(pp.Name)).Add(par.Name, back);
							}
						}
					}
				}
			}
			return nRoot;
		}

		public static Boolean removeProp(JObject jo, String name, JObject diff)
		{
			if (jo.Property(name) != null)
			{
				diff.Add(name, jo.GetValue(name));
				return jo.Remove(name);
			}
			return false;
		}
	}

	public class UIAddBlockFilter : UIReplaceFilter
	{
		private UIchangeFilter _cf;
		private List<String> _newBlocskName;
		private List<String> _deletesBlocksName;
		public UIAddBlockFilter(ITransaction transaction, Boolean inTemplateEditMode)
			: base(inTemplateEditMode)
		{
			// Updated BlockInfoNode values mark added blocks; deleted BlockNode values mark
			// removed blocks.
			foreach (INodeChange change in transaction.changedValues().Values)
			{
				if (change.getChangeType() == NodeChangeType.CHANGE && change.getNewValue() is BlockInfoNode)
				{
					if (_newBlocskName == null)
						_newBlocskName = new List<string>();
					_newBlocskName.Add(((BlockInfoNode) change.getNewValue()).getBlock().blockName());
				}
				else if (change.getChangeType() == NodeChangeType.DELETE && change.getOldValue() is BlockNode)
				{
					if (_deletesBlocksName == null)
						_deletesBlocksName = new List<string>();
					_deletesBlocksName.Add(((BlockNode) change.getOldValue()).blockName());
				}
			}
			_cf = new UIchangeFilter(transaction, inTemplateEditMode);
		}

		public override Boolean acceptParamValue(INodeBlock node, String name, Object value)
		{
			// Nodes of new blocks are sent in full; others only when changed in the transaction.
			if (node != null && _newBlocskName != null && _newBlocskName.Contains(node.getBlock().blockName()))
				return base.acceptParamValue(node, name, value);
			return _cf.acceptParamValue(node, name, value);
		}

		public override Boolean createGroups(BlockNode node)
		{
			if (node != null && _newBlocskName != null && _newBlocskName.Contains(node.blockName()))
				return true;
			return false;
		}

		public override String[] deletedGroups()
		{
			if(_deletesBlocksName != null)
				return _deletesBlocksName.ToArray();
			return null;
		}
	}

	public class UIReplaceFilter : ParamsFilter
	{
		protected UIReplaceFilter(Boolean inTemplateEditMode)
		{
			_inTemplateEditMode = inTemplateEditMode;
		}

		/// <summary>
		/// Shared instances hold no state beyond the template edit mode flag.
		/// </summary>
		private static UIReplaceFilter _instance = new UIReplaceFilter(false);
		public static UIReplaceFilter Instance
		{
			get
			{
				return _instance;
			}
		}
		private static UIReplaceFilter _instanceTemplateEditMode = new UIReplaceFilter(true);
		public static UIReplaceFilter InstanceTemplateEditMode
		{
			get
			{
				return _instanceTemplateEditMode;
			}
		}

		public static UIReplaceFilter GetInstance(Boolean inEditTemplateMode)
		{
			if(inEditTemplateMode)
				return InstanceTemplateEditMode;
			return Instance;
		}

		public override Boolean accept(IFieldNode node)
		{
			if (node is BlockInfoNode)
				return true;
			if(_inTemplateEditMode && node.getTag(UtilBlockHelper.UTIL_FAMILY) != null)
				return false;
			if (node is BaseInOutNode)
				return true;
			if (node.getDefinition() != null && node.getDefinition().getIsNeverVisible())
				return false; 

			return true;
		}


		public Boolean boolValue(Object value)
		{
			if (value is Boolean && ! (Boolean) value)
				return false;
			if(value is double)
			{
				if((double)value == 0 || Double.IsNaN((double)value))
					return false;
			}
			if(value is String && ((String)value).Length == 0)
				return false;
			return true;
		}

		public override Boolean acceptParamValue(INodeBlock node, String name, Object value)
		{
			// value, default and from are always sent, even when null.
			if (name == "value" || name == "default" || name == "from")
				return true;
			if (value == null)
				return false;
			if (value is Double && Double.IsNaN((Double)value))
				return false;
			if (node is FieldNode)
			{
				FieldNode fn = (FieldNode) node;
				// Visible is the default, so only a false visible is sent; likewise action only
				// when true.
				if (name == "visible" && boolValue(value))
					return false;
				if (name == "action" && !boolValue(value))
					return false;
			}
			else
			{
			}
			return true;
		}

		public override Boolean accept(IFieldParamNode node)
		{
			if (node.getParamType() == null)
			{
				if (node.name() == "tags.save")
					return false;
				if (node.name() == "tags.data")
					return false;
				if (node.name() == "tags.nocontrol")
					return false;
				if (node.name() == "tags.command")
					return false;
				if (node.name() == "tags.null")
					return false;
				if (node.name() == "tags.util")
					return false;
			}
			return true;
		}

		public override String updateParamName(INodeBlock node, String name)
		{
			// Capitalizes the letter after "forced", e.g. "forcedvalue" becomes "forcedValue"; the
			// name must be longer than six characters.
			if (name.StartsWith("forced"))
				return name.Substring(0, 6) + Char.ToUpperInvariant(name[6]) + name.Substring(7);
			if (name.Equals("ingroup") && node is FieldParamNodeBase && ((FieldParamNodeBase) node).getField() is BlockInfoNode)
				return "inGroup";
			if (name.Equals("uiweight") && node is FieldParamNodeBase && ((FieldParamNodeBase) node).getField() is BlockInfoNode)
				return "uiWeight";
			return name;
		}

		public override Boolean addFamilies()
		{
			return true;
		}
		public override Boolean addBlockTypes()
		{
			return true;
		}

		public override Boolean createGroups(BlockNode node)
		{
			return true;
		}

		public static JObject updateBlocksAndFamilies(JObject jo)
		{
			JToken refactor = null;
			jo.TryGetValue("blockTypes", out refactor);
			if (refactor is JObject)
				JsonUtilities.removeNullProperties((JObject) refactor);

			jo.TryGetValue("families", out refactor);
			if (refactor is JObject)
				JsonUtilities.removeNullProperties((JObject) refactor);
			return jo;
		}
	}
}
