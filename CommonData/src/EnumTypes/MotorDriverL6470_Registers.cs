/*
 * Lookup tables and enums describing a stepper motor driver's registers: each register's
 * identifier and byte width, the bit masks of its status word, the motor states, and display names
 * for a subset of registers. RegisterByteSize and InitRegistersNames are both keyed by
 * RegisterRef. A register added to the enum needs an entry in each table where it should be found,
 * because indexing a missing key throws.
 */
using System.Collections.Generic;

namespace CommonData.EnumTypes
{
    public static class MotorDriverL6470_Registers
    {
        /// <summary>
        /// Width in bytes of each register's value; for example, ABS_POS is 3 bytes, so its value
        /// spans 24 bits. Every RegisterRef member has an entry here, 25 in all.
        /// </summary>
        public static Dictionary<RegisterRef, ushort> RegisterByteSize = new()
        {
            {RegisterRef.ABS_POS, 3},
            {RegisterRef.EL_POS, 2},
            {RegisterRef.MARK, 3},
            {RegisterRef.SPEED, 3},
            {RegisterRef.ACC, 2},
            {RegisterRef.DEC, 2},
            {RegisterRef.MAX_SPEED, 2},
            {RegisterRef.MIN_SPEED, 2},
            {RegisterRef.KVAL_HOLD, 1},
            {RegisterRef.KVAL_RUN, 1},
            {RegisterRef.KVAL_ACC, 1},
            {RegisterRef.KVAL_DEC, 1},
            {RegisterRef.INT_SPEED, 2},
            {RegisterRef.ST_SLP, 1},
            {RegisterRef.FN_SLP_ACC, 1},
            {RegisterRef.FN_SLP_DEC, 1},
            {RegisterRef.K_THERM, 1},
            {RegisterRef.ADC_OUT, 1},
            {RegisterRef.OCD_TH, 1},
            {RegisterRef.STALL_TH, 1},
            {RegisterRef.FS_SPD, 2},
            {RegisterRef.STEP_MODE, 1},
            {RegisterRef.ALARM_EN, 1},
            {RegisterRef.CONFIG, 2},
            {RegisterRef.STATUS, 2},
        };

        /// <summary>
        /// Register identifiers numbered 1 to 25. The values are explicit, so reordering the
        /// members does not change them.
        /// </summary>
        public enum RegisterRef
        {
            ABS_POS = 1,
            EL_POS = 2,
            MARK = 3,
            SPEED = 4,
            ACC = 5,
            DEC = 6,
            MAX_SPEED = 7,
            MIN_SPEED = 8,
            KVAL_HOLD = 9,
            KVAL_RUN = 10,
            KVAL_ACC = 11,
            KVAL_DEC = 12,
            INT_SPEED = 13,
            ST_SLP = 14,
            FN_SLP_ACC = 15,
            FN_SLP_DEC = 16,
            K_THERM = 17,
            ADC_OUT = 18,
            OCD_TH = 19,
            STALL_TH = 20,
            FS_SPD = 21,
            STEP_MODE = 22,
            ALARM_EN = 23,
            CONFIG = 24,
            STATUS = 25
        }

        /// <summary>
        /// Bit masks within the 16-bit status word. Test a flag with (status &amp; (int)flag) != 0.
        /// </summary>
        public enum StatusRegisterFlags
        {
            HiZ = 0x0001,
            BUSY = 0x0002,
            SW_F = 0x0004,
            SW_EVN = 0x0008,
            DIR = 0x0010,
            /// <summary>
            /// This member is a two-bit field (bits 5 and 6), not a single flag. Masking with
            /// 0x0060 and shifting right by 5 gives a value from 0 to 3.
            /// </summary>
            MOT_STATUS = 0x0060,
            NOTPERF_CMD = 0x0080,
            WRONG_CMD = 0x0100,
            UVLO = 0x0200,
            TH_WRN = 0x0400,
            TH_SD = 0x0800,
            OCD = 0x1000,
            STEP_LOSS_A = 0x2000,
            STEP_LOSS_B = 0x4000,
            SCK_MOD = 0x8000
        }

        /// <summary>
        /// Four states with implicit values 0 to 3, the same range as the two-bit MOT_STATUS field.
        /// </summary>
        public enum MotorStatus
        {
            Stopped,
            Acceleration,
            Deceleration,
            ConstantSpeed
        }

        /// <summary>
        /// Display names for 13 of the 25 registers. Indexing with a register outside this set,
        /// such as ABS_POS, throws KeyNotFoundException, so use TryGetValue when the key may be
        /// absent.
        /// </summary>
        public static Dictionary<RegisterRef, string> InitRegistersNames = new()
        {
            {RegisterRef.FS_SPD, "FullStepSpeed"},
            {RegisterRef.KVAL_ACC, "AccelerationKVAL"},
            {RegisterRef.KVAL_DEC, "DecelerationKVAL"},
            {RegisterRef.KVAL_HOLD, "HoldKVAL"},
            {RegisterRef.KVAL_RUN, "ConstantSpeedKVAL"},
            {RegisterRef.OCD_TH, "OvercurrentThreshold"},
            {RegisterRef.STALL_TH, "StallThreshold"},
            {RegisterRef.ST_SLP, "BemfCompensationStartSlope"},
            {RegisterRef.FN_SLP_ACC, "BemfCompensationAccSlope"},
            {RegisterRef.FN_SLP_DEC, "BemfCompensationDecSlope"},
            {RegisterRef.CONFIG, "Config"},
            {RegisterRef.INT_SPEED, "BemfCompensationIntersectSpeed"},
            {RegisterRef.STEP_MODE, "StepMode"},
        };
    }
}
