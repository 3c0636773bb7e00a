using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.model.savedfiles
{
	/// <summary>
	/// Keeps the saved files of every device: one SavedFilesDirectory per device folder of the
	/// saved-data folder (DeviceUtilities.getSavedSensorsDataPath), saves configurations, data
	/// files, filters and extra files there, and lists them by device, by named device or by name.
	/// </summary>
	public class SavedFilesManager
	{
		public static readonly SavedFilesManager DEFAULT = new SavedFilesManager();

		public const string EXTRA_EXT = ".extra";

		/// <summary>
		/// Shows a device in the UI and closes it again, used by doTestConfigChanges.
		/// </summary>
		public interface IShowDeviceHelper
		{
			void ShowAndCloseDevice(IJIDevice device);
		}

		/// <summary>
		/// Progress of a doTestConfigChanges run; setting _ended stops it.
		/// </summary>
		public class TestEventChangeInfos
		{
			public bool _ended;
			public int _testConfigAll;
			public int _testConfigDones;
			public int _testConfigChanges;
			public int _testConfigNotLoaded;
			public StringBuilder _testConfigInfos = new StringBuilder();
		}

		/// <summary>
		/// Raised with the serial number of the device whose files were saved.
		/// </summary>
		public event EventHandler<GEventArgs2<string, Object>> SomethingSaved;

		/// <summary>
		/// Raised by doTestConfigChanges after each configuration; the sender is a
		/// Doublet of the run infos and the configuration tested (null at the end).
		/// </summary>
		public event EventHandler<MessageEventArgs> TestConfigChanged;

		private string _root;
		private Dictionary<string, SavedFilesDirectory> _directories;
		private bool _warmUpStarted;
		private volatile bool _warmUpDone;

		/// <summary>
		/// The device folders, read again when the saved-data folder changed.
		/// </summary>
		public List<SavedFilesDirectory> getDirectories()
		{
			lock (this)
			{
				string root = DeviceUtilities.getSavedSensorsDataPath();
				if (_directories == null || root != _root)
				{
					_root = root;
					_directories = new Dictionary<string, SavedFilesDirectory>(StringComparer.OrdinalIgnoreCase);
					if (Directory.Exists(root))
					{
						foreach (string dir in Directory.GetDirectories(root))
						{
							_directories[Path.GetFullPath(dir)] = new SavedFilesDirectory(this, dir, null);
						}
					}
				}
				return new List<SavedFilesDirectory>(_directories.Values);
			}
		}

		/// <summary>
		/// The directory (device folder or archive folder) or saved file at path; a device folder
		/// of the saved-data folder not known yet is added. Null when nothing is found.
		/// </summary>
		public ISavedInfos findByPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			if (File.Exists(path))
			{
				SavedFilesDirectory dir = findByPath(Path.GetDirectoryName(path)) as SavedFilesDirectory;
				return dir == null ? null : dir.findFile(Path.GetFileName(path));
			}
			if (string.Equals(Path.GetFileName(path), SavedFilesDirectory.ARC_DIR, StringComparison.OrdinalIgnoreCase))
			{
				SavedFilesDirectory dir = findByPath(Path.GetDirectoryName(path)) as SavedFilesDirectory;
				return dir == null ? null : dir.getArchive(false);
			}
			getDirectories();
			lock (this)
			{
				SavedFilesDirectory res;
				if (!_directories.TryGetValue(path, out res) && Directory.Exists(path)
					&& string.Equals(Path.GetDirectoryName(path), Path.GetFullPath(_root).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
				{
					res = new SavedFilesDirectory(this, path, null);
					_directories[path] = res;
				}
				return res;
			}
		}

		/// <summary>
		/// The device folder at path, created when missing.
		/// </summary>
		protected SavedFilesDirectory getDirectory(string path)
		{
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			SavedFilesDirectory dir = findByPath(path) as SavedFilesDirectory;
			if (dir == null)
			{
				// A folder outside the saved-data folder is handled on its own.
				dir = new SavedFilesDirectory(this, path, null);
			}
			return dir.updateList(false, false, false);
		}

		/// <summary>
		/// The device folders of a serial number, newest first (by last write).
		/// </summary>
		public List<SavedFilesDirectory> getDirectories(string sn)
		{
			List<SavedFilesDirectory> res = new List<SavedFilesDirectory>();
			if (string.IsNullOrEmpty(sn))
				return res;
			foreach (SavedFilesDirectory dir in getDirectories())
			{
				// a folder removed since it was listed holds nothing more and takes nothing
				if (string.Equals(dir.getDeviceSn(), sn, StringComparison.OrdinalIgnoreCase) && Directory.Exists(dir.getFilePath()))
					res.Add(dir);
			}
			res.Sort((a, b) => Directory.GetLastWriteTime(b.getFilePath()).CompareTo(Directory.GetLastWriteTime(a.getFilePath())));
			return res;
		}

		/// <summary>
		/// The folder to save files of a serial number in: its newest folder, or a new folder named
		/// after the serial number.
		/// </summary>
		protected SavedFilesDirectory getDirectoryForSn(string sn)
		{
			List<SavedFilesDirectory> dirs = getDirectories(sn);
			if (dirs.Count > 0)
				return dirs[0].updateList(false, false, false);
			return getDirectory(Path.Combine(DeviceUtilities.getSavedSensorsDataPath(), DeviceUtilities.getNormalizedPathString(sn)));
		}

		internal void onSomethingSaved(string sn, Object what)
		{
			SomethingSaved?.Invoke(this, new GEventArgs2<string, Object>(sn, what));
		}

		/// <summary>
		/// Reads every folder once in the background; isWarmUpDone tells when it is over.
		/// </summary>
		public void startWarmUp()
		{
			lock (this)
			{
				if (_warmUpStarted)
					return;
				_warmUpStarted = true;
			}
			Thread th = new Thread(() =>
			{
				try
				{
					foreach (SavedFilesDirectory dir in getDirectories())
						dir.updateList(true, false, false);
				}
				catch (Exception e)
				{
					Trace.TraceWarning("SavedFilesManager warm up : {0}", e);
				}
				_warmUpDone = true;
			});
			th.Name = "SavedFilesManager warm up";
			th.IsBackground = true;
			th.Start();
		}

		public bool isWarmUpDone()
		{
			startWarmUp();
			return _warmUpDone;
		}

		/// <summary>
		/// Saved infos by serial number, each a DeviceSavedInfos gathering the files of all the
		/// folders of that serial number; their archive folders too unless withArchive is false (the
		/// device list hands null to show the archived files).
		/// </summary>
		public Dictionary<string, ISavedInfos> getDevicesBySn(bool? withArchive)
		{
			Dictionary<string, ISavedInfos> res = new Dictionary<string, ISavedInfos>(StringComparer.OrdinalIgnoreCase);
			foreach (SavedFilesDirectory dir in getDirectories())
			{
				dir.updateList(false, false, false);
				addTo(res, dir);
				if (withArchive != false)
				{
					SavedFilesDirectory arc = dir.getArchive(false);
					if (arc != null)
						addTo(res, arc.updateList(false, false, false));
				}
			}
			foreach (ISavedInfos device in res.Values)
			{
				((DeviceSavedInfos)device).updateUselessConfigFiles(false);
				((DeviceSavedInfos)device).updateUselessDataFiles(false);
			}
			return res;
		}

		private static void addTo(Dictionary<string, ISavedInfos> res, SavedFilesDirectory dir)
		{
			foreach (ConfigFileInfo config in dir.getConfigurations())
				getDevice(res, string.IsNullOrEmpty(config.getDeviceSn()) ? dir.getDeviceSn() : config.getDeviceSn()).Add(config);
			foreach (DataFileInfo data in dir.getDataFiles())
				getDevice(res, string.IsNullOrEmpty(data.getDeviceSn()) ? dir.getDeviceSn() : data.getDeviceSn()).Add(data);
			foreach (UserFilterFileInfo filter in dir.getFilters())
				getDevice(res, dir.getDeviceSn()).Add(filter);
		}

		private static DeviceSavedInfos getDevice(Dictionary<string, ISavedInfos> res, string sn)
		{
			ISavedInfos device;
			if (!res.TryGetValue(sn, out device))
			{
				device = new DeviceSavedInfos(sn);
				res[sn] = device;
			}
			return (DeviceSavedInfos)device;
		}

		/// <summary>
		/// The named devices (a serial number over the periods it kept one name), keyed by
		/// "&lt;sn&gt; &lt;name&gt;".
		/// </summary>
		public Dictionary<string, ISavedInfos> getNamedDevices(bool? withArchive)
		{
			Dictionary<string, ISavedInfos> res = new Dictionary<string, ISavedInfos>();
			foreach (ISavedInfos device in getDevicesBySn(withArchive).Values)
			{
				foreach (NamedDeviceInfos named in ((DeviceSavedInfos)device).getNamedDevices())
					res[named.getDeviceSn() + " " + named.getDeviceName()] = named;
			}
			return res;
		}

		/// <summary>
		/// The named devices grouped by name, whatever their serial number, keyed by name (case is
		/// ignored). A device named after its serial number, or not named, is kept under its serial
		/// number only when withUnnamed is set.
		/// </summary>
		public Dictionary<string, ISavedInfos> getNameOnlyDevices(bool withUnnamed, bool? withArchive)
		{
			Dictionary<string, ISavedInfos> res = new Dictionary<string, ISavedInfos>(StringComparer.InvariantCultureIgnoreCase);
			foreach (ISavedInfos info in getNamedDevices(withArchive).Values)
			{
				NamedDeviceInfos named = (NamedDeviceInfos)info;
				string name = named.getDeviceName();
				if (string.IsNullOrEmpty(name) || name == named.getDeviceSn())
				{
					if (!withUnnamed)
						continue;
					name = named.getDeviceSn();
				}
				ISavedInfos known;
				if (res.TryGetValue(name, out known))
					((NameOnlyDevice)known).getInnerDevices().Add(named);
				else
					res[name] = new NameOnlyDevice(name, named);
			}
			return res;
		}

		public ConfigFileInfo saveConfig(IJIDevice device, DateTime? date)
		{
			return saveConfig(device, date, false, false, null);
		}

		/// <summary>
		/// Saves the configuration of a device as "yyyyMMddHHmmss.iaz" in its device folder.
		/// </summary>
		/// <param name="date">the retrieval date of the configuration, now when null</param>
		/// <param name="isRetrieval">the configuration dates a retrieval of data: it is always
		/// written, with that date</param>
		/// <param name="force">written even when the same as the last one saved</param>
		/// <param name="original">the file itself, written as it is instead of being built from
		/// the device</param>
		/// <returns>the saved configuration (the last one when nothing had to be written), null
		/// for a device that is not a real one</returns>
		public ConfigFileInfo saveConfig(IJIDevice device, DateTime? date, bool isRetrieval, bool force, MemoryFile original = null)
		{
			if (device == null || !device.IsRealDevice())
				return null;
			SavedFilesDirectory dir = getDirectory(DeviceUtilities.getDevicePath(device));
			DateTime when = date ?? DateTime.Now;
			if (!isRetrieval && !force)
			{
				ConfigFileInfo last = getLastConfig(dir);
				if (last != null && last.getHashValue() == DeviceUtilities.getHash(device))
					return last;
			}
			string path = Path.Combine(dir.getFilePath(), when.ToString("yyyyMMddHHmmss") + ".iaz");
			if (original != null && original.getContent() != null && original.getContent().Length > 0)
				File.WriteAllBytes(path, original.getContent());
			else
				DeviceUtilities.WriteDevice(device, path);
			if (!File.Exists(path))
				return null;
			ConfigFileInfo info = new ConfigFileInfo(path);
			info.updateParent(dir);
			info.updateFromDevice(device);
			if (date.HasValue)
				info.setRetrievalDate(when);
			dir.add(info);
			onSomethingSaved(device.getDeviceId(), info);
			return info;
		}

		/// <summary>
		/// Saves configuration zips (such as m_cfg_*.zip from a remote server) of a serial number.
		/// </summary>
		/// <param name="device">the device to read the zips into, a new one when null</param>
		/// <returns>the last configuration saved, null when none could be read</returns>
		public ConfigFileInfo saveConfig(MemoryFile[] files, string sn, IJIDevice device, DateTime? date, bool force)
		{
			ConfigFileInfo res = null;
			if (files == null)
				return null;
			foreach (MemoryFile mf in files)
			{
				if (mf == null || mf.getContent() == null || mf.getContent().Length == 0)
					continue;
				List<MemoryFile> content = DeviceUtilities.getZipContent(new MemoryStream(mf.getContent()));
				IJIDevice read = DeviceUtilities.ReadDeviceFromZip(content, mf.getFullName(), device ?? DeviceUtilities.CreateDevice(sn), false);
				if (read != null)
				{
					ConfigFileInfo info = saveConfig(read, date, true, force);
					if (info != null)
						res = info;
				}
			}
			return res;
		}

		private static ConfigFileInfo getLastConfig(SavedFilesDirectory dir)
		{
			ConfigFileInfo last = null;
			foreach (ConfigFileInfo config in dir.getConfigurations())
			{
				if (!config.isInvalid() && (last == null || config.getRetrievalDate() > last.getRetrievalDate()))
					last = config;
			}
			return last;
		}

		/// <summary>
		/// The newest readable configuration of a serial number retrieved since a date.
		/// </summary>
		public ConfigFileInfo getLastGoodConfigFile(string sn, DateTime since)
		{
			List<ConfigFileInfo> configs = new List<ConfigFileInfo>();
			foreach (SavedFilesDirectory dir in getDirectories(sn))
				configs.AddRange(dir.updateList(false, false, false).getConfigurations());
			configs.Sort((a, b) => b.getRetrievalDate().CompareTo(a.getRetrievalDate()));
			foreach (ConfigFileInfo config in configs)
			{
				if (config.getRetrievalDate() < since)
					break;
				if (!config.isInvalid() && config.getDeviceConfig(true) != null)
					return config;
			}
			return null;
		}

		public IJIDevice getLastGoodConfig(string sn, DateTime since)
		{
			ConfigFileInfo config = getLastGoodConfigFile(sn, since);
			return config == null ? null : config.getDeviceConfig(true);
		}

		public DataFileInfo[] saveData(MemoryFile[] files, string sn)
		{
			return saveData(files, sn, null);
		}

		/// <summary>
		/// Saves data files in the newest folder of a serial number. A file the same as one already
		/// there is not written again; a different file under a name already taken gets a numbered
		/// name.
		/// </summary>
		public DataFileInfo[] saveData(MemoryFile[] files, string sn, DateTime? retrievalDate)
		{
			return saveData(files, sn, retrievalDate, false, false);
		}

		/// <summary>
		/// As saveData, but a file already saved in any folder of the serial number (archive
		/// included) is not saved again: its saved file is returned instead.
		/// </summary>
		public DataFileInfo[] saveDataExcludingExisting(MemoryFile[] files, string sn, DateTime? retrievalDate)
		{
			return saveData(files, sn, retrievalDate, true, false);
		}

		/// <summary>
		/// The saved data files of a retrieval: files with content are saved as by
		/// saveDataExcludingExisting, files without content (not downloaded again) are looked up
		/// among the saved ones by name.
		/// </summary>
		public DataFileInfo[] resolveRetrievedDataFileInfos(MemoryFile[] files, string sn, DateTime? retrievalDate)
		{
			return saveData(files, sn, retrievalDate, true, true);
		}

		protected DataFileInfo[] saveData(MemoryFile[] files, string sn, DateTime? retrievalDate, bool searchAll, bool resolveEmpty)
		{
			List<DataFileInfo> res = new List<DataFileInfo>();
			if (files == null || string.IsNullOrEmpty(sn))
				return res.ToArray();
			SavedFilesDirectory dir = getDirectoryForSn(sn);
			List<DataFileInfo> saved = new List<DataFileInfo>();
			if (searchAll)
			{
				foreach (SavedFilesDirectory d in getDirectories(sn))
				{
					saved.AddRange(d.updateList(false, false, false).getDataFiles());
					SavedFilesDirectory arc = d.getArchive(false);
					if (arc != null)
						saved.AddRange(arc.getDataFiles());
				}
			}
			else
			{
				saved.AddRange(dir.getDataFiles());
			}
			bool written = false;
			foreach (MemoryFile mf in files)
			{
				if (mf == null || string.IsNullOrEmpty(mf.getFileNameOnly()))
					continue;
				string name = mf.getFileNameOnly();
				bool hasContent = mf.getContent() != null && mf.getContent().Length > 0;
				if (!hasContent && !resolveEmpty)
					continue;
				DataFileInfo found = null;
				foreach (DataFileInfo info in saved)
				{
					if (string.Equals(info.getFileName(), name, StringComparison.OrdinalIgnoreCase)
						&& (!hasContent || sameContent(info.getFilePath(), mf.getContent())))
					{
						found = info;
						break;
					}
				}
				if (found == null && hasContent)
				{
					string path = Path.Combine(dir.getFilePath(), name);
					for (int i = 1; File.Exists(path); i++)
						path = Path.Combine(dir.getFilePath(), Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
					found = new DataFileInfo(path, mf, retrievalDate);
					found.updateParent(dir);
					found.update();
					dir.add(found);
					saved.Add(found);
					written = true;
				}
				if (found != null && !res.Contains(found))
					res.Add(found);
			}
			if (written)
				onSomethingSaved(sn, dir);
			return res.ToArray();
		}

		private static bool sameContent(string path, byte[] content)
		{
			try
			{
				if (new FileInfo(path).Length != content.Length)
					return false;
				return !ByteUtilities.BytesAreDifferent(File.ReadAllBytes(path), content);
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// Saves a user filter as "&lt;id&gt;.filter" in the newest folder of the serial number, or of
		/// the filter's reference device when sn is null. Null when no device is known.
		/// </summary>
		public UserFilterFileInfo saveFilter(UserFilter filter, string sn)
		{
			if (filter == null)
				return null;
			if (string.IsNullOrEmpty(sn) && filter.ReferenceDevice != null)
				sn = filter.ReferenceDevice.findFirstDeviceSn();
			if (string.IsNullOrEmpty(sn))
				return null;
			SavedFilesDirectory dir = getDirectoryForSn(sn);
			string path = Path.Combine(dir.getFilePath(), filter.Id + SavedFilesDirectory.FILTER_EXT);
			filter.writeToFile(path);
			UserFilterFileInfo info = new UserFilterFileInfo(path, filter);
			info.updateParent(dir);
			info.update();
			dir.add(info);
			onSomethingSaved(sn, info);
			return info;
		}

		public bool hasFilter(UserFilter filter)
		{
			return hasFilter(filter, null);
		}

		/// <summary>
		/// Whether the filter (same id) is saved for the serial number, or for any device when sn
		/// is null.
		/// </summary>
		public bool hasFilter(UserFilter filter, string sn)
		{
			if (filter == null)
				return false;
			string fileName = filter.Id + SavedFilesDirectory.FILTER_EXT;
			foreach (SavedFilesDirectory dir in string.IsNullOrEmpty(sn) ? getDirectories() : getDirectories(sn))
			{
				if (dir.updateList(false, false, false).findFile(fileName) != null)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The files of a serial number's folders matching a pattern (such as "*.echo").
		/// </summary>
		public string[] getFiles(string sn, string pattern, bool withArchive)
		{
			List<string> res = new List<string>();
			foreach (SavedFilesDirectory dir in getDirectories(sn))
			{
				if (Directory.Exists(dir.getFilePath()))
					res.AddRange(Directory.GetFiles(dir.getFilePath(), pattern));
				string arc = Path.Combine(dir.getFilePath(), SavedFilesDirectory.ARC_DIR);
				if (withArchive && Directory.Exists(arc))
					res.AddRange(Directory.GetFiles(arc, pattern));
			}
			return res.ToArray();
		}

		private string findFile(string name, string sn)
		{
			string res = null;
			foreach (string path in getFiles(sn, name, false))
			{
				if (res == null || File.GetLastWriteTime(path) > File.GetLastWriteTime(res))
					res = path;
			}
			return res;
		}

		/// <summary>
		/// Whether a file of that name was written for the serial number since a date.
		/// </summary>
		public bool hasFile(string name, string sn, DateTime since)
		{
			string path = findFile(name, sn);
			return path != null && File.GetLastWriteTime(path) >= since;
		}

		public string readFileText(string name, string sn)
		{
			string path = findFile(name, sn);
			return path == null ? null : File.ReadAllText(path, Encoding.UTF8);
		}

		/// <summary>
		/// Writes a text file in the newest folder of the serial number.
		/// </summary>
		public string saveFile(string name, string text, string sn)
		{
			SavedFilesDirectory dir = getDirectoryForSn(sn);
			string path = Path.Combine(dir.getFilePath(), name);
			File.WriteAllText(path, text, Encoding.UTF8);
			return path;
		}

		/// <summary>
		/// Saves any object (with its type) as "&lt;name&gt;.extra" in the folder of the serial number.
		/// </summary>
		public string saveExtra(string name, object values, string sn)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.TypeNameHandling = TypeNameHandling.All;
			return saveFile(name + EXTRA_EXT, JsonConvert.SerializeObject(values, typeof(object), settings), sn);
		}

		/// <summary>
		/// The objects saved by saveExtra under names matching a pattern, oldest first.
		/// </summary>
		public List<object> loadExtras(string pattern, string sn)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.TypeNameHandling = TypeNameHandling.All;
			string[] files = getFiles(sn, pattern + EXTRA_EXT, false);
			Array.Sort(files, (a, b) => File.GetLastWriteTime(a).CompareTo(File.GetLastWriteTime(b)));
			List<object> res = new List<object>();
			foreach (string path in files)
			{
				try
				{
					res.Add(JsonConvert.DeserializeObject(File.ReadAllText(path, Encoding.UTF8), settings));
				}
				catch (Exception e)
				{
					Trace.TraceWarning("loadExtras {0} : {1}", path, e.Message);
				}
			}
			return res;
		}

		/// <summary>
		/// Rescans a device folder whose files were changed from outside.
		/// </summary>
		public void updatePath(string path)
		{
			SavedFilesDirectory dir = findByPath(path) as SavedFilesDirectory;
			if (dir != null)
				dir.updateList(true, false, true);
		}

		/// <summary>
		/// Loads each saved configuration and checks whether sending it back unchanged would change
		/// files on the device; the two sets of files of each changed one are written under
		/// "iji_changed" in the temp folder, and listed in infos._testConfigInfos (HTML).
		/// </summary>
		/// <param name="toParse">the saved infos whose configurations are tested; all when null</param>
		/// <param name="helper">when set, shows each changed device</param>
		public void doTestConfigChanges(TestEventChangeInfos infos, IEnumerable<ISavedInfos> toParse, IShowDeviceHelper helper)
		{
			List<ConfigFileInfo> configs = new List<ConfigFileInfo>();
			foreach (ISavedInfos saved in toParse ?? getDevicesBySn(false).Values)
			{
				if (saved is ConfigFileInfo)
					configs.Add((ConfigFileInfo)saved);
				else if (saved != null && saved.getConfigurations() != null)
					configs.AddRange(saved.getConfigurations());
			}
			infos._testConfigAll = configs.Count;
			string baseDir = Path.Combine(Path.GetTempPath(), "iji_changed");
			foreach (ConfigFileInfo config in configs)
			{
				if (infos._ended)
					break;
				string message = null;
				IJIDevice device = null;
				try
				{
					device = DeviceUtilities.ReadDevice(config.getDeviceSn(), config.getFilePath(), null, true, true);
				}
				catch (Exception e)
				{
					Trace.TraceWarning("doTestConfigChanges {0} : {1}", config.getFilePath(), e.Message);
				}
				if (device == null)
				{
					infos._testConfigNotLoaded++;
					message = string.Format("<p>Cannot read <a href=\"config:{0}\">{0}</a></p>", config.getFilePath());
				}
				else
				{
					MemoryFile[] changed = device.changedFiles();
					if (changed != null && changed.Length > 0)
					{
						infos._testConfigChanges++;
						string dir = Path.Combine(baseDir, device.getDeviceId() + "_" + Path.GetFileNameWithoutExtension(config.getFilePath()));
						string loadedDir = Path.Combine(dir, "loaded");
						string changedDir = Path.Combine(dir, "changed");
						foreach (MemoryFile mf in changed)
						{
							MemoryFile loaded;
							device.getLoadedFiles().TryGetValue(mf.getAbsoluteName().ToLowerInvariant(), out loaded);
							writeTestFile(loadedDir, mf.getAbsoluteName(), loaded == null ? null : loaded.getContent());
							writeTestFile(changedDir, mf.getAbsoluteName(), mf.getContent());
						}
						message = string.Format("<p><a href=\"config:{0}\">{1}</a> : {2} files changed, <a href=\"winmerge:\"{3}\" \"{4}\"\">compare</a>, <a href=\"file:{5}\">files</a></p>",
							config.getFilePath(), config, changed.Length, loadedDir, changedDir, dir);
						if (helper != null)
							helper.ShowAndCloseDevice(device);
					}
				}
				if (message != null)
					infos._testConfigInfos.Append(message);
				infos._testConfigDones++;
				TestConfigChanged?.Invoke(new Doublet<TestEventChangeInfos, ConfigFileInfo>(infos, config), new MessageEventArgs(TypeMessage.forUser, message));
			}
			infos._ended = true;
			TestConfigChanged?.Invoke(new Doublet<TestEventChangeInfos, ConfigFileInfo>(infos, null), new MessageEventArgs(TypeMessage.forUser, infos._testConfigInfos.ToString()));
		}

		private static void writeTestFile(string dir, string absoluteName, byte[] content)
		{
			string path = Path.Combine(dir, absoluteName.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, content ?? new byte[0]);
		}
	}
}
