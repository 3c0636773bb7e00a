/*
 * Moves values between form controls and string-keyed dictionaries, and adds helpers for combo-box
 * sizing, opening paths, switching culture and working with colours. AddAllControls (keyed by
 * Name) and AddControls (keyed by string Tag) walk a form to build a key-to-control map.
 * setValues, setDefaultValues and checkValueChange then match dictionary keys against that map,
 * and getValues reads it back into a new dictionary. The writers and the change check marshal onto
 * the main form's thread when called from another thread. The colour methods convert between RGB
 * and HSV, and getNextRandomColor keeps a hue position that carries over between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Threading;
using System.Globalization;
using Localizer;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Stateless apart from the colour fields near the end, which getNextRandomColor advances on
    /// each call.
    /// </summary>
    public static class FormsUtilities
    {
        /// <summary>
        /// Use this function to automatically adjust the width of ComboBox's dropdown,
        /// according to the entries in the dropdown list.
        /// You can bind it in the dropdown(ing)/vallidating event.
        /// </summary>
        public static void AutoSizeComboBox(ComboBox combo, bool controlAutoSize)
        {
            Graphics g = combo.CreateGraphics();
            Font font = combo.Font;

            // A scroll bar is only expected when there are more items than the dropdown shows at
            // once, so only then is its width reserved in the dropdown.
            int vertScrollBarWidth =
                (combo.Items.Count > combo.MaxDropDownItems) ? SystemInformation.VerticalScrollBarWidth : 0;

            int newDropDownWidth = 0;
            int itemWidth = 0;
            // Measuring stops at the first null item, so items after a null are not considered for
            // the width.
            foreach (var s in combo.Items)
            {
                if (s == null)
                    break;
                string eachItem = s.ToString();
                // Measured in the combo's own font and truncated to whole pixels; the widest item
                // wins.
                itemWidth = (int)g.MeasureString(eachItem, font).Width;
                if (newDropDownWidth < itemWidth)
                {
                    newDropDownWidth = itemWidth;
                }
            }

            // When there are no items, or only null or zero-width ones, the control's sizes are
            // left untouched.
            if (newDropDownWidth > 0)
            {
                combo.DropDownWidth = newDropDownWidth + vertScrollBarWidth;
                if (controlAutoSize)
                {
                    // The control width and minimum size always add a full scroll bar width, even
                    // when the dropdown itself has none.
                    combo.Width = newDropDownWidth + SystemInformation.VerticalScrollBarWidth;
                }

                combo.MinimumSize = new Size(newDropDownWidth + SystemInformation.VerticalScrollBarWidth, 0);
            }
        }
        /// <summary>
        /// Recursively collects controls keyed by Name. A null beginsWith or endsWith means no
        /// filter on that end. Containers are searched before they are tested themselves, so a
        /// match inside a panel is added before the panel. When two controls share a name, the
        /// first one found is kept.
        /// </summary>
        public static void AddAllControls(Control parent, string beginsWith, string endsWith, IDictionary<string, Control> controls)
        {
            foreach (Control c in parent.Controls)
            {
                // TabPage derives from Panel, so recursing into a TabControl also reaches the
                // contents of each page. Other controls that hold children are not searched.
                if (c is Panel || c is GroupBox || c is TabControl)
                {
                    AddAllControls(c, beginsWith, endsWith, controls);
                }
                // Containers are also candidates here, so a panel whose name matches the filters
                // is added too.
                if (c.Name != null && !controls.ContainsKey(c.Name) && c.Name != null && (beginsWith == null || c.Name.StartsWith(beginsWith)) && (endsWith == null || c.Name.EndsWith(endsWith)))
                {
                    controls.Add(c.Name, c);
                }
            }
        }

        /// <summary>
        /// Like AddAllControls, but keyed by a non-empty string Tag. Panel, GroupBox and TabControl
        /// are only searched and never added themselves. The first control found for a tag wins.
        /// </summary>
        public static void AddControls(Control parent, IDictionary<string, Control> controls)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Panel || c is GroupBox || c is TabControl)
                {
                    AddControls(c, controls);
                }
                else if (c.Tag != null && c.Tag is string && !string.Empty.Equals(c.Tag))
                {
                    if (!controls.ContainsKey((string)c.Tag))
                    {
                        controls.Add((string)c.Tag, c);
                    }
                }
            }
        }
        /// <summary>
        /// Lets checkValueChange call itself again on the UI thread through Control.Invoke.
        /// </summary>
        private delegate bool CheckValueChangeHandler(Control c, IDictionary<string, object> values);
        /// <summary>
        /// Reports whether a control's shown value differs from values[Tag], using the same
        /// conversions setValues applies. It returns false when there is nothing to compare: no
        /// control, no values, no string Tag, or no entry for the Tag.
        /// </summary>
        public static bool checkValueChange(Control c, IDictionary<string, object> values)
        {
            if (c == null)
            {
                return false;
            }
            if (values == null)
            {
                return false;
            }
            if (values.Count == 0)
            {
                return false;
            }
            if (c.Tag == null || !(c.Tag is string))
            {
                return false;
            }
            if (!values.ContainsKey((string)c.Tag))
            {
                return false;
            }
            // Invoke is synchronous, so the caller gets the UI thread's answer as the return
            // value.
            if (ViewServices.getMainForm().InvokeRequired)
                return (bool)ViewServices.getMainForm().Invoke(new CheckValueChangeHandler(checkValueChange), c, values);

            object value = values[(string)c.Tag];
            bool valueChange = false;
            if (c is DateTimePicker)
            {
                DateTimePicker dateTimePicker = (DateTimePicker)c;
                // A 14-character string is read with the fixed yyyyMMddHHmmss layout; anything
                // else goes through Convert.ToDateTime, which throws on unparseable input.
                DateTime val = (value is string && ((string)value).Length == 14)
                    ? DateTime.ParseExact((string)value, "yyyyMMddHHmmss", null)
                    : Convert.ToDateTime(value);
                // A date outside the picker's range always counts as changed, because setValues
                // would not be able to show it.
                if (val < dateTimePicker.MinDate || val > dateTimePicker.MaxDate)
                {
                    valueChange = true;
                }
                else
                {
                    valueChange = dateTimePicker.Value != val;
                }
            }
            else if (c is CheckBox)
            {
                decimal? dv;
                // A numeric string is turned into a double so that Convert.ToBoolean treats any
                // non-zero number as true: "0" becomes false and "2" becomes true. Other strings
                // must read as True or False, or the conversion throws.
                if (value is string && (dv = StringUtilities.getDecimalValue((string)value)) != null)
                {
                    value = (double)dv.Value;
                }
                valueChange = ((CheckBox)c).Checked != Convert.ToBoolean(value);
            }
            else if (c is NumericUpDown)
            {
                NumericUpDown nd = (NumericUpDown)c;
                decimal val = default(decimal);
                try
                {
                    val = Convert.ToDecimal(value);
                    valueChange = nd.Value != val;
                }
                catch
                {
                    // A value that cannot be converted to decimal is reported as a change.
                    valueChange = true;
                }
            }
            else if (c is TrackBar)
            {
                TrackBar nd = (TrackBar)c;
                int val = 0;
                try
                {
                    val = Convert.ToInt32(value);
                    valueChange = nd.Value != val;
                }
                catch
                {
                    valueChange = true;
                }
            }
            else if (c is ComboBox)
            {
                // object.Equals also compares the boxed types, so an int 1 against a long 1 counts
                // as changed.
                valueChange = !object.Equals(((ComboBox)c).SelectedValue, value);
            }
            else
            {
                // A null value matches an empty text; otherwise the comparison is an exact,
                // case-sensitive match against ToString.
                if (value == null)
                {
                    valueChange = !string.IsNullOrEmpty(c.Text);
                }
                else
                {
                    valueChange = c.Text != value.ToString();
                }
            }
            return valueChange;
        }

        /// <summary>
        /// Pushes dictionary values into the mapped controls by key. Extra keys give each control
        /// type more data. When called off the UI thread it re-posts itself with BeginInvoke and
        /// returns at once, so the controls may not show the values yet when the caller continues.
        /// </summary>
        public static void setValues(IDictionary<string, object> values, IDictionary<string, Control> controls)
        {
            if (values == null || values.Count == 0)
            {
                return;
            }
            if (controls == null || controls.Count == 0)
            {
                return;
            }
            if (ViewServices.getMainForm().InvokeRequired)
            {
                ViewServices.getMainForm().BeginInvoke(new Act<IDictionary<string, object>, IDictionary<string, Control>>(setValues), values, controls);
                return;
            }
            foreach (KeyValuePair<string, Control> kp in controls)
            {
                // Each control has its own try, so a failed conversion or assignment skips only
                // that control and the loop goes on.
                try
                {
                    Control c = kp.Value;
                    // Writes the control's name to the console when its Tag contains the
                    // UseExternTemp marker.
                    if (c.Tag is String && ((String)c.Tag).Contains("UseExternTemp"))
                    {
                        Console.WriteLine("Change " + c.Name);
                    }
                    // Progress labels use derived keys. key+"Percent" is preferred over key for
                    // the value, and key+"Text" sets the caption. Example: key Load with
                    // LoadPercent = 42.5 and no LoadText gives Value 42.5 and text "42.5%".
                    if (c is ProgressLabel)
                    {
                        ProgressLabel vc = (ProgressLabel)c;
                        if (values.ContainsKey(kp.Key + "Percent"))
                        {
                            vc.Value = (float)Convert.ToDouble(values[kp.Key + "Percent"]);
                        }
                        else if (values.ContainsKey(kp.Key))
                        {
                            vc.Value = (float)Convert.ToDouble(values[kp.Key]);
                        }
                        if (values.ContainsKey(kp.Key + "Text"))
                        {
                            object o = values[kp.Key + "Text"];
                            if (o == null)
                            {
                                vc.Text = String.Empty;
                            }
                            else
                            {
                                vc.Text = o.ToString();
                            }
                        }
                        else
                        {

                            vc.Text = vc.Value + "%";
                        }
                        // A progress label never falls through to the generic branches below, even
                        // when its plain key is missing.
                        continue;
                    }
                    if (!values.ContainsKey(kp.Key))
                    {
                        continue;
                    }
                    object val = values[kp.Key];

                    if (c is DateTimePicker)
                    {
                        DateTimePicker dateTimePicker = (DateTimePicker)c;
                        DateTime dt;
                        if (val is string && ((string)val).Length == 14)
                        {
                            dt = DateTime.ParseExact((string)val, "yyyyMMddHHmmss", null);
                        }
                        else
                        {
                            dt = Convert.ToDateTime(val);
                        }
                        // A date the picker cannot hold is replaced by the current time rather
                        // than left unchanged.
                        if (dt < dateTimePicker.MinDate || dt > dateTimePicker.MaxDate)
                        {
                            dt = DateTime.Now;
                        }
                        dateTimePicker.Value = dt;
                    }
                    else if (c is CheckBox)
                    {
                        if (val is string)
                        {
                            decimal? dv;
                            if ((dv = StringUtilities.getDecimalValue((string)val)) != null)
                            {
                                val = (double)dv.Value;
                            }
                        }
                        ((CheckBox)c).Checked = Convert.ToBoolean(val);
                    }
                    else if (c is NumericUpDown)
                    {
                        NumericUpDown nd = (NumericUpDown)c;
                        decimal o = default(decimal);
                        try
                        {
                            // The bounds are applied before the value, and the current value is
                            // pulled inside each new bound before that bound is set, because
                            // NumericUpDown rejects a Value outside Minimum..Maximum. Example:
                            // Value 80 in 0..100 with Max 50 becomes Value 50, then Maximum 50.
                            if (values.ContainsKey(kp.Key + "Max"))
                            {
                                decimal max = Convert.ToDecimal(values[kp.Key + "Max"]);
                                if (nd.Value > max)
                                {
                                    nd.Value = max;
                                }
                                nd.Maximum = max;
                            }
                            if (values.ContainsKey(kp.Key + "Min"))
                            {
                                decimal min = Convert.ToDecimal(values[kp.Key + "Min"]);
                                if (nd.Value < min)
                                {
                                    nd.Value = min;
                                }
                                nd.Minimum = min;
                            }
                            // The new value is clamped into the range: 120 with Maximum 50 is
                            // shown as 50. Any conversion error leaves the remaining steps undone.
                            o = Convert.ToDecimal(val);
                            if (o > nd.Maximum)
                                o = nd.Maximum;
                            if (o < nd.Minimum)
                                o = nd.Minimum;
                            nd.Value = o;
                        }
                        catch { }
                    }
                    else if (c is TrackBar)
                    {
                        TrackBar nd = (TrackBar)c;
                        int o = 0;
                        try
                        {
                            // Same order as the NumericUpDown branch, with integer bounds and
                            // values.
                            if (values.ContainsKey(kp.Key + "Max"))
                            {
                                int max = Convert.ToInt32(values[kp.Key + "Max"]);
                                if (nd.Value > max)
                                {
                                    nd.Value = max;
                                }
                                nd.Maximum = max;
                            }
                            if (values.ContainsKey(kp.Key + "Min"))
                            {
                                int min = Convert.ToInt32(values[kp.Key + "Min"]);
                                if (nd.Value < min)
                                {
                                    nd.Value = min;
                                }
                                nd.Minimum = min;
                            }
                            o = Convert.ToInt32(val);
                            if (o > nd.Maximum)
                                o = nd.Maximum;
                            if (o < nd.Minimum)
                                o = nd.Minimum;
                            nd.Value = o;
                        }
                        catch { }
                    }
                    else if (c is ComboBox)
                    {
                        ComboBox cbx = (ComboBox)c;
                        // With a ValueMember the value is matched against the bound values;
                        // without one the text is set, so a value missing from the list can still
                        // be shown.
                        if (!String.IsNullOrEmpty(cbx.ValueMember))
                        {
                            cbx.SelectedValue = val;
                        }
                        else
                        {
                            c.Text = val == null ? string.Empty : val.ToString();
                        }
                    }
                    else
                    {
                        if (val == null)
                        {
                            c.Text = String.Empty;
                        }
                        else if (val is bool)
                        {
                            // Booleans are shown as the translated texts for the Base_On and
                            // Base_Off keys.
                            c.Text = ((bool)val) ? TranslationManager.Default.t("Base_On") : TranslationManager.Default.t("Base_Off");
                        }
                        else if (val is decimal || val is double || val is float)
                        {
                            // Floating and decimal values are shown with exactly two decimals:
                            // 3.14159 becomes "3.14", with the current culture's separator.
                            c.Text = string.Format("{0:0.00}", val);
                        }
                        else
                        {
                            c.Text = val.ToString();
                        }
                    }
                }
                catch
                {
                }
            }
        }



        /// <summary>
        /// Resets every mapped control to an empty or neutral state, with the same per-control
        /// error isolation and UI-thread re-posting as setValues.
        /// </summary>
        public static void setDefaultValues(IDictionary<string, Control> controls)
        {
            if (controls == null || controls.Count == 0)
            {
                return;
            }
            if (ViewServices.getMainForm().InvokeRequired)
            {
                ViewServices.getMainForm().BeginInvoke(new Act<IDictionary<string, Control>>(setDefaultValues), controls);
                return;
            }
            foreach (KeyValuePair<string, Control> kp in controls)
            {
                try
                {
                    Control c = kp.Value;
                    if (c is ProgressLabel)
                    {
                        ProgressLabel vc = (ProgressLabel)c;
                        vc.Value = 0;
                        vc.Text = String.Empty;
                        continue;
                    }
                    if (c is DateTimePicker)
                    {
                        DateTimePicker dateTimePicker = (DateTimePicker)c;
                        // The current time is used unless the picker cannot hold it; in that case
                        // its earliest allowed date is used.
                        DateTime dt = DateTime.Now;
                        if (dt < dateTimePicker.MinDate || dt > dateTimePicker.MaxDate)
                        {
                            dt = dateTimePicker.MinDate;
                        }
                        dateTimePicker.Value = dt;
                    }
                    else if (c is CheckBox)
                    {
                        ((CheckBox)c).Checked = false;
                    }
                    else if (c is NumericUpDown)
                    {
                        NumericUpDown nd = (NumericUpDown)c;
                        // Zero is clamped into the range, so a 5..10 control resets to 5.
                        decimal o = default(decimal);
                        try
                        {
                            if (o > nd.Maximum)
                                o = nd.Maximum;
                            if (o < nd.Minimum)
                                o = nd.Minimum;
                            nd.Value = o;
                        }
                        catch { }
                    }
                    else if (c is TrackBar)
                    {
                        TrackBar nd = (TrackBar)c;
                        int o = 0;
                        try
                        {
                            if (o > nd.Maximum)
                                o = nd.Maximum;
                            if (o < nd.Minimum)
                                o = nd.Minimum;
                            nd.Value = o;
                        }
                        catch { }
                    }
                    else if (c is ComboBox)
                    {
                        ComboBox cbx = (ComboBox)c;
                        // With bound items and a ValueMember, the first item object itself is
                        // assigned as SelectedValue. Otherwise the text is cleared.
                        if (cbx.Items != null && cbx.Items.Count > 0 && !String.IsNullOrEmpty(cbx.ValueMember))
                        {
                            cbx.SelectedValue = cbx.Items[0];
                        }
                        else
                        {
                            cbx.Text = "";
                        }
                    }
                    else
                    {
                        c.Text = String.Empty;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the current values of the mapped controls into a new dictionary under the same
        /// keys. Text is only read from TextBox and RichTextBox. Labels, progress labels and other
        /// control types are not added, so their keys are absent from the result.
        /// </summary>
        public static IDictionary<String, object> getValues(IDictionary<String, Control> controls)
        {
            Dictionary<String, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<String, Control> kp in controls)
            {
                Control c = kp.Value;
                try
                {
                    if (c is TextBox || c is RichTextBox)
                    {
                        // Keys come from the source dictionary, so Add cannot meet a duplicate
                        // here.
                        values.Add(kp.Key, c.Text);
                    }
                    else if (c is DateTimePicker)
                    {
                        DateTimePicker dateTimePicker = (DateTimePicker)c;
                        // The DateTime is stored as-is, not as the 14-character string form that
                        // setValues also accepts.
                        values.Add(kp.Key, dateTimePicker.Value);
                    }
                    else if (c is CheckBox)
                    {
                        values.Add(kp.Key, ((CheckBox)c).Checked);
                    }
                    else if (c is NumericUpDown)
                    {
                        NumericUpDown nd = (NumericUpDown)c;
                        values.Add(kp.Key, nd.Value);
                    }
                    else if (c is TrackBar)
                    {
                        TrackBar nd = (TrackBar)c;
                        values.Add(kp.Key, nd.Value);
                    }
                    else if (c is ComboBox)
                    {
                        ComboBox cbx = (ComboBox)c;
                        if (!String.IsNullOrEmpty(cbx.ValueMember))
                        {
                            // A ComboBox is read the same way setValues writes it: by
                            // SelectedValue when a ValueMember is set, otherwise by Text.
                            values.Add(kp.Key, cbx.SelectedValue);
                        }
                        else
                        {
                            values.Add(kp.Key, cbx.Text);
                        }
                    }
                }
                catch
                {
                }
            }
            return values;
        }

        /// <summary>
        /// Opens a folder, document or address with the desktop's handler, as Process.Start(path)
        /// does on Windows. Mono's shell start looks up xdg-open but never runs it (it fails with
        /// "Cannot find the specified file"), so on Linux xdg-open is started itself.
        /// </summary>
        public static System.Diagnostics.Process OpenWithShell(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
            return System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Switches the current thread, the resources class and the default cultures to the given
        /// culture. Errors are swallowed, so the resource strings are always refreshed afterwards,
        /// even if a step fails.
        /// </summary>
        public static void ChangeLocalization(CultureInfo culture)
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = culture;
                com.zalrenex.welrilio.view.Properties.Resources.Culture = culture;
                SetDefaultCulture(culture);
            }
            catch { }
            Localizer.Localizer.UpdateAllResourceString();
        }

        /// <summary>
        /// Sets private static default-culture fields of CultureInfo by name through reflection.
        /// Two pairs of field names are tried in separate try blocks, so failing to find the first
        /// pair does not stop the second from being tried. A missing field is ignored silently.
        /// </summary>
        public static void SetDefaultCulture(CultureInfo culture)
        {
            Type type = typeof(CultureInfo);
            try
            {
                type.InvokeMember("s_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture });

                type.InvokeMember("s_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture });
            }
            catch
            { }

            try
            {
                type.InvokeMember("m_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture });

                type.InvokeMember("m_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture });
            }
            catch
            { }
        }

        /// <summary>
        /// Random starting hue in 0..1, so the colour sequence starts at a different point in each
        /// run.
        /// </summary>
        private static double _colorBase = new Random().NextDouble();

        /// <summary>
        /// Fractional part of the golden ratio. Adding it repeatedly modulo 1 spreads the following
        /// hues far apart around the wheel.
        /// </summary>
        private static double golden_ratio_conjugate = 0.618033988749895;

        /// <summary>
        /// Scales the 0..255 channels to 0..1 and returns {hue 0..360, saturation 0..1, value
        /// 0..1}.
        /// </summary>
        public static double[] color2hsv(Color c)
        {
            return rgb2hsv(c.R / 255.0, c.G / 255.0, c.B / 255.0);
        }
        /// <param name="r">im:0~1</param>
        public static double[] rgb2hsv(double r, double g, double b)
        {
            double[] hsv = new double[3];
            // Nested conditionals pick the largest channel; the next line picks the smallest the
            // same way.
            double max = r > g ? (r > b ? r : (b > r ? b : r)) : (g > b ? g : (b > r ? b : r));
            double min = r < g ? (r < b ? r : (b < r ? b : r)) : (g < b ? g : (b < r ? b : r));

            // Grey has no hue and gets 0. Otherwise the hue depends on which channel is largest.
            // Example: r=1, g=0.5, b=0 gives (60*0.5/1+360)%360 = 30, saturation 1 and value 1.
            if (max == min)
            {
                hsv[0] = 0;
            }
            else if (max == r)
            {
                // The +360 and %360 keep the red-sector hue non-negative: r=1, g=0, b=0.5 gives
                // -30, which becomes 330.
                hsv[0] = (60 * (g - b) / (max - min) + 360.0) % 360.0;
            }
            else if (max == g)
            {
                hsv[0] = 60 * (b - r) / (max - min) + 120;
            }
            else if (max == b)
            {
                hsv[0] = 60 * (r - g) / (max - min) + 240;
            }

            // Black has max 0, so saturation is set to 0 to avoid dividing by zero.
            if (max == 0)
                hsv[1] = 0;
            else
                hsv[1] = 1.0 - min / max;

            hsv[2] = max;
            return hsv;
        }
        public static double color2hsv_hue(Color c)
        {
            return rgv2hsv_hue(c.R / 255.0, c.G / 255.0, c.B / 255.0);
        }
        /// <summary>
        /// Computes only the hue part of rgb2hsv, with the same formulas and ranges.
        /// </summary>
        public static double rgv2hsv_hue(double r, double g, double b)
        {
            double max = r > g ? (r > b ? r : (b > r ? b : r)) : (g > b ? g : (b > r ? b : r));
            double min = r < g ? (r < b ? r : (b < r ? b : r)) : (g < b ? g : (b < r ? b : r));

            if (max == min)
            {
                return 0;
            }
            else if (max == r)
            {
                return (60 * (g - b) / (max - min) + 360.0) % 360.0;
            }
            else if (max == g)
            {
                return 60 * (b - r) / (max - min) + 120;
            }
            else if (max == b)
            {
                return 60 * (r - g) / (max - min) + 240;
            }
            return 0;
        }
        public static double color2hsv_saturation(Color c)
        {
            return rgv2hsv_saturation(c.R / 255.0, c.G / 255.0, c.B / 255.0);
        }
        /// <summary>
        /// Saturation is 1 - min/max: r=1, g=0.5, b=0.25 gives 0.75. Black gives 0.
        /// </summary>
        public static double rgv2hsv_saturation(double r, double g, double b)
        {
            double max = r > g ? (r > b ? r : (b > r ? b : r)) : (g > b ? g : (b > r ? b : r));
            double min = r < g ? (r < b ? r : (b < r ? b : r)) : (g < b ? g : (b < r ? b : r));

            if (max == 0)
                return 0;
            else
                return 1.0 - min / max;
        }
        public static double color2hsv_value(Color c)
        {
            return rgb2hsv_value(c.R / 255.0, c.G / 255.0, c.B / 255.0);
        }
        /// <summary>
        /// The HSV value is simply the largest channel.
        /// </summary>
        public static double rgb2hsv_value(double r, double g, double b)
        {
            double max = r > g ? (r > b ? r : (b > r ? b : r)) : (g > b ? g : (b > r ? b : r));
            return max;
        }
        /// <param name="h">h:0~360</param>
        /// <param name="s">s:0~1</param>
        /// <param name="v">v:0~1</param>
        public static Color hsv2color(double h, double s, double v, int alpha)
        {
            int Hi = (int)(h / 60) % 6;
            int v2 = (int)(v * 255);

            double f = h / 60.0 - Hi;
            int p = (int)(v2 * (1 - s));
            int q = (int)(v2 * (1 - (f) * s));
            int t = (int)(v2 * (1 - (1 - f) * s));
            // Each sector puts v2 on its leading channel and interpolates the others between p, q
            // and t; the default branch covers sector 5.
            switch (Hi)
            {
                case 0:
                    return Color.FromArgb(alpha, v2, t, p);
                case 1:
                    return Color.FromArgb(alpha, q, v2, p);
                case 2:
                    return Color.FromArgb(alpha, p, v2, t);
                case 3:
                    return Color.FromArgb(alpha, p, q, v2);
                case 4:
                    return Color.FromArgb(alpha, t, p, v2);
                default:
                    return Color.FromArgb(alpha, v2, p, q);
            }
        }
        /// <summary>
        /// Expects the {h, s, v} layout returned by rgb2hsv.
        /// </summary>
        public static Color hsv2color(double[] hsv, int alpha)
        {
            return hsv2color(hsv[0], hsv[1], hsv[2], alpha);
        }
        /// <summary>
        /// Advances the shared hue by the golden ratio conjugate, wrapping at 1, and returns a
        /// nearly fully saturated, bright opaque colour. Example: a base of 0.5 becomes 0.118,
        /// giving a hue of about 42.5 degrees.
        /// </summary>
        public static Color getNextRandomColor()
        {
            _colorBase += golden_ratio_conjugate;
            _colorBase %= 1;
            return hsv2color(_colorBase * 360, 0.99, 0.99, 255);
        }
    }
}
