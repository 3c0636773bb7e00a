/*
 * Edits expressions for a MathParser inside a FastColoredTextBox. Each text change restyles the
 * changed range with regexes for strings, numbers, operator names and $variables. The
 * delayed-change event re-parses the whole text. The regexes and the Ctrl+Space autocomplete menu
 * are built lazily, in one pass, from the parser's default infix operator list. Parse stores the
 * resulting element, the variables it found and any exception, underlines the error span in wavy
 * red and raises ParsingError with the exception, or with null on success. When AllowedVariables
 * is set, any other variable is reported as a syntax error.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FastColoredTextBoxNS;
using com.zalrenex.parser;


namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
	public class MathParserEditor : FastColoredTextBox
	{
		private MathParser _mathParser;
		private MathElement _lastMathElement;
		private ParsingException _lastParsingException;
		/// <summary>
		/// The same dictionary instance is cleared and refilled by every Parse, so
		/// LastFoundVariable hands out a live view of the latest parse.
		/// </summary>
		private Dictionary<string, MathElement> _lastVariables = new Dictionary<string, MathElement>();
		private Regex _mathParserStringRegex;
		private Regex _mathParserNumberRegex;
		private Regex _mathParserKeywordRegex;
		private Regex _mathParserFunctionsRegex;
		private Regex _mathParserVarRegex;
		private AutocompleteMenu popupMenu;
		private WavyLineStyle errorStyle = new WavyLineStyle(255, System.Drawing.Color.Red);
		/// <summary>
		/// Null turns off the allowed-variable check in Parse.
		/// </summary>
		private string[] _allowedVariable;

		public MathParserEditor()
		{
			TextChangedDelayed += (a, b) =>
			{
				Parse();
			};
		}

		[Browsable(false)]
		public MathParser Parser
		{
			get
			{
				return _mathParser;
			}
			set
			{
				_mathParser = value;
			}
		}

		public MathElement LastMathElement
		{
			get
			{
				return _lastMathElement;
			}
		}

		public ParsingException LastParsingException
		{
			get
			{
				return _lastParsingException;
			}
		}

		public Dictionary<string, MathElement> LastFoundVariable
		{
			get
			{
				return _lastVariables;
			}
		}
		public string[] AllowedVariables
		{
			get { return _allowedVariable; }
			set { _allowedVariable = value; }
		}

		/// <summary>
		/// Builds every highlighting regex and the menu together. OnTextChanged tests the string
		/// regex and OnKeyDown tests popupMenu to see whether this has run yet.
		/// </summary>
		private void createPopupMenu()
		{
			popupMenu = new AutocompleteMenu(this)
			{
				MinFragmentLength = 2,
				AllowTabKey = true
			};

			_mathParserStringRegex = new Regex(@"""""|''|"".*?[^\\]""|'.*?[^\\]'", SyntaxHighlighter.RegexCompiledOption);
			// Matches whole-word numbers such as "12", "3.5" or "7.".
			_mathParserNumberRegex = new Regex(@"\b\d+[\.]?\d*\b", SyntaxHighlighter.RegexCompiledOption);
			// Matches "$name" forms, which may hold dots or dashes inside, and "${...}" forms.
			_mathParserVarRegex = new Regex(@"\$[_a-zA-Z]+([_a-zA-Z0-9.-]*[_a-zA-Z0-9])?|\$\{.*[^}]\}", SyntaxHighlighter.RegexCompiledOption);

			List<MathInfo> infos = MathParser.getDefaultInfixOperators();
			List<String> namesFunctions = new List<string>();
			List<String> namesBlockOperator = new List<string>();
			List<String> namesBlockFunction = new List<String>();
			List<AutocompleteItem> autocompleteitems = new List<AutocompleteItem>();
			foreach (MathInfo mathInfo in infos)
			{
				if (mathInfo is BlockInfo) continue; // catch the separator operator
				if (mathInfo is OperatorInfo)
				{
					OperatorInfo opInfo = (OperatorInfo)mathInfo;
					// Operators that take operands and either accept a variable count or open a
					// block go to namesBlockOperator, which feeds _mathParserFunctionsRegex.
					if (opInfo.getMaxOperandsCount() > 0 && (opInfo.isVariableOperands() || opInfo.getBlockInfo() != null && opInfo.getBlockInfo().getBegin() != null))
					{
						namesBlockOperator.Add(opInfo.getName());
						continue;
					}
				}
				else if (mathInfo is VariableInfo)
				{
					continue; // catch the variable operator
				}
				// Infos with no operands at all feed both the keyword regex and the menu. The rest
				// feed only the keyword regex.
				if (mathInfo.getMinOperandsCount() == 0 && mathInfo.getMaxOperandsCount() == 0)
				{
					namesBlockFunction.Add(mathInfo.getName());
				}
				else
				{
					namesFunctions.Add(mathInfo.getName());
				}
			}

			StringBuilder regexFunctionBuilder = new StringBuilder(@"\b(");
			for (int i = 0; i < namesFunctions.Count; i++)
			{
				if (i > 0)
				{
					regexFunctionBuilder.Append("|");
				}
				regexFunctionBuilder.Append(Regex.Escape(namesFunctions[i]));
			}
			for (int i = 0; i < namesBlockFunction.Count; i++)
			{
				if (i > 0)
				{
					regexFunctionBuilder.Append("|");
				}
				String f = namesBlockFunction[i];
				regexFunctionBuilder.Append(Regex.Escape(f));
				// One-character names are highlighted but not offered in the menu.
				if (f.Length > 1)
				{
					autocompleteitems.Add(new AutocompleteItem(f, -1, "menuText : " + f, "toolTipTitle : " + f, "tip : " + f));
				}
			}
			regexFunctionBuilder.Append(@")\b");
			_mathParserKeywordRegex = new Regex(regexFunctionBuilder.ToString(), SyntaxHighlighter.RegexCompiledOption);
			regexFunctionBuilder = new StringBuilder(@"\b(");
			for (int i = 0; i < namesBlockOperator.Count; i++)
			{
				if (i > 0)
				{
					regexFunctionBuilder.Append("|");
				}
				String f = namesBlockOperator[i];
				regexFunctionBuilder.Append(Regex.Escape(f));
				if (f.Length > 1)
				{
					autocompleteitems.Add(new AutocompleteItem(f, -1, "menuText : " + f, "toolTipTitle : " + f, "tip : " + f));
				}
			}
			regexFunctionBuilder.Append(@")\b");
			_mathParserFunctionsRegex = new Regex(regexFunctionBuilder.ToString(), SyntaxHighlighter.RegexCompiledOption);

			popupMenu.Items.SetAutocompleteItems(autocompleteitems);
			popupMenu.Items.MaximumSize = new System.Drawing.Size(200, 300);
			popupMenu.Items.Width = 200;
		}

        protected override void OnTextChanged(TextChangedEventArgs e)
		{
			// The highlighter is created on first use so its style objects exist before any range
			// is cleared or styled.
			if (base.SyntaxHighlighter == null) base.SyntaxHighlighter = new SyntaxHighlighter();

			//clear style of changed range
			e.ChangedRange.ClearStyle(base.SyntaxHighlighter.StringStyle, base.SyntaxHighlighter.NumberStyle, base.SyntaxHighlighter.KeywordStyle, base.SyntaxHighlighter.FunctionsStyle, errorStyle);
			e.ChangedRange.tb.LeftBracket = '(';
			e.ChangedRange.tb.RightBracket = ')';
			e.ChangedRange.tb.LeftBracket2 = '{';
			e.ChangedRange.tb.RightBracket2 = '}';
			e.ChangedRange.tb.BracketsHighlightStrategy = BracketsHighlightStrategy.Strategy2;

			// Builds the regexes before the first styling pass below, which would otherwise
			// receive null patterns.
			if (_mathParserStringRegex == null)
			{
				createPopupMenu();
			}

			//string highlighting
			e.ChangedRange.SetStyle(base.SyntaxHighlighter.BrownStyle, _mathParserStringRegex);
			//number highlighting
			e.ChangedRange.SetStyle(base.SyntaxHighlighter.MagentaStyle, _mathParserNumberRegex);
			//clear folding markers
			e.ChangedRange.ClearFoldingMarkers();
			//keyword highlighting
			e.ChangedRange.SetStyle(base.SyntaxHighlighter.BlueStyle, _mathParserKeywordRegex);
			//functions highlighting
			e.ChangedRange.SetStyle(base.SyntaxHighlighter.MaroonStyle, _mathParserFunctionsRegex);
			//variable highlighting
			e.ChangedRange.SetStyle(SyntaxHighlighter.GreenStyle, _mathParserVarRegex);

			base.OnTextChanged(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Ctrl+Space opens the menu, building it first if no text change has yet done so.
			if (!e.Handled)
				if (e.KeyData == (Keys.Space | Keys.Control))
				{
					//show autocomplete menu
					if (popupMenu == null) createPopupMenu();
					popupMenu.Show(true);
					e.Handled = true;
				}
			base.OnKeyDown(e);
		}

		public MathElement Parse()
		{
			try
			{
				if (_mathParser == null)
				{
					_mathParser = MathParser.createDefaultInfixParser();
				}
				_lastVariables.Clear();
				if (_allowedVariable != null)
				{
					// Each line break or tab becomes one space, so the string keeps its length and
					// error offsets still line up with Text.
					string code = this.Text.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
					MathElement mathElement = _mathParser.parseInfix(code, 0, _lastVariables);
					foreach (string variableName in _lastVariables.Keys)
					{
						if (Array.IndexOf(_allowedVariable, variableName) < 0)
						{
							// Looks for "$name" first and then "${name}". For "rate" written as
							// "${rate}" at offset 10, pos is 10 and len is 7. The plain form
							// "$rate" gives len 5.
							int pos = code.IndexOf("$" + variableName);
							int findLenth = -1;
							if (pos < 0)
							{
								findLenth = code.IndexOf("${" + variableName + "}");
								pos = findLenth;
							}
							// A disallowed name found in neither form raises no error.
							if (pos >= 0)
							{
								int len = (findLenth < 0) ? variableName.Length + 1 : variableName.Length + 3;
								// Thrown here and caught below, so a disallowed variable is
								// underlined and reported just like a parser error.
								throw new ParsingException(variableName, pos, len, MathParser.ParsingMoment.POST_EXECUTION, ParsingException.ParsingErrorType.SYNTAX_ERROR, mathElement.getMathInfo());
							}
						}
					}
					// Null tells listeners the text now parses without error.
					OnParsingError(null);
					_lastMathElement = mathElement;
				}
				else
				{
					_lastMathElement = _mathParser.parseInfix(this.Text, 0, _lastVariables);
					OnParsingError(null);
				}
			}
			catch (ParsingException pex)
			{
				_lastParsingException = pex;
				// A span with no width is widened to one character, so begin 5 and end 5 underline
				// 5 to 6.
				int endIndex = (pex.EndIndex <= pex.BeginIndex) ? pex.BeginIndex + 1 : pex.EndIndex;
				var r = new Range(this, base.PositionToPlace(pex.BeginIndex), base.PositionToPlace(endIndex));
				r.SetStyle(errorStyle);
				OnParsingError(pex);
				// On failure LastMathElement keeps its earlier value, but the caller gets null.
				return null;
			}
			return _lastMathElement;
		}

		public event EventHandler<GEventArgs<ParsingException>> ParsingError;

		/// <summary>
		/// Subscribers get null when the parse succeeded and the exception when it failed.
		/// </summary>
		protected virtual void OnParsingError(ParsingException pex)
		{
			if (ParsingError != null)
				ParsingError(this, new GEventArgs<ParsingException>(pex));
		}

		/// <summary>
		/// Parses the current text again on every call instead of returning the cached element.
		/// </summary>
		public MathElement getMathElement()
		{
			return this.Parse();
		}

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// MathParserEditor
			// 
			this.AutoScrollMinSize = new System.Drawing.Size(27, 14);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "MathParserEditor";
			this.Size = new System.Drawing.Size(600, 206);
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
