/*
 * Provides the settings panel for a volume filter that has no editable inputs: the layout holds no
 * child controls, so the panel only keeps the base provider and the VolumeFilterDefinition
 * assigned through Filter. Because the constructor leaves the update counter at one,
 * controlChanged never reaches updateFilter or raises Validated, and fillFromFilter does nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	/// <summary>
	/// Settings panel for the calculated volume filter; it has no input controls, so only the
	/// filter reference is held.
	/// </summary>
	public class CalculatedVolumeFilterConfiguration : UserControl, IFilterConfigurationControl
	{
		/// <summary>
		/// Update counter: while it is above zero, fillFromFilter and controlChanged return at
		/// once.
		/// </summary>
		protected int _updatingUi = 0;
		protected IOneDataProvider _currentBaseProvider = null;
		protected VolumeFilterDefinition _filter = null;
		private System.ComponentModel.IContainer components = null;
		private Net.Miginfocom.Winforms.MigLayout migLayout1;

		public CalculatedVolumeFilterConfiguration()
		{
			// The counter is raised here and never lowered, so controlChanged and fillFromFilter
			// always return early in this panel.
			_updatingUi++;
			this.InitializeComponent();
			// In design mode the panel is given a fresh filter through the Filter setter, so it
			// holds a VolumeFilterDefinition there too.
			if (this.DesignMode)
			{
				Filter = this.createFilter();
			}
		}

		public void setBaseProvider(IOneDataProvider iOneDataProvider)	
		{
				_currentBaseProvider = iOneDataProvider;
		}	
		private void onCombinationChanged(object sender, EventArgs e)
		{
			controlChanged();
		}
		/// <summary>
		/// Returns a new filter without assigning it; callers set it on the panel through Filter.
		/// </summary>
		public IFilterDefinition createFilter()
		{
			return new VolumeFilterDefinition();
		}

		/// <summary>
		/// The measure name is not used; the name comes only from the translation key.
		/// </summary>
		public string getDefaultName(string baseMeasureName)
		{
			return TranslationManager.Default.t("CalculatedVolumeFilter_name");
		}
	
		public IFilterDefinition Filter
		{
			get
			{
				return this._filter;
			}
			set
			{
				// Setting the same instance or a filter of another type is ignored, leaving the
				// current filter unchanged.
				if (value == this._filter) return;
				if (!this.canConfigureFilter(value)) return;
				this._filter = (VolumeFilterDefinition)value;
			}
		}

		public bool canConfigureFilter(IFilterDefinition filter)
		{
			return filter != null && filter is VolumeFilterDefinition;
		}

		protected void updateFilter()
		{
			var filter = this._filter;
		}
		protected void fillFromFilter()
		{
			if (_updatingUi > 0) return;
			try
			{
				_updatingUi++;

			}
			finally
			{
				_updatingUi--;
			}
		}

		/// <summary>
		/// Writes the controls into the filter and then raises Validated so the owner can react to
		/// the changed filter.
		/// </summary>
		protected void controlChanged()
		{
			if (_updatingUi > 0) return;
			this.updateFilter();
			this.OnValidated(System.EventArgs.Empty);
		}

		private void ctrl_ValueChanged(object sender, EventArgs e)
		{
			this.controlChanged();
		}

		public override string ToString()
		{
			return TranslationManager.Default.t("CalculatedVolumeFilter_name");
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
			this.SuspendLayout();
			// 
			// migLayout1
			// 
			this.migLayout1.BorderColor = System.Drawing.Color.Black;
			this.migLayout1.BorderSize = 1;
			this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this.migLayout1.ColumnConstraints = "[para]0[para]0[250lp,fill]20[para]0[fill,min][35lp, grow, fill]";
			this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
			this.migLayout1.Location = new System.Drawing.Point(0, 0);
			this.migLayout1.MinimumSize = new System.Drawing.Size(20, 0);
			this.migLayout1.Name = "migLayout1";
			this.migLayout1.RowConstraints = "[al top,min!]0";
			this.migLayout1.Size = new System.Drawing.Size(561, 36);
			this.migLayout1.TabIndex = 13;
			// 
			// CalculatedVolumeFilterConfiguration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.migLayout1);
			this.Name = "CalculatedVolumeFilterConfiguration";
			this.Size = new System.Drawing.Size(561, 36);
			this.ResumeLayout(false);
		}
	}
}
