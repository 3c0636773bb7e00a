/*
 * Control that edits an IFilterDefinition: it can create one, hold one through Filter, and say
 * whether it can configure a given filter. It also proposes a default name from a base measure
 * name and receives its base data provider.
 */
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public interface IFilterConfigurationControl
    {
        IFilterDefinition createFilter();

        IFilterDefinition Filter { get; set; }

        string getDefaultName(string baseMeasureName);
        
        bool canConfigureFilter(IFilterDefinition filter);

        void setBaseProvider(IOneDataProvider iOneDataProvider);
    }
}
