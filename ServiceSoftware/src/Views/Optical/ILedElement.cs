using CommonData.Data;
using System;
using System.Windows.Media;

namespace ServiceSoftware.Views.Optical
{
    /// <summary>
    /// Provides LED element data
    /// </summary>
    public interface ILedElement
    {
        /// <summary>
        /// Led color
        /// </summary>
        SolidColorBrush? LedColor1Value { get; internal set; }

        /// <summary>
        /// Led color 2
        /// </summary>
        SolidColorBrush? LedColor2Value { get; internal set; }

        /// <summary>
        ///Led ID value
        /// </summary>
        CommonDataEnumTypes.FlashLedsID FlashLedID { get; set; }

        /// <summary>
        ///Current value
        /// </summary>
        int CurrentValue { get; internal set; }

        /// <summary>
        ///Minimum Current value
        /// </summary>
        int MinAllowedRange { get; set; }

        /// <summary>
        ///Maximum Current value
        /// </summary>
        int MaxAllowedRange { get; set; }

        /// <summary>
        ///Led name
        /// </summary>
        string LedName { get; set; }

        /// <summary>
        ///Led position
        /// </summary>
        float LedPosition { get; set; }

        /// <summary>
        ///Scan offset position
        /// </summary>
        float ZOffsetScan { get; set; }

        /// <summary>
        ///Executes Save Led Position
        /// </summary>
        Action<CommonDataEnumTypes.FlashLedsID>? ExecuteSaveLedNPosition { get; set; }

        /// <summary>
        ///Executes Save Led Current
        /// </summary>
        Action<CommonDataEnumTypes.FlashLedsID>? ExecuteSaveLedNCurrent { get; set; }
    }
}
