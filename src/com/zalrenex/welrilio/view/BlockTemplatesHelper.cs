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
    public class BlockTemplatesHelper
    {
        protected System.Collections.Generic.Stack<NewDeviceParams> _editedTemplates;
        protected CDeviceWeb _device;
        public System.Collections.Generic.Dictionary<string, object> _initialLoading;
        private     System.Collections.Generic.Dictionary<string, string> _blockOldNewNames = new System.Collections.Generic.Dictionary<string, string>();

        public BlockTemplatesHelper(CDeviceWeb device)
        {
            _device = device;
        }

        /// <summary>
        /// Returns the innermost edit context, or null when no edit is active.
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

        public NewParamsHolder getParamsHolderWithoutTemplate()
        {
            return (NewParamsHolder)_device.getNewParamsWithoutTemplate().getTemplatedParams().getParamsHolder();
        }

        public NewParamsHolder getParamsHolder()
        {
            return (NewParamsHolder)_device.getParams();
        }

        /// <summary>
        /// Pushes a new edit context and, when the name is an existing templated block, expands it
        /// into the placeholder "|" plus its contained blocks. The mapping from old names to new
        /// names is reset on every call.
        /// </summary>
        public NewDeviceParams startEditTemplate(string templateName)
        {
            if (_editedTemplates == null)
                _editedTemplates = new Stack<NewDeviceParams>();
            var newDeviceParams = new NewDeviceParams(_device.getDeviceModel(), templateName);

            _editedTemplates.Push(newDeviceParams);
            newDeviceParams.getTemplatedParams().getParamsHolder().beginTRansaction(TransactionOrigin.New);
            _blockOldNewNames.Clear();
            BlockNode blockNode;
            if (!string.IsNullOrEmpty(templateName) && getParamsHolderWithoutTemplate().getBlocks().TryGetValue(templateName, out blockNode))
            {
                _blockOldNewNames.Add(templateName, "|");
                getParamsHolder().addBlockAdvanced(blockNode.getTemplate(), "|", -1, true);
                foreach (var item2 in blockNode.getTemplate().getContainedBlocksOverrides())
                {
                    var index = -1;
                    // A trailing number in an override key is taken as the block index, e.g.
                    // "timer12" gives 12. Keys with no trailing digits, or made only of digits,
                    // keep -1.
                    for (var i = item2.Key.Length - 1; index < 0 && i >= 0; i--)
                        if (!char.IsDigit(item2.Key[i]) && i < item2.Key.Length - 1)
                            index = StringUtilities.parseInt(item2.Key, i + 1, 100, -1);
                    getParamsHolder().addBlockAdvanced(item2.Value.BaseBlock, item2.Key, index, false);
                    // Contained blocks are remembered under "key|templatedBlockName", the name the
                    // edit view uses for them, so later lookups resolve to the local key.
                    _blockOldNewNames.Add(item2.Key + "|" + blockNode.blockName(), item2.Key);
                }
            }
            newDeviceParams.getTemplatedParams().getParamsHolder().commitTransaction();
            return newDeviceParams;
        }

        /// <summary>
        /// Loads a stored template's overrides, resources and block flags into the edit session. It
        /// returns the transaction changes and a JSON object holding the per-block "$block" and
        /// field settings. Everything runs inside a single user transaction.
        /// </summary>
        public JObject[] updateEditedTemplateFromBlocTemplate(string name)
        {
            
            var changes = new JObject();
            var blocks = new JObject();
            changes.Add("blocks", blocks);
            string template = null;
            var templateInfo = new JObject();
            getParamsHolder().beginTRansaction(TransactionOrigin.UI);
            if (getParamsHolderWithoutTemplate().getBlocks().TryGetValue(name, out var blockNode))
            {
                template = blockNode.getTemplate().name();
                templateInfo["id"] = template;
                var resourceDict = new System.Collections.Generic.Dictionary<string, KeyValuePair<object, bool>>();
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<object, bool>>> sections;
                try
                {
                    // Resource lookup failures are swallowed, leaving the label, description and
                    // field texts unset.
                    var enumerator = blockNode.getTemplate().getResourceManager().GetResourceSet(CultureInfo.CurrentUICulture, false, false).GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Key is string && enumerator.Value is string)
                        {
                            var resourceKey = (string)enumerator.Key;
                            var blockPrefix = "";
                            // Resource keys may be prefixed "block|key"; the prefix becomes
                            // "block." so resources can later be matched per contained block.
                            var barIndex = resourceKey.IndexOf('|');
                            if (barIndex > 0)
                            {
                                blockPrefix = resourceKey.Substring(0, barIndex) + ".";
                                resourceKey = resourceKey.Substring(barIndex + 1);
                            }
                            var resourceText = (string)enumerator.Value;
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
                sections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<object, bool>>>();
                // util_replace tags store values a merge overwrote. A value like "^x" becomes an
                // override with constant x, while "^=expr" (second char '=') marks it as an
                // expression. An "options.block.options.field.attr" path needs at least four
                // parts; "calc" maps to "calcValue".
                foreach (var fieldNode in blockNode.getNodes().Values)
                    foreach (var keyValuePair in ((INodeWithParam0<IFieldParamNode>)fieldNode).getParamNodes())
                        if (keyValuePair.Key.StartsWith("tags.util_replace_name"))
                        {
                            var replaceSuffix = keyValuePair.Key.Substring("tags.util_replace_name".Length);
                            var replacedPath = PHU.asString(((INodeS)keyValuePair.Value).getValue());
                            var replacedValue = PHU.asString(fieldNode.getTagValue("util_replace_value" + replaceSuffix));
                            if (replacedPath != null && replacedValue != null && replacedPath.StartsWith("options."))
                            {
                                replacedPath = replacedPath.Substring("options.".Length);
                                var pathParts = replacedPath.Split(new char[]
                                {
                                    '.'
                                });
                                BlockNode replacedBlock = null;
                                if (getParamsHolder().getBlocks().TryGetValue(pathParts[0], out replacedBlock) && pathParts.Length > 3)
                                {
                                    if (!sections.ContainsKey(pathParts[0]))
                                        sections[pathParts[0]] = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<object, bool>>();
                                    if (pathParts[3] == "calc")
                                        pathParts[3] = "calcValue";
                                    if (replacedValue.Length > 2 && replacedValue[1] == '=')
                                        sections[pathParts[0]][pathParts[2] + ":" + pathParts[3]] = new KeyValuePair<object, bool>(replacedValue.Substring(2), true);
                                    else
                                        sections[pathParts[0]][pathParts[2] + ":" + pathParts[3]] = new KeyValuePair<object, bool>(replacedValue.Substring(1), false);
                                }
                            }
                        }
                foreach (var virtualField in blockNode.getNodes().Values)
                    if (virtualField.getVirtualBlock() != null)
                    {
                        // Throws if the virtual block was not recorded by startEditTemplate.
                        var newBlockName = _blockOldNewNames[virtualField.getVirtualBlock().blockName()];
                        if (virtualField.getVirtualBlock().getTemplate() is BlockOverrideInfo blockVirtualInfo)
                        {
                            var overrides = new System.Collections.Generic.Dictionary<string, KeyValuePair<object, bool>>(blockVirtualInfo.getOverridesInfos());
                            if (sections.ContainsKey(virtualField.name()))
                                foreach (var sectionOverride in sections[virtualField.name()])
                                    overrides[sectionOverride.Key] = sectionOverride.Value;
                            foreach (var resource in resourceDict)
                                if (resource.Key.StartsWith(newBlockName))
                                {
                                    var fieldKey = resource.Key;
                                    // For a prefixed key "block.field:attr" the block prefix is
                                    // dropped. Otherwise the local name is cut off the front,
                                    // which leaves the field key only when the resource was
                                    // already stored relative to the block.
                                    var dotIndex = resource.Key.IndexOf('.');
                                    if (dotIndex > 0)
                                        fieldKey = resource.Key.Substring(dotIndex + 1);
                                    else
                                        fieldKey = fieldKey.Substring(newBlockName.Length);
                                    overrides[fieldKey] = resource.Value;
                                }
                            var blockChanges = new JObject();

                            blocks[newBlockName] = blockChanges;
                            if ("".Equals(virtualField.getParamValue(FView.controlType)))
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                var paramValueBool = virtualField.getParamValueBool(FBase.defaultValue);
                                blockEntry["optional"] = Newtonsoft.Json.Linq.JToken.FromObject(paramValueBool);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":optional"] = paramValueBool;
                            }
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
                                // An "advanced" level of 100 or more is stored as -1, meaning
                                // hidden; the save step maps negative values back to 100.
                                if (advanced >= 100.0)
                                    advanced = -1.0;
                                blockEntry["advanced"] = Newtonsoft.Json.Linq.JToken.FromObject(advanced);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":advanced"] = advanced;
                            }
                            if (virtualField.getTag("util_blockExists") != null)
                            {
                                var blockEntry = JsonUtilities.getOrCreateProperty(blockChanges, "$block");
                                var blockExistsTag = virtualField.getTag("util_blockExists");
                                var blockExistsFormula = PHU.asString(blockExistsTag.getValue());
                                blockEntry["blockExists"] = Newtonsoft.Json.Linq.JToken.FromObject(blockExistsFormula);
                                ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + ":blockExists"] = blockExistsFormula;
                                try
                                {
                                    // When the visibility formula equals the blockExists formula,
                                    // visibility is cleared because it only repeated the existence
                                    // test.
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
                                    var mathExpression = ((FieldParamInfoBase)blockExistsTag.getField().getDefinition().getTags().find("blockExists")).getMathElement();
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
                            foreach (var change in overrides)
                            {
                                var key = change.Key;
                                var attribute = "value";
                                var isTag = false;
                                var colonIndex = key.IndexOf(':');
                                // A key without ':' is a plain field value; with ':' the part
                                // after it is the attribute, and an empty field part means the
                                // block itself.
                                if (colonIndex >= 0)
                                {
                                    attribute = key.Substring(colonIndex + 1);
                                    key = key.Substring(0, colonIndex);
                                    if (key.Length == 0)
                                        key = "$block";
                                    var fieldInfo = blockVirtualInfo.getField(key);
                                    JObject target = null;
                                    if (fieldInfo != null && (fieldInfo.getType() == ConfigType.inputType || fieldInfo.getType() == ConfigType.outputType))
                                    {
                                        target = JsonUtilities.getOrCreateProperty(blockChanges, (fieldInfo.getType() == ConfigType.inputType) ? "$inputs" : "$outputs");
                                        target = JsonUtilities.getOrCreateProperty(target, key);
                                    }
                                    else
                                        target = JsonUtilities.getOrCreateProperty(blockChanges, key);
                                    var newValue = change.Value.Key;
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
                                        // These attributes are generated by the engine and are
                                        // never copied into the template.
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
                                            // Visibility is only translated into "advanced" (-1
                                            // hidden, 0 shown) when no explicit advanced level
                                            // exists.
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
                                            // A calc override marks the field as computed (-2).
                                            // Only a constant expression is kept, and it becomes
                                            // the field's value, converted to bool or double when
                                            // the field is numeric.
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
                                    if (isTag)
                                    {
                                        JsonUtilities.getOrCreateProperty(target, "tags")[attribute] = Newtonsoft.Json.Linq.JToken.FromObject(newValue);
                                        ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + "." + key + ":tags." + attribute] = newValue;
                                    }
                                    else
                                    {
                                        if (fieldInfo != null && fieldInfo.getType() == ConfigType.inputType && attribute == "value")
                                        {
                                            var link = newValue.ToString();
                                            var barIndex = link.IndexOf('|');
                                            // Input links are stored as "block|output" and
                                            // rewritten to "block.output" for calc.
                                            if (barIndex >= 0)
                                            {
                                                var linkedBlock = link.Substring(0, barIndex);
                                                var linkedOutput = link.Substring(barIndex + 1);
                                                newValue = linkedBlock + "." + linkedOutput;
                                            }
                                            target["calc"] = Newtonsoft.Json.Linq.JToken.FromObject(newValue);
                                        }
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
                                    var plainValue = change.Value.Key;
                                    getParamsHolder().setValue(newBlockName + "." + key, plainValue, false, true);
                                    ((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges()[newBlockName + "." + key] = plainValue;
                                }
                            }
                        }
                    }
            }
            // The transaction is committed before templateInfo is sent, and the change snapshot is
            // taken last so that it includes every change recorded above.
            var transaction = getParamsHolder().commitTransaction();
            this._device.getWebService().sendTemplateInfo(templateInfo, null);
            _initialLoading = new System.Collections.Generic.Dictionary<string, object>(((NewTemplatedParams)getCurrent().getTemplatedParams()).getTemplateChanges());
            return new[]
            {
                _device.getTransactionChanged(transaction, true),
                changes
            };
        }

        /// <summary>
        /// Copies the named blocks into a fresh empty edit template and rewires inputs that pointed
        /// at other copied blocks to the copies. An unknown name throws KeyNotFoundException, and
        /// duplicate names throw ArgumentException.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, BlockNode> startEditTemplate(string[] blockNames)
        {
            _blockOldNewNames = new System.Collections.Generic.Dictionary<string, string>();
            var dictionary = new System.Collections.Generic.Dictionary<string, BlockNode>();
            foreach (var name in blockNames)
                dictionary.Add(name, getParamsHolder().getBlocks()[name]);
            // The empty name pushes an edit context without expanding any template. The mapping is
            // reset again inside that call, which is harmless because it is filled only after.
            startEditTemplate("");
            foreach (var blockNode2 in dictionary.Values)
            {
                var text = getParamsHolder().addBlock(blockNode2.getTemplate().name());
                _blockOldNewNames[blockNode2.blockName()] = text;
            }
            foreach (var blockNode3 in dictionary.Values)
            {
                var value = _blockOldNewNames[blockNode3.blockName()];
                foreach (var inputNode in blockNode3.getInputs())
                {
                    var text2 = inputNode.getValue(ParamReturnType.Math) as string;
                    if (!string.IsNullOrEmpty(text2))
                    {
                        // Input values look like "block.output". Only links to blocks in the
                        // copied set are redirected; links to other blocks stay as they were.
                        var num = text2.IndexOf('.');
                        if (num > 0)
                        {
                            var key = text2.Substring(0, num);
                            string value2 = null;
                            if (_blockOldNewNames.TryGetValue(key, out value2))
                                _device.getTemplatedParams().setValue(value + "." + inputNode.name(), value2 + text2.Substring(num), true);
                        }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Copies every non-default field value, except inputs and outputs, from the source blocks
        /// onto their copies. It needs the name mapping from the startEditTemplate(string[]) call.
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
                        var modifiedValue = fieldNode.getModifiedValue();
                        if (modifiedValue != null)
                            _device.getTemplatedParams().setValue(string.Concat(key, ".", fieldNode.name()), modifiedValue, true);
                    }
            }
            var transaction = getParamsHolder().commitTransaction();
            return _device.getTransactionChanged(transaction, true);
        }

        /// <summary>
        /// Assigns consecutive indexes starting at startAt to matching blocks not yet numbered,
        /// then recursively to unnumbered blocks fed by their outputs. Filters apply only at the
        /// top level. Returns the next free index.
        /// </summary>
        protected int calcNewBlockNames(System.Collections.Generic.Dictionary<string, int> newBlockNames, System.Collections.Generic.IEnumerable<BlockNode> blocks, int startAt, string filterTemplateType, bool? filterInputs, bool? filterOutputs)
        {
            foreach (var blockNode in blocks)
            {
                if (filterTemplateType != null && blockNode.getTemplate().getBlockFamily() != filterTemplateType)
                    continue;
                if ((filterInputs.HasValue && blockNode.getInputs().Count > 0 != filterInputs.Value) ||
                    (filterOutputs.HasValue && blockNode.getOutputs().Count > 0 != filterOutputs.Value))
                    continue;
                var key = blockNode.blockName();
                if (newBlockNames.ContainsKey(key))
                    continue;
                newBlockNames[key] = startAt++;
                var list = new System.Collections.Generic.List<OutputNode>(blockNode.getOutputs());
                System.Collections.Generic.List<BlockNode> list2 = new System.Collections.Generic.List<BlockNode>();
                for (var i = 0; i < list.Count; i++)
                {
                    foreach (var fieldNode in getParamsHolder().getInOuts().getInputs(list[i].fullName()))
                    {
                        var blockName = ((IBaseNodeBlock)fieldNode).getBlock().blockName();
                        if (!newBlockNames.ContainsKey(blockName) && !list2.Contains(((IBaseNodeBlock)fieldNode).getBlock()))
                            list2.Add(((IBaseNodeBlock)fieldNode).getBlock());
                    }
                }
                if (list2.Count > 0)
                    startAt = calcNewBlockNames(newBlockNames, list2, startAt, null, null, null);
            }
            return startAt;
        }

        /// <summary>
        /// Builds config.json and config-.ini for the edited template, under userTemplates (or
        /// userTemplates/oldv4 when not a new config), starting from the edited template's existing
        /// files when there are any.
        /// </summary>
        public void writeEditedBlockTemplate(string id, string label, string desc, string family, bool isNewConfig)
        {
            try
            {
                var dictionary = new System.Collections.Generic.Dictionary<string, string>();
                var dictionary2 = new System.Collections.Generic.Dictionary<
                    string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>>();
                var list = new System.Collections.Generic.List<string>();
                var jobject = new JObject();
                BlockNode blockNode = null;
                var templateEdit = _device.getNParams().getTemplateEdit();

                getParamsHolderWithoutTemplate().getBlocks().TryGetValue(templateEdit, out blockNode);
                if (blockNode != null)
                {
                    var enumerator = blockNode.getTemplate().getResourceManager().GetResourceSet(CultureInfo.CurrentUICulture, false, false).GetEnumerator();
                    while (enumerator.MoveNext())
                        if (enumerator.Key is string && enumerator.Value is string)
                            dictionary[(string)enumerator.Key] = (string)enumerator.Value;
                    if (File.Exists(Path.Combine(blockNode.getTemplate().getDirectory(), "config.json")))
                        try
                        {
                            var list2 = new System.Collections.Generic.List<string>();
                            using (var streamReader = File.OpenText(Path.Combine(blockNode.getTemplate().getDirectory(), "config.json")))
                            using (var jsonTextReader = new JsonTextReader(streamReader))
                                jobject = (JObject)Newtonsoft.Json.Linq.JToken.ReadFrom(jsonTextReader);
                            // Option entries that come from a block are collected so that removed
                            // blocks can be pruned later. Paths recorded by util tags are removed,
                            // and so are the resources created for them, so that util content is
                            // not duplicated when it is inlined again.
                            if (jobject.Property("options") != null)
                                foreach (var text in jobject.Property("options").Values())
                                    if (text is JProperty && ((JProperty)text).Value is JObject && ((JObject)((JProperty)text).Value).Property("block") != null)
                                    {
                                        list.Add(((JProperty)text).Name);
                                        var jproperty = ((JObject)((JProperty)text).Value).Property("tags");
                                        if (jproperty != null && jproperty.Value is JObject)
                                        {
                                            foreach (var jproperty2 in ((JObject)jproperty.Value).Properties())
                                                if (jproperty2.Name.StartsWith("util_replace_name") || jproperty2.Name.StartsWith("util_replace_value"))
                                                {
                                                    list2.Add(jproperty2.Value.ToString());
                                                }
                                                else if (jproperty2.Name.StartsWith("util_create_name"))
                                                {
                                                    var text2 = jproperty2.Value.ToString();
                                                    var text3 = text2.StartsWith("options.") ? text2.Substring("options.".Length) : text2;
                                                    list2.Add(text2);
                                                    var list3 = new System.Collections.Generic.List<string>();
                                                    foreach (var keyValuePair in dictionary)
                                                        if (keyValuePair.Key == text2)
                                                            list3.Add(keyValuePair.Key);
                                                        else if (keyValuePair.Key.StartsWith(text2 + "."))
                                                            list3.Add(keyValuePair.Key);
                                                        else if (keyValuePair.Key == "pre." + text3)
                                                            list3.Add(keyValuePair.Key);
                                                        else if (keyValuePair.Key == "post." + text3)
                                                            list3.Add(keyValuePair.Key);
                                                    foreach (var key in list3)
                                                        dictionary.Remove(key);
                                                }
                                            ((Newtonsoft.Json.Linq.JToken)jproperty).Remove();
                                        }
                                    }
                            foreach (var path in list2)
                            {
                                var jtoken = ((Newtonsoft.Json.Linq.JToken)jobject).SelectToken(path);
                                if (jtoken != null && jtoken.Parent is JProperty)
                                    jtoken = jtoken.Parent;
                                if (jtoken != null)
                                    jtoken.Remove();
                            }
                        }
                        catch (Exception)
                        {
                            // A config.json that cannot be read is replaced by an empty object,
                            // and the template is rebuilt from the defaults below.
                            jobject = new JObject();
                        }
                }
                // Defaults for the main keys are set here, before block processing, because later
                // code reads "type" and the array keys unconditionally.
                if (jobject.Property("type") == null)
                    jobject["type"] = Newtonsoft.Json.Linq.JValue.CreateNull();
                if (jobject.Property("version") == null)
                    jobject.Add("version", 1);
                if (jobject.Property("for") == null)
                    jobject.Add("for", "$V4");
                if (jobject.Property("uiweight") == null)
                    jobject.Add("uiweight", 10000);
                if (jobject.Property("input") == null)
                    jobject["input"] = new JArray();
                if (jobject.Property("output") == null)
                    jobject["output"] = new JArray();
                if (jobject.Property("use") == null)
                    jobject["use"] = new JArray();
                var blocks = getParamsHolder().getBlocks();
                var sortedList = new System.Collections.Generic.SortedList<string, string>();
                var sortedList2 = new System.Collections.Generic.SortedList<string, string>();
                // The "|" entry is the placeholder block for the template being edited; it is
                // removed here so it is neither numbered nor written as an option.
                blocks.Remove("|");
                var num = 0;
                var dictionary3 = new System.Collections.Generic.Dictionary<string, int>();
                foreach (var keyValuePair2 in blocks)
                {
                    var str = keyValuePair2.Value.getTemplate().name();
                    var num2 = -1;
                    // Blocks whose name is already template name plus a non-negative integer keep
                    // that number, e.g. "timer3" on template "timer" keeps 3, and the next free
                    // index becomes one past the highest kept number.
                    if (keyValuePair2.Key.StartsWith(str) && int.TryParse(keyValuePair2.Key.Substring(str.Length), out num2) && num2 >= 0)
                    {
                        dictionary3[keyValuePair2.Key] = num2;
                        if (num2 >= num)
                            num = num2 + 1;
                    }
                }
                // Block numbering runs in three passes: first blocks of family "in", then blocks
                // that have inputs, then all the rest. Each pass recursively numbers the blocks
                // fed by the block's outputs right after it, so downstream blocks get consecutive
                // indexes.
                num = calcNewBlockNames(dictionary3, blocks.Values, num, "in", null, null);
                if (dictionary3.Count < blocks.Count)
                    num = calcNewBlockNames(dictionary3, blocks.Values, num, null, new bool?(true), null);
                if (dictionary3.Count < blocks.Count)
                    num = calcNewBlockNames(dictionary3, blocks.Values, num, null, null, null);
                // The array is sized by the next free index, so kept numbers may leave null gaps;
                // the loop that reads it skips nulls.
                var array = new string[num];
                foreach (var keyValuePair3 in dictionary3)
                    array[keyValuePair3.Value] = keyValuePair3.Key;
                foreach (var keyValuePair4 in blocks)
                {
                    // These two maps rewrite device block names into template-local names inside
                    // expressions: "blockName" becomes "templateName"+index, and "blockName."
                    // becomes "templateName"+index+"|".
                    sortedList[keyValuePair4.Key] = keyValuePair4.Value.getTemplate().name() + dictionary3[keyValuePair4.Key];
                    sortedList2[keyValuePair4.Key + "."] = keyValuePair4.Value.getTemplate().name() + dictionary3[keyValuePair4.Key] + "|";
                }
                foreach (var keyValuePair5 in _device.getTemplatedParams().getTemplateChanges())
                {
                    var value = keyValuePair5.Value;
                    string text4 = null;
                    string text5 = null;
                    string text6 = null;
                    var key2 = "default";
                    var text7 = "";
                    // Change keys take three shapes: "block:param" for block-level settings,
                    // "block.field" for a field value, and "block.field:param" for a field
                    // attribute. For example "timer.delay:label" yields block "timer", field
                    // "delay", key "label".
                    var num3 = keyValuePair5.Key.IndexOf('.');
                    var num4 = keyValuePair5.Key.IndexOf(':');
                    if (num3 < 0 && num4 > 0)
                    {
                        text4 = keyValuePair5.Key.Substring(0, num4);
                        text5 = "";
                        text6 = text5;
                        key2 = keyValuePair5.Key.Substring(num4 + 1);
                    }
                    if (num3 >= 0)
                    {
                        text4 = keyValuePair5.Key.Substring(0, num3);
                        text5 = keyValuePair5.Key.Substring(num3 + 1);
                        if (num4 > num3)
                        {
                            key2 = keyValuePair5.Key.Substring(num4 + 1);
                            // Trims the ":param" suffix from the field part, e.g. "delay:label"
                            // becomes "delay" when the key is "label".
                            text5 = text5.Substring(0, text5.Length - key2.Length - 1);
                        }
                        text6 = text5;
                        // Entries for the "$block" pseudo-field are dropped here; block-level
                        // settings arrive through the "block:param" shape instead.
                        if (text5 == "$block")
                            continue;
                    }
                    // The fields "_n" and "_cronref" are never copied into the template.
                    if (!(text5 == "_n") && !(text5 == "_cronref"))
                    {
                        if (text4 != null && text5 != null)
                        {
                            if (!(text4 == "|") && blocks.ContainsKey(text4))
                            {
                                var blockNode2 = blocks[text4];
                                var str2 = blockNode2.getTemplate().name();
                                var num5 = dictionary3[text4];
                                // The rewritten name uses the template-local form, e.g. block
                                // "timer" numbered 2 on template "timer" becomes "timer2|delay",
                                // and the prefix for resource keys becomes "timer2|".
                                text6 = str2 + num5.ToString() + (string.IsNullOrEmpty(text6) ? "" : "|" + text6);
                                var str3 = blockNode2.getTemplate().name();
                                num5 = dictionary3[text4];
                                text7 = str3 + num5.ToString() + "|";
                            }
                            // An "optional" flag on a block becomes the "default" of an option
                            // named after the block, placed under the empty block key, so it is
                            // written as a top-level option of the new template. A null flag is
                            // dropped entirely.
                            if (key2 == "optional" && string.IsNullOrEmpty(text5))
                            {
                                text5 = text6;
                                text4 = "";
                                key2 = "default";
                                if (value == null)
                                    continue;
                            }
                            System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> dictionary4;
                            if (!dictionary2.TryGetValue(text4, out dictionary4))
                                dictionary2[text4] = dictionary4 = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>();
                            if (dictionary4 != null)
                            {
                                System.Collections.Generic.Dictionary<string, object> dictionary5;
                                if (!dictionary4.TryGetValue(text5, out dictionary5))
                                    dictionary4[text5] = dictionary5 = new System.Collections.Generic.Dictionary<string, object>();
                                if (text5 == "")
                                {
                                    if (keyValuePair5.Value != null)
                                        if (key2 == "blockExists" || key2 == "visible" || key2 == "inGroup")
                                        {
                                            dictionary5[key2] = keyValuePair5.Value.ToString();
                                            continue;
                                        }
                                    if (keyValuePair5.Value != null && key2 == "advanced")
                                    {
                                        // Block-level "advanced" is stored as an integer string,
                                        // and any negative value is written as 100. This is the
                                        // reverse of the mapping on load, where 100 or more
                                        // becomes -1.
                                        value = (int)ObjectConverter.convertToInt64(value);
                                        if ((int)value < 0)
                                            value = 100;
                                        dictionary5[key2] = value.ToString();
                                    }
                                    else if (key2 == "label")
                                    {
                                        dictionary["options." + text7.Substring(0, text7.Length - 1)] = keyValuePair5.Value == null ? null : keyValuePair5.Value.ToString();
                                    }
                                    else
                                    {
                                        Console.WriteLine("Strange not treated : block param " + key2);
                                    }
                                }
                                else if (key2 == "label")
                                {
                                    dictionary[text7 + "options." + text5] = keyValuePair5.Value == null ? null : keyValuePair5.Value.ToString();
                                }
                                else
                                {
                                    // Descriptions and post texts go to the "post." text resource,
                                    // and the option itself only gets a "posttext" flag set to
                                    // true; pre texts are handled the same way.
                                    if (key2 == "description" || key2 == "postText")
                                    {
                                        dictionary[text7 + "post." + text5] = keyValuePair5.Value == null ? null : keyValuePair5.Value.ToString();
                                        key2 = "posttext";
                                        value = true;
                                    }
                                    else if (key2 == "preText")
                                    {
                                        dictionary[text7 + "pre." + text5] = keyValuePair5.Value == null ? null : keyValuePair5.Value.ToString();
                                        key2 = "pretext";
                                        value = true;
                                    }
                                    else
                                    {
                                        if (key2 == "info" || key2 == "tooltip")
                                        {
                                            dictionary[text7 + "info." + text5] = keyValuePair5.Value == null ? null : keyValuePair5.Value.ToString();
                                            continue;
                                        }
                                        // Field "advanced" codes are turned back into attributes:
                                        // -1 means hidden ("visible" false), and -2 means computed
                                        // ("calc", with its value filled in from "default" below).
                                        if (key2 == "advanced")
                                        {
                                            if (value == null)
                                                continue;
                                            value = (int)ObjectConverter.convertToInt64(value);
                                            if ((int)value == -1)
                                            {
                                                key2 = "visible";
                                                value = false;
                                            }
                                            else if ((int)value == -2)
                                            {
                                                key2 = "calc";
                                                value = null;
                                            }
                                        }
                                    }
                                    dictionary5[key2] = value;
                                    // When both "default" and "calc" are present, the default
                                    // value is copied into calc, so a computed field keeps its
                                    // constant as its expression.
                                    if ((key2 == "default" && dictionary5.ContainsKey("calc")) || (key2 == "calc" && dictionary5.ContainsKey("default")))
                                        dictionary5["calc"] = dictionary5["default"];
                                    // An option with a default under the empty block key gets an
                                    // empty "ui" entry.
                                    if (key2 == "default" && text4 == "")
                                        dictionary5["ui"] = "";
                                }
                            }
                        }
                        else if (value == null)
                        {
                            // A null value with an unparseable key is kept as a null marker; the
                            // writer loop later skips blocks whose entry is null.
                            dictionary2[keyValuePair5.Key] = null;
                        }
                    }
                }
                JsonUtilities.updateJPropertyString(jobject, "name", id);
                var text9 = family;
                var list4 = new System.Collections.Generic.List<int>();
                var list5 = new System.Collections.Generic.List<string>();
                var list6 = new System.Collections.Generic.List<string>();
                var jobject2 = JsonUtilities.getOrCreateProperty(jobject, "options");
                // Options from the previous config that pointed at a block are removed unless a
                // block with the same template-local name still exists, so deleted blocks do not
                // linger in the saved template.
                foreach (var path2 in list)
                {
                    var flag = false;
                    foreach (var keyValuePair6 in dictionary3)
                        if (blocks[keyValuePair6.Key].getTemplate().name() + dictionary3[keyValuePair6.Key] == path2)
                        {
                            flag = true;
                            break;
                        }
                    if (!flag)
                        jobject2.Remove(path2);
                }
                var list7 = new System.Collections.Generic.List<Doublet<JObject, JObject>>();
                var list8 = new System.Collections.Generic.List<Doublet<JObject, JToken>>();
                foreach (var key3 in array)
                {
                    if (key3 != null && blocks.ContainsKey(key3) && dictionary3.ContainsKey(key3))
                    {
                        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> dictionary6;
                        var blockNode3 = blocks[key3];
                        var flag2 = blockNode3.getTemplate().getBlockFamily() == "util";
                        // True when the loaded config already held this block's option; its "use",
                        // input and output lists are then not added again.
                        var flag3 = jobject.Property(blockNode3.getTemplate().name() + dictionary3[key3].ToString()) != null;
                        var key4 = blockNode3.getTemplate().name() + dictionary3[key3].ToString();
                        var jobject3 = JsonUtilities.getOrCreateProperty(jobject2, key4);
                        if (family == null && blockNode3.getTemplate().getBlockFamily() == "in")
                            text9 = "in";
                        if (text9 == null && blockNode3.getTemplate().getBlockFamily() == "out")
                            text9 = "out";
                        if (blockNode3.getTemplate().getUse() != null && !flag3)
                        {
                            if (blockNode3.getInputs() == null || blockNode3.getInputs().Count == 0)
                                list6.AddRange(blockNode3.getTemplate().getUse());
                            else
                            {
                                if (jobject3.Property("tags") == null || !(jobject3["tags"] is JObject))
                                    jobject3["tags"] = new JObject();
                                // Blocks that use peripherals and have inputs are only shown when
                                // those peripherals exist; an existing blockExists tag is kept and
                                // only visibility is overwritten.
                                if (((JObject)jobject3["tags"]).Property("blockExists") == null)
                                    
                                    jobject3["tags"]["blockExists"] = "=${//periphLen/" + string.Join(",", blockNode3.getTemplate().getUse()) + "}";
                                jobject3["visible"] = ("=${//periphLen/" + string.Join(",", blockNode3.getTemplate().getUse()) + "}");
                            }
                        }
                        // Util blocks are always hidden, and they default to blockExists false
                        // unless a tag is already set.
                        if (flag2)
                        {
                            if (jobject3.Property("tags") == null || !(jobject3["tags"] is JObject))
                                jobject3["tags"] = new JObject();
                            if (((JObject)jobject3["tags"]).Property("blockExists") == null)
                                jobject3["tags"]["blockExists"] = false;
                            jobject3["visible"] = false;
                        }
                        if (blockNode3.getTemplate().getInputs() != null && !flag3)
                            list4.AddRange(blockNode3.getTemplate().getInputs());
                        if (blockNode3.getTemplate().getOutputs() != null && !flag3)
                            list5.AddRange(blockNode3.getTemplate().getOutputs());
                        if (!dictionary.ContainsKey("options." + key4))
                        {
                            dictionary["options." + key4] = blockNode3.getTemplate().getTranslatedName(CultureInfo.CurrentUICulture);
                        }

                        var jobject4 = JsonUtilities.getOrCreateProperty(jobject3, "options");
                        JsonUtilities.updateJPropertyString(jobject3, "block", blockNode3.getTemplate().name());
                        JsonUtilities.updateJPropertyDouble(jobject3, "uiweight", PHU.asDouble(blockNode3.getBlockInfo().getParamValue("uiweight")));
                        if (dictionary2.TryGetValue("", out dictionary6))
                        {
                            System.Collections.Generic.Dictionary<string, object> dictionary7;
                            if (dictionary6.TryGetValue(key4, out dictionary7))
                            {
                                foreach (var keyValuePair7 in dictionary7)
                                    if (keyValuePair7.Value != null)
                                    {
                                        jobject3[keyValuePair7.Key] = Newtonsoft.Json.Linq.JToken.FromObject(keyValuePair7.Value);
                                    }
                            }
                        }
                        if (dictionary2.TryGetValue(key3, out dictionary6))
                        {
                            if (dictionary6 == null)
                                continue;
                            foreach (var keyValuePair8 in dictionary6)
                            {
                                var fieldNode = blockNode3.findNode(keyValuePair8.Key, null);
                                JObject jobject5 = null;
                                if (fieldNode != null)
                                    jobject5 = JsonUtilities.getOrCreateProperty(jobject4, keyValuePair8.Key);
                                foreach (var keyValuePair9 in keyValuePair8.Value)
                                {
                                    if (keyValuePair8.Key == "")
                                    {
                                        var text10 = keyValuePair9.Value.ToString();
                                        // Block-level expressions are rewritten to template-local
                                        // names. The "name." form is replaced before the bare
                                        // name, so a reference like "timer.delay" becomes
                                        // "timer2|delay" rather than "timer2.delay".
                                        text10 = StringUtilities.replaceInString(text10, sortedList2, 3);
                                        text10 = StringUtilities.replaceInString(text10, sortedList, StringUtilities.RIF_ID_PART);
                                        if (keyValuePair9.Key == "blockExists")
                                        {
                                            var jtoken = jobject3.Property("tags");
                                            if (jtoken == null || !(jtoken.Value is JObject))
                                            {
                                                jobject3["tags"] = new JObject();
                                                jtoken = jobject3.Property("tags");
                                            }
                                            var jobject6 = jtoken.Value as JObject;
                                            if (!string.IsNullOrEmpty(text10))
                                            {
                                                // A bare block reference is wrapped as "${...}". If
                                                // a blockExists expression already exists, the new
                                                // condition is ANDed in front of it.
                                                if (!text10.Contains("$"))
                                                    text10 = "${" + text10 + "}";
                                                jobject6["util_" + keyValuePair9.Key] = text10;
                                                if (jobject6.Property(keyValuePair9.Key) == null)
                                                    jobject6[keyValuePair9.Key] = "=" + text10;
                                                else if (jobject6[keyValuePair9.Key] != null && jobject6[keyValuePair9.Key].ToString().StartsWith("="))
                                                    jobject6[keyValuePair9.Key] =
                                                        "=" + text10 + " && (" + jobject6[keyValuePair9.Key].ToString().Substring(1) + ")";
                                                if (jobject3.Property("visible") == null)
                                                    jobject3["visible"] = "=" + text10;
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(text10))
                                        {
                                            if (keyValuePair9.Key.IndexOf("ingroup", StringComparison.OrdinalIgnoreCase) == 0)
                                                jobject3[keyValuePair9.Key] = text10;
                                            else
                                                jobject3[keyValuePair9.Key] = Newtonsoft.Json.Linq.JToken.FromObject(keyValuePair9.Value);
                                        }
                                    }
                                    else if (jobject5 != null)
                                    {
                                        if (keyValuePair9.Key == "default" && fieldNode is InputNode)
                                        {
                                            var text11 = keyValuePair9.Value as string;
                                            if (!string.IsNullOrEmpty(text11))
                                            {
                                                // An input default like "blockName.output" is a link
                                                // to another block. It becomes a fixed hidden calc
                                                // referencing that block's template-local output.
                                                // blocks[key5] throws if the linked block is not
                                                // among the saved blocks.
                                                var num6 = text11.IndexOf('.');
                                                if (num6 > 0)
                                                {
                                                    var key5 = text11.Substring(0, num6);
                                                    var text12 = blocks[key5].getTemplate().name();
                                                    var num7 = dictionary3[key5];
                                                    text11 = text12 + num7.ToString() + "|" + text11.Substring(num6 + 1);
                                                    jobject5["calc"] = "='" + text11 + "'";
                                                    jobject5["visible"] = false;
                                                    continue;
                                                }
                                            }
                                            // An input without a link drops any stale calc or
                                            // visible entry left from the loaded config.
                                            if (jobject5.Property("calc") != null)
                                                jobject5.Remove("calc");
                                            if (jobject5.Property("visible") != null)
                                                jobject5.Remove("visible");
                                        }
                                        else
                                        {
                                            var value2 = keyValuePair9.Value;
                                            if (keyValuePair9.Key == "calc")
                                            {
                                                // Calc values are never written for inputs. Strings
                                                // are quoted with single quotes turned into double
                                                // quotes, numbers become "=number", and booleans
                                                // become "=1" or "=0"; the field is then hidden.
                                                if (fieldNode is InputNode)
                                                    continue;
                                                if (value2 == null)
                                                    value2 = fieldNode.getValue(ParamReturnType.Math);
                                                if (value2 is string)
                                                    value2 = "='" + ((string)value2).Replace('\'', '"') + "'";
                                                else if (value2 is double num8)
                                                    value2 = "=" + StringUtilities.getFloatString(num8);
                                                else if (value2 is bool)
                                                    value2 = "=" + ((bool)value2 ? 1 : 0);
                                                jobject5["visible"] = false;
                                            }
                                            if (value2 != null)
                                            {
                                                jobject5[keyValuePair9.Key] = Newtonsoft.Json.Linq.JToken.FromObject(value2);
                                                // An explicit "advanced" replaces any calc or
                                                // visibility entry left on the field.
                                                if (keyValuePair9.Key == "advanced")
                                                {
                                                    if (jobject5.Property("calc") != null)
                                                        jobject5.Remove("calc");
                                                    if (jobject5.Property("visible") != null)
                                                        jobject5.Remove("visible");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (flag2)
                        {
                            // A util block's own config files are inlined after name rewriting.
                            // Each file is parsed on its own, and a file that fails to parse is
                            // skipped without stopping the save.
                            var files2 = blockNode3.toFiles(null, null);
                            if (files2.TryGetValue("/config.json", out var configFile) && configFile.getContent().Length != 0)
                            {
                                try
                                {
                                    foreach (var jproperty3 in JObject.Parse(StringUtilities.replaceInString(StringUtilities.replaceInString(
                                                 System.Text.Encoding.UTF8.GetString(configFile.getContent()), sortedList2, 3), sortedList,
                                        StringUtilities.RIF_ID_PART)).Properties())
                                    {
                                        if (jproperty3.Value is JObject)
                                        {
                                            if (((JObject)jproperty3.Value).Property("tags") == null)
                                                ((JObject)jproperty3.Value)["tags"] = new JObject();
                                            ((JObject)jproperty3.Value)["tags"]["util"] = key4;
                                        }
                                        jobject2[jproperty3.Name] = jproperty3.Value;
                                        list8.Add(new Doublet<JObject, JToken>(jobject3, jobject2[jproperty3.Name]));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (files2.TryGetValue("/config.merge.json", out var configFile2) && configFile2.getContent().Length != 0)
                            {
                                try
                                {
                                    var jobject7 = JObject.Parse(StringUtilities.replaceInString(
                                        StringUtilities.replaceInString(System.Text.Encoding.UTF8.GetString(configFile2.getContent()), sortedList2, 3),
                                        sortedList,
                                        StringUtilities.RIF_ID_PART));
                                    if (((Newtonsoft.Json.Linq.JToken)jobject7).HasValues)
                                        list7.Add(new Doublet<JObject, JObject>(jobject3, jobject7));
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (files2.TryGetValue("/config.merge.ljson", out var configFile3) && configFile3.getContent().Length != 0)
                            {
                                try
                                {
                                    var array2 = StringUtilities.replaceInString(
                                        StringUtilities.replaceInString(System.Text.Encoding.UTF8.GetString(configFile3.getContent()), sortedList2, 3),
                                        sortedList,
                                        StringUtilities.RIF_ID_PART).Split(new char[] { '\r', '\n' });
                                    foreach (var text13 in array2)
                                        if (text13.Trim().Length != 0)
                                        {
                                            var jobject8 = JObject.Parse(text13);
                                            if (((Newtonsoft.Json.Linq.JToken)jobject8).HasValues)
                                                list7.Add(new Doublet<JObject, JObject>(jobject3, jobject8));
                                        }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (files2.TryGetValue("/config-.ini", out var configFile4) && configFile4.getContent().Length != 0)
                            {
                                try
                                {
                                    var iniParser = com.zalrenex.parser.IniParser.ReadIniFileFromString(StringUtilities.replaceInString(
                                        StringUtilities.replaceInString(System.Text.Encoding.UTF8.GetString(configFile4.getContent()), sortedList2, 3), sortedList,
                                        StringUtilities.RIF_ID_PART));
                                    if (iniParser.getSection("") != null)
                                        foreach (var iniValue in iniParser.Sections[""].Keys.Values)
                                            dictionary[iniValue.Name] = iniValue.Value;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            var key6 = "recOptionsButton";
                            if (blockNode3.findNode(key6, null) != null)
                            {
                                var jobject9 = JsonUtilities.getOrCreateProperty(jobject4, key6);
                                if (jobject9.Property("advanced") == null && jobject9.Property("visible") == null)
                                    jobject9["visible"] = false;
                            }
                        }
                    }
                }
                // The family falls back in this order: the argument, then the first "in" block,
                // then the first "out" block (only when no family was given), then "calc" for new
                // configs or "actions.m" for others.
                if (text9 == null)
                    text9 = (isNewConfig ? "calc" : "actions.m");
                if (jobject.Property("type").Value.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                    jobject["type"] = (text9 == "in" && family == null) ? "app" : text9;
                if (jobject.Property("version") == null)
                    jobject.Add("version", 1);
                if (jobject.Property("for") == null)
                    jobject.Add("for", "$V4");
                if (jobject.Property("uiweight") == null)
                    jobject.Add("uiweight", 10000);
                if (list4.Count > 0)
                    jobject["input"] = JsonUtilities.MergeUniqueJArray(jobject.Property("input"), new JArray(list4.ToArray()));
                if (list5.Count > 0)
                    jobject["output"] = JsonUtilities.MergeUniqueJArray(jobject.Property("output"), new JArray(list5.ToArray()));
                if (list6.Count > 0)
                    jobject["use"] = JsonUtilities.MergeUniqueJArray(jobject.Property("use"), new JArray(list6.ToArray()));
                var num9 = 0;
                foreach (var doublet in list7)
                {
                    // Before merging a util's merge JSON, every path it touches is recorded on the
                    // util option. Paths that already exist are stored as util_replace_name/value
                    // pairs, with the old value prefixed by "^"; new paths are stored as
                    // util_create_name. This lets a later load undo the merge. num9 keeps all tag
                    // indexes unique across utils.
                    var jsonPaths = JsonUtilities.getJsonPaths(doublet.Value, null);
                    if (jsonPaths.Count > 0)
                    {
                        if (doublet.Key.Property("tags") == null)
                            doublet.Key["tags"] = new JObject();
                        foreach (var value in jsonPaths)
                            if (((Newtonsoft.Json.Linq.JToken)jobject).SelectToken(value) != null)
                            {
                                doublet.Key["tags"]["util_replace_name" + num9.ToString()] = value;
                                doublet.Key["tags"]["util_replace_value" + (num9++).ToString()] = "^" + ((Newtonsoft.Json.Linq.JToken)jobject).SelectToken(value).ToString();
                            }
                            else
                            {
                                doublet.Key["tags"]["util_create_name" + (num9++).ToString()] = value;
                            }
                    }
                    ((Newtonsoft.Json.Linq.JContainer)jobject).Merge(doublet.Value);
                }
                // Inlined util options still present after merging are recorded as created paths,
                // so a later load can strip them.
                foreach (var doublet2 in list8)
                {
                    var path3 = doublet2.Value.Path;
                    if (((Newtonsoft.Json.Linq.JToken)jobject).SelectToken(path3) != null)
                    {
                        if (doublet2.Key.Property("tags") == null)
                            doublet2.Key["tags"] = new JObject();
                        doublet2.Key["tags"]["util_create_name" + (num9++).ToString()] = path3;
                    }
                }
                var dictionary9 = new System.Collections.Generic.Dictionary<string, string>();
                var list9 = new System.Collections.Generic.List<string>();
                var sortedDictionary = new System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.KeyValuePair<
                    string,
                    OrderedDictionary<int, string>>>();
                // This is a template for hidden string options "¨textN" that hold each block's
                // generated description, with pre and post texts enabled.
                var jobject10 = new JObject();
                jobject10.Add("type", "string");
                jobject10.Add("post", "true");
                jobject10.Add("pre", "true");
                jobject10.Add("visible", "false");
                foreach (var keyValuePair10 in blocks)
                    if (keyValuePair10.Value.getTemplate().getBlockFamily() != "util" || keyValuePair10.Value.getOutputs() == null)
                    {
                        var list10 = new System.Collections.Generic.List<string>();
                        // dictionary3 is keyed by block name; this lookup assumes map keys equal
                        // blockName(), which holds for names that were numbered above.
                        var num10 = dictionary3[keyValuePair10.Value.name()];
                        var key7 = keyValuePair10.Value.getTemplate().name() + num10.ToString();
                        foreach (var outputNode in keyValuePair10.Value.getOutputs())
                        {
                            // For each output, the reached non-util inputs are found by walking
                            // through util blocks. Each consuming block gets a "¨showN" option
                            // that picks which producing block is linked; its text lists the
                            // linked outputs.
                            var list11 = resolveUtils(outputNode, null, true);
                            if (list11.Count > 0)
                                for (var i = 0; i < list11.Count; i++)
                                {
                                    var inputNode = list11[i];
                                    var num11 = dictionary3[inputNode.getBlock().name()];
                                    KeyValuePair<string, OrderedDictionary<int, string>> keyValuePair11;
                                    if (!sortedDictionary.TryGetValue(num11, out keyValuePair11))
                                    {
                                        sortedDictionary[num11] = keyValuePair11 = new System.Collections.Generic.KeyValuePair<string, OrderedDictionary<int, string>>(inputNode.getBlock().name(), new OrderedDictionary<int, string>());
                                    }
                                    if (!keyValuePair11.Value.ContainsKey(num10))
                                        keyValuePair11.Value[num10] = key7;
                                    var str4 = inputNode.getBlock().getTemplate().name() + num11.ToString();
                                    var str5 = "if(${¨show" + num11.ToString() + "}==" + num10.ToString() + ",${¨text" + num11.ToString() + ":preText},${¨text" + num11.ToString() +
                                               ":postText})";
                                    var str6 = "'<li class=\"iji-outfield\"><span class=\"iji-outfield-name\">' +${" + key7 + "|" + outputNode.name() +
                                               ":label} + ' <span class=\"iji-outfield-subdesc\">' + " + str5 + "+'</li>'";
                                    var str7 = "if(${¨show" + num11.ToString() + "}>=0 && ${" + str4 + "|" + inputNode.name() + "}=='" + key7 + "|" + outputNode.name() + "'," +
                                               str6 + ",'')";
                                    if (!list10.Contains(str7))
                                    {
                                        list10.Add(str7);
                                        list9.Add(inputNode.getBlock().name());
                                    }
                                }
                        }
                        // The keys starting with "§" are helper resources referenced as [[§name]]
                        // inside the pre and post texts. Blocks that are missing show an empty
                        // string.
                        dictionary9["§" + key7] = "${" + key7 + "|$block:label} + ' ' + ${" + key7 + "|$block:description}";
                        dictionary9["post.¨text" + num10.ToString()] = "if(${" + key7 + "|$block:exists}, [[§" + key7 + "]],'')";
                        if (list10.Count > 0)
                            dictionary9["pre.¨text" + num10.ToString()] = "if(${" + key7 + "|$block:exists},[[§" + key7 + "]]+'<ul class=\"iji-outfield\">'+" +
                                                                          string.Join("+", list10) + "+'</ul>' ,'')";
                        else
                            dictionary9["pre.¨text" + num10.ToString()] = dictionary9["post.¨text" + num10.ToString()];
                        jobject2["¨text" + num10.ToString() + ""] = ((Newtonsoft.Json.Linq.JToken)jobject10).DeepClone();
                    }
                var str8 = "";
                // The top description joins the pre texts of every non-util block that does not
                // consume another block's output, each wrapped in a div.
                foreach (var keyValuePair12 in blocks)
                    if (!list9.Contains(keyValuePair12.Value.name()) && keyValuePair12.Value.getTemplate().getBlockFamily() != "util")
                    {
                        if (str8.Length > 0)
                            str8 += "+";
                        str8 = str8 + "'<div class=\"iji-tmpl-desc\">'+ ${¨text" + dictionary3[keyValuePair12.Value.name()].ToString() + ":preText} +'</div>' ";
                    }
                dictionary9["text"] = str8;
                foreach (var keyValuePair13 in sortedDictionary)
                {
                    var jobject11 = new JObject();
                    jobject11.Add("type", "int");
                    var text15 = "=if(!${" + keyValuePair13.Value.Key + "|$block:exists},-1,";
                    foreach (var keyValuePair14 in keyValuePair13.Value.Value)
                    {
                        var text16 = text15;
                        var str9 = "${";
                        var value = keyValuePair14.Value;
                        var str10 = "|$block:exists},";
                        var num12 = keyValuePair14.Key;
                        text15 = text16 + str9 + value + str10 + num12.ToString() + ",";
                    }
                    // The show expression gives -1 when the block itself does not exist, otherwise
                    // the number of the first existing producer, or -1 if none exists. With no
                    // producers it gives 0.
                    text15 = (keyValuePair13.Value.Value.Count != 0 ? (text15 + "-1)") : (text15 + "0)"));
                    jobject11.Add("calc", text15);
                    jobject2["¨show" + keyValuePair13.Key.ToString() + ""] = jobject11;
                }
                var str11 = (isNewConfig ? id : Path.Combine("oldv4", id));
                var str12 = Path.Combine(LocalDirectory.getApplicationDataPath(), Path.Combine("userTemplates", str11));
                var path4 = str12;
                var num13 = 0;
                // Only an exact string match with the edited template's directory counts as saving
                // over it; a path that differs in case or separators falls through to the
                // suffixing branch instead.
                if (blockNode != null && path4.Equals(blockNode.getTemplate().getDirectory()))
                {
                    var fastZip = new FastZip();
                    // Before overwriting a template in place, the whole existing folder is zipped
                    // next to it under the id plus a second-resolution timestamp, so each save
                    // keeps the previous version; two saves in the same second would target the
                    // same zip name.
                    fastZip.CreateZip(Path.Combine(Path.GetDirectoryName(path4), id + string.Format("_{0:yyyyMMddHHmmss}.zip", DateTime.Now)), path4, true, null);
                }
                else
                {
                    // When the target is not the edited template's own folder, an existing folder
                    // or file is never overwritten: a numeric suffix is appended until the path is
                    // free, e.g. "id", then "id_0", "id_1".
                    while (Directory.Exists(path4) || File.Exists(path4))
                        path4 = str12 + "_" + (num13++).ToString();
                }
                Directory.CreateDirectory(path4);
                Directory.CreateDirectory(Path.Combine(path4, "files"));
                File.WriteAllText(Path.Combine(path4, "config.json"), jobject.ToString(Formatting.Indented));
                var stringBuilder = new System.Text.StringBuilder();
                // The template label and optional description are keyed by the id itself, matching
                // what the loader reads back as label and "id.description".
                dictionary[id] = label;
                if (!string.IsNullOrEmpty(desc))
                    dictionary[id + ".description"] = desc;
                // Generated resources win over the loaded ones. If they differ, the generated
                // value is written and the old value is kept as a commented "#" line. Changed "§"
                // helpers are only written as comments, and the loaded value is written
                // afterwards.
                foreach (var keyValuePair15 in dictionary9)
                    if (dictionary.ContainsKey(keyValuePair15.Key))
                    {
                        if (!(keyValuePair15.Value == dictionary[keyValuePair15.Key]))
                            if (keyValuePair15.Key.StartsWith("§"))
                            {
                                stringBuilder.AppendLine("#" + keyValuePair15.Key + "=" + keyValuePair15.Value);
                            }
                            else
                            {
                                stringBuilder.AppendLine(keyValuePair15.Key + "=" + keyValuePair15.Value);
                                stringBuilder.AppendLine("#" + keyValuePair15.Key + "=" + dictionary[keyValuePair15.Key]);
                                dictionary.Remove(keyValuePair15.Key);
                            }
                    }
                    else
                    {
                        stringBuilder.AppendLine(keyValuePair15.Key + "=" + keyValuePair15.Value);
                    }
                foreach (var keyValuePair16 in dictionary)
                    stringBuilder.AppendLine(keyValuePair16.Key + "=" + keyValuePair16.Value);
                File.WriteAllText(Path.Combine(path4, "config-.ini"), stringBuilder.ToString(), System.Text.Encoding.UTF8);
                // The saved folder is reloaded as a template so it can be used right away. Any
                // exception anywhere in this method is swallowed, so a failed save leaves no
                // trace.
                JsonConfigReader.Instance.UpdateOneConfigTemplate(isNewConfig ? null : "oldv4", path4, null, com.zalrenex.parser.IncludeProvider.getIncludeProvider(path4));

            }
            catch (Exception)
            {
            }
        }

        public void utilResolve(InputNode inn, int norig, int ndest, System.Collections.Generic.KeyValuePair<string, OrderedDictionary<int, string>> testFor)
        {
        }

        /// <summary>
        /// Collects outputs of the block that feed non-util blocks, looking through chains of util
        /// blocks. originalBlock is passed down but not used.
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
        /// Collects the non-util inputs reached from an output, following util blocks through all
        /// their outputs. Cycles among util blocks would recurse without end.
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
        /// Pops the current edit context. When a template was created, the copied blocks and any
        /// existing block of that template are removed and a single block of it is added, all in
        /// one transaction.
        /// </summary>
        public NewDeviceParams stopEditTemplate(string templateCreated)
        {
            if (_editedTemplates == null)
                return null;
            var result = _editedTemplates.Pop();
            if (_editedTemplates.Count == 0)
            {
                _editedTemplates = null;
            }
            if (_blockOldNewNames != null && templateCreated != null)
            {
                _device.getParams().beginTRansaction(TransactionOrigin.UI);
                // The mapping keys here are the old names; for copied blocks those are the source
                // blocks, which are replaced by the new template block.
                foreach (var text in _blockOldNewNames.Keys)
                    _device.getParams().removeBlock(text);

                // Usable templates are refreshed first, so the template just written can be added.
                _device.getTemplatedParams().updateUsableTemplates();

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
