/*
 * Holds one axis-status exchange with the board: BuildData sends the axis number as one byte, and
 * ParseData turns the two status bytes of the answer into boolean flags and the motor-status enum.
 * Several flags are read as active low, so they are true when their bit is clear; the rest are
 * true when their bit is set. ParsedDataToString then logs every decoded field by name.
 */
using CommonData;
using CommonData.EnumTypes;
using CommonException.Data;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_E_ReadStatus : BoardData, IBData_E_ReadStatus
    {
        public ushort sAxis { get; set; }
        public bool rHiZ { get; set; }
        public bool rBUSY { get; set; }
        public bool rSW_F { get; set; }
        public bool rSW_EVN { get; set; }
        public bool rDIR { get; set; }
        public MotorDriverL6470_Registers.MotorStatus rMOT_STATUS { get; set; }
        public bool rNOTPERF_CMD { get; set; }
        public bool rWRONG_CMD { get; set; }
        public bool rUVLO { get; set; }
        public bool rTH_WRN { get; set; }
        public bool rTH_SD { get; set; }
        public bool rOCD { get; set; }
        public bool rSTEP_LOSS_A { get; set; }
        public bool rSTEP_LOSS_B { get; set; }
        public bool rSCK_MOD { get; set; }

        /// <summary>
        /// The flags start false and the status starts at value 0 until an answer has been parsed.
        /// </summary>
        public BData_E_ReadStatus() : base()
        {
            BoardDataId = nameof(BData_E_ReadStatus);
            FunctionCode = (byte)ReadWriteFunctionCode.ReadAxisDriverStatus;
            sAxis = 0;
            rHiZ = false;
            rBUSY = false;
            rSW_F = false;
            rSW_EVN = false;
            rDIR = false;
            rMOT_STATUS = 0;
            rNOTPERF_CMD = false;
            rWRONG_CMD = false;
            rUVLO = false;
            rTH_WRN = false;
            rTH_SD = false;
            rOCD = false;
            rSTEP_LOSS_A = false;
            rSTEP_LOSS_B = false;
            rSCK_MOD = false;
        }

        public override byte[] BuildData()
        {
            return new List<byte>() { (byte)sAxis }.ToArray();
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex error = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);

            // At least two bytes are needed because byte 0 and byte 1 are both read; a shorter
            // answer leaves the previous values untouched and returns
            // AnswerInsufficientDataLength.
            if (dataArray.Length > 1)
            {
                rSCK_MOD = (dataArray[0] & 0x80) != 0;
                // STEP_LOSS_B, STEP_LOSS_A, OCD, TH_SD, TH_WRN and UVLO are true when their bit is
                // 0. A first byte of 0xFF makes all six false, while 0x80 makes them true along
                // with SCK_MOD.
                rSTEP_LOSS_B = (dataArray[0] & 0x40) == 0;
                rSTEP_LOSS_A = (dataArray[0] & 0x20) == 0;
                rOCD = (dataArray[0] & 0x10) == 0;
                rTH_SD = (dataArray[0] & 0x08) == 0;
                rTH_WRN = (dataArray[0] & 0x04) == 0;
                rUVLO = (dataArray[0] & 0x02) == 0;
                rWRONG_CMD = (dataArray[0] & 0x01) != 0;
                rNOTPERF_CMD = (dataArray[1] & 0x80) != 0;
                // Bits 6 and 5 of byte 1 give a two-bit motor status from 0 to 3; for example,
                // 0x40 masks to 0x40 and shifts down to 2.
                rMOT_STATUS = (MotorDriverL6470_Registers.MotorStatus)((dataArray[1] & 0x60) >> 5);
                rDIR = (dataArray[1] & 0x10) != 0;
                rSW_EVN = (dataArray[1] & 0x08) != 0;
                rSW_F = (dataArray[1] & 0x04) != 0;
                // BUSY is also read active low: a clear bit 1 in byte 1 means busy.
                rBUSY = (dataArray[1] & 0x02) == 0;
                rHiZ = (dataArray[1] & 0x01) != 0;
            }
            else
            {
                error = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return error;
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sAxis)}={sAxis}";
        }
        public override string ParsedDataToString()
        {
            return $"{nameof(rHiZ)}={rHiZ}{LogDataSeparator}{nameof(rBUSY)}={rBUSY}{LogDataSeparator}{nameof(rSW_F)}={rSW_F}{LogDataSeparator}{nameof(rSW_EVN)}={rSW_EVN}{LogDataSeparator}{nameof(rDIR)}={rDIR}{LogDataSeparator}{nameof(rMOT_STATUS)}={rMOT_STATUS}{LogDataSeparator}{nameof(rNOTPERF_CMD)}={rNOTPERF_CMD}{LogDataSeparator}{nameof(rWRONG_CMD)}={rWRONG_CMD}{LogDataSeparator}{nameof(rUVLO)}={rUVLO}{LogDataSeparator}{nameof(rTH_WRN)}={rTH_WRN}{LogDataSeparator}{nameof(rTH_SD)}={rTH_SD}{LogDataSeparator}{nameof(rOCD)}={rOCD}{LogDataSeparator}{nameof(rSTEP_LOSS_A)}={rSTEP_LOSS_A}{LogDataSeparator}{nameof(rSTEP_LOSS_B)}={rSTEP_LOSS_B}{LogDataSeparator}{nameof(rSCK_MOD)}={rSCK_MOD}";
        }
    }
}
