/*
 * Abstract base for a device's parameter set that delegates naming, test-read and configuration
 * handling to a TemplatedParams built for the same device in the constructor. Most accessors first
 * check isTemplated, which holds only when the templated parameters carry a non-empty config id,
 * and return null or false otherwise. Subclasses supply dictionary and file conversion and the
 * recording/sending state. getDeviceState prefers a state pinned by setDeviceStateToUse over the
 * device's live one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.welrilio.model
{
    public abstract class DeviceParams : IDeviceParams
    {

        protected string _configName;

        protected TemplatedParams _templatedParams;
        protected IJIDevice _device;
        protected bool _loadedFromFrame;

        protected IJIDeviceState _loadedVersion;


        public abstract void fromDictionary(IDictionary<string, object> datas);

        public abstract IDictionary<string, object> toDictionary();


        public abstract MemoryFile[] toFiles();


        public abstract KeyValuePair<bool, bool?> isRecordingSending();


        public DeviceParams(IJIDevice device)
        {
            _device = device;
            _templatedParams = new TemplatedParams(_device);
        }

        public ITemplatedParams getTemplatedParams()
        {
            return _templatedParams;
        }

        public bool isTemplated()
        {
            return !String.IsNullOrEmpty(_templatedParams.getParamConfigId());
        }

        /// <summary>
        /// Untemplated params always report no test read, and setDoTestRead ignores writes in that
        /// case.
        /// </summary>
        public bool getDoTestRead()
        {
            if (!isTemplated())
                return false;

            return _templatedParams.getDoTestRead();
        }

        public void setDoTestRead(bool value)
        {
            if (isTemplated())
                _templatedParams.setDoTestRead(value);
        }

        public void clearConfiguration(bool reinit)
        {
            _templatedParams.clearConfiguration(reinit);
        }

        public string getName()
        {
            if (!isTemplated())
                return null;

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

        /// <summary>
        /// Returns the pinned state if one was set, otherwise asks the device on every call.
        /// </summary>
        public IJIDeviceState getDeviceState()
        {
            if (_loadedVersion != null)
                return _loadedVersion;
            return _device.getDeviceState();
        }

        /// <summary>
        /// Returns null when untemplated, and also when nothing matches, because
        /// getTemplatesWithControl then yields a one-element array holding null.
        /// </summary>
        public string getFirstTemplateWithUs()
        {
            var templates = getTemplatesWithControl("VCalibrate", true);
            if (templates != null && templates.Length >= 1)
                return templates[0];
            return null;
        }

        /// <summary>
        /// Scans every templated value for fields whose control type equals controlName, ignoring
        /// case. When nothing matches while templated, the result is a one-element array holding
        /// null rather than an empty array.
        /// </summary>
        public string[] getTemplatesWithControl(string controlName, bool returnFirst)
        {
            if (!isTemplated())
                return null;
            List<string> res = null;
            string first = null;
            foreach (var e in _templatedParams.toDictionary())
            {
                IFieldInfoWithContext fi = _templatedParams.getDefinition(e.Key);
                if (fi != null && String.Equals(fi.getControlType(), controlName, StringComparison.OrdinalIgnoreCase))
                {
                    if (first == null)
                    {
                        first = e.Key;

                        // Only the first key is trimmed to its prefix, e.g. key "us1.cal" with
                        // field name "cal" gives "us1"; later matches keep the full key.
                        if (first.EndsWith("." + fi.name()))
                            first = first.Substring(0, first.Length - fi.name().Length - 1);

                        if (returnFirst)
                            return new string[] { first };
                        else
                            continue;
                    }
                    // The list is created lazily on the second match and seeded with the trimmed
                    // first key.
                    if (res == null)
                    {
                        res = new List<string>();
                        res.Add(first);
                    }
                    res.Add(e.Key);
                }
            }
            if (res == null)
                return new string[] { first };
            return res.ToArray();
        }

        /// <summary>
        /// Flags params built from a partial send; DeviceParamsFilesWithInfo reads it through
        /// isFromPartialSend to decide whether to send dependent-only changes.
        /// </summary>
        protected bool _paramsFromPartialSend;

        public void setIsFromPartialSend(bool fromPartial)
        {
            _paramsFromPartialSend = fromPartial;
        }

        public bool isFromPartialSend()
        {
            return _paramsFromPartialSend;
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
        /// Hook for subclasses; the base does nothing.
        /// </summary>
        public virtual void init()
        {

        }
    }
}
