using Robotic.Com232;
using System.Collections.Generic;
using CommonData.EnumTypes;
using CommonException.Data;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read status of the axis home search sequence
    /// </summary>
    public class BData_t_ReadAxisHomeSearchStatus : BoardData, IBData_t_ReadAxisHomeSearchStatus
    {

        #region Variables-Constructor

        /// <summary>
        /// Variable
        /// </summary>
        public ushort sAxis { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public int rAxisHomeSearchStatus { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_t_ReadAxisHomeSearchStatus()
        {
            // FunctionCode 116 is also used by the temperature set point read, so the request is
            // told apart by its payload, not by its code alone.
            BoardDataId = nameof(BData_t_ReadAxisHomeSearchStatus);
            FunctionCode = 116;
            sAxis = 0;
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
            // Only the low byte of sAxis is sent, so an axis above 255 is truncated on the wire.
            var buffer = new List<byte> { (byte)sAxis };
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
            // The base parse runs before the length check, so it also sees a short or empty
            // response.
            base.ParseData(dataArray);
            // Index 0 is not read here; the status comes from the second byte, so at least two
            // bytes are needed.
            if (dataArray.Length >= 2)
            {
                // Only one byte is taken, so the status is always in the range 0 to 255 even
                // though the property is an int.
                rAxisHomeSearchStatus = dataArray[1];
            }
            else
            {
                // On a short response the previous status value is kept, so callers must check the
                // returned error before using it.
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
            return $"{nameof(sAxis)}={sAxis}";
        }

        /// <summary>
        /// To string of the packet received
        /// Override this Method to show parameters
        /// </summary>
        /// <returns></returns>
        public override string ParsedDataToString()
        {
            return $"{nameof(rAxisHomeSearchStatus)}={rAxisHomeSearchStatus}";
        }
        #endregion
    }
}
