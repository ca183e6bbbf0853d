using Robotic.Com232;
using CommonData.EnumTypes;
using CommonException.Data;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Start the bootloader of the electronic board
    /// </summary>
    public class BData_z_WriteStartBootloader : BoardData, IBData_z_WriteStartBootloader
    {

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_z_WriteStartBootloader()
        {
            BoardDataId = nameof(BData_z_WriteStartBootloader);
            // There is no payload; the command consists of function code 122 only.
            FunctionCode = 122;
        }

        #endregion
    }
}
