/*
 * Parses a 32-byte binary header followed by a ring buffer of equal-sized records, and turns the
 * records into timestamped IMeasurement objects. The constructor calls setBytes, whose readHeader
 * call fills the header fields and places _dataOffset just past the header. getRecords then runs
 * readReleves once, which walks the ring from the oldest slot and hands each slot to createReleve.
 * createReleve and getDataTypes both branch on the record format byte from the header. getSize
 * needs _bytes, which getRecords drops, so it reports 0 once the records have been read.
 */
using System;


namespace com.zalrenex.binary.datafile {
    public class BinaryFileType3 : IBinaryFile {

        // header
        public static readonly int version = 3; // Sugared as 'V'
        /// <summary>
        /// Header layout read by readHeader: byte 0 must equal version, byte 1 is the record
        /// format, an int16 record size sits at 2, int32 fields sit at 4, 8, 12, 16 and 20, and a
        /// date sits at 24.
        /// </summary>
        public static readonly int headerSize = 32;

        private int _releveVersion;
        private int _releveSize;
        /// <summary>
        /// Number of record slots in the ring; readReleves wraps back to slot 0 when it reaches
        /// this many slots.
        /// </summary>
        private uint _releveMax;
        private uint _releveCount;
        private DateTime _creationDate;
        /// <summary>
        /// Interval between records in milliseconds, as AddMilliseconds in readReleves uses it;
        /// getCycle divides by 1000 to give seconds.
        /// </summary>
        private uint _cycle;
        /// <summary>
        /// Slot index of the oldest record, where readReleves starts reading.
        /// </summary>
        private uint _releveOlder;
        /// <summary>
        /// Cycles added before the first record's timestamp: record j is dated creation date plus
        /// (j + this) cycles.
        /// </summary>
        private uint _releveLastShift;
        private String _deviceId;

        protected byte[] _bytes;
        protected int _beginOffset;
        protected int _dataOffset;
        protected IMeasurement[] _measurements;
        protected BinaryFileDataProvider _provider;

        /// <summary>
        /// Cache for the generated type list of format 3 records with three or more columns, reused
        /// while the column count stays the same.
        /// </summary>
        private IDataTypeProbe[ ] _lastDataType;

        public int getVersion( ) {
            return version;
        }

        public int getHeaderSize( ) {
            return headerSize;
        }

        public int getReleveVersion( ) {
            return _releveVersion;
        }

        public int getReleveSize( ) {
            return _releveSize;
        }

        public uint getReleveMax( ) {
            return _releveMax;
        }

        public uint getReleveCount( ) {
            return _releveCount;
        }

        public DateTime getCreationDate( ) {
            return _creationDate;
        }
        public uint getCycle( ) {
            return _cycle / 1000;
        }

        /// <summary>
        /// Cycles come from the header, so the candidate list is ignored and both the longer and
        /// the shorter cycle equal getCycle.
        /// </summary>
        public void setPossibleCycles( int[] possibleCycles ) {
        }

        public int getLongerCycle( ) {
            return ( int )getCycle( );
        }

        public int getShorterCycle( ) {
            return ( int )getCycle( );
        }

        public bool canBeAsync( ) {
            return false;
        }

        public uint getOlderReleve( ) {
            return _releveOlder;
        }

        public uint getLastReleveShift( ) {
            return _releveLastShift;
        }

        public String getDeviceId( ) {
            return _deviceId;
        }

        public void setDeviceId( String deviceId ) {
            _deviceId = deviceId;
        }

        /// <summary>
        /// The setBytes result is ignored. With a bad header every header field keeps its default,
        /// so getRecords later yields an empty array because the record count is 0.
        /// </summary>
        public BinaryFileType3( byte[] bytes, int offset, String sensor, int[] possibleCycles ) {
            _deviceId = sensor;
            setBytes( bytes, offset );
            _provider = new BinaryFileDataProvider( this );
        }

        protected bool setBytes( byte[] bytes, int offset ) {
            _bytes = bytes;
            _beginOffset = offset;
            // readHeader returns the header size (32) on success or 0 on failure, so _dataOffset
            // becomes the absolute start of the ring, e.g. offset 100 gives 132.
            _dataOffset = readHeader( _bytes, offset );
            if ( _dataOffset <= 0 ) return false;
            _dataOffset = _beginOffset + _dataOffset;
            return _dataOffset > 0;
        }

        public IMeasurement[] getRecords( ) {
            if ( _measurements == null ) {
                if ( _bytes != null ) readReleves( _bytes, _dataOffset );
            }
            // Dropping the buffer means records are parsed only once and getSize returns 0 from
            // here on.
            _bytes = null;
            return _measurements;
        }

        public IDataProvider getProvider( ) {
            return _provider;
        }

        public int readHeader( byte[] bytes, int offset ) {
            if ( bytes != null ) {
                // At least one byte past the 32-byte header is required, so a buffer of exactly 32
                // bytes is rejected.
                if ( offset + headerSize >= bytes.Length ) // Not draining //
                    return 0;
                if ( bytes[ offset ] != version ) return 0; // Not a valid header -> won't / must not read body
                // Any exception while reading the fields is swallowed, and the header is reported
                // invalid by returning 0.
                try {
                    _releveVersion = bytes[ offset + 1 ];
                    _releveSize = Utilities.getInt16( bytes, offset + 2 );
                    _cycle = ( uint ) Utilities.getInt32( bytes, offset + 4 );
                    // The cycle is raised in steps of 65536 until it is a whole number of seconds
                    // or would pass int.MaxValue, e.g. a stored 34464 becomes 100000 (100 s).
                    while ( ( _cycle % 1000 != 0 ) && ( _cycle + 65536 < int.MaxValue ) )
                        _cycle += 65536;
                    _releveMax = ( uint ) Utilities.getInt32( bytes, offset + 8 );
                    _releveCount = ( uint ) Utilities.getInt32( bytes, offset + 12 );
                    _releveOlder = ( uint ) Utilities.getInt32( bytes, offset + 16 );
                    _releveLastShift = ( uint ) Utilities.getInt32( bytes, offset + 20 );
                    _creationDate = Utilities.getDate( bytes, offset + 24 );
                    return headerSize;
                } catch {
                }
            }
            return 0;
        }

        public IMeasurement[] readReleves( byte[] bytes, int offset ) {
            // Here we should read the remaining of file
            long capacity = ( _releveSize > 0 && offset >= 0 && offset <= bytes.Length ) ? ( bytes.Length - offset ) / _releveSize : 0;
            // If the header claims more records than whole records fit between offset and the end
            // of the array, nothing is read and the result is empty; a zero record size gives a
            // capacity of 0.
            if ( _releveCount > capacity ) {
                _measurements = new IMeasurement[0];
                return _measurements;
            }
            IMeasurement[] releves = new IMeasurement[_releveCount];
            if ( _releveCount > 0 ) {
                // k is the byte position inside the ring, starting at the oldest slot; the product
                // is computed in long before narrowing.
                uint k = ( uint )( _releveOlder * ( long )_releveSize );
                for ( long j = 0; j < _releveCount; ++j ) {
                    // With a 60000 ms cycle and a shift of 2, record 0 is dated two minutes after
                    // the creation date.
                    DateTime date = _creationDate.AddMilliseconds( ( j + _releveLastShift ) * _cycle );
                    // createReleve returns null for a slot that runs past the array or for an
                    // unknown record format, so entries can be null.
                    releves[ j ] = createReleve( bytes, ( int )( offset + k ), date );
                    k += ( uint )_releveSize;
                    // With 4 slots of 4 bytes, oldest slot 2 and 3 records, k runs 8, 12, then 16
                    // wraps to 0, so slots 2, 3 and 0 are read in that order.
                    if ( k >= _releveMax * ( long )_releveSize ) // on recommence par le debut 
                        k = 0;
                }
            }
            _measurements = releves;
            return releves;
        }

        public IDataTypeProbe[ ] getDataTypes( String sensorType ) {
            if ( _releveVersion == 1 )
                return Measurement.tempVBatDataTypes;
            if ( _releveVersion == 2 )
                return Measurement.heightDataTypes;
            if ( _releveVersion == 3 ) {
                // Each column is a 2-byte value, so a 6-byte record has 3 columns.
                int count = _releveSize / 2;
                if ( count == 1 ) {
                    // A single column is treated as height when the sensor type starts with HW,
                    // otherwise as one temperature.
                    if ( sensorType != null )
                        if ( sensorType.StartsWith( "HW" ) ) {
                            return Measurement.heightDataTypes;
                        }
                    return Measurement.oneTempDataType;
                } else if ( count == 2 )
                    return Measurement.twoTempsDatatype;
                // Returning the cached instance keeps Array.IndexOf in getDataIndice matching
                // probes taken from an earlier call.
                if ( _lastDataType != null )
                    if ( _lastDataType.Length == count )
                        return _lastDataType;
                IDataTypeProbe[ ] types = new IDataTypeProbe[ count ];
                for ( int i = 0; i < types.Length; i++ )
                    types[ i ] = DataTypeProbe.get( 13, i );
                _lastDataType = types;
                return types;
            }
            if ( _releveVersion == 4 )
                return Measurement.heightTempDataTypes;
            // Unknown record formats have no types.
            return null;
        }

        public int getDataIndice( IDataTypeProbe dt, String sensorType ) {
            // Returns the column position of dt, or -1 when dt is not among the types.
            return Array.IndexOf( getDataTypes( sensorType ), dt );
        }

        private static bool fits( byte[] bytes, int offset, long length ) {
            // Adding in long keeps offset plus length from overflowing.
            return bytes != null && offset >= 0 && length >= 0 && offset + length <= bytes.Length;
        }

        public IMeasurement createReleve( byte[] bytes, int offset, DateTime date ) {
            if ( _releveVersion == 1 ) {
                // Format 1 holds two 4-byte floats, battery then temperature.
                if ( !fits( bytes, offset, 8 ) ) return null;
                double batt = Utilities.getFloat( bytes, offset );
                double temp = Utilities.getFloat( bytes, offset + 4 );
                return new Measurement( date, _provider, batt, temp );
            }
            if ( _releveVersion == 2 ) {
                // Format 2 turns every 2-byte column into a double with no scaling.
                if ( !fits( bytes, offset, ( long )( _releveSize / 2 ) * 2 ) ) return null;
                Object[] values = new Object[_releveSize / 2];
                for ( int k = 0; k < values.Length; k++ )
                    values[ k ] = ( double )Utilities.getInt16( bytes, offset + k * 2 );
                return new Measurement( date, _provider, values );
            }
            if ( _releveVersion == 3 ) {
                int count = _releveSize / 2;
                if ( !fits( bytes, offset, ( long )count * 2 ) ) return null;
                IDataTypeProbe[ ] dts = getDataTypes( _deviceId );
                Object[] values = new Object[count];
                // In format 3, columns typed as height stay unscaled, and the others are
                // hundredths, e.g. a raw 2150 becomes 21.5.
                for ( int k = 0; k < values.Length; k++ ) // Can't be II because of LSTAs
                    if ( dts[ k ] == Measurement.heightDataTypes[ 0 ] )
                        values[ k ] = Utilities.getInt16( bytes, offset + k * 2 );
                    else
                        values[ k ] = Utilities.getInt16( bytes, offset + k * 2 ) / 100d;
                return new Measurement( date, _provider, values );
            }
            if ( _releveVersion == 4 ) {
                if ( !fits( bytes, offset, 4 ) ) return null;
                double temp = Utilities.getInt16( bytes, offset );
                // Format 4 holds a raw 2-byte temperature followed by an angle in hundredths.
                double angle = Utilities.getInt16( bytes, offset + 2 ) / 100f;
                return new Measurement( date, _provider, temp, angle );
            }
            return null;
        }

        public long getSize( ) {
            if ( _bytes == null ) return 0;
            if ( _releveSize < 1 ) return 0;
            if ( _releveCount < 1 ) return 0;
            if ( _bytes.Length == 0 ) return 0;
            // When no data offset is known, the header is read again; a result of 0 means the size
            // is unknown.
            if ( _dataOffset == 0 )
                _dataOffset = readHeader( _bytes, _beginOffset );
            if ( _dataOffset == 0 ) return 0; // If incorrect, size is unknown
            // Counts the header plus all records from the start offset, e.g. offset 0 with 10
            // records of 4 bytes gives 32 + 40 = 72.
            return _dataOffset + _releveCount * _releveSize - _beginOffset;
        }
    }
}
