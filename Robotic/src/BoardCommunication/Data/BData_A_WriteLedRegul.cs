/*
 * Serializes the LED regulation switch, the fan switch and a float temperature set point into the
 * payload of function 0x41.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_A_WriteLedRegul : BoardData, IBData_A_WriteLedRegul
    {
        public bool sRegulLedActivation { get; set; }
        public bool sFanActivation { get; set; }
        public float sTempRegulLed { get; set; }

        public BData_A_WriteLedRegul()
        {
            BoardDataId = "BData_A_WriteLedRegul";
            FunctionCode = 0x41;

            sRegulLedActivation = false;
            sFanActivation = false;
            sTempRegulLed = 0;
        }

        public override byte[] BuildData()
        {
            // Each switch becomes one byte, 1 or 0, regulation first and then fan. The temperature
            // follows as the bytes from Conversions.FloatToBytes, and an unset temperature is sent
            // as 0.
            List<byte> _dataByteList = new List<byte> { (byte)(sRegulLedActivation ? 1 : 0), (byte)(sFanActivation ? 1 : 0) };
            _dataByteList.AddRange(Conversions.FloatToBytes(sTempRegulLed));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sRegulLedActivation)}={sRegulLedActivation}{LogDataSeparator}{nameof(sTempRegulLed)}={sTempRegulLed}";
    }
}
