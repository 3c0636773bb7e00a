// Stand-in for XPTable: the cell event, its arguments and kinds.
using System;
using XPTable.Models;

namespace XPTable.Events
{
    /// <summary>What changed in a cell.</summary>
    public enum CellEventType
    {
        Unknown,
        ValueChanged
    }

    public delegate void CellEventHandler(object sender, CellEventArgs e);

    /// <summary>Tells which cell changed, where it stands and how.</summary>
    public class CellEventArgs : EventArgs
    {
        private readonly Cell cell;
        private readonly int column;
        private readonly int row;
        private readonly CellEventType eventType;

        public CellEventArgs(Cell cell, int column, int row, CellEventType eventType)
        {
            this.cell = cell;
            this.column = column;
            this.row = row;
            this.eventType = eventType;
        }

        public Cell Cell { get { return cell; } }
        public int Column { get { return column; } }
        public int Row { get { return row; } }
        public CellEventType EventType { get { return eventType; } }
    }
}
