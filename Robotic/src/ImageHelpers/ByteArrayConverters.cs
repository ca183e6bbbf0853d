using System;
using CommonData.Data;
using CommonException;
using CommonException.Data;
using OpenCvSharp;

namespace Robotic.ImageHelpers
{
    public static class ByteArrayConverters
    {
        /// <summary>
        /// Convert collection of bytes into a collection of ushort
        /// </summary>
        /// <param name="src">Collection of byte to convert</param>
        /// <returns>Collection of ushort</returns>
        public static ushort[] ConvertByteArrayToUInt16Array(byte[] src)
        {
            // Two bytes make one ushort, so an odd trailing byte is dropped from the result; for
            // example 7 bytes give 3 values.
            var dest = new ushort[src.Length / 2];
            // The copy length is taken from the source, so with an odd byte count it is one byte
            // longer than the destination and BlockCopy throws.
            Buffer.BlockCopy(src, 0, dest, 0, src.Length);

            return dest;

        }
        /// <summary>
        /// Convert collection of ushort into a collection of byte
        /// </summary>
        /// <param name="src">Collection of ushort to convert</param>
        /// <returns>Collection of byte</returns>
        public static byte[] ConvertUInt16ArrayToByteArray(this ushort[] src)
        {
            var dest = new byte[src.Length * 2];
            // BlockCopy counts in bytes, so the length is doubled to cover every ushort; byte
            // order follows the machine's native order.
            Buffer.BlockCopy(src, 0, dest, 0, src.Length * 2);
            return dest;
        }

        /// <summary>
        /// Method used to crop an image.
        /// This method will check the image and the ROI are compatible
        /// </summary>
        /// <param name="frame">Array that contains the full image to process </param>
        /// <param name="widthImage">With of the full image</param>
        /// <param name="heightImage">Height of the full image</param>
        /// <param name="xROI">X position of the ROI</param>
        /// <param name="yROI">Y position of the ROI</param>
        /// <param name="widthROI">Width of the requested area</param>
        /// <param name="heightROI">Height of the requested area</param>
        /// <returns>A new image that contains the requested ROI</returns>
        public static RawImage<byte> CropImage(byte[] frame, int widthImage, int heightImage, int xROI, int yROI, int widthROI, int heightROI)
        {
            // Only the ROI end and origin are checked; a zero or negative width or height passes
            // this guard and is left to OpenCV to reject.
            if (xROI < 0 || yROI < 0 || 
                yROI + heightROI > heightImage || xROI + widthROI > widthImage)
            {
                throw new ManagedException(ErrorCodes.IncorrectRegionOfInterest, "The ROI and the image are not compatible");
            }

            Rect roi = new Rect(xROI, yROI, widthROI, heightROI);
            // The byte buffer is read as 16-bit single-channel pixels, so it must hold at least
            // width*height*2 bytes.
            using (Mat rawImage = Mat.FromPixelData(heightImage, widthImage, MatType.CV_16UC1, frame))
            using (Mat roiImage = new Mat(rawImage, roi))
            {
                // The ROI view is not contiguous, so its pixels are read out into a fresh array
                // rather than shared with the frame.
                roiImage.GetArray(out ushort[] rawData);
                return new RawImage<byte>(ConvertUInt16ArrayToByteArray(rawData), widthROI, heightROI);
            }

        }
    }
}
