/*
 * Provides the device-side data-file operations that the data actions build on. Each method builds
 * its command through the current language object and sends it through WijiCom, and most of them
 * turn an unexpected reply into a command exception. initSensor must run before the others because
 * it replaces the default file names and the save-file pattern with this sensor's own names, and
 * the other methods read those fields. RenameDataFile moves the default data file into a numbered
 * save slot before recording restarts, GetData downloads one file into memory, and DelDatas and
 * DelOldDatas delete files listed in a directory snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions.impl
{
    public abstract class BaseDataAction : BaseFileAction
    {
        protected string _autoSaveFilesId = "auto_";
        /// <summary>
        /// Composite format for numbered save files, with the index zero-padded to two digits, so
        /// index 3 gives save_03.acc; initSensor rebuilds it from the sensor's save prefix, or sets
        /// it to null when that prefix is empty.
        /// </summary>
        protected string _saveFilesFormat = "save_{0:D2}.acc";
        protected string _defaultDataName = "main.acc";
        protected string _saveFilesId = "save_";

        /// <summary>
        /// Reads the auto-save prefix, the default data file name and the save prefix from the
        /// current language for this sensor, overwriting the field defaults.
        /// </summary>
        protected void initSensor()
        {
            this._autoSaveFilesId = getCurrentLanguage().getFileName(_sensorName, FileNames.AutoSavedDataFileBase, 0, DataFileTypes.Measure);
            this._defaultDataName = getCurrentLanguage().getFileName(_sensorName, FileNames.DefaultDataFile, 0, DataFileTypes.Measure);
            this._saveFilesId = getCurrentLanguage().getFileName(_sensorName, FileNames.SavedDataFileBase, 0, DataFileTypes.Measure);
            if (!string.IsNullOrEmpty(_saveFilesId))
                _saveFilesFormat = this._saveFilesId + "{0:D2}.acc";
            else
                _saveFilesFormat = null;
        }

        /// <summary>
        /// Sends the frame-date command and treats any Send result other than zero as failure.
        /// </summary>
        protected void SetDate(DateTime date)
        {
            if (this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.SetFrameDate, date), true, this.getCurrentLanguage().getStandardErrors()) != 0)
                throw this._wijiCom.ExceptionFactory.getCommandException("Unable to set device date");
        }

        protected void SetMeasureInterval(int interval)
        {
            if (this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.SetMeasureInterval, interval), true, this.getCurrentLanguage().getStandardErrors()) != 0)
                throw this._wijiCom.ExceptionFactory.getCommandException("Unable to set measure interval");
        }

        /// <summary>
        /// Deletes the default data file, passing the file-not-found and execution-error texts to
        /// Send; unlike SetDate, it throws only when the result is negative, not on any non-zero
        /// result.
        /// </summary>
        protected void DelData()
        {
            string toSend = this.getCurrentLanguage().getCommand(Commands.DelFile, this._defaultDataName);
            if (this.WijiCom.Send(toSend, this.WijiCom.ComTimeout, true,
                    this.getCurrentLanguage().getError(ErrorsMessages.FileNotFound),
                    this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError)) < 0)
                throw this._wijiCom.ExceptionFactory.getCommandException("Unable to erase data from device");
        }

        /// <summary>
        /// A negative delay is clamped to 0. A delay of 0, or a language that returns null for
        /// StartRecordAfter asked without an argument, falls back to the plain start-record
        /// command; for example after = 5 with a delayed command available sends StartRecordAfter
        /// with 5.
        /// </summary>
        protected void RecOn(int after)
        {
            if (after < 0)
                after = 0;

            string command = this.getCurrentLanguage().getCommand(Commands.StartRecordAfter, after);
            if (after == 0 || this.getCurrentLanguage().getCommand(Commands.StartRecordAfter) == null)
                command = this.getCurrentLanguage().getCommand(Commands.StartRecord, true);

            if (this.WijiCom.Send(command, true, this.getCurrentLanguage().getStandardErrors()) != 0)
                throw this._wijiCom.ExceptionFactory.getCommandException("Unable to start measure");
        }

        /// <summary>
        /// Receives one file into a MemoryStream through ReceiveFile, then wraps its bytes with the
        /// sensor name and the computer and device dates set on the container. Returns null when
        /// ReceiveFile gives -1 or throws ArgumentException, and callers treat null as a file that
        /// was not fetched.
        /// </summary>
        public MemoryFile GetData(string filename)
        {
            com.zalrenex.binary.FileContainer container = new com.zalrenex.binary.FileContainer();
            container.Filename = filename;
            container.Stream = new MemoryStream();
            try
            {
                if (ReceiveFile(container) == -1)
                    return null;
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Fix filename --> {0} --  stracktrace --> {1}", ex.Message, ex.StackTrace);
                return null;
            }
            return new MemoryFile(filename, ((MemoryStream)container.Stream).ToArray(), _sensorName, container.ComputerDate, container.DeviceDate, null);
        }

        /// <summary>
        /// Deletes the named file with its own command and a 5000 timeout. It then deletes every
        /// data file of this sensor in the snapshot except that name (compared case-insensitively),
        /// and when dataFilesTypes is given, only the files the language accepts for those types.
        /// Failures are swallowed at every level, so the sends here never raise out of this method.
        /// </summary>
        protected void DelDatas(string filename, DirStruct dir, FilesTypeInfos dataFilesTypes)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    // An empty string gives the Equals call in the loop a non-null receiver.
                    filename = string.Empty;
                }
                else
                {
                    try
                    {
                        this.WijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.DelFile, filename), 5000, true, null);
                    }
                    catch
                    {
                    }
                }

                foreach (FileStruct fs in dir.GetDataFiles(_sensorName))
                {
                    if (filename.Equals(fs.getName(), StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (dataFilesTypes != null && !this.getCurrentLanguage().isCorrectDataFile(_sensorName, fs.getName(), dataFilesTypes))
                        continue;
                    try
                    {
                        this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.DelFile, fs.getName()), true, 5);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns empty when there is no default data file. Otherwise it picks the first save slot
        /// missing from the directory, for example index 2 when save_00 and save_01 exist. It then
        /// deletes, from the second data-file entry onward, each save file whose name sorts after
        /// that slot, counting the deletes that return 0.
        /// </summary>
        protected string RenameDataFile(DirStruct dir)
        {
            if (!dir.Exists(_defaultDataName))
                return string.Empty;

            List<FileStruct> dataFiles = dir.GetDataFiles(_sensorName);
            string autoSave = string.Format(_saveFilesFormat, 0);
            int i = 1;
            int cpt = 0;
            while (dir.Exists(autoSave) && i < 100)
            {
                autoSave = string.Format(_saveFilesFormat, i++);
            }
            if (i > 100)
                throw this._wijiCom.ExceptionFactory.getCommandException("Unable to rename device DataFile");

            for (int k = 1; k < dataFiles.Count; k++)
            {
                FileStruct fsInfo = dataFiles[k];
                if (fsInfo.getName().StartsWith(_saveFilesId, StringComparison.OrdinalIgnoreCase))
                    if (fsInfo.getName().CompareTo(autoSave) > 0)
                        if (this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.DelFile, fsInfo.getName()), true, "File not exits!") == 0)
                            cpt++;
            }

            // When ten or more data files would remain, it deletes the smallest file in the whole
            // directory instead of using a new slot and renames the default file to the freed
            // name. If no file was found or the delete fails, it returns the default name; if the
            // smallest file was the default file itself, it returns empty.
            if (dataFiles.Count - cpt >= 10)
            {
                FileStruct fri = new FileStruct();
                foreach (var file in dir.getFiles())
                {
                    // A FileStruct whose start equals its end counts as none chosen yet, so the
                    // first file seeds the minimum; only strictly larger files are skipped, so on
                    // equal sizes the later file wins.
                    if (fri.start == fri.end)
                    {
                        fri = file;
                        continue;
                    }

                    if (file.getSize() > fri.getSize())
                        continue;

                    fri = file;
                }
                if (fri.start == fri.end || this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.DelFile, fri.getName()), true, "File not exits!") != 0)
                    return _defaultDataName;

                if (_defaultDataName.Equals(fri.getName()))
                    return string.Empty;

                if (this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.RenameFile, _defaultDataName, fri.getName())
                    , true, this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError),
                    this.getCurrentLanguage().getError(ErrorsMessages.FileNotFound)) != 0)
                {
                    throw this._wijiCom.ExceptionFactory.getCommandException("Unable to rename device DataFile");
                }

                return string.Empty;
            }

            // Normal path: renames the default file to the free slot and returns that slot name,
            // throwing on any non-zero Send result.
            if (this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.RenameFile, _defaultDataName, autoSave)
                    , true, this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError),
                    this.getCurrentLanguage().getError(ErrorsMessages.Arguments),
                    this.getCurrentLanguage().getError(ErrorsMessages.FileNotFound)) != 0)
            {
                throw this._wijiCom.ExceptionFactory.getCommandException("Unable to rename device DataFile");
            }
            return autoSave;
        }

        /// <summary>
        /// Scans this sensor's data files from the second entry. It considers only save files whose
        /// name is exactly 17 characters with ASCII digits at positions 15 and 16, parsed as an
        /// index; for example '0','7' gives 7. The first such file with index above 0, or one whose
        /// index is more than one past the previous, sets toDel, which then stays set, so that file
        /// and each later qualifying file get a delete command.
        /// </summary>
        private void DelOldDatas(DirStruct dir)
        {
            int preIndex = -1;
            int lastIndex = -1;
            bool toDel = false;
            List<FileStruct> lfs = dir.GetDataFiles(_sensorName);
            for (int i = 1; i < lfs.Count; i++)
            {
                string data = lfs[i].getName();
                
                if (!data.StartsWith(_saveFilesId, StringComparison.OrdinalIgnoreCase) || data.Length != 17)
                    continue;

                // When a position holds a non-digit, the file is skipped and preIndex keeps its
                // previous value.
                lastIndex = 0;
                if (data[15] > 0x39 || data[15] < 48)
                    continue;
                lastIndex = (data[15] - 48) * 10;
                if (data[16] > 0x39 || data[16] < 48)
                    continue;
                lastIndex = lastIndex + (data[16] - 48);
                if (preIndex < 0 && lastIndex > 0)
                {
                    toDel = true;
                }
                else if (preIndex >= 0 && lastIndex > (preIndex + 1))
                {
                    toDel = true;
                }
                       
                if (toDel)
                {
                   WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.DelFile, lfs[i].getName()), true);
                }
                preIndex = lastIndex;
            }
        }
    }
}
