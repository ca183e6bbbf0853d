using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalvoTro.WPF.Core {
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the calling property, or for the name
    /// given.
    /// </summary>
    public abstract class NotifierBase : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument the name is the caller's, so a setter can just call Notify().
        /// </summary>
        protected void Notify([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
