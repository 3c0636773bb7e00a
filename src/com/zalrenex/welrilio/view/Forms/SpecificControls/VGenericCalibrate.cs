/*
 * Takes one live reading from a chosen sensor, shows it, and lets the user type the value it
 * should read; the difference becomes the calibration adjustment that getValue returns after
 * Apply. setValues and setAction have to be called before the form is shown, because showing it
 * runs LaunchMeasure(true), which uses _unitHelper, _action, _save and _model. Readings arrive
 * through SensorUnsolicitedData, possibly off the UI thread, and are marshalled into the labels
 * and the up-down. StateChanged, MessageChanged and ProgressChanged report the launched action's
 * status and end. Closing is turned into hiding, so one instance can be shown again.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Properties;
using com.zalrenex.units;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class VGenericCalibrate : Form, IStateChangeListener, IMessageChangeListener, IProgressChangeListener
    {
        public void SetWantedValueDecimals(int decimals)
        {
            _txtH.DecimalPlaces = decimals;
        }
        /// <summary>
        /// Action launched to get a reading; LaunchMeasure may wrap it with a save step before
        /// launching.
        /// </summary>
        protected IActionParameters _action;
        /// <summary>
        /// Only this data type is read from incoming measurements; other data types in the same
        /// measurement are ignored.
        /// </summary>
        protected IDataTypeProbe _waitedDataTypeProbe;
        /// <summary>
        /// Converts sensor values to user units; when hasConvert() is false, values are shown
        /// unchanged.
        /// </summary>
        protected UnitHelper _unitHelper;
        protected IJIDevice _model;
        /// <summary>
        /// Compared with the sensor name in readings and callbacks, and with the access point
        /// serial when a callback carries no sensor.
        /// </summary>
        protected string _waitedSensor;

        /// <summary>
        /// When true, the adjustment passed to setValues is taken off every reading, so the form
        /// shows the uncorrected value.
        /// </summary>
        protected bool _remove;
        protected double _valueToRemove;
        protected string _unit;

        /// <summary>
        /// Working adjustment, edited through _txtH; _givenCalibrationAdjustement changes only on
        /// Apply, so after Cancel getValue still returns the value given to setValues.
        /// </summary>
        protected double _calibrationAdjustement;
        protected double _givenCalibrationAdjustement;
        /// <summary>
        /// NaN until the first matching reading arrives.
        /// </summary>
        protected double _measureFromSensor = double.NaN;
        /// <summary>
        /// Set by LaunchMeasure and cleared by the first matching reading, so only one reading is
        /// used per launch.
        /// </summary>
        protected bool _isWaitingMeasurement;
        protected bool _doDiag;
        /// <summary>
        /// An empty array stops LaunchMeasure from adding a save step; null still allows it.
        /// </summary>
        protected string[] _save;
        /// <summary>
        /// Set when a reading is taken; if it is still false when the action ends, StateChanged
        /// shows the no-measure warning.
        /// </summary>
        protected bool _messageReceived;
        /// <summary>
        /// Non-zero while code writes _txtH.Value, so _txtH_ValueChanged does not treat that write
        /// as user input.
        /// </summary>
        protected int _updating;
        /// <summary>
        /// The action actually launched, which may be the wrapped one; callbacks compare against it
        /// by reference.
        /// </summary>
        private IActionParameters _launchedAction;

        /// <summary>
        /// Subscribes to unsolicited data from every current communication, and to list changes so
        /// that ones added later are covered too.
        /// </summary>
        public VGenericCalibrate()
        {
            InitializeComponent();
            _pgAction.Visible = false;
            _lblCurrentActionState.Visible = false;
            _lblInfo.Text = string.Empty;
            _imgInfo.Image = null;

            localizer1.ResourceManager = TranslationManager.Default;

            WijiManager.Instance.WijiListChanged += WijiManager_WijiListChanged;

            foreach(var wiji in WijiManager.Instance.getCommunications())
            {
                wiji.SensorUnsolicitedData += SensorUnsolicitedData;
            }
        }

        private void WijiManager_WijiListChanged(object sender, WijiManager.WijiListChangedEventArgs e)
        {
            // Unsubscribing first means a communication reported as added twice is subscribed only
            // once, and a removed one ends up unsubscribed.
            e.getWiji().SensorUnsolicitedData -= SensorUnsolicitedData;
            if (e.IsAdded())
            {
                e.getWiji().SensorUnsolicitedData += SensorUnsolicitedData;
            }
        }


        /// <summary>
        /// deviceSn is the sensor whose readings are used. With remove true and adjustement 2.0, a
        /// raw reading of 52.0 is shown as 50.0.
        /// </summary>
        public void setValues(UnitHelper helper,IDataTypeProbe waitedDataTypeProbe,
            double adjustement, string deviceSn, IJIDevice model, bool remove)
        {
            _waitedSensor = deviceSn;
            _unitHelper = helper;
            _waitedDataTypeProbe = waitedDataTypeProbe;
            _unit = _unitHelper.getUserUnitString();
            _calibrationAdjustement = adjustement;
            _givenCalibrationAdjustement = adjustement;
            _model = model;
            _remove = remove;
            if (_remove)
            {
                _valueToRemove = _givenCalibrationAdjustement;
            }
            else
            {
                _valueToRemove = 0;
            }
            updateUnits();
        }

        public void setAction(IActionParameters action, string[] save, bool doDiag)
        {
            _doDiag = doDiag;
            _save = save;
            _action = action;
        }

        /// <summary>
        /// Re-runs itself on the UI thread when called from another thread; the other UI update
        /// methods use the same pattern.
        /// </summary>
        protected void updateUnits()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(updateUnits));
                return;
            }
            _lblMeasurementUnit.Text = _unit;
            _lblValueUnit.Text = _unit;
        }

        /// <summary>
        /// Can run on a communication thread; ignores data while no measurement is pending or when
        /// it comes from another sensor.
        /// </summary>
        private void SensorUnsolicitedData(object sender, BaseSensorUnsolicitedDataEvent e)
        {
            if (_isWaitingMeasurement)
            {
                if (e.SensorName == _waitedSensor)
                {
                    IMeasurement mes = e.DataInterpreted;
                    double val = double.NaN;
                    for (int i = 0; i < mes.getDataTypes().Length; i++)
                    {
                        if (_waitedDataTypeProbe.equals(mes.getDataTypes()[i]))
                        {
                            val = mes.getDataAsDouble(i);
                            _isWaitingMeasurement = false;
                            break;
                        }
                    }
                    // If the measurement lacks the wanted data type, the form keeps waiting, so a
                    // later reading can still be used.
                    if (!double.IsNaN(val))
                    {
                        _measureFromSensor = val;
                        _messageReceived = true;
                        // Example: a reading of 52.0 with _valueToRemove 2.0 leaves
                        // _measureFromSensor at 50.0.
                        if (_remove && !double.IsNaN(_valueToRemove))
                        {
                            _measureFromSensor -= _valueToRemove;
                        }
                        setMeasure();
                        // Unlocks editing, Apply and Cancel, but not the launch button;
                        // StateChanged unlocks that one when the action ends.
                        this.Invoke(new Act(() =>
                        {
                            _btnCancel.Enabled = true;
                            _btnValidate.Enabled = true;
                            _txtH.Enabled = true;
                        }));
                    }
                }
            }
        }

        protected void setMeasure()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(setMeasure));
                return;
            }
            _lblCurrentActionState.Visible = false;
            _lblCurrentActionState.Text = string.Empty;
            _lblCurrentActionState.ForeColor = System.Drawing.Color.Black;
            // Concatenating with an empty string formats the number with the current culture.
            _txtMeasurementValue.Text = (_unitHelper.hasConvert() ? _unitHelper.convertToUser(_measureFromSensor) : _measureFromSensor) + "";
            updateCalculatedMeasure();
        }

        protected void updateCalculatedMeasure()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(updateCalculatedMeasure));
                return;
            }
            // Raised before the write so _txtH_ValueChanged returns at once and the adjustment is
            // not recomputed from its own display.
            _updating++;
            try
            {
                // Wanted value = measure + adjustment, in user units; for example 50.0 + 2.0 shows
                // 52. Convert.ToDecimal throws on NaN or on values outside the decimal range.
                Decimal result = System.Convert.ToDecimal((_unitHelper.hasConvert() ? _unitHelper.convertToUser(_measureFromSensor + _calibrationAdjustement) : _measureFromSensor + _calibrationAdjustement));
                _txtH.Value = result;
            }
            finally
            {
                _updating--;
            }

        }

        protected void updateInfoText()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(updateInfoText));
                return;
            }
            // The translated pattern is given the adjustment in user units and the unit string.
            _lblInfo.Text = string.Format(TranslationManager.Default.t("VGenericCalibrate_Label_AdjustmentValue"), 
                _unitHelper.hasConvert()? _unitHelper.convertToUser(_calibrationAdjustement): _calibrationAdjustement, _unit);
        }

        /// <summary>
        /// Copying the working adjustment is what commits it; Hide keeps the instance so it can be
        /// shown again.
        /// </summary>
        private void _btnValidate_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            _givenCalibrationAdjustement = _calibrationAdjustement;
            this.Hide();
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Hide();
        }
        public double getValue()
        {
            return _givenCalibrationAdjustement;
        }

        /// <summary>
        /// User edits only; programmatic writes are filtered out by _updating.
        /// </summary>
        private void _txtH_ValueChanged(object sender, EventArgs e)
        {
            if (_updating > 0) 
                return;
            _updating++;
            try
            {
                // Adjustment = wanted − measured; for example, typing 52 over a measure of 50
                // gives 2.
                _calibrationAdjustement = (double)_txtH.Value - _measureFromSensor;
                updateInfoText();
            }
            finally
            {
                _updating--;
            }
        }

        private void _btnLaunchMeasurement_Click(object sender, EventArgs e)
        {
            LaunchMeasure(false);
        }

        /// <summary>
        /// Locks the buttons and the up-down, registers for status callbacks, then launches. The UI
        /// is unlocked again by a reading or by the end of the action.
        /// </summary>
        protected void LaunchMeasure(bool saveIfNeeded)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<bool>(LaunchMeasure), saveIfNeeded);
                return;
            }
            _lblCurrentActionState.Text = string.Empty;
            _lblCurrentActionState.ForeColor = Color.Black;
            _messageReceived = false;
            _btnCancel.Enabled = false;
            _btnLaunchMeasurement.Enabled = false;
            _btnValidate.Enabled = false;
            _txtH.Enabled = false;
            CommunicationManager.Instance.addStateChangeListener(this);
            CommunicationManager.Instance.addProgressChangeListener(this);
            CommunicationManager.Instance.addMessageChangeListener(this);

            var action = _action;
            // The save step is added only for the automatic launch on show, when _save is not an
            // empty array and the model reports changed parameters.
            if(saveIfNeeded && (_save == null || _save.Length != 0) && _model.hasParametersChanged())
            {
                action = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_model, action, _save);
            }
            // Stored before launching so that callbacks raised during LaunchAction already match.
            _launchedAction = action;
            _isWaitingMeasurement = true;
            // Suspended here; resumed in StateChanged when the action ends, or in OnClosing.
            ControllerServices.getInstance().GetSimpleWaitingBox().Suspend();
            CommunicationServices.getInstance().LaunchAction(action,_waitedSensor,false);
        }


        /// <summary>
        /// Unless the form is being disposed, closing is cancelled and turned into hiding after
        /// cancelling the running command. Failures of that cancel are ignored so that listener
        /// removal and resuming the waiting box still happen.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (base.Disposing)
            {
                base.OnClosing(e);
                return;
            }

            e.Cancel = true;
            try
            {
                CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
            }catch(Exception)
            {
            }
            CommunicationManager.Instance.removeStateChangeListener(this);
            CommunicationManager.Instance.removeProgressChangeListener(this);
            CommunicationManager.Instance.removeMessageChangeListener(this);
            ControllerServices.getInstance().GetSimpleWaitingBox().Resume();
            this.Hide();
        }

        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            if (this.InvokeRequired)
            {
                Invoke(new Act<WijiCom,ISensorLinkInfo,IActionParameters,ActionState,object>(StateChanged),com,sensor,action,state,result);
                return;
            }
            // Only the launched action for the awaited sensor or access point counts; other
            // traffic is ignored here.
            if ( action == _launchedAction && ((sensor == null && com.getAccessPointSn() == this._waitedSensor) 
               || (sensor != null && sensor.SensorName == this._waitedSensor)))
            {
                bool isEnded = CommunicationManager.IsActionEnded(state);
                if (isEnded)
                {
                    try
                    {
                        _lblCurrentActionState.Visible = false;
                        _pgAction.Visible = false;
                        _pgAction.Style = ProgressBarStyle.Continuous;
                        _btnCancel.Enabled = true;
                        _btnLaunchMeasurement.Enabled = true;
                        _btnValidate.Enabled = true;
                        _txtH.Enabled = true;
                        if (!_messageReceived)
                        {
                            _lblCurrentActionState.Visible = true;
                            _lblCurrentActionState.ForeColor = Color.Red;
                            _lblCurrentActionState.Text = TranslationManager.Default.t("VGenericCalibrate_NoMeasure");
                        }
                    }
                    finally
                    {
                        // In finally, so the waiting box resumes even if a UI update throws.
                        ControllerServices.getInstance().GetSimpleWaitingBox().Resume();
                    }
                }
            }

            // Runs for every action, not only the launched one. Example: the name "Measure 3"
            // splits into key part "Measure" and suffix " 3"; a name that starts with a space
            // (index 0) is not split.
            switch (state)
            {
                case ActionState.Connecting:
                case ActionState.Running:
                case ActionState.Waiting:
                    _lblCurrentActionState.ForeColor = Color.Black;
                    int i = 0;
                    string name = action.getName();
                    string args = string.Empty;
                    if((i=name.IndexOf(' '))>0)
                    {
                        args = name.Substring(i);
                        name = name.Substring(0,i);
                    }
                    // Falls back to the raw name when no translation exists.
                    string content = (StringManager.getTranslation("ComActions_Title_" + name) ?? name) + args;
                    _lblCurrentActionState.Visible = true;
                    _lblCurrentActionState.ForeColor = Color.Black;
                    _lblCurrentActionState.Text = content + "\n" + (StringManager.getTranslation("ComActions_State_" + state.ToString()) ?? state.ToString());
                    break;
            }
        }

        public void MessageChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, string message)
        {
            // Filters before marshalling, so events for other actions never block on the UI
            // thread.
            if (action == _launchedAction && ((sensor == null && com.getAccessPointSn() == this._waitedSensor) 
               || (sensor != null && sensor.SensorName == this._waitedSensor)))
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Act<WijiCom,ISensorLinkInfo,IActionParameters,string>(MessageChanged),com,sensor,action,message);
                    return;
                }
                _lblCurrentActionState.ForeColor = Color.Black;
                _lblCurrentActionState.Visible = true;
                _lblCurrentActionState.Text = message;
            }
        }

        public void ProgressChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, int overallProgress, int stepProgress, string stepName)
        {
            if (action == _launchedAction && ((sensor == null && com.getAccessPointSn() == this._waitedSensor) 
               || (sensor != null && sensor.SensorName == this._waitedSensor)))
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Act<WijiCom,ISensorLinkInfo,IActionParameters,int,int,string>(ProgressChanged), com, sensor, action, overallProgress, stepProgress, stepName);
                    return;
                }

                _pgAction.Visible = true;

                // Clamps to the bar's range; with the default maximum of 100, a step progress of
                // 150 shows as 100 and −5 shows as the minimum.
                if(stepProgress<_pgAction.Minimum)
                {
                    stepProgress = _pgAction.Minimum;
                }
                if (stepProgress > _pgAction.Maximum)
                {
                    stepProgress = _pgAction.Maximum;
                }
                _pgAction.Value = stepProgress;
            }
        }
        /// <summary>
        /// Last visibility seen, so repeated VisibleChanged events with the same value do nothing.
        /// </summary>
        protected bool _previousVisible;

        protected override void OnVisibleChanged(EventArgs e)
        {
            if(_previousVisible != Visible)
            {
                _previousVisible = Visible;
                // Each hidden-to-visible change refreshes the info text and starts a new
                // measurement that may save first.
                if (Visible)
                {
                    updateInfoText();
                    LaunchMeasure(true);
                }
            }

            base.OnVisibleChanged(e);
        }
    }
}
