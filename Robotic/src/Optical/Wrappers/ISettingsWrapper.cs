namespace Robotic.Optical.Wrappers
{
    /// <summary>
    /// Every setter and getter returns a bool success flag. Values read back arrive through ref
    /// parameters.
    /// </summary>
    public interface ISettingsWrapper
    {


        /// <summary>
        /// Set exposure time
        /// </summary>
        /// <param name="val">Exposure time value</param>
        bool SetExpoTime(double val);

        /// <summary>
        /// Get exposure time
        /// </summary>
        /// <param name="val">Exposure time value</param>
        bool GetExpoTime(ref double val);

        /// <summary>
        /// Set general gain for gain block
        /// </summary>
        /// <param name="val">Gain value</param>
        bool SetGain(int val);

        /// <summary>
        /// Get general gain for gain block
        /// </summary>
        /// <param name="nGeneralGain">Gain value</param>
        bool GetGain(ref int nGeneralGain);

        /// <summary>
        /// Used for tests, feature will not be allowed
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        bool SetRegister(ushort address, ushort value);

        /// <summary>
        /// Used for tests, feature will not be allowed
        /// </summary>
        /// <param name="address"></param>
        /// <param name="expectedValue"></param>
        bool IsRegisterOk(ushort address, ushort expectedValue);
    }
}
