/*
 * Downloads a device's stored data without opening its window, reports the result in a dialog and,
 * if the user confirms, asks the device to delete the downloaded files. retrieveData picks a
 * communication link, builds the device object kept in _retrieveDevice, registers this object as a
 * state listener, takes the device window and CommunicationServices off the listener list, and
 * launches an action tagged "LoadWithoutDisplay". StateChanged then handles finished actions for
 * that device. A firmware step may chain a box-parameters action, a tagged composite result is
 * saved and summarized, and a tagged delete ends by disconnecting. When a tagged action ends
 * without a confirmed download, the finally block restores the listeners that were taken off at
 * the start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using BplusDotNet;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.binary;
using com.zalrenex.binary.datafile;
using com.zalrenex.units;
using Localizer;
using Microsoft.Win32;
using Newtonsoft.Json;

using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.objects;
using MemoryFile = com.zalrenex.MemoryFile;
using WijiCom = com.zalrenex.wijilib.WijiCom;
using MessageBox = System.Windows.Forms.MessageBox;

namespace com.zalrenex.welrilio.view
{
    /**
     * Managed the data retrieval.
     *
     */
    public class LoadWithoutDisplayController :  IStateChangeListener
    {
        #region
        /// <summary>
        /// Set by the latest retrieveData call and shared with StateChanged, which compares
        /// incoming sensor or access point ids with its device id and feeds the received state,
        /// parameters and time offset into it.
        /// </summary>
        private IJIDevice _retrieveDevice = null;

        /// <summary>
        /// Lets CommunicationManager choose the link for the serial number; if it returns null, the
        /// other overload returns without doing anything.
        /// </summary>
        public void retrieveData(string sn, bool mainData)
        {
            // Get the best WijiCom to use
            var com = CommunicationManager.Instance.getBestWijiCom(sn);
            retrieveData(sn, com, mainData);
        }

        public void retrieveData(string sn, com.zalrenex.wijilib.WijiCom wijicom, bool mainData)
        {
            // An empty serial or missing link returns before any state changes, so the listener
            // changes below happen only when an action is actually launched.
            if (string.IsNullOrEmpty(sn) || (wijicom == null))
                return;

            // The access point is made current first because StateChanged later reads
            // getCurrentAccessPoint to disconnect once the retrieval is over.
            CommunicationServices.getInstance().setCurrentAccessPoint(wijicom.getAccessPointSn());
            // Send firmware if needed
            CommunicationServices.getInstance().AskUpdateFirmware(wijicom.GetCurrentAccessPointState());
            // Create retrieve device
            _retrieveDevice = DeviceUtilities.CreateDevice(sn);
            // Launch communication manager data loading
            IActionParameters action = CommunicationServices.getInstance().getRetrieveDataAction(_retrieveDevice, mainData);
            // The tag marks this retrieval's actions: StateChanged and its finally block only
            // process actions carrying this exact string, and the follow-up delete action is given
            // the same tag.
            action.setTag("LoadWithoutDisplay");
            // Start this process by its communication
            CommunicationManager.Instance.addStateChangeListener(this);
            // Remove opened device cwindow communication if needed
            CDevice cdev = ControllerServices.getInstance().getDevice(sn, false);
            // An open window for this device is taken off the listener list so it does not also
            // handle the retrieval's callbacks; StateChanged's finally block adds it back.
            if (cdev != null)
            {
                CommunicationManager.Instance.removeStateChangeListener(cdev);
            }
            // CommunicationServices is removed too and re-added once a tagged action ends without
            // a confirmed download, which includes the end of the follow-up delete.
            CommunicationManager.Instance.removeStateChangeListener(CommunicationServices.getInstance());

            // Launched only after the listener changes, so this object is already registered when
            // the action raises its state changes.
            CommunicationServices.getInstance().LaunchAction(action, sn, wijicom);
        }

        /**
         * Callback when a communication action changes its state.
         */
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, Object result)
        {
            // Becomes true only when the user confirms and a delete action is launched; it keeps
            // the finally block from restoring listeners while that delete is still running.
            bool isRetrieveCompleted = false;
            // A callback concerns this retrieval when its sensor name equals the device id, or,
            // when there is no sensor, when the link's access point serial equals it.
            bool isChangedRetrieveData = ((sensor != null) && (sensor.SensorName == _retrieveDevice.getDeviceId())) || ((sensor == null) && (com != null) && (com.getAccessPointSn() == _retrieveDevice.getDeviceId()));
            try
            {
                // Change tread culture
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(Settings.Instance.CurrentCulture);

                // Only Finished states for this device are processed; every other state reaches
                // the finally block alone.
                if ((state == ActionState.Finished) && isChangedRetrieveData)
                {
                    if (action.getName() == "updateFirmware")
                    {
                        // After a firmware update finishes, the firmware check is asked again with
                        // the latest state. If no further update starts and the device is a bridge
                        // box, the box-parameters action is launched and this callback returns
                        // early, though the finally block still runs.
                        bool isDeviceUpdateStarted = CommunicationServices.getInstance().AskUpdateFirmware((sensor != null) ? ((SensorLinkInfo)sensor).CurrentState : com.GetCurrentAccessPointState());
                        if (!(isDeviceUpdateStarted) && DeviceInformations.isBridgeBox(_retrieveDevice.getDeviceId()))
                        {
                            // Send composite action for WijiBox set date/params
                            CompositeActionParameters cap = new CompositeActionParameters();
                            // The composite wraps the single parameters action and takes its name;
                            // no tag is set on it here.
                            IActionParameters setBoxParams = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, _retrieveDevice, null, true);
                            if (setBoxParams != null)
                            {
                                cap.setName(setBoxParams.getName());
                                cap.addActionParameters(setBoxParams);
                                CommunicationServices.getInstance().LaunchAction(cap);
                                return;
                            }
                        }
                    }
                    if ((action != null) && ("LoadWithoutDisplay".Equals(action.getTag())))
                    {
                        // The composite result is read as an array: element 0 holds sub-results,
                        // with the device state at index 0 and parameter files at index 2, and
                        // element 1 holds the data files.
                        if (action is CompositeActionParameters)
                        {
                            DateTime currentDate = DateTime.Now;
                            object[] globalObj = (object[])result;
                            if (globalObj.Length < 3)
                                Console.WriteLine("Oups !");
                            object[] compRes = (object[])globalObj[0];
                            if ((compRes[0] is DeviceState) && (((DeviceState)compRes[0]).InnerState != null))
                            {
                                // Update the device state
                                _retrieveDevice.getDeviceState().fromWijilibState(((DeviceState)compRes[0]).InnerState);
                                // Set the time offset if needed
                                TimeSpan timeOffset = TimeSpan.Zero;
                                // For a bridge box the offset is the state timestamp minus the
                                // box's own clock. For example, 10:00 against 9:50 gives 10
                                // minutes, which is above the 5-minute threshold, so 600 seconds
                                // is stored; offsets of 5 minutes or less are not stored.
                                if (((DeviceState)compRes[0]).InnerState is BridgeBoxState)
                                    timeOffset = ((BridgeBoxState)((DeviceState)compRes[0]).InnerState).StateDate - ((BridgeBoxState)((DeviceState)compRes[0]).InnerState).DeviceDate;
                                if (Math.Abs(timeOffset.TotalMinutes) > 5)
                                    _retrieveDevice.setMaximumTimeOffset((int)timeOffset.TotalSeconds);
                            }
                            // Parameter files are applied to the device, then saved as a
                            // configuration stamped with the same currentDate as the data files.
                            if ((compRes[2] is MemoryFile[]) && (_retrieveDevice != null))
                            {
                                // When parameters got their content, apply it to the device
                                _retrieveDevice.setLoadedParams((MemoryFile[])compRes[2], true, false, true);
                                SavedFilesManager.DEFAULT.saveConfig(_retrieveDevice, currentDate, true, false);
                            }

                            // Analyse data
                            compRes = (object[])globalObj[1];
                            // If the second element is not a MemoryFile array, the whole save,
                            // summary and dialog step is skipped.
                            if (compRes is MemoryFile[])
                            {
                                List<string> twFiles = new List<string>();
                                MemoryFile[] mfs = (MemoryFile[])compRes;

                                // Files already saved are excluded; the returned length, or 0 for
                                // null, becomes existingFilesCount, which drives the wording, the
                                // message level and whether a delete can be confirmed.
                                DataFileInfo[] savedFiles = SavedFilesManager.DEFAULT.saveDataExcludingExisting(mfs, _retrieveDevice.getDeviceId(), currentDate);
                                int existingFilesCount = (savedFiles == null) ? 0 : savedFiles.Length;

                                IDataProvider dp = null;
                                int noDataCount = 0;
                                int fileCount = 0;

                                // twFiles collects every downloaded name, empty files included,
                                // for the delete request, while empty files are counted so that
                                // fileCount keeps only files with data.
                                if ((mfs != null) && (mfs.Length > 0))
                                {
                                    fileCount = mfs.Length;
                                    dp = BinaryFileDataProvider.fromSensor(mfs);

                                    foreach (MemoryFile file in mfs)
                                    {
                                        twFiles.Add(file.getAbsoluteName());
                                        if ((file.getContent() == null) || (file.getContent().Length == 0))
                                            noDataCount++;
                                    }
                                }
                                // Example: 5 files with 2 empty give fileCount 3, while 3 empty
                                // files with 4 existing give 0, which is then raised to 4.
                                fileCount -= noDataCount;
                                if ((fileCount <= 0) && (existingFilesCount > 0))
                                {
                                    // We downloaded nothing from WijiBox. 
                                    // We reported an information to user that file download was correctly ended (because there are saved datas).
                                    fileCount = existingFilesCount;
                                }

                                if ((dp != null) && (fileCount > 0))
                                {
                                    try
                                    {
                                        long offset = 0;
                                        try
                                        {
                                            // The user is asked to confirm a clock offset only
                                            // when the provider's creation year is 2001 or
                                            // earlier.
                                            if (dp.getFileCreatedDate().Year <= 2001)
                                            {
                                                // The first file is a date synchro file. Autoset the time offset if possible.
                                                DateTime deviceDate = dp.getLastDataDate();
                                                // diffDate is how many seconds the last sample lags
                                                // the PC clock. The stored offset is kept only if it
                                                // is at least 604800 seconds (one week) and differs
                                                // from diffDate by at most a week. For example, a
                                                // stored 700000 against a diffDate of 650000 is
                                                // kept, while a stored 600 is replaced by diffDate.
                                                long diffDate = (long)(DateTime.Now - deviceDate).TotalSeconds;
                                                long lastDiff = _retrieveDevice.getMaximumTimeOffset();
                                                if ((lastDiff < 604800) || (Math.Abs(((lastDiff - diffDate) / 3600d) / 24 / 7) > 1))
                                                    lastDiff = diffDate;
                                                offset = ViewServices.getInstance().askChangeDate(_retrieveDevice.getDeviceName(), dp, lastDiff);
                                            }
                                        }
                                        catch (Exception offsetEx)
                                        {
                                            // Errors here are only logged; offset stays 0, so the
                                            // unshifted provider is used.
                                            Console.WriteLine("Error in CStartWindow receive file offset : {0} \n {1}", offsetEx.Message, offsetEx.StackTrace);
                                        }
                                        if (offset != 0)
                                        {
                                            // Later reads in this method, such as the summary
                                            // dates and counts, go through this wrapper.
                                            dp = new TimeOffsetDataProvider(null, dp, new TimeOffsetFilterDefinition(offset));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("Base_WriteMeasuresError_Title"),
                                            TranslationManager.Default.t("Base_WriteMeasuresError_Text") + ex.Message,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);

                                        // Rethrowing skips the dialog and delete below; the
                                        // finally block still runs and may restore the listeners.
                                        throw;
                                    }

                                }

                                int messageLevel = 0;
                                // The OK text is formatted with the number of non-empty downloaded
                                // files; when fileCount is 0 or less it is replaced by the no-data
                                // text.
                                String message = string.Format("<div><big><b>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_BaseOk") + "</b></big></div>", mfs.Length - noDataCount);
                                if (fileCount <= 0)
                                    message = string.Format("<div><big><b>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_BaseNoData") + "</b></big></div>");

                                message += string.Format("<div><big><b>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_BaseDevice") + "</b></big></div>", _retrieveDevice.getDeviceName());

                                // With saved files the save-all line is added; otherwise a red
                                // save-only line is added, formatted with existingFilesCount.
                                if ((existingFilesCount > 0) && (fileCount > 0))
                                    message += "<div><big><b>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_SaveAll") + "</b></big></div><div> </div>";
                                else if (fileCount > 0)
                                    message += string.Format("<div><big><b style='color:red;'>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_SaveOnly") + "</b></big></div><div> </div>", existingFilesCount);
                                // messageLevel 0, 1 and 2 select the Information, Warning and
                                // Error icons and decide whether OK/Cancel is offered.
                                if (fileCount <= 0)
                                    messageLevel = 1;

                                if ((dp != null) && (fileCount > 0))
                                {
                                    // Display a message for global view
                                    // Display data type(s)
                                    string dataTypes = string.Empty;
                                    // Type names are translated with the UI culture and
                                    // de-duplicated, so several probes of the same type appear
                                    // once, and they are joined with commas.
                                    List<string> dtsName = new List<string>();
                                    foreach (IDataTypeProbe probe in dp.getDataTypesProbes())
                                    {
                                        DataTypeInfo dti = probe.getDataTypeInfo();
                                        if (dti != null)
                                        {
                                            string dataTypeName = DataTypeManager.Instance.getTranslation(dti, System.Threading.Thread.CurrentThread.CurrentUICulture);
                                            if (!dtsName.Contains(dataTypeName))
                                                dtsName.Add(dataTypeName);
                                        }
                                    }
                                    for (int i = 0; i < dtsName.Count; i++)
                                    {
                                        if (i > 0)
                                            dataTypes += ", ";
                                        dataTypes += dtsName[i];
                                    }
                                    if (dataTypes.Length > 0)
                                        message += "<div>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_DataTypes") + dataTypes + "</div><div> </div>";
                                    else
                                    {
                                        // Data without any recognized type lowers the result to a
                                        // warning.
                                        message += "<div style='color:red;'>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_DataTypesNone") + "</div><div> </div>";
                                        messageLevel = 1;
                                    }

                                    // Display measures information
                                    {
                                        int length = 0;
                                        DateTime firstData = dp.getFirstDataDate();
                                        DateTime lastData = dp.getLastDataDate();
                                        // The measure count per type is the total divided by the
                                        // number of probes, so 1200 values over 3 probes gives
                                        // 400. With no probes the count stays 0 and is not shown.
                                        if (dp.getDataTypesProbes().Length > 0)
                                            length = dp.getDataCount() / dp.getDataTypesProbes().Length;
                                        if (length > 0)
                                            message = message + string.Format(TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_MeasuresInfo"), firstData, lastData, length);
                                    }
                                }

                                // Data that was downloaded but not saved sets the error level,
                                // overriding any warning, so only OK is offered and no delete can
                                // follow.
                                if (existingFilesCount <= 0 && fileCount > 0)
                                    messageLevel = 2;
                                
                                if (messageLevel < 2 && fileCount > 0)
                                    message = message + "<div> </div><div>" + TranslationManager.Default.t("CStartWindow_DataRetrieval_Text_EndOk") + "</div><div> </div>";
                                // OK/Cancel appears only when there is data and the level is below
                                // error.
                                DialogResult answer = ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("CStartWindow_DataRetrieval_Title"), message,
                                    ((messageLevel < 2) && (fileCount > 0)) ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK, (messageLevel == 1) ? MessageBoxIcon.Warning : ((messageLevel == 0) ? MessageBoxIcon.Information : MessageBoxIcon.Error), MessageBoxDefaultButton.Button1);
                                // Confirming launches deletion on the device, tagged like the
                                // retrieval so that its completion returns here; any other answer
                                // disconnects the current access point.
                                if ((answer == DialogResult.OK) && (messageLevel != 2) && (fileCount > 0))
                                {
                                    // user wants to download file from WijiBox.
                                    isRetrieveCompleted = true;
                                    // Delete files on serveur when downloading succeeded
                                    DeleteFiles df;
                                    // When the incremental helper has listed device files, that
                                    // list is deleted instead of the downloaded names.
                                    if (IncrementalDataRetrievalHelper.HasListedDeviceFiles)
                                        df = new DeleteFiles(null, true, true, IncrementalDataRetrievalHelper.GetListedDeviceFilesForDelete());
                                    else
                                        df = new DeleteFiles(null, true, true, twFiles.ToArray());
                                    CommunicationServices.getInstance().LaunchAction(df.setTag("LoadWithoutDisplay"), _retrieveDevice.getDeviceId());
                                }
                                else if (CommunicationServices.getInstance().getCurrentAccessPoint() != null)
                                {
                                    // Nothing to retrieve
                                    CommunicationServices.getInstance().getCurrentAccessPoint().DisconnectAccessPoint(true);
                                }
                            }
                        }
                        // This check sits outside the composite branch, so it runs when the delete
                        // launched above finishes and closes the access point.
                        if (action is DeleteFiles && CommunicationServices.getInstance().getCurrentAccessPoint() != null)
                        {
                            CommunicationServices.getInstance().getCurrentAccessPoint().DisconnectAccessPoint(true);
                        }
                    }
                }
            }
            finally
            {
                // Remove this object as a listener if it is not needed
                if (CommunicationManager.IsActionEnded(state) && (!isRetrieveCompleted) && (isChangedRetrieveData || (sensor == null)) && (action != null) && "LoadWithoutDisplay".Equals(action.getTag()))
                {
                    // Runs after every callback, including early returns and rethrown errors. When
                    // a tagged action for this device, or a tagged action with no sensor, has
                    // ended and no delete was just launched, this object is removed and the device
                    // window and CommunicationServices are added back.
                    CommunicationManager.Instance.removeStateChangeListener(this);
                    // The window is looked up again rather than kept, so a window opened during
                    // the retrieval is also re-registered.
                    CDevice cdev = ControllerServices.getInstance().getDevice(_retrieveDevice.getDeviceId(), false);
                    if (cdev != null)
                    {
                        CommunicationManager.Instance.addStateChangeListener(cdev);
                    }
                    CommunicationManager.Instance.addStateChangeListener(CommunicationServices.getInstance());
                }
            }
        }
        #endregion
    }
}
