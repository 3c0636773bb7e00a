/*
 * Presents a list of peripheral port numbers as a drop-down, each shown as the board's translated
 * name followed by the port in parentheses, and exposes the chosen port as a number or a string.
 * setController must be called first, since setPeriphType and setEnumValues both go through
 * setValues, which reads the board list from the controller's model. A change of selection in the
 * inner combo box raises ValueChanged and the control's own TextChanged, so callers can listen to
 * either. When the requested port is not among the choices, the Value and Text setters fall back
 * to the first item.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using Net.Miginfocom.Winforms;
using Net.Miginfocom.WinForm;

using com.zalrenex.Windows.Forms;
using com.zalrenex.wijilib.config;
using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
    public class ChoosePeriphControl : MigLayout
    {
        int _isloading = 0;

        LookupComboBox _lucb;
        protected ICBridgeBox _controller = null;
        public event System.EventHandler ValueChanged;

        /// <summary>
        /// The single combo box is laid out in a row with no gap and no insets.
        /// </summary>
        public ChoosePeriphControl() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
        {
            Initialize();
        }

        protected void Initialize()
        {
            SuspendLayout();

            // Grow-and-shrink autosizing lets the control take the size of the combo box it hosts.
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            AutoSize = true;
            AutoScroll = false;

            // 
            // Localizer
            // 
            Localizer.Localizer localizer = new Localizer.Localizer();
            localizer.ResourceManager = TranslationManager.Default;


            this._lucb = new LookupComboBox();
            this._lucb.SelectedValueChanged += new EventHandler(this._lucb_SelectedValueChanged);

            this._lucb.AllowTypeAllSymbols = false;
            this._lucb.AutoSize = true;
            this._lucb.AutoSizeDropDown = true;
            this.Controls.Add(_lucb);

            ResumeLayout();
        }

        public void setController (ICBridgeBox controller)
        {
            this._controller = controller;
        }


        /// <summary>
        /// Rebuilds the choices from scratch. For example, values [3, 7] where port 7 has no board
        /// entry yields one item, "Name (3)", whose value is 3.
        /// </summary>
        protected void setValues (List<int> values)
        {
            DeviceBoards boards = this._controller.getModel().getDeviceState().getBoards();
            List<TranslatedValue<int>> translations = new List<TranslatedValue<int>>();

            foreach (int port in values)
            {
                IBoardPeriph bport = boards.getBoardPort(port);
                IBoardInfos b = boards.getBoard(port);
                // Ports with no peripheral or no board are dropped without notice, so the list can
                // be shorter than the input.
                if (bport == null)
                    continue;
                if (b == null)
                    continue;
                translations.Add(new TranslatedValue<int>(port)
                {
                    Translation = b.getTranslatedName(port).Translation + " ("+port+")"
                });
            }

            try
            {
                // Data binding needs a BindingContext, which a control that is not yet placed on a
                // form may lack.
                if (this._lucb.BindingContext == null)
                   this._lucb.BindingContext = new BindingContext();
                this._lucb.DisplayMember = "Translation";
                this._lucb.ValueMember = "Value";
                this._lucb.DataSource = translations;
            } catch (Exception er)
            {
                // A binding failure is only logged, and the selection step below still runs.
                Trace.TraceWarning("Error when trying to set Periph DataSource : " + er.ToString()+"\n"+er.StackTrace);
            }
            try {
                // With no translations, the selection is left as the combo box set it.
                if (translations.Count > 0)
                {
                    this._lucb.SelectedIndex = 0;
                    if (translations.Count > 0)
                    {
                        this._lucb.Text = translations[0].ToString();
                    }
                }
            }
            catch (Exception er)
            {
                Trace.TraceWarning("Error when trying to set Periph First value : " + er.ToString() + "\n" + er.StackTrace);
            }
        }

        /// <summary>
        /// The model turns the descriptors into port ids, starting at index 0, and the isOutput
        /// result is not used. Null extras or a null result both give an empty list, which clears
        /// the choices.
        /// </summary>
        public void setPeriphType (string[] extras)
        {
            bool isOutput;
            int[] periphIds = (extras == null? null : this._controller.getModel().getDeviceState().getPeriphIdsFromStringDesc(extras, 0, out isOutput));
            List<int> values = new List<int>(periphIds ?? new int[0]);
            
            this.setValues(values);
        }

        /// <summary>
        /// The field's own list of port numbers replaces the choices, like setPeriphType.
        /// </summary>
        public void setEnumValues (object[] enumValues)
        {
            List<int> values = new List<int>();
            // Each entry must convert to an int. For example, a boxed 5L becomes 5, and a
            // non-numeric string throws.
            foreach (object port in enumValues)
                values.Add(Convert.ToInt32(port));

            this.setValues(values);
        }

        private void _lucb_SelectedValueChanged(object? sender, EventArgs? e)
        {
            EventHandler handler = this.ValueChanged;
            if (handler != null)
                this.ValueChanged(this, e);
            this.OnTextChanged(e);
        }

        public double Value {
            get
            {
                return (this._lucb.SelectedValue is int ? (int)this._lucb.SelectedValue : double.NaN);
            }
            set
            {
                // The cast truncates toward zero, so 4.9 selects port 4. NaN leaves the selection
                // as it was.
                if (!double.IsNaN(value))
                    this._lucb.SelectedValue = (int)value;

                // If the selection ends up empty, for example because the port was not in the
                // list, the first item is picked.
                if (this._lucb.SelectedValue == null)
                {
                    if (this._lucb.Items.Count > 0)
                        this._lucb.SelectedItem = this._lucb.Items[0];
                }
            }
        }
        public override string Text
        {
            get
            {
                // Returns the selected port as text, for example "12", or null when the selected
                // value is not an int.
                return (this._lucb.SelectedValue as int? == null ? null : this._lucb.SelectedValue.ToString());
            }
            set
            {
                // The string is converted by StringUtilities.getIntValue, and then the same
                // first-item fallback as Value applies.
                this._lucb.SelectedValue = StringUtilities.getIntValue(value);
                if (this._lucb.SelectedValue == null)
                {
                    if (this._lucb.Items.Count > 0)
                        this._lucb.SelectedItem = this._lucb.Items[0];
                }
            }
        }
    }
}
