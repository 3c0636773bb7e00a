using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using FTD2XX_NET;
using com.zalrenex.comport;

namespace com.zalrenex.wijilib.comport
{
    /// <summary>
    /// Implements ICom for FTDI devices using FTD2XX_NET
    /// </summary>
    public class FTDICom : com.zalrenex.comport.ICom, com.zalrenex.comport.IAdvancedCom, IDisposable
    {
        private static int _isSearchingWiji = -1;
        private static bool _keepPortsOpen = false;
        private static bool _waitForConnections = false;
        private static bool _cancelSearch = true;
        private static int _searchingLoopsFinished = 0;

        private static uint _baudrate = 115200;

        private static object _searchingSync = new object();
        private static object _connectLock = new object();

        private string _serial;

        private FTDI _ftdi;

        public static void StartSearchingWiji(bool keepPortsOpen, bool waitForConnections)
        {
            _cancelSearch = false;
            if (_isSearchingWiji >= 0) return;
            _isSearchingWiji = 0;
            _searchingLoopsFinished = 0;
            _keepPortsOpen = keepPortsOpen;
            _waitForConnections = waitForConnections;
            System.Threading.Thread thread = new System.Threading.Thread(StartSearchingWijiThread);
            thread.Name = "StartSearchingWiji FTDI Thread";
            thread.IsBackground = true;
            thread.Start();
            com.zalrenex.comport.Threads.threads.Add(thread);
        }

        public static void SetBaudrate(uint baudrate)
        {
            _baudrate = baudrate;
        }

        private static void StartSearchingWijiThread()
        {
            _isSearchingWiji = 0;
            _searchingLoopsFinished = 0;
#if TRACE
            Trace.WriteLine("Start  StartSearchingWiji Thread");
#endif
            if (!_keepPortsOpen)
            {
                List<WijiCom> comToRemove = new List<WijiCom>();

                foreach (WijiCom wijicom in WijiManager.Instance.getCommunications())
                {
                    if (wijicom.CommunicationInterface is FTDICom)
                    {
                        comToRemove.Add(wijicom);
                    }
                }
                while (comToRemove.Count != 0)
                {
                    try
                    {
                        WijiCom wijicom = comToRemove[comToRemove.Count - 1];
                        comToRemove.RemoveAt(comToRemove.Count - 1);
                        wijicom.CommunicationInterface.Disconnect();
                        wijicom.Dispose();
                    }
                    catch { }
                }
            }
            string[] lastSeenSerials = null;
            do
            {
                if (_cancelSearch) break;

                string[] serials = getDeviceSerials();
                if (serials == null) serials = new string[0];
                int lastLoopsCount = _searchingLoopsFinished;
                #region Récupération des nouveaux ports ouverts ou qui viennent d'être refermés dans la liste
                lock (_searchingSync)
                {
                    foreach (string serial in serials)
                    {
                        ICom com = WijiManager.Instance.getComPortFromName(serial);
                        if (com == null || _searchingLoopsFinished == 0)
                        {
                            if (!string.IsNullOrEmpty(serial)) com = new FTDICom(serial);
                        }
                        if (com != null)
                        {
                            try
                            {
                                Thread thread = new Thread(TestComPort);
                                thread.Name = "TestComPort " + com.ToString() + " Thread";
                                thread.IsBackground = true;
                                thread.Start(com);
                                _isSearchingWiji++;
                                Threads.threads.Add(thread);
                            }
                            catch { }
                        }
                    }
                }
                #endregion
                #region cache les loup/wiji qui ne sont plus listés
                if (_waitForConnections && !_cancelSearch)
                {
                    do
                    {
                        Thread.Sleep(500);
                    } while (_searchingLoopsFinished == lastLoopsCount && !_cancelSearch
                        && _waitForConnections && _isSearchingWiji > 0);
                }
                if (lastSeenSerials != null)
                {
                    foreach (string serial in lastSeenSerials)
                    {
                        if (Array.IndexOf(serials, serial) < 0)
                        {
                            try
                            {
                                ICom com = WijiManager.Instance.getComPortFromName(serial);
                                if (com != null && WijiManager.Instance.hasCommunication(com))
                                {
                                    WijiManager.Instance.getCommunication(com).Dispose();
                                }
                            }
                            catch { }
                        }
                    }
                }
                lastSeenSerials = serials;
                #endregion
            }
            while (_waitForConnections);
            if (_isSearchingWiji == 0) _isSearchingWiji = -1;
            try
            {
                Threads.threads.Remove(Thread.CurrentThread);
            }
            catch { }
#if TRACE
            Trace.WriteLine("Stop  StartSearchingWiji Thread");
#endif
        }

        private static void TestComPort(object serialCom)
        {
            try
            {
                ICom com = (ICom)serialCom;
                if (DevicePasswordManager.IsLoginError(com.ToString()))
                {
                    return;
                }
                else if (!_cancelSearch)
                {
                    bool wasConnected = com.IsConnected;
                    // Open COM Port
                    if (com.Connect())
                    {
                        if (serialCom is IAdvancedCom && !((IAdvancedCom)serialCom).CanSendDatas)
                        {
                            #region Com déjà ouvert par une autre appli
                            try
                            {
                                if (com.IsConnected) com.Disconnect();
                                if (com is IDisposable) ((IDisposable)com).Dispose();
                            }
                            catch { }
                            #endregion
                        }
                        else
                        {
                            bool isWiji = true;
                            bool wasLocked = false;

                            if (!wasConnected)
                                Trace.WriteLine("Open " + serialCom.ToString());

                            #region Test if is a Wiji
                            if (!WijiManager.Instance.hasCommunication(com) || !wasConnected)
                            {
                                try
                                {
                                    isWiji = false;
                                    byte[] console_enter = new byte[] { 0x0D };
                                    byte[] console_ang = new byte[] { (byte)'s', (byte)'n', (byte)'\r' };

                                    // Switch to console mode
                                    com.Write(console_enter);
                                    com.ReadByte(500);
                                    com.Write(console_enter);
                                    com.Read(500);
                                    // get access point sn
                                    if (com.Write(console_ang))
                                    {
                                        int phase = 0;
                                        int b = -1;
                                        int beginTime = System.Environment.TickCount + 1500;
                                        int nbPasswordRequested = 0;
                                        string deviceName = "";
                                        bool ipAddressRead = false;
                                        while ((b = com.ReadByte(1500)) >= 0)
                                        {
                                            if (!ipAddressRead && b == 'I')
                                            {
                                                if (com.DataAvailable() >= 16
                                                    && com.ReadByte(1500) == 'J')
                                                {
                                                    deviceName += "IJ";
                                                    for (int i = 0; i < 14; i++)
                                                    {
                                                        b = com.ReadByte(1500);
                                                        if (b < 0) break;
                                                        deviceName += ((char)b).ToString();
                                                    }
                                                    ipAddressRead = true;
                                                }
                                            }
                                            if (b == '#') phase = 1;
                                            else if (ipAddressRead && b == 'P' && com.DataAvailable() >= 7
                                                && com.ReadByte(1500) == 'a'
                                                && com.ReadByte(1500) == 's'
                                                && com.ReadByte(1500) == 's'
                                                && com.ReadByte(1500) == 'w'
                                                && com.ReadByte(1500) == 'o'
                                                && com.ReadByte(1500) == 'r'
                                                && com.ReadByte(1500) == 'd'
                                                && com.ReadByte(1500) == ':')
                                            {
                                                bool isPasswordRequestAllowed = DevicePasswordManager.CanRequestPassword();
                                                wasLocked = true;
                                                string passwd = null;
                                                if (isPasswordRequestAllowed)
                                                {
                                                    try
                                                    {
                                                        passwd = DevicePasswordManager.GetPassword(
                                                            deviceName, nbPasswordRequested > 0,
                                                            null);
                                                    }
                                                    catch (System.Exception)
                                                    {
                                                        break;
                                                    }

                                                    com.Read(500);
                                                    Thread.Sleep(100);
                                                }
                                                if (passwd != null)
                                                {
                                                    com.Write(System.Text.Encoding.ASCII.GetBytes(passwd + '\r'));
                                                    Thread.Sleep(1000);
                                                }
                                                ipAddressRead = false;
                                                deviceName = "";
                                                if (passwd != null) nbPasswordRequested++;
                                            }
                                            else if (b == ' ' && phase == 1)
                                            {
                                                isWiji = true;
                                                if ((nbPasswordRequested > 0 | wasLocked))
                                                {
                                                    wasLocked = true;
                                                }
                                                com.Write(console_enter);
                                                break;
                                            }
                                            if (ETCU.GE(System.Environment.TickCount, beginTime + (wasLocked ? 30000 : 0))
                                                && com.DataAvailable() <= 0) break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            #endregion
                            #region Setup mailbox requests
                            if (isWiji)
                            {
                                bool alreadyInList = WijiManager.Instance.hasCommunication(com);
                                WijiCom wijiCom = WijiManager.Instance.getCommunication(com);
                                string fromField = com.ToString();
                                string old_sn = wijiCom.getAccessPointSn() ?? "";
                                bool alreadyLocked = wasLocked
                                    || DevicePasswordManager.HasPasswordBeenRequested(fromField)
                                    || (!string.IsNullOrEmpty(old_sn) && DevicePasswordManager.HasPasswordBeenRequested(old_sn));
                                BaseState state = wijiCom.GetCurrentAccessPointState();
                                if (!wasConnected || alreadyLocked || (state == null && !alreadyInList))
                                    // wiji pas connue, on récupère son état
                                    wijiCom.TestConnected();
                                state = wijiCom.GetCurrentAccessPointState();

                                if (!_keepPortsOpen && state == null)
                                {
                                    bool isLoginCanceled = DevicePasswordManager.IsLoginCanceled(fromField)
                                         || (!string.IsNullOrEmpty(old_sn) && DevicePasswordManager.IsLoginCanceled(old_sn));
                                    bool isLoginError = DevicePasswordManager.IsLoginError(fromField);
                                    if (!alreadyLocked || isLoginCanceled || isLoginError)
                                    {
                                        wijiCom.Dispose();
                                    }
                                }
                            }
                            else if (!wasConnected)
                            {
                                try
                                {
                                    if (com.IsConnected) com.Disconnect();
                                }
                                catch { }
                            }
                            #endregion
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    if (WijiManager.Instance.hasCommunication((ICom)serialCom)) WijiManager.Instance.getCommunication((ICom)serialCom).Dispose();
                    else ((ICom)serialCom).Disconnect();
                }
                catch { }
            }
            lock (_searchingSync)
            {
                _isSearchingWiji--;
                if (_isSearchingWiji == 0)
                {
                    if (!_waitForConnections) _isSearchingWiji = -1;
                    _searchingLoopsFinished++;
                }
            }

            try
            {
                Threads.threads.Remove(Thread.CurrentThread);
            }
            catch { }


        }

        public static void CancelSearching()
        {
            _cancelSearch = true;
            _waitForConnections = false;
        }
        public static bool HasFinishedSearchingWiji()
        {
            return _isSearchingWiji < 0;
        }
        public static int getFinishedSearchingWijiLoops()
        {
            return _searchingLoopsFinished;
        }

         /// <summary>
        /// Récupère la liste des numéros de série des périphériques FTDI
        /// </summary>
        /// <returns>liste des noms "FTDI numéro" ou null en cas d'erreur</returns>
        public static string[] getDeviceSerials()
        {
            uint numberOfDevices = 0;
            FTDI ftdi = new FTDI();
            if (ftdi.GetNumberOfDevices(ref numberOfDevices)==FTDI.FT_STATUS.FT_OK)
            {
                if (numberOfDevices==0) return new string[0];
                FTDI.FT_DEVICE_INFO_NODE[] devicesInfos = new FTDI.FT_DEVICE_INFO_NODE[numberOfDevices];
                string[] deviceNames = new string[numberOfDevices];
                if (ftdi.GetDeviceList(devicesInfos) == FTDI.FT_STATUS.FT_OK)
                {
                    for (uint i=0; i<numberOfDevices; i++)
                    {
                        if (devicesInfos[i] != null)
                        {
                            deviceNames[i] = "FTDI " + devicesInfos[i].SerialNumber;
                        }
                        else
                        {
                            deviceNames[i] = string.Empty;
                        }
                    }
                }
                return deviceNames;
            }
            return null;
        }

        public static ICom[] getComs()
        {
            string[] serials = getDeviceSerials();
            if(serials != null)
            {
                ICom[] coms = new ICom[serials.Length];
                for (int i=0; i < serials.Length; i++)
                {
                    coms[i] = new FTDICom(serials[i]);
                }
                return coms;
            }

            return new ICom[0];
        }

        public FTDICom(string serial)
        {
            _ftdi = new FTDI();

            if (serial == null || !serial.StartsWith("FTDI "))
            {
                throw new ArgumentException();
            }
            _serial = serial;
        }

        public bool Connect()
        {
            if (this.IsConnected)
            {
                return true;
            }

            // Sometimes, FTDIdriver have some trouble to open
            string openedserial = null;
            FTDI.FT_STATUS status;
            for(int i=0; i<5; ++i)
            {
                lock(_connectLock)
                {
                    status = this._ftdi.OpenBySerialNumber(_serial.Substring(5));
                }
                if (status != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }
                status = this._ftdi.GetSerialNumber(out openedserial);
                if (status != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }
                if (_serial.Substring(5) == openedserial)
                {
                    break;
                }

                Thread.Sleep(100);
            }
            if (_serial.Substring(5) != openedserial)
            {
                return false;
            }

            status = this._ftdi.SetBaudRate(FTDICom._baudrate);
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            // 8 data bits, 1 stop bit, no parity
            status = this._ftdi.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_DATA_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            // RTS/CTS Flow Control
            status = this._ftdi.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13);
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            // Set Timeout
            status = this._ftdi.SetTimeouts(1000, 1000);
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            if (this.IsConnected)
            {
                ComLogger.log(this.ToString(), "Com Opened");
            }
            return true;
        }

        public bool Disconnect()
        {
            this._ftdi.Close();
            this._ftdi.ResetDevice();

            if (!this.IsConnected)
            {
                ComLogger.log(this.ToString(), "Com Closed");
            }

            return !this.IsConnected;
        }

        public bool IsConnected
        {
            get {
                if (this._ftdi.IsOpen)
                {
                    uint avail = 0;
                    if(this._ftdi.GetRxBytesAvailable(ref avail) == FTDI.FT_STATUS.FT_OK)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public byte[] Read(int timeout)
        {
            uint read = 0;
            // As SerialCom, the read waits up to its timeout for the first bytes to come.
            for (int end = Environment.TickCount + timeout; DataAvailable() <= 0 && ETCU.GT(end, Environment.TickCount); )
                Thread.Sleep(10);
            byte[] bytes = new byte[DataAvailable()];
            if (this._ftdi.Read(bytes, (uint)bytes.Length, ref read) != FTDI.FT_STATUS.FT_OK)
            {
                return null;
            }

            ComLogger.log(this.ToString(), ComLogger.ComType.read, bytes, 0, (int)read);
            return bytes;

        }

        public int Read(int timeout, byte[] buffer, int offset, int length)
        {
            uint read = 0;
            byte[] data = buffer;
            if(offset > 0)
            {
                data = new byte[length];
            }
            // The driver waits for the bytes as long as its read timeout: the one of this read.
            this._ftdi.SetTimeouts((uint)Math.Max(timeout, 0), 1000);
            if (this._ftdi.Read(data, (uint)length, ref read) != FTDI.FT_STATUS.FT_OK)
            {
                return 0;
            }
            if(offset > 0)
            {
                Array.Copy(data, 0, buffer, offset, (int)read);
            }

            ComLogger.log(this.ToString(), ComLogger.ComType.read, buffer, offset, (int)read);
            return (int)read;
        }

        public bool Write(byte[] datas)
        {
            uint written = 0;
            if (this._ftdi.Write(datas, datas.Length, ref written) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            ComLogger.log(this.ToString(), ComLogger.ComType.write, datas, 0, (int)written);
            return (written == datas.Length);
        }

        public bool Write(byte[] datas, int begin, int length)
        {
            uint written = 0;
            byte[] data = datas;
            if (begin > 0)
            {
                data = new byte[length];
                Array.Copy(datas, begin, data, 0, length);
            }
            if (this._ftdi.Write(data, length, ref written) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            ComLogger.log(this.ToString(), ComLogger.ComType.write, datas, begin, length);
            return (written == length);
        }

        public int ReadByte(int timeout)
        {
            byte[] buf = new byte[1];
            if(this.Read(timeout, buf, 0, 1) == 1)
            {
                return buf[0];
            }
            return -1;
        }

        public bool WriteByte(byte data)
        {
            byte[] datas = new byte[1]{ data };
            return this.Write(datas);
        }

        public int DataAvailable()
        {
            uint avail = 0;
            if (this._ftdi.GetRxBytesAvailable(ref avail) != FTDI.FT_STATUS.FT_OK)
            {
                return 0;
            }

            return (int)avail;
        }

        public void initCom()
        {
            this._ftdi.ResetDevice();
        }

        public bool CanSendDatas
        {
            get {
                return this.IsConnected;
            }
        }

        public int TimeBeforeInit()
        {
            return -1;
        }

        public void UpdateTimeBeforeInit()
        {
        }

        public void Dispose()
        {
            this.Disconnect();
            this._ftdi = null;
        }

        public override string ToString()
        {
            return _serial;
        }
    }
}
