using CommonException.Data;

namespace CommonException.Layers
{
    /// <summary>
    /// Error identifiers raised by the manager layer when the manufacturing order JSON (lean or
    /// full) is missing or cannot be parsed. They follow the supervision manager codes (0xA00009xx).
    /// </summary>
    public static class ManagerLayerPoco
    {
        /// <summary>
        ///     The lean manufacturing order JSON is null
        /// </summary>
        public const ErrorCodes ManufacturingOrderLeanJsonNull = (ErrorCodes)0xA0000919;

        /// <summary>
        ///     The lean manufacturing order JSON cannot be parsed
        /// </summary>
        public const ErrorCodes ManufacturingOrderLeanJsonParseError = (ErrorCodes)0xA000091A;

        /// <summary>
        ///     The full manufacturing order JSON is null
        /// </summary>
        public const ErrorCodes ManufacturingOrderJsonNull = (ErrorCodes)0xA000091B;

        /// <summary>
        ///     The full manufacturing order JSON cannot be parsed
        /// </summary>
        public const ErrorCodes ManufacturingOrderJsonParseError = (ErrorCodes)0xA000091C;
    }
}
