/*
 * Shows the measures of data providers, grouped by device, as graph curves, as echo frames of raw
 * data, or in an optional virtual table. Providers arrive through addProvider or drag and drop and
 * are queued on _toAddAsync. A background thread, started by refreshDataAsync only when none is
 * running, merges them into _sensorProviders, expands each device into one-value providers and
 * preloads their measurement arrays. That thread then moves to the UI thread to swap curves in
 * AddToGraph, recompute title and period in refreshData and reload the table, while a loading
 * overlay appears only if the work lasts over a second. _sensorProviders is shared with
 * clearMeasures under its lock, and removals or additions requested during a refresh are applied
 * when the thread finishes.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms.Controls;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.welrilio.view.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using ZedGraph;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VSensorMeasures : MyDockContent, IVSensorMeasures
	{
		/// <summary>
		/// Device unique id set by setForDevice; OnDocumentActive makes that device active again
		/// when this window is activated.
		/// </summary>
		protected String _forDevice;
		/// <summary>
		/// Told to drop its graph when the window closes; in frame-only mode it also receives every
		/// provider that is not RAWDATA.
		/// </summary>
		private CGraphWindow _controller;
		/// <summary>
		/// Key is the provider's device, or an empty string when it has none. Key of the value is
		/// the combined provider for that device; Value is its expanded one-value providers, or
		/// null while the entry still has to be expanded.
		/// </summary>
		protected System.Collections.Generic.Dictionary<String, Doublet<CombinedDataProvider, IOneDataProvider[]>> _sensorProviders = new System.Collections.Generic.Dictionary<String, Doublet<CombinedDataProvider, IOneDataProvider[]>>();
		/// <summary>
		/// Curves to take off the graph on the next AddToGraph run; filled by the refresh thread
		/// when a provider is replaced, and by removeProviderInternal.
		/// </summary>
		protected List<IOneDataProvider> _oneDataProvidersToRemove = new List<IOneDataProvider>();
		private bool _frameOnly = false;
		protected Panel _loadingPanel;
		protected System.Windows.Forms.Label _loadIngLabel;
		/// <summary>
		/// Tick count of the first request to show the loading overlay; 0 means no show is pending.
		/// </summary>
		private int _loadingPanelVisibleAt = 0;
		/// <summary>
		/// Calls changeLoadingPanelVisibility(true) again every second until the overlay is hidden.
		/// </summary>
		private System.Threading.Timer _loadingPanelTimer;
		/// <summary>
		/// Non-null while a background refresh runs; refreshDataAsync, isRefreshing and
		/// removeProviderInternal all use it as the busy flag.
		/// </summary>
		private System.Threading.Thread _refreshAsyncThread;
		/// <summary>
		/// Stacks, so pending providers are handled in reverse order of arrival; _toAddAsync is
		/// popped by the refresh thread.
		/// </summary>
		private Stack<IDataProvider> _toAddAsync = new Stack<IDataProvider>();
		private Stack<IDataProvider> _toRemoveAsync = new Stack<IDataProvider>();
		/// <summary>
		/// Stays null until the table is filled once; fillDataTable(false) does nothing while it is
		/// null.
		/// </summary>
		protected VirtualListDataSourceFromData _tableDataSource;
		/// <summary>
		/// Makes the next fillDataTableReload build the source even when the table is hidden, as
		/// copyToClipboard needs; reset after every run.
		/// </summary>
		protected bool _forceFillDataTable = false;
		private GraphConfig _graphConfigUi;
		/// <summary>
		/// Start tick of a table reload, reset to 0 in its finally block.
		/// </summary>
		protected int _isUpdating;
		public VSensorMeasures()
		{			

			InitializeComponent();
            // Runtime-only setup: the overlay, handlers and translations are skipped in the
            // designer.
            if (!DesignMode)
            {
				_loadingPanel = new TransparentPanel();
				_loadingPanel.BringToFront();
				// Alpha 100 of 255 gives a half-see-through gray layer over the whole window.
				_loadingPanel.BackColor = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Gray);
				Resize += (a, b) =>
				{
					// Bounds are recomputed only while the overlay is shown;
					// changeLoadingPanelVisibility sizes it again before showing it.
					if (_loadingPanel.Visible)
						updateLoadingPanelBounds();
				};
				_loadIngLabel = new System.Windows.Forms.Label();
				_loadIngLabel.Text = "Loading data...";
				_loadIngLabel.AutoSize = true;
				_loadingPanel.Controls.Add(_loadIngLabel);
				Icon = System.Drawing.Icon.FromHandle(Properties.Resources.ekp.GetHicon());

				// _frameOnly is still false here, so the title always starts as "Measures";
				// refreshData sets the "Echos " prefix later.
				Text = _frameOnly ? "Echos " : "Measures";
				localizer1.ResourceManager = TranslationManager.Default;
				_btnCopy.Text = TranslationManager.Default.t("TableControl_Copy");

				vSensorEcho1.setShowEchoFilter(false);
				vSensorEcho1.setShowEdges(false);
				vMeasuresGraph1.setParent(this);
				vMeasuresGraph1.UserChangeVisibility += delegate (ZedGraph.ZedGraphControl control, ZedGraph.Label label, bool newState)
				{
					// Toggling a curve changes the visible data, so the table is rebuilt, but only
					// if it was filled before.
					fillDataTable(false);
					return false;
				};

				_tableData.MultiSelect = false;
				_tableData.HeaderStyle = ColumnHeaderStyle.Nonclickable;
				_tableData.ShowFilterMenuOnRightClick = false;

				this.AllowDrop = true;
				_tableData.MouseDoubleClick += delegate (object sender, MouseEventArgs e)
				{
					copyToClipboard();
				};
				this.DragEnter += VSensorMeasures_DragEnter;
				this.DragDrop += VSensorMeasures_DragDrop;
				this.DragOver += delegate (object a, DragEventArgs b)
				{
					// Bit 4 of KeyState is the Shift key: Shift drops as Move, which DragDrop
					// treats as replace; otherwise Copy, which appends.
					b.Effect = (b.KeyState & 4) == 4 ? DragDropEffects.Move : DragDropEffects.Copy;
				};
				// With no providers yet this builds an empty mode list, which hides the mode
				// combo.
				updateViewModes();
			}
		}
		public void SetController(CGraphWindow controller)
		{
			this._controller = controller;
		}
		public CGraphWindow GetController()
		{
			return _controller;
		}
		public void SetFrameOnlyMode(bool enable)
		{
			// The mode and frame controls stay visible; the title is only updated on the next
			// refreshData.
			_btnConfig.Visible = !enable;
			_btnCopy.Visible = !enable;
			_btnExport.Visible = !enable;
			_chkShowList.Visible = !enable;
			button1.Visible = !enable;
			_frameOnly = enable;
		}
		protected override void OnClosed(EventArgs e)
		{
			// The base handler runs first, then the controller drops its graph.
			base.OnClosed(e);
			if (_controller != null)
			{
				_controller.RemoveOldGraph();
			}
		}
		#region Provider Management
		private void updateLoadingPanelBounds()
		{
			var rect = ClientRectangle;
			_loadingPanel.Size = rect.Size;
			var loadingSize = _loadIngLabel.Size;
			// Centers the label; with a 700 x 457 client and a 90 x 13 label it lands at (305,
			// 222).
			_loadIngLabel.SetBounds(
				(_loadingPanel.Size.Width - loadingSize.Width) / 2,
				(_loadingPanel.Size.Height - loadingSize.Height) / 2, loadingSize.Width, loadingSize.Height);
		}
		/// <summary>
		/// Returns null unless the dragged data is an object-list drag with at least one model
		/// object; the list can be empty when none of them is an Element, and it is still non-null.
		/// </summary>
		List<IDataProvider> providersToAdd(DragEventArgs e)
		{
			BrightIdeasSoftware.OLVDataObject ei = null;
			if (e.Data is BrightIdeasSoftware.OLVDataObject)
			{
				ei = (BrightIdeasSoftware.OLVDataObject)e.Data;
			}
			if (ei != null && ei.ModelObjects != null && ei.ModelObjects.Count > 0)
			{
				List<IDataProvider> l = new List<IDataProvider>();
				for (int i = 0; i < ei.ModelObjects.Count; i++)
				{
					if (ei.ModelObjects[i] is Element)
					{
						IDataProvider[] provs = ((Element)ei.ModelObjects[i]).getDataProviders();
						if (provs != null && provs.Length > 0)
						{
							l.AddRange(provs);
						}
					}
				}
				return l;
			}
			return null;
		}
		private void VSensorMeasures_DragEnter(object sender, DragEventArgs e)
		{
			var lp = providersToAdd(e);
			// Accepts dropped files and object-list drags; anything else keeps the default effect,
			// which refuses the drop.
			if (e.Data.GetDataPresent(DataFormats.FileDrop) || lp != null)
				e.Effect = (e.KeyState & 4) == 4 ? DragDropEffects.Move : DragDropEffects.Copy;
		}
		private void VSensorMeasures_DragDrop(object sender, DragEventArgs e)
		{
			var lp = providersToAdd(e);
			if (!e.Data.GetDataPresent(DataFormats.FileDrop) && lp == null)
				return;
			bool changed = false;
			List<String> errors = new List<string>();
			// A KeyState of exactly 4 means Shift alone, with no mouse button, so the current
			// measures are cleared and the drop replaces them.
			if (e.KeyState == 4)
			{
				changed = true;
				clearMeasures();
				vMeasuresGraph1.RemoveAllDatas();
			}
			if (lp != null)
			{
				Console.WriteLine("AddP2");
				// addProvider starts the refresh itself; changed stays false here unless Shift
				// cleared the view.
				addProvider(lp.ToArray());
			}
			else
			{
				String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
				for (int i = 0; i < files.Length; i++)
				{
					try
					{
						// openDataFile only queues the provider; the refresh is started once,
						// after all files are read.
						if (openDataFile(files[i]))
						{
							changed = true;
						}
					}
					catch (System.Exception ex)
					{
						errors.Add("Error reading measure file {0} " + files[i]);
						Trace.TraceWarning("Can't read measure file {0} : \n{1}", files[i],
							ex);
					}
				}
				if (!changed)
				{
					// Also reports when every file was empty or unreadable, so the user sees why
					// nothing appeared.
					errors.Insert(0, "No change in measures to show\n");
				}
				if (errors.Count > 0)
				{
					ViewServices.getInstance().ShowMessage("Some error on reading files",
						String.Join("\n", errors.ToArray()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1);
				}
			}
			if (changed)
			{
				refreshDataAsync();
			}
		}
		/// <summary>
		/// Retrieve all providers
		/// </summary>
		/// <returns></returns>
		public List<Doublet<String, IOneDataProvider>> getDataProviders()
		{
			// Runs on the UI thread; a caller on another thread blocks until it has the result.
			if (InvokeRequired)
			{
				return (List<Doublet<String, IOneDataProvider>>)Invoke(new Fun<System.Collections.Generic.List<Doublet<String, IOneDataProvider>>>(getDataProviders));
			}
			List<Doublet<String, IOneDataProvider>> ret =
				new List<Doublet<String, IOneDataProvider>>();
			// The device name is appended only when several devices are shown, for example
			// "Temperature - A".
			bool ldif = _sensorProviders.Count > 1;
			foreach (var item in _sensorProviders)
			{
				IOneDataProvider[] provs = item.Value.Value;
				if (provs == null)
				{
					// An entry not yet expanded is expanded here for the result only, without
					// storing it.
					provs = item.Value.Key.getOneDataProviders();
				}
				for (int i = 0; i < provs.Length; i++)
				{
					if (!provs[i].getDataTypeProbe().canBeExpressedAsDouble())
						continue;// We don't want to show FRAME or RAWDATA
					String device = ldif ? " - " + item.Key : String.Empty;
					ret.Add(new Doublet<String, IOneDataProvider>(provs[i].getName() + device, provs[i]));
				}
			}
			return ret;
		}

		/// <summary>
		/// Refresh graph and table
		/// </summary>
		protected void refreshData()
		{
			// Touches controls, so it always runs on the UI thread.
			if (this.InvokeRequired)
			{
				Invoke(new Act(refreshData));
				return;
			}
			try
			{
				DateTime? minDate = null;
				DateTime? maxDate = null;
				// Keys are joined with ", ", so devices "A" and "B" give "A, B", or "Echos A, B"
				// in frame-only mode.
				String title = _frameOnly ? "Echos " : String.Empty;
				int j = 1;
				foreach (var item in _sensorProviders.Keys)
				{
					title += item;
					if (j != _sensorProviders.Keys.Count)
					{
						title += ", ";
					}
					j++;
				}
				if (title.Length == 0)
				{
					// With no device and not in frame-only mode the title falls back to the
					// translated default.
					title = TranslationManager.Default.t("VSensorMeasures_Title");
				}
				this.Text = title;
				bool deviceIndication = _sensorProviders.Count > 1;
				// Load in vMeasuresGraph1
				foreach (var item in _sensorProviders)
				{
					if (item.Value.Value == null)
					{
						// The expansion is stored, and its curves are added here directly, since
						// this entry did not pass through AddToGraph.
						item.Value.Value = item.Value.Key.getOneDataProviders();
						foreach (IOneDataProvider prov in item.Value.Value)
						{
							if (prov.getDataTypeProbe().canBeExpressedAsDouble())
							{
								var device = deviceIndication ? " -" + item.Key : String.Empty;
								vMeasuresGraph1.addMeasures(prov);
								if (deviceIndication)
									vMeasuresGraph1.updateMeasureName(prov, prov.getName() + device);
								// Period bounds are the earliest first date and the latest last
								// date over the double-valued providers.
								if (minDate == null || minDate > prov.getFirstDataDate())
								{
									minDate = prov.getFirstDataDate();
								}
								if (maxDate == null || maxDate < prov.getLastDataDate())
								{
									maxDate = prov.getLastDataDate();
								}
							}
						}
					}
					else
					{
						foreach (IOneDataProvider prov in item.Value.Value)
						{
							if (prov.getDataTypeProbe().canBeExpressedAsDouble())
							{
								var device = deviceIndication ? " -" + item.Key : String.Empty;
								vMeasuresGraph1.updateMeasureName(prov, prov.getName() + device);
								if (minDate == null || minDate > prov.getFirstDataDate())
								{
									// In this branch DateTime.MinValue and DateTime.MaxValue are
									// ignored, so providers without real dates do not widen the
									// period.
									if (prov.getFirstDataDate() > DateTime.MinValue)
									{
										minDate = prov.getFirstDataDate();
									}
								}
								if (maxDate == null || maxDate < prov.getLastDataDate())
								{
									if (prov.getLastDataDate() < DateTime.MaxValue)
									{
										maxDate = prov.getLastDataDate();
									}
								}
							}
						}
					}
				}
				updateViewModes();
				vMeasuresGraph1.Invalidate();
				if (maxDate != null && maxDate.Value < DateTime.MaxValue)
				{
					// Moves the end one second past the last sample; DateTime.MaxValue is left as
					// is, since adding to it would throw.
					maxDate = maxDate.Value.AddSeconds(1);
				}
				periodControl1.setFirstLast(minDate, maxDate);
			}
			catch (Exception e)
			{
				// Any error is only logged, so a failed refresh leaves the title or period as they
				// were.
				Trace.TraceWarning("Right click ERROR : " + e.Message + "\n" + e.StackTrace);
			}
		}
		/// <summary>
		/// Add measures of data file to VSensorMeasures.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns>TRUE if at least one data added</returns>
		private bool openDataFile(String filename)
		{
			IDataProvider prov = com.zalrenex.binary.datafile.BinaryFileDataProvider.fromFile(filename, null);
			// Returns true only for a readable file with at least one record; the caller must
			// start the refresh.
			if (prov != null && prov.getRecordsCount() != 0)
			{
				addProviderInternal(prov);
				return true;
			}
			return false;
		}
		public void addProvider(params IDataProvider[] provs)
		{
			// Called with no arguments only to start a new refresh for providers already queued.
			if (provs != null)
				foreach (IDataProvider dp in provs)
				{
					addProviderInternal(dp);
				}
			refreshDataAsync();
		}
		/// <summary>
		/// The parameter is an object so the method can also serve as the timer callback; timer
		/// calls come from pool threads and are moved to the UI thread.
		/// </summary>
		public void changeLoadingPanelVisibility(object visible0)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<object>(changeLoadingPanelVisibility), visible0);
				return;
			}
			bool visible = (bool)visible0;
			if (visible)
			{
				int viewAt = _loadingPanelVisibleAt;
				// While no start is recorded, or the ETCU.LE check of the current tick against
				// start plus 1000 ms holds, nothing is shown yet. The first such call records the
				// start and arms a one-second timer that calls back with the same argument.
				if (viewAt == 0 || ETCU.LE(Environment.TickCount, viewAt + 1000))
				{
					// Display only if something is going on for more than 1 seconds.
					if (_loadingPanelTimer == null)
					{
						_loadingPanelVisibleAt = Environment.TickCount;
						_loadingPanelTimer = new System.Threading.Timer(changeLoadingPanelVisibility,
							visible0, 1000, 1000);
					}
					return;
				}
				updateLoadingPanelBounds();
				// The overlay is added to the form only once, then raised above the other docked
				// controls.
				if (!Controls.Contains(_loadingPanel))
					base.Controls.Add(_loadingPanel);
				_loadingPanel.BringToFront();
			}
			else
			{
				// Hiding clears the pending start and the timer, so the next show waits another
				// second.
				_loadingPanelVisibleAt = 0;
				if (_loadingPanelTimer != null)
				{
					var t = _loadingPanelTimer;
					// The field is cleared before Dispose, and any error from Dispose is ignored.
					_loadingPanelTimer = null;
					try
					{
						t.Dispose();
					}
					catch
					{

					}
				}
				Controls.Remove(_loadingPanel);
			}
		}
		public void refreshDataAsync()
		{
			var runningThread = _refreshAsyncThread;
			// If a refresh is already running nothing starts; that thread picks up items queued
			// meanwhile when it finishes.
			if (runningThread == null)
			{
				changeLoadingPanelVisibility(true);
				_refreshAsyncThread = new Thread(refreshDataAsyncThread);
				_refreshAsyncThread.Name = "VSensorMeasures refresh";
			}
			else
				return;
			// A background thread does not keep the process alive after the window is gone.
			_refreshAsyncThread.IsBackground = true;
			_refreshAsyncThread.Start();
		}
		public bool isRefreshing()
		{
			return _refreshAsyncThread != null;
		}
		public void refreshDataAsyncThread()
		{
			bool refreshAgain = false;
			int tt = Environment.TickCount;
			try
			{
				List<IOneDataProvider> l = new List<IOneDataProvider>();
				IDataProvider otheradd = null;
				List<IOneDataProvider> changed = new List<IOneDataProvider>();
				// clearMeasures empties the dictionary on the UI thread, so it is read and changed
				// here under its lock.
				lock (_sensorProviders)
				{
					while (_toAddAsync.Count > 0)
					{
						// Only the Pop is locked against addProviderInternal; the Count test reads
						// the stack unlocked.
						lock (_toAddAsync) otheradd = _toAddAsync.Pop();
						String device = otheradd.getDevice();
						if (device == null)
							device = String.Empty;
						Doublet<CombinedDataProvider, IOneDataProvider[]> rowValue = null;
						if (!_sensorProviders.TryGetValue(device, out rowValue))
						{
							CombinedDataProvider dpg = new CombinedDataProvider(null, device, new IDataProvider[] { otheradd });
							dpg.setDeviceSn(otheradd.getDeviceSn());
							dpg.setDeviceName(otheradd.getDeviceName());
							_sensorProviders[device] = new Doublet<CombinedDataProvider, IOneDataProvider[]>(dpg, null);
						}
						else
						{
							// A provider whose data is not yet in the device's combined provider
							// is added; if the entry was already expanded, its one-value providers
							// are marked changed so their curves are rebuilt.
							int searchIndex = SimpleDataProvider.findSameDataIndex(_sensorProviders[device].Key.getChildsDataProviders(), otheradd);
							if (searchIndex < 0)
							{
								_sensorProviders[device].Key.addProvider(otheradd);
								if (_sensorProviders[device].Value != null)
								{
									changed.AddRange(otheradd.getOneDataProviders());
								}
							}
							else if (otheradd is IOneDataProvider && ((IOneDataProvider)otheradd).getDataTypeProbe() is AdvancedDataTypeProbe)
							{
								changed.Add((IOneDataProvider)otheradd);
								_sensorProviders[device].Key.removeProviderAt(searchIndex);
								_sensorProviders[device].Key.addProvider(otheradd);
							}
						}
					}
					foreach (var item in _sensorProviders)
					{
						IOneDataProvider[] provs = item.Value.Key.getOneDataProviders();
						// The previous expansion is kept so unchanged providers can reuse their
						// existing curves.
						IOneDataProvider[] expandeds = item.Value.Value ?? new IOneDataProvider[0];
						item.Value.Value = provs;
						for (int i = 0; i < provs.Length; i++)
						{
							if (provs[i].getDataTypeProbe().canBeExpressedAsDouble())
							{
								bool newprov = true;
								int intsearch;
								// A provider not marked changed that matches one of the previous
								// expansion reuses that instance, so its curve is kept as is.
								if ((intsearch = SimpleDataProvider.findSameGroupIndex(changed, provs[i], false)) < 0)
								{
									if ((intsearch = SimpleDataProvider.findSameGroupIndex(expandeds, provs[i])) >= 0)
									{
										provs[i] = expandeds[intsearch];
										newprov = false;
									}
								}
								if (newprov)
								{
									// Loads the measurement array here, off the UI thread, so
									// adding the curve later does not block the window; the result
									// is not used.
									provs[i].getAsMeasurementArray();
									l.Add(provs[i]);
									if ((intsearch = SimpleDataProvider.findSameGroupIndex(expandeds, provs[i])) >= 0)
									{
										// The older instance of a rebuilt provider is queued so
										// AddToGraph takes its curve off.
										_oneDataProvidersToRemove.Add(expandeds[intsearch]);
									}
								}
								if (this.IsDisposed)
									return;
							}
						}
					}
				}
				Console.WriteLine("Create " + l.Count + " Measurement arrays in " + (Environment.TickCount - tt) + "ms");
				tt = Environment.TickCount;
				if (this.IsDisposed || this.Disposing)
				{
					return;
				}
				// Adding curves touches the graph, so AddToGraph moves itself to the UI thread.
				if (l.Count > 0)
					AddToGraph(l);
				Console.WriteLine("Add To Graph in " + (Environment.TickCount - tt) + "ms");

				tt = Environment.TickCount;
				if (InvokeRequired)
				{
					try
					{
						// If Invoke fails, BeginInvoke is tried and any further error is ignored,
						// so a closing window does not stop the thread with an exception.
						Invoke(new System.Action(refreshData));
					}
					catch (Exception)
					{
						try
						{
							BeginInvoke(new System.Action(refreshData));
						}
						catch (Exception)
						{
						}
					}
				}
				else
					refreshData();
				Console.WriteLine("RefreshData in " + (Environment.TickCount - tt) + "ms");

				tt = Environment.TickCount;
				if (InvokeRequired)
				{
					try
					{
						// With false the table is rebuilt only if it was filled before.
						Invoke(new Act<bool>(fillDataTable), false);
					}
					catch (Exception)
					{
						try
						{
							BeginInvoke(new Act<bool>(fillDataTable), false);
						}
						catch (Exception)
						{
						}
					}
				}
				else
					fillDataTable(false);
				Console.WriteLine("UpdateTable in " + (Environment.TickCount - tt) + "ms");
			}
			catch (System.Exception e)
			{
				Console.WriteLine("Error on Create Measurement arrays async in " + (Environment.TickCount - tt) + "ms : " + e.Message + "\n" + e.StackTrace);
				Trace.TraceWarning("Error on Create Measurement arrays async : " + e.Message + "\n" + e.StackTrace);
				// Any error starts another pass at the end, which also picks up providers added
				// during the failed one.
				refreshAgain = true;
			}
			finally
			{
				// Cleared on every exit, early returns included, so later calls to
				// refreshDataAsync can start a thread.
				_refreshAsyncThread = null;
				if (this.IsDisposed || this.Disposing)
				{
					var t = _loadingPanelTimer;
					_loadingPanelTimer = null;
					if (t != null)
						t.Dispose();
				}
			}
			if (this.IsDisposed || this.Disposing)
			{
				return;
			}
			if (_toRemoveAsync.Count > 0)
			{
				// Removals asked for during this run are applied now; the busy flag is already
				// null, so they take effect at once.
				while (_toRemoveAsync.Count > 0)
				{
					removeProviderInternal(_toRemoveAsync.Pop());
				}
			}
			if (_toAddAsync.Count > 0)
			{
				Console.WriteLine("AddP1");
				addProvider(); // New payload to add when treating current one
			}
			// The overlay is hidden after any follow-up refresh has been started.
			changeLoadingPanelVisibility(false);
			if (refreshAgain)
			{
				refreshDataAsync(); // Maybe provider added during removing
			}
		}
		protected void AddToGraph(List<IOneDataProvider> l)
		{
			if (this.Disposing)
			{
				return;
			}
			if (this.IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				try
				{
					// If Invoke fails, for example while the window closes, BeginInvoke is tried
					// and errors are ignored.
					Invoke(new Act<List<IOneDataProvider>>(AddToGraph), l);
				}
				catch (Exception)
				{
					try
					{
						BeginInvoke(new Act<List<IOneDataProvider>>(AddToGraph), l);
					}
					catch (Exception)
					{
					}
				}
				return;
			}
			try
			{
				// Stale curves go first, then the new ones are added; the queue is emptied even if
				// some of them were not on the graph.
				foreach (IOneDataProvider prov in _oneDataProvidersToRemove)
				{
					vMeasuresGraph1.RemoveMeasures(prov);
				}
				_oneDataProvidersToRemove.Clear();
				foreach (IOneDataProvider prov in l)
				{
					vMeasuresGraph1.addMeasures(prov);
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning("AddToGraph Error : " + e.Message + "\n" + e.StackTrace);
			}
		}
		#endregion
		public void removeProviderInternal(IDataProvider dp)
		{
			if (dp == null)
				return;
			if (InvokeRequired)
			{
				Invoke(new Act<IDataProvider>(removeProviderInternal), dp);
				return;
			}
			// During a refresh the removal is deferred; the refresh thread applies it when it
			// ends.
			if (_refreshAsyncThread != null)
			{
				_toRemoveAsync.Push(dp);
				return;
			}
			String providerGroup = dp.getDevice();
			if (providerGroup == null)
				providerGroup = String.Empty;
			String path = dp.getDevice();
			if (path == null)
				path = String.Empty;
			Doublet<CombinedDataProvider, IOneDataProvider[]> rowValue = null;
			if (_sensorProviders.TryGetValue(providerGroup, out rowValue))
			{
				// When the device has no provider left, its entry and curves go; otherwise its
				// curves are queued and Value is set to null, so the next expansion rebuilds them
				// all.
				_sensorProviders[providerGroup].Key.removeProvider(dp);
				if (_sensorProviders[providerGroup].Key.getDataProviders().Length == 0)
				{
					if (_sensorProviders[providerGroup].Value != null)
						_oneDataProvidersToRemove.AddRange(_sensorProviders[providerGroup].Value);
					_sensorProviders.Remove(providerGroup);
				}
				else
				{
					if (_sensorProviders[providerGroup].Value != null)
					{
						_oneDataProvidersToRemove.AddRange(_sensorProviders[providerGroup].Value);
					}
					_sensorProviders[providerGroup].Value = null;
				}
			}
			// The title is rebuilt from the remaining devices, without the "Echos " prefix used by
			// refreshData.
			String title = String.Empty;
			foreach (var item in _sensorProviders.Keys)
			{
				if (title.Length > 0)
				{
					title += ", ";
				}
				title += item;
			}
			if (title.Length == 0)
			{
				title = TranslationManager.Default.t("VSensorMeasures_Title");
			}
			this.Text = title;
		}
		public void addProviderInternal(IDataProvider dp)
		{
			// Combined providers are flattened, so only leaf providers are queued and grouped by
			// their own device.
			if (dp is CombinedDataProvider)
			{
				IDataProvider[] tmp = ((CombinedDataProvider)dp).getDataProviders();
				for (int i = 0; i < tmp.Length; i++)
				{
					addProviderInternal(tmp[i]);
				}
				return;
			}
			if (dp != null)
				if (_frameOnly)
				{
					// Frame-only mode keeps only providers whose first type is RAWDATA and hands
					// every other provider to the controller.
					if (dp.getDataTypesProbes()[0].isSameDataType(DataTypes.RAWDATA))
					{
						// Pushed under the lock the refresh thread uses for Pop.
						lock (_toAddAsync) _toAddAsync.Push(dp);
					}
					else
					{
						_controller.AddProviders(dp);
					}
				}
				else
					lock (_toAddAsync) _toAddAsync.Push(dp);
		}
		public void clearMeasures()
		{
			if (InvokeRequired)
			{
				Invoke(new Act(clearMeasures));
				return;
			}
			// Taking the lock makes a running refresh finish its expansion before the dictionary
			// is emptied.
			lock (_sensorProviders)
			{
				_sensorProviders.Clear();
				_oneDataProvidersToRemove.Clear();
				vMeasuresGraph1.RemoveAllDatas();
				updateViewModes();
				vMeasuresGraph1.Invalidate();
				fillDataTable(false);
			}
		}
		#region Data Mode
		protected void fillFrameCombo(String sensor, int probe)
		{
			// Unbound first, so the combo ends up empty when no matching raw data is found.
			_cmbFrames.DataSource = null;
			IOneDataProvider rawData = null;
			Doublet< CombinedDataProvider, IOneDataProvider[]> d;
			// Only expanded entries are searched; the first RAWDATA provider with the wanted probe
			// supplies the frames.
			if (_sensorProviders.TryGetValue(sensor, out d) && d.Value != null)
			{
				IOneDataProvider[] ioneProviders = d.Value;
				for (int i = 0; i < ioneProviders.Length; i++)
				{
					IOneDataProvider src = ioneProviders[i];
					if (src.getDataTypeProbe().isSameDataType(DataTypes.RAWDATA) && src.getDataTypeProbe().getProbe() == probe)
					{
						rawData = src;
						break;
					}
				}
			}
			if (rawData != null)
				_cmbFrames.DataSource = rawData.getAsMeasurementArray();
		}
		private void _cmbMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<object, EventArgs>(_cmbMode_SelectedIndexChanged), sender, e);
				return;
			}
			// Mode keys are "ATime", "WTime" plus a device, or "LFrames" plus a device and a probe
			// in brackets; no selection acts as "ATime".
			String mode = _cmbMode.SelectedValue as String;
			if (mode == null)
			{
				mode = String.Empty;
			}
			_btnExport.Enabled = true;
			_btnFromZoom.Visible = true;
			periodControl1.Visible = true;
			if (mode.StartsWith("LFrames"))
			{
				_btnExport.Enabled = false;
				_btnFromZoom.Visible = false;
				periodControl1.Visible = false;
				vMeasuresGraph1.Visible = false;
				vSensorEcho1.Visible = true;
				// The decoded frame text is shown only when expert mode is above 0.
				_lblExtraInfos.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 0;
				_lblExtraInfos.Text = "";
				_cmbFrames.Visible = true;
				// "LFrames" is 7 characters long, so "LFramesABC[2]" gives "ABC[2]". The text from
				// the last "[" onward is read as the probe id and removed, leaving "ABC"; with no
				// bracket the probe is 0.
				String tx = ((String)_cmbMode.SelectedValue).Substring(7);
				int probeId = 0;
				int sous = tx.LastIndexOf("[");
				if (sous >= 0)
				{
					int? n = StringUtilities.getIntValue(tx, sous, tx.Length);
					probeId = n.GetValueOrDefault();
					tx = tx.Substring(0, sous);
				}
				fillFrameCombo(tx.Trim(), probeId);
				// Frame mode returns before the X scale reset below, which only concerns the
				// graph.
				return;
			}
			else
			{
				vMeasuresGraph1.Visible = true;
				vSensorEcho1.Visible = false;
				_lblExtraInfos.Visible = false;
				_cmbFrames.Visible = false;

				//Regarde d'abord sur quelles données on est ?
				String sensor = null;
				if (mode.StartsWith("WTime"))
				{
					// "WTimeABC" gives device "ABC": all curves are hidden, then only that
					// device's curves are shown again.
					sensor = mode.Substring(5);
				}
				if (sensor != null)
				{
					vMeasuresGraph1.ChangeDataVisibility(null, null, false);
					vMeasuresGraph1.ChangeDataVisibility(sensor, null, true);
				}
				else
				{
					// "ATime", or an empty or unknown mode, shows every curve.
					vMeasuresGraph1.ChangeDataVisibility(null, null, true);
				}
			}
			// Reset zoom and graph parameters
			vMeasuresGraph1.setXScale();
			vMeasuresGraph1.Invalidate();
		}
		/**
		 * Met à jour la liste des modes possibles pour l'affichage 
		 * 
		 */
		public void updateViewModes()
		{
			if (InvokeRequired)
			{
				Invoke(new Action(updateViewModes));
				return;
			}
			List<String> l = new List<string>();
			List<TranslatedValue<String>> keyvalues = new List<TranslatedValue<String>>();
			String actv = String.Empty;
			int cntSens = _sensorProviders.Count;
			if (cntSens > 0)
			{
				foreach (var prov in _sensorProviders)
				{
					foreach (IDataTypeProbe probe in prov.Value.Key.getDataTypesProbes())
					{
						if (probe.isSameDataType(DataTypes.RAWDATA))
						{
							// One frame mode per device and probe pair; a probe of 0 is left out
							// of the shown label.
							String nl = "LFrames" + prov.Key + "[" + probe.getProbe() + "]";
							if (!l.Contains(nl))
							{
								l.Add(nl);
								TranslatedValue<string> _t = new TranslatedValue<String>(nl);
								if (probe.getProbe() == 0)
									_t.Translation = String.Format(TranslationManager.Default.t("VSensorMeasures_Mode_Frame"),
								prov.Key);
								else
									_t.Translation = String.Format(TranslationManager.Default.t("VSensorMeasures_Mode_Frame"),
								prov.Key + " [" + probe.getProbe() + "]");
								keyvalues.Add(_t);
							}
						}
						else if (probe.canBeExpressedAsDouble())
						{
							// "ATime" is added once, as soon as any probe has double values.
							if (!l.Contains("ATime"))
							{
								l.Add("ATime");
								TranslatedValue<String> _t = new TranslatedValue<String>("ATime");
								_t.Translation = TranslationManager.Default.t("VSensorMeasures_Mode_AllValues");
								keyvalues.Add(_t);
							}
							// Per-device modes exist only when several devices are loaded.
							if (_sensorProviders.Count > 1 && !l.Contains("WTime" + prov.Key))
							{
								l.Add("WTime" + prov.Key);
								TranslatedValue<String> _t = new TranslatedValue<String>("WTime" + prov.Key);
								_t.Translation = String.Format(TranslationManager.Default.t("VSensorMeasures_Mode_ValuesOnDevice"),
									prov.Key);
								keyvalues.Add(_t);
							}
						}
					}
				}
			}
			// The keys, sorted and joined with "|", form a signature; one device "A" with double
			// values and raw probe 0 gives "ATime|LFramesA[0]|".
			l.Sort();
			keyvalues.Sort(new TranslatedValue<String>.ValuesComparer<String>());

			foreach (String s in l)
			{
				actv += s + "|";
			}
			// With fewer than two modes there is nothing to choose, so the combo and its label are
			// hidden.
			_cmbMode.Visible = l.Count >= 2;
			_txtMode.Visible = l.Count >= 2;
			String actvP = _cmbMode.Tag is String ? (String)_cmbMode.Tag : "";
			// The list is rebound only when the signature changes, or when it is empty; the
			// handler is then called so the new selection takes effect.
			if ((actv != actvP) || actv.Length == 0)
			{
				_cmbMode.Tag = actv;
				_cmbMode.DisplayMember = "Translation";
				_cmbMode.ValueMember = "Value";
				_cmbMode.DataSource = keyvalues;
				this._cmbMode_SelectedIndexChanged(this, EventArgs.Empty);
			}
			if (_frameOnly)
				this._cmbMode_SelectedIndexChanged(this, EventArgs.Empty);
		}
		#endregion
		public bool hasSomethingToShow()
		{
			return _sensorProviders.Count > 0;
		}
		private void _btnExport_Click(object sender, EventArgs e)
		{
			VExportNew vex = new VExportNew();
			// The export dialog gets the current period, all providers and the currently visible
			// curves.
			vex.setDates(periodControl1.getState());
			vex.setData(
				_sensorProviders);
			vex.updateVisibleData(vMeasuresGraph1.getVisibleData());
			vex.ShowDialog();
		}
		private void vMeasuresGraph1_MouseDoubleClick(Object sender, MouseEventArgs e)
		{
			int nl = this.vMeasuresGraph1.GraphPane.CurveList.Count;
			for (int i = 0; i < nl; i++)
			{
				// Zooms fully out only when the curve list is not empty and its first curve holds
				// points.
				if (this.vMeasuresGraph1.GraphPane.CurveList[0].NPts > 0)// if no data, no zoomOut permitted => bug
				{
					vMeasuresGraph1.ZoomOutAll(vMeasuresGraph1.GraphPane);
					break;
				}
			}
		}
		public void setFrameInfo(Object fi)
		{
			IMeasurement m = fi as IMeasurement;
			byte[] b;
			// Only a measurement whose first value is a byte array is treated as a frame; anything
			// else clears the echo view and the label.
			if (m != null && (b = m.getValueAsObject(0) as byte[]) != null)
			{
				EchoInfo ret = new EchoInfo(b, m.getDataTypes()[0].getImportNum());
				//Recherche de la température pendant le frame
				IOneDataProvider otemp = null;
				String sn = m.getDataProvider().getDevice() ?? string.Empty;
				IDataProvider dp = m.getDataProvider();
				Doublet< CombinedDataProvider, IOneDataProvider[]> r = null;
				// Walks down through the first child provider until a device key of
				// _sensorProviders is found; if none is found r stays null and no temperature is
				// read.
				while (!_sensorProviders.TryGetValue(sn, out r))
				{
					if (dp.getChildsDataProviders() == null || dp.getChildsDataProviders().Length == 0)
						break;
					dp = dp.getChildsDataProviders()[0];
					sn = dp.getDevice() ?? string.Empty;
				}
				double d = Double.NaN;
				if (r != null && r.Value != null)
				{
					foreach (IOneDataProvider prov in r.Value)
					{
						// Uses the temperature provider with the same probe as the frame, read at
						// the frame's time.
						if (prov.getDataTypeProbe().isSameDataType(DataTypes.TEMPERATURE) &&
							prov.getDataTypeProbe().getProbe() == m.getDataTypes()[0].getProbe())
						{
							otemp = prov;
							d = otemp.getDoubleValueAt(m.getTime());
							break;
						}
					}
					if (otemp == null)
					{
						DataTypeProbe t = DataTypeProbe.fromDataType(DataTypes.TEMPERATURE);
						// Recherche dans rawdata frame
						DataTypeProbe v = DataTypeProbe.get((byte)Imports.SerialCommand.SPEED_OF_SOUND
														, 255);
						// Without such a provider the temperature is looked up in the child
						// providers of the frame's provider.
						IDataProvider dpraws = SimpleDataProvider.retrieveInChildDataProvider(m.getDataProvider(), t);
						if (dpraws != null)
						{
							d = dpraws.getDoubleValueAt(m.getTime(), t);
							double spd = dpraws.getDoubleValueAt(m.getTime(), v);
						}
					}
				}
				if (!Double.IsNaN(d))
				{
					// The temperature is cut to an integer, so 21.7 becomes 21.
					ret.setValue((int)d);
				}
				vSensorEcho1.setEchoInfo(ret);
				_lblExtraInfos.Text = ret.ToString();
				return;
			}
			vSensorEcho1.setEchoInfo(new EchoInfo(null, -1));
			_lblExtraInfos.Text = "";
		}
		private void _cmbFrames_SelectedIndexChanged(object sender, EventArgs e)
		{
			setFrameInfo(_cmbFrames.SelectedValue);
		}
		private void _chkShowList_CheckedChanged(object sender, EventArgs e)
		{
			bool show = _chkShowList.Checked;
			_splTableView.Visible = show;
			_tableData.Visible = show;
			_splTableView.Height = 10;
			if (show)
				_tableData.Height = base.Height / 2;
			if (show)
				fillDataTable(true);
		}
		protected void fillDataTable(bool forceReload)
		{
			if (!forceReload && _tableDataSource == null)
			{
				return;// Not required
			}
			// Each call starts a thread that waits and then comes back to the UI thread.
			new Thread(fillDataTableReload) { Name = "VSensorMeasures updateDataTable" }.Start();
		}
		/// <summary>
		/// Refresh the table data according to the visible parts of the graph
		/// </summary>
		private void fillDataTableReload()
		{
			if (InvokeRequired)
			{
				int wai = 100;
				// Waits 100 ms before moving to the UI thread; errors from a window being closed
				// are ignored.
				System.Threading.Thread.Sleep(wai);
				try
				{
					Invoke(new Act(fillDataTableReload));
				}
				catch (ObjectDisposedException)
				{
				}
				catch (InvalidOperationException)
				{
				}
				return;
			}
			// The start tick of a run still going and the ETCU checks on it decide whether this
			// call returns early.
			if (_isUpdating != 0 && !ETCU.isTooOld(_isUpdating))
			{
				if (ETCU.LE(_isUpdating + 5000, Environment.TickCount))
				{
					return;
				}
			}
			_isUpdating = Environment.TickCount;
			try
			{
				if (!this.IsDisposed &&
				this.IsHandleCreated &&
				vMeasuresGraph1.GraphPane != null &&
				_tableData != null)
				{
					// Built only if the table is visible, or forced by copyToClipboard; it covers
					// the visible curves between the period's From and To.
					if (_forceFillDataTable || this._tableData.Visible)
					{
						_tableDataSource = new VirtualListDataSourceFromData(this._tableData,
							vMeasuresGraph1.getVisibleData(), periodControl1.getFrom(), periodControl1.getTo());
					}
				}
			}
			catch (Exception)
			{

			}
			finally
			{
				_forceFillDataTable = false;
				_isUpdating = 0;
			}
		}
		public void copyToClipboard()
		{
			VirtualListDataSourceFromData ds = _tableDataSource;
			// With no data source yet, one is built right away, even if the list is hidden.
			if (ds == null)
			{
				_forceFillDataTable = true;
				fillDataTableReload();
			}
			var sb = new System.Text.StringBuilder();
			var csb = new System.Text.StringBuilder("");
			// Builds the same rows twice: tab-separated text, with the header from the column
			// titles, and HTML table rows.
			csb.Append("<tr>");
			for (int i = 0; i < _tableData.Columns.Count; i++)
			{
				csb.Append("<td>").Append(_tableData.Columns[i].Text).Append("</td>");
				if (i > 0)
				{
					sb.Append("\t");
				}
				sb.Append(_tableData.Columns[i].Text);
			}
			sb.AppendLine();
			csb.Append("</tr>");
			int nlin = 0;
			for (int j = 0; j < _tableData.GetItemCount(); j++)
			{
				ListViewItem lvi = _tableData.GetItem(j);
				csb.Append("<tr>");
				if (nlin > 0)
				{
					sb.AppendLine();
				}
				for (int i = 0; i < lvi.SubItems.Count; i++)
				{
					ListViewItem.ListViewSubItem it = lvi.SubItems[i];
					if (i > 0)
					{
						sb.Append("\t");
					}
					// A cell's Tag, when set, is copied instead of its shown text; an empty cell
					// still gets its tab and an empty HTML cell.
					if (it != null && it.Text != String.Empty)
					{
						if (it.Tag != null)
						{
							Object o = it.Tag;
							csb.Append("<td>").Append(o)
								.Append("</td>");
							sb.Append(o);
						}
						else if (it.Text != null)
						{
							csb.Append("<td>").Append(it.Text)
								.Append("</td>");
							sb.Append(it.Text);
						}
					}
					else
					{
						csb.Append("<td>")
							.Append("</td>");
					}
				}
				csb.Append("</tr>");
				nlin++;
			}
			csb.Append("");
			// Both formats go into one data object, so a paste target can take HTML or plain text.
			Clipboard.Clear();
			DataObject oda = new DataObject();
			ClipboardHelper.SetHtml(csb.ToString(), null, null, oda);
			oda.SetText(sb.ToString(), TextDataFormat.UnicodeText);
			Clipboard.SetDataObject(oda);
		}
		private void periodControl1_ValueChanged(object sender, EventArgs e)
		{
			ZedGraph.Scale s = this.vMeasuresGraph1.GraphPane.XAxis.Scale;
			// Dates become OLE automation doubles, which the graph's X axis uses as its scale.
			double min = periodControl1.getFrom().ToOADate();
			s.Min = min;
			s = this.vMeasuresGraph1.GraphPane.XAxis.Scale;
			double max = periodControl1.getTo().ToOADate();
			s.Max = max;
			this.vMeasuresGraph1.OnBoundsChange();
			this.vMeasuresGraph1.Refresh();
			// Forced so the table follows the new period even if it was never filled.
			fillDataTable(true);
		}
		private void _btnFromZoom_Click(object sender, EventArgs e)
		{
			ZedGraph.GraphPane pane = this.vMeasuresGraph1.GraphPane;
			if (pane == null)
			{
				return;
			}
			// Get current zoom and update date ui
			ZedGraph.XAxis xa = this.vMeasuresGraph1.GraphPane.XAxis;
			if (xa == null)
			{
				return;
			}
			if (xa.Scale == null)
			{
				return;
			}
			// Copies the visible X range into the period, then marks it as a custom period rather
			// than a preset one.
			periodControl1.updateFromTo(DateTime.FromOADate(this.vMeasuresGraph1.GraphPane.XAxis.Scale.Min),
				DateTime.FromOADate(this.vMeasuresGraph1.GraphPane.XAxis.Scale.Max));
			periodControl1.setType((int)PeriodControl.PeriodTypeStockable.UNKNOWN);
			fillDataTable(true);
		}
		private void _btnClear_Click(object sender, EventArgs e)
		{
			clearMeasures();
			updateViewModes();
		}
		private void _btnConfig_Click(object sender, EventArgs e)
		{
			// A single config window is reused and made again only after it has been closed.
			if (_graphConfigUi == null || _graphConfigUi.IsDisposed)
			{
				_graphConfigUi = new GraphConfig();
			}
			_graphConfigUi.setMeasureGraph(this);
			_graphConfigUi.Show();
			return;
		}
		public VMeasuresGraph getGraph()
		{
			return this.vMeasuresGraph1;
		}
		protected override void OnClosing(CancelEventArgs e)
		{
			List<UserFilter> ls = new List<UserFilter>();
			String str = String.Empty;
			// Entries not yet expanded are expanded here only for this check.
			foreach (Doublet<CombinedDataProvider, IOneDataProvider[]> p in _sensorProviders.Values)
			{
				IOneDataProvider[] pp = p.Value ?? p.Key.getOneDataProviders();
				for (int i = 0; i < pp.Length; i++)
				{
					IOneDataProvider item = pp[i];
					if (SimpleDataProvider.isFilter(item))
					{
						IUserFilter uf = SimpleDataProvider.retrieveFilter(item);
						// Only filters not already saved for that provider's device serial are
						// offered for saving.
						if (uf != null && !SavedFilesManager.DEFAULT.hasFilter((UserFilter)uf, item.getDeviceSn()))
						{
							ls.Add((UserFilter)uf);
							if (str.Length > 0)
								str += ", ";
							str += uf.Name;
						}
					}
				}
			}
			if (ls.Count > 0)
			{
				DialogResult rst = MessageBox.Show(this, string.Format(TranslationManager.Default.t("VSensorMeasures_SaveFilters_Text"), ls.Count, str),
					TranslationManager.Default.t("Base_Button_Save"),
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				// Cancel keeps the window open; Yes saves every listed filter; No closes without
				// saving.
				if (rst == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				else if (rst == DialogResult.Yes)
				{
					foreach (UserFilter uf in ls)
					{
						SavedFilesManager.DEFAULT.saveFilter(uf, null);
					}
				}
			}
		}
		public void setForDevice(string deviceUniqueId)
		{
			_forDevice = deviceUniqueId;
		}
		public void OnDocumentActive(object sender, EventArgs e)
		{
			// If the stored device is no longer found, no device is left active.
			if (_forDevice != null)
			{
				CDevice cd = ControllerServices.getInstance().getDevice(_forDevice, false);
				if (cd != null)
				{
					ControllerServices.getInstance().setActiveDevice(cd.getUniqueViewId(), false);
					CDeviceState.Instance.setDevice(cd);
					return;
				}
			}
			ControllerServices.getInstance().setActiveDevice(null);
		}

        private void _btnCopy_Click(object sender, EventArgs e)
        {
			copyToClipboard();
        }
    }
}
