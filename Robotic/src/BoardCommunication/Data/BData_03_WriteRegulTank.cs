/*
 * Write command with function code 3 that carries a tank regulation activation flag and a pressure
 * set point.
 */
using System.Collections.Generic;

using Robotic.Com232;
using CommonException.Data;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_03_WriteRegulTank : BoardData, IBData_03_WriteRegulTank
    {
        public bool sActivation { get; set; }
        public ushort sPressureSetPoint { get; set; }

        public BData_03_WriteRegulTank()
        {
            BoardDataId = nameof(BData_03_WriteRegulTank);
            FunctionCode = 3;
            sActivation = false;
            sPressureSetPoint = 0;
        }

        public override byte[] BuildData()
        {
            // The payload is one activation byte (1 for true, 0 for false), followed by the set
            // point's bytes from UshortToBytes.
            var data = new List<byte> { (byte)(sActivation ? 1 : 0) };

            data.AddRange(sPressureSetPoint.UshortToBytes());

            return data.ToArray();
        }

        public override string BuiltDataToString()
        {
            string dataString = $"{nameof(sActivation)}={sActivation}{LogDataSeparator}{nameof(sPressureSetPoint)}={sPressureSetPoint}";

            return dataString;
        }
    }
}
