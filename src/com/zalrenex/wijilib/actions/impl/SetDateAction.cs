/*
 * Reads and, when needed, writes the sensor clock through language-dependent text commands. A test
 * variant of the date commands is used only when the language defines it and a marker file listed
 * under /CHECK/SPY/SDTEST is reported present. The result is true when a new date was written
 * successfully.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
	public class SetDateAction : BaseAction
	{

		private SetDate _parameters;

		public override void setParameters(IActionParameters parameters)
		{
			base.setParameters(parameters);
			this._parameters = (SetDate)parameters;
		}

		public override Object internalRun()
		{
			string getOrSetMessage = "Getting / Setting Date";
			StartStep(getOrSetMessage);
			// The marker file is looked up only when the language has a SetDateTest command. It
			// counts as present only when the listing reply has message number 1.
			bool sdtfExists = getCurrentLanguage().getCommand(Commands.SetDateTest) is not null;
			bool sdExists = sdtfExists;
			if (sdExists)
			{
				CommandResult ret = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.LS, "/CHECK/SPY/SDTEST"),
									4000, true, "/CHECK/SPY/SDTEST",
									getCurrentLanguage().getError(ErrorsMessages.FileNotFound));
				sdExists = ret.MessageNumber == 1;

			}
			bool needToSet = true;

			// When the parameters ask for a check, the date is written only if the reply parses to
			// a date and needsToUpdateDate approves it. An empty or unparsable reply leaves
			// needToSet false, so nothing is written and false is returned.
			if (_parameters.needsToTestDate())
			{
				needToSet = false;
				CommandResult getDate;
				if ((sdExists) && (getCurrentLanguage().getCommand(Commands.GetDateTest) is not null))
				{
					getDate = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.GetDateTest), _wijiCom.ComTimeout, true);
				}
				else
				{
					getDate = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.GetDate), _wijiCom.ComTimeout, true);
				}
				if (!String.IsNullOrEmpty(getDate.ReceivedMessage))
				{
					int end;
					DateTime? dt = global::com.zalrenex.StringUtilities.parseDateTime(getDate.ReceivedMessage, 0, -1, out end);
					if (dt is not null)
					{
						needToSet = _parameters.needsToUpdateDate((DateTime)dt);
					}

				}
			}

			if (needToSet)
			{
				CommandResult setDate;
				// The test variant is sent the current time in UTC, and the normal command is sent
				// local time. The return value becomes true only on reply number 0.
				if (sdExists)
				{
					setDate = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SetDateTest, DateTime.Now.ToUniversalTime()), _wijiCom.ComTimeout, true);
				}
				else
				{
					setDate = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SetDate, DateTime.Now), _wijiCom.ComTimeout, true);
				}
				needToSet = setDate.MessageNumber == 0;
			}

			StopSteps();
			return needToSet;
		}

		public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
		{
			steps.Add(new StepInfos(bto, "Getting/Setting Date"));
			return steps;
		}
	}

}
