/*
 * Abstract UserControl base that declares every IFilterConfigurationControl member abstract, so
 * subclasses inherit the control plumbing but must supply filter creation, editing, naming and
 * provider context themselves.
 */
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// Implemented by all Filter Configuration Controls.
    /// </summary>
    public abstract class FilterConfigurationControl : UserControl, IFilterConfigurationControl
    {
        #region IFilterConfigurationControl Members
        public abstract IFilterDefinition createFilter();
        public abstract IFilterDefinition Filter { get; set; }
        public abstract string getDefaultName(string baseMeasureName);
        public abstract bool canConfigureFilter(IFilterDefinition filter);
        public abstract void setBaseProvider(IOneDataProvider iOneDataProvider);
        #endregion
    }
}
