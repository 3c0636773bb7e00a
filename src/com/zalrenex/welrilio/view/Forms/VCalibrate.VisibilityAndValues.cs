/*
 * Holds the calibration control's visibility rules and the plumbing that moves values into and
 * between its fields. changeVisibility works out which controls are shown and which are editable
 * from the expert flag and level, the advanced-mode box, the radar and solid flags, and whether
 * the controller allows changes. OnVisibleChanged calls it each time the control is shown. When
 * the control goes from hidden to shown, OnVisibleChanged also resets the guard counters, starts a
 * background echo fetch, rebuilds the check boxes from the modified parameters and refilters the
 * echo edges. The set*Values methods can be called from other threads: they marshal onto the UI
 * thread and bind the combo lists while _isLoading is raised. The _txtH handlers keep H, H1 and H2
 * linked, using the _suspended and _isLoading counters (tested through IsSuspended and IsLoading)
 * to stop programmatic changes from re-entering the handlers.
 */
using com.zalrenex.binary;
using EdgeInfo = com.zalrenex.welrilio.model.EdgeInfo;
using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VCalibrate:UserControl,IVCalibrate,IExpertChangeListener
	{
		/// <summary>
		/// Rebuilds the echo filter edge rows from the sensor echo's edge list. Each edge must pass
		/// three tests in turn, and each edge that passes is added. The number kept is then passed
		/// to DeleteEchoFilterEdges. When there is no echo or no edges, 0 is passed instead.
		/// </summary>
		private void SetEchoFilterEdges()
		{
            int maxDistance, p6, p7;
            // The flag is cleared in the finally block, so it is reset on the early return and
            // when an exception is thrown.
            this._isSettingFilterEdges = true;

            // Layout is suspended while rows are added, and ResumeLayout in the finally block
            // always balances this call.
            this.tableLayoutPanel1.SuspendLayout();
			try
			{
                com.zalrenex.welrilio.model.EchoInfo theDDS = this._sensorEcho.getEchoInfo();
				
                if (theDDS == null || theDDS.getEdges().Count == 0)
                {
					this.DeleteEchoFilterEdges(0);
					return;
				}
				
                // The three numeric boxes are truncated to int: the exclusion distance, the filter
                // ordinate p6 and the filter coefficient p7.
                maxDistance = (int)this._txtZoneExclusion.Value;
                p6 = (int)this._txtOrdonneeFiltre.Value;
                p7 = (int)this._txtCoefFiltre.Value;

                int count = 0;
				for (int i = 0; i < theDDS.getEdges().Count; i++)
				{
                    EdgeInfo edge = theDDS.getEdges()[i];
                    // distance supérieure à la hauteur du capteur & case à cocher "couper les échos en excès" cochée => hors champ
                    if (!this._isExpert && Settings.Instance.CutEchoOnMax && edge.EdgeDistance > theDDS.getParams().getHauteurCapteur())
                    {
                        continue;
                    }
                    // Edges nearer than the exclusion distance are dropped, and an edge at exactly
                    // that distance is kept: with maxDistance 50, an edge at 49 is skipped and one
                    // at 50 stays. The height cut above applies only outside expert mode.
                    if (edge.EdgeDistance < maxDistance)
                    {
                        continue;
                    }
                    // A p6 of zero turns this test off. Otherwise an edge is dropped only when
                    // diffFromP6P7 gives a negative result for its index, so a result of exactly
                    // 0.0 keeps the edge.
                    if (p6 != 0 && theDDS.diffFromP6P7(p6, p7, edge.EdgeIndice) < 0.0)
                    {
                        continue;
                    }
                    // AddEchoFilterEdges gets the edge's index in the full list, not its position
                    // among the kept edges. For example, if edge 0 is filtered out, edge 1 is
                    // added with i = 1 while count is still 0.
                    this.AddEchoFilterEdges(i, edge);
					count++;
				}
                this.DeleteEchoFilterEdges(count);
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, and the finally block still clears the
				// flag and resumes layout.
				Trace.TraceError("VCalibrate SetEchoFilterEdges 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			finally
			{
				this._isSettingFilterEdges = false;
				this.tableLayoutPanel1.ResumeLayout();
			}
		}
		
		/// <summary>
		/// Returns the current echo converted by calculateValue, plus the offset box. With no
		/// controller, no echo, an echo in error, or an exception in that path, it returns the
		/// offset alone. For example, if calculateValue gives 120 and the offset is 5, the result
		/// is 125; if the echo is in error, the result is 5. It returns 0 only when reading the
		/// offset itself throws.
		/// </summary>
		public int getH1Value()
		{
			try
			{
				try
				{
	                int calculatedValue;
	                if (this._controller != null)
	                {
	                    var echoInfo = this._controller.getCurrentEcho();
	                    if (echoInfo != null && !(echoInfo.isInError()))
	                    {
	                        calculatedValue = this._controller.calculateValue(this._controller.getCurrentEcho().getValue());
	                        return calculatedValue + (int)this._txtOffset.Value;
	                    }
	                }
	            }
				catch (Exception ex)
				{
					Trace.TraceError("VCalibrate getH1Value 0 : {0} \n{1}", new object[]
					{
						ex, ex.StackTrace
					});
				}
				// Reached when no valid echo was available, or after the inner exception has been
				// logged.
				return (int)this._txtOffset.Value;
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate getH1Value 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
				// This outer catch only runs when reading _txtOffset fails on the fallback path.
				return 0;
			}
		}
		
		/// <summary>
		/// Refreshes the "measure with offset" label from getH1Value. It does nothing while the
		/// control is loading or suspended.
		/// </summary>
		private void _txtH1_ValueChanged(object sender, EventArgs e)
		{
			if (this.IsLoading())
			{
				return;
			}
			
            if (this.IsSuspended())
            {
                return;
            }
			
            // Raising _suspended makes any handler fired by this label update skip its work
            // through IsSuspended. The finally block always undoes the increment.
            this._suspended++;
            try
            {
                this._lblMeasuredOffset.Text = string.Format(TranslationManager.Default.t("VCalibrate_MeasureWithOffset_Text"), this.getH1Value());
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate _txtH1_ValueChanged 0 : {0} \n{1}", new object[]
                {
                    ex, ex.StackTrace
                });
            }
            finally
            {
                this._suspended--;
            }
		}
		
		/// <summary>
		/// Works in two stages. In zero-selection mode (zero can be defined and the box is
		/// checked), it only copies H into _lblHValue and returns. Otherwise it sets H2 = H + H1;
		/// for example, H 300 with H1 125 gives H2 425. It then derives the resolution and point
		/// count from H2.
		/// </summary>
		private void _txtH_ValueChanged(object sender, EventArgs e)
		{
			if (!this.IsSuspended() && !this.IsLoading())
			{
				try
				{
					// This return skips both the H2 update and the resolution step below.
					if (_canDefineZero && (_chkSelectZero.Checked))
		            {
		                this._lblHValue.Text = this._txtH.Value.ToString();
		                return;
		            }
				}
				catch (Exception ex)
				{
					Trace.TraceError("VCalibrate _txtH_ValueChanged 0 : {0} \n{1}", new object[]
					{
						ex, ex.StackTrace
					});
				}
				
	            // The suspension covers the _txtH2 assignment, so handlers that check IsSuspended
	            // ignore the change this assignment causes.
	            this._suspended++;
	            try
	            {
	                this._txtH2.Value = this._txtH.Value + this.getH1Value();
	            }
	            catch (Exception ex)
	            {
	                Trace.TraceError("VCalibrate _txtH_ValueChanged 1 : {0} \n{1}", new object[]
	                {
	                    ex, ex.StackTrace
	                });
	            }
	            finally
	            {
	                this._suspended--;
	            }
			}
			   
			try
			{
                // This stage repeats the suspended and loading guards and also needs a visible
                // parent. It runs even when the first stage was skipped.
                if (this.Parent != null && this.Parent.Visible && !this.IsSuspended() && !this.IsLoading())
                {
                    int width = this._controller.calculateResolution((int)this._txtH2.Value);
                    // A non-positive resolution leaves the combo, the point count and the sampling
                    // untouched. A non-positive point count leaves only the point count unchanged,
                    // and resample still runs.
                    if (width > 0)
                    {
                        // The resolution combo is bound to an int array in setResolutionValues, so
                        // a boxed int matches its items.
                        this._cbResolution.SelectedItem = width;
                        int nbPoints = this._controller.calculateNbPoints((int)this._txtH2.Value, width);
                        if (nbPoints > 0)
                        {
                            this._txtNombrePoints.Value = nbPoints;
                        }
                        this.resample();
                    }
                }
            }
            catch (Exception ex)
			{
				Trace.TraceError("VCalibrate _txtH_ValueChanged 2 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
		}
		
		/// <summary>
		/// Returns the water height box truncated to int.
		/// </summary>
		public int getHauteurEau()
		{
			return (int)this._txtH.Value;
		}
		
		/// <summary>
		/// Stores the expert flag and reads the expert level from the application, then recomputes
		/// visibility. changeVisibility returns at once while the control is hidden.
		/// </summary>
		public void expertChanged(bool value)
		{
			this._isExpert = value;
			this._expertLevel = ControllerServices.getInstance().getApplication().getExpertMode();
			this.changeVisibility();
		}
		
		/// <summary>
		/// Every time the control is shown, visibility is recomputed. The full reset below runs
		/// only on a hidden-to-shown transition, which _oldVisible tracks.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			try
			{
				base.OnVisibleChanged(e);

				if (this.Visible)
					this.changeVisibility();

				if (this.Visible && !this._oldVisible)
				{
					// Both counters are forced to zero so that a count left raised earlier cannot
					// keep the handlers disabled after the control is shown again.
					if (this._suspended > 0)
						this._suspended = 0;
					if (this._isLoading > 0)
						this._isLoading = 0;
					
					// The previous echo is cleared, then _controller.getEcho runs on a background
					// thread, which does not keep the process alive on exit. Results from that
					// thread reach the setters below, which is why they check InvokeRequired.
					this._sensorEcho.clearEcho();
					new System.Threading.Thread(new System.Threading.ThreadStart(this._controller.getEcho))
					{
						Name = "VCalibrate GetEcho",
						IsBackground = true
					}.Start();
					
                    // The default button and its label appear only outside expert mode and during
                    // a normal calibration.
                    var visible = !this._isExpert && this.isNormalCalibration();
                    this._lblExpertParamsForSimpleMode.Visible = this._btnDefault.Visible = visible;

                    // Until an echo arrives, the raw label shows calculateValue(0) and the offset
                    // label shows 0.
                    this._lblMeasured.Text = string.Format(TranslationManager.Default.t("VCalibrate_RawMeasure_Text"), this._controller.calculateValue(0));
					this._lblMeasuredOffset.Text = string.Format(TranslationManager.Default.t("VCalibrate_MeasureWithOffset_Text"), 0);
					this._lblPowerAutoValues.Text = "";
                    // _lblHValue shows Z minus H1, and setHValue gets H2 minus H1, the inverse of
                    // H2 = H + H1. For example, H2 425 with H1 125 gives 300.
                    this._lblHValue.Text = (this._txtHZ.Value - this.getH1Value()).ToString();
                    this.setHValue(this._txtH2.Value - this.getH1Value());

					// Valeur des dÃ©faut pour l'interface simplifiÃ©
					if (this._isExpert)
						this._ckbAdvancedMode.Checked = false;
					else
					{
                        // In simple mode the dead-zone and noise boxes are always cleared, while
                        // the exclusion and filter boxes are cleared only when advanced mode is
                        // off.
                        if (!this._advancedMode)
						    this._chkZoneExclusion.Checked = false;
						this._chkZoneMorte.Checked     = false;
                        if (!this._advancedMode)
                            this._chkFiltre.Checked    = false;
						this._chkSeuilBruit.Checked    = false;
					}
                    
					// Immersion is switched on, and the filter and exclusion boxes end up checked
					// in every mode.
					this._sensorEcho.setDoImmersion(true);
                    this._chkFiltre.Checked = true;
                    this._chkZoneExclusion.Checked = true;

                    // Each known parameter name in the modified list re-checks its box. Both
                    // filter names map to the same box, and unknown names are ignored.
                    var 
                        options = this.getModifiedParams();
					for (int i = 0; i < options.Count; i++)
					{
						switch (options[i])
						{
							case "ZoneExclusion":
								this._chkZoneExclusion.Checked = true;
								break;
							case "ZoneMorteMaxi":
								this._chkZoneMorte.Checked = true;
								break;
							case "OrdonneeFiltre":
                            case "CoefFiltre":
								this._chkFiltre.Checked = true;
								break;
							case "SeuilBruit":
								this._chkSeuilBruit.Checked = true;
								break;
						}
					}
					
					// The edges are refiltered after the boxes above have been set.
					this.SetEchoFilterEdges();

                    // A hidden or collapsed echo view is restored. AutoSize is turned off while
                    // the height is set to the saved setting, bounded between 200 and 2000. A
                    // width of 0 in these sizes adds no width limit. AutoSize is turned back on
                    // afterwards.
                    if (!this._sensorEcho.Visible || this._sensorEcho.Height == 0)
					{
						this._sensorEcho.Visible    = true;
						this._sensorEcho.AutoSize   = false;
						this._sensorEcho.MinimumSize = new Size(0, 200);
						this._sensorEcho.MaximumSize = new Size(0, 2000);
                        this._sensorEcho.Height      = Settings.Instance.Size_CalibrationEchoHeight;
						this._echoSplitter.Visible  = true;
						this._sensorEcho.AutoSize   = true;
					}
					this._sensorEcho.reinitialize();

					this.ShowInfos();
					ViewServices.getInstance().GetHelp().showAutoHelp(this.Tag as string);
				}
				
				// _oldVisible is updated on each call, so the next hide-then-show triggers the
				// reset again.
				this._oldVisible = this.Visible;
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate OnVisibleChanged 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
		}
		
		/// <summary>
		/// Auto power needs all three conditions: an expert level above 1, the box checked, and the
		/// controller reporting that it can do auto power.
		/// </summary>
		public bool isAutoPower()
		{
            return this._expertLevel > 1 && this._chkAutoPower.Checked &&
                   this._controller.canDoAutoPower();
		}
		
		/// <summary>
		/// Recomputes the visibility, the read-only state and the enabled state of the controls,
		/// then refilters the echo edges. It marshals itself onto the UI thread, and it raises
		/// _isLoading so that handlers fired by these programmatic changes skip their work.
		/// </summary>
		public void changeVisibility()
		{
			try
			{
				// The method is skipped only when both Visible and IsVisible are false.
				if (!this.Visible && !this.IsVisible())
				{
					return;
				}
				if (base.InvokeRequired)
				{
					base.Invoke(new Act(this.changeVisibility));
					return;
				}
				
				bool
                    canModifyParameters = this._controller.getCanModify();
				
                bool
                    autoPowerPossible = this._controller.canDoAutoPower() && !this._isRadar;
				
				// The inner catch swallows exceptions, so the decrement and ResumeLayout further
				// down still run after a failure.
				this._isLoading++;
				this.tableLayoutPanel1.SuspendLayout();
				try
				{
                    // Solid mode always uses one image. Otherwise the image depends on the
                    // zero-selection box.
                    this._pctBig.Image = this._isForSolid ? Resources.ewc :
                                        this._chkSelectZero.Checked ? Resources.eqx : Resources.eqw;

                    // The box is unchecked before the visibility lines below, so those lines read
                    // the corrected state.
                    if (!_canDefineZero && this._chkSelectZero.Checked)
                        this._chkSelectZero.Checked = false;
                    this._chkSelectZero.Visible = this._canDefineZero;

                    this._lblZ.Text = "Z";

                    // The chained assignments show the Z panel, the H2 label, the Z labels and the
                    // H value label only in zero-selection mode. The next line shows _txtH and
                    // _lblZ2 in exactly the opposite case.
                    bool isVisible = this._flpZ.Visible = this._lblH2.Visible = this._chkSelectZero.Checked && this._canDefineZero;
                    this._lblZDesc.Visible = this._lblZ.Visible = isVisible;
                    this._lblHValue.Visible = this._lblZ.Visible = isVisible = this._chkSelectZero.Checked && this._canDefineZero;
                    this._txtH.Visible = this._lblZ2.Visible = isVisible = (!this._chkSelectZero.Checked || !this._canDefineZero);

                    this._sensorEcho.expertChanged(this._isExpert);
                    var isLoadedFromDisk = this._controller.isLoadedFromDisk();
                    this._btnMeasure.Enabled = true;
                    this._lblLoadedSensor.Visible = isLoadedFromDisk;
					this._lblCantModify.Visible = !this._controller.getCanModify();
					this._btnExpert.Visible = !this._isExpert;
					// The stop button appears only for a live sensor (not one loaded from disk)
					// whose parameters cannot be modified.
					this._btnStopMeasures.Visible = !isLoadedFromDisk && !this._controller.getCanModify();

					this.ShowInfos();

                    if (this._isExpert)
						this._ckbAdvancedMode.Visible = false;
					else
					{
						this._ckbAdvancedMode.Text    = TranslationManager.Default.t("VCalibrate_Advanced_Text");
						this._ckbAdvancedMode.Visible = true;
					}
					// simpleMode is true whenever the control is in expert mode, even if the
					// hidden advanced box is still checked, and also whenever advanced mode is
					// off.
					this._advancedMode = this._ckbAdvancedMode.Checked;

                    var simpleMode = !this._advancedMode || this._isExpert;

					// String Equals against SelectedValue: a null selection does not equal "S", so
					// the button is still shown.
					this._btnAutoFilter.Visible   = !this._advancedMode && !this._isExpert && !"S".Equals(this._cbTreatmentType.SelectedValue);
					this._btnAutoFilterReset.Visible = !this._advancedMode && !this._isExpert && !"S".Equals(this._cbTreatmentType.SelectedValue);
                    // This whole expression is true exactly when the control is in expert mode and
                    // the sensor was loaded from disk.
                    this._btnImportEchoes.Visible = this._isExpert && isLoadedFromDisk || (this._isExpert && this._expertLevel > 1 && isLoadedFromDisk);
                    this._lblResolution.Visible = this._cbResolution.Visible = simpleMode;
                    this._cbResolution.ReadOnly = !canModifyParameters;
                    this._lblNombrePoints.Visible = this._txtNombrePoints.Visible = simpleMode;
                    this._txtNombrePoints.ReadOnly = !canModifyParameters;
                    this._lblTypeTreatment.Visible = this._cbTreatmentType.Visible = this._isForSolid && this._isExpert && this._expertLevel > 1;
                    this._cbTreatmentType.ReadOnly = !canModifyParameters;

                    // The auto power controls need controller support, a non-radar sensor and an
                    // expert level above 1.
                    this._lblAutoPower.Visible = this._chkAutoPower.Visible = autoPowerPossible && this._expertLevel > 1;
                    this._lblPowerAutoValues.Visible = this._btnAutoPower_Apply.Visible = autoPowerPossible && this._expertLevel > 1;
                    // Apply is enabled only when the current echo has a non-empty frame.
                    this._btnAutoPower_Apply.Enabled = (this._sensorEcho.getEchoInfo() != null && this._sensorEcho.getEchoInfo().getFrame() != null && this._sensorEcho.getEchoInfo().getFrame().Length > 0);
                    this._lblPower.Visible = this._sldPower.Visible = this.flowLayoutPanel1.Visible = this._lblPowerPulses.Visible = !this._isRadar;
                    this._lblRadarGain.Visible = this._sldRadarGain.Visible = this._lblRadarGainValue.Visible = this._isRadar;
                    this._lblRadarGainValue.Text = this._sldRadarGain.Value.ToString() + "%";
                    this._sldPower.Enabled = canModifyParameters && !this._chkAdvancedPower.Checked;

                    // The filter and exclusion check boxes are always hidden here while their
                    // value boxes are shown. Their checked state is set in OnVisibleChanged.
                    this._chkFiltre.Visible = false;
					this._chkFiltre.Enabled = canModifyParameters;
					this._txtOrdonneeFiltre.ReadOnly = !canModifyParameters;
					this._txtCoefFiltre.ReadOnly = !canModifyParameters;
					this._chkZoneExclusion.Visible = false;
					this._lblOrdonneeFiltre.Visible = this._txtOrdonneeFiltre.Visible = true;
					this._lblCoefFiltre.Visible = this._txtCoefFiltre.Visible = true;

					this._chkAdvancedPower.Visible = !this._isRadar;
					this._sldRadarGain.Enabled = canModifyParameters;
					this._chkAdvancedPower.Enabled = canModifyParameters;
					this._sldRealPower.Enabled = canModifyParameters;
					this._sldRealPulseNumber.Enabled = canModifyParameters;
					this._lblNombreIntegrations.Visible = this._cbNombreIntegrations.Visible = true;
					this._cbNombreIntegrations.ReadOnly = !canModifyParameters;
					this._lblTypeIntegrations.Visible = this._cbTypeIntegrations.Visible = true;
					this._cbTypeIntegrations.Enabled = canModifyParameters;
					
					this._lblRemonteeZoneMorte.Visible = this._txtRemonteeZoneMorte.Visible = this._isExpert && this._expertLevel > 1;
					this._txtRemonteeZoneMorte.ReadOnly = !canModifyParameters;
					this._chkSeuilBruit.Visible = simpleMode;
					this._lblSeuilBruit.Visible = this._txtSeuilBruit.Visible = simpleMode;
					this._txtSeuilBruit.ReadOnly = !canModifyParameters;
					this._lblSeuilDetection.Visible = this._txtSeuilDetection.Visible = simpleMode;
					this._txtSeuilDetection.ReadOnly = !canModifyParameters;
					this._lblEchoFilterType.Visible = this._cbEchoFilterType.Visible = this._isExpert && this._expertLevel > 1;
					this._cbEchoFilterType.ReadOnly = !canModifyParameters;
					this._chkZoneMorte.Visible = simpleMode;

                    this._txtH.ReadOnly = !canModifyParameters;
                    this._txtH2.ReadOnly = !canModifyParameters;
                    this._txtOffset.ReadOnly = !canModifyParameters;
                    this._btnDefault.Enabled = canModifyParameters;
                    this._btnMesureDefaut.Enabled = canModifyParameters;
                    this._btnParametresDefaut.Enabled = canModifyParameters;
					
                    this._btnEchoFilterAdd.Enabled = canModifyParameters;
                    this._btnEchoFilterCreate.Enabled = canModifyParameters;
                    this._btnEchoFilterDelete.Enabled = canModifyParameters;
					this._txtZoneExclusion.ReadOnly = !canModifyParameters;
					
					this._pnlOffset.Visible = false;
					this._lblH1Desc.Visible = true;
					this._lblMeasured.Visible = false;
					this._gbParametresMesure.Visible = this._isExpert || this._advancedMode;
					this._gbParametresTraitement.Visible = this._isExpert || this._advancedMode;
					this._grpRadar.Visible = this._isRadar;

                    this.placeImmersionControls();

                    // Controls in the radar table are shown only for an expert level above 2. The
                    // four auto-scale and immersion controls are excluded and are handled just
                    // below.
                    foreach (Control v_control in _radarTableLayout.Controls)
                    {
                        if (v_control != _lblAutoScale && v_control != _chkScaleAuto && v_control != _lblImmersionDetection && v_control != _chkImmersionDetection)
                            v_control.Visible = _expertLevel > 2;
                    }

					// forAutoZM means a radar with immersion detection on. isRadarAuto narrows
					// this to simple, non-expert use, where the treatment group is forced visible
					// with only the dead-zone controls and the dead-zone box checked.
					bool
						forRadar = this._isRadar,
						forAutoZM = forRadar && this._chkImmersionDetection.Checked;

					bool
						isRadarAuto = forAutoZM && !this._advancedMode && !this._isExpert;

					this._lblAutoScale.Visible = forRadar;
					this._chkScaleAuto.Visible = forRadar;
					this._lblImmersionDetection.Visible = forRadar;
					this._chkImmersionDetection.Visible = forRadar;
					// Auto scale can be edited only when changes are allowed, and never on a radar
					// that has immersion detection on.
					this._chkScaleAuto.Enabled = canModifyParameters && (!forRadar || !this._chkImmersionDetection.Checked);

					if (isRadarAuto)
					{
						this._gbParametresTraitement.Visible = true;

                        this.showOnlyDeadZoneControls(true);

						this._lblZoneMorteMaxi.Visible = this._txtZoneMorteMaxi.Visible = true;
						this._txtZoneMorteMaxi.ReadOnly = !canModifyParameters;

						this._chkZoneMorte.Checked = true;
					}
					else
					{
                        // Otherwise updateFilterVisibility decides the filter controls, and the
                        // maximum dead zone is shown in simpleMode or with forAutoZM.
                        this.updateFilterVisibility();

                        this._lblZoneMorteMaxi.Visible = this._txtZoneMorteMaxi.Visible = simpleMode || forAutoZM;
                    }

					this._lblRadarOffset.Visible = this._txtRadarOffset.Visible = this._btnDefRadarOffset.Visible = this._isExpert || this._advancedMode;
                    this._lblEchoInfo.Visible = this._isExpert;

                    // Each entry in _defControls maps a parameter name to a pair of controls. The
                    // first control is shown only when the controller has a default for that name
                    // and the second control is visible. This loop must therefore run after every
                    // other visibility assignment.
                    Dictionary<string, object>
                        vDefaults = this._controller.getParamsDefaults();

                    foreach (KeyValuePair<string, KeyValuePair<Control, Control>> pair in this._defControls)
                    {
                        var visible = vDefaults.ContainsKey(pair.Key);
                        visible = visible && pair.Value.Value.Visible;

                        pair.Value.Key.Visible = visible;
                    }

                    // The echo edges are refiltered last, so the filter uses the values and states
                    // that were just updated.
                    this.SetEchoFilterEdges();
                }
				catch (Exception ex)
				{
					Trace.TraceError("VCalibrate changeVisibility 0 : {0} \n{1}", new object[]
					{
						ex, ex.StackTrace
					});
				}
				this._isLoading--;
				
				this.tableLayoutPanel1.ResumeLayout();
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate changeVisibility 1 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
		}
		
		/// <summary>
		/// Binds the echo filter type combo to translated entries built from values with the given
		/// prefix. DisplayMember and ValueMember are set before DataSource, and a BindingContext is
		/// created when the combo has none so that the binding can take place.
		/// </summary>
		public void setEchoFilterTypeValues(int[] values)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int[]>(this.setEchoFilterTypeValues), new object[]
				{
					values
				});
				return;
			}

            this._isLoading++;
            try
            {
                if (_cbEchoFilterType.BindingContext == null)
                    _cbEchoFilterType.BindingContext = new BindingContext();
                _cbEchoFilterType.DisplayMember = "Translation";
                _cbEchoFilterType.ValueMember = "Value";

                _cbEchoFilterType.DataSource = TranslatedValue<int>.getList(values, "VCalibrate_EchoFilterType_");
            }
            catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setEchoFilterTypeValues 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
		
		/// <summary>
		/// Binds the raw int array with no ValueMember, so each item is its own value.
		/// _txtH_ValueChanged relies on this when it selects a resolution by its int width.
		/// </summary>
		public void setResolutionValues(int[] values)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int[]>(this.setResolutionValues), new object[]
				{
					values
				});
				return;
			}
			
			this._isLoading++;
			try
			{
				if (_cbResolution.BindingContext == null)
				{
					_cbResolution.BindingContext = new BindingContext();
				}
				_cbResolution.ValueMember = null;
				_cbResolution.DataSource = values;
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setResolutionValues 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
		
		/// <summary>
		/// Sets the real-power slider range to 1 through values.Length (for example, 8 values gives
		/// 1 to 8) and binds the power combo to the array.
		/// </summary>
		public void setPuissanceValues(int[] values)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int[]>(this.setPuissanceValues), new object[]
				{
					values
				});
				return;
			}

			this._isLoading++;
			try
			{
				this._sldRealPower.Maximum = values.Length;
				this._sldRealPower.Minimum = 1;
                if (_cbPuissance.BindingContext == null)
				{
                    _cbPuissance.BindingContext = new BindingContext();
				}
                _cbPuissance.ValueMember = null;
                _cbPuissance.DataSource = values;
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setPuissanceValues 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
		
		/// <summary>
		/// A negative value is ignored. Otherwise the power slider's maximum becomes value - 1, and
		/// the current position is lowered first if it is higher: value 10 with the slider at 12
		/// gives 9. _isLoading is not raised here, so slider handlers run normally.
		/// </summary>
		public void setMaxPowerValue(int value)
		{
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<int>(this.setMaxPowerValue), new object[]
                {
                    value
                });
                return;
            }
            try
            {
                if (value < 0)
                    return;

                if (this._sldPower.Value > value - 1)
                {
                    this._sldPower.Value = value - 1;
                }
                this._sldPower.Maximum = value - 1;
            }
            catch (Exception ex)
            {
                Trace.TraceError("VCalibrate setMaxPowerValue 0 : {0} \n{1}", new object[]
                {
                    ex, ex.StackTrace
                });
            }
		}
		
		/// <summary>
		/// Null is ignored. The pulse-number slider's top becomes values.Length - 1, with the
		/// current position clamped first; for example, 5 values gives a maximum of 4. The combo is
		/// then bound to the raw array.
		/// </summary>
		public void setNombreImpulsionsValues(int[] values)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int[]>(this.setNombreImpulsionsValues), new object[]
				{
					values
				});
				return;
			}

            if (values == null)
				return;

			this._isLoading++;
			try
			{
				if (this._sldRealPulseNumber.Value > values.Length - 1)
				{
					this._sldRealPulseNumber.Value = values.Length - 1;
				}
				this._sldRealPulseNumber.Maximum = values.Length - 1;
                if (_cbNombreImpulsions.BindingContext == null)
				{
                    _cbNombreImpulsions.BindingContext = new BindingContext();
				}
                _cbNombreImpulsions.ValueMember = null;
                _cbNombreImpulsions.DataSource = values;
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setNombreImpulsionsValues 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
		
		/// <summary>
		/// Lowers the point count to the new limit before setting the maximum: a limit of 500 with
		/// 800 points gives 500 points.
		/// </summary>
		public void setMaxPointNumber(int value)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int>(this.setMaxPointNumber), new object[]
				{
					value
				});
				return;
			}

            this._isLoading++;
            try
            {
                if (this._txtNombrePoints.Value > value)
                {
                    this._txtNombrePoints.Value = value;
                }
                this._txtNombrePoints.Maximum = value;
            }
            catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setMaxPointNumber 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
		
		/// <summary>
		/// Null is ignored, and the integration count combo is bound to the raw int array with no
		/// ValueMember.
		/// </summary>
		public void setNombreIntegrationsValues(int[] values)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int[]>(this.setNombreIntegrationsValues), new object[]
				{
					values
				});
				return;
			}

            if (values == null)
				return;
			
			this._isLoading++;
			try
			{
				if (_cbNombreIntegrations.BindingContext == null)
				{
					_cbNombreIntegrations.BindingContext = new BindingContext();
				}
				_cbNombreIntegrations.ValueMember = null;
				_cbNombreIntegrations.DataSource = values;
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setNombreIntegrationsValues 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
		
		/// <summary>
		/// Null is ignored, and the integration type combo is bound to translated entries built
		/// from values with its prefix, in the same way as the echo filter types.
		/// </summary>
		public void setTypesIntegrationsValues(int[] values)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Act<int[]>(this.setTypesIntegrationsValues), new object[]
				{
					values
				});
				return;
			}

            if (values == null)
				return;
			
			this._isLoading++;
			try
			{
				if (_cbTypeIntegrations.BindingContext == null)
				{
					_cbTypeIntegrations.BindingContext = new BindingContext();
				}
				this._cbTypeIntegrations.DisplayMember = "Translation";
				this._cbTypeIntegrations.ValueMember = "Value";
				this._cbTypeIntegrations.DataSource = TranslatedValue<int>.getList(values, "VCalibrate_IntegrationType_");
			}
			catch (Exception ex)
			{
				Trace.TraceError("VCalibrate setTypesIntegrationsValues 0 : {0} \n{1}", new object[]
				{
					ex, ex.StackTrace
				});
			}
			this._isLoading--;
		}
	}
}
