/*
 * Holds one group of a generated form (its controls, layouts and buttons) in a tree linked by
 * _parent and _subGroups, and answers named value lookups for expressions as an IContext. Name
 * lookups go through findElement, which checks a per-group cache, then the config's global name
 * table, then findLocalElement, which searches this group, its subgroups and then its ancestors.
 * getValue starts at the top group and reads the control value. If that fails, it evaluates a
 * calculated field, then asks the templated parameters under ever shorter group prefixes. The
 * setValue methods write through _config and keep any nullable checkbox in step with the value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using com.zalrenex.wijilib.config;
using com.zalrenex.parser;
using com.zalrenex.welrilio.model;
using TheArtOfDev.HtmlRenderer.WinForms;
using System.Linq;
using Net.Miginfocom.Winforms;

namespace com.zalrenex.welrilio.view.Forms
{
	public class UIGroup : IContext
	{
		public IFieldInfo _infos;
		public UIGroup _parent;
		public List<UIGroup> _subGroups = new List<UIGroup>();
		public UIElement _control;
		public HtmlPanel _html;
		public HtmlPanel _infoHtml;
		public PictureBox _infoHtmlShow;
		public PictureBox _savedParametersShow;
		public MigLayout _buttonLayout;
		public MigLayout _subLayout;
		public MigLayout _layout;
		public List<UIElement> _controls;
		public Button _buttonValidate;
		public Button _buttonCancel;
		public Button _buttonEdit;
		public SplitButton _buttonAdd;
		public Button _buttonRemove;
		public Control _buttonAdvancedParameters;
		public UIElement _buttonDefaultAction;
		public int _advancedLevel = 0;
		public IBlockInfo _template;
		public List<KeyValuePair<string, IBlockInfo>> _addInfos;
		/// <summary>
		/// Keyed by name only: the first result found, null included, is reused for later lookups
		/// from this group, whatever excludeSubGroup they pass.
		/// </summary>
		protected Dictionary<string, UIElement> _cacheFindElement = new Dictionary<string, UIElement>();
		/// <summary>
		/// Names whose calculated value is being evaluated right now; getValue skips evaluating
		/// these again, so a formula that refers back to its own field does not recurse without
		/// end.
		/// </summary>
		protected List<string> _contextAsked = new List<string>();
		public Label _title;
		public bool _subGroup;
		public VConfig _config;
		public string _name;
		public Dictionary<string, object> _currentValues;
		public int _currentRow;
		public int _currentColumn;
		public Label _gotoBackLabel;

		public UIGroup(VConfig vconfig)
		{
			_config = vconfig;
		}

		/// <summary>
		/// Does nothing while the column is 0, so repeated calls add at most one row break.
		/// </summary>
		public void newRow()
		{
			if (_currentColumn > 0)
			{
				_currentColumn = 0;
				_currentRow++;
			}
		}

		/// <summary>
		/// Columns run from 0 to 3, and column 3 wraps: column 3 row 0 becomes column 0 row 1.
		/// </summary>
		public void newColumn()
		{
			if (_currentColumn < 3)
			{
				_currentColumn++;
			}
			else
			{
				newRow();
			}
		}

		/// <summary>
		/// Builds a MigLayout cell constraint with the column first, e.g. column 2 row 1 gives
		/// "cell 2 1".
		/// </summary>
		public string getCell()
		{
			return "cell " + _currentColumn + " " + _currentRow;
		}

		/// <summary>
		/// Climbs while the grandparent shares the template of the group just reached, or no
		/// template is known yet; e.g. C(T) under B(T) under root A(T) returns A. Non-subgroups and
		/// roots return themselves.
		/// </summary>
		public UIGroup getTopGroup()
		{
			if(!_subGroup)
			{
				return this;
			}
			if (_parent == null)
			{
				return this;
			}
			IBlockInfo template = _template;
			UIGroup parent = _parent;
			while (parent._parent != null && (parent._parent._template == template || template == null))
			{
				parent = parent._parent;
				template = parent._template;
			}
			return parent;
		}

		/// <summary>
		/// Matches by name suffix: the group's own control when _name ends with name, child
		/// controls when their _name ends with "." plus name. excludeSubGroup is the group the
		/// search came from, so subgroups and the parent are visited without bouncing back to the
		/// caller.
		/// </summary>
		public UIElement findLocalElement(string name, UIGroup excludeSubGroup)
		{
			if(string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (_name.EndsWith(name))
			{
				if (_control!=null)
				{
					return _control;
				}
			}
			if (_controls != null)
			{
				foreach (UIElement uEl in _controls)
				{
					if (uEl._name.EndsWith("." + name))
					{
						return uEl;
					}
				}
			}
			foreach (UIGroup uGr in _subGroups)
			{
				if (uGr != excludeSubGroup)
				{
					UIElement found = uGr.findElement(name, this);
					if (found != null)
					{
						return found;
					}
				}
			}
			if (_parent != null && _parent != excludeSubGroup && _parent != this)
			{
				return _parent.findLocalElement(name, this);
			}
			return null;
		}

		public UIElement findElement(string name, UIGroup excludeSubGroup = null)
		{
			UIElement element;
			if (!_cacheFindElement.TryGetValue(name, out element))
			{
				if (!_config._dicStringToElement.TryGetValue(name, out element))
				{
					element = findLocalElement(name, excludeSubGroup ?? this);
				}

				_cacheFindElement[name] = element;
			}

			return element;
		}

		/// <summary>
		/// Keeps doubles numeric and turns any other value into its string form; a null control or
		/// null value gives ValueElement.NullElement.
		/// </summary>
		public ValueElement getValueElement(UIElement el)
		{
			if (el != null)
			{
				object objValue = _config.getControlValue(el);
				if (objValue!=null)
				{
					if (objValue is double)
					{
						return new ValueElement((double)objValue);
					}
					else
					{
					return new ValueElement(objValue.ToString());
					}
				}
			}
			return ValueElement.NullElement;
		}
		/// <summary>
		/// A nullable element's checkbox is cleared when the value is NullElement, empty or NaN. It
		/// is also cleared when the value equals the field's null value, or its default if there is
		/// no null value; otherwise the checkbox is set. The value is then written as a double or a
		/// string according to isInDouble.
		/// </summary>
		public void setValueElement(UIElement el, ValueElement val)
		{
			if (el==null)
			{
				return;
			}
			if (el._nullable != null)
			{
				object prev = el._configInfos.getNullValue(this);
				if (prev != null)
				{
					if (val == ValueElement.NullElement ||
						(!el._configInfos.isInDouble() && (string.IsNullOrEmpty(val.getStringValue(el._parent)) || val.getStringValue(el._parent).Equals(prev))) ||
						(el._configInfos.isInDouble() && (
															 (double.IsNaN(val.getDoubleValue(el._parent)))
														  || ((prev is double) && (double)prev == val.getDoubleValue(el._parent))
														  )
						)
					   )
					{
						el._nullable.Checked = false;
					}
					else
					{
						el._nullable.Checked = true;
					}
				}
				else
				{
					object def = el._configInfos.getDefaultValue(el._parent);
					if (
							val == ValueElement.NullElement ||
							(
							   (
								  (!el._configInfos.isInDouble() && (string.IsNullOrEmpty(val.getStringValue(el._parent)) || val.getStringValue(el._parent).Equals(def)))
							   || (
									  (el._configInfos.isInDouble() &&
									     (    (double.IsNaN(val.getDoubleValue(el._parent)))
											|| ((def is double) && (double)def == val.getDoubleValue(el._parent))
									     )
									  )
									)
							   ) 
							)
						)
					{
						el._nullable.Checked = false;
					}
					else
					{
						el._nullable.Checked = true;
					}
				}
			}
			if (el._configInfos.isInDouble())
			{
				_config.setControlValue(el, val.getDoubleValue(this));
			}
			else
			{
				_config.setControlValue(el, val.getStringValue(this));
			}
		}

		public ValueElement getValue(string name)
		{
			// Reserved name that returns _advancedLevel instead of a field value.
			if(name=="//adv")
			{
				return new ValueElement(_advancedLevel);
			}
			// Controls are looked up from the top group, so a name resolves the same way from any
			// subgroup getTopGroup climbs out of.
			UIGroup parent = getTopGroup();

			ValueElement valueElement = getValueElement(parent.findElement(name, null));
			if (valueElement == null || valueElement == ValueElement.NullElement)
			{
				IFieldInfo info = parent.getConfig(name);
				if(info != null && info.has(FBase.calcValue) && ! _contextAsked.Contains(name))
				{
					/*
						Generated fields (which are not attached to form with UIElement)
						need to be reevaluated when asked without context.
					*/
					try
					{
						// Marking the name before evaluating stops a formula that reads its own
						// field from starting again; finally clears the mark even if evaluation
						// throws.
						_contextAsked.Add(name);
						valueElement = info.find(FBase.calcValue).getMathElement().getValue(this);
					}
					finally
					{
						_contextAsked.Remove(name);
					}
				}
			}
			// Names with a dot after the first character go to the templated parameters even when
			// a control already gave a value.
			if (valueElement == null || valueElement == ValueElement.NullElement || name.IndexOf(".")>0)
			{
				if(_config.getTemplatedParams() is TemplatedParams)
				{
					valueElement = ((TemplatedParams)_config.getTemplatedParams()).getMathContextValue(name);
				}
			}
			string group = parent._name;
			// Retries with the path PHU.getAbsolutePath builds for each shorter group prefix; e.g.
			// group "a.b" tries "a.b" then "a". It stops at a result, a null path, or once a
			// prefix without a dot has been tried.
			while (valueElement == null || valueElement == ValueElement.NullElement)
			{
				string newLongName = PHU.getAbsolutePath(name, group);
				if(newLongName == null || !(_config.getTemplatedParams() is TemplatedParams))
				{
					break;
				}
				valueElement = ((TemplatedParams)_config.getTemplatedParams()).getMathContextValue(newLongName);
				int end = group.LastIndexOf('.');
				if(end<=0)
				{
					break;
				}
				group = group.Substring(0, end);
			}

			return valueElement;
		}

		public ValueElement DoContextOperation(ContextOperatorInfo opInfo, MathElement[] ops, IContext context)
		{
			return ((TemplatedParams)_config.getTemplatedParams()).DoContextOperation(opInfo, ops, context, _template);
		}

		/// <summary>
		/// The loop returns on its first pass, so a found element's own config info wins. Otherwise
		/// the definition is looked up by name, then by the path built from the top group's name.
		/// </summary>
		public IFieldInfo getConfig(string name)
		{
			IFieldInfoWithContext field = null;

			for (UIElement el = findElement(name, null); el != null; el = el._parent?._control)
			{
				return el._configInfos;
			}

			field = _config.getDefinition(name);
			if (field==null)
			{
				name = PHU.getAbsolutePath(name, getTopGroup()._name);
				if (name!=null)
				{
					field = _config.getDefinition(name);
				}
			}

			return field?.withoutContext();
		}

		public bool hasValue(string name)
		{
			return getValue(name) != ValueElement.NullElement;
		}

		public void setValue(string name, ValueElement value)
		{
			setValueElement(findElement(name, null), value);
		}

		/// <summary>
		/// Looks up from the top group, unlike the double overload, which searches from this group;
		/// the break makes the loop run at most once. The nullable checkbox is cleared for an empty
		/// value or one equal to the default string.
		/// </summary>
		public void setValue(string name, string value)
		{
			for (UIElement el = getTopGroup().findElement(name, this); el!=null; el=el._parent?._control)
			{
				if (el._nullable != null)
				{
					object def = el._configInfos.getDefaultValue(el._parent);
					if (string.IsNullOrEmpty(value) ||
						value==(def as string)
					   )
					{
						el._nullable.Checked = false;
					}
					else
					{
						el._nullable.Checked = true;
					}
				}

				_config.setControlValue(el, value);
				break;
			}
		}

		public void setValue(string name, double value)
		{
			for (UIElement el = findElement(name, this); el != null; el = el._parent?._control)
			{
				if (el._nullable != null)
				{
					object def = el._configInfos.getDefaultValue(el._parent);
					if (double.IsNaN(value) ||
						def is double && value == (double)def
					   )
					{
						el._nullable.Checked = false;
					}
					else
					{
						el._nullable.Checked = true;
					}
				}

				_config.setControlValue(el, value);
				break;
			}
		}

		/// <summary>
		/// A null string clears any nullable checkbox and writes null to the control.
		/// </summary>
		public void unsetValue(string name)
		{
			setValue(name, (string)null);
		}

		/// <summary>
		/// A null argument leaves the state unchanged; _layout takes precedence over _subLayout.
		/// </summary>
		public void setEnabled(bool? v)
		{
			if (!v.HasValue)
			{
				return;
			}
			if (_layout != null)
			{
				_layout.Enabled = v.Value;
			}
			else
			if (_subLayout != null)
			{
				_subLayout.Enabled = v.Value;
			}
		}

		/// <summary>
		/// A top-level group ignores requests to hide it and can only be shown.
		/// </summary>
		public void setVisible(bool v)
		{
			if (!_subGroup)
			{
				if (!v)
				{
					return;
				}
			}
			if (_layout != null)
			{
				_config.setVisible(_layout, v);
			}
			else
			if (_subLayout != null)
			{
				_config.setVisible(_subLayout, v);
			}
		}

		public MigLayout getSubLayout()
		{
			if (_subLayout != null)
			{
				return _subLayout;
			}
			return _layout;
		}

		public override string ToString()
		{
			return (_subGroup ? "SubGroup " : "Group ") + _name;
		}
	}
}
