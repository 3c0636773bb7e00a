/*
 * Event raised when a sensor sends data on its own. It keeps the raw bytes and parses them into a
 * measurement through the binary-file reader, passing the sensor name along. The constructor reads
 * DataInterpreted once so the parse happens up front, and later reads reuse the cached value.
 */
using com.zalrenex.binary.datafile;
using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.wijilib {
    public class BaseSensorUnsolicitedDataEvent : BaseWijiComActivity {

        protected string _sensorName;
        protected ISensorLinkInfo _sensorInfos;
        protected byte[] _data;
        protected com.zalrenex.IMeasurement _dataInterpreted;

        public BaseSensorUnsolicitedDataEvent(string sensor, ISensorLinkInfo infos, byte[] data, WijiCom origin) : base(origin) {
            _sensorName = sensor;
            _sensorInfos = infos;
            _data = data;
            // Discarding the property value triggers parsing now, while the event is built, rather
            // than on a handler's first access.
            _ = DataInterpreted;
        }

        public string SensorName { get { return _sensorName; } }

        public ISensorLinkInfo Infos { get { return _sensorInfos; } }

        public byte[] Data { get { return _data; } }

        public com.zalrenex.IMeasurement DataInterpreted {
            get {
                // Only a non-null result is cached: if the bytes are null or yield no measurement,
                // the value stays null and parsing is tried again on every read.
                if(_dataInterpreted == null) {
                    if(_data != null) {

                        // Parsing starts at offset 0 and the file date is ignored; when several
                        // measurements come back, only the first is kept.
                        com.zalrenex.IMeasurement[] measures = BinaryFiles.readBinaryFile(_data, 0, out System.DateTime fileDate, _sensorName);

                        if(measures != null && measures.Length != 0) {
                            _dataInterpreted = measures[0];
                        }
                    }
                }
                return _dataInterpreted;
            }
        }
    }
}
