/*
 * Lists export type names, creates exporters, and builds a definition extender for a given type.
 */
using System;

namespace com.zalrenex.binary.export.exporter
{
    public interface IExporterInformations
    {
        String[] getExportTypes();

        IExporter createExporter();

        IExportDefinitionExtender createExportDefinitionExtender(String type, IExportDefinition exporterDefinition);
    }
}
