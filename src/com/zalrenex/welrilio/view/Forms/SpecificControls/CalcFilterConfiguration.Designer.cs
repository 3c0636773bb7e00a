using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	public partial class CalcFilterConfiguration : System.Windows.Forms.UserControl, com.zalrenex.welrilio.view.Forms.SpecificControls.IFilterConfigurationControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		private System.Windows.Forms.Label _lblOutputDataType;
		private System.Windows.Forms.Label _lblTable;
		private com.zalrenex.Windows.Forms.SelectAllUpDown _txtProbe;
		private com.zalrenex.Windows.Forms.LookupComboBox _cmbType;
		private Net.Miginfocom.Winforms.MigLayout migLayout1;
		private Net.Miginfocom.Winforms.MigLayout _pnlAdvanced;
		private CheckBoxToggle _chkFormula;
		private System.Windows.Forms.Label _lblFormula;
		private LittleButton littleButton1;
		private System.Windows.Forms.Label _lblProbe;
		private TableTypeControl _txtTable;
		private System.Windows.Forms.Panel _pnlMathEditor;
		private MathParserEditor _txtMathEditor;
		private System.Windows.Forms.Label _lblParseError;
		private System.Windows.Forms.LinkLabel _lnkExcel;
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcFilterConfiguration));
            com.zalrenex.parser.MathParser mathParser1 = new com.zalrenex.parser.MathParser();
            this._lblOutputDataType = new System.Windows.Forms.Label();
            this._cmbType = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._lblTable = new System.Windows.Forms.Label();
            this._txtProbe = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this._lnkExcel = new System.Windows.Forms.LinkLabel();
            this._txtTable = new com.zalrenex.welrilio.view.Forms.SpecificControls.TableTypeControl();
            this.littleButton1 = new com.zalrenex.Windows.Forms.LittleButton();
            this._pnlAdvanced = new Net.Miginfocom.Winforms.MigLayout();
            this._lblParseError = new System.Windows.Forms.Label();
            this._pnlMathEditor = new System.Windows.Forms.Panel();
            this._txtMathEditor = new com.zalrenex.welrilio.view.Forms.SpecificControls.MathParserEditor();
            this._chkFormula = new CheckBoxToggle();
            this._lblFormula = new System.Windows.Forms.Label();
            this._lblProbe = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._txtProbe)).BeginInit();
            this.migLayout1.SuspendLayout();
            this._pnlAdvanced.SuspendLayout();
            this._pnlMathEditor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtMathEditor)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblOutputDataType
            // 
            this._lblOutputDataType.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblOutputDataType, "cell 0 0");
            this._lblOutputDataType.Location = new System.Drawing.Point(3, 6);
            this._lblOutputDataType.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblOutputDataType.Name = "_lblOutputDataType";
            this._lblOutputDataType.Size = new System.Drawing.Size(89, 21);
            this._lblOutputDataType.TabIndex = 1;
            this._lblOutputDataType.Text = "Output DataType";
            // 
            // _cmbType
            // 
            this._cmbType.AllowTypeAllSymbols = false;
            this._cmbType.AutoSizeDropDown = true;
            this._cmbType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbType.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.migLayout1.SetControlConstraints(this._cmbType, "cell 1 0");
            this._cmbType.DropDownWidth = 10;
            this._cmbType.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cmbType.FormattingEnabled = true;
            this._cmbType.ImageList = null;
            this._cmbType.Location = new System.Drawing.Point(98, 3);
            this._cmbType.MinimumSize = new System.Drawing.Size(244, 0);
            this._cmbType.Name = "_cmbType";
            this._cmbType.Size = new System.Drawing.Size(244, 21);
            this._cmbType.TabIndex = 12;
            this._cmbType.WriteValueOnItemChanged = true;
            // 
            // _lblTable
            // 
            this._lblTable.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblTable, "cell 0 1");
            this._lblTable.Location = new System.Drawing.Point(3, 33);
            this._lblTable.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblTable.Name = "_lblTable";
            this._lblTable.Size = new System.Drawing.Size(86, 23);
            this._lblTable.TabIndex = 10;
            this._lblTable.Text = "Conversion table";
            // 
            // _txtProbe
            // 
            this._pnlAdvanced.SetControlConstraints(this._txtProbe, "cell 0 3");
            this._txtProbe.InterceptArrowKeys = false;
            this._txtProbe.Location = new System.Drawing.Point(141, 109);
            this._txtProbe.Maximum = new decimal(new int[] {
            254,
            0,
            0,
            0});
            this._txtProbe.MaximumSize = new System.Drawing.Size(40, 0);
            this._txtProbe.Name = "_txtProbe";
            this._txtProbe.SelectionLength = 0;
            this._txtProbe.SelectionStart = 0;
            this._txtProbe.Size = new System.Drawing.Size(40, 20);
            this._txtProbe.TabIndex = 11;
            this._txtProbe.ValidateOnTyping = false;
            // 
            // migLayout1
            // 
            this.migLayout1.BorderColor = System.Drawing.Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[250lp,fill]20[para]0[fill,min][35lp, grow, fill]";
            this.migLayout1.Controls.Add(this._lnkExcel);
            this.migLayout1.Controls.Add(this._txtTable);
            this.migLayout1.Controls.Add(this.littleButton1);
            this.migLayout1.Controls.Add(this._pnlAdvanced);
            this.migLayout1.Controls.Add(this._cmbType);
            this.migLayout1.Controls.Add(this._lblOutputDataType);
            this.migLayout1.Controls.Add(this._lblTable);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new System.Drawing.Point(0, 0);
            this.migLayout1.MinimumSize = new System.Drawing.Size(377, 235);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new System.Drawing.Size(674, 221);
            this.migLayout1.TabIndex = 13;
            // 
            // _lnkExcel
            // 
            this._lnkExcel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lnkExcel, "cell 0 2, span");
            this._lnkExcel.Location = new System.Drawing.Point(3, 62);
            this._lnkExcel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lnkExcel.Name = "_lnkExcel";
            this._lnkExcel.Size = new System.Drawing.Size(371, 13);
            this._lnkExcel.TabIndex = 17;
            this._lnkExcel.TabStop = true;
            this._lnkExcel.Text = "Pour obtenir une table de conversion, vous pouvez utiliser ce formulaire excel";
            this._lnkExcel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._lnkExcel_LinkClicked);
            // 
            // _txtTable
            // 
            this._txtTable.AutoSize = true;
            this._txtTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._txtTable.BorderColor = System.Drawing.Color.Black;
            this._txtTable.BorderSize = 1;
            this._txtTable.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this._txtTable.ColumnConstraints = "";
            this._txtTable.Columns = null;
            this.migLayout1.SetControlConstraints(this._txtTable, "cell 1 1");
            this._txtTable.FormTitle = null;
            this._txtTable.LayoutConstraints = "hidemode 1, flowx,gap 0,ins 0, nocache";
            this._txtTable.LocalizerLocal = null;
            this._txtTable.Location = new System.Drawing.Point(95, 27);
            this._txtTable.Margin = new System.Windows.Forms.Padding(0);
            this._txtTable.MinimumSize = new System.Drawing.Size(136, 29);
            this._txtTable.Name = "_txtTable";
            this._txtTable.RowConstraints = "";
            this._txtTable.Size = new System.Drawing.Size(250, 29);
            this._txtTable.TabIndex = 16;
            this._txtTable.Text = null;
            this._txtTable.Value = null;
            this._txtTable.ValueChanged += new System.EventHandler(this._txtTable_ValueChanged);
            this._txtTable.Paint += new System.Windows.Forms.PaintEventHandler(this.CalcFilterConfiguration_Paint);
            // 
            // littleButton1
            // 
            this.littleButton1.AutoSize = true;
            this.littleButton1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this.littleButton1, "cell 0 3, span");
            this.littleButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.littleButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.littleButton1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.littleButton1.Location = new System.Drawing.Point(3, 78);
            this.littleButton1.MaximumSize = new System.Drawing.Size(0, 15);
            this.littleButton1.Name = "littleButton1";
            this.littleButton1.Size = new System.Drawing.Size(182, 15);
            this.littleButton1.TabIndex = 15;
            this.littleButton1.Text = "+ Paramètres avancés";
            this.littleButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.littleButton1.UseVisualStyleBackColor = true;
            this.littleButton1.Click += new System.EventHandler(this.ShowDetails);
            // 
            // _pnlAdvanced
            // 
            this._pnlAdvanced.AutoSize = true;
            this._pnlAdvanced.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlAdvanced.BorderColor = System.Drawing.Color.Black;
            this._pnlAdvanced.BorderSize = 1;
            this._pnlAdvanced.BorderStyle = System.Windows.Forms.ButtonBorderStyle.Dotted;
            this._pnlAdvanced.ColumnConstraints = "[para]0[250lp,fill]20[para]0[35lp, grow, fill]";
            this.migLayout1.SetControlConstraints(this._pnlAdvanced, "cell 0 4, growx,shrinky, span");
            this._pnlAdvanced.Controls.Add(this._lblParseError);
            this._pnlAdvanced.Controls.Add(this._pnlMathEditor);
            this._pnlAdvanced.Controls.Add(this._chkFormula);
            this._pnlAdvanced.Controls.Add(this._lblFormula);
            this._pnlAdvanced.Controls.Add(this._lblProbe);
            this._pnlAdvanced.Controls.Add(this._txtProbe);
            this._pnlAdvanced.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this._pnlAdvanced.Location = new System.Drawing.Point(3, 99);
            this._pnlAdvanced.MinimumSize = new System.Drawing.Size(319, 133);
            this._pnlAdvanced.Name = "_pnlAdvanced";
            this._pnlAdvanced.Padding = new System.Windows.Forms.Padding(1);
            this._pnlAdvanced.RowConstraints = "[al top,min!]0";
            this._pnlAdvanced.Size = new System.Drawing.Size(668, 133);
            this._pnlAdvanced.TabIndex = 13;
            this._pnlAdvanced.Visible = false;
            // 
            // _lblParseError
            // 
            this._lblParseError.AutoSize = true;
            this._lblParseError.BackColor = System.Drawing.Color.IndianRed;
            this._lblParseError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pnlAdvanced.SetControlConstraints(this._lblParseError, "cell 0 2,span,growx");
            this._lblParseError.ForeColor = System.Drawing.Color.White;
            this._lblParseError.Location = new System.Drawing.Point(4, 91);
            this._lblParseError.Name = "_lblParseError";
            this._lblParseError.Size = new System.Drawing.Size(658, 15);
            this._lblParseError.TabIndex = 15;
            this._lblParseError.Text = "label1";
            // 
            // _pnlMathEditor
            // 
            this._pnlAdvanced.SetControlConstraints(this._pnlMathEditor, "cell 0 1, span, growx");
            this._pnlMathEditor.Controls.Add(this._txtMathEditor);
            this._pnlMathEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlMathEditor.Location = new System.Drawing.Point(4, 28);
            this._pnlMathEditor.MinimumSize = new System.Drawing.Size(100, 60);
            this._pnlMathEditor.Name = "_pnlMathEditor";
            this._pnlMathEditor.Size = new System.Drawing.Size(658, 60);
            this._pnlMathEditor.TabIndex = 14;
            // 
            // _txtMathEditor
            // 
            this._txtMathEditor.AllowedVariables = null;
            this._txtMathEditor.AutoCompleteBracketsList = new char[] {
        '(',
        ')',
        '{',
        '}',
        '[',
        ']',
        '\"',
        '\"',
        '\'',
        '\''};
            this._txtMathEditor.AutoScrollMinSize = new System.Drawing.Size(163, 14);
            this._txtMathEditor.BackBrush = null;
            this._txtMathEditor.BracketsHighlightStrategy = FastColoredTextBoxNS.BracketsHighlightStrategy.Strategy2;
            this._txtMathEditor.CharHeight = 14;
            this._txtMathEditor.CharWidth = 8;
            this._txtMathEditor.Cursor = System.Windows.Forms.Cursors.IBeam;
            this._txtMathEditor.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            this._txtMathEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtMathEditor.Font = new System.Drawing.Font("Courier New", 9.75F);
            this._txtMathEditor.IsReplaceMode = false;
            this._txtMathEditor.LeftBracket = '(';
            this._txtMathEditor.LeftBracket2 = '{';
            this._txtMathEditor.Location = new System.Drawing.Point(0, 0);
            this._txtMathEditor.Name = "_txtMathEditor";
            this._txtMathEditor.Paddings = new System.Windows.Forms.Padding(0);
            this._txtMathEditor.Parser = mathParser1;
            this._txtMathEditor.RightBracket = ')';
            this._txtMathEditor.RightBracket2 = '}';
            this._txtMathEditor.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this._txtMathEditor.ServiceColors = ((FastColoredTextBoxNS.ServiceColors)(resources.GetObject("_txtMathEditor.ServiceColors")));
            this._txtMathEditor.Size = new System.Drawing.Size(658, 60);
            this._txtMathEditor.TabIndex = 0;
            this._txtMathEditor.Text = "mathParserEditor1";
            this._txtMathEditor.Zoom = 100;
            // 
            // _chkFormula
            // 
            this._chkFormula.AutoSize = true;
            this._chkFormula.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkFormula.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkFormula.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._pnlAdvanced.SetControlConstraints(this._chkFormula, "cell 1 0");
            this._chkFormula.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkFormula.Location = new System.Drawing.Point(262, 4);
            this._chkFormula.Name = "_chkFormula";
            this._chkFormula.OffColor = System.Drawing.Color.Silver;
            this._chkFormula.OnColor = System.Drawing.Color.LimeGreen;
            this._chkFormula.Size = new System.Drawing.Size(244, 18);
            this._chkFormula.TabIndex = 13;
            this._chkFormula.Text = "Off";
            this._chkFormula.UseSelectable = true;
            this._chkFormula.UseVisualStyleBackColor = true;
            this._chkFormula.CheckedChanged += new System.EventHandler(this._chkFormula_CheckedChanged);
            // 
            // _lblFormula
            // 
            this._lblFormula.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this._lblFormula, "cell 0 0");
            this._lblFormula.Location = new System.Drawing.Point(4, 7);
            this._lblFormula.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblFormula.Name = "_lblFormula";
            this._lblFormula.Size = new System.Drawing.Size(252, 18);
            this._lblFormula.TabIndex = 1;
            this._lblFormula.Text = "Utiliser une formule au lieu de la table de conversion";
            // 
            // _lblProbe
            // 
            this._lblProbe.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this._lblProbe, "cell 0 3");
            this._lblProbe.Location = new System.Drawing.Point(4, 112);
            this._lblProbe.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblProbe.Name = "_lblProbe";
            this._lblProbe.Size = new System.Drawing.Size(134, 20);
            this._lblProbe.TabIndex = 10;
            this._lblProbe.Text = "Output Data Type Channel";
            // 
            // CalcFilterConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.migLayout1);
            this.Name = "CalcFilterConfiguration";
            this.Size = new System.Drawing.Size(674, 221);
            ((System.ComponentModel.ISupportInitialize)(this._txtProbe)).EndInit();
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this._pnlAdvanced.ResumeLayout(false);
            this._pnlAdvanced.PerformLayout();
            this._pnlMathEditor.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._txtMathEditor)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
	}
}
