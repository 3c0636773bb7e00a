/*
 * Writes parameters and echo filters to a sensor and manages recording around the change. The
 * order matters. Echo filter files are uploaded or deleted first. Recording is stopped if any
 * parameter block touches it, then listed files and, when a start date is set, problematic data
 * files are deleted. Next each parameter block goes out as a binary frame and must be
 * acknowledged, and finally recording is restarted or stopped. Any failed step except the file
 * deletions throws a command exception.
 */
using com.zalrenex.binary;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.zalrenex.wijilib.actions.impl
{
	public class SetParamsAction : BaseDataAction
	{

		private SetParams _parameters;

		public override Object internalRun()
		{
			{
				String name2 = "/CHECK/SPY/TCF_OLD.CSV";
				byte[] echoFilter = _parameters.EchoFilter;
				TreatEchoFile(name2, echoFilter, null);
				String name3 = "/CHECK/SPY/VT_OLD.CSV";
				byte[] fakeEchoFilter = _parameters.FakeEchoFilter;
				TreatEchoFile(name3, fakeEchoFilter, null);
				// RecOff and the later restart are both gated by the same test, so recording is
				// stopped only when it will be reconfigured.
				if (hasTochangeRecording())
				{
					RecOff();
				}				
				if (_parameters.FilesToDelete != null && _parameters.FilesToDelete.Length != 0)
				{
					StartStep("Deleting unwanted files");
					foreach (String file in _parameters.FilesToDelete)
					{
						// The result of each deletion is not checked, so a file that cannot be
						// removed does not stop the action.
						CommandResult ret1 = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.KillFile, file),
												_wijiCom.ComTimeout, true);
					}
				}
				if (hasToDeleteDatas())
				{
					StartStep("Getting StateFile Name");
					BaseState bs = this.GetSensorState(false, false, false, false, true, true, false).InnerState;
					StartStep("Deleting unwanted files (2)");
					DelDatas(null, bs.getDir(), FilesTypeInfos.ProblematicDatas);
				}
				foreach (byte[] newparams in _parameters.Parameters ?? Array.Empty<byte[]>())
				{
					if (newparams is not null && newparams.Length != 0)
					{
						// The frame is the COMMAND byte followed by the block; the copy starts at
						// offset 1 because the frame is one byte longer. The reply must be a
						// matching frame carrying COMMAND_ACK, or the action throws.
						byte[] frame = new byte[newparams.Length + 1];
						frame[0] = COMMAND;
						Array.Copy(newparams, 0, frame, frame.Length - newparams.Length, newparams.Length);
						byte[] respond = this._wijiCom.SendAndGetResult(frame, _wijiCom.ComTimeout, _wijiCom.Retries, null, 1, false);
						if (getFrame2(COMMAND, respond) != COMMAND_ACK)
						{
							throw _wijiCom.ExceptionFactory.getCommandException("Setting Parameter");
						}
					}
				}
				if (hasTochangeRecording())
				{
					if (_parameters.BeginRecording != null)
					{
						StartStep("Starting recording");
						int intValue = -1;
						// A start time in the future becomes a delay in seconds, capped at 255.
						// Example: ten minutes ahead is 600 s, so 255 is sent. A time in the past
						// keeps -1, which falls back to the plain RecPastAndFuture command; that
						// command is also used when the language lacks RecPastAndFuture2.
						if (_parameters.BeginRecording > DateTime.Now)
						{
							TimeSpan ts = (TimeSpan)(_parameters.BeginRecording - DateTime.Now);
							if (ts.TotalSeconds > 255)
							{
								ts = new TimeSpan(0, 0, 255);
							}
							intValue = (int)ts.TotalSeconds;
						}

						CommandResult ret1;
						if (intValue == -1)
						{
							ret1 = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RecPastAndFuture, true), _wijiCom.ComTimeout, true);
						}
						else if (getCurrentLanguage().getCommand(Commands.RecPastAndFuture2) is not null)
						{
							ret1 = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RecPastAndFuture2, intValue), _wijiCom.ComTimeout, true);
						}
						else
						{
							ret1 = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RecPastAndFuture, true), _wijiCom.ComTimeout, true);
						}

						if (ret1.MessageNumber != 0)
						{
							throw _wijiCom.ExceptionFactory.getCommandException("Starting recording" + intValue.ToString());
						}
					}
					else
					{
						StartStep("Starting recording");
						CommandResult ret = this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RecPastAndFuture, false),
												_wijiCom.ComTimeout, true);
						if (ret.MessageNumber != 0)
						{
							throw _wijiCom.ExceptionFactory.getCommandException("Stop recording");
						}
					}
				}
			}
			this.StopSteps();
			return true;
		}

		/// <summary>
		/// A null content leaves the file untouched, empty content deletes it, and anything else is
		/// uploaded under that name. Every call here passes a null bs, so the delete command is
		/// sent without first checking that the file exists.
		/// </summary>
		private void TreatEchoFile(String name, byte[] content, BaseState bs)
		{
			if (content is null)
			{
				return;
			}
			int filesize = content.Length;
			if (filesize == 0)
			{
				if (((bs is null) || bs.getDir().Exists(name)) && (this._wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.KillFile, name),
								   _wijiCom.ComTimeout, true).MessageNumber != 0))
				{
					throw _wijiCom.ExceptionFactory.getCommandException("Problem killing " + name);
				}
			}
			else
			{
				FileContainer fc = new FileContainer();
				fc.Filename = name;
				fc.Stream = new MemoryStream(content);
				this.SendFile(fc);
			}
		}

		private static readonly byte COMMAND = 129; // $81
		private static readonly byte COMMAND_ACK = 6; // $06

		/// <summary>
		/// Returns -100 for a null reply or one under 11 bytes. Returns -1 when the first byte is
		/// not 0x02, byte 9 is not the expected command, or the sensor id at offset 1 does not
		/// match. Otherwise returns byte 10, which the caller compares with COMMAND_ACK.
		/// </summary>
		protected int getFrame2(int waitedCommand, byte[] datas)
		{
			if (datas is not null)
			{
				if (datas.Length < 11)
				{
					return -100;
				}
				if (datas[0] == 0x02)
				{
					if (datas[9] != waitedCommand)
					{
						return -1;
					}
					if (!_sensorName.Equals(global::com.zalrenex.Utilities.getIdCapteur(datas, 1), StringComparison.OrdinalIgnoreCase))
					{
						return -1;
					}
					return datas[10];
				}
				return -1;
			}
			return -100;
		}

		public override void setParameters(IActionParameters parameters)
		{
			base.setParameters(parameters);
			this._parameters = (SetParams)parameters;
		}

		public bool hasToDeleteDatas()
		{
			if (!hasTochangeRecording())
			{
				return false;
			}
			if (_parameters.BeginRecording is not null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when any non-empty parameter block starts with 0x00 or 0x01. Null or empty blocks
		/// are ignored.
		/// </summary>
		public bool hasTochangeRecording()
		{
			if ((_parameters is not null) && (_parameters.Parameters is not null) && (_parameters.Parameters.Length != 0))
			{
				foreach (byte[] newparams in _parameters.Parameters)
				{
					if ((newparams is not null) && (newparams.Length != 0))
					{
						if ((newparams[0] == 0x00) || (newparams[0] == 0x01))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
		{

			// Each non-empty filter adds per-attempt step pairs; an empty filter adds one delete
			// step. r2 is at least 1 inside those branches, so the divisions never divide by zero.
			// Example: Retries 1 gives r 2, and with one filter the weights are 10/2/1 = 5 and
			// 40/2/1 = 20.
			int r = _wijiCom.Retries + 1;
			int r2 = 0;
			if (_parameters is not null)
			{
				if (_parameters.EchoFilter is not null)
					r2++;
				if (_parameters.FakeEchoFilter is not null)
					r2++;
				if (_parameters.EchoFilter is not null)
				{
					if (_parameters.EchoFilter.Length == 0)
					{
						steps.Add(new StepInfos(bto, "Deleting actual echo filter"));
					}
					else
					{
						for (int i = 0; i < r; i++)
						{
							steps.Add(new StepInfos(_wijiCom.ComTimeout, (10/r/r2), "Waiting For answer"));
							steps.Add(new StepInfos(_wijiCom.YModem, (40/r/r2), "Sending Echo Filter"));
						}
					}
				}
				if (_parameters.FakeEchoFilter is not null)
				{
					if (_parameters.FakeEchoFilter.Length == 0)
					{
						steps.Add(new StepInfos(bto, "Deleting actual echo filter"));
					}
					else
					{
						for (int i = 0; i < r; i++)
						{
							steps.Add(new StepInfos(_wijiCom.ComTimeout, (10/r/r2), "Waiting For answer"));
							steps.Add(new StepInfos(_wijiCom.YModem, (40/r/r2), "Sending Echo Filter"));
						}
					}
				}
				if (hasTochangeRecording())
				{
					steps.Add(new StepInfos(bto, "Stopping Recording"));
				}
				if (_parameters.FilesToDelete is not null)
				{
					steps.Add(new StepInfos(bto * _parameters.FilesToDelete.Length, "Delete Unwanted Files"));
				}
				if (hasToDeleteDatas())
				{
					steps.Add(new StepInfos(bto, "Getting StateFile Name"));
					steps.Add(new StepInfos(bto, "Deleting unwanted files (2)"));
				}
				if (_parameters is not null)
				{
					if (_parameters.Parameters is not null)
					{
						steps.Add(new StepInfos(bto * _parameters.Parameters.Length, "Sending Parameters"));
					}
				}
				if (hasTochangeRecording())
				{
					steps.Add(new StepInfos(bto, "Starting Recording"));
				}
			}
			return steps;
		}

	}
}
