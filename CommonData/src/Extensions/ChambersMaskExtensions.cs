/*
 * Converts between a chamber bitmask and chamber names A1 through H2. Bit i of the mask stands for
 * entry i of the table, in the order A1, A2, B1 and on up to H2.
 */
using System;
using System.Collections.Generic;
using CommonData.EnumTypes;
using CommonException;

namespace CommonData.Extensions
{
    public static class ChambersMaskExtensions
    {
        /// <summary>
        /// Entry i holds the mask 1 &lt;&lt; i, and ConvertToRubyChambersList relies on this order.
        /// </summary>
        private static readonly (int mask, string chamberName)[] chambers =
        {
            ( 0x00000001, "A1" ),
            ( 0x00000002, "A2" ),
            ( 0x00000004, "B1" ),
            ( 0x00000008, "B2" ),
            ( 0x00000010, "C1" ),
            ( 0x00000020, "C2" ),
            ( 0x00000040, "D1" ),
            ( 0x00000080, "D2" ),
            ( 0x00000100, "E1" ),
            ( 0x00000200, "E2" ),
            ( 0x00000400, "F1" ),
            ( 0x00000800, "F2" ),
            ( 0x00001000, "G1" ),
            ( 0x00002000, "G2" ),
            ( 0x00004000, "H1" ),
            ( 0x00008000, "H2" )
        };

        public static List<string> ConvertToRubyChambersList(this int mask)
        {
            var chambersListReporter = new List<string>();
            // Only bits 0 to 15 are examined and higher bits are ignored; for example, mask 0x0005
            // has bits 0 and 2 set, giving ["A1", "B1"].
            for (var i = 0; i < 16; i++)
            {
                // Since chambers[i].mask equals 1 << i, the test is true only when bit i is set.
                if ((mask & (1 << i)) == chambers[i].mask)
                    chambersListReporter.Add(chambers[i].chamberName);
            }

            return chambersListReporter;
        }

        public static int ConvertRubyChamberToBinaryMask(this string chamber)
        {
            // Parses the name without regard to case; the result is 1 shifted by the RubyChamber
            // numeric value, so it agrees with the table above only if that enum follows the same
            // order.
            if (!Enum.TryParse(chamber, true, out CommonDataEnumTypes.RubyChamber res))
                throw new ManagedException($"ConvertRubyChamberToBinaryMask {chamber} is not valid");

            return 1 << (int)res;
        }
    }
}
