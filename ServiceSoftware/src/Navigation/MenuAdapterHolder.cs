/*
 * Builds the main navigation menu from the configured menu names, registering one view per entry
 * and wrapping each in a MenuAdapter. After a navigation it records the command name, copies that
 * entry's adjustment flags onto itself, stores the view type and opens the detail panel. Closing
 * the detail panel asks the view collector for the stored view type and tells that view to
 * navigate away. Setting AdjustmentMode also writes the value back to the adapter whose menu name
 * matches Name, so each entry keeps its own mode between navigations.
 */
using System;
using System.ComponentModel;
using System.Linq;
using GalvoTro.WPF.Core.CustomCollections;
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Configuration;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Views.Feature;
using ServiceSoftware.Views.Firmware;
using ServiceSoftware.Views.IMFPanel;
using ServiceSoftware.Views.Loading;
using ServiceSoftware.Views.Optical;
using ServiceSoftware.Views.Pressure;
using ServiceSoftware.Views.Robot;
using ServiceSoftware.Views.Thermocycler;
using ServiceSoftware.Views.Tools;

namespace ServiceSoftware.Navigation;

internal class MenuAdapterHolder : WindowNavigator, IMenuAdapterHolder
{
    private bool _shouldDisplayDetailledPanel;
    private string _name;
    /// <summary>
    /// Type of the last navigated view, null until the first navigation. It is looked up in the
    /// view collector when the detail panel closes.
    /// </summary>
    private Type _registeredType;
    private readonly IViewCollector _viewCollector;
    private readonly ObservableCollectionRanged<MenuAdapter> _menuAdapters;

    private bool _adjustmentMode;
    private bool _adjustmentVisibility;
    
    public event EventHandler<bool> ShouldDisplayDetailledPanelChanged;
    
    public MenuAdapterHolder(IViewCollector viewCollector)
    {
        _viewCollector = viewCollector;
        Menu = ObservableCollectionSource.GetDefaultView(out ObservableCollectionRanged<MenuAdapter> menuAdapters, true);
        // The configured order is the menu order. A name with no case in CreateMatchingAdapter
        // throws during construction.
        foreach (MenuName menu in MenuNameInMainProvider.GetMenuWanted)
            menuAdapters.Add(CreateMatchingAdapter(menu));
        
        _menuAdapters = menuAdapters;
    }
    
    public ICollectionView Menu { get; }
    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
                return;
            _name = value;
            Notify();
        }
    }
    
    private MenuAdapter CreateMatchingAdapter(MenuName menuName)
    {
        // The arguments after the name are adjustment visibility, controller dependency and
        // initial adjustment mode. For example, Optical shows the adjustment control and depends
        // on the controller, while Firmware and Tools do neither.
        switch (menuName)
        {
            case MenuName.Firmware:
                return new MenuAdapter(AddNavigationView<FirmwareView>(menuName.ToString()), menuName, false, false, false);
            case MenuName.Optical:
                return new MenuAdapter(AddNavigationView<OpticalView>(menuName.ToString()), menuName, true, true, false);
            case MenuName.Features:
                return new MenuAdapter(AddNavigationView<FeaturesView>(menuName.ToString()), menuName, false, true, false);
            case MenuName.Tools:
                return new MenuAdapter(AddNavigationView<ToolsView>(menuName.ToString()), menuName, false, false, false);
            case MenuName.Robot:
                return new MenuAdapter(AddNavigationView<RobotView>(menuName.ToString()), menuName, true, true, false);
            case MenuName.Pressure:
                return new MenuAdapter(AddNavigationView<PressureView>(menuName.ToString()), menuName, true, true, false);
            case MenuName.Thermocyclers:
                return new MenuAdapter(AddNavigationView<ThermoView>(menuName.ToString()), menuName, true, true, false);
            case MenuName.Loading:
                return new MenuAdapter(AddNavigationView<LoadingView>(menuName.ToString()), menuName, true, true, false);
            case MenuName.IMF_Panel:
                // The registered name becomes "IMF Panel", which does not parse back to a
                // MenuName, so navigating there clears both adjustment flags.
                return new MenuAdapter(AddNavigationView<IMFPanelView>(menuName.ToString().Replace("_", " ")), menuName, false, true, false);
            case MenuName.Empty:
                // Empty has no view and a null command.
                return new MenuAdapter(null, MenuName.Empty, false, false, false);
            default:
                throw new ArgumentOutOfRangeException(nameof(menuName), menuName, null);
        }
    }

    protected override void OnNavigationExecuted(INavigationCommand command)
    {
        Name = command.Name;
        // The out variable is the parsed enum and shadows the string field of the same name inside
        // this method.
        if (Enum.TryParse(Name, out MenuName _name))
        {
            // Name is already set, so the AdjustmentMode setter writes the same value back to this
            // adapter, which leaves it unchanged.
            AdjustmentMode = _menuAdapters.FirstOrDefault(a => a.MenuName == _name).AdjustmentMode;
            AdjustmentVisibility = _menuAdapters.FirstOrDefault(a => a.MenuName == _name).AdjustmentVisibility;
        }
        else
        {
            AdjustmentMode = false;
            AdjustmentVisibility = false;
        }
        
        _registeredType = command.RegisteredType;
        // Set on every navigation, even when already true, so listeners hear it each time.
        ShouldDisplayDetailledPanel = true;
    }
    
    public bool ShouldDisplayDetailledPanel
    {
        get => _shouldDisplayDetailledPanel;
        set
        {
            // There is no equality check, so every assignment raises the event and notifies.
            _shouldDisplayDetailledPanel = value;
            ShouldDisplayDetailledPanelChanged?.Invoke(this, value);
            // Only closing the panel tells the last view to leave. Nothing happens if no type is
            // stored or the collector holds no view for it.
            if (!value)
                _viewCollector.GetNavigableView(_registeredType)?.NavigateFromCurrentRequested();
            Notify();
        }
    }

    public bool AdjustmentMode 
    {
        get => _adjustmentMode;
        set
        {
            if (_adjustmentMode == value)
                return;
            _adjustmentMode = value;
            UpdateAdjustmentMode(value);
            Notify();
        }
    }
    public bool AdjustmentVisibility
    {
        get => _adjustmentVisibility;
        set
        {
            if (_adjustmentVisibility == value)
                return;
            _adjustmentVisibility = value;
            Notify();
        }
    }

    /// <summary>
    /// Nothing is written when Name does not parse or no adapter carries that menu name.
    /// </summary>
    private void UpdateAdjustmentMode(bool value)
    {
        MenuAdapter menuAdapter = null;
        if (Enum.TryParse(Name, out MenuName _name))
            menuAdapter = _menuAdapters.FirstOrDefault(a => a.MenuName == _name);
        
        if (menuAdapter != null)
            menuAdapter.AdjustmentMode = value;
    }


}
