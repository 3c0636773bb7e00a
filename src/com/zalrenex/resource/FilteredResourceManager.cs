/*
 * Wraps another ResourceManager and puts a filter string in front of each requested name before
 * forwarding GetObject and GetString, so lookups go to prefixed keys of the wrapped manager.
 */
using System;
using System.Text;
using System.Resources;
using System.Globalization;

namespace com.zalrenex.resource {
    /// <summary>
    /// Filtered resource managers are used to filter names of resources.
    /// </summary>
    public class FilteredResourceManager : ResourceManager
    {
        private ResourceManager _resource;
        private string _filter;

        public FilteredResourceManager(ResourceManager resource, string filter)
        {
            _resource = resource;
            _filter = filter;
        }

        /// <summary>
        /// Adds the prefix unless the name is longer than the prefix and already starts with it,
        /// matched with the wrapped manager's IgnoreCase setting; with filter "Ui." the name
        /// "Ui.Ok" stays as is, while "Ok" becomes "Ui.Ok" and "Ui." itself becomes "Ui.Ui.".
        /// </summary>
        protected string filter(string originalName)
        {
            if (originalName.Length > _filter.Length)
            {
                if (originalName.StartsWith(_filter, (_resource.IgnoreCase?StringComparison.CurrentCultureIgnoreCase:StringComparison.CurrentCulture)))
                    return originalName;
            }
            return _filter + originalName;
        }

        public override object GetObject(string name)
        {
            return _resource.GetObject(filter (name));
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            return _resource.GetObject(filter(name), culture);
        }

        public override string GetString(string name)
        {
            return _resource.GetString(filter(name));
        }

        public override string GetString(string name, CultureInfo culture)
        {
            return _resource.GetString(filter(name), culture);
        }
    }
}
