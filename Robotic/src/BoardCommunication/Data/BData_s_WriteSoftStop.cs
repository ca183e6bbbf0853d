/*
 * Builds the one-byte payload for function code 0x73 that names the axis to stop softly, and logs
 * that axis.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	public class BData_s_WriteSoftStop : BoardData, IBData_s_WriteSoftStop {
		#region properties

		public ushort sAxis { get; set; }

		#endregion properties

		#region constructor

		public BData_s_WriteSoftStop() {
			BoardDataId = "BData_s_WriteSoftStop";
			FunctionCode = 0x73;

			sAxis = 0;
		}

		#endregion constructor

		#region parse

		public override byte[] BuildData() {
			// Only the low eight bits of sAxis are sent, so values above 255 wrap: 300 goes out as
			// 44.
			List<byte> dataList = new List<byte>() { (byte)sAxis };
			return dataList.ToArray();
		}

		public override string BuiltDataToString() {
			return $"{nameof(sAxis)}={sAxis}";
		}

		#endregion parse
	}
}
