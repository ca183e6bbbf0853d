using System;
using System.Collections.Generic;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException.Data;

namespace Robotic.ImageHelpers
{
    /// <summary>
    /// Pixel correction methods.
    /// </summary>
    /// <remarks>
    /// This has been done for the GUI-less unit test purpose. This interface is intended only to the module
    /// Robotic.ImageHelpers, so type here are from this DLL type for the moment.
    /// </remarks>
    public interface IImageProcessingManager : IDisposable
    {
        /// <summary>
        /// The dark and flat-field images are optional; passing null skips that correction.
        /// </summary>
        RawImage<byte> ApplyCorrectionOnImage(RawImage<byte> imageBeforeCorrection, RawImage<byte> imageDark = null, RawImage<float> imageFlatField = null);
        /// <summary>
        /// Turns an illumination image into per-pixel flat-field coefficients.
        /// </summary>
        RawImage<float> CalculateFlatFieldCoefficientsFromIlluminationFile(RawImage<byte> bytes);
        /// <summary>
        /// Focus score worked out inside the region of interest given by position, width and
        /// height.
        /// </summary>
        float CalculateFocusScore(RawImage<byte> imgSrc, int roiX, int roiY, int roiW, int roiH, int kernelSize);
        RawImage<byte> ApplyBlurFilter(RawImage<byte> image, int kernelSize);
        /// <summary>
        /// Averages the images into one flat field and reports, through the out parameters, whether
        /// the max/min ratio and the average fall within limits.
        /// </summary>
        RawImage<byte> GenerateFlatFieldImage(List<RawImage<byte>> imagesList, float ratioMaxMinLimit, int scaleFactorLuminosity, out float ratioMaxMin, out bool acceptableRatioValue, out int averageImage, out bool acceptableAverageValue);
        /// <summary>
        /// Each out tuple returns a measured value together with whether it is within its limit.
        /// </summary>
        void CheckImageHomogeneity(RawImage<byte> correctedImage, float saturatedPixelsLimit, float cvHomogeneityLimit, out (float Value, bool IsAcceptable) saturatedPixels, out (float Value, bool IsAcceptable) cvHomogeneity);
        /// <summary>
        /// Pixel ratio measured over a grating with the given signal period, inside the region of
        /// interest.
        /// </summary>
        float MeasureImagePixelRatio(RawImage<byte> image, int ronchiSignalPeriod, int xROI, int yROI, int widthROI, int heightROI);
    }
}
