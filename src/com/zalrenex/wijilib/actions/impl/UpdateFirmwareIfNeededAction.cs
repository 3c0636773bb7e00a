/*
 * Sends new firmware to a sensor only when a newer version is available. internalRun reads the
 * device state and looks up firmware in the global list, first for the sensor itself and then by
 * the access point's firmware software type. If the found firmware is newer, it uploads the image
 * through the inherited SendFile and finishes with AfterSendFirmware. getSteps plans progress for
 * the whole update, with one send attempt per allowed retry.
 */
using System.Collections.Generic;
using System.IO;
using com.zalrenex.binary;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib.actions.impl
{
    public class UpdateFirmwareIfNeededAction : SendFileAction
    {
        #region Fields

        protected UpdateFirmwareIfNeeded _params;

        #endregion

        #region Constructors

        public UpdateFirmwareIfNeededAction() : base() { }

        #endregion

        #region Methods

        #region Methods : BaseAction

        public override void setParameters(IActionParameters parameters)
        {
            _params = (UpdateFirmwareIfNeeded)parameters;
            // The base receives null, so the base's own parameter handling is skipped and this
            // class reads everything from _params.
            base.setParameters(null);
        }

        public override object internalRun()
        {
            DeviceState ds = GetSensorState(false, false, false, false, true, false, false);
            FirmwareInfo fi;
            IFirmwareState sensor = ds;

            fi = WijiManager.Instance.GlobalFirmwareList.getFirmware(sensor, true);
            if (fi == null)
                fi = WijiManager.Instance.GlobalFirmwareList.getFirmware(sensor, _wijiCom.GetCurrentAccessPointState().FirmwareSoftwareType, 0, true);

            if (fi != null && fi.isNewerFirmware(sensor))
            {
                var fileContainer = new FileContainer($@"*WIJI~1.BIN", new MemoryStream(fi.GetFirmwareContent()));

                // Stored in the inherited field before SendFile so the base action can refer to
                // the file being sent.
                _fileContainer = fileContainer;
                SendFile(fileContainer);

                AfterSendFirmware(fi, _params.getVerify());
                // Returns the FirmwareInfo after an update, or the device state when no newer
                // firmware was found, so callers can tell the two outcomes apart by type.
                return fi;
            }

            return sensor;
        }

        public override List<StepInfos> getSteps()
        {
            //TimeOut normal
            int bto = _wijiCom.ComTimeout * (_wijiCom.Retries + 1);
            int stepCount = _wijiCom.Retries + 1;
            List<StepInfos> steps = new List<StepInfos>();

            steps.Add(new StepInfos(bto, 10, "Getting device informations"));

            for (int i = 0; i < stepCount; i++)
            {
                // The weights use integer division: with 2 retries, stepCount is 3, so each pair
                // weighs 1 and 11, and the loop totals 36 rather than 40.
                steps.Add(new StepInfos(_wijiCom.ComTimeout, 5 / stepCount, "Sending file informations"));
                steps.Add(new StepInfos(_wijiCom.YModem, 35 / stepCount, "Sending file"));
            }

            steps.Add(new StepInfos(35800, 30, "Installing file"));
            // The verify step is planned when no parameters are set yet, or when verification is
            // requested.
            if (_params == null || _params.getVerify())
                steps.Add(new StepInfos(45000, 30, "Verifying device data"));

            return steps;
        }

        #endregion

        #endregion
    }
}
