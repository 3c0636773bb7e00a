using System;
using com.zalrenex.units;

namespace com.zalrenex
{
    /// <summary>
    /// A data type (import number) with its probe number.
    /// </summary>
    public interface IDataTypeProbe : IComparable<IDataTypeProbe>
    {
        DataTypes getFixedDataType();
        DataTypeInfo getDataTypeInfo();
        int getDataType();
        int getImportNum();
        int getProbe();
        bool canBeExpressedAsDouble();
        Type getCSharpType();
        bool isRaw();
        int getRawProbe();
        bool isSameDataType(int dataTypeId);
        bool isSameDataType(DataTypeInfo dtp);
        bool isSameDataType(DataTypes fixedDataType);
        bool equals(IDataTypeProbe dtp);
        bool equals(int dataTypeId, byte probe);
        Unit getBaseUnit();
        string toUserString();
        string id();
    }
}
