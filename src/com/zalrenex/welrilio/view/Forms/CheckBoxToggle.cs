/*
 * Turns a WinForms CheckBox into a self-painted toggle switch: a bordered track filled with the on
 * or off color, a solid thumb block at one end, and optional status text. Properties that change
 * the layout (DisplayMinimize, DisplayStatus, OnText, OffText) resize the control when AutoSize is
 * on and then invalidate it. MaximumTextSize caches the larger of the two status texts so the
 * switch keeps one size whichever state it shows; the text setters and a font change mark that
 * cache stale. GetPreferredSize and OnPaintForeground use the same minimized width, two thumb
 * widths plus 4 plus the text width. The mouse and focus overrides set hover and focus flags and
 * invalidate, and OnPaintForeground reads those flags to choose the border color and the focus
 * rectangle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Shows the standard CheckBox icon for this control in the designer toolbox.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.CheckBox))]
    public class CheckBoxToggle : System.Windows.Forms.CheckBox
    {
        private bool useCustomBackColor = false;
        [System.ComponentModel.DefaultValue(false)]
        public bool UseCustomBackColor
        {
            get
            {
                return useCustomBackColor;
            }
            set
            {
                useCustomBackColor = value;
            }
        }

        private bool useCustomForeColor = false;
        [System.ComponentModel.DefaultValue(false)]
        public bool UseCustomForeColor
        {
            get
            {
                return useCustomForeColor;
            }
            set
            {
                useCustomForeColor = value;
            }
        }

        private bool useStyleColors = false;
        [System.ComponentModel.DefaultValue(false)]
        public bool UseStyleColors
        {
            get
            {
                return useStyleColors;
            }
            set
            {
                useStyleColors = value;
            }
        }

        /// <summary>
        /// Do not use base property
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(false)]
        public bool UseSelectable
        {
            // Has no backing field: it reads and writes the Selectable control style directly, so
            // it always matches what SetStyle last set.
            get
            {
                return GetStyle(System.Windows.Forms.ControlStyles.Selectable);
            }
            set
            {
                SetStyle(System.Windows.Forms.ControlStyles.Selectable, value);
            }
        }

        /// <summary>
        /// Read only in OnPaintForeground, where the focus rectangle is drawn only when this is
        /// true and the control has focus.
        /// </summary>
        private bool displayFocusRectangle;
        [System.ComponentModel.DefaultValue(false)]
        public bool DisplayFocus
        {
            get
            {
                return displayFocusRectangle;
            }
            set
            {
                displayFocusRectangle = value;
            }
        }

        /// <summary>
        /// When true, the thumb is 5 pixels wide and the switch is drawn at a size taken from the
        /// measured text; when false, the thumb is 10 pixels wide and the switch fills the whole
        /// client rectangle.
        /// </summary>
        bool displayMinimize = true;
        /// <summary>
        /// Indicates if the thumb to be display in minimize mode.
        /// </summary>
        [DefaultValue(true)]
        public bool DisplayMinimize
        {
            get
            {
                return displayMinimize;
            }
            set
            {
                displayMinimize = value;
                // The new size is applied before Invalidate, so the repaint already uses the new
                // bounds.
                if (AutoSize)
                {
                    Size = GetPreferredSize(Size.Empty);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Defines status display type.
        /// </summary>
        public enum DisplayStatusType
        {
            /// <summary>Hide display
            /// </summary>
            None,
            /// <summary>Left display
            /// </summary>
            Left,
            /// <summary>Right display
            /// </summary>
            Right,
            /// <summary>Inside display
            /// </summary>
            Inside
        }

        /// <summary>
        /// Left reserves the measured text width at the left of the track, Right reserves it at the
        /// right, Inside draws the text over the track beside the thumb, and None draws no text.
        /// </summary>
        DisplayStatusType displayStatus = DisplayStatusType.Inside;
        /// <summary>
        /// Define how the Off/On status to be display.
        /// </summary>
        [DefaultValue(DisplayStatusType.Inside)]
        public DisplayStatusType DisplayStatus
        {
            get
            {
                return displayStatus;
            }
            set
            {
                displayStatus = value;
                if (AutoSize)
                {
                    Size = GetPreferredSize(Size.Empty);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Get or set color of Off text.
        /// </summary>
        protected Color foreColorOff = Color.FromKnownColor(KnownColor.ControlText);
        /// <summary>
        /// This setter and the other plain color setters do not invalidate, so a new color appears
        /// only at the next repaint.
        /// </summary>
        public Color ForeColorOff { get { return foreColorOff; } set { foreColorOff = value; } }

        /// <summary>
        /// Get or set color of thumb border when mouse is over the control.
        /// </summary>
        protected Color borderColorHover = Color.FromKnownColor(KnownColor.Highlight);
        public Color BorderColorHover { get { return borderColorHover; } set { borderColorHover = value; } }
        /// <summary>
        /// Get or set color of normal thumb border.
        /// </summary>
        protected Color borderColor = Color.FromKnownColor(KnownColor.ControlText);
        public Color BorderColor { get { return borderColor; } set { borderColor = value; } }
        /// <summary>
        /// Get or set color of thumb border when the control is disabled.
        /// </summary>
        protected Color borderColorDisabled = Color.FromKnownColor(KnownColor.InactiveCaption);
        public Color BorderColorDisabled
        {
            get
            {
                return borderColorDisabled;
            }
            set
            {
                borderColorDisabled = value;
            }
        }

        private string onText = "On";
        [DefaultValue("On")]
        public string OnText
        {
            get
            {
                return onText;
            }
            set
            {
                onText = value;
                // A negative width marks the cached text size as stale, so the next read of
                // MaximumTextSize measures both texts again.
                _maximumTextSize.Width = -1f;
                if (AutoSize)
                {
                    Size = GetPreferredSize(Size.Empty);
                }
                Invalidate();
            }
        }

        private string offText = "Off";
        [DefaultValue("Off")]
        public string OffText
        {
            get
            {
                return offText;
            }
            set
            {
                offText = value;
                _maximumTextSize.Width = -1f;
                UpdateBounds();
                if (AutoSize)
                {
                    Size = GetPreferredSize(Size.Empty);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Starts at (-1, -1); any negative width means the cache must be measured again before
        /// use.
        /// </summary>
        private SizeF _maximumTextSize = new SizeF(-1, -1);
        protected SizeF MaximumTextSize
        {
            get
            {
                // Takes the larger width and the larger height of the two texts separately; for
                // example, On at 20x15 and Off at 24x13 give 24x15.
                if (_maximumTextSize.Width < 0)
                    _maximumTextSize = UnionSizes
                        (getTextSize(OnText), getTextSize(OffText));

                return _maximumTextSize;
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // Text measurements depend on Font, so the cache is marked stale before the base
            // raises FontChanged.
            _maximumTextSize.Width = -1f;
            base.OnFontChanged(e);
        }

        /// <summary>
        /// Measures with the engine that matches UseCompatibleTextRendering: TextRenderer when it
        /// is false, otherwise Graphics.MeasureString rounded up to whole pixels. The second path
        /// creates and disposes a Graphics on every call.
        /// </summary>
        protected SizeF getTextSize(string s)
        {
            bool useCompatibleTextRenderingDefault = this.UseCompatibleTextRendering;
            SizeF result;
            if (!useCompatibleTextRenderingDefault) // ~TextRenderer
            {
                TextFormatFlags flags = TextFormatFlags.Default;
                result = TextRenderer.MeasureText(s, Font, Size.Empty, flags);
            }
            else // ~Graphics
            {
                using (Graphics g = CreateGraphics())
                    result = Size.Ceiling(g.MeasureString(s, Font));
            } // using
            return result;
        }

        private Color onColor = Color.LimeGreen;
        public Color OnColor
        {
            get
            {
                return onColor;
            }
            set
            {
                onColor = value;
            }
        }

        private Color offColor = Color.Silver;
        public Color OffColor
        {
            get
            {
                return offColor;
            }
            set
            {
                offColor = value;
            }
        }

        /// <summary>
        /// The getter ignores any stored text and returns OnText when Checked, otherwise OffText,
        /// so the DrawText call in OnPaintForeground shows the current state. It is hidden from the
        /// property grid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override string Text
        {
            get
            {
                if (Checked)
                {
                    return onText;
                }
                else
                {
                    return offText;
                }
            }

        }

        public CheckBoxToggle()
        {
            // UserPaint hands all drawing to OnPaint, ResizeRedraw repaints on every resize, and
            // AllPaintingInWmPaint with OptimizedDoubleBuffer paints in one buffered pass.
            // SupportsTransparentBackColor allows a translucent BackColor, which OnPaintBackground
            // passes to the base.
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer,
                true
            );

            Name = "CheckBoxToggle";
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                Color color = BackColor;
                // An opaque BackColor is cleared directly; a color with any transparency is left
                // to the base implementation.
                if (color.A == 255)
                {
                    e.Graphics.Clear(color);
                }
                else
                {
                    base.OnPaintBackground(e);
                }
            }
            catch
            {
                // If painting throws, this frame is dropped and another repaint is requested.
                this.Invalidate();
            }
        }
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                // With AllPaintingInWmPaint set, the background is not erased in a separate step,
                // so OnPaint paints it itself before the foreground.
                if (GetStyle(ControlStyles.AllPaintingInWmPaint))
                {
                    OnPaintBackground(e);
                }
                OnPaintForeground(e);
            }
            catch
            {
                this.Invalidate();
            }
            
        }

        protected virtual void OnPaintForeground(PaintEventArgs e)
        {
            // Example, minimized with Inside text 20x13: thumbWidth 5, width 14+20=34, thumbHeight
            // 17; the border is (0,0,33,16) and the fill is (2,2,30,13); checked, the thumb sits
            // at x=29, unchecked at x=0.
            int thumbWidth = this.DisplayMinimize ? 5 : 10;
            int minWidth = 0;
            int textWidth = 0;
            switch (DisplayStatus)
            {
                case DisplayStatusType.None:
                    break;
                case DisplayStatusType.Left:
                    minWidth = (int)Math.Ceiling(MaximumTextSize.Width);
                    break;
                case DisplayStatusType.Right:
                    textWidth = (int)Math.Ceiling(MaximumTextSize.Width);
                    break;
                case DisplayStatusType.Inside:
                    break;
            }

            // Room taken by two thumbs plus 4 pixels of border and padding; the same amount
            // GetPreferredSize adds to the text width.
            int edgeSize = thumbWidth * 2 + 4;
            // When the reserved text width plus edgeSize is less than the control width, the text
            // area grows to fill the rest: Width 60, textWidth 20, edgeSize 14 gives textWidth 46.
            if (textWidth > 0 && textWidth + edgeSize < this.Width)
            {
                textWidth = this.Width - edgeSize;
            }
            if(textWidth < 0)
            {
                textWidth = 0;
            }
            if (minWidth > 0 && minWidth + edgeSize < this.Width)
            {
                minWidth = this.Width - edgeSize;
            }
            if(minWidth < 0)
            {
                minWidth = 0;
            }
            // Uses the full client width unless minimized; the minimized width repeats the
            // GetPreferredSize formula, so it does not depend on the current Width.
            int width = (!DisplayMinimize ? this.ClientRectangle.Width : (thumbWidth * 2 + 4) + (int)Math.Ceiling(MaximumTextSize.Width));
            int thumbHeight = (!DisplayMinimize ? this.ClientRectangle.Height : (int)Math.Ceiling(MaximumTextSize.Height) + 4);

            // The border color, also used to fill the thumb, follows the state: the hover color
            // while hovered and enabled, the disabled color when disabled, otherwise the normal
            // border color.
            Color thumbBordColor = Color.Black;
            Color foreColor;
            if (isHovered && this.Enabled)
            {
                foreColor = this.ForeColor;
                thumbBordColor = this.BorderColorHover;
            }
            else if (!this.Enabled)
            {
                foreColor = this.ForeColor;
                thumbBordColor = this.BorderColorDisabled;
            }
            else
            {
                foreColor = this.ForeColor;
                thumbBordColor = this.BorderColor;
            }

            // The text uses ForeColor when checked and ForeColorOff when not; when disabled it is
            // moved halfway toward gray.
            foreColor = this.Checked ? this.ForeColor : this.ForeColorOff;
            if (!this.Enabled) foreColor = Desaturate(50, foreColor, 100);

            using (Pen pen = new Pen(thumbBordColor))
            {
                // Width and height are reduced by 1 because DrawRectangle covers one pixel beyond
                // the given width and height.
                Rectangle rectTB = new Rectangle(minWidth, 0, width - minWidth - textWidth - 1, thumbHeight - 1);
                e.Graphics.DrawRectangle(pen, rectTB);
            }

            // Track fill: OnColor when checked, OffColor when not, moved halfway toward gray when
            // disabled; inset 2 pixels inside the border.
            Color statusbackColor = this.Checked ? this.OnColor : this.offColor;
            if (!this.Enabled) statusbackColor = Desaturate(50, statusbackColor, 100);
            using (SolidBrush brush = new SolidBrush(statusbackColor))
            {
                Rectangle thumbStatusRect = new Rectangle(minWidth + 2, 2, width - textWidth - minWidth - 4, thumbHeight - 4);
                e.Graphics.FillRectangle(brush, thumbStatusRect);
            }

            using (SolidBrush brush = new SolidBrush(this.BackColor))
            {
                // Paints a BackColor strip one pixel wider than the thumb where the thumb goes,
                // clearing the track under it and leaving a one-pixel gap between the thumb and
                // the fill.
                int minThumbPos = (this.Checked ? (width - thumbWidth - 1) - textWidth : minWidth);
                Rectangle rect = new Rectangle(minThumbPos, 0, thumbWidth + 1, thumbHeight);
                e.Graphics.FillRectangle(brush, rect);
            }

            using (SolidBrush brush = new SolidBrush(thumbBordColor))
            {
                // The thumb sits at the right end of the track when checked and at the left end
                // (minWidth) when not.
                int thumbPos = (this.Checked ? width - thumbWidth - textWidth : minWidth);
                Rectangle rect = new Rectangle(thumbPos, 0, thumbWidth, thumbHeight);
                e.Graphics.FillRectangle(brush, rect);
            }

            if (this.DisplayStatus != DisplayStatusType.None)
            {
                // The default rectangle serves Left, the strip from 0 to minWidth; Right starts at
                // the end of the track.
                Rectangle textRect = new Rectangle(0, 2, minWidth, thumbHeight - 4);
                if (this.DisplayStatus == DisplayStatusType.Right)
                {
                    textRect = new Rectangle(width - textWidth, 2, width, thumbHeight - 4);
                }
                else if (this.DisplayStatus == DisplayStatusType.Inside)
                {
                    // Inside text goes on the side away from the thumb: from x=2 when checked
                    // (thumb on the right), otherwise just after the thumb.
                    textRect = new Rectangle(this.Checked ? 2 : thumbWidth + 2, 2, width - 4 - thumbWidth, thumbHeight - 4);
                }
                TextRenderer.DrawText(e.Graphics, this.Text, this.Font, textRect, foreColor);
            }

            if (displayFocusRectangle)
            {
                if (isFocused)
                {
                    ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
                }
            }                                                              
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            isFocused = true;
            this.Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            isFocused = false;
            isPressed = false;
            this.Invalidate();
            base.OnLostFocus(e);
        }

        protected override void OnEnter(System.EventArgs e)
        {
            // Focus arriving by any means also sets the hover flag, so the hover border shows
            // while the control is entered; only OnMouseLeave clears it.
            isHovered = true;
            this.Invalidate();
            base.OnEnter(e);
        }

        protected override void OnLeave(System.EventArgs e)
        {
            // Clears focus and pressed state but not hover.
            isFocused = false;
            isPressed = false;
            this.Invalidate();
            base.OnLeave(e);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Space:
                    isPressed = true;
                    this.Invalidate();
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            this.Invalidate();
            base.OnKeyUp(e);
        }

        private bool isHovered;
        protected override void OnMouseEnter(System.EventArgs e)
        {
            isHovered = true;
            this.Invalidate();
            base.OnMouseEnter(e);
        }

        private bool isPressed;
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            switch (e.Button)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    isPressed = true;
                    this.Invalidate();
                    break;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            isPressed = false;
            this.Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            isHovered = false;
            this.Invalidate();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Any exception from the base handler is swallowed, so Invalidate still runs and the
        /// control repaints in its enabled or disabled colors.
        /// </summary>
        protected override void OnEnabledChanged(System.EventArgs e)
        {
            try
            {
                base.OnEnabledChanged(e);

            } catch
            {

            }
           
            this.Invalidate();
        }

        protected override void OnCheckedChanged(System.EventArgs e)
        {
            // The base raises CheckedChanged first; the repaint then moves the thumb and switches
            // the text and fill colors.
            base.OnCheckedChanged(e);
            this.Invalidate();
        }

        private bool isFocused;
        /// <summary>
        /// Example, minimized with text 20x13: width 14+20=34 and height max(base height, 17). The
        /// width ignores proposedSize and the base width; only the base height is kept, and only
        /// when it is larger.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            Size s = base.GetPreferredSize(proposedSize);

            int thumbWidth = DisplayMinimize ? 5 : 10;
            s.Width = (thumbWidth * 2 + 4) + (int)Math.Ceiling(MaximumTextSize.Width);
            s.Height = (int)Math.Ceiling(Math.Max(s.Height, MaximumTextSize.Height + 4));

            return s;
        }

        /// <summary>
        /// Returns the smallest size that holds both, taking each dimension's maximum separately;
        /// the SizeF overload is the one MaximumTextSize uses.
        /// </summary>
        public static System.Drawing.Size UnionSizes(Size a, Size b)
        {
            return new Size
                (Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
        }
        public static System.Drawing.SizeF UnionSizes(SizeF a, SizeF b)
        {
            return new SizeF
                (Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
        }
        /// <summary>
        /// Starts from the padding size; with compatible rendering it adds 3 pixels of height,
        /// otherwise the non-client size that SizeFromClientSize reports for an empty client area.
        /// </summary>
        Size CalcBoxSize()
        {
            Size result = base.Padding.Size;
            if (this.UseCompatibleTextRendering)
                result.Height += 3;
            else
                result += this.SizeFromClientSize(Size.Empty);
            return result;
        }

        /// <summary>
        /// Moves each channel toward a weighted gray by percentValue, scales the result by
        /// luminosityAdjustPercent, clamps it to 0..255 and keeps the alpha. Example, 50 and 100 on
        /// (200,100,0): Avg 120, giving (160,110,60).
        /// </summary>
        public Color Desaturate(int percentValue, Color c, int luminosityAdjustPercent)
        {
            double value = percentValue / 100d;
            double luminosityAdjust = luminosityAdjustPercent / 100d;

            int R, G, B;
            double var_R, var_G, var_B;

            var_R = c.R;
            var_G = c.G;
            var_B = c.B;

            //Using CCIR 601 forumla
            double Avg = var_R * 0.3 + var_G * 0.6 + var_B * 0.1;
            // RGB results = 0 to 255
            R = (int)((c.R + value * (Avg - c.R)) * luminosityAdjust);
            R = R < 0 ? 0 : (R > 255 ? 255 : R);
            G = (int)((c.G + value * (Avg - c.G)) * luminosityAdjust);
            G = G < 0 ? 0 : (G > 255 ? 255 : G);
            B = (int)((c.B + value * (Avg - c.B)) * luminosityAdjust);
            B = B < 0 ? 0 : (B > 255 ? 255 : B);
            return Color.FromArgb(c.A, R, G, B);
        }
    }
}
