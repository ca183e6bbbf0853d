using CommonData.EnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Set pneumatic tank pressure
    /// </summary>
    public interface IBData_03_WriteRegulTank : IBoardData
    {
        /// <summary>
        /// Gets or sets if the regulation is activated
        /// </summary>
        bool sActivation { get; set; }

        /// <summary>
        /// Gets or sets the pressure value in mbar
        /// </summary>
        ushort sPressureSetPoint { get; set; }
    }
}
