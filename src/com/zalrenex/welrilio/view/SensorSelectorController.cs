/*
 * Drives a small web-page window where the user picks a sensor by serial number. Page actions
 * arrive through handleAction: "select" stores the "sn" field from the action's JSON data in
 * SelectedSn, while "close", "cancel" and unknown ids leave it unchanged. Each of these returns an
 * empty state object, and any exception is logged and answered with null.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Contrôleur de la fenêtre de sélection de capteur
    /// </summary>
    public class SensorSelectorController : CGenericPageControllerBase
    {
        /// <summary>
        /// Fixed id and page route that the base page controller uses to find this window's
        /// settings and web page.
        /// </summary>
        public override string getConfigId() => "_REMOTE_SENSOR_SELECTOR_";

        public override string getWebPageUri() => "sensor-selector";
        
        protected override Size getPageSize()
        {
            // Fixed window size in pixels: 700 wide, 180 high.
            return new Size(700, 180);
        }
        
        protected override string getWindowTitle()
        {
            return TranslationManager.Default.t("_.remote.sensorSelector.title");
        }

        /// <summary>Sensor selected by the user</summary>
        public string SelectedSn { get; private set; }

        public override JToken handleAction(IJIWebSocketProtocol wsp)
        {
            try
            {
                switch (wsp.Id)
                {
                    case "select":
                        // Throws on malformed JSON, which the catch below turns into a logged
                        // error and a null reply.
                        var data = JObject.Parse(wsp.Data);
                        // A missing "sn" key sets SelectedSn to null, which wipes out any earlier
                        // selection.
                        SelectedSn = data["sn"]?.ToString();
                        return getControllerState();
                    case "close":
                    case "cancel":
                        return getControllerState();
                    default:
                        Trace.TraceWarning($"SensorSelectorController unknown action: {wsp.Id}");
                        return getControllerState();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"SensorSelectorController handleAction error: {ex.Message}");
            }
            return null;
        }

        public override void initialize()
        {
            // Pushes the initial (empty) state to the page as soon as the window is set up.
            sendState();
        }

        public override bool refresh() => true;

        public override JObject getControllerState()
        {
            // The page needs no server data, so an empty object is enough.
            return new JObject();
        }
    }
}
