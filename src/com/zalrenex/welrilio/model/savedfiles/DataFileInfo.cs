/*
 * Tracks one binary data file on disk and caches summary values read from it: device serial, first
 * and last data dates, creation date, data count and one entry per data type. update asks
 * needsUpdate whether the file was never read, has disappeared or was rewritten; if so,
 * readFromFile drops the cached provider, stores the write time, reopens the file and refreshes
 * every summary field, then rebuilds the type list through getDataTypes. Configuration and filter
 * lookups go to the parent, so updateParent must have set one before they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.welrilio.model.savedfiles {
        public class DataFileInfo : BaseDataFileInfo {
                // Que les dataTypes sont sauvés
                [JsonProperty]
                protected List<DataFileDataTypeInfo> _dataTypes;
                /// <summary>
                /// Not marked for JSON, so it is never part of the saved state; getDataProvider
                /// reopens the file when it is null.
                /// </summary>
                [NonSerialized]
                protected IDataProvider _dataCache;

                /// <summary>
                /// Json.NET calls this when loading; the file name is derived from the path, and
                /// the other saved fields are filled in by the serializer afterwards.
                /// </summary>
                [JsonConstructor]
                public DataFileInfo(string filePath) {
                        _fileName=Path.GetFileName(filePath);
                        setFilePath(filePath);
                }

                /// <summary>
                /// Writes the in-memory content to filePath, replacing any existing file, before
                /// anything reads it. The retrieval date is set only when one is supplied;
                /// otherwise it keeps its default.
                /// </summary>
                public DataFileInfo(string filePath, MemoryFile file, DateTime? retrievalDate)
                        : this(filePath) {
                        File.WriteAllBytes(filePath, file.getContent());
                        if(retrievalDate.HasValue) {
                                _retrievalDate=retrievalDate.Value;
                        }
                }

                public override bool needsUpdate() {
                        // A MinValue creation date means no successful read has happened yet. A
                        // file already marked invalid is not retried on that ground alone, only
                        // when it is missing or its write time changes.
                        if(_creationDate==DateTime.MinValue&&!_isInvalid) return true;
                        if(!File.Exists(_filePath)) return true;
                        // Compares against the write time stored by readFromFile, so any rewrite
                        // of the file triggers a reread.
                        if(File.GetLastWriteTime(_filePath)!=_fileLastWrite) return true;
                        return false;
                }

                /// <summary>
                /// Points each saved data type back at this instance, for example after the list
                /// came from JSON rather than from getDataTypes.
                /// </summary>
                internal DataFileInfo updateDataTypesParents() {
                        if(_dataTypes!=null) {
                                foreach(DataFileDataTypeInfo dataType in _dataTypes) {
                                        dataType.updateParent(this);
                                }
                        }
                        return this;
                }

                public override ISavedInfos updateParent(ISavedInfos parent) {
                        // The base parent is set first, then the children are re-linked, so the
                        // whole chain points to the current objects.
                        base.updateParent(parent);
                        updateDataTypesParents();
                        return this;
                }

                public override bool update() {
                        // Returns true whenever a reread was attempted, even if it threw and the
                        // file is now invalid; false means the cached values were still current.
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

                public DataFileInfo readFromFile(bool force) {
                        if(force) {
                                // Dropping the cache makes getDataProvider reopen the file;
                                // without force, an existing provider is reused.
                                _dataCache=null;
                        }
                        // The write time is stored before the file is opened, so if opening
                        // throws, update marks the file invalid and needsUpdate stays false until
                        // the file changes again.
                        _fileLastWrite=File.GetLastWriteTime(_filePath);
                        IDataProvider provider=getDataProvider(true);
                        if(provider!=null) {
                                setInvalid(false);
                                _deviceSn=provider.getDevice();
                                _firstDataDate=provider.getFirstDataDate();
                                _lastDataDate=provider.getLastDataDate();
                                // Dates before DEVICE_VALID_DATE are skipped only when the file
                                // also holds later data: getDateAfter is called repeatedly until a
                                // date at or after the limit is reached, or until it returns
                                // MinValue. If all of the data is early, the early first date is
                                // kept.
                                if(_firstDataDate<BaseSavedInfos.DEVICE_VALID_DATE) {
                                        // il y a des données avant qu'il y ait des données valides
                                        if(_lastDataDate>BaseSavedInfos.DEVICE_VALID_DATE) {
                                                // mais il y a des données valides : on cherche les premières données valides
                                                while(_firstDataDate<BaseSavedInfos.DEVICE_VALID_DATE&&_firstDataDate!=DateTime.MinValue) {
                                                        _firstDataDate=provider.getDateAfter(_firstDataDate);
                                                }
                                        }
                                }
                                _creationDate=provider.getFileCreatedDate();
                                _dataCount=provider.getDataCount();
                                _dataTypeCount=provider.getDataTypesProbes().Length;
                                // Clearing the list makes getDataTypes rebuild it from the new
                                // provider instead of returning the old entries.
                                _dataTypes=null;
                                getDataTypes(true);
                        }
                        else {
                                setInvalid(true);
                        }
                        return this;
                }

                // BaseDataFileInfo
                public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate) {
                        // Built once and then cached. Each entry is named file#importNum[probe],
                        // for example "a.bin#2[5]", and providers without a probe are skipped. If
                        // the provider throws, the entries added so far are kept and the file is
                        // marked invalid.
                        if(_dataTypes==null) {
                                try {
                                        _dataTypes=new List<DataFileDataTypeInfo>();
                                        IDataProvider provider=getDataProvider(allowCalculate);
                                        setDirty(true);
                                        if(provider!=null) {
                                                foreach(IOneDataProvider one in provider.getOneDataProviders()) {
                                                        if(one.getDataTypeProbe()!=null) {
                                                                _dataTypes.Add(new DataFileDataTypeInfo(this, _fileName+"#"+one.getDataTypeProbe().getImportNum()+"["+one.getDataTypeProbe().getProbe()+"]"));
                                                        }
                                                }
                                        }
                                }
                                catch(Exception) {
                                        setInvalid(true);
                                }
                        }
                        return _dataTypes;
                }

                public override IDataProvider getDataProvider(bool allowCalculate) {
                        if(_dataCache==null) {
                                // Opened with the serial from findFirstDeviceSn and kept until a
                                // forced readFromFile clears it.
                                _dataCache=BinaryFileDataProvider.fromFile(_filePath, findFirstDeviceSn());
                        }
                        return _dataCache;
                }

                public override IJIDevice getDeviceConfig(bool allowCalculate) {
                        // Returns null unless calculation is allowed and the parent is an
                        // IDeviceFileInfo; in that case the parent's answer is returned.
                        if(!allowCalculate) {
                                return null;
                        }
                        if(!(_parent is IDeviceFileInfo)) {
                                return null;
                        }
                        return ((IDeviceFileInfo)_parent).getDeviceConfig(allowCalculate);
                }

                // ISavedInfos
                public override string ToString() {
                        return (_isInvalid ? "Invalid data : "
                                : _dataCount+" data ("+getDatatypesAsString()+") for "+_deviceSn+" ["+_firstDataDate+" -> "+_lastDataDate+"] ")+_filePath;
                }

                public override List<ISavedInfos> getChildren() {
                        // Returns a new list, so callers cannot change _dataTypes through it.
                        return new List<ISavedInfos>(getDataTypes(false).ToArray());
                }

                public override List<ConfigFileInfo> getConfigurations() {
                        return _parent.getConfigurations();
                }

                public override List<UserFilterFileInfo> getFilters() {
                        return _parent.getFilters();
                }

                public override List<DataFileInfo> getDataFiles() {
                        // Déjà dans la liste
                        return null;
                }
        }
}
