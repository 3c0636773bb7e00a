/*
 * Describes one block template and checks it against a device and its configuration files. The
 * block's data covers parsed conditions, fields, aliases, template files and translation
 * resources. Condition strings are kept raw and parsed when set, by the parser shared through
 * BaseFieldInfo, so evaluation later only needs a context. Fields arrive through addFieldsInfos
 * and are then ordered and grouped by updateFieldsInfos; updateFiles and updateFilesInfos pair
 * file descriptors with template files before Match runs. Match checks file presence in one pass
 * and fills the shared dictionary in a second. Translation lookups cache a provider chain, and the
 * directory's translation ini files are built from getTranslationStrings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.resource;
using System.Resources;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using com.zalrenex.binary;
namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Instances order by the creation id taken from the static counter, both as IComparable
    /// (CompareTo) and as IComparer (Compare), so a sort puts earlier-built blocks first.
    /// </summary>
    public class BlockInfo : Infos, IBlockInfo, IComparable<IBlockInfo>, IComparer<IBlockInfo>
    {
        #region params
        /// <summary>
        /// Shared by every instance; each construction reads the current value into _id and then
        /// increments it, so ids follow creation order starting at 0.
        /// </summary>
        public static int counter = 0;
        /// <summary>
        /// Assigned by the field initializer, so every constructor, including the chained one,
        /// takes a fresh id; Compare and CompareTo rely on it.
        /// </summary>
        protected int _id = counter++;
        protected string _templateVariant = null;
        protected string _cronCommand = null;
        protected string[] _oldCronCommands = null;
        protected string _templateType = null;
        protected System.Drawing.Image _image = null;
        protected string _imagePath = null;
        protected string _for = null;
        /// <summary>
        /// Parsed form of _for, rebuilt by setFor; null whenever the string is null or empty, which
        /// testFor treats as "no condition".
        /// </summary>
        protected MathElement _forMe = null;
        protected bool _force = false;
        protected string _test = null;
        protected MathElement _testMe = null;
        protected string[] _onload = null;
        protected MathElement _onloadMe = null;
        protected string _valid = null;
        protected MathElement _validMe = null;
        protected int[] _inputs = null;
        protected string[] _outputs = null;
        protected string[] _use = null;
        protected MathElement _useMe = null;
        protected string _cron = null;
        /// <summary>
        /// Default limit returned by getMaxCron until setMaxCron replaces it.
        /// </summary>
        protected int _maxcron = 2;
        protected AuxCron _auxCron = null;
        /// <summary>
        /// Default weight before any setUiWeight call; nothing in this class reads it besides
        /// getUiWeight.
        /// </summary>
        protected double _uiWeight = -1;
        protected string _defaultAction = null;
        protected bool _noRenumFileNames = false;
        protected Dictionary<string, IFieldInfo> _fields = new Dictionary<string, IFieldInfo>();
        /// <summary>
        /// Stays null until addFieldsInfos meets a field whose template is a BlockOverrideInfo;
        /// isBlockTemplate is simply a null test on it, keyed by the owning field's name.
        /// </summary>
        protected Dictionary<string, IBlockOverrideInfo> _blocksOverrideInTheTemplateForABlockTemplate = null;
        /// <summary>
        /// Maps an alias name to every field declaring it; a field is appended once per occurrence,
        /// so a repeated alias lists it twice.
        /// </summary>
        protected Dictionary<string, List<IFieldInfo>> _aliases = new Dictionary<string, List<IFieldInfo>>();
        protected ResourceManager _resourceManager = null;
        protected ResourceManager _gResourceManager = null;
        protected string _directory = null;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first updateLastFileChanged call with any later time
        /// always replaces it.
        /// </summary>
        protected DateTime _lasFiletChanged;
        protected Dictionary<string, IFileInfos> _fileInfos = new Dictionary<string, IFileInfos>();
        protected List<IBlockFileInfo> _files = new List<IBlockFileInfo>();
        /// <summary>
        /// addFieldsInfos resumes from this value and stores back the next free weight, so fields
        /// added over several calls keep rising weights.
        /// </summary>
        protected int _tmpWeight = 1000;//counter for keeping fields order at save time in ui in cas they're unordered in the block.
        /// <summary>
        /// Set when this instance describes an old layout of another template; Match then builds
        /// its display name from that template, and translation file generation skips this
        /// instance.
        /// </summary>
        protected IBlockInfo _newTemplateForOld = null;
        /// <summary>
        /// Old templates that point at this one, registered by their constructor through
        /// addOldBlockInfos; null until the first registration.
        /// </summary>
        protected List<IBlockInfo> _oldLinkedTemplates = null;
        /// <summary>
        /// Cache filled on the first getOtherCrons call and never rebuilt afterwards.
        /// </summary>
        protected List<IFieldInfo> _otherCrons = null;
        /// <summary>
        /// Provider chain built by getTranslation from the block, global and base resource
        /// managers; rebuilt when _resourceManager is missing from it.
        /// </summary>
        protected ITranslationProvider[] _translationManagers = null;
        protected string _canAdd = null;
        protected MathElement _canAddMe = null;
        #endregion
        /// <summary>
        /// Passes an empty name to Infos; setName fills it in later.
        /// </summary>
        public BlockInfo()
            : base(String.Empty)
        {
        }
        /// <summary>
        /// Links this old template to the new one and registers it in the new template's
        /// old-template list, so the link is known from both sides.
        /// </summary>
        public BlockInfo(IBlockInfo theNewTemplate)
            : this()
        {
            this._newTemplateForOld = theNewTemplate;
            if (this._newTemplateForOld != null)
                this._newTemplateForOld.addOldBlockInfos(this);
        }
        public bool isBlockTemplate()
        {
            // A block counts as a block template only once at least one of its fields carries a
            // BlockOverrideInfo.
            return this._blocksOverrideInTheTemplateForABlockTemplate != null;
        }
        public Dictionary<string, IBlockOverrideInfo> getContainedBlocksOverrides()
        {
            return this._blocksOverrideInTheTemplateForABlockTemplate;
        }
        public int id()
        {
            return this._id;
        }
        public void setNoRenumFileNames(bool v)
        {
            this._noRenumFileNames = v;
        }
        public bool getNoRenumFileNames()
        {
            return this._noRenumFileNames;
        }
        public string getBlockVariant()
        {
            return this._templateVariant;
        }
        public void setBlockVariant(string value)
        {
            this._templateVariant = value;
        }
        public string getDirectory()
        {
            return this._directory;
        }
        public void setDirectory(string value)
        {
            this._directory = value;
        }
        public DateTime getLastFileChanged()
        {
          return this._lasFiletChanged;
        }
        public void updateLastFileChanged(DateTime dt)
        {
            // Keeps the latest time only: an older or equal timestamp leaves the stored one
            // unchanged.
            if (dt > this._lasFiletChanged)
                _lasFiletChanged = dt;
        }
        public MathParser getMathParser()
        {
            // Every block returns the same static parser instance from BaseFieldInfo.
            return BaseFieldInfo.mathParser;
        }
        //FOR
        public MathElement getFor()
        {
            return this._forMe;
        }
        public string getForString()
        {
            return this._for;
        }
        public void setFor(string value)
        {
            // The raw string is kept for getForString; a leading '=' is skipped by starting the
            // parse at index 1, e.g. "=a>1" and "a>1" parse to the same expression.
            this._for = value;
            if (string.IsNullOrEmpty(this._for))
            {
                this._forMe = null;
                return;
            }
            else
                this._forMe = BaseFieldInfo.mathParser.parseInfix(this._for, this._for[0]=='=' ? 1 : 0);
        }
        //Aliases
        public bool hasAliases(string aliasName)
        {
            List<IFieldInfo> l;
            // False for an unknown alias and also for one mapped to a null or empty list.
            return this._aliases.TryGetValue(aliasName, out l) && l != null && l.Count > 0;
        }
        public List<IFieldInfo> getAliases(string aliasName)
        {
            List<IFieldInfo> l;
            // An unknown alias yields a new empty list that is not stored, so adding to it does
            // not register anything.
            if (!this._aliases.TryGetValue(aliasName, out l))
                l = new List<IFieldInfo>();
            return l;
        }
        public BlockInfo addAliases(IEnumerable<string> aliasNames, IFieldInfo vci)
        {
            if (aliasNames != null)
            {
                List<IFieldInfo> l;
                foreach (String alias in aliasNames)
                {
                    // Creates the list on the first use of an alias, also replacing a null entry,
                    // then appends the field; returns this for chaining.
                    if (!this._aliases.TryGetValue(alias, out l) || l == null)
                        l = this._aliases[alias] = new List<IFieldInfo>();
                    l.Add(vci);
                }
            }
            return this;
        }
        //Version
        public void setVersion(double value)
        {
            this._version = value;
        }
        public void setName(string value)
        {
            // Both the short and full name inherited from Infos are set to the same value.
            this._fullName = this._name = value;
        }
        //Type de Block
        public string getBlockFamily()
        {
            return this._templateType;
        }
        public void setBlockFamily(string value)
        {
            this._templateType = value;
        }
        public bool isUniqueBlock()
        {
            // A block is unique when it has no family or its family equals its name ignoring case,
            // e.g. name "Relay" with family "relay" is unique, family "io" is not.
            return string.IsNullOrEmpty(_templateType) || string.Equals(_name, _templateType, StringComparison.InvariantCultureIgnoreCase);
        }
        //Entrées Prises
        public int[] getInputs()
        {
            return this._inputs;
        }
        public void setInputs(int[] value)
        {
            this._inputs = value;
        }
        //Sorties disponibles
        public string[] getOutputs()
        {
            return this._outputs;
        }
        public void setOutputs(string[] value)
        {
            this._outputs = value;
        }
        //Poids dans l'interface utilisateur
        public void setUiWeight(double value)
        {
            this._uiWeight = value;
        }
        public double getUiWeight()
        {
            return this._uiWeight;
        }
        //Cron
        public string getCron()
        {
            return this._cron;
        }
        public void setCron(string value)
        {
            this._cron = value;
        }
        public int getMaxCron()
        {
            return this._maxcron;
        }
        public void setMaxCron(int value)
        {
            this._maxcron = value;
        }
        //Image
        public string getImagePath()
        {
            return this._imagePath;
        }
        public void setImagePath(string value)
        {
            this._imagePath = value;
        }
        public object getImageObject()
        {
            // Loaded lazily and cached: only a non-empty path ending in ".svg" is read, as raw
            // bytes through a memory stream into a Bitmap, and later calls return the cached
            // object; setImage replaces it directly.
            if (this._image == null && !String.IsNullOrEmpty(this._imagePath) && _imagePath.EndsWith(".svg"))
            {
                this._image = new Bitmap(new MemoryStream(File.ReadAllBytes(this._imagePath)));
           }
            return this._image;
        }
        public void setImage(System.Drawing.Image value)
        {
            this._image = value;
        }
        //CronCommand
        public string getCronCommand()
        {
            return this._cronCommand;
        }
        public void setCronCommand(string value)
        {
            this._cronCommand = value;
        }
        //_oldCronCommands
        public string[] getOldCronCommands()
        {
            return this._oldCronCommands;
        }
        public void setOldCronCommands(string[] value)
        {
            this._oldCronCommands = value;
        }
        //AuxCron
        public IAuxCron getAuxCron()
        {
            return this._auxCron;
        }
        public void setAuxCron(AuxCron value)
        {
            this._auxCron = value;
        }
        /// <summary>
        /// Holds an auxiliary cron value, the block it belongs to and a map of local events that
        /// callers fill through the returned dictionary.
        /// </summary>
        public class AuxCron : IAuxCron
        {
            protected string _value;
            protected IBlockInfo _template;
            /// <summary>
            /// Returned by reference from getLocalEvents, so callers edit this map in place.
            /// </summary>
            protected Dictionary<string, string> _localevents = new Dictionary<string, string>();
            public AuxCron(IBlockInfo parent)
            {
                _template = parent;
            }
            public IBlockInfo getTemplate()
            {
                return _template;
            }
            public string getValue()
            {
                return _value;
            }
            public void setValue(string value)
            {
                _value = value;
            }
            public Dictionary<string, string> getLocalEvents()
            {
                return _localevents;
            }
        }
        public Dictionary<string, IFieldInfo> getFields()
        {
            return this._fields;
        }

        public List<IBlockFileInfo> getFiles()
        {
            return this._files;
        }

        public IFieldInfo getField(string name)
        {
            IFieldInfo cfi;
            // Returns null for an unknown field name instead of throwing.
            return this._fields.TryGetValue(name, out cfi) ? cfi : null;
        }
        //ResourceManger
        public ResourceManager getResourceManager()
        {
            return this._resourceManager;
        }
        public void setResourceManager(ResourceManager value)
        {
            this._resourceManager = value;
        }
        public ResourceManager getGlobalResourceManager()
        {
            return this._gResourceManager;
        }
        public void setGlobalResourceManager(ResourceManager value)
        {
            this._gResourceManager = value;
        }
        public List<IFieldInfo> getOtherCrons()
        {
            // Collects action fields that have a command on the first call; fields added
            // afterwards are not seen because the cached list is returned from then on.
            if (this._otherCrons == null)
            {
                List<IFieldInfo> others = new List<IFieldInfo>();
                foreach (IFieldInfo fieldInfo in this._fields.Values)
                {
                    if (fieldInfo.getType() == ConfigType.action && fieldInfo.has(FBase.command))
                    {
                        others.Add(fieldInfo);
                    }
                }
                this._otherCrons = others;
            }
            return this._otherCrons;
        }
        protected string getTranslation(string name, string ifNoValue, CultureInfo culture, List<string> parents, string[] values)
        {
            // The chain is rebuilt when none exists yet or when the current block resource manager
            // is not among the cached entries, e.g. after setResourceManager received another
            // manager.
            if (this._translationManagers == null || (_resourceManager != null && System.Array.IndexOf(this._translationManagers, _resourceManager) < 0))
            {
                // Managers are listed as: block manager, its resolved includes, global manager,
                // its resolved includes, then LocalDirectory.BaseTranslation, which is always
                // appended last.
                List<ResourceManager> ltrs = new List<ResourceManager>();

                if (_resourceManager != null)
                {
                    ltrs.Add(_resourceManager);
                    if (_resourceManager is SimpleResourceManager)
                    {
                        // For a SimpleResourceManager the included managers it resolves are added
                        // right after it; a null result adds nothing.
                        List<SimpleResourceManager> llt = ((SimpleResourceManager)_resourceManager).resolveIncludesIfNeeded(true);
                        if (llt != null)
                            foreach (var rm in llt)
                                ltrs.Add(rm);
                    }
                }
                if (this._gResourceManager != null)
                {
                    ltrs.Add(_gResourceManager);
                    if (_gResourceManager is SimpleResourceManager)
                    {
                        List<SimpleResourceManager> llt = ((SimpleResourceManager)_gResourceManager).resolveIncludesIfNeeded(true);
                        if (llt != null)
                            foreach (var rm in llt)
                                ltrs.Add(rm);
                    }
                }
                ltrs.Add(LocalDirectory.BaseTranslation);
                this._translationManagers = TranslationProviderFromResource.fromResources(ltrs.ToArray());
            }
            string val = StringUtilities.getTranslation(name, ifNoValue, culture, _translationManagers, parents, values);
            // When the chain returns the fallback text itself, the default TranslationManager gets
            // a second try; since string equality compares values, a real translation equal to
            // ifNoValue also triggers that lookup.
            if (val == ifNoValue)
                val = TranslationManager.Default.getTranslation(name, ifNoValue);
            return val;
        }
        public string getTranslation(string name, string ifNoValue, CultureInfo culture)
        {
            return this.getTranslation(name, ifNoValue, culture, null, null);
        }
        public string getTranslatedName(CultureInfo culture)
        {
            // Only the part after the last dot is looked up and the full name is the fallback,
            // e.g. "io.Relay" is searched as "Relay" and returns "io.Relay" if nothing is found.
            string n = this._name;
            int i = n.LastIndexOf('.');
            if (i >= 0)
                n = n.Substring(i + 1);
            return getTranslation(n, this._name, culture);
        }
        public string getDefaultActionName()
        {
            return this._defaultAction;
        }
        public IFieldInfo getDefaultAction()
        {
            IFieldInfo d;
            // Null when no default action name is set or when no field has that name.
            return this._defaultAction != null && this._fields.TryGetValue(this._defaultAction, out d) ? d : null;
        }
        public void setDefaultActionName(string value)
        {
            this._defaultAction = value;
        }
        public Dictionary<string, IFileInfos> getFilesInfos()
        {
            return _fileInfos;
        }
        public void setForce(bool p)
        {
            _force = p;
        }

        public bool getForce()
        {
            return _force;
        }
        public void setTest(string p)
        {
            _test = p;
            if (string.IsNullOrEmpty(p))
            {
                this._testMe = null;
                return;
            }
            else
                this._testMe = BaseFieldInfo.mathParser.parseInfix(p, p[0] == '=' ? 1 : 0);
        }

        public string getTestString()
        {
            return _test;
        }

        public MathElement getTest()
        {
            return _testMe;
        }
        public void setCanAdd(string p)
        {
            _canAdd = p;
            if (string.IsNullOrEmpty(p))
            {
                this._canAddMe = null;
                return;
            }
            else
                this._canAddMe = BaseFieldInfo.mathParser.parseInfix(p, p[0] == '=' ? 1 : 0);
        }

        public string getCanAddString()
        {
            return _canAdd;
        }

        public MathElement getCanAdd()
        {
            return _canAddMe;
        }
        public bool testForDevice(DeviceBoards boards, IContext deviceContext)
        {
            // Conditions are checked in this order and stop at the first false: test expression,
            // for expression, required inputs, then required uses.
            return testTest(deviceContext) && testFor(deviceContext) && testInputs(boards) && testUses(boards, deviceContext);
        }
        public bool testFor(IContext context)
        {
            // No expression means the block applies; with an expression but no context the check
            // fails rather than evaluating.
            if (this.getFor() == null)
                return true;
            if (context == null)
                return false;
            return this.getFor().getValue(context).getCheckedBoolValue();
        }

        public bool testTest(IContext context)
        {
            if (this.getTest() == null)
                return true;
            if (context == null)
                return false;
            return this.getTest().getValue(context).getCheckedBoolValue();
        }

        public bool testUses(DeviceBoards boards)
        {
            return this.testUses(boards, null);
        }
        public bool testUses(DeviceBoards boards, IContext context)
        {
            // With a context, an expression set through setUse is evaluated; getUse(context) falls
            // back to the plain list when evaluation yields nothing.
            string[] reqs = this.getUse();
            if (context != null)
                reqs = this.getUse(context);
            if (reqs == null || reqs.Length == 0)
                return true;
            if (boards == null)
                return false;
            foreach (string reqItem in reqs)
            {
                string req = reqItem;
                // Null, empty and '#'-prefixed entries are ignored, so they never make the check
                // fail.
                if (!string.IsNullOrEmpty(req) && !req.StartsWith("#") )
                {
                    bool? exist = null;
                    string sActionname = null;
                    // An entry may read "id!action" or "id:action": '!' asks for the peripheral to
                    // exist (exist = true), ':' leaves existence unspecified; e.g. "3!2" gives req
                    // "3", action "2", exist true.
                    if (req.IndexOf('!') >= 0 || req.IndexOf(':') >= 0)
                    {
                        // Only the first two parts are used; in "a:b:c" the "c" is dropped.
                        string[] breqparts = req.Split(new char[] { '!', ':' });
                        exist = req.IndexOf('!') >= 0 ? (bool?)true : (bool?)null;
                        req = breqparts[0];
                        sActionname = breqparts[1];
                    }
                    int id = 0;
                    // A numeric requirement names a board port: the port must exist and expose the
                    // requested peripheral type and action.
                    if (int.TryParse(req, out id))
                    {
                        IBoardPeriph port = boards.getBoardPort(id);
                        if (port == null)
                            return false;
                        int actionNumber = -1;
                        String actionName = null;
                        // A numeric action gives an action number, any other text an action name;
                        // e.g. "5:2" asks for action 2, "5:open" for action "open", and "5:0" asks
                        // for no action since numbers up to 0 become null.
                        if (sActionname == null || !(int.TryParse(sActionname, out actionNumber)))
                            actionNumber = -1;
                        if (!string.IsNullOrEmpty(sActionname) && actionNumber == -1)
                            actionName = sActionname;
                        if (!boards.getPeriphTypes(port, null, actionNumber <= 0 ? (int?)null : actionNumber, actionName, default(bool?), exist))
                            return false;                            
                    }
                    else
                    {
                        // A non-numeric requirement is a peripheral name: at least one peripheral
                        // id must match; any action part parsed above is not used on this path.
                        int[] ids = boards.getPeriphIds(req, default(bool?), exist);
                        if (ids == null || ids.Length == 0)
                            return false;
                    }
                }
            }
            return true;
        }

        public bool testInputs(DeviceBoards boards)
        {
            int[] reqs = this.getInputs();
            if (reqs == null || reqs.Length == 0)
                return true;
            if (boards == null)
                return false;
            // Every listed input id must resolve to at least one peripheral; an empty list passes,
            // and a missing board set fails.
            foreach (int req in reqs)
            {
                int[] ids = boards.getPeriphIds(req, default(bool?), default(bool?));
                if (ids == null || ids.Length == 0)
                    return false;
            }
            return true;
        }
        public void setOnLoad(string[] p)
        {
            this._onload = p;
            // Each entry is read at index 0 to detect a leading '=', so entries must be non-empty;
            // one entry is parsed directly, several become one ArrayValueElement holding their
            // parsed forms in order.
            if (p == null || p.Length == 0)
            {
                this._onloadMe = null;
                return;
            }
            else if (p.Length == 1)
            {
                this._onloadMe = BaseFieldInfo.mathParser.parseInfix(p[0], p[0][0] == '=' ? 1 : 0);
                return;
            }
            MathElement[] mes = new MathElement[p.Length];
            for (int i = 0; i < p.Length; i++)
                mes[i] = BaseFieldInfo.mathParser.parseInfix(p[i], p[i][0] == '=' ? 1 : 0);
            this._onloadMe = new ArrayValueElement(mes);
        }
        public string[] getOnLoadString()
        {
            return this._onload;
        }
        public MathElement getOnLoad()
        {
            return this._onloadMe;
        }
        public void setValid(string p)
        {
            this._valid = p;
            if (string.IsNullOrEmpty(p))
            {
                this._validMe = null;
                return;
            }
            else
                this._validMe = BaseFieldInfo.mathParser.parseInfix(p, p[0] == '=' ? 1 : 0);
        }
        public string getValidString()
        {
            return this._valid;
        }
        public MathElement getValid()
        {
            return this._validMe;
        }

        public void setUse(string[] p)
        {
            // A single entry starting with '=' turns into an expression and the plain list is
            // cleared; any other input, e.g. {"3","relay"}, is stored as a list with no
            // expression.
            if (p != null && p.Length == 1)
            {
                bool b = string.IsNullOrEmpty(p[0]);
                if (!b && p[0].StartsWith("=", StringComparison.InvariantCultureIgnoreCase))
                {
                    this._use = null;
                    this._useMe = BaseFieldInfo.mathParser.parseInfix(p[0], 1);
                    return;
                }
            }
            this._use = p;
            this._useMe = null;
        }

        public string[] getUse()
        {
            return this._use;
        }
        
        public string[] getUse(IContext context)
        {
            // An array result gives its string elements; a scalar result is split on commas and
            // trimmed, e.g. "3, relay" gives {"3","relay"}.
            if (this._useMe != null && context != null)
            {
                try
                {
                    ValueElement val = this._useMe.getValue(context);
                    if (val != null)
                    {
                        if (val is ArrayValueElement)
                        {
                            List<string> vals = ((ArrayValueElement)val).getStringElements(context, false, true, false);
                            if (vals != null && vals.Count > 0)
                                return vals.ToArray();
                        }
                        else
                        {
                            string sval = val.getStringValue(context);
                            if (!string.IsNullOrEmpty(sval))
                            {
                                string[] vals = sval.Split(',');
                                for (int i = 0; i < vals.Length; i++)
                                    vals[i] = vals[i].Trim();
                                return vals;
                            }
                        }
                    }
                }
                catch (Exception ex) { Trace.TraceWarning("getUse: {0}", ex.Message); }
            }
            // Reached on no expression, no context, an empty result or a caught exception; after
            // setUse stored an expression this is null, which testUses treats as no requirement.
            return this._use;
        }
        public MathElement getUseExpression()
        {
            return this._useMe;
        }
        public IBlockInfo getNewBlockForOld()
        {
            return _newTemplateForOld;
        }
        public void addOldBlockInfos(IBlockInfo child)
        {
            // The list is created on first registration; the same child added twice appears twice.
            if (this._oldLinkedTemplates == null)
                this._oldLinkedTemplates = new List<IBlockInfo>();
            this._oldLinkedTemplates.Add(child);
        }
        public List<IBlockInfo> getOldBlocksInfos()
        {
            return this._oldLinkedTemplates;
        }
        /// <summary>
        /// Builds a list-type field bound to this block with the given bounds, but does not add it
        /// to the field map.
        /// </summary>
        public IFieldInfo createList(string name, double min, double max)
        {
            FieldInfo fi = new FieldInfo(name);
            fi.set(FBase.minimum, min);
            fi.set(FBase.maximum, max);
            fi.setTemplate(this);
            fi.setTypeName(BaseFieldInfo.TYPE_LIST);
            return fi;
        }
        /// <summary>
        /// Returns null when the block does not apply and otherwise one result per template file
        /// matched; values extracted from the files are written into dic along the way.
        /// </summary>
        public List<TemplateMatchResult> Match(IEnumerable<ConfigFile> files, ISimpleDic dic, bool exactMatch, IContext context)
        {
            // An old template without a name of its own is logged as "<new template
            // name>/<directory name>/".
            string name = this._newTemplateForOld != null && string.IsNullOrEmpty(this._name) ? this._newTemplateForOld.name() + "/" + Path.GetFileName(this._directory) + "/" : this._name;
            List<TemplateMatchResult> mr = new List<TemplateMatchResult>();
            bool bestMatch = false;
            bool dfee = false;
            // The index reached in the shared reading-info list marks where this block's entries
            // start, so GroupFrom can gather the entries logged afterwards under it.
            int grpId = TemplateReadingInfo.LIST.Count;
            // A block with no template files never matches.
            if (this._files.Count == 0)
                return null;
            // First pass only checks presence: dfee records that some template file concorded with
            // some configuration file, bestMatch whether the current one did.
            foreach (IBlockFileInfo tf in this._files)
            {
                // In exact mode each template file is judged on its own; otherwise an earlier
                // match carries over.
                if (exactMatch)
                    bestMatch = false;
                foreach (ConfigFile cf in files)
                {

                    if (tf.isFileConcord(cf, exactMatch, context))
                    {
                        bestMatch = true;
                        dfee = true;
                        break;
                    }
                }
                // Files guarded by an exists variable and old files never abort here; they count
                // as matched only once any file has concorded so far.
                if ((tf.getExtraInfos() != null && tf.getExtraInfos().getExists() != null) || tf.getIsOld())
                {
                    if (dfee)
                        bestMatch = true;
                }
                else
                    if (!bestMatch && exactMatch && tf.getIsPart())
                {
                    // An unmatched part file in exact mode is tolerated in the same way.
                    if (dfee)
                        bestMatch = true;
                }
                else
        if (!bestMatch && exactMatch)
                {
                    // Any other template file without a concording configuration file in exact
                    // mode rejects the whole block.
                    string log = string.Format("Template '{0}' no match for '{1}'", name, tf.getPath());
                    TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Warning, name, tf.getPath(), log));
                        ConfigFile.LOG.TraceInformation(log);
                        return null;
                }
                else
                    bestMatch = true;
            }
            // Once something concorded, each file descriptor with a template file and no exists
            // variable must also be present by path, compared ignoring case and also with "c:"
            // prefixed to the configuration path.
            if (dfee)
            foreach (var fi in this._fileInfos)
            {
                if (fi.Value.getExists() == null && fi.Value.getTemplateFile() != null)
                {
                    bool found = false;
                    foreach (ConfigFile cf in files)
                        {
                            if (string.Equals(cf.getPath(),fi.Value.fullName(),StringComparison.InvariantCultureIgnoreCase) || string.Equals("c:"+cf.getPath(), fi.Value.fullName(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        string log = string.Format("Template '{0}' need a file '{1}' that was not found", name, fi.Value.fullName());
                      TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Warning, name, fi.Value.fullName(), log));
                        ConfigFile.LOG.TraceInformation(log);
                        return null;
                    }
                }
            }
            // Nothing concorded at all: the block is logged as not present.
            if (!dfee)
            {
                string log = string.Format("Template '{0}' is not present", name);
                TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Warning, name, string.Empty, log));
                return null;
            }
            if (!bestMatch)
                ConfigFile.LOG.TraceInformation("Template '" + name + "' is present");
            bestMatch = false;
            dfee = false;
            // For indexed template files, keeps the highest indice per base path, e.g. files a.cfg
            // at indices 1, 2 and 3 give a.cfg → 3.
            Dictionary<string, int> filesIndiced = new Dictionary<string, int>();
            foreach (IBlockFileInfo tf in this._files)
            {
                int iCurrIndice = 0;
                // A file is indexed when its path with indice differs from its plain path.
                if (tf.getPathWithIndice() != tf.getPath())
                {
                    if (!filesIndiced.TryGetValue(tf.getPath(), out iCurrIndice) || iCurrIndice < tf.getIndice())
                        filesIndiced[tf.getPath()] = tf.getIndice();
                }
            }
            // Second pass performs the real matching through each template file's Match,
            // collecting results and applying the same mandatory, part, old and exists rules.
            foreach (IBlockFileInfo tf in this._files)
            {
                if (exactMatch)
                    bestMatch = false;
                bool anyFound = false;
                foreach (ConfigFile cf in files)
                {
                    // Each attempt records its own starting index so its log entry is grouped
                    // separately from the block's entry.
                    int subGrpId = TemplateReadingInfo.LIST.Count;
                    if (tf.isFileConcord(cf, exactMatch, context))
                    {                     
                            List<object> res = tf.Match(cf, dic, exactMatch, context);
                            if (res != null)
                            {                              
                                mr.Add(new TemplateMatchResult(cf, tf, res));
                                string slog = string.Format("Template '{0}' match '{1}' with '{2}' for {3} objects", name, cf.getPath(), tf.getPath(), res.Count);
                            TemplateReadingInfo.GroupFrom(subGrpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Verbose, name, tf.getPath(), slog));
                            ConfigFile.LOG.TraceInformation(slog);
                            bestMatch = true;
                                dfee = true;
                                break;
                            }
                            else
                            {
                                string log = string.Format("Template '{0}' no match '{1}' with '{2}'", name, cf.getPath(), tf.getPath());
                            TemplateReadingInfo.GroupFrom(subGrpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Info, name, tf.getPath(), log));
                            ConfigFile.LOG.TraceInformation(log);
                            // Marks that a non-empty configuration file concorded but failed to
                            // match, which later separates "present but wrong" from "absent".
                            if (cf.getContent() != null && cf.getContent().Length > 0)                        
                                anyFound = true;
                            }

                    }

                }
                // The exists variable is set to 1.0 or 0.0 from this file's outcome, but only if
                // no earlier file already set it.
                if ((tf.getExtraInfos() != null && tf.getExtraInfos().getExists() != null))
                {
                    if (!dic.has(tf.getExtraInfos().getExists()))
                        dic[tf.getExtraInfos().getExists()] = bestMatch ? 1.0 : 0.0;
                    // A mandatory file guarded by an exists variable is skipped instead of
                    // rejecting the block, whether it was found unmatched or not found.
                    if (!tf.getIsPart() && !tf.getIsOld())
                    {
                        if (anyFound && exactMatch)
                        {
                            string log = string.Format("Template '{0}' find '{1}' with exists but not matched", name, tf.getPath());
                         TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Info, name, tf.getPath(), log));
                            ConfigFile.LOG.TraceInformation(log);
                            if (dfee)
                                bestMatch = true;
                            continue;
                        }
                        else
                            if (!bestMatch && exactMatch)
                        {
                            if (dfee)
                                bestMatch = true;
                            continue;
                        }
                    }
                }
                // A mandatory file, not part and not old, that did not match in exact mode rejects
                // the whole block.
                if (!bestMatch && exactMatch)
                    if (!tf.getIsPart() && !tf.getIsOld())
                    {
                        string log = string.Format("Template '{0}' not match for mandatory '{1}'", name, tf.getPath());
                    TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Info, name, tf.getPath(),log));
                    ConfigFile.LOG.TraceInformation(log);
                        return null;
                    }
                // A part file that was present but did not match is judged by its indice against
                // the highest indice recorded for its path.
                if (!bestMatch && exactMatch && anyFound && tf.getIsPart())
                {
                    int iCurrIndice = 0;
                    // A missing entry leaves iCurrIndice at 0, so an unindexed part file counts as
                    // if it sat at indice 0.
                    if (!filesIndiced.TryGetValue(tf.getPath(), out iCurrIndice) || iCurrIndice == tf.getIndice())
                    {
                        // Tolerated when it is the last indice and marked optional, or when its
                        // indice differs from the recorded one and it has an exists variable;
                        // otherwise the block is rejected.
                        bool ok = tf.getExtraInfos() != null && tf.getIndice() == iCurrIndice && tf.getExtraInfos().getOptional();
                        if (!ok && tf.getIndice() != iCurrIndice)
                            ok = tf.getExtraInfos() != null && tf.getExtraInfos().getExists() != null;
                        if (ok)
                        {
                            if (!dic.has(tf.getExtraInfos().getExists()))
                                dic[tf.getExtraInfos().getExists()] = bestMatch ? 1.0 : 0.0;
                            if (dfee)
                                bestMatch = true;
                            continue;
                        }
                        else
                        {
                            string log = string.Format("Template '{0}' not match any indice for mandatory '{1}'", name, tf.getPath());
                        TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(System.Diagnostics.TraceLevel.Info, name, tf.getPath(),log));
                        ConfigFile.LOG.TraceInformation(log);
                            return null;
                        }
                    }
                    else
                        bestMatch = true;
                }
                else
                {
                    // A match stores -1 for its path; since no real indice equals -1, later
                    // unmatched files of that path take the tolerant branch that only sets
                    // bestMatch.
                    if (bestMatch && filesIndiced.ContainsKey(tf.getPath()))
                        filesIndiced[tf.getPath()] = -1;
                    bestMatch = true;
                }
            }
            // Because && binds tighter than ||, the block fails when nothing matched, when the
            // last file ended unmatched, or when both the dictionary and the result list are
            // empty.
            if (!dfee || !bestMatch || dic.count() == 0 && mr.Count == 0)
            {
                string log = string.Format("Template {0} did not match", _name);
            TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddWarning(name, string.Empty,log));
            return null;
            }
            // One dictionary-backed context is created lazily and reused to evaluate each field's
            // file name.
            IContext ctx = null;
            foreach (KeyValuePair<string, IFieldInfo> field in this.getFields())
            {
                if (ctx == null)
                    ctx = new DictionaryContext(dic, null);
                if (field.Value.getFileName(ctx) != null)
                    foreach (ConfigFile cf in files)
                    {
                        if (string.Equals(cf.getPath(), field.Value.getFileName(ctx), StringComparison.OrdinalIgnoreCase))
                        {
                            // Fields naming a configuration file receive its content: read-type
                            // fields as a string decoded with the 8-bit encoding, other types as
                            // the raw bytes.
                            if (field.Value.getType() == ConfigType.read)
                                dic[field.Key] = StringUtilities.get8BitEncoding().GetString(cf.getContent());
                            else
                                dic[field.Key] = cf.getContent();
                        }
                    }
            }
            string slog2 = string.Format("Template '{0}' apply", name);
        TemplateReadingInfo.GroupFrom(grpId, 0, TemplateReadingInfo.AddInfo(name, string.Empty,slog2));
        return mr;
        }
        public override string ToString()
        {
            return "Block : " + _name;
        }
        /// <summary>
        /// Builds a case-sensitive ini with one unnamed section listing every translatable key with
        /// an empty value: "$" keys for labels, "#" keys for states.
        /// </summary>
        public IniParser getTranslationStrings()
        {
            IniParser ret = new IniParser();
            ret.CaseSensitive = true;
            ret.Sections[""] = new IniSection(ret, "");
            // The block name plus its "/__description" and "/__help" keys come first; when name()
            // is empty the first key is "", which updateTranslationFiles detects.
            ret.Sections[""].setValue( name(),"",false);
            ret.Sections[""].setValue("#" + _name + "/__description", "", false);
            ret.Sections[""].setValue("#" + _name + "/__help", "", false);
            foreach (var item in this.getFields())
            {
                if (!item.Value.getIsNeverVisible())
                {
                    ret.Sections[""]["$" + item.Key] = "";
                    if (item.Value.has(FView.postText))
                        ret.Sections[""]["$" + item.Key + "/__postText"] = "";
                    if (item.Value.has(FView.preText))
                        ret.Sections[""]["$" + item.Key + "/__postText"] = "";
                    // Nullable fields get null and not-null state keys; otherwise checkbox fields
                    // get checked and not-checked keys.
                    if (item.Value.has(FBase.nullable))
                    {
                       
                            ret.Sections[""]["#" + item.Key + "/__null"] = "";
                            ret.Sections[""]["#" + item.Key + "/__not_null"] = "";
               
                    }
                    else if (item.Value.getType() == ConfigType.checkX)
                    {
                        ret.Sections[""]["#" + item.Key + "/__checked"] = "";
                        ret.Sections[""]["#" + item.Key + "/__not_checked"] = "";
                    }
                    // Enumerations shown neither as switch nor as button get one key per value,
                    // e.g. field "mode" with values 1 and 2 gives "$__mode_1" = "1" and
                    // "$__mode_2" = "2".
                    if (item.Value.has(FBase.enumeration) && item.Value.getControlType() != UIParamsInfo.CONTROLTYPE_SWITCH && item.Value.getControlType() != UIParamsInfo.CONTROLTYPE_BUTTON)
                    {
                        bool used = false;
                        try
                        {
                            // Values are requested with a null context; an exception here is
                            // swallowed and treated like no values.
                            object[] ev = item.Value.getEnumValues(null);
                            if (ev != null && ev.Length > 0)
                                foreach (object o in ev)
                                    if (o != null)
                                    {
                                        used = true;
                                        ret.Sections[""][string.Format(CultureInfo.InvariantCulture, "$__{0}_{1}", item.Key, o).Trim()] = string.Format("{0}", o);
                                    }
                        }
                        catch { }
                        // Without any usable value a single "/__enum" key stands in for the
                        // enumeration.
                        if (!used)
                            ret.Sections[""]["$" + item.Key + "/__enum"] = "";
                    }
                    // Checkbox-list entries contribute the text before their first '/', e.g.
                    // "on/Switched on" gives "$__ml_on"; entries without '/' are used whole.
                    if (item.Value.getType() == ConfigType.list_checkbox && item.Value.getExtraInfos(null) != null)
                        foreach (string listValue in item.Value.getExtraInfos(null))
                        {
                            int cspi = listValue.IndexOf('/');
                            if (cspi > 0)
                                ret.Sections[""]["$__ml_" + listValue.Substring(0, cspi).Trim()] = "";
                            else
                                ret.Sections[""]["$__ml_" + listValue] = "";
                        }
                    // A group name gets a label key of its own even when the group field does not
                    // exist.
                    if (!string.IsNullOrEmpty(item.Value.getGroupName()))
                        ret.Sections[""]["$" + item.Value.getGroupName()] = "";

                }
            }
            return ret;
        }
        public void generateTranslationFiles(string[] langs, bool outputOptionals)
        {
            // Old templates write nothing; otherwise the same content is written to
            // strings.<lang>.ini for each language, overwriting existing files.
            if (this._newTemplateForOld == null)
            {
                var f = this.getTranslationStrings();
                bool b = outputOptionals;
                if (!b)
                {
                    f.AllowLineComments = false;
                }
                foreach (var v in langs)
                {
                    File.WriteAllText(Path.Combine(_directory, "strings." + v + ".ini"), f.ToString());
                }
            }
        }
        /// <summary>
        /// An entry ending in '.' matches by prefix without the dot, e.g. "ui." matches "ui.x" and
        /// also "uix"; other entries match exactly and case-sensitively. A null array matches
        /// nothing.
        /// </summary>
        public bool isInArray(string val, string[] array)
        {
            if (array == null)
                return false;
            foreach (string check in array)
            {
                if (check.EndsWith(".") && val.StartsWith(check.Substring(0, check.Length - 1)))
                    return true;
                else if (val.Equals(check))
                    return true;

            }
            return false;
        }
        /// <summary>
        /// Merges the keys of getTranslationStrings into each language file: unknown local keys may
        /// be commented out, missing template keys are appended, and a file is rewritten only when
        /// something changed.
        /// </summary>
        public void updateTranslationFiles(string[] langs, bool outputOptionals, bool commentNotUsed, bool create)
        {
            // Without a language list the languages come from the existing strings*.ini files in
            // the directory.
            if (this._newTemplateForOld == null && langs == null)
            {
                var files = Directory.GetFiles(this._directory, "strings*.ini");
                var arlangs = new List<string>();
                foreach (var fil in files)
                {
                    // Substring(8) drops the "strings." prefix of the names written below
                    // ("strings." + lng + ".ini"): "strings.fr.ini" gives "fr", "strings..ini" "".
                    var l = Path.GetFileNameWithoutExtension(fil).Substring(8);
                    if (!arlangs.Contains(l))
                        arlangs.Add(l);
                }
                // The neutral language "" is always included, so strings..ini is handled too.
                if (!arlangs.Contains(""))
                    arlangs.Add("");
                langs = arlangs.ToArray();
            }
            // Nothing is done for old templates or when no language remains.
            if (this._newTemplateForOld == null && langs != null && langs.Length > 0)
            {
                var tr = this.getTranslationStrings();
                var section = tr == null ? null : tr.getSection("");
                if (section != null)
                {
                    // An empty block name produced an "" key: in that case the three block-level
                    // keys are removed and commenting-out and optionals are turned off.
                    if (section.Keys.ContainsKey(""))
                    {
                        commentNotUsed = false;
                        outputOptionals = false;
                        section.deleteValue("");
                        section.deleteValue("#"+ this._name + "/__description");
                        section.deleteValue("#" + this._name + "/__help");
                    }
                    List<string> existingPrefixes = new List<string>();
                    Dictionary<string, string> alias = new Dictionary<string, string>();
                    foreach (var kv in section.Keys.Keys)
                    {
                        if (kv.EndsWith("/*"))
                            existingPrefixes.Add(kv.Substring(0, kv.Length - 3));
                        string kl = kv.ToLowerInvariant();
                        string alval = null;
                        if (alias.TryGetValue(kl, out alval))
                            alias[kl] = alias[kl] + ";" + kv;
                        else
                            alias[kl] = kv;
                    }
                    foreach (var lng in langs)
                    {
                        string tfile = Path.Combine(_directory, "strings." + lng + ".ini");
                        if (File.Exists(tfile))
                        {
                            IniParser locTranslMan = new IniParser() { AllowLineComments = false };
                            locTranslMan.ReadIniFile(tfile, false);
                            // An empty language file has no section yet: its keys start from an empty one.
                            IniSection locTransl = locTranslMan.getSection("") ?? new IniSection(locTranslMan, "");
                            string[] ignore = null;
                            // The section's leading comment lists names to leave untouched,
                            // separated by ';'; comment characters are stripped from the front of
                            // the first item and every item is trimmed.
                            if (!string.IsNullOrEmpty(locTransl.CommentBefore))
                            {
                                ignore = locTransl.CommentBefore.Split(';');
                                //just first line for comment char removal and trim elements                               
                                int j = 0;
                                while (j < ignore[0].Length && Array.IndexOf<char>(IniParser._commentChars, ignore[0][j]) >= 0)
                                {
                                    j++;
                                }
                                if (j > 0)
                                    ignore[0] = ignore[0].Substring(j);
                                j = 0;
                                while (j < ignore.Length)
                                {
                                    ignore[j] = ignore[j].Trim();
                                    j++;
                                }
                            }                            
                            // Names already handled for this file; template keys not in it are the
                            // ones appended below.
                            List<string> considered = new List<string>();
                            bool edited = false;
                            if (locTransl != null)
                                foreach (var locTag in locTransl.Keys)
                                {
                                    // Ignored names are kept as they are and never added or
                                    // commented out.
                                    if (isInArray(locTag.Value.Name, ignore))
                                    {                                        
                                        considered.Add(locTag.Value.Name);
                                    }
                                    else if (!section.Keys.ContainsKey(locTag.Value.Name))
                                    {
                                        string existingPrefix = null;
                                        foreach (string lp in existingPrefixes)
                                            if (locTag.Value.Name.StartsWith(lp))
                                            {
                                                existingPrefix = lp;
                                                break;
                                            }
                                        if (existingPrefix == null)
                                        {
                                            // With commentNotUsed, an uncommented "$" or "#" key
                                            // unknown to the template is commented out, unless its
                                            // data tag still appears as a "/tag" suffix of a
                                            // template "$" key.
                                            if (commentNotUsed && (locTag.Key.StartsWith("$") || locTag.Key.StartsWith("#")) && !locTag.Value.Commented)
                                            {
                                                // A "$" name of at least 8 characters carries,
                                                // after them, the data tag that is looked up as a
                                                // "/tag" suffix among the template keys; a shorter
                                                // one has none and is commented out.
                                                string datTag = locTag.Value.Name.StartsWith("$") && locTag.Value.Name.Length >= 8 ? locTag.Value.Name.Substring(8) : null;
                                                if (datTag != null)
                                                {
                                                    foreach (var lt in section.Keys)
                                                    {
                                                        if (lt.Value.Name.EndsWith("/" + datTag) && lt.Value.Name.StartsWith("$"))
                                                        {
                                                            datTag = null;
                                                            break;
                                                        }
                                                    }
                                                    if (datTag == null)
                                                    {
                                                        considered.Add(locTag.Value.Name);
                                                        continue;
                                                    }
                                                }

                                                // Commenting out marks the file as changed; the case
                                                // variants found in the template are written as the
                                                // entry's leading comment and count as handled.
                                                edited = true;
                                                locTag.Value.Commented = true;
                                                string alivals = null;
                                                if (alias.TryGetValue(locTag.Key.ToLowerInvariant(), out alivals))
                                                {
                                                    locTag.Value.CommentBefore = ";" + alivals;
                                                    considered.AddRange(alivals.Split(';'));
                                                }
                                            }
                                        }
                                        else
                                            considered.Add(existingPrefix + "/*");
                                    }
                                    else
                                        considered.Add(locTag.Value.Name);
                                }
                            // Every template key not yet handled is a candidate for adding to the
                            // file, commented optionals only when outputOptionals is set.
                            foreach (var locTag in section.Keys)
                            {
                                if (!considered.Contains(locTag.Value.Name))
                                {
                                    if (outputOptionals || !locTag.Value.Commented)
                                        if (!isInArray(locTag.Value.Name, ignore))
                                        {
                                            // A key like "$io.relay/label" is skipped when
                                            // "$io.label" is already handled: the part before the
                                            // last dot plus the part after the last slash.
                                            int locSl = locTag.Value.Name.LastIndexOf('/');
                                            if (locSl > 0)
                                            {
                                                int locDt = locTag.Value.Name.LastIndexOf('.');
                                                if (locDt > 0 && considered.Contains(locTag.Value.Name.Substring(0, locDt) + "." + locTag.Value.Name.Substring(locSl + 1).Trim()))
                                                    continue;
                                            }
                                            if (!considered.Contains(locTag.Value.Name.Trim()))
                                            {
                                                // The key is added only when the global resource
                                                // manager has no string for it; "" uses the
                                                // invariant culture, any other name is read as an
                                                // IETF tag such as "fr".
                                                if (this._gResourceManager.GetString(locTag.Value.Name, lng == "" ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfoByIetfLanguageTag(lng)) == null)
                                                {
                                                    locTransl.setValue(locTag.Value.Name, locTag.Value.Value, locTag.Value.Commented);
                                                    edited = true;
                                                }
                                            }
                                        }
                                }

                            }

                            // The previous file is kept as a single .bak copy, replacing an older
                            // backup, before the merged section is written.
                            if (edited)
                            {
                                if (File.Exists(tfile + ".bak"))
                                    File.Delete(tfile + ".bak");
                                File.Move(tfile, tfile + ".bak");

                                File.WriteAllText(Path.Combine(this._directory, "strings." + lng + ".ini"), locTransl.ToString());
                            }

                        }
                        else if (create)
                        {
                            // With create set, a missing language file is written from the full
                            // template string list.
                            File.WriteAllText(Path.Combine(_directory, "strings." + lng + ".ini"), tr.ToString());
                        }
                    }
                }
            }
        }

        public string getUserText(IContext ctx, IParamsHolder paramsHolder)
        {
            return getUserText(this, ctx, paramsHolder, "userText");
        }
        /// <summary>
        /// Returns null when the text is missing, empty, fails to parse or format, or formats to an
        /// empty string; exceptions are swallowed.
        /// </summary>
        public static string getUserText(IBlockInfo template, IContext ctx,  IParamsHolder paramsHolder, string textName)
        {

            // The text is looked up in the default culture and parsed as an expression whose
            // string value is the format pattern.
            string stext = template.getTranslation(textName, "", TranslationManager.Default.Culture);
            if (!string.IsNullOrEmpty(stext))
            {
                try
                {
                    MathElement utm = template.getMathParser().parseInfix(stext, 0);
                    if (utm != null)
                    {
                        // Placeholder names found in the pattern become the variables to fill,
                        // each read from the context.
                        var fi = HaackFormatter.SplitFormat(utm.getStringValue(ctx));
                        ISimpleDic vars = HaackFormatter.getFormatDictionary(fi);
                        if (vars != null && vars.count() > 0 && fi != null)
                        {
                            foreach (string s in new List<string>(vars.keys()))
                            {
                                IFieldInfo paramDesc = null;
                                object v = null;
                                var ovv = ctx.getValue(s);
                                // The field description comes from the template first, then from
                                // the holder's old definitions.
                                if (!template.getFields().TryGetValue(s, out paramDesc))
                                    paramDesc = paramsHolder.getDefinitionOld(s);
                                // Fields held as doubles pass a numeric value and others a string;
                                // the field's user-text conversion replaces the variable only when
                                // it returns non-null.
                                if (paramDesc != null && paramDesc.isInDouble())
                                    v = ovv.getDoubleValue(ctx);
                                else
                                    v = ovv.getStringValue(ctx);
                                var fv = paramDesc == null ? null : paramDesc.getElementValueForUserText(v);
                                if (fv != null)
                                    vars.set(s, fv);
                            }
                            // Formatting uses UnixTimeFormatter for the values it is given.
                            var ret = HaackFormatter.HaackFormat(fi, vars, UnixTimeFormatter.instance);
                            if (!string.IsNullOrEmpty(ret))
                                return ret;
                        }
                    }
                }
                catch { }
            }
            return null;
        }
        /// <summary>
        /// Each element of cis is cast to FieldInfo by the loop, so every element must be one; a
        /// field with an existing name replaces the earlier one.
        /// </summary>
        public static int addFieldsInfos(IBlockInfo ct, List<IBaseFieldInfo> cis, int beginAt = 0)
        {
            int tmpWeight = beginAt;
            foreach (FieldInfo fi in cis)
            {
                ct.getFields()[fi.name()] = fi;
                // A field carrying a block override is linked to this block as parent and, on a
                // BlockInfo, registered under the field name; any other field gets this block as
                // its template.
                if (fi.getTemplate() is BlockOverrideInfo)
                {
                    ((BlockOverrideInfo)(fi.getTemplate())).setParentTemplate(ct);
                    if (ct is BlockInfo)
                    {
                        if (((BlockInfo)ct)._blocksOverrideInTheTemplateForABlockTemplate == null)
                            ((BlockInfo)ct)._blocksOverrideInTheTemplateForABlockTemplate = new Dictionary<string, IBlockOverrideInfo>();
                        ((BlockInfo)ct)._blocksOverrideInTheTemplateForABlockTemplate[fi.name()] = (BlockOverrideInfo)fi.getTemplate();
                    }
                }
                else
                    fi.setTemplate(ct);
                // On an override block each field parameter is registered as "field:type" and each
                // tag as "field:tags.key".
                if (ct is BlockOverrideInfo)
                {
                    foreach (var kv in fi.map())
                        ((BlockOverrideInfo)ct).addOverrideInfo(fi.name() + ":" + kv.Value.type(), kv.Value);
                    if (fi.hasTags())
                        foreach (KeyValuePair<string, FieldParamInfoObject> kv in fi.getTags())
                            ((BlockOverrideInfo)ct).addOverrideInfo(fi.name() + ":tags." + kv.Key, kv.Value);
                }

                if (ct is BlockInfo)
                    ((BlockInfo)ct).addAliases(fi.getAliases(), fi);
                // Unweighted fields get consecutive weights, e.g. starting at 1000 three such
                // fields get 1000, 1001 and 1002 and 1003 is returned; starting at 0 assigns none
                // and returns 0.
                if (tmpWeight > 0 && !fi.has(FView.uiWeight) && !(ct is BlockOverrideInfo))
                    fi.set(FView.uiWeight, tmpWeight++);
                // A field of a plain block with no type gets the generic type, with a trace
                // warning.
                if ((ct is BlockInfo) && string.IsNullOrEmpty(fi.getTypeName()))
                {
                    Trace.TraceWarning("Block '{0}' field '{1}' does not have defined type in '{2}'", ct.name(), fi.name(), ct.getDirectory());
                    fi.setTypeName(BaseFieldInfo.TYPE_GENERIC);
                }
            }
            return tmpWeight;
        }
        public void addFieldsInfos(List<IBaseFieldInfo> cis)
        {
            this._tmpWeight = addFieldsInfos(this, cis, this._tmpWeight);
        }
        public void updateFieldsInfos()
        {
            updateFieldsInfos(this);
        }
        public static SortedDictionary<double, FieldInfo> updateFieldsInfos(IBlockInfo ct)
        {
            // A hidden "__pseudoGroup" group field is added once if missing.
            if (ct.getField("__pseudoGroup") == null)
            {
                FieldInfo ib = new FieldInfo("__pseudoGroup");
                ib.set(FView.visible, false);
                ib.setTypeName(BaseFieldInfo.TYPE_GROUP);
                ib.setTemplate(ct);
                ct.getFields()["__pseudoGroup"] = ib;
            }
            SortedDictionary<double, FieldInfo> sortedElements = new SortedDictionary<double, FieldInfo>();
            foreach (FieldInfo fi in ct.getFields().Values)
            {
                fi.updateFromType();
                // Fields whose weight reads as NaN are left out of the ordering and of the
                // grouping below.
                double d = fi.getd(FView.uiWeight, null);
                if (double.IsNaN(d))
                    continue;
                // Equal weights are nudged apart, e.g. two fields at 5 end up at 5 and 5.00001, so
                // no field overwrites another in the sorted map.
                while (sortedElements.ContainsKey(d))
                    d += 0.00001;
                sortedElements[d] = fi;

            }
            updateFieldGroups(ct, sortedElements);
            return sortedElements;
        }
        /// <summary>
        /// Builds group paths from the fields' group names, creates label group fields for every
        /// path segment with no group field yet, then derives each group's advanced level and
        /// visibility from its members.
        /// </summary>
        protected static void updateFieldGroups(IBlockInfo ct, SortedDictionary<double, FieldInfo> sortedElements)
        {
            // parents maps a field name to its group path, groups maps a full path to its members
            // in reverse ordinal order, and missingGroups maps a path with no group field to the
            // weight it should get.
            Dictionary<string, string> parents = new Dictionary<string, string>();
            SortedDictionary<string, List<FieldInfo>> groups = new SortedDictionary<string, List<FieldInfo>>(StringUtilities.OrdinalReverseComparer);
            SortedDictionary<string, double> missingGroups = new SortedDictionary<string, double>();
            string fullNameBlock = null;
            // In an override block the parent field's name is a root path with no parent.
            if (ct is BlockOverrideInfo)
            {
                fullNameBlock = ((BlockOverrideInfo)ct).getParentField().name();
                parents.Add(fullNameBlock, "");

            }
            foreach (KeyValuePair<double, FieldInfo> fi in sortedElements)
            {
                // Created groups sort just before their first member: 0.0001 below it, each deeper
                // segment 0.000001 further.
                double di = fi.Key - 0.0001;
                string grp = fi.Value.getGroupName();
                if (!string.IsNullOrEmpty(grp))
                {
                    // Group names containing GROUP_SEP are skipped entirely.
                    if (!grp.Contains(UIParamsInfo.GROUP_SEP))
                    {
                        string[] arGP = grp.Split('/');
                        string pg;
                        // A group whose first segment is itself nested gets its parent path in
                        // front, e.g. "b" with "b" inside "a" becomes "a/b".
                        if (parents.TryGetValue(arGP[0], out pg) && !string.IsNullOrEmpty(pg))
                        {
                            grp = pg + "/" + grp;
                            arGP = grp.Split('/');
                        }
                        parents[fi.Value.name()] = grp;
                        List<FieldInfo> sub;
                        if (!groups.TryGetValue(grp, out sub))
                            groups[grp] = sub = new List<FieldInfo>();
                        sub.Add(fi.Value);
                        string sp = "";
                        // Walks each prefix of the path, e.g. "a/b" checks "a" then "a/b"; a
                        // prefix exists when its last segment is known with the preceding prefix
                        // as parent and is a group field or the override's parent field.
                        for (int i = 0; i < arGP.Length; i++)
                        {
                            string dupStr = sp;
                            if (i > 0)
                                dupStr += "/";
                            dupStr += arGP[i];
                            string parent;
                            bool hasParent = false;
                            if (parents.TryGetValue(arGP[i], out parent))
                            {
                                if (parent == sp && (fullNameBlock == dupStr || ct.getFields()[arGP[i]].getIsGroup()))
                                {
                                    hasParent = true;
                                }
                                else
                                    hasParent = false;
                            }
                            // Only the first sighting of a missing path keeps its weight.
                            if (!hasParent && !missingGroups.ContainsKey(dupStr))
                            {
                                missingGroups[dupStr] = di;
                            }
                            sp = dupStr;
                            di += 0.000001;
                        }
                    }
                }
                else if (fi.Value.getIsGroup())
                    parents[fi.Value.name()] = "";
            }
            int missCount = 0;
            SortedDictionary<string, string> renameGrp = new SortedDictionary<string, string>();
            // Paths are processed in sorted order, so a prefix such as "a" is created before "a/b"
            // and its renaming is known in time.
            foreach (var v in missingGroups)
            {
                if (!parents.ContainsKey(v.Key))
                {
                    string[] ms = v.Key.Split('/');
                    string n = ms[ms.Length - 1];
                    string pr = "";
                    if (ms.Length > 1)
                        pr = string.Join("/", ms, 0, ms.Length - 1);
                    string fullParent = pr;
                    string mapVal;
                    // A renamed parent replaces the parent path and its segments.
                    if (renameGrp.TryGetValue(pr, out mapVal))
                    {
                        pr = mapVal;
                        ms = pr.Split('/');
                    }
                    string translName = n;
                    // A name already taken by a field is replaced by AUTOGROUPPREFIX, a running
                    // number, AUTOGROUPPREFIX and the name; the mapping lets children and members
                    // follow the new name.
                    if (ct.getFields().ContainsKey(n))

                        renameGrp[v.Key] = (pr.Length > 0 ? pr + "/" : "") + (n = UIParamsInfo.AUTOGROUPPREFIX + (missCount++).ToString() + UIParamsInfo.AUTOGROUPPREFIX + n);
                    FieldInfo gi = new FieldInfo(n);
                    // Renamed groups get a label built from AUTOGROUPPREFIX_NAME and the last
                    // parent segment.
                    if (n != translName)
                        gi.setLabel( UIParamsInfo.AUTOGROUPPREFIX_NAME + ms[ms.Length - 1]);
                    gi.setTypeName(BaseFieldInfo.TYPE_GROUP);
                    gi.set(FView.controlType, UIParamsInfo.CONTROLTYPE_LABEL);
                    gi.set(FView.isGroup, true);
                    // A nested group is placed in its direct parent group and recorded with its
                    // parent path.
                    if (ms.Length > 1)
                    {
                        gi.set(FView.inGroup, ms[ms.Length - 2]);
                        parents[n] = pr;
                    }
                    gi.set(FView.uiWeight, v.Value);
                    ct.getFields()[n] = gi;
                    gi.setTemplate(ct);
                    gi.updateFromType();
                    if (!string.IsNullOrEmpty(fullParent))
                    {
                        List<FieldInfo> sub;
                        if (!groups.TryGetValue(fullParent, out sub))
                            groups[fullParent] = sub = new List<FieldInfo>();
                        sub.Add(gi);
                    }
                }
            }
            // For each group, the members decide its advanced level and visibility; members of a
            // renamed group are moved to the new name.
            foreach (var kv in groups)
            {
                string mGrpName = null;
                renameGrp.TryGetValue(kv.Key, out mGrpName);
                if (mGrpName != null)
                {
                    string[] ms = mGrpName.Split('/');
                    mGrpName = ms[ms.Length - 1];
                }
                // Starts above any usual level, so when every member is statically hidden m stays
                // 1000 and the group gets advanced level 1000.
                int m = 1000;
                bool has0 = false;
                string setMore = "";
                foreach (FieldInfo fi in kv.Value)
                {
                    bool sav = false;
                    // Expression visibilities are ORed into setMore; a static true sets has0, a
                    // static false excludes the member from the level minimum.
                    FieldParamInfoBase fp = fi.find(FView.visible);
                    if (fp != null)
                    {
                        if (fp.getMathElement() != null)
                        {                                                       
                            if (setMore.Length > 0)
                                setMore += " || ";
                            setMore += "("+fp.getMathString() + ")";
                        }
                        else if (fp is FieldParamInfoBool)
                        {
                            if (((FieldParamInfoBool)fp).value(null))
                                has0 = true;
                            else
                                sav = true;
                        }
                    }
                    if (!sav && fi.getAdvancedLevel(null) < m)
                        m = fi.getAdvancedLevel(null);
                    if (mGrpName != null)
                        fi.set(FView.inGroup, mGrpName, false, false);
                }
                // Only label group fields are changed: advanced takes m when positive, and with no
                // statically visible member and no visibility expression, visible becomes
                // "!(setMore)" or plain false; errors such as a missing group field are swallowed.
                if (m > 0 || !has0)
                {
                    if (mGrpName == null)
                    {
                        string[] ms = kv.Key.Split('/');
                        mGrpName = ms[ms.Length - 1];
                    }
                    try
                    {
                        FieldInfo gp = (FieldInfo)ct.getFields()[mGrpName];
                        if (gp.getControlType() == UIParamsInfo.CONTROLTYPE_LABEL)
                        {
                            if (m > 0)
                                gp.set(FView.advanced, m);

                            if (!has0 && gp.find(FView.visible).getMathElement()==null)
                                if (setMore.Length > 0)
                                    gp.setb(FView.visible, "!(" + setMore + ")", true);
                                else
                                    gp.set(FView.visible, false);

                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }
        /// <summary>
        /// New descriptors are stored under their full name, existing entries are kept, and every
        /// descriptor passed in is re-parented to this block.
        /// </summary>
        public void updateFiles(List<IFileInfos> fis)
        {
            if (fis != null)
                foreach (IFileInfos cfi in fis)
                {
                    if (!this.getFilesInfos().ContainsKey(cfi.fullName()))
                        this.getFilesInfos()[cfi.fullName()] = (FileInfos)cfi;
                    if (((FileInfos)cfi).getTemplate() != this)
                        ((FileInfos)cfi).setTemplate(this);
                }
            // Each stored descriptor is attached to the first template file whose path with indice
            // equals its key ignoring case.
            foreach (var kv in this.getFilesInfos())
            {
                foreach (var fil in this.getFiles())
                {
                    if (string.Equals(fil.getPathWithIndice(), kv.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ((TemplateFile)fil).setExtraInfos(kv.Value);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Template files without a descriptor get a new one keyed by its full name.
        /// </summary>
        public void updateFilesInfos()
        {
            foreach (IBlockFileInfo cfs in this.getFiles())
            {
                if (cfs.getExtraInfos() == null)
                {
                    FileInfos fis = new FileInfos(cfs.getPath());
                    fis.setTemplate(this);
                    this.getFilesInfos()[fis.fullName()] = fis;
                    ((TemplateFile)cfs).setExtraInfos(fis);
                }
            }
            // Output-only descriptors without a template file get a new one, which is appended to
            // the file list and linked both ways.
            foreach (var fis in this.getFilesInfos())
            {
                if (fis.Value.getTemplateFile()== null && fis.Value.getIsOutOnly())
                {
                    TemplateFile tf = new TemplateFile(this, fis.Key, IncludeProvider.getIncludeProvider(this.getDirectory()));
                    ((FileInfos)fis.Value).setTemplateFile(tf);
                    tf.setExtraInfos(fis.Value);
                    this.getFiles().Add(tf);
                }
            }
        }

        /// <summary>
        /// Compares only the creation ids, so the ordering is independent of names or content.
        /// </summary>
        public int Compare(IBlockInfo x, IBlockInfo y)
        {
            return x.id().CompareTo(y.id());
        }

        public int CompareTo(IBlockInfo other)
        {
            return this._id.CompareTo(other.id());
        }
    }
}
