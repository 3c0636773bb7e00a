// Stand-in for FastColoredTextBox (FastColoredTextBoxNS): the autocompletion list shown under the caret.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FastColoredTextBoxNS
{
    /// <summary>A completion: the text put in, the text shown and a tip.</summary>
    public class AutocompleteItem
    {
        public string Text;
        public int ImageIndex = -1;
        public string MenuText;
        public string ToolTipTitle;
        public string ToolTipText;

        public AutocompleteItem(string text)
        {
            Text = text;
        }

        public AutocompleteItem(string text, int imageIndex, string menuText, string toolTipTitle, string toolTipText)
        {
            Text = text;
            ImageIndex = imageIndex;
            MenuText = menuText;
            ToolTipTitle = toolTipTitle;
            ToolTipText = toolTipText;
        }

        public override string ToString()
        {
            return MenuText ?? Text;
        }
    }

    /// <summary>The list of the menu; shows the completions that match the typed fragment.</summary>
    public class AutocompleteListView : ListBox
    {
        private readonly List<AutocompleteItem> _all = new List<AutocompleteItem>();

        internal AutocompleteListView()
        {
            Visible = false;
            IntegralHeight = false;
            TabStop = false;
            Size = new Size(200, 150);
        }

        public void SetAutocompleteItems(IEnumerable<AutocompleteItem> items)
        {
            _all.Clear();
            _all.AddRange(items);
        }

        internal List<AutocompleteItem> matching(string fragment)
        {
            List<AutocompleteItem> r = new List<AutocompleteItem>();
            foreach (AutocompleteItem it in _all)
            {
                if (it.Text.StartsWith(fragment, StringComparison.OrdinalIgnoreCase)) r.Add(it);
            }
            return r;
        }
    }

    /// <summary>Completion menu of a text box: opens by itself once MinFragmentLength characters are typed, or when Show(true) is called.</summary>
    public class AutocompleteMenu
    {
        private readonly FastColoredTextBox _tb;
        private readonly ToolTip _tip = new ToolTip();
        private string _fragment = "";

        public AutocompleteMenu(FastColoredTextBox tb)
        {
            _tb = tb;
            Items = new AutocompleteListView();
            MinFragmentLength = 2;
            SearchPattern = @"[\w\.]";
            Items.MouseClick += (s, e) => complete();
            Items.SelectedIndexChanged += (s, e) => showTip();
            tb.addMenu(this);
        }

        public AutocompleteListView Items { get; private set; }
        public int MinFragmentLength { get; set; }
        public bool AllowTabKey { get; set; }
        public string SearchPattern { get; set; }

        public bool Visible
        {
            get { return Items.Visible; }
        }

        /// <summary>The word being typed before the caret.</summary>
        private string fragment()
        {
            string t = _tb.Text;
            int end = Math.Min(_tb.SelectionStart, t.Length), start = end;
            Regex rx = new Regex(SearchPattern);
            while (start > 0 && rx.IsMatch(t[start - 1].ToString())) start--;
            return t.Substring(start, end - start);
        }

        public void Show(bool forced)
        {
            _fragment = fragment();
            if (!forced && _fragment.Length < MinFragmentLength)
            {
                Close();
                return;
            }
            List<AutocompleteItem> found = Items.matching(_fragment);
            Form form = _tb.FindForm();
            if (found.Count == 0 || form == null)
            {
                Close();
                return;
            }
            Items.BeginUpdate();
            Items.Items.Clear();
            foreach (AutocompleteItem it in found) Items.Items.Add(it);
            Items.EndUpdate();
            if (Items.Parent != form) form.Controls.Add(Items);
            Point p = form.PointToClient(_tb.PointToScreen(_tb.caretPoint()));
            int h = Math.Min(Items.MaximumSize.Height > 0 ? Items.MaximumSize.Height : 300, Items.ItemHeight * found.Count + 4);
            Items.SetBounds(p.X, p.Y, Items.Width, h);
            Items.SelectedIndex = 0;
            Items.Visible = true;
            Items.BringToFront();
        }

        public void Close()
        {
            Items.Visible = false;
            _tip.Hide(Items);
        }

        private void showTip()
        {
            AutocompleteItem it = Items.SelectedItem as AutocompleteItem;
            if (it == null || !Items.Visible || string.IsNullOrEmpty(it.ToolTipText)) return;
            _tip.ToolTipTitle = it.ToolTipTitle ?? "";
            _tip.Show(it.ToolTipText, Items, Items.Width + 2, 0, 3000);
        }

        /// <summary>Puts the chosen completion in place of the fragment.</summary>
        private void complete()
        {
            AutocompleteItem it = Items.SelectedItem as AutocompleteItem;
            Close();
            if (it == null) return;
            int start = _tb.SelectionStart - _fragment.Length;
            _tb.SelectionStart = Math.Max(0, start);
            _tb.SelectionLength = _fragment.Length;
            _tb.InsertText(it.Text);
            _tb.Focus();
        }

        internal void textChanged()
        {
            string f = fragment();
            if (f.Length >= MinFragmentLength || Visible) Show(false);
        }

        /// <summary>Keys for the open menu: arrows move, Enter (and Tab when allowed) completes, Escape closes.</summary>
        internal bool handleKey(Keys k)
        {
            if (!Visible) return false;
            switch (k)
            {
                case Keys.Down:
                    if (Items.SelectedIndex < Items.Items.Count - 1) Items.SelectedIndex++;
                    return true;
                case Keys.Up:
                    if (Items.SelectedIndex > 0) Items.SelectedIndex--;
                    return true;
                case Keys.Enter:
                    complete();
                    return true;
                case Keys.Tab:
                    if (!AllowTabKey) return false;
                    complete();
                    return true;
                case Keys.Escape:
                    Close();
                    return true;
            }
            return false;
        }
    }
}
