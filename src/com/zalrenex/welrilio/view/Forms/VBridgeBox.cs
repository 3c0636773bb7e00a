/*
 * A WinForms control that puts a device's parameter editor (a lazily created VConfig, docked to
 * fill) under two banners docked at the top: an info panel for read-only, error-stopped or
 * read-only-file-system states, and a stop panel with a restart button. An ICBridgeBox controller
 * drives it: refreshState asks the controller whether editing is allowed and whether the start
 * button is shown, then updateInfoPanel picks the banner text, colours and button action.
 * setParams loads values into VConfig with _isLoading raised, so the ValuesChanged → SaveValues
 * path does not write back during a load. Calls that may come from other threads are re-posted to
 * the UI thread first.
 */
using System;
using System.Text;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using System.Drawing;
using com.zalrenex.welrilio.view;
using System.Collections.Generic;
using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib;
using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VBridgeBox : UserControl, IVBridgeBox, IExpertChangeListener
	{
		/// <summary>
		/// Set after construction through setController; until then refreshState does nothing, and
		/// several methods dereference it without a null check.
		/// </summary>
		private ICBridgeBox _controller;
		/// <summary>
		/// Mirrors the controller's canEdit() once refreshState runs, and decides whether the info
		/// banner is forced visible.
		/// </summary>
		protected bool _isEnabled = true;
		/// <summary>
		/// True only while setParams is loading values, so SaveValues ignores the change events
		/// that loading raises.
		/// </summary>
		private bool _isLoading;
		/// <summary>
		/// Created on the first getViewConfig call; stays null until then, and the null checks
		/// elsewhere depend on that.
		/// </summary>
		private VConfig _viewConfig;
		private TempCommunicationTests _tests = new TempCommunicationTests(null);
        /// <summary>
        /// Cleared by ResetView.
        /// </summary>
        protected string _lastConfigId = null;

		/// <summary>
		/// Restarts the device through the communication services, which run the action built from
		/// the controller's device id.
		/// </summary>
		private void stopButton_Click(object sender, EventArgs e)
		{
            // For devices where isV3() is false, the user must first confirm the data-files
            // question; answering no aborts without launching anything.
            if (!_controller.isV3() && !ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Title"), TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Question")))
            {
                return;
            }
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Rec(true, _controller.getDeviceId()));
        }

		/// <summary>
		/// The button's Tag is set by updateInfoPanel and chooses what a click does; a Tag that
		/// matches none of these values does nothing.
		/// </summary>
		private void infoButton_Click(object sender, EventArgs e)
		{
            // An empty or null Tag means the plain read-only banner, whose button switches to edit
            // mode.
            if (_infoButton.Tag == null || "".Equals(_infoButton.Tag))
            {
                // setIsEditing exists only on the concrete CBridgeBox, so the interface reference
                // is cast before the call.
                if (_controller != null)
                {
                    ((CBridgeBox)_controller).setIsEditing(true);
                }
                // Re-evaluates canEdit and the banners so the new editing state shows at once.
                refreshState();
            }
            else if ("RO".Equals(_infoButton.Tag))
            {
                _controller.LaunchRestoreReadWrite();
            }
            else if ("ERR_STOP".Equals(_infoButton.Tag))
            {
                _controller.LaunchRestoreErrorStopped();
            }
            else if ("EXT_STOP".Equals(_infoButton.Tag))
            {
                _controller.LaunchRestoreExtBat();
            }
		}

		/// <summary>
		/// Builds both banners in code, because the designer file creates only the localizer and
		/// image list.
		/// </summary>
		public VBridgeBox()
		{
            InitializeComponent();

            // Two columns with no gap: the HTML text fills and aligns left, the button keeps its
            // minimum width, and "hidemode 1" lets hidden children give up their space.
            _infoPanel = new Net.Miginfocom.Winforms.MigLayout("hidemode 1,gap 0,wrap 2", "[fill, al left]0[min!]", "[al top,min!]");
            _infoPanel.Name = "InfoLayout";
            // Semi-transparent pale yellow with an orange dashed border is the read-only look;
            // updateInfoPanel switches between this and a red error look.
            _infoPanel.BackColor = Color.FromArgb(100, 253, 244, 191);
            _infoPanel.BorderColor = Color.FromArgb(245, 151, 10);
            _infoPanel.BorderSize = 2;
            _infoPanel.BorderStyle = ButtonBorderStyle.Dashed;
            _infoPanel.Dock = DockStyle.Top;
            _infoPanel.AutoSize = true;
            _infoPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _infoPanel.MinimumSize = new Size(0, 20);
            // Stays hidden until updateInfoPanel decides it should show.
            _infoPanel.Visible = false;
                        
            _infoHtml = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            _infoHtml.Text = TranslationManager.Default.t("VBridgeBoxEdit_ReadOnly");
            _infoHtml.BackColor = Color.Transparent;

            _infoButton = new Button();
            _infoButton.Text = TranslationManager.Default.t("Base_Edit");
            _infoButton.Click += new EventHandler(infoButton_Click);

            _infoPanel.add(_infoHtml, "grow, push,cell 0 0");
            _infoPanel.add(_infoButton, "cell 1 0");

            Controls.Add(_infoPanel);
            // With Dock.Top, the control at the back of the z-order is docked first, so sending
            // the banners back keeps them at the top edge above the filled editor.
            _infoPanel.SendToBack();


            // Same layout as the info banner, but in red tones; its visibility comes only from
            // canShowStartButton in refreshState.
            _stopPanel = new Net.Miginfocom.Winforms.MigLayout("hidemode 1,gap 0,wrap 2", "[fill, al left]0[min!]", "[al top,min!]");
            _stopPanel.Name = "InfoLayout";
            _stopPanel.BackColor = Color.FromArgb(100, 242, 222, 222);
            _stopPanel.BorderColor = Color.FromArgb(238, 211, 215);
            _stopPanel.BorderSize = 2;
            _stopPanel.BorderStyle = ButtonBorderStyle.Dashed;
            _stopPanel.Dock = DockStyle.Top;
            _stopPanel.AutoSize = true;
            _stopPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _stopPanel.MinimumSize = new Size(0, 20);
            _stopPanel.Visible = false;
            _stopPanel.ForeColor = Color.FromArgb(185, 74, 72);
            
            
            _stopHtml = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            _stopHtml.ForeColor = Color.FromArgb(185, 74, 72);
            // The colour is also set inline in the HTML, because the renderer draws the text
            // colour from its markup.
            _stopHtml.Text = string.Concat(new String[] { "<div style='color:rgb(185, 74, 72)'>"
                    + TranslationManager.Default.t("DeviceIsStopped") + "</div>" });
            _stopHtml.BackColor = Color.Transparent;

            _stopButton = new Button();
            _stopButton.BackColor = Color.FromKnownColor(KnownColor.Control);
            _stopButton.ForeColor = Color.DarkGreen;
            _stopButton.Text = TranslationManager.Default.t("ReStartDevice");
            _stopButton.Image = Resources.wand__arrow;
            _stopButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            _stopButton.AutoSize = true;
            _stopButton.Click += new EventHandler(stopButton_Click);

            _stopPanel.add(_stopHtml, "grow, push,cell 0 0");
            _stopPanel.add(_stopButton, "cell 1 0");

            Controls.Add(_infoPanel);
            _infoPanel.SendToBack();
            Controls.Add(_stopPanel);
            // The stop panel is sent back last, so it docks first and sits above the info banner.
            _stopPanel.SendToBack();


            // Hands the shared translation manager to the localizer.
            localizer1.ResourceManager = TranslationManager.Default;

            // Registers for expert-mode changes, which reach expertChanged and refresh the view.
            ControllerServices.getInstance().getApplication().AddListener(this);
            showConfig(true);
			// At this point no controller is set, so refreshState returns without changing
			// anything.
			refreshState();
		}

        #region IVBridgeBox Members

		public void setController(ICBridgeBox controller)
		{
            _controller = controller;
		}

		public ICBridgeBox getController()
		{
			return _controller;
		}

		/// <summary>
		/// Off the UI thread this re-posts itself with BeginInvoke and returns at once, so the new
		/// state is applied later.
		/// </summary>
		public void setEnabled(bool enabled)
		{
			if (this.InvokeRequired)
			{
				base.BeginInvoke(new Act<bool>(setEnabled), new object[] { enabled });
				return;
			}
			_isEnabled = enabled;
			if (_viewConfig != null)
			{
				_viewConfig.Enabled = enabled;
			}
			// The info banner is forced visible while disabled, so it is recomputed on every
			// change.
			updateInfoPanel();
		}

		/// <summary>
		/// Builds the HTML for the error banner: a large headline chosen from the highest threshold
		/// that the mode reaches (or the file-system error when only isRO applies), then "--&gt;"
		/// detail lines, then a battery instruction that quotes the button label. Neither a mode
		/// above NONE nor isRO gives an empty string.
		/// </summary>
		public string getErrorStoppedMessage(SafeModeType safemode, bool isRO)
		{
			if (safemode > SafeModeType.NONE || isRO)
			{
				StringBuilder builder = new StringBuilder();
                // Only whether the inner nullable holds a value matters here; it decides whether
                // the line about disabled data sending may appear.
                var canShowSend = _controller.isRecordingSending(true);
                bool canShowSendOn = canShowSend.Value.HasValue;
                if (safemode >= SafeModeType.TOTALLY_STOPPED)
                {
                    builder.Append("<div><big>" + TranslationManager.Default.t("BridgeBoxError_VeryLowBattery")
                        + "</big></div>");
                }
                else if (safemode >= SafeModeType.LOW_BATTERY)
                {
                    builder.Append("<div><big>" + TranslationManager.Default.t("BridgeBoxError_LowBattery")
                        + "</big></div>");
                }
                else if (safemode >= SafeModeType.EXTERNAL_STOPPED)
                {
                    builder.Append("<div><big>" + TranslationManager.Default.t("BridgeBoxError_ExternalStopped")
                        + "</big></div>");
                }
                else if (isRO)
                {
                    builder.Append("<div><big>" + TranslationManager.Default.t("BridgeBoxError_ErrorOnFileSystem")
                        + "</big></div>");
                }
				string nameButton = getErrorStoppedButtonName(safemode, isRO);
				// A read-only file system or a totally stopped device always gets the same three
				// lines, whatever its other flags.
				if (isRO || safemode >= SafeModeType.TOTALLY_STOPPED)
				{
					builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_ReadOnlyFs")
                        + "</div>");
                    builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_TotallyStopped")
                        + "</div>");
                    builder.Append("<div><b>--&gt; " + TranslationManager.Default.t("BridgeBoxError_RetrieveMeasures")
                        + "</b></div>");
				}
				else
				{
					if ((safemode >= SafeModeType.OFFSET) && canShowSendOn)
					{
						builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_DataSendingIsDisabled")
                        + "</div>");
					}
					if (safemode == SafeModeType.OFFSET)
					{
						builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_MeasurementsSoonStop")
                        + "</div>");
					}
					if (safemode == SafeModeType.PARTIALLY_STOPPED)
					{
						builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_PeriodicMeasurementsStopped")
                        + "</div>");
						builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_EventsStopSoon")
                        + "</div>");
					}
					if (safemode == SafeModeType.LOW_BATTERY)
					{
						builder.Append("<div>--&gt; " + TranslationManager.Default.t("BridgeBoxError_TotallyStopped")
                        + "</div>");
					}
				}
				// Modes strictly between NONE and LOW_BATTERY get the external-battery line, and
				// modes from LOW_BATTERY up get the change-soon line; a read-only case whose mode
				// is NONE adds no battery line.
				if ((safemode < SafeModeType.LOW_BATTERY) && (safemode > SafeModeType.NONE))
				{
					builder.Append("<div><big>" + string.Format(
                        TranslationManager.Default.t("BridgeBoxError_ChangeExternalBattery"), nameButton) + "</big></div>");
				}
				else if ((safemode >= SafeModeType.LOW_BATTERY) || (safemode <= SafeModeType.NONE))
				{
					if (safemode >= SafeModeType.LOW_BATTERY)
					{
						builder.Append("<div><big>" + string.Format(
                            TranslationManager.Default.t("BridgeBoxError_ChangeBatterySoon"), nameButton) + "</big></div>");
					}
				}
				else
				{
					builder.Append("<div><big>" + string.Format(
                        TranslationManager.Default.t("BridgeBoxError_ChangeBattery"), nameButton) + "</big></div>");
				}
				return builder.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Uses the same cases as getErrorStoppedActionName, so the button label and its Tag always
		/// agree.
		/// </summary>
		public string getErrorStoppedButtonName(SafeModeType safemode, bool isRO)
		{
			if (safemode > SafeModeType.NONE || isRO)
			{
				return ((!isRO) ? ((safemode != SafeModeType.EXTERNAL_STOPPED) ? TranslationManager.Default.t("VBridgeBoxEdit_ErrorStoppedButton")
                    : TranslationManager.Default.t("VBridgeBoxEdit_ErrorExternalStoppedButton")) : 
                    TranslationManager.Default.t("VBridgeBoxEdit_FsReadOnlyButton"));
			}
			return string.Empty;
		}

		/// <summary>
		/// Produces the Tag that infoButton_Click dispatches on. Example: (EXTERNAL_STOPPED, false)
		/// gives "EXT_STOP", any mode with isRO true gives "RO", and (NONE, false) gives "".
		/// </summary>
		public string getErrorStoppedActionName(SafeModeType safemode, bool isRO)
		{
			if (safemode > SafeModeType.NONE || isRO)
			{
				return ((!isRO) ? ((safemode != SafeModeType.EXTERNAL_STOPPED) ? "ERR_STOP" : "EXT_STOP")
                    : "RO");
			}
			return string.Empty;
		}

		/// <summary>
		/// While enabled, the banner shows only when the controller reports an error stop, so a
		/// read-only file system with no error stop leaves it hidden; while disabled it always
		/// shows.
		/// </summary>
		public void updateInfoPanel()
		{
			bool showInfo;
			if (_isEnabled)
			{
				showInfo = _controller.isErrorStopped();
			}
			else
			{
				showInfo = true;
			}
			_infoPanel.Visible = showInfo;
			if (!showInfo)
			{
				return;
			}
			// The error look replaces the text, colours, label and action together; returning here
			// keeps the read-only styling below from overwriting them.
			if ((_controller != null) && (_controller.isErrorStopped() || _controller.isReadOnlyFs()))
			{
				_infoHtml.Text = getErrorStoppedMessage(_controller.getErrorStoppedType(), _controller.isReadOnlyFs());
				_infoPanel.BackColor = Color.FromArgb(100, 240, 128, 128);
				_infoPanel.BorderColor = Color.FromArgb(206, 24, 24);
				_infoButton.Text = getErrorStoppedButtonName(_controller.getErrorStoppedType(), _controller.isReadOnlyFs());
				_infoButton.Tag = getErrorStoppedActionName(_controller.getErrorStoppedType(), _controller.isReadOnlyFs());
				return;
			}
			// Extra information, when present, is added as its own block under the bold read-only
			// notice.
			string _moreInfos = _controller.getExtraInfosNotEditing();
			_infoHtml.Text = "<b>" + TranslationManager.Default.t("VBridgeBoxEdit_ReadOnly") + "</b>" +
                ((_moreInfos!=null) ? ("<div>" + _moreInfos + "</div>") :  "");
			_infoPanel.BackColor = Color.FromArgb(100, 253, 244, 191);
			_infoPanel.BorderColor = Color.FromArgb(245, 151, 10);
			_infoButton.Text = TranslationManager.Default.t("Base_Edit");
			// An empty Tag tells infoButton_Click to enter edit mode.
			_infoButton.Tag = "";
		}

		public bool getEnabled()
		{
			return _isEnabled;
		}
        
		/// <summary>
		/// Empty names are dropped before any thread switch. On the UI thread, any exception from
		/// the editor is swallowed, including one raised when no VConfig exists yet.
		/// </summary>
		public void AddSensorToList(string sensorName, float rfLevel, bool check, bool showError, DateTime lastPing, int pingSeconds)
		{
            if (string.IsNullOrEmpty(sensorName))
            {
                return;
            }
			if (this.InvokeRequired)
			{
                base.BeginInvoke(new Act<string, float, bool, bool, DateTime, int>(AddSensorToList),
                    new object[] { sensorName, rfLevel, check, showError, lastPing, pingSeconds });
			}
			else
			{
                try
                {
                    _viewConfig.AddSensorToList(sensorName, rfLevel, check, showError, lastPing, pingSeconds);
                }
                catch { }
			}
		}
        
		/// <summary>
		/// Runs on every ValuesChanged from the editor. It saves nothing while unparented, loading,
		/// disabled or without a device, and it swallows every exception.
		/// </summary>
		public void SaveValues()
		{
            try
            {
                if (this.Parent == null)
                {
                    return;
                }
                if (_isLoading)
                {
                    return;
                }
                if (!_isEnabled)
                {
                    return;
                }
                if (!_controller.hasDevice())
                {
                    return;
                }
                IDeviceParams deviceParams = _controller.getModel().getCurrentParams();
                // Copies the editor's values into the model's current parameters.
                deviceParams.fromDictionary(getParams());
                // The device is written out only when the controller says it is not a loaded
                // device.
                if (!_controller.isLoadedDevice())
                {
                    DeviceUtilities.WriteDevice(_controller.getModel(), true);
                }
            }
            catch { }
		}

		/// <summary>
		/// Requires getViewConfig to have created the editor first.
		/// </summary>
		public IDictionary<string, object> getParams()
		{
			return _viewConfig.getParams();
		}

		/// <summary>
		/// Creates the editor once, then re-attaches the current controller on every call, so a
		/// controller set later reaches the editor on the next call. Creation errors are swallowed
		/// and can leave null as the result.
		/// </summary>
		public VConfig getViewConfig()
		{
            try
            {
                if (_viewConfig == null)
                {
                    _viewConfig = new VConfig(this);
                    _viewConfig.ValuesChanged += valuesChanged;
                    
                    _viewConfig.Dock = DockStyle.Fill;
                    _viewConfig.Enabled = _isEnabled;
                    this.Controls.Add(_viewConfig);
                    // Adding the filled editor puts it at the back of the z-order, so the banners
                    // are sent back again to keep docking before it.
                    _infoPanel.SendToBack();
                    _stopPanel.SendToBack();
                }
                _viewConfig.setController(_controller);
            }
            catch { }
			return _viewConfig;
		}

		public void showConfig(bool show)
		{
		}

        #endregion

		/// <summary>
		/// Re-posts itself to the UI thread when needed. The loading flag is cleared in finally, so
		/// a failed load cannot leave saving turned off.
		/// </summary>
		public void setParams(IDictionary<string, object> value)
		{
			if (this.InvokeRequired)
			{
				base.BeginInvoke(new Act< IDictionary<string, object>>(setParams), new object[] { value });
			}
			else
			{
				_isLoading = true;
				try
				{
					showConfig(true);
					getViewConfig().setParams(value);
					refreshState();
				}
				catch
				{
				}
				finally
				{
					_isLoading = false;
				}
			}
            
		}

		/// <summary>
		/// Posts itself to the UI thread when called off it, and does nothing while no controller
		/// is set.
		/// </summary>
		private void refreshState()
		{
			if (this.InvokeRequired)
			{
				base.BeginInvoke(new Act(refreshState));
			}
			else
			{
				bool isExpert = ControllerServices.getInstance().getApplication().isExpert();
				if (_controller == null)
				{
					return;
				}
				// setEnabled already refreshes the info banner; the later call repeats it after
				// the stop panel's visibility changes.
				setEnabled(_controller.canEdit());
				_stopPanel.Visible = _controller.canShowStartButton();
				updateInfoPanel();
			}
		}

        /// <summary>
        /// Has no effect before the editor exists; otherwise it drops the added groups and rebuilds
        /// the editor from the controller's parameter definitions.
        /// </summary>
        public void ResetView()
        {
            if (_viewConfig != null)
            {
                _lastConfigId = null;
                _viewConfig.removeAddedGroups();
                _viewConfig.createUI(_controller.getParamDefinitions());
            }
        }

		private void valuesChanged(object sender, EventArgs e)
		{
            SaveValues();
		}
        

        #region IVBridgeBox Members

		/// <summary>
		/// Unlike the other methods, this uses the blocking Invoke, so the calling thread waits
		/// until the UI thread has run it.
		/// </summary>
		public void showMeasures(bool show)
		{
			if (this.InvokeRequired)
            {
                base.Invoke(new Act<bool>(showMeasures), new object[] { show });
            }
		}

        #endregion

        #region IExpertChangeListener Members

		public void expertChanged(bool value)
		{
			refreshState();
		}

        #endregion

        #region IVBridgeBox Members

		/// <summary>
		/// Passes the state change on to the editor first, then recomputes edit permission and
		/// banners when a controller is present.
		/// </summary>
		public void onStateChanged()
		{
			if (_viewConfig != null)
			{
				_viewConfig.stateChanged(this, EventArgs.Empty);
			}
			if (_controller != null)
			{
				refreshState();
			}
		}

		/// <summary>
		/// Only the editor is told; banners and enabled state are left unchanged.
		/// </summary>
		public void onLoadedParamsChanged()
		{
			if (_viewConfig != null)
			{
				_viewConfig.oldChanged(this, EventArgs.Empty);
			}
		}

        #endregion
	}
}
