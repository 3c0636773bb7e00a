/*
 * Shows a progress box for a running action: its buttons send abort and retry requests to the
 * controller given to setController, while callers on any thread push progress, messages, state
 * and activity text, and most setters re-post themselves to the UI thread before touching
 * controls. setState drives the layout: waiting states reset bars and buttons, Finished shows
 * completion and may hide the box, and error states turn the message red. Activity text builds up
 * in a buffer whose last non-blank line fills a label. Clearing archives the buffer, and a side
 * panel pages through the live and archived texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view {

	public partial class VSimpleWaitingBox : Form, IVSimpleWaitingBox {
		
		/// <summary>
		/// Receives abort and retry requests from the buttons; it must be set before either button
		/// is clicked.
		/// </summary>
		private ICSimpleWaitingBox _controller = null;
		private object _showLock = new object();
		private bool _closeOnFinished = false;
		private Exception _lastException = null;
		/// <summary>
		/// Kept so that _picture_Click can use the state's name as the caption of the error
		/// details.
		/// </summary>
		private ActionState _lastState;
		private bool _oldVisible = false;
		private Thread _threadImgActivity = null;
		/// <summary>
		/// Tick count of the last activity flash; 0 means the image is off and the background
		/// thread has nothing to reset.
		/// </summary>
		private int _lastActivity = 0;
		protected StringBuilder _activityText = new StringBuilder();
		protected string _activityTextLine = string.Empty;
		/// <summary>
		/// Archived activity texts, oldest first, capped at 15 entries.
		/// </summary>
		private List<string> _oldActivities = new List<string>();
		/// <summary>
		/// -1 means the side panel shows the live buffer; 0 and up select an entry in
		/// _oldActivities.
		/// </summary>
		private int _oldActivitiesIndex = -1;
		
		public VSimpleWaitingBox() {
			InitializeComponent();
			
			// Gives the localizer its resources after InitializeComponent, where the designer set
			// them to null.
			localizer1.ResourceManager = TranslationManager.Default;

			ViewServices.getMainForm().AddOwnedForm(this);
			
			// The activity thread starts only at run time, not when the form is opened in the
			// designer; as a background thread it does not keep the process alive.
			if (LicenseManager.UsageMode != LicenseUsageMode.Designtime) {
				if (_threadImgActivity == null || !_threadImgActivity.IsAlive) {
					Thread monitorThread = new Thread(imgActivityThread);
					monitorThread.Name = "VSimpleWaitingBox image activity";
					monitorThread.IsBackground = true;
					monitorThread.Start();
					_threadImgActivity = monitorThread;
				}
			}
		}
		
		/// <summary>
		/// From a worker thread only showNonModal runs (posted if async, otherwise waited for), so
		/// the modal part below is reached only on the UI thread.
		/// </summary>
		public void VShow(bool async) {
			if (ViewServices.getMainForm().InvokeRequired) {
				if (async)
					ViewServices.getMainForm().BeginInvoke((com.zalrenex.Act<bool>)showNonModal, async);
				else
					ViewServices.getMainForm().Invoke((com.zalrenex.Act<bool>)showNonModal, async);
				return;
			}
			
			showNonModal(async);
			if (async)
				return;
			
			// ShowDialog throws on a form that is already visible, so the box shown just above is
			// hidden first.
			if (Visible)
				Hide();

			ShowDialog(ViewServices.getMainForm());
		}
		
		private void showNonModal(bool async) {
			lock (_showLock) {
				// Shown again, a box already open comes to the front: without a window manager (X)
				// an owned window is not kept above its owner, and the main window covered it.
				if (Visible) {
					BringToFront();
					return;
				}
				
				// Returns quietly for a box that is not created yet or already disposed, instead
				// of showing it.
				if (!Created || IsDisposed)
					return;
				
				if (IsHandleCreated)
					Visible = true;
				else
					Visible = true;
				
				Owner = ViewServices.getMainForm();
				BringToFront();
			}
		}
		
		public void setProgress(int Progress, int stepProgress, string stepName) {
			// Skips the update when neither bar would change; a negative Progress never counts as
			// unchanged, so it always goes on to be clamped.
			if (Progress == _pgProgress.Value && Progress >= 0 && stepProgress == _pgStep.Value)
				return;
			
			if (ViewServices.getMainForm().InvokeRequired) {
				if (!Created || IsDisposed)
					return;
				
				ViewServices.getMainForm().BeginInvoke((com.zalrenex.Act<int, int, string>)setProgress, Progress, stepProgress, stepName);
				return;
			}
			
			// Values are clamped to each bar's range, which the designer leaves at the ProgressBar
			// defaults: 150 becomes 100 and -5 becomes 0.
			if (Progress > _pgProgress.Maximum)
				Progress = _pgProgress.Maximum;
			if (Progress < _pgProgress.Minimum)
				Progress = _pgProgress.Minimum;
			
			if (stepProgress > _pgStep.Maximum)
				stepProgress = _pgStep.Maximum;
			if (stepProgress < _pgStep.Minimum)
				stepProgress = _pgStep.Minimum;
			
			_pgProgress.Value = Progress;
			_pgProgress.Invalidate();
			
			_pgStep.Value = stepProgress;
			_pgStep.Invalidate();
			
			// A null stepName keeps the current step label.
			if (stepName != _lblStep.Text && stepName != null) {
				_lblStep.Text = stepName;
				_lblStep.Invalidate();
			}
		}
		
		public void setMessage(string Message) {
			if (InvokeRequired) {
				if (!Created || IsDisposed)
					return;
				
				BeginInvoke((com.zalrenex.Act<string>)setMessage, Message);
				return;
			}
			
			_lblMessage.Text = Message;
			_lblMessage.Invalidate();
		}
		
		public void setErrorDetails(Exception ex) {
			_lastException = ex;
		}
		
		public void setState(ActionState state) {
			// Stored before marshalling, so the value is already recorded if the call returns
			// early because the box is disposed.
			_lastState = state;
			
			if (ViewServices.getMainForm().InvokeRequired) {
				if (IsDisposed)
					return;
				
				// Invoke waits for the UI thread, so the layout change is done before setState
				// returns to its caller.
				ViewServices.getMainForm().Invoke((com.zalrenex.Act<ActionState>)setState, state);
				return;
			}
			
			try
			{
				switch (state)
				{
					case ActionState.Waiting:
					case ActionState.Connecting:
						setProgress(0,0, string.Empty);
						
						setPictureVisible(false);
		
						// Clearing the timestamp first lets setImage below switch the image off at
						// once.
						_lastActivity = 0;
						setImage(_imgActivity, false);
		
						clearActivityText();
						
						setViewError(false);
				
						setButtonVisible(_btnCancel, true);
						_btnCancel.Enabled = true;
		
						lock (_showLock) {
							Visible = true;
						}
						break;
		
					case ActionState.Finished:
						// Finished fills both bars directly, bypassing setProgress.
						_pgStep.Value = _pgProgress.Value = 100;

						setViewError(false);
						_picture.Image = Properties.Resources.ege;
						setPictureVisible(true);

						setButtonVisible(_btnClose, true);
						
						// With close-on-finished the box hides itself; otherwise it stays visible
						// with Close in place of Cancel.
						if (_closeOnFinished) {
							lock (_showLock) {
								Hide();
							}
						} else {
							lock (_showLock) {
								Visible = true;
							}
						}
						break;

					case ActionState.TimedOut:
					case ActionState.ErrorOccured:
					case ActionState.Aborted:
					case ActionState.ComErrorOccured:
						setViewError(true);
						setButtonVisible(_btnClose, true);
						
						lock (_showLock) {
							Visible = true;
						}
						break;

					default:
						setPictureVisible(false);
						setViewError(false);
						break;
				}

			}catch{}
			
			Invalidate();
		}
		
		private void setViewError(bool enable) {
			if (InvokeRequired) {
				if (IsDisposed)
					return;
				
				BeginInvoke((com.zalrenex.Act<bool>)setViewError, enable);
				return;
			}
			
			bool err = enable;
			// The Firebrick colour set here is also what _picture_Click checks to decide whether
			// error details can be shown.
			if (err) {
				_picture.Image = Properties.Resources.egf;
				setPictureVisible(true);

				_lblMessage.ForeColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Firebrick);
			} else {
				_lblMessage.ForeColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText);
			}
			
			_lblMessage.Invalidate();
		}
		
		private void setPictureVisible(bool visible) {
			if (InvokeRequired) {
				if (!Created || IsDisposed)
					return;
				
				BeginInvoke((com.zalrenex.Act<bool>)setPictureVisible, visible);
				return;
			}
			
			_picture.Visible = visible;
		}
		
		public void setTitle(string title) {
			if (Text == title)
				return;
			
			if (InvokeRequired) {
				if (!Created || IsDisposed)
					return;
				
				BeginInvoke((com.zalrenex.Act<string>)setTitle, title);
				return;
			}
			
			Text = title;
			Invalidate();
		}
		
		public void setRetryVisible(bool visible) {
			if (InvokeRequired) {
				if (!Created || IsDisposed)
					return;
				
				BeginInvoke((com.zalrenex.Act<bool>)setRetryVisible, visible);
				return;
			}
			
			// Re-enables Retry, which _btnRetry_Click disabled so it cannot be pressed twice.
			_btnRetry.Enabled = true;
			
			setButtonVisible(_btnRetry, visible);
		}
		
		public void setCloseOnFinished(bool close) {
			_closeOnFinished = close;
		}
		
		public void setController(ICSimpleWaitingBox controller) {
			_controller = controller;
		}

		private void _btnClose_Click(object sender, System.EventArgs e) {
			Hide();
			
			// Restores Cancel so the box starts with it if shown again.
			setButtonVisible(_btnCancel, true);
			
			_btnCancel.Enabled = true;
		}
		
		private void _btnRetry_Click(object sender, EventArgs e) {
			_btnRetry.Enabled = false;
			
			_controller.askRetry();
		}

		private void _btnCancel_Click(object sender, System.EventArgs e) {
			_btnCancel.Enabled = false;
			
			_controller.abort();
			
			// Showing Cancel as hidden also makes Close visible, through setButtonVisible.
			setButtonVisible(_btnCancel, false);
		}
		
		private void setButtonVisible(Control button, bool visible)
		{
			if (InvokeRequired) {
				if (!Created || IsDisposed)
					return;
				
				Invoke((com.zalrenex.Act<Control, bool>)setButtonVisible, button, visible);
				return;
			}
			
			try
			{
				// Cancel and Close are always toggled as a pair, one shown and the other hidden:
				// showing Cancel hides Close, hiding Cancel shows Close, and the same holds with
				// the two swapped. Retry is set independently.
				if(button==_btnCancel || button==_btnClose)
				{
					if (!visible && button == _btnCancel || visible && button == _btnClose)
						_btnCancel.Visible = false;
					else
						_btnCancel.Visible = true;
				}
				
				if(button==_btnClose || button==_btnCancel)
				{
					if (!visible && button == _btnClose || visible && button == _btnCancel)
						_btnClose.Visible = false;
					else
						_btnClose.Visible = true;
				}

				if(button==_btnRetry)
				{
					if (!visible)
						_btnRetry.Visible = false;
					else
						_btnRetry.Visible = true;
				}
			}catch{}
		}

		#region Toplevel management

		protected override void OnVisibleChanged(EventArgs e)
		{
            try
            {
                // Updates the top form on each change, and on every call while hidden.
                if (_oldVisible != Visible || !Visible)
                    ViewTopForm(!Visible);
                _oldVisible = Visible;
                // Mono starts the modal loop (wait) of a box shown and hidden before with the box
                // itself disabled (.NET does not), so its Close could not be pressed.
                if (Visible && Modal && !Enabled)
                    Enabled = true;
            }
            catch { }
		}
		
		public void ViewTopForm(bool enable) {
			if (ViewServices.getInstance().getTopForm().InvokeRequired) {
				ViewServices.getInstance().getTopForm().BeginInvoke((com.zalrenex.Act<bool>)ViewTopForm, enable);
				return;
			}
			
			// The top form's state comes from this box's Visible: it is disabled while the box
			// shows, and when re-enabled it is activated and raised.
			ViewServices.getInstance().getTopForm().Enabled = !Visible;
			if (ViewServices.getInstance().getTopForm().Enabled) {
				ViewServices.getInstance().getTopForm().Activate();
				ViewServices.getInstance().getTopForm().BringToFront();
			}
		}

		#endregion
		
		
		#region Debuguage
		
		private void _picture_Click(object sender, System.EventArgs e) {
			// Details are offered only while the message has the error colour set by setViewError.
			if (_lblMessage.ForeColor == System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Firebrick)) {
				string exceptionDetail = string.Empty;
				Exception subEx = _lastException;
				// Walks the InnerException chain, joining each stack trace with a dashed separator
				// line.
				while (subEx != null) {
					exceptionDetail = exceptionDetail + subEx.StackTrace + "\n-----------------------------\n";
					subEx = subEx.InnerException;
				}
				
				MessageBox.Show(_lblMessage.Text + "\n" + (_lastException != null ? _lastException.Message : string.Empty) + "\n\n" + exceptionDetail, _lastState.ToString());
			}
		}
		#endregion

		/// <summary>
		/// Polls every 50 ms; once the ETCU.GE check on _lastActivity plus 200 ticks passes, the
		/// timestamp is cleared and the image switched off.
		/// </summary>
		private void imgActivityThread() {
			while (true) {
				if (_lastActivity != 0) {
					if (ETCU.GE(Environment.TickCount, _lastActivity + 200)) {
						_lastActivity = 0;
						setImage(_imgActivity, false);
					}
				}
				Thread.Sleep(50);
			}
		}

		public void showActivity() {
			setImage(_imgActivity, true);
		}

		public void showDisconnected() {
			if (InvokeRequired) {
				BeginInvoke((com.zalrenex.Act)showDisconnected);
				return;
			}

			_imgActivity.BackColor = System.Drawing.Color.Firebrick;
		}

		public void setImage(PictureBox img, bool on) {
			if (InvokeRequired) {
				BeginInvoke((com.zalrenex.Act<PictureBox, bool>)setImage, img, on);
				return;
			}
			// When the ETCU.LE check against _lastActivity plus 100 passes, only the timestamp is
			// refreshed and the image is left unchanged.
			if (ETCU.LE(Environment.TickCount, _lastActivity + 100)) {
				_lastActivity = Environment.TickCount;
				return;
			}
			if (on)
				_lastActivity = Environment.TickCount;
			if (on)
				img.Image = Properties.Resources.etq;
			else
				img.Image = Properties.Resources.etp;
			img.Update();
		}

		public void clearActivityText() {
			// Only texts longer than 5 characters are archived; once the list exceeds 15, the
			// oldest entry is dropped.
			if (_activityText.Length > 5) {
				_oldActivities.Add(_activityText.ToString());
				if (_oldActivities.Count > 15)
					_oldActivities.RemoveAt(0);
				if (_oldActivitiesIndex > 0)
					_oldActivitiesIndex--;
				setActivityAllText();
			}
			_activityText.Length = 0;
			_activityTextLine = string.Empty;
			updateActivityLabel();
		}

		public void AddActivityText(string text) {
			if (text != null) {
				char[] chars = text.ToCharArray();
				bool hasUnknownChars = false;
				for (int i = 0; i < chars.Length; i++) {
					// Control characters other than CR and LF become '?' before being appended.
					if (char.IsControl(chars[i]) && chars[i] != '\r' && chars[i] != '\n') {
						chars[i] = '?';
						hasUnknownChars = true;
					}
				}
				if (hasUnknownChars)
					text = new string(chars);


				_activityText.Append(text);
			}

			// A null text still refreshes the label from the existing buffer.
			if (_activityText.Length <= 0)
				return;

			string activityTextLine = null;
			int length = _activityText.Length;
			// Scans backwards for the last non-blank line: for "abc\nde\n \n", the line " " is
			// blank, so the result is "de". With no line break, the whole trimmed buffer is used.
			for (int i = _activityText.Length - 1; i >= 0; i--) {
				if (_activityText[i] == '\r' || _activityText[i] == '\n') {
					if (i < length - 1) {
						string sub = _activityText.ToString(i + 1, length - i - 1);
						if (sub.Trim().Length > 0) {
							activityTextLine = sub.Trim();
							break;
						}
					}
					length = i;
				}
			}

			// If the buffer holds only line breaks, activityTextLine stays null and the previous
			// line is kept.
			if (activityTextLine == null && length > 0)
				activityTextLine = _activityText.ToString(0, length).Trim();

			if (activityTextLine != null && !activityTextLine.Equals(_activityTextLine))
				_activityTextLine = activityTextLine;

			updateActivityLabel();
		}
		
		public void updateActivityLabel() {
			if (InvokeRequired) {
				BeginInvoke((com.zalrenex.Act)updateActivityLabel);
				return;
			}
			
			// Clears the Firebrick background set by showDisconnected as soon as new activity is
			// shown.
			if (_imgActivity.BackColor != System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control))
				_imgActivity.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
			
			if (_activityTextLine.Length > 0)
				showActivity();
			
			_lblActivity.Text = _activityTextLine;
		}

		private void _btnActivityAllClose_Click(object sender, EventArgs e) {
			_splActivityAll.Visible = false;
			_pnlAllActivity.Visible = false;
		}

		/// <summary>
		/// Next steps from the live view to the oldest archive and wraps from the newest archive
		/// back to live; with no archives it stays live.
		/// </summary>
		private void _btnActivityNext_Click(object sender, EventArgs e) {
			if (_oldActivitiesIndex >= _oldActivities.Count - 1)
				_oldActivitiesIndex = -1;
			else
				_oldActivitiesIndex++;

			setActivityAllText();
		}

		private void _btnActivityPrevious_Click(object sender, EventArgs e) {
			if (_oldActivities.Count <= 0)
				return;

			// From the live view, Previous jumps to the newest archive; at index 0 it stays put.
			if (_oldActivitiesIndex < 0)
				_oldActivitiesIndex = _oldActivities.Count - 1;
			else if (_oldActivitiesIndex > 0)
				_oldActivitiesIndex--;

			setActivityAllText();
		}

		private void _imgActivity_DoubleClick(object sender, EventArgs e) {
			if (!_splActivityAll.Visible) {
				// Opening the panel widens the form to at least 550 pixels and the panel to at
				// least 300, then shows the live buffer.
				if (this.Width < 550)
					this.Width = 550;
				_splActivityAll.Visible = true;
				_pnlAllActivity.Visible = true;
				if(_pnlAllActivity.Width < 300)
					_pnlAllActivity.Width = 300;
			}
			_oldActivitiesIndex = -1;
			setActivityAllText();
		}
		
		private void setActivityAllText() {
			if (InvokeRequired) {
				BeginInvoke((com.zalrenex.Act)setActivityAllText);
				return;
			}

			if (_oldActivitiesIndex < 0) {
				_btnActivityNext.Enabled = false;
				if (_oldActivitiesIndex == 0)
					_btnActivityPrevious.Enabled = false;
				else if (_oldActivities.Count > 0)
					_btnActivityPrevious.Enabled = true;
			} else {
				if (_oldActivities.Count > 0)
					_btnActivityNext.Enabled = true;
				if (_oldActivitiesIndex == 0)
					_btnActivityPrevious.Enabled = false;
				else if (_oldActivities.Count > 0)
					_btnActivityPrevious.Enabled = true;
			}

			if (_oldActivitiesIndex < 0) {
				string text = _activityText.ToString();
				string txtAll = _txtActivityAll.Text;
				// When the box text is a prefix of the buffer, only the new tail is appended, for
				// example "ab" against "abcd" appends "cd"; otherwise the whole text is replaced.
				if (txtAll != text) {
					bool sayStart = false;
					if (text.Length >= txtAll.Length)
						sayStart = text.StartsWith(txtAll);
					if (sayStart && text.Length > txtAll.Length)
						_txtActivityAll.AppendText(text.Substring(txtAll.Length));
					else
						_txtActivityAll.Text = text;
				}
			} else if (_oldActivitiesIndex < _oldActivities.Count)
				_txtActivityAll.Text = _oldActivities[_oldActivitiesIndex];
		}
	}
}
