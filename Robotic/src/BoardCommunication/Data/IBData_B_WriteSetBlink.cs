/*
 * Board data record for one ImfArea with two RGB colours, each channel a byte from 0 to 255, and a
 * 16-bit delay per colour, so each delay is at most 65535.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_B_WriteSetBlink : Com232.IBoardData
    {
        ImfArea sArea {get; set;}

        byte sRed1 { get; set; }
        byte sGreen1 { get; set; }
        byte sBlue1 { get; set; }
        ushort sDelay1 { get; set; }

        byte sRed2 { get; set; }
        byte sGreen2 { get; set; }
        byte sBlue2 { get; set; }
        ushort sDelay2 { get; set; }
    }
}
