/*
 * Holds the settings of one export (columns, sensors, date format, file type, target directory and
 * data type lists) and turns them into a run. The file type selects an exporter-informations entry
 * from ExporterServices. That entry supplies the extender stored in _extension and a fresh
 * exporter for each run. export runs the exporter on the calling thread, while BeginExport runs it
 * on a background thread and returns it at once. Both hand the exporter this definition and a
 * RecordsEnumeratorMulti over the given files, and the last exporter created stays in _exporter
 * for getLastExporter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export
{
    /**
     * Class decrivant le format de l'export souhaité
     *
     */
    public class ExportDefinition : IExportDefinition
    {
        /**
         * Liste des colonnes <IExportColumnDefinition>
         */
        protected List<IExportColumnDefinition> _columns = new List<IExportColumnDefinition>();

        /**
        * Liste des capteurs a exporter
        */
        protected List<string> _sensors = new List<string>();

        protected string _name;
        /// <summary>
        /// The default pattern gives a four-digit year, then month, day and 24-hour time with
        /// seconds.
        /// </summary>
        protected string _dateFormat = "yyyy-MM-dd HH:mm:ss";
        protected bool _exportEmptyColumns = true;
        protected bool _useAsFileExporter = false;
        protected string _fileType;

        /// <summary>
        /// This list and the next two are returned by reference through their getters; this class
        /// only stores them and leaves their meaning to the exporters.
        /// </summary>
        protected List<IDataTypeProbe> _dataToNotDuplicate = new List<IDataTypeProbe>();

        protected List<IDataTypeProbe> _dataToCreateChangeLines = new List<IDataTypeProbe>();

        protected List<IDataTypeProbe> _neededDataTypes = new List<IDataTypeProbe>();

        protected string _directory = null;

        /// <summary>
        /// Filled by setFileType, or lazily by createExporter while still null, and then reused for
        /// every run.
        /// </summary>
        protected exporter.IExporterInformations _exporterDefinition = null;
        protected exporter.IExportDefinitionExtender _extension = null;

        protected CreateColumns _createInexistingColumns = CreateColumns.NONE;
        /// <summary>
        /// Assigned by export and BeginExport before their null check, so a failed creation also
        /// clears the previous exporter.
        /// </summary>
        private        exporter.IExporter _exporter = null;

        protected RecordsTypes _writedRecordTypes = new RecordsTypes();

        /**
         * @return the columns
         */
        public List<IExportColumnDefinition> getColumns()
        {
            return _columns;
        }

        /**
         * @return the sensors
         */
        public List<String> getSensors()
        {
            return _sensors;
        }

        /**
         * @return the name
         */
        public string getName()
        {
            return _name;
        }

        /**
         * @param name the name to set
         */
        public void setName(string name)
        {
            _name = name;
        }

        /**
         * @return the createInexistingColumns
         */
        public CreateColumns getCreateInexistingColumns()
        {
            return _createInexistingColumns;
        }

        /**
         * @param createInexistingColumns the createInexistingColumns to set
         */
        public void setCreateInexistingColumns(CreateColumns value)
        {
            _createInexistingColumns = value;
        }

        /**
         * @return the useAsFileExporter
         */
        public bool useAsFileExporter()
        {
            return _useAsFileExporter;
        }

        /**
         * @param value the useAsFileExporter to set
         */
        public void setUseAsFileExporter(bool value)
        {
            _useAsFileExporter = value;
        }

        /// <summary>
        /// True only when the extender is a file extender whose export file name asks for a user
        /// root; a missing or different extender gives false.
        /// </summary>
        public bool needDirectory()
        {
            exporter.IExportDefinitionExtender e = _extension;

            if (e != null && e is exporter.IExportDefinitionFileExtender)
                return ((exporter.IExportDefinitionFileExtender)_extension).getExportFileName().needUserRoot();

            return false;
        }

        /**
         * @return the fileType
         */
        public string getFileType()
        {
            return _fileType;
        }

        /**
         * @param fileType the fileType to set
         */
        public void setFileType(string fileType)
        {
            _fileType = fileType;

            // The exporter informations are looked up for each file type set, and the extender is
            // rebuilt from them.
            _exporterDefinition = ExporterServices.getExporterInformations(_fileType);

            // When no exporter handles the type, the method returns here with _exporterDefinition
            // null and _extension still holding whatever extender was set before.
            if (_exporterDefinition == null)
                return;

            // The extender receives this definition so it can read the settings stored on it.
            _extension = _exporterDefinition.createExportDefinitionExtender(fileType, this);
        }

        /**
         * @return la chaîne de format des dates
         */
        public string getDateFormat()
        {
            return _dateFormat;
        }

        /**
         * @param format le format des dates à enregistrer
         */
        public void setDateFormat(string format)
        {
            _dateFormat = format;
        }


        /**
         * @return the _directory
         */
        public string getDirectory()
        {
            return _directory;
        }

        /**
         * @param dir the _directory to set
         */
        public void setDirectory(string dir)
        {
            _directory = dir;
        }
        /**
	 * @return the _exportEmptyColumns
	 */
        public bool getExportEmptyColumns()
        {
            return _exportEmptyColumns;
        }

        /**
         * @param emptyColumns the _exportEmptyColumns to set
         */

        public void setExportEmptyColumns(bool value)
        {
            _exportEmptyColumns = value;
        }

        /**
         * Process l'export selon _fileType
         * @throws Exception
         */
        public bool export(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            // Each call builds a new exporter, so from and to only affect this run; null bounds
            // are passed through unchanged.
            exporter.IExporter e = createExporter(files, from, to);
            _exporter = e;

            if (_exporter == null)
                return false;

            // The exporter must be an AbstractExporter, since the cast throws otherwise; the whole
            // export runs on the calling thread and its result is returned.
            IRecordsEnumerator exporterRecords = createRecordsEnumerator((exporter.AbstractExporter)_exporter, files);
            return _exporter.export(this, exporterRecords);
        }

        /**
         * Process l'export selon _fileType
         * @throws Exception
         */
        public exporter.IExporter BeginExport(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            exporter.IExporter e = createExporter(files, from, to);
            _exporter = e;

            if (_exporter == null)
                return null;

            // The thread start delegate takes a single object, so the exporter and the files
            // travel as a two-element array that StartExporting unpacks.
            Thread t = new Thread(new ParameterizedThreadStart(StartExporting));
            // Both culture settings take the caller's CurrentCulture, so dates and numbers are
            // formatted on the worker thread as they would be on the caller's.
            t.CurrentCulture = t.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            // As a background thread it does not keep the process alive if the application exits
            // mid-export.
            t.IsBackground = true;
            t.Start( new object[] {_exporter, files});

            // Returns before the export finishes; the caller holds the same exporter the thread is
            // working on.
            return _exporter;
        }

        protected void StartExporting(object exporterAndFiles)
        {
            object[] args = exporterAndFiles as object[];
            // Anything other than a two-element array ends the thread without exporting.
            if (args == null || args.Length != 2)
                return;

            exporter.AbstractExporter e  = args[0] as exporter.AbstractExporter;
            ISensorExportInfos[] files = args[1] as ISensorExportInfos[];

            IRecordsEnumerator exporterRecords = createRecordsEnumerator(e, files);

            // If args[0] is not an AbstractExporter, e is null and this call throws on the
            // background thread.
            e.export(this, exporterRecords);
        }

        protected exporter.IExporter createExporter(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            // The cached informations are reused; the lookup is retried with the current _fileType
            // only while none was found.
            if (_exporterDefinition == null)
            {
                _exporterDefinition = ExporterServices.getExporterInformations(_fileType);
            }
            if (_exporterDefinition == null)
                return null;

            // Null comes back when no informations match the file type or they produce no
            // exporter, and the callers then report false or null.
            exporter.IExporter result = _exporterDefinition.createExporter();
            if (result == null)
                return null;

            result.setFrom(from);
            result.setTo(to);

            return result;
        }
        protected IRecordsEnumerator createRecordsEnumerator(exporter.AbstractExporter exporter, ISensorExportInfos[] files)
        {
            // Every run reads the files through one RecordsEnumeratorMulti bound to the exporter.
            return new RecordsEnumeratorMulti(exporter, files); 
        }

        public exporter.IExporter getLastExporter()
        {
            return _exporter;
        }

        public exporter.IExportDefinitionExtender getExtension()
        {
            return _extension;
        }

        public RecordsTypes getWritedRecordTypes()
        {
            return _writedRecordTypes;
        }

        public void setWritedRecordTypes(RecordsTypes value)
        {
            _writedRecordTypes = value;
        }

        public List<IDataTypeProbe> getDataToNotDuplicate()
        {
            return _dataToNotDuplicate;
        }

        public List<IDataTypeProbe> getDataToCreateChangeLines()
        {
            return _dataToCreateChangeLines;
        }

        public List<IDataTypeProbe> getNeededDataTypes()
        {
            return _neededDataTypes;
        }

        /// <summary>
        /// Shows the definition by its name; the result is null until setName is called.
        /// </summary>
        public override string ToString()
        {
            return getName();
        }
    }
}
