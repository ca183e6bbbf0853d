/*
 * Write command with function code 7 that packs the states of three solenoid valves into a single
 * bit-mask byte.
 */
using System.Collections.Generic;

using Robotic.Com232;
using System.Linq;

namespace Robotic.BoardCommunication.Data
{
    public class BData_07_WriteSolenoidValveState : BoardData, IBData_07_WriteSolenoidValveState
    {

        /// <summary>
        /// BuildData reads this many entries from sSolenoidValveStates, so a replacement list must
        /// hold at least that many; the index constants name each valve's position.
        /// </summary>
        public static int SOLENOID_VALVE_COUNT = 3;
        public static int SV_LOCK_TC1_IDX = 0;
        public static int SV_LOCK_TC2_IDX = 1;
        public static int SV_CLOSE_PINCH_IDX = 2;

        public List<int> sSolenoidValveStates { get; set; }

        public BData_07_WriteSolenoidValveState()
        {
            BoardDataId = nameof(BData_07_WriteSolenoidValveState);
            FunctionCode = 7;

            sSolenoidValveStates = new List<int>();
            sSolenoidValveStates.AddRange(new int[SOLENOID_VALVE_COUNT]);
        }

        public override byte[] BuildData()
        {
            var data = new List<byte>();
            byte array = 0;

            // Valve i sets bit i when its state is nonzero, so any nonzero value counts as on. For
            // example, states {1, 0, 7} give 1 | 4 = 5.
            for (int i = 0, compute = 1; i < SOLENOID_VALVE_COUNT; i++, compute = compute << 1)
            {
                array |= (sSolenoidValveStates[i] == 0 ? (byte)0 : (byte)compute);
            }
            data.Add(array);
            return data.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"LockTC1={sSolenoidValveStates[SV_LOCK_TC1_IDX]}{LogDataSeparator}" +
                   $"LockTC2={sSolenoidValveStates[SV_LOCK_TC2_IDX]}{LogDataSeparator}" +
                   $"ClosePinch={sSolenoidValveStates[SV_CLOSE_PINCH_IDX]}";
        }

    }
}
