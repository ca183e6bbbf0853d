using CommonData.EnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;


namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read content of a L6470 register in a motor driver
    /// </summary>
    public class BData_w_ReadRegister : BoardData, IBData_w_ReadRegister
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
        public uint rRegisterValue { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_w_ReadRegister()
        {
            BoardDataId = nameof(BData_w_ReadRegister);
            // The request is three single bytes: axis, register number and size. Values above 255
            // are truncated.
            FunctionCode = 119;
            sAxis = 0;
            sRegisterNum = default;
            sRegisterSize = 0;
            rRegisterValue = 0x00;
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
            var buffer = new List<byte> { (byte)sAxis, (byte)sRegisterNum, (byte)sRegisterSize };
            return buffer.ToArray();
        }

        /// <summary>
        /// Parse received data
        /// Specific to each command
        /// </summary>
        /// <param name="dataArray">Data received from Board</param>
        /// <returns></returns>
        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            var err = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);
            // Three bytes are always required, even when sRegisterSize asks for fewer.
            if (dataArray.Length >= 3)
            {
                // The bytes are assembled big-endian, using as many as sRegisterSize asks for, up
                // to a maximum of three.
                rRegisterValue = dataArray[0];
                if (sRegisterSize > 1)
                {
                    // For example, size 2 with bytes 0x12 and 0x34 gives 0x1234; size 3 with bytes
                    // 0x12, 0x34 and 0x56 gives 0x123456.
                    rRegisterValue = (rRegisterValue << 8) | dataArray[1];
                    if (sRegisterSize > 2)
                    {
                        // A size greater than 3 still reads only three bytes, so the value never
                        // exceeds 24 bits.
                        rRegisterValue = (rRegisterValue << 8) | dataArray[2];
                    }
                }
            }
            else
            {
                err = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return err;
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
                    + $"{nameof(sRegisterSize)}={sRegisterSize}";
        }

        /// <summary>
        /// To string of the packet received
        /// Override this Method to show parameters
        /// </summary>
        /// <returns></returns>
        public override string ParsedDataToString()
        {
            return $"{nameof(rRegisterValue)}={rRegisterValue}";
        }
        #endregion
    }
}
