/*
 * Describes one navigation entry: a name, a registered type, a command and a selection flag, with
 * property-change notification.
 */
using GalvoTro.WPF.Core.Commands;
using System;
using System.ComponentModel;

namespace GalvoTro.WPF.Core.Navigation {
    public interface INavigationCommand:INotifyPropertyChanged {
        string Name { get; }
        Type RegisteredType { get; }
        IDelegateCommandLight Command { get; }
        bool IsSelected { get; set; }
    }
}
