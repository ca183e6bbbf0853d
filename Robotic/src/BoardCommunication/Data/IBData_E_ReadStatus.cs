/*
 * Board data record that takes a 16-bit axis number and holds that axis's status as separate bool
 * flags. The motor state is the one exception: it is kept as a
 * MotorDriverL6470_Registers.MotorStatus value instead of a flag.
 */
using CommonData;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_E_ReadStatus : Com232.IBoardData
    {
        ushort sAxis { get; set; }

        bool rHiZ { get; set; }
        bool rBUSY { get; set; }
        bool rSW_F { get; set; }
        bool rSW_EVN { get; set; }
        bool rDIR { get; set; }
        /// <summary>
        /// This is the only status field that is not a bool, and its values come from the
        /// MotorStatus enum.
        /// </summary>
        MotorDriverL6470_Registers.MotorStatus rMOT_STATUS { get; set; }
        bool rNOTPERF_CMD { get; set; }
        bool rWRONG_CMD { get; set; }
        bool rUVLO { get; set; }
        bool rTH_WRN { get; set; }
        bool rTH_SD { get; set; }
        bool rOCD { get; set; }
        bool rSTEP_LOSS_A { get; set; }
        bool rSTEP_LOSS_B { get; set; }
        bool rSCK_MOD { get; set; }
    }
}
