using System;
using System.Linq;
using System.Text;

using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;

namespace com.zalrenex
{
    /// <summary>
    /// Represents a tzdata zoneinfo file
    /// </summary>
    public class ZoneInfoFile
    {
        /// <summary>
        /// Rule for a time zone
        /// </summary>
        public class TZType
        {
            /// <summary>
            /// Offset from UTC time, in seconds
            /// </summary>
            internal int _offset;
            /// <summary>
            /// Name for this rule
            /// </summary>
            internal string _name;
            /// <summary>
            /// True if the offset is daylight saving time offset
            /// </summary>
            internal bool _isDst;
            /// <summary></summary>
            public TZType(string name, int offset, bool isdst)
            {
                _name = name;
                _offset = offset;
                _isDst = isdst;
            }


            /// <summary>
            /// Returns the name of the timezone
            /// </summary>
            /// <returns>Abbreviation (JST, EDT...)</returns>
            public string getName() {
                return _name;
            }
            /// <summary>
            /// Return the offset compared to UTC time
            /// </summary>
            /// <returns></returns>
            public int getOffset() {
                return _offset;
            }
            /// <summary>
            /// Return the timezone is for day light saving
            /// </summary>
            /// <returns></returns>
            public bool getIsDaylightOffset() {
                return _isDst;
            }
            /// <summary></summary>
            override public string ToString() {
                return this._name + " : " + this._offset.ToString() + (this._isDst ? "D" : "");
            }
        }

        /// <summary>
        /// Meta data of a time zone
        /// </summary>
        public class ZoneInfoMetadata
        {
            /// <summary></summary>
            private string _name;
            private string _coordinates;
            private string _country;
            private string _comments;

            /// <summary></summary>
            internal ZoneInfoMetadata(string country, string coordinates, string name, string comments) {
                this._name = name;
                this._coordinates = coordinates;
                this._country = country;
                this._comments = comments;
            }

            /// <summary>
            /// Returns the name of the time zone (Continent/City)
            /// </summary>
            /// <returns>Name (AMERICA/NEW_YORK...)</returns>
            public string getName() {
                return _name;
            }
            /// <summary>
            /// Return the region owning this timezone Asia/Tokyo => Asia
            /// </summary>
            public string getRegion() {
                int i = _name.IndexOf('/');
                return _name.Substring(0, i);
            }
            /// <summary>
            /// Return the city of this time zone Asia/Tokyo => Tokyo
            /// </summary>
            public string getCity() {
                int i = _name.LastIndexOf('/');
                return _name.Substring(i + 1);
            }
            /// <summary>
            /// Returns the associated coordinates
            /// </summary>
            /// <returns>Coordinates</returns>
            public string getCoordinates() {
                return _coordinates;
            }
            /// <summary>
            /// Returns the coutry code of the country owning that timezone
            /// </summary>
            /// <returns></returns>
            public string getCountryCode() {
                return _country;
            }

            public string getComments() {
                return _comments;
            }

            public override string ToString() {
                return _name + " " + this.getCountryCode();
            }
        }

        /// <summary>
        /// Represents a timezone change
        /// All times are in UTC.
        /// </summary>
        public class TZChange
        {
            /// <summary>
            /// Time of this change in second, since 1/1/1970.
            /// </summary>
            private long _time;
            /// <summary>
            /// New rule to apply.
            /// </summary>
            private TZType _tzType;

            public TZChange(long time) {
                _time = time;
                _tzType = null;
            }

            /// <summary>
            /// Return the time of this change.
            /// </summary>
            /// <returns>Time of the change in second, since 1/1/1970.</returns>
            public long getTime() {
                return _time;
            }
            /// <summary>
            /// Returns the new rule applied.
            /// </summary>
            /// <returns>Rule for this change.</returns>
            public TZType getType() {
                return _tzType;
            }
            /// <summary>
            /// modifie the new rule applied.
            /// </summary>
            internal void setType(TZType type) {
                _tzType = type;
            }
        }


        /// <summary>
        /// Internal function to read binary data in big-endian order.
        /// </summary>
        protected static int readInt(Stream s) {
            byte[] b = new byte[4];
            s.Read(b, 0, 4);
            return ((b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3]);
        }

        /// <summary>
        /// Internal function to read binary data in big-endian order.
        /// </summary>
        protected static long readLong(Stream s) {
            byte[] b = new byte[8];
            s.Read(b, 0, 8);
            return (((long)b[0] << 56) + ((long)b[1] << 48) + ((long)b[2] << 40) + ((long)b[3] << 32) + ((long)b[4] << 24) + ((long)b[5] << 16) + ((long)b[6] << 8) + (long)b[7]);
        }

        /// <summary>
        /// Internal function to read data in 4 or 8 bytes.
        /// </summary>
        protected static long readTime(Stream s, int len) {
            return (len == 4) ? ZoneInfoFile.readInt(s) : ZoneInfoFile.readLong(s);
        }

        /// <summary>
        /// Internal function to write int big-endian order.
        /// </summary>
        protected static void writeInt(Stream s, int i) {
            byte[] b = new byte[4];
            b[0] = (byte)((i >> 24) & 0xFF);
            b[1] = (byte)((i >> 16) & 0xFF);
            b[2] = (byte)((i >> 8) & 0xFF);
            b[3] = (byte)(i & 0xFF);
            s.Write(b, 0, 4);
        }
        internal TZChange[] transTimes;
        internal TZType[] tz;
        internal long[] leapSecs;
        private byte[] transTypes;
        private ZoneInfoMetadata _metadata;

        /// <summary>
        /// header parsing
        /// </summary>
        public bool readHeaderAndData(Stream stream) {
            // The start position decides which pass this is: a first pass from the start of the
            // stream reads the 32-bit block, and a recursive pass further in reads 64-bit times.
            long originalStreamPosition = stream.Position;
            int timeSize = 4;
            byte[] header = new byte[4];
            byte[] magicCookie = new byte[] { 0x54, 0x5A, 0x69, 0x66 };
            stream.Read(header, 0, 4);
            if (!ArrayUtilities.ArrayEquals<byte>(header, magicCookie)) {
                return false;
            }
            int version = stream.ReadByte();
            // Version byte 0 means a 32-bit-only file; a nonzero version read past offset 20 means
            // the second header of a versioned file, whose times are 8 bytes wide.
            if (version != 0 && originalStreamPosition > 20) {
                timeSize = 8;
            }
            // The seek skips the 15 reserved bytes; the first two counts give the sizes of the
            // UT and standard indicator blocks.
            stream.Seek(15, SeekOrigin.Current);
            int numIsUt = ZoneInfoFile.readInt(stream);
            int numIsStd = ZoneInfoFile.readInt(stream);

            // The four counts are read in header order; the first is used as the leap-second
            // count.
            int numIsGMT = ZoneInfoFile.readInt(stream);
            int numTrans = ZoneInfoFile.readInt(stream);
            int numTzType = ZoneInfoFile.readInt(stream);
            int numTzName = ZoneInfoFile.readInt(stream);
            transTimes = new TZChange[numTrans];
            for (int i = 0; i < numTrans; i++) {
                transTimes[i] = new TZChange(ZoneInfoFile.readTime(stream, timeSize));
            }
            transTypes = new byte[numTrans];
            // Each byte is an index into tz and links the transition at the same position to its
            // rule.
            stream.Read(transTypes, 0, numTrans);

            int[] offsets = new int[numTzType];
            byte[] daylightOffsets = new byte[numTzType];
            byte[] nameIndices = new byte[numTzType];
            for (int i = 0; i < numTzType; i++) {
                offsets[i] = ZoneInfoFile.readInt(stream);
                daylightOffsets[i] = (byte)stream.ReadByte();
                nameIndices[i] = (byte)stream.ReadByte();
            }
            byte[] names = new byte[numTzName];
            stream.Read(names, 0, numTzName);

            tz = new TZType[numTzType];
            for (int i = 0; i < numTzType; i++) {
                // Each name index is a byte offset into the name block; the scan runs to the
                // terminating zero byte, so a name block that does not end in zero reads past the
                // array.
                int f = nameIndices[i];
                int e;
                for (e = f; names[e] != 0; e++) {
                }
                tz[i] = new TZType(Encoding.ASCII.GetString(names, f, e - f), offsets[i], daylightOffsets[i] !=
0);
            }
            // Each leap record holds two values, a time and a correction, so the array is twice
            // the record count.
            leapSecs = new long[numIsGMT * 2];
            for (int i = numIsGMT, j = 0; i > 0; i--) {
                leapSecs[j++] = ZoneInfoFile.readTime(stream, timeSize);
                leapSecs[j++] = ZoneInfoFile.readInt(stream);
            }
            stream.Seek(numIsStd + numIsUt, SeekOrigin.Current);

            // For a versioned file the first pass reads the 32-bit block and then recurses, which
            // puts the stream past offset 20 and makes the second pass replace every field with
            // the 64-bit data.
            if (version != 0 && originalStreamPosition <= 20) {
                this.readHeaderAndData(stream);
            }
            return true;
        }

        /// <summary>
        /// Create a new ZoneInfoFile object.
        /// </summary>
        /// <param name="path">Path of the binary zoneinfo file to read and parse.</param>
        public static ZoneInfoFile getZoneInfoFile(string path, ZoneInfoMetadata metadata)
        {
            ZoneInfoFile z = new ZoneInfoFile(path, metadata);
            if (z.transTypes == null) {
                return null;
            }
            return z;
        }
        private int defaultTzType = -1;
        /// <summary>
        /// Create a new ZoneInfoFile object by reading a binary zoneinfo file.
        /// </summary>
        public ZoneInfoFile(string path, ZoneInfoMetadata metadata)
        {
            _metadata = metadata;

            Stream stream = null;

            // The whole file is parsed inside the using block; on a bad magic the constructor
            // returns with transTypes still null, which getZoneInfoFile reports as a null result.
            using (BufferedStream bs = new BufferedStream(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))) {
                stream = bs;
                if (!readHeaderAndData(stream)) {
                    return;
                }

            }

            // If no transition uses rule 0, rule 0 is the rule before the first change; otherwise
            // the first transition's rule stands in for that time. With no transitions at all the
            // default stays 0.
            bool zeroNeverHappen = true;
            for (int i = 0; i < transTimes.Length; i++) {
                transTimes[i].setType(tz[transTypes[i]]);
                if (transTypes[i] == 0) {
                    zeroNeverHappen = false;
                }
            }
            if (zeroNeverHappen) {
                defaultTzType = 0;
            }
            else {
                defaultTzType = transTypes[0];
            }
        }

        public void write(Stream stream, bool writeLeap, int writeFrom)
        {
            int defaultTzTypeToUse = defaultTzType;
            byte[] magicHeader= Encoding.ASCII.GetBytes("TZif");
            stream.Write(magicHeader, 0, magicHeader.Length);
            stream.WriteByte(0);
            for (int i = 0; i < 15; i++) {
                stream.WriteByte(0);
            }
            for (int i = 0; i < 8; i++) {
                stream.WriteByte(0);
            }
            TZChange[] times = transTimes;
            // Transitions at or before writeFrom are dropped, and the rule of the last dropped one
            // becomes the default written as type 0, so times before the first kept change still
            // resolve.
            if (writeFrom != 0) {
                List<TZChange> tlist=new List<TZChange>();
                for (int i = 0; i < transTimes.Length; i++) {
                    if (transTimes[i].getTime() > writeFrom) {
                        tlist.Add(transTimes[i]);
                    }
                    else {
                        defaultTzTypeToUse = transTypes[i];
                    }
                }
                times = tlist.ToArray();
            }
            List<TZType> types = new List<TZType>();
            List<string> names = new List<string>();
            int typeNamesLength = 0;
            for (int i = 0; i < times.Length; i++) {
                TZType t = times[i].getType();
                // Rules are compared by reference; two rules with equal content but different
                // objects get separate entries.
                if (types.IndexOf(t) < 0) {
                    types.Add(t);
                }
                if (names.IndexOf(t.getName()) < 0) {
                    names.Add(t.getName());
                    typeNamesLength += t.getName().Length + 1;
                }
            }
            // The default rule goes in as type 0 as a new object, so it never matches a
            // transition's rule by reference and transitions keep their own index.
            types.Insert(0, new TZType(tz[defaultTzTypeToUse].getName(), tz[defaultTzTypeToUse].getOffset(), tz[defaultTzTypeToUse].getIsDaylightOffset()));
            if (names.IndexOf(types[0].getName()) < 0) {
                names.Add(types[0].getName());
                typeNamesLength += types[0].getName().Length + 1;
            }

            // Only the 32-bit layout is written: version 0, one block, and times cast to int;
            // values outside the int range are cut.
            ZoneInfoFile.writeInt(stream, (writeLeap) ? leapSecs.Length / 2 : 0);
            ZoneInfoFile.writeInt(stream, times.Length);
            ZoneInfoFile.writeInt(stream, types.Count);
            ZoneInfoFile.writeInt(stream, typeNamesLength);

            for (int i = 0; i < times.Length; i++) {
                ZoneInfoFile.writeInt(stream, (int)times[i].getTime());
            }
            for (int i = 0; i < times.Length; i++) {
                // The index is cast to a byte, so the layout only holds up to 256 distinct rules.
                stream.WriteByte((byte)types.IndexOf(times[i].getType()));
            }

            for (int i = 0; i < types.Count; i++) {
                ZoneInfoFile.writeInt(stream, types[i].getOffset());
                stream.WriteByte((byte)(types[i].getIsDaylightOffset() ? 1 : 0));
                int len = 0;
                for (int j = 0; j < names.Count; j++) {
                    if (names[j] == types[i].getName()) {
                        // The name offset is the sum of the lengths plus terminators of the names
                        // before it; for "JST" and "EDT" it is 0 then 4. Offsets above 255 do not
                        // fit the byte.
                        stream.WriteByte((byte)len);
                        break;
                    }
                    len += names[j].Length + 1;
                }
            }
            for (int i = 0; i < names.Count; i++) {
                byte[] bn = Encoding.ASCII.GetBytes(names[i]);
                stream.Write(bn, 0, bn.Length);
                stream.WriteByte(0);
            }
            if (writeLeap) {
                for (int i = 0; i < leapSecs.Length; i++) {
                    ZoneInfoFile.writeInt(stream, (int)leapSecs[i]);
                }
            }
        }
        public void save(string path, bool writeLeap, int writeFrom)
        {
            Stream stream = null;

            using (BufferedStream bs = new BufferedStream(new FileStream(path, FileMode.Create))) {
                stream = bs;
                write(stream, writeLeap, writeFrom);
            }
        }

        /// <summary>
        /// Return the meta data of his zone info.s
        /// </summary>
        public ZoneInfoMetadata getMetadata() {
            return _metadata;
        }
        /// <summary>
        /// Return the changes in this timezone.
        /// </summary>
        /// <returns>Timezone changes</returns>
        public TZChange[] getChanges() {
            return transTimes;
        }
        /// <summary>
        /// Return the timezone rule fitting with an utc timestamp 
        /// </summary>
        public TZType getChangeAtUtcTime(int utcTime) {
            int i = getChangeIndiceAtUtcTime(utcTime);
            if (i >= 0) {
                return transTimes[i].getType();
            }
            // -2 means no transition after utcTime was found, so the last transition's rule
            // applies; with no transitions the default rule is used.
            if (i == -2 && transTimes.Length != 0) {
                return transTimes[transTimes.Length - 1].getType();
            }
            return tz[defaultTzType];
        }

        /// <summary>
        /// Return the timezone rule fitting with an utc timestamp 
        /// </summary>
        public int getChangeIndiceAtUtcTime(int utcTime) {
            // Transition 0 is never returned: a time before the second transition falls to -2 and
            // gets the last rule, not the first.
            for (int i = 0; i < transTimes.Length; i++) {
                if (transTimes[i].getTime() > utcTime && i > 0) {
                    return i - 1;
                }
            }
            return -2;
        }
        /// <summary>
        /// Return the change fitting with a local timestamp
        /// This function as no meaning for timestamps greater that the last change timestamp
        /// and doesn't consider leapseconds.
        /// </summary>
        public TZType getChangeAtLocalTime(int localTime) {
            int i = getChangeIndiceAtLocalTime(localTime);
            if (i >= 0) {
                return transTimes[i].getType();
            }
            if (i == -2 && transTimes.Length != 0) {
                return transTimes[transTimes.Length - 1].getType();
            }
            return tz[defaultTzType];
        }

        /// <summary>
        /// Return the change fitting with a local timestamp
        /// This function as no meaning for timestamps greater that the last change timestamp
        /// and doesn't consider leapseconds.
        /// </summary>
        public int getChangeIndiceAtLocalTime(int localTime) {
            int indice = -2;
            for (int i = 0; i < transTimes.Length; i++) {
                // Each transition is compared in local time using its own new offset; near a
                // change this can pick a rule one step off.
                if (transTimes[i].getTime() > localTime - transTimes[i].getType().getOffset() && i > 0) {
                    indice = i - 1;
                    break;
                }
            }
            return indice;
        }
        /// <summary>
        /// Return the local time corresponding to an UTC time with the associated time zone properties.
        /// If no timezone are defined for a time, it is considered to be the next one.
        /// This function as no meaning for timestamps earlier than the initial one,
        /// before that date the first one is considered.
        /// </summary>
        public int getLocalTime(int utcTime) {
            TZType tz = getChangeAtUtcTime(utcTime);
            if (tz != null) {
                // Example: utcTime 1000 with a rule offset of 3600 gives 4600.
                return utcTime + tz.getOffset();
            }
            else {
                // Cas d'un fichier tronqué
                if (transTimes.Length == 0 && this.tz.Length == 1) {
                    return utcTime + this.tz[0].getOffset();
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Return the local time corresponding to an UTC time with the associated time zone properties.
        /// If no timezone are defined for a time, it is considered to be the next one.
        /// This function as no meaning for timestamps earlier than the initial one,
        /// before that date the first one is considered.
        /// </summary>
        public DateTime getLocalTime(DateTime utcTime) {
            // Seconds are counted from 1970-01-01 and cast to int, so dates past 2038 overflow.
            if (utcTime.Kind == DateTimeKind.Unspecified) utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            TZType tz = getChangeAtUtcTime((int)(utcTime - new DateTime(1970, 1, 1)).TotalSeconds);
            if (tz != null) {
                // An Unspecified kind is taken as UTC; ToUniversalTime shifts only a Local kind
                // before the offset is added.
                return utcTime.ToUniversalTime().AddSeconds(tz.getOffset());
            }
            else {
                // Cas d'un fichier tronqué
                if (transTimes.Length == 0 && this.tz.Length == 1) {
                    return utcTime.ToUniversalTime().AddSeconds(this.tz[0].getOffset());
                }
                else {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Return the current date and time for this timezone
        /// using the current culture FullDateTimePattern and adding the name
        /// of the current time zone at the end
        /// </summary>
        public string getNow() {
            return getNow(CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern);
        }
        /// <summary>
        /// Return the current date and time for this timezone using the date and time
        /// format defined and adding the name of the current time zone at the end
        /// </summary>
        public string getNow(string format) {
            DateTime utcTime = DateTime.UtcNow;
            DateTime localTime = DateTime.MinValue;
            TZType tz = getChangeAtUtcTime((int)(utcTime - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
            if (tz != null) {
                localTime = utcTime.ToUniversalTime().AddSeconds(tz.getOffset());
            }
            else {
                // Cas d'un fichier tronqué
                if (transTimes.Length == 0 && this.tz.Length == 1) {
                    localTime = utcTime.ToUniversalTime().AddSeconds(this.tz[0].getOffset());
                }
            }
            // MinValue marks that no rule was found, and then an empty string is returned.
            if (localTime != DateTime.MinValue) {
                if (tz != null) {
                    return localTime.ToString(format) + " " + tz.getName();
                }
                else {
                    return localTime.ToString(format);
                }
            }
            return "";
        }
        /// <summary>
        /// Inverse function of getLocalTime.
        /// Return the UTC time corresponding to a local time with the associated time zone properties.
        /// This function as no meaning for timestamps earlier than the initial one and greater than the last one.
        /// Doesn't consider leapseconds.
        /// </summary>
        public int getUtcTime(int localTime) {
            TZType tz = getChangeAtLocalTime(localTime);
            if (tz != null) {
                // Example: local 4600 with an offset of 3600 gives 1000; 0 means no rule was
                // found.
                return localTime - tz.getOffset();
            }
            else {
                // Cas d'un fichier tronqué
                if (transTimes.Length == 0 && this.tz.Length == 1) {
                    return localTime - this.tz[0].getOffset();
                }
            }
            return 0;
        }
    }
}
