/*
 * Navigator for the main panel that registers four views as navigation commands and exposes them
 * through a collection view for the menu. After each navigation it puts the command's name in
 * CommandName and hides the menu; CommandName and DisplayMenu notify only on a real change.
 */
using System.ComponentModel;
using GalvoTro.WPF.Core.CustomCollections;
using GalvoTro.WPF.Core.Navigation;
using LogExplorer.Views;

namespace LogExplorer.Navigation;

internal class MainPanelNavigation : WindowNavigator, IMainPanelNavigation
{
    public MainPanelNavigation()
    {
        PanelCommands = ObservableCollectionSource.GetDefaultView<INavigationCommand>(out var collection, true);
        collection.Add(AddNavigationView<LogView>("Logs"));
        collection.Add(AddNavigationView<InstrumentView>("Instrument"));
        collection.Add(AddNavigationView<ManufacturingOrderView>("Manufacturing orders"));
        collection.Add(AddNavigationView<AboutView>("About"));
    }

    public ICollectionView PanelCommands { get; }

    public bool DisplayMenu
    {
        get => _displayMenu;
        set
        {
            if (_displayMenu == value)
            {
                return;
            }

            _displayMenu = value;
            Notify();
        }
    }

    public string CommandName
    {
        get => _commandName;
        set
        {
            if (_commandName == value)
            {
                return;
            }

            _commandName = value;
            Notify();
        }
    }

    public event Action? OnNavigationEnded;

    protected override void OnNavigationExecuted(INavigationCommand command)
    {
        CommandName = command.Name;
        DisplayMenu = false;

        // Raised after the name and menu are set, so a handler can read them or replace
        // CommandName, as the manufacturing-order view model does with its file title.
        OnNavigationEnded?.Invoke();
    }

    private bool _displayMenu;
    private string _commandName;
}
