using System;

namespace Robotic.Optical
{
    /// <summary>
    /// Options of a chamber scan, sent as an int after the tile count in
    /// <see cref="IOpticalModule.ChamberImagesAvailable"/>. Chambers are scanned with the microscope
    /// LEDs, the first option flag.
    /// </summary>
    [Flags]
    public enum ScanOptions
    {
        MicroscopeLed = 1
    }
}
