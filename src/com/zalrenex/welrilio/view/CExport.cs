namespace com.zalrenex.welrilio.view
{
	using System.Collections.Generic;
	using System.Threading;
	using Newtonsoft.Json.Linq;
	using com.zalrenex.welrilio.model;
	using com.zalrenex.welrilio.view.Forms;
	using com.zalrenex.welrilio.view.exporter;
	using com.zalrenex.binary;
	using com.zalrenex.binary.datafile;
	using com.zalrenex.binary.export;
	using com.zalrenex.binary.export.exporter;
	using IExporter = com.zalrenex.binary.export.exporter.IExporter;
	using ExporterServices = com.zalrenex.welrilio.view.exporter.ExporterServices;
	using com.zalrenex.units;
	using com.zalrenex.wijilib.config;
	using System;

	/// <summary>
	/// Controller for the VExport, communicate with the plugins for 
	/// export format and export with the chosen format.
	/// </summary>
	/// <seealso cref="com.zalrenex.welrilio.view.ICExport" />
	public class CExport : ICExport
	{
		IVExport _view;
		Thread _asyncExport;
		List<WriteErrorEventArgs> _writeErrors;
		bool _cancelExport = false;

		/// <summary>
		/// Initialize the VExport form.
		/// </summary>
		/// <returns></returns>
		public IVExport getView()
	{
		if(_view==null)
		{
			_view = ViewServices.getInstance().GetExport();
			_view.setController(this);
		}

		return _view;
	}

		/// <summary>
		/// Get the Export Form with the sensor and the device selected.
		/// </summary>
		/// <param name="sensor">The selected sensor's name.</param>
		/// <param name="type">The selected device's name</param>
		public void Export(string sensor, string type)
	{
		List<SavedDevice> savedDevices = DeviceUtilities.getSavedDevices();
		IExportDefinition[] availableFormat = ExporterServices.getInstance ().getSavedDefinitions(LocalDirectory.getApplicationDataPath());

		getView().setAvailableExportDefinition(availableFormat);
		getView().setSavedSensors(savedDevices);
		getView().setCurrentSensor(sensor);
		if (!string.IsNullOrEmpty(type))
		{
			foreach (IExportDefinition format in availableFormat)
			{
				if (format.getName() == type)
				{
					getView().setType(format);
					break;
				}
			}
		}
		getView().show();
	}
		/// <summary>
		/// Executes the export in a sperate thread.
		/// </summary>
		/// <param name="toExport">Stat saved to export</param>
		/// <param name="type">The export type to use</param>
		/// <param name="begin">The start date, if defined</param>
		/// <param name="end">the last date, if defined</param>
		public void DoExportAsync(List<ISavedDeviceData> toExport,IExportDefinition type,DateTime? begin, DateTime? end)
	{
		_asyncExport = new Thread(new ParameterizedThreadStart(doExportAsync));
		_asyncExport.IsBackground = true;
		_asyncExport.Start(new object[] { toExport, type,begin,end });
	}

        /// <summary>
        /// Runs on the background thread started by DoExportAsync. Expects a four-element object
        /// array of recordings, definition, begin and end. Any other argument reports an empty
        /// finished export.
        /// </summary>
        private void doExportAsync(object obj)
        {            
            IExporter exporter = null;
            if (obj is object[])
            {
                object[] arr = obj as object[];
                if (arr.Length == 4)
                {
                    List<ISavedDeviceData> toExport = (List<ISavedDeviceData>)arr[0];
                    IExportDefinition type = (IExportDefinition)arr[1];
                    DateTime? begin = arr[2] as DateTime?;
                    DateTime? end = arr[3] as DateTime?;

                    exporter = DoExport(toExport, type, begin, end);

                    // Starting below zero lets a first reading of 0 be published. After that only
                    // rising, non-NaN values reach the view.
                    float lastPublish = -1;
                    while (exporter != null)
                    {
                        float progress = exporter.getExportProgression();
                        // This method allow to stop the export.
                        if (_cancelExport)
                            exporter.cancel();
                        if (progress > lastPublish && !float.IsNaN(progress))
                        {
                            _view.setProgress(progress);
                            lastPublish = progress;
                        }
                        Thread.Sleep(50);
                        // The loop ends only when 100 is published. An exporter that stops below
                        // 100 keeps this thread polling.
                        if (lastPublish >= 100)
                            break;
                    }
                    // Files whose export failed are removed from the exported list.
                    if(exporter!=null)
                    foreach(ISensorExportInfos sensorInfos in exporter.getSensorExportInfos())
                    {
                        foreach(IExportElement element in sensorInfos.getElements())
                        {
                            if(element is FileExportInfo fexp&&fexp.getError()>0)
                            {
                                
                                // Only the first recording whose path matches a failed file is
                                // removed, so toExport ends up holding just the recordings that
                                // exported cleanly.
                                for(int i=0;i<toExport.Count;i++)
                                {
                                    if(toExport[i].getFilePath()== fexp.getFilePath())
                                    {
                                        toExport.RemoveAt(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The pause gives the view time to show the final progress before the finished
                    // state replaces it.
                    Thread.Sleep(800);
                    // Inform the view that the export is finished
                    if (_writeErrors!=null&&_writeErrors.Count==0)
                        _writeErrors=null;
                    getView().exportFinished(toExport, _writeErrors, exporter != null ? new List<string>(exporter.getWritenFilesNames()) : new List<string>());
                    return;
                }
            }
            
            // If not supported object, inform the view that the export has failed.
            if (exporter == null)
            {
                Thread.Sleep(800);
                getView().exportFinished(new List<ISavedDeviceData>(), null,new List<string>());
            }
        }

        /// <summary>
        /// Raised by the exporter while it writes. The list is created on the first error and
        /// cleared at the start of each DoExport.
        /// </summary>
        private void _exporter_WriteError(object sender, WriteErrorEventArgs e)
        {
            if (_writeErrors == null)
                _writeErrors = new List<WriteErrorEventArgs>();
            _writeErrors.Add(e);
        }

		/// <summary>
		/// Executes the export.
		/// </summary>
		/// <param name="toExport">Stat saved to export</param>
		/// <param name="type">The export type to use</param>
		/// <param name="begin">The start date, if defined</param>
		/// <param name="end">the last date, if defined</param>
		/// <returns>The exporter object used.</returns>
		public IExporter DoExport(List<ISavedDeviceData> toExport, IExportDefinition type, DateTime? begin, DateTime? end)
	{
		
			// Captured before the recordings are gathered, so every exported file carries the time
			// the export began.
			DateTime currentDate=DateTime.Now;
			_cancelExport = false;
			Dictionary<string, SensorFilesExportInfo> exportInfos = new Dictionary<string, SensorFilesExportInfo>();
			List<SensorFilesExportInfo> toExportInfos = new List<SensorFilesExportInfo>();

			foreach (ISavedDeviceData testFile in toExport)
			{
				SavedDeviceData saveDataFile = testFile as SavedDeviceData;
				if (saveDataFile  != null)
				{
					SensorFilesExportInfo sensorInfo = null;
					SavedDeviceData saveData = (SavedDeviceData)testFile;
					int dtIdBattery = DataTypeManager.getDTId(DataTypes.BATTERY);
					// Recordings are grouped per sensor by id and name joined together. Several
					// recordings of one sensor share a single SensorFilesExportInfo, and
					// toExportInfos keeps first-seen order.
					if (!exportInfos.TryGetValue(saveData.getDeviceId() + saveData.getDeviceName(), out sensorInfo))
					{
						sensorInfo = new SensorFilesExportInfo(saveData.getDeviceId(), saveData.getDeviceName(), null);
						exportInfos.Add(saveData.getDeviceId() + saveData.getDeviceName(), sensorInfo);
						toExportInfos.Add(sensorInfo);
					}
					Int64 timeOffset = saveData.getTimeOffset();
					IJIDevice device = saveData.retrieveDeviceConfig();
					
					bool withBattery = Array.IndexOf(testFile.getDataTypes(), dtIdBattery) >= 0;
					Dictionary<IDataTypeProbe, Doublet<bool?, DateTime>> addedValue = new Dictionary<IDataTypeProbe, Doublet<bool?, DateTime>>();
					//Initialize the date to add md514s df file.
					DateTime lastRetrieveDate = DateTime.MinValue;
					// The battery entry is dated from the retrieval date. If that is before 2001
					// it is treated as unset and the device load date is used.
					if (withBattery && (lastRetrieveDate.Year < 2001))
						lastRetrieveDate = testFile.getRetrievalDate();
					if (withBattery && (lastRetrieveDate.Year < 2001))
						lastRetrieveDate = device.getDeviceLoadedDate();

					DataTypeProbe.get(dtIdBattery, 0);
					Doublet<bool?, DateTime> lastData = null;
					string[] files = testFile.retrieveAllFiles();
					for (int i = 0; i < files.Length; i++)
					{
						string path = files[i];
					// Cancelling while recordings are collected returns null, so no exporter is
					// created and the thread reports an empty result.
					if (_cancelExport)
							return null;
						// Only files ending in "bin", "_" or "csv" are exported. Other files of
						// the recording are skipped.
						if (path.EndsWith("bin") || path.EndsWith("_") || path.EndsWith("csv"))
					{
						FileExportInfo info = sensorInfo.AddFile(path);
							try
							{
								// Add the device config to the export
								if (device != null)
								{
									// Offsets from -5 to 5 are treated as none and not applied.
									if (timeOffset > 5 || timeOffset < -5)
										info.setTimeOffset(timeOffset);
									info.setInformations(DeviceUtilities.getDeviceInformations(device));
									// Add the battery datas to the export
									if (withBattery)
									{
										for (int j = 0; j < info.getDataTypes().Length; j++)
										{
											if (info.getDataTypes()[j].isSameDataType(DataTypes.BATTERY))
											{

												// For each battery probe, this keeps the latest
												// final measurement across all files of the
												// recording. Key is true when that reading is
												// non-zero, and null means no reading was found.
												if (!addedValue.TryGetValue(info.getDataTypes()[j], out lastData))
													addedValue.Add(info.getDataTypes()[j], lastData = new Doublet<bool?, DateTime>(null, DateTime.MinValue));
												IMeasurement[] measures = info.getStatements();
												if (measures != null && measures.Length > 0)
												{
													// Take the last value of the df file and add this one to the dates to add 
													// measure in the md514s file
													IMeasurement df = measures[measures.Length - 1];
													// A later file wins only if its last measurement is
													// newer than the one already stored.
													if (df.getTime() > lastData.Value)
													{
														int index = df.getDataProvider().getDataIndice(info.getDataTypes()[j]);
														if (index >= 0)
														{
															lastData.Key = df.getDataAsDouble(index) != 0;
															lastData.Value = df.getTime();
														}
													}
												}
											}
										}
									}
								}
							}
							catch
							{
							}
					}
				}
					try {
						if (withBattery)
						{
							int existingPath = 0;
							foreach (KeyValuePair<IDataTypeProbe, Doublet<bool?, DateTime>> testAdd in addedValue)
								if (testAdd.Value.Key != null)
									existingPath++;
						// Only probes with a known reading are added. The two arrays are filled in
						// the same order so that each value lines up with its probe.
						if (existingPath > 0)
						{
							object[] params_addedTypes = new object[existingPath];
							IDataTypeProbe[] addedTypes = new IDataTypeProbe[existingPath];
							existingPath = 0;
							foreach (KeyValuePair<IDataTypeProbe, Doublet<bool?, DateTime>> valueType in addedValue)
							{
								if (valueType.Value.Key != null)
								{
									params_addedTypes[existingPath] = valueType.Value.Key;
									addedTypes[existingPath] = valueType.Key;
									existingPath++;
								}
							}
							IMeasurement[] measurements = new IMeasurement[1];
							// A single synthetic measurement, stamped with lastRetrieveDate, is
							// added to the sensor as one more in-memory file.
							measurements[0] = new Measurement(lastRetrieveDate
														, SimpleDataProvider.create(addedTypes, measurements)
														, params_addedTypes);
							FileExportInfo info = new FileExportInfo(sensorInfo, new FakeBinaryFile(measurements), false, 0, 0);
							sensorInfo.getElements().Add(info);

						}

						}
					} catch {}
				}
			}

			if (_writeErrors != null)
				_writeErrors.Clear();
			if (_cancelExport) {
                
				return null;
			}

			
			// The write-error handler is attached only after BeginExport returns, so errors raised
			// during BeginExport itself are not collected.
			IExporter _exporter = type.BeginExport(toExportInfos.ToArray(), begin, end);
			_exporter.setExportDate(currentDate);
			_exporter.WriteError +=_exporter_WriteError;
			return _exporter;
		}

		/// <summary>
		/// Deletes selected stat.
		/// </summary>
		/// <param name="toDelete">Stat to delete.</param>
		/// <returns>The stat which can not be deleted.</returns>
		public List<SavedDeviceData> DoDelete(List<SavedDeviceData> toDelete)
	{
		List<SavedDeviceData> deleted = new List<SavedDeviceData>();
		foreach(SavedDeviceData d in toDelete)
		{
			if (d.retrieveFilePath() == string.Empty)
				continue;
			try
			{
				System.IO.File.Delete(d.getFilePath());
			}
			catch
			{
				deleted.Add(d);
			}
		}
		return deleted;
	}


		/// <summary>
		/// Sets the export on canceled.
		/// </summary>
		public void cancelExport()
	{
		_cancelExport = true;
	}
}
}
