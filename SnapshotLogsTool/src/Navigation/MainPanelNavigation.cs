/*
 * Window navigator for the main panel. It builds a bindable list of navigation commands for the
 * Backup and About views. After each navigation it records the command's name, closes the menu and
 * raises OnNavigationEnded.
 */
using SnapshotLogsTool.Views;
using System;
using System.ComponentModel;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.CustomCollections;
using GalvoTro.WPF.Core.Navigation;

namespace SnapshotLogsTool.Navigation
{
    internal class MainPanelNavigation : WindowNavigator, IMainPanelNavigation
	{
        public ICollectionView PanelCommands { get; }
        public MainPanelNavigation()
        {
            ObservableCollectionRanged<INavigationCommand> commands;
			// GetDefaultView returns the view used for binding and passes the backing collection
			// out through the out parameter, which the next lines fill.
			PanelCommands = ObservableCollectionSource.GetDefaultView<INavigationCommand>(out commands);
            commands.Add(AddNavigationView<BackupView>("Backup"));
            commands.Add(AddNavigationView<AboutView>("About"));
        }



        private bool _displayMenu;
        public bool DisplayMenu
        {
            get => _displayMenu;

            set 
            {
                // Equal values return early, so bindings are notified only on a real change;
                // CommandName follows the same rule.
                if (_displayMenu == value) return;
                _displayMenu = value;
                Notify();
            }
        }

        private string _commandName;
        public string CommandName
        {
            get => _commandName;

            set { if (_commandName == value) return; _commandName = value; Notify(); }
        }

        /// <summary>
        /// Called by the base navigator after a command runs. The order matters: handlers of
        /// OnNavigationEnded already see the new CommandName and a closed menu.
        /// </summary>
        protected override void OnNavigationExecuted(INavigationCommand command)
        {
            CommandName = command.Name;
            DisplayMenu = false;
			OnNavigationEnded?.Invoke();
        }

        public event Action? OnNavigationEnded;
        
    }
}
