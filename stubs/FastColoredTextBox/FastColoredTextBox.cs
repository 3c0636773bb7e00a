// Stand-in for FastColoredTextBox (FastColoredTextBoxNS): a code editor over a RichTextBox, with styles set by regex, delayed change events and autocompletion.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FastColoredTextBoxNS
{
    public enum BracketsHighlightStrategy
    {
        Strategy1,
        Strategy2
    }

    /// <summary>A position in the text: line and character in the line.</summary>
    public struct Place
    {
        public int iChar;
        public int iLine;

        public Place(int iChar, int iLine)
        {
            this.iChar = iChar;
            this.iLine = iLine;
        }

        public override string ToString()
        {
            return "(" + iChar + "," + iLine + ")";
        }
    }

    /// <summary>Colours of the editor's own marks (folding, brackets); kept from the designer.</summary>
    [Serializable]
    public class ServiceColors
    {
        public Color CollapseMarkerForeColor { get; set; } = Color.Silver;
        public Color CollapseMarkerBackColor { get; set; } = Color.White;
        public Color CollapseMarkerBorderColor { get; set; } = Color.Silver;
        public Color ExpandMarkerForeColor { get; set; } = Color.Red;
        public Color ExpandMarkerBackColor { get; set; } = Color.White;
        public Color ExpandMarkerBorderColor { get; set; } = Color.Silver;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Range changedRange)
        {
            ChangedRange = changedRange;
        }

        public Range ChangedRange { get; set; }
    }

    /// <summary>The text box. Styles are kept per character as a bit mask of the registered styles.</summary>
    public class FastColoredTextBox : UserControl, ISupportInitialize
    {
        private readonly RichTextBox _box;
        private readonly List<Style> _styles = new List<Style>();
        private int[] _mask = new int[0];
        private readonly Timer _delay;
        private Range _delayedRange;
        private bool _applying;
        private int _initDepth;
        private readonly List<AutocompleteMenu> _menus = new List<AutocompleteMenu>();
        private int _zoom = 100;
        // Folding markers by line: start and end marker texts.
        private readonly Dictionary<int, string> _foldStart = new Dictionary<int, string>(), _foldEnd = new Dictionary<int, string>();

        public FastColoredTextBox()
        {
            _box = new RichTextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                AcceptsTab = true,
                DetectUrls = false,
                HideSelection = false,
                WordWrap = false,
            };
            _box.TextChanged += box_TextChanged;
            _box.KeyDown += (s, e) => OnKeyDown(e);
            _box.KeyPress += (s, e) => OnKeyPress(e);
            _box.KeyUp += (s, e) => OnKeyUp(e);
            _box.MouseDown += (s, e) => closeMenus();
            _box.Leave += (s, e) => closeMenus();
            Controls.Add(_box);
            _delay = new Timer { Interval = 100 };
            _delay.Tick += delay_Tick;
            Font = new Font("Courier New", 9.75f);
            LeftBracket = '(';
            RightBracket = ')';
            LeftBracket2 = '{';
            RightBracket2 = '}';
            AutoCompleteBracketsList = new[] { '(', ')', '{', '}', '[', ']', '"', '"', '\'', '\'' };
            ServiceColors = new ServiceColors();
            DisabledColor = Color.FromArgb(100, 180, 180, 180);
            SelectionColor = Color.Blue;
            CharHeight = 14;
            CharWidth = 8;
        }

        #region designer properties

        public char[] AutoCompleteBracketsList { get; set; }
        public bool AutoCompleteBrackets { get; set; }
        public bool AutoIndent { get; set; }
        public string AutoIndentCharsPatterns { get; set; }
        public Brush BackBrush { get; set; }
        public BracketsHighlightStrategy BracketsHighlightStrategy { get; set; }
        public int CharHeight { get; set; }
        public int CharWidth { get; set; }
        public Color DisabledColor { get; set; }
        public bool IsReplaceMode { get; set; }
        public char LeftBracket { get; set; }
        public char RightBracket { get; set; }
        public char LeftBracket2 { get; set; }
        public char RightBracket2 { get; set; }
        public Color SelectionColor { get; set; }
        public ServiceColors ServiceColors { get; set; }

        /// <summary>Space between the border and the text.</summary>
        public Padding Paddings
        {
            get { return Padding; }
            set { Padding = value; }
        }

        /// <summary>Zoom in percent.</summary>
        public int Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = Math.Max(10, value);
                try { _box.ZoomFactor = _zoom / 100f; } catch (NotImplementedException) { }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SyntaxHighlighter SyntaxHighlighter { get; set; }

        #endregion

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                if (_box != null) _box.Font = value;
            }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                if (_box != null) _box.BackColor = value;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return _box.Text.Replace("\r", ""); }
            set { _box.Text = value ?? ""; }
        }

        public int SelectionStart
        {
            get { return _box.SelectionStart; }
            set { _box.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return _box.SelectionLength; }
            set { _box.SelectionLength = value; }
        }

        public string SelectedText
        {
            get { return _box.SelectedText; }
            set { _box.SelectedText = value; }
        }

        public int LinesCount
        {
            get { return Text.Split('\n').Length; }
        }

        public Range Range
        {
            get { return new Range(this, 0, Text.Length); }
        }

        /// <summary>Raised after each change of the text, with the changed range.</summary>
        public new event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>Raised once the text has not changed for a short while.</summary>
        public event EventHandler<TextChangedEventArgs> TextChangedDelayed;

        public void Clear()
        {
            _box.Clear();
        }

        public void ClearUndo()
        {
            _box.ClearUndo();
        }

        public void SelectAll()
        {
            _box.SelectAll();
        }

        public void InsertText(string text)
        {
            _box.SelectedText = text;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _box.Focus();
        }

        public Place PositionToPlace(int pos)
        {
            string t = Text;
            pos = Math.Max(0, Math.Min(pos, t.Length));
            int line = 0, start = 0;
            for (int i = 0; i < pos; i++)
            {
                if (t[i] == '\n') { line++; start = i + 1; }
            }
            return new Place(pos - start, line);
        }

        public int PlaceToPosition(Place p)
        {
            string t = Text;
            int line = 0, i = 0;
            while (line < p.iLine && i < t.Length)
            {
                if (t[i] == '\n') line++;
                i++;
            }
            return Math.Min(t.Length, i + p.iChar);
        }

        #region styles

        internal int styleBit(Style s)
        {
            int i = _styles.IndexOf(s);
            if (i < 0)
            {
                if (_styles.Count >= 31) throw new InvalidOperationException("Too many styles");
                _styles.Add(s);
                i = _styles.Count - 1;
            }
            return 1 << i;
        }

        internal void setMask(int start, int length, int bits, bool on)
        {
            if (_mask.Length != Text.Length) Array.Resize(ref _mask, Text.Length);
            int end = Math.Min(_mask.Length, start + length);
            for (int i = Math.Max(0, start); i < end; i++) _mask[i] = on ? _mask[i] | bits : _mask[i] & ~bits;
            if (!_applying) applyStyles();
        }

        /// <summary>Draws the styles into the text: colour and font style of each run of characters with the same styles.</summary>
        private void applyStyles()
        {
            if (_initDepth > 0 || !IsHandleCreated && Parent == null) return;
            _applying = true;
            int selStart = _box.SelectionStart, selLength = _box.SelectionLength;
            try
            {
                string text = _box.Text;
                // RichTextBox counts "\r\n" as one character; the mask follows Text, which has no "\r".
                if (_mask.Length != text.Replace("\r", "").Length) Array.Resize(ref _mask, text.Replace("\r", "").Length);
                int i = 0;
                while (i < _mask.Length)
                {
                    int j = i;
                    while (j < _mask.Length && _mask[j] == _mask[i]) j++;
                    Color fore = ForeColor;
                    FontStyle fs = Font.Style;
                    // Text styles first, marks (wavy lines) over them.
                    for (int pass = 0; pass < 2; pass++)
                    {
                        for (int b = 0; b < _styles.Count; b++)
                        {
                            if ((_mask[i] & (1 << b)) == 0 || (_styles[b] is TextStyle) != (pass == 0)) continue;
                            _styles[b].applyTo(ref fore, ref fs);
                        }
                    }
                    _box.Select(i, j - i);
                    _box.SelectionColor = fore;
                    if (_box.SelectionFont == null || _box.SelectionFont.Style != fs) _box.SelectionFont = new Font(Font, fs);
                    i = j;
                }
            }
            finally
            {
                _box.Select(selStart, selLength);
                _applying = false;
            }
        }

        #endregion

        #region changes

        private void box_TextChanged(object sender, EventArgs e)
        {
            if (_applying) return;
            // The whole text is taken as changed; the handlers clear and set its styles again.
            _mask = new int[Text.Length];
            _foldStart.Clear();
            _foldEnd.Clear();
            Range r = new Range(this, 0, Text.Length);
            _applying = true;
            try
            {
                OnTextChanged(new TextChangedEventArgs(r));
            }
            finally
            {
                _applying = false;
            }
            applyStyles();
            _delayedRange = r;
            _delay.Stop();
            _delay.Start();
            foreach (AutocompleteMenu m in _menus) m.textChanged();
        }

        private void delay_Tick(object sender, EventArgs e)
        {
            _delay.Stop();
            OnTextChangedDelayed(_delayedRange ?? Range);
        }

        protected virtual void OnTextChanged(TextChangedEventArgs args)
        {
            if (TextChanged != null) TextChanged(this, args);
            base.OnTextChanged(EventArgs.Empty);
        }

        public virtual void OnTextChangedDelayed(Range changedRange)
        {
            if (TextChangedDelayed != null) TextChangedDelayed(this, new TextChangedEventArgs(changedRange));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            foreach (AutocompleteMenu m in _menus)
            {
                if (!e.Handled && m.handleKey(e.KeyData))
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            base.OnKeyDown(e);
        }

        #endregion

        #region folding markers

        internal void setFolding(int line, string start, string end)
        {
            if (start != null) _foldStart[line] = start;
            if (end != null) _foldEnd[line] = end;
        }

        internal void clearFolding(int fromLine, int toLine)
        {
            for (int l = fromLine; l <= toLine; l++)
            {
                _foldStart.Remove(l);
                _foldEnd.Remove(l);
            }
        }

        /// <summary>The start marker of the given line, or null.</summary>
        public string GetFoldingStartMarker(int line)
        {
            string s;
            return _foldStart.TryGetValue(line, out s) ? s : null;
        }

        /// <summary>The end marker of the given line, or null.</summary>
        public string GetFoldingEndMarker(int line)
        {
            string s;
            return _foldEnd.TryGetValue(line, out s) ? s : null;
        }

        #endregion

        #region autocompletion support

        internal void addMenu(AutocompleteMenu m)
        {
            _menus.Add(m);
        }

        private void closeMenus()
        {
            foreach (AutocompleteMenu m in _menus) m.Close();
        }

        /// <summary>Caret position in the control's coordinates, at the bottom of its line.</summary>
        internal Point caretPoint()
        {
            Point p = _box.GetPositionFromCharIndex(_box.SelectionStart);
            return new Point(p.X + _box.Left, p.Y + _box.Top + Font.Height + 2);
        }

        #endregion

        void ISupportInitialize.BeginInit()
        {
            _initDepth++;
        }

        void ISupportInitialize.EndInit()
        {
            _initDepth = Math.Max(0, _initDepth - 1);
            if (_initDepth == 0) applyStyles();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            applyStyles();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _delay.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A range of the text, from a start place to an end place.</summary>
    public class Range
    {
        public readonly FastColoredTextBox tb;
        private readonly int _start, _end;

        public Range(FastColoredTextBox tb, Place start, Place end)
            : this(tb, tb.PlaceToPosition(start), tb.PlaceToPosition(end))
        {
        }

        internal Range(FastColoredTextBox tb, int start, int end)
        {
            this.tb = tb;
            _start = Math.Min(start, end);
            _end = Math.Max(start, end);
        }

        public Place Start
        {
            get { return tb.PositionToPlace(_start); }
        }

        public Place End
        {
            get { return tb.PositionToPlace(_end); }
        }

        public string Text
        {
            get
            {
                string t = tb.Text;
                int s = Math.Min(_start, t.Length);
                return t.Substring(s, Math.Min(_end, t.Length) - s);
            }
        }

        public void SetStyle(Style style)
        {
            tb.setMask(_start, _end - _start, tb.styleBit(style), true);
        }

        public void SetStyle(Style style, string regexPattern)
        {
            SetStyle(style, new Regex(regexPattern, SyntaxHighlighter.RegexCompiledOption));
        }

        /// <summary>Sets the style on every match of the regex in the range; a group named "range" narrows the match.</summary>
        public void SetStyle(Style style, Regex regex)
        {
            if (regex == null) return;
            int bit = tb.styleBit(style);
            string text = Text;
            foreach (Match m in regex.Matches(text))
            {
                Group g = m.Groups["range"];
                if (g.Success) tb.setMask(_start + g.Index, g.Length, bit, true);
                else tb.setMask(_start + m.Index, m.Length, bit, true);
            }
        }

        public void ClearStyle(params Style[] styles)
        {
            int bits = 0;
            foreach (Style s in styles) if (s != null) bits |= tb.styleBit(s);
            tb.setMask(_start, _end - _start, bits, false);
        }

        /// <summary>Marks the lines of the range that hold the start or the end marker (regexes) of a foldable block.</summary>
        public void SetFoldingMarkers(string startFoldingPattern, string finishFoldingPattern)
        {
            Regex rs = new Regex(startFoldingPattern), re = new Regex(finishFoldingPattern);
            string[] lines = tb.Text.Split('\n');
            int first = Start.iLine, last = End.iLine;
            for (int l = first; l <= last && l < lines.Length; l++)
            {
                tb.setFolding(l, rs.IsMatch(lines[l]) ? startFoldingPattern : null, re.IsMatch(lines[l]) ? finishFoldingPattern : null);
            }
        }

        public void ClearFoldingMarkers()
        {
            tb.clearFolding(Start.iLine, End.iLine);
        }
    }
}
