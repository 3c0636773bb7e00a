using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.model.savedfiles
{
	/// <summary>
	/// A class completing the datafile infos or device configs, manage an original file
	/// </summary>
	public abstract class BaseDataFileInfo : BaseSavedInfos, IDeviceFileInfo
	{
		[JsonProperty]
		protected DateTime _fileLastWrite;

		protected bool _forceRemove;

		/// <summary>
		/// Groups providers into retrieval sessions keyed by the latest retrieval or end date found
		/// in each group. Two groups that end up with the same key are listed together under it.
		/// </summary>
		public static Dictionary<DateTime, List<T>> findDataProvidersRetrievals<T>(IEnumerable<T> providers) where T : IDeviceFileInfo
		{
			Dictionary<DateTime, List<T>> retrievals = new Dictionary<DateTime, List<T>>();

			if (providers != null)
			{
				List<T> done = new List<T>();
				foreach (T dp in providers)
				{
					if (!done.Contains(dp))
					{
						Doublet<DateTime, DateTime> begEnd = getBeginEndDates(dp);
						DateTime retr = dp.getRetrievalDate();
						List<T> cur = new List<T>();
						cur.Add(dp);
						done.Add(dp);

						int startCount;
						// Repeats the pass while new members were added in the previous pass.
						do
						{
							startCount = done.Count;
							foreach (T dp2 in providers)
							{
								// The begin and end range only grows, so a provider rejected on
								// one pass may join on a later one.
								if (!dp.Equals(dp2) && !done.Contains(dp2))
								{
									if (acceptInDates(dp2, begEnd.Key, begEnd.Value))
									{
										done.Add(dp2);
										if (dp2.getRetrievalDate() > retr)
											retr = dp2.getRetrievalDate();
										Doublet<DateTime, DateTime> be = getBeginEndDates(dp2);
										if (be.Key > DEVICE_VALID_DATE && be.Key < begEnd.Key)
											begEnd.Key = be.Key;
										if (be.Value > DEVICE_VALID_DATE && be.Value > begEnd.Value)
											begEnd.Value = be.Value;
										cur.Add(dp2);
									}
								}
							}
						} while (startCount < done.Count);
						// Uses the group end as the key when it is later than any retrieval date,
						// e.g. a retrieval at 10:00 with data up to 10:05 gives the key 10:05.
						if (begEnd.Value > retr)
							retr = begEnd.Value;
						// A group whose key is taken already joins the group of that key.
						List<T> same;
						if (retrievals.TryGetValue(retr, out same))
							same.AddRange(cur);
						else
							retrievals[retr] = cur;
					}
				}

				foreach (KeyValuePair<DateTime, List<T>> kvp in retrievals)
				{
					foreach (T dp in kvp.Value)
					{
						// Providers without a real retrieval date (before 1970) take the key of
						// their session.
						if (dp.getRetrievalDate().Year < 1970 && dp is BaseDataFileInfo)
							(dp as BaseDataFileInfo).setRetrievalDate(kvp.Key);
					}
				}
			}

			return retrievals;
		}

		/// <summary>
		/// Begin starts at MaxValue and end at MinValue, so a provider with no valid dates gives an
		/// empty range that accepts nothing.
		/// </summary>
		public static Doublet<DateTime, DateTime> getBeginEndDates(ISavedInfos provider)
		{
			DateTime begin = DateTime.MaxValue;
			DateTime end = DateTime.MinValue;
			if (provider != null)
			{
				if (provider.getCreationDate() > DEVICE_VALID_DATE)
					begin = provider.getCreationDate();
				if (provider.getLastDataDate() > DEVICE_VALID_DATE)
				{
					if (provider.getLastDataDate() > end)
						end = provider.getLastDataDate();
				}
				if (provider.getFirstDataDate() > DEVICE_VALID_DATE)
				{
					if (begin > provider.getFirstDataDate())
						begin = provider.getFirstDataDate();
				}
				if (provider.getRetrievalDate() != DateTime.MaxValue)
				{
					if (provider.getRetrievalDate() > end)
						end = provider.getRetrievalDate();
				}
			}
			return new Doublet<DateTime, DateTime>(begin, end);
		}

		/// <summary>
		/// Retrieval and creation dates match inclusive at both ends, but data dates exclude the
		/// end.
		/// </summary>
		public static bool acceptInDates(ISavedInfos dp1, DateTime begin, DateTime end)
		{
			if (dp1 == null)
				return false;
			if (dp1.getRetrievalDate() > DEVICE_VALID_DATE && dp1.getRetrievalDate() >= begin && dp1.getRetrievalDate() <= end)
				return true;
			if (dp1.getCreationDate() > DEVICE_VALID_DATE && dp1.getCreationDate() >= begin && dp1.getCreationDate() <= end)
				return true;
			if (dp1.getFirstDataDate() >= begin && dp1.getFirstDataDate() < end)
				return true;
			if (dp1.getLastDataDate() >= begin && dp1.getLastDataDate() < end)
				return true;
			return false;
		}

		/// <summary>
		/// Test if both configurations can be considered of the same retrieval
		/// </summary>
		/// <param name="dp1"></param>
		/// <param name="dp2"></param>
		/// <returns></returns>
		public static bool canBeSameRetrieval(ISavedInfos dp1, ISavedInfos dp2)
		{
			if (dp1 == null || dp2 == null) return false;
			if (dp1.getRetrievalDate() > DEVICE_VALID_DATE)
			{
				// Dates within 5 seconds of each other count as the same retrieval.
				if (Math.Abs((dp1.getRetrievalDate() - dp2.getRetrievalDate()).TotalSeconds) < 5)
					return true;
			}
			if (dp1.getCreationDate() > DEVICE_VALID_DATE)
			{
				if (Math.Abs((dp1.getCreationDate() - dp2.getCreationDate()).TotalSeconds) < 5)
					return true;
			}
			if (dp1.getFirstDataDate() >= dp2.getFirstDataDate() && dp1.getFirstDataDate() < dp2.getLastDataDate())
				return true;
			if (dp2.getFirstDataDate() >= dp1.getFirstDataDate() && dp2.getFirstDataDate() < dp1.getLastDataDate())
				return true;
			if (dp1.getRetrievalDate() > DEVICE_VALID_DATE && dp1.getRetrievalDate() >= dp2.getFirstDataDate() && dp1.getRetrievalDate() < dp2.getLastDataDate())
				return true;
			if (dp2.getRetrievalDate() > DEVICE_VALID_DATE && dp2.getRetrievalDate() >= dp1.getFirstDataDate() && dp2.getRetrievalDate() < dp1.getLastDataDate())
				return true;
			if (dp1.getCreationDate() > DEVICE_VALID_DATE && dp1.getCreationDate() >= dp2.getFirstDataDate() && dp1.getCreationDate() < dp2.getLastDataDate())
				return true;
			if (dp2.getCreationDate() > DEVICE_VALID_DATE && dp2.getCreationDate() >= dp1.getFirstDataDate() && dp2.getCreationDate() < dp1.getLastDataDate())
				return true;
			return false;
		}

		/// <summary>
		/// A missing or absent file also counts as needing removal, not only the forced flag.
		/// </summary>
		public virtual bool needsRemoval()
		{
			return _forceRemove || string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath);
		}

		public void setForceRemove(bool value)
		{
			_forceRemove = value;
		}

		public override bool isArchived()
		{
			// Requires a parent; this throws when the parent is null.
			return _parent.isArchived();
		}

		public override ISavedInfos setArchived(bool archive)
		{
			if (isArchived() != archive && _parent is SavedFilesDirectory)
				((SavedFilesDirectory)_parent).archive(this, archive);
			return this;
		}

		/// <summary>
		/// Passing null deletes the file. Errors are swallowed, and a missing source file leaves
		/// the object unchanged.
		/// </summary>
		public BaseDataFileInfo moveTo(string newFilePath)
		{
			try
			{
				if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
				{
					return this;
				}
				if (newFilePath == null)
				{
					// delete
					File.Delete(_filePath);
					_filePath = null;
					setDirty(true);

					if(_parent is SavedFilesDirectory)
						((SavedFilesDirectory) _parent).updateList(false, false, false);
				}
				else
				{
					// A bare file name is placed in the current file's folder.
					if (string.IsNullOrEmpty(Path.GetDirectoryName(newFilePath)))
					{
						newFilePath = Path.Combine(Path.GetDirectoryName(_filePath), newFilePath);
					}
					File.Move(_filePath, newFilePath);
					setFilePath(newFilePath);
					setDirty(true);
				}
			}
			catch(Exception ex)
			{ }
			return this;
		}

		/// <summary>
		/// Returns the file name of the saved data or file
		/// </summary>
		/// <returns></returns>
		public string getFileName()
		{
			return _fileName;
		}

		/// <summary>
		/// Returns the file path of the saved data or file
		/// </summary>
		/// <returns></returns>
		public string getFilePath()
		{
			return _filePath;
		}
		/// <summary>
		/// A directory path keeps the current file name; any other path also replaces the stored
		/// file name.
		/// </summary>
		public BaseDataFileInfo setFilePath(string path)
		{
			if (Directory.Exists(path))
				path = Path.Combine(path, _fileName);
			else _fileName = Path.GetFileName(path);
			_filePath = path;
			return this;
		}
		/// <summary>
		/// Sets the retrieval date of the file
		/// </summary>
		/// <returns></returns>
		public BaseDataFileInfo setRetrievalDate(DateTime dt)
		{
			if (dt != _retrievalDate)
			{
				_retrievalDate = dt;
				_isDirty = true;
			}
			return this;
		}
		public BaseDataFileInfo setCreationDate(DateTime dt)
		{
			if (dt != _creationDate)
			{
				_creationDate = dt;
				_isDirty = true;
			}
			return this;
		}

		/// <summary>
		/// Returns the last file write datetime of the file
		/// </summary>
		public DateTime getFileLastWrite()
		{
			return _fileLastWrite;
		}

		public abstract bool needsUpdate();
		public abstract bool update();
		/// <summary>
		/// Returns the data provider, results will be base on the Data Type chosen
		/// </summary>
		/// <returns></returns>
		public abstract IDataProvider getDataProvider(bool allowCalculate);
		/// <summary>
		/// Returns the device configuration (maybe should gives same config as the first data provider)
		/// </summary>
		/// <returns></returns>
		public abstract IJIDevice getDeviceConfig(bool allowCalculate);
	}
}
