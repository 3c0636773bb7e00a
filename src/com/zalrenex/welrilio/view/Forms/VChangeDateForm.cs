/*
 * A modal dialog that shows one VChangeDate editor per ChangeDateElement and, when confirmed,
 * writes each editor's offset back into its element. show sets the title, renders an optional HTML
 * message, rebuilds the editor list through addValue and then blocks in ShowDialog. On OK it
 * copies every editor's offset into the element kept in that editor's Tag and returns true.
 * Otherwise it returns false and leaves the elements untouched. VisibleChange sets the form's
 * minimum height from the button bar, the message and the visible editors, capped at two thirds of
 * the primary screen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TheArtOfDev.HtmlRenderer.WinForms;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VChangeDateForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel _pnlElements;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
  private Localizer.Localizer localizer1;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel _lblMessage;

        public VChangeDateForm()
        {
            InitializeComponent();
// Replaces the null ResourceManager that InitializeComponent assigns, so localized texts come from
// the shared translation manager.
localizer1.ResourceManager = TranslationManager.Default;
        }

        public void Clear()
        {
            // show calls this before adding the new elements, so editors from an earlier call do
            // not stay in the list.
            _pnlElements.Controls.Clear();
        }

        public bool show(string title, string message, ChangeDateElement[] elements)
        {
            Text = title;
            if(string.IsNullOrEmpty(message))
            {
                _lblMessage.Visible = false;
            }
            else
            {
                // white-space:pre keeps the message's line breaks and spacing as given; the
                // message itself is inserted into the body as HTML.
                string html = "body { font:10pt system bold; line-height:15pt;white-space:pre }";
                _lblMessage.Text = "<html><head><style >" + html + "</style></head><body style='margin:5px' color=black>" + message + "</body></html>";
                _lblMessage.Visible = true;
            }
            Clear();
            // Layout is suspended while the editors are added, so the panel is arranged once
            // rather than after each editor.
            _pnlElements.SuspendLayout();
            foreach (ChangeDateElement element in elements)
            {
                addValue(element);
            }
            _pnlElements.ResumeLayout();
            // The OK button carries DialogResult.OK; Cancel, and the Escape key mapped to it,
            // return without changing any offset.
            if (DialogResult.OK == ShowDialog())
            {
                foreach (Control c in _pnlElements.Controls)
                {
                    // Tag holds the element that addValue attached, so each offset goes back to
                    // the element it was read from.
                    if (c is VChangeDate && c.Tag is ChangeDateElement)
                    {
                        ((ChangeDateElement)c.Tag).offset = ((VChangeDate)c).getOffset();
                    }
                }
                return true;
            }
            return false;
        }

        public void addValue(ChangeDateElement element)
        {
            // When called from another thread, the call is re-entered on the form's thread through
            // Invoke, which waits until the editor has been added.
            if (InvokeRequired)
            {
                Invoke(new Act<ChangeDateElement>(addValue), new object[] { element });
                return;
            }
            VChangeDate v = new VChangeDate();
            v.setValue(element.id,element.sensor, element.description, element.fileDate, element.first, element.last, element.offset);
            v.Tag = element;
            _pnlElements.Controls.Add(v);
        }

        private void VisibleChange(object pSender, EventArgs pEventArgs)
        {
this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, 400);
            float height = flowLayoutPanel1.Height;
            if (string.IsNullOrEmpty(_lblMessage.Text) == false)
            {
                System.Drawing.SizeF size = HtmlRender.Measure(_lblMessage.CreateGraphics(), _lblMessage.Text, _lblMessage.Width);
                // The measured height of the HTML at the panel's current width, plus 2 pixels,
                // becomes the message height.
                _lblMessage.Height = (int)(size.Height) + 2;
                height += _lblMessage.Height;
            }
            foreach(Control c in _pnlElements.Controls)
            {
                if(c.Visible)
                {
                    height += c.Height;
                }
            }
            // For example, with a working area 1080 pixels high the cap is 1080*2/3 = 720.
            if (height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height*2/3)
            {
                height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 2 / 3;
            }
// Only the height changes. It can end up below the 400 set above, e.g. a 29-pixel button bar plus
// three 50-pixel editors gives 179.
this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, (int) height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Plain data carrier for one row of the dialog; tag is carried along but never read by the
    /// form.
    /// </summary>
    public class ChangeDateElement
    {
        internal string id;
        internal string sensor;
        internal string description;
        internal DateTime fileDate;
        internal DateTime first;
        internal DateTime last;
        /// <summary>
        /// Passed to the editor when shown and overwritten with the editor's value only when the
        /// dialog is confirmed with OK.
        /// </summary>
        internal long offset;
        internal object tag;

        public ChangeDateElement() { }

        public ChangeDateElement(string id, string sensor, string description, DateTime fileDate, DateTime first, DateTime last,long offset, object tag)
        {
            this.id = id;
            this.sensor = sensor;
            this.description = description;
            this.fileDate = fileDate;
            this.first = first;
            this.last = last;
            this.offset = offset;
            this.tag = tag;
        }
    }
}
