using System;
using System.Collections.Generic;
using System.Resources;
using com.zalrenex.binary;
using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// A templated parameters holder the new way.
    /// </summary>
    public class NewTemplatedParams : IParamsHolderHelper, ITemplatedParams
    {
        protected String _configId = null;
        protected IBoardInfosReader _bir = JsonConfigReader.Instance;
        protected NewParamsHolder _paramsHolder;

        protected IJIDevice _device = null;
        protected NewDeviceParams _deviceParams = null;
        protected String _templatesVariant = null;
        protected List<IBlockInfo> _usableTemplates;
        protected NTPOp _operationsHelper;
        protected Dictionary<String, Object> _templateChanges = null;
        protected bool _blockAllowAddAll = false;
        protected bool _hasSendConfigFiles = false;

        public event EventHandler<EventArgs> UnattendedChanged;

        private Newtonsoft.Json.Linq.JObject families = new Newtonsoft.Json.Linq.JObject();
        private Newtonsoft.Json.Linq.JObject blockTypes = new Newtonsoft.Json.Linq.JObject();
        private List<String> treatedFamilies = new List<String>();

        protected Object ParamsLock = new Object();

        /// <summary>
        /// Gets the default math context.
        /// </summary>
        public IContext getDefaultMathContext()
        {
            return _paramsHolder.getDefaultMathContext();
        }

        /// <summary>
        /// Gets the template being edited, null when not in edit mode.
        /// </summary>
        public String getTemplateEdit()
        {
            return _deviceParams.getTemplateEdit();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="com.zalrenex.welrilio.model.NewTemplatedParams"/> class.
        /// </summary>
        public NewTemplatedParams(NewDeviceParams deviceParams)
        {
            _device = deviceParams.getDevice();
            _deviceParams = deviceParams;
            // Template changes are recorded only when the parameters are opened in template edit
            // mode.
            if (_deviceParams.getTemplateEdit() != null) { _templateChanges = new Dictionary<string, object>(); }
            _paramsHolder = new NewParamsHolder(this);
            _operationsHelper = new NTPOp(this);
            _paramsHolder.UnattendedChanged += _paramsHolder_UnattendedChanged;
            _paramsHolder.ValueRequested += _paramsHolder_ValueRequested;
            // Runs last, after the holder and its event handlers are ready, because initConfig
            // uses the holder.
            initConfig();
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <returns>the device.</returns>
        public IJIDevice getDevice()
        {
            return _device;
        }

        private void _paramsHolder_UnattendedChanged(object sender, EventArgs e)
        {
            var temp = UnattendedChanged;
            if (temp != null) { temp(sender, e); }
        }

        // Delegate implementation
        public ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] op, IContext context, IBlockInfo template)
        {
            return _operationsHelper.DoContextOperation(operatorInfo, op, context, template);
        }

        private void _paramsHolder_ValueRequested(object sender, ModifiableParametersEventArgs e)
        {
            _operationsHelper.ValueRequested(sender, e);
        }

        /// <summary>
        ///  The parameters holder associated.
        /// </summary>
        public IParamsHolder getParamsHolder()
        {
            return _paramsHolder;
        }

        /// <summary>
        /// Determines whether a node or field with the name exists and has string values (without further knowing the security context).<br/>
        /// The name is the complete name of the node and the field, like "fields.title.*".
        /// </summary>
        /// <param name="name">The complete param name, like "fields.title.*"</param>
        /// <returns>True if a node or field with the name exists and has string values.</returns>
        public bool? hasStringValues(String name)
        {
            List<IFieldNode> nodes = _paramsHolder.getOptionNodes(name);
            // Returns null, not false, when no node matches the name, so callers can tell an
            // unknown name apart from one with only empty values.
            if (nodes.Count > 0) { return hasStringValues(nodes); }
            return null;
        }

        /// <summary>
        /// Determines whether a node or field with the given nodes has string values (without further knowing the security context).<br/>
        /// </summary>
        /// <param name="nodes">the given nodes.</param>
        /// <returns>True if one of the nodes has a non-empty string value.</returns>
        public static bool hasStringValues(List<IFieldNode> nodes)
        {
            foreach (IFieldNode node in nodes)
            {
                String val = node.getValue(ParamReturnType.default_) as String;
                // Whitespace-only strings count as empty.
                if (val != null) { val = val.Trim(); }
                if (!String.IsNullOrEmpty(val)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void reset()
        {
            _configId = null;
            families = new Newtonsoft.Json.Linq.JObject();
            treatedFamilies = new List<String>();
            blockTypes = new Newtonsoft.Json.Linq.JObject();
        }

        /// <summary>
        /// true while a reinit is needed
        /// </summary>
        public bool hasConfigChanged()
        {
            if (_device.getDeviceState() == null) { return false; }
            // The id compared is "<FirmwareRevision>/<boards name>", the same form stored by
            // initConfig. Without a device state, nothing is considered changed.
            return _configId != _device.getDeviceState().FirmwareRevision + @"/" + _device.getDeviceState().getBoardsName();
        }

        /// <summary>
        /// The parameters holder configuration Id.
        /// </summary>
        public String getParamConfigId()
        {
            return _configId;
        }


        /// <summary>
        /// And the information reader associated.
        /// </summary>
        public IBoardInfosReader getBoardsInfoReader()
        {
            return _bir;
        }

        /// <summary>
        /// Template variant (basic, old)
        /// </summary>
        public String getTemplatesVariant()
        {
            return _templatesVariant;
        }

        /// <summary>
        /// Sets the template variant.
        /// </summary>
        /// <param name="variant">the variant.</param>
        public void setTemplatesVariant(String variant)
        {
            _templatesVariant = variant;
        }

        /// <summary>
        /// Adds the missing base templates.
        /// </summary>
        public void addMissingBaseTemplates()
        {
            int t00 = Environment.TickCount;
            _paramsHolder.beginTRansaction(TransactionOrigin.TranslationOrMigration);
            // Inside one transaction, a block is added for every mandatory template not yet
            // present by name.
            foreach (IBlockInfo template in _usableTemplates)
            {
                if (!isOptionalTemplate(template))
                {
                    if (!_paramsHolder.getBlocks().ContainsKey(template.name()))
                    {
                        _paramsHolder.addBlock(template);
                    }
                }
            }
            // Here there seems no other way to find the base template as with a string '' :
            if (_paramsHolder.getBaseTemplate() == null)
            {
                foreach (IBlockInfo template in getBoardsInfoReader().getConfigTemplates(getDefaultMathContext(),
                        _device.getDeviceState().getBoards(),
                        _templatesVariant))
                {
                    try
                    {
                        if (String.IsNullOrEmpty(template.name()))
                        {
                            _paramsHolder.setBaseTemplate(template);
                            break;
                        }
                    }
                    catch { }
                }
            }

            Console.WriteLine(@"addMissing " + ((Environment.TickCount - t00) / 1000.0).ToString() + @" s");
            _paramsHolder.commitTransaction();
        }

        /// <summary>
        /// Re-evaluates the visibility of blocks.
        /// </summary>
        public void reevaluateBlocksVisibility()
        {
            DeviceBoards bimp = null;
            try { if (_device != null && _device.getDeviceState() != null) { bimp = _device.getDeviceState().getBoards(); } } catch { }
            if (bimp == null) { return; }
            // The keys are copied because removeBlock changes the block dictionary while it is
            // being walked.
            foreach (string blockName in new List<string>(_paramsHolder.getBlocks().Keys))
            {
                BlockNode node;
                if (_paramsHolder.getBlocks().TryGetValue(blockName, out node) && node != null)
                {
                    IBlockInfo template = node.getTemplate();
                    if (template != null)
                    {
                        string[] uses = template.getUse();
                        if (uses != null && uses.Length > 0 && IsRadioOrModemUse(uses) && !template.testUses(bimp))
                        {
                            // Don't let modem features explode the generated config,
                            // but keep the send receiver when the imported config has a
                            // concrete sender.*.sender.json files section.
                            if (!_hasSendConfigFiles || !IsSendTemplate(template)) { _paramsHolder.removeBlock(node.name()); }
                        }
                    }
                }
            }
        }

        private static bool IsRadioOrModemUse(string[] uses)
        {
            if (uses == null) { return false; }
            for (int i = 0; i < uses.Length; i++)
            {
                // Uses starting with '_' are ignored. Anything after '!' or ':' is cut off, so
                // "SMS:x" is tested as "sms". The first four names must match exactly; the rest
                // match as substrings, so "lorawan2" counts.
                string use = uses[i];
                if (String.IsNullOrEmpty(use) || use.StartsWith(@"_")) { continue; }
                string lower = use.ToLowerInvariant();
                int cut = lower.IndexOfAny(new char[] { '!', ':' });
                if (cut >= 0) { lower = lower.Substring(0, cut); }
                if (lower == @"sms" ||
                    lower == @"modem" ||
                    lower == @"2g" ||
                    lower == @"3g" ||
                    lower.IndexOf("lorawan", StringComparison.Ordinal) >= 0 ||
                    lower.IndexOf("sigfox", StringComparison.Ordinal) >= 0 ||
                    lower.IndexOf("ltem", StringComparison.Ordinal) >= 0 ||
                    lower.IndexOf("nbiot", StringComparison.Ordinal) >= 0 ||
                    lower.IndexOf("cat1", StringComparison.Ordinal) >= 0 ||
                    lower.IndexOf("modem-", StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSendTemplate(IBlockInfo template)
        {
            return template != null && String.Equals(template.name(), @"send", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stops top-level radio/modem template workers from being serialized unless
        /// their module requirements are satisfied. One explicit exception: when a
        /// real sender.*.sender.json section was imported, UI/JSON still needs the
        /// imported "send" receiver block so it can be shown and edited.
        /// </summary>
        private bool ShouldOmitRadioBlockFromUi(BlockNode bn)
        {
            if (bn == null || bn.getTemplate() == null) { return false; }
            if (!IsRadioOrModemUse(bn.getTemplate().getUse())) { return false; }
            try
            {
                // The imported send block stays visible only when the device really has a modem.
                // Errors from the device check fall through to the normal requirement test.
                if (IsSendTemplate(bn.getTemplate()) && _hasSendConfigFiles && _device != null && _device.HasModem())
                {
                    return false;
                }
            }
            catch { }
            DeviceBoards bimp = null;
            try { if (_device != null && _device.getDeviceState() != null) { bimp = _device.getDeviceState().getBoards(); } } catch { }
            // With no known boards, nothing is hidden.
            if (bimp == null) { return false; }
            return !bn.getTemplate().testUses(bimp);
        }

        /// <summary>
        /// Checks whether at least one top-level block uses the given user template.
        /// </summary>
        public bool hasBlockForTemplate(string templateName)
        {
            if (String.IsNullOrEmpty(templateName) || _paramsHolder == null) { return false; }
            foreach (BlockNode bn in _paramsHolder.getBlocks().Values)
            {
                if (bn != null && bn.getTemplate() != null &&
                    String.Equals(bn.getTemplate().name(), templateName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Initializes the configuration, may be called several times, does nothing if the device has not changed.
        /// </summary>
        public bool initConfig()
        {
            // A repeat call with the same firmware revision and board set is a no-op, so callers
            // may call this freely.
            if (!hasConfigChanged()) { return false; }
            bool editMode = _deviceParams.getTemplateEdit() != null;
            _usableTemplates = new List<IBlockInfo>();
            IBoardInfosReader bir = getBoardsInfoReader();
            _paramsHolder.beginTRansaction(TransactionOrigin.TranslationOrMigration);
            _paramsHolder.clear();
            // When block upgrades are not authorised, the variant is forced to the old template
            // set for this device generation before templates are read.
            if (!_device.getBlockUpgradeAuthorize()) { setTemplatesVariant(DeviceInformations.isV4(getDevice().getDeviceState().DeviceType) ? @"oldv4" : @"old"); }
            if (bir != null)
            {
                foreach (IBlockInfo template in bir.getConfigTemplates(getDefaultMathContext(), _device.getDeviceState().getBoards(), _templatesVariant))
                {
                    try
                    {
                        // The template with an empty name is the base template; it is never a
                        // usable block template.
                        if (String.IsNullOrEmpty(template.name())) { _paramsHolder.setBaseTemplate(template); }
                        else
                        {
                            // In template edit mode only optional templates that are not block
                            // templates can be chosen.
                            if (editMode && !isOptionalTemplate(template)) { continue; }
                            if (editMode && template.isBlockTemplate()) { continue; }
                            _usableTemplates.Add(template);
                        }
                    }
                    catch { }
                }
            }
            _paramsHolder.setAvailableTemplates(_usableTemplates);
            _paramsHolder.commitTransaction();
            // Set last, so a failure earlier leaves the id unchanged and the next call retries.
            _configId = _device.getDeviceState().FirmwareRevision + @"/" + _device.getDeviceState().getBoardsName();
            return true;
        }

        /// <summary>
        /// Gets crons commands per cron line.<br/>
        /// 0, 1 or 2 lines can be filled at index -1
        /// </summary>
        /// <returns>a dictionary keyed with cron line with list of
        /// (command,fieldnode containing the command) </returns>
        public Dictionary<int, SortedList<String, Doublet<IFieldNode, String>>> getBlockCrontabs()
        {
            int[] i1 = new int[1];
            String[] defaultCron = { FieldParamInfoBase.objectToString(getValue(@"**.__cron0", true)), FieldParamInfoBase.objectToString(getValue(@"**.__cron1", true)), FieldParamInfoBase.objectToString(getValue(@"**.__cron2", true)) };
            // A missing __cron0 switches off all default cron times, even if __cron1 or __cron2 is
            // set.
            if (defaultCron[0] == null) { defaultCron = null; }
            Dictionary<int, SortedList<String, Doublet<IFieldNode, String>>> cronCmdsPerLevel = new Dictionary<int, SortedList<String, Doublet<IFieldNode, String>>>();
            foreach (BlockNode node in _paramsHolder.getBlocks().Values)
            {
                SortedList<String, String> renumFileNames = node.getFilesRenumbered();
                String linkedCommand = StringUtilities.replaceInString(node.getTemplate().getCronCommand(), renumFileNames);
                String cronField = node.getTemplate().getCron();
                String aux = node.getTemplate().getAuxCron() == null ? null : StringUtilities.replaceInString(node.getTemplate().getAuxCron().getValue(), renumFileNames);
                foreach (IFieldNode fieldNode in node.getNodes().Values)
                {
                    if (fieldNode.getType() == ConfigType.command)
                    {
                        // Cron line codes: -1 is the default line, 0 is the template's main cron
                        // field, 1 is its aux cron field, and -2 marks a field whose "cronLevel"
                        // tag lists several lines, which are placed in cLines. Only lines -1 to 2
                        // are kept later; anything else, including an unparsable level parsed as
                        // -2, is dropped.
                        int cronLine = -1;
                        int[] cLines = null;
                        String command = StringUtilities.replaceInString(fieldNode.getParamValueString(FBase.command), renumFileNames);
                        String cronTime;
                        if (fieldNode.name().Equals(cronField)) { cronLine = 0; }
                        else if (fieldNode.name().Equals(aux)) { cronLine = 1; }
                        else if (fieldNode.getTag(@"cronLevel") != null)
                        {
                            String levels = FieldParamInfoBase.objectToString(fieldNode.getTag(@"cronLevel").getValue(ParamReturnType.getValueNeedSecurity));
                            if (levels != null)
                            {
                                cronLine = -2;
                                String[] ls = levels.Split(',');
                                cLines = new int[ls.Length];
                                for (int j = 0; j < cLines.Length; j++) { cLines[j] = StringUtilities.parseInt(ls[j], -2); }
                            }
                        }
                        // Fields tied to a cron slot with no command of their own fall back to the
                        // template's cron command, after block file renumbering. Plain -1 fields
                        // with no command stay empty and are skipped below.
                        if (cronLine != -1 && command == null) { command = linkedCommand; }
                        cronTime = fieldNode.getValue(ParamReturnType.addCronCommand) as String;
                        // The __cron0..2 defaults apply only to lines 0 and 1 resolved above.
                        // Tagged fields are still at -2 here, so they never get a default time.
                        if (cronTime == null && cronLine >= 0 && defaultCron != null)
                        {
                            cronTime = defaultCron[cronLine];
                        }
                        i1[0] = cronLine;
                        // i1 is reused for every field as a one-element list, so fields without a
                        // cronLevel tag loop exactly once over their single line.
                        if (cLines == null) { cLines = i1; }
                        for (int ic = 0; ic < cLines.Length; ic++)
                        {
                            cronLine = cLines[ic];
                            if (!String.IsNullOrEmpty(cronTime) && cronLine >= -1 && cronLine <= 2)
                            {
                                if (!String.IsNullOrEmpty(command))
                                {
                                    SortedList<String, Doublet<IFieldNode, String>> levelContent;
                                    if (!cronCmdsPerLevel.TryGetValue(cronLine, out levelContent))
                                    { cronCmdsPerLevel[cronLine] = levelContent = new SortedList<String, Doublet<IFieldNode, String>>(); }
                                    // Keyed by command text, so two fields with the same command
                                    // on one line keep only the last one seen.
                                    levelContent[command] = new Doublet<IFieldNode, String>(fieldNode, cronTime);
                                }
                            }
                        }
                    }
                }
            }
            //hack for old wifi crons:
            if (cronCmdsPerLevel.ContainsKey(0) && cronCmdsPerLevel.Count == 1)
            { cronCmdsPerLevel[-1] = cronCmdsPerLevel[0]; cronCmdsPerLevel.Remove(0); }
            else if (cronCmdsPerLevel.ContainsKey(0) && cronCmdsPerLevel.ContainsKey(-1) && cronCmdsPerLevel.Count == 2)
            {
                SortedList<string, Doublet<IFieldNode, String>> newSortedList = new SortedList<string, Doublet<IFieldNode, String>>(cronCmdsPerLevel[-1]);
                foreach (KeyValuePair<string, Doublet<IFieldNode, String>> keyValuePair in cronCmdsPerLevel[0])
                {
                    if (cronCmdsPerLevel[-1].ContainsKey(keyValuePair.Key)) { return cronCmdsPerLevel; }
                    newSortedList[keyValuePair.Key] = keyValuePair.Value;
                }
                cronCmdsPerLevel[-1] = newSortedList;
                cronCmdsPerLevel.Remove(0);
            }
            return cronCmdsPerLevel;
        }

        /// <summary>
        /// Updates the usable templates, 
        /// resets the template family informations, resulting in init again.
        /// </summary>
        public void updateUsableTemplates()
        {
            List<IBlockInfo> newUsableTemplates = new List<IBlockInfo>();
            bool editMode = _deviceParams.getTemplateEdit() != null;
            IBoardInfosReader bir = getBoardsInfoReader();
            Dictionary<string, IBlockInfo> templatesById = new Dictionary<string, IBlockInfo>();
            if (bir != null)
            {
                foreach (IBlockInfo template in bir.getConfigTemplates(getDefaultMathContext(), _device.getDeviceState().getBoards(), _templatesVariant))
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(template.name()))  //is a catable template
                        {
                            if (editMode && !isOptionalTemplate(template)) { continue; }
                            newUsableTemplates.Add(template);
                            templatesById[template.name()] = template;
                        }
                    }
                    catch { }
                }
            }
            _usableTemplates = newUsableTemplates;
            _paramsHolder.setAvailableTemplates(_usableTemplates);
        }

        /// <summary>
        /// Clears the configuration, 
        /// reinit if parameter is true.
        /// </summary>
        public void clearConfiguration(bool reinit)
        {
            _paramsHolder.clear();
            if (reinit)
            {
                // The id is cleared so initConfig rebuilds even for the same device.
                _configId = null;
                initConfig();
                addMissingBaseTemplates();
            }
        }

        /// <summary>
        /// Clears the configuration,
        /// and re-inits so that base templates parameters remain.
        /// </summary>
        public void clearFiles()
        {
            // Unlike clearConfiguration(true), the config id is kept, so initConfig only rebuilds
            // if the device changed.
            _paramsHolder.clear();
            initConfig();
        }

        /// <summary>
        /// Determines whether a template is optional (multiple blocks) or mandatory (one single block is possible)
        /// </summary>
        public bool isOptionalTemplate(IBlockInfo template)
        {
            return !template.isUniqueBlock();
        }

        /// <summary>
        /// Gets the file informations, associated with the math context,
        /// that are used in the template, these can include the files per type string.<br/>
        /// It is the set of files used in the template, until further modifications.
        /// </summary>
        public List<KeyValuePair<IContext, IFileInfos>> getUsedFileInfos()
        {
            List<KeyValuePair<IContext, IFileInfos>> fileInfos = new List<KeyValuePair<IContext, IFileInfos>>();
            foreach (IFieldNode node in _paramsHolder.getOptionNodes(@"**.$block"))
            {
                foreach (IBlockFileInfo file in node.getBlock().getTemplate().getFiles())
                {
                    if (file.getExtraInfos() != null)
                    { fileInfos.Add(new KeyValuePair<IContext, IFileInfos>(node.getMathContext(), file.getExtraInfos())); }
                }
            }
            return fileInfos;
        }

        /// <summary>
        /// The name associated wth the template parameters.
        /// </summary>
        public String getName()
        {
            return _paramsHolder.getValue(@"info.Name", ParamReturnType.default_) as String;
        }

        /// <summary>
        /// The translator in charge of translations strings for the templated parameters. 
        /// </summary>
        public ResourceManager getBaseResourceManager()
        {
            return getParamsHolder().getBaseTemplate().getResourceManager();
        }

        /// <summary>
        /// Gets the math parser.
        /// </summary>
        public MathParser getMathParser()
        {
            return getParamsHolder().getBaseTemplate().getMathParser();
        }

        /// <summary>
        /// Sets the RfPower even if RfPower control does not exist in template,
        /// parameters are set in base block.
        /// </summary>
        public void setRfPower(int value)
        {
            // The RF presence flags are set first so the power value is used even when the
            // template lacks the control.
            setValue(@"system.IfExistsRF", true, true);
            setValue(@"system.IfExistsRFPower", true, true);
            setValue(@"system.rfpower", value, true);
        }

        /// <summary>
        /// Gets the name of the template that deals with the given control name's, in xml field's name.<br/>
        /// System.ArgumentException if controlName is null.
        /// </summary>
        /// <param name="controlName">the full field path.</param>
        /// <param name="returnFirst">if true, returns one element, otherwise returns all.</param>
        /// <returns>Template names.</returns>
        public String[] getTemplatesWithControl(String controlName, bool returnFirst)
        {
            IFieldNode field = null;
            List<IFieldNode> fs = null;
            // A null list makes the holder return only the first match; a list collects all
            // matches.
            if (!returnFirst) { fs = new List<IFieldNode>(); }
            field = _paramsHolder.getOptionNodeWithUi(controlName, fs);
            if (fs == null)
            {
                if (field == null) { return new String[] { }; }
                return new String[] { field.getBlock().blockName() };
            }
            List<String> names = new List<String>();
            for (int i = 0; i < fs.Count; i++)
            {
                // Block names are de-duplicated and kept in the order they were first found.
                if (!names.Contains(fs[i].getBlock().blockName())) { names.Add(fs[i].getBlock().blockName()); }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Gets the device template changes, a dictionary of names/values.<br/>
        /// Meaningful for validation when validation occurs.
        /// </summary>
        public Dictionary<string, object> getTemplateChanges()
        {
            return _templateChanges;
        }

        /// <summary>
        /// Deletes a value, name in xml field's name.
        /// </summary>
        /// <param name="name">name, in xml field's name.</param>
        /// <returns>true if a new field flag has been created, false if the value has been added or replaced, *except for blocks* where name does exist, but no value can be created.</returns>
        public bool deleteValue(String name)
        {
            return setValue(name, null, true);
        }

        /// <summary>
        /// Sets a value, name in xml field.
        /// </summary>
        /// <param name="name">name, in xml field.</param>
        /// <param name="value">value</param>
        /// <returns>true if a new field has been created, false if the value has been added or replaced, *except for blocks* where name does exist, but no value can be created</returns>
        public bool setValue(String name, Object value, bool validate)
        {
            if (_templateChanges != null)
            {
                Object newValue = null;
                bool ok = false;
                // In template edit mode, attribute names containing ':' are recorded without
                // touching the holder. The exception is a dotted ".$block:uiWeight" name, which
                // goes through the holder so the block weight really changes.
                if (name.IndexOf(@":") >= 0 && (name.IndexOf(@".$block:uiWeight") < 0 || name.IndexOf(@".") < 0)) { newValue = value; ok = true; }
                else { ok = _paramsHolder.setValue(name, value, validate, true, out newValue); }
                // The holder's normalized value is recorded. When it gives none, or gives the
                // DError marker, the caller's raw value is kept instead.
                _templateChanges[name] = (newValue == null || newValue == DError.Instance ? value : newValue);
                // The same change is also recorded under the short form without ".$block", as in
                // "blk.$block:x" giving "blk:x".
                if (name.IndexOf(@".$block:") > 0) { _templateChanges[name.Replace(@".$block:", ":")] = (newValue == null || newValue == DError.Instance ? value : newValue); }
                return ok;
            }
            return _paramsHolder.setValue(name, value, validate, true);
        }

        /// <summary>
        /// Gets the definition informations, of the given name, in xml field, for the base template.<br/>
        /// </summary>
        /// <param name="name">the name in xml field.</param> 
        public IFieldInfoWithContext getDefinition(String name)
        {
            return _paramsHolder.getDefinition(name);
        }

        /// <summary>
        /// Updates the block informations.
        /// </summary>
        protected bool updateBlockInfo(Newtonsoft.Json.Linq.JObject bt, IBlockInfo ct, String family, bool usable)
        {
            bool changed = false;
            changed |= JsonUtilities.updateJPropertyString(bt, "label", ct.getTranslatedName(null));
            changed |= JsonUtilities.updateJPropertyString(bt, "color", null);
            changed |= JsonUtilities.updateJPropertyString(bt, "icon", ct.getImagePath());
            changed |= JsonUtilities.updateJPropertyString(bt, "description", ct.getTranslation(ct.name() + @".description", null, null));
            changed |= JsonUtilities.updateJPropertyDouble(bt, "uiWeight", ct.getUiWeight());
            changed |= JsonUtilities.updateJPropertyString(bt, "family", family);
            // A block type may be created only if it is in the usable list and blockCanBeAdded
            // allows it.
            bool allowed = usable && blockCanBeAdded(ct);
            changed |= JsonUtilities.updateJPropertyBool(bt, "canBeCreated", allowed);
            changed |= JsonUtilities.updateJPropertyBool(bt, "enabled", true);
            changed |= JsonUtilities.updateJPropertyBool(bt, "canBeEdited", ct.isBlockTemplate() & usable);
            // Only templates that have a family, and are not block templates, may be added to a
            // template.
            changed |= JsonUtilities.updateJPropertyBool(bt, "canBeAddedToTemplate", family.Length > 0 && !ct.isBlockTemplate());
            return changed;
        }

        protected bool blockCanBeAdded(IBlockInfo ct)
        {
            bool hasFamily = ct.getBlockFamily().Length > 0;
            bool editMode = _deviceParams.getTemplateEdit() != null;
            // Outside edit mode, util blocks and templates whose canAdd expression is false cannot
            // be created.
            if (!editMode && UtilBlockHelper.isUtilBlock(ct)) { return false; }
            if (hasFamily && !editMode && ct.getCanAdd() != null && !ct.getCanAdd().getBoolValue(getDefaultMathContext())) { return false; }
            // Templates whose file names are not renumbered can exist only once. They are also
            // refused when one of their real, non-part, non-old file paths is already used by
            // another block.
            if (hasFamily && ct.getNoRenumFileNames())
            {
                List<String> usedPaths = new List<String>();
                foreach (BlockNode node in _paramsHolder.getBlocks().Values)
                {
                    if (node.getTemplate() == ct) { return false; }
                    foreach (IBlockFileInfo fileToAdd in node.getTemplate().getFiles())
                    {
                        if (!fileToAdd.getIsPart() && !fileToAdd.getIsOld())
                        { usedPaths.Add(fileToAdd.getPath()); }
                    }
                }
                foreach (IBlockFileInfo fileToAdd in ct.getFiles())
                {
                    if (!fileToAdd.getIsPart() && !fileToAdd.getIsOld() && usedPaths.Contains(fileToAdd.getPath()))
                    { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the paths, as "blockTypes.&lt;name&gt;" or "families.&lt;family&gt;", whose JSON
        /// content changed.
        /// </summary>
        protected List<String> updateFamiliesAndBlockTypes()
        {
            List<String> ret = new List<String>();
            // Create block families
            List<String> blockFamilies = new List<String>();
            IBoardInfosReader bir = getBoardsInfoReader();
            bool editMode = _deviceParams.getTemplateEdit() != null;
            if (bir != null)
            {
                List<IBlockInfo> bi = JsonConfigReader.Instance.getConfigTemplates(_templatesVariant);
                foreach (IBlockInfo bl in bi)
                {
                    bool usable = _usableTemplates.Contains(bl);
                    String name = bl.name();
                    String family = bl.getBlockFamily();
                    String logicalTName = family;
                    // Dots in a family are replaced for use as a JSON key, but the dotted logical
                    // name is kept for the field lookup below.
                    if (family.IndexOf(@".") >= 0) { family = family.Replace(@".", "_"); }
                    if (String.IsNullOrEmpty(name)) { continue; }
                    // Unique blocks get the empty family; they are listed but never grouped.
                    if (bl.isUniqueBlock()) { family = @""; }
                    Newtonsoft.Json.Linq.JObject bt = JsonUtilities.getOrCreateProperty(blockTypes, name);
                    if (!editMode && family == UtilBlockHelper.UTIL_FAMILY) { continue; }
                    bool changed = updateBlockInfo(bt, bl, family, usable);
                    if (changed) { ret.Add(@"blockTypes." + name); }
                    if (!blockFamilies.Contains(family)) { blockFamilies.Add(family); }
                    // treatedFamilies makes family attributes computed once until reset() clears
                    // it.
                    if (family.Length > 0 && !treatedFamilies.Contains(family))
                    {
                        changed = false;
                        treatedFamilies.Add(family);
                        bt = JsonUtilities.getOrCreateProperty(families, family);
                        // If the full family name has no field, the name after its first '.' is
                        // tried.
                        IFieldInfo bti = _paramsHolder.getBaseTemplate().getField(logicalTName);
                        if (bti == null && logicalTName.Contains(@"."))
                        { bti = _paramsHolder.getBaseTemplate().getField(logicalTName.Substring(logicalTName.IndexOf('.') + 1)); }
                        if (bti != null)
                        {
                            changed |= JsonUtilities.updateJPropertyString(bt, "label", bti.getTranslatedName(null));
                            changed |= JsonUtilities.updateJPropertyDouble(bt, "advanced", bti.getAdvancedLevel(null));
                            changed |= JsonUtilities.updateJPropertyDouble(bt, "uiWeight", bti.getUiWeight());
                            changed |= JsonUtilities.updateJPropertyString(bt, "color", bti.getTagS("color", null));
                            changed |= JsonUtilities.updateJPropertyString(bt, "icon", bti.gets(FView.icon, null));
                        }
                        else
                        {
                            changed |= JsonUtilities.updateJPropertyString(bt, "label", family);
                            changed |= JsonUtilities.updateJPropertyDouble(bt, "advanced", 1.0);
                            changed |= JsonUtilities.updateJPropertyDouble(bt, "uiWeight", 100.0);
                            changed |= JsonUtilities.updateJPropertyString(bt, "color", "#DDDDFF");
                            changed |= JsonUtilities.updateJPropertyString(bt, "icon", null);
                        }
                        if (changed) { ret.Add(@"families." + family); }
                    }
                }
                // Delete removed families
                foreach (Newtonsoft.Json.Linq.JProperty oldChild in families.Properties())
                {
                    bool found = false;
                    foreach (String validName in blockFamilies)
                    {
                        if (validName == oldChild.Name) { found = true; break; }
                    }
                    // Families that no longer exist are set to null rather than removed, so
                    // clients see the deletion.
                    if (!found) { oldChild.Value = Newtonsoft.Json.Linq.JValue.CreateNull(); }
                }

                // In template edit mode, the "|" block's type entry is refreshed as well, as it is
                // not in the template list.
                if (_templateChanges != null && _paramsHolder.getBlocks().ContainsKey(@"|"))
                {
                    IBlockInfo bl = _paramsHolder.getBlocks()[@"|"].getTemplate();
                    Newtonsoft.Json.Linq.JObject bt = JsonUtilities.getOrCreateProperty(blockTypes, bl.name());
                    bool changed = updateBlockInfo(bt, bl, @"", bi.Contains(bl));
                    if (changed) { ret.Add(@"blockTypes." + @"|"); }
                }
            }
            return ret;
        }

        /// <summary>
        /// Constructs new params from old params
        /// </summary>
        /// <param name="otp">
        /// Old params
        /// </param>
        /// <returns>
        /// A transaction for modifications to this new params.
        /// </returns>
        public ITransaction fromOldTemplatedParams(ITemplatedParams otp)
        {
            setTemplatesVariant(DeviceInformations.isV4(getDevice().getDeviceState().DeviceType) ? @"oldv4" : @"old");
            _bir = otp.getBoardInfosReader();
            _paramsHolder.beginTRansaction(TransactionOrigin.TranslationOrMigration);
            // The configuration is cleared and re-initialised first, so the old base template set
            // next is not overwritten by initConfig.
            clearConfiguration(true);
            _paramsHolder._dontUseIn = true; // hack to force template usage
            _paramsHolder.setBaseTemplate(otp.getParamsHolder().getBaseTemplate());
            updateFamiliesAndBlockTypes();
            Dictionary<String, String> nameChanges = new Dictionary<String, String>();
            Dictionary<String, IBlockInfo> templates = otp.getUsedTemplates();
            if (templates != null)
            {
                foreach (KeyValuePair<String, IBlockInfo> entry in templates)
                {
                    if (entry.Key.Length > 0)
                    {
                        // Blocks with an empty key, the base area, are not added; base parameters
                        // come from the base template instead.
                        String rawblockName = _paramsHolder.addBlock(entry.Value);
                        nameChanges[entry.Key] = rawblockName;
                    }
                }
            }
            // Runs after the old blocks are added, so only mandatory templates still absent get a
            // new block. Links are then updated before any value is set.
            addMissingBaseTemplates();
            _paramsHolder.updateLinks();
            IDictionary<String, object> values = otp.toDictionary();
            Newtonsoft.Json.Linq.JObject changedValues = new Newtonsoft.Json.Linq.JObject();
            foreach (KeyValuePair<String, object> entry in values)
            {
                String beginning = entry.Key;
                String newBeginning = beginning;
                // The key's last segment is stripped until a prefix ending in '.' matches a
                // migrated block name. For "a.b.c", "a.b." is tried and then "a.". Values that
                // match no migrated block are not copied.
                while (newBeginning.LastIndexOf('.') > 0)
                {
                    newBeginning = newBeginning.Substring(0, newBeginning.LastIndexOf('.'));
                    if (nameChanges.ContainsKey(newBeginning + ".")) { break; }
                }
                if (nameChanges.ContainsKey(newBeginning + "."))
                {
                    // The old block prefix is replaced by the new block name and the rest of the
                    // key is kept.
                    beginning = nameChanges[newBeginning + "."] + beginning.Substring(newBeginning.Length);
                    _paramsHolder.setValue(beginning, entry.Value, true, false);
                    if (entry.Value == null) { changedValues.Add(beginning, Newtonsoft.Json.Linq.JValue.CreateNull()); }
                    else { changedValues.Add(beginning, Newtonsoft.Json.Linq.JToken.FromObject(entry.Value)); }
                }
            }

            return _paramsHolder.commitTransaction(true);
        }

        /// <summary>
        /// true for is usable for device.
        /// </summary>
        public bool canApplyTo(IJIDevice device)
        {
            if (device == null || device.getCurrentParams() == null) { return false; }
            // The device type must match exactly, and every used template must accept the target's
            // boards and context.
            if (!device.getDeviceType().Equals(getDevice().getDeviceType())) { return false; }
            IContext context = device.getCurrentParams().getDefaultMathContext();
            foreach (IBlockInfo bt in getUsedTemplates().Values)
            {
                if (!bt.testForDevice(device.getDeviceState().getBoards(), context)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Produces the Json user interface content.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject toJson(IParamsFilter filter)
        {
            updateFamiliesAndBlockTypes();
            Newtonsoft.Json.Linq.JObject blocks = new Newtonsoft.Json.Linq.JObject();
            SortedDictionary<double, BlockNode> blos = new SortedDictionary<double, BlockNode>();
            // Blocks without a numeric uiweight get increasing weights that continue after the
            // last numeric weight seen: with weights 5, NaN, 5 in enumeration order, the results
            // are 5, then 6, then 5, which is bumped past 5 and 6 to 7. Order therefore depends on
            // the holder's block enumeration order.
            double missing = 100;
            foreach (BlockNode _node in _paramsHolder.getBlocks().Values)
            {
                double uiWeight;
                IFieldParamNode fParm = _node.getBlockInfo().getParam(@"uiweight");
                if (fParm != null)
                {
                    bool newkey = false;
                    if (Double.IsNaN(uiWeight = PHU.asDouble(fParm.getValue())))
                    { newkey = true; uiWeight = ++missing; }
                    else
                    {
                        missing = uiWeight + 1;
                    }
                    // SortedDictionary keys must be unique, so a clashing weight is moved up by
                    // steps of 1 until it is free.
                    while (blos.ContainsKey(uiWeight)) { uiWeight++; }
                    blos[uiWeight] = _node;
                    // Only generated weights are written back, so the order stays stable on later
                    // calls. Blocks lacking a uiweight parameter are not placed in blos and so
                    // never appear in "blocks".
                    if (newkey) { fParm.setValue(uiWeight); }
                }
            }
            foreach (BlockNode node in blos.Values)
            {
                // Nested template blocks are emitted by their parents, so only top-level ones are
                // added here. Empty JSON results are dropped.
                if (node.getParentTemplateBlock() == null && !ShouldOmitRadioBlockFromUi(node))
                {
                    Newtonsoft.Json.Linq.JToken n = node.toJson(filter);
                    if (n is Newtonsoft.Json.Linq.JContainer && ((Newtonsoft.Json.Linq.JContainer)n).Count > 0)
                    { blocks.Add(node.blockName(), n); }
                }
            }

            Newtonsoft.Json.Linq.JObject ret = new Newtonsoft.Json.Linq.JObject();
            if (filter.addFamilies()) { ret.Add("families", families); }
            if (filter.addBlockTypes()) { ret.Add("blockTypes", blockTypes); }
            String[] deletedGroups = filter.deletedGroups();
            // Deleted groups are sent as explicit nulls so the client removes them. A group still
            // produced above is overwritten with null.
            if (deletedGroups != null)
            {

                foreach (String deleted in deletedGroups)
                {
                    if (blocks.Property(deleted) != null)
                    {
                        blocks.Property(deleted).Value = Newtonsoft.Json.Linq.JValue.CreateNull();
                    }
                    else
                    {
                        blocks.Add(deleted, Newtonsoft.Json.Linq.JValue.CreateNull());
                    }
                }
            }
            if (blocks.Count > 0) { ret.Add("blocks", blocks); }
            return ret;
        }

        public IBoardInfosReader getBoardInfosReader()
        {
            return DeviceInformations.getBoardInfosReader();
        }

        /// <summary>
        /// Gets the created file list.
        /// </summary>
        /// <returns>the list of file names which will be created.</returns>
        public String[] getCreatedFiles()
        {
            List<String> createFiles = new List<String>();
            foreach (BlockNode bn in _paramsHolder.getBlocks().Values)
            {
                // Create empty files if necessary:
                foreach (IBlockFileInfo file in bn.getTemplate().getFiles())
                {
                    if (file.getExtraInfos() != null && file.getExtraInfos().getCreate() != null)
                    {
                        String[] createNames = file.getExtraInfos().getCreate();
                        // The {_n} placeholder is filled in only for numbered blocks; block number
                        // 0 keeps the names as written. Renumbering is applied after that.
                        if (bn.getBlockNumber() > 0)
                        {
                            createNames = new String[file.getExtraInfos().getCreate().Length];
                            for (int i = 0; i < createNames.Length; i++) { createNames[i] = file.getExtraInfos().getCreate()[i].Replace(@"{_n}", bn.getBlockNumber().ToString()); }
                        }
                        SortedList<String, String> renumFileNames = bn.getFilesRenumbered();
                        String[] createFilesArr = StringUtilities.replaceInStrings(createNames, renumFileNames);
                        createFiles.AddRange(createFilesArr);
                    }
                }
            }
            return createFiles.ToArray();
        }

        /// <summary>
        /// To files, beautifier version
        /// </summary>    
        public MemoryFile[] toFiles()
        {
            Dictionary<String, ConfigFile> configFiles = new Dictionary<String, ConfigFile>();
            List<MemoryFile> files = new List<MemoryFile>();
            SortedList<String, String> fileNamesChanges = new SortedList<String, String>();
            foreach (BlockNode bn in _paramsHolder.getBlocks().Values)
            {
                if (bn.exists())
                {
                    bn.toFiles(configFiles, fileNamesChanges);
                }
            }
            // cron commands
            toFilesTreatCrons(configFiles);
            toFilesEndTreatment(configFiles, files, fileNamesChanges);
            return files.ToArray();
        }

        private void toFilesEndTreatment(Dictionary<string, ConfigFile> configFiles, List<MemoryFile> files, SortedList<string, string> fileNamesChanges)
        {
            foreach (KeyValuePair<string, ConfigFile> entry in configFiles)
            {
                // A null config file is written as an empty file.
                if (entry.Value == null) { files.Add(new MemoryFile(entry.Key, new byte[] { })); }
                else
                    try
                    {
                        byte[] output = ConfigFile.resolveRenumFilenames(entry.Value, fileNamesChanges, false);
                        // The renum step is expected to leave content unchanged here; a difference
                        // is only logged.
                        if (!ArrayUtilities.ArrayEquals<byte>(output, entry.Value.getContent()))
                        { Console.WriteLine("BUURK : Don't like renum here !!!"); }
                        files.Add(new MemoryFile(entry.Key, output));
                    }
                    catch (Exception)
                    {
                        Console.WriteLine(@"Error in resolveRenumFilenames");
                        throw;
                    }
            }
        }

        private void toFilesTreatCrons(Dictionary<string, ConfigFile> configFiles)
        {
            // cron commands
            foreach (KeyValuePair<int, SortedList<string, Doublet<IFieldNode, String>>> entry in getBlockCrontabs())
            {
                String cronFileName = @"/system/crontab";
                // Level -1 goes to /system/crontab, 0 to /system/crontab0, 1 to /system/_crontab1
                // and 2 to /system/_crontab2.
                if (entry.Key > 0) { cronFileName = @"/system/_crontab"; }
                if (entry.Key >= 0) { cronFileName = cronFileName + entry.Key; }
                System.Text.StringBuilder crons = new System.Text.StringBuilder();
                foreach (KeyValuePair<string, Doublet<IFieldNode, String>> cmdNodeEntry in entry.Value)
                {
                    // One cron time value may hold several lines; each becomes one
                    // "time<TAB>command" row.
                    foreach (String expandedCmd in cmdNodeEntry.Value.Value.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        crons.Append(expandedCmd.Trim() + "\t" + cmdNodeEntry.Key.Trim() + "\r\n");
                    }
                }
                // Existing content of the crontab file from the blocks is kept ahead of the
                // generated rows.
                if (configFiles.ContainsKey(cronFileName) && configFiles[cronFileName] is ConfigTextFile)
                { crons.Insert(0, ((ConfigTextFile)configFiles[cronFileName]).getOriginalStringContent() + "\n"); }
                configFiles[cronFileName] = new ConfigTextFile(cronFileName, StringUtilities.string2Bytes(crons.ToString()));
            }
        }

        /// <summary>
        /// Removes a block, pay attention, only the top-level block must be specified (not mapped blocks).
        /// </summary>
        /// <param name="blockName">block name to remove.</param>
        public bool removeBlock(String blockName)
        {
            if (_templateChanges != null)
            {
                // The block itself is recorded as null so the removal is part of the template
                // changes. The block's own values and attributes are then forgotten.
                _templateChanges[blockName] = null;
                var removedKeys = new List<string>();
                foreach (var k in _templateChanges.Keys)
                {
                    // Only keys continuing with ':' or '.' belong to the block: removing "send"
                    // clears "send.x" and "send:y" but keeps "send2.x". Keys are gathered first
                    // because the dictionary cannot change during enumeration.
                    if (k.StartsWith(blockName) && k.Length > blockName.Length)
                    {
                        if (k[blockName.Length] == ':' || k[blockName.Length] == '.') { removedKeys.Add(k); }
                    }
                }
                foreach (var k in removedKeys) { _templateChanges.Remove(k); }
            }
            return _paramsHolder.removeBlock(blockName);
        }

        /// <summary>
        /// to update the build version data files.
        /// </summary>
        /// <returns>true if <c>updateBuildVersion</c></returns>
        public bool getDoTestRead() { return false; }

        /// <summary>
        /// to update the build version data files.
        /// </summary>
        /// <param name="value">if true, version data files are to be updated.</param>
        public void setDoTestRead(bool value)
        { }

        /// <summary>
        /// Gets the read test extra files, often empty, for instance mirror files.
        /// </summary>    
        public List<String> getTestReadExtraFiles()
        {
            return null;
        }

        /// <summary>
        /// Gets the read test extra result, null here.
        /// </summary>
        public List<TemplateMatchResult> getTestReadExtraResult()
        {
            return null;
        }

        /// <summary>
        /// Checks whether this loaded configuration contains a send
        /// configuration, either as imported sender.*.sender.json files or
        /// as a generated send block.
        /// </summary>
        public bool hasSendConfigFiles()
        {
            // True for imported sender files or for a block built from the "send" template.
            return _hasSendConfigFiles || hasBlockForTemplate(@"send");
        }

        /// <summary>
        /// Marks that the opened configuration contains files under
        /// /system/sender.d/*.sender.json. The GUI uses this marker to keep
        /// the existing send configuration available for display/edit.
        /// </summary>
        public void markSendConfigPresent()
        {
            _hasSendConfigFiles = true;
        }

        /// <summary>
        /// Removes the send configuration block/marker. This is used when a
        /// device does not have a modem or when the user explicitly removes
        /// SMS support.
        /// </summary>
        /// <returns>true if a send block or marker was present.</returns>
        public bool removeSendConfiguration()
        {
            bool hadConfig = _hasSendConfigFiles || hasBlockForTemplate(@"send");
            _hasSendConfigFiles = false;
            // Both the marker and any block named "send" are cleared; true if either existed
            // before.
            bool removedBlock = removeBlock(@"send");
            return hadConfig || removedBlock;
        }

        /// <summary>
        /// Gets infos.
        /// </summary>
        /// <returns>the informations for display/force/demo/read.</returns>
        public TemplatedParamsInfos getInfos()
        {
            return new TemplatedParamsInfos(this);
        }

        /// <summary>
        /// Gets the math contexts, a dictionary per configuration area/block name,
        /// the key <c>&lt;root&gt;</c> for the default context,
        /// otherwise indexed by the block name.
        /// </summary>
        public Dictionary<String, IContext> getContexts()
        {
            Dictionary<String, IContext> ctxts = new Dictionary<String, IContext>();
            // "<root>" holds the default context; a block named "<root>" would make Add throw.
            ctxts.Add(@"<root>", getDefaultMathContext());
            foreach (KeyValuePair<String, BlockNode> entry in _paramsHolder.getBlocks())
            {
                ctxts.Add(entry.Key, entry.Value.getMathContext());
            }
            return ctxts;
        }

        /// <summary>
        /// Gets the templates used, indexed by the block name.
        /// </summary>
        public Dictionary<String, IBlockInfo> getUsedTemplates()
        {
            Dictionary<String, IBlockInfo> ret = new Dictionary<String, IBlockInfo>();
            foreach (KeyValuePair<String, BlockNode> entry in _paramsHolder.getBlocks())
            {
                ret[entry.Key] = entry.Value.getTemplate();
            }
            return ret;
        }

        /// <summary>
        /// Adds a block.
        /// </summary>
        /// <returns>The config area name, in default configuration.</returns>
        public String addBlock(String blockTypeName)
        {
            return _paramsHolder.addBlock(blockTypeName);
        }

        /// <summary>
        /// Gets value stored associated with a name in xml field.
        /// </summary>
        /// <param name="name">a name in xml field.</param>
        /// <param name="returnDefault">true if the default value must be returned in case of null.</param>
        public object getValue(String name, bool returnDefault)
        {
            return _paramsHolder.getValue(name, returnDefault ? ParamReturnType.default_ : ParamReturnType.rawValue);
        }

        /// <summary>
        /// Sets parameters from a dictionary keyed by String name, with values
        /// a null value value unset the key.
        /// </summary>
        /// <param name="data">parameters data.</param>
        public void fromDictionary(IDictionary<string, object> data)
        {
            foreach (KeyValuePair<string, object> entry in data)
            {
                // Two passes: blocks named by "<block>.$block" entries are created first, so the
                // values in the second pass have somewhere to go. The block name is the key up to
                // its first '.', and "b" in the JSON gives the block type.
                if (entry.Key.EndsWith(@".$block"))
                {
                    String blockName = entry.Key.Substring(0, entry.Key.IndexOf('.'));
                    if (!_paramsHolder.getBlocks().ContainsKey(blockName))
                    {
                        Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse((String)entry.Value);
                        json.Value<int>(@"v");
                        String blockType = json.Value<String>(@"b");
                        json.Value<int>(@"n");
                        _paramsHolder.addBlock(blockType);
                    }
                }
            }
            foreach (KeyValuePair<string, object> entry in data)
            {
                // Values go in with validation on and without recording template changes, unlike
                // setValue.
                if (!entry.Key.EndsWith(@".$block")) { _paramsHolder.setValue(entry.Key, entry.Value, true, false); }
            }
        }

        /// <summary>
        /// Gets all parameters with non-null values.
        /// </summary>
        /// <returns>A dictionary with all the parameters and their values,
        /// keys are the full values separated with '.'.</returns>
        public IDictionary<string, object> toDictionary()
        {
            lock (ParamsLock)
            {
                return _paramsHolder.getAllParameters(ParamReturnType.default_);
            }
        }

        /// <summary>
        /// Gets the base template.
        /// </summary>
        public IBlockInfo getBaseTemplate()
        {
            return _paramsHolder.getBaseTemplate();
        }
    }
}
