/*
 * Windows Forms dialog that writes the data of a graph to files through an export definition
 * picked in a combo box. The graph-id constructor pulls the data, the visible providers and the
 * period state from GraphWindowServices. setAvailableExportDefinition can filter the definitions
 * by the measurement types present. Export checks that visible data falls in the period, disables
 * the controls and resolves the output directory. It converts the data with transformData and, for
 * definitions with boolean non-data columns, uses testOverflow to build synthetic providers from
 * measurements and saved device configurations. A background thread then polls the exporter into
 * the progress bar and posts exportFinished back to the UI thread. _cancelExport and _writeErrors
 * are shared between the UI thread and that thread.
 */
using System;
using System.IO;
using System.Windows;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using com.zalrenex.binary;
using com.zalrenex.binary.Datafiles.export;
using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export;
using com.zalrenex.binary.export.exporter;
using com.zalrenex.binary.export.columns;

using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.exporter;
using IExporter = com.zalrenex.binary.export.exporter.IExporter;
using ExporterServices = com.zalrenex.welrilio.view.exporter.ExporterServices;
using com.zalrenex.iwindows;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Provide a form to export data to file using a IDataExport.
	/// </summary>
	public class VExportNew : Form {

		/// <summary>
		/// Data type code of the boolean (overflow) measurements.
		/// </summary>
		private const int BOOLEAN_TYPE_CODE = 20;
		
		/// <summary>
		/// Assigned only by the graph-id constructor, so it stays null when the form is built with
		/// the parameterless constructor alone.
		/// </summary>
		private readonly GraphWindowServices _graphWindowServices;
		
		/// <summary>
		/// The data to export
		/// </summary>
		private Dictionary<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> _originalData;

		/// <summary>
		/// Full, unfiltered list of definitions, kept so setData and the view-all checkbox can
		/// filter again from the complete set.
		/// </summary>
		protected IExportDefinition[] _allExportDefinition;
		
		/// <summary>
		/// The FolderBrowserDialog for _folderButton
		/// </summary>
		private FolderBrowserDialog _folderBrowser;
		
		/// <summary>
		/// The current export type
		/// </summary>
		private IExportDefinition _type;
		
		/// <summary>
		/// flag to test if we are actually inside an "updating date" event.
		/// </summary>
		private int _updatingDate;
		
		/// <summary>
		/// the thread where is launch the export
		/// </summary>
		private Thread _asyncExport;

		/// <summary>
		/// Filled by cancelExport_handler from the exporter's WriteError event and cleared by
		/// DoExport. After a run it is reset to null when empty, so exportFinished then receives
		/// null.
		/// </summary>
		private List<WriteErrorEventArgs> _writeErrors;
		
		/// <summary>
		/// The data providers visible in the graph, or null if all are visible.
		/// </summary>
		protected List<IOneDataProvider> _visibleData;

		/// <summary>
		/// Indicates if we must cancel the export
		/// </summary>
		private bool _cancelExport;

		/// <summary>
		/// Three-state result of getUseArchivedConfigs: true, false, or null for a mix. It is
		/// passed on as `_withArchive != false`, so null is treated like true.
		/// </summary>
		protected bool? _withArchive = false;

		/// <summary>
		/// Creation time of the form, used as the reference date of periodic export definitions
		/// whenever the export type changes.
		/// </summary>
		private DateTime _referenceDate = DateTime.Now;
		
		/// <summary>
		/// Create a new VExport.
		/// </summary>
		public VExportNew() {	
			// The designer sets the localizer's ResourceManager to null, so the real manager is
			// assigned after InitializeComponent.
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
			// _originalData is still null here, so no filtering happens and every saved definition
			// is bound to the combo.
			setAvailableExportDefinition(
				ExporterServices.getInstance().getSavedDefinitions(LocalDirectory.getApplicationDataPath()));
		}

		private GraphWindowServices GraphWindowServices {
			get { return _graphWindowServices; }
		}

		public VExportNew(string graphId) : this() {
			_graphWindowServices = new GraphWindowServices(graphId);
			// Passes an eight-element state to the period control: two fixed outer bounds, the
			// graph's global range start and end, its selected from and to, the export date type,
			// and a null last element.
			setDates(new object[] { new DateTime(1970, 1, 1), new DateTime(2101, 1, 1).AddSeconds(-1), GraphWindowServices.GetGlobalRangeStartDate(), GraphWindowServices.GetGlobalRangeEndDate(), GraphWindowServices.GetDateRangeFrom(), GraphWindowServices.GetDateRangeTo(), GraphWindowServices.GetExportDateType(), null });
			// setData filters the definitions again before _visibleData is assigned on the next
			// line, so that filtering treats every provider as visible.
			setData(GraphWindowServices.GetExportData());
			_visibleData = GraphWindowServices.GetExportVisibleData();
		}

		/// <summary>
		/// Set the data to export
		/// </summary>
		/// <param name="data">the data to export</param>
		public void setData(Dictionary<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> data) {
			this._originalData = data;
			setAvailableExportDefinition(_allExportDefinition);
		}

		/// <summary>
		/// Test if data contains a certain measurement type
		/// </summary>
		/// <param name="dtp">The requested data type</param>
		/// <returns>True if some data exist with the same data type</returns>
		public bool hasData(IDataTypeProbe dtp)
		{
			// Walks every device's providers and returns true at the first visible one whose data
			// type and probe match dtp. For example, a dtp for probe 2 matches only a provider
			// whose probe is also 2.
			if (_originalData == null || dtp == null)
				return false;
			foreach (var dd in _originalData.Values)
			{
				if (dd.Value != null)
				{
					foreach (var dp in dd.Value)
					{
						if (_visibleData == null || _visibleData.Contains(dp))
						{
							IDataTypeProbe dt = dp.getDataTypeProbe();
							// The probe is cast to byte before comparing, so probe values are
							// compared in the 0–255 range.
							if (dtp.equals(dt.getDataType(), (byte)dt.getProbe()))
								return true;
						}
					}

				}
			}
			return false;
		}
		
		/// <summary>
		/// Set the state of the period control: bounds, selection and export date type.
		/// </summary>
		/// <param name="state">The state given to the period control</param>
		public void setDates(object state) {
			_txtPeriod.setState(state);
		}

		/// <summary>
		/// Transforms the data given to the control to a parameter for the export.
		/// </summary>
		/// <returns>The data to export</returns>
		public List<SensorDataProvidersExporter> transformData() {
			// Builds one SensorDataProvidersExporter per device entry of _originalData and returns
			// an empty list when there is no data.
			List<SensorDataProvidersExporter> ltr = new List<SensorDataProvidersExporter>();

			if (_originalData != null && _originalData.Count > 0) {
				foreach (KeyValuePair<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> kvp in _originalData) {
					// Device, serial and name come from the combined provider; the fourth argument
					// is left null.
					SensorDataProvidersExporter sfei = new SensorDataProvidersExporter(kvp.Value.Key.getDevice(), kvp.Value.Key.getDeviceSn(), kvp.Value.Key.getDeviceName(), null);
					List<IOneDataProvider> visibleProviders = new List<IOneDataProvider>();
					for (int i = 0; i < kvp.Value.Value.Length; i++) {
						// A null _visibleData means all providers are visible; otherwise only the
						// listed ones are kept.
						if (_visibleData == null || _visibleData.Contains(kvp.Value.Value[i]))
							visibleProviders.Add(kvp.Value.Value[i]);
					}
					// Sorting by data type and probe gives each device its providers in a stable
					// order, whatever order the graph held them in.
					visibleProviders.Sort(RestrictToOneDataProvider.ComparerByDataTypeProbe);
					foreach (IOneDataProvider dp in visibleProviders) {
						sfei.AddDataProvider(new ConvertedOneDataProvider(dp));
					}
					ltr.Add(sfei);
					// When the combined provider has no device name, the names are taken from the
					// saved device infos for its serial. Each named period adds its end date and
					// its name, and the name is left blank when it equals the serial.
					if (kvp.Value.Key.getDeviceName() == null) {
						List<KeyValuePair<DateTime, string>> nds = new List<KeyValuePair<DateTime, string>>();
						ISavedInfos ds;
						if (SavedFilesManager.DEFAULT.getDevicesBySn(false).TryGetValue(kvp.Value.Key.getDeviceSn(), out ds) && ds is DeviceSavedInfos) {
							foreach (NamedDeviceInfos ndi in (ds as DeviceSavedInfos).getNamedDevices()) {
								nds.Add(new KeyValuePair<DateTime, string>(ndi.getEnd(), ndi.getDeviceName() == ndi.getDeviceSn() ? "" : ndi.getDeviceName()));
							}
						}
						// Names are set only when at least one was found, so the exporter keeps
						// its null names otherwise.
						if (nds.Count > 0)
							sfei.setDeviceNames(nds);
					}
				}
			}

			return ltr;
		}

		/// <summary>
		/// Combines the per-device flags. It returns null when some device reports Key true and
		/// some reports Value true, true when only Key is reported, and false otherwise, including
		/// when _originalData is null.
		/// </summary>
		public bool? getUseArchivedConfigs() {
			if (_originalData != null) {
				bool withA = false;
				bool withoutA = false;
				foreach (var v in _originalData) {
					var t = getUseArchivedConfigs(v.Value.Key);
					if (t != null) {
						if (t.Key == true)
							withA = true;
						if (t.Value == true)
							withoutA = true;
					}
				}
				if (withA && withoutA)
					return null;
				else if (withA)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Recurses through the provider tree and returns null for a null provider. A
		/// BinaryFileDataProvider with a path sets Key from its folder; any other provider ORs the
		/// flags of its children. For example, a combined provider whose second child file lies in
		/// the ARC_DIR folder yields Key true.
		/// </summary>
		public Doublet<bool, bool> getUseArchivedConfigs(IDataProvider dp) {
			if (dp == null)
				return null;

			Doublet<bool, bool> ltr = new Doublet<bool, bool>(false, false);

			if (dp is BinaryFileDataProvider) {
				var t = (BinaryFileDataProvider)dp;
				if (t.getPath() != null) {
					// Path.GetDirectoryName drops the file name, and EndsWith matches only the end
					// of the parent folder's path against SavedFilesDirectory.ARC_DIR.
					if (Path.GetDirectoryName(t.getPath()).EndsWith(SavedFilesDirectory.ARC_DIR))
						ltr.Key = true;
					else
						ltr.Key = false;
				}
			} else {
				var dps = dp.getChildsDataProviders();
				if (dps != null) {
					foreach (var d in dps) {
						var subTr = getUseArchivedConfigs(d);
						if (subTr != null) {
							if (subTr.Key == true)
								ltr.Key = true;
							if (subTr.Value == true)
								ltr.Value = true;
						}
					}
				}
			}
			return ltr;
		}

		/// <summary>
		/// Set the available export definitions. Unless "view all" is checked, the definitions
		/// needing data types that are not in the data are left out. The last used definition
		/// is selected when available.
		/// </summary>
		/// <param name="exportDefinitions">The export definitions</param>
		public void setAvailableExportDefinition(IExportDefinition[] exportDefinitions) {
			// A null array is ignored, so the list already bound to the combo stays in place.
			if (exportDefinitions == null)
				return;

			// BeginInvoke queues the call on the UI thread and returns at once, so the combo is
			// not yet updated when a background caller continues.
			if (InvokeRequired) {
				BeginInvoke(new Act<IExportDefinition[]>(setAvailableExportDefinition), new object[] { exportDefinitions });
				return;
			}
			{
				// Stored before filtering, so later calls can start again from the complete list.
				_allExportDefinition = exportDefinitions;
			}

			// A combo that is not yet on a shown form may have no binding context; one is created
			// so the DataSource assignment below can fill the items.
			if (_cmbExportType.BindingContext == null)
				_cmbExportType.BindingContext = new BindingContext();

			IExportDefinition prefer = null;

			try
			{
				if (_originalData != null && exportDefinitions != null)
				{
					// "export.last" holds the name of the definition used by the previous export,
					// and it is matched by name to pick the preselection.
					string lastExport = Settings.Instance.getConfigValue("export.last");
					List<IExportDefinition> dfEx = new List<IExportDefinition>();
					for (int i = 0; i < exportDefinitions.Length; i++)
					{
						if (lastExport != null && exportDefinitions[i].getName() == lastExport)
							prefer = exportDefinitions[i];

						// With view-all unchecked, a definition that lists needed data types is
						// kept only when hasData finds every one of them. A definition needing A
						// and B is dropped when the data has only A. Definitions without needed
						// types are always kept.
						if (!_chkViewAll.Checked && exportDefinitions[i].getNeededDataTypes() != null && exportDefinitions[i].getNeededDataTypes().Count > 0)
						{
							bool isIn = true;
							foreach (var dtp in exportDefinitions[i].getNeededDataTypes())
							{
								if (!hasData(dtp))
								{
									isIn = false;
									break;
								}
							}
							if (isIn)
								dfEx.Add(exportDefinitions[i]);
						}
						else
							dfEx.Add(exportDefinitions[i]);
					}
					// The filtered array replaces the input only when something was dropped. When
					// nothing was dropped and view-all is unchecked, the checkbox is hidden
					// because toggling it would change nothing.
					if (dfEx.Count != exportDefinitions.Length)
						exportDefinitions = dfEx.ToArray();
					else if (!_chkViewAll.Checked)
						_chkViewAll.Visible = false;
				}
			}
			catch (Exception) { }

			// Assigning DataSource replaces all items in the combo; any exception thrown during
			// filtering above is swallowed, so the array bound here is whatever it held at that
			// point.
			_cmbExportType.DataSource = exportDefinitions;
			try
			{
				// The last-used definition is selected only when it survived the filtering. The
				// handler is then called directly so _type, the period and the directory follow
				// this selection.
				if (prefer != null && Array.IndexOf(exportDefinitions, prefer) >= 0)
				{
					_cmbExportType.SelectedItem = prefer;
					_cmb_ExportType_ValueChanged(_cmbExportType, EventArgs.Empty);
				}
			} catch(Exception) {}
		}

		/// <summary>
		/// Set the progression of the current exportation
		/// </summary>
		/// <param name="progress">The progress, between 0 and 100</param>
		public void setProgress(float progress) {
			// Invoke is synchronous, so the export thread waits until the bar is updated.
			if (InvokeRequired) {
				Invoke(new Act<float>(setProgress), progress);
				return;
			}
			if (progress < 0)
				progress = 0;
			else if (progress > 100)
				progress = 100;

			// Values are clamped to 0–100 and scaled by 10 to match the progress bar's Maximum of
			// 1000; for example, 42.5 becomes 425.
			_pgExport.Value = (int)(progress * 10);
		}

		/// <summary>
		/// Called when a user click on export button.
		/// Updates the export type from the combo box if needed, then launches the export.
		/// </summary>
		/// <param name="sender">ignored</param>
		/// <param name="e">ignored</param>
		private void _btnExport_Click(object sender, EventArgs e) {

			// Brings _type in line with the visible combo selection first, so the export uses the
			// definition the user sees.
			if (_cmbExportType.SelectedItem != _type)
				_cmb_ExportType_ValueChanged(_cmbExportType, EventArgs.Empty);

			Export();
		}

		/// <summary>
		/// Call when user click on cmb_ExportType
		/// </summary>
		/// <param name="sender">ignored</param>
		/// <param name="e">ignored</param>
		private void _cmb_ExportType_ValueChanged(object sender, EventArgs e) {
			if (_cmbExportType.SelectedItem != null) 	
				setType(_cmbExportType.SelectedItem as IExportDefinition);
		}

		/// <summary>
		/// Checks for exportable data, runs the overflow checks when needed, and starts the
		/// background export. Every early return restores the controls it disabled.
		/// </summary>
		public void Export() {
			if (_type != null)
				Settings.Instance.setConfigValue("export.last", _type.getName());

			// For each device, the scan stops at the first visible provider with a point inside
			// the period; that provider alone decides whether the device counts as boolean. Device
			// 1 with a boolean first match and device 2 with a numeric one give hasBoolean true
			// and onlyBoolean false.
			bool onlyBoolean = true;
			bool hasBoolean = false;
			bool exist = false;
			foreach (Doublet<CombinedDataProvider, IOneDataProvider[]> dd in _originalData.Values) {
				foreach (IOneDataProvider dp in dd.Value) {
					// test if item is visible.
					if (_visibleData == null || _visibleData.Contains(dp)) {
						// and latter if visible item intersect the date range
						if (dp.getFirstDataDate() < _txtPeriod.getTo() && dp.getLastDataDate() >= _txtPeriod.getFrom()) {
							// Searching from one millisecond before the start makes a point lying
							// exactly on the start date count; DateTime.MinValue means no point
							// was found.
							DateTime ddp = dp.getDateAfter(_txtPeriod.getFrom().AddMilliseconds(-1));
							if (ddp != DateTime.MinValue && ddp < _txtPeriod.getTo()) {
								if (dp.getDataTypeProbe().isSameDataType(BOOLEAN_TYPE_CODE)) {
									hasBoolean = true;
								} else {
									onlyBoolean = false;
								}
								exist = true;
								break;
							}
						}
					}
				}
			}
			// onlyBoolean stays true only when at least one boolean provider was found and no
			// other kind was.
			if (!hasBoolean)
				onlyBoolean = false;
			// Returns before any control is disabled, so nothing needs restoring here.
			if (!exist) {
				System.Windows.Forms.MessageBox.Show(TranslationManager.Default.t("VExport_NothingToExport"));
				return;
			}

			// These controls stay disabled while the export runs and are enabled again in
			// exportFinished or on the early returns below.
			_pgExport.Visible = true;
			_btnCancelExport.Visible = true;
			_txtPeriod.Enabled = false;
			_txtFilePath.Enabled = false;
			_cmbExportType.Enabled = false;
			_btnFilePath.Enabled = false;
			_btnExport.Enabled = false;

			String path = _txtFilePath.Text;
			// The folder dialog is shown only when the typed path does not exist and the
			// definition needs a directory; cancelling it restores the controls and aborts.
			if (!Directory.Exists(path) && isNeededDirectory()) {
				FolderBrowserDialog dial = getFolderBrowser();
				if (dial.ShowDialog(ViewServices.getMainForm()) == DialogResult.OK) {
					path = _txtFilePath.Text = dial.SelectedPath;
				} else {
					_pgExport.Visible = false;
					_btnCancelExport.Visible = false;
					_txtPeriod.Enabled = true;
					_txtFilePath.Enabled = true;
					_cmbExportType.Enabled = true;
					_btnFilePath.Enabled = true;
					_btnExport.Enabled = true;
					return;
				}
			}
			// The path is handed to the definition even when it needs no directory.
			_type.setDirectory(path);

			// An unset start (DateTime.MinValue or ETCU.EPOCH0) becomes null. Any other start is
			// moved one millisecond earlier, so 08:00:00.000 becomes 07:59:59.999, as in the scan
			// above.
			DateTime? start = _txtPeriod.getFrom();
			if (start.Equals(DateTime.MinValue) || start.Equals(ETCU.EPOCH0))
				start = null;
			else if (start.HasValue)
				start = start.Value.AddMilliseconds(-1);

			// An unbounded end becomes null; DoExport later adds one second to a non-null end.
			DateTime? end = _txtPeriod.getTo();
			if (end.Equals(DateTime.MaxValue))
				end = null;

			List<SensorDataProvidersExporter> data = transformData();

			List<IDataTypeProbe> overflowProbes = new List<IDataTypeProbe>();
			// Non-null only when the definition has boolean columns that are not data columns;
			// otherwise the overflow step is skipped.
			overflowProbes = testExportNeedsOverflows(_type);
			if (overflowProbes != null) {
				// Computed before getSensorOvConfigs, which reads _withArchive when loading the
				// named devices.
				_withArchive = getUseArchivedConfigs();
				List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>> overflowsToAdd = new List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>>();

				Dictionary<SensorDataProvidersExporter, Dictionary<int, SortedList<DateTime, bool?>>> sensorOvConfigs = getSensorOvConfigs(data, overflowProbes);

				// testOverflow appends synthetic providers to overflowsToAdd and returns one
				// result per sensor and probe for ovResultToUser.
				var test = testOverflow(data, _type, start, end, overflowProbes, overflowsToAdd, sensorOvConfigs);

				// The user is consulted only when the definition needs the boolean type with probe
				// 255 and the data is not purely boolean; a refusal restores the controls and
				// aborts.
				if (DataTypeProbe.Contains(_type.getNeededDataTypes()?.ToArray(), DataTypeProbe.get(BOOLEAN_TYPE_CODE, 255)) && !onlyBoolean && !ovResultToUser(test)) {
					_pgExport.Visible = false;
					_btnCancelExport.Visible = false;
					_txtPeriod.Enabled = true;
					_txtFilePath.Enabled = true;
					_cmbExportType.Enabled = true;
					_btnFilePath.Enabled = true;
					_btnExport.Enabled = true;
					return;
				}

				// Synthetic SimpleDataProviders take the sensor's serial and name before they are
				// attached, so they carry the same identity as the device they join.
				foreach (var pair in overflowsToAdd) {
					if (pair.Value is SimpleDataProvider) {
						((SimpleDataProvider)pair.Value).setDeviceSn(pair.Key.getSensorSn());
						((SimpleDataProvider)pair.Value).setDeviceName(pair.Key.getSensorName());
					}
					pair.Key.AddDataProvider(pair.Value);
				}
			}

			launchAsyncExport(data, _type, start, end);
		}


		/// <summary>
		/// Returns null unless the overflow probes include the boolean type with probe 255. For
		/// devices whose serial has one of two prefixes, it reads the saved valid configurations of
		/// matching named devices. Each one recording with an IsOverflow state and a StateDate adds
		/// that date and state under key 0, giving sensor → probe → sorted date → state.
		/// </summary>
		public Dictionary<SensorDataProvidersExporter, Dictionary<int, SortedList<DateTime, bool?>>> getSensorOvConfigs(List<SensorDataProvidersExporter> data, List<IDataTypeProbe> overflowProbes) {
			Dictionary<SensorDataProvidersExporter, Dictionary<int, SortedList<DateTime, bool?>>> ltr = null;

			if (overflowProbes == null || !DataTypeProbe.Contains(overflowProbes.ToArray(), DataTypeProbe.get(BOOLEAN_TYPE_CODE, 255)))
				return ltr;

			Dictionary<string, ISavedInfos> namedDevices = null;
			foreach (var t in data) {
				if (t.getSensorSn() != null && (t.getSensorSn().StartsWith("IJM") || t.getSensorSn().StartsWith("IJT"))) {

					if (namedDevices == null) {
						// The named devices are loaded once, on the first matching sensor, and
						// reused for the rest.
						namedDevices = SavedFilesManager.DEFAULT.getNamedDevices(_withArchive != false);
					}

					foreach (var dev in namedDevices) {
						// A saved device matches when its key starts with the sensor's serial or
						// ends with its name, which fits keys built as serial, space, name as in
						// asyncExport.
						if ((t.getSensorSn() != null && dev.Key.StartsWith(t.getSensorSn())) || (t.getSensorName() != null && dev.Key.EndsWith(t.getSensorName()))) {
							foreach (var cf in dev.Value.getConfigurations()) {
								IJIDevice ijid = cf.getDeviceConfig(false);
								if (ijid != null && !cf.isInvalid()) {
									object ovProbeRecording;
									IDictionary<string, object> selectors = ijid.getDeviceState().toDictionary();
									if (selectors.TryGetValue("IsRecording", out ovProbeRecording)) {
										// IsRecording may be stored as a bool or as the string
										// "1"; any other value skips the configuration.
										if (true.Equals(ovProbeRecording) || "1".Equals(ovProbeRecording)) {
											if (selectors.TryGetValue("IsOverflow", out ovProbeRecording)) {
												if (ovProbeRecording is bool || ovProbeRecording is string) {
													// A string state counts as true only when it is
													// exactly "1" or "True".
													bool state = (ovProbeRecording is bool) ? (bool)ovProbeRecording : ((string)ovProbeRecording == "1" || (string)ovProbeRecording == "True");

													DateTime stateDate = DateTime.MinValue;
													if (selectors.TryGetValue("StateDate", out ovProbeRecording)) {
														if (ovProbeRecording is DateTime || ovProbeRecording is string) {
															// A string StateDate must be fourteen digits, year
															// through seconds; a malformed one makes ParseExact
															// throw a FormatException, and nothing in this
															// method catches it.
															stateDate = (ovProbeRecording is DateTime) ? (DateTime)ovProbeRecording : DateTime.ParseExact((string)ovProbeRecording, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
														}
													}

													// States without a usable date are skipped, so every
													// stored entry has a real date.
													if (stateDate != DateTime.MinValue && stateDate != DateTime.MaxValue) {
														if (ltr == null)
															ltr = new Dictionary<SensorDataProvidersExporter, Dictionary<int, SortedList<DateTime, bool?>>>();
														Dictionary<int, SortedList<DateTime, bool?>> svc = null;
														if (!ltr.TryGetValue(t, out svc))
															ltr[t] = svc = new Dictionary<int, SortedList<DateTime, bool?>>();
														SortedList<DateTime, bool?> ss = null;
														if (!svc.TryGetValue(0, out ss))
															svc[0] = ss = new SortedList<DateTime, bool?>();
														// A second state on the same date overwrites the
														// first.
														ss[stateDate] = state;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return ltr;
		}

		/// <summary>
		/// Returns false at the first probe with NO_VALUE or SEEMS_TO_START_AFTER, after an
		/// informational question whose answer is ignored. DURING_VALUE messages are gathered and
		/// put to the user at the end, and the answer is returned; with only OK or BEFORE_VALUE
		/// results it returns true without asking.
		/// </summary>
		protected bool ovResultToUser(Dictionary<SensorDataProvidersExporter, Dictionary<IDataTypeProbe, OverflowTestResult>> ovResult) {
			string extra = TranslationManager.Default.t("VExport_Ov_Extra");

			string information = "";
			OverflowTestResult worthtest = OverflowTestResult.OK;

			foreach (KeyValuePair<SensorDataProvidersExporter, Dictionary<IDataTypeProbe, OverflowTestResult>> pair in ovResult) {
				// Label is "serial / name" when both are present, otherwise the name when present,
				// otherwise the serial.
				string devinfo = !string.IsNullOrEmpty(pair.Key.getSensorSn()) && !string.IsNullOrEmpty(pair.Key.getSensorName())
					? pair.Key.getSensorSn() + " / " + pair.Key.getSensorName() :
					!string.IsNullOrEmpty(pair.Key.getSensorName()) ? pair.Key.getSensorName() : pair.Key.getSensorSn();
				foreach (var r in pair.Value) {
					string probeinfo = "";
					// Probe 255 gets no probe text; any lower probe number is inserted into the
					// message.
					if (r.Key.getProbe() < 255) {
						probeinfo = string.Format(TranslationManager.Default.t("VExport_Ov_OnProbe"), r.Key.getProbe());
					}
					if (r.Value == OverflowTestResult.NO_VALUE) {
						ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("VExport_Ov_Title"),
							string.Format(TranslationManager.Default.t("VExport_Ov_NoValue"), devinfo, probeinfo) + extra, true);
						return false;
					} else if (r.Value == OverflowTestResult.SEEMS_TO_START_AFTER) {
						ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("VExport_Ov_Title"),
							string.Format(TranslationManager.Default.t("VExport_Ov_After"), devinfo, probeinfo) + extra, true);
						return false;
					} else if (r.Value == OverflowTestResult.DURING_VALUE) {
						worthtest = OverflowTestResult.DURING_VALUE;
						information += string.Format(TranslationManager.Default.t("VExport_Ov_During"), devinfo, probeinfo);
					}
				}
			}

			if(worthtest == OverflowTestResult.DURING_VALUE)
				return ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("VExport_Ov_Title"), information + extra + TranslationManager.Default.t("VExport_Ov_Continue"), false);

			return true;
		}


		/// <summary>
		/// called when the export is finish. Remove progress stuff and display 
		/// a summary in the _lblError label, and a dialog if some files could not be written.
		/// </summary>
		/// <param name="exported">the exported sensors</param>
		/// <param name="writeErrors">the write errors, or null</param>
		/// <param name="writenFiles">the names of the written files</param>
		public void exportFinished(List<SensorDataProvidersExporter> exported, List<WriteErrorEventArgs> writeErrors, List<string> writenFiles) {
			// BeginInvoke posts the call to the UI thread, so the export thread does not wait for
			// the summary.
			if (InvokeRequired) {
				this.BeginInvoke(new Act<List<SensorDataProvidersExporter>, List<WriteErrorEventArgs>, List<string>>(exportFinished), exported, writeErrors, writenFiles);
				return;
			}

			try {
				int sensors = exported.Count, errSensor = 0;

				// Hides and clears the label before it is filled again below.
				CheckExport();
				
				// After sorting, the files are walked from the end and a name equal, ignoring
				// case, to the one before it is removed. For example, a.csv, A.csv, b.csv sorted
				// leave two files.
				writenFiles.Sort();
				for (int i = writenFiles.Count - 1; i > 0; i--) {
					if (i > 0 && String.Compare(writenFiles[i], writenFiles[i - 1], StringComparison.OrdinalIgnoreCase) == 0) {
						writenFiles.RemoveAt(i);
					}
				}

				// Write errors are listed in one error dialog as markup, each with the file name
				// and the exception message.
				if (writeErrors != null && writeErrors.Count > 0) {
					StringBuilder sb = new StringBuilder("<h1 color=red>").Append(TranslationManager.Default.t("VExport_WriteErrors_Title")).Append("</h1><ul>");

					foreach (WriteErrorEventArgs we in writeErrors) {
						sb.Append("<li><b> ").Append(TranslationManager.Default.t("VExport_WriteErrors_File")).Append(" : ").Append(we.FileName).AppendLine("</b><br /><span color=#B22222>").Append(we.Exception.Message).Append("</span></li>").AppendLine();
					}
					sb.Append("</ul>");
					ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("VExport_WriteErrors_Title"), sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
				
				// The summary gives the file and sensor counts, the directory when the definition
				// needs one, and the error counts; it turns red when there are errors and dark
				// green otherwise.
				_lblError.Text = string.Format(TranslationManager.Default.t("VExport_Resume_Base"), writenFiles.Count, sensors );
				if(isNeededDirectory())
					_lblError.Text += string.Format(TranslationManager.Default.t("VExport_Resume_Directory"), _txtFilePath.Text );
				if(errSensor > 0)
					_lblError.Text += string.Format(TranslationManager.Default.t("VExport_Resume_ErrorsSensor"), errSensor);
				if(writeErrors != null && writeErrors.Count > 0)
					_lblError.Text += string.Format(TranslationManager.Default.t("VExport_Resume_ErrorsWrite"), writeErrors.Count );
				_lblError.ForeColor = (errSensor > 0 || ( writeErrors != null && writeErrors.Count > 0 ) ? Color.Red : Color.DarkGreen);

				_lblError.Visible = true;
			} catch {
			}
			
			_pgExport.Visible = false;
			_btnCancelExport.Visible = false;
			_txtPeriod.Enabled = true;
			_txtFilePath.Enabled = true;
			_cmbExportType.Enabled = true;
			_btnFilePath.Enabled = true;
			_btnExport.Enabled = true;

			alterateExportedFiles();
		}

		/// <summary>
		/// Called when the text of _txtFilePath changes. If the directory exists,
		/// it is saved as the export directory of the current export type.
		/// </summary>
		/// <param name="sender">ignored</param>
		/// <param name="e">ignored</param>
		private void _txtFilePath_TextChanged(object sender, EventArgs e) {
			// Every existing directory, whether typed or chosen, is saved at once under the
			// current definition's name. Paths that do not exist are not saved.
			if (Directory.Exists(_txtFilePath.Text)) {
				Settings.Instance.setExportDirectory(_type.getName(), _txtFilePath.Text);
				Settings.Instance.Save();
				CheckExport();
			}
		}

		/// <summary>
		/// One dialog is created lazily and reused; its start path and text are reset on every
		/// call.
		/// </summary>
		public FolderBrowserDialog getFolderBrowser() {
			if (_folderBrowser == null) {
				_folderBrowser = new FolderBrowserDialog();
			}
			_folderBrowser.ShowNewFolderButton = true;
			_folderBrowser.SelectedPath = _txtFilePath.Text;
			_folderBrowser.Description = TranslationManager.Default.t("VExport_FolderBrowserText");

			return _folderBrowser;
		}

		private void _folderButton_Click(object sender, EventArgs e) {
			FolderBrowserDialog dia = getFolderBrowser();

			if (dia.ShowDialog(ViewServices.getMainForm()) == DialogResult.OK) {
				_txtFilePath.Text = dia.SelectedPath;
			}
		}

		/// <summary>
		/// Can be called from any thread: it re-enters through the main form's Invoke and returns
		/// the chosen folder, or null when the dialog is cancelled.
		/// </summary>
		public string getFolder() {
			if (ViewServices.getMainForm().InvokeRequired) {
				return (string)ViewServices.getMainForm().Invoke(new Fun<string>(getFolder));
			}
			FolderBrowserDialog dia = getFolderBrowser();

			if (dia.ShowDialog(ViewServices.getMainForm()) == DialogResult.OK) {
				return dia.SelectedPath;
			} else {
				return null;
			}
		}

		/**
		 * Test if the current exporter need a directory to export to.
		 **/
		private bool isNeededDirectory() {
			return _type != null ? _type.needDirectory() : false;
		}
		
		/// <summary>
		/// Called when an item in combo box is selected.
		/// Sets the current export type, updates the period and the export directory.
		/// </summary>
		/// <param name="type">The type of export to use</param>
		public void setType(IExportDefinition type) {
			// When the combo shows another item, setting SelectedItem raises SelectedIndexChanged.
			// That re-enters setType through _cmb_ExportType_ValueChanged with matching selection,
			// and the second branch then does the work.
			if (InvokeRequired) {
				Invoke(new Act<IExportDefinition>(setType), new object[] { type });
			} else {
				if (_cmbExportType.SelectedItem != type)
					_cmbExportType.SelectedItem = type;
				else if (_type != type) {
					// _type is assigned first so the period update and the saved directory lookup
					// use the new definition; setting the path text then saves it back under that
					// same name when it exists.
					_type = type;
					UpdateDateFromPeriodicExportType(_referenceDate);
					if(_type != null)
						_txtFilePath.Text = Settings.Instance.getExportDirectory(_type.getName());

					alterateExportedFiles();
					CheckExport();
				}
			}
		}

		/// <summary>
		/// When the current export type is periodic, updates the period control
		/// from the reference date.
		/// </summary>
		/// <param name="referenceDate">the reference date of the period</param>
		public void UpdateDateFromPeriodicExportType(DateTime referenceDate) {
			// The counter is raised around the update, and finally lowers it again even if the
			// update throws, keeping it balanced also when calls nest.
			if (_type is PeriodExportDefinition) {
				_updatingDate++;
				try {
					((PeriodExportDefinition)_type).setReferenceDate(referenceDate);
					_txtPeriod.updateFromTo(((PeriodExportDefinition)_type).getBeginDate(),((PeriodExportDefinition)_type).getEndDate());
				} finally {
					_updatingDate--;
				}
			}
		}

		/// <summary>
		/// Hides the export progress and displays a label.
		/// </summary>
		/// <returns>true if no error</returns>
		public bool CheckExport() {
			try {
				_lblError.Visible = false;
				_btnExport.Enabled = true;
				_lblError.Text = "";
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Called when the user clicks the cancel button. Requests the cancellation of the export.
		/// </summary>
		/// <param name="a">ignored</param>
		/// <param name="b">ignored</param>
		private void _btnCancelExport_Click(object a, EventArgs b) {
			// The button is disabled so the request cannot be repeated. The export thread forwards
			// it to the exporter on its next poll, at most about 50 ms later.
			_btnCancelExport.Enabled = false;
			cancelExport();
		}

		/// <summary>
		/// Starts the export in a background thread.
		/// </summary>
		private void launchAsyncExport(List<SensorDataProvidersExporter> data, IExportDefinition type, DateTime? begin, DateTime? end) {
			// A background thread does not keep the process alive at exit; both its cultures are
			// copied from the UI culture so formatting and translations match the interface.
			_asyncExport = new Thread(new ParameterizedThreadStart(asyncExport));
			_asyncExport.IsBackground = true;
			_asyncExport.Name = "Export";
			_asyncExport.CurrentCulture = _asyncExport.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
			// The four arguments are packed in the order asyncExport unpacks them.
			_asyncExport.Start(new object[] { data, type, begin, end });
		}

		/**
		 * Do the actual exportation.
		 * Must be called in a separate thread.
		 */
		private void asyncExport(object data) {
			// Any other payload skips the export and reports an empty result after a short pause.
			IExporter vsbdd = null;
			if (data is object[] && ((Object[])data).Length == 4) {
				object[] info = (object[])data;
				List<SensorDataProvidersExporter> sds = (List<SensorDataProvidersExporter>)info[0];
				IExportDefinition ied = (IExportDefinition)info[1];
				DateTime? from = info[2] as DateTime?;
				DateTime? end = info[3] as DateTime?;
				float last = -1;
				
				try {
					Dictionary<string, ISavedInfos> namedDevices = null;
					foreach (SensorDataProvidersExporter se in sds) {
						// A null bound falls back to the sensor's own first or last data date.
						DateTime start = from == null ? se.getFirstDataDate() : from.Value;
						DateTime stop = end == null ? se.getLastDataDate() : end.Value;
						
						ISavedInfos sfi = null;
						if (namedDevices == null)
							namedDevices = SavedFilesManager.DEFAULT.getNamedDevices(_withArchive != false);
						// Named devices are keyed by serial, a space, then the name.
						if (namedDevices.TryGetValue(se.getSensorSn() + " " + se.getSensorName(), out sfi)) {
							foreach (ConfigFileInfo cf in sfi.getConfigurations()) {
								IJIDevice ijid = cf.getDeviceConfig(false);
								if (ijid != null && !cf.isInvalid()) {
									// The first valid configuration whose end date lies inside the
									// sensor's window provides the device informations.
									if (cf.getEndDate() >= start && cf.getEndDate() <= stop) {
										se.setInformations(DeviceUtilities.getDeviceInformations(ijid));
										break;
									}
								}
							}
						}
					}
				} catch (Exception e) {
					// A failure here is only traced, and the export still proceeds without the
					// missing informations.
					Trace.TraceWarning("Error on filling export device infos : " + e.Message + "\n" + e.StackTrace);
				}

				vsbdd = DoExport(sds, ied, from, end);

				// Polls every 50 ms, passes a pending cancel on to the exporter and pushes the
				// progress only when it grows and is not NaN. The loop exits once a reported value
				// reaches 100, or at once when there is no exporter.
				do {
					if (vsbdd == null)
						break;
					float prog = vsbdd.getExportProgression();
					if (_cancelExport) {
						vsbdd.cancel();
					}
					if (prog > last && !float.IsNaN(prog)) {
						setProgress(prog);
						last = prog;
					}
					Thread.Sleep(50);
				} while (last < 100);

				Thread.Sleep(800);
				// An empty error list becomes null so exportFinished shows no error dialog.
				if (_writeErrors != null && _writeErrors.Count == 0) {
					_writeErrors = null;
				}
				exportFinished(sds, _writeErrors, vsbdd==null?new List<string>():new List<string>(vsbdd.getWritenFilesNames()));
			} else {
				Thread.Sleep(800);
				exportFinished(new List<SensorDataProvidersExporter>(), null, new List<string>());
			}
		}
		/// <summary>
		/// Handler for the exporter's WriteError event; the list is created on the first error.
		/// </summary>
		private void cancelExport_handler(Object o, WriteErrorEventArgs err) {
			if (_writeErrors == null) {
				_writeErrors = new List<WriteErrorEventArgs>();
			}
			_writeErrors.Add(err);
		}
		
		/// <summary>
		/// Lists the boolean data types needed by the columns of the export type
		/// that are not data columns.
		/// </summary>
		/// <param name="type">The export type</param>
		/// <returns>The needed data types, or null if none</returns>
		public List<IDataTypeProbe> testExportNeedsOverflows(IExportDefinition type) {
			// Collects the distinct boolean data type probes of columns that are not DataColumns,
			// and returns null when there are none. Two boolean status columns with the same probe
			// yield a single entry.
			IDataTypeProbe probe = DataTypeProbe.fromDataType(DataTypes.BOOLEAN);
			List<IDataTypeProbe> dtpr = null;
			foreach (IExportColumnDefinition col in type.getColumns()) {
				if (DataTypeProbe.Equals(col.getDataTypeProbe(), probe) && col is com.zalrenex.binary.export.columns.DataColumn == false) {
					if (dtpr == null)
						dtpr = new List<IDataTypeProbe>();
					if (dtpr.Contains(col.getDataTypeProbe()))
						continue;
					dtpr.Add(col.getDataTypeProbe());
				}
			}
			return dtpr;
		}

		/// <summary>
		/// Returns a one-point provider repeating the measurement's value at getLastDataDate. For a
		/// value at 10:00, elements reaching 12:00 and an end of 11:00, the point is placed at
		/// 11:00. It returns null when that date is not after the measurement.
		/// </summary>
		protected IDataProvider addOverflowLastValue(DateTime date, IMeasurement lastValue, int n, SensorDataProvidersExporter sdpe, DateTime? end) {
			DateTime endDate = getLastDataDate(date, sdpe, end);
			if (endDate > lastValue.getTime()) {
				IDataTypeProbe dtpr = lastValue.getDataProvider().getDataTypesProbes()[n];
				return new FakeBinaryFile(endDate, dtpr, lastValue.getValueAsObject(n)).getProvider();
			} else {
				return null;
			}
		}

		/// <summary>
		/// Starts from the given date, takes the latest last-data date among the sensor's elements,
		/// then caps it at end when one is given.
		/// </summary>
		protected DateTime getLastDataDate(DateTime start, SensorDataProvidersExporter sfei, DateTime? end) {
			DateTime reachDate = start;
			foreach (IExportElement eed in sfei.getElements()) {
				DateTime lastData = eed.getLastDataDate();
				if (lastData > reachDate)
					reachDate = lastData;
			}
			if (end != null && reachDate > end.Value)
				reachDate = end.Value;

			return reachDate;
		}

		/// <summary>
		/// Returns the index of the measurement column whose data type and probe match, or -1.
		/// </summary>
		private int findIndice(IDataTypeProbe dtp, IMeasurement measure) {
			IDataTypeProbe[] dts = measure.getDataTypes();
			for (int n = 0; n < dts.Length; n++) {
				if (dtp.equals(dts[n].getDataType(), (byte)dts[n].getProbe())) {
					return n;
				}
			}
			return -1;
		}

		/// <summary>
		/// A null isOverflow adds both points, true only the value at start, and false only the
		/// carried last value. Nothing is added when the probe is not among the measurement's
		/// columns.
		/// </summary>
		private void addOverflow(SensorDataProvidersExporter h, IDataTypeProbe key, IMeasurement value, bool? isOverflow, DateTime start, DateTime? end, List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>> overflowsToAdd) {
			if (overflowsToAdd == null)
				return;

			int n = findIndice(key, value);
			if (n < 0)
				return;

			if (isOverflow == null || isOverflow.Value) {
				overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(h, new FakeBinaryFile(start, key, value.getValueAsObject(n)).getProvider()));
			}
			if (isOverflow == null || !isOverflow.Value) {
				IDataProvider overLast = addOverflowLastValue(start, value, n, h, end);
				if (overLast != null)
					overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(h, overLast));
			}
		}

		/// <summary>
		/// Replaces the visible set but does not filter the definitions again.
		/// </summary>
		public void updateVisibleData(Dictionary<string, IOneDataProvider> dictionary) {
			_visibleData = new List<IOneDataProvider>(dictionary.Values);
		}

		/// <summary>
		/// Same pattern as addOverflow, but with a fixed boolean value; the second point is placed
		/// at getLastDataDate without comparing it to start.
		/// </summary>
		private void addExtremium(SensorDataProvidersExporter h, IDataTypeProbe key, bool value, bool? isRecording, DateTime start, DateTime? end, List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>> overflowsToAdd) {
			if (overflowsToAdd == null)
				return;

			if (isRecording == null || isRecording.Value) {
				overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(h, new FakeBinaryFile(start, key, value).getProvider()));
			}
			if (isRecording == null || !isRecording.Value) {
				DateTime endDate = getLastDataDate(start, h, end);
				overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(h, new FakeBinaryFile(endDate, key, value).getProvider()));
			}
		}

		/// <summary>
		/// With before true, returns the latest stored state at or before date; otherwise the first
		/// one strictly after it. With states 08:00 true and 10:00 false, a date of 09:00 gives
		/// 08:00 true before and 10:00 false after. needRealValue skips null states.
		/// </summary>
		protected Doublet<DateTime, bool?> getValueBeforeAfterFromConfig(Dictionary<int, SortedList<DateTime, bool?>> sensorOvConfigs, int probe, DateTime date, bool needRealValue, bool before) {
			if (sensorOvConfigs == null)
				return null;

			SortedList<DateTime, bool?> bkfd = null;
			Doublet<DateTime, bool?> ltr = null;
			// Probe 255 merges every other probe key: the latest result for before, the earliest
			// for after.
			if (probe == 255) {
				foreach (int k in sensorOvConfigs.Keys) {
					byte prob = (byte)k;
					if (prob != 255) {
						Doublet<DateTime, bool?> t = getValueBeforeAfterFromConfig(sensorOvConfigs, prob, date, needRealValue, before);
						if (t != null) {
							if (ltr == null)
								ltr = t;
							else {
								if (before && t.Key > ltr.Key)
									ltr = t;
								if (!before && t.Key < ltr.Key)
									ltr = t;
							}
						}
					}
				}

				return ltr;
			} else {
				if (!sensorOvConfigs.TryGetValue(probe, out bkfd))
					return null;
			}

			// SortedList enumerates dates in ascending order, so the before search can stop at the
			// first later date.
			foreach (KeyValuePair<DateTime, bool?> df in bkfd) {
				if (before) {
					if (df.Key <= date) {
						if (needRealValue && !df.Value.HasValue) {
							continue;
						}
						ltr = new Doublet<DateTime, bool?>(df.Key, df.Value);
					} else {
						break;
					}
				} else if (df.Key > date) {
					if (needRealValue && !df.Value.HasValue) {
						continue;
					}
					ltr = new Doublet<DateTime, bool?>(df.Key, df.Value);
					break;
				}
			}

			return ltr;
		}

		/// <summary>
		/// Result of the overflow check for one sensor and probe; ovResultToUser blocks on NO_VALUE
		/// and SEEMS_TO_START_AFTER and asks about DURING_VALUE.
		/// </summary>
		protected enum OverflowTestResult {
			OK = 0,
			BEFORE_VALUE = 1,
			DURING_VALUE = 2,
			NO_VALUE = 3,
			SEEMS_TO_START_AFTER = 4
		}

		/// <summary>
		/// For each sensor and needed probe, locates boolean data around begin and end, classifies
		/// the situation and appends synthetic providers. The values come either from the
		/// measurements or from the saved configuration states. lBF and lBA track the first and
		/// last known state dates, and saved states outside them but inside the period are added
		/// afterwards.
		/// </summary>
		protected Dictionary<SensorDataProvidersExporter, Dictionary<IDataTypeProbe, OverflowTestResult>> testOverflow(List<SensorDataProvidersExporter> toExport, IExportDefinition type, DateTime? begin, DateTime? end, List<IDataTypeProbe> needsOverflows, List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>> overflowsToAdd, Dictionary<SensorDataProvidersExporter, Dictionary<int, SortedList<DateTime, bool?>>> sensorOvConfigs) {
			Dictionary<SensorDataProvidersExporter, Dictionary<IDataTypeProbe, OverflowTestResult>> ltr = new Dictionary<SensorDataProvidersExporter, Dictionary<IDataTypeProbe, OverflowTestResult>>();			
			if (needsOverflows == null)
				needsOverflows = testExportNeedsOverflows(type);
			if (needsOverflows != null) {
				
				DateTime lBF = DateTime.MinValue;
				DateTime lBA = DateTime.MinValue;
				
				
				foreach (SensorDataProvidersExporter s in toExport) {
					ltr[s] = new Dictionary<IDataTypeProbe, OverflowTestResult>();

					foreach (IDataTypeProbe dtp in needsOverflows) {
						// The first and last state dates are those of this device and state.
						lBF = lBA = DateTime.MinValue;
						if (begin != null) {
							IMeasurement previous = s.findPreviousData(begin.Value, dtp, null);
							IMeasurement next = s.findNextData(begin.Value, dtp, null);

							// A next value after the end cannot describe the period, so it is
							// treated as missing.
							bool beyond = next != null && end != null && next.getTime() > end;
							// Real data on both sides of begin, within the end, goes to the OK
							// branch; otherwise the nearest usable value is searched.
							if (previous == null || next == null || previous.getTime() == DateTime.MinValue || next.getTime() == DateTime.MaxValue || beyond) {
								if (previous != null && previous.getTime() != DateTime.MinValue) {
									lBF = previous.getTime();
									addOverflow(s, dtp, previous, null, begin.Value, end, overflowsToAdd);
									ltr[s][dtp] = OverflowTestResult.BEFORE_VALUE;
								} else if (next != null && next.getTime() != DateTime.MaxValue && !beyond) {
									lBF = next.getTime();
									addOverflow(s, dtp, next, false, begin.Value, end, overflowsToAdd);
									ltr[s][dtp] = OverflowTestResult.DURING_VALUE;
								} else {
									Dictionary<int, SortedList<DateTime, bool?>> overSvConf = null;
									if (sensorOvConfigs != null && sensorOvConfigs.TryGetValue(s, out overSvConf)) {
										Doublet<DateTime, bool?> overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), begin.Value, true, true);
										Doublet<DateTime, bool?> overValueS = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), begin.Value, true, false);
										
										beyond = overValueS != null && end != null && overValueS.Key > end.Value;
										if (overValue != null) {
											addExtremium(s, dtp, overValue.Value.Value, null, begin.Value, end, overflowsToAdd);
											ltr[s][dtp] = OverflowTestResult.BEFORE_VALUE;
										} else if (overValueS != null && !beyond) {
											addExtremium(s, dtp, overValueS.Value.Value, false, begin.Value, end, overflowsToAdd);
											ltr[s][dtp] = OverflowTestResult.DURING_VALUE;
										} else {
											ltr[s][dtp] = OverflowTestResult.NO_VALUE;
										}
									} else {
										ltr[s][dtp] = OverflowTestResult.NO_VALUE;
									}
								}
							} else {
								lBF = previous.getTime();
								// The last value before the end is carried up to the period's last
								// data date.
								IMeasurement nextM = s.findPreviousData(end.HasValue ? end.Value : DateTime.MaxValue, dtp, null);
								lBA = nextM.getTime();
								addOverflow(s, dtp, nextM, false, begin.Value, end, overflowsToAdd);
								ltr[s][dtp] = OverflowTestResult.OK;
							}
						} else {
							// Without a begin, the first data point of the probe decides which
							// case applies.
							IMeasurement almostFirst = s.findNextData(DateTime.MinValue, dtp, null);
							if (almostFirst != null && almostFirst.getTime() != DateTime.MaxValue
								&& almostFirst.getTime() != DateTime.MinValue) {
								if (end != null && end.Value < almostFirst.getTime()) {

									Dictionary<int, SortedList<DateTime, bool?>> overSvConf = null;
									if (sensorOvConfigs != null && sensorOvConfigs.TryGetValue(s, out overSvConf)) {
										Doublet<DateTime, bool?> overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), end.Value, true, true);
										bool didbegin = overValue != null && end != null && overValue.Key > end.Value;
										if (didbegin) {
											overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), end.Value, false, true);//get extremum before end.
											didbegin = overValue != null && end != null && overValue.Key > end.Value;
											if (!didbegin) {
												if (almostFirst != null) {
													int ind = almostFirst.getDataProvider().getDataIndice(dtp);
													if (ind >= 0) {
														overValue.Value = almostFirst.getDataAsDouble(ind) == 0 ? false : true;
													} else {
														didbegin = true;
													}
												} else {
													Doublet<DateTime, bool?> overValnext = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), DateTime.MinValue, true, false);
													if (overValnext != null) {
														overValue.Value = overValnext.Value;
													} else {
														didbegin = true;
													}
												}
											}
										}
										// No period start here: the saved state is carried from its own date.
										// No saved state before the end means the device seems to start after.
										if (!didbegin && overValue != null) {
											addExtremium(s, dtp, overValue.Value.Value, false, overValue.Key, end, overflowsToAdd);
											ltr[s][dtp] = OverflowTestResult.DURING_VALUE;
										} else {
											ltr[s][dtp] = OverflowTestResult.SEEMS_TO_START_AFTER;
										}
									} else {
										ltr[s][dtp] = OverflowTestResult.SEEMS_TO_START_AFTER;
									}
								} else if (overflowsToAdd != null) {
									// The last value before the end, or the first value when none
									// is found, is carried from its own time to the end.
									IMeasurement prenez = s.findPreviousData(end.HasValue ? end.Value : DateTime.MaxValue, dtp, null);
									if (prenez != null && prenez.getTime() != DateTime.MinValue && prenez.getTime() != DateTime.MaxValue) {
										addOverflow(s, dtp, prenez, false, prenez.getTime(), end, overflowsToAdd);
									} else {
										addOverflow(s, dtp, almostFirst, false, almostFirst.getTime(), end, overflowsToAdd);
									}
									ltr[s][dtp] = OverflowTestResult.DURING_VALUE;
								}
							} else {
								Dictionary<int, SortedList<DateTime, bool?>> overSvConf = null;
								if (sensorOvConfigs != null && sensorOvConfigs.TryGetValue(s, out overSvConf)) {
									// Walks the saved states backwards from the end, one
									// millisecond before each found date, adding every state once.
									// With states at 08:00 and 10:00 and an end of 12:00, it adds
									// 10:00 then 08:00, with lBA at 10:00 and lBF at 08:00.
									Doublet<DateTime, bool?> overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), end.HasValue ? end.Value : DateTime.MaxValue, true, true);
									if (overValue != null) {
										lBA = overValue.Key;
										if (overflowsToAdd != null) {
											while (overValue != null) {
												overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(s, new FakeBinaryFile(overValue.Key, dtp, overValue.Value).getProvider()));
												overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), overValue.Key.AddMilliseconds(-1), true, true);
												if (overValue != null)
													lBF = overValue.Key;
											}
										}
										ltr[s][dtp] = OverflowTestResult.DURING_VALUE;
									} else {
										ltr[s][dtp] = OverflowTestResult.NO_VALUE;
									}
								} else {
									ltr[s][dtp] = OverflowTestResult.NO_VALUE;
								}
							}
						}
						// When no last date is known yet, the last measurement before the end
						// supplies it.
						if (lBA == DateTime.MinValue) {
							IMeasurement found = s.findPreviousData( end.HasValue ? end.Value : DateTime.MaxValue, dtp, null);
							if (found != null && found.getTime() != DateTime.MaxValue)
								lBA = found.getTime();
						}
						// Saved states after the last known date are added going forward, one
						// millisecond past each, until a state lies beyond the end.
						if (end == null || (lBA != DateTime.MinValue && lBA < end.Value)) {
							Dictionary<int, SortedList<DateTime, bool?>> overSvConf = null;
							if (sensorOvConfigs != null && sensorOvConfigs.TryGetValue(s, out overSvConf)) {
								Doublet<DateTime, bool?> overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), lBA, true, false);
								if (overValue != null && overflowsToAdd != null) {
									while (overValue != null) {
										overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(s, new FakeBinaryFile(overValue.Key, dtp, overValue.Value).getProvider()));
										overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), overValue.Key.AddMilliseconds(1), true, false);
										if (end != null && overValue != null && overValue.Key > end.Value)
												break;
									}
								}
							}
						}

						// When no first date is known yet, the first measurement from begin
						// onwards supplies it.
						if (lBF == DateTime.MinValue) {
							IMeasurement found = s.findNextData(begin == null ? DateTime.MinValue : begin.Value, dtp, null);
							if (found != null && found.getTime() != DateTime.MinValue)
								lBF = found.getTime();
						}
						// Saved states before the first known date are added going backward until
						// a state lies before begin.
						if (begin == null || (lBF != DateTime.MinValue && lBF > begin.Value)) {
							Dictionary<int, SortedList<DateTime, bool?>> overSvConf = null;
							if (sensorOvConfigs != null && sensorOvConfigs.TryGetValue(s, out overSvConf)) {
								Doublet<DateTime, bool?> overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), lBF, true, true);
								if (overValue != null && overflowsToAdd != null) {
									while (overValue != null) {
										overflowsToAdd.Add(new KeyValuePair<SensorDataProvidersExporter, IDataProvider>(s, new FakeBinaryFile(overValue.Key, dtp, overValue.Value).getProvider()));
										overValue = getValueBeforeAfterFromConfig(overSvConf, dtp.getProbe(), overValue.Key.AddMilliseconds(-1), true, true);
										if (begin != null && overValue != null && overValue.Key < begin.Value)
											break;
									}
								}
							}
						}
					}
				}
			}
			return ltr;
		}

		#region Export SensorFilesToExport
		
		/// <summary>
		/// Do the actual export, after choosing(created) the right exporter.
		/// </summary>
		/// <param name="toExport">the sensors to export</param>
		/// <param name="type">the export type</param>
		/// <param name="begin">the start date, or null</param>
		/// <param name="end">the end date, or null</param>
		public IExporter DoExport(List<SensorDataProvidersExporter> toExport, IExportDefinition type, DateTime? begin, DateTime? end) {
			// The cancel flag and the error list are reset before each run, so a previous cancel
			// or error does not carry over.
			_cancelExport = false;
			if (this._writeErrors != null) this._writeErrors.Clear();
			if (_cancelExport)
				return null;
			// The end is widened by one second, so an end of 17:30:00 reaches the exporter as
			// 17:30:01.
			IExporter exporter = type.BeginExport(toExport.ToArray(), begin, !end.HasValue ? null : end.Value.AddSeconds(1));
			if (exporter != null)
				exporter.WriteError += cancelExport_handler;
			return exporter;
		}

		/// <summary>
		/// Set _cancelExport true. Note that this has no effect until IExporter.cancel
		/// is called.
		/// </summary>
		public void cancelExport() {
			_cancelExport = true;
		}

		/// <summary>
		/// Called when a user double-clicks the _lblError label. Opens the export directory.
		/// </summary>
		/// <param name="sender">ignored</param>
		/// <param name="e">ignored</param>
		private void _lblError_DoubleClick(object sender, EventArgs e) {
			IExportDefinition tty = _type;
			// Opens the current definition's directory through the shell when one is set.
			if (tty != null && _type.getDirectory() != null) {
				FormsUtilities.OpenWithShell(_type.getDirectory());
			}
		}
		
		/// <summary>
		/// Called when the export is finished and when the export type changes.
		/// </summary>
		private void alterateExportedFiles() {
			return;
		}
		#endregion

		private void _chkViewAll_CheckedChanged(object sender, EventArgs e) {
			// Filters again from the complete list with the new checkbox state.
			setAvailableExportDefinition(_allExportDefinition);
		}

		#region Code généré par le Concepteur Windows Form
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private ProgressBar _pgExport;
		private Button _btnCancelExport;
		/// <summary>
		/// Its SelectedIndexChanged event drives setType through _cmb_ExportType_ValueChanged.
		/// </summary>
		private LookupComboBox _cmbExportType;
				
		private Localizer.Localizer localizer1;
		private Label _lblExportType;
		private Label _lblExportDates;
		private Button _btnExport;
		/// <summary>
		/// Holds the export period; Export reads its from and to dates.
		/// </summary>
		private PeriodControl _txtPeriod;
		private TextBox _txtFilePath;
		private Button _btnFilePath;
		private Label _lblPath;
		private Label _lblError;
		private CheckBox _chkViewAll;

		
		/// <summary>
		/// Builds the layout: the progress bar Maximum is 1000 to match setProgress, the view-all
		/// box starts checked and hidden, and the localizer's ResourceManager is set to null here
		/// and assigned in the constructor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this._btnFilePath = new System.Windows.Forms.Button();
			this._txtFilePath = new System.Windows.Forms.TextBox();
			this._btnExport = new System.Windows.Forms.Button();
			this._cmbExportType = new com.zalrenex.Windows.Forms.LookupComboBox();
			this._pgExport = new System.Windows.Forms.ProgressBar();
			this._btnCancelExport = new System.Windows.Forms.Button();
			this._lblExportType = new System.Windows.Forms.Label();
			this._lblExportDates = new System.Windows.Forms.Label();
			this._txtPeriod = new com.zalrenex.welrilio.view.Forms.PeriodControl();
			this._lblPath = new System.Windows.Forms.Label();
			this._lblError = new System.Windows.Forms.Label();
			this._chkViewAll = new System.Windows.Forms.CheckBox();
			this.localizer1 = new Localizer.Localizer(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 4;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this._btnFilePath, 4, 2);
			this.tableLayoutPanel1.Controls.Add(this._txtFilePath, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this._btnExport, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this._cmbExportType, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this._pgExport, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this._btnCancelExport, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this._lblExportType, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this._lblExportDates, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this._txtPeriod, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this._lblPath, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this._lblError, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this._chkViewAll, 2, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.localizer1.SetProperty(this.tableLayoutPanel1, null);
			this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
			this.tableLayoutPanel1.RowCount = 7;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(784, 237);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// _btnFilePath
			// 
			this._btnFilePath.AutoSize = true;
			this._btnFilePath.Location = new System.Drawing.Point(755, 57);
			this._btnFilePath.Name = "_btnFilePath";
			this.localizer1.SetProperty(this._btnFilePath, "Text");
			this.localizer1.SetResourceID(this._btnFilePath, null);
			this._btnFilePath.Size = new System.Drawing.Size(26, 23);
			this._btnFilePath.TabIndex = 12;
			this._btnFilePath.Text = "...";
			this._btnFilePath.UseVisualStyleBackColor = true;
			this._btnFilePath.Click += new System.EventHandler(this._folderButton_Click);
			// 
			// _txtFilePath
			// 
			this.tableLayoutPanel1.SetColumnSpan(this._txtFilePath, 2);
			this._txtFilePath.Dock = System.Windows.Forms.DockStyle.Fill;
			this._txtFilePath.Location = new System.Drawing.Point(77, 57);
			this._txtFilePath.Name = "_txtFilePath";
			this.localizer1.SetProperty(this._txtFilePath, null);
			this.localizer1.SetResourceID(this._txtFilePath, null);
			this._txtFilePath.Size = new System.Drawing.Size(672, 20);
			this._txtFilePath.TabIndex = 11;
			this._txtFilePath.TextChanged += new System.EventHandler(this._txtFilePath_TextChanged);
			// 
			// _btnExport
			// 
			this._btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnExport.AutoSize = true;
			this._btnExport.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.SetColumnSpan(this._btnExport, 4);
			this._btnExport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnExport.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eym;
			this._btnExport.Location = new System.Drawing.Point(664, 211);
			this._btnExport.MaximumSize = new System.Drawing.Size(250, 23);
			this._btnExport.MinimumSize = new System.Drawing.Size(100, 23);
			this._btnExport.Name = "_btnExport";
			this.localizer1.SetProperty(this._btnExport, null);
			this.localizer1.SetResourceID(this._btnExport, "VExport_Button_Export");
			this._btnExport.Size = new System.Drawing.Size(117, 23);
			this._btnExport.TabIndex = 9;
			this._btnExport.Text = "Lancer l\'export";
			this._btnExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnExport.UseVisualStyleBackColor = true;
			this._btnExport.Click += new System.EventHandler(this._btnExport_Click);
			// 
			// _cmbExportType
			// 
			this._cmbExportType.AllowTypeAllSymbols = false;
			this._cmbExportType.AutoSize = true;
			this._cmbExportType.AutoSizeDropDown = true;
			this._cmbExportType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._cmbExportType.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
			this._cmbExportType.DropDownWidth = 10;
			this._cmbExportType.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
			this._cmbExportType.FormattingEnabled = true;
			this._cmbExportType.ImageList = null;
			this._cmbExportType.Location = new System.Drawing.Point(77, 3);
			this._cmbExportType.MinimumSize = new System.Drawing.Size(200, 0);
			this._cmbExportType.Name = "_cmbExportType";
			this.localizer1.SetProperty(this._cmbExportType, null);
			this.localizer1.SetResourceID(this._cmbExportType, null);
			this._cmbExportType.Size = new System.Drawing.Size(212, 21);
			this._cmbExportType.TabIndex = 7;
			this._cmbExportType.WriteValueOnItemChanged = true;
			this._cmbExportType.SelectedIndexChanged += new System.EventHandler(this._cmb_ExportType_ValueChanged);
			// 
			// _pgExport
			// 
			this._pgExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.SetColumnSpan(this._pgExport, 4);
			this._pgExport.Location = new System.Drawing.Point(3, 99);
			this._pgExport.Maximum = 1000;
			this._pgExport.Name = "_pgExport";
			this.localizer1.SetProperty(this._pgExport, null);
			this.localizer1.SetResourceID(this._pgExport, null);
			this._pgExport.Size = new System.Drawing.Size(778, 23);
			this._pgExport.TabIndex = 2;
			this._pgExport.Visible = false;
			// 
			// _btnCancelExport
			// 
			this._btnCancelExport.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this._btnCancelExport.AutoSize = true;
			this._btnCancelExport.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.SetColumnSpan(this._btnCancelExport, 4);
			this._btnCancelExport.Location = new System.Drawing.Point(345, 125);
			this._btnCancelExport.Margin = new System.Windows.Forms.Padding(0);
			this._btnCancelExport.Name = "_btnCancelExport";
			this._btnCancelExport.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
			this.localizer1.SetProperty(this._btnCancelExport, "Text");
			this.localizer1.SetResourceID(this._btnCancelExport, null);
			this._btnCancelExport.Size = new System.Drawing.Size(93, 23);
			this._btnCancelExport.TabIndex = 3;
			this._btnCancelExport.Text = "Annuler";
			this._btnCancelExport.UseVisualStyleBackColor = true;
			this._btnCancelExport.Visible = false;
			this._btnCancelExport.Click += new System.EventHandler(this._btnCancelExport_Click);
			// 
			// _lblExportType
			// 
			this._lblExportType.AutoSize = true;
			this._lblExportType.Location = new System.Drawing.Point(3, 6);
			this._lblExportType.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblExportType.Name = "_lblExportType";
			this.localizer1.SetProperty(this._lblExportType, null);
			this.localizer1.SetResourceID(this._lblExportType, "VExport_Panel_ExportType");
			this._lblExportType.Size = new System.Drawing.Size(64, 13);
			this._lblExportType.TabIndex = 8;
			this._lblExportType.Text = "Export Type";
			// 
			// _lblExportDates
			// 
			this._lblExportDates.AutoSize = true;
			this._lblExportDates.Location = new System.Drawing.Point(3, 33);
			this._lblExportDates.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblExportDates.Name = "_lblExportDates";
			this.localizer1.SetProperty(this._lblExportDates, null);
			this.localizer1.SetResourceID(this._lblExportDates, "VExport_Panel_Dates");
			this._lblExportDates.Size = new System.Drawing.Size(68, 13);
			this._lblExportDates.TabIndex = 8;
			this._lblExportDates.Text = "Export Dates";
			// 
			// _txtPeriod
			// 
			this._txtPeriod.AutoSize = true;
			this._txtPeriod.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._txtPeriod.BorderColor = System.Drawing.Color.Black;
			this._txtPeriod.BorderSize = 1;
			this._txtPeriod.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this._txtPeriod.ColumnConstraints = "[min!]0";
			this.tableLayoutPanel1.SetColumnSpan(this._txtPeriod, 3);
			this._txtPeriod.Dock = System.Windows.Forms.DockStyle.Top;
			this._txtPeriod.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache";
			this._txtPeriod.Location = new System.Drawing.Point(74, 27);
			this._txtPeriod.Margin = new System.Windows.Forms.Padding(0);
			this._txtPeriod.MinimumSize = new System.Drawing.Size(127, 27);
			this._txtPeriod.Name = "_txtPeriod";
			this.localizer1.SetProperty(this._txtPeriod, null);
			this.localizer1.SetResourceID(this._txtPeriod, null);
			this._txtPeriod.RowConstraints = "[min!]0";
			this._txtPeriod.Size = new System.Drawing.Size(710, 27);
			this._txtPeriod.TabIndex = 10;
			// 
			// _lblPath
			// 
			this._lblPath.AutoSize = true;
			this._lblPath.Location = new System.Drawing.Point(3, 60);
			this._lblPath.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._lblPath.Name = "_lblPath";
			this.localizer1.SetProperty(this._lblPath, null);
			this.localizer1.SetResourceID(this._lblPath, "VExport_Panel_Path");
			this._lblPath.Size = new System.Drawing.Size(29, 13);
			this._lblPath.TabIndex = 8;
			this._lblPath.Text = "Path";
			// 
			// _lblError
			// 
			this._lblError.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this._lblError, 4);
			this._lblError.Location = new System.Drawing.Point(3, 83);
			this._lblError.Name = "_lblError";
			this.localizer1.SetProperty(this._lblError, "Text");
			this.localizer1.SetResourceID(this._lblError, null);
			this._lblError.Size = new System.Drawing.Size(16, 13);
			this._lblError.TabIndex = 13;
			this._lblError.Text = "...";
			this._lblError.Visible = false;
			this._lblError.DoubleClick += new System.EventHandler(this._lblError_DoubleClick);
			// 
			// _chkViewAll
			// 
			this._chkViewAll.AutoSize = true;
			this._chkViewAll.Checked = true;
			this._chkViewAll.CheckState = System.Windows.Forms.CheckState.Checked;
			this._chkViewAll.Location = new System.Drawing.Point(687, 3);
			this._chkViewAll.Name = "_chkViewAll";
			this.localizer1.SetProperty(this._chkViewAll, null);
			this.localizer1.SetResourceID(this._chkViewAll, "VExport_Panel_ViewAll");
			this._chkViewAll.Size = new System.Drawing.Size(62, 17);
			this._chkViewAll.TabIndex = 14;
			this._chkViewAll.Text = "View all";
			this._chkViewAll.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._chkViewAll.UseVisualStyleBackColor = true;
			this._chkViewAll.Visible = false;
			this._chkViewAll.CheckedChanged += new System.EventHandler(this._chkViewAll_CheckedChanged);
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "574";
			// 
			// VExportNew
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 237);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "VExportNew";
			this.localizer1.SetProperty(this, "Text");
			this.localizer1.SetResourceID(this, "VExport_Title");
			this.Text = "Export";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
