namespace ServiceSoftware.Configuration
{
	static class ServiceSoftwareConstants
	{
        /// <summary>
        /// Client name used for connection
        /// </summary>
        public const string CLIENT_NAME = nameof(ServiceSoftware);
	}
}
