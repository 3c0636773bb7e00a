/*
 * Builds a panel for configuring a paste: it lets the user pick the decimal separator and map each
 * target column to one of the pasted columns, then raises validate or cancel. The constructor
 * stores the inputs, and Initialize lays out a grid with three parts. Row 0 holds the separator
 * chooser and a label naming the choice. Each later row pairs a target column name with a combo
 * box listing the pasted columns. A final row holds the two buttons. getColumns and
 * getDecimalSeparator read the controls back at the moment they are called.
 */
using System;
using System.Windows.Forms;
using Net.Miginfocom.Winforms;
using com.zalrenex.Windows.Forms;
using Localizer;
using System.Resources;

namespace com.zalrenex.welrilio.view.Forms
{
    public class PasteControl : MigLayout
    {
        string _decimalSeparator;
        /// <summary>
        /// Target column names; their count fixes the number of mapping rows and the length of the
        /// array getColumns returns.
        /// </summary>
        string[] _columnsNames;
        /// <summary>
        /// Header texts of the pasted columns; every mapping combo box lists all of them in this
        /// order, so a selected index is a position in this array.
        /// </summary>
        string[] _pasteColumns;
        Button _btnValidate;
        Button _btnCancel;
        LookupComboBox _decimalChooser;
        Label _decimalChooserShow;
        public event EventHandler validate;
        public event EventHandler cancel;

        public PasteControl(string[] columnsNames, string[] pasteColumns, string decimalSeparator)
            : base("hidemode 1, gap 0,ins 0, nocache", "[fill]5[min!]", "[min!]")
        {
            this._columnsNames = columnsNames;
            this._decimalSeparator = decimalSeparator;
            this._pasteColumns = pasteColumns;
            this.Initialize();

        }


        protected void Initialize()
        {
            this.SuspendLayout();
            {
                this.AutoSize = true;
                this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                Localizer.Localizer localizer = new global::Localizer.Localizer();
                this._decimalChooserShow = new Label()
                {
                    Margin = new Padding(0, 9, 0, 0),
                    Padding = new Padding(0),
                    AutoSize = true
                };
                this._decimalChooserShow.Text = "";
                {
                    Label label;
                    this.add(label = new Label()
                    {
                        Text = TranslationManager.Default.t("TableControl_Paste_DecimalSeparator"),
                        Margin = new Padding(0, 9, 0, 0),
                        Padding = new Padding(0),
                        AutoSize = true
                    }, "grow,push,cell 0 0");
                    // Typing any symbol is allowed here, so the chooser's text can be something
                    // other than the two listed items.
                    this.add(this._decimalChooser = new LookupComboBox()
                    {
                        Font = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size * 1.5f),
                        AllowTypeAllSymbols = true,
                        AutoSize = true,
                        AutoSizeDropDown = true
                    }, "cell 1 0");
                    this._decimalChooser.Items.AddRange(new string[] { ".", "," });
                    this._decimalChooser.Text = this._decimalSeparator;
                    // The handler is subscribed after the initial text is set, so that assignment
                    // does not fire it; the explicit call below fills the description label once
                    // for the starting value.
                    this._decimalChooser.TextChanged += _decimalChooser_TextChanged;
                    this.add(_decimalChooserShow, "cell 2 0");
                    _decimalChooser_TextChanged(_decimalChooser, EventArgs.Empty);
                    int i = 0;
                    foreach (string s in this._columnsNames)
                    {
                        // Target column i goes on row i+1, because row 0 is taken by the separator
                        // chooser.
                        add(label = new Label()
                        {
                            Text = s,
                            Margin = new Padding(0, 9, 0, 0),
                            Padding = new Padding(0),
                            AutoSize = true
                        }, "grow,push,cell 0 "+(i+1));
                        LookupComboBox cbo;
                        this.add(cbo = new LookupComboBox()
                        {
                            Name = "edit_"+i,
                            AllowTypeAllSymbols = false,
                            AutoSize = true,
                            AutoSizeDropDown = true,
                        }, "grow,push,span 2,cell 1 " + (i+1));
                        cbo.Tag = i;
                        cbo.Items.AddRange(this._pasteColumns);
                        // By default target column i maps to pasted column i, and when there are
                        // fewer pasted columns the extra rows fall back to the last one. Example:
                        // three target names and two pasted columns give initial selections 0, 1,
                        // 1; with no pasted columns the index is -1, meaning no selection.
                        cbo.SelectedIndex = _pasteColumns.Length > i ? i : _pasteColumns.Length-1;
                        i++;
                    }
                    this._btnValidate = new Button()
                    {
                        Text = "Valider",
                        TextImageRelation = TextImageRelation.ImageBeforeText,
                        Image = Properties.Resources.dxp
                    };
                    localizer.SetResourceID(this._btnValidate, "UnitChooser_ValidateOnly");
                    this._btnValidate.Dock = DockStyle.Fill;
                     // The event is raised with this control as sender; with no handler attached,
                     // a click does nothing.
                     this._btnValidate.Click += (o, e) =>
                     {
                         if (this.validate != null)
                             this.validate(this, EventArgs.Empty);
                     };
                    this._btnCancel = new Button()
                    {
                        Text = "Annuler",
                        TextImageRelation = TextImageRelation.ImageBeforeText,
                        Image = Properties.Resources.eni
                    };
                    this._btnCancel.Dock = DockStyle.Fill;
                    localizer.SetResourceID(this._btnCancel, "TableControl_Cancel");
                    this._btnCancel.Click += (o, e) =>
                    {
                        if (this.cancel != null)
                            this.cancel(this, EventArgs.Empty);
                    };
                    // newline starts the button row after all mapping rows, and span lets each
                    // button stretch across the grid columns.
                    this.add(this._btnValidate, "newline,grow, push,span, wrap 0");
                    this.add(this._btnCancel, "grow, push,span, wrap 0");
                }

                localizer.ResourceManager = TranslationManager.Default;
            }
            this.AutoScroll = true;
            this.ResumeLayout();
        }

        /// <summary>
        /// Shows a readable name for the chosen separator: translated names for point, comma and
        /// the Arabic decimal separator, and otherwise the typed text itself, so an empty choice
        /// leaves the label empty.
        /// </summary>
        private void _decimalChooser_TextChanged(object sender, EventArgs e)
        {
            bool pointOrComma = _decimalChooser.Text == "." || _decimalChooser.Text == ",";
            if (pointOrComma)
            {
                if (this._decimalChooser.Text == ".")
                    this._decimalChooserShow.Text = TranslationManager.Default.t("Base_Point");
                else if (this._decimalChooser.Text == ",")
                    this._decimalChooserShow.Text = TranslationManager.Default.t("Base_Comma");
            }
            else
            {
                if (this._decimalChooser.Text == "٫")
                    this._decimalChooserShow.Text = TranslationManager.Default.t("Base_ArabicComma");
                else
                    this._decimalChooserShow.Text = _decimalChooser.Text;
            }
        }

        /// <summary>
        /// Returns, for each target column in name order, the index of the pasted column selected
        /// in its row. A row whose combo box is not found exactly once keeps 0, and a row with no
        /// selection yields -1. Example: with pasted columns A, B, C and selections A then C, the
        /// result is {0, 2}.
        /// </summary>
        public int[] getColumns()
        {
            int[] toReturn = new int[_columnsNames.Length];
            for (int i = 0; i < _columnsNames.Length; i++)
            {
                Control[] ctls = this.Controls.Find("edit_" + i, true);
                if ((ctls != null) && (ctls.Length == 1) && (ctls[0]) is LookupComboBox)
                {
                    toReturn[i] = ((LookupComboBox)ctls[0]).SelectedIndex;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the raw chooser text, which may be a typed symbol other than point or comma.
        /// </summary>
        public string getDecimalSeparator()
        {
            return this._decimalChooser.Text;
        }
    }
}
