/*
 * Export controller: Export starts from a sensor and type name, and exposes the IVExport view.
 * DoExport returns an IExporter, while DoExportAsync returns nothing; both take the data, an
 * IExportDefinition and optional begin and end dates. DoDelete takes and returns SavedDeviceData
 * lists.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using System.Collections.Generic;
using com.zalrenex.binary.export;
using com.zalrenex.binary.export.exporter;

namespace com.zalrenex.welrilio.view
{
    public interface ICExport  
    {
        void Export(string sensor, string type);
        IVExport getView();
        List<SavedDeviceData> DoDelete(List<SavedDeviceData> toDelete);

        IExporter DoExport(List<ISavedDeviceData> toExport, IExportDefinition type, System.DateTime? begin, System.DateTime? end);
        void DoExportAsync(List<ISavedDeviceData> toExport, IExportDefinition type, System.DateTime? begin, System.DateTime? end);

        void cancelExport();
    }
}
