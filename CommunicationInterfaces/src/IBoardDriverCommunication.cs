namespace CommunicationInterfaces
{
    using CommonDataEnumTypes;
    using CommunicationPocos;
    using GalvoTro.Communication.Grpc.Shared;

    /// <summary>
    /// Contract for the electronic boards, addressed by ElectronicBoardID. LaunchDownloadFirmware
    /// returns a RoboticCmdPoco so a long firmware download can be followed rather than awaited.
    /// </summary>
    public interface IBoardDriverCommunication : ICommunicationModule
    {
        /// <summary>
        /// This method returns the properties of a board
        /// </summary>
        /// <param name="Board">The board</param>
        /// <returns>ElecBoardPropertiesPoco board properties</returns>
        public ElecBoardPropertiesPoco GetProperties(ElectronicBoardID Board);

        /// <summary>
        /// This method launches the download firmware of a board
        /// </summary>
        /// <param name="Board">The board</param>
        /// <returns>RoboticCmdPoco The result of the cmd</returns>
        public RoboticCmdPoco LaunchDownloadFirmware(ElectronicBoardID Board);
    }
}
