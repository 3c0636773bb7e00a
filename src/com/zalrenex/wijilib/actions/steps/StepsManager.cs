/*
 * Tracks progress through an ordered list of steps for one action, as an overall percentage and as
 * a percentage within the current step. Steps are started by index or by name; a name is looked up
 * from just after the current step, wrapping around, first by exact match and then by prefix.
 * Reading progress runs TimedOut, which derives it from the step's YModem file progress or from
 * elapsed time against its timeout, scaled by the shares CalcTimeouts assigns. TimedOut caps
 * overall progress at 98, and only a stop sets it to 100.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.actions.steps {
	// Manages the steps for a IExtendedAction object!
	public class StepsManager {
		private IExtendedAction _managedObject;
		private List<StepInfos> _steps;
		/// <summary>
		/// Overall percent; _stepProgress is the percent within the current step.
		/// </summary>
		private double _progress;
		private double _stepProgress;
		/// <summary>
		/// -1 means no step is running.
		/// </summary>
		private int _currentStep;
		/// <summary>
		/// TickCount when the current step started; TimedOut treats 0 as not yet timed.
		/// </summary>
		private int _timeoutStart;
		private int _timeoutValue;
		private double _percentStart;


		#region Simple Getters:

		public IExtendedAction getManagedObject() {
			return _managedObject;
		}

		public List<StepInfos> getSteps() {
			return _steps;
		}

		public double getProgress() {
			TimedOut();
			return _progress;
		}

		public double getStepProgress() {
			TimedOut();
			return _stepProgress;
		}

		public int getCurrentStepIndex() {
			return _currentStep;
		}

		public StepInfos getCurrentStep() {
			if (_currentStep >= 0 && _currentStep < _steps.Count)
				return _steps[_currentStep];
			return null;
		}

		public int getTimeoutStart() {
			return _timeoutStart;
		}

		public int getTimeoutValue() {
			return _timeoutValue;
		}

		public double getPercentStart() {
			return _percentStart;
		}

		#endregion

		/// <summary>
		/// StepsManager constructor
		/// </summary>
		/// <param name="managedObject">Object whose steps are managed</param>
		public StepsManager(IExtendedAction managedObject) {
			_managedObject = managedObject;
			_steps = new List<StepInfos>();
			_progress = 0;
			_stepProgress = 0.0;
			_currentStep = -1;
			_timeoutStart = 0;
			_timeoutValue = 0;
		}

		// Constructor with predefined steps list
		public StepsManager(IExtendedAction managedObject, List<StepInfos> steps) {
			_managedObject = managedObject;
			_steps = steps;
			_progress = 0;
			_stepProgress = 0.0;
			_currentStep = -1;
			_timeoutStart = 0;
			_timeoutValue = 0;
			_percentStart = 0;
		}

		// Starts the step with the given name
		// Returns false if the step is not found
		public bool StartStep(string stepName) {
			int step;
			if ((step = getStepIndex(stepName)) >= 0) {
				StartStep(step);
				return true;
			}
			StopCurrentStep();
			return false;
		}

		// Gets the index of the given step
		public int getStepIndex(string stepName) {
			// We try to find the step with the complete name
			if (String.IsNullOrEmpty(stepName) == false) {
				// The search starts just after the current step and wraps around. With four steps
				// and step 1 current, indexes 2, 3, 0 and 1 are checked in that order; setting i
				// to -1 lets the loop's increment restart at 0.
				int nextStep = _currentStep + 1;
				if (nextStep < 0 || nextStep >= _steps.Count)
					nextStep = 0;
				int firstStep = nextStep;
				for (int i = nextStep; i < _steps.Count; i++) {
					if (String.Equals(stepName, _steps[i].getActionName(), StringComparison.InvariantCultureIgnoreCase)) {
						return i;
					}
					else {
						if (i == _steps.Count - 1 && firstStep > 0) {
							i = -1;
						}
						else if (firstStep > 0 && i == firstStep - 1) {
							break;
						}
					}
				}

				// The prefix pass uses the same order, so an exact match anywhere wins over a
				// prefix match nearer the current step.
				nextStep = _currentStep + 1;
				if (nextStep < 0 || nextStep >= _steps.Count)
					nextStep = 0;
				firstStep = nextStep;

				// No complete match is found
				// We try to find the step with he prefix name
				for (int i = nextStep; i < _steps.Count; i++) {
					if (_steps[i].getActionName().StartsWith(stepName, StringComparison.InvariantCultureIgnoreCase)) {
						return i;
					}
					else {
						if (i == _steps.Count - 1 && firstStep > 0) {
							i = -1;
						}
						else if (firstStep > 0 && i == firstStep - 1) {
							break;
						}
					}
				}
			}
			return -1;
		}

		// Physically start the next step
		public void StartStep(int step) {
			// An out-of-range index still becomes the current step but leaves progress untouched,
			// so StartStep(-1) only clears the current step.
			if (step >= 0 && step < _steps.Count) {
				_timeoutStart = Environment.TickCount;
				double percentStart = 0.0;
				for (int i = 0; i < step;) {
					percentStart += _steps[i++].getGivenPercents();
				}
				_percentStart = percentStart;
				_progress = percentStart;
				_stepProgress = 0;
			}
			_currentStep = step;
		}

		// Start the next step
		public void StartNextStep() {
			if (_currentStep + 1 < _steps.Count) {
				StartStep(_currentStep + 1);
			}
			else {
				StopCurrentStep();
			}
		}

		// Stop completely the current step
		public void StopCurrentStep() {
			// Finishing a step moves progress to the end of its share; with no current step,
			// progress goes to 100.
			if (_currentStep >= 0 && _currentStep < _steps.Count)
				_progress = _steps[_currentStep].getUsedPercents() + _percentStart;
			else
				_progress = 100;
			_stepProgress = 100;
			_currentStep = -1;
		}

		// Stops all steps
		public void Stop() {
			_progress = 100;
			_stepProgress = 100.0;
			_currentStep = -1;
		}

		// Checks if steps timed out and update progress based on timeout
		public bool TimedOut() {
			try {
				if (_currentStep >= 0 && _currentStep < _steps.Count) {
					double percentStart = 0.0;
					// Unlike StartStep, TimedOut sums the used percents, which CalcTimeouts may
					// have scaled.
					for (int i = 0; i < _currentStep; i++) {
						percentStart += _steps[i].getUsedPercents();
					}
					_percentStart = percentStart;
					// A total above 100 triggers a recalculation of shares, which also resets the
					// start from the given percents.
					if (percentStart > 100)
					{
						CalcTimeouts();
					}
					double percentProgress;
					if (_steps[_currentStep].getYModem() != null) {
						percentProgress = _steps[_currentStep].getYModem().CurrentFileProgress;
						if (percentProgress > 100)
							percentProgress = 100.0;
						if (percentProgress < 0)
							percentProgress = 0.0;
						_stepProgress = percentProgress;
						_progress = _percentStart + (percentProgress * _steps[_currentStep].getUsedPercents()/100D);
					}
					else {
						_timeoutValue = Environment.TickCount;
						if (_timeoutStart == 0) {
							_progress = _percentStart;
						}
						else {
							// Example: a 20000 ms timeout with 5000 ms elapsed gives 100 - 75 =
							// 25. With a 40 percent share starting at 10, overall progress is 10 +
							// 25 * 40 / 100 = 20. Past the timeout the value exceeds 100 and is
							// clamped.
							percentProgress = 100 - ((_steps[_currentStep].getAboluteTimeout() - (uint)(_timeoutValue - _timeoutStart)) / (double)_steps[_currentStep].getAboluteTimeout())*100;
							if (percentProgress > 100)
								percentProgress = 100.0;
							if (percentProgress < 0)
								percentProgress = 0.0;
							_stepProgress = percentProgress;
							_progress = _percentStart + (percentProgress * _steps[_currentStep].getUsedPercents()/100D);
						}
					}
					// Capped so a running step never shows completion.
					if (_progress > 98) {
						_progress = 98;
					}
				}
			}
			catch {}
			// Any exception during the update is swallowed, and the result is always false.
			return false;
		}

		public void AddStep(int order, int timeout, int percent, string message, string errorMessage, string actionName) {
			// order is a list position, and List.Insert throws when it is beyond the count. Shares
			// are not recalculated here.
			_steps.Insert(order, new StepInfos(timeout, percent, message, errorMessage, actionName, null));
		}

		public void ReplaceStep(string oldActionName, int timeout, int percent, string message, string errorMessage, string actionName) {
			int oldIndex = getStepIndex(oldActionName);
			int index = oldIndex;
			if (index < 0) {
				index = _steps.Count;
				_steps.Insert(index, new StepInfos(timeout, percent, message, errorMessage, actionName, null));
				CalcTimeouts();
				return;
		    }
			// The new step is inserted after the old one and the old one is then removed, so the
			// replacement takes the old step's position. When the name is not found, the step is
			// appended.
			_steps.Insert(index + 1, new StepInfos(timeout, percent, message, errorMessage, actionName, null));
			_steps.RemoveAt(index);
			CalcTimeouts();
		}

		public void ReplaceStep(string oldActionName, StepInfos[] steps) {
			int oldIndex = getStepIndex(oldActionName);
			int newIndex = oldIndex;
			if (steps != null) {
				bool add = false;
				// An unknown old name appends the new steps. Otherwise they are inserted right
				// after the old step in their given order, and the old step is then removed so
				// they take its place. Null steps just remove the old one.
				if(newIndex < 0) {
					add = true;
					newIndex = _steps.Count;
				}
				foreach (StepInfos s in steps) {
					try {
						newIndex++;
						if(add) {
							_steps.Add(s);
						}
						else {
							_steps.Insert(newIndex, s);
						}
					}
					catch {}
				}
			}
			if(oldIndex < _steps.Count && oldIndex >= 0)
				_steps.RemoveAt(oldIndex);
			// Recalculate steps percents...
			CalcTimeouts();
		}

		public void CalcTimeouts() {
			int giventTimeouts = 0;
			double remainingPercent = 100;
			double multiplier = 1;

			// Count fixed percents
			double timeoutPerPercent = 0;
			double totalPercents = 0;
			for (int i = 0; i < _steps.Count; i++) {
				// Steps without a given percent share whatever the fixed steps leave, in
				// proportion to their timeouts.
				if (_steps[i].getGivenPercents() <= 0) {
					int timeout = _steps[i].getAboluteTimeout();
					giventTimeouts += timeout;
				}
				else {
					int timeout = _steps[i].getAboluteTimeout();
					if(timeout > 0) {
						timeoutPerPercent += timeout;
						totalPercents += _steps[i].getGivenPercents();
					}
					remainingPercent -= _steps[i].getGivenPercents();
				}
			}
			if (timeoutPerPercent > 0) {
				timeoutPerPercent = totalPercents/timeoutPerPercent;
			}
			// Example: fixed steps of 60 and 50 plus one timed step leave -10. The fixed ones are
			// scaled by 95/110 to about 51.8 and 43.2, and the timed steps share 5. Without timed
			// steps, the scale is 100 over the fixed total.
			if (remainingPercent < 0 || (giventTimeouts > 0 && remainingPercent < 5)) {
				if (giventTimeouts > 0) {
					multiplier = 95/(100 - remainingPercent);
					remainingPercent = 5;
				}
				else {
					multiplier = 100/(100 - remainingPercent);
				}
			}

			// Fix floating percents
			double usedPercents = 0.0;
			for (int i = 0; i < _steps.Count; i++) {
				if (_steps[i].getGivenPercents() <= 0) {
					int timeout = _steps[i].getAboluteTimeout();
					// Example: timeouts of 10000 and 30000 sharing 20 percent get 5 and 15; the
					// int cast truncates fractions.
					_steps[i].UpdateUsedPercent((int)(timeout/(double)giventTimeouts*remainingPercent));
				}
				else {
					_steps[i].UpdateUsedPercent(_steps[i].getGivenPercents()*multiplier);
					usedPercents += (_steps[i].getGivenPercents()*multiplier);
				}
			}

			// Update percent start for current index
			if (_currentStep >= 0 && _currentStep < _steps.Count)
			{
				// Recomputed from the given percents, as StartStep does.
				double percentStart = 0.0;
				for (int i = 0; i < _currentStep; i++)
				{
					percentStart += _steps[i].getGivenPercents();
				}
				_percentStart = percentStart;
			}
		}

		public override string ToString() {
			return "Step Manager for " + _managedObject?.ToString() + "; Progress: " + _progress.ToString() +
				"% Step " + _stepProgress.ToString() + "% Step name: " + ((_steps != null && _currentStep >= 0 && _currentStep<_steps.Count) ? _steps[_currentStep].getActionName():"Unknown");
		}
	}
}
