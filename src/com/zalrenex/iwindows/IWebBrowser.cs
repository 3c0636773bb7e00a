using System;
using System.Windows.Forms;

namespace com.zalrenex.iwindows
{
    /// <summary>
    /// The embedded browser of a window, as the windows use it.
    /// </summary>
    public interface IWebBrowser : IDisposable
    {
        /// <summary>
        /// The control to place in the window.
        /// </summary>
        Control Control { get; }

        string Address { get; }

        /// <summary>
        /// Raised when the browser ends without having been disposed (a crash).
        /// </summary>
        event Action Terminated;

        void Load(string url);

        void Reload();

        /// <summary>
        /// Drops the navigations asked for but not started yet.
        /// </summary>
        void Stop();

        void ExecuteScriptAsync(string script);
    }
}
