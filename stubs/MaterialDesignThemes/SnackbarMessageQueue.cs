// Stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue (MaterialDesignThemes package): keeps the messages in
// order, from any thread, for the Snackbar bound to it, which shows each one for the queue's message duration. Clear
// drops the waiting messages and ends the one on show.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf {
    public class SnackbarMessageQueue : ISnackbarMessageQueue, IDisposable {
        private readonly Queue<object> _messages = new Queue<object>();

        public SnackbarMessageQueue(TimeSpan messageDuration) {
            MessageDuration = messageDuration;
        }

        internal TimeSpan MessageDuration { get; }

        /// <summary>Raised (on the caller's thread) after a message was added.</summary>
        internal event EventHandler Enqueued;

        /// <summary>Raised (on the caller's thread) after the queue was cleared: the message on show ends too.</summary>
        internal event EventHandler Cleared;

        public void Enqueue(object content) {
            lock (_messages) _messages.Enqueue(content);
            Enqueued?.Invoke(this, EventArgs.Empty);
        }

        public void Clear() {
            lock (_messages) _messages.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        internal bool TryDequeue(out object content) {
            lock (_messages) return _messages.TryDequeue(out content);
        }

        public void Dispose() => Clear();
    }
}
