/*
 * Reads a sensor's parameter blocks over the binary command channel and can also download its echo
 * filter files. internalRun sends either one request or a series of sub-requests, depending on the
 * multipart flag. getFrame3 strips each reply down to its payload. Optional file transfers follow,
 * and everything is packed into a GetParamsResult. setParameters must run before internalRun or
 * addSteps so that _parameters is set; addSteps tolerates a null _parameters, but internalRun does
 * not.
 */
using System;
using com.zalrenex.wijilib.actions.steps;
using System.Collections.Generic;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.binary;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace com.zalrenex.wijilib.actions.impl
{
	public class GetParamsAction : BaseFileAction
	{

		private GetParams _parameters;

		private static readonly byte BASE_COMMAND = 130; // $82
		/// <summary>
		/// Each request is BASE_COMMAND followed by a sub-index. The single-part read uses 0x00 and
		/// the multipart reads use 0x01 to 0x04; replies are matched against BASE_COMMAND alone.
		/// </summary>
		private static readonly byte[] COMMAND = new byte[] { BASE_COMMAND, 0x00 };
		private static readonly byte[] COMMAND1 = new byte[] { BASE_COMMAND, 0x01 };
		private static readonly byte[] COMMAND2 = new byte[] { BASE_COMMAND, 0x02 };
		private static readonly byte[] COMMAND3 = new byte[] { BASE_COMMAND, 0x03 };
		private static readonly byte[] COMMAND4 = new byte[] { BASE_COMMAND, 0x04 };
		private static readonly byte[] COMMAND_MASK = new byte[] { 0x03 };

		private static readonly byte[] emptybyte = new byte[0];

		
		public override Object internalRun()
		{
			byte[] echoFilter = null;
			byte[] fakeEchoFilter = null;
			byte[] paramsRaw = null;
			byte[][] paramsMulti = null;
			{
				StartStep("Getting Parameters from the system");
				byte[] frame;
				// In multipart mode the result array always has four slots, but slot 1 is
				// requested only for level sensors and otherwise stays null in the result. Any
				// empty or null payload aborts the whole action with a command exception.
				if (_parameters.Multipart)
				{
					paramsMulti = new byte[4][];
					frame = _wijiCom.SendAndGetResult(COMMAND1, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);

					paramsMulti[0] = getFrame3(BASE_COMMAND, frame);
					if (paramsMulti[0] is null || paramsMulti[0].Length == 0)
					{
						throw _wijiCom.ExceptionFactory.getCommandException("Getting First Parameter");
					}

					if (DeviceInformations.isLevelSensor(_sensorName))
					{
						frame = _wijiCom.SendAndGetResult(COMMAND2, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
						paramsMulti[1] = getFrame3(BASE_COMMAND, frame);
						if (paramsMulti[1] is null || paramsMulti[1].Length == 0)
						{
							throw _wijiCom.ExceptionFactory.getCommandException("Getting Second Parameter");
						}
					}

					frame = _wijiCom.SendAndGetResult(COMMAND3, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
					paramsMulti[2] = getFrame3(BASE_COMMAND, frame);
					if (paramsMulti[2] is null || paramsMulti[2].Length == 0)
					{
						throw _wijiCom.ExceptionFactory.getCommandException("Getting Third Parameter");
					}

					frame = _wijiCom.SendAndGetResult(COMMAND4, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
					paramsMulti[3] = getFrame3(BASE_COMMAND, frame);
					if (paramsMulti[3] is null || paramsMulti[3].Length == 0)
					{
						throw _wijiCom.ExceptionFactory.getCommandException("Getting First Fourth");
					}
				}
				else
				{
					frame = _wijiCom.SendAndGetResult(COMMAND, _wijiCom.ComTimeout, _wijiCom.Retries, COMMAND_MASK, 5, true);
					paramsRaw = getFrame3(BASE_COMMAND, frame);
					if (paramsRaw is null || paramsRaw.Length == 0)
					{
						throw _wijiCom.ExceptionFactory.getCommandException("Getting Parameters");
					}
				}
				// Both filter files are pulled into memory streams, in this order, after the
				// parameters have been read. The stream's bytes become the result entry; a filter
				// that was not requested stays null.
				if (_parameters.GetEchoFilter)
				{
					FileContainer dest = new();
					dest.Filename = "/CHECK/SPY/TCF.CSV";
					dest.Stream = new MemoryStream();
					this.ReceiveFile(dest);
					echoFilter = ((MemoryStream)dest.Stream).ToArray();
				}
				if (_parameters.GetFakeEchoFilter)
				{
					FileContainer dest = new();
					dest.Filename = "/CHECK/SPY/VIRTUAL_TCF.CSV";
					dest.Stream = new MemoryStream();
					this.ReceiveFile(dest);
					fakeEchoFilter = ((MemoryStream)dest.Stream).ToArray();
				}
			}
			this.StopSteps();
			return new GetParamsResult(paramsRaw, paramsMulti, echoFilter, fakeEchoFilter);

		}

		/// <summary>
		/// Returns null when the reply is missing or shorter than 16 bytes. Returns an empty array
		/// when the first byte is not 0x03, byte 15 is not the expected command, or the sensor id
		/// at offset 3 belongs to another sensor. Otherwise returns the payload from offset 16.
		/// Example: a 40-byte reply whose length field at offset 1 reads 37 gives len 37, minus 13
		/// is 24, so bytes 16 to 39 are copied.
		/// </summary>
		private byte[] getFrame3(int waitedCommand, byte[] datas)
		{
			if ((datas is not null) && (datas.Length >= 16))
			{
				int len = 0;
				int r;
				byte v = datas[0];
				r = 0x03;
				if (v == r)
				{
					len = global::com.zalrenex.Utilities.getInt16(datas, 1);
					// If the declared length disagrees with the bytes actually received, the
					// received size wins. This keeps the copy below inside the array.
					if (len + 3 != datas.Length)
					{
						len = datas.Length - 3;
					}
					if (datas[15] != waitedCommand)
					{
						return emptybyte;
					}
					len -= 13;
					if (!_sensorName.Equals(global::com.zalrenex.Utilities.getIdCapteur(datas, 3), StringComparison.OrdinalIgnoreCase))
					{
						return emptybyte;
					}
					int echoFileSize = global::com.zalrenex.Utilities.getInt32(datas, 11);
					byte[] returnValue = new byte[len];
					Array.Copy(datas, 16, returnValue, 0, len);
					return returnValue;
				}
				return emptybyte;
			}
			return null;
		}

		public override void setParameters(IActionParameters parameters)
		{
			base.setParameters(parameters);
			this._parameters = (GetParams)parameters;
		}

		public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
		{
			// Builds progress weights. Each requested filter file adds one waiting step and one
			// receiving step per possible attempt, using integer division. Example: Retries 2
			// gives r 3; with both filters r2 is 2, so six pairs of steps with weights 10/3/2 = 1
			// and 70/3/2 = 11. When r2 is 0 the loop body, and its division, never runs.
			int r = _wijiCom.Retries + 1;
			if ((_parameters is not null) && (_parameters.Multipart))
			{
				steps.Add(new StepInfos(bto, "Getting Parameters"));
			}
			else
			{
				steps.Add(new StepInfos(bto * 3, "Getting Parameters"));
			}

			int r2 = 0;
			if ((_parameters is not null) && (_parameters.GetEchoFilter))
				r2++;
			if ((_parameters is not null) && (_parameters.GetFakeEchoFilter))
				r2++;
			for (int i = 0; i < r2; i++)
			{
				for (int j = 0; j < r; j++)
				{
					steps.Add(new StepInfos(_wijiCom.ComTimeout, 10/r/r2, "Waiting For answer"));
					steps.Add(new StepInfos(_wijiCom.YModem, 70/r/r2, "Receiving data"));
				}
			}
			return steps;
		}
	}
}
