/*
 * Combines several export definitions into one and fans configuration and export calls out to each
 * child. Sensors, date format and directory set on the composite are pushed into the children by
 * InitSubExport before each export. export runs the children synchronously. BeginExport builds a
 * MultiExporter that pairs each child with an exporter made from the child's file type, runs the
 * children one after another on a background thread, and returns that exporter at once so the
 * caller can poll progress or cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.binary.export.exporter;
using System.Threading;

namespace com.zalrenex.binary.export
{
    public class MultiExportDefinition : IExportDefinition
    {
        protected String _name;

        protected bool _useAsFileExporter;

        protected String _dateFormat;

        protected String _directory;

        /// <summary>
        /// Holds the exporter made by the latest BeginExport call; each call replaces it.
        /// </summary>
        private com.zalrenex.binary.export.exporter.IExporter _exporter;

        /// <summary>
        /// Sensor names that InitSubExport copies into every child; getSensors hands out this list
        /// itself, so callers fill it in place.
        /// </summary>
        protected List<String> _sensors = new List<String>();

        protected List<IExportDefinition> _exportDefinitions = new List<IExportDefinition>();

        protected List<IDataTypeProbe> _neededDataTypes = new List<IDataTypeProbe>();

        protected MultiExportDefinition() { }

        public MultiExportDefinition(params IExportDefinition[] exportDefinitions)
        {
            _exportDefinitions.AddRange(exportDefinitions);
        }

        public List<IExportColumnDefinition> getColumns()
        {
            List<IExportColumnDefinition> columns = new List<IExportColumnDefinition>();
            foreach (IExportDefinition exportDef in _exportDefinitions)
                columns.AddRange(exportDef.getColumns());
            return columns;
        }

        /// <summary>
        /// The loop returns on its first pass, so this reports only the first child's setting, or
        /// none when there are no children.
        /// </summary>
        public CreateColumns getCreateInexistingColumns()
        {
            foreach (IExportDefinition def in _exportDefinitions)
                return def.getCreateInexistingColumns();
            return CreateColumns.none;
        }

        /// <summary>
        /// Unlike the getter, this writes the value to every child.
        /// </summary>
        public void setCreateInexistingColumns(CreateColumns value)
        {
            foreach (IExportDefinition def in _exportDefinitions)
                def.setCreateInexistingColumns(value);
        }

        public List<String> getSensors()
        {
            return _sensors;
        }

        public String getFileType()
        {
            return h.ap(20931);
        }

        public String getDateFormat()
        {
            return _dateFormat;
        }

        public void setDateFormat(String format)
        {
            _dateFormat = format;
        }

        public String getDirectory()
        {
            return _directory;
        }

        public void setDirectory(String dir)
        {
            _directory = dir;
        }

        /// <summary>
        /// True as soon as any child needs a directory; false when there are no children.
        /// </summary>
        public bool needDirectory()
        {
            foreach (IExportDefinition def in _exportDefinitions)
                if (def.needDirectory()) return true;
            return false;
        }

        /// <summary>
        /// Copies the composite's settings into each child and must run before the children export.
        /// With _sensors holding "A" and "B", each child's list becomes exactly "A", "B". With
        /// _sensors empty the inner loop never runs, so each child keeps its own list. The date
        /// format reaches only children that are ExportDefinition. A null or empty date format or
        /// directory leaves the child's value as it is.
        /// </summary>
        protected void InitSubExport()
        {
            foreach (IExportDefinition def in _exportDefinitions)
            {
                int count = _sensors.Count;
                // The clear-and-copy runs once per sensor, and every pass leaves the child's list
                // in the same state.
                for (int i = 0; i < count; i++)
                {
                    def.getSensors().Clear();
                    def.getSensors().AddRange(_sensors);
                }
                if (!String.IsNullOrEmpty(_dateFormat) && def is ExportDefinition)
                {
                    ((ExportDefinition)def).setDateFormat(_dateFormat);
                }
                if (String.IsNullOrEmpty(_directory)) continue;
                def.setDirectory(_directory);
            }
        }

        /// <summary>
        /// Every child is tried even after one fails; the result is true if at least one child
        /// returned true, and false when there are no children.
        /// </summary>
        public bool export(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            InitSubExport();
            bool exported = false;
            foreach (IExportDefinition def in _exportDefinitions)
            {
                if (!def.export(files, from, to)) continue;
                exported = true;
            }
            return exported;
        }

        /// <summary>
        /// Returns null only when createExporter does. The exporter and files travel to the thread
        /// as a two-element array that StartExporting unpacks in that order.
        /// </summary>
        public com.zalrenex.binary.export.exporter.IExporter BeginExport(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            _exporter = createExporter(files, from, to);

            if (_exporter == null)
                return null;

            Thread thread = new Thread(new ParameterizedThreadStart(StartExporting));
            // Both the culture and the UI culture of the worker are set from the caller's
            // CurrentCulture, so formatting on the worker follows the calling thread.
            thread.CurrentCulture = thread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            // A background thread does not keep the process alive once foreground threads end.
            thread.IsBackground = true;
            thread.Start(new Object[] { _exporter, files });

            return _exporter;
        }

        /// <summary>
        /// Runs on the worker thread. It applies InitSubExport first, then returns silently unless
        /// it receives an Object array of exactly two items. Exporter i is paired with definition
        /// i, which holds because createExporter adds both in step, and each pair gets its own
        /// records enumerator before exporting.
        /// </summary>
        protected void StartExporting(Object exporterAndFiles)
        {
            InitSubExport();

            if (exporterAndFiles is Object[] == false) return;
            if (((Object[])exporterAndFiles).Length != 2) return;

            MultiExporter exporter = ((Object[])exporterAndFiles)[0] as MultiExporter;
            ISensorExportInfos[] files = ((Object[])exporterAndFiles)[1] as ISensorExportInfos[];

            IExporter[] exporters = exporter.getExporters();
            IExportDefinition[] exportsDefinitions = exporter.getExportsDefinitions();

            for (int i = 0; i < exporters.Length; i++)
            {
                var def = exportsDefinitions[i];
                var subExporter = exporters[i] as AbstractExporter;
                var enumerator = createRecordsEnumerator(subExporter, files);
                subExporter.export(def, enumerator);
            }
        }

        protected IRecordsEnumerator createRecordsEnumerator(AbstractExporter exporter, ISensorExportInfos[] files)
        {
            return new RecordsEnumeratorMulti(exporter, files);
        }

        /// <summary>
        /// Children whose file type has no registered informations, or whose factory returns null,
        /// are skipped. The MultiExporter can therefore hold fewer entries than _exportDefinitions,
        /// but the two lists stay index-aligned because both grow together.
        /// </summary>
        protected com.zalrenex.binary.export.exporter.IExporter createExporter(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            List<IExporter> exporters = new List<IExporter>();
            List<IExportDefinition> exportsDefinitions = new List<IExportDefinition>();

            foreach (IExportDefinition def in _exportDefinitions)
            {
                var informations = ExporterServices.getExporterInformations(def.getFileType());
                if (informations == null) continue;
                var exporter = informations.createExporter();
                if (exporter == null) continue;
                exporters.Add(exporter);
                exportsDefinitions.Add(def);
            }

            // from and to are forwarded by the MultiExporter constructor to every sub-exporter.
            return new MultiExporter(exporters.ToArray(), exportsDefinitions.ToArray(), from, to);
        }

        public IExportDefinitionExtender getExtension()
        {
            return null;
        }

        /// <summary>
        /// The composite reports fixed values here rather than consulting its children.
        /// </summary>
        public bool getExportEmptyColumns()
        {
            return true;
        }

        public String getName()
        {
            return _name;
        }

        public void setName(String name)
        {
            _name = name;
        }

        public bool useAsFileExporter()
        {
            return _useAsFileExporter;
        }

        public void setUseAsFileExporter(bool value)
        {
            _useAsFileExporter = value;
        }

        public RecordsTypes getWritedRecordTypes()
        {
            return RecordsTypes.all;
        }

        public List<IDataTypeProbe> getDataToNotDuplicate()
        {
            return null;
        }

        public List<IDataTypeProbe> getNeededDataTypes()
        {
            return _neededDataTypes;
        }

        public List<IDataTypeProbe> getDataToCreateChangeLines()
        {
            return null;
        }

        public override String ToString()
        {
            return getName();
        }
    }
}
