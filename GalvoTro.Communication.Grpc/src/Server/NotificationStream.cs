/*
 * Wraps one client's server-stream writer. Write sends synchronously under a lock so writes never
 * overlap, and Wait holds the Subscribe task open until Close signals the event.
 */
using System.Threading;
using Grpc.Core;

namespace GalvoTro.Communication.Grpc.Server
{
    internal class NotificationStream
    {
        private readonly ManualResetEvent _closeEvent;
        private readonly IServerStreamWriter<Generic.Notification> _stream;
        private readonly object _lock;

        public NotificationStream(IServerStreamWriter<Generic.Notification> stream)
        {
            _stream = stream;
            _closeEvent = new ManualResetEvent(false);
            _lock = new object();
        }

        public void Write(Generic.Notification notification)
        {
            lock (_lock)
            {
                // Waiting inside the lock keeps the whole asynchronous write covered.
                _stream.WriteAsync(notification).Wait();
            }
        }

        public void Wait()
        {
            _closeEvent.WaitOne();
            // The event is disposed once the wait returns, so each instance supports one Wait.
            _closeEvent.Dispose();
        }
        
        public void Close()
        {
            _closeEvent.Set();
        }
    }
}
