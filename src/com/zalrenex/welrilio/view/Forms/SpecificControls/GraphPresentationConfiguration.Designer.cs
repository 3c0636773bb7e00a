using com.zalrenex.Windows.Forms;
namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    partial class GraphPresentationConfiguration
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this._cmbPresentationType = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._cmbUnit = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._txtColor = new ColorPicker.ColorPickerCombobox();
            this._lblType = new System.Windows.Forms.Label();
            this._lblUnit = new System.Windows.Forms.Label();
            this._lblColor = new System.Windows.Forms.Label();
            this._pnlGraphRepresentationType = new System.Windows.Forms.Panel();
            this.migLayout1.SuspendLayout();
            this.SuspendLayout();
            // 
            // migLayout1
            // 
            this.migLayout1.AutoSize = true;
            this.migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.BorderColor = System.Drawing.Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[para]20[para]0[min][ grow, fill]";
            this.migLayout1.Controls.Add(this._cmbPresentationType);
            this.migLayout1.Controls.Add(this._cmbUnit);
            this.migLayout1.Controls.Add(this._txtColor);
            this.migLayout1.Controls.Add(this._lblType);
            this.migLayout1.Controls.Add(this._lblUnit);
            this.migLayout1.Controls.Add(this._lblColor);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Top;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new System.Drawing.Point(0, 0);
            this.migLayout1.MinimumSize = new System.Drawing.Size(231, 54);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new System.Drawing.Size(755, 54);
            this.migLayout1.TabIndex = 0;
            // 
            // _cmbPresentationType
            // 
            this._cmbPresentationType.AllowTypeAllSymbols = false;
            this._cmbPresentationType.AutoSizeDropDown = true;
            this._cmbPresentationType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbPresentationType.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.migLayout1.SetControlConstraints(this._cmbPresentationType, "cell 1 1, span");
            this._cmbPresentationType.DropDownWidth = 56;
            this._cmbPresentationType.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cmbPresentationType.FormattingEnabled = true;
            this._cmbPresentationType.ImageList = null;
            this._cmbPresentationType.Location = new System.Drawing.Point(40, 30);
            this._cmbPresentationType.MinimumSize = new System.Drawing.Size(73, 0);
            this._cmbPresentationType.Name = "_cmbPresentationType";
            this._cmbPresentationType.Size = new System.Drawing.Size(100, 21);
            this._cmbPresentationType.TabIndex = 13;
            this._cmbPresentationType.WriteValueOnItemChanged = true;
            this._cmbPresentationType.SelectedIndexChanged += new System.EventHandler(this._cmbPresentationType_SelectedIndexChanged);
            // 
            // _cmbUnit
            // 
            this._cmbUnit.AllowTypeAllSymbols = false;
            this._cmbUnit.AutoSizeDropDown = true;
            this._cmbUnit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbUnit.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.migLayout1.SetControlConstraints(this._cmbUnit, "cell 3 0");
            this._cmbUnit.DropDownWidth = 56;
            this._cmbUnit.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cmbUnit.FormattingEnabled = true;
            this._cmbUnit.ImageList = null;
            this._cmbUnit.Location = new System.Drawing.Point(128, 3);
            this._cmbUnit.MinimumSize = new System.Drawing.Size(73, 0);
            this._cmbUnit.Name = "_cmbUnit";
            this._cmbUnit.Size = new System.Drawing.Size(100, 21);
            this._cmbUnit.TabIndex = 13;
            this._cmbUnit.WriteValueOnItemChanged = true;
            this._cmbUnit.SelectedIndexChanged += new System.EventHandler(this._cmbUnit_SelectedIndexChanged);
            // 
            // _txtColor
            // 
            this.migLayout1.SetControlConstraints(this._txtColor, "cell 1 0");
            this._txtColor.Location = new System.Drawing.Point(40, 3);
            this._txtColor.MaximumSize = new System.Drawing.Size(30, 20);
            this._txtColor.MinimumSize = new System.Drawing.Size(30, 20);
            this._txtColor.Name = "_txtColor";
            this._txtColor.SelectedItem = System.Drawing.Color.Wheat;
            this._txtColor.Size = new System.Drawing.Size(30, 20);
            this._txtColor.TabIndex = 1;
            this._txtColor.Text = "colorPickerCombobox1";
            this._txtColor.SelectedItemChanged += new System.EventHandler(this._txtColor_SelectedItemChanged);
            // 
            // _lblType
            // 
            this._lblType.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblType, "cell 0 1, gaptop 6");
            this._lblType.Location = new System.Drawing.Point(3, 33);
            this._lblType.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblType.Name = "_lblType";
            this._lblType.Size = new System.Drawing.Size(31, 21);
            this._lblType.TabIndex = 0;
            this._lblType.Text = "Type";
            // 
            // _lblUnit
            // 
            this._lblUnit.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblUnit, "cell 2 0, gaptop 6");
            this._lblUnit.Location = new System.Drawing.Point(96, 6);
            this._lblUnit.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblUnit.Name = "_lblUnit";
            this._lblUnit.Size = new System.Drawing.Size(26, 21);
            this._lblUnit.TabIndex = 0;
            this._lblUnit.Text = "Unit";
            // 
            // _lblColor
            // 
            this._lblColor.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblColor, "cell 0 0, gaptop 6");
            this._lblColor.Location = new System.Drawing.Point(3, 6);
            this._lblColor.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblColor.Name = "_lblColor";
            this._lblColor.Size = new System.Drawing.Size(31, 21);
            this._lblColor.TabIndex = 0;
            this._lblColor.Text = "Color";
            // 
            // _pnlGraphRepresentationType
            // 
            this._pnlGraphRepresentationType.AutoSize = true;
            this._pnlGraphRepresentationType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlGraphRepresentationType.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlGraphRepresentationType.Location = new System.Drawing.Point(0, 54);
            this._pnlGraphRepresentationType.Name = "_pnlGraphRepresentationType";
            this._pnlGraphRepresentationType.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this._pnlGraphRepresentationType.Size = new System.Drawing.Size(755, 200);
            this._pnlGraphRepresentationType.TabIndex = 1;
            // 
            // GraphPresentationConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._pnlGraphRepresentationType);
            this.Controls.Add(this.migLayout1);
            this.Name = "GraphPresentationConfiguration";
            this.Size = new System.Drawing.Size(755, 254);
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private System.Windows.Forms.Label _lblColor;
        private ColorPicker.ColorPickerCombobox _txtColor;
        private System.Windows.Forms.Label _lblUnit;
        private LookupComboBox _cmbUnit;
        private System.Windows.Forms.Label _lblType;
        private LookupComboBox _cmbPresentationType;
        private System.Windows.Forms.Panel _pnlGraphRepresentationType;

    }
}
