/*
 * Serialises temperature-regulation settings into the payload for a board request with function
 * code 0x50. The payload is three float values followed by two ushort values. The values go out
 * exactly as set, with no range check in this class, and BuiltDataToString logs them in the same
 * order.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using System.Collections.Generic;
using Utility;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_P_WriteParameters : BoardData, IBData_P_WriteParameters
    {

        #region properties
        /// <summary>
        /// Nothing here checks that the minimum temperature is below the maximum; the board
        /// receives whatever pair is set.
        /// </summary>
        public float sMaxTemperature { get; set; }

        public float sMinTemperature { get; set; }

        public float sRegulationTolerance { get; set; }
        public ushort sStabilizationTime { get; set; } //seconds
        public ushort sMaxTimeError { get; set; }//seconds


        #endregion properties

        #region constructor

        public BData_P_WriteParameters()
        {
            BoardDataId = "BData_P_WriteParameters";

            FunctionCode = 0x50;

            sMaxTemperature = 0;
            sMinTemperature = 0;
            sRegulationTolerance = 0;
            sStabilizationTime = 0;
            sMaxTimeError = 0;
        }

        #endregion constructor

        #region Parse

        public override byte[] BuildData()
        {
            List<byte> dataList = new List<byte>();

            // The call order defines the payload layout: max temperature, min temperature,
            // tolerance, stabilization time, then max error time. Reordering these calls changes
            // what the board reads at each offset.
            dataList.AddRange(Conversions.FloatToBytes(sMaxTemperature));

            dataList.AddRange(Conversions.FloatToBytes(sMinTemperature));

            dataList.AddRange(Conversions.FloatToBytes(sRegulationTolerance));
            dataList.AddRange(Conversions.UshortToBytes(sStabilizationTime));
            dataList.AddRange(Conversions.UshortToBytes(sMaxTimeError));

            return dataList.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sMaxTemperature)}={sMaxTemperature}" + LogDataSeparator +
                   $"{nameof(sMinTemperature)}={sMinTemperature}" + LogDataSeparator +
                   $"{nameof(sRegulationTolerance)}={sRegulationTolerance}" + LogDataSeparator +
                   $"{nameof(sStabilizationTime)}={sStabilizationTime}" + LogDataSeparator +
                   $"{nameof(sMaxTimeError)}={sMaxTimeError}";
        }

        #endregion parse
    }
}
