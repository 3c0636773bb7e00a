/*
 * Wraps one System.IO.Ports.SerialPort behind ICom with fixed 115200 8N1 settings, and logs every
 * successful read and write through ComLogger. It also holds a static, process-wide search for
 * Wiji ports. StartSearchingWiji starts one background pass thread. Each pass lists the port names
 * and starts a TestComPort probe thread per port, and each probe connects, checks CTS, sends a
 * short key sequence and waits for a '#'-then-space reply before handing the port to WijiManager.
 * The static counter _isSearchingWiji counts the pass thread plus its live probes, and whichever
 * decrements it to zero closes the pass. With waitForConnections the passes repeat until
 * CancelSearching is called.
 */
using com.zalrenex.comport;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace com.zalrenex.wijilib.comport
{
    /// <summary>
    /// Each instance owns one SerialPort identified only by its port name, which is also what
    /// ToString returns and what Equals compares.
    /// </summary>
    public class SerialCom : ICom, IAdvancedCom, IDisposable
    {
        /// <summary>
        /// Uniquement pour le debug, normalement doit tjs être true ! (Flux alarm / CTS)
        /// </summary>
        public static bool _testCts = true;
        /// <summary>
        /// Replaced wholesale by initCom, so a reference to the old SerialPort taken before a
        /// reconnect points at a disposed port.
        /// </summary>
        private SerialPort _com;
        private string _comPortName;
        /// <summary>
        /// Builds the port object but leaves it closed; Connect opens it.
        /// </summary>
        public SerialCom(string comPortName)
        {
            this._comPortName = comPortName;
            initCom();
        }
        /// <summary>
        /// Serializes initCom so two threads cannot dispose and rebuild _com at the same time.
        /// </summary>
        private object initlock = new object();
        /// <summary>
        /// Disposes any existing port, ignoring errors so the rebuild still happens, then creates a
        /// fresh closed port with the fixed settings below. Connect calls it again on its retry
        /// path.
        /// </summary>
        public void initCom()
        {
            lock (initlock)
            {
                if (_com != null)
                {
                    try
                    {
                        _com.Dispose();
                        _com = null;
                    }
                    catch { }
                }
                _com = new SerialPort();
                _com.PortName = _comPortName;
                _com.Handshake = Handshake.None;
                _com.BaudRate = 115200;
                _com.DataBits = 8;
                _com.Parity = Parity.None;
                _com.StopBits = StopBits.One;
                _com.DtrEnable = true;
                _com.RtsEnable = false; // == PAS de flux
                _com.NewLine = "\r";
                _com.WriteBufferSize = 2;
                _com.ReadBufferSize = 4096;
                // This 5 ms default is what the Read methods restore after temporarily switching
                // to the caller's timeout.
                _com.ReadTimeout = 5;
                _com.WriteTimeout = 100;
            }
        }
        #region ICom
        /// <summary>
        /// Returns whether the port ends up open. ArgumentException and UnauthorizedAccessException
        /// give false at once, with no retry. Any other failure waits 200 ms, rebuilds the port
        /// through initCom and tries Open once more, returning false if that also throws.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (!_com.IsOpen)
                {
                    _com.Open();
                    // Keeps the base stream's finalizer from running when the stream object is
                    // collected.
                    GC.SuppressFinalize(_com.BaseStream);
                    if (_com.IsOpen)
                        ComLogger.log(ToString(), "Com Opened");
                }
                return _com.IsOpen;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch
            {
                try
                {
                    Thread.Sleep(200);
                    initCom();
                    if (!_com.IsOpen)
                    {
                        _com.Open();
                        if (_com.IsOpen)
                            ComLogger.log(ToString(), "Com Opened");
                    }
                    return _com.IsOpen;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Discards both buffers and closes the port, ignoring every error, so it returns true even
        /// when the close fails.
        /// </summary>
        public bool Disconnect()
        {
            if (_com.IsOpen)
            {
                try
                {
                    try
                    {
                        var _read = _com.BytesToRead;
                        _com.DiscardOutBuffer();
                        _com.DiscardInBuffer();
                    }
                    catch { }
                    _com.Close();

                    if (!_com.IsOpen)
                        ComLogger.log(ToString(), "Com Closed");
                }
                catch { }
            }
            return true;
        }

        /// <summary>
        /// Reports false rather than throwing if querying the port fails.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return _com.IsOpen;
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Mirrors the CTS input line; TestComPort drops any port where this is false.
        /// </summary>
        public bool CanSendDatas
        {
            get
            {
                if (!_testCts)
                    return true;

                return _com.CtsHolding;
            }
        }

        /// <summary>
        /// When timeout is 5 ms or less and nothing is buffered, waits 5 ms once and returns 0 if
        /// still empty. Otherwise it runs a single SerialPort.Read with ReadTimeout set to timeout,
        /// then restores the old value. It returns the count of that one read, which can be less
        /// than length, and it does not catch the TimeoutException from SerialPort.Read.
        /// </summary>
        public int Read(int timeout, byte[] buffer, int offset, int length)
        {
            int byteAv = 0;
            try
            {
                byteAv = _com.BytesToRead;
                if (timeout <= 5 && byteAv <= 0)
                {
                    Thread.Sleep(5);
                    if (_com.BytesToRead <= 0)
                        return 0;
                }
            }
            catch { }
            int oldTimeout = _com.ReadTimeout;
            _com.ReadTimeout = timeout;
            int read = _com.Read(buffer, offset, length);
            ComLogger.log(ToString(), ComLogger.ComType.read, buffer, offset, read);
            _com.ReadTimeout = oldTimeout;
            return read;
        }

        /// <summary>
        /// Collects everything readable within the timeout into one array, with the same 5 ms empty
        /// shortcut as the other Read overload.
        /// </summary>
        public byte[] Read(int timeout)
        {
            int byteAv = 0;
            try
            {
                byteAv = _com.BytesToRead;
                if (timeout <= 5 && byteAv <= 0)
                {
                    Thread.Sleep(5);
                    if (_com.BytesToRead <= 0)
                        return new byte[0];
                }
            }
            catch { }
            int oldTimeout = _com.ReadTimeout;
            _com.ReadTimeout = timeout;
            int nMax = 512;

            byte[] bytes = new byte[nMax];
            MemoryStream memoryStream = new MemoryStream();
            int read = 0;
            try
            {
                // Keeps reading while every chunk fills all 512 bytes. For 1100 bytes waiting, the
                // reads return 512, 512 and then 76, and the short chunk is appended below for
                // 1100 in total. For exactly 1024 bytes, the third read times out, read becomes 0,
                // and 1024 bytes are returned.
                while ((read = _com.Read(bytes, 0, nMax)) == nMax)
                {
                    memoryStream.Write(bytes, 0, read);
                }
            }
            catch (TimeoutException) { read = 0; }

            if (read > 0)
            {
                memoryStream.Write(bytes, 0, read);
            }
            _com.ReadTimeout = oldTimeout;
            ComLogger.log(ToString(), ComLogger.ComType.read, memoryStream);
            return memoryStream.ToArray();
        }
        /// <summary>
        /// Sends the whole array.
        /// </summary>
        public bool Write(byte[] datas)
        {
            return Write(datas, 0, datas.Length);
        }
        /// <summary>
        /// Always returns true on return. Exceptions from SerialPort.Write reach the caller, while
        /// logging failures are swallowed.
        /// </summary>
        public bool Write(byte[] datas, int begin, int length)
        {
            try
            {
                int bTow = _com.BytesToWrite;
            }
            catch { }
            _com.Write(datas, begin, length);
            try { ComLogger.log(ToString(), ComLogger.ComType.write, datas, begin, length); } catch { }
            return true;
        }

        /// <summary>
        /// Returns a byte value from 0 to 255, -1 when the short-timeout path still finds nothing
        /// after 5 ms, or -100 when the full-timeout read times out. TestComPort's reply loop stops
        /// on any negative result.
        /// </summary>
        public int ReadByte(int timeout)
        {
            int oldTimeout = _com.ReadTimeout;
            int bateRead;
            try
            {
                int byteAv = _com.BytesToRead;
                if (timeout <= 5 && byteAv <= 0)
                {
                    if (byteAv > 0)
                    {
                        bateRead = _com.ReadByte();
                        ComLogger.log(ToString(), ComLogger.ComType.read, (byte)bateRead);
                        return bateRead;
                    }
                    Thread.Sleep(5);
                    if (_com.BytesToRead <= 0)
                        return -1;
                    bateRead = _com.ReadByte();
                    ComLogger.log(ToString(), ComLogger.ComType.read, (byte)bateRead);
                    return bateRead;
                }
            }
            catch { }
            // The caller's timeout applies to this single ReadByte only and is restored
            // afterwards.
            _com.ReadTimeout = timeout;
            int read = -100;
            try
            {
                read = _com.ReadByte();
                ComLogger.log(ToString(), ComLogger.ComType.read, (byte)read);
            }
            catch (TimeoutException) { }
            _com.ReadTimeout = oldTimeout;
            return read;
        }
        /// <summary>
        /// Returns 0 while disconnected, queries BytesToRead up to twice if it throws, and returns
        /// 0 if both attempts fail.
        /// </summary>
        public int DataAvailable()
        {
            if (!IsConnected)
                return 0;
            try
            {
                return _com.BytesToRead;
            }
            catch { }
            try
            {
                return _com.BytesToRead;
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// Sends one byte and returns true; exceptions from SerialPort.Write propagate.
        /// </summary>
        public bool WriteByte(byte data)
        {
            try
            {
                var _tow = _com.BytesToWrite;
            }
            catch { }
            _com.Write(new byte[] { data }, 0, 1);
            ComLogger.log(ToString(), ComLogger.ComType.write, data);
            return true;
        }
        #endregion

        public override string ToString()
        {
            return _comPortName;
        }
        public override bool Equals(object obj)
        {
            return obj is SerialCom && ((SerialCom)obj)._comPortName == _comPortName;
        }

        /// <summary>
        /// Returns a constant -1, and UpdateTimeBeforeInit below does nothing.
        /// </summary>
        public int TimeBeforeInit()
        {
            return -1;
        }
        public void UpdateTimeBeforeInit()
        {
        }
        /// <summary>
        /// Closes an open port and waits 200 ms before disposing it; every error is ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_com != null)
                {
                    try
                    {
                        if (_com.IsOpen)
                        {
                            _com.Close();
                            Thread.Sleep(200);
                        }
                    }
                    catch { }
                    _com.Dispose();
                }
            }
            catch { }
        }

        #region Search Wiji
        /// <summary>
        /// -1 means no search is running; otherwise it counts the pass thread plus the probe
        /// threads still running in the current pass.
        /// </summary>
        private static int _isSearchingWiji = -1;
        private static bool _keepPortsOpen = false;
        private static bool _waitForConnections = false;
        /// <summary>
        /// Starts true, so nothing counts as cancelled-then-restarted until StartSearchingWiji
        /// clears it.
        /// </summary>
        private static bool _cancelSearch = true;
        /// <summary>
        /// Number of completed passes; the pass thread waits for this to change and TestComPort
        /// reads it to decide whether to reuse ports.
        /// </summary>
        private static int _searchingLoopsFinished = 0;
        /// <summary>
        /// Clears the cancel flag even when a search is already running; in that case it returns
        /// early and the running search keeps its old options. The counter is set to 0 before the
        /// thread starts, so a second call made right away returns instead of starting another
        /// thread.
        /// </summary>
        public static void StartSearchingWiji(bool keepPortsOpen, bool waitForConnections)
        {
            _cancelSearch = false;
            if (_isSearchingWiji >= 0)
                return;
            _isSearchingWiji = 0;
            _searchingLoopsFinished = 0;
            _keepPortsOpen = keepPortsOpen;
            _waitForConnections = waitForConnections;
            Thread t = new Thread(new ThreadStart(StartSearchingWijiThread));
            t.Name = "StartSearchingWiji Com Thread";
            t.IsBackground = true;
            t.Start();
            Threads.threads.Add(t);
        }
        private static void StartSearchingWijiThread()
        {
            _isSearchingWiji = 0;
            _searchingLoopsFinished = 0;
            Trace.WriteLine("Start  StartSearchingWiji Thread");
            // When ports are not to be kept open, every existing WijiCom over a SerialCom is
            // disconnected and disposed, last first, before probing starts.
            if (!_keepPortsOpen)
            {
                List<WijiCom> ccs = new List<WijiCom>();
                foreach (var cc in WijiManager.Instance.getCommunications())
                {
                    if (cc.CommunicationInterface is SerialCom)
                    {
                        ccs.Add(cc);
                    }
                }
                while (ccs.Count != 0)
                {
                    try
                    {
                        WijiCom wjcc = ccs[ccs.Count - 1];
                        ccs.RemoveAt(ccs.Count - 1);
                        wjcc.CommunicationInterface.Disconnect();
                        wjcc.Dispose();
                    }
                    catch { }
                }
            }
            string[] findandremove = null;
            do
            {
                if (_cancelSearch)
                    break;

                string[] portNames;

                portNames = SerialPort.GetPortNames();
                // Snapshot used below to wait until this pass is counted as finished.
                int searsl = _searchingLoopsFinished;
                // The pass thread counts itself, so probes that finish early cannot bring the
                // counter to zero while more probes are still being started.
                Interlocked.Increment(ref _isSearchingWiji);
                foreach (var portName in portNames)
                {
                    ICom c = WijiManager.Instance.getComPortFromName(portName);
                    // On the first pass a fresh SerialCom is always used; later passes reuse the
                    // interface WijiManager already holds for that name.
                    if (c == null || _searchingLoopsFinished == 0)
                        c = new SerialCom(portName);
                    if (c != null)
                    {
                        try
                        {
                            Thread t = new Thread(TestComPort);
                            t.Name = "TestComPort " + c.ToString() + " Thread";
                            t.IsBackground = true;
                            // Counted before Start and uncounted if Start throws, which keeps the
                            // counter matched to the number of live probes.
                            Interlocked.Increment(ref _isSearchingWiji);
                            try { t.Start(c); }
                            catch { Interlocked.Decrement(ref _isSearchingWiji); throw; }
                            Threads.threads.Add(t);
                        }
                        catch
                        {
                        }
                    }

                }
                // The pass thread's own decrement; if every probe has already ended, this closes
                // the pass here.
                if (Interlocked.Decrement(ref _isSearchingWiji) == 0)
                {
                    if (!_waitForConnections)
                        _isSearchingWiji = -1;
                    _searchingLoopsFinished++;
                }
                // Sleeps in 500 ms steps until the pass count moves past the snapshot or the
                // search is cancelled. With searsl at 2, the wait ends when the count reaches 3.
                if (_waitForConnections && !_cancelSearch)
                    do { Thread.Sleep(500); }
                    while (_searchingLoopsFinished == searsl && !_cancelSearch && _waitForConnections);
                if (findandremove != null)
                    foreach (var f in findandremove)
                    {
                        if (Array.IndexOf(portNames, f) < 0)
                        {
                            try
                            {
                                var com = WijiManager.Instance.getComPortFromName(f);
                                if (com != null)
                                    if (WijiManager.Instance.hasCommunication(com))
                                        WijiManager.Instance.getCommunication(com).Dispose();
                            }
                            catch { }
                        }
                    }


            } while (_waitForConnections);
            // Marks the search idle if no probe is still running.
            if (_isSearchingWiji == 0)
            {
                _isSearchingWiji = -1;
            }
            Trace.WriteLine("Stop  StartSearchingWiji Thread");

            try
            {
                Threads.threads.Remove(Thread.CurrentThread);
            }
            catch { }
        }
        /// <summary>
        /// Probes one port, runs on its own thread, and always ends by taking one off
        /// _isSearchingWiji.
        /// </summary>
        private static void TestComPort(Object serialCom)
        {
            try
            {
                ICom handleCom = (ICom)serialCom;

                if (_cancelSearch)
                {

                }
                else
                {
                    // Used only to decide whether to trace the open.
                    var wasOpen = handleCom.IsConnected;
                    if (handleCom.Connect())
                    {
                        if (serialCom is SerialCom && !((SerialCom)serialCom).CanSendDatas)
                        {
                            try
                            {
                                if (handleCom.IsConnected)
                                    handleCom.Disconnect();
                                if (handleCom is IDisposable)
                                    ((IDisposable)handleCom).Dispose();
                                return;
                            }
                            catch { return; }
                        }
                        bool test = true;
                        if (!wasOpen)
                            Trace.WriteLine("Open " + (serialCom == null ? null : serialCom.ToString()));
                        // Only ports without an existing WijiCom get the reply check; ports
                        // already known keep test true and go straight to the state query.
                        if (!WijiManager.Instance.hasCommunication(handleCom))
                        {
                            try
                            {
                                test = false;
                                var start = WijiCom.Terminal_ControlC;
                                var c = WijiCom.Terminal_ESC;
                                var stop = 13;
                                // Sends Terminal_ControlC, Terminal_ESC and a carriage return (13)
                                // as three one-byte writes.
                                if (handleCom.Write(new byte[] { start })
                                    && handleCom.Write(new byte[] { c })
                                    && handleCom.Write(new byte[] { (byte) stop }))
                                {
                                    int o = 0;
                                    int c2 = -1;
                                    // Deadline 1500 ms ahead, with each byte waited for up to 1500
                                    // ms. The probe passes on the first space seen after any
                                    // earlier '#'. For the reply "#x ", '#' sets o to 1, 'x'
                                    // leaves o at 1, and the space passes. A negative read or the
                                    // deadline ends the loop with test still false.
                                    int now = Environment.TickCount + 1500;
                                    while ((c2 = handleCom.ReadByte(1500)) >= 0)
                                    {
                                        if (c2 == '#') o = 1;
                                        else
                                        if (c2 == ' ' && o == 1)
                                        {
                                            test = true;
                                            break;
                                        }
                                        else c2 = ' ';

                                        if (Environment.TickCount.GE(now))
                                            break;
                                    }
                                }
                            }
                            catch { }
                        }
                        // A passing port's WijiCom is fetched from WijiManager. Without
                        // keepPortsOpen it is disposed when GetCurrentAccessPointState returns
                        // null; with keepPortsOpen the state is queried and the communication is
                        // left open.
                        if (test)
                        {
                            WijiCom wc = WijiManager.Instance.getCommunication(handleCom);
                            if (!_keepPortsOpen)
                            {
                                if (wc.GetCurrentAccessPointState() == null)
                                {
                                    wc.Dispose();
                                }
                            }
                            else
                            {
                                wc.GetCurrentAccessPointState();
                            }
                        }
                        else
                        {
                            // A failed check closes and disposes the probed port.
                            if (handleCom.IsConnected)
                                handleCom.Disconnect();
                            if (handleCom is IDisposable)
                                ((IDisposable)handleCom).Dispose();
                        }
                    }
                }
            }
            catch {
                // On any error, the registered WijiCom is disposed if there is one; otherwise the
                // port is just disconnected.
                try
                {
                    if (WijiManager.Instance.hasCommunication((ICom)serialCom))
                        WijiManager.Instance.getCommunication((ICom)serialCom).Dispose();
                    else
                        ((ICom)serialCom).Disconnect();
                }
                catch { }
            }
            finally
            {
                // The last to finish, a probe thread or the pass itself, closes one search pass. With waiting off, it
                // also marks the search as idle (-1), which lets StartSearchingWiji start a new
                // thread.
                if (Interlocked.Decrement(ref _isSearchingWiji) == 0)
                {
                    if (!_waitForConnections)
                        _isSearchingWiji = -1;
                    _searchingLoopsFinished++;
                }
                try
                {
                    Threads.threads.Remove(Thread.CurrentThread);
                }
                catch { }
            }
        }
        /// <summary>
        /// Stops the pass loop at its next check and ends the wait for connections. Probes already
        /// past the cancel check run to completion.
        /// </summary>
        public static void CancelSearching()
        {
            _cancelSearch = true;
            _waitForConnections = false;
        }
        /// <summary>
        /// True once the counter has returned to -1.
        /// </summary>
        public static bool HasFinishedSearchingWiji()
        {
            return _isSearchingWiji < 0;
        }
        /// <summary>
        /// Completed passes, counted across the current search.
        /// </summary>
        public static int getFinishedSearchingWijiLoops()
        {
            return _searchingLoopsFinished;
        }
        #endregion
    }
}
