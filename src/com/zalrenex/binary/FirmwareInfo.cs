/*
 * Describes one firmware file by what its file name encodes (device type, board card, software
 * type, revision, optional extra revision, release date, bracketed text and a '$' part) and loads
 * its bytes on demand. The nested parser turns a path into those fields or null. The constructor
 * copies them, packs the card into an int for comparison, and for a link file follows its first
 * line to a target that then serves the content. Content is read once under a lock and decrypted
 * with XteaEncryption when the file is encrypted. The match methods compare two firmware states by
 * wildcard type, packed card and '$' part, then by date or revision.
 */
using System;
using System.IO;

namespace com.zalrenex.binary
{
    public class FirmwareInfo : com.zalrenex.wijilib.IFirmwareState
    {
        /// <summary>
        /// Holds the fields read from one firmware file name; instances come only from
        /// parseFirmwarePath, because the constructor is private.
        /// </summary>
        public class FirmwarePathParser
        {
            public string type;
            public decimal softwareRevision;
            public string extraRevision;
            public string extraText;
            public string card;
            public int softwareType;
            public DateTime? firmwareReleaseDate;
            public string filePath;
            public string firmwareSpecific;

            /// <summary>
            /// Walks the name from left to right: optional '$' and '[...]' parts, then type, card,
            /// software type and revision, an optional extra revision, and then either a '(' date
            /// or text up to "_EF45_". A failed check returns null, and any exception thrown while
            /// indexing or parsing is swallowed, so bad names also give null.
            /// </summary>
            public static FirmwarePathParser parseFirmwarePath(string path)
            {
                try
                {
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        return null;
                    }

                    // The path must exist on disk and end in one of these three extensions,
                    // compared case-insensitively.
                    if (!path.EndsWith(".hex", StringComparison.OrdinalIgnoreCase) &&
                        !path.EndsWith(".wbxenc", StringComparison.OrdinalIgnoreCase) &&
                        !path.EndsWith(".ifl", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        return null;
                    }

                    string fileName = Path.GetFileName(path);
                    if (fileName.Length < 18)
                    {
                        return null;
                    }

                    DateTime? firmwareReleaseDate = null;
                    string firmwareSpecific = null;
                    int i;
                    // A '$' after the first character marks the firmware-specific part: the text
                    // after it up to a cut from the end, 4 characters when the name ends in ".hex"
                    // (case-sensitive here) and 5 otherwise. The '$' text stays in fileName for
                    // the steps below.
                    if ((i = fileName.IndexOf('$')) > 0)
                    {
                        var cut = fileName.EndsWith(".hex") ? 4 : 5;
                        firmwareSpecific = fileName.Substring(i + 1, fileName.Length - cut - i - 1);
                    }

                    string extraText = null;
                    // Bracketed text is kept as extraText and cut out of the name, so the later
                    // fields parse as if it were absent; the shortened name must still have 18
                    // characters.
                    if ((i = fileName.IndexOf('[')) > 0)
                    {
                        var next = fileName.IndexOf(']', i);
                        if (next > i)
                        {
                            extraText = fileName.Substring(i + 1, next - i - 1);
                        }

                        fileName = fileName.Substring(0, i) + fileName.Substring(next + 1);
                        if (fileName.Length < 18)
                        {
                            return null;
                        }
                    }

                    i = 0;
                    // The type runs from the start up to the first separator, must begin with a
                    // letter or '#', and needs at least 3 characters; reaching the end of the name
                    // without a separator fails.
                    if (!(Char.IsLetter(fileName[0]) || fileName[0] == '#'))
                    {
                        return null;
                    }

                    for (; i < fileName.Length && !isSeparator(fileName[i]); i++)
                    {
                    }

                    if (i == fileName.Length || i < 3)
                    {
                        return null;
                    }

                    String type = fileName.Substring(0, i);

                    // A type shorter than 7 gets "###" in front and then "##" until it reaches 7,
                    // so it passes the checks below only if it starts with '#' and has digits
                    // after: "#1234" becomes "####1234". A longer type such as "ABC1234" needs a
                    // letter or '#' at index 2 and digits or '#' from index 3 on.
                    if (type.Length < 7)
                    {
                        type = "###" + type;
                    }

                    while (type.Length < 7)
                    {
                        type = type + "##";
                    }

                    if (!(Char.IsLetter(type[2]) || type[2] == '#'))
                    {
                        return null;
                    }

                    for (var j = 3; j < type.Length; j++)
                    {
                        if (!(Char.IsDigit(type[j]) || type[j] == '#'))
                        {
                            return null;
                        }
                    }

                    // The card field starts after the type's separator.
                    i++;
                    var cardStart = i;
                    var hyphenPos = 0;

                    // Scans the card up to the next separator and lets at most one non-digit
                    // through; hyphenPos keeps that character's position. The card must have 3 to
                    // 7 characters.
                    for (; !isSeparator(fileName[i]); i++)
                    {
                        if (!Char.IsDigit(fileName[i]))
                        {
                            if (hyphenPos > 0)
                            {
                                return null;
                            }

                            hyphenPos = i;
                        }
                    }

                    if (i - cardStart < 3 || i - cardStart > 7 || i - hyphenPos < 1)
                    {
                        return null;
                    }

                    string card;
                    if (hyphenPos > 0)
                    {
                        // With a letter the card becomes four digits, the letter, two digits, e.g.
                        // "3A5" gives "0003A05"; without one the last two digits are the minor, e.g.
                        // "0305" gives "0305".
                        card = $"{StringUtilities.getIntValue(fileName, cardStart, hyphenPos - cardStart):0000}{fileName[hyphenPos]}{StringUtilities.getIntValue(fileName, hyphenPos + 1, i - hyphenPos - 1),2:00}";
                    }
                    else
                    {
                        // Without a non-digit, the last two characters are the minor and the
                        // characters before them the major, each written with at least two digits.
                        card =
                            $"{StringUtilities.getIntValue(fileName, cardStart, i - cardStart - 2),2:00}{StringUtilities.getIntValue(fileName, i - 2, 2),2:00}";
                    }

                    // The software type and the revision are each read from just after the
                    // previous separator, and the position after each number must be a separator
                    // inside the name.
                    var softwareType = StringUtilities.getIntValue(fileName, i + 1, fileName.Length, out i);

                    if (i < 0 || i > fileName.Length || !isSeparator(fileName[i]))
                    {
                        return null;
                    }

                    decimal? softwareRevision = StringUtilities.getIntValue(fileName, i + 1, fileName.Length, out i);

                    if (i < 0 || i > fileName.Length || !isSeparator(fileName[i]))
                    {
                        return null;
                    }

                    var currentPos = i;
                    // The number after the revision counts as an extra revision only if it is
                    // below 16 and ends before any '('. It is added in hundredths, so revision 15
                    // with extra 3 becomes 15.03.
                    var eqPos = fileName.IndexOf('(', i, fileName.Length - i);
                    var extraRevInt = StringUtilities.getIntValue(fileName, i + 1, fileName.Length, out currentPos);
                    const int versionLimit = 16;
                    const int firmwareNumberDivider = 100;

                    decimal? extraRevDecimal =
                        ((extraRevInt.HasValue) && (extraRevInt.Value < versionLimit)
                         && (currentPos < eqPos || eqPos < 0))
                            ? (decimal)extraRevInt / firmwareNumberDivider
                            : (decimal?)null;

                    if (extraRevDecimal.HasValue)
                    {
                        softwareRevision += extraRevDecimal;
                    }

                    // Once the extra revision is used, parsing continues after it, so the number
                    // is not read again as extra text.
                    if (extraRevDecimal.HasValue && currentPos > i)
                    {
                        i = currentPos;
                    }

                    string extraRev = null;
                    // With a '(' the text between the last number and the bracket becomes
                    // extraRev, and the bracket holds year, month and day; month and day are read
                    // only while the position stays before ')'.
                    if ((i = fileName.IndexOf('(', i, fileName.Length - i)) > 0)
                    {
                        if (i > currentPos)
                        {
                            extraRev = fileName.Substring(currentPos, i - currentPos).Trim();
                        }

                        int rightPos = fileName.IndexOf(')', i, fileName.Length - i);
                        var year = StringUtilities.getIntValue(fileName, i + 1, fileName.Length, out currentPos);
                        int? month = null;
                        if (currentPos > 0 && currentPos < fileName.Length && currentPos < rightPos)
                        {
                            month = StringUtilities.getIntValue(fileName, currentPos + 1, fileName.Length, out currentPos);
                        }
                        int? day = null;
                        if (currentPos > 0 && currentPos < fileName.Length && currentPos < rightPos)
                        {
                            day = StringUtilities.getIntValue(fileName, currentPos + 1, fileName.Length, out currentPos);
                        }

                        // Two-digit years count from 2000 (20 becomes 2020), and negative month or
                        // day values are made positive.
                        if (year.HasValue && year.Value < 100) year += 2000;
                        if (month.HasValue && month.Value < 0) month = Math.Abs(month.Value);
                        if (day.HasValue && day.Value < 0) day = Math.Abs(day.Value);

                        try
                        {
                            // A date is set only for a month from 1 to 12, and a day outside 1 to
                            // 31 becomes 1. A date that DateTime still rejects, such as the 30th
                            // of February, is dropped, and the date stays null.
                            if (currentPos > 0 && currentPos < fileName.Length && currentPos <= rightPos)
                            {
                                if (month.HasValue && month.Value > 0 && month.Value <= 12)
                                {
                                    firmwareReleaseDate = new DateTime(year.Value, month.Value, (day.HasValue && day.Value > 0 && day.Value <= 31) ? day.Value : 1);
                                }
                            }
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                    else
                    {
                        // Without a '(' the text from the last number up to an "_EF45_" marker
                        // becomes extraRev.
                        int kart2 = fileName.IndexOf("_EF45_");
                        if (kart2 > 0 && currentPos > 0 && kart2 > currentPos)
                        {
                            extraRev = fileName.Substring(currentPos, kart2 - currentPos).Trim();
                        }
                    }

                    // Revision and software type are nullable here, and a name lacking either
                    // gives null.
                    if (type != null && softwareRevision != null && card != null && softwareType != null)
                    {
                        var firmwareInfo = new FirmwarePathParser()
                        {
                            type = type,
                            softwareRevision = softwareRevision.Value,
                            card = card,
                            softwareType = softwareType.Value,
                            firmwareReleaseDate = firmwareReleaseDate,
                            filePath = path,
                            extraRevision = extraRev,
                            extraText = extraText,
                            firmwareSpecific = firmwareSpecific,
                        };
                        return firmwareInfo;
                    }
                }
                catch
                {
                    //ignore
                }

                return null;
            }

            public static bool isSeparator(char c)
            {
                switch (c)
                {
                    case '_':
                    case '-':
                    case '.':
                    case ' ':
                        return true;
                }

                return false;
            }

            private FirmwarePathParser()
            {
            }
        }


        private string _filePath;
        /// <summary>
        /// Cached firmware bytes, already decrypted for encrypted files; GetFirmwareContent fills
        /// the cache and clearFirmware empties it, both under fileContentLock.
        /// </summary>
        private byte[] _fileContent;
        private object fileContentLock = new object();

        private string _type;
        private decimal _revision;
        private string _extraRevision;
        private string _extraText;
        private string _version;
        private DateTime _date = DateTime.MinValue;
        private int _versionSoftwareType;
        private int _lastUse;
        /// <summary>
        /// The card as packed by getFirmwareCardVersionInt, or -1 when it could not be packed;
        /// isForSameSensor compares this value.
        /// </summary>
        private int _firmwareCardVersion = -1;
        private bool _isCrypted;
        /// <summary>
        /// Set for ".ifl" files, while _linkedTo holds the firmware that such a link resolved to;
        /// content requests are passed on to that target.
        /// </summary>
        private bool _isLink;
        private FirmwareInfo _linkedTo;
        /// <summary>
        /// The links being followed on this thread, so that a link met again (one naming itself, or
        /// one naming back a link before it) is not followed again.
        /// </summary>
        [ThreadStatic]
        private static System.Collections.Generic.HashSet<string> _linksFollowed;
        public string _firmwareSpecific;
        private static String EncryptSalt = "ENCRYPT_SALT_PLACEHOLDER";
        private FirmwareList.FirmwareMetaInfo _metaInfos;

        /// <summary>
        /// Packs a 7-character card "MMMMxmm" into one int: the major in 12 bits from bit 20, a
        /// hardware number in 5 bits from bit 15, and the minor's low 4 bits from bit 11. The
        /// letters A to H at index 4 give 1 to 8, while later letters and non-letters give 1, so a
        /// card without a letter packs like 'A'. Example: "0003A05" gives 3&lt;&lt;20 | 1&lt;&lt;15
        /// | 5&lt;&lt;11 = 3188736.
        /// </summary>
        public static int getFirmwareCardVersionInt(String firmwareCard)
        {
            if (null == firmwareCard || firmwareCard.Length != 7)
            {
                return -1;
            }

            int defHw = 1;
            int hw;
            if (Char.IsLetter(firmwareCard[4]))
            {
                hw = Char.ToUpperInvariant(firmwareCard[4]) - 'A' + 1; //1 - A

                if (hw > 8)
                {
                    hw = 1;
                }
            }
            else
            {
                hw = defHw;
            }

            var major = StringUtilities.getIntValue(firmwareCard, 0, 4);
            var minor = StringUtilities.getIntValue(firmwareCard, 5, 2);
            if (major != null && minor != null)
            {
                return (int)((((uint)major & 0xFFF) << 20) |
                    (((uint)hw & 0x1F) << 15) |
                    (((uint)minor & 0xF) << 11));
            }

            return -1;
        }

        /// <summary>
        /// A null parse result leaves the identity blank (no path, type or card, and revision -1),
        /// so a name that could not be parsed matches nothing.
        /// </summary>
        public FirmwareInfo(FirmwarePathParser path)
        {
            if (path == null)
            {
                _filePath = null;
                _type = null;
                _revision = -1;
                _version = null;
                _date = DateTime.MinValue;
                return;
            }

            _filePath = path.filePath;
            _type = path.type;
            _revision = path.softwareRevision;
            _extraRevision = path.extraRevision;
            if (String.IsNullOrEmpty(_extraRevision))
            {
                _extraRevision = null;
            }
            _extraText = path.extraText;
            _versionSoftwareType = path.softwareType;
            _version = path.card;
            // A card written without a letter ("1101" for 001101) is read as the board "0011/01".
            _firmwareCardVersion = getFirmwareCardVersionInt(_version.Length < 7 ? _version.Substring(0, _version.Length - 2).PadLeft(4, '0') + "/" + _version.Substring(_version.Length - 2) : _version);
            _date = path.firmwareReleaseDate ?? DateTime.MinValue;

            // The extension decides how content is read: ".wbxenc" is decrypted on load, ".ifl"
            // names another firmware file, and ".hex" is read as it is.
            if (_filePath.EndsWith(".wbxenc", StringComparison.OrdinalIgnoreCase))
            {
                _isCrypted = true;
            }
            else if (_filePath.EndsWith(".ifl", StringComparison.OrdinalIgnoreCase))
            {
                _isLink = true;
                var linkTo = "";
                try
                {
                    var fileInfo = new FileInfo(_filePath);
                    // A link file of 2048 bytes or more is not read and stays unresolved. The
                    // first line names the target, resolved against the link's own folder. A name
                    // without a known extension gets ".wbxenc", and a missing ".hex" target falls
                    // back to the same name with ".wbxenc".
                    if (fileInfo.Length < 2048)
                    {
                        linkTo = File.ReadAllText(_filePath);
                        
                        var endPos = linkTo.IndexOfAny(new char[] { '\r', '\n' });
                        if (endPos >= 0)
                        {
                            linkTo = linkTo.Substring(0, endPos);
                        }

                        if (!(linkTo.EndsWith(".hex") || linkTo.EndsWith(".ifl") || linkTo.EndsWith(".wbxenc")))
                        {
                            linkTo += ".wbxenc";
                        }

                        var fullLinkTo = Path.Combine(Path.GetDirectoryName(_filePath), linkTo);
                        if (!File.Exists(fullLinkTo) && fullLinkTo.EndsWith(".hex"))
                        {
                            fullLinkTo = fullLinkTo.Substring(0, fullLinkTo.Length - 4) + ".wbxenc";
                        }
                        // A link already followed is not followed again: the link stays unresolved.
                        if (_linksFollowed == null)
                        {
                            _linksFollowed = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        }
                        // The link's full path stays in the thread's set only while its target is
                        // built. In a cycle where a.ifl names b.ifl and b.ifl names a.ifl, b.ifl
                        // does not follow a.ifl again, so b.ifl stays unresolved and a.ifl with
                        // it. The finally step removes the path even if building the target
                        // throws.
                        var followed = Path.GetFullPath(_filePath);
                        _linksFollowed.Add(followed);
                        try
                        {
                            if (!_linksFollowed.Contains(Path.GetFullPath(fullLinkTo)))
                            {
                                _linkedTo = new FirmwareInfo(fullLinkTo);
                            }
                        }
                        finally
                        {
                            _linksFollowed.Remove(followed);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure while reading or resolving the link is only traced, and the check
                    // below then blanks the identity.
                    System.Diagnostics.Trace.TraceError("Failed to linked firmware filename for: " + linkTo +", of ifl-file: "+_filePath);
                }

                // A link that could not be resolved (no target, or a target that is no firmware
                // file: missing, or itself unresolved) blanks the identity fields so it matches
                // nothing.
                if (_linkedTo == null || _linkedTo.GetFilePath() == null)
                {
                    _filePath = null;
                    _type = null;
                    _revision = -1;
                    _version = null;
                    _date = DateTime.MinValue;
                }
            }

            // The '$' part is kept from the name even for a link that stayed unresolved.
            _firmwareSpecific = path.firmwareSpecific;
            _fileContent = null;
            _lastUse = 0;
        }

        public FirmwareList.FirmwareMetaInfo MetaInfos {
            get {
                return _metaInfos;
            }

            set {
                _metaInfos = value;
            }
        }

        public FirmwareInfo(string filePath) : this(FirmwarePathParser.parseFirmwarePath(filePath))
        {
        }

        /// <summary>
        /// Keeps the cache when the unsigned difference between the current TickCount and _lastUse
        /// is above 3600; the unsigned cast keeps that difference positive across TickCount
        /// wrap-around. Otherwise the cache is dropped under the loader's lock, and the next
        /// GetFirmwareContent reads the file again.
        /// </summary>
        public void clearFirmware()
        {
            if (unchecked((uint)(System.Environment.TickCount - _lastUse)) > 3600u)
            {
                return;
            }

            lock (fileContentLock)
            {
                _fileContent = null;
            }
        }

        public string DeviceType => _type;

        public decimal FirmwareRevision => _revision;
        public string FirmwareCardVersion => _version;
        public int FirmwareCardVersionInt => _firmwareCardVersion;

        public int FirmwareSoftwareType => _versionSoftwareType;

        public DateTime FirmwareRevisionDate => _date;
        public string FirmwareRevisionExtra => _extraRevision;
        public string FirmwareExtraText => _extraText;

        public string FirmwareSpecific => _firmwareSpecific;

        /// <summary>
        /// Dates in 1990 or earlier, including the DateTime.MinValue default of names without a
        /// date, count as no date.
        /// </summary>
        public bool HasDate => _date.Year > 1990;

        public string GetFilePath()
        {
            return _filePath;
        }

        /// <summary>
        /// A resolved link hands the call to its target, and an unresolved link gives null.
        /// Otherwise the content loads once under double-checked locking: the unlocked null check
        /// skips the lock after the first load, and the inner check stops two threads from both
        /// reading the file. Without a file path, null is returned.
        /// </summary>
        public byte[] GetFirmwareContent()
        {
            var linkedTo = _linkedTo;
            if (null != linkedTo)
            {
                return _linkedTo.GetFirmwareContent();
            }

            if (_isLink)
            {
                return null;
            }

            if (_fileContent == null)
            {
                lock (fileContentLock)
                {
                    if (_fileContent == null)
                    {
                        if (!string.IsNullOrEmpty(_filePath))
                        {
                            byte[] content = File.ReadAllBytes(_filePath);

                            if (_isCrypted)
                            {
                                // The key string joins this firmware's card text, its device type
                                // and the salt constant, so it depends on the card and type parsed
                                // from the file name; GetEncodedContent builds the same key.
                                XteaEncryption encryptor = new XteaEncryption(this.FirmwareCardVersion + this.DeviceType + EncryptSalt);
                                byte[] result = new byte[encryptor.BytesDecodedCount(content)];
                                encryptor.DecryptBytes(content, result);

                                content = result;
                            }

                            // Published only once decrypted: the unlocked check above returns it as is.
                            _fileContent = content;
                        }
                    }
                }
            }

            return _fileContent;
        }

        /// <summary>
        /// Returns the encrypted form. An encrypted file is read from disk on every call, while
        /// plain content is encrypted with the key GetFirmwareContent decrypts with, into a buffer
        /// sized by BytesEncodedCount.
        /// </summary>
        public byte[] GetEncodedContent()
        {
            var linkedTo = _linkedTo;
            if (null != linkedTo)
            {
                return _linkedTo.GetEncodedContent();
            }

            if (_isLink)
            {
                return null;
            }

            if (_isCrypted)
            {
                return File.ReadAllBytes(_filePath);
            }
            else
            {
                XteaEncryption encryptor = new XteaEncryption(this.FirmwareCardVersion + this.DeviceType + EncryptSalt);
                byte[] result = new byte[encryptor.BytesEncodedCount(this.GetFirmwareContent().Length)];
                encryptor.EncryptBytes(this.GetFirmwareContent(), result);

                return result;
            }
        }

        /// <summary>
        /// Compares two type strings position by position and case-insensitively, with '#' on
        /// either side matching any character; neither string may be null. A 5-character string
        /// gets a leading '#' first, so "12345" matches "A12345", and "AB#2345" matches "abC2345".
        /// </summary>
        public static bool stringMatch(string first, string second)
        {
            if (first.Length == 5) first = "#" + first;
            if (second.Length == 5) second = "#" + second;

            if (first.Length != second.Length)
            {
                return false;
            }

            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != '#' && second[i] != '#')
                {
                    if (Char.ToUpperInvariant(first[i]) != Char.ToUpperInvariant(second[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same sensor means the types match under stringMatch, the packed cards are equal, the '$'
        /// parts are equal (two nulls count as equal), and, when this type starts with '#', the
        /// other type starts with an uppercase 'A' to 'E'. Because of this last rule, swapping the
        /// two sides can change the result.
        /// </summary>
        public bool isForSameSensor(wijilib.IFirmwareState other)
        {
            if (!stringMatch(_type, other.DeviceType))
            {
                return false;
            }

            if (_firmwareCardVersion != other.FirmwareCardVersionInt)
            {
                return false;
            }

            if (_firmwareSpecific != other.FirmwareSpecific)
            {
                return false;
            }

            if (_type[0] == '#')
            {
                if (!((other.DeviceType[0] >= 'A') && (other.DeviceType[0] <= 'E')))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only for the same sensor with a different software type.
        /// </summary>
        public bool isOtherVersion(com.zalrenex.wijilib.IFirmwareState other)
        {
            if (!isForSameSensor(other))
            {
                return false;
            }

            return other.FirmwareSoftwareType != this.FirmwareSoftwareType;
        }

        /// <summary>
        /// Only firmware for the same sensor can be newer. When both sides have a date after 1990,
        /// the later date wins; otherwise the revisions decide, so 15.1 beats 15.03, and equal
        /// values give false.
        /// </summary>
        public bool isNewerFirmware(com.zalrenex.wijilib.IFirmwareState other)
        {
            if (isForSameSensor(other))
            {
                if (HasDate && other.FirmwareRevisionDate.Year > 1990)
                {
                    return FirmwareRevisionDate > other.FirmwareRevisionDate;
                }

                return _revision > other.FirmwareRevision;
            }

            return false;
        }

        /// <summary>
        /// Bracketed extra text replaces the whole description. Otherwise the result reads like
        /// "ABC1234 0305:2 15.03", followed by the extra revision and a yyyy-MM-dd date when they
        /// are present.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(FirmwareExtraText))
            {
                return FirmwareExtraText;
            }

            return DeviceType +
                   " " +
                   FirmwareCardVersion +
                   ":" +
                   FirmwareSoftwareType +
                   " " +
                   FirmwareRevision +
                   (!String.IsNullOrEmpty(FirmwareRevisionExtra) ? " " + FirmwareRevisionExtra : "") +
                   (HasDate ? " " + FirmwareRevisionDate.ToString("yyyy-MM-dd") : "");
        }
    }
}
