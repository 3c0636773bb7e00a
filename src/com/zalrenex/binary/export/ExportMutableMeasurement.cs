/*
 * Extends the mutable measurement used during export with a link to the export element its values
 * came from, plus lookups by data type. getIndice returns the first position whose probe matches,
 * either by equality or by bare data type, and -1 when none does. getDataCount counts the
 * positions whose value is not null. Clone copies the data type and value arrays, keeps the
 * provider and links the copy to the same export element.
 */
using System;
using com.zalrenex.binary.export;

namespace com.zalrenex.binary.export
{
    public class ExportMutableMeasurement : MutableMeasurement
    {

        private IExportElement _fei = null;

        /// <summary>
        /// Builds a measurement with no data provider.
        /// </summary>
        public ExportMutableMeasurement(DateTime time, IDataTypeProbe[] dataTypes, object[] values)
            : base(time, null, dataTypes, values)
        {
        }

        public ExportMutableMeasurement(DateTime time, IDataProvider provider, IDataTypeProbe[] dataTypes, object[] values)
            : base(time, provider, dataTypes, values)
        {
        }

        public IExportElement getFileExportInfo()
        {
            return _fei;
        }

        /**
         * @param value the fileInfo to set
         */
        public ExportMutableMeasurement setFilesExportInfos(IExportElement value)
        {
            // Returns this so the call can be chained after construction.
            _fei = value;
            return this;
        }

        /**
         * Retourne l'indice de la donnée de type dataType
         */
        public int getIndice(IDataTypeProbe dtp)
        {
            for (int i = 0; i < getDataTypes().Length; i++)
            {
                if (getDataTypes()[i].equals(dtp))
                    return i;
            }

            return -1;
        }

        /**
         * Retourne l'indice de la donnée de type dataType
         */
        public int getIndice(int datatypeOnly)
        {
            for (int i = 0; i < getDataTypes().Length; i++)
            {
                if (getDataTypes()[i].isSameDataType(datatypeOnly))
                    return i;
            }
            return -1;
        }

        /**
         * Réupère le nombre de données non nulles
         * @return
         */
        public int getDataCount()
        {
            // Positions run over the data types array, and a position whose value is null is not
            // counted.
            int result = 0;
            for (int i = 0; i < getDataTypes().Length; i++)
            {
                if (getValueAsObject(i) != null)
                    result++;
            }
            return result;
        }

        public override object Clone()
        {

            // Array.Clone copies only the arrays, so the copy shares the probe and value objects,
            // while replacing a slot in the copy leaves the original's arrays as they were.
            ExportMutableMeasurement result = new ExportMutableMeasurement(getTime(), _provider, (IDataTypeProbe[])this.getDataTypes().Clone(), (object[])this.getValues().Clone());
            result.setFilesExportInfos(this.getFileExportInfo());

            return result;
        }
    }
}
