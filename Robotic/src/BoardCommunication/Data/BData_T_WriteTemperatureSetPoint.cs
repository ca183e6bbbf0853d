using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write Temperature Set Point for a Thermo-resistance PID
    /// </summary>
    public class BData_T_WriteTemperatureSetPoint : BoardData, IBData_T_WriteTemperatureSetPoint
    {
        #region Variables
        /// <summary>
        /// Variable
        /// </summary>
        public char sCodePID { get; set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float sTemperature { get; set; }

        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public BData_T_WriteTemperatureSetPoint()
        {
            BoardDataId = nameof(BData_T_WriteTemperatureSetPoint);
            // This shares FunctionCode 84 with the axis home search write.
            FunctionCode = 84;
            sCodePID = '0';
            sTemperature = 0;
        }
        #endregion

        #region Class Public Methods
        /// <summary>
        /// Fill the boarddata structure
        /// Override this method to fill Data specific to each command
        /// </summary>
        /// <returns> List of parameters</returns>
        public override byte[] BuildData()
        {
            // The payload is 5 bytes: the PID code character followed by the four bytes of the
            // float. Code '0' addresses all PIDs.
            var buffer = new List<byte> { (byte)sCodePID };
            buffer.AddRange(Conversions.FloatToBytes(sTemperature));

            return buffer.ToArray();
        }

        /// <summary>
        /// To string of the packet built
        /// Override this  Method to show parameters
        /// </summary>
        public override string BuiltDataToString()
        {
            return $"{nameof(sCodePID)}={sCodePID}{LogDataSeparator}"
                    + $"{nameof(sTemperature)}={sTemperature}";
                    
        }

        #endregion
    }
}
