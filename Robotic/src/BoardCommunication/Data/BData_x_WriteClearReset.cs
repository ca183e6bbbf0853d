using Robotic.Com232;
using CommonData.EnumTypes;
using CommonException.Data;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Clear the reset flag for the electronic board
    /// </summary>
    public class BData_x_WriteClearReset : BoardData, IBData_x_WriteClearReset
    {

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_x_WriteClearReset()
        {
            BoardDataId = nameof(BData_x_WriteClearReset);
            // There is no payload; the command consists of function code 120 only.
            FunctionCode = 120;
        }

        #endregion
    }
}
