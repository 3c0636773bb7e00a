/*
 * Turns blocks of a device configuration into a block template folder and reopens such a template
 * for editing. A session starts with one of the two startEditTemplate overloads. Each pushes a
 * NewDeviceParams onto a stack that getCurrent reads, adds blocks to the device params, and fills
 * a shared map from old to new block names. updateEditedTemplateFromBlocTemplate and
 * updateEditedTemplateFromCurrentValues then carry labels, overrides and values across, recording
 * edits in the template changes that writeEditedBlockTemplate turns into config.json and
 * config-.ini. stopEditTemplate pops the session and, when given a template name, replaces the
 * mapped blocks with one block of that template.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Keeps the edit state for one device: the stack of open sessions and the name map shared by
    /// the start, update, write and stop methods. Methods that use getCurrent need a session opened
    /// by startEditTemplate first.
    /// </summary>
    public class BlockTemplatesHelper
    {
        /// <summary>
        /// Open sessions, innermost on top. The field is null rather than empty when no session is
        /// open: startEditTemplate creates the stack on demand and stopEditTemplate sets it back to
        /// null after the last pop.
        /// </summary>
        protected System.Collections.Generic.Stack<NewDeviceParams> _editedTemplates;
        protected CDeviceWeb _device;
        /// <summary>
        /// Copy of the current session's template changes, taken at the end of
        /// updateEditedTemplateFromBlocTemplate after all loaded settings were recorded; each call
        /// replaces it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> _initialLoading;
        /// <summary>
        /// Maps a block name in the device to its name in the edited template.
        /// startEditTemplate(string) fills it with the edited block as "|" and one entry per
        /// contained override. startEditTemplate(string[]) fills it with each selected block and
        /// its copy's name. The update methods read it, and stopEditTemplate removes every key from
        /// the device params.
        /// </summary>
        private     System.Collections.Generic.Dictionary<string, string> _blockOldNewNames = new System.Collections.Generic.Dictionary<string, string>();

        public BlockTemplatesHelper(CDeviceWeb device)
        {
            _device = device;
        }

        /// <summary>
        /// Returns the innermost session, or null when the stack is null or empty; the while loop
        /// runs at most once and only serves as that double check.
        /// </summary>
        public NewDeviceParams getCurrent()
        {
            while (_editedTemplates != null)
            {
                if (_editedTemplates.Count == 0)
                    break;
                return _editedTemplates.Peek();
            }
            return null;
        }

        /// <summary>
        /// Blocks as they are without the edited template, read through the device's
        /// getNewParamsWithoutTemplate. The cast throws InvalidCastException if the holder is not a
        /// NewParamsHolder.
        /// </summary>
        public NewParamsHolder getParamsHolderWithoutTemplate()
        {
            return (NewParamsHolder)_device.getNewParamsWithoutTemplate().getTemplatedParams().getParamsHolder();
        }

        /// <summary>
        /// The device params holder that edits are applied to; the same cast rule applies.
        /// </summary>
        public NewParamsHolder getParamsHolder()
        {
            return (NewParamsHolder)_device.getParams();
        }

        /// <summary>
        /// Opens a session for templateName and returns it. When a block of that name exists in the
        /// params without template, its template contents are added to the device params: the block
        /// itself under the name "|", and every contained block override under its own key. An
        /// empty or unknown name opens an empty session, which startEditTemplate(string[]) relies
        /// on.
        /// </summary>
        public NewDeviceParams startEditTemplate(string templateName)
        {
            if (_editedTemplates == null)
                _editedTemplates = new Stack<NewDeviceParams>();
            var newDeviceParams = new NewDeviceParams(_device.getDeviceModel(), templateName);

            // Once pushed, this session is the one getCurrent returns until stopEditTemplate pops
            // it.
            _editedTemplates.Push(newDeviceParams);
            // The transaction opened on the new session's holder is committed after all blocks
            // below are added, so they arrive as one change.
            newDeviceParams.getTemplatedParams().getParamsHolder().beginTRansaction(TransactionOrigin.New);
            // Names from an earlier session are dropped, so the map only describes this one.
            _blockOldNewNames.Clear();
            BlockNode blockNode;
            if (!string.IsNullOrEmpty(templateName) && getParamsHolderWithoutTemplate().getBlocks().TryGetValue(templateName, out blockNode))
            {
                // The edited block is always known as "|". writeEditedBlockTemplate drops "|" from
                // the blocks it saves and ignores changes recorded for it.
                _blockOldNewNames.Add(templateName, "|");
                getParamsHolder().addBlockAdvanced(blockNode.getTemplate(), "|", -1, true);
                foreach (var containedOverride in blockNode.getTemplate().getContainedBlocksOverrides())
                {
                    var index = -1;
                    // Takes the trailing digits of the override key as the block index. Scanning
                    // from the end, the first non-digit with at least one character after it
                    // starts a parse of the rest; for "relay3" the scan stops at 'y' and parses
                    // "3". The loop goes on only while index is still negative. A key made only of
                    // digits never meets a non-digit and leaves -1.
                    for (var i = containedOverride.Key.Length - 1; index < 0 && i >= 0; i--)
                        if (!char.IsDigit(containedOverride.Key[i]) && i < containedOverride.Key.Length - 1)
                            index = StringUtilities.parseInt(containedOverride.Key, i + 1, 100, -1);
                    getParamsHolder().addBlockAdvanced(containedOverride.Value.BaseBlock, containedOverride.Key, index, false);
                    // The entry "key|blockName" lets updateEditedTemplateFromBlocTemplate resolve
                    // a virtual block name of this block back to the override key.
                    _blockOldNewNames.Add(containedOverride.Key + "|" + blockNode.blockName(), containedOverride.Key);
                }
            }
            newDeviceParams.getTemplatedParams().getParamsHolder().commitTransaction();
            return newDeviceParams;
        }

        /// <summary>
        /// Copies what the named template block customizes into the current session. This covers
        /// labels and texts from its resources, values restored from util_replace tags, and each
        /// virtual block's override infos. Every setting goes into the returned JSON and into the
        /// session's template changes, keyed "block:attr", "block.field" or "block.field:attr".
        /// Returns the transaction changes and that JSON. getCurrent must return a session, or the
        /// recording steps throw NullReferenceException.
        /// </summary>
        public JObject[] updateEditedTemplateFromBlocTemplate(string name)
        {
            
            // changes takes the form {"blocks": {name: {"$block": {...}, "$inputs": {...},
            // "$outputs": {...}, field: {...}}}}.
            var changes = new JObject();
            var blocks = new JObject();
            changes.Add("blocks", blocks);
            string template = null;
            // Collects the template's id, label and description; it is sent to the web service
            // after the commit whether or not the block was found.
            var templateInfo = new JObject();
            // All value changes below happen in one UI transaction, whose changes form the first
            // element of the result.
            getParamsHolder().beginTRansaction(TransactionOrigin.UI);
            if (getParamsHolderWithoutTemplate().getBlocks().TryGetValue(name, out var blockNode))
            {
                template = blockNode.getTemplate().name();
                templateInfo["id"] = template;
                // Keys are "field:attribute" or "prefix.field:attribute", the prefix coming from
                // the part before "|" in the resource key. Each value is the text paired with
                // false; the flag marks formulas only in sections below.
                var resourceDict = new System.Collections.Generic.Dictionary<string, KeyValuePair<object, bool>>();
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<object, bool>>> sections;
                try
                {
                    // Reads only the current UI culture's resource set, with no creation and no
                    // fallback to parent cultures. Any exception, such as a missing set, ends
                    // reading and keeps what resourceDict already holds.
                    var enumerator = blockNode.getTemplate().getResourceManager().GetResourceSet(CultureInfo.CurrentUICulture, false, false).GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Key is string && enumerator.Value is string)
                        {
                            var resourceKey = (string)enumerator.Key;
                            var blockPrefix = "";
                            // A key such as "relay3|options.state" belongs to a contained block.
                            // It becomes prefix "relay3." and key "options.state", stored later as
                            // "relay3.state:label".
                            var barIndex = resourceKey.IndexOf('|');
                            if (barIndex > 0)
                            {
                                blockPrefix = resourceKey.Substring(0, barIndex) + ".";
                                resourceKey = resourceKey.Substring(barIndex + 1);
                            }
                            var resourceText = (string)enumerator.Value;
                            // The key equal to the template name gives its label and the same key
                            // plus ".description" its description; both go to templateInfo, not to
                            // the blocks.
                            if (resourceKey.Equals(template))
                            {
                                templateInfo["label"] = resourceText;
                            }
                            else if (resourceKey.Equals(template + ".description"))
                            {
                                templateInfo["description"] = resourceText;
                            }
                            else if (resourceKey.StartsWith("options."))
                            {
                                resourceKey = resourceKey.Substring("options.".Length);
                                if (resourceKey.EndsWith(".pre"))
                                {
                                    resourceDict[blockPrefix + resourceKey.Substring(0, resourceKey.Length - ".pre".Length) + ":" + "preText"] = new KeyValuePair<object, bool>(resourceText, false);
                                }
                                else if (resourceKey.EndsWith(".post"))
                                {
                                    resourceDict[blockPrefix + resourceKey.Substring(0, resourceKey.Length - ".post".Length) + ":" + "postText"] = new KeyValuePair<object, bool>(resourceText, false);
                                }
                                else
                                {
                                    resourceDict[blockPrefix + resourceKey + ":" + "label"] = new KeyValuePair<object, bool>(resourceText, false);
                                }
                            }
                            else if (resourceKey.StartsWith("pre."))
                            {
                                resourceKey = resourceKey.Substring("pre.".Length);
                                resourceDict[blockPrefix + resourceKey + ":" + "preText"] = new KeyValuePair<object, bool>(resourceText, false);
                            }
                            else if (resourceKey.StartsWith("post."))
                            {
                                resourceKey = resourceKey.Substring("post.".Length);
                                resourceDict[blockPrefix + resourceKey + ":" + "postText"] = new KeyValuePair<object, bool>(resourceText, false);
                            }
                            else if (resourceKey.StartsWith("info."))
                            {
                                resourceKey = resourceKey.Substring("info.".Length);
                                resourceDict[blockPrefix + resourceKey + ":" + "tooltip"] = new KeyValuePair<object, bool>(resourceText, false);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Rebuilds the values that writeEditedBlockTemplate replaced when it merged util
                // config into the template. Each util_replace_nameN tag holds a JSON path, and the
                // matching util_replace_valueN holds the old value after a "^". The result is
                // sections[block]["field:attribute"] = (value, isFormula).
                sections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<object, bool>>>();
                foreach (var fieldNode in blockNode.getNodes().Values)
                    foreach (var keyValuePair in fieldNode.getParamNodes())
                        if (keyValuePair.Key.StartsWith("tags.util_replace_name"))
                        {
                            // The suffix after util_replace_name, such as "0", pairs the name tag
                            // with the value tag of the same suffix.
                            var replaceSuffix = keyValuePair.Key.Substring("tags.util_replace_name".Length);
                            var replacedPath = PHU.asString(keyValuePair.Value.getValue());
                            var replacedValue = PHU.asString(fieldNode.getTagValue("util_replace_value" + replaceSuffix));
                            if (replacedPath != null && replacedValue != null && replacedPath.StartsWith("options."))
                            {
                                replacedPath = replacedPath.Substring("options.".Length);
                                var pathParts = replacedPath.Split(new char[]
                                {
                                    '.'
                                });
                                BlockNode replacedBlock = null;
                                // Only paths with at least four parts that name a block of the
                                // device params are used. "options.relay3.options.state.default"
                                // splits into relay3, options, state, default and lands in
                                // sections["relay3"]["state:default"]. A trailing calc is renamed
                                // calcValue to match the override attribute names.
                                if (getParamsHolder().getBlocks().TryGetValue(pathParts[0], out replacedBlock) && pathParts.Length > 3)
                                {
                                    if (!sections.ContainsKey(pathParts[0]))
                                        sections[pathParts[0]] = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<object, bool>>();
                                    if (pathParts[3] == "calc")
                                        pathParts[3] = "calcValue";
                                    // The first character is the "^" marker. When the second is
                                    // "=", the rest is a formula, so "^=a+1" gives ("a+1", true)
                                    // and "^5" gives ("5", false).
                                    if (replacedValue.Length > 2 && replacedValue[1] == '=')
                                        sections[pathParts[0]][pathParts[2] + ":" + pathParts[3]] = new KeyValuePair<object, bool>(replacedValue.Substring(2), true);
                                    else
                                        sections[pathParts[0]][pathParts[2] + ":" + pathParts[3]] = new KeyValuePair<object, bool>(replacedValue.Substring(1), false);
                                }
                            }
                        }
                // Each field that carries a virtual block stands for one contained block. Its
                // overrides, resources and block-level params become that block's entry in
                // changes.
                foreach (var virtualField in blockNode.getNodes().Values)
                    if (virtualField.getVirtualBlock() != null)
                    {
                        // The virtual block name must have been recorded by startEditTemplate;
                        // otherwise the Dictionary indexer throws KeyNotFoundException.
                        var newBlockName = _blockOldNewNames[virtualField.getVirtualBlock().blockName()];
                        // Only virtual blocks whose template is a BlockOverrideInfo are processed;
                        // others add nothing to changes.
                        if (virtualField.getVirtualBlock().getTemplate() is BlockOverrideInfo blockVirtualInfo)
                        {
                            // Overrides are layered on a copy of the template's override infos:
                            // restored util values for this field's section come next, then
                            // resource texts. Each later layer replaces the same key.
                            var overrides = new System.Collections.Generic.Dictionary<string, KeyValuePair<object, bool>>(blockVirtualInfo.getOverridesInfos());
                            if (sections.ContainsKey(virtualField.name()))
                                foreach (var sectionOverride in sections[virtualField.name()])
                                    overrides[sectionOverride.Key] = sectionOverride.Value;
                            // Resource keys of this block start with its new name.
                            // "relay3.state:label" becomes "state:label". A key without a dot,
                            // such as "relay3:label" built from "options.relay3", becomes
                            // ":label", which the loop below stores on "$block".
                            foreach (var resource in resourceDict)
                                if (resource.Key.StartsWith(newBlockName))
                                {
                                    var fieldKey = resource.Key;
                                    var dotIndex = resource.Key.IndexOf('.');
                                    if (dotIndex > 0)
                                        fieldKey = resource.Key.Substring(dotIndex + 1);
                                    else
                                        fieldKey = fieldKey.Substring(newBlockName.Length);
                                    overrides[fieldKey] = resource.Value;
                                }
                            var blockChanges = new JObject();

                            // The block's entry is created even when it ends up empty, so the UI
                            // gets every virtual block.
                            blocks[newBlockName] = blockChanges;
                            // An empty controlType marks the block as optional, and its
                            // defaultValue bool is sent as $block.optional and recorded as
                            // "name:optional". writeEditedBlockTemplate saves that flag as the
                            // option's default with ui set to "", which makes this test true again
                            // on the next load.
                            if ("".Equals(virtualField.getParamValue(FView.controlType)))
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                var paramValueBool = virtualField.getParamValueBool(FBase.defaultValue);
                                blockEntry["optional"] = Newtonsoft.Json.Linq.JToken.FromObject(paramValueBool);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":optional"] = paramValueBool;
                            }
                            // A group membership is sent and recorded as a string.
                            if (virtualField.getParamValue(FView.inGroup) != null)
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                var paramValueString = virtualField.getParamValueString(FView.inGroup);
                                blockEntry["inGroup"] = Newtonsoft.Json.Linq.JToken.FromObject(paramValueString);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":inGroup"] = paramValueString;
                            }
                            if (virtualField.getParamValue(FView.advanced) != null)
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                double advanced = virtualField.getParamValueDouble(FView.advanced);
                                // advanced values of 100 or more are sent as -1.
                                // writeEditedBlockTemplate turns negative block-level values back
                                // into 100.
                                if (advanced >= 100.0)
                                    advanced = -1.0;
                                blockEntry["advanced"] = Newtonsoft.Json.Linq.JToken.FromObject(advanced);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":advanced"] = advanced;
                            }
                            // util_blockExists holds the plain formula that
                            // writeEditedBlockTemplate stores beside the combined blockExists tag,
                            // so it is read first. When the field's visible formula equals it,
                            // visible is recorded as null, and the writer then leaves it out of
                            // the block-level settings.
                            if (virtualField.getTag("util_blockExists") != null)
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                var blockExistsTag = virtualField.getTag("util_blockExists");
                                var blockExistsFormula = PHU.asString(blockExistsTag.getValue());
                                blockEntry["blockExists"] = Newtonsoft.Json.Linq.JToken.FromObject(blockExistsFormula);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":blockExists"] = blockExistsFormula;
                                // Failure to reach the visible definition is ignored and only
                                // leaves visible unrecorded.
                                try
                                {
                                    if (blockExistsTag.getField().getDefinition().find(FView.visible).getMathString() == blockExistsFormula)
                                        ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":visible"] = null;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (virtualField.getTag("blockExists") != null)
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                var blockExistsTag = virtualField.getTag("blockExists");
                                try
                                {
                                    var mathExpression = blockExistsTag.getField().getDefinition().getTags().find("blockExists").getMathElement();
                                    string blockExists = null;
                                    if (mathExpression is com.zalrenex.parser.ContextElement contextElement)
                                    {
                                        blockExists = contextElement.getRealName();
                                        blockEntry["blockExists"] = Newtonsoft.Json.Linq.JToken.FromObject(blockExists);
                                        ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":blockExists"] = blockExists;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Each override key is "field:attribute", ":attribute" for the block
                            // itself, or a bare field name that stands for its value.
                            foreach (var change in overrides)
                            {
                                var key = change.Key;
                                var attribute = "value";
                                var isTag = false;
                                var colonIndex = key.IndexOf(':');
                                if (colonIndex >= 0)
                                {
                                    attribute = key.Substring(colonIndex + 1);
                                    key = key.Substring(0, colonIndex);
                                    if (key.Length == 0)
                                        key = "$block";
                                    // Fields typed as input or output are nested under "$inputs"
                                    // or "$outputs". Every other key, including "$block", gets its
                                    // own object in blockChanges.
                                    var fieldInfo = blockVirtualInfo.getField(key);
                                    JObject target = null;
                                    if (fieldInfo != null && (fieldInfo.getType() == ConfigType.inputType || fieldInfo.getType() == ConfigType.outputType))
                                    {
                                        target = JsonUtilities.getOrCreateProperty(blockChanges, (fieldInfo.getType() == ConfigType.inputType) ? "$inputs" : "$outputs");
                                        target = JsonUtilities.getOrCreateProperty(target, key);
                                    }
                                    else
                                        target = JsonUtilities.getOrCreateProperty(blockChanges, key);
                                    // newValue may be changed below, while the recorded type of
                                    // the override stays in change.Value.
                                    var newValue = change.Value.Key;
                                    // Attribute names become the UI names: tags.x stays a tag,
                                    // controlType becomes ui, isGroup group, inGroup inGroup,
                                    // enumeration enum, and tooltip on a group field becomes info.
                                    // All comparisons ignore case.
                                    if (attribute.StartsWith("tags."))
                                    {
                                        isTag = true;
                                        attribute = attribute.Substring("tags.".Length);
                                    }
                                    else if (string.Equals(attribute, FView.controlType.ToString(), StringComparison.OrdinalIgnoreCase))
                                        attribute = "ui";
                                    else if (string.Equals(attribute, FView.isGroup.ToString(), StringComparison.OrdinalIgnoreCase))
                                        attribute = "group";
                                    else if (string.Equals(attribute, FView.inGroup.ToString(), StringComparison.OrdinalIgnoreCase))
                                        attribute = "inGroup";
                                    else if (string.Equals(attribute, FBase.enumeration.ToString(), StringComparison.OrdinalIgnoreCase))
                                        attribute = "enum";
                                    else if (string.Equals(attribute, FView.tooltip.ToString(), StringComparison.OrdinalIgnoreCase) && fieldInfo != null && fieldInfo.getIsGroup())
                                        attribute = "info";
                                    else
                                    {
                                        // These attributes are neither sent nor recorded; the loop
                                        // moves to the next override.
                                        if (string.Equals(attribute, FBase.inValue.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FBase.exists.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FBase.command.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FBase.oldCommands.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FBase.outValue.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FView.hasPostText.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FView.hasPreText.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(attribute, FView.extra.ToString(), StringComparison.OrdinalIgnoreCase)
                                            )
                                            continue;
                                        if (string.Equals(attribute, FBase.defaultValue.ToString(), StringComparison.OrdinalIgnoreCase))
                                            attribute = "value";
                                        else if (string.Equals(attribute, FView.visible.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            // visible is turned into an advanced level, -1 for
                                            // false and 0 for anything else. It is skipped when
                                            // the target already has advanced, so an explicit
                                            // advanced wins.
                                            if (target.Property("advanced") != null)
                                                continue;
                                            attribute = "advanced";
                                            if (false.Equals(newValue))
                                                newValue = -1;
                                            else
                                                newValue = 0;
                                        }
                                        else if (string.Equals(attribute, FBase.calcValue.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            // A calculated field gets advanced -2, the marker that
                                            // writeEditedBlockTemplate turns back into calc, even
                                            // when its value is then skipped. The value is kept
                                            // only when the formula parses to a constant. That
                                            // constant becomes a bool for bool fields, a double
                                            // for other numeric fields and a string otherwise.
                                            // Parse failures and non-constant formulas send no
                                            // value.
                                            target["advanced"] = -2;
                                            com.zalrenex.parser.MathElement element = null;
                                            try
                                            {
                                                element = blockNode.getTemplate().getMathParser().parseInfix(newValue as string, 0);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            if (element == null || !element.isConstant())
                                                continue;
                                            attribute = "value";
                                            if (fieldInfo != null && fieldInfo.isInDouble())
                                            {
                                                if (fieldInfo.getType() == ConfigType.boolType)
                                                    newValue = element.getBoolValue(null);
                                                else
                                                    newValue = element.getDoubleValue(null);
                                            }
                                            else
                                                newValue = element.getStringValue(null);
                                        }
                                    }
                                    // Tags go under target.tags and are recorded as
                                    // "block.field:tags.name".
                                    if (isTag)
                                    {
                                        JsonUtilities.getOrCreateProperty(target, "tags")[attribute] = Newtonsoft.Json.Linq.JToken.FromObject(newValue);
                                        ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + "." + key + ":tags." + attribute] = newValue;
                                    }
                                    else
                                    {
                                        // An input's value is a link. The model form
                                        // "block|output" is sent as "block.output", for example
                                        // "relay3|out" becomes "relay3.out", and the link is also
                                        // sent as calc.
                                        if (fieldInfo != null && fieldInfo.getType() == ConfigType.inputType && attribute == "value")
                                        {
                                            var link = newValue.ToString();
                                            var barIndex = link.IndexOf('|');
                                            if (barIndex >= 0)
                                            {
                                                var linkedBlock = link.Substring(0, barIndex);
                                                var linkedOutput = link.Substring(barIndex + 1);
                                                newValue = linkedBlock + "." + linkedOutput;
                                            }
                                            target["calc"] = Newtonsoft.Json.Linq.JToken.FromObject(newValue);
                                        }
                                        // A value is applied to the params holder under
                                        // "block.field" and recorded with the same key. Any other
                                        // attribute only goes to the JSON and is recorded as
                                        // "block.field:attribute".
                                        if (attribute == "value")
                                        {
                                            getParamsHolder().setValue(newBlockName + "." + key, newValue, false, true);
                                            ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + "." + key] = newValue;
                                        }
                                        else
                                        {
                                            target[attribute] = Newtonsoft.Json.Linq.JToken.FromObject(newValue);
                                            ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + "." + key + ":" + attribute] = newValue;
                                        }
                                    }
                                }
                                else
                                {
                                    // A key without a colon is a plain value for that field,
                                    // applied and recorded like value.
                                    var plainValue = change.Value.Key;
                                    getParamsHolder().setValue(newBlockName + "." + key, plainValue, false, true);
                                    ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + "." + key] = plainValue;
                                }
                            }
                        }
                    }
            }
            // Committed even when the named block was not found; the result then carries an empty
            // blocks object.
            var transaction = getParamsHolder().commitTransaction();
            this._device.getWebService().sendTemplateInfo(templateInfo, null);
            // The snapshot includes everything recorded above, plus any changes recorded earlier
            // in this session.
            _initialLoading = new System.Collections.Generic.Dictionary<string, object>(((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges());
            return new[]
            {
                _device.getTransactionChanged(transaction, true),
                changes
            };
        }

        /// <summary>
        /// Starts a session that copies the selected blocks as new blocks of the same templates.
        /// Returns the originals keyed by their names, the form
        /// updateEditedTemplateFromCurrentValues expects. A duplicate name in blockNames makes Add
        /// throw ArgumentException before any session is opened.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, BlockNode> startEditTemplate(string[] blockNames)
        {
            // A new map is created; startEditTemplate("") then clears it again, and with an empty
            // name adds no entries of its own.
            _blockOldNewNames = new System.Collections.Generic.Dictionary<string, string>();
            var blocks = new System.Collections.Generic.Dictionary<string, BlockNode>();
            // The originals are looked up before the session starts and before any copy is added.
            foreach (var name in blockNames)
                blocks.Add(name, getParamsHolder().getBlocks()[name]);
            startEditTemplate("");
            foreach (var block in blocks.Values)
            {
                // addBlock chooses the copy's name. All old-to-new pairs are recorded before the
                // link pass, so a link between two selected blocks is rewritten whichever of them
                // comes first.
                var newName = getParamsHolder().addBlock(block.getTemplate().name());
                _blockOldNewNames[block.blockName()] = newName;
            }
            foreach (var block in blocks.Values)
            {
                var newName = _blockOldNewNames[block.blockName()];
                foreach (var inputNode in block.getInputs())
                {
                    // Links read as math have the form "block.output". Only links whose source
                    // block is also selected are moved to that block's copy, keeping everything
                    // from the dot on: with relay3 copied as relay7, "relay3.out" becomes
                    // "relay7.out". Inputs with other links stay as addBlock created them.
                    var link = inputNode.getValue(ParamReturnType.Math) as string;
                    if (!string.IsNullOrEmpty(link))
                    {
                        var dotIndex = link.IndexOf('.');
                        if (dotIndex > 0)
                        {
                            var linkedBlock = link.Substring(0, dotIndex);
                            string linkedNewName = null;
                            if (_blockOldNewNames.TryGetValue(linkedBlock, out linkedNewName))
                                _device.getTemplatedParams().setValue(newName + "." + inputNode.name(), linkedNewName + link.Substring(dotIndex), true);
                        }
                    }
                }
            }
            return blocks;
        }

        /// <summary>
        /// Copies each original block's modified field values onto its copy in one UI transaction
        /// and returns the resulting transaction changes. blocks must come from
        /// startEditTemplate(string[]) in this session, since each name is looked up in the name
        /// map.
        /// </summary>
        public JObject updateEditedTemplateFromCurrentValues(System.Collections.Generic.Dictionary<string, BlockNode> blocks)
        {
            getParamsHolder().beginTRansaction(TransactionOrigin.UI);
            foreach (var blockNode in blocks.Values)
            {
                var key = _blockOldNewNames[blockNode.blockName()];
                foreach (var fieldNode in blockNode.getNodes().Values)
                    if (!(fieldNode is InputNode) && !(fieldNode is OutputNode))
                    {
                        // Fields without a modified value keep what the copy got from its
                        // template.
                        var modifiedValue = fieldNode.getModifiedValue();
                        if (modifiedValue != null)
                            _device.getTemplatedParams().setValue(string.Concat(key, ".", fieldNode.name()), modifiedValue, true);
                    }
            }
            var transaction = getParamsHolder().commitTransaction();
            return _device.getTransactionChanged(transaction, true);
        }

        /// <summary>
        /// Numbers blocks depth-first along the data flow. Each block that passes the filters and
        /// has no number yet takes startAt; the blocks its outputs feed are numbered next,
        /// recursively and without filters, before the list moves on. Returns the first unused
        /// number. For startAt 4, with A feeding B, B feeding C, and a separate D, the blocks get
        /// 4, 5, 6 and 7, and 8 is returned.
        /// </summary>
        protected int calcNewBlockNames(System.Collections.Generic.Dictionary<string, int> newBlockNames, System.Collections.Generic.IEnumerable<BlockNode> blocks, int startAt, string filterTemplateType, bool? filterInputs, bool? filterOutputs)
        {
            foreach (var blockNode in blocks)
            {
                // filterTemplateType keeps one block family. filterInputs and filterOutputs, when
                // set, require the block to have (true) or lack (false) inputs or outputs.
                if (filterTemplateType != null && blockNode.getTemplate().getBlockFamily() != filterTemplateType)
                    continue;
                if ((filterInputs.HasValue && blockNode.getInputs().Count > 0 != filterInputs.Value) ||
                    (filterOutputs.HasValue && blockNode.getOutputs().Count > 0 != filterOutputs.Value))
                    continue;
                var key = blockNode.blockName();
                // An already numbered block is skipped, and its downstream blocks are not visited
                // through it.
                if (newBlockNames.ContainsKey(key))
                    continue;
                newBlockNames[key] = startAt++;
                var outputs = new System.Collections.Generic.List<OutputNode>(blockNode.getOutputs());
                // Fed blocks from every output are gathered first, in first-seen order and without
                // repeats, then numbered in one recursive call.
                System.Collections.Generic.List<BlockNode> fedBlocks = new System.Collections.Generic.List<BlockNode>();
                for (var i = 0; i < outputs.Count; i++)
                {
                    foreach (var fieldNode in getParamsHolder().getInOuts().getInputs(outputs[i].fullName()))
                    {
                        var blockName = fieldNode.getBlock().blockName();
                        if (!newBlockNames.ContainsKey(blockName) && !fedBlocks.Contains(fieldNode.getBlock()))
                            fedBlocks.Add(fieldNode.getBlock());
                    }
                }
                if (fedBlocks.Count > 0)
                    startAt = calcNewBlockNames(newBlockNames, fedBlocks, startAt, null, null, null);
            }
            return startAt;
        }

        /// <summary>
        /// Saves the edited template as a folder with config.json and config-.ini under the user
        /// templates directory, then reloads it. config.json starts from the folder of the template
        /// being edited, minus what util blocks merged into it at the last save. Each session block
        /// becomes an option named template name plus index, with its recorded changes. Util blocks
        /// are inlined or merged, and generated ¨text and ¨show entries describe which outputs feed
        /// which inputs. id names the template, label and desc describe it, family sets the type,
        /// and isNewConfig picks folder and default type.
        /// </summary>
        public void writeEditedBlockTemplate(string id, string label, string desc, string family, bool isNewConfig)
        {
            try
            {
                var resources = new System.Collections.Generic.Dictionary<string, string>();
                var changesByBlock = new System.Collections.Generic.Dictionary<
                    string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>>();
                var blockOptions = new System.Collections.Generic.List<string>();
                var config = new JObject();
                BlockNode blockNode = null;
                // getTemplateEdit names the block being edited among the params without template;
                // when none matches, the config and resources start empty.
                var templateEdit = _device.getNParams().getTemplateEdit();

                getParamsHolderWithoutTemplate().getBlocks().TryGetValue(templateEdit, out blockNode);
                if (blockNode != null)
                {
                    // Existing resources of the current UI culture are loaded so their texts are
                    // kept unless overwritten below.
                    var enumerator = blockNode.getTemplate().getResourceManager().GetResourceSet(CultureInfo.CurrentUICulture, false, false).GetEnumerator();
                    while (enumerator.MoveNext())
                        if (enumerator.Key is string && enumerator.Value is string)
                            resources[(string)enumerator.Key] = (string)enumerator.Value;
                    // Undoes the last save's util merges. Options that are blocks are noted in
                    // blockOptions. Paths named by their util_replace_* and util_create_name tags
                    // are collected, and the whole tags object is then removed from those options.
                    // Any failure while reading or cleaning leaves an empty config.
                    if (File.Exists(Path.Combine(blockNode.getTemplate().getDirectory(), "config.json")))
                        try
                        {
                            var utilPaths = new System.Collections.Generic.List<string>();
                            using (var streamReader = File.OpenText(Path.Combine(blockNode.getTemplate().getDirectory(), "config.json")))
                            using (var jsonTextReader = new JsonTextReader(streamReader))
                                config = (JObject)Newtonsoft.Json.Linq.JToken.ReadFrom(jsonTextReader);
                            if (config.Property("options") != null)
                                foreach (var entry in config.Property("options").Values())
                                    if (entry is JProperty && ((JProperty)entry).Value is JObject && ((JObject)((JProperty)entry).Value).Property("block") != null)
                                    {
                                        blockOptions.Add(((JProperty)entry).Name);
                                        var tags = ((JObject)((JProperty)entry).Value).Property("tags");
                                        if (tags != null && tags.Value is JObject)
                                        {
                                            foreach (var tag in ((JObject)tags.Value).Properties())
                                                if (tag.Name.StartsWith("util_replace_name") || tag.Name.StartsWith("util_replace_value"))
                                                {
                                                    utilPaths.Add(tag.Value.ToString());
                                                }
                                                else if (tag.Name.StartsWith("util_create_name"))
                                                {
                                                    var createdPath = tag.Value.ToString();
                                                    var createdName = createdPath.StartsWith("options.") ? createdPath.Substring("options.".Length) : createdPath;
                                                    utilPaths.Add(createdPath);
                                                    var createdResources = new System.Collections.Generic.List<string>();
                                                    // util_create_name also drops the created option's
                                                    // resources: the key itself, keys below it, and its
                                                    // pre. and post. texts.
                                                    foreach (var resource in resources)
                                                        if (resource.Key == createdPath)
                                                            createdResources.Add(resource.Key);
                                                        else if (resource.Key.StartsWith(createdPath + "."))
                                                            createdResources.Add(resource.Key);
                                                        else if (resource.Key == "pre." + createdName)
                                                            createdResources.Add(resource.Key);
                                                        else if (resource.Key == "post." + createdName)
                                                            createdResources.Add(resource.Key);
                                                    foreach (var key in createdResources)
                                                        resources.Remove(key);
                                                }
                                            tags.Remove();
                                        }
                                    }
                            // Each collected path is removed from the config. When the token is a
                            // property's value, the whole property goes.
                            foreach (var path in utilPaths)
                            {
                                var found = config.SelectToken(path);
                                if (found != null && found.Parent is JProperty)
                                    found = found.Parent;
                                if (found != null)
                                    found.Remove();
                            }
                        }
                        catch (Exception)
                        {
                            config = new JObject();
                        }
                }
                // Defaults for the required top-level keys. type stays JSON null so the family
                // found among the blocks can fill it later.
                if (config.Property("type") == null)
                    config["type"] = Newtonsoft.Json.Linq.JValue.CreateNull();
                if (config.Property("version") == null)
                    config.Add("version", 1);
                if (config.Property("for") == null)
                    config.Add("for", "$V4");
                if (config.Property("uiweight") == null)
                    config.Add("uiweight", 10000);
                if (config.Property("input") == null)
                    config["input"] = new JArray();
                if (config.Property("output") == null)
                    config["output"] = new JArray();
                if (config.Property("use") == null)
                    config["use"] = new JArray();
                var blocks = getParamsHolder().getBlocks();
                var blockNames = new System.Collections.Generic.SortedList<string, string>();
                var blockPrefixes = new System.Collections.Generic.SortedList<string, string>();
                // The edited block itself ("|") is never saved as an option.
                blocks.Remove("|");
                var nextIndex = 0;
                var blockIndexes = new System.Collections.Generic.Dictionary<string, int>();
                // Blocks named by their template name plus a non-negative number keep that number,
                // and numbering continues after the highest. relay3 and relay5 of template relay
                // leave nextIndex at 6, while relay_x gets a new number.
                foreach (var block in blocks)
                {
                    var templateName = block.Value.getTemplate().name();
                    var index = -1;
                    if (block.Key.StartsWith(templateName) && int.TryParse(block.Key.Substring(templateName.Length), out index) && index >= 0)
                    {
                        blockIndexes[block.Key] = index;
                        if (index >= nextIndex)
                            nextIndex = index + 1;
                    }
                }
                // The remaining blocks are numbered in three passes: in-family blocks and what
                // they feed, then blocks with inputs, then the rest. A later pass runs only while
                // some block is still unnumbered.
                nextIndex = calcNewBlockNames(blockIndexes, blocks.Values, nextIndex, "in", null, null);
                if (blockIndexes.Count < blocks.Count)
                    nextIndex = calcNewBlockNames(blockIndexes, blocks.Values, nextIndex, null, true, null);
                if (blockIndexes.Count < blocks.Count)
                    nextIndex = calcNewBlockNames(blockIndexes, blocks.Values, nextIndex, null, null, null);
                // blocksByIndex lists block names by number; unused numbers stay null and are
                // skipped when options are written.
                var blocksByIndex = new string[nextIndex];
                foreach (var blockIndex in blockIndexes)
                    blocksByIndex[blockIndex.Value] = blockIndex.Key;
                // blockNames maps each block name to its template-local name and blockPrefixes
                // maps "name." to "local|". With relay_x numbered 7 they hold relay7 and
                // "relay7|", and formulas copied into the template are rewritten with both.
                foreach (var block in blocks)
                {
                    blockNames[block.Key] = block.Value.getTemplate().name() + blockIndexes[block.Key];
                    blockPrefixes[block.Key + "."] = block.Value.getTemplate().name() + blockIndexes[block.Key] + "|";
                }
                // Template changes are grouped as changesByBlock[block][field][attribute]. Keys
                // parse as "block:attr" (block level, field ""), "block.field" (attribute default)
                // or "block.field:attr". For example, "relay3.state:label" gives block relay3,
                // field state and attribute label. "$block" fields, _n and _cronref are ignored.
                foreach (var change in _device.getTemplatedParams().getTemplateChanges())
                {
                    var value = change.Value;
                    string blockName = null;
                    string fieldName = null;
                    string localName = null;
                    var attribute = "default";
                    var resourcePrefix = "";
                    var dotIndex = change.Key.IndexOf('.');
                    var colonIndex = change.Key.IndexOf(':');
                    if (dotIndex < 0 && colonIndex > 0)
                    {
                        blockName = change.Key.Substring(0, colonIndex);
                        fieldName = "";
                        localName = fieldName;
                        attribute = change.Key.Substring(colonIndex + 1);
                    }
                    if (dotIndex >= 0)
                    {
                        blockName = change.Key.Substring(0, dotIndex);
                        fieldName = change.Key.Substring(dotIndex + 1);
                        if (colonIndex > dotIndex)
                        {
                            attribute = change.Key.Substring(colonIndex + 1);
                            fieldName = fieldName.Substring(0, fieldName.Length - attribute.Length - 1);
                        }
                        localName = fieldName;
                        if (fieldName == "$block")
                            continue;
                    }
                    if (!(fieldName == "_n") && !(fieldName == "_cronref"))
                    {
                        if (blockName != null && fieldName != null)
                        {
                            // For a saved block, localName and resourcePrefix switch to the
                            // template-local name, such as relay7 and "relay7|", which resource
                            // keys use.
                            if (!(blockName == "|") && blocks.ContainsKey(blockName))
                            {
                                var changedBlock = blocks[blockName];
                                var templateName = changedBlock.getTemplate().name();
                                var changedIndex = blockIndexes[blockName];
                                localName = templateName + changedIndex.ToString() + (string.IsNullOrEmpty(localName) ? "" : "|" + localName);
                                changedIndex = blockIndexes[blockName];
                                resourcePrefix = changedBlock.getTemplate().name() + changedIndex.ToString() + "|";
                            }
                            // A block's optional flag moves under block "" and a field named like
                            // the option, as attribute default, so it is written as the option's
                            // own default; a null flag is dropped.
                            if (attribute == "optional" && string.IsNullOrEmpty(fieldName))
                            {
                                fieldName = localName;
                                blockName = "";
                                attribute = "default";
                                if (value == null)
                                    continue;
                            }
                            System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> blockChanges;
                            // Once a block's entry has been set to null below, blockChanges comes
                            // back null and later changes for that block are ignored.
                            if (!changesByBlock.TryGetValue(blockName, out blockChanges))
                                changesByBlock[blockName] = blockChanges = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>();
                            if (blockChanges != null)
                            {
                                System.Collections.Generic.Dictionary<string, object> fieldChanges;
                                if (!blockChanges.TryGetValue(fieldName, out fieldChanges))
                                    blockChanges[fieldName] = fieldChanges = new System.Collections.Generic.Dictionary<string, object>();
                                // Block-level settings: blockExists, visible and inGroup are kept
                                // as strings. advanced is kept as an integer string, with
                                // negatives turned into 100, and label becomes the option's
                                // "options.local" resource. Anything else is only logged.
                                if (fieldName == "")
                                {
                                    if (change.Value != null)
                                        if (attribute == "blockExists" || attribute == "visible" || attribute == "inGroup")
                                        {
                                            fieldChanges[attribute] = change.Value.ToString();
                                            continue;
                                        }
                                    if (change.Value != null && attribute == "advanced")
                                    {
                                        value = (int)ObjectConverter.convertToInt64(value);
                                        if ((int)value < 0)
                                            value = 100;
                                        fieldChanges[attribute] = value.ToString();
                                    }
                                    else if (attribute == "label")
                                    {
                                        resources["options." + resourcePrefix.Substring(0, resourcePrefix.Length - 1)] = change.Value == null ? null : change.Value.ToString();
                                    }
                                    else
                                    {
                                        Console.WriteLine("Strange not treated : block param " + attribute);
                                    }
                                }
                                else if (attribute == "label")
                                {
                                    // A field label is stored as a resource, such as
                                    // "relay7|options.state".
                                    resources[resourcePrefix + "options." + fieldName] = change.Value == null ? null : change.Value.ToString();
                                }
                                else
                                {
                                    // description or postText writes a "post." resource and sets
                                    // posttext true in the config; preText writes a "pre."
                                    // resource and sets pretext true.
                                    if (attribute == "description" || attribute == "postText")
                                    {
                                        resources[resourcePrefix + "post." + fieldName] = change.Value == null ? null : change.Value.ToString();
                                        attribute = "posttext";
                                        value = true;
                                    }
                                    else if (attribute == "preText")
                                    {
                                        resources[resourcePrefix + "pre." + fieldName] = change.Value == null ? null : change.Value.ToString();
                                        attribute = "pretext";
                                        value = true;
                                    }
                                    else
                                    {
                                        // info and tooltip only write "info." resources and add
                                        // nothing to the config.
                                        if (attribute == "info" || attribute == "tooltip")
                                        {
                                            resources[resourcePrefix + "info." + fieldName] = change.Value == null ? null : change.Value.ToString();
                                            continue;
                                        }
                                        // -1 and -2 are the markers set on load: -1 becomes
                                        // visible false, and -2 becomes calc with no value, filled
                                        // in later from default or the field's current value.
                                        // Other numbers stay as advanced; null is skipped.
                                        if (attribute == "advanced")
                                        {
                                            if (value == null)
                                                continue;
                                            value = (int)ObjectConverter.convertToInt64(value);
                                            if ((int)value == -1)
                                            {
                                                attribute = "visible";
                                                value = false;
                                            }
                                            else if ((int)value == -2)
                                            {
                                                attribute = "calc";
                                                value = null;
                                            }
                                        }
                                    }
                                    fieldChanges[attribute] = value;
                                    // Whenever both default and calc are recorded, calc takes the
                                    // default value, whichever came first. A default under block
                                    // "" (the optional flag) also gets ui "", which marks the
                                    // block optional again on the next load.
                                    if ((attribute == "default" && fieldChanges.ContainsKey("calc")) || (attribute == "calc" && fieldChanges.ContainsKey("default")))
                                        fieldChanges["calc"] = fieldChanges["default"];
                                    if (attribute == "default" && blockName == "")
                                        fieldChanges["ui"] = "";
                                }
                            }
                        }
                        else if (value == null)
                        {
                            changesByBlock[change.Key] = null;
                        }
                    }
                }
                // The template's name property is set to id.
                JsonUtilities.updateJPropertyString(config, "name", id);
                var templateFamily = family;
                var inputs = new System.Collections.Generic.List<int>();
                var outputs = new System.Collections.Generic.List<string>();
                var uses = new System.Collections.Generic.List<string>();
                var options = JsonUtilities.getOrCreateProperty(config, "options");
                // Options that were blocks in the loaded config are removed when no current block
                // has that local name.
                foreach (var optionName in blockOptions)
                {
                    var blockStillThere = false;
                    foreach (var blockIndex in blockIndexes)
                        if (blocks[blockIndex.Key].getTemplate().name() + blockIndexes[blockIndex.Key] == optionName)
                        {
                            blockStillThere = true;
                            break;
                        }
                    if (!blockStillThere)
                        options.Remove(optionName);
                }
                // utilMerges and inlinedOptions pair each util option with JSON it brought in, so
                // the tags that undo it can be written after the merges.
                var utilMerges = new System.Collections.Generic.List<Doublet<JObject, JObject>>();
                var inlinedOptions = new System.Collections.Generic.List<Doublet<JObject, JToken>>();
                // Options are written in numbering order.
                foreach (var savedName in blocksByIndex)
                {
                    if (savedName != null && blocks.ContainsKey(savedName) && blockIndexes.ContainsKey(savedName))
                    {
                        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> savedChanges;
                        var savedBlock = blocks[savedName];
                        var isUtil = savedBlock.getTemplate().getBlockFamily() == "util";
                        // wasInConfig tests for a top-level config property named like the option.
                        // When it is set, the block's use, input and output lists are not added
                        // again.
                        var wasInConfig = config.Property(savedBlock.getTemplate().name() + blockIndexes[savedName].ToString()) != null;
                        var optionName = savedBlock.getTemplate().name() + blockIndexes[savedName].ToString();
                        var option = JsonUtilities.getOrCreateProperty(options, optionName);
                        // An explicit family wins. Otherwise any in-family block makes the
                        // template "in", while an out-family block sets "out" only when nothing
                        // was found yet, so "in" overrides "out".
                        if (family == null && savedBlock.getTemplate().getBlockFamily() == "in")
                            templateFamily = "in";
                        if (templateFamily == null && savedBlock.getTemplate().getBlockFamily() == "out")
                            templateFamily = "out";
                        // A block whose template lists uses adds them to the template's use list
                        // when it has no inputs. A block with inputs instead gets blockExists and
                        // visible formulas built from that list, and an existing blockExists tag
                        // is kept.
                        if (savedBlock.getTemplate().getUse() != null && !wasInConfig)
                        {
                            if (savedBlock.getInputs() == null || savedBlock.getInputs().Count == 0)
                                uses.AddRange(savedBlock.getTemplate().getUse());
                            else
                            {
                                if (option.Property("tags") == null || !(option["tags"] is JObject))
                                    option["tags"] = new JObject();
                                if (((JObject)option["tags"]).Property("blockExists") == null)
                                    
                                    option["tags"]["blockExists"] = "=${//periphLen/" + string.Join(",", savedBlock.getTemplate().getUse()) + "}";
                                option["visible"] = ("=${//periphLen/" + string.Join(",", savedBlock.getTemplate().getUse()) + "}");
                            }
                        }
                        // Util blocks get blockExists false unless already set, and visible false.
                        if (isUtil)
                        {
                            if (option.Property("tags") == null || !(option["tags"] is JObject))
                                option["tags"] = new JObject();
                            if (((JObject)option["tags"]).Property("blockExists") == null)
                                option["tags"]["blockExists"] = false;
                            option["visible"] = false;
                        }
                        if (savedBlock.getTemplate().getInputs() != null && !wasInConfig)
                            inputs.AddRange(savedBlock.getTemplate().getInputs());
                        if (savedBlock.getTemplate().getOutputs() != null && !wasInConfig)
                            outputs.AddRange(savedBlock.getTemplate().getOutputs());
                        // Options without a label resource get the template's translated name for
                        // the current UI culture.
                        if (!resources.ContainsKey("options." + optionName))
                        {
                            resources["options." + optionName] = savedBlock.getTemplate().getTranslatedName(CultureInfo.CurrentUICulture);
                        }

                        var fieldOptions = JsonUtilities.getOrCreateProperty(option, "options");
                        // Every option records its source template as block and its uiweight from
                        // the block info.
                        JsonUtilities.updateJPropertyString(option, "block", savedBlock.getTemplate().name());
                        JsonUtilities.updateJPropertyDouble(option, "uiweight", PHU.asDouble(savedBlock.getBlockInfo().getParamValue("uiweight")));
                        // Block-level settings stored under block "" for this option name, such as
                        // the optional default, are copied onto the option as they are; null
                        // values are skipped.
                        if (changesByBlock.TryGetValue("", out savedChanges))
                        {
                            System.Collections.Generic.Dictionary<string, object> blockSettings;
                            if (savedChanges.TryGetValue(optionName, out blockSettings))
                            {
                                foreach (var setting in blockSettings)
                                    if (setting.Value != null)
                                    {
                                        option[setting.Key] = Newtonsoft.Json.Linq.JToken.FromObject(setting.Value);
                                    }
                            }
                        }
                        if (changesByBlock.TryGetValue(savedName, out savedChanges))
                        {
                            // A cleared block stops here, so neither its field changes, util
                            // inlining nor button handling run.
                            if (savedChanges == null)
                                continue;
                            foreach (var fieldChange in savedChanges)
                            {
                                // Changes apply only to fields the block has. For unknown fields,
                                // fieldOption stays null and their attributes are dropped, except
                                // block-level ones under key "".
                                var fieldNode = savedBlock.findNode(fieldChange.Key, null);
                                JObject fieldOption = null;
                                if (fieldNode != null)
                                    fieldOption = JsonUtilities.getOrCreateProperty(fieldOptions, fieldChange.Key);
                                foreach (var attributeChange in fieldChange.Value)
                                {
                                    if (fieldChange.Key == "")
                                    {
                                        var expression = attributeChange.Value.ToString();
                                        // Block-level expressions are rewritten to template-local
                                        // names, first prefixes ("relay_x." to "relay7|") and then
                                        // bare names.
                                        expression = StringUtilities.replaceInString(expression, blockPrefixes, 3);
                                        expression = StringUtilities.replaceInString(expression, blockNames, StringUtilities.RIF_ID_PART);
                                        // blockExists is stored twice: the plain expression as
                                        // util_blockExists, read first on load, and as the
                                        // tags.blockExists formula. Expressions without "$" are
                                        // wrapped in "${...}". An existing "=" formula is
                                        // combined, so "=${a}" with "${b}" gives "=${b} &&
                                        // (${a})". visible gets the same formula unless already
                                        // set.
                                        if (attributeChange.Key == "blockExists")
                                        {
                                            var tagsProperty = option.Property("tags");
                                            if (tagsProperty == null || !(tagsProperty.Value is JObject))
                                            {
                                                option["tags"] = new JObject();
                                                tagsProperty = option.Property("tags");
                                            }
                                            var tags = tagsProperty.Value as JObject;
                                            if (!string.IsNullOrEmpty(expression))
                                            {
                                                if (!expression.Contains("$"))
                                                    expression = "${" + expression + "}";
                                                tags["util_" + attributeChange.Key] = expression;
                                                if (tags.Property(attributeChange.Key) == null)
                                                    tags[attributeChange.Key] = "=" + expression;
                                                else if (tags[attributeChange.Key] != null && tags[attributeChange.Key].ToString().StartsWith("="))
                                                    tags[attributeChange.Key] =
                                                        "=" + expression + " && (" + tags[attributeChange.Key].ToString().Substring(1) + ")";
                                                if (option.Property("visible") == null)
                                                    option["visible"] = "=" + expression;
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(expression))
                                        {
                                            // inGroup settings take the rewritten expression;
                                            // other settings keep their stored value.
                                            if (attributeChange.Key.IndexOf("ingroup", StringComparison.OrdinalIgnoreCase) == 0)
                                                option[attributeChange.Key] = expression;
                                            else
                                                option[attributeChange.Key] = Newtonsoft.Json.Linq.JToken.FromObject(attributeChange.Value);
                                        }
                                    }
                                    else if (fieldOption != null)
                                    {
                                        if (attributeChange.Key == "default" && fieldNode is InputNode)
                                        {
                                            var link = attributeChange.Value as string;
                                            if (!string.IsNullOrEmpty(link))
                                            {
                                                // An input default like "blockName.output" is a link
                                                // to another block. It becomes a fixed hidden calc
                                                // referencing that block's template-local output.
                                                // blocks[linkedBlock] throws if the linked block is not
                                                // among the saved blocks.
                                                var dotIndex = link.IndexOf('.');
                                                if (dotIndex > 0)
                                                {
                                                    var linkedBlock = link.Substring(0, dotIndex);
                                                    var linkedTemplate = blocks[linkedBlock].getTemplate().name();
                                                    var linkedIndex = blockIndexes[linkedBlock];
                                                    link = linkedTemplate + linkedIndex.ToString() + "|" + link.Substring(dotIndex + 1);
                                                    fieldOption["calc"] = "='" + link + "'";
                                                    fieldOption["visible"] = false;
                                                    continue;
                                                }
                                            }
                                            // An input default that is not a block link removes
                                            // any calc and visible from the input's option.
                                            if (fieldOption.Property("calc") != null)
                                                fieldOption.Remove("calc");
                                            if (fieldOption.Property("visible") != null)
                                                fieldOption.Remove("visible");
                                        }
                                        else
                                        {
                                            var fieldValue = attributeChange.Value;
                                            // calc is written as a fixed formula. A missing value
                                            // takes the field's current math value; a string
                                            // becomes "='...'" with single quotes turned into
                                            // double quotes, a double "=" plus
                                            // StringUtilities.getFloatString, and a bool "=1" or
                                            // "=0". The field then gets visible false. Inputs
                                            // never take calc here.
                                            if (attributeChange.Key == "calc")
                                            {
                                                if (fieldNode is InputNode)
                                                    continue;
                                                if (fieldValue == null)
                                                    fieldValue = fieldNode.getValue(ParamReturnType.Math);
                                                if (fieldValue is string)
                                                    fieldValue = "='" + ((string)fieldValue).Replace('\'', '"') + "'";
                                                else if (fieldValue is double number)
                                                    fieldValue = "=" + StringUtilities.getFloatString(number);
                                                else if (fieldValue is bool)
                                                    fieldValue = "=" + ((bool)fieldValue ? 1 : 0);
                                                fieldOption["visible"] = false;
                                            }
                                            if (fieldValue != null)
                                            {
                                                fieldOption[attributeChange.Key] = Newtonsoft.Json.Linq.JToken.FromObject(fieldValue);
                                                // Writing advanced removes any calc and visible
                                                // already on the field option.
                                                if (attributeChange.Key == "advanced")
                                                {
                                                    if (fieldOption.Property("calc") != null)
                                                        fieldOption.Remove("calc");
                                                    if (fieldOption.Property("visible") != null)
                                                        fieldOption.Remove("visible");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A util block is inlined from its generated files, each rewritten to
                        // template-local names first. Options from /config.json join options,
                        // tagged util with the util option's name, and are remembered for tagging.
                        // /config.merge.json and each non-blank line of /config.merge.ljson become
                        // merges applied later, and /config-.ini's default section goes to
                        // resources.
                        if (isUtil)
                        {
                            var utilFiles = savedBlock.toFiles(null, null);
                            if (utilFiles.TryGetValue("/config.json", out var configFile) && configFile.getContent().Length != 0)
                            {
                                try
                                {
                                    foreach (var utilOption in JObject.Parse(StringUtilities.replaceInString(StringUtilities.replaceInString(
                                                 System.Text.Encoding.UTF8.GetString(configFile.getContent()), blockPrefixes, 3), blockNames,
                                        StringUtilities.RIF_ID_PART)).Properties())
                                    {
                                        if (utilOption.Value is JObject)
                                        {
                                            if (((JObject)utilOption.Value).Property("tags") == null)
                                                ((JObject)utilOption.Value)["tags"] = new JObject();
                                            ((JObject)utilOption.Value)["tags"]["util"] = optionName;
                                        }
                                        options[utilOption.Name] = utilOption.Value;
                                        inlinedOptions.Add(new Doublet<JObject, JToken>(option, options[utilOption.Name]));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (utilFiles.TryGetValue("/config.merge.json", out var mergeFile) && mergeFile.getContent().Length != 0)
                            {
                                try
                                {
                                    var merge = JObject.Parse(StringUtilities.replaceInString(
                                        StringUtilities.replaceInString(System.Text.Encoding.UTF8.GetString(mergeFile.getContent()), blockPrefixes, 3),
                                        blockNames,
                                        StringUtilities.RIF_ID_PART));
                                    if (merge.HasValues)
                                        utilMerges.Add(new Doublet<JObject, JObject>(option, merge));
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (utilFiles.TryGetValue("/config.merge.ljson", out var mergeLinesFile) && mergeLinesFile.getContent().Length != 0)
                            {
                                try
                                {
                                    var mergeLines = StringUtilities.replaceInString(
                                        StringUtilities.replaceInString(System.Text.Encoding.UTF8.GetString(mergeLinesFile.getContent()), blockPrefixes, 3),
                                        blockNames,
                                        StringUtilities.RIF_ID_PART).Split(new char[] { '\r', '\n' });
                                    foreach (var mergeLine in mergeLines)
                                        if (mergeLine.Trim().Length != 0)
                                        {
                                            var lineMerge = JObject.Parse(mergeLine);
                                            if (lineMerge.HasValues)
                                                utilMerges.Add(new Doublet<JObject, JObject>(option, lineMerge));
                                        }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (utilFiles.TryGetValue("/config-.ini", out var resourcesFile) && resourcesFile.getContent().Length != 0)
                            {
                                try
                                {
                                    var iniParser = com.zalrenex.parser.IniParser.ReadIniFileFromString(StringUtilities.replaceInString(
                                        StringUtilities.replaceInString(System.Text.Encoding.UTF8.GetString(resourcesFile.getContent()), blockPrefixes, 3), blockNames,
                                        StringUtilities.RIF_ID_PART));
                                    if (iniParser.getSection("") != null)
                                        foreach (var iniValue in iniParser.Sections[""].Keys.Values)
                                            resources[iniValue.Name] = iniValue.Value;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            // Other blocks hide their recOptionsButton unless the config already
                            // sets advanced or visible on it.
                            var buttonName = "recOptionsButton";
                            if (savedBlock.findNode(buttonName, null) != null)
                            {
                                var button = JsonUtilities.getOrCreateProperty(fieldOptions, buttonName);
                                if (button.Property("advanced") == null && button.Property("visible") == null)
                                    button["visible"] = false;
                            }
                        }
                    }
                }
                // Without a family from the caller or the blocks, new configs default to calc and
                // old ones to actions.m. A type still null becomes that family, except that a
                // family taken from an in-block gives "app".
                if (templateFamily == null)
                    templateFamily = (isNewConfig ? "calc" : "actions.m");
                if (config.Property("type").Value.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                    config["type"] = (templateFamily == "in" && family == null) ? "app" : templateFamily;
                if (config.Property("version") == null)
                    config.Add("version", 1);
                if (config.Property("for") == null)
                    config.Add("for", "$V4");
                if (config.Property("uiweight") == null)
                    config.Add("uiweight", 10000);
                // Inputs, outputs and uses gathered from the blocks are merged into the existing
                // arrays with MergeUniqueJArray.
                if (inputs.Count > 0)
                    config["input"] = JsonUtilities.MergeUniqueJArray(config.Property("input"), new JArray(inputs.ToArray()));
                if (outputs.Count > 0)
                    config["output"] = JsonUtilities.MergeUniqueJArray(config.Property("output"), new JArray(outputs.ToArray()));
                if (uses.Count > 0)
                    config["use"] = JsonUtilities.MergeUniqueJArray(config.Property("use"), new JArray(uses.ToArray()));
                var tagIndex = 0;
                foreach (var utilMerge in utilMerges)
                {
                    // Before merging a util's merge JSON, every path it touches is recorded on the
                    // util option. Paths that already exist are stored as util_replace_name/value
                    // pairs, with the old value prefixed by "^"; new paths are stored as
                    // util_create_name. This lets a later load undo the merge. tagIndex keeps all tag
                    // indexes unique across utils.
                    var jsonPaths = JsonUtilities.getJsonPaths(utilMerge.Value, null);
                    if (jsonPaths.Count > 0)
                    {
                        if (utilMerge.Key.Property("tags") == null)
                            utilMerge.Key["tags"] = new JObject();
                        foreach (var jsonPath in jsonPaths)
                            if (config.SelectToken(jsonPath) != null)
                            {
                                utilMerge.Key["tags"]["util_replace_name" + tagIndex.ToString()] = jsonPath;
                                // For a path holding 5, the tags get util_replace_nameN with the
                                // path and util_replace_valueN with "^5";
                                // updateEditedTemplateFromBlocTemplate strips the "^" on load.
                                utilMerge.Key["tags"]["util_replace_value" + (tagIndex++).ToString()] = "^" + config.SelectToken(jsonPath).ToString();
                            }
                            else
                            {
                                utilMerge.Key["tags"]["util_create_name" + (tagIndex++).ToString()] = jsonPath;
                            }
                    }
                    // JObject.Merge with default settings merges objects key by key and
                    // concatenates arrays.
                    config.Merge(utilMerge.Value);
                }
                // Inlined util options still present after the merges get a util_create_name tag
                // on their util option, numbered by the same running tagIndex, so the next load of
                // this folder removes them.
                foreach (var inlined in inlinedOptions)
                {
                    var inlinedPath = inlined.Value.Path;
                    if (config.SelectToken(inlinedPath) != null)
                    {
                        if (inlined.Key.Property("tags") == null)
                            inlined.Key["tags"] = new JObject();
                        inlined.Key["tags"]["util_create_name" + (tagIndex++).ToString()] = inlinedPath;
                    }
                }
                // Builds display texts. For each output of a non-util block, resolveUtils finds
                // the regular inputs it reaches through util blocks. Each consuming block index
                // gets a ¨show entry listing its producers, and each link adds a list item with
                // the output's label and the consumer's pre or post text.
                var generatedResources = new System.Collections.Generic.Dictionary<string, string>();
                var consumingBlocks = new System.Collections.Generic.List<string>();
                var showOptions = new System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.KeyValuePair<
                    string,
                    OrderedDictionary<int, string>>>();
                // Shared shape of every ¨text option: a string with pre and post texts and visible
                // false; each block gets its own deep copy.
                var textOption = new JObject();
                textOption.Add("type", "string");
                textOption.Add("post", "true");
                textOption.Add("pre", "true");
                textOption.Add("visible", "false");
                foreach (var block in blocks)
                    if (block.Value.getTemplate().getBlockFamily() != "util" || block.Value.getOutputs() == null)
                    {
                        var outputItems = new System.Collections.Generic.List<string>();
                        // blockIndexes is keyed by block name; this lookup assumes map keys equal
                        // blockName(), which holds for names that were numbered above.
                        var producerIndex = blockIndexes[block.Value.name()];
                        // producerName is the block's template-local name, such as relay7.
                        var producerName = block.Value.getTemplate().name() + producerIndex.ToString();
                        foreach (var outputNode in block.Value.getOutputs())
                        {
                            var reachedInputs = resolveUtils(outputNode, null, true);
                            if (reachedInputs.Count > 0)
                                for (var i = 0; i < reachedInputs.Count; i++)
                                {
                                    var inputNode = reachedInputs[i];
                                    var consumerIndex = blockIndexes[inputNode.getBlock().name()];
                                    KeyValuePair<string, OrderedDictionary<int, string>> showOption;
                                    // showOptions is sorted by consumer index, and each entry
                                    // keeps its producers in first-seen order without repeats.
                                    if (!showOptions.TryGetValue(consumerIndex, out showOption))
                                    {
                                        showOptions[consumerIndex] = showOption = new System.Collections.Generic.KeyValuePair<string, OrderedDictionary<int, string>>(inputNode.getBlock().name(), new OrderedDictionary<int, string>());
                                    }
                                    if (!showOption.Value.ContainsKey(producerIndex))
                                        showOption.Value[producerIndex] = producerName;
                                    var consumerName = inputNode.getBlock().getTemplate().name() + consumerIndex.ToString();
                                    // The item uses the consumer's preText when its ¨show value
                                    // equals this producer's index, and its postText otherwise.
                                    // The whole item is produced only when ¨show is at least 0 and
                                    // the consumer input holds exactly this producer output.
                                    var textChoice = "if(${¨show" + consumerIndex.ToString() + "}==" + producerIndex.ToString() + ",${¨text" + consumerIndex.ToString() + ":preText},${¨text" + consumerIndex.ToString() +
                                               ":postText})";
                                    var listItem = "'<li class=\"iji-outfield\"><span class=\"iji-outfield-name\">' +${" + producerName + "|" + outputNode.name() +
                                               ":label} + ' <span class=\"iji-outfield-subdesc\">' + " + textChoice + "+'</li>'";
                                    var shownItem = "if(${¨show" + consumerIndex.ToString() + "}>=0 && ${" + consumerName + "|" + inputNode.name() + "}=='" + producerName + "|" + outputNode.name() + "'," +
                                               listItem + ",'')";
                                    // Repeated items are dropped. A consumer is listed once per
                                    // distinct item, which only matters to the Contains test
                                    // below.
                                    if (!outputItems.Contains(shownItem))
                                    {
                                        outputItems.Add(shownItem);
                                        consumingBlocks.Add(inputNode.getBlock().name());
                                    }
                                }
                        }
                        // Each block gets a §name resource with its label and description, and a
                        // post.¨textN resource showing it when the block exists. Its pre.¨textN
                        // adds the list of fed outputs when there is one, and equals the post text
                        // otherwise.
                        generatedResources["§" + producerName] = "${" + producerName + "|$block:label} + ' ' + ${" + producerName + "|$block:description}";
                        generatedResources["post.¨text" + producerIndex.ToString()] = "if(${" + producerName + "|$block:exists}, [[§" + producerName + "]],'')";
                        if (outputItems.Count > 0)
                            generatedResources["pre.¨text" + producerIndex.ToString()] = "if(${" + producerName + "|$block:exists},[[§" + producerName + "]]+'<ul class=\"iji-outfield\">'+" +
                                                                          string.Join("+", outputItems) + "+'</ul>' ,'')";
                        else
                            generatedResources["pre.¨text" + producerIndex.ToString()] = generatedResources["post.¨text" + producerIndex.ToString()];
                        options["¨text" + producerIndex.ToString() + ""] = textOption.DeepClone();
                    }
                // The template's "text" description joins the pre texts of non-util blocks that
                // read no other block's output, in block order.
                var description = "";
                foreach (var block in blocks)
                    if (!consumingBlocks.Contains(block.Value.name()) && block.Value.getTemplate().getBlockFamily() != "util")
                    {
                        if (description.Length > 0)
                            description += "+";
                        description = description + "'<div class=\"iji-tmpl-desc\">'+ ${¨text" + blockIndexes[block.Value.name()].ToString() + ":preText} +'</div>' ";
                    }
                generatedResources["text"] = description;
                // Each consumer gets an int option ¨showN, whose calc yields -1 when the consumer
                // block does not exist and then pairs each producer's exists test with that
                // producer's index, ending in -1. Consumer 4 fed by relay1 and relay2 gives
                // "=if(!${name|$block:exists},-1,${relay1|$block:exists},1,${relay2|$block:exists},2,-1)",
                // where name is the consumer's block name.
                foreach (var showOption in showOptions)
                {
                    var showField = new JObject();
                    showField.Add("type", "int");
                    var calc = "=if(!${" + showOption.Value.Key + "|$block:exists},-1,";
                    foreach (var producer in showOption.Value.Value)
                    {
                        calc = calc + "${" + producer.Value + "|$block:exists}," + producer.Key.ToString() + ",";
                    }
                    calc = (showOption.Value.Value.Count != 0 ? (calc + "-1)") : (calc + "0)"));
                    showField.Add("calc", calc);
                    options["¨show" + showOption.Key.ToString() + ""] = showField;
                }
                // Old-style configs go under oldv4. When the target is the folder the edited
                // template came from, it is first zipped beside itself as id_yyyyMMddHHmmss.zip.
                // Otherwise a free name is found by adding _0, _1 and so on, so "mytpl" becomes
                // "mytpl_0" if that name is taken by a folder or file.
                var templatePath = (isNewConfig ? id : Path.Combine("oldv4", id));
                var baseDirectory = Path.Combine(LocalDirectory.getApplicationDataPath(), Path.Combine("userTemplates", templatePath));
                var directory = baseDirectory;
                var suffix = 0;
                if (blockNode != null && directory.Equals(blockNode.getTemplate().getDirectory()))
                {
                    var fastZip = new FastZip();
                    fastZip.CreateZip(Path.Combine(Path.GetDirectoryName(directory), id + string.Format("_{0:yyyyMMddHHmmss}.zip", DateTime.Now)), directory, true, null);
                }
                else
                {
                    while (Directory.Exists(directory) || File.Exists(directory))
                        directory = baseDirectory + "_" + (suffix++).ToString();
                }
                // Directory.CreateDirectory does nothing for a folder that already exists, so an
                // overwritten folder keeps its other files.
                Directory.CreateDirectory(directory);
                Directory.CreateDirectory(Path.Combine(directory, "files"));
                File.WriteAllText(Path.Combine(directory, "config.json"), config.ToString(Formatting.Indented));
                var stringBuilder = new System.Text.StringBuilder();
                // label and desc are stored under id and id.description, replacing loaded texts;
                // an empty desc leaves any loaded description.
                resources[id] = label;
                if (!string.IsNullOrEmpty(desc))
                    resources[id + ".description"] = desc;
                // Generated resources come first. If a loaded resource differs, a § text keeps the
                // loaded value, written later, and the generated one appears only as a "#" line.
                // Other keys write the generated value and keep the loaded one only as a "#" line.
                // Equal values are written once, with the loaded resources.
                foreach (var generated in generatedResources)
                    if (resources.ContainsKey(generated.Key))
                    {
                        if (!(generated.Value == resources[generated.Key]))
                            if (generated.Key.StartsWith("§"))
                            {
                                stringBuilder.AppendLine("#" + generated.Key + "=" + generated.Value);
                            }
                            else
                            {
                                stringBuilder.AppendLine(generated.Key + "=" + generated.Value);
                                stringBuilder.AppendLine("#" + generated.Key + "=" + resources[generated.Key]);
                                resources.Remove(generated.Key);
                            }
                    }
                    else
                    {
                        stringBuilder.AppendLine(generated.Key + "=" + generated.Value);
                    }
                // All remaining resources follow; a null value is written as nothing after "=".
                foreach (var resource in resources)
                    stringBuilder.AppendLine(resource.Key + "=" + resource.Value);
                File.WriteAllText(Path.Combine(directory, "config-.ini"), stringBuilder.ToString(), System.Text.Encoding.UTF8);
                // The saved folder is reloaded as a template so it can be used right away. Any
                // exception anywhere in this method goes to the caller: the template was not saved.
                JsonConfigReader.Instance.UpdateOneConfigTemplate(isNewConfig ? null : "oldv4", directory, null, com.zalrenex.parser.IncludeProvider.getIncludeProvider(directory));

            }
            catch (Exception)
            {
                throw;
            }
        }

        public void utilResolve(InputNode inn, int norig, int ndest, System.Collections.Generic.KeyValuePair<string, OrderedDictionary<int, string>> testFor)
        {
        }

        /// <summary>
        /// Collects the outputs that feed a non-util input directly. It starts from block and, for
        /// each output feeding a util block, continues with that util block's outputs. Each output
        /// is added once, and with addRegular false nothing is added. result is filled in place and
        /// returned, or created when null is passed.
        /// </summary>
        public System.Collections.Generic.List<OutputNode> resolveUtils(BlockNode block, System.Collections.Generic.List<OutputNode> result, BlockNode originalBlock, bool addRegular)
        {
            if (result == null)
                result = new System.Collections.Generic.List<OutputNode>();
            if (block != null && block.getOutputs() != null)
                foreach (var outputNode in block.getOutputs())
                {
                    var destinations = outputNode.getDestinations();
                    for (var i = 0; i < destinations.Length; i++)
                    {
                        var inputNode = destinations[i];
                        if (inputNode.getBlock().getTemplate().getBlockFamily() == "util")
                            resolveUtils(inputNode.getBlock(), result, originalBlock == null ? block : originalBlock, addRegular);
                        else if (addRegular && !result.Contains(outputNode))
                            result.Add(outputNode);
                    }
                }
            return result;
        }

        /// <summary>
        /// Returns the non-util inputs this output feeds, looking through util blocks: an input on
        /// a util block is replaced by whatever all of that util's outputs reach. An input reached
        /// along several paths is added each time. A null output, or one with null destinations,
        /// yields an empty list.
        /// </summary>
        public System.Collections.Generic.List<InputNode> resolveUtils(OutputNode on, System.Collections.Generic.List<InputNode> result, bool addRegular)
        {
            if (result == null)
                result = new System.Collections.Generic.List<InputNode>();
            if (on != null && on.getDestinations() != null)
            {
                var destinations = on.getDestinations();
                for (var i = 0; i < destinations.Length; i++)
                {
                    var inputNode = destinations[i];
                    if (inputNode.getBlock().getTemplate().getBlockFamily() == "util")
                    {
                        foreach (var localOutputNode in inputNode.getBlock().getOutputs())
                            resolveUtils(localOutputNode, result, addRegular);
                    }
                    else if (addRegular)
                        result.Add(inputNode);
                }
            }
            return result;
        }

        /// <summary>
        /// Closes the innermost session and returns it, or returns null when none is open. When
        /// templateCreated is given, one UI transaction removes every block named by a key of the
        /// name map, refreshes the usable templates, removes blocks whose name equals
        /// templateCreated and adds one block of the new template. After
        /// startEditTemplate(string[]) those keys are the selected original blocks.
        /// </summary>
        public NewDeviceParams stopEditTemplate(string templateCreated)
        {
            if (_editedTemplates == null)
                return null;
            var result = _editedTemplates.Pop();
            // Setting the stack to null when empty keeps getCurrent returning null and makes the
            // next startEditTemplate create a new stack.
            if (_editedTemplates.Count == 0)
            {
                _editedTemplates = null;
            }
            // With a null templateCreated the device params stay as they are, including blocks
            // added during the session.
            if (_blockOldNewNames != null && templateCreated != null)
            {
                _device.getParams().beginTRansaction(TransactionOrigin.UI);
                foreach (var oldName in _blockOldNewNames.Keys)
                    _device.getParams().removeBlock(oldName);

                // Usable templates are refreshed before the new block is added, so addBlock can
                // find the template just saved.
                _device.getTemplatedParams().updateUsableTemplates();

                // Matching names are collected first and removed afterwards, because removing
                // entries while enumerating the block collection would break the running
                // enumeration.
                List<string> removedBlocks = new List<string>();
                foreach (var localBlock in ((NewParamsHolder)_device.getParams()).getBlocks())
                    if (localBlock.Value.blockName() == templateCreated)
                        removedBlocks.Add(localBlock.Key);
                foreach (var name in removedBlocks)
                    _device.getParams().removeBlock(name);

                _device.getParams().addBlock(templateCreated);
                _device.getParams().commitTransaction();
            }
            return result;
        }
    }
}
