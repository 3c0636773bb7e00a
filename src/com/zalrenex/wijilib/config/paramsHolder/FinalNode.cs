#region Using Directives

using System;
using System.Collections.Generic;
using com.zalrenex.parser;


using System.Diagnostics;

#endregion

namespace com.zalrenex.wijilib.config.paramsHolder
{
	public abstract class FinalNode : INodeBlock, ICalc
	{
		/// <summary>
		/// Ids come from a shared static counter in construction order and drive Compare and
		/// CompareTo. The increment is not atomic, so concurrent construction can give two nodes
		/// the same id.
		/// </summary>
		protected int _id = counter++;

		public static int counter = 0;

		

		#region local properties

		protected string _name = null;

		// Example of name
		//<block name="dateManip" folder="...">
		//	in definition: show_datetime_phase_2 = dateManip.date
		//	_name = date

		protected ConfigType _configType = ConfigType.stringType;

		// Note: dont forget to take into account these two properties in setValue and updateValue !
		protected object _currentValue = null; // can be an operator


		// used to check memberwise the changes operated by setValue
		// change in _curValue
		// change in _calculable
		// set _isInDouble
		// Dependances
		// => value changed for node ! notify watchers!

		protected bool _isLangDependant = false;
		protected bool _hasPlaceHolder = false;
		protected bool _isUnitDependant = false;
		protected bool _hasValue = false;
		protected bool _isEvaluating = false;

		/// <summary>
		/// When true, string values are stored as raw literals without textual formatting/placeholder processing.
		/// </summary>
		protected bool _dontInterpretString = false;


		/// <summary>
		/// Nombre de noeuds "à recalculer à l'installation de tel(s) noeud(s)"
		/// </summary>

		// List of nodes that needs value recalculation
		protected List<INode> _dependantValues = new List<INode>();
		/// <summary>
		/// Thread-static, so each thread keeps its own evaluation chain and nested evaluations on
		/// one thread share it. It is created lazily because a field initializer would run on only
		/// one thread.
		/// </summary>
		[ThreadStatic]
		private static List<string> _evaluatingStack;

		/// <summary>
		/// Thread-static set of cycle strings already reported, which keeps repeated re-entry
		/// through the same loop from flooding the trace.
		/// </summary>
		[ThreadStatic]
		private static HashSet<string> _loggedCircularCycles;

		/// <summary>
		/// Liste "à recalculer à mon retour"
		/// </summary>

		// List of node I need val from recalculation
		protected List<string> _calcDependFrom = new List<string>();

		/// <summary>
		/// When true, this node should always be recalculated.
		/// Set when a context operator without recalculation infos or the "__" operator is used in the formula.
		/// </summary>
		protected bool _alwaysRecalc = false;
		#endregion local properties


		public abstract bool isCalc();
		public abstract bool isInDouble();
		public abstract IContext getMathContext();
		public abstract MathParser getMathParser();
		public abstract BlockNode getBlock();
		public abstract string fullName();
		public abstract bool setValue(object value);
		public abstract bool updateValue();
	    public abstract bool applyConstraints();

		/**
		*
		*/
		public int id()
		{
		return _id;
		}

		/**
		    * Compares two BaseNode.
		    * @param x the <b>BaseNode</b> to compare .
		    * @param y the <b>BaseNode</b> to compare with x.
		    * @return the value 0 if x is identical to y; or
		    * a value less than 0 if x is lighter than y; and a value greater
		    * than 0 if x is heavier than y.
		*/
		public int Compare(INodeBlock x, INodeBlock y)
		{
			return x.id().CompareTo(y.id());
		}
		/**
		* Compares the specified BaseNode with this one for order.
		* @param Object baseNode
		* @return -1 if this is to be ordered before the specified object,
		* 0 if they are unordered, 1 if this is to be ordered after the specified
		* object.
		*/
		public int CompareTo (INodeBlock other)
		{
			return this._id.CompareTo(other.id());
		}

		protected void logCircularEval(string reason)
		{
			string fullName = this.fullName();

			if (_evaluatingStack == null || _evaluatingStack.Count == 0)
			{
				Trace.TraceWarning("[CIRCULAR_EVAL] {0} ({1}) — pile vide", fullName, reason);
				return;
			}

			if (_loggedCircularCycles == null)
			{
				_loggedCircularCycles = new HashSet<string>();
			}

			// When this node is already on the stack, the cycle is cut from its first occurrence
			// and closed with its own name, for example stack A, B, C and node B gives "B -> C ->
			// B". Otherwise the node name comes first, then the whole stack after a bar.
			int cycleStartIndex = _evaluatingStack.IndexOf(fullName);
			string cycle = cycleStartIndex >= 0
				? string.Join(" -> ", _evaluatingStack.GetRange(cycleStartIndex, _evaluatingStack.Count - cycleStartIndex).ToArray()) + " -> " + fullName
				: fullName + " | " + string.Join(" -> ", _evaluatingStack.ToArray());

			// HashSet.Add returns false for a cycle string already seen on this thread, so each
			// distinct cycle is logged only once per thread.
			if (!_loggedCircularCycles.Add(cycle))
			{
				return;
			}

			Trace.TraceWarning(
				"[CIRCULAR_EVAL] {0} ({1})\n  cycle: {2}\n  stack: {3}",
				fullName,
				reason,
				cycle,
				string.Join(" -> ", _evaluatingStack.ToArray()));
		}

		/// <summary>
		/// Must be paired with endEvaluating. A missing end call leaves the name on the stack and
		/// the flag set, and later reads then look circular.
		/// </summary>
		protected void beginEvaluating()
		{
			if (_evaluatingStack == null)
			{
				_evaluatingStack = new List<string>();
			}
			_evaluatingStack.Add(this.fullName());
			this._isEvaluating = true;
		}

		protected void endEvaluating()
		{
			this._isEvaluating = false;
			if (_evaluatingStack != null && _evaluatingStack.Count > 0)
			{
				// Pops only the top entry, so begin and end calls must nest like a stack.
				_evaluatingStack.RemoveAt(_evaluatingStack.Count -1 );
			}
		}
		////////////////////////////////////////////
		/// Getter
		////////////////////////////////////////////

		public string name()
		{
			return _name;
		}

		public ConfigType getType()
		{
			return _configType;
		}

		public virtual object getValue()
		{
			// Re-entry while this node is computing means a circular reference. The current,
			// possibly stale value is returned instead of recursing again.
			if (this._isEvaluating)
			{
				logCircularEval("getValue");
				return this._currentValue;
			}
			// Names starting with "&" or "tags.&" are never computed lazily here, and they keep
			// whatever value was set.
			if (!this._hasValue && (!this._name.StartsWith("&")
				&& !this._name.StartsWith("tags.&")))
			{
				updateValue();
				// While the parent suspends write calculation, the value stays unmarked so the
				// next read computes it again.
				if (!this.getBlock().getParent().IsSuspendedWriteCalc() )
				{
					this._hasValue = true;
				}
			}

			return this._currentValue;
		}

		public virtual object getValue(ParamReturnType returnType)
		{
			return getValue();
		}

		/**
		* cheking for placeholders
		*/

		protected void addCalcDependenciesFromString(string text)
		{
			if (text == null || _dontInterpretString)
			{
				return;
			}
		    
		    List<ITextExpression> formats = HaackFormatter.SplitFormat(text);
			ISimpleDic dic = HaackFormatter.getFormatDictionary(formats);
			foreach (string nodeName in dic.keys())
			{
				string cleanDefinitionName = this.getBlock().getParent().cleanDefinitionName(nodeName);
				// cleanDefinitionName can return an empty name, and that entry is skipped, which
				// also keeps index 0 valid.
				if (cleanDefinitionName.Length > 0 )
				{
					// A leading return-type prefix character is dropped, so a prefixed name and
					// its bare form count as the same dependency.
					if ( Array.IndexOf(PHU.RETURN_TYPE_PREFIX, cleanDefinitionName[0]) > -1)
					{
						cleanDefinitionName = cleanDefinitionName.Substring(1);
					}
					if (!this._calcDependFrom.Contains(cleanDefinitionName))
					{
						this._calcDependFrom.Add(cleanDefinitionName);
					}
				}
			}
		}

		public bool isAlwaysRecalc()
		{
			return _alwaysRecalc;
		}

		protected void addCalcDependency(MathElement el)
		{
			if (el == null)
			{
				return;
			}

			// The flag is reset on each call and only this element's operators may set it again,
			// so it reflects the last formula passed in.
			this._alwaysRecalc = false;
			MathParser mathParser = getMathParser();
			Dictionary<string, MathElementVariable> varDic = new Dictionary<string, MathElementVariable>();
			List<Operator> operatorsList = new List<Operator> ();
			if ( mathParser.getByOperatorType<ContextOperatorInfo>(el, this.getMathContext(), operatorsList))
			{
				for (int i = 0; i < operatorsList.Count; i++)
				{
					string[] infos = ((ContextOperatorInfo)operatorsList[i].getMathInfo()).getRecalcInfos();
					// A context operator without recalculation infos means its dependencies are
					// unknown. The node is then always recalculated and no other operator is
					// inspected.
					if (infos == null)
					{
						this._alwaysRecalc = true;
						break;
					}
					else
					{
						for ( int j =0; j < infos.Length; j++)
						{
							if (!this._calcDependFrom.Contains(infos[j]))
								this._calcDependFrom.Add(infos[j]);
						}
					}
				}
			}

			if (mathParser.hasOperator(el, this.getMathContext(), "__"))
			{
				this._alwaysRecalc = true;
			}

			mathParser.getVariables(el, this.getMathContext(), varDic);
			foreach (string varName in varDic.Keys)
			{
				string cleanDefinitionName = this.getBlock().getParent().cleanDefinitionName(varName);
				if (cleanDefinitionName.Length > 0)
				{
					if (Array.IndexOf(PHU.RETURN_TYPE_PREFIX, cleanDefinitionName[0]) > -1)
					{
						cleanDefinitionName = cleanDefinitionName.Substring(1);
					}
					if (!this._calcDependFrom.Contains(cleanDefinitionName))
					{
						this._calcDependFrom.Add(cleanDefinitionName);
					}
				}
			}
			if (!this._dontInterpretString)
			{
				List<ValueElement> valueElements = new List<ValueElement>();
				if (mathParser.getElements<ValueElement>(el, this.getMathContext(), valueElements))
				{
					foreach (ValueElement valueElement in valueElements)
					{
						// String literals are scanned for placeholders only when the node is
						// flagged as having placeholders.
						if (valueElement.hasStringValue(this.getMathContext()) && _hasPlaceHolder)
						{
							this.addCalcDependenciesFromString(valueElement.getStringValue(this.getMathContext()));
						}
					}
				}
			}
		}


		/**
		* Replace all the place holders by the real value of the
		* Node.<br />
		* 
		* @param value the 
		* @param format it may be an MetaDico (from a Resource) or a regular java.text.Format
		* 
		* @return the formatted text
		*/
		public string updateValueWithFormat(string value, System.IFormatProvider format = null)
		{
			if (value != null && !this._dontInterpretString)
			{
			    List<ITextExpression> formats = HaackFormatter.SplitFormat(value);
				if (formats != null && formats.Count > 0)
				{
					// A single literal segment has no placeholders, so the text is returned
					// unchanged.
					if (!(formats.Count == 1 && formats[0] is LiteralFormat))
					{
					    ISimpleDic formatDictionnary = HaackFormatter.getFormatDictionary(formats);
						ISimpleDic simpleDic = new SimpleDicImpl();
						foreach ( string key in formatDictionnary.keys())
						{
						    ValueElement valueElement = null;
							// The lookup order is a node in the block, then a parent option node,
							// then a math-context value, and the first found wins.
							IFieldNode node = this.getBlock().findNode(key, null);
							if (node == null)
							{
								node = this.getBlock().getParent().getOptionNode(key);
							}
							if (node == null)
							{
								valueElement = this.getBlock().getMathContext().getValue(key);
							}
							try
							{
								string text = null;
								if (node is FieldNode)
								{
									object elementValueForText = ((FieldNode)node).getElementValueForText();
									if ( elementValueForText != null)
										text = elementValueForText.ToString();
								}
								else
								{
									// An unknown key with no context value is filled with an empty
									// string.
									text = valueElement != null ? valueElement.getStringValue(this.getBlock().getMathContext()) : "";
								}
								simpleDic.@set(key, text);
							}
							catch (Exception)
							{
								// ignore
							}
						}
						// When no format provider is given, UnixTimeFormatter.instance is used.
						value = HaackFormatter.HaackFormat(formats, simpleDic, format ?? UnixTimeFormatter.instance);
						return value;
					}
				}
			}
			return value;
		}

		// List of nodes that needs value recalculation
		public List<INode> getDependantNodes()
		{
			// Returns the live list, so callers' changes alter this node's state.
			return _dependantValues;
		}
		// List of node I need val from recalculation
		public virtual List<string> getCalcDependFrom()
		{
			return _calcDependFrom;
		}

		public bool isUnitDependant()
		{
			return _isUnitDependant;
		}

		public void setIsLangDependant(bool value)
		{
			_isLangDependant = value;
		   // Language-dependent text implies placeholders. Setting false does not clear
		   // _hasPlaceHolder.
		   if (value == true)
		   {
		       _hasPlaceHolder = true;
		   }
		}

		public bool isLangDependant()
		{
			return _isLangDependant;
		}

		public bool hasPlaceHolder()
		{
			return _hasPlaceHolder;
		}

		public override string ToString()
		{
			return this.fullName() ;
		}
	}
}
