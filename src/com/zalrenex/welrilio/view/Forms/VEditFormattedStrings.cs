/*
 * Builds an input dialog from a dictionary whose keys encode a field name, a type and options
 * separated by '#', and reads the edited values back under the original keys. updateProperties
 * turns each key into a description line for ViewParser, creates a panel of controls, collects
 * them in _controlsDic and fills them from the dictionary. getInfos maps the control values back
 * through _valuesCorres. showProperties moves to the UI thread, optionally updates, and shows the
 * dialog modally when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using com.zalrenex.binary;
using Localizer;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VEditFormattedStrings : Form
    {
        protected IDictionary<string, object> _values;

        /// <summary>
        /// Maps a field name (the part before the first '#') to its full original key; if two keys
        /// share a name, the later one wins.
        /// </summary>
        protected IDictionary<string, string> _valuesCorres;

        public VEditFormattedStrings()
        {
            InitializeComponent();

            localizer1.ResourceManager = TranslationManager.Default;

            _controlsDic = new Dictionary<string, Control>();
        }

        public void showProperties()
        {
            showProperties(null);
        }

        public void showProperties(IDictionary<string, object> value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<IDictionary<string, object>>(showProperties), new object[] { value });
                return;
            }

            if (value != null)
                updateProperties(value);

            // ShowDialog blocks until the dialog is hidden by OK or by a close.
            if (!Visible)
                ShowDialog(ViewServices.getMainForm()); //peut lever une Exception BEN ON ESSAYE :)
        }

        public void updateProperties(IDictionary<string, object> value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<IDictionary<string, object>>(updateProperties), new object[] { value });
                return;
            }

            _valuesCorres = new Dictionary<string, string>();
            List<string> lData = new List<string>();
            foreach (string key in value.Keys)
            {
                string type = "updownf";
                string attr = string.Empty;
                string min = string.Empty;
                string max = string.Empty;
                // Example: "Speed#int#attr#0#10" splits into [Speed, int, attr, 0, 10], giving the
                // type "updown{Minimum=0,Maximum=10}" and the line
                // "updown{Minimum=0,Maximum=10};Speed;attr". A key without '#' gives
                // "updownf;Name;".
                string[] splittedKey = key.Split(new char[] { '#' });

                if (splittedKey.Length > 1)
                {
                    // An unknown type name, or "choice" with fewer than four parts, keeps the
                    // default "updownf".
                    if (splittedKey[1].ToLower() == "string")
                        type = "String";
                    else if (splittedKey[1].ToLower() == "int")
                        type = "updown";
                    else if (splittedKey[1].ToLower() == "choice" && splittedKey.Length > 3)
                    {
                        // Options start at part 3 and are joined by commas, so "Mode#choice#a#x#y"
                        // gives "combo{x,y}".
                        type = "combo{";
                        for (int i=3; i<splittedKey.Length; i++)
                            type += (i > 3 ? "," : "") + splittedKey[i].Trim();
                        type += "}";
                    }
                }

                if (type.Contains("updown") && splittedKey.Length > 3)
                {
                    min = splittedKey[3].Trim();
                    if (splittedKey.Length > 4)
                        max = splittedKey[4].Trim();

                    // A bound that parses to NaN is dropped; the range is added only when both
                    // bounds remain.
                    if (min != "" && double.IsNaN(StringUtilities.getDoubleValue(min)))
                        min = "";

                    if (max != "" && double.IsNaN(StringUtilities.getDoubleValue(max)))
                        max = "";

                    if (min != "" && max != "")
                    {
                        type += "{Minimum=" + min + ",Maximum=" + max + "}";
                    }
                }

                if (splittedKey.Length > 2)
                {
                    attr = splittedKey[2].Trim();
                    // A String field with an attribute part becomes "String{Span}".
                    if (type == "String")
                        type = "String{Span}";
                }

                lData.Add(type + ";" + splittedKey[0] + ";" + attr);
                _valuesCorres[splittedKey[0]] = key;
            }

            // Each call adds a new panel to Controls, and BringToFront puts it above any earlier
            // one.
            TableLayoutPanel pnl = ViewParser.CreatePanel();
            Controls.Add(pnl);
            ViewParser.CreateInterfaceFromDescription(pnl, lData.ToArray(), null, "");

            if (_controlsDic != null)
            {
                _controlsDic.Clear();
                FormsUtilities.AddControls(pnl, _controlsDic);
            }
            pnl.Visible = true;
            pnl.BringToFront();

            _values = value;

            FormsUtilities.setValues(value, _controlsDic);
        }

        /// <summary>
        /// Close requests made while the form is not disposing are cancelled and the dialog is
        /// hidden, keeping its controls for getInfos.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!Disposing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Returns the control values keyed by the original full keys, skipping controls whose
        /// names are not in _valuesCorres. Call it only after updateProperties has run, since it
        /// reads _valuesCorres.
        /// </summary>
        public Dictionary<string, object> getInfos()
        {
            Dictionary<string, object> rez = new Dictionary<string, object>();
            foreach (var kv in FormsUtilities.getValues(_controlsDic))
            {
                string value = null;
                if (!_valuesCorres.TryGetValue(kv.Key, out value))
                    continue;
                rez[value] = kv.Value;
            }
            return rez;
        }

        #region GÃƒÂ©nÃƒÂ©rÃƒÂ© par le Concepteur Windows Form

        /// <summary>
        /// Owns localizer1 and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button _btnOK;
        private Localizer.Localizer localizer1;
        private Dictionary<string, Control> _controlsDic;

        private void _btnOK_Click(object sender, System.EventArgs e)
        {
            Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates only the OK bar; the input controls come later from updateProperties.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this._btnOK = new System.Windows.Forms.Button();
			this.localizer1 = new Localizer.Localizer(this.components);

			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();

			// 
			// panel1
			// 
			this.panel1.Controls.Add(this._btnOK);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 398);
			this.panel1.Margin = new System.Windows.Forms.Padding(0);
			this.panel1.MinimumSize = new System.Drawing.Size(0, 25);
			this.panel1.Name = "panel1";
			this.localizer1.SetProperty(this.panel1, null);
			this.localizer1.SetResourceID(this.panel1, null);
			this.panel1.Size = new System.Drawing.Size(379, 25);
			this.panel1.TabIndex = 1;
			// 
			// _btnOK
			// 
			this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOK.Dock = System.Windows.Forms.DockStyle.Right;
			this._btnOK.Location = new System.Drawing.Point(304, 0);
			this._btnOK.MinimumSize = new System.Drawing.Size(0, 25);
			this._btnOK.Name = "_btnOK";
			this.localizer1.SetProperty(this._btnOK, null);
			this.localizer1.SetResourceID(this._btnOK, "Base_Ok");
			this._btnOK.Size = new System.Drawing.Size(75, 25);
			this._btnOK.TabIndex = 0;
			this._btnOK.Text = "OK";
			this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new System.EventHandler(this._btnOK_Click);
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "6169";
			// 
			// VEditFormattedStrings
			// 
			this.AcceptButton = this._btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(379, 423);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(273, 229);
			this.Name = "VEditFormattedStrings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Données à renseigner";
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);
		}
        #endregion
    }
}
