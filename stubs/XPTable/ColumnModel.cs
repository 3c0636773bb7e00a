// Stand-in for XPTable: the columns of a table and the number column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace XPTable.Models
{
    public class ColumnModel
    {
        private readonly ColumnCollection columns;
        internal Table table;

        public ColumnModel()
        {
            columns = new ColumnCollection(this);
        }

        public ColumnCollection Columns { get { return columns; } }

        internal void columnsChanged()
        {
            if (table != null) table.columnsChanged();
        }
    }

    public class ColumnCollection : IEnumerable<Column>
    {
        private readonly ColumnModel owner;
        private readonly List<Column> list = new List<Column>();

        internal ColumnCollection(ColumnModel owner)
        {
            this.owner = owner;
        }

        public int Count { get { return list.Count; } }

        public Column this[int index] { get { return list[index]; } }

        public int Add(Column column)
        {
            column.model = owner;
            list.Add(column);
            owner.columnsChanged();
            return list.Count - 1;
        }

        public void Clear()
        {
            foreach (Column c in list) c.model = null;
            list.Clear();
            owner.columnsChanged();
        }

        public IEnumerator<Column> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>A column: header text and width; turns typed text into a cell value.</summary>
    public class Column
    {
        private string text;
        private int width = 75;
        internal ColumnModel model;

        public Column(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
            set { text = value; if (model != null) model.columnsChanged(); }
        }

        public int Width
        {
            get { return width; }
            set { width = value; if (model != null) model.columnsChanged(); }
        }

        /// <summary>The value for the text typed in a cell; null for blank text.</summary>
        internal virtual object parse(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        internal virtual HorizontalAlignment alignment { get { return HorizontalAlignment.Left; } }
    }

    /// <summary>A column of numbers kept between Minimum and Maximum.</summary>
    public class NumberColumn : Column
    {
        private decimal minimum = 0m;
        private decimal maximum = 100m;

        public NumberColumn(string text) : base(text)
        {
        }

        public decimal Minimum { get { return minimum; } set { minimum = value; } }
        public decimal Maximum { get { return maximum; } set { maximum = value; } }

        /// <summary>Whether spin buttons are offered; the stand-in edits numbers as text.</summary>
        public bool ShowUpDownButtons { get; set; }

        /// <summary>A decimal, clamped to the bounds; null for blank or non-numeric text.</summary>
        internal override object parse(string s)
        {
            if (s == null || s.Trim().Length == 0) return null;
            decimal d;
            if (!decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out d)
                && !decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return null;
            if (d < minimum) d = minimum;
            if (d > maximum) d = maximum;
            return d;
        }

        internal override HorizontalAlignment alignment { get { return HorizontalAlignment.Right; } }
    }
}
