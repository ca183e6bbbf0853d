// Stand-in for MaterialDesignThemes.Wpf.Snackbar (MaterialDesignThemes package), built on WPF's own controls: a dark
// bar that shows the messages of its MessageQueue one after the other, each for the queue's message duration, on its
// Dispatcher, and hides when none is left.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf {
    /// <summary>
    /// Messages appear and vanish at once, with no slide animation and no action button as in the
    /// MaterialDesignThemes Snackbar. Each timer tick, one message duration after a message is
    /// shown, moves on to the next one.
    /// </summary>
    public class Snackbar : Control {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, OnMessageQueueChanged));

        private static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        private readonly DispatcherTimer _timer;

        public Snackbar() {
            Template = CreateTemplate();
            Visibility = Visibility.Collapsed;
            _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            _timer.Tick += (sender, e) => ShowNext();
        }

        public SnackbarMessageQueue MessageQueue {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue) {
                oldQueue.Enqueued -= snackbar.QueueEnqueued;
                oldQueue.Cleared -= snackbar.QueueCleared;
            }
            if (e.NewValue is SnackbarMessageQueue newQueue) {
                newQueue.Enqueued += snackbar.QueueEnqueued;
                newQueue.Cleared += snackbar.QueueCleared;
            }
            snackbar.ShowNext();
        }

        private void QueueEnqueued(object sender, EventArgs e)
            => Dispatcher.BeginInvoke(new Action(() => { if (!_timer.IsEnabled) ShowNext(); }));

        private void QueueCleared(object sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(ShowNext));

        /// <summary>Shows the next waiting message for the queue's duration, or hides the bar when none waits.</summary>
        private void ShowNext() {
            _timer.Stop();
            var queue = MessageQueue;
            if (queue != null && queue.TryDequeue(out var message)) {
                SetValue(MessageProperty, message);
                Visibility = Visibility.Visible;
                _timer.Interval = queue.MessageDuration;
                _timer.Start();
            } else {
                SetValue(MessageProperty, null);
                Visibility = Visibility.Collapsed;
            }
        }

        private static ControlTemplate CreateTemplate() {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)));
            border.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            border.SetValue(TextElement.ForegroundProperty, Brushes.White);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty,
                new Binding { Path = new PropertyPath(MessageProperty), RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(content);
            return new ControlTemplate(typeof(Snackbar)) { VisualTree = border };
        }
    }
}
