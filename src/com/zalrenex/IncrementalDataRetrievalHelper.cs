using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace com.zalrenex
{
    /// <summary>
    /// Helper for orchestrating incremental (batch-by-batch) file retrieval saving.
    /// </summary>
    public static class IncrementalDataRetrievalHelper
    {
        /// <summary>
        /// Session state is static and unsynchronised, so only one retrieval should run at a time.
        /// </summary>
        private static int _savedCount;
        private static int _skippedAlreadySavedCount;
        private static int _returnedFileCount;
        private static List<string> _listedDeviceFilePaths;
        private static List<string> _skippedDeviceFilePaths;
        /// <summary>
        /// Holds file names without directories, unique ignoring case. It is used to report what
        /// was written to disk.
        /// </summary>
        private static List<string> _sessionSavedDeviceFileNames;

        /// <summary>
        /// True when an incremental saver instance is installed.
        /// </summary>
        public static bool IsEnabled => DataRetrievalSaver.Instance != null;

        /// <summary>
        /// True when files should be deleted from the device after each batch is saved to disk.
        /// </summary>
        public static bool DeleteAfterBatch { get; private set; }

        /// <summary>
        /// Deletes device files after a batch has been saved, when delete-after is enabled.
        /// </summary>
        public static IDataRetrievalDeviceFileDeleter DeviceFileDeleter { get; set; }

        /// <summary>
        /// True when at least one device file was written to disk in the current session.
        /// </summary>
        public static bool HasSavedFilesThisSession =>
            _sessionSavedDeviceFileNames != null && _sessionSavedDeviceFileNames.Count > 0;

        /// <summary>
        /// Distinct device filenames saved to incremental dest in this session
        /// (e.g., AN0001.bin, MN0002.bin).
        /// </summary>
        public static string[] GetSessionSavedDeviceFileNames()
        {
            if (_sessionSavedDeviceFileNames == null || _sessionSavedDeviceFileNames.Count == 0)
            {
                return new string[0];
            }
            return _sessionSavedDeviceFileNames.ToArray();
        }

        /// <summary>
        /// Records a device filename after it was successfully written to the incremental destination.
        /// </summary>
        public static void NotifyFileSavedToDisk(string deviceFileName)
        {
            if (string.IsNullOrEmpty(deviceFileName))
            {
                return;
            }
            if (_sessionSavedDeviceFileNames == null)
            {
                _sessionSavedDeviceFileNames = new List<string>();
            }
            // Directories are dropped, so the same file name in two folders is recorded once.
            var simpleName = Path.GetFileName(deviceFileName);
            foreach (var existing in _sessionSavedDeviceFileNames)
            {
                if (string.Equals(existing, simpleName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            _sessionSavedDeviceFileNames.Add(simpleName);
        }

        /// <summary>
        /// True when <see cref="RegisterListedDeviceFile"/> recorded files during this session.
        /// Delete-after still requires installed <see cref="DeviceFileDeleter"/> and opt-in.
        /// </summary>
        public static bool HasListedDeviceFiles =>
            _listedDeviceFilePaths != null && _listedDeviceFilePaths.Count > 0;

        /// <summary>
        /// Returns the list of device file paths registered for incremental delete after session end.
        /// </summary>
        public static string[] GetListedDeviceFilesForDelete()
        {
            if (_listedDeviceFilePaths == null || _listedDeviceFilePaths.Count == 0)
            {
                return new string[0];
            }
            return _listedDeviceFilePaths.ToArray();
        }

        /// <summary>
        /// Clears the session-scoped list of device files considered for delete-after.
        /// </summary>
        public static void ResetListedDeviceFilesForDelete()
        {
            _listedDeviceFilePaths = new List<string>();
            _skippedDeviceFilePaths = new List<string>();
        }

        /// <summary>
        /// Registers a device file that was part of a list response for later delete-after.
        /// </summary>
        public static void RegisterListedDeviceFile(string deviceFilePath)
        {
            if (string.IsNullOrEmpty(deviceFilePath))
            {
                return;
            }
            if (_listedDeviceFilePaths == null)
            {
                _listedDeviceFilePaths = new List<string>();
            }
            foreach (var existing in _listedDeviceFilePaths)
            {
                if (string.Equals(existing, deviceFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            _listedDeviceFilePaths.Add(deviceFilePath);
        }

        /// <summary>
        /// Registers device file entries that are part of a list response for later delete-after.
        /// </summary>
        public static void RegisterListedDeviceFiles(IEnumerable<string> deviceFilePaths)
        {
            if (deviceFilePaths == null)
            {
                return;
            }
            foreach (var deviceFilePath in deviceFilePaths)
            {
                RegisterListedDeviceFile(deviceFilePath);
            }
        }

        /// <summary>
        /// Marks a listed file as skipped (already on disk).
        /// </summary>
        public static void RegisterSkippedDeviceFile(string deviceFilePath)
        {
            if (string.IsNullOrEmpty(deviceFilePath))
            {
                return;
            }
            if (_skippedDeviceFilePaths == null)
            {
                _skippedDeviceFilePaths = new List<string>();
            }
            foreach (var existing in _skippedDeviceFilePaths)
            {
                if (string.Equals(existing, deviceFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            _skippedDeviceFilePaths.Add(deviceFilePath);
        }

        /// <summary>
        /// Keeps only the skipped entries in the list of device files to delete.
        /// </summary>
        public static void RetainOnlySkippedFilesForDelete()
        {
            // Every listed file is replaced by the skipped ones. With no skipped files, nothing
            // stays listed for deletion.
            if (_skippedDeviceFilePaths == null || _skippedDeviceFilePaths.Count == 0)
            {
                _listedDeviceFilePaths = new List<string>();
                return;
            }
            _listedDeviceFilePaths = new List<string>(_skippedDeviceFilePaths);
        }

        /// <summary>
        /// Matches either the full path or just the file name, ignoring case, so one saved file
        /// removes every listed entry with that name. The loop runs backwards so RemoveAt does not
        /// shift entries that are still to be checked.
        /// </summary>
        private static void RemoveListedDeviceFile(string deviceFilePath)
        {
            if (_listedDeviceFilePaths == null || string.IsNullOrEmpty(deviceFilePath))
            {
                return;
            }
            var simpleName = Path.GetFileName(deviceFilePath);
            for (var i = _listedDeviceFilePaths.Count - 1; i >= 0; i--)
            {
                var existing = _listedDeviceFilePaths[i];
                if (string.Equals(existing, deviceFilePath, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Path.GetFileName(existing), simpleName, StringComparison.OrdinalIgnoreCase))
                {
                    _listedDeviceFilePaths.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// True when at least one data file was saved, skipped, or returned during this session.
        /// </summary>
        public static bool HasRetrievedData
        {
            get
            {
                return _savedCount > 0 || _skippedAlreadySavedCount > 0 || _returnedFileCount > 0;
            }
        }

        /// <summary>
        /// Reset state before a new retrieval begins.
        /// </summary>
        public static void BeginRetrieval()
        {
            BeginRetrieval(false);
        }

        /// <summary>
        /// Resets the counters and the lists but keeps DeviceFileDeleter. Install the deleter
        /// before or after this call; EndRetrieval clears it.
        /// </summary>
        public static void BeginRetrieval(bool deleteAfterBatch)
        {
            _savedCount = 0;
            _skippedAlreadySavedCount = 0;
            _returnedFileCount = 0;
            _sessionSavedDeviceFileNames = new List<string>();
            DeleteAfterBatch = deleteAfterBatch;
            ResetListedDeviceFilesForDelete();
        }

        /// <summary>
        /// Clear state after the retrieval ends.
        /// </summary>
        public static void EndRetrieval()
        {
            DeviceFileDeleter = null;
            DeleteAfterBatch = false;
        }

        /// <summary>
        /// Adds to the count of files skipped because they already existed locally.
        /// </summary>
        public static void AddSkippedAlreadySaved(int count)
        {
            if (count > 0)
            {
                _skippedAlreadySavedCount += count;
            }
        }

        /// <summary>
        /// Records the size of the returned file array.
        /// </summary>
        public static void NotifyRetrievalResult(int returnedFileCount)
        {
            // Replaces the stored count instead of adding to it. Zero or negative values are
            // ignored.
            if (returnedFileCount > 0)
            {
                _returnedFileCount = returnedFileCount;
            }
        }

        /// <summary>
        /// Adds a file to the pending list and flushes if batch size reached.
        /// </summary>
        public static void AddAndMaybeFlush(List<MemoryFile> pending, MemoryFile file, string sensorSn, DateTime retrievalDate)
        {
            if (pending == null || file == null || DataRetrievalSaver.Instance == null)
            {
                return;
            }

            pending.Add(file);
            if (pending.Count >= DataRetrievalSaver.Instance.BatchSize)
            {
                FlushBatch(pending, sensorSn, retrievalDate);
            }
        }

        /// <summary>
        /// Saves all pending files and clears the list.
        /// When delete-after is enabled, the saved files are then deleted from the device.
        /// </summary>
        public static void FlushBatch(List<MemoryFile> pending, string sensorSn, DateTime retrievalDate)
        {
            // Empty batches are skipped, so flushing at the end of a retrieval is safe even if
            // nothing is pending.
            if (pending == null || pending.Count == 0 || DataRetrievalSaver.Instance == null)
            {
                return;
            }

            var count = pending.Count;
            var saveDate = DateTime.Now;
            // Names are taken before saving, because the files are cleared afterwards. Deletion
            // happens only when it was requested and a deleter is installed.
            var deviceFileNames = DeleteAfterBatch && DeviceFileDeleter != null
                ? new string[count]
                : null;

            if (deviceFileNames != null)
            {
                for (var i = 0; i < count; i++)
                {
                    var file = pending[i];
                    deviceFileNames[i] = file == null
                        ? null
                        : (file.getAbsoluteName() ?? file.getFullName());
                }
            }

            // If saving throws, the method exits here: nothing is counted, the list is kept, and
            // no files are deleted from the device.
            DataRetrievalSaver.Instance.SaveBatch(sensorSn, pending.ToArray(), saveDate);
            _savedCount += count;
            foreach (var file in pending)
            {
                // Throws on a null entry in pending, even though the name pass above allows nulls.
                NotifyFileSavedToDisk(file.getFileNameOnly());
                file.clearContent();
            }
            pending.Clear();

            // Files are deleted from the device only after the batch has been saved, and are then
            // removed from the delete-after list so they are not deleted a second time.
            if (deviceFileNames != null && deviceFileNames.Length > 0)
            {
                DeviceFileDeleter.DeleteDeviceFiles(deviceFileNames);
                for (var i = 0; i < deviceFileNames.Length; i++)
                {
                    RemoveListedDeviceFile(deviceFileNames[i]);
                }
            }
        }
    }
}
