/*
 * Builds the one-byte payload for function code 0x52 that names the axis whose driver is to be
 * reset, and logs that axis.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	public class BData_R_WriteAxisDriverReset : BoardData, IBData_R_WriteAxisDriverReset {
		#region properties

		public ushort sAxis { get; set; }

		#endregion properties

		#region constructor

		public BData_R_WriteAxisDriverReset() {
			BoardDataId = "BData_R_WriteAxisDriverReset";
			FunctionCode = 0x52;

			sAxis = 0;
		}

        #endregion constructor

        #region parse

        public override byte[] BuildData() {
			// The ushort axis is cast to byte, keeping only its low eight bits, so 257 would be
			// sent as 1.
			List<byte> dataList = new List<byte>() { (byte)sAxis };
			return dataList.ToArray();
		}

		public override string BuiltDataToString() {
			return $"{nameof(sAxis)}={sAxis}";
		}
		#endregion parse
	}
}
