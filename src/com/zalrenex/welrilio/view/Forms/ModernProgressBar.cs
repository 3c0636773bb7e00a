/*
 * Custom-paints a progress bar. The whole client area is filled with a dark blue, then a vertical
 * gradient strip is drawn from the left edge, with its width in proportion to Value over Maximum.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace com.zalrenex.welrilio.view.Forms
{
	public class ModernProgressBar : ProgressBar
	{
		public ModernProgressBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color backColor = Color.FromArgb(40, 60, 90);      // синий фон
			Color barColor = Color.FromArgb(100, 200, 255);   // голубая волна
			Rectangle rect = this.ClientRectangle;

			// Рисуем фон
			using (SolidBrush bgBrush = new SolidBrush(backColor))
				e.Graphics.FillRectangle(bgBrush, rect);

			if (Value > 0)
			{
				// The cast to double avoids integer division, which would give 0 for any Value
				// below Maximum. For example, Value 30, Maximum 120 and a 200-pixel client width
				// give 0.25 * 200 = 50 pixels.
				int width = (int)((double)Value / Maximum * rect.Width);
				Rectangle barRect = new Rectangle(rect.X, rect.Y, width, rect.Height);

				// A small ratio can truncate to zero pixels, and in that case no gradient brush is
				// built over an empty rectangle.
				if (width > 0)
					using (LinearGradientBrush brush = new LinearGradientBrush(barRect, barColor, Color.FromArgb(80, 180, 240), LinearGradientMode.Vertical))
						e.Graphics.FillRectangle(brush, barRect);
			}
		}

	}
}
