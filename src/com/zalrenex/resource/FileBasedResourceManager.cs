using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace com.zalrenex.resource {
    /// <summary>
    /// Resource manager reading one file per culture from a directory. The file name comes from
    /// the file format, where {{resource}} is the resource name and {{culture}} the culture name
    /// (empty for the neutral file: "units-.ini"). A path starting with "res:" names embedded
    /// resources of the loaded assemblies instead of a directory.
    /// A culture without its own file falls back to its parents, down to the neutral file.
    /// </summary>
    public abstract class FileBasedResourceManager : ResourceManager {
        protected string _name;
        protected string _path;
        protected string _fileFormat;
        private Dictionary<string, ResourceSet> _sets = new Dictionary<string, ResourceSet>();

        protected FileBasedResourceManager(string name, string path, string fileformat) {
            _name = name;
            _path = path;
            _fileFormat = fileformat;
        }

        public string Path {
            get { return _path; }
        }

        public override string BaseName {
            get { return _name; }
        }

        protected override string GetResourceFileName(CultureInfo culture) {
            return _fileFormat.Replace("{{resource}}", _name ?? "").Replace("{{culture}}", culture == null ? "" : culture.Name);
        }

        /// <summary>
        /// Included resource names of the neutral file (its ":include" section), or null.
        /// </summary>
        public List<string> getIncludes() {
            SimpleResourceSet set = InternalGetResourceSet(CultureInfo.InvariantCulture, true, false) as SimpleResourceSet;
            return set == null ? null : set.includes;
        }

        public override ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents) {
            return InternalGetResourceSet(culture, createIfNotExists, tryParents);
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents) {
            if (culture == null) {
                culture = CultureInfo.CurrentUICulture;
            }
            ResourceSet set;
            lock (_sets) {
                if (!_sets.TryGetValue(culture.Name, out set) && createIfNotExists) {
                    string fileName = GetResourceFileName(culture);
                    if (_path != null && _path.StartsWith("res:")) {
                        set = createFromAssemblies(_path.Substring(4).Replace('/', '.').Replace('\\', '.') + "." + fileName);
                    } else {
                        string file = System.IO.Path.Combine(_path ?? "", fileName);
                        if (File.Exists(file)) {
                            set = InternalCreateResourceSet(file);
                        }
                    }
                    // a missing file is remembered too, as null
                    _sets[culture.Name] = set;
                }
            }
            if (set == null && tryParents && !culture.Equals(CultureInfo.InvariantCulture)) {
                return InternalGetResourceSet(culture.Parent, createIfNotExists, true);
            }
            return set;
        }

        protected virtual ResourceSet InternalCreateResourceSet(string resourceFileName) {
            return (ResourceSet)Activator.CreateInstance(ResourceSetType, new object[] { resourceFileName });
        }

        private ResourceSet createFromAssemblies(string resourceName) {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                if (a.IsDynamic) {
                    continue;
                }
                Stream s = a.GetManifestResourceStream(resourceName);
                if (s != null) {
                    return (ResourceSet)Activator.CreateInstance(ResourceSetType, new object[] { s });
                }
            }
            return null;
        }

        public override string GetString(string name) {
            return GetString(name, null);
        }

        public override string GetString(string name, CultureInfo culture) {
            return GetObject(name, culture) as string;
        }

        public override object GetObject(string name) {
            return GetObject(name, null);
        }

        /// <summary>
        /// The culture's own file first, then each parent culture's file.
        /// </summary>
        public override object GetObject(string name, CultureInfo culture) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            for (CultureInfo c = culture ?? CultureInfo.CurrentUICulture; ; c = c.Parent) {
                ResourceSet set = InternalGetResourceSet(c, true, false);
                if (set != null) {
                    object o = set.GetObject(name, IgnoreCase);
                    if (o != null) {
                        return o;
                    }
                }
                if (c.Equals(CultureInfo.InvariantCulture)) {
                    return null;
                }
            }
        }

        public override void ReleaseAllResources() {
            lock (_sets) {
                foreach (ResourceSet set in _sets.Values) {
                    if (set != null) {
                        set.Close();
                    }
                }
                _sets.Clear();
            }
        }
    }
}
