/*
 * Provides translation lookups. A shared Default instance searches an ordered list of resource
 * managers and then a list of extra providers, and answers with a fallback value when nothing is
 * found. Names that fail every lookup are kept in memory and appended from time to time to
 * noTranslations.txt beside the executable. That file is loaded at construction, so those names
 * get the fallback at once in later runs. Public lookups go through StringUtilities.getTranslation
 * with this instance as the only provider, and its ITranslationProvider implementation is
 * getTranslationBase. A lock object guards the missing-name sets and the per-manager failure
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using com.zalrenex.resource;
using com.zalrenex.parser;

namespace com.zalrenex
{
    public class TranslationManager : NoopResourceManager, ITranslationProvider {
        static protected TranslationManager _default=new TranslationManager();
        static public TranslationManager Default {
            get {
                return _default;
            }
        }

        /// <summary>
        /// Cultures the user can choose. The data folder holds their texts: translation-fr.ini, and
        /// the neutral translation-.ini (English) that every culture falls back to.
        /// </summary>
        public static readonly string[] PossibleCultures = { "en", "fr" };

        /// <summary>
        /// Time of the last save of missing names; initNeverExists sets it three minutes back so a
        /// save can happen soon after the first misses.
        /// </summary>
        protected DateTime _neverExistsTranslationsLastSaved = DateTime.Now;// either the minute, or the last save will set the value
        /// <summary>
        /// Names known to be missing, loaded from noTranslations.txt or merged in when a save runs;
        /// it holds the empty name from construction on, so that name always gets the fallback.
        /// </summary>
        protected HashSet<string> _neverExistsTranslations = new HashSet<string>();
        protected int _neverExistsTranslationsSaved = 0;
        protected DateTime _lastNeverExistsAdded;
        public List<ITranslationProvider> _extraProviders = new List<ITranslationProvider>();
        /// <summary>
        /// For each resource manager, the names whose lookup threw; that manager is skipped for
        /// those names, while a manager that merely returns null is asked again next time.
        /// </summary>
        private Dictionary<ResourceManager,List<string>> _notExistingTranslations=new Dictionary<ResourceManager, List<string>>();
        protected object _lockNeverExists = new object();
        /// <summary>
        /// Names found missing in this run and not yet written to the file; they already
        /// short-circuit lookups just like the loaded set.
        /// </summary>
        protected HashSet<string> _neverExistsTranslationsAdded = new HashSet<string>();
        
        protected ITranslationProvider[] asTab;
        public TranslationManager() {
            initNeverExists();
            asTab = new ITranslationProvider[] { this };
        }

        public List<ITranslationProvider> getExtraTranslationProviders() {
            return _extraProviders;
        }

        private List<ResourceManager> resourceMan;
        public List<ResourceManager> ResourceManagers {
            get { 
                if (resourceMan==null){
                    List<ResourceManager> lo=new List<ResourceManager>();
                    resourceMan=lo;
               }
                return resourceMan;
           }
        } 

        /// <summary>
        /// 
        /// return true if this resource manager has been inserted at his top,
        /// false if it as been added or if it was already on top

        public bool InsertResourceManager(ResourceManager rm) {
            if (rm==null) {
               return false;
            }
            // Moves or places rm at the front: for [A, B, C], inserting C gives [C, A, B] and
            // returns true, a new D also returns true, and A when already first returns false with
            // no change.
            int index=ResourceManagers.IndexOf(rm);
            if (index == 0) {
                return false;
            }
            if (index>0) {
                ResourceManagers.RemoveAt(index);
            }
            ResourceManagers.Insert(0,rm);
            return true;
        }

        /// <summary>
        /// Add a ResourceManager. If it already part of the list, do not add it a second time
        /// return true if added, or false is already part of the list
        /// </summary>
        /// <param name="rm"></param>
        /// <returns></returns>
        public bool AddResourceManager(ResourceManager rm) {
            if (rm == null) {
                return false;
            }
            // Duplicates are found with IndexOf, so the same instance is never listed twice.
            if (ResourceManagers.IndexOf(rm) < 0) {
                ResourceManagers.Add(rm);
                return true;
            }
            return false;
        }

        private CultureInfo resourceCulture;

        /// <summary>
        /// culture used for translations, get or set
        /// </summary>
        public CultureInfo Culture {
            set {resourceCulture=value;}
            get {return resourceCulture;}
        }

        public List<String> getEnumTranslation(Type enumType ) {
            List<String> mylist=new List<string>();
            String enumTypeName=enumType.Name;
            foreach (String n in Enum.GetNames(enumType)) {
                // Each key is the enum type name, an underscore and the member name, with the
                // member name as fallback: member Red of enum Color looks up "Color_Red" and falls
                // back to "Red".
                mylist.Add(getTranslation(enumTypeName + "_" + n, n));
            }
            return mylist;
        }

        public List<TranslatedValue<Object>> getEnumTranslatedValues(Type enumType) {
            List<TranslatedValue<Object>> mylist = new List<TranslatedValue<Object>>();
            String enumTypeName = enumType.Name;
            foreach (String n in Enum.GetNames(enumType)) {
                // Each item keeps the parsed enum value and has its text forced, so later reads of
                // Translation make no further lookup.
                mylist.Add(new TranslatedValue<Object>(Enum.Parse(enumType, n)).translate(getTranslation(enumTypeName + "_" + n, n)));
            }
            return mylist;
        }

		public override string GetString(string name) {
            return t(name);
        }
		
        public override string GetString(string name, CultureInfo culture){
            return StringUtilities.getTranslation(name, null,culture, asTab);
		}

      

        public string t(string name){
            return getTranslation(name, null);
		}

        public string tf(string name, params object[] p) {
            string value = getTranslation(name, null);
            // A missing key returns null unformatted, so callers get null rather than the
            // exception String.Format throws for a null format.
            if (value != null) {
                value = String.Format(value, p);
            }
            return value;
        }

        public string t(string name, string elsevalue){
            return getTranslation(name, elsevalue);
		}

        /// <summary>
        /// 
        /// Get an internationalised string for this key
        /// If the translation file for the current culture is not found, and the key is not found in the current list of ressource managers
        /// returns null. No need to perform me with result of my own call
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string getTranslation(string name) {
            return getTranslation(name,null);
        }

        public string getTranslation(string name, string elseValue) {
            string ret=StringUtilities.getTranslation(name, elseValue, this.resourceCulture, asTab);
            return ret;
        }

        public string getTranslation(string name, string elseValue,CultureInfo culture) {
            return StringUtilities.getTranslation(name,elseValue, culture, asTab);
        }

        public string getTranslationBase(string name, string elseValue,CultureInfo culture) {
            try {
                // Writes pending missing names to the file first, when the timing rules in
                // savedNeverExists allow it.
                savedNeverExists();
                lock (_lockNeverExists) {
                    // Known-missing names return elseValue at once without asking any manager or
                    // extra provider; a name in either set stays unresolved for the life of this
                    // instance, even if a manager holding it is added later.
                    if (_neverExistsTranslations.Contains(name)) {
                        // we've never seen this translation, it doesn't exists and never will
                        return elseValue;
                    }
                    if (_neverExistsTranslationsAdded.Contains(name)) {
                        return elseValue;
                    }
                }

                List<string> alreadyDone = null;
                // An explicit culture wins over the Culture property; when both are null the
                // managers are called without a culture.
                CultureInfo localCulture = culture != null ? culture : this.resourceCulture;
                if (localCulture != null) {
                    foreach (ResourceManager rm in ResourceManagers) {
						if(!(rm==null)){
							bool skip;
							lock (_lockNeverExists) {
								// TryGetValue also resets alreadyDone to null for a manager that
								// has no list, so the catch below creates a new list for that
								// manager instead of reusing the previous manager's list.
								skip = _notExistingTranslations.TryGetValue(rm, out alreadyDone) && alreadyDone.Contains(name);
							}
							if (rm==null || !skip) {
								try {
									String ret = rm.GetString(name, localCulture);
									if (ret != null) {
										return ret;
									}
								} catch {
									// Only an exception marks the name as failed for this manager;
									// later lookups of that name skip the manager.
									lock (_lockNeverExists) {
										if (alreadyDone==null) {
											_notExistingTranslations[rm]=alreadyDone=new List<string>();
										}
										alreadyDone.Add(name); 
									}
								}
							}
						}
                    }
                } else {
                    // don't wanna throw an argument exception about culture
                    foreach (ResourceManager rm in ResourceManagers) {
						if(!(rm==null)){
							bool skip;
							lock (_lockNeverExists) {
								skip = _notExistingTranslations.TryGetValue(rm, out alreadyDone) && alreadyDone.Contains(name);
							}
							if (rm==null || !skip) {
								try {
									String ret = rm.GetString(name);
									if (ret != null) {
										return ret;
									}
								} catch {
									lock (_lockNeverExists) {
										if (alreadyDone==null) {
											_notExistingTranslations[rm]=alreadyDone=new List<string>();
										}
										alreadyDone.Add(name); 
									}
								}
							}
						}
                    }
                }
                // Extra providers are asked after all managers, in list order, with the resolved
                // culture, which may be null.
                for (int i = 0; i < _extraProviders.Count; i++) {
                    string s = _extraProviders[i].getTranslation(name, localCulture);
                    if (s != null) {
                        return s;
                    }
                }
            } catch {
                // Any exception outside the per-manager catches ends here, and the name is then
                // treated as missing like any other miss.
                Debug.WriteLine("getTranslation() Unable to init default locale (en or fr), or erreur quelconque " + name + " " + ResourceManagers.Count + " default_locale=" + this.resourceCulture);
            }
            lock (_lockNeverExists) {
                // Reached only when nothing returned a value; the name joins the pending set and
                // its time feeds the save timing.
                _neverExistsTranslationsAdded.Add(name);
                _lastNeverExistsAdded = DateTime.Now;
            }
            return elseValue;
        }

        protected void initNeverExists() {
            try {
                if (_neverExistsTranslations.Count == 0) {
                    _neverExistsTranslationsLastSaved = DateTime.Now.AddMinutes(-3);
                    // The empty name is added before the file is opened, so it is present even
                    // when the file is missing or unreadable.
                    _neverExistsTranslations.Add("");
                    using(StreamReader sr=File.OpenText(Path.Combine(LocalDirectory.ExecutablePathOnly, "noTranslations.txt"))){
                        string line;
                        while ((line=sr.ReadLine())!=null){
                            _neverExistsTranslations.Add(line);
                        }
                    }
                    _neverExistsTranslationsSaved = _neverExistsTranslations.Count;
                }
            } catch {
                // missing file or no rights to read it
            }
        }

        protected void savedNeverExists() {
            if (_neverExistsTranslationsAdded.Count > 0) {// something to save 
                // Saves when the last save is over five minutes old, or when no name was added for
                // ten seconds and the last save is over a minute old; with the last save two
                // minutes ago, a last miss fifteen seconds ago saves, while one five seconds ago
                // waits.
                if (_neverExistsTranslationsLastSaved < DateTime.Now.AddMinutes(-5) || (_lastNeverExistsAdded < DateTime.Now.AddSeconds(-10) && (_neverExistsTranslationsLastSaved < DateTime.Now.AddMinutes(-1)))) {
                    lock (_lockNeverExists) { // save only one time
                        try {
                            _neverExistsTranslationsLastSaved = DateTime.Now;
                            using(StreamWriter sw=File.AppendText(Path.Combine(LocalDirectory.ExecutablePathOnly, "noTranslations.txt"))){
                                // Written names move into the loaded set before the pending set is
                                // cleared, so they keep short-circuiting lookups.
                                foreach(string st in _neverExistsTranslationsAdded){
                                    sw.WriteLine(st);
                                    _neverExistsTranslations.Add(st);
                                }
                                int count=_neverExistsTranslations.Count;
                                _neverExistsTranslationsAdded.Clear();
                                _neverExistsTranslationsSaved=count;
                            }
                        } catch {
                            // no rights to write the file
                        }
                    } 
                }
            }
        }
        // for in text update
        public string updatePlaceHolders(string value, IContext c) {
            if (value!=null && c!=null) {
                List<ITextExpression> te = HaackFormatter.SplitFormat(value);
                if (te!=null && te.Count>0) {
                    // A single literal part means there are no placeholders, so the text comes
                    // back unchanged; otherwise each named property is fetched from the context
                    // and substituted.
                    if ((te.Count>1) || !(te[0] is LiteralFormat)) {
                        ISimpleDic names=HaackFormatter.getFormatDictionary(te);
                        ISimpleDic sd = new SimpleDicImpl();
                        foreach(string property in names.keys()) {
                            ValueElement ve = c.getValue(property);
                            string svalue;
                            // The shared NullElement marks a missing property, which is
                            // substituted as null rather than asked for its string.
                            if (Object.ReferenceEquals(ve,ValueElement.NullElement)) {
                                svalue = null;
                            } else {
                                svalue = ve.getStringValue(null);
                            }
                            sd[property] = svalue;
                        }
                        value = HaackFormatter.HaackFormat(te, sd, UnixTimeFormatter.instance);
                        return value;
                    }
                }
            }
            return value;
        }

        #region ITranslationProvider Members

        string ITranslationProvider.getTranslation(string key, CultureInfo culture) {
            // No elseValue is passed, so this returns null when no manager or extra provider has
            // the key.
            return getTranslationBase(key, null, culture);
        }
        #endregion
    }
}
