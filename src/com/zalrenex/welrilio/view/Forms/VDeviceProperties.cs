/*
 * Shows a device's properties as a web page in an embedded browser, with a bottom bar holding
 * Refresh and OK buttons, in a panel docked on the left. The page address is Avelour.BaseConfigUrl
 * plus "information?confId=" and the controller's name. OnLoad loads it first, and setController
 * reloads it only once that load has run, so the two can come in either order. showProperties
 * moves to the UI thread, passes the device to the controller and asks the application to show
 * this view. Closing and OK only hide the form, so one instance is reused.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.iwindows;
using WeifenLuo.WinFormsUI.Docking;
using com.zalrenex.wijilib.actions;
namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Vue pour gérer l'affichage des propriétés d'un matériel.
    /// </summary>
    public class VDeviceProperties : MyDockContent, IVSensorProperties
    {
        /// <summary>
        /// Le contrôleur utilisé.
        /// </summary>
        CDeviceState _controller;

        /// <summary>
        /// Indique si le formulaire a déjà été chargé.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Created in the constructor by WebBrowserManager; its Control fills the form area above
        /// the button panel.
        /// </summary>
        com.zalrenex.iwindows.IWebBrowser _webBrowser;

        /// <summary>
        /// Constructeur.
        /// </summary>
        public VDeviceProperties()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which sets the localizer's ResourceManager to
            // null.
            localizer1.ResourceManager = TranslationManager.Default;

            _webBrowser = com.zalrenex.iwindows.WebBrowserManager.newBrowser(this);
            _webBrowser.Control.SendToBack();
            _webBrowser.Control.Dock = DockStyle.Fill;
            _webBrowser.Control.Name = "browser";
            _webBrowser.Control.BackColor = Color.White;
            this.Controls.Add(_webBrowser.Control);
        }



        /// <summary>
        /// Modifier le contrôleur utilisé.
        /// </summary>
        /// <param name="controller">Le nouveau contrôleur.</param>
        public void setController(CDeviceState controller)
        {
            this._controller = controller;
            // Before the form has loaded, the controller is only stored, and OnLoad builds the
            // address from it later.
            if (_loaded)
                _webBrowser.Load(Avelour.BaseConfigUrl + "information?confId=" + _controller.getName());
        }

        /// <summary>
        /// Retourne le contrôleur utilisé.
        /// </summary>
        /// <returns></returns>
        public CDeviceState getController()
        {
            return _controller;
        }

        /// <summary>
        /// Lors du chargement du form.
        /// </summary>
        /// <param name="e">Param Eventargs</param>
        protected override void OnLoad(EventArgs e)
        {
            _loaded = true;
            // With no controller yet, the page is requested with confId=_STATE_, and a later
            // setController call reloads it with the controller's name.
            string dd = (_controller != null) ? _controller.getName() : "_STATE_";
            _webBrowser.Load(Avelour.BaseConfigUrl + "information?confId=" + dd);
        }

        /// <summary>
        /// Retourne la position dans le container.
        /// </summary>
        public override DockState DefaultDockState
        {
            get
            {
                return DockState.DockLeft;
            }
        }

        /// <summary>
        /// Affiche les propriétés du matériel actuel.
        /// </summary>
        public void showProperties()
        {
            showProperties(null);
        }

        /// <summary>
        /// Affiche les propriétés du capteur demandé.
        /// </summary>
        public void showProperties(CDevice device)
        {
            // Lets callers on other threads use this method: the call is queued on the UI thread
            // with the same device and this call returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Act<CDevice>(showProperties), device);
                return;
            }
           
            // A null device, as sent by the parameterless overload, keeps whatever the controller
            // already holds and only brings the view forward.
            if (device != null)
            {
                updateProperties(device);
            }
            ViewServices.getInstance().GetApplication().ShowView(this);
        }

        /// <summary>
        /// Met à jour les propriétés du matériel.
        /// </summary>
        /// <param name="device">Le matériel à mettre à jour.</param>
        public void updateProperties(CDevice device)
        {
            // Without a controller the device is dropped with no error.
            if (_controller != null)
                _controller.setDevice(device);
        }

        /// <summary>
        /// Lors de la fermeture du form.
        /// </summary>
        /// <param name="e">Param EventArgs</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // A close that is not part of disposal is cancelled and the form hidden, so the
            // controller and loaded page survive for the next showProperties.
            if (!Disposing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Lors du clic sur refresh.
        /// </summary>
        /// <param name="sender">Param Object</param>
        /// <param name="e">Param Eventargs</param>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Stops here when a BeforeRefresh handler set Cancel; otherwise the read-state action
            // is launched.
            if (raiseBeforeRefresh())
                return;
            CommunicationServices.getInstance()
              .LaunchAction(CommunicationServices.getInstance()
              .GetAction_ReadState());


        }

        /// <summary>
        /// Lors du clic sur OK.
        /// </summary>
        /// <param name="sender">Param Object</param>
        /// <param name="e">Param EventArgs</param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        public event  CancelEventHandler BeforeRefresh;

        /// <summary>
        /// All handlers receive the same CancelEventArgs, so a later handler can overwrite the
        /// Cancel value set by an earlier one; with no handlers the refresh goes ahead.
        /// </summary>
        bool raiseBeforeRefresh()
        {
            if (BeforeRefresh!=null)
            {
                CancelEventArgs e = new CancelEventArgs();
                BeforeRefresh(this, e);
                return e.Cancel;
            }
            
            return false;
        }


        /// <summary>
        /// Nettoyer les ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être libérées; false sinon.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the localizer created in InitializeComponent.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button _btnOK;
        private Localizer.Localizer localizer1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _btnRefresh;
        /// <summary>
        /// Builds the layout: a 25-pixel panel docked at the bottom, Refresh on its left and OK on
        /// its right. OK is also the AcceptButton, so Enter runs it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this._btnRefresh = new System.Windows.Forms.Button();
            this._btnOK = new System.Windows.Forms.Button();
            this.localizer1 = new Localizer.Localizer(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._btnRefresh);
            this.panel1.Controls.Add(this._btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 398);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.MinimumSize = new System.Drawing.Size(0, 25);
            this.panel1.Name = "panel1";
            this.localizer1.SetProperty(this.panel1, null);
            this.localizer1.SetResourceID(this.panel1, null);
            this.panel1.Size = new System.Drawing.Size(379, 25);
            this.panel1.TabIndex = 1;
            // 
            // _btnRefresh
            // 
            this._btnRefresh.AutoSize = true;
            this._btnRefresh.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnRefresh.Dock = System.Windows.Forms.DockStyle.Left;
            this._btnRefresh.FlatAppearance.BorderSize = 0;
            this._btnRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this._btnRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this._btnRefresh.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this._btnRefresh.Location = new System.Drawing.Point(0, 0);
            this._btnRefresh.Margin = new System.Windows.Forms.Padding(15, 3, 0, 3);
            this._btnRefresh.Name = "_btnRefresh";
            this.localizer1.SetProperty(this._btnRefresh, null);
            this.localizer1.SetResourceID(this._btnRefresh, "Base_Refresh");
            this._btnRefresh.Size = new System.Drawing.Size(70, 25);
            this._btnRefresh.TabIndex = 5;
            this._btnRefresh.Text = "Refresh";
            this._btnRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnRefresh.UseVisualStyleBackColor = true;
            this._btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // _btnOK
            // 
            this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOK.Dock = System.Windows.Forms.DockStyle.Right;
            this._btnOK.Location = new System.Drawing.Point(304, 0);
            this._btnOK.MinimumSize = new System.Drawing.Size(0, 25);
            this._btnOK.Name = "_btnOK";
            this.localizer1.SetProperty(this._btnOK, null);
            this.localizer1.SetResourceID(this._btnOK, "Base_Ok");
            this._btnOK.Size = new System.Drawing.Size(75, 25);
            this._btnOK.TabIndex = 0;
            this._btnOK.Text = "OK";
            this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "6212";
            // 
            // VDeviceProperties
            // 
            this.AcceptButton = this._btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(379, 423);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(273, 229);
            this.Name = "VDeviceProperties";
            this.localizer1.SetProperty(this, null);
            this.localizer1.SetResourceID(this, "VSensorProperties_Title");
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Propriétés du capteur";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
