using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config {
    /// <summary>
    /// Every instance registers itself in a shared list when it is built. Its sequence number _n
    /// comes from one counter shared by FBase, FView and FViewExt.
    /// </summary>
    public class FBase : IComparable {
        /// <summary>
        /// _num and _list must stay above the static readonly instances below. Static fields are
        /// initialised in text order, and the constructor uses both, so moving them down would
        /// leave _list null when the first instance is built.
        /// </summary>
        private static int _num = 0;
        private static List<FBase> _list = new List<FBase>();
        private int _n;
        private String _name;
        private ConfigType _type;

        /// <summary>
        /// Returns true for boolType, dateType, dateTimeType, floatType, intType, timeType and
        /// listType. Every other type, such as stringType or inheritType, gives false.
        /// </summary>
        public static bool isInDouble(ConfigType type) {
            return  (type == ConfigType.boolType 
                      || type == ConfigType.dateType
                      || type == ConfigType.dateTimeType 
                      || type == ConfigType.floatType 
                      || type == ConfigType.intType 
                      || type == ConfigType.timeType 
                      || type == ConfigType.listType);
        }
        /// <summary>
        /// list() is virtual and runs here, before any derived constructor body. A subclass
        /// instance is therefore added to the subclass's own list, not to the FBase list.
        /// </summary>
        protected FBase(string name, ConfigType type) {
            this._n = _num++;
            this._name = name;
            this._type = type;
            this.list().Add(this);
        }
        protected virtual IList<FBase> list() {
            return _list;
        }
        /// <summary>
        /// The hash is the creation number, so it is unique per instance and stable for the life of
        /// the process.
        /// </summary>
        public override int GetHashCode() {
            return this._n;
        }
        public override string ToString() {
            return this._name;
        }
        /// <summary>
        /// Two instances are equal only when their creation numbers match. A boxed int equal to
        /// that number also counts as equal.
        /// </summary>
        public override bool Equals(Object obj) {
            return (obj is FBase || obj is int) && obj.GetHashCode() == this.GetHashCode();
        }
        /// <summary>
        /// A non-FBase argument, including null, returns 1, so this instance sorts after it.
        /// Instances compare by creation order.
        /// </summary>
        public int CompareTo(Object obj) {
            if (!(obj is FBase)) return 1;
            return this._n.CompareTo(((FBase)obj)._n);
        }
        /// <summary>
        /// This is the global creation number, not the position in list(). The two agree only while
        /// every entry in a subclass list was created in the same order it was added there.
        /// </summary>
        public int index() {
            return this._n;
        }
        public ConfigType baseType() {
            return this._type;
        }
        /// <summary>
        /// Builds a fresh list on each call. Changing the result does not touch the registry.
        /// </summary>
        public List<String> names() {
            var ret = new List<String>();
            for (int i = 0; i < this.list().Count; i++) ret.Add(this.list()[i].ToString());
            return ret;
        }
        /// <summary>
        /// Returns a copy, so callers cannot add to or remove from the registry through it.
        /// </summary>
        public List<FBase> all() {
            return new List<FBase>(this.list());
        }
        /// <summary>
        /// Looks up by position in list(). An out-of-range index gives null rather than throwing.
        /// </summary>
        public FBase byIndex(int index) {
            if (index >= 0 && index < this.list().Count) {
                return this.list()[index];
            }
            return null;
        }
        /// <summary>
        /// A null or empty name gives null. If names repeat, the first match in registration order
        /// wins.
        /// </summary>
        public FBase byName(string name, bool ignoreCase) {
            if (String.IsNullOrEmpty(name)) return null;
            if (!ignoreCase) {
                for (int i = 0; i < this.list().Count; i++)
                    if (this.list()[i].ToString() == name) return this.list()[i];
            } else {
                for (int i = 0; i < this.list().Count; i++)
                    if (this.list()[i].ToString().Equals(name, StringComparison.InvariantCultureIgnoreCase)) return this.list()[i];
            }
            return null;
        }

        //ID files block
        public static readonly FBase file = new FBase("file", ConfigType.stringType);  //path to some file (relative from possible location)

        public static readonly FBase enumeration = new FBase("enumeration", ConfigType.listType); //list of variable's possible values (actual values and labels)
        /// <summary>
        /// Registered with inheritType, so it takes its type from the variable it describes, like
        /// the other inheritType entries.
        /// </summary>
        public static readonly FBase enumNotFound = new FBase("enumNotFound", ConfigType.inheritType);  //nth did match to variable's enum's declared values (entire block above)

        public static readonly FBase unit = new FBase("unit", ConfigType.stringType);  //declares variable's unit of measurement
        public static readonly FBase minimum = new FBase("minimum", ConfigType.floatType);  //declares minimum variable's and associated slider's value
        public static readonly FBase maximum = new FBase("maximum", ConfigType.floatType);  //declares maximum variable's and associated slider's value

        public static readonly FBase interruptHiCmd = new FBase("interruptHiCmd", ConfigType.stringType); //message (command line .. from input) to be sent when parent variable expression is true
        public static readonly FBase interruptLoCmd = new FBase("interruptLoCmd", ConfigType.stringType); //message (command line .. from input) to be sent when parent variable expression is false
        public static readonly FBase interruptIf = new FBase("interruptIf", ConfigType.boolType);
        public static readonly FBase interruptNumber = new FBase("interruptNumber", ConfigType.intType); //what the driver should send to the controller to execute this setting

        public static readonly FBase nullable = new FBase("nullable", ConfigType.boolType);
        public static readonly FBase nullValue = new FBase("nullValue", ConfigType.inheritType); //defines a value, that indicates missing data
        public static readonly FBase exists = new FBase("exists", ConfigType.boolType); //says if there should be an entry about currently described setting
        public static readonly FBase command = new FBase("command", ConfigType.stringType); //message (command line .. from input) to be sent
        public static readonly FBase onchange = new FBase("onchange", ConfigType.listType); //list of commands (messages) to be sent when user changes value
        public static readonly FBase oldCommands = new FBase("oldCommands", ConfigType.listType); //list of commands (old style 'their list)
        public static readonly FBase inValue = new FBase("inValue", ConfigType.inheritType); //base value, set up by user or parsed (and formatted somehow ^_^) from file
        public static readonly FBase calcValue = new FBase("calcValue", ConfigType.inheritType); //value after processing desired filters, operators etc.
        public static readonly FBase outValue = new FBase("outValue", ConfigType.inheritType); //value parsable by the machine (this value goes into file or is being sent to driver)
        public static readonly FBase defaultValue = new FBase("defaultValue", ConfigType.inheritType); //default value to be set up in compiler following missing V/E 
        public static readonly FBase alias = new FBase("alias", ConfigType.listType);

        //other variable's properties (shamefully, odd-ball among all properties to-be)
        public static readonly FBase label = new FBase("label", ConfigType.stringType); //name of the setting (displayed in visual apps)
        public static readonly FBase unique = new FBase("unique", ConfigType.boolType); //if true, the variable's enum will no match duplicate values (default depends on type)
        public static readonly FBase dataId = new FBase("dataId", ConfigType.stringType); ////name of the setting (used to identify the setting in a database)
    }

    /// <summary>
    /// On its first call, this list is seeded with a snapshot of the FBase list, and FView entries
    /// are appended after it. FBase entries created after that first call never appear here.
    /// </summary>
    public class FView : FBase {
        private static List<FBase> _list = new List<FBase>();
        protected FView(String name, ConfigType type)
            : base(name, type) {
        }
        /// <summary>
        /// The seeding runs only while the list is empty, so it happens once, during the first
        /// FView construction.
        /// </summary>
        protected override IList<FBase> list() {
            if (_list.Count == 0) {
                _list.AddRange(base.list());
            }
            return _list;
        }

        //definitions dedicated exclusively for visualization purposes
        public static readonly FBase advanced = new FView("advanced", ConfigType.intType); //webify-like number of tab group
        public static readonly FBase uiWeight = new FView("uiWeight", ConfigType.floatType); //field's weight (dimension)
        public static readonly FBase isGroup = new FView("isGroup", ConfigType.boolType); // this variable is the group's header (or the entire group visual entity)
        public static readonly FBase groupVisible = new FView("groupVisible", ConfigType.boolType); //if group is off, hide header and all of the content (or not)
        public static readonly FBase inGroup = new FView("inGroup", ConfigType.stringType); //parent group
        public static readonly FBase groupContentVisible = new FView("groupContentVisible", ConfigType.boolType); //if group is on, ignore this flag ;)
        public static readonly FBase newLine = new FView("newLine", ConfigType.intType); //0/false=hidden, 1/true=regular, 2=first line, 3=last line
        public static readonly FBase controlType = new FView("controlType", ConfigType.stringType);
        public static readonly FBase visible = new FView("visible", ConfigType.boolType); //visibility flag
        public static readonly FBase enabled = new FView("enabled", ConfigType.boolType); //states whenever the setting should show or not
        public static readonly FBase hasPreText = new FView("hasPreText", ConfigType.boolType); //hides/shows prepostText
        public static readonly FBase hasPostText = new FView("hasPostText", ConfigType.boolType); //hides/shows prepostText
        public static readonly FBase preText = new FView("preText", ConfigType.stringType); //text prepended to input field
        public static readonly FBase postText = new FView("postText", ConfigType.stringType); //same, but postend
        public static readonly FBase extra = new FView("extra", ConfigType.listType); //things like 'IP', or 'bit' ..
        public static readonly FBase uioptions = new FView("uioptions", ConfigType.listType); // custom list of elements with description, which may be edited temporarly by the user(checkbox list UI), 
        public static readonly FBase tooltip = new FView("tooltip", ConfigType.stringType); //message to be displayed
        public static readonly FBase icon = new FView("icon", ConfigType.stringType);
    }

    /// <summary>
    /// Seeds itself from the FView list the same way, so it holds FBase, FView and FViewExt entries
    /// in that order.
    /// </summary>
    public class FViewExt : FView {
        private static List<FBase> _list = new List<FBase>();
        protected FViewExt(String name, ConfigType type)
            : base(name, type) {
        }
        protected override IList<FBase> list() {
            if (_list.Count == 0) {
                _list.AddRange(base.list());
            }
            return _list;
        }

        //extended with Events
        public static readonly FBase type = new FViewExt("type", ConfigType.stringType); //UI script name
        public static readonly FBase action = new FViewExt("action", ConfigType.boolType); //if true, then the event (whatever is the type) is instant (does not waits for the main set submit)
        public static readonly FBase active = new FViewExt("active", ConfigType.boolType); //if true, then the event is or should be enabled (this info can be sent to driver)

    }
}
