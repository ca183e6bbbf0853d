/*
 * Answers UDP discovery requests. A background task binds a UdpClient to the given port and waits
 * for datagrams. Any sender whose ASCII payload equals Constants.BroadcastId gets back the machine
 * name and local IP address, joined by Constants.BroadcastSeparator. The constructor starts the
 * loop and Dispose cancels it; a registration on the token closes the socket, so a blocked Receive
 * fails and the loop ends. The reply bytes are built once, before the loop starts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Server
{
    internal class BroadcastListener : IDisposable
    {
        /// <summary>
        /// Shared by the constructor, the loop and Dispose; cancelling it both stops the loop
        /// condition and closes the socket.
        /// </summary>
        private readonly CancellationTokenSource _cancellationToken;
        private readonly int _port;

        public BroadcastListener(int port)
        {
            _cancellationToken = new CancellationTokenSource();
            _port = port;
            // The token keeps the task from starting; once the loop runs, cancellation
            // closes the socket to end a pending receive.
            Task.Run(BroadcastLoop, _cancellationToken.Token);
        }

        public void Dispose()
        {
            _cancellationToken.Cancel();
            _cancellationToken.Dispose();
        }

        private void BroadcastLoop()
        {
            var machineName = Environment.MachineName;
            var ipAddress = NetworkHelper.GetLocalIpAddress();

            string sendString = machineName + Constants.BroadcastSeparator + ipAddress;
            byte[] sendBuffer = Encoding.ASCII.GetBytes(sendString);

            using (UdpClient listener = new UdpClient(_port))
            using (_cancellationToken.Token.Register(listener.Close))
            {
                while (!_cancellationToken.IsCancellationRequested)
                {
                    //Read request
                    IPEndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    // Blocks until a datagram arrives or the socket is closed on cancellation.
                    byte[] receiveBuffer;
                    // Only failures seen after cancellation are swallowed; any other Receive
                    // exception escapes and ends the loop's task.
                    try
                    {
                        receiveBuffer = listener.Receive(ref senderEndPoint);
                    }
                    catch (Exception) when (_cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // A datagram with any other content gets no reply, and the loop waits for the
                    // next one.
                    string receivedString = Encoding.ASCII.GetString(receiveBuffer);

                    //Answer request
                    if (receivedString == Constants.BroadcastId)
                    {
                        listener.Send(sendBuffer, sendBuffer.Length, senderEndPoint);
                    }
                }
            }
        }
    }
}
