/*
 * Gives MigLayout size hints for HtmlPanel controls by measuring their HTML at a given width.
 * getForComponentType hands out a wrapper only for HtmlPanel instances and returns null for any
 * other control. The minimum and preferred height methods share a one-entry cache keyed on the
 * panel's text and the width asked for, so repeated layout passes at the same width skip
 * re-measuring.
 */
#nullable enable

using System.Drawing;
using TheArtOfDev.HtmlRenderer.WinForms;
using System.Windows.Forms;
using Net.Miginfocom.WinForm;

namespace com.zalrenex.welrilio.view.Forms
{
    public class HtmlRendererWrapper : WinFormComponentWrapper
    {
        public override WinFormComponentWrapper getForComponentType(Control c)
        {
            return (c is HtmlPanel ? new HtmlRendererWrapper(c) : null);
        }

        public HtmlRendererWrapper(Control c)
               :base(c)
        {
        }

        protected override Size? getControlCacheMinSize()
        {
            // The HTML is measured with a maximum width of 10, which gives the size of the content
            // wrapped as narrowly as it allows.
            return HtmlRender.Measure(c.CreateGraphics(), c.Text, 10).ToSize();     
        }


        /// <summary>
        /// This one-entry cache holds the text, width and height from the last measurement. A value
        /// of -1 means nothing has been measured yet.
        /// </summary>
        private string? lastHtmlValue;
        private int lastHtmlHeightC = -1;
        private int lastHtmlHeight = -1;
        protected override int? GetControlMinimumHeight(int sz)
        {
            // Widths of 1 or less give no height hint.
            if ( sz <= 1)
                return null;

            // On a cache hit, for example the same text at width 300 again, the stored height is
            // returned without measuring.
            if ( lastHtmlValue != null 
              && c.Text == lastHtmlValue
              && sz == lastHtmlHeightC)
            {
                return lastHtmlHeight;
            }

            SizeF sz2 = ((HtmlPanel)c).MeasureHtmlWithRestrictions(sz);
            int preferredHeight = (int)sz2.Height;

            lastHtmlValue = c.Text;
            lastHtmlHeightC = sz;
            // Two pixels are added to the truncated height, so a measured 57.8 becomes 57 and is
            // stored as 59.
            lastHtmlHeight = preferredHeight+2;
            return lastHtmlHeight;
        }
        protected override int? getControlComponentType()
        {
            return 2;
        }


        protected override int? GetControlPreferredHeight(int sz, bool beforeCache)
        {
            // A preferred height is given only on the pre-cache pass. Otherwise null is returned.
            if (!beforeCache)
                return null;

            if (lastHtmlValue != null
                && c.Text == lastHtmlValue
                && sz == lastHtmlHeightC)
            {
                return lastHtmlHeight;
            }

            SizeF sz2 = ((HtmlPanel)c).MeasureHtmlWithRestrictions(sz);
            int preferredHeight = (int)sz2.Height;

            lastHtmlValue = c.Text;
            lastHtmlHeightC = sz;
            lastHtmlHeight = preferredHeight + 2;
            return lastHtmlHeight;        
        }

        protected override int? GetControlPreferredWidth(int sz, bool beforeCache)
        {
            // Before the cache this returns null. After it, the result is the larger of sz and the
            // minimum width, so sz 200 with a minimum of 250 gives 250. A null minimum makes the
            // comparison false, which returns null.
            int? f_sz = (beforeCache  ? (int?)null : GetMinimumWidth(sz));
            if (beforeCache)
                return f_sz;
            else
                return (sz > f_sz ? sz : f_sz);
        }
    }
}
