/*
 * Edits how a points graph is drawn: its symbol, whether the symbol is filled, and its size, all
 * held in a DataProviderGraphPoints model. Setting Model copies the model into the controls
 * through fillUi. A change in any control goes through event_Changed to fillModel, which writes
 * the values back and raises Validated. The shared _updatingUi counter guards both directions:
 * while it is above zero, fillUi returns at once and control changes do not write to the model.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	public class GraphPresentationPointsConfig : UserControl, IGraphConfigurationTypeConfig
	{
		private System.ComponentModel.IContainer components = null;
		private Net.Miginfocom.Winforms.MigLayout migLayout1;
		private Label _lblSymbol;
		/// <summary>
		/// A counter rather than a flag, so nested raises in the constructor and fillUi each undo
		/// only their own step.
		/// </summary>
		protected int _updatingUi = 0;
		/// <summary>
		/// Stays null if setup throws before createModel runs.
		/// </summary>
		protected DataProviderGraphPoints _model = null;
		private com.zalrenex.Windows.Forms.LookupComboBox _cmbSymbols;
		private Label _lblFill;
		private CheckBoxToggle _chkFill;
		private Label _lblSize;
		private com.zalrenex.Windows.Forms.SelectAllUpDown _txtSize;

		public GraphPresentationPointsConfig()
		{
			_updatingUi++;
			try
			{
				InitializeComponent();
				this._lblSymbol.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_Symbol");
				this._lblFill.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_Fill");
				this._lblSize.Text = TranslationManager.Default.t("GraphPresentationPointsConfig_Label_Size");
				// Only the first entry whose value is None is removed, so None cannot be chosen
				// from the list.
				List<TranslatedValue<object>> symbols = TranslationManager.Default.getEnumTranslatedValues(typeof(DataProviderGraphLine.GraphSymbolType));
				for (int i = 0; i < symbols.Count; i++)
				{
					if ((DataProviderGraphLine.GraphSymbolType)symbols[i].Value == DataProviderGraphLine.GraphSymbolType.NONE)
					{
						symbols.RemoveAt(i);
						break;
					}
				}
				_cmbSymbols.DataSource = symbols;
				_cmbSymbols.ValueMember = "Value";
				_cmbSymbols.DisplayMember = "Translation";
				// The model is set while the counter is still raised, so fillUi returns at once.
				// The controls keep their designer defaults, such as size 7, until Model is set
				// again.
				this.Model = createModel();
			}
			catch(System.Exception)
			{}
			// Lowered outside the try, so the counter drops back even when setup throws.
			_updatingUi--;
		}

		public IDataProviderGraph Model
		{
			get
			{
				return _model;
			}
			set
			{
				// A value of any other type, or null, is ignored, and the current model and
				// controls stay as they are.
				if (canConfigureModel(value))
				{
					_model = (DataProviderGraphPoints)value;
					fillUi();
				}
			}
		}

		public bool canConfigureModel(IDataProviderGraph model)
		{
			return (model is DataProviderGraphPoints);
		}

		public IDataProviderGraph createModel()
		{
			return new DataProviderGraphPoints();
		}

		/// <summary>
		/// Runs whenever the symbol, fill or size changes, and always writes all three values. Size
		/// ranges from 4 to 30 in steps of 0.2.
		/// </summary>
		protected void fillModel()
		{
			_model.SymbolType = (DataProviderGraphLine.GraphSymbolType)_cmbSymbols.SelectedValue;
			_model.Fill = _chkFill.Checked;
			_model.Size = (double)_txtSize.Value;
		}

		protected void fillUi()
		{
			// Stops the change events that the writes below fire from starting another fill.
			if (_updatingUi > 0) return;
			// Control properties must be written on the UI thread, so a call from another thread
			// is re-sent there and finishes there.
			if (this.InvokeRequired) { this.Invoke(new com.zalrenex.Act(fillUi)); return; }
			try
			{
				// Keeps each control's change event from calling fillModel while the three
				// controls are being filled one by one. Otherwise the model could get values that
				// are only partly copied.
				_updatingUi++;
				this._cmbSymbols.SelectedValue = _model.SymbolType;
				this._chkFill.Checked = _model.Fill;
				_txtSize.Value = (decimal)_model.Size;
			}
			finally
			{
				_updatingUi--;
			}
		}

		private void event_Changed(object sender, System.EventArgs e)
		{
			Control control = sender as Control;
			// Disabled controls never write to the model.
			if (control == null || control.Enabled)
			{
				if (_updatingUi > 0) return;
				fillModel();
				// Validated tells the owner that the model has just been changed.
				this.OnValidated(System.EventArgs.Empty);
			}
		}

		#region Code généré par le Concepteur de composants
		/// <summary>
		/// Gives the translated type name instead of the control's default text.
		/// </summary>
		public override string ToString()
		{
			return TranslationManager.Default.t("GraphPresentation_Type_Points");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the control in a single row: each label sits in the cell just before its input.
		/// The change events of all three inputs lead to event_Changed.
		/// </summary>
		private void InitializeComponent()
		{
			this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
			this._cmbSymbols = new com.zalrenex.Windows.Forms.LookupComboBox();
			this._lblSymbol = new System.Windows.Forms.Label();
			this._lblFill = new System.Windows.Forms.Label();
			this._chkFill = new CheckBoxToggle();
			this._lblSize = new System.Windows.Forms.Label();
			this._txtSize = new com.zalrenex.Windows.Forms.SelectAllUpDown();
			this.migLayout1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._txtSize)).BeginInit();
			this.SuspendLayout();

			//
			// migLayout1
			//
			this.migLayout1.AutoSize = true;
			this.migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.migLayout1.BorderColor = System.Drawing.Color.Black;
			this.migLayout1.BorderSize = 1;
			this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this.migLayout1.ColumnConstraints = "[para]0[para]0[para]0[para]0[ grow, fill]";
			this.migLayout1.Controls.Add(this._txtSize);
			this.migLayout1.Controls.Add(this._lblSize);
			this.migLayout1.Controls.Add(this._chkFill);
			this.migLayout1.Controls.Add(this._lblFill);
			this.migLayout1.Controls.Add(this._cmbSymbols);
			this.migLayout1.Controls.Add(this._lblSymbol);
			this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
			this.migLayout1.Location = new System.Drawing.Point(0, 0);
			this.migLayout1.MinimumSize = new System.Drawing.Size(301, 27);
			this.migLayout1.Name = "migLayout1";
			this.migLayout1.RowConstraints = "[al top,min!]0";
			this.migLayout1.Size = new System.Drawing.Size(301, 27);
			this.migLayout1.TabIndex = 0;

			//
			// _cmbSymbols
			//
			this._cmbSymbols.AllowTypeAllSymbols = false;
			this._cmbSymbols.AutoSizeDropDown = true;
			this._cmbSymbols.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
			this._cmbSymbols.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
			this.migLayout1.SetControlConstraints(this._cmbSymbols, "cell 1 0");
			this._cmbSymbols.DropDownWidth = 56;
			this._cmbSymbols.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
			this._cmbSymbols.FormattingEnabled = true;
			this._cmbSymbols.ImageList = null;
			this._cmbSymbols.Location = new System.Drawing.Point(55, 3);
			this._cmbSymbols.MinimumSize = new System.Drawing.Size(73, 0);
			this._cmbSymbols.Name = "_cmbSymbols";
			this._cmbSymbols.Size = new System.Drawing.Size(100, 21);
			this._cmbSymbols.TabIndex = 13;
			this._cmbSymbols.WriteValueOnItemChanged = true;
			this._cmbSymbols.SelectedIndexChanged += new System.EventHandler(this.event_Changed);

			//
			// _lblSymbol
			//
			this._lblSymbol.AutoSize = true;
			this.migLayout1.SetControlConstraints(this._lblSymbol, "cell 0 0");
			this._lblSymbol.Location = new System.Drawing.Point(3, 6);
			this._lblSymbol.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblSymbol.Name = "_lblSymbol";
			this._lblSymbol.Size = new System.Drawing.Size(46, 21);
			this._lblSymbol.TabIndex = 11;
			this._lblSymbol.Text = "Symbols";

			//
			// _lblFill
			//
			this._lblFill.AutoSize = true;
			this.migLayout1.SetControlConstraints(this._lblFill, "cell 4 0, gaptop 6");
			this._lblFill.Location = new System.Drawing.Point(240, 6);
			this._lblFill.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblFill.Name = "_lblFill";
			this._lblFill.Size = new System.Drawing.Size(19, 19);
			this._lblFill.TabIndex = 12;
			this._lblFill.Text = "Fill";

			//
			// _chkFill
			//
			this._chkFill.AutoSize = true;
			this._chkFill.BorderColor = System.Drawing.SystemColors.ControlText;
			this._chkFill.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
			this._chkFill.BorderColorHover = System.Drawing.SystemColors.Highlight;
			this.migLayout1.SetControlConstraints(this._chkFill, "cell 5 0");
			this._chkFill.ForeColorOff = System.Drawing.SystemColors.ControlText;
			this._chkFill.Location = new System.Drawing.Point(265, 3);
			this._chkFill.Name = "_chkFill";
			this._chkFill.OffColor = System.Drawing.Color.Silver;
			this._chkFill.OnColor = System.Drawing.Color.LimeGreen;
			this._chkFill.Size = new System.Drawing.Size(33, 21);
			this._chkFill.TabIndex = 15;
			this._chkFill.Text = "Off";
			this._chkFill.UseSelectable = true;
			this._chkFill.UseVisualStyleBackColor = true;
			this._chkFill.CheckedChanged += new System.EventHandler(this.event_Changed);

			//
			// _lblSize
			//
			this._lblSize.AutoSize = true;
			this.migLayout1.SetControlConstraints(this._lblSize, "cell 2 0, gaptop 6");
			this._lblSize.Location = new System.Drawing.Point(161, 6);
			this._lblSize.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblSize.Name = "_lblSize";
			this._lblSize.Size = new System.Drawing.Size(27, 21);
			this._lblSize.TabIndex = 16;
			this._lblSize.Text = "Size";

			//
			// _txtSize
			//
			this.migLayout1.SetControlConstraints(this._txtSize, "cell 3 0");
			this._txtSize.Increment = new decimal(new int[] {
            2,
            0,
            0,
            65536});
			this._txtSize.InterceptArrowKeys = false;
			this._txtSize.Location = new System.Drawing.Point(194, 3);
			this._txtSize.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
			this._txtSize.MaximumSize = new System.Drawing.Size(40, 0);
			this._txtSize.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
			this._txtSize.Name = "_txtSize";
			this._txtSize.SelectionLength = 0;
			this._txtSize.SelectionStart = 0;
			this._txtSize.Size = new System.Drawing.Size(40, 20);
			this._txtSize.TabIndex = 17;
			this._txtSize.ValidateOnTyping = false;
			this._txtSize.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
			this._txtSize.ValueChanged += new System.EventHandler(this.event_Changed);

			//
			// GraphPresentationPointsConfig
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.migLayout1);
			this.Name = "GraphPresentationPointsConfig";
			this.Size = new System.Drawing.Size(301, 27);
			
			this.migLayout1.ResumeLayout(false);
			this.migLayout1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._txtSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
