/*
 * Builds the JSON for two synthetic blocks that a device's widget shows beside its real blocks.
 * The "__rec" block is a recording table listing data ids with their rec, send-on-RF and channel
 * fields. The "__uiw" block is a layout table listing every block with its weight, group,
 * visibility and move buttons. updateDataWithVirtual injects a hidden "__virt" family and both
 * block types into the device JSON and, in diff mode, resends only what changed since the last
 * full value kept in _virtOther. The nested SortedInfo tree orders blocks by their template
 * uiWeight and inGroup values; the layout table is drawn from it and treatAction uses it to turn
 * move buttons into uiWeight and inGroup changes.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.config;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using com.zalrenex.wijilib.config.paramsHolder;
using com.zalrenex.welrilio.model;
using System.Linq;
using System.Text.RegularExpressions;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Create and handle virtual blocs (not existing in AvelCom MDD block list but added to the widget  after each block list)
    /// And to helper function for other virtual blocks
    /// </summary>
    public class VirtualBlockHelper
    {
        #region attribute and constants

        /// <summary>
        /// Id of the virtual block family
        /// </summary>
        private static string VIRT_FAM = "__virt";
        /// <summary>
        /// Id of the virtual type for Ui Weight
        /// </summary>
        private static string VIRT_UIW_TYPE = "__uiw";
        /// <summary>
        /// Id of the virtual type for Rec informations
        /// </summary>
        private static string VIRT_REC_TYPE = "__rec";
        /// <summary>
        /// Related device
        /// </summary>
        CDeviceWeb _device;

        /// <summary>
        /// Cache of virtual family Json object
        /// </summary>
        JObject _virtFamily;
        /// <summary>
        /// Cache of virtual rec block type Json object
        /// </summary>
        JObject _virtRecBlockType;
        /// <summary>
        /// Cache of virtual rec block Json object
        /// </summary>
        JObject _virtRecBlocInfo;
        /// <summary>
        /// Cache of virtual uiw block type Json object
        /// </summary>
        JObject _virtUiwBlockTypr;
        /// <summary>
        /// Cache of virtual uiw block Json object
        /// </summary>
        JObject _virtUiwBlocInfo;

        /// <summary>
        /// Last full JSON generated for each virtual block, keyed by type id plus optional app
        /// block name (for example "__rec" or "__uiwPump"). Diff mode compares against these
        /// values, and updateDataWithVirtual walks the "__uiw" keys to know which layout blocks to
        /// refresh.
        /// </summary>
        Dictionary<string, JObject> _virtOther = new Dictionary<string, JObject>();


        #endregion 
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">related devie</param>
        public VirtualBlockHelper(CDeviceWeb device)
        {
            // Nothing is built here; the family, block types and block infos are created lazily on
            // first use.
            _device = device;
        }

        /// <summary>
        /// Get the translation of label from AvelCom
        /// </summary>
        /// <param name="id">translation id</param>
        /// <param name="elseValue">value to return if not found in ACom</param>
        /// <returns>found value or elseValue</returns>
        protected string getTranslation(string id, string elseValue)
        {
            // Without a base template there is nothing to look the id up in, so elseValue is
            // returned unchanged.
            IBlockInfo i=_device.getTemplatedParams().getBaseTemplate();
            if (i!=null)
                return i.getTranslation(id, elseValue, null);
            else
            return elseValue;
        }

        /// <summary>
        /// Get the data id informations from Avelcom
        /// </summary>
        /// <returns>The data ids</returns>
        protected DataIdController getDataIds()
        {
            // The cast requires the params holder to be a NewParamsHolder, otherwise
            // InvalidCastException is thrown; the same cast is repeated in getBlocks,
            // getBlocTemplateUiWeight and updateNameForVirtualBloc.
            return ((NewParamsHolder)_device.getTemplatedParams().getParamsHolder()).getDataIds();
        }

        /// <summary>
        /// Fill the given Json object with a virtual block found by its name
        /// </summary>
        /// <param name="name">block name</param>
        /// <param name="tofill">Json object receiving the block</param>
        public void getVirtualBlockToShow(string name, JObject tofill)
        {
            // The exact ids are tested first so that a bare "__rec" never reaches the prefix
            // branch with an empty suffix. Only the generic rec and uiw blocks and app-specific
            // rec blocks are served; any other name leaves tofill untouched. sendDiff is false, so
            // the full block is always written and also cached in _virtOther.
            if (name==VIRT_REC_TYPE)
            {
                updateDataWithVirtualRec(null, tofill, false, true);
            }
            else
            if (name == VIRT_UIW_TYPE)
            {
                updateDataWithVirtualUiw(null, tofill, false, true);
            }
            else
            if (name.StartsWith(VIRT_REC_TYPE))
            {
                // Example: "__recPump" passes "Pump" as appName, so only data ids whose block
                // satisfies isInBlock("Pump") are listed, under key "__recPump".
                updateDataWithVirtualRec(name.Substring(VIRT_REC_TYPE.Length), tofill, false, true);
            }
        }

        /// <summary>
        /// Add to the device Json value the virtual blocks informations
        /// </summary>
        /// <param name="data">device Json value</param>
        public void updateDataWithVirtual(JObject data,bool sendDiff)
        {
            // The family and both block types are built once and reused; later calls only reinsert
            // the cached objects.
            if (_virtFamily == null)
            {
                _virtFamily = getVirtualFamily();
            }

            if (_virtRecBlockType==null)
            {
                _virtRecBlockType = getVirtualBlockType(VIRT_REC_TYPE,true);
            }
            if (_virtUiwBlockTypr == null)
            {
                _virtUiwBlockTypr = getVirtualBlockType(VIRT_UIW_TYPE,false);
            }

            JToken jtmp;

            // Entries are only added when the device JSON already has a families or blockTypes
            // object; a missing or non-object entry is left as it is.
            if (data.TryGetValue("families", out jtmp))
            {
                if (jtmp is JObject)
                {
                    ((JObject)jtmp)[VIRT_FAM] = _virtFamily;
                }
            }
            if (data.TryGetValue("blockTypes", out jtmp))
            {
                if (jtmp is JObject)
                {
                    ((JObject)jtmp)[VIRT_REC_TYPE] = _virtRecBlockType;
                    ((JObject)jtmp)[VIRT_UIW_TYPE] = _virtUiwBlockTypr;
                }
            }
            
            //If we send diff mode
            if (sendDiff && _virtOther.Count > 0)
            {
                // get the blocks definitions
                if (!data.TryGetValue("blocks", out jtmp) || !(jtmp is JObject))
                {
                    // A missing or non-object blocks entry is replaced with a fresh object so the
                    // layout refresh below has somewhere to write.
                    jtmp = data["blocks"] = new JObject();
                }

                //For each block type (except rec block always sended for each times)
                foreach(string id in new List<string>(_virtOther.Keys)) 
                {
                    // The keys are copied to a list first because updateDataWithVirtualUiw writes
                    // back into _virtOther, and changing a Dictionary while enumerating it throws.
                    // Only layout ("__uiw") entries are refreshed here; rec entries are skipped.
                    if (id.StartsWith(VIRT_UIW_TYPE))
                    {
                        //try to find the original block
                        string name = id.Substring(VIRT_UIW_TYPE.Length);
                        // An empty suffix means the generic layout block, which
                        // updateDataWithVirtualUiw identifies by a null appName; "__uiwPump" gives
                        // "Pump".
                        if (name.Length == 0) name = null;

                        // With sendDiff true only the changed part is written into blocks, under
                        // the same id.
                        updateDataWithVirtualUiw(name, (JObject)jtmp, sendDiff, true);

                    }
                }

            }

        }

        /// <summary>
        /// Return (and update) the rec block for a given app block or not
        /// </summary>
        /// <param name="appName">'App' block name or null if for this block (generic)</param>
        /// <returns></returns>
        protected void updateDataWithVirtualRec(string appName, JObject jtmp, bool sendDiff, bool groupByBlock)
        {
            // The id is the type plus the app block name, e.g. "__rec" for the generic block or
            // "__recPump" for app block Pump; it is the key both in the output object and in
            // _virtOther.
            string nameid= VIRT_REC_TYPE+((appName==null)?"":appName);
            JObject newValue = getRecBlock(appName, groupByBlock);
            JObject fullValue = newValue;
            JObject oldValue;
            // A diff is only taken when an earlier value exists and diff mode is on, so the first
            // call for an id always writes the full block.
            if (_virtOther.TryGetValue(nameid,out oldValue) && sendDiff)
            {
                // Hack ! Get difference from old send to only sending not empty difference
                newValue = JsonUtilities.getDiffFromOld(oldValue, newValue) as JObject;
            }
            // A null result (including a diff that is not a JObject) and an empty diff both mean
            // nothing is written, so unchanged blocks are not resent.
            if (newValue!=null)
            {
                if (newValue.HasValues)
                {
                    jtmp[nameid] = newValue;
                }
            }
            // The full, undiffed value is always cached so the next diff compares against the
            // complete latest value rather than against a partial diff.
            _virtOther[nameid] = fullValue;
        }

        /// <summary>
        /// Return (and update) the blocks informations block for a given app block or not
        /// </summary>
        /// <param name="appName">'App' block name or null if for this block (generic)</param>
        /// <returns></returns>
        protected void updateDataWithVirtualUiw(string appName, JObject jtmp, bool sendDiff,bool groupByBlock)
        {
            // Mirrors updateDataWithVirtualRec with the layout table as content: "__uiw" or
            // "__uiwPump" is the id, the full value goes to _virtOther, and only a non-empty diff
            // is written into jtmp.
            string nameid = VIRT_UIW_TYPE + ((appName == null) ? "" : appName);
            JObject newValue = getBlocksInfosBlock(appName);
            JObject fullValue = newValue;
            JObject oldValue;
            if (_virtOther.TryGetValue(nameid, out oldValue) && sendDiff)
            {
                // Hack ! Get difference from old send to only sending not empty difference
                newValue = JsonUtilities.getDiffFromOld(oldValue, newValue) as JObject;
            }
            if (newValue != null)
            {
                if (newValue.HasValues)
                {
                    jtmp[nameid] = newValue;
                }
            }
            _virtOther[nameid] = fullValue;
        }

        /// <summary>
        /// Create virtual block family so it'll be send with other families (Json value)
        /// </summary>
        protected JObject getVirtualFamily()
        {
            JObject j;

            j = new JObject();

            // The family is marked not visible and weighted 1000; it only gives the virtual block
            // types a family id to reference.
            j.Add("label", "");
            j.Add("icon", "");
            j.Add("visible", false);
            j.Add("uiWeight", 1000);
            j.Add("color", "rgb(0,0,0)");
            // Also stores the result in the cache, so calling this directly has the same effect as
            // the lazy init in updateDataWithVirtual.
            _virtFamily = j;
            return j;

        }

        /// <summary>
        /// Create a virtual block type to be able to create the virtual block so it'll be send with other blocTypes (Json value)
        /// </summary>
        /// <param name="name">block type name</param>
        protected JObject getVirtualBlockType(string name, bool allowTemplateEdition)
        {
            // The type cannot be created, enabled, edited or added to a template; only
            // hideTemplateEdition varies, as the negation of allowTemplateEdition (true for rec
            // and false for uiw in updateDataWithVirtual). The label is the translation of
            // "block.<name>", with the name itself as fallback.
            JObject j =  new JObject 
                {
                    { "label",  getTranslation("block." + name, name)},
                    { "icon",  "fa fa-save"},
                    { "uiWeight",  1000},
                    { "family", VIRT_FAM},
                    { "canBeCreated", false},
                    { "enabled", false},
                    { "canBeEdited", false},
                    { "canBeAddedToTemplate", false},
                    { "hideTemplateEdition", !allowTemplateEdition}
                };

            return j;
        }

        /// <summary>
        /// Create a virtual block type to be able to create the virtual block so it'll be send with other blocTypes (Json value)
        /// </summary>
        /// <param name="name">block type name</param>
        protected JObject getVirtualBlockType(string name)
        {
            // Shorthand that allows template edition.
            return getVirtualBlockType(name,true);

        }

        protected JObject getVirtualBlockInfo(string type)
        {
            // Passes null for every text so all three default from the translation, and leaves
            // sortWidgets off.
            return getVirtualBlockInfo(type, null, null, null, false);
        }
        protected JObject getVirtualBlockInfo(string type,string  label,string desc, string baseDesc,bool doResort)
        {
            // Texts cascade: label defaults to the translation of "block.<type>" (fallback the
            // type), description to label and base description to description, so a call with only
            // a label fills all three with it.
            if (label == null)
                label = getTranslation("block." + type, type);
            if (desc == null) desc = label;
            if (baseDesc == null) baseDesc = desc;
            JObject jBlockInfo;


            jBlockInfo = new JObject();
            jBlockInfo.Add("label", label);
            jBlockInfo.Add("description", desc);
            jBlockInfo.Add("basedescription", baseDesc);
            jBlockInfo.Add("icon", "fa fa-save");
            jBlockInfo.Add("uiWeight", 1000);
            jBlockInfo.Add("type", type);
            // sortWidgets is only added when asked for; the layout block sets it, the rec block
            // does not.
            if (doResort)
            jBlockInfo.Add("sortWidgets", true);
            jBlockInfo.Add("canBeDeleted", false);
            jBlockInfo.Add("showAdvanced", false);
            jBlockInfo.Add("visibility", "none");
            return jBlockInfo;
        }


        /// <summary>
        /// Handles move buttons of the layout table, whose actions are named
        /// "__uiw.&lt;block&gt;:&lt;dir&gt;" by getBlocksInfosBlock. It rebuilds the block tree,
        /// computes a new uiWeight (and for left/right a new inGroup) and sends them through the
        /// device's doChange. Returns true when it stops without changing anything, false after
        /// sending changes or when the action is not a layout action.
        /// </summary>
        public bool treatAction(string actionName, string ackId)
        {
            if (actionName.StartsWith(VIRT_UIW_TYPE))
            {
                // Example: "__uiw.Pump:up" gives title "__uiw", blockName "Pump" (the text between
                // the first '.' and the last ':') and up true.
                string title = actionName.Substring(0, actionName.IndexOf('.'));
                string blockName = actionName.Substring(actionName.IndexOf('.') + 1);
                blockName = blockName.Substring(0, blockName.LastIndexOf(':'));
                bool up = actionName.EndsWith(":up");
                bool down = actionName.EndsWith(":down");
                bool right = actionName.EndsWith(":right");
                bool left = actionName.EndsWith(":left");
                bool renum = actionName.EndsWith(":renum");
                // A fresh tree is built for each action so the move is computed from the current
                // template values.
                var sortedInfo = new SortedInfo(this);
                sortedInfo.populate();

                var currentInfo = sortedInfo.find(blockName);
                // Unknown blocks and the root itself have no parent, so nothing is changed for
                // them.
                if (currentInfo == null || currentInfo.parent == null) return true;
                string newUiparent = null;
                double newWeight=0;
                if (left)
                {
                    // Moving left lifts the block out of its group into the grandparent, right
                    // after the former parent (the parent's weight plus 1). A grandparent without
                    // a block is the root, written as "|", which populate reads as no group. When
                    // the parent is already the root, newUiparent stays null and only weight 0 is
                    // sent.
                    if (currentInfo.parent.parent != null)
                    {
                        newUiparent =  currentInfo.parent.parent.block==null?"|":  currentInfo.parent.parent.block.blockName();
                        newWeight = currentInfo.parent.localUiWeight + 1;
                    }
                } else
                if (right)
                {
                    // Moving right puts the block inside the last earlier sibling that can act as
                    // a group (getGroupName not null), at weight 1000 inside it. Siblings are
                    // walked in weight order and the walk stops at the block itself, so later
                    // siblings are never chosen; with no group before it newUiparent stays null
                    // and only weight 0 is sent.
                    foreach (var c in currentInfo.parent.localNodes)
                    {
                        if (c.Value == currentInfo)
                        {
                            break;
                        }
                        
                        if (SortedInfo.getGroupName(c.Value.block) != null)
                        {
                            newUiparent = c.Value.block.name();
                            newWeight = 1000;
                            var cin = c.Value;
                        }
                    }
                } else
                {
                    // Every suffix other than left or right lands here, and anything but up takes
                    // the down path. The walk records the two weights just before the block and
                    // the two just after it, -1 where there is none.
                    int found=-1;
                    double current=-1, before=-1, before2=-1, after= -1, after2 = -1;
                    foreach (var c in currentInfo.parent.localNodes)
                    {
                        if (c.Value == currentInfo)
                        {
                            found = 1;
                        }
                        else if (found < 0)
                        {
                            // before ends as the weight of the sibling directly before the block
                            // and before2 as the one before that.
                            before2 = before;
                            before = c.Key;
                        }
                        else
                        {
                            // found becomes 1 at the block and grows by one per later sibling, so
                            // the loop breaks after two followers; after2 ends as the next
                            // sibling's weight and after as the one after it.
                            if (found > 2) break;
                            after2 = after;
                            after = c.Key;

                            found++;
                        }
                    }
                    // The block was not among its parent's children, so nothing is changed.
                    if (found < 0) return true;
                    if (up)
                    {
                        // Example with siblings at 100, 200 and 300 and the block at 300: before2
                        // is 100 and before 200, so the new weight 150 lands between them, one
                        // place up. With a single predecessor at 200 the weight becomes 100; a
                        // single predecessor at weight 0 returns true without a change.
                        if (before2 >= 0 && before2 < before)
                        {
                            newWeight = (before2 + before) / 2;
                        } else
                        if (before > 0)
                        {
                            newWeight = before - 100;
                        } else
                            return true;
                    }
                    else
                    {
                        // Down mirrors up: with the block at 100 and followers at 200 and 300 the
                        // new weight is 250, between them; with one follower at 200 it becomes
                        // 300. The last child has after -1 and returns true.
                        if (after2 >= 0 && after2 < after)
                        {
                            newWeight = (after2 + after) / 2;
                        } else
                        if (after > 0)
                        {
                            newWeight = after +100;
                        }
                        else
                            return true;
                    }

                }

                // Negative results, e.g. a predecessor at 50 minus 100, are clamped to 0.
                if (newWeight < 0) newWeight = 0;
                // The changes are keyed "<block>:uiWeight" and "<block>:inGroup", the first key
                // form getTemplateChangeBlockParam tries.
                _device.doChange(blockName + ":uiWeight", StringUtilities.getFloatString(newWeight));
                if (newUiparent != null)
                {
                    _device.doChange(blockName + ":inGroup", newUiparent);
                }
                return false ;

            }
            return false;
        }

        /// <summary>
        /// Runs only when changing is false. A "__uiw.&lt;block&gt;_&lt;field&gt;" name is
        /// rewritten to a "$block" parameter name and the value is pushed as a simple change
        /// through the device's web service; other names are ignored.
        /// </summary>
        public void specialChangeForVirtualBloc(string name, string value, bool changing)
        {
            if (!changing)
            {
                int posSep = name.IndexOf('.');
                if (posSep > 0 && name.StartsWith(VIRT_UIW_TYPE))
                {
                    // The split is limited to three parts and only exactly two tokens are handled.
                    // Example: "__uiw.Pump_optional" gives ["Pump", "optional"], while a block or
                    // field with another '_' gives three tokens and is skipped.
                    string[] toks = name.Substring(posSep + 1).Split(new char[] { '_' }, 3);
                    if (toks.Length == 2)
                    {
                        string found = null;
                        int c = toks[1].IndexOf(":");
                        // found keeps the colon and what follows, so field "x:y" gives
                        // "Pump.$block:y"; without a colon the result is "Pump.$block:optional".
                        if (c >= 0) found = toks[1].Substring(c);

                        name = toks[0] + (found != null ? ".$block" + found : ".$block:" + toks[1]);

                        // The optional cell holds a tri-state list: "1" is sent as true, any other
                        // non-null text as false and null as JSON null, matching how
                        // getBlocksInfosBlock turns the stored value into the list value.
                        if (toks[1] == "optional")
                        {
                            //Update active state in uiblocks temp. values
                            this._device.getWebService().sendSimpleChange(name, value == null ? JValue.CreateNull() : (value == "1") ? new JValue(true) : new JValue(false));
                        }
                        else

                        {
                            this._device.getWebService().sendSimpleChange(name, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the element name of a virtual block to the real parameter it edits, returning the
        /// name unchanged when no rule matches or a lookup finds nothing.
        /// </summary>
        public string updateNameForVirtualBloc(string name)
        {
            int posSep = name.IndexOf('.');

            if (posSep > 0)
            {
                if (name.StartsWith(VIRT_REC_TYPE))
                {
                    // Rec names look like "__rec[app].<block>_<dataId>_<r|s|c>", matching the keys
                    // getRecBlock builds. The first two tokens form the data id key
                    // "<block>.<dataId>" and the third picks the rec, send-on-RF or channel field;
                    // "__rec.Pump_flow_r" returns the full name of Pump.flow's rec field.
                    string[] toks = name.Substring(posSep + 1).Split(new char[] { '_' }, 3);
                    if (toks.Length == 3)
                    {
                        DataIdController.DataIdInfos d;
                        if (getDataIds().getAll().TryGetValue(toks[0] + "." + toks[1], out d))
                        {
                            if (toks[2] == "r" && d._rec != null) return d._rec.fullName();
                            if (toks[2] == "s" && d._sendOnRf != null) return d._sendOnRf.fullName();
                            if (toks[2] == "c" && d._ch != null) return d._ch.fullName();
                        }
                    }
                    else
                    if (toks.Length == 2)
                    {
                        // Two tokens name a node directly, like the group rows keyed
                        // "<block>_<group>" in getRecBlock; "_l" label rows have three tokens with
                        // an unmatched suffix and keep their name.
                        IBaseNode t;
                        t = ((NewParamsHolder)_device.getTemplatedParams().getParamsHolder()).getNode(toks[0] + "." + toks[1]);
                        if (t != null)
                            return t.fullName();
                    }
                }
                else

                if (name.StartsWith(VIRT_UIW_TYPE))
                {
                    string[] toks = name.Substring(posSep + 1).Split(new char[] { '_' }, 3);
                    if (toks.Length == 2)
                    {
                        // Layout names "__uiw.<block>_<field>" become "<block>.$block:<field>",
                        // e.g. "__uiw.Pump_uiweight" gives "Pump.$block:uiweight"; a field that
                        // already contains ':' has the text from that colon appended to the block
                        // name instead.
                        int c = toks[1].IndexOf(":");
                        if (c >= 0)
                            return toks[0] + toks[1].Substring(c);
                        else
                            return toks[0] + ".$block:" + toks[1];
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Create the rec block
        /// </summary>
        /// <param name="forBlock">application block name: will only put rec informations for application blocks concerned of null for generic rec informations</param>
        /// <returns>a new uiWidget </returns>
        protected JObject getRecBlock(string forBlock, bool groupByBlock)
        {
            // Elements start at weight 100 and each takes the next integer, keeping headers, group
            // rows and data rows in insertion order.
            int weight = 100;

            // Unlike the layout block info, the rec block info is created once and then reused.
            if (_virtRecBlocInfo == null)
            {
                _virtRecBlocInfo = getVirtualBlockInfo(VIRT_REC_TYPE);
            }
            JObject blockEls = new JObject();
            blockEls.Add("$block", _virtRecBlocInfo);
            DataIdController dataIds = getDataIds();
            // The four header cells use widths 5+2+2+3 = 12 columns, the same widths as each data
            // row's label, rec, send and channel cells. Labels go through JsonConvert.ToString so
            // that quotes in a translation are escaped inside the parsed JSON text.
            blockEls.Add("recOptHeaderBlank", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-5'},'label':''}"));
            weight++;
            blockEls.Add("recOptHeaderRec", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-2'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderRec", "-")) + "}"));
            weight++;
            blockEls.Add("recOptHeaderRf", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-2'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderRf", "-")) + "}"));
            weight++;
            blockEls.Add("recOptHeaderCh", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-3'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderCh", "-")) + "}"));
            weight++;

            List<IFieldNode> createdGroups = new List<IFieldNode >();
            BlockNode prevBlock=null;
            // A top-block header row is emitted whenever the top block differs from the previous
            // row's, so rows of one top block share a header only while they follow each other in
            // this order.
            foreach (var pair in dataIds.getAllSorted(true))
            {
                // A row is only made for data ids that have a rec or send-on-RF field, exist,
                // belong to an existing block and, when forBlock is given, lie in that block.
                if (pair.Value._rec != null || pair.Value._sendOnRf != null)
                {
                    if (pair.Value.getExists())
                    {
                        string name = pair.Value._block.name() + "_" + pair.Value.name();
                        
                        if (pair.Value._block.exists() )
                        {
                            if (forBlock==null||pair.Value._block.isInBlock(forBlock))
                            {
                                // The label fallback below uses the out field when present,
                                // otherwise the rec field.
                                IFieldNode opt = pair.Value._out;
                                if (opt == null)
                                {
                                    opt = pair.Value._rec;
                                }

                                JObject j2;
                                JObject j3 = new JObject();
                                JObject jT = new JObject();
                                // The header is keyed by the top block's name, carries its label
                                // and is a bool group; sgroup defaults to that name so the
                                // following rows land inside it.
                                if (prevBlock!=pair.Value._block.getTopBlock() && groupByBlock)
                                {
                                    prevBlock = pair.Value._block.getTopBlock();
                                    jT = new JObject();
                                    jT.Add("label", PHU.asString(prevBlock.getBlockInfo().getParamValue("label")));
                                   
                                    jT.Add("group", true);
                                    jT.Add("ui","none");
                                    jT.Add("type", "bool" );
                                    jT.Add("value", true );
                                    jT.Add("uiWeight",  weight++);
                                    blockEls[prevBlock.name()] = jT;
                                }
                                string sgroup=prevBlock.name();
                                IFieldNode g = pair.Value.getGroup();
                                // A data id in a field group gets that group's own JSON once per
                                // build, nested in the top-block header and keyed
                                // "<block>_<group>"; its rows then go into that group instead.
                                if (g!=null && groupByBlock)
                                        {
                                    if (! createdGroups.Contains(g))
                                    {
                                        //Add group
                                        JObject j1 = g.toJson(UIReplaceFilter.Instance) as JObject;

                                        j1["uiWeight"] = weight++;
                                        j1["inGroup"] = prevBlock.name();
                                        blockEls.Add(pair.Value._block.name()+"_"+ g.name(), j1);
                                        createdGroups.Add(g);
                                    }
                                        sgroup = pair.Value._block.name() + "_" + g.name();
                                } 

                                int advanced = 0;
                                // advanced is 1 only when getRec() is false and none of the rec,
                                // send-on-RF or channel fields exists as a non-calculated field;
                                // otherwise it stays 0.
                                if (! (pair.Value.getRec() || (pair.Value._rec!=null && !pair.Value._rec.isCalc()) 
                                    || (pair.Value._sendOnRf != null && !pair.Value._sendOnRf.isCalc()) || (pair.Value._ch != null && !pair.Value._ch.isCalc())))
                                {
                                    advanced = 1;
                                }
                                
                                j2 = new JObject();

                                // The translation with placeholders filled from the block's math
                                // context is preferred; when that is null the out/rec field's
                                // label is used, or an empty string when there is no such field.
                                string label=TranslationManager.Default.updatePlaceHolders(pair.Value.getTranslation(), pair.Value._block.getMathContext());
                                if (label==null)
                                label = (opt == null) ? "" : (opt.getParamValueString(FBase.label));
                                // The text is carried as the html value with an empty widget label
                                // and noLabel set, rendered in a 5-column cell.
                                j2.Add("label", "");
                                j2.Add("ui", "html");
                                j2.Add("type", "string");
                                j2.Add("newLine", "b");
                                j2.Add("value", label);
                                j2.Add("visible", true);
                                j3.Add("colNumber", "col-5");
                                j3.Add("noLabel", "1");
                                j2.Add("tags", j3);
                                j2.Add("uiWeight", weight++);
                                if (groupByBlock)
                                    j2.Add("inGroup", sgroup);
                                j2["advanced"] = advanced;

                                blockEls.Add(name+"_l", j2);

                                // Each data id yields four keys: "_l" label, "_r" rec, "_s"
                                // send-on-RF and "_c" channel, with consecutive weights. The ✓/⨯
                                // or channel text only appears when the matching field is missing,
                                // because getRecBlocElement uses it as the placeholder label.
                                blockEls.Add(name + "_r", getRecBlocElement(pair.Value._rec, weight++, 2, groupByBlock?sgroup:null, ((pair.Value.getRec()) ? "✓":"⨯"),advanced));
                                blockEls.Add(name + "_s", getRecBlocElement(pair.Value._sendOnRf, weight++, 2, groupByBlock ? sgroup : null, ((pair.Value.getSendOnRf()) ? "✓" : "⨯"), advanced));
                                blockEls.Add(name + "_c", getRecBlocElement(pair.Value._ch, weight++, 3, groupByBlock ? sgroup : null,  pair.Value._outChannel+"", advanced));

                                prevBlock=pair.Value._block.getTopBlock();
                            }
                        }
                    }
                }
            }

            return blockEls;
        }

        /// <summary>
        /// Turns one field into a table cell. A missing field, or one whose JSON is not an object,
        /// becomes a read-only bool placeholder labelled val. A non-calculated field keeps its JSON
        /// but is fitted to the row; a calculated field's JSON is used as produced, with its own
        /// weight and tags. Every cell gets inGroup when groupName is given.
        /// </summary>
        public JObject getRecBlocElement(IFieldNode node,int weight, int colNumber, string groupName,string val, int adv)
        {
            JObject jel,  tags;
            if ((node) != null)
            {
                jel = node.toJson(UIReplaceFilter.Instance) as JObject;

            }
            else
                jel=null;
            if (jel == null)
            {
                jel = new JObject();
                tags = new JObject();
                jel["tags"] = tags;
                jel["label"] = val;
                tags["colNumber"] = "col-" + colNumber;
                jel["advanced"] = adv;
                jel["uiWeight"] = weight;
                jel["type"] = "bool";
                jel["ui"] = "none";
            }
            else {
                

                // For a non-calculated field the visible, newLine and group entries are dropped,
                // and its tags, advanced level and weight are replaced with the row's values.
                if (!node.isCalc())
                {
                    if (!jel.TryGetValue("tags", out JToken jTags) || !(jTags is JObject))
                    {
                        tags = new JObject();
                        jel["tags"] = tags;
                    }
                    else
                    {
                        tags = (JObject)jTags;
                    }
                    tags["noLabel"] = "1";
                    tags["colNumber"] = "col-"+colNumber;

                    jel.Remove("visible");
                    jel.Remove("newLine");

                    jel["advanced"] = adv;

                    jel.Remove("group");

                    jel["uiWeight"] = weight;
                }
            }

            if (groupName!=null)
            {
                jel["inGroup"]=groupName;
            }
            return jel;
        }


        public object getTemplateChangeValue(string name)
        {
            // Returns the raw template change stored under name, or null when there is none or no
            // change table exists.
            Dictionary<string,object> templateChanges = ((NewTemplatedParams)_device.getNParams().getTemplatedParams()).getTemplateChanges();
            if (templateChanges!=null)
            {
                object value;

                templateChanges.TryGetValue(name, out value);

                return value;

            }
            return null;
        }
        public object getTemplateChangeBlockParam(string block, string name)
        {
            // Looks up a block parameter under "<block>:<name>" first and "<block>.$block:<name>"
            // second; the first is the key form treatAction sends through doChange, the second the
            // form updateNameForVirtualBloc produces for layout cells. Returns null when neither
            // exists.
            Dictionary<string,object> templateChanges = ((NewTemplatedParams)_device.getNParams().getTemplatedParams()).getTemplateChanges();
            if (templateChanges!=null)
            {
                object value;
                if (!templateChanges.TryGetValue(block + ":" + name, out value))
                {
                    templateChanges.TryGetValue(block + ".$block:" + name, out value);
                }
                return value;

            }
            return null;
        }

        public double getBlocTemplateUiWeight(BlockNode block)
        {
            // The weight lookup has three steps, each tried only when the previous conversion
            // gives NaN: the template change "uiWeight", the params holder value
            // "<block>.$block:uiweight", then the block info param "uiweight". NaN comes back when
            // all three fail, and callers treat it as no weight.
            double v=PHU.asDouble(getTemplateChangeBlockParam(block.name(), "uiWeight"));
            if (double.IsNaN(v))
            {
                v = PHU.asDouble(((NewParamsHolder)_device.getTemplatedParams().getParamsHolder()).getValue(block.name() + ".$block:uiweight", ParamReturnType.Value));
            }
            if (double.IsNaN(v))
            {
                IFieldParamNode fieldUiw = block.getBlockInfo().getParam("uiweight");
               v = PHU.asDouble(fieldUiw == null ? null : fieldUiw.getValue());
            }
            return v;
        }

        public Dictionary<string, BlockNode> getBlocks()
        {
            return ((NewParamsHolder)_device.getTemplatedParams().getParamsHolder()).getBlocks();
        }

        public static bool isVirtual(BlockNode block)
        {
            // A block counts as virtual when its template's family is "__virt"; a null block or
            // null template gives false.
            if (block != null && block.getTemplate()!=null && block.getTemplate().getBlockFamily()==VIRT_FAM)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create the blockheader block
        /// </summary>
        /// <param name="forBlock">application block name: will only put informations for application blocks concerned of null for generic informations</param>
        /// <returns>a new uiWidget </returns>
        protected JObject getBlocksInfosBlock(string forBlock)
        {
            // The headers use weights 0 to 4; block rows start at 1000 (upperWeight).
            int weight = 0;

            // Rebuilt on every call, unlike the cached rec block info, and created with
            // sortWidgets set.
            _virtUiwBlocInfo = getVirtualBlockInfo(VIRT_UIW_TYPE,null, null,null,true);
            JObject blockEls = new JObject();
            blockEls.Add("$block", _virtUiwBlocInfo);
            // The five header cells use widths 3+3+2+1+3 = 12 columns.
            blockEls.Add("recOptHeaderBlank", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-3'},'label':''}"));
            weight++;
            blockEls.Add("recOptHeaderGroup", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-3'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderGroup", "-")) + "}"));
            weight++;
            blockEls.Add("recOptHeaderUiWeight", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-2'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderWeight", "-")) + "}"));
            weight++;
            blockEls.Add("recOptHeaderVisible", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-1'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderVisible", "-")) + "}"));
            weight++;
            blockEls.Add("recOptHeaderExists", JObject.Parse("{'ui': 'none','type': 'bool','uiWeight':" + (weight).ToString() + ",'tags':{'colNumber':'col-3'},'label':" + JsonConvert.ToString(getTranslation("options.recOptHeaderExists", "-")) + "}"));
            weight++;
            // The tree is flattened depth-first, so each block is followed by the blocks grouped
            // inside it, with each level in weight order.
            SortedInfo sortedInfo = new SortedInfo(this);
            sortedInfo.populate();
            var sorted = sortedInfo.toList();

            List<IFieldNode> createdGroups = new List<IFieldNode>();
            // paramEnbKeyMax supplies the weight shown for blocks without one. upperWeight is the
            // row weight, one integer per block, with the row's cells at small fractions above it
            // so they keep their order.
            double paramEnbKeyMax = 1000;
            double upperWeight = 1000;
            {

                foreach (var sortedElement in sorted)
                {
                    if (forBlock == null || sortedElement.block.isInBlock(forBlock))
                    {
                        // The translated name is HTML-escaped before being wrapped in markup; util
                        // blocks get an orange "[U] " prefix.
                        string blockLabel = ("<span><b>"+ (sortedElement.isUtil? "<span class='text-orange'>[U] </span>" : "")+sortedElement.getTranslatedName().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;")+"</b></span>");
                        // name also serves as the action prefix: the move links point at
                        // "action:__uiw.<block>:left" and so on, which treatAction parses.
                        string name = VIRT_UIW_TYPE + "." + sortedElement.block.blockName();
                        // An icon set in the template changes wins over the block's own icon path.
                        string iconName = PHU.asString(getTemplateChangeBlockParam(sortedElement.block.blockName(), "icon"));
                        if (iconName == null)
                        {
                            iconName = sortedElement.getIconPath();
                        }

                        // An icon containing '/' is shown as an image. One containing '$' is split
                        // into CSS classes before it and inline style after it, e.g. "fa
                        // fa-star$color:red" gives class "q-icon fa fa-star" and style
                        // "color:red". Any other icon adds nothing.
                        if (iconName != null && iconName.Contains("/"))
                        {
                            blockLabel = "<img style='max-width:1.2em' src='" + iconName + "'></img> " + blockLabel;
                        }
                        else
                        if (iconName != null && iconName.Contains("$"))
                        {
                            int posS = iconName.IndexOf('$');
                            blockLabel = "<i  class='q-icon " + iconName.Substring(0,posS) + "' style='"+iconName.Substring(posS+1)+"'></i> " + blockLabel;
                        }

                        // Each move button is shown as a disabled icon when the move is
                        // impossible: left for top-level blocks (parent is the root), right with
                        // no earlier sibling, up for the first child and down for the last.
                        string left = sortedElement.parent==null || sortedElement.parent.block==null? ("<i class='disabled q-icon fas fa-angle-left'  style='color:#444'></i>"):
                            (" <a href='action:" + name+":left" + "' style='text-decoration: none;border:solid 1px;color:black'><i class='q-icon fa fa-angle-left'></i></a>");
                        string right = sortedElement.getChildBefore() == null ? (" <i class='disabled q-icon fas fa-angle-right'  style='color:#444'></i>"):
                            (" <a href='action:" + name+":right" + "' style='text-decoration: none;border:solid 1px;color:black'><i class='q-icon fa fa-angle-right'></i></a>");
                        string up = sortedElement.isFirstChild() ? (" <i class='disabled q-icon fa fa-arrow-up' style='color:#444'></i> ") : 
                            (" <a href='action:" + name+":up" + "' style='text-decoration: none;border:solid 1px;color:black'><i class='q-icon fa fa-arrow-up'></i></a> ");
                        string down = sortedElement.isLastChild() ? ("<i role='img' class='disabled q-icon fa fa-arrow-down' style='color:#444'> </i>"):
                            (" <a href='action:" + name+":down"+ "' style='text-decoration: none;border:solid 1px;color:black'><i role='img' class='q-icon fa fa-arrow-down'> </i></a>");
                        string comment = "<div style='float:right;'/>" + left + up + down +right +"</div>";
                        double ucWeight = sortedElement.getUiWeight();
                        // A block without a weight shows paramEnbKeyMax, which each row then
                        // resets to the weight it showed.
                        if (double.IsNaN(ucWeight)) ucWeight = paramEnbKeyMax++;
                        string groupName = SortedInfo.getInGroup(sortedElement.block, this);
                        // Depth 1 is top level. Deeper rows get an arrow, and each level past 2
                        // adds a dash in front of it, so depth 3 gives dash, arrow, name.
                        if (sortedElement.getDepth() > 1)
                        {
                            blockLabel = "<i class='q-icon fas fa-long-arrow-alt-right'></i>" + blockLabel;
                        }
                        for (int i = 2; i < sortedElement.getDepth(); i++)
                        {
                            blockLabel = "<i class='q-icon fas fa-minus'></i>" + blockLabel;
                        }
                        blockLabel = "<div style='padding:var(--iji-widget-container-padding)'>" +comment + "<div>" + blockLabel + "</div></div>";

                        JObject j2;
                        JObject j3;
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "");
                            j2.Add("ui", "html");
                            j2.Add("type", "string");
                            j2.Add("newLine", "b");
                            j2.Add("value", blockLabel);
                            j2.Add("visible", true);
                            j3.Add("colNumber", "col-6");
                            j3.Add("noLabel", "1");
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight);
                            blockEls.Add(sortedElement.block.name()+ "_label", j2);
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "");
                            j2.Add("type", "string");
                            j2.Add("ui", "blockEdit");
                            j2.Add("value", (""));

                            j3.Add("colNumber", "col-2");
                            j3.Add("noLabel", "1");
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight+0.00005);
                            blockEls.Add(sortedElement.block.name()??"", j2);
                            paramEnbKeyMax = ucWeight;
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "");
                            j2.Add("type", "bool");
                            j2.Add("enum", new JArray(
                                new JObject(

                                        new JProperty("value", null),
                                        new JProperty("label", "<i class='disabled q-icon far fa-minus-square' style='color:#444'></i>")

                                    ),
                                new JObject(new JProperty("value", true), new JProperty("label", "<i class='q-icon far fa-check-square text-orange' ></i>")),
                                new JObject(new JProperty("value", false), new JProperty("label", "<i class='q-icon far fa-square text-orange'></i>"))
                                    )
                                );
                            j2.Add("ui", "list");
                            // The optional value is tri-state: no stored value gives null, "1"
                            // gives true and any other text gives false; the enum labels render
                            // each state as an icon.
                            j2.Add("value", sortedElement.getBlockOptional() == null ? (JValue.CreateNull()) : (sortedElement.getBlockOptional() == "1") ? new JValue(true) : new JValue(false));
                            j3.Add("colNumber", "col-1");
                            j3.Add("noLabel", "1");
                            j3.Add("enumHtml", 1);
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight + 0.00005);
                            blockEls.Add(sortedElement.block.name() + "_optional", j2);
                            paramEnbKeyMax = ucWeight;
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "");
                            j2.Add("type", "string");
                            j2.Add("ui", "list");
                            // exists shows the stored text as is, with its choices taken from the
                            // "boolFields" list.
                            j2.Add("value", sortedElement.getBlockExists());
                            j3.Add("colNumber", "col-3");
                            j3.Add("noLabel", "1");
                            j3.Add("listName", "boolFields");
                            j3.Add("enumHtml", 1);
                            j3.Add("noDirty", 1);
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight + 0.00006);
                            blockEls.Add(sortedElement.block.name() + "_exists", j2);
                            paramEnbKeyMax = ucWeight;
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "");
                            j2.Add("ui", "html");
                            j2.Add("type", "string");
                            j2.Add("newLine", "b");
                            j2.Add("value", "<span style='color:#333'>(" + sortedElement.block.blockName() + ")</span>");
                            j2.Add("advanced", 2.0);
                            j3.Add("colNumber", "col-2");
                            j3.Add("noLabel", "1");
                            j3.Add("noDirty", 1);
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight + 0.00007);
                            blockEls.Add(sortedElement.block.name() + "_blank", j2);
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "UI Weight");
                            j2.Add("type", "float");
                            // The weight editor shows ucWeight, which is either the template
                            // weight or the fallback above.
                            j2.Add("value", ucWeight);
                            j2.Add("advanced", 2.0);
                            j3.Add("colNumber", "col-3");
                            j3.Add("noDirty", 1);
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight + 0.000091);
                            blockEls.Add(sortedElement.block.name() + "_uiweight", j2);
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("type", "string");
                            j2.Add("label", "Group");
                            j2.Add("ui", "list");
                            // The group editor shows the stored inGroup value, null for ungrouped
                            // blocks, with its choices taken from "groupFields".
                            j2.Add("value", groupName);
                            j2.Add("advanced", 2.0);
                            j3.Add("colNumber", "col-6");
                            j3.Add("listName", "groupFields");
                            j3.Add("noDirty", 1);
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight + 0.0001);
                            blockEls.Add(sortedElement.block.name() + "_inGroup", j2);
                        }
                        {
                            j3 = new JObject();
                            j2 = new JObject();
                            j2.Add("label", "");
                            j2.Add("visible", false);
                            j2.Add("type", "float");
                            j2.Add("enum", new JArray(
                                new JObject(
                                        new JProperty("value", 0),
                                        new JProperty("label", "<span style='color:green'><i class='q-icon far fa-eye'></i> 0</span>")
                                    ),
                                new JObject(new JProperty("value", 1), new JProperty("label", "<span style='color:orange'><i class='q-icon far fa-eye'></i> 1</span>")),
                                new JObject(new JProperty("value", 2), new JProperty("label", "<span style='color:dark'><i class='q-icon far fa-eye'></i> 2</span>")),
                                new JObject(new JProperty("value", 3), new JProperty("label", "<span style='color:accent'><i class='q-icon far fa-eye'></i> 3</span>")),
                                new JObject(new JProperty("value", -1), new JProperty("label", "<span style='color:red'><i class='q-icon far fa-eye-slash'></i> -1</span>"))
                                )
                                );
                            // A stored advanced level of -2 is shown as -1 so that it matches an
                            // enum entry.
                            j2.Add("value", sortedElement.getAdvanced()==-2? -1: sortedElement.getAdvanced());
                            j3.Add("colNumber", "col-1");
                            j3.Add("noLabel", "1");
                            j3.Add("enumHtml", 1);
                            j2.Add("tags", j3);
                            j2.Add("uiWeight", upperWeight + 0.00013);
                            blockEls.Add(sortedElement.block.name() + "_advanced", j2);
                        }
                        // Each listed block advances the row weight by exactly one, and the
                        // largest cell offset is 0.00013, so one row's cells never reach the next
                        // row's weight.
                        upperWeight++;



                    }
                }
            }
            return blockEls;
        }

        /// <summary>
        /// Sorted information about a block
        /// </summary>
        public class SortedInfo
        {
            /// <summary>
            /// Each node wraps one block and its children; the root node has no block and no
            /// parent.
            /// </summary>
            private VirtualBlockHelper _helper;
            public readonly BlockNode block;
            public readonly SortedInfo parent;
            /// <summary>
            /// Children keyed by their unique weight in this node; SortedDictionary keeps them in
            /// ascending weight, which the sibling lookups below rely on.
            /// </summary>
            public SortedDictionary<double,SortedInfo> localNodes=new SortedDictionary<double, SortedInfo>() ;
            public string groupName;
            public string inGroupName;
            /// <summary>
            /// The weight actually used as key in the parent, after defaults and collision bumps.
            /// </summary>
            public double localUiWeight;
            public bool isUtil;

            /// <summary>
            /// Root constructor: no block and no parent, so calcGroup is not run and the root
            /// collects the blocks that belong to no group.
            /// </summary>
            public SortedInfo(VirtualBlockHelper helper)
            {
                _helper = helper;
            }
            /// <summary>
            /// Child nodes share the parent's helper and compute their group data right away.
            /// </summary>
            public SortedInfo(SortedInfo parent, BlockNode block)
            {
                this.parent = parent;
                this.block = block;
                this._helper = parent._helper;
                calcGroup();
            }

            public void calcGroup()
            {
                // groupName is what children must name as inGroup to be placed under this node;
                // inGroupName is this block's own stored inGroup.
                groupName = getGroupName(block);
                inGroupName = getInGroup(block, _helper);
                isUtil = UtilBlockHelper.isUtilBlock(block);
            }

            /// <summary>
            /// Pre-order and depth-first: each child is added, then its own subtree, so a group's
            /// members directly follow it. The root itself is not included.
            /// </summary>
            public List<SortedInfo> toList(List<SortedInfo> list=null)
            {
                if (list==null)
                {
                    list = new List<SortedInfo>();
                }
                foreach(var c in localNodes.Values)
                {
                    list.Add(c);
                    c.toList(list);
                }

                return list;
            }

            /// <summary>
            /// Non-util blocks act as groups under their own name; util blocks do so only when
            /// UtilBlockHelper reports them as a group, under their field id. A null block, as for
            /// the root, gives null.
            /// </summary>
            public static string getGroupName(BlockNode bn)
            {
                string groupName = null;
                if (bn != null)
                {
                    if (UtilBlockHelper.isUtilBlock(bn))
                    {
                        if (UtilBlockHelper.isGroup(bn)) {
                            groupName = UtilBlockHelper.getFieldId(bn);
                        }
                    }
                    else
                    {
                        groupName = bn.name();
                    }
                }
                return groupName;
            }

            public SortedInfo find(string name)
            {
                // Depth-first search by block name; the first match in weight order wins, and null
                // comes back when there is none.
                if (block != null && block.name() == name)
                {
                    return this;
                }
                foreach(var childp in localNodes)
                {
                    SortedInfo f = childp.Value.find(name);
                    if (f != null)
                    {
                        return f;
                    }
                }
                return null;

            }

            public static string getInGroup(BlockNode bn, VirtualBlockHelper helper)
            {
                // Reads a block's stored inGroup, null when there is none.
                string group = PHU.asString(helper.getTemplateChangeBlockParam(bn.name(), "inGroup"));
                return group;
            }

            public int getDepth()
            {
                // The root is 0 and top-level blocks are 1; every further nesting adds one.
                if (block == null || parent == null)
                {
                    return 0;
                }
                else
                {
                    return parent.getDepth() + 1;
                }
            }

            public string getBlockExists()
            {
                object value = _helper.getTemplateChangeBlockParam(block.name(), "blockExists");
                return PHU.asString(value);
            }

            public string getBlockOptional()
            {
                object value = _helper.getTemplateChangeBlockParam(block.name(), "optional");
                return PHU.asString(value);
            }

            public double getUiWeight()
            {
                return _helper.getBlocTemplateUiWeight(block);
            }

            /// <summary>
            /// Return name of the block translated
            /// </summary>
            /// <returns>translated name</returns>
            public string getTranslatedName()
            {
                string label;
                // Util blocks use their field translation, falling back to the field id when it is
                // empty; other blocks prefer a label from the template changes over their own
                // translated name.
                if (isUtil)
                {
                    label = UtilBlockHelper.getFieldTranslation(block);
                    if (string.IsNullOrEmpty(label))
                    {
                        label = UtilBlockHelper.getFieldId(block);
                    }
                }
                else
                {
                    label = PHU.asString(_helper.getTemplateChangeBlockParam(block.name(), "label"));
                    if (label == null)
                    {
                        label = block.getTranslatedName();
                    }
                }

                return label;
            }

            public bool isFirstChild()
            {
                // Both checks compare this node with the parent's lowest- or highest-weight child;
                // the root has no parent and is neither.
                return (parent != null) && parent.getFirstChild() == this;

            }
            public bool isLastChild()
            {
                return (parent != null) && parent.getLastChild() == this;
            }

            public SortedInfo getChildBefore()
            {
                // Returns the sibling with the next lower weight, null for the first child or for
                // the root.
                if (parent == null)
                    return null;

                SortedInfo result = null;
                foreach (var c in parent.localNodes.Values)
                {
                    if (c == this)  break;
                    result = c;
                }

                return result;
            }
            public SortedInfo getChildAfter()
            {
                // Returns the sibling with the next higher weight, null for the last child or for
                // the root.
                if (parent == null)
                    return null;
                bool found = false;
                foreach (var c in parent.localNodes.Values)
                {
                    if (found) return c;
                    if (c == this) found = true;
                }

                return null ;
            }


            public SortedInfo getFirstChild()
            {
                // Returns the child with the lowest weight, or null when there are no children.
                foreach (var c in localNodes.Values)
                return c;
                return null;
            }
            public SortedInfo getLastChild()
            {
                SortedInfo result = null;
                foreach (var c in localNodes.Values)
                    result = c;

                return result;
            }

            public int getAdvanced()
            {
                object adv = _helper.getTemplateChangeBlockParam(block.name(), "advanced");
                 
                // PHU.asInt is given 0 as its default.
                return PHU.asInt(adv,0);
            }

            public string getIconPath()
            {
                // The block info icon is preferred over the template image path; an "img:" prefix
                // is stripped, so "img:pump.png" becomes "pump.png".
                string icon = block.getBlockInfo().getParamValueString(FView.icon);
                if (icon == null)
                {
                    icon = block.getTemplate().getImagePath();
                }
                if (icon != null && icon.StartsWith("img:"))
                {
                    icon = icon.Substring(4);
                }
                return icon;

            }

            public void populate()
            {
                // Builds the tree from all of the device's blocks, starting from this node.
                populate(null);      
            }

            public void populate(List<BlockNode> list)
            {
                // Children are the blocks whose inGroup equals this node's group name; for the
                // root that is null, which matches blocks with no inGroup, an empty one or "|".
                string forName = getGroupName(block);


                // The same list is passed down the recursion and each placed block is nulled out,
                // so a block is placed only once and later passes skip it.
                if (list==null)
                    list= new List<BlockNode>(_helper.getBlocks().Values);
                {
                    double defaultWeightNotFound = 1000;

                    {
                        double uiw, cw=defaultWeightNotFound;
                        for (int i=0;i<list.Count;i++)
                        {
                            BlockNode c = list[i];
                            // Skipped are null entries, a block named "|" and blocks whose
                            // template name equals that template's family.
                            if (c != null
                                && c.blockName() != "|"
                                && !(c.getTemplate() != null && c.getTemplate().name() == c.getTemplate().getBlockFamily()))
                            {
                                string cgroup = getInGroup(c,_helper);
                                if (string.IsNullOrEmpty(cgroup) || cgroup=="|") cgroup = null;
                                if (cgroup == forName)
                                {
                                    SortedInfo child = new SortedInfo(this, c);
                                    // Blocks without a weight take cw, which starts at 1000 and
                                    // becomes the last found weight plus 100. Example: A at 200,
                                    // then B and C without weight gives A 200, B 300, and C
                                    // collides at 300 and gets 301.
                                    if (double.IsNaN(uiw = _helper.getBlocTemplateUiWeight(c)))
                                    {
                                        uiw = cw;
                                    }
                                    else
                                    {
                                        cw = uiw + 100;
                                    }
                                    // Equal weights are bumped by 1 until free, because the weight
                                    // is the dictionary key.
                                    while (localNodes.ContainsKey(uiw))
                                    {
                                        uiw++;
                                    }
                                    localNodes[uiw] = child;
                                    list[i] = null;
                                    child.localUiWeight = uiw;
                                    // Recursing right away attaches this block's members before
                                    // later siblings are looked at, and the shared list makes them
                                    // unavailable to other nodes.
                                    child.populate(list);
                                }
                            }
                        }
                    }

                }
            }
        }
    }
}
