using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NJFLib.Controls
{
	/// <summary>
	/// Splitter with a grip in its middle: a click on the grip hides or shows ControlToHide, at
	/// once or step by step (UseAnimations). Outside the grip it splits as usual, while expanded.
	/// </summary>
	public class CollapsibleSplitter : Splitter
	{
		private const int GRIP_LENGTH = 115;

		private Control _controlToHide;
		private VisualStyles _visualStyle = VisualStyles.Mozilla;
		private Border3DStyle _borderStyle3D = Border3DStyle.Flat;
		private bool _useAnimations;
		private int _animationDelay = 20;
		private int _animationStep = 20;
		private bool _expandParentForm;
		private SplitterState _state = SplitterState.Expanded;
		private bool _hot;
		private int _expandedSize;
		private int _parentFormSize;
		private Timer _animationTimer;

		public CollapsibleSplitter()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			_animationTimer = new Timer();
			_animationTimer.Tick += new EventHandler(animationTimer_Tick);
		}

		[DefaultValue(null)]
		public Control ControlToHide
		{
			get { return _controlToHide; }
			set { _controlToHide = value; }
		}

		[DefaultValue(VisualStyles.Mozilla)]
		public VisualStyles VisualStyle
		{
			get { return _visualStyle; }
			set { _visualStyle = value; Invalidate(); }
		}

		[DefaultValue(Border3DStyle.Flat)]
		public Border3DStyle BorderStyle3D
		{
			get { return _borderStyle3D; }
			set { _borderStyle3D = value; Invalidate(); }
		}

		[DefaultValue(false)]
		public bool UseAnimations
		{
			get { return _useAnimations; }
			set { _useAnimations = value; }
		}

		/// <summary>
		/// Milliseconds between two animation steps.
		/// </summary>
		[DefaultValue(20)]
		public int AnimationDelay
		{
			get { return _animationDelay; }
			set { _animationDelay = Math.Max(1, value); }
		}

		/// <summary>
		/// Pixels hidden or shown at each animation step.
		/// </summary>
		[DefaultValue(20)]
		public int AnimationStep
		{
			get { return _animationStep; }
			set { _animationStep = Math.Max(1, value); }
		}

		/// <summary>
		/// The form shrinks by the hidden control's size, and grows back when it is shown.
		/// </summary>
		[DefaultValue(false)]
		public bool ExpandParentForm
		{
			get { return _expandParentForm; }
			set { _expandParentForm = value; }
		}

		[Browsable(false)]
		public SplitterState SplitterState
		{
			get { return _state; }
		}

		[Browsable(false)]
		public bool IsCollapsed
		{
			get { return _controlToHide != null && !_controlToHide.Visible; }
		}

		private bool isHorizontal()
		{
			return Dock == DockStyle.Top || Dock == DockStyle.Bottom;
		}

		private int getSize(Control c)
		{
			return isHorizontal() ? c.Height : c.Width;
		}

		private void setSize(Control c, int size)
		{
			if (isHorizontal())
				c.Height = size;
			else
				c.Width = size;
		}

		private Rectangle getGripRectangle()
		{
			if (isHorizontal())
				return new Rectangle((Width - GRIP_LENGTH) / 2, 0, GRIP_LENGTH, Height);
			return new Rectangle(0, (Height - GRIP_LENGTH) / 2, Width, GRIP_LENGTH);
		}

		/// <summary>
		/// Hides the control when shown, shows it when hidden.
		/// </summary>
		public void ToggleState()
		{
			if (_controlToHide == null || _animationTimer.Enabled)
				return;
			Form form = FindForm();
			bool collapse = _controlToHide.Visible;
			if (collapse)
			{
				_expandedSize = getSize(_controlToHide);
				if (_expandParentForm && form != null)
					_parentFormSize = isHorizontal() ? form.Height : form.Width;
			}
			if (!_useAnimations)
			{
				_controlToHide.Visible = !collapse;
				_state = collapse ? SplitterState.Collapsed : SplitterState.Expanded;
				resizeParentForm(form, collapse);
			}
			else if (collapse)
			{
				_state = SplitterState.Collapsing;
				_animationTimer.Interval = _animationDelay;
				_animationTimer.Start();
			}
			else
			{
				_state = SplitterState.Expanding;
				setSize(_controlToHide, 0);
				_controlToHide.Visible = true;
				resizeParentForm(form, false);
				_animationTimer.Interval = _animationDelay;
				_animationTimer.Start();
			}
			Cursor = collapse ? Cursors.Default : (isHorizontal() ? Cursors.HSplit : Cursors.VSplit);
			Invalidate();
		}

		private void resizeParentForm(Form form, bool collapse)
		{
			if (!_expandParentForm || form == null || _parentFormSize == 0)
				return;
			int size = collapse ? _parentFormSize - _expandedSize : _parentFormSize;
			if (isHorizontal())
				form.Height = size;
			else
				form.Width = size;
		}

		private void animationTimer_Tick(object sender, EventArgs e)
		{
			int size = getSize(_controlToHide);
			if (_state == SplitterState.Collapsing)
			{
				if (size - _animationStep <= 0)
				{
					_animationTimer.Stop();
					_controlToHide.Visible = false;
					setSize(_controlToHide, _expandedSize);
					_state = SplitterState.Collapsed;
					resizeParentForm(FindForm(), true);
				}
				else
				{
					setSize(_controlToHide, size - _animationStep);
				}
			}
			else if (_state == SplitterState.Expanding)
			{
				if (size + _animationStep >= _expandedSize)
				{
					_animationTimer.Stop();
					setSize(_controlToHide, _expandedSize);
					_state = SplitterState.Expanded;
				}
				else
				{
					setSize(_controlToHide, size + _animationStep);
				}
			}
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The grip toggles; elsewhere the splitter only moves while the control is shown.
			if (_controlToHide != null && getGripRectangle().Contains(e.Location))
			{
				ToggleState();
				return;
			}
			if (!IsCollapsed)
				base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			bool hot = _controlToHide != null && getGripRectangle().Contains(e.Location);
			if (hot != _hot)
			{
				_hot = hot;
				Invalidate();
			}
			if (hot || IsCollapsed)
				Cursor = Cursors.Hand;
			else
				Cursor = isHorizontal() ? Cursors.HSplit : Cursors.VSplit;
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			_hot = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			ControlPaint.DrawBorder3D(g, ClientRectangle, _borderStyle3D);
			if (_controlToHide == null)
				return;
			Rectangle grip = getGripRectangle();
			bool horizontal = isHorizontal();
			if (_hot)
			{
				using (Brush b = new SolidBrush(SystemColors.ControlLight))
					g.FillRectangle(b, grip);
			}
			drawArrows(g, grip, horizontal);
			drawGrip(g, grip, horizontal);
		}

		/// <summary>
		/// Small triangles at both ends of the grip, pointing where the control goes on a click.
		/// </summary>
		private void drawArrows(Graphics g, Rectangle grip, bool horizontal)
		{
			// pointing towards the control when it is shown (it collapses), away when hidden
			bool towardsStart = (Dock == DockStyle.Top || Dock == DockStyle.Left) != IsCollapsed;
			int c = horizontal ? grip.Top + grip.Height / 2 : grip.Left + grip.Width / 2;
			foreach (int p in new int[] { horizontal ? grip.Left + 6 : grip.Top + 6, horizontal ? grip.Right - 9 : grip.Bottom - 9 })
			{
				Point[] tri;
				if (horizontal)
					tri = towardsStart
						? new Point[] { new Point(p, c + 2), new Point(p + 3, c - 1), new Point(p + 6, c + 2) }
						: new Point[] { new Point(p, c - 1), new Point(p + 3, c + 2), new Point(p + 6, c - 1) };
				else
					tri = towardsStart
						? new Point[] { new Point(c + 2, p), new Point(c - 1, p + 3), new Point(c + 2, p + 6) }
						: new Point[] { new Point(c - 1, p), new Point(c + 2, p + 3), new Point(c - 1, p + 6) };
				g.FillPolygon(SystemBrushes.ControlDarkDark, tri);
			}
		}

		private void drawGrip(Graphics g, Rectangle grip, bool horizontal)
		{
			int start = (horizontal ? grip.Left : grip.Top) + 15;
			int end = (horizontal ? grip.Right : grip.Bottom) - 15;
			int mid = horizontal ? grip.Top + grip.Height / 2 : grip.Left + grip.Width / 2;
			switch (_visualStyle)
			{
				case VisualStyles.Mozilla:
					for (int p = start; p < end; p += 3)
						drawDot(g, horizontal, p, mid - 1, SystemBrushes.ControlDark, 2);
					break;
				case VisualStyles.XP:
					for (int p = start; p < end; p += 5)
					{
						drawDot(g, horizontal, p + 1, mid, SystemBrushes.ControlLightLight, 2);
						drawDot(g, horizontal, p, mid - 1, SystemBrushes.ControlDark, 2);
					}
					break;
				case VisualStyles.Win9x:
					using (Pen light = new Pen(SystemColors.ControlLightLight), dark = new Pen(SystemColors.ControlDark))
					{
						drawLine(g, horizontal, start, end, mid - 1, light);
						drawLine(g, horizontal, start, end, mid + 1, dark);
					}
					break;
				case VisualStyles.DoubleDots:
					for (int p = start; p < end; p += 3)
					{
						drawDot(g, horizontal, p, mid - 2, SystemBrushes.ControlDark, 1);
						drawDot(g, horizontal, p, mid + 1, SystemBrushes.ControlDark, 1);
					}
					break;
				case VisualStyles.Lines:
					using (Pen dark = new Pen(SystemColors.ControlDark))
					{
						for (int p = start; p < end; p += 3)
						{
							if (horizontal)
								g.DrawLine(dark, p, mid - 2, p, mid + 2);
							else
								g.DrawLine(dark, mid - 2, p, mid + 2, p);
						}
					}
					break;
			}
		}

		private static void drawDot(Graphics g, bool horizontal, int along, int across, Brush brush, int size)
		{
			if (horizontal)
				g.FillRectangle(brush, along, across, size, size);
			else
				g.FillRectangle(brush, across, along, size, size);
		}

		private static void drawLine(Graphics g, bool horizontal, int start, int end, int across, Pen pen)
		{
			if (horizontal)
				g.DrawLine(pen, start, across, end, across);
			else
				g.DrawLine(pen, across, start, across, end);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_animationTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
