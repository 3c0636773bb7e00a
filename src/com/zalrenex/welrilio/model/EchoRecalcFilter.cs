/*
 * Describes a filter that turns U8 echo data into one distance or height value through a named
 * EchoRecalc. The recalculator name, sensor type, sensor parameter JSON and output flag are plain
 * fields. The JsonIgnore members are built lazily from those fields by Device, RecalcType and
 * UsCapabilities. getValue configures the recalculator when needed and returns its distance or
 * height for one EchoInfo, and isValidFilter checks the same chain beforehand.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.model {
    public class EchoRecalcFilter : IFilterDefinition {

        protected string _echoRecalcName;
        protected string _sensorType;
        protected string _jsonConfig;
        protected bool _outputHeight;
        [JsonIgnore]
        protected IJIDevice _device;
        [JsonIgnore]
        protected EchoRecalc _recalc;
        [JsonIgnore]
        protected IUsCapabilities _usCapabilitiesCache;
        [JsonIgnore]
        protected IUserFilter _parent;

        public EchoRecalcFilter(string recalcType, string sensorType, string jsonConfig, bool outputHeight) {
            _echoRecalcName = recalcType;
            _sensorType = sensorType;
            _jsonConfig = jsonConfig;
            _outputHeight = outputHeight;
        }

        /// <summary>
        /// Passes clone false so the given device is kept. It then stores the recalculator and its
        /// capability set, so neither is looked up again.
        /// </summary>
        public EchoRecalcFilter(string recalcType, EchoRecalc recalc, bool outputHeight) : this(recalcType, recalc.getConfig().getDevice(), outputHeight, false) {
            _recalc = recalc;
            _usCapabilitiesCache = recalc.getConfig();
        }

        /// <summary>
        /// With clone true the device is not kept, and Device later rebuilds a new one from the
        /// sensor id and the serialized current parameters.
        /// </summary>
        public EchoRecalcFilter(string recalcType, IJIDevice deviceConfig, bool outputHeight, bool clone) {
            _echoRecalcName = recalcType;
            _outputHeight = outputHeight;
            if (!clone) {
                _device = deviceConfig;
            }
            _sensorType = deviceConfig.getDeviceState().getSensorIdString(true);
            _jsonConfig = JsonConvert.SerializeObject(deviceConfig.getCurrentParams().toDictionary());
        }

        public string EchoRecalcName {
            get { return _echoRecalcName; }
            set { _echoRecalcName = value; }
        }

        public string SensorType {
            get { return _sensorType; }
            set { _sensorType = value; }
        }

        public string SensorJsonConfig {
            get { return _jsonConfig; }
            set { _jsonConfig = value; }
        }

        /// <summary>
        /// Looked up by name through the provider registry. A null result is not cached, so each
        /// access retries. The instance comes from a provider's table, so filters with the same
        /// name can share one object.
        /// </summary>
        public EchoRecalc RecalcType {
            get {
                if (_recalc != null) {
                    return _recalc;
                }
                return _recalc = EchoRecalc.getEchoRecalc(_echoRecalcName);
            }
        }

        /// <summary>
        /// Builds a device only when none is held and JSON exists. It is created from _sensorType
        /// and marked as a saved configuration, and both its loaded and current parameters are
        /// filled from the same dictionary. Returns null when there is neither a device nor JSON.
        /// </summary>
        public IJIDevice Device {
            get {
                if (_device == null && !string.IsNullOrEmpty(_jsonConfig)) {
                    IDictionary<string, object> config = JsonConvert.DeserializeObject<IDictionary<string, object>>(_jsonConfig);
                    _device = IJIDevice.createFromDescUid(_sensorType);
                    _device.setOrigin(DeviceOrigin.SAVED_CONFIG);
                    _device.getLoadedParams().fromDictionary(config);
                    _device.getCurrentParams().fromDictionary(config);
                    _device.setDeviceLoaded(DateTime.Now, null);
                }
                return _device;
            }
        }

        /// <summary>
        /// Caches only a successful result. Null is returned, and retried on the next access, when
        /// there is no device or getFirstTemplateWithUs returns null.
        /// </summary>
        public IUsCapabilities UsCapabilities {
            get {
                if (_usCapabilitiesCache == null) {
                    IJIDevice device = Device;
                    if(device == null) { 
                        return null; 
                    }
                    string template = device.getCurrentParams().getFirstTemplateWithUs();
                    if(template == null) {
                        return null; 
                    }
                    _usCapabilitiesCache = new USCapabilities(device, template);
                }
                return _usCapabilitiesCache;
            }
        }


        public IDataTypeProbe OutputDataType {
            get {
                return DataTypeProbe.fromString(_outputHeight ? "14[128]" : "36[128]");
            }
        }

        public virtual bool isBaseDataTypeValid(IDataTypeProbe baseDataType) {
            return baseDataType != null && baseDataType.canBeExpressedAsDouble()
                    && baseDataType == DataTypeProbe.fromDataType(DataTypes.U8);
        }

        /// <summary>
        /// Each check goes through a lazy getter, so calling this can deserialize the device and
        /// trigger a provider file scan.
        /// </summary>
        public virtual bool isValidFilter(IOneDataProvider baseProvider) {
            if (baseProvider == null || baseProvider.getDataTypeProbe() == null
                    || baseProvider.getDataTypeProbe() != DataTypeProbe.fromDataType(DataTypes.U8)) {
                return false;
            }
            if (Device == null) {
                return false;
            }
            if (UsCapabilities == null) {
                return false;
            }
            if (RecalcType == null) {
                return false;
            }
            return true;
        }

        public IDataFilterProvider createProvider(IOneDataProvider baseProvider) {
            return new EchoRecalcDataProvider(baseProvider, this);
        }

        /// <summary>
        /// A filter with a parent is grouped under the parent's Id, and one without a parent under
        /// its recalculator name, e.g. "Foo" gives "Foo~ECHO".
        /// </summary>
        public string getGroup() {
            return _parent == null ? (_echoRecalcName + "~ECHO") : (_parent.Id + "~ECHO");
        }

        /// <summary>
        /// Only the four plain fields are copied; the copy rebuilds its device, recalculator and
        /// capabilities on its own.
        /// </summary>
        public IFilterDefinition clone(bool withParent) {
            EchoRecalcFilter f = new EchoRecalcFilter(_echoRecalcName, _sensorType, _jsonConfig, _outputHeight);
            if (withParent && _parent != null) {
                // false to avoid an infinite loop
                f._parent = _parent.clone(false, true);
            }
            return f;
        }

        public IUserFilter getParent() {
            return _parent;
        }

        public IFilterDefinition setParent(IUserFilter parent) {
            _parent = parent;
            return this;
        }

        /// <summary>
        /// Configures the recalculator only when it has no configuration yet, so a configuration
        /// set earlier by another holder of the shared object is kept. Returns NaN when ei or
        /// UsCapabilities is null, or when any step throws, including when RecalcType is null.
        /// </summary>
        public double getValue(EchoInfo ei) {
            if (ei != null && UsCapabilities != null) {
                try {
                    if (!RecalcType.hasConfig()) {
                        RecalcType.setConfiguration(UsCapabilities, UsCapabilities.getEchoFilter());
                    }
                    if (_outputHeight) {
                        return RecalcType.getHeight(ei);
                    }
                    return RecalcType.getDistance(ei);
                }catch (Exception) {
                }
            }
            return double.NaN;
        }
    }
}
