using System;
using System.Collections.Generic;
using System.IO;
using com.zalrenex.parser;
using Newtonsoft.Json;

namespace com.zalrenex.wijilib.config
{
    public class ParamsHolder : IParamsHolder
    {
        /// <summary>
        /// Root of the value tree. Keys may contain dots, because only '[' opens a new level:
        /// "group.items[2].size" is stored under the key "group.items" as a list whose element 2
        /// holds the key "size". configFromJson replaces this whole dictionary.
        /// </summary>
        public Dictionary<String, Object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Block templates keyed by path; getTemplateFromName and getAvailableTemplates match them
        /// by the start of that key.
        /// </summary>
        public Dictionary<String, IBlockInfo> _templates = new Dictionary<String, IBlockInfo>();
        /// <summary>
        /// Default evaluation context, with this holder as its parent; used for top-level names and
        /// for the canAdd and maximum checks.
        /// </summary>
        public ParamsMathContext _context;
        /// <summary>
        /// Field definitions keyed by path. addDefinition stores the key exactly as given, while
        /// lookups go through cleanDefinitionName first, so only keys already in cleaned form are
        /// found.
        /// </summary>
        public Dictionary<String, IFieldInfo> _defDic = new Dictionary<String, IFieldInfo>();
        /// <summary>
        /// Prefixed contexts built by getSubContext, one per distinct prefix such as "items[2].";
        /// getMathContext and the calculated-value branch of getFirst build new ones instead of
        /// using this cache.
        /// </summary>
        protected Dictionary<String, PrefixedMathContext> _pmcs = new Dictionary<String, PrefixedMathContext>();
        /// <summary>
        /// Only stored and returned here; getAvailableTemplates(String) searches _templates, not
        /// this list.
        /// </summary>
        public List<IBlockInfo> _availableTemplates = new List<IBlockInfo>();
        protected IBlockInfo _baseTemplate = null;
        protected IParamsHolderHelper _helper = null;

        public ParamsMathContext getDefaultMathContext()
        {
            return _context;
        }

        /// <summary>
        /// A null or empty prefix gives the shared default context; any other prefix gets a new
        /// PrefixedMathContext that is not added to _pmcs.
        /// </summary>
        public IContext getMathContext(string prefix)
        {
            if (prefix != null && prefix.Length > 0) return new PrefixedMathContext(this, prefix);
            return getDefaultMathContext();
        }

        public IParamsHolderHelper getHelper()
        {
            return _helper;
        }

        public ParamsHolder(IParamsHolderHelper helper)
        {
            _helper = helper;
            // The default context needs a reference back to this holder, which a field initializer
            // cannot use, so it is built here.
            _context = new OldMathContext(this);
        }

        public string cleanDefinitionName(String name)
        {
            return PHU.cleanDefinitionName(name);
        }

        public Dictionary<String, IBlockInfo> getTemplates()
        {
            return _templates;
        }

        public IBlockInfo getBaseTemplate()
        {
            return _baseTemplate;
        }

        public void setBaseTemplate(IBlockInfo ct)
        {
            _baseTemplate = ct;
        }

        /// <summary>
        /// Returns the definitions directly under a parent path, sorted with PHU.ControlSorter. A
        /// null or empty name matches every definition key without a '['. Otherwise the cleaned
        /// name gets "[]." appended when the given name ends with ']' (a list element) and "." when
        /// it does not, and a key qualifies when it starts with that prefix and has no '[' after
        /// it, which leaves out fields of nested lists but keeps deeper dotted keys.
        /// </summary>
        public List<KeyValuePair<String, IFieldInfo>> getParametersDescription(String name)
        {
            List<KeyValuePair<String, IFieldInfo>> result = new List<KeyValuePair<string, IFieldInfo>>();
            String lookingFor = name??String.Empty;
			if (!String.IsNullOrEmpty(name))
			{
				lookingFor = cleanDefinitionName(name);
			}
			if (lookingFor != String.Empty)
			{
				if (name[name.Length-1]==']')
				{
					lookingFor+= "[].";
				}
				else
				{
					lookingFor+= ".";
				}
			}
			
            foreach (KeyValuePair<String, IFieldInfo> pair in _defDic)
			{
                // The '[' search starts after the prefix, so brackets inside the prefix itself do
                // not exclude a key.
                if (pair.Key.StartsWith(lookingFor) && pair.Key.IndexOf('[', lookingFor.Length) < 0)
                {
                    result.Add(pair);
                }
            }
            result.Sort(PHU.ControlSorter);
            return result;
        }

        /// <summary>
        /// Wraps the definition with the context from getSubContext, so a definition reached
        /// through "items[2].size" evaluates against values under "items[2].", not against the top
        /// level.
        /// </summary>
        public IFieldInfoWithContext getDefinition(String name)
        {
            IFieldInfo result = getDefinitionOld(name);
            if (result == null) return null;
            return result.withContext(getSubContext(name, result));
        }

        public IFieldInfo getDefinitionOld(String name)
        {
            name = cleanDefinitionName(name);
            if (name == null) return null;

            IFieldInfo result = null;
            int lastIndexOfBrackets = name.LastIndexOf("[]");
            // LastIndexOf equal to IndexOf means the name holds at most one "[]" group, so an
            // exact lookup is enough.
            if (lastIndexOfBrackets < 0 || lastIndexOfBrackets == name.IndexOf("[]"))
            {
                // simple search
                if (_defDic.TryGetValue(name, out result)) return result;
            }
            else
            {
                // extended search
                int lastIndexOfDot = 0;
                // Several "[]" groups: shorter suffixes after each dot are tried, moving back
                // toward the start. The first suffix that matches a definition is returned.
                do
                {
                    // Example: for "a[].b[].c" the last "[]" is at 5 and the dot before it at 3,
                    // so "b[].c" is tried first; the next search from index 2 finds no dot, so the
                    // whole name is tried and the loop ends. The full name is therefore reached
                    // only last.
                    lastIndexOfDot = name.LastIndexOf('.', lastIndexOfBrackets);
                    if (lastIndexOfDot < 0) lastIndexOfDot = -1;
                    String sub = name.Substring(lastIndexOfDot + 1);
                    // The next search starts just before the dot used now, so each pass moves one
                    // dotted segment toward the start.
                    lastIndexOfBrackets = lastIndexOfDot - 1;
                    if (_defDic.TryGetValue(sub, out result))
                    {
                        return result;
                    }
                } while (lastIndexOfDot > 0);
            }
            return null;
        }

        /// <summary>
        /// Collects the definitions whose key starts with the cleaned name and has no '[' after it,
        /// so fields of nested lists are left out; with stopOnPoint, keys with a '.' after the
        /// prefix are dropped too, keeping one level. A null or empty name acts as an empty prefix
        /// and matches every key; null is returned only when cleanDefinitionName gives null.
        /// </summary>
        public Dictionary<String, IFieldInfo> getDefinitions(String name, bool stopOnPoint)
        {
            Dictionary<String, IFieldInfo> result = new Dictionary<String, IFieldInfo>();
			if (String.IsNullOrEmpty(name))
			{
				name = String.Empty;
			}
			else
			{
				name = cleanDefinitionName(name);
			}
            if (name == null) return null;
            foreach (KeyValuePair<String, IFieldInfo> pair in _defDic)
            {
                if (pair.Key.StartsWith(name))
                {
                    if ((!stopOnPoint || pair.Key.IndexOf('.', name.Length) < 0) && pair.Key.IndexOf('[', name.Length) < 0) result[pair.Key] = pair.Value;

                }
            }
            return result;
        }
		
		public Dictionary<String, Object> getAllParameters(ParamReturnType returnType)
		{
			return getAllParameters(returnType, false);
		}

        /// <summary>
        /// Flattens the whole tree from the root with an empty prefix and no template, so defaults
        /// are filled for every definition unless returnType suppresses them.
        /// </summary>
        public Dictionary<String, Object> getAllParameters(ParamReturnType returnType, bool addParams)
        {
            Dictionary<String, Object> results = new Dictionary<string, object>();
            getAllParameters(_values, results, String.Empty, returnType, null);
            return results;
        }

        /// <summary>
        /// Flattens the subtree stored under name, read with NO_DEFAULT so a missing subtree is not
        /// replaced by a default; result keys keep name as their prefix and the template limits
        /// which defaults are added. When the value under name is not a dictionary nothing is
        /// copied, though defaults under name can still be added unless NO_OUT includes the
        /// NO_DEFAULT bit.
        /// </summary>
        public Dictionary<String, Object> getAllParameters(String name, IBlockInfo template)
        {
            Dictionary<String, Object> dic = new Dictionary<String, Object>();
            getAllParameters(getValue(name, ParamReturnType.NO_DEFAULT) as Dictionary<String, Object>, dic, name, ParamReturnType.NO_OUT, template);
            return dic;
        }

        /// <summary>
        /// Writes each non-null leaf of dic into list under its full path and recurses into list
        /// elements. With an empty prefix, a key "items" holding two dictionaries leads to the
        /// prefixes "items[0]" and "items[1]", and a leaf "size" in the first becomes
        /// "items[0].size". Null elements and null values are skipped, and defaults are added at
        /// every level afterwards unless NO_DEFAULT is set.
        /// </summary>
        private void getAllParameters(Dictionary<String, Object> dic, Dictionary<String, Object> list, String prefix, ParamReturnType returnType, IBlockInfo template)
        {
            if (dic != null)
            {
                int pass = 0;
                do
                {
                    try
                    {
                        // The keys are copied first so the dictionary can change during the walk
                        // without breaking the enumeration of its keys.
                        foreach (String name in new List<String>(dic.Keys))
                        {
                            Object val = null;
                            if (dic.TryGetValue(name, out val))
                            {
                                if (val != null)
                                {
                                    if (val is List<Dictionary<String, Object>>)
                                    {
                                        List<Dictionary<String, Object>> l = (List<Dictionary<String, Object>>)val;
                                        for (int i = 0; i < l.Count; i++)
                                        {
                                            Dictionary<String, Object> d = l[i];
                                            if (d != null)
                                            {
                                                String se = prefix + name + "[" + i + "]";
                                                getAllParameters(d, list, se, returnType, template);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        String n = (String.IsNullOrEmpty(prefix) ? name : (prefix + "." + name));
                                        list[n] = val;
                                    }
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // An InvalidOperationException restarts the walk of this level once; after
                        // a second failure the loop ends and the entries already written stay in
                        // list. Entries are assigned by key, so a retry adds no duplicates.
                        pass++;
                        continue;
                    }
                    break;
                } while (pass < 2);
                
            }
            // This runs even when dic is null, so a missing subtree still yields its defaults.
            if ((returnType & ParamReturnType.NO_DEFAULT) != ParamReturnType.NO_DEFAULT)
            {
                getDefaultParameters(dic, list, prefix, template);
            }
        }

        /// <summary>
        /// Adds to list, under prefix, a value for each definition below prefix that list does not
        /// already hold, and recomputes calculated fields even when they are present.
        /// </summary>
        public void getDefaultParameters(Dictionary<String, Object> dic, Dictionary<String, Object> list, String prefix, IBlockInfo template)
        {
            String cleanPrefix = cleanDefinitionName(prefix);
			// A prefix ending in ']' addresses one list element; only fields of a single template
			// are then filled, either the template passed in or the one found on the element's
			// existing fields.
			bool listMode = prefix.EndsWith("]");
			if (String.IsNullOrEmpty(prefix))
			{
				cleanPrefix = String.Empty;
			}
            // Every definition below prefix starts as a candidate; entries already present in list
            // are taken out of this set below.
            Dictionary<String, IFieldInfo> missingDefaultInfos = getDefinitions((String.IsNullOrEmpty(prefix) ? String.Empty : prefix + "."), false);
            if (missingDefaultInfos != null)
            {
				IBlockInfo useTemplate = template;
                foreach (KeyValuePair<String, Object> pair in list)
                {
                    if (pair.Key.StartsWith(prefix))
                    {
                        String ckey = cleanDefinitionName(pair.Key);
                        IFieldInfo ci;
                        if (missingDefaultInfos.TryGetValue(ckey, out ci))
                        {
                            // With no template passed in, the element's template is taken from the
                            // first existing field that has a definition.
                            if (listMode && useTemplate == null)
                            {
                                useTemplate = ci.getTemplate();
                            }
                            // we can calculate some values even if we have them
                            if (ci.has(FBase.calcValue)) continue;
                        }
                        // Each existing key under prefix is removed from the candidates whether or
                        // not it matched a definition; removing a key that is absent changes
                        // nothing.
                        missingDefaultInfos.Remove(cleanDefinitionName(pair.Key));
                    }
                }
                foreach (KeyValuePair<String, IFieldInfo> pair in missingDefaultInfos)
				{
					// In list mode a definition of another template is skipped, so an element only
					// receives fields of its own block.
					if (!listMode || pair.Value.getTemplate() == useTemplate)
					{
						// we fill only fields from the needed template when required
						Object tValue = null;
						// The real path puts the actual prefix in place of the cleaned one at the
						// start of the definition key; in list mode two more characters after the
						// cleaned prefix are dropped from the key.
						String fullName = pair.Key;
						if (!String.IsNullOrEmpty(prefix))
						{
							if (prefix.EndsWith("]"))
							{
								fullName = prefix + pair.Key.Substring(cleanPrefix.Length + 2);
							}
							else
							{
								fullName = prefix + pair.Key.Substring(cleanPrefix.Length);
							}
						}
						IContext context = getSubContext(fullName, pair.Value);
						// Sources in order: the null value when the field does not exist yet, else
						// the calculated value, else the in value; then the default value if still
						// null, then the type's default value.
						if (pair.Value.has(FBase.nullValue) && !pair.Value.getExists(context))
						{
							tValue = pair.Value.getNullValue(context);
							// When a null value and a default both exist and differ, the mismatch
							// is printed and the default is used.
							if (tValue != null && pair.Value.getDefaultValue(context) != null && !tValue.Equals(pair.Value.getDefaultValue(context)))
							{
								Console.WriteLine("!!! NULL DIFF : " + pair.Key + " : " + (tValue != null ? tValue.ToString() : null) + " != " + pair.Value.getDefaultValue(context)?.ToString());
								tValue = pair.Value.getDefaultValue(context);
							}
						}
						else if (pair.Value.has(FBase.calcValue))
						{
							tValue = pair.Value.getCalcValue(context);
						}
						else if (pair.Value.has(FBase.inValue))
						{
							tValue = pair.Value.getInValue(context);
						}
						if (tValue == null && pair.Value.getDefaultValue(context) != null)
						{
							tValue = pair.Value.getDefaultValue(context);
						}
						// The type default is stored unchanged; any other value goes through the
						// definition's constraints, which may return DError.Instance.
						if (tValue == null)
						{
							tValue = pair.Value.getDefaultTypeValue(context);
						}
						else
						{
							tValue = pair.Value.applyMainValueConstraints(tValue, context, true);
						}
						// A value rejected by the constraints comes back as DError.Instance, and
						// that field is left out of list.
						if (tValue != DError.Instance)
						{
							if (prefix.EndsWith("]"))
							{
								list[prefix + pair.Key.Substring(cleanPrefix.Length + 2)] = tValue;
							}
							else
							{
								list[prefix + pair.Key.Substring(cleanPrefix.Length)] = tValue;
							}
						}
					}
                }
            }
        }


        /// <summary>
        /// For each non-null element of the list under name, finds the first key whose definition
        /// under the cleaned name plus "[i]." has a template and records that index with the
        /// template; elements without such a key give no entry. Example: element 1 holding "size"
        /// and "kind", where only "kind" has template T, yields (1, T). The result is empty when
        /// name cleans to null or holds no list.
        /// </summary>
        public List<KeyValuePair<int, IBlockInfo>> getUsedTemplates(String name)
        {
            List<KeyValuePair<int, IBlockInfo>> result = new List<KeyValuePair<int, IBlockInfo>>();
            String cname = PHU.cleanDefinitionName(name);
            if (cname != null)
            {
                List<Dictionary<String, Object>> oldList = getValue(name, ParamReturnType.NO_DEFAULT) as List<Dictionary<String, Object>>;
                if (oldList != null)
                {
                    for (int i = 0; i < oldList.Count; i++)
                    {
                        Dictionary<String, Object> cdic = oldList[i];
                        if (cdic != null)
                        {
                            String idName = cname + "[" + i + "]";
                            foreach (String cd in cdic.Keys)
                            {
                                IFieldInfo cci = getDefinitionOld(idName + "." + cd);
                                if (cci != null && (cci.getTemplate() != null))
                                {
                                    result.Add(new KeyValuePair<int, IBlockInfo>(i, cci.getTemplate()));
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the template whose key starts with the cleaned name and is the shortest such key.
        /// With no match the last dotted segment is dropped and the search repeats, so "a.b.c"
        /// falls back to "a.b" and then "a"; a name without a dot and no match gives null.
        /// </summary>
        public IBlockInfo getTemplateFromName(string name)
        {
            String cname = PHU.cleanDefinitionName(name);
            String tname = "";
            IBlockInfo result = null;
            foreach (var pair in _templates)
            {
                if (pair.Key.StartsWith(cname))
                {
                    // tname is empty until the first match, so the first match is always taken and
                    // later ones only replace it when shorter.
                    if (tname.Length == 0 || tname.Length > pair.Key.Length)
                    {
                        tname = pair.Key;
                        result = pair.Value;
                    }
                }
            }

            if (result == null && cname.Contains("."))
            {
                return getTemplateFromName(cname.Substring(0, cname.LastIndexOf(".")));
            }
            return result;
        }

        /// <summary>
        /// Lists the templates that may still be added under name: those whose key starts with the
        /// search path, minus one entry per template already used by an element, minus those whose
        /// canAdd expression is not true, minus those sharing a file path with a used template.
        /// </summary>
        public List<KeyValuePair<String, IBlockInfo>> getAvailableTemplates(String name)
        {
            List<KeyValuePair<String, IBlockInfo>> result = new List<KeyValuePair<string, IBlockInfo>>();
            String cname = PHU.cleanDefinitionName(name);
            if (cname != null)
            {
				String looked = null;
				IFieldInfo ci = getDefinitionOld(name);
				// When the definition's own name occurs in the cleaned name, the definition's full
				// name is the search prefix; otherwise the cleaned name is used.
				if (ci!=null && cname.Contains(ci.name()))
				{
					looked = ci.fullName();
				}
				else
				{
					looked = cname;
				}
                foreach (KeyValuePair<String, IBlockInfo> pair in _templates)
                {
                    if (pair.Key.StartsWith(looked))
                    {
						result.Add(new KeyValuePair<String, IBlockInfo>(pair.Key, pair.Value));
                    }
                }
                List<KeyValuePair<int, IBlockInfo>> markedAsAlreadyUsed = getUsedTemplates(cname);
                foreach (KeyValuePair<int, IBlockInfo> pair2 in markedAsAlreadyUsed)
				{
					// Each used template removes at most its first occurrence in the result,
					// compared by reference.
					int toDel = -1;
					for (int i = 0; i < result.Count && toDel < 0; i++)
					{
						if (result[i].Value == pair2.Value)
						{
							toDel = i;
						}
					}
					if (toDel >= 0)
					{
						result.RemoveAt(toDel);
					}
                }
                for (int i = 0; i < result.Count; i++)
                {
                    KeyValuePair<String, IBlockInfo> pair = result[i];
                    // canAdd has to evaluate in the default context to a number that reads as
                    // true; anything else drops the template, and RemoveAt(i--) keeps the index on
                    // the entry that moves into this slot.
                    if (pair.Value.getCanAdd()!=null)
                    {
                        ValueElement ve = pair.Value.getCanAdd().getValue(_context);
                        if (!ve.hasDoubleValue(_context) || !ve.getBoolValue(_context))
                        {
                            result.RemoveAt(i--);
                            continue;
                        }
                    }
                    // Part files and old files are ignored on both sides; one shared path with any
                    // used template removes this template, and the break leaves its file loop
                    // because the entry is gone.
                    foreach (IBlockFileInfo file in pair.Value.getFiles()) 
                    {
                        if (!file.getIsPart() && !file.getIsOld())
                        {
                            bool found = false;
                            foreach (KeyValuePair<int, IBlockInfo> pairB in markedAsAlreadyUsed)
                            {
                                foreach (IBlockFileInfo fileB in pairB.Value.getFiles())
                                {
                                    if (!fileB.getIsPart() && !fileB.getIsOld() && file.getPath() == fileB.getPath())
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (found) break;
                            }
                            if (found && i >= 0)
                            {
                                result.RemoveAt(i--);
                                break;
                            }
                        }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// With validate, a null value deletes the field, an unknown or calculated field is
        /// refused, and the value passes the field's constraints in its sub context, failing on
        /// DError.Instance. Without validate the value is stored as given. Either way the path walk
        /// may create lists and elements on the way.
        /// </summary>
        public bool setValue(String name, Object value, bool validate, bool fromUi)
        {
            if (validate)
            {
                if (value == null)
                {
                    Console.WriteLine("Set Null value : "+name);
                    return deleteValue(name);
                }
                else
				{
					IBaseFieldInfo ci = getDefinitionOld(name);
                    if (ci==null || ci.has(FBase.calcValue))
                    {
                        return false;
                    }
                    value = ci.applyMainValueConstraints(value, getSubContext(name, ci), true);
                    if (value == DError.Instance) return false;
				}
            }
            return setValue(_values, name, 0, -1, value);
        }

        /// <summary>
        /// Stores or replaces the definition under the key exactly as given.
        /// </summary>
        public void addDefinition(String name, IFieldInfo definition)
        {
            _defDic[name] = definition;
        }

        /// <summary>
        /// Drops values, definitions and the base template; templates, available templates and the
        /// cached prefixed contexts are kept.
        /// </summary>
        public void clear()
        {
            _values.Clear();
            _defDic.Clear();
            _baseTemplate = null;
        }

        /// <summary>
        /// A null name clears every definition and returns true only if there was at least one.
        /// </summary>
        public bool delDefinition(String name)
        {
            if (name == null)
            {
                if (_defDic.Count > 0)
                {
                    _defDic.Clear();
                    return true;
                }
                return false;
            }
            return _defDic.Remove(name);
        }

        /// <summary>
        /// A ValueRequested handler that cancels supplies the value and the tree is not read;
        /// otherwise the first match from getFirst is returned, or null.
        /// </summary>
        public Object getValue(String name, ParamReturnType returnDefault)
        {

            Object newValue = null;
            if (OnValueRequested(name, ref newValue)) return newValue;
            Doublet<String, Object> found = getFirst(_values, name, 0, -1, returnDefault);
			if (found == null)
			{
				return null;
			}
			return found.Value;
        }

        public Dictionary<String, Object> getValuesEndsWith(String name, ParamReturnType returnDefault)
        {
            Dictionary<String, Object> result = new Dictionary<String, Object>();
            return getValuesEndsWith(_values, name, "", returnDefault, result);
        }

        /// <summary>
        /// Finds each definition whose key is name or ends with name after a '.' or ']', reads that
        /// key as a path with getFirst and stores the answer, possibly null, under prefix plus the
        /// key. Dictionary.Add throws if result already holds that key.
        /// </summary>
        public Dictionary<String, Object> getValuesEndsWith(Dictionary<String, Object> dic, String name, String prefix, ParamReturnType returnDefault, Dictionary<String, Object> result)
        {
            foreach (KeyValuePair<String, IFieldInfo> pair in _defDic)
            {
                if (pair.Key.EndsWith("." + name) || pair.Key == name || pair.Key.EndsWith("]" + name))
                {
                    Doublet<String, Object> p = getFirst(dic, pair.Key, 0, -1, returnDefault);
                    result.Add(prefix + pair.Key, p == null ? null : p.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects all values matching name, with "[]" expanded over the elements; returns null
        /// rather than an empty array when nothing matches. Example: "items[].size" with elements 0
        /// and 2 non-null and holding "size" gives two values in index order.
        /// </summary>
        public Object[] getValues(String name)
        {
            List<Doublet<String, Object>> reult = new List<Doublet<String, Object>>();
            getAll(_values, name, 0, -1, reult);
            if (reult.Count == 0)
                return null;
			
			Object[] oreult = new Object[reult.Count];
			for (int i=0; i < reult.Count; i++)
			{
				oreult[i] = reult[i].Value;
			}
            return oreult;
        }

        public bool deleteValue(String name)
        {
            return delete(_values, name, 0, -1);
        }

        /// <summary>
        /// Walks name from begin, handles one bracket segment per call and recurses into the
        /// element dictionary for the rest. A negative len, or one reaching past the end, means up
        /// to the end of name.
        /// </summary>
        public bool setValue(Dictionary<String, Object> dic, String name, int begin, int len, Object value)
        {
            if (dic == null) return false;
            if (String .IsNullOrEmpty(name))
            {
                return false;
            }
            if (len < 0 || len + begin > name.Length) len = name.Length - begin;
            if (len <= 0 || begin >= name.Length) return false;
            
            Object co;
            int lastBegin = begin;
            int lastIndexOfBrackets = -1;
            for (int i = begin; i < begin + len; i++)
            {
                if (name[i] == '[')
                {
                    lastIndexOfBrackets = i; //brackets will be before the cursor
                }
                else if (name[i] == ']')
                {
                    // The key runs from lastBegin to the '['; lastBegin does not move in this
                    // loop, so a key can contain dots, as "group.items" for "group.items[1].x".
                    if (!dic.TryGetValue(name.Substring(lastBegin, lastIndexOfBrackets - lastBegin), out co)) co = null;

                    if (co == null)
                    {
                        if (lastIndexOfBrackets == i - 1)
                        {
                            return false; // can't create list without identifier if index = a : does it makes sens to create a list with named elements ?
                        }
                        // A missing list is created only when the path up to '[' has a list-type
                        // definition, and only if no BeforeUpdateIntermediate handler cancels.
                        IBaseFieldInfo ci = getDefinitionOld(name.Substring(0, lastIndexOfBrackets));

                        if (ci != null && ci.getType() == ConfigType.listType)
                        {
                            co = new List<Dictionary<String, Object>>();
							if (OnBeforeUpdateIntermediate(name, lastBegin, lastIndexOfBrackets, dic, null, co))
							{
								dic.Add(name.Substring(lastBegin, lastIndexOfBrackets - lastBegin), co);
							}
							else
							{
								return false;
							}
							OnAfterUpdateIntermediate(name, lastBegin, lastIndexOfBrackets, dic, null, co);
                        }
                        else
                        {
                            return false; // or simply unknown
                        }
                    }
                    List<Dictionary<String, Object>> list = co as List<Dictionary<String, Object>>;
                    if (list == null)
                    {
                        return false; //error /!\ == There is no value for this entry
                    }
                    // Start of the element part: -1 when ']' ends the name or is followed only by
                    // '.', the index after the '.' when one follows, else the index right after
                    // ']'. Example: in "items[3].size" ']' is at 7 and '.' at 8, giving 9, the 's'
                    // of "size".
                    int elementPointer = name.Length <= i + 1 ? -1 : name[i + 1] == '.' ? name.Length > i + 2 ? i + 2 : -1 : i + 1;
                    // Empty brackets write into each element: the index is put into the name and
                    // the start moves by its digit count. Example: "items[].size" at index 12
                    // becomes "items[12].size", and 8 + 2 = 10 still points at "size". The result
                    // is true if any element was set.
                    if (lastIndexOfBrackets == i - 1)
                    {
                        bool result = false;
                        for (int index = 0; index < list.Count; index++)
                        {
                            if (list[index] != null)
                            {
                                String ind = index.ToString();
                                result |= setValue(list[index], name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), elementPointer + ind.Length, -1, value);
                            }
                            else if (elementPointer < 0) // empty list but no element part : but we have the index and reference we should have overwritten the current value
                            {
                                String ind = index.ToString();
                                var toSet = new Dictionary<String, Object>();
                                // A null slot gets an empty dictionary only when the name has no
                                // element part; with an element part null slots are skipped.
                                if (OnBeforeUpdateIntermediate(name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), lastBegin, i + ind.Length, list, null, toSet))
                                {
                                    list[index] = toSet;
                                    result = true;
                                    OnAfterUpdateIntermediate(name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), lastBegin, i + ind.Length, list, null, toSet);
                                }
                                else
                                {
                                    result = false; /* or true, depending on the point of view, it was not done and there we can't consider something was done */
                                }

                            }
                        }
                        return result;
                    }
                    else
                    {
                        // A non-numeric or negative index makes the set fail.
                        int indexPointer = StringUtilities.getIntValue(name, lastIndexOfBrackets + 1, i - lastIndexOfBrackets - 1).GetValueOrDefault(-1);
                        if (indexPointer < 0) return false;

                        IBaseFieldInfo ci = getDefinitionOld(name.Substring(0, lastIndexOfBrackets));
                        // Example: with a maximum of 4, index 3 is accepted and index 4 refused; a
                        // NaN maximum sets no limit.
                        if (ci != null && ci.getType() == ConfigType.listType && !Double.IsNaN(ci.getMaximum(_context)) && ci.getMaximum(_context)<=indexPointer)
                        {
                            // we don't resize over the max
                            return false;
                        }
                        // Missing slots up to the index are appended one at a time as empty
                        // dictionaries, each through the intermediate events: a list of 1 set at
                        // index 3 gains slots 1, 2 and 3.
                        while (list.Count <= indexPointer)
                        {
                            // If that event is cancelled, nothing is added and the set fails.
                            String size = list.Count.ToString();
                            var toSet = new Dictionary<String, Object>();
                            if (OnBeforeUpdateIntermediate(name.Substring(0, lastIndexOfBrackets + 1) + size + name.Substring(i), lastBegin, i + size.Length, list, null, toSet))
                            {
                                list.Add(toSet);
                                OnAfterUpdateIntermediate(name.Substring(0, lastIndexOfBrackets + 1) + size + name.Substring(i), lastBegin, i + size.Length, list, null, toSet);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        // A null slot left by a delete is replaced by an empty dictionary; if a
                        // handler cancels, the slot stays null and the recursive call returns
                        // false.
                        if (list[indexPointer] == null)
                        {
                            String ind = indexPointer.ToString();
                            var toSet = new Dictionary<String, Object>();
                            if (OnBeforeUpdateIntermediate(name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), lastBegin, i + ind.Length, list, null, toSet))
                            {
                                list[indexPointer] = toSet;
                                OnAfterUpdateIntermediate(name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), lastBegin, i + ind.Length, list, null, toSet);
                            }
                        }
                        return setValue(list[indexPointer], name, elementPointer, -1, value);
                    }
                }
            }
            // With no bracket in range, the rest of the name is a single key of dic.
            // BeforeUpdateFinal handlers may replace the value or cancel, and both events get the
            // old value, null when the key was absent.
            if (lastIndexOfBrackets < 0)
            {
                // may be a word start
                if (name.Length > lastBegin)
                {
                    if (!dic.TryGetValue(name.Substring(lastBegin), out co)) co = null;
					if (OnBeforeUpdateFinal(name, lastBegin, name.Length, dic, co, ref value))
					{
						dic[name.Substring(lastBegin)] = value;
						OnAfterUpdateFinal(name, lastBegin, name.Length, dic, co, value);
						return true;
					}
					return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The prefix is the full name minus the length of the definition's own name:
        /// "items[2].size" with name "size" gives "items[2].". Each prefix's context is built once
        /// and then reused, and a name no longer than the definition's name gets the default
        /// context. ci is dereferenced whenever fullVarName is not null.
        /// </summary>
        public IContext getSubContext(String fullVarName, IBaseFieldInfo ci)
        {
            IContext result = _context;
            if (fullVarName != null && fullVarName.Length > ci.name().Length)
            {
                String prefix = fullVarName.Substring(0, fullVarName.Length - ci.name().Length);
                PrefixedMathContext pmc;
                if (_pmcs.TryGetValue(prefix, out pmc))
                {
                    result = pmc;
                }
                else 
                {
                    result = _pmcs[prefix] = new PrefixedMathContext(this, prefix);   
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the definition when none is given and applies its constraints in the sub context
        /// of the name; the result can be DError.Instance.
        /// </summary>
        public Object transformValue(String fullVarName, IBaseFieldInfo ci, Object value)
        {
            if (ci == null)
                ci = getDefinitionOld(fullVarName);
            com.zalrenex.parser.IContext context = getSubContext(fullVarName, ci);
            return ci.applyMainValueConstraints(value, context, true);
        }

        /// <summary>
        /// Read counterpart of setValue with the same path walk. Where data is missing it answers
        /// with the definition's default or in value, unless returnDefault has NO_DEFAULT or NO_IN
        /// set; the only write it makes is caching a calculated value.
        /// </summary>
        public Doublet<String, Object> getFirst(Dictionary<String, Object> dic, String name, int begin, int len, ParamReturnType returnDefault)
        {
            if (dic == null) return null;
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            if (len < 0 || len + begin > name.Length) len = name.Length - begin;
            if (len <= 0 || begin >= name.Length) return null;
            Object value;
            int lastBegin = begin;
            int lastIndexOfBrackets = -1;
            for (int i = begin; i < begin + len; i++)
            {
                if (name[i] == '[')
                {
                    lastIndexOfBrackets = i; //brackets will be before the cursor
                }
                else if (name[i] == ']')
                {

                    if (!dic.TryGetValue(name.Substring(lastBegin, lastIndexOfBrackets - lastBegin), out value)) value = null;

                    if (value == null)
                    {
                        // A missing list is answered from the definition of the whole name,
                        // constrained, with the default preferred over the in value.
                        IBaseFieldInfo ci = getDefinitionOld(name);
                        if (ci != null)
                        {
							com.zalrenex.parser.IContext context = getSubContext(name, ci);
                            if ((returnDefault & ParamReturnType.NO_DEFAULT) == 0 && ci.getDefaultValue(context) != null)
                                return new Doublet<String, Object>(name, ci.applyMainValueConstraints(ci.getDefaultValue(context), context, true));
                            if ((returnDefault & ParamReturnType.NO_IN) == 0 && ci.has(FBase.inValue))
                                return new Doublet<String, Object>(name, ci.applyMainValueConstraints(ci.getInValue(context), context, true));
                        }
                        return null;
                    }
                    List<Dictionary<String, Object>> list = value as List<Dictionary<String, Object>>;
                    if (list == null)
                    {
                        return null;
                    }
                    int elementPointer = name.Length <= i + 1 ? -1 : name[i + 1] == '.' ? name.Length > i + 2 ? i + 2 : -1 : i + 1;
                    if (lastIndexOfBrackets == i - 1)
                    {
                        // Empty brackets that end the name return the first non-null element
                        // dictionary.
                        if (elementPointer < 0)
                        {
                            for (int index = 0; index < list.Count; index++)
                            {
                                if (list[index] != null)
                                {
                                    String ind = index.ToString();
                                    if (elementPointer < 0)
                                    {
                                        return new Doublet<String, Object>(name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), list[index]);
                                    }
                                }
                            }
                        }
                        IBaseFieldInfo ci = getDefinitionOld(name);
                        if (ci != null)
                        {
							// For a field that belongs to a template, only elements whose template
							// from getUsedTemplates is that same template are searched, in that
							// list's order, and the first non-null answer wins; finding none
							// returns null without trying defaults.
							if (ci is IFieldInfo && ((IFieldInfo)ci).getTemplate()!=null)
							{
								// go to template
								foreach (var kcpa in getUsedTemplates(name.Substring(0, lastIndexOfBrackets)))
								{
									if (((IFieldInfo)ci).getTemplate() == kcpa.Value && list.Count > kcpa.Key && list[kcpa.Key] != null)
									{
										int ind = kcpa.Key;
										String index = ind.ToString();
										Doublet<String, Object> d = getFirst(list[kcpa.Key], name.Substring(0, lastIndexOfBrackets + 1) + index + name.Substring(i), elementPointer + index.Length, -1, returnDefault);
										if (d != null) return d;
									}
								}
								return null;
							}
							else
							{
                                // Any other field named through "[]" answers with its default or
                                // in value; the elements are not searched.
                                com.zalrenex.parser.IContext context = getSubContext(name, ci);
								if ((returnDefault & ParamReturnType.NO_DEFAULT) == 0 && ci.has(FBase.defaultValue))
									return new Doublet<String, Object>(name, ci.applyMainValueConstraints(ci.getDefaultValue(context), context, true));
								if ((returnDefault & ParamReturnType.NO_IN) == 0 && ci.has(FBase.inValue))
									return new Doublet<String, Object>(name, ci.applyMainValueConstraints(ci.getInValue(context), context, true));
							}
                        }
                        return null;

                    }
                    else
                    {
                        int indexPointer = StringUtilities.getIntValue(name, lastIndexOfBrackets + 1, i - lastIndexOfBrackets - 1).GetValueOrDefault(-1);
                        if (indexPointer < 0) return null;
                        // An index past the end, or a null slot, falls back to the definition's
                        // default or in value.
                        if (list.Count <= indexPointer || list[indexPointer] == null)
                        {
                            IBaseFieldInfo ci = getDefinitionOld(name);
                            if (ci != null)
                            {
                                com.zalrenex.parser.IContext context = getSubContext(name, ci);
                                if ((returnDefault & ParamReturnType.NO_DEFAULT) == 0 && ci.has(FBase.defaultValue))
									return new Doublet<String, Object>(name, ci.applyMainValueConstraints(ci.getDefaultValue(context), context, true));
								if ((returnDefault & ParamReturnType.NO_IN) == 0 && ci.has(FBase.inValue))
									return new Doublet<String, Object>(name, ci.applyMainValueConstraints(ci.getInValue(context), context, true));
                            }
                            return null;
                        }
                        else
                        {
                            if (elementPointer < 0)
                            {
                                return new Doublet<String, Object>(name, list[indexPointer]);
                            }
                            return getFirst(list[indexPointer], name, elementPointer, -1, returnDefault);
                        }
                    }
                }
            }
            if (lastIndexOfBrackets < 0 && name.Length > lastBegin)
            {
                // may be a word start
                IBaseFieldInfo ci = null;
                // A '#' after the key start splits off a lower-cased suffix such as "#count",
                // answered below from the list value, and the key is looked up without it.
                int separatorIndex = name.IndexOf('#', lastBegin);
                String lastPart = null;
                if (separatorIndex > 0)
                {
                    if (separatorIndex == lastBegin)
                    {
                        // A '#' exactly at the start of a nested key throws; at position 0 of the
                        // whole name it is not split off at all.
                        throw new Exception("Why ? " + name + "[" + lastBegin + ":]");
                    }
                    lastPart = name.Substring(separatorIndex).ToLowerInvariant();
                    name = name.Substring(0, separatorIndex);
                }
                ci = getDefinitionOld(name);

                // Unless NO_CALC is set, a calculated field is computed on each read in a context
                // prefixed by the path before the field name, and the result is written into dic
                // over any stored value.
                if (ci != null && ci.has(FBase.calcValue) && (returnDefault & ParamReturnType.NO_CALC) == 0)
                {
                    com.zalrenex.parser.IContext context = _context;
                    if (name.Length > ci.name().Length)
                    {
                        context = new PrefixedMathContext(this, name.Substring(0, name.Length - ci.name().Length));
                    }
                    value = ci.transformFieldValue(FBase.calcValue, null, context);
                    dic[name.Substring(lastBegin)] = value;
                }
                else if (!dic.TryGetValue(name.Substring(lastBegin), out value))
                {
                    if (ci != null)
                    {
                        Doublet<String, Object> doub = null;
                        com.zalrenex.parser.IContext context = getSubContext(name, ci);
                        // A list-type field with nothing stored reads as a new empty list that is
                        // not stored, so "#count" gives 0 and "#empty" gives 1.
                        if (ci.getType() == ConfigType.listType)
                        {
                            value = new List<Dictionary<String, Object>>();
                        }
                        else
                        {
                            // Unlike the bracket branches, this default is returned without
                            // applying constraints; sources are tried as default, then in value,
                            // then calculated value.
                            if ((returnDefault & ParamReturnType.NO_DEFAULT) == 0 && ci.getDefaultValue(context) != null)
                            {
                                return new Doublet<String, Object>(name, ci.getDefaultValue(context));
                            }
                            else if ((returnDefault & ParamReturnType.NO_IN) == 0 && ci.has(FBase.inValue))
                            {
                                return new Doublet<String, Object>(name, ci.transformFieldValue(FBase.inValue, null, context));
                            }
                            else if ((returnDefault & ParamReturnType.NO_CALC) == 0 && ci.has(FBase.calcValue))
                            {
                                return new Doublet<String, Object>(name, ci.transformFieldValue(FBase.calcValue, null, context));
                            }
                        }
                        if (doub != null && doub.Value != null) value = doub.Value;
                    }
                    else
                    {
                        return null;
                    }
                }
                // Suffixes are answered only for list values; any other value, or an unknown
                // suffix, gives null. Numeric answers are doubles, and the returned name carries
                // the suffix.
                if (lastPart != null && value != null)
                {
                    if (value is List<Dictionary<String, Object>>)
                    {
                        if (ci == null)
                            ci = getDefinitionOld(name);
                        List<Dictionary<String, Object>> ls = (List<Dictionary<String, Object>>)value;
                        if ("#first".Equals(lastPart))
                        {
                            return new Doublet<String, Object>(name + lastPart, ls.Count > 0 ? ls[0] : null);
                        }
                        if ("#last".Equals(lastPart))
                        {
                            return new Doublet<String, Object>(name + lastPart, ls.Count > 0 ? ls[ls.Count - 1] : null);
                        }
                        if ("#full".Equals(lastPart))
                        {
                            // #full is 1 when a maximum exists and the count has reached it, else
                            // 0.
                            if (ci != null && !Double.IsNaN(ci.getMaximum(_context)) && ci.getMaximum(_context) <= ls.Count) return new Doublet<String, Object>(name + lastPart, 1d);
                            return new Doublet<String, Object>(name + lastPart, 0d);
                        }
                        if ("#slot".Equals(lastPart))
                        {
                            if (ci != null)
                            {
                                // #slot is the next append index, or -1 when the list is full or
                                // has no definition. Example: maximum 4 and count 3 gives 3; count
                                // 4 gives -1.
                                if (Double.IsNaN(ci.getMaximum(_context)) || ci.getMaximum(_context) > ls.Count) return new Doublet<String, Object>(name + lastPart, (double)ls.Count);
                            }
                            return new Doublet<String, Object>(name + lastPart, (double)-1);
                        }
                        if ("#emptyslot".Equals(lastPart))
                        {
                            if (ci != null)
                            {
                                for (int i = 0; i < ls.Count; i++)
                                {
                                    // "#emptyslot" is the first null or empty element. Past the
                                    // end it is the count, which is allowed only below the
                                    // maximum.
                                    if (ls[i] == null || ls[i].Count == 0) return new Doublet<String, Object>(name + lastPart, (double)i);
                                }
                                if (Double.IsNaN(ci.getMaximum(_context)) || ci.getMaximum(_context) > ls.Count) return new Doublet<String, Object>(name + lastPart, (double)ls.Count);
                            }
                            return new Doublet<String, Object>(name + lastPart, (double)-1);
                        }
                        if ("#count".Equals(lastPart))
                        {
                            return new Doublet<String, Object>(name + lastPart, (double)ls.Count);
                        }
                        // #elcount skips null slots left by deletes, while #count includes them.
                        if ("#elcount".Equals(lastPart))
                        {
                            int tcount = 0;
                            for (int i = 0; i < ls.Count; i++)
                            {
                                if (ls[i] != null) tcount++;
                            }
                            return new Doublet<String, Object>(name + lastPart, (double)tcount);
                        }
                        if ("#empty".Equals(lastPart))
                        {
                            return new Doublet<String, Object>(name + lastPart, ls.Count == 0 ? 1d : 0d);
                        }

                    }
                    return null;
                }
                return new Doublet<String, Object>(name, value);
            }

            return null;
        }

        /// <summary>
        /// Collects each value name matches into myresult, with "[]" visiting each non-null element
        /// in index order. Unlike getFirst it uses no definitions or defaults, and a missing part
        /// simply adds nothing.
        /// </summary>
        public void getAll(Dictionary<String, Object> dic, String name, int begin, int len, List<Doublet<String, Object>> myresult)
        {
            if (dic == null || myresult == null) return;
            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            if (len < 0 || len + begin > name.Length) len = name.Length - begin;
            if (len <= 0 || begin >= name.Length) return;
            Object value;
            int lastBegin = begin;
            int lastIndexOfBrackets = -1;
            for (int i = begin; i < begin + len; i++)
            {
                if (name[i] == '[')
                {
                    lastIndexOfBrackets = i; //brackets will be before the cursor
                }
                else if (name[i] == ']')
                {

                    if (!dic.TryGetValue(name.Substring(lastBegin, lastIndexOfBrackets - lastBegin), out value)) value = null;

                    if (value == null)
                    {
                        return;
                    }
                    List<Dictionary<String, Object>> list = value as List<Dictionary<String, Object>>;
                    if (list == null)
                    {
                        return;
                    }
                    int elementPointer = name.Length <= i + 1 ? -1 : name[i + 1] == '.' ? name.Length > i + 2 ? i + 2 : -1 : i + 1;
                    if (lastIndexOfBrackets == i - 1)
                    {
                        for (int index = 0; index < list.Count; index++)
                        {
                            if (list[index] != null)
                            {
                                String ind = index.ToString();
                                // With no element part, the element dictionary itself is added
                                // under its indexed name.
                                if (elementPointer < 0)
                                {
                                    myresult.Add(new Doublet<String, Object>(name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), list[index]));
                                }
                                getAll(list[index], name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), elementPointer + ind.Length, -1, myresult);
                            }
                        }
                        return;
                    }
                    else
                    {
                        int indexPointer = StringUtilities.getIntValue(name, lastIndexOfBrackets + 1, i - lastIndexOfBrackets - 1).GetValueOrDefault(-1);
                        if (indexPointer < 0) return;
                        if (list.Count <= indexPointer || list[indexPointer] == null)
                        {
                            return;
                        }
                        else
                        {
                            getAll(list[indexPointer], name, elementPointer, -1, myresult);
                            return;
                        }
                    }
                }
            }
            if (lastIndexOfBrackets < 0)
            {
                // may be a word start
                if (name.Length > lastBegin && dic.TryGetValue(name.Substring(lastBegin), out value))
                {
                    myresult.Add(new Doublet<String, Object>(name, value));
                }
            }
        }

        /// <summary>
        /// Removes the value at name between BeforeDelete and AfterDelete; returns false when the
        /// list, the element or the key is missing.
        /// </summary>
        public bool delete(Dictionary<String, Object> dic, String name, int begin, int len)
        {
			if (dic == null) return false;
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }
            if (len < 0 || len + begin > name.Length) len = name.Length - begin;
            if (len <= 0 || begin >= name.Length) return false;
            Object value;
            int lastBegin = begin;
            int lastIndexOfBrackets = -1;
            for (int i = begin; i < begin + len; i++)
            {
                if (name[i] == '[')
                {
                    lastIndexOfBrackets = i; //brackets will be before the cursor
                }
                else if (name[i] == ']')
                {

                    if (!dic.TryGetValue(name.Substring(lastBegin, lastIndexOfBrackets - lastBegin), out value)) value = null;

                    if (value == null)
                    {
                        return false;
                    }
                    List<Dictionary<String, Object>> list = value as List<Dictionary<String, Object>>;
                    if (list == null)
                    {
                        return false;
                    }
                    int elementPointer = name.Length <= i + 1 ? -1 : name[i + 1] == '.' ? name.Length > i + 2 ? i + 2 : -1 : i + 1;
                    if (lastIndexOfBrackets == i - 1)
                    {
                        if (elementPointer < 0)
                        {
                            // LIST CLEARING
							if (OnBeforeDelete(name, lastBegin, name.Length, list, list))
							{
								// The list object is kept and emptied; true is returned even when
								// a handler cancels.
								list.Clear();
								OnAfterDelete(name, lastBegin, name.Length, list, list);
							}
                            return true;
                        }
                        bool result = false;
                        for (int index = 0; index < list.Count; index++)
                        {
                            if (list[index] != null)
                            {
                                String ind = index.ToString();
                                result |= delete(list[index], name.Substring(0, lastIndexOfBrackets + 1) + ind + name.Substring(i), elementPointer + ind.Length, -1);
                            }
                        }
                        return result;
                    }
                    else
                    {
                        int indexPointer = StringUtilities.getIntValue(name, lastIndexOfBrackets + 1, i - lastIndexOfBrackets - 1).GetValueOrDefault(-1);
                        if (indexPointer < 0) return false;
                        if (list.Count <= indexPointer || list[indexPointer] == null)
                        {
                            return false;
                        }
                        else
                        {
                            if (elementPointer < 0)
                            {
								if (OnBeforeDelete(name, lastBegin, name.Length, list, list[indexPointer]))
								{
									// Only the last element is removed from the list; any other
									// becomes null so later elements keep their indices. Example:
									// in a list of 3, deleting [2] leaves 2 entries, while
									// deleting [0] leaves 3 with slot 0 null. true is returned
									// even when a handler cancels.
									if (indexPointer == list.Count-1)
									{
										list.RemoveAt(indexPointer);
									}
									else
									{
										list[indexPointer] = null;
									}
									OnAfterDelete(name, lastBegin, name.Length, list, null);
								}
                                return true;
                            }
                            return delete(list[indexPointer], name, elementPointer, -1);
                        }
                    }
                }
            }
            if (lastIndexOfBrackets < 0 && name.Length > lastBegin)
            {
                // may be a word start
                if (dic.TryGetValue(name.Substring(lastBegin), out value))
                {
					// Remove runs only when no BeforeDelete handler cancelled; a cancelled delete
					// returns false here.
					if (OnBeforeDelete(name, lastBegin, name.Length, dic, value) && dic.Remove(name.Substring(lastBegin)))
					{
						OnAfterDelete(name, lastBegin, name.Length, dic, value);
						return true;
					}
                    return false;
                }
            }
            return false;
        }

        public void AddExtraValue(string name, string value)
        {
        }

        public String getExtraValue(String name)
        {
            return null;
        }

        public int OnEvent(String eventName)
        {
            return 0;
        }

		/// <summary>
		/// Handlers receive the proposed value and may replace it; a replacement is copied back
		/// through ref even when the handler also cancels.
		/// </summary>
		public bool OnBeforeUpdateFinal(String name, int from, int to, Object parent, Object oldValue, ref Object newValue)
		{
			if (BeforeUpdateFinal != null)
			{
				ModifiableParametersEventArgs mpea = new ModifiableParametersEventArgs(name, from, to, parent, oldValue, newValue);
				BeforeUpdateFinal(this, mpea);
				if (newValue!= mpea.getNewValue())
				{
					newValue = mpea.getNewValue();
				}
				if (mpea.getCancel())
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// A handler answers a read by cancelling; only then is its new value used and true
		/// returned, and changes by handlers that do not cancel are ignored.
		/// </summary>
		public bool OnValueRequested(String name, ref Object newValue)
		{
			if (ValueRequested != null && name != null)
			{
				ModifiableParametersEventArgs mpea = new ModifiableParametersEventArgs(name, 0, name.Length, null, null, newValue);
				ValueRequested(this, mpea);
				if (mpea.getCancel())
				{
					newValue = mpea.getNewValue();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false when a handler cancels; the callers then do not add the new list or
		/// element.
		/// </summary>
		public bool OnBeforeUpdateIntermediate(String name, int from, int to, Object parent, Object oldValue, Object newValue)
		{
			if (BeforeUpdateIntermediate != null)
			{
				CancelableParametersEventArgs cpea = new CancelableParametersEventArgs(name, from, to, parent, oldValue, newValue);
				BeforeUpdateIntermediate(this, cpea);
				if (cpea.getCancel()) {
					return false;
				}
			}
			return true;
		}

		public void OnAfterUpdateIntermediate(String name, int from, int to, Object parent, Object oldValue, Object newValue) 
		{
			if (AfterUpdateIntermediate != null)
			{
				ParametersEventArgs cpea = new ParametersEventArgs(name, from, to, parent, oldValue, newValue);
				AfterUpdateIntermediate(this, cpea);
			}
		}

		public bool OnBeforeDelete(String name, int from, int to, Object parent, Object oldValue)
		{
			if (BeforeDelete!=null)
			{
				CancelableParametersEventArgs cpea = new CancelableParametersEventArgs(name, from, to, parent, oldValue, null);
				BeforeDelete(this, cpea);
				if (cpea.getCancel())
				{
					return false;
				}
			}
			return true;
		}

        public event EventHandler<ModifiableParametersEventArgs> ValueRequested;
        public event EventHandler<CancelableParametersEventArgs> BeforeDelete;
        public event EventHandler<ParametersEventArgs> AfterDelete;
        public event EventHandler<ModifiableParametersEventArgs> BeforeUpdateFinal;
        public event EventHandler<ParametersEventArgs> AfterUpdateFinal;
        public event EventHandler<CancelableParametersEventArgs> BeforeUpdateIntermediate;
        public event EventHandler<ParametersEventArgs> AfterUpdateIntermediate;

		public void OnAfterDelete(String name, int from, int to, Object parent, Object oldValue)
		{
			if (AfterDelete!=null)
			{
				ParametersEventArgs cpea = new ParametersEventArgs(name, from, to, parent, oldValue, null);
				AfterDelete(this, cpea);
			}
		}
		
		public void OnAfterUpdateFinal(String name, int from, int to, Object parent, Object oldValue, Object newValue)
		{
			if (AfterUpdateFinal!=null)
			{
				ParametersEventArgs cpea = new ParametersEventArgs(name, from, to, parent, oldValue, newValue);
				AfterUpdateFinal(this, cpea);
			}
		}

        /// <summary>
        /// Converts every entry with getRealValue under an empty prefix, so the keys stay as they
        /// are.
        /// </summary>
        public Dictionary<string, object> getRealValues(Dictionary<string, object> all)
        {
            return getTemplateValues(all, String.Empty, true);
        }

        /// <summary>
        /// Keeps the entries whose key starts with prefix and strips it: prefix "items[2]." turns
        /// "items[2].size" into "size". With realValue each value goes through getRealValue using
        /// its full key.
        /// </summary>
        public Dictionary<string, object> getTemplateValues(Dictionary<string, object> all, string prefix, bool realValue)
        {
            IContext defaultContext = getDefaultMathContext();
            PrefixedMathContext prefixedContext = String.IsNullOrEmpty(prefix)?null:new PrefixedMathContext(this, prefix);
            Dictionary<string, object> prefixedValues = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> unprefiexedPair in all)
            {
                if (unprefiexedPair.Key.StartsWith(prefix))
                {
                    prefixedValues[unprefiexedPair.Key.Substring(prefix.Length)] = (realValue?getRealValue(unprefiexedPair.Key, unprefiexedPair.Value, defaultContext): unprefiexedPair.Value);
                }
            }
            return prefixedValues;
        }

        /// <summary>
        /// A known field is converted by its definition; a dotted name gets a context prefixed up
        /// to and including its last dot, so "items[2].size" uses "items[2].". Unknown names return
        /// the value unchanged.
        /// </summary>
        public Object getRealValue(String name, Object value, IContext context)
        {
            IFieldInfo fi = getDefinitionOld(name);
            if (fi != null)
            {
                if (name.IndexOf('.') > 0)
                {
                    context = new PrefixedMathContext(this, name.Substring(0, name.LastIndexOf('.') + 1));
                }
                return fi.getRealValue(value, context);
            }
            else
            {
                return value;
            }
        }

        public string configToJson()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // With TypeNameHandling.Auto, "$type" entries are written where the runtime type
            // differs from the declared one, so nested lists and dictionaries come back with their
            // types.
            settings.TypeNameHandling = TypeNameHandling.Auto;
            return JsonConvert.SerializeObject(_values, settings);
        }

        /// <summary>
        /// The text is scanned before deserializing; a disallowed "$type" throws and _values keeps
        /// its old content. Definitions and templates are not touched.
        /// </summary>
        public void configFromJson(string value)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.TypeNameHandling = TypeNameHandling.Auto;
            checkJsonTypeNames(value);
            _values = JsonConvert.DeserializeObject<Dictionary<string, object>>(value, settings);
        }

        /// <summary>
        /// Reads every token; the token after each "$type" property has to name a type that
        /// Type.GetType resolves and isStorableType accepts. Null input returns without any check.
        /// </summary>
        private static void checkJsonTypeNames(string json)
        {
            if (json == null) return;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName && "$type".Equals(reader.Value) && reader.Read())
                    {
                        String typeName = reader.Value as String;
                        // With throwOnError false an unknown name gives null, which isStorableType
                        // rejects.
                        Type type = typeName == null ? null : Type.GetType(typeName, false);
                        if (!isStorableType(type))
                        {
                            throw new JsonSerializationException("Type specified in JSON '" + typeName + "' is not allowed.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only types from com.zalrenex namespaces, primitives, enums, String, Object, Decimal,
        /// DateTime, arrays of these, and List, Dictionary or Nullable built from them may be named
        /// by a "$type" entry; a type that cannot be resolved counts as not storable.
        /// </summary>
        private static bool isStorableType(Type type)
        {
            if (type == null) return false;
            if (type.IsArray) return isStorableType(type.GetElementType());
            // The trailing dot in the test means a type placed directly in namespace com.zalrenex
            // does not match.
            bool ownType = type.Namespace != null && type.Namespace.StartsWith("com.zalrenex.");
            if (type.IsGenericType)
            {
                Type def = type.GetGenericTypeDefinition();
                // Example: List<Dictionary<String, Object>> passes, since List<> and Dictionary<,>
                // are allowed definitions and String and Object are allowed arguments.
                if (!ownType && def != typeof(List<>) && def != typeof(Dictionary<,>) && def != typeof(Nullable<>)) return false;
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!isStorableType(arg)) return false;
                }
                return true;
            }
            return ownType || type.IsPrimitive || type.IsEnum || type == typeof(String) || type == typeof(Object) || type == typeof(Decimal) || type == typeof(DateTime);
        }

        public void beginTRansaction(TransactionOrigin origin)
        {
            
        }

        public ITransaction commitTransaction()
        {
            return null;
        }

        /// <summary>
        /// Walks the whole tree from the root but prefixes every result key with name, and default
        /// filling uses name as its prefix.
        /// </summary>
        public Dictionary<String, Object> getAllParameters(String name, ParamReturnType returnOptions)
        {
            Dictionary<String, Object> results = new Dictionary<String, Object>();
            getAllParameters(_values, results, name, returnOptions, null);
            return results;
        }

        public Object[] getValues(String name, ParamReturnType returnType)
        {
            return getValues(name);
        }

        public List<IBlockInfo> getAvailableTemplates()
        {
            return _availableTemplates;
        }

        public IParamsHolder setAvailableTemplates(List<IBlockInfo> availableTemplates)
        {
            _availableTemplates = availableTemplates;
            return this;
        }

        public bool removeBlock(String name)
        {
            return false;
        }

        public String addBlock(String templateName)
        {
            return null;
        }

        /// <summary>
        /// Definitions are copied before values because setValue creates a list only when a
        /// list-type definition exists for its path. Values come from the flattened NO_OUT view and
        /// are written without validation, so lists are rebuilt from names like "items[0].size".
        /// The definition objects are shared, and templates, the base template and available
        /// templates are not copied.
        /// </summary>
        public IParamsHolder clone()
        {
            ParamsHolder copy = new ParamsHolder(_helper);
            copy._defDic = new Dictionary<String, IFieldInfo>(_defDic);
            foreach (KeyValuePair<String, Object> pair in getAllParameters(ParamReturnType.NO_OUT))
            {
                copy.setValue(pair.Key, pair.Value, false, false);
            }
            return copy;
        }

        /// <summary>
        /// Resolves formula names relative to a path prefix such as "items[2].", falling back to
        /// top-level names, and writes values back through the owning holder.
        /// </summary>
        public class PrefixedMathContext : IContext, IWithBaseContext, IWithMathParser
		{
			protected IParamsHolder _parent;
			protected String _prefix;
            protected IBlockInfo _configTemplate;

			public PrefixedMathContext(IParamsHolder parent, String prefix)
			{
				_parent = parent;
				_prefix = prefix;
			}
			
			public ValueElement getValue(String name)
			{
                // PHU.nameWithType yields the bare name and the ParamReturnType to read it with,
                // NO_OUT when none is given.
                KeyValuePair<String, ParamReturnType> cname = PHU.nameWithType(name, ParamReturnType.NO_OUT);
                // Inside a list element a '#' name refers to the enclosing list: "#I" is this
                // element's index from PHU.getListIndex, and any other, such as "#count" with
                // prefix "items[2].", reads "items#count" through the holder.
                if (cname.Key.Length > 0 && cname.Key[0] == '#' && _prefix!=null && _prefix.IndexOf('[') > 0) 
                {
                    // we are in a content list, and the # parameter means something relative to the prefix
                    if (cname.Key == "#I")
                    {
                        return _parent.getDefaultMathContext().getValueElement((double)PHU.getListIndex(_prefix));
                    }
                    else
                    {
                        return _parent.getDefaultMathContext().getValueElement(_parent.getValue(_prefix.Substring(0, _prefix.LastIndexOf('[')) + cname.Key, cname.Value));
                    }
                }
                else
                {
                    Object value = null;

                    // The prefixed name is tried first and the bare name second, so a field of the
                    // element hides a top-level field of the same name.
                    String looked = _prefix + cname.Key;
                    if (value == null)
                    {
                        value = _parent.getValue(looked, cname.Value);
                    }
                    if (value == null)
                    {
                        looked = cname.Key;
                        value = _parent.getValue(cname.Key, cname.Value);
                    }
                    // With TRANSFORM_OUT the value is converted to user text by the definition of
                    // whichever name supplied it.
                    if (cname.Value == ParamReturnType.TRANSFORM_OUT && _parent.getDefinition(looked) != null)
                    {
                        value = _parent.getDefinition(looked).getElementValueForUserText(value);
                    }
                    return _parent.getDefaultMathContext().getValueElement(value);
                }
			}

			
			public bool hasValue(String name)
			{
				// A value counts as present unless getValue returns the shared NullElement.
				return getValue(name) != ValueElement.NullElement;
			}
			
			/// <summary>
			/// The field is looked up under the prefix first and then at top level, and nothing
			/// happens when neither has a definition. A null value, or one without a string form,
			/// deletes the field. Numbers are constrained and stored without validation; other
			/// values are constrained here and stored with validation, which constrains again and
			/// refuses calculated fields.
			/// </summary>
			public void setValue(String name, ValueElement value)
			{
				String full = _prefix + name;
				IBaseFieldInfo ci = _parent.getDefinitionOld(full);
				if (ci == null)
				{
					full = name;
					ci = _parent.getDefinitionOld(full);
				}
				if (ci!= null)
				{
					if (value == null || !value.hasStringValue(this))
					{
						(_parent as ParamsHolder).deleteValue(full);
					}
					else
					{
						if (value.hasDoubleValue(this))
						{
							_parent.setValue(full, ci.applyMainValueConstraints(value.getDoubleValue(this), this, true), false, false);
						}
						else
						{
							_parent.setValue(full, ci.applyMainValueConstraints(value.getStringValue(this), this, true), true, false);
						}
                        
                    }
				}
			}
			
			/// <summary>
			/// Same lookup order as the ValueElement overload; null deletes, other text is
			/// constrained and stored without validation.
			/// </summary>
			public void setValue(String name, String value)
			{
				String full = _prefix + name;
				IBaseFieldInfo ci = _parent.getDefinitionOld(full);
				if (ci == null)
				{
					full = name;
					ci = _parent.getDefinitionOld(full);
				}
				if (ci != null)
				{
					if (value == null)
					{
						(_parent as ParamsHolder).deleteValue(full);
					}
					else
					{
						_parent.setValue(full, ci.applyMainValueConstraints(value, this, true), false, false);
					}
				}
			}
			
			/// <summary>
			/// NaN deletes the field; any other number is constrained and stored without
			/// validation.
			/// </summary>
			public void setValue(String name, double value)
			{
				String full = _prefix + name;
				IBaseFieldInfo ci = _parent.getDefinitionOld(full);
				if (ci == null)
				{
					full = name;
					ci = _parent.getDefinitionOld(full);
				}
				if (ci != null)
				{
					if (Double.IsNaN(value))
					{
						(_parent as ParamsHolder).deleteValue(full);
					}
					else
					{
						_parent.setValue(full, ci.applyMainValueConstraints(value, this, true), false, false);
					}
				}
			}
			
			/// <summary>
			/// Deletes at the prefixed path when it has a definition, else at the top-level path;
			/// does nothing when neither has one.
			/// </summary>
			public void unsetValue(String name)
			{
				String full = _prefix + name;
				IBaseFieldInfo ci = _parent.getDefinitionOld(full);
				if (ci == null)
				{
					full = name;
					ci = _parent.getDefinitionOld(full);
				}
				if (ci != null)
				{
					(_parent as ParamsHolder).deleteValue(full);
				}
			}
			
			public String getPrefix() 
			{
				return _prefix;
			}


			/// <summary>
			/// The template for the prefix is looked up on the first call and kept for later calls.
			/// The operation goes to the holder's helper with that template; without a parent or
			/// helper the result is null.
			/// </summary>
			public virtual ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] ops, IContext context)
			{
				if (_parent != null && _parent.getHelper() != null) {
                    if (_configTemplate == null)
                        _configTemplate = _parent.getTemplateFromName(_prefix);
					return _parent.getHelper().DoContextOperation(operatorInfo, ops, context, _configTemplate);
				} else {
					return null;
				}
			}

            /// <summary>
            /// Formulas fall back to the holder's default context as their base.
            /// </summary>
            public com.zalrenex.parser.IContext getBaseContext()
            {
                return _parent.getDefaultMathContext();
            }

            public MathParser getMathParser()
            {
                // The parser is shared with the default context rather than held here.
                return _parent.getDefaultMathContext().getMathParser();
            }
        }
	}
}
