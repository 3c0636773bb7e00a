/*
 * Builds, uploads and checks device configurations kept on an FTP server, and reads the device's
 * configs, data files and logs back from it. A controller is made for one device (a full device
 * model, or only a serial for diagnosis) and is driven by the VFTPConfig window. For a full
 * device, testDevice runs first, then doFTPRetrieval, and only then the send path. The send path
 * is sendConfig or writeConfigToSend, which go through createConfigZip and getCommandSh. Every
 * step reports into the shared _errors list, which the window reads back through getErrors and
 * getMostImportantError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using FluentFTP;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.Encryption;
using ILanguage = com.zalrenex.wijilib.Languages.ILanguage;
#pragma warning disable 60200

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Instance state is filled in stages, so call order matters. _configHash is only set by
    /// createConfigZip. _ftpShFile, _ftpConfigFile and _ftpConfigObject are only set by
    /// doFTPRetrieval. Methods that read them must run after those calls.
    /// </summary>
    public class FTPConfigController
        {
        /// <summary>
        /// Shared translation lookup used for every user-facing message the controller produces.
        /// </summary>
        TranslationManager tm = TranslationManager.Default;
        /// <summary>
        /// Raised by progress with (current, total) so the window can show how far an FTP action
        /// has got.
        /// </summary>
        public event EventHandler<GEventArgs2<int, int>> FTPActionProgress;
        protected IJIDevice _deviceObject;
        /// <summary>
        /// Looks up a key under the "ftp.info." prefix, so info("noMaster") resolves
        /// "ftp.info.noMaster". The overload below formats the arguments into the translated text.
        /// </summary>
        protected string info(string n)  { return tm.t("ftp.info."+n); }
        protected string info(string n, params object[] p) { return tm.tf("ftp.info." + n, p); }

        /// <summary>
        /// FTP helper shared by all controllers. Each operation takes a connection from it and
        /// disposes it only if that operation opened it.
        /// </summary>
        private FTPService _ftp;
        /// <summary>
        /// Root folder on the server. Every device has a subfolder &lt;_ftpDir&gt;/&lt;serial&gt;
        /// that holds cmd.sh, m&lt;hash&gt;.zip or s&lt;hash&gt;.zip, and a LOG folder.
        /// </summary>
        private string _ftpDir;
        /// <summary>
        /// Serial of the master device when this device is reached through another one. When it is
        /// non-null, uploads go to the master's folder as a slave zip and scripts call the device
        /// through "rf dialog".
        /// </summary>
        private string _masterSn;
        private string _deviceSn;

        /// <summary>
        /// Newest config zip found on the server by doFTPRetrieval. It is null until that call
        /// finds one.
        /// </summary>
        private MemoryFile _ftpConfigFile;
        /// <summary>
        /// Device model read from _ftpConfigFile. It is compared against local params and used by
        /// createConfigZip when a diff is forced.
        /// </summary>
        private IJIDevice _ftpConfigObject;

        /// <summary>
        /// cmd.sh currently on the server. getCmdShToSend starts from its parsed contents, so
        /// entries for other devices are kept.
        /// </summary>
        private MemoryFile _ftpShFile;
        private CommandShInfos _ftpShFileInfos;

        private DateTime _ftpLastLogFileDate;

        private MemoryFile _ftpLastConfigLogFile;

        /// <summary>
        /// When true and a server config was read, createConfigZip sends only the changed files
        /// instead of a full /system replacement.
        /// </summary>
        private bool _forceConfigDiff;
        /// <summary>
        /// String form of the CRC16 computed in createConfigZip. It names the /cfg_ folder and the
        /// zip, and it is written into every log line the scripts produce.
        /// </summary>
        private string _configHash;

        /// <summary>
        /// When true, startup.first wipes /VAR and "rm /sav/" commands are dropped from the update
        /// script.
        /// </summary>
        private bool _resetSav;
        /// <summary>
        /// When false, modem and net settings are kept: modem/net commands are filtered out and,
        /// without a master, modem.ini and net.ini are copied back from /system.old.
        /// </summary>
        private bool _replaceModem;
        /// <summary>
        /// 60*60*24/12 = 7200 seconds, which is two hours. A positive value makes startup.first
        /// schedule the one-shot sendOnce99999.sh job.
        /// </summary>
        private int _reconnectSeconds = 60*60*24/12;
        private bool _isDiagOnly;
        /// <summary>
        /// Chooses where __update.sh runs. When true, cfg.sh runs it before the reset; when false,
        /// startup.first runs it after.
        /// </summary>
        private bool _do__updateBeforeReset;
        /// <summary>
        /// Set by cancelFtpAction and checked in the download loops. retrieveConfigs and saveData
        /// reset it to false when they start and when they end, so only a cancel raised while they
        /// run has any effect.
        /// </summary>
        protected bool _cancel;

        /// <summary>
        /// Messages from every step, each marked FTP or config. The list is cleared and filled in
        /// place, and getErrors returns it directly.
        /// </summary>
        protected List<FTPConfigError> _errors = new List<FTPConfigError>();

        public static void LaunchFTPWindow(ICDevice device, bool diagOnly)
        {
            // The window must be created on the UI thread, so a call from another thread is
            // re-posted through Invoke with the same arguments.
            if (ViewServices.getMainForm().InvokeRequired)
            {
                ViewServices.getMainForm().Invoke(new Act<ICDevice, bool>(LaunchFTPWindow), device, diagOnly);
                return;
            }
            // Nothing happens, with no message, unless a device is present, loaded and FTP is
            // configured in Settings.
            if (device != null && device.hasDevice())
            {
                if (device.isLoadedDevice() && Settings.Instance.HasFtpConfigured)
                {
                    FTPConfigController controller = new FTPConfigController(device.getDeviceModel());
                    controller.setIsDiagOnly(diagOnly);
                    // Config checks run before the window is built, so the window starts with
                    // those messages already in place.
                    controller.testDevice();
                    Forms.VFTPConfig vFTPConfig = new Forms.VFTPConfig();
                    vFTPConfig.setController(controller);
                    vFTPConfig.init();
                    // A device that needs a master waits for the user to give the master serial,
                    // unless only diagnosing. Otherwise the connection starts at once.
                    if (!controller.needMaster() || diagOnly)
                        vFTPConfig.LaunchConnectionAsync();
                    vFTPConfig.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void progress(int n, int total)
        {
            if (FTPActionProgress != null)
                FTPActionProgress(this, new GEventArgs2<int, int>(n, total));
        }

        public static void LaunchFTPWindow(string device)
        {
            if (device != null)
            {
                if (Settings.Instance.HasFtpConfigured)
                {
                    // The serial-only constructor sets diag-only mode, so the window always
                    // connects at once.
                    FTPConfigController controller = new FTPConfigController(device);
                    Forms.VFTPConfig vFTPConfig = new Forms.VFTPConfig();
                    vFTPConfig.setController(controller);
                    vFTPConfig.init();
                    vFTPConfig.LaunchConnectionAsync();
                    vFTPConfig.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Diagnosis-only controller. _deviceObject stays null, so needMaster is false and
        /// testDevice returns after clearing config messages.
        /// </summary>
        public FTPConfigController(string deviceSn)
        {
            _ftp = FTPService.Instance;
            _ftpDir = Settings.Instance.FtpDirectory;
            _deviceSn = deviceSn;
            _isDiagOnly = true;
        }

        /// <summary>
        /// Full controller. The serial is taken from the model, and diag mode stays off until
        /// setIsDiagOnly is called.
        /// </summary>
        public FTPConfigController(IJIDevice deviceObject)
        {
            _ftp = FTPService.Instance;
            _ftpDir = Settings.Instance.FtpDirectory;
            _deviceObject = deviceObject;
            _deviceSn = deviceObject.getDeviceId();
        }

        public void cancelFtpAction()
        {
            _cancel = true;
        }

        /// <summary>
        /// Normalizes the serial first. A false return means normalization gave null, and the
        /// master is then cleared.
        /// </summary>
        public bool setMasterSn(string sn)
        {
            _masterSn = StringUtilities.normalizeSensorName(sn);
            return _masterSn != null;
        }

        public bool setDeviceSn(string sn)
        {
            _deviceSn = StringUtilities.normalizeSensorName(sn);
            return _deviceSn != null;
        }

        public string getDeviceSn()
        {
            return _deviceSn;
        }

        public void setForceConfigDiff(bool value)
        {
            _forceConfigDiff = value;
        }

        /// <summary>
        /// Turning modem replacement on removes every message whose text equals the translated
        /// modemChange text and keeps the last one removed. Turning it off adds that kept message
        /// back.
        /// </summary>
        public void setReplaceModem(bool value)
        {
            if (value)
            {
                for (int i = _errors.Count - 1; i >= 0; i--)
                {
                    // Matches on the translated text, which doFTPRetrieval adds through
                    // info("modemChange").
                    if (_errors[i]._message.Equals(info("modemChange")))
                    {
                        FTPConfigError e = _errors[i];
                        _errors.RemoveAt(i);
                        _removedError = e;
                    }
                }
            }
            else
            {
                if (_removedError != null)
                {
                    _errors.Add(_removedError);
                }
            }
            _replaceModem = value;
        }

        public void setResetSav(bool value)
        {
            _resetSav = value;
        }

        /// <summary>
        /// Zero or a negative value turns off the scheduled re-send in createConfigZip and
        /// getStartupFirst.
        /// </summary>
        public void setReconnectSeconds(int value)
        {
            _reconnectSeconds = value;
        }

        public void setDoUpdateBeforeReset(bool value)
        {
            _do__updateBeforeReset = value;
        }

        public void setIsDiagOnly(bool value)
        {
            _isDiagOnly = value;
        }

        public bool isDiagOnly()
        {
            return _isDiagOnly;
        }

        /// <summary>
        /// A device without its own modem can only be reached through a master. A controller
        /// without a device object never needs one.
        /// </summary>
        public bool needMaster()
        {
            return _deviceObject != null && !_deviceObject.HasModem();
        }

        /// <summary>
        /// Rebuilds only the config-side messages (ftp=false, config=true), so FTP results already
        /// gathered are kept.
        /// </summary>
        public void testDevice()
        {
            bool ftpError = false;
            bool configError = true;
            clearErrors(ftpError, configError);
            if (_isDiagOnly)
            {
                return;
            }
            {
                // Key reports recording. Value is a nullable flag for sending, and both false and
                // null count as not sending.
                KeyValuePair<bool,bool?> r = _deviceObject.isRecordingSending(true);
                if (_deviceObject.HasModem())
                {
                    if (r.Value != true) addErrorConfig(8, info("conf.noSend"));
                }
                if (!r.Key) addErrorConfig(4, info("conf.noRec"));
            }
            if (_deviceObject.getIsForcedOff())
            {
                addErrorConfig(7, info("conf.off"));
            }
            // Without a master serial, a modem-less device cannot be reached. The message stays
            // until testDevice runs again after setMasterSn.
            if (needMaster())
            {
                if (_masterSn == null) addErrorConfig(10, info("conf.needMaster"));
            }
        }

        /// <summary>
        /// Create a zip to send to a device, can replace device current configuration or be dependent on it.
        /// </summary>
        public byte[] createConfigZip()
        {
            
            // Local copies of settings. Only reconnectSeconds is read again below.
            int reconnectSeconds = _reconnectSeconds;
            IJIDevice objectToUse = _deviceObject;

            bool doConfDiff = false;
            // Diff mode also needs a config read back from the server, so forcing it before
            // doFTPRetrieval has produced _ftpConfigObject falls back to a full config.
            if (_forceConfigDiff && _ftpConfigObject != null)
            {
                doConfDiff = true;
            }
            IJIDevice deviceObject = objectToUse;
            MemoryFile[] files;
            if (doConfDiff)
            {
                deviceObject = _ftpConfigObject;
                // Diff mode sends only the files that changed on the server config object. Full
                // mode writes out every file of the current params.
                files = deviceObject.changedFiles();
            }
            else
            {
                files = deviceObject.getCurrentParams().toFiles();
            }

            // Asks the device model which commands the changed files require. The diff/full flag
            // is passed in both senses.
            string[] moreCommands = deviceObject.getCommandsToDoAfterFilesChange(files, null, doConfDiff, !doConfDiff, true);
            // A null command list is treated as empty.
            if (moreCommands == null)
            {
                moreCommands = new string[0];
            }
            List<string> commands = new List<string>(moreCommands);

            bool hasStartupSh = false;

            List<MemoryFile> filesCreated = new List<MemoryFile>(files);
            // CRC16 seed. The hash covers only /system/ files (prefix matched case-insensitively)
            // and /info files (prefix matched exactly), in list order, so the same content gives
            // the same hash.
            ushort configCrc = 0xffff;
            for (int i = 0; i < filesCreated.Count; i++)
            {
                // Files with no content are dropped. i is stepped back so the file that slides
                // into this slot is still checked.
                if (filesCreated[i].getContent() == null || filesCreated[i].getContent().Length == 0)
                {
                    filesCreated.RemoveAt(i--);
                    continue;
                }

                string fullName = filesCreated[i].getFullName();
                if (fullName.StartsWith("/system/", StringComparison.OrdinalIgnoreCase) || fullName.StartsWith("/info"))
                {
                    // A startup.sh inside the config changes both scripts. cfg.sh parks it as
                    // startup.wait, and startup.first restores and runs it.
                    if (fullName.EndsWith("/startup.sh", StringComparison.OrdinalIgnoreCase))
                    {
                        hasStartupSh = true;
                    }
                    byte[] content = filesCreated[i].getContent();
                    configCrc = ByteUtilities.CRC16_Calc(configCrc, content, 0, content.Length);
                }
            }
            // The hash must be known here: the /cfg_ folder names and getCfgSh and getStartupFirst
            // all read _configHash.
            _configHash = ByteUtilities.CRC16ToString(configCrc);
            // In full mode, /system/ files are moved into /cfg_<hash>/ under their bare name, so
            // the zip unpacks beside the live /system. cfg.sh later swaps it in. /info files keep
            // their path.
            if (!doConfDiff)
            {
                for (int i = 0; i < filesCreated.Count; i++)
                {
                    if (filesCreated[i].getFullName().StartsWith("/system/", StringComparison.OrdinalIgnoreCase))
                    {
                        filesCreated[i] = new MemoryFile("/cfg_" + _configHash + "/"+filesCreated[i].getFileNameOnly(), filesCreated[i]);
                    }
                }
            }

            // Filters the model's commands by substring. Each removal steps i back so the next
            // command is not skipped.
            for (int i = 0; i < commands.Count; i++)
            {
                if (!_replaceModem)
                {
                    // Unless the modem is being replaced, any command mentioning "modem" or "net"
                    // is dropped, for example one touching /system/net.ini.
                    if (commands[i].Contains("modem") || commands[i].Contains("net"))
                    {
                        commands.RemoveAt(i--); continue;
                    }
                }
                // Resets are dropped because cfg.sh ends with its own reset after the files are
                // swapped in.
                if (commands[i].Contains("reset"))
                {
                    commands.RemoveAt(i--); continue;
                }
                // Peripheral shut-off is dropped because startup.first already begins with "periph
                // --off --disable".
                if (commands[i].Contains("periph --off"))
                {
                    commands.RemoveAt(i--); continue;
                }
                if (_resetSav)
                {
                    if (commands[i].StartsWith("rm /sav/"))
                    {
                        commands.RemoveAt(i--); continue;
                    }
                }
            }
            // __update.sh is written only when commands remain. It moves itself to /tmp first so
            // it is not left in /system, logs "__update.sh ended <hash>" to cfg.log, and deletes
            // itself at the end.
            if (commands.Count>0)
            {
                commands.Insert(0, "mv /system/__update.sh /tmp/__update.sh");
                commands.Add("echo $LOGDATE __update.sh ended " + _configHash + " >> /LOG/cfg.log");
                commands.Add("rm /tmp/__update.sh");
                // In diff mode the script goes straight into /system. In full mode it goes into
                // /cfg_<hash> and reaches /system through cfg.sh's move.
                filesCreated.Add(new MemoryFile((doConfDiff ? "/system" : "/cfg_" + _configHash) + "/__update.sh", StringUtilities.string2Bytes(commands.Join("\r\n") + "\r\n")));
            }



            // cfg.sh is always placed at /tmp/cfg.sh, the path getCommandSh extracts to and runs.
            string cfgSh = getCfgSh(hasStartupSh, doConfDiff, _replaceModem);
            filesCreated.Add(new MemoryFile("/tmp/cfg.sh", StringUtilities.string2Bytes(cfgSh)));


            // The device language is only known with a device object.
            ILanguage deviceLanguage = _deviceObject != null ? LanguageFactory.instance.getLanguage(_deviceObject.getDeviceState()) : null;
            // The flash backup is added only when the serial and state support it and the language
            // reports backup commands. "== true" turns a failed cast or null result into false.
            bool includeFlashBackup = _deviceObject != null && DeviceInformations.supportsFlashConfigBackup(_deviceSn, _deviceObject.getDeviceState())
                && (deviceLanguage as BaseLanguage)?.hasFlashConfigBackupCommands() == true;
            string startupFirst = getStartupFirst(hasStartupSh, doConfDiff, reconnectSeconds, _masterSn, deviceLanguage as BaseLanguage, includeFlashBackup);
            filesCreated.Add(new MemoryFile((doConfDiff ? "/system" : "/cfg_" + _configHash) + "/startup.first", StringUtilities.string2Bytes(startupFirst)));

            // sendOnce99999.sh is a one-shot job. It removes its cron entry, runs xfer.sh (through
            // the master when there is one), refreshes cron, and deletes itself. startup.first
            // schedules it with "cron -ruc 99999".
            if (reconnectSeconds > 0)
            {
                string moreCommands1 = "rm /system/crontab99999\r\nsh /system/xfer.sh\r\ncron -u\r\nrm /system/sendOnce99999.sh\r\n";
                if (_masterSn != null)
                {
                    moreCommands1 = "rm /system/crontab99999\r\nrf dialog --command=\"sh /system/xfer.sh\" " + _masterSn + "\r\ncron -u\r\nrm /system/sendOnce99999.sh\r\n";
                }
                filesCreated.Add(new MemoryFile((doConfDiff ? "/system" : "/cfg_" + _configHash) + "/sendOnce99999.sh", StringUtilities.string2Bytes(moreCommands1)));
            }

            // The assembled list goes through CryptoUtilities.GetFilesToWrite for this device
            // before being packed into the zip bytes.
            files = CryptoUtilities.GetFilesToWrite(filesCreated.ToArray(), _deviceObject, true);

            return DeviceUtilities.createDeviceZipFromFiles(files);
        }

        /// <summary>
        /// Builds the script that cfg.sh installs as /system/startup.sh. It reads _resetSav,
        /// _replaceModem, _do__updateBeforeReset and _configHash, so it must run after the hash is
        /// set. doConfDiff is not read.
        /// </summary>
        public string getStartupFirst(bool hasStartupSh, bool doConfDiff, int reconnectSeconds, string masterSn, BaseLanguage deviceLanguage = null, bool includeFlashConfigBackup = false)
        {
            List<string> commands = new List<string>();
            commands.Add("periph --off --disable");
            // The script deletes itself from startup.sh as an early step, so it runs once. The
            // config's own startup.sh, if any, is restored from startup.wait.
            commands.Add("rm /system/startup.sh");
            if (_resetSav)
            {
                commands.Add("rm /VAR/*");
            }
            if (hasStartupSh)
            {
                commands.Add("mv /system/startup.wait /system/startup.sh");
            }
            // Only a device with its own connection (no master) and no modem replacement gets
            // modem.ini and net.ini copied back from the backup taken by cfg.sh.
            if (!_replaceModem && masterSn == null)
            {
                commands.Add("cp /system.old/modem.ini /system/modem.ini");
                commands.Add("cp /system.old/net.ini /system/net.ini");
            }
            // __update.sh runs here only when it did not already run in cfg.sh before the reset.
            if (!_do__updateBeforeReset)
            {
                commands.Add("sh -s /system/__update.sh");
            }

            // Packs the live /SYSTEM, /info and the two .ijsz files into /DATA/m_cfg.zip after all
            // updates, then moves it.
            commands.Add("zip add -o --root=/ /DATA/m_cfg.zip /SYSTEM/* /info /_nfo.ini /sys.ijsz /epmf.ijsz");
            commands.Add("mv -d /DATA/m_cfg.zip /DATA/");

            if (hasStartupSh)
            {
                commands.Add("sh /system/startup.sh\r\n");
            }
            // "config updated <hash>" is the line updateConfigStatusFromLog reads as Completed.
            commands.Add("echo $LOGDATE config updated " + _configHash + " >> /LOG/cfg.log");
            // Triggers a transfer right away, directly or through the master over "rf dialog".
            if (masterSn == null)
            {
                commands.Add("sh /system/xfer.sh");
            }
            else
            {
                commands.Add("rf dialog --command=\"sh /system/xfer.sh\" " + masterSn);
            }

            // Schedules sendOnce99999.sh after reconnectSeconds, for example 7200 for the default
            // two hours.
            if (reconnectSeconds > 0)
            {
                commands.Add("cron -ruc 99999 " + reconnectSeconds + " \"sh /SYSTEM/sendOnce99999.sh\"");
            }

            // The backup commands are appended last, after the transfer and the schedule.
            if (includeFlashConfigBackup && deviceLanguage != null)
            {
                deviceLanguage.appendFlashConfigBackupSaveCommands(commands);
            }

            return commands.Join("\r\n")+"\r\n";
        }

        /// <summary>
        /// Builds /tmp/cfg.sh, which getCommandSh runs after extracting the zip. replaceModem is
        /// not read; _masterSn and _do__updateBeforeReset are.
        /// </summary>
        public string getCfgSh(bool hasStartupSh, bool doConfDiff, bool replaceModem)
        {
            List<string> commands = new List<string>();
            // "updating config <hash>" and "updating config end <hash>" are the lines
            // updateConfigStatusFromLog reads as Started.
            commands.Add("echo $LOGDATE updating config " + _configHash + " >> /LOG/cfg.log");

            if (_masterSn != null)
            {
                commands.Add("rm /tmp/cfg.zip");
            }
            // Full mode keeps the previous /system in /system.old, emptied first, and then moves
            // /cfg_<hash> into /system. Diff mode writes into /system directly and leaves
            // /system.old as it was.
            if (!doConfDiff)
            {
                commands.Add("mkdir /system.old");
                commands.Add("rm /system.old/*");
                commands.Add("mv /system/* /system.old/");
                commands.Add("mv /cfg_"+ _configHash + "/* /system/");
                commands.Add("rmdir /cfg_"+ _configHash);
            }
            if (hasStartupSh)
            {
                commands.Add("mv /system/startup.sh /system/startup.wait");
            }
            // startup.first replaces startup.sh, so the next startup runs the finishing steps from
            // getStartupFirst.
            commands.Add("mv /system/startup.first /system/startup.sh");
            commands.Add("echo $LOGDATE updating config end "+ _configHash + " >> /LOG/cfg.log");
            if (_do__updateBeforeReset)
            {
                commands.Add("sh -s /system/__update.sh");
            }
            // Reset always comes last. This is why createConfigZip strips reset commands from
            // __update.sh.
            commands.Add("reset");
            return commands.Join("\r\n") + "\r\n";
        }

        /// <summary>
        /// Builds the cmd.sh placed in the device's folder (or its master's). The "#master" and
        /// "#slave" comment lines are what parseCommandSh reads back. $ID is left for the device
        /// shell to expand.
        /// </summary>
        public byte[] getCommandSh(CommandShInfos infos)
        {
            List<string> commands = new List<string>();
            commands.Add("echo $LOGDATE get config >> /log/cfg.log");
            // The master block runs only when a master hash is set. A cmd.sh that only holds
            // slaves fetches no cfg.zip.
            if (infos.masterHash != null)
            {
                // On devices with crypto, the script checks the password state first. If the
                // config's expectation about a password does not match the device, it logs the
                // error, deletes cmd.sh and exits.
                if (_deviceObject.getDeviceState().SupportsCrypto)
                {
                    commands.Add("crc -c /ETC/passwd && setenv -o pwderr 0 || setenv -o pwderr 1");
                    if (_deviceObject.getDeviceState().IsPasswordProtected)
                    {
                        commands.Add("test $pwderr -eq 1 && echo \"error: no pwd set but cfg has pwd\" >> /log/cfg.log");
                        commands.Add("test $pwderr -eq 1 && rm /TMP/cmd.sh && exit");
                    }
                    else
                    {
                        commands.Add("test $pwderr -eq 0 && echo \"error: pwd set but cfg has no pwd\" >> /log/cfg.log");
                        commands.Add("test $pwderr -eq 0 && rm /TMP/cmd.sh && exit");
                    }

                    // A test file built for this device is written out as base64 and decrypted. A
                    // failed decrypt logs a bad password, deletes cmd.sh and exits before anything
                    // is fetched.
                    MemoryFile mf = CryptoUtilities.CreateCryptoTestFile(_deviceObject);
                    commands.Add("echo \"" + Convert.ToBase64String(mf.getContent()) + "\" > " + mf.getFileNameOnly());
                    commands.Add("crypto -d --b64 " + mf.getFileNameOnly() + " && setenv -o cryptoerr 0 || setenv -o cryptoerr 1");
                    commands.Add("test $cryptoerr -eq 1 && rm /TMP/cmd.sh && echo \"error: cfg has bad pwd\" >> /log/cfg.log");
                    commands.Add("rm " + mf.getFileNameOnly());
                    commands.Add("test $cryptoerr -eq 1 && exit");
                }
                commands.Add("#master "+infos.masterHash);
                // The master config is always fetched to /TMP/cfg.zip, the name extracted further
                // down.
                commands.Add("ftp get " + _ftpDir + "/$ID/m" + infos.masterHash + ".zip /TMP/cfg.zip");
            }
            // Each slave gets its "#slave <sn> <hash>" line and an rf dialog push. A zip shared by
            // several slaves is downloaded once, tracked through toGet.
            if (infos.slaves.Count > 0)
            {
                List<string> toGet = new List<string>();
                foreach (var item in infos.slaves)
                {
                    commands.Add("#slave " + item.Key + " " + item.Value);
                    if (!toGet.Contains(item.Value))
                    {
                        commands.Add("ftp get " + _ftpDir + "/$ID/s"+item.Value + ".zip /TMP/s"+item.Value + ".zip");
                        toGet.Add(item.Value);
                    }
                    commands.Add("echo $LOGDATE send config "+item.Value + " to " + item.Key + " >> /log/cfg.log");
                    commands.Add("rf dialog  --config=/TMP/s" + item.Value + ".zip " + item.Key);
                }
                // After a short delay the script waits for the rf dialogs, with -t 300, before the
                // slave zips are removed.
                commands.Add("delay 1000");
                commands.Add("wait -t 300 --rf_dialog");
                foreach (var item in toGet)
                {
                    commands.Add("rm /TMP/s"+item+".zip");
                }
            }

            // cmd.sh removes itself before the master update starts.
            commands.Add("rm /TMP/cmd.sh");
            if (infos.masterHash != null)
            {
                // Any old /tmp/cfg.sh is removed before extraction, so the script that runs is the
                // one from this zip.
                commands.Add("rm /tmp/cfg.sh");
                commands.Add("zip extract --root=/ /TMP/cfg.zip");
                commands.Add("rm /TMP/cfg.zip");
                commands.Add("echo $LOGDATE launch cfg.sh " + infos.masterHash + " >> /log/cfg.log");
                commands.Add("sh -s /tmp/cfg.sh");
            }
            return StringUtilities.string2Bytes(commands.Join("\r\n") + "\r\n");
        }

        /// <summary>
        /// Retrieve device configs from FTP
        /// </summary>
        public int retrieveConfigs(int days)
        {
            // Returns how many configs were newly stored, or -1 when no connection could be made
            // (an FTP message is added then).
            int counter = 0;
            _cancel = false;
            FtpClient c = null;
            bool initiatedConnection = false;
            try
            {
                try
                {
                    progress(0,0);
                    // The connection is disposed in finally only if this call opened it. A
                    // connection that was already open is left to its owner.
                    c = _ftp.getConnection();
                    if(!c.IsConnected)
                    {
                        c.Connect();
                        initiatedConnection = true;
                    }
                }
                catch(Exception e)
                {
                    addErrorFtp(10, tm.t("ftp.error") + " : " + e.Message);
                    return -1;
                }
                progress(0, 0);
                FtpListItem[] configs = _ftp.getConfigs(c, _deviceSn);
                int total = 0;
                int count = 0;
                // First pass counts files inside the days window (days <= 0 means no limit), to
                // give the progress total.
                foreach (var item in configs)
                {
                    if (days > 0)
                    {
                        if (item.Modified < DateTime.Now.AddDays(-days)) continue;
                    }
                    total++;
                }
                foreach (var item in configs)
                {
                    if (_cancel)
                        break;
                    // Files already in history by name and size are skipped, but still advance
                    // progress.
                    if (FTPConfigHistory.Instance.hasFile(_deviceSn, item.Name, (int)item.Size))
                    {
                        progress(count++, total);
                        continue;
                    }
                    if (days > 0)
                    {
                        if (item.Modified < DateTime.Now.AddDays(-days)) continue;
                    }
                    // Only configs not yet in history are downloaded. Each one is recorded with
                    // addFile whether or not saveConfig returned a result.
                    if (!FTPConfigHistory.Instance.hasConfig(_deviceSn, item.Name))
                    {
                        MemoryFile mf = _ftp.getFile(c, item);
                        progress(count++, total);
                        if (SavedFilesManager.DEFAULT.saveConfig(new MemoryFile[] { mf }, _deviceSn, null, item.Modified, true) != null)
                        {
                            counter++;
                        }
                        FTPConfigHistory.Instance.addFile(_deviceSn, item.Name, (int)item.Size, item.Modified, true);
                    }
                }
            }
            finally
            {
                if (initiatedConnection&&c!=null)
                {
                    c.Dispose();
                }
                _cancel = false;
            }
            return counter;
        }

        /// <summary>
        /// Retrieve device data from FTP
        /// </summary>
        public int saveData(int days, int maxSize, string type)
        {
            // Downloads data files in the window that are not in history and not over maxSize (0
            // or less means no limit). Returns their count, or -1 when the connection fails.
            List<MemoryFile> mfs = new List<MemoryFile>();
            int counter = 0;
            FtpClient c = null;
            bool initiatedConnection = false;
            _cancel = false;
            try
            {

                try
                {
                    c = _ftp.getConnection();
                    if (!c.IsConnected)
                    {
                        c.Connect();
                        initiatedConnection = true;
                    }
                }
                catch (Exception e)
                {
                    addErrorFtp(10, tm.t("ftp.error") + " : " + e.Message);
                    return -1;
                }

                List<FtpListItem> files = _ftp.getDataFilesSince(null, _deviceSn, DateTime.Now, days, type);
                int total = 0;
                int count = 0;
                foreach (var item in files)
                {
                    if (days > 0)
                    {
                        if (item.Modified < DateTime.Now.AddDays(-days)) continue;
                    }
                    total++;
                }
                foreach (var item in files)
                {
                    if (_cancel)
                        break;
                    if (FTPConfigHistory.Instance.hasFile(_deviceSn, item.Name, (int)item.Size))
                    {
                        progress(count++, total);
                        continue;
                    }
                    if (maxSize > 0)
                    {
                        if (item.Size > maxSize) continue;
                    }
                    // Each file is marked in history as soon as it is downloaded. The batch is
                    // only saved in finally.
                    MemoryFile mf = _ftp.getFile(c, item);
                    mfs.Add(mf);
                    progress(count++, total);
                    FTPConfigHistory.Instance.addFile(_deviceSn, item.Name, (int)item.Size, item.Modified, true);
                    FTPConfigHistory.Instance.addDataRetrieved(_deviceSn, item.Name);
                    counter++;
                }
            }
            finally
            {
                // Errors while disposing are swallowed, so the save below still runs.
                try
                {
                    if (initiatedConnection && c != null)
                    {
                        c.Dispose();
                    }
                    _cancel = false;
                }
                catch (Exception)
                {
                }
                // Runs even after cancel or an exception, so files already marked in history are
                // still saved.
                if (mfs.Count > 0)
                {
                    SavedFilesManager.DEFAULT.saveData(mfs.ToArray(), _deviceSn);
                }
            }
            return counter;
        }

        /// <summary>
        /// Splits on CRLF. "#master &lt;hash&gt;" sets masterHash, with the last such line winning.
        /// "#slave &lt;sn&gt; &lt;hash&gt;" needs three tokens. A null, contentless or empty file
        /// gives an empty result.
        /// </summary>
        public static CommandShInfos parseCommandSh(MemoryFile currentCommand)
        {
            CommandShInfos rep = new CommandShInfos();
            if (currentCommand != null)
            {
                if (currentCommand.getContent() != null)
                {
                    if (currentCommand.getContent().Length != 0)
                    {
                        foreach (var item in StringUtilities.bytes2String(currentCommand.getContent()).Split(new string[] { "\r\n" }, StringSplitOptions.None))
                        {
                            if (item.StartsWith("#master "))
                            {
                                string[] split = item.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (split.Length>1)
                                {
                                    rep.masterHash = split[1];
                                }
                            }
                            if (item.StartsWith("#slave "))
                            {
                                string[] split = item.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (split.Length > 2)
                                {
                                    rep.slaves.Add(new Doublet<string, string>(split[1], split[2]));
                                }
                            }
                        }
                    }
                }
            }
            return rep;
        }

        /// <summary>
        /// Parsed form of a cmd.sh: one optional master hash and ordered (serial, hash) pairs for
        /// slaves. getCmdShToSend edits it and getCommandSh turns it back into a script.
        /// </summary>
        public class CommandShInfos
        {
            public string masterHash;
            public List<Doublet<string, string>> slaves = new List<Doublet<string, string>>();
            /// <summary>
            /// Serial match ignores case, and the first matching pair is returned.
            /// </summary>
            public Doublet<string, string> getSlave(string sn)
            {
                for (int i = 0; i < slaves.Count; i++)
                {
                    if (string.Equals(slaves[i].Key, sn, StringComparison.OrdinalIgnoreCase))
                        return slaves[i];
                }
                return null;
            }
            public bool hasSlave(string sn)
            {
                Doublet<string,string> i = getSlave(sn);
                return i != null;
            }
            /// <summary>
            /// Counts matches of configHash, ignoring case. For example, with master H1 and slaves
            /// S1→H1, S2→H2: (null,"H1") gives 2, ("S1","H1") gives 2, ("S2","H1") gives 1.
            /// </summary>
            public int hasSameConfig(string sn, string configHash)
            {
                int r = 0;
                if(String.Equals(masterHash, configHash, StringComparison.OrdinalIgnoreCase))
                {
                    r++;
                }
                if (sn == null)
                {
                    for (int i = 0; i < slaves.Count; i++)
                    {
                        if (String.Equals(slaves[i].Value, configHash, StringComparison.OrdinalIgnoreCase))
                        {
                            r++;
                        }
                    }
                }
                else
                {
                    Doublet<string,string> i  = getSlave(sn);
                    if(i != null && String.Equals(i.Value, configHash, StringComparison.OrdinalIgnoreCase))
                    {
                        return r + 1;
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// Needs a config already read by doFTPRetrieval. The copy is named "FTP : &lt;zip
        /// name&gt;" and recorded in history, and the history is saved.
        /// </summary>
        public void saveRetrievedConfig()
        {
            IBridgeBoxParams deviceParams = getFtpLastConfigObject().getCurrentParams();
            string configName = "FTP : " + _ftpConfigFile.getFileNameOnly();
            deviceParams.setConfigName(configName);
            SavedFilesManager.DEFAULT.saveConfig(getFtpLastConfigObject(), null);
            FTPConfigHistory.Instance.addConfigRetrieved(_deviceSn, _ftpConfigFile.getFileNameOnly());
            FTPConfigHistory.Instance.Save();
        }

        /// <summary>
        /// The zip is built first because it sets _configHash, which cmd.sh then uses.
        /// </summary>
        public void writeConfigToSend(string dir)
        {
            MemoryFile ZipToSend = getZipToSend();
            MemoryFile cmdShToSend = getCmdShToSend(_configHash);
            File.WriteAllBytes(Path.Combine(dir, ZipToSend.getFileNameOnly()), ZipToSend.getContent());
            File.WriteAllBytes(Path.Combine(dir, cmdShToSend.getFileNameOnly()), cmdShToSend.getContent());
        }

        public MemoryFile getZipToSend()
        {
            return new MemoryFile("cfg.zip", createConfigZip());
        }

        /// <summary>
        /// Starts from the server's cmd.sh so other entries survive. Without a master, the master
        /// hash is replaced. With a master, this device's slave entry is updated or added; the
        /// serial is matched exactly here.
        /// </summary>
        public MemoryFile getCmdShToSend(string configHash)
        {
            CommandShInfos infos;
            infos = parseCommandSh(_ftpShFile);
            string slaveSn;
            if (_masterSn == null)
            {
                slaveSn = null;
            }
            else
            {
                slaveSn = _deviceSn;
            }

            if (slaveSn == null)
            {
                infos.masterHash = configHash;
            }
            else
            {
                int slaveNumber = -1;
                for (int i = 0; i < infos.slaves.Count && slaveNumber == -1; i++)
                {
                    if (infos.slaves[i].Key == slaveSn)
                    {
                        slaveNumber = i;
                    }
                }
                if (slaveNumber >= 0)
                {
                    // For example, an existing "#slave S1 H0" becomes S1→configHash. Any master
                    // entry is left unchanged.
                    infos.slaves[slaveNumber].Value = configHash;
                }
                else
                {
                    infos.slaves.Add(new Doublet<string, string>(slaveSn, configHash));
                }
            }
            byte[] content;
            content = getCommandSh(infos);
            return new MemoryFile("cmd.sh", content);
        }

        public bool sendConfig()
        {
            // getZipToSend must run before _configHash is read, since it is what computes the
            // hash.
            MemoryFile ZipToSend = getZipToSend();
            MemoryFile cmdShToSend = getCmdShToSend(_configHash);
            return sendConfig(cmdShToSend, ZipToSend, _configHash);
        }

        /// <summary>
        /// Returns true or throws, because exceptions are not caught. The zip goes to the master's
        /// folder as s&lt;hash&gt;.zip for a slave, otherwise to the device's own folder as
        /// m&lt;hash&gt;.zip.
        /// </summary>
        public bool sendConfig(MemoryFile cmdSh, MemoryFile mf, string configHash)
        {
            FtpClient e = null;
            bool requestConnection = false;
            string ftpSn = _masterSn == null ? _deviceSn : _masterSn;
            string slaveSn;
            if (_masterSn == null)
            {
                slaveSn = null;
            }
            else
            {
                slaveSn = _deviceSn;
            }
            try
            {

                e = _ftp.getConnection();
                if (!e.IsConnected)
                {
                    e.Connect();
                    requestConnection = true;
                }
                if (slaveSn == null)
                {
                    e.Upload(mf.getContent(), _ftpDir + "/" + ftpSn + "/m" + configHash + ".zip", FtpRemoteExists.Overwrite, false);
                }
                else
                {
                    e.Upload(mf.getContent(), _ftpDir + "/" + ftpSn + "/s" + configHash + ".zip", FtpRemoteExists.Overwrite, false);
                }
                // cmd.sh is uploaded after the zip, so it is only replaced once the zip it names
                // is in place.
                e.Upload(cmdSh.getContent(), _ftpDir + "/" + ftpSn + "/cmd.sh", FtpRemoteExists.Overwrite, false);
                FTPConfigHistory.Instance.addSentConfig(_deviceSn, _masterSn, configHash);
                return true;
            }
            finally
            {
                if (requestConnection)
                {
                    e.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks the server state for this device and fills _errors. It returns false only when
        /// the connection fails or the master or device folder is missing; every later step records
        /// its own message and carries on.
        /// </summary>
        public bool doFTPRetrieval()
        {
            FtpClient e = null;
            _ftpConfigFile = null;
            _ftpShFile = null;
            _ftpShFileInfos = null;
            _ftpLastLogFileDate = DateTime.MinValue;
            // In diag mode, the status of the last sent config from history is shown first.
            if (isDiagOnly())
            {
                FTPSentInfos infos;
                FTPConfigHistory.Instance.SentConfigs.TryGetValue(_deviceSn,out infos);
                if (infos != null)
                {
                    Doublet<ConfigUpdatingStatus,DateTime> status = infos.status();
                    addErrorFtp(0, info("sent.info", infos.SentDate) + "\n" + info("sent.state", status.Key, status.Value));
                }
            }
            // Seven progress steps, and the total grows by one when a cmd.sh exists.
            int total = 7;
            int current = 1;
            bool requestConnection = false;
            try
            {
                try
                {
                    progress(current++, total);
                    e = _ftp.getConnection();
                    if (!e.IsConnected)
                    {
                        e.Connect();
                        requestConnection = true;
                    }
                }
                catch(Exception ee)
                {
                    addErrorFtp(10, tm.t("ftp.error")+ " : "+ee.Message);
                    return false;
                }
                try
                {
                    progress(current++, total);
                    if (_masterSn != null)
                    {
                        if (!e.DirectoryExists(_ftpDir + "/" + _masterSn))
                        {
                            addErrorFtp(9, info("noMaster"));
                            return false;
                        }
                    }
                    progress(current++, total);
                    if (!e.DirectoryExists(_ftpDir + "/" + _deviceSn))
                    {
                        string m = info("noDevice");
                        if (_masterSn != null)
                        {
                            m = info("noSlave");
                        }
                        addErrorFtp(9, m);
                        return false;
                    }
                    else
                    {
                        addErrorFtp(0, info("deviceFound"));
                    }
                }
                catch(Exception ee)
                {
                    addErrorFtp(9, info("noDevice") + " : " + ee.Message);
                    return false;
                }

                try
                {
                    progress(current++, total);
                    // For a slave, cmd.sh is read from the master's folder.
                    FtpListItem cmdSh = e.GetObjectInfo(_ftpDir + "/" + (_masterSn==null ? _deviceSn : _masterSn) + "/cmd.sh", true); // a slave's cmd.sh is read from its master's folder
                    if (cmdSh != null)
                    {
                        progress(current++, ++total);
                        _ftpShFile = _ftp.getFile(e, cmdSh);
                        _ftpShFileInfos = parseCommandSh(_ftpShFile);

                        if (isDiagOnly())
                        {
                            if (_ftpShFileInfos.masterHash != null)
                            {
                                addErrorFtp(1, info("diag.masterConfig",_ftpShFile.getOriginRetrievedDate()));
                            }
                            if (_ftpShFileInfos.slaves != null && _ftpShFileInfos.slaves.Count > 0)
                            {
                                string str = "\n";
                                foreach (var s in _ftpShFileInfos.slaves)
                                {
                                    str += "- " + s.Key + "\n";
                                }
                                addErrorFtp(1, info("diag.slavesConfig", _ftpShFile.getOriginRetrievedDate(), str));
                            }
                        }
                        else
                        {
                            if (_masterSn != null)
                            {
                                if (_ftpShFileInfos.hasSlave(_deviceSn))
                                {
                                    // Builds the zip only to compute _configHash for comparing
                                    // with what cmd.sh already names.
                                    getZipToSend();
                                    if (_ftpShFileInfos.hasSameConfig(_deviceSn, _configHash) > 0)
                                    {
                                        addErrorFtp(4, info("sameConfigExists", _ftpShFile.getOriginRetrievedDate()));
                                    }
                                    else
                                    {
                                        addErrorFtp(4, info("otherConfigExists", _ftpShFile.getOriginRetrievedDate()));
                                    }
                                }
                                else
                                {
                                    addErrorFtp(1, info("masterConfigExists", _ftpShFile.getOriginRetrievedDate()));
                                }
                            }
                            else
                            {
                                getZipToSend();
                                // A cmd.sh with no master hash but with this device unset means
                                // only slave entries are pending.
                                if (_ftpShFileInfos.masterHash == _configHash)
                                {
                                    addErrorFtp(4, info("sameConfigExists", _ftpShFile.getOriginRetrievedDate()));
                                }
                                else
                                {
                                    if (_ftpShFileInfos.masterHash == null)
                                    {
                                        addErrorFtp(4, info("slaveConfigExists", _ftpShFile.getOriginRetrievedDate()));
                                    }
                                    else
                                    {
                                        addErrorFtp(4, info("otherConfigExists", _ftpShFile.getOriginRetrievedDate()));
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception ee)
                {
                    addErrorFtp(9, info("error.file", "cmd.sh") +" : "+ ee.Message);
                }
                try
                {
                    progress(current++, total);
                    _ftpConfigFile = _ftp.getLastConfig(e, _deviceSn);
                    if (_ftpConfigFile == null)
                    {
                        addErrorFtp(5, info("noConfigOnFTP"));
                    }
                }
                catch(Exception ee)
                {
                    addErrorFtp(3, info("error.file", "m_cfg_*.zip") +" : "+ee);
                }
                try
                {
                    _ftpConfigObject = null;
                    if (_ftpConfigFile != null)
                    {
                        if (_ftpConfigFile.getContent().Length > 0)
                        {
                            // For a password-protected device, a password missing for the FTP zip
                            // is copied from the loaded device's password, keyed by device id and
                            // origin path. The FTP key keeps its own remember flag.
                            if (_deviceObject != null && _deviceObject.getDeviceState() != null && _deviceObject.getDeviceState().IsPasswordProtected)
                            {
                                string pwdKey = Encryption.Crypto.GetPasswordManagerKey(_deviceSn, _ftpConfigFile.getFileNameOnly());
                                if (DevicePasswordManager.TryGetPasswordFromMemory(pwdKey) == null)
                                {
                                    if (_deviceObject.isLoadedDevice() && _deviceObject.getOriginFilePath() != null)
                                    {
                                        string pwdMain = DevicePasswordManager.GetPassword(Encryption.Crypto.GetPasswordManagerKey(_deviceObject.getDeviceId(), _deviceObject.getOriginFilePath()), false);
                                        if (pwdMain != null)
                                        {
                                            bool isRemembered = DevicePasswordManager.IsRemembered(pwdKey);
                                            DevicePasswordManager.SetPassword(pwdKey, pwdMain, isRemembered);
                                        }
                                    }
                                }
                            }

                            _ftpConfigObject = DeviceUtilities.ReadDeviceFromZip(DeviceUtilities.getZipContent(new MemoryStream(_ftpConfigFile.getContent()), _deviceSn, _ftpConfigFile.getFileNameOnly(), MemoryFile.Origin.Ftp), _ftpConfigFile.getAbsoluteName(), null, true);
                            if (_ftpConfigObject != null)
                            {
                                if (!isDiagOnly())
                                {
                                    // Local params are loaded into the server config object before
                                    // changedFiles is asked for. A changed modem.ini or net.ini
                                    // without modem replacement adds the message setReplaceModem
                                    // removes.
                                    _ftpConfigObject.getCurrentParams().fromDictionary(_deviceObject.getCurrentParams().toDictionary());
                                    IList<MemoryFile> changedFiles = _ftpConfigObject.changedFiles();
                                    if (!_replaceModem)
                                    {
                                        foreach (MemoryFile f in changedFiles)
                                        {
                                            if(f.getFullName().EndsWith("modem.ini") || f.getFullName().EndsWith("net.ini"))
                                            {
                                                addErrorFtp(4, info("modemChange"));
                                                break;
                                            }
                                        }
                                    }
                                }
                                bool isInHistory = FTPConfigHistory.Instance.hasConfig(_deviceSn, _ftpConfigFile.getFileNameOnly());
                                // A "saveConfig" entry is attached only when the zip is not yet in
                                // history.
                                _errors.Add(new FTPConfigError(1, true, info("lastConfig", _ftpConfigFile.getOriginRetrievedDate()), null, isInHistory?null:"saveConfig"));
                            }
                            else
                            {
                                addErrorFtp(3, info("configFileInterpretError"));
                            }
                        }
                    }
                }
                catch(Exception ee)
                {
                    addErrorFtp(3, info("configFileInterpretError")+" : "+ee);
                }

                // get last logs
                try
                {
                    // type 1 means no log files, 2 means the newest log is over 48 hours old, and
                    // 0 means it is recent. The listing is sorted by date, so the last entry is
                    // the newest.
                    int type = 1;
                    progress(current++, total);
                    FtpListItem[] logs = e.GetListing(_ftpDir + "/" + _deviceSn + "/LOG");
                    if (logs.Length > 0)
                    {
                        FTPService.FTPFileDateComparer.Sort(logs);
                        _ftpLastLogFileDate = logs[logs.Length - 1].Modified;
                        if((DateTime.Now - _ftpLastLogFileDate).TotalHours > 48)
                        {
                            type = 2;
                        }
                        else
                        {
                            type = 0;
                        }
                    }
                    // Data files are checked only when logs are missing or old, or in diag mode: 2
                    // days back normally, 7 in diag.
                    if (type != 0 || _isDiagOnly)
                    {
                        const int lastForDiag = 7;
                        const int last = 2;
                        int days = _isDiagOnly ? lastForDiag : last;
                        progress(current++, total);

                        List<FtpListItem> dataFiles = _ftp.getDataFilesSince(e, _deviceSn, DateTime.Now, days);
                        if (dataFiles.Count > 0)
                        {
                            // A last data file under 60 hours old counts as contact and sets type
                            // to 0. For example, a 50-hour-old log gives type 2, a 10-hour-old
                            // data file turns it into 0, and the lastLog line is shown.
                            if (((DateTime.Now - dataFiles[dataFiles.Count - 1].Modified).TotalHours < 60))
                            {
                                int historyCount = 0;
                                foreach (var item in dataFiles)
                                {
                                    if (FTPConfigHistory.Instance.hasFile(_deviceSn, item.Name, (int)item.Size))
                                    {
                                        historyCount++;
                                    }
                                }
                                type = 0;
                                // "saveData" is attached only when some listed files are not in
                                // history.
                                _errors.Add(new FTPConfigError(1, true, info("lastData", dataFiles[dataFiles.Count - 1].Name, StringUtilities.getTimeSpanString(DateTime.Now - dataFiles[dataFiles.Count - 1].Modified, null, false, true)) + "\n(" + info("dataFilesFound", dataFiles.Count, StringUtilities.getTimeSpanString(DateTime.Now - dataFiles[0].Modified, null, false, true), historyCount) + ")"
                                , null, historyCount<dataFiles.Count?"saveData":null));
                            }
                        }
                    }
                    else
                    {
                        progress(current++, total);
                    }
                    if (type == 2)
                    {
                        _errors.Add(new FTPConfigError(4, true, info("oldConnect",(int)(DateTime.Now - _ftpLastLogFileDate).TotalDays) + "\n"+"Last log file is : "+logs[logs.Length - 1].Name
                        , null, "viewLog"));
                    }
                    else if (type == 0 && logs.Length > 0)
                    {
                        // Type 0 can be set from data files alone, so logs may be empty. The log
                        // entry is added only when a log file exists.
                        _errors.Add(new FTPConfigError(1, true, info("lastLog", logs[logs.Length - 1].Name, StringUtilities.getTimeSpanString(DateTime.Now - _ftpLastLogFileDate, null, false, true))
                        , null, "viewLog"));
                    }
                    else if (type == 1)
                    {
                        addErrorFtp(4, info("noDeviceConnection"));
                    }
                }
                catch(Exception ee)
                {
                    addErrorFtp(7, info("noDeviceConnection")+" : "+ee.Message);
                }
                // Reached even when later steps added errors.
                return true;
            }
            finally
            {
                if (requestConnection && e!=null)
                {
                    e.Dispose();
                }
            }
        }

        /// <summary>
        /// Null until doFTPRetrieval reads a config from the server.
        /// </summary>
        public IJIDevice getFtpLastConfigObject()
        {
            return _ftpConfigObject;
        }

        /// <summary>
        /// Uses the given client or takes one from FTPService. Returns the text of LOG/cfg.log, or
        /// null when it is missing, and disposes only a connection it opened.
        /// </summary>
        public static string getLastConfigLogFile(FtpClient c, string rootFtpDir, string deviceSn)
        {
            bool requestConnection = false;
            try
            {

                if (c == null)
                {
                    c = FTPService.Instance.getConnection();
                }
                if (!c.IsConnected)
                {
                    c.Connect();
                    requestConnection = true;
                }
                FtpListItem f = c.GetObjectInfo(rootFtpDir + "/" + deviceSn + "/LOG/cfg.log", false);
                if (f != null)
                {
                    MemoryFile mf = FTPService.Instance.getFile(c, f, 1024);
                    if (mf != null)
                    {
                        return StringUtilities.bytes2String(mf.getContent());
                    }
                }
            }
            finally
            {
                if (requestConnection && c != null)
                {
                    c.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Joins every .log file in LOG, each with a "&gt;&gt;&gt;&gt;&gt; &lt;path&gt;
        /// &lt;modified&gt;" header. It returns null when the folder lists nothing and "" when no
        /// .log is present.
        /// </summary>
        public string retrieveLastLogs()
        {
            int current = 0;
            int total = 0;
            string c = "";
            FtpClient client = null;
            bool requestConnection = false;
            try
            {
                progress(current++, total);
                if (client == null)
                {
                    client = _ftp.getConnection();
                }
                if (!client.IsConnected)
                {
                    client.Connect();
                    requestConnection = true;
                }
                progress(current++, total);
                FtpListItem[] f = client.GetListing(_ftpDir + "/" + _deviceSn + "/LOG");
                if (f.Length > 0)
                {
                    foreach (FtpListItem item in f)
                    {
                        if (item != null && item.Name.EndsWith(".log"))
                        {
                            total++;
                        }
                    }
                    foreach (FtpListItem item in f)
                    {
                        if (item != null && item.Name.EndsWith(".log"))
                        {
                            progress(current++, total);
                            MemoryFile mf = FTPService.Instance.getFile(client, item,1024);
                            if (mf != null)
                            {
                                string content = StringUtilities.bytes2String(mf.getContent());
                                c += ">>>>> " + item.FullName + " " + item.Modified + "\r\n" + content + "\r\n\r\n";
                            }
                        }
                    }
                    return c;
                }
            }
            finally
            {
                if (requestConnection && client!=null)
                {
                    client.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the status, so the caller's object is not changed, and moves Sent forward. While
        /// cmd.sh still names the hash, it stays Sent with cmd.sh's date. Otherwise it becomes
        /// Downloaded now, and cfg.log may raise it further.
        /// </summary>
        public static Doublet<ConfigUpdatingStatus,DateTime> updateConfigStatus(FtpClient c, string rootFtpDir, string deviceSn, string masterSn, string hash, Doublet<ConfigUpdatingStatus,DateTime> currentStatus)
        {
            if (currentStatus == null)
            {
                currentStatus = new Doublet<ConfigUpdatingStatus, DateTime>(ConfigUpdatingStatus.Sent, DateTime.MinValue);
            }
            else
            {
                currentStatus = new Doublet<ConfigUpdatingStatus, DateTime>(currentStatus.Key, currentStatus.Value);
            }
            if (currentStatus.Key == ConfigUpdatingStatus.Sent)
            {
                FtpListItem cmdSh = c.GetObjectInfo(rootFtpDir + "/" + (masterSn == null ? deviceSn : masterSn) + "/cmd.sh", true); // if standalone or master, read from compteur/cmd.sh otherwise compteur/master/cmd.sh
                if (cmdSh != null)
                {
                    MemoryFile mf = FTPService.Instance.getFile(c, cmdSh);
                    if (parseCommandSh(mf).hasSameConfig(deviceSn, hash) > 0)
                    {
                        currentStatus.Value = mf.getOriginRetrievedDate() ?? DateTime.MinValue;
                        return currentStatus;
                    }
                }
                currentStatus.Key = ConfigUpdatingStatus.Downloaded;
                currentStatus.Value = DateTime.Now;
            }

            // A log result wins over the cmd.sh result.
            var next = updateConfigStatusFromLog(c, rootFtpDir, deviceSn, hash);
            if (next != null)
                return next;
            return currentStatus;
        }

        /// <summary>
        /// Reads the first 13 characters as "yyMMdd HHmmss". A short or unparsable line gives the
        /// current time.
        /// </summary>
        protected static DateTime getLogLineDate(string line)
        {
            try
            {
                return DateTime.ParseExact(line.Substring(0, 13), "yyMMdd HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch(Exception){}
            return DateTime.Now;
        }

        /// <summary>
        /// Any line with "config updated &lt;hash&gt;" returns Completed at once. Otherwise the
        /// last "updating config" line for the hash gives Started. If neither matches, the result
        /// is null, as it is with no log.
        /// </summary>
        public static Doublet<ConfigUpdatingStatus,DateTime> updateConfigStatusFromLog(FtpClient c, string rootFtpDir, string deviceSn, string hash)
        {
            string lastLog = getLastConfigLogFile(c, rootFtpDir, deviceSn);
            if (!string.IsNullOrEmpty(lastLog))
            {
                string[] lines = lastLog.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Doublet<ConfigUpdatingStatus, DateTime> res = null;
                for (int i=0;i<lines.Length;i++)
                {
                    string line = lines[i];
                    if (line.Contains("config updated " + hash))
                    { // SUCCESS!!!
                        DateTime dt = getLogLineDate(line);
                        return new Doublet<ConfigUpdatingStatus, DateTime>(ConfigUpdatingStatus.Completed,dt);
                    }else if (line.Contains("updating config end " + hash) || line.Contains("updating config " + hash))
                    {
                        DateTime dt = getLogLineDate(line);
                        res = new Doublet<ConfigUpdatingStatus, DateTime>(ConfigUpdatingStatus.Started, dt);
                    }
                }
                return res;
            }
            return null;
        }

        public void addErrorFtp(int level, string message)
        {
            _errors.Add(new FTPConfigError(level, true, message,null,null));
        }

        public void addErrorConfig(int level, string message)
        {
            _errors.Add(new FTPConfigError(level, false, message, null, null));
        }

        private FTPConfigError _removedError;
        /// <summary>
        /// Both flags clear everything. One flag removes only that kind. Neither flag removes
        /// nothing.
        /// </summary>
        public void clearErrors(bool ftp, bool config)
        {
            if (ftp && config)
            {
                _errors.Clear();
                return;
            }
            for (int i = 0; i < _errors.Count; i++)
            {
                if (ftp)
                {
                    if (_errors[i]._isFtp)
                    {
                        _errors.RemoveAt(i--);
                    }
                }
                else if (config)
                {
                    if (!_errors[i]._isFtp)
                    {
                        _errors.RemoveAt(i--);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last message in list order of the given kind whose level is at least
        /// minLevel, or null.
        /// </summary>
        public string getMostImportantError(bool ftp, int minLevel)
        {
            int i = -1;
            for (int j = 0; j < _errors.Count; j++)
            {
                if (ftp != _errors[j]._isFtp) continue;
                if (_errors[j]._level < minLevel) continue;
                i = j;
            }
            if (i >= 0) return _errors[i]._message;
            return null;
        }

        /// <summary>
        /// Stable sort that puts config messages before FTP ones and keeps insertion order within
        /// each. The live list is returned.
        /// </summary>
        public List<FTPConfigError> getErrors()
        {
            Utilities.InsertionStableSort(_errors, (a, b) => {
                if (a._isFtp == b._isFtp) return 0;
                if (a._isFtp) return 1;
                return -1;
            });
            return _errors;
        }

    }
}
