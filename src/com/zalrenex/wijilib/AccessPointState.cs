using System;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib
{
	/// <summary>
	/// State of a Biiut Access Point
	/// </summary>
	public class AccessPointState : BaseRFState, IAccessPointState
	{
		/// <summary>
		/// The -1 initial values mean "not yet reported"; each is only replaced when a status value
		/// or a parsable configuration line arrives.
		/// </summary>
		private int _lid = -1; // Lowest ID in net
		private int _hid = -1; // Highest ID in net: HID-LID = #Devices
		private int _poolfirst = -1; // Device ID range start
		private int _poollast = -1; // Device ID range end
		private int _lease = -1; // Lease, in hours, for assigned addresses
		private AddressAllocationType _jmode = AddressAllocationType.DynamicAllocation;

		public AccessPointState(DeviceState device) : base(device) { }

		public override BaseState getNew(DeviceState parent) { return new AccessPointState(parent); }

		/// <summary>
		/// Lowest end-device ID
		/// </summary>
		public int NetLID { get { return _lid; } }
		/// <summary>
		/// Highest end-device ID
		/// </summary>
		public int NetHID { get { return _hid; } }

		/// <summary>
		/// Net address allocation type
		/// </summary>
		public AddressAllocationType NetAddressAllocationType { get { return _jmode; } set { _jmode = value; } }

		/// <summary>
		/// First address of the range dedicated to end-devices
		/// </summary>
		public int NetAddressPoolBegin { get { return _poolfirst; } }

		/// <summary>
		/// Last address of the range dedicated to end-devices
		/// </summary>
		public int NetAddressPoolEnd { get { return _poollast; } }

		/// <summary>
		/// Lease time, in hours, for dynamically assigned addresses
		/// </summary>
		public int NetLease { get { return _lease; } set { _lease = value; } }

		/// <summary>
		/// Dialog protocol version.
		/// </summary>
		public int DialogProtocolVersion
		{
			get
			{
				// Access points speak protocol 1 only when the firmware software type is exactly
				// 1; any other type, including unset, gives 2. Devices of no known family give -1.
				if (DeviceInformations.isAccessPoint (DeviceType))
					return FirmwareSoftwareType != 1 ? 2 : 1;
				if (DeviceInformations.isBridgeBox (DeviceType) || DeviceInformations.isV3 (DeviceType))
					return 2;
				return -1;
			}
		}

		/// <summary>
		/// Treat specific access point keys
		/// </summary>
		/// <param name="kvp">Data item</param>
		public override void treatValue(System.Collections.Generic.KeyValuePair<string, object> kvp)
		{
			// Each key is consumed here and returns early, so the base class never sees these six
			// keys; unlisted keys fall through to the base handler.
			if (kvp.Key == WijiSystemMessages.KEY_NETLO) { _lid = (int) kvp.Value; return; }
			if (kvp.Key == WijiSystemMessages.KEY_NETHI) { _hid = (int) kvp.Value; return; }
			if (kvp.Key == WijiSystemMessages.KEY_NETLEASE) { _lease = (int) kvp.Value; return; }
			if (kvp.Key == WijiSystemMessages.KEY_NETARANGES) { _poolfirst = (int) kvp.Value; return; }
			if (kvp.Key == WijiSystemMessages.KEY_NETARANGEE) { _poollast = (int) kvp.Value; return; }
			// The value must already be boxed as the enum or its underlying type; any other boxed
			// type makes the cast throw.
			if (kvp.Key == WijiSystemMessages.KEY_NETMODE) { _jmode = (AddressAllocationType) kvp.Value; return; }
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
		public override int interpretConfigLine(System.Collections.Generic.KeyValuePair<string, string> val)
		{
			// Keys are matched by ordinal prefix, so a key that merely starts with the register
			// name is also accepted.
			if (val.Key.IndexOf(WijiDialog.CONFIG_NETLO, System.StringComparison.Ordinal) == 0)
			{
				int? q = Utilities.getIntValue(val.Value);
				// An unparsable value leaves the previous state untouched and reports the line as
				// not interpreted.
				if (!q.HasValue) return 0;
				_lid = q.Value;
				return 1;
			}
			if (val.Key.IndexOf(WijiDialog.CONFIG_NETHI, System.StringComparison.Ordinal) == 0)
			{
				int? q = Utilities.getIntValue(val.Value);
				if (!q.HasValue) return 0;
				_hid = q.Value;
				return 1;
			}
			if (val.Key.IndexOf(WijiDialog.CONFIG_NETLEASE, System.StringComparison.Ordinal) == 0)
			{
				int? q = Utilities.getIntValue(val.Value);
				if (!q.HasValue) return 0;
				_lease = q.Value;
				return 1;
			}
			if (val.Key.IndexOf(WijiDialog.CONFIG_NETRANGEA, System.StringComparison.Ordinal) == 0)
			{
				int? q = Utilities.getIntValue(val.Value);
				if (!q.HasValue) return 0;
				_poolfirst = q.Value;
				// A range such as "10-50" sets both ends and returns 2; without a dash, or if the
				// part after it does not parse, only the start is set and 1 is returned. A dash at
				// position 0 is ignored.
				int dash;
				if ((dash = val.Value.IndexOf('-')) > 0)
				{
					q = Utilities.getIntValue(val.Value, dash, val.Value.Length);
					if (q.HasValue)
					{
						_poollast = q.Value;
						return 2;
					}
				}

				return 1;
			}
			if (val.Key.IndexOf(WijiDialog.CONFIG_NETMODE, System.StringComparison.Ordinal) == 0)
			{
				// Matching is case-insensitive and by substring, checked in this order, so a value
				// containing more than one keyword takes the first match.
				if (val.Value.IndexOf(WijiDialog.CONFIG_NET_VALUE_DYN, System.StringComparison.OrdinalIgnoreCase) >= 0)
					_jmode = AddressAllocationType.DynamicAllocation;
				else if (val.Value.IndexOf(WijiDialog.CONFIG_NET_VALUE_MAC, System.StringComparison.OrdinalIgnoreCase) >= 0)
					_jmode = AddressAllocationType.AllocationByMAC;
				else if (val.Value.IndexOf(WijiDialog.CONFIG_NET_VALUE_MAN, System.StringComparison.OrdinalIgnoreCase) >= 0)
					_jmode = AddressAllocationType.ManualAllocation;
				else return 0;
				return 1;
			}

			return base.interpretConfigLine(val);
		}
	}
}
