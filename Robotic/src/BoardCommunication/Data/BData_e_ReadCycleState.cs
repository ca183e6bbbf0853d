/*
 * Reads the running state of one heating plate's cycle. BuildData sends the plate as one byte, and
 * ParseData decodes an eight-byte answer into the plate echo, flags, current position, error id
 * and a step counter. Results stay in the r properties until the next parse, and
 * ParsedDataToString logs them.
 */
using CommonData;
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_e_ReadCycleState : BoardData, IBData_e_ReadCycleState
    {
        public CommonDataEnumTypes.HeatingPlateID sHeatingPlate { get; set; }
        /// <summary>
        /// rHeatingPlate is taken from the answer and may differ from the requested sHeatingPlate;
        /// it is not part of the logged text.
        /// </summary>
        public CommonDataEnumTypes.HeatingPlateID rHeatingPlate { get; set; }
        public bool rIsCycleEnded { get; set; }
        public bool rActivation { get; set; }
        public byte rCurrentCyclePos { get; set; }
        public bool rErrorHeatingPlate { get; set; }
        public byte rIdError { get; set; }
        public ushort rStepsSinceStart { get; set; }

        public BData_e_ReadCycleState() : base()
        {
            BoardDataId = nameof(BData_e_ReadCycleState);
            FunctionCode = (byte)ReadWriteFunctionCode.ReadCycleStates;
            sHeatingPlate = 0;
            rHeatingPlate = 0;
            rIsCycleEnded = false;
            rActivation = false;
            rCurrentCyclePos = 0;
            rErrorHeatingPlate = false;
            rIdError = 0;
            rStepsSinceStart = 0;
        }

        public override byte[] BuildData()
        {
            return new List<byte>() { (byte)sHeatingPlate }.ToArray();
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            base.ParseData(dataArray);

            // A shorter answer returns AnswerInsufficientDataLength before any field is touched,
            // so the previous values remain.
            if (dataArray.Length >= 8)
            {
                rHeatingPlate = (CommonDataEnumTypes.HeatingPlateID)dataArray[0];
                // A flag byte counts as true only when it equals exactly 1, so a value of 2 or
                // 0xFF reads as false.
                rIsCycleEnded = dataArray[1] == 1;
                rActivation = dataArray[2] == 1;
                rCurrentCyclePos = dataArray[3];
                rErrorHeatingPlate = dataArray[4] == 1;
                rIdError = dataArray[5];
                // Bytes 6 and 7 make up the step counter; which one is the high byte is decided by
                // Conversions.BytesToUshort.
                rStepsSinceStart = Conversions.BytesToUshort(dataArray[6], dataArray[7]);
            }
            else
            {
                return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return ErrorCodesBoardDriverIndex.NoError;
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sHeatingPlate)}={sHeatingPlate}";
        }

        public override string ParsedDataToString()
        {
            return $"{nameof(rIsCycleEnded)}={rIsCycleEnded}{LogDataSeparator}{nameof(rActivation)}={rActivation}{LogDataSeparator}{nameof(rCurrentCyclePos)}={rCurrentCyclePos}{LogDataSeparator}{nameof(rErrorHeatingPlate)}={rErrorHeatingPlate}{LogDataSeparator}{nameof(rIdError)}={rIdError}{LogDataSeparator}{nameof(rStepsSinceStart)}={rStepsSinceStart}";
        }
    }
}
