using System.Text;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Puts an HTML fragment on a clipboard data object in the clipboard HTML format (CF_HTML),
    /// so spreadsheets and word processors paste it as a table.
    /// </summary>
    public static class ClipboardHelper
    {
        private const string HEADER = "Version:0.9\r\nStartHTML:{0:0000000000}\r\nEndHTML:{1:0000000000}\r\nStartFragment:{2:0000000000}\r\nEndFragment:{3:0000000000}\r\n";
        private const string START_FRAGMENT = "<!--StartFragment-->";
        private const string END_FRAGMENT = "<!--EndFragment-->";

        /// <summary>
        /// Sets the HTML of the data object; title and sourceUrl may be null.
        /// </summary>
        public static void SetHtml(string html, string title, string sourceUrl, DataObject data)
        {
            data.SetData(DataFormats.Html, GetHtmlFormat(html, title, sourceUrl));
        }

        /// <summary>
        /// Adds the HTML to the data object beside the formats it already holds.
        /// </summary>
        public static void AddHtml(string html, string title, string sourceUrl, DataObject data)
        {
            SetHtml(html, title, sourceUrl, data);
        }

        /// <summary>
        /// The CF_HTML text: a header giving the byte offsets (UTF-8) of the document and of the fragment.
        /// </summary>
        public static string GetHtmlFormat(string html, string title, string sourceUrl)
        {
            string header = string.Format(HEADER, 0, 0, 0, 0);
            if (sourceUrl != null)
            {
                header += "SourceURL:" + sourceUrl + "\r\n";
            }
            string before = "<html><head><meta charset=\"utf-8\">" + (title != null ? "<title>" + title + "</title>" : "") + "</head><body>" + START_FRAGMENT;
            string after = END_FRAGMENT + "</body></html>";
            Encoding utf8 = Encoding.UTF8;
            int startHtml = utf8.GetByteCount(header);
            int startFragment = startHtml + utf8.GetByteCount(before);
            int endFragment = startFragment + utf8.GetByteCount(html ?? "");
            int endHtml = endFragment + utf8.GetByteCount(after);
            header = string.Format(HEADER, startHtml, endHtml, startFragment, endFragment) + (sourceUrl != null ? "SourceURL:" + sourceUrl + "\r\n" : "");
            return header + before + html + after;
        }
    }
}
