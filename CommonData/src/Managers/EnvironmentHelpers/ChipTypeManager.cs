/*
 * Validates chip identification data and generates random barcodes. CheckChipInformation first
 * resolves the chip type through GetChipType, which as shown returns Ruby for any id. It then
 * checks the chamber name and tile index against that type's enums, and the channel against the
 * flash LED enum.
 */
using CommonDataEnumTypes;
using System;

namespace CommonData.Managers.EnvironmentHelpers
{
    /// <summary>
    /// Manager class for ChipType informations.
    /// </summary>
    public static class ChipTypeManager
    {
        /// <summary>
        /// Method to retrieve ChipType.
        /// </summary>
        /// <param name="chipID">Chip Id.</param>
        /// <returns>Type of chip.</returns>
        public static CommonDataEnumTypes.ChipType GetChipType(string chipID)
        {
            return CommonDataEnumTypes.ChipType.Ruby;
        }

        /// <summary>
        /// Method to check basics chip informations.
        /// </summary>
        /// <param name="chipID">Chip Id.</param>
        /// <param name="chamberName">Chamber name.</param>
        /// <param name="channelID">Channel Id.</param>
        /// <param name="indexTile">Tile index.</param>
        /// <returns>OK or KO.</returns>
        public static bool CheckChipInformation(string chipID, string chamberName, string channelID, int indexTile)
        {
            var chipType = GetChipType(chipID);

            bool chamberOk;
            bool channelOk;
            bool tileOk;
            switch (chipType)
            {
                case CommonDataEnumTypes.ChipType.Ruby:
                    {
                        chamberOk = Enum.TryParse(chamberName, out CommonDataEnumTypes.RubyChamber _);
                        // The tile index must be a zero-based position within the count of enum
                        // names; four names, for example, allow 0 to 3.
                        tileOk = indexTile >= 0 && indexTile < Enum.GetNames(typeof(CommonDataEnumTypes.RubyTileImage)).Length;
                        break;
                    }
                case CommonDataEnumTypes.ChipType.S4NiO:
                    {
                        chamberOk = Enum.TryParse(chamberName, out CommonDataEnumTypes.S4NiOChamber _);
                        tileOk = indexTile >= 0 && indexTile < Enum.GetNames(typeof(CommonDataEnumTypes.S4NiOTileImage)).Length;
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            // Enum.TryParse is case-sensitive here and also accepts numeric text.
            channelOk = Enum.TryParse(channelID, out CommonDataEnumTypes.FlashLedsID _);

            if (!chamberOk || !channelOk || !tileOk)
            {
                return false;
            }
            return true;
        }

        public static string GenRandomBarcode()
        {
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so the series runs from 0 to 999998, the
            // campaign from 20 to 22 and the week from 1 to 51.
            int nSerie = rnd.Next(0, 999999);
            int campainId = rnd.Next(20, 23);
            int weekId = rnd.Next(1, 52);

            // Example: campaign 21, week 5 and series 100 give 3 + 47*2105 + 53*100 = 104238. Its
            // remainder mod 97 is 60, so the control number is 37 and the barcode is
            // RD210500010037. The control always lies between 1 and 97.
            int numControl = 97 - ((3 + 47 * ((campainId * 100) + weekId) + 53 * nSerie) % 97);

            return $"RD{campainId:00}{weekId:00}{nSerie:000000}{numControl:00}";
        }
    }
}
