/*
 * Export view driven by ICExport: it receives saved devices, the available export definitions and
 * the chosen type, and offers select all, none and invert. Progress arrives as a float. When the
 * export ends, the view gets the exported data, the write errors and the written file names
 * together.
 */
using com.zalrenex.welrilio.model;
using System.Collections.Generic;
using com.zalrenex.binary.export;
using com.zalrenex.binary.export.exporter;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVExport
    {
        void setSavedSensors(List<SavedDevice> _sensors);

        void setType(IExportDefinition type);

        void setController(ICExport controller);

        void selectAll();

        void selectNone();

        void selectInvert();

        void setProgress(float progress);

        void exportFinished(List<ISavedDeviceData> exported,
                                          List<WriteErrorEventArgs> writeErrors,
                                          List<string> writenFiles);

        void setAvailableExportDefinition(IExportDefinition[] exportDefinitions);

        /// <summary>
        /// The current sensor is passed by name as a string.
        /// </summary>
        void setCurrentSensor(string sensorName);

        void show();
    }
}
