/*
 * Collects every field that carries a data id param across all blocks of a params holder into one
 * registry keyed "block.dataId", and gives each entry an output channel. Each DataIdInfos gathers
 * the fields that play the rec, dt, ch, out and send-on-rf roles for one id, reads its settings
 * from tags on those fields, and can defer to a passthrough entry in another block. Most queries
 * first call update(), which rebuilds only while _invalidate is set. A rebuild scans the blocks,
 * joins link chains and assigns channels one depth level at a time. If the resulting channel
 * signature changed, it rebuilds the sorted views and notifies all inputs and outputs. Rebuilding
 * is armed in two steps: invalidate() sets the deferred flag, and invalidate(true) marks the
 * registry dirty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Owns the registry _dic and the channel allocator; getAll, recInfos and outInfos read _dic as
    /// it stands without calling update().
    /// </summary>
    public class DataIdController
    {
        /// <summary>
        /// One data id within one block; the role fields are filled by doUpdate, and most setting
        /// lookups try the roles in the order ch, dt, out, rec, sendOnRf.
        /// </summary>
        public class DataIdInfos
        {
            /// <summary>
            /// Field whose definition type name starts with "rec"; when set, its own value alone
            /// decides getRec.
            /// </summary>
            public IFieldNode _rec;
            /// <summary>
            /// Field whose type name starts with "dt", or the modbus command table field shared by
            /// every row entry of that table.
            /// </summary>
            public IFieldNode _dt;
            public IFieldNode _ch;
            /// <summary>
            /// Field whose definition is of the output type.
            /// </summary>
            public IFieldNode _out;
            /// <summary>
            /// Field whose type name starts with "srf"; neither constructor sets it, only doUpdate
            /// does.
            /// </summary>
            public IFieldNode _sendOnRf;

            /// <summary>
            /// Id without the block prefix; entries made from modbus command table rows carry a
            /// "_j" suffix, which getModbusCommandTableLine uses to pick the row.
            /// </summary>
            public string _dataId;
            public BlockNode _block;
            public string _cronId;
            /// <summary>
            /// Entry named by this entry's dataIdLink tag, looked up in the same block during a
            /// rebuild.
            /// </summary>
            public DataIdInfos _linkedTo;
            /// <summary>
            /// Set only on the last entry of a link chain, and lists every entry whose chain ends
            /// there, including indirect ones.
            /// </summary>
            public List<DataIdInfos> _linkedFrom;
            public string _passthroughString;
            public DataIdInfos _passthrough;
            /// <summary>
            /// Int32.MinValue means no channel was assigned; it stays that way for entries that do
            /// not exist or whose depth is never visited, and the "&gt;= 0" filters in the table
            /// builders then skip them.
            /// </summary>
            public int _outChannel = Int32.MinValue;
            /// <summary>
            /// After a rebuild this holds the block's "depth" param, or 0 when that param is
            /// missing.
            /// </summary>
            public int _cronBlockDepth = -1;
            /// <summary>
            /// Cleared once a lookup finds no dataIdPass tag, so later passthrough calls return
            /// null without searching; entries are created anew on each rebuild, so it starts out
            /// true again then.
            /// </summary>
            public bool _hasPassthrough = true;

            // data cached
            private FieldParamNode _tagTTL;
            /// <summary>
            /// Each cached param below is stored only when its lookup finds something, so a missing
            /// tag is searched for again on every call.
            /// </summary>
            private FieldParamNode _tagDevice;
            private FieldParamNode _pGroup;
            private FieldParamNode _pUIWeight;
            private FieldParamNode _tagRec;
            private FieldParamNode _tagSrf;
            private FieldParamNode _tagDt;
            private FieldParamNode _tagCh;
            private FieldParamNode _tagChSize;
            private FieldParamNode _tagLink;
            private FieldParamNode _tagPass;
            private FieldParamNode _tagChMin;
            private FieldParamNode _pExists;
            private FieldParamNode _tagTiming;
            private FieldParamNode _tagIsLocalRec;
            private Dictionary<string, FieldParamNode> _relatedTags = new Dictionary<string, FieldParamNode>();
            /// <summary>
            /// Cached by getTranslation; it stays null, and is looked up again, while no
            /// translation is found.
            /// </summary>
            protected string _translation;

            /// <summary>
            /// Role fields start out null; doUpdate assigns them as it finds fields carrying this
            /// id.
            /// </summary>
            public DataIdInfos(BlockNode block, string dataId)
            {
                this._block = block;
                this._dataId = dataId;
            }

            /// <summary>
            /// Sets four roles at once; _sendOnRf stays null.
            /// </summary>
            public DataIdInfos(BlockNode block, string dataId, IFieldNode rec, IFieldNode dt, IFieldNode ch, IFieldNode output)
            {
                this._block = block;
                this._dataId = dataId;
                this._rec = rec;
                this._dt = dt;
                this._ch = ch;
                this._out = output;
            }


            public string name()
            {
                return this._dataId;
            }

            /// <summary>
            /// Same form as the keys of _dic, so the result can be passed straight to find.
            /// </summary>
            public string fullname()
            {
                return DataIdInfos.getFullName(this._block, this._dataId);
            }

            /// <summary>
            /// Joins with a dot, so block "b1" and id "t" give "b1.t".
            /// </summary>
            static public string getFullName(BlockNode bn, string dtid)
            {
                return bn.name() + "." + dtid;
            }

            /// <summary>
            /// Case-insensitive substring test, so part "B1.temp" also matches an entry whose full
            /// name is "b1.t".
            /// </summary>
            public bool isInFields(string part)
            {
                return part.IndexOf(this.fullname(), StringComparison.OrdinalIgnoreCase) >= 0;
            }

            /// <summary>
            /// True as soon as any element of parts matches; an empty array gives false.
            /// </summary>
            public bool isInFields(string[] parts)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    if (this.isInFields(parts[i]))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns the first tag found in the role order ch, dt, out, rec, sendOnRf, or null
            /// when no role field is set or none has the tag.
            /// </summary>
            public FieldParamNode getTag(string tagName)
            {
                FieldParamNode p = this._ch != null ? this._ch.getTag(tagName) : null;

                if (p == null && this._dt != null)
                {
                    p = this._dt.getTag(tagName);
                }
                if (p == null && this._out != null)
                {
                    p = this._out.getTag(tagName);
                }
                if (p == null && this._rec != null)
                {
                    p = this._rec.getTag(tagName);
                }
                if (p == null && this._sendOnRf != null)
                {
                    p = this._sendOnRf.getTag(tagName);
                }
                return p;
            }

            /// <summary>
            /// Returns null both when the tag is missing and when its value is null.
            /// </summary>
            public object getTagValue(string tagName)
            {
                FieldParamNode tag = this.getTag(tagName);
                if (tag == null)
                {
                    return null;
                }
                else
                {
                    return tag.getValue();
                }
            }

            /// <summary>
            /// The entry's own dataIdTTL tag wins and falls back to 0 if it doesn't parse; without
            /// the tag the value comes from the passthrough chain, and from 0 when there is no
            /// passthrough.
            /// </summary>
            public int getTTL()
            {
                FieldParamNode tag = this._tagTTL == null ? this._tagTTL = this.getTag("dataIdTTL") : this._tagTTL;
                if (tag != null)
                {
                    return PHU.asInt(tag.getValue(ParamReturnType.BASIC), 0);
                }

                if (this.getPassthrough() == null)
                {
                    return 0;
                }

                return this.getPassthrough().getTTL();
            }

            /// <summary>
            /// Same lookup order as getTTL: the dataIdLocalRec tag, then the passthrough, then
            /// false. Rec entries flagged local are left out of the rec tables.
            /// </summary>
            public bool getIsLocalRec()
            {
                FieldParamNode tag = this._tagIsLocalRec == null ? this._tagIsLocalRec = this.getTag("dataIdLocalRec") : this._tagIsLocalRec;
                if (tag != null)
                {
                    return PHU.asBool(tag.getValue(ParamReturnType.BASIC), false);
                }

                if (this.getPassthrough() == null)
                {
                    return false;
                }

                return this.getPassthrough().getIsLocalRec();
            }

            /// <summary>
            /// A non-null device removes the entry from the channel collision set in
            /// internalFreeChannel and changes when doUpdate reallocates a linked entry.
            /// </summary>
            public string getDevice()
            {
                FieldParamNode tag = this._tagDevice == null ? this._tagDevice = this.getTag("dataIdDevice") : this._tagDevice;
                if (tag != null)
                {
                    return PHU.asString(tag.getValue(ParamReturnType.BASIC));
                }

                if (this.getPassthrough() == null)
                {
                    return null;
                }

                return this.getPassthrough().getDevice();
            }

            /// <summary>
            /// The inGroup param is searched once in role order and cached. Its value is then
            /// resolved on every call as a node name in the same block, and that node is returned
            /// only when its dataIdGroup tag is true.
            /// </summary>
            public IFieldNode getGroup()
            {
                FieldParamNode p = this._pGroup;
                if (p == null)
                {
                    p = this._ch != null ? this._ch.getParam(FView.inGroup) : null;

                    if (p == null && this._dt != null)
                    {
                        p = this._dt.getParam(FView.inGroup);
                    }
                    if (p == null && this._out != null)
                    {
                        p = this._out.getParam(FView.inGroup);
                    }
                    if (p == null && this._rec != null)
                    {
                        p = this._rec.getParam(FView.inGroup);
                    }
                    if (p == null && this._sendOnRf != null)
                    {
                        p = this._sendOnRf.getParam(FView.inGroup);
                    }
                    this._pGroup = p;
                }

                if (p != null)
                {
                    IFieldNode fn = this._block.findNode(PHU.asString(p.getValue()), null);
                    if (fn != null && PHU.asBool(fn.getTagValue("dataIdGroup"), false)) {
                        return fn;
                    }
                }

                return null;
            }

            /// <summary>
            /// Same role-order search for the uiWeight param; -1 when none is found, which
            /// createAllSorted turns into -1000 in the sort key.
            /// </summary>
            public double getUiWeight()
            {
                FieldParamNode p = this._pUIWeight;
                if (p == null)
                {
                    p = this._ch != null ? this._ch.getParam(FView.uiWeight) : null;

                    if (p == null && this._dt != null)
                    {
                        p = this._dt.getParam(FView.uiWeight);
                    }
                    if (p == null && this._out != null)
                    {
                        p = this._out.getParam(FView.uiWeight);
                    }
                    if (p == null && this._rec != null)
                    {
                        p = this._rec.getParam(FView.uiWeight);
                    }
                    if (p == null && this._sendOnRf != null)
                    {
                        p = this._sendOnRf.getParam(FView.uiWeight);
                    }
                    this._pUIWeight = p;
                }
                if (p != null)
                {
                    return PHU.asDouble(p.getValue());
                }
                return -1;
            }

            /// <summary>
            /// A rec field's own value decides and any dataIdRec tag is ignored; without a rec
            /// field only the tag counts, and false is returned when it is missing.
            /// </summary>
            public bool getRec()
            {
                if (this._rec == null)
                {
                    FieldParamNode tag = this._tagRec == null ? this._tagRec = this.getTag("dataIdRec") : this._tagRec;
                    return tag != null && PHU.asBool(tag.getValue(ParamReturnType.BASIC), false);
                }
                else
                {
                    return PHU.asBool(this._rec.getValue(ParamReturnType.BASIC), false);
                }
            }

            /// <summary>
            /// Same rule as getRec, applied to the srf field and the dataIdSendOnRf tag.
            /// </summary>
            public bool getSendOnRf()
            {
                if (this._sendOnRf == null)
                {
                    FieldParamNode tag = this._tagSrf == null ? this._tagSrf = this.getTag("dataIdSendOnRf") : this._tagSrf;
                    return tag != null && PHU.asBool(tag.getValue(ParamReturnType.BASIC), false);
                }
                else
                {
                    return PHU.asBool(this._sendOnRf.getValue(ParamReturnType.BASIC), false);
                }
            }

            /// <summary>
            /// A negative result means no data type; getExists, byDt users and all table builders
            /// treat such entries as unusable.
            /// </summary>
            public int getDt()
            {
                // With no dt field, the dataIdDt tag is tried first, then the passthrough chain,
                // and -1 is returned when neither exists.
                if (this._dt == null)
                {
                    FieldParamNode tag = this._tagDt == null ? this._tagDt = this.getTag("dataIdDt") : this._tagDt;
                    if (tag != null)
                    {
                        return PHU.asInt(tag.getValue(ParamReturnType.BASIC), -1);
                    }

                    if (this.getPassthrough() == null)
                    {
                        return -1;
                    }

                    return this.getPassthrough().getDt();
                }
                else if (this._dt.getType() == ConfigType.modbusCommandTableType)
                {
                    // The row is chosen by the id suffix and the fourth tab column is read: id
                    // "x_1" reads column 3 of the second row that starts with 'r'.
                    string[] sp = getModbusCommandTableLine(PHU.asString(this._dt.getValue()));
                    // No matching row, or an id without a numeric suffix: the passthrough's dt is
                    // used, or -1.
                    if (sp == null)
                    {
                        if (this.getPassthrough() == null)
                        {
                            return -1;
                        }

                        return this.getPassthrough().getDt();
                    }
                    return StringUtilities.parseInt(sp[3], -1);
                }
                else
                {
                    return PHU.asInt(this._dt.getValue(ParamReturnType.BASIC), -1);
                }
            }

            /// <summary>
            /// A dataIdCh tag overrides everything else, including a modbus table or a passthrough.
            /// </summary>
            public int getChannel()
            {
                FieldParamNode tag = this._tagCh == null ? this._tagCh = this.getTag("dataIdCh") : this._tagCh;
                if (tag != null)
                {
                    return PHU.asInt(tag.getValue(), -1);
                }

                if (this._ch == null)
                {
                    if (this.getPassthrough() == null)
                    {
                        return -1;
                    }

                    return this.getPassthrough().getChannel();
                }
                else if (this._ch.getType() == ConfigType.modbusCommandTableType)
                {
                    // Reads the twelfth tab column of the row selected by the id suffix, the same
                    // way getDt reads column 3.
                    string[] sp = getModbusCommandTableLine(PHU.asString(this._ch.getValue()));
                    if (sp == null)
                    {
                        if (this.getPassthrough() == null)
                        {
                            return -1;
                        }

                        return this.getPassthrough().getChannel();
                    }
                    return StringUtilities.parseInt(sp[11], -1);
                }
                else
                {
                    // When a passthrough exists, its channel is used instead of the ch field's own
                    // value.
                    if (this.getPassthrough() != null)
                    {
                        return this.getPassthrough().getChannel();
                    }
                    return PHU.asInt(this._ch.getValue(), -1);
                }
            }

            /// <summary>
            /// Number of consecutive channels the entry occupies, from dataIdChSize and 1 by
            /// default; internalFreeChannel reserves c, c + 1 and so on up to this count.
            /// </summary>
            public int getChannelCount()
            {
                FieldParamNode tag = this._tagChSize == null ? this._tagChSize = this.getTag("dataIdChSize") : this._tagChSize;
                if (tag != null)
                {
                    return PHU.asInt(tag.getValue(), 1);
                }

                return 1;
            }

            /// <summary>
            /// The link target is the text before the first '+': "t+2" gives "t". A '+' in the
            /// first position is not treated as a separator, so the whole string is returned.
            /// </summary>
            public string getLinked()
            {
                FieldParamNode tag = this._tagLink == null ? this._tagLink = this.getTag("dataIdLink") : this._tagLink;
                if (tag != null)
                {
                    string s = PHU.asString(tag.getValue());
                    int p = s.IndexOf('+');
                    if (p > 0)
                    {
                        return s.Substring(0, p);
                    }
                    return s;
                }

                return null;
            }

            /// <summary>
            /// Tells "tag present" apart from "no tag": a present tag with a null value gives "",
            /// while a missing tag gives null and clears _hasPassthrough. internalFreeChannel tests
            /// this result for null.
            /// </summary>
            public string getPassThroughString()
            {
                if (!this._hasPassthrough)
                {
                    return null;
                }
                if (this._passthroughString != null)
                {
                    return this._passthroughString;
                }
                FieldParamNode tag = this._tagPass == null ? this._tagPass = this.getTag("dataIdPass") : this._tagPass;
                if (tag != null)
                {
                    this._passthroughString = PHU.asString(tag.getValue());
                    if (this._passthroughString == null)
                    {
                        this._passthroughString = "";
                    }
                    return this._passthroughString;
                }

                this._hasPassthrough = false;
                return null;
            }

            /// <summary>
            /// Resolves the target in two steps. The tag text first names a node in the own block;
            /// an input node leads to its source output. Otherwise the text is looked up as an
            /// option node of the parent, and it must be an output node.
            /// </summary>
            public DataIdInfos getPassthrough()
            {
                if (!this._hasPassthrough)
                {
                    return null;
                }

                if (this._passthrough == null)
                {
                    // An empty tag value is treated as no passthrough.
                    string des = this.getPassThroughString();

                    if (string.IsNullOrEmpty(des))
                    {
                        this._passthrough = null;
                        return null;
                    }

                    IFieldNode node = this._block.findNode(des, null);
                    OutputNode on = null;
                    if (node != null && (node is InputNode))
                    {
                        on = (node as InputNode).getSource();
                    }
                    else
                    {
                        node = this._block.getParent().getOptionNode(des);
                        if (node != null && node is OutputNode)
                        {
                            on = (OutputNode)node;
                        }
                    }
                    // A failed lookup is not cached, so the search runs again on the next call.
                    if (on == null)
                    {
                        return null;
                    }
                    // The passthrough entry is the output block's name joined with the output's
                    // own dataId param, the same key form as getFullName.
                    string pt = on.getBlock().name() + "." + on.getParamValueString(FBase.dataId);

                    this._passthrough = this._block.getParent().getDataIds().find(pt);
                }

                return this._passthrough;
            }

            /// <summary>
            /// The number after the first '+' of dataIdLink: "t+2" gives 2. It is 0 without a '+',
            /// without the tag, or when the '+' is the first character.
            /// </summary>
            public int getLinkedPlus()
            {
                FieldParamNode tag = this._tagLink == null ? this._tagLink = this.getTag("dataIdLink") : this._tagLink;
                if (tag != null)
                {
                    string s = PHU.asString(tag.getValue());
                    int p = s.IndexOf('+');
                    if (p > 0)
                    {
                        return StringUtilities.parseInt(s, p + 1, 1000, 0);
                    }
                }
                return 0;
            }

            /// <summary>
            /// An entry without a valid dt never exists. Otherwise the first exists param that has
            /// a value is used, taken from ch, then dt, then rec, and the entry exists when none of
            /// them sets it.
            /// </summary>
            public bool getExists()
            {
                if (this.getDt() < 0)
                {
                    return false;
                }
                bool? chExists;
                if (this._ch != null)
                {
                    chExists = this._ch.getParamValueBool(FBase.exists);
                }
                else
                {
                    bool? noValue = null;
                    chExists = noValue;
                }
                bool? exists = chExists;

                if (!exists.HasValue && this._dt != null)
                {
                    exists = this._dt.getParamValueBool(FBase.exists);
                }
                if (!exists.HasValue && this._rec != null)
                {
                    exists = this._rec.getParamValueBool(FBase.exists);
                }
                return !exists.HasValue || exists.Value;
            }

            /// <summary>
            /// Own dataIdTiming tag first, then the passthrough chain, then the block's own timing.
            /// </summary>
            public string getTiming()
            {
                FieldParamNode tag = this._tagTiming == null ? this._tagTiming = this.getTag("dataIdTiming") : this._tagTiming;
                if (tag != null)
                {
                    return PHU.asString(tag.getValue());
                }
                if (this.getPassthrough() != null)
                {
                    return this.getPassthrough().getTiming();
                }

                return this._block.getTiming();
            }

            /// <summary>
            /// Both sources share _tagChMin, so whichever param is found first is what later calls
            /// read: the ch field's minimum param, or else the dataIdChMin tag. The default is 0.
            /// </summary>
            public int getChannelMin()
            {
                if (this._ch != null)
                {
                    FieldParamNode p1 = this._tagChMin == null ? this._tagChMin = this._ch.getParam(FBase.minimum) : this._tagChMin;
                    if (p1 != null)
                    {
                        return PHU.asInt(p1.getValue(), 0);
                    }
                }

                FieldParamNode tag = this._tagChMin == null ? this._tagChMin = this.getTag("dataIdChMin") : this._tagChMin;
                if (tag != null)
                {
                    return PHU.asInt(tag.getValue(), 0);
                }

                return 0;
            }

            /// <summary>
            /// The numeric suffix after the last '_' selects the n-th row that starts with 'r',
            /// counting from zero. Empty rows are dropped by the split.
            /// </summary>
            public string[] getModbusCommandTableLine(string value)
            {
                // Returns null when the id has no '_', when the suffix is not a non-negative
                // number, or when there are fewer matching rows. Suffix 1 with rows "h…", "r a",
                // "r b" returns the split of "r b".
                int p = this._dataId.LastIndexOf('_');
                if (p < 0)
                {
                    return null;
                }
                int rl = StringUtilities.parseInt(this._dataId, p + 1, -1, -1);
                if (rl < 0)
                {
                    return null;
                }
                string[] rows = value.Split(StringUtilities.CRLN, StringSplitOptions.RemoveEmptyEntries);
                int i = 0;
                for (int ii = 0; ii < rows.Length; ii++)
                {
                    // Rows are never empty because of RemoveEmptyEntries, so reading index 0 is
                    // safe.
                    if (rows[ii][0] == 'r')
                    {
                        if (i == rl)
                        {
                            return rows[ii].Split('\t');
                        }
                        i++;
                    }
                }
                return null;
            }

            /// <summary>
            /// Tries the block template key "did." plus the id first, then the data type manager
            /// key "dt." plus getDt().
            /// </summary>
            public string getTranslation()
            {
                if (this._translation == null)
                {
                    string t = _block.getTemplate().getTranslation("did." + this._dataId, null, null);
                    if (t == null)
                    {
                        t = com.zalrenex.units.DataTypeManager.Instance.getTranslation("dt."+this.getDt(), null);
                    }
                    this._translation = t;
                }
                return this._translation;
            }
        }

        /// <summary>
        /// Replaced as a whole by each rebuild and never edited in place; it iterates in key order
        /// under the default string comparer.
        /// </summary>
        protected SortedDictionary<string, DataIdInfos> _dic = new SortedDictionary<string, DataIdInfos>();
        protected NewParamsHolder _parent;
        /// <summary>
        /// Both sorted views are rebuilt only when a rebuild changes the channel signature, and
        /// they are filled by the first rebuild.
        /// </summary>
        private IDictionary<string, DataIdController.DataIdInfos> _allSortedWithUiWeight;
        private IDictionary<string, DataIdController.DataIdInfos> _allSortedWithoutUiWeight;

        public DataIdController(NewParamsHolder newParamsHolder)
        {
            this._parent = newParamsHolder;
        }

        /// <summary>
        /// Returns the live dictionary without calling update(), so it can be the initial empty one
        /// or stale.
        /// </summary>
        public IDictionary<string, DataIdController.DataIdInfos> getAll()
        {
            return this._dic;
        }

        /// <summary>
        /// Sort key layout: "a" for ids starting with in, "z" for those starting with out, and "l"
        /// for the rest. Then three digits of depth, three digits of block number, and finally
        /// either the UI weight times 1000, '_' and the data id, or the data id alone. For example,
        /// depth 1, block 7, weight 0.5 and id t give l001007500_t. The data id keeps entries of
        /// equal weight apart; the '_' sorts before the digits, so weight 100 still comes before
        /// weight 1000 as it did without the id.
        /// </summary>
        private IDictionary<string, DataIdInfos> createAllSorted(bool uiweight)
        {
            // Keys that come out equal overwrite each other, so only the last entry with that key
            // stays in the view.
            SortedDictionary<string, DataIdInfos> d = new SortedDictionary<string, DataIdInfos>();
            foreach (var pair in _dic)
            {
                string k = "";
                // pair.Key is the full name, so the "in" and "out" tests look at the start of the
                // block name.
                if (pair.Key.StartsWith("in"))
                {
                    k = "a";
                }
                else if (pair.Key.StartsWith("out"))
                {
                    k = "z";
                }
                else
                {
                    k = "l";
                }
                k += pair.Value._cronBlockDepth.ToString("000");
                k += pair.Value._block.getBlockNumber().ToString("000");
                if (uiweight == true)
                {
                    k += ((int)(pair.Value.getUiWeight() * 1000)).ToString() + "_" + pair.Value._dataId;
                }
                else
                {
                    k += pair.Value._dataId;
                }
                d[k] = pair.Value;
            }
            if (uiweight == true)
            {
                _allSortedWithUiWeight = d;
            }
            else
            {
                _allSortedWithoutUiWeight = d;
            }
            return d;
        }

        /// <summary>
        /// Returns the cached view, which is current as of the last rebuild that changed the
        /// signature.
        /// </summary>
        public IDictionary<string, DataIdInfos> getAllSorted(bool uiweight)
        {
            this.update();

            if (uiweight)
            {
                return _allSortedWithUiWeight;
            }
            return _allSortedWithoutUiWeight;
        }

        /// <summary>
        /// Returns null for an unknown id; the rebuild runs first, so the lookup sees the current
        /// blocks.
        /// </summary>
        public DataIdInfos find(string fullid)
        {
            this.update();

            DataIdInfos dp;
            _dic.TryGetValue(fullid, out dp);

            return dp;
        }

        /// <summary>
        /// Builds the key from the field's block and its dataId param; returns null for a null
        /// field or a field without that param.
        /// </summary>
        public DataIdInfos find(IFieldNode field)
        {
            FieldParamNode p;
            if (field == null || (p = field.getParam(FBase.dataId)) == null)
            {
                return null;
            }
            return this.find(DataIdInfos.getFullName(field.getBlock(), PHU.asString(p.getValue())));
        }

        /// <summary>
        /// Linear scan that calls getDt on every entry, so tags and passthroughs are resolved again
        /// on each call.
        /// </summary>
        public List<DataIdInfos> byDt(int dt)
        {
            this.update();

            List<DataIdInfos> l = new List<DataIdInfos>();
            foreach (var p in _dic)
            {
                if (p.Value.getDt() == dt)
                {
                    l.Add(p.Value);
                }
            }
            return l;
        }

        /// <summary>
        /// Returns -1 only for an unknown name; a known entry that was never assigned returns
        /// Int32.MinValue.
        /// </summary>
        public int outChannel(string fullName)
        {
            this.update();

            var dp = find(fullName);
            if (dp != null)
            {
                return dp._outChannel;
            }
            return -1;
        }

        /// <summary>
        /// Looks for the lowest free single channel at or above minChannel among entries of that
        /// dt, counting only their resolved channels. Entries whose full name appears inside
        /// exclude are not counted.
        /// </summary>
        public int freeChannel(int dt, int minChannel, string exclude)
        {
            this.update();

            return internalFreeChannel(dt, minChannel, exclude, false);
        }

        /// <summary>
        /// Choices in order: no entry or no dt gives -1, a link follows the chain's channel, a
        /// passthrough reuses the target's channel, a chain end places the whole group, and any
        /// other entry gets a plain search.
        /// </summary>
        protected int internalFreeChannel(DataIdInfos di, bool useOutChannel)
        {
            if ((di == null) || (di.getDt() < 0))
            {
                return -1; 
            }
            else if (di._linkedTo != null)
            {
                // A linked entry sits at an offset from its target: target channel 4 with "+2" in
                // dataIdLink gives 6.
                if (di._linkedTo.getChannel() >= 0)
                {
                    return di._linkedTo.getChannel() + di.getLinkedPlus();
                }
                else if (di._linkedTo._outChannel >= 0)
                {
                    return di._linkedTo._outChannel + di.getLinkedPlus();
                }
                // Neither a channel nor an assigned channel on the target, so the target is placed
                // first and the offset is added to that.
                return internalFreeChannel(di._linkedTo, useOutChannel) + di.getLinkedPlus();
            }
            else
            {
                List<DataIdInfos> l;

                // Any dataIdPass tag, even an empty one, makes the entry share its target's
                // channel.
                if (di.getPassThroughString() != null)
                {
                    var pt = di.getPassthrough();
                    if (pt != null)
                    {
                        if (pt.getChannel() >= 0)
                        {
                            return pt.getChannel();
                        }
                        else if (pt._outChannel >= 0)
                        {
                            return pt._outChannel;
                        }
                        return internalFreeChannel(pt, useOutChannel);
                    }
                    //else we couldn't find the passthrough dataid : continue
                }

                // Channels already taken by entries of the same data type.
                l = this.byDt(di.getDt());

                // This entry ends a link chain. The dt lists of the linked entries join the
                // collision set, and their names are excluded so that their own present channels
                // do not block the group.
                if (di._linkedFrom != null)
                {
                    // The plain first-free result is enough only when no one in the group needs
                    // several channels or an offset.
                    bool useMin = di.getChannelCount() > 1;
                    List<string> exclude = new List<string>();
                    foreach (var l2 in di._linkedFrom)
                    {
                        if (l2.getChannelCount() > 1 || l2.getLinkedPlus() > 0)
                        {
                            useMin = true;
                        }
                        l.AddRange(this.byDt(l2.getDt()));
                        exclude.Add(l2.fullname());
                    }

                    int freech = -1;
                    string[] ex = exclude.ToArray();

                    // Tries starting points upward. Each pass takes the first free single channel,
                    // then checks that this entry's own range and each linked entry's range at its
                    // offset are free there. If not, the next starting point is tried.
                    for (int min = di.getChannelMin(); min < 255; min++)
                    {
                        freech = this.internalFreeChannel(l, min, ex, useOutChannel, 1);
                        if (!useMin)
                        {
                            break;
                        }

                        int test = freech;
                        if (di.getChannelCount() > 1)
                        {
                            // The search returns freech itself only when channels freech through
                            // freech + count - 1 are all free among entries of this dt.
                            test = this.internalFreeChannel(this.byDt(di.getDt()), freech, ex, true, di.getChannelCount());
                        }
                        if (test == freech) // as much as linked from are linked to others
                        {
                            foreach (var l2 in di._linkedFrom)
                            {
                                if (l2.getChannelCount() > 1 || l2.getLinkedPlus() > 0)
                                {
                                    int min2 = freech;
                                    // A linked entry with "+3" must find its range at freech + 3.
                                    if (l2.getLinkedPlus() > 0)
                                    {
                                        min2 += l2.getLinkedPlus();
                                    }
                                    // Any linked entry whose range does not start at min2 makes
                                    // this starting point fail.
                                    test = this.internalFreeChannel(this.byDt(l2.getDt()), min2, ex, true, l2.getChannelCount());
                                    if (test != min2)
                                    {
                                        break;
                                    }
                                    test = freech;
                                }
                            }
                            if (test == freech)
                            {
                                break;
                            }
                            // Marks the failed attempt; it stays -1 if the loop runs out of
                            // starting points.
                            freech = -1;
                        }
                    }
                    return freech;
                }
                // The entry excludes itself, so its present channel does not count as taken, and
                // it asks for as many channels as getChannelCount reports.
                return this.internalFreeChannel(l, di.getChannelMin(), new string[] { di.fullname() }, useOutChannel, di.getChannelCount());
            }
        }

        /// <summary>
        /// A negative dt gives -1; otherwise it searches for one channel, with only the named entry
        /// excluded.
        /// </summary>
        protected int internalFreeChannel(int dt, int minChannel, string exclude, bool useOutChannel)
        {
            if (dt < 0)
            {
                return -1;
            }

            List<DataIdInfos> l = this.byDt(dt);
            return this.internalFreeChannel(l, minChannel, new string[] { exclude }, useOutChannel, 1);
        }

        /// <summary>
        /// Builds the sorted list of channels taken by the entries in l, then walks upward from
        /// minChannel to the first gap of channelCount channels. Results above 255 become -1. An
        /// empty list returns minChannel as given, without that check.
        /// </summary>
        protected int internalFreeChannel( List<DataIdInfos> l, int minChannel, string[] exclude, bool useOutChannel, int channelCount)
        {
            if (l.Count == 0)
            { 
                return minChannel;
            }

            int fchan = minChannel;
            // on va rassembler les chaines, les trier et voir si min est présent. Si oui on l'incrémente et on continue
            List<int> channels = new List<int>();
            for (int i = 0; i < l.Count; i++)
            {
                // Entries that carry a dataIdPass tag, even an empty one, are also left out,
                // because they reuse another entry's channel.
                if (l[i].getExists() && (l[i].getPassThroughString() == null) && (l[i].getDevice() == null)) // getdevice is for modbus command code, so we exclude that
                {
                    int c = -1;
                    // An excluded entry's resolved channel is ignored, but with useOutChannel its
                    // assigned channel is still counted.
                    if (l[i].isInFields(exclude) == false)
                    {
                        c = l[i].getChannel();
                    }
                    if ((c < 0) && (useOutChannel))
                    {
                        c = l[i]._outChannel;
                    }
                    // Negative values, Int32.MinValue included, sort first and are passed over
                    // while they are below fchan.
                    channels.Add(c);

                    // A multi-channel entry adds c + 1, c + 2 and so on for each extra channel.
                    // For c = 4 with a count of 3 the list gets 4, 5, 6. An entry without a
                    // channel (c < 0) reserves none.
                    for (int nb = 1; c >= 0 && nb < l[i].getChannelCount(); nb++)
                    {
                        channels.Add(c + nb); //ensure that further tests will directly pass for +1
                    }
                }
            }
            channels.Sort();
            int pos = 0;

            int rangeStart = -1;
            while (pos < channels.Count)
            {
                // Used channels below the candidate, and repeats of a channel already passed, are
                // skipped.
                if (channels[pos] < fchan)
                {
                    pos++;
                    continue;
                }
                // The candidate is taken, so any partial run is dropped and the search moves on.
                if (channels[pos] == fchan)
                {
                    fchan++;
                    pos++;
                    rangeStart = -1;
                    continue;
                }
                else //fchan < channels[pos]
                {
                    // With channelCount of 1 the first gap wins at once. Otherwise the run must
                    // reach rangeStart + channelCount - 1 before the scan stops. For example, with
                    // used channels 2 and 5, minChannel 0 and a count of 3, the run 0, 1 ends when
                    // it reaches 2, the run 3, 4 ends when it reaches 5, and the free channel then
                    // found is 6.
                    if ((channelCount <= 1) || ((rangeStart != -1) && (rangeStart + channelCount - 1 <= fchan)))
                    {
                        break;
                    }
                    if (rangeStart < 0)
                    {
                        rangeStart = fchan;
                    }
                    fchan++;
                    continue;
                }
            }
            // A run that is still open when the list ends goes past the last used channel and so
            // is long enough; the result is its start.
            if (rangeStart >= 0)
            {
                fchan = rangeStart;
            }
            if (fchan > 255)
            {
                fchan = -1;
            }
            return fchan;
        }

        /// <summary>
        /// Cheap check so that most queries pay nothing. It returns true only when a rebuild
        /// produced a different channel signature.
        /// </summary>
        public bool update()
        {
            return _invalidate && doUpdate();
        }

        /// <summary>
        /// The flag is checked before and again inside lock(this), so two callers cannot both
        /// rebuild, and a caller that waited on the lock returns once the other has finished.
        /// </summary>
        protected bool doUpdate()
        {
            if (!_invalidate)
                return false;

            lock (this)
            {
                if (!_invalidate)
                    return false;

                SortedDictionary<string, DataIdInfos> dic = new SortedDictionary<string, DataIdInfos>();

                foreach (BlockNode block in this._parent.getBlocks().Values)
                {
                    foreach (IFieldNode fn in block.getNodes().Values)
                    {
                        FieldParamNode fp;
                        // Only fields with a non-empty dataId param create entries; fields of
                        // other types still create an entry, just without a role.
                        if ((fp = fn.getParam(FBase.dataId)) != null)
                        {
                            string dataId = PHU.asString(fp.getValue());
                            if (!string.IsNullOrEmpty(dataId))
                            {
                                DataIdInfos dtEntry = null;
                                string dataidfull = DataIdInfos.getFullName(block, dataId);

                                // A modbus command table gives one entry per row whose first
                                // column is exactly "r", named id_0, id_1 and so on. The table
                                // field becomes the dt and, unless one is already set, the ch of
                                // each row entry.
                                if (fn.getDefinition().getType() == ConfigType.modbusCommandTableType)
                                {
                                    int j = 0;
                                    string[] rows = (PHU.asString(fn.getValue()) ?? "").Split(StringUtilities.CRLN, StringSplitOptions.RemoveEmptyEntries);
                                    for (int i = 0; i < rows.Length; i++)
                                    {
                                        string[] sp = rows[i].Split('\t');
                                        if (sp[0] == "r")
                                        {
                                            if(!dic.TryGetValue(dataidfull+"_"+j.ToString(), out dtEntry))
                                            {
                                                dic[dataidfull + "_" + j.ToString()] = dtEntry = new DataIdInfos(block, dataId+"_"+j.ToString());
                                            }
                                            dtEntry._dt = fn;
                                            if (dtEntry._ch == null)
                                            {
                                                dtEntry._ch = fn;
                                            }
                                            j++;
                                        }
                                    }
                                }
                                else
                                {
                                    // For other fields the role comes from the definition: output
                                    // type first, then a type name starting with rec, dt, ch or
                                    // srf, ignoring case. A later field with the same role
                                    // replaces an earlier one.
                                    if (!dic.TryGetValue(dataidfull, out dtEntry))
                                    {
                                        dic[dataidfull] = dtEntry = new DataIdInfos(block, dataId);
                                    }
                                    if (fn.getDefinition().getType() == ConfigType.outputType)
                                    {
                                        dtEntry._out = fn;
                                    }
                                    else if (fn.getDefinition().getTypeName().StartsWith("rec", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dtEntry._rec = fn;
                                    }
                                    else if (fn.getDefinition().getTypeName().StartsWith("dt", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dtEntry._dt = fn;
                                    }
                                    else if (fn.getDefinition().getTypeName().StartsWith("ch", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dtEntry._ch = fn;
                                    }
                                    else if (fn.getDefinition().getTypeName().StartsWith("srf", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dtEntry._sendOnRf = fn;
                                    }
                                }
                            }
                        }
                    }
                }
                this._dic = dic;
                // Cleared before channels are assigned, because assignment calls find and byDt,
                // which call update(); with the flag still set they would start another rebuild.
                this._invalidate = false;
                int maxDepth = 0;
                bool hasLinked = false;
                foreach (var pair in this._dic)
                {
                    pair.Value._outChannel = Int32.MinValue;
                    pair.Value._cronId = null;
                    // Depth comes from the block info's "depth" param and sets the order in which
                    // channels are assigned below.
                    pair.Value._cronBlockDepth = PHU.asInt(pair.Value._block.getBlockInfo().getParamValue("depth"), 0);
                    pair.Value._linkedTo = null;
                    pair.Value._linkedFrom = null;
                    pair.Value._passthroughString = null;
                    pair.Value._passthrough = null;

                    DataIdInfos dp;
                    // The link target is looked up in the entry's own block only; an unknown
                    // target leaves _linkedTo null.
                    if (pair.Value.getLinked() != null && _dic.TryGetValue(DataIdInfos.getFullName(pair.Value._block, pair.Value.getLinked()), out dp))
                    {
                        pair.Value._linkedTo = dp;
                        hasLinked = true;
                    }
                    if (maxDepth < pair.Value._cronBlockDepth)
                    {
                        maxDepth = pair.Value._cronBlockDepth;
                    }
                }
                if (hasLinked)
                {
                    // Each linked entry walks to the end of its chain and registers with that end
                    // entry, so a chain a→b→c lists both a and b under c. The walk stops at an
                    // entry linked to itself.
                    foreach (var pair in this._dic)
                    {
                        if (pair.Value._linkedTo != null)
                        {
                            var l = pair.Value._linkedTo;
                            while ((l._linkedTo != null) && (l._linkedTo != l))
                            {
                                l = l._linkedTo;
                            }
                            if (l._linkedFrom == null)
                            {
                                l._linkedFrom = new List<DataIdInfos>();
                            }
                            l._linkedFrom.Add(pair.Value);
                        }
                    }
                }

                // The signature records maxDepth, the entry count, then "dt[channel:" for each
                // entry: one depth-0 entry with dt 5 on channel 0 gives "0/1/5[0:". Any change in
                // it triggers notification.
                StringBuilder sb = new StringBuilder();
                sb.Append(maxDepth).Append("/").Append(this._dic.Count).Append("/");
                // Shallower depths are assigned first; deeper entries then see those channels
                // through _outChannel, because the allocator runs with useOutChannel true. Entries
                // with a negative depth are never visited.
                for (int d=0; d<=maxDepth; d++)
                {
                    foreach (var pair in this._dic)
                    {
                        if (pair.Value._cronBlockDepth == d)
                        {
                            int ch = pair.Value.getChannel();
                            sb.Append(pair.Value.getDt()).Append("[");
                            // An entry that does not exist keeps Int32.MinValue, and that value
                            // still goes into the signature.
                            if (pair.Value.getExists())
                            {
                                // find a free channel
                                if ((ch < 0) || ((pair.Value._linkedTo != null) && (pair.Value.getDevice() == null) && ((pair.Value._ch == null) || (!pair.Value._ch.visible()) || (pair.Value._ch.getParamValueBool(FView.enabled) == false))))
                                {
                                    // A channel is searched for when the entry has none. A linked
                                    // entry without a device is also searched for when its ch
                                    // field is missing, hidden or disabled.
                                    pair.Value._outChannel = this.internalFreeChannel(pair.Value, true);
                                }
                                else
                                {
                                    // A resolved channel is used as is, even when another entry
                                    // resolves to the same one.
                                    pair.Value._outChannel = ch;
                                }
                            }
                            sb.Append(pair.Value._outChannel).Append(":");
                        }
                    }
                }

                string indList = sb.ToString();
                // The first rebuild always counts as a change, because there is no previous
                // signature yet.
                bool diffOrEmpty = this._prevValue == null || indList != this._prevValue;
                if (diffOrEmpty)
                {
                    createAllSorted(false);
                    createAllSorted(true);
                    // Every input and output node is told that assignments changed; only InputNode
                    // and OutputNode instances are expected in these lists.
                    foreach (var input in this._parent.getInOuts().getAllInputs())
                    {
                        (input as InputNode).inOutInvalidated();
                    }
                    foreach (var input in this._parent.getInOuts().getAllOutputs())
                    {
                        (input as OutputNode).inOutInvalidated();
                    }
                }
                this._prevValue = indList;


                return diffOrEmpty;
            }
        }

        /// <summary>
        /// Signature of the last rebuild, compared by doUpdate to decide whether to notify.
        /// </summary>
        protected string _prevValue;
        /// <summary>
        /// Set by invalidate(); only after this does invalidate(true) mark the registry dirty.
        /// </summary>
        protected bool _defferInvalidate;
        /// <summary>
        /// Starts true, so the first query builds the registry.
        /// </summary>
        protected bool _invalidate = true;

        /// <summary>
        /// "*" matches every timing. With srf true it lists send-on-rf entries, otherwise recorded
        /// entries that are not local. Each line is "dt\tchannel\tTTL\tdevice", in registry key
        /// order, and a null device appends nothing.
        /// </summary>
        public string getRecTable(string cronName, bool srf)
        {
            this.update();

            StringBuilder sb = new StringBuilder();
            foreach (var pair in this._dic)
            {
                if ((pair.Value.getTiming() == cronName) || (cronName == "*"))  // also keep recairtime on the fly
                {
                    if ((srf && pair.Value.getSendOnRf()) || (!srf && pair.Value.getRec() && !pair.Value.getIsLocalRec()))
                    {
                        // Only entries with an assigned channel, a valid dt and an existing block
                        // are written.
                        if ((pair.Value._outChannel >= 0) && (pair.Value.getDt() >= 0) && (pair.Value._block != null) && pair.Value._block.exists())
                        {
                            if (sb.Length > 0)
                            {
                                sb.AppendLine();
                            }
                            sb.Append(pair.Value.getDt()).Append("\t").Append(pair.Value._outChannel).Append("\t").Append(pair.Value.getTTL()).Append("\t").Append(pair.Value.getDevice());
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rows follow the same depth and block-number order as getAllSorted without weights. Every
        /// field, including the last, is followed by sep.
        /// </summary>
        public string getFullTable(string cronName, string sep)
        {
            this.update();

            StringBuilder sb = new StringBuilder();
            var sortedDic = new SortedDictionary<string, DataIdInfos>();
            foreach (var pair in this._dic)
            {
                string k = "";
                if (pair.Key.StartsWith("in"))
                {
                    k = "a";
                }
                else if (pair.Key.StartsWith("out"))
                {
                    k = "z";
                }
                else
                {
                    k = "l";
                }
                k += pair.Value._cronBlockDepth.ToString("000");
                k += pair.Value._block.getBlockNumber().ToString("000");
                k += pair.Value._dataId;
                sortedDic[k] = pair.Value;
            }

            foreach (var p in sortedDic)
            {
                DataIdInfos di = p.Value;
                if ((di.getTiming() == cronName) || (cronName == "*"))  // also keep recairtime on the fly
                {
                    if ((di._outChannel >= 0) && (di.getDt() >= 0))
                    {
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }
                        sb.Append(di._block.fullName()).Append(sep).Append(di._block.getTranslatedName()).Append(sep);
                        sb.Append(di._dataId).Append(sep).Append(di.getTiming())
                            .Append(sep).Append(di._cronBlockDepth).Append(sep);
                        sb.Append(di.getRec() ? 1 : 0).Append(sep).Append(di.getDt())
                            .Append(sep).Append(di._outChannel)
                            .Append(sep).Append(di.getSendOnRf() ? 1 : 0).Append(sep);
                        string label = "";
                        // The label comes from the rec field's label param; without a rec field
                        // the translation manager's text for "dt[channel]" is used.
                        if (di._rec != null)
                        {
                            var pl = di._rec.getParam(FBase.label);
                            label = PHU.asString(pl.getValue());
                        }
                        else
                        {
                            label = TranslationManager.Default.t(di.getDt()+"[" +di._outChannel +"]");
                        }
                        sb.Append(label)
                            .Append(sep).Append(di._rec != null ? di._rec.fullName() : "")
                            .Append(sep).Append(di._dt != null ? di._dt.fullName() : "")
                            .Append(sep).Append(di._ch != null ? di._ch.fullName() : "")
                            .Append(sep).Append(di._sendOnRf != null ? di._sendOnRf.fullName() : "")
                            .Append(sep).Append(di._out != null ? di._out.fullName() : "")
                            .Append(sep);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lines of getRecAll(true) are already merged, so this counts distinct rec lines per
        /// origin name, in the dictionary's enumeration order.
        /// </summary>
        public string getRecCountByOrigin()
        {
            string[] lines = this.getRecAll(true).Split('\n');
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (string line in lines)
            {
                int tab = line.IndexOf('\t');
                if (tab < 0)
                {
                    continue;
                }
                string origin = line.Substring(0, tab);
                int c = 0;
                counts.TryGetValue(origin, out c);
                counts[origin] = c + 1;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var pair in counts)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }
                sb.Append(pair.Key).Append("\t").Append(pair.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// With originOnly the block name, block timing and depth columns are left out, identical
        /// lines are merged, and each line ends with how many entries produced it.
        /// </summary>
        public string getRecAll(bool originOnly)
        {
            this.update();

            List<string> l = new List<string>();
            StringBuilder tmp = new StringBuilder();
            // A timing can combine several crons with these separators; each part is compared with
            // an origin block's timing.
            char[] sp = new char[] { '|', '&', '/' };

            SortedDictionary<string, DataIdInfos> sortedDic = new SortedDictionary<string, DataIdInfos>();
            bool showNb = originOnly;
            bool sortByDT = originOnly;
            Dictionary<string, int> dupK = null;
            if (showNb) {
                dupK = new Dictionary<string, int>();
            }

            // Only recorded, non-local entries are listed, in the same key order as getFullTable.
            foreach (KeyValuePair<string, DataIdInfos> p in this._dic)
            {
                if (p.Value.getRec() && !p.Value.getIsLocalRec())
                {
                    string k = "";
                    if (p.Key.StartsWith("in"))
                    {
                        k = "a";
                    }
                    else if (p.Key.StartsWith("out"))
                    {
                        k = "z";
                    }
                    else
                    {
                        k = "l";
                    }
                    k += p.Value._cronBlockDepth.ToString("000");
                    k += p.Value._block.getBlockNumber().ToString("000");
                    k += p.Value._dataId;
                    sortedDic[k] = p.Value;
                }
            }

            string sep = "\t";
            foreach (KeyValuePair<string, DataIdInfos> p in sortedDic)
            {
                DataIdInfos nDi = p.Value;
                if ((nDi._outChannel >= 0) && (nDi.getDt() >= 0) && nDi._block.exists())
                {
                    tmp.Length = 0;
                    if (!sortByDT)
                    {
                        tmp.Append(nDi._block.fullName()).Append(sep);
                    }
                    tmp.Append(nDi.getTiming()).Append(sep);
                    if (!sortByDT)
                    {
                        tmp.Append(nDi._block.getTiming()).Append(sep).Append(nDi._cronBlockDepth).Append(sep);
                    }
                    BlockNode ctlb = this.blockToLaunchRec(nDi.getTiming());
                    tmp.Append(ctlb == null ? "" : ctlb.fullName()).Append(sep);

                    // An origin block is kept only when its own timing is one of the parts of this
                    // entry's timing.
                    List<BlockNode> bks = this._parent.getInOuts().getOriginBlocks(nDi._block, null, true);
                    bool found = false;

                    string[] timings = nDi.getTiming().Split(sp);
                    if (bks != null && bks.Count > 0)
                    {
                        foreach (BlockNode node in bks)
                        {
                            if (Array.IndexOf(timings, node.getTiming()) < 0)
                            {
                                continue;
                            }
                            // Each matching origin gives its own line, with the origin block's
                            // name in front of the shared columns.
                            string cr = node.blockName() + sep + tmp;
                            if (dupK == null)
                            {
                                l.Add(cr);
                            }
                            else
                            {
                                int c = 0;
                                if (!dupK.TryGetValue(cr, out c))
                                {
                                    l.Add(cr);
                                }
                                // Counts how many entries produce each line; only the first
                                // occurrence is added to the list.
                                dupK[cr] = ++c;
                            }
                            found = true;
                        }
                    }
                    // Without any matching origin the first column is "/" followed by the entry's
                    // timing.
                    if (!found)
                    {
                        string cr2 = "/" + nDi.getTiming() + sep + tmp;
                        if (dupK == null)
                        {
                            l.Add(cr2);
                        }
                        else
                        {
                            int c = 0;
                            if (!dupK.TryGetValue(cr2, out c))
                            {
                                l.Add(cr2);
                            }
                            dupK[cr2] = ++c;
                        }
                    }
                }
            }
            if ((dupK != null) && (showNb))
            {
                for (int i = 0; i < l.Count; i++)
                {
                    l[i] = l[i] + sep + dupK[l[i]].ToString();
                }
            }
            return string.Join("\n", l.ToArray());
        }

        /// <summary>
        /// Maps each timing to the deepest existing block that holds a recorded, non-local entry
        /// with an assigned channel. A block without a depth param reads as -1 and is never chosen,
        /// and on equal depth the first block seen stays.
        /// </summary>
        public Dictionary<string, BlockNode> blocksToLaunchRec()
        {
            this.update();

            // create the list of block which have to manage the giving timing. Blocks with deeper level for a cron
            Dictionary<string, BlockNode> res = new Dictionary<string, BlockNode>();
            foreach (var p in this._dic)
            {
                if (p.Value._block.exists())
                {
                    if (p.Value.getRec() && !p.Value.getIsLocalRec() && (p.Value._outChannel >= 0) && (p.Value.getDt() >= 0))
                    {
                        int depth1 = PHU.asInt(p.Value._block.getBlockInfo().getParamValue("depth"), -1);
                        int depth2 = -1;
                        BlockNode nb = null;
                        if (res.TryGetValue(p.Value.getTiming(), out nb))
                        {
                            depth2 = PHU.asInt(nb.getBlockInfo().getParamValue("depth"), -1);
                        }

                        if (depth1 > depth2)
                        {
                            res[p.Value.getTiming()] = p.Value._block;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// True when the output's timing still contains '/' or '&amp;' after the timings of its
        /// block's inputs are removed.
        /// </summary>
        public bool outputCreateSubTiming(OutputNode output)
        {
            //must check if a subtiming is created by the outputnodet -> test that removing lines in cron doesn't give an empty result
            return getTimingSpecific(output).IndexOfAny(new char[] { '/', '&' }) >= 0;
        }

        /// <summary>
        /// Timing "a|b" on a block whose input timing is "a" leaves "|b". A missing entry or an
        /// empty timing gives "".
        /// </summary>
        public string getTimingSpecific(OutputNode output)
        {
            DataIdInfos di = this.find(output);
            string res = di == null ? null : di.getTiming();

            if (string.IsNullOrEmpty(res))
            {
                return string.Empty;
            }

            string[] lines = output.getBlock().getInputTimings();
            for (int i = 0; i < lines.Length; i++)
            {
                res = this.removeFromTiming(res, lines[i]);
            }

            return res;
        }

        /// <summary>
        /// Removes the first occurrence of other that ends the string or is followed by '|',
        /// '&amp;', '/' or '-', and leaves that separator in place. "ab|a" without "a" gives "ab|",
        /// because the first "a" is followed by 'b'.
        /// </summary>
        public string removeFromTiming(string timing, string other)
        {
            int i = 0;
            while (true)
            {
                int p1 = timing.IndexOf(other, i);
                if (p1 < 0)
                {
                    return timing;
                }
                if (p1 + other.Length >= timing.Length)
                {
                    return timing.Substring(0, p1);
                }
                if ((timing[p1 + other.Length] == '|') || (timing[p1 + other.Length] == '&') || (timing[p1 + other.Length] == '/') || (timing[p1 + other.Length] == '-'))
                {
                    return timing.Substring(0, p1) + timing.Substring(p1 + other.Length);
                }
                i = p1 + other.Length;
            }
        }


        // create a simple generated name + maybe with timing
        public SortedDictionary<string, string> timingOrigins(bool onlyRec)
        {
            // Maps each created timing, the first tab column, to a short name; the first existing
            // block that creates a timing names it.
            this.update();
            SortedDictionary<string, string> d = new SortedDictionary<string, string>();
            foreach (BlockNode bn in this._parent.getBlocks().Values)
            {
                if (bn.exists())
                {
                    foreach (var pair in bn.getCreatedTimings(onlyRec, true))
                    {
                        string[] sp = pair.Split('\t');
                        if (!d.ContainsKey(sp[0]))
                        {
                            // Without a template: two characters of the block name, the block
                            // number, then "-" and the second column if it has one; with a
                            // template: two characters of the template name and the block number.
                            string nn = (bn.getTemplate() == null) ? bn.name().Substring(0, 2) + bn.getBlockNumber().ToString() + ((sp[1].Length == 0) ? "" : "-" + sp[1]) : bn.getTemplate().name().Substring(0, 2) + bn.getBlockNumber().ToString();

                            // le cronname et le nom du bloc garantissent l'unicité du nom.
                            int secondNb = StringUtilities.isAllDigit(sp[0], 0, 100);
                            // When isAllDigit returns 60 or more for the timing,
                            // secondsToSmallText builds the name from that number instead.
                            if (secondNb >= 60)
                            {
                                nn = StringUtilities.secondsToSmallText(secondNb, true, false);
                            }
                            if (nn == null)
                            {
                                nn = bn.name() + ((sp[1].Length == 0) ? "" : "-" + sp[1]);
                            }
                            d[sp[0]] = nn;
                        }
                    }
                }
            }
            return d;
        }



        /// <summary>
        /// One line per existing block and created timing: "timing\tblock name\tname\tblock
        /// number\tterminal count". The name is fixed by the first block that created that timing.
        /// </summary>
        public List<string> originBlocks(bool onlyRec)
        {
            this.update();
            SortedDictionary<string, string> dn = new SortedDictionary<string, string>();

            List<string> l = new List<string>();
            foreach (BlockNode bn in this._parent.getBlocks().Values)
            {
                if (bn.exists())
                {
                    foreach (var pair in bn.getCreatedTimings(onlyRec, true))
                    {
                        string[] sp = pair.Split('\t');
						string name;
                        int secondNb = StringUtilities.isAllDigit(sp[0], 0, 100);
                        if (!dn.TryGetValue(sp[0], out name))
                        {
                            name = bn.name() + ((sp[1].Length == 0) ? "" : "-" + sp[1]);
                            // The threshold here is 3600, while timingOrigins uses 60.
                            if (secondNb >= 3600)
                            {
                                name = StringUtilities.secondsToSmallText(secondNb, true, false);
                            }
                            if (name == null)
                            {
                                name = bn.name() + ((sp[1].Length == 0) ? "" : "-" + sp[1]);
                            }
                            dn[sp[0]] = name;
                        }
						string timing = sp[0];                        
                        // terminalsCount runs again for every line, and each run calls
                        // blocksToLaunchRec.
                        l.Add(timing+"\t" + bn.name() + "\t"+ name+"\t" + bn.getBlockNumber().ToString() + "\t" + this.terminalsCount(bn, true).ToString());
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Deepest existing block holding a recorded entry with an assigned channel for cronName;
        /// local-rec entries count here, unlike in blocksToLaunchRec. Returns null when none match.
        /// </summary>
        public BlockNode blockToLaunchRec(string cronName)
        {
            this.update();

            int maxdepth = -1;

            BlockNode hostBlock = null;
            foreach (var p in this._dic)
            {
                if (p.Value._block.exists())
                {
                    if ((p.Value.getTiming() == cronName) || (cronName == "*"))  // also keep recairtime on the fly
                    {
                        if (p.Value.getRec() && (p.Value._outChannel >= 0) && (p.Value.getDt() >= 0))
                        {
                            int d = PHU.asInt(p.Value._block.getBlockInfo().getParamValue("depth"), -1);
                            if (d > maxdepth)
                            {
                                maxdepth = d;
                                hostBlock = p.Value._block;
                            }
                        }
                    }
                }
            }
            return hostBlock;
        }


        /// <summary>
        /// Per timing, the deepest existing block holding a send-on-rf entry with an assigned
        /// channel; on equal depth the first block seen stays.
        /// </summary>
        public List<BlockNode> blocksToLaunchSrf()
        {
            this.update();

            List<BlockNode> res = new List<BlockNode>();

            BlockNode hostBlock = null;
            Dictionary<string, BlockNode> nodeWithTiming = new Dictionary<string, BlockNode>();
            foreach (var p in this._dic)
            {
                if (p.Value._block.exists())
                {
                    if (p.Value.getSendOnRf() && (p.Value._outChannel >= 0) && (p.Value.getDt() >= 0) && (p.Value.getTiming() != null))
                    {
                        if (nodeWithTiming.TryGetValue(p.Value.getTiming(), out hostBlock))
                        {
                            if (hostBlock == p.Value._block)
                            {
                                continue;
                            }

                            int d = PHU.asInt(p.Value._block.getBlockInfo().getParamValue("depth"), -1);
                            int d2 = PHU.asInt(hostBlock.getBlockInfo().getParamValue("depth"), -1);
                            if (d <= d2)
                            {
                                //si le nouvela est moins profond on passe
                                continue;
                            }
                        }
                        nodeWithTiming[p.Value.getTiming()] = p.Value._block;
                    }
                }
            }
            res.AddRange(nodeWithTiming.Values);
            return res;
        }

        /// <summary>
        /// Adds up terminals over the blocks following node plus node itself. Each block gives its
        /// "_terminals" value, or 1 when it is terminal and not node. When addRecTerminals is set,
        /// it also gives the number of timings it hosts records for.
        /// </summary>
        private int terminalsCount(BlockNode node, bool addRecTerminals)
        {
            List<OutputNode> launched = null;

            Dictionary<BlockNode, int> recCount = null;
            List<OutputNode> noCronAllowed = null;

            if (addRecTerminals)
            {
                var ll = this.blocksToLaunchRec();
                recCount = new Dictionary<BlockNode, int>();
                foreach (var pt in ll)
                {
                    int i = 0;
                    // A host counts for a timing only when that timing starts with the host's own
                    // timing: host timing "c1" counts key "c1" and also "c1|c2".
                    if (pt.Key.StartsWith(pt.Value.getTiming()))
                    {
                        if (!recCount.TryGetValue(pt.Value, out i))
                        {
                            i = 0;
                        }
                        recCount[pt.Value] = i + 1;
                    }
                }
            }


            BlockNode rootBlock = node;
            noCronAllowed = null;
            launched = new List<OutputNode>();
            List<BlockNode> blocks = this._parent.getInOuts().getFollowers(rootBlock, noCronAllowed, true, null, launched);
            blocks.Add(rootBlock);

            int terminalsCount = 0;
            foreach (BlockNode block in blocks)
            {
                int i = 0;
                IFieldNode terminality;
                if (block.getNodes().TryGetValue("_terminals", out terminality))
                {
                    i = PHU.asInt(terminality.getValue(ParamReturnType.BASIC), 0);
                }
                else if (block.isTerminal() && (block != rootBlock))
                {
                    i = 1;
                }
                int recTerminals = 0;
                if ((recCount == null) || (!recCount.TryGetValue(block, out recTerminals)))
                {
                    recTerminals = 0;
                }
                if ((i > 0) || (recTerminals > 0))
                {
                    terminalsCount += i + recTerminals;
                }
            }

            return terminalsCount;
        }

        public Dictionary<string, string> getCronRefs(string forBloc, Dictionary<string, string> actualCronRefs)
        {
            // The same dictionary is filled and returned through all recursive calls; the first
            // assignment of a block is kept.
            if (actualCronRefs == null)
            {
                actualCronRefs = new Dictionary<string, string>();
            }
            // Seeding: blocks whose template lists "cron" in its use list map to their own name.
            // Source blocks with no inputs and some outputs map to their "_cronref" value, unless
            // it is missing or "none".
            if (forBloc == null)
            {
                foreach (var p2 in this._parent.getBlocks())
                {
                    if ((p2.Value.getTemplate() != null) && (p2.Value.getTemplate().getUse() != null) && (Array.IndexOf(p2.Value.getTemplate().getUse(), "cron") >= 0))
                    {
                        //the template has the cron fixed
                        actualCronRefs[p2.Key] = p2.Key;
                    }
                    else if ((p2.Value.getInputs().Count == 0) && (p2.Value.getOutputs().Count > 0))
                    {
                        string cr = null;
                        var l = p2.Value.findNode("_cronref", null);
                        if (l != null)
                        {
                            cr = PHU.asString(l.getValue());
                        }
                        if (cr == "none")
                        {
                            cr = null;
                        }
                        if (cr != null)
                        {
                            actualCronRefs[p2.Key] = cr;
                        }
                    }
                }
                // The keys are copied because the recursive calls add entries to the dictionary.
                foreach (string s in (new List<string>(actualCronRefs.Keys)))
                {
                    getCronRefs(s, actualCronRefs);
                }
            }
            else
            {
                // Blocks fed by this block's outputs inherit its cron, except through outputs
                // tagged async. Only newly assigned blocks are followed further.
                BlockNode bn = null;
                if (this._parent.getBlocks().TryGetValue(forBloc, out bn))
                {
                    string cronName = null;
                    if (!actualCronRefs.TryGetValue(bn.name(), out cronName))
                    {
                        return actualCronRefs;
                    }
                    List<string> next = new List<string>();
                    foreach (OutputNode on in bn.getOutputs())
                    {
                        FieldParamNode async;
                        if ((async = on.getTag("async")) != null && PHU.asBool(async.getValue(), false))
                        {
                            continue;
                        }
                        foreach (var input in on.getInOuts().getInputs(on.fullName()))
                        {
                            if (!actualCronRefs.ContainsKey(input.getBlock().name()))
                            {
                                actualCronRefs[input.getBlock().name()] = cronName;
                                if (!next.Contains(input.getBlock().name()))
                                {
                                    next.Add(input.getBlock().name());
                                }
                            }
                        }
                    }
                    foreach (string s in next)
                    {
                        getCronRefs(s, actualCronRefs);
                    }
                }
            }
            return actualCronRefs;
        }

        /// <summary>
        /// Acts only after invalidate() has set the deferred flag. That flag is never cleared here,
        /// so later forced calls keep marking the registry dirty.
        /// </summary>
        public void invalidate(bool force)
        {
            if (force && this._defferInvalidate)
            {
                this._invalidate = true;
            }
        }

        /// <summary>
        /// Only arms the deferred flag; nothing is rebuilt until invalidate(true) and the next
        /// query.
        /// </summary>
        public void invalidate()
        {
            this._defferInvalidate = true;
        }

        /// <summary>
        /// Uses the channels of the last rebuild without calling update(). A null blockName matches
        /// all; otherwise the block name must match, or with withSubTemplates the block may lie
        /// inside it. Texts are joined with ", ", optionally followed by " (dt[channel])".
        /// </summary>
        public string recInfos(string blockName, bool withIds, bool withSubTemplates)
        {
            string res = "";
            foreach (var pair in this._dic)
            {
                if (pair.Value.getRec() && (pair.Value._outChannel >= 0) && (pair.Value.getDt() >= 0))
                {
                    bool match = blockName == null;
                    if (!match && blockName == pair.Value._block.blockName())
                    {
                        match = true;
                    }
                    if (withSubTemplates && !match && pair.Value._block.isInBlock(blockName))
                    {
                        match = true;
                    }
                    if (match)
                    {
                        if (res.Length > 0)
                        {
                            res += ", ";
                        }
                        res += TranslationManager.Default.updatePlaceHolders(pair.Value.getTranslation(), pair.Value._block.getMathContext());
                        if (withIds)
                        {
                            res = res + " (" + pair.Value.getDt().ToString() + "[" + pair.Value._outChannel.ToString() + "])";
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Lists existing entries rather than recorded ones, and matches only on the block's own
        /// name, with no sub-template test.
        /// </summary>
        public string outInfos(string blockName, bool withIds)
        {
            string res = "";
            foreach (var pair in this._dic)
            {
                if (pair.Value.getExists() && (pair.Value._outChannel >= 0) && (pair.Value.getDt() >= 0))
                {
                    if ((blockName == null) || (blockName == pair.Value._block.blockName()))
                    {
                        if (res.Length > 0)
                        {
                            res += ", ";
                        }
                        res += TranslationManager.Default.updatePlaceHolders(pair.Value.getTranslation(), pair.Value._block.getMathContext());
                        if (withIds)
                        {
                            res = res + " (" + pair.Value.getDt().ToString() + "[" + pair.Value._outChannel.ToString() + "])";
                        }
                    }
                }
            }
            return res;
        }
    }
}
