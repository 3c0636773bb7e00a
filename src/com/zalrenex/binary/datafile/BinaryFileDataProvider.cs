/*
 * Turns a byte buffer, read from disk or taken from a sensor memory dump, into data providers;
 * BinaryFiles.createBinaryFile picks the parser from the buffer's leading byte. fromFile stamps a
 * retrieval date taken from the file name or from the file's creation time. When
 * BinaryFiles.ALLOW_CONCAT_FILES is set, it also parses the files appended after the first one and
 * wraps them all in a CombinedDataProvider. Each instance reads records and data types lazily from
 * its wrapped IBinaryFile and caches them in inherited fields.
 */
namespace com.zalrenex.binary.datafile
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public class BinaryFileDataProvider : SimpleDataProvider
	{
		protected string _path;
		protected IBinaryFile _binaryFile;

		public static IDataProvider fromFile(string filename, string sensor)
		{
			if (File.Exists(filename))
			{
				byte[] bytes = File.ReadAllBytes(filename);
				IBinaryFile binaryFile = BinaryFiles.createBinaryFile(bytes, 0, sensor, null);
				if (binaryFile == null)
				{
					return null;
				}
				try
				{
					DateTime creationDateByFileName = DateTime.MinValue;
					String v = Path.GetFileName(filename);
					int index = v.IndexOf("Robin");
					// Takes the 14 characters that start at the match; a failed parse is swallowed
					// and leaves MinValue, so the file's creation time is used instead.
					if ((index >= 0) && ((index + 14) < v.Length))
					{
						v = v.Substring(index, 14);
						try
						{
							creationDateByFileName = DateTime.ParseExact(v, "yyyyMMddHHmmssff", null);
						}
						catch
						{
						}
					}
					if ((creationDateByFileName == DateTime.MinValue) && File.Exists(filename))
					{
						creationDateByFileName = File.GetCreationTime(filename);
					}
					if (creationDateByFileName > DateTime.MinValue)
					{
						binaryFile.getProvider().setRetrievalDate(creationDateByFileName);
					}
				}
				catch
				{
				}
				IDataProvider provider = binaryFile.getProvider();
				if (provider is BinaryFileDataProvider)
				{
					((BinaryFileDataProvider) provider)._path = filename;
				}
				// Ten trailing bytes or fewer are ignored: with a size of 1000 and a length of
				// 1010, 1010 < 1010 is false and one provider is returned.
				if (((binaryFile.getSize() + 10L) < bytes.Length) && BinaryFiles.ALLOW_CONCAT_FILES)
				{
					List<IDataProvider> list = new List<IDataProvider>();
					list.Add(provider);
					// The first file starts at offset 0, so its size is where the next one begins.
					int offset = (int) binaryFile.getSize();
					while (true)
					{
						if ((offset + 10) >= bytes.Length)
						{
							break;
						}
						binaryFile = BinaryFiles.createBinaryFile(bytes, offset, sensor, null);
						// Stops on an unrecognised leading byte or a zero size, which would
						// otherwise loop forever at the same offset.
						if (binaryFile == null || binaryFile.getSize() == 0L)
						{
							break;
						}
						offset += (int) binaryFile.getSize();
						list.Add(binaryFile.getProvider());
					}
					// Wraps only when at least one appended file was parsed; otherwise the first
					// provider is returned alone.
					if (list.Count > 1)
					{
						return new CombinedDataProvider(provider.getName(), sensor, list.ToArray());
					}
				}
				return provider;
			}
			return null;
		}

		public string getPath() => 
			this._path;

		/// <summary>
		/// Skips null and empty entries. The device comes from the first provider that parses, and
		/// the name adds the current time; the result is a CombinedDataProvider even when nothing
		/// parsed.
		/// </summary>
		public static CombinedDataProvider fromSensor(MemoryFile[] memFile)
		{
			List<IDataProvider> list = new List<IDataProvider>();
			string device = string.Empty;
			int i = 0;
			while (i < memFile.Length)
			{
				if (memFile[i] != null)
				{
					if (memFile[i].getContent().Length != 0)
					{
						IDataProvider provider = fromSensor(memFile[i]);
						if (provider != null)
						{
							if (string.IsNullOrEmpty(device))
							{
								device = provider.getDevice();
							}
							list.Add(provider);
						}
					}
				}
				i++;
			}
			return new CombinedDataProvider(device + " : " + DateTime.Now.ToString("yyyyMMddHHmmss"), device, list.ToArray());
		}

		public static IDataProvider fromSensor(MemoryFile memFile)
		{
			IBinaryFile binaryFile = BinaryFiles.createBinaryFile(memFile.getContent(), 0, memFile.getOrigin(), null);
			if (binaryFile == null)
			{
				return null;
			}
			if (memFile.getRetrievedDate().HasValue)
			{
				binaryFile.getProvider().setRetrievalDate(memFile.getRetrievedDate().Value);
				return binaryFile.getProvider();
			}
			binaryFile.getProvider().setRetrievalDate(DateTime.Now);
			return binaryFile.getProvider();
		}

		public BinaryFileDataProvider(IBinaryFile binaryFile) : base(string.Empty, null, null, null, DateTime.MinValue, binaryFile.getCreationDate())
		{
			this._device = binaryFile.getDeviceId();
			this._deviceSn = this._device;
			this._binaryFile = binaryFile;
		}

		public override IMeasurement[] getAsMeasurementArray()
		{
			// Records are parsed once, on first request, and reused afterwards.
			if (this._measures == null)
			{
				this._measures = this._binaryFile.getRecords();
			}
			return this._measures;
		}

		public override IDataTypeProbe[] getDataTypesProbes()
		{
			if (this._dateTypes == null)
			{
				this._dateTypes = this._binaryFile.getDataTypes(this._device);
				// Some formats yield no data types until the records are read, so they are read
				// once and the lookup is retried.
				if ((this._dateTypes == null) && (this._measures == null))
				{
					this._measures = this._binaryFile.getRecords();
					this._dateTypes = this._binaryFile.getDataTypes(this._device);
				}
			}
			return this._dateTypes;
		}

		public override DateTime getFileCreatedDate() => 
			this._binaryFile.getCreationDate();
	}
}
