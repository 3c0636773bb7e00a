/*
 * Device parameter set backed by NewTemplatedParams that loads from and saves to device files.
 * fromFiles records every supplied file by lower-cased path and optionally clones another
 * parameter set. It then restores state from the /sys.ijsz config file or, failing that, from the
 * other files through a BridgeBoxParams. toFiles commits pending changes and returns the template
 * files, with the config file first on bridge-box devices. The config file stores the compact
 * parameter JSON, the templates variant under $tv and each loaded file's CRC under $f;
 * fromConfigFile reloads the CRCs as content-less placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.parser;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace com.zalrenex.welrilio.model
{
    public class NewDeviceParams: IBridgeBoxParams, IDeviceParams
    {
        /// <summary>
        /// Static switch shared by all instances: when true the config file is written compressed,
        /// otherwise as plain JSON text; fromConfigFile reads both forms.
        /// </summary>
        public static bool CompressConfig = true;

        protected string _configName;

        protected NewTemplatedParams _templatedParams;
        protected IJIDevice _device;
        protected bool _loadedFromFrame;
        protected IJIDeviceState _loadedVersion;

        /// <summary>
        /// Set only by the fromFiles fallback when no config file was loaded.
        /// </summary>
        protected BridgeBoxParams _oldParams;

        public event EventHandler<EventArgs> UnattendedChanged;

        /// <summary>
        /// Maps a lower-cased absolute path to the file last seen; entries restored from the config
        /// file's CRC list have no content.
        /// </summary>
        protected Dictionary<string, MemoryFile> _filesLoaded = new Dictionary<string, MemoryFile>();

        protected string _templateEdit;

        public NewDeviceParams(IJIDevice device) : this(device, null)
        {
        }

        public NewDeviceParams(IJIDevice device, string templateEdit)
        {
            _device = device;
            _templateEdit = templateEdit;
            _templatedParams = new NewTemplatedParams(this);
            // Re-raised through this object's UnattendedChanged, keeping the templated params as
            // sender.
            _templatedParams.UnattendedChanged += _templatedParams_UnattendedChanged;
        }


        private void _templatedParams_UnattendedChanged(object sender, EventArgs e)
        {
            UnattendedChanged?.Invoke(sender, e);
        }

        public BridgeBoxParams getOldParams()
        {
            return _oldParams;
        }

        public void OnStateChanged()
        {
            _templatedParams.getParamsHolder().OnEvent(NewParamsHolder.EV_STATE);
        }

        /// <summary>
        /// The value is stored before the event fires so handlers can read it.
        /// </summary>
        public void OnAppStateChanged(string name, string value)
        {
            _templatedParams.getParamsHolder().AddExtraValue(name, value);
            _templatedParams.getParamsHolder().OnEvent(NewParamsHolder.EV_APP_STATE);
        }

        public void OnOldChanged()
        {
            _templatedParams.getParamsHolder().OnEvent(NewParamsHolder.EV_OLD);
        }

        public string getTemplateEdit()
        {
            return _templateEdit;
        }

        public IJIDevice getDevice()
        {
            return _device;
        }

        public ITemplatedParams getTemplatedParams()
        {
            return _templatedParams;
        }

        public bool isTemplated()
        {
            return !string.IsNullOrEmpty(_templatedParams.getParamConfigId());
        }

        /// <summary>
        /// Test reads are not supported here; the setter below ignores its value.
        /// </summary>
        public bool getDoTestRead()
        {
            return false;
        }

        public void setDoTestRead(bool value)
        {

        }

        public void clearConfiguration(bool reinit)
        {
            _templatedParams.clearConfiguration(reinit);
        }

        public string getName()
        {
            return _templatedParams.getName();
        }

        public bool IsLoadedFromFrame()
        {
            return _loadedFromFrame;
        }

        public void setDeviceStateToUse(IJIDeviceState state)
        {
            _loadedVersion = state;
        }

        public IJIDeviceState getDeviceState()
        {
            if (_loadedVersion != null)
                return _loadedVersion;
            return _device.getDeviceState();
        }

        public string getFirstTemplateWithUs()
        {
            var templates = getTemplatesWithControl("VCalibrate", true);
            if (templates != null && templates.Length >= 1)
                return templates[0];
            return null;
        }

        public string[] getTemplatesWithControl(string controlName, bool returnFirst)
        {
            return _templatedParams.getTemplatesWithControl(controlName, returnFirst);
        }

        public string getConfigName()
        {
            return _configName;
        }

        public void setConfigName(string name)
        {
            _configName = name;
        }


        /// <summary>
        /// Commits any open holder transaction first so the generated files reflect the latest
        /// edits.
        /// </summary>
        public MemoryFile[] toFiles()
        {
            ((NewParamsHolder)_templatedParams.getParamsHolder()).commitTransaction();
            MemoryFile[] tofiles = _templatedParams.toFiles();
            bool hasConfigFile = true;
            // Only bridge-box devices get /sys.ijsz, placed at index 0 ahead of the template
            // files.
            if (!DeviceInformations.isBridgeBox(_device.getDeviceId()))
                hasConfigFile = false;

            MemoryFile[] rfile = tofiles;
            if (hasConfigFile)
            {
                rfile = new MemoryFile[tofiles.Length + (hasConfigFile ? 1 : 0)];
                rfile[0] = toConfigFile();
                Array.Copy(tofiles, 0, rfile, 1, tofiles.Length);
            }

            // if it is a _ mode replace by the _ file
            if (_filesLoaded != null)
            {
                // A crontab whose other-prefixed counterpart was loaded under /system takes that
                // loaded name; e.g. generated crontab1 becomes /system/_crontab1 if that path was
                // loaded.
                for (int i = 0; i < rfile.Length; i++)
                {
                    string crontabSubPath = null;
                    bool cronUndeleted = true;
                    if (rfile[i].getFileNameOnly().StartsWith("crontab"))
                        crontabSubPath = rfile[i].getFileNameOnly().Substring("crontab".Length);
                    else if (rfile[i].getFileNameOnly().StartsWith("_crontab"))
                    {
                        crontabSubPath = rfile[i].getFileNameOnly().Substring("_crontab".Length);
                        cronUndeleted = false;
                    }
                    if (!string.IsNullOrEmpty(crontabSubPath))
                    {
                        if (cronUndeleted)
                        {
                            if (_filesLoaded.ContainsKey("/system/_crontab" + crontabSubPath))
                                rfile[i] = new MemoryFile("/system/_crontab" + crontabSubPath, rfile[i]);
                        }
                        else
                        {
                            if (_filesLoaded.ContainsKey("/system/crontab" + crontabSubPath))
                                rfile[i] = new MemoryFile("/system/crontab" + crontabSubPath, rfile[i]);
                        }
                    }
                }
            }
            return rfile;


        }

        /// <summary>
        /// Static counter shared across instances, used only to tag fromFiles log lines.
        /// </summary>
        static int fromFilesStart = 0;

        /// <summary>
        /// In the new-holder case with no templates variant, recording is true when the
        /// dataInfosAll(1,'') expression yields a non-empty string. Otherwise recording depends on
        /// any **._rec string value, with null read as false. Sending stays nullable, taken
        /// directly from **._send.
        /// </summary>
        public KeyValuePair<Boolean, Boolean?> isRecordingSending()
        {
            Boolean recording = false;
            Boolean? sending = null;

            if (_templatedParams.getParamsHolder() is NewParamsHolder && string.IsNullOrEmpty(_templatedParams.getTemplatesVariant()))
            {
                var val = _templatedParams.getMathParser().parseInfix("dataInfosAll(1,'')", 0).getStringValue(_templatedParams.getDefaultMathContext());
                if (!string.IsNullOrEmpty(val))
                    recording = true;
            }
            else
                recording = _templatedParams.hasStringValues("**._rec") ?? false;
            sending = _templatedParams.hasStringValues("**._send");

            return new KeyValuePair<bool, bool?>(recording, sending);
        }

        public void fromDictionary(IDictionary<string, object> datas)
        {
            _templatedParams.fromDictionary(datas);
        }

        public IDictionary<string, object> toDictionary()
        {
            return _templatedParams.toDictionary();
        }

        public void clearFiles()
        {
            _filesLoaded.Clear();
            getTemplatedParams().clearFiles();
        }

        public void fromFiles(IEnumerable<MemoryFile> files)
        {
            fromFiles(files, null, true);
        }

        /// <summary>
        /// Order matters: files are recorded, cloneFrom is applied (its init clears that record),
        /// the files are recorded again, and then the device's config file is applied so it
        /// overrides cloned values.
        /// </summary>
        public void fromFiles(IEnumerable<MemoryFile> files, IBridgeBoxParams cloneFrom, bool doToFiles)
        {
            _loadedFromFrame = true;

            int curFromFilesStart = fromFilesStart++;
            Console.WriteLine("fromFiles --start " + curFromFilesStart);

            MemoryFile fileConfigFile = null;
            int ticks = Environment.TickCount;
            if (files != null)
            {
                foreach (MemoryFile f in files)
                {
                    var key = f.getAbsoluteName().ToLowerInvariant();
                    _filesLoaded[key] = f;


                    // The config file is recognised under /sys.ijsz or any name that fileNameToOn
                    // maps to it; if several match, the last one wins.
                    if (key.Equals("/sys.ijsz"))
                        fileConfigFile = f;
                    else if (DEVUT.fileNameToOn(key).Equals("/sys.ijsz"))
                        fileConfigFile = f;
                }
            }
            if (cloneFrom != null)
            {
                // Cloning from another NewDeviceParams goes through its config file; any other
                // kind is converted with fromOldTemplatedParams. An exception from
                // hasSendConfigFiles is swallowed and treated as false.
                if (cloneFrom is NewDeviceParams)
                {
                    Console.WriteLine("fromFiles clf0 " + curFromFilesStart);
                    bool sendConfigPresent = false;
                    try
                    {
                        sendConfigPresent = cloneFrom.getTemplatedParams().hasSendConfigFiles();
                    }
                    catch { }

                    init();
                    var configFile = ((NewDeviceParams)cloneFrom).toConfigFile();
                    Console.WriteLine("fromFiles clf0.1 " + curFromFilesStart + " " + ((Environment.TickCount - ticks) / 1000.0) + " s");
                    fromConfigFile(configFile);

                    if (sendConfigPresent)
                    {
                        _templatedParams.markSendConfigPresent();
                    }

                    Console.WriteLine("fromFiles clf0.2 " + curFromFilesStart + " " + ((Environment.TickCount - ticks) / 1000.0) + " s");
                }
                else
                {
                    Console.WriteLine("fromFiles clf1 " + curFromFilesStart);
                    init();
                    _templatedParams.fromOldTemplatedParams(cloneFrom.getTemplatedParams());
                }
            }

            // init cleared the tracked files, so the supplied files are recorded again.
            if (cloneFrom != null && files != null)
            {
                foreach (MemoryFile f in files)
                    _filesLoaded[f.getAbsoluteName().ToLowerInvariant()] = f;
            }

            var configFileLoaded = false;
            if (fileConfigFile != null)
            {
                Console.WriteLine("fromFiles fcf2 " + curFromFilesStart);
                // A failing config file is logged, and the fallback below is used instead.
                try
                {
                    fromConfigFile(fileConfigFile);
                    configFileLoaded = true;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("fromConfigFile /sys.ijsz failed: {0}\r\n{1}", ex.Message, ex.StackTrace);
                }
            }

            // If any file was supplied, the old-format parser rebuilds the state and it is
            // converted. With an empty sequence on firmware that is not block mode, only the
            // templates variant is set, oldv4 for V4 devices.
            if (files != null && !configFileLoaded)
            {
                bool found = false;
                foreach (var fff in files)
                {
                    found = true;
                    break;
                }

                if (found)
                {
                    Console.WriteLine("fromFiles ff3 " + curFromFilesStart + " fallback");
                    _oldParams = new BridgeBoxParams(_device);
                    _oldParams.fromFiles(files, cloneFrom, doToFiles);
                    _templatedParams.fromOldTemplatedParams(_oldParams.getTemplatedParams());
                }
                else if (!configFileLoaded && !DeviceInformations.isBlockModeFirmware(getDeviceState().FirmwareRevision))
                {
                    Console.WriteLine("fromFiles ff4 " + curFromFilesStart);
                    _templatedParams.setTemplatesVariant(DeviceInformations.isV4(getDeviceState().DeviceType) ? "oldv4" : "old");
                }
            }

            Console.WriteLine("fromFiles " + curFromFilesStart + " " + ((Environment.TickCount - ticks) / 1000.0) + " s");

            // Runs toFiles for its side effects, such as the transaction commit; the returned
            // files are discarded.
            if (doToFiles)
                toFiles();

        }

        /// <summary>
        /// Builds one capability object per VCalibrate template key.
        /// </summary>
        public IUsCapabilities[] getUsCapabilities()
        {
            List<IUsCapabilities> res = new List<IUsCapabilities>();

            foreach (var t in getTemplatesWithControl("VCalibrate", false))
            {
                res.Add(new USCapabilities(_device, t));
            }

            return res.ToArray();
        }

        public void init()
        {
            _filesLoaded.Clear();
            getTemplatedParams().initConfig();
        }

        public void setRfPower(int value)
        {
            getTemplatedParams().setRfPower(value);
        }

        /// <summary>
        /// Builds the compact JSON, adds $tv when a variant is set, and adds $f mapping each loaded
        /// file's lower-cased path to its CRC32. Send-config device paths are listed only when
        /// send-config files are present; an exception during that check counts as absent.
        /// </summary>
        public MemoryFile toConfigFile()
        {
            JObject compactConfigJson = ((NewParamsHolder)_templatedParams.getParamsHolder()).toCompactConfigJson();

            if (_templatedParams.getTemplatesVariant() != null)
                compactConfigJson.Add("$tv", _templatedParams.getTemplatesVariant());

            bool hasSendConfigFile = false;
            try
            {
                hasSendConfigFile = _templatedParams.hasSendConfigFiles();
            }
            catch
            {
            }

            JObject jFiles = new JObject();
            foreach (var f in _filesLoaded.Values)
            {
                var path = f.getAbsoluteName().ToLowerInvariant();

                if (hasSendConfigFile || !TemplatedParams.IsSendConfigDeviceFilePath(path))
                    jFiles.Add(path, f.getCRC32());
            }
            compactConfigJson.Add("$f", jFiles);

            if (CompressConfig)
            {
                return new MemoryFile("/sys.ijsz", JsonUtilities.compressJson(compactConfigJson));
            }

            return new MemoryFile("/sys.ijsz", StringUtilities.string2Bytes(compactConfigJson.ToString()));
        }

        public void fromConfigFile(MemoryFile file)
        {
            JObject json = null;
            // Content starting with '{' is parsed as plain JSON and anything else is decompressed,
            // matching both toConfigFile outputs.
            if (file.getContent().Length != 0 && file.getContent()[0] == '{')
                json = JObject.Parse(StringUtilities.bytes2String(file.getContent()));
            else
                json = JsonUtilities.decompressJson(file.getContent());

            var oldTv = _templatedParams.getTemplatesVariant();
            var tv = json.Value<string>("$tv");
            _templatedParams.setTemplatesVariant(tv);

            int ticks = Environment.TickCount;
            // A variant change or changed config resets and reinitialises the templates before
            // loading. Moving from a variant to none also authorises block upgrades on the device.
            if (tv != oldTv || _templatedParams.hasConfigChanged())
            {
                if (tv != oldTv && tv == null)
                    _device.setBlockUpgradeAuthorize(true);

                _templatedParams.reset();
                _templatedParams.initConfig();
            }

            var njfiles = json.Value<JObject>("$f");
            if (njfiles != null)
            {
                foreach (var r in njfiles.Properties())
                {
                    if (!string.IsNullOrEmpty(r.Name))
                    {
                        var k = r.Name.ToLowerInvariant();
                        // A CRC entry becomes a content-less placeholder only where no tracked
                        // file with content exists, so real files recorded by fromFiles are kept.
                        if (!_filesLoaded.TryGetValue(k, out var cached) || !HasFileContent(cached))
                            _filesLoaded[k] = new MemoryFile(r.Name, (uint)r.Value.Value<decimal>());
                    }
                }
            }

            Console.WriteLine("fromConfigFile " + ((Environment.TickCount - ticks) / 1000.0) + " s");

            // The send-config flag is read before the holder consumes the JSON and applied after
            // missing base templates are added; block visibility is re-evaluated last.
            bool sendConfigIndicated = TemplatedParams.CompactJsonIndicatesSendConfig(json);
            ((NewParamsHolder)_templatedParams.getParamsHolder()).fromCompactConfigJson(json);

            _templatedParams.addMissingBaseTemplates();

            if (sendConfigIndicated)
            {
                _templatedParams.markSendConfigPresent();
            }

            _templatedParams.reevaluateBlocksVisibility();
            Console.WriteLine("fromConfigFile full " + ((Environment.TickCount - ticks) / 1000.0) + " s");
        }


        private static bool HasFileContent(MemoryFile mf)
        {
            return mf != null && mf.getContent() != null && mf.getContent().Length != 0;
        }

        protected bool _paramsFromPartialSend;

        public void setIsFromPartialSend(bool fromPartial)
        {
            _paramsFromPartialSend = fromPartial;
        }

        public bool isFromPartialSend()
        {
            return _paramsFromPartialSend;
        }

        public IContext getDefaultMathContext()
        {
            return _templatedParams.getDefaultMathContext();
        }
    }

}
