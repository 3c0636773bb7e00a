/*
 * Loads measurement frames from data files or dropped files into one combined provider, lists them
 * in a frame combo, and draws the selected frame's sample bytes as an echo on the echo graph. A
 * second, measures graph shows distance curves over all frames: the recorded echo position
 * converted with the sensor height, a "<current>" curve from the recalc definition chosen in the
 * combo, and any named recalc curves the user added. Shared state is the combined provider, the
 * list of recalc curves, the current recalc and the chart mode, which decides which graph shows
 * and what the recalc combo lists. setParameters has to be called before files are loaded, because
 * loading and the distance curve read the sensor from it. Names starting with "<" mark placeholder
 * entries and internal curves, and the recalc handlers skip them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Localizer;
using ZedGraph;
using Label = System.Windows.Forms.Label;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.view.Forms.Controls;
using System.Diagnostics;
using com.zalrenex.welrilio.model;
using com.zalrenex.binary.datafile;
using com.zalrenex.binary;
using EchoInfo = com.zalrenex.welrilio.model.EchoInfo;
using EdgeInfo = com.zalrenex.welrilio.model.EdgeInfo;
using System.Text;
using Newtonsoft.Json;


namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Besides the echo display, the control reacts to expert-mode changes, which show or hide the
    /// recalc bar and the selection buttons through updateVisibility.
    /// </summary>
    public class VSensorEcho : UserControl, IExpertChangeListener
    {

        /// <summary>
        /// Combined provider holding every loaded frame. It stays null until the first file with a
        /// SAMPLE column is added, and it is reset by reinitialize or by a drop with Shift held.
        /// </summary>
        protected CombinedDataProvider rels;
        /// <summary>
        /// Recalc curves currently on the measures graph: the "&lt;current&gt;" one plus user-named
        /// ones. They are looked up by name, so ensureUniqueName keeps the names distinct.
        /// </summary>
        private List<EchoRecalcDataProvider> recalcProviders = new List<EchoRecalcDataProvider>();
        private bool _isexpert;
        private IUsCapabilities _parameters;
        // the echo as received from sensor
        private IOneDataProvider _originalDistance;
        /// <summary>
        /// Definition loaded for the name picked in the recalc combo while in echo mode; it is null
        /// for "&lt;None&gt;" or when loading failed.
        /// </summary>
        private EchoRecalc _currentRecalc;
        /// <summary>
        /// Raised when the view takes a new echo from the frames it was given (a file opened or
        /// dropped in, a saved echo imported): the calibration window follows its power.
        /// </summary>
        public event EventHandler EchoChanged;
        /// <summary>
        /// The drag handlers let measure files be dropped onto the control; the recalc combo is
        /// filled with "&lt;None&gt;" followed by every definition name that loads.
        /// </summary>
        public VSensorEcho()
        {
            InitializeComponent();
            DragEnter += drgEnter;
            DragDrop += drgDrop;

            _cbRecalc.Items.AddRange(getRecalcsNamesList().ToArray());
            _btnAddRecalc.Enabled = this._cbRecalc.Items.Count > 0;

            ZedGraphChangeColors zgcc = new ZedGraphChangeColors(vMeasuresGraph1);
        }

        /// <summary>
        /// An empty string stands for "no recalc"; updateCurrentRecalc resets it to that value.
        /// </summary>
        private String _currentRecalcName = "";
        /// <summary>
        /// True shows the echo graph and frame combo, with the combo listing definitions; false
        /// shows the measures graph, with the combo listing the user's recalc curves.
        /// </summary>
        private bool isEchoMode = true;

        /// <summary>
        /// Only files whose provider has a SAMPLE column are added. Files without one are skipped
        /// without an error entry. A failure on one file is recorded and the loop moves on to the
        /// next file.
        /// </summary>
        public void addDataFiless(DataFileInfo[] dps)
        {
            List<String> errors = new List<String>();
            bool dataChange = false;

            if (dps != null && dps.Length > 0)
            {
                foreach (DataFileInfo dp in dps)
                {
                    try
                    {
                        if (dp != null
                            && dp.getDataProvider(true).getDataIndice(DataTypeProbe.fromDataType(DataTypes.SAMPLE)) >= 0)
                        {
                            // The combined provider is created lazily with the device serial, so
                            // _parameters must already be set at this point.
                            if (rels == null)
                                rels = new CombinedDataProvider("data", _parameters.getDevice().getDeviceSerialAsString(), null);
                            dp.getDataProvider(true).getLastDataDate();
                            rels.addProvider(dp.getDataProvider(true));
                            dataChange = true;
                        }
                    }
                    catch (Exception ex) { errors.Add("Error reading measure file {0} " + dp.getFilePath()); Trace.TraceWarning("Can't read measure file {0} : \n{1}", dp.getFilePath(), ex); }
                }
            }

            // Called even when nothing was added, so the user is told that no measures changed.
            updateFrames(dataChange, errors);
        }

        /// <summary>
        /// Each path is tried as an echo file first when it ends in ".echo"; any other path, or an
        /// echo file that yields no bytes, goes to the binary data file reader. The ".echo" suffix
        /// test is case-sensitive, so "X.ECHO" takes the binary path.
        /// </summary>
        public void addFiles(string[] files)
        {
            List<string> errors = new List<string>();
            bool dataChange = false;

            foreach (string file in files)
            {
                try
                {
                    // look has it an echo file
                    bool echoRead = false;
                    if (file.EndsWith(".echo"))
                    {
                        // The device name and the device are passed as null here: the file path is complete.
                        Doublet<DateTime, byte[]> dateEcho = DeviceUtilities.ReadEcho(null, file, null);

                        // A missing result, missing bytes or zero bytes all count as "not read",
                        // which sends the file on to the binary reader below.
                        if (dateEcho != null && dateEcho.Value != null && dateEcho.Value.Length > 0)
                        {
                            com.zalrenex.binary.EchoInfo ecinfo = new com.zalrenex.binary.EchoInfo(dateEcho.Value);
                            if (ecinfo != null)
                            {
                                if (rels == null)
                                    rels = new CombinedDataProvider("data", _parameters.getDevice().getDeviceSerialAsString(), null);
                                IDataTypeProbe[] dtt = new[] { DataTypeProbe.fromDataType(DataTypes.SAMPLE) };
                                object[] value = new object[] { dateEcho.Value };
                                // A negative value means the echo carries no computed position.
                                // Example: value 120 gives a measurement with SAMPLE and
                                // CALCULATED_ECHO_POSITION = 120, while value -1 gives SAMPLE
                                // only.
                                if (ecinfo.getValue() >= 0)
                                {
                                    dtt = new[] { DataTypeProbe.fromDataType(DataTypes.SAMPLE), DataTypeProbe.fromDataType(DataTypes.CALCULATED_ECHO_POSITION) };
                                    value = new object[] { dateEcho.Value, ecinfo.getValue() };
                                }
                                // Each echo file becomes its own one-measurement provider, dated
                                // with the date read from the file.
                                rels.addProvider(SimpleDataProvider.create(dtt, new IMeasurement[] { new Measurement(dateEcho.Key, dtt, value) }));
                                echoRead = true;
                                dataChange = true;
                            }
                        }
                    }

                    if (!echoRead)
                    {
                        IDataProvider dp = BinaryFileDataProvider.fromFile(file, _parameters.getDevice().getDeviceSerialAsString());
                        // A binary file without a SAMPLE column is dropped silently; if every file
                        // is like that, updateFrames reports "No change".
                        if (dp != null && !(dp.getDataIndice(DataTypeProbe.fromDataType(DataTypes.SAMPLE)) < 0))
                        {
                            dp.getLastDataDate();
                            if (rels == null)
                                rels = new CombinedDataProvider("data", _parameters.getDevice().getDeviceSerialAsString(), null);
                            rels.addProvider(dp);
                            dataChange = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errors.Add("Error reading measure file {0} " + file);
                    Trace.TraceWarning("Can't read measure file {0} : \n{1}", file, ex);
                }
            }

            updateFrames(dataChange, errors);
        }

        /// <summary>
        /// With new data, the frame combo is rebound to every measurement of the combined provider.
        /// Then the original-distance curve and the "&lt;current&gt;" curve are rebuilt (tochange
        /// true forces replacement) over the new data. The user-named recalc curves are refreshed
        /// in both branches.
        /// </summary>
        protected void updateFrames(bool tochange, List<String> errors)
        {
            if (tochange)
            {
                bool oldvis = _cmbFrames.Visible;
                _cmbFrames.Visible = true;
                // Clearing the source first drops the old list and selection before the new array
                // is bound.
                _cmbFrames.DataSource = null;
                _cmbFrames.DataSource = rels.getAsMeasurementArray();
                updateVisibility();
                createOriginalDistance(true);
                updateRecalcProvider(true);
            }
            else
            {
                // Inserted at the front so it heads the message. It also makes the error list
                // non-empty, so a "no change" result always shows the warning box.
                errors.Insert(0, "No change in measures to show\n");
            }
            updateOtherRecalcs();

            if (errors.Count > 0)
                ViewServices.getInstance().ShowMessage(
                      "Some error on reading files",
                      String.Join("\n", errors.ToArray()),
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Warning,
                      MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// In DragEventArgs.KeyState the value 4 is the Shift key flag. A drop with only Shift down
        /// discards the loaded frames, so the dropped files replace them instead of being appended.
        /// </summary>
        void drgDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (e.KeyState == 4)
                {
                    rels = null;
                }
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                addFiles(files);
            }
        }
        /// <summary>
        /// The cursor effect follows the same KeyState test as the drop: Move (replace) when it is
        /// exactly 4, Copy (append) otherwise.
        /// </summary>
        void drgEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = e.KeyState == 4 ? DragDropEffects.Move : DragDropEffects.Copy;
        }

        /// <summary>
        /// Both resample overloads forward unchanged to the echo graph overloads with the same
        /// parameter lists.
        /// </summary>
        internal void resample(double mdb, int agc, int soft)
        {
            this.vSensorEchoGraph1.resample(mdb, agc, soft);
        }

        internal void resample(int agc, int soft, int i)
        {
            this.vSensorEchoGraph1.resample(agc, soft, i);
        }

        internal void setEchoInfo(EchoInfo echoInfo)
        {
            this.vSensorEchoGraph1.setEcho(echoInfo, true);
        }
        public void clearEcho()
        {
            this.vSensorEchoGraph1.setEcho(null);
        }

        internal EchoInfo getEchoInfo()
        {
            return this.vSensorEchoGraph1.getEcho();
        }
        internal byte[] getEchoFilter()
        {
            return this.vSensorEchoGraph1.getEchoFilter();
        }

        /// <summary>
        /// When called from another thread, the call is re-posted to the UI thread with BeginInvoke
        /// and returns before the change is applied.
        /// </summary>
        public void expertChanged(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(expertChanged), value);
                return;
            }
            _isexpert = value;
            updateVisibility();
            vSensorEchoGraph1.expertChanged(value);
        }

        internal void showZoneExclusion(bool value)
        {
            this.vSensorEchoGraph1.setZoneExclusionVisible(value);
        }

        internal void showFiltre(bool value)
        {
            this.vSensorEchoGraph1.setFiltreVisible(value);
        }

        internal void showSeuilBruit(bool value)
        {
            this.vSensorEchoGraph1.setSeuilBruitVisible(value);
        }

        internal void showZoneMorte(bool value)
        {
            this.vSensorEchoGraph1.setZoneMorteVisible(value);
        }

        internal void setSeuilDetection(int value)
        {
            this.vSensorEchoGraph1.setSeuil(value);
        }

        internal void setFiltre(int vitesse, int majorDist, double fixedFilterRep, int vtdif, double vitFactor)
        {
            this.vSensorEchoGraph1.setFilters(vitesse, majorDist, fixedFilterRep, vtdif, vitFactor);
        }

        internal void setSeuilBruit(int value)
        {
            this.vSensorEchoGraph1.setSeuilBruit(value);
        }

        internal void setZoneMorte(int value)
        {
            this.vSensorEchoGraph1.setZoneMorte(value);
        }

        internal void setZoneExclusion(int value)
        {
            this.vSensorEchoGraph1.setZoneExclusion(value);
        }

        internal void refreshEcho()
        {
            this.vSensorEchoGraph1.RedrawEchoFilter();
        }

        /// <summary>
        /// Shows (or hides) on the echo the exclusion zone and the filter that immersion detection
        /// works with, whatever their boxes were when the echo arrived.
        /// </summary>
        internal void setDoImmersion(bool value)
        {
            showZoneExclusion(value);
            showFiltre(value);
        }

        internal void displayInfo(EdgeInfo item)
        {
            this.vSensorEchoGraph1.selectEdge(item);
        }
        private void _btnHelp_Click(object sender, EventArgs e)
        {
            ViewServices.getInstance().GetHelp().showHelp(this);
        }

        public bool getShowEdges()
        {
            return this.vSensorEchoGraph1.getShowEdges();
        }
        public void setShowEdges(bool value)
        {
            this.vSensorEchoGraph1.setShowEdges(value);
        }

        public bool getShowEchoFilter()
        {
            return this.vSensorEchoGraph1.getShowEchoFilter();
        }
        public void setShowEchoFilter(bool value)
        {
            this.vSensorEchoGraph1.setShowEchoFilter(value);
        }

        /// <summary>
        /// Only warns. The navigation handlers below still call MoveSelection afterwards, whatever
        /// the result.
        /// </summary>
        private void hasSelectionBox()
        {
            if (!this.vSensorEchoGraph1.HasSelectionBox())
            {
                MessageBox.Show(TranslationManager.Default.t("VSensorEcho_HasSelectionBox_Text"), TranslationManager.Default.t("VSensorEcho_HasSelectionBox_Title"));
            }
        }

        /// <summary>
        /// Each navigation button warns when there is no selection box and then moves the selection
        /// with one move type: Enter, D9, Home, PageUp, Plus, Minus, PageDown or End.
        /// </summary>
        private void _btnGoUp_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.Enter);
        }

        private void _btnOnGraph_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.D9);
        }

        private void _btnHome_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.Home);
        }

        private void _btnPlusPlus_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.PageUp);
        }

        private void _btnPlus_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.Plus);
        }

        private void _btnMinus_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.Minus);
        }

        private void _btnMinusMinus_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.PageDown);
        }

        private void _btnDown_Click(object sender, EventArgs e)
        {
            this.hasSelectionBox();
            this.vSensorEchoGraph1.MoveSelection(VSensorEchoGraph.SelectionMoveType.End);
        }
        /// <summary>
        /// Undoes every zoom step on the echo pane.
        /// </summary>
        private void _btnZoom_Click(object sender, EventArgs e)
        {
            this.vSensorEchoGraph1.ZoomOutAll(this.vSensorEchoGraph1.GraphPane);
        }


        /// <summary>
        /// Choosing a frame pushes that frame's echo to the echo graph and raises EchoChanged.
        /// </summary>
        private void _cmbFrames_SelectedIndexChanged(object sender, EventArgs e)
        {
            setFrameInfo(this._cmbFrames.SelectedItem);
        }

        /// <summary>
        /// Set the sensor for which the echo is measured (edge delta)
        /// </summary>
        public void setParameters(IUsCapabilities param)
        {
            // Needed before any file is loaded or frame shown. The loaders read the device serial
            // from it, setFrameInfo updates echo info with it, and createOriginalDistance reads
            // the sensor height from it.
            this._parameters = param;
        }
        /// <summary>
        /// Get the sensor for which the echo is measured (edge delta)
        /// </summary>
        public IUsCapabilities getParams()
        {
            return _parameters;
        }


        /// <summary>
        /// Does nothing for a null sensor or for an echo that is not calculated. Otherwise the
        /// current recalc is refreshed first, so a definition changed on disk is reloaded before
        /// the graph recomputes, and then the "&lt;current&gt;" curve is rebuilt.
        /// </summary>
        public void updateCalculatedEcho(IUsCapabilities sp)
        {
            if (null != sp)
            {
                if (this.vSensorEchoGraph1.hasSensorCalc())
                {
                    if (_currentRecalcName != null)
                        updateCurrentRecalc(_currentRecalcName);

                    this.vSensorEchoGraph1.treatCalculatedEcho(sp);
                    updateRecalcProvider(true);
                }
            }
        }

        /// <summary>
        /// Test if the echo has been calculated as opposed to materieal value
        /// </summary>
        /// <returns></returns>
        public bool hasSensorCalc()
        {
            return this.vSensorEchoGraph1.hasSensorCalc();
        }

        /// <summary>
        /// set selected frame information to the graph (for example change to a new measurement)
        /// </summary>
        /// <param name="fi"></param>
        public void setFrameInfo(object fi)
        {
            // The frame's data types are scanned for the SAMPLE and CALCULATED_ECHO_POSITION
            // columns, and the last match wins if one repeats. Example: types [SAMPLE,
            // CALCULATED_ECHO_POSITION] give echoIndex 0 and filterIndex 1. A frame without
            // SAMPLE, or a non-measurement item, clears the echo graph. EchoChanged is raised in
            // every case.
            IMeasurement frame = fi as IMeasurement;

            if (frame != null)
            {
                int echoIndex = -1;
                int filterIndex = -1;
                for (int i = 0; i < frame.getDataTypes().Length; i++)
                {
                    if (frame.getDataTypes()[i].isSameDataType(DataTypes.SAMPLE))
                        echoIndex = i;
                    else if (frame.getDataTypes()[i].isSameDataType(DataTypes.CALCULATED_ECHO_POSITION))
                        filterIndex = i;
                }
                if (echoIndex >=0 )
                {
                    EchoInfo ei = new EchoInfo((byte[])((IMeasurement)fi).getValueAsObject(echoIndex), ((IMeasurement)fi).getDataTypes()[echoIndex].getImportNum());
                    // Order of steps: the sensor first updates the new echo info, is then attached
                    // to it, and its echo filter is set with an empty second array. The recorded
                    // position, when present, is applied last and cast to int, so 120.7 becomes
                    // 120.
                    _parameters.updateEchoInfo(ei);
                    ei.setSensor(_parameters);
                    ei.setEchoFilter(_parameters.getEchoFilter(), new byte[0]);
                    if (filterIndex >=0)
                    ei.setValue((int)((IMeasurement)fi).getDataAsDouble(filterIndex));
                    this.vSensorEchoGraph1.setEcho(ei);
                }
                else
                {
                    this.vSensorEchoGraph1.setEcho(null);
                }
            }
            else
            {
                this.vSensorEchoGraph1.setEcho(null);
            }
            EchoChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// "&lt;None&gt;" is first, so index 0 always means no recalc. Names whose definition fails
        /// to load are left out here, and the F5 handler reports their errors. Each call loads
        /// every definition, and a count above 1 means at least one usable definition exists.
        /// </summary>
        private List<String> getRecalcsNamesList()
        {
            List<String> ret = new List<string>();
            ret.Add("<None>");
            foreach (String name in EchoRecalc.getAvailableEchoRecalcNames(false))
            {
                if (EchoRecalc.getEchoRecalc(name) != null)
                    ret.Add(name);
            }
            return ret;
        }

        /// <summary>
        /// Lists the user-added curves only; "&lt;current&gt;" and other "&lt;" names are excluded,
        /// so they cannot be picked for removal.
        /// </summary>
        private List<String> getOtherRecalcsNamesList()
        {
            List<String> newList = new List<string>();

            foreach (var item in recalcProviders)
            {
                if (item.getName().StartsWith("<")) continue;
                newList.Add(item.getName());
            }
            return newList;
        }

        /// <summary>
        /// Recursive; it returns as soon as the name is free. A taken name ending in "(n)" with a
        /// numeric n becomes "(n+1)", and any other taken name gets " (0)" appended. Example: with
        /// "Foo" and "Foo (0)" taken, "Foo" gives "Foo (0)", which gives "Foo (1)". A taken "Foo
        /// (x)" whose inner part does not parse as a number gives "Foo (x) (0)".
        /// </summary>
        private String ensureUniqueName(String name)
        {
            foreach (var item in recalcProviders)
            {
                if (item.getName() == name)
                {
                    if (name.EndsWith(")"))
                    {
                        int id = name.LastIndexOf("(");
                        if (id >= 0)
                        {
                            int? nid = StringUtilities.getIntValue(name, id + 1, name.Length);
                            if (nid.HasValue)
                                return ensureUniqueName(name.Substring(0, id) + "(" + (nid.Value + 1) + ")");
                        }
                    }
                    return ensureUniqueName(name + " (0)");
                }
            }
            return name;
        }
        /// <summary>
        /// Returns the first curve with exactly this name, or null.
        /// </summary>
        private EchoRecalcDataProvider getRecalcDataProvider(String name)
        {
            foreach (var item in recalcProviders)
            {
                if (item.getName() == name)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Create or update original distance
        /// </summary>
        /// <param name="tochange"></param>
        private void createOriginalDistance(bool tochange)
        {
            // With tochange false, an existing curve is kept as it is; otherwise it is removed and
            // rebuilt. The curve is not added to recalcProviders, so it never appears in the
            // recalc combo.
            var oldDistance = _originalDistance;
            if (oldDistance != null)
            {
                if (!tochange)
                    return;
                this.vMeasuresGraph1.RemoveMeasures(oldDistance);
                _originalDistance = null;
            }
            if (rels != null)
            {
                int distanceDataIndice = rels.getDataIndice(DataTypeProbe.fromDataType(DataTypes.CALCULATED_ECHO_POSITION));
                if (distanceDataIndice >= 0)
                {
                    IOneDataProvider raw_distance = rels.getOneDataProviders()[distanceDataIndice];

                    // The recorded echo position is turned into an edge distance by the formula
                    // "<sensor height> - $v". Example: height 500 and position 120 give 380.
                    IOneDataProvider distance = new CalcFilterDefinition(DataTypeProbe.fromDataType(DataTypes.FORMATTED_EDGE_DISTANCE), _parameters.getHauteurCapteur() + " - $v")
                        .createProvider(raw_distance);

                    distance.setName("<original>");
                    vMeasuresGraph1.addMeasures(distance);
                    _originalDistance = distance;
                }
            }
        }


        /// <summary>
        /// Create or Update recalc provider corresponding to the current recalc definition
        /// </summary>
        /// <param name="tochange"></param>
        private void updateRecalcProvider(bool tochange)
        {
            // Same keep-or-rebuild rule as the original distance, keyed on the "<current>" name.
            // With tochange true and no current recalc, the old curve is removed and nothing
            // replaces it.
            var oldDistance = getRecalcDataProvider("<current>");
            if (oldDistance != null)
            {
                if (!tochange)
                    return;
                this.vMeasuresGraph1.RemoveMeasures(oldDistance);
                recalcProviders.Remove(oldDistance);
            }
            if (this._currentRecalc != null && rels != null)
            {
                // The recalc works on the raw SAMPLE column, not on the recorded position.
                int distanceDataIndice = rels.getDataIndice(DataTypeProbe.fromDataType(DataTypes.SAMPLE));
                if (distanceDataIndice >= 0)
                {
                    IOneDataProvider raw_distance = rels.getOneDataProviders()[distanceDataIndice];
                    EchoRecalcDataProvider calculdistance = new EchoRecalcDataProvider(
                        raw_distance,
                        new EchoRecalcFilter(_currentRecalcName, this._currentRecalc, true)
                        );

                    calculdistance.setName("<current>");
                    recalcProviders.Add(calculdistance);
                    vMeasuresGraph1.addMeasures(calculdistance);
                    bool oldValue = false;
                    DataProviderPresentation tdp = this.vMeasuresGraph1.getPresentation(calculdistance, ref oldValue);
                    if (tdp != null)
                    {
                        tdp.Color = FormsUtilities.getNextRandomColor();
                        vMeasuresGraph1.UpdateCurvePresentation(null, calculdistance, null, tdp);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds each user-named curve against the current SAMPLE column from the curve's stored
        /// definition name, sensor type and JSON config. Its name and its graph presentation, such
        /// as colour, are kept. The loop runs over a copy because the list is changed inside it.
        /// Each rebuilt curve is re-appended, so named curves end up after "&lt;current&gt;" in the
        /// same order they had before.
        /// </summary>
        public void updateOtherRecalcs()
        {
            if (rels != null)
            {
                int distanceDataIndice = rels.getDataIndice(DataTypeProbe.fromDataType(DataTypes.SAMPLE));
                IOneDataProvider raw_distance = rels.getOneDataProviders()[distanceDataIndice];
                foreach (var item in new List<EchoRecalcDataProvider>(recalcProviders))
                {
                    if (!item.getName().StartsWith("<"))
                    {
                        bool oldValue = false;
                        DataProviderPresentation tdp = this.vMeasuresGraph1.getPresentation(item, ref oldValue);
                        vMeasuresGraph1.RemoveMeasures(item);
                        recalcProviders.Remove(item);
                        EchoRecalcDataProvider calculdistance = new EchoRecalcDataProvider(
                            raw_distance,
                            new EchoRecalcFilter(item.getRecaclDefinition().EchoRecalcName, item.getRecaclDefinition().SensorType, item.getRecaclDefinition().SensorJsonConfig, true)
                            );

                        calculdistance.setName(item.getName());
                        recalcProviders.Add(calculdistance);
                        vMeasuresGraph1.addMeasures(calculdistance);
                        if (tdp != null)
                        {
                            vMeasuresGraph1.UpdateCurvePresentation(null, calculdistance, null, tdp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear all 
        /// </summary>
        public void reinitialize()
        {
            // Drops all frames and every curve, clears the current recalc and returns to echo
            // mode. Setting index 0 fires the selection handler with "<None>".
            this.rels = null;

            this.vMeasuresGraph1.RemoveAllDatas();
            recalcProviders.Clear();

            this.updateCurrentRecalc(null);

            modeRecalc(true, false);
            if (this._cbRecalc.Items.Count > 0)
                this._cbRecalc.SelectedIndex = 0;
            updateVisibility();

        }
        /// <summary>
        /// update control visibility depending on expert mode and on the displayed chart
        /// </summary>
        public void updateVisibility()
        {
            // The top bar shows only in expert mode when at least one recalc definition loads. Its
            // button reads "+" (add a curve) in echo mode and "-" (remove one) in the measures
            // mode. The frame combo, chart switch and add button show only once frames are loaded.
            // Exactly one of the two graphs is visible at a time.
            bool hasRecalc = _isexpert && (this.getRecalcsNamesList().Count > 1);
            this.panel1.Visible = this._isexpert & hasRecalc;
            if (hasRecalc)
            {
                if (isEchoMode)
                {
                    _btnAddRecalc.Text = "+";
                }
                else
                {
                    _btnAddRecalc.Text = "-";
                }
                this._cmbFrames.Visible = rels != null && isEchoMode;
                this._btnChangeChart.Visible = rels != null;
                this._btnAddRecalc.Visible = rels != null;
            }
            this._expertPanel.Visible = isEchoMode && this._isexpert;

            if (isEchoMode)
            {
                this._btnChangeChart.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;

                vMeasuresGraph1.Visible = false;
                vSensorEchoGraph1.Visible = true;
            }
            else
            {
                this._btnChangeChart.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbn;
                vSensorEchoGraph1.Visible = false;
                vMeasuresGraph1.Visible = true;
            }
        }


        // switch between the echo chart and the recalculated measures chart
        private void modeRecalc(bool echoMode, bool force)
        {
            // Does nothing when already in the requested mode, unless force is true.
            if (echoMode == isEchoMode && force != true) return;
            this._cbRecalc.Visible = true;
            this._cbRecalc.AutoSize = true;
            try
            {
                this.SuspendLayout();
                if (echoMode)
                {
                    // This runs while isEchoMode is still false, so the selection changes made
                    // here are ignored by _cbRecalc_SelectedIndexChanged and the current recalc is
                    // not reloaded. Existing curves are kept (tochange false).
                    this._cbRecalc.Items.Clear();
                    this._cbRecalc.Items.AddRange(getRecalcsNamesList().ToArray());
                    this._cbRecalc.SelectedItem = this._currentRecalcName;
                    isEchoMode = true;
                    updateVisibility();
                    createOriginalDistance(false);
                    updateRecalcProvider(false);
                }
                else
                {
                    // The flag is cleared before the items are replaced, so clearing the combo
                    // cannot trigger updateCurrentRecalc on the echo side.
                    isEchoMode = false;
                    _cbRecalc.Items.Clear();
                    _cbRecalc.Items.AddRange(getOtherRecalcsNamesList().ToArray());
                    updateVisibility();
                }
            }
            finally
            {
                this.ResumeLayout();
                // Set again in finally, so the mode stays consistent even if a step above throws.
                isEchoMode = echoMode;
            }
        }

        // Change mode
        private void _btnChangeChart_Click(object sender, EventArgs e)
        {
            modeRecalc(!isEchoMode, false);
        }

        // add or remove a recalculated curve
        private void _btnRemoveRecalc_Click(object sender, EventArgs e)
        {
            // Placeholder entries such as "<None>" and "<current>" are ignored in both modes.
            string snm = _cbRecalc.Text;
            if (snm == null || snm.StartsWith("<"))
                return;
            // In echo mode the add button creates a new named curve for the selected definition
            // from the SAMPLE column, gives it a unique name and a random colour, and then
            // switches to the measures chart.
            if (isEchoMode)
            {
                if (rels == null)
                    return;
                int sampleIndice = rels.getDataIndice(DataTypeProbe.fromDataType(DataTypes.SAMPLE));
                if (sampleIndice < 0)
                    return;
                IOneDataProvider raw_distance = rels.getOneDataProviders()[sampleIndice];
                IEnumerable<string> RecalcDefExceptions = EchoRecalc.getAvailableEchoRecalcNames(true);
                EchoRecalcDataProvider calculdistance = new EchoRecalcDataProvider(
                    raw_distance,
                                new EchoRecalcFilter(snm, _parameters.getDevice(), true, true)
                                );

                calculdistance.setName(ensureUniqueName(snm));
                recalcProviders.Add(calculdistance);

                vMeasuresGraph1.addMeasures(calculdistance);
                bool oldValue = false;
                var presentation = vMeasuresGraph1.getPresentation(calculdistance, ref oldValue);

                if (presentation != null)
                {
                    presentation.Color = FormsUtilities.getNextRandomColor();
                    vMeasuresGraph1.UpdateCurvePresentation(null, calculdistance, null, presentation);
                }
                // The early return skips the enabled update at the end of the method.
                _btnChangeChart_Click(sender, e);
                return;
            }
            else
            {
                // In measures mode the selected curve is removed from the graph and the list, and
                // the combo is refilled with the remaining names.
                vMeasuresGraph1.RemoveMeasures(getRecalcDataProvider(snm));
                recalcProviders.Remove(getRecalcDataProvider(snm));
                _cbRecalc.Items.Clear();
                _cbRecalc.Items.AddRange(getOtherRecalcsNamesList().ToArray());
            }
            _btnAddRecalc.Enabled = this._cbRecalc.Items.Count > 0;
        }

        // Update Current Recale
        protected void updateCurrentRecalc(string name)
        {
            // The <None> is a code for delete recalc definition

            if (name == null || name.StartsWith("<"))
            {
                this._currentRecalc = null;
                _currentRecalcName = "";
            }
            else
            {
                // The definition is reloaded when none is loaded, the name differs, or
                // EchoRecalc.hasChanged reports a change. If loading fails, the stored error is
                // shown, _currentRecalc stays null but the name is kept, and "<current>" is
                // rebuilt without a curve.
                if (this._currentRecalc == null || this._currentRecalcName != name || EchoRecalc.hasChanged(this._currentRecalc, true))
                {
                    this._currentRecalcName = name;
                    this._currentRecalc = EchoRecalc.getEchoRecalc(name);
                    if (this._currentRecalc == null)
                    {
                        Exception exception = EchoRecalc.getEchoRecalcError(name);
                        if (exception != null)
                            MessageBox.Show(exception.Message + "\n\n" + exception.StackTrace);
                    }
                    
                    vSensorEchoGraph1.setEchoRecalc(this._currentRecalc);
                    updateRecalcProvider(true);
                }
                // The add button stays enabled for a real name even when its definition failed to
                // load.
                _btnAddRecalc.Enabled = true;
                return;
            }

            vSensorEchoGraph1.setEchoRecalc(this._currentRecalc);
            _btnAddRecalc.Enabled = false;
        }

        private void _cbRecalc_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only echo-mode selections change the current recalc; in measures mode a selection
            // just picks the curve that the "-" button removes.
            if (isEchoMode)
            {
                IEnumerable<string> RecalcDefExceptions = EchoRecalc.getAvailableEchoRecalcNames(true);

                // Update recalc (need to update before the paint (new graphic element))
                vSensorEchoGraph1.setEchoRecalc(null);
                string selected = this._cbRecalc.SelectedItem as string;
                _btnAddRecalc.Enabled = selected == null || selected.StartsWith("<");
                updateCurrentRecalc(selected);
            }
        }

        private void _cbRecalc_KeyDown(object sender, KeyEventArgs e)
        {
            if (isEchoMode)
            {

                // F5 reloads the list of definitions. isEchoMode is cleared for the refill so the
                // selection handler is skipped, which means the current recalc is not reloaded
                // here. It is reloaded later by a new selection or by updateCalculatedEcho through
                // hasChanged.
                if (e.KeyCode == Keys.F5)
                {
                    try
                    {
                        isEchoMode = false;
                        // update items with new recalc files
                        string oldSel = _cbRecalc.SelectedItem as string;

                        this._cbRecalc.Items.Clear();
                        this._cbRecalc.Items.AddRange(getRecalcsNamesList().ToArray());
                        string selected;
                        // select old if present
                        if (oldSel != null && _cbRecalc.Items.Contains(oldSel))
                        {
                            // The previous choice is kept if it still loads; otherwise "<None>" at
                            // index 0 is selected.
                            _cbRecalc.SelectedItem = oldSel;
                        }
                        else
                        {
                            _cbRecalc.SelectedIndex = 0;
                        }
                        selected = this._cbRecalc.SelectedItem as string;
                        _btnAddRecalc.Enabled = selected == null || selected.StartsWith("<");
                        StringBuilder errors = new StringBuilder();
                        // Every definition that fails to load and has a recorded error is gathered
                        // into one message, so all failures show at once.
                        foreach (var item in EchoRecalc.getAvailableEchoRecalcNames(false))
                        {
                            if (EchoRecalc.getEchoRecalc(item) == null)
                            {
                                Exception exception = EchoRecalc.getEchoRecalcError(item);
                                if (exception != null)
                                {
                                    errors.AppendLine("Error on " + item + ":" + exception);
                                    errors.AppendLine();
                                }
                            }
                        }
                        if (errors.Length > 0)
                        {
                            ViewServices.getInstance().ShowMessage("Errors", errors.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                    }
                    finally
                    {
                        // Restored in finally so echo mode comes back even if building or showing
                        // the error list throws.
                        isEchoMode = true;
                    }
                }

            }
        }

        private System.ComponentModel.IContainer components = null;
        private VSensorEchoGraph vSensorEchoGraph1;
        private FlowLayoutPanel _expertPanel;
        private Button _btnHelp;
        private Button _btnZoom;
        private Button _btnGoUp;
        private Button _btnHome;
        private Button _btnPlusPlus;
        private Button _btnPlus;
        private Button _btnMinus;
        private Button _btnMinusMinus;
        private Button _btnDown;
        private Button _btnOnGraph;
        private ComboAndButtons _cmbFrames;
        private Panel panel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button _btnChangeChart;
        private LookupComboBox _cbRecalc;
        private Button _btnAddRecalc;
        private Label label1;
        private VMeasuresGraph vMeasuresGraph1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The controls are added fill-first and panel1 last, so the top bar and the right-hand
        /// button strip take their space before the two graphs share the rest. Both graphs dock in
        /// the same area, and updateVisibility shows one of them. The "+"/"-" button's Click is
        /// wired to _btnRemoveRecalc_Click, and the recalc combo starts with "&lt;None&gt;".
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._expertPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._btnZoom = new System.Windows.Forms.Button();
            this._btnOnGraph = new System.Windows.Forms.Button();
            this._btnGoUp = new System.Windows.Forms.Button();
            this._btnHome = new System.Windows.Forms.Button();
            this._btnPlusPlus = new System.Windows.Forms.Button();
            this._btnPlus = new System.Windows.Forms.Button();
            this._btnMinus = new System.Windows.Forms.Button();
            this._btnMinusMinus = new System.Windows.Forms.Button();
            this._btnDown = new System.Windows.Forms.Button();
            this._btnHelp = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._cmbFrames = new ComboAndButtons();
            this.label1 = new System.Windows.Forms.Label();
            this._cbRecalc = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._btnAddRecalc = new System.Windows.Forms.Button();
            this._btnChangeChart = new System.Windows.Forms.Button();
            this.vSensorEchoGraph1 = new VSensorEchoGraph();
            this.vMeasuresGraph1 = new VMeasuresGraph();
            this._expertPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _expertPanel
            // 
            this._expertPanel.AutoSize = true;
            this._expertPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._expertPanel.Controls.Add(this._btnZoom);
            this._expertPanel.Controls.Add(this._btnOnGraph);
            this._expertPanel.Controls.Add(this._btnGoUp);
            this._expertPanel.Controls.Add(this._btnHome);
            this._expertPanel.Controls.Add(this._btnPlusPlus);
            this._expertPanel.Controls.Add(this._btnPlus);
            this._expertPanel.Controls.Add(this._btnMinus);
            this._expertPanel.Controls.Add(this._btnMinusMinus);
            this._expertPanel.Controls.Add(this._btnDown);
            this._expertPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._expertPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._expertPanel.Location = new System.Drawing.Point(659, 26);
            this._expertPanel.Name = "_expertPanel";
            this._expertPanel.Size = new System.Drawing.Size(29, 294);
            this._expertPanel.TabIndex = 1;
            this._expertPanel.Visible = false;
            // 
            // _btnZoom
            // 
            this._btnZoom.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbm;
            this._btnZoom.Location = new System.Drawing.Point(3, 3);
            this._btnZoom.Name = "_btnZoom";
            this._btnZoom.Size = new System.Drawing.Size(23, 23);
            this._btnZoom.TabIndex = 0;
            this._btnZoom.UseVisualStyleBackColor = true;
            this._btnZoom.Click += new System.EventHandler(this._btnZoom_Click);
            // 
            // _btnOnGraph
            // 
            this._btnOnGraph.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eko;
            this._btnOnGraph.Location = new System.Drawing.Point(3, 32);
            this._btnOnGraph.Name = "_btnOnGraph";
            this._btnOnGraph.Size = new System.Drawing.Size(23, 23);
            this._btnOnGraph.TabIndex = 0;
            this._btnOnGraph.UseVisualStyleBackColor = true;
            this._btnOnGraph.Click += new System.EventHandler(this._btnOnGraph_Click);
            // 
            // _btnGoUp
            // 
            this._btnGoUp.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dys;
            this._btnGoUp.Location = new System.Drawing.Point(3, 61);
            this._btnGoUp.Name = "_btnGoUp";
            this._btnGoUp.Size = new System.Drawing.Size(23, 23);
            this._btnGoUp.TabIndex = 0;
            this._btnGoUp.UseVisualStyleBackColor = true;
            this._btnGoUp.Click += new System.EventHandler(this._btnGoUp_Click);
            // 
            // _btnHome
            // 
            this._btnHome.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyp;
            this._btnHome.Location = new System.Drawing.Point(3, 90);
            this._btnHome.Name = "_btnHome";
            this._btnHome.Size = new System.Drawing.Size(23, 23);
            this._btnHome.TabIndex = 0;
            this._btnHome.UseVisualStyleBackColor = true;
            this._btnHome.Click += new System.EventHandler(this._btnHome_Click);
            // 
            // _btnPlusPlus
            // 
            this._btnPlusPlus.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyw;
            this._btnPlusPlus.Location = new System.Drawing.Point(3, 119);
            this._btnPlusPlus.Name = "_btnPlusPlus";
            this._btnPlusPlus.Size = new System.Drawing.Size(23, 23);
            this._btnPlusPlus.TabIndex = 0;
            this._btnPlusPlus.UseVisualStyleBackColor = true;
            this._btnPlusPlus.Click += new System.EventHandler(this._btnPlusPlus_Click);
            // 
            // _btnPlus
            // 
            this._btnPlus.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyv;
            this._btnPlus.Location = new System.Drawing.Point(3, 148);
            this._btnPlus.Name = "_btnPlus";
            this._btnPlus.Size = new System.Drawing.Size(23, 23);
            this._btnPlus.TabIndex = 0;
            this._btnPlus.UseVisualStyleBackColor = true;
            this._btnPlus.Click += new System.EventHandler(this._btnPlus_Click);
            // 
            // _btnMinus
            // 
            this._btnMinus.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyq;
            this._btnMinus.Location = new System.Drawing.Point(3, 177);
            this._btnMinus.Name = "_btnMinus";
            this._btnMinus.Size = new System.Drawing.Size(23, 23);
            this._btnMinus.TabIndex = 0;
            this._btnMinus.UseVisualStyleBackColor = true;
            this._btnMinus.Click += new System.EventHandler(this._btnMinus_Click);
            // 
            // _btnMinusMinus
            // 
            this._btnMinusMinus.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyr;
            this._btnMinusMinus.Location = new System.Drawing.Point(3, 206);
            this._btnMinusMinus.Name = "_btnMinusMinus";
            this._btnMinusMinus.Size = new System.Drawing.Size(23, 23);
            this._btnMinusMinus.TabIndex = 0;
            this._btnMinusMinus.UseVisualStyleBackColor = true;
            this._btnMinusMinus.Click += new System.EventHandler(this._btnMinusMinus_Click);
            // 
            // _btnDown
            // 
            this._btnDown.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyo;
            this._btnDown.Location = new System.Drawing.Point(3, 235);
            this._btnDown.Name = "_btnDown";
            this._btnDown.Size = new System.Drawing.Size(23, 23);
            this._btnDown.TabIndex = 0;
            this._btnDown.UseVisualStyleBackColor = true;
            this._btnDown.Click += new System.EventHandler(this._btnDown_Click);
            // 
            // _btnHelp
            // 
            this._btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnHelp.AutoSize = true;
            this._btnHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnHelp.BackColor = System.Drawing.Color.Transparent;
            this._btnHelp.FlatAppearance.BorderSize = 0;
            this._btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btnHelp.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eti;
            this._btnHelp.Location = new System.Drawing.Point(3, 295);
            this._btnHelp.Name = "_btnHelp";
            this._btnHelp.Size = new System.Drawing.Size(22, 22);
            this._btnHelp.TabIndex = 2;
            this._btnHelp.UseVisualStyleBackColor = false;
            this._btnHelp.Click += new System.EventHandler(this._btnHelp_Click);
            // 
            // panel1
            // 
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Controls.Add(this._btnChangeChart);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(688, 26);
            this.panel1.TabIndex = 7;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this._cmbFrames);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this._cbRecalc);
            this.flowLayoutPanel1.Controls.Add(this._btnAddRecalc);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(0, 23);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(665, 26);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // _cmbFrames
            // 
            this._cmbFrames.AutoSize = true;
            this._cmbFrames.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._cmbFrames.DataSource = null;
            this._cmbFrames.DisplayMember = "";
            this._cmbFrames.Location = new System.Drawing.Point(0, 0);
            this._cmbFrames.Margin = new System.Windows.Forms.Padding(0);
            this._cmbFrames.Name = "_cmbFrames";
            this._cmbFrames.SelectedIndex = -1;
            this._cmbFrames.SelectedItem = null;
            this._cmbFrames.SelectedValue = null;
            this._cmbFrames.Size = new System.Drawing.Size(322, 22);
            this._cmbFrames.TabIndex = 6;
            this._cmbFrames.ValueMember = "";
            this._cmbFrames.Visible = false;
            this._cmbFrames.SelectedIndexChanged += new System.EventHandler(this._cmbFrames_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(325, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "recalculate";
            // 
            // _cbRecalc
            // 
            this._cbRecalc.AllowTypeAllSymbols = false;
            this._cbRecalc.AutoSizeDropDown = true;
            this._cbRecalc.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._cbRecalc.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this._cbRecalc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbRecalc.DropDownWidth = 45;
            this._cbRecalc.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cbRecalc.FormattingEnabled = true;
            this._cbRecalc.ImageList = null;
            this._cbRecalc.Items.AddRange(new object[] {
            "<None>"});
            this._cbRecalc.Location = new System.Drawing.Point(387, 3);
            this._cbRecalc.MinimumSize = new System.Drawing.Size(120, 0);
            this._cbRecalc.Name = "_cbRecalc";
            this._cbRecalc.Size = new System.Drawing.Size(120, 21);
            this._cbRecalc.TabIndex = 7;
            this._cbRecalc.Tag = "";
            this._cbRecalc.WriteValueOnItemChanged = true;
            this._cbRecalc.SelectedIndexChanged += new System.EventHandler(this._cbRecalc_SelectedIndexChanged);
            this._cbRecalc.KeyDown += new System.Windows.Forms.KeyEventHandler(this._cbRecalc_KeyDown);
            // 
            // _btnAddRecalc
            // 
            this._btnAddRecalc.Location = new System.Drawing.Point(510, 2);
            this._btnAddRecalc.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this._btnAddRecalc.Name = "_btnAddRecalc";
            this._btnAddRecalc.Size = new System.Drawing.Size(23, 23);
            this._btnAddRecalc.TabIndex = 0;
            this._btnAddRecalc.Text = "+";
            this._btnAddRecalc.UseVisualStyleBackColor = true;
            this._btnAddRecalc.Click += new System.EventHandler(this._btnRemoveRecalc_Click);
            // 
            // _btnChangeChart
            // 
            this._btnChangeChart.Dock = System.Windows.Forms.DockStyle.Right;
            this._btnChangeChart.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this._btnChangeChart.Location = new System.Drawing.Point(665, 0);
            this._btnChangeChart.Margin = new System.Windows.Forms.Padding(0);
            this._btnChangeChart.MinimumSize = new System.Drawing.Size(23, 23);
            this._btnChangeChart.Name = "_btnChangeChart";
            this._btnChangeChart.Size = new System.Drawing.Size(23, 26);
            this._btnChangeChart.TabIndex = 0;
            this._btnChangeChart.UseVisualStyleBackColor = true;
            this._btnChangeChart.Click += new System.EventHandler(this._btnChangeChart_Click);
            // 
            // vSensorEchoGraph1
            // 
            this.vSensorEchoGraph1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSensorEchoGraph1.EditButtons = System.Windows.Forms.MouseButtons.Left;
            this.vSensorEchoGraph1.IsShowPointValues = true;
            this.vSensorEchoGraph1.Location = new System.Drawing.Point(0, 26);
            this.vSensorEchoGraph1.Name = "vSensorEchoGraph1";
            this.vSensorEchoGraph1.ScrollGrace = 0D;
            this.vSensorEchoGraph1.ScrollMaxX = 0D;
            this.vSensorEchoGraph1.ScrollMaxY = 0D;
            this.vSensorEchoGraph1.ScrollMaxY2 = 0D;
            this.vSensorEchoGraph1.ScrollMinX = 0D;
            this.vSensorEchoGraph1.ScrollMinY = 0D;
            this.vSensorEchoGraph1.ScrollMinY2 = 0D;
            this.vSensorEchoGraph1.Size = new System.Drawing.Size(659, 294);
            this.vSensorEchoGraph1.TabIndex = 0;
            this.vSensorEchoGraph1.UseExtendedPrintDialog = true;
            // 
            // vMeasuresGraph1
            // 
            this.vMeasuresGraph1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vMeasuresGraph1.IsShowPointValues = true;
            this.vMeasuresGraph1.Location = new System.Drawing.Point(0, 26);
            this.vMeasuresGraph1.Name = "vMeasuresGraph1";
            this.vMeasuresGraph1.PointDateFormat = "G";
            this.vMeasuresGraph1.ScrollGrace = 0D;
            this.vMeasuresGraph1.ScrollMaxX = 0D;
            this.vMeasuresGraph1.ScrollMaxY = 0D;
            this.vMeasuresGraph1.ScrollMaxY2 = 0D;
            this.vMeasuresGraph1.ScrollMinX = 0D;
            this.vMeasuresGraph1.ScrollMinY = 0D;
            this.vMeasuresGraph1.ScrollMinY2 = 0D;
            this.vMeasuresGraph1.Size = new System.Drawing.Size(659, 294);
            this.vMeasuresGraph1.TabIndex = 8;
            this.vMeasuresGraph1.UseExtendedPrintDialog = true;
            // 
            // VSensorEcho
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vSensorEchoGraph1);
            this.Controls.Add(this.vMeasuresGraph1);
            this.Controls.Add(this._btnHelp);
            this.Controls.Add(this._expertPanel);
            this.Controls.Add(this.panel1);
            this.Name = "VSensorEcho";
            this.Size = new System.Drawing.Size(688, 320);
            this._expertPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
