/*
 * Runs a sensor calibration dialog over one parameter set. Calibrate stores the parameters and
 * clones a baseline into _save, fills the view through setParams and shows the dialog modally; it
 * then either stores the edits or writes the baseline back, depending on what ShowCalibrate
 * returns. Echoes come from stored data for devices loaded from disk, or from an asynchronous
 * GetEcho action whose completion reaches StateChanged, which passes the bytes to setEcho on the
 * UI thread. For loaded devices nothing is sent; changed files that match a fixed name list can
 * instead be exported to an uncompressed zip. Calibrate must run first, because almost every other
 * member reads _currentUsParams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;

using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace com.zalrenex.welrilio.view
{
    public class CCalibrate : ICCalibrate, IStateChangeListener
    {
        /// <summary>
        /// Passed into every echo and write action this class builds, so it takes effect on the
        /// next action launched after setUseAutoPower.
        /// </summary>
        private bool autoPower = false;
        private bool _isRadar = false;

        /// <summary>
        /// Parameter set being edited. The wrapper methods below read it directly, so before
        /// Calibrate runs they either throw or fall back to their catch value.
        /// </summary>
        private IUsCapabilities _currentUsParams;
        private IVCalibrate _view;
        /// <summary>
        /// Set by Calibrate and cleared by setEcho only after an echo that parsed and is not in
        /// error, so the view is rebuilt from each echo until one succeeds.
        /// </summary>
        private bool _firstEcho = false;
        /// <summary>
        /// Optional second parameter set from the three-argument Calibrate. While it is non-null,
        /// setEcho applies incoming echoes to it instead of _currentUsParams. Calibrate clears it
        /// when it finishes.
        /// </summary>
        private IUsCapabilities _givenParams = null;
        /// <summary>
        /// Baseline cloned when the dialog opens. It is used for change detection in both save
        /// paths and as the source of values restored on cancel.
        /// </summary>
        protected IUsCapabilities _save;
        /// <summary>
        /// Becomes true once a write action has been launched during this session. The cancel
        /// branch restores the device only when it is set.
        /// </summary>
        protected bool _hasDoneSave = false;
        private EchoInfo _currentEcho = null;
        /// <summary>
        /// When false, saveParams launches no writes. StateChanged sets it back to true when a
        /// sensor-state result shows the sensor is not recording.
        /// </summary>
        protected bool _canModify = true;

        public void setUseAutoPower(bool useit)
        {
            autoPower = useit;
        }

        /// <summary>
        /// Creates the view once and gives it fixed lists and a default maximum of 1000 points.
        /// setParams later replaces the maximum with the sensor's own value.
        /// </summary>
        public IVCalibrate getView()
        {
            if (_view == null)
            {
                _view = ViewServices.getInstance().GetCalibrate();
                _view.setTypesIntegrationsValues(new int[] { 0, 1, 2 });
                _view.setEchoFilterTypeValues(new int[] { 0, 1, 2 });
                _view.setMaxPointNumber(1000);
            }

            return _view;
        }

        /// <summary>
        /// Same as the three-argument overload without an alternative parameter set.
        /// </summary>
        public void Calibrate(IUsCapabilities usParams, bool canModify)
        {
            Calibrate(usParams, null, canModify);
        }

        public void Calibrate(IUsCapabilities usParams, IUsCapabilities newValues, bool canModify)
        {
            _canModify = canModify;

            // _isRadar is captured here, before setParams reads it to choose the power version.
            _currentUsParams = usParams;
            _isRadar = usParams.isRadar();
            _givenParams = newValues;
            _firstEcho = true;
            // setParams runs before the clone, so _save holds the parameters as shown when the
            // dialog opens. Any reset that setParams later applies on the first echo therefore
            // counts as a change against _save.
            this.setParams(usParams, null);
            _hasDoneSave = false;
            _save = _currentUsParams.clone();
            _currentEcho = null;

            // A true result takes the store path below. Any other result takes the else branch,
            // which may write the baseline back.
            if (getView().ShowCalibrate())
            {
                try
                {
                    // Both calibration date keys are stamped only when the device reports a UI
                    // version above 0. The cast requires the concrete USCapabilities type.
                    if (_currentUsParams.getDevice().getUiVersion() > 0)
                    {
                        ((USCapabilities)_currentUsParams).setValue("DateEtalonnage", DateTime.Now);
                        ((USCapabilities)_currentUsParams).setValue("calibrationDate", DateTime.Now);
                    }

                    // Copies the view values into _currentUsParams. For live devices it may also
                    // launch a write without asking for a new echo. For loaded devices it returns
                    // right after copying.
                    saveParams(false);

                    IActionParameters p;
                    if (_currentUsParams.getDevice().isLoadedDevice())
                    {
                        bool don = false;
                        // Same view copy and echo-filter merge as in saveParams. It is repeated
                        // here so that the comparison below sees the final values.
                        _currentUsParams.fromDictionary(_view.getParams());
                        if (hasEchoFilter())
                        {
                            if (_currentEcho != null)
                            {
                                byte[] echoFilter = _view.getEchoFilter();
                                // An empty filter is kept as it is. Example: a 500-byte filter
                                // with getNombrePoints 1000 is resampled by the view first; if it
                                // is still not 1000 long, it is copied into a 1000-byte array, so
                                // the tail is zero-filled (or extra bytes are cut off).
                                if (echoFilter.Length != 0 && echoFilter.Length != _currentUsParams.getNombrePoints())
                                {
                                    _view.resample();
                                    echoFilter = _view.getEchoFilter();
                                    if (echoFilter.Length != _currentUsParams.getNombrePoints())
                                    {
                                        byte[] newFilter = new byte[_currentUsParams.getNombrePoints()];
                                        Array.Copy(echoFilter, newFilter, echoFilter.Length < newFilter.Length ? echoFilter.Length : newFilter.Length);
                                        echoFilter = newFilter;
                                    }
                                }

                                // Computed before setEchoFilter overwrites the stored filter, so
                                // it compares the old filter with the new one.
                                bool changed = ByteUtilities.BytesAreDifferent(_currentUsParams.getEchoFilter(), echoFilter);
                                _currentUsParams.setLastCalibrationEcho(getCurrentEcho().getFrame());
                                _currentUsParams.setEchoFilter(echoFilter);
                                _currentUsParams.setFakeEchoFilter(_currentEcho.getFakeEchoFilter());

                                // A changed, non-empty filter moves the filter type from 0 to 2.
                                // Any other type is left as it is.
                                if (changed && _currentUsParams.getEchoFilterType() == 0 && echoFilter != null && echoFilter.Length != 0)
                                    _currentUsParams.setEchoFilterType(2);
                            }
                        }

                        // The export is considered when any of these holds: the parameters differ
                        // from the baseline; the echo's point count differs; the stored pulse
                        // number differs from the echo's; or HauteurCapteur exceeds the computed
                        // maximum by more than 5%. For example, with a computed maximum of 10000,
                        // a height of 10501 triggers it and 10500 does not.
                        if (!_save.Equals(_currentUsParams, true)
                            || _currentEcho.getNbPoints() != _currentUsParams.getNombrePoints()
                            || (_currentUsParams.getHauteurCapteur() > _currentUsParams.calculateMaxHeight(_currentEcho.getNbPoints(), (int)_currentEcho.getResolution()) * 1.05)
                            || _currentUsParams.getIntValue("pulseNumber") != _currentEcho.getNbPulses())
                        {
                            // Only changed files whose absolute name matches one of these entries,
                            // ignoring case, trigger the export and go into the zip.
                            string[] expectedDiff = new string[] { "/SYSTEM/us.ini", "/SYSTEM/data.ini", ((USCapabilities)_currentUsParams).getEchoFileName(false), ((USCapabilities)_currentUsParams).getFakeEchoFileName(false), "us.struct", "calc.struct", "/SYSTEM/radar.ini", "/sys.ijsz" };
                            MemoryFile[] files = _currentUsParams.getDevice().changedFiles();
                            if (files != null && files.Length != 0)
                            {
                                // Each changed file is logged, and then every entry from start
                                // onward is grouped under one header entry.
                                int start = TemplateReadingInfo.LIST.Count;
                                foreach (MemoryFile f in files)
                                {
                                    TemplateReadingInfo.AddInfo("Diff Files", f.getFullName(), f.getFullName());
                                }
                                TemplateReadingInfo.GroupFrom(start, 0, TemplateReadingInfo.AddInfo("Calibrate Diff Files", "", "Files differents"));

                                // Both loops stop at the first match, because only the fact of a
                                // match matters here.
                                for (int i = 0; i < files.Length && !don; i++)
                                {
                                    for (int j = 0; j < expectedDiff.Length && !don; j++)
                                    {
                                        if (string.Equals(expectedDiff[j], files[i].getAbsoluteName(), StringComparison.OrdinalIgnoreCase))
                                            don = true;
                                    }
                                }
                            }

                            if (don)
                            {
                                SaveFileDialog sfd = new SaveFileDialog();
                                sfd.AddExtension = true;
                                sfd.CheckPathExists = true;
                                sfd.OverwritePrompt = true;
                                sfd.ValidateNames = true;
                                // The proposed file name carries the device id, so exports from
                                // different sensors do not collide by default.
                                sfd.FileName = "m_cfg_" + _currentUsParams.getDevice().getDeviceId() + ".zip";
                                sfd.Filter = "zip config|*.zip";
                                sfd.Title = TranslationManager.Default.t("CCalibrate_SaveLoadedSensor_Title");
                                if (sfd.ShowDialog() == DialogResult.OK)
                                {
                                    ZipOutputStream zos = new ZipOutputStream(File.Create(sfd.FileName));
                                    // Level 0 together with Stored entries writes the content
                                    // uncompressed. The entry size is set before PutNextEntry, and
                                    // Zip64 is off.
                                    zos.SetLevel(0);
                                    zos.UseZip64 = UseZip64.Off;

                                    for (int i = 0; i < files.Length; i++)
                                    {
                                        bool saveIt = false;
                                        for (int j = 0; j < expectedDiff.Length && !saveIt; j++)
                                        {
                                            if (string.Equals(expectedDiff[j], files[i].getAbsoluteName(), StringComparison.OrdinalIgnoreCase))
                                                saveIt = true;
                                        }
                                        // Matching files with null or empty content are left out
                                        // of the archive.
                                        if (saveIt && files[i].getContent() != null && files[i].getContent().Length != 0)
                                        {
                                            ZipEntry ze = new ZipEntry(ZipEntry.CleanName(files[i].getFullName()));
                                            ze.DateTime = DateTime.Now;
                                            ze.Size = files[i].getContent().Length;
                                            ze.CompressionMethod = CompressionMethod.Stored;
                                            zos.PutNextEntry(ze);
                                            zos.Write(files[i].getContent(), 0, files[i].getContent().Length);
                                            zos.CloseEntry();
                                        }
                                    }
                                    // Makes Close also close the FileStream opened by File.Create.
                                    zos.IsStreamOwner = true;
                                    zos.Close();
                                    FormsUtilities.OpenWithShell(Path.GetDirectoryName(sfd.FileName));
                                }
                            }
                        }
                        // The message appears when no changed file matched. If a match was found
                        // but the dialog was cancelled, no message is shown.
                        if (!don)
                        {
                            MessageBox.Show("No Modifications !");
                        }
                        // Loaded devices leave here, so they skip the device write below and the
                        // _givenParams reset at the end of the method.
                        return;
                    }


                    // Live devices get a parameter action for the system file, tagged with this
                    // controller. The device is then written locally whether or not an action was
                    // built.
                    p = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, _currentUsParams.getDevice(), new string[] { "/sys.ijsz" }, true).setTag(this);
                    if (p != null)
                    {
                        CommunicationServices.getInstance().LaunchAction(p);
                        _hasDoneSave = true;
                    }
                    DeviceUtilities.WriteDevice(_currentUsParams.getDevice(), true);
                }
                catch (Exception ex)
                {
                    // Failures on the store path are only traced. The dialog has already closed at
                    // this point.
                    Trace.TraceError("CCalibrate setEcho 2 : {0} \n{1}", ex, ex.StackTrace);
                }
            }
            else
            {
                try
                {
                    // For loaded devices, a cancel leaves everything as it is.
                    if (isLoadedFromDisk())
                    {
                        return;
                    }
                    bool changedOthers = false, changedEch = false;
                    // The baseline is compared against the current values, and the filters are
                    // compared only if either side has one.
                    changedOthers = !_save.Equals(_currentUsParams, true);
                    if (_currentUsParams.hasEchoFilter() || _save.hasEchoFilter())
                    {
                        changedEch = ByteUtilities.BytesAreDifferent(_save.getEchoFilter(), _currentUsParams.getEchoFilter());
                    }
                    if (_canModify)
                    {
                        // Restoring is needed only if a write was launched during the session, for
                        // example by an earlier saveParams call. It loads the _save values back
                        // into _currentUsParams and sends them, including the echo filter only
                        // when that differs.
                        if (_hasDoneSave)
                        {
                            if (changedOthers || changedEch)
                            {
                                _currentUsParams.fromDictionary(_save.toDictionary());
                                IActionParameters action = CommunicationServices.getInstance().LaunchWriteUsParamsAction(_currentUsParams, changedEch, true).setTag(this);
                                if (action != null)
                                {
                                    CommunicationServices.getInstance().LaunchAction(action);
                                    _hasDoneSave = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("CCalibrate setEcho 0 : {0} \n{1}", ex, ex.StackTrace);
                }
            }
            // Later setEcho calls then apply echoes to _currentUsParams again.
            _givenParams = null;
        }

        /// <summary>
        /// get current echo, and refreshes the view.
        /// </summary>
        public void getEcho()
        {
            // Loaded devices use the last calibration echo kept in the parameters, and fall back
            // to the last echo read from device storage. A null result still reaches setEcho.
            byte[] echo = null;
            if (_currentUsParams.getDevice().isLoadedDevice())
            {
                byte[] val = _currentUsParams.getLastCalibrationEcho();
                // The assignment inside the condition keeps the stored echo, which is why the
                // branch body is empty.
                if (val != null && (echo = val).Length != 0)
                {
                }
                else
                {
                    Doublet<DateTime, byte[]> di = DeviceUtilities.ReadLastEcho(_currentUsParams.getDevice());
                    if (di != null)
                    {
                        echo = di.Value;
                    }
                }
                setEcho(echo);
                return;
            }
            // The listener is registered before the launch so that the GetEcho completion reaches
            // StateChanged.
            CommunicationManager.Instance.addStateChangeListener(this);
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_GetEcho(_currentUsParams, autoPower));
        }

        /// <summary>
        /// Removes the sensor's correction offset. For example, an echo value of 120 with an offset
        /// of 20 gives 100. Any exception returns the raw value.
        /// </summary>
        public int calculateValue(int echoValue)
        {
            try
            {
                return echoValue - _currentUsParams.getCorrectionOffset();
            }
            catch { }
            return echoValue;
        }

        public bool hasEchoFilter()
        {
            return _currentUsParams.hasEchoFilter();
        }

        public IUsCapabilities getUsParams()
        {
            return _currentUsParams;
        }
        /// <summary>
        /// The view is disabled while saving. It is re-enabled here for loaded devices, or in
        /// StateChanged when the launched action ends.
        /// </summary>
        public bool saveParams(bool showCalibrate)
        {
            bool echoChanged = false;
            try
            {
                IVCalibrate principal = getView();
                principal.setEnabled(false);
                _currentUsParams.fromDictionary(_view.getParams());
                if (hasEchoFilter())
                {
                    if (_currentEcho != null)
                    {
                        byte[] echoFilter = _view.getEchoFilter();
                        if (echoFilter.Length != 0 && echoFilter.Length != _currentUsParams.getNombrePoints())
                        {
                            _view.resample();
                            echoFilter = _view.getEchoFilter();
                            if (echoFilter.Length != _currentUsParams.getNombrePoints())
                            {
                                byte[] newFilter = new byte[_currentUsParams.getNombrePoints()];
                                Array.Copy(echoFilter, newFilter, echoFilter.Length < newFilter.Length ? echoFilter.Length : newFilter.Length);
                                echoFilter = newFilter;
                            }
                        }

                        // Old and new filters are compared before the overwrite. The result also
                        // decides below whether the write includes the filter.
                        echoChanged = ByteUtilities.BytesAreDifferent(_currentUsParams.getEchoFilter(), echoFilter);
                        _currentUsParams.setLastCalibrationEcho(getCurrentEcho().getFrame());
                        _currentUsParams.setEchoFilter(echoFilter);
                        _currentUsParams.setFakeEchoFilter(_currentEcho.getFakeEchoFilter());

                        if (echoChanged && _currentUsParams.getEchoFilterType() == 0 && echoFilter != null && echoFilter.Length != 0)
                            _currentUsParams.setEchoFilterType(2);
                    }
                }

                if (_currentUsParams.getDevice().isLoadedDevice())
                {
                    if (showCalibrate)
                        this.getView().valuesUpdated();

                    principal.setEnabled(true);
                    return true;
                }
            }
            catch { }
            // Registered before any launch so that the end of the action re-enables the view and
            // removes the listener.
            CommunicationManager.Instance.addStateChangeListener(this);
            if (_canModify)
            {
                // These are the same change tests as in Calibrate, but the echo-based ones are
                // applied only when an echo exists.
                if (echoChanged
                    || !_save.Equals(_currentUsParams, true)
                    || (_currentEcho != null
                    && (_currentEcho.getNbPoints() != _currentUsParams.getNombrePoints()
                    || (_currentUsParams.getHauteurCapteur() > _currentUsParams.calculateMaxHeight(_currentEcho.getNbPoints(), (int)_currentEcho.getResolution()) * 1.05)
                    || _currentUsParams.getIntValue("pulseNumber") != _currentEcho.getNbPulses())))
                {
                    IActionParameters p;
                    // With showCalibrate set, one combined action writes the parameters and
                    // fetches a fresh echo. Otherwise the parameters are written without a new
                    // echo.
                    if (showCalibrate)
                    {
                        p = CommunicationServices.getInstance().GetAction_WriteParamsActionAndGetEcho(_currentUsParams, echoChanged, autoPower);
                    }
                    else
                    {
                        p = CommunicationServices.getInstance().LaunchWriteUsParamsAction(_currentUsParams, echoChanged, true);
                    }

                    if (p != null)
                    {
                        p.setTag(this);
                        CommunicationServices.getInstance().LaunchAction(p);
                        _hasDoneSave = true;
                    }
                }
                else if (showCalibrate)
                {
                    // Nothing changed, so only a new echo is requested so the view can refresh.
                    CommunicationServices.getInstance().LaunchAction(new GetEcho(_isRadar, _currentUsParams.getUsFileName(), autoPower));
                }
            }
            else if (showCalibrate)
            {
                CommunicationServices.getInstance().LaunchAction(new GetEcho(_isRadar, _currentUsParams.getUsFileName(), autoPower));
            }

            return true;
        }

        public EchoInfo getCurrentEcho()
        {
            return _currentEcho;
        }

        /// <summary>
        /// Returns -1 on any exception, which includes being called before Calibrate. The wrappers
        /// below follow the same rule.
        /// </summary>
        public int calculateMaxHeight(int nombrePoints, int resolution)
        {
            try
            {
                return _currentUsParams.calculateMaxHeight(nombrePoints, resolution);
            }
            catch { }
            return -1;
        }

        public int calculateNbPoints(int hauteurCapteur, int resolution)
        {
            try
            {
                return _currentUsParams.calculateNbPoints(hauteurCapteur, resolution);
            }
            catch { }
            return -1;
        }

        public int getValidNbPoints(int nbPoints)
        {
            try
            {
                return _currentUsParams.getValidNbPoints(nbPoints);
            }
            catch { }
            return -1;
        }

        public int calculateResolution(int hauteurCapteur)
        {
            try
            {
                return _currentUsParams.calculateResolution(hauteurCapteur);
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Unlike the wrappers above, there is no catch here, so exceptions reach the caller.
        /// </summary>
        public int getPuissanceFromPower(int value, int version)
        {
            return _currentUsParams.getPuissanceFromPower(value, version);
        }

        public int getPulsesFromPower(int value, int version)
        {
            return _currentUsParams.getPulsesFromPower(value, version);
        }

        public bool getCanModify()
        {
            return _canModify;
        }

        public Dictionary<string, object> getParamsDefaults()
        {
            return _currentUsParams.getParamsDefaults();
        }

        public IDictionary<string, object> getParams()
        {
            return _currentUsParams.toDictionary();
        }

        /// <summary>
        /// Binds this controller to the view and picks the power version, which defaults to 1.
        /// Non-radar sensors with more than one simple power version use the highest version in two
        /// cases. The first is when a new echo's pulse count does not match the parameters, or the
        /// parameters lack real values. The second is when the current voltage and pulse pair has
        /// no exact power in version 1.
        /// </summary>
        private void setParams(IUsCapabilities usParams, EchoInfo echo)
        {
            IVCalibrate principal = getView();
            CCalibrate control = this;
            principal.setController(control);

            int versionPuissance = 1;
            if (usParams.getSimplePowerVersions() > 1 && !_isRadar)
            {
                bool newEcho = false;
                if (echo != null && echo.getPoints() != null && echo.getPoints().Length != 0)
                {
                    newEcho = !(usParams.hasRealValues() && usParams.getIntValue("pulseNumber") == echo.getNbPulses());
                }
                if (newEcho)
                {
                    versionPuissance = usParams.getSimplePowerVersions();

                    // On a new echo, both the sensor parameters and the echo's own parameters are
                    // set to fixed voltage and pulse values, with geometry taken from the echo's
                    // point count and base resolution.
                    Dictionary<string, object> params_new = new Dictionary<string, object>();
                    params_new["voltage"] = 70;
                    params_new["pulseNumber"] = 14;
                    params_new["HauteurCapteur"] = usParams.calculateMaxHeight(echo.getNbPoints(), (int)echo.getBaseResolution());
                    params_new["NombrePoints"] = echo.getNbPoints();
                    params_new["Resolution"] = (int)echo.getBaseResolution();
                    usParams.fromDictionary(params_new);
                    echo.getParams().fromDictionary(params_new);
                }
                else
                {
                    // The value may be stored as a double, which is truncated (70.9 becomes 70).
                    // Any non-numeric value becomes 0.
                    object vObj = usParams.getValue("voltage");
                    if (vObj is double)
                        vObj = (int)(double)vObj;
                    if (!(vObj is int))
                        vObj = 0;

                    object pObj = usParams.getValue("pulseNumber");
                    if (pObj is double)
                        pObj = (int)(double)pObj;
                    if (!(pObj is int))
                        pObj = 0;

                    if (usParams.getPowerFromVoltPulse((int)vObj, (int)pObj, 1, true) < 0)
                    {
                        versionPuissance = usParams.getSimplePowerVersions();
                    }
                }
            }

            // Radar sensors pass -1 in place of a version.
            getView().initialize(_isRadar ? -1 : versionPuissance);
            getView().setResolutionValues(usParams.getResolutionValues());
            getView().setMaxPointNumber(usParams.getMaxPointNumber());

            // The pulse and power lists depend on the chosen version, so they must be set after it
            // is decided.
            _view.setNombreImpulsionsValues(usParams.getPulseNumberValues(versionPuissance));
            _view.setMaxPowerValue(usParams.getPowerValues(versionPuissance).Length);
            _view.setNombreIntegrationsValues(usParams.getIntegrationNumberValues());
            _view.setTreatmentTypeValues(usParams.getTreatmentTypeValues());
            _view.setIsForSolid(usParams.canHaveSolidMeasure() && usParams.isSolidMeasure());

            _view.setCanDefineZero(usParams.canDefineZero());

            getView().setParams(usParams.toDictionary());
            ((IExpertChangeListener)getView()).expertChanged(ControllerServices.getInstance().getApplication().isExpert());
        }

        /// <summary>
        /// The call is posted to the main form only when the view is hidden and the caller is off
        /// the UI thread. Otherwise it runs on the calling thread.
        /// </summary>
        private void setEcho(byte[] echo)
        {
            try
            {
                if (!getView().IsVisible())
                {
                    if (ViewServices.getMainForm().InvokeRequired)
                    {
                        ViewServices.getMainForm().BeginInvoke(new Act<byte[]>(setEcho), new object[] { echo });
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("CCalibrate setEcho 0 : {0} \n{1}", e, e.StackTrace);
            }

            IUsCapabilities use = _givenParams != null ? _givenParams : _currentUsParams;

            if (use != null)
            {
                try
                {
                    // If parsing fails, _currentEcho becomes null and the view still receives it,
                    // which clears the displayed echo.
                    _currentEcho = new EchoInfo(echo, -1);
                    use.updateEchoInfo(_currentEcho);
                    _currentEcho.setSensor(use);
                    _currentEcho.setEchoFilter(use.getEchoFilter(), use.getFakeEchoFilter());
                    use.setLastCalibrationEcho(_currentEcho.getFrame());
                }
                catch (Exception e)
                {
                    _currentEcho = null;
                    Trace.TraceWarning("CCalibrate setEcho Incorrect echo : {0} \n{1}", e, e.StackTrace);
                }

                try
                {
                    if (_firstEcho)
                    {
                        // On the first echo, the view is rebuilt so that point count, resolution
                        // and power version match the echo.
                        setParams(use, _currentEcho);
                    }
                    getView().setEcho(_currentEcho);
                    if (_currentEcho != null && !_currentEcho.isInError())
                        _firstEcho = false;
                }
                catch (Exception e)
                {
                    Trace.TraceError("CCalibrate setEcho 1 : {0} \n{1}", e, e.StackTrace);
                }
            }
        }

        public bool isLoadedFromDisk()
        {
            return _currentUsParams.getDevice().isLoadedDevice();
        }

        /// <summary>
        /// The listener is registered before launching the recording-off action, so its end
        /// re-enables the view and unregisters this controller.
        /// </summary>
        public void DoRecOff()
        {
            CommunicationManager.Instance.addStateChangeListener(this);
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Rec(false, _currentUsParams.getDevice().getDeviceId()));
        }

        /// <summary>
        /// Only the Finished state is posted to the UI thread; other states run on the caller's
        /// thread. When a call is posted, the original call returns early, so the end-of-action
        /// cleanup runs once, on the UI thread.
        /// </summary>
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            if (state == ActionState.Finished)
            {
                if (ViewServices.getMainForm().InvokeRequired)
                {
                    ViewServices.getMainForm().BeginInvoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, ActionState, object>(this.StateChanged), new object[] { com, sensor, action, state, result });
                    return;
                }
            }

            if (state == ActionState.Finished)
            {
                if (action is GetEcho)
                {
                    try
                    {
                        // A non-empty echo is written to device storage before it is shown. Write
                        // errors are ignored.
                        if (result is byte[] && ((byte[])result).Length != 0)
                            DeviceUtilities.WriteEcho(_currentUsParams.getDevice(), (byte[])result, true);
                    }
                    catch { }
                    setEcho(result as byte[]);
                }
                else if (action is SetParams || action is SetBridgeBoxParams)
                {
                    getView().setEnabled(true);
                }
                else if (action is GetSensorState && result is DeviceState)
                {
                    // Used only while editing is disabled. A sensor that reports it is not
                    // recording unlocks editing and refreshes the view's expert state.
                    if (!_canModify)
                    {
                        BaseSensorState ws = ((DeviceState)result).InnerState as BaseSensorState;
                        if (ws != null && !ws.IsRecording)
                        {
                            _canModify = true;
                            ((IExpertChangeListener)getView()).expertChanged(ControllerServices.getInstance().getApplication().isExpert());
                        }
                    }
                }
                else if (action is CompositeActionParameters && result is object[])
                {
                    // Composite results are passed back with this controller as the listener.
                    CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                }
            }

            // Every ended action removes the listener and re-enables the view, so each launch
            // above needs its own registration.
            if (CommunicationManager.IsActionEnded(state))
            {
                CommunicationManager.Instance.removeStateChangeListener(this);
                getView().setEnabled(true);
            }
        }

        public int getSimplePowerVersions()
        {
            return _currentUsParams.getSimplePowerVersions();
        }

        /// <summary>
        /// Returns one entry per 1-based version. For example, with 3 versions the result holds the
        /// power-list lengths of versions 1, 2 and 3. With 1 or fewer versions it holds a single
        /// entry for version 1.
        /// </summary>
        public int[] getPossiblePowers()
        {
            int versions = _currentUsParams.getSimplePowerVersions();
            if (versions <= 1)
                return new int[] { _currentUsParams.getPowerValues(1).Length };

            int[] res = new int[_currentUsParams.getSimplePowerVersions()];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = _currentUsParams.getPowerValues(i + 1).Length;
            }
            return res;
        }

        /// <summary>
        /// Built the same way as getPossiblePowers, but each entry holds the voltage list for that
        /// version.
        /// </summary>
        public int[][] getPossibleVolts()
        {
            int versions = _currentUsParams.getSimplePowerVersions();
            if (versions <= 1)
                return new int[][] { _currentUsParams.getVoltageValues(1) };

            int[][] res = new int[_currentUsParams.getSimplePowerVersions()][];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = _currentUsParams.getVoltageValues(i + 1);
            }
            return res;
        }

        /// <summary>
        /// Built the same way, with the pulse-number list for each version.
        /// </summary>
        public int[][] getPossiblePulseNumbers()
        {
            int versions = _currentUsParams.getSimplePowerVersions();
            if (versions <= 1)
                return new int[][] { _currentUsParams.getPulseNumberValues(1) };

            int[][] res = new int[_currentUsParams.getSimplePowerVersions()][];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = _currentUsParams.getPulseNumberValues(i + 1);
            }
            return res;
        }

        public int getPowerFromVoltPulse(int volt, int pulse, int version, bool exact)
        {
            return _currentUsParams.getPowerFromVoltPulse(volt, pulse, version, exact);
        }

        public string getDeviceSn()
        {
            if (getUsParams() != null && getUsParams().getDevice() != null)
                return getUsParams().getDevice().getDeviceId();
            return null;
        }

        /// <summary>
        /// Returns true only for live V3 devices whose state is known and whose firmware revision
        /// is 20.03 or higher. Loaded devices and devices with unknown state return false.
        /// </summary>
        public bool canDoAutoPower()
        {
            if (getUsParams() != null)
            {
                if (getUsParams().getDevice() != null && !getUsParams().getDevice().isLoadedDevice())
                {
                    if (DeviceInformations.isV3(getUsParams().getDevice().getDeviceId()))
                    {
                        if (getUsParams().getDevice().getDeviceState() != null)
                            return getUsParams().getDevice().getDeviceState().FirmwareRevision >= 20.03m;
                    }
                }
            }

            return false;
        }

        public string getDeviceName()
        {
            if (getUsParams() != null && getUsParams().getDevice() != null)
                return getUsParams().getDevice().getDeviceName();
            return null;
        }
    }
}
