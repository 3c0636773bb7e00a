/*
 * Describes a file selection as three filter arrays (file names, data file types, data types),
 * where a null array means that dimension is not filtered. The selection constructor turns
 * flag-style choices into those arrays, and the static presets are built through it. The array
 * constructor stores whatever arrays it is given. Callers read the filters back through the
 * getters.
 */
using System.Linq;
using com.zalrenex;

namespace com.zalrenex.wijilib.Languages
{
    public class FilesTypeInfos
    {
		private FileNames[]          _fileNames;
		private DataFileTypes[]      _dataFileTypes;
		private DataTypes[]          _dataTypes;

        /// <summary>
        /// Eight nullable entries, with null at positions 5 and 6, so readers must check each
        /// element before using it.
        /// </summary>
        public static readonly DataTypes?[] smallDataTypes = {
			DataTypes.ALLDATAS,
			DataTypes.LEVEL,
			DataTypes.TEMP,
			DataTypes.BARO,
			DataTypes.ACCE,
			null,
			null,
			DataTypes.OVER
		};
        /// <summary>
        /// Passing null and passing DataTypes.ALL both leave the data-type filter null, so
        /// Everything and AllMeasures end up with the same three filters.
        /// </summary>
        public static readonly FilesTypeInfos Everything = new FilesTypeInfos(FileNames.All,
			DataFileTypes.Empty,
			null);
        public static readonly FilesTypeInfos AllMeasures = new FilesTypeInfos(FileNames.All,
            DataFileTypes.Empty,
			DataTypes.ALL);
        public static readonly FilesTypeInfos Default = new FilesTypeInfos(FileNames.Frames | FileNames.Current,
            DataFileTypes.Empty,
			DataTypes.ALL);
        public static readonly FilesTypeInfos CurrentDatas = new FilesTypeInfos(FileNames.Current,
            DataFileTypes.Empty,
			DataTypes.ALL);
        public static readonly FilesTypeInfos ProblematicDatas = new FilesTypeInfos(FileNames.Current,
            DataFileTypes.Empty,
			DataTypes.ALL);
        public static readonly FilesTypeInfos BaseMeasures = new FilesTypeInfos(FileNames.Current,
            DataFileTypes.Empty,
            DataTypes.LEVEL);
        public static readonly FilesTypeInfos Overflow = new FilesTypeInfos(FileNames.All,
            DataFileTypes.Empty,
            DataTypes.OVER);
        public static readonly FilesTypeInfos Frames = new FilesTypeInfos(FileNames.Frames,
            DataFileTypes.Empty,
			DataTypes.ALL);

		/// <summary>
		/// Returns the stored array itself, so a caller that writes into it changes this instance,
		/// including the shared static presets.
		/// </summary>
		public FileNames[] getFileNames()                   { return _fileNames; }
		public DataFileTypes[] getDataFileTypes()           { return _dataFileTypes; }
        public DataTypes[] getDataTypes()                   { return _dataTypes; }

        public FilesTypeInfos(
			FileNames[] fileNames,
			DataFileTypes[] fileTypes,
			DataTypes[] dataTypes
        )
        {
			_fileNames     = fileNames;
            _dataTypes     = dataTypes;
			_dataFileTypes = fileTypes;
        }

        /// <summary>
        /// From selections: FileNames.Current is the default data file, Frames the saved ones, All
        /// (like DataFileTypes.Empty and DataTypes.ALL) sets no filter.
        /// </summary>
        public FilesTypeInfos(FileNames fileNames, DataFileTypes fileType, DataTypes? dataType)
        {
            // All leaves _fileNames null. Any other value builds a list: FileNames.Frames |
            // FileNames.Current gives DefaultDataFile, SavedDataFileBase, AutoSavedDataFileBase in
            // that order, and a value with neither flag gives an empty array rather than null.
            if (fileNames != FileNames.All)
            {
                var names = new System.Collections.Generic.List<FileNames>();
                if ((fileNames & FileNames.Current) != 0)
                    names.Add(FileNames.DefaultDataFile);
                if ((fileNames & FileNames.Frames) != 0)
                {
                    names.Add(FileNames.SavedDataFileBase);
                    names.Add(FileNames.AutoSavedDataFileBase);
                }
                _fileNames = names.ToArray();
            }
            // Empty, ALL and a null data type all map to null, so they never filter; any other
            // single value becomes a one-element array.
            _dataFileTypes = fileType == DataFileTypes.Empty ? null : new[] { fileType };
            _dataTypes = dataType == null || dataType == DataTypes.ALL ? null : new[] { dataType.Value };
        }


    }
}
