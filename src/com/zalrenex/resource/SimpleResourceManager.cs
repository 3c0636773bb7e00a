/*
 * Loads translations from .ini files. SimpleResourceReader parses a stream with IniParser into a
 * flat name-to-text dictionary and collects the values of the ":include" section;
 * SimpleResourceSet copies that include list after its base constructor has run.
 * SimpleResourceManager instances are shared per normalized path through a static cache filled by
 * getOrCreate, and resolveIncludes follows include entries to further managers relative to the
 * manager's Path.
 */
using com.zalrenex.parser;
using System;
using System.Resources;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using com.zalrenex.resource;

namespace com.zalrenex.resource{
    public class SimpleResourceSet : ResourceSet
    {
        public List<string> includes;
        /// <summary>
        /// The file opened here is closed by the reader's Close or Dispose.
        /// </summary>
        public SimpleResourceSet(string filename) : base (new SimpleResourceReader(File.OpenRead(filename)))
        {
            includes = ((SimpleResourceReader)Reader).includes;
        }

        public SimpleResourceSet(Stream stream) : base(new SimpleResourceReader(stream))
        {
            includes = ((SimpleResourceReader)Reader).includes;
        }

        public override Type GetDefaultReader()
        {
            return typeof(SimpleResourceReader);
        }
    }

    public class SimpleResourceReader : IResourceReader
    {
        private Stream _stream;
        /// <summary>
        /// Null until GetEnumerator has run, and left null when there is no :include section.
        /// </summary>
        public List<string> includes;
        public SimpleResourceReader(Stream stream)
        {
            _stream = stream;
        }

        public void Close() {
            if (_stream != null)
                _stream.Close();
        }

        /// <summary>
        /// The StreamReader disposes the stream, so the reader can be enumerated only once.
        /// Commented values and names starting with '#' or ';' are dropped, and since keys ignore
        /// the section, a name found in two sections keeps whichever text is visited last.
        /// </summary>
        public IDictionaryEnumerator GetEnumerator()
        {
            Dictionary<string, string> retDictionary = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(_stream, Encoding.UTF8))
            {
                IniParser parser = new IniParser();
                parser.AllowLineComments = false; // compatible with non-file based supplied resources
                parser.AllowValuesRedefinition = true;
                parser.ReadIniFile(reader, false);

                foreach (IniSection section in parser.Sections.Values){
                    if (!section.Name.StartsWith(":")) { // skip special sections for including file and settings on how to use this .ini
                        foreach (IniValue value in section.Keys.Values)
                        {
                            if (!value.Commented && !value.Name.StartsWith("#") && !value.Name.StartsWith(";"))
                                retDictionary[value.Name] = value.Value;
                        }
                    }
                }
                // Only the values of :include are kept; its key names do not matter.
                IniSection includeSection = parser.getSection(":include");
                if (includeSection != null)
                {
                    includes = new List<string>();
                    foreach (IniValue value in includeSection.Keys.Values){
                        includes.Add(value.Value);
                    }
                }

            }
            return retDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            if (_stream != null)
                _stream.Dispose();
        }
    }

    public class SimpleResourceManager : FileBasedResourceManager
    {
        /// <summary>
        /// Null until resolved and also when there are no includes, in which case
        /// resolveIncludesIfNeeded resolves again on every call.
        /// </summary>
        protected List<SimpleResourceManager> _resolvedIncludes;

        /// <summary>
        /// Keyed by the normalized path, so equal paths give the same instance to every caller.
        /// </summary>
        private static Dictionary<string, SimpleResourceManager> allResourceManager = new Dictionary<string, SimpleResourceManager>();
        const string defaultFileFormat = "lang\\{{resource}}-{{culture}}.ini";
        const string defaultPath = "";

        // Managers are cached by their resolved path.
        public static SimpleResourceManager get(string name, string dir, bool createIfMissing)
        {
            return getOrCreate(System.IO.Path.Combine(dir, name), createIfMissing);
        }

        protected static SimpleResourceManager getOrCreate(string path, bool createIfMissing) {
            SimpleResourceManager manager = null;

            // The order of these steps matters. "x\config" becomes "x", but "x\config\" only loses
            // its trailing slash. A leading "/" is taken relative to the executable's directory
            // where "/" is not the directory separator (on Unix it starts an absolute path).
            if (path.EndsWith("\\config"))
            {
                path = path.Substring(0, path.Length - 7);
            }
            if (path.EndsWith("\\"))
            {
                path = path.Substring(0, path.Length - 1);
            }
            if (path.StartsWith("/") && System.IO.Path.DirectorySeparatorChar != '/')
            {
                path = System.IO.Path.Combine(LocalDirectory.ExecutablePathOnly, path.Substring(1));
            }
            // Looked up only after normalizing, so "x\config" and "x\" share the entry for "x".
            if (allResourceManager.TryGetValue(path, out manager))
            {
                return manager;
            }

            if (!createIfMissing)
            {
                return manager;
            }

            string name = null;
            string loadPath = path;
            // A directory loads the resource "config" inside it; a path P with a file "P-.ini"
            // loads the resource named after P's last segment from its parent, e.g. "lang\app"
            // gives name "app" and path "lang". Other paths get a manager, with a null name, only
            // when they start with "res:".
            if (Directory.Exists(path))
            {
                name = "config";
            }
            else if (File.Exists(path + "-.ini"))
            {
                name = System.IO.Path.GetFileName(path);
                loadPath = System.IO.Path.GetDirectoryName(path);
            }
            else if (!path.StartsWith("res:"))
                return null;

            manager = new SimpleResourceManager(name, loadPath, "{{resource}}-{{culture}}.ini");
            // Cached under the normalized path, not loadPath.
            allResourceManager[path] = manager;
            return manager;
        }

        public List<SimpleResourceManager> resolveIncludes(bool recursive)
        {
            // Unlike resolveIncludesIfNeeded, always recomputes and replaces the cached list.
            _resolvedIncludes = resolveIncludes(new List<SimpleResourceManager>(), recursive);
            return _resolvedIncludes;
        }

        public List<SimpleResourceManager> resolveIncludesIfNeeded(bool recursive)
        {
            if (_resolvedIncludes != null)
                return _resolvedIncludes;
            _resolvedIncludes = resolveIncludes(new List<SimpleResourceManager>(), recursive);
            return _resolvedIncludes;
        }

        /// <summary>
        /// Includes already in ret are neither added nor visited again, which ends include cycles,
        /// although this manager itself can be added when an include leads back to it. Recursive
        /// calls fill ret in place, and their null result, given when a manager has no includes, is
        /// ignored.
        /// </summary>
        protected List<SimpleResourceManager> resolveIncludes(List<SimpleResourceManager> ret, bool recursive){
            List<string> includes = getIncludes();
            if (includes == null)
                return null; // no resolved includes.
            if (ret == null)
                ret = new List<SimpleResourceManager>();

            foreach (string subresource in includes){
                try
                {
                    SimpleResourceManager manager = null;
                    // Includes that are neither a directory, a "-.ini" file nor a "res:" path give
                    // null and are skipped; an exception from one include is swallowed so the rest
                    // still resolve.
                    manager = getOrCreate(System.IO.Path.Combine(this.Path, subresource),true);
                    if (manager != null && !ret.Contains(manager)){
                        ret.Add(manager);
                        if (recursive)
                            manager.resolveIncludes(ret, true);
                    }
                }
                catch
                {
                }
            }
            return ret;
        }

        protected SimpleResourceManager(string name, string path, string fileformat) : base (name,path,fileformat) { }
        protected SimpleResourceManager(string name) : base(name, "", defaultFileFormat) { }

        /// <summary>
        /// Names SimpleResourceSet as the set type, so sets are read in the .ini format.
        /// </summary>
        public override Type ResourceSetType
        {
            get
            {
                return typeof(SimpleResourceSet);
            }
        }

        protected override System.Resources.ResourceSet InternalCreateResourceSet(string resourceFileName)
        {
            return base.InternalCreateResourceSet(resourceFileName);
        }
    }
}
