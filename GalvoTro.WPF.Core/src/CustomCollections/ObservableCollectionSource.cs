using System.ComponentModel;
using System.Windows.Data;

namespace GalvoTro.WPF.Core.CustomCollections {
    /// <summary>
    /// Creates a collection together with the default view that WPF bindings use for it: the
    /// owner keeps the collection to fill, and exposes the view.
    /// </summary>
    public static class ObservableCollectionSource {
        public static ICollectionView GetDefaultView<T>(out ObservableCollectionRanged<T> collection, bool synchronized = false) {
            collection = new ObservableCollectionRanged<T>(synchronized);
            return CollectionViewSource.GetDefaultView(collection);
        }
    }
}
