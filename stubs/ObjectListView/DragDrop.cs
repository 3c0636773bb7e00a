// Stand-in for ObjectListView: drag sources, drop sinks and the data object carrying models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>Starts drags from a list.</summary>
    public interface IDragSource
    {
        /// <summary>The data to drag from the list, or null for no drag.</summary>
        object StartDrag(ObjectListView olv, MouseButtons button, OLVListItem item);

        DragDropEffects GetAllowedEffects(object dragObject);
    }

    /// <summary>Drags the selected models with the left button.</summary>
    public class SimpleDragSource : IDragSource
    {
        public SimpleDragSource()
        {
        }

        public virtual object StartDrag(ObjectListView olv, MouseButtons button, OLVListItem item)
        {
            if (button != MouseButtons.Left) return null;
            return new OLVDataObject(olv);
        }

        public virtual DragDropEffects GetAllowedEffects(object dragObject)
        {
            return DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
        }
    }

    /// <summary>Drag data holding the selected models of a list, and their rows as
    /// tab-separated text.</summary>
    public class OLVDataObject : DataObject
    {
        private readonly ObjectListView listView;
        private readonly IList modelObjects;

        public OLVDataObject(ObjectListView olv) : this(olv, olv.SelectedObjects)
        {
        }

        public OLVDataObject(ObjectListView olv, IList modelObjects)
        {
            listView = olv;
            this.modelObjects = modelObjects;
            List<OLVColumn> columns = olv.transferColumns();
            StringBuilder sb = new StringBuilder();
            foreach (object model in modelObjects)
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    if (i > 0) sb.Append('\t');
                    sb.Append(columns[i].GetStringValue(model));
                }
                sb.AppendLine();
            }
            if (sb.Length > 0) SetText(sb.ToString(), TextDataFormat.UnicodeText);
        }

        public ObjectListView ListView { get { return listView; } }

        public IList ModelObjects { get { return modelObjects; } }
    }

    /// <summary>Receives what is dragged over a list.</summary>
    public interface IDropSink
    {
        ObjectListView ListView { get; set; }
        void Enter(DragEventArgs args);
        void Over(DragEventArgs args);
        void Leave();
        void Drop(DragEventArgs args);
    }

    /// <summary>Works out where a drop would land (on an item, between items, on the
    /// background) and asks the list's CanDrop handlers whether it may; a drop of models raises
    /// ModelDropped.</summary>
    public class SimpleDropSink : IDropSink
    {
        private OlvDropEventArgs lastArgs;

        public SimpleDropSink()
        {
            AcceptExternal = true;
            CanDropOnItem = true;
        }

        public ObjectListView ListView { get; set; }

        /// <summary>Whether models dragged from another list are taken.</summary>
        public bool AcceptExternal { get; set; }
        public bool CanDropOnBackground { get; set; }
        public bool CanDropOnItem { get; set; }
        public bool CanDropOnSubItem { get; set; }
        public bool CanDropBetween { get; set; }

        public virtual void Enter(DragEventArgs args)
        {
            Over(args);
        }

        public virtual void Over(DragEventArgs args)
        {
            lastArgs = makeArgs(args);
            args.Effect = lastArgs.Effect;
        }

        public virtual void Leave()
        {
            lastArgs = null;
        }

        public virtual void Drop(DragEventArgs args)
        {
            OlvDropEventArgs e = makeArgs(args);
            lastArgs = null;
            if (e.Effect == DragDropEffects.None) return;
            args.Effect = e.Effect;
            if (e is ModelDropEventArgs) OnModelDropped((ModelDropEventArgs)e);
        }

        /// <summary>Raises ModelDropped on the list.</summary>
        protected virtual void OnModelDropped(ModelDropEventArgs e)
        {
            ListView.onModelDropped(e);
        }

        /// <summary>The effect wanted when the handlers say nothing: refused.</summary>
        protected virtual DragDropEffects standardEffect(OlvDropEventArgs e)
        {
            return DragDropEffects.None;
        }

        private OlvDropEventArgs makeArgs(DragEventArgs args)
        {
            OLVDataObject data = args.Data as OLVDataObject;
            OlvDropEventArgs e;
            if (data != null)
                e = new ModelDropEventArgs { SourceListView = data.ListView, SourceModels = data.ModelObjects };
            else
                e = new OlvDropEventArgs();
            e.ListView = ListView;
            e.DragEventArgs = args;
            e.DropSink = this;
            locate(e, ListView.PointToClient(new Point(args.X, args.Y)));
            if (e.DropTargetLocation == DropTargetLocation.None || (data != null && data.ListView != ListView && !AcceptExternal))
            {
                e.Effect = DragDropEffects.None;
                return e;
            }
            e.Effect = standardEffect(e) & args.AllowedEffect;
            ListView.onCanDrop(e);
            e.Effect &= args.AllowedEffect;
            return e;
        }

        private void locate(OlvDropEventArgs e, Point p)
        {
            e.DropTargetLocation = DropTargetLocation.None;
            e.DropTargetIndex = -1;
            ListViewHitTestInfo hit = ListView.HitTest(p);
            ListViewItem item = hit.Item;
            if (item == null)
            {
                if (CanDropOnBackground)
                {
                    e.DropTargetLocation = DropTargetLocation.Background;
                    e.DropTargetIndex = ListView.GetItemCount();
                }
                return;
            }
            e.DropTargetItem = item as OLVListItem;
            e.DropTargetIndex = item.Index;
            Rectangle b = item.Bounds;
            int edge = CanDropOnItem ? b.Height / 4 : b.Height / 2;
            if (CanDropBetween && p.Y < b.Top + edge)
                e.DropTargetLocation = DropTargetLocation.AboveItem;
            else if (CanDropBetween && p.Y >= b.Bottom - edge)
            {
                e.DropTargetLocation = DropTargetLocation.BelowItem;
            }
            else if (CanDropOnItem)
            {
                bool onSub = hit.SubItem != null && item.SubItems.IndexOf(hit.SubItem) > 0;
                e.DropTargetLocation = onSub && CanDropOnSubItem ? DropTargetLocation.SubItem : DropTargetLocation.Item;
            }
        }
    }

    /// <summary>Lets the user reorder a list by dropping its own rows between rows.</summary>
    public class RearrangingDropSink : SimpleDropSink
    {
        public RearrangingDropSink(bool acceptDropsFromOtherLists)
        {
            AcceptExternal = acceptDropsFromOtherLists;
            CanDropBetween = true;
            CanDropOnBackground = true;
            CanDropOnItem = false;
        }

        /// <summary>Rows of this list (or of others when accepted) move.</summary>
        protected override DragDropEffects standardEffect(OlvDropEventArgs e)
        {
            return e is ModelDropEventArgs ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>After the handlers, unless one handled it, moves the models to the drop place.</summary>
        protected override void OnModelDropped(ModelDropEventArgs e)
        {
            base.OnModelDropped(e);
            if (e.Handled) return;
            int index = e.DropTargetIndex;
            if (e.DropTargetLocation == DropTargetLocation.BelowItem) index++;
            if (e.DropTargetLocation == DropTargetLocation.Background) index = ListView.GetItemCount();
            ListView.MoveObjects(index, e.SourceModels);
            if (e.SourceListView != null && e.SourceListView != ListView) e.SourceListView.RemoveObjects(e.SourceModels);
            ListView.SelectedObjects = e.SourceModels;
        }
    }
}
