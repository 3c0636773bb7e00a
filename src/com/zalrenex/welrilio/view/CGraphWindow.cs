/*
 * Runs one chart window. It holds the data providers being charted, one GraphInfo per curve, the
 * axes and the general settings, and mirrors them to a page through a graph web service as JSON
 * messages. Providers arrive from dropped tree elements or files, from filters and from direct
 * AddProviders calls. They are merged into per-group combined providers, also kept per device in
 * ExportProviders, and sent by background threads that hold graphLock. Page requests (add, update,
 * delete, restore, filter) edit the same lists and send shifted indices back. A separate
 * VSensorMeasures view takes the providers when UseOldGraph is set, and also receives
 * ARRAY_APPINFO data.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.binary;
using com.zalrenex.binary.datafile;
using com.zalrenex.units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using static com.zalrenex.welrilio.view.Forms.VGraphWindow;
using Action = com.zalrenex.Act<bool>;

namespace com.zalrenex.welrilio.view
{
    public class CGraphWindow : ICGraphWindow, ICWsController
    {

        #region CLASS FIELDS

        /// <summary>
        /// Global switch read by every instance: when true, AddProviders hands all providers to the
        /// VSensorMeasures view and the web chart is not fed.
        /// </summary>
        public static bool UseOldGraph = false;
        /// <summary>
        /// Null properties are skipped when serializing, so a GraphInfo, GraphAxe or GraphGeneral
        /// sent to the page carries only the fields that hold values; dates are serialized as local
        /// time.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Local
        };
        /// <summary>
        /// Shared serializer built once from the settings above and used for every
        /// JObject.FromObject call that sends chart state.
        /// </summary>
        private static readonly JsonSerializer _serializer = JsonSerializer.Create(_serializerSettings);

        /// <summary>
        /// Created lazily by GetView on the UI thread and set back to null by Close; GetView
        /// recreates it if it was disposed.
        /// </summary>
        private VGraphWindow _view;
        /// <summary>
        /// Kept even when UseOldGraph is false, because it receives ARRAY_APPINFO providers and is
        /// shown while the chart has no providers.
        /// </summary>
        private VSensorMeasures _oldGraph;
        /// <summary>
        /// Set to true by ShowOldGraphIfNeeded once a send finishes with providers present or with
        /// no old view; until then, RemoveOldGraph closes this whole controller.
        /// </summary>
        private bool _graphWindowOpenedBefore;
        /// <summary>
        /// Null until setWebService is called; SendMessage skips sending while it is null, and
        /// AddProviders only sends when it is set.
        /// </summary>
        private GraphWebService _ws;
        private readonly string _graphId;
        private readonly GraphGeneral _graphGeneral;
        private readonly List<GraphInfo> _graphInfos;
        private readonly List<GraphAxe> _graphAxis;
        /// <summary>
        /// Not readonly because AddProviders swaps in a sorted list on the first add. Each
        /// GraphInfo points into this list through DataProviderIndex, so removals must be followed
        /// by ShiftDataProviderIndices.
        /// </summary>
        private List<IDataProvider> _dataProviders;
        /// <summary>
        /// Device names that have at least one curve, used to build the window title through
        /// UpdateSensors.
        /// </summary>
        private readonly List<string> _sensors;
        /// <summary>
        /// Held by AddProviders, HandleGraphDelete, HandleGraphRestore and the background send
        /// threads, so the lists are not edited while a send reads them. Monitor locks are
        /// re-entrant, so SendGraph can call SendInfoDatas while holding it.
        /// </summary>
        private readonly object graphLock = new object();

        #endregion CLASS FIELDS

        #region CLASS PROPERTIES

        public VGraphWindow View { get { return _view; } }
        public string GraphId { get { return _graphId; } }
        public GraphGeneral GraphGeneral { get { return _graphGeneral; } }
        public List<GraphInfo> GraphInfos { get { return _graphInfos; } }
        public List<GraphAxe> GraphAxis { get { return _graphAxis; } }
        public List<IDataProvider> DataProviders { get { return _dataProviders; } }
        public List<string> Sensors { get { return _sensors; } }
        /// <summary>
        /// One entry per device name, with a null device stored under the empty string. Key is a
        /// combined provider of everything added for that device; Value caches its one-data
        /// providers, and stays null until the first AddExportProvider pass fills it.
        /// </summary>
        public Dictionary<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> ExportProviders { get; }
            = new Dictionary<string, Doublet<CombinedDataProvider, IOneDataProvider[]>>();

        #endregion CLASS PROPERTIES

        #region CLASS CONSTRUCTORS

        /// <summary>
        /// A new chart gets a random id formatted as 32 hex digits without dashes;
        /// ControllerServices uses this id to unregister it on Close.
        /// </summary>
        public CGraphWindow() : this(Guid.NewGuid().ToString("N"))
        {
        }

        public CGraphWindow(string graphId)
        {
            _graphGeneral = new GraphGeneral();
            _graphInfos = new List<GraphInfo>();
            _graphAxis = new List<GraphAxe>();
            _dataProviders = new List<IDataProvider>();
            _sensors = new List<string>();

            _graphId = graphId;

            _graphWindowOpenedBefore = false;
            // The general settings start at their defaults, so the date ranges are unset until
            // UpdateDateRanges fills them.
            GraphGeneral.ToDefault();
        }

        #endregion CLASS CONSTRUCTORS

        #region CLASS METHODS

        /// <summary>
        /// Returns the chart form, creating it when there is none or the old one was disposed. A
        /// form must be created on the UI thread, so a call from another thread re-enters this
        /// method through Invoke on the main form and returns that result.
        /// </summary>
        public VGraphWindow GetView()
        {
            VGraphWindow viewGraph = this._view;
            if (viewGraph == null || _view.IsDisposed)
            {
                if (ViewServices.getMainForm().InvokeRequired)
                {
                    return (VGraphWindow)ViewServices.getMainForm().Invoke(new Fun<VGraphWindow>(GetView));
                }
                _view = new VGraphWindow();
                // CreateControl forces the window handle to exist before setController, so later
                // Invoke calls and view updates have a handle to work with.
                _view.CreateControl();
                _view.setController(this);
            }
            return _view;
        }

        /// <summary>
        /// Returns the VSensorMeasures view when UseOldGraph is set; otherwise returns the chart
        /// form field as it is, which is null until GetView has run.
        /// </summary>
        public object GetConfiguredGraph()
        {
            if (UseOldGraph)
            {
                return GetOldGraph();
            }
            return _view;
        }

        /// <summary>
        /// Same lazy creation and UI-thread marshalling as GetView. It also calls GetView to copy
        /// ForDevice, so creating this view creates the chart form as well.
        /// </summary>
        public VSensorMeasures GetOldGraph()
        {
            VSensorMeasures viewOldGraph = this._oldGraph;
            if (viewOldGraph == null || _oldGraph.IsDisposed)
            {
                if (ViewServices.getMainForm().InvokeRequired)
                {
                    return (VSensorMeasures)ViewServices.getMainForm().Invoke(new Fun<VSensorMeasures>(GetOldGraph));
                }

                _oldGraph = new VSensorMeasures();
                _oldGraph.CreateControl();
                _oldGraph.setForDevice(GetView().ForDevice);
                _oldGraph.SetController(this);
                // Outside old-graph mode this view only shows a frame, and it is displayed as soon
                // as it is created.
                if (!UseOldGraph)
                {
                    _oldGraph.SetFrameOnlyMode(true);
                }
                _oldGraph.clearMeasures();

                if (!UseOldGraph)
                {
                    ViewServices.getInstance().GetApplication().ShowView(_oldGraph);
                }
            }

            return _oldGraph;
        }

        /// <summary>
        /// Called when the VSensorMeasures view goes away. If the chart window has never been used
        /// for data, the controller has nothing left to show and closes itself.
        /// </summary>
        public void RemoveOldGraph()
        {
            this._oldGraph = null;
            if (!_graphWindowOpenedBefore)
            {
                Close();
            }
        }

        /// <summary>
        /// Unregisters the device view, drops the form reference, disposes the web service and
        /// removes this chart from the opened graphs by GraphId. A later GetView would build a
        /// fresh form.
        /// </summary>
        public void Close()
        {
            if (_view != null)
            {
                if (_view.ForDevice != null)
                {
                    ViewServices.getInstance().RemoveGraphDeviceView(_view.ForDevice);
                }
                _view = null;
            }
            _ws?.Dispose();
            ControllerServices.getInstance().RemoveOpenedGraph(GraphId);
        }

        /// <summary>
        /// Enumerates the base translation resources for the current UI culture; the second
        /// argument of GetResourceSet allows the set to be loaded if it is not cached yet.
        /// </summary>
        public System.Collections.IDictionaryEnumerator getBaseTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.CurrentCulture, false, true).GetEnumerator();
        }

        public System.Collections.IDictionaryEnumerator getBaseInvariantTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, false, true).GetEnumerator();
        }

        public String getBaseTranslation(String key)
        {
            return TranslationManager.Default.getTranslation(key, null, null);
        }

        public String getBaseTranslation(String key, String noValue, CultureInfo culture)
        {
            return TranslationManager.Default.getTranslation(key, noValue, culture);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any service that is not a GraphWebService.
        /// </summary>
        public void setWebService(BaseWebService service)
        {
            _ws = (GraphWebService)service;
        }
        /// <summary>
        /// Fixed answers: no boards, an empty infos id, never loading, and no UI replacement is
        /// done for any ack.
        /// </summary>
        public com.zalrenex.wijilib.config.DeviceBoards getBoards()
        {
            return null;
        }

        public String getInfosId()
        {
            return "";
        }

        public bool getIsLoading()
        {
            return false;
        }

        public bool doUIReplace(string ack)
        {
            return false;
        }

        /// <summary>
        /// Reads the tab-separated text of a drag and drop, one element per line. Field 7 names an
        /// Element.ElementType value, and Enum.Parse throws on an unknown name. Lines with fewer
        /// than 8 fields, or with a type outside DragSource.isDataTypes, are skipped.
        /// </summary>
        private List<Element> ParseDropElements(string text)
        {
            string separator = "\t";

            List<Element> elements = new List<Element>();
            using (StringReader reader = new StringReader(text))
            {
                string line = reader.ReadLine();

                while (line != null)
                {
                    string[] fields = line.Split(separator.ToCharArray());

                    if (fields.Length >= 8)
                    {
                        Element.ElementType type = (Element.ElementType)Enum.Parse(typeof(Element.ElementType), fields[7]);

                        if (DragSource.isDataTypes.Contains(type))
                        {
                            // Empty text fields become null rather than empty strings.
                            string name = string.IsNullOrEmpty(fields[0]) ? null : fields[0];
                            string dataTypesProbes = string.IsNullOrEmpty(fields[4]) ? null : fields[4];
                            string device = string.IsNullOrEmpty(fields[8]) ? null : fields[8];
                            // Fields 9 to 12 hold DateTime ticks read as local time, and a value
                            // of 0 means no date. For example, "0" gives null, and a tick count
                            // gives that local DateTime.
                            DateTime? retrievalDate = long.Parse(fields[9]).Equals(0L) ? null : new DateTime?(new DateTime(long.Parse(fields[9]), DateTimeKind.Local));
                            DateTime? firstDataDate = long.Parse(fields[10]).Equals(0L) ? null : new DateTime?(new DateTime(long.Parse(fields[10]), DateTimeKind.Local));
                            DateTime? lastDataDate = long.Parse(fields[11]).Equals(0L) ? null : new DateTime?(new DateTime(long.Parse(fields[11]), DateTimeKind.Local));
                            DateTime? fileCreatedDate = long.Parse(fields[12]).Equals(0L) ? null : new DateTime?(new DateTime(long.Parse(fields[12]), DateTimeKind.Local));
                            Element element = new Element(type, null, name, null);
                            element.setDevice(device);
                            element.setDataTypesProbes(dataTypesProbes);
                            element.setRetrievalDate(retrievalDate);
                            element.setFirstDataDate(firstDataDate);
                            element.setLastDataDate(lastDataDate);
                            element.setFileCreatedDate(fileCreatedDate);

                            int recordsCount;
                            // The records count is optional: unparsable text leaves the element's
                            // count unset instead of failing the line.
                            if (int.TryParse(fields[5], out recordsCount))
                            {
                                element.setRecordsCount(recordsCount);
                            }

                            elements.Add(element);
                        }
                    }

                    line = reader.ReadLine();
                }
            }

            return elements;
        }

        /// <summary>
        /// The parsed elements are only partial copies, so they are matched against the device list
        /// to get the real elements. The data providers of those real elements are collected in
        /// order, and elements with none are skipped.
        /// </summary>
        private List<IDataProvider> GetElementsDataProviders(List<Element> elements)
        {
            List<IDataProvider> providers = new List<IDataProvider>();

            foreach (Element element in ViewServices.getInstance().ShowDeviceList().FindElementsByPartialElements(elements))
            {
                IDataProvider[] elementProviders = element.getDataProviders();
                if (elementProviders != null && elementProviders.Length != 0)
                {
                    providers.AddRange(elementProviders);
                }
            }

            return providers;
        }

        /// <summary>
        /// Sends processing start and end around the whole drop. AddProviders sends its own start
        /// and end pair inside this one.
        /// </summary>
        public void AddProvidersFromDropEventText(string dropEventText)
        {
            SendMessage(IJIWebSocketProtocol.RType.GRAPH_DATAPROCESSING_START);

            List<Element> elements = ParseDropElements(dropEventText);
            if (elements.Count > 0)
            {
                List<IDataProvider> providers = GetElementsDataProviders(elements);

                if (providers.Count > 0)
                {
                    AddProviders(providers.ToArray());
                }
            }

            SendMessage(IJIWebSocketProtocol.RType.GRAPH_DATAPROCESSING_END);
        }

        /// <summary>
        /// Loads each dropped file as a binary measure file. Files with no records, no device or a
        /// read error are left out, and each error adds a translated message with the file path. If
        /// nothing was loaded, a "no changes" message goes first. Any messages are shown in one
        /// dialog before processing end is sent.
        /// </summary>
        public void AddProvidersFromDropEventFiles(List<string> dropEventFiles)
        {
            List<String> messages = new List<string>();
            SendMessage(IJIWebSocketProtocol.RType.GRAPH_DATAPROCESSING_START);

            List<IDataProvider> providers = new List<IDataProvider>();
            foreach (String filePath in dropEventFiles)
            {
                try
                {
                    IDataProvider fileProvider = BinaryFileDataProvider.fromFile(filePath, null);

                    if (fileProvider != null && fileProvider.getRecordsCount() > 0
                        && fileProvider.getDevice() != null)
                    {
                        providers.Add(fileProvider);
                    }
                }
                catch (Exception e)
                {
                    messages.Add(TranslationManager.Default.t("_.graph.message.dropFileErrorReading") + " " + filePath);
                    Trace.TraceWarning("Can't read measure file {0} : \n{1}", filePath, e);
                }
            }

            if (providers.Count > 0)
            {
                AddProviders(providers.ToArray());
            }
            else
            {
                messages.Insert(0, TranslationManager.Default.t("_.graph.message.dropFileNoChanges"));
            }
            if (messages.Count > 0)
            {
                _view.ShowMessages(TranslationManager.Default.t("_.graph.message.dropFileTitle"), messages, true);
            }
            SendMessage(IJIWebSocketProtocol.RType.GRAPH_DATAPROCESSING_END);
        }

        /// <summary>
        /// Latest LastDataDate over all infos; infos without a date are ignored. It stays
        /// DateTime.MinValue when no info has one.
        /// </summary>
        private DateTime GetLastDataDate()
        {
            DateTime lastDate = DateTime.MinValue;
            for (int i = 0; i < GraphInfos.Count; i++)
            {
                DateTime? infoDate = GraphInfos[i].LastDataDate;

                if (infoDate.HasValue ? infoDate.GetValueOrDefault() > lastDate : false)
                {
                    infoDate = GraphInfos[i].LastDataDate;
                    lastDate = infoDate.Value;
                }
            }

            return lastDate;
        }

        /// <summary>
        /// Earliest FirstDataDate over all infos, or DateTime.MaxValue when no info has one.
        /// </summary>
        private DateTime GetFirstDataDate()
        {
            DateTime firstDate = DateTime.MaxValue;
            for (int i = 0; i < GraphInfos.Count; i++)
            {
                DateTime? infoDate = GraphInfos[i].FirstDataDate;

                if (infoDate.HasValue ? infoDate.GetValueOrDefault() < firstDate : false)
                {
                    infoDate = GraphInfos[i].FirstDataDate;
                    firstDate = infoDate.Value;
                }

            }

            return firstDate;
        }

        /// <summary>
        /// Sends a GRAPH_UPDATE message holding only data.general, so the page picks up changed
        /// date ranges and settings without resending curves.
        /// </summary>
        private void SendGeneralUpdate()
        {
            JObject message = new JObject();

            if (JsonUtilities.updateJPropertyString(message, "type", IJIWebSocketProtocol.RType.GRAPH_UPDATE.ToString()))
            {
                JsonUtilities.getOrCreateProperty(message, "data").Add("general", JObject.FromObject(this.GraphGeneral, _serializer));
            }
            _ws.SendGraph(message);
        }

        /// <summary>
        /// Widens the info's date span to cover the provider, and widens the general range in the
        /// same pass. Example: info last 10:00, provider last 12:00, general end 11:00; the info's
        /// last date becomes 12:00, and the general end becomes 12:00 because 12:00 is later than
        /// 11:00.
        /// </summary>
        private void UpdateDateRanges(IDataProvider provider, int infoIndex)
        {
            DateTime? lastDataDate = GraphInfos[infoIndex].LastDataDate;

            if (!lastDataDate.HasValue || provider.getLastDataDate() > lastDataDate.GetValueOrDefault())
            {
                GraphInfos[infoIndex].LastDataDate = provider.getLastDataDate();
                if (!this.GraphGeneral.endDateRange.HasValue
                    || GraphInfos[infoIndex].LastDataDate > this.GraphGeneral.endDateRange)
                {
                    this.GraphGeneral.endDateRange = GraphInfos[infoIndex].LastDataDate;
                }
            }

            DateTime? firstDataDate = GraphInfos[infoIndex].FirstDataDate;
            // The same rule for the start: an unset date, or a provider that starts earlier, moves
            // both the info and the general start back.
            if (!firstDataDate.HasValue || provider.getFirstDataDate() < firstDataDate.GetValueOrDefault())
            {
                GraphInfos[infoIndex].FirstDataDate = provider.getFirstDataDate();
                if (!this.GraphGeneral.startDateRange.HasValue
                    || GraphInfos[infoIndex].FirstDataDate < this.GraphGeneral.startDateRange)
                {
                    this.GraphGeneral.startDateRange = GraphInfos[infoIndex].FirstDataDate;
                }
            }
        }

        /// <summary>
        /// Puts one single-type provider into DataProviders. It returns -1 when nothing new is
        /// charted: no probe, ARRAY_APPINFO data (sent to the old view instead), a type that cannot
        /// be a double, or data already present in its group. Otherwise it returns a position used
        /// to tell merges from new curves.
        /// </summary>
        private int AddDataProvider(IDataProvider provider)
        {
            int index = -1;
            IDataTypeProbe dataTypeProbe = GetFirstDataTypeProbe(provider);
            if (dataTypeProbe == null)
            {
                return index;
            }
            if (dataTypeProbe.isSameDataType(DataTypes.ARRAY_APPINFO))
            {
                GetOldGraph().addProvider(new IDataProvider[]
                {
                    provider
                });
                return index;
            }
            if (!dataTypeProbe.canBeExpressedAsDouble())
            {
                return index;
            }
            // A provider of the same group as an existing entry is merged into that entry's
            // combined provider, and the entry's index is returned. Because the cast assumes the
            // group entry is a CombinedDataProvider, that is what plain providers are wrapped in
            // below.
            if ((index = SimpleDataProvider.findSameGroupIndex(DataProviders, provider, true)) != -1)
            {
                if (!SimpleDataProvider.isSameData(DataProviders[index], provider, true))
                {
                    ((CombinedDataProvider)DataProviders[index]).addProvider(provider);
                }
                else
                {
                    index = -1;
                }
                return index;
            }
            // Combined providers and filter providers, including a proxy whose first child is a
            // filter, become their own entry as they are, without a wrapper.
            if (provider is CombinedDataProvider)
            {
                DataProviders.Add(provider);
            }
            else if (provider is IDataFilterProvider
                || (provider is OneDataProviderProxy && provider.getChildsDataProviders()[0] is IDataFilterProvider))
            {
                DataProviders.Add(provider);
            }
            else
            {
                // Plain providers are wrapped in a new combined provider with the same device and
                // serial, so later providers of the same group can be merged into it.
                CombinedDataProvider combined = new CombinedDataProvider(null, provider.getDevice(), new IDataProvider[]
                {
                    provider
                });
                combined.setDeviceSn(provider.getDeviceSn());
                DataProviders.Add(combined);
            }
            // For a new entry this is the list count after the add, which is always greater than
            // the last index before the add; AddProviders relies on that to tell new curves from
            // merges.
            index = DataProviders.Count;
            return index;
        }

        /// <summary>
        /// Locked entry point for outside callers. In old-graph mode everything goes to
        /// VSensorMeasures unchanged; otherwise the work is bracketed by processing start and end
        /// messages when a web service exists.
        /// </summary>
        public void AddProviders(params IDataProvider[] providers)
        {
            lock (graphLock)
            {
                if (UseOldGraph)
                {
                    GetOldGraph().addProvider(providers);

                    return;
                }
                if (_ws != null)
                {
                    SendMessage(IJIWebSocketProtocol.RType.GRAPH_DATAPROCESSING_START);
                }
                AddProviders(null, providers);
                if (_ws != null)
                {
                    SendMessage(IJIWebSocketProtocol.RType.GRAPH_DATAPROCESSING_END);
                }
            }
        }

        /// <summary>
        /// Adds the providers and updates the page. Every provider is also registered for export.
        /// Providers with several data types are split into one-type providers. Merges into
        /// existing curves are grouped by their GraphInfo and sent as data updates, and new entries
        /// trigger an async refresh that runs callback when done. This overload takes no lock.
        /// </summary>
        public void AddProviders(Action callback, params IDataProvider[] providers)
        {
            // Last index before the adds, -1 on an empty chart. Returned indices at or below it
            // are merges into existing curves; indices above it are new curves.
            int oldDataProvidersLastIndex = DataProviders.Count - 1;
            Dictionary<GraphInfo, List<IDataProvider>> indexUnitTranslatedProviders = new Dictionary<GraphInfo, List<IDataProvider>>();
            foreach (IDataProvider dp in providers)
            {
                AddExportProvider(dp);

                int dataProviderIndex = -1;
                IDataProvider[] subDataProviders;
                if (dp.getDataTypesProbes().Length > 1)
                {
                    subDataProviders = dp.getOneDataProviders();
                }
                else
                {
                    subDataProviders = new IDataProvider[] { dp };
                }

                foreach (IDataProvider oneDp in subDataProviders)
                {
                    dataProviderIndex = AddDataProvider(oneDp);

                    if (dataProviderIndex > -1)
                    {
                        // Any provider that is actually charted brings the chart form to the front
                        // if it is not the active view.
                        if (!GetView().Active)
                        {
                            ViewServices.getInstance().GetApplication()
                                .ShowView(GetView());
                        }

                        // Merged providers are grouped per info, so one update send carries all of
                        // them. The info is the one bound to the provider, wherever the chart has
                        // moved it; a provider with no info yet (page not opened) has all its data
                        // sent when its info is made.
                        GraphInfo mergedGraphInfo;
                        if (dataProviderIndex <= oldDataProvidersLastIndex
                            && (mergedGraphInfo = GraphInfos.Find(graphInfo => graphInfo.DataProviderIndex == dataProviderIndex)) != null)
                        {
                            List<IDataProvider> indexUnitTranslatedProvidersValue;
                            if (indexUnitTranslatedProviders.TryGetValue(mergedGraphInfo, out indexUnitTranslatedProvidersValue))
                            {
                                // A combined provider sends its children rather than itself, so
                                // the data update carries the real measure sources; other
                                // providers are added as they are.
                                if (oneDp is CombinedDataProvider && oneDp.getChildsDataProviders().Length > 0)
                                {
                                    indexUnitTranslatedProvidersValue.AddRange(oneDp.getChildsDataProviders());

                                }
                                else
                                {
                                    indexUnitTranslatedProvidersValue.Add(oneDp);
                                }
                            }
                            else
                            {
                                if (oneDp is CombinedDataProvider && oneDp.getChildsDataProviders().Length > 0)
                                {
                                    indexUnitTranslatedProvidersValue = new List<IDataProvider>(oneDp.getChildsDataProviders());
                                }
                                else
                                {
                                    indexUnitTranslatedProvidersValue = new List<IDataProvider>() { oneDp };
                                }
                                indexUnitTranslatedProviders.Add(mergedGraphInfo, indexUnitTranslatedProvidersValue);
                            }
                            // The merged data can extend the curve's date span, so the info's
                            // dates and the general range are widened now, before any general
                            // update is sent.
                            UpdateDateRanges(oneDp, GraphInfos.IndexOf(mergedGraphInfo));
                        }
                    }
                }
            }

            // Only on the first fill of an empty chart, providers are reordered: grouped by device
            // serial plus data type name in the SortedDictionary's key order, and sorted by probe
            // within each group. Example: keys "SN1Humidity" and "SN1Temperature" put all humidity
            // curves before temperature.
            if (oldDataProvidersLastIndex == -1)
            {
                List<IDataProvider> sortedDataProviders = new List<IDataProvider>();
                SortedDictionary<string, List<IDataProvider>> sortedDps = new SortedDictionary<string, List<IDataProvider>>();

                foreach (IDataProvider dp in DataProviders)
                {
                    IDataTypeProbe currentDataType = GetFirstDataTypeProbe(dp);
                    string key = dp.getDeviceSn() + currentDataType.getDataTypeInfo().Name;
                    if (!sortedDps.ContainsKey(key))
                    {
                        sortedDps.Add(key, new List<IDataProvider>());
                    }
                    sortedDps[key].Add(dp);
                }

                foreach (KeyValuePair<string, List<IDataProvider>> entry in sortedDps)
                {
                    entry.Value.Sort(CompareByProbe);
                    sortedDataProviders.AddRange(entry.Value);
                }
                // The list is replaced, not edited in place, so any reference taken earlier from
                // DataProviders still points at the unsorted list.
                _dataProviders = sortedDataProviders;
            }
            if (_ws != null)
            {
                if (_ws.Connected)
                {
                    int newDataProvidersLastIndex = DataProviders.Count - 1;
                    if (indexUnitTranslatedProviders.Count > 0)
                    {
                        SendGraphInfoDatasAsync(indexUnitTranslatedProviders, true);
                        // When only merges happened, the curve list is unchanged and no refresh
                        // will carry the general settings, so the widened date ranges are sent
                        // separately.
                        if (oldDataProvidersLastIndex == newDataProvidersLastIndex)
                        {
                            SendGeneralUpdate();
                        }
                    }
                    // New entries have no GraphInfo yet; the async refresh creates and sends them
                    // and then runs callback.
                    if (newDataProvidersLastIndex > oldDataProvidersLastIndex)
                    {
                        RefreshGraphAsync(false, callback);
                    }
                    // Neither merges nor new entries: every dropped provider was a duplicate or
                    // could not be charted, and the user is told there was no new data.
                    if (indexUnitTranslatedProviders.Count == 0)
                    {
                        if (newDataProvidersLastIndex == oldDataProvidersLastIndex)
                        {
                            {
                                _view.ShowMessages(
                                    TranslationManager.Default.t("_.graph.message.changesTitle"),
                                    new List<string>() {
                                        TranslationManager.Default.t("_.graph.message.changesNoNewData") },
                                    false);
                                // The chart waits for the completion, as for a refresh.
                                if (callback != null)
                                {
                                    callback(true);
                                }
                                return;
                            }
                        }
                    }
                }
                else if (GetView().IsHidden)
                {
                    if (DataProviders.Count > 0)
                    {
                        ViewServices.getInstance().GetApplication()
                            .ShowView(GetView());
                    }
                }
            }
        }

        /// <summary>
        /// Sends the index fields of the elements from startIndex on after they are shifted down by
        /// one. The data key is the element type name in lower case, such as "infos" or "axis".
        /// Nothing is sent when startIndex is past the end.
        /// </summary>
        private void SendIndexShift<T>(int startIndex, List<T> elements, string elementName) where T : GraphElement
        {
            if (startIndex < elements.Count)
            {
                JObject message = new JObject();
                if (JsonUtilities.updateJPropertyString(message, "type", IJIWebSocketProtocol.RType.GRAPH_UPDATE.ToString()))
                {
                    JObject elementsJson = JsonUtilities.getOrCreateProperty(JsonUtilities.getOrCreateProperty(message, "data"), elementName.ToLower());
                    this.ShiftIndices<T>(startIndex, elements, ref elementsJson);
                }

                _ws.SendGraph(message);
            }
        }

        /// <summary>
        /// Lowers the index field of every element from startIndex on by one, keeping null indices
        /// null, and writes each new index into the JSON under the element's JSON name. Example:
        /// after removing axis 1 of 4, the axes now at positions 1 and 2 change index from 2 to 1
        /// and from 3 to 2.
        /// </summary>
        private void ShiftIndices<T>(int startIndex, List<T> elements, ref JObject elementsJson) where T : GraphElement
        {
            if (startIndex < elements.Count)
            {
                for (int i = startIndex; i < elements.Count; i++)
                {
                    T element = elements[i];
                    int? index = element.index;
                    element.index = index.HasValue ? new int?(index.GetValueOrDefault() - 1) : null;

                    if (elementsJson != null)
                    {
                        JsonUtilities.getOrCreateProperty(elementsJson, elements[i].GetJName())["index"] = elements[i].index;
                    }
                }
            }
        }

        /// <summary>
        /// Called after DataProviders.RemoveAt(removedIndex): each info that pointed past the
        /// removed slot is moved down one. Example: with providers 0 to 3 and slot 1 removed, the
        /// count is 3, so the loop visits i = 1 and 2 and changes the infos at 2 and 3 to 1 and 2.
        /// </summary>
        private void ShiftDataProviderIndices(int removedIndex)
        {
            if (removedIndex < DataProviders.Count)
            {
                int i = removedIndex;
                while (i < DataProviders.Count)
                {
                    int graphInfoIndex = GraphInfos.FindIndex(graphInfo => graphInfo.DataProviderIndex == i + 1);
                    GraphInfos[graphInfoIndex].DataProviderIndex = GraphInfos[graphInfoIndex].DataProviderIndex - 1;
                    i++;
                }
            }
        }

        /// <summary>
        /// Merges the JSON fields into the existing object instead of replacing it, reading dates
        /// as local time. It returns false on a null target or on malformed or non-matching JSON;
        /// any other exception is passed on to the caller.
        /// </summary>
        private bool PopulateFromJson(string json, object target)
        {
            bool populated = false;
            if (target == null)
            {
                return populated;
            }
            try
            {
                JsonConvert.PopulateObject(json, target, new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Local
                });
                populated = true;
            }
            catch (Exception ex) when (ex is JsonSerializationException || ex is JsonReaderException)
            {
                Trace.TraceError("Error on CGraphWindow while Updating object from serialized data : " + ex);
            }

            return populated;
        }

        /// <summary>
        /// Removes an axis only when no curve still uses it. The null written into the axis JSON
        /// under its name tells the page to drop it. It returns the former list position of the
        /// removed axis, or -1 when the axis is kept.
        /// </summary>
        private int RemoveUnusedAxis(string axeName, ref JObject axisJson)
        {
            if (GraphInfos.Exists(graphInfo => graphInfo.GetGraphAxeName().Equals(axeName)))
            {
                return -1;
            }
            int axeIndex = GraphAxis.FindIndex(graphAxe => graphAxe.name.Equals(axeName));
            GraphAxis.RemoveAt(axeIndex);
            axisJson[axeName] = null;
            return axeIndex;
        }

        /// <summary>
        /// Moves a curve to the axis of its new unit. One GRAPH_ADD message carries the removal of
        /// the old axis if it became unused, a new axis for the unit if none exists, and the info's
        /// new unit. The curve's data is then resent in full, because the values change with the
        /// unit.
        /// </summary>
        private void ChangeInfoUnit(GraphInfo updatedGraphInfo, string oldUnit)
        {
            JObject message = new JObject();

            JObject data = JsonUtilities.getOrCreateProperty(message, "data");
            JObject axisJson = JsonUtilities.getOrCreateProperty(data, "axis");
            JsonUtilities.updateJPropertyString(message, "type", IJIWebSocketProtocol.RType.GRAPH_ADD.ToString());
            GraphAxe newAxe;
            GraphAxe oldAxe = GraphAxis.Find(graphAxe => graphAxe.name == oldUnit);
            int removedAxeIndex = RemoveUnusedAxis(oldUnit, ref axisJson);

            if (!GraphAxis.Exists(graphAxe => graphAxe.name == updatedGraphInfo.unit))
            {
                // The new axis is built from the old one; if the old axis was removed, the new one
                // takes over its position and the list is sorted by index.
                newAxe = new GraphAxe(GraphAxis.Count, updatedGraphInfo.unit, oldAxe);
                GraphAxis.Add(newAxe);
                if (removedAxeIndex != -1)
                {
                    newAxe.index = removedAxeIndex;
                    GraphAxis.Sort();
                }

                axisJson[updatedGraphInfo.unit] = JToken.FromObject(newAxe, _serializer);

            }
            else if (removedAxeIndex != -1)
            {
                // No new axis took the freed position, so the axes after it move down and their
                // new indices go out in the same message.
                ShiftIndices(removedAxeIndex, GraphAxis, ref axisJson);
            }

            JObject jinfos = JsonUtilities.getOrCreateProperty(JsonUtilities.getOrCreateProperty(data, "infos"), updatedGraphInfo.GetJName());
            string key = "unit";
            JToken value = updatedGraphInfo.unit;
            jinfos[key] = value;

            _ws.SendGraph(message);

            // Clearing the metadata and passing a null provider list makes SendGraphInfoDatas
            // rebuild the curve from all of its provider's children.
            updatedGraphInfo.DatasMetadatas.Clear();
            SendGraphInfoDatasAsync(new Dictionary<GraphInfo, List<IDataProvider>>
                {
                    {
                        updatedGraphInfo,
                        null
                    }
                }, true);
        }

        /// <summary>
        /// Only axis additions from the page are accepted; a missing or other element type returns
        /// false. The new axis is appended as deserialized, and only JsonSerializationException is
        /// caught.
        /// </summary>
        public bool HandleGraphAdd(GraphProtocol gd)
        {
            bool result = false;

            if (gd.GraphElement.HasValue)
            {
                switch (gd.GraphElement)
                {
                    case GraphProtocol.GraphElementType.AXIS:
                        break;
                    default:
                        return result;
                }
            }
            else
            {
                return result;
            }

            try
            {
                GraphAxis.Add(JsonConvert.DeserializeObject<GraphAxe>(gd.Data));
                result = true;
            }
            catch (JsonSerializationException ex)
            {
                Trace.TraceError("Error on CGraphWindow while adding new axis from front : " + ex);
            }

            return result;
        }

        public bool HandleGraphUpdate(GraphProtocol gd)
        {
            bool result = false;
            try
            {
                GraphProtocol.GraphElementType? graphElement = gd.GraphElement;
                if (graphElement.HasValue)
                {
                    GraphProtocol.GraphElementType valueOrDefault = graphElement.GetValueOrDefault();
                    switch (valueOrDefault)
                    {
                        case GraphProtocol.GraphElementType.GENERAL:
                            result = PopulateFromJson(gd.Data, this.GraphGeneral);
                            break;
                        case GraphProtocol.GraphElementType.INFOS:

                            // Index is the info's list position. The unit is read before the merge
                            // because the merge overwrites it.
                            if (gd.Index != null)
                            {
                                string unitBeforeChanges = GraphInfos[(int)gd.Index].unit;
                                result = PopulateFromJson(gd.Data, GraphInfos[(int)gd.Index]);

                                if (result)
                                {
                                    if (GraphInfos[(int)gd.Index].unit != unitBeforeChanges)
                                    {
                                        ChangeInfoUnit(GraphInfos[(int)gd.Index], unitBeforeChanges);
                                    }
                                    // The curve's unit is also saved as the user's unit for that
                                    // data type, keyed by the first search name of its unit
                                    // definition, so new curves of that type start in it.
                                    Settings.Instance.setDataTypeUnit(GetUnitHelper(DataProviders[GraphInfos[(int)gd.Index].DataProviderIndex]).getUnitDefinition().getUnitSearchNames()[0], GraphInfos[(int)gd.Index].unit, false);
                                    // If the page changed the info's index field, list positions
                                    // no longer match indices, and the list is sorted to bring
                                    // them back in line.
                                    if ((int)gd.Index != GraphInfos[(int)gd.Index].index.Value)
                                    {
                                        GraphInfos.Sort();
                                    }
                                }
                            }
                            break;
                        case GraphProtocol.GraphElementType.AXIS:
                            if (gd.Index != null)
                            {
                                int index = GraphAxis[(int)gd.Index].index.Value;
                                result = PopulateFromJson(gd.Data, GraphAxis[(int)gd.Index]);
                                if (result)
                                {
                                    if (GraphAxis[(int)gd.Index].index.Value != index)
                                    {
                                        GraphAxis.Sort();
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Trace.TraceError("Error on CGraphWindow while updating data from front : " + ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds the provider to its device's export entry and refreshes the cached one-provider
        /// lists of every device. New data is added; data already present is replaced only when it
        /// is a calculated one-provider (advanced probe). Both cases mark their providers to be
        /// resent, and every other numeric cached provider keeps its existing instance.
        /// </summary>
        public void AddExportProvider(IDataProvider dp)
        {
            List<IOneDataProvider> filtersToResend = new List<IOneDataProvider>();
            string device = dp.getDevice();
            if (device == null)
            {
                device = string.Empty;
            }

            if (!ExportProviders.ContainsKey(device))
            {
                CombinedDataProvider combiDp = new CombinedDataProvider(null, device, new IDataProvider[] { dp });
                combiDp.setDeviceSn(dp.getDeviceSn());
                combiDp.setDeviceName(dp.getDeviceName());
                ExportProviders[device] = new Doublet<CombinedDataProvider, IOneDataProvider[]>(combiDp, null);
            }
            else
            {
                int sameDataIndex;
                if ((sameDataIndex = SimpleDataProvider.findSameDataIndex(ExportProviders[device].Key.getChildsDataProviders(), dp)) < 0)
                {
                    ExportProviders[device].Key.addProvider(dp);
                    // A cache of null means the device entry was just created and nothing was
                    // handed out yet, so nothing needs resending.
                    if (ExportProviders[device].Value != null)
                    {
                        filtersToResend.AddRange(dp.getOneDataProviders());
                    }
                }
                else if (dp is IOneDataProvider && ((IOneDataProvider)dp).getDataTypeProbe() is AdvancedDataTypeProbe)
                {
                    filtersToResend.Add((IOneDataProvider)dp);
                    ExportProviders[device].Key.removeProviderAt(sameDataIndex);
                    ExportProviders[device].Key.addProvider(dp);
                }
            }
            foreach (KeyValuePair<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> pair in ExportProviders)
            {
                IOneDataProvider[] filteredProvidersList = pair.Value.Key.getOneDataProviders();
                IOneDataProvider[] oldFilteredProvidersList = pair.Value.Value ?? new IOneDataProvider[0];
                pair.Value.Value = filteredProvidersList;
                for (int i = 0; i < filteredProvidersList.Length; i++)
                {
                    // Entries without a probe, or with a numeric type, reuse their earlier
                    // instance unless they were marked for resending; this keeps provider objects
                    // stable between calls.
                    if (filteredProvidersList[i].getDataTypeProbe() == null || filteredProvidersList[i].getDataTypeProbe().canBeExpressedAsDouble())
                    {
                        if (SimpleDataProvider.findSameGroupIndex(filtersToResend, filteredProvidersList[i], false) < 0)
                        {
                            int indexInOldFilteredList;
                            if ((indexInOldFilteredList = SimpleDataProvider.findSameGroupIndex(oldFilteredProvidersList, filteredProvidersList[i])) >= 0)
                            {
                                filteredProvidersList[i] = oldFilteredProvidersList[indexInOldFilteredList];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects an entry for the device to exist (null device as the empty key, as added) and
        /// removes the entry once its last provider is gone.
        /// </summary>
        public void RemoveExportProvider(string device, IDataProvider dp)
        {
            if (dp == null)
            {
                return;
            }
            if (device == null)
            {
                device = string.Empty;
            }
            int index;
            // Only the entry's direct providers are searched; the provider is matched by same
            // data, not by reference.
            if ((index = SimpleDataProvider.findSameDataIndex(ExportProviders[device].Key.getDataProviders(), dp)) > -1)
            {
                ExportProviders[device].Key.removeProviderAt(index);
                if (ExportProviders[device].Key.getDataProviders().Length == 0)
                {
                    ExportProviders.Remove(device);
                    return;
                }
                // The cache is rebuilt from what is left, without reusing earlier instances.
                ExportProviders[device].Value = ExportProviders[device].Key.getOneDataProviders();
            }
        }
        /// <summary>
        /// Drops the device's export entry once no charted provider comes from that device; a null
        /// device is looked up under the empty key.
        /// </summary>
        public void RefreshExportProvider(string device)
        {
            Doublet<CombinedDataProvider, IOneDataProvider[]> dp;
            if (ExportProviders.TryGetValue(device ?? string.Empty, out dp) && !DataProviders.Exists(tdp => tdp.getDevice() == device))
            {
                ExportProviders.Remove(device ?? string.Empty);
            }
        }
        /// <summary>
        /// Clears the ends of the general range that came from this curve, so the caller can
        /// recompute them from the remaining curves or let the next range update set them again.
        /// </summary>
        private void ResetDateRanges(GraphInfo graphInfo)
        {
            if (graphInfo.LastDataDate == this.GraphGeneral.endDateRange)
            {
                this.GraphGeneral.endDateRange = null;
            }
            if (graphInfo.FirstDataDate == this.GraphGeneral.startDateRange)
            {
                this.GraphGeneral.startDateRange = null;
            }
        }

        /// <summary>
        /// Deletes a curve or an axis requested by the page and sends the index shifts back. It
        /// returns false when the index is out of range.
        /// </summary>
        public bool HandleGraphDelete(GraphProtocol gd)
        {
            bool result = false;
            // Under the lock of the data sends, which read these lists meanwhile.
            lock (graphLock)
            try
            {
                GraphProtocol.GraphElementType elementType;
                elementType = (GraphProtocol.GraphElementType)gd.GraphElement;
                switch (elementType)
                {
                    case GraphProtocol.GraphElementType.INFOS:
                        // The order matters here: ranges are reset and the provider is removed
                        // while the info still holds its DataProviderIndex. The provider indices
                        // are shifted before the info itself is removed.
                        ResetDateRanges(GraphInfos[(int)gd.Index]);
                        string device = GraphInfos[(int)gd.Index].device;
                        RemoveExportProvider(device, DataProviders[GraphInfos[(int)gd.Index].DataProviderIndex]);  // Remove graph datas export
                        DataProviders.RemoveAt(GraphInfos[(int)gd.Index].DataProviderIndex);
                        ShiftDataProviderIndices(GraphInfos[(int)gd.Index].DataProviderIndex);
                        GraphInfos.RemoveAt((int)gd.Index);
                        // Range ends cleared by ResetDateRanges are rebuilt from the remaining
                        // curves; with no curves left they stay unset.
                        if (!this.GraphGeneral.endDateRange.HasValue && GraphInfos.Count > 0)
                        {
                            this.GraphGeneral.endDateRange = GetLastDataDate();
                        }
                        if (!this.GraphGeneral.startDateRange.HasValue && GraphInfos.Count > 0)
                        {
                            this.GraphGeneral.startDateRange = GetFirstDataDate();
                        }
                        this.SendIndexShift(gd.Index.Value, GraphInfos, elementType.ToString());
                        SendGeneralUpdate();

                        // The device leaves the title only when its last curve is gone.
                        if (!GraphInfos.Exists(graphInfo => graphInfo.device == device))
                        {
                            UpdateSensors(device, true);
                        }

                        RefreshExportProvider(device);
                        result = true;
                        break;
                    case GraphProtocol.GraphElementType.AXIS:
                        GraphAxis.RemoveAt((int)gd.Index);
                        this.SendIndexShift(gd.Index.Value, GraphAxis, elementType.ToString());
                        result = true;
                        break;
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Trace.TraceError("Error on CGraphWindow while deleting data : " + ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Resets the chart to defaults: settings go back to default, and infos and axes are
        /// cleared while providers are kept. The forced refresh then builds fresh infos for every
        /// provider and sends them as GRAPH_REPLACE. The refresh thread waits for this lock, and
        /// callback runs when it ends.
        /// </summary>
        public bool HandleGraphRestore(Action callback = null)
        {
            // Under the lock of the data sends, which read these lists meanwhile.
            lock (graphLock)
            try
            {
                GraphGeneral gg = GraphGeneral;
                gg.ToDefault();
                GraphInfos.Clear();
                GraphAxis.Clear();
                RefreshGraphAsync(true, callback);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error on CGraphWindow while restoring : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds or removes a device name and updates the window title only when the list really
        /// changed, so adding a known device or removing an absent one does nothing.
        /// </summary>
        private void UpdateSensors(string device, bool remove = false)
        {
            bool changed = false;
            if (remove)
            {
                changed = Sensors.Contains(device);
                if (changed)
                {
                    Sensors.Remove(device);
                }
            }
            else if (!remove && !Sensors.Contains(device))
            {
                Sensors.Add(device);
                changed = true;
            }
            if (!changed)
            {
                return;
            }
            GetView().UpdateTitleFromDeviceList(Sensors);
        }

        /// <summary>
        /// Builds a message with the given type and, when data is given, a data property serialized
        /// with the default serializer.
        /// </summary>
        private void SendMessage(IJIWebSocketProtocol.RType type, object data = null)
        {
            JObject message = new JObject();

            if (JsonUtilities.updateJPropertyString(message, "type", type.ToString()))
            {
                if (data != null)
                {
                    message["data"] = JToken.FromObject(data);
                }
            }
            // Not before the page has opened; it is sent everything then.
            _ws?.SendGraph(message);
        }

        /// <summary>
        /// Resends one curve through the GRAPH_ADD path of SendGraph, as after a filter edit.
        /// </summary>
        private void RefreshSingleInfoAsync(int infoIndex, Action callback = null)
        {
            SendGraphAsync(false, infoIndex, callback);
        }

        public void RefreshGraphAsync(bool forceRefresh, Action callback = null)
        {
            SendGraphAsync(forceRefresh, null, callback);
        }

        /// <summary>
        /// Runs SendGraph on a new background thread, which will not keep the application alive,
        /// with its three arguments packed in an object array.
        /// </summary>
        private void SendGraphAsync(bool forceRefresh, int? infoIndex, Action callback = null)
        {
            new Thread(new ParameterizedThreadStart(SendGraph))
            {
                Name = "CGraphWindow RefreshGraph()",
                IsBackground = true
            }.Start(new object[]
            {
                forceRefresh,
                infoIndex,
                callback
            });
        }
        /// <summary>
        /// Builds and sends the chart description, then its measures, under graphLock. There is
        /// something to send when providers outnumber infos (new curves), on a forced refresh, or
        /// for a single info. With an empty chart, a forced refresh sends a GRAPH_REPLACE holding
        /// only the general settings, which clears the page.
        /// </summary>
        private void SendGraph(object state)
        {
            lock (graphLock)
            {
                object[] arguments = state as object[];
                bool forceRefresh = (bool)arguments[0];
                int? infoIndex = (int?)arguments[1];
                Action action = arguments.Length > 2 ? (Action)arguments[2] : null;

                JObject message = null;
                JObject data = null;
                List<int> infoIndices = new List<int>();
                bool shouldSendingAll = (DataProviders.Count > 0 && DataProviders.Count > GraphInfos.Count);
                if (shouldSendingAll || forceRefresh || infoIndex.HasValue)
                {
                    message = new JObject();
                    data = JsonUtilities.getOrCreateProperty(message, "data");
                    // GRAPH_REPLACE replaces the whole chart and is used on a forced refresh or when
                    // there are no infos yet; otherwise new or replaced infos are sent as
                    // GRAPH_ADD.
                    IJIWebSocketProtocol.RType value = (GraphInfos.Count > 0 && !forceRefresh || infoIndex.HasValue)
                        ? IJIWebSocketProtocol.RType.GRAPH_ADD
                        : IJIWebSocketProtocol.RType.GRAPH_REPLACE;
                    JsonUtilities.updateJPropertyString(message, "type", value.ToString());
                }
                if (shouldSendingAll || (forceRefresh && DataProviders.Count > 0 || infoIndex.HasValue))
                {

                    JObject graphInfos = JsonUtilities.getOrCreateProperty(data, "infos");
                    JObject graphAxis = JsonUtilities.getOrCreateProperty(data, "axis");
                    JObject graphDatas = JsonUtilities.getOrCreateProperty(data, "datas");
                    if (infoIndex.HasValue)
                    {
                        PrepareGraphInfo(GraphInfos[(infoIndex.Value)].DataProviderIndex, ref graphInfos, ref graphAxis, ref graphDatas, infoIndex);
                        infoIndices.Add(infoIndex.Value);
                        data.Add("general", JObject.FromObject(this.GraphGeneral, _serializer));
                    }
                    else
                    {
                        // A forced refresh walks every provider from 0; otherwise only providers
                        // beyond the existing infos, which are the ones still without an info. For
                        // new infos the info index equals the provider index.
                        for (int i = forceRefresh ? 0 : GraphInfos.Count; i < DataProviders.Count; i++)
                        {
                            PrepareGraphInfo(i, ref graphInfos, ref graphAxis, ref graphDatas);
                            infoIndices.Add(i);
                        }
                    }
                    // Empty axis and data sections are removed so the page only gets sections with
                    // content.
                    if (graphAxis.Count == 0)
                    {
                        data.Remove("axis");
                    }
                    if (graphDatas.Count == 0)
                    {
                        data.Remove("datas");
                    }
                }

                if (forceRefresh || shouldSendingAll)
                {
                    data.Add("general", JObject.FromObject(this.GraphGeneral, _serializer));
                }
                if (message != null)
                {
                    // The data is sent on this same thread between the sending start and end
                    // messages, and the end message lists the info indices that were described.
                    SendMessage(IJIWebSocketProtocol.RType.GRAPH_SENDING_START, null);
                    _ws.SendGraph(message);
                    SendInfoDatas(infoIndices, false);
                    SendMessage(IJIWebSocketProtocol.RType.GRAPH_SENDING_END, infoIndices);
                }
                if (action != null)
                {
                    action(true);
                }

                // Runs after every send, so the decision to show the old view depends on the
                // provider count after this send.
                ShowOldGraphIfNeeded();
            }

        }
        /// <summary>
        /// While the chart has never been used and has no providers, its form is hidden and the
        /// VSensorMeasures view is shown, unless that view is already the active document for this
        /// GraphId. Otherwise, the chart is marked as opened for good.
        /// </summary>
        private void ShowOldGraphIfNeeded()
        {
            VSensorMeasures viewOldGraph = this._oldGraph;

            if (viewOldGraph != null && DataProviders.Count == 0 && !_graphWindowOpenedBefore)
            {
                GetView().HideGraph();
                object activeDocument = ViewServices.getInstance().GetApplication().getActiveDocument();
                if (!(activeDocument is VSensorMeasures)
                    || (activeDocument as VSensorMeasures).GetController().GraphId != GraphId)
                {
                    ViewServices.getInstance().GetApplication().ShowView(_oldGraph);
                }
                return;
            }

            if (!_graphWindowOpenedBefore)
            {
                _graphWindowOpenedBefore = true;
            }
        }

        /// <summary>
        /// Synchronous full send: each listed info is paired with a null provider list, meaning all
        /// of its provider's children.
        /// </summary>
        private void SendInfoDatas(List<int> infoIndices, bool notifySending)
        {
            Dictionary<GraphInfo, List<IDataProvider>> datasToSend = new Dictionary<GraphInfo, List<IDataProvider>>();

            infoIndices.ForEach(i => datasToSend.Add(GraphInfos[i], null));
            SendGraphInfoDatas(new object[]
            {
                datasToSend,
                notifySending
            });
        }

        private void SendGraphInfoDatasAsync(Dictionary<GraphInfo, List<IDataProvider>> datasToSend, bool notifySending)
        {
            StartSendGraphInfoDatasThread(new object[]
            {
                datasToSend,
                notifySending
            });
        }

        private void StartSendGraphInfoDatasThread(object[] arguments)
        {
            new Thread(new ParameterizedThreadStart(SendGraphInfoDatas))
            {
                Name = "CGraphWindow SendGraphInfoDatasAsync()",
                IsBackground = true
            }.Start(arguments);
        }

        /// <summary>
        /// Streams measures to the page as segments. Each segment holds a starting index followed
        /// by time and value pairs. A null provider list means a full send of the info, and a
        /// non-null list means an update with only those providers. A single SendGraphDatas call
        /// never mixes the two.
        /// </summary>
        private void SendGraphInfoDatas(object state)
        {
            lock (graphLock)
            {
                object[] arguments = (object[])state;
                Dictionary<GraphInfo, List<IDataProvider>> datasToSend = (Dictionary<GraphInfo, List<IDataProvider>>)arguments[0];
                bool notifySending = (bool)arguments[1];

                if (notifySending)
                {
                    SendMessage(IJIWebSocketProtocol.RType.GRAPH_SENDING_START);
                }
                Dictionary<int, List<List<double>>> segmentsByInfoIndex = new Dictionary<int, List<List<double>>>();
                int measuresCount = 0;
                int segmentsCount = 0;

                bool? isUpdate = null;
                C5.HashSet<int> sentIndices = new C5.HashSet<int>();
                C5.HashSet<int> pendingIndices = new C5.HashSet<int>();
                foreach (KeyValuePair<GraphInfo, List<IDataProvider>> graphInfoProviders in datasToSend)
                {
                    int infoMeasuresCount = 0;
                    bool? previousIsUpdate = isUpdate;
                    isUpdate = graphInfoProviders.Value != null;
                    // The kind of send changed from the previous info, so the batch collected so
                    // far is flushed under the previous kind, and the metadata of its infos is
                    // marked as sent.
                    if (previousIsUpdate.HasValue && previousIsUpdate != isUpdate)
                    {
                        if (measuresCount > 0)
                        {
                            _ws.SendGraphDatas(segmentsByInfoIndex, previousIsUpdate.Value, measuresCount * 2, segmentsCount);
                            segmentsByInfoIndex.Clear();
                            measuresCount = 0;
                            foreach (int x in pendingIndices)
                            {
                                GraphInfos[x].ClearDatasMetadatasToSend();
                            }
                            pendingIndices.Clear();
                        }
                        segmentsCount = 0;
                    }
                    segmentsByInfoIndex.Add(graphInfoProviders.Key.index.Value, new List<List<double>>());
                    List<IDataProvider> sortedList;

                    // A calculated curve is read from its own provider as a whole, not from
                    // children.
                    if (graphInfoProviders.Key.isCalculated.HasValue && graphInfoProviders.Key.isCalculated.Value)
                    {
                        sortedList = new List<IDataProvider>() { DataProviders[graphInfoProviders.Key.DataProviderIndex] };

                    }
                    else
                    {
                        sortedList = graphInfoProviders.Value != null ? graphInfoProviders.Value : new List<IDataProvider>(DataProviders[graphInfoProviders.Key.DataProviderIndex].getChildsDataProviders());
                    }

                    // Providers are handled in order of first date, with providers that have
                    // out-of-range dates moved to the end.
                    sortedList.Sort(CompareByFirstDate);
                    IDataTypeProbe currentDataType = GetFirstDataTypeProbe(sortedList[0]);
                    com.zalrenex.units.Unit unit = GetBaseUnit(currentDataType);
                    Unit dpNewUnit = null;
                    // The base unit of the data type is compared with the info's unit by its text.
                    // If they differ, the unit with the matching abbreviation is looked up, and a
                    // transformation is applied to each value only when that unit exists and
                    // differs.
                    if (unit.ToString() != graphInfoProviders.Key.unit)
                    {
                        dpNewUnit = Array.Find(currentDataType.getDataTypeInfo().getAvailableUnits(false), found => found.Abbreviation == graphInfoProviders.Key.unit);
                    }
                    QuantityTransformation unitTransformation = null;
                    if (dpNewUnit != null && !Unit.Equals(unit, dpNewUnit))
                    {
                        unitTransformation = unit.GetTransformationTo(dpNewUnit);
                    }
                    foreach (IDataProvider provider in sortedList)
                    {

                        List<MeasuresInterval> measuresIntervals = graphInfoProviders.Key.GetAvailableMeasuresIntervals(provider, 2, 1);
                        IMeasurement[] measures = provider.getAsMeasurementArray();
                        // The index into the measures is kept across intervals, so each measure is
                        // read at most once. The scan for the next interval resumes at the first
                        // measure after the previous interval's end.
                        int index = 0;
                        bool newMetadataNeeded = HasOutOfRangeDates(provider);

                        for (int i = 0; i < measuresIntervals.Count; i++)
                        {
                            List<double> listToFill = null;
                            int segmentMeasuresCount = 0;
                            int newMetadataCount = 0;
                            sentIndices.Add(graphInfoProviders.Key.index.Value);
                            pendingIndices.Add(graphInfoProviders.Key.index.Value);
                            for (; index < measures.Length; index++)
                            {
                                // Measures without values and measures before the interval start
                                // are skipped; the first measure after the interval end stops the
                                // interval.
                                if (measures[index].getValuesAsObjectArray() != null
                                    && !(measures[index].getTime() < measuresIntervals[i].StartDate))
                                {
                                    if (measures[index].getTime() > measuresIntervals[i].EndDate)
                                    {
                                        break;
                                    }
                                    if (listToFill == null)
                                    {
                                        // If the interval's metadata already holds a segment,
                                        // measures are added to that list, with no new starting
                                        // index and no new segment counted.
                                        if (measuresIntervals[i].LinkedMetadata != null && measuresIntervals[i].LinkedMetadata.GraphInfoDatasSegment != null)
                                        {
                                            listToFill = measuresIntervals[i].LinkedMetadata.GraphInfoDatasSegment;
                                        }
                                        else
                                        {
                                            listToFill = new List<double>();
                                            segmentsByInfoIndex[graphInfoProviders.Key.index.Value].Add(listToFill);
                                            // A new segment starts with the interval's starting
                                            // index. Example: starting index 40 and two measures
                                            // give [40, t1, v1, t2, v2].
                                            listToFill.Add(measuresIntervals[i].StartingIndex);
                                            segmentsCount++;
                                        }
                                    }

                                    // The time is sent as Unix epoch milliseconds, and the value
                                    // is the first data field as a double, converted to the info's
                                    // unit when needed.
                                    double measureTimeData = new DateTimeOffset(measures[index].getTime()).ToUnixTimeMilliseconds();
                                    double measureData = (unitTransformation != null) ? unitTransformation.Transform(measures[index].getDataAsDouble(0)) : measures[index].getDataAsDouble(0);
                                    // For out-of-range providers, each pair is inserted at the
                                    // interval's current position with its own metadata. Later
                                    // metadata and intervals are moved by 2 values per measure.
                                    if (newMetadataNeeded)
                                    {
                                        listToFill.Insert(measuresIntervals[i].GetGraphInfoDatasSegmentCurrentIndex(), measureTimeData);
                                        listToFill.Insert(measuresIntervals[i].GetGraphInfoDatasSegmentCurrentIndex() + 1, measureData);

                                        graphInfoProviders.Key.AddUniqueMeasureMetadata(measuresIntervals[i], measures[index].getTime(), listToFill);
                                        graphInfoProviders.Key.UpdateMetadatasIndices(measuresIntervals[i].NewMetadataIndex + 1, 2);
                                        graphInfoProviders.Key.UpdateMeasuresIntervalsIndices(measuresIntervals, i, 1, 2);
                                        measuresIntervals[i].InitMeasuresInterval(graphInfoProviders.Key.DatasMetadatas);
                                    }
                                    else
                                    {
                                        listToFill.Add(measureTimeData);
                                        listToFill.Add(measureData);
                                    }

                                    measuresCount++;
                                    infoMeasuresCount++;
                                    newMetadataCount++;
                                    segmentMeasuresCount++;
                                    // At 150000 measures the batch reaches 300000 doubles and is
                                    // flushed. Sending then carries on with only the current
                                    // segment, and with isUpdate set to true for the rest of this
                                    // call.
                                    if (measuresCount * 2 >= 300000)
                                    {
                                        _ws.SendGraphDatas(segmentsByInfoIndex, isUpdate.Value, measuresCount * 2, segmentsCount);
                                        listToFill.Clear();
                                        segmentMeasuresCount = 0;
                                        measuresCount = 0;
                                        infoMeasuresCount = 0;
                                        segmentsCount = 1;
                                        // Everything gathered so far has been sent, so the other
                                        // infos' entries leave the batch and every pending info's
                                        // metadata is marked as sent.
                                        foreach (int x in pendingIndices)
                                        {
                                            if (x != graphInfoProviders.Key.index.Value)
                                            {
                                                segmentsByInfoIndex.Remove(x);
                                            }
                                            GraphInfos[x].ClearDatasMetadatasToSend();
                                        }
                                        // and in it only the segment being filled: its earlier
                                        // segments were flushed too.
                                        segmentsByInfoIndex[graphInfoProviders.Key.index.Value].RemoveAll(segment => segment != listToFill);
                                        pendingIndices.Clear();
                                        if (!isUpdate.Value)
                                        {
                                            isUpdate = true;
                                        }
                                        // The refilled segment gets a new starting index. For
                                        // in-order providers it is moved past the values already
                                        // sent in this interval. Example: starting index 10 and
                                        // 150000 measures sent give 10 + 300000.
                                        if (newMetadataNeeded)
                                        {
                                            listToFill.Add(measuresIntervals[i].StartingIndex);
                                        }
                                        else
                                        {
                                            listToFill.Add(measuresIntervals[i].StartingIndex + newMetadataCount * 2);
                                        }
                                        pendingIndices.Add(graphInfoProviders.Key.index.Value);
                                    }
                                }
                            }
                            // For in-order providers, a single metadata entry records the whole
                            // run of the interval, and later metadata and intervals are moved by
                            // the values added.
                            if (newMetadataCount > 0 && !newMetadataNeeded)
                            {
                                graphInfoProviders.Key.AddDatasMetadata(measuresIntervals[i], newMetadataCount, listToFill, segmentMeasuresCount);
                                graphInfoProviders.Key.UpdateMetadatasIndices(measuresIntervals[i].NewMetadataIndex + 1, newMetadataCount * measuresIntervals[i].MeasureOffset);
                                graphInfoProviders.Key.UpdateMeasuresIntervalsIndices(measuresIntervals, i + 1, 1, newMetadataCount * 2);
                            }
                        }
                    }
                    // An info that added no measures since its last flush leaves the batch, so no
                    // empty entry is sent for it.
                    if (infoMeasuresCount == 0)
                    {
                        pendingIndices.Remove(graphInfoProviders.Key.index.Value);
                        segmentsByInfoIndex.Remove(graphInfoProviders.Key.index.Value);
                    }
                }

                // Sends what is left after the last info, under the last kind of send.
                if (measuresCount > 0)
                {
                    _ws.SendGraphDatas(segmentsByInfoIndex, isUpdate.Value, measuresCount * 2, segmentsCount);
                    foreach (int x in pendingIndices)
                    {
                        GraphInfos[x].ClearDatasMetadatasToSend();
                    }
                }
                if (notifySending)
                {
                    SendMessage(IJIWebSocketProtocol.RType.GRAPH_SENDING_END, sentIndices);
                }
            }
        }

        /// <summary>
        /// True when the provider's first date is before a fixed cutoff, or its last date is more
        /// than one millisecond after the current local time.
        /// </summary>
        private bool HasOutOfRangeDates(IDataProvider provider)
        {
            if (!(provider.getFirstDataDate() < new DateTime(2010, 2, 1)))
            {
                return provider.getLastDataDate() > DateTime.Now.AddMilliseconds(1);
            }
            return true;
        }
        /// <summary>
        /// The first probe stands for the whole provider; a provider with no probes throws here.
        /// </summary>
        private IDataTypeProbe GetFirstDataTypeProbe(IDataProvider provider)
        {
            return provider.getDataTypesProbes()[0];
        }

        /// <summary>
        /// Unit helper for the device and first probe. Its user unit sets the unit of new curves,
        /// and its definition keys the saved unit preference.
        /// </summary>
        private UnitHelper GetUnitHelper(IDataProvider provider)
        {
            return UnitHelper.get(UnitHelper.getUnitStringWithDevice(provider.getDevice(), GetFirstDataTypeProbe(provider).ToString()), false);
        }

        /// <summary>
        /// A null or dimensionless unit is replaced by a unit made of single spaces, so the curve
        /// gets a blank unit label.
        /// </summary>
        private com.zalrenex.units.Unit GetDisplayUnit(com.zalrenex.units.Unit unit)
        {
            if (!(unit == Unit.Dimensionless) && !(unit == null))
            {
                return unit;
            }
            return new BaseUnit(" ", " ");
        }

        private com.zalrenex.units.Unit GetBaseUnit(IDataTypeProbe dataTypeProbe)
        {
            return GetDisplayUnit(dataTypeProbe.getBaseUnit());
        }

        /// <summary>
        /// Next free number for a curve name on a device: one more than the highest number in use.
        /// Example: "Temperature" on device A with numbers 0 and 2 gives 3; a name not in use gives
        /// 0.
        /// </summary>
        private int GetNextNameNumber<T>(List<T> infos, string name, string device) where T : GraphBaseInfo
        {
            int maxNameNumber = -1;
            for (int i = 0; i < infos.Count; i++)
            {
                if (infos[i].name == name && infos[i].device == device)
                {
                    if (infos[i].nameNumber > maxNameNumber)
                    {
                        maxNameNumber = infos[i].nameNumber;
                    }
                }
            }

            return maxNameNumber + 1;
        }

        /// <summary>
        /// Adds to the infos and axis JSON for one provider. With no info yet, it creates one and a
        /// new axis if needed. With infoIndex, it replaces that info, nulls its old JSON entry and
        /// data, and drops its old axis if unused. For an existing info without infoIndex, it
        /// clears the metadata and resends the axis once per message.
        /// </summary>
        private void PrepareGraphInfo(int dataProviderIndex, ref JObject infos, ref JObject axis, ref JObject datas, int? infoIndex = default(int?))
        {
            int graphInfoIndex = infoIndex.HasValue ? infoIndex.GetValueOrDefault() : dataProviderIndex;
            GraphAxe graphAxeToSend = null;
            string key = null;
            string axeName = null;
            if (dataProviderIndex >= GraphInfos.Count || infoIndex.HasValue)
            {
                IDataTypeProbe dataTypeProbe = GetFirstDataTypeProbe(DataProviders[dataProviderIndex]);
                UnitHelper userUnif = GetUnitHelper(DataProviders[dataProviderIndex]);
                string unitType = GetDisplayUnit(userUnif.getUserUnit()).ToString();
                string device = DataProviders[dataProviderIndex].getDevice();
                List<string> unitSearchNames = new List<string>();
                if (dataTypeProbe.getBaseUnit() != null)
                {
                    com.zalrenex.units.Unit[] units = dataTypeProbe.getDataTypeInfo().getAvailableUnits(false);
                    for (int i = 0; i < units.Length; i++)
                    {
                        unitSearchNames.Add(units[i].Abbreviation);
                    }
                }
                bool isCalculated = dataTypeProbe is AdvancedDataTypeProbe;
                // Calculated curves use the provider's own name, and measured ones use the probe's
                // user text.
                string name = isCalculated ? DataProviders[dataProviderIndex].getName() : dataTypeProbe.toUserString();

                if (infoIndex.HasValue)
                {
                    key = GraphInfos[graphInfoIndex].GetJName();
                    axeName = GraphInfos[graphInfoIndex].GetGraphAxeName();
                    GraphInfos[graphInfoIndex] = new GraphInfo(GraphInfos[graphInfoIndex], name, GetNextNameNumber(GraphInfos, name, device), unitType, isCalculated, unitSearchNames);

                }
                else
                {
                    // The curve color comes from the settings stored for the data type's base id
                    // with "[]" appended.
                    Color dataTypeColor = Settings.Instance.getDataTypeColor(userUnif.getDataTypeInfo().getBaseId().ToString() + "[]");
                    GraphInfo item = new GraphInfo(graphInfoIndex, dataProviderIndex, dataTypeColor, device, name, GetNextNameNumber(GraphInfos, name, device), unitType, isCalculated, unitSearchNames, dataTypeProbe);
                    GraphInfos.Add(item);

                }

                UpdateDateRanges(DataProviders[dataProviderIndex], graphInfoIndex);
                if (!GraphAxis.Exists(graphAxe => graphAxe.name == GraphInfos[graphInfoIndex].GetGraphAxeName()))
                {
                    graphAxeToSend = new GraphAxe(GraphAxis.Count, GraphInfos[graphInfoIndex].GetGraphAxeName());
                    // Axes for ARRAY_LONG data are created inverted.
                    if (dataTypeProbe.getDataType() == DataTypeId.ARRAY_LONG)
                    {
                        graphAxeToSend.inverse = true;
                    }
                    GraphAxis.Add(graphAxeToSend);
                }
            }
            else
            {
                GraphInfos[dataProviderIndex].DatasMetadatas.Clear();
                if (axis.GetValue(GraphInfos[graphInfoIndex].GetGraphAxeName()) == null)
                {
                    graphAxeToSend = GraphAxis.Find(graphAxe => graphAxe.name == GraphInfos[graphInfoIndex].GetGraphAxeName());
                }
            }

            UpdateSensors(GraphInfos[graphInfoIndex].device, false);
            if (infoIndex.HasValue)
            {
                // The page is told to drop the old info entry and the old data under the info's
                // index before the new info is added.
                infos.Add(key, null);
                datas.Add(infoIndex.Value.ToString(), null);
                int removedAxeIndex = RemoveUnusedAxis(axeName, ref axis);
                // A new axis created for the replaced curve takes the place of the axis it freed,
                // keeping axis indices without gaps.
                if (graphAxeToSend != null && removedAxeIndex != -1)
                {
                    graphAxeToSend.index = removedAxeIndex;
                    GraphAxis.Sort();
                }
            }

            infos.Add(GraphInfos[graphInfoIndex].GetJName(), JObject.FromObject(GraphInfos[graphInfoIndex], _serializer));
            if (graphAxeToSend != null)
            {
                axis.Add(graphAxeToSend.GetJName(), JObject.FromObject(graphAxeToSend, _serializer));
            }
        }

        /// <summary>
        /// Opens the filter dialog for a curve on the UI thread, marshalling through Invoke when
        /// needed. Creation adds a new filtered curve, while modification replaces the curve's
        /// provider in place and refreshes only that curve. Cancel reports success, and an
        /// exception reports failure, through callback.
        /// </summary>
        public bool HandleFilter(int index, bool creation, Action callback)
        {
            if (ViewServices.getMainForm().InvokeRequired)
            {
                return (bool)ViewServices.getMainForm().Invoke(
                    new Fun<int, bool, Action, bool>(this.HandleFilter),
                    new object[] { index, creation, callback });
            }
            bool res = false;
            IDataProvider dataProvider = DataProviders[GraphInfos[index].DataProviderIndex];

            IDataTypeProbe augmentedDataTypeProbe = GetFirstDataTypeProbe(dataProvider);

            string dataTypeDesc;
            UserFilter filter = null;

            // For a calculated curve, the filter is rebuilt from the probe: its definition's
            // parent is the user filter, and its id describes the data type in the dialog.
            if (augmentedDataTypeProbe is AdvancedDataTypeProbe)
            {
                AdvancedDataTypeProbe advancedDataTypeProbe = (AdvancedDataTypeProbe)augmentedDataTypeProbe;
                filter = (UserFilter)advancedDataTypeProbe.getFilter().getParent();
                filter.Definition = advancedDataTypeProbe.getFilter();

                dataTypeDesc = filter.Id;
            }
            else
            {
                dataTypeDesc = augmentedDataTypeProbe.ToString();
            }

            try
            {
                FilterCreation filterCreation = new FilterCreation();
                filterCreation.ReallyShowOnGraph = false;
                if (creation)
                {
                    filterCreation.newFilter(GraphInfos[index].device, dataTypeDesc);
                }
                else
                {
                    // When editing, the device, data type and filter kind are locked, so only the
                    // filter settings can change.
                    filterCreation.modifyFilter(GraphInfos[index].device, filter);
                    filterCreation.CanChangeDataType = false;
                    filterCreation.CanChangeFilter = false;
                    filterCreation.CanChangeDevice = false;
                }

                if (filterCreation.ShowDialog() != DialogResult.Cancel)
                {
                    UserFilter newFilter = filterCreation.Filter;
                    ISavedInfos filterReferenceDevice = filterCreation.ReferenceDevice;
                    if (newFilter != null && filterReferenceDevice != null)
                    {
                        // The filtered provider is wrapped in a proxy for the curve's device;
                        // AddDataProvider then adds such a proxy as its own entry instead of
                        // merging it.
                        IDataProvider newFilteredDataProvider = new OneDataProviderProxy(
                            newFilter.getProvider(filterReferenceDevice), null,
                            GraphInfos[index].device, null, null);

                        if (creation)
                        {
                            AddProviders(callback, newFilteredDataProvider);
                        }
                        else
                        {
                            // The old range ends tied to this curve are cleared before its
                            // provider is swapped, since its dates may change.
                            ResetDateRanges(GraphInfos[index]);
                            DataProviders[GraphInfos[index].DataProviderIndex] = newFilteredDataProvider;
                            RefreshSingleInfoAsync(index, callback);
                        }
                    }
                }
                else
                {
                    callback(true);
                }

                res = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error on CGraphWindow while managing graph filter : " + ex);
                callback(false);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Orders providers by their first probe, using the probe's own CompareTo.
        /// </summary>
        private int CompareByProbe(IDataProvider first, IDataProvider second)
        {
            return GetFirstDataTypeProbe(first).getProbe().CompareTo(GetFirstDataTypeProbe(second).getProbe());
        }
        /// <summary>
        /// Out-of-range providers sort after in-range ones; two in-range providers are ordered by
        /// first data date. When both are out of range, the first argument is still reported as
        /// greater.
        /// </summary>
        private int CompareByFirstDate(IDataProvider first, IDataProvider second)
        {
            if (HasOutOfRangeDates(first))
            {
                return 1;
            }
            if (HasOutOfRangeDates(second))
            {
                return -1;
            }
            return first.getFirstDataDate().CompareTo(second.getFirstDataDate());
        }

        #endregion CLASS METHODS

    }
}
