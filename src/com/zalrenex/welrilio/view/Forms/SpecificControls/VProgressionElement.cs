/*
 * User control that displays one step of a longer operation: a title, a sub-action line, a
 * progress bar, a remaining-time countdown, a state icon and a retry button. setState decides what
 * is visible and which colors apply, and it also starts, resets or freezes the countdown clock.
 * updateProgress and OnTick recompute the remaining time from Environment.TickCount. setState,
 * updateProgress and updateRetryText marshal themselves onto the UI thread with Invoke.
 * setCountDown only stores the duration, so it must be called before the setState call that should
 * display it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Forms.Controls;
using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class VProgressionElement : UserControl
    {
        /// <summary>
        /// inactive is the enum default, so a new control already holds inactive in _state.
        /// </summary>
        public enum State
        {
            inactive,
            running,
            done,
            warn,
            error
        }

        /// <summary>
        /// -1 differs from any remaining time, which is clamped at 0 or above, so the first update
        /// after initCountdown always redraws the label.
        /// </summary>
        protected int _lastCountDownValue = -1;
        private Color _defaultTextColor;
        /// <summary>
        /// Countdown length in seconds. At 0 getCountdown returns empty text, and the countdown
        /// labels are shown only when it exceeds 10.
        /// </summary>
        protected int _countDownTotalSeconds;
        protected int _currentCountDown;
        /// <summary>
        /// TickCount taken when running began. 0 means not started, so the full total is shown. -1
        /// means frozen after done, warn or error, so updates return early.
        /// </summary>
        protected int _countDownStartsAt;
        protected State _state;
        /// <summary>
        /// Raised with the retry button as sender; the button is visible only in the warn and error
        /// states.
        /// </summary>
        public EventHandler<EventArgs> ClickRetry;
        /// <summary>
        /// Static, so every instance shares these colors.
        /// </summary>
        protected static Color _colorInactive = Color.DarkGray;
        protected static Color _colorActive = Color.Black;

        public VProgressionElement()
        {
            InitializeComponent();
            _defaultTextColor = _lblTitle.ForeColor;
            // Applies the inactive look while the total is still 0, so the countdown starts empty
            // and hidden.
            setState(State.inactive);

            _lblCountdownLabel.Text = TranslationManager.Default.t("VProgressionElement_TimeRemaining");
        }

        public void setTitle(string title)
        {
            // Unlike the other mutators this writes directly, so it has to be called on the UI
            // thread.
            _lblTitle.Text = title;
        }

        #region PROGRESS

        /// <param name="progress"> -1 s'il n'est pas utilisé</param>
        public void updateProgress(string subaction, int progress)
        {
            if (InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the call, which does its own countdown
                // update, hence the early return.
                Invoke(new Act<string, int>(updateProgress), subaction, progress);
                return;
            }
            else
            {
                _lblCurrent.Text = subaction;

                // -1 leaves the bar as it is. Other values are clamped to the bar's range because
                // an out-of-range Value throws; with the default 0–100 range, 150 becomes 100 and
                // -5 becomes 0.
                if(progress != -1)
                {
                    if(progress < _pgProgress.Minimum)
                    {
                        progress = _pgProgress.Minimum;
                    }
                    else if (progress > _pgProgress.Maximum)
                    {
                        progress = _pgProgress.Maximum;
                    }

                    _pgProgress.Value = progress;
                }    
            }

            updateCountDown();
        }

        /// <summary>
        /// Initialize start and end values for this countdown.
        /// This function must only be used with OnTick to start and update the countdown, but in timer context of this control.
        /// </summary>
        public void setCountDown(int totalSeconds)
        {
            // Only stores the total; the labels change at the next setState or countdown update.
            _countDownTotalSeconds = totalSeconds;
        }

        protected void initCountdown()
        {
            // Resets to the full total in the not-started state, so updates show the total until
            // running records a start tick.
            _currentCountDown = _countDownTotalSeconds;
            _countDownStartsAt = 0;
            _lastCountDownValue = -1;
        }

        protected string getCountdown(int seconds)
        {
            if(_countDownTotalSeconds == 0)
            {
                return String.Empty;
            }

            // For example, 125 gives minutes 2 and restSeconds 5, so "02:05"; minutes are not
            // wrapped into hours, so 3700 gives "61:40".
            int minutes = seconds / 60;
            int restSeconds = seconds - minutes * 60;
            return String.Format("{0:00}:{1:00}", minutes, restSeconds);
        }

        /// <summary>
        /// This should be a tick function in timer context of this control.
        /// </summary>
        public void OnTick()
        {
            updateCountDown();
        }

        protected void updateCountDown()
        {
            // Whole seconds since the start tick, replaced below when the marker means not started
            // or frozen. With a total of 90 and 75,500 ms elapsed, seconds is 75 and the remaining
            // time is 15, shown as "00:15". Past the end the remaining time stays at 0.
            int seconds = (Math.Abs(Environment.TickCount - _countDownStartsAt)) / 1000;

            if (_countDownStartsAt == 0)
            {
                seconds = 0;
            }
            else if (_countDownStartsAt == -1) return;

            int currentCountDown = _countDownTotalSeconds - seconds;
            _currentCountDown = currentCountDown >= 0 ? currentCountDown : 0;

            if (_currentCountDown != _lastCountDownValue)
            {
                updateCountDownForm();
            }
        }

        protected void updateCountDownForm()
        {
            if (InvokeRequired)
            {
                // Uses a blocking Invoke because updateCountDown may run off the UI thread.
                Invoke(new Act(updateCountDownForm));
            }
            else
            {
                _lblCountdown.Text = getCountdown(_currentCountDown);
            }
        }

        #endregion

        #region STATE DISPLAY

        public State getState()
        {
            return _state;
        }

        public void setState(State state)
        {
            if (InvokeRequired)
            {
                Invoke(new Act<State>(setState), state);
                return;
            }

            Color textColor;
            State previousState = _state;
            _state = state;
            // Each case sets the icon, the text color of all four labels and which parts are
            // visible.
            switch (state)
            {
                case State.inactive:
                    _imgInfo.Image = Resources.dxt;
                    _lblCurrent.ForeColor = _lblTitle.ForeColor = _lblCountdownLabel.ForeColor = _lblCountdown.ForeColor = textColor = _colorInactive;
                    _pgProgress.Visible = _lblCurrent.Visible = false;
                    _pgProgress.Value = 0;
                    _pgProgress.MinimumSize = new Size(0, 10);
                    _lblCurrent.Text = "";
                    _lblCountdown.Text = getCountdown(_countDownTotalSeconds);
                    // Only durations over 10 seconds are shown; the same test appears in the
                    // running, warn and error cases.
                    _lblCountdownLabel.Visible = _lblCountdown.Visible = _countDownTotalSeconds > 10;
                    _btnRetry.Visible = false;
                    // Sets the start marker back to 0, so a later running state starts the clock
                    // fresh.
                    initCountdown();
                    break;
                case State.running:
                    // Comparing the previous state detects entering running, so repeated running calls do
                    // not restart the clock or reset the bar.
                    if (previousState != State.running)
                    {
                        _imgInfo.Image = Resources.dyn;
                        _pgProgress.Value = 0;
                        initCountdown();
                        _countDownStartsAt = Environment.TickCount;
                        _pgProgress.MinimumSize = new Size(0, 10);

                    }
                    _lblCurrent.ForeColor = _lblTitle.ForeColor = _lblCountdownLabel.ForeColor = _lblCountdown.ForeColor = textColor = _colorActive;
                    _pgProgress.Visible = _lblCurrent.Visible = true;
                    _lblCountdownLabel.Visible = _lblCountdown.Visible = _countDownTotalSeconds > 10;
                    _btnRetry.Visible = false;
                    break;
                case State.done:
                    _imgInfo.Image = Resources.ege;
                    _lblCurrent.ForeColor = _lblTitle.ForeColor = _lblCountdownLabel.ForeColor = _lblCountdown.ForeColor = textColor = _colorActive;
                    _pgProgress.Value = 100;
                    _pgProgress.Visible = _lblCurrent.Visible = false;
                    _lblCountdown.Visible = _lblCountdownLabel.Visible = false;
                    // Freezes the countdown; it stays hidden along with the bar.
                    _countDownStartsAt = -1;

                    _btnRetry.Visible = false;
                    break;
                // Warn and error differ only in their icon. Both keep the bar and the sub-action
                // visible in Firebrick, freeze the countdown at the last value shown and reveal
                // the retry button.
                case State.warn:
                    _imgInfo.Image = Resources.dxv;
                    _lblCurrent.ForeColor = _lblTitle.ForeColor = _lblCountdownLabel.ForeColor = _lblCountdown.ForeColor = textColor = Color.FromKnownColor(KnownColor.Firebrick);
                    _pgProgress.Visible = _lblCurrent.Visible = true;
                    _lblCountdownLabel.Visible = _lblCountdown.Visible = _countDownTotalSeconds > 10;
                    _countDownStartsAt = -1;
                    _btnRetry.Visible = true;
                    break;
                case State.error:
                    _imgInfo.Image = Resources.egf;
                    _lblCurrent.ForeColor = _lblTitle.ForeColor = _lblCountdownLabel.ForeColor = _lblCountdown.ForeColor = textColor = Color.FromKnownColor(KnownColor.Firebrick);
                    _pgProgress.Visible = _lblCurrent.Visible = true;
                    _lblCountdownLabel.Visible = _lblCountdown.Visible = _countDownTotalSeconds > 10;
                    _countDownStartsAt = -1;
                    _btnRetry.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Marshals with Invoke and returns the instance for chaining.
        /// </summary>
        public VProgressionElement updateRetryText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Fun<string, VProgressionElement>(updateRetryText), text);
            }
            else
            {
                _btnRetry.Text = text;
            }
            return this;
        }

        #endregion

        private void _btnRetry_Click(object sender, EventArgs e)
        {
            // Nothing happens when no handler is attached.
            if (ClickRetry != null)
            {
                ClickRetry(sender, e);
            }
        }
    }
}
