/*
 * Decodes the answer to function code 0x73 into two temperatures, lid lock and unlock flags, and a
 * fan speed. ParseData needs at least 11 bytes: a float from bytes 0 to 3, another from bytes 4 to
 * 7, a status byte at 8 and a two-byte speed at 9 and 10. A shorter answer returns early and
 * leaves all properties unchanged.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Utility;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
    public class BData_s_ReadOtherDatas : BoardData, IBData_s_ReadOtherDatas
    {
        #region properties


        public float rHeatsinkTemperature { get; set; }

        public float rBoardTemperature { get; set; }

        public LidLockStatus rLidLocked { get; set; }
        public LidUnlockStatus rLidUnlocked { get; set; }

        public ushort rFanSpeed { get; set; }

        #endregion properties

        #region constructor

        public BData_s_ReadOtherDatas() {
			BoardDataId = "BData_s_ReadOtherDatas";
			FunctionCode = 0x73;

			rHeatsinkTemperature  = 0;
			rBoardTemperature  = 0;

			rLidUnlocked = LidUnlockStatus.NotUnlocked;
            rLidLocked = LidLockStatus.NotLocked;

            rFanSpeed = 0;
		}

		#endregion constructor

		#region parse

		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray) {
			// The base class gets the raw answer before the length check, so it also sees answers
			// that are rejected here.
			base.ParseData(dataArray);

			if (dataArray.Length < 11) {
				return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
			}

			rHeatsinkTemperature  = Conversions.BytesToFloat (dataArray[0], dataArray[1], dataArray[2], dataArray[3]);

			rBoardTemperature  = Conversions.BytesToFloat (dataArray[4], dataArray[5], dataArray[6], dataArray[7]);

            // Bits 0 and 1 are read independently, so an answer can report locked and unlocked
            // together, or neither. Example: byte 0x01 gives Unlocked and NotLocked.
            rLidUnlocked = ((dataArray[8] & (1 << 0)) != 0) ? LidUnlockStatus.Unlocked : LidUnlockStatus.NotUnlocked;
            rLidLocked = ((dataArray[8] & (1 << 1)) != 0) ? LidLockStatus.Locked : LidLockStatus.NotLocked;

			rFanSpeed = Conversions.BytesToUshort(dataArray[9], dataArray[10]);
			return ErrorCodesBoardDriverIndex.NoError;
		}

		public override string ParsedDataToString() {
			return $"{nameof(rHeatsinkTemperature)}={rHeatsinkTemperature}" + LogDataSeparator +

				   $"{nameof(rBoardTemperature)}={rBoardTemperature}" + LogDataSeparator +
				   $"{nameof(rLidLocked)}={rLidLocked}" + LogDataSeparator +
				   $"{nameof(rLidUnlocked)}={rLidUnlocked}" + LogDataSeparator +
				   $"{nameof(rFanSpeed)}={rFanSpeed}";
		}

		#endregion parse
	}
}
