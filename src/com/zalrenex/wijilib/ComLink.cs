/*
 * Holds the data types behind a sensor radio link. ComLink_V2 decodes a version-2 frame header one
 * byte per call into the inherited _mi state and can write the matching header. DirStruct indexes
 * a raw directory listing as offset ranges into its text, and FileStruct reads each entry's name,
 * size and date lazily through the listing's IDirectoryInterpreter. SensorLinkInfo learns each
 * sensor's reception interval from the millisecond ticks passed to update() and predicts the next
 * poll from them. The prediction getters return int.MaxValue and may clear the sensor when its
 * data is stale.
 */
using com.zalrenex.comport;
using com.zalrenex.wijilib.Objects;
using System;
using System.Collections.Generic;
using System.Text;

namespace com.zalrenex.wijilib {
    /// <summary>
    /// Pairs the text of a received reply with its message number; the one-argument constructor
    /// leaves the text null.
    /// </summary>
    public struct CommandResult {
        public string ReceivedMessage;
        public int MessageNumber;
        public CommandResult( int messageNumber ) {
            ReceivedMessage = null;
            MessageNumber   = messageNumber;
        }
        public CommandResult( string receivedMessage, int messageNumber ) {
            ReceivedMessage                                  = receivedMessage;
            MessageNumber                                    = messageNumber;
        }
        public CommandResult( byte[] receivedMessage, int messageNumber ) {
            // Encoding.ASCII turns any byte above 127 into '?', so binary content does not survive
            // this conversion.
            ReceivedMessage                                  = Encoding.ASCII.GetString( receivedMessage );
            MessageNumber                                    = messageNumber;
        }
    }

    public class ComLink_V2 : ComLink {
        public ComLink_V2( ICom com, WijiCom cominterface ) : base( com, cominterface ) { }
        public override int getDialogProtocolVersion() { return 2; }
        /// <summary>
        /// Consumes one incoming byte at the current _mi.position and returns true only while that
        /// byte belongs to the header, which runs from position 1 to _mi.msgSize.
        /// </summary>
        public override bool readProtocolHeader( int i ) {
            // Position 1 sets msgSize, so the header length of later bytes depends on the version
            // byte read first.
            if( _mi.position > 0 && _mi.position <= _mi.msgSize ) {
                switch( _mi.position ) {
                    // Only the low 7 bits form the version; version 3 carries a 22-byte header
                    // with an 8-byte id, and every other version carries 14 bytes.
                    case 1:_mi.version = i & 0b111_1111;
                        if( _mi.version == 3 ) _mi.msgSize =  22;
                        else _mi.msgSize =  14;
                        break;
                    // 16-bit fields arrive low byte first: bytes 0x34 then 0x12 give 0x1234.
                    case 2: _mi.ADC = i; break;
                    case 3: _mi.ADC |= i <<  8; break;
                    case 4: _mi.net = i; break;
                    case 5: _mi.net |= i <<  8; break;
                    case 6: _mi.ADS = i; break;
                    case 7: _mi.ADS |= i <<  8; break;
                    case 8:
                        // Bits 2 to 5 are the port and bits 6 and 7 the RF protocol. For example,
                        // 0x3C gives port 0xF, which is stored as 32, and 0x38 gives 0xE, stored
                        // as 33, which match the Text and Binary bytes written below.
                        _mi.port = ( i >> 2 ) & 0b1111;
                        _mi.rfProtocol = ( i >> 6 ) & 0b11;
                        if( _mi.port == 0xf ) _mi.port =  32;
                        else if( _mi.port == 0xe ) _mi.port =  33;
                        break;
                    case 9: _mi.RSSITab[0] = (byte) i; break;
                    case 10: _mi.RSSITab[1] = (byte) i; break;
                    case 11: _mi.RSSITab[2] = (byte) i; break;
                    case 12: _mi.RSSITab[3] = (byte) i;
                        // The four RSSI bytes are only converted by Utilities.getFloat once the
                        // last of them has arrived.
                        _mi.DBM = Utilities.getFloat( _mi.RSSITab , 0 );
                        break;
                    case 13: _mi.size = i; break;
                    case 14: _mi.size |= i <<  8; break;
                }
                // Header bytes 15 to 19 fill id from bit 56 down to bit 24, and bytes 20 to 22
                // fill bits 0, 8 and 16, so byte 15 becomes the top byte of the id.
                if( _mi.position > 14 ) {
                    if( _mi.position > 19 ) {
                        _mi.id |= (ulong) i <<  ( _mi.position - 20 ) * 8;
                    } else {
                        _mi.id |= (ulong) i <<  ( 22 - _mi.position ) * 8;
                    }
                } else {
                    // Resetting id during the first 14 bytes keeps a previous frame's id out of
                    // the OR accumulation above.
                    _mi.id =  0;
                }
                ++_mi.position;
                return true;
            }
            // A position of 0 or below is left unchanged and reports a non-header byte.
            if( _mi.position <= _mi.msgSize ) return false;
            ++_mi.position;
            // Payload bytes only advance the counter. With msgSize 14 and size 5, the sixth byte
            // after the header pushes the position to 21, past 20, and init() starts a new frame.
            if( _mi.position > _mi.msgSize + _mi.size + 1 ) _mi.init();
            return false;
        }
        /// <summary>
        /// Writes the marker byte, the 16-bit ADC low byte first, and one port byte laid out as
        /// readProtocolHeader expects it.
        /// </summary>
        protected override void writeProtocolHeader( int ADC, RFPorts port, ref int index ) {
            writeEscapedByte( 0x82, ref index );
            writeEscapedByte( (byte) ADC, ref index );
            writeEscapedByte( (byte) ( ADC >> 8 ), ref index );
            // Text and Binary use port codes 0xF and 0xE in bits 2 to 5; other ports shift their
            // enum value into the same bits.
            if( port == RFPorts.Text )
                writeEscapedByte( 0b0011_1100, ref index );
            else if( port == RFPorts.Binary )
                writeEscapedByte( 0b0011_1000, ref index );
            else writeEscapedByte( (byte) ( (int) port << 2 ), ref index );
        }
    }


    /// <summary>
    /// Keeps the listing text in dirLine, and each FileStruct points into it by start and end
    /// offsets; _dataFiles is a lazily built, sorted subset of _files.
    /// </summary>
    public struct DirStruct {
        public  string                                           _directory;
        public  string                                           dirLine;
        public  bool                                             hasFileSystem;
        public  bool                                             isShortDir;
        public  wijilib.Languages.IDirectoryInterpreter interpreter;
        private List< FileStruct >                               _dataFiles;
        private List< FileStruct >                               _files;
        /// <summary>
        /// Keeps the trailing slash: "a/b/c.txt" gives "a/b/", while a path without '/' comes back
        /// unchanged.
        /// </summary>
        public static string GetDirectoryName( string path ) {
            if( path == null ) return string.Empty;
            if( path.Length == 0 ) return string.Empty;
            var i = path.LastIndexOf( '/' );
            if( i < 0 ) return path;
            return path.Substring( 0, i + 1 );
        }

        /// <summary>
        /// Returns the text after the last '/': "a/b/c.txt" gives "c.txt".
        /// </summary>
        public static string GetFileName( string path ) {
            if( path == null ) return string.Empty;
            if( path.Length == 0 ) return string.Empty;
            var i = path.LastIndexOf( '/' );
            if( i < 0 ) return path;
            return path.Substring( i + 1 );
        }

        /// <summary>
        /// Joins with exactly one slash at the seam after trimming both parts: "a/" with "/b" gives
        /// "a/b", "a" with "b" gives "a/b", and an empty first part with "b" gives "/b".
        /// </summary>
        public static string Combine( string path, string path2 ) {
            path  = path  == null ? string.Empty : path.Trim();
            path2 = path2 == null ? string.Empty : path2.Trim();
            var ep    = path.Length  > 0 && path[ path.Length - 1 ] == '/';
            var sp2 = path2.Length > 0 && path2[ 0 ] == '/';
            if ( ep && sp2 ) return path + path2.Substring( 1 );
            if ( ep || sp2 ) return path + path2;
            return path                  + "/" + path2;
        }

        public static string UnixSep( string path ) {
            if( path == null ) return null;
            return path.Replace( '\\', '/' );
        }

        /// <summary>
        /// Scans the listing once. An entry begins just after a newline followed by a space,
        /// provided at least two characters follow the newline, and it ends at the next '\r'. Lines
        /// not starting with a space are never recorded.
        /// </summary>
        public DirStruct( string directory, string s, bool shortDir, wijilib.Languages.IDirectoryInterpreter directoryInterpreter ) {
            _directory = directory;
            dirLine = s;
            isShortDir = shortDir;
            interpreter = directoryInterpreter;
            hasFileSystem = interpreter.hasFileSystem();
            _files = new List< FileStruct >();
            _dataFiles = new List< FileStruct >();
            var start = 0;
            if( s != null ) {
                for( var i = 0; i < s.Length; i++ )
                    if( s[ i ] == '\n' ) {
                        // A start of 0 means no entry is open, so a '\r' seen outside an entry is
                        // skipped.
                        if( i + 2 < s.Length && s[ i + 1 ] == ' ' ) start = i + 1;
                        continue;
                    }
                    else if( s[ i ] != '\r' || start <= 0 ) continue;
                    else {
                        // The interpreter decides whether each candidate range is a real file
                        // line; start is cleared either way.
                        if( interpreter.isFileLine( shortDir, this, start, i ) )
                            _files.Add( new FileStruct( this, start, i ) );
                        start = 0;
                    }
            }
        }

        public bool Exists( string filename ) {
            return IndexOfFile( filename ) >= 0;
        }

        /// <summary>
        /// Compares names ordinally and ignoring case, and returns the first match or -1.
        /// </summary>
        public int IndexOfFile( string filename ) {
            if( filename != null )
                for( var i = 0; i < _files.Count; i++ )
                    if( filename.Equals( _files[ i ].getName(), StringComparison.OrdinalIgnoreCase ) ) return i;
            return -1;
        }
        /// <summary>
        /// The list is filled only when empty, so a later call with another sensorName gets the
        /// first result. If nothing matched, the scan runs again on each call.
        /// </summary>
        public List< FileStruct > GetDataFiles( string sensorName ) {
            if( _dataFiles.Count == 0 ) {
                for( var i = 0; i < _files.Count; i++ ) {
                    var fileStruct = _files[ i ];
                    if( fileStruct.isDataFile( sensorName ) ) _dataFiles.Add( _files[ i ] );
                }
                _dataFiles.Sort( ( f1, f2 ) => StringComparer.OrdinalIgnoreCase.Compare( f1.getName(), f2.getName() ) );
            }
            return _dataFiles;
        }


        public List< FileStruct > getFiles() { return _files; }

        /// <summary>
        /// Checks each entry in order for an exact, case-sensitive name match and then, when
        /// contains is set, for a substring match, so an earlier substring hit beats a later exact
        /// match.
        /// </summary>
        public FileStruct getFile( string name, bool contains ) {
            for( var i = 0; i < _files.Count; i++ ) {
                var fileStruct = _files[ i ];
                if( fileStruct.getName() == name )
                    return _files[ i ];
                if( contains ) {
                    fileStruct = _files[ i ];
                    if( fileStruct.getName()
                                  .Contains( name ) ) return _files[ i ];
                }
            }
            // A (0,0) FileStruct is the not-found marker that isEmpty() detects.
            return new FileStruct( this, 0, 0 );
        }

        /// <summary>
        /// Returns -1 when no entry matches; getDate below returns DateTime.MinValue in the same
        /// case.
        /// </summary>
        public int getSize( string name, bool contains ) {
            var file = getFile( name, contains );
            if( file.isEmpty() ) return -1;
            return file.getSize();
        }

        public DateTime getDate( string name, bool contains ) {
            var file = getFile( name, contains );
            if( file.isEmpty() ) return DateTime.MinValue;
            return file.getDate();
        }

        public override string ToString() { return dirLine; }
    }

    /// <summary>
    /// Caches the interpreter's answers in its own fields. Because it is a struct, the cache lives
    /// only in the copy whose getter ran, and copies read from a list start uncached.
    /// </summary>
    public struct FileStruct {
        public  DirStruct dir;
        public  int       start;
        public  int       end;
        private int       _size;
        private DateTime  _date;
        private string    _name;

        public FileStruct( DirStruct dir, int start, int end ) {
            this.dir = dir;
            this.start = start;
            this.end = end;
            // -2 means not fetched yet; getSize fetches while _size is below -1, so a -1 answer is
            // cached as well.
            _size = -2;
            // DateTime.MaxValue marks a date not yet fetched.
            _date = DateTime.MaxValue;
            _name = null;
        }

        public bool isEmpty() { return start == end && start == 0; }

        /// <summary>
        /// Reports false unless the listing has a file system and the interpreter supports
        /// directories.
        /// </summary>
        public bool isDir() {
            if( dir.hasFileSystem && dir.interpreter.hasDirectories() )
                return dir.interpreter.isDir( dir.isShortDir, dir, start, end );
            return false;
        }

        public bool isDataFile( string sensorName ) {
            return dir.interpreter.isDataFile( dir, start, end, sensorName );
        }

        public int getSize() {
            if( _size < -1 ) _size = dir.interpreter.getSize( dir.isShortDir, dir, start, end );
            return _size;
        }

        public DateTime getDate() {
            if( _date == DateTime.MaxValue )
                _date = dir.interpreter.getDate( dir.isShortDir, dir, start, end );
            return _date;
        }

        public string getName() {
            if( _name == null )
                _name = dir.interpreter.getName( dir.isShortDir, dir, start, end );
            return _name;
        }
    }

    /// <summary>
    /// Carries one queued action for a sensor together with its arguments; isRunning starts at -1.
    /// </summary>
    class LaunchSensorInfo : IAsyncActionInfos {
        internal ulong              sensor;
        internal int                isRunning = -1;
        internal int                timeLaunched;
        internal SensorLinkInfo     sli;
        internal TempAction         action;
        internal object[]           args;
        internal int                suspended;
        internal bool               _testLaunch;
        internal LaunchSensorInfo   link;
        internal LaunchSensorInfo() {}

        internal LaunchSensorInfo( ulong sensor, TempAction action, params object[] args ) {
            this.sensor = sensor;
            this.action = action;
            this.args = args;
        }

        public string SensorName => Utilities.getIdCapteur( sensor );

        public TempAction ActionType => action;

        public object[] Parameters => args;

        /// <summary>
        /// Copies the launch data but not isRunning or suspended, and links the copy back to this
        /// instance.
        /// </summary>
        public void copyTo( LaunchSensorInfo copy ) {
            copy.sensor = sensor;
            copy.timeLaunched = timeLaunched;
            copy.sli = sli;
            copy.args = args;
            copy.link = this;
            copy.action = action;
            copy._testLaunch = _testLaunch;
        }
    }

    /// <summary>
    /// Every time value here is an Environment.TickCount millisecond stamp, and the _p_ fields hold
    /// the sighting before the current one.
    /// </summary>
    public class SensorLinkInfo : ISensorLinkInfo {
        /// <summary>
        /// Static, so the cap in seconds applies to all sensors; negative values are stored as 0,
        /// which disables the cap.
        /// </summary>
        static int _maxTimer;
        private object olock = new object();
        private int    _lastSeen;
        private float  _dbm;
        private int    _ads;
        private bool   _poll;
        private int    _lastJoin;
        internal        int _lastUnsolicitedData;
        private int    _rfProtocolVersion;
        private   int    _net;
        private   int    _p_lastSeen;
        private   float  _p_dbm;
        private   int    _p_ads;
        private   bool   _p_poll;
        private   int    _forcedTimer;
        internal  int    _knownTimer;
        private   int    _defaultTimer = 10;
        internal  int    _nextPollTime;
        private   int    _timeElapsedLast;
        private   int    _timeElapsed;
        internal  string _sensorName;
        internal  ulong  _sensorid;
        private   DeviceState _currentState;
        public static int MaxTimer {
            get { return _maxTimer; }
            set { _maxTimer = value < 0 ? 0 : value; }
        }

        internal SensorLinkInfo( int lastseen, int ads, bool poll, float dbm, int rfProtocolVersion, int net ) {
            // Forces the low 7 bits of the tick to all ones or all zeros. For example, 1000 has
            // low bits 104, above 64, and becomes 1023, while 900 has low bits 4 and becomes 896.
            if( ( lastseen & 0b111_1111 ) > 64 ) lastseen |= 0b111_1111;
            else lastseen = (int) ( (uint) lastseen & 0xff_ffff_80 ); // 0xffff_ffff << 7
            _lastSeen     = lastseen;
            _ads          = ads;
            _dbm          = dbm;
            _nextPollTime = 0;
            _timeElapsed = 0;
            _defaultTimer = 10;
            _rfProtocolVersion = rfProtocolVersion;
            _net               = net;
        }

        public int RfProtocolVersion => _rfProtocolVersion;

        public DeviceState CurrentState {
            get => _currentState;
            internal set => _currentState = value;
        }

        /// <summary>
        /// Seconds. Values from 2 to 59 are kept, and anything else becomes 60. When nothing was
        /// learned or forced and the sensor has one sighting, the next poll moves to lastSeen plus
        /// the new value.
        /// </summary>
        internal int DefaultTimer {
            get { return _defaultTimer; }
            set {
                if( value <= 1 ) value                   = 60;
                else if( value >= 60 ) value             = 60;
                if( _defaultTimer == value ) return;
                _defaultTimer = value;
                if( _knownTimer == 0 &&
                    _p_lastSeen == 0 &&
                    _lastSeen   != 0 &&
                    _forcedTimer <= 0
                ) {
                    _nextPollTime       = _lastSeen + _defaultTimer * 1000;
                    _timeElapsed = _defaultTimer * 1000;
                }
            }
        }

        /// <summary>
        /// Seconds from 0 to 60, where 0 turns forcing off. A positive value reschedules the next
        /// poll from the last sighting and overrides the learned interval in update().
        /// </summary>
        public int ForcedTimer {
            get { return _forcedTimer; }
            set {
                if( value <= 0 ) value             = 0;
                else if( value >= 60 ) value       = 60;
                if( _forcedTimer == value ) return;
                _forcedTimer = value;
                if( _forcedTimer > 0 ) {
                    _nextPollTime = _lastSeen + _forcedTimer * 1000;
                    _timeElapsed = _forcedTimer * 1000;
                }
            }
        }

        public  DateTime LastSeen {
            get {
                return ETCU.getDate( _lastSeen, Environment.TickCount );
            }
        }
        public  int      LastSeenInt => _lastSeen;
        /// <summary>
        /// dif is the negative age of the previous sighting in ms; any age over 10 seconds reports
        /// DateTime.Now instead.
        /// </summary>
        public DateTime PreviousLastSeen {
            get {
                var  dif = - (long) (uint) ( Environment.TickCount - _p_lastSeen );
                if( dif > 0 || dif < -10000L ) return DateTime.Now;
                return DateTime.Now.AddMilliseconds( dif );
            }
        }

        public int PreviousLastSeenInt => _p_lastSeen;

        public int KnownTimer => _knownTimer;

        /// <summary>
        /// The bit layout of _net depends on the sign of the protocol version. For a version of 0
        /// or more, 0x12345 gives client 0x234 and application 5.
        /// </summary>
        public int NetClientId {
            get {
                if( _rfProtocolVersion < 0 ) return ( _net >> 12 ) & 0xFFF;
                return ( _net >> 4 ) & 0xFFF;
            }
        }

        public int NetApplicationId {
            get {
                if( _rfProtocolVersion < 0 ) return ( _net >> 4 ) & 0xFF;
                return _net & 0xF;
            }
        }

        public int NetLID {
            get {
                if( _rfProtocolVersion < 0 ) return _net        & 0xF;
                return 0;
            }
        }

        /// <summary>
        /// Returns ms until the predicted poll, or int.MaxValue for a sensor never seen or more
        /// than 24 hours old; a stale sensor is cleared first.
        /// </summary>
        public int getTimeBeforeNextPoll() {
            var lastseen = _lastSeen;
            if( lastseen == 0 ) return int.MaxValue;

            var edifTime = Environment.TickCount;
            if( ETCU.isTooOld( _lastSeen, edifTime ) || ( edifTime - _lastSeen ) / 1000 / 60 / 60 > 24 ) {
                clear();
                return int.MaxValue;
            }

            int tElapsed;
            if( _nextPollTime == 0 ) {
                // The interval falls back from the forced timer to the learned one and then to the
                // default, in seconds, when no poll time is set yet.
                tElapsed = _forcedTimer > 0 ? _forcedTimer : _knownTimer == 0 ? _defaultTimer : _knownTimer;
                _nextPollTime = _lastSeen + tElapsed * 1000;
                _timeElapsed    = tElapsed * 1000;
            }
            // A poll time already passed is stepped forward by whole intervals; once more than 12
            // intervals have been missed, no poll is predicted.
            if( _nextPollTime < edifTime ) {
                if( ETCU.LT( _nextPollTime + 12 * _timeElapsed, edifTime ) ) return int.MaxValue;
                tElapsed = _timeElapsed;
                while( ETCU.LT( _nextPollTime + tElapsed, edifTime ) )
                    tElapsed += _timeElapsed;
                return _nextPollTime + tElapsed - edifTime;
            }
            return _nextPollTime           - edifTime;
        }

        /// <summary>
        /// Returns ms until the next whole second counted from the last sighting: 2350 ms elapsed
        /// gives 650.
        /// </summary>
        public int getTimeNextSecondPoll() { // return ms
            var lastseen = _lastSeen;
            if( lastseen == 0 ) return int.MaxValue;

            var edifTime = Environment.TickCount;
            if( ETCU.isTooOld( _lastSeen, edifTime ) || ( edifTime - _lastSeen ) / 1000 / 60 / 60 > 24 ) {
                clear();
                return int.MaxValue;
            }

            var f = edifTime - _lastSeen;
            f -= ( f                                           / 1000 ) * 1000;
            return 1000                                  - f;
        }

        public int TimeElapsed => _timeElapsed;

        /// <summary>
        /// Returns -1 before any join is recorded, else the join tick plus lease seconds.
        /// </summary>
        internal int getNextJoinTime( int lease ) {
            if( _lastJoin == 0 ) return -1;
            return _lastJoin + lease * 1000;
        }

        public bool  Poll         => _poll;
        public bool  PreviousPoll => _p_poll;
        public float DBM          => _dbm;
        public float PreviousDBM  => _p_dbm;
        public int   Address      => _ads;

        public int PreviousAddress => _p_ads;

        public string SensorName => _sensorName;

        public ulong SensorId => _sensorid;

        /// <summary>
        /// Forgets the timing and address data under the lock; the current dBm, poll flags, join
        /// time, timers and net fields are kept.
        /// </summary>
        internal void clear() {
            lock( olock ) {
                _lastSeen  = 0;
                _p_lastSeen = 0;
                _p_dbm      = 0;
                _p_ads      = 0;
                _ads        = 0;
                _timeElapsed = 0;
                _timeElapsedLast = 0;
                _nextPollTime    = 0;
            }
        }

        internal void testTooOld() {
            if( _lastSeen == 0 ) return;
            if( ETCU.isTooOld( _lastSeen ) || ( Environment.TickCount - _lastSeen ) / 1000 / 60 / 60 > 24 )
                clear();
        }

        /// <summary>
        /// A lastseen of 0 is ignored, so a sighting never sets the sensor back to the unseen
        /// state.
        /// </summary>
        internal void update( int lastseen, int ads, bool poll, float dbm, int rfProtocolVersion, int net ) {
            if( lastseen == 0 ) return;
            _net               = net;
            // A sighting up to 600 ms after the current one counts as the same sighting. The
            // unsigned difference makes an earlier tick huge, so it is not merged.
            if( (uint) ( lastseen - _lastSeen ) <= 600 ) lastseen = _lastSeen;
            lock( olock ) {
                _rfProtocolVersion = rfProtocolVersion;
                // The current values move into the _p_ fields only when the sighting time really
                // changes.
                if( _lastSeen != lastseen ) {
                    _p_poll     = _poll;
                    _p_lastSeen = _lastSeen;
                    _p_dbm      = _dbm;
                    _p_ads      = _ads;
                }
                _ads      = ads;
                _dbm      = dbm;
                _lastSeen = lastseen;
                _poll     = poll;
                if( _p_lastSeen != 0 ) {
                    // f is the latest gap in whole seconds and _x is the learned interval in
                    // seconds.
                    var f  = (int) Math.Round( (uint) ( _lastSeen - _p_lastSeen ) / 1000.0 );
                    var _x = (int) Math.Round( _timeElapsed                      / 1000.0 );
                    // The gap replaces the interval when none is learned, when it repeats the
                    // previous gap, when it evenly divides a larger interval (10 s into 30 s), or
                    // when it is over 10 s and the previous gap was more than ten times it.
                    if( _timeElapsed == 0 || f == _timeElapsedLast || _x == 0 )
                        _timeElapsed = _lastSeen - _p_lastSeen;
                    else if( f < _x && _x % f         == 0 )
                        _timeElapsed = _lastSeen - _p_lastSeen;
                    else if( f > 10 && _timeElapsedLast > 10 * f )
                        _timeElapsed = _lastSeen - _p_lastSeen;
                    _timeElapsedLast = f;
                    // An interval above MaxTimer is capped and the next poll is pushed forward by
                    // whole capped intervals past the new sighting plus one second.
                    if( _maxTimer > 0 && _timeElapsed > _maxTimer * 1000 ) {
                        _timeElapsed = _maxTimer * 1000;
                        var ms = _timeElapsed;
                        while( ETCU.LT( _nextPollTime + ms, lastseen +1000 ) ) {
                            ms += _timeElapsed;
                        }
                        _nextPollTime = _lastSeen + ms;
                    } else {
                        _nextPollTime = _lastSeen + _timeElapsed;
                    }
                } else {
                    // With only one sighting there is no interval yet; getTimeBeforeNextPoll then
                    // schedules from the timers.
                    _timeElapsed = _nextPollTime = 0;
                }
                if( _forcedTimer > 0 ) {
                    _timeElapsed = _forcedTimer * 1000;
                    var ms = _timeElapsed;
                    while( ETCU.LT( _nextPollTime + ms, lastseen +1000 ) ) {
                        ms += _timeElapsed;
                    }
                    _nextPollTime = _lastSeen + ms;
                }
                // A sighting without the poll flag records the join time read by getNextJoinTime.
                if( !poll ) _lastJoin = _lastSeen;
            }
        }
        /// <summary>
        /// Prefers the sensor seen more than one second more recently, then the one with a positive
        /// address, then the higher dBm; full ties return false.
        /// </summary>
        internal bool isNearer( SensorLinkInfo other ) {
            var dlastSeen = (uint) ( _lastSeen - other._lastSeen );
            if( dlastSeen <= int.MaxValue ) {
                if( dlastSeen > 1000 ) return true;
            } else if( (uint) ( other._lastSeen - _lastSeen ) > 1000 ) {
                return false;
            }
            if( _ads               > 0 && other._ads <= 0 ) return true;
            if( _ads               <= 0 && other._ads > 0 ) return false;
            if( _dbm               > other._dbm ) return true;
            return false;
        }
    }
}
