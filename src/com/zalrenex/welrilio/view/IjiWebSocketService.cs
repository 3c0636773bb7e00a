/*
 * Connects one device's web page to its controller over a WebSocket: messages from the page are
 * turned into controller calls, and the service sends back CHANGE, INFO and banner frames. The
 * same service instance holds the controller reference and the last field lists and state objects
 * it sent, so later sends can carry only the differences. A template edit runs as a fixed
 * handshake. CREATE_BLOCK_TEMPLATE or EDIT_BLOCK_TEMPLATE stores the page's ack and the pending
 * changes, then asks for a UI replace. REPLACE_DONE with that ack replays the changes through
 * doUIChange. While the ack is stored, CHANGED messages are dropped until CHANGED_DONE with the
 * same ack arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using com.zalrenex.wijilib.objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;
using WebSockets.Common;
using static com.zalrenex.welrilio.view.Forms.TableControl;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Adds device-specific handling on top of DeviceStateWSService: messages the base class does
    /// not handle, banner messages, field lists and device/config state for one CDeviceWeb
    /// controller.
    /// </summary>
    public class IjiWebSocketService : DeviceStateWSService, IExpertChangeListener
    {
        /// <summary>
        /// Set by both setController overloads. It is null when the controller passed to the
        /// interface overload is not a CDeviceWeb. Some methods check it for null and skip their
        /// work; others dereference it directly.
        /// </summary>
        protected CDeviceWeb _controller;

        /// <summary>
        /// Ack of the last CHANGE frame doUIChange sent; the REPLACE_DONE and CHANGED_DONE console
        /// traces print it.
        /// </summary>
        private string _lastChangedAck;

        protected string _lastChangingName;

        protected string _lastChangingValues;

        protected JObject _lastChangingModifications;

        protected string info = "{}";

        /// <summary>
        /// Change sets computed when a template edit starts. They are replayed with doUIChange when
        /// REPLACE_DONE arrives with the matching ack; they are null when no edit is pending and
        /// after a cancel or end.
        /// </summary>
        protected JObject[] _templateExistingMods;
        /// <summary>
        /// Environment.TickCount taken when a template edit begins.
        /// </summary>
        protected int _templateEditSentDate;

        /// <summary>
        /// While _lastEditTemplateAck is non-null, CHANGED messages from the page are only logged;
        /// CHANGED_DONE with the same ack clears it. _lastEditReplaceTemplateAck is the ack
        /// expected on REPLACE_DONE, and it is cleared on arrival so the pending changes replay
        /// once.
        /// </summary>
        protected String _lastEditTemplateAck, _lastEditReplaceTemplateAck;

        /// <summary>
        /// Last field list sent for each list name ("allFields", "boolFields", ...); diffFieldsList
        /// compares new lists against it and then replaces it.
        /// </summary>
        private JObject _lastSendFields;

        /// <summary>
        /// Full extra-buttons object from the last config-state build; updateExtraButtons diffs
        /// against it when not forced.
        /// </summary>
        private JObject _lastSentExtraButtonsFromConfig;

        /// <summary>
        /// Full device-state object from the last updateDeviceState call, used as the baseline for
        /// the next diff.
        /// </summary>
        private JObject _lastSentState;

        public IjiWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger, string opts) : base(stream, tcpClient, header, logger, opts)
        {
        }

        /// <summary>
        /// Registers the controller with the base class and also keeps a typed reference; a
        /// controller of another type leaves _controller null.
        /// </summary>
        public override void setController(ICWsController controller)
        {
            base.setController(controller);
            _controller = controller as CDeviceWeb;
        }

        /// <summary>
        /// Pushes a full UI replace as soon as the connection opens, unless the controller only
        /// shows the page after the device is loaded; nothing happens without a controller.
        /// </summary>
        public override void OnConnectionOpenenedUiReplace()
        {
            if (_controller != null)
            {
                if (!_controller.getShowOnlyAfterDeviceLoaded())
                {
                    _controller.doUIReplace(null);
                }

            }
        }

        /// <summary>
        /// The base handling runs only when both the controller and its device model exist.
        /// </summary>
        protected override void _SensorActivity(object sender, BaseSensorActivityEvent e)
        {
            if (_controller != null)
            {
                IJIDevice deviceModel = _controller.getDeviceModel();
                if (deviceModel != null)
                {
                    // For RF devices, activity whose sensor name equals this device's id refreshes
                    // the config-state buttons before the base class handles the event.
                    if (_controller.getDeviceModel().getOrigin() == DeviceOrigin.RF && e.SensorName == _controller.getDeviceId())
                        SendUpdatedState();

                    base._SensorActivity(sender, e);
                }
            }
        }

        /// <summary>
        /// After the base replace, the config-state buttons and the device state are sent so the
        /// new page matches the device. The method returns false only if one of the three calls
        /// throws; the base call's own return value does not change the result.
        /// </summary>
        public override bool doUIReplace(JObject data, string ack)
        {
            try
            {
                bool r = base.doUIReplace(data, ack);
                SendUpdatedState();

                SendUpdatedConfigState();
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows at most one banner, in this priority: error or read-only file system, forced off,
        /// read-only view, block-mode upgrade offer. When none applies, all four banner kinds are
        /// hidden. For example, a device that is editing, not stopped or forced off, and has no
        /// upgrade offer reaches the hide calls at the end.
        /// </summary>
        public override void updateMessages()
        {
            bool canUpgrade;
            // The upgrade is offered only when the controller supports block mode and no
            // "noblock_<device id>" setting exists; the BLOCK+discard action writes that setting.
            if (_controller.canUpgradeToBlockMode())
                canUpgrade = !Settings.Instance.hasConfigValue("noblock_" + _controller.getDeviceId());
            else
                canUpgrade = false;

            // Any of these conditions needs a banner; the branches below pick which one.
            bool hasMessage = !_controller.isEditing() || _controller.isErrorStopped() || _controller.isReadOnlyFs() || _controller.getIsForcedOff();

            if (hasMessage || canUpgrade)
            {
                string message, action, actionName;

                if (_controller != null)
                {
                    // The action strings from getErrorStoppedActionName ("RO", "EXT_STOP",
                    // "ERR_STOP") are the suffixes treatMessage dispatches after an "ERROR+"
                    // action id. The warning banner is hidden first so only the error banner is
                    // shown.
                    if (_controller.isErrorStopped() || _controller.isReadOnlyFs())
                    {
                        action = getErrorStoppedActionName(_controller.getErrorStoppedType(), _controller.isReadOnlyFs());
                        message = getErrorStoppedMessage(_controller.getErrorStoppedType(), _controller.isReadOnlyFs());
                        actionName = getErrorStoppedButtonName(_controller.getErrorStoppedType(), _controller.isReadOnlyFs());
                        SendHideMessage("WARNING");
                        JObject erShow = CreateShowMessage("ERROR", message, "error", actionName, action, null, false);
                        SendText(erShow.ToString());
                        return;
                    }
                }

                // The action "startDevice" matches treatMessage's handling of ids ending in
                // "+startDevice", which starts the device.
                if (_controller.getIsForcedOff())
                {
                    SendHideMessage("WARNING");
                    JObject show = CreateShowMessage("STOPPED", TranslationManager.Default.t("DeviceIsStopped"), "fa fa-play", _controller.getBaseTranslation("ui.state.startDevice.label"), "startDevice", null, false);
                    SendText(show.ToString());
                    return;
                }

                // Read-only view: the controller's extra info, when present, is appended in its
                // own div under the bold headline. The "EDIT" action pairs with the "WARNING+EDIT"
                // id, which turns editing on and hides this banner.
                if (!_controller.isEditing())
                {
                    string info = _controller.getExtraInfosNotEditing();
                    message = "<b>" + TranslationManager.Default.t("VBridgeBoxEdit_ReadOnly") + "</b>";
                    if (info != null)
                        message += "<div>" + info + "</div>";

                    actionName = TranslationManager.Default.t("Base_Edit");
                    action = "EDIT";
                    SendHideMessage("ERROR");
                    JObject show = CreateShowMessage("WARNING", message, "warning", actionName, action, null, false);
                    SendText(show.ToString());
                    return;
                }

                // Reached only when editing is on and there is no error or forced-off state; the
                // block banner is sent without hiding the others.
                if (canUpgrade)
                {
                    actionName = TranslationManager.Default.getTranslation("ui.button_upgrade");
                    action = "UPGRADE_BLOCK";
                    message = TranslationManager.Default.getTranslation("ui.upgradeToBlockMode") + "<div>" + TranslationManager.Default.getTranslation("ui.upgradeToBlockMode.info") + "</div>";
                    JObject block = CreateShowMessage("BLOCK", message, "fa fa-project-diagram", actionName, action, null, true);
                    SendText(block.ToString());
                }
                return;
            }

            // No condition holds, so every banner kind is hidden, including ones already hidden.
            SendHideMessage("BLOCK");
            SendHideMessage("ERROR");
            SendHideMessage("WARNING");
            SendHideMessage("STOPPED");
        }

        /// <summary>
        /// Builds the error banner HTML in three parts: a severity headline, consequence lines,
        /// then a battery-replacement line. Thresholds are tested with comparison operators, so the
        /// result depends on the numeric order of SafeModeType. With mode None and isRO false, it
        /// returns an empty string.
        /// </summary>
        public string getErrorStoppedMessage(SafeModeType safemodetype, bool isRO)
        {
            if (safemodetype > SafeModeType.None || isRO)
            {
                StringBuilder sb = new StringBuilder();

                var sendSt = _controller.isRecordingSending(true);
                bool sendingDisabled = sendSt.Value.HasValue;
                // The headline comes from the first threshold reached, tested from ErrorStopped
                // down to ExternalBattery; the read-only headline is used only when no battery
                // threshold matched.
                if (safemodetype >= SafeModeType.ErrorStopped)
                    sb.Append("<div><big>").Append(TranslationManager.Default.t("BridgeBoxError_VeryLowBattery")).Append("</big></div>");
                else if (safemodetype >= SafeModeType.LowBattery)
                    sb.Append("<div><big>").Append(TranslationManager.Default.t("BridgeBoxError_LowBattery")).Append("</big></div>");
                else if (safemodetype >= SafeModeType.ExternalBattery)
                    sb.Append("<div><big>").Append(TranslationManager.Default.t("BridgeBoxError_ExternalStopped")).Append("</big></div>");
                else if (isRO)
                    sb.Append("<div><big>").Append(TranslationManager.Default.t("BridgeBoxError_ErrorOnFileSystem")).Append("</big></div>");

                // The button label is reused as the {0} argument of the replace-battery format
                // strings below.
                string batteryType = getErrorStoppedButtonName(safemodetype, isRO);


                // A read-only file system, or a mode at or above ErrorStopped, always gets the
                // three full-stop lines. For example, isRO true adds them whatever the mode.
                if (isRO || safemodetype >= SafeModeType.ErrorStopped)
                {
                    sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_ReadOnlyFs")).Append("</div>");
                    sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_TotallyStopped")).Append("</div>");
                    sb.Append("<div><b>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_RetrieveMeasures")).Append("</b></div>");
                }
                else
                {
                    // Otherwise, consequence lines are added one by one for the exact low-battery
                    // levels; modes not named here add none.
                    if (safemodetype >= SafeModeType.LowBattery && sendingDisabled)
                        sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_DataSendingIsDisabled")).Append("</div>");

                    if (safemodetype == SafeModeType.LowBattery)
                        sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_MeasurementsSoonStop")).Append("</div>");

                    if (safemodetype == SafeModeType.VeryLowBattery)
                    {
                        sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_PeriodicMeasurementsStopped")).Append("</div>");
                        sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_EventsStopSoon")).Append("</div>");
                    }

                    if (safemodetype == SafeModeType.UltraLowBattery)
                        sb.Append("<div>--&gt; ").Append(TranslationManager.Default.t("BridgeBoxError_TotallyStopped")).Append("</div>");
                }

                // Last line: ExternalBattery asks to change the external battery. Modes strictly
                // between None and UltraLowBattery ask to change the battery, and UltraLowBattery
                // or above asks to change it soon.
                if (safemodetype == SafeModeType.ExternalBattery)
                    sb.Append("<div><big>").AppendFormat(TranslationManager.Default.t("BridgeBoxError_ChangeExternalBattery"), batteryType).Append("</big></div>");
                else if (safemodetype > SafeModeType.None && safemodetype < SafeModeType.UltraLowBattery)
                    sb.Append("<div><big>").AppendFormat(TranslationManager.Default.t("BridgeBoxError_ChangeBattery"), batteryType).Append("</big></div>");
                else if (safemodetype >= SafeModeType.UltraLowBattery)
                    sb.Append("<div><big>").AppendFormat(TranslationManager.Default.t("BridgeBoxError_ChangeBatterySoon"), batteryType).Append("</big></div>");


                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The read-only label takes precedence over any battery mode; ExternalBattery has its own
        /// label, and every other non-None mode shares the error-stopped label.
        /// </summary>
        public string getErrorStoppedButtonName(SafeModeType safemodetype, bool isRO)
        {
            if (safemodetype > SafeModeType.None || isRO)
            {
                if (isRO)
                    return TranslationManager.Default.t("VBridgeBoxEdit_FsReadOnlyButton");
                if (safemodetype == SafeModeType.ExternalBattery)
                    return TranslationManager.Default.t("VBridgeBoxEdit_ErrorExternalStoppedButton");

                return TranslationManager.Default.t("VBridgeBoxEdit_ErrorStoppedButton");

            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same precedence as the button label. These codes reach treatMessage as
        /// "ERROR+&lt;code&gt;" and select LaunchRestoreReadWrite, LaunchRestoreExtBat or
        /// LaunchRestoreErrorStopped.
        /// </summary>
        public string getErrorStoppedActionName(SafeModeType safemodetype, bool isRO)
        {
            if (safemodetype > SafeModeType.None || isRO)
            {
                if (isRO) return "RO";
                if (safemodetype == SafeModeType.ExternalBattery) return "EXT_STOP";

                return "ERR_STOP";
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends one CHANGE frame to the page, then refreshes the config-state buttons and the
        /// device state. Empty data with a null ack returns true without sending anything. Any
        /// exception is traced and returns false.
        /// </summary>
        public bool doUIChange(JObject data, string ack)
        {
            int n = data.Count;
            if (n == 0 && ack == null)
                return true;

            try
            {
                JObject main;

                main = new JObject();
                if (ack == null)
                {
                    // The generated ack is Environment.TickCount in milliseconds, such as
                    // "523411", and can be negative after the counter wraps. From here on ack is
                    // non-null, so the checks below always pass and the frame is sent even when it
                    // carries only type and ackId.
                    int t = System.Environment.TickCount;
                    ack = t.ToString() ?? "";
                }

                this._lastChangedAck = ack;

                if (ack != null)
                    JsonUtilities.updateJPropertyString(main, "ackId", ack);

                JsonUtilities.updateJPropertyString(main, "type", "CHANGE");
                if (data.Count > 0)
                    main.Add("data", data);

                if (data.Count > 0 || ack != null)
                    Send(main.ToString());

                // These state refreshes run after every CHANGE frame, including each replayed
                // template change.
                SendUpdatedState();
                SendUpdatedConfigState();

            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error doUIChange : " + e, e);
                return false;

            }

            return true;
        }

        /// <summary>
        /// Splits the id on '.' or ':' and nests the value as
        /// data.blocks.&lt;part0&gt;.&lt;part1&gt;.&lt;part2&gt;. For example, "b1.grp:val" with 5
        /// gives {"type":"CHANGE","data":{"blocks":{"b1":{"grp":{"val":5}}}}}. An id with fewer
        /// than three parts throws inside the try and returns false, and parts after the third are
        /// ignored.
        /// </summary>
        public bool sendSimpleChange(string id, JValue value, string ack = null)
        {
            try
            {
                JObject main = new JObject();
                JsonUtilities.updateJPropertyString(main, "type", "CHANGE");
                string[] change2 = id.Split(new char[]
                {
                '.',
                ':'
                });
                var ch = new JObject();
                JObject ch2, ch3, ch4;
                ch2 = new JObject();
                ch3 = new JObject();
                ch4 = new JObject();
                ch["blocks"] = ch2;
                ch2[change2[0]] = ch3;
                ch3[change2[1]] = ch4;
                ch4[change2[2]] = value;
                main["data"] = ch;
                Send(main.ToString());
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error doUIChange : " + e, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the string in a JValue and delegates to the JValue overload.
        /// </summary>
        public bool sendSimpleChange(string id, string value, string ack = null)
        {
            return sendSimpleChange(id, new JValue(value), ack);
        }

        /// <summary>
        /// Sends an INFO frame with id "templateInfo" only when info has properties or an ack is
        /// given; otherwise nothing is sent and the method still returns true. A null info throws
        /// and returns false.
        /// </summary>
        public bool sendTemplateInfo(JObject info, string ack)
        {
            try
            {
                JObject main = new JObject();

                if (ack != null)
                    JsonUtilities.updateJPropertyString(main, "ackId", ack);

                JsonUtilities.updateJPropertyString(main, "id", "templateInfo");
                JsonUtilities.updateJPropertyString(main, "type", "INFO");
                if (info.Count > 0)
                    main.Add("data", info);

                if (info.Count > 0 || ack != null)
                    Send(main.ToString());


            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the message was handled here, or by the base class, which is asked
        /// first. The reply object starts with the page's ackId so any frame built from it echoes
        /// that ack.
        /// </summary>
        protected override bool treatMessage(IJIWebSocketProtocol wsp)
        {
            if (base.treatMessage(wsp))
                return true;

            JObject main = new JObject();
            if (!string.IsNullOrEmpty(wsp.AckId))
            {
                JsonUtilities.updateJPropertyString(main, "ackId", wsp.AckId);
            }

            // REPLACE_DONE and CHANGED_DONE do not return inside their branches, so the method
            // reports false for them after doing its work.
            if (wsp.Type == IJIWebSocketProtocol.RType.REPLACE_DONE)
            {
                Console.WriteLine("REPLACE DONE " + wsp.AckId + "[last=" + _lastChangedAck + "] / now=" + System.Environment.TickCount);

                // Only the replace started by a template edit is matched, and the ack is cleared
                // so its changes replay once.
                if (_lastEditReplaceTemplateAck != null && wsp.AckId == _lastEditReplaceTemplateAck)
                {
                    _lastEditReplaceTemplateAck = null;
                    if (_templateExistingMods != null)
                    {
                        _lastEditTemplateAck = wsp.AckId; // lock ui after the update message !!!
                        // For example, with three pending change sets, the first two are sent with
                        // generated tick-count acks and the last one carries the page's ack, which
                        // CHANGED_DONE later uses to unlock.
                        for (int n = 0; n < _templateExistingMods.Length; n++)
                            doUIChange(_templateExistingMods[n], n == _templateExistingMods.Length - 1 ? wsp.AckId : null);
                    }
                }

            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.CHANGED_DONE)
            {
                // The page confirmed a CHANGE frame; when it is the template lock ack, incoming
                // CHANGED messages are applied again.
                Console.WriteLine("CHANGED DONE " + wsp.AckId + "[last=" + _lastChangedAck + "] / now=" + System.Environment.TickCount);
                if (wsp.AckId == _lastEditTemplateAck)
                {
                    _lastEditTemplateAck = null;
                }
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.NEW_BLOCK)
            {
                // Without Data the block is added from its id alone. Data is a JSON object whose
                // "output" uses '#' where the controller uses '.', so the separator is converted.
                string bnewId = null;

                if(String.IsNullOrEmpty(wsp.Data))
                    bnewId = _controller.doUIAddBlock(wsp.Id, null);
                else
                {
                    JObject jo = JObject.Parse(wsp.Data);
                    string input = jo["input"].ToString();
                    string output = jo["output"].ToString().Replace("#", ".");

                     bnewId =_controller.doUIAddBlock(wsp.Id, null, input, output, true);
                }

                // The NEW_BLOCK reply, with the new block id, is sent only when the page gave an
                // ack and the controller returned an id.
                if (!string.IsNullOrEmpty(wsp.AckId) && !string.IsNullOrEmpty(bnewId))
                {
                    JsonUtilities.updateJPropertyString(main, "type", IJIWebSocketProtocol.RType.NEW_BLOCK.ToString());
                    JsonUtilities.updateJPropertyString(main, "id", bnewId);

                    // For "pair.tab", the template changes derived from Data are sent first, each
                    // carrying the same ack, and the reply adds ui "pairDevice".
                    if (wsp.Id == "pair.tab")
                    {
                        JsonUtilities.updateJPropertyString(main, "ui", "pairDevice");

                        JObject[] mods = _controller.getTemplatesHelper().updateEditedTemplateFromBlocTemplate(wsp.Data);
                        foreach (JObject m in mods)
                        {
                            doUIChange(m, wsp.AckId);

                        }
                    }
                    Send(main.ToString());
                }

                // The field lists are refreshed after every NEW_BLOCK message, whether or not a
                // block was added.
                SendUpdatedFields();

                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.DELETE_BLOCK)
            {
                // Only a successful delete with a page ack sends the reply and refreshes the field
                // lists; the message counts as handled either way.
                if (_controller.doDeleteBlock(wsp.Id, wsp.AckId))
                {
                    if (!string.IsNullOrEmpty(wsp.AckId))
                    {
                        JsonUtilities.updateJPropertyString(main, "type", IJIWebSocketProtocol.RType.DELETE_BLOCK.ToString());
                        JsonUtilities.updateJPropertyString(main, "id", wsp.Id);
                        Send(main.ToString());

                        SendUpdatedFields();
                    }

                }
                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.CHANGED)
            {
                // A null id is not handled and falls through to return false.
                if (wsp.Id != null)
                {
                    // The page writes '#' where the controller expects '.', so both id and data
                    // are converted when the id contains one.
                    if (wsp.Id.Contains("#"))
                    {
                        wsp.Id = wsp.Id.Replace("#", ".");

                        wsp.Data = wsp.Data.Replace("#", ".");
                    }

                    // While the template lock is set, the change is only logged and not applied.
                    // Ids in the util family refresh the field lists before the change is applied.
                    if (_lastEditTemplateAck == null)
                    {
                        if (wsp.Id.StartsWith(UtilBlockHelper.UTIL_FAMILY))
                            SendUpdatedFields();

                        _controller.doChange(wsp.Id, wsp.Data, wsp.AckId, false);

                      
                    }

                    else
                    {
                        Console.WriteLine("____ UI NOT CHANGED : " + wsp.Id + " = " + wsp.Data);
                    }
                    return true;
                }
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.CLOSE_EDITABLE_TABLE)
            {
                // The rows edited in the page's table (none when it was cancelled) set the field.
                if (wsp.Id != null && wsp.Data != null)
                    _controller.doChange(wsp.Id, wsp.Data, wsp.AckId, false);
                // Handled even when nothing was changed.
                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.CHANGING)
            {
                // Same call as CHANGED but with the last flag true; this path is not blocked by
                // the template lock and does no '#' conversion.
                if (wsp.Id != null)
                {
                    _controller.doChange(wsp.Id, wsp.Data, wsp.AckId, true);
                    return true;
                }
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.ACTION)
            {
                // isExped marks actions fully handled here: it suppresses both the generic
                // DoAction call and the trailing CHANGE ack. Popup open and close lookups run for
                // every action id; showing a popup sets it, hiding one does not.
                bool isExped = false;
                try
                {
                    string companion = _controller.getPopupOpen(wsp.Id);
                    if (companion != null)
                    {
                        JsonUtilities.updateJPropertyString(main, "type", IJIWebSocketProtocol.RType.POPUP_SHOW.ToString());
                        JsonUtilities.updateJPropertyString(main, "id", companion);
                        Send(main.ToString());
                        isExped = true;
                    }

                    companion = _controller.getPopupClose(wsp.Id);
                    if (companion != null)
                    {
                        JsonUtilities.updateJPropertyString(main, "type", IJIWebSocketProtocol.RType.POPUP_HIDE.ToString());
                        JsonUtilities.updateJPropertyString(main, "id", companion);
                        Send(main.ToString());
                    }

                    // Ids are matched in this order, and the first match wins. An id of exactly
                    // "ERROR+" turns editing on and hides the error banner.
                    if (wsp.Id == "WARNING+EDIT")
                    {
                        _controller.setIsEditing(true);
                        SendHideMessage("WARNING");
                    }
                    else if(wsp.Id.StartsWith("ERROR+"))
                    {
                        string resetAction = wsp.Id.Substring("ERROR+".Length);
                        if (resetAction.Length == 0)
                        {
                            _controller.setIsEditing(true);
                            SendHideMessage("ERROR");
                        }
                        else if ("RO".Equals(resetAction))
                        {
                            _controller.LaunchRestoreReadWrite();
                        }
                        else if ("ERR_STOP".Equals(resetAction))
                        {
                            _controller.LaunchRestoreErrorStopped();
                        }
                        else if ("EXT_STOP".Equals(resetAction))
                        {
                            _controller.LaunchRestoreExtBat();
                        }
                    }
                    else if (wsp.Id.EndsWith("+startDevice"))
                        _controller.LaunchStartStopDevice(true);
                    else if (wsp.Id.EndsWith("+stopDevice"))
                        _controller.LaunchStartStopDevice(false);
                    else if (wsp.Id.StartsWith("BLOCK+"))
                    {
                        // Discard stores the "noblock_<device id>" setting and saves it, so
                        // updateMessages no longer offers the upgrade; any other BLOCK action
                        // calls updateTemplateVariant(null).
                        SendHideMessage("BLOCK");
                        if (wsp.Id.EndsWith("discard"))
                        {
                            Settings.Instance.setConfigValue("noblock_" + _controller.getDeviceId());
                            Settings.Instance.Save();
                        }
                        else
                        {
                            _controller.updateTemplateVariant(null);
                        }

                    }
                    else if (wsp.Id.StartsWith("help:"))
                    {
                        ViewServices.getInstance().GetHelp().showHelp(
                            wsp.Id.Substring("help:".Length)
                            );
                    }
                    else if (wsp.Id.StartsWith("show:"))
                    {
                        // The rest of the id is a file path under the templates folder, with an
                        // optional "_template/" prefix removed. The action counts as handled even
                        // when no file is opened.
                        string sCmd = wsp.Id.Substring("show:".Length);
                        // particular case : template for internal
                        if (sCmd.StartsWith("_template/"))
                        {
                            sCmd = sCmd.Substring("_template/".Length);
                        }

                        // Path.Combine returns sCmd itself when sCmd is rooted, so the file opens
                        // only if IsInsideFolder and File.Exists both accept the combined path.
                        string path = Path.Combine(JsonConfigReader.Instance.TemplatesPath, sCmd);
                        if (IsInsideFolder(JsonConfigReader.Instance.TemplatesPath, path) && File.Exists(path))
                        {
                            Forms.FormsUtilities.OpenWithShell(path);
                        }
                        isExped = true;
                    }
                    else if (wsp.Id == "pair.tab")
                    {
                        // pair device
                        _controller.pairAction(wsp.Id, wsp.AckId, wsp.Data);
                        isExped = true;
                    }

                    if (!isExped)
                    {
                        _controller.DoAction(wsp.Id, wsp.AckId);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from any branch are only traced, and the ack below is still sent.
                    Trace.TraceError("OnRequest Action error : {0}\n{1}", ex, ex.StackTrace);
                }
                // Actions not handled here are acknowledged with a CHANGE frame that carries only
                // the page's ackId.
                if (!isExped && !string.IsNullOrEmpty(wsp.AckId))
                {
                    JsonUtilities.updateJPropertyString(main, "type", "CHANGE");
                    Send(main.ToString());
                }

                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.CREATE_BLOCK_TEMPLATE)
            {
                // Data is a JSON array of type names, converted to strings for startEditTemplate.
                JArray types = JArray.Parse(wsp.Data);
                string[] tab = new String[types.Count];
                for (int n = 0; n < tab.Length; n++)
                    tab[n] = types[n].ToString();


                Dictionary<string, BlockNode> build = _controller.getTemplatesHelper().startEditTemplate(tab);

                // Both acks are set to the page's ack before the replace. The REPLACE_DONE for
                // that replace then replays the changes, and CHANGED messages are dropped until
                // the matching CHANGED_DONE.
                _lastEditTemplateAck = _lastEditReplaceTemplateAck = wsp.AckId;
                _templateEditSentDate = Environment.TickCount;

                // The change set is computed from the built nodes before doUIReplace, so it is
                // ready when REPLACE_DONE arrives.
                _templateExistingMods = new JObject[] { _controller.getTemplatesHelper().updateEditedTemplateFromCurrentValues(build) };

                _controller.doUIReplace(wsp.AckId);

                SendUpdatedFields();

                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.EDIT_BLOCK_TEMPLATE)
            {
                // Same handshake as CREATE_BLOCK_TEMPLATE, but the template is given directly by
                // Data and may yield several change sets.
                _controller.getTemplatesHelper().startEditTemplate(wsp.Data);
                Console.WriteLine("--- EDIT " + wsp.AckId);

                _lastEditTemplateAck = _lastEditReplaceTemplateAck = wsp.AckId;
                _templateEditSentDate = Environment.TickCount;


                _templateExistingMods = _controller.getTemplatesHelper().updateEditedTemplateFromBlocTemplate(wsp.Data);

                _controller.doUIReplace(wsp.AckId);

                SendUpdatedFields();

                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.EDITION_MODE_CANCEL)
            {
                // Clearing the pending changes means a later matching REPLACE_DONE replays
                // nothing.
                _templateExistingMods = null;

                _controller.getTemplatesHelper().stopEditTemplate(null);

                _controller.doUIReplace(wsp.AckId);



                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.EDITION_MODE_END)
            {
                _templateExistingMods = null;
                // Data must have "id", "label" and "description"; "family" is optional and null
                // when absent.
                JObject data = JObject.Parse(wsp.Data);
                string id = data["id"].ToString();
                string desc = data["label"].ToString();
                string info = data["description"].ToString();
                string fam = data["family"] != null ? data["family"].ToString() : null;

                try
                {
                    // A template is written as global only when the device has no template
                    // variant. Editing still stops; after a write failure, as after a cancel, the
                    // blocks stay and are not replaced by the template.
                    bool isGlobal = string.IsNullOrEmpty(_controller.getDeviceModel().getCurrentParams().getTemplatedParams().getTemplatesVariant());
                    _controller.getTemplatesHelper().writeEditedBlockTemplate(id, desc, info, fam, isGlobal);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Block template {0} not written : {1}", id, ex);
                    id = null;
                }

                // A null id here, after a write failure, ends editing the same way a cancel does.
                _controller.getTemplatesHelper().stopEditTemplate(id);

                // Translations and infos are resent before the replace.
                _controller.getWebService().SendTranslations(null, null);
                _controller.getWebService().SendInfos(null, null);

                _controller.doUIReplace(wsp.AckId);
                return true;
            }
            else if (wsp.Type == IJIWebSocketProtocol.RType.TOOLBAR_ACTION)
            {
                // The flag is set only for the duration of saveViewParameters.
                if (wsp.Id == "#SAVE")
                {
                    _controller._isSaving = true;
                    _controller.saveViewParameters();
                    _controller._isSaving = false;
                }
                else if (wsp.Id == "startDevice")
                    _controller.LaunchStartStopDevice(true);
                else if (wsp.Id == "stopDevice")
                    _controller.LaunchStartStopDevice(false);
                else if (wsp.Id.StartsWith("showVirt:"))
                {
                    // The rest of the id is the popup key; for example, the "showVirt:__uiw"
                    // button from updateDeviceState opens key "__uiw".
                    string key = wsp.Id.Substring("showVirt:".Length);
                    _controller.DoActionShowPopup(true, key, wsp.AckId);
                }

                // Every toolbar action is acknowledged with a CHANGE frame, with the page's ackId
                // when one was given.
                JsonUtilities.updateJPropertyString(main, "type", "CHANGE");
                Send(main.ToString());
                return true;
            }


            return false;
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, so ".." segments are resolved before
        /// comparing. The trailing separator stops a sibling such as "tpl2" from matching a root
        /// "tpl". The comparison ignores case, and an empty base folder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets only the typed reference; unlike the interface overload, it does not call
        /// base.setController.
        /// </summary>
        public void setController(CDeviceWeb controller)
        {
            this._controller = controller;
        }

        public CDeviceWeb getController()
        {
            return this._controller;
        }

        /// <summary>
        /// Infos are suppressed while the controller shows the page only after the device is
        /// loaded, and also when there is no controller.
        /// </summary>
        public override void SendInfos(string infoRequired, string ackId)
        {
            if (_controller != null)
            {
                if (!_controller.getShowOnlyAfterDeviceLoaded())
                {
                    base.SendInfos(infoRequired, ackId);
                }

            }
        }

        /// <summary>
        /// Same rule as SendInfos.
        /// </summary>
        public override void SendInfosIfNeeded(string ackId)
        {
            if (_controller != null)
            {
                if (!_controller.getShowOnlyAfterDeviceLoaded())
                {
                    base.SendInfosIfNeeded(ackId);
                }

            }
        }

        /// <summary>
        /// Sends an INFO frame shaped {"type":"INFO","data":{"list":{...}}} only when at least one
        /// field list differs from what was last sent.
        /// </summary>
        public void SendUpdatedFields()
        {
            JObject main = new JObject();
            JObject data = new JObject();
            JObject list = new JObject();

            JsonUtilities.updateJPropertyString(main, "type", "INFO");

            if (updateInfoFieldsList(list))
            {
                main.Add("data", data);
                data.Add("list", list);

                Send(main.ToString()); // updates the list result (fields default values)
            }
        }

        /// <summary>
        /// Adds the field-list diffs to the base lists; whether any were added is not used here.
        /// </summary>
        public override void updateInfosLists(JObject list)
        {
            base.updateInfosLists(list);
            updateInfoFieldsList(list);
        }

        /// <summary>
        /// Returns false, and adds nothing, without a controller or while a template is being
        /// edited. For each of the five list names, a non-null diff is added to the list and sets
        /// the result to true.
        /// </summary>
        protected bool updateInfoFieldsList(JObject list)
        {
            if (_controller != null)
            {
                if (_controller.isEditingTemplate())
                    return false;

                bool has = false;
                JObject nList = updateFieldsLists();

                JObject diff = diffFieldsList("allFields", nList);
                if (diff != null && diff.Type != JTokenType.Null)
                {
                    list.Add("allFields", diff);
                    has = true;
                }

                diff = diffFieldsList("boolFields", nList);
                if (diff != null && diff.Type != JTokenType.Null)
                {
                    list.Add("boolFields", diff);
                    has = true;
                }

                diff = diffFieldsList("utilFields", nList);
                if (diff != null && diff.Type != JTokenType.Null)
                {
                    list.Add("utilFields", diff);
                    has = true;
                }

                diff = diffFieldsList("utilBoolFields", nList);
                if (diff != null && diff.Type != JTokenType.Null)
                {
                    list.Add("utilBoolFields", diff);
                    has = true;
                }

                diff = diffFieldsList("groupFields", nList);
                if (diff != null && diff.Type != JTokenType.Null)
                {
                    list.Add("groupFields", diff);
                    has = true;
                }

                try
                {
                    // Properties with a null or JSON-null value are removed from the list; any
                    // exception in this pass is ignored.
                    foreach (JProperty jp in list.Properties())
                    {
                        if (jp.Value == null || jp.Value.Type == JTokenType.Null)
                            jp.Remove();
                    }
                }
                catch
                {
                }

                return has;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the new lists lack this name, and returns the whole list the first
        /// time a name is seen. Otherwise it returns getDiffFromOld between the previous and new
        /// list. The new list is stored as the baseline before returning, so the next call compares
        /// against it.
        /// </summary>
        public JObject diffFieldsList(string fieldName, JObject newFields)
        {
            JToken t;
            JObject fields = null;
            if (newFields != null)
            {
                if (newFields.TryGetValue(fieldName, out t))
                {
                    fields = t as JObject;
                }
            }

            JObject defFields = null;
            if (_lastSendFields != null)
            {
                if (_lastSendFields.TryGetValue(fieldName, out t))
                {
                    defFields = t as JObject;
                }
            }

            if (fields == null)
                return null;

            if (_lastSendFields == null)
                _lastSendFields = new JObject();

            _lastSendFields[fieldName] = fields;

            if (defFields == null)
                return fields;

            return JsonUtilities.getDiffFromOld(defFields, fields) as JObject;
        }

        public JObject getCronList()
        {
            NewParamsHolder ph = _controller.getNParams().getTemplatedParams().getParamsHolder() as NewParamsHolder;
            if (ph != null)
            {
                JObject crons = new JObject();


            }

            return null;
        }

        /// <summary>
        /// Builds the five selectable field maps from the blocks of a NewParamsHolder, returning
        /// null for any other params holder. Blocks without a template, and virtual blocks, are
        /// skipped.
        /// </summary>
        public JObject updateFieldsLists()
        {
            NewParamsHolder ph = _controller.getNParams().getTemplatedParams().getParamsHolder() as NewParamsHolder;
            if (ph != null)
            {
                JObject main = new JObject();

                JObject allFields = new JObject(), boolFields = new JObject(), utilFields = new JObject(), utilBoolFields = new JObject(), groupFields = new JObject();

                main.Add("allFields", allFields);
                main.Add("boolFields", boolFields);
                main.Add("utilFields", utilFields);
                main.Add("utilBoolFields", utilBoolFields);
                main.Add("groupFields", groupFields);

                JObject none;
                (none = new JObject()).updateJPropertyString("label", "&lt;NONE&gt;");
                // Both bool lists start with an empty-key entry labelled "&lt;NONE&gt;"; the same
                // JObject instance goes into both lists.
                utilBoolFields[""] = none;
                boolFields[""] = none;

                foreach (KeyValuePair<string, BlockNode> pair in ph.getBlocks())
                {
                    if (pair.Value.getTemplate() != null && !VirtualBlockHelper.isVirtual(pair.Value))
                    {
                        // blKey is the block's key and blval its "label" parameter as a string.
                        string blKey = pair.Key, blval = PHU.asString(pair.Value.getBlockInfo().getParamValue("label"));
                        string enumVal = null, fieldValue = null;

                        if (UtilBlockHelper.isUtilBlock(pair.Value))
                        {
                            UtilBlockHelper.getFieldEnum(pair.Value);
                            fieldValue = UtilBlockHelper.getFieldTranslation(pair.Value);

                            enumVal = UtilBlockHelper.getFieldId(pair.Value);
                            string utilfields = UtilBlockHelper.getFieldType(pair.Value);

                            // An enum util block adds each [id, label] pair to both bool lists and
                            // the field itself to the all and util lists. For example, field id
                            // "u1" with translation "Temp" is labelled "u1 : [UTIL]Temp".
                            string[][] enums = UtilBlockHelper.getEnumForUser(pair.Value);
                            if (enums != null)
                            {
                                for (int n = 0; n < enums.Length; n++)
                                {
                                    JObject jo;
                                    (jo = new JObject()).updateJPropertyString("label", enums[n][1]);
                                    boolFields[enums[n][0]] = jo;
                                    utilBoolFields[enums[n][0]] = jo;
                                }

                                (none = new JObject()).updateJPropertyString("label", enumVal + " : [UTIL]" + fieldValue);
                                allFields[enumVal] = none;
                                utilFields[enumVal] = none;
                            }
                            else
                            {

                                none = new JObject();
                                none.updateJPropertyString("label", enumVal + " : [UTIL]" + fieldValue);
                                // A non-enum util block goes into groupFields when it is a group,
                                // or into both bool lists when it is bool or calc. It is always
                                // added to allFields and utilFields.
                                if (UtilBlockHelper.isGroup(pair.Value))
                                    groupFields[enumVal] = none;
                                else if (UtilBlockHelper.isBool(pair.Value) || UtilBlockHelper.isCalc(pair.Value))
                                {
                                    boolFields[enumVal] = none;
                                    utilBoolFields[enumVal] = none;
                                }

                                allFields[enumVal] = none;
                                utilFields[enumVal] = none;
                            }

                        }
                        else
                        {
                            none = new JObject();
                            none.updateJPropertyString("label", blKey + " : " + blval);
                            // Each regular block is a group choice under its key, except "|",
                            // which takes the empty key.
                            groupFields[blKey == "|" ? "" : blKey] = none;

                            // Each node is listed under its full name with its label when it has
                            // one; only bool-typed nodes go into boolFields.
                            foreach (KeyValuePair<string, IFieldNode> p in pair.Value.getNodes())
                            {
                                none = new JObject();
                                string fullname = p.Value.fullName();
                                string label = p.Value.getParamValueString(FBase.label);
                                bool isb = p.Value.getType() == ConfigType.boolType;
                                bool isg = p.Value.getParamValueBool(FView.isGroup) == true;
                                none.updateJPropertyString("label", fullname + (label != null ? " : " + label : ""));
                                allFields[fullname] = none;

                                if (isb)
                                    boolFields[fullname] = none;
                            }
                        }

                    }
                }

                // When no block supplied the empty group key, a " : Template" entry is added, so
                // groupFields always has "".
                if (groupFields.Property("") == null)
                {
                    none = new JObject();
                    none.updateJPropertyString("label", " : Template");
                    groupFields[""] = none;
                }

                return main;
            }

            return null;
        }

        /// <summary>
        /// Writes the toolbar "extra" map into state. Icons carry a "$color:" suffix, green or red.
        /// Only the config path diffs against the cached object, and only when force is false; if
        /// that diff is null, state is left unchanged.
        /// </summary>
        public void updateExtraButtons(JObject state, bool fromConfig, bool force)
        {
            const string sred = "$color:#c10015";
            const string sgreen = "$color:#21ba45";
            string s1 = _controller.getBaseTranslation(fromConfig ? "ui.configState.name" : "ui.state.name") + "<br/>";

            JObject extra = new JObject();

            if (fromConfig)
            {
                // These keys start as JSON nulls so the page sees them cleared; at most one of
                // start or stop then gets a button, and "__virtOrder" stays null.
                extra["startDevice"] = extra["stopDevice"] = extra["__virtOrder"] = null;

                if (_controller.canShowStartButton())
                {
                    JObject jo;
                    (jo = new JObject()).updateJPropertyString("icon", "fa fa-play" + sgreen);
                    jo.updateJPropertyString("tooltip", _controller.getBaseTranslation("ui.state.startDevice.tooltip"));
                    jo.updateJPropertyString("label", _controller.getBaseTranslation("ui.state.startDevice.label"));
                    jo.updateJPropertyBool("button", true);
                    extra["startDevice"] = jo;
                }
                else if (_controller.canShowStopButton())
                {
                    JObject jo;
                    (jo = new JObject()).updateJPropertyString("icon", "fa fa-pause" + sred);
                    jo.updateJPropertyString("tooltip", _controller.getBaseTranslation("ui.state.stopDevice.tooltip"));
                    jo.updateJPropertyString("label", _controller.getBaseTranslation("ui.state.stopDevice.label"));
                    jo.updateJPropertyBool("button", true);
                    extra["stopDevice"] = jo;
                }
            }

            // st.Key is whether recording is on, and st.Value is a nullable send state. The config
            // path asks what will happen, and the device path asks what is happening now.
            var st = fromConfig ? _controller.willDoRecordingSending(false) : _controller.isRecordingSending(false);

            JObject ss;
            (ss = new JObject()).updateJPropertyString("icon", "fa fa-save" + (st.Key ? sgreen : sred));
            string st1 = st.Key ? _controller.getBaseTranslation("ui.state.rec.tooltip") : _controller.getBaseTranslation("ui.state.norec.tooltip");
            // When recording with a NewParamsHolder that has data ids, the tooltip lists them
            // through recInfos.
            if (st.Key && _controller.getParams() is NewParamsHolder)
            {
                DataIdController did = ((NewParamsHolder)_controller.getParams()).getDataIds();
                if (did != null)
                {
                    if (did.getAll().Count > 0)
                        st1 = _controller.getBaseTranslation("ui.state.rec.tooltip") + " : " + did.recInfos(null, true, true);
                }
            }

            ss.updateJPropertyString("tooltip", s1 + st1);
            extra["showVirt:__rec"] = ss;


            // A null send state sends a JSON null that clears the send button; otherwise the icon
            // and tooltip follow the bool.
            if (st.Value == null)
                extra["send"] = null;
            else
            {
                JObject jo;
                (jo = new JObject()).updateJPropertyString("icon", "fas fa-paper-plane" + (st.Value.Value ? sgreen : sred));
                jo.updateJPropertyString("tooltip", s1 + (st.Value.Value ? _controller.getBaseTranslation("ui.state.send.tooltip") : _controller.getBaseTranslation("ui.state.nosend.tooltip")));
                extra["send"] = jo;
            }




            if (fromConfig)
            {
                JObject last = _lastSentExtraButtonsFromConfig;
                // The cache takes the full object before the diff, so the next call compares
                // against it.
                _lastSentExtraButtonsFromConfig = extra;

                if (last != null && !force)
                    extra = JsonUtilities.getDiffFromOld(last, extra) as JObject;
            }

            if (extra != null)
                state["extra"] = extra;
        }

        public override void updateBaseState(JObject data)
        {
            base.updateBaseState(data);
            // "No template variant" means read-write mode: allowTemplateEdition is 3 and FBD is
            // allowed. With a variant set, allowTemplateEdition is 4 and FBD is not allowed.
            bool d = string.IsNullOrEmpty(_controller.getDeviceModel().getCurrentParams().getTemplatedParams().getTemplatesVariant());
            bool rwmode = d;

            JsonUtilities.updateJPropertyDouble(data, "allowTemplateEdition", rwmode ? 3 : 4);
            JsonUtilities.updateJPropertyBool(data, "allowFBD", rwmode);

            // Both states are written in full here.
            updateDeviceState(data, true);
            updateConfigState(data, false);
        }

        /// <summary>
        /// Always overwrites "configState" with a freshly built, non-diffed button set.
        /// </summary>
        public void updateConfigState(JObject jo, bool force)
        {

            JObject conf = new JObject();



            updateExtraButtons(conf, true, true);

            jo["configState"] = conf;
        }
        /// <summary>
        /// Builds the device state and adds it under "state", as a diff against the last build
        /// unless force is true. A loaded device is shown as offline with its load date, except for
        /// NEW_CONFIG. A connected device shows a signal icon and, when available, its battery
        /// level.
        /// </summary>
        public void updateDeviceState(JObject jo, bool force)
        {
            JObject devSt = new JObject();

            devSt.updateJPropertyString("name", _controller.getDisplayName());

            if (_controller.isLoadedDevice())
            {
                if (_controller.getDeviceModel().getOrigin() != DeviceOrigin.NEW_CONFIG)
                    devSt.updateJPropertyString("info", _controller.getDeviceModel().getDeviceLoadedDate().ToString());
                devSt.updateJPropertyString("icon", "fa fa-laptop");
                devSt.updateJPropertyString("tooltip", _controller.getBaseTranslation("ui.state.tooltip.loaded"));
                devSt.updateJPropertyBool("offline", true);
            }
            else
            {
                // USB devices take the fixed USB value. Other devices take the best DBM reported
                // by any active communication that has an access-point state; a reading replaces
                // the starting RSSI_NONE only when it is higher.
                float rssi = DeviceState.RSSI_NONE;

                if (_controller.getDeviceModel().getOrigin() == DeviceOrigin.USB)
                    rssi = DeviceState.RSSI_USB;
                else
                {
                    foreach (WijiCom com in WijiManager.Instance.getCommunications())
                    {
                        if (com.IsActive && com.GetCurrentAccessPointState() != null)
                        {
                            ISensorLinkInfo li = com.getSensorInfo(_controller.getDeviceId());
                            if (li != null)
                            {
                                if (li.DBM > rssi)
                                    rssi = li.DBM;
                            }
                        }
                    }
                }

                devSt.updateJPropertyString("icon", DeviceState.getRfImage(rssi));

                BridgeBoxState boxSt = _controller?.getDeviceModel()?.getDeviceState()?.getWijiState() as BridgeBoxState;
                if (boxSt != null)
                {
                    double v = boxSt.BatteryPercentage;
                    // Written with the invariant culture, so 87.5 is always sent as "87.5".
                    JsonUtilities.updateJPropertyString(devSt, "batteryPercentage", v.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                devSt.updateJPropertyString("tooltip", _controller.getBaseTranslation("ui.state.tooltip.connected"));
                devSt.updateJPropertyBool("offline", false);
            }

            // While editing a template, an order button is added that triggers TOOLBAR_ACTION
            // "showVirt:__uiw".
            if (_controller.isEditingTemplate())
            {
                JObject extra = new JObject();
                devSt["extra"] = extra;
                JObject orderButton;
                (orderButton = new JObject()).updateJPropertyString("icon", "fas fa-list");
                orderButton.updateJPropertyString("tooltip", "Order blocs");
                orderButton.updateJPropertyBool("button", true);
                extra["showVirt:__uiw"] = orderButton;
            }

            if (!_controller.isLoadedDevice())
                updateExtraButtons(devSt, false, true);

            // The cache takes the full object before the diff, so the next call compares against
            // it.
            JObject last = _lastSentState;
            _lastSentState = devSt;

            if (last != null && !force)
            {
                devSt = JsonUtilities.getDiffFromOld(last, devSt) as JObject;
            }

            if (devSt != null)
                jo.Add("state", devSt);
        }

        /// <summary>
        /// Sends an OPEN_EDITABLE_TABLE frame. Column names go in as "column0", "column1", and so
        /// on, in array order, and the value string is passed through as "values". A null column
        /// array sends an empty column map.
        /// </summary>
        public void SendOpenTable(string name, ColumnInfo[] columns, string value, string ackId)
        {
            JObject jo = new JObject();
            JObject colDesc = new JObject();
            jo.Add("columns", colDesc);
            if (columns != null)
            {
                for (int x = 0; x < columns.Length; x++)
                    colDesc.Add("column" + x, columns[x]._localisedName);
            }
            jo.Add("values", value);
            JObject _main = new JObject();
            JsonUtilities.updateJPropertyString(_main, "type", "OPEN_EDITABLE_TABLE");
            JsonUtilities.updateJPropertyString(_main, "id", name);

            if (!string.IsNullOrEmpty(ackId))
                JsonUtilities.updateJPropertyString(_main, "ackId", ackId);

            _main.Add("data", jo);
            this.Send(_main.ToString());
        }

        /// <summary>
        /// Sends the device-state diff from updateDeviceState under data.state in an INFO frame.
        /// Nothing is sent when the diff added no "state".
        /// </summary>
        public void SendUpdatedConfigState()
        {
            JObject devSt = new JObject();

            this.updateDeviceState(devSt, force: false);

            if (devSt.Count > 0)
            {
                JObject data = new JObject();
                JsonUtilities.updateJPropertyString(data, "type", "INFO");
                data.Add("data", devSt);

                this.Send(data.ToString());
            }
        }

        /// <summary>
        /// Sends only the config-path extra buttons, diffed against the last sent set, under
        /// data.configState.extra. Nothing is sent when updateExtraButtons wrote nothing.
        /// </summary>
        public void SendUpdatedState()
        {
            JObject devSt = new JObject();
            this.updateExtraButtons(devSt, fromConfig: true, force: false);

            if (devSt.Count > 0)
            {
                JObject _main = new JObject();
                JObject data = new JObject();
                JsonUtilities.updateJPropertyString(_main, "type", "INFO");
                _main.Add("data", data);
                data.Add("configState", devSt);

                this.Send(_main.ToString());
            }
        }

        /// <summary>
        /// For loaded devices, the save button's label is replaced by an offline variant before the
        /// base class runs. The key specific to the remote config type, lowercased, is preferred;
        /// for example, type "Web" looks for "_.footer.save.button.offline.web", and otherwise the
        /// generic offline key is used when present.
        /// </summary>
        protected override void updateTranslations(JObject lango)
        {
            if (_controller != null)
            {
                if (_controller.getDeviceModel().isLoadedDevice())
                {
                    if (Settings.Instance.HasRemoteConfigConfigured && lango.TryGetValue("_.footer.save.button.offline." + Settings.Instance.RemoteConfigType.ToLower(), out var offDesc))
                    {
                        lango["_.footer.save.button"] = lango["_.footer.save.button.offline." + Settings.Instance.RemoteConfigType.ToLower()];
                    }
                    else if (lango.TryGetValue("_.footer.save.button.offline", out var offDesc2))
                    {
                        lango["_.footer.save.button"] = lango["_.footer.save.button.offline"];
                    }
                }
            }
            base.updateTranslations(lango);
        }
    }
}
