/*
 * Holds a robot X/Y/Z position and renders it as one three-tab-indented QX700 element line ending
 * in CRLF, with the coordinates written as text.
 */
using System;

namespace CommonData.Data
{
    public class MetadataRoboticPositionInfo
    {
        public Single RoboticPositionX { get; set; }

        public Single RoboticPositionY { get; set; }

        public Single RoboticPositionZ { get; set; }

        public override string ToString()
        {
            return

                $"\t\t\t<QX700:RoboticPosition " +
                $"> X = {RoboticPositionX}; Y = {RoboticPositionY}; Z = {RoboticPositionZ} " +
                $"</QX700:RoboticPosition>\r\n";
         }
    }
}
