/*
 * Serializes two pressure limits, tank first and then thermo, into the payload of function 0x0C
 * and logs them by name.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_0C_WritePressureLimits : BoardData, IBData_0C_WritePressureLimits
    {
        public ushort sPressureTankMax { get; set; }
        public ushort sPressureThermoMax { get; set; }

        public BData_0C_WritePressureLimits()
        {
            BoardDataId = "BData_0C_WritePressureLimits";
            FunctionCode = 0x0C;

            sPressureTankMax = 0;
            sPressureThermoMax = 0;
        }


        /// <summary>
        /// Each limit goes through Conversions.UshortToBytes, and the two results are joined with
        /// no separator, so the receiver can tell them apart only by position. Both limits default
        /// to 0 if left unset.
        /// </summary>
        public override byte[] BuildData()
        {
            List<byte> _dataByteList = new List<byte>();
            _dataByteList.AddRange(Conversions.UshortToBytes(sPressureTankMax));
            _dataByteList.AddRange(Conversions.UshortToBytes(sPressureThermoMax));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sPressureTankMax)}={sPressureTankMax}{LogDataSeparator}{nameof(sPressureThermoMax)}={sPressureThermoMax}";
    }
}
