namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    partial class GraphPresentationBarConfig
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            _chkSecondColor = new CheckBoxToggle();
            _chkBorder = new CheckBoxToggle();
            _txtFillColor = new ColorPicker.ColorPickerCombobox();
            _lblBorder = new System.Windows.Forms.Label();
            _lblSecondColor = new System.Windows.Forms.Label();
            migLayout1.SuspendLayout();
            SuspendLayout();
            // 
            // migLayout1
            // 
            migLayout1.AutoSize = true;
            migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            migLayout1.BorderColor = System.Drawing.Color.Black;
            migLayout1.BorderSize = 1;
            migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            migLayout1.ColumnConstraints = "[para]0[para]0[para]0[para]0[ grow, fill]";
            migLayout1.Controls.Add(_chkSecondColor);
            migLayout1.Controls.Add(_chkBorder);
            migLayout1.Controls.Add(_txtFillColor);
            migLayout1.Controls.Add(_lblBorder);
            migLayout1.Controls.Add(_lblSecondColor);
            migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            migLayout1.Location = new System.Drawing.Point(0, 0);
            migLayout1.MinimumSize = new System.Drawing.Size(273, 24);
            migLayout1.Name = "migLayout1";
            migLayout1.RowConstraints = "[al top,min!]0";
            migLayout1.Size = new System.Drawing.Size(273, 24);
            migLayout1.TabIndex = 0;
            // 
            // _chkSecondColor
            // 
            _chkSecondColor.AutoSize = true;
            _chkSecondColor.Location = new System.Drawing.Point(79, 3);
            _chkSecondColor.Name = "_chkSecondColor";
            _chkSecondColor.OffColor = System.Drawing.Color.Silver;
            _chkSecondColor.OnColor = System.Drawing.Color.LimeGreen;
            _chkSecondColor.Size = new System.Drawing.Size(33, 18);
            _chkSecondColor.TabIndex = 14;
            _chkSecondColor.Text = "Off";
            _chkSecondColor.BorderColor = System.Drawing.SystemColors.ControlText;
            _chkSecondColor.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            _chkSecondColor.BorderColorHover = System.Drawing.SystemColors.Highlight;
            _chkSecondColor.ForeColorOff = System.Drawing.SystemColors.ControlText;
            _chkSecondColor.UseSelectable = true;
            _chkSecondColor.UseVisualStyleBackColor = true;
            migLayout1.SetControlConstraints(_chkSecondColor, "cell 1 0");
            _chkSecondColor.CheckedChanged += OnSecondColorCheckedChanged;
            // 
            // _chkBorder
            // 
            _chkBorder.AutoSize = true;
            _chkBorder.Location = new System.Drawing.Point(237, 3);
            _chkBorder.Name = "_chkBorder";
            _chkBorder.OffColor = System.Drawing.Color.Silver;
            _chkBorder.OnColor = System.Drawing.Color.LimeGreen;
            _chkBorder.Size = new System.Drawing.Size(33, 18);
            _chkBorder.TabIndex = 14;
            _chkBorder.Text = "Off";
            _chkBorder.BorderColor = System.Drawing.SystemColors.ControlText;
            _chkBorder.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            _chkBorder.BorderColorHover = System.Drawing.SystemColors.Highlight;
            _chkBorder.ForeColorOff = System.Drawing.SystemColors.ControlText;
            _chkBorder.UseSelectable = true;
            _chkBorder.UseVisualStyleBackColor = true;
            migLayout1.SetControlConstraints(_chkBorder, "cell 4 0");
            _chkBorder.CheckedChanged += OnSettingChanged;
            // 
            // _txtFillColor
            // 
            migLayout1.SetControlConstraints(_txtFillColor, "cell 2 0");
            _txtFillColor.Enabled = false;
            _txtFillColor.Location = new System.Drawing.Point(118, 3);
            _txtFillColor.MaximumSize = new System.Drawing.Size(30, 18);
            _txtFillColor.MinimumSize = new System.Drawing.Size(30, 18);
            _txtFillColor.Name = "_txtFillColor";
            _txtFillColor.SelectedItem = System.Drawing.Color.Wheat;
            _txtFillColor.Size = new System.Drawing.Size(30, 18);
            _txtFillColor.TabIndex = 15;
            _txtFillColor.Text = "colorPickerCombobox1";
            _txtFillColor.SelectedItemChanged += OnSettingChanged;
            // 
            // _lblBorder
            // 
            _lblBorder.AutoSize = true;
            migLayout1.SetControlConstraints(_lblBorder, "cell 3 0");
            _lblBorder.Location = new System.Drawing.Point(164, 6);
            _lblBorder.Margin = new System.Windows.Forms.Padding(13, 6, 3, 0);
            _lblBorder.Name = "_lblBorder";
            _lblBorder.Size = new System.Drawing.Size(67, 18);
            _lblBorder.TabIndex = 11;
            _lblBorder.Text = "Show border";
            // 
            // _lblSecondColor
            // 
            _lblSecondColor.AutoSize = true;
            migLayout1.SetControlConstraints(_lblSecondColor, "cell 0 0");
            _lblSecondColor.Location = new System.Drawing.Point(3, 6);
            _lblSecondColor.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            _lblSecondColor.Name = "_lblSecondColor";
            _lblSecondColor.Size = new System.Drawing.Size(70, 18);
            _lblSecondColor.TabIndex = 11;
            _lblSecondColor.Text = "Second color";
            // 
            // GraphPresentationBarConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(migLayout1);
            this.Name = "GraphPresentationBarConfig";
            this.Size = new System.Drawing.Size(273, 24);
            migLayout1.ResumeLayout(false);
            migLayout1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private System.Windows.Forms.Label _lblSecondColor;
        private System.Windows.Forms.Label _lblBorder;
        private CheckBoxToggle _chkBorder;
        private ColorPicker.ColorPickerCombobox _txtFillColor;
        private CheckBoxToggle _chkSecondColor;
    }
}
