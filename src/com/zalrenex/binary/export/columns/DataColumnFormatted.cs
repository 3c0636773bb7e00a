/*
 * Variant of the data column that passes a format string, set at construction or through
 * setDataFormat, to BinaryFiles when turning values into text.
 */
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export.columns
{
   public class DataColumnFormatted : DataColumn
   {
       protected string _dataFormat;

       public string getDataFormat()
       {
           return _dataFormat;
       }

       public void setDataFormat(string value)
       {
           _dataFormat = value;
       }

       public DataColumnFormatted(IDataTypeProbe dtp, string format)
           : base(dtp)
       {
           _dataFormat = format;
       }

       public DataColumnFormatted(int dataType, byte probe, string format)
           : base(dataType, probe)
       {
           _dataFormat = format;
       }

       /// <summary>
       /// Same flow as the base method but with _dataFormat as the format argument. A missing value
       /// still yields null.
       /// </summary>
       public override string getStringValue(IExportElement file, IMeasurement rel)
       {
           object v = getValue(file, rel);
           if (v == null)
               return null;
           return BinaryFiles.getStringValue(v, _innerType, _dataFormatProvider, _dataFormat);
       }
    }
}
