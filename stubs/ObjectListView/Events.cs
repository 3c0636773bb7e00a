// Stand-in for ObjectListView: the event arguments of the list's events.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>A row is about to be shown: its item may be coloured.</summary>
    public class FormatRowEventArgs : EventArgs
    {
        public ObjectListView ListView { get; internal set; }
        public OLVListItem Item { get; internal set; }
        public object Model { get { return Item == null ? null : Item.RowObject; } }
        public int RowIndex { get; internal set; }
    }

    /// <summary>A cell is about to be shown: its sub-item may be coloured.</summary>
    public class FormatCellEventArgs : FormatRowEventArgs
    {
        public int ColumnIndex { get; internal set; }
        public OLVColumn Column { get; internal set; }
        public ListViewItem.ListViewSubItem SubItem { get; internal set; }
        public object CellValue { get; internal set; }
    }

    /// <summary>A mouse event on a cell (or on the background: Model null).</summary>
    public class CellEventArgs : EventArgs
    {
        public ObjectListView ListView { get; internal set; }
        public object Model { get; internal set; }
        public int RowIndex { get; internal set; }
        public int ColumnIndex { get; internal set; }
        public OLVColumn Column { get; internal set; }
        public OLVListItem Item { get; internal set; }
        public ListViewItem.ListViewSubItem SubItem { get; internal set; }
        public Point Location { get; internal set; }
        public Keys ModifierKeys { get; internal set; }
        /// <summary>Set by a handler that dealt with the click.</summary>
        public bool Handled { get; set; }
    }

    public class CellClickEventArgs : CellEventArgs
    {
        /// <summary>1 for a click, 2 for a double click.</summary>
        public int ClickCount { get; internal set; }
    }

    public class CellRightClickEventArgs : CellEventArgs
    {
        /// <summary>A menu the handler sets; the list shows it at the click.</summary>
        public ContextMenuStrip MenuStrip { get; set; }
    }

    /// <summary>Where a drop lands.</summary>
    public enum DropTargetLocation
    {
        None,
        Background,
        Item,
        SubItem,
        AboveItem,
        BelowItem
    }

    /// <summary>Something is dragged over the list, or dropped on it.</summary>
    public class OlvDropEventArgs : EventArgs
    {
        public ObjectListView ListView { get; internal set; }
        public DragEventArgs DragEventArgs { get; internal set; }
        public IDropSink DropSink { get; internal set; }
        public DropTargetLocation DropTargetLocation { get; set; }
        public int DropTargetIndex { get; set; }
        public OLVListItem DropTargetItem { get; internal set; }
        /// <summary>The effect the drop would have; None refuses it.</summary>
        public DragDropEffects Effect { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Models of an ObjectListView are dragged over the list, or dropped on it.</summary>
    public class ModelDropEventArgs : OlvDropEventArgs
    {
        /// <summary>The list the models come from.</summary>
        public ObjectListView SourceListView { get; internal set; }
        public System.Collections.IList SourceModels { get; internal set; }
    }
}
