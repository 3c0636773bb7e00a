/*
 * Reads a separator-delimited text export whose first line starts with DV1 and describes the
 * columns, and converts each later row into an IMeasurement. The constructor runs setBytes, whose
 * readHeader call takes the separator from the byte after DV1, checks the column header and builds
 * _dataInfos; trySetDeviceId then takes the device id from the first row. getRecords parses the
 * rows once through readReleves, which also derives the creation date, the device id and the
 * shortest and longest plausible cycles through updateCycles, then drops the byte buffer. Rows
 * have no fixed size, so getSize reports everything from the start offset to the end of the array.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace com.zalrenex.binary.datafile {

    public class DeviceCsvFile : IBinaryFile {

        // header
        public static byte[] header = Encoding.ASCII.GetBytes( "DV1" );
        public static readonly int version = 1;
        /// <summary>
        /// The input must be longer than this many bytes from the start, and readHeader returns
        /// this count as the data offset on success.
        /// </summary>
        public static readonly int headerSize = 13;

        private DateTime _creationDate;
        private uint _cycle;
        /// <summary>
        /// Whole-second cycles accepted by updateCycles; null accepts any whole number of seconds.
        /// </summary>
        private int[] _possibleCycles;
        private String _deviceId;

        protected byte[] _bytes;
        protected int _beginOffset;
        protected int _dataOffset;
        protected IMeasurement[] _measurements;
        protected BinaryFileDataProvider _provider;

        private IDataTypeProbe[] _dataInfos;

        public int getVersion( ) {
            return version;
        }

        public int getHeaderSize( ) {
            return headerSize;
        }

        public DateTime getCreationDate( ) {
            return _creationDate;
        }

        public uint getCycle( ) {
            return _cycle / 1000;
        }

        public void setPossibleCycles( int[] possibleCycles ) {
            _possibleCycles = possibleCycles;
        }

        /// <summary>
        /// Longest accepted interval between consecutive rows, in seconds; it stays -1 until
        /// readReleves has accepted one.
        /// </summary>
        public int _longerCycle = -1;

        public int getLongerCycle( ) {
            return _longerCycle;
        }

        /// <summary>
        /// Shortest accepted interval in seconds, -1 until one is accepted.
        /// </summary>
        public int _shorterCycle = -1;

        public int getShorterCycle( ) {
            return _shorterCycle;
        }

        public bool canBeAsync( ) {
            return true;
        }

        public void updateCycles( TimeSpan ts ) {
            // Intervals under 15 s are dropped. This also drops the first row's interval, which is
            // computed against DateTime.MaxValue and is negative.
            if ( ts.TotalSeconds < 15 ) return; // Minimun CYCLEMS is set to 15s

            // Look for consistent cycle here
            if ( !isInPossibleCycles( ts.TotalSeconds ) ) return;
            // Rows at 0, 60, 120 and 420 s with no candidate list give intervals of 60, 60 and
            // 300, so the longer cycle is 300 and the shorter 60.
            if ( ts.TotalSeconds > _longerCycle )
                _longerCycle = ( int )ts.TotalSeconds;

            if ( _shorterCycle < 0 || ts.TotalSeconds < _shorterCycle )
                _shorterCycle = ( int )ts.TotalSeconds;
        }

        public bool isInPossibleCycles( double cycle ) {
            // Fractional seconds such as 60.5 are rejected.
            if ( ( int )cycle != cycle ) return false;
            if ( _possibleCycles == null ) return true;
            return Array.IndexOf( _possibleCycles, ( int )cycle ) < 0 ? false : true;
        }

        public String getDeviceId( ) {
            return _deviceId;
        }

        public void setDeviceId( String deviceId ) {
            _deviceId = deviceId;
        }

        /// <summary>
        /// Tab is used until readHeader reads the separator from the header.
        /// </summary>
        protected char _separator = '\t';

        public DeviceCsvFile( byte[] bytes, int offset, String sensor, int[] possibleCycles ) {
            _deviceId = sensor;
            // setBytes must run first, because it fills _dataInfos and the separator that
            // trySetDeviceId relies on.
            setBytes( bytes, offset );
            trySetDeviceId( );
            _provider = new BinaryFileDataProvider( this );
        }

        protected bool setBytes( byte[] bytes, int offset ) {
            _bytes = bytes;
            _beginOffset = offset;
            _dataOffset = readHeader( _bytes, offset );
            if ( _dataOffset > 0 ) _dataOffset += _beginOffset;
            return _dataOffset > 0;
        }

        /// <summary>
        /// Tests first line, if not conclusive, tests second line.
        /// </summary>
        public void trySetDeviceId( ) {
            // Column types exist only after a valid header, so without them nothing is read.
            if ( _dataInfos == null ) return;
            if ( _dataInfos.Length == 0 ) return;

            String[] line;
            // This rereads from the begin offset, where the header line starts.
            int i = readLine( _bytes, _beginOffset, out line );
            if ( i < 1 ) return;
            // The header names column 1 "Version" (readHeader checks it); the rows hold the device there.
            if ( line[1] != "Version" ) return;
            // Column 1 of the first row becomes the device id; readReleves later overwrites it
            // with each row's value.
            readLine( _bytes, i, out line );
            if ( line.Length <= 1 ) return;
            if ( line[1] == null ) return;
            _deviceId = line[1];
        }

        public IMeasurement[] getRecords( ) {
            if ( _measurements == null ) {
                if ( _bytes != null ) readReleves( _bytes, _dataOffset );
            }
            _bytes = null;
            return _measurements;
        }

        public IDataProvider getProvider( ) {
            return _provider;
        }

        /// <summary>
        /// Splits the text from offset up to the next CR or LF by the separator, and returns the
        /// index after the whole run of CR and LF bytes, so blank lines are skipped; e.g. a, tab,
        /// b, CR, LF, CR, LF, c read from 0 gives fields a and b and returns 7.
        /// </summary>
        public int readLine( byte[] bytes, int offset, out String[] line ) {
            int length = offset;
            while ( length < bytes.Length ) {
                byte b = bytes[ length ];
                if ( b == '\n' ) break;
                if ( b == '\r' ) break;
                length++;
            }
            // A line that starts at a CR or LF, or at or past the end of the array, returns -1
            // with a null line, which ends the loop in readReleves.
            if ( length > offset ) {
                line = Encoding.ASCII.GetString( bytes, offset, length - offset ).Split( _separator );
                // Consumes EOL chars :
                length++;
                // Stepping past the terminator can give one past the end when the line ran to the
                // end of the array; the next call then finds no line.
                while ( bytes.Length > length ) {
                    if ( bytes[ length ] == '\n' ) {
                        length++;
                        continue;
                    }
                    if ( bytes[ length ] == '\r' ) {
                        length++;
                        continue;
                    }
                    break;
                }
                return length;
            }
            line = null;
            return -1;
        }

        public int readHeader( byte[] bytes, int offset ) {
            if ( bytes != null ) {
                // More than 13 bytes are needed from offset onward.
                if ( offset + headerSize >= bytes.Length ) // Not draining
                    return 0;
                if ( bytes[ offset ] != 'D' ) return 0;
                for ( int i = 0; i < header.Length; i++ ) {
                    if ( bytes[ i + offset ] != header[ i ] ) return 0; // If not "DVn, SEPARATOR, TYPE[,SIZE]*", not csv
                }
                // Any exception while parsing the header line is swallowed and reported as an
                // invalid header (0).
                try {
                    var types = new List<IDataTypeProbe>( );
                    // The separator is read before the first readLine, so the header line itself
                    // is split with it.
                    _separator = ( char )bytes[ offset + header.Length ];

                    String[] line;
                    if ( readLine( bytes, offset, out line ) < 0 ) return 0;
                    if ( line == null ) return 0;
                    if ( line.Length < 3 ) return 0;
                    // Column 0 is the date and column 1 must be Version; from column 2 on, each
                    // entry carries a type before '[' and a size after it.
                    if ( line[ 1 ] != "Version" ) return 0;
                    for ( int i = 2; i < line.Length; i++ ) {
                        int ic = line[ i ].IndexOf( '[' );
                        // A column with no '[' or with '[' as its first character makes the whole
                        // header invalid.
                        if ( ic <= 0 ) return 0;
                        int? type = StringUtilities.getIntValue( line[ i ], 0, ic );
                        int? size = StringUtilities.getIntValue( line[ i ], ic + 1, 100 );
                        if ( type != null && size != null )
                            types.Add( DataTypeProbe.get( ( int )type, ( int )size ) );
                        else return 0;
                    }
                    _dataInfos = types.ToArray( );
                    // Success always returns 13, so setBytes places the data offset 13 bytes after
                    // the start rather than at the end of the header line; readReleves skips any
                    // line whose first field is not a date.
                    return headerSize;
                } catch {
                }
            }
            return 0;
        }

        public IMeasurement[] readReleves( byte[] bytes, int offset ) {
            var releves = new List<IMeasurement>( );
            if ( _dataInfos != null )
                if ( _dataInfos.Length > 0 ) {
                    // Both dates start at DateTime.MaxValue, so if no row has a valid date the
                    // creation date stays MaxValue.
                    DateTime firstDate = DateTime.MaxValue;
                    DateTime lastDate = DateTime.MaxValue;
                    bool first = true;
                    // Set when a row is dated earlier than the previous dated row; it triggers a
                    // sort at the end.
                    bool dateInversion = false;
                    String[] line;
                    int ib = offset;
                    while ( ( ib = readLine( bytes, ib, out line ) ) > 0 ) {
                        DateTime currentDate;
                        // Rows whose first field does not match the ISO date format are skipped
                        // and do not count as the previous row.
                        if ( DateTime.TryParseExact( line[ 0 ], StringUtilities.dateIsoFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out currentDate ) ) {
                            if ( currentDate < firstDate )
                                firstDate = currentDate;
                            if ( !first && currentDate < lastDate )
                                dateInversion = true;
                            // Cycles are measured between consecutive dated rows in file order,
                            // before any sorting.
                            updateCycles( currentDate - lastDate );

                            String device = line[ 1 ];
                            // Each row overwrites the device id, so the last dated row wins.
                            _deviceId = device;
                            Object[] data = new object[_dataInfos.Length];
                            // Value i comes from field i + 2; missing trailing fields and values
                            // that fail to parse stay null.
                            for ( int i = 0; i + 2 < line.Length && i < _dataInfos.Length; i++ ) {
                                // Numeric columns are parsed as doubles, date columns with the ISO
                                // format and byte-array columns by parseByteArray; any other type
                                // keeps the raw text.
                                if ( _dataInfos[ i ].canBeExpressedAsDouble( ) ) {
                                    double? d = StringUtilities.getDoubleValue( line[ i + 2 ] );
                                    if ( d != null )
                                        data[ i ] = ( double )d;
                                } else if ( _dataInfos[ i ].getCSharpType( ) == typeof( DateTime ) ) {
                                    DateTime rdt;
                                    if ( DateTime.TryParseExact( line[ i + 2 ], StringUtilities.dateIsoFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out rdt ) )
                                        data[ i ] = rdt;
                                } else if ( _dataInfos[ i ].getCSharpType( ) == typeof(byte[]) ) {
                                    byte[] rep = StringUtilities.parseByteArray( line[ i + 2 ], 0, line[ i + 2 ].Length, false );
                                    if ( rep != null )
                                        data[ i ] = rep;
                                } else 
                                    data[ i ] = line[ i + 2 ];
                            }
                            releves.Add( new Measurement( currentDate, _provider, data ) );

                            first = false;
                            lastDate = currentDate;
                        }
                    }
                    // A stable sort keeps rows with equal dates in file order.
                    if ( dateInversion )
                        Utilities.InsertionStableSort( releves, Measurement.DateCompare );
                    // The creation date is the earliest date seen, even when that was not the
                    // first row.
                    _creationDate = firstDate;
                }
            _measurements = releves.ToArray( );
            return _measurements;
        }

        public IDataTypeProbe[] getDataTypes( String sensorType ) {
            // Null when the header was invalid; the sensor type is not used.
            return _dataInfos;
        }

        public int getDataIndice( IDataTypeProbe dt, String sensorType ) {
            IDataTypeProbe[] types = getDataTypes( sensorType );
            if ( types == null ) return -1;
            return Array.IndexOf( types, dt );
        }

        public long getSize( ) {
            if ( _bytes == null ) return 0;
            if ( _bytes.Length == 0 ) return 0;
            if ( _dataOffset == 0 )
                _dataOffset = readHeader( _bytes, _beginOffset );
            if ( _dataOffset == 0 ) return 0; // If incorrect, size is unknown
            // Rows have no fixed size, so the size is every byte from the start offset to the end
            // of the array.
            return _bytes.Length - _beginOffset;
        }
    }
}
