/*
 * IPCom carries the ICom byte stream over a TCP connection to one IP endpoint. Connect opens a
 * blocking TcpClient and records when it connected. Every read and write first checks IsConnected,
 * so calls made before Connect give an empty array, 0, -1 or false without touching the socket.
 * Reads poll for incoming bytes before reading. TimeBeforeInit counts down five minutes from the
 * recorded connect time, and UpdateTimeBeforeInit restarts that count. Equality and ToString use
 * only the endpoint address.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace com.zalrenex.wijilib.comport
{
    public class IPCom : com.zalrenex.comport.ICom, com.zalrenex.comport.IAdvancedCom
    {
        /// <summary>
        /// TickCount at the last successful Connect or UpdateTimeBeforeInit; 0 stands for not
        /// connected, and TimeBeforeInit then returns -1.
        /// </summary>
        int _timeConnect;
        IPEndPoint _endPoint;
        TcpClient _socket;

        public IPCom(IPAddress address, int port)
        {
            this._endPoint = new IPEndPoint(address, port);
        }

        public bool Connect()
        {
            if (this._socket != null && this._socket.Connected)
            {
                return true;
            }

            TcpClient socket = new TcpClient();
            // When the socket is closed, unsent data gets up to 2 seconds to go out.
            socket.LingerState = new LingerOption(true, 2);
            socket.NoDelay = true;
            socket.Client.Blocking = true;

            // A failure to reach the endpoint surfaces as an exception from this call rather than
            // a false result; initCom catches it.
            socket.Connect(this._endPoint);

            // These timeouts are set after connecting, so they bound the later stream reads and
            // writes, not the connect itself.
            socket.SendTimeout = 5000;
            socket.ReceiveTimeout = 5000;

            if (socket.Connected)
            {
                this._timeConnect = Environment.TickCount;
                ComLogger.log(this.ToString(), "Com Opened");
            }
            this._socket = socket;

            return this._socket.Connected;
        }

        public bool Disconnect()
        {
            // Cleared first so TimeBeforeInit returns -1 even if no socket was open.
            this._timeConnect = 0;
            if (this._socket != null && this._socket.Client.Connected)
            {
                this._socket.Client.Shutdown(SocketShutdown.Both);
                this._socket.Close();
                if (!this._socket.Connected)
                {
                    ComLogger.log(this.ToString(), "Com Closed");
                }
            }
            return !this.IsConnected;
        }

        public Boolean IsConnected
        {
            get
            {
                return (this._socket != null && this._socket.Connected);
            }
        }

        public byte[] Read()
        {
            return this.Read(1000);
        }

        public byte[] Read(int TimeOut)
        {
            if (!this.IsConnected)
            {
                return new byte[0];
            }
            int time = 0;
            // Waits in at most 10 sleeps of TimeOut/10 ms. For TimeOut 1000 that is ten 100 ms
            // waits, about one second. A TimeOut under 10 gives Sleep(0), so the loop only yields.
            while (this._socket.Connected && this._socket.Available == 0 && time < 10)
            {
                time++;
                System.Threading.Thread.Sleep(TimeOut / 10);
            }
            if (!this._socket.Connected || this._socket.Available == 0)
            {
                return new byte[0];
            }

            int bufferSize = 512;
            byte[] buffer = new byte[bufferSize];
            MemoryStream readed = new MemoryStream();
            int i = 0;
            try
            {
                // Keeps reading while each read fills all 512 bytes; a short read ends the loop.
                // With 1200 bytes waiting, the reads give 512, 512, then 176, which is added after
                // the loop. With exactly 1024 bytes, the third read blocks until more data arrives
                // or the 5 s ReceiveTimeout throws, and the catch ends the loop.
                while ((i = this._socket.GetStream().Read(buffer, 0, bufferSize)) == bufferSize)
                {
                    readed.Write(buffer, 0, i);
                    i = 0;
                }
            }
            catch
            {
            }
            if (i > 0)
            {
                readed.Write(buffer, 0, i);
            }
            return readed.ToArray();
        }

        public int Read(int timeout, byte[] buffer, int offset, int length)
        {
            if (!this.IsConnected)
            {
                return 0;
            }
            int time = 0;
            while (this._socket.Connected && this._socket.Available == 0 && time < 10)
            {
                time++;
                System.Threading.Thread.Sleep(timeout / 10);
            }
            if (!this._socket.Connected || this._socket.Available == 0)
            {
                return 0;
            }

            // One Stream.Read returns what has already arrived, up to length bytes, so the count
            // can be smaller than length.
            int read = this._socket.GetStream().Read(buffer, offset, length);

            ComLogger.log(this.ToString(), ComLogger.ComType.read, buffer, offset, read);

            return read;
        }

        public bool Write(byte[] datas)
        {
            return this.Write(datas, 0, datas.Length);
        }

        public bool Write(byte[] datas, int begin, int length)
        {
            if (!this.IsConnected)
            {
                return false;
            }

            this._socket.GetStream().Write(datas, begin, length);

            ComLogger.log(this.ToString(), ComLogger.ComType.write, datas, begin, length);

            return true;
        }

        public int ReadByte()
        {
            return this.ReadByte(1000);
        }

        public int ReadByte(int TimeOut)
        {
            if (!this.IsConnected)
            {
                return -1;
            }
            int time = 0;
            while (this._socket.Connected && this._socket.Available == 0 && time < 10)
            {
                time++;
                System.Threading.Thread.Sleep(TimeOut / 10);
            }
            if (!this._socket.Connected || this._socket.Available == 0)
            {
                return -1;
            }

            // time is reused to hold the byte, 0 to 255, or -1 at end of stream.
            time = this._socket.GetStream().ReadByte();

            return time;
        }

        public bool WriteByte(byte data)
        {
            if (!this.IsConnected)
            {
                return false;
            }

            this._socket.GetStream().WriteByte(data);

            return true;
        }

        public int DataAvailable()
        {
            if (!this.IsConnected)
            {
                return 0;
            }
            else
            {
                return this._socket.Available;
            }
        }

        #region Comportement

        public override bool Equals(Object obj)
        {
            if (!(obj is IPCom))
            {
                return false;
            }
            IPCom i = (IPCom)obj;

            // The port is ignored, so two IPComs on the same host with different ports compare
            // equal, matching ToString.
            return (_endPoint.Address.Equals(i._endPoint.Address));
        }

        public override String ToString()
        {
            return _endPoint.Address.ToString();
        }

        public void initCom()
        {
            int wait = 0;
            try
            {
                this.Disconnect();
                Thread.Sleep(100);
                if (!this.Connect())
                {
                    // Retry waits grow by 10 s. After a failed first Connect, the loop sleeps 10,
                    // 20, 30 and 40 s, trying Connect after each sleep. It stops on success or
                    // once wait exceeds 30000, so it makes at most four retries over about 100 s.
                    do
                    {
                        wait += 10000;
                        Thread.Sleep(wait);
                    } while (!this.Connect() && wait <= 30000);
                }
            }
            catch (Exception se)
            {
                System.Console.WriteLine("ERROR on IPCom Restarted : " + se.Message + "\n" + se.StackTrace);
            }
            System.Console.WriteLine("IPCom Restarted (" + IsConnected.ToString() + ":" + wait + ") : " + ToString());
        }

        public bool CanSendDatas
        {
            get { return this.IsConnected; }
        }

        public int TimeBeforeInit()
        {
            if (_timeConnect == 0)
            {
                return -1;
            }
            // Five minutes (300000 ms) after connecting. If connected 60 s ago, this returns
            // 240000; after five minutes it is clamped to 0.
            int time = _timeConnect + 300000 - Environment.TickCount;
            if (time < 0)
            {
                return 0;
            }
            return time;
        }

        public void UpdateTimeBeforeInit()
        {
            _timeConnect = Environment.TickCount;
        }
        #endregion
    }
}
