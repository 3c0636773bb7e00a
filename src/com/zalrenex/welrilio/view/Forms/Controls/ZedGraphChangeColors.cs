/*
 * Adds a Change Colors entry to a ZedGraph control's context menu so the user can recolor each
 * curve. Clicking it opens a modal form with one color combo per curve in GraphPane.CurveList;
 * each combo carries its curve in Tag, and a selection change sets that curve's color and
 * invalidates the graph.
 */
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;
using Label = System.Windows.Forms.Label;
using ColorPicker;

namespace com.zalrenex.welrilio.view.Forms.Controls
{
    public class ZedGraphChangeColors
    {
        /// <summary>
        /// Graph whose curves are listed and repainted after a color change.
        /// </summary>
        private ZedGraphControl _zedGraph;

        public ZedGraphChangeColors(ZedGraphControl control)
        {
            _zedGraph = control;
            control.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(this.VSensorEchoGraph_ContextMenuBuilder);
        }

        /// <summary>
        /// Overridable hook; the base assigns the color and invalidates the control so the curve is
        /// repainted.
        /// </summary>
        protected virtual void OnColorChange(CurveItem li, Color newColor)
        {
            li.Color = newColor;
            _zedGraph.Invalidate();

        }
        protected void Col_SelectedItemChanged(object sender, System.EventArgs e)
        {
            ColorPickerCombobox cb =(sender as ColorPickerCombobox);
            if (cb!=null)
            {
                // Only combos tagged with a CurveItem act; others are ignored.
                if (((Control)sender).Tag is CurveItem)
                {
                    OnColorChange((CurveItem)((Control)sender).Tag, ((ColorPickerCombobox)sender).SelectedItem);
                }
            }
        }

        protected void ChangeColors(object sender, System.EventArgs e)
        {
            Form f = new Form();
            FlowLayoutPanel fp = new FlowLayoutPanel();
            fp.AutoScroll = true;
            fp.FlowDirection = FlowDirection.TopDown;
            foreach (CurveItem li in _zedGraph.GraphPane.CurveList)
            {
                FlowLayoutPanel container = new FlowLayoutPanel();
                container.AutoSize = true;

                 ColorPickerCombobox cc = new ColorPickerCombobox();
                cc.MaximumSize = new Size(30,20);
                cc.MinimumSize = new Size(30,20);
                // The combo starts at the curve's current color, and Tag links it back to the
                // curve for Col_SelectedItemChanged.
                cc.SelectedItem = li.Color;
                cc.Tag = li;
                cc.SelectedItemChanged+=Col_SelectedItemChanged;

                container.Controls.Add(cc);

                var label = new Label();
                // Curves without label text get an empty label beside their combo.
                if (li.Label != null && !string.IsNullOrEmpty(li.Label.Text))
                    label.Text = li.Label.Text;
                label.Margin = new Padding(3, 6, 0, 0);
                label.AutoSize = true;

                container.Controls.Add(label);

                fp.Controls.Add ( container);
            }
            fp.Dock = DockStyle.Fill;
            f.Controls.Add(fp);
            // Modal, so this click handler returns only after the color form is closed.
            f.ShowDialog();
        }

        protected void VSensorEchoGraph_ContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            bool found = false;
            // Scans existing menu items for one tagged colors and adds the entry only when none is
            // found.
            foreach (var o in menuStrip.Items)
            {
                if ((string)((ToolStripMenuItem)o).Tag == "colors")
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                ToolStripMenuItem mnuZoomOut = new ToolStripMenuItem();
                mnuZoomOut.Name = "colors";
                mnuZoomOut.Tag = "colors";
                mnuZoomOut.Text = "Change Colors";
                mnuZoomOut.Tag = sender;
                mnuZoomOut.Click += new System.EventHandler(this.ChangeColors);
                menuStrip.Items.Add(mnuZoomOut);
            }
        }

    }
}
