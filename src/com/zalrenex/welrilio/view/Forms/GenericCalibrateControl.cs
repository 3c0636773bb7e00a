/*
 * A calibration field for a settings form: a value label, a unit label and a Calibrate button,
 * laid out in a single row. setOptions must run first, because it supplies the device, the
 * expected data type, the unit helper and the command action that the button passes on. A click
 * opens a modal VGenericCalibrate dialog. When the dialog returns a different value, the control
 * stores it, shows it in the user unit, raises ValueChanged and, for a CBridgeBox controller,
 * saves the view parameters. The Text property reads and writes the stored value as a number
 * string.
 */
using System;
using com.zalrenex.welrilio.model;
using com.zalrenex.units;
using System.Threading;
using StringUtilities = com.zalrenex.StringUtilities;
using Localizer;
using Net.Miginfocom.Winforms;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.welrilio.view.Forms.Controls;
using CommunicationServices = com.zalrenex.welrilio.view.CommunicationServices;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view.Forms {
	public class GenericCalibrateControl : MigLayout, IAdvancedControl, ILaunchActionControl {
		private int _isloading;
		/// <summary>
		/// Shows _value, converted to the user unit whenever the unit helper has a conversion.
		/// </summary>
		private System.Windows.Forms.Label	_saud;
		private System.Windows.Forms.Label	_unit;
		private System.Windows.Forms.Button	_btn;
		private System.Windows.Forms.CheckBox _chk;
		/// <summary>
		/// Converts between the stored value's unit and the unit shown to the user; setOptions
		/// assigns it and updateUnit refreshes the display from it.
		/// </summary>
		protected UnitHelper				_unitHelper;

		public GenericCalibrateControl() : base("hidemode 1, flowx,gap 0,ins 0, nocache") {
			Initialize();
		}

		/// <summary>
		/// The localizer is bound to the button so that its caption follows later translation
		/// changes, not only the text set here.
		/// </summary>
		protected void Initialize() {
			SuspendLayout();
			this.AutoSize		= true;
			this.AutoSizeMode	= System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.AutoScroll		= false;
			Localizer.Localizer localizer = new Localizer.Localizer { 
					ResourceManager = TranslationManager.Default
			};

			_saud							= new LabelName();
			_unit							= new LabelName();
			_btn							= new System.Windows.Forms.Button();
			_btn.Text						= TranslationManager.Default.t("VSensorParams_Button_Calibrate");
			_btn.AutoSize					= true;
			_btn.AutoSizeMode				= System.Windows.Forms.AutoSizeMode.GrowOnly;
			_btn.Click						+= OnButtonDown;
			
			this.Controls.Add(_saud);
			this.Controls.Add(_unit);
			this.Controls.Add(_btn);
			
			localizer.SetResourceID(_btn, "VSensorParams_Button_Calibrate");
			localizer.SetProperty(_btn, "Text");
			
			
			localizer.UpdateResourceStrings();
			
			ResumeLayout();
		}	
		
		public event System.EventHandler ValueChanged;
		private void OnValueChanged(object sender, System.EventArgs e) {
			if ( ValueChanged != null ) ValueChanged(this, e);
		}


		protected string[]					_save;
		protected bool						_doDiag;
		protected IDataTypeProbe			_waitedInfo;
		protected VGenericCalibrate	_form;
		/// <summary>
		/// setOptions must have run before a click, since _device and _action are read here. The
		/// dialog is created on the first click and reused afterwards, so its state carries over
		/// between clicks.
		/// </summary>
		private void OnButtonDown(object sender, System.EventArgs e) {
			// Counts clicks that are still being handled and drops back when the dialog work is
			// done.
			_buttonClicked++;
			if (_form == null) _form = new VGenericCalibrate();
			_form.setAction(this._action, this._save, this._doDiag);
			_form.setValues(_unitHelper, _waitedInfo, _value, this._device.getDeviceId(), _device, this._remove);
			_form.ShowDialog();
			// Nothing is refreshed, raised or saved when the dialog returns the same value, so
			// cancelling or confirming an unchanged value has no side effects.
			if (_value != _form.getValue()) {
				_value						= _form.getValue();
				if ( _unitHelper != null && _unitHelper.hasConvert() ) {
					_saud.Text				= _unitHelper.convertToUser(_value).ToString() ?? "";
				} else {
					_saud.Text				= _value.ToString() ?? "";
				}
				OnValueChanged(this, System.EventArgs.Empty);
				// Blocks the calling thread for 100 ms between raising ValueChanged and saving the
				// view parameters.
				Thread.Sleep(100);
				if (this._controller is CBridgeBox) {
					((CBridgeBox) this._controller).saveViewParameters();
				}
			}
			_buttonClicked--;
		}

		protected int _buttonClicked;
		protected bool	_remove;
		protected IActionParameters _action;
		/// <summary>
		/// The data string is parsed into the probe that the dialog waits for, and the command
		/// string is turned into the action the dialog sends.
		/// </summary>
		public void setOptions(ICDevice device, string unit, string data, string command, bool remove) {
			this._controller		= device;
			this._device			= device.getDeviceModel();
			this._waitedInfo		= UnitHelper.UnitDefinition.fromString(data).getDataTypeProbe();
			this._unitHelper		= UnitHelper.get(unit, true);
			this._action			= CommunicationServices.getInstance().GetAction_SendCommands(command);
			this._remove			= remove;
			this.setUnit();
		}

		public void setUnit() {
			// Label text has to be set on the UI thread, so a call from another thread is re-sent
			// there synchronously.
			if ( InvokeRequired ) {
				this.Invoke(new com.zalrenex.Act(this.setUnit));
				return;
			}
			this._unit.Text			= this._unitHelper.getUserUnitString();
		}
		
		private com.zalrenex.welrilio.model.IJIDevice _device;
		private ICDevice _controller = null;
		/// <summary>
		/// Kept in the unit before convertToUser, so its labels always show the converted form.
		/// </summary>
		protected double _value;
		
		/// <summary>
		/// The getter uses the invariant culture, so the string round-trips regardless of locale,
		/// while the label uses the current culture.
		/// </summary>
		public override string Text {
			get {
				return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			set {
				var newValue	= StringUtilities.getDoubleValue(value);
				_value			= newValue;
				if ( _unitHelper != null && _unitHelper.hasConvert() ) {
					_saud.Text	= _unitHelper.convertToUser(_value).ToString() ?? "";
				} else {
					_saud.Text	= _value.ToString() ?? "";
				}
			}
		}
		public bool getContainsUnit() {
			return true;
		}

		/// <summary>
		/// Only the after-event is handled, because the helper already carries the new unit by then
		/// and both labels can be redrawn from _value.
		/// </summary>
		public void updateUnit(UIElement uIElement, UnitHelper.UnitHelperChangeEvent e) {
			bool after = e._isAfterEvent;
			if (after) {
				if(_unitHelper != null && _unitHelper.hasConvert()) {
					_saud.Text = _unitHelper.convertToUser(_value).ToString() ?? "";
				} else {
					_saud.Text = _value.ToString() ?? "";
				}
				setUnit();
			}
		}

		public void setDoDiag(bool value) {
			_doDiag			= value;
		}

		public void setDoSave(string[] value) {
			_save			= value;
		}

		/// <summary>
		/// The control reports itself as inactive both on a loaded device and on an offline device.
		/// </summary>
		public bool isActiveOnLoadedDevice() {
			return false;
		}

		public bool isActiveOnOffDevice() {
			return false;
		}
	}
}
