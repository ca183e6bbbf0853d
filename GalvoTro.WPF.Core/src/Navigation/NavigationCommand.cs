using System;
using GalvoTro.WPF.Core.Commands;

namespace GalvoTro.WPF.Core.Navigation {
    /// <summary>
    /// One menu entry of a navigator: executing its command navigates to the registered view type.
    /// </summary>
    internal sealed class NavigationCommand : NotifierBase, INavigationCommand {
        private bool _isSelected;

        public NavigationCommand(string name, Type registeredType, Action navigate) {
            Name = name;
            RegisteredType = registeredType;
            Command = new DelegateCommandLight(navigate);
        }

        public string Name { get; }
        public Type RegisteredType { get; }
        public IDelegateCommandLight Command { get; }

        public bool IsSelected {
            get => _isSelected;
            set {
                if (_isSelected == value) return;
                _isSelected = value;
                Notify();
            }
        }
    }
}
