/*
 * Adapts a ResourceManager to ITranslationProvider by passing each key and culture straight to its
 * GetString, with no fallback and no exception handling. The constructor is private, so instances
 * come only from the static factories.
 */
using System.Globalization;
using System.Resources;
using System.Text;

namespace com.zalrenex {
    public class TranslationProviderFromResource : ITranslationProvider {
        public static TranslationProviderFromResource fromResource(ResourceManager resourceManager) {
            return new TranslationProviderFromResource(resourceManager);
        }
        /// <summary>
        /// A null array gives null; otherwise each manager gets its own provider at the same index,
        /// and a null entry is wrapped as it is.
        /// </summary>
        public static TranslationProviderFromResource[] fromResources(ResourceManager[] resourceManagers) {
            if (resourceManagers == null) {
                return null;
            }
            TranslationProviderFromResource[] asOut = new TranslationProviderFromResource[resourceManagers.Length];
            for (int i = 0; i < resourceManagers.Length; i++) {
                asOut[i] = new TranslationProviderFromResource(resourceManagers[i]);
            }
            return asOut;
        }

        private ResourceManager _resourceManager;
        private TranslationProviderFromResource(ResourceManager resourceManager) {
            _resourceManager = resourceManager;
        }
        public string getTranslation(string key, CultureInfo culture) {
            return _resourceManager.GetString(key, culture);
        }

        public ResourceManager GetResourceManager() {
            return _resourceManager;
        }
    }
}
