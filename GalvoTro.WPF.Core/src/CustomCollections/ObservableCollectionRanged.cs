using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace GalvoTro.WPF.Core.CustomCollections {
    /// <summary>
    /// Observable collection that can add many items with one notification. Each change is made
    /// under the collection's lock; a synchronized collection also tells WPF to take that lock, so
    /// it may be changed from any thread while views are bound to it.
    /// </summary>
    public class ObservableCollectionRanged<T> : ObservableCollection<T> {
        private readonly object _sync = new object();

        public ObservableCollectionRanged(bool synchronized = false) {
            if (synchronized) {
                BindingOperations.EnableCollectionSynchronization(this, _sync);
            }
        }

        /// <summary>
        /// Appends the items in order and raises a single Reset, instead of one Add per item;
        /// nothing is raised when there are none.
        /// </summary>
        public void AddRange(IEnumerable<T> items) {
            if (items == null) throw new ArgumentNullException(nameof(items));
            lock (_sync) {
                CheckReentrancy();
                var added = false;
                foreach (var item in items) {
                    Items.Add(item);
                    added = true;
                }
                if (!added) return;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void InsertItem(int index, T item) {
            lock (_sync) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index) {
            lock (_sync) base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item) {
            lock (_sync) base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex) {
            lock (_sync) base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems() {
            lock (_sync) base.ClearItems();
        }
    }
}
