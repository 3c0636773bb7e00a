/*
 * Groups saved configuration, data and filter files by device. DeviceSavedInfos holds every file
 * for one serial, keeping each list sorted as files are added. getNamedDevices cuts its
 * configurations into NamedDeviceInfos, one per device name over a retrieval period, and combine
 * merges unnamed, neighbouring or repeated names. Each NamedDeviceInfos takes from its
 * DeviceSavedInfos the data files whose creation date falls in its period or periods.
 * NameOnlyDevice joins NamedDeviceInfos of different serials that share a name. All three inherit
 * refresh and archive operations that work over whatever getConfigurations and getDataFiles
 * return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.welrilio.model.savedfiles {
        // when dealing with infos from safe/<SN> directory, some files can have a name
        // and some others can not. Separat infos 
        public abstract class BaseSavedDevice : BaseSavedInfos, IDeviceInfos {

                /// <summary>
                /// Collects the distinct directories that hold this device's configuration and data
                /// files, then asks each directory once to refresh its list. When a file has no
                /// parent, the directory is looked up by the file's folder path.
                /// </summary>
                public virtual void forceUpdate() {
                        List<ConfigFileInfo> configs=getConfigurations();
                        List<DataFileInfo> datas=getDataFiles();
                        List<SavedFilesDirectory> directories=new List<SavedFilesDirectory>();
                        foreach(ConfigFileInfo config in configs) {
                                ISavedInfos directory=config.getParent();
                                if(directory==null) {
                                        directory=SavedFilesManager.DEFAULT.findByPath(Path.GetDirectoryName(config.getFilePath())) as SavedFilesDirectory;
                                }
                                // Parents that are not a SavedFilesDirectory, and failed lookups,
                                // are skipped; the Contains check means each directory is
                                // refreshed only once.
                                if(directory is SavedFilesDirectory&&!directories.Contains((SavedFilesDirectory)directory)) {
                                        directories.Add((SavedFilesDirectory)directory);
                                }
                        }
                        foreach(DataFileInfo data in datas) {
                                ISavedInfos directory=data.getParent();
                                if(directory==null) {
                                        directory=SavedFilesManager.DEFAULT.findByPath(Path.GetDirectoryName(data.getFilePath())) as SavedFilesDirectory;
                                }
                                if(directory is SavedFilesDirectory&&!directories.Contains((SavedFilesDirectory)directory)) {
                                        directories.Add((SavedFilesDirectory)directory);
                                }
                        }
                        foreach(SavedFilesDirectory directory in directories) {
                                directory.updateList(false, true, false);
                        }
                }

                /// <summary>
                /// A device counts as archived only when every one of its configuration and data
                /// files is archived; with no files at all it returns true.
                /// </summary>
                public override bool isArchived() {
                        foreach(ConfigFileInfo config in getConfigurations()) {
                                if(!config.isArchived()) return false;
                        }
                        foreach(DataFileInfo data in getDataFiles()) {
                                if(!data.isArchived()) return false;
                        }
                        return true;
                }

                /// <summary>
                /// The flag is applied to each file rather than stored on the device, so isArchived
                /// reflects it afterwards.
                /// </summary>
                public override ISavedInfos setArchived(bool isArchived) {
                        foreach(ConfigFileInfo config in getConfigurations()) {
                                config.setArchived(isArchived);
                        }
                        foreach(DataFileInfo data in getDataFiles()) {
                                data.setArchived(isArchived);
                        }
                        return this;
                }
        }

        /// <summary>
        /// Starts with one named device. getInnerDevices returns the list itself, so devices added
        /// through it are seen by every aggregate below.
        /// </summary>
        public class NameOnlyDevice : BaseSavedDevice {
                protected string _name;
                protected List<UserFilterFileInfo> _filters;
                // Liste d'objets partageant le même nom mais différents SNs
                protected List<NamedDeviceInfos> _innerDevices=new List<NamedDeviceInfos>();

                public NameOnlyDevice(string name, NamedDeviceInfos baseDevice)
                        : base() {
                        _name=name;
                        _innerDevices.Add(baseDevice);
                }

                // ISavedInfos
                public override string getDeviceName() {
                        return _name;
                }

                public override string findFirstDeviceSn() {
                        // The serial comes from the first inner device; _deviceSn is only a
                        // fallback.
                        if(_innerDevices.Count>0&&_innerDevices[0]!=null) {
                                return _innerDevices[0].findFirstDeviceSn();
                        }
                        return _deviceSn; // should not happen
                }

                public override List<ConfigFileInfo> getConfigurations() {
                        // Rebuilt on each call by concatenating the inner devices' lists in order,
                        // so later changes to the inner devices show up.
                        List<ConfigFileInfo> res=new List<ConfigFileInfo>();
                        foreach(NamedDeviceInfos innerDevice in _innerDevices) {
                                if(innerDevice!=null) {
                                        res.AddRange(innerDevice.getConfigurations());
                                }
                        }
                        return res;
                }

                public override List<DataFileInfo> getDataFiles() {
                        List<DataFileInfo> res=new List<DataFileInfo>();
                        foreach(NamedDeviceInfos innerDevice in _innerDevices) {
                                if(innerDevice!=null) {
                                        res.AddRange(innerDevice.getDataFiles());
                                }
                        }
                        return res;
                }

                // Liste d'objets partageant le même nom mais différents SNs
                public override List<UserFilterFileInfo> getFilters() {
                        // Unlike configurations, filters are gathered once and cached, so the
                        // result reflects the inner devices present at the first call.
                        if(_filters==null) {
                                _filters=new List<UserFilterFileInfo>();
                                foreach(NamedDeviceInfos innerDevice in _innerDevices) {
                                        if(innerDevice!=null) {
                                                _filters.AddRange(innerDevice.getBaseDevice().getFilters(_name, null));
                                        }
                                }
                        }
                        return _filters;
                }

                // SavedNamedDeviceInfos
                public List<NamedDeviceInfos> getInnerDevices() {
                        return _innerDevices;
                }

                public override List<ISavedInfos> getChildren() {
                        // Returns a copy of the list, so changes to it do not alter _innerDevices.
                        return new List<ISavedInfos>(_innerDevices.ToArray());
                }

                public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate) {
                        // Merges the data types of all inner devices' data files, grouped by type
                        // string.
                        return DeviceSavedInfos.aggregateDataTypes(this);
                }
        }
        /// <summary>
        /// SavedNamedDeviceInfos
        /// Results of retrievals from one device, coresponding to the configuration it had over one period
        /// </summary>
        public class NamedDeviceInfos : BaseSavedDevice {
                /// <summary>
                /// Matches on the same DeviceSavedInfos and a case-insensitive name; returns null
                /// for a null or empty list or when nothing matches.
                /// </summary>
                public NamedDeviceInfos findNamedDeviceInfo(List<NamedDeviceInfos> list, DeviceSavedInfos device, string name) {
                        if(list!=null&&list.Count>0) {
                                foreach(NamedDeviceInfos known in list) {
                                        if(known._savedInfos==device&&string.Equals(name, known._name, StringComparison.InvariantCultureIgnoreCase)) {
                                                return known;
                                        }
                                }
                        }
                        return null;
                }

                /// <summary>
                /// Mutates and returns the given list. The first pass merges runs of adjacent
                /// entries: an entry that is unnamed or named after the serial is absorbed into the
                /// next entry, and a named entry absorbs following entries that are unnamed or have
                /// the same name, until a different name is reached. For example, with serial S,
                /// [A, "", A, B] becomes [A, B], with A's end moved to where the third entry ended.
                /// The second pass folds later entries with an already seen name into the first one
                /// as extra periods.
                /// </summary>
                public static List<NamedDeviceInfos> combine(List<NamedDeviceInfos> list, string sn) {
                        if(list!=null&&list.Count>1) {
                                // extension avant/après
                                for(int i=0; i<list.Count; i++) {
                                        NamedDeviceInfos info1=list[i];
                                        for(int j=i+1; j<list.Count; j++) {
                                                NamedDeviceInfos info2=list[j];
                                                // The next entry takes over this one's start and
                                                // configurations and moves into slot i. Comparison
                                                // then goes on from the new info1.
                                                if(string.IsNullOrEmpty(info1._name)||sn==info1._name) {
                                                        info2.setStart(info1.getStart());
                                                        info2._data=null;
                                                        info2.Add(info1.getConfigurations());
                                                        list[i]=info1=info2;
                                                        // Decrementing j makes the next iteration look at
                                                        // the element that slid into index j.
                                                        list.RemoveAt(j--);
                                                }
                                                else if(!(string.IsNullOrEmpty(info2._name)||sn==info2._name||string.Equals(info1._name, info2._name, StringComparison.InvariantCultureIgnoreCase))) {
                                                        // A different real name ends the run; entries after
                                                        // it are handled when i reaches them.
                                                        break;
                                                }
                                                else {
                                                        // info1 now spans both ranges. _data is cleared so
                                                        // getDataFiles requeries with the wider range.
                                                        info1.setEnd(info2._end);
                                                        info1._data=null;
                                                        info1.Add(info2.getConfigurations());
                                                        list.RemoveAt(j--);
                                                }
                                        }
                                }
                                for(int i=0; i<list.Count; i++) {
                                        NamedDeviceInfos info1=list[i];
                                        for(int j=i+1; j<list.Count; j++) {
                                                NamedDeviceInfos info2=list[j];
                                                // Same name appearing in separate, non-adjacent
                                                // runs: e.g. [A(1–5), B(5–8), A(8–∞)] becomes [A
                                                // with periods 1–5 and 8–∞, B].
                                                if(string.Equals(info1._name, info2._name, StringComparison.InvariantCultureIgnoreCase)) {
                                                        if(info1._periods==null) {
                                                                // The first period records info1's own range,
                                                                // because getDataFiles ignores _start and _end once
                                                                // _periods is set.
                                                                info1._periods=new List<Doublet<DateTime, DateTime>>();
                                                                info1._periods.Add(new Doublet<DateTime, DateTime>(info1._start, info1._end));
                                                        }
                                                        info1._periods.Add(new Doublet<DateTime, DateTime>(info2._start, info2._end));
                                                        info1.Add(info2.getConfigurations());
                                                        list.RemoveAt(j--);
                                                }
                                        }
                                }
                        }
                        return list;
                }

                /// <summary>
                /// Null while the device covers the single range _start.._end.
                /// </summary>
                protected List<Doublet<DateTime, DateTime>> _periods;
                protected DeviceSavedInfos _savedInfos;
                protected string _name;
                /// <summary>
                /// The defaults make a device that was never split cover all dates.
                /// </summary>
                protected DateTime _start=DateTime.MinValue;
                protected DateTime _end=DateTime.MaxValue;
                protected List<ConfigFileInfo> _configs=new List<ConfigFileInfo>();
                /// <summary>
                /// Filled lazily by getDataFiles. It is set back to null in the first pass of
                /// combine when the range changes, so the next call recomputes it.
                /// </summary>
                protected List<DataFileInfo> _data;
                protected List<UserFilterFileInfo> _filters;

                public NamedDeviceInfos(DeviceSavedInfos device, string name) {
                        _savedInfos=device;
                        _name=name;
                }

                public NamedDeviceInfos setStart(DateTime dt) {
                        _start=dt;
                        return this;
                }

                public NamedDeviceInfos setEnd(DateTime dt) {
                        _end=dt;
                        return this;
                }

                public DateTime getEnd() {
                        return _end;
                }

                public DateTime getStart() {
                        return _start;
                }

                public DeviceSavedInfos getBaseDevice() {
                        return _savedInfos;
                }

                // ISavedInfos
                public override string getDeviceName() {
                        return _name;
                }

                public override string getDeviceSn() {
                        // A device with no DeviceSavedInfos reports an empty serial, so Add
                        // accepts only configurations whose serial is also empty.
                        if(_savedInfos==null) {
                                return string.Empty;
                        }
                        return _savedInfos.getDeviceSn();
                }

                public override List<ConfigFileInfo> getConfigurations() {
                        return _configs;
                }
                public NamedDeviceInfos Add(IEnumerable<ConfigFileInfo> config) {
                        if(config!=null) {
                                foreach(ConfigFileInfo info in config) {
                                        Add(info);
                                }
                        }
                        return this;
                }

                public NamedDeviceInfos Add(ConfigFileInfo config) {
                        // Keeps _configs ordered by retrieval date: with dates [1, 3, 5], a config
                        // dated 4 is inserted at index 2. Configurations for another serial are
                        // ignored, and a path already found before the insert point is not added
                        // again.
                        if(config!=null&&getDeviceSn()==config.getDeviceSn()) {
                                for(int i=0; i<_configs.Count; i++) {
                                        if(_configs[i].getRetrievalDate()>config.getRetrievalDate()) {
                                                _configs.Insert(i, config);
                                                return this;
                                        }
                                        if(_configs[i].getFilePath()==config.getFilePath()) {
                                                // déjà dans la liste
                                                return this;
                                        }
                                }
                                _configs.Add(config);
                        }
                        return this;
                }

                public override List<DataFileInfo> getDataFiles() {
                        // Without periods, takes the valid files created in [_start, _end). With
                        // periods, queries each range and appends only files not yet present, so a
                        // file that matches two ranges appears once. The result is cached.
                        if(_data==null) {
                                _data=new List<DataFileInfo>();
                                if(_savedInfos!=null) {
                                        if(_periods==null) { _data=_savedInfos.getDataFiles(_start, _end); }
                                        else {
                                                foreach(Doublet<DateTime, DateTime> period in _periods) {
                                                        List<DataFileInfo> infos=_savedInfos.getDataFiles(period.Key, period.Value);
                                                        if(_data.Count==0) {
                                                                _data.AddRange(infos);
                                                        }
                                                        else {
                                                                foreach(DataFileInfo info in infos) {
                                                                        if(!_data.Contains(info)) _data.Add(info);
                                                                }
                                                        }
                                                }
                                        }
                                }
                        }
                        return _data;
                }

                public override List<UserFilterFileInfo> getFilters() {
                        if(_filters==null) {
                                _filters=new List<UserFilterFileInfo>();
                                if(_savedInfos!=null) {
                                        // DeviceSavedInfos.getFilters returns its own filter list,
                                        // so every named device of one serial shares that list
                                        // object.
                                        _filters=_savedInfos.getFilters(_name, getDeviceSn());
                                }
                        }
                        return _filters;
                }

                // SavedNamedDeviceInfos
                public override string ToString() {
                        // Calling this fills the data-file cache as a side effect.
                        return getDeviceSn()+" -- "+_name+" ["+_start+" -> "+_end+"]  : "+_configs.Count+" configs and "+getDataFiles().Count+" data files";
                }

                public override List<ISavedInfos> getChildren() {
                        return null;
                }

                public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate) {
                        return DeviceSavedInfos.aggregateDataTypes(this);
                }
        }

        public class DeviceSavedInfos : BaseSavedDevice {

                /// <summary>
                /// For each data file, groups its per-type entries by getDataTypeString. Each
                /// distinct string gets one new DataFileDataTypeInfo under parent with a null name,
                /// and the matching entries are added to it as children. For example, file 1 with
                /// T1 and T2 and file 2 with T1 give two aggregates, T1 having two children.
                /// Returns null when the parent has no data-file list. The order follows dictionary
                /// enumeration, and getDataTypes(true) may open files.
                /// </summary>
                public static List<DataFileDataTypeInfo> aggregateDataTypes(ISavedInfos parent) {
                        List<DataFileInfo> infos=parent.getDataFiles();
                        if(infos==null) {
                                return null;
                        }
                        Dictionary<string, DataFileDataTypeInfo> dataTypes=new Dictionary<string, DataFileDataTypeInfo>();
                        for(int i=0, Ni=infos.Count; i<Ni; i++) {
                                List<DataFileDataTypeInfo> types=infos[i].getDataTypes(true);
                                for(int j=0, Nj=types.Count; j<Nj; j++) {
                                        DataFileDataTypeInfo dataType;
                                        if(!dataTypes.TryGetValue(types[j].getDataTypeString(), out dataType)) {
                                                dataType=new DataFileDataTypeInfo(parent, null);
                                                dataTypes[types[j].getDataTypeString()]=dataType;
                                        }
                                        dataType.addChild(types[j]);
                                }
                        }
                        return new List<DataFileDataTypeInfo>(dataTypes.Values);
                }
                protected List<DataFileInfo> _files;
                protected List<ConfigFileInfo> _configs;
                protected List<UserFilterFileInfo> _filters;
                public DeviceSavedInfos(string sn)
                        : base() {
                        // All three lists start empty, so the Add methods and getters never see
                        // null.
                        _deviceSn=sn;
                        _files=new List<DataFileInfo>();
                        _configs=new List<ConfigFileInfo>();
                        _filters=new List<UserFilterFileInfo>();
                }

                // SavedDeviceInfos
                public List<NamedDeviceInfos> getNamedDevices() {
                        // Walks the configurations in retrieval-date order and skips invalid ones
                        // and ones with no retrieval date. A name change starts a new named device
                        // unless that configuration is useless; a useless one joins the current
                        // device, or is dropped if no device exists yet. The retrieval date of the
                        // previous list entry, even a skipped one, ends the old device, and the
                        // new device starts one second later. For example, A retrieved at 10:00
                        // followed by B at 11:00 gives A ending at 10:00 and B starting at
                        // 10:00:01.
                        NamedDeviceInfos currentInfos=null;
                        List<NamedDeviceInfos> namedDevices=new List<NamedDeviceInfos>();
                        // Build list, splitting according to device name from configuration files
                        for(int i=0; i<_configs.Count; i++) {
                                ConfigFileInfo config=_configs[i];
                                if(config.isInvalid()||config.getRetrievalDate()==DateTime.MinValue) {
                                        continue;
                                }
                                if(currentInfos==null||currentInfos.getDeviceName()!=config.getDeviceName()) {
                                        if(!config.isUseless()) {
                                                NamedDeviceInfos newInfos=new NamedDeviceInfos(this, config.getDeviceName());
                                                namedDevices.Add(newInfos);
                                                if(i>0) {
                                                        DateTime previousRetrieval=_configs[i-1].getRetrievalDate();
                                                        if(currentInfos!=null) {
                                                                currentInfos.setEnd(previousRetrieval);
                                                        }
                                                        newInfos.setStart(previousRetrieval.AddSeconds(1));
                                                }
                                                currentInfos=newInfos;
                                        }
                                }
                                if(currentInfos!=null) {
                                        currentInfos.getConfigurations().Add(config);
                                }
                        }
                        if(namedDevices.Count==0) {
                                // With no usable configuration, one device named by
                                // findFirstDeviceSn covers all dates, so the data files still
                                // belong to a group.
                                namedDevices.Add(new NamedDeviceInfos(this, findFirstDeviceSn()));
                        }
                        // On combine
                        return NamedDeviceInfos.combine(namedDevices, findFirstDeviceSn());
                }

                public DeviceSavedInfos Add(ConfigFileInfo config) {
                        // Same ordering and duplicate-path rule as NamedDeviceInfos.Add.
                        // getNamedDevices and updateUselessConfigFiles rely on this retrieval-date
                        // order.
                        if(config!=null&&_deviceSn==config.getDeviceSn()) {
                                for(int i=0; i<_configs.Count; i++) {
                                        if(_configs[i].getRetrievalDate()>config.getRetrievalDate()) {
                                                _configs.Insert(i, config);
                                                return this;
                                        }
                                        if(_configs[i].getFilePath()==config.getFilePath()) {
                                                // déjà dans la liste
                                                return this;
                                        }
                                }
                                _configs.Add(config);
                        }
                        return this;
                }

                public DeviceSavedInfos Add(UserFilterFileInfo data) {
                        if(data!=null) {
                                for(int i=0; i<_filters.Count; i++) {
                                        // Filters are ordered by file name with culture-sensitive
                                        // string.Compare, and there is no serial check.
                                        int comp=string.Compare(_filters[i].getFileName(), data.getFileName());
                                        if(comp>0) {
                                                _filters.Insert(i, data);
                                                return this;
                                        }
                                        if(_filters[i].getFilePath()==data.getFilePath()) {
                                                // déjà dans la liste
                                                return this;
                                        }
                                }
                                _filters.Add(data);
                        }
                        return this;
                }

                public DeviceSavedInfos Add(DataFileInfo data) {
                        // Inserted before the first file with a later first data date, so files
                        // with equal dates keep their insertion order. Only the serial is checked,
                        // so the same file added twice appears twice.
                        if(data!=null&&_deviceSn==data.getDeviceSn()) {
                                for(int i=0; i<_files.Count; i++) {
                                        if(_files[i].getFirstDataDate()>data.getFirstDataDate()) {
                                                _files.Insert(i, data);
                                                return this;
                                        }
                                }
                                _files.Add(data);
                        }
                        return this;
                }

                /// <summary>
                /// Among configurations with the same retrieval date and device name but different
                /// paths, a later one with the same config name is marked useless. For example, two
                /// files retrieved at 10:00 for device A, both with config name X: the second is
                /// marked and 1 is returned. Returns how many configurations were marked in this
                /// call.
                /// </summary>
                public int updateUselessConfigFiles(bool force) {
                        int count=0;
                        if(_configs.Count>1) {
                                for(int i=0; i<_configs.Count; i++) {
                                        ConfigFileInfo config1=_configs[i];
                                        if(config1.isInvalid()) {
                                                continue;
                                        }
                                        // Inutiles uniquement pour force
                                        if(!force&&config1.isUseless()) {
                                                continue;
                                        }
                                        for(int j=i+1; j<_configs.Count; j++) {
                                                ConfigFileInfo config2=_configs[j];
                                                // Configurations with the same date but another
                                                // device name are passed over; because the list is
                                                // sorted, the first later date ends the inner scan.
                                                if(config1.getRetrievalDate()==config2.getRetrievalDate()&&config1.getDeviceName()==config2.getDeviceName()) {
                                                        if(!config2.isUseless()&&!config1.isUseless()&&config2.getFilePath()!=config1.getFilePath()) {
                                                                if(config2.getConfigName()==config1.getConfigName()) {
                                                                        count++;
                                                                        config2.setUseless(true);
                                                                }
                                                        }
                                                }
                                                else if(config2.getRetrievalDate()>config1.getRetrievalDate()) {
                                                        // plus récent pour un retrieval différent
                                                        break;
                                                }
                                        }
                                }
                        }
                        return count;
                }

                /// <summary>
                /// Compares valid files that have the same creation date and type string. If
                /// data1's range covers data2's (last date not earlier, first date not later) and
                /// it has at least as many values, data2 becomes useless. If data2 covers data1 in
                /// the same way, data1 becomes useless. Otherwise both are kept. For example, data1
                /// with 1..10 and 100 values against data2 with 2..9 and 80 values marks data2.
                /// Without force, files already useless take no part.
                /// </summary>
                public int updateUselessDataFiles(bool force) {
                        int count=0;
                        if(_files.Count>1) {
                                List<string> keys=new List<string>();
                                for(int i=0; i<_files.Count; i++) {
                                        DataFileInfo data1=_files[i];
                                        if(data1.isInvalid()) {
                                                continue;
                                        }
                                        // Inutiles uniquement pour force
                                        if(!force&&data1.isUseless()) continue;
                                        string types1=data1.getDatatypesAsString();
                                        // Once a creation date and type string have been used as
                                        // data1, later files with the same key are not used as
                                        // data1 again, so each pair is compared once.
                                        if(!keys.Contains(data1.getCreationDate().Ticks.ToString()+types1)) {
                                                for(int j=i+1; j<_files.Count; j++) {
                                                        DataFileInfo data2=_files[j];
                                                        if(data2.isInvalid()) {
                                                                continue;
                                                        }
                                                        // The inner scan stops at the first valid file with
                                                        // a different creation date.
                                                        if(data1.getCreationDate()!=data2.getCreationDate()) {
                                                                break;
                                                        }
                                                        if(!force&&data2.isUseless()) continue;
                                                        if(types1==data2.getDatatypesAsString()) {
                                                                if(data1.getLastDataDate()>=data2.getLastDataDate()) {
                                                                        if(data1.getFirstDataDate()<=data2.getFirstDataDate()&&data1.getDataCount()>=data2.getDataCount()) {
                                                                                data2.setUseless(true);
                                                                                data1.setUseless(false);
                                                                                count++;
                                                                        }
                                                                        else {
                                                                                data1.setUseless(false);
                                                                                data2.setUseless(false);
                                                                        }
                                                                }
                                                                else if(data1.getFirstDataDate()>=data2.getFirstDataDate()&&data1.getDataCount()<=data2.getDataCount()) {
                                                                        data1.setUseless(true);
                                                                        data2.setUseless(false);
                                                                        count++;
                                                                }
                                                                else {
                                                                        data1.setUseless(false);
                                                                        data2.setUseless(false);
                                                                }
                                                        }
                                                }
                                                keys.Add(data1.getCreationDate().Ticks.ToString()+types1);
                                        }
                                }
                        }
                        return count;
                }

                // ISavedInfos
                public override string getDeviceName() {
                        return null; // DeviceSavedInfos can have multiple names
                }

                public override List<ConfigFileInfo> getConfigurations() {
                        return _configs;
                }

                public override List<DataFileInfo> getDataFiles() {
                        return _files;
                }

                public override List<UserFilterFileInfo> getFilters() {
                        return _filters;
                }

                public List<DataFileInfo> getDataFiles(DateTime begin, DateTime end) {
                        // Keeps valid files whose creation date lies in [begin, end): begin is
                        // inclusive and end is exclusive. The result keeps the first-data-date
                        // order of _files.
                        List<DataFileInfo> files=new List<DataFileInfo>();
                        for(int i=0; i<_files.Count; i++) {
                                if(!_files[i].isInvalid()&&_files[i].getCreationDate()>=begin&&_files[i].getCreationDate()<end) {
                                        files.Add(_files[i]);
                                }
                        }
                        return files;
                }


                // DeviceSavedInfos
                public override string ToString() {
                        return getDeviceSn()+" : "+_configs.Count+" configs and "+getDataFiles().Count+" data files";
                }

                public override List<ISavedInfos> getChildren() {
                        return null;
                }

                public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate) {
                        return aggregateDataTypes(this);
                }

                public List<UserFilterFileInfo> getFilters(string name, string sn) {
                        // Both arguments are ignored; the shared _filters list itself is returned.
                        return getFilters();
                }
        }
}
