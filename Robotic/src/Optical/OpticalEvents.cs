using CommonData.Data;
using CommunicationPocos;

namespace Robotic.Optical
{
    /// <summary>
    /// Event for image capture display
    /// </summary>
    /// <param name="image" type="CommonData.Data.RawImage<byte>"></param>
    public delegate void ImageCapturedHandler(RawImage<byte> image);

    /// <summary>
    /// Event for parameter change linked to camera sensor
    /// </summary>
    /// <param name="cp"></param>
    public delegate void ParameterChangeHandler(ParametersSet cp);
}
