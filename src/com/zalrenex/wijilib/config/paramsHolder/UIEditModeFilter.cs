/*
 * A filter that limits what the UI may change, based on three modes: editing, connected to the
 * device, and template editing. getInstance hands out shared instances, one for each combination
 * it supports. accept and acceptParamValue decide which parameter nodes and values get through.
 * updateBlocks and updateFields change a JSON description in place, turning off the create, edit
 * and enabled flags that the current mode does not allow.
 */
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class UIEditModeFilter : UIReplaceFilter
    {
        /// <summary>
        /// The constructor arguments are, in order: editing, connected, template mode.
        /// </summary>
        private static UIEditModeFilter _instanceEdit = new UIEditModeFilter(true, true, false);
        public static UIEditModeFilter InstanceEdit { get { return _instanceEdit; } }
        private static UIEditModeFilter _instanceEditDisconnected = new UIEditModeFilter(true, false, false);
        private static UIEditModeFilter _instanceNotEdit = new UIEditModeFilter(false, false, false);
        public static UIEditModeFilter InstanceNotEdit { get { return _instanceNotEdit; } }
        private static UIEditModeFilter _instanceEditTmpl = new UIEditModeFilter(true, true, true);
        private static UIEditModeFilter _instanceEditDisconnectedTmpl = new UIEditModeFilter(true, false, true);
        /// <summary>
        /// The shown code sets these only in the constructor, and the instances are shared, so they
        /// act as fixed mode flags.
        /// </summary>
        protected bool _isEditing;
        protected bool _isConnected;
        /// <summary>
        /// Template mode is checked first, so editTemplateMode true with edit false still returns
        /// an editing template instance. The disconnected argument is inverted into isConnected.
        /// For example, (true, true, false) returns the instance built as (true, false, false).
        /// When edit is false, disconnected is ignored.
        /// </summary>
        public static UIEditModeFilter getInstance(bool edit, bool disconnected, bool editTemplateMode)
        {
            if (editTemplateMode && edit && disconnected) return _instanceEditDisconnectedTmpl;
            if (editTemplateMode) return _instanceEditTmpl;
            if (edit)
            {
                if (disconnected) return _instanceEditDisconnected;
                return _instanceEdit;
            }
            return _instanceNotEdit;
        }
        protected UIEditModeFilter(bool isEditing, bool isConnected, bool inTemplateEditMode)
            : base(inTemplateEditMode)
        {
            _isEditing = isEditing;
            _isConnected = isConnected;
        }
        /// <summary>
        /// Accepts only nodes about enabling, actions or deletion. These are: the canBeDeleted
        /// node, enabled and action parameters, and untyped nodes named tags.alwaysEnabled or
        /// tags.actionShowState. All other nodes are rejected.
        /// </summary>
        public override bool accept(IFieldParamNode node)
        {
            if (node.name() == "canBeDeleted")
                return true;
            if (node.getParamType() == FView.enabled)
                return true;
            if (node.getParamType() == FViewExt.action)
                return true;
            if (node.getParamType() == null)
            {
                if (node.name() == "canBeDeleted" ||
                    node.name() == "tags.alwaysEnabled"
                    || node.name() == "tags.actionShowState")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Names value and default are always rejected. Other names go to UIReplaceFilter.
        /// </summary>
        public override bool acceptParamValue(INodeBlock node, string name, object value)
        {
            if (name == "value" || name == "default")
                return false;
            return base.acceptParamValue(node, name, value);
        }
        /// <summary>
        /// When editing is allowed, jo comes back unchanged. Otherwise each object under blockTypes
        /// gets enabled, canBeCreated, canBeEdited and canBeAddedToTemplate set to false. The same
        /// JObject is returned, and nothing changes if blockTypes is missing or is not an object.
        /// </summary>
        public JObject updateBlocks(JObject jo, bool canEdit)
        {
            if (canEdit)
                return jo;
            JToken joBlocks = null;
            jo.TryGetValue("blockTypes", out joBlocks);
            if (joBlocks is JObject)
            {
                foreach (JProperty jp in ((JObject)joBlocks).Properties())
                {
                    if (jp.Value is JObject)
                    {
                        ((JObject)jp.Value)["enabled"] = false;
                        ((JObject)jp.Value)["canBeCreated"] = false;
                        ((JObject)jp.Value)["canBeEdited"] = false;
                        ((JObject)jp.Value)["canBeAddedToTemplate"] = false;
                    }
                }
            }
            return jo;
        }
        /// <summary>
        /// Only the fully live case returns early: editable, connected, running and not clearing.
        /// In every other case the method locks or strips each block's $block, $inputs and
        /// $outputs, then recomputes each field's enabled flag from its tags, its action flag and
        /// extraInfos.
        /// </summary>
        public JObject updateFields(JObject jo, bool canEdit, bool connected, bool stopped, bool clearExtraFields, Dictionary<string, object> extraInfos, int expertMode)
        {
            if (canEdit && connected && !clearExtraFields && !stopped)
                return jo;
            JToken jt;
            jo.TryGetValue("blocks", out jt);
            if (jt is JObject)
            {
                // The foreach evaluates jt only once, so reusing jt below as an out variable does
                // not change which object is walked.
                foreach (JProperty jp in ((JObject)jt).Properties())
                {
                    if (jp.Value is JObject)
                    {
                        if (!canEdit)
                        {
                            if (((JObject)jp.Value).TryGetValue("$block", out jt))
                            {
                                if (jt is JObject)
                                {
                                    // Clearing empties $block first, so afterwards it holds only
                                    // canBeDeleted=false.
                                    if (clearExtraFields)
                                        ((JObject)jt).RemoveAll();
                                    ((JObject)jt)["canBeDeleted"] = false;
                                }
                            }
                            // $inputs and $outputs are cast straight to JObject, so when present
                            // they must be objects. Every object entry inside them is disabled.
                            if (((JObject)jp.Value).TryGetValue("$inputs", out jt))
                            {
                                foreach (JProperty jp2 in ((JObject)jt).Properties())
                                {
                                    if (jp2.Value is JObject)
                                    {
                                        ((JObject)jp2.Value)["enabled"] = false;
                                    }
                                }
                            }
                            if (((JObject)jp.Value).TryGetValue("$outputs", out jt))
                            {
                                foreach (JProperty jp2 in ((JObject)jt).Properties())
                                {
                                    if (jp2.Value is JObject)
                                    {
                                        ((JObject)jp2.Value)["enabled"] = false;
                                    }
                                }
                            }
                        }
                        else if (clearExtraFields)
                        {
                            ((JObject)jp.Value).Remove("$block");
                            ((JObject)jp.Value).Remove("$inputs");
                            ((JObject)jp.Value).Remove("$outputs");
                        }
                        // Each object-valued property of the block counts as a field here,
                        // including $block, $inputs and $outputs if they were kept.
                        foreach (JProperty jp2 in ((JObject)jp.Value).Properties())
                        {
                            if (jp2.Value is JObject)
                            {
                                // extraInfos keys look like "pump1.speed:tags.alwaysEnabled" for
                                // block pump1 and field speed. Only whether the key exists
                                // matters; its stored value is never read.
                                string key = jp.Name + "." + jp2.Name;
                                JObject referencePoint = (JObject)jp2.Value;
                                JToken tags;
                                referencePoint.TryGetValue("tags", out tags);
                                // A tag counts only if it is a string that PHU.asBool reads as
                                // true, with false as the default. A JSON boolean true under tags
                                // is not counted.
                                bool alwaysEnabled = tags is JObject && ((JObject)tags).TryGetValue("alwaysEnabled", out jt)
                                    && jt.Type == JTokenType.String && PHU.asBool(jt.Value<string>(), false);
                                if (!alwaysEnabled && extraInfos != null && extraInfos.ContainsKey(key + ":tags.alwaysEnabled"))
                                    alwaysEnabled = true;
                                bool actionShowState = tags is JObject && ((JObject)tags).TryGetValue("actionShowState", out jt)
                                    && jt.Type == JTokenType.String && PHU.asBool(jt.Value<string>(), false);
                                if (!actionShowState && extraInfos != null && extraInfos.ContainsKey(key + ":tags.actionShowState"))
                                    actionShowState = true;
                                // Unlike the tags, action must be a JSON boolean.
                                bool action = referencePoint.TryGetValue("action", out jt) 
                                    && jt.Type == JTokenType.Boolean
                                    && jt.Value<bool>();
                                if (!action && extraInfos != null && extraInfos.ContainsKey(key + ":action"))
                                    action = true;
                                // Locked and offline: every field is first reset to its
                                // alwaysEnabled value. For example, an action field with
                                // actionShowState "true" and no alwaysEnabled is set to false
                                // here, then to true just below. A plain field stays false.
                                if (!canEdit && !connected)
                                {
                                    referencePoint["enabled"] = alwaysEnabled;
                                    if (action && !alwaysEnabled)
                                    {
                                        if (jp2.Name != "$block")
                                        {
                                            referencePoint["enabled"] = actionShowState || alwaysEnabled;
                                        }
                                        else if (referencePoint["actionForceEnabled"] != null)
                                        {
                                            // For $block, an actionForceEnabled value that is
                                            // present is copied into actionEnabled.
                                            referencePoint["actionEnabled"] = referencePoint["actionForceEnabled"].Value<bool>();
                                        }
                                    }
                                }
                                else if (canEdit && !connected || (canEdit && connected && stopped))
                                {
                                    // This branch runs when editing is allowed and the device is
                                    // offline or stopped. enabled is not reset here, so only
                                    // action fields without alwaysEnabled change. When editing is
                                    // off but the device is connected, neither branch runs.
                                    if (action && !alwaysEnabled)
                                    {
                                        if (jp2.Name != "$block")
                                        {
                                            referencePoint["enabled"] = actionShowState || alwaysEnabled;
                                        }
                                        else if (referencePoint["actionForceEnabled"] != null)
                                        {
                                           referencePoint["actionEnabled"] = referencePoint["actionForceEnabled"].Value<bool>();
                                        }
                                    }
                                }
                                // tags and action are removed only after all three flags have been
                                // read from them.
                                if (clearExtraFields)
                                {
                                    referencePoint.Remove("tags");
                                    referencePoint.Remove("action");
                                }
                            }
                        }
                    }
                }
            }
            return jo;
        }
    }
}
