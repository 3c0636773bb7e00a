using System;
using com.zalrenex.binary;
using System.Collections.Generic;
using com.zalrenex.comport;

namespace com.zalrenex.wijilib
{
	/// <summary>
	/// Single process-wide manager. The instance is built eagerly, so every caller shares the same
	/// board list, last-data cache and subscribers.
	/// </summary>
	public sealed class WijiManager
	{
		private static WijiManager _instance = new WijiManager();
		public static WijiManager Instance
		{
			get
			{
				return _instance;
			}
		}

		private WijiManager()
		{
		}

		/// <summary>
		/// Keyed by sensor name. Each new event for a name replaces the previous one, so only the
		/// most recent data per sensor is kept.
		/// </summary>
		private Dictionary<string, BaseSensorUnsolicitedDataEvent> _lastUnsollicitedData = new Dictionary<string, BaseSensorUnsolicitedDataEvent>();

		public event EventHandler<WijiListChangedEventArgs> WijiListChanged;

		public class WijiListChangedEventArgs : EventArgs
		{
			WijiCom _wiji;
			bool _added;

			public WijiListChangedEventArgs(WijiCom wiji, bool added)
			{
				_wiji = wiji; _added = added;
			}
			public bool IsAdded()
			{
				return _added;
			}
			public WijiCom getWiji()
			{
				return _wiji;
			}
		}

		/// <summary>
		/// Rewires every known board against the current subscriber set. The event accessors below
		/// call this when a handler list goes from empty to non-empty or back.
		/// </summary>
		public void updateEventsPropagation()
		{
			lock (_communicationsLock)
			{
				foreach (WijiCom com in this._communications.Values) {
					SetEventsPropagation(com, true);
				}
			}
		}

		/// <summary>
		/// Every handler is detached before any is attached. Because this runs again for boards
		/// that are already wired, attaching without detaching first would deliver each event twice
		/// or more.
		/// </summary>
		private void SetEventsPropagation(WijiCom com, bool add)
		{
			com.SensorUnsolicitedData -= this.w_SensorUnsolicitedData;
			com.SensorActivity -= this.Com_SensorActivity;
			com.SensorUnsolicitedData -= this.Com_SensorUnsolicitedData;
			com.WijiEvent -= this.Com_WijiEvent;

			if (add)
			{
				// The cache handler is attached whenever add is true, even with no outside
				// subscribers, so getLastRfData keeps filling.
				com.SensorUnsolicitedData += this.w_SensorUnsolicitedData;
				if (this._sensorActivity != null)
				{
					com.SensorActivity += this.Com_SensorActivity;
				}
				if (this._sensorUnsolicitedData != null)
				{
					com.SensorUnsolicitedData += this.Com_SensorUnsolicitedData;
				}
				if (this._wijiEvent != null)
				{
					com.WijiEvent += this.Com_WijiEvent;
				}
			}
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so callers see later updates and can change it.
		/// </summary>
		public Dictionary<string, BaseSensorUnsolicitedDataEvent> getLastRfData()
		{
			return this._lastUnsollicitedData;
		}

		private void w_SensorUnsolicitedData(object sender, BaseSensorUnsolicitedDataEvent e)
		{
			this._lastUnsollicitedData[e.SensorName] = e;
		}

		/// <summary>
		/// Returns null when the sensor has sent nothing yet.
		/// </summary>
		public IMeasurement getDeviceRfData(string name)
		{
			BaseSensorUnsolicitedDataEvent u;
            if (this._lastUnsollicitedData.TryGetValue(name, out u))
			    return u.DataInterpreted;
			return null;
		}

		public IDataTypeProbe[] getDeviceRfDatatypes(string name)
		{
			IMeasurement m = getDeviceRfData(name);
			if (m != null)
				return m.getDataTypes();
			return null;
		}

		private void Com_WijiEvent(object sender, EventArgs e)
		{
			// The delegate is copied to a local first, so a concurrent unsubscribe between the
			// null check and the call cannot make it null.
			EventHandler<EventArgs> handler = this._wijiEvent;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		private void Com_SensorUnsolicitedData(object sender, BaseSensorUnsolicitedDataEvent e)
		{
			EventHandler<BaseSensorUnsolicitedDataEvent> handler = this._sensorUnsolicitedData;
			if (handler != null)
			{
                handler(sender, e);
			}
		}

		private void Com_SensorActivity(object sender, BaseSensorActivityEvent e)
		{
			EventHandler<BaseSensorActivityEvent> handler = this._sensorActivity;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
            
        private void OnWijiListChanged(WijiCom com, bool added)
        {
            // Wiring happens before WijiListChanged fires, so listeners can already receive that
            // board's sensor events.
            SetEventsPropagation(com, added);
            if (this.WijiListChanged != null)
            {
				this.WijiListChanged(this, new WijiListChangedEventArgs(com, added));
			}
		}
		// Other stuffs 
		private FirmwareList _globalFirmwareList = null;
		public FirmwareList GlobalFirmwareList
		{
			// Built on first read. A null assigned through the setter is replaced by a fresh list
			// on the next read.
			get { if (_globalFirmwareList == null) _globalFirmwareList = new FirmwareList(null); return _globalFirmwareList; }
			set
			{
				_globalFirmwareList = value;
			}
		}
		//The WijiCom factory
		private IWijiComFactory _wijiComFactory = new WijiComFactory();
		public IWijiComFactory WijiComFactory
		{
			get 
				{ return _wijiComFactory; }
			set
			{
				lock (_communicationsLock)
				{
					if (value == null) 
						throw new ArgumentNullException();
					_wijiComFactory = value; 
				}
			}
		}

		// Handle the communication list. None should exist 2 times in this list.
        private Object _communicationsLock = new Object();
        internal Dictionary<ICom, WijiCom> _communications = new Dictionary<ICom, WijiCom>();

		/// <summary>
		/// Creates and registers a board only the first time an interface is seen. The list-changed
		/// notification is raised outside the lock and only for a new board.
		/// </summary>
		public WijiCom getCommunication(ICom communicationInterface)
		{
			WijiCom Tcom = null;
			lock (_communicationsLock)
				if (!_communications.ContainsKey(communicationInterface))
					Tcom = _communications[communicationInterface] = _wijiComFactory.getWijiCom(communicationInterface);
			if (Tcom != null)
				OnWijiListChanged(Tcom, true);
			return _communications[communicationInterface];
		}
        public void updateWijiChanged(WijiCom w)
        {
            OnWijiListChanged(w, true);
        }
		public bool hasCommunication(ICom communicationInterface)
		{
			lock (_communicationsLock)
				return _communications.ContainsKey(communicationInterface);
		}
		public ICom getComPortFromName(string comName)
		{
			lock (_communicationsLock)
				foreach (ICom com in _communications.Keys)
					if (string.Equals(com.ToString(), comName))
						return com;
			return null;
		}
		/// <summary>
		/// Unregisters by the board's interface. If that interface is not registered, nothing
		/// changes and no event fires.
		/// </summary>
		public void RemoveTempCommunication(WijiCom tempCommunication)
		{
			WijiCom com = null;
			lock (_communicationsLock)
				if (_communications.ContainsKey(tempCommunication.CommunicationInterface))
				{
					_communications.Remove(tempCommunication.CommunicationInterface);
					com = tempCommunication;
				}
			if (com != null)
				OnWijiListChanged(com,false);
		}
        
        public IEnumerable<WijiCom> getCommunications()
        {
            lock (_communicationsLock)
                return new List<WijiCom>(_communications.Values).ToArray();
        }
		/// <summary>
		/// Starts from tc and msli and never returns a board equal to tc from the loop. When msli
		/// is null, every other board that knows the sensor replaces the pick, so the last one
		/// enumerated wins. Otherwise another board is chosen only when msli has address 0, the
		/// candidate has a non-zero address, and it is nearer than the current pick.
		/// </summary>
		internal WijiCom getTempCommunicationForSensor(ulong sensor, SensorLinkInfo msli, WijiCom tc)
		{
			WijiCom rwc = tc;
			SensorLinkInfo rli = msli;
			IEnumerable<WijiCom> boards;
			lock (_communicationsLock)
				boards = new List<WijiCom>(_communications.Values);
			foreach (WijiCom w in boards)
				if (w != tc)
				{
					SensorLinkInfo s = w.getSensorInfos(sensor);
					if (s != null)
					{
						// We want the nearest board if several breeds this sensor
						if (msli == null || ((msli.Address == 0) && (s.Address > 0) && ((rli == null) || s.isNearer(rli))))
						{
							rli = s;
							rwc = w;
						}
					}
				}
			return rwc;
		}

        private EventHandler<BaseSensorActivityEvent> _sensorActivity;
        public event EventHandler<BaseSensorActivityEvent> SensorActivity
        {
            add
            {
                // Rewiring is needed only when the first handler arrives, because until then
                // Com_SensorActivity is not attached to any board.
                bool _needupdate = this._sensorActivity == null;
                this._sensorActivity += value;
                if (_needupdate)
                    updateEventsPropagation();
            }
            remove
            {
                // Rewiring happens whenever a handler existed before removal. After the last
                // handler is removed, boards are then detached from the forwarder.
                bool _notneedupdate = this._sensorActivity == null;
                this._sensorActivity -= value;
                if (!_notneedupdate)
                    updateEventsPropagation();
            }
        }
        private EventHandler<BaseSensorUnsolicitedDataEvent> _sensorUnsolicitedData;
        public event EventHandler<BaseSensorUnsolicitedDataEvent> SensorUnsolicitedData
        {
            add
            {
                bool _needupdate = this._sensorUnsolicitedData == null;
                this._sensorUnsolicitedData += value;
                if (_needupdate)
                    updateEventsPropagation();
            }
            remove
            {
                bool _notneedupdate = this._sensorUnsolicitedData == null;
                this._sensorUnsolicitedData -= value;
                if (!_notneedupdate)
                    updateEventsPropagation();
            }
        }
        private EventHandler<EventArgs> _wijiEvent;
        public event EventHandler<EventArgs> WijiEvent
        {
            add
            {
                bool _needupdate = this._wijiEvent == null;
                this._wijiEvent += value;
                if (_needupdate)
                    updateEventsPropagation();
            }
            remove
            {
                bool _notneedupdate = this._wijiEvent == null;
                this._wijiEvent -= value;
                if (!_notneedupdate)
                    updateEventsPropagation();
            }
        }
	}
}
