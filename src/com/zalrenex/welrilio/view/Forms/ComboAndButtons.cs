/*
 * Shows a drop-down list between first/previous and next/last buttons that step its selection, and
 * keeps the buttons' enabled state in line with where the selection sits. The selection and
 * data-binding members and the SelectedIndexChanged and SelectedValueChanged events all pass
 * straight through to the inner combo box. ChangeVisibility recomputes the button states on each
 * index change and after a data source is assigned through DataSource or
 * setDataSourceToTrannslate. Items can be given as ready objects through DataSource, or as raw
 * values that setDataSourceToTrannslate wraps into entries displayed by Translation and valued by
 * Value.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
    public class ComboAndButtons : FlowLayoutPanel
    {
        private Button
            _btnFirst,
            _btnPrevious;
        private ComboBox _cmbElements;
        private Button
            _btnNext,
            _btnLast;

        public ComboAndButtons() : base()
        {
            _btnFirst = new Button();
            _btnPrevious = new Button();
            _cmbElements = new ComboBox();
            _btnNext = new Button();
            _btnLast = new Button();
            SuspendLayout();
            // 
            // panel1
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            // Controls are added in the order first, previous, list, next, last, which is the
            // left-to-right order in which the flow panel shows them.
            this.Controls.Add(_btnFirst);
            this.Controls.Add(_btnPrevious);
            this.Controls.Add(_cmbElements);
            this.Controls.Add(_btnNext);
            this.Controls.Add(_btnLast);
            // The locations here and on the children follow the widths 20, 20, 242, 20, but a flow
            // panel positions its children itself.
            this.Location = new System.Drawing.Point(3, 21);
            // 
            // _btnFirst
            // 
            _btnFirst.AutoSize = true;
            _btnFirst.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            _btnFirst.Image = Resources.evr;
            _btnFirst.Location = new System.Drawing.Point(0, 0);
            _btnFirst.Margin = new Padding(0);
            // A maximum width of 20 with a height of 0 caps only the width, so autosizing cannot
            // widen the image button, while its height stays free.
            _btnFirst.MaximumSize = new Size(20, 0);
            _btnFirst.Name = "_btnFramesFirst";
            _btnFirst.Size = new System.Drawing.Size(20, 22);
            _btnFirst.TabIndex = 0;
            _btnFirst.UseVisualStyleBackColor = true;
            _btnFirst.Click += new System.EventHandler(this._btnFramesFirst_Click);
            // 
            // _btnPrevious
            // 
            _btnPrevious.AutoSize = true;
            _btnPrevious.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            _btnPrevious.Image = Resources.evu;
            _btnPrevious.Location = new System.Drawing.Point(20, 0);
            _btnPrevious.Margin = new Padding(0);
            _btnPrevious.MaximumSize = new Size(20, 0);
            _btnPrevious.Name = "_btnFramesPrevious";
            _btnPrevious.Size = new System.Drawing.Size(20, 22);
            _btnPrevious.TabIndex = 1;
            _btnPrevious.UseVisualStyleBackColor = true;
            _btnPrevious.Click += new System.EventHandler(this._btnFramesPrevious_Click);
            // 
            // _cmbFrames
            // 
            _cmbElements.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _cmbElements.FormattingEnabled = true;
            _cmbElements.Location = new System.Drawing.Point(40, 0);
            _cmbElements.Margin = new Padding(0);
            _cmbElements.Name = "_cmbFrame";
            _cmbElements.Size = new System.Drawing.Size(242, 21);
            _cmbElements.TabIndex = 2;
            // This handler runs on every index change, including those made by the four buttons,
            // so the button states follow each step.
            _cmbElements.SelectedIndexChanged += new System.EventHandler(this._cmbFrames_SelectedIndexChanged);
            // 
            // _btnFramesNext
            // 
            _btnNext.AutoSize = true;
            _btnNext.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            _btnNext.Image = Resources.evt;
            _btnNext.Location = new System.Drawing.Point(282, 0);
            _btnNext.Margin = new Padding(0);
            _btnNext.MaximumSize = new Size(20, 0);
            _btnNext.Name = "_btnFramesNext";
            _btnNext.Size = new System.Drawing.Size(20, 22);
            _btnNext.TabIndex = 3;
            _btnNext.UseVisualStyleBackColor = true;
            _btnNext.Click += new System.EventHandler(this._btnFramesNext_Click);
            // 
            // _btnFramesLast
            // 
            _btnLast.AutoSize = true;
            _btnLast.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            _btnLast.Image = Resources.evs;
            _btnLast.Location = new System.Drawing.Point(302, 0);
            _btnLast.Margin = new Padding(0);
            _btnLast.MaximumSize = new Size(20, 0);
            _btnLast.Name = "_btnFramesLast";
            _btnLast.Size = new System.Drawing.Size(20, 22);
            _btnLast.TabIndex = 4;
            _btnLast.UseVisualStyleBackColor = true;
            _btnLast.Click += new System.EventHandler(this._btnFramesLast_Click);
            ResumeLayout(false);
        }

        private void _btnFramesFirst_Click(object? sender, EventArgs e)
        {
            // The guard is needed because setting index 0 on an empty combo box throws
            // ArgumentOutOfRangeException.
            if (_cmbElements.Items.Count > 0)
            {
                _cmbElements.SelectedIndex = 0;
            }
        }

        private void _btnFramesPrevious_Click(object? sender, EventArgs e)
        {
            // The loop steps back at most once. With 3 items at index 2 it moves to 1, and at
            // index 0 or -1 nothing changes.
            int c = _cmbElements.Items.Count;
            for (int i = 0; i < c; i++)
            {
                if (_cmbElements.SelectedIndex > 0)
                {
                    _cmbElements.SelectedIndex--;
                    break;
                }
            }
        }

        private void _btnFramesLast_Click(object? sender, EventArgs e)
        {
            if (_cmbElements.Items.Count > 0)
            {
                // For example, with 5 items this selects index 4.
                _cmbElements.SelectedIndex = _cmbElements.Items.Count - 1;
            }
        }

        private void _btnFramesNext_Click(object? sender, EventArgs e)
        {
            int c = _cmbElements.Items.Count;
            for (int i = 0; i < c; i++)
            {
                // With 3 items at index 1 this moves to 2, and at index 2 nothing changes. At
                // index -1 with items present it moves to 0.
                if (_cmbElements.SelectedIndex < _cmbElements.Items.Count - 1)
                {
                    _cmbElements.SelectedIndex++;
                    break;
                }
            }
        }

        private void _cmbFrames_SelectedIndexChanged(object? sender, EventArgs e)
        {
            ChangeVisibility();
        }

        protected void ChangeVisibility()
        {
            int i = _cmbElements.SelectedIndex;
            // With no selection, either because the list is empty or the selection was cleared,
            // all four buttons are disabled.
            if (i < 0)
            {
                _btnNext.Enabled =
                    _btnPrevious.Enabled =
                    _btnFirst.Enabled =
                    _btnLast.Enabled = false;

                return;
            }

            // The two checks are independent. With a single item both apply and all four buttons
            // are off. With 4 items at index 3, first and previous are on while next and last are
            // off.
            if (_cmbElements.SelectedIndex==0)
            {
                _btnFirst.Enabled =
                _btnPrevious.Enabled = false;
            } else
            {
                _btnFirst.Enabled =
                _btnPrevious.Enabled = true;
            }

            if (_cmbElements.SelectedIndex == _cmbElements.Items.Count-1)
            {
                _btnNext.Enabled =
                                _btnLast.Enabled = false;
            }
            else
            {
                _btnNext.Enabled =
                                _btnLast.Enabled = true;
            }
        }

        /// <summary>
        /// Handlers are attached directly to the inner combo box, so the sender they receive is
        /// that combo box, not this panel.
        /// </summary>
        new public event EventHandler SelectedIndexChanged
        {
            add
            {
                _cmbElements.SelectedIndexChanged += value;
            }
            remove
            {
                _cmbElements.SelectedIndexChanged -= value;
            }
        }

        new public event EventHandler SelectedValueChanged
        {
            add
            {
                _cmbElements.SelectedValueChanged += value;
            }
            remove
            {
                _cmbElements.SelectedValueChanged -= value;
            }
        }

        /// <summary>
        /// Each value is wrapped by TranslatedValue.getList and shown by its Translation.
        /// ChangeVisibility runs afterwards so the buttons match the new list, even if binding
        /// raised no index change.
        /// </summary>
        public void setDataSourceToTrannslate<T>(IEnumerable<T> values)
        {
            if (_cmbElements.BindingContext == null)
                _cmbElements.BindingContext = new BindingContext();

            _cmbElements.DataSource = TranslatedValue<T>.getList(values);
            _cmbElements.DisplayMember = "Translation";
            _cmbElements.ValueMember = "Value";
            ChangeVisibility();
        }

        /// <summary>
        /// What this returns depends on ValueMember. After setDataSourceToTrannslate it is the
        /// entry's Value.
        /// </summary>
        new public object SelectedValue
        {
            get
            {
                return _cmbElements.SelectedValue;
            }
            set
            {
                _cmbElements.SelectedValue = value;
            }
        }
        new public object SelectedItem
        {
            get
            {
                return _cmbElements.SelectedItem;
            }
            set
            {
                _cmbElements.SelectedItem = value;
            }
        }

        /// <summary>
        /// Setting an index outside -1 to Items.Count-1 throws, as it does on ComboBox.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _cmbElements.SelectedIndex;
            }
            set
            {
                _cmbElements.SelectedIndex = value;
            }
        }

        new public string ValueMember
        {
            get
            {
                return _cmbElements.ValueMember;
            }
            set
            {
                _cmbElements.ValueMember = value;
            }
        }

        new public object DataSource
        {
            get
            {
                return _cmbElements.DataSource;
            }
            set
            {
                // A BindingContext is ensured before binding, just as in
                // setDataSourceToTrannslate.
                if (_cmbElements.BindingContext == null)
                    _cmbElements.BindingContext = new BindingContext() ;
                _cmbElements.DataSource = value;
                ChangeVisibility();
            }
        }
        public string DisplayMember
        {
            get
            {
                return _cmbElements.DisplayMember;
            }
            set
            {
                _cmbElements.DisplayMember = value;
            }
        }

        /// <summary>
        /// This is the combo box's live collection. While DataSource is set, ComboBox rejects
        /// changes to it, and edits made here do not update the buttons unless the index changes.
        /// </summary>
        public ComboBox.ObjectCollection Items {
            get
            {
                return _cmbElements.Items;
            }
        }
    }
}
