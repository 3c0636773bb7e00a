/*
 * Represents one configured field inside a block and builds its child parameter nodes from the
 * field definition. The constructor creates those nodes from the definition's map and tags, then
 * adds implied nodes: type, decimals, default, action, translated texts and a data-id label. Last,
 * it registers the calc dependencies. setValue stores a constrained value, or re-evaluates the
 * calc parameter, and notifies the block only on a real change. getValue resolves the value from
 * the exists, in, default and out parameters, steered by ParamReturnType flags and guarded against
 * circular evaluation. An optional unit helper converts between stored and user units for the UI
 * value, min, max and decimals, and its change events refresh the UI. toJson and
 * getJsonModifiedValue serialise the field through an IParamsFilter.
 */
using com.zalrenex.units;
using Newtonsoft.Json.Linq;
using System;

namespace com.zalrenex.wijilib.config.paramsHolder
{
	public class FieldNode : FinalNodeWithParam, IFieldNode
	{
		/// <summary>
		/// Field definition that supplies the name, type, parameter map, tags, translations, value
		/// constraints and output transform used throughout this node.
		/// </summary>
		protected IFieldInfoWithContext _def;
		private BlockNode _block;
		/// <summary>
		/// Set only when the unit parameter names a generic unit. While it is set, UI values, min,
		/// max and decimals are converted to user units and its change events are subscribed.
		/// </summary>
		private com.zalrenex.units.UnitHelper _unitHelper;
		private BlockNode _virtualBlock;
		/// <summary>
		/// Cached result of getDefaultValue. It is recomputed on every call while _defaultIsCalc is
		/// true.
		/// </summary>
		private object _defaultValue;
		/// <summary>
		/// Set by getDefaultValue when the default parameter is calculated or the field is
		/// dateTime. getModifiedValue then returns the value or the default without comparing them,
		/// and getValue writes the computed default into _currentValue.
		/// </summary>
		private bool _defaultIsCalc;
		
		/// <summary>
		/// _block and _def must be assigned before populateOptionNode runs, because it reads both
		/// of them.
		/// </summary>
		public FieldNode(BlockNode block, IFieldInfoWithContext def) {
			_block = block;
			_def = def;
			_configType = _def.getType();
			populateOptionNode();
		}


		#region -- name & label --------------

		public override string fullName()
		{
			// For block "b" and field name "x" the result is "b.x".
			return _block.blockName() + '.' + _name;
		}

		public bool visible()
		{
			// A missing visible parameter yields null, which counts as not visible.
			bool? vis = getParamValueBool(FView.visible);
			if (vis == null)
				return false;
			return vis.Value;
		}

		#endregion -- name & label ---


		/// <summary>
		/// Acts only for definitions that change unit. The old helper is unsubscribed before it is
		/// replaced, so a discarded helper can no longer call back into this node. The UI is
		/// invalidated before the new helper is subscribed.
		/// </summary>
		public void unitUpdated(object oldValue, object newValue)
		{
			if (_def.isChangingUnit())
			{
				if (_unitHelper != null)
				{
					_unitHelper.BeforeUnitChanged -= _unitHelper_BeforeUnitChanged;
					_unitHelper.AfterUnitChanged -= _unitHelper_AfterUnitChanged;
				}

				if (com.zalrenex.units.UnitHelper.isGenericUnit(newValue as string))
				{
					_unitHelper = new com.zalrenex.units.UnitHelper(newValue as string, true, null);
				}
				else
				{
					_unitHelper = null;
				}

				invalidateUnit();

				if (_unitHelper != null)
				{
					_unitHelper.BeforeUnitChanged += _unitHelper_BeforeUnitChanged;
					_unitHelper.AfterUnitChanged += _unitHelper_AfterUnitChanged;
				}
			}
		}

		#region --- params stuff ------

		/// <summary>
		/// Maps a parameter type to its specialised node class. Any other type gets a plain
		/// FieldParamNode, so this never returns null.
		/// </summary>
		protected FieldParamNode createParamNode(FBase type)
		{
			if (type == FView.inGroup)
				return new FieldParamNodeGroupName(this);
			if (type == FView.controlType)
				return new FieldParamNodeUi(this);
			if (type == FBase.minimum)
				return new FieldParamNodeUnitMinMax(true, this);
			if (type == FBase.maximum)
				return new FieldParamNodeUnitMinMax(false, this);
			if (type == FBase.unit)
				return new FieldParamNodeUnit(this);
			if (type == FBase.defaultValue)
				return new FieldParamNodeDefault(this);
			else
				return new FieldParamNode(type, this);
		}

		/// <summary>
		/// The order matters: the definition map comes first so that unit, label and dataId nodes
		/// exist, then type and tags. Action detection follows, then translations. Calc
		/// dependencies come last because they read the calcValue node and the controlType value.
		/// </summary>
		protected virtual void populateOptionNode()
		{
			_name = _def.name();
			bool hasActionProp = false;	// some param nodes have "action" - in that case, force FView.action even if not in param table

			IFieldParamNode labelNode = null;
			IFieldParamNode dtidNode = null;
			hasActionProp = populateFields(out labelNode, out dtidNode);

			var typeNode = new FieldParamNodeType(this);
			appendParamNode(typeNode);

			populateTags();

			// populateTags already adds a decimals node when the tag exists, so this ensures every
			// unit-converted field has one.
			if (_unitHelper != null)
			{
				if (!_def.hasTags() || !_def.getTags().has("decimals"))
				{
					FieldParamNodeUnitDecimals p = new FieldParamNodeUnitDecimals(this);
					appendParamNode(p);
				}
			}

			// Guarantees that a default parameter node exists, even when the definition declares
			// no default.
			if (!_def.has(FBase.defaultValue))
				appendParamNode(new FieldParamNodeDefault(this));

			if (typeNode is IFieldParamNodeWithAction && ((IFieldParamNodeWithAction)typeNode).hasAction())
				hasActionProp = true;
			if (hasActionProp)
				populateForceAction();

			populateNullableTranslation();
			// The static action parameter records whether any node, or the forced-action check,
			// reported an action.
			appendParamNode(new FieldParamNodeStatic(FViewExt.action, this, hasActionProp));

			populateDataIdLabel(labelNode, dtidNode);
			addCalcDependencies();
		}

		// there are cases where 'action' is not in the action table, but we need it! catch those cases and add a node
		protected void populateForceAction() {
			if (getTag("buttonText") == null)
			{
				string key = "button." + _name;
				if (_def.getTranslation(key, null, null) != null)
					appendParamNode(new FieldParamNodeTranslate("buttonText", this, key));
				else
				{
					key = "options." + _name + ".button";
					if (_def.getTranslation(key, null, null) != null)
						appendParamNode(new FieldParamNodeTranslate("buttonText", this, key));
					else
					{
						if (getTag("noLabel")!=null)
						{
							key = "options." + _name;
							if (_def.getTranslation(key, null, null) != null)
								appendParamNode(new FieldParamNodeTranslate("buttonText", this, key));
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates one node per entry of the definition map, skipping inValue when the parent has
		/// _dontUseIn set. It returns whether any created node reports an action and passes out the
		/// label and dataId nodes for populateDataIdLabel.
		/// </summary>
		protected bool populateFields(out IFieldParamNode labelNode, out IFieldParamNode dtidNode)
		{
			labelNode = null;
			dtidNode = null;
			bool hasAction = false;
			foreach (var pair in _def.map())
			{
				if (_block.getParent()._dontUseIn && pair.Key == FBase.inValue)
					continue;

				IFieldParamNode param = createParamNode(pair.Key);
				if (param != null)
				{
					appendParamNode(param);

					if (param is IFieldParamNodeWithAction && ((IFieldParamNodeWithAction)param).hasAction())
						hasAction = true;

					if (pair.Key == FBase.unit)
					{
						// The unit value is read back from the node that was just appended, so
						// this check must stay after appendParamNode.
						string unit = getParamValue(FBase.unit) as string;
						if (unit != null && UnitHelper.isGenericUnit(unit))
						{
							// Changing-unit fields get their own helper instance, which
							// unitUpdated later replaces.
							if (_def.isChangingUnit())
								_unitHelper = new UnitHelper(unit, true,null);
							else
							{
								_unitHelper = UnitHelper.get(unit, true);
								param.updateValue();		// initialize unit value with the appopriate conversion!
							}
						}
						// This subscription is undone in unitUpdated when the unit changes.
						if (_unitHelper != null)
						{
							_unitHelper.BeforeUnitChanged += _unitHelper_BeforeUnitChanged;
							_unitHelper.AfterUnitChanged += _unitHelper_AfterUnitChanged;
						}
					}
					if (pair.Key == FBase.label)
						labelNode = param;
					else if (pair.Key == FBase.dataId) {
						dtidNode = param;
					}
				}
			}
			return hasAction;
		}

		/// <summary>
		/// Each tag becomes a parameter node. Only "decimals" gets the unit-aware node type.
		/// </summary>
		protected void populateTags()
		{
			if (_def.hasTags())
			{
				foreach (var tagName in _def.getTags().names())
				{
					if (tagName == "decimals")
					{
						appendParamNode(new FieldParamNodeUnitDecimals(this));
					}
					else
						appendParamNode(new FieldParamNode(tagName, this));
				}
			}
		}

		/// <summary>
		/// For bool fields the keys "nullable.&lt;name&gt;.on/off" supply onText and offText. For
		/// nullable fields the same keys supply nullOnText and nullOffText, so a nullable bool
		/// field can receive both pairs from one translation. Each text is skipped when its tag
		/// already exists.
		/// </summary>
		protected void populateNullableTranslation()
		{
			if (_def.getType() == ConfigType.boolType && getTag("onText") == null)
			{
				string tr = "nullable." + _name + ".on";
				if (_def.getTranslation(tr, null, null)!=null)
					appendParamNode(new FieldParamNodeTranslate("onText", this, tr));
			}
			if (_def.getType() == ConfigType.boolType && getTag("offText") == null)
			{
				string tr = "nullable." + _name + ".off";
				if (_def.getTranslation(tr, null, null) != null)
					appendParamNode(new FieldParamNodeTranslate("offText", this, tr));
			}
			if (_def.getNullable() && getTag("nullOnText") == null)
			{
				string tr = "nullable." + _name + ".on";
				if (_def.getTranslation(tr, null, null) != null)
					appendParamNode(new FieldParamNodeTranslate("nullOnText", this, tr));
			}
			if (_def.getNullable() && getTag("nullOffText") == null)
			{
				string tr = "nullable." + _name + ".off";
				if (_def.getTranslation(tr, null, null) != null)
					appendParamNode(new FieldParamNodeTranslate("nullOffText", this, tr));
			}
		}

		/// <summary>
		/// Applies only to "rec…"-typed or output fields that have a dataId. A missing label, a
		/// null label, or one that starts with "[[options." is supplemented by a formula label. For
		/// example, dataId "temp" gives "=dataLabel('temp')".
		/// </summary>
		protected void populateDataIdLabel(IFieldParamNode labelNode, IFieldParamNode dtidNode)
		{
			if (dtidNode != null)
			{
				if (_def.getTypeName().StartsWith("rec") || _def.getType() == ConfigType.outputType)
				{
					if (labelNode == null || labelNode.getValue() == null || (PHU.asString(labelNode.getValue())).StartsWith("[[options."))
						appendParamNode(new FieldParamNode(FBase.label, this, "=dataLabel('" + dtidNode.getValue() + "')"));
				}
			}
		}

		/// <summary>
		/// JObject.Add throws if the filtered name is already present in the object.
		/// </summary>
		public void addToken(JObject o, string name, object value, IParamsFilter filter)
		{
			if (filter.acceptParamValue(this, name, value))
				o.Add(filter.updateParamName(this, name), new JValue(value));
		}

		/// <summary>
		/// Returns the JSON key for a parameter node, or null to leave the parameter out of JSON.
		/// Nodes without a parameter type drop their first five characters, so "tags.decimals"
		/// becomes "decimals". A tooltip is renamed "info" only on group fields.
		/// </summary>
		public string n2Json(IFieldParamNode name)
		{
			if (name.getParamType() == FView.controlType)
				return "ui";
			if (name.getParamType() == FView.isGroup)
				return "group";
			if (name.getParamType() == FBase.calcValue)
				return null;
			if (name.getParamType() == FBase.unique)
				return null;
			if (name.getParamType() == FBase.exists)
				return null;
			if (name.getParamType() == FBase.inValue)
				return null;
			if (name.getParamType() == FBase.command)
				return null;
			if (name.getParamType() == FBase.oldCommands)
				return null;
			if (name.getParamType() == FBase.outValue)
				return null;
			if (name.getParamType() == FView.hasPostText)
				return null;
			if (name.getParamType() == FView.hasPreText)
				return null;
			if (name.getParamType() == FView.extra)
				return null;
			if (name.getParamType() == FView.tooltip && _def.getIsGroup())
				return "info";
			if (name.getParamType() == FBase.enumeration)
				return "enum";
			if (name.getParamType() == null)
				return name.name().Substring(5);
			return name.name();
		}

		
		/// <summary>
		/// Typed parameters go into the main object. Untyped ones go into a nested "tags" object,
		/// which is added only when it is non-empty. "value" is then added from the unit-converted
		/// UI value, falling back to the default parameter. If the filter accepts nothing, the
		/// result is null.
		/// </summary>
		public virtual JToken toJson(IParamsFilter filter)
		{
			JObject o = new JObject();

			JObject tags = null;
			tags = new JObject();
			
			var enumerator = getParamNodes().GetEnumerator();
			while (enumerator.MoveNext())
			{
				string jsonName = n2Json(enumerator.Current.Value);
				if (jsonName != null)
				{
					JToken v = enumerator.Current.Value.toJson(filter);
					if (v != null)
					{
						if (enumerator.Current.Value.getParamType() != null)
							filter.addParamValue(o, enumerator.Current.Value, jsonName, v);
						else
							filter.addParamValue(tags, enumerator.Current.Value, jsonName, v);
					}
				}
			}
			if (tags != null && tags.HasValues)
				o.Add("tags", tags);

			object val = getUiValue(ParamReturnType.NO_OUT);
			if (val == null)
				val = getParamValue(FBase.defaultValue);
			if (_def.getNullable() )
			{
				// For nullable fields, an empty string or NaN means "no value". It is written as
				// null unless the definition supplies its own null value.
				if (string.Empty.Equals(val) || (val is double && double.IsNaN((double)val)))
				{
					if (_def.getNullValue()==null)
						val = null;
				}
			}

			if (_def.getType() == ConfigType.boolType)
			{
				// true becomes 1.0 and false 0.0, and only exactly 1.0 is written as true. For
				// example, 0.5 is written as false, and a non-numeric value is written as null.
				if (val is bool)
					val = ((bool)val) ? 1.0 : 0.0;
				if (val is double)
					filter.addParamValue(o, this, "value", (double)val==1.0);
				else
					filter.addParamValue(o, this, "value", null);
			}
			else
			{
				// NaN in a double-stored field is written as null rather than as a number.
				if (isInDouble() && val is double && double.IsNaN((double)val))
					val = null;

				filter.addParamValue(o, this, "value", val);
			}
			if (o.Count == 0)
				return null;
			return o;
		}

		/// <summary>
		/// When there is no modified value, the setOnWrite tag's value, after constraints, is saved
		/// instead. Bool fields are written as true only for 1.0, and NaN in a double field is
		/// written as 0.
		/// </summary>
		public virtual JToken getJsonModifiedValue()
		{
			var setOnSwitch = getParam("tags.setOnWrite");
			object val = getModifiedValue();
			if (setOnSwitch != null && val == null)
				val = _def.applyMainValueConstraints(setOnSwitch.getValue(), false);
			if (val == null)
				return null;

			if (_def.getType() == ConfigType.boolType)
			{
				if (val is bool)
					val = ((bool)val) ? 1.0 : 0.0;
				return new JValue((double)val == 1.0);
			}
			if (isInDouble() && val is double && double.IsNaN((double)val))
				val = 0;

			return new JValue(val);
		}

#endregion
		/// <summary>
		/// Returns the value to persist, or null when nothing needs saving. Calc fields are never
		/// saved. A value equal to the default is dropped unless the alwaysSave tag is set, in
		/// which case the full value including in and default is returned. For example, value 5.0
		/// with default 5.0 gives null, or the full value with alwaysSave.
		/// </summary>
		public virtual object getModifiedValue()
		{
			if (isCalc())
				return null;
			bool hasAlways = PHU.asBool(getTagValue("alwaysSave"), false);

			object value = getValue(ParamReturnType.NO_OUT | ParamReturnType.NO_CALC);
			if (value != null || _defaultIsCalc)
			{
				object def = getDefaultValue();
				// With a calculated default there is no comparison: the stored value wins,
				// otherwise the default is returned.
				if (_defaultIsCalc)
				{
					if (value == null)
						return def;
					return value;
				}
				if (def != null && def.Equals(value))
				{
					if (!hasAlways)
						return null;
					return getValue(ParamReturnType.NO_OUT);
				}
				// When the types differ, equality is tested in both directions before the value is
				// treated as modified.
				if (def != null && value.GetType() != def.GetType())
				{
					if ((def != null && def.Equals(value)) || (value != null && value.Equals(def)))
					{
						if (!hasAlways)
							return null;
						return getValue(ParamReturnType.NO_OUT);
					}
					return value;
				}
			}
			// Reached with a null value, or with a same-type value that differs from the default.
			// alwaysSave still forces the full value, with in and default resolved.
			if (hasAlways)
			{
				object ret = getValue(ParamReturnType.NO_OUT);
				if (ret != null)
					return ret;
			}
			return value;
		}
		#region --- calc stuff --------

		/// <summary>
		/// Rebuilds the dependency list from the math elements of calcValue (only for calc fields),
		/// nullable, nullValue and exists. _alwaysRecalc ends true only if it is true right after
		/// one of these registrations, so with none of them it becomes false. An html control makes
		/// the field, and its calc node, language dependent.
		/// </summary>
		private void addCalcDependencies()
		{
			bool count = false;
			_calcDependFrom.Clear();

			if (getParamValueString(FView.controlType) == "html")
				setIsLangDependant(true);
			if (isCalc() && _def.has(FBase.calcValue))
			{
				var node = getParam(FBase.calcValue);
				if (node != null && _isLangDependant)
					node.setIsLangDependant(true);

				addCalcDependency(_def.find(FBase.calcValue).getMathElement());
				count |= _alwaysRecalc;
			}
			if (_def.has(FBase.nullable))
			{
				addCalcDependency(_def.find(FBase.nullable).getMathElement());
				count |= _alwaysRecalc;
			}
			if (_def.has(FBase.nullValue))
			{
				addCalcDependency(_def.find(FBase.nullValue).getMathElement());
				count |= _alwaysRecalc;
			}
			if (_def.has(FBase.exists))
			{
				addCalcDependency(_def.find(FBase.exists).getMathElement());
				count |= _alwaysRecalc;
			}
			_alwaysRecalc = count;
		}
		#endregion
		public override BlockNode getBlock()
		{
			return _block;
		}
		public void setBlock(BlockNode block)
		{
			_block = block;
		}
		public IFieldInfoWithContext getDefinition()
		{
			return _def;
		}



		public bool hasOut()
		{
			return getParam(FBase.outValue) != null;
		}

		/// <summary>
		/// A field is calculated exactly when a calcValue parameter node exists.
		/// </summary>
		public override bool isCalc()
		{
			return getParam(FBase.calcValue) != null;
		}

		public override bool isInDouble()
		{
			return _def.isInDouble();
		}

		public bool isDifferent(object value)
		{
			return PHU.isDifferent(_currentValue, value);
		}

		/// <summary>
		/// Returns true only when the stored value actually changed, and only then is the block
		/// notified. For non-calc fields the argument is constrained, unless validation is
		/// suspended, and an error result is stored as null. For calc fields the argument is
		/// ignored: the calc parameter is re-evaluated and its value is stored. _hasValue is set
		/// unless calc writing is suspended.
		/// </summary>
		public override bool setValue(object value)
		{
			if (!isCalc())
			{
				if (!_block.getParent().IsSuspendedValidateSetValues())
				{
					value = _def.applyMainValueConstraints(value, true);
				}
				if (value == DError.Instance)
					value = null;

				if (!getBlock().getParent().IsSuspendedWriteCalc())
				{
					_hasValue = true;
				}

				if (isDifferent(value))
				{
					object old = _currentValue;
					_currentValue = value;
					if (_block != null)
						_block.OnOptionChanged(this, old, value);
					return true;
				}
			}
			else
			{
				getBlock().getParent().updatingCalc(this);
				getParam(FBase.calcValue).updateValue();
				value = getParamValue(FBase.calcValue);
				if (!getBlock().getParent().IsSuspendedWriteCalc())
				{
					_hasValue = true;
				}

				if (isDifferent(value))
				{
					object old = _currentValue;
					_currentValue = value;
					if (_block != null)
						_block.OnOptionChanged(this, old, value);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Re-applies the definition constraints by passing the current value back through
		/// setValue. For a calc field this re-evaluates instead.
		/// </summary>
		public override bool applyConstraints()
		{
			if (_block.getParent().IsSuspendedValidateSetValues())
				return false;
			return setValue(_currentValue);
		}

		/// <summary>
		/// Calc fields simply recompute. Otherwise the calculated exists, out and unit parameters
		/// are refreshed, and in and default are refreshed only while there is no current value.
		/// Any change is reported to the block with identical old and new values. The return is
		/// false because the field's own value did not change.
		/// </summary>
		public override bool updateValue()
		{
			if (isCalc())
				return setValue(null);

			bool hasChanged = false;
			var p = getParam(FBase.exists);
			if (p != null && p.isCalc())
				hasChanged |= p.updateValue();

			p = getParam(FBase.inValue);
			if (p != null && p.isCalc() && _currentValue == null)
				hasChanged |= p.updateValue();
			
			p = getParam(FBase.defaultValue);
			if (p != null && p.isCalc() && _currentValue == null)
				hasChanged |= p.updateValue();

			p = getParam(FBase.outValue);
			if (p != null && p.isCalc())
				hasChanged |= p.updateValue();

			p = getParam(FBase.unit);
			if (p != null && p.isCalc())
				hasChanged |= p.updateValue();

			if (hasChanged && _block!= null)
				_block.OnOptionChanged(this, _currentValue, _currentValue);
			return false;
		}


		/// <summary>
		/// Peripheral controls look up "//periphName/&lt;ui value&gt;" in the math context. Other
		/// controls, or a failed lookup, fall back to the definition's text formatting.
		/// </summary>
		public virtual object getElementValueForText()
		{
			if (_def.getControlType() == "periph")
			{
				var val = this.getMathContext().getValue("//periphName/" + getUiValue(ParamReturnType.NO_OUT));
				if (val != null)
					return val.getStringValue(this.getMathContext());
			}
			return _def.getElementValueForUserText(getUiValue(ParamReturnType.NO_OUT));
		}

		public bool update(IFieldNode node)
		{
			return false;
		}

		/// <summary>
		/// Resolution order: the dataId registered in the parent's data ids under
		/// "&lt;block&gt;.&lt;dataId&gt;", then the outputUnit tag parsed as a probe, then the
		/// outputType tag mapped for "analog" and "bool". It returns null when none of these match.
		/// </summary>
		public DataTypeProbe getOutputDatatype()
		{
			string dataId = getParamValueString(FBase.dataId);
			if (dataId != null && _block != null)
			{
				var infos = _block.getParent().getDataIds().find(_block.name() + '.' + dataId);
				if (infos != null)
					return DataTypeProbe.get(infos.getDt(), infos._outChannel);
			}
			dataId = _def.getTags().gets("outputUnit", getMathContext());
			if (dataId != null)
			{
				var probe = DataTypeProbe.fromString(dataId);
				if (probe != null)
					return probe;
			}

			dataId = _def.getTags().gets("outputType", getMathContext());
			if( dataId!=null ) {
				if( dataId=="analog" )
					return DataTypeProbe.fromString("4");
				if( dataId=="bool" )
					return DataTypeProbe.fromString("0");
			}

			return null;
		}

		/// <summary>
		/// Converts to user units only when a unit helper exists and the value is non-null.
		/// Otherwise the value is returned as stored.
		/// </summary>
		public virtual object getUiValue(ParamReturnType returnType)
		{
			object ret = getValue(returnType);
			if (ret != null && _unitHelper!=null)
				return _unitHelper.convertToUser(ret);
			return ret;
		}

		/// <summary>
		/// Only converts the value back to the stored unit. The caller still has to store the
		/// result.
		/// </summary>
		public virtual object updateValueFromUi(object uiValue)
		{
			if (_unitHelper != null)
				return _unitHelper.convertFromUser(uiValue);
			return uiValue; 
		}

		/// <summary>
		/// Recomputed whenever nothing is cached or the default is calculated. Because &amp;&amp;
		/// binds tighter than ||, dateTime fields are always treated as calculated even without a
		/// default parameter. Fallback order: the default parameter's value, then the definition's
		/// type default after constraints. An error result becomes null.
		/// </summary>
		public object getDefaultValue()
		{
			if (_defaultValue == null || _defaultIsCalc)
			{
				object def = null;
				var param = getParam(FBase.defaultValue);
				if (param != null && param.isCalc() || _configType == ConfigType.dateTimeType)
					_defaultIsCalc = true;
				if (param != null)
					def = param.getValue(ParamReturnType.NO_OUT);
				if (def == null)
					def = _def.applyMainValueConstraints(_def.getDefaultTypeValue(), false);

				if (def == DError.Instance)
					def = null;
				_defaultValue = def;
			}
			return _defaultValue;
		}

		/// <summary>
		/// A re-entrant call made while this field is evaluating is logged and answered with the
		/// current value, which breaks circular formulas.
		/// </summary>
		public override object getValue(ParamReturnType returnType)
		{
			if (_isEvaluating)
			{
				logCircularEval("FieldNode.getValue/" + returnType);
				return _currentValue;
			}

			beginEvaluating();
			try
			{
				object value = null;

				bool asNull = false;
				// A false exists parameter forces a null result. A default that was computed into
				// _currentValue is also cleared, so it is recomputed once the field exists again.
				if (!getParamValueBool(FBase.exists, true))
				{
					asNull = true;
					if (_currentValue != null && _defaultIsCalc)
						_currentValue = null;
				}
				else if ((returnType & ParamReturnType.NO_CALC) == ParamReturnType.NO_CALC && isCalc())	// nocalc .. we don't need to access anything else
				{
					asNull = true;
				}
				else if (!_hasValue)
				{
					if (!isCalc())
					{
						if ((returnType & ParamReturnType.NO_IN) != ParamReturnType.NO_IN && _def.has(FBase.inValue))
							value = getParamValue(FBase.inValue);
						if ((returnType & ParamReturnType.NO_DEFAULT) != ParamReturnType.NO_DEFAULT && value == null)
							value = getDefaultValue();
						if (value == DError.Instance)
							value = null;
						else if (_defaultIsCalc)
							_currentValue = value;
					}
					else if (!_hasValue)
					{
						setValue(null);
						value = _currentValue;
					}
				}
				else
					value = _currentValue;

				// The out parameter replaces the value unless NO_OUT is set. A null out value
				// makes the result null.
				if ((returnType & ParamReturnType.NO_OUT) != ParamReturnType.NO_OUT && hasOut())
				{
					value = getParamValue(FBase.outValue);
					if (value == null)
						asNull = true;
				}

				// Output form: recompute the calc value, take the out value, apply constraints and
				// map errors to null, then let the definition transform the value for its type.
				if ((returnType & ParamReturnType.TRANSFORM_OUT) == ParamReturnType.TRANSFORM_OUT)
				{
					if (asNull)
						value = null;
					else
					{
						if (isCalc())
						{
							setValue(null);
							value = _currentValue;
						}
						if (hasOut())
							value = getParamValue(FBase.outValue);
						value = _def.applyMainValueConstraints(value, false);
						if (value == DError.Instance)
							value = null;
					}
					return getDefinition().transformValueForOutput(getDefinition().getType(), value);
				}
				// A null value that was not forced to null falls back to the stored current value.
				if (value != null || asNull)
					return value;
				return _currentValue;
			}
			finally {
				// Runs even when evaluation throws, so the re-entrancy flag cannot stay set.
				endEvaluating();
			}
		}

		public bool delete()
		{
			// For calc fields this re-evaluates rather than clearing the value.
			return setValue(null);
		}

		#region --- context & math element watchdog implementation -------
		public override com.zalrenex.parser.IContext getMathContext()
		{
			return _block.getMathContext();
		}

		public override com.zalrenex.parser.MathParser getMathParser()
		{
			return _def.getMathParser();
		}
		#endregion


		/// <summary>
		/// When the current transaction is auto-commit, a back-origin transaction is started first.
		/// The pre-change UI value is then stored in the event context.
		/// </summary>
		private void _unitHelper_BeforeUnitChanged(object sender, com.zalrenex.units.UnitHelper.UnitHelperChangeEvent e)
		{
			if (_block.getParent().getTransaction() is AutoCommitTransaction)
				_block.getParent().beginTRansaction(TransactionOrigin.BACK);
			e.setContextValue(e, getUiValue(ParamReturnType.NO_OUT));
		}

		private void _unitHelper_AfterUnitChanged(object sender, com.zalrenex.units.UnitHelper.UnitHelperChangeEvent e)
		{
			object oldVal = e.getContextValue(e);
			
			invalidateUnit();
		}

		/// <summary>
		/// Tells the block that the field's UI and its unit-dependent parameters (minimum, default,
		/// maximum and the decimals tag) must be redrawn.
		/// </summary>
		protected void invalidateUnit()
		{
			getBlock().OnUiChanged(this);
			var p = getParam(FBase.minimum);
			if (p != null)
				getBlock().OnUiChanged(p);
			p = getParam(FBase.defaultValue);
			if (p != null)
				getBlock().OnUiChanged(p);
			p = getParam(FBase.maximum);
			if (p != null)
				getBlock().OnUiChanged(p);
			p = getParam(FBase.maximum);
			if (p != null)
				getBlock().OnUiChanged(p);

			FieldParamNode dec = getTag("decimals");
			if (dec != null)
				getBlock().OnUiChanged(dec);
		}
		

		public UnitHelper getUnitHelper()
{
	return _unitHelper;
}
		/// <summary>
		/// With a helper, this is its user unit string. Otherwise it is the raw unit parameter with
		/// one leading backslash removed.
		/// </summary>
		public string getUiUnit()
		{
			if (_unitHelper != null)
				return _unitHelper.getUserUnitString();
			return resolveUnit(getParamValue(FBase.unit) as string);
		}
		/// <summary>
		/// The minimum is converted as a double only when a unit helper exists.
		/// </summary>
		public object getUiMin()
		{
			var p = getParam(FBase.minimum);
			if (p == null)
				return null;
			if (_unitHelper == null)
				return p.getValue();
			double val = FieldParamInfoBase.objectToDouble(p.getValue());
			return _unitHelper.convertToUser(val);
		}
		public object getUiMax()
		{
			var p = getParam(FBase.maximum);
			if (p == null)
				return null;
			if (_unitHelper == null)
				return p.getValue();
			double val = FieldParamInfoBase.objectToDouble(p.getValue());
			return _unitHelper.convertToUser(val);
		}
		/// <summary>
		/// Without a helper, this is the raw decimals tag, possibly null. With a helper, the step
		/// 10^-decimals is converted into user units and its fractional digits are counted. For
		/// example, decimals 2 gives 0.01; a factor of 1000 gives 10, an integer, so the result is
		/// 0. If the converted step prints as "0.01", the result is 2.
		/// </summary>
		public object getUiDecimals()
		{
			var p = getTag("decimals");
			if (_unitHelper == null)
			{
				if (p != null)
					return p.getValue();
				return null;
			}
			double decimals = FieldParamInfoBase.objectToInt(p == null ? 0 : p.getValue(),0);
			decimals = Math.Pow(10.0, -decimals);
			decimals = _unitHelper.convertToUser(decimals);
			if (decimals == (int)decimals || double.IsNaN(decimals))
				return 0;
			return StringUtilities.getFloatString(decimals - (int)decimals).Length - 2;
		}

		/// <summary>
		/// Null or empty input is returned unchanged. A leading backslash is removed, so "\deg"
		/// becomes "deg".
		/// </summary>
		public string resolveUnit(string unit)
		{
			if (string.IsNullOrEmpty(unit))
				return unit;
			if (unit[0] == '\\')
				return unit.Substring(1);
			return unit;
		}

		public BlockNode getVirtualBlock()
		{
			return _virtualBlock;
		}

		public void setVirtualBlock(BlockNode virtualBlock)
		{
			_virtualBlock = virtualBlock;
		}
	}
}
