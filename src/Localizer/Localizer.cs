/*
 * Windows Forms extender component that links each component on a form to a resource ID and the
 * name of a string property, then fills that property from a ResourceManager. The designer stores
 * these pairs through SetResourceID and SetProperty, which share one dictionary. EndInit applies
 * the strings and adds the instance to a static list that all instances share. Setting
 * ResourceManager applies the strings again, and UpdateAllResourceString does so for every
 * registered instance not yet disposed. Dispose marks the instance and takes it out of the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Localizer
{
    /// <summary>
    /// These attributes make the designer show Property and ResourceID on components; the values
    /// are read and written through the matching Get and Set methods.
    /// </summary>
    [ProvideProperty("Property", typeof (Component))]
    [ProvideProperty("ResourceID", typeof (Component))]
    public class Localizer : Component, ISupportInitialize, IExtenderProvider
    {
        /// <summary>
        /// Holds the binding for one component; either field stays null until its own setter has
        /// run.
        /// </summary>
        public class ResourceIDProperty
        {
            #region Fields

            public string _property;
            public string _resourceId;

            #endregion

            #region Constructors

            public ResourceIDProperty(string resourceId, string property)
            {
                _resourceId = resourceId;
                _property = property;
            }

            #endregion
        }

        /// <summary>
        /// Shared by all instances: entries are added in EndInit, removed in Dispose, and walked by
        /// UpdateAllResourceString.
        /// </summary>
        private static List<Localizer> m_Localizers;

        private Dictionary<Component, ResourceIDProperty> m_InnerDictionary;
        private ResourceManager m_ResourceManager;
        public bool m_isDisposed;

        /// <summary>
        /// Counts CanExtend calls; its only use is the text written to Tag.
        /// </summary>
        private int _canExtendCalls;

        private string _tag;

        #region Constructors

        static Localizer()
        {
            m_Localizers = new List<Localizer>();
        }

        private static void AddLocalizer(Localizer loc)
        {
            try
            {
                if (!m_Localizers.Contains(loc))
                {
                    m_Localizers.Add(loc);
                }
            }
            catch { }
        }

        private static void RemoveLocalizer(Localizer loc)
        {
            try
            {
                if (m_Localizers.Contains(loc))
                {
                    m_Localizers.Remove(loc);
                }
            }
            catch { }
        }

        public Localizer()
        {
            m_InnerDictionary = new Dictionary<Component, ResourceIDProperty>();
        }

        public Localizer(IContainer container) : this()

        {
            container.Add(this);
        }

        #endregion

        #region Interface Implementations

        public void BeginInit()
        {
        }

        #endregion

        #region Implementations

        public bool CanExtend(object extendee)
        {
            // Each call stores the running count as text before it is incremented, so the first
            // call writes "0" and the second writes "1".
            Tag = (_canExtendCalls++).ToString();
            return extendee is Component;
        }

        #endregion

        #region MyRegion

        /// <summary>
        /// Runs after the designer-generated initialization, so the resource IDs and properties
        /// read from the form are already in the dictionary.
        /// </summary>
        public void EndInit()
        {
            UpdateResourceStrings();

            AddLocalizer(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// With no entry, a Control whose Text is not empty reports "Text" as its default: a Button
        /// showing "OK" gives "Text", and a Label with empty Text gives null.
        /// </summary>
        public string GetProperty(Component item)
        {
            if (InnerDictionary.ContainsKey(item))
                return InnerDictionary[item]._property;
            else
            {
                if (item is Control)
                {
                    if (!string.IsNullOrEmpty(((Control) item).Text))
                    {
                        return "Text";
                    }
                }
                return null;
            }
        }

        public string GetResourceID(Component item)
        {
            if (InnerDictionary.ContainsKey(item) && InnerDictionary[item] != null)
                return InnerDictionary[item]._resourceId;
            else
                return null;
        }

        /// <summary>
        /// Empty values are ignored, so no entry is created for them. Otherwise an existing entry
        /// is updated in place, or a new one is added whose resource ID is null.
        /// </summary>
        public void SetProperty(Component item, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            
            if (InnerDictionary.ContainsKey(item) && InnerDictionary[item] != null)
                InnerDictionary[item]._property = value;
            else
                InnerDictionary.Add(item, new ResourceIDProperty(null, value));
        }

        /// <summary>
        /// Works the same as SetProperty, but writes the resource ID.
        /// </summary>
        public void SetResourceID(Component item, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            if (InnerDictionary.ContainsKey(item))
                InnerDictionary[item]._resourceId = value;
            else
                InnerDictionary.Add(item, new ResourceIDProperty(value, null));
        }

        /// <summary>
        /// A single try wraps the whole loop, so an exception ends the pass without propagating.
        /// </summary>
        public static void UpdateAllResourceString()
        {
            try
            {
                foreach (Localizer localizer in Localizer.m_Localizers)
                {
                    if (localizer != null && !localizer.m_isDisposed)
                    {
                        localizer.UpdateResourceStrings();
                    }
                }
            }
            catch { }
        }

        public void UpdateResourceStrings()
        {
            UpdateResourceStrings(null);
        }

        /// <summary>
        /// A null culture makes the ResourceManager use the current UI culture. Each entry has its
        /// own try, so a failing component does not stop the others.
        /// </summary>
        public void UpdateResourceStrings(CultureInfo cultureInfo)
        {
            if (ResourceManager != null)
            {
                foreach (var binding in InnerDictionary)
                {
                    try
                    {
                        if (binding.Value != null &&
                            !string.IsNullOrEmpty(binding.Value._resourceId) &&
                            (binding.Value._resourceId.Length > 0))
                        {
                            // A missing property name is stored back as "Text". For example, an
                            // entry with resource ID "lblTitle" and no property sets the control's
                            // Text to GetString("lblTitle").
                            if (string.IsNullOrEmpty(binding.Value._property))
                            {
                                binding.Value._property = "Text";
                            }

                            if ((binding.Key is Control) && ("Text".Equals(binding.Value._property)))
                            {
                                ((Control) binding.Key).Text = ResourceManager.GetString(binding.Value._resourceId, cultureInfo);
                            }
                            else
                            {
                                // The lookup only matches a public property of type string. If
                                // none is found, or it cannot be written, the entry is skipped.
                                PropertyInfo prop = binding.Key.GetType().GetProperty(binding.Value._property,
                                    typeof (string));

                                if ((prop != null) && (prop.CanWrite))
                                {
                                    prop.SetValue(binding.Key,
                                        ResourceManager.GetString(binding.Value._resourceId, cultureInfo), null);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        #endregion

        #region Properties

        protected Dictionary<Component, ResourceIDProperty> InnerDictionary
        {
            get
            {
                return m_InnerDictionary;
            }
            private set
            {
                m_InnerDictionary = value;
            }
        }

        [Browsable(false)]
        public ResourceManager ResourceManager
        {
            get
            {
                return m_ResourceManager;
            }
            set
            {
                // The field is assigned before the update, so the new manager is the one used to
                // apply the strings right away.
                m_ResourceManager = value;
                UpdateResourceStrings();
            }
        }

        public string Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.m_isDisposed = true;
            // Removing the instance from the shared list means UpdateAllResourceString no longer
            // reaches it, even apart from the disposed flag.
            RemoveLocalizer(this);
        }
    }
}
