using com.zalrenex.wijilib.objects;
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib
{
	/// <summary>
	/// State device exchanging with computer.
	/// </summary>
	public class BaseSensorState : BaseRFState, IBaseSensorState
	{
		/// <summary>
		/// Defaults apply until the device reports: one probe, no cycle, no alarm timer, and -1
		/// meaning memory or percentage not yet known.
		/// </summary>
		protected int _probeCount = 1;
		protected bool _isConfigRecording = false;
		protected bool _isRecording = false;
		protected double _vbat = 0, _batteryPercentage = -1;
		protected int _cycle = 0, _timer = 0; // Current measuring cycle in time and measurings per cycle trigger alarm
		protected int _netLeaseRequest = 3;
		protected int _freeMeasuresMemory = -1;
		protected int _totalMeasuresMemory = -1;
		protected double[] _temperatures = null;
		protected double _gauge;
		
		public override BaseState getNew (DeviceState parent) { return new BaseSensorState (parent); }
		
		public BaseSensorState(DeviceState device) : base(device) { }
		
		/// <summary>
		/// Device is recording.
		/// </summary>
		public bool IsRecording { get { return _isRecording; } internal set { _isRecording = value; } }
		
		public double Gauge { get { return _gauge; } }
		
		/// <summary>
		/// Device battery voltage
		/// </summary>
		public double BatteryVoltage { get { return _vbat; } }
		/// <summary>
		/// Battery state
		/// </summary>
		public virtual BatteryState BatteryState { get { if (_vbat > 3.0) return objects.BatteryState.FULL; if (_vbat > 2.7) return objects.BatteryState.MEDIUM; return objects.BatteryState.LOW; } }

        public double BatteryPercentage { get { return _batteryPercentage; } }
        /// <summary>
		/// State measure cycle (s)
		/// </summary>
		public int CurrentMeasureInterval { get { return _cycle; } }
		/// <summary>
		/// Probes per cycle
		/// </summary>
		public int ProbeCount { get { return _probeCount; } }
		
		/// <summary>
		/// Last read temperatures
		/// </summary>
		public double[] CurrentTemperatures { get { return _temperatures; } }
		/// <summary>
		/// Clears readings and sets the probe count to 0, unlike the constructor default of 1.
		/// </summary>
		public void initTemperatures () { _temperatures = null; _probeCount = 0; }
		
		/// <summary>
		/// Counter before an alarm occurs.
		/// 0 indicates no alarm, greater values indicate alarm on boundary, trigger at end.
		/// </summary>
		public int CurrentTimer { get { return _timer; } }
		
		public int NetLeaseRequestNumber { get { return _netLeaseRequest; } }
		
		public DateTime DeviceDate { get { return _sensorDate; } }
		public DateTime StateDate { get { return _computerDate; } }
		public bool DateIsUtc { get { return _dateUtc; } }

		public int FreeMeasuresMemory { get { return _freeMeasuresMemory; } }
		public int TotalMeasuresMemory { get { return _totalMeasuresMemory; } }
		
		public override void treatValue(KeyValuePair<string, object> kvp)
		{
			// This key and the battery key below both write the battery voltage, so whichever
			// arrives last wins.
			if (kvp.Key == WijiSystemMessages.KEY_ADVTIME) { _vbat = Convert.ToDouble(kvp.Value); return; }
			if (kvp.Key == WijiSystemMessages.KEY_ACYCLE) { _cycle = Convert.ToInt32(kvp.Value); return; }
			if (kvp.Key == WijiSystemMessages.KEY_TIMER) { _timer = Convert.ToInt32(kvp.Value); return; }

			if (kvp.Key == BiiutSystemMessages.CONFIG_RECORD_KEY) { _isConfigRecording = (bool) kvp.Value; return; }
			if (kvp.Key == BiiutSystemMessages.BATTERY_KEY) { _vbat = Convert.ToDouble(kvp.Value); return; }
			if (kvp.Key == BiiutSystemMessages.SENSOR_KEY) {
				// An array gives one temperature per probe and sets the probe count to its length;
				// a missing reading is stored as -210. Any other value type leaves the previous
				// readings unchanged.
				if (kvp.Value is decimal?[])
				{
					_probeCount = ((decimal?[])kvp.Value).Length;
					_temperatures = new double[_probeCount];
					for (int i = 0; i < _probeCount; i++) _temperatures[i] = (double) (((decimal?[])kvp.Value)[i] ?? -210);
				}
				else if (kvp.Value is decimal?)
				{
					_probeCount = 1;
					_temperatures = new double[] { (double) ((decimal?) kvp.Value ?? -210) };
				}
				return;
			}
			if (kvp.Key == BiiutSystemMessages.MEASURE_COUNT_KEY) { _freeMeasuresMemory = Convert.ToInt32(kvp.Value); return; }
			if (kvp.Key == BiiutSystemMessages.MEMORY_SIZE_KEY) { _totalMeasuresMemory = Convert.ToInt32(kvp.Value); return; }

			// Only the text before the first space is parsed, so a value such as "12.5 V" yields
			// 12.5; the conversion follows the current culture.
			if (kvp.Key == WijiSystemMessages.KEY_BGAUGE) { _gauge = Convert.ToDouble((kvp.Value as string).Split (' ')[0]); return; }
			
			base.treatValue(kvp);
		}

		/// <summary>
		/// Interpret a line of configuration from a device.
		/// 
		/// A line is of the form "PARAM VALUE" (only one value).
		/// </summary>
		/// <param name="val">Configuration register and value</param>
		/// <returns>1 if the line is interpreted, 0 otherwise</returns>
		/// 
		/// <example>
		/// For example, "NETHI 027" will assign 27 to the HID state value.
		/// </example>
		public override int interpretConfigLine(KeyValuePair<string, string> val)
		{
			// An empty value is rejected before any key is examined, even for keys the base class
			// would handle.
			if (string.IsNullOrEmpty(val.Value)) return 0;

			if (val.Key.IndexOf(WijiDialog.CONFIG_CYCLE, StringComparison.Ordinal) == 0)
			{
				int? q = Utilities.getIntValue(val.Value);
				if (!q.HasValue) return 0;
				_cycle = q.Value;
				return 1;
			}

            // Configuration lines for keys other than these three are passed to the base
            // class.
            int dash;
			if ((dash = val.Key.IndexOf(WijiDialog.CONFIG_TIMER, StringComparison.Ordinal)) == 0)
			{
				int? q = Utilities.getIntValue(val.Value);
				if (!q.HasValue) return 0;
				_timer = q.Value;
			}
			else if ((dash = val.Key.IndexOf(WijiDialog.CONFIG_RECORD, StringComparison.Ordinal)) == 0)
			{
				// The prefix index is 0 at this point, so the search for the on keyword starts at
				// the beginning of the value and matches anywhere in it; any other value turns
				// recording off.
				_isConfigRecording = val.Value.IndexOf(WijiDialog.CONFIG_ON, dash, StringComparison.Ordinal) >= 0;
			}
			else return base.interpretConfigLine(val);

			return 1;
		}

        public override string ToString()
        {
            return "IsRecording: " + IsRecording + ", BatteryVoltage: " + BatteryVoltage + ", BatteryState: " + BatteryState + ", CurrentMeasureInterval: " + CurrentMeasureInterval + ", ProbeCount: " + ProbeCount;
        }
	}
}
