/*
 * Event arguments pairing a sensor name with its link information and the originating connection.
 */
namespace com.zalrenex.wijilib {
    public class BaseSensorActivityEvent : BaseWijiComActivity {

        protected string _sensorName;
        protected ISensorLinkInfo _sensorInfos;

        public BaseSensorActivityEvent(string sensor, ISensorLinkInfo infos, WijiCom wijiCom) : base(wijiCom) {
            this._sensorName = sensor;
            this._sensorInfos = infos;
        }

        public string SensorName { get { return this._sensorName; } }

        public ISensorLinkInfo Infos { get { return this._sensorInfos; } }
    }
}
