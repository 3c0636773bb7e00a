/*
 * Presents a group of exporters as a single IExporter. Setters, cancel, the export date and the
 * WriteError event are forwarded to every exporter. Most getters read only the first exporter and
 * return null, false or 0 when the array is null or empty. Progress is averaged over all
 * exporters, and written file names are concatenated. export itself does no writing and returns
 * true. The real work is driven by the caller through getExporters and getExportsDefinitions,
 * whose arrays share indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.binary.export.exporter;
using System.Xml.Serialization;

namespace com.zalrenex.binary.export
{
    public class MultiExporter : IExporter
    {
        protected IExporter[] _exporters;

        /// <summary>
        /// Entry i is the definition that exporter i writes.
        /// </summary>
        protected IExportDefinition[] _exportersDefs;

        protected IExportDefinition _exportDefinition;

        /// <summary>
        /// MinValue marks "not chosen yet"; getExportDate replaces it with the current time on
        /// first read.
        /// </summary>
        protected DateTime _exportDate = DateTime.MinValue;

        public MultiExporter(IExporter[] exporters, IExportDefinition[] exportersDefs, DateTime? from, DateTime? to)
        {
            _exporters = exporters;
            _exportersDefs = exportersDefs;
            setFrom(from);
            setTo(to);
            // Fixes one export date at construction and pushes it to every exporter, so all of
            // them stamp the same time.
            setExportDate(getExportDate());
        }

        public IExporter[] getExporters()
        {
            return _exporters;
        }

        public IExportDefinition[] getExportsDefinitions()
        {
            return _exportersDefs;
        }

        /// <summary>
        /// The first exporter stands for all of them because setFrom gives every exporter the same
        /// value.
        /// </summary>
        public DateTime? getFrom()
        {
            if (_exporters == null || _exporters.Length == 0) return null;
            return _exporters[0].getFrom();
        }

        public void setFrom(DateTime? from)
        {
            if (_exporters == null) return;
            foreach (IExporter exporter in _exporters)
                exporter.setFrom(from);
        }

        /// <summary>
        /// Cancels every exporter, not only the first.
        /// </summary>
        public void cancel()
        {
            if (_exporters == null) return;
            foreach (IExporter exporter in _exporters)
                exporter.cancel();
        }

        /// <summary>
        /// Only the first exporter is checked.
        /// </summary>
        public bool getIsCanceled()
        {
            if (_exporters == null || _exporters.Length == 0) return false;
            return _exporters[0].getIsCanceled();
        }

        public DateTime? getTo()
        {
            if (_exporters == null || _exporters.Length == 0) return null;
            return _exporters[0].getTo();
        }

        public void setTo(DateTime? to)
        {
            foreach (IExporter exporter in _exporters)
                exporter.setTo(to);
        }

        public bool export(IExportDefinition exportDefinition, IRecordsEnumerator enumerator)
        {
            return true;
        }

        public IExportDefinition getExportDefinition()
        {
            return _exportDefinition;
        }

        public bool getSeparateSensors()
        {
            if (_exporters == null || _exporters.Length == 0) return false;
            return _exporters[0].getSeparateSensors();
        }

        public bool getSeparateSensorsByName()
        {
            if (_exporters == null || _exporters.Length == 0) return false;
            return _exporters[0].getSeparateSensorsByName();
        }

        public bool getSeparateSensorsById()
        {
            if (_exporters == null || _exporters.Length == 0) return false;
            return _exporters[0].getSeparateSensorsById();
        }

        public IExportColumnDefinition[] getUsedColumns()
        {
            if (_exporters == null || _exporters.Length == 0) return null;
            return _exporters[0].getUsedColumns();
        }

        /// <summary>
        /// Each value is clamped to 0–100 before averaging, so one out-of-range exporter cannot
        /// push the result outside that range. For example, readings of 100, 40 and 130 become 100
        /// + 40 + 100 = 240, divided by 3 gives 80.
        /// </summary>
        public float getExportProgression()
        {
            if (_exporters == null || _exporters.Length == 0) return 0;

            float sum = 0;
            for (int i = 0; i < _exporters.Length; i++)
            {
                float val = _exporters[i].getExportProgression();

                if (val > 100) val = 100;
                if (val < 0) val = 0;

                sum += val;
            }
            return sum / _exporters.Length;
        }

        public ISensorExportInfos[] getSensorExportInfos()
        {
            if (_exporters == null || _exporters.Length == 0) return null;
            return _exporters[0].getSensorExportInfos();
        }

        /// <summary>
        /// Adding a handler attaches it to every exporter, so an error from any of them reaches the
        /// subscriber. With a null array, nothing is attached.
        /// </summary>
        public event EventHandler<WriteErrorEventArgs> WriteError
        {
            add
            {
                if (_exporters == null) return;
                foreach (IExporter exporter in _exporters)
                    exporter.WriteError += new EventHandler<WriteErrorEventArgs>(value);
            }
            remove
            {
                if (_exporters == null) return;
                foreach (IExporter exporter in _exporters)
                    exporter.WriteError -= new EventHandler<WriteErrorEventArgs>(value);
            }
        }

        /// <summary>
        /// Names are collected in exporter order. The result is null when the array is null and
        /// empty when it has no exporters.
        /// </summary>
        public String[] getWritenFilesNames()
        {
            if (_exporters == null) return null;
            List<String> names = new List<string>();
            foreach (IExporter write in _exporters)
                names.AddRange(write.getWritenFilesNames());
            return names.ToArray();
        }

        /// <summary>
        /// The value is stored locally even when there are no exporters to forward it to.
        /// </summary>
        public void setExportDate(DateTime value)
        {
            _exportDate = value;
            if (_exporters == null) return;
            foreach (IExporter exporter in _exporters)
                exporter.setExportDate(value);
        }

        /// <summary>
        /// Lazily fixes the date to the first read, so later reads return the same instant.
        /// </summary>
        public DateTime getExportDate()
        {
            if (_exportDate == DateTime.MinValue)
                _exportDate = DateTime.Now;
            return _exportDate;
        }
    }
}
