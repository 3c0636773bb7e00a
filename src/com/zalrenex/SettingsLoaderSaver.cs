/*
 * Saves and loads settings objects as XML files named after the setting, in a base directory that
 * defaults to the application data path. Loading by name reads name.settings.xml first. It then
 * applies name.settings.upgrade.xml once and deletes it, and then applies name.settings.force.xml
 * on every load, so forced values win over both. The save and load methods catch their own
 * exceptions and report failure as false, as the default of T, or as the object they were given.
 */
using Yaowi.Common.Serialization;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace com.zalrenex
{
    public static class SettingsLoaderSaver
    {
        private static String _basePath = null;
        public static String getBasePath()
        {
            // While no base path is set, the fallback is fetched again on every call rather than
            // cached.
            if (_basePath == null)
            {
                return LocalDirectory.getApplicationDataPath();
            }
            else
            {
                return _basePath;
            }
        }
        public static String setBasePath(String path)
        {
            // A path that is not an existing directory is ignored and the previous base is kept.
            // The returned value shows which path is in effect.
            if (Directory.Exists(path))
            {
                _basePath = path;
            }
            return getBasePath();
        }

        public static String GetSettingName(Object setting)
        {
            if (setting == null)
            {
                return null;
            }

            try
            {
                // Matches a non-indexed property named Name whose type is String, public or not,
                // instance or static. Its value, even null, becomes the name; if there is no such
                // property, the type name is used.
                PropertyInfo pi = setting.GetType().GetProperty("Name", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(String), new Type[0], null);
                if (pi != null)
                {
                    return (String)(pi.GetValue(setting, null));
                }
            }
            catch
            {

            }
            return setting.GetType().Name;
        }

        public static bool Save(Object setting)
        {
            try
            {
                String name = GetSettingName(setting);
                // A null Name value makes Path.Combine throw in GetFileName, and this Save then
                // returns false.
                return Save(setting, name);
            }
            catch
            {

            }
            return false;
        }
        public static bool Save(Object setting, String name)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer
                {
                    IgnoreSerializableAttribute = true,
                };
                xs.Serialize(setting, GetFileName(name));
                return true;
            }
            catch
            {

            }
            return false;
        }
        public static bool SaveToFile(Object setting, String fileName)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer
                {
                    IgnoreSerializableAttribute = true,
                };
                xs.Serialize(setting, fileName);
                return true;
            }
            catch
            {

            }
            return false;
        }
        public static T Load<T>()
        {
            try
            {
                // Uses the type name, which matches the file written by Save only for a setting
                // with no readable String Name property.
                return Load<T>(typeof(T).Name);
            }
            catch
            {

            }
            return default(T);

        }
        public static T Load<T>(String name)
        {
            try
            {
                if (!File.Exists(GetFileName(name)))
                {
                    // With no main file, no upgrade or force file is applied either.
                    return default(T);
                }
                T settings = (T)(new XmlDeserializer()).Deserialize(GetFileName(name));

                Trace.TraceInformation("Settings " + name + " loaded from  " + GetFileName(name));
                return TreatUpgradeAndForce<T>(name, settings);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error loading settings " + name + " : " + ex.Message + "\n" + ex?.ToString());
            }
            return default(T);
        }

        public static T TreatUpgradeAndForce<T>(String name, T setting)
        {
            try
            {
                if (File.Exists(GetUpgradeFileName(name)))
                {
                    Trace.TraceInformation("Settings " + name + " upgrade from  " + GetUpgradeFileName(name));
                    XmlDeserializer deserializer = new XmlDeserializer();
                    // The upgrade file is deleted only after it deserializes without error. A
                    // failing one stays in place and is tried again on the next load.
                    deserializer.Deserialize(GetUpgradeFileName(name), setting);
                    File.Delete(GetUpgradeFileName(name));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error upgrading settings " + name + " : " + ex.Message + "\n" + ex?.ToString());
            }
            try
            {
                if (File.Exists(GetForceFileName(name)))
                {
                    Trace.TraceInformation("Settings " + name + " force from  " + GetForceFileName(name));
                    XmlDeserializer deserializer = new XmlDeserializer();
                    deserializer.Deserialize(GetForceFileName(name), setting);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error forcing settings " + name + " : " + ex.Message + "\n" + ex?.ToString());
            }

            return setting;
        }
        public static T Load<T>(String name, T setting)
        {
            try
            {
                if (!File.Exists(GetFileName(name)))
                {
                    return setting;
                }
                T settings = (T)(new XmlDeserializer()).Deserialize(GetFileName(name), setting);
                // TreatUpgradeAndForce returns the object it was given, so ignoring its result
                // loses nothing. Unlike in Load<T>(name), errors here are not traced.
                TreatUpgradeAndForce(name, settings);
                return settings;
            }
            catch
            {

            }
            return setting;


        }

        /// <summary>
        /// Reads an explicit path, with no base directory and no upgrade or force step. A missing
        /// file or an error returns the given object.
        /// </summary>
        public static T UpdateFromFile<T>(String fileName, T setting)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return setting;
                }
                T settings = (T)(new XmlDeserializer()).Deserialize(fileName, setting);
                return settings;
            }
            catch
            {

            }
            return setting;
        }

        public static String GetFileName(String name)
        {
            // Example: base path B and name Display give B/Display.settings.xml, and the upgrade
            // and force names change only the suffix.
            return Path.Combine(getBasePath(), name) + ".settings.xml";
        }
        public static String GetUpgradeFileName(String name)
        {
            return Path.Combine(getBasePath(), name) + ".settings.upgrade.xml";
        }
        public static String GetForceFileName(String name)
        {
            return Path.Combine(getBasePath(), name) + ".settings.force.xml";
        }
    }
}
