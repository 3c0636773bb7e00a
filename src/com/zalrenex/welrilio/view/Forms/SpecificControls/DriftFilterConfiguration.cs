/*
 * Edits a drift correction as a list of date-and-value rows and writes it back into a
 * DriftFilterDefinition. Simple and progressive drift each keep their own rows, delete buttons,
 * layout, add button and next-row counter. The _current* fields point at the set of the active
 * type, and changeDriftType swaps them. Row edits raise TextChanged into controlChanged, which
 * copies the sorted rows into the filter, re-keys rows into date order and raises Validated.
 * Setting Filter goes the other way: fillFromFilter clears the active rows and rebuilds them from
 * the filter's offsets, while the _updatingUi counter keeps these paths from re-entering each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using com.zalrenex.units;
using com.zalrenex.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public class DriftFilterConfiguration : UserControl, IFilterConfigurationControl
    {
        /// <summary>
        /// A nesting counter rather than a flag, so each increment must be matched by a decrement;
        /// while it is above zero, controlChanged, fillFromFilter and changeDriftType return
        /// without acting.
        /// </summary>
        protected int _updatingUi = 0;
        /// <summary>
        /// Active drift type: 0 for simple, 1 for progressive, and -1 before the first
        /// changeDriftType so nothing is saved for a previous type.
        /// </summary>
        protected int _driftType = -1;

        /// <summary>
        /// Edited in place: updateFilter overwrites its IsFixedDrift and Offset rather than
        /// building a new definition.
        /// </summary>
        protected DriftFilterDefinition _filter;

        /// <summary>
        /// These three point at either the simple or the progressive collections and layout.
        /// Replace them only where the matching per-type field is updated too, as changeDriftType
        /// and forceEndEdit do, or the two will diverge.
        /// </summary>
        protected Net.Miginfocom.Winforms.MigLayout _currentLayout = null;
        protected SortedList<int, OneDriftElement> _currentDrifts = null;
        protected SortedDictionary<int, Button> _currentDeleteButtons = null;

        /// <summary>
        /// Add button of the active type, created lazily by add and kept in _btnAddSimple or
        /// _btnAddProgressive; its Tag holds the row key it currently sits on.
        /// </summary>
        private Button _currentBtnAdd = null;
        private SortedList<int, OneDriftElement> _simpleDrifts = new SortedList<int, OneDriftElement>();
        private SortedDictionary<int, Button> _deleteButtonsSimple = new SortedDictionary<int, Button>();

        protected SortedList<int, OneDriftElement> _progressiveDrifts = new SortedList<int, OneDriftElement>();
        protected SortedDictionary<int, Button> _deleteButtonsProgressive = new SortedDictionary<int, Button>();
        private Button _btnAddSimple = null;
        private Button _btnAddProgressive;

        /// <summary>
        /// Next free row key in the active layout; keys double as MigLayout row numbers. remove
        /// never lowers it, so keys can have gaps until forceEndEdit renumbers them. The per-type
        /// copies hold the value while the other type is shown.
        /// </summary>
        private int _currentRow = 0;
        private int _currentRowSimple = 0;
        private int _currentRowProgressive = 0;

        /// <summary>
        /// Converts between the stored unit and the user's display unit; null means values are
        /// shown unconverted.
        /// </summary>
        protected UnitHelper _currentUnitHelper = null;
        protected IOneDataProvider _currentBaseProvider = null;

        private System.ComponentModel.IContainer components = null;
        private Net.Miginfocom.Winforms.MigLayout migLayoutSimple;
        private Net.Miginfocom.Winforms.MigLayout migLayoutProgressive;
        private System.Windows.Forms.Label _lblDriftType;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ComboBox _cmbDriftType;
		
        /// <summary>
        /// Builds the child controls with _updatingUi raised, so filling the combo cannot run
        /// changeDriftType, then starts on the simple type with two rows. Setting SelectedIndex
        /// afterwards re-enters changeDriftType(0), which only saves and restores the row counter
        /// because rows already exist. Outside the designer an empty filter is then assigned, which
        /// may switch type and rebuild the rows from it.
        /// </summary>
        public DriftFilterConfiguration()
        {
            this._updatingUi++;
            this.iniComponents();
            this._lblDriftType.Text = TranslationManager.Default.t("DriftFilterConfiguration_DriftType_Text");
            this._cmbDriftType.Items.Clear();
            // The translated list is split on newlines; its order must match drift types 0 and 1,
            // since the selected index is passed straight to changeDriftType.
            this._cmbDriftType.Items.AddRange(TranslationManager.Default.t("DriftFilterConfiguration_DriftType_List").Split('\n'));
            this._updatingUi--;
            // Kept at -1 so changeDriftType does not store _currentRow into a type slot before any
            // type is active.
            this._driftType = -1;
            this.changeDriftType(0);
            
            // pour forcer à afficher les cases vides
            this.add();

            this._cmbDriftType.SelectedIndex = 0;

            if (!this.DesignMode)
            {
                this.Filter = this.createFilter();
            }
        }

        /// <summary>
        /// Smallest row key of the active type, or -1 when there are no rows.
        /// </summary>
        private int firstDrift()
        {
            if (this._currentDrifts.Count < 1)
            {
                return -1;
            }
            return this._currentDrifts.Keys[0];
        }
        /// <summary>
        /// Largest row key of the active type, or -1 when empty: the row added last, or after
        /// forceEndEdit the row with the latest date.
        /// </summary>
        private int lastDrift()
        {
            if (this._currentDrifts.Count < 1)
            {
                return -1;
            }
            return this._currentDrifts.Keys[this._currentDrifts.Count - 1];
        }

        /// <summary>
        /// assure que le endeedit du drift en cours soit appelé
        /// </summary>
        private void forceEndEdit()
        {
            // Sorts the rows by date, and if that order differs from the key order, moves every
            // row and its delete button to the row of its sorted position and rebuilds both
            // dictionaries under keys 0..n-1. For example, keys 0, 1, 2 dated 10:00, 12:00, 11:00
            // sort as rows 0, 2, 1, so row 2 moves to layout row 1 and row 1 to row 2.
            List<OneDriftElement> lstOldTab = new List<OneDriftElement>(this._currentDrifts.Values);
            // lstValue is the same list object, so this sort reorders lstOldTab in place; the loop
            // below compares that date order against the key order.
            List<OneDriftElement> lstValue = lstOldTab;
            lstValue.Sort();

            Boolean refreshList = false;
            Int32 i = 0;

            // Stops at the first mismatch; if keys already follow dates nothing is rebuilt, even
            // when remove has left gaps in the keys.
            foreach (KeyValuePair<int, OneDriftElement> kvp in this._currentDrifts)
            {
                if (lstOldTab[i++] != kvp.Value)
                {
                    refreshList = true;
                    break;
                }
            }
            if (!refreshList)
            {
                return;
            }

            SortedList<int, OneDriftElement> newDrifts = new SortedList<int, OneDriftElement>();
            SortedDictionary<int, System.Windows.Forms.Button> newButtons = new SortedDictionary<int, Button>();

            try
            {
                this.SuspendLayout();

                // The add button is detached first and re-added once the new last row is known.
                if (this._currentBtnAdd != null)
                {
                    this._currentLayout.Controls.Remove(this._currentBtnAdd);
                }
                for (i = 0; i < lstOldTab.Count; i++)
                {
                    // j is the row's old key, and the delete button is fetched under that same
                    // key.
                    Int32 j = this.getRow(lstOldTab[i]);

                    if (j != i)
                    {
                        this._currentLayout.SetComponentConstraints(lstOldTab[i], ("growx, cell " + 0 + " " + i + ""));
                        this._currentLayout.SetComponentConstraints(this._currentDeleteButtons[j], ("cell " + 1 + " " + i + ""));
                    }
                    newDrifts[i] = lstOldTab[i];
                    newButtons[i] = this._currentDeleteButtons[j];

                    // Only the last, latest-dated row has its delete button hidden here; every
                    // earlier row gets its button shown, including a first-data row.
                    newButtons[i].Visible = i < lstOldTab.Count - 1;
                }
                // _currentRow is set to the next free row index here, as add() expects, and the
                // add button goes on the last row.
                this._currentRow = lstOldTab.Count;

                if (this._currentBtnAdd != null)
                {
                    this._currentLayout.add(this._currentBtnAdd, ("cell " + 2 + " " + (this._currentRow - 1)));
                }

                // The new collections go both into the active alias and into the field of the
                // active type, so a later changeDriftType restores the renumbered rows.
                if (this._driftType == 0)
                {
                    this._simpleDrifts = this._currentDrifts = newDrifts;
                    this._deleteButtonsSimple = this._currentDeleteButtons = newButtons;
                }
                else
                {
                    this._progressiveDrifts = this._currentDrifts = newDrifts;
                    this._deleteButtonsProgressive = this._currentDeleteButtons = newButtons;
                }
            }
            finally
            {
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Deletes the row under key together with its delete button, and if the add button sat on
        /// that row, moves it to the highest remaining key. A negative key, which getRow returns
        /// for an unknown control, or an empty set does nothing. Any other unknown key makes the
        /// SortedList indexer throw KeyNotFoundException. Keys and _currentRow are not renumbered.
        /// </summary>
        private void remove(Int32 key)
        {
            if (key < 0 || this._currentDrifts.Count <= 0)
            {
                return;
            }

            try
            {
                this.SuspendLayout();
                OneDriftElement drift = this._currentDrifts[key];
                System.Windows.Forms.Button dealButton = this._currentDeleteButtons[key];
                this._currentDrifts.Remove(key);
                this._currentDeleteButtons.Remove(key);
                if (this._currentBtnAdd != null && this._currentBtnAdd.Tag is Int32
                    && key == (Int32)this._currentBtnAdd.Tag)
                {
                    this._currentLayout.Controls.Remove(this._currentBtnAdd);
                    // With no row left, lastDrift gives -1, and both the Tag and the cell row
                    // become -1.
                    Int32 lastkeyLeft = this.lastDrift();
                    this._currentBtnAdd.Tag = lastkeyLeft;
                    this._currentLayout.add(this._currentBtnAdd, ("cell " + 2 + " " + lastkeyLeft));
                }
                // With one row left, its delete button is hidden, so the last remaining row cannot
                // be removed from the screen.
                if (this._currentDeleteButtons.Count <= 1)
                {
                    foreach (System.Windows.Forms.Button btn in this._currentDeleteButtons.Values)
                    {
                        btn.Visible = false;
                    }
                }

                this._currentLayout.Controls.Remove(drift);
                this._currentLayout.Controls.Remove(dealButton);
                
                // pour mettre à jour la série du graphique
                this.controlChanged(this, EventArgs.Empty);
            }
            finally
            {
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Finds the key of a row or a delete button by reference, checking delete buttons first,
        /// and returns -1 for a control in neither dictionary. Delete buttons call it at click time
        /// instead of capturing their key, because forceEndEdit may have renumbered the rows since
        /// the button was created.
        /// </summary>
        public Int32 getRow(Control c)
        {
            foreach (KeyValuePair<Int32, Button> kvp in this._currentDeleteButtons)
            {
                if (kvp.Value == c)
                {
                    return kvp.Key;
                }
            }
            foreach (KeyValuePair<Int32, OneDriftElement> kvp in this._currentDrifts)
            {
                if (kvp.Value == c)
                {
                    return kvp.Key;
                }
            }

            return -1;
        }

        /// <summary>
        /// Ajoute un offset à tracer
        /// </summary>
        /// <param name="pair">date et dérive de la ligne à ajouter</param>
        private OneDriftElement add(Doublet<DateTime, Double> pair = null)
        {
            // Raised for the whole method, so the value setters and the controlChanged call below
            // leave the filter untouched, since controlChanged returns while the counter is above
            // zero.
            this._updatingUi++;
            OneDriftElement drift;
            try
            {
                this.SuspendLayout();

                drift = new OneDriftElement();
                // The type is set before the date, so that OneDriftElement.setDate with
                // DateTime.MinValue can replace the label with the first-data wording afterwards.
                drift.setType(_driftType);
                drift.Padding = drift.Margin = new Padding(0);

                if (pair != null)
                {
                    drift.setDate(pair.Key);
                    drift.setDrift(pair.Value);
                }
                else
                {
                    // Without a pair, the new row is dated one hour after the row with the highest
                    // key (10:00 gives 11:00), or now when the set is empty.
                    if (this._currentDrifts.Count > 0)
                    {
                        drift.setDate(this._currentDrifts[this.lastDrift()].getDate().AddHours(1));
                    }
                    else
                    {
                        drift.setDate(DateTime.Now);
                    }
                }

                if (this._currentUnitHelper != null)
                {
                    drift.updateUnit(this._currentUnitHelper.getUserUnitString());
                }

                drift.TextChanged += this.controlChanged;

                // The add button is created once per type and then moved: removed here and
                // re-added on the new row below.
                if (this._currentBtnAdd == null)
                {
                    this._currentBtnAdd = new Button();
                    this._currentBtnAdd.Image = Properties.Resources.add;
                    this._currentBtnAdd.Click += this.addRemove;
                    this._currentBtnAdd.Padding = this._currentBtnAdd.Margin = new Padding(0);
                    this._currentBtnAdd.AutoSize = true;
                    this._currentBtnAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                    if (this._driftType == 0)
                    {
                        this._btnAddSimple = this._currentBtnAdd;
                    }
                    else
                    {
                        this._btnAddProgressive = this._currentBtnAdd;
                    }
                }
                else
                {
                    this._currentLayout.Controls.Remove(this._currentBtnAdd);
                }
                
                Button deleteButton = new Button();
                deleteButton.Padding = deleteButton.Margin = new Padding(0);

                deleteButton.Click += delegate { this.remove(this.getRow(deleteButton)); };
                deleteButton.Tag = drift;
                deleteButton.Image = Properties.Resources.Remove;
                // The delete button starts hidden for the first row of a set and for a first-data
                // row (date DateTime.MinValue).
                deleteButton.Visible = this._currentDrifts.Count > 0 && (pair == null || pair.Key != DateTime.MinValue);
                deleteButton.AutoSize = true;
                deleteButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                // Column 0 holds the row editor, column 1 its delete button and column 2 the add
                // button, matching the three column constraints set in iniComponents.
                this._currentLayout.add(drift, ("growx, cell " + 0 + " " + _currentRow + ""));
                this._currentLayout.add(deleteButton, ("cell " + 1 + " " + _currentRow + ""));
                this._currentLayout.add(this._currentBtnAdd, ("cell " + 2 + " " + _currentRow + ""));

                // Remembers the row holding the add button, so remove can tell when that row goes
                // away.
                this._currentBtnAdd.Tag = this._currentRow;

                // Checked before the new row is registered. When exactly one earlier row exists,
                // its button is shown now that a second row follows, unless that row is a
                // first-data row.
                if (this._currentDeleteButtons.Count <= 1)
                {
                    foreach (KeyValuePair<Int32, Button> kvp in this._currentDeleteButtons)
                    {
                        if (this._currentDrifts[kvp.Key].getDate() > DateTime.MinValue)
                        {
                            kvp.Value.Visible = true;
                        }
                    }
                }

                // Key and layout row number are both _currentRow, which then moves on to the next
                // free row.
                this._currentDrifts[_currentRow] = drift;
                this._currentDeleteButtons[_currentRow] = deleteButton;
                _currentRow++;

                this.controlChanged(this, EventArgs.Empty);
            }
            finally
            {
                this._updatingUi--;
                this.ResumeLayout();
            }

            return drift;
        }
        /// <summary>
        /// Click handler of the add button; appends a row after the highest key, using add's
        /// default date.
        /// </summary>
        private void addRemove(Object sender, EventArgs e)
        {
            this.add();
        }

        /// <summary>
        /// Handles TextChanged of every row editor: writes the rows into the filter, reorders them
        /// by date on screen and raises Validated for the owner. Does nothing while _updatingUi is
        /// above zero.
        /// </summary>
        private void controlChanged(Object sender, EventArgs e)
        {
            if (this._updatingUi > 0)
            {
                return;
            }

            this.updateFilter();
            this.forceEndEdit();

            this.OnValidated(EventArgs.Empty);
        }

        /// <summary>
        /// Same as the handler above but without forceEndEdit, so the row order on screen is left
        /// as it is.
        /// </summary>
        protected void controlChanged()
        {
            if (this._updatingUi > 0)
            {
                return;
            }

            this.updateFilter();
            this.OnValidated(EventArgs.Empty);
        }

        /// <summary>
        /// Event-handler form of the parameterless controlChanged.
        /// </summary>
        private void onControlChanged(Object sender, EventArgs e)
        {
            this.controlChanged();
        }

        /// <summary>
        /// Display name of this configuration, taken from the translations.
        /// </summary>
        public override string ToString()
        {
            return TranslationManager.Default.t("DriftCorrection_name");
        }

        /// <summary>
        /// Picks a UnitHelper from the provider's probe data type and relabels the active rows with
        /// its user unit, or with an empty unit when there is no helper. When the provider or its
        /// probe type is null, the previous helper is kept and its unit is shown again.
        /// </summary>
        public void setBaseProvider(IOneDataProvider iOneDataProvider)
        {
            this._currentBaseProvider = iOneDataProvider;
            if (this._currentBaseProvider != null)
            {
                if (this._currentBaseProvider.getDataTypeProbe() != null)
                {
                    this._currentUnitHelper = UnitHelper.get(this._currentBaseProvider.getDataTypeProbe().ToString(), true);
                }
            }

            if (this._currentUnitHelper != null)
            {
                this.updateUnit(this._currentUnitHelper.getUserUnitString());
                return;
            }

            this.updateUnit("");
        }
        /// <summary>
        /// A new definition with an empty offset list; once assigned through Filter, fillFromFilter
        /// turns the empty list into default rows.
        /// </summary>
        public IFilterDefinition createFilter()
        {
            return new DriftFilterDefinition(new List<Doublet<DateTime, Double>>(), true);
        }
        /// <summary>
        /// Fills the translated name pattern with baseMeasureName through String.Format.
        /// </summary>
        public string getDefaultName(string baseMeasureName)
        {
            return String.Format(TranslationManager.Default.t("DriftFilterConfiguration_DefaultName"), baseMeasureName);
        }

        /// <summary>
        /// Assigning a different DriftFilterDefinition switches to its type and rebuilds the rows
        /// from it. The same instance, null or another filter kind is ignored, so reassigning the
        /// current filter does not reload the rows.
        /// </summary>
        public IFilterDefinition Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                DriftFilterDefinition oldFilter = this._filter;
                if (value != oldFilter && this.canConfigureFilter(value))
                {
                    this._filter = (DriftFilterDefinition)value;
                    this.changeDriftType(this._filter.IsFixedDrift ? 0 : 1);
                    this.fillFromFilter();
                }
            }
        }

        /// <summary>
        /// True only for a DriftFilterDefinition; null fails the type test as well.
        /// </summary>
        public Boolean canConfigureFilter(IFilterDefinition filter)
        {
            return filter != null && filter is DriftFilterDefinition;
        }

        /// <summary>
        /// Rewrites the filter from the active rows: the type decides IsFixedDrift, the rows are
        /// sorted by date so that a first-data row (DateTime.MinValue) comes first, and each value
        /// is converted from the user unit. Offset always receives a new list. Does nothing before
        /// a filter is set.
        /// </summary>
        protected void updateFilter()
        {
            DriftFilterDefinition f = this._filter;
            if (f == null)
            {
                return;
            }

            f.IsFixedDrift = this._driftType == 0;

            List<OneDriftElement> lstOrder = new List<OneDriftElement>(this._currentDrifts.Values);
            lstOrder.Sort();

            List<Doublet<DateTime, Double>> lst = new List<Doublet<DateTime, Double>>();

            for (Int32 i = 0; i< lstOrder.Count; i++)
            {
                Double drift = lstOrder[i].getDrift();

                if (this._currentUnitHelper != null)
                {
                    drift = this._currentUnitHelper.convertFromUser(drift);
                }

                lst.Add(new Doublet<DateTime, Double>(lstOrder[i].getDate(), drift));
            }
            this._filter.Offset = lst;
        }

        /// <summary>
        /// Marshals onto the UI thread through Invoke when needed. Only rows of the active type are
        /// relabelled; rows of the other type keep their current unit text.
        /// </summary>
        public void updateUnit(string unit)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<string>(this.updateUnit), unit);
                return;
            }

            foreach (OneDriftElement line in this._currentDrifts.Values)
            {
                line.updateUnit(unit);
            }
        }

        /// <summary>
        /// Rebuilds the active rows from the filter's offsets, converting each value to the user
        /// unit. A null or empty list gives one row dated now, preceded for progressive drift by a
        /// first-data row. When a progressive list does not start at DateTime.MinValue, a
        /// first-data row with value 0 is inserted first, so [(10:00, 2)] yields rows (first data,
        /// 0) and (10:00, 2).
        /// </summary>
        protected void fillFromFilter()
        {
            if (this._updatingUi > 0)
            {
                return;
            }
            this._updatingUi++;
            try
            {
                this.SuspendLayout();
                Int32 key = -1;

                // Removes from the highest key down until none is left; remove's own
                // controlChanged call has no effect because _updatingUi is raised.
                while ((key = this.lastDrift()) >= 0)
                {
                    this.remove(key);
                }

                // _currentRow is not reset, so the new rows get keys after the removed ones.
                if (this._filter.Offset == null || this._filter.Offset.Count == 0)
                {
                    if (!this._filter.IsFixedDrift)
                    {
                        this.add(new Doublet<DateTime, double>(DateTime.MinValue, 0));
                    }

                    this.add(new Doublet<DateTime, double>(DateTime.Now, 0));
                    return;
                }

                Boolean first = true;
                            
                foreach (Doublet<DateTime, double> p in this._filter.Offset)
                {
                    if (first)
                    {
                        // Compares ticks with DateTime.MinValue, the same marker setDate uses for
                        // a first-data row.
                        if (p.Key.Ticks != DateTime.MinValue.Ticks && !this._filter.IsFixedDrift)
                        {
                            this.add(new Doublet<DateTime, double>(DateTime.MinValue, 0));
                        }
                    }

                    Double drift = p.Value;
                    if (this._currentUnitHelper != null)
                    {
                        drift = this._currentUnitHelper.convertToUser(drift);
                    }

                    this.add(new Doublet<DateTime, double>(p.Key, drift));
                    first = false;
                }
            }
            finally
            {
                this._updatingUi--;
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Switches the active row set, layout and add button between simple (0) and progressive
        /// (any other value, including -1), saving the outgoing type's next-row counter and
        /// restoring the incoming one. A type shown for the first time (counter 0) is seeded:
        /// simple with one row dated now, progressive with a first-data row and one row after it.
        /// Ignored while _updatingUi is raised, so calls made during add or fillFromFilter do not
        /// switch type.
        /// </summary>
        protected void changeDriftType(Int32 newDriftType)
        {
            if (this._updatingUi != 0)
            {
                return;
            }

            if (this._driftType >= 0)
            {
                switch (this._driftType)
                {
                    case 0:
                        this._currentRowSimple = this._currentRow;
                        break;
                    case 1:
                        this._currentRowProgressive = this._currentRow;
                        break;
                    default:
                        break;
                }
            }

            this._driftType = newDriftType;

            if (this._driftType == 0)
            {
                this._currentDrifts = this._simpleDrifts;
                this._currentDeleteButtons = this._deleteButtonsSimple;
                this._currentLayout = this.migLayoutSimple;
                this._currentBtnAdd = this._btnAddSimple;
                this._currentRow = this._currentRowSimple;
                this.migLayoutProgressive.Visible = false;
                this.migLayoutSimple.Visible = true;
                // A counter of 0 means this type never had rows; since remove does not lower the
                // counter, a type emptied by fillFromFilter is not reseeded here.
                if (this._currentRowSimple == 0)
                {
                    this.add();
                }
            }
            else
            {
                this._currentDrifts = this._progressiveDrifts;
                this._currentDeleteButtons = this._deleteButtonsProgressive;
                this._currentLayout = this.migLayoutProgressive;
                this._currentBtnAdd = this._btnAddProgressive;
                this._currentRow = this._currentRowProgressive;

                this.migLayoutProgressive.Visible = true;
                this.migLayoutSimple.Visible = false;

                if (this._currentRowProgressive == 0)
                {
                    this.add(new Doublet<DateTime, double>(DateTime.MinValue, 0));
                    this.add(null);
                }
            }
        }

        /// <summary>
        /// The combo index is used directly as the drift type.
        /// </summary>
        private void cmbDriftType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.changeDriftType(this._cmbDriftType.SelectedIndex);
        }

        /// <summary>
        /// Releases the components container when one exists, then the base control.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the header row and two overlapping layouts docked to fill, one per drift type,
        /// with only one visible at a time. Both use three columns: a growing left column for row
        /// editors and two minimum-width, right-aligned columns for the delete and add buttons.
        /// hidemode 1 gives hidden buttons zero size.
        /// </summary>
        private void iniComponents()
        {
            this.migLayoutSimple = new Net.Miginfocom.Winforms.MigLayout();
            this.migLayoutProgressive = new Net.Miginfocom.Winforms.MigLayout();
            this._lblDriftType = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._cmbDriftType = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // migLayoutSimple
            // 
            this.migLayoutSimple.AutoSize = true;
            this.migLayoutSimple.BorderColor = System.Drawing.Color.Black;
            this.migLayoutSimple.BorderSize = 1;
            this.migLayoutSimple.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayoutSimple.ColumnConstraints = "[fill, grow, al left]push[min!, al right]0[min!, al right]0";
            this.migLayoutSimple.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayoutSimple.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache";
            this.migLayoutSimple.Location = new System.Drawing.Point(0, 27);
            this.migLayoutSimple.Name = "migLayoutSimple";
            this.migLayoutSimple.RowConstraints = "[al top,min!]0[al top,min!]0";
            this.migLayoutSimple.Size = new System.Drawing.Size(561, 43);
            this.migLayoutSimple.TabIndex = 13;
            // 
            // migLayoutProgressive
            // 
            this.migLayoutProgressive.AutoSize = true;
            this.migLayoutProgressive.BorderColor = System.Drawing.Color.Black;
            this.migLayoutProgressive.BorderSize = 1;
            this.migLayoutProgressive.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayoutProgressive.ColumnConstraints = "[fill, grow, al left]push[min!, al right]0[min!, al right]0";
            this.migLayoutProgressive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayoutProgressive.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache";
            this.migLayoutProgressive.Location = new System.Drawing.Point(0, 27);
            this.migLayoutProgressive.Name = "migLayoutProgressive";
            this.migLayoutProgressive.RowConstraints = "[al top,min!]0[al top,min!]0";
            this.migLayoutProgressive.Size = new System.Drawing.Size(561, 43);
            this.migLayoutProgressive.TabIndex = 13;
            this.migLayoutProgressive.Visible = false;
            // 
            // _lblDriftType
            // 
            this._lblDriftType.AutoSize = true;
            this._lblDriftType.Location = new System.Drawing.Point(3, 6);
            this._lblDriftType.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblDriftType.Name = "_lblDriftType";
            this._lblDriftType.Size = new System.Drawing.Size(50, 13);
            this._lblDriftType.TabIndex = 14;
            this._lblDriftType.Text = "DriftType";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this._lblDriftType);
            this.flowLayoutPanel1.Controls.Add(this._cmbDriftType);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(561, 27);
            this.flowLayoutPanel1.TabIndex = 15;
            // 
            // _cmbDriftType
            // 
            this._cmbDriftType.FormattingEnabled = true;
            // Placeholder entries; the constructor replaces them with the translated list.
            this._cmbDriftType.Items.AddRange(new object[] {
            "Simple",
            "Progressive"});
            this._cmbDriftType.Location = new System.Drawing.Point(59, 3);
            this._cmbDriftType.Name = "_cmbDriftType";
            this._cmbDriftType.Size = new System.Drawing.Size(121, 21);
            this._cmbDriftType.TabIndex = 15;
            this._cmbDriftType.SelectedIndexChanged += new System.EventHandler(this.cmbDriftType_SelectedIndexChanged);
            // 
            // DriftFilterConfiguration
            // 
            this.Controls.Add(this.migLayoutSimple);
            this.Controls.Add(this.migLayoutProgressive);
            // Added last, so it docks first at the top and leaves the space below to the
            // Fill-docked layouts.
            this.Controls.Add(this.flowLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(0, 70);
            this.Name = "DriftFilterConfiguration";
            this.Size = new System.Drawing.Size(561, 70);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Row editor with a label, a date picker, a second label, the drift value and a unit label
        /// on one layout row. The label wording depends on the drift type, and a row dated
        /// DateTime.MinValue is a first-data row shown without its date picker.
        /// </summary>
        public class OneDriftElement : BaseDriftElement
        {
            /// <summary>
            /// Last type passed to setType, reapplied by setDate.
            /// </summary>
            protected Int32 _type = 0;
            /// <summary>
            /// Called from the base constructor, before any OneDriftElement constructor body runs;
            /// preInit and postInit bracket the control creation because they suspend and resume
            /// layout.
            /// </summary>
            protected override void init()
            {
                this.preInit();

                this._dtpUntil = this.createDateTimePicker(false);
                // Both editor changes are forwarded as the element's TextChanged, which the outer
                // control subscribes to.
                this._dtpUntil.ValueChanged += this._ValueChanged;

                this._txtDrift = this.createNumeric();
                this._txtDrift.TextChanged += this._ValueChanged;

                this._lblUntil = createLabel(TranslationManager.Default.t("DriftFilterConfiguration_At"));
                this._lbldrift = createLabel(TranslationManager.Default.t("DriftFilterConfiguration_DriftCorrectionOf"));
                this._lblUnit = createLabel("");

                Int32 i = 0;

                base.add(this._lblUntil, "cell " + (i++) + " 0");
                base.add(this._dtpUntil, "cell " + (i++) + " 0");
                base.add(this._lbldrift, "cell " + (i++) + " 0");              
                base.add(this._txtDrift, "cell " + (i++) + " 0");
                base.add(this._lblUnit, "cell " + (i++) + " 0");

                this.postInit();
            }

            /// <summary>
            /// MinValue hides the date picker, which is what makes getDate return MinValue for this
            /// row afterwards. Other dates before year 2000 are clamped as in the base method, and
            /// the label wording is restored through setType.
            /// </summary>
            public override BaseDriftElement setDate(DateTime value)
            {
                if (value == DateTime.MinValue)
                {
                    this._lblUntil.Text = TranslationManager.Default.t("DriftFilterConfiguration_AtFirstData");
                    this._dtpUntil.Visible = false;
                    this._lbldrift.Visible = false;
                }
                else
                {
                    this._dtpUntil.Visible = true;
                    this._lbldrift.Visible = true;
                    DateTime next = value;
                    if (next.Year < 2000)
                    {
                        next = new DateTime(2000, value.Month, value.Day, value.Hour, value.Minute, value.Second);
                    }
                    this._dtpUntil.Value = next;
                    this._lblUntil.Text = TranslationManager.Default.t("DriftFilterConfiguration_At");

                    this.setType(this._type);
                }
                
                return this;
            }
            /// <summary>
            /// Type 0 uses the Base_From_Long text and any other type the At text. This overwrites
            /// a first-data label, so for such rows it must run before setDate.
            /// </summary>
            public void setType(Int32 type)
            {
                switch (type)
                { 
                    case 0:
                        this._lblUntil.Text = TranslationManager.Default.t("Base_From_Long");
                        break;
                    default:
                        this._lblUntil.Text = TranslationManager.Default.t("DriftFilterConfiguration_At");
                        break;
                }

                this._type = type;
            }
        }
        /// <summary>
        /// Base for one drift row: a layout panel holding a date picker and a numeric editor,
        /// comparable by date so that row lists can be sorted. Subclasses build their controls in
        /// init, which the constructor calls.
        /// </summary>
        public abstract class BaseDriftElement : Net.Miginfocom.Winforms.MigLayout, IComparable, IComparable<BaseDriftElement>
        {
            protected Label _lblUntil;
            protected Label _lbldrift;
            protected Label _lblUnit;
            
            protected DateTimePicker _dtpUntil;
            protected NumericUpDown _txtDrift;
            
            protected Localizer.Localizer _localizer;

            public BaseDriftElement updateUnit(string unit)
            {
                this._lblUnit.Text = unit;
                return this;
            }
            /// <summary>
            /// Calls the virtual init, so the subclass override runs inside this constructor and
            /// the fields it sets are ready once construction ends.
            /// </summary>
            public BaseDriftElement()
                : base("hidemode 1, gap 0,ins 0, nocache", "[min!]2", "[al top,min!]0")
            {
                this.init();
            }

            protected virtual void init()
            {
                // on est obligé de déclarer des membres 
                // mais l'objet est inutilisable, il faut utiliser les enfants non abtraits
            }

            /// <summary>
            /// Must be paired with postInit, which resumes the layout suspended here.
            /// </summary>
            protected void preInit()
            {
                this._localizer = new Localizer.Localizer();

                this._localizer.ResourceManager = TranslationManager.Default;
                this.SuspendLayout();
                this.AutoSize = true;
                this.AutoScroll = false;
                this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            }
            protected void postInit()
            {
                if (this._localizer != null)
                {
                    this._localizer.UpdateResourceStrings();
                }
                this.ResumeLayout(false);
                this.PerformLayout();
            }

            /// <summary>
            /// Width is the measured text of the current time in the chosen format, plus 10% and 15
            /// pixels, plus the drop-down button. For example, 120 px of text gives 120 × 1.1 + 15
            /// = 147, then 168 with the fixed 21 px used without visual styles.
            /// </summary>
            protected DateTimePicker createDateTimePicker(Boolean check)
            {
                DateTimePicker picker = new DateTimePicker();
                picker.ShowCheckBox = check;
                picker.Format = DateTimePickerFormat.Custom;
                picker.CustomFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

                Int32 wDate = (Int32)(TextRenderer.MeasureText(DateTime.Now.ToString(picker.CustomFormat), picker.Font).Width * 1.1 + 15);

                if (Application.RenderWithVisualStyles)
                {
                    // With visual styles, the button width comes from the themed DATEPICKER part,
                    // measured with a Graphics created on this panel.
                    VisualStyleRenderer vsr = new VisualStyleRenderer("DATEPICKER", 3, 1);
                    using (Graphics g = this.CreateGraphics())
                    {
                        wDate += vsr.GetPartSize(g, ThemeSizeType.True).Width;
                    }
                }
                else
                {
                    wDate += 21;
                }

                picker.Width = wDate;

                picker.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
                return picker;
            }
            protected Label createLabel(string text)
            {
                return new Label()
                {
                    AutoSize = true,
                    Text = text,
                    Margin = new System.Windows.Forms.Padding(0, 6, 0, 0)
                };
            }
            /// <summary>
            /// Accepts values from -10,000,000 to 10,000,000 with four decimals; setDrift outside
            /// that range makes the NumericUpDown setter throw.
            /// </summary>
            protected NumericUpDown createNumeric()
            {
                return new NumericUpDown()
                {
                    TextAlign = System.Windows.Forms.HorizontalAlignment.Right,
                    Text = "0",
                    Margin = new System.Windows.Forms.Padding(0, 3, 0, 3),
                    MinimumSize = new System.Drawing.Size(100, 20),
                    Minimum = -10000000,
                    Maximum = 10000000,
                    DecimalPlaces = 4
                };
            }

            /// <summary>
            /// A hidden picker marks a first-data row, so its date reads as DateTime.MinValue
            /// whatever the picker holds.
            /// </summary>
            public DateTime getDate()
            {
                if (!this._dtpUntil.Visible)
                {
                    return DateTime.MinValue;
                }
                return this._dtpUntil.Value;
            }
            /// <summary>
            /// Dates before year 2000 move into 2000, keeping month, day and time to the second:
            /// 1999-06-15 08:30:00 becomes 2000-06-15 08:30:00, and DateTime.MinValue becomes
            /// 2000-01-01 00:00:00.
            /// </summary>
            public virtual BaseDriftElement setDate(DateTime value)
            {
                DateTime next = value;
                if (next.Year < 2000)
                {
                    next = new DateTime(2000, value.Month, value.Day, value.Hour, value.Minute, value.Second);
                }
                this._dtpUntil.Value = next;
                return this;
            }

            public Double getDrift()
            {
                return (Double)this._txtDrift.Value;
            }
            /// <summary>
            /// The double is converted to decimal; NaN, or a value beyond the control's range,
            /// raises an exception.
            /// </summary>
            public BaseDriftElement setDrift(Double val)
            {
                this._txtDrift.Value = (decimal)val;
                return this;
            }

            /// <summary>
            /// Orders rows by getDate, so first-data rows sort before dated ones; this row sorts
            /// after null or an argument that is not a BaseDriftElement.
            /// </summary>
            public Int32 CompareTo(Object obj)
            {
                BaseDriftElement otherDrift = obj as BaseDriftElement;
                if (otherDrift == null)
                {
                    return 1;
                }
                return this.getDate().CompareTo(((BaseDriftElement)obj).getDate());
            }

            public Int32 CompareTo(BaseDriftElement other)
            {
                BaseDriftElement otherDrift = other;
                if (otherDrift == null)
                {
                    return 1;
                }
                return this.getDate().CompareTo(other.getDate());
            }

            /// <summary>
            /// Turns picker and numeric changes into TextChanged of the whole row.
            /// </summary>
            protected void _ValueChanged(Object sender, EventArgs e)
            {
                this.OnTextChanged(EventArgs.Empty);
            }
        }
    }
}
