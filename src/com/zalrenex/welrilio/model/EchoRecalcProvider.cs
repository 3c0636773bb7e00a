/*
 * Base class for providers that turn files in the executable's directory into EchoRecalc
 * instances. A subclass gives the file pattern and loads one file in treatEchoRecalcFile. It then
 * hands the assembly to addFromAssembly, which records each recalculator under "name.TypeName"
 * with the file's date. Lookups and error queries read that table and _echoRecalcsErrors, and the
 * retreat flag forces a rescan first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;

namespace com.zalrenex.welrilio.model {
    public abstract class EchoRecalcProvider {
        protected static readonly string CALC_NAME = "SensorCalc";

        /// <summary>
        /// A key is either a bare file name, holding null or a placeholder with no recalculator, or
        /// "name.TypeName", holding the file date and the instance.
        /// </summary>
        protected Dictionary<string, Doublet<DateTime, EchoRecalc>> _availableEchoRecalcs = new Dictionary<string, Doublet<DateTime, EchoRecalc>>();
        protected Dictionary<string, Exception> _echoRecalcsErrors = new Dictionary<string, Exception>();

        public abstract string getFilesName();

        /// <summary>
        /// Scans when asked to or when the table is empty. The returned keys include bare file
        /// names as well as "name.TypeName" entries.
        /// </summary>
        public IEnumerable<string> getAvailableEchoRecalcNames(bool retreat) {
            if (retreat || _availableEchoRecalcs.Count == 0) {
                treatAvailableEchoRecalcFiles();
            }
            return _availableEchoRecalcs.Keys;
        }

        public bool hasEchoRecalc(bool retreat) {
            if (retreat || _availableEchoRecalcs.Count == 0) {
                treatAvailableEchoRecalcFiles();
            }
            return _availableEchoRecalcs.Count > 0;
        }

        /// <summary>
        /// Matches the bare name or any key starting with "name.", taking the first one the
        /// dictionary enumerates.
        /// </summary>
        protected Doublet<DateTime, EchoRecalc> findFirstStarting(string name) {
            foreach (KeyValuePair<string, Doublet<DateTime, EchoRecalc>> kv in _availableEchoRecalcs) {
                if(kv.Key.StartsWith(name + ".") || kv.Key == name) {
                    return kv.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// With a null name, the first key holding a recalculator is used. Otherwise the key must
        /// match exactly, so a bare file name returns null, because it maps to null once types were
        /// loaded.
        /// </summary>
        public EchoRecalc getEchoRecalc(string s) {
            if(_availableEchoRecalcs.Keys.Count == 0) {
                return null;
            }
            if (s == null) {
                foreach (KeyValuePair<string, Doublet<DateTime, EchoRecalc>> kv in _availableEchoRecalcs) {
                    if (kv.Value != null && kv.Value.Value != null) {
                        s = kv.Key;
                        break;
                    }
                }
                if (s == null) {
                    return null;
                }
            }
            if (!_availableEchoRecalcs.TryGetValue(s, out Doublet<DateTime, EchoRecalc> echoNormalResult)) {
                return null;
            }
            if (echoNormalResult == null || echoNormalResult.Value == null) {
                return null;
            }
            return echoNormalResult.Value;
        }

        /// <summary>
        /// Looks at keys ending with "." plus the object's type name. Such a key with no instance,
        /// or with a different instance as after a reload, counts as changed.
        /// </summary>
        public bool hasChanged(EchoRecalc er, bool retreat) {
            if (retreat) {
                treatAvailableEchoRecalcFiles();
            }
            foreach (KeyValuePair<string, Doublet<DateTime, EchoRecalc>> kv in _availableEchoRecalcs) {
                if (kv.Key.EndsWith("." + er.GetType().Name)) {
                    if (kv.Value.Value == null) {
                        return true;
                    }
                    if (kv.Value.Value != er) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A null name takes the first key in the table. Null is returned when no error is stored,
        /// or when the last load of that name cleared it.
        /// </summary>
        public Exception getEchoRecalcError(string s) {
            Exception e = null;
            if (s == null) {
                foreach (string key in _availableEchoRecalcs.Keys) {
                    s = key;
                    break;
                }
            }
            if (s == null) {
                return null;
            }
            _echoRecalcsErrors.TryGetValue(s, out e);
            return e;
        }

        public void treatAvailableEchoRecalcFiles() {
            string[] dlls = Directory.GetFiles(LocalDirectory.ExecutablePathOnly, getFilesName());
            foreach (string dll in dlls) {
                treatEchoRecalcFile(dll);
            }
        }

        public abstract bool treatEchoRecalcFile(string fileName);
        
        /// <summary>
        /// Creates each concrete EchoRecalc type through its parameterless constructor. If a step
        /// throws, the exception is stored under the name and instances created before it stay.
        /// Once at least one is added, the bare name key is set to null. Returns the count, or 0
        /// for a null assembly.
        /// </summary>
        protected int addFromAssembly(Assembly assembly, string name, DateTime fileDate) {
            if (assembly != null) {
                int ajoute = 0;
                try {
                    Type[] types = assembly.GetTypes();
                    if (types != null && types.Length > 0) {
                        foreach (Type type in types) {
                            if (!type.IsAbstract && typeof(EchoRecalc).IsAssignableFrom(type)) {
                                EchoRecalc ers = (EchoRecalc)type.GetConstructor(Type.EmptyTypes).Invoke(null);
                                _availableEchoRecalcs[name + "." + type.Name] = new Doublet<DateTime, EchoRecalc>(fileDate, ers);
                                ajoute++;
                            }
                        }
                    }
                } catch (Exception ex) {
                    _echoRecalcsErrors[name] = ex;
                }
                if (ajoute > 0) {
                    _availableEchoRecalcs[name] = null;
                }
                return ajoute;
            }
            return 0;
        }
    }
}
