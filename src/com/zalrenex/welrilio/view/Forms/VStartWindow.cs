/*
 * Dockable start page that hosts an embedded web browser filling the window, and loads the home
 * configuration page each time it becomes visible. If the browser terminates, the handler moves to
 * the UI thread, shows a crash message with the last address and reloads the home page. Public
 * entry points that may be called from other threads re-post themselves with BeginInvoke. Button
 * handlers forward the clicked button's Tag to the controller supplied through setController.
 * Closing hides the window instead of disposing it, so the same instance and browser are reused.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using com.zalrenex.iwindows;
using com.zalrenex.wijilib;
using System.Drawing;
using Newtonsoft.Json;
using System.ComponentModel;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using Localizer;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VStartWindow : MyDockContent, IVStartWindow
	{



		/// <summary>
		/// Assigned through setController, and it must be set before any button handler runs,
		/// because the handlers dereference it directly.
		/// </summary>
		private ICStartWindow _controller;
        private bool _loaded;

        private com.zalrenex.iwindows.IWebBrowser _webBrowser;


        /// <summary>
        /// Focusing the start page resets the application's active device to none.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            ControllerServices.getInstance().setActiveDevice(null);
        }


		public VStartWindow()
		{
            InitializeComponent();
            HideOnClose = true;
            _doNotClose = true;
			localizer1.ResourceManager = TranslationManager.Default;

            Text = "Start";


            // The browser is created for this window, and its Terminated event is wired before the
            // control is added so that a crash is always caught.
            _webBrowser = com.zalrenex.iwindows.WebBrowserManager.newBrowser(this);
            _webBrowser.Terminated += terminated;
            _webBrowser.Control.SendToBack();
            _webBrowser.Control.Dock = DockStyle.Fill;
            _webBrowser.Control.Name = "browser";
            _webBrowser.Control.BackColor = Color.White;
            
            Controls.Add(_webBrowser.Control);
        }

        private void terminated()
        {
            // Terminated can arrive on a non-UI thread, so the handler re-posts itself to the
            // window's thread before touching the browser.
            if(InvokeRequired)
            {
                BeginInvoke(new Act(terminated));
                return;
            }
            // If the browser reference has already been cleared, there is nothing to report or
            // reload.
            if (_webBrowser == null) return;
            var uri = _webBrowser.Address;

            WebBrowserCrashHelper.ShowCrashMessage(ViewServices.getMainForm(), uri);

            // After the crash message, the browser is sent back to the fixed home page, with the
            // URL passed through StripOomFlag, instead of the page that was open.
            _webBrowser.Load(WebBrowserCrashHelper.StripOomFlag(Avelour.BaseConfigUrl + "home?confId=_HOME_"));
        }

        protected override void OnLoad(EventArgs e)
        {
            _loaded = true;
        }

		/// <summary>
		/// Runs on every visibility change, but loads only when the window is shown, so each
		/// reappearance reloads BaseConfigUrl followed by "home?confId=_HOME_".
		/// </summary>
		protected override void OnRealVisibleChanged()
		{
			var confId = "_HOME_";

			if (Visible)
			{
				_webBrowser.Load(Avelour.BaseConfigUrl + "home?confId=" + confId);
			}
		}

		public void setController(ICStartWindow controller)
		{
			_controller = controller;
		}

        public void updateSearching()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act(updateSearching));
                return;
            }

        }

        public void AddExportButton()
        {

        }

        /// <summary>
        /// The array is wrapped in an object[] so that BeginInvoke passes it as one argument.
        /// Passed directly, the string[] would be taken as the params argument list, and each
        /// serial number would become a separate argument.
        /// </summary>
        public void showMenu(string[] serialNumbersToConnect)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Act<string[]>(showMenu), new object[] {serialNumbersToConnect});
                return;
            }
        }

        /// <summary>
        /// The button's Tag must be set, because its ToString() is the action identifier passed to
        /// the controller.
        /// </summary>
        private void knownDeviceClicked(object sender, System.EventArgs e)
        {
            if (sender is Button)
            {
                _controller.doAction(((Button)sender).Tag.ToString());
            }
        }
        
        private void OnExportButtonClicked(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                // Exports with an empty first argument and the home-page export setting.
                ControllerServices.getInstance().GetExport().Export("", Settings.Instance.ExportOnHomePage);
            }
        }

        private void viewButtonClicked(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                _controller.retrieveData(((Button) sender).Tag.ToString());
            }
        }

		/// <summary>
		/// Returns null when connect buttons are turned off or the serial is neither an access
		/// point nor a bridge box. Access points pick a different translation key depending on
		/// hasConf, and the serial fills the {0} placeholder.
		/// </summary>
		private string viewButtonText(string serialNumber, bool hasConf)
		{
			if (!Settings.Instance.ShowConnectButtonsOnHomePage)
			{
				return null;
			}
			var device = DeviceInformations.isAccessPoint(serialNumber);
			if (device)
			{
				if (hasConf)
				{
					return String.Format(TranslationManager.Default.t("VStartWindow_Connect_AccessPoint1"), serialNumber);
				}
				return String.Format(TranslationManager.Default.t("VStartWindow_Connect_AccessPoint"), serialNumber);
			}
			if (DeviceInformations.isBridgeBox(serialNumber))
			{
				return String.Format(TranslationManager.Default.t("VStartWindow_Connect_GSMBox"), serialNumber);
			}
			return null;

		}

	    /// <summary>
	    /// Marshals to the UI thread, then enables or disables the whole window together with its
	    /// child controls.
	    /// </summary>
	    public void setEnabled(bool value)
	    {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<bool>(setEnabled), value);
                return;
            }


            Enabled = value;

        }

        /// <summary>
        /// Opens the mail client through the shell, and any failure to start it is ignored.
        /// </summary>
        private void linkLabelMail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				new Process
				{
					StartInfo = { FileName = "mailto:support@vendor.example" }
				}.Start();
			}
			catch { /* well, we tried... */ }
		}



		/// <summary>
		/// Exceptions from the base disposal are swallowed, while the component container is still
		/// disposed first when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			try
			{
				base.Dispose(disposing);
			}
			catch { /* sometimes when shutting down the app, timing goes very wrong, just don't care */ }
		}
    }

    #region Default
    partial class VStartWindow
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created with a null ResourceManager here, and the constructor assigns the default
        /// translation manager after InitializeComponent.
        /// </summary>
        private Localizer.Localizer localizer1;

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.localizer1 = new Localizer.Localizer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "749";
			// 
			// VStartWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(467, 390);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "VStartWindow";
			this.localizer1.SetProperty(this, null);
			this.localizer1.SetResourceID(this, null);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);

		}
        #endregion
    }
    #endregion
}
