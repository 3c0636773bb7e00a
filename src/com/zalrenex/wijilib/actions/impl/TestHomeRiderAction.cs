/*
 * Switches the sensor's Home Rider test on or off with plain text sends, chosen by the parameters'
 * isTest flag. It throws a command exception on any non-zero send result.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;


namespace com.zalrenex.wijilib.actions.impl
{
	public class TestHomeRiderAction : BaseAction
	{

		private TestHomeRider _parameters;

		public override Object internalRun()
		{
			bool b = _parameters.isTest();
			if (b)
			{
				StartStep("Opening Home Rider");
				if (_wijiCom.Send("1", 3500, true) != 0)
				{
					throw _wijiCom.ExceptionFactory.getCommandException("Opening Home Rider");
				}
			}
			else
			{
				StartStep("Closing Home Rider");
				// Closing first sends an empty line, then "0". Each must return 0.
				if (_wijiCom.Send("", true) != 0)
				{
					throw _wijiCom.ExceptionFactory.getCommandException("Closing Home Rider");
				}
				if (_wijiCom.Send("0", 3500, true) != 0)
				{
					throw _wijiCom.ExceptionFactory.getCommandException("Closing Home Rider");
				}
			}

			StopSteps();

			return true;
		}

		public override void setParameters(IActionParameters parameters)
		{
			base.setParameters(parameters);
			this._parameters = (TestHomeRider)parameters;
		}

		public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
		{
			// The weight ignores the caller's bto and is 3000 per attempt; for example, Retries 2
			// gives 9000.
			int r = 3000 * (_wijiCom.Retries + 1);
			bto = r;
			if ((_parameters is not null) && (_parameters.isTest()))
			{
				steps.Add(new StepInfos(bto, "Sending Test Home Rider Command"));
			}
			else
			{
				steps.Add(new StepInfos(bto, "Sending end of Test Home Rider Command"));
			}
			return steps;
		}

	}
}
