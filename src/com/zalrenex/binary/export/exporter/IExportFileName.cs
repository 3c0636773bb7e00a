/*
 * Extends measure-dependent naming with a user root path. Its getPath adds userPath and an export
 * type string to the arguments of the base getPath.
 */
using System;

namespace com.zalrenex.binary.export.exporter
{
    public interface IExportFileName : IMeasureDependantName
    {
        String getRootDirectoryValue(ExportFileName.RootDirectory type, String userPath);

        bool getUseExportFileExtension();


        bool needUserRoot();

        string getPath(DateTime exportDate, DateTime measureDate, string sensorSn,
            string sensorName, String userPath, int count, string exportType);
    }
}
