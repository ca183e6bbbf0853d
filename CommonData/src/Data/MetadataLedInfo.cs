/*
 * Holds one LED channel's current, voltage and axis position, and renders them as QX700 element
 * lines for a metadata text block.
 */
using CommonData.EnumTypes;
using System;

namespace CommonData.Data
{
    public class MetadataLedInfo
    {
        public CommonDataEnumTypes.FlashLedsID Channel { get; set; }
        public Int32 ChannelCurrent { get; set; }
        public Int32 ChannelVoltage { get; set; }
        public Single LedAxisPosition { get; set; }
        /// <summary>
        /// Each line is indented by three tabs and ends with CRLF, with the unit (mV, mA, mm)
        /// appended inside the element text.
        /// </summary>
        public override string ToString()
        {
            return 

                $"\t\t\t<QX700:ChannelID>{Channel}</QX700:ChannelID>\r\n" +
                $"\t\t\t<QX700:ChannelVoltage>{ChannelVoltage}mV</QX700:ChannelVoltage>\r\n" +
                $"\t\t\t<QX700:ChannelCurrent>{ChannelCurrent}mA</QX700:ChannelCurrent>\r\n"+
                $"\t\t\t<QX700:LedAxisPosition>{LedAxisPosition}mm</QX700:LedAxisPosition>\r\n";
         }
    }
}
