// Stand-in for XPTable: the rows of a table.
using System.Collections;
using System.Collections.Generic;
using XPTable.Events;

namespace XPTable.Models
{
    public class TableModel
    {
        private readonly RowCollection rows;
        internal Table table;

        public TableModel()
        {
            rows = new RowCollection(this);
        }

        public RowCollection Rows { get { return rows; } }

        /// <summary>The table showing this model, null while loose.</summary>
        public Table Table { get { return table; } }

        internal void rowsChanged()
        {
            if (table != null) table.dataChanged();
        }

        internal void cellChanged(Row row, Cell cell)
        {
            if (table == null) return;
            table.dataChanged();
            table.onCellPropertyChanged(new CellEventArgs(cell, cell.Index, row.Index, CellEventType.ValueChanged));
        }
    }

    /// <summary>The rows of a model, in display order.</summary>
    public class RowCollection : IEnumerable<Row>
    {
        private readonly TableModel owner;
        private readonly List<Row> list = new List<Row>();

        internal RowCollection(TableModel owner)
        {
            this.owner = owner;
        }

        public int Count { get { return list.Count; } }

        public Row this[int index] { get { return list[index]; } }

        public int Add(Row row)
        {
            row.tableModel = owner;
            list.Add(row);
            owner.rowsChanged();
            return list.Count - 1;
        }

        public void AddRange(Row[] rows)
        {
            foreach (Row r in rows)
            {
                r.tableModel = owner;
                list.Add(r);
            }
            owner.rowsChanged();
        }

        public void RemoveAt(int index)
        {
            list[index].tableModel = null;
            list.RemoveAt(index);
            owner.rowsChanged();
        }

        public void Clear()
        {
            foreach (Row r in list) r.tableModel = null;
            list.Clear();
            owner.rowsChanged();
        }

        public int IndexOf(Row row)
        {
            return list.IndexOf(row);
        }

        /// <summary>Reorders the rows (stable), used by Table.Sort.</summary>
        internal void reorder(List<Row> ordered)
        {
            list.Clear();
            list.AddRange(ordered);
            owner.rowsChanged();
        }

        public IEnumerator<Row> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
