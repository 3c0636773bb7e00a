using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Net.Miginfocom.Winforms;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	/// <summary>
	/// Field holding a table of numbers: shows the number of lines and edits the table in a VTable
	/// dialog. Text is the table as tab-separated invariant text, one row a line; Value the same
	/// table as rows of numbers.
	/// </summary>
	public class TableTypeControl : MigLayout
	{
		private string _text = string.Empty;
		private string[] _columns;
		private ResourceManager _localizerLocal;
		private string _formTitle;
		private KeyValuePair<string, IFieldInfo> _infos;
		private Label _lblSummary;
		private Button _btnEdit;

		public event EventHandler ValueChanged;

		public TableTypeControl()
			: base("hidemode 1, flowx,gap 0,ins 0, nocache")
		{
			SuspendLayout();
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			_lblSummary = new Label();
			_lblSummary.AutoSize = true;
			_btnEdit = new Button();
			_btnEdit.AutoSize = true;
			_btnEdit.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			_btnEdit.Text = TranslationManager.Default.getTranslation("TableTypeControl_Edit", "Edit...");
			_btnEdit.Click += new EventHandler(edit_Click);
			add(_lblSummary, "aligny center");
			add(_btnEdit, "gapx 5");
			updateSummary();
			ResumeLayout();
		}

		public string[] Columns
		{
			get { return _columns; }
			set { _columns = value; }
		}

		public ResourceManager LocalizerLocal
		{
			get { return _localizerLocal; }
			set { _localizerLocal = value; }
		}

		/// <summary>
		/// Title of the edit dialog; without one it comes from the field (Infos).
		/// </summary>
		public string FormTitle
		{
			get { return _formTitle; }
			set { _formTitle = value; }
		}

		public KeyValuePair<string, IFieldInfo> Infos
		{
			get { return _infos; }
			set { _infos = value; }
		}

		public override string Text
		{
			get { return _text; }
			set
			{
				string text = value ?? string.Empty;
				if (text == _text)
					return;
				_text = text;
				updateSummary();
				OnTextChanged(EventArgs.Empty);
				if (ValueChanged != null)
					ValueChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Rows of the table; empty or unreadable cells read as 0, rows without a number are left out.
		/// </summary>
		public double[][] Value
		{
			get
			{
				List<double[]> rows = new List<double[]>();
				foreach (string line in _text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] cells = line.Split('\t');
					double[] row = new double[cells.Length];
					bool used = false;
					for (int i = 0; i < cells.Length; i++)
					{
						if (double.TryParse(cells[i], NumberStyles.Float, CultureInfo.InvariantCulture, out row[i]))
							used = true;
					}
					if (used)
						rows.Add(row);
				}
				return rows.ToArray();
			}
			set
			{
				StringBuilder sb = new StringBuilder();
				if (value != null)
				{
					foreach (double[] row in value)
					{
						if (row == null)
							continue;
						if (sb.Length > 0)
							sb.AppendLine();
						for (int i = 0; i < row.Length; i++)
						{
							if (i > 0)
								sb.Append('\t');
							sb.Append(row[i].ToString(CultureInfo.InvariantCulture));
						}
					}
				}
				Text = sb.ToString();
			}
		}

		private void updateSummary()
		{
			_lblSummary.Text = string.Format(TranslationManager.Default.getTranslation("TableTypeControl_Lines", "{0} lines"), Value.Length);
		}

		private string getFormTitle()
		{
			if (!string.IsNullOrEmpty(_formTitle))
				return _formTitle;
			if (_infos.Value != null)
				return _infos.Value.getTranslation("options." + _infos.Value.name(), _infos.Key, null);
			return TranslationManager.Default.getTranslation("TableTypeControl_Title", "Table");
		}

		private void edit_Click(object sender, EventArgs e)
		{
			VTable table = new VTable();
			table.LocalizerLocal = _localizerLocal;
			table.Text = getFormTitle();
			if (table.ShowDialog(_text, _columns ?? new string[0]))
			{
				Text = table.getText();
			}
			table.Dispose();
		}
	}
}
