using CommonData.EnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write pressure parameters 
    /// </summary>
    public interface IBData_0E_WriteParameters : IBoardData
    {
        /// <summary>
        /// Gets or sets allowed delta pressure during regulation of tank in mbar
        /// </summary>
        ushort sPressureTankHysteresis { get; set; }

        /// <summary>
        /// Gets or sets allowed delta pressure during regulation of thermo in mbar
        /// </summary>
        ushort sPressureThermoHysteresis { get; set; }

        /// <summary>
        /// Gets or sets timeout regulation in S
        /// </summary>
        ushort sTimeoutReg { get; set; }

        /// <summary>
        /// Gets or sets the delta pressure for overshooting value during regulation in mbar
        /// </summary>
        ushort sDragOvershoot { get; set; }
    }
}
