/*
 * Holds the application's stored user preferences as one instance shared across the process. These
 * cover echo filter tuning, colours and themes, file paths, data-type units, colours and
 * visualisation options, free-form config values, and connection details for FTP, HTTP and MQTT
 * remote endpoints. The constructor loads stored values through SettingsLoaderSaver and moves
 * credentials into per-user storage, and Save writes them back under the same lock. Remote
 * settings exist twice: as flat fields exposed by the properties, and as one PerUserRemoteConfig
 * per Windows user key in RemoteConfigsByUser, copied onto the flat fields when loading and back
 * when saving. Secrets are kept as Base64 text from ProtectedData with CurrentUser scope, and
 * several setters raise change events so open views can react.
 */
#define TRACE
using com.zalrenex.welrilio.view.RemoteConnection;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.binary;
using com.zalrenex.Windows.Forms;
using com.zalrenex.units;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace com.zalrenex.welrilio.view
{
	public class Settings : IUserUnitsProvider, ITimezoneProvider
{
	/// <summary>
	/// The first entry of each theme list is the default for the matching theme field below.
	/// </summary>
	public static readonly List<string> DARKTHEMES = new List<string> { "darkGrey", "darkBlue", "darkConstrasted" };

	public static readonly List<string> LIGHTTHEMES = new List<string> { "lightDefault", "lightConstrasted" };

	/// <summary>
	/// Guards the loading in the constructor and every Save. A C# lock can be re-entered by the
	/// same thread, so the Save calls made while the constructor still holds it do not block.
	/// </summary>
	private static object _lock = new object();

	/// <summary>
	/// Static initializers run in the order they are written, so _lock already exists when this
	/// eager construction locks on it. If this line were placed above _lock, the constructor would
	/// lock on null and throw.
	/// </summary>
	private static Settings _instance = new Settings();

	private int _echoFilterMaxPercentToConserve = 35;

	private int _echoEdgesTreshold = 30;

	private int _echoFilterXMargin = 50;

	private int _echoFilterYMargin;

	private int _maxAsyncMeasures = 1500;

	private Color _surversesColor = Color.FromArgb(90, 101, 124, 135);

	private Color _surversesColorSelected = Color.FromArgb(120, 151, 124, 135);

	private Color _measuresColor = Color.Navy;

	private Color _temperaturesColor = Color.Red;

	private Color _colorMeasures3 = Color.Green;

	private Color _colorMeasures4 = Color.FromArgb(255, 255, 128, 64);

	private Color _echoColor = Color.DarkBlue;

	private double _helpOpacityLevel = 1.0;

	private bool _themeDensity = true;

	private bool _allowPasswordSaving;

	private bool _themeMode;

	private string _darktheme = DARKTHEMES[0];

	private string _lightTheme = LIGHTTHEMES[0];

	private Size _applicationSize = new Size(-1, -1);

	private Size _calibrationSize = new Size(0, 0);

	private int _calibrationEchoHeight = 200;

	private string _prnFilePath;

	private string _csvFilePath;

	private string _savedDataPath;

	private string _firmwaresPath;

	private string _lastCSRSavePath;

	private DateTime _lastDateUpdate = DateTime.MinValue;

	private List<string> _helpCancelAutoShow = new List<string>();

	private List<string> _communes = new List<string>();

	private Dictionary<string, string> _sensorNames = new Dictionary<string, string>();

	private string _currentCulture;

	private bool _receiveParamsInMultiPart;

	private bool _backgroundSearchWiji = true;

	private bool _searchSensorsOnGSMBoxStartup;

	private string _defaultTestPhoneNumber;

	private string _defaultSmsReceiverPhoneNumber;

	private int _stayConnectedToSensor = 45000;

	private int _stayConnectedToBridgeBox = 120000;

	private bool _cutEchoOnMax = true;

	private Dictionary<string, string> _exportDirectories = new Dictionary<string, string>();

	private bool _hideOnTheFlyRetrieval = true;

	private string _exportOnHomePage = string.Empty;

	private bool _showConnectButtonsOnHomePage = true;

	private bool _showRetrieveButtonsOnHomePage;

	private string _showRetrieveButtonsOnSavedDevice = "am";

	private string _defaultTimeZone;

	private bool _specifyTimeZone;

	private Color _titleColor = Color.FromArgb(255, 230, 241, 246);

	private Color _separatorColor = Color.FromArgb(255, 214, 225, 230);

	private Color _groupColor = Color.FromArgb(255, 250, 250, 250);

	private Color _subtitleColor = Color.FromArgb(255, 218, 218, 218);

	private Font _appFont;

	private bool _editAutoOnLoad;

	private string _ftpServer;

	private string _ftpUser;

	private string _ftpPassword;

	/// <summary>
	/// Per-user FTP passwords, each entry pairing a key from GetWindowsUserSettingKey with Base64
	/// ciphertext. _ftpPassword above is the older single field that ResolvePasswordForCurrentUser
	/// migrates into this list.
	/// </summary>
	private List<PerUserEncryptedPassword> _ftpPasswordsEncrypted = new List<PerUserEncryptedPassword>();

	private string _ftpDirectory;

	private bool _ftpPassive = true;

	private bool _ftpAllowListWildcards = true;

	private bool _ftpTested;

	private int _ftpPort = 21;

	private bool _ftpSecure;

	private bool _ftpIgnoreCertErrors;

	private bool _ftpUseMutualTls;

	private string _ftpClientCertificatePath;

	private string _ftpClientCertificatePasswordEncrypted;

	private string _httpServer;

	private string _httpUser;

	private string _httpApiKeyEncrypted;

	private List<PerUserEncryptedPassword> _httpApiKeysEncrypted = new List<PerUserEncryptedPassword>();

	private bool _httpSecure = true;

	private int _httpPort = 443;

	private bool _httpIgnoreCertErrors;

	private bool _httpUseMutualTls;

	private string _httpClientCertificatePath;

	private string _httpClientCertificatePasswordEncrypted;

	private string _mqttServer;

	private string _mqttClientId;

	private string _mqttTopicPrefix = "Zalrenex/Logger";

	private bool _mqttSecure = true;

	private int _mqttPort = 8883;

	private int _mqttTimeout = 2;

	private int _mqttQos = 2;

	private string _mqttUsername;

	private string _mqttPasswordEncrypted;

	private List<PerUserEncryptedPassword> _mqttPasswordsEncrypted = new List<PerUserEncryptedPassword>();

	private bool _mqttIgnoreCertErrors;

	private bool _mqttUseMutualTls;

	private string _mqttClientCertificatePath;

	private string _mqttClientCertificatePasswordEncrypted;

	private string _remoteConfigType = "FTP";

	/// <summary>
	/// One container per Windows user key, holding that user's whole remote configuration. The flat
	/// remote fields above mirror whichever container belongs to the current user.
	/// </summary>
	private List<PerUserRemoteConfig> _remoteConfigsByUser = new List<PerUserRemoteConfig>();

	/// <summary>
	/// For each data-type key, Key holds the unit chosen for configuration and Value holds the unit
	/// for the other use. An entry stays only while it differs from the data type's default unit or
	/// while its key contains ':'.
	/// </summary>
	protected Dictionary<string, Doublet<string, string>> _dataTypesUnits = new Dictionary<string, Doublet<string, string>>();

	protected Dictionary<string, Color> _dataTypesColors = new Dictionary<string, Color>();

	protected Dictionary<string, string> _dataTypesVisualisationOptions = new Dictionary<string, string>();

	/// <summary>
	/// Cache of presentation objects deserialized from the strings in
	/// _dataTypesVisualisationOptions. getVisualisationOptions fills it lazily and
	/// setDataTypeVisualisation keeps it in step.
	/// </summary>
	private Dictionary<string, object> _dataTypesVisualisationOptionsObjects = new Dictionary<string, object>();

	protected bool _replaceVisibleSensorOnLoad = true;

	/// <summary>
	/// Free-form string settings. Values under the keys accepted by IsSensitiveConfigKey are stored
	/// encrypted by setConfigValue.
	/// </summary>
	private Dictionary<string, string> _configValues = new Dictionary<string, string>();

	/// <summary>
	/// Carries the data-type key, plus true when the configuration unit was set or false when the
	/// other unit was set.
	/// </summary>
	public event EventHandler<GEventArgs2<string, bool>> UnitChanged;

	public event EventHandler<GEventArgs<string>> VisualisationChanged;

	public event EventHandler<EventArgs> LanguageChanged;

	public event EventHandler<EventArgs> HelpOpacityLevelChanged;

	public event EventHandler<EventArgs> ThemeDensityChanged;

	public event EventHandler<EventArgs> ThemeModeChanged;

	public event EventHandler<EventArgs> DarkThemeChanged;

	public event EventHandler<EventArgs> LightThemeChanged;

	public event EventHandler<EventArgs> AllowPasswordSavingChanged;

	public static Settings Instance => _instance;

	/// <summary>
	/// Private, so the only instance is the one created for Instance.
	/// </summary>
	private Settings()
	{
		lock (_lock)
		{
			// Load receives this instance, so stored values overwrite the field initializers
			// above.
			SettingsLoaderSaver.Load(SettingsLoaderSaver.GetSettingName(this), this);
			// Any per-user list that loading left null is recreated, so the migration steps below
			// always work on real lists.
			if (_ftpPasswordsEncrypted == null)
			{
				_ftpPasswordsEncrypted = new List<PerUserEncryptedPassword>();
			}
			if (_httpApiKeysEncrypted == null)
			{
				_httpApiKeysEncrypted = new List<PerUserEncryptedPassword>();
			}
			if (_mqttPasswordsEncrypted == null)
			{
				_mqttPasswordsEncrypted = new List<PerUserEncryptedPassword>();
			}
			if (_remoteConfigsByUser == null)
			{
				_remoteConfigsByUser = new List<PerUserRemoteConfig>();
			}
			// Legacy plaintext secrets are converted before the next call builds the per-user
			// container from the flat fields.
			MigrateFTPPasswordsToEncrypted();
			// Copies the current user's container onto the flat fields, creating the container
			// when it is missing, and may save.
			EnsureRemoteConfigLoadedIntoView();
		}
	}

	/// <summary>
	/// Public entry point for writing the settings; it runs SaveIntoCurrentUser under the shared
	/// lock.
	/// </summary>
	public void Save()
	{
		lock (_lock)
		{
			SaveIntoCurrentUser();
		}
	}

	/// <summary>
	/// The order matters. First the current user's container is refreshed from the flat fields.
	/// Then the flat remote fields and password lists are reset to defaults before the write. After
	/// the write, the container is applied again so the in-memory properties show the user's values
	/// once more.
	/// </summary>
	private void SaveIntoCurrentUser()
	{
		EnsureRemoteConfigsByUserInitializedAndFirstUserMigratedOnce();
		// Gives every container string its own copy before the container is serialized.
		NormalizeRemoteContainerStrings();
		string userKey = GetWindowsUserSettingKey();
		ResetAllUserRemoteConfigsForNewInstallDefaults();
		// At this point the flat remote fields and the three password lists hold their defaults,
		// so that is what the write contains for them.
		SettingsLoaderSaver.Save(this);
		// With an empty user key no container is found, and the flat fields stay at their defaults
		// after the save.
		PerUserRemoteConfig perUserRemoteConfig = GetUserRemoteContainer(userKey);
		if (perUserRemoteConfig != null)
		{
			ApplyRemoteContainerFlatOntoSettings(perUserRemoteConfig);
			// Puts the current user's three main credentials back into the lists emptied by the
			// reset, and clears the legacy single fields.
			SaveRemotePasswordsFromViewToUserDictionaries(perUserRemoteConfig);
		}
	}

	public int EchoFilterMaxPercentToConserve
	{
		get
		{
			return _echoFilterMaxPercentToConserve;
		}
		set
		{
			_echoFilterMaxPercentToConserve = value;
		}
	}

	public int EchoEdgesTreshold
	{
		get
		{
			return _echoEdgesTreshold;
		}
		set
		{
			_echoEdgesTreshold = value;
		}
	}

	public int EchoFilterXMargin
	{
		get
		{
			return _echoFilterXMargin;
		}
		set
		{
			_echoFilterXMargin = value;
		}
	}

	public int EchoFilterYMargin
	{
		get
		{
			return _echoFilterYMargin;
		}
		set
		{
			_echoFilterYMargin = value;
		}
	}

	public int MaxAsyncMeasures
	{
		get
		{
			return _maxAsyncMeasures;
		}
		set
		{
			_maxAsyncMeasures = value;
		}
	}

	public Color Color_Surverses
	{
		get
		{
			return _surversesColor;
		}
		set
		{
			_surversesColor = value;
		}
	}

	public Color Color_SurversesSelected
	{
		get
		{
			return _surversesColorSelected;
		}
		set
		{
			_surversesColorSelected = value;
		}
	}

	public Color Color_Measures
	{
		get
		{
			return _measuresColor;
		}
		set
		{
			_measuresColor = value;
		}
	}

	public Color Color_Temperatures
	{
		get
		{
			return _temperaturesColor;
		}
		set
		{
			_temperaturesColor = value;
		}
	}

	public Color Color_Measures3
	{
		get
		{
			return _colorMeasures3;
		}
		set
		{
			_colorMeasures3 = value;
		}
	}

	public Color Color_Measures4
	{
		get
		{
			return _colorMeasures4;
		}
		set
		{
			_colorMeasures4 = value;
		}
	}

	public Color Color_Echo
	{
		get
		{
			return _echoColor;
		}
		set
		{
			_echoColor = value;
		}
	}

	/// <summary>
	/// The opacity, density and password-saving setters raise their event on every assignment, even
	/// when the value is unchanged. The theme setters below behave differently.
	/// </summary>
	public double Color_HelpOpacityLevel
	{
		get
		{
			return _helpOpacityLevel;
		}
		set
		{
			_helpOpacityLevel = value;
			EventHandler<EventArgs> helpOpacityLevelChanged = this.HelpOpacityLevelChanged;
			if (helpOpacityLevelChanged != null)
			{
				helpOpacityLevelChanged(this, EventArgs.Empty);
			}
		}
	}

	public bool Color_ThemeDensity
	{
		get
		{
			return _themeDensity;
		}
		set
		{
			_themeDensity = value;
			EventHandler<EventArgs> themeDensityChanged = this.ThemeDensityChanged;
			if (themeDensityChanged != null)
			{
				themeDensityChanged(this, EventArgs.Empty);
			}
		}
	}

	public bool AllowPasswordSaving
	{
		get
		{
			return _allowPasswordSaving;
		}
		set
		{
			_allowPasswordSaving = value;
			EventHandler<EventArgs> allowPasswordSavingChanged = this.AllowPasswordSavingChanged;
			if (allowPasswordSavingChanged != null)
			{
				allowPasswordSavingChanged(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Theme mode and the two theme names return early on an unchanged value, so their events fire
	/// only on a real change.
	/// </summary>
	public bool Color_ThemeMode
	{
		get
		{
			return _themeMode;
		}
		set
		{
			if (_themeMode == value)
			{
				return;
			}
			_themeMode = value;
			EventHandler<EventArgs> themeModeChanged = this.ThemeModeChanged;
			if (themeModeChanged != null)
			{
				themeModeChanged(this, EventArgs.Empty);
			}
		}
	}

	public string Color_DarkTheme
	{
		get
		{
			return _darktheme;
		}
		set
		{
			if (_darktheme == value)
			{
				return;
			}
			_darktheme = value;
			EventHandler<EventArgs> darkThemeChanged = this.DarkThemeChanged;
			if (darkThemeChanged != null)
			{
				darkThemeChanged(this, EventArgs.Empty);
			}
		}
	}

	public string Color_LightTheme
	{
		get
		{
			return _lightTheme;
		}
		set
		{
			if (_lightTheme == value)
			{
				return;
			}
			_lightTheme = value;
			EventHandler<EventArgs> lightThemeChanged = this.LightThemeChanged;
			if (lightThemeChanged != null)
			{
				lightThemeChanged(this, EventArgs.Empty);
			}
		}
	}

	public Size Size_Application
	{
		get
		{
			return _applicationSize;
		}
		set
		{
			_applicationSize = value;
		}
	}

	public Size Size_Calibration
	{
		get
		{
			return _calibrationSize;
		}
		set
		{
			_calibrationSize = value;
		}
	}

	public int Size_CalibrationEchoHeight
	{
		get
		{
			return _calibrationEchoHeight;
		}
		set
		{
			_calibrationEchoHeight = value;
		}
	}

	public string PrnFilePath
	{
		get
		{
			return _prnFilePath;
		}
		set
		{
			_prnFilePath = value;
		}
	}

	public string CsvFilePath
	{
		get
		{
			return _csvFilePath;
		}
		set
		{
			_csvFilePath = value;
		}
	}

	public string SavedDataPath
	{
		get
		{
			return getDefaultSavedDataPath();
		}
		set
		{
			// Empty input and the default path are both stored as null, so only a custom path is
			// kept in the field.
			if (string.IsNullOrEmpty(value) || value == getDefaultSavedDataPath())
			{
				value = null;
			}
			_savedDataPath = value;
		}
	}

	public string getDefaultSavedDataPath()
	{
		return Path.Combine(LocalDirectory.getApplicationDataPath(), "SavedSensors");
	}

	public string FirmwaresPath
	{
		get
		{
			// A null or empty stored value reads back as the default folder under the application
			// data path.
			if (string.IsNullOrEmpty(_firmwaresPath))
			{
				return getDefaultFirmwaresPath();
			}
			return _firmwaresPath;
		}
		set
		{
			// As with SavedDataPath, empty input or the default folder is stored as null, so only
			// a custom folder is kept.
			if (string.IsNullOrEmpty(value) || value == getDefaultFirmwaresPath())
			{
				value = null;
			}
			_firmwaresPath = value;
		}
	}

	public string getDefaultFirmwaresPath()
	{
		return Path.Combine(LocalDirectory.getApplicationDataPath(), "firmware");
	}

	public string LastCSRSavePath
	{
		get
		{
			return _lastCSRSavePath;
		}
		set
		{
			_lastCSRSavePath = value;
		}
	}

	public DateTime LastDateUpdate
	{
		get
		{
			return _lastDateUpdate;
		}
		set
		{
			_lastDateUpdate = value;
		}
	}

	public List<string> HelpCancelAutoShow
	{
		get
		{
			return _helpCancelAutoShow;
		}
		set
		{
			_helpCancelAutoShow = value;
		}
	}

	public List<string> Communes
	{
		get
		{
			return _communes;
		}
		set
		{
			_communes = value;
		}
	}

	/// <summary>
	/// Adds the name only when the list does not already contain it, using ordinary string
	/// equality, so repeated calls keep a single entry.
	/// </summary>
	public void AddCommune(string commune)
	{
		if (_communes.IndexOf(commune) < 0)
		{
			_communes.Add(commune);
		}
	}

	public Dictionary<string, string> SensorNames
	{
		get
		{
			return _sensorNames;
		}
		set
		{
			_sensorNames = value;
		}
	}

	public string CurrentCulture
	{
		get
		{
			// The first read fills an empty value from the thread's current culture name and keeps
			// it, so later reads stay the same even if the thread culture changes.
			if (string.IsNullOrEmpty(_currentCulture))
			{
				_currentCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
			}
			return _currentCulture;
		}
		set
		{
			if (!(_currentCulture == value))
			{
				// LanguageChanged is skipped only when the previous value was null, so the first
				// assignment after loading is silent. Because the getter fills the field, a read
				// made before the first set causes that set to raise the event.
				bool wasUnset = _currentCulture == null;
				_currentCulture = value;
				if (!wasUnset && this.LanguageChanged != null)
				{
					this.LanguageChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// A null id is ignored. An empty name removes the entry; any other name is added or replaces
	/// the old one. Every actual change is saved at once, while removing an id that is not present
	/// saves nothing.
	/// </summary>
	public void UpdateSensorNames(string id, string name)
	{
		if (id == null)
		{
			return;
		}
		if (_sensorNames == null)
		{
			_sensorNames = new Dictionary<string, string>();
		}
		if (string.IsNullOrEmpty(name))
		{
			if (_sensorNames.ContainsKey(id))
			{
				_sensorNames.Remove(id);
				Save();
			}
		}
		else if (_sensorNames.ContainsKey(id))
		{
			_sensorNames[id] = name;
			Save();
		}
		else
		{
			_sensorNames.Add(id, name);
			Save();
		}
	}

	public bool ReceiveParamsInMultiPart
	{
		get
		{
			return _receiveParamsInMultiPart;
		}
		set
		{
			_receiveParamsInMultiPart = value;
		}
	}

	public bool BackgroundSearchWiji
	{
		get
		{
			return _backgroundSearchWiji;
		}
		set
		{
			_backgroundSearchWiji = value;
		}
	}

	public bool SearchSensorsOnGSMBoxStartup
	{
		get
		{
			return _searchSensorsOnGSMBoxStartup;
		}
		set
		{
			_searchSensorsOnGSMBoxStartup = value;
		}
	}

	public string DefaultTestPhoneNumber
	{
		get
		{
			return _defaultTestPhoneNumber;
		}
		set
		{
			_defaultTestPhoneNumber = value;
		}
	}

	public string DefaultSmsReceiverPhoneNumber
	{
		get
		{
			// Gives an empty string rather than null when no number is stored.
			return _defaultSmsReceiverPhoneNumber ?? string.Empty;
		}
		set
		{
			_defaultSmsReceiverPhoneNumber = value;
		}
	}

	public int StayConnectedToSensor
	{
		get
		{
			return _stayConnectedToSensor;
		}
		set
		{
			_stayConnectedToSensor = value;
		}
	}

	public int StayConnectedToBridgeBox
	{
		get
		{
			return _stayConnectedToBridgeBox;
		}
		set
		{
			_stayConnectedToBridgeBox = value;
		}
	}

	public bool CutEchoOnMax
	{
		get
		{
			return _cutEchoOnMax;
		}
		set
		{
			_cutEchoOnMax = value;
		}
	}

	public Dictionary<string, string> ExportDirectories
	{
		get
		{
			return _exportDirectories;
		}
		set
		{
			_exportDirectories = value;
		}
	}

	/// <summary>
	/// Adds or overwrites the directory for that export name.
	/// </summary>
	public void setExportDirectory(string exportName, string exportDirectory)
	{
		_exportDirectories[exportName] = exportDirectory;
	}

	public string getExportDirectory(string exportName)
	{
		// Export names with no entry give an empty string.
		if (_exportDirectories.TryGetValue(exportName, out var value))
		{
			return value;
		}
		return string.Empty;
	}

	public bool HideOnTheFlyRetrieval
	{
		get
		{
			return _hideOnTheFlyRetrieval;
		}
		set
		{
			_hideOnTheFlyRetrieval = value;
		}
	}

	public string ExportOnHomePage
	{
		get
		{
			return _exportOnHomePage;
		}
		set
		{
			_exportOnHomePage = value;
		}
	}

	public bool ShowConnectButtonsOnHomePage
	{
		get
		{
			return _showConnectButtonsOnHomePage;
		}
		set
		{
			_showConnectButtonsOnHomePage = value;
		}
	}

	public bool ShowRetrieveButtonsOnHomePage
	{
		get
		{
			return _showRetrieveButtonsOnHomePage;
		}
		set
		{
			_showRetrieveButtonsOnHomePage = value;
		}
	}

	public string ShowRetrieveButtonsOnSavedDevice
	{
		get
		{
			return _showRetrieveButtonsOnSavedDevice;
		}
		set
		{
			_showRetrieveButtonsOnSavedDevice = value;
		}
	}

	/// <summary>
	/// Returns the stored zone id when one is set, otherwise the zone reported by
	/// TimeZoneUtilities. DefaultTimeZone below returns the raw stored value, which may be null.
	/// </summary>
	public string getDefaultTimezone()
	{
		if (!string.IsNullOrEmpty(_defaultTimeZone))
		{
			return _defaultTimeZone;
		}
		return TimeZoneUtilities.getCurrentTimezone();
	}

	public string DefaultTimeZone
	{
		get
		{
			return _defaultTimeZone;
		}
		set
		{
			_defaultTimeZone = value;
		}
	}

	public bool SpecifyTimeZone
	{
		get
		{
			return _specifyTimeZone;
		}
		set
		{
			_specifyTimeZone = value;
		}
	}

	public Color TitleColor
	{
		get
		{
			return _titleColor;
		}
		set
		{
			_titleColor = value;
		}
	}

	public Color SeparatorColor
	{
		get
		{
			return _separatorColor;
		}
		set
		{
			_separatorColor = value;
		}
	}

	public Color GroupColor
	{
		get
		{
			return _groupColor;
		}
		set
		{
			_groupColor = value;
		}
	}

	public Color SubtitleColor
	{
		get
		{
			return _subtitleColor;
		}
		set
		{
			_subtitleColor = value;
		}
	}

	public Font AppFont
	{
		get
		{
			return _appFont;
		}
		set
		{
			_appFont = value;
		}
	}

	public bool EditAutoOnLoad
	{
		get
		{
			return _editAutoOnLoad;
		}
		set
		{
			_editAutoOnLoad = value;
		}
	}

	public string FtpServer
	{
		get
		{
			// The stored host is trimmed on read. When no host is stored, a built-in host name is
			// returned instead, so the result is empty only if an empty or blank value was stored.
			if (_ftpServer != null)
			{
				return _ftpServer.Trim();
			}
			return "ftp.remote-loggers.example";
		}
		set
		{
			_ftpServer = value;
		}
	}

	public string FtpUser
	{
		get
		{
			if (_ftpUser != null)
			{
				return _ftpUser.Trim();
			}
			return "";
		}
		set
		{
			_ftpUser = value;
		}
	}

	public string FtpPassword
	{
		get
		{
			return _ftpPassword;
		}
		set
		{
			_ftpPassword = value;
		}
	}

	public List<PerUserEncryptedPassword> FtpPasswordsEncrypted
	{
		get
		{
			// A null list is replaced by an empty one that stays in the field, so callers can add
			// to the returned list directly.
			return NormalizeCredentialList(ref _ftpPasswordsEncrypted);
		}
		set
		{
			_ftpPasswordsEncrypted = value ?? new List<PerUserEncryptedPassword>();
		}
	}

	/// <summary>
	/// Reads the per-user list first and falls back to the legacy _ftpPassword field, migrating it
	/// into the list even when it holds plaintext. Reading can therefore call Save.
	/// </summary>
	public string GetDecryptedFtpPassword()
	{
		return ResolvePasswordForCurrentUser(FtpPasswordsEncrypted, ref _ftpPassword, migrateLegacyPlaintext: true);
	}

	/// <summary>
	/// Stores the encrypted password for the current user only; an empty password removes that
	/// user's entry.
	/// </summary>
	public void SetAndEncryptFtpPassword(string password)
	{
		SetEncryptedPasswordForCurrentUser(FtpPasswordsEncrypted, ref _ftpPassword, password);
	}

	/// <summary>
	/// Strips all leading and trailing slashes and collapses repeated ones. For example,
	/// "/data//logs/" becomes "data/logs", and null or empty input gives an empty string.
	/// </summary>
	private static string NormalizeRemoteDirectoryPath(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return string.Empty;
		}
		// Each Replace halves a run of slashes, so the loop repeats until no "//" remains. For
		// "a////b" the first pass gives "a//b" and the second gives "a/b".
		for (path = path.TrimStart('/').TrimEnd('/'); path.Contains("//"); path = path.Replace("//", "/"))
		{
		}
		return path;
	}

	public string FtpDirectory
	{
		get
		{
			// Both the getter and the setter normalize, so a value that reached the field without
			// passing through the setter is still cleaned on read.
			if (_ftpDirectory != null)
			{
				return NormalizeRemoteDirectoryPath(_ftpDirectory.Trim());
			}
			return "";
		}
		set
		{
			_ftpDirectory = ((value == null) ? null : NormalizeRemoteDirectoryPath(value.Trim()));
		}
	}

	public bool FTPPassive
	{
		get
		{
			return _ftpPassive;
		}
		set
		{
			_ftpPassive = value;
		}
	}

	public bool FTPAllowListWildcards
	{
		get
		{
			return _ftpAllowListWildcards;
		}
		set
		{
			_ftpAllowListWildcards = value;
		}
	}

	public bool FTPTested
	{
		get
		{
			return _ftpTested;
		}
		set
		{
			_ftpTested = value;
		}
	}

	public int FtpPort
	{
		get
		{
			return _ftpPort;
		}
		set
		{
			_ftpPort = value;
		}
	}

	public bool FtpSecure
	{
		get
		{
			return _ftpSecure;
		}
		set
		{
			_ftpSecure = value;
		}
	}

	public bool FtpIgnoreCertErrors
	{
		get
		{
			return _ftpIgnoreCertErrors;
		}
		set
		{
			_ftpIgnoreCertErrors = value;
		}
	}

	public bool FtpUseMutualTls
	{
		get
		{
			return _ftpUseMutualTls;
		}
		set
		{
			_ftpUseMutualTls = value;
		}
	}

	public string FtpClientCertificatePath
	{
		get
		{
			if (_ftpClientCertificatePath != null)
			{
				return _ftpClientCertificatePath.Trim();
			}
			return "";
		}
		set
		{
			_ftpClientCertificatePath = value;
		}
	}

	public string FtpClientCertificatePassword
	{
		get
		{
			// Exposed as plaintext but backed only by the encrypted field: reading decrypts it and
			// writing encrypts it.
			return GetDecryptedFtpClientCertificatePassword();
		}
		set
		{
			SetAndEncryptFtpClientCertificatePassword(value);
		}
	}

	public string GetDecryptedFtpClientCertificatePassword()
	{
		string plainText;
		bool flag = DecryptPassword(_ftpClientCertificatePasswordEncrypted, out plainText);
		// The text is returned only when it decrypts for the current user and is not itself Base64
		// of 16 or more bytes, so a value that decrypts to further ciphertext is rejected. Every
		// other case gives an empty string.
		if (flag && !LooksLikeEncryptedData(plainText))
		{
			return plainText;
		}
		return "";
	}

	public void SetAndEncryptFtpClientCertificatePassword(string password)
	{
		// Null or empty input clears the stored value instead of encrypting an empty string.
		if (string.IsNullOrEmpty(password))
		{
			_ftpClientCertificatePasswordEncrypted = null;
			return;
		}
		_ftpClientCertificatePasswordEncrypted = EncryptPassword(password);
	}

	public bool HasFtpConfigured
	{
		get
		{
			// FtpServer falls back to a built-in host, so in practice the user and password decide
			// the result. Reading this property can save settings, because GetDecryptedFtpPassword
			// may migrate a legacy password.
			if (!string.IsNullOrEmpty(FtpServer) && !string.IsNullOrEmpty(FtpUser))
			{
				return !string.IsNullOrEmpty(GetDecryptedFtpPassword());
			}
			return false;
		}
	}

	public string HttpServer
	{
		get
		{
			if (_httpServer != null)
			{
				return _httpServer.Trim();
			}
			return "";
		}
		set
		{
			_httpServer = value;
		}
	}

	public string HttpUser
	{
		get
		{
			if (_httpUser != null)
			{
				return _httpUser.Trim();
			}
			return "";
		}
		set
		{
			_httpUser = value;
		}
	}

	public string HttpApiKeyEncrypted
	{
		get
		{
			return _httpApiKeyEncrypted;
		}
		set
		{
			_httpApiKeyEncrypted = value;
		}
	}

	public List<PerUserEncryptedPassword> HttpApiKeysEncrypted
	{
		get
		{
			return NormalizeCredentialList(ref _httpApiKeysEncrypted);
		}
		set
		{
			_httpApiKeysEncrypted = value ?? new List<PerUserEncryptedPassword>();
		}
	}

	public string GetDecryptedHttpApiKey()
	{
		// Resolved the same way as the FTP password, including migration of a plaintext legacy key
		// into the per-user list.
		return ResolvePasswordForCurrentUser(HttpApiKeysEncrypted, ref _httpApiKeyEncrypted, migrateLegacyPlaintext: true);
	}

	public void SetAndEncryptHttpApiKey(string apiKey)
	{
		SetEncryptedPasswordForCurrentUser(HttpApiKeysEncrypted, ref _httpApiKeyEncrypted, apiKey);
	}

	public bool HttpSecure
	{
		get
		{
			return _httpSecure;
		}
		set
		{
			_httpSecure = value;
		}
	}

	public int HttpPort
	{
		get
		{
			return _httpPort;
		}
		set
		{
			_httpPort = value;
		}
	}

	public bool HttpIgnoreCertErrors
	{
		get
		{
			return _httpIgnoreCertErrors;
		}
		set
		{
			_httpIgnoreCertErrors = value;
		}
	}

	public bool HttpUseMutualTls
	{
		get
		{
			return _httpUseMutualTls;
		}
		set
		{
			_httpUseMutualTls = value;
		}
	}

	public string HttpClientCertificatePath
	{
		get
		{
			if (_httpClientCertificatePath != null)
			{
				return _httpClientCertificatePath.Trim();
			}
			return "";
		}
		set
		{
			_httpClientCertificatePath = value;
		}
	}

	public string HttpClientCertificatePasswordEncrypted
	{
		get
		{
			return _httpClientCertificatePasswordEncrypted;
		}
		set
		{
			_httpClientCertificatePasswordEncrypted = value;
		}
	}

	/// <summary>
	/// XmlIgnore keeps XmlSerializer from writing this plaintext form;
	/// HttpClientCertificatePasswordEncrypted above is the serializable form.
	/// </summary>
	[XmlIgnore]
	public string HttpClientCertificatePassword
	{
		get
		{
			return GetDecryptedHttpClientCertificatePassword();
		}
		set
		{
			SetAndEncryptHttpClientCertificatePassword(value);
		}
	}

	public string GetDecryptedHttpClientCertificatePassword()
	{
		string plainText;
		bool flag = DecryptPassword(_httpClientCertificatePasswordEncrypted, out plainText);
		if (flag && !LooksLikeEncryptedData(plainText))
		{
			return plainText;
		}
		return "";
	}

	public void SetAndEncryptHttpClientCertificatePassword(string password)
	{
		if (string.IsNullOrEmpty(password))
		{
			_httpClientCertificatePasswordEncrypted = null;
			return;
		}
		_httpClientCertificatePasswordEncrypted = EncryptPassword(password);
	}

	public bool HasHttpConfigured
	{
		get
		{
			if (!string.IsNullOrEmpty(HttpServer) && !string.IsNullOrEmpty(HttpUser))
			{
				return !string.IsNullOrEmpty(GetDecryptedHttpApiKey());
			}
			return false;
		}
	}

	public string MqttServer
	{
		get
		{
			if (_mqttServer != null)
			{
				return _mqttServer.Trim();
			}
			return "";
		}
		set
		{
			_mqttServer = value;
		}
	}

	public string MqttClientId
	{
		get
		{
			if (_mqttClientId != null)
			{
				return _mqttClientId.Trim();
			}
			// The generated id is not stored, so to keep one id across reads, assign it back to
			// this property.
			return MQTTRemoteConnection.GenerateUniqueClientId();
		}
		set
		{
			_mqttClientId = value;
		}
	}

	public string MqttTopicPrefix
	{
		get
		{
			if (_mqttTopicPrefix != null)
			{
				return _mqttTopicPrefix.Trim();
			}
			return "Zalrenex/Logger";
		}
		set
		{
			_mqttTopicPrefix = value;
		}
	}

	public bool MqttSecure
	{
		get
		{
			return _mqttSecure;
		}
		set
		{
			_mqttSecure = value;
		}
	}

	public int MqttPort
	{
		get
		{
			return _mqttPort;
		}
		set
		{
			_mqttPort = value;
		}
	}

	public int MqttTimeout
	{
		get
		{
			return _mqttTimeout;
		}
		set
		{
			_mqttTimeout = value;
		}
	}

	public int MqttQos
	{
		get
		{
			// QoS is limited to 0, 1 or 2 on both read and write. An out-of-range value such as 5
			// or -1 becomes 2.
			if (_mqttQos <= 2 && _mqttQos >= 0)
			{
				return _mqttQos;
			}
			return 2;
		}
		set
		{
			if (value < 0 || value > 2)
			{
				_mqttQos = 2;
			}
			else
			{
				_mqttQos = value;
			}
		}
	}

	public string MqttUsername
	{
		get
		{
			if (_mqttUsername != null)
			{
				return _mqttUsername.Trim();
			}
			return "";
		}
		set
		{
			_mqttUsername = value;
		}
	}

	public string MqttPasswordEncrypted
	{
		get
		{
			return _mqttPasswordEncrypted;
		}
		set
		{
			_mqttPasswordEncrypted = value;
		}
	}

	public List<PerUserEncryptedPassword> MqttPasswordsEncrypted
	{
		get
		{
			return NormalizeCredentialList(ref _mqttPasswordsEncrypted);
		}
		set
		{
			_mqttPasswordsEncrypted = value ?? new List<PerUserEncryptedPassword>();
		}
	}

	public string GetDecryptedMqttPassword()
	{
		// Unlike FTP and HTTP, a plaintext legacy MQTT password is not migrated. It is discarded
		// and an empty string is returned.
		return ResolvePasswordForCurrentUser(MqttPasswordsEncrypted, ref _mqttPasswordEncrypted, migrateLegacyPlaintext: false);
	}

	public void SetAndEncryptMqttPassword(string password)
	{
		SetEncryptedPasswordForCurrentUser(MqttPasswordsEncrypted, ref _mqttPasswordEncrypted, password);
	}

	public bool MqttIgnoreCertErrors
	{
		get
		{
			return _mqttIgnoreCertErrors;
		}
		set
		{
			_mqttIgnoreCertErrors = value;
		}
	}

	public bool MqttUseMutualTls
	{
		get
		{
			return _mqttUseMutualTls;
		}
		set
		{
			_mqttUseMutualTls = value;
		}
	}

	public string MqttClientCertificatePath
	{
		get
		{
			if (_mqttClientCertificatePath != null)
			{
				return _mqttClientCertificatePath.Trim();
			}
			return "";
		}
		set
		{
			_mqttClientCertificatePath = value;
		}
	}

	public string MqttClientCertificatePasswordEncrypted
	{
		get
		{
			return _mqttClientCertificatePasswordEncrypted;
		}
		set
		{
			_mqttClientCertificatePasswordEncrypted = value;
		}
	}

	/// <summary>
	/// Same arrangement as the HTTP certificate password: the plaintext form is left out of
	/// serialization and backed by the encrypted field.
	/// </summary>
	[XmlIgnore]
	public string MqttClientCertificatePassword
	{
		get
		{
			return GetDecryptedMqttClientCertificatePassword();
		}
		set
		{
			SetAndEncryptMqttClientCertificatePassword(value);
		}
	}

	public string GetDecryptedMqttClientCertificatePassword()
	{
		string plainText;
		bool flag = DecryptPassword(_mqttClientCertificatePasswordEncrypted, out plainText);
		if (flag && !LooksLikeEncryptedData(plainText))
		{
			return plainText;
		}
		return "";
	}

	public void SetAndEncryptMqttClientCertificatePassword(string password)
	{
		if (string.IsNullOrEmpty(password))
		{
			_mqttClientCertificatePasswordEncrypted = null;
			return;
		}
		_mqttClientCertificatePasswordEncrypted = EncryptPassword(password);
	}

	public bool HasMqttConfigured
	{
		get
		{
			// No password is checked here. The client-id check reads MqttClientId, which supplies
			// a generated id when none is stored.
			if (!string.IsNullOrEmpty(MqttServer))
			{
				return !string.IsNullOrEmpty(MqttClientId);
			}
			return false;
		}
	}

	public string RemoteConfigType
	{
		get
		{
			return _remoteConfigType;
		}
		set
		{
			_remoteConfigType = value;
		}
	}

	public List<PerUserRemoteConfig> RemoteConfigsByUser
	{
		get
		{
			if (_remoteConfigsByUser == null)
			{
				_remoteConfigsByUser = new List<PerUserRemoteConfig>();
			}
			return _remoteConfigsByUser;
		}
		set
		{
			_remoteConfigsByUser = value ?? new List<PerUserRemoteConfig>();
		}
	}

	public bool HasRemoteConfigConfigured
	{
		get
		{
			// The type is compared case-insensitively, a null type counts as FTP, and an unknown
			// type reports false.
			switch ((_remoteConfigType ?? "FTP").ToUpper())
			{
			case "FTP":
				return HasFtpConfigured;
			case "HTTP":
				return HasHttpConfigured;
			case "MQTT":
				return HasMqttConfigured;
			default:
				return false;
			}
		}
	}

	/// <summary>
	/// Gives each known data type a random colour, keyed by its base id as text. Types that already
	/// have a colour are skipped unless force is true. Returns true when at least one colour was
	/// assigned.
	/// </summary>
	public bool updateDataTypesColor(bool force)
	{
		bool result = false;
		foreach (DataTypeInfo item in DataTypeManager.Instance.getAllDataTypes())
		{
			if (!force && _dataTypesColors.ContainsKey(item.getBaseId().ToString()))
			{
				continue;
			}
			_dataTypesColors[item.getBaseId().ToString()] = FormsUtilities.getNextRandomColor();
			result = true;
		}
		return result;
	}

	public Color getDataTypeColor(string datatype)
	{
		if (_dataTypesColors.TryGetValue(datatype, out Color value))
		{
			return value;
		}
		// An unknown key gets a new random colour that is stored, so later calls return the same
		// colour.
		value = FormsUtilities.getNextRandomColor();
		_dataTypesColors[datatype] = value;
		return value;
	}

	public Dictionary<string, Color> DataTypesColors
	{
		get
		{
			return _dataTypesColors;
		}
		set
		{
			_dataTypesColors = value;
		}
	}

	public Dictionary<string, Doublet<string, string>> DataTypesUnits
	{
		get
		{
			return _dataTypesUnits;
		}
		set
		{
			_dataTypesUnits = value;
		}
	}

	public void setDataTypeUnit(DataTypeInfo dataType, Unit unit, bool forConfiguration)
	{
		if (dataType == null)
		{
			return;
		}
		// The key is the base id followed by "[]". A null unit passes null, which resets that side
		// to the default.
		setDataTypeUnit(dataType.getBaseId() + "[]", (unit != null) ? unit.Abbreviation : null, forConfiguration);
	}

	/// <summary>
	/// Example with default unit "m" and forConfiguration false. Setting "ft" on a key with no
	/// entry stores ("m", "ft"). Setting "m" later turns it into ("m", "m"), which equals the
	/// default, so the entry is removed and the key reads the default again.
	/// </summary>
	public void setDataTypeUnit(string dataType, string unit, bool forConfiguration)
	{
		int? intValue = StringUtilities.getIntValue(dataType);
		DataTypeInfo dataTypeInfo = null;
		// The key resolves to a DataTypeInfo only when StringUtilities.getIntValue yields a
		// number. Otherwise there is no default unit, and defaultUnit stays null.
		if (intValue.HasValue)
		{
			dataTypeInfo = DataTypeManager.getDT(intValue.Value);
		}
		string defaultUnit = null;
		if (dataTypeInfo != null && dataTypeInfo.DefaultUnit != null)
		{
			defaultUnit = dataTypeInfo.DefaultUnit.Abbreviation;
		}
		// When no entry exists, nothing is stored and no event is raised if the unit equals the
		// default and the key has no ':'.
		if (_dataTypesUnits.TryGetValue(dataType, out var units))
		{
			if (unit == null)
			{
				// On an existing entry, a null unit resets that side to the default unit.
				unit = defaultUnit;
			}
			if (forConfiguration)
			{
				units.Key = unit;
			}
			else
			{
				units.Value = unit;
			}
			// Keys containing ':' are kept even when both sides equal the default.
			if (units.Key == units.Value && units.Key == defaultUnit && dataType.IndexOf(':') < 0)
			{
				_dataTypesUnits.Remove(dataType);
			}
			// Raised for any update to an existing entry, even when the stored unit did not
			// change.
			if (this.UnitChanged != null)
			{
				this.UnitChanged(this, new GEventArgs2<string, bool>(dataType, forConfiguration));
			}
		}
		else if (defaultUnit != unit || dataType.IndexOf(':') >= 0)
		{
			// With no known default, both sides start as the requested unit.
			if (defaultUnit == null)
			{
				defaultUnit = unit;
			}
			_dataTypesUnits[dataType] = new Doublet<string, string>(forConfiguration ? unit : defaultUnit, forConfiguration ? defaultUnit : unit);
			if (this.UnitChanged != null)
			{
				this.UnitChanged(this, new GEventArgs2<string, bool>(dataType, forConfiguration));
			}
		}
	}

	/// <summary>
	/// Returns the override for the requested side when one is set, otherwise the data type's
	/// default abbreviation. That default is null when the key does not resolve to a known data
	/// type.
	/// </summary>
	public string getUnitString(string dataType, bool forConfiguration)
	{
		int? intValue = StringUtilities.getIntValue(dataType);
		DataTypeInfo dataTypeInfo = null;
		if (intValue.HasValue)
		{
			dataTypeInfo = DataTypeManager.getDT(intValue.Value);
		}
		string defaultUnit = null;
		if (dataTypeInfo != null && dataTypeInfo.DefaultUnit != null)
		{
			defaultUnit = dataTypeInfo.DefaultUnit.Abbreviation;
		}
		if (_dataTypesUnits.TryGetValue(dataType, out var units))
		{
			if (forConfiguration)
			{
				if (units.Key != null)
				{
					return units.Key;
				}
				return defaultUnit;
			}
			if (units.Value != null)
			{
				return units.Value;
			}
			return defaultUnit;
		}
		return defaultUnit;
	}

	/// <summary>
	/// Works like getUnitString but returns Unit objects resolved through DataTypeManager. With
	/// returnDefault false, null means no override is stored for that side.
	/// </summary>
	public Unit getUnit(string dataType, bool forConfiguration, bool returnDefault)
	{
		int? intValue = StringUtilities.getIntValue(dataType);
		DataTypeInfo dataTypeInfo = null;
		if (intValue.HasValue)
		{
			dataTypeInfo = DataTypeManager.getDT(intValue.Value);
		}
		Unit unit = null;
		if (dataTypeInfo != null)
		{
			unit = dataTypeInfo.DefaultUnit;
		}
		if (_dataTypesUnits.TryGetValue(dataType, out var units))
		{
			if (forConfiguration)
			{
				if (units.Key != null)
				{
					return DataTypeManager.Instance.getUnit(dataTypeInfo, units.Key);
				}
				if (!returnDefault)
				{
					return null;
				}
				return unit;
			}
			if (units.Value != null)
			{
				return DataTypeManager.Instance.getUnit(dataTypeInfo, units.Value);
			}
			if (!returnDefault)
			{
				return null;
			}
			return unit;
		}
		if (!returnDefault)
		{
			return null;
		}
		return unit;
	}

	public Dictionary<string, string> DataTypesVisualisation
	{
		get
		{
			return _dataTypesVisualisationOptions;
		}
		set
		{
			_dataTypesVisualisationOptions = value;
		}
	}

	public void setDataTypeVisualisation(string target, object visualisationOptions)
	{
		// Empty targets are ignored. Passing options stores both the object and its serialized
		// string and always raises VisualisationChanged. Passing null removes both, and raises the
		// event only when options existed.
		if (string.IsNullOrEmpty(target))
		{
			return;
		}
		// This read also deserializes and caches a stored string, which lets the null branch tell
		// whether anything existed.
		object currentOptions = getVisualisationOptions(target);
		if (visualisationOptions != null)
		{
			((IDataProviderPresentation)visualisationOptions).setTarget(target.StartsWith("AXIS::") ? target.Substring("AXIS::".Length) : target);
			_dataTypesVisualisationOptionsObjects[target] = visualisationOptions;
			_dataTypesVisualisationOptions[target] = IDataProviderPresentation.toString((IDataProviderPresentation)visualisationOptions);
		}
		else
		{
			// Nothing to remove, so no event is raised.
			if (currentOptions == null)
			{
				return;
			}
			_dataTypesVisualisationOptions.Remove(target);
			_dataTypesVisualisationOptionsObjects.Remove(target);
		}
		if (this.VisualisationChanged != null)
		{
			this.VisualisationChanged(this, new GEventArgs<string>(target));
		}
	}

	public object getVisualisationOptions(string target)
	{
		// Turns the serialized string into a presentation object only on first use, then caches
		// it. The dictionary key keeps any "AXIS::" prefix but setTarget receives the target
		// without it: "AXIS::7" is cached under "AXIS::7" and targeted as "7".
		if (_dataTypesVisualisationOptionsObjects.TryGetValue(target, out var value))
		{
			return value;
		}
		if (_dataTypesVisualisationOptions.TryGetValue(target, out var serialized))
		{
			IDataProviderPresentation presentation = IDataProviderPresentation.fromString(serialized);
			value = presentation;
			_dataTypesVisualisationOptionsObjects[target] = presentation;
			if (target.StartsWith("AXIS::"))
			{
				target = target.Substring("AXIS::".Length);
			}
			((IDataProviderPresentation)value).setTarget(target);
		}
		else
		{
			value = null;
		}
		return value;
	}

	public bool ReplaceVisibleSensorOnLoad
	{
		get
		{
			return _replaceVisibleSensorOnLoad;
		}
		set
		{
			_replaceVisibleSensorOnLoad = value;
		}
	}

	public Dictionary<string, string> ConfigValues
	{
		get
		{
			return _configValues;
		}
		set
		{
			_configValues = value;
		}
	}

	public bool hasConfigValue(string key)
	{
		return _configValues.ContainsKey(key);
	}

	public string getConfigValue(string key)
	{
		if (_configValues.TryGetValue(key, out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// A missing key gives elseValue. For text that is present, elseValue is also passed to
	/// StringUtilities.parseInt as its fallback.
	/// </summary>
	public int getConfigValueInt(string key, int elseValue)
	{
		if (_configValues.TryGetValue(key, out var value))
		{
			return StringUtilities.parseInt(value, elseValue);
		}
		return elseValue;
	}

	public double getConfigValueDouble(string key, double elseValue)
	{
		if (_configValues.TryGetValue(key, out var value))
		{
			// Text that parses to NaN gives elseValue, as does a missing key.
			double doubleValue = StringUtilities.getDoubleValue(value);
			if (!double.IsNaN(doubleValue))
			{
				return doubleValue;
			}
			return elseValue;
		}
		return elseValue;
	}

	public bool deleteConfigValue(string key)
	{
		return _configValues.Remove(key);
	}

	public void setConfigValue(string key)
	{
		// Stores the key with an empty value, so hasConfigValue reports it as present.
		_configValues[key] = string.Empty;
	}

	public void setConfigValue(string key, string value)
	{
		// Non-empty values under sensitive keys are encrypted before they are stored; everything
		// else is stored as given. getConfigValue returns the stored form, so read sensitive keys
		// through getConfigValueSecure.
		if (IsSensitiveConfigKey(key) && !string.IsNullOrEmpty(value))
		{
			_configValues[key] = EncryptPassword(value);
		}
		else
		{
			_configValues[key] = value;
		}
	}

	public string getConfigValueSecure(string key)
	{
		string text = getConfigValue(key);
		// Decrypts only for a sensitive key whose stored text IsEncrypted confirms the current
		// user can unprotect. Every other value comes back as stored.
		if (IsSensitiveConfigKey(key) && !string.IsNullOrEmpty(text) && IsEncrypted(text))
		{
			return DecryptPassword(text);
		}
		return text;
	}

	private bool IsSensitiveConfigKey(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		// The match is case-insensitive against a fixed list of four key names.
		return Array.Exists(new string[4] { "httpConfigApiKey", "mqttConfigPassword", "mqttConfigApiKey", "httpConfigPassword" }, (string a) => a.Equals(key, StringComparison.OrdinalIgnoreCase));
	}

	private PerUserRemoteConfig GetUserRemoteContainer(string windowsUser)
	{
		// Linear search for the first container whose userId equals the key exactly. Null entries
		// are skipped, and an empty key finds nothing.
		if (string.IsNullOrEmpty(windowsUser) || _remoteConfigsByUser == null)
		{
			return null;
		}
		for (int i = 0; i < _remoteConfigsByUser.Count; i++)
		{
			PerUserRemoteConfig perUserRemoteConfig = _remoteConfigsByUser[i];
			if (perUserRemoteConfig != null && perUserRemoteConfig.userId == windowsUser)
			{
				return perUserRemoteConfig;
			}
		}
		return null;
	}

	private PerUserRemoteConfig GetOrCreateUserRemoteContainer(string windowsUser)
	{
		PerUserRemoteConfig userRemoteContainer = GetUserRemoteContainer(windowsUser);
		if (userRemoteContainer != null)
		{
			return userRemoteContainer;
		}
		// When no container exists, an empty one is created and appended; callers fill it
		// afterwards.
		PerUserRemoteConfig perUserRemoteConfig = new PerUserRemoteConfig
		{
			userId = windowsUser
		};
		if (_remoteConfigsByUser == null)
		{
			_remoteConfigsByUser = new List<PerUserRemoteConfig>();
		}
		_remoteConfigsByUser.Add(perUserRemoteConfig);
		return perUserRemoteConfig;
	}

	/// <summary>
	/// Decides how the current user's container is obtained. If no containers exist at all, the new
	/// one takes the flat values and legacy passwords loaded from the file. If other users already
	/// have containers, the new one starts from defaults with every secret cleared. An existing
	/// container only has missing secrets filled from the per-user lists or the legacy fields.
	/// </summary>
	private void EnsureRemoteConfigLoadedIntoView()
	{
		string windowsUserSettingKey = GetWindowsUserSettingKey();
		if (string.IsNullOrEmpty(windowsUserSettingKey))
		{
			return;
		}
		if (_remoteConfigsByUser == null)
		{
			_remoteConfigsByUser = new List<PerUserRemoteConfig>();
		}
		NormalizeRemoteContainerStrings();
		PerUserRemoteConfig perUserRemoteConfig = GetUserRemoteContainer(windowsUserSettingKey);
		// Measured before the container is created, because creating it adds to the list.
		bool flag = _remoteConfigsByUser.Count == 0;
		bool flag2 = false;
		if (perUserRemoteConfig == null)
		{
			flag2 = true;
			perUserRemoteConfig = GetOrCreateUserRemoteContainer(windowsUserSettingKey);
			if (flag)
			{
				CopyViewFlatRemoteToContainer(perUserRemoteConfig);
				NormalizeFlatPasswordEncryptionToCurrentUser(perUserRemoteConfig);
			}
			else
			{
				// Resetting the flat fields first makes the copied container start from defaults.
				ClearFlatRemoteConfigToDefaults();
				CopyViewFlatRemoteToContainer(perUserRemoteConfig);
				// Clears every secret the previous line copied, including any found in the
				// per-user lists under this user's key.
				MigrateContainerPasswordsFromViewFlatBuffers(perUserRemoteConfig);
			}
		}
		else
		{
			NormalizeFlatPasswordEncryptionToCurrentUser(perUserRemoteConfig);
		}
		// Drops container secrets the current user cannot decrypt and reports whether any were
		// dropped.
		bool flag3 = MigrateAllContainerPasswordsToEncrypted(perUserRemoteConfig);
		ApplyRemoteContainerFlatOntoSettings(perUserRemoteConfig);
		SaveRemotePasswordsFromViewToUserDictionaries(perUserRemoteConfig);
		// A save follows when a container was created or a stored secret changed.
		if (flag2 | flag3)
		{
			SaveIntoCurrentUser();
		}
	}

	/// <summary>
	/// Returns a separate string with the same characters, or null. Used for most strings copied
	/// into containers and password lists.
	/// </summary>
	private static string CloneString(string value)
	{
		if (value == null)
		{
			return null;
		}
		return string.Copy(value);
	}

	private void MigrateContainerPasswordsFromViewFlatBuffers(PerUserRemoteConfig remote)
	{
		// Sets all six secret fields of the container to null.
		if (remote != null)
		{
			remote.FtpPasswordEncrypted = null;
			remote.HttpApiKeyEncrypted = null;
			remote.MqttPasswordEncrypted = null;
			remote.FtpClientCertificatePasswordEncrypted = null;
			remote.HttpClientCertificatePasswordEncrypted = null;
			remote.MqttClientCertificatePasswordEncrypted = null;
		}
	}

	private void NormalizeRemoteContainerStrings()
	{
		if (_remoteConfigsByUser == null)
		{
			return;
		}
		// Replaces each container string with its own copy. Null entries are skipped and null
		// strings stay null.
		for (int i = 0; i < _remoteConfigsByUser.Count; i++)
		{
			PerUserRemoteConfig remote = _remoteConfigsByUser[i];
			if (remote == null)
			{
				continue;
			}
			remote.userId = CloneString(remote.userId);
			remote.RemoteConfigType = CloneString(remote.RemoteConfigType);
			remote.FtpServer = CloneString(remote.FtpServer);
			remote.FtpUser = CloneString(remote.FtpUser);
			remote.FtpPasswordEncrypted = CloneString(remote.FtpPasswordEncrypted);
			remote.FtpDirectory = CloneString(remote.FtpDirectory);
			remote.FtpClientCertificatePath = CloneString(remote.FtpClientCertificatePath);
			remote.FtpClientCertificatePasswordEncrypted = CloneString(remote.FtpClientCertificatePasswordEncrypted);
			remote.HttpServer = CloneString(remote.HttpServer);
			remote.HttpUser = CloneString(remote.HttpUser);
			remote.HttpApiKeyEncrypted = CloneString(remote.HttpApiKeyEncrypted);
			remote.HttpClientCertificatePath = CloneString(remote.HttpClientCertificatePath);
			remote.HttpClientCertificatePasswordEncrypted = CloneString(remote.HttpClientCertificatePasswordEncrypted);
			remote.MqttServer = CloneString(remote.MqttServer);
			remote.MqttClientId = CloneString(remote.MqttClientId);
			remote.MqttTopicPrefix = CloneString(remote.MqttTopicPrefix);
			remote.MqttUsername = CloneString(remote.MqttUsername);
			remote.MqttPasswordEncrypted = CloneString(remote.MqttPasswordEncrypted);
			remote.MqttClientCertificatePath = CloneString(remote.MqttClientCertificatePath);
			remote.MqttClientCertificatePasswordEncrypted = CloneString(remote.MqttClientCertificatePasswordEncrypted);
		}
	}

	/// <summary>
	/// Resets every flat remote field to the same values as its field initializer. The three legacy
	/// password fields are not touched.
	/// </summary>
	private void ClearFlatRemoteConfigToDefaults()
	{
		_remoteConfigType = "FTP";
		_ftpServer = null;
		_ftpUser = null;
		_ftpDirectory = null;
		_ftpPassive = true;
		_ftpAllowListWildcards = true;
		_ftpTested = false;
		_ftpPort = 21;
		_ftpSecure = false;
		_ftpIgnoreCertErrors = false;
		_ftpUseMutualTls = false;
		_ftpClientCertificatePath = null;
		_ftpClientCertificatePasswordEncrypted = null;
		_httpServer = null;
		_httpUser = null;
		_httpSecure = true;
		_httpPort = 443;
		_httpIgnoreCertErrors = false;
		_httpUseMutualTls = false;
		_httpClientCertificatePath = null;
		_httpClientCertificatePasswordEncrypted = null;
		_mqttServer = null;
		_mqttClientId = null;
		_mqttTopicPrefix = "Zalrenex/Logger";
		_mqttSecure = true;
		_mqttPort = 8883;
		_mqttTimeout = 2;
		_mqttQos = 2;
		_mqttUsername = null;
		_mqttIgnoreCertErrors = false;
		_mqttUseMutualTls = false;
		_mqttClientCertificatePath = null;
		_mqttClientCertificatePasswordEncrypted = null;
	}

	/// <summary>
	/// Called at the start of every save. It makes sure the current user has a container, refreshes
	/// it from the flat fields, drops secrets that do not decrypt, and writes the three main
	/// credentials back to the per-user lists. Nothing changes when no user key is available.
	/// </summary>
	private void EnsureRemoteConfigsByUserInitializedAndFirstUserMigratedOnce()
	{
		string windowsUserSettingKey = GetWindowsUserSettingKey();
		if (string.IsNullOrEmpty(windowsUserSettingKey))
		{
			return;
		}
		PerUserRemoteConfig orCreateUserRemoteContainer = GetOrCreateUserRemoteContainer(windowsUserSettingKey);
		CopyViewFlatRemoteToContainer(orCreateUserRemoteContainer);
		MigrateAllContainerPasswordsToEncrypted(orCreateUserRemoteContainer);
		SaveRemotePasswordsFromViewToUserDictionaries(orCreateUserRemoteContainer);
	}

	/// <summary>
	/// Beyond the flat reset, also empties the three legacy single fields and the three per-user
	/// password lists.
	/// </summary>
	private void ResetAllUserRemoteConfigsForNewInstallDefaults()
	{
		ClearFlatRemoteConfigToDefaults();
		_ftpPassword = null;
		_httpApiKeyEncrypted = null;
		_mqttPasswordEncrypted = null;
		if (_ftpPasswordsEncrypted != null)
		{
			_ftpPasswordsEncrypted.Clear();
		}
		if (_httpApiKeysEncrypted != null)
		{
			_httpApiKeysEncrypted.Clear();
		}
		if (_mqttPasswordsEncrypted != null)
		{
			_mqttPasswordsEncrypted.Clear();
		}
	}

	/// <summary>
	/// Keeps a stored secret only if it decrypts for the current user to non-empty text that is not
	/// itself Base64 of 16 or more bytes. The result is the trimmed ciphertext; anything else,
	/// plaintext included, becomes null.
	/// </summary>
	private string NormalizeStoredCredentialToEncrypted(string storedValue)
	{
		if (string.IsNullOrEmpty(storedValue))
		{
			return null;
		}
		if (DecryptPassword(storedValue, out var plainText))
		{
			if (!string.IsNullOrEmpty(plainText) && !LooksLikeEncryptedData(plainText))
			{
				return CloneString(storedValue.Trim());
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Like NormalizeStoredCredentialToEncrypted, except a value that neither decrypts nor looks
	/// like ciphertext is treated as plaintext and encrypted. "secret1" is not valid Base64, so it
	/// gets encrypted. A 24-character Base64 string decoding to 18 bytes that fails to decrypt is
	/// dropped as null.
	/// </summary>
	private string NormalizeStoredCredentialToEncryptedWithLegacyMigration(string storedValue)
	{
		if (string.IsNullOrEmpty(storedValue))
		{
			return null;
		}
		string text = NormalizeStoredCredentialToEncrypted(storedValue);
		if (text != null)
		{
			return text;
		}
		if (!LooksLikeEncryptedData(storedValue))
		{
			return EncryptPassword(storedValue.Trim());
		}
		return null;
	}

	private bool MigrateAllContainerPasswordsToEncrypted(PerUserRemoteConfig remote)
	{
		if (remote == null)
		{
			return false;
		}
		// Becomes true when any of the six container secrets changed, meaning it was dropped or
		// trimmed.
		bool result = false;
		string text = NormalizeStoredCredentialToEncrypted(remote.FtpPasswordEncrypted);
		if (text != remote.FtpPasswordEncrypted)
		{
			remote.FtpPasswordEncrypted = text;
			result = true;
		}
		text = NormalizeStoredCredentialToEncrypted(remote.HttpApiKeyEncrypted);
		if (text != remote.HttpApiKeyEncrypted)
		{
			remote.HttpApiKeyEncrypted = text;
			result = true;
		}
		text = NormalizeStoredCredentialToEncrypted(remote.MqttPasswordEncrypted);
		if (text != remote.MqttPasswordEncrypted)
		{
			remote.MqttPasswordEncrypted = text;
			result = true;
		}
		text = NormalizeStoredCredentialToEncrypted(remote.FtpClientCertificatePasswordEncrypted);
		if (text != remote.FtpClientCertificatePasswordEncrypted)
		{
			remote.FtpClientCertificatePasswordEncrypted = text;
			result = true;
		}
		text = NormalizeStoredCredentialToEncrypted(remote.HttpClientCertificatePasswordEncrypted);
		if (text != remote.HttpClientCertificatePasswordEncrypted)
		{
			remote.HttpClientCertificatePasswordEncrypted = text;
			result = true;
		}
		text = NormalizeStoredCredentialToEncrypted(remote.MqttClientCertificatePasswordEncrypted);
		if (text != remote.MqttClientCertificatePasswordEncrypted)
		{
			remote.MqttClientCertificatePasswordEncrypted = text;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Fills only empty container secrets. The three main credentials come first from the per-user
	/// list entry for the container's user, then from the legacy single field. Certificate
	/// passwords come only from the flat encrypted fields, with plaintext migrated.
	/// </summary>
	private void NormalizeFlatPasswordEncryptionToCurrentUser(PerUserRemoteConfig remote)
	{
		if (remote == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(remote.FtpPasswordEncrypted))
		{
			string text = NormalizeStoredCredentialToEncrypted(FindStoredPasswordForUser(FtpPasswordsEncrypted, remote.userId));
			if (text != null)
			{
				remote.FtpPasswordEncrypted = text;
			}
			else
			{
				remote.FtpPasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_ftpPassword);
			}
		}
		if (string.IsNullOrEmpty(remote.HttpApiKeyEncrypted))
		{
			string text2 = NormalizeStoredCredentialToEncrypted(FindStoredPasswordForUser(HttpApiKeysEncrypted, remote.userId));
			if (text2 != null)
			{
				remote.HttpApiKeyEncrypted = text2;
			}
			else
			{
				remote.HttpApiKeyEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_httpApiKeyEncrypted);
			}
		}
		if (string.IsNullOrEmpty(remote.MqttPasswordEncrypted))
		{
			string text3 = NormalizeStoredCredentialToEncrypted(FindStoredPasswordForUser(MqttPasswordsEncrypted, remote.userId));
			if (text3 != null)
			{
				remote.MqttPasswordEncrypted = text3;
			}
			else
			{
				// The MQTT legacy field is used only when it already holds ciphertext; plaintext
				// there is not migrated.
				remote.MqttPasswordEncrypted = NormalizeStoredCredentialToEncrypted(_mqttPasswordEncrypted);
			}
		}
		if (string.IsNullOrEmpty(remote.FtpClientCertificatePasswordEncrypted))
		{
			remote.FtpClientCertificatePasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_ftpClientCertificatePasswordEncrypted);
		}
		if (string.IsNullOrEmpty(remote.HttpClientCertificatePasswordEncrypted))
		{
			remote.HttpClientCertificatePasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_httpClientCertificatePasswordEncrypted);
		}
		if (string.IsNullOrEmpty(remote.MqttClientCertificatePasswordEncrypted))
		{
			remote.MqttClientCertificatePasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_mqttClientCertificatePasswordEncrypted);
		}
	}

	/// <summary>
	/// Copies the container's three main credentials into the per-user lists and removes entries
	/// whose secret is empty or does not decrypt. Certificate passwords are not part of these
	/// lists. Nothing happens without a userId.
	/// </summary>
	private void SaveRemotePasswordsFromViewToUserDictionaries(PerUserRemoteConfig remote)
	{
		if (remote == null || string.IsNullOrEmpty(remote.userId))
		{
			return;
		}
		UpsertStoredPasswordForUser(FtpPasswordsEncrypted, remote.userId, NormalizeStoredCredentialToEncrypted(remote.FtpPasswordEncrypted));
		UpsertStoredPasswordForUser(HttpApiKeysEncrypted, remote.userId, NormalizeStoredCredentialToEncrypted(remote.HttpApiKeyEncrypted));
		UpsertStoredPasswordForUser(MqttPasswordsEncrypted, remote.userId, NormalizeStoredCredentialToEncrypted(remote.MqttPasswordEncrypted));
		// After the upserts, the legacy single fields are cleared, leaving the per-user lists as
		// the source for these three credentials.
		_ftpPassword = null;
		_httpApiKeyEncrypted = null;
		_mqttPasswordEncrypted = null;
	}

	private void CopyViewFlatRemoteToContainer(PerUserRemoteConfig remote)
	{
		if (remote == null)
		{
			return;
		}
		// Copies every flat remote field into the container. The three main credentials are read
		// from the per-user lists under the container's user, not from the legacy fields, while
		// certificate passwords go through plaintext migration.
		remote.RemoteConfigType = CloneString(_remoteConfigType ?? "FTP");
		remote.FtpServer = CloneString(_ftpServer);
		remote.FtpUser = CloneString(_ftpUser);
		remote.FtpPasswordEncrypted = NormalizeStoredCredentialToEncrypted(FindStoredPasswordForUser(FtpPasswordsEncrypted, remote.userId));
		remote.FtpDirectory = CloneString(_ftpDirectory);
		remote.FTPPassive = _ftpPassive;
		remote.FTPAllowListWildcards = _ftpAllowListWildcards;
		remote.FTPTested = _ftpTested;
		remote.FtpPort = _ftpPort;
		remote.FtpSecure = _ftpSecure;
		remote.FtpIgnoreCertErrors = _ftpIgnoreCertErrors;
		remote.FtpUseMutualTls = _ftpUseMutualTls;
		remote.FtpClientCertificatePath = CloneString(_ftpClientCertificatePath);
		remote.FtpClientCertificatePasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_ftpClientCertificatePasswordEncrypted);
		remote.HttpServer = CloneString(_httpServer);
		remote.HttpUser = CloneString(_httpUser);
		remote.HttpApiKeyEncrypted = NormalizeStoredCredentialToEncrypted(FindStoredPasswordForUser(HttpApiKeysEncrypted, remote.userId));
		remote.HttpSecure = _httpSecure;
		remote.HttpPort = _httpPort;
		remote.HttpIgnoreCertErrors = _httpIgnoreCertErrors;
		remote.HttpUseMutualTls = _httpUseMutualTls;
		remote.HttpClientCertificatePath = CloneString(_httpClientCertificatePath);
		remote.HttpClientCertificatePasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_httpClientCertificatePasswordEncrypted);
		remote.MqttServer = CloneString(_mqttServer);
		remote.MqttClientId = CloneString(_mqttClientId);
		remote.MqttTopicPrefix = CloneString(_mqttTopicPrefix);
		remote.MqttSecure = _mqttSecure;
		remote.MqttPort = _mqttPort;
		remote.MqttTimeout = _mqttTimeout;
		remote.MqttQos = _mqttQos;
		remote.MqttUsername = CloneString(_mqttUsername);
		remote.MqttPasswordEncrypted = NormalizeStoredCredentialToEncrypted(FindStoredPasswordForUser(MqttPasswordsEncrypted, remote.userId));
		remote.MqttIgnoreCertErrors = _mqttIgnoreCertErrors;
		remote.MqttUseMutualTls = _mqttUseMutualTls;
		remote.MqttClientCertificatePath = CloneString(_mqttClientCertificatePath);
		remote.MqttClientCertificatePasswordEncrypted = NormalizeStoredCredentialToEncryptedWithLegacyMigration(_mqttClientCertificatePasswordEncrypted);
	}

	private void ApplyRemoteContainerFlatOntoSettings(PerUserRemoteConfig remote)
	{
		if (remote == null)
		{
			return;
		}
		// Copies in the opposite direction from CopyViewFlatRemoteToContainer, leaving out the
		// three main credentials. Zero ports, a zero timeout and an empty type or topic prefix
		// fall back to the same defaults as the field initializers. QoS is copied unchecked, and
		// MqttQos limits it on read.
		_remoteConfigType = (!string.IsNullOrEmpty(remote.RemoteConfigType)) ? remote.RemoteConfigType : "FTP";
		_ftpServer = remote.FtpServer;
		_ftpUser = remote.FtpUser;
		_ftpDirectory = remote.FtpDirectory;
		_ftpPassive = remote.FTPPassive;
		_ftpAllowListWildcards = remote.FTPAllowListWildcards;
		_ftpTested = remote.FTPTested;
		_ftpPort = (remote.FtpPort == 0) ? 21 : remote.FtpPort;
		_ftpSecure = remote.FtpSecure;
		_ftpIgnoreCertErrors = remote.FtpIgnoreCertErrors;
		_ftpUseMutualTls = remote.FtpUseMutualTls;
		_ftpClientCertificatePath = remote.FtpClientCertificatePath;
		_ftpClientCertificatePasswordEncrypted = remote.FtpClientCertificatePasswordEncrypted;
		_httpServer = remote.HttpServer;
		_httpUser = remote.HttpUser;
		_httpSecure = remote.HttpSecure;
		_httpPort = (remote.HttpPort == 0) ? 443 : remote.HttpPort;
		_httpIgnoreCertErrors = remote.HttpIgnoreCertErrors;
		_httpUseMutualTls = remote.HttpUseMutualTls;
		_httpClientCertificatePath = remote.HttpClientCertificatePath;
		_httpClientCertificatePasswordEncrypted = remote.HttpClientCertificatePasswordEncrypted;
		_mqttServer = remote.MqttServer;
		_mqttClientId = remote.MqttClientId;
		_mqttTopicPrefix = string.IsNullOrEmpty(remote.MqttTopicPrefix) ? "Zalrenex/Logger" : remote.MqttTopicPrefix;
		_mqttSecure = remote.MqttSecure;
		_mqttPort = (remote.MqttPort == 0) ? 8883 : remote.MqttPort;
		_mqttTimeout = (remote.MqttTimeout == 0) ? 2 : remote.MqttTimeout;
		_mqttQos = remote.MqttQos;
		_mqttUsername = remote.MqttUsername;
		_mqttIgnoreCertErrors = remote.MqttIgnoreCertErrors;
		_mqttUseMutualTls = remote.MqttUseMutualTls;
		_mqttClientCertificatePath = remote.MqttClientCertificatePath;
		_mqttClientCertificatePasswordEncrypted = remote.MqttClientCertificatePasswordEncrypted;
	}

	private static string GetWindowsUserSettingKey()
	{
		// The key is the current account's SID string. If the SID is missing or reading it throws,
		// the user name is used, and an empty string is the last resort.
		try
		{
			SecurityIdentifier user = WindowsIdentity.GetCurrent()?.User;
			string sid = user?.Value;
			if (!string.IsNullOrEmpty(sid))
			{
				return sid;
			}
		}
		catch
		{
		}
		return Environment.UserName ?? "";
	}

	private static List<PerUserEncryptedPassword> NormalizeCredentialList(ref List<PerUserEncryptedPassword> raw)
	{
		// Replaces a null list in the referenced field with an empty one and returns that field.
		if (raw == null)
		{
			raw = new List<PerUserEncryptedPassword>();
		}
		return raw;
	}

	private static string FindStoredPasswordForUser(List<PerUserEncryptedPassword> pwList, string userId)
	{
		// Returns the ciphertext of the first entry whose userId matches exactly. Returns null
		// when there is no match, no list or no user.
		if (pwList == null || string.IsNullOrEmpty(userId))
		{
			return null;
		}
		for (int i = 0; i < pwList.Count; i++)
		{
			PerUserEncryptedPassword perUserEncryptedPassword = pwList[i];
			if (perUserEncryptedPassword != null && perUserEncryptedPassword.userId == userId)
			{
				return perUserEncryptedPassword.PasswordEncrypted;
			}
		}
		return null;
	}

	private static void UpsertStoredPasswordForUser(List<PerUserEncryptedPassword> pwList, string userId, string passwordEncrypted)
	{
		// Updates the first entry for the user, or removes it when the new value is empty. With no
		// entry, a non-empty value is appended and an empty one does nothing.
		if (pwList == null || string.IsNullOrEmpty(userId))
		{
			return;
		}
		for (int i = 0; i < pwList.Count; i++)
		{
			if (pwList[i] != null && pwList[i].userId == userId)
			{
				if (string.IsNullOrEmpty(passwordEncrypted))
				{
					pwList.RemoveAt(i);
				}
				else
				{
					pwList[i].PasswordEncrypted = CloneString(passwordEncrypted);
				}
				return;
			}
		}
		if (!string.IsNullOrEmpty(passwordEncrypted))
		{
			pwList.Add(new PerUserEncryptedPassword
			{
				userId = CloneString(userId),
				PasswordEncrypted = CloneString(passwordEncrypted)
			});
		}
	}

	private bool DecryptPassword(string encryptedPassword, out string plainText)
	{
		// Succeeds with trimmed text when the trimmed Base64 decodes and unprotects under
		// CurrentUser scope. Any error, such as invalid Base64 or data protected under another
		// account, returns false with an empty string.
		plainText = string.Empty;
		if (string.IsNullOrEmpty(encryptedPassword))
		{
			return false;
		}
		try
		{
			byte[] keyData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedPassword.Trim()), null, DataProtectionScope.CurrentUser);
			plainText = Encoding.UTF8.GetString(keyData).Trim();
			return true;
		}
		catch
		{
			return false;
		}
	}

	private static bool LooksLikeEncryptedData(string value)
	{
		// A heuristic only: true when the trimmed text is valid Base64 of at least 16 bytes. A
		// 24-character Base64 string (18 bytes) passes, while "abcd" (3 bytes) or non-Base64 text
		// fails.
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		try
		{
			return Convert.FromBase64String(value.Trim()).Length >= 16;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// The current user's list entry is checked first. If that entry fails to decrypt, it is
	/// removed and an empty string is returned without looking at the legacy field. Otherwise the
	/// legacy field is tried: ciphertext moves into the list, and plaintext is encrypted into it
	/// only when migrateLegacyPlaintext is true. Either migration clears the field and saves.
	/// </summary>
	private string ResolvePasswordForCurrentUser(List<PerUserEncryptedPassword> pwList, ref string legacySingleField, bool migrateLegacyPlaintext)
	{
		string userId = GetWindowsUserSettingKey();
		string text = FindStoredPasswordForUser(pwList, userId);
		if (!string.IsNullOrEmpty(text))
		{
			if (DecryptPassword(text, out var plainText) && !string.IsNullOrEmpty(plainText) && !LooksLikeEncryptedData(plainText))
			{
				return plainText;
			}
			UpsertStoredPasswordForUser(pwList, userId, null);
			return "";
		}
		if (string.IsNullOrEmpty(legacySingleField))
		{
			return "";
		}
		if (DecryptPassword(legacySingleField, out var plainText2) && !string.IsNullOrEmpty(plainText2) && !LooksLikeEncryptedData(plainText2))
		{
			if (pwList != null && !string.IsNullOrEmpty(userId))
			{
				UpsertStoredPasswordForUser(pwList, userId, legacySingleField.Trim());
				legacySingleField = null;
				Save();
			}
			return plainText2;
		}
		// Legacy text that does not decrypt but looks like ciphertext is discarded, and so is any
		// plaintext when migration is off.
		if (!migrateLegacyPlaintext || LooksLikeEncryptedData(legacySingleField))
		{
			legacySingleField = null;
			return "";
		}
		string text2 = legacySingleField.Trim();
		// With an empty user key the plaintext is returned and left in the legacy field.
		if (pwList != null && !string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(text2))
		{
			UpsertStoredPasswordForUser(pwList, userId, EncryptPassword(text2));
			legacySingleField = null;
			Save();
		}
		return text2;
	}

	private void SetEncryptedPasswordForCurrentUser(List<PerUserEncryptedPassword> pwList, ref string legacySingleField, string password)
	{
		// Does nothing without a user key. The legacy field is cleared only when it holds
		// ciphertext the current user can decrypt. Plaintext left there is ignored once a list
		// entry exists, because ResolvePasswordForCurrentUser reads the list first.
		string windowsUserSettingKey = GetWindowsUserSettingKey();
		if (string.IsNullOrEmpty(windowsUserSettingKey))
		{
			return;
		}
		if (pwList == null)
		{
			return;
		}
		UpsertStoredPasswordForUser(pwList, windowsUserSettingKey, string.IsNullOrEmpty(password) ? null : EncryptPassword(password));
		if (!string.IsNullOrEmpty(legacySingleField) && DecryptPassword(legacySingleField, out var _))
		{
			legacySingleField = null;
		}
	}

	private string EncryptPassword(string plainText)
	{
		// Encrypts the UTF-8 bytes with ProtectedData under CurrentUser scope, without extra
		// entropy, and returns Base64. Only the same Windows account can decrypt the result. Empty
		// input gives an empty string.
		if (string.IsNullOrEmpty(plainText))
		{
			return string.Empty;
		}
		try
		{
			byte[] inArray = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
			return Convert.ToBase64String(inArray);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.TraceError("Erreur lors du chiffrement du mot de passe: {0}", new object[1] { ex.Message });
			return plainText;
		}
	}

	private string DecryptPassword(string encryptedBase64)
	{
		// Untrimmed counterpart of the boolean overload. getConfigValueSecure calls it only after
		// IsEncrypted has succeeded.
		if (string.IsNullOrEmpty(encryptedBase64))
		{
			return string.Empty;
		}
		try
		{
			byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedBase64), null, DataProtectionScope.CurrentUser);
			return Encoding.UTF8.GetString(bytes);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.TraceError("Erreur lors du déchiffrement du mot de passe: {0}", new object[1] { ex.Message });
			return encryptedBase64;
		}
	}

	private bool IsEncrypted(string value)
	{
		// Stricter than LooksLikeEncryptedData: the untrimmed text must be Base64 of at least 16
		// bytes and must actually unprotect for the current user.
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		try
		{
			byte[] array = Convert.FromBase64String(value);
			if (array.Length < 16)
			{
				return false;
			}
			try
			{
				ProtectedData.Unprotect(array, null, DataProtectionScope.CurrentUser);
				return true;
			}
			catch
			{
				return false;
			}
		}
		catch
		{
			return false;
		}
	}

	public void MigrateFTPPasswordsToEncrypted()
	{
		// Runs in the constructor. It encrypts plaintext found in the legacy FTP password and in
		// the HTTP and MQTT certificate password fields, saving after each one. Values that
		// already unprotect or look like ciphertext are left alone, and exceptions are traced
		// rather than thrown.
		try
		{
			if (!string.IsNullOrEmpty(FtpPassword) && !IsEncrypted(FtpPassword) && !LooksLikeEncryptedData(FtpPassword))
			{
				string ftpPassword = FtpPassword;
				FtpPassword = EncryptPassword(ftpPassword);
				// The new ciphertext is also recorded under the current user's key in the per-user
				// FTP list.
				UpsertStoredPasswordForUser(FtpPasswordsEncrypted, GetWindowsUserSettingKey(), FtpPassword);
				Save();
				System.Diagnostics.Trace.TraceInformation("Mot de passe FTP migré vers ProtectedData");
			}
			if (!string.IsNullOrEmpty(_httpClientCertificatePasswordEncrypted) && !IsEncrypted(_httpClientCertificatePasswordEncrypted) && !LooksLikeEncryptedData(_httpClientCertificatePasswordEncrypted))
			{
				string httpClientCertificatePasswordEncrypted = _httpClientCertificatePasswordEncrypted;
				_httpClientCertificatePasswordEncrypted = EncryptPassword(httpClientCertificatePasswordEncrypted);
				Save();
				System.Diagnostics.Trace.TraceInformation("Mot de passe certificat HTTP migré vers ProtectedData");
			}
			if (!string.IsNullOrEmpty(_mqttClientCertificatePasswordEncrypted) && !IsEncrypted(_mqttClientCertificatePasswordEncrypted) && !LooksLikeEncryptedData(_mqttClientCertificatePasswordEncrypted))
			{
				string mqttClientCertificatePasswordEncrypted = _mqttClientCertificatePasswordEncrypted;
				_mqttClientCertificatePasswordEncrypted = EncryptPassword(mqttClientCertificatePasswordEncrypted);
				Save();
				System.Diagnostics.Trace.TraceInformation("Mot de passe certificat MQTT migré vers ProtectedData");
			}
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.TraceError("Erreur lors de la migration des mots de passe: {0}", new object[1] { ex.Message });
		}
	}

	}
}
