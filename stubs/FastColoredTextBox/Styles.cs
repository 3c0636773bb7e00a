// Stand-in for FastColoredTextBox (FastColoredTextBoxNS): text styles and the syntax highlighter's ready-made styles.
using System.Drawing;
using System.Text.RegularExpressions;

namespace FastColoredTextBoxNS
{
    /// <summary>A way of drawing characters; a character may carry several styles.</summary>
    public abstract class Style
    {
        /// <summary>Changes the colour and font style that the characters of this style are drawn with.</summary>
        internal abstract void applyTo(ref Color fore, ref FontStyle fontStyle);
    }

    /// <summary>Text colour and font style.</summary>
    public class TextStyle : Style
    {
        public Brush ForeBrush { get; set; }
        public Brush BackgroundBrush { get; set; }
        public FontStyle FontStyle { get; set; }

        public TextStyle(Brush foreBrush, Brush backgroundBrush, FontStyle fontStyle)
        {
            ForeBrush = foreBrush;
            BackgroundBrush = backgroundBrush;
            FontStyle = fontStyle;
        }

        internal override void applyTo(ref Color fore, ref FontStyle fontStyle)
        {
            SolidBrush b = ForeBrush as SolidBrush;
            if (b != null) fore = b.Color;
            fontStyle |= FontStyle;
        }
    }

    /// <summary>Marks the characters with an underline in the given colour (errors).</summary>
    public class WavyLineStyle : Style
    {
        public Color Color { get; private set; }

        public WavyLineStyle(int alpha, Color color)
        {
            Color = Color.FromArgb(alpha, color);
        }

        internal override void applyTo(ref Color fore, ref FontStyle fontStyle)
        {
            fore = Color.FromArgb(255, Color);
            fontStyle |= FontStyle.Underline;
        }
    }

    /// <summary>The highlighter's styles, shared by the handlers that colour the text.</summary>
    public class SyntaxHighlighter
    {
        public static RegexOptions RegexCompiledOption
        {
            get { return RegexOptions.Compiled; }
        }

        public readonly Style BlueStyle = new TextStyle(Brushes.Blue, null, FontStyle.Regular);
        public readonly Style BlueBoldStyle = new TextStyle(Brushes.Blue, null, FontStyle.Bold);
        public readonly Style BoldStyle = new TextStyle(null, null, FontStyle.Bold | FontStyle.Underline);
        public readonly Style GrayStyle = new TextStyle(Brushes.Gray, null, FontStyle.Regular);
        public readonly Style MagentaStyle = new TextStyle(Brushes.Magenta, null, FontStyle.Regular);
        public readonly Style GreenStyle = new TextStyle(Brushes.Green, null, FontStyle.Italic);
        public readonly Style BrownStyle = new TextStyle(Brushes.Brown, null, FontStyle.Italic);
        public readonly Style RedStyle = new TextStyle(Brushes.Red, null, FontStyle.Regular);
        public readonly Style MaroonStyle = new TextStyle(Brushes.Maroon, null, FontStyle.Regular);

        public Style StringStyle { get { return BrownStyle; } }
        public Style NumberStyle { get { return MagentaStyle; } }
        public Style KeywordStyle { get { return BlueStyle; } }
        public Style FunctionsStyle { get { return MaroonStyle; } }
        public Style CommentStyle { get { return GreenStyle; } }
        public Style VariableStyle { get { return MaroonStyle; } }
    }
}
