using Robotic.Com232;
using System.Collections.Generic;
using Utility;


namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write axis home search sequence
    /// </summary>
    public class BData_T_WriteAxisHomeSearch : BoardData, IBData_T_WriteAxisHomeSearch
    {
        #region properties
        /// <summary>
        /// Variable
        /// </summary>
        public ushort sAxis { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public uint sSpeed { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public int sMaxAmplitude { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public int sReleaseAmplitude { get; set; }

        /// <summary>
        /// Variable
        /// </summary>
        public int sInitialPos { get; set; }
        #endregion properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_T_WriteAxisHomeSearch()
        {
            BoardDataId = nameof(BData_T_WriteAxisHomeSearch);
            // FunctionCode 84 is also used by the temperature set point write; only the payload
            // layout differs.
            FunctionCode = 84;
            sAxis = 0;
            sSpeed = 0;
            sMaxAmplitude = 0;
            sReleaseAmplitude = 0;
            sInitialPos = 0;
        }
        #endregion Constructor

        #region Class Public Methods

        /// <summary>
        /// Fill the boarddata structure
        /// Override this method to fill Data specific to each command
        /// </summary>
        /// <returns>
        /// List of parameters
        /// </returns>
        public override byte[] BuildData()
        {
            // The payload is 17 bytes: 1 axis byte followed by four 4-byte values.
            var buffer = new List<byte> { (byte)sAxis };
            buffer.AddRange(Conversions.UintToBytes(sSpeed));
            // The wire order is release amplitude then max amplitude, which is the reverse of the
            // property order; changing it would swap the two distances on the board.
            buffer.AddRange(Conversions.IntToBytes(sReleaseAmplitude));
            buffer.AddRange(Conversions.IntToBytes(sMaxAmplitude));
            buffer.AddRange(Conversions.IntToBytes(sInitialPos));

            return buffer.ToArray();
        }

        /// <summary>
        /// To string of the packet built
        /// Override this Method to show parameters
        /// </summary>
        /// <returns></returns>
        public override string BuiltDataToString()
        {
            return $"{nameof(sAxis)}={sAxis}{LogDataSeparator}"
                    + $"{nameof(sSpeed)}={sSpeed}{LogDataSeparator}"
                    + $"{nameof(sMaxAmplitude)}={sMaxAmplitude}{LogDataSeparator}"
                    + $"{nameof(sReleaseAmplitude)}={sReleaseAmplitude}{LogDataSeparator}"
                    + $"{nameof(sInitialPos)}={sInitialPos}";
        }

        #endregion
    }
}
