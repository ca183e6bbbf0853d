using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CommonData;
using CommonData.Data;
using CommonException;
using CommonException.Data;
using OpenCvSharp;

namespace Robotic.ImageHelpers
{
    public class ImageProcessingManager : IImageProcessingManager, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ImageProcessingManager()
        {
        }

        /// <summary>
        /// Applies flat field correction on image
        /// </summary>
        /// <param name="imageBeforeCorrection">image to correct</param>
        /// <param name="imageDark">image dark file</param>
        /// <param name="imageFlatField">image flat field file</param>
        /// <returns>Corrected image</returns>
        public RawImage<byte> ApplyCorrectionOnImage(RawImage<byte> imageBeforeCorrection, RawImage<byte> imageDark = null, RawImage<float> imageFlatField = null)
        {
            ushort[] data = null;
            Mat cDarkImage = null;
            Mat cFlatfieldImage = null;
            Mat beforeCorrectionMat = null;

            int width = imageBeforeCorrection.Width;
            int height = imageBeforeCorrection.Height;

            // If the try block fails before the multiply, this matrix is the one disposed in
            // finally; it is replaced on success.
            Mat correctedImage = new Mat(height, width, MatType.CV_32F);

            try
            {
                if (imageDark != null)
                {
                    // The dark frame is taken as 16-bit and widened to float so that the
                    // subtraction below can go below zero without wrapping.
                    cDarkImage = Mat.FromPixelData(height, width, MatType.CV_16U, imageDark.Image);
                    cDarkImage.ConvertTo(cDarkImage, MatType.CV_32F);
                }
                else
                {
                    // With no dark reference a zero image makes the subtraction a no-op.
                    cDarkImage = Mat.Zeros(height, width, MatType.CV_32FC1);
                }

                if (imageFlatField != null)
                {
                    cFlatfieldImage = Mat.FromPixelData(height, width, MatType.CV_32F, imageFlatField.Image);
                }
                else
                {
                    // With no flat-field reference a unit gain leaves the pixels as they are.
                    cFlatfieldImage = Mat.Ones(height, width, MatType.CV_32FC1);
                }

                beforeCorrectionMat = Mat.FromPixelData(height, width, MatType.CV_16U, imageBeforeCorrection.Image);
                beforeCorrectionMat.ConvertTo(beforeCorrectionMat, MatType.CV_32F);
                // Corrected = flat * (raw - dark), element by element; e.g. raw 1200, dark 200,
                // flat 1.5 gives 1500.
                correctedImage = cFlatfieldImage.Mul((beforeCorrectionMat - cDarkImage));

                // Cvt to original size
                correctedImage.ConvertTo(correctedImage, MatType.CV_16U);

                correctedImage.GetArray(out data);
                return new RawImage<byte>(ByteArrayConverters.ConvertUInt16ArrayToByteArray(data), width, height);
            }
            catch (Exception ex)
            {
                // Any OpenCV failure, such as a buffer smaller than the image, is logged and
                // turned into a null result instead of an exception.
                Trace.TraceError("Error opencv", ex.Message);
                return null;
            }
            finally
            {
                cDarkImage?.Dispose();
                cFlatfieldImage?.Dispose();
                correctedImage?.Dispose();
                beforeCorrectionMat?.Dispose();
            }


        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Calculates the flat field coef from the data given from the illumination file
        /// </summary>
        /// <param name="illuminationData">illumination file data</param>
        /// <returns>Corrected image file</returns>
        public RawImage<float> CalculateFlatFieldCoefficientsFromIlluminationFile(RawImage<byte> illuminationData)
        {
            Mat illuminationNormalizedImage = new Mat();

            try
            {
                // Compute a flat field image from the given illumination detection file
                using (Mat cIlluminationImage = Mat.FromPixelData(illuminationData.Height, illuminationData.Width, MatType.CV_16U, illuminationData.Image))
                {
                    cIlluminationImage.ConvertTo(cIlluminationImage, MatType.CV_32F);

                    // Normalizing by the minimum makes the darkest pixel 1.0 and every other pixel
                    // at least 1.0; e.g. min 500 and pixel 750 gives 1.5.
                    cIlluminationImage.MinMaxIdx(out double min, out _);
                    if (min > 0)
                    {
                        illuminationNormalizedImage = cIlluminationImage * (double)1 / min;
                    }
                    else
                    {
                        // A zero minimum would divide by zero, so null is returned and the caller
                        // must handle it.
                        return null;
                    }

                    illuminationNormalizedImage.GetArray(out float[] data);
                    return new RawImage<float>(data, illuminationData.Width, illuminationData.Height);
                }
            }
            finally
            {
                illuminationNormalizedImage.Dispose();
            }
        }

        /// <summary>
        /// Calculates the focus score on a defined ROI
        /// </summary>
        /// <param name="image">image containing the pellet</param>
        /// <param name="xROI">X of ROI</param>
        /// <param name="yROI">Y of ROI</param>
        /// <param name="widthROI">width of ROI</param>
        /// <param name="heightROI">height of the ROI</param>
        /// <param name="kernelSize">shape of the kernel</param>
        /// <returns>focus score value</returns>
        public float CalculateFocusScore(RawImage<byte> image, int xROI, int yROI, int widthROI, int heightROI, int kernelSize)
        {

            Mat blurredImage = null;
            Mat diffMat = null;

            try
            {
                // Load image
                using Mat rawImage = Mat.FromPixelData(image.Height, image.Width, MatType.CV_16U, image.Image);
                Rect roi = new Rect(xROI, yROI, widthROI, heightROI);

                // The ROI is checked before it is used to crop, so an out-of-range ROI gives a
                // ManagedException rather than an OpenCV error.
                if (xROI < 0 || yROI < 0 ||
                yROI + heightROI > image.Height || xROI + widthROI > image.Width)
                {
                    throw new ManagedException(ErrorCodes.IncorrectRegionOfInterest, "The ROI and the image are not compatible");
                }

                // Crop image
                using Mat roiImage = new Mat(rawImage, roi);

                // Filter roiImage
                blurredImage = new Mat();
                var ksize = new Size(kernelSize, kernelSize);
                // The score is the mean of |image - box blur|; sharper detail differs more from
                // its blurred copy and gives a higher score.
                Cv2.Blur(roiImage, blurredImage, ksize, null, BorderTypes.Default);

                // compute absolute difference
                diffMat = new Mat();
                Cv2.Absdiff(roiImage, blurredImage, diffMat);

                // Compute mean
                var mean = Cv2.Mean(diffMat);
                return (float)mean.Val0;
            }
            finally
            {
                blurredImage?.Dispose();
                diffMat?.Dispose();
            }
        }

        
        /// <summary>
        /// Method used to apply a blur filter on the image
        /// </summary>
        /// <param name="image">Image to process</param>
        /// <param name="kernelSize">Value of the filter</param>
        /// <returns>Processed image</returns>
        public RawImage<byte> ApplyBlurFilter(RawImage<byte> image, int kernelSize)
        {
            Mat blurredImage = null;
            try
            {
                // Load image
                using Mat rawImage = Mat.FromPixelData(image.Height, image.Width, MatType.CV_16U, image.Image);

                // Filter image
                blurredImage = new Mat();
                var ksize = new Size(kernelSize, kernelSize);
                // The blurred image keeps the 16-bit type of the input, so the result can be
                // repacked as bytes with the same size.
                Cv2.Blur(rawImage, blurredImage, ksize, null, BorderTypes.Default);

                blurredImage.GetArray(out ushort[] rawData);

                return new RawImage<byte>(ByteArrayConverters.ConvertUInt16ArrayToByteArray(rawData), image.Width, image.Height);
            }
            finally
            {
                blurredImage?.Dispose();
            }
        }

        /// <summary>
        /// Generates flatfield coefficients
        /// </summary>
        /// <param name="imagesList">List of images on which to apply the flat field correction</param>
        /// <param name="ratioMaxMinLimit">The maximum ratio that can exist between Min and Max of the mean image</param>
        /// <param name="scaleFactorLuminosity">Scale factor</param>
        /// <param name="ratioMaxMin">Ratio between the minimum and the maximum value of the average image</param>
        /// <param name="acceptableRatioValue">Whether or not the ratio between the minimum and the maximum value of the average image is correct</param>
        /// <param name="averageImage">Mean value of the image pixels</param>
        /// <param name="acceptableAverageValue">Whether or not the average value is correct</param>
        /// <returns>Generated FF file</returns>
        public RawImage<byte> GenerateFlatFieldImage(List<RawImage<byte>> imagesList, float ratioMaxMinLimit, int scaleFactorLuminosity, out float ratioMaxMin, out bool acceptableRatioValue, out int averageImage, out bool acceptableAverageValue)
        {

            Mat matImage = null;
            Mat averageMat = null;
            Mat patternImage = null;
            ratioMaxMin = 0f;
            acceptableRatioValue = false;
            averageImage = 0;
            acceptableAverageValue = false;

            // An empty list gives null with every out value left at its failure default.
            if (imagesList.Count == 0)
            {
                return null;
            }

            try
            {
                int numberOfImages = imagesList.Count;
                // Every image is assumed to have the size of the first one.
                int width = imagesList[0].Width;
                int height = imagesList[0].Height;
                ushort[] data;

                // convert image do Mat and sum together (64bits required to prevent overflow)
                averageMat = new Mat(height, width, MatType.CV_64FC1, Scalar.All(0));
                matImage = new Mat();

                foreach (var image in imagesList)
                {
                    using Mat rawMat = Mat.FromPixelData(height, width, MatType.CV_16U, image.Image);
                    rawMat.ConvertTo(matImage, MatType.CV_64F);
                    averageMat += matImage;
                }

                // get average image
                averageMat = averageMat * (double)1 / numberOfImages;

                averageMat.MinMaxIdx(out double min, out double max);
                averageImage = Convert.ToInt32(averageMat.Mean().Val0);

                //According to spec CL#15-090 for QX700, QX900 and QX1000
                if (averageImage >= 13107 && averageImage <= 52428)
                {
                    acceptableAverageValue = true;
                }

                // The checks run in a fixed order: zero minimum, then average, then ratio; the
                // first failure throws, and out values set before it remain readable.
                if (min != 0)
                {
                    ratioMaxMin = (float)(max / min);
                    acceptableRatioValue = ratioMaxMin <= ratioMaxMinLimit;
                }
                else
                {
                    Trace.TraceError("ImageProcessingManager.GenerateFlatFieldImage - Abnormal minimum value: 0");
                    throw new ManagedException(ErrorCodes.AbnormalValuesFlatFieldCalculation, "Min and max values found during the flatfield generation are abnormal");
                }

                if (!acceptableAverageValue)
                {
                    Trace.TraceError($"{GetType().Name}.{nameof(GenerateFlatFieldImage)} - Abnormal average value: {averageImage} (threshold: [{13107}-{52428}])");
                    throw new ManagedException(ErrorCodes.AbnormalValuesFlatFieldCalculation, "Min and max values found during the flatfield generation are abnormal");
                }

                if (!acceptableRatioValue)
                {
                    Trace.TraceError($"{GetType().Name}.{nameof(GenerateFlatFieldImage)} - Abnormal MinMax ratio: {ratioMaxMin} (threshold: {ratioMaxMinLimit})");
                    throw new ManagedException(ErrorCodes.AbnormalValuesFlatFieldCalculation, "Min and max values found during the flatfield generation are abnormal");
                }

                patternImage = new Mat(height, width, MatType.CV_64FC1);
                // The gain is the inverse of the average, so darker areas get a larger gain.
                patternImage = 1.0 / averageMat;

                patternImage.MinMaxIdx(out min, out max);
                // Scaling by the largest gain gives the darkest pixel the value
                // scaleFactorLuminosity; e.g. with averages 400 and 800 and factor 1000, they give
                // 1000 and 500.
                patternImage = scaleFactorLuminosity / max * patternImage;

                // Cvt to original size
                patternImage.ConvertTo(patternImage, MatType.CV_16U);

                patternImage.GetArray(out data);

                return new RawImage<byte>(ByteArrayConverters.ConvertUInt16ArrayToByteArray(data), width, height);
            }
            finally
            {
                matImage?.Dispose();
                averageMat?.Dispose();
                patternImage?.Dispose();
            }

        }


        /// <summary>
        /// Check image's homogeneity
        /// </summary>
        /// <param name="correctedImage">FF corrected image</param>
        /// <param name="saturatedPixelsLimit">Limit of percentage of saturated pixel</param>
        /// <param name="cvHomogeneityLimit">Limit of percentage of coefficient of variation</param>
        /// <param name="saturatedPixelsRatio">Percentage of saturated pixels</param>
        /// <param name="cvHomogeneity">Percentage of image homogeneity</param>
        public void CheckImageHomogeneity(RawImage<byte> correctedImage, float saturatedPixelsLimit, float cvHomogeneityLimit, out (float Value, bool IsAcceptable) saturatedPixelsRatio, out (float Value, bool IsAcceptable) cvHomogeneity)
        {
            using Mat rawRoi = Mat.FromPixelData(correctedImage.Height, correctedImage.Width, MatType.CV_16U, correctedImage.Image);

            int imageSize = correctedImage.Height * correctedImage.Width;

            // A -1 value marks a metric that could not be computed, such as with a zero mean; its
            // IsAcceptable stays false, so the check below throws.
            cvHomogeneity = new(-1, false);
            Cv2.MeanStdDev(rawRoi, out Scalar meanImage, out Scalar stdImage);
            if (meanImage.Val0 != 0)
            {
                // The coefficient of variation in percent, rounded to two places; e.g. mean 1000
                // and std 25 give 2.5.
                cvHomogeneity.Value = (float)Math.Round((float)(stdImage.Val0 / meanImage.Val0) * 100, 2);
                cvHomogeneity.IsAcceptable = cvHomogeneity.Value <= cvHomogeneityLimit;
            }

            int saturatedPixelsCount = 0;
            var intensity = rawRoi.GetGenericIndexer<ushort>();

            // iterate  and count the number of saturated pixels
            for (int y = 0; y < rawRoi.Height; y++)
            {
                for (int x = 0; x < rawRoi.Width; x++)
                {
                    var intensityPix = intensity[y, x];
                    // Both ends of the 16-bit range count, so black-clipped pixels are counted the
                    // same as saturated ones.
                    if (intensityPix == 0 || intensityPix == 65535)
                    {
                        saturatedPixelsCount++;
                    }
                }
            }

            saturatedPixelsRatio = new(-1, false);
            if (imageSize != 0)
            {
                saturatedPixelsRatio.Value = (float)Math.Round((float)saturatedPixelsCount / imageSize * 100, 2);
                saturatedPixelsRatio.IsAcceptable = saturatedPixelsRatio.Value <= saturatedPixelsLimit;
            }

            // The saturation check runs before the homogeneity check, so it is the one reported
            // when both fail.
            if (!saturatedPixelsRatio.IsAcceptable)
            {
                // Log error & throw exception
                Trace.TraceError($"{GetType().Name}.{nameof(CheckImageHomogeneity)} - Abnormal saturated pixel ratio: {saturatedPixelsRatio} (threshold: {saturatedPixelsLimit})");
                throw new ManagedException(ErrorCodes.AbnormalValuesFlatFieldCalculation, "Min and max values found during the flatfield generation are abnormal");
            }

            if (!cvHomogeneity.IsAcceptable)
            {
                // Log error & throw exception
                Trace.TraceError($"{GetType().Name}.{nameof(CheckImageHomogeneity)}  - Abnormal homogeneity of the corrected image: {cvHomogeneity} (threshold: {cvHomogeneityLimit}");
                throw new ManagedException(ErrorCodes.AbnormalValuesFlatFieldCalculation, "Min and max values found during the flatfield generation are abnormal");
            }
        }

        /// <summary>
        /// Method used to run the algorithm to get the ratio um/pix
        /// </summary>
        /// <param name="image">Image to process</param>
        /// <param name="ronchiSignalPeriod">The period of the ronchi signal (um/cycles)</param>
        /// <param name="xROI">X offset of ROI</param>
        /// <param name="yROI">Y offset of ROI</param>
        /// <param name="widthROI">Width of the ROI</param>
        /// <param name="heightROI">Height of the ROI</param>
        /// <returns>Ratio um/pix</returns>
        public float MeasureImagePixelRatio(RawImage<byte> image, int ronchiSignalPeriod, int xROI, int yROI, int widthROI, int heightROI)
        {
            Trace.TraceInformation("ImageProcessingManager.MeasureImagePixelRatio - Extract Profile from Image");
            var profile = ExtractVerticalProfileFromImage(image, xROI, yROI, widthROI, heightROI);
            
            Trace.TraceInformation("ImageProcessingManager.MeasureImagePixelRatio - Compute FFT");
            float freqValue = ComputeFFT(profile);

            // The pixel size is the grating period times the dominant frequency in cycles per
            // sample, rounded to two decimals.
            decimal pixelSize = Math.Round((decimal)(ronchiSignalPeriod * freqValue),2);
            
            Trace.TraceInformation($"{GetType().Name}.{nameof(MeasureImagePixelRatio)} - Get PixelSize: {pixelSize}");
            return (float)pixelSize;
        }

        /// <summary>
        /// Compute Fast Fourier Transform 
        /// </summary>
        /// <param name="profile">Input array</param>
        /// <returns>Frequency</returns>
        private static float ComputeFFT(double[] profile)
        { 
            Mat amplitudeMat = null;

            float freqDominant = 0f;

            try
            {
                // The profile is a single column, so the DFT runs along its length.
                using var matProfile = Mat.FromPixelData(profile.Length, 1, MatType.CV_64FC1, profile);

                // Create and Perform DFT
                Trace.TraceInformation("ImageProcessingManager.ComputeFFT - Create DFT");
                using var fftResult = new Mat();
                Cv2.Dft(matProfile, fftResult, DftFlags.ComplexOutput);

                // Get real and imaginary part
                using var real = new Mat();
                using var imaginary = new Mat();
                Cv2.ExtractChannel(fftResult, real, 0);
                Cv2.ExtractChannel(fftResult, imaginary, 1);

                // Calculate amplitude of each frequency peak
                Trace.TraceInformation("ImageProcessingManager.ComputeFFT - Calculate amplitude of each frequency peak");
                using var amplitudes = new Mat();
                Cv2.Magnitude(real, imaginary, amplitudes);
                // Only the first half of the spectrum is kept, since the input is real and the
                // other half mirrors it.
                amplitudeMat = new Mat(amplitudes, new Rect(0, 0, 1, (profile.Length / 2)));

                // Normalize amplitudes
                amplitudeMat.MinMaxLoc(out _, out double maxVal, out _, out OpenCvSharp.Point maxLoc, null);
                Trace.TraceInformation($"{nameof(ImageProcessingManager)}.{nameof(ComputeFFT)} - Find max amplitude: {maxVal} at maxLoc: {maxLoc.Y}");
            
                if (maxVal != 0)
                {
                    Trace.TraceInformation("ImageProcessingManager.ComputeFFT - Normalize amplitudes");
                    amplitudeMat = amplitudeMat / maxVal;
                }

                // Calculate frequencies
                amplitudeMat.GetArray(out double[] amplitudesArray);
                float deltaX = 1.0f / profile.Length;
                // The frequencies run from 0 to (n-1)/n in steps of 1/n, in cycles per sample.
                var frequencies = Linspace(0, deltaX * (profile.Length - 1), profile.Length);

                double[] sliceFrequencies;
                double[] sliceAmplitudes;
                int deviation = 6;

                // The window extends up to six bins below the peak, and fewer when the peak is
                // near zero; a peak at bin 0 gives an empty window and a result of 0.
                int top = (maxLoc.Y >= deviation) ? deviation : maxLoc.Y;
                int resultArrayLength = top * 2;
                sliceFrequencies = new double[resultArrayLength];
                sliceAmplitudes = new double[resultArrayLength];

                // The window covers 2*top bins, starting top bins below the peak, so it is not
                // centered; it may go past the kept half, and a copy failure is caught below and
                // returns 0.
                Array.Copy(frequencies, maxLoc.Y - top, sliceFrequencies, 0, resultArrayLength);
                Array.Copy(amplitudesArray, maxLoc.Y - top, sliceAmplitudes, 0, resultArrayLength);

                Trace.TraceInformation("ImageProcessingManager.ComputeFFT - Calculate final freqValue");
                // The amplitude-weighted mean frequency refines the peak position to less than one
                // bin.
                double numerator = sliceFrequencies.Zip(sliceAmplitudes, (d1, d2) => d1 * d2).Sum();
                double denumerator = sliceAmplitudes.Sum();

                if (denumerator > 0)
                {
                    freqDominant = (float)(numerator / denumerator);
                }

                return freqDominant;
            }
            catch (Exception ex)
            {
                Trace.TraceError("ImageProcessingManager.ComputeFFT - Error during FFT compute", ex.Message);
                return freqDominant;
            }
            finally
            {
                amplitudeMat?.Dispose();
            }
        }

        /// <summary>
        /// Create a sequence of evenly spaced numbers
        /// </summary>
        /// <param name="startval">Base number</param>
        /// <param name="endval">Ending number</param>
        /// <param name="steps">Group of interval</param>
        /// <returns>Array of frequencies</returns>
        private static float[] Linspace(float startval, float endval, int steps)
        {
            // The sign of endval sets the direction; an endval of 0 gives NaN steps, which happens
            // only for a profile of length 1.
            float interval = (((endval / Math.Abs(endval)) * Math.Abs(endval - startval)) / (steps - 1));
            return Enumerable.Range(0, steps).Select(val => (startval + (val * interval))).ToArray();
        }

        /// <summary>
        /// Extract a vertical profile from image
        /// </summary>
        /// <param name="image">Image to process</param>
        /// <param name="xROI">ROI X offset </param>
        /// <param name="yROI">ROI Y offset</param>
        /// <param name="widthROI">Width of the ROI</param>
        /// <param name="heightROI">Height of the ROI</param>
        /// <returns>Array of double values</returns>
        private static double[] ExtractVerticalProfileFromImage(RawImage<byte> image, int xROI, int yROI, int widthROI, int heightROI)
        {
            Mat profileMat = null;
            try
            {
                Trace.TraceInformation("ImageProcessingManager.ExtractVerticalProfileFromImage - Load image");
                using var originalMat = Mat.FromPixelData(image.Height, image.Width, MatType.CV_16U, image.Image);
                Rect rectRoi = new(xROI, yROI, widthROI, heightROI);

                if (xROI < 0 || yROI < 0 || yROI + heightROI > image.Height || xROI + widthROI > image.Width)
                {
                    Trace.TraceInformation("ImageProcessingManager.ExtractVerticalProfileFromImage - Incorrect coordinates");
                    throw new ManagedException(ErrorCodes.IncorrectRegionOfInterest, "The ROI and the image are not compatible");
                }

                Trace.TraceInformation("ImageProcessingManager.ExtractVerticalProfileFromImage - Crop image");
                using Mat roi = new(originalMat, rectRoi);

                Trace.TraceInformation("ImageProcessingManager.ExtractVerticalProfileFromImage - Computing vertical profile");
                profileMat = new Mat();
                // Reducing to a single column sums each row, so the profile varies along the
                // vertical axis.
                Cv2.Reduce(roi, profileMat, ReduceDimension.Column, ReduceTypes.Sum, (int)MatType.CV_64FC1);

                profileMat.MinMaxIdx(out double min, out double max);
                if (max > 0)
                {
                    Trace.TraceInformation("ImageProcessingManager.ExtractVerticalProfileFromImage - normalized vertical profile with max");
                    profileMat /= max;
                }

                // substract mean value
                Trace.TraceInformation("ImageProcessingManager.ExtractVerticalProfileFromImage - substract mean value");
                // Removing the mean drops the DC component so that the FFT peak comes from the
                // grating and not from the offset.
                profileMat -= Cv2.Mean(profileMat);
                profileMat.GetArray(out double[] profileArray);
                return profileArray;
            }
            finally
            {
                profileMat?.Dispose();
            }
        }
    }
}
