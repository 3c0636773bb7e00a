using com.zalrenex.comport;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace com.zalrenex.wijilib {
    /// <summary>
    /// The text and binary dialog with a device over an ICom (dialog protocol version 1).
    /// While a device address is set and encapsulation is allowed and not suspended, every write
    /// is framed for the access point (FRAME_START, header, escaped payload, FRAME_END) and the
    /// frames read back are unpacked; otherwise the bytes go through unchanged.
    /// </summary>
    public class ComLink {
        internal const byte FRAME_START = 0x01;
        internal const byte FRAME_END   = 0x04;
        internal const byte FRAME_ESC   = 0x10;

        /// <summary>
        /// State of the frame being read: position 0 waits for FRAME_START, 1..msgSize are the
        /// header bytes, then come size payload bytes and FRAME_END.
        /// </summary>
        protected class MessageInfo {
            public int    position;
            public int    msgSize = 6;
            public int    version;
            public int    ADC;
            public int    net;
            public int    ADS;
            public int    port;
            public int    rfProtocol;
            public byte[] RSSITab = new byte[4];
            public float  DBM;
            public int    size;
            public ulong  id;

            public void init() {
                position = 0;
                msgSize  = 6;
                version  = 0;
                ADC = net = ADS = port = rfProtocol = size = 0;
                DBM = 0;
                id  = 0;
            }
        }

        protected ICom        _com;
        protected WijiCom     _wijiCom;
        protected MessageInfo _mi = new MessageInfo();
        private   byte[]      _outBuffer = new byte[1024];
        private   Queue<byte> _inDatas = new Queue<byte>();
        private   List<byte>  _framePayload = new List<byte>();
        private   bool        _inEscape;
        private   int         _address = -1;
        private   bool        _canEncapsulate = true;
        private   bool        _encapsulateSuspended;
        private   bool        _addJoinWithNoAddress;
        private   volatile bool _abort;

        public ComLink( ICom com, WijiCom cominterface ) {
            _com     = com;
            _wijiCom = cominterface;
        }

        public virtual int getDialogProtocolVersion() { return 1; }

        /// <summary>
        /// Version 1 header: version, source address (2 bytes), port, payload size (2 bytes).
        /// Returns true when the byte belonged to the header.
        /// </summary>
        public virtual bool readProtocolHeader( int i ) {
            if( _mi.position > 0 && _mi.position <= _mi.msgSize ) {
                switch( _mi.position ) {
                    case 1: _mi.version = i & 0b111_1111; break;
                    case 2: _mi.ADS = i; break;
                    case 3: _mi.ADS |= i << 8; break;
                    case 4: _mi.port = i >> 2; break;
                    case 5: _mi.size = i; break;
                    case 6: _mi.size |= i << 8; break;
                }
                ++_mi.position;
                return true;
            }
            if( _mi.position <= _mi.msgSize ) return false;
            ++_mi.position;
            if( _mi.position > _mi.msgSize + _mi.size + 1 ) _mi.init();
            return false;
        }

        protected virtual void writeProtocolHeader( int ADC, RFPorts port, ref int index ) {
            writeEscapedByte( 0x81, ref index );
            writeEscapedByte( (byte) ADC, ref index );
            writeEscapedByte( (byte) ( ADC >> 8 ), ref index );
            writeEscapedByte( (byte) ( (int) port << 2 ), ref index );
        }

        /// <summary>
        /// Puts one byte in the output frame; the three framing bytes go as FRAME_ESC, byte ^ 0x40.
        /// </summary>
        protected void writeEscapedByte( byte b, ref int index ) {
            if( index + 2 >= _outBuffer.Length ) Array.Resize( ref _outBuffer, _outBuffer.Length * 2 );
            if( b == FRAME_START || b == FRAME_END || b == FRAME_ESC ) {
                _outBuffer[ index++ ] = FRAME_ESC;
                _outBuffer[ index++ ] = (byte) ( b ^ 0x40 );
            } else _outBuffer[ index++ ] = b;
        }

        private bool isEncapsulated( int ADC ) {
            return _canEncapsulate && !_encapsulateSuspended && ADC > 0;
        }

        #region connection

        public bool IsConnected => _com.IsConnected;

        public bool Connect() { return _com.Connect(); }

        public bool Disconnect() { return _com.Disconnect(); }

        /// <summary>
        /// Stops the dialog in progress: the waiting SendText returns WijiCom.Cancel_Info.
        /// </summary>
        public void Abort() { _abort = true; }

        public bool getAddJoinWithNoAddress() { return _addJoinWithNoAddress; }

        public void setAddJoinWithNoAddress( bool value ) { _addJoinWithNoAddress = value; }

        public void setAddress( int address ) { _address = address; }

        public int getAddress() { return _address; }

        public bool isEncapsulateSuspended() { return _encapsulateSuspended; }

        public void setEncapsulateSuspended( bool suspended ) { _encapsulateSuspended = suspended; }

        public bool canEncapsulate() { return _canEncapsulate; }

        public void setCanEncapsulate( bool value ) { _canEncapsulate = value; }

        /// <summary>
        /// The command a linked device answers with its serial number (checked on connection).
        /// </summary>
        public virtual string getCommandClosePort() { return "sn"; }

        #endregion

        #region writing

        public bool Write( int ADC, RFPorts port, byte[] datas, int begin, int length ) {
            if( !isEncapsulated( ADC ) ) return _com.Write( datas, begin, length );
            var index = 0;
            if( _outBuffer.Length < length * 2 + 32 ) _outBuffer = new byte[ length * 2 + 32 ];
            _outBuffer[ index++ ] = FRAME_START;
            writeProtocolHeader( ADC, port, ref index );
            for( var i = begin; i < begin + length; i++ ) writeEscapedByte( datas[ i ], ref index );
            _outBuffer[ index++ ] = FRAME_END;
            return _com.Write( _outBuffer, 0, index );
        }

        public bool WriteByte( int ADC, RFPorts port, byte data ) {
            return Write( ADC, port, new[] { data }, 0, 1 );
        }

        public bool WriteText( int ADC, string datas ) { return WriteText( ADC, datas, true ); }

        public bool WriteText( int ADC, string datas, bool autoAddCr ) {
            if( autoAddCr ) datas += "\r";
            var b = StringUtilities.get8BitEncoding().GetBytes( datas );
            return Write( ADC, RFPorts.Text, b, 0, b.Length );
        }

        public bool Write( byte[] datas ) { return Write( datas, 0, datas.Length ); }

        public bool Write( byte[] datas, int begin, int length ) {
            return Write( _address, RFPorts.Binary, datas, begin, length );
        }

        public bool WriteByte( byte data ) { return WriteByte( _address, RFPorts.Binary, data ); }

        #endregion

        #region reading

        /// <summary>
        /// Reads one byte of the device (unpacked from the frames while encapsulated); -1 on
        /// timeout.
        /// </summary>
        public int ReadByte( int ADS, RFPorts port, int timeout ) {
            if( !isEncapsulated( ADS ) ) {
                if( _inDatas.Count > 0 ) return _inDatas.Dequeue();
                return _com.ReadByte( timeout );
            }
            var end = Environment.TickCount + timeout;
            while( _inDatas.Count == 0 ) {
                var left = end - Environment.TickCount;
                if( left < 0 ) return -1;
                var c = _com.ReadByte( left );
                if( c < 0 ) return -1;
                readFrameByte( c );
            }
            return _inDatas.Dequeue();
        }

        private void readFrameByte( int c ) {
            if( c == FRAME_START ) {
                _mi.init();
                _mi.position = 1;
                _inEscape = false;
                _framePayload.Clear();
                return;
            }
            if( _mi.position == 0 ) return;
            if( c == FRAME_END && _mi.position > _mi.msgSize ) {
                treatSensorFrame();
                _mi.init();
                return;
            }
            if( c == FRAME_ESC ) {
                _inEscape = true;
                return;
            }
            if( _inEscape ) {
                c ^= 0x40;
                _inEscape = false;
            }
            var payload = _mi.position > _mi.msgSize;
            if( !readProtocolHeader( c ) && payload ) {
                _framePayload.Add( (byte) c );
                if( _address <= 0 || _mi.ADS == 0 || _mi.ADS == _address ) _inDatas.Enqueue( (byte) c );
            }
        }

        /// <summary>
        /// A frame that names its sensor (version 3 header) tells the sensor's link infos; one
        /// outside the text and binary dialog ports holds data the sensor sent by itself.
        /// </summary>
        private void treatSensorFrame() {
            if( _mi.id == 0 || _wijiCom == null ) return;
            _wijiCom.AddSensorLinkInfos( _mi.id, Environment.TickCount, false, _mi.ADS, _mi.DBM, _mi.rfProtocol, _mi.net );
            if( _mi.port != (int) RFPorts.Text && _mi.port != (int) RFPorts.Binary )
                _wijiCom.AddSensorUnsolicitedData( _mi.id, _framePayload.ToArray(), 0, _framePayload.Count );
        }

        public int ReadByte( int timeout ) { return ReadByte( _address, RFPorts.Binary, timeout ); }

        public int Read( int ADS, RFPorts port, bool multipleMessages, int timeout, byte[] datas, int begin, int length ) {
            return Read( ADS, port, multipleMessages, true, timeout, datas, begin, length, 1 );
        }

        /// <summary>
        /// Reads up to length bytes: waits timeout for the first minlength bytes, then takes what
        /// follows without pause (or until timeout when multipleMessages). Returns the count read.
        /// </summary>
        public int Read( int ADS, RFPorts port, bool multipleMessages, bool endMessage, int timeout, byte[] datas, int begin, int length, int minlength ) {
            var n   = 0;
            var end = Environment.TickCount + timeout;
            while( n < length ) {
                var left = end - Environment.TickCount;
                var wait = n < minlength || multipleMessages ? ( left < 0 ? 0 : left ) : ( endMessage ? 20 : 0 );
                var c = ReadByte( ADS, port, wait );
                if( c < 0 ) break;
                datas[ begin + n++ ] = (byte) c;
            }
            return n;
        }

        public byte[] Read( int timeout ) {
            var buffer = new byte[ 4096 ];
            var n = Read( timeout, buffer, 0, buffer.Length );
            var ret = new byte[ n ];
            Array.Copy( buffer, ret, n );
            return ret;
        }

        public int Read( int timeout, byte[] datas, int begin, int length ) {
            return Read( _address, RFPorts.Binary, false, true, timeout, datas, begin, length, 1 );
        }

        public int DataAvailable() { return _inDatas.Count + _com.DataAvailable(); }

        /// <summary>
        /// Drops what waits on the line; the frames in it still tell what their sensors sent.
        /// </summary>
        public void FlushIn() {
            int c;
            while( _com.DataAvailable() > 0 && ( c = _com.ReadByte( 0 ) ) >= 0 ) readFrameByte( c );
            _inDatas.Clear();
        }

        /// <summary>
        /// An ACK (0x06) of the access point within the usual command timeout.
        /// </summary>
        public bool ReadWijiiAck() {
            return ReadByte( _address, RFPorts.Text, _wijiCom != null ? _wijiCom.ComTimeout : 1000 ) == 0x06;
        }

        #endregion

        #region dialog

        public string SendText( string sensorName, string text, bool waitSharp, bool waitEcho, int timeout, bool isPassword = false ) {
            var r = SendText( sensorName, text, waitSharp, waitEcho, null, true, timeout, true, true, isPassword );
            return r.MessageNumber >= 0 ? r.ReceivedMessage : null;
        }

        public CommandResult SendText( string sensorName, string text, bool waitSharp, bool waitEcho, string[] waitedMessages, bool ignoreCase, int timeout, bool isPassword = false ) {
            return SendText( sensorName, text, waitSharp, waitEcho, waitedMessages, ignoreCase, timeout, true, true, isPassword );
        }

        /// <summary>
        /// Writes text (null: writes nothing) and reads the answer until the prompt "# " (0, when
        /// waitSharp), one of waitedMessages (its index + 1) or the timeout: -2, or -4 when only
        /// the echo came back without waitSharp (the device waits for data). -1: line error.
        /// writeOnWait writes the text once more when nothing came back after half the timeout.
        /// The text handed back on success is what follows the echo. A null sensorName talks to
        /// the access point itself (unframed), whatever device address is set.
        /// </summary>
        public CommandResult SendText( string sensorName, string text, bool waitSharp, bool waitEcho, string[] waitedMessages, bool ignoreCase, int timeout, bool writeOnWait, bool autoAddCr, bool isPassword = false ) {
            _abort = false;
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var received = new StringBuilder();
            var echoText = text == null ? null : text.TrimEnd( '\r', '\n' );
            var echoSeen = !waitEcho || string.IsNullOrEmpty( echoText );
            var answerStart = 0;
            var address = sensorName == null ? -1 : _address;
            try {
                if( text != null && !WriteText( address, text, autoAddCr ) ) return new CommandResult( -1 );
                var start = Environment.TickCount;
                var rewritten = false;
                while( true ) {
                    if( _abort ) return new CommandResult( WijiCom.Cancel_Info, -1 );
                    var left = start + timeout - Environment.TickCount;
                    if( left < 0 ) break;
                    var c = ReadByte( address, RFPorts.Text, left < 50 ? left : 50 );
                    if( c < 0 ) {
                        if( writeOnWait && !rewritten && text != null && received.Length == 0 &&
                            Environment.TickCount - start > timeout / 2 ) {
                            rewritten = true;
                            WriteText( address, text, autoAddCr );
                        }
                        continue;
                    }
                    received.Append( (char) c );
                    var s = received.ToString();
                    if( !echoSeen ) {
                        var e = s.IndexOf( echoText, comparison );
                        if( e < 0 ) continue;
                        echoSeen = true;
                        answerStart = e + echoText.Length;
                    }
                    var answer = s.Substring( answerStart );
                    if( waitedMessages != null )
                        for( var i = 0; i < waitedMessages.Length; i++ )
                            if( !string.IsNullOrEmpty( waitedMessages[ i ] ) && answer.IndexOf( waitedMessages[ i ], comparison ) >= 0 )
                                return new CommandResult( answer, i + 1 );
                    if( waitSharp && isPrompt( answer ) ) return new CommandResult( answer, 0 );
                }
            } catch( Exception ) {
                return new CommandResult( received.ToString(), -1 );
            }
            if( waitEcho && echoSeen && !waitSharp && !string.IsNullOrEmpty( echoText ) ) return new CommandResult( received.ToString(), -4 );
            return new CommandResult( received.Length == 0 ? null : received.ToString(), -2 );
        }

        // The prompt ends with its space: stopping at the '#' would leave the space to the next answer.
        private static bool isPrompt( string answer ) { return answer.EndsWith( "# " ); }

        /// <summary>
        /// Writes a binary command and reads the reply: it must begin with waitedMask and hold at
        /// least minlength bytes; with sizeInMessage the two bytes after the mask give the length
        /// of what follows them. Returns null on timeout.
        /// </summary>
        public byte[] SendCommand( string sensorName, byte[] command, byte[] waitedMask, int timeout, int minlength, bool sizeInMessage ) {
            _abort = false;
            if( !Write( _address, RFPorts.Binary, command, 0, command.Length ) ) return null;
            var reply = new List<byte>();
            var mask  = waitedMask ?? new byte[ 0 ];
            var end   = Environment.TickCount + timeout;
            while( !_abort ) {
                var left = end - Environment.TickCount;
                if( left < 0 ) return null;
                var c = ReadByte( _address, RFPorts.Binary, left );
                if( c < 0 ) return null;
                reply.Add( (byte) c );
                // Bytes before the mask are noise: drop them.
                if( reply.Count <= mask.Length && reply[ reply.Count - 1 ] != mask[ reply.Count - 1 ] ) {
                    reply.Clear();
                    continue;
                }
                var needed = minlength;
                if( sizeInMessage && reply.Count >= mask.Length + 2 ) {
                    var size = reply[ mask.Length ] | reply[ mask.Length + 1 ] << 8;
                    needed = Math.Max( minlength, mask.Length + 2 + size );
                }
                if( reply.Count >= needed && ( !sizeInMessage || reply.Count >= mask.Length + 2 ) ) {
                    // Without a size, the reply ends when the line stays quiet.
                    if( sizeInMessage || _com.DataAvailable() == 0 && _inDatas.Count == 0 ) return reply.ToArray();
                }
            }
            return null;
        }

        #endregion
    }
}
