/*
 * Modal fixed-size dialog with no control box that asks the user to choose a default time zone. It
 * shows an HTML-rendered message above a time zone chooser and an OK button. The constructor
 * raises the minimum height so the rendered message fits, up to two thirds of the primary screen's
 * working area. OK stores the chosen zone in the settings and saves them, and its DialogResult
 * closes the dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Localizer;
using TheArtOfDev.HtmlRenderer.WinForms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VTimeZoneChooserError : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TimezoneChooser timezoneChooser1;
        private HtmlPanel _label;
        private TableLayoutPanel _layout;
        private Button _btn1;
		private FlowLayoutPanel flowLayoutPanel1;
		private Localizer.Localizer localizer1;

        public VTimeZoneChooserError()
        {
            InitializeComponent();
            localizer1.ResourceManager = TranslationManager.Default;
			_btn1.Text = TranslationManager.Default.t("Base_Ok");

            // The minimum width keeps the chooser visible plus a 20-pixel margin.
            MinimumSize = new Size(timezoneChooser1.Width + 20, 100);

            // The HTML is measured at the panel's current width and compared with the panel's
            // designed height.
            var height = HtmlRender.Measure(_label.CreateGraphics(), _label.Text, _label.Width).Height;
            if (height != _label.Size.Height)
            {
                // The form grows by the difference plus 30. For example, Height 185, label 84 and
                // measured 150 give 185 + 66 + 30 = 281. On a 900-pixel working area the cap is
                // 600, so 281 is kept.
                var size = Height + (HtmlRender.Measure(_label.CreateGraphics(), _label.Text, _label.Width).Height - _label.Size.Height) + 30;
                if (size > Screen.PrimaryScreen.WorkingArea.Height*2/3)
                {
                    size = Screen.PrimaryScreen.WorkingArea.Height*2/3;
                }
                MinimumSize = new Size(MinimumSize.Width, (int)size);
            }
        }

	    private void _btn1_Click(object sender, EventArgs e)
	    {
		    // The settings are saved at once, and the button's DialogResult of OK then closes the
		    // dialog.
		    Settings.Instance.DefaultTimeZone = timezoneChooser1.getTimezone();
			Settings.Instance.Save();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
			this.components = new System.ComponentModel.Container();
			this._label = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
			this._layout = new System.Windows.Forms.TableLayoutPanel();
			this._btn1 = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.localizer1 = new Localizer.Localizer(this.components);
			this.timezoneChooser1 = new TimezoneChooser();
			this._layout.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.SuspendLayout();
			// 
			// _label
			// 
			this._label.AutoScroll = true;
			this._label.AutoScrollMinSize = new System.Drawing.Size(323, 18);
			this._label.BackColor = System.Drawing.SystemColors.Control;
			this._label.Dock = System.Windows.Forms.DockStyle.Fill;
			this._label.Location = new System.Drawing.Point(0, 0);
			this._label.Name = "_label";
			this.localizer1.SetProperty(this._label, null);
			this.localizer1.SetResourceID(this._label, "VTimeZoneChooserError_Text");
			this._label.Size = new System.Drawing.Size(323, 84);
			this._label.TabIndex = 5;
			this._label.Tag = "";
			this._label.Text = "ab";
			// 
			// _layout
			// 
			this._layout.AutoSize = true;
			this._layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._layout.ColumnCount = 9;
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._layout.Controls.Add(this._btn1, 8, 2);
			this._layout.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._layout.Location = new System.Drawing.Point(0, 117);
			this._layout.Name = "_layout";
			this.localizer1.SetProperty(this._layout, null);
			this.localizer1.SetResourceID(this._layout, null);
			this._layout.RowCount = 3;
			this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._layout.Size = new System.Drawing.Size(323, 29);
			this._layout.TabIndex = 6;
			// 
			// _btn1
			// 
			this._btn1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._btn1.AutoSize = true;
			this._btn1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btn1.Location = new System.Drawing.Point(237, 3);
			this._btn1.MinimumSize = new System.Drawing.Size(60, 0);
			this._btn1.Name = "_btn1";
			this.localizer1.SetProperty(this._btn1, "Text");
			this.localizer1.SetResourceID(this._btn1, null);
			this._btn1.Size = new System.Drawing.Size(83, 23);
			this._btn1.TabIndex = 2;
			this._btn1.Text = "OK";
			this._btn1.UseVisualStyleBackColor = true;
			this._btn1.Click += new System.EventHandler(this._btn1_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.timezoneChooser1);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 84);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.localizer1.SetProperty(this.flowLayoutPanel1, null);
			this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(323, 33);
			this.flowLayoutPanel1.TabIndex = 7;
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "954";
			// 
			// timezoneChooser1
			// 
			this.timezoneChooser1.AutoSize = true;
			this.timezoneChooser1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.timezoneChooser1.Location = new System.Drawing.Point(3, 3);
			this.timezoneChooser1.Name = "timezoneChooser1";
			this.localizer1.SetProperty(this.timezoneChooser1, null);
			this.timezoneChooser1.ReadOnly = false;
			this.localizer1.SetResourceID(this.timezoneChooser1, null);
			this.timezoneChooser1.Size = new System.Drawing.Size(254, 27);
			this.timezoneChooser1.TabIndex = 0;
			// 
			// VTimeZoneChooserError
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(323, 146);
			this.ControlBox = false;
			this.Controls.Add(this._label);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this._layout);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "VTimeZoneChooserError";
			this.localizer1.SetProperty(this, "Text");
			this.localizer1.SetResourceID(this, "VTimeZoneChooserError_Title");
			this.Text = "VTimeZoneChooserError";
			this._layout.ResumeLayout(false);
			this._layout.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

				}
		#endregion
    }
}
