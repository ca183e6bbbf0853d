/*
 * Decodes the one-byte answer to the board request with function code 0x4E into three sensor flags
 * and a door status, and formats them for logging. The constructor sets the request id, the
 * function code and the defaults. ParseData then overwrites all four properties from bits 0 to 3
 * of the first byte. If no byte came back, it leaves them as they were and reports a short answer.
 */
using CommonException.Data;
using Utility;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	public class BData_N_ReadSensorStatus : BoardData, IBData_N_ReadSensorStatus {
		#region properties
		public bool rExternalSensor { get; set; }

		public bool rInternalSensor { get; set; }

        public bool rFlapSensor { get; set; }
        public DoorStatus rDoorSensor { get; set; }



        #endregion properties

        #region constructor

        public BData_N_ReadSensorStatus() {
			BoardDataId = "BData_N_ReadSensorStatus";
			FunctionCode = 0x4E;

            rExternalSensor = false;
            rInternalSensor = false;
            rFlapSensor = false;

            rDoorSensor = DoorStatus.Locked;
        }

		#endregion constructor

		#region parse

		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
			ErrorCodesBoardDriverIndex ret = ErrorCodesBoardDriverIndex.NoError;

            base.ParseData(dataArray);

            // Only the first byte is read; any further bytes are ignored.
            if (dataArray.Length >= 1)
            {
                // The sensor flags are inverted, so a clear bit gives true. Example: byte 0x05
                // gives rInternalSensor false, rExternalSensor true and rFlapSensor false, and bit
                // 3 clear gives Locked.
                rInternalSensor = (dataArray[0] & 0x01) == 0; // 1 = NOK ;   0 = OK
                rExternalSensor = (dataArray[0] & 0x02) == 0;

                rFlapSensor = (dataArray[0] & 0x04) == 0; // 1 = NOK ;   0 = OK


                rDoorSensor = (dataArray[0] & 0x08) == 0x08 ? DoorStatus.Unlocked : DoorStatus.Locked;//1 =Open ;   0=closed
            }
            else
            {
                ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }

            return ret;
		}

		public override string ParsedDataToString() {

            return $"{nameof(rExternalSensor)}={rExternalSensor}" + LogDataSeparator +
                   $"{nameof(rInternalSensor)}={rInternalSensor}" + LogDataSeparator +
                   $"{nameof(rFlapSensor)}={rFlapSensor}" + LogDataSeparator +
                   $"{nameof(rDoorSensor)}={rDoorSensor}";
		}

		#endregion parse
	}
}
