/*
 * Shows a measured echo for calibration and derives the target height H as H2 minus H1, bounded
 * below by zero. Depending on expert and advanced modes, it shows or hides the echo-filter
 * controls and the edge warnings. The constructor gathers child controls into name-keyed
 * dictionaries and pairs each hidden _btnDef button with a related control. It then registers the
 * control as an expert-change listener. Two counters, _isLoading and _suspended, make
 * value-changed handlers such as _txtH2_ValueChanged ignore changes made by code. setController
 * must supply the ICCalibrate before setEcho runs, because setEcho uses it for the raw measure and
 * then calls ShowInfos to list the edges that pass the exclusion-zone and filter tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Media;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Drawing.Drawing2D;

using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.model;
using com.zalrenex.Windows.Forms;
using System.ComponentModel.Design;
using NJFLib.Controls;
using WeifenLuo.WinFormsUI.Docking;
using ZedGraph;
using Label = System.Windows.Forms.Label;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// 
    /// Classe du formulaire de calibration.
    /// 
    /// Formulaire de saisie/edition de la calibration.
    /// 
    /// </summary>
    public partial class VCalibrate : UserControl, IVCalibrate, IExpertChangeListener
    {
        /// <summary>
        /// Read by setEcho and ShowInfos: when true, setEcho does not clear the exclusion-zone and
        /// filter checkboxes in simple mode, and ShowInfos shows the echo filter buttons when edge
        /// text is displayed.
        /// </summary>
        private bool _advancedMode = false;
        /// <summary>
        /// Counter rather than flag, so nested loading scopes can each raise and lower it;
        /// IsLoading reports true while any scope is open.
        /// </summary>
        private int _isLoading = 0;
        /// <summary>
        /// Name-keyed lookup of the controls gathered from the whole control by
        /// FormsUtilities.AddControls; the constructor searches it first when resolving the control
        /// that a _btnDef button belongs to.
        /// </summary>
        private IDictionary<string, Control> _controls;
        private IDictionary<string, Control> _paramsControls;
        private IDictionary<string, Control> _radarControls;
        private IDictionary<string, Control> _calculControls;
        /// <summary>
        /// Maps the suffix after "_btnDef" (for example "ZoneExclusion") to the pair (default
        /// button, related control); only the first pair found for a suffix is kept.
        /// </summary>
        private IDictionary<string, KeyValuePair<Control, Control>> _defControls;
        /// <summary>
        /// When true and _chkSelectZero is checked, H is not recomputed from H2 and H1 in
        /// _txtH2_ValueChanged or setEcho.
        /// </summary>
        protected bool _canDefineZero;
        /// <summary>
        /// Utilise pour connaitre si le fomulaire est en mode "convertisseur" ou traitement
        /// </summary>
        protected bool _isRadar;

        private const int IMMERSION_START_MM = 10;
        private const int IMMERSION_ZONE_EXCLUSION = 5;
        private const int IMMERSION_DEAD_ZONE_RISE = 50;
        private const int IMMERSION_DEAD_ZONE_MAX_DEFAULT = 100;
        private bool _applyingImmersion;
        private bool _immersionParamsSaved;
        private int? _savedStart;
        private int? _savedZoneExclusion;
        private int? _savedRemonteeZoneMorte;
        private int? _savedZoneMorteMaxi;
        private bool? _savedScaleAuto;
        private ICCalibrate _controller;
        /// <summary>
        /// Raised around code that writes control values itself, so that handlers checking
        /// IsSuspended ignore those changes; being a counter, nested raises unwind correctly.
        /// </summary>
        private int _suspended;
        private bool _isSettingFilterEdges;
        /// <summary>
        /// Chooses between the simple display (edge warnings, checkbox resets) and the expert
        /// display in setEcho and ShowInfos.
        /// </summary>
        private bool _isExpert;
        private int _expertLevel;
        private bool _oldVisible;
        protected bool _isForSolid;
        private IDictionary<string, object> _currentValues;
        private string[] _advancedFields;
        private byte[] _echoFilterSave;
        private byte[] _fakeEchoFilterSave;
        public bool _advancedChecking;
        protected bool _firstSetValues;
        protected int _currentPowerVersion;
        protected int[] _powerValues;
        protected int[][] _pulseValues;
        protected int[][] _voltValues;
        protected int _isUpdatingPower;
        private int _realVolt;
        private int _realPulse;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox _pctBig;
        private Label _lblH2;
        private FlowLayoutPanel _flpHauteurCollecteur;
        private SelectAllUpDown _txtH2;
        private Label label15;
        private Label label1;
        private Label _lblH;
        private FlowLayoutPanel _pnlOffset;
        private SelectAllUpDown _txtOffset;
        private Label label6;
        private FlowLayoutPanel _flpH;
        private SelectAllUpDown _txtH;
        private Label _lblH_unit;
        private Label _lblPlus;
        private Label _lblEqual;
        private ToolTip toolTip1;
        private Label _lblMeasured;
        private GroupBox _gbParametresMesure;
        private GroupBox _gbParametresTraitement;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private Label _lblResolution;
        private LookupComboBox _cbResolution;
        private LookupComboBox _cbPuissance;
        private Label _lblNombrePulses;
        private SelectAllUpDown _txtNombrePoints;
        private Label _lblNombrePoints;
        private LookupComboBox _cbNombreImpulsions;
        private Label _lblNombreIntegrations;
        private LookupComboBox _cbNombreIntegrations;
        private VSensorEcho _sensorEcho;
        private CollapsibleSplitter _echoSplitter;
        private Panel panel1;
        private SelectAllUpDown _txtZoneMorteMaxi;
        private SelectAllUpDown _txtCoefFiltre;
        private SelectAllUpDown _txtOrdonneeFiltre;
        private SelectAllUpDown _txtSeuilBruit;
        private SelectAllUpDown _txtZoneExclusion;
        private Label _lblZoneExclusion;
        private Label _lblSeuilBruit;
        private Label _lblOrdonneeFiltre;
        private Label _lblCoefFiltre;
        private Label _lblZoneMorteMaxi;
        private Label _lblSeuilDetection;
        private SelectAllUpDown _txtSeuilDetection;
        private Button _btnMeasure;
        private CheckBox _chkZoneExclusion;
        private Label _lblRemonteeZoneMorte;
        private SelectAllUpDown _txtRemonteeZoneMorte;
        private Label _lblEchoInfo;
        private LittleButton _btnParametresDefaut;
        private LittleButton _btnMesureDefaut;
        private CheckBox _chkFiltre;
        private CheckBox _chkZoneMorte;
        private CheckBox _chkSeuilBruit;
        private Label _lblNEAttention;
        private Label _lblNEEdges;
        private Label _lblMeasuredOffset;
        private LittleButton _btnDefault;
        private Label _lblExpertParamsForSimpleMode;
        private GroupBox _gbEchoFilter;
        private TableLayoutPanel _tlpEchoFilter;
        private Label label22;
        private Label label23;
        private Label label24;
        private Label label25;
        private Button _btnEchoFilter;
        private LittleButton _btnEchoFilterCancel;
        private FlowLayoutPanel flowLayoutPanel3;
        private LittleButton _btnEchoFilterDelete;
        private LittleButton _btnEchoFilterCreate;
        private LittleButton _btnEchoFilterAdd;
        private LookupComboBox _cbEchoFilterType;
        private Label _lblEchoFilterType;
        private Label label27;
        private Panel panelHLine;
        private Label _lblHDesc;
        private Label _lblH1Desc;
        private Label _lblH2Desc;
        private FlowLayoutPanel flowLayoutPanel4;
        private CheckBox _ckbAdvancedMode;
        private Panel _pnlLeft;
        private Button _btnEchoFilterExpert;
        private Label label3;
        private Label _lblLoadedSensor;
        private Label _lblTypeIntegrations;
        private LookupComboBox _cbTypeIntegrations;
        private Localizer.Localizer localizer1;
        private Label _lblCantModify;
        private Button _btnStopMeasures;
        private Button _btnExpert;
        private Label _lblZ;
        private FlowLayoutPanel _flpZ;
        private SelectAllUpDown _txtHZ;
        private Label label4;
        private Label _lblZDesc;
        private CheckBox _chkSelectZero;
        private Label _lblHValue;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label _lblZ2;
        private Label _lblTypeTreatment;
        private LookupComboBox _cbTreatmentType;
        private FlowLayoutPanel _pnlButtons;
        private LittleButton _btnDefZoneExclusion;
        private LittleButton _btnDefOrdonneeFiltre;
        private LittleButton _btnDefSeuilBruit;
        private LittleButton _btnDefZoneMorteMaxi;
        private LittleButton _btnDefCoefFiltre;
        private LittleButton _btnDefSeuilDetection;
        private LittleButton _btnDefRemonteeZoneMorte;
        private LittleButton _btnDefEchoFilterType;
        private LittleButton _btnDefNombreIntegrations;
        private LittleButton _btnDefTypeIntegrations;
        private Label _lblPower;
        private TrackBar _sldPower;
        private Label _lblPowerPulses;
        private LittleButton _btnDefPower;
        private Label _lblRealPower;
        private TrackBar _sldRealPower;
        private Label _lblRealPulseNumber;
        private TrackBar _sldRealPulseNumber;
        private FlowLayoutPanel flowLayoutPanel1;
        private CheckBox _chkAdvancedPower;
        private Label _lblRealPowerValue;
        private Label _lblPulsesNumberValue;
        private LittleButton _btnAutoFilter;
        private LittleButton _btnAutoFilter2;
        private LittleButton _btnAutoFilterReset2;
        private LittleButton _btnAutoFilterReset;
        private Panel _pnlGraph;
        private Button _btnImportEchoes;
        private Panel panel2;
        private Label _lblAutoPower;
        private CheckBoxToggle _chkAutoPower;
        private LittleButton _btnAutoPower_Apply;
        private Label _lblPowerAutoValues;
        private LittleButton _btnDefRadarGain;
        private Label _lblRadarGain;
        private Label _lblRadarGainValue;
        private TrackBar _sldRadarGain;
        private GroupBox _grpRadar;
        private LittleButton _btnRadarDefault;
        private TableLayoutPanel _radarTableLayout;
        private LittleButton _btnDefRadarStart;
        private SelectAllUpDown _txtRadarDownSamplingFactor;
        private SelectAllUpDown _txtRadarAvgFact;
        private SelectAllUpDown _txtRadarStart;
        private Label _lblRadarStart;
        private Label _lblRadarAvgFact;
        private Label _lblDownSamplingFactor;
        private Label _lblRadarHwaas;
        private SelectAllUpDown _txtRadarHwaas;
        private Label _lblRadarMaxSignalAtt;
        private Label _lblRadarNoiseLevelNorm;
        private Label _lblRadarProfile;
        private LookupComboBox _txtRadarProfile;
        private LittleButton _btnDefRadarAvgFact;
        private LittleButton _btnDefRadarHwaas;
        private LittleButton _btnDefDownSamplingFactor;
        private CheckBox _chkRadarMaxSignalAtt;
        private CheckBox _chkRadarNoiseLevelNorm;
        private LittleButton _btnDefRadarProfile;
        private Label label2;
        private CheckBox _chkDoCalibration;
        private Label _lblScaleRatio;
        private SelectAllUpDown _txtScaleRatio;
        private LittleButton _btnDefScaleRatio;
        private LittleButton _btnDefRadarOffset;
        private SelectAllUpDown _txtRadarOffset;
        private Label _lblRadarOffset;
        private CheckBox _chkScaleAuto;
        private Label _lblAutoScale;
        private Label _lblImmersionDetection;
        private CheckBox _chkImmersionDetection;

        public VCalibrate() : base()
        {
            // Raised for the whole constructor so handlers fired by InitializeComponent or
            // expertChanged see IsLoading as true; it is lowered after the try/catch, so an
            // exception does not leave it raised.
            _isLoading++;
            try
            {
                InitializeComponent();
                // Lets the echo view accept drag-and-drop.
                _sensorEcho.AllowDrop = true;
                localizer1.ResourceManager = TranslationManager.Default;
                this.Text = TranslationManager.Default.t("VCalibrate_Title");

                _controls = new Dictionary<string, Control>();
                _paramsControls = new Dictionary<string, Control>();
                _radarControls = new Dictionary<string, Control>();
                _calculControls = new Dictionary<string, Control>();

                // One lookup is built for the whole control and one for each group box, so later
                // code can reach controls by name per section.
                FormsUtilities.AddControls(this, _controls);
                FormsUtilities.AddControls(_gbParametresMesure, _paramsControls);
                FormsUtilities.AddControls(_gbParametresTraitement, _calculControls);
                FormsUtilities.AddControls(_grpRadar, _radarControls);

                this.VisibleChanged += (s, e) =>
                {
                };

                // A separate full collection is scanned to find the default buttons, independent
                // of _controls.
                Dictionary<string, Control> allControls = new Dictionary<string, Control>();
                FormsUtilities.AddAllControls(this, null, null, allControls);

                _defControls = new Dictionary<string, KeyValuePair<Control, Control>>();
                foreach (KeyValuePair<string, Control> kv in allControls)
                {
                    // Index 7 is the first character after the seven-character prefix "_btnDef"
                    // and must be upper case: "_btnDefZoneExclusion" matches, while "_btnDefault"
                    // (lower-case 'a') is skipped and keeps its own role.
                    if (kv.Key.StartsWith("_btnDef") && kv.Key.Length > 7 && Char.IsUpper(kv.Key[7]))
                    {
                        // Every matched default button starts hidden and shares the _btnDef_Click
                        // handler, whether or not a related control is found for it.
                        kv.Value.Visible = false;
                        kv.Value.Click += _btnDef_Click;

                        // For "_btnDefSeuilBruit" the key is "SeuilBruit".
                        string key = kv.Key.Substring(7);
                        Control relatedControl = null;
                        if (!_controls.TryGetValue(key, out relatedControl))
                        {
                            relatedControl = null;
                            // Several controls can end with the same key, for example
                            // _txtZoneExclusion, _lblZoneExclusion and _chkZoneExclusion for
                            // "ZoneExclusion", so the pairing depends on the enumeration order of
                            // allControls.
                            foreach (KeyValuePair<string, Control> pair2 in allControls)
                            {
                                // The first other control of allControls whose name ends with
                                // the key is taken.
                                if (pair2.Value != kv.Value && pair2.Value.Name != null && pair2.Value.Name.EndsWith(key))
                                {
                                    relatedControl = pair2.Value;
                                    break;
                                }
                            }
                        }

                        if (relatedControl != null)
                        {
                            // A button with no related control gets no entry; for duplicate keys,
                            // the first pair stays.
                            if (!_defControls.ContainsKey(key))
                            {
                                _defControls[key] = new KeyValuePair<Control, Control>(kv.Value, relatedControl);
                            }
                        }
                    }
                }

                // After registering, the current expert state is applied at once, so the initial
                // layout matches the application mode without waiting for a change notification.
                ControllerServices.getInstance().getApplication().AddListener(this);
                expertChanged(ControllerServices.getInstance().getApplication().isExpert());
            }
            catch (Exception exc)
            {
                // Construction errors are traced and not rethrown, so the control can still be
                // created with part of its setup missing.
                System.Diagnostics.Trace.TraceError("VCalibrate setParams 0 : {0} \n{1}", exc, exc.StackTrace);
            }
            _isLoading--;

        }

        public void setCanDefineZero(bool p)
        {
            // The flag is consulted each time H is recomputed, so changing it affects only later
            // H2 edits and echoes.
            _canDefineZero = p;
        }

        public void setRadar(bool p)
        {
            this._isRadar = p;
            // The Tag switches between the radar and the non-radar name each time the mode is set.
            if (_isRadar)
            {
                this.Tag = "VCalibrate_radar";
            }
            else
            {
                this.Tag = "VCalibrate";
            }
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }
        public bool IsVisible()
        {
            // True only when the dialog is visible and this control has a parent; if the check
            // throws, the method falls back to true.
            try
            {
                return ViewServices.getInstance().IsDialogVisible() && this.Parent != null;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("VCalibrate IsVisible 0 : {0} \n{1}", exc, exc.StackTrace);
            }
            return true;
        }

        public bool IsLoading()
        {
            return _isLoading > 0;
        }

        /// <summary>
        /// Stores the controller; a null controller leaves _isRadar as it was, while a non-null one
        /// sets radar mode from its parameters.
        /// </summary>
        public void setController(ICCalibrate controller)
        {
            this._controller = controller;
            if (controller != null)
            {
                setRadar(controller.getUsParams().isRadar());
            }
            try
            {
                // The H2 ceiling is 11000 in radar mode and 99999 otherwise; an exception from
                // setting Maximum is ignored.
                if (_isRadar)
                {
                    _txtH2.Maximum = 11000;
                }
                else
                {
                    _txtH2.Maximum = 99999;
                }
            }
            catch (Exception) { }
        }

        public ICCalibrate getController()
        {
            return this._controller;
        }

        public bool IsSuspended()
        {
            return this._suspended > 0;
        }

        /// <summary>
        /// Enables the control, sets the waiting box to close when finished, and shows this control
        /// through ViewServices. It returns that result, or false if showing throws.
        /// </summary>
        public bool ShowCalibrate()
        {
            bool r = false;
            try
            {
                setEnabled(true);
                ViewServices.getInstance().GetSimpleWaitingBox().setCloseOnFinished(true);
                r = ViewServices.getInstance().ShowDialog(this, true);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("VCalibrate ShowCalibrate 0 : {0} \n{1}", exc, exc.StackTrace);
            }
            try
            {
                // After the dialog closes, the parent size is saved for the next opening: (-1, -1)
                // when maximized, the actual size otherwise, and nothing when the height is zero
                // or no parent form exists.
                if (this.ParentForm != null)
                {
                    if (this.ParentForm.WindowState == FormWindowState.Maximized)
                    {
                        Settings.Instance.Size_Calibration = new Size(-1, -1);
                    }
                    else if (this.ParentForm.Height > 0)
                    {
                        Settings.Instance.Size_Calibration = this.ParentForm.Size;
                    }
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("VCalibrate ShowCalibrate 1 : {0} \n{1}", exc, exc.StackTrace);
            }
            return r;
        }

        /// <summary>
        /// Avec avoir modifie la valeur de l'Offset il faut mettre a jour la hauteur cible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _txtH2_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Changes that happen while loading or suspended are ignored, so values written by
                // code do not recompute H.
                if (!IsLoading() && !IsSuspended())
                {
                    try
                    {
                        // Raised before setHValue writes _txtH, so any handler on _txtH that
                        // checks IsSuspended does not react to this write.
                        _suspended++;

                        // H follows H2 only when a zero point cannot be defined or the select-zero
                        // box is unchecked; otherwise H keeps its value.
                        if (!_canDefineZero || !_chkSelectZero.Checked)
                        {
                            // H = H2 - H1 bounded below by zero: H2 1200 and H1 200 give 1000,
                            // while H2 300 and H1 500 give 0.
                            if (getH1Value() > _txtH2.Value)
                            {
                                setHValue(0);
                            }
                            else
                            {
                                setHValue(_txtH2.Value - getH1Value());
                            }
                        }
                        // Only a change made while _txtH2 has focus highlights the two auto-filter
                        // buttons in green; a change written by code while the focus is elsewhere
                        // leaves their color.
                        if (_txtH2.Focused)
                        {
                            _btnAutoFilter.BackColor = Color.LightGreen;
                            _btnAutoFilter2.BackColor = Color.LightGreen;
                        }


                    }
                    finally
                    {
                        // Lowered in finally so an exception in setHValue cannot leave the control
                        // suspended.
                        _suspended--;
                    }
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("VCalibrate _txtH2_ValueChanged 0 : {0} \n{1}", exc, exc.StackTrace);
            }
        }

        /// <summary>
        /// Changer la valeur de l'Offset sans faire des actions.
        /// </summary>
        /// <param name="newValue"></param>
        public void setHValue(decimal newValue)
        {
            // Clamps into [Minimum, Maximum] before assigning, since NumericUpDown.Value throws
            // ArgumentOutOfRangeException outside that range: with a range of 0 to 5000, 7000
            // becomes 5000 and -20 becomes 0. It does not raise _suspended itself; callers raise
            // it around the call, as _txtH2_ValueChanged and setEcho do.
            _txtH.Value = newValue < _txtH.Minimum ? _txtH.Minimum : (newValue > _txtH.Maximum ? _txtH.Maximum : newValue);
        }

        /// <summary>
        /// Changer la valeur de la resolution sans faire des actions.
        /// </summary>
        /// <param name="newValue"></param>
        public void setH2Value(decimal newValue)
        {
            // Same clamping for H2: with the non-radar ceiling of 99999, 120000 becomes 99999.
            _txtH2.Value = newValue < _txtH2.Minimum ? _txtH2.Minimum : (newValue > _txtH2.Maximum ? _txtH2.Maximum : newValue);
        }
        /// <summary>
        /// Affiche l'écho mesuré et met à jour les informations et filtres associés.
        /// </summary>
        /// <param name="echo"></param>
        public void setEcho(EchoInfo echo)
        {
            // Calls from other threads are marshalled synchronously to the UI thread; the return
            // keeps the body from running twice.
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<EchoInfo>(setEcho), echo);
                return;
            }
            try
            {
                // The echo is always handed to the echo view, even when null or empty, while the
                // label and checkbox updates below need an echo with at least one point.
                _sensorEcho.setEchoInfo(echo);

                if (echo != null && echo.getPoints() != null && echo.getPoints().Length > 0)
                {
                    // Raised so the many checkbox and value writes below do not trigger handlers
                    // that check IsSuspended.
                    _suspended++;
                    try
                    {
                        // Affiche les détails de l'écho sous le logo.
                        _lblEchoInfo.Text = echo.ToString();
                        // The raw measure goes through _controller.calculateValue, so
                        // setController must run first; otherwise the exception is traced and the
                        // rest of this block is skipped. The displayed target value is HZ minus
                        // H1, with no lower bound, so HZ 900 and H1 200 show 700.
                        try
                        {
                            // In auto-power mode, the voltage and pulse count are read from the
                            // echo stored in the echo view, for example "12V / 8 pulses".
                            if (isAutoPower())
                            {
                                _lblPowerAutoValues.Text = _sensorEcho.getEchoInfo().getVAlim().ToString() + "V / " + _sensorEcho.getEchoInfo().getNbPulses().ToString() + " pulses";
                            }
                            else
                            {
                                _lblPowerAutoValues.Text = "";
                            }
                            
                            // Affiche la mesure brute (sans offset) dans le label Mesure
                            _lblMeasured.Text = String.Format(
                                TranslationManager.Default.t("VCalibrate_RawMeasure_Text")
                                , _controller.calculateValue(echo.getValue()));
                            // Affiche la mesure avec offset dans le label Mesure avec Offset
                            _lblMeasuredOffset.Text = String.Format(
                                TranslationManager.Default.t("VCalibrate_MeasureWithOffset_Text")
                                , echo.getValue());

                            // Met à jour la valeur de l'hauteur cible.
                            _lblHValue.Text = (_txtHZ.Value - getH1Value()).ToString();

                            // H is written again here with the same zero-point rule and lower
                            // bound of zero as in _txtH2_ValueChanged.
                            if (!_canDefineZero || !_chkSelectZero.Checked)
                            {
                                // Math.Max gives the same result as the if/else there: H2 300 with
                                // H1 500 yields 0, and H2 800 with H1 500 yields 300.
                                setHValue(Math.Max(0m, _txtH2.Value - getH1Value()));
                            }

                            // Without an echo filter on the echo, both buttons read "create" and
                            // add/delete are disabled; with one, they read "change", but
                            // add/delete keep whatever enabled state they already had.
                            if (echo.getEchoFilter() == null || echo.getEchoFilter().Length == 0)
                            {
                                _btnEchoFilter.Text = TranslationManager.Default.t("VCalibrate_Filter_Create");
                                _btnEchoFilterExpert.Text = TranslationManager.Default.t("VCalibrate_Filter_Create");
                                _btnEchoFilterAdd.Enabled = false;
                                _btnEchoFilterDelete.Enabled = false;
                            }
                            else
                            {
                                _btnEchoFilter.Text = TranslationManager.Default.t("VCalibrate_Filter_Change");
                                _btnEchoFilterExpert.Text = TranslationManager.Default.t("VCalibrate_Filter_Change");
                            }

                            // ShowInfos reads the echo just stored in _sensorEcho, so it must come
                            // after setEchoInfo.
                            ShowInfos();
                            // The simple-mode hint and its default button are shown only outside
                            // expert mode and when isNormalCalibration holds.
                            bool normalValuesSet = !_isExpert && isNormalCalibration();
                            _lblExpertParamsForSimpleMode.Visible = normalValuesSet;
                            _btnDefault.Visible = normalValuesSet;
                            // The immersion checkbox handler is invoked directly with a null
                            // sender, as if the box had just changed, so it runs again for each
                            // new echo.
                            _chkImmersionDetection_CheckedChanged(null, EventArgs.Empty);

                            // In simple mode the dead-zone and noise boxes are cleared; the
                            // exclusion-zone and filter boxes are cleared only when advanced mode
                            // is off.
                            if (!_isExpert)
                            {
                                if(!_advancedMode)
                                {
                                    _chkZoneExclusion.Checked = false;
                                }
                                _chkZoneMorte.Checked = false;

                                if (!_advancedMode)
                                {
                                    _chkFiltre.Checked = false;
                                }

                                _chkSeuilBruit.Checked = false;
                            }

                            // Order matters: the exclusion-zone click handler runs on the state
                            // left by the resets, then immersion is turned on and the filter and
                            // exclusion-zone boxes are set checked whatever the mode.
                            _chkZoneExclusion_Click(this, EventArgs.Empty);
                            _sensorEcho.setDoImmersion(true);
                            _chkFiltre.Checked = true;
                            _chkZoneExclusion.Checked = true;
                            // CheckedChanged fires only when the value changes, so an already
                            // checked noise box is cleared and set again to make its handler run
                            // once more.
                            if (_chkSeuilBruit.Checked)
                            {
                                _chkSeuilBruit.Checked = false;
                                _chkSeuilBruit.Checked = true;
                            }

                            // Each parameter name returned re-checks its box, with both
                            // OrdonneeFiltre and CoefFiltre mapping to the filter box; other names
                            // are ignored, and this loop never clears a box.
                            List<string> g = getModifiedParams();

                            for (int i = 0; i < g.Count; i++)
                            {
                                switch (g[i])
                                {
                                    case "ZoneExclusion":
                                        _chkZoneExclusion.Checked = true;
                                        break;
                                    case "ZoneMorteMaxi":
                                        _chkZoneMorte.Checked = true;
                                        break;
                                    case "OrdonneeFiltre":
                                        _chkFiltre.Checked = true;
                                        break;
                                    case "CoefFiltre":
                                        _chkFiltre.Checked = true;
                                        break;
                                    case "SeuilBruit":
                                        _chkSeuilBruit.Checked = true;
                                        break;
                                }
                            }

                            // The echo filter edges are set last, after every checkbox has reached
                            // its final state.
                            SetEchoFilterEdges();
                        }
                        catch (Exception exc)
                        {
                            System.Diagnostics.Trace.TraceError("VCalibrate _txtH2_ValueChanged 0 : {0} \n{1}", exc, exc.StackTrace);
                        }
                    }
                    finally
                    {
                        // Lowered in finally, so even an exception escaping the inner catch leaves
                        // the counter balanced.
                        _suspended--;
                    }
                }
                else
                {
                    // With no points, only the info label changes; the measure labels and H keep
                    // their previous values.
                    _lblEchoInfo.Text = TranslationManager.Default.t("VCalibrate_Echo_NoEcho");
                }

                // Runs for both branches: Apply is enabled only when the echo held by the echo
                // view has a non-empty frame.
                _btnAutoPower_Apply.Enabled = _sensorEcho.getEchoInfo() != null && _sensorEcho.getEchoInfo().getFrame() != null && _sensorEcho.getEchoInfo().getFrame().Length > 0;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("VCalibrate _txtH2_ValueChanged 0 : {0} \n{1}", exc, exc.StackTrace);
            }
        }
        /// <summary>
        /// Picks one of three texts by priority: an edge containing the measured value shows that
        /// value, a critical edge its rounded distance, and any other edge the plain edge text.
        /// Math.Round rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14. Any exception,
        /// including a null edge, yields an empty string.
        /// </summary>
        public string getEdgeText(EdgeInfo ei)
        {
            try
            {
                if (ei.ContainsValue)
                {
                    return String.Format(TranslationManager.Default.t("VCalibrate_Edge_Value_Text"), ei.EchoInfo.getValue());
                }
                if (ei.isCritical())
                {
                    return String.Format(TranslationManager.Default.t("VCalibrate_Edge_CriticalEdge_Text"), Math.Round(ei.EdgeDistance));
                }
                else
                {
                    return String.Format(TranslationManager.Default.t("VCalibrate_Edge_Edge_Text"), Math.Round(ei.EdgeDistance));
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("VCalibrate _txtH2_ValueChanged 0 : {0} \n{1}", exc, exc.StackTrace);
            }
            return string.Empty;
        }

        /// <summary>
        /// Montre si on doit pouvoir vizualiser ou paramétrer le filtre.
        /// </summary>
        public void ShowInfos()
        {
            try
            {
                // The decimal values are truncated to int, so an exclusion zone of 12.7 is
                // compared as 12.
                int nof = (int)_txtOrdonneeFiltre.Value;
                int cof = (int)_txtCoefFiltre.Value;
                int zec = (int)_txtZoneExclusion.Value;
                // The echo filter group box is hidden and immersion turned on at every call,
                // before the mode-specific display is chosen.
                _gbEchoFilter.Visible = false;
                _sensorEcho.setDoImmersion(true);
                if (!_isExpert)
                {
                    _btnEchoFilterExpert.Visible = false;

                    // Edge warnings are built only in simple mode and only when the stored echo
                    // has edges.
                    if (_sensorEcho.getEchoInfo() != null && _sensorEcho.getEchoInfo().getEdges().Count > 0)
                    {
                        // Il y a des edges

                        // Initialisation du texte.
                        _lblNEEdges.Text = string.Empty;
                        string edgeText = string.Empty;
                        string edgeDists = string.Empty;
                        string bottomEdgeText = string.Empty;
                        string bottomEdgeDists = string.Empty;

                        foreach (EdgeInfo ei in _sensorEcho.getEchoInfo().getEdges())
                        {
                            // Edges are skipped when they hold the measured value, or lie beyond
                            // the sensor height while CutEchoOnMax is set. They are also skipped
                            // when closer than the exclusion zone (zone 50 drops an edge at 30) or
                            // when a nonzero filter ordinate gives a negative diffFromP6P7.
                            if (ei.ContainsValue)
                            {
                                continue;
                            }
                            if (!_isExpert && Settings.Instance.CutEchoOnMax && ei.EdgeDistance > _sensorEcho.getEchoInfo().getParams().getHauteurCapteur())
                            {
                                continue;
                            }
                            if (ei.EdgeDistance < zec)
                                continue;
                            if (nof != 0 && _sensorEcho.getEchoInfo().diffFromP6P7(nof, cof, ei.EdgeIndice) < 0)
                                continue;

                            // Only the first edge of each kind gets full text; later ones add bare
                            // distances, unrounded. Critical edges at 120, 340 and 560 give the
                            // text for 120 followed by "340mm, 560mm".
                            if (ei.isCritical())
                            {
                                if (edgeText == string.Empty)
                                {
                                    edgeText = getEdgeText(ei);
                                }
                                else if (edgeDists == string.Empty)
                                {
                                    edgeDists = ei.EdgeDistance.ToString() + "mm";
                                }
                                else
                                {
                                    edgeDists = edgeDists + ", " + ei.EdgeDistance.ToString() + "mm";
                                }
                            }
                            else
                            { 
                                if (bottomEdgeText == string.Empty)
                                {
                                    bottomEdgeText = getEdgeText(ei);
                                }
                                else if (bottomEdgeDists == string.Empty)
                                {
                                    bottomEdgeDists = ei.EdgeDistance.ToString() + "mm";
                                }
                                else
                                {
                                    bottomEdgeDists = bottomEdgeDists + ", " + ei.EdgeDistance.ToString() + "mm";
                                }
                            }
                        }

                        // Critical edge text comes first, with its extra distances indented on the
                        // next line, then the non-critical text on a new line with its distances
                        // indented below.
                        string fullText = string.Empty;
                        if (edgeText != string.Empty)
                        {
                            fullText += edgeText;
                        }
                        if (edgeDists != string.Empty)
                        {
                            fullText += "\n   " + edgeDists;
                        }
                        if (bottomEdgeText != string.Empty)
                        {
                            // A line break is inserted only when text already precedes the
                            // non-critical edge text.
                            fullText = (fullText == string.Empty ? "" : fullText + "\n") + bottomEdgeText;
                        }
                        if (bottomEdgeDists != string.Empty)
                        {
                            fullText += "\n   " + bottomEdgeDists;
                        }

                        // If every edge was skipped, execution falls through to the hiding branch
                        // below.
                        if (!string.IsNullOrEmpty(fullText))
                        {

                            // Le texte est affiché.
                            _lblNEEdges.Text = fullText + "\n";
                            // A height of zero in MaximumSize leaves the height unbounded, so the
                            // text wraps at 500 pixels and grows downward.
                            _lblNEEdges.MaximumSize = new Size(500, 0);
                            _lblNEEdges.Visible = true;

                            // L'attention est affichée
                            _lblNEAttention.Visible = true;

                            if (_advancedMode)
                            {
                                _btnEchoFilter.Visible = true;
                            }
                            else
                            {
                                _btnEchoFilter.Visible = false;
                            }
                            // The expert filter button mirrors the simple one; the return keeps
                            // the hiding code below from undoing the display.
                            _btnEchoFilterExpert.Visible = _btnEchoFilter.Visible;

                            return;
                        }
                    }

                    // Aucun texte n'est affiché.
                    _lblNEAttention.Visible = false;
                    // Reached when no edges exist or none survived the filters.
                    _lblNEEdges.Visible = false;

                    // Le bouton n'est affiché que si un filtre d'écho est enregistré
                    if (_sensorEcho.getEchoFilter() == null || _sensorEcho.getEchoFilter().Length == 0)
                    {
                        // The button depends on the filter held by the echo view, not on the
                        // filter of the echo used for the button texts in setEcho.
                        _btnEchoFilter.Visible = false;
                    }
                    else
                    {
                        _btnEchoFilter.Visible = true;

                    }
                }
                else
                {
                    // Expert mode never shows the edge warnings; only the expert filter button
                    // stays visible.
                    _btnEchoFilter.Visible = false;
                    _btnEchoFilterExpert.Visible = true;

                    _lblNEAttention.Visible = false;
                    _lblNEEdges.Visible = false;
                }
            }
            catch (Exception exc)
            {
                // Errors are traced; any visibility changes already made before the exception
                // remain in place.
                System.Diagnostics.Trace.TraceError("VCalibrate ShowInfos 0 : {0} \n{1}", exc, exc.StackTrace);
            }
        }
    }
}
