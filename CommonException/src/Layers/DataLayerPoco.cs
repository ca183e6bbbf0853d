using CommonException.Data;

namespace CommonException.Layers
{
    /// <summary>
    /// Error identifiers raised by the data layer when a chip record update fails or returns no
    /// record. They follow the database error codes (0xA00008xx).
    /// </summary>
    public static class DataLayerPoco
    {
        /// <summary>
        ///     Updating the chip id failed
        /// </summary>
        public const ErrorCodes ChipIdUpdateFailed = (ErrorCodes)0xA0000807;

        /// <summary>
        ///     Updating the chip id returned no chip
        /// </summary>
        public const ErrorCodes ChipIdUpdateNull = (ErrorCodes)0xA0000808;

        /// <summary>
        ///     Chip going to eject: the update to ejected failed
        /// </summary>
        public const ErrorCodes ChipEjectedNullAndGoungToEjectError = (ErrorCodes)0xA0000809;

        /// <summary>
        ///     Chip going to eject: the update to ejected returned no chip
        /// </summary>
        public const ErrorCodes ChipEjectedNullAndGoungToEject = (ErrorCodes)0xA000080A;

        /// <summary>
        ///     Updating the chip to ejecting failed
        /// </summary>
        public const ErrorCodes ChipEjectingUpdateFailed = (ErrorCodes)0xA000080B;

        /// <summary>
        ///     Updating the chip to ejecting returned no chip
        /// </summary>
        public const ErrorCodes ChipEjectingUpdateNull = (ErrorCodes)0xA000080C;

        /// <summary>
        ///     Updating the chip to ejected failed
        /// </summary>
        public const ErrorCodes ChipEjectedUpdateFail = (ErrorCodes)0xA000080D;

        /// <summary>
        ///     Updating the chip to ejected returned no chip
        /// </summary>
        public const ErrorCodes ChipEjectedUpdateNull = (ErrorCodes)0xA000080E;

        /// <summary>
        ///     Updating the chip to eject failed
        /// </summary>
        public const ErrorCodes ChipEjectUpdateFail = (ErrorCodes)0xA000080F;

        /// <summary>
        ///     Updating the chip to eject returned no chip
        /// </summary>
        public const ErrorCodes ChipEjectUpdateNull = (ErrorCodes)0xA0000810;
    }
}
