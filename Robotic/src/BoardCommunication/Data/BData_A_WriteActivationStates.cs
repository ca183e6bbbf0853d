/*
 * Packs sAlimActivation, sVntActivation and six PID activation flags into one byte sent with
 * function 0x41. BData_a_ReadActivationStates decodes the same bit layout, so any change to the
 * bit positions here must be matched there. The log names list indexes 0 to 5 as PID1 to PID6.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public class BData_A_WriteActivationStates : BoardData, IBData_A_WriteActivationStates
    {
        public bool sAlimActivation { get; set; }
        public bool sVntActivation { get; set; }
        /// <summary>
        /// Must hold at least six entries, because BuildData reads indexes 0 to 5 and the List
        /// indexer throws on a shorter list. Entries past index 5 are ignored.
        /// </summary>
        public List<bool> sPidActivation { get; set; }

        public BData_A_WriteActivationStates()
        {
            BoardDataId = "BData_A_WriteActivationStates";
            FunctionCode = 0x41;

            sAlimActivation = false;
            sVntActivation = false;
            sPidActivation = new List<bool>() { false, false, false, false, false, false };
        }

        public override byte[] BuildData()
        {
            byte _data = 0x00;
            byte _boolToByte_Alim = sAlimActivation ? (byte)1 : (byte)0;
            byte _boolToByte_Vnt = sVntActivation ? (byte)1 : (byte)0;
            byte _boolToByte_Pid5 = sPidActivation[0x05] ? (byte)1 : (byte)0;
            byte _boolToByte_Pid4 = sPidActivation[0x04] ? (byte)1 : (byte)0;
            byte _boolToByte_Pid3 = sPidActivation[0x03] ? (byte)1 : (byte)0;
            byte _boolToByte_Pid2 = sPidActivation[0x02] ? (byte)1 : (byte)0;
            byte _boolToByte_Pid1 = sPidActivation[0x01] ? (byte)1 : (byte)0;
            byte _boolToByte_Pid0 = sPidActivation[0x00] ? (byte)1 : (byte)0;
            // Bit 7 is sAlimActivation, bit 6 is sVntActivation, and bits 5 to 0 are
            // sPidActivation[5] to [0]. For example, Alim on with PID entries 0 and 2 on gives
            // 0x80 | 0x04 | 0x01 = 0x85.
            _data |= (byte)(_boolToByte_Alim << 7);
            _data |= (byte)(_boolToByte_Vnt << 6);
            _data |= (byte)(_boolToByte_Pid5 << 5);
            _data |= (byte)(_boolToByte_Pid4 << 4);
            _data |= (byte)(_boolToByte_Pid3 << 3);
            _data |= (byte)(_boolToByte_Pid2 << 2);
            _data |= (byte)(_boolToByte_Pid1 << 1);
            _data |= (byte)(_boolToByte_Pid0 << 0);

            return new List<byte> { _data }.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sAlimActivation)}={sAlimActivation}{LogDataSeparator}{nameof(sVntActivation)}={sVntActivation}{LogDataSeparator}PID1={sPidActivation[0]}{LogDataSeparator}PID2={sPidActivation[1]}{LogDataSeparator}PID3={sPidActivation[2]}{LogDataSeparator}PID4={sPidActivation[3]}{LogDataSeparator}PID5={sPidActivation[4]}{LogDataSeparator}PID6={sPidActivation[5]}";
    }
}
