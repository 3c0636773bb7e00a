/*
 * Declares an export run. export takes an IExportDefinition and an IRecordsEnumerator and returns
 * a bool. A nullable from/to window and an export date can each be read and set. Progress, the
 * names of written files, the used columns and per-sensor infos can be queried.
 */
using System;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export.exporter
{
    public interface IExporter
    {
        DateTime? getFrom();

        void setFrom(DateTime? from);

        DateTime? getTo();

        void setTo(DateTime? to);

        bool export(IExportDefinition exportDefinition, IRecordsEnumerator enumerator);

        /// <summary>
        /// Cancellation is requested through cancel and read back through getIsCanceled. Write
        /// failures are reported through the WriteError event.
        /// </summary>
        void cancel();

        bool getIsCanceled();

        IExportDefinition getExportDefinition();

        bool getSeparateSensors();

        bool getSeparateSensorsByName();

        bool getSeparateSensorsById();

        IExportColumnDefinition[] getUsedColumns();

        float getExportProgression();

        String[] getWritenFilesNames();

        ISensorExportInfos[] getSensorExportInfos();

        event EventHandler<WriteErrorEventArgs> WriteError;

        DateTime getExportDate();

        void setExportDate(DateTime value);
    }
}
