/*
 * Serializes calibration values for one channel, identified by a ThermoID, into the payload of
 * function 0x11. The values are an ADC slope and offset and a ushort DAC value, logged by name.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_11_WriteCalibration : BoardData, IBData_11_WriteCalibration
    {
        public ThermoID sNumThermo { get; set; }
        public float sSlopeADC { get; set; }
        public float sOffsetADC { get; set; }
        public ushort sDAC10V { get; set; }

        public BData_11_WriteCalibration()
        {
            BoardDataId = "BData_11_WriteCalibration";
            FunctionCode = 0x11;

            sNumThermo = 0;
            sSlopeADC = 0;
            sOffsetADC = 0;
            sDAC10V = 0;
        }

        /// <summary>
        /// The order is channel id byte, slope float bytes, offset float bytes, then the DAC ushort
        /// bytes, all through Conversions. This is the same field order BData_12_ReadCalibration
        /// decodes from its answer.
        /// </summary>
        public override byte[] BuildData()
        {
            List<byte> _dataByteList = new List<byte> { (byte)sNumThermo };
            _dataByteList.AddRange(Conversions.FloatToBytes(sSlopeADC));
            _dataByteList.AddRange(Conversions.FloatToBytes(sOffsetADC));
            _dataByteList.AddRange(Conversions.UshortToBytes(sDAC10V));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sNumThermo)}={sNumThermo}{LogDataSeparator}{nameof(sSlopeADC)}={sSlopeADC}{LogDataSeparator}{nameof(sOffsetADC)}={sOffsetADC}{LogDataSeparator}{nameof(sDAC10V)}={sDAC10V}";
    }
}
