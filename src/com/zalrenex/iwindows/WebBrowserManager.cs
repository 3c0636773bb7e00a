using CefSharp.WinForms;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace com.zalrenex.iwindows
{
    /// <summary>
    /// Creates the embedded browsers of the windows (ChromiumWebBrowser).
    /// </summary>
    public static class WebBrowserManager
    {
        /// <summary>
        /// A browser for the window owner, disposed with it.
        /// </summary>
        public static IWebBrowser newBrowser(Control owner)
        {
            return new ChromiumBrowser(owner);
        }

        private class ChromiumBrowser : IWebBrowser
        {
            private readonly ChromiumWebBrowser _browser = new ChromiumWebBrowser("about:blank");
            private readonly Control _owner;
            private bool _disposed;
            private int _navigation;

            public event Action Terminated;

            public ChromiumBrowser(Control owner)
            {
                _owner = owner;
                _browser.Disposed += OnBrowserDisposed;
                // the browser goes with its window
                owner.Disposed += delegate { Dispose(); };
            }

            public Control Control
            {
                get { return _browser; }
            }

            public string Address
            {
                get { return _browser.Address; }
            }

            /// <summary>
            /// From another thread the navigation is queued on the control's thread; Stop drops it.
            /// </summary>
            public void Load(string url)
            {
                int navigation = Interlocked.Increment(ref _navigation);
                if (_browser.IsHandleCreated && _browser.InvokeRequired)
                {
                    _browser.BeginInvoke((MethodInvoker)delegate
                    {
                        if (navigation == _navigation && !_disposed) _browser.Load(url);
                    });
                }
                else
                {
                    _browser.Load(url);
                }
            }

            public void Reload()
            {
                Load(_browser.Address);
            }

            public void Stop()
            {
                Interlocked.Increment(ref _navigation);
            }

            /// <summary>
            /// The browser stand-in has no script engine: the script is only traced.
            /// </summary>
            public void ExecuteScriptAsync(string script)
            {
                Trace.TraceWarning("No script engine in the browser, script not run on " + _browser.Address + ": " + script);
            }

            /// <summary>
            /// Closing the window disposes the browser with it: that is no crash.
            /// </summary>
            private void OnBrowserDisposed(object sender, EventArgs e)
            {
                if (!_disposed && !_owner.Disposing && !_owner.IsDisposed)
                {
                    Terminated?.Invoke();
                }
            }

            public void Dispose()
            {
                _disposed = true;
                _browser.Dispose();
            }
        }
    }
}
