/*
 * Keeps a process-wide list of exporter informations, seeded with the CSV one, and finds the
 * exporter for a file type by asking each entry which types it handles.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.binary.export
{
    public class ExporterServices
    {
        private static List<exporter.IExporterInformations> _exporters = new List<exporter.IExporterInformations>();

        static ExporterServices()
        {
            _exporters.Add(new exporter.csv.CsvExporterInformations());
        }

        /// <summary>
        /// Null is ignored; an entry of the same runtime type is replaced in place and keeps its
        /// position, otherwise the new entry is appended.
        /// </summary>
        public static void AddExporter(exporter.IExporterInformations exporter)
        {
            if (exporter == null)
                return;

            for (int i = 0; i < _exporters.Count; i++)
            {
                if (_exporters[i].GetType() == exporter.GetType())
                {
                    _exporters[i] = exporter;
                    return;
                }
            }

            _exporters.Add(exporter);
        }

        public static bool RemoveExporter(exporter.IExporterInformations exporter)
        {
            if (exporter == null)
                return false;
            // Removes the first entry equal to the given one and reports whether one was found.
            return _exporters.Remove(exporter);
        }

        /// <summary>
        /// Entries are tried in list order and the first one whose types match ignoring case wins,
        /// so "CSV" and "csv" find the same exporter; null means no match.
        /// </summary>
        public static exporter.IExporterInformations getExporterInformations(string type)
        {
            foreach (exporter.IExporterInformations exporter in _exporters)
            {
                string[] typesForThisExporter = exporter.getExportTypes();
                foreach (string t in typesForThisExporter)
                {
                    if (String.Equals(type, t, StringComparison.OrdinalIgnoreCase))
                        return exporter;
                }
            }
            return null;
        }
    }
}
