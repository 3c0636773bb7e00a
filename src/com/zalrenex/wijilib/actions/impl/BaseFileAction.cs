/*
 * Moves files between host and sensor: SendFile pushes FileContainers and ReceiveFile pulls one,
 * each running YMODEM in a retry loop that zeroes _wijiCom.Retries, wraps the work in the access
 * point's batchStart/batchStop and suspends link encapsulation, restoring these in finally. Before
 * YMODEM, SendFile may split an RT.flags firmware image into parts plus a JSON manifest, bundle
 * files into a stored zip, or push small files as text and drop those whose CRC the sensor
 * confirms, as the static fields select. Firmware sends end with verifyFirmwareYModem polling and
 * cleanupFirmwareStagingFilesOnDevice. sendV2Config sends a binary radio-config frame checked by
 * getFrame2.
 */
using ICSharpCode.SharpZipLib.Zip;
using com.zalrenex.binary;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.objects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// BaseFileAction class. Called by classes capable of transfering at least 1 file.
    /// </summary>
    public abstract class BaseFileAction : TimerAction
    {
        //commandes de config v2
        private static readonly byte COMMAND_SEND_CONFIG = 129;         //0x81
        /// <summary>
        /// Status byte that sendV2Config requires at offset 10 of the reply; any other value,
        /// including the negative codes from getFrame2, makes it throw.
        /// </summary>
        private static readonly byte COMMAND_SEND_CONFIG_ACK = 6;       //0x06

        /// <summary>
        /// When true, SendFile first checks the crc of each file on the sensor and only sends the files that changed.
        /// </summary>
        public static bool doVsed = false;

        /// <summary>
        /// When true , SendFile chains the crc command after the file send command.
        /// </summary>
        public static bool tryWithcrcIncluded = false;

        /// <summary>
        /// When true , SendFile will try to send the file with ModemY, then have the receiver zip back to have it unpack on reception.
        /// </summary>
        public static bool trySendZipYmodem = false;

        /// <summary>
        /// Duration in ms of the last SendFile call.
        /// </summary>
        public static int lastTimeSendFiles = 0;

        /// <summary>
        /// If !=0 , the next firmware sent will be send in small part of firmwareSendMultiPart length.
        /// </summary>
        public static int firmwareSendMultiPart = 102400;

        /// <summary>
        /// Check a frame returned by the sensor and extract its status byte.
        /// </summary>
        /// <param name="waitedCommand">Command the frame must answer.</param>
        /// <param name="datas">Received frame.</param>
        /// <returns>Status byte of the frame, or a negative value if the frame is invalid.</returns>
        protected int getFrame2(int waitedCommand, byte[] datas)
        {

            // A missing frame or one under 11 bytes yields -100, while a frame that is long enough
            // but malformed yields -1, so callers can tell a short read from a wrong answer.
            // Layout checked: byte 0 must be 2, the sensor id is read from offset 1, byte 9 echoes
            // the command and byte 10 carries the status. Example: an 11-byte frame with [0]=2,
            // [9]=129, [10]=6 and a matching id returns 6.
            if (datas == null)
                return -100;
            int size = datas.Length;
            if (size < 11)
                return -100;

            if (datas[0] != 2)
                return -1;

            if (datas[9] != waitedCommand)
            {
                return -1;
            }

            // A reply carrying another sensor's id is rejected; the id comparison ignores case.
            if (!_sensorName.Equals(Utilities.getIdCapteur(datas, 1), StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }

            return datas[10];
        }

        /// <summary>
        /// Maps a radio.bin path to the type byte sent by sendV2Config; any name not ending in
        /// radio.bin returns -1. Tests run in order and the first matching folder wins, e.g.
        /// "cfg/parameters/radio/LoRa/radio.bin" gives 2 and a radio.bin outside these five folders
        /// gives -1.
        /// </summary>
        protected int isV2Config(FileContainer file)
        {

            if (!file.Filename.EndsWith("radio.bin"))
                return -1;

            if (file.Filename.Contains("parameters/radio/V2"))
                return 1;

            if (file.Filename.Contains("parameters/radio/LoRa"))
                return 2;

            if (file.Filename.Contains("parameters/radio/ULP"))
                return 3;

            if (file.Filename.Contains("parameters/sigfox/ULP"))
                return 4;

            if (file.Filename.Contains("parameters/radio/LTE900"))
                return 5;

            return -1;
        }

        // Support config V2
        /// <summary>
        /// Transfer a V2 configuration file to a sensor.
        /// </summary>
        /// <param name="file">File to transfer</param>
        /// <returns>True if transfer was successfull.</returns>
        protected bool sendV2Config(FileContainer file)
        {
            int type = isV2Config(file);

            // Only the five known radio.bin locations are sent; other files return false without
            // any traffic.
            if (type < 0)
            {
                return false;
            }

            // Empty content also returns false; once a frame is sent, a bad answer throws instead
            // of returning false.
            if ((file == null) || (file.getArray() == null) || (file.getArray().Length == 0))
            {
                return false;
            }

            // Frame is [command][type][payload]; the copy destination Length - payload length is
            // always 2. Example: a 100-byte file gives a 102-byte frame with the payload at
            // offsets 2 to 101.
            byte[] cmdToSend = new byte[file.getArray().Length + 2];
            cmdToSend[0] = COMMAND_SEND_CONFIG;
            cmdToSend[1] = (byte)type;
            Array.Copy(file.getArray(), 0, cmdToSend, cmdToSend.Length - file.getArray().Length, file.getArray().Length);
            // The reply is validated by getFrame2 against the same command byte, so a frame from
            // another sensor or for another command counts as a failure.
            var resultFrame = _wijiCom.SendAndGetResult(cmdToSend, _wijiCom.ComTimeout, _wijiCom.Retries, null, 1, false);
            if (this.getFrame2(COMMAND_SEND_CONFIG, resultFrame) != COMMAND_SEND_CONFIG_ACK)
            {
                throw _wijiCom.ExceptionFactory.getCommandException("mock SendConfigError");
            }

            return true;
        }

        internal void SendFile(FileContainer file)
        {
            // Wraps the single file so it goes through the same validation, retry and cleanup path
            // as a list.
            List<FileContainer> lst = new List<FileContainer>();
            lst.Add(file);

            SendFile(lst);
        }

        internal void SendFile(List<FileContainer> l)
        {
            // Stops any running command process on the sensor before the transfer takes over the
            // link.
            softKillProcesses("Kill SendFile", true, ProcessInfo.PROCESS_TYPE.COMMAND);

            // Index of the JSON manifest inside l when a firmware image was split into parts; only
            // its being non-negative is tested later.
            int deviceSideMultipartIndex = -1;
            // Position of an RT.flags file in l; non-negative selects the firmware path, and it is
            // reset to -1 once the image has been split.
            int deviceSideNewestIndex = -1;
            FileContainer deviceSideNewestFile = null;

            if (l == null
                || l.Count == 0)
            {
                throw new ArgumentNullException();
            }

            // Without a directory interpreter the sensor has a flat namespace, so each name is cut
            // to its last segment, e.g. "cfg/a/b.txt" becomes "b.txt". The caller's FileContainer
            // objects are modified in place.
            bool hasDirInterpreter =  ((getCurrentLanguage().getDirectoryInterpreter() != null) && getCurrentLanguage().getDirectoryInterpreter().hasDirectories());

            //try to cleanup filenames in case they were broken by a client
            for (int i = 0; i < l.Count; i++) //first one extract filename instead of full path on the computer
            {
                var f = l[i];
                if(f  == null)
                    throw new ArgumentNullException();

                if (string.IsNullOrEmpty(f.Filename))
                {
                    throw new ArgumentException("files[i].Filename cannot be null"); //filename is required
                }

                if (f.Stream == null)
                {
                    throw new ArgumentException("files[i].Stream cannot be null"); //data is required
                }

                if(!hasDirInterpreter)
                {
                    if(f.Filename.IndexOf(@"/")>=0)
                        f.Filename = f.Filename.Substring(f.Filename.LastIndexOf(@"/") + 1);
                }
                // Exact, case-sensitive match on the stripped name marks the firmware image.
                if (string.Equals("RT.flags", f.Filename))
                {
                    deviceSideNewestIndex = i;
                    deviceSideNewestFile = f;
                }
            }

            // A firmware image must be sent on its own.
            if (deviceSideNewestIndex >= 0 && l.Count > 1)
            {
                throw new ArgumentException("Giving a file list including a RT.flags file with other file is not supported");
            }

            // Several files in one transfer need the wildcard YMODEM command, so languages without
            // it accept one file per call.
            if(l.Count > 1 &&  !this.getCurrentLanguage().canUseYModemWildCard())
                throw new ArgumentException("Giving a file list currently not supported for this sensor , please send files one by one with SendFile( FileContainer file)");

            int nbretries = 0;
            int startSendTime = Environment.TickCount;
            // Kept for the final trace, because l shrinks as files are confirmed or removed.
            int initialFileCount = l.Count;

            // Avoid infinite retries on YMODEM transfer.
            int initialRetries = _wijiCom.Retries;
            // Inner sends must not retry on their own; the do/while below owns the retry count,
            // and the finally block restores the original value.
            _wijiCom.Retries = 0;

            int sendResult = 0;
            codesRetour res = 0;

            Exception ex = null;

            // A null command means the language has no CRC-check upload, which turns the text
            // pre-pass off below.
            String vsedCommand = getCurrentLanguage().getCommand(Commands.sendCrcfile_C);

            bool workWithVsed = BaseFileAction.doVsed && (vsedCommand != null);

            // Chaining the CRC query onto the upload needs THEN chaining, and the zip mode needs
            // AND chaining; each static switch takes effect only when the language supports it.
            bool tryWithcrcIncludedDone = BaseFileAction.tryWithcrcIncluded && this.getCurrentLanguage().canDoChainingCommands(ChainingCommandType.THEN);
            bool trySendZipYmodemDone = BaseFileAction.trySendZipYmodem && this.getCurrentLanguage().canDoChainingCommands(ChainingCommandType.AND);

            if (trySendZipYmodemDone)
            {
                // A zipped bundle is sent as one archive, so the per-file text pre-pass does not
                // apply.
                workWithVsed = false;
            }

            // Passed to SendText as the target name; it becomes null as soon as the access point
            // itself is the sensor being addressed.
            string initialNameConnect = this.getSensorName();
            try
            {
                // Split mode needs an RT.flags file, a positive part size and redirect-out
                // support. Example with 250000 bytes and parts of 102400: part 0 covers 0..102399,
                // part 1 covers 102400..204799, part 2 starts at 204800 with 250000-204800 = 45200
                // bytes, and count 3 stops the loop because 307200 is not below 250000.
                if ((deviceSideNewestIndex >= 0) && (firmwareSendMultiPart > 0) && this.getCurrentLanguage().canDoRedirectOut())
                {
                    //compute number of part
                    byte[] buffer = deviceSideNewestFile.getArray();
                    // When the image has no array, l is left untouched but the flags are still
                    // reset below, so RT.flags is then sent as an ordinary file.
                    if (buffer != null)
                    {
                        l.Clear();
                        System.Text.StringBuilder sb = new System.Text.StringBuilder("{\"files\":[");
                        int count;
                        for (count = 0; ((count * firmwareSendMultiPart) < buffer.Length); count++)
                        {
                            l.Add(new FileContainer("S/1/FirmwareSendMulti" + count.ToString() + ".tmp", new System.IO.MemoryStream(buffer, (count * firmwareSendMultiPart), (((count + 1) * firmwareSendMultiPart) > buffer.Length) ? (buffer.Length - (count * firmwareSendMultiPart)) : firmwareSendMultiPart)));
                            // The manifest and the containers above both name parts as
                            // FirmwareSendMulti<n>.tmp; the two lists are built in step
                            // so the manifest has one entry per part.
                            sb.Append("{\"n\":\"S/1/FirmwareSendMulti" + count.ToString() + ".tmp\",\"d\":\"S/1/FirmwareSendMulti" + count.ToString() + ".tmp\"},");
                        }
                        // Drops the trailing comma so the manifest is valid JSON; with no parts
                        // the text ends in "[" and gives {"files":[]}.
                        if (sb.Length > 0 && sb[sb.Length - 1] == ',')
                            sb.Length--;
                        sb.Append("]}");

                        // The manifest is appended after all parts, so its index equals the part
                        // count.
                        deviceSideMultipartIndex = l.Count;
                        l.Add(new FileContainer("S/1/FirmwareSend.sip_WJ.ffx", new System.IO.MemoryStream(StringUtilities.string2Bytes(sb.ToString()))));

                        // Parts and manifest already present on the device with an identical CRC32
                        // are removed, so a resumed upgrade only resends changed pieces; i-- keeps
                        // the scan aligned after RemoveAt, and a CRC mismatch stops the inner
                        // search and keeps the file.
                        var crcs = this.getDirectoryCrc("new_L", true);
                        if ((crcs != null) && (crcs.Length > 0))
                        {
                            for (int i = 0; i < l.Count; i++)
                            {
                                uint crc32 = ByteUtilities.CRC32_Calc(l[i].getArray());
                                for (int j = 0; j < crcs.Length; j++)
                                {
                                    if (crcs[j].getAbsoluteName().Equals(l[i].Filename))
                                    {
                                        if (crc32 != crcs[j].getCRC32())
                                            break;
                                        l.RemoveAt(i--);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // From here the parts are plain files: the firmware, zip and text pre-pass
                    // paths are all switched off.
                    deviceSideNewestIndex = -1;
                    trySendZipYmodemDone = false;
                    workWithVsed = false;
                }

                if (trySendZipYmodemDone)
                {
                    // The whole list is replaced by one stored archive, which is unpacked on the
                    // sensor after a successful transfer further down.
                    FileContainer fct = getDeviceZip("xw0_.zip", l);
                    l = new List<FileContainer>();
                    l.Add(fct);
                }

                //SEND the files
                do
                {
                    // When the sensor is reached directly, batchStart is sent on each pass; the
                    // matching batchStop is in the finally block.
                    if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                    {
                        initialNameConnect = null;
                        if (this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStart) != null)
                        {
                            this._wijiCom.SendToAccessPoint(this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStart), 500, true, 3);
                        }
                    }

                    if (_wijiCom.isCanceling())
                    {
                        throw _wijiCom.ExceptionFactory.getCanceledException();
                    }

                    //first try with crc check
                    if ((deviceSideNewestIndex < 0) && workWithVsed)
                    {

                        if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                        {
                            // Encapsulation stays suspended for the raw text exchange until the
                            // finally block resets it.
                            this._wijiCom.ComLink.setEncapsulateSuspended(true);
                        }


                        // Holds one whole file; only files under 4096 bytes enter the pre-pass,
                        // larger ones are left for YMODEM.
                        byte[] buffer = new byte[4096];

                        for (int i = 0; i < l.Count; i++)
                        {

                            this.StartStep("Check file " + l[i].Filename);

                            if (_wijiCom.isCanceling())
                            {
                                throw _wijiCom.ExceptionFactory.getCanceledException();
                            }

                            if ((l[i].Stream != null) && (l[i].Stream.Length < 4096))
                            {
                                // The filename form of the command replaces the bare one; with CRC
                                // chaining the File_Crc query is appended after "; " so one reply
                                // carries the CRC.
                                vsedCommand = getCurrentLanguage().getCommand(Commands.sendCrcfile_C, l[i].Filename);
                                if (tryWithcrcIncludedDone)
                                {
                                    vsedCommand = vsedCommand + "; " + getCurrentLanguage().getCommand(Commands.File_Crc, l[i].Filename);
                                }

                                CommandResult res2 = new CommandResult();

                                // Up to three tries; -4 is the result taken as acceptance.
                                // Otherwise a "t" is sent and on the third failure (j = 2) the
                                // sensor is reconnected, throwing if that fails. After three
                                // misses res2 holds the "t" reply, so the file normally ends in
                                // the "Error crc" trace and stays in l.
                                for (int j = 0; j < 3; j++)
                                {

                                    res2 = _wijiCom.ComLink.SendText(initialNameConnect, vsedCommand, false, true, this.getCurrentLanguage().getStandardErrors(), true, 500, false);
                                    if (res2.MessageNumber == -4)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(100);
                                        res2 = _wijiCom.ComLink.SendText(initialNameConnect, "t", true, false, null, true, 100, false, false, false);
                                        Thread.Sleep(100);
                                        System.Diagnostics.Trace.WriteLine("Check file " + i + ", retry: " + j + " filename: " + l[i].Filename + " length: " + l[i].Stream.Length + ".");
                                        if (((j > 1)) && !_wijiCom.connectToSensor(_sensorName, _wijiCom.WaitSensorTime))
                                            throw _wijiCom.ExceptionFactory.getCommandException("Connect with watchdog failed");
                                    }
                                }

                                if (res2.MessageNumber == -4)
                                {
                                    // Only a MemoryStream is rewound; other streams are read from
                                    // their current position.
                                    if (l[i].Stream is MemoryStream)
                                        (l[i].Stream as MemoryStream).Seek(0, SeekOrigin.Begin);

                                    int length = l[i].Stream.Read(buffer, 0, (int)l[i].Stream.Length);
                                    int index = 0;
                                    // Sends at most 512 bytes per text chunk, one character per
                                    // byte through the 8-bit encoding. Example: 1300 bytes go as
                                    // 512, 512 and 276, the loop ending when index 1024 plus 276
                                    // reaches 1300. An empty file sends one empty chunk.
                                    int lenght = (512 < length) ? 512 : length;

                                    do
                                    {
                                        res2 = _wijiCom.ComLink.SendText(initialNameConnect, StringUtilities.get8BitEncoding().GetString(buffer, index, lenght), false, true, null, false, 2000, false, false, false);
                                        Thread.Sleep(20);
                                        if ((index + lenght) >= length)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            index += lenght;
                                            lenght = (512 < (length - index)) ? 512 : (length - index);
                                        }

                                    } while (true);

                                    bool ok = false;

                                    // Ends the upload with the bare command, up to three times;
                                    // results 0 or 1, or a 0 from an empty poll, count as
                                    // completed. On the third miss the sensor is reconnected only
                                    // when a target name is still in use.
                                    for (int j = 0; j < 3; j++)
                                    {
                                        Thread.Sleep(100);
                                        res2 = _wijiCom.ComLink.SendText(initialNameConnect, getCurrentLanguage().getCommand(Commands.sendCrcfile_C), true, false, new string[] { getCurrentLanguage().getError(ErrorsMessages.NoData) }, true, 500, false, false, false);
                                        if ((res2.MessageNumber == 0) || (res2.MessageNumber == 1))
                                        {
                                            ok = true;
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(100);
                                            res2 = _wijiCom.SendAndGetResult("", 100, true);
                                            if (res2.MessageNumber == 0)
                                            {
                                                ok = true;
                                                break;
                                            }

                                            Trace.TraceWarning("Chunk sent to device without CRC" + j + " filename: " + l[i].Filename + " length: " + l[i].Stream.Length + ".");
                                            if ((j > 1) && (initialNameConnect != null) && !_wijiCom.connectToSensor(_sensorName, _wijiCom.WaitSensorTime))
                                                throw _wijiCom.ExceptionFactory.getCommandException("Connect with watchdog failed");
                                        }
                                    }

                                    if (ok)
                                    {
                                        string strmsg = null;
                                        // With chaining, the CRC text is the part of the reply
                                        // from the last THEN marker on; a marker at position 0 is
                                        // not accepted. Otherwise File_Crc is sent on its own.
                                        if (tryWithcrcIncludedDone)
                                        {
                                            if (res2.ReceivedMessage != null && res2.ReceivedMessage.LastIndexOf(getCurrentLanguage().getCommand(Commands.thenresponse)) > 0)
                                                strmsg = res2.ReceivedMessage.Substring(res2.ReceivedMessage.LastIndexOf(getCurrentLanguage().getCommand(Commands.thenresponse)));
                                        }
                                        else
                                        {
                                            res2 = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.File_Crc, l[i].Filename), 500, true);
                                            if (res2.MessageNumber == 0 && res2.ReceivedMessage != null)
                                            {
                                                strmsg = res2.ReceivedMessage;
                                            }
                                        }
                                        // The reply is split into key/value pairs and the value of
                                        // the first key containing the THEN marker is taken as the
                                        // device CRC.
                                        List<KeyValuePair<String, String>> lstCrc = Utilities.treatCommandResult(getCurrentLanguage().getCommand(Commands.File_Crc, l[i].Filename), strmsg);


                                        //compute crc of what we sent locally
                                        string strCrc = "";
                                        foreach (KeyValuePair<string, string> s in lstCrc)
                                        {
                                            if (s.Key.Contains(getCurrentLanguage().getCommand(Commands.thenresponse)))
                                            {
                                                strCrc = s.Value;
                                                break;
                                            }
                                        }

                                        // An empty CRC or "0" gets one more separate File_Crc
                                        // query after 100 ms before giving up.
                                        if ((strCrc.Length == 0) || (strCrc == "0"))
                                        {
                                            Thread.Sleep(100);
                                            res2 = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.File_Crc, l[i].Filename), 500, true);
                                            if (res2.MessageNumber == 0 && res2.ReceivedMessage != null)
                                            {
                                                strmsg = res2.ReceivedMessage;
                                            }
                                            lstCrc = Utilities.treatCommandResult(getCurrentLanguage().getCommand(Commands.File_Crc, l[i].Filename), strmsg);
                                            foreach (KeyValuePair<string, string> s in lstCrc)
                                            {
                                                if (s.Key.Contains(getCurrentLanguage().getCommand(Commands.thenresponse)))
                                                {
                                                    strCrc = s.Value;
                                                    break;
                                                }
                                            }
                                        }

                                        if (strCrc.Length > 0)
                                        {
                                            // CRC-16 seeded with 0xFFFF over exactly the bytes
                                            // just uploaded; a match with the device value means
                                            // the sensor holds this content, so the file leaves l
                                            // and is not sent by YMODEM.
                                            ushort crc = ByteUtilities.CRC16C_Calc(0xFFFF, buffer, 0, length);

                                            if ((StringUtilities.parseHexValue(strCrc, 2, 4) == crc))
                                            {
                                                l.RemoveAt(i--);
                                                continue;   //already sent
                                            }
                                            Trace.TraceWarning("Sensor crc " + strCrc + " filename: "
                                                + l[i].Filename + " length: " + l[i].Stream.Length + ".");
                                        }
                                        else
                                        {
                                            Trace.TraceWarning("No crc ret " + l[i].Filename);
                                        }
                                    }
                                    else
                                    {
                                        Trace.TraceWarning("Error sending to the sensor " + l[i].Filename);
                                    }
                                }
                                else
                                {
                                    Trace.TraceWarning("Error crc for send_C calc: " + l[i].Filename);
                                }
                            }

                        } //end foreach try with crc
                        // Every file was confirmed through text, so the call ends successfully;
                        // the finally block still restores state.
                        if (l.Count == 0)
                        {
                            return;
                        }

                        Thread.Sleep(100);
                        _wijiCom.ComLink.SendText(initialNameConnect, "t", true, false, null, true, 500, false, false, false);
                        Thread.Sleep(50);
                    }

                    // While nbretries + 1 < initialRetries a pass only repeats the text pre-pass.
                    // Example with initialRetries 3: passes 0 and 1 are text-only, pass 2 runs
                    // text then YMODEM, and pass 3 does both again before the loop ends. With vsed
                    // off every pass is a YMODEM attempt, initialRetries + 1 in all.
                    if ((nbretries + 1 < initialRetries) && workWithVsed)//keep 1 retry to work when the sensor does not have the crc opertions
                    {
                        Trace.WriteLine("Retry SendFile with " + l.Count.ToString());

                        nbretries++;
                    }
                    else
                    {
                        if (workWithVsed)
                        {
                            Trace.WriteLine("Final SendFile work try with " + l.Count.ToString());
                        }

                        // One file is named in the command; several use an empty name, relying on
                        // the wildcard form checked at the start.
                        String strCommand = getCurrentLanguage().getCommand(Commands.sendXmodem, (l.Count == 1) ? l[0].Filename : "");



                        // Firmware path: first try to install from a copy already staged on the
                        // device, falling back to YMODEM if that does not finish.
                        if ((deviceSideMultipartIndex >= 0 || deviceSideNewestIndex >= 0))
                        {
                            try
                            {
                                if (getCurrentLanguage().getFirmwareFileName() != null && getCurrentLanguage().getCommand(Commands.sendFirmwareCommand) != null && getCurrentLanguage().getCommand(Commands.File_Crc) != null)
                                {
                                    // CRC-32 is used when the language defines File_Crc32,
                                    // otherwise the CRC-16 query on the firmware file name.
                                    bool crc32Mode = (getCurrentLanguage().getCommand(Commands.File_Crc32) != null);
                                    string strCommand2 = getCurrentLanguage().getCommand((crc32Mode ? Commands.File_Crc32 : Commands.File_Crc), getCurrentLanguage().getFirmwareFileName());

                                    //send command to compare crc (using sendcrc on the device) to have the device compute the crc of the file on the device.
                                    CommandResult res2 = _wijiCom.SendAndGetResult(strCommand2, 10500, true, 1, new string[] { getCurrentLanguage().getError(ErrorsMessages.FileNotFound) });
                                    if (res2.MessageNumber == 0)
                                    {
                                        //compute crc locally
                                        byte[] buffer = deviceSideNewestFile.getArray();
                                        // Holds the CRC-16 first and is replaced by the CRC-32 in
                                        // that mode; a long lets both compare with interpretCrc,
                                        // whose negative result means no CRC was read.
                                        long crc = ByteUtilities.CRC16C_Calc(0xFFFF, buffer, 0, buffer.Length);

                                        if (crc32Mode)
                                        {
                                            crc = ByteUtilities.CRC32_Calc(buffer);
                                        }

                                        //extract crc for desired channel
                                        long crc2 = this.getCurrentLanguage().interpretCrc(res2.ReceivedMessage, crc32Mode);

                                        //compare crc
                                        if ((crc2 >= 0) && (crc == crc2))
                                        {
                                            // try send the file for real
                                            if (this.GetDir(false, "S/1/").getSize("FirmwareSend.piz", true) == buffer.Length)
                                            {
                                                sendResult = _wijiCom.Send(getCurrentLanguage().getCommand(Commands.sendFirmwareCommand, getCurrentLanguage().getFirmwareFileName()), 1000, false, 0, new string[] { "OK", getCurrentLanguage().getMessage(Messages.FirmwareCopy), getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError), getCurrentLanguage().getError(ErrorsMessages.Arguments) });
                                                // A result above 1 is a rejection: probe the sensor,
                                                // reconnect up to twice for 15 s each if it does not
                                                // answer, and retry the command once; a failed probe
                                                // throws.
                                                if (sendResult > 1)
                                                {
                                                    System.Console.WriteLine("SendFirmware rejected, try once to reconnect");
                                                    res2 = _wijiCom.SendAndGetResult("", 1000, true);
                                                    if (res2.MessageNumber < 0)
                                                    {
                                                        System.Console.WriteLine("The firmware command has failed ! Maybe because sensor hangup while reset, try to reconnect.");
                                                        if (!_wijiCom.connectToSensor(_sensorName, 15000, true))
                                                            if (!_wijiCom.connectToSensor(_sensorName, 15000, true))
                                                                throw _wijiCom.ExceptionFactory.getCommandException("SendFile failed " + res + "Error (reconnection problem");
                                                        res2 = _wijiCom.SendAndGetResult("", 1000, true);
                                                    }
                                                    if (res2.MessageNumber == 0)
                                                    {
                                                        //retry
                                                        sendResult = _wijiCom.Send(getCurrentLanguage().getCommand(Commands.sendFirmwareCommand, getCurrentLanguage().getFirmwareFileName()), 1000, false, 0, new string[] { "OK", getCurrentLanguage().getMessage(Messages.FirmwareCopy), getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError), getCurrentLanguage().getError(ErrorsMessages.Arguments) });
                                                    }
                                                    else
                                                        throw _wijiCom.ExceptionFactory.getCommandException("Could not send firmware, SendFirmware rejected");

                                                }
                                                // A negative result or 1 is taken as the copy having
                                                // started, so the copy is verified, staged files are
                                                // deleted and the call returns without YMODEM.
                                                if ((sendResult < 0) || (sendResult == 1))
                                                {
                                                    System.Console.WriteLine("Firmware copy is in progress");
                                                    verifyFirmwareYModem();
                                                    Trace.TraceWarning("Firmware send ok & validated without YMODEM");
                                                    cleanupFirmwareStagingFilesOnDevice();
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception from this attempt, including the reconnect and
                                // verification throws above, is only traced, and the code
                                // continues with YMODEM.
                                Trace.TraceError("Try sendfirmware using sendcrccheck fail", e);
                            }

                            // The optional preprocessing command is sent before the firmware
                            // upload.
                            strCommand = getCurrentLanguage().getCommand(Commands.preProcessFile);
                            if (!String.IsNullOrEmpty(strCommand))
                            {
                                Trace.TraceInformation("About to send with VSED");

                                _wijiCom.Send(strCommand, true, 1);
                            }

                            strCommand = getCurrentLanguage().getCommand(Commands.sendYmodemVsed);

                            // Split firmware is sent as ordinary files, so the wildcard send
                            // command replaces sendYmodemVsed.
                            if (deviceSideMultipartIndex >= 0)
                            {
                                strCommand = getCurrentLanguage().getCommand(Commands.sendXmodem, (l.Count == 1) ? l[0].Filename : "");
                            }
                        }

                        this.StartStep("ModemY sending");
                        bool ok2 = false;

                        int startbegin = Environment.TickCount;

                        // On later passes the sensor is reconnected first; the result is not
                        // checked because the probe below decides.
                        if ((nbretries > 0) && (this._sensorName != null))
                        {
                            this._wijiCom.connectToSensor(this._sensorName, 15000);
                        }

                        // An empty send returning 0 is the sign the sensor is awake; anything else
                        // aborts the call.
                        if (_wijiCom.Send("", true) == 0)
                        {
                            ok2 = true;
                        }

                        if (!ok2)
                        {
                            throw _wijiCom.ExceptionFactory.getCommandException("Sensor on sleep");
                        }

                        System.Console.WriteLine("Ymodem send command: " + DateTime.Now.ToString("HH:mm:ss.fff"));

                        // Waits for the start of the YMODEM exchange; results 1 and 2 go on to the
                        // transfer, and the other values are handled after this block.
                        CommandResult rs = _wijiCom.SendAndGetResult(strCommand, _wijiCom.ComTimeout, false, 0, new string[] { getCurrentLanguage().getMessage(Messages.YModemPutBegin), "BB", getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError), getCurrentLanguage().getError(ErrorsMessages.Arguments) });

                        if (deviceSideNewestIndex >= 0)
                        {
                            Trace.TraceInformation("SendFirmwareVSED returned " + rs.MessageNumber.ToString());
                        }


                        if ((rs.MessageNumber == 1) || (rs.MessageNumber == 2))
                        {
                            sendResult = rs.MessageNumber;
                            // Tells YmodemTx whether the receiver's YMODEM 'C' start request was
                            // already part of this reply.
                            bool intimeRec = rs.ReceivedMessage.EndsWith("C");
                            try
                            {
                                //Then send file over YMODEM TX to the sensor.
                                _wijiCom.YModem.LimitSendFilesTo128BytesPackets = getCurrentLanguage().limitYModemTo128();

                                this.StartStep("Uploading");

                                if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                                {
                                    this._wijiCom.ComLink.setEncapsulateSuspended(true);

                                }

                                System.Console.WriteLine("Ymodem send firmware: " + DateTime.Now.ToString("HH:mm:ss.fff") + " Total time: " + (Environment.TickCount - startbegin) + "ms");
                                _wijiCom.YModem.setEventDispatcher(_wijiCom, _sensorName);
                                if (deviceSideNewestIndex >= 0)
                                {
                                    Trace.TraceInformation("About to send with VSED");
                                }
                                int withoutAck;
                                // After the transfer, withoutAck files are dropped from the front
                                // of l, so the cleanup loop and later passes only see the
                                // remaining ones.
                                res = _wijiCom.YModem.YmodemTx(l, intimeRec, out withoutAck);

                                for (; withoutAck > 0 && l.Count > 0; withoutAck--)
                                {
                                    l.RemoveAt(0);
                                }
                                if (deviceSideNewestIndex >= 0)
                                {
                                    Trace.TraceInformation("Got protocol return");
                                }

                                _wijiCom.YModem.setEventDispatcher(null, null);
                                System.Console.WriteLine("Ymodem result " + res.ToString() + " : " + DateTime.Now.ToString("HH:mm:ss.fff") + " Total time: " + (Environment.TickCount - startbegin) + "ms");

                                if (res == codesRetour.Ok)
                                {
                                    this.StartStep("Applying firmware");

                                    bool ok = true;
                                    // For ordinary files, a "BB" in a failed poll gets the cancel
                                    // sequence and one more poll; a second failure leaves ok
                                    // false. Firmware is verified by polling instead.
                                    if (deviceSideNewestIndex < 0)
                                    {
                                        rs = _wijiCom.SendAndGetResult("", 1000, true, null);

                                        if ((rs.ReceivedMessage.Contains("BB")) && (rs.MessageNumber < 0))
                                        {
                                            this._comLink.Write(WijiCom.Terminal_CAN_SEQ_RETURN);
                                            this._wijiCom.Sleep(100);

                                            rs = _wijiCom.SendAndGetResult("", 1000, true, null);
                                            if (rs.MessageNumber < 0)
                                                ok = false;
                                        }
                                    }
                                    else
                                    {
                                        verifyFirmwareYModem();
                                    }

                                    // After split parts, waits up to 120 s for the sensor, then
                                    // asks it to install from the parts; rejection handling
                                    // mirrors the direct-install path above.
                                    if (ok && deviceSideMultipartIndex >= 0)
                                    {
                                        rs = _wijiCom.SendAndGetResult(" ", 120000, true);
                                        if (rs.MessageNumber == 0)
                                        {
                                            sendResult = _wijiCom.Send(getCurrentLanguage().getCommand(Commands.sendFirmwareCommand, getCurrentLanguage().getFirmwareFileName()), 1000, false, 0, new string[] { "OK", getCurrentLanguage().getMessage(Messages.FirmwareCopy), getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError), getCurrentLanguage().getError(ErrorsMessages.Arguments), "Cette version semble équivalente à la version installée ou non compatible" });
                                            if (sendResult > 1)
                                            {
                                                System.Console.WriteLine("SendFirmware rejected, try once to reconnect");
                                                rs = _wijiCom.SendAndGetResult("", 1000, true);
                                                if (rs.MessageNumber < 0)
                                                {
                                                    System.Console.WriteLine("The firmware command has failed ! Maybe because sensor hangup while reset, try to reconnect.");
                                                    if (!_wijiCom.connectToSensor(_sensorName, 15000, true))
                                                        if (!_wijiCom.connectToSensor(_sensorName, 15000, true))
                                                            throw _wijiCom.ExceptionFactory.getCommandException("SendFile failed " + res + "Error (reconnection problem");
                                                }
                                                rs = _wijiCom.SendAndGetResult("", 1000, true);
                                                if (rs.MessageNumber == 0)
                                                {
                                                    //retry
                                                    sendResult = _wijiCom.Send(getCurrentLanguage().getCommand(Commands.sendFirmwareCommand, getCurrentLanguage().getFirmwareFileName()), 1000, false, 0, new string[] { "OK", getCurrentLanguage().getMessage(Messages.FirmwareCopy), getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError), getCurrentLanguage().getError(ErrorsMessages.Arguments) });
                                                }
                                                else
                                                    throw _wijiCom.ExceptionFactory.getCommandException("Could not send firmware, SendFirmware rejected");

                                            }
                                            // Copy started: verify, delete staging files and
                                            // return. Otherwise staging files are deleted here and
                                            // the ok branch below returns as well.
                                            if ((sendResult < 0) || (sendResult == 1))
                                            {
                                                System.Console.WriteLine("Firmware copy is in progress");
                                                verifyFirmwareYModem();
                                                Trace.TraceWarning("Firmware send ok & validated without YMODEM");
                                                cleanupFirmwareStagingFilesOnDevice();
                                                return;
                                            }
                                            cleanupFirmwareStagingFilesOnDevice();
                                        }
                                    }

                                    if (ok && trySendZipYmodemDone)
                                    {
                                        //uncompress if requested
                                        if (this.getCurrentLanguage().canDoChainingCommands(ChainingCommandType.AND))
                                        {
                                            // Unpacks the archive on the sensor; a failed unzip
                                            // does not return, so the pass counts as failed and
                                            // the loop may retry.
                                            if (_wijiCom.Send("F/unzip /U0,1,T xw0_.zip", 30000, true, this.getCurrentLanguage().getStandardErrors()) == 0)
                                            {
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            if (_wijiCom.Send("F/unzip /U0,1,T  \\tmp\\xw0_.zip", 30000, true, this.getCurrentLanguage().getStandardErrors()) == 0)
                                            {
                                                // The other form unpacks from the tmp folder and
                                                // then removes that folder.
                                                _wijiCom.Send("F/rd tmp", _wijiCom.ComTimeout, true, this.getCurrentLanguage().getStandardErrors());
                                                return;
                                            }
                                        }
                                    }
                                    else if (ok)
                                    {
                                        // Successful send of ordinary files; staging cleanup runs
                                        // here too.
                                        cleanupFirmwareStagingFilesOnDevice();
                                        return;
                                    }
                                }//end of TX SendResult == ok
                                else if ((res == codesRetour.Canceled) || (res == codesRetour.Failed))
                                {
                                    if (deviceSideNewestIndex >= 0)
                                    {
                                        System.Diagnostics.Trace.TraceInformation("Ymodem send fail with result : " + res.ToString());
                                    }

                                    // Probes the sensor state after a failed or cancelled
                                    // transfer. When preProcessFile is undefined, rs still holds
                                    // the start reply (1 or 2), so a start reply of 2 takes the
                                    // bootloader branch.
                                    strCommand = getCurrentLanguage().getCommand(Commands.preProcessFile);
                                    if (!string.IsNullOrEmpty(strCommand))
                                    {
                                        rs = _wijiCom.SendAndGetResult(strCommand, _wijiCom.ComTimeout, true, 1, new string[] { getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError) });
                                    }

                                    // No answer: drop the access point link and reconnect, trying
                                    // twice with 15 s each before throwing.
                                    if (rs.MessageNumber < 0) //not processed
                                    {
                                        if (deviceSideNewestIndex >= 0)
                                        {
                                            System.Diagnostics.Trace.TraceInformation("Ymodem send fail, disconnect and retry, result : " + res.ToString());
                                        }

                                        _wijiCom.DisconnectAccessPoint(true);

                                        int btimer = 30000;
                                        if (!_wijiCom.connectToSensor(_sensorName, btimer / 2, true))
                                        {
                                            if (!_wijiCom.connectToSensor(_sensorName, btimer / 2, true))
                                            {
                                                throw _wijiCom.ExceptionFactory.getCommandException("SendFile failed " + res.ToString() + "Error (reconnection problem");
                                            }
                                        }
                                    }
                                    else if (rs.MessageNumber == 2) //already in bootloader
                                    {
                                        if (deviceSideNewestIndex >= 0)
                                        {
                                            System.Diagnostics.Trace.TraceInformation("Ymodem send fail, already in bootloader, result : " + res.ToString());
                                        }

                                        // Sends the cancel character, plus once more when the
                                        // sensor answers, then repeats after an empty poll, before
                                        // reconnecting the same way as above.
                                        if (_wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.XmodemCancelChar), _wijiCom.ComTimeout, true, 0).MessageNumber == 0)
                                        {
                                            _wijiCom.Send(getCurrentLanguage().getCommand(Commands.XmodemCancelChar), 0, false);
                                        }

                                        if (_wijiCom.SendAndGetResult("", _wijiCom.ComTimeout, true, 2).MessageNumber == 0)
                                        {
                                            _wijiCom.Send(getCurrentLanguage().getCommand(Commands.XmodemCancelChar), 0, false);
                                        }

                                        _wijiCom.DisconnectAccessPoint(true);

                                        int btimer = 30000;
                                        if (!_wijiCom.connectToSensor(_sensorName, btimer / 2, true))
                                        {
                                            if (!_wijiCom.connectToSensor(_sensorName, btimer / 2, true))
                                            {
                                                throw _wijiCom.ExceptionFactory.getCommandException("SendFile failed " + res.ToString() + "Error (reconnection problem");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                // The last caught exception is kept across passes; if no later
                                // pass returns, it becomes the inner exception of the final error.
                                ex = ex1;
                            }

                            //clear current file buffer
                            _comLink.Write(WijiCom.Terminal_CAN_SEQ_RETURN);
                            _wijiCom.Sleep(100);

                            List<string> lstFolders = new System.Collections.Generic.List<string>();
                            foreach (FileContainer fc in l)
                            {
                                // Collects each distinct lower-cased parent folder, e.g.
                                // "S/1/a.bin" gives "s/1"; names with no slash, or one only at
                                // index 0, add nothing.
                                if (fc.Filename.LastIndexOf('/') > 0)
                                {
                                    string str = fc.Filename.Substring(0, fc.Filename.LastIndexOf('/')).ToLowerInvariant();
                                    if (!lstFolders.Contains(str))
                                    {
                                        lstFolders.Add(str);
                                    }
                                }

                                // Each file still in l gets the authenticate command when the
                                // language defines one.
                                if (!String.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.authenticateFile)))
                                {
                                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.authenticateFile, fc.Filename), _wijiCom.ComTimeout, true, 0);
                                }
                            }

                            // Folder maintenance runs once per collected folder, not once per
                            // file.
                            if (!String.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.maintainFolder)) && lstFolders.Count > 0)
                            {
                                foreach (string s in lstFolders)
                                {
                                    _wijiCom.Send(getCurrentLanguage().getCommand(Commands.maintainFolder, s), 1000, true, null);
                                }
                            }

                            if (this._cancel)
                                throw _wijiCom.ExceptionFactory.getCanceledException();
                        }
                        else if ((rs.MessageNumber >= 4) || (rs.MessageNumber <= 0))
                        {
                            this._comLink.Write(WijiCom.Terminal_CAN_SEQ_RETURN);
                            this._wijiCom.Sleep(100);
                        }

                        // Counts a YMODEM pass; together with the vsed-only passes this bounds the
                        // loop at initialRetries + 1 iterations.
                        nbretries++;

                    }
                }
                while (nbretries <= initialRetries);
            }
            finally
            {
                // Runs on success, exception and early return alike, so the retry setting,
                // encapsulation and batch mode are restored.
                _wijiCom.Retries = initialRetries;

                _comLink.setEncapsulateSuspended(false);

                // Records the duration in the static field whatever the outcome.
                lastTimeSendFiles = Environment.TickCount - startSendTime;
                Trace.WriteLine("SendFile with " + initialFileCount.ToString() + " files, in " + (Environment.TickCount - startSendTime).ToString() + " ms");

                if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                {
                    if (this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStop) != null)
                    {
                        this._wijiCom.SendToAccessPoint(this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStop), 500, true, 3);
                    }
                }
            }

            // Every success path returns inside the loop, so reaching this point always ends in an
            // exception: the kept protocol exception first, then a non-Ok YMODEM result after a
            // started transfer, else a generic failure.
            if (ex != null)
            {
                throw _wijiCom.ExceptionFactory.getComException("SendFile failed in protocol", ex);
            }

            if ((sendResult == 1) || (sendResult == 2))
            {
                if (res != codesRetour.Ok)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("SendFile failed in protocol " + res.ToString());
                }
            }

            throw _wijiCom.ExceptionFactory.getCommandException("SendFile failed in protocol issue");
        }

        /// <summary>
        /// Try to remove temporary files staged during firmware upgrade on device (e.g. FirmwareSend.piz).
        /// </summary>
        protected void cleanupFirmwareStagingFilesOnDevice()
        {
            try
            {
                // Falls back to a fixed path when the language gives no firmware file name.
                string firmwareFileStagedPath = getCurrentLanguage().getFirmwareFileName();
                if (string.IsNullOrEmpty(firmwareFileStagedPath))
                {
                    firmwareFileStagedPath = "/fw/firmware.bin";
                }

                Trace.TraceInformation("Cleaning up " + firmwareFileStagedPath);
                // Both deletes are attempted in turn; an exception is traced and not rethrown, so
                // cleanup cannot fail an upgrade that already succeeded.
                _wijiCom.Send("F/del " + firmwareFileStagedPath, true, 1);

                // Delete the temporary archive used for the upgrade as well
                Trace.TraceInformation("Cleaning up FirmwareSend.piz");
                _wijiCom.Send("F/del /fw/FirmwareSend.piz", true, 1);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to cleanup firmware staging files: " + ex.Message);
            }
        }

        /// <summary>
        /// After a YMODEM transfer reports success, the device may still be copying and
        /// verifying the firmware (e.g. FirmwareSend.piz). Poll the sensor until it
        /// responds with the firmware-copy-OK message or an explicit error indicating
        /// the copy has failed.
        /// Uses language messages: Messages.FirmwareCopy, Messages.FirmwareCopyOk,
        /// ErrorsMessages.BadFirmware, ErrorsMessages.FirmwareCopyError.
        /// </summary>
        public void verifyFirmwareYModem()
        {

            // Overall budget for the copy phase is 4 minutes (240000 ms).
            int deadline = Environment.TickCount + (4 * 60 * 1000);
            Trace.TraceInformation("Attendre la verfication du firmware");

            CommandResult rs;

            // Languages without a FirmwareCopy message skip this polling and only do the final
            // poll below.
            if (getCurrentLanguage().getMessage(Messages.FirmwareCopy) != null)
            {
                string opString = "";
                // Success marker is the FirmwareCopyOk message when defined, otherwise the
                // FirmwareCopy message itself.
                string strCopyOk = getCurrentLanguage().getMessage(Messages.FirmwareCopy);
                string strBadFirmware = getCurrentLanguage().getError(ErrorsMessages.FirmwareCopyError);

                if (getCurrentLanguage().getMessage(Messages.FirmwareCopyOk) != null)
                {
                    strCopyOk = getCurrentLanguage().getMessage(Messages.FirmwareCopyOk);
                }

                do
                {
                    rs = _wijiCom.SendAndGetResult("", 1000, true, 0, new string[] { getCurrentLanguage().getError(ErrorsMessages.BadFirmware) });

                    // Replies are appended into one buffer so markers split across polls are still
                    // found.
                    opString += rs.ReceivedMessage;

                    // Stops on the success marker or on any known failure text; a decryption or
                    // integrity failure counts only together with the FirmwareCopy message.
                    if (opString.Contains(strCopyOk)
                        || opString.Contains(getCurrentLanguage().getError(ErrorsMessages.BadFirmware))
                        || opString.Contains(getCurrentLanguage().getError(ErrorsMessages.ExecutionError))
                        || opString.Contains("HWPARAM failed")
                        || (!String.IsNullOrEmpty(strBadFirmware) && opString.Contains(strBadFirmware))
                        || (opString.Contains(getCurrentLanguage().getMessage(Messages.FirmwareCopy)) && opString.Contains("File decryption or integrity failed")))
                    {
                        break;
                    }

                } while ((!opString.Contains("ner la version")) && !_cancel && ETCU.LE(Environment.TickCount, deadline));

                Trace.TraceInformation("PiZ firmware copy (result " + rs.MessageNumber.ToString() + ") (wait : " + (Environment.TickCount - deadline).ToString() + "ms)");

                // Failure texts are checked before the copy message, so an error wins even if the
                // copy had started.
                if (opString.Contains(getCurrentLanguage().getError(ErrorsMessages.BadFirmware)))
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Firmware invalid, reset done (1)");
                }

                if (opString.Contains(getCurrentLanguage().getError(ErrorsMessages.FirmwareCopyError)))
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Firmware invalid, reset retry done  (2)");
                }

                // Without the FirmwareCopy message in the whole buffer the copy never started,
                // which is also an error.
                if (!opString.Contains(getCurrentLanguage().getMessage(Messages.FirmwareCopy)))
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("PiZ firmware not received (3)");
                }

                Trace.TraceInformation(" report on firmware " + getCurrentLanguage().getMessage(Messages.FirmwareCopy) + " : " + opString);
            }

            int startbegin = Environment.TickCount;
            // Final poll with up to 45 s, repeated once unless it returned 0 or -3; BadFirmware is
            // the only expected string, so result 1 means that error.
            rs = _wijiCom.SendAndGetResult("", 45000, true, 0, new string[] { getCurrentLanguage().getError(ErrorsMessages.BadFirmware) });
            if ((rs.MessageNumber != 0) && (rs.MessageNumber != -3))
            {
                rs = _wijiCom.SendAndGetResult("", 45000, true, 0, new string[] { getCurrentLanguage().getError(ErrorsMessages.BadFirmware) });
            }

            Trace.TraceInformation("last poll to firmware WijimanagerCommand with " + rs.MessageNumber.ToString() + ") (wait : " + (Environment.TickCount - startbegin).ToString() + "ms)");

            if (rs.MessageNumber == 1)
            {
                throw _wijiCom.ExceptionFactory.getCommandException("Firmware invalid, reset done (1)");
            }

            // A still negative result means the sensor did not answer, treated as the copy not yet
            // finished.
            if (rs.MessageNumber < 0)
            {
                throw _wijiCom.ExceptionFactory.getCommandException("PiZ firmware copy probably in progress ");
            }

            Trace.TraceInformation("PiZ firmware copy ok !");
        }

        /// <summary>
        /// Create a device side (zip) container from a filename list.
        /// </summary>
        /// <param name="name">Name of the container.</param>
        /// <param name="l">List of file to be sent.</param>
        /// <returns></returns>
        public FileContainer getDeviceZip(string name, List<FileContainer> l)
        {
            // Wraps the archive stream under the given container name.
            return new FileContainer(name, getDeviceZip(l));
        }

        /// <summary>
        /// Create a device side memory stream from a file list.
        /// </summary>
        /// <param name="l">List of file to be sent.</param>
        /// <returns></returns>
        public MemoryStream getDeviceZip(List<FileContainer> l)
        {
            MemoryStream outMemoryStream = new MemoryStream();

            ZipOutputStream zipOutputStream = new ZipOutputStream(outMemoryStream);
            // Level 0 and Stored entries keep bytes uncompressed, and Zip64 off keeps the headers
            // in the basic format.
            zipOutputStream.SetLevel(0);
            zipOutputStream.UseZip64 = UseZip64.Off;

            for (int i = 0; i < l.Count; i++)
            {
                // Null or empty files get no entry, so the archive can hold fewer entries than l.
                if (l[i].getArray() != null && l[i].getArray().Length != 0)
                {
                    // CleanName normalises the path for the archive entry name.
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(l[i].Filename));
                    entry.DateTime = DateTime.Now;
                    entry.Size = l[i].getArray().Length;
                    entry.CompressionMethod = CompressionMethod.Stored;
                    zipOutputStream.PutNextEntry(entry);
                    zipOutputStream.Write(l[i].getArray(), 0, l[i].getArray().Length);
                    zipOutputStream.CloseEntry();

                }
            }

            // With IsStreamOwner false, Close finishes the archive without closing the memory
            // stream, which is returned open.
            zipOutputStream.IsStreamOwner = false;
            zipOutputStream.Close();

            //outMemoryStream is still open to be given to other streams
            return outMemoryStream;
        }

        /// <summary>
        /// Default ReceiveFile method to receive a file from the sensor.
        /// </summary>
        /// <param name="file">File to receive</param>
        /// <returns>Protocol returned code</returns>
        protected int ReceiveFile(FileContainer file)
        {
            // Default call: plain step names and the communication's own retry count.
            return ReceiveFile(file, false, -1);
        }

        /// <summary>
        /// ReceiveFile method to receive a file from the sensor : You can mark step name with file name , use arbitrary retry amout and retreive local device info
        /// </summary>
        /// <param name="file">File to receive</param>
        /// <param name="stepsWithName">If true , use corrrect step names</param>
        /// <param name="retries">if negative use default _wijiCom.retry , else override </param>
        /// <returns>Protocol returned code</returns>
        protected int ReceiveFile(FileContainer file, bool stepsWithName, int retries)
        {

            if (file == null)
                throw new ArgumentNullException();

            if (string.IsNullOrEmpty(file.Filename))
            {
                throw new ArgumentException("file.Filename cannot be null"); //filename is required
            }

            // A missing or empty stream is replaced by a new MemoryStream to receive into.
            if ((file.Stream == null) || (file.Stream.Length == 0))
            {
                file.Stream = new MemoryStream();
            }

            softKillProcesses("ReceiveFile", true, ProcessInfo.PROCESS_TYPE.COMMAND);

            List<FileContainer> l = new List<FileContainer>();
            l.Add(file);

            //init loops
            int nbretries = 0;

            // Negative retries means the current _wijiCom.Retries; inner retries are zeroed and
            // the loop runs retries + 1 times, e.g. 3 tries for 2.
            int initRetries = _wijiCom.Retries;
            if (retries < 0) retries = initRetries;
            _wijiCom.Retries = 0;

            CommandResult rs = default(CommandResult);
            codesRetour res = 0;

            Exception ex = null;

            try
            {
                do
                {
                    if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                    {
                        if (this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStart) != null)
                        {
                            this._wijiCom.SendToAccessPoint(this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStart), 500, true, 3);
                        }
                    }

                    res = 0;
                    // Result and exception are reset each pass, so only the last pass decides the
                    // outcome.
                    ex = null;

                    DeviceState state;
                    // Current sensor state, read to stamp the file with the host and device dates
                    // when it carries them.
                    state = GetSensorState(false, false, false, false, false, false, true);

                    if (state != null && state.InnerState is IDeviceStateDate)
                    {
                        file.ComputerDate = ((IDeviceStateDate)state.InnerState).StateDate;
                        file.DeviceDate = ((IDeviceStateDate)state.InnerState).DeviceDate;
                    }

                    Boolean commHaveBeenAutoSwtiched = false;

                    // An empty send returning 0 shows the channel is reachable; otherwise the call
                    // fails at once without retrying.
                    if (_wijiCom.Send("", true) == 0)
                    {
                        commHaveBeenAutoSwtiched = true;
                    }

                    if (!commHaveBeenAutoSwtiched)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("CommChanelFinding error (1)");
                    }

                    this.StartStep("ModemY receiving" + (stepsWithName ? (" file " + file.Filename) : ""));

                    // Requests the file with a 500 ms wait; 1 starts the download, 2 returns -1
                    // without retry, and 0 or below gets the cancel sequence.
                    rs = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.recvFileXmodem, file.Filename),
                        500, false, getCurrentLanguage().getMessage(Messages.YModemGetBegin),
                        getCurrentLanguage().getError(ErrorsMessages.FileNotFound),
                        getCurrentLanguage().getError(ErrorsMessages.ExecutionError));

                    if (rs.MessageNumber == 1)
                    {
                        // The text after the YModemGetBegin marker, minus a leading ":u", is
                        // handed to YmodemRx.
                        string strBegin = rs.ReceivedMessage.Substring(rs.ReceivedMessage.IndexOf(getCurrentLanguage().getMessage(Messages.YModemGetBegin)) + getCurrentLanguage().getMessage(Messages.YModemGetBegin).Length);

                        if (strBegin.StartsWith(":u"))
                            strBegin = strBegin.Substring(2);

                        try
                        {
                            if (strBegin.Length > 0)
                                Console.WriteLine("Receiving file with size of:" + strBegin.Length.ToString());

                            this.StartStep("Downloading" + (stepsWithName ? (" file " + file.Filename) : ""));
                            if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                            {
                                this._wijiCom.ComLink.setEncapsulateSuspended(true);

                            }

                            _wijiCom.YModem.setEventDispatcher(_wijiCom, _sensorName);
                            res = _wijiCom.YModem.YmodemRx(l, strBegin);
                            _wijiCom.YModem.setEventDispatcher(null, null);

                            if (res == codesRetour.Ok)
                            {
                                _wijiCom.Send("", 1000, true, null);
                                // When the requested container stayed empty but YmodemRx added
                                // others to l, the first non-empty one's stream becomes the
                                // result.
                                if ((file.Stream.Length == 0) && (l.Count > 1))
                                {
                                    for (int i = 1; i < l.Count; i++)
                                    {
                                        if (l[i].Stream.Length > 0)
                                        {
                                            file.Stream = l[i].Stream;
                                            break;
                                        }
                                    }
                                }

                                if ((l.Count > 0) && (file.Stream.Length > 0))
                                {
                                    // Adds the received size to the running byte count kept in
                                    // _wijiCom.
                                    _wijiCom._fileSizeConnect += (int) file.Stream.Length;
                                }
                                return 0;
                            }
                        }
                        catch (Exception e)
                        {
                            ex = e;
                        }

                        this._comLink.Write(WijiCom.Terminal_CAN_SEQ_RETURN);
                        this._wijiCom.Sleep(100);

                        if (this._cancel)
                        {
                            throw this._wijiCom.ExceptionFactory.getCanceledException();
                        }
                    }
                    else if (rs.MessageNumber == 2)
                    {
                        return -1;
                    }
                    else if (rs.MessageNumber <= 0)
                    {
                        this._comLink.Write(WijiCom.Terminal_CAN_SEQ_RETURN);
                        this._wijiCom.Sleep(100);
                    }

                    nbretries++;

                    // Prepares the next pass: a MemoryStream is replaced, a seekable stream is
                    // rewound, and a stream that can do neither ends the loop.
                    if (file.Stream is MemoryStream)
                    {
                        file.Stream = new MemoryStream();
                    }
                    else if (file.Stream.CanSeek)
                    {
                        file.Stream.Seek(0, SeekOrigin.Begin);
                    }
                    else
                    {
                        break;
                    }

                } while (nbretries <= retries);
            }
            finally
            {
                // Restores retries, encapsulation and batch mode on every exit, including the
                // return 0 above.
                _wijiCom.Retries = initRetries;

                _comLink.setEncapsulateSuspended(false);

                if ((_sensorName == null) || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                {
                    if (this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStop) != null)
                    {
                        this._wijiCom.SendToAccessPoint(this._wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.batchStop), 500, true, 3);
                    }
                }
            }


            // After the loop: a caught exception is wrapped first, then a started but failed
            // YMODEM result, else a generic failure.
            if (ex != null)
            {
                throw _wijiCom.ExceptionFactory.getComException("ReceiveFile failed in protocol", ex);
            }

            if ((rs.MessageNumber == 1) && (res != codesRetour.Ok))
            {
                throw _wijiCom.ExceptionFactory.getCommandException("ReceiveFile failed in protocol " + res.ToString());
            }

            throw _wijiCom.ExceptionFactory.getCommandException("ReceiveFile failed");
        }

        /// <summary>
        /// Add steps linked to a YMODEM transfert to the list.
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="nfiles"></param>
        /// <param name="totalPercent"></param>
        /// <param name="receive"></param>
        /// <returns></returns>
        public List<StepInfos> addFilesSteps(List<StepInfos> steps, int nfiles, int totalPercent, bool receive)
        {
            // Two steps per file and attempt: a start step weighted 10 and a YMODEM step weighted
            // totalPercent, each split by integer division. Example with Retries 2, 2 files and
            // 80: 10/3/2 = 1 and 80/3/2 = 13, six steps per file. nfiles 0 adds nothing.
            for (int j = 0; j < nfiles; j++)
                for (int i = 0; i < (_wijiCom.Retries + 1); ++i)
                {
                    steps.Add(new StepInfos(_wijiCom.ComTimeout, 10 / (_wijiCom.Retries + 1) / nfiles, "Begin filetransfer"));
                    steps.Add(new StepInfos(_wijiCom.YModem, totalPercent / (_wijiCom.Retries + 1) / nfiles, receive ? "Receive File" : "Send File"));
                }

            return steps;
        }

        /// <summary>
        /// Add steps linked to a YMODEM transfert to the list.
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="fileNames">Name of the files transfered</param>
        /// <param name="totalPercent"></param>
        /// <param name="receive"></param>
        /// <returns></returns>
        protected List<StepInfos> addFilesStepsWithCounter(List<StepInfos> steps, string[] fileNames, int totalPercent, bool receive)
        {
            // A null or empty name list leaves steps unchanged.
            if (fileNames == null)
                return steps;
            if (fileNames.Length == 0)
                return steps;

            int maxTry = _wijiCom.Retries + 1;
            int nfiles = fileNames.Length;
            for (int numfile = 0; numfile < nfiles; numfile++)
            {
                string curFilename = fileNames[numfile];

                // Label suffix shows the position, e.g. " 2 / 3" for the second of three files.
                string iterInfos = $" {numfile + 1} / {nfiles}";
                for (int i = 0; i < maxTry; ++i)
                {
                    // Floating division keeps the fractions: with Retries 2, two files and 80,
                    // each pair weighs 10/3/2 ≈ 1.667 and 80/3/2 ≈ 13.333.
                    steps.Add(new StepInfos(_wijiCom.ComTimeout, (double)10 / maxTry / nfiles, "Begin filetransfer " + curFilename + iterInfos));
                    steps.Add(new StepInfos(_wijiCom.YModem, (double)totalPercent / maxTry / nfiles, (receive ? "Receive" : "Send") + " file " + curFilename + iterInfos));
                }
            }

            return steps;
        }
    }
}
