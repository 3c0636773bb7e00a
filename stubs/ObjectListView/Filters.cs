// Stand-in for ObjectListView: model filters, and the filter matching text in the shown cells.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BrightIdeasSoftware
{
    /// <summary>Decides which models a list shows.</summary>
    public interface IModelFilter
    {
        bool Filter(object modelObject);
    }

    /// <summary>Keeps the rows where some shown cell matches a text: as prefix, as regular
    /// expression, or anywhere (case ignored).</summary>
    public class TextMatchFilter : IModelFilter
    {
        private enum MatchKind { Prefix, Regex, Contains }

        private readonly ObjectListView listView;
        private readonly string text;
        private readonly MatchKind kind;
        private readonly System.Text.RegularExpressions.Regex regex;

        private TextMatchFilter(ObjectListView olv, string text, MatchKind kind)
        {
            this.listView = olv;
            this.text = text ?? "";
            this.kind = kind;
            if (kind == MatchKind.Regex)
            {
                try { regex = new System.Text.RegularExpressions.Regex(this.text, RegexOptions.IgnoreCase); }
                catch (ArgumentException) { regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(this.text), RegexOptions.IgnoreCase); }
            }
        }

        public static TextMatchFilter Prefix(ObjectListView olv, string text)
        {
            return new TextMatchFilter(olv, text, MatchKind.Prefix);
        }

        public static TextMatchFilter Regex(ObjectListView olv, string text)
        {
            return new TextMatchFilter(olv, text, MatchKind.Regex);
        }

        public static TextMatchFilter Contains(ObjectListView olv, string text)
        {
            return new TextMatchFilter(olv, text, MatchKind.Contains);
        }

        public bool Filter(object modelObject)
        {
            if (text.Length == 0) return true;
            foreach (OLVColumn column in listView.shownColumns())
            {
                if (FindMatches(column.GetStringValue(modelObject)).Count > 0) return true;
            }
            return false;
        }

        /// <summary>The (start, length) of each match in a cell text.</summary>
        internal List<KeyValuePair<int, int>> FindMatches(string cellText)
        {
            List<KeyValuePair<int, int>> found = new List<KeyValuePair<int, int>>();
            if (string.IsNullOrEmpty(cellText) || text.Length == 0) return found;
            switch (kind)
            {
                case MatchKind.Prefix:
                    if (cellText.StartsWith(text, true, CultureInfo.CurrentCulture))
                        found.Add(new KeyValuePair<int, int>(0, text.Length));
                    break;
                case MatchKind.Regex:
                    foreach (Match m in regex.Matches(cellText))
                        if (m.Length > 0) found.Add(new KeyValuePair<int, int>(m.Index, m.Length));
                    break;
                default:
                    int i = 0;
                    while ((i = cellText.IndexOf(text, i, StringComparison.CurrentCultureIgnoreCase)) >= 0)
                    {
                        found.Add(new KeyValuePair<int, int>(i, text.Length));
                        i += text.Length;
                    }
                    break;
            }
            return found;
        }
    }
}
