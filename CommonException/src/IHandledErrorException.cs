namespace CommonException
{
    /// <summary>
    ///     Interface to be implemented by the exceptions already handled thanks to a <see cref="IManagedException" />
    /// </summary>
    public interface IHandledErrorException
    {
        /// <summary>
        ///     Embeds the inner managed exception, in its ManagedException property
        /// </summary>
        public IManagedException ManagedException { get; }
    }
}
