/*
 * Serializes four ushort parameters (two hysteresis values, a regulation timeout and a drag
 * overshoot) into the payload of function 0x0E. It logs the same four values by name, in the same
 * order.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_0E_WriteParameters : BoardData, IBData_0E_WriteParameters
    {
        public ushort sPressureTankHysteresis { get; set; }
        public ushort sPressureThermoHysteresis { get; set; }
        public ushort sTimeoutReg { get; set; }
        public ushort sDragOvershoot { get; set; }

        public BData_0E_WriteParameters()
        {
            BoardDataId = "BData_0E_WriteParameters";
            FunctionCode = 0x0E;

            sPressureTankHysteresis = 0;
            sPressureThermoHysteresis = 0;
            sTimeoutReg = 0;
            sDragOvershoot = 0;
        }

        /// <summary>
        /// The fields are written back to back through Conversions.UshortToBytes in a fixed order:
        /// tank hysteresis, thermo hysteresis, timeout, overshoot. There are no ids or lengths, so
        /// inserting or reordering a field shifts every later one. Any value left unset is sent as
        /// 0.
        /// </summary>
        public override byte[] BuildData()
        {
            List<byte> _dataByteList = new List<byte>();
            _dataByteList.AddRange(Conversions.UshortToBytes(sPressureTankHysteresis));
            _dataByteList.AddRange(Conversions.UshortToBytes(sPressureThermoHysteresis));
            _dataByteList.AddRange(Conversions.UshortToBytes(sTimeoutReg));
            _dataByteList.AddRange(Conversions.UshortToBytes(sDragOvershoot));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sPressureTankHysteresis)}={sPressureTankHysteresis}{LogDataSeparator}{nameof(sPressureThermoHysteresis)}={sPressureThermoHysteresis}{LogDataSeparator}{nameof(sTimeoutReg)}={sTimeoutReg}{LogDataSeparator}{nameof(sDragOvershoot)}={sDragOvershoot}";
    }
}
