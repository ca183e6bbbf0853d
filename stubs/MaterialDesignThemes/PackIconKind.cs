// Stand-in for MaterialDesignThemes.Wpf.PackIconKind (MaterialDesignThemes package): only the icons the tools name,
// each drawn by the PackIcon stand-in.
namespace MaterialDesignThemes.Wpf {
    public enum PackIconKind {
        Circle,
        DownloadNetworkOutline,
        ToggleSwitch,
        ToggleSwitchOffOutline,
        UploadNetworkOutline
    }
}
