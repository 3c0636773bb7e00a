/*
 * Graph-model counterpart: it creates and holds an IDataProviderGraph and tests whether it can
 * configure a given one.
 */
namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public interface IGraphConfigurationTypeConfig
    {
        IDataProviderGraph createModel();

        IDataProviderGraph Model { get; set; }

        bool canConfigureModel(IDataProviderGraph model);
    }
}
