/*
 * Records a battery change on the sensor by sending, in order, the change date, a gauge reset and
 * a save command. Some level sensors then also get a gauge format command. Each command is built
 * from the current language's command table. A non-zero reply number aborts only when StopOnError
 * is set; otherwise failures are ignored and the sequence continues. The action always returns
 * false.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.steps;


namespace com.zalrenex.wijilib.actions.impl
{
	public class SetBatteryChangeAction : BaseAction
	{

		private SetBatteryChange _parameters;

		public override void setParameters(IActionParameters parameters)
		{
			base.setParameters(parameters);
			this._parameters = (SetBatteryChange)parameters;
		}

		public override Object internalRun()
		{
			// The date comes from the parameters when given, otherwise the local current time.
			bool stop = _parameters.StopOnError;
			DateTime dt = DateTime.Now;
			DateTime? dtt = _parameters.BatteryChangeDate;
			if (dtt.HasValue)
				dt = dtt.Value;
			StartStep("Sending date");
			CommandResult ret = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SetBatteryChangeDate, dt), _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors());
			if ((stop) && (ret.MessageNumber != 0))
			{
				throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.SetBatteryChangeDate, dt));

			}

			StartStep("Reseting gauge");
			ret = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SetBatteryChangeErase, 0),
					   _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors());
			if ((stop) && (ret.MessageNumber != 0))
			{
				throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.SetBatteryChangeErase, 0));

			}

			StartStep("Validating Change");
			ret = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SetBatteryChangeSave, 0),
					   _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors());
			if ((stop) && (ret.MessageNumber != 0))
			{
				throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.SetBatteryChangeSave, 0));

			}

			// The extra gauge step applies only to level sensors whose name starts with LX, NXS or
			// SBX. It is also skipped when the language has no, or an empty, FormatGauge command.
			if (isLevelSensor() && (_sensorName.StartsWith("LX") || _sensorName.StartsWith("NXS") || _sensorName.StartsWith("SBX")))
			{
				StartStep("Saving gauge state in EEPROM");
				if (!String.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.FormatGauge, 0)))
				{
					ret = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.FormatGauge, 0),
							   _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors());
					if ((stop) && (ret.MessageNumber != 0))
					{
						throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.FormatGauge, 0));
					}
				}
			}

			StopSteps();

			return false;
		}




		/// <summary>
		/// Adds four fixed steps of weight bto, whatever the sensor type.
		/// </summary>
		public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
		{
			int r = 0 + _wijiCom.Retries;
			steps.Add(new StepInfos(bto, "Starting battery change"));
			steps.Add(new StepInfos(bto, "Sending date"));
			steps.Add(new StepInfos(bto, "Reseting gauge"));
			steps.Add(new StepInfos(bto, "Validating Change"));
			return steps;
		}

	}
}
