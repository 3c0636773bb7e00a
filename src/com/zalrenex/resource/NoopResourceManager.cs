/*
 * Overrides the lookup members of ResourceManager so that nothing is loaded: strings, objects,
 * resource sets and the set type come back null, the base name and resource file name are empty,
 * and IgnoreCase stays false.
 */
using System;
using System.Resources;
using System.Globalization;

namespace com.zalrenex.resource
{
    /// <summary>
    /// A resource manager that translates nothing but always returns null.
    /// </summary>
    public class NoopResourceManager : ResourceManager
    {
        public NoopResourceManager() : base() { }

        public override object GetObject(string name)
        {
            return null;
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            return null;
        }

        protected override string GetResourceFileName(CultureInfo culture)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gives null rather than an empty set, so callers that enumerate the result have to check
        /// for null.
        /// </summary>
        public override ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            return null;
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            return null;
        }

        public override void ReleaseAllResources()
        {
        }

        public override Type ResourceSetType
        {
            get { return null;  }
        }

        public override string BaseName
        {
            get { return "";  }
        }

        public override bool IgnoreCase
        {
            get { return false; }
            // The setter discards the value, so case-insensitive lookup cannot be switched on; a
            // FilteredResourceManager wrapping this manager therefore matches its prefix
            // case-sensitively.
            set { }
        }

        public override string GetString(string name)
        {
            return null;
        }

        public override string GetString(string name, CultureInfo culture)
        {
            return null;
        }
    }
}
