// Stand-in for XPTable: a table cell holding a value (Data) or a text.
using System;

namespace XPTable.Models
{
    public class Cell
    {
        private object data;
        private string text;
        internal Row row;

        public Cell(string text)
        {
            this.text = text;
        }

        public Cell(object data)
        {
            this.data = data;
        }

        /// <summary>The row holding this cell, null while loose.</summary>
        public Row Row { get { return row; } }

        /// <summary>Index of the cell in its row, -1 while loose.</summary>
        public int Index { get { return row == null ? -1 : row.Cells.IndexOf(this); } }

        /// <summary>The value; a change is reported to the table as ValueChanged.</summary>
        public object Data
        {
            get { return data; }
            set
            {
                if (Equals(data, value)) return;
                data = value;
                if (row != null) row.cellChanged(this);
            }
        }

        /// <summary>The text shown: the value when there is one, else the text given.</summary>
        public string Text
        {
            get { return data != null ? Convert.ToString(data) : text; }
        }
    }
}
