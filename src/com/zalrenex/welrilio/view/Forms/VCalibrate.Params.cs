/*
 * Part of a calibration control that moves parameter dictionaries between the controller and the
 * form controls, keeps the echo preview in step with the edited values, and drives the echo-filter
 * editing mode. setParams loads values while the _isLoading counter is raised and then replays the
 * value handlers so the echo shows every threshold, filter and zone. getParams reads the controls
 * back, replacing voltage and pulse count with the stored real values. The exclusion zone is shown
 * in millimetres but stored as a count of IMMERSION_START_MM steps, and every path through it
 * converts between the two. The reset buttons apply controller defaults, filtered to the advanced
 * field list for non-experts. The echo-filter buttons save the current filter when the mode opens
 * so that cancel and add can restore it.
 */
using com.zalrenex.welrilio.model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FastColoredTextBoxNS;

using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VCalibrate : System.Windows.Forms.UserControl, IVCalibrate, IExpertChangeListener
    {
        public void setTreatmentTypeValues(string[] values)
        {
            // A null array leaves the current list untouched.
            if (values == null)
                return;
            // Calls from other threads are marshalled to the UI thread and rerun there with the
            // same array.
            if (InvokeRequired)
            {
                Invoke(new Act<string[]>(setTreatmentTypeValues), new object[] { values });
                return;
            }
            // The counter stays raised while the data source is replaced, so the selection changes
            // that rebinding fires happen while loading.
            _isLoading++;
            try
            {
                // A ComboBox that has no BindingContext yet, such as one not placed on a form,
                // does not fill from its DataSource, so one is given here.
                if (_cbTreatmentType.BindingContext == null)
                    _cbTreatmentType.BindingContext = new BindingContext();
                _cbTreatmentType.DisplayMember = "Translation";
                _cbTreatmentType.ValueMember = "Value";
                // The combo shows the Translation text while SelectedValue returns the raw string
                // value.
                _cbTreatmentType.DataSource = TranslatedValue<string>.getList(values, "VCalibrate_TreatmentType_");
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate setTreatmentTypeValues 0 : {0} \n{1}", ex, ex.StackTrace);
            }
            _isLoading--;
        }

        public void setIsForSolid(bool p)
        {
            _isForSolid = p;
        }

        public void setParams(IDictionary<string, object> value)
        {
            if (InvokeRequired)
            {
                Invoke(new Act<IDictionary<string, object>>(setParams), new object[] { value });
                return;
            }
            // The dictionary is kept as _currentValues before any control is changed.
            _currentValues = value;
            _isLoading++;
            if (_controller != null)
                _sensorEcho.setParameters(_controller.getUsParams());
            try
            {
                FormsUtilities.setValues(value, this._controls);
                if (value.ContainsKey("ZoneExclusion"))
                    _txtZoneExclusion.Value = IMMERSION_START_MM * Convert.ToInt32(value["ZoneExclusion"]);
                if (value.ContainsKey("voltage"))
                    _realVolt = Convert.ToInt32(value["voltage"]);
                if (value.ContainsKey("pulseNumber"))
                    _realPulse = Convert.ToInt32(value["pulseNumber"]);
                // If the stored voltage and pulse count give no valid power (a negative result),
                // advanced power is switched on so the raw values stay editable. Radar sensors
                // skip this.
                if (!_chkAdvancedPower.Checked && _controller.getPowerFromVoltPulse(_realVolt, _realPulse, getPowerVersion(), true) < 0 && !_isRadar)
                    _chkAdvancedPower.Checked = true;
                // Only the first load passes true. Later loads pass false.
                updatePowerFromRealValues(_firstSetValues);
                _firstSetValues = false;
                if (_isRadar)
                {
                    _immersionParamsSaved = false;
                    // The incoming values are laid over the current ones so hasImmersionValues
                    // sees a complete set, even when the incoming dictionary is partial.
                    IDictionary<string, object> currentParams = new Dictionary<string, object>(getParams());
                    foreach (KeyValuePair<string, object> kvp in value)
                        currentParams[kvp.Key] = kvp.Value;
                    // The immersion checkbox follows whether the merged set holds immersion
                    // values.
                    _chkImmersionDetection.Checked = hasImmersionValues(currentParams);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate setParams 0 : {0} \n{1}", ex, ex.StackTrace);
            }
            // The counter drops before the handlers below run, so they act on the loaded values. A
            // failure in them is logged separately and does not undo the load.
            _isLoading--;
            try
            {
                _txtSeuilDetection_ValueChanged(this, EventArgs.Empty);
                _txtSeuilBruit_ValueChanged(this, EventArgs.Empty);
                _txtRadarFilter_ValueChanged(this, EventArgs.Empty);
                _txtZoneExclusion_Leave(this, EventArgs.Empty);
                _txtOrdonneeFiltre_ValueChanged(this, EventArgs.Empty);
            }catch(Exception ex)
            {
                Trace.TraceError($"VCalibrate setParams 1 : {ex} \n{ex.StackTrace}");
            }
            // changeVisibility runs only for radar sensors in immersion mode.
            if (_isRadar && _chkImmersionDetection.Checked)
                changeVisibility();
        }

        public IDictionary<string, object> getParams()
        {
            if (InvokeRequired)
                return (IDictionary<string, object>)Invoke(new C5.Fun<IDictionary<string, object>>(getParams));
            // Setting auto power on the controller is a side effect of every read.
            ICCalibrate controller = _controller;
            bool useAutoPower = isAutoPower();
            controller.setUseAutoPower(useAutoPower);
            IDictionary<string, object> currentParams = FormsUtilities.getValues(_controls);
            // Pulse and voltage come from the stored real values, not from the controls, so they
            // survive while the form shows only a power level.
            currentParams["pulseNumber"] = _realPulse;
            currentParams["voltage"] = _realVolt;
            if (!currentParams.ContainsKey("ZoneExclusion"))
                currentParams["ZoneExclusion"] = (int)Math.Round(_txtZoneExclusion.Value / IMMERSION_START_MM);
            return currentParams;
        }

        private void _txtZoneExclusion_ValueChanged(object sender, EventArgs e)
        {
            // Every change of the zone saves the parameters through the controller.
            _controller.saveParams(true);
        }

        public void valuesUpdated()
        {
            // The calculated echo is refreshed only when the sensor view has a calculation and a
            // controller is set.
            if (!_sensorEcho.hasSensorCalc())
                return;
            if (_controller == null)
                return;
            _sensorEcho.updateCalculatedEcho(_controller.getUsParams());
        }

        /// <summary>
        /// A zone was set while its handlers were muted: the echo takes the exclusion zone and the
        /// dead zone again.
        /// </summary>
        private void ValuesChanged(object sender, EventArgs e)
        {
            _txtRadarFilter_ValueChanged(sender, e);
            updateDeadZone();
        }

        /// <summary>
        /// The calculated echo follows the changed values.
        /// </summary>
        private void CalculateValuesChanged(object sender, EventArgs e)
        {
            valuesUpdated();
        }

        private void _chkZoneExclusion_Click(object sender, EventArgs e)
        {
            // Each overlay toggle first pushes its current value to the echo, then shows or hides
            // the overlay and swaps the button image to match the checked state.
            _txtRadarFilter_ValueChanged(sender, e);
            _sensorEcho.showZoneExclusion( _chkZoneExclusion.Checked);
            _chkZoneExclusion.Image = _chkZoneExclusion.Checked? Properties.Resources.ekq:Properties.Resources.ekp;
        }

        private void _chkSeuilBruit_Click(object sender, EventArgs e)
        {
            _txtSeuilBruit_ValueChanged(sender, e);
            _sensorEcho.showSeuilBruit(_chkSeuilBruit.Checked);
            _chkSeuilBruit.Image = _chkSeuilBruit.Checked ? Properties.Resources.ekq : Properties.Resources.ekp;
        }

        private void _chkFiltre_Click(object sender, EventArgs e)
        {
            _txtOrdonneeFiltre_ValueChanged(sender, e);
            _sensorEcho.showFiltre( _chkFiltre.Checked);
            _chkFiltre.Image = _chkFiltre.Checked ? Properties.Resources.ekq : Properties.Resources.ekp;
        }

        private void _chkZoneMorte_Click(object sender, EventArgs e)
        {
            _txtZoneExclusion_Leave(sender, e);
            _sensorEcho.showZoneMorte(_chkZoneMorte.Checked);
            _chkZoneMorte.Image = _chkZoneMorte.Checked ? Properties.Resources.ekq : Properties.Resources.ekp;
        }

        private void _txtSeuilDetection_ValueChanged(object sender, EventArgs e)
        {
            // The decimal value is cut to an int before it reaches the echo.
            _sensorEcho.setSeuilDetection( (int)_txtSeuilDetection.Value);
        }

        private double getResample()
        {
            ICCalibrate controller = _controller;
            // Without a controller or a current echo, the offset is 0.
            if (_controller == null || _controller.getCurrentEcho() == null)
                return 0;
            // Radar uses the start value typed by the user. Other sensors take the offset the echo
            // derives from the real pulse count, its frequency and its temperature.
            if (_isRadar)
                return (double)_txtRadarStart.Value;
            return _controller.getCurrentEcho().getDecallageEchelle(_realPulse, _controller.getCurrentEcho().getHertz(), _controller.getCurrentEcho().getTemp());
        }

        private int getNbPoints()
        {
            // The typed count is passed through the US parameters to get a valid point count.
            return _controller.getUsParams().getValidNbPoints((int)_txtNombrePoints.Value);
        }

        private double getResolution()
        {
            // SelectedValue is unboxed as int, so it must hold an int.
            return (int)_cbResolution.SelectedValue;
        }

        private void _txtOrdonneeFiltre_ValueChanged(object sender, EventArgs e)
        {
            // The filter gets its order and coefficient together with the current offset, point
            // count and resolution, and then the info display is refreshed.
            _sensorEcho.setFiltre( (int)_txtOrdonneeFiltre.Value, (int)_txtCoefFiltre.Value, getResample(), getNbPoints(), getResolution());
            ShowInfos();
        }

        private void _txtSeuilBruit_ValueChanged(object sender, EventArgs e)
        {
            _sensorEcho.setSeuilBruit((int)_txtSeuilBruit.Value);
        }

        private void _txtZoneExclusion_Leave(object sender, EventArgs e)
        {
            // Leaving the field runs the same snapping as a value change.
            _txtRadarFilter_ValueChanged(sender, e);
        }

        private void _txtRadarFilter_ValueChanged(object sender, EventArgs e)
        {
            // The millimetre value is snapped to the nearest whole step. With a step of 5, a typed
            // 12 becomes 10 and the echo receives 2.
            decimal value = Math.Round(_txtZoneExclusion.Value / IMMERSION_START_MM) * IMMERSION_START_MM;
            // The control is written only when snapping changed it, which avoids a needless value
            // change.
            if (_txtZoneExclusion.Value != value)
                _txtZoneExclusion.Value = value;
            _sensorEcho.setZoneExclusion( (int)Math.Round(_txtZoneExclusion.Value / IMMERSION_START_MM));
        }

        public void setEnabled(bool p)
        {
            if (InvokeRequired)
            {
                Invoke(new Act<bool>(setEnabled), new object[] { p });
                return;
            }
            Enabled = p;
        }

        private void _cbResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Updates made while loading, or while the control is not visibly parented, are
                // ignored.
                if (IsLoading())
                    return;
                if (this.Parent == null || !this.Parent.Visible)
                    return;
                // The point count needed to cover height H2 at the new resolution comes from the
                // controller.
                int lastNbPts = _controller.calculateNbPoints((int)_txtH2.Value, Convert.ToInt32(_cbResolution.SelectedItem));
                // A non-positive or unchanged count ends the handler here, so H2 is left as it is.
                if (lastNbPts > 0 && lastNbPts != _txtNombrePoints.Value)
                {
                    // The count is clamped into the numeric range before assignment, which would
                    // otherwise throw.
                    if (lastNbPts > _txtNombrePoints.Maximum)
                        lastNbPts = (int)_txtNombrePoints.Maximum;
                    if (lastNbPts < _txtNombrePoints.Minimum)
                        lastNbPts = (int)_txtNombrePoints.Minimum;
                    _txtNombrePoints.Value = lastNbPts;
                    resample();
                }
                else
                    return;
                // The H2 correction does not re-enter while _suspended is raised.
                if (IsSuspended())
                    return;
                _suspended++;
                try
                {
                    // If the clamped points cannot cover H2, H2 is lowered. For example, H2 1000
                    // at resolution 2 may ask for 500 points. If the maximum is 400, then 400 × 2
                    // = 800 < 1000, so H2 becomes calculateMaxHeight(400, 2) when that is
                    // positive.
                    if (lastNbPts * Convert.ToInt32(_cbResolution.SelectedItem) < _txtH2.Value)
                    {
                        int maxHeight = _controller.calculateMaxHeight(lastNbPts, Convert.ToInt32(_cbResolution.SelectedItem));
                        if (maxHeight > 0)
                        {
                            setH2Value(maxHeight);
                        }
                    }
                }
                finally
                {
                    // The counter is lowered in finally so a failing setH2Value cannot leave it
                    // raised.
                    _suspended--;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate _cbResolution_SelectedIndexChanged 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        private void _txtNombrePoints_Leave(object sender, EventArgs e)
        {
            try
            {
                if (IsLoading())
                    return;
                if (this.Parent == null || !this.Parent.Visible)
                    return;
                // The typed count is snapped to a valid one. A non-positive answer leaves the
                // field as it is.
                int nb = _controller.getValidNbPoints((int)_txtNombrePoints.Value);
                if (nb <= 0)
                    return;
                // The echo is resampled only when snapping changed the count.
                if (nb != _txtNombrePoints.Value)
                {
                    _txtNombrePoints.Value = nb;
                    resample();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate _txtNombrePoints_Leave 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        public void resample()
        {
            try
            {
                // The resample reads the current offset, the resolution value and the point count.
                _sensorEcho.resample( getResample(), (int)_cbResolution.SelectedValue, (int)_txtNombrePoints.Value);
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate resample 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        private void buttonDefaultOnStorage_Click(object sender, EventArgs e)
        {
            // The defaults go only to the calculation controls.
            Dictionary<string, object> defaults = _controller.getParamsDefaults();
            if (!_isExpert)
            {
                bool isDefaults = false;
                // For non-experts, isAdvanced is false, so every key not in the advanced list is
                // removed and only advanced fields are reset.
                DefaultsNotInAdvanced(defaults, isDefaults);
            }
            bool immersion = _isRadar && _chkImmersionDetection.Checked;
            // In immersion mode the zone keys are dropped so the defaults cannot overwrite zones
            // that applyImmersionZones then sets.
            if (immersion)
            {
                defaults.Remove("ZoneExclusion");
                defaults.Remove("RemonteeZoneMorte");
                defaults.Remove("ZoneMorteMaxi");
            }
            FormsUtilities.setValues(defaults, this._calculControls);
            if (immersion)
                applyImmersionZones(true);
            else
                applyFilterZonesFromParams(defaults);
            changeVisibility();
            // The zone handlers run last, so the echo shows the snapped exclusion zone.
            _txtRadarFilter_ValueChanged(this, EventArgs.Empty);
            _txtZoneExclusion_Leave(this, EventArgs.Empty);
        }

        private void DefaultsNotInAdvanced(IDictionary<string, object> current, bool isAdvanced)
        {
            try
            {
                // The list is built once, on first use.
                if (_advancedFields == null)
                    _advancedFields = new string[] { "gain", "voltage", "pulseNumber", "Power", "NombreIntegrations", "OrdonneeFiltre", "CoefFiltre", "TypeIntegrations", "ZoneExclusion", "EchoFilterType", "UseZero", "HasZero", "ZeroDistance" };
                List<string> removeList = new List<string>();
                // Keys are collected first and removed afterwards, because removing from a
                // dictionary while enumerating it throws. With isAdvanced true, the advanced keys
                // go. With false, every other key goes.
                foreach (string key in current.Keys)
                {
                    if (isAdvanced && Array.IndexOf(_advancedFields, key) >= 0)
                        removeList.Add(key);
                    else if (!isAdvanced && Array.IndexOf(_advancedFields, key) < 0)
                        removeList.Add(key);
                }
                foreach (string key in removeList)
                {
                    current.Remove(key);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate DefaultsNotInAdvanced 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        private void _btnResetParamsPower_Click(object sender, EventArgs e)
        {
            IDictionary<string, object> defaults = _controller.getParamsDefaults();
            if (!_isExpert)
            {
                bool isDefaults = false;
                DefaultsNotInAdvanced(defaults, isDefaults);
            }
            // These defaults reach only the parameter controls.
            FormsUtilities.setValues(defaults, this._paramsControls);
            // The real voltage and pulse, and the power shown from them, are refreshed only when
            // the defaults carry both keys.
            if (defaults.ContainsKey("voltage") && defaults.ContainsKey("pulseNumber"))
            {
                if (defaults.ContainsKey("voltage"))
                    _realVolt = Convert.ToInt32(defaults["voltage"]);
                if (defaults.ContainsKey("pulseNumber"))
                    _realPulse = Convert.ToInt32(defaults["pulseNumber"]);
                if (!_chkAdvancedPower.Checked && _controller.getPowerFromVoltPulse(_realVolt, _realPulse, getPowerVersion(), true) < 0 && !_isRadar)
                    _chkAdvancedPower.Checked = true;
                // Passing true makes the power display rebuild as on a first load.
                this.updatePowerFromRealValues(true);
                _firstSetValues = false;
            }
        }

        private void _btnResetResample_Click(object sender, EventArgs e)
        {
            // The dialog's default button is No. Any answer other than Yes leaves everything
            // unchanged.
            if (MessageBox.Show(this, TranslationManager.Default.t("VCalibrate_Default_Question"), TranslationManager.Default.t("VCalibrate_Default_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes)
                return;

            IDictionary<string, object> defaults = _controller.getParamsDefaults();

            {
                // Unlike the other resets, this applies every default to all controls without the
                // expert filter, then saves.
                FormsUtilities.setValues(defaults, this._controls);
                if (defaults.ContainsKey("ZoneExclusion"))
                {
                    // The step count becomes millimetres, as in setParams.
                    this._txtZoneExclusion.Value = IMMERSION_START_MM * Convert.ToInt32(defaults["ZoneExclusion"]);
                }
            }
            _controller.saveParams(true);
        }

        private bool isPowerModified()
        {
            IDictionary<string, object> defaults = _controller.getParamsDefaults();
            IDictionary<string, object> current = _controller.getParams();
            // Advanced keys are stripped from the current values, and keys missing from current
            // are skipped, so only non-advanced parameters are compared.
            DefaultsNotInAdvanced(current, true);
            foreach (KeyValuePair<string, object> def in defaults)
            {
                // Zone parameters managed by immersion detection are skipped while it is checked.
                if (isImmersionManagedParam(def.Key) && _chkImmersionDetection.Checked)
                    continue;
                if (!current.ContainsKey(def.Key))
                    continue;
                object value = current[def.Key];
                // A null default matches only a null current value. Otherwise object.Equals is
                // used, so a boxed value of another numeric type counts as a change.
                if (def.Value == null && value != null)
                    return true;
                else if (def.Value != null)
                {
                    if (!def.Value.Equals(value))
                        return true;
                }

            }
            return false;
        }

        /// <summary>
        /// The values match the normal calibration: none of the parameters compared with the
        /// defaults differs from its default.
        /// </summary>
        private bool isNormalCalibration()
        {
            return !isPowerModified();
        }

        private List<string> getModifiedParams()
        {
            List<string> ret = new List<string>();
            IDictionary<string, object> defaults = _controller.getParamsDefaults();
            // Unlike isPowerModified, advanced keys are kept, so every parameter differing from
            // its default is listed, in the defaults' enumeration order.
            IDictionary<string, object> current = _controller.getParams();
            foreach (KeyValuePair<string, object> def in defaults)
            {
                if (isImmersionManagedParam(def.Key) && _chkImmersionDetection.Checked)
                    continue;
                if (!current.ContainsKey(def.Key))
                    continue;
                object value = current[def.Key];
                if (def.Value == null && value != null)
                {
                    ret.Add(def.Key);
                    continue;
                }
                else if (def.Value != null)
                {
                    if (!def.Value.Equals(value))
                        ret.Add(def.Key);
                }
            }
            return ret;
        }

        public byte[] getEchoFilter()
        {
            return _sensorEcho.getEchoFilter();
        }

        private void _btnEchoFilter_Click(object sender, EventArgs e)
        {
            // Controllers without echo-filter support get a translated message, and the mode is
            // not opened.
            if (!_controller.hasEchoFilter())
            {
                MessageBox.Show(TranslationManager.Default.t("VCalibrate_EchoFilter_Impossible"));
                return;
            }
            // Without echo info there is nothing to edit, so the mode stays closed.
            if (_sensorEcho.getEchoInfo() == null)
                return;
            SetEchoFilterEdges();
            _btnEchoFilterExpert.Visible = false;
            _btnEchoFilter.Visible = false;
            _lblNEAttention.Visible = false;
            _lblNEEdges.Visible = false;
            // The parameter groups are hidden so only the filter group shows.
            _gbParametresMesure.Visible = false;
            _gbParametresTraitement.Visible = false;
            _gbEchoFilter.Visible = true;
            _gbEchoFilter.AutoSize = true;
            // The current filter and fake filter are kept so cancel and add can restore them.
            _echoFilterSave = _sensorEcho.getEchoFilter();
            _fakeEchoFilterSave = _sensorEcho.getEchoInfo().getFakeEchoFilter();
        }

        private void resetEchoFilterDisplay()
        {
            // Layout is suspended so the visibility and size changes cause one relayout.
            tableLayoutPanel1.SuspendLayout();
            _tlpEchoFilter.SuspendLayout();
            try
            {
                _gbEchoFilter.Visible = false;
                _gbEchoFilter.AutoSize = false;
                // Focus moves to H2 before the filter group disappears.
                _txtH2.Select();
                _gbEchoFilter.MinimumSize = new Size(450, 0);
                _gbEchoFilter.Height = 0;
                _btnEchoFilter.Visible = !_isExpert;
                _btnEchoFilterExpert.Visible = true;
                // Parameter groups return only in expert or advanced mode.
                if (_isExpert || _advancedMode)
                {
                    _gbParametresMesure.Visible = true;
                    _gbParametresTraitement.Visible = true;
                }
                // The attention label appears when the first edge has no value or there is more
                // than one edge.
                if (_sensorEcho.getEchoInfo().getEdges().Count > 0)
                    if (!_sensorEcho.getEchoInfo().getEdges()[0].ContainsValue || _sensorEcho.getEchoInfo().getEdges().Count > 1)
                        _lblNEAttention.Visible = true;
                _lblNEEdges.Visible = true;
            }
            catch
            {

            }
            _tlpEchoFilter.ResumeLayout();
            tableLayoutPanel1.ResumeLayout();
        }

        private void _btnEchoFilterCancel_Click(object sender, EventArgs e)
        {
            resetEchoFilterDisplay();
            // The filter saved when the mode opened is put back before the echo is redrawn.
            _sensorEcho.getEchoInfo().setEchoFilter(_echoFilterSave, _fakeEchoFilterSave);
            _sensorEcho.refreshEcho();
            
        }

        private void _btnEchoFilterAdd_Click(object sender, EventArgs e)
        {
            resetEchoFilterDisplay();
            // The new filter is calculated on top of the restored one, with true as the last
            // argument.
            _sensorEcho.getEchoInfo().setEchoFilter(_echoFilterSave, _fakeEchoFilterSave);
            // A filter type of 0 becomes 2 once a filter is added.
            if ((int)_cbEchoFilterType.SelectedValue == 0)
                _cbEchoFilterType.SelectedValue = 2;
            // Percentage settings are turned into fractions. For example, 80 becomes 0.8.
            _sensorEcho.getEchoInfo().MaxPercentToLet = Settings.Instance.EchoFilterMaxPercentToConserve / 100.0;
            _sensorEcho.getEchoInfo().DefaultXmargin = Settings.Instance.EchoFilterXMargin;
            _sensorEcho.getEchoInfo().DefaultYmargin = Settings.Instance.EchoFilterYMargin;
            _sensorEcho.getEchoInfo().EdgesTreshold = Settings.Instance.EchoEdgesTreshold / 100.0;
            _sensorEcho.getEchoInfo().CalculateEchoFilter(getEchoFilterEdges(), getEchoFilterEdge(), true);
            _sensorEcho.refreshEcho();
        }

        private void _btnEchoFilterDelete_Click(object sender, EventArgs e)
        {
            resetEchoFilterDisplay();
            if ((int)_cbEchoFilterType.SelectedValue != 0)
                _cbEchoFilterType.SelectedValue = 0;
            // Empty arrays clear both filters, and the type is set to 0.
            _sensorEcho.getEchoInfo().setEchoFilter(new byte[0], new byte[0]);
            _sensorEcho.refreshEcho();
          
        }

        private void _btnEchoFilterDefault_Click(object sender, EventArgs e)
        {
            resetEchoFilterDisplay();
            _sensorEcho.getEchoInfo().MaxPercentToLet = Settings.Instance.EchoFilterMaxPercentToConserve / 100.0;
            _sensorEcho.getEchoInfo().DefaultXmargin = Settings.Instance.EchoFilterXMargin;
            _sensorEcho.getEchoInfo().DefaultYmargin = Settings.Instance.EchoFilterYMargin;
            _sensorEcho.getEchoInfo().EdgesTreshold = Settings.Instance.EchoEdgesTreshold / 100.0;
            // This calculation passes false where the add button passes true, and starts from the
            // filter as it stands.
            _sensorEcho.getEchoInfo().CalculateEchoFilter(getEchoFilterEdges(), getEchoFilterEdge(), false);
            if ((int)_cbEchoFilterType.SelectedValue == 0)
                _cbEchoFilterType.SelectedValue = 2;
            // Add and delete are enabled only when the calculation gave a non-empty filter.
            if (_sensorEcho.getEchoInfo().getEchoFilter() != null && _sensorEcho.getEchoInfo().getEchoFilter().Length != 0)
            {
                _btnEchoFilterAdd.Enabled = true;
                _btnEchoFilterDelete.Enabled = true;
            }
            _sensorEcho.refreshEcho();

        }
    }
}
