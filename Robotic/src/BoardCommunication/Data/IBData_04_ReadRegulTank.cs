using CommonData.EnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Get pneumatic tank pressure
    /// </summary>
    public interface IBData_04_ReadRegulTank : IBoardData
    {
        /// <summary>
        /// Gets or sets if the regulation is activated
        /// </summary>
        bool rActiv { get; set; }

        /// <summary>
        /// Gets or sets the pressure value in mbar
        /// </summary>
        uint rPressureSetPoint { get; set; }
    }
}
