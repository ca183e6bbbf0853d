using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;

namespace Robotic.BoardCommunication
{
    /// <summary>
    /// Provides the board driver of an electronic board
    /// </summary>
    public interface IBoardDriverFactory
    {
        /// <summary>
        /// The parameter is a board identifier, despite its name; the result is the driver for that
        /// board.
        /// </summary>
        IBoardDriver BoardDriver(ElectronicBoardID axisId);
    }
}
