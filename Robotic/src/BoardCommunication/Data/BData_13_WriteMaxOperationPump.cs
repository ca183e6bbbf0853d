/*
 * Sends function 0x13 with a single ushort, sMaxOperationTime, as its whole payload, and logs it
 * by name.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_13_WriteMaxOperationPump : BoardData, IBData_13_WriteMaxOperationPump
    {
        public ushort sMaxOperationTime { get; set; }

        public BData_13_WriteMaxOperationPump()
        {
            BoardDataId = "BData_13_WriteMaxOperationPump";
            FunctionCode = 0x13;

            sMaxOperationTime = 0;
        }

        /// <summary>
        /// The payload is exactly the bytes Conversions.UshortToBytes returns for the value; an
        /// unset value goes out as 0.
        /// </summary>
        public override byte[] BuildData()
        {
            List<byte> _dataByteList = new List<byte>();
            _dataByteList.AddRange(Conversions.UshortToBytes(sMaxOperationTime));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sMaxOperationTime)}={sMaxOperationTime}";
    }
}
