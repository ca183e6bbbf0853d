/*
 * Holds the settings for one regulation channel, identified by a ThermoID, and serializes them
 * into the payload of function 0x09. BuildData reads the four properties at call time, so they
 * must be set before the frame is built. BuiltDataToString logs the same values by name.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_09_WriteRegulThermo : BoardData, IBData_09_WriteRegulThermo
    {
        public ThermoID sNumThermo { get; set; }
        public bool sActivation { get; set; }
        public ushort sPressureSetPoint { get; set; }
        public float sPressureSlope { get; set; }

        public BData_09_WriteRegulThermo()
        {
            BoardDataId = "BData_09_WriteRegulThermo";
            FunctionCode = 0x09;

            sNumThermo = 0;
            sActivation = false;
            sPressureSetPoint = 0;
            sPressureSlope = 0;
        }

        /// <summary>
        /// Payload order is the ThermoID cast to a byte, 1 or 0 for activation, the set point bytes
        /// from Conversions.UshortToBytes, then the slope bytes from Conversions.FloatToBytes.
        /// There are no field markers, so reordering these steps changes what the receiver finds at
        /// each position.
        /// </summary>
        public override byte[] BuildData()
        {
            List<byte> _dataByteList = new List<byte> { (byte)sNumThermo };
            _dataByteList.Add((byte)(sActivation ? 1 : 0));
            _dataByteList.AddRange(Conversions.UshortToBytes(sPressureSetPoint));
            _dataByteList.AddRange(Conversions.FloatToBytes(sPressureSlope));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sNumThermo)}={sNumThermo}{LogDataSeparator}{nameof(sActivation)}={sActivation}{LogDataSeparator}{nameof(sPressureSetPoint)}={sPressureSetPoint}{LogDataSeparator}{nameof(sPressureSlope)}={sPressureSlope}";
    }
}
