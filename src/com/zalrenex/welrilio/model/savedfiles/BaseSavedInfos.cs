/*
 * Holds the metadata shared by saved configuration and data entries: serial, file name and path,
 * retrieval, creation and data dates, counts and flags, plus a link to a parent entry. Setters
 * raise the dirty flag only when a value actually changes. Serial and device name lookups climb
 * the parent chain when the entry has none of its own. Begin and end dates are derived from the
 * stored dates and skip those earlier than DEVICE_VALID_DATE.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model.savedfiles
{
	/// <summary>
	/// Basic information about either saved devices configurations and datas
	/// </summary>
	public abstract class BaseSavedInfos : ISavedInfos
	{
		/// <summary>
		/// Dates earlier than this are treated as unset when begin and end dates are derived.
		/// </summary>
		public static readonly DateTime DEVICE_VALID_DATE = new DateTime(2000, 02, 01);

		/// <summary>
		/// Set directly by setDirty, and by the other setters only when the stored value changes.
		/// </summary>
		[NonSerialized]
		protected bool _isDirty;
		[JsonProperty]
		protected bool _isUseless;
		[JsonProperty]
		protected bool _isInvalid;
		[NonSerialized]
		protected string _filePath;
		[JsonProperty]
		protected string _fileName;
		[JsonProperty]
		protected string _deviceSn;
		[JsonProperty]
		protected DateTime _retrievalDate;
		[JsonProperty]
		protected DateTime _firstDataDate;
		[JsonProperty]
		protected DateTime _lastDataDate;
		[JsonProperty]
		protected DateTime _creationDate;
		[JsonProperty]
		protected long _dataCount;
		[JsonProperty]
		protected int _dataTypeCount;
		[NonSerialized]
		protected ISavedInfos _parent;

		public bool isDirty()
		{
			return _isDirty;
		}

		public ISavedInfos setDirty(bool dirty)
		{
			_isDirty = dirty;
			return this;
		}

		public abstract bool isArchived();

		public abstract ISavedInfos setArchived(bool isArchived);

		public virtual ISavedInfos updateParent(ISavedInfos parent)
		{
			_parent = parent;
			return this;
		}
		public virtual ISavedInfos updateRetrievalDate(DateTime retrievalDate)
		{
			if (_retrievalDate != retrievalDate)
			{
				_isDirty = true;
				_retrievalDate = retrievalDate;
			}
			return this;
		}

		public bool isUseless()
		{
			return _isUseless;
		}

		public ISavedInfos setUseless(bool isUseless)
		{
			if (isUseless != _isUseless)
			{
				_isUseless = isUseless;
				_isDirty = true;
			}
			return this;
		}

		public virtual string getDeviceSn()
		{
			return _deviceSn;
		}

		/// <summary>
		/// Walks up the parent chain until an entry reports a non-null serial, and returns null if
		/// none does.
		/// </summary>
		public virtual string findFirstDeviceSn()
		{
			string res = getDeviceSn();
			if (res == null && _parent != null)
				return _parent.findFirstDeviceSn();
			return res;
		}

		/// <summary>
		/// A base entry has no name of its own, so it defers to its parent, or returns null without
		/// one.
		/// </summary>
		public virtual string getDeviceName()
		{
			if (_parent != null)
				return _parent.getDeviceName();
			return null;
		}

		public virtual ISavedInfos getParent()
		{
			return _parent;
		}
		public DateTime getRetrievalDate()
		{
			return _retrievalDate;
		}
		public DateTime getFirstDataDate()
		{
			return _firstDataDate;
		}
		public DateTime getLastDataDate()
		{
			return _lastDataDate;
		}
		public DateTime getCreationDate()
		{
			return _creationDate;
		}
		/// <summary>
		/// Gives the earlier of the creation and first-data dates and skips whichever predates
		/// DEVICE_VALID_DATE. If the creation date is too early, the first-data date is returned
		/// even when it is too early as well.
		/// </summary>
		public DateTime getBeginDate()
		{
			if (_creationDate < DEVICE_VALID_DATE)
				return _firstDataDate;
			if (_firstDataDate < DEVICE_VALID_DATE)
				return _creationDate;
			if (_firstDataDate < _creationDate)
				return _firstDataDate;
			return _creationDate;
		}
		/// <summary>
		/// Mirrors getBeginDate: gives the later of the retrieval and last-data dates, and falls
		/// back to the last-data date when the retrieval date predates DEVICE_VALID_DATE.
		/// </summary>
		public DateTime getEndDate()
		{
			if (_retrievalDate < DEVICE_VALID_DATE)
				return _lastDataDate;
			if (_lastDataDate < DEVICE_VALID_DATE)
				return _retrievalDate;
			if (_retrievalDate > _lastDataDate)
				return _retrievalDate;
			return _lastDataDate;
		}
		public long getDataCount()
		{
			return _dataCount;
		}
		public int getDataTypeCount()
		{
			return _dataTypeCount;
		}
		public bool isInvalid()
		{
			return _isInvalid;
		}
		public void setInvalid(bool value)
		{
			if (_isInvalid != value)
			{
				_isInvalid = value;
				_isDirty = true;
			}
		}
		public abstract List<ISavedInfos> getChildren();

		public abstract List<ConfigFileInfo> getConfigurations();

		public abstract List<DataFileInfo> getDataFiles();

		public abstract List<UserFilterFileInfo> getFilters();

		/// <summary>
		/// Joins the data types with ", ". A null or empty list gives an empty string, and a null
		/// entry leaves an empty slot, so [A, null, B] yields "A, , B".
		/// </summary>
		public string getDatatypesAsString()
		{
			string infos = string.Empty;
			List<DataFileDataTypeInfo> types = getDataTypes(false);
			if (types != null && types.Count > 0)
			{
				for (int i = 0; i < types.Count; ++i)
				{
					if (i > 0)
						infos += ", ";
					if (types[i] != null)
						infos += types[i].ToString();
				}
			}
			return infos;
		}
		public abstract List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate);
	}
}
