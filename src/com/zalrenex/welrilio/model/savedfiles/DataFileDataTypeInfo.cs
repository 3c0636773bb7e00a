/*
 * Describes one data type within a data file, or a merge of several such entries. The type and
 * probe are parsed once from the text after the last '#' in the file name and cached. Without
 * children, dates, serial and path are copied from the parent when it is attached, and update,
 * removal and device configuration are delegated to it. The provider is picked from the parent
 * file's combined provider by matching probe. A merged entry instead combines its children: the
 * first child sets the values, and later children widen the dates and add their counts. Its
 * provider wraps the children's providers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model.savedfiles
{
	/// <summary>
	/// Contains a reference for one data type in a datafile, for example one MDP
	/// </summary>
	public class DataFileDataTypeInfo : BaseDataFileInfo
	{
		[NonSerialized]
		protected IDataProvider _dataCache;
		[NonSerialized]
		protected string _dataType;
		[NonSerialized]
		protected DataTypeProbe _dataTypeProbe;
		/// <summary>
		/// -1 means not yet parsed. A parse that finds nothing stores 0, so the parsing runs only
		/// once.
		/// </summary>
		[NonSerialized]
		protected int _dataTypeInt = -1;
		[NonSerialized]
		protected int _probe = -1;
		protected List<ISavedInfos> _children;
		protected List<DataFileInfo> _files;

		/// <summary>
		/// _children must exist before addChild, which ignores the call otherwise. updateParent
		/// runs last, so with a non-null new parent, that parent's serial, dates, path and count
		/// share replace the values taken from baseInfo.
		/// </summary>
		public DataFileDataTypeInfo(ISavedInfos parent, DataFileDataTypeInfo baseInfo)
		{
			_children = new List<ISavedInfos>();
			addChild(baseInfo);
			_dataTypeCount = 1;
			updateParent(parent);
		}
		public DataFileDataTypeInfo(BaseDataFileInfo parent, string fileName)
		{
			_fileName = fileName;
			_dataTypeCount = 1;
			updateParent(parent);
		}
		[JsonConstructor]
		protected DataFileDataTypeInfo() { }

		/// <summary>
		/// For a file name "x#12[3]" the '#' is at index 1, so "12[3]" is kept. A name that starts
		/// with '#' has index 0 and gets no type. _dataType is assigned before getDataTypeProbe
		/// runs because getDataTypeInt and getProbe call back here and need the stored text to stop
		/// the recursion. An empty string caches the no-type result, which is returned as null.
		/// </summary>
		public string getDataTypeString()
		{
			if (_dataType == null)
			{
				if (_fileName != null)
				{
					int pos = _fileName.LastIndexOf("#");
					if (pos > 0)
					{
						_dataType = _fileName.Substring(pos + 1);
					}
				}
				if (_dataType == null)
				{
					_dataType = string.Empty;
				}
				else if (getDataTypeProbe() != null)
				{
					_dataType = getDataTypeProbe().ToString();
				}
			}
			if (_dataType == string.Empty)
				return null;
			return _dataType;
		}
		public DataTypeProbe getDataTypeProbe()
		{
			if (_dataTypeProbe == null)
			{
				_dataTypeProbe = DataTypeProbe.get(getDataTypeInt(), getProbe());
			}
			return _dataTypeProbe;
		}
		/// <summary>
		/// For "12[3]" the '[' is at index 2, so characters 0 to 2 are passed to
		/// StringUtilities.getIntValue. Text without '[', or with it first, leaves the value 0.
		/// </summary>
		public int getDataTypeInt()
		{
			if (_dataTypeInt < 0)
			{
				string dataType = getDataTypeString();
				if (dataType != null)
				{
					int pos = dataType.IndexOf('[');
					if (pos > 0)
					{
						_dataTypeInt = StringUtilities.getIntValue(dataType, 0, pos).GetValueOrDefault();
					}
				}
				if (_dataTypeInt < 0)
					_dataTypeInt = 0;
			}
			return _dataTypeInt;
		}
		/// <summary>
		/// For "12[3]" the characters from index 3 to the end of the text are parsed as the probe.
		/// </summary>
		public int getProbe()
		{
			if (_probe < 0)
			{
				string dataType = getDataTypeString();
				if (dataType != null)
				{
					int pos = dataType.IndexOf('[');
					if (pos > 0)
					{
						_probe = StringUtilities.getIntValue(dataType, pos + 1, dataType.Length).GetValueOrDefault();
					}
				}
				if (_probe < 0)
					_probe = 0;
			}
			return _probe;
		}

		/// <summary>
		/// Check if the parent file needs an update
		/// </summary>
		/// <returns></returns>
		public override bool needsUpdate()
		{
			// Returns false unless the parent is a BaseDataFileInfo, so stand-alone and merged
			// entries never report a pending update.
			return _parent != null && _parent is BaseDataFileInfo && ((BaseDataFileInfo)_parent).needsUpdate();
		}
		public override bool update()
		{
			// The short-circuit ensures the cast only runs after needsUpdate has confirmed the
			// parent's type.
			return needsUpdate() && ((BaseDataFileInfo)_parent).update();
		}
		public override bool needsRemoval()
		{
			return _parent != null && _parent is BaseDataFileInfo && (((BaseDataFileInfo)_parent).needsRemoval());
		}

		/// <summary>
		/// Does nothing when the same parent is passed again. For a new parent, the parent's count
		/// is split evenly by integer division across its data types: 900 over 3 gives 300, and 10
		/// over 3 gives 3. A parent with a data type count of 0 leaves _dataCount unchanged.
		/// </summary>
		public override ISavedInfos updateParent(ISavedInfos parent)
		{
			if (parent != _parent)
			{
				base.updateParent(parent);
				if (parent != null)
				{
					_deviceSn = parent.getDeviceSn();
					_creationDate = parent.getCreationDate();
					if (parent is IDeviceFileInfo)
						_fileLastWrite = ((IDeviceFileInfo)parent).getFileLastWrite();
					_firstDataDate = parent.getFirstDataDate();
					_lastDataDate = parent.getLastDataDate();
					if (parent is IDeviceFileInfo)
						_filePath = ((IDeviceFileInfo)parent).getFilePath();
					_retrievalDate = parent.getRetrievalDate();
					if (parent.getDataTypeCount() > 0)
					{
						_dataCount = parent.getDataCount() / parent.getDataTypeCount();
					}
				}
			}
			return this;
		}
		public ISavedInfos addChild(DataFileDataTypeInfo infos)
		{
			if (_children != null && infos != null)
			{
				updateInfos(infos, _children.Count > 0);
				_children.Add(infos);
			}
			return this;
		}

		/// <summary>
		/// With add false, everything is copied from the first child. With add true, the entry
		/// keeps the earliest creation and first-data dates, the latest write, last-data and
		/// retrieval dates, and the summed count. A differing serial clears it for good, and the
		/// path is cleared because it no longer names a single file.
		/// </summary>
		protected ISavedInfos updateInfos(DataFileDataTypeInfo infos, bool add)
		{
			if (infos != null)
			{
				if (add)
				{
					if (_deviceSn != null && !_deviceSn.Equals(infos.getDeviceSn()))
						_deviceSn = null;
					if (infos.getCreationDate() < _creationDate)
						_creationDate = infos.getCreationDate();
					if (infos.getFileLastWrite() > _fileLastWrite)
						_fileLastWrite = infos.getFileLastWrite();
					if (infos.getFirstDataDate() < _firstDataDate)
						_firstDataDate = infos.getFirstDataDate();
					if (infos.getLastDataDate() > _lastDataDate)
						_lastDataDate = infos.getLastDataDate();
					_filePath = null;
					if (infos.getRetrievalDate() > _retrievalDate)
						_retrievalDate = infos.getRetrievalDate();
					_dataCount += infos.getDataCount();
				}
				else
				{
					_dataType = infos.getDataTypeString();
					if (getDataTypeProbe() != null)
					{
						_dataType = getDataTypeProbe().ToString();
					}
					_deviceSn = infos.getDeviceSn();
					_creationDate = infos.getCreationDate();
					_fileLastWrite = infos.getFileLastWrite();
					_firstDataDate = infos.getFirstDataDate();
					_lastDataDate = infos.getLastDataDate();
					_filePath = infos.getFilePath();
					_retrievalDate = infos.getRetrievalDate();
					_dataCount = infos.getDataCount();
				}
			}
			return this;
		}
		public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate)
		{
			List<DataFileDataTypeInfo> res = new List<DataFileDataTypeInfo>();
			res.Add(this);
			return res;
		}

		/// <summary>
		/// The condition calls getDataTypeProbe, which fills _dataTypeProbe before the loop reads
		/// it directly. When no provider matches, the cache stays null and the search repeats on
		/// the next call. Children that return no provider are left out of the combined one.
		/// </summary>
		public override IDataProvider getDataProvider(bool allowCalculate)
		{
			if (_dataCache == null)
			{
				if (_parent != null && _parent is DataFileInfo && getDataTypeProbe() != null)
				{
					IDataProvider combinedProvider = ((DataFileInfo)_parent).getDataProvider(allowCalculate);
					if (combinedProvider != null)
					{
						foreach (IOneDataProvider dp in combinedProvider.getOneDataProviders())
						{
							if (_dataTypeProbe.equals(dp.getDataTypeProbe()))
							{
								_dataCache = dp;
								break;
							}
						}
					}
				}
				else if (_children != null)
				{
					List<IDataProvider> providers = new List<IDataProvider>();
					foreach (ISavedInfos child in _children)
					{
						if (child is DataFileDataTypeInfo)
						{
							IDataProvider prov = ((DataFileDataTypeInfo)child).getDataProvider(allowCalculate);
							if (prov != null)
								providers.Add(prov);
							else Console.WriteLine();
						}
						else Console.WriteLine();
					}
					_dataCache = new CombinedDataProvider(null, getDeviceSn(), providers.ToArray());
					((CombinedDataProvider)_dataCache).setDeviceSn(getDeviceSn());
					((CombinedDataProvider)_dataCache).setDeviceName(getDeviceName());
				}
			}
			return _dataCache;
		}
		/// <summary>
		/// A configuration is returned only when calculation is allowed, and it comes from the
		/// parent file.
		/// </summary>
		public override IJIDevice getDeviceConfig(bool allowCalculate)
		{
			if (!allowCalculate)
				return null;

			if (!(_parent is IDeviceFileInfo))
				return null;
			return ((IDeviceFileInfo)_parent).getDeviceConfig(allowCalculate);
		}

		public override string ToString()
		{
			return getDataTypeString();
		}

		public override List<ISavedInfos> getChildren()
		{
			return _children;
		}

		/// <summary>
		/// Delegates to the parent, so it needs one to be set.
		/// </summary>
		public override List<ConfigFileInfo> getConfigurations()
		{
			return _parent.getConfigurations();
		}

		public override List<UserFilterFileInfo> getFilters()
		{
			return _parent.getFilters();
		}

		public override List<DataFileInfo> getDataFiles()
		{
			return _files;
		}
	}
}
