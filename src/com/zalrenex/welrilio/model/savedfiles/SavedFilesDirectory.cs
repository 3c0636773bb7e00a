using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.model.savedfiles
{
	/// <summary>
	/// One folder of saved files: a device folder "&lt;sn&gt; &lt;name&gt;" under the saved-data folder, or
	/// its ARC_DIR subfolder. It lists the configurations (.iaz, and the .iau the edit toggle saves), data files (.bin, .csv) and user
	/// filters it holds, and keeps what was read from them in INFOS_FILE so that files are read
	/// again only when they change.
	/// </summary>
	public class SavedFilesDirectory : BaseSavedInfos
	{
		public const string ARC_DIR = "archived";
		public const string INFOS_FILE = "savedinfos.json";
		public const string FILTER_EXT = ".filter";

		/// <summary>
		/// The content of INFOS_FILE.
		/// </summary>
		protected class Infos
		{
			public List<ConfigFileInfo> configs;
			public List<DataFileInfo> data;
			public List<UserFilterFileInfo> filters;
		}

		protected SavedFilesManager _manager;
		protected List<ConfigFileInfo> _configs;
		protected List<DataFileInfo> _data;
		protected List<UserFilterFileInfo> _filters;
		protected SavedFilesDirectory _archive;

		public SavedFilesDirectory(SavedFilesManager manager, string path, SavedFilesDirectory parent)
		{
			_manager = manager;
			_filePath = path;
			_fileName = Path.GetFileName(path);
			_parent = parent;
			// The folder name starts with the serial number; the archive takes its parent's.
			string name = parent != null ? parent.getFileName() : _fileName;
			int space = name.IndexOf(' ');
			_deviceSn = space > 0 ? name.Substring(0, space) : name;
		}

		public static bool isValidConfigFileName(string name)
		{
			return name != null && (name.EndsWith(".iaz", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".iau", StringComparison.OrdinalIgnoreCase));
		}

		public static bool isValidDataFileName(string name)
		{
			return name != null && (name.EndsWith(".bin", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase));
		}

		public static bool isValidFilterFileName(string name)
		{
			return name != null && name.EndsWith(FILTER_EXT, StringComparison.OrdinalIgnoreCase);
		}

		public string getFilePath()
		{
			return _filePath;
		}

		public string getFileName()
		{
			return _fileName;
		}

		/// <summary>
		/// The archive folder is the one whose parent is a device folder.
		/// </summary>
		public override bool isArchived()
		{
			return _parent is SavedFilesDirectory;
		}

		public override ISavedInfos setArchived(bool isArchived)
		{
			foreach (BaseDataFileInfo info in getAllFiles())
			{
				archive(info, isArchived);
			}
			return this;
		}

		/// <summary>
		/// The ARC_DIR subfolder of a device folder, created on demand when create is set; null for
		/// an archive folder itself.
		/// </summary>
		public SavedFilesDirectory getArchive(bool create)
		{
			if (isArchived())
				return null;
			lock (this)
			{
				if (_archive == null)
				{
					string path = Path.Combine(_filePath, ARC_DIR);
					if (!Directory.Exists(path))
					{
						if (!create)
							return null;
						Directory.CreateDirectory(path);
					}
					_archive = new SavedFilesDirectory(_manager, path, this);
					_archive.updateList(false, false, false);
				}
				return _archive;
			}
		}

		/// <summary>
		/// Moves a file of this folder into the archive folder, or from the archive folder back to
		/// the device folder.
		/// </summary>
		public void archive(BaseDataFileInfo file, bool archive)
		{
			if (file == null || file.isArchived() == archive)
				return;
			SavedFilesDirectory target = archive ? getArchive(true) : _parent as SavedFilesDirectory;
			if (target == null)
				return;
			lock (this)
			{
				remove(file);
				file.moveTo(Path.Combine(target.getFilePath(), file.getFileName()));
			}
			// A failed move leaves the file where it was.
			if (string.Equals(Path.GetDirectoryName(file.getFilePath()), target.getFilePath(), StringComparison.OrdinalIgnoreCase))
				target.add(file);
			else
				add(file);
			writeInfos();
			if (_manager != null)
				_manager.onSomethingSaved(getDeviceSn(), this);
		}

		/// <summary>
		/// Rescans the folder: new files are added, vanished ones dropped, changed ones read again.
		/// </summary>
		/// <param name="withArchive">also rescan the archive folder</param>
		/// <param name="force">forget what was read and read every file again</param>
		/// <param name="notify">tell the manager listeners even when nothing changed (a change is always told)</param>
		public SavedFilesDirectory updateList(bool withArchive, bool force, bool notify)
		{
			bool changed = false;
			lock (this)
			{
				if (_configs == null || force)
					readInfos(force);
				if (Directory.Exists(_filePath))
				{
					HashSet<string> known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					foreach (BaseDataFileInfo info in getAllFiles())
						known.Add(info.getFileName());
					foreach (string file in Directory.GetFiles(_filePath))
					{
						string name = Path.GetFileName(file);
						if (known.Contains(name))
							continue;
						BaseDataFileInfo info = null;
						if (isValidConfigFileName(name))
							info = new ConfigFileInfo(file);
						else if (isValidDataFileName(name))
							info = new DataFileInfo(file);
						else if (isValidFilterFileName(name))
							info = new UserFilterFileInfo(file);
						if (info != null)
						{
							addToLists(info);
							changed = true;
						}
					}
				}
				foreach (BaseDataFileInfo info in getAllFiles())
				{
					if (info.needsRemoval())
					{
						remove(info);
						changed = true;
					}
					else if (info.update() || info.isDirty())
					{
						changed = true;
					}
				}
				if (changed)
					writeInfos();
			}
			if (withArchive)
			{
				SavedFilesDirectory arc = getArchive(false);
				if (arc != null)
					arc.updateList(false, force, false);
			}
			if ((notify || changed) && _manager != null)
				_manager.onSomethingSaved(getDeviceSn(), this);
			return this;
		}

		/// <summary>
		/// Adds a file written in this folder and saves the folder infos.
		/// </summary>
		public BaseDataFileInfo add(BaseDataFileInfo info)
		{
			lock (this)
			{
				if (_configs == null)
					readInfos(false);
				BaseDataFileInfo known = findFile(info.getFileName());
				if (known != null)
					remove(known);
				addToLists(info);
				writeInfos();
			}
			return info;
		}

		public BaseDataFileInfo findFile(string fileName)
		{
			foreach (BaseDataFileInfo info in getAllFiles())
			{
				if (string.Equals(info.getFileName(), fileName, StringComparison.OrdinalIgnoreCase))
					return info;
			}
			return null;
		}

		public List<BaseDataFileInfo> getAllFiles()
		{
			List<BaseDataFileInfo> res = new List<BaseDataFileInfo>();
			lock (this)
			{
				if (_configs == null)
					readInfos(false);
				res.AddRange(_configs);
				res.AddRange(_data);
				res.AddRange(_filters);
			}
			return res;
		}

		protected void addToLists(BaseDataFileInfo info)
		{
			info.updateParent(this);
			if (info is ConfigFileInfo)
				_configs.Add((ConfigFileInfo)info);
			else if (info is DataFileInfo)
				_data.Add((DataFileInfo)info);
			else if (info is UserFilterFileInfo)
				_filters.Add((UserFilterFileInfo)info);
		}

		protected void remove(BaseDataFileInfo info)
		{
			_configs.Remove(info as ConfigFileInfo);
			_data.Remove(info as DataFileInfo);
			_filters.Remove(info as UserFilterFileInfo);
		}

		/// <summary>
		/// Reads INFOS_FILE; a missing or unreadable one (or force) gives empty lists.
		/// </summary>
		protected void readInfos(bool force)
		{
			_configs = new List<ConfigFileInfo>();
			_data = new List<DataFileInfo>();
			_filters = new List<UserFilterFileInfo>();
			string path = Path.Combine(_filePath, INFOS_FILE);
			if (force || !File.Exists(path))
				return;
			try
			{
				Infos infos = JsonConvert.DeserializeObject<Infos>(File.ReadAllText(path, Encoding.UTF8));
				List<BaseDataFileInfo> all = new List<BaseDataFileInfo>();
				if (infos != null && infos.configs != null)
					all.AddRange(infos.configs);
				if (infos != null && infos.data != null)
					all.AddRange(infos.data);
				if (infos != null && infos.filters != null)
					all.AddRange(infos.filters);
				foreach (BaseDataFileInfo info in all)
				{
					if (info == null || string.IsNullOrEmpty(info.getFileName()))
						continue;
					info.setFilePath(Path.Combine(_filePath, info.getFileName()));
					info.setDirty(false);
					addToLists(info);
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning("SavedFilesDirectory cannot read {0} : {1}", path, e.Message);
				_configs.Clear();
				_data.Clear();
				_filters.Clear();
			}
		}

		protected void writeInfos()
		{
			if (!Directory.Exists(_filePath))
				return;
			try
			{
				Infos infos = new Infos();
				lock (this)
				{
					infos.configs = new List<ConfigFileInfo>(_configs);
					infos.data = new List<DataFileInfo>(_data);
					infos.filters = new List<UserFilterFileInfo>(_filters);
				}
				File.WriteAllText(Path.Combine(_filePath, INFOS_FILE), JsonConvert.SerializeObject(infos), Encoding.UTF8);
				foreach (BaseDataFileInfo info in getAllFiles())
					info.setDirty(false);
			}
			catch (Exception e)
			{
				Trace.TraceWarning("SavedFilesDirectory cannot write infos in {0} : {1}", _filePath, e.Message);
			}
		}

		/// <summary>
		/// The name of the newest configuration of the folder.
		/// </summary>
		public override string getDeviceName()
		{
			ConfigFileInfo last = null;
			foreach (ConfigFileInfo config in getConfigurations())
			{
				if (!config.isInvalid() && (last == null || config.getRetrievalDate() > last.getRetrievalDate()))
					last = config;
			}
			return last != null ? last.getDeviceName() : null;
		}

		public override List<ISavedInfos> getChildren()
		{
			return new List<ISavedInfos>(getAllFiles());
		}

		public override List<ConfigFileInfo> getConfigurations()
		{
			lock (this)
			{
				if (_configs == null)
					readInfos(false);
				return new List<ConfigFileInfo>(_configs);
			}
		}

		public override List<DataFileInfo> getDataFiles()
		{
			lock (this)
			{
				if (_configs == null)
					readInfos(false);
				return new List<DataFileInfo>(_data);
			}
		}

		public override List<UserFilterFileInfo> getFilters()
		{
			lock (this)
			{
				if (_configs == null)
					readInfos(false);
				return new List<UserFilterFileInfo>(_filters);
			}
		}

		public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate)
		{
			return DeviceSavedInfos.aggregateDataTypes(this);
		}

		public override string ToString()
		{
			return _filePath;
		}
	}
}
