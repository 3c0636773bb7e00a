/*
 * Drives the immersion, auto-filter, power and visibility parts of the calibration control. Radar
 * immersion mode saves the five immersion-managed fields (Start, ZoneExclusion, RemonteeZoneMorte,
 * ZoneMorteMaxi, scaleAuto) into the _saved* fields, applies fixed values, and restores the saved
 * values, or the controller defaults, when the check is cleared. _isLoading is the re-entrancy
 * counter that makes the immersion handler ignore changes the code makes itself. The auto-filter
 * buttons fit a filter line to the current echo, and the user can roll it back. Power sliders are
 * synchronised from real volt/pulse values or from the displayed echo.
 */
using com.zalrenex.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VCalibrate : UserControl, IVCalibrate, IExpertChangeListener
    {

        public void updatePowerFromRealValues(bool updatePowerMode)
        {
            // May be called from a non-UI thread; the call is re-posted on the control's thread
            // through Invoke and the current invocation stops, so every control access below runs
            // on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new Act<bool>(updatePowerFromRealValues), updatePowerMode);
                return;
            }

            // Radar devices have no real volt/pulse sliders to drive, so only advanced power is
            // switched off.
            if (_isRadar)
            {
                _chkAdvancedPower.Checked = false;
                return;
            }
            _sldRealPower.Value = getVoltValueIndex(_realVolt);
            _sldRealPulseNumber.Value = getPulseValueIndex(_realPulse);
            // The sliders are always updated; the advanced-power mode is only re-evaluated when
            // the caller asks for it.
            if (!updatePowerMode)
            {
                return;
            }
            // Advanced power stays off only when the current real values match an entry of the
            // current power version; otherwise only the advanced sliders can represent them.
            if (isCurrentValuesInVersion())
            {
                _chkAdvancedPower.Checked = false;
                return;
            }
            _chkAdvancedPower.Checked = true;
        }

        private void _btnAutoFilter_Click(object sender, EventArgs e)
        {
            EchoInfo currentEcho = _controller.getCurrentEcho();
            if (currentEcho != null)
            {
                // Previous ordinate, coefficient and exclusion zone are kept so the user can
                // reject the result when the filter would hide the measured edge.
                decimal oldOrdonnee = _txtOrdonneeFiltre.Value, oldCoef = _txtCoefFiltre.Value;

                decimal oldZoneExclusion = _txtZoneExclusion.Value;
                double filterParam1 = getResample();
                int filterParam2 = getNbPoints();
                double filterParam3 = getResolution();
                // The base filter is the line from (0, 160) to (H2, 0), converted into the
                // ordinate/coefficient pair, without the resample, point-count and resolution
                // parameters used for the final filter below.
                KeyValuePair<Int32, Int32> baseFilter = _controller.getCurrentEcho().transformCoordinatesToP6P7(
                    new KeyValuePair<PointF, PointF>(new PointF(0, 160), new PointF((float)((double)_txtH2.Value), 0)));

                // The candidate exclusion zone is the first x value where the echo falls below
                // three times its noise level; zero or less means none was found and the field is
                // left unchanged.
                double zoneExclusion = _controller.getCurrentEcho().getFirstValueSmallerThan(3 * _controller.getCurrentEcho().getBruit(), 0d);
                if (zoneExclusion > 0)
                {
                    // Searches from index 0 up to the candidate zone for the last sample still
                    // above the base line; the sample after it is used.
                    double lastPoint = _controller.getCurrentEcho().
                        findLastPointAboveP6P7(baseFilter.Key, baseFilter.Value, 0, _controller.getCurrentEcho().getIndiceFromValue(zoneExclusion)) + 1;
                    // A margin of 25 is added to that sample's x value. It replaces the candidate
                    // only when it is positive, shorter than the candidate and beyond the first
                    // point where the echo drops below 250.
                    lastPoint = 25 + _controller.getCurrentEcho().getXValue((int)lastPoint);
                    double minimum = _controller.getCurrentEcho().getFirstValueSmallerThan(250, 0d);
                    if ((lastPoint < zoneExclusion) && (lastPoint > 0) && (lastPoint > minimum))
                        zoneExclusion = lastPoint;
                    _txtZoneExclusion.Value = (int)zoneExclusion;
                }
                KeyValuePair<Int32, Int32> newFilter =
                    _controller.getCurrentEcho().transformCoordinatesToP6P7(
                    new KeyValuePair<PointF, PointF>(new PointF(0, 160), new PointF((float)((double)_txtH2.Value), 0)), filterParam1, filterParam2, filterParam3);
                _txtOrdonneeFiltre.Value = newFilter.Key;
                _txtCoefFiltre.Value = newFilter.Value;
                // The edge index comes from the echo shown in _sensorEcho, not from the
                // controller's current echo; zero or less skips the confirmation.
                int edgeIndex = _sensorEcho.getEchoInfo().getValueEdge().EdgeIndice;

                if (edgeIndex > 0)
                {
                    // A negative difference at the edge means the echo lies below the base line
                    // there, so the filter would mask the measure; answering No restores all three
                    // previous values.
                    if (_controller.getCurrentEcho().diffFromP6P7(baseFilter.Key, baseFilter.Value, edgeIndex) < 0)
                    {
                        if (System.Windows.Forms.MessageBox.Show(TranslationManager.Default.t("VCalibrate_Error_AutoFilterHideMeasure_Text"), "",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                        {
                            _txtOrdonneeFiltre.Value = oldOrdonnee;
                            _txtCoefFiltre.Value = oldCoef;
                            _txtZoneExclusion.Value = oldZoneExclusion;
                        }
                    }
                }
                // Raised by hand so the new filter values are propagated the same way as a user
                // edit, whether or not the values were rolled back.
                _txtOrdonneeFiltre_ValueChanged(this, EventArgs.Empty);
                _btnAutoFilter.BackColor = Color.FromKnownColor(KnownColor.Control);
                _btnAutoFilter2.BackColor = Color.FromKnownColor(KnownColor.Control);
            }
        }

        private void _btnAutoFilterReset_Click(object sender, EventArgs e)
        {
            // Reset zeroes the filter line; the exclusion zone only changes when the defaults
            // contain ZoneExclusion, and that stored value is multiplied by IMMERSION_START_MM, as
            // in every read of ZoneExclusion from a dictionary.
            _txtOrdonneeFiltre.Value = 0;
            _txtCoefFiltre.Value = 0;
            Dictionary<string, object> defaults = _controller.getParamsDefaults();
            if (defaults.ContainsKey("ZoneExclusion"))
            _txtZoneExclusion.Value = IMMERSION_START_MM * Convert.ToInt32(defaults["ZoneExclusion"]);
            _txtOrdonneeFiltre_ValueChanged(this, EventArgs.Empty);
            _btnAutoFilter.BackColor = Color.FromKnownColor(KnownColor.Control);
            _btnAutoFilter2.BackColor = Color.FromKnownColor(KnownColor.Control);
        }

        private void loadSavedEchoFiles(object sender, EventArgs e)
        {
            // Only saved files of the controller's device serial are considered, and among them
            // only names containing "_echo" are loaded into the echo view; nothing is added when
            // none match.
            Dictionary<string, ISavedInfos> devices =
                SavedFilesManager.DEFAULT.getDevicesBySn(false);
            if (devices.ContainsKey(_controller.getDeviceSn()))
            {
                List<DataFileInfo> dataFiles = devices[_controller.getDeviceSn()].getDataFiles(), echoFiles = new List<DataFileInfo>();
                foreach (DataFileInfo dataFile in dataFiles)
                {
                    if (dataFile.getFileName().Contains("_echo"))
                        echoFiles.Add(dataFile);
                }
                if (echoFiles.Count > 0)
                    _sensorEcho.addDataFiless(echoFiles.ToArray());
            }
        }

        private void _sensorEcho_EchoChanged(object sender, EventArgs e)
        {
            // Null echo, null frame or empty frame leave the power controls unchanged.
            EchoInfo echo = _sensorEcho.getEchoInfo();
            if (echo != null)
            {
                if (_sensorEcho.getEchoInfo().getFrame() != null)
                {
                    int frameLength = _sensorEcho.getEchoInfo().getFrame().Length;
                    if (frameLength != 0)
                    {
                        // Converts the echo's supply voltage and pulse count into a simple power
                        // level for the current power version.
                        int power = _controller.getPowerFromVoltPulse(_sensorEcho.getEchoInfo().getVAlim(),
                            _sensorEcho.getEchoInfo().getNbPulses(), getPowerVersion(), true);
                        if (!_chkAdvancedPower.Checked)
                        {
                            // A negative power means the combination has no simple level, so
                            // advanced power is switched on and execution falls through to the
                            // real sliders; a valid level only moves the simple slider and stops.
                            if (power<0)
                            {
                                _chkAdvancedPower.Checked = true;
                            }
                            else
                            {
                                _sldPower.Value = power;
                                return;
                            }
                        }
                        // The real sliders are zero-based while VAlim and NbPulses are not: a
                        // VAlim of 5 sets slider index 4.
                        _sldRealPower.Value = _sensorEcho.getEchoInfo().getVAlim() - 1;
                        _sldRealPulseNumber.Value = _sensorEcho.getEchoInfo().getNbPulses() - 1;
                    }
                }
            }
        }

        private void _cbTreatmentType_SelectedValueChanged(object sender, EventArgs e)
        {
            // Both auto-filter buttons are shown only outside advanced and expert modes and when
            // the treatment type is not "S"; updateFilterVisibility applies the same rule to the
            // second pair.
            _btnAutoFilter.Visible = !_advancedMode && !_isExpert && !("S".Equals(_cbTreatmentType.SelectedValue));
            _btnAutoFilterReset.Visible = !_advancedMode && !_isExpert && !("S".Equals(_cbTreatmentType.SelectedValue));
        }


        private void _btnRadarDefaults_Click(object sender, EventArgs e)
        {
            Dictionary<string, object> defaults = _controller.getParamsDefaults();
            // Clearing the saved pre-immersion values first means a later uncheck of immersion
            // falls back to the controller defaults instead of restoring values from before this
            // reset.
            resetImmersionState();  // purge salvage immersion avant réaffichage defaults
            FormsUtilities.setValues(defaults, _radarControls);
            changeVisibility();
        }

        private void _sldRadarGain_ValueChanged(object sender, EventArgs e)
        {
            _lblRadarGainValue.Text = _sldRadarGain.Value.ToString() + "%";
        }

        private void _chkScaleAuto_CheckedChanged(object sender, EventArgs e)
        {
            _btnDefScaleRatio.Enabled = !_chkScaleAuto.Checked;
            _txtScaleRatio.Enabled = !_chkScaleAuto.Checked;
        }

        private void _chkImmersionDetection_CheckedChanged(object sender, EventArgs e)
        {
            // Returns when the change comes from code that holds _isLoading (such as
            // resetImmersionState) or when the device is not a radar.
            if (_isLoading > 0 || !_isRadar) return;
            try
            {
                // _isLoading stays raised for the whole switch, so check changes made by the steps
                // below do not re-enter this handler; the finally block always lowers it.
                _isLoading++;
                if (_chkImmersionDetection.Checked)
                {
                    // Saving must come before applying, otherwise the immersion values would be
                    // saved as the user's values.
                    saveParamsBeforeImmersion();
                    applyImmersionValues();
                }
                else
                {
                    restoreParamsAfterImmersion();
                }
                // After the fields change, visibility is recomputed and the radar filter,
                // exclusion zone and filter ordinate handlers are raised by hand in that order to
                // propagate the new values.
                changeVisibility();
                _txtRadarFilter_ValueChanged(this, EventArgs.Empty);
                _txtZoneExclusion_Leave(this, EventArgs.Empty);
                _txtOrdonneeFiltre_ValueChanged(this, EventArgs.Empty);
            }
            finally
            {
                _isLoading--;
            }
        }

        /// <summary>
        /// Vrai si le paramètre est géré par le mode immersion.
        /// </summary>
        private bool isImmersionManagedParam(string paramName)
        {
            // Linear lookup in IMMERSION_MANAGED_PARAMS; the match is exact and case-sensitive.
            return Array.IndexOf(IMMERSION_MANAGED_PARAMS, paramName) >= 0;
        }

        /// <summary>
        /// Indique si les valeurs immersion sont appliquées telles quelles :
        /// Start = 10, RemonteeZoneMorte = 50, ZoneMorteMaxi &gt; 0
        /// et scaleAuto décoché.
        /// </summary>
        private bool hasImmersionValues(IDictionary<string, object> values)
        {
            // All four checks must pass and a missing key fails its check; a null dictionary gives
            // false.
            if ((values == null)
                || !paramEquals(values, "Start", IMMERSION_START_MM)
                || !paramEquals(values, "RemonteeZoneMorte", IMMERSION_DEAD_ZONE_RISE)
                || !paramEquals(values, "scaleAuto", false)) return false;
            return hasPositiveDeadZoneMax(values);
        }

        private static bool hasPositiveDeadZoneMax(IDictionary<string, object> values)
        {
            // A missing key, or a value that cannot be converted to a decimal, counts as not
            // positive.
            if (!values.ContainsKey("ZoneMorteMaxi")) return false;
            try
            {
                return Convert.ToDecimal(values["ZoneMorteMaxi"]) > 0;
            }
            catch
            {
                return false;
            }
        }

        private static bool paramEquals(IDictionary<string, object> values, string paramName, object expected)
        {
            if (!values.ContainsKey(paramName)) return false;
            object value = values[paramName];
            // Two booleans are compared directly; any other pair is compared numerically, so an
            // int 50 equals a decimal 50.0 and true equals 1.
            if (value is bool && expected is bool) return (bool)value == (bool)expected;
            try
            {
                return Convert.ToDecimal(value) == Convert.ToDecimal(expected);
            }
            catch
            {
                // When either side cannot be converted to a decimal, falls back to object.Equals.
                return Equals(value, expected);
            }
        }

        /// <summary>
        /// Oublie les valeurs sauvegardées avant immersion et décoche le mode
        /// immersion sans déclencher son handler.
        /// </summary>
        private void resetImmersionState()
        {
            // No-op unless a radar is shown with immersion checked, so the saved values survive
            // otherwise.
            if (!_isRadar || !_chkImmersionDetection.Checked) return;
            _immersionParamsSaved = false;
            _savedStart = null;
            _savedZoneExclusion = null;
            _savedRemonteeZoneMorte = null;
            _savedZoneMorteMaxi = null;
            _savedScaleAuto = null;
            // The raised _isLoading makes _chkImmersionDetection_CheckedChanged return at once, so
            // unchecking here does not restore the saved values that were just discarded.
            _isLoading++;
            try
            {
                _chkImmersionDetection.Checked = false;
            }
            finally
            {
                _isLoading--;
            }
        }

        /// <summary>
        /// Pose la zone d'exclusion, la zone morte maxi et la remontée de zone morte
        /// depuis les paramètres fournis.
        /// </summary>
        private void applyFilterZonesFromParams(IDictionary<string, object> values)
        {
            // ZoneExclusion is stored in the dictionary divided by IMMERSION_START_MM and is
            // multiplied back here; the two other values are copied as they are. A value that
            // cannot be converted throws.
            if (values.ContainsKey("ZoneExclusion")) _txtZoneExclusion.Value = IMMERSION_START_MM * Convert.ToInt32(values["ZoneExclusion"]);
            if (values.ContainsKey("ZoneMorteMaxi")) _txtZoneMorteMaxi.Value = Convert.ToDecimal(values["ZoneMorteMaxi"]);
            if (values.ContainsKey("RemonteeZoneMorte")) _txtRemonteeZoneMorte.Value = Convert.ToDecimal(values["RemonteeZoneMorte"]);
        }

        /// <summary>
        /// Sauvegarde l'état courant de chaque paramètre immersion-géré, pour
        /// pouvoir les restaurer après désactivation du mode immersion.
        /// Idempotent : si <c>_immersionParamsSaved</c> est déjà vrai, on conserve
        /// la sauvegarde antérieure sans l'écraser avec les valeurs immersion en cours.
        /// </summary>
        private void saveParamsBeforeImmersion()
        {
            // Guard that keeps the first save while immersion stays on;
            // restoreParamsAfterImmersion and resetImmersionState clear the flag.
            if (_immersionParamsSaved) return;
            // Decimal field values are cast to int, so fractional parts are dropped.
            _savedStart = (int?)_txtRadarStart.Value;
            // ZoneExclusion is saved in the dictionary's unit and rounded: with the Start value of
            // 10 given in hasImmersionValues, 134 saves as 13 and is restored as 130.
            _savedZoneExclusion = (int?)System.Math.Round(_txtZoneExclusion.Value /
                                                            IMMERSION_START_MM);   // mm → cm
            _savedRemonteeZoneMorte = (int?)_txtRemonteeZoneMorte.Value;
            _savedZoneMorteMaxi = (int?)_txtZoneMorteMaxi.Value;
            _savedScaleAuto = _chkScaleAuto.Checked;
            _immersionParamsSaved = true;
        }

        /// <summary>
        /// Pose les valeurs imposées à l'activation de la coche immersion :
        /// zone d'exclusion = 50 mm, remontée de zone morte = 50 mm, zone morte max
        /// 100 mm si demandé ou si elle n'est pas encore positive.
        /// </summary>
        private void applyImmersionZones(bool forceDeadZoneMax)
        {
            _txtZoneExclusion.Value = IMMERSION_DEAD_ZONE_RISE;
            _txtRemonteeZoneMorte.Value = IMMERSION_DEAD_ZONE_RISE;
            // Forcing sets the default maximum; otherwise a positive current value is kept, so 80
            // stays 80 and 0 becomes IMMERSION_DEAD_ZONE_MAX_DEFAULT.
            _txtZoneMorteMaxi.Value = forceDeadZoneMax ? IMMERSION_DEAD_ZONE_MAX_DEFAULT
                                              : (_txtZoneMorteMaxi.Value > 0 ? _txtZoneMorteMaxi.Value
                                                                                 : IMMERSION_DEAD_ZONE_MAX_DEFAULT);
        }

        /// <summary>
        /// Pose la valeur immersion d'un seul paramètre immersion-géré (Start,
        /// ZoneExclusion, ZoneMorteMaxi, RemonteeZoneMorte ou scaleAuto).
        /// <c>_isLoading</c> est incrémenté pour que les handlers des contrôles
        /// concernés ne réagissent pas.
        /// </summary>
        private void resetImmersionParamToDefault(string paramName)
        {
            _isLoading++;
            try
            {
                // Names outside the five handled cases change nothing.
                switch (paramName)
                {
                    case "ZoneMorteMaxi":
                        _txtZoneMorteMaxi.Value = IMMERSION_DEAD_ZONE_MAX_DEFAULT;
                        break;
                    case "ZoneExclusion":
                        _txtZoneExclusion.Value = IMMERSION_DEAD_ZONE_RISE;
                        break;
                    case "RemonteeZoneMorte":
                        _txtRemonteeZoneMorte.Value = IMMERSION_DEAD_ZONE_RISE;
                        break;
                    case "Start":
                        _txtRadarStart.Value = IMMERSION_START_MM;
                        break;
                    case "scaleAuto":
                        _chkScaleAuto.Checked = false;
                        break;
                }
            }
            finally
            {
                _isLoading--;
            }
        }

        /// <summary>
        /// Applique les valeurs immersion : Start, zones de filtrage et
        /// décoche l'échelle automatique, sous la garde <c>_applyingImmersion</c>.
        /// </summary>
        private void applyImmersionValues()
        {
            // The try/finally guarantees _applyingImmersion is cleared even if a field rejects its
            // value.
            _applyingImmersion = true;
            try
            {
                _txtRadarStart.Value = IMMERSION_START_MM;
                // False keeps a positive dead-zone maximum the user already set.
                applyImmersionZones(false);
                _chkScaleAuto.Checked = false;
            }
            finally
            {
                _applyingImmersion = false;
            }
        }

        /// <summary>
        /// Désactivation de l'immersion : restaure les 5 paramètres à leurs valeurs
        /// d'avant immersion (sauvegardées dans <see cref="saveParamsBeforeImmersion"/>).
        /// Si rien n'a été sauvegardé, les valeurs par défaut sont reposées.
        /// </summary>
        private void restoreParamsAfterImmersion()
        {
            // Without a saved state each field is taken from the controller defaults only when the
            // key exists, without setting _applyingImmersion.
            if (!_immersionParamsSaved)
            {
                Dictionary<string, object> defaults = _controller.getParamsDefaults();
                if (defaults.ContainsKey("Start")) _txtRadarStart.Value = Convert.ToDecimal(defaults["Start"]);
                if (defaults.ContainsKey("ZoneExclusion")) _txtZoneExclusion.Value = IMMERSION_START_MM * Convert.ToInt32(defaults["ZoneExclusion"]);
                if (defaults.ContainsKey("RemonteeZoneMorte")) _txtRemonteeZoneMorte.Value = Convert.ToDecimal(defaults["RemonteeZoneMorte"]);
                if (defaults.ContainsKey("ZoneMorteMaxi")) _txtZoneMorteMaxi.Value = Convert.ToDecimal(defaults["ZoneMorteMaxi"]);
                if (defaults.ContainsKey("scaleAuto")) _chkScaleAuto.Checked = Convert.ToBoolean(defaults["scaleAuto"]);
                return;
            }

            _applyingImmersion = true;
            try
            {
                // Only fields that were saved are restored, and ZoneExclusion is scaled back by
                // IMMERSION_START_MM.
                if (_savedStart != null) _txtRadarStart.Value = _savedStart.Value;
                if (_savedZoneExclusion != null) _txtZoneExclusion.Value = _savedZoneExclusion.Value * IMMERSION_START_MM;
                if (_savedRemonteeZoneMorte != null) _txtRemonteeZoneMorte.Value = _savedRemonteeZoneMorte.Value;
                if (_savedZoneMorteMaxi != null) _txtZoneMorteMaxi.Value = _savedZoneMorteMaxi.Value;
                if (_savedScaleAuto != null) _chkScaleAuto.Checked = _savedScaleAuto.Value;
            }
            finally
            {
                _applyingImmersion = false;
                // The saved state is cleared in the finally block, so the next activation takes a
                // fresh snapshot.
                _immersionParamsSaved = false;
                _savedStart = null;
                _savedZoneExclusion = null;
                _savedRemonteeZoneMorte = null;
                _savedZoneMorteMaxi = null;
                _savedScaleAuto = null;
            }
        }

        /// <summary>
        /// Dans tableLayoutPanel3, ne laisse visibles que le label et le champ de
        /// zone morte maxi ; la détection d'immersion est masquée.
        /// </summary>
        private void showOnlyDeadZoneControls(bool apply)
        {
            // False leaves the panel unchanged.
            if (!apply) return;
            foreach (Control control in tableLayoutPanel3.Controls)
            {
                bool isDeadZone = (control == _lblZoneMorteMaxi) || (control == _txtZoneMorteMaxi);
                bool isImmersion = (control == _lblImmersionDetection) || (control == _chkImmersionDetection);
                // Every other control in tableLayoutPanel3, including the immersion label and
                // check, is hidden.
                control.Visible = isDeadZone && !isImmersion;
            }
        }

        private void placeImmersionControls()
        {
            // Same condition that updateFilterVisibility uses to show the immersion controls, so
            // they sit in tableLayoutPanel3 exactly when visible there.
            bool inMainTable = (_isRadar == true) && (_isExpert == true) && (_expertLevel > 1);
            Control target = inMainTable ? (Control)tableLayoutPanel3 : _radarTableLayout;

            // Déjà au bon endroit : rien à faire
            if (_lblImmersionDetection.Parent == target) return;

            // Détacher du parent courant
            TableLayoutPanel labelParent = _lblImmersionDetection.Parent as TableLayoutPanel;
            // Only the label's parent is tested above; both controls are removed from whatever
            // TableLayoutPanel holds them before being added at column 1 and 2 of the target row.
            if (labelParent != null) labelParent.Controls.Remove(_lblImmersionDetection);
            TableLayoutPanel checkParent = _chkImmersionDetection.Parent as TableLayoutPanel;
            if (checkParent != null) checkParent.Controls.Remove(_chkImmersionDetection);

            if (inMainTable)
            {
                // Row 5 in the main table, row 4 in the radar table.
                tableLayoutPanel3.Controls.Add(_lblImmersionDetection, 1, 5);
                tableLayoutPanel3.Controls.Add(_chkImmersionDetection, 2, 5);
            }
            else
            {
                _radarTableLayout.Controls.Add(_lblImmersionDetection, 1, 4);
                _radarTableLayout.Controls.Add(_chkImmersionDetection, 2, 4);
            }
        }

        private void updateFilterVisibility()
        {
            // Threshold controls are hidden only in advanced non-expert mode.
            bool showThresholds = !_advancedMode || _isExpert;
            _lblOrdonneeFiltre.Visible = true;
            _txtOrdonneeFiltre.Visible = true;
            _lblCoefFiltre.Visible = true;
            _txtCoefFiltre.Visible = true;
            _lblZoneExclusion.Visible = true;
            _txtZoneExclusion.Visible = true;
            _chkZoneExclusion.Visible = false;
            _chkFiltre.Visible = false;
            _lblSeuilBruit.Visible = showThresholds;
            _txtSeuilBruit.Visible = showThresholds;
            _chkSeuilBruit.Visible = showThresholds;
            _lblSeuilDetection.Visible = showThresholds;
            _txtSeuilDetection.Visible = showThresholds;
            _chkZoneMorte.Visible = showThresholds;
            // Echo filter type needs expert level above 1; treatment type additionally needs a
            // solid.
            _lblEchoFilterType.Visible = (_isExpert == true) && (_expertLevel > 1);
            _cbEchoFilterType.Visible = (_isExpert == true) && (_expertLevel > 1);
            _lblTypeTreatment.Visible = (_isForSolid == true) && (_isExpert == true) && (_expertLevel > 1);
            _cbTreatmentType.Visible = (_isForSolid == true) && (_isExpert == true) && (_expertLevel > 1);
            _btnAutoFilter2.Visible = !_advancedMode && !_isExpert && !("S".Equals(_cbTreatmentType.SelectedValue));
            _btnAutoFilterReset2.Visible = !_advancedMode && !_isExpert && !("S".Equals(_cbTreatmentType.SelectedValue));
            bool showImmersion = (_isRadar == true) && (_isExpert == true) && (_expertLevel > 1);
            _lblImmersionDetection.Visible = showImmersion;
            _chkImmersionDetection.Visible = showImmersion;
        }

        /// <summary>
        /// Applique la zone morte maxi à l'affichage de l'écho.
        /// </summary>
        private void updateDeadZone()
        {
            int deadZoneMax = (int)_txtZoneMorteMaxi.Value;
            // A maximum of zero or less hides the dead zone whatever the check says.
            if (deadZoneMax <= 0)
            {
                _sensorEcho.showZoneMorte(false);
                return;
            }
            bool deadZoneOn = _chkZoneMorte.Checked;
            // Radar immersion, or advanced non-expert mode, forces the dead zone on regardless of
            // the check.
            if (((_isRadar == true) && (_chkImmersionDetection.Checked == true))
                || ((_isExpert == false) && (_advancedMode == true)))
                deadZoneOn = true;
            // When the check has to change, it is set and the method returns without updating the
            // display or the maximum.
            if (_chkZoneMorte.Checked != deadZoneOn)
            {
                _chkZoneMorte.Checked = deadZoneOn;
                return;
            }
            else
                _sensorEcho.showZoneMorte(deadZoneOn);
            // Reached only when the check already matches, after the display has been switched.
            _sensorEcho.setZoneMorte(deadZoneMax);
        }

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing) {
            // Disposes the designer-created components container when disposing managed resources,
            // then lets the base class release the control.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
