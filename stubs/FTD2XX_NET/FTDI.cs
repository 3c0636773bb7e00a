// Stand-in for FTD2XX_NET (FTDI's .NET wrapper of the D2XX USB driver): each device is a TCP connection to 127.0.0.1.
//
// Devices come from the setting AVELOUR_FTDI_PORTS, read from the environment variable of that
// name, else from the appSettings key of that name in the program's .config file:
//     AVELOUR_FTDI_PORTS="SERIAL1=PORT1,SERIAL2=PORT2"      e.g. "FT1234AB=7001"
// One device per serial number, reached at 127.0.0.1:PORT. The device list holds the devices
// that are open in this process and those whose port accepts a connection (the probe connects
// and closes at once, so the device end must take a connection that closes without a byte).
// The line settings (baud rate, data bits, flow control) are checked but have no effect on a
// socket; the read and write timeouts apply to Read and Write.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public const string PortsSetting = "AVELOUR_FTDI_PORTS";

        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
        }

        public class FT_DATA_BITS
        {
            public const byte FT_DATA_BITS_7 = 0x07;
            public const byte FT_DATA_BITS_8 = 0x08;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0x00;
            public const byte FT_STOP_BITS_2 = 0x02;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0x00;
            public const byte FT_PARITY_ODD = 0x01;
            public const byte FT_PARITY_EVEN = 0x02;
            public const byte FT_PARITY_MARK = 0x03;
            public const byte FT_PARITY_SPACE = 0x04;
        }

        public class FT_FLOW_CONTROL
        {
            public const ushort FT_FLOW_NONE = 0x0000;
            public const ushort FT_FLOW_RTS_CTS = 0x0100;
            public const ushort FT_FLOW_DTR_DSR = 0x0200;
            public const ushort FT_FLOW_XON_XOFF = 0x0400;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        // Serial numbers of the devices opened in this process, so that a second open fails as with the driver.
        private static readonly HashSet<string> _openSerials = new HashSet<string>();

        private Socket _socket;
        private string _serial;
        private List<string> _deviceList;
        private uint _readTimeout = 1000;
        private uint _writeTimeout = 1000;

        public bool IsOpen
        {
            get { return _socket != null; }
        }

        /// <summary>
        /// Configured devices, serial number to port, in the order of the setting.
        /// </summary>
        private static List<KeyValuePair<string, int>> getConfiguredDevices()
        {
            string setting = Environment.GetEnvironmentVariable(PortsSetting);
            if (string.IsNullOrEmpty(setting))
            {
                setting = ConfigurationManager.AppSettings[PortsSetting];
            }
            List<KeyValuePair<string, int>> devices = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(setting))
            {
                return devices;
            }
            foreach (string entry in setting.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split('=');
                int port;
                if (kv.Length == 2 && kv[0].Trim().Length > 0 && int.TryParse(kv[1].Trim(), out port) && port > 0 && port < 65536)
                {
                    devices.Add(new KeyValuePair<string, int>(kv[0].Trim(), port));
                }
            }
            return devices;
        }

        private static int getPort(string serial)
        {
            foreach (KeyValuePair<string, int> device in getConfiguredDevices())
            {
                if (device.Key == serial)
                {
                    return device.Value;
                }
            }
            return -1;
        }

        /// <summary>
        /// A socket connected to 127.0.0.1:port, or null when nothing accepts there (on loopback a
        /// connection is taken or refused at once, so it is made directly).
        /// </summary>
        private static Socket connect(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
                socket.NoDelay = true;
                return socket;
            }
            catch (SocketException)
            {
            }
            socket.Close();
            return null;
        }

        /// <summary>
        /// Builds the device list (open devices and those that answer) and gives its length.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, int> device in getConfiguredDevices())
            {
                bool open;
                lock (_openSerials)
                {
                    open = _openSerials.Contains(device.Key);
                }
                if (!open)
                {
                    Socket probe = connect(device.Value);
                    if (probe == null)
                    {
                        continue;
                    }
                    probe.Close();
                }
                list.Add(device.Key);
            }
            _deviceList = list;
            devcount = (uint)list.Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills the array with the list built by the last GetNumberOfDevices (built now if none).
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (_deviceList == null)
            {
                uint count = 0;
                GetNumberOfDevices(ref count);
            }
            if (devicelist == null || devicelist.Length < _deviceList.Count)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }
            for (int i = 0; i < _deviceList.Count; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE();
                devicelist[i].SerialNumber = _deviceList[i];
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            if (IsOpen)
            {
                Close();
            }
            int port = getPort(serialnumber);
            if (port < 0)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            lock (_openSerials)
            {
                if (_openSerials.Contains(serialnumber))
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                _openSerials.Add(serialnumber);
            }
            Socket socket = connect(port);
            if (socket == null)
            {
                lock (_openSerials)
                {
                    _openSerials.Remove(serialnumber);
                }
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            _socket = socket;
            _serial = serialnumber;
            _socket.SendTimeout = (int)_writeTimeout;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetSerialNumber(out string SerialNumber)
        {
            SerialNumber = IsOpen ? _serial : string.Empty;
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            if (BaudRate == 0)
            {
                return FT_STATUS.FT_INVALID_BAUD_RATE;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            if ((DataBits != FT_DATA_BITS.FT_DATA_BITS_7 && DataBits != FT_DATA_BITS.FT_DATA_BITS_8)
                || (StopBits != FT_STOP_BITS.FT_STOP_BITS_1 && StopBits != FT_STOP_BITS.FT_STOP_BITS_2)
                || Parity > FT_PARITY.FT_PARITY_SPACE)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetFlowControl(ushort FlowControl, byte Xon, byte Xoff)
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            if (FlowControl != FT_FLOW_CONTROL.FT_FLOW_NONE && FlowControl != FT_FLOW_CONTROL.FT_FLOW_RTS_CTS
                && FlowControl != FT_FLOW_CONTROL.FT_FLOW_DTR_DSR && FlowControl != FT_FLOW_CONTROL.FT_FLOW_XON_XOFF)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Read and write timeouts in milliseconds (0: a read returns what is there, a write does not time out).
        /// </summary>
        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            _readTimeout = ReadTimeout;
            _writeTimeout = WriteTimeout;
            _socket.SendTimeout = (int)WriteTimeout;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            _socket.Close();
            _socket = null;
            lock (_openSerials)
            {
                _openSerials.Remove(_serial);
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Resets the line: what the device sent and was not read yet is dropped.
        /// </summary>
        public FT_STATUS ResetDevice()
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            try
            {
                byte[] drop = new byte[4096];
                while (_socket.Available > 0)
                {
                    _socket.Receive(drop, Math.Min(drop.Length, _socket.Available), SocketFlags.None);
                }
            }
            catch (SocketException)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Bytes received and not read yet; FT_IO_ERROR once the device end has closed the connection.
        /// </summary>
        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            try
            {
                int available = _socket.Available;
                if (available == 0 && _socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0)
                {
                    return FT_STATUS.FT_IO_ERROR; // readable with nothing to read: closed by the device
                }
                RxQueue = (uint)_socket.Available;
                return FT_STATUS.FT_OK;
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        /// <summary>
        /// Reads up to numBytesToRead bytes, waiting at most the read timeout for them; fewer
        /// bytes (even none) when the timeout passes, as the driver does.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            if (dataBuffer == null || numBytesToRead > dataBuffer.Length)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(_readTimeout);
            try
            {
                while (numBytesRead < numBytesToRead)
                {
                    int available = _socket.Available;
                    if (available > 0)
                    {
                        int n = _socket.Receive(dataBuffer, (int)numBytesRead, (int)Math.Min((uint)available, numBytesToRead - numBytesRead), SocketFlags.None);
                        numBytesRead += (uint)n;
                        continue;
                    }
                    double left = (deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                    {
                        break;
                    }
                    if (_socket.Poll((int)Math.Min(left * 1000, int.MaxValue), SelectMode.SelectRead) && _socket.Available == 0)
                    {
                        // closed by the device
                        return numBytesRead > 0 ? FT_STATUS.FT_OK : FT_STATUS.FT_IO_ERROR;
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!IsOpen)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            if (dataBuffer == null || numBytesToWrite < 0 || numBytesToWrite > dataBuffer.Length)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }
            try
            {
                numBytesWritten = (uint)_socket.Send(dataBuffer, 0, numBytesToWrite, SocketFlags.None);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
            return FT_STATUS.FT_OK;
        }
    }
}
