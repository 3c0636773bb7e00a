/*
 * A dockable document window that hosts an embedded web browser showing a device controller's
 * configuration page, and reports the device's title, messages and enabled state to the user. init
 * creates the browser through WebBrowserManager, fills the window with it and hooks its Terminated
 * event to crash_recovery, which loads the page again after a short delay. The URL is built in
 * setController and loaded either at once by the Url setter or later by OnLoad and two 500 ms
 * one-shot timers that merge repeated load and reload requests. Closing runs OnClosing, which can
 * veto the close unless ForceClose was used, then OnClosed, which tears the browser down.
 */
using CefSharp;
using CefSharp.WinForms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Properties;
using com.zalrenex.iwindows;
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace com.zalrenex.welrilio.view
{
	public class WebView :  MyDockContent, IVDevice
    {
        // must be static since WebView instances can be created multiple times
        public static System.Diagnostics.TraceSource LOG = new System.Diagnostics.TraceSource("WebView");
        /// <summary>
        /// Shared by every WebView: when true, the Url setter hands the address to the shell, and
        /// OnLoad and OnRealVisibleChanged skip loading into the embedded browser.
        /// </summary>
        private static bool _viewInBrowser = false;

        /// <summary>
        /// Set in OnLoad; OnRealVisibleChanged queues a load only after this, so becoming visible
        /// before the form has loaded queues nothing.
        /// </summary>
        private bool _loaded = false;
		private string _url;
        private com.zalrenex.iwindows.IWebBrowser browser;
        protected CDevice _controller;
        /// <summary>
        /// Set in OnClosed; after that, crash_recovery ignores browser terminations and OnClosing
        /// returns at once.
        /// </summary>
        private bool _alreadyClosed = false;

        /// <summary>
        /// Set by ForceClose so OnClosing skips the save and recording checks that can cancel the
        /// close.
        /// </summary>
        protected bool _isForcingClosing = false;

        public WebView() : base()
		{
            init();
		}
        /// <summary>
        /// Chains to the parameterless constructor so init creates the browser before
        /// setController, whose Url assignment loads into it immediately.
        /// </summary>
        public WebView(CDeviceWeb controller) : this()
        {
           setController(controller);
        }

		/// <summary>
		/// Stores the address and calls init itself; the page is first loaded in OnLoad.
		/// </summary>
		public WebView(string url)
		{
           _url = url;
           init();
		}
            protected void init()
            {

                Name = "WebView";
                InitializeComponent();
                flowLayoutPanel1.Hide();

            browser = WebBrowserManager.newBrowser(this);
            // Subscribed here and removed in OnClosed, so a termination raised during teardown
            // does not start a recovery.
            browser.Terminated += crash_recovery;
            browser.Control.CreateControl();
            browser.Control.SendToBack();
            browser.Control.Dock = DockStyle.Fill;



            browser.Control.Name = "browser";
            browser.Control.BackColor = System.Drawing.Color.White;

            this.Controls.Add(browser.Control);


           
            }

        /// <summary>
        /// Terminated may be raised off the UI thread, so the handler re-posts itself with
        /// BeginInvoke and does its work on the UI thread.
        /// </summary>
        private void crash_recovery()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new com.zalrenex.Act(crash_recovery));
                return;
            }

            // If we're closing intentionally, don't try to recover from a crash
            if (_alreadyClosed) return;

            // Local copy because OnClosed sets browser to null.
            var currentBrowser = browser;
            if (currentBrowser == null) return;

            string CurrentAddress = currentBrowser.Address;

            Forms.WebBrowserCrashHelper.ShowCrashMessage(ViewServices.getMainForm(), CurrentAddress);

            // The configured _url is preferred over the browser's current address, so the view
            // returns to its own page rather than wherever the user navigated; the address falls
            // back only when _url is empty.
            string urlToReload = Forms.WebBrowserCrashHelper.StripOomFlag(
                string.IsNullOrEmpty(_url) ? CurrentAddress : _url);

            // no URL means nothing meaningful to reload
            if (string.IsNullOrEmpty(urlToReload)) return;

            _url = urlToReload;
            // Goes through the 500 ms timer rather than loading at once into the browser that just
            // terminated.
            this.delayedLoad();
        }






       


        public void setTitle(string title)
        {
            this.Text = title;
        }

        /// <summary>
        /// Routed through the tr timer, so several calls within 500 ms cause a single browser
        /// reload.
        /// </summary>
        public void Reload()
        {
            this.delayedReLoad();
        }

        public override DockState DefaultDockState
        {
            get
            {
                return DockState.Document;
            }
        }

        /// <summary>
        /// Marks the form as loaded and performs the first load of _url unless shell mode is on.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            _loaded = true;
            if (_viewInBrowser) return;
            this.browser.Load(_url);
        }

        public string Url
        {
            get { return _url; }
            // Assigning loads straight away, even before OnLoad, which then loads the same address
            // a second time.
            set {
                _url = value;
                if (!_viewInBrowser)
                {
                    this.browser.Load(_url);
                }
                else
                {
                    if (_viewInBrowser)
                    {
                        FormsUtilities.OpenWithShell(_url);
                    }
                }
            }
        }

       

        private void button1_Click(object sender, EventArgs e)
        {
            this.button1.Text = this.browser.Address;
        }

        public com.zalrenex.iwindows.IWebBrowser GetBrowserInstance()
        {
            return this.browser;
        }

        /// <summary>
        /// Acts only when the controller changes. The title is "id - name - loaded date", with each
        /// suffix dropped when the name is empty or the device is not loaded; for id D1 with no
        /// name and not loaded, the title is just "D1". The URL is the base URL plus "?confId=" and
        /// the unique view id, with "&amp;debug=1" appended for super-super-expert users.
        /// </summary>
        public void setController(CDevice controller)
            {

            if (this._controller != controller)
            {
                this._controller = controller;
                this.Text = controller.getDeviceId() + (string.IsNullOrEmpty(controller.getDeviceName()) ? "" : " - " + controller.getDeviceName()) + (controller.isLoadedDevice() ? " - " + controller.getDeviceModel().getDeviceLoadedDate().ToString() : "");
                // The icon resource is chosen by whether the device is a loaded one.
                this.Icon = System.Drawing.Icon.FromHandle((controller.isLoadedDevice() ? Resources.eqz.GetHicon() : Resources.etp.GetHicon()));
                this.Url = Avelour.BaseConfigUrl + "?confId=" + _controller.getUniqueViewId() + (ControllerServices.getInstance().getApplication().isSuperSuperExpert() ? "&debug=1" : "");
            }
        }

    /// <summary>
    /// If the timer is already running, the call is dropped, so a burst of calls yields one load
    /// 500 ms after the first. The -= before += keeps exactly one subscription however often this
    /// runs.
    /// </summary>
    public void delayedLoad()
        {
            if(!this.t.Enabled){
                this.t.Tick -= this.t_Tick;
                this.t.Tick += this.t_Tick;
                this.t.Interval = 500;
            } else return;
            this.t.Start();
        }private void t_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot.
            t.Stop();
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<object, EventArgs>(t_Tick), new object[] { sender, e });
                return;
            }
            // Reads _url when the timer fires, so a value changed by crash_recovery during the
            // wait is the one loaded.
            this.browser.Load(_url);
        }
        /// <summary>
        /// Same coalescing as delayedLoad, but on its own timer and calling Reload instead of Load.
        /// </summary>
        public void delayedReLoad()
        {
            if (!this.tr.Enabled)
            {
                this.tr.Tick -= this.Tr_Tick;
                this.tr.Tick += this.Tr_Tick;
                this.tr.Interval = 500;
            } else return;
            this.tr.Start();
        }private void Tr_Tick(object sender, EventArgs e)
        {
            this.tr.Stop();
            this.browser.Reload();
        }

        CDevice IVDevice.getController()
        {
            return this._controller;
        }

        /// <summary>
        /// Each time a loaded view becomes visible again, for example when its tab is reselected,
        /// the browser is shown and _url is loaded again after 500 ms.
        /// </summary>
        protected override void OnRealVisibleChanged()
        {
            if (this.Visible)
            {
                if (this._loaded)
                {
                    if (this.browser != null)
                    {
                        this.browser.Control.Visible = true;
                        if (!_viewInBrowser)
                        {
                            this.delayedLoad();
                        }
                    }
                }
            }
           
        }

        /// <summary>
        /// The dictionary is not read; only the title is rebuilt, in the same format as
        /// setController. _controller must be set.
        /// </summary>
        public void setState(IDictionary<string, object> value)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Act<IDictionary<string, object>>(this.setState), value); return;
            }
            this.Text = _controller.getDeviceId() + (string.IsNullOrEmpty(_controller.getDeviceName()) ? "" : " - " + _controller.getDeviceName()) + (_controller.isLoadedDevice() ? " - " + _controller.getDeviceModel().getDeviceLoadedDate().ToString() : "");
        }

        /// <summary>
        /// Applies to every direct child control, including the browser and any component added by
        /// showComponent; Invoke makes callers on other threads wait until it is done.
        /// </summary>
        public void setEnabled(bool p)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<bool>(this.setEnabled), p); return;
            }
            foreach (var item in this.Controls) ((System.Windows.Forms.Control)item).Enabled = p;
        }

        /// <summary>
        /// Acts only when the focused control is a ChromiumWebBrowser; otherwise nothing happens.
        /// </summary>
        public void printToPdf()
        {
            string printPdfFileName;
            SaveFileDialog saveFileDialog;
            Task<bool> printTask;
            if (this.ActiveControl != null)
            {
                if (this.ActiveControl is ChromiumWebBrowser)
                {
                    ChromiumWebBrowser browserToPrint = (ChromiumWebBrowser)this.ActiveControl;
                    // Characters Windows forbids in file names become "-", so a title "D1 - A/B"
                    // suggests "D1 - A-B.pdf".
                    printPdfFileName = Regex.Replace(this.Text, "[<>:\"/\\\\|?*]", "-") + ".pdf";
                    saveFileDialog = new SaveFileDialog();
                    saveFileDialog.AddExtension = true;
                    saveFileDialog.CheckPathExists = true;
                    saveFileDialog.OverwritePrompt = true;
                    saveFileDialog.ValidateNames = true;
                    saveFileDialog.FileName = printPdfFileName;
                    saveFileDialog.Filter = "Fichier pdf|*.pdf";
                    saveFileDialog.Title = TranslationManager.Default.t("export.pdf.saveDialog.title");
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // CefSharp page dimensions are in micrometres, so 210000 by 297000 gives
                        // an A4 page.
                        printTask = browserToPrint.PrintToPdfAsync(saveFileDialog.FileName, new PdfPrintSettings()
                        {
                            MarginType = CefPdfPrintMarginType.Custom,
                            MarginBottom = 10,
                            MarginTop = 10,
                            MarginLeft = 20,
                            MarginRight = 20,
                            PageWidth = 210000,
                            PageHeight = 297000
                        });
                        // Blocks the UI thread for up to 10 seconds; a timeout or a false result
                        // both lead to the error message.
                        if (printTask.Wait(10000) && printTask.Result)
                        {
                            FormsUtilities.OpenWithShell(saveFileDialog.FileName);
                        } else
                        {
                            MessageBox.Show(TranslationManager.Default.t("export.pdf.error.message"), TranslationManager.Default.t("export.pdf.error.title"));
                        }
                    }

                }
               
            }
        }

        /// <summary>
        /// Posted with BeginInvoke, so callers on other threads do not wait for the dialog; error
        /// selects the Hand icon.
        /// </summary>
        public void showInformations(string infos, string title, bool error)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Act<String, String, bool>(showInformations), new object[] { infos, title, error });
                return;
            }
            MessageBoxIcon options = MessageBoxIcon.Information;
            if (error) options = MessageBoxIcon.Hand;
            MessageBox.Show(ViewServices.getMainForm(), infos, title, MessageBoxButtons.OK, options);
        }

        /// <summary>
        /// Only Windows Forms controls are shown; any other object is ignored. The control fills
        /// the view and is brought to the front over the browser.
        /// </summary>
        public void showComponent(object component)
        {
            if (this.InvokeRequired)
            { this.Invoke(new Act<object>(this.showComponent), component); return; }

            if (component is System.Windows.Forms.Control c)
            {
                c.Dock = DockStyle.Fill;
                this.Controls.Add(c);
                c.BringToFront();
            }
        }

        public void ForceClose()
        {
            this._isForcingClosing = true;
            this.Close();
        }

        /// <summary>
        /// Runs after OnClosing has allowed the close. The browser is blanked, removed, stopped and
        /// disposed in that order; any exception is written to the console rather than thrown.
        /// </summary>
        protected override void OnClosed(EventArgs e)
		{
            base.OnClosed(e);
            this._alreadyClosed = true;



            if (this._controller != null)
            {
                try
                {
                    var idcontroller = this._controller.getUniqueViewId();
                ControllerServices.getInstance().removeAvailableDevice(idcontroller);
                }
                catch
                {
                    // ignored
                }
            }

            try
            {
                browser.Terminated -= crash_recovery;
                // A load the view's showing queued (delayedLoad, 500 ms) would tick on the disposed browser.
                t.Stop();
                tr.Stop();
                // Navigating to a blank page before removal and disposal leaves the browser on an
                // empty page while it is torn down.
                browser.Load("about:blank");
                this.Controls.Remove(browser.Control);
                browser.Stop();
                browser.Dispose();
                browser = null;
                Console.WriteLine("********** Disposed");
            }
            catch (Exception exc)
            {

                Console.WriteLine("********** BUG" + exc);
            }

		}
        /// <summary>
        /// A normal close proceeds only if both the parameter save check and the recording test
        /// return true; if either returns false the close is cancelled and the controller is kept.
        /// An exception inside these checks is swallowed and the close continues.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_alreadyClosed) return;

            if (_isForcingClosing)
            {
                e.Cancel = false;
                try
                {
                    if (this._controller != null)
                    {
                        ControllerServices.getInstance().removeAvailableDevice(this._controller.getUniqueViewId());
                    }
                }
                catch
                {
                }
            }
            else
            {
                try
                {

                    if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(_controller)
                        || !ViewServices.getInstance().TestBridgeBoxRecording(_controller, true))
                    {
                        e.Cancel = true;
                        return;
                    }


                    if (this._controller != null)
                    {
                        ControllerServices.getInstance().removeAvailableDevice(this._controller.getUniqueViewId());
                    }

                }
                catch
                {
                }
            }


            // Disposed and cleared here, before the base class raises Closing, whenever the close
            // was not cancelled above.
            if(this._controller != null) _controller.Dispose();
            this._controller = null;

            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button button1;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Separate timers so a pending load and a pending reload never cancel each other.
        /// </summary>
        private System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer tr = new System.Windows.Forms.Timer();

        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.button1 = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this.flowLayoutPanel1.Controls.Add(this.button1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(420, 48);
            this.flowLayoutPanel1.TabIndex = 0;
          
            this.button1.Location = new System.Drawing.Point(3, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(92, 27);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
           

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 283);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WebView";
            this.Text = "WebView";

            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }


}
