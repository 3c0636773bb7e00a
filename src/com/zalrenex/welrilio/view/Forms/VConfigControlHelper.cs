/*
 * Builds WinForms editors for configuration fields described by IFieldInfo, and moves values in
 * and out of them. createControl picks a control from the field's control-type string and falls
 * back to createBaseControl, which picks one from the enum flag or ConfigType. createControl then
 * applies the enabled state, the default or null value (through setControlValue) and the save/diag
 * tags. setControlValue, getControlValue and setValueChangedHandler share one dispatch over
 * CheckBox, DateTimePicker, LookupComboBox, SelectAllUpDown and plain Text, so values cross as
 * doubles or strings. Combo boxes are filled through setDataSource and updateLookUpValueText,
 * which marshal to the UI thread and, on failure, retry later on a background thread a bounded
 * number of times.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.Windows.Forms;
using com.zalrenex.wijilib.config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TheArtOfDev.HtmlRenderer.WinForms;
using Localizer;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using com.zalrenex.wijilib;
using com.zalrenex.parser;

namespace com.zalrenex.welrilio.view.Forms
{
	public class VConfigControlHelper
	{
		/// <summary>
		/// Writes a field value into c: check boxes, date pickers and numeric boxes read dvalue;
		/// lookups try dvalue, then svalue; other controls take svalue, or dvalue as text. Returns
		/// true for a null control or a Label, since there is nothing to set. Returns false if any
		/// setter throws, so callers can tell that the value was not applied.
		/// </summary>
		public static bool setControlValue(Control c, object value, string svalue, double dvalue)
		{
			Control cTest = c;
			if (cTest == null || cTest is Label) {
				return true;
			}
			try
			{
				// Any nonzero dvalue checks the box; NaN != 0 is true, so NaN also checks it.
				if (c is CheckBox)
				{
					((CheckBox)c).Checked = dvalue != 0;
				}
				else if (c is DateTimePicker)
				{
					((DateTimePicker)c).Value = ETCU.getTimeFromEpoch((long)dvalue);
				}
				else if (c is LookupComboBox)
				{
					// isSet records whether the selection really took; assigning SelectedValue
					// with no matching item does not select anything.
					bool isSet = false;
					if (((LookupComboBox)c).Items != null && ((LookupComboBox)c).Items.Count > 0)
					{
						if (!double.IsNaN(dvalue))
						{
							((LookupComboBox)c).SelectedValue = dvalue;
							// Reads the selection back to confirm it: a boxed double only equals
							// dvalue when an item with that exact value exists, e.g. 2.0 matches
							// an item of value 2.0.
							isSet = dvalue.Equals(((LookupComboBox)c).SelectedValue);
						}
						else
						{
							isSet = true;
							// Tries the string exactly, then trimmed, because getChoiceValues
							// stores string choices trimmed.
							if (((LookupComboBox)c).Items.Contains(svalue)) {
								((LookupComboBox)c).SelectedValue = svalue;
							} else if (((LookupComboBox)c).Items.Contains(svalue.Trim())) {
								((LookupComboBox)c).SelectedValue = svalue.Trim();
							} else {
								isSet = false;
							}
						}
					}
					// Runs when the list is empty or nothing matched; it assigns the value anyway
					// and, for strings, retries the trimmed form if the first assignment left
					// SelectedValue null.
					if (!isSet)
					{
						if (!double.IsNaN(dvalue))
						{
							((LookupComboBox)c).SelectedValue = dvalue;
						} else if (svalue != null) {
							((LookupComboBox)c).SelectedValue = svalue;
							if (((LookupComboBox)c).SelectedValue == null) {
								svalue = svalue.Trim();
								((LookupComboBox)c).SelectedValue = svalue;
							}
						}
					}
				}
				else if (c is SelectAllUpDown)
				{
					// NaN leaves the numeric box at its current value instead of trying a decimal
					// cast of NaN.
					if (!double.IsNaN(dvalue)) {
						((SelectAllUpDown)c).Value = (decimal)dvalue;
					}
				}
				else
				{
					// svalue wins; otherwise the number is formatted with the invariant culture,
					// so 3.5 becomes "3.5" whatever the UI culture is, and NaN with no string
					// clears the text.
					c.Text = svalue != null ? svalue : (Double.IsNaN(dvalue) ? null : dvalue.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Adds or removes handler on the change event that matches the control kind, using the
		/// same dispatch order as setControlValue. Removal needs the same delegate instance that
		/// was added. Returns false if the subscription throws.
		/// </summary>
		public static bool setValueChangedHandler(Control c, bool set, EventHandler handler)
		{
			try
			{
				if (c is CheckBox)
				{
					if (set) {
						((CheckBox)c).CheckedChanged += handler;
					} else {
						((CheckBox)c).CheckedChanged -= handler;
					}
				}
				else if (c is DateTimePicker)
				{
					if (set) {
						((DateTimePicker)c).ValueChanged += handler;
					} else {
						((DateTimePicker)c).ValueChanged -= handler;
					}
				}
				else if (c is LookupComboBox)
				{
					if (set) {
						((LookupComboBox)c).SelectedValueChanged += handler;
					} else {
						((LookupComboBox)c).SelectedValueChanged -= handler;
					}
				}
				else if (c is SelectAllUpDown)
				{
					// Numeric boxes report through Validated, so the handler runs once the entry
					// is validated, not on every keystroke.
					if (set) {
						((SelectAllUpDown)c).Validated += handler;
					} else {
						((SelectAllUpDown)c).Validated -= handler;
					}
				}
				else
				{
					if (set) {
						c.TextChanged += handler;
					} else {
						c.TextChanged -= handler;
					}
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads the value back in the shape setControlValue accepts: 1.0/0.0 for check boxes,
		/// epoch as a double for dates, a double for numeric boxes, the raw SelectedValue for
		/// lookups (a double or a string depending on how the list was built, or null) and Text
		/// otherwise. Returns null if reading throws.
		/// </summary>
		public static object getControlValue(Control c)
		{
			try
			{
				if (c is CheckBox)
				{
					return ((CheckBox)c).Checked? 1.0 : 0.0;
				}
				else if (c is DateTimePicker)
				{
					return (double)ETCU.getEpochFromTime(((DateTimePicker)c).Value);
				}
				else if (c is LookupComboBox)
				{
					return ((LookupComboBox)c).SelectedValue;
				}
				else if (c is SelectAllUpDown)
				{
					return (double)((SelectAllUpDown)c).Value;
				}
				else
				{
					return c.Text;
				}
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Clamps to ±10,000,000, so int.MinValue becomes -10000000 and int.MaxValue becomes
		/// 10000000.
		/// </summary>
		public static decimal getDecimal(int i) {
			if (i > 10000000) {
				return 10000000;
			}
			if (i < -10000000) {
				return -10000000;
			}
			return i;
		}
		/// <summary>
		/// Same clamp for doubles; it also keeps the decimal cast in range, e.g. float.MaxValue
		/// becomes 10000000 instead of overflowing. NaN fails both tests and the cast then throws,
		/// so callers test for NaN first.
		/// </summary>
		public static decimal getDecimal(double i) {
			if (i > 10000000.0) {
				return 10000000;
			}
			if (i < -10000000.0) {
				return -10000000;
			}
			return (decimal)i;
		}
		
		/// <summary>
		/// Reapplies the field's bounds after a unit transform changes. For a SelectAllUpDown it
		/// sets Minimum, Maximum, DecimalPlaces and AllowNegative and returns true. For a
		/// RichTextBox or TextBox it only sets MaxLength from the maximum and returns false, as it
		/// does for any other control.
		/// </summary>
		public static bool updateMinMax(Control c, IFieldInfo infos, com.zalrenex.units.QuantityTransformation transform, IContext context) {
			SelectAllUpDown cu = c as SelectAllUpDown;
			if (cu != null) {
				SelectAllUpDown sd = (SelectAllUpDown)c;
				decimal value = cu.Value;
				// AllowNegative is reset first so the last step can recompute it from the new
				// Minimum.
				cu.AllowNegative = true; 
				decimal cvalue = value;
				// The bounds pass through transform when one is given; the NaN tests below still
				// look at the untransformed values.
				double mind = transform == null ? infos.getMinimum(context) : transform.Transform(infos.getMinimum(context));
				double maxd = transform == null ? infos.getMaximum(context) : transform.Transform(infos.getMaximum(context));
				if (!double.IsNaN(infos.getMinimum(context))) {
					if ((double)cvalue < mind) {
						cvalue = getDecimal(mind);
					}
					cu.Minimum = getDecimal(mind);
				}
				else
				{
					// A missing minimum or maximum gives ±10,000,000 through getDecimal.
					cu.Minimum = getDecimal(int.MinValue);
				}
				if (!double.IsNaN(infos.getMaximum(context)))
				{
					cu.Maximum = getDecimal(maxd);
				}
				else
				{
					cu.Maximum = getDecimal(int.MaxValue);
				}
				
				// Decimal places: 0 for INT fields; otherwise 2, unless a "decimals" tag between 0
				// and 20 overrides it.
				int nbD = 2;
				
				if (infos.getType() == ConfigType.INT) {//decimals = 0
					nbD = 0;
				} else { 
					double decimalsDouble = infos.hasTags() ? infos.getTags().getd("decimals", context) : double.NaN;
					if (!double.IsNaN(decimalsDouble) && decimalsDouble >= 0 && decimalsDouble < 21) {
						nbD = (int)decimalsDouble;
					}
				}
				
				// With a transform, the decimals come from the transformed step of one last digit.
				// Multiply by ten until it reaches 1, and count the multiplications (at most 21).
				// Example: nbD 2 gives a step of 0.01; a factor of 0.5 makes it 0.005, which
				// reaches 5 after three multiplications, so 3 decimals. A factor of 1000 gives 10,
				// so 0 decimals.
				if (transform != null) {
					double iValue = 1.0 / System.Math.Pow(10.0, nbD);
					iValue = System.Math.Abs(transform.Transform(iValue));
					// A transformed step of zero would never reach 1, so nbD is kept as it is.
					if (iValue != 0.0) {
						int indexValue = 0;
						while (iValue < 1 && indexValue < 21) {
							indexValue++;
							iValue *= 10;
						}
						nbD = indexValue;
					}
				}
				
				cu.DecimalPlaces = nbD;
				// Negative entry stays allowed only when the minimum is below zero.
				if (cu.Minimum >= 0) {
					cu.AllowNegative = false;
				}
				
				return true;
			} else if (c is RichTextBox) {
				// For text fields the maximum is a length limit; it is truncated to int.
				double maxlength = infos.getMaximum(context);
				if (!double.IsNaN(maxlength)) {
					((RichTextBox)c).MaxLength = (int)maxlength;
				}
			} else if (c is TextBox) {
				double maxl = infos.getMaximum(context);
				if (!double.IsNaN(maxl)) {
					((TextBox)c).MaxLength = (int)maxl;
				}
			}
			return false;
		}
		/// <summary>
		/// Retries on a background, below-normal thread, so a pending retry does not keep the
		/// process alive. The arguments travel in an object[] because ParameterizedThreadStart
		/// takes a single object.
		/// </summary>
		protected static void setDataSourceAsync(string name, ComboBox cbb, List<object> l, int relaunchAsync) {
			Thread t = new Thread(new ParameterizedThreadStart(setDataSourceAsyncThread));
			t.Priority = ThreadPriority.BelowNormal;
			t.Name = "setDataSourceAsync " + name;
			t.IsBackground = true;
			t.Start(new object[]{name,cbb,l, relaunchAsync});
		}
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Does not matter")]
		protected static void setDataSourceAsyncThread(object o) {
			if (o is object[]) {
				Thread.Sleep(500);
				object[] x = (object[])o;
				string name = (string)x[0];
				ComboBox cbb = (ComboBox)x[1];
				List<object> l = (List<object>)x[2];
				int relaunchAsync = (int)x[3];
				setDataSource(name, cbb,l, relaunchAsync);
			}
		}
		/// <summary>
		/// Binds l to the combo box, showing each item's Translation and keeping its Value. When
		/// called off the UI thread, it reruns itself through Invoke and returns that result. Each
		/// failed attempt schedules another with relaunchAsync lowered by one, so a start value of
		/// 2 allows up to three attempts.
		/// </summary>
		public static bool setDataSource(string name, ComboBox cbb, List<Object> l, int relaunchAsync) {
			try {
				if (cbb.InvokeRequired) {
					return (bool)cbb.Invoke(new Fun<string, ComboBox,  List<Object>, int, bool>(setDataSource),new object[]{name, cbb, l, relaunchAsync});
				}
				// Controls built before they are placed on a form have no BindingContext, and
				// DataSource binding needs one.
				if (cbb.BindingContext == null) {
					cbb.BindingContext = new BindingContext();
				}
				cbb.DataSource = l;
				cbb.DisplayMember = "Translation";
				cbb.ValueMember = "Value";
				
				return true;
			}
			catch (Exception e) {
				// Logs the failure and, while retries remain, tries again later from a background
				// thread.
				Trace.TraceWarning("Error when trying to set DataSource for " + name + " :" + e.ToString());
				if (relaunchAsync > 0) {
					setDataSourceAsync(name,cbb,l, relaunchAsync - 1);
				}
				return false;
			}
		}
		/// <summary>
		/// Same retry pattern as setDataSourceAsync, for updateLookUpValueText.
		/// </summary>
		protected static void updateLookUpValueTextAsync(string name, ComboBox cbb, List<Object> l, int relaunchAsync) {
			Thread t = new Thread(new ParameterizedThreadStart(updateLookUpValueTextAsyncThread));
			t.Priority = ThreadPriority.BelowNormal;
			t.Name = "setDataSourceAsync " + name;
			t.IsBackground = true;
			t.Start(new object[]{name,cbb,l, relaunchAsync});
		}
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Does not matter")]
		protected static void updateLookUpValueTextAsyncThread(object o) {
			if (o is object[]) {
				Thread.Sleep(500);
				object[] x = (object[])o;
				string name = (string)x[0];
				ComboBox cbb = (ComboBox)x[1];
				List<Object> l = (List<Object>)x[2];
				int relaunchAsync = (int)x[3];
				updateLookUpValueText(name, cbb,l, relaunchAsync);
			}
		}
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Does not matter")]
		public static bool updateLookUpValueText(string name, ComboBox cbb, List<Object> l, int relaunchAsync) {
			try {
				if (cbb.InvokeRequired) {
					return (bool)cbb.Invoke(new Fun<string, ComboBox,  List<Object>, int, bool>(updateLookUpValueText),new object[]{name, cbb, l, relaunchAsync});
				}
				// With no items, setting index 0 throws, so the catch path logs the error and
				// retries while retries remain.
				cbb.SelectedIndex = 0;
				if (l != null) {
					if (l.Count > 0) {
						cbb.Text = l[0].ToString();
					} else {
						cbb.Text = "";
					}
				} else {
					if (cbb.Items.Count > 0) {
						cbb.Text = cbb.Items[0].ToString();
					} else {
						cbb.Text = "";
					}
				}
				return true;
			}
			catch (Exception e) {
				Trace.TraceWarning("Error when trying to set Enum value for " + name + " :" + e.ToString());
				if (relaunchAsync > 0) {
					updateLookUpValueTextAsync(name,cbb,l, relaunchAsync - 1);
				}
				return false;
			}
		}
		
		/// <summary>
		/// Turns the field's enum values into TranslatedValue items for a combo box. Double fields
		/// convert ints directly and parse other non-null values with double.TryParse in the
		/// current culture; values that fail to parse, and nulls, are dropped. The label key is
		/// "options.&lt;name&gt;.&lt;value&gt;", with the number formatted invariantly, e.g.
		/// "options.mode.2", and the value's text is the fallback. String fields trim each non-null
		/// value and use it in the same key.
		/// </summary>
		private static List<Object> getChoiceValues(IFieldInfo info, IContext context) {
			List<Object> l = new List<Object>();
			if (info.isInDouble()) {
				object[] doubleEnums = info.getEnumValues(context);
				foreach (object ito in doubleEnums) {
					object iu = ito;
					if (iu is int) {
						iu = (double)(int)iu;
					} else if (! (iu is double) && iu != null) {
						double du;
						if (double.TryParse(iu.ToString(), out du)) {
							iu = du;
						}
					}
					if (iu is double) {
						TranslatedValue<double> td = new TranslatedValue<double>((double)iu);
						td.Translation = info.getTranslation("options." + info.name() + "." + ((double)iu).ToString(System.Globalization.CultureInfo.InvariantCulture), iu.ToString());
						l.Add(td);
					}
				}
			} else {
				object[] stringEnums = info.getEnumValues(context);
				foreach (object string_type in stringEnums) {
					if (string_type != null) {
						TranslatedValue<string> ts = new TranslatedValue<string>(string_type.ToString().Trim());
						ts.Translation = info.getTranslation("options." + info.name() + "." + string_type.ToString().Trim(), string_type.ToString().Trim());
						l.Add(ts);
					}
				}
			}
			return l;
		}
		
		
		
		/// <summary>
		/// Builds the default editor for a field from its enum flag and ConfigType, without looking
		/// at any control-type string. Returns null for never-visible fields unless force is set.
		/// </summary>
		public static Control createBaseControl(VConfig vconfig, KeyValuePair<String,IFieldInfo> infos, Localizer.Localizer localize, bool force, IContext context)
		{
			if (infos.Value.getIsNeverVisible() && !force) {
				return null;
			}
			if (infos.Value.isEnum()) {
				LookupComboBox l = new LookupComboBox();
				l.AutoSize = true;
				l.AutoSizeDropDown = true;
				l.Name = infos.Key;

				// The data source is bound before the text is set, so that updateLookUpValueText
				// finds a first item; the two calls get two and one background retries.
				List<Object> li = getChoiceValues(infos.Value, context);
				
				setDataSource(infos.Key,l,li, 2);
				updateLookUpValueText (infos.Key, l, li, 1);
				
				l.MinimumSize = new Size(110,20);
				return l;
			}
			switch (infos.Value.getType())
			{
				case ConfigType.BOOL:
					CheckBoxToggle q = new CheckBoxToggle();
					// The on/off labels come from the field-specific key, falling back to the
					// shared "_.on"/"_.off" keys; a null result keeps the control's own text.
					string qon = infos.Value.getTranslation("options." + infos.Value.name() + ".on", infos.Value.getTranslation ("_.on", null));
					string qoff = infos.Value.getTranslation("options." + infos.Value.name() + ".off", infos.Value.getTranslation ("_.off", null));
					
					if (qon != null) {
						q.OnText = qon;
					}
					if (qoff != null) {
						q.OffText = qoff;
					}
					return q;	
				// INT: bounds come from the field, clamped to ±10,000,000; whole numbers only.
				case ConfigType.INT:
					SelectAllUpDown v = new SelectAllUpDown();
					v.AllowNegative = true; 
					if (!double.IsNaN(infos.Value.getMinimum(context))) {
						v.Minimum = getDecimal(infos.Value.getMinimum(context));
					} else { 
						v.Minimum = getDecimal(int.MinValue);
					}
					if (!double.IsNaN(infos.Value.getMaximum(context))) {
						v.Maximum = getDecimal(infos.Value.getMaximum(context));
					} else {
						v.Maximum = getDecimal(int.MaxValue);
					}
					v.DecimalPlaces = 0;
					if (v.Minimum >= 0) {
						v.AllowNegative = false;
					}
					return v;
				// DOUBLE: missing bounds use the float extremes, which getDecimal clamps to
				// ±10,000,000. The "decimals" tag (0–20) and the "increment" tag override the step
				// display and the step size.
				case ConfigType.DOUBLE:
					v = new SelectAllUpDown();
					v.AllowNegative = true;
					if (!double.IsNaN(infos.Value.getMinimum(context))) {
						v.Minimum = getDecimal(infos.Value.getMinimum(context));
					}
					else {
						v.Minimum = getDecimal(float.MinValue);
					}
					if (!double.IsNaN(infos.Value.getMaximum(context))) {
						v.Maximum = getDecimal(infos.Value.getMaximum(context));
					}
					else
					{
						v.Maximum = getDecimal(float.MaxValue);
					}
					v.DecimalPlaces = 2;
					double decimalsDouble = infos.Value.hasTags() ? infos.Value.getTags().getd("decimals", context) : double.NaN;
					if (!double.IsNaN(decimalsDouble) && decimalsDouble >= 0 && decimalsDouble < 21) {
						v.DecimalPlaces = (int)decimalsDouble;
					}
					double incrementDouble = infos.Value.hasTags() ? infos.Value.getTags().getd("increment", context) : double.NaN;
					if(!double.IsNaN(incrementDouble)) {
						v.Increment = (decimal)incrementDouble;
					}
					if (v.Minimum >= 0) {
						v.AllowNegative = false;
					}
					return v;
				// The date format follows the current UI culture's short date pattern; DATETIME
				// appends its short time pattern.
				case ConfigType.DATE:
				case ConfigType.DATETIME:
					DateTimePicker w = new DateTimePicker();
					w.Format = DateTimePickerFormat.Custom;
					w.CustomFormat = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern;
					if (infos.Value.getType() == ConfigType.DATETIME)
					{
						w.CustomFormat = w.CustomFormat + " " + Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortTimePattern;
					}
					return w;
				case ConfigType.TIMEZONE:
					return new TimezoneChooserUser();
				// TIME: bounds default to 0 and int.MaxValue. The forcedSeconds/Minutes/Hours/Days
				// tags each fix one part, and one variable is reused to read all four.
				case ConfigType.TIME:
					TimeControl ti = new TimeControl();
					if (!double.IsNaN(infos.Value.getMinimum(context)))
					{
						ti.MinimumValue = (int)infos.Value.getMinimum(context);
					}
					else
					{
						ti.MinimumValue = 0; 
					}
					if (!double.IsNaN(infos.Value.getMaximum(context)))
					{
						ti.MaximumValue = (int)infos.Value.getMaximum(context);
					}
					else
					{
						ti.MaximumValue = int.MaxValue; 
					}
					double forcedSeconds = infos.Value.hasTags() ? infos.Value.getTags().getd("forcedSeconds", context) : double.NaN;
					if (!double.IsNaN(forcedSeconds)) {
						ti.FixedSeconds = (int)forcedSeconds;
					}
					forcedSeconds = infos.Value.hasTags() ? infos.Value.getTags().getd("forcedMinutes", context) : double.NaN;
					if (!double.IsNaN(forcedSeconds)) {
						ti.FixedMinutes = (int)forcedSeconds;
					}
					forcedSeconds = infos.Value.hasTags() ? infos.Value.getTags().getd("forcedHours", context) : double.NaN;
					if (!double.IsNaN(forcedSeconds)) {
						ti.FixedHours = (int)forcedSeconds;
					}
					forcedSeconds = infos.Value.hasTags() ? infos.Value.getTags().getd("forcedDays", context) : double.NaN;
					if (!double.IsNaN(forcedSeconds)) {
						ti.FixedDays = (int)forcedSeconds;
					}
					return ti;
				// CRON: the candidate list below is trimmed by the field's minimum and maximum.
				// Options decide whether zero is allowed and whether multiple or complex
				// expressions are allowed.
				case ConfigType.CRON:
					MultiCronTime ct = new MultiCronTime();
					double[] possibleValues = new double[]{0.01,0.05,0.1,0.2,0.3,1,2,3,5,6,10,15,20,30,60,120,180,240,360,720,1440};
					bool canBeEqualZero = true;
					bool sentMinMax = false;
					
					// When UI options are present they are the only source for these settings, and
					// the tags are ignored.
					if (infos.Value.getUiOptions(context) != null)
					{
						foreach (string ks in infos.Value.getUiOptions(context))
						{
							// "forcedMinutes" may carry an offset suffix, e.g. "forcedMinutes5"
							// adds 5. The base is the integer read after the first dash of the
							// device id, and it is used only when the dash is not the first
							// character.
							if (ks.StartsWith("forcedMinutes", StringComparison.InvariantCultureIgnoreCase)) {
								int add = 0;
								if (ks.Length > "forcedMinutes".Length) {
									int? ad = StringUtilities.getIntValue(ks, "forcedMinutes".Length, ks.Length);
									if (ad.HasValue) {
										add = ad.Value;
									}
								}
								string deviceString = vconfig.getController().getDeviceId();
								if (deviceString != null) {
									int indexOfMinus = deviceString.IndexOf('-');
									if (indexOfMinus > 0) {
										ct.setForcedMinutes(StringUtilities.getIntValue(deviceString, indexOfMinus+1, 100) + add);
										ct.setForcedSeconds(StringUtilities.getIntValue(deviceString, indexOfMinus+1, 100) + 30); // adding 30 seconds because of Avel modem replies...
									}
								}
							} else if (String.Equals(ks, "notNull", StringComparison.InvariantCultureIgnoreCase)){
								canBeEqualZero = false;
							} else if (String.Equals(ks, "simple", StringComparison.InvariantCultureIgnoreCase)){
								ct.setCanBeMultipleCron(false);
								ct.setCanBeComplexCron(false);
							} else if (String.Equals(ks, "notMulti", StringComparison.InvariantCultureIgnoreCase)){
								ct.setCanBeMultipleCron(false);
							} else if (String.Equals(ks, "notComplex", StringComparison.InvariantCultureIgnoreCase)){
								ct.setCanBeComplexCron(false);
							}
						}
					}
					else
					{
						// Tag path: "null" (default true) allows zero; "simple" turns off both
						// multiple and complex expressions; "complex" or "multi" set to false turn
						// off one each.
						canBeEqualZero = infos.Value.hasTags() ? infos.Value.getTags().getb("null", context, true) : true;
						if (infos.Value.getTagb("simple", context, false)) {
							ct.setCanBeMultipleCron(false);
							ct.setCanBeComplexCron(false);
						}
						if (!infos.Value.getTagb("complex", context, true)) {
							ct.setCanBeComplexCron(false);
						}
						if (!infos.Value.getTagb("multi", context, true)) {
							ct.setCanBeMultipleCron(false);
						}
						double fm = infos.Value.getTagd("forcedMinutes", context);
						if (!double.IsNaN(fm))
						{
							string deviceString = vconfig.getController().getDeviceId();
							if (deviceString != null) {
								int indexOfMinus = deviceString.IndexOf('-');
								if (indexOfMinus > 0) {
									// A positive tag adds to the number from the device id; zero
									// or negative forces its absolute value, e.g. -15 forces
									// minute 15 and second 0.
									if (fm > 0) {
										ct.setForcedMinutes(StringUtilities.getIntValue(deviceString, indexOfMinus+1, 100) + (int)fm);
										ct.setForcedSeconds(StringUtilities.getIntValue(deviceString, indexOfMinus+1, 100) + 30); // adding 30 seconds because of Avel modem replies...
									} else {
										ct.setForcedMinutes(-(int)fm);
										ct.setForcedSeconds(0);
									}
								}
							}
						}
						double fs = infos.Value.getTagd("forcedSeconds", context);
						if (!double.IsNaN(fs))
						{
							string deviceString = vconfig.getController().getDeviceId();
							if (deviceString != null) {
								int indexOfMinus = deviceString.IndexOf('-');
								if (indexOfMinus > 0) {
									// Seconds follow the same rule as minutes: a positive tag
									// offsets the device number, otherwise its absolute value is
									// used.
									if (fs > 0) {
										ct.setForcedSeconds(StringUtilities.getIntValue(deviceString, indexOfMinus+1, 100) + (int)fs);
									} else {
										ct.setForcedSeconds(-(int)fs);
									}
								}
							}
						}
					}
					
					// The minimum trim finds the first candidate at or above the minimum (1 when
					// unset) and drops everything before it, then prepends 0 when zero is allowed.
					// Example: a minimum of 1 finds index 5 and yields [0,1,2,3,...,1440] with 17
					// values, or 16 without the 0. If the first candidate already qualifies, or
					// none does, the list is unchanged and no 0 is prepended.
					if (!double.IsNaN(infos.Value.getMinimum(context)) || ! sentMinMax)
					{
						double[] temp;
						int index = -1;
						double inMin = infos.Value.getMinimum(context);
						if (double.IsNaN(inMin)) {
							inMin = 1;//so that it will have same result from variable specifications
						}
						for (int i = 0; i < possibleValues.Length && index < 0; i++) {
							if (possibleValues[i] >= inMin) {
								index = i;
							}
						}
						if (index > 0) {
							if (canBeEqualZero) {
								temp = new double[possibleValues.Length - index+1];
								Array.Copy(possibleValues, index, temp, 1, temp.Length-1);
								temp[0] = 0;
							} else {
								temp = new double[possibleValues.Length - index];
								Array.Copy(possibleValues, index, temp, 0, temp.Length);
							}
							possibleValues = temp;
						}
					} else if (!canBeEqualZero) {
						double[] temp = new double[possibleValues.Length - 1];
						Array.Copy(possibleValues, 1, temp, 0, temp.Length);
						possibleValues = temp;
					}
					// The maximum trim keeps candidates up to the last one at or below the
					// maximum. Example: with [0,1,2,...] and a maximum of 60, 60 sits at index 10,
					// so 11 values remain; index 0 or no match leaves the list unchanged.
					if (!double.IsNaN(infos.Value.getMaximum(context))) {
						double[] temp;
						int index = -1;
						double inMax = infos.Value.getMaximum(context);
						for (int i = possibleValues.Length-1; i >= 0 && index < 0; i--) {
							if (possibleValues[i] <= inMax) {
								index = i;
							}
						}
						if (index > 0) {
							temp = new double[index + 1];
							Array.Copy(possibleValues, 0,temp, 0, index + 1);
							possibleValues = temp;
						}
					}
					ct.setPossibleValues(possibleValues);
					
					return ct;
				// TABLE: columns come from the extra infos, which are also handed to the control;
				// otherwise from the comma-separated "column" tag.
				case ConfigType.TABLE:
					TableTypeControl tt = new TableTypeControl();
					tt.LocalizerLocal = infos.Value.getTemplate().getResourceManager();
					if (infos.Value.getExtraInfos(context) != null) {
						List<String> colhelper = new List<string>();
						foreach (string k in infos.Value.getExtraInfos(context)) {
							colhelper.Add(k);
						}
						tt.Columns = colhelper.ToArray();
						tt.Infos = infos;
					} else {
						tt.Columns = infos.Value.getTags().getValueArrayOrByDelimiter("column",",",context);
					}
					return tt;
				// STRING_ARRAY: allowed sensors come from non-empty extra infos, otherwise from
				// the "device" tag; the sensors are initialised before the controller is set.
				case ConfigType.STRING_ARRAY:
					SensorChooseControl scc = new SensorChooseControl();
					if (infos.Value.getExtraInfos(context) != null && infos.Value.getExtraInfos(context).Length > 0) {
						List<String> colhelper = new List<string>();
						foreach (string k in infos.Value.getExtraInfos(context)) {
							colhelper.Add(k);
						}
						scc.AllowedSensors = colhelper.ToArray();
					} else {
						scc.AllowedSensors = infos.Value.getTags().getValueArrayOrByDelimiter("device",",",context);
					}
					scc.initSensors(true);
					scc.setController(vconfig.getController());
					return scc;
				// Any other type gets a text box, limited in length by the maximum when one is
				// set.
				default:
					SelectAllTextBox x = new SelectAllTextBox();
					if (!double.IsNaN(infos.Value.getMaximum(context))) {
						x.MaxLength = (int)infos.Value.getMaximum(context);
					}
					return x;
			}
		}
		
		/// <summary>
		/// Chooses the editor from the field's exact, case-sensitive control-type string and falls
		/// back to createBaseControl. It then names the control after the key, disables it when the
		/// field is not enabled, preloads the default or null value and configures action controls.
		/// Any exception is logged and gives null.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Does not matter")]
		public static Control createControl(VConfig vconfig, KeyValuePair<String,IFieldInfo> infos, Localizer.Localizer localize, bool force, IContext context)
		{
			try {
				if (infos.Value.getIsNeverVisible() && !force) {
					return null;
				}
				
				Control c = null;
				if (String.IsNullOrEmpty(infos.Value.getControlType()))
				{
					c = createBaseControl(vconfig, infos, localize, force, context);
				}
				else
				{
					// "none" and "group" get no editor.
					if (infos.Value.getControlType() == "none" || infos.Value.getControlType() == "group")
					{
						return null;
					} else if (infos.Value.getControlType() == "html")
					{
						// The HTML panel returns at once, so it skips naming, enabling, default
						// values and action setup; image loading and link clicks are passed to
						// vconfig's handlers.
						HtmlPanel hp = new HtmlPanel();
						hp.Font = vconfig.Font;
						hp.ImageLoad += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs>(vconfig.html_ImageLoad);
						hp.LinkClicked += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs>(vconfig.html_LinkClicked);
						hp.Margin = new Padding(0,0,0,0);
						hp.Padding = new Padding(0,0,0,0);
						hp.MinimumSize = new Size(20, 20);
						hp.AutoScroll = false;
						c = hp;
						return c;
					}
					else if (infos.Value.getControlType() == "textarea")
					{
						RichTextBox rtb = new RichTextBox();
						rtb.MinimumSize = new Size(120, 50);
						if (!double.IsNaN(infos.Value.getMaximum(context))) {
							rtb.MaxLength = (int)infos.Value.getMaximum(context);
						}
						c = rtb;
					}
					else if (infos.Value.getControlType() == "phone")
					{
						// "phone" and "choice" use the type-based default editor.
						c = createBaseControl(vconfig, infos, localize, force, context);
					}
					else if (infos.Value.getControlType() == "time")
					{
						// Same bounds as the TIME editor in createBaseControl, but without the
						// forced-part tags.
						TimeControl ti = new TimeControl();
						if (!double.IsNaN(infos.Value.getMinimum(context)))
						{
							ti.MinimumValue = (int)infos.Value.getMinimum(context);
						}
						else
						{
							ti.MinimumValue = 0; 
						}
						if (!double.IsNaN(infos.Value.getMaximum(context)))
						{
							ti.MaximumValue = (int)infos.Value.getMaximum(context);
						}
						else
						{
							ti.MaximumValue = int.MaxValue; 
						}
						c = ti;
					}
					else if (infos.Value.getControlType() == "pin")
					{
						// "pin", "apn" and "rat" share PinChooseControl in different modes and
						// report clicks to vconfig.pinValidate_Click; "rat" also gets the field's
						// translated choices.
						c = new PinChooseControl();
						c.Click += new EventHandler(vconfig.pinValidate_Click);
					}
					else if (infos.Value.getControlType() == "apn")
					{
						c = new PinChooseControl(PinChooseControl.ModemConfigType.APN, null);
						c.Click += new EventHandler(vconfig.pinValidate_Click);
					}
					else if (infos.Value.getControlType() == "rat")
					{
						c = new PinChooseControl(PinChooseControl.ModemConfigType.TECHNO, getChoiceValues(infos.Value, context));
						c.Click += new EventHandler(vconfig.pinValidate_Click);
					}
					else if (infos.Value.getControlType() == "VCalibrate")
					{
						c = new VCalibrateControl();
						c.Click += new EventHandler(vconfig.calibrate_Click);
					}
					else if (infos.Value.getControlType() == "V2GetMeasure")
					{
						c = new V2GetMeasureUsControl();
						c.Click += new EventHandler(vconfig.v2Measure_Click);
					}
					else if (infos.Value.getControlType() == "GCalibrate")
					{
						// The generic calibration control is configured from the field's unit and
						// its "data", "command" and "remove" tags.
						c = new GenericCalibrateControl();
						((GenericCalibrateControl)c).setOptions(vconfig.getController(),infos.Value.getUnit(context),infos.Value.getTagS("data", context),infos.Value.getTagS("command", context),infos.Value.getTagb("remove", context, false));
					}
					else if (infos.Value.getControlType() == "periph") {
						// Peripheral types come from the UI options when present, otherwise from
						// the "periph" tag; enum fields also pass their allowed values.
						ChoosePeriphControl cp = new ChoosePeriphControl();
						cp.setController(vconfig.getController());
						if (infos.Value.getUiOptions(context) != null && infos.Value.getUiOptions(context).Length > 0) {
							cp.setPeriphType(infos.Value.getUiOptions(context));
						} else if (infos.Value.hasTags()) {
							cp.setPeriphType(infos.Value.getTags().getValueArrayOrByDelimiter("periph",",",context));
						}
						if (infos.Value.isEnum()) {
							cp.setEnumValues(infos.Value.getEnumValues(context));
						}
						c = cp;
					}
					else if (infos.Value.getControlType() == "SmsTest")
					{
						SmsTestControl cp = new SmsTestControl();
						cp.setController(vconfig.getController());
						c = cp;
					}
					else if (infos.Value.getControlType() == "TestRetrieve")
					{
						TestRetrieveControl cp = new TestRetrieveControl();
						cp.setController(vconfig.getController());
						// UI options configure the control when present; otherwise only the
						// "command" tag does.
						if (infos.Value.getUiOptions(context) != null) {
							cp.setOptions(infos.Value.getUiOptions(context));
						} else {
							cp.setCommand(infos.Value.getTagS("command", context));
						}
						c = cp;
					} 
					else if (infos.Value.getControlType() == "DoProcess")
					{
						// DoProcess and DoAction differ in the constructor flag; both take extras
						// from the extra infos when present, else from the field itself.
						TestProcessControl cp = new TestProcessControl(true);
						cp.setController(vconfig.getController());
						if (infos.Value.getExtraInfos(context) != null) {
							cp.setExtras(infos.Value.getExtraInfos(context));
						} else {
							cp.setExtras(infos.Value, context);
						}
						c = cp;
					} 
					else if (infos.Value.getControlType() == "DoAction")
					{
						TestProcessControl cp = new TestProcessControl(false);
						if (infos.Value.getExtraInfos(context) != null) {
							cp.setExtras(infos.Value.getExtraInfos(context));
						} else {
							cp.setExtras(infos.Value, context);
						}
						cp.setController(vconfig.getController());
						c = cp;
					}
					else if (infos.Value.getControlType() == "ModemDiag")
					{
						ModemDiagControl bi = new ModemDiagControl();
						bi.setController(vconfig.getController());
						c = bi;
					}
					else if (infos.Value.getControlType() == "VDevices")
					{
						VBridgeBoxSensorChooser bx = new VBridgeBoxSensorChooser();
						bx.setController(vconfig.getController());
						c = bx;
					}
					else if (infos.Value.getControlType() == "label")
					{
						// "label" is shown as a read-only text box so the value can still be
						// selected.
						c = new SelectAllTextBox();
						((TextBox)c).ReadOnly = true;
					}
					else if (infos.Value.getControlType() == "choice")
					{
						c = createBaseControl(vconfig, infos, localize, force, context);
					}
					// An unknown control-type string leaves c null and falls back to the
					// type-based editor.
					if (c == null) {
						c = createBaseControl(vconfig, infos, localize, force, context);
					}
				}
				if (c != null)
				{
					if (infos.Value.getIsEnabled(context) == false) {
						c.Enabled = false;
					}
					c.Name = infos.Key;
					double defaultValue = double.NaN;
					string defaultValueString = null;
					// A "default" tag wins over the field's null value. Its number comes from
					// getTagd and a string default is kept as well; double fields pass the number
					// as the value object.
					object defaultValueObject = infos.Value.hasTags() ? infos.Value.getTags().get("default", context) : null;
					if (defaultValueObject != null) {
						defaultValue = infos.Value.getTagd("default", context);
						if (defaultValueObject is string) {
							defaultValueString = (string)defaultValueObject;
						}
						if (infos.Value.isInDouble()) {
							defaultValueObject = defaultValue;
						}
						setControlValue(c, defaultValueObject, defaultValueString, defaultValue);
					}
					else if (infos.Value.getNullable(context)){
						defaultValueObject = infos.Value.getNullValue(context);
						if (defaultValueObject is string) {
							defaultValueString = (string)defaultValueObject;
						} else if (defaultValueObject is double) {
							defaultValue = (double)defaultValueObject;
						}
						setControlValue(c, defaultValueObject, defaultValueString, defaultValue);
					}
				}
				
				// Action controls read "save": true or nonzero passes null, while false or zero
				// passes an empty array. A string or missing tag passes the tag's comma-separated
				// values. A "diag" tag, when present, turns diagnostics on when nonzero.
				if (infos.Value != null && c is ILaunchActionControl && infos.Value.hasTags()) {
					object saveTag = infos.Value.hasTags() ? infos.Value.getTags().get("save", context) : null;
					if (saveTag != null && ! (saveTag is string)) {
						if (saveTag is bool) {
							((ILaunchActionControl)c).setDoSave((bool)saveTag ? null : new string[0]);
						} else if (saveTag is double) {
							((ILaunchActionControl)c).setDoSave(((double)saveTag) != 0 ? null : new string[0]);
						}
					} else {
						((ILaunchActionControl)c).setDoSave(infos.Value.getTags().getValueArrayOrByDelimiter("save",",",context));
					}
					double doDiag = infos.Value.getTagd("diag", context);
					if (!double.IsNaN(doDiag)) {
						((ILaunchActionControl)c).setDoDiag(doDiag != 0);
					}
				}
				return c;
			}
			catch (Exception ex) {
				// Errors are logged with the field key so the failing field can be found; the
				// method then returns null.
				Trace.TraceWarning("Error when trying to create control for " + infos.Key + " :" + ex.ToString() + "\n" + ex.StackTrace);
			}
			return null;
		}
		
	}
}
