
namespace Robotic.Optical
{
    /// <summary>
    /// Camera function for the settings
    /// This one is must used by application module only
    /// </summary>
    /// <remarks>
    /// No res function deson ot not open or close the camera
    /// </remarks>
    public interface ISettingsCamera
    {
        /// <summary>
        /// Set new parameters to camera
        /// </summary>
        /// <param name="newParametersSet">Parameters to send</param>
        void SendParametersToCamera(ParametersSet newParametersSet);

        /// <summary>
        /// Read all parameters from camera
        /// </summary>
        /// <returns>Parameters got from camera</returns>
        ParametersSet GetParametersFromCamera();

        /// <summary>
        /// Event when parameter has been changed (use timer event to update all parameters on box.
        /// </summary>
        public event ParameterChangeHandler ParameterChanged;

        /// <summary>
        /// Set new exposure time to camera
        /// </summary>
        /// <param name="flashTime">Exposure time value</param>
        void SetExposureTime(double flashTime);

        /// <summary>
        /// Set new gain to camera
        /// </summary>
        /// <param name="gain">Gain value</param>
        void SetGain(int gain);

        /// <summary>
        /// SEt default camera parameters for settings
        /// </summary>
        void SetDefaultCameraParameters();

        /// <summary>
        /// Load parameters from file
        /// </summary>
        void LoadParameters();

        /// <summary>
        /// Get min and max for exposure (us) and max value for gain (00)
        /// </summary>
        /// <returns></returns>
        RangeParametersSet GetRangeParameters();

        /// <summary>
        /// Restore register values on camera
        /// </summary>
        void SetCameraRegisters();

        /// <summary>
        /// Read register from Sensor and test values for MirrorAndRotation
        /// </summary>
        bool IsSensorDirectionRegistryOk();
    }
}
