/*
 * Looks up translated strings across an ordered list of resource managers and stops at the first
 * one that returns a non-null value. AddResourceManager appends managers, and for a
 * SimpleResourceManager it also appends the managers that resolveIncludesIfNeeded(true) reports,
 * so the search order is insertion order with each manager followed by its includes. GetString
 * passes the key to StringUtilities.getTranslation with this object as its only provider.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using com.zalrenex.resource;

namespace com.zalrenex {
    /// <summary>
    /// advanced resource manager
    /// </summary>
    public class AdvancedResourceManager : NoopResourceManager, ITranslationProvider {
        protected ITranslationProvider[] asTab;
        List<ResourceManager> resourceMan=new List<ResourceManager>();
        

        private CultureInfo resourceCulture;
        public AdvancedResourceManager(ResourceManager rscm) {
            // One-element provider array holding only this instance; GetString passes it to
            // StringUtilities.getTranslation.
            asTab = new ITranslationProvider[] { this };
            AddResourceManager(rscm);
        }

        public void AddResourceManager(ResourceManager rscm) {
            resourceMan.Add(rscm);
            // Included managers go right after the manager that includes them, so for A including
            // B and C the search order is A, B, C.
            if (rscm is SimpleResourceManager) {
                List<SimpleResourceManager> other = ((SimpleResourceManager)rscm).resolveIncludesIfNeeded(true);
                if (other != null) {
                    foreach (ResourceManager ro in other) {
                        resourceMan.Add(ro);
                    }
                }
            }
        }

        public override string GetString(string name) {
            return GetString(name, null);
        }
        public override string GetString(string name, CultureInfo culture) {
            return StringUtilities.getTranslation(name, null, culture, asTab);
        }

        public string getTranslation(string key, CultureInfo culture) {
            CultureInfo localCulture = culture;
            if (localCulture != null) {
                foreach (ResourceManager rm in resourceMan) {
                    // A manager that throws for this key is skipped and the search goes on, so
                    // only a null from every manager gives null.
                    try {
                        string s = rm.GetString(key, localCulture);
                        if (s != null) {
                            return s;
                        }
                    } catch {
                    }
                }
            } else {
                // don't wanna throw an argument exception about culture
                foreach (ResourceManager rm in resourceMan) {
                    try {
                        string s = rm.GetString(key);
                        if (s != null) {
                            return s;
                        }
                    } catch {
                    }
                }
            }
            return null;
        }
    }
}
