/*
 * Shows text in a read-only box inside one shared modal dialog with an Ok button. The single
 * instance is built when the type is first used. Each Show call reuses it with a new caption and
 * text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VInfos : Form
    {
        /// <summary>
        /// Created once for the whole process; ShowDialog hides rather than disposes it on close,
        /// so it can be shown again.
        /// </summary>
        private static VInfos _instance = new VInfos();
        private System.ComponentModel.IContainer components;
        private RichTextBox _txtInfos;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button _btnOk;

        private VInfos()
        {
            InitializeComponent();
        }

        public static void Show(string text, string caption)
        {
            _instance.Text = caption;
            _instance._txtInfos.Text = text;
            // Blocks until the Ok button, whose DialogResult is OK, or the window's close box ends
            // the dialog.
            _instance.ShowDialog();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._txtInfos = new System.Windows.Forms.RichTextBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnOk = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _txtInfos
            // 
            this._txtInfos.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtInfos.Location = new System.Drawing.Point(0, 0);
            this._txtInfos.Name = "_txtInfos";
            this._txtInfos.ReadOnly = true;
            this._txtInfos.Size = new System.Drawing.Size(376, 176);
            this._txtInfos.TabIndex = 0;
            this._txtInfos.Text = "";
            this._txtInfos.WordWrap = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this._btnOk);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 176);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(376, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // _btnOk
            // 
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.Location = new System.Drawing.Point(298, 3);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 0;
            this._btnOk.Text = "Ok";
            this._btnOk.UseVisualStyleBackColor = true;
            // 
            // VInfos
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 205);
            this.Controls.Add(this._txtInfos);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "VInfos";
            this.Text = "Informations";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
