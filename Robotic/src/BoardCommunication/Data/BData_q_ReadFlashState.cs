/*
 * Decodes the answer to function code 0x71 into a single flag that tells whether a flash is
 * running.
 */
using CommonException.Data;
using Utility;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	public class BData_q_ReadFlashState : BoardData, IBData_q_ReadFlashState {
		#region properties

		public bool rFlashRunning { get; set; }

		#endregion properties

		#region constructor

		public BData_q_ReadFlashState() {
			BoardDataId = "BData_q_ReadFlashState";
			FunctionCode = 0x71;
			rFlashRunning = false;
		}

		#endregion constructor

		#region parse

		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
		{
			ErrorCodesBoardDriverIndex ret = ErrorCodesBoardDriverIndex.NoError;

            base.ParseData(dataArray);

            if (dataArray.Length >= 1)
            {
                // Only the exact value 1 counts as running. A value of 0, 2 or anything else gives
                // false, and later bytes are ignored.
                rFlashRunning = dataArray[0] == 1;
            }
            else
            {
                ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }

            return ret;
		}

		public override string ParsedDataToString() {

			return $"{nameof(rFlashRunning)}={rFlashRunning}";
		}

		#endregion parse
	}
}
