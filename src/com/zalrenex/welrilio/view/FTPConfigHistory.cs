/*
 * Keeps a record of configurations pushed to devices over FTP and of the files pulled back from
 * them. FTPConfigHistory is a singleton that holds pending sends per device, the sends already
 * finished, and one FTPDeviceInfos per device serial, all saved to a JSON settings file. Each
 * FTPSentInfos records a timestamp for every status it has reached. A background thread calls
 * verify, which polls each pending send over one FTP connection and retires the completed or stale
 * ones. It then saves and raises FtpConfigApplied. Files already downloaded are indexed separately
 * in an on-disk B+ tree keyed "device/filename".
 */
using BplusDotNet;
using FluentFTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;

namespace com.zalrenex.welrilio.view
{
	/// <summary>
	/// Error entry whose natural order is by descending level, so sorting a list puts the most
	/// severe entries first.
	/// </summary>
	public class FTPConfigError : IComparable<FTPConfigError> {

		public bool _isFtp;
		public int _level;
		public string _message;
		public string _action;
		public string _extraAction;
		public bool _validated;

		public FTPConfigError(int level, bool isFtp, string message, string action, string extraAction)
		{
			this._level = level;
			this._isFtp = isFtp;
			this._message = message;
			this._action = action;
			// Validated is set only when no action was given and the level is below 4. It is
			// decided before the null action becomes "continue".
			if (_action == null && level < 4) _validated = true;
			if (_action == null) _action = "continue";
			_extraAction = extraAction;
		}

		public int CompareTo(FTPConfigError other)
		{
			return other._level.CompareTo(this._level);
		}
	}

	[JsonObject(MemberSerialization = MemberSerialization.Fields)]
	public class FTPDeviceInfos
	{

		/// <summary>
		/// Device serial used as the key in FTPConfigHistory._deviceInfos.
		/// </summary>
		protected string _deviceSn;
		//key is model/part, value is date of data file. key is date of config sent
		protected Dictionary<string, string> _lastDataRetrieved;
		/// <summary>
		/// Names of configurations already fetched from the device, kept without duplicates.
		/// </summary>
		protected List<string> _retrievedConfig;
		/// <summary>
		/// Send history ordered by send time. It can share FTPSentInfos objects with
		/// FTPConfigHistory._sentConfigs.
		/// </summary>
		protected SortedDictionary<DateTime, FTPSentInfos> _lastSentInfos;

		public FTPDeviceInfos()
		{
		}

		public FTPDeviceInfos(string sn)
		{
			this._deviceSn = sn;
		}

		public List<string> RetrievedConfigs {
			get {
				return _retrievedConfig;
			}
		}

		public Dictionary<string, string> LastDataRetrieved {
			get {
				return _lastDataRetrieved;
			}
		}

		public SortedDictionary<DateTime, FTPSentInfos> LastSentInfos
		{
			get
			{
				return _lastSentInfos;
			}
		}

		public string Sn {
			get { return _deviceSn; }
		}

		/// <summary>
		/// Records the file's stamp only when its prefix is new or its stamp is later than the
		/// stored one. It returns false for unparseable names and for stamps equal to or older than
		/// the stored one. Ordinal comparison works because the stamps are fixed-width yyMMddHHmmss
		/// digits, so text order matches time order.
		/// </summary>
		public bool addDataRetrieved(string dataFileName)
		{
			MutableTriplet<string, string, DateTime> head = interpretFileName(dataFileName);
			string oldDate = null;
			if (head != null)
			{
				if (this._lastDataRetrieved == null)
					this._lastDataRetrieved = new Dictionary<string, string>();
				if (!(this._lastDataRetrieved.TryGetValue(head.Key, out oldDate) && string.CompareOrdinal(head.Value, oldDate) <= 0))
				{
					this._lastDataRetrieved[head.Key] = head.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses names of the form "m_&lt;model&gt;_&lt;12 digits&gt;[.ext]" or "a_...". For
		/// example, "m_AB_" followed by 12 digits and ".csv" gives Key "m_AB", Value as the digits,
		/// and the parsed local time as the third item. It returns null when the prefix, separator,
		/// digit count or date check fails.
		/// </summary>
		public MutableTriplet<string, string, DateTime> interpretFileName(string dataFileName)
		{
			bool val0 = dataFileName.StartsWith("m_");
			bool val1 = dataFileName.StartsWith("a_");
			if (val0 || val1)
			{
				// The search starts at index 3, so the underscore of the "m_" or "a_" prefix is
				// skipped.
				int sep = dataFileName.IndexOf('_', 3);
				int end = sep > 0 ? dataFileName.IndexOf('.', sep) : -1;
				if (end < 0)
					end = dataFileName.Length;
				if (sep > 0 && end > 0)
				{
					string model = dataFileName.Substring(0, sep);
					string data = dataFileName.Substring(sep + 1, end - sep - 1);
					if (data.Length == 12 && StringUtilities.isAllDigit(data, 0, 12) > 0)
					{
						DateTime dt;
						if (DateTime.TryParseExact(data, "yyMMddHHmmss",
												 CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt))
							return new MutableTriplet<string, string, DateTime>(model, data, dt);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike addDataRetrieved, this does not modify anything. Names that do not parse count as
		/// not newer, while a device or prefix with no history counts as newer.
		/// </summary>
		public bool isAfterLastData(string dataFileName)
		{
			MutableTriplet<string, string, DateTime> head = interpretFileName(dataFileName);
			if (head == null)
				return false;
			if (this._lastDataRetrieved == null)
				return true;
			string oldDate = null;
			if (this._lastDataRetrieved.TryGetValue(head.Key, out oldDate))
				return string.CompareOrdinal(head.Value, oldDate) > 0;
			return true;
		}

		public bool isData(string dataFileName)
		{
			MutableTriplet<string, string, DateTime> head = interpretFileName(dataFileName);
			return head != null;
		}

		public bool addRetrievedConfig(string config)
		{
			if (this._retrievedConfig == null)
				this._retrievedConfig = new List<string>();
			if (!this._retrievedConfig.Contains(config))
			{
				this._retrievedConfig.Add(config);
				return true;
			}
			return false;
		}

		public bool hasConfig(string config)
		{
			if (this._retrievedConfig != null && this._retrievedConfig.Contains(config))
				return true;
			return false;
		}

		/// <summary>
		/// Sends are keyed by their Sent timestamp. A second entry with exactly the same timestamp
		/// is rejected and the method returns false.
		/// </summary>
		public bool addSentInfos(FTPSentInfos sentInfos)
		{
			if (this._lastSentInfos == null)
				this._lastSentInfos = new SortedDictionary<DateTime, FTPSentInfos>();
			if (!this._lastSentInfos.ContainsKey(sentInfos.SentDate))
			{
				this._lastSentInfos[sentInfos.SentDate] = sentInfos;
				return true;
			}
			return false;
		}
	}

	[JsonObject(MemberSerialization = MemberSerialization.Fields)]
	public class FTPSentInfos
	{
		protected string _master;
		protected string _slave;
		protected string _hash;
		/// <summary>
		/// This initializer covers the parameterless constructor used by JSON deserialization,
		/// since getDate reads _events without a null check.
		/// </summary>
		protected Dictionary<ConfigUpdatingStatus, DateTime> _events = new Dictionary<ConfigUpdatingStatus, DateTime>();
		/// <summary>
		/// The highest status reached so far, by enum value. It starts at the enum's default value.
		/// </summary>
		protected ConfigUpdatingStatus _last;

		public FTPSentInfos()
		{
		}

		public FTPSentInfos(string master, string slave, string hash)
		{
			this._events = new Dictionary<ConfigUpdatingStatus, DateTime>();
			this._master = master;
			this._slave = slave;
			this._hash = hash;
			// Each new send starts with a Sent event stamped with the current time, so SentDate is
			// always set for constructed instances.
			updateStatus(new Doublet<ConfigUpdatingStatus, DateTime>(ConfigUpdatingStatus.Sent, DateTime.Now));
		}

		public string Master
		{
			get { return _master; }
		}

		public string Slave
		{
			get { return _slave; }
		}

		public string Hash
		{
			get { return _hash; }
		}

		public DateTime SentDate
		{
			get { return getDate(ConfigUpdatingStatus.Sent); }
		}

		public DateTime DoneDate
		{
			get { return getDate(ConfigUpdatingStatus.Completed); }
		}

		public DateTime RetrievedDate
		{
			get { return getDate(ConfigUpdatingStatus.Started); }
		}

		public ConfigUpdatingStatus LastStatus
		{
			get { return this._last; }
		}

		/// <summary>
		/// Overwrites the time stored for that status. _last only moves forward, so a lower status
		/// reported later keeps its date but does not lower LastStatus.
		/// </summary>
		public void updateStatus(Doublet<ConfigUpdatingStatus, DateTime> newStatus)
		{
			if (this._events == null)
				this._events = new Dictionary<ConfigUpdatingStatus, DateTime>();
			this._events[newStatus.Key] = newStatus.Value;
			if (newStatus.Key > this._last)
				this._last = newStatus.Key;
		}

		/// <summary>
		/// Returns the latest status with its time, or (Sent, MinValue) when no time is stored for
		/// that status. This is the form passed to FTPConfigController.updateConfigStatus.
		/// </summary>
		public Doublet<ConfigUpdatingStatus, DateTime> status()
		{
			Doublet<ConfigUpdatingStatus, DateTime> ret = new Doublet<ConfigUpdatingStatus, DateTime>(ConfigUpdatingStatus.Sent, DateTime.MinValue);
			if (this._events == null)
				this._events = new Dictionary<ConfigUpdatingStatus, DateTime>();
			DateTime dt;
			if (this._events.TryGetValue(this._last, out dt))
			{
				ret.Key = this._last;
				ret.Value = dt;
			}
			return ret;
		}

		/// <summary>
		/// Returns DateTime.MinValue when the status was never reached.
		/// </summary>
		public DateTime getDate(ConfigUpdatingStatus status)
		{
			DateTime dt;
			if (this._events.TryGetValue(status, out dt))
				return dt;
			return DateTime.MinValue;
		}

	}

	public class FTPConfigHistory
	{
		/// <summary>
		/// Time of the most recent addSentConfig. verifyLoop uses it to poll more often for an hour
		/// afterwards.
		/// </summary>
		protected DateTime _lastSentConfigAddedDate = DateTime.MinValue;
		/// <summary>
		/// Pending sends, one per device, each waiting for completion or expiry in verify.
		/// </summary>
		protected Dictionary<string, FTPSentInfos> _sentConfigs = new Dictionary<string, FTPSentInfos>();
		protected Dictionary<string, FTPDeviceInfos> _deviceInfos = new Dictionary<string, FTPDeviceInfos>();
		/// <summary>
		/// Sends that verify has retired, whether completed or expired after 10 days.
		/// </summary>
		protected List<FTPSentInfos> _olddeviceInfos = new List<FTPSentInfos>();

		protected FTPConfigHistory()
		{
		}

		[JsonIgnore]
		protected BplusTreeBytes _fileTree;
		/// <summary>
		/// Opens the existing tree files lazily. If reopening fails, it creates a fresh tree, which
		/// replaces the old index.
		/// </summary>
		public BplusTreeBytes getFileTree()
		{
			if (this._fileTree == null)
			{
				string fn = System.IO.Path.Combine(LocalDirectory.UserAppDataPath, "ftp_files");
				if (File.Exists(fn + ".btree"))
					try
					{
						this._fileTree = BplusTreeBytes.ReOpen(fn + ".btree", fn + ".btblock");
						return this._fileTree;
					}
					catch (Exception)
					{
					}
				this._fileTree = BplusTreeBytes.Initialize(fn + ".btree", fn + ".btblock", 50
					, CultureInfo.InvariantCulture.LCID);
			}
			return this._fileTree;
		}

		/// <summary>
		/// A match requires the stored 32-bit size at offset 0 to equal size. The same name with a
		/// different size counts as not present.
		/// </summary>
		public bool hasFile(string device, string filename, int size)
		{
			byte[] val = (byte[])getFileTree().Get(device + "/" + filename, null);
			if (val != null && val.Length > 4)
			{
				if (Utilities.getInt32(val, 0) == size)
					return true;
			}
			return false;
		}

		public event EventHandler<GEventArgs<List<KeyValuePair<string, FTPSentInfos>>>> FtpConfigApplied;

		/// <summary>
		/// This writes to _fileTree directly. That works only because hasFile has just called
		/// getFileTree, which creates the tree. With commit false, writes wait for commitFiles.
		/// </summary>
		public void addFile(string device, string filename, int size, DateTime date, bool commit)
		{
			if (!hasFile(device, filename, size))
			{
				byte[] b = new byte[8];// 4 bytes size , 4 bytes date
				Utilities.writeInt32(b, 0, size);
				Utilities.writeInt32(b, 4, ETCU.getEpochFromTime(date));
				this._fileTree[device + "/" + filename] = b;
				if (commit)
					this._fileTree.Commit();
			}
		}

		public void commitFiles()
		{
			if (this._fileTree == null)
				return;
			this._fileTree.Commit();
		}

		//SINGLETON
		private static object _lock = new object();
		/// <summary>
		/// Static initializers run in textual order, so _lock already exists when Load takes it
		/// here.
		/// </summary>
		private static FTPConfigHistory _instance = new FTPConfigHistory().Load();
		public static FTPConfigHistory Instance {
			get { return FTPConfigHistory._instance; }
		}

		//LOAD SERIALIZED
		public FTPConfigHistory Load()
		{
			lock (_lock)
			{
				try
				{
					string path = Path.Combine(SettingsLoaderSaver.getBasePath(), SettingsLoaderSaver.GetSettingName(this)) + ".jsc";
					JsonSerializerSettings settings = new JsonSerializerSettings();
					settings.TypeNameHandling = TypeNameHandling.Auto;
					// Preserving references keeps one FTPSentInfos shared between SentConfigs and
					// the device history after a reload. verify relies on that sharing for its
					// identity check and its status updates.
					settings.PreserveReferencesHandling = PreserveReferencesHandling.All;
					settings.MissingMemberHandling = MissingMemberHandling.Ignore;
					FTPConfigHistory res = null;
					using (JsonTextReader file = new JsonTextReader(new StreamReader(path)))
					{
						res = JsonSerializer.Create(settings).Deserialize<FTPConfigHistory>(file);
					}
					if (res != null)
					{
						this._deviceInfos = res.DeviceInfos;
						this._lastSentConfigAddedDate = res._lastSentConfigAddedDate;
						this._sentConfigs = res._sentConfigs;
					}
					return res;
				}
				catch (Exception) { }
			}
			return this;
		}

		//SAVE SERIALIZED
		public void Save()
		{
			lock (_lock)
			{
				try
				{
					JsonSerializerSettings settings = new JsonSerializerSettings();
					settings.TypeNameHandling = TypeNameHandling.Auto;
					settings.PreserveReferencesHandling = PreserveReferencesHandling.All;
					using (TextWriter txtFile = new StreamWriter(Path.Combine(SettingsLoaderSaver.getBasePath(), SettingsLoaderSaver.GetSettingName(this)) + ".jsc"))
					{
						JsonSerializer.Create(settings).Serialize(txtFile, this);
					}
				}
				catch { }
			}
		}

		public Dictionary<string, FTPSentInfos> SentConfigs
		{
			get { return _sentConfigs; }
			set { _sentConfigs = value; }
		}

		/// <summary>
		/// Without a master, the device is stored as Master and Slave is null. With a master, the
		/// device becomes Slave. Any pending send for the device is replaced, and the change is
		/// saved at once.
		/// </summary>
		public void addSentConfig(string device, string master, string hash)
		{
			lock (_lock)
			{
				string sn = device;
				this._sentConfigs[sn] = new FTPSentInfos(master == null ? device : master, master == null ? null : device, hash);
				if (!this._deviceInfos.ContainsKey(sn))
					this._deviceInfos[sn] = new FTPDeviceInfos(sn);
				this._deviceInfos[sn].addSentInfos(this._sentConfigs[sn]);
				_lastSentConfigAddedDate = DateTime.Now;
				Save();
			}
		}

		public bool addDataRetrieved(string sn, string dataFileName)
		{
			if (!this._deviceInfos.ContainsKey(sn))
				this._deviceInfos[sn] = new FTPDeviceInfos(sn);
			return this._deviceInfos[sn].addDataRetrieved(dataFileName);
		}

		public bool isAfterLastData(string sn, string dataFileName)
		{
			if (!this._deviceInfos.ContainsKey(sn))
				return true;
			return this._deviceInfos[sn].isAfterLastData(dataFileName);
		}

		/// <summary>
		/// Has the side effect of creating an empty device entry for unknown serials, while
		/// isAfterLastData does not.
		/// </summary>
		public bool hasConfig(string sn, string configName)
		{
			if (!this._deviceInfos.ContainsKey(sn))
				this._deviceInfos[sn] = new FTPDeviceInfos(sn);
			return this._deviceInfos[sn].hasConfig(configName);
		}

		public bool addConfigRetrieved(string sn, string configName)
		{
			if (!this._deviceInfos.ContainsKey(sn))
				this._deviceInfos[sn] = new FTPDeviceInfos(sn);
			return this._deviceInfos[sn].addRetrievedConfig(configName);
		}

		public Dictionary<string, FTPDeviceInfos> DeviceInfos
		{
			get { return _deviceInfos; }
			set { _deviceInfos = value; }
		}

		public List<FTPSentInfos> OldSentInfos
		{
			get { return _olddeviceInfos; }
			set { _olddeviceInfos = value; }
		}

		public bool hasPendingUpdates()
		{
			if (Settings.Instance.HasFtpConfigured && SentConfigs.Count > 0)
				return true;
			return false;
		}

		private object verifyLock = new object();
		private Thread _verifyThread;
		private bool _cancel = false;

		/// <summary>
		/// Starts at most one polling thread. _verifyThread is cleared when the loop exits, so the
		/// method can launch it again afterwards.
		/// </summary>
		public void LaunchRetrievalAsync()
		{
			if (this._verifyThread != null) return;
			this._cancel = false;
			this._verifyThread = new Thread(verifyLoop);
			this._verifyThread.IsBackground = true;
			this._verifyThread.Name = "FTPConfig History verify";
			this._verifyThread.Priority = ThreadPriority.BelowNormal;
			this._verifyThread.Start();
		}

		void verifyLoop()
		{
			while (!_cancel)
			{
				try
				{
					verify();
					// while a config was sent within the last hour, verify every minute
					// otherwise wait up to 10 minutes before the next verification
					for (int i = 0; i < 10; i++)
					{
						Thread.Sleep(60000);
						if (_lastSentConfigAddedDate.AddHours(1) > DateTime.Now)
							break;
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError("Error on verify FTP Loop {0}", ex);
				}
			}
			_verifyThread = null;
		}


		/// <summary>
		/// verifyLock keeps calls from overlapping, while _lock guards the shared collections. The
		/// while loop always breaks after one pass, so it acts as an if.
		/// </summary>
		public void verify()
		{
			lock (verifyLock)
			{
				List<KeyValuePair<string, FTPSentInfos>> done = new List<KeyValuePair<string, FTPSentInfos>>();
				while (Settings.Instance.HasFtpConfigured)
				{
					if (SentConfigs.Count > 0)
					{
						FtpClient con = null;
						try
						{
							con = FTPService.Instance.getConnection();
							con.Connect();
							Dictionary<string, FTPSentInfos> pending;
							lock (_lock)
								pending = new Dictionary<string, FTPSentInfos>(SentConfigs);
							foreach (var it in pending)
							{
								Doublet<ConfigUpdatingStatus, DateTime> status = FTPConfigController.updateConfigStatus(con, Settings.Instance.FtpDirectory, it.Key, it.Value.Master, it.Value.Hash, it.Value.status());
								it.Value.updateStatus(status);
								// An entry is retired once the device reports Completed, or once
								// 10 days have passed since it was sent.
								if (it.Value.LastStatus == ConfigUpdatingStatus.Completed) done.Add(it);
								else if (it.Value.SentDate.AddDays(10) < DateTime.Now)
									done.Add(it);
							}
						}
						catch (Exception ex)
						{
							Trace.TraceError("Error on verify FTP {0}", ex);
							// Any connection or status error abandons the whole pass. Nothing is
							// retired or saved, and the next loop retries.
							return;
						}
						finally { if (con != null) con.Dispose(); }

						lock (_lock)
							foreach (var it in done)
							{
								_olddeviceInfos.Add(it.Value);
								FTPSentInfos current;
								// Removes the entry only if it is still the same object. A send
								// made again during the pass stays pending.
								if (_sentConfigs.TryGetValue(it.Key, out current) && current == it.Value)
									_sentConfigs.Remove(it.Key);
							}

						Trace.TraceWarning("Verify FTP done : {0}/{1}", done.Count, SentConfigs.Count);
						if (done.Count > 0)
							Save();

						// Listeners receive only the entries retired in this pass. Without a
						// subscriber, the retirement still happens and an error is traced.
						if (FtpConfigApplied != null && done.Count > 0)
							FtpConfigApplied(this, new GEventArgs<List<KeyValuePair<string, FTPSentInfos>>>(done));
						else if (done.Count > 0)
							Trace.TraceError("Problem Verify FTP NO FtpConfigApplied");
					}
					break;
				}
			}
		}
	}
}
