/*
 * Board data record with a LED regulation flag, a float LED temperature and an obsolete float
 * rPcbTemp that implementers must still provide.
 */
using System;
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_B_ReadLedRegul : Com232.IBoardData
    {
        bool rRegulLedActiv { get; set; }

        float rLedsTemp { get; set; }
        [Obsolete("Temperature sensor is deprecated.")]
        float rPcbTemp { get; set; }
    }
}
