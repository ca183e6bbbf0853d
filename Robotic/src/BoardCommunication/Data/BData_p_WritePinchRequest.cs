/*
 * Builds a one-byte request that is 1 when sPinchState is Close and 0 for any other value, and
 * logs the requested enum value.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	/// <summary>
	/// One-byte pinch valve command.
	/// </summary>
	public class BData_p_WritePinchRequest : BoardData, IBData_p_WritePinchRequest {
		#region properties

		public PinchRequest sPinchState { get; set; }

		#endregion properties

		#region constructor

		/// <summary>
		/// The default is Open, so a request sent without setting sPinchState carries 0.
		/// </summary>
		public BData_p_WritePinchRequest() {
			BoardDataId = "BData_p_WritePinchRequest";
			FunctionCode = 0x70;

			sPinchState = PinchRequest.Open;
		}

        #endregion constructor

        #region parse

        public override byte[] BuildData() {
			// Only PinchOn sends 1; every other PinchRequest value sends 0.
			List<byte> dataList = new List<byte>() { (byte)((sPinchState == PinchRequest.Close) ? 1 : 0) };
			return dataList.ToArray();
		}

		/// <summary>
		/// Logs the enum name, not the byte sent. Close logs "sPinchState=Close" while 1 goes on
		/// the wire.
		/// </summary>
		public override string BuiltDataToString() {
			return $"{nameof(sPinchState)}={sPinchState}";
		}
		#endregion parse
	}
}
