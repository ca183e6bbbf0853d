/*
 * Decodes the board's answer to function 0x08 into one 0 or 1 entry per solenoid valve. Each
 * valve's state comes from one bit of the first payload byte, and the log string shows the first
 * three entries.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public class BData_08_ReadSolenoidValveState : BoardData, IBData_08_ReadSolenoidValveState
    {
        public List<int> rSolenoidValveStates { get; set; }

        public BData_08_ReadSolenoidValveState()
        {
            BoardDataId = "BData_08_ReadSolenoidValveState";
            FunctionCode = 0x08;

            rSolenoidValveStates = new List<int>();
            // Pre-fills the list with zeros so ParseData can assign by index, because a List
            // indexer throws when the index is not below Count.
            rSolenoidValveStates.AddRange(new int[BData_07_WriteSolenoidValveState.SOLENOID_VALVE_COUNT]);
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex _ret = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);
            if (dataArray.Length >= 1)
            {
                // Bit i of byte 0 gives valve i, lowest bit first: 0x05 sets entries 0 and 2 to 1
                // and entry 1 to 0. On an empty payload the previous states stay as they were.
                for (int i = 0, mask = 0x01; i < BData_07_WriteSolenoidValveState.SOLENOID_VALVE_COUNT; i++, mask <<= 1)
                    rSolenoidValveStates[i] = ((dataArray[0] & mask) == 0x00 ? 0 : 1);
            }
            else _ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            return _ret;
        }

        public override string ParsedDataToString()
            => $"LockTC1={rSolenoidValveStates[0]}{LogDataSeparator}LockTC2={rSolenoidValveStates[1]}{LogDataSeparator}ClosePinch={rSolenoidValveStates[2]}";
    }
}
