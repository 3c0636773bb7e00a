/*
 * Records which parameter templates were used as a map from template key to display name, with the
 * reserved key "__" holding the templates variant. The map is built from an ITemplatedParams and
 * serialized through Newtonsoft.Json. getTemplates turns the keys back into IBlockInfo objects
 * through JsonConfigReader and falls back to the local blocks of the params attached with
 * setParams. canApplyTo and getTemplatesNames build on that result, and getTemplatesString joins
 * the stored names.
 */
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using BlockInfo = com.zalrenex.wijilib.config.BlockInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.zalrenex.welrilio.model
{
    public class TemplatedParamsInfos
	{
		/// <summary>
		/// Marked with JsonProperty so that Newtonsoft.Json serializes this protected field. Keys
		/// that start with "__" are treated as reserved and skipped when templates are resolved or
		/// names are listed.
		/// </summary>
		[JsonProperty]
		protected Dictionary<String, String> _templatesInfos = new Dictionary<String, String>();

		/// <summary>
		/// Used as the variant only when the map has no "__" entry, for example in data stored
		/// without one.
		/// </summary>
		public String _prefferedVariant = "old";

		public TemplatedParamsInfos()
		{
		}

		public TemplatedParamsInfos(ITemplatedParams param)
		{
			Dictionary<String, IBlockInfo> blocks = param.getUsedTemplates();

			_templatesInfos["__"] = param.getTemplatesVariant();
			foreach (KeyValuePair<String,IBlockInfo> kvp in blocks)
			{
				IContext context=new ParamsHolder.PrefixedMathContext(param.getParamsHolder(), kvp.Key);
				String name = BlockInfo.getUserText(kvp.Value, context, param.getParamsHolder(), "smallText");
				// A non-unique block with no user text falls back to its translated name. A unique
				// block can keep an empty name, and getTemplatesString leaves that entry out.
				if ((String.IsNullOrEmpty(name))&&!kvp.Value.isUniqueBlock())
					name = kvp.Value.getTranslatedName(null);
				_templatesInfos[kvp.Key] = name;
			}
			getTemplatesString();
		}

		public IBlockInfo[] getTemplates()
		{
			if (_templatesInfos == null)
			{
				return new IBlockInfo[0];
			}

				// The candidate variants include null. Example: the map holds "__" plus three
				// templates, so definedValues is 3. If only two resolve, each other candidate is
				// tried, the largest list is kept, and the loop stops once three are found.
				List<String> variants = new List<String>() { null,"old", "oldv4" };
				String otherVariant = _prefferedVariant;
				int definedValues = _templatesInfos.Count;
				// TryGetValue overwrites otherVariant even when it fails, so the else branch has
				// to restore the preferred variant.
				if (_templatesInfos.TryGetValue("__", out otherVariant))
					definedValues--;
				else
					otherVariant = _prefferedVariant;

				List<IBlockInfo> blocks = getTemplatesBase(otherVariant);

				//en cas de problème on prend le maximum.
				if ((definedValues != _templatesInfos.Count) && (blocks.Count < definedValues)) //on a des templates inconnus...
				{
					for (int i = 0; i < variants.Count; i++)
					{
						// The variant already tried above is skipped.
						if (variants[i] != otherVariant)
						{
							List<IBlockInfo> blocks2 = getTemplatesBase(variants[i]);
							if (blocks2.Count > blocks.Count)
							{
								blocks = blocks2;
							}
							if (blocks.Count == definedValues)
								break;
						}

					}
				}
				blocks.Sort(PHU.TemplateSorter);
				return blocks.ToArray();
		}

		protected List<IBlockInfo> getTemplatesBase(String variant)
		{
			List<IBlockInfo> ret = new List<IBlockInfo>();
			if (_templatesInfos == null)
			{
				return ret;
			}
			foreach (String key in _templatesInfos.Keys)
			{
				if (!key.StartsWith("__"))
				{
					// The shared configuration is checked first. Local blocks are checked only
					// when that lookup returns null.
					IBlockInfo block = JsonConfigReader.Instance.getConfigTemplate(key, variant);
					if (block != null)
						ret.Add(block);
					else //c'est peut-être un template local
					{
						if ((_params != null) && (_params.getParamsHolder() is NewParamsHolder))
						{
							BlockNode node;
							if (((NewParamsHolder)_params.getParamsHolder()).getBlocks().TryGetValue(key, out node))
							{
								if (node?.getTemplate() != null)
								{
									ret.Add(node.getTemplate());
								}
							}
						}
					}


				}
			}
			return ret;
		}

		public String[] getTemplatesNames()
		{
			List<string> names = new List<String>();
			foreach (IBlockInfo template in this.getTemplates())
			{
				names.Add(template.getTranslatedName(null));
			}
			return names.ToArray();
		}

		public bool canApplyTo(IJIDevice device)
		{
			if ((device == null) || (device.getCurrentParams() == null))
				return false;
			// The device type is compared only when the attached params are NewTemplatedParams.
			if ((_params is NewTemplatedParams) && (device.getDeviceType() != null))
			{
				if (!device.getDeviceType().Equals(((NewTemplatedParams)_params).getDevice().getDeviceType()))
					return false;
			}
			IContext context=device.getCurrentParams().getDefaultMathContext();
			IBlockInfo[] templates = this.getTemplates();

			// Any template that fails testForDevice rejects the device. With no templates the
			// method returns true.
			foreach (IBlockInfo template in templates)
			{
				if (!template.testForDevice(device.getDeviceState().getBoards(), context))
					return false;

			}
			return true;
		}

		public void setParams(ITemplatedParams templateParams)
		{
			this._params = templateParams;
		}

		public ITemplatedParams getParams()
		{
			return this._params;
		}

		public String getTemplatesString()
		{
			if (_templatesInfos == null)
				return "No action configured";
			String ret = "";
			foreach (var kvp in _templatesInfos)
			{
				// Reserved keys and empty names are skipped and the rest are joined with newlines,
				// so {"__":"old","a":"X","b":""} gives "X".
				if ((!kvp.Key.StartsWith("__"))&&!String.IsNullOrEmpty(kvp.Value))
				{
					if (ret.Length > 0)
					{
						ret += "\n" + kvp.Value;
					}
					else
					{
						ret += kvp.Value;
					}
				}
			}
			if (ret.Length == 0)
				return "No action configured";
			return ret;

		}

		/// <summary>
		/// This field has no JsonProperty, so it is not serialized and stays null after
		/// deserialization until setParams is called.
		/// </summary>
		ITemplatedParams _params;
	}
}
