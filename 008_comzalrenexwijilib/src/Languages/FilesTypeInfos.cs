using System.Linq;
using com.zalrenex;

namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Picks which files and data kinds to fetch. A null data type array, as in Everything, sets no
    /// data type filter.
    /// </summary>
    public class FilesTypeInfos
    {
		private FileNames[]          _fileNames;
		private DataFileTypes[]      _dataFileTypes;
		private DataTypes[]          _dataTypes;

        /// <summary>
        /// Ordered lookup of data types; the null entries hold positions that have no type.
        /// </summary>
        public static readonly DataTypes[] smallDataTypes = {
			DataTypes.ALLDATAS,
			DataTypes.LEVEL,
			DataTypes.TEMP,
			DataTypes.BARO,
			DataTypes.ACCE,
			null,
			null,
			DataTypes.OVER
		};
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
        /// <summary>
        /// Built the same as CurrentDatas; the two differ only by name.
        /// </summary>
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


    }
}
