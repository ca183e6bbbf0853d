/*
 * Builds the one-byte request for function code 0x50 that names an axis, and decodes the answer
 * into a step position and an encoder position. ParseData needs at least seven bytes: three for
 * the step count and four for the encoder count.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	public class BData_P_ReadAxisPosition : BoardData, IBData_P_ReadAxisPosition {
		#region properties

		public ushort sAxis { get; set; }

		public int rPositionStep { get; set; }
		public int rPositionEncoder { get; set; }

		#endregion properties

		#region constructor

		public BData_P_ReadAxisPosition() {
			BoardDataId = "BData_P_ReadAxisPosition";
			FunctionCode = 0x50;

			sAxis = 0;

			rPositionStep = 0;
			rPositionEncoder = 0;
		}

		#endregion constructor

		#region parse

		public override byte[] BuildData() {
			// sAxis is cast to byte, so only its low eight bits are sent; axis 256 would go out as
			// 0.
			List<byte> dataList = new List<byte>() { (byte)sAxis };
			return dataList.ToArray();
		}

		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray) {
			ErrorCodesBoardDriverIndex ret = ErrorCodesBoardDriverIndex.NoError;

			base.ParseData(dataArray);

			if (dataArray.Length >= 7) {
				// Only three answer bytes carry the step position. A zero is passed as the first
				// of the four bytes to BytesToUint, and the result is cast to int.
				rPositionStep = (int)Conversions.BytesToUint(0, dataArray[0], dataArray[1], dataArray[2]);
				rPositionEncoder = (int)Conversions.BytesToUint(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
			}
			else {
				ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
			}

			return ret;
		}

		public override string BuiltDataToString() {
			return $"{nameof(sAxis)}={sAxis}";
		}

		public override string ParsedDataToString() {
			return $"{nameof(rPositionStep)}={rPositionStep}" + LogDataSeparator +
				   $"{nameof(rPositionEncoder)}={rPositionEncoder}";
		}

		#endregion parse
	}
}
