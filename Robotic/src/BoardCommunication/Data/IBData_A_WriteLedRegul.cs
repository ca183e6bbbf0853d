/*
 * Board data record with a LED regulation flag, a float regulation temperature and an obsolete fan
 * flag.
 */
using System;
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_A_WriteLedRegul : Com232.IBoardData
    {
        bool sRegulLedActivation {get;set;}

        /// <summary>
        /// Obsolete members stay part of the contract, so every implementer must still provide this
        /// property even though callers get a warning for using it.
        /// </summary>
        [Obsolete("Fan Activation is now global")]
        bool sFanActivation {get;set;}

        float sTempRegulLed {get;set;}
    }
}
