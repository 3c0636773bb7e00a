using com.zalrenex.Windows.Forms;
namespace com.zalrenex.welrilio.view.Forms
{
    partial class GraphConfig:  MyDockContent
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
      // Only the designer's container is disposed here; the image lists and thread of the other
      // part are left alone.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      // Must run after disposing components so the base class tears down child controls last.
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this._btnApply = new System.Windows.Forms.Button();
      this._btnCancel = new System.Windows.Forms.Button();
      this._lstMeasures = new BrightIdeasSoftware.ObjectListView();
      this._colName = new BrightIdeasSoftware.OLVColumn();
      this.panel1 = new System.Windows.Forms.Panel();
      this.panel3 = new System.Windows.Forms.Panel();
      this._btnListDown = new LittleButton();
      this._btnListUp = new LittleButton();
      this._btnAddData = new System.Windows.Forms.Button();
      this.panel2 = new System.Windows.Forms.Panel();
      this._btnRemoveData = new System.Windows.Forms.Button();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this._pnlContentsLayout = new Net.Miginfocom.Winforms.MigLayout();
      this.flowLayoutPanel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._lstMeasures)).BeginInit();
      this.panel1.SuspendLayout();
      this.panel3.SuspendLayout();
      this.SuspendLayout();
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.AutoSize = true;
      this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.flowLayoutPanel1.Controls.Add(this._btnApply);
      this.flowLayoutPanel1.Controls.Add(this._btnCancel);
      this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
      this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 392);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(784, 29);
      this.flowLayoutPanel1.TabIndex = 1;
      // 
      // _btnApply
      // 
      this._btnApply.AutoSize = true;
      this._btnApply.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._btnApply.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dxp;
      this._btnApply.Location = new System.Drawing.Point(704, 3);
      this._btnApply.Name = "_btnApply";
      this._btnApply.Size = new System.Drawing.Size(77, 23);
      this._btnApply.TabIndex = 1;
      this._btnApply.Text = "Appliquer";
      this._btnApply.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this._btnApply.UseVisualStyleBackColor = true;
      this._btnApply.Click += new System.EventHandler(this._btnApply_Click);
      // 
      // _btnCancel
      // 
      this._btnCancel.Location = new System.Drawing.Point(623, 3);
      this._btnCancel.Name = "_btnCancel";
      this._btnCancel.Size = new System.Drawing.Size(75, 23);
      this._btnCancel.TabIndex = 2;
      this._btnCancel.Text = "Annuler";
      this._btnCancel.UseVisualStyleBackColor = true;
      this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
      // 
      // _lstMeasures
      // 
      this._lstMeasures.AllColumns.Add(this._colName);
      this._lstMeasures.AllowDrop = true;
      this._lstMeasures.AlternateRowBackColor = System.Drawing.Color.WhiteSmoke;
      this._lstMeasures.BackgroundImageTiled = true;
      this._lstMeasures.CellEditEnterChangesRows = true;
      this._lstMeasures.CellEditTabChangesRows = true;
      this._lstMeasures.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._colName});
      this._lstMeasures.Cursor = System.Windows.Forms.Cursors.Default;
      this._lstMeasures.Dock = System.Windows.Forms.DockStyle.Fill;
      this._lstMeasures.EmptyListMsg = "No data in the graph";
      this._lstMeasures.FullRowSelect = true;
      this._lstMeasures.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this._lstMeasures.HideSelection = false;
      this._lstMeasures.HighlightBackgroundColor = System.Drawing.SystemColors.Highlight;
      this._lstMeasures.IsSimpleDragSource = true;
      this._lstMeasures.IsSimpleDropSink = true;
      this._lstMeasures.Location = new System.Drawing.Point(0, 0);
      this._lstMeasures.MultiSelect = false;
      this._lstMeasures.Name = "_lstMeasures";
      this._lstMeasures.OwnerDraw = true;
      this._lstMeasures.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this._lstMeasures.SelectAllOnControlA = false;
      this._lstMeasures.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.Submenu;
      this._lstMeasures.SelectedColumnTint = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      this._lstMeasures.ShowCommandMenuOnRightClick = true;
      this._lstMeasures.ShowGroups = false;
      this._lstMeasures.ShowImagesOnSubItems = true;
      this._lstMeasures.ShowItemToolTips = true;
      this._lstMeasures.Size = new System.Drawing.Size(200, 311);
      this._lstMeasures.SpaceBetweenGroups = 20;
      this._lstMeasures.TabIndex = 2;
      this._lstMeasures.TintSortColumn = true;
      this._lstMeasures.UnfocusedHighlightBackgroundColor = System.Drawing.SystemColors.Highlight;
      this._lstMeasures.UseAlternatingBackColors = true;
      this._lstMeasures.UseCompatibleStateImageBehavior = false;
      this._lstMeasures.UseFilterIndicator = true;
      this._lstMeasures.UseFiltering = true;
      this._lstMeasures.UseHyperlinks = true;
      this._lstMeasures.View = System.Windows.Forms.View.List;
      this._lstMeasures.SelectedIndexChanged += new System.EventHandler(this._lstMeasures_SelectedIndexChanged);
      // 
      // _colName
      // 
      this._colName.AspectName = "_name";
      this._colName.FillsFreeSpace = true;
      this._colName.Groupable = false;
      this._colName.IsTileViewColumn = true;
      this._colName.Sortable = false;
      this._colName.Width = 200;
      this._colName.WordWrap = true;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this._lstMeasures);
      this.panel1.Controls.Add(this.panel3);
      this.panel1.Controls.Add(this._btnAddData);
      this.panel1.Controls.Add(this.panel2);
      this.panel1.Controls.Add(this._btnRemoveData);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(200, 392);
      this.panel1.TabIndex = 3;
      // 
      // panel3
      // 
      this.panel3.AutoSize = true;
      this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panel3.Controls.Add(this._btnListDown);
      this.panel3.Controls.Add(this._btnListUp);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel3.Location = new System.Drawing.Point(0, 311);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(200, 25);
      this.panel3.TabIndex = 4;
      // 
      // _btnListDown
      // 
      this._btnListDown.AutoSize = true;
      this._btnListDown.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._btnListDown.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyq;
      this._btnListDown.Location = new System.Drawing.Point(31, 0);
      this._btnListDown.Name = "_btnListDown";
      this._btnListDown.Size = new System.Drawing.Size(22, 22);
      this._btnListDown.TabIndex = 0;
      this._btnListDown.Text = null;
      this._btnListDown.UseVisualStyleBackColor = true;
      this._btnListDown.Click += new System.EventHandler(this._btnListDown_Click);
      // 
      // _btnListUp
      // 
      this._btnListUp.AutoSize = true;
      this._btnListUp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._btnListUp.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyv;
      this._btnListUp.Location = new System.Drawing.Point(3, 0);
      this._btnListUp.Name = "_btnListUp";
      this._btnListUp.Size = new System.Drawing.Size(22, 22);
      this._btnListUp.TabIndex = 0;
      this._btnListUp.Text = null;
      this._btnListUp.UseVisualStyleBackColor = true;
      this._btnListUp.Click += new System.EventHandler(this._btnListUp_Click);
      // 
      // _btnAddData
      // 
      this._btnAddData.AutoSize = true;
      this._btnAddData.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._btnAddData.Dock = System.Windows.Forms.DockStyle.Bottom;
      this._btnAddData.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dxw;
      this._btnAddData.Location = new System.Drawing.Point(0, 336);
      this._btnAddData.Name = "_btnAddData";
      this._btnAddData.Size = new System.Drawing.Size(200, 23);
      this._btnAddData.TabIndex = 1;
      this._btnAddData.Text = "Ajouter une donnée calculée";
      this._btnAddData.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this._btnAddData.UseVisualStyleBackColor = true;
      this._btnAddData.Click += new System.EventHandler(this._btnAddData_Click);
      // 
      // panel2
      // 
      this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel2.Location = new System.Drawing.Point(0, 359);
      this.panel2.MaximumSize = new System.Drawing.Size(0, 10);
      this.panel2.MinimumSize = new System.Drawing.Size(0, 5);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(200, 10);
      this.panel2.TabIndex = 4;
      // 
      // _btnRemoveData
      // 
      this._btnRemoveData.AutoSize = true;
      this._btnRemoveData.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._btnRemoveData.Dock = System.Windows.Forms.DockStyle.Bottom;
      this._btnRemoveData.Image = global::com.zalrenex.welrilio.view.Properties.Resources.equ;
      this._btnRemoveData.Location = new System.Drawing.Point(0, 369);
      this._btnRemoveData.Name = "_btnRemoveData";
      this._btnRemoveData.Size = new System.Drawing.Size(200, 23);
      this._btnRemoveData.TabIndex = 1;
      this._btnRemoveData.Text = "Supprimer la donnée";
      this._btnRemoveData.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this._btnRemoveData.UseVisualStyleBackColor = true;
      this._btnRemoveData.Click += new System.EventHandler(this._btnRemoveData_Click);
      // 
      // splitter1
      // 
      this.splitter1.BackColor = System.Drawing.SystemColors.ActiveCaption;
      this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.splitter1.Location = new System.Drawing.Point(200, 0);
      this.splitter1.MinExtra = 400;
      this.splitter1.MinSize = 200;
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(6, 392);
      this.splitter1.TabIndex = 4;
      this.splitter1.TabStop = false;
      // 
      // _pnlContentsLayout
      // 
      this._pnlContentsLayout.BorderColor = System.Drawing.Color.Black;
      this._pnlContentsLayout.BorderSize = 1;
      this._pnlContentsLayout.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
      this._pnlContentsLayout.ColumnConstraints = "15[fill,grow]15";
      this._pnlContentsLayout.Dock = System.Windows.Forms.DockStyle.Fill;
      this._pnlContentsLayout.LayoutConstraints = "hidemode 1,gap 0,ins 0,flowy";
      this._pnlContentsLayout.Location = new System.Drawing.Point(206, 0);
      this._pnlContentsLayout.MinimumSize = new System.Drawing.Size(30, 30);
      this._pnlContentsLayout.Name = "_pnlContentsLayout";
      this._pnlContentsLayout.RowConstraints = "10[al top, min!]0[al top, min!]10[al top, min!]0[al top, min!]10";
      this._pnlContentsLayout.Size = new System.Drawing.Size(578, 392);
      this._pnlContentsLayout.TabIndex = 0;
      // 
      // GraphConfig
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(784, 421);
      this.Controls.Add(this._pnlContentsLayout);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.flowLayoutPanel1);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "GraphConfig";
      this.Text = "Configuration du graphique";
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._lstMeasures)).EndInit();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.panel3.ResumeLayout(false);
      this.panel3.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

        #endregion

    /// <summary>
    /// Field names must match the Name strings set in InitializeComponent for the designer to
    /// round-trip.
    /// </summary>
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Button _btnApply;
    private System.Windows.Forms.Button _btnCancel;
    private BrightIdeasSoftware.ObjectListView _lstMeasures;
    private BrightIdeasSoftware.OLVColumn _colName;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button _btnAddData;
    private System.Windows.Forms.Button _btnRemoveData;
    private System.Windows.Forms.Panel panel3;
    private LittleButton _btnListDown;
    private LittleButton _btnListUp;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Splitter splitter1;
    /// <summary>
    /// Rows are added at run time by cell index 0 to 3, matching the four RowConstraints entries.
    /// </summary>
    private Net.Miginfocom.Winforms.MigLayout _pnlContentsLayout;
    }
}
