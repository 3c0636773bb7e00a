/*
 * Parses a formula string once and later re-evaluates it, storing the result in _currentValue and
 * telling the owning block when it changes. updateFromString prepares the parsed expression.
 * updateValue evaluates it as a list, a number or a string, depending on _configType and
 * isInDouble. A begin/end evaluating guard makes a re-entrant evaluation log a circular call and
 * return false. setValue ignores its argument and only re-evaluates.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config.paramsHolder
{
	public abstract class FieldParamBaseWithMath : FieldParamNodeBase
	{
		protected MathElement _mathValue;

		/// <summary>
		/// For list params, an enumeration takes the number-or-string choice from its parent field
		/// instead of from itself.
		/// </summary>
		protected abstract bool isEnumeration();

		protected void updateFromString(String math)
		{
			if (math != null)
			{
				try
				{
					// A leading '=' is dropped first, so "=#=a+b" and "#=a+b" both end as "a+b"
					// with _dontInterpretString set.
					if (math.Length > 0 && math[0] == '=')
						math = math.Substring(1);
					if (math.Length > 1 && math[0] == '#' && math[1] == '=')
					{
						_dontInterpretString = true;
						math = math.Substring(2);
					}

					if(name().Contains("&"))
						Console.Write("");
					// A parse exception is swallowed and leaves _mathValue as it was, so a bad
					// formula leaves the param non-calculated instead of failing the constructor.
					_mathValue = getMathParser().parseInfix(math, 0);
				}
				catch (Exception)
				{
				}

			}
		}

		public override bool isCalc()
		{
			return _mathValue != null;
		}

		public override bool updateValue()
		{
			if (_isEvaluating)
			{
				logCircularEval("FieldParam.updateValue");
				return false;
			}

			if (_mathValue != null)
			{
				Object newValue = null;
				Boolean change = false;
				beginEvaluating();
				try
				{
					getBlock().getParent().updatingCalc(this);
					if (_configType == ConfigType.listType)
					{
						ValueElement ve = _mathValue.getValue(getMathContext());

						// A scalar result is wrapped as a one-element array, so a formula giving 5
						// yields the list [5].
						if (ve != null && !(ve is ArrayValueElement))
							ve = new ArrayValueElement(new MathElement[]{ve});

						if (ve is ArrayValueElement)
						{
							List<ValueElement> ls = ((ArrayValueElement)ve).addRecursiveElements(getMathContext(), null, false);
							Object[] ro = new Object[ls.Count];
							Object[] oldValue = _currentValue as Object[];
							// A missing or differently sized old array counts as a change up
							// front, and that is what keeps oldValue[i] from being read below when
							// it is null or too short.
							if (oldValue == null || oldValue.Length != ro.Length)
								change = true;

							for (int i = 0; i < ro.Length; i++)
							{
								Boolean tmpIsInDouble = isInDouble();

								if (isEnumeration())
									tmpIsInDouble = _parent.isInDouble();


								if (tmpIsInDouble)
								{
									ro[i] = ls[i].getDoubleValue(getMathContext());
									if (!change && !Object.Equals(ro[i], oldValue[i]))
										change = true;
								}
								else
								{
									ro[i] = ls[i].getStringValue(getMathContext());
									if (_hasPlaceHolder && !_dontInterpretString)
										ro[i] = updateValueWithFormat((String)ro[i]);
									if (!change && !Object.Equals(ro[i], oldValue[i]))
										change = true;
								}
							}

							newValue = ro;
						}
						else if (_currentValue != null)
							change = true;

					}
					else if (isInDouble())
					{
						double value = _mathValue.getDoubleValue(getMathContext());
						// NaN means no value and is stored as null: a NaN result with a null
						// current value is no change, while a double 3.0 replaced by 3.0 is no
						// change either.
						if ((Double.IsNaN(value) && _currentValue != null)
							|| ((!(_currentValue is double) && !Double.IsNaN(value)) || (_currentValue is double && (double)_currentValue != (double)value)))
						{
							newValue = Double.IsNaN(value) ? null : (Object)value;
							change = true;
						}

					}
					else
					{
						String value = _mathValue.getStringValue(getMathContext());
						if (_hasPlaceHolder && !_dontInterpretString)
							value = updateValueWithFormat(value);
						if ((value == null && _currentValue != null)
							|| ((!(_currentValue is String) && value != null) || (_currentValue is String && (String)_currentValue != value)))
						{
							newValue = value;
							change = true;
						}
					}

					// _hasValue is set only while the block's parent is not suspending calculated
					// writes.
					if (!getBlock().getParent().IsSuspendedWriteCalc())
						_hasValue = true;


					if (change)
					{
						var previousValue = _currentValue;
						// Inherit-type params, and the "exists" param of an enum field, pass
						// through the definition's main-value constraints before being stored.
						if (_configType == ConfigType.inheritType || (_name == "exists" && _parent.getDefinition().isEnum()))
							newValue = _parent.getDefinition().applyMainValueConstraints(newValue, false);
						_currentValue = newValue;

						if (_hasPlaceHolder && !_dontInterpretString && (newValue is String)) // add the dependencies for the new evaluated format
							addCalcDependenciesFromString((String)newValue);

						getBlock().OnOptionChanged(this, previousValue, newValue);

						return true;
					}
				}
				finally
				{
					// Runs in finally so an exception cannot leave the guard set and block every
					// later evaluation.
					endEvaluating();
				}
			}
			return false;
		}


		public override bool setValue(Object value)
		{
			return updateValue();
		}
	}
}
