using System;
using System.ComponentModel;
using GalvoTro.WPF.Core.Navigation;

namespace LogExplorer.Navigation;

/// <summary>
/// The main window's navigator: the menu of panel commands, the shown panel's name (which a
/// panel may rewrite once OnNavigationEnded is raised) and whether the menu is open.
/// </summary>
internal interface IMainPanelNavigation : IWindowNavigator
{
    ICollectionView PanelCommands { get; }
    bool DisplayMenu { get; set; }
    string CommandName { get; set; }
    event Action? OnNavigationEnded;
}
