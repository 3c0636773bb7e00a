namespace com.zalrenex.welrilio.view.Forms
{
    partial class FilterCreation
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

        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnSaveAndShow = new System.Windows.Forms.Button();
            this._btnSaveOnly = new System.Windows.Forms.Button();
            this._btnShow = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.filterConfiguration1 = new com.zalrenex.welrilio.view.Forms.SpecificControls.FilterConfiguration();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this._btnSaveAndShow);
            this.flowLayoutPanel1.Controls.Add(this._btnSaveOnly);
            this.flowLayoutPanel1.Controls.Add(this._btnShow);
            this.flowLayoutPanel1.Controls.Add(this._btnCancel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 481);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(690, 29);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // _btnSaveAndShow
            // 
            this._btnSaveAndShow.AutoSize = true;
            this._btnSaveAndShow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnSaveAndShow.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnSaveAndShow.Image = com.zalrenex.welrilio.view.Properties.Resources.Save;
            this._btnSaveAndShow.Location = new System.Drawing.Point(554, 3);
            this._btnSaveAndShow.Name = "_btnSaveAndShow";
            this._btnSaveAndShow.Size = new System.Drawing.Size(133, 23);
            this._btnSaveAndShow.TabIndex = 0;
            this._btnSaveAndShow.Text = "Enregistrer et afficher";
            this._btnSaveAndShow.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnSaveAndShow.UseVisualStyleBackColor = true;
            this._btnSaveAndShow.Click += new System.EventHandler(this._btnSaveAndShow_Click);
            // 
            // _btnSaveOnly
            // 
            this._btnSaveOnly.AutoSize = true;
            this._btnSaveOnly.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnSaveOnly.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnSaveOnly.Image = com.zalrenex.welrilio.view.Properties.Resources.Save;
            this._btnSaveOnly.Location = new System.Drawing.Point(465, 3);
            this._btnSaveOnly.Name = "_btnSaveOnly";
            this._btnSaveOnly.Size = new System.Drawing.Size(83, 23);
            this._btnSaveOnly.TabIndex = 0;
            this._btnSaveOnly.Text = "Enregistrer";
            this._btnSaveOnly.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnSaveOnly.UseVisualStyleBackColor = true;
            this._btnSaveOnly.Visible = false;
            this._btnSaveOnly.Click += new System.EventHandler(this._btnSaveOnly_Click);
            // 
            // _btnShow
            // 
            this._btnShow.AutoSize = true;
            this._btnShow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnShow.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnShow.Image = com.zalrenex.welrilio.view.Properties.Resources.FileViewerPlus;
            this._btnShow.Location = new System.Drawing.Point(313, 3);
            this._btnShow.Name = "_btnShow";
            this._btnShow.Size = new System.Drawing.Size(146, 23);
            this._btnShow.TabIndex = 1;
            this._btnShow.Text = "Afficher sans enregistrer";
            this._btnShow.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnShow.UseVisualStyleBackColor = true;
            this._btnShow.Click += new System.EventHandler(this._btnShow_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(232, 3);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 2;
            this._btnCancel.Text = "Annuler";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // filterConfiguration1
            // 
            this.filterConfiguration1.AutoSize = true;
            this.filterConfiguration1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.filterConfiguration1.CanChangeDataType = true;
            this.filterConfiguration1.CanChangeFilter = true;
            this.filterConfiguration1.CanChangeDevice = true;
            this.filterConfiguration1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.filterConfiguration1.Filter = null;
            this.filterConfiguration1.Location = new System.Drawing.Point(0, 0);
            this.filterConfiguration1.Name = "filterConfiguration1";
            this.filterConfiguration1.ReallyShowOnGraph = true;
            this.filterConfiguration1.ReferenceDevice = null;
            this.filterConfiguration1.Size = new System.Drawing.Size(690, 481);
            this.filterConfiguration1.SubAutoSize = false;
            this.filterConfiguration1.SubScroll = true;
            this.filterConfiguration1.TabIndex = 2;
            // 
            // FilterCreation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 510);
            this.Controls.Add(this.filterConfiguration1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "FilterCreation";
            this.Text = "Ajouter une donnée calculée";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button _btnSaveAndShow;
        private System.Windows.Forms.Button _btnShow;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.Button _btnSaveOnly;
        private com.zalrenex.welrilio.view.Forms.SpecificControls.FilterConfiguration filterConfiguration1;
    }
}
