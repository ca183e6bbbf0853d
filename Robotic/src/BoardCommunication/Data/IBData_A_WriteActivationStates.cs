/*
 * Board data record with two activation flags and a list of PID activation flags whose length the
 * interface does not fix.
 */
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_A_WriteActivationStates : Com232.IBoardData
    {
        bool sAlimActivation {get;set;}
        bool sVntActivation { get;set;}
        List<bool> sPidActivation  { get;set;}
    }
}
