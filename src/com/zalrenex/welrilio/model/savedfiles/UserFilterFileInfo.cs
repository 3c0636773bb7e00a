/*
 * Tracks a saved user filter stored as a JSON file. The UserFilter is parsed lazily, either by
 * getFilter or by update when needsUpdate finds the file unread, missing or rewritten.
 * readFromFile deserializes it with Json.NET type names, and updateFromFilter stores the file's
 * write time, reuses it as the retrieval date and marks the entry invalid when parsing gave null.
 * Data access goes through the filter's own provider, while configurations come from the parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.model.savedfiles {

        public class UserFilterFileInfo : BaseDataFileInfo {

                /// <summary>
                /// Holds the parsed filter; it is null until the first read and is cleared by a
                /// forced readFromFile.
                /// </summary>
                [NonSerialized]
                private UserFilter _filterCache;

                // Que les dataTypes sont sauvés
                [JsonProperty]
                protected List<DataFileDataTypeInfo> _dataTypes;

                /// <summary>
                /// The given filter is cached directly, so getFilter returns it without reading the
                /// file.
                /// </summary>
                public UserFilterFileInfo(string filePath, UserFilter filter)
                        : this(filePath) {
                        _filterCache=filter;
                }

                [JsonConstructor]
                public UserFilterFileInfo(string filePath) {
                        _fileName=Path.GetFileName(filePath);
                        setFilePath(filePath);
                }

                public UserFilter getFilter() {
                        // The file is read only when nothing is cached. A failed read marks the
                        // file invalid and leaves null to return.
                        if(_filterCache==null) {
                                try {
                                        readFromFile(true);
                                }
                                catch {
                                        setInvalid(true);
                                }
                        }
                        return _filterCache;
                }

                public override bool needsUpdate() {
                        // _retrievalDate is set only by updateFromFilter, so MinValue means no
                        // parse has finished yet; an invalid file is not retried on this ground
                        // alone.
                        if(_retrievalDate==DateTime.MinValue&&!_isInvalid) return true;
                        if(!File.Exists(_filePath)) return true;
                        if(File.GetLastWriteTime(_filePath)!=_fileLastWrite) return true;
                        return false;
                }

                public override bool update() {
                        if(needsUpdate()) {
                                try {
                                        readFromFile(true);
                                }
                                catch(Exception) {
                                        setInvalid(true);
                                }
                                return true;
                        }
                        return false;
                }

                public UserFilterFileInfo readFromFile(bool force) {
                        // Without force, a cached filter is kept as it is. With force, the cache
                        // is emptied first, so a throwing read leaves it null.
                        if(force) {
                                _filterCache=null;
                        }
                        else if(_filterCache!=null) {
                                return this;
                        }
                        JsonSerializerSettings settings=new JsonSerializerSettings();
                        // Auto type-name handling lets $type entries in the file restore derived
                        // filter classes. File and parse errors propagate to the caller.
                        settings.TypeNameHandling=TypeNameHandling.Auto;
                        UserFilter filter=JsonConvert.DeserializeObject<UserFilter>(File.ReadAllText(_filePath, Encoding.UTF8), settings);
                        updateFromFilter(filter);
                        return this;
                }

                private UserFilterFileInfo updateFromFilter(UserFilter filter) {
                        _filterCache=filter;
                        // The write time serves both as the change marker for needsUpdate and as
                        // the retrieval date. A file whose JSON is just null yields a null filter
                        // and is marked invalid.
                        _fileLastWrite=File.GetLastWriteTime(_filePath);
                        _retrievalDate=_fileLastWrite;
                        setInvalid(filter==null);
                        return this;
                }

                public override IDataProvider getDataProvider(bool allowCalculate) {
                        // Rereads the file first if it changed on disk, then returns the provider
                        // built by the filter.
                        update();
                        return getFilter().getProvider();
                }

                public override IJIDevice getDeviceConfig(bool allowCalculate) {
                        if(!allowCalculate) {
                                return null;
                        }
                        if(!(_parent is IDeviceFileInfo)) {
                                return null;
                        }
                        return ((IDeviceFileInfo)_parent).getDeviceConfig(allowCalculate);
                }

                // ISavedInfos
                public override List<ISavedInfos> getChildren() {
                        return null;
                }

                public override List<ConfigFileInfo> getConfigurations() {
                        return _parent.getConfigurations();
                }

                public override List<DataFileInfo> getDataFiles() {
                        // Inutile, déjà dans la liste
                        return null;
                }

                public override List<UserFilterFileInfo> getFilters() {
                        // Impossible
                        return null;
                }

                public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate) {
                        // Unlike DataFileInfo, the list is rebuilt and marked dirty on every call.
                        // Entries are named file#importNum[probe], the same pattern DataFileInfo
                        // uses.
                        IDataProvider provider=getDataProvider(allowCalculate);
                        _dataTypes=new List<DataFileDataTypeInfo>();
                        setDirty(true);
                        if(provider!=null) {
                                foreach(IOneDataProvider one in provider.getOneDataProviders()) {
                                        _dataTypes.Add(new DataFileDataTypeInfo(this, _fileName+"#"+one.getDataTypeProbe().getImportNum()+"["+one.getDataTypeProbe().getProbe()+"]"));
                                }
                        }
                        return _dataTypes;
                }
        }
}
