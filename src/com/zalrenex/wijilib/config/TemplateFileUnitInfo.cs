/*
 * Holds one template unit's settings: its main and extra formatters, a condition, and its
 * membership in a repeated block. setBlockCond or updateBlock decide the block membership.
 * createEnumerator starts iteration only at the block's first unit and only when its field values
 * are non-empty. During iteration, updateBlockDic publishes the current row into the value
 * dictionary under "=" (main) or "==" (secondary), and removeBlockDic deletes those keys again.
 */
using System.Diagnostics;
using System.Linq;
using com.zalrenex.parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config
{
	public class TemplateFileUnitInfo
	{

		public AdvancedFormatter _formatter;
		public AdvancedFormatter _extraFormatter;
		public string _condition;
		public MathElement _mathCondition;
		public TemplateFileUnitInfo _blockFirst;
		public int _blockNum = -1;
		public string _blockField;
		public string _blockField2;
		public TemplateFile _origin;
		
		public TemplateFileUnitInfo()
		{
		}

	    public TemplateFileUnitInfo(TemplateFile origin)
	    {
	        _origin = origin;
	    }

		/// <summary>
		/// Text starting with "==" defines a block and returns true. Anything else is stored as the
		/// condition, with blank text giving null, and returns false.
		/// </summary>
		public bool setBlockCond(string cond, int currentBlockNum)
		{
		    if (cond.StartsWith("=="))
		    {
		        int l = cond.Length;

		        switch (l)
		        {
		            default:
		                TemplateFileUnitInfo tfui = this;
		                string oldfield = cond.Substring(2).Trim();

		                tfui._blockField = oldfield;
		                _blockField2 = null;
		                // "==a,b" sets the fields to "a" and "b". The text is not split when it
		                // contains '$' or '(', or when the comma is its first character.
		                if (_blockField.IndexOf(',') > 0 && _blockField.IndexOf('$') < 0 && _blockField.IndexOf('(') < 0)
		                {
		                    _blockField2 = _blockField.Substring(_blockField.IndexOf(',') + 1);
		                    _blockField = _blockField.Substring(0, _blockField.IndexOf(','));
		                }
		                if (_blockField.Length == 0)
		                {
		                    _blockField = null;
		                }
		                break;
		            case 2:
		                // A bare "==" leaves _blockField as it was, so an earlier field still
		                // decides the block below.
		                break;
		        }
		        if (_blockField != null)
		        {
		            _blockNum = currentBlockNum;
		            _blockFirst = this;
		        }
		        else
		        {
		            // -2 marks a block definition without a field, which isBlockStart and
		            // updateBlock treat as no block.
		            _blockNum = -2;
		            _blockFirst = null;
		        }
		        return true;
		    }
		    _condition = cond;
		    if (string.IsNullOrEmpty(_condition) || _condition.Trim().Length==0)
		    {
		        _condition = null;
		    }
		    return false;
		}

		/// <summary>
		/// True for a unit in a block that is either marked as its own first unit or has no first
		/// unit recorded.
		/// </summary>
		public bool isBlockStart()
		{
			if (_blockNum >= 0)
			{
				if (_blockFirst != null)
				{
					return _blockFirst == this;
				}
	            return true;
			}
			return false;
		}

	    /// <summary>
	    /// Joins blockInfo's block, copying its condition too when copyCond is set. Returns true
	    /// only when the copied block number is valid.
	    /// </summary>
	    public bool updateBlock(TemplateFileUnitInfo blockInfo, bool copyCond)
	    {
            if(blockInfo!=null)
            {
                if (copyCond)
                {
                    _condition = blockInfo._condition;
                    _mathCondition = blockInfo._mathCondition;
                }
                _blockNum = blockInfo._blockNum;
                if (_blockNum >= 0)
                {
                    _blockFirst = blockInfo;
                    _blockField = blockInfo._blockField;
                    _blockField2 = blockInfo._blockField2;
                }
            }

	        return blockInfo != null && _blockNum >= 0;
	    }

        /// <summary>
        /// An empty value leaves both formatters untouched and returns false.
        /// </summary>
        public bool setFormat(string value, bool extra)
		{
            AdvancedFormatter format = null;
			if (!string.IsNullOrEmpty(value))
			{
                int type = AdvancedFormatter.TYPE_NORMAL;
                // Paths under any of these three directories get the special formatter type, which
                // takes precedence over the JSON check.
                if (_origin!=null && (_origin.getPath().Contains("\\specialtransitions\\") || _origin.getPath().Contains("\\wijikeys\\") || _origin.getPath().Contains("\\wijiketicker\\")))
			    {
                    type = AdvancedFormatter.TYPE_SPECIAL;
			    }
                else if (isJsonValid(value))
                {
                    type = AdvancedFormatter.TYPE_JSON;
                }
				format = AdvancedFormatter.getFormatter(value, type);
				if (extra)
				{
					_extraFormatter = format;
				}
				else
				{
					_formatter = format;
				}
			}
            return format != null;
		}

	    /// <summary>
	    /// Only text wrapped in braces or brackets is parsed, and a JsonReaderException means
	    /// false.
	    /// </summary>
	    bool isJsonValid(string jsonString)
	    {
	        try
	        {
	            if (jsonString.StartsWith("{") && jsonString.EndsWith("}"))
	            {
	                JToken.Parse(jsonString);
	            }
	            else if (jsonString.StartsWith("[") && jsonString.EndsWith("]"))
	            {
	                JArray.Parse(jsonString);
	            }
	            else
	            {
	                return false;
	            }
	        }
	        catch (JsonReaderException)
	        {
	            return false;
	        }
	        return true;
	    }

	    /// <summary>
	    /// A missing first field gives an empty array, so nothing is iterated. A missing second
	    /// field gives a single empty string, so the pairing in createEnumerator still runs. A
	    /// second field with no values gives an empty array and stops iteration.
	    /// </summary>
	    public string[][] getBlockFieldValues(ISimpleDic dic, IContext context)
		{
            string[][] ret = new string[2][];
            ret[0] = nullIsEmpty(getBlockFieldValues(_blockField, dic, context));
            ret[1] = getBlockFieldValues(_blockField2, dic, context);
            if (_blockField2 == null)
            {
                ret[1] = nullIsWhite(ret[1]);
            }
            else
            {
                ret[1] = nullIsEmpty(ret[1]);
            }
			return ret;
		}

	    protected string[] nullIsWhite(string[] val)
	    {
	        if (val != null)
	        {
	            return val;
	        }
            return new string[1] { "" };
	    }

	    protected string[] nullIsEmpty(string[] val)
	    {
            if (val != null)
            {
                return val;
            }
            return new string[0];
        }

		/// <summary>
		/// Fields containing '$' or '(' are evaluated as expressions when the context has a parser.
		/// On failure or a null result, the field is used as a plain key. Strings split into lines
		/// with empty lines dropped, and string[] values are returned as they are.
		/// </summary>
		public string[] getBlockFieldValues(string blockField, ISimpleDic dic, IContext context)
		{
		    object value = null;
            if (!string.IsNullOrEmpty(blockField))
			{
				if (blockField.IndexOf('$') >= 0 || blockField.IndexOf('(') >= 0)
				{
					if (context is IWithMathParser)
					{
						try
						{
							MathElement mathElement = ((IWithMathParser)context).getMathParser().parseInfix(blockField, 0);

							if (mathElement != null)
							{
								value = mathElement.getStringValue(new DictionaryContext(dic, context));
							}
						}
	                    catch (System.Exception exc)
						{
	                        Trace.TraceInformation("fail to get value pour '" + blockField + "', error:" + exc);
	                        // nop
						}
					}
				}

				if (value == null)
				{
					value = dic[blockField];
                }

				if (value is string)
				{
					return ((string)value).Split(new char[]{'\r', '\n'}, System.StringSplitOptions.RemoveEmptyEntries);
				}
                if (value is string[])
                {
                    return (string[])value;
                }

			}
            return null;
		}

		/// <summary>
		/// For values ["a\tb","c"] at index 0 in main mode, this sets "=" to "a\tb", "=.i" to 0,
		/// "=.first" to true, "=.length" to 2, "=.lentab" to 2, "=.tab0" to "a" and "=.tab1" to
		/// "b".
		/// </summary>
		public void updateBlockDic(bool main, string[] values, ISimpleDic dic, int index)
		{
			string prefix = main ? "=" : "==";

			dic[prefix] = values[index];
			dic[prefix + ".i"] = index;
			dic[prefix + ".first"] = (index == 0);
			dic[prefix + ".length"] = values.Length;

		    string[] fields = values[index].Split('\t');
            dic[prefix + ".lentab"] = fields.Length;

			for (int i = 0; i < fields.Length; i++)
			{
				dic[prefix + ".tab" + i] = fields[i];
			}
		}

		public void removeBlockDic(bool main, ISimpleDic dic)
		{
			string prefix = main ? "=" : "==";

			dic.del(prefix);
			dic.del(prefix + ".i");
			dic.del(prefix + ".first");
			dic.del(prefix + ".length");
			dic.del(prefix + ".lentab");

			// Deletes ".tab" keys from 0 upward until one is missing, matching the contiguous keys
			// written by updateBlockDic.
			for (int i = 0;; i++)
			{
				if (dic.has(prefix + ".tab" + i))
				{
					dic.del(prefix + ".tab" + i);
				}
				else
				{
					break;
				}
			}
		}

        public bool isConditionOk(ISimpleDic dic, IContext context)
        {
            if (!string.IsNullOrEmpty(_condition))
            {
                // A dictionary that is itself a context replaces the given context for evaluation.
                if (dic is IContext)
                {
                    context = (IContext)dic;
                }

                return TemplateFileHelper.getBoolValue(dic, _condition, context);
            }
            return true;
        }

        public bool isActive()
        {
            if (_formatter != null || _extraFormatter != null || _condition != null || _blockField != null)
            {
                return true;
            }
            return false;
        }

        public TemplateFileUnitInfoEnumerator createEnumerator(ISimpleDic dic, IContext context)
        {
            if (_blockField != null)
            {
                TemplateFileUnitInfo blockFirst = _blockFirst;

                // Only the first unit of a block creates an enumerator, so the others return null.
                if (blockFirst == this)
                {
                    TemplateFileUnitInfoEnumerator tfuie = new TemplateFileUnitInfoEnumerator(this, dic, context);

                    if (tfuie._values != null && tfuie._values.Length == 2 && tfuie._values[0].Length > 0 && tfuie._values[1].Length > 0)
                    {
                        return tfuie;
                    }

                }
            }

            return null;
        }
    }
}
