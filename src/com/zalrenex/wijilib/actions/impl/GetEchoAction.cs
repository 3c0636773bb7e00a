/*
 * Obtains one echo frame from the sensor as a byte array. If the parameters do not say whether the
 * device is a radar, it looks for a radar peripheral in the board info, reading the sensor state
 * first when none is cached, and picks the radar or ultrasonic command prefix. V3 sensors get a
 * text command tried up to three times. Other sensors get a one-byte binary frame tried up to
 * three times. A missing result, or one shorter than 10 bytes, throws.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class GetEchoAction : BaseAction
    {
        /// <summary>
        /// One-byte request frames and the reply mask for the binary SendAndGetResult; the second
        /// frame is used only for H5B sensors whose FirmwareSoftwareType is 1.
        /// </summary>
        private byte[] _getEchoFrame = new byte[] { 0x80 };
        private byte[] _getEchoFrameM0120 = new byte[] { 0x83 };
        private byte[] _getEchoMask = new byte[] { 0x01 };

        private GetEcho _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            this._parameters = (GetEcho)parameters;
        }

        public override object internalRun()
        {
            byte[] tofreta = null;
            
            DeviceState d = this.WijiCom.getSensorInfoState(_sensorName);
            
            // Null means unspecified and triggers the board-info detection below.
            bool? r = _parameters.isRadar();

            if (!r.HasValue)
            {
                bool radar = false;

                if (d.getBoardInfos() == null)
                    d = this.GetSensorState(false, true, false, false, true, false, false);
                
                if (d.getBoardInfos() != null)
                {
                    bool none;
                    int[] ids = d.getBoardInfos().getPeriphIdsFromStringDesc(new[] { DeviceBoardsInfos.TYPE_RADAR }, 0, out none);
                    if (ids != null && ids.Length > 0)
                        radar = true;
                }
                r = radar;
            }
            
            string getEchoCommand = r.Value ? DeviceBoardsInfos.TYPE_RADAR : DeviceBoardsInfos.TYPE_US;

            if (DeviceInformations.isV3(_sensorName))
            {
                int totry = 3;
                for (int j = 0; j < totry; j++)
                {
                    this.StartStep("Number Of Echo Try = " + (j + 1).ToString());
                    CommandResult cr;

                    // With auto power and firmware 20.02 or later the command gains -b, and a
                    // configured US file adds -a with its name; each variant waits up to 25000 ms.
                    if (_parameters.isAutoPower() && d.FirmwareRevision >= 20.02m)
                        if (!string.IsNullOrEmpty(_parameters.getUsFile()))
                        {
                            cr = this._wijiCom.SendAndGetResult(getEchoCommand + " P US -b -a " + _parameters.getUsFile(), 25000, true);
                        }
                        else
                        {
                            cr = this._wijiCom.SendAndGetResult(getEchoCommand + " P US -b", 25000, true);
                        }
                        
                    else
                        if (!string.IsNullOrEmpty(_parameters.getUsFile()))
                        {
                            cr = this._wijiCom.SendAndGetResult(getEchoCommand + " P US -a " + _parameters.getUsFile(), 25000, true);
                        }
                        else
                        {
                            cr = this._wijiCom.SendAndGetResult(getEchoCommand + " P US", 25000, true);
                        }
                        
                    if (cr.ReceivedMessage != null)
                    {
                        byte checksum = 0;
                        byte[] frame = com.zalrenex.StringUtilities.parseByteArray(cr.ReceivedMessage, 0, cr.ReceivedMessage.Length, true);
                        if (frame != null)
                        {
                            // checksum is a byte, so the sum wraps modulo 256: the frame 0x10,
                            // 0xF0 sums to 0x100 and passes as 0. A frame is accepted on a zero
                            // sum, a null state or firmware older than 19.06.
                            for (int i = 0; i < frame.Length; i++)
                                checksum += frame[i];

                            // vérification sur checksum uniquement pour les firmwares récents sinon
                            // on peut pas garantir que la trame de réponse se termine par un checksum exact
                            if ((checksum & 0xFF) == 0x00 || d == null || d.FirmwareRevision < 19.06m)
                            {
                                // An accepted frame ends the tries; after three failures tofreta
                                // stays null and the check below throws.
                                tofreta = frame;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                int totry = 3;
                for (int j = 0; j < totry; j++)
                {
                    this.StartStep("Number Of Echo Try = " + (j + 1).ToString());
                    
                    byte[] echoFrameToSend = _getEchoFrame;
                    
                    if (getSensorName().StartsWith("H5B") && d != null && d.FirmwareSoftwareType == 1)
                        echoFrameToSend = _getEchoFrameM0120;

                    // Binary request with a 15000 ms timeout and the channel's retry count; a
                    // non-null reply ends the tries.
                    tofreta = _wijiCom.SendAndGetResult(echoFrameToSend, 15000, this._wijiCom.Retries, _getEchoMask, 20, true);
                    
                    if (tofreta != null)
                        break;
                }
            }

            if (tofreta == null || tofreta.Length < 10)
                throw this._wijiCom.ExceptionFactory.getCommandException("No echo find, please enter a correct filter ?");

            
            this.StopSteps();

            return tofreta;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // The passed-in bto is replaced: each step gets 25000 ms times (Retries + 1) times 3,
            // for example 225000 with 2 retries.
            bto = 25000 * (this._wijiCom.Retries + 1) * 3;
            steps.Add(new StepInfos(bto, "Getting some Echo"));
            steps.Add(new StepInfos(bto, "Get Echo Response"));
            steps.Add(new StepInfos(bto, "Convert frame"));
            return steps;
        }
    }
}
