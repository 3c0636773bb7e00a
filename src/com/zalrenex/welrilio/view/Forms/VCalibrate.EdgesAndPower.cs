/*
 * Keeps the echo filter edge table and the power controls of the calibration view in step with the
 * model. AddEchoFilterEdges and DeleteEchoFilterEdges fill and hide rows in _tlpEchoFilter, with
 * each row's controls tagged with its EdgeInfo. The measure checkbox handler keeps a single
 * measure edge selected and sets the mask checkboxes from it. The power sliders translate between
 * a simple power value and a volt/pulse pair through per-version tables that initialize loads from
 * the controller. The shared _isUpdatingPower, _advancedChecking and _isLoading counters stop the
 * handlers from feeding back into one another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.binary;
using EdgeInfo = com.zalrenex.welrilio.model.EdgeInfo;
using com.zalrenex.Windows.Forms;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VCalibrate : UserControl, IVCalibrate, IExpertChangeListener
    {
        #region Private Methods

        /// <summary>
        /// Edge rows start at row 2 of _tlpEchoFilter, so list position n lives at row n + 2.
        /// Controls already in that row are reused when their type matches, and missing ones are
        /// created, so rows hidden by DeleteEchoFilterEdges come back at height 20.
        /// </summary>
        private void AddEchoFilterEdges(int listPos, EdgeInfo edgeInfo)
        {
            try
            {
                // Layout is suspended for the batch of control changes, and the finally block
                // resumes it even when an error is only logged.
                tableLayoutPanel1.SuspendLayout();

                CheckBox ckbMeasure = null;
                CheckBox ckbMask = null;
                Label lblFilterEdge = null;
                // An existing row is resized to 20 because DeleteEchoFilterEdges hides rows by
                // setting their height to 0 rather than removing them.
                if (_tlpEchoFilter.RowCount > listPos + 2)
                {
                    _tlpEchoFilter.RowStyles[listPos + 2].SizeType = SizeType.Absolute;
                    _tlpEchoFilter.RowStyles[listPos + 2].Height = 20;
                    Control ctrl = _tlpEchoFilter.GetControlFromPosition(0, listPos + 2);
                    if (ctrl is CheckBox)
                        ckbMeasure = ctrl as CheckBox;
                    ctrl = _tlpEchoFilter.GetControlFromPosition(1, listPos + 2);
                    if (ctrl is CheckBox)
                        ckbMask = ctrl as CheckBox;
                    ctrl = _tlpEchoFilter.GetControlFromPosition(2, listPos + 2);
                    if (ctrl is Label)
                        lblFilterEdge = ctrl as Label;
                }
                else
                {
                    _tlpEchoFilter.RowCount += 1;
                    _tlpEchoFilter.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
                }

                if (ckbMeasure == null)
                {
                    ckbMeasure = new CheckBox();
                    _tlpEchoFilter.Controls.Add(ckbMeasure, 0, listPos + 2);
                }

                // The measure box is ticked exactly when the edge contains the value.
                ckbMeasure.Margin = new Padding(20, 3, 3, 3);
                ckbMeasure.Text = string.Empty;
                if (edgeInfo.ContainsValue)
                    ckbMeasure.Checked = true;
                else
                    ckbMeasure.Checked = false;
                ckbMeasure.Tag = edgeInfo;
                ckbMeasure.Name = "_ckbEchoFilter_Measure_" + listPos;

                // Handlers are removed before being added so that a reused control does not end up
                // with duplicate subscriptions.
                ckbMeasure.CheckedChanged -= ckbMeasure_CheckedChanged;
                ckbMeasure.CheckedChanged += ckbMeasure_CheckedChanged;
                ckbMeasure.MouseHover -= filterEdgeCheckbox_MouseHover;
                ckbMeasure.MouseHover += filterEdgeCheckbox_MouseHover;

                if (ckbMask == null)
                {
                    ckbMask = new CheckBox();
                    _tlpEchoFilter.Controls.Add(ckbMask, 1, listPos + 2);
                }

                ckbMask.Margin = new Padding(20, 3, 3, 3);
                ckbMask.Text = string.Empty;
                // The mask is only offered for an edge that begins below the echo value and does
                // not contain it. For example, an echo value of 50, EdgeBegin 30 and ContainsValue
                // false give a mask that is checked and enabled.
                if (edgeInfo.EchoInfo.getValue() > edgeInfo.EdgeBegin && !edgeInfo.ContainsValue)
                {
                    ckbMask.Checked = true;
                    ckbMask.Enabled = true;
                }
                else
                {
                    ckbMask.Checked = false;
                    ckbMask.Enabled = false;
                }
                // The Tag carries the EdgeInfo that the hover handler and the lookup methods read
                // back.
                ckbMask.Tag = edgeInfo;
                ckbMask.Name = "_ckbEchoFilter_Mask_" + listPos;

                ckbMask.CheckedChanged -= ckbMask_CheckedChanged;
                ckbMask.CheckedChanged += ckbMask_CheckedChanged;
                ckbMask.MouseHover -= filterEdgeCheckbox_MouseHover;
                ckbMask.MouseHover += filterEdgeCheckbox_MouseHover;

                if (lblFilterEdge == null)
                {
                    lblFilterEdge = new Label();
                    _tlpEchoFilter.Controls.Add(lblFilterEdge, 2, listPos + 2);
                    // The label spans columns 2 and 3 of the row.
                    _tlpEchoFilter.SetColumnSpan(lblFilterEdge, 2);
                }
                lblFilterEdge.Text = getEdgeText(edgeInfo);
                lblFilterEdge.AutoSize = true;
                lblFilterEdge.Tag = edgeInfo;
                lblFilterEdge.Name = "_lblEchoFilter_" + listPos;
                lblFilterEdge.MouseHover -= filterEdgeCheckbox_MouseHover;
                lblFilterEdge.MouseHover += filterEdgeCheckbox_MouseHover;
            }
            catch (Exception e)
            {
                Trace.TraceError("VCalibrate AddEchoFilterEdge 0 : {0} \n{1}", e, e.StackTrace);
            }
            finally
            {
                tableLayoutPanel1.ResumeLayout();
            }
        }

        /// <summary>
        /// Hovering over any of the three controls of a row shows that row's edge in the echo view.
        /// Senders that are not controls, or that carry no EdgeInfo tag, are ignored.
        /// </summary>
        private void filterEdgeCheckbox_MouseHover(object sender, EventArgs e)
        {
            Control ctrl = sender as Control;
            if (ctrl == null)
                return;
            EdgeInfo edgeInfo = ((Control)sender).Tag as EdgeInfo;
            if (edgeInfo == null)
                return;
            _sensorEcho.displayInfo(edgeInfo);
        }

        /// <summary>
        /// Collects the EdgeInfo tags of the checked boxes that
        /// getEchoFilterEdges_MeasureChkbox(false) returns, in row order.
        /// </summary>
        private List<EdgeInfo> getEchoFilterEdges()
        {
            List<EdgeInfo> retour = new List<EdgeInfo>();

            foreach (CheckBox cbk in getEchoFilterEdges_MeasureChkbox(false))
            {
                retour.Add(cbk.Tag as EdgeInfo);
            }
            return retour;
        }

        /// <summary>
        /// Scans column 1 (mask), not column 0, from row 2 up to and including the last row.
        /// With all set, every tagged checkbox is returned; otherwise only the checked ones.
        /// </summary>
        private List<CheckBox> getEchoFilterEdges_MeasureChkbox(bool all)
        {
            List<CheckBox> retour = new List<CheckBox>();
            for (int i = 2; i < _tlpEchoFilter.RowCount; i++)
            {
                Control ctrl = _tlpEchoFilter.GetControlFromPosition(1, i);
                if (ctrl is CheckBox)
                {
                    CheckBox cbk = ctrl as CheckBox;
                    if (cbk.Tag is EdgeInfo && (all || cbk.Checked))
                        retour.Add(cbk);
                }
            }
            return retour;
        }

        /// <summary>
        /// Returns the edge of the first checked column 0 checkbox from the top, or null when none
        /// is checked.
        /// </summary>
        private EdgeInfo getEchoFilterEdge()
        {
            for (int i = 2; i < _tlpEchoFilter.RowCount; i++)
            {
                Control ctrl = _tlpEchoFilter.GetControlFromPosition(0, i);
                if (ctrl is CheckBox)
                {
                    CheckBox cbk = ctrl as CheckBox;
                    if (cbk.Checked)
                        return cbk.Tag as EdgeInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes the column 0 boxes act like radio buttons and then recomputes the masks. While
        /// _isSettingFilterEdges is set, for instance while rows are being filled, nothing is done.
        /// </summary>
        private void ckbMeasure_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (_isSettingFilterEdges) return;
                CheckBox ckbMesure = sender as CheckBox;
                if (ckbMesure == null)
                    return;
                EdgeInfo edgeInfo = ckbMesure.Tag as EdgeInfo;
                if (edgeInfo == null)
                    return;
                EdgeInfo otherEdgeInfo = null;
                CheckBox otherCkbMesure = null;
                // Finds the first other checked measure box, scanning from row 2.
                for (int i = 2; i < _tlpEchoFilter.RowCount; i++)
                {
                    Control ctrl = _tlpEchoFilter.GetControlFromPosition(0, i);
                    if (ctrl is CheckBox)
                    {
                        CheckBox ckbMesureTemp = ctrl as CheckBox;
                        if (ckbMesureTemp.Checked && ckbMesureTemp != ckbMesure)
                        {
                            otherEdgeInfo = ckbMesureTemp.Tag as EdgeInfo;
                            otherCkbMesure = ckbMesureTemp;
                            break;
                        }
                    }
                }

                // With no other box checked, this box is forced back on, so unchecking the only
                // selected edge has no effect. When both are checked, the other one is cleared,
                // and its own handler then falls into the last branch and does nothing. Unchecking
                // this box while another is checked skips the mask update.
                if (otherEdgeInfo == null)
                    ckbMesure.Checked = true;
                else if (ckbMesure.Checked && otherCkbMesure.Checked)
                    otherCkbMesure.Checked = false;
                else
                    edgeInfo = null;

                if (edgeInfo != null)
                {
                    // Every tagged mask box is recomputed against the selected edge. For example,
                    // with the selected EdgeBegin at 40 and edges at 10, 40 and 70, the mask for
                    // 10 is enabled and checked, while those for 40 and 70 are disabled and
                    // cleared.
                    foreach (CheckBox ctrl in getEchoFilterEdges_MeasureChkbox(true))
                    {
                        EdgeInfo eI = ctrl.Tag as EdgeInfo;
                        if (eI != null)
                        {
                            if (eI.EdgeBegin < edgeInfo.EdgeBegin)
                            {
                                ctrl.Enabled = true;
                                ctrl.Checked = true;
                            }
                            else
                            {
                                ctrl.Enabled = false;
                                ctrl.Checked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate ckbMeasure_CheckedChanged 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        private void ckbMask_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Hides every edge row from listpos + 2 down by removing its controls and giving it height
        /// 0. RowCount is left unchanged, so AddEchoFilterEdges can reuse these rows later. It
        /// returns at once when no such row exists.
        /// </summary>
        private void DeleteEchoFilterEdges(int listpos)
        {
            try
            {
                int count = _tlpEchoFilter.RowCount;
                if (count <= listpos + 2)
                    return;

                for (int i = listpos + 2; i < _tlpEchoFilter.RowCount; i++)
                {
                    Control ctrl = _tlpEchoFilter.GetControlFromPosition(0, i);
                    // Only rows whose first cell holds a checkbox count as edge rows.
                    if (!(ctrl is CheckBox))
                        continue;

                    _tlpEchoFilter.RowStyles[i].SizeType = SizeType.Absolute;
                    _tlpEchoFilter.RowStyles[i].Height = 0;
                    if (ctrl.Parent != null)
                    {
                        ctrl.Parent.Controls.Remove(ctrl);
                    }
                    for (int j = 1; j < _tlpEchoFilter.RowCount; j++)
                    {
                        ctrl = _tlpEchoFilter.GetControlFromPosition(j, i);
                        if (ctrl != null && ctrl.Parent != null)
                        {
                            ctrl.Parent.Controls.Remove(ctrl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate DeleteEchoFilterEdges 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        /// <summary>
        /// Turning advanced mode off as a non-expert hides the measurement and treatment group
        /// boxes. The auto-filter buttons are hidden only when the treatment type is "S".
        /// </summary>
        private void _ckbAdvancedMode_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                tableLayoutPanel1.SuspendLayout();

                _advancedMode = _ckbAdvancedMode.Checked;
                if (!_isExpert)
                {
                    if (!_advancedMode)
                    {
                        _gbParametresMesure.Visible = false;
                        _gbParametresTraitement.Visible = false;
                        _btnAutoFilter.Visible = "S".Equals(_cbTreatmentType.SelectedValue) ? false : true;
                        _btnAutoFilterReset.Visible = "S".Equals(_cbTreatmentType.SelectedValue) ? false : true;
                    }
                }
                else
                {
                    // For an expert, checking the box resets the point count to 600, resamples,
                    // recomputes the maximum height from 600 points and the selected resolution,
                    // and saves the parameters.
                    if (_isExpert && _advancedMode && _ckbAdvancedMode.Checked)
                    {
                        _txtNombrePoints.Value = 600;
                        resample();
                        _controller.calculateMaxHeight(600,
                            Convert.ToInt32(_cbResolution.SelectedItem));
                        _controller.saveParams(true);
                    }
                }

                // Visibility is recomputed in every case, after the fields above have been
                // updated.
                changeVisibility();
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate DeleteEchoFilterEdges 0 : {0} \n{1}", ex, ex.StackTrace);
            }

            tableLayoutPanel1.ResumeLayout();
        }

        /// <summary>
        /// Asks for the expert password. A result of zero or less from setExpert shows an error and
        /// leaves the box as it is; otherwise the box is cleared.
        /// </summary>
        private void _ckbAdvancedMode_Click(object sender, EventArgs e)
        {
            string password = ViewServices.getInstance().AskExpertPassword();
            if (ControllerServices.getInstance().getApplication().setExpert(password) <= 0)
            {
                MessageBox.Show(TranslationManager.Default.t("VMain_Expert_BadPassword"));
                return;
            }
            _ckbAdvancedMode.Checked = false;
        }

        /// <summary>
        /// DoRecOff is called only when the user answers Yes.
        /// </summary>
        private void NeedToRecOff(object o, EventArgs e)
        {
            if (MessageBox.Show(this, TranslationManager.Default.t("VCalibrate_NeedToRecOff_Text"),
                   TranslationManager.Default.t("VCalibrate_NeedToRecOff_Title"), MessageBoxButtons.YesNo,
                   MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                _controller.DoRecOff();
            }
        }

        /// <summary>
        /// Acts only when the control is attached to a visible parent and is neither loading nor
        /// suspended.
        /// </summary>
        private void _txtH2_Validated(object sender, EventArgs e)
        {
            try
            {
                if (this.Parent == null)
                    return;
                if (!IsLoading() && !IsSuspended() && this.Parent.Visible)
                {
                    // A non-positive resolution leaves the resolution, the point count and the
                    // sampling untouched. A non-positive point count leaves only the point count
                    // unchanged.
                    int resolution = _controller.calculateResolution((int)_txtH2.Value);
                    if (resolution > 0)
                    {
                        _cbResolution.SelectedItem = resolution;

                        int nbPoints = _controller.calculateNbPoints((int)_txtH2.Value, resolution);
                        if (nbPoints > 0)
                            _txtNombrePoints.Value = nbPoints;
                        resample();
                    }
                    // The auto-filter buttons are highlighted only when H2 still has focus.
                    if (_txtH2.Focused)
                    {
                        _btnAutoFilter.BackColor = Color.LightGreen;
                        _btnAutoFilter2.BackColor = Color.LightGreen;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate _txtH2_Validated 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        private void _cbEchoFilterType_Validated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A value of 0 hides the echo filter and a positive value shows it. A negative value
        /// leaves it unchanged, yet the echo is still refreshed. Any exception here, including one
        /// from the cast when SelectedValue is not a boxed int, is swallowed.
        /// </summary>
        private void _cbEchoFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                switch ((int)_cbEchoFilterType.SelectedValue)
                {
                    case 0:
                        _sensorEcho.setShowEchoFilter(false);
                        break;
                    default:
                        if ((int)_cbEchoFilterType.SelectedValue > 0)
                            _sensorEcho.setShowEchoFilter(true);
                        break;
                }
                _sensorEcho.refreshEcho();
            }
            catch
            {
            }
        }

        private void _txtH1_Validated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The label shows HZ minus H1, and H2 is raised to at least HZ. For example, with HZ at
        /// 12, H1 at 2 and H2 at 10, the label reads 10 and H2 becomes 12.
        /// </summary>
        private void _txtHZ_Validated(object sender, EventArgs e)
        {
            try
            {
                _lblHValue.Text = (_txtHZ.Value - getH1Value()).ToString();
                if (_txtHZ.Value > _txtH2.Value)
                    _txtH2.Value = _txtHZ.Value;
                _btnAutoFilter.BackColor = Color.LightGreen;
                _btnAutoFilter2.BackColor = Color.LightGreen;
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate _txtHZ_Validated 0 : {0} \n{1}", ex, ex.StackTrace);
            }
        }

        private void _cbTreatmentType_SelectedIndexChanged(object sender, EventArgs e)
        {
            changeVisibility();
        }

        /// <summary>
        /// The parameter key is the button name after its first seven characters, so a name must be
        /// longer than seven characters to do anything.
        /// </summary>
        private void _btnDef_Click(object sender, EventArgs e)
        {
            Control ctl = sender as Control;
            if (ctl == null)
                return;
            string name = ctl.Name;
            if (name == null || name.Length <= 7)
                return;
            name = name.Substring(7);
            // For a radar with immersion detection, an immersion-managed parameter gets its
            // immersion value instead of its default. Only the two zone parameters raise the
            // change events.
            if (_isRadar && _chkImmersionDetection.Checked && isImmersionManagedParam(name))
            {
                resetImmersionParamToDefault(name);
                changeVisibility();
                if ("ZoneExclusion".Equals(name)
                    || "ZoneMorteMaxi".Equals(name))
                {
                    ValuesChanged(this, EventArgs.Empty);
                    CalculateValuesChanged(this, EventArgs.Empty);
                }
                return;
            }
            object defaultValue;
            // A key that has no default does nothing. Otherwise the single default is applied
            // through setParams as a one-entry dictionary.
            if (_controller.getParamsDefaults().TryGetValue(name, out defaultValue))
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values[name] = defaultValue;
                setParams(values);
            }
        }

        /// <summary>
        /// _advancedChecking makes any re-entry from the checkbox changes below return at once, and
        /// the finally block clears it on every path, including the early return.
        /// </summary>
        private void _chkRealPower_CheckedChanged(object sender, EventArgs e)
        {
            if (_advancedChecking) return;
            try
            {
                // Radar devices never show the real power and pulse controls.
                if (_isRadar)
                {
                    _sldRealPower.Visible = false;
                    _lblRealPower.Visible = false;
                    _lblRealPowerValue.Visible = false;
                    _sldRealPulseNumber.Visible = false;
                    _lblRealPulseNumber.Visible = false;
                    _lblPulsesNumberValue.Visible = false;
                    return;
                }
                _advancedChecking = true;
                // When not loading, with advanced power off and the current volt/pulse pair not
                // valid in this power version, the user is asked first. Answering No puts the box
                // back on and ends the handler.
                if (_isLoading <= 0 &&
                    !_chkAdvancedPower.Checked &&
                    !isCurrentValuesInVersion())
                {
                    if (MessageBox.Show(this, TranslationManager.Default.t("VCalibrate_AdvancedPower_Question"),
                        TranslationManager.Default.t("VCalibrate_AdvancedPower_Title"), MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        _chkAdvancedPower.Checked = true;
                        return;
                    }
                    // Re-derives the volt/pulse pair and the real sliders from the simple power
                    // slider.
                    trackBarPower_ValueChanged(_sldPower, EventArgs.Empty);

                }
                if (_chkAdvancedPower.Checked)
                {
                    initializeAdvancedPower();
                    // initializeAdvancedPower may call initialize, which clears this box, so it is
                    // set again here.
                    _chkAdvancedPower.Checked = true;
                }
                // The simple power slider is locked while advanced power is on, and the real power
                // and pulse controls are shown only then.
                _sldPower.Enabled = !_chkAdvancedPower.Checked;
                _sldRealPower.Visible = _chkAdvancedPower.Checked;
                _lblRealPower.Visible = _chkAdvancedPower.Checked;
                _lblRealPowerValue.Visible = _chkAdvancedPower.Checked;
                _sldRealPulseNumber.Visible = _chkAdvancedPower.Checked;
                _lblRealPulseNumber.Visible = _chkAdvancedPower.Checked;
                _lblPulsesNumberValue.Visible = _chkAdvancedPower.Checked;
            }
            finally
            {
                _advancedChecking = false;
            }
        }

        /// <summary>
        /// Moves to the next power version when the clamped current version is below the highest
        /// one. For example, version 1 with a highest version of 3 calls initialize(2). It clears
        /// _firstSetValues after initialize has set it.
        /// </summary>
        private void initializeAdvancedPower()
        {
            int oldVersion = getPowerVersion();
            int maxVersion = _controller.getSimplePowerVersions();
            if (oldVersion < maxVersion)
            {
                initialize(_currentPowerVersion + 1);
                _firstSetValues = false;
            }
        }

        /// <summary>
        /// True when the controller maps the current volt/pulse pair to a non-negative power for
        /// the clamped version.
        /// </summary>
        private bool isCurrentValuesInVersion()
        {
            return _controller.getPowerFromVoltPulse(_realVolt, _realPulse, getPowerVersion(), true) >= 0;
        }

        /// <summary>
        /// Converts the slider index to a volt value, updates the labels and the tooltip, and then
        /// moves the simple power slider to the power the controller gives for the new volt/pulse
        /// pair.
        /// </summary>
        private void _sldRealPower_ValueChanged(object sender, EventArgs e)
        {
            // While _isUpdatingPower is positive, every power handler returns at once, so the
            // slider writes made inside these handlers do not cascade back through them.
            if (_isUpdatingPower > 0) return;
            try
            {
                _isUpdatingPower++;
                _realVolt = getVolt(_sldRealPower.Value);
                _lblRealPowerValue.Text = _realVolt.ToString() + "V";
                _lblPowerPulses.Text = _realVolt.ToString() + "V / " + _realPulse.ToString();
                toolTip1.SetToolTip(_sldRealPower, _realVolt.ToString() + "V");
                _sldPower.Value = _controller.getPowerFromVoltPulse(_realVolt, _realPulse, getPowerVersion(), false);
                resample();
            }
            finally
            {
                _isUpdatingPower--;
            }
        }

        /// <summary>
        /// Same as the real power handler, but for the pulse count.
        /// </summary>
        private void _sldRealPulseNumber_ValueChanged(object sender, EventArgs e)
        {
            if (_isUpdatingPower > 0) return;
            try
            {
                _isUpdatingPower++;
                _realPulse = getPulseNumber(_sldRealPulseNumber.Value);
                _lblPulsesNumberValue.Text = _realPulse.ToString();
                _lblPowerPulses.Text = _realVolt.ToString() + "V / " + _realPulse.ToString();
                toolTip1.SetToolTip(_sldRealPulseNumber, _lblPulsesNumberValue.Text);
                _sldPower.Value = _controller.getPowerFromVoltPulse(_realVolt, _realPulse, getPowerVersion(), false);
                resample();
            }
            finally
            {
                _isUpdatingPower--;
            }
        }

        /// <summary>
        /// Derives pulses and volts from the simple power value, resamples, and then positions the
        /// real sliders on the matching table indexes.
        /// </summary>
        private void trackBarPower_ValueChanged(object sender, EventArgs e)
        {
            if (_isUpdatingPower > 0) return;
            try
            {
                _isUpdatingPower++;
                // Each step has its own empty catch, so a failure in one step does not stop the
                // later ones.
                try
                {
                    _realPulse = _controller.getPulsesFromPower(_sldPower.Value, getPowerVersion());
                    _realVolt = _controller.getPuissanceFromPower(_sldPower.Value, getPowerVersion());
                    _lblPowerPulses.Text = _realVolt.ToString() + "V / " + _realPulse.ToString();
                    toolTip1.SetToolTip(_sldPower, _lblPowerPulses.Text);
                }
                catch
                {
                }
                try
                {
                    resample();
                }
                catch
                {
                }
                try
                {
                    _sldRealPower.Value = getVoltValueIndex(_realVolt);
                    _lblRealPowerValue.Text = _realVolt.ToString() + "V";
                }
                catch
                {
                }
                try
                {
                    _sldRealPulseNumber.Value = getPulseValueIndex(_realPulse);
                    _lblPulsesNumberValue.Text = _realPulse.ToString() ?? "";
                }
                catch
                {
                }

            }
            finally
            {
                _isUpdatingPower--;
            }
        }

        /// <summary>
        /// Returns the index of the last table entry that is not above value, assuming an ascending
        /// table. For example, with {1,2,4,8}, 5 gives 2, 0 gives 0 and 10 gives 3.
        /// </summary>
        private int getPulseValueIndex(int value)
        {
            
            for (int i = 0; i < _pulseValues[getPowerVersion() - 1].Length; i++)
            {
                int puls = _pulseValues[getPowerVersion() - 1][i];
                if (value < puls)
                {
                    if (i == 0)
                        return 0;
                    return i - 1;
                }
            }
            return _pulseValues[getPowerVersion() - 1].Length - 1;
        }
        /// <summary>
        /// Clamps the index to the table bounds, so -1 gives the first pulse count and an index
        /// past the end gives the last one.
        /// </summary>
        private int getPulseNumber(int index)
        {
            if (index < 0)
                return _pulseValues[getPowerVersion() - 1][0];
            if (index >= _pulseValues[getPowerVersion() - 1].Length)
                return _pulseValues[getPowerVersion() - 1][_pulseValues[getPowerVersion() - 1].Length - 1];
            return _pulseValues[getPowerVersion() - 1][index];
        }

        /// <summary>
        /// Does for volts what getPulseValueIndex does for pulses. Values below the first entry map
        /// to 0, and values at or above the last entry map to the last index.
        /// </summary>
        private int getVoltValueIndex(int value)
        {
            for (int i = 0; i < _voltValues[getPowerVersion() - 1].Length; i++)
            {
                int volt = _voltValues[getPowerVersion() - 1][i];
                if (value < volt)
                {
                    if (i == 0)
                        return 0;
                    return i - 1;
                }
            }
            return _voltValues[getPowerVersion() - 1].Length - 1;
        }

        /// <summary>
        /// Clamps the index to the volt table, like getPulseNumber.
        /// </summary>
        private int getVolt(int index)
        {
            if (index < 0)
                return _voltValues[getPowerVersion() - 1][0];
            if (index >= _voltValues[getPowerVersion() - 1].Length)
                return _voltValues[getPowerVersion() - 1][_voltValues[getPowerVersion() - 1].Length - 1];
            return _voltValues[getPowerVersion() - 1][index];
        }

        /// <summary>
        /// Power version clamped to the range 1 through the highest version; tables are indexed
        /// with getPowerVersion() - 1.
        /// </summary>
        protected int getPowerVersion()
        {
            if (_currentPowerVersion < 1) return 1;
            if (_currentPowerVersion > _controller.getSimplePowerVersions()) return _controller.getSimplePowerVersions();
            return _currentPowerVersion;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Calls from other threads are marshalled to the control's thread through Invoke, and the
        /// method then returns.
        /// </summary>
        public void initialize(int version)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<int>(initialize), version);
                return;
            }

            // The raised _isLoading makes load-time checks, such as the question in
            // _chkRealPower_CheckedChanged, skip their prompts.
            _isLoading += 1;
            try
            {
                // A negative version only sets _firstSetValues. Otherwise the version is capped at
                // the highest one, and the volt, pulse and power tables are reloaded from the
                // controller.
                if (version >= 0)
                {
                    if (version > _controller.getSimplePowerVersions())
                        version = _controller.getSimplePowerVersions();
                    _currentPowerVersion = version;
                    _voltValues = _controller.getPossibleVolts();
                    _pulseValues = _controller.getPossiblePulseNumbers();
                    _powerValues = _controller.getPossiblePowers();

                    // The simple power slider's maximum is the power value for this version, while
                    // the real sliders' maxima are the last valid indexes of their tables.
                    if (_sldPower.Value > _powerValues[version - 1])
                        _sldPower.Maximum = _powerValues[version - 1];
                    _sldPower.Maximum = _powerValues[version - 1];

                    if (_sldRealPower.Value > _voltValues[version - 1].Length - 1)
                        _sldRealPower.Maximum = _voltValues[version - 1].Length - 1;
                    _sldRealPower.Maximum = _voltValues[version - 1].Length - 1;

                    if (_sldRealPulseNumber.Value > _pulseValues[version - 1].Length - 1)
                        _sldRealPulseNumber.Maximum = _pulseValues[version - 1].Length - 1;
                    _sldRealPulseNumber.Maximum = _pulseValues[version - 1].Length - 1;

                    // Clears any leftover update nesting and turns advanced power off.
                    _isUpdatingPower = 0;
                    _chkAdvancedPower.Checked = false;
                }
                _firstSetValues = true;
            }
            finally
            {
                _isLoading -= 1;
            }
        }

        #endregion Public Methods
    }
}
