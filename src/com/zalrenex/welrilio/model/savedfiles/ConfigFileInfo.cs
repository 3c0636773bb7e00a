/*
 * Describes one device configuration file. The device is loaded lazily through
 * DeviceUtilities.ReadDevice and cached. Serial, name, hash, config name, parameter infos and
 * retrieval date are copied from the loaded device, and the file's write time is recorded so a
 * later change on disk forces a re-read. Password-protected files stay locked until the password
 * manager holds a key for this serial and path. A failed read marks the entry invalid only when
 * the file is unlocked, so a locked file can still be read after Unlock.
 */
using com.zalrenex.Encryption;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.zalrenex.welrilio.model.savedfiles
{
	/// <summary>
	/// Contains a reference to a device configuration file
	/// </summary>
	public class ConfigFileInfo : BaseDataFileInfo
	{
		/// <summary>
		/// Holds the device loaded from the file. readFromFile(true) clears it, and getDeviceConfig
		/// refills it on the next call.
		/// </summary>
		[NonSerialized]
		protected IJIDevice _configCache;
		[JsonProperty]
		protected string _deviceName;
		[JsonProperty]
		protected string _hashValue;
		[JsonProperty]
		protected string _configName;
		[JsonProperty]
		protected TemplatedParamsInfos _configInfos;

		/// <summary>
		/// Derived from the serial and the current path, so moving the file changes the key.
		/// </summary>
		[JsonIgnore]
		public string PasswordManagerKey
		{
			get
			{
				return Crypto.GetPasswordManagerKey(_deviceSn, _filePath);
			}
		}

		[JsonIgnore]
		public bool IsPasswordProtected
		{
			get
			{
				// Asks DeviceUtilities about the file on every access; the result is not cached.
				return DeviceUtilities.DeviceHasPasswordProtection(_filePath, _deviceSn);
			}
		}

		/// <summary>
		/// _fileName is set first so that setFilePath, when given a directory, can append a file
		/// name to it.
		/// </summary>
		public ConfigFileInfo(string filePath)
		{
			_fileName = Path.GetFileName(filePath);
			setFilePath(filePath);
		}

		public bool IsUnlocked()
		{
			return !IsPasswordProtected || DevicePasswordManager.IsPasswordSet(PasswordManagerKey);
		}

		[NonSerialized]
		private bool _unlocking;
		/// <summary>
		/// Returns "config" when unlocked, "animation" while Unlock is running and "padlock"
		/// otherwise.
		/// </summary>
		public string GetImage()
		{
			string res = "config";
			if(!IsUnlocked())
			{
				res = _unlocking ? "animation" : "padlock";
			}
			return res;
		}

		public override string getDeviceName()
		{
			return _deviceName;
		}
		public ConfigFileInfo setDeviceName(string name)
		{
			if (_deviceName != name)
			{
				_deviceName = name;
				_isDirty = true;
			}
			return this;
		}
		public string getConfigName()
		{
			return _configName;
		}
		public ConfigFileInfo setConfigName(string name)
		{
			if (_configName != name)
			{
				_configName = name;
				_isDirty = true;
			}
			return this;
		}
		/// <summary>
		/// Check if the config file is based on a new disk file date
		/// </summary>
		/// <returns></returns>
		public override bool needsUpdate()
		{
			// Any one condition forces a re-read. Invalid entries skip the date, name and hash
			// checks, but still refresh when the file is missing, its write time differs or no
			// parameter infos are stored.
			if (_retrievalDate == DateTime.MinValue && !_isInvalid)
				return true;
			if (!File.Exists(_filePath))
				return true;
			if (File.GetLastWriteTime(_filePath) != _fileLastWrite)
				return true;
			if (_deviceName == null && !_isInvalid)
				return true;
			if (!_isInvalid && _hashValue == null)
				return true;
			if (_configInfos == null)
				return true;
			return false;
		}
		public override bool update()
		{
			if (needsUpdate())
			{
				readFromFile(true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reads the device config from the file, and updates the informations
		/// </summary>
		/// <param name="force">If true, the cached configuration is discarded before reading</param>
		/// <returns></returns>
		public ConfigFileInfo readFromFile(bool force)
		{
			// Clearing the cache makes getDeviceConfig read the file again instead of returning
			// the old device.
			if (force)
				_configCache = null;
			_fileLastWrite = File.GetLastWriteTime(_filePath);

			IJIDevice dp = getDeviceConfig(true);
			// The hash is computed here first, so the null check in updateFromDevice keeps this
			// value.
			_hashValue = DeviceUtilities.getHash(dp);

			updateFromDevice(dp);
			return this;
		}
		public ConfigFileInfo updateFromDevice(IJIDevice dp)
		{
			_configCache = dp;
			_fileLastWrite = File.GetLastWriteTime(_filePath);

			if (dp != null)
			{
				if (_hashValue == null)
					_hashValue = DeviceUtilities.getHash(dp);
				setInvalid(false);
				_deviceSn = dp.getDeviceId();
				_deviceName = dp.getDeviceName();
				if (string.IsNullOrEmpty(_deviceName))
					_deviceName = dp.getDeviceInfos().getName();
				if (_deviceName == null)
					_deviceName = string.Empty;
				object date = dp.getCurrentParams().getTemplatedParams().getValue("NFO_DateConfig", false);
				// A DateTime value is used as is. A double is truncated to int before
				// ETCU.getTimeFromEpoch, so 12.9 becomes 12. Any other value falls back to the
				// device load date, then to the file write time.
				_retrievalDate = date is DateTime ? (DateTime)date : date is double ? ETCU.getTimeFromEpoch((int)(double)date) : DateTime.MinValue;
				if (_retrievalDate == DateTime.MinValue)
				{
					if (dp.getDeviceLoadedDate() != DateTime.MinValue)
						_retrievalDate = dp.getDeviceLoadedDate();
					else _retrievalDate = _fileLastWrite;
				}
				_configName = dp.getCurrentParams().getConfigName();
				_configInfos = dp.getCurrentParams().getTemplatedParams().getInfos();
			}
			else if(IsUnlocked())
			{
				setInvalid(true);
			}
			return this;
		}
		public override List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate)
		{
			// cannot have data
			return null;
		}
		public override IDataProvider getDataProvider(bool allowCalculate)
		{
			// cannot have data
			return null;
		}
		/// <summary>
		/// An invalid entry returns null at once. An IOException with the file gone sets the
		/// force-remove flag, so needsRemoval reports true.
		/// </summary>
		public override IJIDevice getDeviceConfig(bool allowCalculate)
		{
			if (_configCache == null)
			{
				try
				{
					if (_isInvalid)
					{
						return null;
					}
					_configCache = DeviceUtilities.ReadDevice(_deviceSn, _filePath, null, false);
					if(IsUnlocked() && _configCache == null)
						setInvalid(true);
				}
				catch (IOException)
				{
					if (!File.Exists(_filePath))
					{
						setForceRemove(true);
					}
				}
				catch (Exception)
				{
					if(IsUnlocked())
						setInvalid(true);
				}
			}
			return _configCache;
		}
		public override string ToString()
		{
			string prefix = _isInvalid ? "Invalid config : " : _deviceSn + " -- " + _deviceName + " config at " + _retrievalDate.ToString();
			return prefix + " " + _filePath;
		}

		public override List<ISavedInfos> getChildren()
		{
			return null;
		}

		public override List<ConfigFileInfo> getConfigurations()
		{
			return null;
		}

		public override List<DataFileInfo> getDataFiles()
		{
			return null;
		}

		public override List<UserFilterFileInfo> getFilters()
		{
			return null;
		}

		/// <summary>
		/// Reads the file lazily the first time the hash is requested.
		/// </summary>
		public string getHashValue()
		{
			if (_hashValue == null)
				readFromFile(true);
			return _hashValue;
		}

		/// <summary>
		/// update re-reads only when needsUpdate reports a change, so this can still return null.
		/// </summary>
		public TemplatedParamsInfos getInfos()
		{
			if (_configInfos == null)
				update();
			return _configInfos;
		}

		/// <summary>
		/// _unlocking brackets the re-read so GetImage shows the animation meanwhile. If the file
		/// is still locked and no password request was made during the read, decrypting the file's
		/// crypto test issues an explicit unlock request. The result reflects whether the manager
		/// now holds a password.
		/// </summary>
		public bool Unlock()
		{
			if(IsUnlocked())
			{
				return true;
			}
			_unlocking = true;
			DevicePasswordManager.ClearPasswordRequestState(PasswordManagerKey);
			readFromFile(true);

			if (!IsUnlocked() && !DevicePasswordManager.HasPasswordBeenRequested(PasswordManagerKey))
			{
				byte[] cryptoTest;
				if (DeviceUtilities.TryGetDeviceCryptoTest(_filePath, out cryptoTest))
					Crypto.Decrypt(cryptoTest, _deviceSn, _filePath, RequestType.Unlock);
			}

			_unlocking = false;

			return DevicePasswordManager.IsPasswordSet(PasswordManagerKey);
		}
	}
}
