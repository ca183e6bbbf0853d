/*
 * Board data record with two activation flags and a list of PID activation flags whose length the
 * interface does not fix.
 */
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_a_ReadActivationStates : Com232.IBoardData
    {
        bool rAlimActivation { get; set; }
        bool rVntActivation { get; set; }
        List<bool> rPidActivation { get; set; }
    }
}
