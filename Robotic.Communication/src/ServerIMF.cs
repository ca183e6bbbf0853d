/*
 * Forwards remote requests for IMF areas to the IMF module, unpacking each ColorPoco into separate
 * red, green and blue arguments.
 */
using CommonData;
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using Robotic.IMF;
using System;

namespace Robotic.Communication
{
    public class ServerIMF : ServerModuleBase, IIMFCommunication
    {

        private readonly IIMF _imf;

        public ServerIMF(IIMF imf, IServerProxy serverProxy)
            : base(serverProxy)
        {
            _imf = imf;
        }

        public void SetColor(ImfArea areaID, ColorPoco color)
        {
            _imf.SetColor(areaID, color.Red, color.Green, color.Blue);
        }

        public void SetBlink(ImfArea areaID, ColorPoco color1, ColorPoco color2, UInt16 delay1, UInt16 delay2)
        {
            // The first colour's components come before the second's, followed by delay1 and
            // delay2, all passed through unchanged.
            _imf.SetBlink(areaID, color1.Red, color1.Green, color1.Blue, color2.Red, color2.Green, color2.Blue, delay1, delay2);
        }

        public void TurnOffArea(ImfArea areaID)
        {
            _imf.TurnOffArea(areaID);
        }
        public void TurnOffIMF()
        {
            _imf.TurnOffIMF();
        }
    }
}
