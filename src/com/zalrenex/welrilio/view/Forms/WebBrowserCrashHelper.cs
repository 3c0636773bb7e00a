using System;
using System.Windows.Forms;
using com.zalrenex.welrilio;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Shared crash-handling logic for Forms that host a WebBrowser control.
    ///
    /// Detects out-of-memory termination via the "oom=1" URL marker and
    /// displays a user-facing warning.
    /// </summary>
    public static class WebBrowserCrashHelper
    {
        /// <summary>
        /// Returns true when the crashed URL contains the oom=1 flag.
        /// </summary>
        public static bool IsOutOfMemoryAddress(string address)
        {
            // Only "&oom=1" counts, so an address whose query starts with "?oom=1" is not reported
            // as out of memory.
            return !string.IsNullOrEmpty(address)
                && address.IndexOf("&oom=1", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Strips the oom=1 flag so the reload uses a clean URL.
        /// </summary>
        public static string StripOomFlag(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            // "&oom=1" goes first; "?oom=1&" then keeps "?" for the rest of the query, so
            // "p?oom=1&a=2" becomes "p?a=2".
            return url.Replace("&oom=1", "")
                      .Replace("?oom=1&", "?")
                      .Replace("?oom=1", "");
        }

        /// <summary>
        /// Displays the appropriate crash message dialog.
        /// </summary>
        /// <param name="owner">The Form that owns the browser (used as dialog parent).</param>
        /// <param name="address">The crashed URL (may contain oom=1).</param>
        /// <returns>True if the crash was OOM-specific.</returns>
        public static bool ShowCrashMessage(IWin32Window owner, string address)
        {
            bool isOom = IsOutOfMemoryAddress(address);

            string message = isOom
                ? TranslationManager.Default.t("WebView_Message_BrowserCrash_OutOfMemory")
                : TranslationManager.Default.t("WebView_Message_BrowserCrash");

            System.Diagnostics.Trace.TraceError(
                "WebBrowser crash (" + (isOom ? "OOM" : "other") + ") at: " + address);

            // Show the message on the parent's UI thread when needed
            var parent = owner as Form ?? ViewServices.getMainForm();
            if (parent != null && parent.InvokeRequired)
            {
                // Invoke blocks the calling thread until the dialog is closed.
                parent.Invoke(new Act(() =>
                {
                    MessageBox.Show(parent, message);
                }));
            }
            else
            {
                MessageBox.Show(owner ?? ViewServices.getMainForm(), message);
            }

            // The result lets the caller tell an out-of-memory crash from any other.
            return isOom;
        }
    }
}
