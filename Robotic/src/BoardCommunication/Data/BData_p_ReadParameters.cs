/*
 * Decodes a reply into three floats at offsets 0, 4 and 8 and two ushorts at offsets 12 and 14,
 * and logs all five values. Each property holds its last decoded value until a later reply of 16
 * or more bytes replaces it.
 */
using CommonException.Data;
using Utility;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	/// <summary>
	/// Reply holding three 4-byte floats followed by two 2-byte durations, in the same order that
	/// BData_P_WriteParameters sends them.
	/// </summary>
	public class BData_p_ReadParameters : BoardData, IBData_p_ReadParameters {
		#region properties

		/// <summary>
		/// Decoded from bytes 0 to 3 by Conversions.BytesToFloat, in wire order.
		/// </summary>
		public float rMaxTemperature { get; set; }

		public float rMinTemperature { get; set; }
		public float rTolTemperature { get; set; }

		public ushort rStabilityDuration { get; set; }
		public ushort rMaxErrorDuration { get; set; }

		#endregion properties

		#region constructor

		/// <summary>
		/// Uses function code 0x70, the same value that BData_p_WritePinchRequest sets.
		/// </summary>
		public BData_p_ReadParameters() {
			BoardDataId = "BData_p_ReadParameters";
			FunctionCode = 0x70;

			rMaxTemperature = 0;

			rMinTemperature = 0;
			rTolTemperature = 0;

			rStabilityDuration = 0;
			rMaxErrorDuration = 0;
		}

		#endregion constructor

		#region parse

		/// <summary>
		/// base.ParseData runs before the length check, so it sees short replies as well.
		/// </summary>
		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray) {
			base.ParseData(dataArray);

			// Fewer than 16 bytes returns WrongDataLength before any property is changed; extra
			// bytes are ignored.
			if (dataArray.Length < 16) {
				return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
			}

			rMaxTemperature = Conversions.BytesToFloat(dataArray[0], dataArray[1], dataArray[2], dataArray[3]);

			rMinTemperature = Conversions.BytesToFloat(dataArray[4], dataArray[5], dataArray[6], dataArray[7]);
			rTolTemperature = Conversions.BytesToFloat(dataArray[8], dataArray[9], dataArray[10], dataArray[11]);

			// Bytes 12 to 13 and 14 to 15 are each decoded as a ushort, so each duration lies in
			// the range 0 to 65535.
			rStabilityDuration = Conversions.BytesToUshort(dataArray[12], dataArray[13]);
			rMaxErrorDuration = Conversions.BytesToUshort(dataArray[14], dataArray[15]);
			return ErrorCodesBoardDriverIndex.NoError;
		}

		/// <summary>
		/// Logs the five values in the same order they sit in the reply.
		/// </summary>
		public override string ParsedDataToString() {
			return $"{nameof(rMaxTemperature)}={rMaxTemperature}" + LogDataSeparator +

				   $"{nameof(rMinTemperature)}={rMinTemperature}" + LogDataSeparator +
				   $"{nameof(rTolTemperature)}={rTolTemperature}" + LogDataSeparator +

				   $"{nameof(rStabilityDuration)}={rStabilityDuration}" + LogDataSeparator +
				   $"{nameof(rMaxErrorDuration)}={rMaxErrorDuration}";
		}

		#endregion parse
	}
}
