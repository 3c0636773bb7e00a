/*
 * Reads a sensor's configuration as a set of in-memory files, by one of two routes chosen by the
 * sensor-name prefix. On the V2 route it sends numbered sub-commands of one base command, unpacks
 * each reply with getFrame3, names the payloads, and then pulls three system files through the
 * base class's file transfer. On the other route the work sits between an optional SDCONFIG on/off
 * command pair. When the language offers CRC and the parameters ask for it, the conf file is
 * merged with the checksum-listed conf files, the official conf files and the icon; otherwise the
 * base GetFileAction run is used. addSteps branches on the same test, so the announced progress
 * steps follow the route actually taken.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary;
using System.IO;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions.impl;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Relies on the base class's transfer helpers (ReceiveFile, GetDir, getFiles, getDirectoryCrc)
    /// and on its _wijiCom link for every exchange with the sensor.
    /// </summary>
    public class V3GetConfigAction : GetFileAction
    {
        /// <summary>
        /// Every sub-command is this base byte followed by a selector from 1 to 5. getFrame3 checks
        /// that byte 15 of each reply echoes this base value.
        /// </summary>
        private static readonly byte BASE_COMMAND = 130;
        private static readonly byte[] COMMAND = new byte[] { BASE_COMMAND, 0 };
        private static readonly byte[] COMMAND1 = new byte[] { BASE_COMMAND, 1 };
        private static readonly byte[] COMMAND2 = new byte[] { BASE_COMMAND, 2 };
        private static readonly byte[] COMMAND3 = new byte[] { BASE_COMMAND, 3 };
        private static readonly byte[] COMMAND4 = new byte[] { BASE_COMMAND, 4 };
        private static readonly byte[] COMMAND5 = new byte[] { BASE_COMMAND, 5 };
        private static readonly byte[] COMMAND_MASK = new byte[] { 0x03 };
        /// <summary>
        /// Shared zero-length result that getFrame3 returns for a rejected frame. Callers treat it
        /// the same as null, as a timeout.
        /// </summary>
        private static readonly byte[] emptybyte = new byte[0];

        /// <summary>
        /// Returns a MemoryFile array on the V2 route. On the other route it returns the merged
        /// array or whatever the base run returns.
        /// </summary>
        public override object internalRun()
        {
            if (isV2Config())
            {
                List<com.zalrenex.MemoryFile> res = new List<com.zalrenex.MemoryFile>();
                byte[] data = null;

                // Each block sends its request, parses the reply and throws the "Timeout" command
                // exception on a null or rejected reply. One failed block therefore aborts the
                // whole V2 read, and nothing collected so far is returned.
                StartStep("GetSdManip");
                byte[] rep = _wijiCom.SendAndGetResult(COMMAND1, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
                data = getFrame3(BASE_COMMAND, rep);
                if (data == null || data.Length == 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Timeout");
                }
                res.Add(new com.zalrenex.MemoryFile("HoConfigSdManip", data));

                if (_sensorName.StartsWith("CTM"))
                {

                    // The level step is started even when the sensor is not a level sensor, so
                    // progress still moves past it.
                    StartStep("GetSdLevel");
                    if (DeviceInformations.isLevelSensor(_sensorName))
                    {
                        rep = _wijiCom.SendAndGetResult(COMMAND2, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
                        data = getFrame3(BASE_COMMAND, rep);
                        if (data == null || data.Length == 0)
                        {
                            throw _wijiCom.ExceptionFactory.getCommandException("Timeout");
                        }
                        res.Add(new com.zalrenex.MemoryFile("HoConfigSdLevel", data));
                    }

                    StartStep("GetSdTest");
                    rep = _wijiCom.SendAndGetResult(COMMAND3, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
                    data = getFrame3(BASE_COMMAND, rep);
                    if (data == null || data.Length == 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("Timeout");
                    }
                    res.Add(new com.zalrenex.MemoryFile("HoConfigSdTest", data));
                }

                // Whether the device has a file system is decided by the current language's
                // directory interpreter, not by the sensor name.
                if (getCurrentLanguage().getDirectoryInterpreter().hasFileSystem())
                {
                    StartStep("GetSdFile");
                    rep = _wijiCom.SendAndGetResult(COMMAND4, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
                    data = getFrame3(BASE_COMMAND, rep);
                    if (data == null || data.Length == 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("Timeout");
                    }
                    res.Add(new com.zalrenex.MemoryFile("HoConfigSdFile", data));
                }

                if (_sensorName.StartsWith("ICTM"))
                {
                    StartStep("GetSdMadc");
                    rep = _wijiCom.SendAndGetResult(COMMAND5, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
                    data = getFrame3(BASE_COMMAND, rep);
                    if (data == null || data.Length == 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("Timeout");
                    }
                    res.Add(new com.zalrenex.MemoryFile("HoConfigSdMadc", data));
                }

                // Unlike the sub-command blocks, a system file that arrives empty is left out
                // instead of raising. The cast below relies on Stream still being the MemoryStream
                // set here.
                FileContainer fileContainer = new FileContainer();
                fileContainer.Filename = "/sys/ver.txt";
                fileContainer.Stream = new MemoryStream();
                ReceiveFile(fileContainer);
                if (fileContainer.Stream.Length > 0)
                {
                    res.Add(new com.zalrenex.MemoryFile(fileContainer.Filename, ((MemoryStream)fileContainer.Stream).ToArray(), _sensorName, fileContainer.ComputerDate, fileContainer.DeviceDate, null));
                }

                fileContainer = new FileContainer();
                fileContainer.Filename = "/sys/icon.b16";
                fileContainer.Stream = new MemoryStream();
                ReceiveFile(fileContainer);
                if (fileContainer.Stream.Length > 0)
                {
                    res.Add(new com.zalrenex.MemoryFile(fileContainer.Filename, ((MemoryStream)fileContainer.Stream).ToArray(), _sensorName, fileContainer.ComputerDate, fileContainer.DeviceDate, null));
                }

                fileContainer = new FileContainer();
                fileContainer.Filename = "/sys/icon.b2";
                fileContainer.Stream = new MemoryStream();
                ReceiveFile(fileContainer);
                if (fileContainer.Stream.Length > 0)
                {
                    res.Add(new com.zalrenex.MemoryFile(fileContainer.Filename, ((MemoryStream)fileContainer.Stream).ToArray(), _sensorName, fileContainer.ComputerDate, fileContainer.DeviceDate, null));
                }

                return res.ToArray();
            }
            else
            {
                // Sent only when the current language defines SDCONFIG, and its reply is not
                // checked.
                if (getCurrentLanguage().getCommand(Languages.Commands.SDCONFIG) != null)
                {
                    ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "SDCONFIG ON");
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Languages.Commands.SDCONFIG), _wijiCom.ComTimeout, true);
                }

                object res = null;
                try
                {
                    // The cast throws InvalidCastException if the parameters are not a
                    // V3GetConfig.
                    bool crc = ((V3GetConfig)_baseParameters).isUseCrc32();
                    if (getCurrentLanguage().getCommand(Languages.Commands.CRC) != null && crc)
                    {
                        string newForlName = null;
                        DirStruct dirConf = GetDir(false, "conf", true);
                        DirStruct dirJournal = GetDir(false, "journal", true);
                        if (dirConf.getFiles().Count > 0)
                        {
                            //Skip if configuration is older than logs
                            if (dirJournal.getFiles().Count == 0 || dirConf.getFiles()[0].getDate() > dirJournal.getFiles()[0].getDate().AddSeconds(-8))
                            {
                                newForlName = "conf";
                            }
                        }
                        if (newForlName != null)
                        {
                            // Fetches the selected directory, the checksum listings of the system
                            // and official conf paths, and the icon, each with a 5000 timeout.
                            MemoryFile[] files = getFiles(new string[] { newForlName }, false, 5000);
                            MemoryFile[] orgFilesConf = getDirectoryCrc(com.zalrenex.DEVUT.SysPath("/conf"), true);
                            MemoryFile[] orgFilesConfOff = getDirectoryCrc(com.zalrenex.DEVUT.SysOffPath("/conf"), true);
                            // The entries known by their checksum take their content as getFiles gives it: the
                            // program's copy of the device's file of that checksum (its cache), else the file read
                            if (orgFilesConf != null && orgFilesConf.Length > 0)
                                orgFilesConf = getFiles(MemoryFile.getPaths(orgFilesConf), false, 5000);
                            if (orgFilesConfOff != null && orgFilesConfOff.Length > 0)
                                orgFilesConfOff = getFiles(MemoryFile.getPaths(orgFilesConfOff), false, 5000);
                            MemoryFile[] orgFilesIcon = getFiles(new string[] { "/sys/icon.b16" }, false, 5000);
                            // Merging happens only when both the conf fetch and the checksum list
                            // are non-empty. Otherwise res stays null and the base run below
                            // supplies the result.
                            if (files != null && files.Length > 0 && orgFilesConf != null && orgFilesConf.Length > 0)
                            {
                                var found = false;
                                // An entry whose absolute name equals the selected directory name
                                // is replaced in place, so it keeps its position in the list.
                                for (int a = 0; a < orgFilesConf.Length; a++)
                                {
                                    if (orgFilesConf[a].getAbsoluteName() == newForlName)
                                    {
                                        orgFilesConf[a] = files[0];
                                        found = true;
                                        res = orgFilesConf;
                                        break;
                                    }
                                }
                                // With no matching entry, the conf file is prepended, giving an
                                // array one longer.
                                if (!found)
                                {
                                    MemoryFile[] newOrgFilesConf = new MemoryFile[orgFilesConf.Length + 1];
                                    Array.Copy(orgFilesConf, 0, newOrgFilesConf, 1, orgFilesConf.Length);
                                    newOrgFilesConf[0] = files[0];
                                    res = orgFilesConf = newOrgFilesConf;
                                    found = true;
                                }
                                //Get Devices Icon
                                if (found && orgFilesIcon != null && orgFilesIcon.Length == 1)
                                {
                                    MemoryFile[] newOrgFilesConf = new MemoryFile[orgFilesConf.Length + 1];
                                    Array.Copy(orgFilesConf, 0, newOrgFilesConf, 1, orgFilesConf.Length);
                                    newOrgFilesConf[0] = orgFilesIcon[0];
                                    res = orgFilesConf = newOrgFilesConf;
                                }
                                //Get Official Files
                                if (found && orgFilesConfOff != null && orgFilesConfOff.Length > 0)
                                {
                                    // Official files go first. Example: official A and B, icon I,
                                    // conf C and others X end up as A, B, I, C, X.
                                    MemoryFile[] newOrgFilesConf = new MemoryFile[orgFilesConf.Length + orgFilesConfOff.Length];
                                    System.Array.Copy(orgFilesConfOff, 0, newOrgFilesConf, 0, orgFilesConfOff.Length);
                                    System.Array.Copy(orgFilesConf, 0, newOrgFilesConf, orgFilesConfOff.Length, orgFilesConf.Length);
                                    res = newOrgFilesConf;
                                }
                            }
                        }
                    }
                    // Covers a missing CRC command, CRC turned off in the parameters, a skipped
                    // conf directory and empty fetches.
                    if (res == null)
                    {
                        res = base.internalRun();
                    }
                }
                finally
                {
                    // Runs whether the try block returned or threw. The off command is sent only
                    // if the language defines it and a fresh connection with ConnectTimeOut
                    // succeeds. Errors here are logged and swallowed, so they cannot replace the
                    // result or the exception already leaving the try block.
                    try
                    {
                        if (getCurrentLanguage().getCommand(Languages.Commands.SDCONFIG_OFF) != null)
                        {
                            ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "SDCONFIG OFF");
                            if (_wijiCom.connectToSensor(_sensorName, ConnectTimeOut))
                            {
                                ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "SDCONFIG OFF");
                                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Languages.Commands.SDCONFIG_OFF), _wijiCom.ComTimeout, true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "Error SDCONFIG_OFF " + e);
                    }
                }
                return res;
            }
        }


        public Boolean isV2Config()
        {
            // These three prefixes select the V2 route in both internalRun and addSteps.
            return getSensorName().StartsWith("YDOC") || getSensorName().StartsWith("YCTD") || getSensorName().StartsWith("YCTM");
        }

        /// <summary>
        /// Accepted frame layout: header byte 3 at offset 0, a 16-bit length at offset 1, the
        /// sensor id from offset 3, a 32-bit value at offset 11, the command at offset 15, and the
        /// payload from offset 17. A null reply or one shorter than 16 bytes gives null; a wrong
        /// header, command or sensor id gives the empty array.
        /// </summary>
        private byte[] getFrame3(int waitedCommand, byte[] datas)
        {
            // The loop body runs at most once, since every path inside it returns or breaks.
            while (datas != null)
            {
                if (datas.Length >= 16)
                {
                    byte header = datas[0];
                    if (header == 3)
                    {
                        int len = com.zalrenex.Utilities.getInt16(datas, 1);
                        // When the length field disagrees with the received size, the array length
                        // wins.
                        if (len + 3 != datas.Length)
                        {
                            len = datas.Length - 3;
                        }
                        byte command = datas[15];
                        if (command != waitedCommand)
                        {
                            return emptybyte;
                        }
                        len = len - 13;
                        string idCapteur = com.zalrenex.Utilities.getIdCapteur(datas, 3);
                        // The sensor id comparison ignores case.
                        if (!_sensorName.Equals(idCapteur, StringComparison.OrdinalIgnoreCase))
                        {
                            return emptybyte;
                        }
                        int number = com.zalrenex.Utilities.getInt32(datas, 3+8);
                        // With a consistent length, the payload is the array length minus 18
                        // bytes. Example: a 30-byte frame with length field 27 gives 27 - 13 = 14,
                        // and 14 - 2 = 12 bytes copied from offsets 17 to 28; byte 29 is not
                        // copied.
                        byte[] nDatas = new byte[len - 2];
                        System.Array.Copy(datas, 3 + 8 + 4 + 2, nDatas, 0, len - 2);
                        return nDatas;
                    }
                    return emptybyte;
                }
                break;
            }
            return null;
        }


        /// <summary>
        /// On the V2 route the step list is fixed: a heading, three Get steps, then three passes of
        /// SdSnatch/YModem pairs per try.
        /// </summary>
        public override List<com.zalrenex.wijilib.actions.steps.StepInfos> addSteps(List<com.zalrenex.wijilib.actions.steps.StepInfos> steps, int bto)
        {
            if (isV2Config())
            {
                int loop = _wijiCom.Retries + 1;
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(bto, "Sd Configuration"));
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(bto, "GetSdManip"));
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(bto, "GetSdLevel"));
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(bto, "GetSdTest"));
                int passes = 3;
                for (int b = 0; b < passes; b++)
                {
                    for (int a = 0; a < loop; a++)
                    {
                        // Weights use integer division. Example: Retries 2 gives loop 3, so 10/3/3
                        // = 1 and 70/3/3 = 7 for each of the nine pairs. Retries 4 gives loop 5,
                        // so 10/5/3 = 0.
                        steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(_wijiCom.ComTimeout, 10 / loop / passes, "SdSnatch (try={0}, loop={1})"));
                        steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(_wijiCom.YModem, 70 / loop / passes, "YModem"));
                    }
                }
                return steps;
            }
            else
            {
                return base.addSteps(steps, bto);
            }
        }
    }

}
