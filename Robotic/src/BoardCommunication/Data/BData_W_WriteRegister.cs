using CommonData.EnumTypes;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write a content in a L6470 register in a motor driver
    /// </summary>
    public class BData_W_WriteRegister : BoardData, IBData_W_WriteRegister
    {

        #region Variables-Constructor

        /// <summary>
        /// Variable
        /// </summary>
        public ushort sAxis { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public MotorDriverL6470_Registers.RegisterRef sRegisterNum { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public ushort sRegisterSize { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public uint sRegisterValue { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_W_WriteRegister()
        {
            BoardDataId = nameof(BData_W_WriteRegister);
            FunctionCode = 87;
            sAxis = 0;
            sRegisterNum = default;
            sRegisterSize = 0;
            sRegisterValue = 0;
        }

        #endregion

        #region Class Public Methods

        /// <summary>
        /// Fill the boarddata structure
        /// Override this method to fill Data specific to each command
        /// </summary>
        /// <returns>
        /// List of parameters
        /// </returns>
        public override byte[] BuildData()
        {
            var buffer = new List<byte>();
            buffer.Add((byte)sAxis);
            buffer.Add((byte)sRegisterNum);
            buffer.Add((byte)sRegisterSize);
            // The value is sent big-endian, using 1 to 3 bytes chosen by sRegisterSize; any bits
            // above 24 are dropped.
            if (sRegisterSize > 2)
            {
                buffer.Add((byte)(sRegisterValue >> 16));
            }
            if (sRegisterSize > 1)
            {
                buffer.Add((byte)(sRegisterValue >> 8));
            }
            // The low byte is always sent, so a size of 0 still produces one value byte. Example:
            // size 2 with 0x1234 sends 0x12 then 0x34.
            buffer.Add((byte)(sRegisterValue));
            return buffer.ToArray();
        }

        /// <summary>
        /// To string of the packet built
        /// Override this Method to show parameters
        /// </summary>
        /// <returns></returns>
        public override string BuiltDataToString()
        {
            return $"{nameof(sAxis)}={sAxis}{LogDataSeparator}"
                    + $"{nameof(sRegisterNum)}={sRegisterNum}{LogDataSeparator}"
                    + $"{nameof(sRegisterSize)}={sRegisterSize}{LogDataSeparator}"
                    + $"{nameof(sRegisterValue)}={sRegisterValue}";
        }
        #endregion
    }
}
