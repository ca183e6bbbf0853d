/*
 * Pairs an ImfArea with one byte each for red, green and blue, so each channel spans 0 to 255.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_A_WriteSetColor : Com232.IBoardData
    {
        ImfArea sArea {get; set;}

        byte sRed { get; set; }
        byte sGreen { get; set; }
        byte sBlue { get; set; }
    }
}
