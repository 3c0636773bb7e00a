/*
 * Base class for format-specific template helpers. It wraps a TemplateFile, forwards its basic
 * queries, evaluates conditions against a value dictionary, and keeps renumbering tables for
 * numbered names. getTemplateFileHelper picks the concrete subclass from the type of the parsed
 * file. A renumbering table maps a lower-cased name prefix to a dictionary from a name's original
 * trailing number to its new number, and a negative new number marks an invalidated entry. The
 * methods that take a name split it with getNumberedName and leave names without a trailing number
 * untouched, and when _useRenumber is false each renumbering method returns at once.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using Newtonsoft.Json.Linq;
using com.zalrenex.parser;
using com.zalrenex;

namespace com.zalrenex.wijilib.config
{
	public abstract class TemplateFileHelper
	{
		/// <summary>
		/// The template whose getters this class forwards to.
		/// </summary>
		protected TemplateFile _templateFile;
		protected bool _hasFormatting;
		/// <summary>
		/// When false, every renumbering method below returns its input unchanged, or -1, false or
		/// nothing.
		/// </summary>
		protected bool _useRenumber = true;
		// Key prefix of the values of each repetition of a block.
		public const string sPrefixedKey = "__rep";
		// A name still ending with it has not been given its number.
		protected const string RENUMBER_SYMBOL = "#";

		protected string getRenumberSymbol()
		{
			return RENUMBER_SYMBOL;
		}
		public static TraceSource LOG = new TraceSource("ConfigFile");
	    /// <summary>
	    /// Each subclass implements parsing, matching, removal and content generation for its own
	    /// file format.
	    /// </summary>
	    public abstract bool Parse();
	    public abstract void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, List<object> lo, IContext context);
	    public abstract List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context);
	    public abstract void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew);
		public abstract byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context, System.Text.Encoding enc);

		public IBlockInfo getTemplate()
		{
			return _templateFile.getTemplate();
		}

		public bool getIsPart()
		{
			return _templateFile.getIsPart();
		}

		public bool getIsMulti()
		{
			return _templateFile.getIsMulti();
		}

		public IFileInfos getExtraInfos()
		{
			return _templateFile.getExtraInfos();
		}

		public string getPath()
		{
			return _templateFile.getPath();
		}

		/// <summary>
		/// Evaluates a condition in order: first as a math expression, then as a dictionary key,
		/// then as a literal, and finally as a context value. Anything unresolved counts as false.
		/// </summary>
		public static bool getBoolValue(ISimpleDic dic, string existsKeyName, IContext context)
		{
			IWithMathParser withParser = context as IWithMathParser;

			// The expression path is taken only when the context can supply a math parser and the
			// text holds one of the two marker substrings.
			if (withParser != null && (existsKeyName.Contains("<math-marker-1>") || existsKeyName.Contains("<math-marker-2>")))
			{
				try
				{
					// The search starts after the leading '=', so pos marks the end of the target.
					int pos = existsKeyName.StartsWith("=") ? existsKeyName.IndexOf('=', 1) : -1;
					string targetName = null;
					if (pos > 0)
					{
						// For "=x=expr", pos is 2, so the target is "x" and the text to parse
						// becomes "expr".
						targetName = existsKeyName.Substring(1, pos - 1);
						existsKeyName = existsKeyName.Substring(pos + 1);
					}
					MathElement mathElem = withParser.getMathParser().parseInfix(existsKeyName, 0);
					if (mathElem != null)
					{
						if (targetName != null)
						{
							// The assignment form stores the string result in the dictionary and
							// reports true whatever that value is.
							dic[targetName] = mathElem.getStringValue(context);
							return true;
						}
						else
						{
							return mathElem.getBoolValue(context);
						}
					}
				}
				catch (Exception exc)
				{
					// If parsing throws after the split above, the lookups below use only the
					// expression part.
					Trace.TraceInformation("fail to match condition '"+existsKeyName+"', error:"+exc);
					// nop
				}
			}

			object value = dic.get(existsKeyName);
	        if (value != null)
			{
	            if (value is bool)
				{
					return (bool)value;
				}
				else if(value is int)
				{
					// Ints and doubles are true when non-zero, and NaN counts as false. Strings
					// are true when non-empty, and any other value type falls through to the
					// checks below.
					return ((int)value != 0);
				}
				else if (value is double)
				{
					return ((double)value != 0 && !Double.IsNaN((double)value));
				}
				else if(value is string)
				{
					return ((string)value).Length > 0;
				}
			}
			if (existsKeyName == "true" || existsKeyName == "yes") {
				return true;
			}
            if (existsKeyName.StartsWith("%"))
			{
                // Names starting with '%' are resolved through the context, which must not be null
                // here.
                ValueElement val = context.getValue(existsKeyName);
                if (val != null)
                {
                    return val.getBoolValue(context);
                }
			}

			return false;
		}

		/// <summary>
		/// The tests run in this order and the first match wins. A struct helper is also chosen for
		/// any file whose path ends with the struct extension, and anything else gets the
		/// unknown-format helper.
		/// </summary>
		public static TemplateFileHelper getTemplateFileHelper(TemplateFile templateFile, ConfigFile innerFile)
		{
	        if (innerFile is ConfigIniFile)
			{
				return new TemplateFileIniHelper(templateFile, (ConfigIniFile) innerFile);
			}

			if (innerFile is ConfigShellFile)
			{
				return new TemplateFileShellHelper(templateFile, (ConfigShellFile) innerFile);
			}

			if (innerFile is ConfigTextFile)
			{
				return new TemplateFileTextHelper(templateFile, (ConfigTextFile) innerFile);
			}

			if ((innerFile is ConfigStructFile) || (innerFile.getPath().EndsWith(ConfigStructFile.EXTENSION)))
			{
				return new TemplateFileStructHelper(templateFile, innerFile);
			}

			return new TemplateFileUnknowHelper(templateFile, innerFile);
		}

		/**
		 * Dissocie le numero a la fin d'un nom
         * @param name
         * @return
         */
		public Doublet<string, int> getNumberedName(string name)
		{
			if(!_useRenumber) return null;
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool hasDigit = char.IsDigit(name[name.Length - 1]);
			if (!hasDigit)
			{
				return null;
			}

			int value = 0;
			int i = 0;
			for (int k = name.Length - 1; k >= 0; k--)
			{
				if (char.IsDigit(name[k]))
				{
					value += (int) ((name[k] - '0') * System.Math.Pow(10, i++));
				}
				else if (i > 0)
				{
					return new Doublet<string, int>(name.Substring(0, k + 1), value);
				}
				else
				{
					return null;
				}
			}

			return null;
		}

		public string getNumberedName(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
	    {
            return getNumberedName(name, regroupNumberedNamesDic, false);
	    }
        /**
         * Renvoi le nom en remplacant le numero selon le dic
         * @param name
         * @param regroupNumberedNamesDic
         * @return
         */
		public string getNumberedName(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, bool addNonExistant)
		{
            if(!_useRenumber) return name;
            Doublet<string, int> source = getNumberedName(name);

			if (source != null)
            {
                Dictionary<int, int> destinationDic;

                if (regroupNumberedNamesDic.TryGetValue(source.Key.ToLower(), out destinationDic))
                {
                    int val = -1;
                    if (destinationDic.TryGetValue(source.Value, out val))
                    {
                        return source.Key+""+ val;
                    }
                    else
                    {
                        int val2 = source.Value;
                        int max = -1;

                        foreach (KeyValuePair<int, int> kv in destinationDic )
                        {
                            if (kv.Value > max && kv.Key < val2)
                            {
                                max = kv.Value;
                            }
                        }
                        val2 = max + 1;
                        if (addNonExistant)
                        {
                            destinationDic[source.Value] = val2;
                        }
                        return source.Key + val2;
                    }
                }
            }

			return name;
		}

        /**
         * Update the name and dictionary (old name is removed, and new as 0 assigned if non existent)
         * @param oldName The old name
         * @param regroupNumberedNamesDic The dic with old and news
         * @param newName The new named
         */
		public void updateNumberedNameDic(string oldName, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, string newName)
		{
            if(!_useRenumber)
            {
                return;
            }
            Doublet<string, int> newDb = getNumberedName(newName);
			if (newDb != null && oldName.StartsWith(newDb.Key, StringComparison.InvariantCultureIgnoreCase))
			{
				updateNumberedNameDic(oldName, regroupNumberedNamesDic, newDb.Value);
			}
		}

		/// <summary>
		/// update the dictionary (old name is removed, and new as 0 assigned if non existent)
		/// </summary>
		/// <param name="name">The name</param>
		/// <param name="regroupNumberedNamesDic">The dic mapping</param>
		/// <param name="value">The new named</param>
		public void updateNumberedNameDic(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, int value)
		{
			if (!_useRenumber)
			{
				return;
			}
			Doublet<string, int> db = getNumberedName(name);
			
			if (db != null)
			{
				Dictionary<int, int> numberedNameDic;
				
				if (regroupNumberedNamesDic.TryGetValue(db.Key.ToLower(), out numberedNameDic) == false)
				{
					regroupNumberedNamesDic[db.Key.ToLower()] = numberedNameDic = new Dictionary<int, int>();
				}
				if (value > 0 && !numberedNameDic.ContainsKey(db.Value))
				{
					int max = -1;
					foreach (int i in numberedNameDic.Values)
					{
						if (i > max)
						{
							max = i;
						}
					}
					max++;
					while (value > 0)
					{
						// Example: with {0→0} and value 2, key 1 is absent, so value drops to 1.
						// Key 0 holds 0, so the loop stops there.
						if (numberedNameDic.ContainsKey(value - 1) && numberedNameDic[value - 1]>=0)
						{
							break;
						}
						value --;
					}
					// In that example key 1 is not mapped, so number 1 maps to max, which is 1.
					if (!numberedNameDic.ContainsKey(value) || numberedNameDic[value]<0)
					{
						numberedNameDic[db.Value] = max;
						return;
					}
					if (numberedNameDic.Count > 0)
					{
						if (value >= max)
						{
							numberedNameDic[db.Value] = value;
						}
					}
					return;
				} else if (value < 0)
				{
					if (numberedNameDic.ContainsKey(db.Value))
					{
						return;
					}
				}
				numberedNameDic[db.Value] = value;
			}

			// else nothing
		}

		/// <summary>
		/// Clean the undefined
		/// </summary>
		/// <param name="nameBegin">Prefix value</param>
		/// <param name="regroupNumberedNamesDic">The dictionary</param>
		public void cleanNumberedNameDic(string nameBegin, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, bool force)
		{
			if (!_useRenumber)
			{
				return;
			}
			List<string> toRemove = new List<string>();
			foreach (KeyValuePair<string, Dictionary<int, int>> kv in regroupNumberedNamesDic)
			{
				if (!kv.Key.StartsWith(nameBegin))
				{
					continue;
				}
				toRemove.Add(kv.Key);
			}
			foreach (string k in toRemove)
			{
				regroupNumberedNamesDic.Remove(k);
			}
		}

		/// <summary>
		/// An existing mapping is changed only when force or onlyInvalidate is set, or when it is
		/// already negative. Invalidation writes -1, and otherwise the entry is removed.
		/// </summary>
		public void removeNumberedNameDic(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, bool force, bool onlyInvalidate)
		{
            if(!_useRenumber)
			{
				return;
			}
			Doublet<string, int> db = getNumberedName(name);
			if (db != null)
			{
				Dictionary<int, int> numberedNameDic;
				if (!regroupNumberedNamesDic.TryGetValue(db.Key.ToLower(), out numberedNameDic))
				{
					return;
				}
				int val;
				if (numberedNameDic.TryGetValue(db.Value, out val))
				{
					if (force || onlyInvalidate || val < 0)
					{
						if (onlyInvalidate)
						{
							numberedNameDic[db.Value] = -1;
						}
						else
						{
							numberedNameDic.Remove(db.Value);
						}
					}
				}
                else if(onlyInvalidate && force)
                {
                    // With both flags, an unmapped number is recorded as invalidated so later
                    // lookups see -1.
                    numberedNameDic[db.Value] = -1;
                }
			}
		}

		public void invalidateNumberedNameDic(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, bool force)
		{
		    removeNumberedNameDic(name, regroupNumberedNamesDic, force, true);
		}

	    public void invalidateNumberedNameDic(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
	    {
            removeNumberedNameDic(name, regroupNumberedNamesDic, false , true);
	    }

	    public void removeNumberedNameDic(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
	    {
            removeNumberedNameDic(name, regroupNumberedNamesDic, false, false);
	    }

	    public void updateNumberedNameToNext(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
	    {
            if(!_useRenumber)
            {
                return;
            }
            Doublet<string, int> db = getNumberedName(name);
			if (db != null)
			{
				// Renumbers the name to one past the highest new number in its group, or to 0 when
				// the group is missing or empty.
				int max = getNumberedNameMax(name, regroupNumberedNamesDic);
				updateNumberedNameDic(name, regroupNumberedNamesDic, max + 1);
			}
            // else nothing
        }

		public int getNumberedNameMax(string name, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
		{
            if(!_useRenumber)
            {
                return -1;
            }
            Doublet<string, int> db = getNumberedName(name);

			if (db != null)
			{
				Dictionary<int, int> destinationDic;

				if (regroupNumberedNamesDic.TryGetValue(db.Key.ToLower(), out destinationDic) == false)
				{
					return -1;
				}
				int max = -1;
				foreach (KeyValuePair<int, int> kv in destinationDic)
				{
					if (kv.Value > max)
					{
						max = kv.Value;
					}
				}
				return max;
			}
			return -1;
		}

		/// <summary>
		/// The forward search looks up by original number. The inverse search returns the first
		/// original number, in dictionary enumeration order, whose new number equals search.
		/// </summary>
		public bool SearchNumberDictionary(Dictionary<int, int> numberedNameDic, int search, out int value, bool inverse)
		{
            value = -1;
            if(!_useRenumber)
            {
                return false;
            }
			if (!inverse)
			{
				return numberedNameDic.TryGetValue(search, out value);
			}

			foreach (KeyValuePair<int, int> kv in numberedNameDic)
			{
				if (kv.Value == search)
				{
					value = kv.Key;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rewrites each space-separated word that is a numbered name with a mapping, keeping one
		/// leading '$' or ',' and one trailing ','. For example, "$item2," with the group item
		/// {2→0} becomes "$item0,". Returns null as soon as a word maps to an invalidated
		/// (negative) number.
		/// </summary>
		public string updateValueWithNumberedDic(string value, string sectionName, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic, bool inverse)
		{
            if(!_useRenumber)
            {
                return value;
            }
            bool found = false;

			string[] tab = value.Split(' ');
			for (int i = 0; i < tab.Length; i++)
			{
				string entry = tab[i];
				if (entry.Length > 0)
				{
					string mark = string.Empty;
					string endMark = entry;
					string markEnd = string.Empty;

					int pos = 0;
                    if (entry[pos] == '$' || entry[pos] == ',')
					{
						// A lone "$" or "," keeps pos at 0 and then fails the letter test, so it
						// is left as is.
						if (entry.Length > 1)
						{
							mark = entry[pos] + "";
							pos++;
						}
					}
					if (Char.IsLetter(entry[pos]))
					{
                        if (entry[entry.Length-1]== ',')
                        {
                            markEnd = ",";
                        }

                        if(pos>0 || markEnd.Length>0)
						{
                            // The name is cut out only when a mark was removed. Otherwise endMark
                            // is already the whole word.
                            endMark = entry.Substring(pos, entry.Length - pos - markEnd.Length);
						}
						Doublet<string, int> source = getNumberedName(endMark);

						if (source != null)
						{
							Dictionary<int, int> numberedNameDic;
							int dest = -1;
							// Like the other lookups, the prefix is lower-cased here.
							if (regroupNumberedNamesDic.TryGetValue(source.Key.ToLower(), out numberedNameDic) && 
                                SearchNumberDictionary(numberedNameDic, source.Value, out dest, inverse))
							{
								found = true;
								if (dest < 0)
								{
									return null;
								}
								tab[i] = mark + source.Key + dest + markEnd;
							}
						}
					}
				}
			}
			if (found)
			{
				// Changed words are rejoined with the spaces they were split on.
				return string.Join(" ", tab);
			}
			return value;
		}
	}
}
