using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    /// <summary>
    /// Data provider holding a single data type / probe.
    /// </summary>
    public interface IOneDataProvider : IDataProvider
    {
        IDataTypeProbe getDataTypeProbe();
        object getValueAt(DateTime date);
        IEnumerable<Doublet<DateTime, object>> getValueEnumerator();
        double getDoubleValueAt(DateTime date);
        IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator();
    }
}
