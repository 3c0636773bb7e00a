// Stand-in for XPTable: the enums and the cell position the program uses.
using System;

namespace XPTable.Models
{
    /// <summary>Which grid lines the table draws.</summary>
    [Flags]
    public enum GridLines
    {
        None = 0,
        Columns = 1,
        Rows = 2,
        Both = Columns | Rows
    }

    /// <summary>How a selection is drawn.</summary>
    public enum SelectionStyle
    {
        ListView,
        Grid
    }

    /// <summary>A cell address: row and column index, -1 when none.</summary>
    public struct CellPos
    {
        public static readonly CellPos Empty = new CellPos(-1, -1);

        private int row;
        private int column;

        public CellPos(int row, int column)
        {
            this.row = row;
            this.column = column;
        }

        public int Row { get { return row; } }
        public int Column { get { return column; } }
        public bool IsEmpty { get { return row < 0 || column < 0; } }
    }
}

namespace XPTable.Editors
{
    /// <summary>What starts editing a cell.</summary>
    public enum EditStartAction
    {
        DoubleClick,
        SingleClick,
        CustomKey
    }
}
