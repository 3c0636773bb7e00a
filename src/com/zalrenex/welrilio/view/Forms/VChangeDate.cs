using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// One row of VChangeDateForm: the dates of one recording and the corrected date of its last
	/// data. The offset is the correction in seconds.
	/// </summary>
	public class VChangeDate : UserControl
	{
		/// <summary>
		/// Dates up to this year come from a device clock that was never set.
		/// </summary>
		private const int UNSET_CLOCK_YEAR = 2001;

		private string _id;
		private DateTime _last;
		private Label _lblSensor;
		private Label _lblDescription;
		private Label _lblDates;
		private Label _lblNewDate;
		private DateTimePicker _dtNewLast;
		private Label _lblOffset;

		public VChangeDate()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows one recording; the proposed offset places its last data at last + offset.
		/// </summary>
		public void setValue(string id, string sensor, string description, DateTime fileDate, DateTime first, DateTime last, long offset)
		{
			_id = id;
			_last = last;
			_lblSensor.Text = sensor;
			_lblDescription.Text = description;
			_lblDescription.Visible = !string.IsNullOrEmpty(description);
			_lblDates.Text = string.Format(TranslationManager.Default.getTranslation("VChangeDate_Dates", "File: {0}   First: {1}   Last: {2}"),
				fileDate, first, last);
			DateTime newLast = last.AddSeconds(offset);
			if (newLast < _dtNewLast.MinDate) newLast = _dtNewLast.MinDate;
			if (newLast > _dtNewLast.MaxDate) newLast = _dtNewLast.MaxDate;
			_dtNewLast.Value = newLast;
			updateOffsetText();
		}

		public string getId()
		{
			return _id;
		}

		public long getOffset()
		{
			return (long)(_dtNewLast.Value - _last).TotalSeconds;
		}

		private void updateOffsetText()
		{
			long offset = getOffset();
			_lblOffset.Text = (offset < 0 ? "-" : "+") + StringUtilities.getTimeSpanString(TimeSpan.FromSeconds(Math.Abs(offset)), null, false, false);
		}

		/// <summary>
		/// Sums up a recording: measures count, measures dated by a set clock, first and last
		/// dates, and the positions out of time order or without time. Only measures holding the
		/// probe are counted when one is given.
		/// </summary>
		public static void updateInfosFromReleve(IMeasurement[] measures, ref int nMeasures, ref int nBinSafe, ref DateTime firstMeasure, ref DateTime firstData, ref DateTime firstDataDate, ref DateTime lastData, List<int> nMeasPosBadChronoOrMissingTymePart, IDataTypeProbe probe)
		{
			if (measures == null)
				return;
			DateTime previous = DateTime.MinValue;
			for (int i = 0; i < measures.Length; i++)
			{
				IMeasurement m = measures[i];
				if (m == null)
					continue;
				if (probe != null && Array.IndexOf(m.getDataTypes(), probe) < 0)
					continue;
				nMeasures++;
				DateTime t = m.getTime();
				if (t == DateTime.MinValue || t == ETCU.EPOCH0 || t < previous)
				{
					if (nMeasPosBadChronoOrMissingTymePart != null)
						nMeasPosBadChronoOrMissingTymePart.Add(i);
				}
				previous = t;
				if (t < firstMeasure)
					firstMeasure = t;
				if (t > lastData)
					lastData = t;
				if (t.Year > UNSET_CLOCK_YEAR)
				{
					nBinSafe++;
					if (t < firstDataDate)
						firstDataDate = t;
				}
				else if (t > firstData)
				{
					// latest date given by the unset clock: the data the offset must move
					firstData = t;
				}
			}
		}

		/// <summary>
		/// Text of the summary made by updateInfosFromReleve, one line each.
		/// </summary>
		public static string getDescription(int nMeasures, int nBinSafe, DateTime firstMeasure, DateTime firstData, DateTime firstDataDate, DateTime lastData, List<int> nMeasPosBadChronoOrMissingTymePart, CultureInfo culture)
		{
			if (culture == null)
				culture = CultureInfo.CurrentCulture;
			TranslationManager tm = TranslationManager.Default;
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_Measures", "{0} measures", culture), nMeasures));
			if (nMeasures == 0)
				return sb.ToString();
			sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_Dated", "{0} measures dated by the device clock", culture), nBinSafe));
			sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_First", "First measure: {0}", culture), firstMeasure));
			if (firstData > DateTime.MinValue)
				sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_Undated", "Last measure before the clock was set: {0}", culture), firstData));
			if (firstDataDate < DateTime.MaxValue)
				sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_FirstDated", "First measure dated by the clock: {0}", culture), firstDataDate));
			sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_Last", "Last measure: {0}", culture), lastData));
			if (nMeasPosBadChronoOrMissingTymePart != null && nMeasPosBadChronoOrMissingTymePart.Count > 0)
				sb.AppendLine(string.Format(culture, tm.getTranslation("VChangeDate_Description_BadChrono", "{0} measures out of time order or without time", culture), nMeasPosBadChronoOrMissingTymePart.Count));
			return sb.ToString();
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			_lblSensor = new Label();
			_lblSensor.AutoSize = true;
			_lblSensor.Font = new Font(Font, FontStyle.Bold);
			_lblDescription = new Label();
			_lblDescription.AutoSize = true;
			_lblDates = new Label();
			_lblDates.AutoSize = true;
			_lblNewDate = new Label();
			_lblNewDate.AutoSize = true;
			_lblNewDate.Anchor = AnchorStyles.Left;
			_lblNewDate.Text = TranslationManager.Default.getTranslation("VChangeDate_NewLastDate", "Date of the last data:");
			_dtNewLast = new DateTimePicker();
			_dtNewLast.Format = DateTimePickerFormat.Custom;
			_dtNewLast.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss";
			_dtNewLast.Width = 160;
			_dtNewLast.ValueChanged += delegate { updateOffsetText(); };
			_lblOffset = new Label();
			_lblOffset.AutoSize = true;
			_lblOffset.Anchor = AnchorStyles.Left;

			FlowLayoutPanel datePanel = new FlowLayoutPanel();
			datePanel.AutoSize = true;
			datePanel.WrapContents = false;
			datePanel.Controls.Add(_lblNewDate);
			datePanel.Controls.Add(_dtNewLast);
			datePanel.Controls.Add(_lblOffset);

			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.AutoSize = true;
			panel.FlowDirection = FlowDirection.TopDown;
			panel.WrapContents = false;
			panel.Dock = DockStyle.Fill;
			panel.Controls.Add(_lblSensor);
			panel.Controls.Add(_lblDescription);
			panel.Controls.Add(_lblDates);
			panel.Controls.Add(datePanel);
			Controls.Add(panel);

			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			BorderStyle = BorderStyle.FixedSingle;
			Name = "VChangeDate";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
