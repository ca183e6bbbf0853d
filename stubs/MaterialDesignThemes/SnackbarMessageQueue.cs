// Compile-only stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue (MaterialDesignThemes package):
// it keeps the messages in order and never shows them.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf {
    public class SnackbarMessageQueue : ISnackbarMessageQueue, IDisposable {
        private readonly Queue<object> _messages = new Queue<object>();

        public SnackbarMessageQueue(TimeSpan messageDuration) {
        }

        public void Enqueue(object content) {
            lock (_messages) _messages.Enqueue(content);
        }

        public void Clear() {
            lock (_messages) _messages.Clear();
        }

        public void Dispose() => Clear();
    }
}
