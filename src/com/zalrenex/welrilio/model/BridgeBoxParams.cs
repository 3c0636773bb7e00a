using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using System.Collections.Generic;
using System.IO;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// Parameter model of the older firmwares: the device files are matched against the "old"
    /// templates of TemplatedParams, and written back from them.
    /// </summary>
    public class BridgeBoxParams : IBridgeBoxParams
    {
        protected IJIDevice _device;
        protected TemplatedParams _templatedParams;
        protected string _configName;
        protected bool _loadedFromFrame;
        protected IJIDeviceState _loadedVersion;
        protected bool _paramsFromPartialSend;

        public BridgeBoxParams(IJIDevice device)
        {
            _device = device;
            _templatedParams = new TemplatedParams(device);
        }

        public ITemplatedParams getTemplatedParams()
        {
            return _templatedParams;
        }

        public List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>> getParamDefinitions()
        {
            return _templatedParams.getParamDefinitions();
        }

        public string getParametersListSlotName(string name, IBlockInfo template)
        {
            return _templatedParams.getParametersListSlotName(name, template);
        }

        public void clearFiles()
        {
            _templatedParams.clearFiles();
        }

        public void fromFiles(IEnumerable<MemoryFile> files)
        {
            fromFiles(files, null, true);
        }

        /// <summary>
        /// The files are handed to the templated params under their lower-cased absolute names,
        /// then read through the templates.
        /// </summary>
        public void fromFiles(IEnumerable<MemoryFile> files, IBridgeBoxParams cloneFrom, bool doToFiles)
        {
            _loadedFromFrame = true;
            List<string> names = new List<string>();
            if (files != null)
            {
                foreach (MemoryFile f in files)
                {
                    if (f != null && f.getAbsoluteName() != null)
                    {
                        _templatedParams.setFile(f);
                        names.Add(f.getAbsoluteName().ToLowerInvariant());
                    }
                }
            }
            _templatedParams.InsertParametersFromFiles(names, cloneFrom == null ? null : cloneFrom.getTemplatedParams(), doToFiles);
        }

        public IUsCapabilities[] getUsCapabilities()
        {
            List<IUsCapabilities> res = new List<IUsCapabilities>();
            string[] templates = getTemplatesWithControl("VCalibrate", false);
            if (templates != null)
            {
                foreach (string t in templates)
                {
                    res.Add(new USCapabilities(_device, t));
                }
            }
            return res.ToArray();
        }

        public void init()
        {
            _templatedParams.clearFiles();
        }

        public void setRfPower(int value)
        {
            _templatedParams.setRfPower(value);
        }

        /// <summary>
        /// The old model has no settings file of its own: its single file is the zip of its files.
        /// </summary>
        public MemoryFile toConfigFile()
        {
            return new MemoryFile("/config.zip", DeviceUtilities.createDeviceZipFromFiles(toFiles()));
        }

        public void fromConfigFile(MemoryFile file)
        {
            fromFiles(DeviceUtilities.getZipContent(new MemoryStream(file.getContent())), null, false);
        }

        public IContext getDefaultMathContext()
        {
            return _templatedParams.getDefaultMathContext();
        }

        public void fromDictionary(IDictionary<string, object> datas)
        {
            _templatedParams.fromDictionary(datas);
        }

        public IDictionary<string, object> toDictionary()
        {
            return _templatedParams.toDictionary();
        }

        public string getConfigName()
        {
            return _configName;
        }

        public void setConfigName(string name)
        {
            _configName = name;
        }

        public IJIDeviceState getDeviceState()
        {
            if (_loadedVersion != null)
                return _loadedVersion;
            return _device.getDeviceState();
        }

        public void setDeviceStateToUse(IJIDeviceState state)
        {
            _loadedVersion = state;
        }

        public bool getDoTestRead()
        {
            return _templatedParams.getDoTestRead();
        }

        public void setDoTestRead(bool value)
        {
            _templatedParams.setDoTestRead(value);
        }

        public string getFirstTemplateWithUs()
        {
            return _templatedParams.getFirstTemplateWithUs();
        }

        public string getName()
        {
            return _templatedParams.getName();
        }

        public string[] getTemplatesWithControl(string controlName, bool returnFirst)
        {
            return _templatedParams.getTemplatesWithControl(controlName, returnFirst);
        }

        public bool IsLoadedFromFrame()
        {
            return _loadedFromFrame;
        }

        /// <summary>
        /// Key: some used template has a non-empty "_rec" value. Value: the same for "_send", or
        /// null when no template has a "_send" value at all.
        /// </summary>
        public KeyValuePair<bool, bool?> isRecordingSending()
        {
            bool recording = false;
            bool? sending = null;
            Dictionary<string, IBlockInfo> templates = _templatedParams.getUsedTemplates();
            if (templates != null)
            {
                foreach (var item in templates)
                {
                    object rec = _templatedParams.getValue(item.Key + "_rec", true);
                    if (rec != null && rec.ToString().Length > 0)
                        recording = true;
                    object send = _templatedParams.getValue(item.Key + "_send", true);
                    if (send != null)
                        sending = (sending ?? false) || send.ToString().Length > 0;
                }
            }
            return new KeyValuePair<bool, bool?>(recording, sending);
        }

        public bool isTemplated()
        {
            return !string.IsNullOrEmpty(_templatedParams.getParamConfigId());
        }

        public MemoryFile[] toFiles()
        {
            return _templatedParams.toFiles();
        }

        public void clearConfiguration(bool reinit)
        {
            _templatedParams.clearConfiguration(reinit);
        }

        public void setIsFromPartialSend(bool fromPartial)
        {
            _paramsFromPartialSend = fromPartial;
        }

        public bool isFromPartialSend()
        {
            return _paramsFromPartialSend;
        }
    }
}
