/*
 * Decodes the single-byte answer to function 0x61 into rAlimActivation, rVntActivation and six PID
 * flags. It uses the layout BData_A_WriteActivationStates packs: bit 7, bit 6, then bits 5 to 0
 * for rPidActivation[5] to [0]. The log names indexes 0 to 5 as PID1 to PID6.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public class BData_a_ReadActivationStates : BoardData, IBData_a_ReadActivationStates
    {
        public bool rAlimActivation { get; set; }
        public bool rVntActivation { get; set; }
        public List<bool> rPidActivation { get; set; }

        public BData_a_ReadActivationStates()
        {
            BoardDataId = "BData_a_ReadActivationStates";
            FunctionCode = 0x61;

            rAlimActivation = false;
            rVntActivation = false;
            // Six entries are created so ParseData can assign indexes 0 to 5 in place.
            rPidActivation = new List<bool>() { false, false, false, false, false, false };
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            base.ParseData(dataArray);
            // An empty payload returns AnswerInsufficientDataLength before any property changes,
            // so the earlier values remain.
            if (dataArray.Length < 1)
                return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;

            // For example, 0x85 sets rAlimActivation, rPidActivation[2] and rPidActivation[0] true
            // and every other flag false. Bytes after the first are ignored.
            rAlimActivation = (dataArray[0] & 0x80) != 0;
            rVntActivation = (dataArray[0] & 0x40) != 0;
            rPidActivation[0x05] = (dataArray[0] & 0x20) != 0;
            rPidActivation[0x04] = (dataArray[0] & 0x10) != 0;
            rPidActivation[0x03] = (dataArray[0] & 0x08) != 0;
            rPidActivation[0x02] = (dataArray[0] & 0x04) != 0;
            rPidActivation[0x01] = (dataArray[0] & 0x02) != 0;
            rPidActivation[0x00] = (dataArray[0] & 0x01) != 0;

            return ErrorCodesBoardDriverIndex.NoError;
        }

        public override string ParsedDataToString()
            => $"{nameof(rAlimActivation)}={rAlimActivation}{LogDataSeparator}{nameof(rVntActivation)}={rVntActivation}{LogDataSeparator}PID1={rPidActivation[0]}{LogDataSeparator}PID2={rPidActivation[1]}{LogDataSeparator}PID3={rPidActivation[2]}{LogDataSeparator}PID4={rPidActivation[3]}{LogDataSeparator}PID5={rPidActivation[4]}{LogDataSeparator}PID6={rPidActivation[5]}";
    }
}
