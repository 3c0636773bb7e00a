/*
 * A WinForms panel edits the line width of a stick graph model through a single up-down box.
 * Setting Model copies the width into the box through fillUi, and user edits flow back through
 * event_Changed and fillModel, which then raises Validated. The _updatingUi counter blocks the
 * change handler while the UI is being filled, so programmatic updates are not written back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	public class GraphPresentationStickConfig : UserControl, IGraphConfigurationTypeConfig
	{
		private System.ComponentModel.IContainer components = null;
		private Net.Miginfocom.Winforms.MigLayout migLayout1;
		private com.zalrenex.Windows.Forms.SelectAllUpDown _txtLineWidth;
		private Label _lblLineWidth;
		protected int _updatingUi = 0;
		protected DataProviderGraphStick _model = null;

		public GraphPresentationStickConfig()
		{
			// The counter is raised around setup and lowered before Model is set, so the setter's
			// fillUi call is not skipped.
			_updatingUi++;
			try
			{
				InitializeComponent();
				_lblLineWidth.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_LineWidth");
			}
			catch (Exception)
			{
			}
			_updatingUi--;
			this.Model = createModel();
		}

		public IDataProviderGraph Model
		{
			get
			{
				return _model;
			}
			set
			{
				// A model of any other type is ignored, and the current one is kept.
				if (canConfigureModel(value))
				{
					_model = (DataProviderGraphStick)value;
					fillUi();
				}
			}
		}

		public bool canConfigureModel(IDataProviderGraph model)
		{
			return (model is DataProviderGraphStick);
		}

		public IDataProviderGraph createModel()
		{
			return new DataProviderGraphStick();
		}

		protected void fillModel()
		{
			_model.Width = (double)_txtLineWidth.Value;
		}

		protected void fillUi()
		{
			if (_updatingUi > 0) return;
			// Off the UI thread, the call is re-run on the UI thread and then returns.
			if (this.InvokeRequired) { this.Invoke(new com.zalrenex.Act(fillUi)); return; }
			try
			{
				_updatingUi++;
				_txtLineWidth.Value = (Decimal)_model.Width;
			}
			finally
			{
				_updatingUi--;
			}
		}

		private void event_Changed(object sender, EventArgs e)
		{
			Control control = sender as Control;
			if (control == null || control.Enabled)
			{
				if (_updatingUi > 0) return;
				fillModel();
				this.OnValidated(EventArgs.Empty);
			}
		}

		public override string ToString()
		{
			return TranslationManager.Default.t("GraphPresentation_Type_Stick");
		}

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
			this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
			this._lblLineWidth = new System.Windows.Forms.Label();
			this._txtLineWidth = new com.zalrenex.Windows.Forms.SelectAllUpDown();
			this.migLayout1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._txtLineWidth)).BeginInit();
			this.SuspendLayout();

			this.migLayout1.AutoSize = true;
			this.migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.migLayout1.BorderColor = System.Drawing.Color.Black;
			this.migLayout1.BorderSize = 1;
			this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this.migLayout1.ColumnConstraints = "[para]0[para]0[para]0[para]0[ grow, fill]";
			this.migLayout1.Controls.Add(this._lblLineWidth);
			this.migLayout1.Controls.Add(this._txtLineWidth);
			this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
			this.migLayout1.Location = new System.Drawing.Point(0, 0);
			this.migLayout1.MinimumSize = new System.Drawing.Size(107, 26);
			this.migLayout1.Name = "migLayout1";
			this.migLayout1.RowConstraints = "[al top,min!]0";
			this.migLayout1.Size = new System.Drawing.Size(135, 26);
			this.migLayout1.TabIndex = 0;

			this._lblLineWidth.AutoSize = true;
			this.migLayout1.SetControlConstraints(this._lblLineWidth, "cell 0 0");
			this._lblLineWidth.Location = new System.Drawing.Point(3, 6);
			this._lblLineWidth.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblLineWidth.Name = "_lblLineWidth";
			this._lblLineWidth.Size = new System.Drawing.Size(55, 20);
			this._lblLineWidth.TabIndex = 13;
			this._lblLineWidth.Text = "Line width";

			this.migLayout1.SetControlConstraints(this._txtLineWidth, "cell 1 0");
			this._txtLineWidth.DecimalPlaces = 1;
			this._txtLineWidth.Increment = new decimal(new int[] {
            2,
            0,
            0,
            65536});
			this._txtLineWidth.InterceptArrowKeys = false;
			this._txtLineWidth.Location = new System.Drawing.Point(64, 3);
			this._txtLineWidth.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this._txtLineWidth.MaximumSize = new System.Drawing.Size(40, 0);
			this._txtLineWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._txtLineWidth.Name = "_txtLineWidth";
			this._txtLineWidth.SelectionLength = 0;
			this._txtLineWidth.SelectionStart = 0;
			this._txtLineWidth.Size = new System.Drawing.Size(40, 20);
			this._txtLineWidth.TabIndex = 14;
			this._txtLineWidth.ValidateOnTyping = false;
			this._txtLineWidth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._txtLineWidth.ValueChanged += new System.EventHandler(this.event_Changed);

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.migLayout1);
			this.Name = "GraphPresentationStickConfig";
			this.Size = new System.Drawing.Size(135, 26);

			this.migLayout1.ResumeLayout(false);
			this.migLayout1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._txtLineWidth)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
