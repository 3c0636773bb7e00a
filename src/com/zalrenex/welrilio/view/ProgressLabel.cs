/*
 * A bordered, centred label that paints a coloured bar behind its text, covering Value percent of
 * its width. When no custom text is set it shows the percentage itself, such as "42%". Setting
 * Text to null or empty goes back to that display.
 */
namespace com.zalrenex.welrilio.view
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class ProgressLabel : Label
    {
        public ProgressLabel() : base()
        {
            _percentBrush = new SolidBrush(Color.YellowGreen);
            BorderStyle = BorderStyle.FixedSingle;
            TextAlign = ContentAlignment.MiddleCenter;
        }

        public Color PercentColor
        {
            get => _percentBrush.Color;
            set
            {
                _percentBrush = new SolidBrush(value);
                Invalidate();
            }
        }

        public event EventHandler ValueChanged;

        private void CallValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        public float Value
        {
            get
            {
                return _percent;
            }
            set
            {
                // Only a real change raises ValueChanged and repaints.
                if (_percent != value)
                {
                    _percent = value;
                    CallValueChanged();
                    Invalidate();
                }
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Null or empty clears the custom text and falls back to showing the percentage.
                if (string.IsNullOrEmpty(value))
                {
                    _text = null;
                    setPercentText();
                }
                else
                {
                    _text = value;
                    base.Text = value;
                }

                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            RectangleF s = e.ClipRectangle;

            // The bar's right edge: Width 200 and Value 25 give 200 × 0.25 = 50 pixels.
            int c = (int)(Width * (_percent / 100f));

            // The fill starts at the clip rectangle's left edge and is cut to end at the bar edge.
            s.Width = c - s.X;
            e.Graphics.FillRectangle(_percentBrush, s);
            setPercentText();
            base.OnPaint(e);
        }

        protected void setPercentText()
        {
            // Assigns only when the shown text differs from the percentage string, and never while
            // custom text is set.
            if (_text == null && !base.Text.Equals(_percent.ToString() + "%"))
                base.Text = _percent.ToString() + "%";
        }

        private float _percent;
        private SolidBrush _percentBrush;
        /// <summary>
        /// Null means the label shows the percentage; otherwise this holds the custom text.
        /// </summary>
        private string _text;
    }
}
