using System;
using System.Collections.Generic;

namespace com.zalrenex.units
{
    /// <summary>
    /// Holds the data type descriptions and, per data type, its own unit registry.
    /// </summary>
    public interface IDataTypeRegistry
    {
        void setCurrentUnitRegistry(String s);
        IUnitRegistry getUnitRegistry(String s);
        void addDataType(DataTypeInfo datatype);
        DataTypeInfo getDataTypeInfo(string name);
        IDictionary<string, DataTypeInfo> getDataTypeInfos();
    }
}
