/*
 * Downloads files from a connected device, either as text replies to a get command or through
 * ReceiveFile. Files are checked against CRC values the device reports, then stored in a local
 * cache or saved in batches. getFiles drives a run: it takes what it can from the caches, has
 * findFilesInfos sort the remaining names into a read list, pattern groups and a ReceiveFile list,
 * plans the progress steps, reads the read list through getFilesWithRead and getOneFileWithRead,
 * and finally receives the rest and can delete the device copies. FileInfo turns multi-file
 * replies and the separate crc reply into per-file name, content, size and CRC. State shared
 * across calls includes the static filesCache and the IncrementalDataRetrievalHelper batch, which
 * is begun before files are added and ended in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using com.zalrenex;
using com.zalrenex.binary;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class GetFileAction : BaseFileAction
    {
        /// <summary>
        /// Holds one file as parsed from a device reply: name, text content, expected size, the CRC
        /// the device reported and the CRC computed from the content. Its static helpers parse
        /// multi-file replies and crc replies into these objects. Inside GetFileAction the name
        /// FileInfo refers to this nested class, not to System.IO.FileInfo.
        /// </summary>
        public class FileInfo
        {
            /// <summary>
            /// crc16 is the device-reported CRC, or negative when the reply gave none. crc16Calc is
            /// filled by the constructor from the content.
            /// </summary>
            public int crc16;
            public int crc16Calc;
            public string filename;
            public string content;
            public int size;

            /// <summary>
            /// Callers pass -1 for size or crc16 when the reply did not give them.
            /// </summary>
            public FileInfo(string filename, string content, int size, int crc16)
            {
                this.filename = filename;
                this.content = content;
                this.size = size;
                this.crc16 = crc16;

                // With null content, crc16Calc keeps its default of 0 and size keeps the value
                // passed in.
                if (content != null)
                {
                    // A negative size takes the content length, so isSizeOk is then true by
                    // construction.
                    if (size < 0)
                    {
                        this.size = content.Length;
                    }

                    byte[] bytes = getByteContent();
                    if (bytes == null)
                    {
                        bytes = new byte[0];
                        Trace.TraceWarning("FileInfos: unable to get byte content ({0}, {1}, {2})", filename, content.Length, content);
                    }

                    // The CRC is computed over the ISO-8859-1 bytes of content with a starting
                    // value of 0xFFFF. getOneFileWithRead uses the same encoding and seed for
                    // single files, so both paths compute CRCs alike.
                    crc16Calc = ByteUtilities.CRC16C_Calc(0xFFFF, bytes, 0, bytes.Length);
                }
            }

            /// <summary>
            /// A negative crc16 marks a file whose reply carried no CRC. needsCrc uses this flag to
            /// decide whether getOneFileWithRead sends the separate crc command.
            /// </summary>
            public bool needCrc()
            {
                return crc16 < 0;
            }

            /// <summary>
            /// Compares the character count of content with size. content must be non-null here.
            /// </summary>
            public bool isSizeOk()
            {
                return content.Length == size;
            }

            /// <summary>
            /// A file still holding crc16 -1 fails this test, because crc16Calc comes from a ushort
            /// CRC and is never negative.
            /// </summary>
            public bool isCrcOk()
            {
                return crc16Calc == crc16;
            }

            /// <summary>
            /// Returns true as soon as one file lacks a CRC. An empty array gives false.
            /// </summary>
            public static bool needsCrc(FileInfo[] files)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i].needCrc())
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Matches name against filename ignoring case and updates only the first match.
            /// Returns whether the new CRC equals the computed one, or null when no file matches.
            /// setCrcs ignores the result, so a name in the crc reply that matches no file is
            /// passed over.
            /// </summary>
            public static bool? setCrc(FileInfo[] files, string name, int crc)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (name.Equals(files[i].filename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        files[i].crc16 = crc;
                        return files[i].isCrcOk();
                    }
                }
                return null;
            }

            /// <summary>
            /// Parses the crc command's reply and stores each CRC found in the matching FileInfo.
            /// The delimiter found first picks the layout. A CRLF before any bare line feed selects
            /// the ' : ' layout. A bare line feed, or a lone carriage return when the reply has no
            /// line feed at all, selects the multi-line layout. Returns false only for a malformed
            /// line in the first layout. A reply with no delimiter matches neither branch and
            /// returns true with nothing set.
            /// </summary>
            public static bool setCrcs(FileInfo[] files, string crcResult)
            {
                string lineDel = "\n";

                // uses format version 1, 2 or 3
                int crlfIndex = crcResult.IndexOf("\r\n");
                // int.MaxValue stands for "not found", so the comparisons below pick whichever
                // delimiter occurs first.
                if (crlfIndex < 0)
                {
                    crlfIndex = int.MaxValue;
                }

                int lineDelIndex = crcResult.IndexOf("\n");
                // Only when the reply has neither a CRLF nor a line feed does it fall back to
                // carriage returns.
                if (lineDelIndex < 0 && crlfIndex == int.MaxValue)
                {
                    lineDel = "\r";
                    lineDelIndex = crcResult.IndexOf("\r");
                }

                if (lineDelIndex < 0)
                {
                    lineDelIndex = int.MaxValue;
                }

                // Example: in "a.log : ...\r\nb.log : ..." IndexOf finds the CRLF at the first
                // break and the line feed one character later, so this branch is taken.
                if (crlfIndex < lineDelIndex)
                {
                    // Format version 1
                    string[] splitArray = crcResult.Substring(0, crcResult.Length - 4).Split(new string[1] { "\r\n" }, StringSplitOptions.None);
                    if (splitArray.Length == 0)
                    {
                        return false;
                    }

                    // Blank lines are skipped. Every other line must contain ' : ' after at least
                    // one character; otherwise the whole parse returns false.
                    for (int i = 0; i < splitArray.Length; i++)
                    {
                        if (splitArray[i].Trim() != string.Empty)
                        {
                            int length = splitArray[i].IndexOf(" : ");
                            if (length > 0)
                            {
                                // The hex value is read from six characters after the start of ' :
                                // ', for up to 100 characters. 65535 is stored when no value
                                // parses. The last four characters of the reply were dropped
                                // before the split.
                                setCrc(files, splitArray[i].Substring(0, length).Trim().ToLowerInvariant(), (int)StringUtilities.parseHexValue(splitArray[i], length + 6, 100).GetValueOrDefault(65535L));
                                continue;
                            }

                            return false;
                        }
                    }
                }
                else if (lineDelIndex < crlfIndex)
                {
                    // offset starts at the first delimiter. Each pass steps past a delimiter and
                    // reads the text up to the next one as a file-name line.
                    int offset = lineDelIndex;
                    while (offset >= 0)
                    {
                        offset += lineDel.Length;
                        int lineEnd = crcResult.IndexOf(lineDel, offset);
                        // The condition fails for an empty line or a missing delimiter (lineEnd =
                        // -1). In that case the loop moves on without setting a CRC.
                        if (lineEnd > offset)
                        {
                            long? hexValue = null;
                            // The name is trimmed but not lowercased; setCrc compares ignoring
                            // case anyway.
                            string name = crcResult.Substring(offset, lineEnd - offset).Trim();
                            if (!string.IsNullOrEmpty(name))
                            {
                                // lineEnd + 2 assumes a two-character delimiter. With "\n" or "\r" as
                                // the delimiter this also skips the first character of the detail
                                // line.
                                int colonIndex = crcResult.IndexOf(":", lineEnd + 2);
                                // If a colon comes before the next delimiter, or no later
                                // delimiter exists, the detail ends at that colon and lineEnd
                                // jumps to the delimiter after it; without a usable colon it runs
                                // to the end of the reply. Otherwise the detail is the whole
                                // following line.
                                int nextLineEnd = crcResult.IndexOf(lineDel, lineEnd + 2);
                                string detail = string.Empty;
                                if ((colonIndex >= 0 && nextLineEnd >= colonIndex) || nextLineEnd <= 0)
                                {
                                    if (colonIndex > lineEnd + 2)
                                    {
                                        detail = crcResult.Substring(lineEnd + 2, colonIndex - lineEnd - 2);
                                        lineEnd = crcResult.IndexOf(lineDel, colonIndex);
                                    }
                                    else
                                    {
                                        detail = crcResult.Substring(lineEnd + 2, crcResult.Length - lineEnd - 2);
                                    }
                                }
                                else
                                {
                                    detail = crcResult.Substring(lineEnd + 2, nextLineEnd - lineEnd - 2);
                                }

                                if (detail != null)
                                {
                                    // Only a detail holding 'CRC01:' with a '7E' at or after it
                                    // sets a CRC. All other files keep crc16 -1 and fail isCrcOk
                                    // later.
                                    int crcTagIndex = detail.IndexOf("CRC01:");
                                    if (crcTagIndex >= 0)
                                    {
                                        int markerIndex = detail.IndexOf("7E", crcTagIndex);
                                        if (markerIndex > 0)
                                        {
                                            int secondMarkerIndex = detail.IndexOf("7E", markerIndex);
                                            // The searched range runs from markerIndex, which is the
                                            // first "7E" itself, so secondMarkerIndex equals markerIndex here. The hex
                                            // digits therefore start two characters after the
                                            // marker.
                                            if (secondMarkerIndex > 0 && secondMarkerIndex < detail.IndexOf(lineDel, markerIndex))
                                            {
                                                hexValue = StringUtilities.parseHexValue(detail, secondMarkerIndex + 2, detail.Length);
                                            }
                                            else
                                            {
                                                // When detail holds no delimiter after the marker,
                                                // IndexOf returns -1, the test above fails, and
                                                // parsing starts one character after the start of
                                                // '7E'.
                                                hexValue = StringUtilities.parseHexValue(detail, markerIndex + 1, detail.Length);
                                            }

                                            // A parse that yields no value stores 65535.
                                            setCrc(files, name, (int)hexValue.GetValueOrDefault(65535L));
                                        }
                                    }
                                }
                            }
                        }

                        // lineEnd can become -1 above. IndexOf with a -1 start would throw, so a
                        // negative value also ends the loop.
                        if (lineEnd < 0 || lineEnd > crcResult.Length)
                        {
                            break;
                        }

                        // The next pass starts at the delimiter at or after lineEnd. When there is
                        // none, offset becomes -1 and the loop ends.
                        offset = crcResult.IndexOf(lineDel, lineEnd);
                    }
                }

                // Reached both after a full parse and for a reply that matched neither layout.
                return true;
            }

            /// <summary>
            /// Splits the reply of a multi-file get command into FileInfo entries. A CRLF before
            /// any '%%%' selects the ' : ' layout, which carries no sizes or CRCs. A '%%%' first
            /// selects the section layout, where each section has a header line, the content and an
            /// optional END trailer with a CRC. A reply with neither marker yields an empty array.
            /// Out-of-range positions in a malformed reply raise exceptions, which
            /// getOneFileWithRead catches and turns into a null result.
            /// </summary>
            public static FileInfo[] getFilesInfos(string catResult)
            {
                List<FileInfo> fileInfos = new List<FileInfo>();

                int crlfIndex = catResult.IndexOf("\r\n");
                if (crlfIndex < 0)
                {
                    crlfIndex = int.MaxValue;
                }

                int offset = catResult.IndexOf("%%%");
                if (offset < 0)
                {
                    offset = int.MaxValue;
                }

                if (crlfIndex < offset)
                {
                    // The last four characters are dropped and the text is split on ' : '. Each
                    // piece thus runs from one separator to the next and holds a name, a 'SIZ:'
                    // tag and the data.
                    string[] splitArray = catResult.Substring(0, catResult.Length - 4).Split(new string[1] { " : " }, StringSplitOptions.None);
                    for (int i = 0; i < splitArray.Length; i++)
                    {
                        // LastIndexOf takes the last 'SIZ:' in the piece. A piece where the tag is
                        // missing or sits at position 0 is skipped.
                        int sizeTagIndex = splitArray[i].LastIndexOf("SIZ:");
                        if (sizeTagIndex > 0)
                        {
                            // Names are trimmed and lowercased.
                            string filename = splitArray[i].Substring(0, sizeTagIndex).Trim().ToLowerInvariant();
                            // Content begins six characters after the tag's start and runs to the
                            // end of the piece.
                            string content = splitArray[i].Substring(sizeTagIndex + 6);
                            // Size -1 makes the constructor use the content length. CRC -1 leaves
                            // the file needing a value from the separate crc command.
                            fileInfos.Add(new FileInfo(filename, content, -1, -1));
                        }
                    }
                }
                else if (offset < crlfIndex)
                {
                    while (offset >= 0)
                    {
                        // Header text starts six characters past the start of each '%%%'.
                        offset += 6;
                        // When no CRLF follows, lineEnd is -1. The later search for the next '%%%'
                        // from -1 then throws, and the caller turns that into a null result.
                        int lineEnd = catResult.IndexOf("\r\n", offset);
                        int sizeTagIndex = catResult.IndexOf("SIZ:", offset);
                        if (lineEnd > offset)
                        {
                            long? hexValue = null;
                            string name = catResult.Substring(offset, lineEnd - offset).Trim();
                            int? length = null;
                            // A 'SIZ:' inside the header line ends the name there. The declared
                            // length is read by Utilities.getIntValue starting three characters
                            // past the tag's start.
                            if (sizeTagIndex > offset && sizeTagIndex < lineEnd)
                            {
                                name = catResult.Substring(offset, sizeTagIndex - offset).Trim();
                                length = Utilities.getIntValue(catResult, sizeTagIndex + 3, lineEnd - sizeTagIndex - 3);
                            }

                            if (!string.IsNullOrEmpty(name))
                            {
                                string content = string.Empty;
                                // Without a declared size, the content runs up to the next "%%%"
                                // or the first "END". If neither is found, it runs to the last
                                // "END:". Example: header break at lineEnd = 20 and next "%%%" at 150
                                // gives a length of 150 - 20 - 2 = 128.
                                if (!length.HasValue)
                                {
                                    int contentEnd = catResult.IndexOf("%%%", lineEnd);
                                    int endTagIndex = catResult.IndexOf("END", lineEnd);
                                    if (contentEnd < 0 && endTagIndex < 0)
                                    {
                                        contentEnd = catResult.LastIndexOf("END:");
                                    }

                                    if (endTagIndex > 0 && (contentEnd < 0 || endTagIndex < contentEnd))
                                    {
                                        contentEnd = endTagIndex;
                                    }

                                    length = contentEnd - lineEnd - 2;
                                }

                                // Content starts after the CRLF ending the header and is exactly
                                // length characters long. Example: with the header CRLF at 40 and
                                // a length of 100, content covers positions 42 to 141, and the
                                // trailer is expected at 142.
                                content = catResult.Substring(lineEnd + 2, length.Value);
                                // Only an 'END' starting exactly where the content ends counts as
                                // a trailer. With an 'END' anywhere else, hexValue stays null and
                                // the file needs a CRC from the crc command.
                                int trailerIndex = catResult.IndexOf("END", lineEnd + 2 + length.Value);
                                if (trailerIndex == lineEnd + 2 + length.Value)
                                {
                                    // lineEnd moves to the CRLF ending the trailer line. 'CRC01:',
                                    // '7E' and '==' are only accepted before it.
                                    lineEnd = catResult.IndexOf("\r\n", trailerIndex + 1);
                                    int crcTagIndex = catResult.IndexOf("CRC01:", trailerIndex);
                                    if (crcTagIndex > 0 && crcTagIndex < lineEnd)
                                    {
                                        int markerIndex = catResult.IndexOf("7E", crcTagIndex);
                                        if (markerIndex > 0 && markerIndex < lineEnd)
                                        {
                                            int equalsIndex = catResult.IndexOf("==", markerIndex);
                                            if (equalsIndex > 0 && equalsIndex < lineEnd)
                                            {
                                                // With '==' present, hex digits are read from just
                                                // after it; otherwise from one character after the
                                                // start of '7E'.
                                                hexValue = StringUtilities.parseHexValue(catResult, equalsIndex + 2, lineEnd - equalsIndex - 1);
                                            }
                                            else
                                            {
                                                hexValue = StringUtilities.parseHexValue(catResult, markerIndex + 1, lineEnd - markerIndex - 1);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a trailer, the next '%%%' is searched from the end
                                    // of the content.
                                    lineEnd = lineEnd + 2 + length.Value;
                                }

                                // A missing CRC is passed as -1 so that needsCrc reports it.
                                fileInfos.Add(new FileInfo(name, content, length.Value, hexValue.HasValue ? ((int)hexValue.Value) : (-1)));
                            }
                        }

                        // The loop also ends when the search below finds no further '%%%' and
                        // offset becomes -1.
                        if (lineEnd > catResult.Length)
                        {
                            break;
                        }

                        offset = catResult.IndexOf("%%%", lineEnd);
                    }
                }

                return fileInfos.ToArray();
            }

            /// <summary>
            /// Returns null only for null content. Otherwise it returns the bytes used both for the
            /// CRC and for the MemoryFile payload.
            /// </summary>
            public byte[] getByteContent()
            {
                if (content == null)
                {
                    return null;
                }

                // ISO-8859-1 maps each character below 256 to a single byte, so for such text the
                // byte count equals content.Length.
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            }
        }

        /// <summary>
        /// Static, so every instance shares it. The key is the sensor name, '-' and the full file
        /// name; the value is the time stored and the file. It is filled as files are committed or
        /// received, consulted by getFiles for names already fetched, and emptied at the end of
        /// getFiles.
        /// </summary>
        public static Dictionary<string, KeyValuePair<DateTime, MemoryFile>> filesCache = new Dictionary<string, KeyValuePair<DateTime, MemoryFile>>();
        /// <summary>
        /// Message number of the most recent command in getOneFileWithRead. After a null result,
        /// getFilesWithRead treats a negative value as a communication error and anything else as a
        /// CRC failure.
        /// </summary>
        private int _lastFileReadMessageNumber;
        /// <summary>
        /// Set when the read phase stops on a communication error or ReceiveFile returns -1. It
        /// blocks deleting after transfer and makes the helper keep only skipped files for
        /// deletion.
        /// </summary>
        private bool _abortedOnCommError;
        /// <summary>
        /// Set by setParameters. File names, exclusions and the delete flag are read from it.
        /// </summary>
        private GetFileBase _parameters;

        /// <summary>
        /// Gives a timeout of ten milliseconds per byte, clamped to 5000 to 60000. Example: 3000
        /// bytes give 30000 ms; 200 bytes give 2000, raised to 5000; 10000 bytes give 100000,
        /// capped at 60000. Zero or negative sizes count as 100 bytes and give 5000.
        /// </summary>
        private static int computeCatReadTimeout(int fileSizeBytes)
        {
            if (fileSizeBytes <= 0)
            {
                fileSizeBytes = 100;
            }

            return Math.Min(60000, Math.Max(5000, fileSizeBytes * 10));
        }

        /// <summary>
        /// Decides whether a file goes to the ReceiveFile list instead of the read list. Checked in
        /// order: yes when the language has no get command, yes when the size is unknown
        /// (negative), no when readSizeLimit is zero or less, and otherwise yes only when the size
        /// exceeds the limit. Example with internalRun's limit of 5000: a 6000-byte file goes to
        /// ReceiveFile, a 5000-byte file stays on the read list.
        /// </summary>
        private static bool shouldTransferDataFileViaYmodem(string path, bool ymodemOnly, int size, int readSizeLimit)
        {
            if (ymodemOnly)
            {
                return true;
            }

            if (size < 0)
            {
                return true;
            }

            if (readSizeLimit <= 0)
            {
                return false;
            }

            if (readSizeLimit < size)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses a 1000 ms read timeout.
        /// </summary>
        public List<MemoryFile> getOneFileWithRead(string fileName, List<string> badCrcFiles)
        {
            return getOneFileWithRead(fileName, badCrcFiles, 1000);
        }
        /// <summary>
        /// Reads one name or wildcard pattern with the language's get command and returns the files
        /// that pass checking. Returns an empty list when the device answers with message number 4.
        /// Returns null when the command or CRC query fails, or when badCrcFiles is null and any
        /// file fails its size or CRC check. When badCrcFiles is given, failing files are still
        /// returned and their names appended, so the caller can re-read them.
        /// </summary>
        public List<MemoryFile> getOneFileWithRead(string fileName, List<string> badCrcFiles, int timeoutMs)
        {
            List<MemoryFile> memoryFiles = new List<MemoryFile>();
            // Reset so callers see only this call's message numbers.
            _lastFileReadMessageNumber = 0;

            // The connect command is sent and encapsulation suspended only when no sensor name is
            // set or it equals the current access point's serial number. The finally block mirrors
            // this test for the disconnect command.
            if (_sensorName == null || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
            {
                if (_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.ConnectDevice) != null)
                {
                    _wijiCom.SendToAccessPoint(_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.ConnectDevice), 500);
                }
                _wijiCom.ComLink.setEncapsulateSuspended(suspended: true);
            }

            CommandResult commandResult;
            try
            {
                commandResult = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.GetFile, fileName), timeoutMs, true, 0, getCurrentLanguage().getAllErrors());
                _lastFileReadMessageNumber = commandResult.MessageNumber;

                // Message number 4 returns an empty list without retrying.
                if (commandResult.MessageNumber == 4)
                {
                    return memoryFiles;
                }

                if (commandResult.MessageNumber != 0)
                {
                    // One retry. A negative message number doubles the timeout with a floor of
                    // 5000 ms, so 1000 becomes 5000 and 4000 becomes 8000. A positive one reuses
                    // timeoutMs.
                    commandResult = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.GetFile, fileName), (commandResult.MessageNumber < 0) ? Math.Max(timeoutMs * 2, 5000) : timeoutMs, true, 0, getCurrentLanguage().getAllErrors());
                    _lastFileReadMessageNumber = commandResult.MessageNumber;
                }

                if (commandResult.MessageNumber == 4)
                {
                    return memoryFiles;
                }

                if (commandResult.MessageNumber != 0)
                {
                    return null;
                }
            }
            finally
            {
                // Runs on every exit from the try, early returns included. Encapsulation is
                // therefore resumed, and any disconnect command sent, before the crc queries
                // below.
                _comLink.setEncapsulateSuspended(suspended: false);
                if (_sensorName == null || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                {
                    if (_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.Disconnect) != null)
                    {
                        _wijiCom.SendToAccessPoint(_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.Disconnect), 500);
                    }
                }
            }

            // A pattern name, or a get command text containing '%%%', means the reply may hold
            // several files and goes through FileInfo parsing. Otherwise the reply is taken as one
            // file's content.
            if (fileName.IndexOf('*') >= 0 || fileName.IndexOf('?') >= 0 || getCurrentLanguage().getCommand(Commands.GetFile, fileName).Contains("%%%"))
            {
                FileInfo[] fileInfos = null;
                try
                {
                    // Any exception from parsing is caught and the method returns null.
                    fileInfos = FileInfo.getFilesInfos(commandResult.ReceivedMessage);
                }
                catch
                {
                    Trace.TraceWarning("GetFileAction.getOneFileWithRead error in getFileInfos");
                    return null;
                }

                // The crc command is sent only when at least one parsed file had no CRC in the get
                // reply. It is retried once on a nonzero message number.
                if (fileInfos != null && FileInfo.needsCrc(fileInfos))
                {
                    CommandResult resultCrc = _wijiCom.SendAndGetResult("crc " + fileName, 5000, true, 0, getCurrentLanguage().getAllErrors());
                    _lastFileReadMessageNumber = resultCrc.MessageNumber;
                    if (resultCrc.MessageNumber != 0)
                    {
                        resultCrc = _wijiCom.SendAndGetResult("crc " + fileName, 5000, true, 0, getCurrentLanguage().getAllErrors());
                        _lastFileReadMessageNumber = resultCrc.MessageNumber;
                    }

                    if (resultCrc.MessageNumber != 0)
                    {
                        return null;
                    }

                    // setCrcs fails only on a malformed line. Files it does not name keep crc16 -1
                    // and fail isCrcOk below.
                    if (!FileInfo.setCrcs(fileInfos, resultCrc.ReceivedMessage))
                    {
                        Trace.TraceWarning("GetFileAction.getOneFileWithRead error setting file crc");
                        return null;
                    }
                }

                // An empty parse result is treated as a failure and returns null.
                if (fileInfos != null && fileInfos.Length != 0)
                {
                    for (int i = 0; i < fileInfos.Length; i++)
                    {
                        // Each file must pass both checks. With badCrcFiles null, the first
                        // failure discards all files and returns null.
                        if (fileInfos[i].isSizeOk() && fileInfos[i].isCrcOk())
                        {
                            memoryFiles.Add(new MemoryFile(fileInfos[i].filename, fileInfos[i].getByteContent(), _sensorName));
                            continue;
                        }

                        Trace.TraceWarning("GetFileAction.getOneFileWithRead error computing file crcs: " + fileInfos[i].filename + " size or crc error");
                        if (badCrcFiles != null)
                        {
                            badCrcFiles.Add(fileInfos[i].filename);
                            memoryFiles.Add(new MemoryFile(fileInfos[i].filename, fileInfos[i].getByteContent(), _sensorName));
                            continue;
                        }

                        return null;
                    }

                    return memoryFiles;
                }

                Trace.TraceWarning("GetFileAction.getOneFileWithRead error getting file infos ");
                return null;
            }

            // The first two and last four characters of the reply are stripped; the rest is the
            // file content. Example: a 26-character reply yields 20 characters of content.
            string content = commandResult.ReceivedMessage.Substring(2, commandResult.ReceivedMessage.Length - 2 - 4);
            byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            // Same ISO-8859-1 encoding and 0xFFFF seed as FileInfo, so both paths compute CRCs the
            // same way.
            ushort computedCrc = ByteUtilities.CRC16C_Calc(65535, bytes, 0, bytes.Length);

            // The device CRC query is retried once on a nonzero message number.
            CommandResult crcReply = _wijiCom.SendAndGetResult("crc " + fileName, 5000, true, 0, getCurrentLanguage().getAllErrors());
            _lastFileReadMessageNumber = crcReply.MessageNumber;
            if (crcReply.MessageNumber != 0)
            {
                crcReply = _wijiCom.SendAndGetResult("crc " + fileName, 5000, true, 0, getCurrentLanguage().getAllErrors());
                _lastFileReadMessageNumber = crcReply.MessageNumber;
            }

            if (crcReply.MessageNumber != 0)
            {
                Trace.TraceWarning("GetFileAction.getOneFileWithRead error getting file crc: " + fileName + " command error");
                return null;
            }

            // The device CRC is checked twice. When interpretCrc matches, the value is replaced by
            // a hex number parsed from the reply at position 2, up to 100 characters, and only a
            // second match accepts the file. A parse with no value gives -1, which never equals
            // the non-negative computed CRC.
            long deviceCrc = getCurrentLanguage().interpretCrc(crcReply.ReceivedMessage, false);
            if (deviceCrc >= 0 && deviceCrc == computedCrc)
            {
                deviceCrc = StringUtilities.parseHexValue(crcReply.ReceivedMessage, 2, 100).GetValueOrDefault(-1);
            }

            if (deviceCrc == computedCrc)
            {
                memoryFiles.Add(new MemoryFile(fileName, bytes, _sensorName));
                return memoryFiles;
            }

            Trace.TraceWarning("GetFileAction.getOneFileWithRead error getting file crc: " + fileName + " crc error");
            // With no badCrcFiles list a mismatch returns null. Otherwise the file is returned
            // anyway and its name recorded.
            if (badCrcFiles == null)
            {
                return null;
            }

            badCrcFiles.Add(fileName);
            memoryFiles.Add(new MemoryFile(fileName, bytes, _sensorName));

            return memoryFiles;
        }

        /// <summary>
        /// Reads every name from the parameters in turn and returns the files per name. Returns
        /// null if the language has no get command or any read fails. A name with CRC failures is
        /// read again with badCrcFiles null, so a second mismatch fails the whole call. Connect and
        /// suspend happen here around the loop as well as inside each getOneFileWithRead call.
        /// </summary>
        public Dictionary<string, List<MemoryFile>> getFilesWithRead()
        {
            if (string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.GetFile)))
            {
                return null;
            }

            Dictionary<string, List<MemoryFile>> filesByName = new Dictionary<string, List<MemoryFile>>();
            if (_sensorName == null || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
            {
                if (_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.ConnectDevice) != null)
                {
                    _wijiCom.SendToAccessPoint(_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.ConnectDevice), 500);
                }
                _wijiCom.ComLink.setEncapsulateSuspended(suspended: true);
            }

            try
            {
                for (int i = 0; i < _parameters.getFileNames().Length; i++)
                {
                    List<string> badCrcFiles = new List<string>();
                    string fileName = _parameters.getFileNames()[i];
                    // A null result for any name abandons the whole call, and files gathered so
                    // far are not returned.
                    List<MemoryFile> memoryFiles = getOneFileWithRead(fileName, badCrcFiles);
                    if (memoryFiles == null)
                    {
                        return null;
                    }

                    if (badCrcFiles.Count > 0)
                    {
                        memoryFiles = getOneFileWithRead(fileName, null);
                        if (memoryFiles == null)
                        {
                            return null;
                        }
                    }

                    // A repeated name overwrites its earlier entry.
                    filesByName[fileName] = memoryFiles;
                }
            }
            finally
            {
                _comLink.setEncapsulateSuspended(suspended: false);
                if (_sensorName == null || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                {
                    if (_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.Disconnect) != null)
                    {
                        _wijiCom.SendToAccessPoint(_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.Disconnect), 500);
                    }
                }
            }

            return filesByName;
        }

        /// <summary>
        /// Adds each non-null file to the caller's list, then either to the incremental batch or to
        /// filesCache and the local cache. A null or empty list does nothing. NotifyRetrievalResult
        /// receives the total count in retrievedFiles, not just this batch.
        /// </summary>
        private void commitRetrievedMemoryFiles(List<MemoryFile> files, List<MemoryFile> retrievedFiles, bool useIncrementalSave, List<MemoryFile> pendingSave, DateTime retrievalDate)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }

            foreach (MemoryFile memoryFile in files)
            {
                if (memoryFile != null)
                {
                    if (retrievedFiles != null)
                    {
                        retrievedFiles.Add(memoryFile);
                    }

                    if (useIncrementalSave)
                    {
                        IncrementalDataRetrievalHelper.AddAndMaybeFlush(pendingSave, memoryFile, _sensorName, retrievalDate);
                        continue;
                    }

                    // Same key format that getFiles uses for its filesCache lookups.
                    filesCache[_sensorName + "-" + memoryFile.getFullName()] = new KeyValuePair<DateTime, MemoryFile>(DateTime.Now, memoryFile);
                    memoryFile.saveToCache();
                }
            }

            if (useIncrementalSave && retrievedFiles != null)
            {
                IncrementalDataRetrievalHelper.NotifyRetrievalResult(retrievedFiles.Count);
            }
        }

        /// <summary>
        /// Overload with no result list, no incremental save and a default date, so files go to
        /// filesCache and the local cache.
        /// </summary>
        public Dictionary<string, List<MemoryFile>> getFilesWithRead(List<KeyValuePair<string, int>> filesForRead, List<KeyValuePair<string, int>> filesForYModem, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup)
        {
            return getFilesWithRead(filesForRead, filesForYModem, filesGroup, null, false, null, default(DateTime));
        }

        /// <summary>
        /// Reads each read-list entry with a size-based timeout and commits the results. Entries
        /// failing their CRC are re-read one by one. Files that still fail, and group members
        /// missing from the result, are queued and afterwards put at the front of filesForYModem
        /// for the ReceiveFile pass. A communication error stops the loop, sets _abortedOnCommError
        /// and clears filesForYModem. Returns files per read-list key, or null when the language
        /// has no get command.
        /// </summary>
        public Dictionary<string, List<MemoryFile>> getFilesWithRead(List<KeyValuePair<string, int>> filesForRead, List<KeyValuePair<string, int>> filesForYModem, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup, List<MemoryFile> retrievedFiles, bool useIncrementalSave, List<MemoryFile> pendingSave, DateTime retrievalDate)
        {
            if (string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.GetFile)))
            {
                return null;
            }

            Dictionary<string, List<MemoryFile>> filesByName = new Dictionary<string, List<MemoryFile>>();
            if (_sensorName == null || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
            {
                if (_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.ConnectDevice) != null)
                {
                    _wijiCom.SendToAccessPoint(_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.ConnectDevice), 500);
                }
                _wijiCom.ComLink.setEncapsulateSuspended(suspended: true);
            }

            // retryFiles collects entries for ReceiveFile. commError records a negative message
            // number and is acted on after the finally block.
            List<KeyValuePair<string, int>> retryFiles = new List<KeyValuePair<string, int>>();
            bool commError = false;
            try
            {
                int receivedCount = 0;
                for (int i = 0; i < filesForRead.Count; i++)
                {
                    List<string> badCrcFiles = new List<string>();
                    string key = filesForRead[i].Key;
                    int size = filesForRead[i].Value;
                    StartStep("get file " + key);
                    // Example: a 3000-byte entry gets a 30000 ms timeout from
                    // computeCatReadTimeout.
                    List<MemoryFile> memoryFiles = getOneFileWithRead(key, badCrcFiles, computeCatReadTimeout(size));
                    if (memoryFiles == null)
                    {
                        // After a null result, a negative message number counts as a communication
                        // error. Any other failure queues the entry, or its whole group, for
                        // retry.
                        if (_lastFileReadMessageNumber < 0)
                        {
                            Trace.TraceWarning("getFilesWithRead got a comm. error (" + _lastFileReadMessageNumber.ToString() + ") getting sector for file: " + key);
                            commError = true;
                            break;
                        }

                        Trace.TraceWarning("getFilesWithRead got a crc error getting sector for " + badCrcFiles.Count.ToString() + " files for file: " + key);
                        if (filesGroup.TryGetValue(key, out var failedGroup))
                        {
                            retryFiles.AddRange(failedGroup);
                        }
                        else
                        {
                            retryFiles.Add(filesForRead[i]);
                        }

                        continue;
                    }

                    if (badCrcFiles.Count > 0)
                    {
                        Trace.TraceWarning("getFilesWithRead got a crc error getting sector for " + badCrcFiles.Count.ToString() + " files for file: " + key);
                        foreach (string item in badCrcFiles)
                        {
                            StartStep("get file " + item);
                            // Each bad file is read alone with strict checking and a 5000 ms
                            // timeout, which is computeCatReadTimeout of 100. A success replaces
                            // the earlier copy matched by full name, ignoring case.
                            List<MemoryFile> rereadFiles = getOneFileWithRead(item, null, computeCatReadTimeout(100));
                            if (rereadFiles != null)
                            {
                                memoryFiles.RemoveAll(m => m != null && string.Equals(m.getFullName(), item, StringComparison.OrdinalIgnoreCase));
                                memoryFiles.AddRange(rereadFiles);
                                continue;
                            }

                            if (_lastFileReadMessageNumber < 0)
                            {
                                Trace.TraceWarning("getFilesWithRead got a comm. error (" + _lastFileReadMessageNumber.ToString() + ") getting individual file: " + item);
                                commError = true;
                                break;
                            }

                            // A file that still fails is queued with a nominal size of 100.
                            retryFiles.Add(new KeyValuePair<string, int>(item, 100));
                        }

                        // The break inside the foreach only leaves that loop; this one leaves the
                        // outer loop.
                        if (commError)
                        {
                            break;
                        }

                        // Group members neither in the result nor already queued are queued too,
                        // so no member is queued twice.
                        if (filesGroup.TryGetValue(key, out var group))
                        {
                            for (int j = 0; j < group.Count; j++)
                            {
                                bool alreadyListed = false;
                                for (int k = 0; k < memoryFiles.Count && !alreadyListed; k++)
                                {
                                    if (string.Equals(memoryFiles[k].getFullName(), group[j].Key, StringComparison.OrdinalIgnoreCase))
                                    {
                                        alreadyListed = true;
                                    }
                                }

                                for (int l = 0; l < retryFiles.Count && !alreadyListed; l++)
                                {
                                    if (string.Equals(retryFiles[l].Key, group[j].Key, StringComparison.OrdinalIgnoreCase))
                                    {
                                        alreadyListed = true;
                                    }
                                }

                                if (!alreadyListed)
                                {
                                    retryFiles.Add(group[j]);
                                }
                            }
                        }
                    }

                    // The result is stored and committed even when some of its members were queued
                    // for retry.
                    filesByName[key] = memoryFiles;
                    receivedCount += memoryFiles.Count;
                    commitRetrievedMemoryFiles(memoryFiles, retrievedFiles, useIncrementalSave, pendingSave, retrievalDate);
                }
            }
            finally
            {
                _comLink.setEncapsulateSuspended(suspended: false);
                if (_sensorName == null || _wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName)
                {
                    if (_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.Disconnect) != null)
                    {
                        _wijiCom.SendToAccessPoint(_wijiCom.GetCurrentAccessPointState().Language.getCommand(Commands.Disconnect), 500);
                    }
                }
            }

            if (commError)
            {
                _abortedOnCommError = true;
                if (filesForYModem != null)
                {
                    filesForYModem.Clear();
                }
            }
            else if (filesForYModem != null && retryFiles.Count > 0)
            {
                // Inserted at index 0 so that retries are received before the files already on the
                // list.
                filesForYModem.InsertRange(0, retryFiles);
            }

            return filesByName;
        }

        /// <summary>
        /// Runs a full retrieval and returns every file gathered, cached ones included.
        /// readSizeLimit decides which files are read as text replies and which go to ReceiveFile.
        /// With deleteAfterGet, 78 instead of 88 percent of progress goes to receiving, and after a
        /// run without aborts each listed or retrieved file is removed from the device. The static
        /// filesCache is emptied before returning.
        /// </summary>
        public MemoryFile[] getFiles(string[] fileNames, bool deleteAfterGet, int readSizeLimit)
        {
            int receiveFilePercent = 88;
            if (deleteAfterGet)
            {
                receiveFilePercent = 78;
            }

            List<MemoryFile> retrievedFiles = new List<MemoryFile>();
            StartStep("getFileInfo");
            bool flag = string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.GetFile));
            List<KeyValuePair<string, int>> filesForRead = new List<KeyValuePair<string, int>>();
            Dictionary<string, List<KeyValuePair<string, int>>> filesGroup = new Dictionary<string, List<KeyValuePair<string, int>>>();
            List<KeyValuePair<string, int>> filesForYmodem = new List<KeyValuePair<string, int>>();
            bool hasBackslashPaths = false;
            bool flagAccessPointLocked = false;
            bool hasDirectories = getCurrentLanguage().getDirectoryInterpreter().hasDirectories();
            Dictionary<string, MemoryFile> cachedFiles = null;
            // The local cache is consulted only when the language has a cache command and
            // directory support.
            if (getCurrentLanguage().getCommand(Commands.Cache) != null && hasDirectories)
            {
                List<string> uncachedFileNames = new List<string>();
                cachedFiles = new Dictionary<string, MemoryFile>();
                for (int i = 0; i < fileNames.Length; i++)
                {
                    if (fileNames[i].IndexOf('*') >= 0 || fileNames[i].IndexOf('?') >= 0)
                    {
                        List<string> uncachedMatches = new List<string>();
                        // For a pattern, getDirectoryCrc lists the matching files. Each
                        // non-excluded match is taken from the local cache when retrieveFromCache
                        // returns it.
                        MemoryFile[] directoryCrc = getDirectoryCrc(fileNames[i], true);
                        bool anyFromCache = false;
                        for (int j = 0; directoryCrc != null && j < directoryCrc.Length; j++)
                        {
                            if (_parameters == null || !(_parameters is GetFile) || !((GetFile)_parameters).testExclude(directoryCrc[j].getAbsoluteName()))
                            {
                                MemoryFile memoryFile = directoryCrc[j].retrieveFromCache();
                                if (memoryFile != null)
                                {
                                    cachedFiles[memoryFile.getFullName()] = memoryFile;
                                    anyFromCache = true;
                                }
                                else
                                {
                                    uncachedMatches.Add(directoryCrc[j].getFullName());
                                }
                            }
                        }

                        // If no match came from the cache, the pattern is kept whole. Otherwise it
                        // is replaced by the names of the uncached matches only.
                        if (!anyFromCache)
                        {
                            uncachedFileNames.Add(fileNames[i]);
                        }
                        else
                        {
                            uncachedFileNames.AddRange(uncachedMatches);
                        }
                    }
                    else if (_parameters == null || !(_parameters is GetFile) || !((GetFile)_parameters).testExclude(fileNames[i]))
                    {
                        // For a plain name, getFileCrc looks the file up, and only a non-null
                        // result is tried against the local cache. Excluded plain names are left
                        // out of uncachedFileNames.
                        MemoryFile cachedFile = getFileCrc(fileNames[i], true);
                        if (cachedFile != null)
                        {
                            cachedFile = cachedFile.retrieveFromCache();
                        }

                        if (cachedFile != null)
                        {
                            cachedFiles[cachedFile.getFullName()] = cachedFile;
                        }
                        else
                        {
                            uncachedFileNames.Add(fileNames[i]);
                        }
                    }
                }

                // fileNames is replaced only when at least one file came from the cache. Otherwise
                // the original list goes on to findFilesInfos.
                if (cachedFiles.Count > 0)
                {
                    fileNames = uncachedFileNames.ToArray();
                    retrievedFiles.AddRange(cachedFiles.Values);
                }
            }

            // findFilesInfos fills the three collections and returns the estimated byte total used
            // for progress.
            int totalSize = findFilesInfos(fileNames, readSizeLimit, filesForRead, filesGroup, filesForYmodem);
            // Cached files count toward the ReceiveFile total so that the progress numbering runs
            // over all files.
            int totalFilesYModem = filesForYmodem.Count + retrievedFiles.Count;
            int totalFilesForRead = filesForRead.Count;
            int filesForReadCacheCount = 0;
            int filesForYModemCacheCount = retrievedFiles.Count;
            // Entries already in the static filesCache are taken from it and removed from the
            // lists. RemoveAt(k--) keeps the index on the entry that moved into the freed slot.
            if (filesCache.Count > 0)
            {
                for (int k = 0; k < filesForRead.Count; k++)
                {
                    if (filesGroup.TryGetValue(filesForRead[k].Key, out var group))
                    {
                        // A group counts as one entry in totalFilesForRead but stands for group.Count files.
                        totalFilesForRead += group.Count - 1;
                        for (int l = 0; l < group.Count; l++)
                        {
                            if (filesCache.TryGetValue(_sensorName + "-" + group[l].Key, out var cachedGroupEntry))
                            {
                                retrievedFiles.Add(cachedGroupEntry.Value);
                                filesForRead.RemoveAt(k--);
                                filesForReadCacheCount++;
                            }
                        }
                    }
                    else if (filesCache.TryGetValue(_sensorName + "-" + filesForRead[k].Key, out var cachedEntry))
                    {
                        retrievedFiles.Add(cachedEntry.Value);
                        filesForRead.RemoveAt(k--);
                        filesForReadCacheCount++;
                    }
                }

                for (int m = 0; m < filesForYmodem.Count; m++)
                {
                    if (filesCache.TryGetValue(_sensorName + "-" + filesForYmodem[m].Key, out var cachedYmodemEntry))
                    {
                        retrievedFiles.Add(cachedYmodemEntry.Value);
                        filesForYmodem.RemoveAt(m--);
                        filesForYModemCacheCount++;
                    }
                }

                if (retrievedFiles.Count > 0)
                {
                    Trace.TraceInformation(string.Concat("reusing file infos: ", retrievedFiles.Count.ToString(), " in save files"));
                }
            }

            // Incremental saving needs parameters named 'comFileRead' and the helper enabled.
            // deleteAfterBatch is also set by the 'comFileReadDelete' tag.
            bool useIncrementalSave = _parameters != null && "comFileRead".Equals(_parameters.getName()) && IncrementalDataRetrievalHelper.IsEnabled;
            bool deleteAfterBatch = deleteAfterGet || (_parameters != null && "comFileReadDelete".Equals(_parameters.getTag()));
            _abortedOnCommError = false;
            DateTime now = DateTime.Now;
            // pendingSave exists only when saving incrementally. The finally block flushes it
            // whenever it is non-null.
            List<MemoryFile> pendingSave = (useIncrementalSave ? new List<MemoryFile>() : null);
            // For 'comFileRead' runs, the helper either starts a batch, with a deleter when files
            // are to be deleted, or, without incremental saving, resets its listed files. In both
            // cases every listed device file is registered before any filtering.
            if (_parameters != null && "comFileRead".Equals(_parameters.getName()))
            {
                if (useIncrementalSave)
                {
                    IncrementalDataRetrievalHelper.BeginRetrieval(deleteAfterBatch);
                    if (deleteAfterBatch)
                    {
                        IncrementalDataRetrievalHelper.DeviceFileDeleter = new BatchDeviceFileDeleter(this);
                    }
                }
                else
                {
                    IncrementalDataRetrievalHelper.ResetListedDeviceFilesForDelete();
                }

                registerListedDeviceFilesForDelete(filesForRead, filesGroup, filesForYmodem);
            }

            // With incremental saving, files the saver already holds are removed from all lists
            // and reported as skipped. Sizes and counts are recomputed from what remains. Cache
            // counts are reset because cached files go straight into the batch.
            if (useIncrementalSave)
            {
                int filesBeforeFilter = countFilesToDownload(filesForRead, filesGroup, filesForYmodem);
                filterAlreadySavedYmodemFiles(filesForYmodem);
                filterAlreadySavedReadFiles(filesForRead, filesGroup);
                // Example: 12 files before filtering and 9 after report 3 skipped.
                IncrementalDataRetrievalHelper.AddSkippedAlreadySaved(filesBeforeFilter - countFilesToDownload(filesForRead, filesGroup, filesForYmodem));
                totalSize = recalculateTotalSize(filesForRead, filesGroup, filesForYmodem);
                totalFilesForRead = countFilesInReadLists(filesForRead, filesGroup);
                totalFilesYModem = filesForYmodem.Count;
                filesForReadCacheCount = 0;
                filesForYModemCacheCount = 0;
                // Files already gathered from the caches go straight into the batch, using one
                // retrieval date, now, for the whole run.
                if (retrievedFiles.Count > 0)
                {
                    foreach (MemoryFile file in retrievedFiles)
                    {
                        IncrementalDataRetrievalHelper.AddAndMaybeFlush(pendingSave, file, _sensorName, now);
                    }

                    IncrementalDataRetrievalHelper.NotifyRetrievalResult(retrievedFiles.Count);
                }
            }

            // updateUserFeedback replaces the progress steps and returns true when any read or
            // ReceiveFile key contains a backslash. Without such a path, incremental saving is
            // switched off for the rest of the run.
            hasBackslashPaths = updateUserFeedback(receiveFilePercent, filesForRead, filesGroup, filesForYmodem, totalSize, filesForReadCacheCount, totalFilesForRead, filesForYModemCacheCount, totalFilesYModem);
            if (useIncrementalSave && !hasBackslashPaths)
            {
                useIncrementalSave = false;
            }

            // xmodem mode is entered only for backslash paths in a language with an enter command.
            // flagAccessPointLocked makes the finally block leave it again.
            if (hasBackslashPaths && !string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.EnterXmodem)))
            {
                ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "get file(s): entering xmodem");
                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.EnterXmodem), _wijiCom.ComTimeout);
                flagAccessPointLocked = true;
            }

            try
            {
                // The read phase can prepend retries to filesForYmodem or clear it after a
                // communication error, so it must run before the ReceiveFile loop.
                getFilesWithRead(filesForRead, filesForYmodem, filesGroup, retrievedFiles, useIncrementalSave, pendingSave, now);
                for (int n = 0; n < filesForYmodem.Count; n++)
                {
                    FileContainer fileContainer = new FileContainer();
                    fileContainer.Filename = filesForYmodem[n].Key;
                    fileContainer.Stream = new MemoryStream();
                    // A return of -1 from ReceiveFile stops all further transfers and marks the
                    // run as aborted. Files already received are kept.
                    if (ReceiveFile(fileContainer, true, 1) == -1)
                    {
                        Trace.TraceWarning(string.Concat("get file problem reading file: ", fileContainer.Filename));
                        _abortedOnCommError = true;
                        break;
                    }

                    // Received files are committed like read ones: to the batch when saving
                    // incrementally, otherwise to filesCache and the local cache.
                    MemoryFile receivedFile = new MemoryFile(fileContainer.Filename, ((MemoryStream)fileContainer.Stream).ToArray(), _sensorName, fileContainer.ComputerDate, fileContainer.DeviceDate);
                    if (useIncrementalSave)
                    {
                        IncrementalDataRetrievalHelper.AddAndMaybeFlush(pendingSave, receivedFile, _sensorName, now);
                    }
                    else
                    {
                        filesCache[_sensorName + "-" + receivedFile.getFullName()] = new KeyValuePair<DateTime, MemoryFile>(DateTime.Now, receivedFile);
                        receivedFile.saveToCache();
                    }

                    retrievedFiles.Add(receivedFile);
                }

                // Deletion runs only when the caller asked for it and no transfer aborted. The
                // helper's listed device files, registered before filtering, are preferred.
                // Otherwise every retrieved file is removed, cached ones included.
                if (deleteAfterGet && !_abortedOnCommError)
                {
                    string[] namesToDelete;
                    if (IncrementalDataRetrievalHelper.HasListedDeviceFiles)
                    {
                        namesToDelete = IncrementalDataRetrievalHelper.GetListedDeviceFilesForDelete();
                    }
                    else
                    {
                        namesToDelete = new string[retrievedFiles.Count];
                        for (int i = 0; i < retrievedFiles.Count; i++)
                        {
                            namesToDelete[i] = retrievedFiles[i].getFullName();
                        }
                    }

                    // Each remove command is sent on its own. An exception from one is swallowed
                    // so the rest are still tried.
                    for (int j = 0; j < namesToDelete.Length; j++)
                    {
                        try
                        {
                            StartStep("deleting files after xfer");
                            _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Remove, namesToDelete[j]), _wijiCom.ComTimeout);
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
            finally
            {
                // The pending batch is flushed and, after an abort, the helper's delete list is
                // cut down to skipped files. The helper's retrieval is ended, and if xmodem was
                // entered the sensor is reconnected and the leave command sent.
                if (pendingSave != null)
                {
                    IncrementalDataRetrievalHelper.FlushBatch(pendingSave, _sensorName, now);
                }

                if (_abortedOnCommError)
                {
                    IncrementalDataRetrievalHelper.RetainOnlySkippedFilesForDelete();
                }

                IncrementalDataRetrievalHelper.EndRetrieval();
                if (flagAccessPointLocked)
                {
                    ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "get file(s): leaving xmodem");
                    // The leave command is sent only if connectToSensor succeeds.
                    if (_wijiCom.connectToSensor(_sensorName, ConnectTimeOut))
                    {
                        ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "sent connect to xmodem point");
                        _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LeaveXmodem), _wijiCom.ComTimeout);
                    }
                }
            }

            StopSteps();
            if (useIncrementalSave)
            {
                IncrementalDataRetrievalHelper.NotifyRetrievalResult(retrievedFiles.Count);
            }

            // Emptied after every run that reaches this point.
            filesCache.Clear();
            return retrievedFiles.ToArray();
        }

        /// <summary>
        /// Builds the progress steps for the transfer and installs them in place of the 'getFiles'
        /// step. Each byte is worth receiveFilePercent / totalSize percent. A read-list file gets
        /// one step worth a third of its share, then a command step and a receive step together
        /// worth another third, split 10 to 90. A ReceiveFile entry gets two command-and-receive
        /// pairs, each worth half its share. Returns true when any read-list or ReceiveFile key
        /// contains a backslash.
        /// </summary>
        private bool updateUserFeedback(int receiveFilePercent, List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup, List<KeyValuePair<string, int>> filesForYmodem, int totalSize, int filesForReadCacheCount, int totalFilesForRead, int filesForYModemCacheCount, int totalFilesYModem)
        {
            List<StepInfos> steps = new List<StepInfos>();
            bool result = false;
            double givenPercent = 0.0;
            // Example: 88 percent over 8800 bytes gives 0.01 per byte. A 3000-byte read-list file
            // gets 10 percent for its first step, then 1 and 9 percent for its command and receive
            // steps.
            double percentPerByte = ((double)receiveFilePercent) / ((double)totalSize);
            int totalFiles = totalFilesForRead + totalFilesYModem;
            // Numbering starts after the files taken from the caches, so the 'overall: n of total'
            // text continues from them.
            int fileNumber = filesForReadCacheCount + filesForYModemCacheCount;
            for (int i = 0; i < filesForRead.Count; i++)
            {
                if (filesForRead[i].Key.IndexOf("\\", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    result = true;
                }

                if (filesGroup.TryGetValue(filesForRead[i].Key, out var group))
                {
                    for (int j = 0; j < group.Count; j++)
                    {
                        double memberPercent = percentPerByte * group[j].Value / 3.0;
                        givenPercent += memberPercent;
                        // Step time is four milliseconds per byte, capped at 2000 ms: 300 bytes
                        // give 1200 ms, and 500 bytes or more give 2000 ms.
                        steps.Add(new StepInfos(Math.Min(2000, group[j].Value * 4), memberPercent, "get file: " + group[j].Key + ", overall: " + (++fileNumber) + " of " + totalFiles));
                    }

                    continue;
                }

                double filePercent = percentPerByte * filesForRead[i].Value / 3.0;
                steps.Add(new StepInfos(Math.Min(2000, filesForRead[i].Value * 4), filePercent, "get file: " + filesForRead[i].Key + ", overall: " + (++fileNumber) + " of " + totalFiles));
                givenPercent += filePercent;
            }

            // The counter restarts so the second pass over the read list shows the same numbers as
            // the first.
            fileNumber = filesForReadCacheCount + filesForYModemCacheCount;
            for (int k = 0; k < filesForRead.Count; k++)
            {
                if (filesGroup.TryGetValue(filesForRead[k].Key, out var group))
                {
                    for (int l = 0; l < group.Count; l++)
                    {
                        double memberPercent = percentPerByte * group[l].Value / 3.0;
                        givenPercent += memberPercent;
                        steps.Add(new StepInfos(_wijiCom.ComTimeout, memberPercent * 0.1, "send rx command: " + group[l].Key + ", overall: " + (++fileNumber) + " of " + totalFiles));
                        steps.Add(new StepInfos(_wijiCom.YModem, memberPercent * 0.9, "rx file: " + group[l].Key + ", overall: " + fileNumber + " of " + totalFiles));
                    }

                    continue;
                }

                double filePercent = percentPerByte * filesForRead[k].Value / 3.0;
                givenPercent += filePercent;
                steps.Add(new StepInfos(_wijiCom.ComTimeout, filePercent * 0.1, "send rx command: " + filesForRead[k].Key + ", overall: " + (++fileNumber) + " of " + totalFiles));
                steps.Add(new StepInfos(_wijiCom.YModem, filePercent * 0.9, "rx file: " + filesForRead[k].Key + ", overall: " + fileNumber + " of " + totalFiles));
            }

            for (int m = 0; m < filesForYmodem.Count; m++)
            {
                if (filesForYmodem[m].Key.IndexOf("\\", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    result = true;
                }

                // Example: a 2000-byte file at 0.01 percent per byte gets 10 percent per pass,
                // split 1 and 9 between command and receive, 20 in all over the two passes.
                double filePercent = percentPerByte * filesForYmodem[m].Value / 2.0;
                fileNumber++;
                for (int n = 0; n < 2; n++)
                {
                    givenPercent += filePercent;
                    steps.Add(new StepInfos(_wijiCom.ComTimeout, filePercent * 0.1, "send rx command: " + filesForYmodem[m].Key + ", overall: " + fileNumber + " of " + totalFiles));
                    steps.Add(new StepInfos(_wijiCom.YModem, filePercent * 0.9, "rx file: " + filesForYmodem[m].Key + ", overall: " + fileNumber + " of " + totalFiles));
                }
            }

            // Without a step manager the steps are built but not installed.
            getStepsManager()?.ReplaceStep("getFiles", steps.ToArray());
            return result;
        }

        /// <summary>
        /// Looks up each requested name on the device and sorts the results into read-list entries,
        /// ReceiveFile entries and, for patterns the language can expand, a group of all matches
        /// keyed by the pattern. Excluded names are dropped. Unknown (negative) sizes count as
        /// 10000 bytes in the total and in list entries, while group entries keep the original
        /// size. Example with a limit of 5000: matches of 3000 and 8000 bytes put 3000 on the read
        /// list and 8000 on ReceiveFile, returning 11000.
        /// </summary>
        private int findFilesInfos(string[] fileNames, int readSizeLimit, List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup, List<KeyValuePair<string, int>> filesForYmodem)
        {
            // Without a get command, every file goes to ReceiveFile.
            bool ymodemOnly = string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.GetFile));
            int totalSize = 0;
            for (int i = 0; i < fileNames.Length; i++)
            {
                StartStep("finding file " + fileNames[i]);
                if (fileNames[i].IndexOf('*') >= 0 || fileNames[i].IndexOf('?') >= 0)
                {
                    if (getCurrentLanguage().canUseWildCard())
                    {
                        string directoryName = DirStruct.GetDirectoryName(fileNames[i]);
                        DirStruct dir = GetDir(false, fileNames[i]);
                        List<KeyValuePair<string, int>> group = new List<KeyValuePair<string, int>>();
                        // The group is stored first and filled in place.
                        filesGroup[fileNames[i]] = group;
                        List<KeyValuePair<string, int>> groupFilesForRead = new List<KeyValuePair<string, int>>();
                        foreach (FileStruct file in dir.getFiles())
                        {
                            string fileName = file.getName();
                            int size = file.getSize();
                            // A listed name with no directory part is joined to the pattern's
                            // directory.
                            if (DirStruct.GetFileName(fileName) == fileName)
                            {
                                fileName = DirStruct.Combine(directoryName, file.getName());
                            }

                            if (_parameters == null || !(_parameters is GetFile) || !((GetFile)_parameters).testExclude(fileName))
                            {
                                // Empty files are left out of the group and both lists.
                                if (size == 0)
                                {
                                    continue;
                                }

                                if (size < 0)
                                {
                                    totalSize += 10000;
                                }
                                else
                                {
                                    totalSize += size;
                                }

                                group.Add(new KeyValuePair<string, int>(fileName, size));
                                if (shouldTransferDataFileViaYmodem(fileName, ymodemOnly, size, readSizeLimit))
                                {
                                    if (size < 0)
                                    {
                                        size = 10000;
                                    }

                                    filesForYmodem.Add(new KeyValuePair<string, int>(fileName, size));
                                    continue;
                                }

                                if (size < 0)
                                {
                                    size = 10000;
                                }

                                groupFilesForRead.Add(new KeyValuePair<string, int>(fileName, size));
                            }
                        }

                        // This pattern's read-list members are appended together once the listing
                        // has been walked.
                        filesForRead.AddRange(groupFilesForRead);
                    }
                    else
                    {
                        // Without wildcard support, the directory is listed and filtered here, and
                        // every match goes to ReceiveFile. A bare '*' takes every file; other
                        // patterns go through StringUtilities.CompareWWc, ignoring case. Zero-size
                        // files are not skipped on this path. Directory and pattern come from
                        // _parameters.getFileNames() at the same index i.
                        string patternDirectoryName = DirStruct.GetDirectoryName(_parameters.getFileNames()[i]);
                        string patternFileName = DirStruct.GetFileName(_parameters.getFileNames()[i]);
                        DirStruct patternDir;
                        if (!string.IsNullOrEmpty(patternDirectoryName))
                        {
                            patternDir = GetDir(true, patternDirectoryName);
                        }
                        else
                        {
                            patternDir = GetDir(true);
                        }

                        foreach (FileStruct listedFile in patternDir.getFiles())
                        {
                            string name = listedFile.getName();
                            int listedSize = listedFile.getSize();
                            if (!string.IsNullOrEmpty(patternDirectoryName))
                            {
                                name = DirStruct.Combine(patternDirectoryName, name);
                            }

                            if (_parameters == null || !(_parameters is GetFile) || !((GetFile)_parameters).testExclude(name))
                            {
                                if (listedSize < 0)
                                {
                                    totalSize += 10000;
                                }
                                else
                                {
                                    totalSize += listedSize;
                                }

                                if (listedSize < 0)
                                {
                                    listedSize = 10000;
                                }

                                if (patternFileName == "*")
                                {
                                    filesForYmodem.Add(new KeyValuePair<string, int>(name, listedSize));
                                }
                                else if (StringUtilities.CompareWWc(listedFile.getName(), patternFileName, ignoreCase: true))
                                {
                                    filesForYmodem.Add(new KeyValuePair<string, int>(name, listedSize));
                                }
                            }
                        }
                    }

                    continue;
                }

                if (_parameters != null && _parameters is GetFile && ((GetFile)_parameters).testExclude(fileNames[i]))
                {
                    continue;
                }

                // A plain name is looked up on its own. Only the first listed entry is used, and a
                // name with no entry is skipped.
                DirStruct singleFileDir = GetDir(false, fileNames[i], true);
                if (singleFileDir.getFiles().Count <= 0)
                {
                    continue;
                }

                FileStruct fileStruct = singleFileDir.getFiles()[0];
                int singleFileSize = fileStruct.getSize();
                if (singleFileSize < 0)
                {
                    totalSize += 10000;
                }
                else
                {
                    totalSize += singleFileSize;
                }

                if (shouldTransferDataFileViaYmodem(fileNames[i], ymodemOnly, singleFileSize, readSizeLimit))
                {
                    if (singleFileSize < 0)
                    {
                        singleFileSize = 10000;
                    }

                    filesForYmodem.Add(new KeyValuePair<string, int>(fileNames[i], singleFileSize));
                }
                else
                {
                    if (singleFileSize < 0)
                    {
                        singleFileSize = 10000;
                    }

                    filesForRead.Add(new KeyValuePair<string, int>(fileNames[i], singleFileSize));
                }
            }

            return totalSize;
        }

        /// <summary>
        /// Runs getFiles on the parameter names with a read size limit of 5000. It deletes
        /// afterwards only when the parameters are a GetFile with delete set.
        /// </summary>
        public override object internalRun()
        {
            bool deleteAfterSave = !(_parameters is GetFile) ? false : ((GetFile)_parameters).getDeleteFiles();
            return getFiles(_parameters.getFileNames(), deleteAfterSave, 5000);
        }

        /// <summary>
        /// The cast throws InvalidCastException for parameters that are not GetFileBase.
        /// </summary>
        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (GetFileBase)parameters;
        }

        /// <summary>
        /// Adds the initial step plan: 2 percent for reading file info, one step per requested name
        /// sharing 10 percent, and 88 percent for the transfer, or 78 when deleting. With deletion
        /// there is also one erase step per name sharing another 10. Shares use integer division,
        /// so 4 names give 10 / 4 = 2 each. With no names the per-name loops do not run.
        /// </summary>
        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            int fileCount = ((_parameters == null || _parameters.getFileNames() == null) ? 0 : _parameters.getFileNames().Length);
            bool deleteFiles = _parameters is GetFile && ((GetFile)_parameters).getDeleteFiles();
            int receiveFilePercent = 88;
            if (deleteFiles)
            {
                receiveFilePercent = 78;
            }

            steps.Add(new StepInfos(1000, 2.0, "reading file info"));
            for (int i = 0; i < fileCount; i++)
            {
                steps.Add(new StepInfos(bto, 10 / fileCount, "file: " + _parameters.getFileNames()[i]));
            }

            steps.Add(new StepInfos(40000, receiveFilePercent, "finishing file read"));
            if (deleteFiles)
            {
                for (int j = 0; j < fileCount; j++)
                {
                    steps.Add(new StepInfos(_wijiCom.ComTimeout, 10 / fileCount, "erasing files"));
                }
            }

            return steps;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited. An entry for
        /// which IsAlreadySaved returns true, given its name without directory and its listed size,
        /// is registered as skipped and removed. Nothing happens when there is no saver or no list.
        /// </summary>
        private void filterAlreadySavedYmodemFiles(List<KeyValuePair<string, int>> filesForYmodem)
        {
            IDataRetrievalSaver instance = DataRetrievalSaver.Instance;
            if (instance == null || filesForYmodem == null) return;

            for (int i = filesForYmodem.Count - 1; i >= 0; i--)
            {
                KeyValuePair<string, int> item = filesForYmodem[i];
                if (instance.IsAlreadySaved(_sensorName, Path.GetFileName(item.Key), item.Value))
                {
                    IncrementalDataRetrievalHelper.RegisterSkippedDeviceFile(item.Key);
                    filesForYmodem.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Registers every device file the run could transfer: each ReceiveFile entry, and for each
        /// read-list entry either the members of the group keyed by it or the entry itself.
        /// getFiles later deletes from this list.
        /// </summary>
        private static void registerListedDeviceFilesForDelete(List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup, List<KeyValuePair<string, int>> filesForYmodem)
        {
            if (filesForYmodem != null)
            {
                for (int i = 0; i < filesForYmodem.Count; i++)
                {
                    IncrementalDataRetrievalHelper.RegisterListedDeviceFile(filesForYmodem[i].Key);
                }
            }

            if (filesForRead == null)
            {
                return;
            }

            for (int i = 0; i < filesForRead.Count; i++)
            {
                if (filesGroup != null && filesGroup.TryGetValue(filesForRead[i].Key, out var group))
                {
                    for (int j = 0; j < group.Count; j++)
                    {
                        IncrementalDataRetrievalHelper.RegisterListedDeviceFile(group[j].Key);
                    }

                    continue;
                }

                IncrementalDataRetrievalHelper.RegisterListedDeviceFile(filesForRead[i].Key);
            }
        }

        /// <summary>
        /// Counts files still to fetch: ReceiveFile entries plus read-list entries, with groups
        /// expanded to their members.
        /// </summary>
        private static int countFilesToDownload(List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup, List<KeyValuePair<string, int>> filesForYmodem)
        {
            return (filesForYmodem != null ? filesForYmodem.Count : 0) + countFilesInReadLists(filesForRead, filesGroup);
        }

        private static int countFilesInReadLists(List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup)
        {
            if (filesForRead == null)
            {
                return 0;
            }

            int count = 0;
            for (int i = 0; i < filesForRead.Count; i++)
            {
                if (filesGroup != null && filesGroup.TryGetValue(filesForRead[i].Key, out var group))
                {
                    // A group key counts as its member count, and a null group as zero.
                    count += group?.Count ?? 0;
                }
                else
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Sums listed sizes over the same entries countFilesToDownload counts, with unknown sizes
        /// taken as 10000 bytes.
        /// </summary>
        private static int recalculateTotalSize(List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup, List<KeyValuePair<string, int>> filesForYmodem)
        {
            int totalSize = 0;
            if (filesForYmodem != null)
            {
                for (int i = 0; i < filesForYmodem.Count; i++)
                {
                    totalSize += normalizeListedFileSize(filesForYmodem[i].Value);
                }
            }

            if (filesForRead == null)
            {
                return totalSize;
            }

            for (int j = 0; j < filesForRead.Count; j++)
            {
                if (filesGroup != null && filesGroup.TryGetValue(filesForRead[j].Key, out var group))
                {
                    for (int k = 0; k < group.Count; k++)
                    {
                        totalSize += normalizeListedFileSize(group[k].Value);
                    }

                    continue;
                }

                totalSize += normalizeListedFileSize(filesForRead[j].Value);
            }

            return totalSize;
        }

        private static int normalizeListedFileSize(int size)
        {
            return (size < 0) ? 10000 : size;
        }

        /// <summary>
        /// Removes already-saved files from the groups and the read list and registers them as
        /// skipped. Groups are pruned first, and keys of groups left empty are collected and
        /// removed after the loop over the dictionary. Nothing happens without a saver.
        /// </summary>
        private void filterAlreadySavedReadFiles(List<KeyValuePair<string, int>> filesForRead, Dictionary<string, List<KeyValuePair<string, int>>> filesGroup)
        {
            IDataRetrievalSaver instance = DataRetrievalSaver.Instance;
            if (instance == null) return;

            if (filesGroup != null)
            {
                List<string> emptiedGroups = new List<string>();
                foreach (KeyValuePair<string, List<KeyValuePair<string, int>>> item in filesGroup)
                {
                    for (int memberIndex = item.Value.Count - 1; memberIndex >= 0; memberIndex--)
                    {
                        KeyValuePair<string, int> member = item.Value[memberIndex];
                        if (instance.IsAlreadySaved(_sensorName, Path.GetFileName(member.Key), member.Value))
                        {
                            IncrementalDataRetrievalHelper.RegisterSkippedDeviceFile(member.Key);
                            item.Value.RemoveAt(memberIndex);
                        }
                    }

                    if (item.Value.Count == 0)
                    {
                        emptiedGroups.Add(item.Key);
                    }
                }

                for (int i = 0; i < emptiedGroups.Count; i++)
                {
                    filesGroup.Remove(emptiedGroups[i]);
                }
            }

            if (filesForRead == null)
            {
                return;
            }

            // Walks backwards for the same reason as the ReceiveFile filter. An entry naming a
            // group still in filesGroup is dropped only if that group is empty. Other entries are
            // checked with IsAlreadySaved by name and size.
            for (int readIndex = filesForRead.Count - 1; readIndex >= 0; readIndex--)
            {
                KeyValuePair<string, int> entry = filesForRead[readIndex];
                if (filesGroup != null && filesGroup.TryGetValue(entry.Key, out var group))
                {
                    if (group == null || group.Count == 0)
                    {
                        filesForRead.RemoveAt(readIndex);
                    }

                    continue;
                }

                if (instance.IsAlreadySaved(_sensorName, Path.GetFileName(entry.Key), entry.Value))
                {
                    IncrementalDataRetrievalHelper.RegisterSkippedDeviceFile(entry.Key);
                    filesForRead.RemoveAt(readIndex);
                }
            }
        }

        /// <summary>
        /// Device-file deleter passed to IncrementalDataRetrievalHelper.DeviceFileDeleter.
        /// Sends the language's remove command for each given file, one at a time.
        /// </summary>
        private sealed class BatchDeviceFileDeleter : IDataRetrievalDeviceFileDeleter
        {
            /// <summary>
            /// Commands are sent through the owner's communication object and language.
            /// </summary>
            private readonly GetFileAction _owner;

            public BatchDeviceFileDeleter(GetFileAction owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Null or empty paths are skipped. A failed remove command is logged and the remaining
            /// paths are still tried.
            /// </summary>
            public void DeleteDeviceFiles(string[] deviceFilePaths)
            {
                if (deviceFilePaths == null || _owner == null)
                {
                    return;
                }

                foreach (string path in deviceFilePaths)
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }

                    try
                    {
                        _owner.StartStep("deleting files after xfer");
                        _owner._wijiCom.SendAndGetResult(_owner.getCurrentLanguage().getCommand(Commands.Remove, path), _owner._wijiCom.ComTimeout);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("BatchDeviceFileDeleter: delete failed for '" + path + "': " + ex.Message);
                    }
                }
            }
        }
    }
}
