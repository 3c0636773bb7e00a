/*
 * Works out which configuration files must be written to a device by comparing files generated
 * from a parameter set with files previously read from it. The IDeviceParams constructor captures
 * the generated files and, from the templated file infos, builds three lookups: files always sent,
 * files sent only alongside other changes, and path patterns counted as already found.
 * getChangedFiles pairs each new file with an old one by name and decides on encryption, CRC and
 * content differences. It then adds empty files for old ones left unmatched. Paths in these
 * lookups are compared lower-cased.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.config;
using com.zalrenex.parser;
using com.zalrenex.Encryption;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.model
{
    public class DeviceParamsFilesWithInfo
    {

        public MemoryFile[] files;

        /// <summary>
        /// Prepared path patterns of old files already accounted for; getChangedFiles emits an
        /// empty file for any old file not listed. It also grows during getChangedFiles, so a
        /// second call on the same instance sees entries from the first.
        /// </summary>
        public List<String> loadedFind = new List<string>();
        public List<String> forceSend = new List<string>();
        /// <summary>
        /// Maps a lower-cased path to a level; changes to these files alone do not justify a send.
        /// </summary>
        public Dictionary<string, int> writeOnlyOnchangesFiles = new Dictionary<string, int>();

        protected bool _paramsFromPartialSend;

        public DeviceParamsFilesWithInfo(IDeviceParams deviceParams)
        {
            _paramsFromPartialSend = deviceParams.isFromPartialSend();
            files = deviceParams.toFiles();
            updateInfos(deviceParams.getTemplatedParams().getUsedFileInfos());
        }

        /// <summary>
        /// For each file info, reads the context's _n value as an index (0 when absent) to resolve
        /// the real output name. A file falls into one category, checked in order: force send,
        /// write-only-on-other-change with its level, or declared create paths added to loadedFind.
        /// </summary>
        protected void updateInfos(List<KeyValuePair<IContext, IFileInfos>> lfi)
        {
            // Set before the loop so the config file counts as a dependent-only change even
            // without file infos; a later info for the same path may overwrite its level.
            writeOnlyOnchangesFiles["/sys.ijsz"] = 1;
            if (lfi != null)
            {
                foreach (KeyValuePair<IContext, IFileInfos> pv in lfi)
                {
                    ValueElement v = pv.Key.getValue("_n");
                    int n = 0;
                    if (v != null && v.hasDoubleValue(null))
                        n = (int)v.getDoubleValue(null);
                    if (pv.Value != null && pv.Value.hasForceSend() && pv.Value.getForceSend(pv.Key))
                    {
                        forceSend.Add(pv.Value.getRealOutputName(n).ToLowerInvariant());
                    }
                    else if (pv.Value != null && pv.Value.getWriteOnlyOnOtherChange() > 0)
                    {
                        writeOnlyOnchangesFiles[pv.Value.getRealOutputName(n).ToLowerInvariant()] = pv.Value.getWriteOnlyOnOtherChange();
                    }
                    else if (loadedFind != null && pv.Value != null && pv.Value.getCreate() != null && pv.Value.getCreate().Length>0)
                    {
                        if (n > 0)
                        {
                            var ipv = new string[pv.Value.getCreate().Length];
                            for (int i = 0; i < ipv.Length; i++)
                            {
                                // Example: create path "a{_n}" with n 3 becomes "a3".
                                ipv[i] = pv.Value.getCreate()[i].Replace("{_n}", n.ToString());
                            }
                            DeviceUtilities.ComparePath.add(ipv, loadedFind);
                        }
                        else
                            DeviceUtilities.ComparePath.add(pv.Value.getCreate(), loadedFind);
                    }
                }
            }

        }

        /// <summary>
        /// Leaves all three lookups empty because updateInfos is not run, so no file gets
        /// force-send or dependent-only treatment and the partial-send flag stays false.
        /// </summary>
        public DeviceParamsFilesWithInfo(MemoryFile[] files)
        {
            this.files = files;
        }

        /// <summary>
        /// Returns the files to write, or an empty array when every counted change is to a
        /// dependent-only file and the params are not from a partial send. Each new file is matched
        /// against old files by absolute name, with old names passed through DEVUT.fileNameToOn
        /// first.
        /// </summary>
        public MemoryFile[] getChangedFiles(IEnumerable<MemoryFile> oldFiles, IJIDevice device)
        {
            if (oldFiles == null) oldFiles = new List<MemoryFile>();

            int numWriteOnlyOnchangesFilesInChanges = 0;

            List<MemoryFile> mfs = new List<MemoryFile>();
            foreach (var f in files)
            {
                var foundOne = false;
                foreach (var oldFile in oldFiles)
                {
                    var newFileName = f.getAbsoluteName();
                    var oldFileName = DEVUT.fileNameToOn(oldFile.getAbsoluteName());
                    string oldFileNameSwitched = null;

                    var checkOldFileNameSwitched = false;
                    // Crontab names may toggle an underscore prefix, so the alternate name is also
                    // accepted: "/system/_crontab1" gives "/system/crontab1", and
                    // "/system/crontab1" gives "/system/_crontab1".
                    if (newFileName.Contains("crontab"))
                    {
                        checkOldFileNameSwitched = true;
                        int cronIdx = newFileName.IndexOf("_crontab");
                        if (cronIdx >= 0)
                            oldFileNameSwitched = newFileName.Substring(0, cronIdx) + newFileName.Substring(cronIdx + 1);
                        else
                        {
                            cronIdx = newFileName.IndexOf("crontab");
                            oldFileNameSwitched = newFileName.Substring(0, cronIdx) + "_" + newFileName.Substring(cronIdx);
                        }
                    }

                    if (string.Equals(newFileName, oldFileName, StringComparison.InvariantCultureIgnoreCase) ||
                        (oldFileNameSwitched != null && string.Equals(oldFileNameSwitched, oldFileName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        foundOne = true;

                        bool encryptionChanged = false;
                        // On crypto-capable devices, a file whose encryption need differs from the
                        // old file's encryption parameters is sent regardless of content.
                        if (device.getDeviceState().SupportsCrypto)
                        {
                            if (
                                (CryptoUtilities.FileNeedsEncryption(f) && !oldFile.HasEncryptionParameters()) ||
                                (oldFile.HasEncryptionParameters() && !CryptoUtilities.FileNeedsEncryption(f)
                                )
                            )
                            {
                                mfs.Add(f);
                                encryptionChanged = true;
                            }
                        }
                        // Non-crontab files always reach the content check. A crontab reaches it
                        // only if either side has a retrieved CRC, the parsed cron entries differ,
                        // or it is force-sent, so formatting differences the parser ignores do not
                        // cause a send.
                        if (!encryptionChanged && (!checkOldFileNameSwitched || f.hasRetrievedCRC32() || oldFile.hasRetrievedCRC32() || isCronDifferent(f.getContent(), oldFile.getContent()) || forceSend.Contains(newFileName.ToLowerInvariant())))
                        {
                            // Force-sent files are emitted even when content is equal.
                            if (forceSend.Contains(newFileName.ToLowerInvariant()) || !MemoryFile.ContentEquals(f, oldFile))
                            {
                                // Counts changes that alone do not justify a send; either the new
                                // name or the underscore-toggled name may be registered.
                                if (writeOnlyOnchangesFiles.ContainsKey(newFileName.ToLowerInvariant()) || (oldFileNameSwitched != null && writeOnlyOnchangesFiles.ContainsKey(oldFileNameSwitched.ToLowerInvariant())))
                                {
                                    numWriteOnlyOnchangesFilesInChanges++;
                                }
                                mfs.Add(f);
                            }
                        }
                        // Marks the old file as matched so the deletion pass skips it.
                        loadedFind.Add(DeviceUtilities.ComparePath.prepareToCompare(oldFile.getAbsoluteName()));
                        break;
                    }
                }

                // Unmatched new files are sent only if they have content, and count as
                // dependent-only only when their level is below 2.
                if (!foundOne && (f.getContent() != null && f.getContent().Length > 0))
                {
                    int wol;
                    if (writeOnlyOnchangesFiles.TryGetValue(f.getAbsoluteName().ToLowerInvariant(), out wol) && wol < 2)
                        numWriteOnlyOnchangesFilesInChanges++;
                    mfs.Add(f);
                }
            }

            if (oldFiles != null)
            {
                // Deletion pass: an unmatched old file with content or a retrieved CRC is emitted
                // as an empty file under its fileNameToOn name.
                foreach (var oldFile in oldFiles)
                {
                    var oldFileName = DeviceUtilities.ComparePath.prepareToCompare(oldFile.getAbsoluteName());

                    if ((oldFile.getContent() != null && oldFile.getContent().Length > 0) || oldFile.hasRetrievedCRC32())
                    {
                        if (!this.loadedFind.Contains(oldFileName))
                        {
                            string oldFileNameOn = DEVUT.fileNameToOn(oldFile.getAbsoluteName());
                            mfs.Add(new MemoryFile(oldFileNameOn, new byte[0]));
                        }
                    }
                }
            }

            // Example: if the only change is /sys.ijsz, both counts are 1 and nothing is sent. One
            // more ordinary change makes 2 > 1, and everything is sent, including /sys.ijsz.
            // Deletions and encryption changes add to the list but not to the counter.
            if (mfs.Count <= numWriteOnlyOnchangesFilesInChanges && !_paramsFromPartialSend)
                return new MemoryFile[0];

            return mfs.ToArray();
        }

        /// <summary>
        /// Returns true when exactly one side is null and false when both are; otherwise compares
        /// the cron files parsed with the 8-bit encoding.
        /// </summary>
        public bool isCronDifferent(byte[] bs1, byte[] bs2)
        {
            if ((bs1 != null) != (bs2 != null))
                return true;

            if (bs1 == null)
                return false;

            var cron1 = CronParser.ReadCronFile(bs1, StringUtilities.get8BitEncoding());
            var cron2 = CronParser.ReadCronFile(bs2, StringUtilities.get8BitEncoding());

            return !CronParser.Equals(cron1, cron2);
        }

    }
}
