/*
 * Keeps a device's configuration as named parameters built from board configuration templates, and
 * converts it to and from in-memory configuration files, crontab files included. initConfig loads
 * template field definitions into the ParamsHolder and records a config id made of firmware
 * revision, boards name and template variant. InsertParametersFromFiles matches device files
 * against current templates, then older ones, writes the matched values, applies inValue
 * transforms and onLoad scripts, and can check with TestRead that nothing was left unread. toFiles
 * goes the other way and regenerates file contents from stored values. A ValueRequested handler
 * answers computed pseudo-parameters such as firmware checks, peripheral ids and interrupt lists.
 * The _configFiles map, keyed by lowercased path, is shared by every step, and ParamsLock
 * serialises dictionary export, file generation and insertion.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;
using com.zalrenex.wijilib;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using BlockInfo = com.zalrenex.parser.BlockInfo;

namespace com.zalrenex.welrilio.model {
    /// <summary>
    /// Implements both the helper interface the ParamsHolder calls back into and ITemplatedParams.
    /// Each instance is bound to one device, whose state drives template selection, computed values
    /// and the config id.
    /// </summary>
    public class TemplatedParams : com.zalrenex.wijilib.config.IParamsHolderHelper, ITemplatedParams
    {
        /// <summary>
        /// Holds "FirmwareRevision/boardsName/variant" from the last initConfig run.
        /// hasConfigChanged compares against it, and setting it to null (reset, clearConfiguration)
        /// forces the next initConfig to rebuild.
        /// </summary>
        protected string _configId;
        /// <summary>
        /// Returned only by getBoardsInfoReader; template loading obtains its reader through
        /// getBoardInfosReader, which asks DeviceInformations.
        /// </summary>
        protected IBoardInfosReader _bir = JsonConfigReader.Instance;
        /// <summary>
        /// Starts as "old" and is set to "oldv4" or "old" by device type in
        /// InsertParametersFromFiles. The value is part of the config id, so changing it makes the
        /// next initConfig reload the templates.
        /// </summary>
        protected string _templatesVariant = "old";
        private ParamsHolder _paramsHolder;
        private IJIDevice _device;
        /// <summary>
        /// Maps UI weight to a top-level parameter name and keeps the names in ascending weight
        /// order for getParamDefinitions. Weights must be unique keys, so a second entry with an
        /// equal weight is not added.
        /// </summary>
        protected SortedList<double, string> firstLevelParams;
        /// <summary>
        /// Configuration files keyed by lowercased absolute path. A value may be a ConfigCronFile,
        /// and an entry with empty content stands for a file to be cleared rather than a missing
        /// one.
        /// </summary>
        private Dictionary<string, ConfigFile> _configFiles;
        protected List<TemplateMatchResult> _readDuplicates;
        /// <summary>
        /// Set by TestRead to the files that were read but still have unmatched parts, or null when
        /// there are none.
        /// </summary>
        protected List<TemplateMatchResult> _readExtraElements;
        protected List<TemplateMatchResult> _readMissingElements;
        /// <summary>
        /// Set by TestRead to the paths of non-empty files that no template read, or null when
        /// there are none.
        /// </summary>
        protected List<string> _readExtraFiles;
        protected List<string> _readMissingFiles;
        /// <summary>
        /// When false, TestRead returns true at once and leaves the previous results in place.
        /// InsertParametersFromFiles turns it on when asked to regenerate files.
        /// </summary>
        protected bool _doTestRead;
        /// <summary>
        /// Guards the bulk operations on _paramsHolder and _configFiles: dictionary export, file
        /// generation and parameter insertion.
        /// </summary>
        protected object ParamsLock = new object();

        public IBoardInfosReader getBoardsInfoReader() {
            return _bir;
        }
        public IContext getDefaultMathContext() {
            return _paramsHolder.getDefaultMathContext();
        }

        /// <summary>
        /// The handlers are attached before initConfig, so any value lookup made while the
        /// templates load already goes through the computed-name handler.
        /// </summary>
        public TemplatedParams(IJIDevice device) {
            _device = device;
            _paramsHolder = new ParamsHolder(this);
            _paramsHolder.ValueRequested += _paramsHolder_ValueRequested;
            _paramsHolder.BeforeDelete += _paramsHolder_BeforeDelete;
            firstLevelParams = new SortedList<double, string>();
            _configFiles = new Dictionary<string, ConfigFile>();
            initConfig();
        }
        /// <summary>
        /// Evaluates the context operators named "~", "periph", "periphLen", "records" and "read".
        /// Any other name returns null.
        /// </summary>
        public ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] op, IContext context, IBlockInfo template) {
            if (operatorInfo.getName() == "~") {
                if (template == null) {
                    // With no template given, translations are resolved against the base template.
                    // The path is passed as both key and fallback, so an untranslated path comes
                    // back unchanged.
                    template = _paramsHolder.getBaseTemplate();
                }
                string path = op[0].getStringValue(context);
                return new ValueElement(template.getTranslation(path, path, null));
            } else if (operatorInfo.getName() == "periph") {
                string[] values = new string[op.Length];
                bool isString;
                for (int i = 0; i < values.Length; i++) {
                    values[i] = op[i].getStringValue(context);
                }
                // The device state turns the descriptor strings into peripheral ids, and isString
                // reports how the descriptor was understood.
                int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(values, 0, out isString);
                // A single id from a string descriptor is returned as a number. Otherwise the ids
                // are joined, so ids {3, 7} yield the string "3,7".
                if (isString && ids.Length==1) {
                    return new ValueElement(ids[0]);
                } else if (ids == null) {
                    return new ArrayValueElement(new MathElement[0]);
                } else {
                    string s = "";
                    for (int i = 0; i < ids.Length; i++) {
                        if (i > 0) s += "," + ids[i].ToString();
                        else s += ids[i].ToString();
                    }
                    return new ValueElement(s);
                }
            } else if (operatorInfo.getName() == "periphLen") {
                string[] values = new string[op.Length];
                bool isString;
                for (int i = 0; i < values.Length; i++) {
                    values[i] = op[i].getStringValue(context);
                }
                int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(values, 0, out isString);
                // An unresolved descriptor (null ids) counts as zero peripherals rather than
                // failing.
                if (ids == null) {
                    return new ValueElement(0);
                } else {
                    return new ValueElement(ids.Length);
                }
            } else if (operatorInfo.getName() == "records") {
                // Counts the used templates whose "_rec" parameter is non-empty. When the first
                // argument is true, only values equal to "async", starting with '*' or starting
                // with a digit count: "async" and "5s" count, "off" does not.
                bool enableInterruptRec = op[0].getBoolValue(context);
                var templates = getUsedTemplates();
                if (templates == null) return new ValueElement(0);
                int nbRec = 0;
                foreach (var item in templates) {
                    // Template keys are prefixes ending in a dot, so a key "system." looks up
                    // "system._rec" with defaults applied.
                    object o = getValue(item.Key+"_rec", true);
                    if (o != null) {
                        if (!(o is string)) {
                            Trace.TraceWarning("Strange _rec value : " + o);
                        }
                        string s = o.ToString();
                        if (s.Length > 0) {
                            if (enableInterruptRec) {
                                if (s=="async" || s[0]=='*' || char.IsDigit(s[0])) {
                                    nbRec++;
                                }
                            } else {
                                nbRec++;
                            }
                        }
                    }
                }
                return new ValueElement(nbRec);
            } else if (operatorInfo.getName() == "read") {
                // Returns the named device file, as currently loaded, decoded as text. An unknown
                // file name falls through to the null return.
                string nf = op[0].getStringValue(context);
                MemoryFile mf;
                if (_device.getLoadedFiles().TryGetValue(nf, out mf)) {
                    return new ValueElement(StringUtilities.bytes2String(mf.getContent()));
                }
            }
            return null;
        }

        /// <summary>
        /// Registers four of the operators handled by DoContextOperation with the parser. All four
        /// use the parser's default block operator. "~" and "records" take exactly one argument,
        /// while "periph" and "periphLen" take one or more, with -1 given as the upper bound.
        /// </summary>
        public static void declareContextOperators(MathParser parser) {
            List<MathInfo> list = parser._operators;
            BlockInfo block = parser.getDefaultBlockOperator();
            list.Add(new ContextOperatorInfo("~", 1, 1, 20, block));
            list.Add(new ContextOperatorInfo("periph", 1, -1, 20, block));
            list.Add(new ContextOperatorInfo("periphLen", 1, -1, 20, block));
            list.Add(new ContextOperatorInfo("records", 1, 1, 20, block));
        }
        void _paramsHolder_BeforeDelete(object sender, CancelableParametersEventArgs e) {
            // Only block values (dictionaries) are handled. Their file contents and cron lines are
            // removed while the old value is still available to compute file names.
            if (e.getOldValue() is Dictionary<string, object> dic) {
                deleteTemplateFromFiles(e.getName(), dic, null);
            }
        }
        /// <summary>
        /// Answers parameter names that are computed rather than stored. The first branch whose
        /// pattern matches handles the name, so order matters: a name ending in "#interrupt" is
        /// taken by that branch before the "#p=", "//state/" or "//old/" checks. A branch that
        /// produces a value also cancels the event. Names that match no branch, and branches that
        /// find nothing, leave the event untouched. Any exception is traced and not passed on.
        /// </summary>
        void _paramsHolder_ValueRequested(object sender, ModifiableParametersEventArgs e) {
            try {
                // Matches "_V<major>_<minor>" and "_VB<major>_<minor>". For "_V3_15" the minor 15
                // adds 0.15 and the major 3 adds 3, giving 3.15; the result is 1 if
                // FirmwareRevision is at least 3.15, else 0. The minor is read as a whole number,
                // so "_V3_5" means 3.05. The "B" form inverts the result. If either part fails to
                // parse, nothing is set.
                if (e.getName().Length > 4 && e.getName()[0]=='_' && e.getName()[1]=='V' && (char.IsDigit(e.getName()[2]) || e.getName()[2]=='B' && char.IsDigit(e.getName()[3])) && e.getName().LastIndexOf("_")>1) {
                    bool not = e.getName()[2] == 'B';
                    decimal dec = 0; int i = 0;
                    if (int.TryParse(e.getName().Substring(e.getName().IndexOf("_", 1) + 1), out i)) {
                        dec += i / 100m;
                        if (int.TryParse(e.getName().Substring(not ? 3 : 2, e.getName().LastIndexOf("_") - (not?3:2)), out i)) {
                            dec += i;
                            double v = _device.getDeviceState().FirmwareRevision >= dec ? 1 : 0;
                            if (not) {
                                v = v == 1 ? 0 : 1;
                            }
                            e.setNewValue(v);
                            e.setCancel(true);
                        }
                    }
                } else if (e.getName() == "V4") {
                    // The plain version flags are returned as 1.0 or 0.0 doubles so expressions
                    // can use them as booleans. V4 and V3 test the device id, V4Plus tests the
                    // firmware card version, and V2 is simply the negation of the V3 test.
                    e.setNewValue(DeviceInformations.isV4(_device.getDeviceId()) ? 1d : 0d);
                    e.setCancel(true);
                } else if (e.getName() == "V4Plus") {
                    e.setNewValue(DeviceInformations.isV4Plus(_device.getDeviceState().FirmwareCardVersion) ? 1d : 0d);
                    e.setCancel(true);
                } else if (e.getName() == "V3") {
                    e.setNewValue(DeviceInformations.isV3(_device.getDeviceId()) ? 1d : 0d);
                    e.setCancel(true);
                }else if (e.getName() == "V2") {
                    e.setNewValue(DeviceInformations.isV3(_device.getDeviceId()) ? 0d : 1d);
                    e.setCancel(true);
                } else if (e.getName() == "F") {
                    // The firmware revision and software type are converted to double, while the
                    // card version and serial number are passed on as the device state returns
                    // them.
                    e.setNewValue((double)_device.getDeviceState().FirmwareRevision);
                    e.setCancel(true);
                } else if (e.getName() == "MB") {
                    e.setNewValue(_device.getDeviceState().FirmwareCardVersion);
                    e.setCancel(true);
                } else if (e.getName() == "FT") {
                    e.setNewValue((double)_device.getDeviceState().FirmwareSoftwareType);
                    e.setCancel(true);
                } else if (e.getName() == "SN") {
                    e.setNewValue(_device.getDeviceState().SerialNumber);
                    e.setCancel(true);
                } else if (e.getName() == "Avelour_V") {
                    // Returns the product version of the running entry assembly.
                    e.setNewValue(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion);
                    e.setCancel(true);
                } else if (e.getName() == "NOW") {
                    e.setNewValue(DateTime.Now);
                    e.setCancel(true);
                } else if (e.getName() == "//uid") {
                    // Returns the sensor id string taken from the device state.
                    e.setNewValue(_device.getDeviceState().getSensorIdString(true));
                    e.setCancel(true);
                } else if (e.getName() == "//state/rfpower") {
                    object v;
                    // Only an int NetRFPower is converted and returned. Any other value leaves the
                    // event uncancelled, and the generic "//state/" branch below never sees this
                    // name because the chain has already matched.
                    if (_device.getDeviceState().toDictionary().TryGetValue("NetRFPower", out v) && v is int) {
                        e.setNewValue((double)(int)v);
                        e.setCancel(true);
                    }
                } else if (e.getName().StartsWith("//card/") || e.getName().StartsWith("//periphLen/")) {
                    bool isStr = false;
                    int index = "//card/".Length;
                    if (e.getName().StartsWith("//periphLen/")) {
                        index = "//periphLen/".Length;
                    }
                    string[] values = e.getName().Substring(index).Split(',');
                    int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(values, 0, out isStr);
                    e.setNewValue(ids != null ? (double)ids.Length : 0);
                    e.setCancel(true);
                } else if (e.getName().StartsWith("//periph/")) {
                    object value  = null;
                    bool isStr = false;
                    string[] values = e.getName().Substring("//periph/".Length).Split(',');
                    int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(values, 0, out isStr);
                    if (isStr) {
                        if (ids.Length == 1) {
                            value = (double)ids[0];
                        }
                    } else {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < ids.Length; i++) {
                            if (i > 0) sb.Append(",");
                            sb.Append(ids[i]);
                        }
                        value = sb.ToString();
                    }
                    e.setNewValue(value);
                    e.setCancel(true);
                } else if (e.getName().StartsWith("//interrupts/")) {
                    object value  = null;
                    string[] values = e.getName().Substring("//interrupts/".Length).Split('/');
                    List<KeyValuePair<string, IFieldInfo>> infos = new List<KeyValuePair<string, IFieldInfo>>();
                    if (values!=null && values.Length>0) {
                        foreach (var kvc in getUsedTemplates()) {
                            foreach (var kv in kvc.Value.getFields()) {
                                if (kv.Value.hasInterrupt()) {
                                    infos.Add(new KeyValuePair<string, IFieldInfo>(kvc.Key+kv.Key, kv.Value));
                                }
                            }
                        }
                        // With fewer than two path segments the value stays null, but the event is
                        // still cancelled.
                        if (values.Length >= 2) {
                            // Any first segment other than "hi" selects the low-edge command.
                            bool hi = values[0] == "hi";
                            // Counts fields whose interrupt condition holds and that define a
                            // command for the chosen edge.
                            if (values[1]=="count") {
                                int r = 0;
                                foreach (var kv in infos) {
                                    IContext context = _paramsHolder.getSubContext(kv.Key, kv.Value);
                                    if (kv.Value.getInterruptIf(context)) {
                                        if (hi && kv.Value.getInterruptHiCmd(context) != null) {
                                            r++;
                                        } else if (!hi && kv.Value.getInterruptLoCmd(context) != null) {
                                            r++;
                                        }
                                    }
                                }
                                value = r;
                            } else if (values[1] == "list"){
                                List<string> r = new List<string>();
                                foreach (var kv in infos) {
                                    IContext context = _paramsHolder.getSubContext(kv.Key, kv.Value);
                                    if (kv.Value.getInterruptIf(context)) {
                                        int n = kv.Value.getInterruptNumber(context);
                                        string s = n.ToString();
                                        if (n >= 0 && !r.Contains(s)) {
                                            if (hi && kv.Value.getInterruptHiCmd(context) != null) {
                                                r.Add(s);
                                            } else if (!hi && kv.Value.getInterruptLoCmd(context) != null) {
                                                r.Add(s);
                                            }
                                        }
                                    }
                                }
                                r.Sort();
                                value = String.Join(",",r.ToArray());
                            } else {
                                // Here the second segment is an interrupt number, and the result
                                // joins the non-empty commands of active fields bound to it. The
                                // separator defaults to ";", "crln" means CRLF, and "count"
                                // returns how many commands were found, as in
                                // "//interrupts/hi/3/count". A non-numeric second segment leaves
                                // the value null.
                                string sep = ";";
                                if (values.Length > 2) {
                                    sep = values[2] == "crln" ? "\r\n" : values[2];
                                }
                                int? nb = StringUtilities.getIntValue(values[1]);
                                if (nb != null) {
                                    List<string> r = new List<string>();
                                    foreach (var kv in infos) {
                                        IContext context = _paramsHolder.getSubContext(kv.Key, kv.Value);
                                        if (kv.Value.getInterruptIf(context)) {
                                            int n  = kv.Value.getInterruptNumber(context);
                                            if (n == nb) {
                                                string s = null;
                                                if (hi) {
                                                    s = kv.Value.getInterruptHiCmd(context);
                                                } else {
                                                    s = kv.Value.getInterruptLoCmd(context);
                                                }
                                                if (!String.IsNullOrEmpty(s)) {
                                                    r.Add(s);
                                                }
                                            }
                                        }
                                    }
                                    if (sep == "count") {
                                        value = r.Count;
                                    } else {
                                        value = String.Join(sep, r.ToArray());
                                    }
                                }
                            }
                        }
                    }
                    e.setNewValue(value);
                    e.setCancel(true);
                } else if (e.getName().EndsWith("#interrupt")) {
                    object id;
                    string name = e.getName().Substring(0, e.getName().IndexOf('#'));
                    id = _paramsHolder.getValue(name, ParamReturnType.direct);
                    if (id is int) id = (double)(int)id;
                    if (id != null && id is double) {
                        int n = _device.getDeviceState().getBoards().getBoardInterrupt((int)(double)id);
                        e.setNewValue((double)n);
                    } else {
                        e.setNewValue(null);
                    }
                    e.setCancel(true);
                } else if (e.getName().Contains("#p=")) {
                    object id;
                    string name = e.getName().Substring(0, e.getName().IndexOf("#p="));
                    string defs = e.getName().Substring(e.getName().IndexOf("#p=")+3);
                    id = _paramsHolder.getValue(name, ParamReturnType.valueInParamUnit);
                    if (id is int) id = (double)(int)id;
                    if (id != null && id is double) {
                        bool iss;
                        if (Array.IndexOf(_device.getDeviceState().getPeriphIdsFromStringDesc(defs.Split(','), 0, out iss), (int)(double)id) >= 0) {
                            e.setNewValue(1d);
                        } else {
                            e.setNewValue(0d);
                        }
                    } else {
                        e.setNewValue(null);
                    }
                    e.setCancel(true);
                } else if (e.getName().StartsWith("//state/")) {
                    object o;
                    if (_device.getDeviceState().toDictionary().TryGetValue(e.getName().Substring(8), out o)) {
                        e.setNewValue(o);
                        e.setCancel(true);
                    }
                } else if (e.getName().StartsWith("//use/")) {
                    string s = e.getName().Substring(6);
                    double b = 0;
                    foreach (var item in getUsedTemplates()) {
                        if (item.Value.getUse()!=null && Array.IndexOf(item.Value.getUse(), s) >= 0) {
                            b+=1;
                        }
                    }
                    e.setNewValue(b);
                    e.setCancel(true);
                } else if (e.getName().EndsWith("#old") || e.getName().StartsWith("//old/")) {
                    string n = e.getName();
                    if (e.getName().EndsWith("#old")) n = n.Substring(0, n.Length - 4);
                    else n = n.Substring(6);
                    if (this==_device.getLoadedParams()) {
                        e.setNewValue(_paramsHolder.getValue(n, ParamReturnType.valueInParamUnit));
                    } else {
                        e.setNewValue(_device.getLoadedParams().getTemplatedParams().getValue(n, true));
                    }
                    if (e.getNewValue()!=null) {
                        e.setCancel(true);
                    }
                } else if (e.getName().StartsWith("//count/")) {
                    int c = 0;
                    string s = e.getName().Substring(8);
                    foreach (var kv in _paramsHolder.getValuesEndsWith(s, ParamReturnType.valueInParamUnit)) {
                        object v = kv.Value;
                        if (v is int) v = (double)(int)v;
                        if (v is double) {
                            if ((double)v != 0) {
                                c++;
                            }
                        } else if (v != null) {
                            string strv = v.ToString();
                            for (int k = 0; k < strv.Length; k++) {
                                if (char.IsLetterOrDigit(strv[k])) {
                                    c++;
                                    break;
                                }
                            }
                        }
                    }
                    e.setNewValue((double)c);
                    e.setCancel(true);
                } else if (e.getName().StartsWith("//all/")) {
                    string[] action = e.getName().Substring("//all/".Length).Split('/');
                    string valu = "";
                    string valname = action[action.Length - 1];
                    bool removeEmpty = false;
                    bool removeTrim = false;
                    string sep = ",";
                    bool quotes = false;
                    bool useDefault = true;
                    // The last segment is the parameter name, so it is excluded from option
                    // parsing.
                    for (int i = 0; i < action.Length - 1; i++) {
                        if (action[i]=="q") quotes = true;
                        if (action[i] == "nodef") useDefault = false;
                        if (action[i]=="trim") removeTrim = true;
                        if (action[i]=="empty") removeEmpty = true;
                        if (action[i].StartsWith("sep")) {
                            sep = action[i].Substring(3);
                        }
                    }
                    foreach (var kv in _paramsHolder.getValuesEndsWith(valname, useDefault? ParamReturnType.valueInParamUnit:ParamReturnType.rawValue)) {
                        string o = "";
                        // Numbers are written in invariant culture so the separator is never a
                        // decimal comma. NaN becomes empty, and booleans become "1" or "0".
                        if (kv.Value is double) {
                            o = double.IsNaN((double)kv.Value) ? "" : ((double)kv.Value).ToString(CultureInfo.InvariantCulture);
                        } else if (kv.Value is bool) {
                            o = ((bool)kv.Value) ? "1" : "0";
                        } else if (kv.Value != null) {
                            o = kv.Value.ToString();
                        }
                        // Blank values are skipped unless the "empty" option is given. The blank
                        // test always uses the trimmed text, even when "trim" is not requested.
                        if (removeEmpty || o.Trim().Length > 0) {
                            if (valu.Length > 0) valu += sep;
                            valu += (quotes?"\"":"")+(removeTrim?o.Trim():o)+(quotes ? "\"" : "");
                        }
                    }
                    e.setNewValue(valu);
                    e.setCancel(true);
                }
            } catch (Exception ex) {
                Trace.TraceError("Error on ValueRequested : '" + (e != null ? e.getName() : "") + "' : " + ex + "\n" + ex.StackTrace);
            }
        }
        public IBoardInfosReader getBoardInfosReader() {
            return DeviceInformations.getBoardInfosReader();
        }
        public string getTemplatesVariant() {
            return _templatesVariant;
        }

        public bool initConfig() {
            // Returns false without any work when the config id still matches, or when the device
            // has no state.
            if (!hasConfigChanged()) return false;
            IBoardInfosReader bir = getBoardInfosReader();
            if (bir != null) {
                // Templates are tested against the device's boards only when a boards name is
                // known. With no name, every template returns a prefix.
                bool spec = !String.IsNullOrEmpty(_device.getDeviceState().getBoardsName());
                firstLevelParams = new SortedList<double, string>();
                // Definitions are rebuilt from scratch, so the first-level list and the holder are
                // reset before any template is read.
                _paramsHolder.clear();
                foreach (IBlockInfo ct in bir.getConfigTemplates(_paramsHolder._context, _templatesVariant)) {
                    try {
                        string params_prefix = getTemplatePrefix(ct, spec);
                        if (params_prefix == null) continue;
                        // Repeatable templates get a list definition under the family name once,
                        // for example "inputs" for prefix "inputs[].ana.". The template itself is
                        // then registered as "inputs[].ana", without the trailing dot.
                        if (params_prefix.Contains("[]")) {
                            int lind = params_prefix.IndexOf("[]");
                            string def = params_prefix.Substring(0, lind);
                            if (_paramsHolder.getDefinitionOld(def) == null) {
                                _paramsHolder.addDefinition(def, ct.createList(def, 0, double.NaN));
                            }
                            _paramsHolder.getTemplates()[params_prefix.Substring(0, params_prefix.Length - 1)] = ct;
                        } else if (params_prefix.Length > 0) {
                            // A negative UI weight is treated as 100. If another entry already
                            // holds the weight, this template is neither listed as first level nor
                            // registered, though its fields are still defined below.
                            double w = ct.getUiWeight() < 0 ? 100 : ct.getUiWeight();
                            if (!firstLevelParams.ContainsKey(w)) {
                                firstLevelParams.Add(w, params_prefix.Substring(0, params_prefix.Length - 1));
                                _paramsHolder.getTemplates()[params_prefix.Substring(0, params_prefix.Length - 1)] = ct;
                            }
                        } else {
                            // An empty prefix marks the base template, whose own fields then
                            // become first-level entries, with list fields suffixed "[]".
                            _paramsHolder.setBaseTemplate(ct);
                        }
                        foreach (var fi in ct.getFields()) {
                            if (params_prefix.Length==0) {
                                double w = fi.Value.getUiWeight() < 0 ? 100 : fi.Value.getUiWeight();
                                if (!firstLevelParams.ContainsKey(w)) {
                                    firstLevelParams.Add(w, fi.Value.fullName() + (fi.Value.getType() == ConfigType.listType ? "[]" : ""));
                                }
                            }
                            // Every field is defined under the template prefix, so field "gain" of
                            // "inputs[].ana." becomes "inputs[].ana.gain".
                            _paramsHolder.addDefinition(params_prefix + fi.Value.fullName(), fi.Value);
                        }
                    } catch {

                    }
                }
            }

            // Written even when no board-info reader was available, so the same device state will
            // not trigger another load attempt.
            _configId = _device.getDeviceState().FirmwareRevision + "/" + _device.getDeviceState().getBoardsName() + "/" + _templatesVariant;

            return true;
        }
        /// <summary>
        /// Clears both values and files. With reinit, nulling the config id forces initConfig to
        /// reload the definitions, which the holder clear removed.
        /// </summary>
        public void clearConfiguration(bool reinit) {
            _paramsHolder.clear();
            _configFiles.Clear();
            if (reinit) {
                _configId = null;
                initConfig();
            }
        }

        public void clearFiles() {
            // initConfig reloads only if the device state has changed, after which all files are
            // dropped.
            initConfig();
            _configFiles.Clear();
        }
        public IParamsHolder getParamsHolder() {
            return _paramsHolder;
        }
        public void reset() {
            _configId = null;
        }
        public bool hasConfigChanged() {
            // With no device state, the configuration is reported unchanged, which keeps
            // initConfig from loading.
            if (_device.getDeviceState() == null) return false;
            return _configId != _device.getDeviceState().FirmwareRevision+"/"+_device.getDeviceState().getBoardsName() + "/" + _templatesVariant;
        }

        public string getParamConfigId() {
            return _configId;
        }
        #region Public methods Accesses
        public IDictionary<string, object> toDictionary() {
            lock (ParamsLock) {
                // Exports all values with defaults applied, under the shared lock so the export
                // does not interleave with a file generation or insertion.
                return _paramsHolder.getAllParameters(ParamReturnType.valueInParamUnit);
            }
        }
        public void fromDictionary(IDictionary<string, object> datas) {
            foreach (var item in datas) {
                // Each entry is set with validation on; the last argument passed to the holder is
                // always false here.
                _paramsHolder.setValue(item.Key, item.Value, true, false);
            }
        }
        public ValueElement getMathContextValue(string name) {
            return _paramsHolder._context.getValue(name);
        }
        public object getValue(string name, bool returnDefault) {
            // With returnDefault the value comes back with defaults in parameter units; otherwise
            // the plain stored value kind is returned.
            return _paramsHolder.getValue(name, returnDefault? ParamReturnType.valueInParamUnit: ParamReturnType.value);
        }
        public void getAll(string name, List<Doublet<string, object>> results)
        {
            // Collects every match for a name that may contain "[]" over the whole value tree,
            // starting at depth 0 with -1 passed as the limit.
            _paramsHolder.getAll(_paramsHolder._values, name, 0, -1, results);
        }
        public bool deleteValue(string name) {
            return _paramsHolder.deleteValue(name);
        }
        public bool setValue(string name, object value, bool validate) {
            return _paramsHolder.setValue(name, value, validate, false);
        }

        public IFieldInfoWithContext getDefinition(string name) {
            return _paramsHolder.getDefinition(name);
        }

        #endregion
        #region protected read infos
        /// <summary>
        /// Builds the parameter prefix of a template, or null when a requested device test fails. A
        /// repeatable block of family "inputs" named "ana" gives "inputs[].ana.". A unique block
        /// "system" gives "system.", and a unique block with an empty name gives "", which marks
        /// the base template. A unique block with a null name also gives null.
        /// </summary>
        public string getTemplatePrefix(IBlockInfo template, bool test) {
            if (test && !template.testForDevice(_device.getDeviceState().getBoards(), _paramsHolder.getDefaultMathContext()))
            {
                return null;
            }
            string name = template.name();
            string block_family = template.getBlockFamily();
            return !template.isUniqueBlock() ? (block_family + "[]." + name + ".") : (!String.IsNullOrEmpty(name) ? (name + ".") : name);
        }

        /// <summary>
        /// Replaces the "[]" in a list prefix with a concrete index. With no list value stored, the
        /// prefix keeps "[]" when onlyIfExists is set and becomes index 0 otherwise.
        /// </summary>
        protected string getOptPrefixForInsert(string optPrefix, bool onlyIfExists) {
            if (optPrefix.Contains("[]")) {
                List<Dictionary<string, object>> list = _paramsHolder.getValue(optPrefix.Substring(0,optPrefix.IndexOf("[]")), ParamReturnType.valueInParamUnit) as List<Dictionary<string, object>>;
                if (list == null) {
                    if (!onlyIfExists) {
                        optPrefix = optPrefix.Substring(0, optPrefix.IndexOf("[]") + 1) + "0" + optPrefix.Substring(optPrefix.IndexOf("[]") + 1);
                    }
                } else {
                    // Skips the "[]." to get the template part, such as "ana." in "inputs[].ana.".
                    // An element belongs to the template when its first key starts with that text;
                    // only the first key of each element is checked.
                    string s = optPrefix.Substring(optPrefix.IndexOf("[]") + 3);
                    int j = -1;
                    for (int i = 0; i < list.Count; i++) {
                        if (list[i] != null) {
                            foreach (string ks in list[i].Keys) {
                                if (!ks.StartsWith(s)) {
                                    break;
                                }
                                j = i;
                                break;
                            }
                        }
                        if (j >= 0) break;
                    }
                    // With no matching element, a new slot is taken after the last one unless only
                    // existing slots are wanted. For a two-element list whose element 1 starts
                    // with "ana.x", the result is "inputs[1].ana.".
                    if (j < 0 && !onlyIfExists) {
                        j = list.Count;
                    }
                    if (j >= 0) {
                        optPrefix = optPrefix.Substring(0, optPrefix.IndexOf("[]") + 1) + j.ToString() + optPrefix.Substring(optPrefix.IndexOf("[]") + 1);
                    }
                }
            }
            return optPrefix;
        }
        #endregion
        #region Read and write information
        public MemoryFile[] toFiles() {
            // Every known file is emptied first, so a file no template writes this time is
            // returned with empty content.
            foreach (ConfigFile cf in _configFiles.Values) {
                cf.setContent(new byte[0]);
            }
            List<MemoryFile> dic = new List<MemoryFile>();
            // Without definitions or a board-info reader, no files are produced at all and an
            // empty array is returned.
            if (_paramsHolder._defDic.Count > 0) {
                IBoardInfosReader bir = getBoardInfosReader();
                if (bir!=null) {
                    lock (ParamsLock) {
                        List<IBlockInfo> bl = new List<IBlockInfo>();
                        List<IBlockInfo> cts = bir.getConfigTemplates(_paramsHolder._context, _templatesVariant);
                        // The stored values are taken once and each template and list slot takes
                        // its own part from them. The list of written paths is used later to spare
                        // shared files.
                        Dictionary<string, object> allparams = _paramsHolder.getAllParameters(ParamReturnType.stored);
                        List<string> validations = new List<string>();
                        List<IBlockInfo> skippeds = new List<IBlockInfo>();
                        foreach (IBlockInfo ct in cts) {
                            List<Dictionary<string, object>> children = null;
                            int childrenCount = 0;
                            string optPrefix = getTemplatePrefix(ct, true);
                            if (optPrefix != null) {
                                if (optPrefix.Contains("[]")) {
                                    int ind = optPrefix.IndexOf("[]");
                                    string defName = optPrefix.Substring(0,ind);
                                    children = _paramsHolder.getValue(defName, ParamReturnType.direct) as List<Dictionary<string, object>>;
                                    // A list template with no children produces nothing. Otherwise
                                    // the first pass uses slot 0, and childrenCount then points at
                                    // the next slot.
                                    if (children == null||children.Count==0) continue;
                                    optPrefix = optPrefix.Substring(0, ind+1)+"0"+optPrefix.Substring(ind+1);
                                    childrenCount++;
                                }
                                bool filesAdded = false;
                                while (true) {
                                    // Collects this template's values for the current prefix. A
                                    // template with no values writes no files and later counts as
                                    // skipped.
                                    Dictionary<string, object> localDic = _paramsHolder.getTemplateValues(allparams, optPrefix, true);
                                    ISimpleDic dic2 = new SimpleDicImpl(localDic);
                                    if (localDic.Count > 0) {
                                        IContext context = null;
                                        if (ct.getValid()!=null) {
                                            try {
                                                context = new ParamsHolder.PrefixedMathContext(_paramsHolder, optPrefix);
                                                // The validity expression is evaluated and its
                                                // result discarded; any exception from it is
                                                // swallowed.
                                                ct.getValid().getBoolValue(context);
                                            } catch {
                                            }
                                        }
                                        bl.Add(ct);
                                        // Cron files are updated before the template files are
                                        // rendered, so crontab outputs reflect the current values.
                                        UpdateCrontabs(ct, localDic, optPrefix);
                                        foreach (var fileinfo in ct.getFiles()) {
                                            ConfigFile cf;
                                            _configFiles.TryGetValue(fileinfo.getPath().ToLowerInvariant(), out cf);
                                            if (context==null) {
                                                context = new ParamsHolder.PrefixedMathContext(_paramsHolder, optPrefix);
                                            }
                                            // The existing file, if any, is passed to the
                                            // renderer, and a new ConfigFile is stored when none
                                            // exists under the lowercased path.
                                            byte[] v = fileinfo.getFileContent(dic2, cf, context);
                                            if (cf != null) {
                                                cf.setContent(v);
                                            } else {
                                                _configFiles[fileinfo.getPath().ToLowerInvariant()] = ConfigFile.getConfigFile(fileinfo.getPath(), v);
                                            }
                                            validations.Add(fileinfo.getPath().ToLowerInvariant());
                                            filesAdded = true;
                                            // Files named in the template's "create" list get the
                                            // device's loaded content back, but only when both a
                                            // config file and a loaded file exist under that path.
                                            if (fileinfo.getExtraInfos()!=null && fileinfo.getExtraInfos().getCreate()!=null) {
                                                foreach (var extra in fileinfo.getExtraInfos().getCreate()) {
                                                    ConfigFile cf2;
                                                    MemoryFile mf;
                                                    string path = extra.ToLowerInvariant();
                                                    if (_configFiles.TryGetValue(path, out cf2) && _device.getLoadedFiles().TryGetValue(path, out mf)) {
                                                        cf2.setContent(mf.getContent());
                                                    }
                                                }
                                            }
                                        }
                                        foreach (var fi in ct.getFields()) {
                                            if (fi.Value.getType() == ConfigType.timezoneType) {
                                                if (localDic.TryGetValue(fi.Key, out object v)) {
                                                    string targetFileName;
                                                    byte[] fba = null;
                                                    // The time zone name is looked up in the Olson file
                                                    // map, and the mapped local file is read from disk
                                                    // into "/system/tzdata". An unknown name leaves that
                                                    // entry as it was.
                                                    if (TimeZoneUtilities.GetOlsonFilesMap().TryGetValue(v as string, out targetFileName)) {
                                                        fba = File.ReadAllBytes(targetFileName);
                                                        _configFiles["/system/tzdata"] = new ConfigFile("/system/tzdata", fba);
                                                    }
                                                }
                                            } else if (fi.Value.has(FBase.file)){
                                                if (context==null) {
                                                    context = new ParamsHolder.PrefixedMathContext(_paramsHolder, optPrefix);
                                                }
                                                if (localDic.TryGetValue(fi.Key, out object v)) {
                                                    // A file-type field's value is used as bytes when it
                                                    // is a byte array; anything else is encoded from its
                                                    // text with the 8-bit encoding. The target path
                                                    // comes from the field in the prefixed context, and
                                                    // an empty path writes nothing.
                                                    byte[] fba = v as byte[];
                                                    if (fba==null && v!=null) {
                                                        fba = StringUtilities.get8BitEncoding().GetBytes(v.ToString());
                                                    }
                                                    if (fba!=null) {
                                                        string fn = fi.Value.getFileName(context);
                                                        if (!String.IsNullOrEmpty(fn)) {
                                                            _configFiles[fn.ToLowerInvariant()] = new ConfigFile(fn, fba);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Stops after the last child. Otherwise the index between the
                                    // first '[' and ']' is replaced, so a list of three children
                                    // is visited at slots 0, 1 and 2.
                                    if (children == null || children.Count <= childrenCount) {
                                        break;
                                    }
                                    int bi = optPrefix.IndexOf('[');
                                    int li = optPrefix.IndexOf(']');
                                    optPrefix = optPrefix.Substring(0, bi + 1) + (childrenCount++).ToString() + optPrefix.Substring(li);
                                }
                                if (!filesAdded) {
                                    skippeds.Add(ct);
                                }
                            }
                        }
                        // For templates that wrote nothing, their whole-file outputs, other than
                        // the system crontab and files marked as parts, are emptied unless another
                        // template wrote that path in this pass.
                        foreach (var ct in skippeds) {
                            foreach (var fti in ct.getFiles()) {
                                if (!"/system/crontab".Equals(fti.getPath(), StringComparison.InvariantCultureIgnoreCase) && !fti.getIsPart()) {
                                    ConfigFile cf;
                                    if (_configFiles.TryGetValue(fti.getPath().ToLowerInvariant(), out cf) && !validations.Contains(fti.getPath().ToLowerInvariant())) {
                                        cf.setContent(new byte[0]);
                                    }
                                }
                            }
                        }
                        // Every known entry is returned, so a null or emptied file comes out as a
                        // zero-length MemoryFile under its lowercased key.
                        foreach (var cf in _configFiles) {
                            if (cf.Value == null) {
                                dic.Add(new MemoryFile(cf.Key, new byte[0]));
                            } else {
                                dic.Add(new MemoryFile(cf.Key, cf.Value.getContent()));
                            }
                        }
                    }
                }
            }
            return dic.ToArray();
        }
        public void setFile(MemoryFile file) {
            if (file!=null && file.getAbsoluteName()!=null) {
                string sname = file.getAbsoluteName().ToLowerInvariant();
                int ind;
                // When an active crontab such as "/system/crontab2" arrives and is not yet stored,
                // its inactive twin "/system/_crontab2" is dropped, and the same applies the other
                // way round. This keeps only one of the pair. The check needs "crontab" to follow
                // '/' or '_'.
                if ((ind=sname.IndexOf("crontab"))>0 && !_configFiles.ContainsKey(sname)) {
                    if (sname[ind-1]=='/' && _configFiles.ContainsKey(sname.Replace("/crontab", "/_crontab"))) {
                        _configFiles.Remove(sname.Replace("/crontab", "/_crontab"));
                    } else if (sname[ind-1]=='_' && _configFiles.ContainsKey(sname.Replace("/_crontab","/crontab"))) {
                        _configFiles.Remove(sname.Replace("/_crontab", "/crontab"));
                    }
                }
                _configFiles[sname] = ConfigFile.getConfigFile(file.getAbsoluteName(), file.getContent());
            }
        }
        public byte[] getFile(string name) {
            ConfigFile cf;
            // Lookup is case-insensitive because keys are stored lowercased. A missing path or
            // null entry gives null.
            if (_configFiles.TryGetValue(name.ToLowerInvariant(), out cf) && cf != null) {
                return cf.getContent();
            }
            return null;
        }
        #endregion
        #region Template File Reading
        public void InsertParametersFromFiles(List<string> newFiles, ITemplatedParams cloneFrom, bool doToFiles) {
            // The variant is chosen before initConfig so the config id includes it and the
            // definitions match the device generation.
            if (doToFiles) setDoTestRead(true);
            int curlogid = TemplateReadingInfo.LIST.Count;
            _templatesVariant = DeviceInformations.isV4(_device.getDeviceState().DeviceType) ? "oldv4" : "old";
            lock (ParamsLock) {
                // Template variation is stored in config id for best rebuild when the variation changes.
                try {
                    initConfig();
                    // Cloning replaces all values with a JSON copy of the other holder's
                    // configuration and returns at once. The file clearing, file regeneration and
                    // logging at the end of this method are then skipped.
                    if (cloneFrom != null && cloneFrom is TemplatedParams) {
                        foreach (var cf in _configFiles.Values) {
                            cf.setContent(new byte[0]);
                        }
                        _paramsHolder.configFromJson(((TemplatedParams)cloneFrom)._paramsHolder.configToJson());
                        return;
                    } else {
                        // With no new files, the method returns early and skips the same ending
                        // steps as cloning.
                        if (newFiles != null && newFiles.Count > 0) {
                            List<ConfigFile> crtconfigFiles = new List<ConfigFile>();
                            // copy the original list to be sure not to erase it
                            crtconfigFiles.AddRange(_configFiles.Values);
                            List<IBlockInfo> templates = getBoardInfosReader().getConfigTemplates(_paramsHolder._context, _templatesVariant);
                            List<TemplateReadResult> readResult = new List<TemplateReadResult>();
                            List<TemplateMatchResult> availableFiles = new List<TemplateMatchResult>();
                            foreach (var ct in templates) {
                                string optPrefix = getTemplatePrefix(ct, false);
                                if (optPrefix != null) {
                                    Dictionary<string, object> result = new Dictionary<string, object>();
                                    // Each template matches against a copy of the file list. Cron
                                    // values are then added to its result using the prefix of an
                                    // existing list slot only, because no slot is created at this
                                    // stage.
                                    List<TemplateMatchResult> lmr = ct.Match(crtconfigFiles, new SimpleDicImpl(result), true, _paramsHolder._context);
                                    if (lmr!=null) {
                                        UpdateFromCron(ct,crtconfigFiles, result, getOptPrefixForInsert(optPrefix, true));
                                        availableFiles.AddRange(lmr);
                                        readResult.Add(new TemplateReadResult(optPrefix, ct, result, lmr));
                                    }
                                }
                            }
                            List<IBlockInfo> oldtemplates = new List<IBlockInfo>();
                            int oldCurrentLogId = TemplateReadingInfo.LIST.Count;
                            int nbCfToRead = 0;
                            // When the current templates did not consume every file, old layouts
                            // are tried on the files that remain, but only for templates that
                            // matched nothing themselves.
                            if (!TemplateMatchResult.getAreAllFilesRead(_configFiles.Values, availableFiles)) {
                                List<ConfigFile> donot = new List<ConfigFile>();
                                List<ConfigFile> remainingFiles = TemplateMatchResult.getAvailableFiles(_configFiles.Values, availableFiles);
                                nbCfToRead = remainingFiles.Count;
                                foreach (var ct in templates) {
                                    if (ct.getOldBlocksInfos()!=null) {
                                        bool allread = false;
                                        for (int i = 0; i < readResult.Count && !allread; i++) {
                                            allread = ct == readResult[i].Template;
                                        }
                                        if (!allread) {
                                            string optPrefix = getTemplatePrefix(ct, false);
                                            if (optPrefix != null) {
                                                foreach (var ct2 in ct.getOldBlocksInfos()) {
                                                    Dictionary<string, object> result = new Dictionary<string, object>();
                                                    List<TemplateMatchResult> lmr = ct2.Match(remainingFiles, new SimpleDicImpl(result), true, _paramsHolder._context);
                                                    if (lmr != null) {
                                                        oldtemplates.Add(ct2);
                                                        UpdateFromCron(ct2,remainingFiles, result, getOptPrefixForInsert(optPrefix, true));
                                                        foreach (var tmr in lmr) {
                                                            // A whole file read by an old layout is emptied at
                                                            // once. Part files are collected and emptied only
                                                            // after all old layouts ran, so other layouts can
                                                            // still match their parts.
                                                            if (!tmr.TemplateFile.getIsPart()) {
                                                                tmr.ConfigFile.setContent(new byte[0]);
                                                            } else {
                                                                if (!donot.Contains(tmr.ConfigFile)) {
                                                                    donot.Add(tmr.ConfigFile);
                                                                }
                                                            }
                                                            // check if it is indicated to erase a read file
                                                            if (tmr.TemplateFile.getExtraInfos() != null && tmr.TemplateFile.getExtraInfos().getCreate() != null) {
                                                                foreach (var fname in tmr.TemplateFile.getExtraInfos().getCreate()) {
                                                                    foreach (var cf in _configFiles.Values) {
                                                                        if (String.Equals(cf.getPath(), fname, StringComparison.InvariantCultureIgnoreCase)) {
                                                                            cf.setContent(new byte[0]);
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The result records the current template and the
                                                        // old one that matched, so inValue transforms and
                                                        // onLoad can use the old template's definitions.
                                                        readResult.Add(new TemplateReadResult(optPrefix, ct, ct2, result, lmr));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                for (int i = 0; i < donot.Count; i++) {
                                    donot[i].setContent(new byte[0]);
                                }
                            }
                            TemplateReadingInfo.GroupFrom(oldCurrentLogId, 1, TemplateReadingInfo.AddInfo("Insert.OldTemplates", 
                                String.Empty, String.Format("TestingOldTemplates {0} files for device {1}", nbCfToRead, _device.getDeviceId())));
                            foreach (var tr in readResult) {
                                // Each prefix is resolved to a concrete slot, creating a new one
                                // when needed, and stored back for the later passes. A result key
                                // that starts with '[' carries its own slot: prefix
                                // "inputs[1].ana." with key "[2]gain" is written as
                                // "inputs[2].ana.gain".
                                string optPrefix = getOptPrefixForInsert(tr.OptPrefix,false);
                                tr.OptPrefix = optPrefix;
                                foreach (var item in tr.Result) {
                                    string sp = optPrefix;
                                    if (item.Key.Length > 0 && item.Key[0] == '[') {
                                        sp = optPrefix.Substring(0, optPrefix.LastIndexOf('[')) + item.Key.Substring(0, item.Key.IndexOf(']')+1) + optPrefix.Substring(optPrefix.LastIndexOf(']')+1);
                                    }
                                    _paramsHolder.setValue(sp + item.Key.Substring(item.Key.IndexOf(']')+1), item.Value, true, false);
                                }
                            }
                            foreach (var tr in readResult) {
                                IContext context = null;
                                // Old-layout fields with an inValue transform are converted first.
                                // Their context layers the raw results over the prefixed holder
                                // context, and each converted value is written back into the
                                // result and the holder.
                                if (tr.ChildTemplate != null) {
                                    foreach (var fi in tr.ChildTemplate.getFields()) {
                                        if (fi.Value.get(FBase.inValue, null) != null) {
                                            object v = null;
                                            tr.Result.TryGetValue(fi.Key, out v);
                                            if (context == null) {
                                                context = new DictionaryContext(tr.Result, new ParamsHolder.PrefixedMathContext(_paramsHolder, tr.OptPrefix));
                                            }
                                            tr.Result[fi.Key] = fi.Value.transformFieldValue(FBase.inValue, v, context);
                                            _paramsHolder.setValue(tr.OptPrefix + fi.Key, tr.Result[fi.Key], true, false);
                                        }
                                    }
                                }
                                context = null;
                                // The current template's inValue transforms run next, reading from
                                // the result, which may already hold values converted by the old
                                // layout.
                                foreach (var fi in tr.Template.getFields()) {
                                    if (fi.Value.get(FBase.inValue, null) != null) {
                                        object v = null;
                                        tr.Result.TryGetValue(fi.Key, out v);
                                        if (context == null) {
                                            context = new ParamsHolder.PrefixedMathContext(_paramsHolder, tr.OptPrefix);
                                        }
                                        _paramsHolder.setValue(tr.OptPrefix + fi.Key, fi.Value.transformFieldValue(FBase.inValue, v, context),true,false);
                                    }
                                }
                            }
                            foreach (var tr in readResult) {
                                IContext context = null;
                                MathElement me = null;
                                // Only one onLoad script runs per result: the old layout's when
                                // present, otherwise the template's. It is evaluated for its
                                // effects in the prefixed context.
                                if (tr.ChildTemplate != null) {
                                    me = tr.ChildTemplate.getOnLoad();
                                } else {
                                    me = tr.Template.getOnLoad();
                                }
                                if (me != null) {
                                    context = new ParamsHolder.PrefixedMathContext(_paramsHolder, tr.OptPrefix);
                                    me.getValue(context);
                                }
                            }
                            // New files left with null or empty content after reading are removed
                            // from the map.
                            foreach (var newFile in newFiles) {
                                ConfigFile cf;
                                if (_configFiles.TryGetValue(newFile, out cf)) {
                                    if (cf == null || cf.getContent() == null || cf.getContent().Length == 0) {
                                        _configFiles.Remove(newFile);
                                    }
                                }
                            }
                            // TestRead runs before contents are cleared below, since it inspects
                            // what remains unmatched in each file.
                            if (doToFiles) {
                                TestRead(readResult);
                            }
                        } else {
                            return;
                        }
                    }
                } catch (Exception ex) {
                    string msg = String.Format("Error inserting parameters : {0}\r\n {1}", ex.Message, ex.StackTrace);
                    TemplateReadingInfo.AddError("ReadDeviceParameters", String.Empty, msg, -1, -1, ex);
                    Trace.TraceError(msg);
                }
                // Reached after normal insertion or an error: all contents are emptied, so a
                // following toFiles regenerates files from parameters only.
                foreach (ConfigFile cf in _configFiles.Values) {
                    cf.setContent(new byte[0]);
                }
                if (doToFiles) {
                    toFiles();
                }
                // Groups every reading log entry added since the start under one "Insert" entry.
                TemplateReadingInfo.GroupFrom(curlogid, 1, TemplateReadingInfo.AddInfo("Insert", String.Empty, String.Format("Inserting {0} files for device {1}", newFiles.Count, _device.getDeviceId())));
            }
        }
        public bool getDoTestRead() {
            return _doTestRead;
        }
        public void setDoTestRead(bool value) {
            _doTestRead = value;
        }
        public List<TemplateMatchResult> getTestReadExtraResult() {
            return _readExtraElements;
        }
        public List<string> getTestReadExtraFiles() {
            return _readExtraFiles;
        }
        /// <summary>
        /// Test if all parameters can be read again in a file.
        /// If all can be read, _readExtraElements and _readExtraFiles are set to null and the return value is true.
        /// Else _readExtraElements and _readExtraFiles contains the information.
        /// </summary>
        protected bool TestRead(List<TemplateReadResult> readResult) {
            // Nothing is recomputed when test reading is off, and the previous results stay in
            // place.
            if (!_doTestRead) return true;
            List<TemplateMatchResult> tmrl = new List<TemplateMatchResult>();
            List<string> f = new List<string>();
            foreach (ConfigFile cf in _configFiles.Values) {
                // pl holds the parts of this file that are still unread. Matches from the read
                // results remove entries from it, and whatever is left is reported.
                List<object> pl = cf.getMatchParts();
                TemplateMatchResult tmr = new TemplateMatchResult(cf, null, pl);
                string cfName = cf.getPath();
                int i = 0;
                // Inactive crontab names are compared in their active form: "/system/_crontab3"
                // becomes "/system/crontab3".
                if ((i = cfName.IndexOf("/_crontab")) > 0) {
                    cfName = cfName.Substring(0, i) + "/" + cfName.Substring(i + 2);
                }
                bool wasFound = false;
                // An empty file has nothing to read and counts as found.
                if (cf.getContent()==null || cf.getContent().Length==0) {
                    wasFound = true;
                } else {
                    foreach (TemplateReadResult trr in readResult) {
                        if (trr!=null && trr.MatchResult!=null) {
                            foreach (var tmr2 in trr.MatchResult) {
                                // Path comparison here is case-sensitive against the matched
                                // file's path.
                                if (tmr2.ConfigFile != null && cfName.Equals(tmr2.ConfigFile.getPath())) {
                                    wasFound = true;
                                    foreach (var item in tmr2.MatchedFileParts) {
                                        int index = pl.IndexOf(item);
                                        if (index >= 0) {
                                            pl.RemoveAt(index);
                                        }
                                    }
                                }
                            }
                            // A file can also count as read when the template lists it in a
                            // "create" list, or marks it as output only. Its remaining parts are
                            // then discarded.
                            if (!wasFound) {
                                // don't fail if a file is only here to delete another file
                                foreach (var fi in trr.Template.getFiles()) {
                                    if (fi.getExtraInfos() != null) {
                                        if (fi.getExtraInfos().getCreate()!=null) {
                                            foreach (var fff in fi.getExtraInfos().getCreate()) {
                                                if (cfName.Equals(fff, StringComparison.InvariantCultureIgnoreCase)) {
                                                    wasFound = true;
                                                    if (pl == null) break;
                                                    pl.Clear();
                                                    break;
                                                }
                                            }
                                        }
                                        // don't fail if a template indicate that a file is only used to delete it
                                        if (fi.getExtraInfos().getIsOutOnly() && cfName.Equals(fi.getPath(), StringComparison.InvariantCultureIgnoreCase)) {
                                            wasFound = true;
                                            if (pl == null) break;
                                            pl.Clear();
                                            break;
                                        }
                                    }
                                    if (wasFound) break;
                                }
                                // don't fail if a child template indicate that a file is only used to delete it
                                if (!wasFound && trr.ChildTemplate != null) {
                                    foreach (var fi in trr.ChildTemplate.getFiles()) {
                                        if (fi.getExtraInfos() != null && fi.getExtraInfos().getCreate() != null) {
                                            foreach (var fff in fi.getExtraInfos().getCreate()) {
                                                if (cfName.Equals(fff, StringComparison.InvariantCultureIgnoreCase)) {
                                                    wasFound = true;
                                                    if (pl == null) break;
                                                    pl.Clear();
                                                    break;
                                                }
                                            }
                                        }
                                        if (wasFound) break;
                                    }
                                }
                            }
                        }
                        // don t fail for crontab parameters, as long as we are unable to differentiate lines
                        int state = 0;
                        if (cfName.Contains("crontab")) {
                            state = 1;
                        }
                        if (state==1) {
                            if (cfName.EndsWith("crontab") || cfName.IndexOf("crontab") == cfName.Length - 8) {
                                state = 2;
                            }
                        }
                        // The first pass uses the template, or the old layout if the template is
                        // null; the second pass uses the old layout.
                        for (int k=0;k< 2; k++) {
                            IBlockInfo ct = trr.Template;
                            if (ct == null || k>0) ct = trr.ChildTemplate;
                            if (ct == null) break;
                            if (ct.getFields() != null) {
                                // The template's main and old cron commands consume their lines
                                // from any crontab file, whatever its state.
                                if (state>0 && ct != null && ct.getCron()!=null && !String.IsNullOrEmpty(ct.getCronCommand()) ) {
                                    foreach (var cronLine in ((ConfigCronFile)cf).getParser().Lines) {
                                        if (ct.getCronCommand().Equals(cronLine.Command) || (ct.getOldCronCommands()!=null && Array.IndexOf(ct.getOldCronCommands(), cronLine.Command)>=0)) {
                                            int index = pl.IndexOf(cronLine);
                                            if (index >= 0) {
                                                pl.RemoveAt(index);
                                            }
                                        }
                                    }
                                }
                                foreach (var fi in ct.getFields().Values) {
                                    // A time zone field accounts for the whole tzdata file.
                                    if (fi.getType() == ConfigType.timezoneType && cfName.EndsWith("tzdata")) {
                                        wasFound = true;
                                        pl.Clear();
                                    } else if (state > 0 && fi.getType() == ConfigType.cronType) {
                                        // Cron fields consume lines only in state 2. When the
                                        // field is the template's main cron, the template's
                                        // command and old commands replace the field's own
                                        // command. A line can be matched by object or by its text.
                                        if (state == 2) {
                                            wasFound = true;
                                            string cmd = fi.gets(FBase.command, null);
                                            string[] cmds = null;
                                            string[] oldCmds = fi.getsa(FBase.oldCommands, null);
                                            if (ct == null || ct.getCron()==null || fi==null) {
                                                System.Console.WriteLine("heu");
                                            }
                                            if (ct != null && ct.getCron()!=null && ct.getCron().Equals(fi.name())) {
                                                cmd = ct.getCronCommand();
                                            }
                                            if (ct != null && ct.getCron()!=null && ct.getOldCronCommands()!=null && ct.getCron().Equals(fi.name())) {
                                                cmds = ct.getOldCronCommands();
                                            }
                                            if (cmd!=null) {
                                                foreach (var cronLine in ((ConfigCronFile)cf).getParser().Lines) {
                                                    if (cmd.Equals(cronLine.Command) || (cmds != null && Array.IndexOf(cmds, cronLine.Command)>=0 || oldCmds != null && Array.IndexOf(oldCmds, cronLine.Command) >= 0)) {
                                                        int index = pl.IndexOf(cronLine);
                                                        if (index < 0) {
                                                            index = pl.IndexOf(cronLine.ToString());
                                                        }
                                                        if (index >= 0) {
                                                            pl.RemoveAt(index);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    } else if (fi.has(FBase.file)) {
                                        IContext context = new ParamsHolder.PrefixedMathContext(_paramsHolder, trr.OptPrefix);
                                        if (cfName.Equals(fi.getFileName(context), StringComparison.InvariantCultureIgnoreCase)) {
                                            wasFound = true;
                                            pl.Clear();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Unread files are reported by path; read files are reported only when parts
                // remain.
                if (!wasFound) {
                    f.Add(cf.getPath());
                } else if (tmr.MatchedFileParts.Count > 0) {
                    tmrl.Add(tmr);
                }
            }
            // Paths containing "9999" or ".ijsz", ending in ".first", or starting with "__" or
            // containing "/__" are never reported as unread.
            for (int i = 0; i < f.Count; i++) {
                if (f[i].Contains("9999")) {
                    f.RemoveAt(i--);
                } else if (f[i].EndsWith(".first")) {
                    f.RemoveAt(i--);
                } else if (f[i].StartsWith("__") || f[i].Contains("/__")) {
                    f.RemoveAt(i--);
                } else if (f[i].Contains(".ijsz")) {
                    f.RemoveAt(i--);
                }
            }
            if (tmrl.Count == 0) {
                tmrl = null;
            }
            if (f.Count == 0) {
                f = null;
            }
            // Both lists are stored as null when empty and passed to the reading log. The method
            // returns true only when nothing was left over.
            _readExtraElements = tmrl;
            _readExtraFiles = f;
            TemplateReadingInfo.AddCantRead(_device.getDeviceId(),_readExtraFiles,_readExtraElements);
            return tmrl == null && f == null;
        }
        /// <summary>
        /// Read a json, and verify if if there refer to files to send to the device.
        /// </summary>
        /// <param name="jo">The json object</param>
        /// <returns>true if there is configuration to send</returns>
        public static bool CompactJsonIndicatesSendConfig(Newtonsoft.Json.Linq.JObject jo) {
            // Property names are compared case-insensitively. Under "$f", only the file names are
            // checked with IsSendConfigDeviceFilePath. Other "$" properties are ignored. Any other
            // object property counts when it is named "send" or has "b" equal to "send"; a missing
            // "b" reads as null and does not match.
            if (jo == null)
                return false;
            foreach (Newtonsoft.Json.Linq.JProperty prop in jo.Properties()) {
                if (prop == null)
                    continue;
                string name = prop.Name;
                if (string.Equals(name, "$f", StringComparison.OrdinalIgnoreCase)) {
                    if (prop.Value is Newtonsoft.Json.Linq.JObject files) {
                        foreach (Newtonsoft.Json.Linq.JProperty fileProp in files.Properties()) {
                            if (IsSendConfigDeviceFilePath(fileProp.Name))
                                return true;
                        }
                    }
                } else if (!string.IsNullOrEmpty(name) && name[0] == '$') {
                    // $var, etc
                } else if (prop.Value is Newtonsoft.Json.Linq.JObject block) {
                    if (string.Equals(block.Value<string>("b"), "send", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, "send", StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        public static bool IsSendConfigDeviceFilePath(string path) {
            if (string.IsNullOrEmpty(path))
                return false;
            // Backslashes are normalised and case is ignored, so "C:\\Cfg\\Net.ini" becomes
            // "c:/cfg/net.ini" and matches. Names containing "/http.ini." match as well as exact
            // ones.
            string p = path.ToLowerInvariant().Replace('\\', '/');
            return p.EndsWith("/modem.ini") ||
                p.EndsWith("/net.ini") ||
                p.EndsWith("/xfer.sh") ||
                p.EndsWith("/send-sms.sh") ||
                p.EndsWith("/send-user-sms.sh") ||
                p.EndsWith("/mqtt.ini") ||
                p.EndsWith("/http.ini") ||
                p.Contains("/http.ini.");
        }

        public bool hasSendConfigFiles() {
            if (_configFiles == null)
                return false;
            foreach (var kv in _configFiles) {
                ConfigFile cf = kv.Value;
                if (cf == null)
                    continue;
                // The original content is preferred, so a file counts even after its current
                // content was emptied. The path falls back to the map key.
                byte[] content = cf.getOriginalContent() ?? cf.getContent();
                if (content == null || content.Length == 0)
                    continue;
                if (IsSendConfigDeviceFilePath(cf.getPath() ?? kv.Key))
                    return true;
            }
            return false;
        }

        public bool removeSendConfiguration() {
            try {
                Dictionary<string, object> dic = new Dictionary<string, object>();

                // delete configutation files before deleting block settings
                object sendValue = _paramsHolder.getValue("send", ParamReturnType.direct);
                if (sendValue is Dictionary<string, object> dicCast) {
                    dic = dicCast;
                }
                deleteTemplateFromFiles("send", dic, null);
                _paramsHolder.removeBlock("send");

                return true;
            } catch (Exception ex) {
                // Any failure is logged as a warning and reported as false instead of being
                // thrown.
                Trace.TraceWarning("removeSendConfiguration failed: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes a block's traces from the files: its main cron lines, the template file
        /// contents, the outputs of its file-type fields and its cron-field lines. Templates are
        /// loaded from the reader when none are given, and nothing happens when no template
        /// matches.
        /// </summary>
        protected void deleteTemplateFromFiles(string fullname, Dictionary<string, object> dic, IEnumerable<IBlockInfo> templates) {
            if (templates == null) {
                IBoardInfosReader bir = getBoardInfosReader();
                if (bir != null) {
                    templates = bir.getConfigTemplates(_paramsHolder._context, _templatesVariant);
                }
            }
            if (templates == null) return;
            IBlockInfo[] cts = PHU.getTemplate(PHU.getFirstNameFromList(fullname, dic), templates);
            IBlockInfo ct = null;
            if (cts.Length > 0) {
                // Only the first template found for the block name is used.
                ct = cts[0];
            }
            if (ct == null) return;
            if (ct.getCron()!=null && ct.getCronCommand() != null) {
                removeAllCronLines(ct.getCronCommand(), null);
            }
            ConfigFile cf = null;
            foreach (var file in ct.getFiles()) {
                if (_configFiles.TryGetValue(file.getPath().ToLowerInvariant(), out cf)) {
                    if (cf!=null) {
                        // Each existing file of the template has the block's content removed by
                        // the template file's own logic.
                        file.removeFileContent(null, cf, _paramsHolder._context);
                    }
                }
            }
            IContext mc = null;
            foreach (var fi in ct.getFields().Values) {
                if (fi.has(FBase.file)) {
                    Dictionary<string, object> dic2 = new Dictionary<string, object>();
                    foreach (var item in dic) {
                        // Keys are made relative to the template, so with template name "send" the
                        // key "send.host" becomes "host". The dot that follows the name is dropped
                        // by the extra character.
                        if (item.Key.StartsWith(ct.name())) {
                            dic2[item.Key.Substring(ct.name().Length+1)] = item.Value;
                        } else {
                            dic2[item.Key] = item.Value;
                        }
                    }
                    mc = new DictionaryContext(dic2, null);
                    string name = fi.getFileName(mc);
                    if (name != null) {
                        name = name.ToLowerInvariant();
                        if (_configFiles.TryGetValue(name, out cf)) {
                            if (cf != null) {
                                cf.setContent(new byte[0]);
                            }
                        }
                    }
                }
                // delete the crontab
                if (fi.gets(FBase.command, null)!=null && fi.getType()== ConfigType.cronType) {
                    removeAllCronLines(fi.gets(FBase.command, null), null);
                    if (fi.getOldCommands() != null) {
                        foreach (var oldComm in fi.getOldCommands()) {
                            removeAllCronLines(oldComm, null);
                        }
                    }
                }
            }
        }
        public TemplatedParamsInfos getInfos() {
            return new TemplatedParamsInfos(this);
        }
        public string getFirstTemplateWithUs() {
            // Picks the first template that holds a field with the "VCalibrate" control type.
            string[] lst = getTemplatesWithControl("VCalibrate", true);
            if (lst!=null && lst.Length>=1) {
                return lst[0];
            }
            return null;
        }
        /// <summary>
        /// Scans all parameters for fields with the given control type. The first match becomes a
        /// template prefix by removing ".&lt;fieldName&gt;"; later matches are added as full
        /// parameter names. With no match, the result is a one-element array holding null.
        /// </summary>
        public string[] getTemplatesWithControl(string controlName, bool returnFirst) {
            List<string> lst = null;
            string tempName = null;
            foreach (var kv in toDictionary()) {
                IFieldInfoWithContext fwc = getDefinition(kv.Key);
                if (fwc != null && String.Equals(fwc.getControlType(), controlName, StringComparison.OrdinalIgnoreCase)) {
                    if (tempName == null) {
                        tempName = kv.Key;
                        if (tempName.EndsWith("." + fwc.name())) {
                            tempName = tempName.Substring(0, tempName.Length - fwc.name().Length - 1);
                        }
                        if (returnFirst) {
                            return new string[] { tempName };
                        }
                    } else {
                        if (lst == null) {
                            lst = new List<string>();
                            lst.Add(tempName);
                        }
                        lst.Add(kv.Key);
                    }
                }
            }
            if (lst == null) {
                return new string[] { tempName }; 
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Walks templates and list slots in the same way as toFiles, but over direct values, and
        /// maps each concrete prefix that has values to its template. For example, "inputs[0].ana."
        /// and "inputs[1].ana." both map to the same template. Returns null when there are no
        /// definitions or no reader.
        /// </summary>
        public Dictionary<string, IBlockInfo> getUsedTemplates() {
            if (_paramsHolder._defDic.Count > 0) {
                IBoardInfosReader bir = getBoardInfosReader();
                if (bir!=null) {
                    Dictionary<string, IBlockInfo> ret = new Dictionary<string, IBlockInfo>();
                    List<IBlockInfo> cts = bir.getConfigTemplates(_paramsHolder._context, _templatesVariant);
                    Dictionary<string, object> allparams = _paramsHolder.getAllParameters(ParamReturnType.direct);
                    foreach (IBlockInfo ct in cts) {
                        List<Dictionary<string, object>> children = null;
                        int childrenCount = 0;
                        string optPrefix = getTemplatePrefix(ct, true);
                        if (optPrefix != null) {
                            if (optPrefix.Contains("[]")) {
                                int ind = optPrefix.IndexOf("[]");
                                string defName = optPrefix.Substring(0, ind);
                                children = _paramsHolder.getValue(defName, ParamReturnType.direct) as List<Dictionary<string, object>>;
                                if (children == null || children.Count == 0) continue;
                                optPrefix = optPrefix.Substring(0, ind + 1) + "0" + optPrefix.Substring(ind + 1);
                                childrenCount++;
                            }
                            while (true) {
                                Dictionary<string, object> localDic = _paramsHolder.getTemplateValues(allparams, optPrefix, false);
                                if (localDic.Count > 0) {
                                    if (ct.getValid() != null) {
                                        try {
                                            // The validity expression is evaluated and its result
                                            // ignored, so a template is counted as used whenever
                                            // it has values.
                                            ct.getValid().getBoolValue(new ParamsHolder.PrefixedMathContext(_paramsHolder, optPrefix));
                                        } catch {
                                        }
                                    }
                                    ret[optPrefix] = ct;
                                }
                                if (children == null || children.Count <= childrenCount) {
                                    break;
                                }
                                int fi = optPrefix.IndexOf('[');
                                int li = optPrefix.IndexOf(']');
                                optPrefix = optPrefix.Substring(0, fi + 1) + (childrenCount++).ToString() + optPrefix.Substring(li);
                            }
                        }
                    }
                    return ret;
                }
            }
            return null;
        }

        public List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>> getParamDefinitions() {
            // Definitions are refreshed first. The result follows ascending UI weight, and names
            // with no described parameters are left out.
            initConfig();
            List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>> ret = new List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>>();
            foreach (string s in firstLevelParams.Values) {
                List<KeyValuePair<string, IFieldInfo>> l = _paramsHolder.getParametersDescription(s);
                if (l!=null && l.Count>0) {
                    ret.Add(new KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>(s, l));
                }
            }
            return ret;
        }

        public string getParametersListSlotName(string name, IBlockInfo template) {
            object defsize = null;
            if (name.EndsWith("[]")) {
                // For "name[]", reads "name#emptyslot". A missing value gives "name[0]", and 3.0
                // gives "name[3]". The result is null when the given template already occupies a
                // slot in that list, or when the value is not a non-negative number.
                defsize = _paramsHolder.getValue(name.Substring(0,name.LastIndexOf("[]"))+"#emptyslot", ParamReturnType.valueInParamUnit);
                if (defsize == null) {
                    return name.Replace("[]", "[0]");
                } else if (defsize is double && ((double)defsize) >= 0) {
                    if (template!=null) {
                        List<KeyValuePair<int, IBlockInfo>> l = _paramsHolder.getUsedTemplates(name.Substring(0, name.LastIndexOf("[]")));
                        if (l!=null) {
                            foreach (var kib in l) {
                                if (kib.Value == template) {
                                    return null;
                                }
                            }
                        }
                    }
                    return name.Replace("[]", "[" + ((int)((double)defsize)).ToString() + "]");
                }
            }
            return null;
        }
        public List<KeyValuePair<IContext, IFileInfos>> getUsedFileInfos() {
            List<KeyValuePair<IContext, IFileInfos>> rc = new List<KeyValuePair<IContext, IFileInfos>>();
            Dictionary<string, IBlockInfo> usedTemplates = getUsedTemplates();
            if (usedTemplates != null) {
                foreach (var kv in usedTemplates) {
                    foreach (var fi in kv.Value.getFiles()) {
                        if (fi.getExtraInfos()!=null) {
                            // Only files with extra information are returned, each paired with its
                            // template's prefixed context.
                            rc.Add(new KeyValuePair<IContext, IFileInfos>(new ParamsHolder.PrefixedMathContext(_paramsHolder, kv.Key), fi.getExtraInfos()));
                        }
                    }
                }
            }
            return rc;
        }
        public KeyValuePair<string, int>[] getSensors() {
            List<Doublet<String, Object>> serials = new List<Doublet<String, Object>>();
            // Serial numbers and SMS ids are paired by position up to the shorter list. A pair is
            // kept only when the serial is a non-empty string and the id is a number above 0.
            getAll("actions.device[].retrieve.sn", serials);
            if (serials.Count == 0) {
                return new KeyValuePair<string, int>[0];
            }
            List<Doublet<string, object>> smsIds = new List<Doublet<string, object>>();
            getAll("actions.device[].retrieve.smsid", smsIds);
            List<KeyValuePair<string, int>> sensors = new List<KeyValuePair<string, int>>();
            for (int i = 0; i < serials.Count && i < smsIds.Count; i++) {
                string snd = serials[i].Value as string;
                int id = smsIds[i].Value is double ? (int)((double)smsIds[i].Value) : -1;
                if (!String.IsNullOrEmpty(snd) && id > 0) {
                    sensors.Add(new KeyValuePair<string, int>(snd,id));
                }
            }
            return sensors.ToArray();
        }

        public Dictionary<string, IContext> getContexts() {
            Dictionary<string, IContext> rc = new Dictionary<string,IContext>();
            // The holder's default context is listed as "<root>", and the base template's empty
            // prefix as "<base>".
            rc.Add("<root>", getDefaultMathContext());
            Dictionary<string, IBlockInfo> usedTemplates = getUsedTemplates();
            if (usedTemplates != null) {
                foreach (var kv in usedTemplates) {
                    string optPrefix = kv.Key;
                    if (optPrefix != null) {
                        rc.Add(!String.IsNullOrEmpty(optPrefix) ? optPrefix : "<base>", new ParamsHolder.PrefixedMathContext(getParamsHolder(), optPrefix));
                    }
                }
            }
            return rc;
        }
        public void setSensors(List<KeyValuePair<string, int>> sensors) {
            // The whole device list is cleared before writing. Each SMS id is written only when
            // its serial number was accepted.
            deleteValue("actions.device");
            for (int i = 0; i < sensors.Count; i++) {
                if (setValue(String.Format("actions.device[{0}].retrieve.sn", i), sensors[i].Key, true)) {
                    setValue(String.Format("actions.device[{0}].retrieve.smsid", i),sensors[i].Value, true);
                }
            }
        }
        public bool hasSensors() {
            // True when any list slot has a serial number, without falling back to defaults.
            return getValue("actions.device[].retrieve.sn", false)!=null;
        }
        public void setRfPower(int value) {
            // Both existence flags are enabled before the power value is written, each with
            // validation.
            setValue("system.IfExistsRF", true, true);
            setValue("system.IfExistsRFPower", true, true);
            setValue("system.rfpower", value, true);
        }
        public bool canApplyTo(IJIDevice device) {
            // Rejects a missing device or parameter set, and a different device type when the
            // other device reports one. Every template used here must also pass the board test of
            // the other device in its own default context.
            if (device == null || device.getCurrentParams() == null) return false;
            if (device.getDeviceType()!=null && !_device.getDeviceType().Equals(device.getDeviceType())) {
                return false;
            }
            IContext context = device.getCurrentParams().getDefaultMathContext();
            // if a template is not found in the device templates
            foreach (var item in getUsedTemplates().Values) {
                if (!item.testForDevice(device.getDeviceState().getBoards(), context)) {
                    return false;
                }
            }
            return true;
        }
        public IBlockInfo getBaseTemplate() {
            return _paramsHolder.getBaseTemplate();
        }
        /// <summary>
        /// Writes the template's cron values into crontab files. The main and auxiliary slot
        /// numbers come from "_CronNumber" and "_CronNumber1". When both hold the same number, the
        /// auxiliary slot is moved up by one, so 2 and 2 become 2 and 3.
        /// </summary>
        private void UpdateCrontabs(IBlockInfo ct, Dictionary<string, object> localDic, string optPrefix) {
            object val;
            if (!String.IsNullOrEmpty(ct.getCron()) && !String.IsNullOrEmpty(ct.getCronCommand())) {
                int cron1 = -1;
                int cron2 = -1;
                if (localDic.TryGetValue("_CronNumber", out val) && val is int) {
                    cron1 = (int)val;
                }
                if (localDic.TryGetValue("_CronNumber1", out val) && val is int) {
                    cron2 = (int)val;
                }
                if (cron1 == cron2 && cron1 != -1) {
                    cron2++;
                }
                string mainCron;
                if (!localDic.TryGetValue(ct.getCron(), out val) || val == null) {
                    mainCron = null;
                } else {
                    mainCron = val.ToString();
                }
                string auxCron;
                // An auxiliary cron is used only together with a non-empty main cron, and it is
                // dropped when the auxiliary field's group flag is false.
                if (String.IsNullOrEmpty(mainCron) || ct.getAuxCron() == null || String.IsNullOrEmpty(ct.getAuxCron().getValue())) {
                    auxCron = null;
                } else if (!localDic.TryGetValue(ct.getAuxCron().getValue(), out val) || val == null) {
                    auxCron = null;
                } else {
                    auxCron = val.ToString();
                }
                if (auxCron != null) {
                    IFieldInfo auxDef = _paramsHolder.getDefinitionOld(optPrefix + ct.getAuxCron().getValue());
                    if (auxDef != null && !String.IsNullOrEmpty(auxDef.getGroupName()) && localDic.TryGetValue(auxDef.getGroupName(), out val) && val is bool && !(bool)val) {
                        auxCron = null;
                    }
                }
                List<ConfigFile> usedFiles = new List<ConfigFile>();
                if (!String.IsNullOrEmpty(mainCron)) {
                    if (String.IsNullOrEmpty(auxCron)) {
                        // With no auxiliary cron, the main lines go to the unnumbered
                        // "/system/crontab" (slot -2) as active lines.
                        cron1 = -2;
                        usedFiles.Add(setCronNum(ct.getCronCommand(), ref cron1, mainCron, true));
                    } else {
                        // Main and auxiliary lines go to their numbered files. The main file keeps
                        // its current active state (active when unknown), and the auxiliary one
                        // keeps its own (inactive when unknown). A slot that had to change is
                        // written back as a double under "_cronNumber" or "_cronNumber1".
                        int n = cron1;
                        usedFiles.Add(setCronNum(ct.getCronCommand(), ref n, mainCron, isCronActive(n) ?? true));
                        if (n != cron1) {
                            localDic["_cronNumber"] = (double)n;
                        }
                        n = cron2;
                        usedFiles.Add(setCronNum(ct.getCronCommand(), ref n, auxCron, isCronActive(n).GetValueOrDefault()));
                        if (n != cron2) {
                            localDic["_cronNumber1"] = (double)n;
                        }
                    }
                }
                // Lines with this command are removed from every other crontab file. With no main
                // cron, no file is excluded and all such lines go.
                removeAllCronLines(ct.getCronCommand(), usedFiles);
            }
            // Other crons first drop their old commands everywhere. An empty value then removes
            // the command's lines everywhere, and a value writes them to the unnumbered crontab.
            foreach (IFieldInfo cron in ct.getOtherCrons()) {
                string otherCron = null;
                if (cron.getOldCommands() != null) {
                    foreach (string oldCmd in cron.getOldCommands()) {
                        removeAllCronLines(oldCmd, null);
                    }
                }
                if (localDic.TryGetValue(cron.name(), out val) && val != null) {
                    otherCron = val.ToString();
                }
                if (String.IsNullOrEmpty(otherCron)) {
                    removeAllCronLines(cron.gets(FBase.command, null), null);
                } else {
                    int cronNum = -2;
                    setCronNum(cron.gets(FBase.command, null), ref cronNum, otherCron, true);
                }
            }
        }
        /// <summary>
        /// A negative number finds only "/system/crontab". A number n finds
        /// "/system/crontab&lt;n&gt;" or "/system/_crontab&lt;n&gt;". Matching ignores case, and
        /// only ConfigCronFile entries are considered.
        /// </summary>
        public ConfigCronFile getCrontabFile(IEnumerable<ConfigFile> configFiles, int num) {
            foreach (ConfigFile cf in configFiles) {
                if (cf is ConfigCronFile) {
                    if (num < 0 && String.Equals(cf.getPath(), "/system/crontab", StringComparison.InvariantCultureIgnoreCase)) {
                        return (ConfigCronFile)cf;
                    }
                    if (num >= 0) {
                        if (String.Equals(cf.getPath(), "/system/crontab" + num.ToString(), StringComparison.InvariantCultureIgnoreCase) || String.Equals(cf.getPath(), "/system/_crontab" + num.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                            return (ConfigCronFile)cf;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The local result takes priority when it holds an int. Otherwise the stored
        /// "&lt;prefix&gt;_CronNumber" (or "_CronNumber1") is read as a double, so 4.0 gives 4.
        /// Missing values give -1.
        /// </summary>
        public int getSavedCronNumber(Dictionary<string, object> localDic, string optPrefix, bool main) {
            object val;
            int rc = -1;
            string key = "_CronNumber";
            if (!main) {
                key += "1";
            }
            if (localDic.TryGetValue(key, out val) && val is int) {
                rc = (int)val;
            } else {
                val = _paramsHolder.getValue(optPrefix + key, ParamReturnType.stored);
                if (val is double) {
                    rc = (int)(double)val;
                }
            }
            return rc;
        }
        /// <summary>
        /// Reads cron lines back into template values, in the reverse direction of UpdateCrontabs.
        /// Returns true only when the template has a main cron and command.
        /// </summary>
        public bool UpdateFromCron(IBlockInfo ct, List<ConfigFile> configFiles, Dictionary<string, object> localDic, string optPrefix) {
            ConfigCronFile baseCrontabFile = getCrontabFile(configFiles, -1);
            // Each other cron gets the base crontab lines for its command and old commands, joined
            // with CRLF.
            if (ct.getOtherCrons().Count>0 && baseCrontabFile!=null) {
                foreach (IFieldInfo cron in ct.getOtherCrons()) {
                    List<CronLine> lines = baseCrontabFile.getParser().getLines(cron.gets(FBase.command, null), false, true);
                    // research using old commands if any results
                    if (cron.getOldCommands() != null) {
                        foreach (string oldcmd in cron.getOldCommands()) {
                            lines.AddRange(baseCrontabFile.getParser().getLines(oldcmd, false, true));
                        }
                    }
                    string s = StringUtilities.Join("\r\n", lines, true);
                    localDic[cron.name()] = s;
                }
            }
            if (!String.IsNullOrEmpty(ct.getCron()) && !String.IsNullOrEmpty(ct.getCronCommand())) {
                string mainCron = null;
                string auxCron = null;
                // A slot of -1 resolves to the base crontab, so that file is skipped below and its
                // lines are not counted twice.
                int cron1 = getSavedCronNumber(localDic, optPrefix, true);
                int cron2 = getSavedCronNumber(localDic, optPrefix, false);
                ConfigCronFile cronFile1 = getCrontabFile(configFiles, cron1);
                ConfigCronFile cronFile2 = getCrontabFile(configFiles, cron2);
                // The base crontab gives the main lines. If it exists but has none, mainCron
                // becomes empty rather than null, which starts the fallback search below.
                if (baseCrontabFile != null) {
                    string s = findTextCronLinesForTemplate(baseCrontabFile, ct);
                    if (s != null) {
                        mainCron = s;
                    } else if (mainCron==null) mainCron = String.Empty;
                }
                // Lines from the numbered main file are appended to those from the base file.
                if (cronFile1 != null && cronFile1!=baseCrontabFile) {
                    string s = findTextCronLinesForTemplate(cronFile1, ct);
                    if (s!=null) {
                        if (!String.IsNullOrEmpty(mainCron)) {
                            mainCron = mainCron + "\r\n" + s;
                        } else {
                            mainCron = s;
                        }
                    } else if (mainCron==null) mainCron = " ";
                }
                if (cronFile2 != null && cronFile2!= baseCrontabFile) {
                    string s = findTextCronLinesForTemplate(cronFile2, ct);
                    if (s != null) {
                        auxCron = s;
                    } else if (mainCron==null) auxCron = String.Empty;
                }
                
                // When nothing was found in the given files, the same search is repeated in this
                // instance's own file map.
                if (mainCron==String.Empty) {
                    if (baseCrontabFile == null) {
                        baseCrontabFile = getCrontabFile(_configFiles.Values, -1);
                        if (baseCrontabFile!=null) {
                            string s = findTextCronLinesForTemplate(baseCrontabFile, ct);
                            if (s != null) {
                                mainCron = s;
                            }
                        }
                    }
                    if (cronFile1 == null && cron1 >= 0) {
                        cronFile1 = getCrontabFile(_configFiles.Values, cron1);
                        if (cronFile1 != null) {
                            string s = findTextCronLinesForTemplate(cronFile1, ct);
                            if (s != null) {
                                mainCron = s;
                            }
                        }
                    }
                    if (cronFile2 == null && cron2 >=0) {
                        cronFile2 = getCrontabFile(_configFiles.Values, cron2);
                        if (cronFile2 != null) {
                            string s = findTextCronLinesForTemplate(cronFile2, ct);
                            if (s != null) {
                                auxCron = s;
                            }
                        }
                    }
                }
                // A main cron that was never found is stored as a single space instead of null.
                localDic[ct.getCron()] = mainCron == null ? " " : mainCron;
                if (auxCron != null && ct.getAuxCron() != null) {
                    localDic[ct.getAuxCron().getValue()] = auxCron;
                }
                return true;
            }
            return false;
        }
        protected string findTextCronLinesForTemplate(ConfigCronFile cronFile, IBlockInfo template) {
            CronLine[] l = findCronLinesForTemplate(cronFile, template);
            if (l.Length == 0) return null;
            return StringUtilities.Join("\r\n", l, true);
        }

        /// <summary>
        /// Lines with the current command are preferred. Old commands are tried only when none
        /// match, in order, stopping at the first that finds lines.
        /// </summary>
        protected CronLine[] findCronLinesForTemplate(ConfigCronFile cronFile, IBlockInfo template) {
            List<CronLine> lines = new List<CronLine>();
            lines.AddRange(cronFile.getParser().getLines(template.getCronCommand(), false, true));
            if (lines.Count == 0 && template.getOldCronCommands() != null && template.getOldCronCommands().Length > 0) {
                foreach (string oldComm in template.getOldCronCommands()) {
                    lines.AddRange(cronFile.getParser().getLines(oldComm, false, true));
                    if (lines.Count > 0) {
                        break;
                    }
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Puts the cron lines for one command into the crontab file for a slot and returns it.
        /// Slot -2 or lower means the unnumbered "/system/crontab", and slot 2 means
        /// "/system/crontab2", or "/system/_crontab2" when inactive. Slot -1 asks for a new number.
        /// </summary>
        private ConfigFile setCronNum(string cronCommand, ref int cronnum, string cron, bool active) {
            ConfigFile actualFile = null;
            ConfigCronFile rc = null;
            string strn = cronnum < -1 ? String.Empty : cronnum.ToString();
            string[] lcron = cron.Split(new string[] { "\r\n","\r", "\n" },StringSplitOptions.RemoveEmptyEntries);
            string sActive = "/system/" + (active ? "" : "_") + "crontab" + strn;
            string sDeactive = "/system/" + (active ? "_" : "") + "crontab" + strn;
            if (cronnum != -1) {
                if (_configFiles.TryGetValue(sActive, out actualFile) || _configFiles.TryGetValue(sDeactive, out actualFile)) {
                    if (actualFile is ConfigCronFile) {
                        rc = (ConfigCronFile)actualFile;
                    }
                    // we check that there is no contradictory line -> if so we return -1 asking to found a new cronnumber
                    if (strn != String.Empty && rc != null && rc.getParser().Lines.Count > 0 && rc.getParser().getLines(cronCommand,false,true).Count==0) {
                        cronnum = -1;
                    }
                }
            }
            if (cronnum == -1) {
                cronnum = getFirstFreeCronNumber();
                // The call is repeated with the free slot found by getFirstFreeCronNumber.
                return setCronNum(cronCommand, ref cronnum, cron, active);
            }
            // The file is created under the path for the requested state, or copied there when it
            // was found under the path for the other state. The other path is then removed, so
            // only one of the pair remains.
            if (rc == null) {
                rc = new ConfigCronFile(sActive, new byte[0]);
                _configFiles[sActive] = rc;
            } else if (String.Equals(rc.getPath(), sActive, StringComparison.InvariantCultureIgnoreCase)) {
                // the cron file is already the good
                // do nothing
            } else {
                rc = new ConfigCronFile(sActive, rc.getContent());
                _configFiles[sActive] = rc;
            }
            _configFiles.Remove(sDeactive);

            // loop on existing crons with same command and !active, and remove them if not included in the list
            for (int i = 0; i < rc.getParser().Lines.Count; i++) {
                if (rc.getParser().Lines[i] != null && rc.getParser().Lines[i].Command == cronCommand) {
                    bool found = true;
                    for(int k=0;k<lcron.Length;k++) {
                        string cr = lcron[k];
                        if (cr != null) {
                            // Each spec is the schedule part, joined with the command and parsed.
                            // Specs that fail to parse are skipped.
                            CronLine cl = CronLine.parseLine(cr +" " + cronCommand);
                            lcron[k] = null;
                            if (cl == null) continue;
                            cl.Parser = rc.getParser();
                            rc.getParser().Lines[i] = cl;
                            found = false;
                            break;
                        }
                    }
                    if (found) {
                        rc.getParser().Lines.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Specs left over after all existing lines were reused are appended as new lines.
            for (int i = 0; i < lcron.Length; i++) {
                string cr = lcron[i];
                if (cr != null) {
                    CronLine cl = CronLine.parseLine(cr+" "+cronCommand);
                    if (cl != null) {
                        rc.getParser().Lines.Add(cl);
                    }
                }
            }
            return rc;
        }
        /// <summary>
        /// Return the first free crontabn (crontab or _crontab)
        /// For example if in configFiles there are crontab0 and _crontab2, it will return 1.
        /// </summary>
        public int getFirstFreeCronNumber() {
            // Only non-empty files with a number after "crontab" count. The unnumbered base
            // crontab is ignored. Used numbers {0, 1, 3} give 2, and none give 0.
            int rc = 0; int n = -1;
            List<int> li = new List<int>();
            foreach (ConfigFile cf in _configFiles.Values) {
                string p = cf.getPath();
                if (p.IndexOf("crontab") >= 0 && cf.getContent() != null && cf.getContent().Length != 0) {
                    n = StringUtilities.getIntValue(p, p.IndexOf("crontab") + "crontab".Length, p.Length) ?? -1;
                    if (n >=0) {
                        li.Add(n);
                    }
                }
            }
            if (li.Count == 0) {
                return 0;
            }
            li.Sort();
            foreach (int i in li) {
                if (rc != i) break;
                rc++;
            }
            return rc;
        }

        protected bool? isCronActive(int cronnum) {
            // Negative slots count as active, an unknown slot gives null, and otherwise a file is
            // active unless its path contains "/_".
            if (cronnum < 0) return true;
            ConfigFile cf = getCrontabFile(_configFiles.Values, cronnum);
            if (cf == null) return null;
            return !cf.getPath().Contains("/_");
        }

        protected void removeAllCronLines(string command, List<ConfigFile> exclude) {
                // Strips the command's lines from every crontab file, except the excluded ones.
                foreach (ConfigFile cf in _configFiles.Values) {
                    if (cf is ConfigCronFile) {
                        if (exclude!=null && exclude.Contains(cf)) {
                            continue;
                        }
                        ((ConfigCronFile)cf).getParser().removeLines(command, false);
                    }
                
            }
        }
        public System.Resources.ResourceManager getBaseResourceManager() {
            return getParamsHolder().getBaseTemplate().getResourceManager();
        }

        public MathParser getMathParser() {
            return getParamsHolder().getBaseTemplate().getMathParser();
        }

        public string getName() {
            // Returns the "info.Name" value only when it is a string, otherwise null.
            return getValue("info.Name", false) as string;
        }

        public string getTemplateEdit() {
            return null;
        }
        #endregion Template File Reading
        /// <summary>
        /// Holds one template match for insertion: the prefix, later replaced by its concrete slot,
        /// the current template, the old layout that actually matched if any, the values read and
        /// the file matches used by TestRead.
        /// </summary>
        protected class TemplateReadResult {
            string _optPrefix;
            IBlockInfo _ct;
            IBlockInfo _ctChild;
            Dictionary<string, object> _res;
            List<TemplateMatchResult> _match;
            public TemplateReadResult(string optPrefix, IBlockInfo ct, Dictionary<string,object> res, List<TemplateMatchResult> matchResult) {
                _optPrefix = optPrefix;
                _ct = ct;
                _res = res;
                _match = matchResult;
            }
            public TemplateReadResult(string optPrefix, IBlockInfo ct, IBlockInfo child, Dictionary<string, object> res, List<TemplateMatchResult> matchResult) : this(optPrefix, ct, res, matchResult) {
                _ctChild = child;
            }
            public string OptPrefix {
                get {
                    return _optPrefix;
                }
                set {
                    _optPrefix = value;
                }
            }
            public IBlockInfo Template { get => _ct; }
            public IBlockInfo ChildTemplate {
                get {
                    return _ctChild;
                }
            }
            public Dictionary<string, object> Result {
                get {
                    return _res;
                }
            }
            public List<TemplateMatchResult> MatchResult {
                get {
                    return _match;
                }
            }
        }
    }
}
