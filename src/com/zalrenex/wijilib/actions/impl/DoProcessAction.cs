/*
 * Runs each configured sensor command in turn and collects one measurement per command from the
 * text the sensor sends back. For each command, internalRun may start a background run, sends the
 * command, then polls with *PING and passes the growing reply text to getReleve. Polling stops
 * when a complete measurement parses or when that command's deadline passes; a partial measurement
 * is kept if time runs out. addSteps declares two progress steps per command.
 */
using System;
using System.Collections.Generic;
using com.zalrenex;
using com.zalrenex.units;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions.impl {
// Action to do a process.
public class DoProcessAction : BaseAction {

	private DoProcess _parameters;

	public override void setParameters(IActionParameters parameters) {
		base.setParameters(parameters);
		_parameters = (DoProcess)parameters;
	}

	public override object internalRun() {
		List<IMeasurement> measurementsDone = new List<IMeasurement>();
		string bgcom = null;
		for (int j = 0; j < _parameters.getCommands().Length; j++) {
			string commandToSend = _parameters.getCommands()[j].Key;
			int duration = 30000; // Long parameter will be the 30s ...
			// If he long parameter is defined (sxxx)
			if (commandToSend.IndexOf("/s") >= 0) {
				// A "/s" suffix overrides the wait: "cmd/s45000" sends "cmd" and waits 45000 ms.
				// If the text after "/s" is not a number, TryParse leaves duration at 0, and the
				// do-while below still polls once.
				Int32.TryParse(commandToSend.Substring(commandToSend.IndexOf("/s") + 2), out duration);
				commandToSend = commandToSend.Substring(0, commandToSend.IndexOf("/s"));
			}
			StartStep("Wait measurement to be ready " + j.ToString());
			CommandResult cr;
			if (getCurrentLanguage().canDoBackgroundExecution()) {
				bgcom = "*RUN_" + _sensorName;
				cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getWithBackground(bgcom), 1000, false, 0, _language.getAllErrors());
			}
			cr = _wijiCom.SendAndGetResult(commandToSend, 5000, true, getCurrentLanguage().getAllErrors());
			if (cr.MessageNumber != 0) {
				throw WijiCom.ExceptionFactory.getCommandException("Error while starting measurement #" + _parameters.getCommands()[j].Key);
			}
			int endTime = Environment.TickCount + duration;

			StartStep("Processing measurement " + j.ToString());
			// Waiting for some terminology in sensor's command launch... 
			string rcvd = string.Empty;
			// Without background execution, the run command is sent here and its reply starts the
			// text. With background execution, the reply to the command itself is appended
			// instead.
			if(!getCurrentLanguage().canDoBackgroundExecution()) {
				cr = _wijiCom.SendAndGetResult("*RUN_" + _sensorName, 1000, false, 0, _language.getAllErrors());
				rcvd = cr.ReceivedMessage;
			}
			else {
				rcvd += cr.ReceivedMessage;
			}
			IMeasurement measure = null;
			do {
				cr = _wijiCom.SendAndGetResult("*PING", 1000, false, 0, _language.getAllErrors());
				rcvd += cr.ReceivedMessage;
				measure = getReleve(rcvd, _parameters.getCommands()[j].Value);
				// Only a complete measurement ends polling early. A MutableMeasurement means
				// optional values are still missing, so polling goes on until the deadline.
				if (measure != null && !(measure is MutableMeasurement)) {
					measurementsDone.Add(measure);
					break;
				}
			} while (Environment.TickCount < endTime);
			// On timeout the last partial result is kept; the Contains check skips a measurement
			// already added by the break.
			if ((measure != null) && (!measurementsDone.Contains(measure))) {
				measurementsDone.Add(measure);
			}
			cr = _wijiCom.SendAndGetResult("", 1000, true, _language.getAllErrors());
			// When a background run was started and the language defines an abort command, the
			// first process id found for that run command is aborted.
			if (bgcom != null && getCurrentLanguage().getCommand(Commands.ABORT_PROCESSES) != null)
			{
				int[] pids = ProcessInfo.getPids(getProcess(), ProcessInfo.PROCESS_TYPE.COMMAND, bgcom);
				if (pids.Length > 0)
				{
					_wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.ABORT_PROCESSES, pids[0]), _wijiCom.ComTimeout, true);
				}
			}
		}
		return measurementsDone.ToArray();
	}

	/// <summary>
	/// Each waited entry is a data id and a probe number. A negative id marks an optional value: it
	/// is matched by its absolute value but not counted as needed.
	/// </summary>
	public IMeasurement getReleve(string s, KeyValuePair<int, byte>[] waited) {
		string[] dataStr = new string[waited.Length];
		object[] data = new object[waited.Length];
		int[] ids = new int[waited.Length];
		int[] procIds = new int[waited.Length];
		int countFound = 0;
		int countNeeded = 0;
		for (int i = 0; i < waited.Length; i++) {
			int id = waited[i].Key;
			if (id < 0) {
				id = -id;
			}
			else {
				countNeeded++;
			}
			dataStr[i] = id.ToString()+"="+waited[i].Value.ToString()+":";
			procIds[i] = waited[i].Value;
			DataTypeInfo ti = DataTypeManager.getDT(id);
			ids[i] = (ti == null ? id : ti.getBaseId());
		}
		string[] lines = s.Split('\r', '\n');
		// Data lines only count after a header containing the sensor name has set the time. A
		// header with " : " followed by a yy/MM/dd HH:mm:ss stamp sets it, and an unparsable stamp
		// falls back to the current time.
		DateTime time = DateTime.MinValue;
		for (int i = 0; i < lines.Length; i++) {
			string singleLine = lines[i];
			if (String.IsNullOrEmpty(singleLine) == false) {
				singleLine = singleLine.Trim();
				// See if header (normally starting with sensor name)
				if (singleLine.Contains(_sensorName)) {
					// check if date forma present
					int pos = singleLine.IndexOf(" : ");
					if (pos > 0) {
						try {
							time = DateTime.ParseExact(singleLine.Substring(pos + 3), "yy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
						}
						catch (Exception e) {
							Console.WriteLine("Exception: " + singleLine + " length=" + pos + " Exception:" + e);
							time = DateTime.Now;
						}
					}
				}
				else if (time > DateTime.MinValue) {
					// we are searching for data lines: MUST find waited.Length or more lines!!!
					// See if ":" device data separator present
					int pos2 = singleLine.IndexOf(':');
					if (pos2 > 0) {
						// We know this is data header line...
						for (int j = 0; j < waited.Length; j++) {
							if (singleLine.StartsWith(dataStr[j])) {
								string vals = singleLine.Substring(pos2 + 1).Trim();
								if (vals.StartsWith("checked") || vals.StartsWith("Ok")) {
									data[j] = true;
								}
								else if (vals.StartsWith("failed") || vals.StartsWith("ErrorNotPresent")) {
									data[j] = false;
								}
								else {
									double doubleValue = StringUtilities.getDoubleValue(vals);
									data[j] = doubleValue;
								}
								countFound++;
								break;
							}
						}
					}
				}
			}
		}
		// Example: waited (5,1) and (-7,2) gives countNeeded 1. Finding only the "5=1:" line
		// returns a MutableMeasurement, finding both returns a Measurement, and finding neither
		// returns null. If every id is negative, countNeeded is 0 and null is never returned.
		if (countFound >= waited.Length) {
			var meas = new IMeasurement[1];
			meas[0] = new Measurement(time, new SimpleDataProvider(DataTypeProbe.fromIdsProbes(ids, procIds), meas), data);
			return meas[0];
		}
		else if (countFound >= countNeeded) {
			var meas = new IMeasurement[1];
			meas[0] = new MutableMeasurement(time, new SimpleDataProvider(DataTypeProbe.fromIdsProbes(ids, procIds), meas), null, data);
			return meas[0];
		}
		return null;
	}

	/// <summary>
	/// The first step's duration scales with the retry count; the second step's name matches the
	/// "Processing measurement" steps started in internalRun.
	/// </summary>
	public override List<StepInfos> addSteps(List<StepInfos> steps, int bto) {
		for (int i = 0; i < _parameters.getCommands().Length; i++) {
			steps.Add(new StepInfos(5000 * _wijiCom.Retries, "Starting measurement " + i.ToString()));
			steps.Add(new StepInfos(20000, "Processing measurement " + i.ToString()));
		}
		return steps;
	}
}
}
