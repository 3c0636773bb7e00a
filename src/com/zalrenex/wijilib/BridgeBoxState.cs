/*
 * Holds the state a bridge box reports: modem, LoRa, SMS counters, memory, battery, safe mode, gas
 * calibration and data files. treatValue stores each recognised decoded item in its field and then
 * always forwards the same item to AccessPointState.treatValue. setDataFilesDirectory fills the
 * file list from a directory listing and sets the main and auxiliary data flags. getNew builds a
 * fresh state for a parent device, carrying over only password protection, modem presence and
 * boards. The password-required switch is static, so it is shared by every instance.
 */
using com.zalrenex.Encryption;
using com.zalrenex.wijilib.objects;
using System.Collections.Generic;
using com.zalrenex.wijilib.config;
using DateTime = System.DateTime;

namespace com.zalrenex.wijilib
{
    public partial class BridgeBoxState : AccessPointState, IBridgeBoxState
    {
    	/// <summary>
    	/// Memory counters stay at -1 until the device reports them, so -1 means unknown rather
    	/// than empty.
    	/// </summary>
    	protected int _freeMemory = -1;
    	protected int _totalMemory = -1;
    	protected double _vbat = 0;
    	protected bool _hasModem = true;
    	protected bool _isPasswordProtected = false;
    	
    	/// <summary>
    	/// Starts as Unsupported and only changes when a safe-mode or DNA item is treated.
    	/// </summary>
    	protected SafeModeType _safeMode = SafeModeType.Unsupported;
    	protected int _gasCalibAge = -1;
    	
    	protected double _gasCounter = -1;
    	protected double _gauge;
    	
    	protected double _batteryPercentage = -1;
    	private bool _hasAuxiliaryData = false;
    	private bool _hasMainData = false;
    	private string[] _dataFiles = null;
    	
    	/// <summary>
    	/// Static, so setting PasswordRequired changes IsPasswordRequired for every bridge box
    	/// state at once.
    	/// </summary>
    	private static bool _isPasswordRequired = true;
    	
    	public BridgeBoxState(DeviceState device) : base(device) {}
    	
    	/// <summary>
    	/// Only these three values survive into the new state; modem, LoRa, SMS, memory and file
    	/// data start again from their defaults.
    	/// </summary>
    	public override BaseState getNew (DeviceState parent) { return new BridgeBoxState (parent) { _isPasswordProtected = _isPasswordProtected, _hasModem = _hasModem, _boards = _boards }; }

        /// <summary>
        /// A shared zero-length array has no elements to change, so returning it from every call
        /// needs no new allocation.
        /// </summary>
        protected static string[] _emptyString = new string[0];
    	/// <summary>
    	/// To avoid to display irrelevant values
    	/// </summary>
    	public override string[] getInputTypes()
    	{
    	    // Applies only when no boards are known, input features were reported and firmware
    	    // revision is 17 or later.
    	    if (_boards == null && _featuresInput != null && FirmwareRevision >= 17)
    	    {
    	        // An automatic input is the sole feature with value 1, so no input type is worth
    	        // showing and the list is empty.
    	        if (_featuresInput.Count == 1 && _featuresInput.ContainsKey(BridgeboxSystemMessages.INPUT_AUTO) && _featuresInput[BridgeboxSystemMessages.INPUT_AUTO] == 1)
    	            return _emptyString;
    	    }
    	    
    	    return base.getInputTypes();
    	}
        
    	public bool HasModem
    	{
    		get { return _hasModem; }
    		internal set { _hasModem = value; }
    	}
    	public bool IsPasswordProtected
    	{
    		get { return _isPasswordProtected; }
    		set { _isPasswordProtected = value; }
    	}

    	/// <summary>
    	/// Needs both the static switch and firmware that Crypto accepts; either one being false
    	/// gives false.
    	/// </summary>
    	public bool IsPasswordRequired { get { return _isPasswordRequired && SupportsCrypto; } }

    	public static bool PasswordRequired
    	{
    		set { _isPasswordRequired = value; }
    	}
    	
    	public bool SupportsCrypto { get { return Crypto.IsSupportedFirmware(FirmwareRevision); } }
    	
    	public DateTime DeviceDate
    	{
    		get { return _sensorDate; }
    	}

    	public double Gauge { get { return _gauge; } }

    	public string DeviceDateString
		{
			get { return _sensorTextDate; }
		}
		public bool DateIsUtc
		{
			get { return _dateUtc; }
		}
		public DateTime StateDate
		{
			get { return _computerDate; }
		}

    	public bool HasAuxiliaryData { get { return _hasAuxiliaryData; } }
    	public bool HasMainData { get { return _hasMainData; } }
    	public string[] DataFiles { get { return _dataFiles; } }

    	private TaskState? _modemState = null;
    	private float _modemRSSI = 0;
    	private string _modemSimStatus = null;
    	private string _modemService = null;
    	private string _modemOperator = null;
    	private string _modemBand = null;
    	
    	private string _loraDevUID = null;
    	private string _loraAppUID = null;
    	private string _loraAppKey = null;
    	private string _loraDevAddr = null;
    	private int? _loraSf = null;
    	private bool? _loraAdr = null;
    	
    	private string _modemTechnology = null;
    	private string _modemSetTechnology = null;
    	private string _modemExternalAntenna = null;
        public TaskState? ModemState { get { return _modemState; } }
    	public float ModemRSSI { get { return _modemRSSI; } }
    	public string ModemSimStatus { get { return _modemSimStatus; } }
    	public string ModemService { get { return _modemService; } }
    	public string ModemOperator { get { return _modemOperator; } }
    	public string ModemBand { get { return _modemBand; } }
    	
    	public string LoraDevUID { get { return _loraDevUID; } }
    	public string LoraAppUID { get { return _loraAppUID; } }
    	public string LoraAppKey { get { return _loraAppKey; } }
    	public string LoraDevAddr { get { return _loraDevAddr; } }
    	public int? LoraSf { get { return _loraSf; } }
    	public bool? LoraAdr { get { return _loraAdr; } }
    	
    	public string ModemTechnology { get { return _modemTechnology; } }
    	public string ModemSetTechnology { get { return _modemSetTechnology; } }
    	public string ModemExternalAntenna { get { return _modemExternalAntenna; } }
    	
    	public SafeModeType SafeMode { get { return _safeMode; } }
    	public int FreeMemory { get { return _freeMemory; } }
    	public int TotalMemory { get { return _totalMemory; } }
    	public double BatteryVoltage { get { return _vbat; } }
    	
    	private DateTime _smsFirstSent, _smsLastSent;
    	private int _smsCreatedCount, _smsSentCount, _smsFailedCount, _smsDeletedCount, _smsQueueCount, _smsDailyCount;
    	public DateTime SMSFirstSent { get { return _smsFirstSent; } }
    	public DateTime SMSLastSent { get { return _smsLastSent; } }
    	public int SMSCreatedCount { get { return _smsCreatedCount; } }
    	public int SMSSentCount { get { return _smsSentCount; } }
    	public int SMSFailedCount { get { return _smsFailedCount; } }
    	public int SMSDeletedCount { get { return _smsDeletedCount; } }
    	public int SMSQueueCount { get { return _smsQueueCount; } }
    	public int SMSDailyCount { get { return _smsDailyCount; } }

    	public int GasCalibAge { get { return _gasCalibAge; } }
    	public double GasCounter { get { return _gasCounter; } }

    	/// <summary>
    	/// Rebuilds the data file list from a directory listing and sets the main and auxiliary
    	/// flags from the file names.
    	/// </summary>
    	internal void setDataFilesDirectory(DirStruct dir)
    	{
    		int count = dir.getFiles ().Count;
    		// Both flags are cleared before the empty check, so an empty listing always leaves
    		// them false.
    		_hasMainData = _hasAuxiliaryData = false;
    		if (count <= 0)
    			return;
    		
    		_dataFiles = new string[count];
    		for (int i = 0; i < count; ++i)
    		{
    			_dataFiles[i] = dir.getFiles()[i].getName();
    			
    			// An exception while testing a name is swallowed; the name stays in the list but
    			// sets no flag.
    			try
    			{
    				// The prefix is tested on the bare file name and the suffix on the full name.
    				// A main data file needs the sensor header prefix and the short data suffix.
    				if (System.IO.Path.GetFileName(_dataFiles[i]).StartsWith(BridgeshortSystemMessages.BR_SENSOR_FILES_HEADER) && _dataFiles[i].EndsWith(BridgeshortSystemMessages.DATA_FILES_SUFFIX_SHORT))
    					_hasMainData = true;
    				// Auxiliary data uses the same suffix with a different header, so one file
    				// could set both flags if both headers matched.
    				if (System.IO.Path.GetFileName(_dataFiles[i]).StartsWith(SystemMessages.CM_DATA_FILES_HEADER) && _dataFiles[i].EndsWith(BridgeshortSystemMessages.DATA_FILES_SUFFIX_SHORT))
    					_hasAuxiliaryData = true;
    			}
    			catch {}
    		}
    	}
    	
    	public override void treatValue(KeyValuePair<string, object> kvp)
  		{
    		// Casts such as (int) and (DateTime) unbox and need the value boxed as exactly that
    		// type, while the Convert calls accept any convertible value.
    		if (kvp.Key == WijiSystemMessages.KEY_MODST) { _modemState = (TaskState) kvp.Value; }
  			else if (kvp.Key == WijiSystemMessages.KEY_MODRSSI) { _modemRSSI = (float) System.Convert.ToDouble(kvp.Value); }
  			else if (kvp.Key == KEY_MODEM_SIM_STATUS) { _modemSimStatus = kvp.Value as string; }
  			else if (kvp.Key == KEY_MODEM_SERVICEPROVIDER) { _modemOperator = kvp.Value as string; }
  			else if (kvp.Key == KEY_MODEM_SERVICE) { _modemService = kvp.Value as string; }
  			else if (kvp.Key == KEY_MODEM_BAND) { _modemBand = kvp.Value as string; }
  			else if (kvp.Key == KEY_MODEM_TECHNOLOGY) { _modemTechnology = kvp.Value as string; }
  			else if (kvp.Key == KEY_MODEM_SET_TECHNOLOGY) { _modemSetTechnology = kvp.Value as string; }
  			else if (kvp.Key == KEY_MODEM_EXTERNAL_ANTENNA) { _modemExternalAntenna = kvp.Value as string; }
  			
  			else if (kvp.Key == KEY_LORA_DEV_UID) { _loraDevUID = kvp.Value as string; }
  			else if (kvp.Key == KEY_LORA_APP_UID) { _loraAppUID = kvp.Value as string; }
  			else if (kvp.Key == KEY_LORA_APP_KEY) { _loraAppKey = kvp.Value as string; }
  			else if (kvp.Key == KEY_LORA_DEV_ADDR) { _loraDevAddr = kvp.Value as string; }
  			else if (kvp.Key == KEY_LORA_SF) { try { _loraSf = System.Convert.ToInt32(kvp.Value); } catch { _loraSf = null; } }
  			else if (kvp.Key == KEY_LORA_ADR) { try { _loraAdr = System.Convert.ToInt32(kvp.Value) != 0; } catch { _loraAdr = null; } }
  			else if (kvp.Key == KEY_BATTERY_VOLTAGE) { _vbat = (double) (decimal) kvp.Value; }
  			else if (kvp.Key == KEY_BATTERY_PERCENTAGE) { _batteryPercentage = (double) kvp.Value; }
  			else if (kvp.Key == KEY_DFREEMEM) { _freeMemory = (int) kvp.Value; }
  			else if (kvp.Key == KEY_DMEMSIZE) { _totalMemory = (int) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_FIRST_SENT) { _smsFirstSent = (DateTime) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_LAST_SENT) { _smsLastSent = (DateTime) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_CREATED_COUNT) { _smsCreatedCount = (int) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_SENT_COUNT) { _smsSentCount = (int) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_FAILE_COUNT) { _smsFailedCount = (int) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_DELETED_COUNT) { _smsDeletedCount = (int) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_QUEUE_COUNT) { _smsQueueCount = (int) kvp.Value; }
  			else if (kvp.Key == KEY_SMS_DAILY_COUNT) { _smsDailyCount = (int) kvp.Value; }
  			else if (kvp.Key == BR_SENSOR_SAFEMODE_KEY)
  			{
  				// Reset first so that a code outside 0 to 4 leaves the state Unsupported instead
  				// of keeping the previous value; for example 3 gives RTCBatteryMissing and 7 gives
  				// Unsupported.
  				_safeMode = SafeModeType.Unsupported;
  				int sf = System.Convert.ToInt32(kvp.Value);
  				if (sf == 0) { _safeMode = SafeModeType.NoActivity; }
  				else if (sf == 1) { _safeMode = SafeModeType.SafeMode; }
  				else if (sf == 2) { _safeMode = SafeModeType.Terminated; }
  				else if (sf == 3) { _safeMode = SafeModeType.RTCBatteryMissing; }
  				else if (sf == 4) { _safeMode = SafeModeType.TerminatedWithBatteryMissing; }
  			}
  			
  			else if (kvp.Key == BR_SENSOR_SAFEMODE_DNA_KEY)
  			{
  				// Switches to ModifiedDna only when the current safe-mode value's underlying
  				// number is 0 or less and the reported value is positive. The result therefore
  				// depends on whether the safe-mode item was treated first.
  				if (_safeMode <= 0 && System.Convert.ToInt32(kvp.Value) > 0)
  					_safeMode = SafeModeType.ModifiedDna;
  			}
  			
  			else if (kvp.Key == BR_SENSOR_GASAGE_KEY) { _gasCalibAge = (int) kvp.Value; }
  			else if (kvp.Key == GAS_COUNTER_KEY) { _gasCounter = (double) (decimal) kvp.Value; }
  			
  			else if (kvp.Key == KEY_DGAUGE) { _gauge = StringUtilities.getDoubleValue (kvp.Value as string); }
  			
  			// Reached for every key, matched or not, so AccessPointState also sees each item and
  			// handles its own network keys.
  			base.treatValue(kvp);
  		}
    	
    	/// <summary>
    	/// Battery state
    	/// </summary>
  		public virtual BatteryState BatteryState
  		{
  			get
  			{
  				// Thresholds in volts: above 3.0 is full, above 2.7 up to 3.0 is medium, and 2.7
  				// or below, including the unset 0, is low.
  				if (_vbat > 3.0) return BatteryState.FULL;
  				if (_vbat > 2.7) return BatteryState.MEDIUM;
  				return BatteryState.LOW;
  			}
  		}

        public double BatteryPercentage { get { return _batteryPercentage; } }
    }
}
