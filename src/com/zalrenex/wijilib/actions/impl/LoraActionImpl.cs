/*
 * Carries out one LoRa operation chosen by the parameters (test, join, set adr or set sf) by
 * sending commands to the device and mapping its replies to a LoraResult. Each operation runs as a
 * tracked step and normally ends by sending the LORA_OFF command. Branches on MessageNumber pair
 * 1, 2 and 3 with the expected replies in the order they are listed in each call. A reply matching
 * none of them either moves on to the next command or leaves the result at OTHER_ERROR.
 */
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.actions.impl {
	public class LoraActionImpl: BaseAction {
		private LoraAction _parameters;

		public override void setParameters(IActionParameters parameters) {
			base.setParameters(parameters);
			_parameters = (LoraAction)parameters;
		}
		
		public override Object internalRun() {
			switch (_parameters.Operation) {
				case LoraAction.LoraOperation.Test:
					return ExecuteTest();
				case LoraAction.LoraOperation.Join:
					return ExecuteJoin();
				case LoraAction.LoraOperation.SetAdr:
					return ExecuteSetAdr();
				case LoraAction.LoraOperation.SetSf:
					return ExecuteSetSf();
			}
			// Reached only for an operation value not handled above.
			return LoraAction.LoraResult.OTHER_ERROR;
		}

		private Object ExecuteTest() {
			// First we need close existing lora connection
			StartStep("Close Lora connection");
			LoraAction.LoraResult result = LoraAction.LoraResult.OTHER_ERROR;
			CommandResult loraComm = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LORA_COMMAND, true), 2000,
				true, "OLD_LORA");
			
			// An "OLD_LORA" reply ends the test with LORA_INFO_ERROR. Any other reply goes on to
			// the test command, which waits up to 60 s.
			if (loraComm.MessageNumber == 1) {
				result = LoraAction.LoraResult.LORA_INFO_ERROR;
			}
			else {
				loraComm = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LORA_TEST, true), 60000, 
					true, "LORA_JOINED", "LORA_NOT_JOINED", "OLD_LORA");
				if (loraComm.MessageNumber == 1) {
					// With a custom command, the result is read from the reply text. "not_joined"
					// is checked before "joined" because it also contains "joined", and
					// "ERROR_FILE" is checked before plain "joined" means OK.
					if (_parameters.CommandLora != null) {
						loraComm = _wijiCom.SendAndGetResult(_parameters.CommandLora, 60000, true);
						string msgreceived = loraComm.ReceivedMessage;
						bool notJoined = msgreceived.Contains("not_joined");
						bool noFile = msgreceived.Contains("ERROR_FILE");
						if (notJoined) {
							result = LoraAction.LoraResult.LORA_DUTY_ERROR;
						}
						else if (noFile) {
							result = LoraAction.LoraResult.LORA_NO_FILE_TO_SEND;
						}
						else {
							result = msgreceived.Contains("joined") ? LoraAction.LoraResult.OK : LoraAction.LoraResult.LORA_INFO_ERROR;
						}
					}
					else {
						StartStep("SCHEDULLERD");
						// Without a custom command, the state refresh decides the result: a
						// planned hour, an old module or a waiting sensor, or not joined. Any
						// other reply refreshes the sensor state and counts as OK.
						loraComm = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.REFRESH_LORA_STATE), 15000, true, "LORA_HOUR", "OLD_LORA", 
							"SENSOR_WAIT", "not_joined");
						if (loraComm.MessageNumber == 1) {
							result = LoraAction.LoraResult.LORA_INFO_PLANNED;
						}
						else if (loraComm.MessageNumber == 2 || loraComm.MessageNumber == 3) {
							result = LoraAction.LoraResult.LORA_INFO_ERROR;
						}
						else if (loraComm.MessageNumber == 4) {
							result = LoraAction.LoraResult.LORA_DUTY_ERROR;
						}
						else {
							GetSensorState(false, true, false, false, false, false, false);
							result = LoraAction.LoraResult.OK;
						}
					}
				}
				else if (loraComm.MessageNumber == 2) {
					result = LoraAction.LoraResult.LORA_ON_FAIL;
				}
				else if (loraComm.MessageNumber == 3) {
					result = LoraAction.LoraResult.LORA_ON_ERROR;
				}
			}
			_wijiCom.Send(getCurrentLanguage().getCommand(Commands.LORA_OFF), 2000, true);
			
			StopSteps();
			return result;
		}

		private Object ExecuteJoin() {
			StartStep("Checking communication");
			LoraAction.LoraResult result = LoraAction.LoraResult.OTHER_ERROR;
			bool released = false;
			try {
				// Either listed reply is reported as LOCK_ERROR and skips joinfree. Any other
				// reply sets released, so the finally block clears the join flag even if a later
				// send throws.
				CommandResult commandResult = _wijiCom.SendAndGetResult("joinreq", 35000, true, "LORASIG_OK", "JOIN_ERROR");
				if (commandResult.MessageNumber == 1 || commandResult.MessageNumber == 2) {
					result = LoraAction.LoraResult.LOCK_ERROR;
				}
				else {
					released = true;
					commandResult = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LORA_COMMAND, true), 2000, true, "LORASIG_OK");
					if (commandResult.MessageNumber == 1) {
						result = LoraAction.LoraResult.LORASIG_ON_ERROR;
					}
					else {
						// The test command is first sent with false. It is then sent with true,
						// waiting up to 60 s for a joined, failed or LORASIG_OK reply.
						_wijiCom.Send(getCurrentLanguage().getCommand(Commands.LORA_TEST, false), 2000, true);
						commandResult = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LORA_TEST, true), 60000, true, "LORA_JOINED", "LORA_JOIN_FAILED", "LORASIG_OK");
						if (commandResult.MessageNumber == 1) {
							GetSensorState(false, true, false, false, false, false, false);
							result = LoraAction.LoraResult.OK;
						}
						else if (commandResult.MessageNumber == 2) {
							result = LoraAction.LoraResult.LORA_ON_FAIL;
						}
						else if (commandResult.MessageNumber == 3) {
							result = LoraAction.LoraResult.LORA_ON_ERROR;
						}
					}
					_wijiCom.Send(getCurrentLanguage().getCommand(Commands.LORA_OFF), 2000, true);
				}
			}
			finally {
				// Anyways, we need to clear the joining flag...
				if (released)
					_wijiCom.Send("joinfree", 2000, true);
			}
			StopSteps();
			return result;
		}

		private Object ExecuteSetAdr() {
			StartStep("Connecting Lora module...");
			LoraAction.LoraResult result = LoraAction.LoraResult.OTHER_ERROR;
			// A missing value is sent as 0.
			bool adr = _parameters.AdrValue.GetValueOrDefault();
			try {
				CommandResult commandResult = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LORA_COMMAND, true), 2000, true);
				commandResult = _wijiCom.SendAndGetResult(String.Format("lora adr {0}", adr ? 1 : 0), 10000, true);
				// OK is set once both sends return, without checking their replies. The finally
				// block switches LoRa off and stops the step even if a send throws.
				result = LoraAction.LoraResult.OK;
			}
			finally {
				_wijiCom.Send(getCurrentLanguage().getCommand(Commands.LORA_OFF), 2000, true);
				StopSteps();
			}

			return result;
		}

		private Object ExecuteSetSf() {
			StartStep("Connecting Lora module...");
			LoraAction.LoraResult result = LoraAction.LoraResult.OTHER_ERROR;
			int? sf = _parameters.SfValue;
			// Only 7 to 12 are accepted. A missing or out-of-range value closes the step and
			// returns OTHER_ERROR without contacting the device.
			if (sf == null || sf < 7 || sf > 12) {
				StopSteps();
				return result;
			}

			try {
				CommandResult commandResult = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LORA_COMMAND, true), 2000, true);
				commandResult = _wijiCom.SendAndGetResult(String.Format("lora sf {0}", sf), 10000, true);
				result = LoraAction.LoraResult.OK;
			}
			finally {
				_wijiCom.Send(getCurrentLanguage().getCommand(Commands.LORA_OFF), 2000, true);
				StopSteps();
			}

			return result;
		}

		public override List<StepInfos> addSteps(List<StepInfos> steps, int bto) {
			// One 60 s step covers every operation. Only Test gets its own label; all other
			// operations are labelled as joining.
			steps.Add(new StepInfos(60000, _parameters.Operation == LoraAction.LoraOperation.Test ? "Testing lora..." : "Joining Lora network..."));
			return steps;
		}
	}
}
