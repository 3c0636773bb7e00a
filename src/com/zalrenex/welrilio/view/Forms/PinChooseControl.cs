/*
 * A WinForms control, laid out with MigLayout, that pairs one input with an action button for a
 * modem setting. For PIN the input is a narrow numeric box, for APN a stretching text box, and for
 * TECHNO a drop-down of supplied choices. Initialize always builds both editors, then picks which
 * one to add and which translated caption the button gets. Edits in either editor are re-raised as
 * ValueChanged with this control as sender, and Text reads or writes whichever editor the type
 * selects. Button clicks become this control's Click event through a counter, so only clicks on
 * the button reach Click subscribers.
 */
namespace com.zalrenex.welrilio.view.Forms {
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Localizer;
using Net.Miginfocom.Winforms;
using Windows.Forms;
using com.zalrenex.welrilio.view.Forms;

	public class PinChooseControl : MigLayout, ILaunchActionControl
	{

        int _isloading;

		SelectAllTextBox _saud;
		Button _btn;
        CheckBox _chk;
        ComboBox _cbb;
        List<object> _technoChoice;

        public enum ModemConfigType
        {
            PIN,APN,TECHNO
        }

        ModemConfigType _type;

		/// <summary>
		/// Defaults to PIN with no choice list, so the combo box gets no data source.
		/// </summary>
		public PinChooseControl() : this(ModemConfigType.PIN,null)
		{
		}

        protected string[] _doSave = new string[] {};
		public PinChooseControl(ModemConfigType type,List<object> technoChoice) : base("hidemode 1, gap 0,ins 0, nocache", "[al left,fill]0[para]", "[al top,min!]0")
		{
			_type = type;
            _technoChoice = technoChoice;
			Initialize();
		}


		protected void Initialize()
		{
			SuspendLayout();
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			// We need locking the scrolling from derivated class then not from here
			AutoScroll = false;
            global::Localizer.Localizer localizer = new global::Localizer.Localizer();
            localizer.ResourceManager = TranslationManager.Default;
            		

			{

                _saud = new SelectAllTextBox();
                _saud.TextChanged += OnValueChanged;
                _saud.AllowEmpty = true;
				_saud.TextAlign=System.Windows.Forms.HorizontalAlignment.Center;
			}
			
			
			{
                _cbb = new ComboBox();
                _cbb.SelectedIndexChanged += OnValueChanged;
                _cbb.AutoSize = true;
				_cbb.DropDownStyle = ComboBoxStyle.DropDownList;
				_cbb.MinimumSize = new System.Drawing.Size(110, 20);
                _cbb.DisplayMember = "Translation";
                _cbb.ValueMember = "Value";
                // The combo box needs a BindingContext for DataSource binding to fill its items
                // while it has no parent form, so one is created if it is missing.
                if (this._cbb.BindingContext == null) { this._cbb.BindingContext = new BindingContext(); }                
                // With a null or empty list the combo box stays unbound and empty. Otherwise it
                // shows each item's Translation and exposes its Value as SelectedValue.
                if(_technoChoice!=null && _technoChoice.Count>0) {
                    _cbb.DataSource = _technoChoice;
                    _cbb.Text = _technoChoice[0].ToString();
                }
			}
			
			if (_type == ModemConfigType.PIN)
                _saud.TextType = TextType.NumericAcceptNegative;
            else
                _saud.TextType = TextType.Alphabetic;
				
			if (_type == ModemConfigType.PIN)
			{
                // Size, minimum and maximum are all set to 37x20, so the layout can never stretch
                // the PIN box.
                _saud.Size = _saud.MinimumSize = _saud.MaximumSize = new System.Drawing.Size(37, 20);
			}
			else
			{
                _saud.MinimumSize=new System.Drawing.Size(60, 20);
                _saud.Size = _saud.MinimumSize;
			}
			{
                _btn = new Button();
				_btn.Text = TranslationManager.Default.t("VBridgeBox_Actions_Button_ProgramPinCode");
				_btn.AutoSize = true;
                _btn.AutoSizeMode = AutoSizeMode.GrowOnly;
				_btn.Click += OnClickEvent;
			}
			
			
			// Only one editor is added, and the other stays built but off the layout. The APN and
			// TECHNO editors grow to take the spare width.
			if(_type == ModemConfigType.PIN) add(_saud);
            else if (_type== ModemConfigType.APN) add(_saud, "growx,pushx"); 
            else add(_cbb, "growx,pushx");
			
			add(_btn);
			
			// Registers the button under a type-specific key so that UpdateResourceStrings fills
			// its Text property. The caption is then also assigned directly from the same key.
			if (_type == ModemConfigType.PIN)
                localizer.SetResourceID(_btn, "VBridgeBox_Actions_Button_ProgramPinCode");
            else if (_type == ModemConfigType.APN)
                localizer.SetResourceID(_btn, "VBridgeBox_Actions_Button_ProgramApn");
            else if (_type== ModemConfigType.TECHNO)
                localizer.SetResourceID(_btn, "VBridgeBox_Actions_Button_ProgramTechno");
            localizer.SetProperty(_btn, "Text");
            localizer.UpdateResourceStrings();

			if (_type == ModemConfigType.PIN)
				_btn.Text = TranslationManager.Default.t("VBridgeBox_Actions_Button_ProgramPinCode");
            else if (_type == ModemConfigType.APN)
				_btn.Text = TranslationManager.Default.t("VBridgeBox_Actions_Button_ProgramApn");
            else if (_type == ModemConfigType.TECHNO)
                _btn.Text = TranslationManager.Default.t("VBridgeBox_Actions_Button_ProgramTechno");
			
			ResumeLayout();
        }

        public ModemConfigType Type() {
            return _type;
        }

        public event EventHandler ValueChanged;

        void OnValueChanged(object a,EventArgs b) {
            if (ValueChanged != null) ValueChanged(this, b);
        }

		protected int _buttonClicked = 0;
		/// <summary>
		/// The counter is above zero only during a button click, so the OnClick override forwards
		/// only these. Clicks on the control's own surface are dropped.
		/// </summary>
		void OnClickEvent(object a, EventArgs b){
			this._buttonClicked++;
			OnClick(b);
			this._buttonClicked--;
		}
		protected override void OnClick (EventArgs e)
		{
			if (_buttonClicked > 0) base.OnClick (e);
		}
        public override string Text
{
            get
            {
                // For TECHNO this returns the selected item's Value cast to string, which is null
                // when nothing is selected. The other types return the text box contents.
                return _type == ModemConfigType.TECHNO ? (string)this._cbb.SelectedValue : this._saud.Text;
            }
            set
            {
                // For TECHNO, setting selects the item whose Value equals the given string.
                if (_type == ModemConfigType.TECHNO) this._cbb.SelectedValue = value;
                else this._saud.Text = value;
            }
        }


		public void setDoDiag(bool value){

		}

		/// <summary>
		/// The array is kept and returned as-is by getDoSave. It starts as an empty array.
		/// </summary>
		public void setDoSave(string[] value){
			_doSave = value;
		}

		public string[] getDoSave(){
			return _doSave;
		}

		/// <summary>
		/// This control reports itself inactive for both loaded and off devices.
		/// </summary>
		public bool isActiveOnLoadedDevice(){
			return false;
		}

		public bool isActiveOnOffDevice(){
			return false;
		}

	}
}
