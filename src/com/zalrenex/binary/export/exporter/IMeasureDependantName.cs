/*
 * Declares a path template and flags that report which values it uses. Those values are the device
 * serial or name, the measure date, the first measure date, the export date and a counter. getPath
 * builds a string from the template using an export date, a measure date, sensor serial and name,
 * and a counter.
 */
using System;
using System.Runtime.CompilerServices;

namespace com.zalrenex.binary.export.exporter
{
    public interface IMeasureDependantName
    {
        bool isEmpty();
        string getTemplatePath();
        bool isDeviceSnDependant();
        bool isDeviceNameDependant();
        bool isMeasureYearDependant();
        bool isMeasureMonthDependant();
        bool isMeasureDayDependant();
        bool isMeasureDateDependant();
        /// <summary>
        /// The first-measure flags go down to hour, minute and second. The plain measure flags stop
        /// at the day.
        /// </summary>
        bool isFirstMeasureYearDependant();
        bool isFirstMeasureMonthDependant();
        bool isFirstMeasureDayDependant();
        bool isFirstMeasureHourDependant();
        bool isFirstMeasureMinuteDependant();
        bool isFirstMeasureSecondDependant();
        bool isFirstMeasureDateDependant();
        bool isExportYearDependant();
        bool isExportMonthDependant();
        bool isExportDayDependant();
        bool isExportHourDependant();
        bool isExportMinuteDependant();
        bool isExportSecondDependant();
        bool isExportDateDependant();
        bool isCounterDependant();
        /// <summary>
        /// Takes only one measure date. No separate first-measure date is passed, even though
        /// first-measure flags exist.
        /// </summary>
        string getPath(DateTime exportDate, DateTime measureDate, string sensorSn, string sensorName, int counter);
    }
}
