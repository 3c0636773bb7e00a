/*
 * Prompts for a password in a small dialog. Ok and Cancel, or Enter and Escape, close it with
 * DialogResult.OK or Cancel, and the caller then reads the text through getPassword. The localizer
 * replaces captions with translated strings keyed by the resource IDs set in InitializeComponent.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    using com.zalrenex.welrilio.view.Properties;
    using com.zalrenex.Windows.Forms;
    using Localizer;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class VAskExpertPassword : Form
    {
        private IContainer components = null;
        private Button _btnCancel;
        private SelectAllTextBox _txtPassword;
        private Button _btnOk;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Button _btnShowPassword;
        private Localizer localizer1;

        public VAskExpertPassword() {
            InitializeComponent();
            // Must come after InitializeComponent, which sets ResourceManager to null.
            localizer1.ResourceManager = TranslationManager.Default;
        }

        /// <summary>
        /// Despite its name, this handles the form's VisibleChanged event and focuses the password
        /// box whenever the form becomes visible.
        /// </summary>
        private void _btnCancel_VisibleChanged(object sender, EventArgs e) {
            if (this.Visible) {
                this._txtPassword.Focus();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the box's text as typed, which may be empty, whether the dialog closed with OK
        /// or Cancel.
        /// </summary>
        public string getPassword() {
            return this._txtPassword.Text;
        }

        private void InitializeComponent() {
            this.components = new Container();
            this._btnOk = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.label1 = new Label();
            this._btnShowPassword = new Button();
            this._btnCancel = new Button();
            this._txtPassword = new SelectAllTextBox();
            this.localizer1 = new Localizer(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.localizer1.BeginInit();
            base.SuspendLayout();
            this._btnOk.AutoSize = true;
            this._btnOk.DialogResult = DialogResult.OK;
            this._btnOk.Location = new Point(3, 30);
            this._btnOk.Name = "_btnOk";
            this.localizer1.SetProperty(this._btnOk, null);
            this.localizer1.SetResourceID(this._btnOk, "Base_Ok");
            this._btnOk.Size = new Size(70, 0x17);
            this._btnOk.TabIndex = 3;
            this._btnOk.Text = "Ok";
            this._btnOk.UseVisualStyleBackColor = true;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._btnShowPassword, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this._btnOk, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this._btnCancel, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this._txtPassword, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.localizer1.SetProperty(this.tableLayoutPanel1, null);
            this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(0x143, 0x38);
            this.tableLayoutPanel1.TabIndex = 0;
            this.label1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label1, 4);
            this.label1.Dock = DockStyle.Fill;
            this.label1.Location = new Point(3, 0);
            this.label1.Name = "label1";
            this.localizer1.SetProperty(this.label1, null);
            this.localizer1.SetResourceID(this.label1, "VAskExpertPassword_Text");
            this.label1.Size = new Size(0x13D, 0x1a);
            this.label1.TabIndex = 0;
            this.label1.Text = "Pour passer en mode expert vous devez saisir le mot de passe\r\n ";
            this._btnShowPassword.AutoSize = true;
            this._btnShowPassword.DialogResult = DialogResult.None;
            this._btnShowPassword.Image = Resources.ero;
            this._btnShowPassword.Location = new Point(3, 30);
            this._btnShowPassword.Name = "_btnShowPassword";
            this.localizer1.SetProperty(this._btnShowPassword, null);
            this.localizer1.SetResourceID(this._btnShowPassword, "Base_ShowPassword");
            this._btnShowPassword.Size = new Size(0x19, 0x17);
            this._btnShowPassword.TabIndex = 2;
            this._btnShowPassword.UseVisualStyleBackColor = true;
            this._btnShowPassword.Click += new EventHandler(this._btnShowPassword_Click);
            this._btnCancel.AutoSize = true;
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new Point(3, 30);
            this._btnCancel.Name = "_btnCancel";
            this.localizer1.SetProperty(this._btnCancel, null);
            this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
            this._btnCancel.Size = new Size(70, 0x17);
            this._btnCancel.TabIndex = 4;
            this._btnCancel.Text = "Annuler";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._txtPassword.AllowEmpty = true;
            this._txtPassword.Dock = DockStyle.Top;
            this._txtPassword.Location = new Point(3, 30);
            this._txtPassword.Margin = new Padding(3, 4, 3, 3);
            this._txtPassword.MinimumSize = new Size(130, 4);
            this._txtPassword.Name = "_txtPassword";
            this.localizer1.SetProperty(this._txtPassword, null);
            this.localizer1.SetResourceID(this._txtPassword, null);
            this._txtPassword.Size = new Size(130, 20);
            this._txtPassword.TabIndex = 1;
            this._txtPassword.UseSystemPasswordChar = true;
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "140";
            base.AcceptButton = this._btnOk;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            base.CancelButton = this._btnCancel;
            base.ClientSize = new Size(0x143, 0x38);
            base.Controls.Add(this.tableLayoutPanel1);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.MinimumSize = new Size(0x153, 0x5f);
            base.Name = "VAskExpertPassword";
            this.localizer1.SetProperty(this, null);
            this.localizer1.SetResourceID(this, "VAskExpertPassword_Title");
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Mot de passe mode expert";
            base.VisibleChanged += new EventHandler(this._btnCancel_VisibleChanged);
            base.Load += new EventHandler(this.VPanelFTP_Load);
            base.Shown += new EventHandler(this.VAskExpertPassword_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.localizer1.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void VAskExpertPassword_Shown(object sender, EventArgs e) {
            if (this.Visible) {
                this._txtPassword.Focus();
            }
        }

        /// <summary>
        /// Clears the password on every load and fixes the minimum size to the designed size before
        /// auto-sizing.
        /// </summary>
        private void VPanelFTP_Load(object sender, EventArgs e) {
            base.MinimumSize = base.Size;
            base.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._txtPassword.Font = this.Font;
            this._txtPassword.Text = "";
            if (this.Visible) {
                this._txtPassword.Focus();
            }
        }

        /// <summary>
        /// Switches masking on or off so the typed password can be shown or hidden.
        /// </summary>
        private void _btnShowPassword_Click(object sender, EventArgs e) {
            this._txtPassword.UseSystemPasswordChar = !this._txtPassword.UseSystemPasswordChar;
        }
    }
}
