/*
 * Binds one configuration field to its form controls: label, input control, unit label, optional
 * nullable checkbox and HTML post-text panel, inside a tree of UIGroups. The constructor picks a
 * UnitHelper and hooks unit changes, so the value is read in the base unit before a change and
 * written back in the new user unit after it. updateInfos re-evaluates the field description
 * against the top group to set visibility, enabled state, calculated values, post text, unit text
 * and group content visibility. getControlValue and setControlValue convert between control
 * contents and base-unit values, including the null and exists rules. Variable lookups for post
 * text and calculated values are parsed once and cached.
 */
using com.zalrenex.wijilib.config;
using com.zalrenex.welrilio.view.Forms.Controls;
using TheArtOfDev.HtmlRenderer.WinForms;

namespace com.zalrenex.welrilio.view.Forms {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using com.zalrenex.parser;
	using com.zalrenex.units;

	public class UIElement {
		public string						_name;
		public VConfig						_vconfig;
		public Control						_control;
		public Label						_label;
		public Label						_unit;
		public HtmlPanel					_postText;
		public IFieldInfo					_configInfos;
		public CheckBox						_nullable;
		public List<UIElement>				_links;
		public UIGroup						_parent = null;
		/// <summary>
		/// Set when this field also heads a sub-group, so visibility and enabled state are passed
		/// on to that group.
		/// </summary>
		public UIGroup						_isGroup = null;
		public UnitHelper					_unitHelper = null;
		/// <summary>
		/// Cache of variables used by the post text. It is filled once by getNeededVariables and
		/// stays empty when parsing finds nothing.
		/// </summary>
		protected Dictionary<string, KeyValuePair<IFieldInfo, object>> _postTextDic;
		protected Dictionary<string, KeyValuePair<IFieldInfo, object>> _calcDic;

		/// <summary>
		/// _parent is assigned before the unit lookup because getTopGroup walks up from it. Without
		/// field info, no unit helper or unit handlers are set up.
		/// </summary>
		public UIElement(VConfig container, string name, IFieldInfo config, UIGroup parent) {
			_vconfig			= container;
			_name				= name;
			_configInfos		= config;
			_parent				= parent;

			if ( _configInfos != null ) {
				// When the container reports this unit as changing, the field gets its own helper
				// bound to the settings; otherwise it uses the helper returned by UnitHelper.get.
				if(container.isChangingUnit(_configInfos.getUnit(this.getTopGroup()))) {
					_unitHelper				= new UnitHelper(container.resolveUnit(_configInfos, this.getTopGroup()),true,Settings.Instance);
				} else {
					_unitHelper				= UnitHelper.get(container.resolveUnit(_configInfos, this.getTopGroup()),true);
				}
				if(_unitHelper != null) {
					// Captures the value in the base unit before the switch, while the control
					// still shows the old user unit.
					_unitHelper.BeforeUnitChanged += (a, b) => {
						b.setContextValue(this,this.getControlValue());
					};
					// Writes the captured base value back through setControlValue, which converts
					// it into the new user unit. Min/max are recalculated first so the restored
					// value fits the new range.
					_unitHelper.AfterUnitChanged += (a, b) => {
						var prevalue = b.getContextValue(this);
						if(this._unit != null) {
							this._unit.Text = _unitHelper.getUserUnitString();
							this._unit.Refresh();
						}
						VConfigControlHelper.updateMinMax(_control, _configInfos, _unitHelper.getTransformationToUser(), this.getTopGroup());
						setControlValue(prevalue);
						if(this._control is IAdvancedControl) {
							if(((IAdvancedControl)_control).getContainsUnit()) {
								((IAdvancedControl)_control).updateUnit(this,b);
							}
						}
					};
				}
			}
		}

		/// <summary>
		/// Climbs from the parent through ancestors that share its template, and passes through
		/// groups whose template is null. Example: parent P (template T) under Q (template T) under
		/// R (template U): at P, Q's template equals T so it moves to Q; R's template U differs
		/// from the non-null T, so Q is returned. The outer loop runs at most once.
		/// </summary>
		public UIGroup getTopGroup()
		{
			UIGroup group = _parent;
			while (group != null) {
				IBlockInfo block = _parent._template;
				while (group != null) {
					if (group._parent == null) {
						break;
					}
					if (group._parent._template != block) {
						if (block != null) {
							break;
						}
					}
					group = group._parent;
					block = group._template;
				}
				break;
			}
			return group;
		}

		public void setVisible(bool visible) {
			if ( _label != null ) _vconfig.setVisible(_label, visible);
			if ( _nullable != null ) _vconfig.setVisible(_nullable, visible);
			if ( _control != null ) _vconfig.setVisible(_control, visible);
			if ( _unit != null ) _vconfig.setVisible(_unit, visible);
			// Even when showing the field, the post-text panel stays hidden unless the field has
			// post text in the current top group.
			if ( _postText != null ) {
				if(visible) {
					if(!_configInfos.getHasPostText(getTopGroup())) {
						visible = false;
					}
				}
				_vconfig.setVisible(_postText, visible);
			}
		}

		public void setEnabled(bool enabled) {
			if ( _control != null ) _control.Enabled = enabled;
			if ( _nullable != null ) _nullable.Enabled = enabled;
		}

		/// <summary>
		/// Names are looked up from the top group, so fields elsewhere in the same template block
		/// can be found; a field without a parent finds nothing.
		/// </summary>
		public UIElement findElement(string name) {
			UIGroup group = getTopGroup();
			UIGroup parentGroup = group;
			if (parentGroup == null) {
				return null;
			}
			return parentGroup.findElement(name, null);
		}

		/// <summary>
		/// Reads every rule from the top group's context. Any exception is traced with the field
		/// name and stops the remaining updates for this call.
		/// </summary>
		public void updateInfos() {
			if ( _control == null || _parent == null || _configInfos == null ) return;
			try {
				bool? visible = null;
				bool  isNeverVisible = _configInfos.getIsNeverVisible();
				
				if (isNeverVisible) {
					setVisible(false);
					visible = false;
				} else {
					visible = _configInfos.getIsVisible(this.getTopGroup());

					// A null visibility means no rule decided it. In that case the advanced level
					// may still hide the field, and otherwise its visibility is left as it is.
					if(visible==true || visible==null) {
						if(_configInfos.getAdvancedLevel(this.getTopGroup())>0) {
							visible = (_configInfos.getAdvancedLevel(this.getTopGroup()) <= _parent._advancedLevel);
							// The minimum starts at 10, so sibling levels above 10 count as 10.
							// Example: parent level 1 and sibling levels 2 and 3 give min 2, so
							// the parent is hidden unless a sub-group has level 0.
							int min = 10;
							foreach(UIElement e in _parent._controls)
								if (min>e._configInfos.getAdvancedLevel(this.getTopGroup())) 
									min = e._configInfos.getAdvancedLevel(this.getTopGroup());

							if(min>0) {
								// A basic-level sub-group keeps the parent visible even when all
								// of its own fields are advanced.
								if(min>_parent._advancedLevel) {
									foreach(UIGroup sg in _parent._subGroups)
										if(sg._advancedLevel == 0) {
											min = _parent._advancedLevel;
											break;
										
										}
								}
								_parent.setVisible( (min <= _parent._advancedLevel));
							}
						}
					}

					// Still null here means nothing decided visibility, so the field and any
					// sub-group keep their current state.
					if ( visible != null ) {
						if ( _isGroup != null ) _isGroup.setVisible(visible.Value);
						setVisible(visible.Value);
					}
				}
				bool enabled = _configInfos.getIsEnabled(this.getTopGroup());
				if ( _isGroup != null ) _isGroup.setEnabled(enabled);
				setEnabled(enabled);

				
				UIGroup group = this.getTopGroup();

				object calcValue = null;

				if ( (calcValue = _configInfos.getCalcValue(group)) != null ) {
					object actual = _parent._config.getControlValue(this);
					if ( _configInfos.isInDouble() && calcValue is double) {
						// A double is written only when it differs from the current value or the
						// current value is not a double. String results are expanded by
						// updateStringValues and written on every pass.
						if ( !(actual is double) || (double) calcValue != (double) actual ) {
							_parent._config.setControlValue(this, (double)calcValue);
						}
					} else if ( calcValue is string ) {
						_parent._config.setControlValue(this, _vconfig.updateStringValues((string)calcValue, group));
					}
				}
				// Post text is refreshed only while the field is shown or its visibility is
				// undecided.
				if(_configInfos.getHasPostText(group)) {
					if(visible == null || visible == true) {
						_vconfig.updateGroupText(this._parent, this);
					}
				}

				if ( _unit != null && _configInfos.getUnit(group) != null ) {
					string newText = _vconfig.getUnitText(_configInfos, this.getTopGroup());
					if ( newText != _unit.Text ) {
						_unit.Text = newText;
					}
				}
				// Shows or hides the sub-group's layout according to this field's own current
				// value.
				if(_isGroup != null) {
					if(_configInfos.getGroupContentVisible(this.getTopGroup(),this.getControlValue())) {
						_vconfig.setVisible(_isGroup._subLayout,true);
					} else {
						_vconfig.setVisible(_isGroup._subLayout,false);
					}
				}
			} catch(Exception e) {
				System.Diagnostics.Trace.TraceError("Error updateInfos {2} : {0}\n{1}", e.Message, e.StackTrace, this._name);
			}
		}

		/// <summary>
		/// When post-text variables are found, they are returned together with the field's own
		/// variables, and the calc dictionary is not built on that call. Otherwise the calc
		/// dictionary is filled once as a side effect, and only the field's own variables are
		/// returned.
		/// </summary>
		public IEnumerable<string> getNeededVariables() {
			bool hasPostText = _configInfos.getHasPostText(getTopGroup());
			if (hasPostText) {
				if(_postTextDic == null) {
					_postTextDic = new Dictionary<string, KeyValuePair<IFieldInfo,object>>();
					// The translation key also serves as its own default, so a missing translation
					// gives back the key text itself.
					string postTextKey = "options." + _configInfos.name()+ ".text";
					if (this._parent._template != null) {
						string postText = this._parent._template.getTranslation(postTextKey, postTextKey, null);
						this.updateNeededVariableDic(postText,_postTextDic);
					}
				}
				if (_postTextDic.Count>0) {
					var rt = new List<string>();
					rt.AddRange(_postTextDic.Keys);
					rt.AddRange(_configInfos.getNeededVariables(getTopGroup()));
					return rt;
				}
			}
			// Without a parent template the calc dictionary is still created, but it stays empty.
			if (_configInfos.has(FBase.calcValue)) {
				if(_calcDic == null) {
					FieldParamInfoBase fieldParamInfoBase = _configInfos.find(FBase.calcValue);
					fieldParamInfoBase.getMathElement();
					_calcDic = new Dictionary<string, KeyValuePair<IFieldInfo,object>>();
					UIGroup topGroup = getTopGroup();
					ValueElement value = fieldParamInfoBase.getMathElement().getValue(topGroup);
					if (_parent._template != null) {
						this.updateNeededVariableDic(value.getStringValue(topGroup),_calcDic);
					}
				}
			}
			return _configInfos.getNeededVariables(getTopGroup());
		}

		/// <summary>
		/// Parses the text first as an infix math expression, using the template's parser or the
		/// container's when there is no template. If that fails or yields null, it falls back to
		/// splitting it as a format string. Only a parsed result fills dic; empty text leaves dic
		/// unchanged.
		/// </summary>
		public void updateNeededVariableDic(string text, Dictionary<string, KeyValuePair<IFieldInfo,object>> dic) {
			if (string.IsNullOrEmpty(text)) {
				return;
			}
			object value = null;
			try {
				if(_parent._template == null) {
					value = this._vconfig.getTemplatedParams().getMathParser().parseInfix(text,0);
				} else {
					value = _parent._template.getMathParser().parseInfix(text,0);
				}
			} catch(Exception) {
				value = null;
			}
			if ( value == null ) {
				try {
					value = HaackFormatter.SplitFormat(text);
				} catch(Exception) {
					value = null;
				}
			}
			if (value != null) {
				this._vconfig.updateComputeTextDictionary(this._parent, _configInfos.getMathParser(), value, dic);
			}
		}

		/// <summary>
		/// Returns the value in the base unit. An unchecked nullable box, or an exists rule that
		/// evaluates to false, yields the field's null value when one is defined and null
		/// otherwise.
		/// </summary>
		public object getControlValue() {
			UIGroup topGroup = this.getTopGroup();
			
			if(this._nullable != null) {
				bool visible = _nullable.Checked;
				if(!visible)
				{
					bool has=_configInfos.has(FBase.nullValue);
					if(has ) {
						return _configInfos.getNullValue(topGroup);
					}
					return null;
				}
			}

			if(_configInfos!=null && _configInfos.hasExists() && !_configInfos.getExists(topGroup)) {
				bool has=_configInfos.has(FBase.nullValue);
				if(has ) {
					return _configInfos.getNullValue(topGroup);
				}
				return null;
			}
			// The control holds user-unit values, so a non-null value is converted back when the
			// helper has a conversion.
			object controlValue = VConfigControlHelper.getControlValue(this._control);
			if (controlValue != null 
				&& this._unitHelper!=null 
				&& this._unitHelper.hasConvert()
			)  {
				return this._unitHelper.convertFromUser(controlValue);
			}
			
			return controlValue;

		}

		/// <summary>
		/// Takes a base-unit value and returns false when writing throws. Label controls are left
		/// untouched and still report true.
		/// </summary>
		public bool setControlValue(object value) {
			// Control access has to happen on the form's UI thread, so the call is marshalled
			// there and waits for its result.
			if (this._vconfig.InvokeRequired) {
				return (bool)(
					this._vconfig.Invoke(
						new C5.Fun<object,bool>(this.setControlValue),
						new object[]{value}
					)
				);
			}
			if ( _control != null && !(_control is Label) ){
				try {
					double doubleValue = double.NaN;
					string stringValue = null;
					if(value is double) doubleValue = (double)value;
					if(value is string) stringValue = (string)value;
					if(_nullable != null) {
						object nullValue = _configInfos.getNullValue(getTopGroup());
						// Any value that is neither a double nor a non-empty string counts as
						// empty here, as does a value equal to the null value. The box is then
						// unchecked, and the control keeps its old contents apart from a combo box
						// reset.
						if(value == null
							|| (string.IsNullOrEmpty(stringValue) && double.IsNaN(doubleValue))
							|| (nullValue is double && (double)nullValue == doubleValue)
							|| (nullValue is string && (string)nullValue == stringValue)) {
							_nullable.Checked = false;
							if(_control is ComboBox) {
								VConfigControlHelper.updateLookUpValueText(_name, (ComboBox)_control, null, 1);
							}
							return true;
						}
						_nullable.Checked = true;
					} else if(_configInfos.hasExists()) {
						// For fields with an exists rule, an empty value is replaced by the
						// default taken from the parent group.
						if(value == null || (string.IsNullOrEmpty(stringValue) && double.IsNaN(doubleValue))) {
							doubleValue = double.NaN;
							stringValue = null;
							value = _configInfos.getDefaultValue(_parent);
							if(value is double) doubleValue = (double)value;
							if(value is string) stringValue = (string)value;
						}
					}
					// update : change unit if needed
					if(value != null && value is double && this._unitHelper!=null) {
						// Refreshes the helper before converting, so the user unit currently
						// selected is used. Only the double form is converted; the string form is
						// passed through unchanged.
						this._unitHelper.update();
						if(this._unitHelper.hasConvert()) {
							doubleValue = this._unitHelper.convertToUser(doubleValue);
						}
					}
					return VConfigControlHelper.setControlValue(_control, value, stringValue, doubleValue);
				}
				catch{
					return false;
				}
			}
			return true;

		}

		/// <summary>
		/// Attaches or detaches the handler on the checkbox and the control together, so toggling
		/// null also counts as a value change.
		/// </summary>
		public bool setValueChangedHandler(bool set, EventHandler handler) {
			if (_nullable != null) {
				if (set) {
					_nullable.CheckedChanged += handler;
				} else {
					_nullable.CheckedChanged -= handler;
				}
			}
			return VConfigControlHelper.setValueChangedHandler(_control, set, handler);
		}

		public override string ToString() {
			return "Element "+_name;
		}
		/// <summary>
		/// Re-resolves the base unit for the current top group. When updateBaseUnit returns false,
		/// the control's min and max are recalculated with the current user transformation.
		/// </summary>
		public void updateUnit(bool transformValue) {
			if(this._unitHelper==null) return;
			if(!this._unitHelper.updateBaseUnit(this._vconfig.resolveUnit(this._configInfos,this.getTopGroup()))) {
				VConfigControlHelper.updateMinMax(_control, _configInfos, _unitHelper.getTransformationToUser(), this.getTopGroup());
			}
		}
	}
}
