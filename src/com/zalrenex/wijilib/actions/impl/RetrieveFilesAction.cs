/*
 * Downloads a set of files from the device into memory and returns them as MemoryFile objects.
 * First it builds the list of device paths: data-directory files that match the requested data
 * types, an optional diagnostic file, expanded wildcard patterns, and plain names. Paths already
 * held in the shared GetFileAction.filesCache are served from that cache instead of being
 * downloaded. In incremental mode, files the saver already holds are also skipped, and downloads
 * are batched through IncrementalDataRetrievalHelper, whose BeginRetrieval/EndRetrieval session
 * wraps the download loop. A nested deleter lets the helper later delete device files through this
 * action's connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.binary;

namespace com.zalrenex.wijilib.actions.impl
{
    public class RetrieveFilesAction : BaseFileAction
    {
        private RetrieveFiles _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (RetrieveFiles)parameters;
        }

        public override object internalRun()
        {
            List<MemoryFile> resultFiles = new List<MemoryFile>();
            string[] _toRetrieve = _parameters.FilesToRetrieve;
            List<string> _out = null;
            // Keys ignore case, so a name reported in one case is still found when looked up in
            // another.
            Dictionary<string, int> fileSizesByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            DeviceState ds = GetSensorState(true, true, false, false, true, false, true);

            if (_parameters.IsRetrieveWildcard || _parameters.DataFilesTypeInfos != null)
            {
                StartStep("Getting files list");
                if (_parameters.DataFilesTypeInfos != null)
                {
                    // Lists the data directory from the device and keeps only names that the
                    // current language accepts for the requested DataFilesTypeInfos.
                    DirStruct dataDir = GetDir(true, getCurrentLanguage().getDataDirectory(_sensorName));
                    if (_out == null)
                    {
                        _out = new List<string>();
                    }
                    FileStruct[] dataFiles = dataDir.getFiles().ToArray();
                    foreach (FileStruct file in dataFiles)
                    {
                        if (getCurrentLanguage().isCorrectDataFile(_sensorName, file.getName(), _parameters.DataFilesTypeInfos))
                        {
                            _out.Add(file.getName());
                            rememberFileSize(fileSizesByName, file.getName(), file.getSize());
                        }
                    }

                    // The diagnostic file is requested only while the sensor reports that it is
                    // recording and the language defines a file-get command.
                    if (_parameters.RetrieveDiagnostic && ds.InnerState is IBaseSensorState && ((IBaseSensorState)ds.InnerState).IsRecording
                        && getCurrentLanguage().getCommand(Commands.FileGet) != null)
                    {
                        string dst = @"DIAG~0.CSV";
                        // Without a data directory the bare name is used; otherwise it is joined
                        // under that directory.
                        if (!string.IsNullOrEmpty(getCurrentLanguage().getDataDirectory(_sensorName)))
                        {
                            dst = System.IO.Path.Combine(getCurrentLanguage().getDataDirectory(_sensorName), dst);
                        }

                        // Probes the file with a file-get command. The two error texts are the
                        // replies it watches for, and message number 0 means neither appeared, so
                        // the file is added to the list.
                        CommandResult res = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.FileGet, dst),
                            1500, true, new string[] { getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand),
                                getCurrentLanguage().getError(ErrorsMessages.Arguments) });
                        if (res.MessageNumber == 0)
                        {
                            _out.Add(dst);
                        }
                    }
                }

                bool isEmpty = true;
                if (_toRetrieve != null && _toRetrieve.Length != 0)
                {
                    for (int i = 0; i < _toRetrieve.Length; i++)
                    {
                        // An entry containing '*' or '?' is a pattern to expand; any other entry
                        // is taken as a literal name.
                        if (_toRetrieve[i].IndexOf('*') >= 0 || _toRetrieve[i].IndexOf('?') >= 0)
                        {
                            if (_out == null)
                            {
                                _out = new List<string>();
                            }
                            if (!isEmpty)
                            {
                                for (int j = 0; j < i; j++)
                                {
                                    _out.Add(_toRetrieve[j]);
                                }
                            }
                            isEmpty = true;
                            DirStruct dataDir;
                            // When the language supports wildcards, the device expands the pattern
                            // itself; otherwise the directory is listed and matched locally.
                            if (getCurrentLanguage().canUseWildCard())
                            {
                                string filePath = System.IO.Path.GetDirectoryName(_parameters.getFileNames()[i]);
                                dataDir = GetDir(true, _parameters.getFileNames()[i]);

                                FileStruct[] filesStruct = dataDir.getFiles().ToArray();
                                for (int k = 0; k < filesStruct.Length; k++)
                                {
                                    string fileName = filesStruct[k].getName();
                                    // Bare names from the device are joined to the pattern's
                                    // directory. For example, the pattern "LOG\*.TXT" with a
                                    // returned entry "A.TXT" gives "LOG\A.TXT". Names that already
                                    // contain a directory are kept as they are.
                                    if (System.IO.Path.GetFileName(fileName) == fileName)
                                    {
                                        fileName = System.IO.Path.Combine(filePath, filesStruct[k].getName());
                                    }
                                    _out.Add(fileName);
                                    rememberFileSize(fileSizesByName, fileName, filesStruct[k].getSize());
                                }
                            }
                            else
                            {
                                string path = System.IO.Path.GetDirectoryName(_parameters.getFileNames()[i]);
                                string expected = System.IO.Path.GetFileName(_parameters.getFileNames()[i]);

                                if (!string.IsNullOrEmpty(path))
                                {
                                    dataDir = GetDir(true, path);
                                }
                                else
                                {
                                    // A pattern with no directory part lists the default
                                    // directory.
                                    dataDir = GetDir(true);
                                }

                                foreach (FileStruct file in dataDir.getFiles())
                                {
                                    string append = string.IsNullOrEmpty(path) ? file.getName() : System.IO.Path.Combine(path, file.getName());

                                    // "*.*" takes every listed file without calling the matcher;
                                    // any other pattern is checked with CompareWWc.
                                    if (expected == "*.*")
                                    {
                                        _out.Add(append);
                                        rememberFileSize(fileSizesByName, append, file.getSize());
                                    }
                                    else if (StringUtilities.CompareWWc(file.getName(), expected, true))
                                    {
                                        _out.Add(append);
                                        rememberFileSize(fileSizesByName, append, file.getSize());
                                    }
                                }
                            }

                        }
                        else
                        {
                            if (isEmpty)
                            {
                                if (_out == null)
                                {
                                    _out = new List<string>();
                                }
                                // The literal name is taken from getFileNames at the same index,
                                // not from FilesToRetrieve.
                                _out.Add(_parameters.getFileNames()[i]);
                            }
                        }
                    }
                }
            }

            if (_out != null)
            {
                // Once any listing or expansion has run, its result replaces the requested names
                // completely.
                _toRetrieve = _out.ToArray();
            } // end if

            if (GetFileAction.filesCache.Count > 0)
            {
                _out = new List<string>(_toRetrieve);
                for (int i = 0; i < _out.Count; i++)
                {
                    KeyValuePair<DateTime, MemoryFile> cached;
                    // A cache hit is moved into the results and removed from the download list.
                    // The index is decremented so the element shifted into slot i is checked next.
                    if (GetFileAction.filesCache.TryGetValue(_out[i], out cached))
                    {
                        _out.RemoveAt(i--);
                        resultFiles.Add(cached.Value);
                    }
                }
                if (_toRetrieve.Length != _out.Count)
                {
                    _toRetrieve = _out.ToArray();
                }
            }
            bool incrementalEnabled = _parameters.RetrieveData && IncrementalDataRetrievalHelper.IsEnabled;
            // When the parameters carry the retrieve command tag, the session clears device files
            // and installs the batch deleter below.
            bool clearsBeforeDataRetrieval = _parameters != null && RetrieveCommandRunner.CommandTag.Equals(_parameters.getTag());
            bool anyFileRetrievalFailed = false;
            DateTime incrementalSessionStartUtc = DateTime.Now;
            // The batch exists only in incremental mode; downloaded files are added to it and
            // flushed by the helper.
            List<MemoryFile> incrementalBatch = incrementalEnabled ? new List<MemoryFile>() : null;

            if (_parameters.RetrieveData && _toRetrieve != null && _toRetrieve.Length != 0)
            {
                if (incrementalEnabled)
                {
                    IncrementalDataRetrievalHelper.BeginRetrieval(clearsBeforeDataRetrieval);
                    if (clearsBeforeDataRetrieval)
                    {
                        IncrementalDataRetrievalHelper.DeviceFileDeleter =
                            new RetrieveFilesBatchDeleter(this);
                    }
                }
                else
                {
                    // Outside incremental mode, the delete list is reset first so it holds only
                    // the files listed in this run.
                    IncrementalDataRetrievalHelper.ResetListedDeviceFilesForDelete();
                }
                IncrementalDataRetrievalHelper.RegisterListedDeviceFiles(_toRetrieve);

                if (incrementalEnabled)
                {
                    int requested = _toRetrieve.Length;
                    // Example: 10 listed files, 4 of them already saved, leaves 6 to download, and
                    // 4 is recorded as skipped.
                    _toRetrieve = filterAlreadySavedFiles(_toRetrieve, fileSizesByName);
                    IncrementalDataRetrievalHelper.AddSkippedAlreadySaved(requested - _toRetrieve.Length);
                    // Files served from the cache count as results in incremental mode and are
                    // reported before any download starts.
                    if (resultFiles.Count > 0)
                        IncrementalDataRetrievalHelper.NotifyRetrievalResult(resultFiles.Count);
                }
            }
            else if (incrementalEnabled)
            {
                // With nothing to download, the incremental session is still opened so
                // EndRetrieval in the finally block has a matching begin.
                IncrementalDataRetrievalHelper.BeginRetrieval(clearsBeforeDataRetrieval);
                if (clearsBeforeDataRetrieval)
                {
                    IncrementalDataRetrievalHelper.DeviceFileDeleter =
                        new RetrieveFilesBatchDeleter(this);
                }

                if (resultFiles.Count > 0)
                    IncrementalDataRetrievalHelper.NotifyRetrievalResult(resultFiles.Count);
            }

            if (_toRetrieve == null)
            {
                _toRetrieve = new string[] { };
            }

            List<StepInfos> steps = new List<StepInfos>();
            if (getStepsManager() != null)
            {
                // The download steps take 90 weight units, matching the 90 given to the file step
                // in addSteps.
                addFilesStepsWithCounter(steps, _toRetrieve, 90, true);
                getStepsManager().ReplaceStep("Retrieving data files ({0}/{1})", steps.ToArray());
            }

            try
            {
                for (int i = 0; i < _toRetrieve.Length; i++)
                {
                    FileContainer file = new FileContainer();
                    file.Filename = _toRetrieve[i];
                    file.Stream = new System.IO.MemoryStream();

                    // A -1 from ReceiveFile stops the whole loop; files downloaded before the
                    // failure stay in the results.
                    if (ReceiveFile(file, true, -1) == -1)
                    {
                        Trace.TraceWarning("Unable to download file : " + file.Filename);
                        anyFileRetrievalFailed = true;
                        break;
                    }

                    var mf = new MemoryFile(file.Filename, ((System.IO.MemoryStream)file.Stream).ToArray(), _sensorName, file.ComputerDate, file.DeviceDate, null);
                    resultFiles.Add(mf);
                    if (incrementalEnabled)
                    {
                        IncrementalDataRetrievalHelper.AddAndMaybeFlush(incrementalBatch, mf,
                            _sensorName, incrementalSessionStartUtc);
                    }
                    else
                    {
                        // Without incremental mode, each file is cached under its device path with
                        // the current time.
                        GetFileAction.filesCache[file.Filename] = new KeyValuePair<DateTime, MemoryFile>(DateTime.Now, mf);
                    }
                } // end for i
            }
            finally
            {
                if (incrementalEnabled)
                {
                    // Flushes whatever the batch still holds, including after a failure or an
                    // exception.
                    IncrementalDataRetrievalHelper.FlushBatch(incrementalBatch, _sensorName, incrementalSessionStartUtc);
                }

                if (anyFileRetrievalFailed)
                {
                    // After a failed download, the delete list is narrowed to files skipped as
                    // already saved, so files that were not retrieved are not deleted.
                    IncrementalDataRetrievalHelper.RetainOnlySkippedFilesForDelete();
                }

                IncrementalDataRetrievalHelper.EndRetrieval();
                if (!incrementalEnabled)
                {
                    // The shared cache is emptied at the end of every non-incremental run,
                    // including the entries stored in the loop above.
                    GetFileAction.filesCache.Clear();
                }
            }

            StopSteps();

            if (incrementalEnabled)
            {
                // Reports the total: files served from the cache plus files downloaded.
                IncrementalDataRetrievalHelper.NotifyRetrievalResult(resultFiles.Count);
            }
            return resultFiles.ToArray();
        }

        /// <summary>
        /// Remember a device file size keyed by device path and by file name.
        /// </summary>
        private static void rememberFileSize(Dictionary<string, int> fileSizes, string fileName, int size)
        {
            if (string.IsNullOrEmpty(fileName)) return;
            // Stored under both the full path and the base name, so lookups succeed whether a
            // caller has a path or a bare name; a later file with the same base name replaces the
            // earlier size under that key.
            fileSizes[fileName] = size;
            string baseName = System.IO.Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(baseName)) fileSizes[baseName] = size;
        }

        /// <summary>
        /// Look up a known device file size by full path or file name. Returns <c>0</c> when unknown.
        /// </summary>
        private static int getFileSize(Dictionary<string, int> fileSizes, string fileName)
        {
            if (fileSizes == null || string.IsNullOrEmpty(fileName)) return 0;
            int size;
            // The full path is tried first, then the base name.
            if (fileSizes.TryGetValue(fileName, out size)) return size;

            string baseName = System.IO.Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(baseName) && fileSizes.TryGetValue(baseName, out size)) return size;
            // A size of 0 is also what the saver receives for a file whose listing gave no size.
            return 0;
        }

        /// <summary>
        /// Filter a list of device file paths to keep only those not already saved.
        /// Excluded files are registered with the helper as skipped device files.
        /// </summary>
        private string[] filterAlreadySavedFiles(string[] files, Dictionary<string, int> fileSizes)
        {
            List<String> needed = new List<string>();
            IDataRetrievalSaver saver = com.zalrenex.DataRetrievalSaver.Instance;
            for (int i = 0; i < files.Length; i++)
            {
                // The saver is queried by base name and listed size, so a file whose size changed
                // on the device is downloaded again.
                string baseName = System.IO.Path.GetFileName(files[i]);
                if (saver.IsAlreadySaved(_sensorName, baseName, getFileSize(fileSizes, files[i])))
                {
                    IncrementalDataRetrievalHelper.RegisterSkippedDeviceFile(files[i]);
                    continue;
                }
                needed.Add(files[i]);
            }
            return needed.ToArray();
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // Each step's time budget covers the first attempt plus every retry; for example, bto
            // 1000 with 2 retries gives 3000 per step.
            int timetoAdd = _wijiCom.Retries + 1;

            steps.Add(new StepInfos(bto * timetoAdd, 10, "Getting files list"));
            steps.Add(new StepInfos(bto * timetoAdd, 90, "Getting file: ({0})"));

            return steps;
        }

        private sealed class RetrieveFilesBatchDeleter : IDataRetrievalDeviceFileDeleter
        {
            private readonly RetrieveFilesAction _owner;

            /// <summary>
            /// Keeps the owning action so deletions use its connection, language and step
            /// reporting.
            /// </summary>
            public RetrieveFilesBatchDeleter(RetrieveFilesAction owner)
            {
                _owner = owner;
            }

            public void DeleteDeviceFiles(string[] deviceFilePaths)
            {
                if (deviceFilePaths == null || _owner == null)
                {
                    return;
                }

                for (int i = 0; i < deviceFilePaths.Length; i++)
                {
                    string path = deviceFilePaths[i];
                    // Null or empty entries are skipped; the remaining paths are deleted in order.
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }
                    try
                    {
                        _owner.StartStep("Deleting data file : ({0})");
                        _owner._wijiCom.SendAndGetResult(
                            _owner.getCurrentLanguage().getCommand(Commands.FileDelete, path),
                            _owner._wijiCom.ComTimeout, true,
                            new string[0]);
                    }
                    catch (Exception e)
                    {
                        // A failed deletion is logged and the loop moves on, so one bad path does
                        // not stop the rest.
                        System.Diagnostics.Trace.TraceWarning("RetrieveFilesBatchDeleter : could not delete device file " + path + " : " + e.Message);
                    }
                }
            }
        }
    }
}
