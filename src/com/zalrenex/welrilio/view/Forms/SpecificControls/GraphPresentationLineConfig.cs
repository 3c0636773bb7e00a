namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// View - logic is done in GraphPresentationLineConfig.
    /// </summary>
    public partial class GraphPresentationLineConfig : System.Windows.Forms.UserControl, IGraphConfigurationTypeConfig
    {
        #region private
        /// <summary>
        /// Non-zero while controls are set from code, so change handlers skip writing back to the
        /// model.
        /// </summary>
        protected int _updatingUi;
        /// <summary>
        /// Only ever set to a DataProviderGraphLine through the Model setter.
        /// </summary>
        protected DataProviderGraphLine _model;
        #endregion
    }
}
