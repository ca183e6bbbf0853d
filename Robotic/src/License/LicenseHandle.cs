using CommonData.Managers.EnvironmentHelpers;

using System.IO;

namespace Robotic.License
{
    /// <summary>
    /// Instrument Controller license handling
    /// </summary>
    public class LicenseHandle : ILicenseHandle
    {
        /// <summary>
        /// Check if the license is cyphered
        /// </summary>
        /// <returns>True if cyphered, false in the other case</returns>
        public bool Cyphered()
        {
            // Always reports the licence as ciphered.
            return true;
        }

        /// <summary>
        /// Get the path of the file
        /// </summary>
        /// <returns>File path</returns>
        public string LicenseFilePath()
        {
           // The path comes from the environment manager. This method does not check that the file
           // exists.
           return EnvironmentManager.QX700InstrumentControllerLicenseFile.FullName;
        }
    }
}
