/*
 * Holds the settings of one input or output entry, filled through the internal setters and read
 * through the public getters. An entry either carries its own values or, once links are set,
 * stands for a group of other entries. getInputs walks that link tree to collect the names of
 * input entries that pass an extern filter. getWithChildrenInfos builds a merged entry once: its
 * data ids and configuration options are the union of its own and its links', and its unset values
 * are filled in link order. getBaseName and the merged entry are cached on their first call, so
 * the setters should run before either is called.
 */
namespace com.zalrenex.wijilib.config
{
    public class InOutInfos : Infos, IInOutInfos
    {
        protected string _baseName, _unique, _periphCommand, _defaultConfigFile, _forcedConfigFile, _templateConfigFile;
        protected IInOutInfos[] _links;
        protected int[] _dataIds;
        /// <summary>
        /// All four start at -1; getWithChildrenInfos treats any value of zero or below as unset
        /// and fills it from a link.
        /// </summary>
        protected int _advancedLevel = -1, _usMaxVolt = -1, _usHertz = -1, _usMinVolt = -1;
        protected bool _needEnable, _isExtern;
        protected IConfigInfos[] _configurationOptions;
        protected int[][] _usPowerValues;
        protected IInOutInfos _parent;
        /// <summary>
        /// Cache for getWithChildrenInfos: either a new merged entry, or this same object when
        /// there are no links.
        /// </summary>
        protected InOutInfos _withChildren;

        /// <summary>
        /// Only the full name goes to the base class; every other field keeps its default of null,
        /// false or -1 until a setter runs.
        /// </summary>
        public InOutInfos(string fullName) : base(fullName)
        {

        }

        internal void setLinks(IInOutInfos[] value)
        {
            _links = value;
        }

        internal void setDataIds(int[] value)
        {
            _dataIds = value;
        }

        internal void setAdvancedLevel(int value)
        {
            _advancedLevel = value;
        }

        internal void setNeedToEnable(bool value)
        {
            _needEnable = value;
        }

        internal void setConfigurationOptions(IConfigInfos[] value)
        {
            _configurationOptions = value;
        }

        internal void setDefaultConfigFile(string value)
        {
            _defaultConfigFile = value;
        }

        /// <summary>
        /// Also replaces the default config file, so a forced file always becomes the default too.
        /// </summary>
        internal void setForcedConfigFile(string value)
        {
            _forcedConfigFile = value;
            setDefaultConfigFile(value);
        }

        internal void setTemplateConfigFile(string value)
        {
            _templateConfigFile = value;
        }

        internal void setUnique(string value)
        {
            _unique = value;
        }

        internal void setPeriphCommand(string value)
        {
            _periphCommand = value;
        }

        internal void setIsExtern(bool value)
        {
            _isExtern = value;
        }

        internal void setUsMaxVolt(int value)
        {
            _usMaxVolt = value;
        }

        internal void setUsMinVolt(int value)
        {
            _usMinVolt = value;
        }

        internal void setUsHertz(int value)
        {
            _usHertz = value;
        }

        internal void setUsPowerValues(int[][] value)
        {
            _usPowerValues = value;
        }

        /// <summary>
        /// Returns the text after the first dash of name(), or the whole name if there is no dash.
        /// For example, "a-b-c" gives "b-c". The result is cached, so a later change of name() is
        /// not reflected.
        /// </summary>
        public string getBaseName()
        {
            if (_baseName == null)
            {
                int dashIndex = name().IndexOf('-');
                if (dashIndex < 0)
                {
                    _baseName = name();
                }
                else
                { 
                    _baseName = name().Substring(dashIndex + 1);
                }
            }
            return _baseName;
        }

        public IInOutInfos[] getLinks()
        {
            return _links;
        }

        /// <summary>
        /// True whenever a links array is set, even an empty one.
        /// </summary>
        public bool IsLinkOnly()
        {
            return _links != null;
        }

        public int[] getDataIds()
        {
            return _dataIds;
        }

        public int getAdvancedLevel()
        {
            return _advancedLevel;
        }

        public bool getNeedToEnable()
        {
            return _needEnable;
        }

        public IConfigInfos[] getConfigurationOptions()
        {
            return _configurationOptions;
        }

        public string getDefaultConfigFile()
        {
            return _defaultConfigFile;
        }

        public string getForcedConfigFile()
        {
            return _forcedConfigFile;
        }

        public string getTemplateConfigFile()
        {
            return _templateConfigFile;
        }

        public string getUnique()
        {
            return _unique;
        }

        /// <summary>
        /// An entry counts as input only when it has at least one data id. A null array makes it an
        /// output, so an empty array makes it neither.
        /// </summary>
        public bool getIsInput()
        {
            return _dataIds != null && _dataIds.Length > 0;
        }

        public bool getIsOutput()
        {
            return _dataIds == null;
        }

        public bool getIsExtern()
        {
            return _isExtern;
        }

        public string getPeriphCommand()
        {
            return _periphCommand;
        }

        public int getUsMaxVolt()
        {
            return _usMaxVolt;
        }

        public int getUsMinVolt()
        {
            return _usMinVolt;
        }

        public int getUsHertz()
        {
            return _usHertz;
        }

        public int[][] getUsPowerValues()
        {
            return _usPowerValues;
        }

        /// <summary>
        /// externals = true keeps only extern inputs, and false keeps only non-extern ones. A
        /// linked entry that matches returns just its own name and skips its links. Otherwise the
        /// matching names of its links are joined in link order. For example, links A (extern
        /// input) and B (plain input) with externals = false give ["B"].
        /// </summary>
        public string[] getInputs(bool externals)
        {
            if (_links != null)
            {
                System.Collections.Generic.List<string> strs = new System.Collections.Generic.List<string>();
                if (getIsInput())
                {
                    if (externals && _isExtern)
                    {
                        return new string[] { name() };
                    }
                    if (!externals && !_isExtern)
                    {
                        return new string[] { name() };
                    }
                }
                // Null links are skipped, and each link applies the same filter recursively.
                for (int i = 0; i < _links.Length; i++)
                {
                    if (_links[i] != null)
                    {
                        strs.AddRange(_links[i].getInputs(externals));
                    }
                }
                return strs.ToArray();
            }
            // Same filter as above for an entry without links; a non-matching entry yields an
            // empty array, not null.
            if (getIsInput())
            {
                if (externals && _isExtern)
                {
                    return new string[] { name() };
                }
                if (!externals && !_isExtern)
                {
                    return new string[] { name() };
                }
            }
            return new string[0];
        }

        /// <summary>
        /// A translated value is created from name() only when a default translation manager
        /// exists; otherwise _translated stays as it was before base.getTranslatedName runs.
        /// </summary>
        public override TranslatedValue<string> getTranslatedName()
        {
            if (_translated == null)
            {
                if (BoardInfos.DefaultTranslationManager != null)
                {
                    _translated = new TranslatedValue<string>(name());
                }
            }
            return base.getTranslatedName();
        }

        public IInOutInfos getWithChildrenInfos()
        {
            // The loop body runs at most once: the links branch ends with break, and the other
            // path sets _withChildren to this.
            while (_withChildren == null)
            {
                if (_links != null)
                {
                    // The copy starts with this entry's own values, so links only fill the gaps.
                    InOutInfos inOutInfo = new InOutInfos(fullName());
                    inOutInfo.setAdvancedLevel(getAdvancedLevel());
                    inOutInfo.setDefaultConfigFile(getDefaultConfigFile());
                    // Copied as is: setForcedConfigFile would also overwrite the default just copied.
                    inOutInfo._forcedConfigFile = getForcedConfigFile();
                    inOutInfo.setIsExtern(getIsExtern());
                    inOutInfo.setNeedToEnable(getNeedToEnable());
                    inOutInfo.setPeriphCommand(getPeriphCommand());
                    inOutInfo.setTemplateConfigFile(getTemplateConfigFile());
                    inOutInfo.setUnique(getUnique());
                    inOutInfo.setUsHertz(getUsHertz());
                    inOutInfo.setUsMaxVolt(getUsMaxVolt());
                    inOutInfo.setUsMinVolt(getUsMinVolt());
                    inOutInfo.setUsPowerValues(getUsPowerValues());
                    System.Collections.Generic.List<int> nums = new System.Collections.Generic.List<int>();
                    if (_dataIds != null)
                    {
                        nums.AddRange(_dataIds);
                    }
                    System.Collections.Generic.List<IConfigInfos> configInfos = new System.Collections.Generic.List<IConfigInfos>();
                    if (_configurationOptions != null)
                    {
                        configInfos.AddRange(_configurationOptions);
                    }
                    // Each link is dereferenced here without a null check, unlike in getInputs.
                    IInOutInfos[] _links = this._links;
                    for (int i = 0; i < _links.Length; i++)
                    {
                        // Data ids and options come from the link's merged view, so they cover its
                        // whole subtree. The scalar values below are read from the link itself.
                        IInOutInfos inOutInfo1 = _links[i].getWithChildrenInfos();
                        if (inOutInfo1.getDataIds() != null)
                        {
                            int[] dataIds = inOutInfo1.getDataIds();
                            for (int j = 0; j < dataIds.Length; j++)
                            {
                                int dataId = dataIds[j];
                                // Duplicates are dropped and first-seen order is kept. For
                                // example, own ids [3] plus a link with [3, 5] give [3, 5].
                                if (!nums.Contains(dataId))
                                {
                                    nums.Add(dataId);
                                }
                            }
                        }
                        // Each check copies a link's value only while the merged one is still
                        // unset. So the first link in order with a positive or non-null value
                        // wins.
                        if (inOutInfo.getAdvancedLevel() <= 0 && _links[i].getAdvancedLevel() > 0)
                        {
                            inOutInfo.setAdvancedLevel(_links[i].getAdvancedLevel());
                        }
                        if (inOutInfo.getDefaultConfigFile() == null && _links[i].getDefaultConfigFile() != null)
                        {
                            inOutInfo.setDefaultConfigFile(_links[i].getDefaultConfigFile());
                        }
                        // setForcedConfigFile also overwrites the default. For example, with own
                        // default "a" and no forced file, a link whose forced file is "b" changes
                        // the merged default to "b".
                        if (inOutInfo.getForcedConfigFile() == null && _links[i].getForcedConfigFile() != null)
                        {
                            inOutInfo.setForcedConfigFile(_links[i].getForcedConfigFile());
                        }
                        // Boolean flags only move from false to true, so any extern link makes the
                        // merged entry extern; need-to-enable works the same way.
                        if (!inOutInfo.getIsExtern() && _links[i].getIsExtern())
                        {
                            inOutInfo.setIsExtern(_links[i].getIsExtern());
                        }
                        if (!inOutInfo.getNeedToEnable() && _links[i].getNeedToEnable())
                        {
                            inOutInfo.setNeedToEnable(_links[i].getNeedToEnable());
                        }
                        if (inOutInfo.getPeriphCommand() == null && _links[i].getPeriphCommand() != null)
                        {
                            inOutInfo.setPeriphCommand(_links[i].getPeriphCommand());
                        }
                        if (inOutInfo.getTemplateConfigFile() == null && _links[i].getTemplateConfigFile() != null)
                        {
                            inOutInfo.setTemplateConfigFile(_links[i].getTemplateConfigFile());
                        }
                        if (inOutInfo.getUnique() == null && _links[i].getUnique() != null)
                        {
                            inOutInfo.setUnique(_links[i].getUnique());
                        }
                        if (inOutInfo.getUsHertz() <= 0 && _links[i].getUsHertz() > 0)
                        {
                            inOutInfo.setUsHertz(_links[i].getUsHertz());
                        }
                        if (inOutInfo.getUsMaxVolt() <= 0 && _links[i].getUsMaxVolt() > 0)
                        {
                            inOutInfo.setUsMaxVolt(_links[i].getUsMaxVolt());
                        }
                        if (inOutInfo.getUsMinVolt() <= 0 && _links[i].getUsMinVolt() > 0)
                        {
                            inOutInfo.setUsMinVolt(_links[i].getUsMinVolt());
                        }
                        if (inOutInfo.getUsPowerValues() == null && _links[i].getUsPowerValues() != null)
                        {
                            inOutInfo.setUsPowerValues(_links[i].getUsPowerValues());
                        }
                        // Skips only the options merge for this link; its data ids and scalar
                        // values were already taken.
                        if (inOutInfo1.getConfigurationOptions() == null)
                        {
                            continue;
                        }
                        IConfigInfos[] configurationOptions = inOutInfo1.getConfigurationOptions();
                        for (int k = 0; k < configurationOptions.Length; k++)
                        {
                            IConfigInfos configInfo = configurationOptions[k];
                            // Contains relies on the options' own equality, so only equal options
                            // are dropped; order follows first appearance.
                            if (configInfos.Contains(configInfo))
                            {
                                continue;
                            }
                            configInfos.Add(configInfo);
                        }
                    }
                    // When no ids were gathered, the data ids stay null, so the merged entry
                    // reports itself as output.
                    if (nums.Count > 0)
                    {
                        inOutInfo.setDataIds(nums.ToArray());
                    }
                    // Likewise, the options stay null when nothing was gathered.
                    if (configInfos.Count > 0)
                    {
                        inOutInfo.setConfigurationOptions(configInfos.ToArray());
                    }
                    // Later calls return this same merged object; changes made afterwards to this
                    // entry or its links are not picked up.
                    _withChildren = inOutInfo;
                    break;
                }
                // Without links, the entry is already complete and serves as its own merged view.
                _withChildren = this;
            }
            return _withChildren;
        }
    }
}
