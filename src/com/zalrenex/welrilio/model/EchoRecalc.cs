/*
 * Defines the base class for echo recalculators and a static registry of providers that find them.
 * Callers get an instance through getEchoRecalc. They give it a capability set with
 * setConfiguration, which runs the subclass's initConfiguration. They then read getDistance or
 * getHeight, both of which run treatEcho. The provider list is shared by all callers and is filled
 * on the first lookup. While _verboseLevel is non-zero, treatEcho implementations can collect
 * curves, texts and values in _extras through the add methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace com.zalrenex.welrilio.model {
    public abstract class EchoRecalc {
        protected List<object> _extras;
        protected int _verboseLevel;
        protected IUsCapabilities _config;

        /// <summary>
        /// Echo filter bytes handed in by setConfiguration; this starts as an empty array rather
        /// than null.
        /// </summary>
        public byte[] EchoFilter = new byte[0];

        public abstract EchoRecalcResult treatEcho(EchoInfo echoInfo);
        public abstract void initConfiguration();

        /// <summary>
        /// Shared by every caller in the process and walked in the order of addition;
        /// addDefaultProviders adds the two built-in providers before any found in DLLs.
        /// </summary>
        private static List<EchoRecalcProvider> _providers = new List<EchoRecalcProvider>();

        /// <summary>
        /// Runs only while the list is empty, so the scan happens once. A provider registered
        /// through addProvider before the first lookup makes the count non-zero, and the built-in
        /// providers are then never added. Each DLL matching the pattern is loaded, and every
        /// concrete EchoRecalcProvider type in it is created through its parameterless constructor.
        /// If a DLL's load, type scan or construction throws, the rest of that DLL is skipped, and
        /// providers already added from it stay.
        /// </summary>
        protected static void addDefaultProviders() {
            if (_providers.Count == 0) {
                addProvider(new EchoRecalcProviderDll());
                addProvider(new EchoRecalcProviderCs());
                string[] dlls = Directory.GetFiles(LocalDirectory.ExecutablePathOnly, "*EchoRecalcProvider*.dll");
                foreach (string dll in dlls) {
                    try {
                        Type[] types = Assembly.LoadFile(dll).GetTypes();
                        if (types != null && types.Length > 0) {
                            foreach (Type type in types) {
                                if (!type.IsAbstract && typeof(EchoRecalcProvider).IsAssignableFrom(type)) {
                                    addProvider((EchoRecalcProvider)type.GetConstructor(Type.EmptyTypes).Invoke(null));
                                }
                            }
                        }
                    } catch (Exception) {
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates are judged by Contains, that is by Equals, so the same provider object is not
        /// listed twice.
        /// </summary>
        public static void addProvider(EchoRecalcProvider provider) {
            if (!_providers.Contains(provider)) {
                _providers.Add(provider);
            }
        }

        /// <summary>
        /// Concatenates every provider's names in list order; retreat makes each provider rescan
        /// its files first.
        /// </summary>
        public static IEnumerable<string> getAvailableEchoRecalcNames(bool retreat) {
            addDefaultProviders();
            List<string> l = new List<string>();
            foreach (EchoRecalcProvider p in _providers) {
                l.AddRange(p.getAvailableEchoRecalcNames(retreat));
            }
            return l;
        }

        public static bool hasEchoRecalc(bool retreat) {
            addDefaultProviders();
            foreach (EchoRecalcProvider p in _providers) {
                if (p.hasEchoRecalc(retreat)) {
                    return true;
                }
            }
            return false;
        }

        public static bool hasChanged(EchoRecalc recalc, bool retreat) {
            foreach (EchoRecalcProvider p in _providers) {
                if (p.hasChanged(recalc, retreat)) {
                    return true;
                }
            }
            return false;
        }

        public static Exception getEchoRecalcError(string s) {
            foreach (EchoRecalcProvider p in _providers) {
                Exception e = p.getEchoRecalcError(s);
                if (e != null)
                    return e;
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null answer in provider order, or null when no provider knows the
        /// name.
        /// </summary>
        public static EchoRecalc getEchoRecalc(string s) {
            addDefaultProviders();
            foreach (EchoRecalcProvider p in _providers) {
                EchoRecalc er = p.getEchoRecalc(s);
                if (er != null)
                    return er;
            }
            return null;
        }

        public EchoRecalc setVerbose(int verbosity) {
            _verboseLevel = verbosity;
            return this;
        }

        /// <summary>
        /// _config and EchoFilter must be set before initConfiguration runs, because subclasses
        /// read both there. Returns this so the call can be chained after getEchoRecalc.
        /// </summary>
        public EchoRecalc setConfiguration(IUsCapabilities config, byte[] echoFilter) {
            _config = config;
            EchoFilter = echoFilter;
            initConfiguration();
            return this;
        }

        public bool hasConfig() {
            return _config != null;
        }

        public IUsCapabilities getConfig() {
            return _config;
        }

        /// <summary>
        /// Sets _verboseLevel to 0 so the add methods discard diagnostics during this call; the
        /// level stays 0 afterwards. A null result from treatEcho yields int.MinValue.
        /// </summary>
        public virtual int getDistance(EchoInfo echoInfo) {
            _verboseLevel = 0;
            EchoRecalcResult resultat = treatEcho(echoInfo);
            if (resultat == null) {
                return int.MinValue;
            }
            return resultat.CalculatedDistance;
        }

        /// <summary>
        /// Height is getHauteurCapteur() minus the calculated distance, e.g. 3000 - 1200 = 1800.
        /// setConfiguration must come first because _config is read here. A null treatEcho result
        /// gives int.MinValue.
        /// </summary>
        public virtual int getHeight(EchoInfo echoInfo) {
            _verboseLevel = 0;
            EchoRecalcResult resultat = treatEcho(echoInfo);
            if (resultat == null) {
                return int.MinValue;
            }
            return _config.getHauteurCapteur() - resultat.CalculatedDistance;
        }

        /// <summary>
        /// Stores an object[] of the name, an int[3] colour and a copy of curveElements, so later
        /// changes to the caller's array do not alter the stored curve.
        /// </summary>
        public void addCurve(string name, int red, int green, int blue, byte[] curveElements) {
            if (_verboseLevel == 0) {
                return;
            }
            if (_extras == null) {
                _extras = new List<object>();
            }
            _extras.Add(new object[] { name, new int[] { red, green, blue }, curveElements.Clone() });
        }

        public void addText(string text) {
            if (_verboseLevel == 0) {
                return;
            }
            if (_extras == null) {
                _extras = new List<object>();
            }
            _extras.Add(text);
        }

        public void addValue(string name, string value) {
            if (_verboseLevel == 0) {
                return;
            }
            if (_extras == null) {
                _extras = new List<object>();
            }
            _extras.Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
