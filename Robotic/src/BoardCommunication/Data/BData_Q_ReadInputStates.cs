/*
 * Decodes the one-byte answer to the board request with function code 0x51 into a pinch state and
 * two lid states, and formats them for logging. Bits 0, 1 and 2 of the first byte each set one
 * property. If no byte came back, the properties keep their earlier values and a short-answer code
 * is returned.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Utility;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
    public class BData_Q_ReadInputStates : BoardData, IBData_Q_ReadInputStates
    {
        #region properties

        public PinchStatus rPinchState { get; set; }
        public LidStatus rLid1State { get; set; }
        public LidStatus rLid2State { get; set; }

        #endregion properties

        #region constructor

        public BData_Q_ReadInputStates() {
			BoardDataId = "BData_Q_ReadInputStates";

			FunctionCode = 0x51;

			rPinchState = PinchStatus.Open;
			rLid1State = LidStatus.Closed;
			rLid2State = LidStatus.Closed;
		}

		#endregion constructor

		#region parse

		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray) {
			ErrorCodesBoardDriverIndex ret = ErrorCodesBoardDriverIndex.NoError;

			base.ParseData(dataArray);

			if (dataArray.Length >= 1)
            {
                // In all three checks a set bit gives the non-default state. Example: byte 0x03
                // gives NotOpen, rLid1State NotClosed and rLid2State Closed.
                rPinchState = ((dataArray[0] & 0x01) != 0) ? PinchStatus.NotOpen : PinchStatus.Open;  // 1 = ON ; 0 = OFF
                rLid1State = ((dataArray[0] & 0x02) == 0) ? LidStatus.Closed : LidStatus.NotClosed;  // 0 = Close ; 1 = Open
                rLid2State = ((dataArray[0] & 0x04) == 0) ? LidStatus.Closed : LidStatus.NotClosed;  // 0 = Close ; 1 = Open
            }
            else
            {
                ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }

            return ret;
		}


		public override string ParsedDataToString() {
			return $"{nameof(rPinchState)}={rPinchState}" + LogDataSeparator +
				   $"{nameof(rLid1State)}={rLid1State}" + LogDataSeparator +
				   $"{nameof(rLid2State)}={rLid2State}";
		}

		#endregion parse
	}
}
