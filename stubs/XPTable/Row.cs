// Stand-in for XPTable: a table row and its cells.
using System.Collections;
using System.Collections.Generic;
using XPTable.Events;

namespace XPTable.Models
{
    public class Row
    {
        private readonly CellCollection cells;
        internal TableModel tableModel;

        public Row()
        {
            cells = new CellCollection(this);
        }

        public CellCollection Cells { get { return cells; } }

        /// <summary>The model holding this row, null while loose.</summary>
        public TableModel TableModel { get { return tableModel; } }

        /// <summary>Position of the row in its model, -1 while loose.</summary>
        public int Index { get { return tableModel == null ? -1 : tableModel.Rows.IndexOf(this); } }

        internal void cellChanged(Cell cell)
        {
            if (tableModel != null) tableModel.cellChanged(this, cell);
        }
    }

    /// <summary>The cells of a row, in column order.</summary>
    public class CellCollection : IEnumerable<Cell>
    {
        private readonly Row owner;
        private readonly List<Cell> list = new List<Cell>();

        internal CellCollection(Row owner)
        {
            this.owner = owner;
        }

        public int Count { get { return list.Count; } }

        /// <summary>The cell at index, or null past the end (a short row).</summary>
        public Cell this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : null; }
        }

        public int Add(Cell cell)
        {
            cell.row = owner;
            list.Add(cell);
            if (owner.tableModel != null) owner.tableModel.rowsChanged();
            return list.Count - 1;
        }

        public int IndexOf(Cell cell)
        {
            return list.IndexOf(cell);
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
