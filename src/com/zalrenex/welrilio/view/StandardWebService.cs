/*
 * Serves one WebSocket client: it pushes UI REPLACE messages, info lists and app database updates,
 * and answers REPLACE, CONF_OPEN and DB requests. The constructor hooks handlers onto
 * WijiManager.Instance and the static JsonConfigReader.AppDbChanged event, and Dispose unhooks
 * them, so every instance must be disposed or those shared sources keep it alive and keep sending
 * to it. When a connection opens with a controller present, a UI replace goes through the
 * controller first and updateMessages runs after it. The data type list is built once per instance
 * and reused for every later info request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using com.zalrenex.units;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using Newtonsoft.Json.Linq;
using WebSockets.Common;
using com.zalrenex.binary;

namespace com.zalrenex.welrilio.view {
    public class StandardWebService : BaseWebService, IExpertChangeListener {
        /// <summary>
        /// Holds the ack id of the most recent REPLACE built by doUIReplace, whether the caller
        /// gave it or it was generated.
        /// </summary>
        private string _lastReplaceAck;
        /// <summary>
        /// Lazily built cache of data type import infos ordered by translated label; when two infos
        /// translate to the same label, the later one overwrites the earlier.
        /// </summary>
        private SortedDictionary<string, KeyValuePair<int, DataTypeInfo.DataTypeImportInfo>> _dataTypesDic;
        /// <summary>
        /// Stays DateTime.MinValue until the first REPLACE completes without an exception, then
        /// keeps that first time.
        /// </summary>
        public DateTime uiReplaced = DateTime.MinValue;

        /// <summary>
        /// Each value becomes a cron key through its invariant string, so 0.01 gives "0.01" and
        /// 1440 gives "1440".
        /// </summary>
        private readonly double[] defaultCronValues = new double[] {
            0.0, 0.01, 0.05, 0.1, 0.2, 0.3, 1.0, 2.0, 3.0, 5.0, 6.0, 10.0, 15.0, 20.0, 30.0, 60.0, 120.0, 180.0, 240.0,
            360.0, 720.0, 1440
        };

        /// <summary>
        /// Event subscriptions start here and last until Dispose removes them.
        /// </summary>
        public StandardWebService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger, string opts)
            : base(stream, tcpClient, header, logger, opts) {
            WijiManager.Instance.SensorActivity += _SensorActivity;
            JsonConfigReader.AppDbChanged += OnAppDbChanged;
        }

        /// <summary>
        /// Any app database change, from any source, is forwarded to this client as an INFO
        /// message.
        /// </summary>
        private void OnAppDbChanged(object sender, GEventArgs2<string, JObject> e) {
            SendUpdatedDb(e.Value, e.Value2);
        }

        /// <summary>
        /// The base handling runs first; without a controller, no replace and no messages are sent
        /// on open.
        /// </summary>
        protected override void OnConnectionOpened() {
            base.OnConnectionOpened();
            if (_baseController != null) {
                OnConnectionOpenenedUiReplace();
                updateMessages();
            }
        }

        public virtual void OnConnectionOpenenedUiReplace() {
            _baseController?.doUIReplace(null);
        }

        public override void Dispose() {
            WijiManager.Instance.SensorActivity -= _SensorActivity;
            JsonConfigReader.AppDbChanged -= OnAppDbChanged;
            base.Dispose();
        }

        /// <summary>
        /// Sensor infos are sent before the REPLACE itself, so the client receives them first. A
        /// null data throws at the Count check, and the catch then returns false, after the infos
        /// may already have gone out.
        /// </summary>
        public virtual bool doUIReplace(JObject data, string ack) {
            Trace.TraceInformation("Web Service : UI Replace");

            try {
                // we update all the sensors
                SendInfosIfNeeded(null);

                // create a json object
                JObject jo = new JObject();
                // A missing ack is replaced by the tick count as text, for example "52340117".
                // After this ack is never null, so the later ack checks always pass and a REPLACE
                // is sent even when data is empty.
                if (ack == null)
                    ack = Environment.TickCount + "";
                _lastReplaceAck = ack;
                if (ack != null)
                    JsonUtilities.updateJPropertyString(jo, "ackId", ack);
                JsonUtilities.updateJPropertyString(jo, "type", "REPLACE");

                // and we have data
                if (data.Count > 0)
                    jo.Add("data", data);

                // and send it if there is somehing to send
                if (data.Count > 0 || ack != null)
                    Send(jo.ToString());

                // upon first replace, we record the time
                if (uiReplaced == DateTime.MinValue)
                    uiReplaced = DateTime.Now;

            } catch (Exception ex) {
                Trace.TraceError("Web Service : UI Replace ERROR : {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only REPLACE returns true; CONF_OPEN, DB and any unlisted type fall through to false.
        /// </summary>
        protected override bool treatMessage(IJIWebSocketProtocol wsp) {
            switch (wsp.Type) {
                case IJIWebSocketProtocol.RType.REPLACE: {
                    var ret = _baseController.doUIReplace(wsp.AckId);
                    return true;
                }
                case IJIWebSocketProtocol.RType.CONF_OPEN:
                    ViewServices.getInstance().ConfigureApplication();
                    break;
                case IJIWebSocketProtocol.RType.DB: {
                    // wsp.Data must be valid JSON, or JObject.Parse throws out of this method
                    // before any reply is sent. A null result from the store is reported to the
                    // client as {"action":"ERR"}.
                    JObject ret = JsonConfigReader.setCustomAppDbValue(wsp.Id, JObject.Parse(wsp.Data));
                    if (ret == null) {
                        ret = new JObject();
                        ret["action"] = "ERR";
                    }

                    // The reply echoes the request's ackId and id, so the client can match it to
                    // its DB request.
                    JObject jo = new JObject();
                    if (wsp.AckId != null)
                        JsonUtilities.updateJPropertyString(jo, "ackId", wsp.AckId);
                    JsonUtilities.updateJPropertyString(jo, "type", "DB");
                    jo["id"] = wsp.Id;
                    jo["data"] = ret;
                    Send(jo.ToString());
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// The cron map goes from the value to a label found under the translation key
        /// "_.cron.&lt;value&gt;", for example "_.cron.0.05". When no translation exists, the
        /// value's own text is used.
        /// </summary>
        public override void updateBaseState(JObject jo) {
            base.updateBaseState(jo);
            JsonUtilities.updateJPropertyBool(jo, "canSave", true);
            JObject joCron = new JObject();
            double[] dCronValues = defaultCronValues;
            foreach (double dcron in dCronValues) {
                JsonUtilities.updateJPropertyString(joCron, dcron.ToString(CultureInfo.InvariantCulture),
                    _baseController.getBaseTranslation("_.cron." + dcron.ToString(CultureInfo.InvariantCulture), dcron + "", null));
            }

            jo.Add("cron", joCron);

            updateInfosSensors(jo, true);
        }

        /// <summary>
        /// These four entries are added after the base entries, so the base lists must not already
        /// use these names, or JObject.Add throws.
        /// </summary>
        public override void updateInfosLists(JObject list) {
            base.updateInfosLists(list);

            JObject jo = getInfoDataTypes();
            JObject periph = getPeriphsList();
            list.Add("timezones", getTimeZones());
            list.Add("periph", periph);
            list.Add("dt", jo);
            list.Add("modbusApp", JsonConfigReader.getAppDb("modbusApp", false));
        }

        /// <summary>
        /// Builds a continent key mapped to {label, timezones}, where timezones maps each zone id
        /// to its display name.
        /// </summary>
        private JToken getTimeZones() {
            JObject ret = new JObject();
            foreach (KeyValuePair<string, string> continent in TimeZoneUtilities.getContinents(true)) {
                JObject jo = new JObject();
                jo.Add("label", continent.Value);
                JObject timeZones = new JObject();
                foreach (KeyValuePair<string, string> timeZoneId in TimeZoneUtilities.getTimezones(continent.Key, null)) {
                    timeZones[timeZoneId.Key] = timeZoneId.Value;
                }

                jo.Add("timezones", timeZones);
                ret.Add(continent.Key, jo);
            }

            return ret;
        }

        public virtual void updateMessages() {
        }

        /// <summary>
        /// Keys are peripheral ids as text. Id 3 gives key "3" with a label ending in " (3)". With
        /// no boards the object is empty.
        /// </summary>
        public JObject getPeriphsList() {
            var boards = _baseController.getBoards();
            var ret = new JObject();
            if (boards != null) {
                int[] lKids = boards.getPeriphIds(null, null, null);
                foreach (var l in lKids) {
                    JObject joKid = new JObject();
                    JsonUtilities.updateJPropertyString(joKid, "label", boards.getBoard(l).getTranslatedName(l).Translation + " (" + l + ")");
                    ret.Add(l + "", joKid);
                }
            }

            return ret;
        }

        /// <summary>
        /// The cache skips import keys of 64 or higher and infos whose base type is a space.
        /// Entries are emitted by the import key, in label order.
        /// </summary>
        public JObject getInfoDataTypes() {
            JObject ret = new JObject();
            if (_dataTypesDic == null) {
                _dataTypesDic = new SortedDictionary<string, KeyValuePair<int, DataTypeInfo.DataTypeImportInfo>>();
                foreach (DataTypeInfo dtinfo in DataTypeManager.Instance.getAllDataTypes()) {
                    foreach (KeyValuePair<int, DataTypeInfo.DataTypeImportInfo> importInfo in dtinfo.ImportInfos) {
                        if (importInfo.Key >= 64) continue;
                        if (importInfo.Value.getBaseType() != ' ')
                            _dataTypesDic[DataTypeManager.Instance.getTranslation(importInfo.Value, null, true, true)] = importInfo;
                    }
                }
            }

            foreach (KeyValuePair<string, KeyValuePair<int, DataTypeInfo.DataTypeImportInfo>> kvp in _dataTypesDic) {
                KeyValuePair<int, DataTypeInfo.DataTypeImportInfo> value = kvp.Value;
                JObject jo = new JObject();
                JsonUtilities.updateJPropertyString(jo, "label", kvp.Key);
                JsonUtilities.updateJPropertyDouble(jo, "value", value.Key);
                JsonUtilities.updateJPropertyString(jo, "unit", value.Value.DataType.DefaultUnit == null || value.Value.DataType.DefaultUnit == Unit.Dimensionless
                                                                    ? ""
                                                                    : value.Value.DataType.DefaultUnit.Abbreviation);
                JsonUtilities.updateJPropertyString(jo, "recordType", value.Value.getBaseType() + "");
                // A scaled or offset type is reported as "f". For example, factor 0.1 gives
                // realType "f" and recordFactor 0.1, while factor 1 with offset 0 keeps the base
                // type and leaves out both record fields.
                JsonUtilities.updateJPropertyString(jo, "realType", value.Value.Factor == 1.0 && value.Value.Offset == 0 ? value.Value.getBaseType() + "" : "f");
                JsonUtilities.updateJPropertyDouble(jo, "recordSize", value.Value.Size);
                if (value.Value.Factor != 1.0) {
                    JsonUtilities.updateJPropertyDouble(jo, "recordFactor", value.Value.Factor);
                }

                if (value.Value.Offset != 0) {
                    JsonUtilities.updateJPropertyDouble(jo, "recordOffset", value.Value.Offset);
                }

                ret.Add(new JProperty(value.Key + "", jo));
            }

            return ret;
        }

        /// <summary>
        /// Wraps one database as {"type":"INFO","data":{"list":{dbName: jo}}}, which is the same
        /// list shape that updateInfosLists fills.
        /// </summary>
        public void SendUpdatedDb(string dbName, JObject jo) {
            // create a json object
            JObject ret = new JObject();
            JsonUtilities.updateJPropertyString(ret, "type", "INFO");
            JObject data = new JObject();
            ret.Add("data", data);
            JObject jlist = new JObject();
            data.Add("list", jlist);
            jlist.Add(dbName, jo);

            Send(ret.ToString());
        }
    }


    /// <summary>
    /// Adds no members, so it behaves exactly as StandardWebService under a separate type.
    /// </summary>
    public class DeviceStateWSService : StandardWebService, IExpertChangeListener {
        public DeviceStateWSService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger, string opts)
            : base(stream, tcpClient, header, logger, opts) {
        }
    }
}
