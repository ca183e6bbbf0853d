namespace CommunicationInterfaces
{
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;

    /// <summary>
    /// Contract for the status-light areas addressed by ImfArea. Blink delays are ushort
    /// milliseconds, so each phase lasts at most 65535 ms.
    /// </summary>
    public interface IIMFCommunication : ICommunicationModule
    {
        /// <summary>
        /// Set a color on a specific IMF area
        /// </summary>
        /// <param name="areaID">area to impact</param>
        /// <param name="color">color to be set</param>
        void SetColor(ImfArea areaID, ColorPoco color);

        /// <summary>
        /// Set a blink between 2 colors on a specific IMF area
        /// </summary>
        /// <param name="areaID">area to impact</param>
        /// <param name="color1">first color to be set</param>
        /// <param name="color2">second color to be set</param>
        /// <param name="delay1">first color delay in ms</param>
        /// <param name="delay2">second color delay in ms</param>
        void SetBlink(ImfArea areaID, ColorPoco color1, ColorPoco color2, ushort delay1, ushort delay2);

        /// <summary>
        /// Turn off a specific IMF area
        /// </summary>
        /// <param name="areaID">area to impact</param>
        void TurnOffArea(ImfArea areaID);

        /// <summary>
        /// Turn of all imf areas
        /// </summary>
        void TurnOffIMF();
    }

}
