/*
 * Hosts a web page inside a Windows Forms window. The constructor sizes and names the form and
 * embeds a browser control, and setController supplies the controller whose page URI and config id
 * make up the address. The page loads only once the controller is set and the form has loaded,
 * whichever comes last. If the browser terminates, a crash message is shown and the controller's
 * URL is reloaded without its oom flag. On closing, the controller is notified and disposed, then
 * the browser is unhooked, disposed and cleared.
 */
using com.zalrenex.welrilio.view;
using com.zalrenex.iwindows;
using System;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VGenericPage : Form, IVGenericView
    {
        private IWebBrowser _webBrowser;
        private ICGenericPageController _controller;
        /// <summary>
        /// Set in OnLoad; MakeView skips loading until it is true, so a controller supplied before
        /// the form is shown does not start a load early.
        /// </summary>
        private bool _loaded = false;

        public VGenericPage(string barreTitle = "", int width = 950, int height = 800)
        {
            InitializeComponent();
            // Replaces the designer's 950x647 client size with the caller's dimensions, 950x800 by
            // default.
            this.ClientSize = new System.Drawing.Size(width, height);

            if (!string.IsNullOrEmpty(barreTitle))
            {
                // Spaces and hyphens become underscores, so the title "My Page-1" gives the name
                // "VGenericPage_My_Page_1".
                this.Name = "VGenericPage_" + barreTitle.Replace(" ", "_").Replace("-", "_");
                this.Text = barreTitle;
            }
            else
            {
                // With no title, the first eight hex digits of a new GUID give each instance its
                // own name.
                this.Name = "VGenericPage_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            }

            InitializeBrowser();
            // The icon is read from the resources of AvelourMain, not of this form.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvelourMain));
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CefHiglight_FormClosing);
        }

        private void InitializeBrowser()
        {
            try
            {
                // Créer le browser
                _webBrowser = com.zalrenex.iwindows.WebBrowserManager.newBrowser(this);

                // Subscribed before the control is added to the form, so a termination from then
                // on reaches OnBrowserCrashed.
                _webBrowser.Terminated += OnBrowserCrashed;

                _webBrowser.Control.Dock = DockStyle.Fill;

                // Créer le contrôle
                _webBrowser.Control.CreateControl();

                // Mettre en place ordre Z
                _webBrowser.Control.SendToBack();

                // Afficher visiblement son conteneur
                _webBrowser.Control.BackColor = System.Drawing.Color.Red;

                // Ajouter au formulaire
                this.Controls.Add(_webBrowser.Control);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur création WebBrowser: " + ex.Message);
            }
        }

        /// <summary>
        /// Called when the browser terminates. Shows the crash message and
        /// reloads the page URL with the oom flag stripped.
        /// </summary>
        private void OnBrowserCrashed()
        {
            if (InvokeRequired)
            {
                // The event may be raised off the UI thread, so the handler re-posts itself
                // asynchronously and returns.
                BeginInvoke(new Act(OnBrowserCrashed));
                return;
            }
            // FormClosing sets the browser to null, so a termination that arrives after closing
            // does nothing.
            if (_webBrowser == null) return;

            string crashAddress = _webBrowser.Address;
            WebBrowserCrashHelper.ShowCrashMessage(this, crashAddress);

            // Reload the controller's URL (without oom flag).
            try
            {
                // GetUrl returns "" when no controller is set, so no reload is attempted in that
                // case. StripOomFlag removes "&oom=1" and "?oom=1" variants, so "x?oom=1&a=2"
                // becomes "x?a=2".
                var cleanUrl = WebBrowserCrashHelper.StripOomFlag(GetUrl());
                if (!string.IsNullOrEmpty(cleanUrl))
                    _webBrowser.Load(cleanUrl);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(
                    "VGenericPage reload after crash: " + ex.Message);
            }
        }

        public void setController(ICGenericPageController controller)
        {
            _controller = controller;
            MakeView();
        }

        private string GetUrl()
        {
            if (_controller == null) return "";
            // With base "B", page URI "p" and config id 5, the result is "Bp?confId=5".
            return Avelour.BaseConfigUrl + _controller.getWebPageUri() + "?confId=" + _controller.getConfigId();
        }

        private void MakeView()
        {
            // Only load if browser is initialized and controller is set
            if (_webBrowser == null)
            {
                InitializeBrowser();
            }

            // Both setController and OnLoad call MakeView, so the load happens on whichever of the
            // two runs second.
            if (_controller != null && _loaded && _webBrowser != null)
            {
                try
                {
                    string url = GetUrl();
                    System.Diagnostics.Trace.TraceInformation("VGenericPage - Chargement URL: " + url);
                    _webBrowser.Load(url);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Erreur chargement URL: " + ex.Message);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _loaded = true;
            MakeView();
        }

        private void CefHiglight_FormClosing(object s, FormClosingEventArgs e)
        {
            // Let the controller clean up before the browser is torn down.
            try { _controller?.onViewClosing(); }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "VGenericPage onViewClosing: " + ex.Message);
            }

            // The controller is disposed only after onViewClosing, so it can still act during that
            // callback.
            if (_controller is IDisposable d) d.Dispose();
            if (_webBrowser != null)
            {
                // Unsubscribe from the Terminated event BEFORE disposing the browser
                _webBrowser.Terminated -= OnBrowserCrashed;
                _webBrowser.Dispose();
                // Clearing the field makes a later OnBrowserCrashed return early instead of
                // touching the disposed browser.
                _webBrowser = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // VGenericPage
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(950, 647);
            this.Name = "VGenericPage";
            this.Text = "VGenericPage";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
