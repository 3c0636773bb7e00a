using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Controller for a graph window whose graphs are added, changed and removed through WebSocket
    /// messages.
    /// </summary>
    public interface ICGraphWindow : ICWsController
    {
        VGraphWindow GetView();

        /// <summary>
        /// Providers supply the data series shown in the graphs.
        /// </summary>
        void AddProviders(params IDataProvider[] dps);

        /// <summary>
        /// Handle the Graph Add from WS.
        /// </summary>
        /// <returns>if wsresponse has to be sent now</returns>
        bool HandleGraphAdd(GraphProtocol gd);

        /// <summary>
        /// Handle the Graph Update from WS.
        /// </summary>
        /// <returns>if wsresponse has to be sent now</returns>
        bool HandleGraphUpdate(GraphProtocol gd);
        /// <summary>
        /// Handle the Graph Delete from WS.
        /// </summary>
        /// <returns>if wsresponse has to be sent now</returns>
        bool HandleGraphDelete(GraphProtocol gd);

        /// <summary>
        /// Handle the Graph Restore from WS.
        /// </summary>
        /// <returns>if wsresponse has to be sent now</returns>
        bool HandleGraphRestore(Act<bool> callback = null);

        /// <summary>
        /// The callback is optional and receives a success flag when the refresh ends.
        /// </summary>
        void RefreshGraphAsync(bool forceRefresh, Act<bool> callback = null);

        /// <summary>
        /// creation tells whether the filter at index is new or already exists.
        /// </summary>
        bool HandleFilter(int index, bool creation, Act<bool> callback);

    }
}
