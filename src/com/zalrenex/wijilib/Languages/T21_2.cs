namespace com.zalrenex.wijilib.Languages
{
	/// <summary>
	/// Each firmware level takes its parent's tables and then overwrites or clears slots. Because
	/// base.initCommands runs first, the child's assignments win. Order: T0203_3, T0203_18,
	/// T0203_19, T0203_19_2, T0203_20_2, T0203_21.
	/// </summary>
	public class T0203_19_2 : T0203_19
	{
		override protected void initCommands()
		{
			base.initCommands();
			commands[88] = "Cs";
		}
	}

	public class T0203_20_2 : T0203_19_2
	{

		override protected void initCommands()
		{
			base.initCommands();
			commands[112] = "Q";
			commands[21] = "Q";
			// A null slot clears a command the parent had defined.
			commands[97] = null;
			commands[113] = "\\/";
			commands[114] = "^\\";
			commands[115] = "><";
			commands[116] = "><+";
			commands[117] = "<>-";
			commands[118] = "#Js";
			commands[53] = "<><";
			errorMessages[7] = "Bad command";
			messages[8] = "";
		}

		public override bool canDoBackgroundExecution()
		{
			return true;
		}

		public override string getWithBackground(string command)
		{
			if (command == null) return null;
			// Example: "ls" becomes "ls&". There is no space before the ampersand.
			return command + "&";
		}

		public override bool canDoRedirectOut()
		{
			return true;
		}

		/// <summary>
		/// Type -1 inserts " &lt; ", type 2 inserts " | ", and any other type inserts " &gt; ".
		/// With redirection null, " console " is appended, followed by an empty string.
		/// </summary>
		public override string getWithRedirectOut(string command, bool append, int type, string redirection)
		{
			if (command == null) return null;
			return command+(type==-1?" < " : (type==2?" | " : " > " ))+(append?" > ":"")+((redirection==null)?" console ":" < ")+redirection;
		}

		public override bool canDoChainingCommands(ChainingCommandType type)
		{
			switch (type)
			{
				case ChainingCommandType.AND:
				case ChainingCommandType.OR:
				case ChainingCommandType.THEN:
					return true;
			}
			return false;
		}

		public override string geWithChaining(ChainingCommandType type, string command1, string command2)
		{
			if (canDoChainingCommands(type))
			{
				// Example: AND with "a" and "b" gives "a && b". THEN gives "a ; b". Unsupported
				// types return null.
				return command1+" " + (type==ChainingCommandType.OR ? "||" :(type==ChainingCommandType.AND ? "&&" :";")) +" "+ command2;
			}
			else
				return null;
		}

		public override string geWithChaining(ChainingCommandType type, params string[] commands)
		{
			if (canDoChainingCommands(type))
			{
				// Same separators as the two-argument form, applied between every element. One
				// element gives that element alone; an empty array gives "".
				return string.Join(" " + (type==ChainingCommandType.OR ? "||" :(type==ChainingCommandType.AND ? "&&" :";")) +" ", commands);
			}
			else
				return null;
		}
	}

	public class T0203_19 : T0203_18
	{
		override protected void initCommands()
		{
			base.initCommands();
			commands[11] = "Wpause";
			commands[12] = "DFLgr2";
			commands[13] = "r4 5v5on 5v7on";
			commands[14] = "s1 file exists";
			commands[7] = "JZ";
		}

		public override string getDataDirectory(string sensorId)
		{
			return "data";
		}

		public override string getFirmwareFileName()
		{
			return "firmware-data.rom";
		}

	}

	public class T0203_18 : T0203_3
	{
		override protected void initCommands()
		{
			base.initCommands();
			commands[34] = "%@CF %d";
			commands[93] = "CRyyyymmdda";
			commands[94] = "Gt";
			commands[89] = "Y1";
			commands[90] = "Y";
			commands[91] = "JHg1g2n53304n87332";
			commands[92] = "guptf:87332:g3uupgl1";
			commands[108] = "pin xl0 ng0"; 
			commands[0] = "gUpt";
			commands[13] = "smart Y1 r4";
		}

		override protected void initMessages()
		{
			base.initMessages();
			errorMessages[8] = "WRONG Challenge";
			errorMessages[9] = "Timed out";
		}


		override protected void initFileNames()
		{
			base.initFileNames();
			dataTypes[7] = "challenge";
		}

		/// <summary>
		/// Get_ModemDiag keeps the caller's normal timeout instead of whatever the parent would
		/// compute.
		/// </summary>
		public override int specialTimeOut(Commands command, int normalTimeout, params object[] args)
		{
			if (command == Commands.Get_ModemDiag)
				return normalTimeout;
			return base.specialTimeOut(command, normalTimeout, args);
		}

	}

	public class T0203_21 : T0203_20_2
	{
		override protected void initCommands()
		{
			base.initCommands();
			commands[48] = null;
			commands[81] = "";
			commands[54] = "ti";
			commands[119] = ">\\|>";
			commands[120] = "#<*>|\\>";
			commands[121] = "ash -c 'test -s TEST'";
			commands[122] = "ash -c 'test ! -s TEST'";
			commands[123] = "ash -c 'test ! -e TEST'";
			commands[124] = "#:?#";
		}
	}


	public class T0203_3 : T0203_2
	{
		override protected void initCommands()
		{
			base.initCommands();
			commands[40] = "Ig";
			commands[41] = "Ig PERIOD";
			commands[56] = " trimIg 212";
		}

	}

}
