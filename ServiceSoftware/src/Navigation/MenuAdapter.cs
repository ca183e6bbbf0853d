/*
 * Holds one navigation menu entry: its command, which menu it is, whether it depends on the
 * controller, whether its adjustment control is visible, and its current adjustment mode, which is
 * the only settable value.
 */
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Configuration;

namespace ServiceSoftware.Navigation;

internal class MenuAdapter : NotifierBase
{
    public INavigationCommand NavigationCommand { get; }
    public bool DependOnController { get; }
    public MenuName MenuName { get; }
    public bool AdjustmentVisibility { get; }
    
    public bool AdjustmentMode { get; set; }

    /// <summary>
    /// visibilityMode becomes AdjustmentVisibility; the Empty entry passes a null command.
    /// </summary>
    public MenuAdapter(INavigationCommand navigationCommand, MenuName menuName, bool visibilityMode, bool dependOnController = true, bool adjustmentMode = false)
    {
        NavigationCommand = navigationCommand;
        MenuName = menuName;
        DependOnController = dependOnController;
        AdjustmentMode = adjustmentMode;
        AdjustmentVisibility = visibilityMode;
    }
}
