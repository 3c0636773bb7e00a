/*
 * Holds the list of WijiCommand objects that SendCommandsAction sends. The list is built from
 * ready commands, from parallel arrays of texts, timeouts, wait flags and expected responses, or
 * by parsing one string through WijiCommand.getWijiCommands. The helpers fill gaps when the
 * per-command arrays are shorter than the command list. getNewAction passes this object itself to
 * the action.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions 
{
	public class SendCommands : BaseActionParameters
	{
        private WijiCommand[] _commands;

		public WijiCommand[] Commands
		{
			get { return _commands; }
		}

		/// <summary>
		/// Reports zero when the command array is null, for example after the array-based
		/// constructor receives no commands.
		/// </summary>
		public int CommandCount
		{
			get {
				if(_commands != null) {
					return _commands.Length;
				} else {
					return 0;
				}
			}
		}

		public SendCommands(WijiCommand command)
		{
            _commands = new WijiCommand[] {command};
		}

        public SendCommands(params WijiCommand[] commands)
        {
            _commands = commands;
        }

		public SendCommands(string[] commands, int[] timeouts, bool[] waitSharp, string[] waitedResponses = null)
		{
			// A null or empty commands array leaves _commands null rather than an empty array.
			if (commands != null && commands.Length > 0) {				
                _commands = new WijiCommand[commands.Length];
				for(int i=0; i<commands.Length; i++) {
                    _commands[i] = new WijiCommand(commands[i], getTimeout(i, timeouts, commands.Length), getSharp(i, waitSharp, commands.Length), getResponses(i, waitedResponses, commands.Length));
				}
			}
		}

        public SendCommands(string commands)
        {
            _commands = WijiCommand.getWijiCommands(commands).ToArray();
        }

        public SendCommands(string commands, bool defaultWaitSharp, int defaultRetries, int defaultTimeout, int defaultWaitBetweenRetries)
        {
            _commands = WijiCommand.getWijiCommands(commands, defaultWaitSharp, defaultRetries, defaultTimeout,  defaultWaitBetweenRetries).ToArray();
        }

        /// <summary>
        /// Splits the i-th entry on NUL characters and drops empty pieces, so "OK\0READY" gives two
        /// expected responses. A null array, a too-short array or a null entry gives null.
        /// </summary>
        public string[] getResponses(int i, string[] waitedResponses, int CommandCount) {
            if (waitedResponses != null) {
                if (waitedResponses.Length > i) {
                    if (waitedResponses[i] != null) {
                        return waitedResponses[i].Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Missing entries are filled from the array's tail. Commands past the end take the
        /// second-to-last value, except the final command, which takes the last value; a
        /// one-element array applies to all. For example, {false, true} over four commands gives
        /// false, true, false, true. With a null or empty array every command gets true.
        /// </summary>
        protected bool getSharp(int i, bool[] WaitSharps, int CommandCount) {
            if(WaitSharps != null) {
                if(WaitSharps.Length > 0) {
                    if (i < WaitSharps.Length) {
                        return WaitSharps[i];
                    } else {
                        if(WaitSharps.Length < CommandCount ||  i == WaitSharps.Length - 1) {
                            if(i < CommandCount -1) {
                                if(WaitSharps.Length > 1) {
                                    return WaitSharps[WaitSharps.Length - 2];
                                }else {
                                    return WaitSharps[0];
                                }
                            } else {
                                return WaitSharps[WaitSharps.Length - 1];
                            }
                        }
                    }
                }    
            }
            return true;
        }

		/// <summary>
		/// Uses the same filling rule as getSharp. For example, {100, 500} over four commands gives
		/// 100, 500, 100, 500, and a null or empty array gives -1 for every command.
		/// </summary>
		protected int getTimeout(int i, int[] CommandTimeouts, int CommandCount)
		{
			if (CommandTimeouts != null)
			{
				if (CommandTimeouts.Length > 0)
				{
                    if(i < CommandTimeouts.Length) {
                        return CommandTimeouts[i];
                    } else {
                        if(CommandTimeouts.Length < CommandCount || i == CommandTimeouts.Length - 1) {                                
                            if(i < CommandCount -1) {
                                if(CommandTimeouts.Length > 1) {
                                    return CommandTimeouts[CommandTimeouts.Length - 2];
                                }else {
                                    return CommandTimeouts[0];
                                }
                            } else {
                                return CommandTimeouts[CommandTimeouts.Length - 1];
                            }
                        }
                    }
				}
			}
			return -1;
		}

        override public IExtendedAction getNewAction() {
            return new SendCommandsAction(this);
        }

        override public Type getActionType() {
            return typeof(SendCommandsAction);
        }
    }
}
