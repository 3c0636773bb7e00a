using System;
using System.Collections.Generic;
using System.Linq;

namespace com.zalrenex.binary.export
{
	/// <summary>
	/// Export informations of a sensor and of the files associated with it
	/// </summary>
	public class SensorFilesExportInfo : BaseSensorExportInfos
	{
		/// <param name="sn">
		///   ID of the Sensor (CID)
		/// </param>
		/// <param name="name">
		///   Name of the Sensor
		/// </param>
		/// <param name="informations">
		///   Informations about the Sensor
		/// </param>
		public SensorFilesExportInfo(String sn, String name, Dictionary<String, String> informations)
		{
			_sensorSn = sn;
			_sensorName = name;
			// The numeric sensor id is derived from the serial once, here, so it always matches
			// the serial given at construction.
			_sensorId = Utilities.getIdCapteurAsLong(_sensorSn);
			_informations = informations;
		}


		/// <returns>
		///   true if files are associated with this sensor
		/// </returns>
		public bool hasFiles()
		{
			return _files.Count > 0;
		}


		/// <returns>
		///   list of files associated with this sensor
		/// </returns>
		public List<FileExportInfo> getFiles()
		{
			List<FileExportInfo> files = new List<FileExportInfo>(_files.Count);
			// Only FileExportInfo entries are returned; any other object kept in the list is
			// skipped, so the result may be shorter than the count.
			foreach(object file in _files)
			{
				if(file is FileExportInfo)
				{
					files.Add((FileExportInfo)file);
				}
			}
			return files;
		}


		public FileExportInfo AddFile(string filePath)
		{
			FileExportInfo info = new FileExportInfo(this, filePath);
			_files.Add(info);
			// Adding a file invalidates any ordering of the file list, so the next consumer that
			// checks the flag must sort again.
			_isSorted = false;
			return info;
		}

		public override string ToString()
		{
			return "nb Files : " + getSensorSn() + ", Observations : " + _files.Count;
		}
	}

}
