/*
 * Keeps one folder per device under a saved-sensors directory and reads and writes the snapshot
 * formats stored there. The formats are gzip ".iaz" record streams, gzip ".echo" captures,
 * gzip-wrapped single files and uncompressed (stored) zip archives of configuration files. A
 * ".iaz" stream is a run of records, each a type byte, a 32-bit length and a payload. WriteDevice
 * produces such a stream, and ReadDevice, DeviceHasPasswordProtection and TryGetDeviceCryptoTest
 * each walk it to find the records they need. Zip configurations are unpacked by getZipContent and
 * turned into a device by ReadDeviceFromZip, which decrypts the files, derives a loaded date and
 * sets the password state. The state shared by all calls is the saved-sensors path, the demo flag
 * and a per-path cache of password-protection answers.
 */
using com.zalrenex.Encryption;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using com.zalrenex.parser;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;
using System.Security.Cryptography;
using System.Globalization;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// All fields and methods of this outer class are static, so the path, demo flag and cache
    /// below hold one value for the whole process.
    /// </summary>
    public class DeviceUtilities
    {
        /// <summary>
        /// A single shared comparer that matches device file paths after normalizing them. It can
        /// serve as the IEqualityComparer of sets or dictionaries keyed by such paths.
        /// </summary>
        public static DeviceUtilities.ComparePathClass ComparePath { get => _comparePath; }
        private static ComparePathClass _comparePath = new ComparePathClass();

        /// <summary>
        /// Stays null until setSavedSensorsDataPath succeeds or getSavedSensorsDataPath fills in
        /// its default on first use.
        /// </summary>
        private static String _savedSensorsDataPath = null;
        private static bool _demoMode = false;
        public static bool _onReadDeviceSetCurrent = false;
        /// <summary>
        /// Keyed by the lower-cased file path and filled only by DeviceHasPasswordProtection. No
        /// code here removes an entry, so a file rewritten later keeps its first cached answer. The
        /// key does not include the device serial.
        /// </summary>
        private static Dictionary<string, bool> _passwordProtectionCache = new Dictionary<string, bool>();
        /// <summary>
        /// Accented letters that getNormalizedPathString keeps as they are instead of turning them
        /// into '_'.
        /// </summary>
        private static string UNICODE_ACCENTS= "ÀàÈèÌìÒòÙùÁáÉéÍíÓóÚúÝýÂâÊêÎîÔôÛûŶŷÃãÕõÄäËëÏïÖöÜüŸÿÅåÇç";
        #region methods to search and copy device files (data and config, the configs are also in hte zip files of demo directory.

        public static void setDemoMode(bool mode)
        {
            _demoMode = mode;
        }

        public static bool getDemoMode()
        {
            return _demoMode;
        }
        /// <summary>
        /// Creates the folder before storing the path. If creation throws (invalid path, no
        /// access), the exception is swallowed and the previous path stays in force. The caller
        /// gets no sign of the failure.
        /// </summary>
        public static void setSavedSensorsDataPath(String path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                _savedSensorsDataPath = path;
            }
            catch (Exception)
            {
            }
        }
        public static String getSavedSensorsDataPath()
        {
            if (_savedSensorsDataPath == null)
            {
                // Default used when no path was set: the application data folder plus
                // "SavedSensors". The folder is not created here.
                _savedSensorsDataPath = Path.Combine(LocalDirectory.getApplicationDataPath(), "SavedSensors");
            }
            return _savedSensorsDataPath;
        }

        public static List<SavedDevice> getSavedDevices()
        {
            return getSavedDevices(null);
        }
        /// <summary>
        /// Lists device folders one level below the saved-sensors path. The folders themselves are
        /// not checked for content.
        /// </summary>
        public static List<SavedDevice> getSavedDevices(string sensor)
        {
            List<SavedDevice> list = new List<SavedDevice>();
            string savedSensorsDataPath = getSavedSensorsDataPath();
            if (Directory.Exists(savedSensorsDataPath))
            {
                // retrieve all sd-card like directories in applicationdata/savedsensors
                foreach (string deviceDir in Directory.GetDirectories(savedSensorsDataPath))
                {
                    // With no sensor given, every folder passes this test. With a sensor, only
                    // folders whose name starts with that prefix pass, for example sensor "IJ12"
                    // matches "IJ12AB Tank".
                    if (String.IsNullOrEmpty(sensor) || Path.GetFileName(deviceDir).StartsWith(sensor))
                    {
                        // The "IJ" prefix rule applies only when no sensor filter was given. An
                        // explicit prefix may therefore match folders that do not start with "IJ".
                        if (!String.IsNullOrEmpty(sensor) || Path.GetFileName(deviceDir).StartsWith("IJ"))
                        {
                            list.Add(new SavedDevice(deviceDir));
                        }
                    }
                }
            }
            return list;
        }
        
        /// <summary>
        /// Builds "&lt;saved path&gt;/&lt;device id&gt;[ &lt;normalized name&gt;]". A device named
        /// "Tank #1" gives a folder ending in " Tank__1". The writers below pass this result
        /// straight to Directory calls, so they need a real device for which a path is returned.
        /// </summary>
        public static String getDevicePath(IJIDevice device)
        {
            // Non-real devices get no folder, and WriteDevice also refuses to write them.
            if (device == null || !device.IsRealDevice())
            {
                return null;
            }
            String path = getSavedSensorsDataPath();
            String descUid = getNormalizedPathString(device.getDeviceInfos().getName());
            // The space separator is added only for a non-empty name, so an unnamed device's
            // folder is just its id.
            if (!String.IsNullOrEmpty(descUid))
            {
                descUid = " " + descUid;
            }
            path = Path.Combine(path, device.getDeviceId() + descUid);
            return path;
        }
        /// <summary>
        /// Gzip-compresses one blob into the device folder. It returns false when content is null
        /// or empty, the file name is empty or the device is null, and true once the stream is
        /// written.
        /// </summary>
        public static bool WriteFile(IJIDevice device,String fileName, bool addTimeStamp, byte[] content)
        {
            if (content == null || content.Length == 0 || String.IsNullOrEmpty(fileName) || device == null)
            {
                return false;
            }
            String dir = getDevicePath(device);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (addTimeStamp)
            {
                // Inserts the local time before the extension, so "log.txt" becomes
                // "log_yyyyMMddHHmmss.txt" with the current digits.
                fileName = Path.GetFileNameWithoutExtension(fileName) + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(fileName); ;
            }
            // ".gz" is appended after the original extension, giving "log.txt.gz" rather than
            // replacing ".txt".
            fileName += ".gz";
            string fullPath = Path.Combine(dir, fileName);
            // File.Create truncates an existing file with the same name. Disposing the GZipStream
            // below also closes this file stream.
            System.IO.Stream fileStream = System.IO.File.Create(fullPath);
            using (GZipStream astream = new GZipStream(fileStream, CompressionMode.Compress))
            {
                astream.Write(content, 0, content.Length);
            }
            return true;
        }
        public static void WriteDevice(IJIDevice device)
        {
            WriteDevice(device, false);
        }
        /// <summary>
        /// Writes a full snapshot named by the current local time.
        /// </summary>
        public static void WriteDevice(IJIDevice device, bool onceAnHour)
        {
            String dir = getDevicePath(device);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (onceAnHour)
            {
                // Hourly mode zeroes minutes and seconds, so every save within the same hour goes
                // to "yyyyMMddHH0000.iaz" and File.Create overwrites the previous one.
                fileName = DateTime.Now.ToString("yyyyMMddHH") + "0000";
            }
            WriteDevice(device, Path.Combine(dir, fileName + ".iaz"));
        }


        public static void WriteDevice(IJIDevice device, string path)
        {
            WriteDevice(device, path, null);
        }

        /// <summary>
        /// Writes the ".iaz" record stream. BinaryWriter puts each record's type as one byte and
        /// its length as a 4-byte little-endian int, followed by the payload. Explicit configFiles
        /// replace the device's current parameter files in record 7. Record 13 comes last and only
        /// for password-protected devices.
        /// </summary>
        public static void WriteDevice(IJIDevice device, string path, MemoryFile[] configFiles)
        {
            if (device == null || !device.IsRealDevice())
            {
                return;
            }
            // Disposing the BinaryWriter disposes the GZipStream and then the file, which flushes
            // the gzip trailer.
            using (BinaryWriter astream = new BinaryWriter(new GZipStream(System.IO.File.Create(path), CompressionMode.Compress)))
            {
                // Record 0 payload is the ASCII device id followed by a 14-character timestamp, so
                // its length is id bytes + 14. ReadDevice takes exactly 16 characters as the id,
                // so this round-trips only for 16-character ids.
                astream.Write((byte)0); // device id
                byte[] deviceBytes = Encoding.ASCII.GetBytes(device.getDeviceId());
                astream.Write(deviceBytes.Length + 14);
                astream.Write(deviceBytes);
                astream.Write(Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("yyyyMMddHHmmss")));
                astream.Write((byte)1); // device state 
                // Record 1 is the device state serialized as a string dictionary by MapUtilities.
                deviceBytes = MapUtilities.toBinary(device.getDeviceState().toStringDictionary());
                astream.Write(deviceBytes.Length);
                astream.Write(deviceBytes);

                astream.Write((byte)7); // files to write

                // Explicit configFiles take priority. Otherwise the current (edited) parameters are
                // turned into files; record 10 keeps the files as loaded.
                MemoryFile[] filesToPutIn = CryptoUtilities.GetFilesToWrite(configFiles ?? device.getCurrentParams().toFiles(), device);
                // Every entry is 0x02, the ASCII full name, 0x02, a 4-byte length from
                // BitConverter in machine byte order, then the content. A file "/a.ini" with 3
                // bytes takes 1+6+1+4+3 = 15 bytes. Names must not contain byte 0x02, because the
                // reader finds the end of a name by scanning for it.
                MemoryStream memoryStream = new MemoryStream();
                foreach (MemoryFile memfile in filesToPutIn)
                {
                    // A file that throws while being encoded is dropped on its own rather than
                    // aborting the whole snapshot.
                    try
                    {
                        // Files with no content or no full name are left out, so a reader never
                        // sees zero-length entries.
                        if ((memfile.getContent() != null) && (memfile.getContent().Length > 0) &&
                           (memfile.getFullName() != null))
                        {
                            memoryStream.WriteByte(2);
                            deviceBytes = Encoding.ASCII.GetBytes(memfile.getFullName());
                            memoryStream.Write(deviceBytes, 0, deviceBytes.Length);
                            memoryStream.WriteByte(2);
                            deviceBytes = BitConverter.GetBytes(memfile.getContent().Length);
                            memoryStream.Write(deviceBytes, 0, deviceBytes.Length);
                            memoryStream.Write(memfile.getContent(), 0, memfile.getContent().Length);
                        }
                    }
                    catch
                    {
                    }
                }
                // The record length is the total size of all entries, which lets the reader take
                // the whole block with one ReadBytes.
                deviceBytes = memoryStream.ToArray();
                memoryStream.Dispose();
                memoryStream = null;
                astream.Write(deviceBytes.Length);
                astream.Write(deviceBytes);

                // Record 10 repeats the entry layout of record 7 for the files as loaded.
                // ReadDevice honors it only when asLoaded is set. It is written after record 7 so
                // that, when honored, it replaces the list record 7 built.
                astream.Write((byte)10); // save files loaded
                // Entries follow the enumeration order of the loaded-files dictionary values.
                MemoryFile[] allFileArray = device.getLoadedFiles().Values.ToArray();
                filesToPutIn = CryptoUtilities.GetFilesToWrite(allFileArray, device);
                memoryStream = new MemoryStream();
                foreach (MemoryFile memfile in filesToPutIn)
                {
                    try
                    {
                        if ((memfile.getContent() != null) && (memfile.getContent().Length > 0) &&
                           (memfile.getFullName() != null))
                        {
                            memoryStream.WriteByte(2);
                            deviceBytes = Encoding.ASCII.GetBytes(memfile.getFullName());
                            memoryStream.Write(deviceBytes, 0, deviceBytes.Length);
                            memoryStream.WriteByte(2);
                            deviceBytes = BitConverter.GetBytes(memfile.getContent().Length);
                            memoryStream.Write(deviceBytes, 0, deviceBytes.Length);
                            memoryStream.Write(memfile.getContent(), 0, memfile.getContent().Length);
                        }
                    }
                    catch
                    {
                    }
                }
                deviceBytes = memoryStream.ToArray();
                memoryStream.Dispose();
                memoryStream = null;
                astream.Write(deviceBytes.Length);
                astream.Write(deviceBytes);
                
                // Record 4 is the device infos dictionary, serialized the same way as the state in
                // record 1.
                astream.Write((byte)4); // device infos
                deviceBytes = MapUtilities.toBinary(device.getDeviceInfos().toStringDictionary());
                astream.Write(deviceBytes.Length);
                astream.Write(deviceBytes);
                // A constructor result is never null, so this branch always runs. Records 3 and 6
                // are therefore always present, and record 5 is present when a calibration echo
                // exists.
                IUsCapabilities us = new USCapabilities(device,device.getCurrentParams().getFirstTemplateWithUs());
                if (us != null)
                {
                    astream.Write((byte)3); // echo filter
                    deviceBytes = us.getEchoFilter();
                    // A missing filter becomes a zero-length payload, so the reader still receives
                    // record 3 and calls setEchoFilter with an empty array.
                    if (deviceBytes == null)
                    {
                        deviceBytes = new byte[0];
                    }
                    astream.Write(deviceBytes.Length);
                    astream.Write(deviceBytes);
                    astream.Write((byte)6); // fake echo filter
                    deviceBytes = us.getFakeEchoFilter();
                    if (deviceBytes == null)
                    {
                        deviceBytes = new byte[0];
                    }
                    astream.Write(deviceBytes.Length);
                    astream.Write(deviceBytes);
                    // Record 5 is written only for a non-empty last calibration echo, so readers
                    // cannot assume it exists.
                    if ((us.getLastCalibrationEcho() != null) && (us.getLastCalibrationEcho().Length > 0))
                    {
                        astream.Write((byte)5); // echo of the last saved calibration
                        deviceBytes = us.getLastCalibrationEcho();
                        astream.Write(deviceBytes.Length);
                        astream.Write(deviceBytes);
                    }
                }
                // param config name 
                if (!String.IsNullOrEmpty(device.getCurrentParams().getConfigName()))
                {
                    // Record 11 is the configuration name in UTF-8, unlike the ASCII used for ids
                    // and file names.
                    astream.Write((byte)11);
                    deviceBytes = Encoding.UTF8.GetBytes(device.getCurrentParams().getConfigName());
                    astream.Write(deviceBytes.Length);
                    astream.Write(deviceBytes);
                }

                // password protection state 
                astream.Write((byte)12);
                // Record 12 has a fixed length of 1 and one byte that is 1 or 0. Readers decode it
                // with BitConverter.ToBoolean, which treats any nonzero byte as true.
                astream.Write(1);
                astream.Write((byte)(device.getDeviceState().IsPasswordProtected ? 1 : 0));
                
                // Record 13 carries the crypto test file for protected devices.
                // TryGetDeviceCryptoTest scans for this record, and it is written only when the
                // test file has content.
                if ( device.getDeviceState().IsPasswordProtected)
                {
                    byte[] bytesToPut = CryptoUtilities.CreateCryptoTestFile(device).getContent();
                    if ( bytesToPut != null)
                    {
                        astream.Write((byte)13);
                        astream.Write(bytesToPut.Length);
                        astream.Write(bytesToPut);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Saves an echo capture as "yyyyMMddHHmmss.echo" in the device folder, first trimming the
        /// echoes saved today. The onceAnHour flag does not change the name here.
        /// </summary>
        public static void WriteEcho(IJIDevice device, byte[] echo, bool onceAnHour)
        {
            String dir = getDevicePath(device);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            
            try
            {
                // Only files whose name starts with today's date count. Echoes from earlier days
                // are never counted or deleted by this cleanup.
                string[] allFiles = Directory.GetFiles(dir, DateTime.Now.ToString("yyyyMMdd") + "*.echo", SearchOption.TopDirectoryOnly);
                if (allFiles != null && allFiles.Length >= 10)
                {
                    // remove the oldest
                    SortedList<String, string> sortedFiles = new SortedList<string, string>();
                    foreach (string s in allFiles)
                    {
                        // The key is the last-write time followed by the path, so the sorted order
                        // is oldest first and two files written in the same second still get
                        // distinct keys.
                        sortedFiles[File.GetLastWriteTime(s).ToString("yyyyMMddHHmmss") +s] = s;
                    }
                    // Deletes the oldest until 9 remain, leaving room for the new file. For
                    // example, 12 files lose 3, and after the write there are 10.
                    while( sortedFiles.Count >= 10)
                    {
                        File.Delete(sortedFiles.Values[0]);
                        sortedFiles.RemoveAt(0);
                    }
                }
            }catch(Exception ex)
            {
                // A cleanup failure is only logged, and the new echo is still written below.
                Console.WriteLine("BUG remove too much saved echoes : " + ex);
            }
            WriteEcho(Path.Combine(dir, fileName + ".echo"), echo);
        }
        /// <summary>
        /// BinaryWriter.Write(byte[]) writes no length prefix, so the file decompresses to exactly
        /// the echo bytes.
        /// </summary>
        public static void WriteEcho(string path, byte[] echo)
        {
            using (BinaryWriter astream = new BinaryWriter(new GZipStream(System.IO.File.Create(path), CompressionMode.Compress)))
            {
                astream.Write(echo);
            }
        }

        /// <summary>
        /// Finds the most relevant saved echo for a device. It prefers the echo saved with the
        /// loaded snapshot, then the latest echo not newer than it, then the calibration echo
        /// stored in the newest readable ".iaz". It returns null when none is found or anything
        /// throws.
        /// </summary>
        public static Doublet<System.DateTime, byte[]> ReadLastEcho(IJIDevice device)
        {
            try
            {
                string[] files = SavedFilesManager.DEFAULT.getFiles(device.getDeviceId(), "*.echo", false);
                string path = String.Empty;
                String found = String.Empty;
                String dateLimit = null;
                // A device loaded from a saved file with a known date looks first for the echo
                // saved at that exact second, for example one ending in "yyyyMMddHHmmss.echo" with
                // the load time's digits.
                if (device.isLoadedDevice() && device.getDeviceLoadedDate() != DateTime.MinValue)
                {
                    DateTime date = device.getDeviceLoadedDate();
                    dateLimit = date.ToString("yyyyMMddHHmmss") + ".echo";
                    foreach (String s in files)
                    {
                        if (s.EndsWith(dateLimit))
                        {
                            // Setting both to the same full path marks the exact match, and the
                            // test below then skips the scan.
                            path = dateLimit = s;
                            break;
                        }
                    }
                }
                // The scan runs when no exact match was found or there was no load date. In that
                // case dateLimit is null and path is empty, so they differ.
                if (path != dateLimit)
                    foreach (string currentFile in files)
                    {
                        string currentFilename = Path.GetFileName(currentFile);
                        // File names are compared, not full paths. Because echo names are
                        // fixed-width timestamps, the greatest name is the newest echo.
                        if (found.Length == 0 || found.CompareTo(currentFilename) < 0)
                        {
                            // With a load date, echoes named after "<load time>.echo" are skipped,
                            // so the pick is the latest echo at or before the snapshot.
                            if (dateLimit == null || dateLimit.CompareTo(currentFilename) >= 0)
                            {
                                path = currentFile;
                                found = Path.GetFileName(path);
                            }
                        }
                    }
                if (!String.IsNullOrEmpty(path))
                {
                    Doublet<System.DateTime, byte[]> last = ReadEcho(null, path, device);
                    // An empty echo counts as missing, and the search falls through to the
                    // snapshot files.
                    if ((last != null) && (last.Value != null) && (last.Value.Length > 0))
                    {
                        return last;
                    }
                }
                // failed, maybe no echo are saved (it was a new config).
                string[] otherFiles = SavedFilesManager.DEFAULT.getFiles(device.getDeviceId(), "*.iaz", false);
                // Snapshot names are timestamps, so an ascending sort walked from the end visits
                // the newest first.
                Array.Sort(otherFiles);
                string deviceId = device.getDeviceId();
                string originPath = device.getOriginFilePath();
                for (int j = otherFiles.Length - 1; j >= 0; j--)
                {
                    string filePath = otherFiles[j];
                    // Protected snapshots are skipped unless a stored password lets them be read
                    // without asking the user.
                    if (DeviceHasPasswordProtection(filePath, deviceId) && !CanReadHistorizedConfigWithoutPasswordPrompt(deviceId, filePath, originPath))
                    {
                        continue;
                    }
                    // Read with asLoaded set, so record 10 (files as loaded) applies.
                    IJIDevice device2 = ReadDevice(null, filePath, null, true);
                    if (device2 != null)
                    {
                        byte[] echoBytes = null;
                        IUsCapabilities us2 = new USCapabilities(device2, null);
                        if (us2 != null)
                        {
                            echoBytes = us2.getLastCalibrationEcho();
                        }
                        if (echoBytes != null)
                        {
                            // The returned date is the load time taken from the snapshot's record
                            // 0.
                            return new Doublet<DateTime, byte[]>(device2.getDeviceLoadedDate(), echoBytes);
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Reads a gzip echo and dates it from the first 14 characters of its name. An existing
        /// path is used directly. Otherwise the name is resolved inside the devicename folder,
        /// which is created if missing, with ".echo" added when absent.
        /// </summary>
        public static Doublet<System.DateTime, byte[]> ReadEcho(String devicename, String filename, IJIDevice device)
        {
            if (String.IsNullOrEmpty(filename))
                return null;
            String filePath = filename;
            if (!System.IO.File.Exists(filename))
            {
                if (String.IsNullOrEmpty(devicename))
                    return null;

                String path = getSavedSensorsDataPath();

                getNormalizedPathString(devicename);
                path = Path.Combine(path, devicename);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (!filename.EndsWith(".echo"))
                {
                    filename = filename + ".echo";
                }
                filePath = Path.Combine(path, filename);
            }
            System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
            // A missing file makes OpenRead throw, and that exception goes to the caller because
            // it is outside the try blocks.
            using (BinaryReader astream = new BinaryReader(new System.IO.Compression.GZipStream(System.IO.File.OpenRead(filePath), System.IO.Compression.CompressionMode.Decompress)))
            {
                try
                {
                    // Reads one byte at a time until ReadByte returns -1. CanRead stays true on an
                    // open stream, so the end is detected by the -1.
                    do
                    {
                        int readed;
                        if ((readed = astream.BaseStream.ReadByte()) == -1)
                        {
                            break;
                        }
                        bytes.Add((byte)readed);
                    }
                    while (astream.BaseStream.CanRead);
                }
                catch (Exception e)
                {
                    // A read error keeps the bytes read so far, and they are returned with the
                    // date below.
                    Trace.TraceInformation("ReadEcho Error 1 " + e.StackTrace);
                }
                // If the name is shorter than 14 characters, Substring throws, the catch keeps
                // this value, and the result is dated now.
                DateTime beginDate = DateTime.Now;
                try
                {
                    const string TIMESTAMP_FORMATTER = "yyyyMMddHHmmss";
                    // When the parse fails, TryParseExact sets beginDate to DateTime.MinValue
                    // instead of keeping the current time.
                    DateTime.TryParseExact(System.IO.Path.GetFileName(filename).Substring(0, TIMESTAMP_FORMATTER.Length),
                        TIMESTAMP_FORMATTER, null, DateTimeStyles.None, out beginDate);
                }
                catch
                {
                }
                return new Doublet<System.DateTime, byte[]>(beginDate, bytes.ToArray());
            }
        }
        /// <summary>
        /// Accepts any string of at least 16 characters and uses the first 16 as the id. A device
        /// folder name made of a 16-character id plus " Tank" therefore gives back just the id.
        /// Shorter input gives null.
        /// </summary>
        public static IJIDevice CreateDevice(String deviceId)
        {
            if (!String.IsNullOrEmpty(deviceId) && deviceId.Length >= 16)
            {
                return new IJIDevice(deviceId.Substring(0, 16));
            }
            return null;
        }

        /// <summary>
        /// Builds a zip in memory with stored (uncompressed) entries and Zip64 off. Explicit
        /// directory entries come first, then one entry per non-empty file. Null or empty files are
        /// left out.
        /// </summary>
        public static Byte[] createDeviceZipFromFiles(MemoryFile[] files)
        {
            MemoryStream outputStream = new MemoryStream();
            ZipOutputStream zipStream = null;
            try
            {
                zipStream = new ZipOutputStream(outputStream);
                zipStream.SetLevel(0);
                zipStream.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;

                List<String> directories = new List<string>();
                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i] != null && files[i].getContent() != null && files[i].getContent().Length != 0)
                    {
                        // CleanName strips the leading '/'. Only directory names are lower-cased,
                        // while file entries below keep their case.
                        String location = ZipEntry.CleanName(files[i].getAbsoluteName()).ToLowerInvariant();
                        int pos = 0;

                        // for each deep path from "file/path/0/1/2" to "file/path/0" creates directories.
                        do
                        {
                            // Walks up the path, for example "config/module/a.tag" adds
                            // "config/module" and then "config". A path already known stops the
                            // walk because its parents were added with it.
                            pos = location.LastIndexOf('/');
                            // pos > 0 also stops at a name with no '/', so files at the root add
                            // no directory.
                            if ((pos > 0))
                            {
                                location = location.Substring(0, pos);
                                if (directories.Contains(location))
                                    break;
                                directories.Add(location);
                            }
                        } while (pos > 0);
                    }
                }
                // Sorting puts parents before their children, for example "config" before
                // "config/module".
                directories.Sort();
                foreach (string dir in directories)
                {
                    ZipEntry entry = new ZipEntry(dir + "/");
                    entry.CompressionMethod = CompressionMethod.Stored;
                    zipStream.PutNextEntry(entry);
                    zipStream.CloseEntry();
                }


                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i] != null && files[i].getContent() != null && files[i].getContent().Length != 0)
                    {
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(files[i].getAbsoluteName()));
                        entry.DateTime = DateTime.Now;
                        entry.Size = files[i].getContent().Length;
                        entry.CompressionMethod = CompressionMethod.Stored;
                        zipStream.PutNextEntry(entry);
                        zipStream.Write(files[i].getContent(), 0, files[i].getContent().Length);
                        zipStream.CloseEntry();
                    }
                }
                // Owning the stream makes Close also close the MemoryStream. ToArray still works
                // on a closed MemoryStream.
                zipStream.IsStreamOwner = true;
                zipStream.Close();
                zipStream = null;
            }
            finally
            {
                // Reached only when an exception was thrown. The stream is closed and the
                // exception still goes to the caller.
                if (zipStream != null)
                {
                    zipStream.Close();
                }
            }
            return outputStream.ToArray();
        }

        /// <summary>
        /// Turns unpacked zip files into a device with origin SAVED_CONFIG. Without a device, one
        /// is created from the uid in the root "info" file. With testDevice, the device must accept
        /// that uid. Every encrypted file must decrypt, otherwise null is returned. The loaded date
        /// comes from the file name, then the newest file date, then the file's creation time.
        /// </summary>
        public static IJIDevice ReadDeviceFromZip(List<MemoryFile> readedZipFiles, String distantFilePath, IJIDevice device, bool testDevice)
        {
            if (readedZipFiles == null || readedZipFiles.Count == 0)
            {
                return null;
            }
            String descUid = findHardwareConfigFromFiles(readedZipFiles);
            // A uid is required whenever the device must be created or checked against it.
            if ((device == null || testDevice) && descUid == null)
            {
                return null;
            }
            if (device == null)
            {
                device = IJIDevice.createFromDescUid(descUid);
            }
            else if (testDevice && device.getDeviceState().testSensorIdString(descUid) == null)
            {
                return null;
            }
            if (device == null)
            {
                return null;
            }
            device.setOrigin(DeviceOrigin.SAVED_CONFIG);
            foreach (MemoryFile file in readedZipFiles)
            {
                string encryptedDependentId = null;
                if (file.getOrigin() == MemoryFile.Origin.Zip)
                {
                    // Files that came from a zip are decrypted with the zip's file name as an
                    // extra input besides the device id.
                    encryptedDependentId = Path.GetFileName(distantFilePath);
                }
                file.loadEncryptedContent(device.getDeviceId(), encryptedDependentId);
                // One undecryptable file makes the whole configuration unreadable.
                if (file.IsEncrypted && file.getContent() == null)
                {
                    return null;
                }
            }
            String filename;
            if ( distantFilePath == null)
            {
                filename = String.Empty;
            } else
            {
                filename = Path.GetFileNameWithoutExtension(distantFilePath);
            }
            
            DateTime loadedDate = DateTime.MinValue;
            // "m_cfg_" names carry a 12-digit time with a two-digit year, so "20" is prefixed.
            // "cfg_" names carry the full 14 digits. Both prefixes give at least 18 characters.
            if (filename.StartsWith("m_cfg_") && filename.Length >= 18)
                filename = "20" + filename.Substring(6, 12);
            else if (filename.StartsWith("cfg_") && filename.Length >= 18)
                filename = filename.Substring(4, 14);
            // Parsed with the invariant culture as local time. A name that does not match leaves
            // loadedDate at MinValue.
            if (DateTime.TryParseExact(filename, "yyyyMMddHHmmss", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeLocal, out DateTime fileTime))
                loadedDate = fileTime;
            // Falls back to the newest retrieved date among the files.
            if ( loadedDate == DateTime.MinValue)
            {
                // test files timestamps
                foreach( MemoryFile memFile in readedZipFiles)
                {
                    if ( memFile.getRetrievedDate().HasValue && loadedDate < memFile.getRetrievedDate().Value)
                        loadedDate = (DateTime)memFile.getRetrievedDate();
                }
            }
            // The last fallback is the creation time of the zip itself, so distantFilePath must
            // not be null when neither the name nor the files give a date.
            if (loadedDate == DateTime.MinValue)
                loadedDate = new FileInfo(distantFilePath).CreationTime;
            if (device != null)
                device.setLoadedParams(readedZipFiles, true, true, true);
            device.setDeviceLoaded(loadedDate, distantFilePath);
            // On crypto-capable devices, the password state is decided by whether the root file
            // "epmf.ijsz" is password-encrypted for this serial. Without that file the state is
            // left as it was.
            if ((device.getDeviceState() != null) && device.getDeviceState().SupportsCrypto)
            {
                // need password get confirm that epmf.ijsz' is encrypted with device sn
                foreach (MemoryFile epmfFile in readedZipFiles)
                {
                    if (epmfFile.getFileNameOnly() == "epmf.ijsz")
                    {
                        // detect crypt with the right sn on content
                        bool hasCryptPassword = Crypto.ContentHasPasswordEncryption(epmfFile.getEncryptedContent(), device.getDeviceId());
                        device.getDeviceState().SetPasswordProtectionState(hasCryptPassword);
                    }
                }
            }
            return device;
        }

        public static IJIDevice ReadDeviceFromZip(String filePath, IJIDevice device, bool testDevice)
        {
            return ReadDeviceFromZip(getZipContent(filePath),filePath, device, testDevice);
        }

        /// <summary>
        /// Returns the "uid" value from the root-level file named "info", treating a directory of
        /// zero or one character as root. The search stops at the first such file even when it has
        /// no uid.
        /// </summary>
        public static String findHardwareConfigFromFiles(List<MemoryFile> files)
        {
            if (files == null)
                return null;
            foreach (MemoryFile file in files)
            {
                if (String.IsNullOrEmpty(file.getDirectory()) || file.getDirectory().Length == 1)
                {
                    if (file.getFileNameOnly() == "info")
                    {
                        ConfigIniFile info = ConfigFile.getConfigFile(file.getAbsoluteName(), file.getContent()) as ConfigIniFile;
                        if (info != null && info.getParser() != null)
                        {
                            IniValue val = info.getParser().getValue("", "uid");
                            if (val != null)
                            {
                                return val.Value;
                            }
                        }
                        break;
                    }
                }
            }
            return null;
        }


        #endregion

        #region
        /// <summary>
        /// Get all files (tested as valid configuration files) from stream with path only ( eg. "config.json" or "module/compensator.tag")
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="deviceSn">not null if it is to prepare caching and lazy/container loading</param>
        /// <param name="zipName">not null if it is to prepare caching and lazy/container loading</param>
        /// <param name="origin">not null if it is to prepare caching and lazy/container loading</param>
        /// <returns></returns>
        public static List<MemoryFile> getZipContent(Stream stream, String deviceSn = null, String zipName = null, String origin = null)
        {
            // Returns null for a null stream, for any zip error, and, when caching parameters are
            // given, for an encrypted entry that cannot be decrypted. A partial list is never
            // returned.
            if (stream == null)
            {
                return null;
            }
            byte[] blockBuffer = new byte[4096];
            ZipFile zipFile = null;
            List<MemoryFile> files = new List<MemoryFile>();
            String base64Content = String.Empty;
            try
            {
                zipFile = new ZipFile(stream);
                
                foreach(ZipEntry entry in zipFile)
                {
                    if (entry.IsFile)
                    {
                        String filename = entry.Name;
                        // Entry names are made to start with '/', so "module/a.tag" becomes
                        // "/module/a.tag".
                        if (filename[0] != '/')
                        {
                            filename = '/' + filename;
                        }
                        Stream zipStream = zipFile.GetInputStream(entry);
                        using (MemoryStream writer = new MemoryStream())
                        {
                            StreamUtils.Copy(zipStream, writer, blockBuffer);
                            byte[] content = writer.ToArray();
                            // "/config.json" is held apart as text and is not included in the
                            // returned list.
                            if (filename.Equals("/config.json"))
                            {
                                base64Content = Encoding.UTF8.GetString(content);
                            }
                            else
                            {
                                String origin2 = null;
                                // With all three caching parameters present, the origin is origin
                                // + serial + zip name. Otherwise every file gets the plain Zip
                                // origin.
                                if (zipName != null && !String.IsNullOrWhiteSpace(deviceSn) && origin != null )
                                {
                                    origin2 = origin + deviceSn + zipName;
                                }
                                if ( origin2 == null) origin2 = MemoryFile.Origin.Zip;
                                MemoryFile fichier = new MemoryFile(filename, content, origin2, entry.DateTime, entry.DateTime);
                                if ( zipName != null && !String.IsNullOrWhiteSpace(deviceSn) && fichier.IsEncrypted && fichier.getContent() == null)
                                {
                                    return null;
                                }
                                files.Add(fichier);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                if (zipFile != null)
                {
                    // Owning the stream means closing the ZipFile also closes the stream the
                    // caller passed in.
                    zipFile.IsStreamOwner = true;
                    zipFile.Close();
                }
            }
            return files;
        }
        /// <summary>
        /// Get all valid files (config files) in a zip. maybe some subdirectories are ignored
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<MemoryFile> getZipContent(String path)  
        {
            // A null or missing path gives null, as does any read error.
            if (path == null || !File.Exists(path))
            {
                return null;
                
            }
            FileStream fileStreamIn = null;
            try
            {
                using (fileStreamIn = File.OpenRead(path))
                {
                    return getZipContent(fileStreamIn,null, null,null);
                }

            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Write a zip using files and their fullpath
        /// </summary>
        /// <param name="path"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public static bool writeZipContent(String path, MemoryFile[] files)
        {
            // Writes a zip to disk with stored entries and Zip64 off, named by each file's full
            // name. It returns false for bad arguments or any error. Unlike
            // createDeviceZipFromFiles, it writes files with empty content and adds no directory
            // entries.
            if (path == null || files == null || files.Length == 0)
            {
                return false;
            }

            byte[] blockBuffer = new byte[4096];
            ZipOutputStream zipStream = null;
            List<MemoryFile> fichiers = new List<MemoryFile>();
            String base64Content = String.Empty;
            try
            {
                zipStream = new ZipOutputStream(File.Create(path));
                zipStream.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;
                zipStream.SetLevel(0);
                // Owning the file stream makes the Close in finally also close the file.
                zipStream.IsStreamOwner = true;

                foreach (MemoryFile memoryFile in files)
                {
                    if (memoryFile != null && memoryFile.getContent() != null)
                    {
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(memoryFile.getFullName()));
                        // The entry date prefers the origin retrieved date, then the retrieved
                        // date, then the current time.
                        entry.DateTime = memoryFile.getOriginRetrievedDate() != null ? memoryFile.getOriginRetrievedDate().Value : (memoryFile.getRetrievedDate() != null ? memoryFile.getRetrievedDate().Value : DateTime.Now); 
                        entry.Size = memoryFile.getContent().Length;
                        entry.CompressionMethod = CompressionMethod.Stored;
                        zipStream.PutNextEntry(entry);
                        zipStream.Write(memoryFile.getContent(), 0, memoryFile.getContent().Length);
                        zipStream.CloseEntry();
                    }
                }
                // The finally block runs after this return. Closing the ZipOutputStream writes the
                // zip's central directory.
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                if (zipStream != null)
                {
                    zipStream.IsStreamOwner = true;
                    zipStream.Close();
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns null for a null device and an empty string when no files are loaded, so callers
        /// can tell the two cases apart.
        /// </summary>
        public static String getHash(IJIDevice device)
        {
            if (device == null)
            {
                return null;
            }
            Dictionary<String, MemoryFile> files = device.getLoadedFiles();
            if (files == null || files.Count == 0)
            {
                return String.Empty;
            }
            return getHash(files.Values);

        }

        /// <summary>
        /// Hashes the files with HMAC-MD5 under a one-byte zero key. For each file it hashes the
        /// lower-cased absolute name followed by the content, skipping empty files and "_nfo.ini"
        /// at the root. The result is 32 uppercase hex digits, or null on a null or empty input or
        /// an error.
        /// </summary>
        public static String getHash(IEnumerable<MemoryFile> files)
        {
            if (files == null)
            {
                return null;
            }
            List<MemoryFile> list = new List<MemoryFile>(files);
            if (list.Count == 0)
            {
                return null;
            }
            byte[] chunk = null;
            int objectCount = 0;
            try
            {
                // Sorting by MemoryFile's own ordering makes the hash independent of the order the
                // files arrived in.
                list.Sort();
                HMAC hmac = new HMACMD5(new byte[] { 0 });
                for (int i = 0; i < list.Count; i++)
                {
                    MemoryFile file = list[i];
                    if ((file.getContent() != null) && (file.getContent().Length > 0) && (file.getAbsoluteName().ToLowerInvariant() != "/_nfo.ini") && (file.getAbsoluteName().ToLowerInvariant() != "_nfo.ini"))
                    {
                        // on nom minuscule pour ne pas prendre en compte les ajouts 'maladroits'
                        chunk = Encoding.UTF8.GetBytes(file.getAbsoluteName().ToLower()); 
                        hmac.TransformBlock(chunk, 0, chunk.Length, chunk, 0);
                        chunk = file.getContent();
                        hmac.TransformBlock(chunk, 0, chunk.Length, chunk, 0);
                        objectCount++;
                    }
                }
                // When every file was skipped, no final block runs. Reading Hash then throws, and
                // the catch returns null.
                if( objectCount > 0)
                { 
                    chunk = new byte[1];
                    // One zero byte is fed as the final block, and the hash covers it.
                    hmac.TransformFinalBlock(chunk, 0, chunk.Length);
                }
                return BitConverter.ToString(hmac.Hash).Replace("-", string.Empty);
            }
            catch (Exception e)
            {
            }
            return null;

        }
        /// <summary>
        /// Read saved device (images or one per hour with backup, through config or droid), with possibility to skip files, or check files
        /// </summary>
        /// <param name="devicename"></param>
        /// <param name="filename">A file, eg.(20131124-000000.iaz)</param>
        /// <param name="device"></param>
        /// <param name="asLoaded">If true, put the param files to loaded param files list.</param>
        /// <returns></returns>
        public static IJIDevice ReadDevice(String devicename, String filename, IJIDevice device, bool asLoaded)
        {
            return ReadDevice(devicename, filename, device, asLoaded, false);
        }

        /// <summary>
        /// Reads a ".iaz" record stream into a device. Certain ".zip" names go to the zip reader
        /// instead. A missing file name is resolved as "&lt;saved
        /// path&gt;/&lt;devicename&gt;/&lt;filename&gt;.iaz". It returns null on an unknown format,
        /// an undecryptable file or any read error.
        /// </summary>
        public static IJIDevice ReadDevice(String devicename, String filename,  IJIDevice device, bool asLoaded, bool doToFiles)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return null;
            }
            if (filename.EndsWith(".zip"))
            {
                // Only zips whose name contains "m_cfg" or "cfg_" go to the zip reader. Any other
                // ".zip" is read below as a gzip record stream.
                if (filename.Contains("m_cfg") || filename.Contains("cfg_"))
                {
                    return ReadDeviceFromZip(filename, device, false);
                }
            }

            String filePath = filename;

            // The directory is created even when the file turns out not to exist, and OpenRead
            // below then throws to the caller.
            if (!System.IO.File.Exists(filename))
            {
                // build a relative path from devicename
                if (String.IsNullOrEmpty(devicename))
                    return null;
                String path = getSavedSensorsDataPath();

                getNormalizedPathString(devicename);
                path = Path.Combine(path, devicename);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                filePath = Path.Combine(path, filename+ ".iaz");
            }
            if (device == null)
            {
                // CreateDevice needs at least 16 characters. If it gives null here, record 0
                // creates the device from the id stored in the file.
                device = CreateDevice(devicename);
            }
            if (device != null)
            {
                // init() is applied before any record, so an existing device is loaded into from
                // its initial state.
                device.init();
            }
            List<MemoryFile> files = new List<MemoryFile>();
            using (BinaryReader astream = new BinaryReader(new GZipStream(System.IO.File.OpenRead(filePath), CompressionMode.Decompress)))
            {
                try
                {
                    do
                    {
                        int readed;
                        if ((readed = astream.BaseStream.ReadByte()) == -1)
                        {
                            break;
                        }
                        byte type = (byte)readed;
                        // A type above 100 or a length above 10 MiB (10,485,760 bytes) is taken as
                        // a foreign format and gives null.
                        if (type > 100)
                        {
                            return null;
                        }
                        int length = astream.ReadInt32();
                        if (length > (10 * 1024 * 1024))
                        {
                            return null;
                        }
                        // At the end of the stream ReadBytes may return fewer bytes than the
                        // length says.
                        byte[] databuffer = astream.ReadBytes(length);
                        // 0 = device, 1 = state, 2 = files, 3 = us, 4 = infos, 5 = echo, 6 = fakeecho
                        if (type == 0) // Device
                        {
                            // The id is the first 16 ASCII bytes and the load time the next 14,
                            // matching what WriteDevice writes for a 16-character id.
                            String id = ASCIIEncoding.ASCII.GetString(databuffer, 0, 16);
                            if (device == null)
                            {
                                device = CreateDevice(id);
                            }
                            device.setDeviceId(id);
                            device.setDeviceLoaded(DateTime.ParseExact(ASCIIEncoding.ASCII.GetString(databuffer, 16, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture.DateTimeFormat), filePath);
                        }
                        else if (type == 1)
                        {
                            // Records 1, 4 and 11 use the device without a null check. With no
                            // device, the exception is caught below and null is returned.
                            device.getDeviceState().fromDictionary(MapUtilities.fromBinary(databuffer));
                        }
                        else if (type == 2)
                        {
                            // Record 2 is a compact format: a 0 byte, then entries made of a type
                            // (1 to 5 selecting the struct file), one more byte and a length byte,
                            // then that many bytes. Each entry is stored including its 3-byte
                            // header. Type 2 with length 10 at pos 1 copies 13 bytes to
                            // "us.struct", and the next entry starts at pos 14.
                            if (databuffer.Length != 0)
                            {
                                if (databuffer[0] == 0)
                                {
                                    int pos = 1;
                                    bool truncated = false;
                                    // loop until all files are readed, saved as console stream value.
                                    do
                                    {
                                        String filepath = null;
                                        var filetype = databuffer[pos];
                                        switch (filetype)
                                        {
                                            case 1:
                                                filepath = "device.struct";
                                                break;
                                            case 2:
                                                filepath = "us.struct";
                                                break;
                                            case 3:
                                                filepath = "calc.struct";
                                                break;
                                            case 4:
                                                filepath = "alarm.struct";
                                                break;
                                            case 5:
                                                filepath = "cap.struct";
                                                break;
                                        }
                                        if (filepath == null)
                                        {
                                            // An unknown entry type ends the record, and the
                                            // entries read so far are kept.
                                            break;
                                        }
                                        int filelength = databuffer[pos + 2];
                                        // An entry running past the buffer discards every file
                                        // from this record.
                                        if (databuffer.Length < (filelength + pos + 3))
                                        {
                                            truncated = true;
                                            break;
                                        }
                                        byte[] pis = new byte[filelength + 3];
                                        Array.Copy(databuffer, pos, pis, 0, pis.Length);
                                        files.Add(new MemoryFile(filepath, pis, device.getDeviceId()));
                                        pos = pos + 3 + filelength;
                                    }
                                    while ((pos + 3) < databuffer.Length);
                                    if (truncated)
                                    {
                                        files.Clear();
                                    }
                                }
                            }
                        }
                        else if (type == 3)
                        {
                            if (device != null)
                            {
                                IUsCapabilities us = new USCapabilities(device, null);
                                if (us != null)
                                {
                                    us.setEchoFilter(databuffer);
                                }
                            }
                        }
                        else if (type == 4)
                        {
                            device.getDeviceInfos().fromDictionary(MapUtilities.fromBinary(databuffer), false);
                        }
                        else if (type == 5) // echo derniere calibration enregistree
                        {
                            if (device != null)
                            {
                                IUsCapabilities us = new USCapabilities(device, null);
                                if (us != null)
                                {
                                    us.setLastCalibrationEcho(databuffer);
                                }
                            }

                        }
                        else if (type == 6) // fake echo pour les historiques
                        {
                            if (device != null)
                            {
                                IUsCapabilities us = new USCapabilities(device, null);
                                if (us != null)
                                {
                                    us.setFakeEchoFilter(databuffer);
                                }
                            }

                        }
                        else if (type == 7 && device != null) // config des fichiers sauves
                        {
                            // A buffer shorter than 4 bytes, or one with byte 3 equal to 1, is
                            // read as a MapUtilities map of name to UTF-8 text. Otherwise it is
                            // the marker format written by WriteDevice.
                            if ((databuffer.Length < 4) || (databuffer[3] == 1))
                            {

                                foreach (KeyValuePair<string, string> el in MapUtilities.fromBinary(databuffer))
                                {
                                    files.Add(new MemoryFile(el.Key, Encoding.UTF8.GetBytes(el.Value)));
                                }
                            }
                            else
                            {
                                // The first 0x02 opens a name and the next closes it, followed by
                                // a 4-byte length and the content. Bytes 02 2F 61 02 03 00 00 00 x
                                // y z give "/a" with 3 bytes, and i jumps to 10, so content bytes
                                // equal to 0x02 are never taken as markers.
                                int startMarker = -1;
                                for (int i = 0; i < databuffer.Length; i++)
                                {
                                    if (databuffer[i] != 0x02)
                                        continue;
                                    if (startMarker < 0)
                                    {
                                        startMarker = i;
                                        continue;
                                    }
                                    string fullPathFilename = System.Text.Encoding.ASCII.GetString(databuffer, startMarker + 1, i - startMarker - 1);
                                    startMarker = -1;
                                    int fileLength = System.BitConverter.ToInt32(databuffer, i + 1);
                                    // An entry whose length runs past the buffer is skipped, and
                                    // scanning resumes right after its closing marker.
                                    if (length <= 0 || i + 1 + 4 + fileLength > databuffer.Length)
                                        continue;
                                    byte[] fileContent = new byte[fileLength];
                                    Array.Copy(databuffer, i + 5, fileContent, 0, fileLength);
                                    // The origin combines the device id and the snapshot file
                                    // name, which lets encrypted content be decrypted for this
                                    // device.
                                    MemoryFile memFileContent = new MemoryFile(fullPathFilename, fileContent, MemoryFile.Origin.Config + device.getDeviceId() + Path.GetFileName(filename));
                                    if (memFileContent.IsEncrypted && memFileContent.getContent() == null)
                                    {
                                        return null; // can't test crypted content in historize folder
                                    }
                                    files.Add(memFileContent);
                                    i = i + fileLength + 4;
                                }
                            }
                        }
                        else if (type == 8) // set of value in device param
                        {
                            // Record 8 writes values directly into the current parameters instead
                            // of the file list.
                            MapUtilities.setValues(MapUtilities.fromBinary(databuffer), device.getCurrentParams(), null);
                        } 
                        else if (type == 10 && asLoaded) // config des fichiers sauves non modifies
                        {
                            files.Clear();
                            int startMarker = -1;
                            for (int i = 0; i < databuffer.Length; i++)
                            {
                                if (databuffer[i] != 0x02)
                                    continue;
                                if (startMarker < 0)
                                {
                                    startMarker = i;
                                    continue;
                                }
                                string fullPathFilename = System.Text.Encoding.ASCII.GetString(databuffer, startMarker + 1, i - startMarker - 1);
                                startMarker = -1;
                                int fileLength = System.BitConverter.ToInt32(databuffer, i + 1);
                                if (length <= 0 || i + 1 + 4 + fileLength > databuffer.Length)
                                    continue;
                                byte[] fileContent = new byte[fileLength];
                                Array.Copy(databuffer, i + 5, fileContent, 0, fileLength);

                                MemoryFile memFileContent = new MemoryFile(fullPathFilename, fileContent, MemoryFile.Origin.Config + device.getDeviceId() + Path.GetFileName(filename));
                                if ( memFileContent.IsEncrypted && memFileContent.getContent() == null)
                                {
                                    return null; // can't test crypted content in historize folder
                                }

                                files.Add(memFileContent);
                                i = i + fileLength + 4;
                            }
                        }else if( type == 11) // config name
                        {
                            String cfgname = Encoding.UTF8.GetString(databuffer);
                            // The name goes to both loaded and current parameters, so the two
                            // start out equal.
                            device.getLoadedParams().setConfigName(cfgname);
                            device.getCurrentParams().setConfigName(cfgname);
                        }
                        else if( type == 12 && device != null && device.getDeviceState()!= null && device.getDeviceState().SupportsCrypto)// dernier, information de encryptage si connu (connu sur dernier fichier)
                        {
                            device.getDeviceState().SetPasswordProtectionState(BitConverter.ToBoolean(databuffer, 0));
                        }
                    }
                    while (astream.BaseStream.CanRead);
                    // The file list is applied once, after every record, so records 7 and 10 have
                    // settled it.
                    if (files != null && device != null)
                    {
                        device.setLoadedParams(files, true, true, doToFiles);
                    }
                }
                catch (Exception e)
                {
                    // After an error, a device passed in by the caller keeps whatever records were
                    // applied before the failure.
                    Trace.TraceInformation("ReadSensor Error 1 " + e.StackTrace);
                    return null;
                }
                return device;
            }
        }
        /// <summary>
        /// True when a password is stored under the key derived from device id and config path.
        /// Otherwise true only when the config is the device's own origin file (full paths compared
        /// ignoring case) and a password is stored for the device id.
        /// </summary>
        private static bool CanReadHistorizedConfigWithoutPasswordPrompt(String deviceId, String configPath, String originPath)
        {
            if (String.IsNullOrEmpty(deviceId) || String.IsNullOrEmpty(configPath))
            {
                return false;
            }
            String passwordManagerKey = com.zalrenex.Encryption.Crypto.GetPasswordManagerKey(deviceId, configPath);
            if (passwordManagerKey != null && DevicePasswordManager.IsPasswordSet(passwordManagerKey))
            {
                return true;
            }
            if (String.IsNullOrEmpty(originPath))
            {
                return false;
            }
            try
            {
                // Path.GetFullPath throws on malformed paths, and that case counts as not
                // readable.
                if (!String.Equals(Path.GetFullPath(configPath), Path.GetFullPath(originPath), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reaching here means the config is the file the device was loaded from, so a password
            // stored under the bare device id also suffices.
            return DevicePasswordManager.IsPasswordSet(deviceId) || (passwordManagerKey != null && DevicePasswordManager.IsPasswordSet(passwordManagerKey));
        }
        public static bool DeviceHasPasswordProtection(string filepath, string deviceSn)
        {
            // The path is lower-cased before the existence check and the cache lookup, so the
            // cache key ignores case.
            filepath = filepath.ToLower();
            if (!String.IsNullOrEmpty(filepath) && (filepath.EndsWith(".iaz") || filepath.EndsWith(".zip")) && File.Exists(filepath))
            {
                // might be device saved file or m_uploaded zip, don't parse all to head byte check
                bool password;
                if (_passwordProtectionCache.TryGetValue(filepath, out password))
                {
                    return password;
                }
                // For zips only the root entry named exactly "epmf.ijsz" is checked. A zip without
                // it, or one that fails to open, is cached as unprotected.
                if (filepath.EndsWith(".zip"))
                {
                    try
                    {
                        using (FileStream fileStreamIn = File.OpenRead(filepath))
                        {
                            using (ZipFile zipFile = new ZipFile(fileStreamIn))
                            {
                                foreach (ZipEntry entry in zipFile)
                                {
                                    if (entry.IsFile)
                                    {
                                        if (entry.Name == "epmf.ijsz")
                                        {
                                            Stream zipStream = zipFile.GetInputStream(entry);
                                            using (MemoryStream writer = new MemoryStream())
                                            {
                                                zipStream.CopyTo(writer);
                                                zipStream.Dispose();
                                                bool passwordEncrypted = com.zalrenex.Encryption.Crypto.ContentHasPasswordEncryption(writer.ToArray(), deviceSn);
                                                _passwordProtectionCache[filepath] = passwordEncrypted;
                                                return passwordEncrypted;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        _passwordProtectionCache[filepath] = false;
                        return false;
                    }
                    _passwordProtectionCache[filepath] = false;
                    return false;
                }
                // For ".iaz" files the stream is walked only as far as record 12.
                using (BinaryReader astream = new BinaryReader(new GZipStream(File.OpenRead(filepath), CompressionMode.Decompress)))
                {
                    try
                    {
                        do
                        {
                            int readed;
                            if ((readed = astream.BaseStream.ReadByte()) == -1)
                            {
                                break;
                            }
                            byte type = (byte)readed;
                            if (type > 100)
                            {
                                // Foreign-looking headers return false without caching, so the
                                // next call reads the file again.
                                return false;
                            }
                            int length = astream.ReadInt32();
                            if (length > (10 * 1024 * 1024))
                            {
                                return false;
                            }
                            byte[] databuffer = astream.ReadBytes(length);
                            // 0 = device, 1 = state, 2 = files, 3 = us, 4 = infos, 5 = echo, 6 = fakeecho
                            if (type == 12)
                            {
                                // Any nonzero byte counts as protected.
                                bool r = BitConverter.ToBoolean(databuffer,0);
                                _passwordProtectionCache[filepath] = r;
                                return r;
                            }
                        }
                        while (astream.BaseStream.CanRead);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Read device password protection error" + e.StackTrace);
                        _passwordProtectionCache[filepath] = false;
                        return false;
                    }
                }
                // A snapshot without record 12 is cached as unprotected.
                _passwordProtectionCache[filepath] = false;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Return true if one crypto test file was found in the device history file.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="cryptoTestBytes"></param>
        /// <returns></returns>
        public static bool TryGetDeviceCryptoTest(string filepath, out byte[] cryptoTestBytes)
        {
            cryptoTestBytes = null;
            // Unlike DeviceHasPasswordProtection, the ".iaz" suffix check here is case-sensitive
            // and nothing is cached.
            if (String.IsNullOrEmpty(filepath) || !filepath.EndsWith(".iaz") || !File.Exists(filepath))
            {
                return false;
            }
            using (BinaryReader astream = new BinaryReader(new GZipStream(File.OpenRead(filepath), CompressionMode.Decompress)))
            {
                try
                {
                    do
                    {
                        int readed;
                        if ((readed = astream.BaseStream.ReadByte()) == -1)
                        {
                            break;
                        }
                        byte type = (byte)readed;
                        if (type > 100)
                        {
                            return false;
                        }
                        int length = astream.ReadInt32();
                        if (length > (10 * 1024 * 1024))
                        {
                            return false;
                        }
                        byte[] databuffer = astream.ReadBytes(length);
                        // 0 = device, 1 = state, 2 = files, 3 = us, 4 = infos, 5 = echo, 6 = fakeecho
                        if (type == 13)
                        {
                            cryptoTestBytes = databuffer;
                            return true;
                        }
                    }
                    while (astream.BaseStream.CanRead);
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("Read device crypto test error" + e.StackTrace);
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Merges state, infos and current parameters into one dictionary, with keys prefixed
        /// "state.", "infos." and "params." so the groups cannot overwrite one another. Any
        /// exception gives null.
        /// </summary>
        public static Dictionary<String, String> getDeviceInformations(IJIDevice device)
        {
            if (device == null)
            {
                return null;
            }
            try
            {
                Dictionary<String, String> infos =
                    MapUtilities.getValuesAsString(null, device.getDeviceState(), null, false, "state.");
                foreach (KeyValuePair<String, String> entry in MapUtilities.getValuesAsString(null, device.getDeviceInfos(), null, false, "infos."))
                {
                    infos[entry.Key] = entry.Value;
                }
                foreach (KeyValuePair<String, String> entry in MapUtilities.getValuesAsString(null, device.getCurrentParams(), null, false, "params."))
                {
                    infos[entry.Key] = entry.Value;
                }
                return infos;
            }
            catch
            {
            }
            return null;
        }
        public static IJIDevice ReadCfgFile(String deviceId, String filePath, IJIDevice device)
        {
            // A null device is replaced by CreateDevice(deviceId), which gives null for ids under
            // 16 characters.
            if (device == null)
            {
                device = CreateDevice(deviceId);
            }
            File.ReadAllBytes(filePath);
            return device;

        }
        /// <summary>
        /// Trims the input and replaces every character other than ASCII letters and digits, '-',
        /// '.' and the listed accents with '_', keeping the length. "Tank #2/A" becomes
        /// "Tank__2_A", and null gives an empty string.
        /// </summary>
        public static string getNormalizedPathString(string path)
        {
            if (path == null)
            {
                return string.Empty;
            }
            path = path.Trim();
            char[] chars = new char[path.Length];
            for (int i = 0; i < path.Length; i++)
            {
                char c = path[i];
                if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '-' || c == '.' || UNICODE_ACCENTS.IndexOf(c) >= 0) // rendre fonctionnelle la recherche brute
                {
                    chars[i] = c;
                }
                else
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }


        /// <summary>
        /// Two paths are equal when their prepared forms match exactly, and GetHashCode hashes the
        /// same form, so the two stay consistent.
        /// </summary>
        public class ComparePathClass : IEqualityComparer<String>
        {
            /// <summary>
            /// Lower-cases the path, forces a leading '/', maps "/system.old/" to "/system/", and
            /// then maps a "/system/_crontab" prefix to "/system/crontab". "System.old/_Crontab.d"
            /// ends as "/system/crontab.d". Null or empty input is returned unchanged.
            /// </summary>
            public String prepareToCompare( String s)
            {
                if ( s == null || s.Length == 0)
                {
                    return s;
                }
                String s2 = s.ToLowerInvariant();

                if (s2[0] != '/') s2 = '/'+s2; // force un '/' devant le fichier

                if (s2.StartsWith("/system.old/"))
                {
                    s2 = "/system/" + s2.Substring("/system.old/".Length);
                }
                if (s2.StartsWith("/system/_crontab"))
                {
                    s2 = "/system/crontab" + s2.Substring("/system/_crontab".Length);
                }
                return s2;
            }

            /// <summary>
            /// With newListOrNull null, the strings in old are normalized in place. Otherwise
            /// normalized copies are appended and old is left unchanged.
            /// </summary>
            public void add(List<string> old, List<String> newListOrNull)
            {
                if (old == null)
                {
                    return;
                }
                for ( int i = 0; i < old.Count; i++)
                {
                    if (newListOrNull != null)
                    {
                        newListOrNull.Add(prepareToCompare(old[i]));
                    } else
                    {
                        old[i] = prepareToCompare(old[i]);
                    }
                }
            }
            /// <summary>
            /// A call passing a List as the first argument picks the List overload above. This
            /// overload does nothing when newList is null.
            /// </summary>
            public void add(IEnumerable<string> old, List<String> newList)
            {
                if (old == null || newList == null)
                {
                    return;
                }
                foreach( string s in old)
                {
                        newList.Add(prepareToCompare(s));
                }
            }

            /// <summary>
            /// Two nulls are equal, and a null never equals a non-null path.
            /// </summary>
            public bool Equals(string x, string y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                String key1=prepareToCompare(x);
                String key2=prepareToCompare(y);
                return String.Equals(key1, key2);
            }

            public int GetHashCode(string obj)
            {
                if ( obj == null)
                {
                    return 0;
                }
                return prepareToCompare(obj).GetHashCode();
            }

        }

        #region zip/unzip folder management

        /// <summary>
        /// Save sensors as zip, it must contain "home" root folder, minus temporary folders, and some icoms kind like rndis.
        /// </summary>
        /// <returns></returns>
        public static void SaveAsZip(object path)
        {
            // A non-string argument becomes null through 'as' and is passed on, and the boolean
            // result is discarded.
            SaveAsZip(path as String);
        }
        public static bool SaveAsZip(String path)
        {
            try
            {
                FastZip zip = new FastZip();
                // Recurses through the whole saved-sensors tree with no file filter. Any failure
                // returns false.
                zip.CreateZip(path, getSavedSensorsDataPath(), true, null);
                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }
        public static void LoadAsZip(object path)
        {
            // A non-string argument becomes null through 'as', and the boolean result is
            // discarded.
            LoadAsZip(path as String);
        }
        public static bool LoadAsZip(String path)
        {
            try { 
                FastZip zip = new FastZip();
                // After extraction, every folder now in the saved-sensors path, not just the
                // restored ones, is announced to SavedFilesManager. Any exception, including one
                // from the notification loop, gives false.
                zip.ExtractZip(path, getSavedSensorsDataPath(), null);
                // the saved list learns of the restored device folders
                foreach (string dir in Directory.GetDirectories(getSavedSensorsDataPath()))
                    SavedFilesManager.DEFAULT.onSomethingSaved(SavedFilesManager.DEFAULT.findByPath(dir).getDeviceSn(), null);
                return true;
            }
            catch
            {
            }
            return false;
        }
        #endregion
    }


}
