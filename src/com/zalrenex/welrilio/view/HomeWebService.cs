
/*
 * Drives the home page socket. Each state update layers onto the base state the app version, a
 * changelog parsed from a localized news.md, sensor info, and the connected and offline device
 * buttons. Button sets are diffed against the last snapshot sent, so later updates carry only
 * changes, and the changelog goes out only with the first update that parses one. Incoming ACTION
 * messages either show the device-choice popup or go to the start-window controller. The service
 * subscribes to WijiManager's SensorActivity on construction and unsubscribes in Dispose.
 */
using com.zalrenex.wijilib;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WebSockets.Common;

namespace com.zalrenex.welrilio.view
{
    public class HomeWebService : BaseWebService
    {
        /// <summary>
        /// _changelog caches the parsed changelog; _sentConnected and _sentOffline hold the last
        /// button sets sent, the baseline for diffs.
        /// </summary>
        protected JObject _changelog;
        protected JObject _sentConnected;
        protected JObject _sentOffline;

        private const string DeviceChoiceConfirmData = "deviceChoiceConfirm";

        public HomeWebService (Stream stream, TcpClient tcpClient, String header, IWebSocketLogger logger, String opts) : base(stream, tcpClient, header, logger, opts)
        {
            // The singleton keeps a reference to this handler until Dispose removes it.
            WijiManager.Instance.SensorActivity += _SensorActivity;
        }

        #region updates

        public override void updateBaseState (JObject jo)
        {
            base.updateBaseState(jo);

            JsonUtilities.updateJPropertyString(jo, "version", Application.ProductVersion);

            updateInfoChangelog(jo);
            updateInfosSensors(jo, true);

            // The controller supplies the current device lists, and each call diffs them against
            // what was last sent.
            updateConnected(jo, ((ICStartWindow)_baseController).getConnected());
            updateOffline(jo, ((ICStartWindow)_baseController).getOffline());
        }

        public String getLocalizedChangelogPath ()
        {
            // try with the localized news.md
            CultureInfo cul = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Walks the culture chain, for example fr-CA then fr, until a news.md exists. The loop
            // ends when a culture's Parent is null or itself, which is where the invariant culture
            // stops.
            while (cul != null) {
                string locPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Docs", "user", cul.Name, "news.md");
                if (File.Exists(locPath))
                    return locPath;

                if (cul.Parent != cul && cul.Parent != null) {
                    cul = cul.Parent;
                    continue;
                }
                break;
            }
            // default
            return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Docs", "user", "en", "news.md");
        }

        /// <summary>
        /// Builds {version: {icon: [text, ...]}}. A line "- ## 2.1" opens a version. In "- BUG -
        /// Fixed crash", chars 2-4 pick the icon (BUG→fix, FMW→firmware, UPG→update) and the text
        /// starts at char 8, giving {"2.1":{"fix":["Fixed crash"]}}. Lines of 8 chars or fewer,
        /// lines before the first version and unknown tags are skipped. A repeated version header
        /// starts that version over empty, and a missing file gives null.
        /// </summary>
        public JObject markdownChangelogToJObject (string markdownChangelogPath)
        {
            JObject temporaryVersionInfoChangelog = null;

            if (File.Exists(markdownChangelogPath)) {
                temporaryVersionInfoChangelog = new JObject();
                Dictionary<string, string> iconRef = new Dictionary<string, string>() { { "BUG", "fix" }, { "FMW", "firmware" }, { "UPG", "update" } };

                var enumerableLines = File.ReadLines(markdownChangelogPath);
                enumerableLines.GetEnumerator().MoveNext();

                string mcl = null;
                foreach (string l in enumerableLines) {
                    string line = l.Trim();
                    if (line.StartsWith("- ## ")) {
                        mcl = line.Replace("- ## ", String.Empty);
                        temporaryVersionInfoChangelog[mcl] = new JObject();
                        continue;
                    }

                    if (line.Length > 8 && mcl != null) {
                        string itemType;
                        if (iconRef.TryGetValue(line.Substring(2, 3), out itemType)) {
                            if (temporaryVersionInfoChangelog[mcl][itemType] == null)
                                temporaryVersionInfoChangelog[mcl][itemType] = new JArray();
                            ((JArray)(temporaryVersionInfoChangelog[mcl][itemType])).Add(line.Substring(8));
                        }
                    }
                }
            }

            return temporaryVersionInfoChangelog;
        }

        public void updateInfoChangelog (JObject jo)
        {
            // Once a changelog has been parsed it is never sent again. While no file can be read,
            // each call retries and sends null.
            if (_changelog != null)
                return;
            _changelog = markdownChangelogToJObject(getLocalizedChangelogPath());

            JToken changelog = _changelog == null ? JValue.CreateNull() : _changelog;

            jo["changelog"] = changelog;
        }

        public void updateConnected (JObject jo, String[] sns)
        {
            var buttons = JsonUtilities.getOrCreateProperty(jo, "buttons");

            JObject newConnected = new JObject();
            // A null list counts as no devices. Sorting fixes the uiweight order and also reorders
            // the caller's array in place.
            if (sns == null)
                sns = new String[0];
            Array.Sort<String>(sns);
            int uiweight = 0;
            foreach (String sn in sns) {
                JObject buttonJObject = new JObject();
                JsonUtilities.updateJPropertyString(buttonJObject, "label",
                    DeviceInformations.isAccessPoint(sn) ?
                        String.Format(TranslationManager.Default.t("VStartWindow_Connect_AccessPoint1"), "") :
                        String.Format(TranslationManager.Default.t("VStartWindow_Connect_GSMBox"), ""));
                JsonUtilities.updateJPropertyString(buttonJObject, "description", sn);
                JsonUtilities.updateJPropertyDouble(buttonJObject, "uiweight", uiweight++);
                JsonUtilities.updateJPropertyString(buttonJObject, "icon",
                    DeviceInformations.isAccessPoint(sn) ?
                        "/_template/usb-connect.svg" : "/_template/usb-cable.svg");
                newConnected[sn] = buttonJObject;
            }

            JToken connected = newConnected;
            // After the first send only the diff against the last snapshot is written. A null diff
            // means nothing to report, so buttons and the snapshot are left untouched.
            if (_sentConnected != null) {
                connected = JsonUtilities.getDiffFromOld(_sentConnected, newConnected);
                if (connected == null)
                    return;
            }
            _sentConnected = newConnected;
            buttons["connected"] = connected;
        }

        public void updateOffline (JObject jo, Dictionary<string, string> sns)
        {
            var buttons = JsonUtilities.getOrCreateProperty(jo, "buttons");

            JObject newOffline = new JObject();
            int uiweight = 0;
            // uiweight follows the dictionary's enumeration order.
            foreach (KeyValuePair<string, string> pair in sns) {
                JObject buttonJObject = new JObject();
                JsonUtilities.updateJPropertyString(buttonJObject, "label", pair.Value);
                JsonUtilities.updateJPropertyString(buttonJObject, "description", "desc");
                JsonUtilities.updateJPropertyDouble(buttonJObject, "uiweight", uiweight++);
                JsonUtilities.updateJPropertyString(buttonJObject, "icon", "");
                newOffline[pair.Key] = buttonJObject;
            }
            // Clearing the snapshot makes the next non-empty set go out in full rather than as a
            // diff.
            if (newOffline.Count == 0) { // the web service requirement
                buttons["offline"] = JValue.CreateNull();
                _sentOffline = null;
                return;
            }

            JToken offline = newOffline;
            if (_sentOffline != null) {
                offline = JsonUtilities.getDiffFromOld(_sentOffline, newOffline);
                if (offline == null)
                    return;
            }
            _sentOffline = newOffline;
            buttons["offline"] = offline;
        }
        #endregion

        protected override bool treatMessage (IJIWebSocketProtocol wsp)
        {
            switch (wsp.Type) {
                case IJIWebSocketProtocol.RType.ACTION:
                    // Device-choice confirmation from an "IJT" id only opens the popup; the
                    // data "retrieveData" retrieves without opening; every other action goes to
                    // the controller. The base handler still runs in both
                    // cases.
                    if (wsp.Id.StartsWith("IJT") && DeviceChoiceConfirmData.Equals(wsp.Data)) {
                        // Answers with a POPUP_SHOW for #DEVICE_CHOICE without calling the
                        // controller, and copies the ack id only when one was sent.
                        var jo = new JObject();
                        if (!String.IsNullOrEmpty(wsp.AckId))
                            JsonUtilities.updateJPropertyString(jo, "ackId", wsp.AckId);
                        JsonUtilities.updateJPropertyString(jo, "type", IJIWebSocketProtocol.RType.POPUP_SHOW.ToString());
                        JsonUtilities.updateJPropertyString(jo, "id", "#DEVICE_CHOICE");
                        Send(jo.ToString());
                    }
                    else if ("retrieveData".Equals(wsp.Data))
                        ((ICStartWindow)_baseController).retrieveData(wsp.Id);
                    else
                        ((ICStartWindow)_baseController).doAction(wsp.Id);
                    break;
                default:
                    break;
            }
            return base.treatMessage(wsp);
        }

        public override void Dispose ()
        {
            // Unsubscribing before base disposal stops the singleton from calling into, and
            // holding, a disposed service.
            WijiManager.Instance.SensorActivity -= _SensorActivity;
            base.Dispose();
        }
    }
}
