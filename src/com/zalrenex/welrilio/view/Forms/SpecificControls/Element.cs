/*
 * Models one node in a tree of saved device data: groups of configurations, filters, retrievals
 * and data types under a device node, with each node wrapping a saved-info object in its tag.
 * Construction copies the parent's sensor and calls updateTag, which reads dates and counts from
 * the tag or, for group nodes, aggregates them from the device's configurations or filters or from
 * children that getChildren builds on demand. Children are cached in _children until refresh
 * clears them. Archive state, newness and data providers are computed recursively over that tree.
 * DoubleClick turns a node into an action: it either opens a configuration or adds the node's
 * providers to a graph window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.wijilib;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// A tree node whose behaviour is chosen by its ElementType rather than by subclassing,
    /// although DeviceElement subclasses it to hold the device itself.
    /// </summary>
    public class Element
    {
        /// <summary>
        /// Parent link used to walk up to the nearest DeviceElement. It is null for root nodes.
        /// </summary>
        protected Element parent = null;
        protected ElementType _type;
        protected String _name;
        /// <summary>
        /// Sensor or device name. Constructors copy it from the parent, so a whole subtree shares
        /// the value set on its root unless setDevice changes it later.
        /// </summary>
        protected String _sensor;
        /// <summary>
        /// Backing object for the node: an ISavedInfos, a List&lt;DataFileInfo&gt; for a retrieval,
        /// or another Element at a root. Most behaviour branches on its runtime type.
        /// </summary>
        protected Object _tag;
        /// <summary>
        /// Each date stays null when it is unknown or when getDateOrNull rejects it as a year
        /// before 1970.
        /// </summary>
        protected DateTime? _retrievalDate = null;
        protected DateTime? _fileCreatedDate = null;
        protected DateTime? _firstDataDate = null;
        protected DateTime? _lastDataDate = null;
        protected String _dataTypesProbes;
        /// <summary>
        /// Null when the saved info reports zero or fewer records, so that a zero count is not
        /// shown.
        /// </summary>
        protected int? _recordsCount = null;

        /// <summary>
        /// Lazy cache filled by getChildren. A null value means the children have not been built
        /// yet, while an empty list means they were built and none were found.
        /// </summary>
        protected ArrayList _children = null;

        public virtual void refresh()
        {
            // Clearing the cache is required: getChildren rebuilds only when _children is null.
            _children = null;
            getChildren(); // recompute children
        }

        /// <summary>
        /// Group nodes for configurations, files and filters can be archived only when getChildren
        /// finds at least one child. Sensor groups, data groups and single data types are never
        /// archivable. Every other type is archivable.
        /// </summary>
        public bool canBeArchived()
        {
            if (_type == ElementType.GroupConfigurations || _type == ElementType.GroupFiles || _type == ElementType.GroupFilters)
            {
                return getChildren() != null;
            }
            if (_type == ElementType.GroupSensors || _type == ElementType.GroupData)
            {
                return false;
            }
            return _type != ElementType.OneData;
        }

        /// <summary>
        /// A node is new when its own file was written less than 5 minutes ago, or, for the listed
        /// container types, when any child is new. The check recurses down the tree and stops at
        /// the first new descendant.
        /// </summary>
        public bool isNew()
        {
            if (_tag is IDeviceFileInfo && ((DateTime.Now - ((IDeviceFileInfo)_tag).getFileLastWrite()).TotalMinutes < 5))
            {
                return true;
            }
            if (_type == ElementType.OneSensor || _type == ElementType.GroupFiles || _type == ElementType.GroupConfigurations || _type == ElementType.GroupFilters || _type == ElementType.OneRetrieval || _type == ElementType.GroupData)
            {

                // getChildren may build the children here if they were not built before.
                ArrayList children = getChildren();
                if (children != null && children.Count > 0)
                {
                    foreach (Element el in children)
                    {
                        if (el.isNew())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The tag's own archive flag wins. Containers are archived only when they have children
        /// and every child is archived, so an empty group reports false. A sensor node defers to
        /// its inner device.
        /// </summary>
        public bool isArchived()
        {
            if (_tag is ISavedInfos)
            {
                return ((ISavedInfos)_tag).isArchived();
            }
            if (_type == ElementType.GroupConfigurations || _type == ElementType.GroupFiles || _type == ElementType.GroupFilters || _type == ElementType.OneRetrieval || _type == ElementType.GroupData)
            {
                // retrievals are archived if all files are
                ArrayList children = getChildren();
                if (children != null && children.Count > 0)
                {
                    foreach (Element el in children)
                    {
                        if (!el.isArchived())
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            // The inner device is fetched again after the null check, so getInnerDevice is
            // expected to return the same object on both calls.
            if (_type == ElementType.OneSensor && this is DeviceElement && ((DeviceElement)this).getInnerDevice() != null)
            {
                return ((DeviceElement)this).getInnerDevice().isArchived();
            }
            return false;
        }

        /// <summary>
        /// Mirrors isArchived. The flag is written to the tag, pushed down to every child of a
        /// container, or set on a sensor's inner device. Other nodes are left unchanged.
        /// </summary>
        public void setArchived(bool value)
        {
            if (_tag is ISavedInfos)
            {
                ((ISavedInfos)_tag).setArchived(value);
            }
            else if (_type == ElementType.GroupConfigurations || _type == ElementType.GroupFiles || _type == ElementType.GroupFilters || _type == ElementType.OneRetrieval || _type == ElementType.GroupData)
            {
                ArrayList children = getChildren();
                if (children != null && children.Count > 0)
                {
                    foreach (Element el in children)
                    {
                        el.setArchived(value);
                    }
                }

            }
            else if (_type == ElementType.OneSensor && this is DeviceElement && ((DeviceElement)this).getInnerDevice() != null)
            {
                ((DeviceElement)this).getInnerDevice().setArchived(value);
            }
        }

        /// <summary>
        /// Builds a path key by joining ancestor names with a NUL character. For example, a child
        /// "B" under root "A" yields "A\0B". Because NUL rarely appears in names, the key stays
        /// unambiguous.
        /// </summary>
        public String getFullName()
        {
            if (parent != null)
            {
                return parent.getFullName() + "\0" + _name;
            }
            else
            {
                return _name;
            }
        }

        /// <summary>
        /// Sets parent and type before updateTag, because updateTag reads _type and parent and may
        /// build children that need this node as their parent.
        /// </summary>
        public Element(ElementType type, Element parent, String name)
        {
            this.parent = parent;
            this._type = type;
            this._name = name;
            if (this.parent != null)
            {
                // Inherits the sensor so descendants can pass it to the graph view and to getInfos
                // without walking up the tree.
                this._sensor = parent._sensor;
            }

            // Even without a tag, updateTag still aggregates dates for group types.
            updateTag(null);
        }

        /// <summary>
        /// Same as the other constructor, except that the tag supplies the saved info from which
        /// dates and counts are read.
        /// </summary>
        public Element(ElementType type, Element parent, String name, Object tag)
        {
            this.parent = parent;
            this._type = type;
            this._name = name;
            if (this.parent != null)
            {
                this._sensor = parent._sensor;
            }
            updateTag(tag);
        }

        /// <summary>
        /// Fills the display fields in two stages. The first copies values from an ISavedInfos tag,
        /// and the second overrides the dates for group types with the minimum and maximum over
        /// their members. For group nodes, the retrieval date becomes the latest member date.
        /// </summary>
        protected void updateTag(Object tag)
        {
            this._tag = tag; // must be set first, getChildren uses it

            if (tag is ISavedInfos)
            {
                ISavedInfos inf = (ISavedInfos)tag;

                long nb = inf.getDataCount();
                // For example, nb = 0 gives null and nb = 42 gives 42. The cast to int is applied
                // only when nb is positive.
                this._recordsCount = (nb > 0 ? (int)nb : (int?)null);
                this._retrievalDate = getDateOrNull(inf.getRetrievalDate());
                this._lastDataDate = getDateOrNull(inf.getLastDataDate());
                this._firstDataDate = getDateOrNull(inf.getFirstDataDate());
                this._dataTypesProbes = inf.getDatatypesAsString();

                // Configuration files show their retrieval date as their first data date.
                if (tag is ConfigFileInfo)
                {
                    this._firstDataDate = getDateOrNull(inf.getRetrievalDate());
                }
                if (inf is IDeviceFileInfo)
                {
                    this._fileCreatedDate = getDateOrNull(((IDeviceFileInfo)inf).getCreationDate());
                }
            }


            // Searches upward from the parent for the owning DeviceElement. A nested "older" group
            // has a configuration group as its parent, so the search must skip that level.
            if (_type == ElementType.GroupConfigurations)
            {
                Element el;
                for (el = parent; el != null && !(el is DeviceElement); el = el.parent) ;
                if (el is DeviceElement)
                {
                    ISavedInfos inner = ((DeviceElement)el).getInnerDevice();
                    if (inner != null)
                    {
                        DateTime minDate = DateTime.MaxValue;
                        DateTime maxDate = DateTime.MinValue;
                        int startIndex = inner.getConfigurations().Count - 1;
                        // The top group aggregates over every configuration. A nested older group
                        // starts 8 below the last index, matching the entries getChildren puts in
                        // it. With 12 configurations, the top group spans indexes 11 to 0 and the
                        // nested group spans 3 to 0.
                        if (parent != null && parent._type == ElementType.GroupConfigurations)
                        {
                            startIndex = inner.getConfigurations().Count - 1 - 8;
                        }
                        for (int i = startIndex; i >= 0; --i)
                        {
                            ConfigFileInfo config = inner.getConfigurations()[i];
                            if (config.getRetrievalDate() < minDate)
                                minDate = config.getRetrievalDate();
                            if (config.getRetrievalDate() > maxDate)
                                maxDate = config.getRetrievalDate();
                        }
                        // The sentinels remain unchanged only when there were no configurations,
                        // and in that case the tag-derived dates are kept.
                        if (minDate != DateTime.MaxValue)
                        {
                            this._firstDataDate = minDate;
                        }
                        if (maxDate != DateTime.MinValue)
                        {
                            this._lastDataDate = maxDate;
                            this._retrievalDate = maxDate;
                        }
                    }
                }

            }
            else if (_type == ElementType.GroupFilters)
            {
                // Unlike the configuration group, this branch treats the parent itself as the
                // device node.
                if (parent != null)
                {
                    ISavedInfos inner = ((DeviceElement)parent).getInnerDevice();
                    if (inner != null)
                    {
                        DateTime minDate = DateTime.MaxValue;
                        DateTime maxDate = DateTime.MinValue;
                        foreach (UserFilterFileInfo config in inner.getFilters())
                        {
                            if (config.getRetrievalDate() < minDate)
                            {
                                minDate = config.getRetrievalDate();
                            }
                            if (config.getRetrievalDate() > maxDate)
                            {
                                maxDate = config.getRetrievalDate();
                            }
                        }
                        if (minDate != DateTime.MaxValue)
                        {
                            this._firstDataDate = minDate;
                        }
                        if (maxDate != DateTime.MinValue)
                        {
                            this._lastDataDate = maxDate;
                            this._retrievalDate = maxDate;
                        }
                    }
                }
            }
            else if (_type == ElementType.GroupFiles || _type == ElementType.OneRetrieval || _type == ElementType.GroupData)
            {
                // Builds the children here, so their own updateTag calls run first and each
                // child's dates are ready to be combined. Children with no first or last date are
                // skipped.
                DateTime minDate = DateTime.MaxValue;
                DateTime maxDate = DateTime.MinValue;
                ArrayList children = getChildren();
                if (children != null)
                {
                    foreach (Element el in children)
                    {
                        if (el.getFirstDataDate().HasValue && el.getFirstDataDate() < minDate)
                        {
                            minDate = el.getFirstDataDate().Value;
                        }
                        if (el.getLastDataDate().HasValue && el.getLastDataDate() > maxDate)
                        {
                            maxDate = el.getLastDataDate().Value;
                        }
                    }
                }

                if (minDate != DateTime.MaxValue)
                {
                    this._firstDataDate = minDate;
                }
                if (maxDate != DateTime.MinValue)
                {
                    this._lastDataDate = maxDate;
                    this._retrievalDate = maxDate;
                }

            }
        }

        /// <summary>
        /// Treats any date before 1970 as missing. DateTime.MinValue, for example, becomes null.
        /// </summary>
        protected DateTime? getDateOrNull(DateTime dt)
        {
            if (dt.Year < 1970)
            {
                return null;
            }
            return dt;
        }

        public Element getParent()
        {
            return parent;
        }

        public ElementType getType()
        {
            return _type;
        }

        public String getName()
        {
            return _name;
        }

        public Object getTag()
        {
            return _tag;
        }

        public void setName(String value)
        {
            _name = value;
        }

        public String getDevice()
        {
            return _sensor;
        }

        /// <summary>
        /// Returns this node's sensor if set, otherwise the first non-null sensor among its
        /// ancestors, or an empty string when none exists.
        /// </summary>
        public String getElementDevice()
        {
            if (_sensor != null)
            {
                return _sensor;
            }
            else if (parent != null)
            {
                return findParentDevice(parent);
            }
            return String.Empty;

        }

        /// <summary>
        /// Walks up the parent chain. At a root whose tag is itself an Element, it continues
        /// through that element's chain. The result is an empty string when no sensor is found.
        /// </summary>
        public String findParentDevice(Element el)
        {
            if (el._sensor != null)
            {
                return el._sensor;
            }
            else
            {
                if (el.parent != null)
                {
                    return findParentDevice(el.parent);
                }
                else
                {
                    if (el.getTag() != null)
                    {
                        if (el.getTag() is Element)
                        {
                            return findParentDevice((Element)el.getTag());
                        }
                    }
                }
            }
            return String.Empty;
        }
            
        /// <summary>
        /// Depth-first search for a node matching partialElement by type, name and dates. It walks
        /// only the already-built _children, so subtrees whose children were never built are not
        /// searched. The first match found is returned, and null means no match.
        /// </summary>
        public Element FindInnerElementByPartialElement (Element partialElement)
        {
            Element neededElement = null;
            // For data-type nodes, the search descends only into the group that can contain the
            // wanted type. For example, a GroupFiles node is entered only when looking for a
            // retrieval or a file.
            bool isDataType = DragSource.isDataTypes.Contains(this._type);
            if (EqualsToPartialElement(partialElement))
            {
                neededElement = this;
            }
            // if elements are equals no need to search into
            if (!partialElement.getType().Equals(this._type))
            {
                if (!(this._children == null))
                {
                    if (this._children.Count > 0)
                    {
                        // data types only go down into the matching groups
                        if (!isDataType
                            || (this._type.Equals(ElementType.GroupData) && partialElement.getType().Equals(ElementType.OneData))
                            || (this._type.Equals(ElementType.GroupFilters) && partialElement.getType().Equals(ElementType.Filter))
                            || (this._type.Equals(ElementType.GroupFiles) && (partialElement.getType().Equals(ElementType.OneRetrieval) || partialElement.getType().Equals(ElementType.OneFile)))
                            || (this._type.Equals(ElementType.OneRetrieval) && partialElement.getType().Equals(ElementType.OneFile)))
                        {
                            foreach (Element child in this._children)
                            {
                                // The result is overwritten for each child, and the loop stops as
                                // soon as one subtree returns a match.
                                neededElement = child.FindInnerElementByPartialElement(partialElement);
                                if (neededElement != null) break;
                            }
                        }
                    }
                }
            }
            return neededElement;
        }

        /// <summary>
        /// Two nodes are equal when they share type, name and the retrieval, first and last data
        /// dates. Nullable Equals treats two nulls as equal. Files and data types must also agree
        /// on probes text, record count and file creation date.
        /// </summary>
        protected bool EqualsToPartialElement(Element partialElement)
        {
            bool ok = partialElement.getType().Equals(this._type);
            bool sameTypeAndName;
            if (ok)
            {
                sameTypeAndName = partialElement.getName().Equals(this._name);
            }
            else
            {
                sameTypeAndName = false;
            }

            if (sameTypeAndName)
            {
                if (partialElement.getRetrievalDate().Equals(this._retrievalDate) &&
                        partialElement.getFirstDataDate().Equals(this._firstDataDate) &&
                        partialElement.getLastDataDate().Equals(this._lastDataDate))
                {
                    ok =  true;
                }
                else
                {
                    ok = false;
                }
            }
            else{
                ok = false;
            }

            if (ok)
            {
                if (partialElement.getType().Equals(ElementType.OneFile) || partialElement.getType().Equals(ElementType.OneData))
                {
                    ok = ok && partialElement.getDataTypesProbes().Equals(this._dataTypesProbes) &&
                                partialElement.getRecordsCount().Equals(this._recordsCount) &&
                                partialElement.getFileCreatedDate().Equals(this._fileCreatedDate);
                    
                }
            }

            return ok;
        }

        /// <summary>
        /// Splits the sensor string on '/' and drops empty parts. For example, "A//B" gives ["A",
        /// "B"], and a null sensor gives an empty array.
        /// </summary>
        public String[] getDeviceList()
        {
            if (_sensor != null)
            {
                return _sensor.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
            }
            return new String[0];
        }

        public Element setDevice(string value)
        {
            _sensor = value;
            return this;
        }

        public DateTime? getRetrievalDate()
        {
            return _retrievalDate;
        }

        /// <summary>
        /// A null date gives DateTime.MinValue, which has 0 ticks. The other tick getters follow
        /// the same rule.
        /// </summary>
        public long getRetrievalDateTicks()
        {
            return _retrievalDate.GetValueOrDefault().Ticks;
        }

        /// <summary>
        /// Setters return this so that calls can be chained.
        /// </summary>
        public Element setRetrievalDate(DateTime? date)
        {
            _retrievalDate = date;
            return this;
        }

        public DateTime? getFileCreatedDate()
        {
            return _fileCreatedDate;
        }

        public long getFileCreatedDateTicks()
        {
            return _fileCreatedDate.GetValueOrDefault().Ticks;
        }

        public Element setFileCreatedDate(DateTime? date)
        {
            _fileCreatedDate = date;
            return this;
        }


        public DateTime? getFirstDataDate()
        {
            return _firstDataDate;
        }
        public long getFirstDataDateTicks()
        {
            return _firstDataDate.GetValueOrDefault().Ticks;
        }

        public Element setFirstDataDate(DateTime? date)
        {
            _firstDataDate = date;
            return this;
        }

        public DateTime? getLastDataDate()
        {
            return _lastDataDate;
        }

        public long getLastDataDateTicks()
        {
            return _lastDataDate.GetValueOrDefault().Ticks;
        }

        public Element setLastDataDate(DateTime? date)
        {
            _lastDataDate = date;
            return this;
        }

        public String getDataTypesProbes()
        {
            return _dataTypesProbes;
        }

        public Element setDataTypesProbes(String dataTypesProbes)
        {
            _dataTypesProbes = dataTypesProbes;
            return this;
        }
        
        public int?  getRecordsCount()
        {
            return _recordsCount;
        }

        public Element setRecordsCount(int? recordsCount)
        {
            _recordsCount = recordsCount;
            return this;
        }

        /// <summary>
        /// Builds children according to type and caches them. An empty list is returned as null, so
        /// callers test only for null.
        /// </summary>
        public virtual ArrayList getChildren()
        {
            if (_children == null)
            { // only once
                if (_type == ElementType.GroupConfigurations)
                {
                    // The list is created before the device check, so a missing device leaves an
                    // empty cache. Later calls then return null without retrying until refresh.
                    _children = new ArrayList();
                    if (parent is DeviceElement)
                    {
                        ISavedInfos device = ((DeviceElement)parent).getInnerDevice();
                        if (device == null)
                        {
                            return null;
                        }

                        List<ConfigFileInfo> configs = device.getConfigurations();
                        // Shows at most the 8 newest configurations, newest first. For example, 12
                        // configurations give indexes 11 to 4 plus an "older" subgroup. With 5
                        // configurations, firstRecord is 0, all five are shown and no subgroup is
                        // added.
                        int firstRecord = configs.Count - 8 > 0 ? configs.Count - 8 : 0;
                        // add last config and older configs
                        for (int i = configs.Count - 1; i >= firstRecord; --i)
                        {
                            ConfigFileInfo config = configs[i];
                            String name = config.getConfigName() ?? String.Format(TranslationManager.Default.t("SavedList_Element_OneConfiguration"), config.getRetrievalDate());
                            _children.Add(new Element(ElementType.Config, this, name, config));
                        }
                        if (firstRecord != 0)
                        {
                            // The subgroup has this node as its parent, and that is how the nested
                            // branch below recognises it.
                            this._children.Add(new Element(ElementType.GroupConfigurations, this, TranslationManager.Default.t("SavedList_Element_OlderConfigGroup")));
                        }
                    }
                    else if (parent != null && parent._type == ElementType.GroupConfigurations && (parent.parent is DeviceElement))
                    {
                        ISavedInfos device = ((DeviceElement)parent.parent).getInnerDevice();
                        if (device == null)
                        {
                            return null;
                        }

                        List<ConfigFileInfo> configs = device.getConfigurations();
                        // add the older configs
                        for (int i = configs.Count - 1 - 8; i >= 0; --i)
                        {
                            ConfigFileInfo config = configs[i];
                            String name = config.getConfigName() ?? String.Format(TranslationManager.Default.t("SavedList_Element_OneConfiguration"), config.getRetrievalDate()); ;
                            _children.Add(new Element(ElementType.Config, this, name, config));
                        }
                    }

                }
                else if (_type == ElementType.GroupData)
                {
                    // Here the cache is created only when the parent is a device, so for other
                    // parents it stays null and the check repeats on each call.
                    if (parent is DeviceElement)
                    {
                        _children = new ArrayList();
                        ISavedInfos device = ((DeviceElement)parent).getInnerDevice();
                        if (device == null)
                        {
                            return null;
                        }

                        int expertMode = ControllerServices.getInstance().getApplication().getExpertMode();

                        List<DataFileDataTypeInfo> dataTypes = device.getDataTypes(true);

                        foreach (DataFileDataTypeInfo config in dataTypes)
                        {
                            // Raw probes are hidden unless expert mode is above zero.
                            if (config.getDataTypeProbe().isRaw() == false || expertMode > 0)
                            {
                                _children.Add(new Element(ElementType.OneData, this, config.getDataTypeProbe().toUserString(), config));
                            }
                        }
                    }
                }
                else if (_type == ElementType.GroupFilters)
                {
                    if (parent is DeviceElement)
                    {
                        _children = new ArrayList();
                        ISavedInfos device = ((DeviceElement)parent).getInnerDevice();
                        if (device == null)
                        {
                            return null;
                        }

                        List<UserFilterFileInfo> filters = device.getFilters();

                        foreach (UserFilterFileInfo filter in filters)
                        {
                            // Filter entries without a filter object are skipped, because the name
                            // comes from that object.
                            if (filter.getFilter() != null)
                            {
                                _children.Add(new Element(ElementType.Filter, this, filter.getFilter().Name, filter));
                            }
                        }
                    }
                }
                else if (_type == ElementType.GroupFiles)
                {
                    _children = new ArrayList();
                    if (parent is DeviceElement)
                    {
                        ISavedInfos device = ((DeviceElement)parent).getInnerDevice();
                        if (device == null)
                        {
                            return null;
                        }

                        // Groups the data files by retrieval date and orders the groups with
                        // DescComparer. Each group becomes one retrieval node tagged with its file
                        // list.
                        SortedList<DateTime, List<DataFileInfo>> files = new SortedList<DateTime, List<DataFileInfo>>(BaseDataFileInfo.findDataProvidersRetrievals(device.getDataFiles()), new DescComparer<DateTime>());

                        foreach (KeyValuePair<DateTime, List<DataFileInfo>> file in files)
                        {
                            _children.Add(new Element(ElementType.OneRetrieval, this, String.Format(TranslationManager.Default.t("SavedList_Element_OneRetrieval"), file.Key), file.Value));
                        }

                    }
                }
                else if (_type == ElementType.OneRetrieval)
                {
                    _children = new ArrayList();
                    // The tag is the file list attached by the GroupFiles branch.
                    if (parent != null && _tag is List<DataFileInfo>)
                    {
                        List<DataFileInfo> files = (List<DataFileInfo>)_tag;

                        foreach (DataFileInfo file in files)
                        {
                            _children.Add(new Element(ElementType.OneFile, this, String.Format(TranslationManager.Default.t("SavedList_Element_OneFile"), file.getFileName()), file));
                        }
                    }
                }
                else if (_type == ElementType.OneFile)
                {
                    _children = new ArrayList();
                    if (parent != null && _tag is DataFileInfo)
                    {
                        // Each data type inside the file becomes a leaf node tagged with its
                        // DataFileDataTypeInfo.
                        foreach (DataFileDataTypeInfo file in ((DataFileInfo)_tag).getDataTypes(true))
                        {
                            _children.Add(new Element(ElementType.OneData, this, file.getDataTypeProbe().toUserString(), file));
                        }
                    }
                }
            }

            // Converts an empty cache to null without clearing it, so the work is not repeated.
            if (_children != null && _children.Count == 0)
            {
                return null;
            }
            return _children;
        }

        /// <summary>
        /// Returns the provider unchanged when either argument is null or the device name already
        /// matches. Otherwise it wraps the provider in a proxy that reports the device element's
        /// name, keeping the one-data interface when the provider has it.
        /// </summary>
        public IDataProvider updateDeviceName(IDataProvider dp, DeviceElement device) {
            if (dp == null || device == null) {
                return dp;
            }
            if (dp.getDevice() == device._name) {
                return dp;
            }
            if (dp is IOneDataProvider) {
                return new OneDataProviderProxy((IOneDataProvider)dp, null, device._name, null, null);
            }
            return new DataProviderProxy(dp, null, device._name, null, null);
        }

        /// <summary>
        /// Finds the nearest DeviceElement ancestor, then returns providers by type. Single data
        /// types, filters and files give a one-entry array, which may hold null. Data groups and
        /// retrievals collect their children's providers. Any other type returns null.
        /// </summary>
        public IDataProvider[] getDataProviders() {
            Element el = this.parent;
            while (el != null && !(el is DeviceElement)) {
                el = el.parent;
            }
            if (_type == ElementType.OneData && _tag is DataFileDataTypeInfo) {
                DeviceElement parentAsDeviceElement = el as DeviceElement;

                IDataProvider provider = ((DataFileDataTypeInfo)_tag).getDataProvider(true);
                if (provider != null && parentAsDeviceElement != null) {
                    // can be null for database archived
                    provider.setName(((DataFileDataTypeInfo)_tag).getDataTypeProbe().toUserString());
                    provider = updateDeviceName(provider, parentAsDeviceElement);
                }

                return new IDataProvider[] { provider };
            } else {
                if (_type == ElementType.Filter && _tag is UserFilterFileInfo) {
                    if(el is DeviceElement){
                        // The filter builds its provider against the owning device's saved info.
                        IDataProvider provider = ((UserFilterFileInfo)_tag).getFilter().getProvider(((DeviceElement)el).getInnerDevice());
                        if (provider != null && el != null) {
                            // can be null for database archived
                            provider.setName(((UserFilterFileInfo)_tag).getFilter().Name);
                        }
                        provider = updateDeviceName(provider, ((DeviceElement)el));

                    return new IDataProvider[] { provider };

                    }
                    return null;


                } else {
                    // Recurses through the children, so a retrieval gathers a provider per file
                    // and a data group gathers one per data type.
                    if (_type == ElementType.GroupData || _type == ElementType.OneRetrieval) {
                        List<IDataProvider> allProviders = new List<IDataProvider>();
                        ArrayList children = this.getChildren();
                        if (children != null)
                        {
                            foreach (Element child in children)
                            {
                                IDataProvider[] providers = child.getDataProviders();
                                if (providers != null)
                                {
                                    allProviders.AddRange(providers);
                                }
                            }
                        }



                        return allProviders.ToArray();
                    } else {
                        if (_type == ElementType.OneFile && _tag is DataFileInfo) {
                            IDataProvider provider = ((DataFileInfo)_tag).getDataProvider(true);
                            if (provider != null) {
                                // could be null when provider are in database
                                if (el != null) {
                                    // The file's provider is named after the owning device
                                    // element.
                                    provider.setName(el.getName());
                                }
                            }
                            provider = updateDeviceName(provider, ((DeviceElement)el));

                            return new IDataProvider[] { provider };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when the click was handled. A configuration group opens its first cached
        /// child, which is the newest configuration. A configuration opens only if Unlock succeeds.
        /// Data and file nodes add providers to the graph. Other types return false.
        /// </summary>
        public virtual bool DoubleClick()
        {
            if (_type == ElementType.GroupConfigurations)
            {
                if (_children != null)
                {
                    int len = _children.Count;
                    // open the first child
                    if (len > 0)
                    {
                        return ((Element)_children[0]).DoubleClick();
                    }
                }
            }
            else
            {
                if (_type == ElementType.Config)
                {
                    ConfigFileInfo config = _tag as ConfigFileInfo;
                    if (config != null)
                    {
                        if (!config.Unlock())
                        {
                            return false;
                        }
                        SavedList.showSavedConfig(config, false, false);
                        return true;
                    }
                }
                else if (_type == ElementType.GroupData)
                {
                    // Passing false to getGraphView requests an existing graph window rather than
                    // a new one.
                    VGraphWindow graph = getGraphView(false);
                    if (graph != null)
                    {
                        List<IDataProvider> toAdd = new List<IDataProvider>();
                        IDataProvider[] allDataProviders = this.getDataProviders();
                        foreach (IDataProvider provider in allDataProviders)
                        {
                            if (provider == null)
                            {
                                continue;
                            }
                            // A provider is added only when at least one non-null probe is not
                            // raw. For example, a provider with probes [raw, null] stays all-raw
                            // and is skipped.
                            bool allRaw = true;
                            foreach (IDataTypeProbe probe in provider.getDataTypesProbes())
                            {
                                if (probe != null)
                                {
                                    if (!probe.isRaw())
                                    {
                                        allRaw = false;
                                        break;
                                    }
                                }
                            }
                            if (!allRaw)
                            {
                                toAdd.Add(provider);
                            }
                        }
                        if (toAdd.Count > 0)
                        {
                            System.Console.WriteLine("AddP3");
                            graph.getController().AddProviders(toAdd.ToArray());
                        }
                    }
                    // Reports the click as handled even when there is no graph window.
                    return true;
                }
                else if (_type == ElementType.OneData || _type == ElementType.OneRetrieval || _type == ElementType.OneFile || _type == ElementType.Filter)
                {
                    VGraphWindow graph = getGraphView(false);
                    if (graph != null)
                    {
                        System.Console.WriteLine("AddP4");
                        graph.getController().AddProviders(getDataProviders());
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The graph is chosen by this node's sensor.
        /// </summary>
        public VGraphWindow getGraphView(bool newView)
        {
            return ViewServices.getInstance().GetGraph(newView, this._sensor);
        }

        /// <summary>
        /// Returns template text only for configuration nodes, choosing a template variant by
        /// whether the sensor is a V4 device. All other cases return null.
        /// </summary>
        public String getInfos()
        {
            if (_type == ElementType.Config)
            {
                TemplatedParamsInfos infos = ((ConfigFileInfo) _tag).getInfos();
                if (infos != null) {
                    infos._prefferedVariant = DeviceInformations.isV4(this._sensor) ? "oldv4" : "old";
                    return infos.getTemplatesString();
                }
            }
            return null;
        }

        /// <summary>
        /// Node kinds. Group types contain other nodes, while Config, OneData, OneFile and Filter
        /// are leaves built from saved info.
        /// </summary>
        public enum ElementType { GroupSensors, OneSensor, GroupConfigurations, GroupData, GroupFiles, Config, OneData, OneRetrieval, OneFile, GroupFilters, Filter};
        
        /// <summary>
        /// Orders elements by name. Null or non-Element values sort before elements, and two such
        /// values compare as equal.
        /// </summary>
        public class NameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                Element a = x as Element;
                Element b = y as Element;

                if (a == null && b == null) return 0;
                if (a != null && b == null) return 1;
                if (a == null && b != null) return -1;

                return String.Compare(a.getName(), b.getName());
            }
        }
    }


}
