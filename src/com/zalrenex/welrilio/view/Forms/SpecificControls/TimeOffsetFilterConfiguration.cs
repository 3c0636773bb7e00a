/*
 * Edits the signed shift of a TimeOffsetFilterDefinition, with the toggle giving the direction and
 * the time control the size. Assigning Filter copies the filter into the controls through
 * fillFromFilter; control events go through ctrl_ValueChanged to controlChanged, which writes the
 * controls back with updateFilter and raises Validated. The shared _updatingUi counter keeps these
 * two directions from feeding into each other. Changes made before a filter is assigned are not
 * stored anywhere, though getDefaultName still reads them straight from the controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	/// <summary>
	/// Settings panel for a time shift, with a +/- toggle for the direction and a time control for
	/// the amount.
	/// </summary>
	public class TimeOffsetFilterConfiguration : UserControl, IFilterConfigurationControl
	{
		/// <summary>
		/// Above zero while controls are being filled; fillFromFilter and controlChanged return at
		/// once then.
		/// </summary>
		protected int _updatingUi = 0;
		protected IOneDataProvider _currentBaseProvider = null;
		protected TimeOffsetFilterDefinition _filter = null;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label _lblName;
		private Net.Miginfocom.Winforms.MigLayout migLayout1;
		private CheckBoxToggle _chkTimeShift;
		private TimeControl _txtTimeShift;

		public TimeOffsetFilterConfiguration()
		{
			// Blocks change handling while designer values are applied, so creating the panel does
			// not push them into a filter.
			_updatingUi++;
			this.InitializeComponent();
			try
			{
				if (this.DesignMode)
				{
					this._lblName.Text = "Offset";
				}
				else
				{
					// Only outside design mode is the time control hooked up; the toggle's
					// CheckedChanged is wired in InitializeComponent in both cases.
					this._txtTimeShift.ValueChanged += new EventHandler(this.ctrl_ValueChanged);
				}
			}
			finally
			{
				_updatingUi--;
			}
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
		public IFilterDefinition createFilter()
		{
			// A zero offset, which fillFromFilter shows with the toggle on.
			return new TimeOffsetFilterDefinition(0L);
		}

		public string getDefaultName(string baseMeasureName)
		{
			// The toggle gives the sign: when it is off the span is negated, and the format also
			// receives "+" or "-".
			return String.Format(TranslationManager.Default.t("TimeOffsetFilterConfiguration_Format"), StringUtilities.getTimeSpanString(this._chkTimeShift.Checked ? this._txtTimeShift.Value : -this._txtTimeShift.Value,null,false,false), this._chkTimeShift.Checked ? "+" : "-", baseMeasureName);
		}

		public IFilterDefinition Filter
		{
			get
			{
				return this._filter;
			}
			set
			{
				if (value == this._filter) return;
				if (!this.canConfigureFilter(value)) return;
				this._filter = (TimeOffsetFilterDefinition)value;
				// The setter only gets here with a non-null filter of the right type, so
				// fillFromFilter can read Offset directly.
				this.fillFromFilter();
			}
		}

		public bool canConfigureFilter(IFilterDefinition filter)
		{
			return filter != null && filter is TimeOffsetFilterDefinition;
		}

		protected void updateFilter()
		{
			// With no filter assigned yet, the control values are dropped.
			if (this._filter != null)
			{
				// Offset is stored in whole seconds with the sign taken from the toggle; 90.7 s
				// backward gives -90.
				this._filter.Offset = (long)(this._chkTimeShift.Checked?this._txtTimeShift.Value.TotalSeconds:-_txtTimeShift.Value.TotalSeconds);
			}
		}
		protected void fillFromFilter()
		{
			// Re-entry guard: control events raised while the controls are filled are not written
			// back into the filter.
			if (_updatingUi > 0) return;
			try
			{
				this._updatingUi++;
				// Zero counts as a forward shift, so the toggle shows "+".
				this._chkTimeShift.Checked = _filter.Offset >= 0;
				// Only the magnitude goes into the time control; an offset of -90 shows 90 with
				// the toggle off.
				this._txtTimeShift.Text = ((_filter.Offset>=0?_filter.Offset:-_filter.Offset)).ToString();
			}
			finally
			{
				_updatingUi--;
			}
		}

		protected void controlChanged()
		{
			if (_updatingUi > 0) return;
			this.updateFilter();
			// Validated tells the owner that the filter now holds the new offset.
			this.OnValidated(System.EventArgs.Empty);
		}

		private void ctrl_ValueChanged(object sender, EventArgs e)
		{
			this.controlChanged();
		}

		public override string ToString()
		{
			// The title is a fixed translation and does not depend on the current offset.
			return TranslationManager.Default.t("TimeOffsetFilterConfiguration_Title");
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
			this._lblName = new System.Windows.Forms.Label();
			this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
			this._txtTimeShift = new TimeControl();
			this._chkTimeShift = new CheckBoxToggle();
			this.migLayout1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _lblName
			// 
			this._lblName.AutoSize = true;
			this.migLayout1.SetControlConstraints(this._lblName, "cell 0 0");
			this._lblName.Location = new System.Drawing.Point(3, 6);
			this._lblName.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblName.Name = "_lblName";
			this._lblName.Size = new System.Drawing.Size(35, 19);
			this._lblName.TabIndex = 1;
			this._lblName.Text = "Offset";
			// 
			// migLayout1
			// 
			this.migLayout1.BorderColor = System.Drawing.Color.Black;
			this.migLayout1.BorderSize = 1;
			this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this.migLayout1.ColumnConstraints = "[para]0[para]0[250lp,fill]20[para]0[fill,min][35lp, grow, fill]";
			this.migLayout1.Controls.Add(this._txtTimeShift);
			this.migLayout1.Controls.Add(this._chkTimeShift);
			this.migLayout1.Controls.Add(this._lblName);
			this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
			this.migLayout1.Location = new System.Drawing.Point(0, 0);
			this.migLayout1.MinimumSize = new System.Drawing.Size(316, 25);
			this.migLayout1.Name = "migLayout1";
			this.migLayout1.RowConstraints = "[al top,min!]0";
			this.migLayout1.Size = new System.Drawing.Size(561, 36);
			this.migLayout1.TabIndex = 13;
			// 
			// _txtTimeShift
			// 
			this._txtTimeShift.AutoSize = true;
			this._txtTimeShift.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._txtTimeShift.BorderColor = System.Drawing.Color.Black;
			this._txtTimeShift.BorderSize = 1;
			this._txtTimeShift.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this._txtTimeShift.ColumnConstraints = "[al left,min!]0";
			this.migLayout1.SetControlConstraints(this._txtTimeShift, "cell 2 0");
			this._txtTimeShift.FixedDays = -1;
			this._txtTimeShift.FixedSeconds = -1;
			this._txtTimeShift.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache, flowx";
			this._txtTimeShift.Location = new System.Drawing.Point(78, 3);
			this._txtTimeShift.MaximumValue = -1;
			this._txtTimeShift.MinimumSize = new System.Drawing.Size(215, 19);
			this._txtTimeShift.MinimumValue = 0;
			this._txtTimeShift.Name = "_txtTimeShift";
			this._txtTimeShift.RowConstraints = "[al top, min!]0";
			this._txtTimeShift.Size = new System.Drawing.Size(244, 19);
			this._txtTimeShift.TabIndex = 14;
			this._txtTimeShift.Text = "-1";
			// 
			// _chkTimeShift
			// 
			this._chkTimeShift.AutoSize = true;
			this._chkTimeShift.BorderColor = System.Drawing.SystemColors.ControlText;
			this._chkTimeShift.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
			this._chkTimeShift.BorderColorHover = System.Drawing.SystemColors.Highlight;
			this._chkTimeShift.Checked = true;
			this._chkTimeShift.CheckState = System.Windows.Forms.CheckState.Checked;
			this.migLayout1.SetControlConstraints(this._chkTimeShift, "cell 1 0");
			this._chkTimeShift.ForeColorOff = System.Drawing.SystemColors.ControlText;
			this._chkTimeShift.Location = new System.Drawing.Point(44, 3);
			this._chkTimeShift.Name = "_chkTimeShift";
			this._chkTimeShift.OffColor = System.Drawing.Color.LightCoral;
			this._chkTimeShift.OffText = " - ";
			this._chkTimeShift.OnColor = System.Drawing.Color.LightGreen;
			this._chkTimeShift.OnText = " + ";
			this._chkTimeShift.Size = new System.Drawing.Size(28, 19);
			this._chkTimeShift.TabIndex = 13;
			this._chkTimeShift.Text = " + ";
			this._chkTimeShift.UseSelectable = true;
			this._chkTimeShift.UseVisualStyleBackColor = true;
			this._chkTimeShift.CheckedChanged += new System.EventHandler(this.ctrl_ValueChanged);
			// 
			// TimeOffsetFilterConfiguration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.migLayout1);
			this.Name = "TimeOffsetFilterConfiguration";
			this.Size = new System.Drawing.Size(561, 36);
			this.migLayout1.ResumeLayout(false);
			this.migLayout1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
