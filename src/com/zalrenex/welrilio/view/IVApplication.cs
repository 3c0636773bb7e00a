/*
 * Application shell view: it returns its ApplicationController, shows and hides views passed as
 * object, and shows messages with a title. It also exposes the active document and the document
 * collection.
 */
using System.Collections;

namespace com.zalrenex.welrilio.view
{
    public interface IVApplication
    {
        ApplicationController getController();

        void ShowView(object view);

        void HideView(object view);

        void showMessage(string p, string title);

        object getActiveDocument();
        
        IEnumerable getDocuments();

        void showOnTop();
    }
}
