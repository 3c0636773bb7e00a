using com.zalrenex.Windows.Forms;
namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    partial class AggregationFilterConfiguration
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this._lblName = new System.Windows.Forms.Label();
            this._cmbPeriodType = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._cmbType = new com.zalrenex.Windows.Forms.LookupComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._txtPeriodMult = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this.littleButton1 = new LittleButton();
            this._pnlAdvanced = new Net.Miginfocom.Winforms.MigLayout();
            this._txtTimeShift = new TimeControl();
            this._chkAllowPartialPeriod = new CheckBoxToggle();
            this._chkTimeShift = new CheckBoxToggle();
            this.label2 = new System.Windows.Forms.Label();
            this._cmbPosition = new com.zalrenex.Windows.Forms.LookupComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._txtPeriodMult)).BeginInit();
            this.migLayout1.SuspendLayout();
            this._pnlAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblName
            // 
            this._lblName.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblName, "cell 0 0, gaptop 6");
            this._lblName.Location = new System.Drawing.Point(3, 6);
            this._lblName.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblName.Name = "_lblName";
            this._lblName.Size = new System.Drawing.Size(31, 21);
            this._lblName.TabIndex = 1;
            this._lblName.Text = "Type";
            // 
            // _cmbPeriodType
            // 
            this._cmbPeriodType.AllowTypeAllSymbols = false;
            this._cmbPeriodType.AutoSizeDropDown = true;
            this._cmbPeriodType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbPeriodType.ChangedBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._cmbPeriodType, "cell 4 0");
            this._cmbPeriodType.DropDownWidth = 56;
            this._cmbPeriodType.FocusBackColor = System.Drawing.Color.FromArgb(230, 230, 255);
            this._cmbPeriodType.FormattingEnabled = true;
            this._cmbPeriodType.ImageList = null;
            this._cmbPeriodType.Location = new System.Drawing.Point(251, 3);
            this._cmbPeriodType.MinimumSize = new System.Drawing.Size(73, 0);
            this._cmbPeriodType.Name = "_cmbPeriodType";
            this._cmbPeriodType.Size = new System.Drawing.Size(100, 21);
            this._cmbPeriodType.TabIndex = 9;
            this._cmbPeriodType.WriteValueOnItemChanged = true;
            this._cmbPeriodType.SelectedIndexChanged += new System.EventHandler(this.onControlChanged);
            // 
            // _cmbType
            // 
            this._cmbType.AllowTypeAllSymbols = false;
            this._cmbType.AutoSizeDropDown = true;
            this._cmbType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbType.ChangedBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._cmbType, "cell 1 0");
            this._cmbType.DropDownWidth = 56;
            this._cmbType.FocusBackColor = System.Drawing.Color.FromArgb(230, 230, 255);
            this._cmbType.FormattingEnabled = true;
            this._cmbType.ImageList = null;
            this._cmbType.Location = new System.Drawing.Point(40, 3);
            this._cmbType.MinimumSize = new System.Drawing.Size(73, 0);
            this._cmbType.Name = "_cmbType";
            this._cmbType.Size = new System.Drawing.Size(100, 21);
            this._cmbType.TabIndex = 12;
            this._cmbType.WriteValueOnItemChanged = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.migLayout1.SetControlConstraints(this.label1, "cell 2 0, gaptop 6");
            this.label1.Location = new System.Drawing.Point(156, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 21);
            this.label1.TabIndex = 10;
            this.label1.Text = "Période";
            // 
            // _txtPeriodMult
            // 
            this.migLayout1.SetControlConstraints(this._txtPeriodMult, "cell 3 0");
            this._txtPeriodMult.InterceptArrowKeys = false;
            this._txtPeriodMult.Location = new System.Drawing.Point(205, 3);
            this._txtPeriodMult.MaximumSize = new System.Drawing.Size(40, 0);
            this._txtPeriodMult.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this._txtPeriodMult.Name = "_txtPeriodMult";
            this._txtPeriodMult.SelectionLength = 0;
            this._txtPeriodMult.SelectionStart = 0;
            this._txtPeriodMult.Size = new System.Drawing.Size(40, 20);
            this._txtPeriodMult.TabIndex = 11;
            this._txtPeriodMult.ValidateOnTyping = false;
            this._txtPeriodMult.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // migLayout1
            // 
            this.migLayout1.BorderColor = System.Drawing.Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[min!,fill]10[para]0[fill,min][min!, fill][grow, fill]";
            this.migLayout1.Controls.Add(this.littleButton1);
            this.migLayout1.Controls.Add(this._pnlAdvanced);
            this.migLayout1.Controls.Add(this._cmbType);
            this.migLayout1.Controls.Add(this._cmbPeriodType);
            this.migLayout1.Controls.Add(this._lblName);
            this.migLayout1.Controls.Add(this.label1);
            this.migLayout1.Controls.Add(this._txtPeriodMult);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new System.Drawing.Point(0, 0);
            this.migLayout1.MinimumSize = new System.Drawing.Size(392, 128);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new System.Drawing.Size(502, 128);
            this.migLayout1.TabIndex = 13;
            // 
            // littleButton1
            // 
            this.littleButton1.AutoSize = true;
            this.littleButton1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.littleButton1.Dock = System.Windows.Forms.DockStyle.Top;
            this.migLayout1.SetControlConstraints(this.littleButton1, "cell 0 1, wrap 0, span");
            this.littleButton1.FlatAppearance.BorderSize = 1;
            this.littleButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.littleButton1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.littleButton1.Location = new System.Drawing.Point(3, 30);
            this.littleButton1.MaximumSize = new System.Drawing.Size(0, 14);
            this.littleButton1.Name = "littleButton1";
            this.littleButton1.Size = new System.Drawing.Size(114, 10);
            this.littleButton1.TabIndex = 15;
            this.littleButton1.Text = "Paramètres avancés";
            this.littleButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.littleButton1.UseVisualStyleBackColor = true;
            this.littleButton1.Click += new System.EventHandler(this.onShowAdvanced);
            // 
            // _pnlAdvanced
            // 
            this._pnlAdvanced.AutoSize = true;
            this._pnlAdvanced.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlAdvanced.BorderColor = System.Drawing.Color.Black;
            this._pnlAdvanced.BorderSize = 1;
            this._pnlAdvanced.BorderStyle = System.Windows.Forms.ButtonBorderStyle.Dotted;
            this._pnlAdvanced.ColumnConstraints = "[para]0[para][min!][grow, fill]";
            this.migLayout1.SetControlConstraints(this._pnlAdvanced, "cell 0 2, growx,shrinky, wrap 0,span");
            this._pnlAdvanced.Controls.Add(this._txtTimeShift);
            this._pnlAdvanced.Controls.Add(this._chkAllowPartialPeriod);
            this._pnlAdvanced.Controls.Add(this._chkTimeShift);
            this._pnlAdvanced.Controls.Add(this.label2);
            this._pnlAdvanced.Controls.Add(this._cmbPosition);
            this._pnlAdvanced.Controls.Add(this.label4);
            this._pnlAdvanced.Controls.Add(this.label3);
            this._pnlAdvanced.LayoutConstraints = "hidemode 1,ins 0";
            this._pnlAdvanced.Location = new System.Drawing.Point(3, 46);
            this._pnlAdvanced.MinimumSize = new System.Drawing.Size(386, 79);
            this._pnlAdvanced.Name = "_pnlAdvanced";
            this._pnlAdvanced.Padding = new System.Windows.Forms.Padding(1);
            this._pnlAdvanced.RowConstraints = "[al top,min!]0";
            this._pnlAdvanced.Size = new System.Drawing.Size(496, 79);
            this._pnlAdvanced.TabIndex = 13;
            this._pnlAdvanced.Visible = false;
            // 
            // _txtTimeShift
            // 
            this._txtTimeShift.AutoSize = true;
            this._txtTimeShift.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._txtTimeShift.BorderColor = System.Drawing.Color.Black;
            this._txtTimeShift.BorderSize = 1;
            this._txtTimeShift.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this._txtTimeShift.ColumnConstraints = "[al left,min!]0";
            this._pnlAdvanced.SetControlConstraints(this._txtTimeShift, "cell 2 1");
            this._txtTimeShift.FixedDays = -1;
            this._txtTimeShift.FixedSeconds = 0;
            this._txtTimeShift.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache, flowx";
            this._txtTimeShift.Location = new System.Drawing.Point(204, 31);
            this._txtTimeShift.MaximumValue = -1;
            this._txtTimeShift.MinimumSize = new System.Drawing.Size(174, 19);
            this._txtTimeShift.MinimumValue = 0;
            this._txtTimeShift.Name = "_txtTimeShift";
            this._txtTimeShift.RowConstraints = "[al top, min!]0";
            this._txtTimeShift.Size = new System.Drawing.Size(174, 19);
            this._txtTimeShift.TabIndex = 14;
            this._txtTimeShift.Text = "-1";
            // 
            // _chkAllowPartialPeriod
            // 
            this._chkAllowPartialPeriod.AutoSize = true;
            this._chkAllowPartialPeriod.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkAllowPartialPeriod.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkAllowPartialPeriod.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._pnlAdvanced.SetControlConstraints(this._chkAllowPartialPeriod, "cell 1 2");
            this._chkAllowPartialPeriod.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkAllowPartialPeriod.Location = new System.Drawing.Point(161, 56);
            this._chkAllowPartialPeriod.Name = "_chkAllowPartialPeriod";
            this._chkAllowPartialPeriod.OffColor = System.Drawing.Color.Silver;
            this._chkAllowPartialPeriod.OnColor = System.Drawing.Color.LimeGreen;
            this._chkAllowPartialPeriod.Size = new System.Drawing.Size(33, 19);
            this._chkAllowPartialPeriod.TabIndex = 13;
            this._chkAllowPartialPeriod.Text = "Off";
            this._chkAllowPartialPeriod.UseSelectable = true;
            this._chkAllowPartialPeriod.UseVisualStyleBackColor = true;
            this._chkAllowPartialPeriod.CheckedChanged += new System.EventHandler(this._chkTimeShift_CheckedChanged);
            // 
            // _chkTimeShift
            // 
            this._chkTimeShift.AutoSize = true;
            this._chkTimeShift.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkTimeShift.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkTimeShift.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._pnlAdvanced.SetControlConstraints(this._chkTimeShift, "cell 1 1");
            this._chkTimeShift.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkTimeShift.Location = new System.Drawing.Point(161, 31);
            this._chkTimeShift.Name = "_chkTimeShift";
            this._chkTimeShift.OffColor = System.Drawing.Color.Silver;
            this._chkTimeShift.OnColor = System.Drawing.Color.LimeGreen;
            this._chkTimeShift.Size = new System.Drawing.Size(33, 19);
            this._chkTimeShift.TabIndex = 13;
            this._chkTimeShift.Text = "Off";
            this._chkTimeShift.UseSelectable = true;
            this._chkTimeShift.UseVisualStyleBackColor = true;
            this._chkTimeShift.CheckedChanged += new System.EventHandler(this._chkTimeShift_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this.label2, "cell 0 0, gaptop 6");
            this.label2.Location = new System.Drawing.Point(4, 7);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.label2.Size = new System.Drawing.Size(44, 21);
            this.label2.TabIndex = 1;
            this.label2.Text = "Position";
            // 
            // _cmbPosition
            // 
            this._cmbPosition.AllowTypeAllSymbols = false;
            this._cmbPosition.AutoSizeDropDown = true;
            this._cmbPosition.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbPosition.ChangedBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this._pnlAdvanced.SetControlConstraints(this._cmbPosition, "cell 1 0,span");
            this._cmbPosition.DropDownWidth = 56;
            this._cmbPosition.FocusBackColor = System.Drawing.Color.FromArgb(230, 230, 255);
            this._cmbPosition.FormattingEnabled = true;
            this._cmbPosition.ImageList = null;
            this._cmbPosition.Location = new System.Drawing.Point(161, 4);
            this._cmbPosition.MinimumSize = new System.Drawing.Size(73, 0);
            this._cmbPosition.Name = "_cmbPosition";
            this._cmbPosition.Size = new System.Drawing.Size(100, 21);
            this._cmbPosition.TabIndex = 12;
            this._cmbPosition.WriteValueOnItemChanged = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this.label4, "cell 0 2, gaptop 6");
            this.label4.Location = new System.Drawing.Point(4, 59);
            this.label4.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label4.Name = "label4";
            this.label4.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.label4.Size = new System.Drawing.Size(151, 19);
            this.label4.TabIndex = 10;
            this.label4.Text = "Autoriser les périodes partielles";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this.label3, "cell 0 1, gaptop 6");
            this.label3.Location = new System.Drawing.Point(4, 28);
            this.label3.Name = "label3";
            this.label3.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.label3.Size = new System.Drawing.Size(68, 25);
            this.label3.TabIndex = 10;
            this.label3.Text = "Début différé";
            // 
            // AggregationFilterConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.migLayout1);
            this.Name = "AggregationFilterConfiguration";
            this.Size = new System.Drawing.Size(502, 125);
            ((System.ComponentModel.ISupportInitialize)(this._txtPeriodMult)).EndInit();
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this._pnlAdvanced.ResumeLayout(false);
            this._pnlAdvanced.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label _lblName;
        private com.zalrenex.Windows.Forms.LookupComboBox _cmbPeriodType;
        private System.Windows.Forms.Label label1;
        private com.zalrenex.Windows.Forms.SelectAllUpDown _txtPeriodMult;
        private com.zalrenex.Windows.Forms.LookupComboBox _cmbType;
        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private Net.Miginfocom.Winforms.MigLayout _pnlAdvanced;
        private CheckBoxToggle _chkTimeShift;
        private System.Windows.Forms.Label label2;
        private com.zalrenex.Windows.Forms.LookupComboBox _cmbPosition;
        private System.Windows.Forms.Label label3;
        private LittleButton littleButton1;
        private TimeControl _txtTimeShift;
        private CheckBoxToggle _chkAllowPartialPeriod;
        private System.Windows.Forms.Label label4;
    }
}
