using Robotic.Com232;
using CommonData.EnumTypes;
using CommonException.Data;
using System.Text;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read firmware version of a board (electronic card)
    /// </summary>
    public class BData_V_ReadVersion : BoardData, IBData_V_ReadVersion
    {

        #region Variables-Constructor

        /// <summary>
        /// Variable containing the three firmware version
        /// </summary>
        public string rVersion { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_V_ReadVersion()
        {
            BoardDataId = nameof(BData_V_ReadVersion);
            FunctionCode = 86;
            rVersion = "?.??";
        }

        #endregion

        #region Class Public Methods

        /// <summary>
        /// Parse received frame from the electronic board
        /// </summary>
        /// <param name="dataArray">Data in the frame from the board</param>
        /// <returns>Error code</returns>
        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            var err = ErrorCodesBoardDriverIndex.NoError;
            // An empty frame is rejected; any non-empty frame is accepted as a version of whatever
            // length it has.
            if (dataArray.Length >= 1)
            {
                base.ParseData(dataArray);
                // The whole frame is decoded with the platform default encoding, with no trimming,
                // so any padding bytes become part of the string.
                rVersion = Encoding.Default.GetString(dataArray);
            }
            else
            {
                err = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return err;
        }

        /// <summary>
        /// To string of the packet received
        /// </summary>
        public override string ParsedDataToString()
        {
            return "rVersion=" + rVersion;
        }
        #endregion
    }
}
