using System;

namespace com.zalrenex
{
    /// <summary>
    /// A measure: a date and the values of its data types.
    /// </summary>
    public interface IMeasurement
    {
        DateTime getTime();
        IDataTypeProbe[] getDataTypes();
        IDataProvider getDataProvider();
        double getDataAsDouble(int dataIndex);
        double[] getValuesAsDouble();
        object getValueAsObject();
        object getValueAsObject(int dataIndex);
        object[] getValuesAsObjectArray();
        int fillObjectArray(object[] arr);
    }
}
