/*
 * Four button panels, each a MigLayout that implements ILaunchActionControl. A click asks the
 * controller given through setController to run something, and each click also raises TextChanged.
 * TestProcessControl holds most of the logic. Its setExtras overloads, or the chain from
 * updateWithConfigInfos through setCommands and setData to updateCommands, fill either _commands
 * (process mode) or _wijiCommands (action mode), and its click handler re-reads the tags before
 * launching. ModemDiagControl opens one reused VDiagModem dialog. TestRetrieveControl sends a
 * single command string that may be wrapped or extended. SmsTestControl sends an SMS to a typed
 * number and keeps that number in Settings.
 */
using Localizer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;

using com.zalrenex.wijilib;
using com.zalrenex.wijilib.Languages;
using System.Resources;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Concurrent;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.welrilio.view.Properties;
using System.Xml;
using com.zalrenex.parser;
using com.zalrenex.welrilio.model;
using com.zalrenex.binary;
using Net.Miginfocom.Winforms;
using com.zalrenex.welrilio.view;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// The mode is fixed at construction. In process mode a click calls LaunchDoProcess with parsed
	/// field/offset pairs; otherwise it calls LaunchAction with WijiCommand objects.
	/// </summary>
	public class TestProcessControl : MigLayout, ILaunchActionControl
	{
		#region ILaunchActionControl Membres

		private bool isProcess;
		private Button _btn;
		protected bool _doDiag = false;

		/// <summary>
		/// Empty array in action mode and null in process mode until setDoSave supplies a non-empty
		/// array; it is passed unchanged to the controller.
		/// </summary>
		protected string[] _doSave = null;

		/// <summary>
		/// Overwritten from the toFind tag on every updateWithConfigInfos call and passed only to
		/// LaunchAction.
		/// </summary>
		protected string[] _toFind = null;

		protected WijiCommand[] _wijiCommands = null;
		/// <summary>
		/// Process-mode result of updateCommands or setExtras: each entry pairs a command string
		/// with its (field, offset) pairs, with the offset narrowed to a byte.
		/// </summary>
		protected KeyValuePair<string, KeyValuePair<int, byte>[]>[] _commands = null;
		/// <summary>
		/// Keys are "field[offset]" for a translated name and "field[offset].unit" for a unit, for
		/// example "12[3]" and "12[3].unit".
		/// </summary>
		protected Dictionary<string, string> _dtTranslations = null;

		/// <summary>
		/// Raw tag dictionaries; updateCommands pairs the entries of the two dictionaries by key.
		/// </summary>
		protected SortedDictionary<string, string> _givenCommands = null;
		protected SortedDictionary<string, string> _givenData = null;

		private IFieldInfo _configInfos = null;
		private IContext _configInfosContext = null;

		/// <summary>
		/// asProcess chooses the button caption and the launch path a click takes, and nothing
		/// changes it afterwards.
		/// </summary>
		public TestProcessControl(bool asProcess) : base("hidemode 1, flowx,gap 0,ins 0, nocache")
		{
			this.isProcess = asProcess;
			if (this.isProcess == false)
			{
				_doSave = new string[] { };
			}
			else
			{
				_doSave = null;
			}
			Initialize();
		}

		protected void Initialize()
		{
			this.SuspendLayout();

			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.AutoScroll = false;

			Localizer.Localizer localizer = new Localizer.Localizer();
			localizer.ResourceManager = TranslationManager.Default;

			_btn = new System.Windows.Forms.Button();

			if (this.isProcess)
			{
				_btn.Text = TranslationManager.Default.t("TestProcess_Button");
			}
			else
			{
				_btn.Text = TranslationManager.Default.t("TestAction_Button");
			}
			_btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			_btn.Image = Resources.ets;
			_btn.AutoSize = true;
			_btn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			_btn.MinimumSize = new Size(100,20);
			_btn.Click += new System.EventHandler(this._btn_Click);

			this.Controls.Add(_btn);

			this.ResumeLayout();
		}

		private void _btn_Click(object o, System.EventArgs e)
		{
			// Re-reading the tags before each launch picks up context values that changed since
			// setExtras, and rebuilds the commands when command tags exist.
			this.updateWithConfigInfos();
			this.OnTextChanged(EventArgs.Empty);

			ICDevice controller = _controller;

			if (controller != null )
			{
				// Nothing in this class fills _wijiCommands in process mode, so the action branch
				// only launches in action mode.
				if( this._commands != null && this.isProcess)
				{
					_controller.LaunchDoProcess(_commands, _doSave, this._dtTranslations);
				}
				else if( _wijiCommands != null)
				{
					_controller.LaunchAction(_wijiCommands, this._doDiag, this._doSave, _toFind);
				}
			}
		}

		#region ILaunchActionControl Membres

		public void setDoDiag(bool value)
		{
			this._doDiag = value;
		}

		/// <summary>
		/// Null or empty input is ignored, so the constructor's default stays in place.
		/// </summary>
		public void setDoSave(string[] value)
		{
			if( value != null && value.Length > 0)
			{
				_doSave = value;
			}
		}
		#endregion

		public void setCommands(SortedDictionary<string,string> commands)
		{
			this._givenCommands = commands;
		}

		public void setData(SortedDictionary<string, string> data)
		{
			this._givenData = data;
		}

		/// <summary>
		/// In process mode, each command whose key also appears in _givenData becomes one _commands
		/// entry. Data values are ';'-separated items of the form "field[offset]=name=unit", where
		/// name and unit are optional. Commands left with no valid item are dropped. In action
		/// mode, all command values are joined by newlines and parsed by
		/// WijiCommand.getWijiCommands.
		/// </summary>
		public void updateCommands()
		{
			if (this.isProcess)
			{
				List< KeyValuePair<string, KeyValuePair<int, byte>[]> > commandsList= new List<KeyValuePair<string, KeyValuePair<int, byte>[]>>();
				Dictionary<string, string> translations = new Dictionary<string, string>();
				if( _givenCommands != null && _givenData != null)
				{
					foreach (KeyValuePair<string, string> kvp in _givenCommands)
					{
						List<KeyValuePair<int, byte> > paramsList = new List<KeyValuePair<int, byte>>();
						string s;
						if (_givenData.TryGetValue(kvp.Key, out s))
						{
							foreach (string s2 in s.Split(';'))
							{
								string s3 = s2;
								string name = null;
								string unit = null;
								int j;
								// The text after the first '=' is the name, and the name is split
								// again at its first '=' for the unit. Example: "12[3]=Temp=V"
								// gives s3 "12[3]", name "Temp" and unit "V".
								if( (j = s3.IndexOf("="))>= 0 )
								{
									name = s3.Substring(j +1);
									s3 = s3.Substring(0,j);
								}
								if(name != null)
								{
									if((j = name.IndexOf("="))>= 0)
									{
										unit = name.Substring(j+ 1);
										name = name.Substring(0,j);
									}
								}
								// With no '[', or a '[' at index 0, j becomes 1000, so fS is read
								// from the whole item and fO is 0 because j lies past the end of
								// the string; "12" therefore gets offset 0.
								if( (j = s3.IndexOf('[')) <= 0)
								{
									j = 1000;
								}

								int? fS = StringUtilities.getIntValue(s3, 0, j);
								int? fO = j < s3.Length ? StringUtilities.getIntValue(s3, j +1, 100): 0;
								if( fS.HasValue && fO.HasValue )
								{
									// The cast keeps only the low eight bits of fO.
									paramsList.Add(new KeyValuePair< int,byte>(fS.Value, (byte)fO.Value));
									// A translation is stored only when the name resolves to a
									// non-empty text; the unit is stored whether or not a name
									// exists.
									if(!string.IsNullOrEmpty(name ) && !string.IsNullOrEmpty(this._configInfos.getTranslation(name, null,null)))
									{
										translations[fS.Value.ToString() + "[" + fO.Value.ToString() + "]"] = this._configInfos.getTranslation(name, null, null);
									}
									if(unit != null)
									{
										translations[fS.Value.ToString() + "[" + fO.Value.ToString() + "].unit"] = unit;
									}
								}
							}
						}
						if (paramsList.Count > 0)
						{
							commandsList.Add(new KeyValuePair<string, KeyValuePair<int, byte>[]>(kvp.Value, paramsList.ToArray()));
						}
					}
				}
				// The arrays are replaced even when empty, so a pass with no valid items clears
				// earlier commands.
				this._commands = commandsList.ToArray();

				this._dtTranslations = translations;

			}
			else
			{
				if (this._givenCommands != null)
				{
					// Values are taken in the key order of the SortedDictionary, one command per
					// line.
					string s = string.Join("\n", new List<string>(_givenCommands.Values).ToArray());
					this._wijiCommands = WijiCommand.getWijiCommands(s).ToArray();
				}
			}
		}

		/// <summary>
		/// Both arguments must be non-null for updateWithConfigInfos to act. They are kept so each
		/// click can re-read them.
		/// </summary>
		public void setExtras(IFieldInfo infos, IContext context)
		{
			this._configInfos = infos;
			this._configInfosContext = context;
			updateWithConfigInfos();
		}

		/// <summary>
		/// The command and data tags replace the commands only when the command dictionary is
		/// non-empty; otherwise the earlier commands stay. buttonText holds a translation key, not
		/// the caption itself.
		/// </summary>
		public void updateWithConfigInfos()
		{
			if (_configInfos != null && _configInfosContext != null && this._configInfos.hasTags())
			{
				SortedDictionary< string,string> commands;
				if ((commands = this._configInfos.getTags().getValueDictionary("command", this._configInfosContext)) != null && commands.Count > 0)
				{
					this.setCommands(commands);
					this.setData(this._configInfos.getTags().getValueDictionary("data", this._configInfosContext));
					this.updateCommands();
				}
				string buttonTextKey;
				if (!string.IsNullOrEmpty((buttonTextKey = this._configInfos.getTagS("buttonText", this._configInfosContext))))
				{
					this._btn.Text = this._configInfos.getTranslation(buttonTextKey, null, null);
				}

				this._toFind = this._configInfos.getTags().getsa("toFind", this._configInfosContext);
			}

		}

		/// <summary>
		/// extras : soit directement des lignes de commandes si on n'est pas en process,
		/// soit des lignes "commande;champ[offset];..." si on est en process.
		/// </summary>
		public void setExtras(string[] extras)
		{
			// Null extras leave the current commands untouched.
			if( extras != null)
			{
				if(this.isProcess)
				{
					List<KeyValuePair<string, KeyValuePair<int, byte>[]>> commandsList = new List<KeyValuePair<string, KeyValuePair<int, byte>[]>>();
					foreach (string command in extras)
					{
						// parts[0] is the command. A later part contributes a pair only if it has
						// '[' after its first character and both numbers parse, so "CMD;x" adds
						// nothing and is dropped.
						string[] parts = command.Split(';');
						List<KeyValuePair<int, byte>> kvpList = new List<KeyValuePair<int, byte>>();
						for (int i = 1; i < parts.Length; i++)
						{
							int pos = parts[i].IndexOf('[');
							if (pos <= 0)
							{
								continue;
							}
							int? fS = StringUtilities.getIntValue(parts[i], 0, pos);
							int? fO = StringUtilities.getIntValue(parts[i], pos + 1, 100);
							if (fS.HasValue && fO.HasValue)
							{
								kvpList.Add(new KeyValuePair<int, byte>(fS.Value, (byte)fO.Value));

							}
						}
						if (kvpList.Count > 0)
						{
							commandsList.Add(new KeyValuePair<string, KeyValuePair<int, byte>[]>(parts[0], kvpList.ToArray()));
						}
					}
					// Unlike updateCommands, this path does not rebuild _dtTranslations, so
					// earlier translations remain.
					this._commands = commandsList.ToArray();
				}
				else
				{
					// Each line is "command;part;...". Every part after the first is read in
					// order, so a later timeout number overrides an earlier one.
					List<WijiCommand> wijiCommands = new List<WijiCommand>();
					string[] cnames = System.Enum.GetNames(typeof(Commands));
					foreach (string command in extras)
					{
						string[] vParts = command.Split(';');
						int timeOut = 1000;
						bool isTest = true;
						Commands commandType = Commands.UnknownCommand;
						List<string> csg = new List<string>();
						// "Type#arg#arg" with a known Commands name builds a typed command.
						// Clearing vParts[0] marks this case for the branch below. Only the
						// arguments after the type name are passed on.
						string[] cmdNames = vParts[0].Split('#');
						if (cmdNames.Length > 1 && Array.IndexOf(cnames, cmdNames[0]) >= 0)
						{
							commandType = (Commands)Enum.Parse(typeof(Commands), cmdNames[0]);
							string[] _cmdNames = new string[cmdNames.Length - 1];
							Array.Copy(cmdNames, 1, _cmdNames, 0, cmdNames.Length - 1);
							cmdNames = _cmdNames;
							vParts[0] = null;
						}

						// "!#" clears isTest, an integer replaces the 1000 default timeout, and
						// any other text is appended to csg as an argument.
						for(int j = 1;j < vParts.Length; j++ )
						{
							if( vParts[j] == "!#")
							{
								isTest = false;
							}
							else
							{
								int ti;
								if(int.TryParse(vParts[j],out ti))
								{
									timeOut = ti;
								}
								else
								{
									csg.Add(vParts[j]);
								}
							}
						}

						if( vParts[0]!= null)
						{
							wijiCommands.Add(new WijiCommand(vParts[0], timeOut, isTest, csg.ToArray()));
						}
						else
						{
							wijiCommands.Add(new WijiCommand(commandType, cmdNames, timeOut, isTest, csg.ToArray()));
						}
					}

					this._wijiCommands = wijiCommands.ToArray();
				}
			}
		}

		/// <summary>
		/// Null until setController is called; clicks do nothing while it is null.
		/// </summary>
		protected ICDevice _controller = null;
		public void setController(ICDevice controller)
		{
			_controller = controller;
		}

		/// <summary>
		/// This control reports itself inactive for both loaded and off devices.
		/// </summary>
		public bool isActiveOnLoadedDevice()
		{
			return false;
		}

		public bool isActiveOnOffDevice()
		{
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Opens a modem diagnostic dialog for the controller's device and reports itself active in
	/// both device states.
	/// </summary>
	public class ModemDiagControl : MigLayout, ILaunchActionControl
	{
		#region ILaunchActionControl Membres

		private int _isloading;
		private com.zalrenex.Windows.Forms.SelectAllTextBox _saud;
		private Button _btn;
		protected bool _doDiag = false;

		protected string[] _doSave = null;

		public ModemDiagControl() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
		{
			Initialize();
		}

		public void setDoDiag(bool value)
		{
			this._doDiag = value;
		}

		public void setDoSave(string[] value)
		{
			this._doSave = value;
		}

		#endregion


		protected void Initialize()
		{
			this.SuspendLayout();

			this.AutoScroll = false;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			Localizer.Localizer localizer = new Localizer.Localizer();
			localizer.ResourceManager = TranslationManager.Default;

			_btn = new System.Windows.Forms.Button();

			_btn.Text = "Etat du modem";
			_btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			_btn.Image = Resources.etl;
			_btn.AutoSize = true;
			_btn.AutoSizeMode = AutoSizeMode.GrowOnly;
			_btn.Click += new System.EventHandler(this._btn_Click);

			this.Controls.Add(_btn);

			localizer.SetResourceID(_btn, "VBridgeBox_Actions_Button_ModemDiagnostic");
			localizer.UpdateResourceStrings();

			this.ResumeLayout();
		}

		/// <summary>
		/// Created on the first click and reused afterwards, so the device id and model are read
		/// only once.
		/// </summary>
		VDiagModem _diagForm;

		private void _btn_Click(object o, System.EventArgs e)
		{
			if (_diagForm == null)
			{
				_diagForm = new VDiagModem();
				_diagForm.setAction(null, true);
				// The first click reads from _controller without a check, so setController must be
				// called before it.
				_diagForm.setValues(this._controller.getDeviceId(),this._controller.getDeviceModel());
			}
			// ShowDialog blocks, so TextChanged is raised only after the dialog closes.
			_diagForm.ShowDialog();

			this.OnTextChanged(EventArgs.Empty);
		}

		protected ICDevice _controller = null;
		public void setController(ICDevice controller)
		{
			_controller = controller;
		}

		public bool isActiveOnLoadedDevice()
		{
			return true;
		}

		public bool isActiveOnOffDevice()
		{
			return true;
		}
	}

	/// <summary>
	/// Sends one text command to an ICBridgeBox controller with a fixed timeout value of 1000.
	/// </summary>
	public class TestRetrieveControl : MigLayout, ILaunchActionControl
	{
		#region ILaunchActionControl Membres

		private int _isloading;
		private com.zalrenex.Windows.Forms.SelectAllTextBox _saud;
		private Button _btn;

		private string _command;

		protected bool _doDiag = false;
		protected string[] _doSave = null;

		public TestRetrieveControl() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
		{
			Initialize();
		}

		public string getCommand()
		{
			return _command;
		}

		/// <summary>
		/// Empty input becomes null. A command containing "sh -s" is wrapped with two fixed config
		/// lines before it and one after it, joined with CRLF.
		/// </summary>
		public void setCommand(string command)
		{
			_command = command;
			if (string.IsNullOrEmpty(_command))
			{
				_command = null;
			}
			else if(this._command.Contains("sh -s"))
			{
				this._command = "config log -l 1\r\nconfig dbg -e\r\n" +_command + "\r\nconfig dbg -d";
			}
		}

		/// <summary>
		/// Only the first entry is used; null or empty input leaves the command unchanged.
		/// </summary>
		public void setOptions(string[] extra)
		{
			if (extra != null && extra.Length >0)
			{
				this.setCommand(extra[0]);
			}
		}

		#endregion

		public void setDoDiag(bool value)
		{
			this._doDiag = value;
		}

		public void setDoSave(string[] value)
		{
			this._doSave = value;
		}


		protected void Initialize()
		{
			this.SuspendLayout();

			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.AutoScroll = false;

			Localizer.Localizer localizer = new Localizer.Localizer();
			localizer.ResourceManager = TranslationManager.Default;

			_btn = new System.Windows.Forms.Button();

			_btn.Text = "Test de récupération";
			_btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			_btn.Image = Resources.ets;
			_btn.AutoSize = true;
			_btn.AutoSizeMode = AutoSizeMode.GrowOnly;
			_btn.Click += new System.EventHandler(this._btn_Click);

			this.Controls.Add(_btn);

			localizer.SetResourceID(_btn, "VBridgeBox_Actions_Button_TestRetrieval");
			localizer.UpdateResourceStrings();

			this.ResumeLayout();
		}

		private void _btn_Click(object o, System.EventArgs e)
		{
			this.OnTextChanged(EventArgs.Empty);
			ICBridgeBox cBridgeBox = _controller;
			if (cBridgeBox != null)
			{
				string command = this._command;
				// For any command containing "config log", which includes every wrapped "sh -s"
				// command, a last line is appended from system.sysloglevel when that value is a
				// non-NaN double. Example: 3.7 appends "config log -l 3".
				if(command != null && command.Contains("config log"))
				{
					object val = this._controller.getDeviceModel().getCurrentParams().getTemplatedParams().getValue("system.sysloglevel", true);
					if(val is double && ! double.IsNaN((double)val))
					{
						val = (int)(double)val;
						command += "\r\nconfig log -l " + val; 
					}
				}

				// When no command was set, null is still passed on.
				cBridgeBox.LaunchTestRetrieve(command, 1000, this._doSave);
			}
		}

		protected ICBridgeBox _controller = null;
		public void setController(ICBridgeBox controller)
		{
			_controller = controller;
		}

		public bool isActiveOnLoadedDevice()
		{
			return false;
		}

		public bool isActiveOnOffDevice()
		{
			return false;
		}
	}

	/// <summary>
	/// Sends an SMS to the number typed in the text box. The save list defaults to one modem ini
	/// path.
	/// </summary>
	public class SmsTestControl : MigLayout, ILaunchActionControl
	{
		#region ILaunchActionControl Membres

		private int _isloading;
		private com.zalrenex.Windows.Forms.SelectAllTextBox _saud;
		private Button _btn;
		protected bool _doDiag = false;
		public void setDoDiag(bool value)
		{
			this._doDiag = value;
		}
		public void setDoSave(string[] value)
		{
			if( value != null && value.Length >0)
			{
				_doSave = value;
			}
		}

		/// <summary>
		/// setDoSave replaces this default only with a non-empty array.
		/// </summary>
		protected string[] _doSave = new string[] { "/system/modem.ini" };
		#endregion


		public SmsTestControl() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
		{
			Initialize();
		}

		protected void Initialize()
		{
			this.SuspendLayout();

			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.AutoScroll = false;

			Localizer.Localizer localizer = new Localizer.Localizer();
			localizer.ResourceManager = TranslationManager.Default;

			_saud = new com.zalrenex.Windows.Forms.SelectAllTextBox();
			_saud.MinimumSize = new System.Drawing.Size(120, 0);
			_saud.AllowEmpty = true;
			// The box starts with the last number used, which the click handler writes back.
			_saud.Text = Settings.Instance.DefaultTestPhoneNumber;

			_btn = new System.Windows.Forms.Button();

			_btn.Text = "Envoi du sms";
			_btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			_btn.Image = Resources.ets;
			_btn.AutoSize = true;
			_btn.AutoSizeMode = AutoSizeMode.GrowOnly;
			_btn.Click += new System.EventHandler(this._btn_Click);

			this.Controls.Add(_saud);
			this.Controls.Add(_btn);

			localizer.SetResourceID(_btn, "VBridgeBox_Actions_Button_SendTest");
			localizer.UpdateResourceStrings();

			this.ResumeLayout();
		}

		private void _btn_Click(object o, System.EventArgs e)
		{
			this.OnTextChanged(EventArgs.Empty);
			if (_controller != null)
			{
				_controller.LaunchSendSms(_saud.Text, this._doSave);
			}
			// The number is stored even when no controller is set.
			Settings.Instance.DefaultTestPhoneNumber = _saud.Text;
		}

		protected ICBridgeBox _controller = null;
		public void setController(ICBridgeBox controller)
		{
			_controller = controller;
		}

		#region ILaunchActionControl Membres


		/// <summary>
		/// Text always reads as empty and ignores assignments, so handlers reading Text after the
		/// click's TextChanged get an empty string.
		/// </summary>
		public override string Text
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}

		/// <summary>
		/// Like TestRetrieveControl, this control reports itself inactive for both device states.
		/// </summary>
		public bool isActiveOnLoadedDevice()
		{
			return false;
		}

		public bool isActiveOnOffDevice()
		{
			return false;
		}

		#endregion
	}
}
