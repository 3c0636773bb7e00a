/*
 * Adds typed-input behaviour to a wrapped WinForms control for plain text, signed or positive
 * integers and decimals, hour:minute times with or without seconds, and dotted IPv4 addresses. The
 * host control forwards its focus, mouse, key and validating events and its WndProc and
 * PreProcessMessage hooks to the matching methods here. Those methods read and rewrite the text
 * and selection through the helper's Text and Selection properties. Every assignment to Text runs
 * getValidatedString and then getFormatedValue, so TextType decides how the value is normalised.
 * Times, addresses and decimals are split into "parts" at a separator, and arrow keys, Home/End
 * and typed digits act on one part at a time.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// Help the implementation of behavior of the classical textbox based windows component
    /// </summary>
    public class TextBoxHelper
    {
        // Simple variables
        private string _oldValue;
        /// <summary>
        /// Cleared by OnEnter and set by the first mouse-up or by losing focus, so only the first
        /// click after entering can trigger the select-all in OnMouseUp.
        /// </summary>
        private bool _hasBeenSelected;
        /// <summary>
        /// Read by OnEnter and OnMouseUp to decide whether the whole text gets selected when the
        /// control gains focus.
        /// </summary>
        private bool _selectAllOnFocus = true;
        private bool _allowEmpty = true;
        /// <summary>
        /// The control whose Text and selection every member reads and writes; it is set once in
        /// the constructor.
        /// </summary>
        private Control _control;
        private bool _inverseUpDown;
        private TextType _textType;
        private string _formatOnValidating;
        /// <summary>
        /// Composite format built by the FormatOnValidating setter and passed to string.Format in
        /// getFormatedValue.
        /// </summary>
        private string _realFormatOnValidating;
        private bool _useLocalizedFormat;

        /// <summary>
        /// Win32 message ids compared against in WndProc and PreProcessMessage.
        /// </summary>
        public const int WM_KEYDOWN = 0x100;
        public const int WM_PASTE = 0x0302;
        public const int WM_CANUNDO = 0x00C6;
        public const int WM_UNDO = 0x0304;
        public const int WM_UNDOEM = 0x00C7;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control">the control to help</param>
        public TextBoxHelper(Control control) { _control = control; }

        // simple read-only Property #########################################
        public bool ReadOnly { get { return _control is IReadOnly && ((IReadOnly)_control).ReadOnly; } }
        public Control Control { get { return _control; } }
        [Category("Behavior")]
        [Description("Inverse Up and Down")]
        [DefaultValue(false)]
        public bool InverseUpDown { get { return _inverseUpDown; } set { _inverseUpDown = value; } }

        [Category("Behavior")]
        [Description("Select all every time the control is focused")]
        [DefaultValue(true)]
        public bool SelectAllOnFocus { get { return _selectAllOnFocus; } set { _selectAllOnFocus = value; } }


        /// <summary>
        /// Type of element in the Control
        /// Text, Numbers, Date Fields, etc.
        /// </summary>
        [Category("Behavior")]
        [Description("Type of element in the Control")]
        [DefaultValue(TextType.Text)]
        public TextType TextType
        {
            get { return _textType; }
            set 
            { 
                // Only a real change of type triggers revalidation. The current text is validated
                // under the new type and then passes through the Text setter again. If the new
                // validator rejects it with null, the setter leaves the control's text as it was.
                if(_textType != value)
                {
                    _textType = value;
                    Text = getValidatedString(Text);
                }
            }
        }

        /// <summary>
        /// Allow empty elements
        /// </summary>
        [Category("Behavior")]
        [Description("Allow Empty elements")]
        [DefaultValue(TextType.Text)]
        public bool AllowEmpty { get { return _allowEmpty; } set { _allowEmpty = value; } }

        /// <summary>
        /// Format String
        /// see string.Format for more informations
        /// </summary>
        [Category("Behavior")]
        [Description("Format to use after the validation. See the string.Format fonction for description.")]
        [DefaultValue(TextType.Text)]
        public string FormatOnValidating
        {
            get { return _formatOnValidating; }
            // Wraps the plain format into a composite string so it can go straight to
            // string.Format, e.g. "0.00" becomes "{0:0.00}".
            set { _formatOnValidating = value; _realFormatOnValidating = "{0:"+value+"}"; }
        }

        /// <summary>
        /// Use Localized Format
        /// </summary>
        [Category("Behavior")]
        [Description("Use a localized version for the number sepaator")]
        [DefaultValue(TextType.Text)]
        public bool UseLocalizedFormat 
        {
            get { return _useLocalizedFormat; }
            set { _useLocalizedFormat = value; }

        }
        // Standard Text Property ############################################
        public string Text
        {
            get
            {
                return _control.Text;
            }
            set
            {
                
                // Validates first and then applies FormatOnValidating. A null result means a
                // number validator rejected the value, and the control keeps its current text
                // instead of receiving null.
                string val = getFormatedValue(getValidatedString(value));

                if (val == null)
                {
                    return;
                }

                _control.Text = val;
            
            }
        }

        // base value ########################################################
        public int MaxLength
        {
            get {
                // Only a real TextBox has a length limit. Other controls report int.MaxValue, so
                // the overtype checks in OnKeyPress never fire for them, and setting the limit is
                // ignored.
                if (_control is System.Windows.Forms.TextBox)
                {
                    return ((System.Windows.Forms.TextBox)_control).MaxLength; 
                }
                return int.MaxValue;
            }
            set {
                if (_control is System.Windows.Forms.TextBox)
                {
                    ((System.Windows.Forms.TextBox)_control).MaxLength = value;
                }
            }
        }

        public int SelectionLength
        {
            get {
                // Only TextBox and SelectAllUpDown expose a selection. Other controls read 0 and
                // ignore writes, so part selection and overtyping do nothing on them.
                if (_control is System.Windows.Forms.TextBox)
                {
                    return ((System.Windows.Forms.TextBox)_control).SelectionLength; 
                } else if (_control is SelectAllUpDown)
                {
                    return ((SelectAllUpDown)_control).SelectionLength; 
                }
                return 0;
            }
            set {
                if (_control is System.Windows.Forms.TextBox)
                {
                    ((System.Windows.Forms.TextBox)_control).SelectionLength = value;
                } else if (_control is SelectAllUpDown)
                {
                    ((SelectAllUpDown)_control).SelectionLength = value;
                }
            }
        }

        public int SelectionStart
        {
            get {
                if (_control is System.Windows.Forms.TextBox)
                {
                    return ((System.Windows.Forms.TextBox)_control).SelectionStart; 
                } else if (_control is SelectAllUpDown)
                {
                    return ((SelectAllUpDown)_control).SelectionStart; 
                }
                return 0;
            }
            set {
                if (_control is System.Windows.Forms.TextBox)
                {
                    ((System.Windows.Forms.TextBox)_control).SelectionStart = value;
                } else if (_control is SelectAllUpDown)
                {
                    ((SelectAllUpDown)_control).SelectionStart = value;
                }
            }
        }

        public void SelectAll()
        {
            // Uses the same dispatch as the selection properties; other controls are left
            // untouched.
            if (_control is System.Windows.Forms.TextBox)
            {
                ((System.Windows.Forms.TextBox)_control).SelectAll();
            } else if (_control is SelectAllUpDown)
            {
                ((SelectAllUpDown)_control).SelectAll();
            }
        }

        /// <summary>
        /// On enter in a control
        /// </summary>
        public void OnEnter()
        {
            // Snapshot of the text on entry; Escape, WM_CANUNDO and WM_UNDO compare against it and
            // restore it.
            _oldValue = _control.Text;
            if( _selectAllOnFocus )
            {
                SelectAll();
            }
            // Reset so that the first mouse-up after entering may select all again, since a click
            // that focuses the control can move the caret and drop the selection made just above.
            _hasBeenSelected = false;
       
        }

        /// <summary>
        /// Called when leaving the focus
        /// </summary>
        public void OnLostFocus()
        {
            // Setting the flag here blocks the select-all in OnMouseUp until OnEnter clears it
            // again.
            _hasBeenSelected = true;
        }

        /// <summary>
        /// Called when a mouse button is released
        /// </summary>
        /// <param name="mevent">mouse information</param>
        public void OnMouseUp( MouseEventArgs mevent )
        {
            // Selects all only on the first click after entering, and only when that click left no
            // selection, so text the user drag-selected stays selected.
            if ( _selectAllOnFocus && SelectionLength == 0 && !_hasBeenSelected )
            {
                SelectAll();
            }
            _hasBeenSelected = true;
        }

        /// <summary>
        /// Called when a keydown is detected
        /// </summary>
        /// <param name="e">key information</param>
        /// <returns>true if handled</returns>
        public bool OnKeyDown(KeyEventArgs e)
        {
            // In read-only mode Up, Down and Delete are consumed so they cannot spin or clear the
            // value; other keys continue, and the Up/Down branch below stops again for PageUp and
            // PageDown.
            if (ReadOnly)
            {
                if (
                    e.KeyCode == Keys.Up 
                    || e.KeyCode == Keys.Down 
                    || e.KeyCode == Keys.Delete  )
                {
                    return e.Handled = true;
                }
            }
          
            // Part navigation, stepping and special Delete apply only to the structured types;
            // plain text only gets the Escape and Ctrl+A handling at the end.
            if (TextType != TextType.Text)
            {
                if (e.KeyCode == Keys.Delete)
                {
                    // Delete never removes characters from a time or address. With no selection,
                    // the character at the caret is selected, and the delete helpers turn the
                    // selected characters into zeros (or drop them where the part keeps a digit).
                    // The layout is kept and the caret is put back where it was.
                    if (TextType == TextType.IP || isTime())
                    {
                        int selStart = this.SelectionStart;

                        if (this.SelectionLength == 0)
                        {
                            this.SelectionLength = 1;
                        }
                        this.Text = isTime() ? getTimeDeleted() : getIPDeleted();
                        this.SelectionStart = selStart;
                        e.Handled = true;
                        return e.Handled;
                    }
                }
            
                if ((this.getMaxPart() > 1 && e.KeyCode == Keys.Left)
                || (this.getMaxPart() > 0 && e.KeyCode == Keys.Home))
                {
                    int i = this.getPartCount(this.SelectionStart);
                    // if its the Keys.Home is pressed, select the first chunk 
                    if (e.KeyCode == Keys.Home)
                    {
                        // Part 0 minus one is clamped back to 0 by SelectPart, so Home always
                        // selects the first part.
                        i = 0;
                    }
                    SelectPart(i - 1);
                    e.Handled = true;
                }
                else if ((this.getMaxPart() > 1 && e.KeyCode == Keys.Right)
                        || (this.getMaxPart() > 0 && e.KeyCode == Keys.End))
                {
                    int i = this.getPartCount(this.SelectionStart);
                    // if its the Keys.End is pressed, select the last chunk 
                    if (e.KeyCode == Keys.End)
                    {
                        // getMaxPart plus one is clamped by SelectPart, so End selects the last
                        // part.
                        i = this.getMaxPart();
                    }
                    SelectPart(i + 1);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Up
                    || e.KeyCode == Keys.Down
                    || e.KeyCode == Keys.PageDown
                    || e.KeyCode == Keys.PageUp)
                {
                    // These keys are always consumed for structured types, so the control's own
                    // up/down handling never runs on them.
                    e.Handled = true;
                    if (ReadOnly)
                    {
                        return e.Handled;
                    }

                    int partNum = getPartCount(this.SelectionStart);
                    int i = 0;
                    // Step direction: Up adds and Down subtracts unless InverseUpDown flips the
                    // sign.
                    int s = 1;
                    if (_inverseUpDown)
                    {
                        s = -1;
                    }
                    // A part that does not parse as an integer is left unchanged. Otherwise the
                    // part moves by 1 or by 10 and adjustValueAt clamps it. Hours stay in 0–23,
                    // minutes and seconds in 0–59, and IP parts in 0–255. Example: minutes "58"
                    // with PageUp gives 68, which is written as 59.
                    if (int.TryParse(getPartValue(partNum), out i))
                    {
                        if (e.KeyCode == Keys.Up)
                        {
                            i += s;
                        }
                        if (e.KeyCode == Keys.Down)
                        {
                            i -= s;
                        }
                        if (e.KeyCode == Keys.PageUp)
                        {
                            i += s * 10;
                        }
                        if (e.KeyCode == Keys.PageDown)
                        {
                            i -= s * 10;
                        }
                        // The part is replaced in place and reselected, so repeated presses keep
                        // acting on the same part; time parts are padded to two digits by
                        // ChangePartValue.
                        this.Text = this.ChangePartValue(partNum, adjustValueAt(partNum, i).ToString(this.getFormat()));
                        this.SelectPart(partNum);
                    }
                }
            
            }

            // Escape restores the text captured on entry, validated under the current type; the
            // key is not marked as handled.
            if (e.KeyCode == Keys.Escape && _oldValue != null)
            {
                Text = getValidatedString( _oldValue );
            }

            // Ctrl+A selects all for controls that have no such shortcut of their own; the key is
            // not marked as handled.
            if (e.Control && e.KeyCode == Keys.A)
            {
                SelectAll();
            }
            return e.Handled;
        }

        /// <summary>
        /// Called when a keypress is detected
        /// </summary>
        /// <param name="e">key information</param>
        /// <returns>true if handled</returns>
        public bool OnKeyPress(KeyPressEventArgs e)
        {
            // In read-only mode the keystroke is neither consumed nor changed here; whatever
            // Handled already held is returned.
            if (ReadOnly)
            {
                    return e.Handled;
            }
            
            // Each structured type has its own keypress handler; plain text only gets the overtype
            // rule below.
            if (isNumber())
            {
                return OnNumberKeyPress(e);
            } else if (isTime())
            {
                return OnTimeKeyPress(e);
            } else if (isIP())
            {
                return OnIPKeyPress(e);
            }
            else
            {
                // At the length limit with no selection, selecting the character at the caret
                // makes the typed character replace it instead of being refused by MaxLength.
                if (this.Text.Length >= this.MaxLength && this.SelectionLength == 0)
                {
                    SelectionLength = 1;
                }
            }

            // False leaves the character for the control to insert normally.
            return false;
        }

       
        /// <summary>
        /// Called when a keypress is detected for a numeric field
        /// </summary>
        /// <param name="e">key information</param>
        /// <returns>true if handled</returns>
        public bool OnNumberKeyPress(KeyPressEventArgs e)
        {
            // Digits and control characters such as Backspace go to the else branch. Every other
            // character is handled here and swallowed at the end, except a decimal separator that
            // is let through.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar ))
            {
                // the NegativeSign is pressed
                if (e.KeyChar == getNegativeSign() || e.KeyChar == getPositiveSign())
                {
                    // Sign keys change nothing for positive-only types; they fall to the end and
                    // are swallowed.
                    if (!isPositiveNumber())
                    {
                        // Minus on text without a leading minus prepends one and moves the
                        // selection one place right to follow the shifted digits. Example: "42"
                        // with the caret at 1 becomes "-42" with the caret at 2.
                        if (e.KeyChar == getNegativeSign() && ((this.Text.Length == 0 || this.Text[0] != getNegativeSign())))
                        {
                            int selectionStart = this.SelectionStart;
                            int selectionLength = this.SelectionLength;
                            bool selectAll = (selectionLength - selectionStart) == this.Text.Length && this.Text.Length > 0;

                            this.Text = getNegativeSign() + this.Text;

                            this.SelectionStart = selectionStart +1 ;
                            this.SelectionLength = selectionLength;
                        }
                        else if (this.Text.Length > 0 && this.Text[0] == getNegativeSign())
                        {
                            // The text already starts with a minus. A minus with the whole text
                            // selected keeps the sign and selects only the digits. Otherwise
                            // either sign key drops the minus, so minus toggles it while plus only
                            // removes it.
                            int selectionStart = this.SelectionStart;
                            int selectionLength = this.SelectionLength;
                            bool selectAll = (selectionLength - selectionStart) == this.Text.Length ;

                            if (selectAll && e.KeyChar == getNegativeSign())
                            {
                                this.SelectionStart = 1;
                                this.SelectionLength = this.Text.Length - 1;
                            }
                            else
                            {
                                this.Text = this.Text.Substring(1);

                                if (selectAll)
                                {
                                    SelectAll();
                                }
                                else
                                {
                                    // The caret moves left with the text so it stays on the same
                                    // digit; a caret already at 0 is left alone.
                                    if (selectionStart >= 1)
                                        this.SelectionStart = selectionStart - 1;
                                    if (selectionLength > 0)
                                        this.SelectionLength = selectionLength;
                                }
                            }
                        }

                    }
                }
                else if (isNumberSeparator(e.KeyChar) && isDecimal())
                {
                    // A separator is accepted only when the text has none yet, or when the
                    // existing one lies inside the selection that this keystroke will replace.
                    int i = this.Text.IndexOf(this.getNumberSeparator());
                    if (i < 0 || (i >= this.SelectionStart && i < this.SelectionStart + this.SelectionLength))
                    {
                        string beginning = string.Empty;
                        if (this.Text.Length > 0)
                        {
                            beginning = this.Text.Substring(0, this.SelectionStart);
                        }
                        // A separator typed at the very start, or right after a minus, gets a "0"
                        // in front of it, so typing "." before "5" gives "0.5". When the whole
                        // text is selected the text is first reset to "0".
                        if (beginning.Length == 0 || (beginning.Length == 1 && beginning[0] == this.getNegativeSign()))
                        {
                            int s = this.SelectionStart;
                            int l = this.SelectionLength;
                            if (this.Text.Length > 0 && (l - s) == this.Text.Length)
                            {
                                this.Text = "0";
                            }
                            else
                            {
                                this.Text = this.Text.Insert(beginning.Length, "0");
                            }
                            this.SelectionStart = s + 1;
                            this.SelectionLength = l;
                        }
                        // The typed key is rewritten to the active separator, so ',' entered with
                        // the invariant format arrives as '.'. Returning false lets the control
                        // insert it.
                        e.KeyChar = this.getNumberSeparator();
                        return false;
                    }

                }


                // Letters, symbols and rejected signs or separators are consumed so they never
                // reach the text.
                e.Handled = true;
                return true;
            }
            else
            {
                // A digit typed at the length limit overtypes the character at the caret, as for
                // plain text.
                if (this.Text.Length >= this.MaxLength && this.SelectionLength == 0 && char.IsDigit(e.KeyChar))
                {
                    SelectionLength = 1;
                }
            }

            return false;
        }

     
        /// <summary>
        /// Called when a keypress is detected for a IP (Internetprotocol) field
        /// </summary>
        /// <param name="e">key information</param>
        /// <returns>true if handled</returns>
        public bool OnIPKeyPress(KeyPressEventArgs e)
        {
            // Every key is consumed because this method writes the text itself. text is the
            // current address with any selection already cleared by getIPDeleted, or the unchanged
            // text when nothing is selected.
            e.Handled = true;
            int i = this.SelectionStart;
            string text = this.getIPDeleted();
            // Backspace with no selection just steps left over a '0' or a dot, so the four-part
            // shape survives. With a selection, the cleared text is applied and the caret stays.
            if (e.KeyChar == 0x08 && i > 0)
            {
                if ((text[i - 1] == '0' || text[i - 1] == this.getSeparator()) && this.SelectionLength == 0)
                {
                    this.SelectionStart = i - 1;
                } else if (SelectionLength > 0)
                {
                    this.Text = text;
                    this.SelectionLength = 0;
                    this.SelectionStart = i;
                }
                else
                {
                    this.SelectionStart = i - 1;
                    this.SelectionLength = 1;
                    this.Text = getIPDeleted();
                    this.SelectionStart = i - 1;
                }

            }
            else if (e.KeyChar == this.getSeparator())
            {
                // The separator key jumps to and selects the next part; SelectPart keeps it on the
                // last part when already there.
                int partNum = this.getPartCount(this.SelectionStart);
                if (partNum <= this.getMaxPart())
                {
                    this.SelectPart(partNum + 1);
                }
            }
            else if (char.IsDigit(e.KeyChar))
            {
                // Locates the part under the caret and the caret's offset inside it, measured on
                // the cleared text.
                int partNum = this.getPartCount(this.SelectionStart, this.getSeparator(), text);
                int selectPos = this.SelectionStart - this.getPartIndex(partNum, text);
                string partValue = this.getPartValue(partNum, text);

                // A part is full when it has three digits, or two starting above '2', because any
                // further digit would exceed 255. With the caret at its end, typing moves on to
                // the start of the next part.
                if (partValue.Length == 3 || (partValue.Length == 2 && partValue[0] > '2'))
                {
                    if (selectPos == partValue.Length)
                    {
                        partNum++;
                        selectPos = 0;
                        partValue = this.getPartValue(partNum, text);
                    }
                }

                // A lone "0" is replaced, not extended, so typing 7 into "0" gives "7" rather than
                // "07"; the caret lands after the new digit.
                if (partValue.Length == 1 && partValue[0] == '0')
                {
                    // It is not necessary to fill "0" alone. It is already the value
                    this.Text = this.ChangePartValue(partNum, (e.KeyChar - '0').ToString(this.getFormat()));
                    this.SelectionLength = 0;
                    this.SelectionStart = this.getPartIndex(partNum) + 1;
                }
                else
                {
                    // First attempt: insert the digit at the caret. Example: part "12" with the
                    // caret at 1 and the key 5 gives "152". This is accepted when it has at most
                    // three digits and adjustValueAt leaves it unchanged, i.e. it is at most 255.
                    string half = partValue.Substring(0, selectPos) + e.KeyChar.ToString();
                    if (partValue.Length > selectPos)
                    {
                        half += partValue.Substring(selectPos, partValue.Length - selectPos);
                    }

                    int val = -1;
                    if (half.Length <= 3 && int.TryParse(half, out val))
                    {
                        if (adjustValueAt(partNum, val) == val)
                        {
                            this.Text = this.ChangePartValue(partNum, half, text);
                            this.SelectionStart = this.getPartIndex(partNum) + selectPos + 1;
                        }
                        else
                        {
                            // -1 marks the inserted form as rejected so the overwrite attempt
                            // below runs.
                            val = -1;
                        }
                    }
                    else
                    {
                        val = -1;
                    }

                    // Second attempt: overwrite the digit at the caret instead of inserting.
                    // Example: part "25" with the caret at 1 and the key 9 fails as "295" but
                    // succeeds as "29". If this also fails, the text is unchanged.
                    if (val < 0)
                    {
                        half = partValue.Substring(0, selectPos) + e.KeyChar.ToString();
                        if (partValue.Length > selectPos + 1)
                        {
                            half += partValue.Substring(selectPos + 1, partValue.Length - (selectPos + 1));
                        }

                        if (int.TryParse(half, out val))
                        {
                            if (adjustValueAt(partNum, val) == val)
                            {
                                this.Text = this.ChangePartValue(partNum, half, text);
                                this.SelectionStart = this.getPartIndex(partNum) + selectPos + 1;
                            }
                        }
                    }

                    // Auto-advance: when the caret ends up after the last digit and one more digit
                    // would surely exceed 255, the next part is selected. Example: after "26", 260
                    // is out of range, so the caret jumps on.
                    if (val > 0 && selectPos + 1 == half.Length && adjustValueAt(partNum, val * 10) != (val * 10))
                    {
                        this.SelectPart(partNum + 1);
                    }
                }
            }




            return true;
        }

        /// <summary>
        /// Called when a keypress is detected for a field
        /// </summary>
        /// <param name="e">key information</param>
        /// <returns>true if handled</returns>
        public bool OnTimeKeyPress(KeyPressEventArgs e)
        {
            // Positions assume the fixed layout HH:MM or HH:MM:SS, with hours at 0–1, a colon at
            // 2, minutes at 3–4, a colon at 5 and seconds at 6–7. text is the current value padded
            // to that length, with selected digits zeroed. Each assignment to Text goes through
            // the validating setter, so a result that getValidatedTime rejects becomes the default
            // time.
            int i = this.SelectionStart;
            string text = this.getTimeDeleted();

            e.Handled = true;

            if (e.KeyChar == 0x08 && i > 0)
            {
                
                // Backspace with no selection just steps left over a '0' or a colon. Otherwise the
                // padded, zeroed text is written back and the caret stays; with nothing selected
                // this only pads the text.
                if ((text[i - 1] == '0' || text[i - 1] == this.getTimeSeparator()) && this.SelectionLength == 0)
                {
                    this.SelectionStart = i - 1;
                }
                else
                {
                    this.Text = text;
                    this.SelectionLength = 0;
                    this.SelectionStart = i;
                }

            }
            else if (e.KeyChar == this.getSeparator())
            {

                // The separator key (a colon for time) selects the two digits after the next colon
                // at or after the caret. With no colon ahead, it selects the last two characters.
                int colon = text.IndexOf(':', i);
                if (colon > 0)
                {
                    this.SelectionStart = colon + 1;
                }
                else
                {
                    this.SelectionStart = this.Text.Length - 2;
                }
                this.SelectionLength = 2;

            }
            else if (char.IsDigit(e.KeyChar))
            {
                // At the first hour digit, a digit above 2 can only be a one-digit hour. It is
                // written as "0d" and the minutes are selected; example: 7 gives "07".
                if (i == 0)
                {
                    if (e.KeyChar > '2')
                    {
                        this.Text = '0' + e.KeyChar.ToString() + text.Substring(2);
                        this.SelectionStart = 3;
                        this.SelectionLength = 2;
                    }
                    else
                    {
                        // Otherwise the digit becomes the tens of the hour, and the units digit is
                        // reset to 0 when it is 3 or more. Example: 2 typed over "19:30" gives
                        // "20:30". The units digit is then selected.
                        if (text[1] < '3')
                            this.Text = e.KeyChar + text.Substring(1);
                        else
                            this.Text = e.KeyChar + "0" + text.Substring(2);

                        this.SelectionStart = 1;
                        this.SelectionLength = 1;
                    }
                }
                else if (i == 1)
                {
                    // At the second hour digit, a tens digit of 2 with a digit above 3 would pass
                    // 23. The hour becomes "02" and the typed digit is written as the first minute
                    // digit.
                    if (text[0] == '2' && e.KeyChar > '3')
                    {
                        this.Text = "02:" + e.KeyChar.ToString() + text.Substring(4);
                        this.SelectionStart = 4;
                        this.SelectionLength = 1;
                    }
                    else
                    {
                        // Otherwise the digit completes the hour and the minutes are selected.
                        this.Text = text[0] + e.KeyChar.ToString() + text.Substring(2);
                        this.SelectionStart = 3;
                        this.SelectionLength = 2;
                    }
                }
                else if (i == 2 || i == 3 || (i == 5 && text.Length > i) || i == 6)
                {
                    // The caret at a colon is moved onto the digit after it, so the digit goes
                    // into the tens place of minutes or seconds.
                    if (i == 2 || i == 5)
                    {
                        i++;
                    }
                    // Tens above 5 are impossible for 0–59, so the digit is written as "0d" and
                    // the following part is selected. Example: 8 at position 3 of "12:34" gives
                    // "12:08".
                    if (e.KeyChar > '5')
                    {
                        if (text.Length > i + 3)
                            this.Text = text.Substring(0, i) + "0" + e.KeyChar + text.Substring(i + 2);
                        else
                            this.Text = text.Substring(0, i) + "0" + e.KeyChar;

                        this.SelectionStart = i + 3;
                        if (Text.Length > i)
                            this.SelectionLength = 2;

                    }
                    else
                    {
                        // A valid tens digit replaces the character in place, and the units digit
                        // after it is selected.
                        this.Text = text.Substring(0, i) + e.KeyChar.ToString() + text.Substring(i + 1);
                        this.SelectionStart = i + 1;
                        this.SelectionLength = 1;
                    }
                }
                else if (i == 4 || i == 7 || i == 5 || i == 8)
                {
                    // The caret on a units digit (4 or 7) is moved one place right. Positions 5
                    // and 8 are the end of the minutes or seconds.
                    if (i == 4 || i == 7)
                        i++;
                    // With text still to follow, the digit replaces the units digit, and the two
                    // characters after the next colon are selected. At the end of the text, the
                    // digit is appended at the caret instead.
                    if (Text.Length > i)
                    {
                        this.Text = text.Substring(0, i - 1) + e.KeyChar + text.Substring(i);
                        this.SelectionStart = i + 1;
                        this.SelectionLength = 2;
                    }
                    else
                    {
                        this.Text = text.Substring(0, this.SelectionStart) + e.KeyChar.ToString();
                        this.SelectionStart = i;
                        this.SelectionLength = 0;
                    }
                }
            }




            return true;
        }

        /// <summary>
        /// Returns true for the messages it has dealt with; setting Msg to 0 blanks a message so
        /// its original meaning is no longer carried.
        /// </summary>
        public bool WndProc(ref Message m)
        {
            // Paste is refused in read-only mode. Plain text is never checked here and returns
            // false.
            if( m.Msg == WM_PASTE )
            {
                if (ReadOnly)
                {
                    m.Msg = 0;
                    return true;
                }

                // The pasted text is spliced into the current text in place of the selection. If
                // that result fits and validates unchanged, false is returned and the message is
                // left as it is.
                if (System.Windows.Forms.Clipboard.ContainsText() && this.TextType != TextType.Text)
                {
                    string newText = Text.Substring(0, SelectionStart)
                        + System.Windows.Forms.Clipboard.GetText()
                        + Text.Substring(SelectionStart + SelectionLength);

                    if (newText.Length > this.MaxLength || getValidatedString(newText) != newText)
                    {
                        m.Msg = 0;
                        newText = System.Windows.Forms.Clipboard.GetText();
                        if (newText.Length > this.MaxLength || getValidatedString(newText) != getDefaultValue())
                        {
                            Text = getValidatedString(newText);
                        }
                        return true;
                    }

                }
            }
            if (m.Msg == WM_CANUNDO)
            {
                if (ReadOnly)
                {
                    m.Msg = 0;
                    return true;
                }

                // Undo is offered only when an entry snapshot exists and the text has changed
                // since; the answer goes back in Result.
                if (_oldValue != null && _oldValue != Text)
                {
                    m.Result = (IntPtr)1;
                }
                else
                {
                    m.Result = (IntPtr)0;
                }

                m.Msg = 0;

                return true;
            }
            if (m.Msg == WM_UNDO || m.Msg == WM_UNDOEM)
            {
                if (ReadOnly)
                {
                    m.Msg = 0;
                    return true;
                }

                // Undo restores the entry snapshot, validated under the current type; only one
                // level of undo exists.
                if (_oldValue != null && _oldValue != Text)
                {
                    Text = getValidatedString(_oldValue);
                }
                m.Msg = 0;

                return true;
            }
            return false;
        }

        public bool PreProcessMessage(ref Message msg)
        {
            if (msg.Msg == WM_KEYDOWN)
            {
                // For WM_KEYDOWN, WParam carries the virtual key code without modifiers, so Ctrl
                // is read from ModifierKeys.
                Keys keyData = (Keys)msg.WParam.ToInt32();

                // Only Ctrl+Z with no other modifier becomes WM_UNDO, which WndProc then handles;
                // in read-only mode the message is blanked instead.
                if (keyData == Keys.Z && Control.ModifierKeys == Keys.Control)
                {
                    msg.Msg = ReadOnly? 0 : WM_UNDO;
                }
                // Delete runs the per-part logic in OnKeyDown directly and the message is blanked,
                // so the control never performs its own delete; read-only only blanks it.
                if ((keyData & Keys.KeyCode) == Keys.Delete)
                {
                    if (!ReadOnly )
                    {
                        OnKeyDown(new KeyEventArgs(keyData));
                    }
                    msg.Msg = 0;
                }

            }
            // Always returns false, whether or not the message was rewritten above.
            return false;
        }

        public void OnValidating(CancelEventArgs e)
        {
            // Normalises typed fields when the control is validated and never sets Cancel.
            // Rejected text, seen as null, becomes the default value, and a changed normalisation
            // is written back.
            if (TextType != TextType.Text)
            {
                string val = getValidatedString(Text);
                // invalid format / echec de validation
                if (val == null)
                {
                    Text = getDefaultValue();
                }
                else if (val != Text)
                {
                    Text = val;
                }

                if (_formatOnValidating != null)
                {
                    // Formatting runs after validation, so it works on the normalised text.
                    Text = getFormatedValue(Text);
                }
            }
        }

        /// <summary>
        /// Called when we need to calc the MaxLenght 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetMaxLenght(int value, string text)
        {
            // A leading minus on a signed number does not count toward the limit, so MaxLength + 1
            // is returned. -1 means no change applies.
            if (isNumber() && !isPositiveNumber() && text.Length > 0 && text[0] == getNegativeSign())
            {
                return MaxLength + 1;
            }

            return -1;
        }

        protected string ChangePartValue(int part, string value)
        {
            return ChangePartValue(part, value, Text);
        }

        /// <summary>
        /// Replaces one part's characters inside text. b is where the part starts and e is where
        /// its separator sits, or text.Length for the last part. Example: "12:34" with part 1 and
        /// "7" gives "12:" + "07" + "", i.e. "12:07".
        /// </summary>
        protected string ChangePartValue(int part, string value, string text)
        {
            if (isTime() && value.Length == 1)
            {
                value = "0" + value;

            }
            // Out-of-range part numbers are clamped to the first or last part.
            if (part < 0)
            {
                part = 0;
            }

            if (part > this.getMaxPart())
            {
                part = this.getMaxPart();
            }

            int b = getPartIndex(part, text);
            int e = getPartIndex(part + 1, text) - 1;

            return text.Substring(0, b) + value + text.Substring(e);
        }

        protected string getPartValue(int part)
        {
            return getPartValue(part, Text);
        }

        protected string getPartValue(int part, string text)
        {
            if (part < 0)
            {
                part = 0;
            }
            if (part > this.getMaxPart())
            {
                part = this.getMaxPart();
            }

            int b = getPartIndex(part, text);
            int e = getPartIndex(part + 1, text) - b - 1;

            return text.Substring(b, e);
        }

        protected int getPartValueAsInt(int part)
        {
            return getPartValueAsInt(part, Text);
        }

        /// <summary>
        /// Text that does not parse counts as 0; the result is then clamped by adjustValueAt.
        /// </summary>
        protected int getPartValueAsInt(int part, string text)
        {
            int val = 0;

            int.TryParse(getPartValue(part, text), out val);

            return adjustValueAt(part, val);
        }

        /// <summary>
        /// Clamps a value to the range of its part. Hours are 0–23, minutes and seconds 0–59, IP
        /// parts 0–255, and numbers are returned unchanged.
        /// </summary>
        protected int adjustValueAt(int part, int val)
        {
            if (isTime())
            {
                if (part == 0)
                {
                    if (val < 0)
                        return 0;
                    if (val > 23)
                        return 23;
                    return val;
                }
                else
                {
                    if (val < 0)
                        return 0;
                    if (val > 59)
                        return 59;
                    return val;
                }

            }
            else if (this.TextType == TextType.IP)
            {
                if (val < 0)
                    return 0;
                if (val > 255)
                    return 255;
                return val;
            }
            return val;
        }

        protected int getMaxPart()
        {
            // Returns the index of the last part, i.e. the number of separators. Time has parts
            // 0–1, time with seconds 0–2, IP 0–3 and decimals 0–1 (integer and fraction). Every
            // other type has only part 0.
            if (this.TextType == TextType.Time)
                return 1;
            else if (this.TextType == TextType.TimeWithSeconds)
                return 2;
            else if (this.TextType == TextType.IP)
                return 3;
            else if (isNumber() && isDecimal())
            {
                return 1;
            }
            else
                return 0;
        }

        protected int getPartIndex(int sepNumber)
        {
            return getPartIndex(sepNumber, getSeparator(), Text);
        }
        protected int getPartIndex(int sepNumber, string text)
        {
            return getPartIndex(sepNumber, getSeparator(), text);
        }

        /// <summary>
        /// Returns where part sepNumber starts, one past its separator. Part 0 starts at 0, and a
        /// part past the last one or a missing separator gives text.Length + 1. Callers subtract 1
        /// from the next part's start to find the end of a part.
        /// </summary>
        protected int getPartIndex(int sepNumber, char sep, string text)
        {

            int count = 1;
            int ind = 0;

            if (sepNumber > this.getMaxPart())
            {
                return text.Length + 1;
            }
            if (sepNumber <= 0)
            {
                return 0;
            }
            ind = text.IndexOf(sep, ind);
            // Walks forward to the sepNumber-th separator; a separator at index 0 stops the walk.
            // Example: "12:34:56" with part 2 finds the colon at 2, then the one at 5, and returns
            // 6.
            for (; ind > 0 && count < sepNumber; ind = text.IndexOf(sep, ind + 1), count++) ;
            if (ind >= 0)
            {
                return ind + 1;
            }
            return text.Length + 1;
        }

        protected int getPartCount(int position)
        {
            return getPartCount(position, getSeparator(), Text);
        }
        protected int getPartCount(int position, string text)
        {
            return getPartCount(position, getSeparator(), text);
        }
        /// <summary>
        /// Counts the separators strictly before position, which gives the index of the part
        /// holding that position. A caret right on a separator belongs to the part before it.
        /// Example: "12:34" gives 0 at position 2 and 1 at position 3.
        /// </summary>
        protected int getPartCount(int position, char sep, string text)
        {
            int count = 0;
            int ind = 0;

            ind = text.IndexOf(sep, ind);
            while (ind > 0 && ind < position)
            {
                ind = text.IndexOf(sep, ind + 1);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Selects the whole of a clamped part; an empty or short text can make the length
        /// negative, so it is floored at 0.
        /// </summary>
        protected void SelectPart(int part)
        {
            if (part < 0)
            {
                part = 0;
            }
            if (part > this.getMaxPart())
            {
                part = this.getMaxPart();
            }

            int b = getPartIndex(part);
            int l = (getPartIndex(part + 1) - b - 1);
            if (l < 0)
            {
                l = 0;
            }
            this.SelectionStart = b;
            this.SelectionLength = l;

        }

        /// <summary>
        /// Dispatches on TextType; plain text passes through unchanged, and the number validator
        /// can return null for rejected input.
        /// </summary>
        public string getValidatedString(string value)
        {
            if (isNumber())
            {
                return getValidatedNumber(value);
            }
            else if (isTime())
            {
                return getValidatedTime(value);
            }
            else if (this.isIP())
            {
                return getValidatedIP(value);
            }
            return value;
        }

        public string getValidatedTime(string value)
        {
            // An empty or null value becomes the default time.
            if (value != null && value.Length > 0)
            {
                // When the value has several chunks split by comma, dot or space, the first chunk
                // holding a colon after its first character is used, so "date 12:30" yields
                // "12:30".
                string[] valsubstr = value.Split(new char[] { ',', '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (valsubstr != null && valsubstr.Length > 1)
                {
                    foreach (string st in valsubstr)
                    {
                        if (st.IndexOf(this.getTimeSeparator()) > 0)
                        {
                            value = st;
                            break;
                        }
                    }
                }

                // Up to three numeric fields are read and each is padded to two digits. The hour
                // accepts 0–24 and the other fields 0–59, and any non-number or out-of-range field
                // returns the default.
                string[] vals = value.Split(new char[] { this.getTimeSeparator(), ':', ',', '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (vals != null && vals.Length > 0)
                {
                    string result = string.Empty;
                    for (int i = 0; i < vals.Length && i < 3; i++)
                    {
                        byte val = 0;
                        if (!byte.TryParse(vals[i], out val))
                        {
                            return getDefaultValue();
                        }

                        if (val > 59 || (i == 0 && val > 24))
                        {
                            return getDefaultValue();
                        }

                        result += string.Format("{0:00}", val);

                        // A colon follows the hour, and also the minutes when seconds are shown.
                        if (i == 0 || (i == 1 && this.TextType == TextType.TimeWithSeconds))
                        {
                            result += ":";
                        }
                    }
                    string test = getDefaultValue();


                    // Missing trailing fields are filled from the default. Example: "7" gives
                    // "07:" plus "00", i.e. "07:00", and "7.5" gives "07:05".
                    if (result.Length < test.Length)
                    {
                        result += test.Substring(result.Length);
                    }
                    return result;
                }
            }
            return getDefaultValue();
        }

        public string getValidatedIP(string value)
        {
            if (value != null && value.Length > 0)
            {
                string[] vals = value.Split(new char[] { this.getSeparator() });

                if (vals != null && vals.Length == 4)
                {
                    string result = string.Empty;
                    for (int i = 0; i < vals.Length; i++)
                    {
                        byte val = 0;
                        if (vals[i] == string.Empty)
                        {
                            val = 0;
                        }
                        else if (!byte.TryParse(vals[i], out val))
                        {
                            return getDefaultValue();
                        }

                        if (val < 0 || val > 255)
                        {
                            return getDefaultValue();
                        }

                        result += val;

                        if (i < 3)
                        {
                            result += ".";
                        }

                    }
                    return result;
                }
            }
            return getDefaultValue();
        }

        public string getPrettyNumber(string value, int decimalPlaces)
        {
            // Empty text is returned as is when empty values are allowed.
            if (value == string.Empty && _allowEmpty)
            {
                return string.Empty;
            }

            double val = 0;

            // Parses the number and pads it to at least decimalPlaces fractional digits. Example:
            // "1.5" with 3 places gives actual = 1, which adds "00" to make "1.500".
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, getFormat(), out val))
            {
                bool negative = (TextType != TextType.PositiveInteger && TextType != TextType.PositiveDecimal && value.Length > 1 && value[0] == getNegativeSign());
                int actual = 0;
                int ind = val.ToString(getFormat()).IndexOf(getSeparator());
                if (isDecimal() && ind >= 0)
                {
                    actual = value.Length - ind - 1;
                }

                if (val < 0)
                {
                    // Positive-only types drop a minus sign rather than rejecting the number.
                    if (TextType == TextType.PositiveInteger || TextType == TextType.PositiveDecimal)
                    {
                        val = -val;
                    }
                }
                if (TextType == TextType.Integer || TextType == TextType.PositiveInteger)
                {
                    // Integer types round with Math.Round, which rounds midpoints to even, e.g.
                    // 2.5 becomes 2.
                    if (Math.Round(val, 0) != val)
                        val = Math.Round(val, 0);
                }
                value = val.ToString(getFormat());

                // Restores a typed minus that printing the value lost.
                if (negative)
                {
                    if (value.Length < 2 || value[0] != getNegativeSign())
                    {
                         value = getNegativeSign() + value;   
                    }
                }

                if (decimalPlaces > actual)
                {
                    actual = (decimalPlaces) - actual;
                }
                else
                {
                    actual = 0;
                }

                if (actual > 0)
                {
                    if (value.IndexOf(getSeparator()) < 0)
                    {
                        value += getSeparator().ToString();
                    }
                    value += new string('0', actual);
                }
              
                return value;
            }
            else
            {

                if (TextType != TextType.PositiveInteger && TextType != TextType.PositiveDecimal && value.Length == 1 && value[0] == getNegativeSign())
                {
                    return value;
                }
            }
            return null;
        }

        public string getValidatedNumber(string value)
        {
            // Empty text is valid when empty values are allowed; otherwise it fails to parse and
            // null is returned.
            if (value == string.Empty && _allowEmpty)
            {
                return string.Empty;
            }

            double val = 0;

            // Parsing and printing through double drops leading zeros and trailing fractional
            // zeros. They are counted first and put back, so the text keeps what the user is
            // typing. Example: "007" parses to 7, prints "7" and is rebuilt as "007".
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, getFormat(), out val))
            {
                bool negative = (TextType != TextType.PositiveInteger && TextType != TextType.PositiveDecimal && value.Length > 1 && value[0] == getNegativeSign());
                int leadingZeros = 0;

                for (int j = 0; j < value.Length; j++)
                {
                    // Leading zeros are counted past whitespace and sign characters, stopping at
                    // the first other character.
                    if (value[j] != '0' && !char.IsWhiteSpace(value, j) && value[j] != getNegativeSign() && value[j] != getPositiveSign())
                    {
                        break;
                    }
                    if (value[j] == '0')
                    {
                        leadingZeros++;
                    }
                }

                int trailingZeros = 0;
                int ind = value.IndexOf(getSeparator());
                // Trailing zeros are counted only after the separator of a decimal type.
                if (isDecimal() && ind >= 0)
                {
                    for (int j = value.Length - 1; j > ind; j--)
                    {
                        if (value[j] != '0' && !char.IsWhiteSpace(value, j))
                        {
                            break;
                        }
                        if (value[j] == '0')
                        {
                            trailingZeros++;
                        }
                    }
                }

                if (val < 0)
                {
                    // Positive-only types drop the minus sign instead of rejecting the number.
                    if (TextType == TextType.PositiveInteger || TextType == TextType.PositiveDecimal)
                    {
                        val = -val;
                    }
                }
                if (TextType == TextType.Integer || TextType == TextType.PositiveInteger)
                {
                    // Integer types round fractional input with Math.Round, which rounds midpoints
                    // to even, e.g. 2.5 becomes 2.
                    if (Math.Round(val, 0) != val)
                        val = Math.Round(val, 0);
                }
                value = val.ToString(getFormat());
                // For magnitudes below 1 the printed value already starts with one zero, so one
                // counted zero is not added again. "0.5" stays "0.5", while "00.5" keeps a single
                // extra zero.
                if (isDecimal() && Math.Abs(val) < 1)
                {
                    leadingZeros--;
                }

                if (leadingZeros > 0)
                {
                    // A zero value is printed as exactly the counted zeros, e.g. "000" stays
                    // "000".
                    if (val == 0)
                    {
                        value = new string('0', leadingZeros);
                    }
                    else if (!char.IsDigit(value[0]))
                    {
                        // When the printed value begins with a sign, the zeros go after it, e.g.
                        // "-05" parses to -5 and is rebuilt as "-05".
                        value = value[0] + new string('0', leadingZeros) + value.Substring(1);
                    }
                    else
                    {
                        value = new string('0', leadingZeros) + value;
                    }
                }
                if (negative)
                {
                    // Restores a typed minus that printing the value lost.
                    if (value.Length < 2 || value[0] != getNegativeSign())
                    {
                        value = getNegativeSign() + value;
                    }
                }

                // Trailing fractional zeros come back, adding the separator if printing removed
                // it. Example: "1.50" prints "1.5" and becomes "1.50" again.
                if (trailingZeros > 0)
                {
                    if (value.IndexOf(getSeparator()) < 0)
                    {
                        value +=  getSeparator().ToString();
                    }
                    value += new string('0', trailingZeros);
                }

                return value;
            }
            else
            {
               
                // A lone minus sign survives so a negative number can be typed; other unparsable
                // text, or null, returns null, which callers treat as invalid.
                if (TextType != TextType.PositiveInteger && TextType != TextType.PositiveDecimal && value != null && value.Length == 1 && value[0] == getNegativeSign())
                {
                    return value;
                }
            }
            return null;
        }

        public string getDefaultValue()
        {
            // Times default to zero hours and minutes, plus seconds when shown.
            if (isTime())
            {
                if (TextType == TextType.TimeWithSeconds)
                {
                    return "00:00:00";
                }
                else
                {
                    return "00:00";
                }

            }
            else if (isNumber() && !_allowEmpty)
            {
                // Numbers default to "0" only when empty values are not allowed; plain text and
                // numbers that may be empty default to an empty string.
                return "0";
            }
            else if (this.TextType == TextType.IP)
            {
                return "0.0.0.0";
            }
            return string.Empty;
        }
        

        /// <summary>
        /// Called when delete is resquested for a ip value
        /// </summary>
        /// <returns>result of the delete command</returns>
        protected string getIPDeleted()
        {
            // With no selection the text is returned unchanged. Otherwise the selected characters
            // other than dots are dropped, but a digit standing alone in its part becomes '0'.
            // Dots are always kept, and the result is validated, so empty parts read as 0.
            int selStart = this.SelectionStart;
            string val = this.Text;
            string def = getDefaultValue();
            if (this.SelectionLength > 0)
            {
                int kept = 0;
                char[] txt = new char[val.Length];
                for (int j = 0; j < val.Length; j++)
                {
                    if (j >= selStart && j < selStart + this.SelectionLength && val[j] != '.')
                    {
                        if ((j <= 0 || val[j - 1] == this.getSeparator()) && (j + 1 >= val.Length || val[j + 1] == this.getSeparator()))
                        {
                            txt[kept++] = '0';
                        }
                    }
                    else
                    {
                        txt[kept++] = val[j];
                    }


                }
                val = this.getValidatedString(new string(txt, 0, kept));
            }
            return val;
        }

        /// <summary>
        /// Called when delete is resquested for a time value
        /// </summary>
        /// <returns>result of the delete command</returns>
        protected string getTimeDeleted()
        {
            int selStart = this.SelectionStart;
            string val = this.Text;
            string def = getDefaultValue();
            // Short text is padded from the default, so positions always match the fixed time
            // layout.
            if (val.Length < def.Length)
            {
                val += def.Substring(val.Length);
            }
            if (this.SelectionLength > 0)
            {

                char[] txt = new char[def.Length];
                for (int j = 0; j < def.Length; j++)
                {
                    // Selected digits become '0' in place while colons stay, so deleting never
                    // shifts the layout. Example: "12:34" with the first two characters selected
                    // becomes "00:34".
                    if (j >= selStart && j < selStart + this.SelectionLength
                        && val[j] != ':' && val[j] != '0'
                        )
                    {
                        txt[j] = '0';
                    }
                    else
                    {
                        txt[j] = val[j];
                    }


                }
                val = new string(txt);
            }
            return val;
        }

        protected char getSeparator()
        {
            // Types without parts return '\0', so separator searches in the part helpers find
            // nothing.
            if (isTime())
                return this.getTimeSeparator();
            else if (this.TextType == TextType.IP)
                return this.getIpSeparator();
            else if (isNumber() && isDecimal())
            {
                return getNumberSeparator();
            }
            else
                return '\0';
        }
        public bool isSeparator(char c)
        {
            if (TextType == TextType.Text)
            {
                return false;
            }
            // Decimal fields accept either ',' or '.' as well as the culture's separator when
            // typed.
            if (isNumber() && isDecimal())
            {
                return isNumberSeparator(c);
            }
           return (c == getSeparator());
        }

        protected char getNumberSeparator()
        {
            // Uses '.' unless localized; then it is the first character of the current culture's
            // decimal separator.
            if (!_useLocalizedFormat)
            {
                return '.';
            }
            return Application.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
        }
        protected char getTimeSeparator() { return ':'; }
        protected char getIpSeparator() { return '.'; }
        protected bool isNumberSeparator(char c) {
            // Accepts ',' and '.' whatever UseLocalizedFormat is set to; OnNumberKeyPress then
            // rewrites the key to the active separator.
            if (c == ',' || c == '.' || c == Application.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
            {
                return true;
            }
            return false;
        }

        protected char getNegativeSign()
        {
            // Uses '-' unless localized; then it is the first character of the current culture's
            // negative sign.
            if (!_useLocalizedFormat)
            {
                return '-';
            }
            return Application.CurrentCulture.NumberFormat.NegativeSign[0];
        }
        protected char getPositiveSign()
        {
            // Uses '+' unless localized; then it is the first character of the current culture's
            // positive sign.
            if (!_useLocalizedFormat)
            {
                return '+';
            }
            return Application.CurrentCulture.NumberFormat.PositiveSign[0];
        }
        public IFormatProvider getFormat()
        {
            // The same provider both parses and prints numbers here, so a value written in one
            // culture reads back in that culture.
            if (!_useLocalizedFormat)
            {
                return System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
            }
            return Application.CurrentCulture.NumberFormat;
        }
      
        public string getFormatedValue(string value)
        {
           
            // A null value (rejected input) passes through so the Text setter can skip the write.
            if (value == null) { 
                return value; 
            }

            // Formatting happens only when FormatOnValidating is set. Example: with "0.00", the
            // text "3.5" becomes "3.50".
            if (this._formatOnValidating != null)
            {

                try
                {
                    // The value is re-parsed and printed with getFormat(), the culture its text is
                    // written in; if parsing or formatting throws, the unformatted text is returned.
                    return string.Format(getFormat(), _realFormatOnValidating, double.Parse(value, getFormat()));
                }catch{}
            }
           
            return value;
        }

        public bool isNumber()
        {
            // Lists the four numeric types; these get the number validator and the digit-only
            // keypress handling.
            return TextType == TextType.PositiveInteger ||
                TextType == TextType.Integer ||
                                  TextType == TextType.PositiveDecimal ||
                                  TextType == TextType.Decimal;
        }

        public bool isPositiveNumber()
        {
            // Only these two types drop a minus sign and ignore sign keys.
            return TextType == TextType.PositiveInteger ||
                                 TextType == TextType.PositiveDecimal;
        }

        public bool isDecimal()
        {
            // Only decimal types accept a separator and keep trailing fractional zeros.
            return TextType == TextType.Decimal ||
                TextType == TextType.PositiveDecimal;
        }

        public bool isTime()
        {
            // Both time types share the fixed-position keypress and delete logic.
            return TextType == TextType.Time ||
                                 TextType == TextType.TimeWithSeconds;
        }

        public bool isIP()
        {
            return TextType == TextType.IP;
        }


    }
}
