namespace CommonException
{
    /// <summary>
    /// Collection of user error messages used in instruments
    /// </summary>
    public static class UserErrorMessages
    {
#region BasicException

        /// <summary>
        /// Chip not found in the context of a DB search
        /// </summary>
        public const string CHIP_NOT_FOUND = "Chip {0} not found";

        /// <summary>
        /// Job not found in the context of a DB search
        /// </summary>
        public const string JOB_NOT_FOUND = "Run not found";

        /// <summary>
        /// Chip plate not found in the context of a DB search
        /// </summary>
        public const string NCT_NOT_FOUND = "Chip plate not found";

        /// <summary>
        /// Error trying to change the priority of a job
        /// </summary>
        public const string CANNOT_CHANGE_JOB_PRIORITY = "The priority of the run cannot be changed because it is already in progress and no longer pending";
#endregion
    }
}
