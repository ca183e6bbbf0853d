/*
 * Plain parameter containers with public fields and no logic, grouping the settings for a ratio
 * measurement, a Z focus adjustment and a flat-field calibration; any field left unset keeps the
 * language default of zero or null.
 */
using System;
using System.Collections.Generic;

namespace Robotic
{
    public class RatioMeasurementParams
    {
        public int Exposure;
        public int Gain;
        /// <summary>
        /// Declared as UInt16, so the value is limited to 0 through 65535, unlike the int settings
        /// beside it.
        /// </summary>
        public UInt16 Current;
        public int Channel;
        public string GaugeLocation;
        public int RonchiSignalPeriod;
        /// <summary>
        /// The region of interest is given as an X, Y corner plus a width and height, in four
        /// separate ints.
        /// </summary>
        public int ROI_X;
        public int ROI_Y;
        public int ROI_Width;
        public int ROI_Height;
        public float RatioMin;
        public float RatioMax;
        public float ZOffsetPickUpGauge;
    }
    public class ZFocusAutoAdjustParams
    {
        public float ZRange;
        public int ImageCaptureNumber;
        public int BlurringFilterRadius;
        public int ROI_X;
        public int ROI_Y;
        public int ROI_Width;
        public int ROI_Height;
        public int DelayCapture;
        public int Exposure;
        public int Gain;
        public UInt16 Current;
        public int Channel;
        public string GaugeLocation;
        public float ZOffsetPickUpGauge;
    }

    /// <summary>
    /// Settings for one LED channel of the flat-field calibration, held as the values of
    /// FlatFieldCalibrationParams.ChannelParams.
    /// </summary>
    public class FlatFieldCalibrationChannelParams
    {
        public int Exposure;
        public int Gain;
        public string FluoFoil;
        public UInt16 Current;
    }
    public class FlatFieldCalibrationParams
    {
        /// <summary>
        /// Keyed by FlashLedsID, so each LED channel has at most one settings entry; the field
        /// stays null until a dictionary is assigned.
        /// </summary>
        public Dictionary<CommonDataEnumTypes.FlashLedsID, FlatFieldCalibrationChannelParams> ChannelParams;
        public int ImageNumber;
        public int DelayCapture;
        public int GaussianFilterRadius;
        public float ZOffsetBlurry;
        public float RatioMaxMinLimit;
        public int ScaleFactoryLuminosity;
        public float SaturatedPixelsLimit;
        public float CVHomogeneityLimit;
        public float ZOffsetPickUpGauge;
    };
}
