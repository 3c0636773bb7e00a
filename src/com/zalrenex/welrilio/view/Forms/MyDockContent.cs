/*
 * Hosts one control in a dockable pane, with closing that can be turned into hiding. The
 * constructor fills the pane with the control and keeps the pane title equal to the control's
 * Text. The protected _doNotClose flag is read when closing and copied into
 * DockHandler.HideOnClose on every dock change. Visibility changes raise a subclass hook on each
 * hidden-to-visible transition and activate the pane. Child controls can ask for a new size
 * through requireSizeChange, which resizes the pane's dock area or auto-hide strip.
 */
using WeifenLuo.WinFormsUI.Docking;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System;
using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
	public class MyDockContent : DockContent, IRequireSizeChangeListener, IControlled
	{
		/// <summary>
		/// When true, a close request hides the pane instead of closing it; copied into
		/// DockHandler.HideOnClose on every dock change.
		/// </summary>
		protected bool _doNotClose;

		/// <summary>
		/// Visibility recorded at the end of the last OnVisibleChanged, so OnRealVisibleChanged
		/// runs only when the pane goes from hidden to visible.
		/// </summary>
		protected bool _wasVisible;

		public MyDockContent()
		{
            Icon = Resources.ett;
		}

        /// <summary>
        /// A null icon falls back to the same resource icon as the parameterless constructor.
        /// </summary>
        public MyDockContent(Control mainControl ,Icon icon)
		{
            Icon =( icon == null ? Resources.ett : icon );
			mainControl.Dock = DockStyle.Fill;
			Controls.Add(mainControl);
			mainControl.TextChanged += mainControl_TextChanged;
			Text = mainControl.Text;
		}

        /// <summary>
        /// Copies the hosted control's new Text into the pane title, so the tab caption follows the
        /// control.
        /// </summary>
        void mainControl_TextChanged(object sender, System.EventArgs e)
        {
            if (sender is Control)
            {
                Text = (sender as Control).Text;
            }
        }

		public virtual DockState DefaultDockState
		{
			get
			{
				return DockState.Document;
			}
		}

		/// <summary>
		/// The hook runs before the base handler.
		/// </summary>
		protected override void OnVisibleChanged(System.EventArgs e)
		{
			if (Visible && !_wasVisible)
			{
				OnRealVisibleChanged();
			}
			base.OnVisibleChanged(e);
			if (Visible)
			{
				// Activation failures while becoming visible are swallowed, so the pane still
				// shows.
				try
				{
					Activate();
				}
				catch
				{
				}
			}
			_wasVisible = Visible;
		}

		/// <summary>
		/// Activating a hidden pane makes it visible again.
		/// </summary>
		protected override void OnActivated(System.EventArgs e)
		{
			base.OnActivated(e);
			if (!Visible)
			{
				Visible = true;
			}
		}

		protected bool getDoNotClose()
		{
			return _doNotClose;
		}

        /// <summary>
        /// Cancels the close and hides the pane instead; a pane docked as a document is also
        /// detached from its dock panel.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (_doNotClose && !Disposing && !DockHandler.HideOnClose)
            {
                e.Cancel = true;
                if (DockHandler != null && DockHandler.VisibleState == DockState.Document)
                {
                    Hide();
                    DockHandler.Hide();
                }
                if (DockPanel != null && DockHandler != null && DockHandler.DockState == DockState.Document)
                {
                    DockPanel = null;
                }

                this.Hide();
            }
            else
            {
                base.OnClosing(e);
            }
        }

		/// <summary>
		/// Re-applies _doNotClose after each dock change, so a later close hides the pane.
		/// </summary>
		protected override void OnDockChanged(System.EventArgs e)
		{
			if (DockHandler != null)
			{
				DockHandler.HideOnClose = _doNotClose;
			}
			base.OnDockChanged(e);
		}

		protected override void OnDockStateChanged(System.EventArgs e)
		{
			if (DockHandler != null)
			{
				DockHandler.HideOnClose = _doNotClose;
			}
			base.OnDockStateChanged(e);
		}

		/// <summary>
		/// Empty hook for subclasses, called on each hidden-to-visible transition.
		/// </summary>
		protected virtual void OnRealVisibleChanged()
		{
		}

        /// <summary>
        /// Sizes the pane to minsize plus a 5-pixel margin on the docked side. For example, docked
        /// at the bottom with minsize.Height 120, DockBottomPortion becomes 125, the client height
        /// becomes 120 and AutoHidePortion becomes 125. Nothing changes when the current size
        /// already matches.
        /// </summary>
        public void requireSizeChange(Control sender, Size minsize)
        {
            if (this.DockState == DockState.DockBottom ||
                this.DockState == DockState.DockBottomAutoHide ||
                this.DockState == DockState.DockTop ||
                this.DockState == DockState.DockTopAutoHide ||
                this.DockState == DockState.Float ||
                this.DockState == DockState.Hidden)
            {
                if (this.Height != minsize.Height)
                {
                    if (this.DockState == DockState.DockBottom ||
                        this.DockState == DockState.DockBottomAutoHide)
                    {
                        this.DockPanel.DockBottomPortion = minsize.Height + 5;
                    }
                    else if (this.DockState == DockState.DockTop ||
                        this.DockState == DockState.DockTopAutoHide)
                    {
                        this.DockPanel.DockTopPortion = minsize.Height + 5;
                    }
                    this.ClientSize = new Size(this.ClientSize.Width, minsize.Height);
                    this.AutoHidePortion = minsize.Height + 5;
                }
            }

            // Float and Hidden fall in both groups, so a floating or hidden pane gets both its
            // height and its width adjusted.
            if (this.DockState == DockState.DockLeft ||
                this.DockState == DockState.DockLeftAutoHide ||
                this.DockState == DockState.DockRight ||
                this.DockState == DockState.DockRightAutoHide ||
                this.DockState == DockState.Float ||
                this.DockState == DockState.Hidden)
            {
                if (this.Width != minsize.Width)
                {
                    if (this.DockState == DockState.DockLeft ||
                        this.DockState == DockState.DockLeftAutoHide)
                    {
                        this.DockPanel.DockLeftPortion = minsize.Width + 5;
                    }
                    else if (this.DockState == DockState.DockRight ||
                        this.DockState == DockState.DockRightAutoHide)
                    {
                        this.DockPanel.DockRightPortion = minsize.Width + 5;
                    }
                    this.ClientSize = new Size(minsize.Width, this.ClientSize.Height);
                    // Unlike the height case, this uses the outer Width after the resize, not the
                    // requested width plus 5.
                    this.AutoHidePortion = this.Width;
                }
            }
        }


        /// <summary>
        /// Returns the controller of the first child if it is IControlled, otherwise that of the
        /// second child if it is. Returns null when there are no children or neither child
        /// qualifies. Every pass of the loop tests the same two children.
        /// </summary>
        public virtual object getIController()
        {
            for (int i = 0; i < this.Controls.Count; i++)
            {
                IControlled c = this.Controls[0] as IControlled;
                if (c != null)
                {
                    return c.getIController();
                }
                else
                {
                    if (Controls.Count > 1)
                    {
                        if (Controls[1] is IControlled)
                        {
                            return ((IControlled)Controls[1]).getIController();
                        }
                    }
                }
                
            }
            return null;
        }
        
    }
}
