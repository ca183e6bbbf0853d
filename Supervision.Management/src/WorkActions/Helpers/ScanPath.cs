using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using Robotic.Optical;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Supervision.Management.WorkActions.Helpers
{
    /// <summary>
    /// Helper to evaluate the motor move path to be done between snap of images.
    /// Based on Chip type, open optic channel list with hardware ledsID position, compute the minimal moves to reach every ledsId snapshot position.
    /// For RubyChip, 32 tiles to scan, 11 ledsId molar axis positions.
    /// There is 9 holes per 256x700 tile, with 50µm intervals and 300µm from physical limit for x and y.
    /// 
    /// The Led molar X stage is set either at the leftmost or rightmost position, depending on the reading side (to limit up to 7 bidirectionnal molar moves).
    /// White one ledsId is reading along a column, at end of the row, molar move is set.
    /// Next row read is peformed by moving IPC in reversal direction, and a molar move for next scan column at start.
    /// 
    /// /!\For S4NiO, next chamber must have been positionned ... or further implementation (block lateral move of ribbon with chuck anti collision...)
    /// </summary>
    public static class ScanPath
    {
        /// <summary>
        //Compute to read from firstsensible Hw Led position : left (1) or right (-1)
        /// </summary>
        /// <returns></returns>
        private static int ComputeFirstSensHWMoveLed(Dictionary<FlashLedsID, LedFeatures> mappingLeds,
            List<Channel> ScanProgChannels, OpticalLedsHwIndexPositions ActualHwPos)
        {
            int FirstSensMove = 1;
            int minMove = int.MaxValue;
            int maxMove = int.MinValue;

            // Checked first so an empty list is reported clearly instead of falling into the
            // overflow described below.
            if (ScanProgChannels.Count == 0)
            {
                throw new CommonException.ManagedException("Scanning Channel list empty !");
            }

            foreach (var item in ScanProgChannels)
            {
                int move = 0;

                if (mappingLeds.ContainsKey(item.IlluminationID))
                {

                    // Signed distance from the current hardware position; negative means the LED
                    // lies to the left of it.
                    move = (int)mappingLeds[item.IlluminationID].HwIdxPos - (int)ActualHwPos;


                    if (move < minMove)
                    {
                        minMove = move;
                    }
                    if (move > maxMove)
                    {
                        maxMove = move;
                    }
                }

            }

            // Ties choose the left side. If no channel has an entry in mappingLeds, minMove stays
            // int.MaxValue and maxMove int.MinValue; Math.Abs(int.MinValue) then throws
            // OverflowException.
            if (Math.Abs(maxMove) >= Math.Abs(minMove))
            {
                FirstSensMove = 1; // read from left side
            }
            else
            {
                FirstSensMove = -1;// read from right side
            }

            return FirstSensMove;
        }

        /// <summary>
        /// Check if scanning should be done at this location
        /// </summary>
        /// <param name="ChamberName">Chamber name</param>
        /// <param name="type">Chip type (ruby or S4NiO)</param>
        /// <returns>true if should be done</returns>
        public static bool IsChamberToScan(ChipType type, string ChamberName, int mask)
        {
            bool ret = false;
            switch (type)
            {
                case ChipType.Ruby:
                    // Enum.Parse throws if the name is not a RubyChamber member. The enum value is
                    // used as the bit number in mask, so values of 32 or more wrap around because
                    // C# masks the shift count for int.
                    int chamberIdx = (int)Enum.Parse(typeof(RubyChamber), ChamberName);
                    if ((1 << chamberIdx & mask) != 0)
                    {
                        ret = true;
                    }
                    break;
                case ChipType.S4NiO:
                    int chamberIdx2 = (int)Enum.Parse(typeof(S4NiOChamber), ChamberName);
                    if ((1 << chamberIdx2 & mask) != 0)
                    {
                        ret = true;
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Compute optimized list of location & led to read
        /// </summary>
        /// <param name="chipType">Chip type (ruby or S4Nio)</param>
        /// <param name="scanProg">Scan prog desciption</param>
        /// <param name="mappingLeds">Led features list</param>
        /// <returns>List of ScanPath.TilePathInfos</returns>
        /// <exception cref="NotImplementedException"></exception>
        public static List<TilePathInfos> ComputeImagePathOrder(ChipType chipType, ScanningForm scanProg,
            Dictionary<FlashLedsID, LedFeatures> mappingLeds,
            OpticalLedsHwIndexPositions LastMoveHwLedPos, int chambersMaskToScan)
        {
            string tileImageFormatEnumTile = "{0}_{1}{2}_{3}";//RubyTile or S4NiOTile_A_1_2 or RubyTile_A_1_2
            string tileImageEnum = "RubyTile";
            int nbMajorAxisChamberColumn = 8;
            int nbMinorAxisChamberLine = 2;
            int NbTilePerChamber = Enum.GetValues(typeof(RubyTileImage)).Length;

            if (chipType == ChipType.S4NiO)
            {
                tileImageEnum = "S4NiO";
                nbMajorAxisChamberColumn = 8;
                nbMinorAxisChamberLine = 1;
                NbTilePerChamber = Enum.GetValues(typeof(S4NiOTileImage)).Length;
                // Thrown after the S4NiO settings are assigned, so those values are never used by
                // the loop below.
                throw new NotImplementedException("Type S4NiO not yet implemented");
            }

            Dictionary<int, FlashLedsID> HwLedToScanProg = mappingLeds
                .GroupBy(v => (int)v.Value.HwIdxPos)
                .ToDictionary(g => g.Key, g => g.First().Key);

            List<TilePathInfos> TilePathInfos = new List<TilePathInfos>();
            int minorMove = 1;
            int minorLocation = 1;
            int majortLocation = 0;
            int majorMove = 1;
            int LedMove = 1;
            OpticalLedsHwIndexPositions numHWLedId = OpticalLedsHwIndexPositions.HwLed1;
            // Evaluate image path for maximal cadency
            //ex chamber (28) : B2[8](254) B1[1](1687) A2[3](1439) A1[6](1534)
            for (int i = 0; i < nbMajorAxisChamberColumn; i++)
            {
                // 65 is 'A', so column index 0 to 7 gives letters A to H.
                char chamberLetter = Convert.ToChar(65 + i);//convert A -> H

                while (minorLocation >= 1 && minorLocation <= nbMinorAxisChamberLine)
                {//Sense A1 then A2, then B2 then B1

                    string chamberName = "";
                    if (chipType == ChipType.Ruby)
                        // B2
                        chamberName = chamberLetter.ToString() + minorLocation.ToString();

                    if (chipType == ChipType.S4NiO)
                    {
                        //B
                        chamberName = chamberLetter.ToString();
                    }
                    if (IsChamberToScan(chipType, chamberName, chambersMaskToScan))
                    {
                        // majortLocation keeps its value between chambers of the same column, so
                        // the second chamber is read in the direction and from the end the first
                        // one left off.
                        while (majortLocation >= 0 && majortLocation < NbTilePerChamber)

                        {//sens of scanning along the tiles

                            RoboticLocation tileLocation =
                             Enum.Parse<RoboticLocation>(
                                 string.Format(tileImageFormatEnumTile, tileImageEnum, chamberLetter.ToString(), minorLocation, majortLocation + 1));

                            TilePathInfos e = new TilePathInfos();
                            e.Location = tileLocation;
                            // Built from letter and minor line even for S4NiO, unlike the name
                            // passed to IsChamberToScan.
                            e.ChamberName = $"{chamberLetter.ToString()}{minorLocation}";
                            e.TileIndex = majortLocation;
                            e.Leds = new List<(FlashLedsID ledId, int exp)>();

                            // Walks every back LED position in increasing order for each tile, so
                            // Leds is listed in hardware position order. LedMove is never changed,
                            // so the walk is always ascending.
                            while (numHWLedId >= OpticalLedsHwIndexPositions.HwLed1 &&
                                 numHWLedId <= OpticalLedsHwIndexPositions.HwLed7)
                            {
                                //take channel to read at numHWLedId pos
                                Channel? c =
                                HwLedToScanProg.TryGetValue((int)numHWLedId, out FlashLedsID ledAtPos) ?
                                scanProg.Channels
                                .Where(c => c.IlluminationID == ledAtPos)
                                .FirstOrDefault() : null;

                                if (c != null)
                                {
                                    e.Leds.Add((c.IlluminationID, c.ExposureTime));
                                }
                                // select next available led for a column X
                                numHWLedId += LedMove;

                            }
                            // return to first led position
                            numHWLedId = OpticalLedsHwIndexPositions.HwLed1;

                            // Tiles with no selected channel are dropped, so TileIndex values in
                            // the result can have gaps.
                            if (e.Leds.Count > 0)
                            {
                                TilePathInfos.Add(e);
                            }

                            majortLocation += majorMove;
                        }

                    }
                    // Brings the index back into range after it ran one step past either end: 16
                    // becomes 0 going forward, -1 becomes 15 going backward (with 16 tiles).
                    // Adding NbTilePerChamber first keeps the modulo non-negative.
                    majortLocation = (majortLocation + NbTilePerChamber) % NbTilePerChamber;

                    //switch scanning  up & down B2, B1 
                    minorLocation += minorMove;

                }

                //restart scan major line at opposite
                majorMove = -majorMove;
                // After the minor loop majortLocation has been wrapped into range; mirroring it
                // here with the sign flip of majorMove makes the next column start on the tile
                // nearest the one just read. E.g. with 16 tiles the forward pass ends wrapped to
                // 0, so the next column starts at 15 and walks down.
                majortLocation = NbTilePerChamber - 1 - majortLocation;

                //reverse scanning minor axis
                minorMove = -minorMove;
                // The minor loop exits one step outside 1..nbMinorAxisChamberLine; stepping back
                // in after flipping the sign gives the serpentine order A1, A2, then B2, B1. With
                // one line this leaves minorLocation at 1 every time.
                minorLocation += minorMove;
            }
            return TilePathInfos;
        }

        /// <summary>
        /// Match BackLedsX[1-7]Pos with ScanProg Channel to be read
        /// </summary>
        /// <param name="mappingLeds">Led presence on BackLedPos[n]</param>
        /// <returns></returns>
        public static Dictionary<int, FlashLedsID> MatchingHwLedToScanProgId(Dictionary<FlashLedsID, LedFeatures> mappingLeds)
        {
            //Aggregate led selector position to presence on backlight for scan : BackLedsX1Pos : 1-8 , BackLedsX7Pos : 60-65
            Dictionary<int, FlashLedsID> HwLedToScanProg = new Dictionary<int, FlashLedsID>();
            // Mapping led number to led type
            int i = 1;
            // Ranks LEDs by HwIdxPos from 1 upward; the key is the rank, not the hardware
            // position, so gaps in positions collapse. Equal HwIdxPos values keep the dictionary's
            // enumeration order.
            foreach (var item in mappingLeds.OrderBy(v => v.Value.HwIdxPos).ToArray())
            {
                HwLedToScanProg[i++] = item.Key;

            }

            return HwLedToScanProg;
        }


        /// <summary>
        /// Description of target tilte location for image acquisition
        /// One location can hold multiple image to scan (uncommon prog or optical aberration correction)
        /// </summary>
        public class TilePathInfos : IEquatable<TilePathInfos>
        {
            /// <summary>
            /// Target target location
            /// </summary>
            public RoboticLocation Location;
            /// <summary>
            /// List of led to energize for acquisition, listed in target runing order, and their exposure.
            /// </summary>
            public List<(FlashLedsID ledId, int exp)> Leds;
            /// <summary>
            /// Chamber name to scan
            /// </summary>
            public string ChamberName;
            /// <summary>
            /// index of in the major axis of the chamber
            /// the first location is the same as the first chamber to scan
            /// </summary>
            public int TileIndex;

            private bool LedsEquals(List<(FlashLedsID ledId, int exp)> other)
            {
                // Null lists compare equal only to each other; otherwise order and exposure of
                // every entry must match.
                if (other == null && Leds == null)
                    return true;
                if (other == null || Leds == null)
                    return false;
                if (Leds.Count != other.Count)
                    return false;

                for (int i = 0; i < Leds.Count; i++)
                {
                    if (Leds[i].ledId != other[i].ledId || Leds[i].exp != other[i].exp)
                        return false;
                }

                return true;
            }
            public bool Equals(TilePathInfos? other)
            {
                if (other is null)
                {
                    return false;
                }
                // ChamberName is dereferenced directly, so a null ChamberName on this instance
                // throws. GetHashCode is not overridden to match this equality.
                return this.Location == other.Location 
                    &&  LedsEquals( other.Leds)
                    && this.ChamberName.Equals(other.ChamberName) 
                    && this.TileIndex == other.TileIndex;
            }
        }
    }
}
