/*
 * Works out where the application keeps its data and what it is called. Company name, product name
 * and product version are each read once from entry-assembly attributes, then from the
 * executable's file version info, then from the entry point's namespace, and cached in static
 * fields under one shared lock. These names build per-machine and per-user folders, which are
 * created when first asked for. getApplicationDataPath picks one of those folders, or the
 * executable's own folder, from marker files next to the executable. The base translation
 * resources are then loaded from that chosen folder.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Resources;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using com.zalrenex.resource;

namespace com.zalrenex
{
    /// <summary>
    /// shared local directory for winforms application
    /// reads from data directory or application directory something to know which one to use
    /// 
    /// mostly taken from .net framework application object
    /// </summary>
    public static class LocalDirectory
    {

        /// <summary>
        /// Cached by readBaseTranslation; it is loaded from getApplicationDataPath on first use or
        /// when a reload is forced.
        /// </summary>
        static SimpleResourceManager _baseTranslations;

        /// <summary>
        /// Win32 call used by ExecutablePath only when there is no managed entry assembly; passing
        /// nullHandleRef asks for the file name of the current process's executable.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetModuleFileName(HandleRef hModule, StringBuilder buffer, int length);
        /// <summary>
        /// Guards the lazy setup of mainType, companyName, productName, productVersion and
        /// appFileVersion, and each check-then-create of a data folder. Monitor locks are
        /// reentrant, so the properties can call each other while holding it.
        /// </summary>
        private static object internalSyncObject = new object();
        private static Type mainType;
        private static string companyName;
        private static FileVersionInfo appFileVersion;
        private static string executablePath;
        private static string productName;
        private static string productVersion;
        /// <summary>
        /// Result of getApplicationDataPath; null until the first successful call, and never
        /// cleared afterwards.
        /// </summary>
        private static string _applicationDataPath;

        /// <devdoc>
        ///     This is the null interface pointer.
        /// </devdoc>
        public static HandleRef nullHandleRef = new HandleRef(null, IntPtr.Zero);

        private static Type GetAppMainType()
        {
            lock (internalSyncObject)
            {
                // When there is no entry assembly, mainType stays null and the lookup runs again
                // on every call; callers treat null as "no main type".
                if (mainType == null)
                {
                    Assembly app = Assembly.GetEntryAssembly();
                    if (app != null)
                    {
                        // The type that declares the entry point method; its namespace and name
                        // are the last fallbacks for the company and product names.
                        mainType = app.EntryPoint.ReflectedType;
                    }
                }
            }
            return mainType;
        }

        private static string GetDataPath(string basePath)
        {
            string format = "{0}\\{1}\\{2}\\{3}";
            // These three properties take internalSyncObject themselves, so they are read before
            // the folder check.
            string cn = CompanyName;
            string pn = ProductName;
            string pv = ProductVersion;
            string dataPath = string.Format(CultureInfo.CurrentCulture, format, new object[] { basePath, cn, pn, pv });
            // The existence check and the creation happen under one lock so two threads do not
            // both try to create the folder; CreateDirectory also makes any missing parent
            // folders.
            lock (internalSyncObject)
            {
                if (!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }
            }
            return dataPath;
        }

        /// <summary>
        /// this is the default place for writing files - called in a privilege level defined by OS
        /// </summary>
        public static string LocalUserAppDataPath
        {
            get
            {
                // Per-user, non-roaming base folder; the path includes the version segment from
                // GetDataPath.
                return GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            }
        }

        /// <summary>
        /// get the app data path without the executable's name in the path but with the company name and application name
        /// </summary>
        public static string CommonAppDataPath
        {
            get
            {
                // Machine-wide base shared by all users; it has no version segment, so the folder
                // stays the same when the version changes.
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string format = "{0}\\{1}\\{2}";
                string cn = CompanyName;
                string pn = ProductName;
                string appPath = string.Format(CultureInfo.CurrentCulture, format, new object[] { basePath, cn, pn });
                lock (internalSyncObject)
                {
                    if (!Directory.Exists(appPath))
                    {
                        Directory.CreateDirectory(appPath);
                    }
                }
                return appPath;
            }
        }

        /// <summary>
        /// get the app data path with company name, product name and without the user
        /// </summary>
        public static string UserAppDataPath
        {
            get
            {
                // Roaming per-user base; like CommonAppDataPath, it uses company and product but
                // no version.
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string format = "{0}\\{1}\\{2}";
                string cn = CompanyName;
                string pn = ProductName;
                string appPath = string.Format(CultureInfo.CurrentCulture, format, new object[] { basePath, cn, pn });
                lock (internalSyncObject)
                {
                    if (!Directory.Exists(appPath))
                    {
                        Directory.CreateDirectory(appPath);
                    }
                }
                return appPath;
            }
        }

        /// <summary>
        /// when user business directory has not been selected, 
        /// 1. read from local dir 
        /// 2. read from common dir
        /// 3. read from user directory
        /// 4. read from executing dir 
        /// 
        /// specified is defaults to local to store stuff within the application, and is not an option to select anything here 
        /// </summary>
        /// <returns></returns>
        public static string getApplicationDataPath()
        {
            // Computed once; later calls return the cached path even if the marker files change.
            if (_applicationDataPath == null)
            {
                // Any exception is swallowed. If it comes before a path is assigned, null is
                // returned and the next call tries again.
                try
                {
                    // Marker files are checked in a fixed order and the first one found wins:
                    // local.dir, then common.dir, user.dir and specified.dir. Only the file's
                    // presence counts, except for specified.dir.
                    if (File.Exists(Path.Combine(ExecutablePathOnly, "local.dir")))
                    {
                        _applicationDataPath = ExecutablePathOnly;
                    }
                    else if (File.Exists(Path.Combine(ExecutablePathOnly, "common.dir")))
                    {
                        _applicationDataPath = CommonAppDataPath;
                    }
                    else if (File.Exists(Path.Combine(ExecutablePathOnly, "user.dir")))
                    {
                        _applicationDataPath = UserAppDataPath;
                    } 
                    else if (File.Exists(Path.Combine(ExecutablePathOnly, "specified.dir")))
                    {
                        // The text of specified.dir, trimmed of surrounding whitespace, is taken
                        // as the data path itself.
                        _applicationDataPath = File.ReadAllText(Path.Combine(ExecutablePathOnly, "specified.dir")).Trim();
                    }
                    // Covers no marker file, an empty specified.dir, and a path that does not
                    // exist; for example, specified.dir naming a missing folder falls back to the
                    // executable's folder.
                    if (string.IsNullOrEmpty(_applicationDataPath) || !Directory.Exists(_applicationDataPath))
                    {
                        _applicationDataPath = ExecutablePathOnly;
                    }
                }
                catch { }
            }
            return _applicationDataPath;
        }

        /// <summary>
        /// Gets the product version for the given assembly, defaulting to the application.
        /// </summary>
		public static string ProductVersion
        {
            get
            {
                lock (internalSyncObject)
                {
                    if (productVersion == null)
                    {
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm != null)
                        {
                            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                            if (attrs != null && attrs.Length > 0)
                            {
                                productVersion = ((AssemblyInformationalVersionAttribute)attrs[0]).InformationalVersion;
                            }
                        }

                        if (productVersion == null || productVersion.Length == 0)
                        {
                            productVersion = GetAppFileVersionInfo().ProductVersion;
                            if (productVersion != null)
                            {
                                productVersion = productVersion.Trim();
                            }
                        }

                        if (productVersion == null || productVersion.Length == 0)
                        {
                            productVersion = "1.0.0.0";
                        }
                    }
                }
                return productVersion;
            }
        }

        /// <summary>
        /// Cached after the first lookup. It reads the module file of the main type when that type
        /// is known, and otherwise reads ExecutablePath.
        /// </summary>
        private static FileVersionInfo GetAppFileVersionInfo()
        {
            lock (internalSyncObject)
            {
                if (appFileVersion == null)
                {
                    Type t = GetAppMainType();
                    if (t != null)
                    {
                        // Asserts read and path-discovery rights so the version lookup works when
                        // callers lack file permission; the finally block reverts the assertion.
                        new FileIOPermission(PermissionState.None) { AllFiles = FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery }.Assert();
                        try
                        {
                            appFileVersion = FileVersionInfo.GetVersionInfo(t.Module.FullyQualifiedName);
                            // Returning here skips the ExecutablePath fallback below, and the
                            // finally block still reverts the assertion.
                            return appFileVersion;
                        }
                        finally
                        {
                            CodeAccessPermission.RevertAssert();
                        }
                    }

                    appFileVersion = FileVersionInfo.GetVersionInfo(ExecutablePath);
                }
            }
            return appFileVersion;
        }

        /// <summary>
        /// Turns a possibly relative name into an absolute path while path discovery is asserted;
        /// the assertion is reverted even if GetFullPath throws.
        /// </summary>
        internal static string UnsafeGetFullPath(string fileName)
        {
            string fullPath = fileName;
            new FileIOPermission(PermissionState.None) { AllFiles = FileIOPermissionAccess.PathDiscovery }.Assert();
            try
            {
                fullPath = Path.GetFullPath(fileName);
            }
            finally
            {
                CodeAccessPermission.RevertAssert();
            }
            return fullPath;
        }

        internal static string GetLocalPath(string fileName)
        {
            // Fragment is appended because the Uri parser splits a '#' and what follows off into
            // Fragment, which LocalPath leaves out; adding it keeps that part of the path.
            Uri uri = new Uri(fileName);
            return uri.LocalPath + uri.Fragment;
        }


        /// <summary>
        /// Gets the path for the executable file that started the application, not including the executable name.
        /// </summary>
        public static string ExecutablePathOnly
        {
            get
            {
                // Folder of the executable, without the file name; getApplicationDataPath looks
                // for its marker files here and falls back to it.
                return Path.GetDirectoryName(ExecutablePath);
            }
        }

        /// <summary>
        ///  Gets the path for the executable file that started the application.
        /// </summary>
		public static string ExecutablePath
        {
            get
            {
                // The raw path is cached, but the permission check below runs on every get.
                if (executablePath == null)
                {
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly == null)
                    {
                        // The buffer holds 260 characters, and its Capacity is passed as the
                        // length limit.
                        StringBuilder sb = new StringBuilder(260);
                        GetModuleFileName(nullHandleRef, sb, sb.Capacity);
                        executablePath = UnsafeGetFullPath(sb.ToString());
                    }
                    else
                    {
                        string uri = entryAssembly.EscapedCodeBase;
                        Uri location = new Uri(uri);

                        // A file code base is turned into a local path; any other scheme keeps the
                        // URI text as the executable path.
                        if (location.Scheme == Uri.UriSchemeFile)
                        {
                            executablePath = GetLocalPath(uri);
                        }
                        else
                        {
                            executablePath = location.ToString();
                        }
                    }
                }
                Uri executablePathUri = new Uri(executablePath);
                if (executablePathUri.Scheme == Uri.UriSchemeFile)
                {
                    // Throws a security exception if the caller lacks path discovery on the
                    // executable's path; non-file URIs skip this check.
                    new FileIOPermission(FileIOPermissionAccess.PathDiscovery, executablePath).Demand();
                }
                return executablePath;
            }
        }

        /// <summary>
        /// Gets the company name for the given assembly, defaulting to the application.
        /// This will strip away the namespace from the given name if present
        /// </summary>
		public static string CompanyName
        {
            get
            {
                lock (internalSyncObject)
                {
                    // Order of fallbacks: the company attribute, then the file's CompanyName
                    // trimmed, then the first namespace segment of the main type ("com.zalrenex"
                    // gives "com"), then ProductName when the namespace is empty. If there is no
                    // main type, the name can stay null, and the lookup runs again on the next
                    // get.
                    if (companyName == null)
                    {
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm != null)
                        {
                            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                            if (attrs != null && attrs.Length > 0)
                            {
                                companyName = ((AssemblyCompanyAttribute)attrs[0]).Company;
                            }
                        }

                        if (companyName == null || companyName.Length == 0)
                        {
                            companyName = GetAppFileVersionInfo().CompanyName;
                            if (companyName != null)
                            {
                                companyName = companyName.Trim();
                            }
                        }

                        if (companyName == null || companyName.Length == 0)
                        {
                            Type t = GetAppMainType();
                            if (t != null)
                            {
                                string ns = t.Namespace;
                                if (!string.IsNullOrEmpty(ns))
                                {
                                    int firstDot = ns.IndexOf(".");
                                    if (firstDot != -1)
                                    {
                                        companyName = ns.Substring(0, firstDot);
                                    }
                                    else
                                    {
                                        companyName = ns;
                                    }
                                }
                                else
                                {
                                    // ProductName takes the same lock; that is allowed because the
                                    // lock is reentrant.
                                    companyName = ProductName;
                                }
                            }
                        }
                    }
                }
                return companyName;
            }
        }

        /// <summary>
        /// Gets the product name for the given assembly, defaulting to the application.
        /// </summary>
        public static string ProductName
        {
            get
            {
                lock (internalSyncObject)
                {
                    // Order of fallbacks: the product attribute, then the file's ProductName
                    // trimmed, then the last namespace segment ("com.zalrenex" gives "zalrenex").
                    // A namespace ending in a dot is used whole, and an empty namespace gives the
                    // type name.
                    if (productName == null)
                    {
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm != null)
                        {
                            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                            if (attrs != null && attrs.Length > 0)
                            {
                                productName = ((AssemblyProductAttribute)attrs[0]).Product;
                            }
                        }

                        if (productName == null || productName.Length == 0)
                        {
                            productName = GetAppFileVersionInfo().ProductName;
                            if (productName != null)
                            {
                                productName = productName.Trim();
                            }
                        }

                        if (productName == null || productName.Length == 0)
                        {
                            Type t = GetAppMainType();
                            if (t != null)
                            {
                                string ns = t.Namespace;
                                if (!string.IsNullOrEmpty(ns))
                                {
                                    int lastDot = ns.LastIndexOf(".");
                                    if (lastDot != -1 && lastDot < ns.Length - 1)
                                    {
                                        productName = ns.Substring(lastDot + 1);
                                    }
                                    else
                                    {
                                        productName = ns;
                                    }
                                }
                                else
                                {
                                    productName = t.Name;
                                }
                            }
                        }
                    }
                }
                return productName;
            }
        }

        /// <summary>
        /// read translation
        /// </summary>
        /// <param name="force">force a reread</param>
        /// <returns>simple resource manager</returns>
        public static SimpleResourceManager readBaseTranslation(bool force)
        {
            // Passing force reloads from the current getApplicationDataPath even when a cached
            // manager exists.
            if (force || _baseTranslations == null)
            {
                _baseTranslations = SimpleResourceManager.get("translation", getApplicationDataPath(),true);
            }
            return _baseTranslations;
        }

        /// <summary>
        /// base translation : translation stuff above this level should be added to translation modules of ones own to be nice...like plugins for textview
        /// </summary>
        public static ResourceManager BaseTranslation
        {
            get
            {
                return readBaseTranslation(false);
            }
        }

        /// <summary>
        /// Built on the first getBaseTranslation call around the BaseTranslation manager of that
        /// moment; a later readBaseTranslation(true) does not rebuild it.
        /// </summary>
        private static ITranslationProvider[] _onlyBase = null;

        /// <summary>
        /// translate from name base resource, not from given resources unlike the other translate
        /// </summary>
        /// <param name="name">resource to translate</param>
        /// <param name="ifNoValue">default value</param>
        /// <param name="culture">culture to read translation</param>
        /// <returns>value</returns>
        public static string getBaseTranslation(string name, string ifNoValue, CultureInfo culture)
        {
            if (_onlyBase == null)
            {
                _onlyBase = new ITranslationProvider[] { TranslationProviderFromResource.fromResource(BaseTranslation) };
            }
            // Only the base provider is passed, so other translation sources are not searched;
            // ifNoValue and culture go straight to StringUtilities.getTranslation.
            return StringUtilities.getTranslation(name, ifNoValue, culture, _onlyBase);
        }

    }
}
