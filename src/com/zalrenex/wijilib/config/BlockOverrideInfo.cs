/*
 * Represents a block that overrides another block, the base block. It keeps its own copies of the
 * base block's fields, override values, a UI weight and links to a parent field and a parent
 * template. Setting BaseBlock copies or refreshes the fields from the base block, and most
 * getters, tests and matching then pass straight through to it. BaseBlock must therefore be set
 * before those calls, or they dereference null. Translations are looked up in a chain of resource
 * managers that is built on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using com.zalrenex.binary;
using com.zalrenex.parser;
using com.zalrenex.resource;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// This represents a specialization of a BlockInfo, overriding some of the characteristics.
    /// </summary>
    public class BlockOverrideInfo : Infos, IBlockOverrideInfo
    {

        /// <summary>
        /// Taken from the static BlockInfo.counter, which is shared with other blocks and
        /// incremented for each new instance, so ids follow creation order; CompareTo sorts on this
        /// value.
        /// </summary>
        protected int _id = BlockInfo.counter++;
        public int id() { return _id; }
        /// <summary>
        /// Keyed by field name; the pair holds the override value and whether that value is a math
        /// expression rather than a scalar.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<object, bool>> _overridesInfos = new Dictionary<string, KeyValuePair<object, bool>>();
        private Dictionary<string, IFieldInfo> _fields = new Dictionary<string, IFieldInfo>();
        private IBlockInfo _baseBlock;
        private IBlockInfo _parentTemplate;
        private FieldInfo _parentField;
        private double _uiWeight;
        protected ResourceManager[] _translationManagers;
        /// <param name="baseName">The key name</param>
        /// <param name="parentOption">The option to which the bloc will be attached</param>
        public BlockOverrideInfo(string baseName, FieldInfo parentOption) : base(baseName)
        {
            _parentField = parentOption;
        }

        public void addOverrideInfo(string name, FieldParamInfoBase element)
        {
            // A math string takes precedence over a scalar value, and null is stored when neither
            // exists; for an element with math string "x+1" and scalar 3, the entry becomes
            // ("x+1", true).
            object val =
                element.getMathString() != null ? element.getMathString() :
                element.getScalarValue() != null ? element.getScalarValue() : null;
            // Adding the same name again replaces the earlier entry.
            _overridesInfos[name] = new KeyValuePair<object, bool>(val, element.getMathString() != null);
        }
        public IBlockInfo BaseBlock
        {
            get => _baseBlock;
            // Assigning null only clears the reference and leaves the copied fields in place; a
            // non-null value copies or refreshes the fields at once.
            set
            {
                _baseBlock = value;
                if (value != null)
                {
                    updateFieldsFromBaseBlock();
                }
            }
        }

        public Dictionary<string, KeyValuePair<object, bool>> getOverridesInfos() { return _overridesInfos; }

        public IFieldInfo getParentField() { return _parentField; }
        public IBlockInfo getParentTemplate() { return _parentTemplate; }
        public void setParentTemplate(IBlockInfo containingTemplate) { _parentTemplate = containingTemplate; }


        /// <summary>
        /// These pass-through getters need BaseBlock to be set.
        /// </summary>
        public string getBlockVariant() { return BaseBlock.getBlockVariant(); }
        public string getDirectory() { return BaseBlock.getDirectory(); }
        public DateTime getLastFileChanged() { return BaseBlock.getLastFileChanged(); }
        public MathParser getMathParser() { return BaseBlock.getMathParser(); }
        public MathElement getFor() { return BaseBlock.getFor(); }
        public string getForString() { return BaseBlock.getForString(); }
        public string getBlockFamily() { return BaseBlock.getBlockFamily(); }
        public int[] getInputs() { return BaseBlock.getInputs(); }
        public string[] getOutputs() { return BaseBlock.getOutputs(); }
        /// <summary>
        /// Unlike the surrounding getters, the UI weight belongs to the override itself and is not
        /// read from the base block.
        /// </summary>
        public double getUiWeight() { return _uiWeight; }
        public void setUiWeight(double value) { _uiWeight = value; }
        public string getCron() { return BaseBlock.getCron(); }
        public int getMaxCron() { return BaseBlock.getMaxCron(); }
        public string getImagePath() { return BaseBlock.getImagePath(); }
        public object getImageObject() { return BaseBlock.getImageObject(); }
        public string getCronCommand() { return BaseBlock.getCronCommand(); }
        public string[] getOldCronCommands() { return BaseBlock.getOldCronCommands(); }
        public IAuxCron getAuxCron() { return BaseBlock.getAuxCron(); }

        /** Obtient la liste des champs contenus dans cet objet
         * \return La liste des champs
         */
        public Dictionary<string, IFieldInfo> getFields() { return _fields; }
        public List<IBlockFileInfo> getFiles() { return BaseBlock.getFiles(); }
        /// <summary>
        /// Looks only at the local copies and returns null for an unknown name rather than
        /// throwing.
        /// </summary>
        public virtual IFieldInfo getField(string name) { IFieldInfo out_ = null; return _fields.TryGetValue(name, out out_) ? out_ : null; }
        /**
         * This updates the informations with those of the concerned block
         */
        public void updateFieldsFromBaseBlock()
        {
            // The first call creates copies of the base fields bound to this block; later calls
            // refresh the existing copies with updateVirtual, so earlier FieldInfo references stay
            // valid.
            foreach (var kvp in BaseBlock.getFields())
            {
                if (!_fields.ContainsKey(kvp.Key))
                {
                    _fields[kvp.Key] = new FieldInfo((FieldInfo)kvp.Value, this);
                }
                else
                {
                    (_fields[kvp.Key] as BaseFieldInfo).updateVirtual((FieldInfo)kvp.Value);
                }
                // Fields that are never visible keep whatever group they have.
                if (_fields[kvp.Key].getIsNeverVisible())
                    continue;
                // A field without a group is placed in a group named after the parent field, so
                // _parentField must be set when such fields exist.
                if (string.IsNullOrEmpty(_fields[kvp.Key].getGroupName()))
                    ((FieldInfo)_fields[kvp.Key])
                        .set(FView.inGroup, _parentField.name());
                else
                    ((FieldInfo) _fields[kvp.Key]).set(FView.inGroup, _fields[kvp.Key].getGroupName());
            }

            // Runs only after every field copy exists and has its group, because it works on this
            // block's fields.
            BlockInfo.updateFieldsInfos(this);
        }

        public ResourceManager getResourceManager()
        {
            // The parent template's manager takes precedence over the base block's.
            return _parentTemplate != null ? _parentTemplate.getResourceManager() : BaseBlock.getResourceManager();
        }

        public List<IFieldInfo> getOtherCrons()
        {
            return BaseBlock.getOtherCrons();
        }

        public ResourceManager getGlobalResourceManager()
        {
            // The body returns on the first pass, so a non-null parent template always decides the
            // result and the loop never moves up the chain.
            for (IBlockInfo pt = _parentTemplate; pt != null; pt = (pt as BlockOverrideInfo)?.getParentTemplate())
                return _parentTemplate.getGlobalResourceManager();
            if (_baseBlock != null)
                return _baseBlock.getGlobalResourceManager();
            return null;
        }

        public virtual string getTranslation(string name, string ifNoValue, CultureInfo culture)
            => CreateArrayAndDoTranslation(name, ifNoValue, culture);

        private string CreateArrayAndDoTranslation(string name, string ifNoValue, CultureInfo culture)
        {
            // The manager array is built only when it is missing or has fewer than four entries;
            // otherwise the cached array is reused and later changes to the template or base block
            // are not seen.
            if (_translationManagers == null || _translationManagers.Length < 4)
            {
                List<ResourceManager> rms = new List<ResourceManager>();
                if (_parentTemplate != null)
                    if (_parentTemplate.getResourceManager() != null && _parentField != null)
                    {
                        // With a base block, the template's manager is filtered by the parent
                        // field name plus "." as a prefix; without one, it is used as is.
                        if (_baseBlock != null)
                            rms.Add(
                                new FilteredResourceManager(_parentTemplate.getResourceManager(), _parentField.name() + "."));
                        else
                            rms.Add(_parentTemplate.getResourceManager());
                    }

                if (_baseBlock != null && _baseBlock.getResourceManager() != null)
                    rms.Add(_baseBlock.getResourceManager());

                // The global manager is skipped if it is already in the list, so it is not
                // consulted twice.
                if (getGlobalResourceManager() != null && !rms.Contains(getGlobalResourceManager()))
                    rms.Add(getGlobalResourceManager());

                // The base translation always comes last, so the list is never empty and the next
                // check always passes.
                rms.Add(LocalDirectory.BaseTranslation);
                if (rms.Count > 0)
                    _translationManagers = rms.ToArray();
            }

            if (name == "Frame0")
                Console.Write("");
            // A null culture falls back to the default translation culture.
            if (culture == null) culture = TranslationManager.Default.Culture;
            // For a dotted name, the parent field name is first inserted after the first segment:
            // "Block.Label" with parent field "Opt" is looked up as "Block.Opt.Label".
            int position = name.IndexOf('.');
            if (position > 0 && _parentField != null)
            {
                string nom = name.Substring(0, position + 1) + _parentField.name() + "."
                     + name.Substring(position + 1);
                string res = StringUtilities.getTranslation(nom, null, culture, _translationManagers);
                if (res != null) return res;
            }
            // If that fails, the name is tried unchanged, and the global TranslationManager, with
            // ifNoValue as its fallback, is the last resort.
            var res2 = StringUtilities.getTranslation(name, null, culture, _translationManagers);
            return res2 ?? TranslationManager.Default.getTranslation(name, ifNoValue);
        }

        public virtual string getTranslatedName(CultureInfo culture)
        {
            string bName = _name;
            // Keeps only the part after the last '/', so "a/b/Name" is translated as "Name", with
            // the full name as the fallback text.
            int position = bName.LastIndexOf('/');
            if (position >= 0) bName = bName.Substring(position + 1);

            return getTranslation(bName, _name, culture);
        }

        public string getDefaultActionName() { return BaseBlock.getDefaultActionName(); }
        public IFieldInfo getDefaultAction() { return BaseBlock.getDefaultAction(); }
        public bool getForce() { return BaseBlock.getForce(); }
        public string getTestString() { return BaseBlock.getTestString(); }
        public MathElement getTest() { return BaseBlock.getTest(); }
        public string getCanAddString() { return BaseBlock.getCanAddString(); }
        public MathElement getCanAdd() { return BaseBlock.getCanAdd(); }

        public string[] getOnLoadString() { return BaseBlock.getOnLoadString(); }
        public MathElement getOnLoad() { return BaseBlock.getOnLoad(); }
        public string getValidString() { return BaseBlock.getValidString(); }
        public MathElement getValid() { return BaseBlock.getValid(); }
        public string[] getUse() { return BaseBlock.getUse(); }
        public IBlockInfo getNewBlockForOld() { return BaseBlock.getNewBlockForOld(); }
        public void addOldBlockInfos(IBlockInfo child) { BaseBlock.addOldBlockInfos(child); }
        public List<IBlockInfo> getOldBlocksInfos() { return BaseBlock.getOldBlocksInfos(); }
        public virtual IFieldInfo createList(string name, double min, double max)
        {
            // The list is built by the base block and then re-pointed at this override as its
            // template; the cast expects a FieldInfo.
            var res = BaseBlock.createList(name, min, max);
            (res as FieldInfo).setTemplate(this);
            return res;
        }

        public virtual List<TemplateMatchResult> Match(IEnumerable<ConfigFile> files, com.zalrenex.ISimpleDic dic, bool exactMatch, IContext context)
            => BaseBlock.Match(files, dic, exactMatch, context);
        public override string ToString() => "BOI " + _name + "/" + ((object)BaseBlock)?.ToString();
        public virtual string getUserText(IContext ctx, IParamsHolder paramsHolder) => BlockInfo.getUserText(this, ctx, paramsHolder, "Unknown");

        /// <summary>
        /// An override is never a template itself and holds no nested overrides.
        /// </summary>
        public bool isBlockTemplate()
        {
            return false;
        }

        public Dictionary<string, IBlockOverrideInfo> getContainedBlocksOverrides()
        {
            return null;
        }

        public bool testForDevice(DeviceBoards boards, IContext deviceContext)
        {
            return BaseBlock.testForDevice(boards, deviceContext);
        }

        public bool testFor(IContext context)
        {
            return BaseBlock.testFor(context);
        }

        public bool testTest(IContext context)
        {
            return BaseBlock.testTest(context);
        }

        public bool testUses(DeviceBoards boards)
        {
            return BaseBlock.testUses(boards);
        }

        public bool testUses(DeviceBoards boards, IContext context)
        {
            return BaseBlock.testUses(boards, context);
        }

        public bool testInputs(DeviceBoards boards)
        {
            return BaseBlock.testInputs(boards);
        }

        public bool getNoRenumFileNames() { return BaseBlock.getNoRenumFileNames(); }
        public bool isUniqueBlock() { return BaseBlock.isUniqueBlock(); }

        /// <summary>
        /// Orders blocks by creation id, not by name or content.
        /// </summary>
        public int CompareTo(IBlockInfo other) { return _id.CompareTo(other.id()); }
    }

}
