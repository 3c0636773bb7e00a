/*
 * Controls a bridge-box device by moving its parameters between the device model's current params
 * and a bridge-box parameter view. The view is created on first need by initViewDetails through
 * getParamsView, shown inside the device view and filled from the current params dictionary.
 * refreshParamsView pushes model values to the view, while saveViewParameters pulls view values
 * into the model. When the device is loaded, saving stores a configuration file; otherwise it
 * builds a send action and asks the user first in the no-change and "rec on" cases. The
 * constructors that take a device id or a model register the controller with ControllerServices.
 */
using com.zalrenex.wijilib.config;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.wijilib.actions;
using Newtonsoft.Json;
using System.Collections;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Gets device-model storage, the device view and state refresh from CDevice, and casts the
    /// current params to BridgeBoxParams where bridge-box definitions are needed.
    /// </summary>
    public class CBridgeBox : CDevice, ICBridgeBox
	{
        // The model setModel keeps (CDevice's).
        private IJIDevice _model => _deviceModel;
        /// <summary>
        /// Stays null until initViewDetails creates it, so the methods other than getParamsView
        /// check it before use.
        /// </summary>
        private IVBridgeBox _bbView;

        /// <summary>
        /// Leaves the controller without a model and does not register it with ControllerServices.
        /// </summary>
        public CBridgeBox()
        {
            setModel(null);
		}

        /// <summary>
        /// Builds and initialises a new model from the id, then registers under that same id.
        /// </summary>
        public CBridgeBox(String deviceId)
        {
            setModel(new IJIDevice(deviceId));
            _model.init();
            ControllerServices.getInstance().addAvailableDevice(deviceId, this);
        }

        /// <summary>
        /// Registers under getUniqueViewId, and the given model is not initialised here.
        /// </summary>
        public CBridgeBox(IJIDevice device)
		{
			setModel(device);
			ControllerServices.getInstance().addAvailableDevice(this.getUniqueViewId(), this);
		}

        public override void setIsLoading(Boolean value)
        {
        }

        /// <summary>
        /// Replaces the current params with withDevice's: the view is reset and the configuration
        /// cleared, then fromFiles copies withDevice's params with an empty file list before the
        /// view is refilled.
        /// </summary>
        public override void setCurrentConfigFromSavedOne(IJIDevice withDevice)
        {
            clearView();
            this.getDeviceModel().getCurrentParams().clearConfiguration(true);
            this.getDeviceModel().getCurrentParams().fromFiles(new List<MemoryFile>(), withDevice.getCurrentParams(), false);

            this.refreshParamsView();
        }

        public List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>> getParamDefinitions()
        {
            // The cast assumes the current params are BridgeBoxParams; any other params type
            // throws InvalidCastException.
            return ((BridgeBoxParams)this.getModel().getCurrentParams()).getParamDefinitions();
        }
        public string getParametersListSlotName(string name, IBlockInfo template)
        {
            return ((BridgeBoxParams)this.getModel().getCurrentParams()).getParametersListSlotName(name, template);
        }

        public IJIDevice getModel()
        {
            return this._model;
        }

        protected IVBridgeBox getParamsView()
        {
            if (_bbView == null) initViewDetails (true);
            return _bbView;
        }

        /// <summary>
        /// The first call fetches the view, binds it to this controller, enables it only for a real
        /// device and shows it. Later calls only refill it, and only when the model has a loaded
        /// date or was loaded from a frame.
        /// </summary>
        protected override void initViewDetails(bool firstInit)
        {
            if (_bbView == null)
            {
                _bbView = ViewServices.getInstance().GetBridgeBox();
                _bbView.setController(this);
                _bbView.setEnabled(_model.IsRealDevice());

                this.getView().showComponent(_bbView);
                _bbView.setParams(_model.getCurrentParams().toDictionary());
            }
            if (_model.getDeviceLoadedDate() != DateTime.MinValue || _model.getCurrentParams().IsLoadedFromFrame())
            {
                _bbView.setParams(_model.getCurrentParams().toDictionary());
            }
        }

        public void saveViewParameters()
        {
            // Does nothing when there is no device.
            if (!this.hasDevice()) return;

            // A loaded device is saved locally: view values go into the current params, their
            // files become the loaded params, and SavedFilesManager writes the configuration
            // stamped with the current time. Nothing is sent.
            Boolean bResume = this.isLoadedDevice();
            if (bResume)
            {
                IBridgeBoxParams saveConfig = this._model.getCurrentParams();
                IDictionary<String, Object> views = this._bbView.getParams();

                saveConfig.fromDictionary(views);
                this._model.setLoadedParams (_model.getCurrentParams().toFiles(), true, true, true);
                SavedFilesManager.DEFAULT.saveConfig(this.getModel(), DateTime.Now, false, true);
                return;
            }

            if (this._view == null)
            {
                return;
            }

            // The device view stays disabled while the action runs, and each early return below
            // enables it again.
            this._view.setEnabled(false);
            this._model.getCurrentParams().fromDictionary(_bbView.getParams());


            // The listener is added before the action is built and launched.
            CommunicationManager.Instance.addStateChangeListener(this);
            BaseSendFile sendFile = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, this._model);
            // When the action has no file names, the view held no changes. If the user confirms,
            // the action is rebuilt with force set to true so that the files are sent anyway.
            if (sendFile == null || sendFile.getFileNames()==null || sendFile.getFileNames().Length == 0) // aucun  changement
            {
                    if (!ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_NoChanges_Title"), TranslationManager.Default.t("CBridgeBox_NoChanges_Question")))
                    {
                        this._view.setEnabled(true);
                        return;
                    }

                    // FORCE FILES UPDATE 
                    sendFile = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, this._model);
            }
            else if (!isV3() && sendFile != null && sendFile.getCommands() != null && Array.IndexOf(sendFile.getCommands(), "rec on")>=0)
            {
                // On a non-V3 box, an action whose commands include "rec on" is launched only
                // after the user confirms the data-files question.
                if (!ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Title"), TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Question")))
                {
                    this._view.setEnabled(true);
                    return;
                }
            }
            // A null action launches nothing and enables the view again.
            if (sendFile != null) CommunicationServices.getInstance().LaunchAction(sendFile);
            else this._view.setEnabled(true);
        }

        /// <summary>
        /// Returns true when the model reports changed files, after logging each file name to
        /// TemplateReadingInfo and grouping those entries under one "Diff Files" heading.
        /// </summary>
        public Boolean hasToSaveParameters()
		{
			MemoryFile[] changedFiles = this._model.changedFiles();
			if (changedFiles.Length != 0)
			{
				// The list count taken before adding marks where this batch starts, so GroupFrom
				// can gather only these entries.
				int group = TemplateReadingInfo.LIST.Count;

				foreach (MemoryFile file in changedFiles)
				{
					TemplateReadingInfo.AddInfo("Diff Files", file.getFullName(), file.getFullName());
				}

				TemplateReadingInfo.GroupFrom(group, 0, TemplateReadingInfo.AddInfo("Diff Files", "", "Files differents"));

				return true;
			}
			return false;
		}

		public void clearView()
		{
            if (_bbView != null) _bbView.ResetView();
        }

        /// <summary>
        /// The model is re-initialised and both its current and loaded files are cleared before the
        /// new files are loaded, so no earlier file remains. The state view is refreshed before and
        /// after.
        /// </summary>
        public void loadViewParameters(MemoryFile[] parameters)
        {
            this.refreshStateView();
            if (this._bbView != null)
            {
                _bbView.setEnabled(this._model.IsRealDevice());
            }
            this._model.init();
            this._model.getCurrentParams().clearFiles();
            this._model.getLoadedParams().clearFiles();
            this._model.setLoadedParams(parameters, true, false, true);
            this.refreshStateView();
            this.refreshParamsView();
        }

        public override void refreshParamsView()
        {
            IDictionary<String, Object> views = this._model.getCurrentParams().toDictionary();
            // Goes through getParamsView, so this call creates and shows the view if it does not
            // exist yet.
            getParamsView().setParams(views);
        }

        public override void refreshStateView()
        {
            // The bridge-box view is notified only once it exists.
            base.refreshStateView();
            if (_bbView != null)
            {
                _bbView.onStateChanged();
            }
        }

        public ITemplatedParams getTemplatedParams()
        {
            return this._model.getCurrentParams().getTemplatedParams();
        }

        public List<KeyValuePair<int, string>> TestConfig()
		{
			List<KeyValuePair<int, String>> msg = new List<KeyValuePair<Int32, String>>();

            IBridgeBoxParams deviceparams = this._model.getCurrentParams();
            return msg;
		}

        public string TestConfigHtml()
        {
            return VMessageBox.GetHtmlFromList(this.TestConfig());
        }

        public override void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
        }

        public bool hasTimezone()
        {
            // The result comes from the device state through BridgeBox.HasTimeZone.
            return BridgeBox.HasTimeZone(_model.getDeviceState());
        }

        public void setViewParams(String jsonConfig, Boolean replace)
        {
            // The JSON is read first: invalid JSON throws to the caller before the view is reset
            // or the current files cleared, so the configuration is kept.
            IDictionary<String, Object> dict = JsonConvert.DeserializeObject<IDictionary<String, Object>>(jsonConfig);

            // With replace, the view and the current files are cleared before the new values are
            // applied; without it, the dictionary is merged over the existing params.
            if (this._bbView != null && replace)
            {
                this._bbView.ResetView();
            }

            if (replace) _model.getCurrentParams().clearFiles();

            try
            {
                _model.getCurrentParams().fromDictionary(dict);
                refreshParamsView();
            }
            catch { }
        }
    }
}
