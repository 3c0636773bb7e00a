/*
 * A dockable tool window with four tabs for inspecting the active device. The Properties tab
 * merges the device's current and loaded parameter dictionaries into one filterable list, and its
 * HTML panel collects template warnings and errors raised through TemplateReadingInfo.NEW_INFO.
 * The Expression tab parses and evaluates typed text with the device's MathParser against a chosen
 * context, with syntax colouring and autocomplete built lazily from the parser's default
 * operators. The Template Problems tab lists TemplateReadingInfo.LIST and can reload
 * configuration, while the WS tab shows the shared WSMsg.Messages list, rebound at most every 500
 * ms by a timer. The window also registers itself as the static changed-files hook so saved files
 * can be edited in a temporary folder before they are written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrightIdeasSoftware;
using com.zalrenex.welrilio.model;
using com.zalrenex.parser;
using FastColoredTextBoxNS;
using Microsoft.Win32;
using Newtonsoft.Json;
using WeifenLuo.WinFormsUI.Docking;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls {
	using System.Threading;
	using System.Diagnostics;

	public partial class showValues : MyDockContent , IHookOnChangedFiles {
		#region Properties


		///--------------------------------------
		/// <summary>
		/// Default is in right dock
		/// </summary>
		public override DockState DefaultDockState {
			get {
				return DockState.DockRight;
			}
		}

		#endregion

		/// <summary>
		/// Created by parserPrepareAutoComplete and bound to _txtExpression; _txtExpression_KeyDown
		/// relies on it existing.
		/// </summary>
		private AutocompleteMenu popupMenu;
		/// <summary>
		/// These five regexes are built together on the first text change in either editor and then
		/// shared by the expression and WS editors' highlighting; a null string regex is the signal
		/// that they are not built yet.
		/// </summary>
		private Regex _mathParserStringRegex;
		private Regex _mathParserNumberRegex;
		private Regex _mathParserKeywordRegex;
		private Regex _mathParserFunctionsRegex;
		private Regex _mathParserVarRegex;

		public showValues()
		{
			InitializeComponent();

			HideOnClose = true;
			_doNotClose = true;
			// Models of this list are Triplet values built in refreshBtn_Click (key, current
			// value, loaded value); the nullable cast filters out any other model type.
			olvFast.FormatRow += (sender, args) => {
				var info = args.Model as Triplet<string, object, object>?;
				if(info==null) {
					return;
				}
				if (!CDevice.DebugEmulation) {
					switch (info.Value.Key.ToLowerInvariant()) {
						default:
							break;
					}
				}
			};
			// Colours template problem rows by trace level: errors red, verbose dark grey,
			// warnings orange; other levels keep the default colour.
			_lstTemplateProblems.FormatRow += (sender, args) => {
				var info = args.Model as TemplateReadingInfo;
				if (info == null) {
					return;
				}
				switch (((TemplateReadingInfo) args.Model).Level) {
					case TraceLevel.Error:
						args.Item.ForeColor = Color.FromArgb(190, 60, 60);
						break;
					case TraceLevel.Verbose:
						args.Item.ForeColor = Color.FromArgb(50, 50, 50);
						break;
					case TraceLevel.Warning:
						args.Item.ForeColor = Color.FromArgb(244, 128, 36);
						break;
				}
			};

			InitTemplateProblemsListview();

			// The compare button is shown when either a registered compare tool or a "code"
			// executable on PATH is found; the PATH lookup starts a "where" process during
			// construction.
			if (getWinMergePath() != null || getVSCodePath()!=null) {
				_btnWinMerge.Visible = true;
			}

			// The combo binds directly to the shared message list, and each list change only bumps
			// a counter; the timer below turns bursts of changes into a single rebind.
			WSMsg.AddMessages=true;
			_cmbWs.DataSource = WSMsg.Messages;
			WSMsg.Messages.ListChanged += model_ListChanged;

			_cmbWs.SelectedValueChanged += _cmbWs_SelectedValueChanged;
			_cmbWs.ValueMember = "Value";
			_cmbWs.DisplayMember = "Display";

			// Same colouring as txtExpression_TextChanged, plus folding markers on braces; the
			// styles come from _txtExpression's highlighter, and any exception during highlighting
			// is swallowed so typing is never interrupted.
			_txtWs.TextChanged += (sender, e) =>
			{
				try
				{
					if (_txtWs.SyntaxHighlighter == null)
					{
						_txtWs.SyntaxHighlighter = new SyntaxHighlighter();
					}

					e.ChangedRange.ClearFoldingMarkers();
					e.ChangedRange.ClearStyle(_txtWs.SyntaxHighlighter.StringStyle, _txtWs.SyntaxHighlighter.NumberStyle, _txtWs.SyntaxHighlighter.KeywordStyle, _txtWs.SyntaxHighlighter.FunctionsStyle);

					e.ChangedRange.tb.LeftBracket = '(';
					e.ChangedRange.tb.RightBracket = ')';
					e.ChangedRange.tb.LeftBracket2 = '{';
					e.ChangedRange.tb.RightBracket2 = '}';
					e.ChangedRange.tb.BracketsHighlightStrategy = BracketsHighlightStrategy.Strategy2;


					if (_mathParserStringRegex == null) {
						parserPrepareAutoComplete();
					}

					e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.BrownStyle, _mathParserStringRegex);
					e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.MagentaStyle, _mathParserNumberRegex);
					e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.BlueStyle, _mathParserKeywordRegex);
					e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.MaroonStyle, _mathParserFunctionsRegex);
					e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.GreenStyle, _mathParserVarRegex);

					//fold markers
					e.ChangedRange.SetFoldingMarkers("{", "}");

				}
				catch { }
			};

			// The Edit button is only offered when a "web" folder exists under the application
			// data path.
			_btnEdit.Visible = Directory.Exists(Path.Combine(LocalDirectory.getApplicationDataPath(), "web"));

			// System.Timers.Timer fires on a pool thread, so updateComboBoxDataSource must marshal
			// itself to the UI thread. Example: 30 messages arriving within half a second raise
			// the counter to 30 and cause one rebind on the next tick.
			var timer = new System.Timers.Timer(500);
			timer.Elapsed += (a, b) => {
				if (_lastListChanged > 0) {
					updateComboBoxDataSource();
				}
			};
			timer.Start();

			// Makes hookOnChangedFiles receive the files of every subsequent save.
			IJIDevice.STATIC_HOOK = this;
		}

		/// <summary>
		/// Number of WSMsg list changes since the last rebind; reset to zero by
		/// updateComboBoxDataSource.
		/// </summary>
		protected int _lastListChanged=0;

		void model_ListChanged(object sender, ListChangedEventArgs e) {
			_lastListChanged++;
		}

		/// <summary>
		/// The counter is reset before the Block check, so changes that arrive while Block is
		/// checked are dropped; the combo only catches up after a later list change once Block is
		/// cleared.
		/// </summary>
		void updateComboBoxDataSource() {
			_lastListChanged = 0;
			if (_chkWsBlock.Checked) {
				return;
			}
			if ( InvokeRequired ) {
				BeginInvoke(new Act(updateComboBoxDataSource));
				return;
			}
			// Setting DataSource to null first forces the combo to rebuild its items from the
			// list, then the members are set again because rebinding clears them. The last item is
			// selected so the newest message is shown.
			_cmbWs.DataSource = null;
			_cmbWs.DataSource = WSMsg.Messages;

			_cmbWs.ValueMember = "Value";
			_cmbWs.DisplayMember = "Display";
			_cmbWs.Update();
			try {
				if (!_chkWsBlock.Checked) {
					_cmbWs.SelectedIndex = _cmbWs.Items.Count - 1;
				}
				_cmbWs.Refresh();
			} catch (Exception) {
				
			}
		}

		/// <summary>
		/// Loads the selected message into the editor and clears undo so the previous message
		/// cannot be restored; Resend is enabled only for messages that were sent (not received)
		/// and still have an origin to send to.
		/// </summary>
		void _cmbWs_SelectedValueChanged(object sender, EventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new Act<object, EventArgs>(_cmbWs_SelectedValueChanged), new object[] { sender, e });
				return;
			}
			try {
				var msg = _cmbWs.SelectedValue as WSMsg;
				_txtWs.Clear();
				_txtWs.ClearUndo();
				if (msg != null) {
					_txtWs.Text = msg.Message;
				}
				_btnWsResend.Enabled = msg != null && !msg.Received && msg.Origin!=null;
			} catch {
			}
		}

		/// <summary>
		/// Runs whenever the window actually becomes visible: reloads the property list and the
		/// context list. Removing before adding keeps exactly one NEW_INFO subscription however
		/// often the window is shown.
		/// </summary>
		protected override void OnRealVisibleChanged() {
			refreshBtn_Click(null, null);
			_btnContextRefresh_Click(null, null);
			TemplateReadingInfo.NEW_INFO -= templateInfo_NewInfo;
			TemplateReadingInfo.NEW_INFO += templateInfo_NewInfo;
		}

		/// <summary>
		/// Only warnings and errors reach the HTML panel, and descriptions starting with
		/// "Template", "TestingOld" or "Insert" are skipped. Warnings are drawn orange and errors
		/// red.
		/// </summary>
		void templateInfo_NewInfo(object sender, GEventArgs<TemplateReadingInfo> e) {
			if (e == null) {
				return;
			}
			if (e.Value.Level != TraceLevel.Warning && e.Value.Level != TraceLevel.Error) {
				return;
			}
			string color = "red";
			if (e.Value.Level == TraceLevel.Warning) {
				color = "orange";
			}
			if (e.Value.Description.StartsWith("Template") || e.Value.Description.StartsWith("TestingOld") || e.Value.Description.StartsWith("Insert")) {
				return;
			}
			addHtmlPanelText("<div color=" + color + " border='1'><b>" + e.Value.Description + "</b><div>" + e.Value.ErrorType + "</div><div>" + e.Value.Source + "</div></div>");
		}

		/// <summary>
		/// May be called from the NEW_INFO raiser's thread, so it re-posts itself to the UI thread.
		/// Text is appended, so the panel grows until a double-click clears it.
		/// </summary>
		protected void addHtmlPanelText(string text) {
			if (InvokeRequired) {
				BeginInvoke(new Act<string>(addHtmlPanelText), new object[] { text });
				return;
			}
			htmlPanel1.Text += text;
		}

		/// <summary>
		/// Builds one row per key from two dictionaries. Modifier keys pick the pair: Ctrl compares
		/// raw current and loaded parameters, Shift compares templated current values with raw
		/// current ones, a web device uses its own templated params, and other devices compare
		/// templated current and loaded values. Any exception leaves the list empty, and the cursor
		/// is always restored.
		/// </summary>
		private void refreshBtn_Click(object sender, EventArgs e) {
			olvFast.ClearObjects();
			var data = new ArrayList();
			try {
				Cursor = Cursors.WaitCursor;
				var device = ControllerServices.getInstance().getActiveDevice();
				if (device == null) {
					return;
				}
				Text = "Data for " + device.getDeviceId() + " at " + DateTime.Now;
				IDictionary<string, object> current, loaded;
				if ((ModifierKeys & Keys.Control) == Keys.Control) {
					current = device.getDeviceModel().getCurrentParams().toDictionary();
					loaded = device.getDeviceModel().getLoadedParams().toDictionary();
				} else if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
					current = device.getDeviceModel().getCurrentParams().getTemplatedParams().getParamsHolder().getRealValues(device.getDeviceModel().getCurrentParams().getTemplatedParams().getParamsHolder().getAllParameters(ParamReturnType.AllReal));
					loaded = device.getDeviceModel().getCurrentParams().toDictionary();
				} else if (device is CDeviceWeb) {
					var web = (CDeviceWeb)device;
					current = web.getTemplatedParams().getParamsHolder().getRealValues(web.getTemplatedParams().getParamsHolder().getAllParameters(ParamReturnType.AllReal, true));
					loaded = device.getDeviceModel().getLoadedParams().getTemplatedParams().getParamsHolder().getRealValues(device.getDeviceModel().getLoadedParams().getTemplatedParams().getParamsHolder().getAllParameters(ParamReturnType.AllReal, true));
				} else {
					current = device.getDeviceModel().getCurrentParams().getTemplatedParams().getParamsHolder().getRealValues(device.getDeviceModel().getCurrentParams().getTemplatedParams().getParamsHolder().getAllParameters(ParamReturnType.AllReal));
					loaded = device.getDeviceModel().getLoadedParams().getTemplatedParams().getParamsHolder().getRealValues(device.getDeviceModel().getLoadedParams().getTemplatedParams().getParamsHolder().getAllParameters(ParamReturnType.AllReal));
				}
				// Each matched key is removed from loaded so the second loop only sees keys
				// missing from current. Example: current {a:1, b:2} and loaded {b:3, c:4} give
				// rows (a,1,null), (b,2,3), (c,null,4).
				foreach (var pair in current) {
					object loadedValue = null;
					loaded.TryGetValue(pair.Key, out loadedValue);
					loaded.Remove(pair.Key);
					data.Add(new Triplet<string, object, object>(pair.Key, pair.Value, loadedValue));
				}
				foreach (var pair in loaded) {
					data.Add(new Triplet<string, object, object>(pair.Key, null, pair.Value));
				}
				olvFast.AddObjects(data);
			} catch (Exception) {
			} finally {
				Cursor = Cursors.Default;
			}
		}

		private void textBoxFilterFast_TextChanged(object sender, EventArgs e) {
			filterList(olvFast, textBoxFilterFast.Text, comboBox16.SelectedIndex);
		}

		private void comboBox16_SelectedIndexChanged(object sender, EventArgs e) {
			textBoxFilterFast_TextChanged(null, null);
		}

		/// <summary>
		/// matchKind is the index of the match combo: 1 prefix, 2 regex, anything else (including
		/// -1 when nothing is chosen) a contains match. Empty text yields a null filter, which
		/// removes both the filter and the highlighting renderer.
		/// </summary>
		void filterList(ObjectListView olv, string txt, int matchKind) {
			TextMatchFilter filter = null;
			if (!string.IsNullOrEmpty(txt)) {
				switch (matchKind) {
					case 1:
						filter = TextMatchFilter.Prefix(olv, txt);
						break;
					case 2:
						filter = TextMatchFilter.Regex(olv, txt);
						break;
					default:
						filter = TextMatchFilter.Contains(olv, txt);
						break;
				}
			}
			if (filter == null) {
				olv.DefaultRenderer = null;
			} else {
				olv.DefaultRenderer = new HighlightTextRenderer(filter);
			}
			// Also updates a highlighting renderer set directly on the first column, which
			// DefaultRenderer would not replace.
			var highlightingRenderer = olv.GetColumn(0).Renderer as HighlightTextRenderer;
			if (highlightingRenderer != null) {
				highlightingRenderer.Filter = filter;
			}
			olv.AdditionalFilter = filter;
		}

#region Expression

		/// <summary>
		/// Parses the editor text with the active device's parser, or with a fresh parser using the
		/// default infix operators when no device is active, then evaluates it in the selected
		/// context, which may be null.
		/// </summary>
		private void _btnExpressionExecute_Click(object sender, EventArgs e) {
			var context = getSelectedContext();
			MathParser parser = null;
			var device = ControllerServices.getInstance().getActiveDevice();
			if (device is CDeviceWeb) {
				parser = ((CDeviceWeb)device).getTemplatedParams().getMathParser();
			}
			if (device != null) {
				parser = device.getDeviceModel().getCurrentParams().getTemplatedParams().getMathParser();
			} else {
				parser = new MathParser();
				parser._operators = MathParser.getDefaultInfixOperators();
			}
			if (parser == null) {
				return;
			}
			MathElement element = null;
			var watch = new Stopwatch();
			watch.Start();
			try {
				var text = _txtExpression.Text;
				// Turns typed escape sequences into real characters, so the two characters
				// backslash and n become a newline before parsing.
				text = text.Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\f", "\f").Replace("\\\"", "\"");
				element = parser.parseInfix(text, 0);
				watch.Stop();
			} catch (ParsingException ex) {
				_txtExpressionResult.Text = ex.Message;
				_txtExpression.SelectionStart = ex.BeginIndex;
				_txtExpression.SelectionLength = ex.EndIndex - ex.BeginIndex;
				_txtExpression.Select();
				watch.Stop();
			}
			if (element == null) {
				return;
			}
			// Milliseconds are turned into seconds for the report, so 1234 ms shows as 1.234s.
			double parseTime = watch.ElapsedMilliseconds / 1000d;
			watch.Reset();
			watch.Start();
			var value = element.getValue(context);
			string result = value.getStringValue(context);
			watch.Stop();
			_txtExpressionResult.Text = "Result bool :" + value.getBoolValue(context) + "\nResult double :" + value.getDoubleValue(context) + "\nResult string :" + result + "\n Parsed in " + parseTime + "s / Calculated in " + (watch.ElapsedMilliseconds / 1000d) + "s";
			if (result == null) {
				result = string.Empty;
			}
			// The HTML result uses 1.2 times the window font size, so an 8.25 pt font becomes 9.9
			// pt; the invariant culture keeps a dot as the decimal separator in the CSS.
			string fontSize = (Font.Size * 1.2).ToString(CultureInfo.InvariantCulture.NumberFormat);
			string style = string.Format(" style=\"font: {0}pt {1}\"", fontSize, Font.FontFamily.Name);
			_txtExpressionResultHtml.Text = "<html><head></head><body " + style + ">" + result + "</body>";
			// Detaching before attaching keeps one ImageLoad handler despite repeated executions.
			_txtExpressionResultHtml.ImageLoad -= expressionResultHtml_ImageLoad;
			_txtExpressionResultHtml.ImageLoad += expressionResultHtml_ImageLoad;
		}

		/// <summary>
		/// Resolves image sources of the form "res:name" from the application resources; "res: icon
		/// " becomes "icon" after the prefix is cut and spaces trimmed. Non-image resources and
		/// lookup failures fall back to the control's default loading.
		/// </summary>
		void expressionResultHtml_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs e) {
			if (e.Src.StartsWith("res:")) {
				try {
					var resource = Properties.Resources.ResourceManager.GetObject(e.Src.Substring(4).Trim());
					if (resource is Image) {
						e.Callback((Image)resource);
						e.Handled = true;
					}
				} catch {
				}
			}
		}

		/// <summary>
		/// Sorts the default infix operators into three groups: block operators (taking operands
		/// and either variable operand counts or a block begin), constants (no operands) and
		/// functions (everything else). BlockInfo and VariableInfo entries are skipped.
		/// </summary>
		void parserPrepareAutoComplete() {
			popupMenu = new AutocompleteMenu(_txtExpression);
			popupMenu.MinFragmentLength = 2;
			popupMenu.AllowTabKey = true;

			_mathParserStringRegex = new Regex("\"\"|''|\".*?[^\\\\]\"|'.*?[^\\\\]'", SyntaxHighlighter.RegexCompiledOption);
			_mathParserNumberRegex = new Regex("\\b\\d+[\\.]?\\d*\\b", SyntaxHighlighter.RegexCompiledOption);
			_mathParserVarRegex = new Regex("\\$[_a-zA-Z]+([_a-zA-Z0-9.-]*[_a-zA-Z0-9])?|\\$\\{.*[^}]\\}", SyntaxHighlighter.RegexCompiledOption);

			var operators = MathParser.getDefaultInfixOperators();
			var functions = new List<string>();
			var blockOperators = new List<string>();
			var constants = new List<string>();
			var items = new List<AutocompleteItem>();
			foreach (var info in operators) {
				if (info is com.zalrenex.parser.BlockInfo) {
					continue;
				}
				var op = info as OperatorInfo;
				if (op != null) {
					if (op.getMaxOperandsCount() > 0 && (info.isVariableOperands() || (op.getBlockInfo() != null && op.getBlockInfo().getBegin() != null))) {
						blockOperators.Add(op.getName());
						continue;
					}
				} else if (info is VariableInfo) {
					continue;
				}
				if (info.getMinOperandsCount() == 0 && info.getMaxOperandsCount() == 0) {
					constants.Add(info.getName());
				} else {
					functions.Add(info.getName());
				}
			}

			// Builds one alternation for functions and constants, escaping each name; a separator
			// precedes every constant when any function came before it. Example: functions sin and
			// cos plus constant pi give \b(sin|cos|pi)\b.
			var sb = new StringBuilder("\\b(");
			for (int i = 0; i < functions.Count; i++) {
				if (i > 0) {
					sb.Append("|");
				}
				sb.Append(Regex.Escape(functions[i]));
			}
			for (int i = 0; i < constants.Count; i++) {
				if (i > 0 || functions.Count > 0) {
					sb.Append("|");
				}
				sb.Append(Regex.Escape(constants[i]));
				// Only constants and block operators longer than one character become autocomplete
				// items; functions are coloured but not offered.
				if (constants[i].Length > 1) {
					items.Add(new AutocompleteItem(constants[i], -1, "menuText : " + constants[i], "toolTipTitle : " + constants[i], "tip : " + constants[i]));
				}
			}
			sb.Append(")\\b");
			_mathParserKeywordRegex = new Regex(sb.ToString(), SyntaxHighlighter.RegexCompiledOption);

			sb = new StringBuilder("\\b(");
			for (int i = 0; i < blockOperators.Count; i++) {
				if (i > 0) {
					sb.Append("|");
				}
				sb.Append(Regex.Escape(blockOperators[i]));
				if (blockOperators[i].Length > 1) {
					items.Add(new AutocompleteItem(blockOperators[i], -1, "menuText : " + blockOperators[i], "toolTipTitle : " + blockOperators[i], "tip : " + blockOperators[i]));
				}
			}
			sb.Append(")\\b");
			_mathParserFunctionsRegex = new Regex(sb.ToString(), SyntaxHighlighter.RegexCompiledOption);

			popupMenu.Items.SetAutocompleteItems(items);
			popupMenu.Items.MaximumSize = new Size(200, 300);
			popupMenu.Items.Width = 200;
		}

		/// <summary>
		/// Returns the context paired with the selected combo item, or null when nothing is
		/// selected or the item is not such a pair.
		/// </summary>
		IContext getSelectedContext() {
			try {
				var item = _cmbExpressionContext.SelectedItem as Doublet<string, IContext>;
				if (item != null) {
					return item.Value;
				}
			} catch {
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the context list from the active device, where a web device's templated
		/// contexts replace the device's own. The previous selection is restored by key; if the
		/// list would be empty, a "&lt;default&gt;" entry with an empty dictionary context is
		/// added, and without a previous match the first item is selected.
		/// </summary>
		private void _btnContextRefresh_Click(object sender, EventArgs e) {
			try {
				var selected = _cmbExpressionContext.SelectedItem as Doublet<string, IContext>;
				_cmbExpressionContext.Items.Clear();
				var device = ControllerServices.getInstance().getActiveDevice();
				if (device != null) {
					var contexts = device.getContexts();
					if (device is CDeviceWeb) {
						contexts = ((CDeviceWeb)device).getTemplatedParams().getContexts();
					}
					if (contexts != null && contexts.Count > 0) {
						foreach (var pair in contexts) {
							var item = new Doublet<string, IContext>(pair.Key, pair.Value);
							_cmbExpressionContext.Items.Add(item);
							if (selected != null && selected.Key == pair.Key) {
								selected = item;
							}
						}
					}
				}
				if (_cmbExpressionContext.Items.Count == 0) {
					var defaultItem = new Doublet<string, IContext>("<default>", new DictionaryContext());
					_cmbExpressionContext.Items.Add(defaultItem);
					if (selected != null && selected.Key == "<default>") {
						selected = defaultItem;
					}
				}
				if (selected != null) {
					_cmbExpressionContext.SelectedItem = selected;
				} else if (_cmbExpressionContext.Items.Count > 0) {
					_cmbExpressionContext.SelectedIndex = 0;
				}
			} catch {
			}
		}

		/// <summary>
		/// Restyles only the changed range: old styles are cleared, then strings, numbers,
		/// keywords, block operators and variables are coloured with the shared regexes, building
		/// them on first use.
		/// </summary>
		private void txtExpression_TextChanged(object sender, FastColoredTextBoxNS.TextChangedEventArgs e) {
			if (_txtExpression.SyntaxHighlighter == null) {
				_txtExpression.SyntaxHighlighter = new SyntaxHighlighter();
			}
			e.ChangedRange.ClearFoldingMarkers();
			e.ChangedRange.ClearStyle(_txtExpression.SyntaxHighlighter.StringStyle, _txtExpression.SyntaxHighlighter.NumberStyle, _txtExpression.SyntaxHighlighter.KeywordStyle, _txtExpression.SyntaxHighlighter.FunctionsStyle);

			e.ChangedRange.tb.LeftBracket = '(';
			e.ChangedRange.tb.RightBracket = ')';
			e.ChangedRange.tb.LeftBracket2 = '{';
			e.ChangedRange.tb.RightBracket2 = '}';
			e.ChangedRange.tb.BracketsHighlightStrategy = BracketsHighlightStrategy.Strategy2;

			if (_mathParserStringRegex == null) {
				parserPrepareAutoComplete();
			}

			e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.BrownStyle, _mathParserStringRegex);
			e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.MagentaStyle, _mathParserNumberRegex);
			e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.BlueStyle, _mathParserKeywordRegex);
			e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.MaroonStyle, _mathParserFunctionsRegex);
			e.ChangedRange.SetStyle(_txtExpression.SyntaxHighlighter.GreenStyle, _mathParserVarRegex);
		}

		/// <summary>
		/// Ctrl+Space opens the autocomplete menu on demand and marks the key as handled so the
		/// editor does not also insert a space.
		/// </summary>
		private void _txtExpression_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyData == (Keys.Control | Keys.Space)) {
				popupMenu.Show(true);
				e.Handled = true;
			}
		}
#endregion

#region TemplateListView

		/// <summary>
		/// Lets the tree list expand any problem that has a non-empty Childs list.
		/// </summary>
		void InitTemplateProblemsListview() {
			_lstTemplateProblems.CanExpandGetter = delegate(Object model) {
				return ((TemplateReadingInfo)model).Childs != null && ((TemplateReadingInfo)model).Childs.Count>0;
			};
			_lstTemplateProblems.ChildrenGetter= delegate(Object model)
			{
			 var info=(TemplateReadingInfo)model;
				try {
					return info.Childs;
				} catch(UnauthorizedAccessException) {
					return new ArrayList();
				}
			};
		}


		/// <summary>
		/// Clears the problem list and rereads board infos and translations. Ctrl forces a full
		/// reread of config templates; otherwise, when no changed configs are found, it returns
		/// early, leaving the view's old rows until a refresh. The button is disabled during the
		/// reload and always re-enabled.
		/// </summary>
		private void _btnTemplatesReload_Click(object sender, EventArgs e) {
			_btnTemplatesReload.Enabled = false;
			try {
				TemplateReadingInfo.LIST.Clear();

				JsonConfigReader.Instance.ReadBoardsInfos(true);

				TranslationManager.Default.InsertResourceManager(Avelour.UITranslations);

				if((ModifierKeys&(Keys.Control))==Keys.Control) {
					JsonConfigReader.Instance.ReadConfigTemplates(true);
				} else if (JsonConfigReader.Instance.UpdateChangedConfigs() == 0) {
					return;
				}
				DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
				// A bridge box has its configuration cleared and its loaded files reloaded into
				// the view; a web device instead refreshes usable templates, round-trips its
				// parameters through files and resends translations, messages and infos.
				var bridgeBox = ControllerServices.getInstance().getActiveDevice() as CBridgeBox;
				if (bridgeBox != null) {
					var loadedFiles = bridgeBox.getModel().getLoadedFiles();
					bridgeBox.getModel().getCurrentParams().clearConfiguration(true);
					// Copies the loaded files into an array in the dictionary's enumeration order,
					// as loadViewParameters takes an array.
					var files = new MemoryFile[loadedFiles.Count];
					var i = 0;
					foreach (var value in loadedFiles.Values) {
						files[i++] = value;
					}
					bridgeBox.loadViewParameters(files);
					bridgeBox.clearView();
					bridgeBox.refreshParamsView();
					bridgeBox.setIsLoading(false);
				} else {
					var webDevice = ControllerServices.getInstance().getActiveDevice() as CDeviceWeb;
					if (webDevice != null) {
						webDevice.getTemplatedParams().updateUsableTemplates();
						var files=webDevice.getNParams().toFiles();
						webDevice.getNParams().fromFiles(files,null,false);

						webDevice.getWebService().SendTranslations(null, null);
						webDevice.getWebService().updateMessages();
						webDevice.getWebService().SendInfos(null, null);
						webDevice.doUIReplace(null);
						
					}
				}

				updateListViewData();
			} finally {
				_btnTemplatesReload.Enabled = true;
			}
		}

		/// <summary>
		/// Reloads the view from the shared problem list; exceptions are swallowed and the wait
		/// cursor is always reset.
		/// </summary>
		void updateListViewData() {
			_lstTemplateProblems.ClearObjects();
			try {
				this.Cursor = Cursors.WaitCursor;

				_lstTemplateProblems.AddObjects(TemplateReadingInfo.LIST);
			} catch {
			} finally  { this.Cursor = Cursors.Default; }
		}
#endregion


		private void _btnClearErrors_Click(object sender, EventArgs e) {
			TemplateReadingInfo.LIST.Clear();
			updateListViewData();
		}

		private void _btnRefreshList_Click(object sender, EventArgs e) {
			updateListViewData();
		}



		/// <summary>
		/// Starts WebView.exe from beside the executable, then from its "web" subfolder, and
		/// otherwise opens the template page through the shell.
		/// </summary>
		void _btnEdit_Click(object sender, EventArgs e) {
			var path = Path.Combine(LocalDirectory.ExecutablePathOnly, "WebView.exe");
			if (File.Exists(path)) {
				Process.Start(path);
			} else {
				path = Path.Combine(Path.Combine(LocalDirectory.ExecutablePathOnly, "web"), "WebView.exe");
				if (File.Exists(path)) {
					Process.Start(path);
				} else { 
					FormsUtilities.OpenWithShell(Avelour.TemplateBaseUrl + "treema_json.html.iji");
				}
			}
		}

#region WebSocket


		/// <summary>
		/// Clearing the shared list raises ListChanged, so the combo is rebound on the next timer
		/// tick.
		/// </summary>
		private void _btnWsClear_Click(object sender, EventArgs e) {
			WSMsg.Messages.Clear();
		}

		/// <summary>
		/// Sends the editor text, possibly edited after selection, back through the selected
		/// message's origin.
		/// </summary>
		private void _btnWsResend_Click(object sender, EventArgs e) {
			var txt = _txtWs.Text;
			var msg = _cmbWs.SelectedValue as WSMsg;
			if (msg != null && msg.Origin!=null) {
				msg.Origin.SendText(txt);
			}
		}
#endregion
		/// <summary>
		/// Mirrors the Edit Files check box and gates hookOnChangedFiles.
		/// </summary>
		protected bool _editFiles;
		/// <summary>
		/// Lists the names of changed files and, if the user confirms, writes the current files
		/// into a new temporary folder named from the device id and a random name, then opens that
		/// folder.
		/// </summary>
		private void _btnDiff_Click(object sender, EventArgs e) {
			var item = ControllerServices.getInstance().getActiveDevice();
			if (item != null) {
				var changed = item.getDeviceModel().changedFiles();
				if (changed == null || changed.Length == 0) {
					ViewServices.getInstance().ShowMessage("No changes", "Nothing to write", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					return;
				}
				string names = "";
				foreach (var f in changed) {
					names += f.getFullName() + "\n";
				}
				if (ViewServices.getInstance().ShowMessage(changed.Length + " changes", names + "Do you want to see files ?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
					var dir = Path.Combine(Path.GetTempPath(), "iji_" + item.getDeviceModel().getDeviceId() + "_" + Path.GetRandomFileName());
					Directory.CreateDirectory(dir);
					var currentDir = Path.Combine(dir, "current");
					Directory.CreateDirectory(currentDir);
					item.getDeviceModel().saveIniFiles(currentDir, true, false);
					FormsUtilities.OpenWithShell(currentDir);
				}
			}
		}
		/// <summary>
		/// Called with the files about to be written. When editing is on, it writes the stored
		/// files to an "old" folder and the pending files to a "current" folder, opens a compare
		/// view or the folder, and waits for the user. For a web device this happens only while it
		/// is saving; otherwise the files pass through unchanged.
		/// </summary>
		public DeviceParamsFilesWithInfo hookOnChangedFiles(DeviceParamsFilesWithInfo files) {
			if(_editFiles) {
				var item = ControllerServices.getInstance().getActiveDevice();
				if (item != null ) {
					if (item is CDeviceWeb && !((CDeviceWeb)item)._isSaving) {
						return files;
					}

					var dir = Path.Combine(Path.GetTempPath(), "iji_" + item.getDeviceModel().getDeviceId() + "_" + Path.GetRandomFileName());
					Directory.CreateDirectory(dir);
					var oldDir = Path.Combine(dir, "old");
					Directory.CreateDirectory(oldDir);
					var currentDir = Path.Combine(dir, "current"); 
					Directory.CreateDirectory(currentDir);
					item.getDeviceModel().saveIniFiles(oldDir, false, false);
					item.getDeviceModel().saveIniFiles(currentDir, files.files, false);

					var WinMergePath = getWinMergePath();
					if(string.IsNullOrEmpty(WinMergePath)) {
						FormsUtilities.OpenWithShell(currentDir);
					} else {
						Process.Start(WinMergePath, "/r \"" + oldDir + "\" \"" + currentDir + "\"");
					}
					// Cancel returns the files untouched. On OK every file under the current
					// folder is read back; files deleted from disk stay in the list.
					if(MessageBox.Show("Edit files and click OK when finished", "Edit files", MessageBoxButtons.OKCancel) == DialogResult.OK) {
						var newFiles = new List<MemoryFile>(files.files);
						var changedFile = Directory.GetFiles(currentDir, "*", SearchOption.AllDirectories);
						int i;
						for (i = 0; i < changedFile.Length; i++) {
							var fi = changedFile[i];
							// The name is the path relative to the current folder, with slashes
							// turned forward and lowercased: "…\current\net\a.ini" becomes
							// "/net/a.ini". It is matched case-insensitively; a match keeps its
							// original name, and an unmatched file is added as new.
							var fileName = fi.Substring(currentDir.Length);
							fileName = fileName.Replace("\\", "/").ToLowerInvariant();
							var data = File.ReadAllBytes(fi);
							bool found = false;	
							for (int j = 0; j < newFiles.Count; j++) {
								if (string.Equals(newFiles[j].getFullName(),fileName, StringComparison.OrdinalIgnoreCase)) {
									newFiles[j] = new MemoryFile(newFiles[j].getFullName(), data, newFiles[j]);
									found = true;
									break;
								}
							}
							if (!found) {
								newFiles.Add(new MemoryFile(fileName, data));
							}
						}
						files.files = newFiles.ToArray();
					}
				}
			}
			return files;
		}

		private void _btnEditFile_Changed(object sender, EventArgs e) {
			_editFiles = checkBox1.Checked;
		}
		/// <summary>
		/// Checks two registry locations under LocalMachine in turn; read errors are ignored and
		/// null is returned when neither gives a path.
		/// </summary>
		public static string getWinMergePath() {
			// usually %ProgramFiles%\WinMerge on x86, and %ProgramFiles(x86)%\WinMerge on x64

			string WinMergePath = null;
			try {
				using (var KeyWM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WinMerge.exe")) {
					if (KeyWM != null) {
						WinMergePath = (string)KeyWM.GetValue("");
					}
				}
			} catch { }
			try {
				if (string.IsNullOrEmpty(WinMergePath)) {
					// WinMerge <1.2.2, should be at least 2 entries (InstallDir, UninstallLogPath)
					using (var KeyWM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Thingamahoochie\WinMerge")) {
						if (KeyWM != null) {
							WinMergePath = (string)KeyWM.GetValue(@"Executable");
						}
					}
				}
			} catch { }
			return WinMergePath;
		}
		public static string getVSCodePath() {
			return GetExecutablePathFromPATH("code");
		}
		/// <summary>
		/// Runs the Windows "where" command and returns the first line of its output when it exits
		/// with 0. If the output has no newline, Substring throws and the catch returns null, as it
		/// does for any failure to start the process.
		/// </summary>
		public static string GetExecutablePathFromPATH(string name) {
			try {
				using (var process = new Process()) {
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.FileName = "where";
					process.StartInfo.Arguments = name;
					process.StartInfo.RedirectStandardOutput = true;
					process.Start();

					string fullName = process.StandardOutput.ReadToEnd();
					process.WaitForExit();

					return process.ExitCode == 0
						? fullName.Substring(0, fullName.IndexOf(Environment.NewLine))
						: null;
				}
			} catch {
				return null;
			}
		}
		/// <summary>
		/// Writes the stored and current parameter files into sibling "old" and "current" temporary
		/// folders, the second argument of saveIniFiles selecting which set is written. The
		/// registered tool is preferred with a recursive folder compare; otherwise the ".cmd" form
		/// of the found command is started with both folders and COMPARE_FOLDERS set to DIFF.
		/// </summary>
		private void _btnWinMerge_Click(object sender, EventArgs e) {
			var WinMergePath=getWinMergePath();
			var codePath=GetExecutablePathFromPATH("code");
			if (string.IsNullOrEmpty(WinMergePath) && string.IsNullOrEmpty(codePath)) {
				return;
			}
			{
				var item = ControllerServices.getInstance().getActiveDevice();
				if (item != null) {

					var dir = Path.Combine(Path.GetTempPath(), "iji_" + item.getDeviceModel().getDeviceId() + "_" + Path.GetRandomFileName());
					Directory.CreateDirectory(dir);
					var oldDir = Path.Combine(dir, "old");
					Directory.CreateDirectory(oldDir);
					var currentDir = Path.Combine(dir, "current");
					Directory.CreateDirectory(currentDir);
					item.getDeviceModel().saveIniFiles(oldDir, false, false);
					item.getDeviceModel().saveIniFiles(currentDir, true, false);
					if (!string.IsNullOrEmpty(WinMergePath)) {
						Process.Start(WinMergePath, "/r \"" + oldDir + "\" \"" + currentDir + "\"");
					} else {
						var codeStart = new ProcessStartInfo {
							FileName = codePath + ".cmd",
							Arguments = "\"" + oldDir + "\" \"" + currentDir + "\"",
							UseShellExecute = false,
							EnvironmentVariables = { ["COMPARE_FOLDERS"] = "DIFF" }
						};
						Process.Start(codeStart);
					}
				}
			}
		}


		/// <summary>
		/// Double-clicking the message panel empties it and shows the Test button.
		/// </summary>
		private void htmlPanel1_DoubleClick(object sender, EventArgs e) {
			htmlPanel1.Text = string.Empty;
			_btnTest.Visible = true;
		}

		/// <summary>
		/// Invoked by both the Test button and the Edit Files button. For a bridge box it snapshots
		/// the current files, enables test reading on both parameter sets, clears the problem list
		/// and reloads the snapshot. Ctrl first rereads all configs and clears the configuration;
		/// Shift keeps the existing view instead of clearing it. The property list is refreshed
		/// afterwards.
		/// </summary>
		private void _btnTest_Click(object sender, EventArgs e) {
			var boardBox = ControllerServices.getInstance().getActiveDevice() as CBridgeBox;
			if (boardBox != null) {
				var files = boardBox.getModel().getCurrentParams().toFiles();
				boardBox.getModel().getLoadedParams().setDoTestRead(true);
				boardBox.getModel().getCurrentParams().setDoTestRead(true);

				TemplateReadingInfo.LIST.Clear();
				if ((ModifierKeys&(Keys.Control))==Keys.Control) {
					JsonConfigReader.Instance.ReadBoardsInfos(true);
					TranslationManager.Default.InsertResourceManager(Avelour.UITranslations);
					JsonConfigReader.Instance.ReadConfigTemplates(true);
					DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
					boardBox.getModel().getCurrentParams().clearConfiguration(false);
				}
				if((ModifierKeys&(Keys.Shift))!=Keys.Shift) {
					boardBox.clearView();
				}
				boardBox.loadViewParameters(files);

				refreshBtn_Click(_btnRefresh, EventArgs.Empty);
			}

		}
	}
}
