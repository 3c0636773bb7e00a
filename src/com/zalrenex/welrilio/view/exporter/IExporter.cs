using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.exporter
{
    /// <summary>
    /// Writes data from a provider to a file.
    /// </summary>
    public interface IExporter
    {
        /// <summary>
        /// Creates an export file corresponding to the current conversion
        /// </summary>
        bool export(IDataProvider values, string path);

        /// <summary>
        /// Filter string for file dialogs.
        /// </summary>
        string getFileFilter();

        string getDescription();
    }
}
