// Compile-only stand-in for MaterialDesignThemes.Wpf.PackIconKind (MaterialDesignThemes package): only the icons the tools name.
namespace MaterialDesignThemes.Wpf {
    public enum PackIconKind {
        Circle,
        DownloadNetworkOutline,
        ToggleSwitch,
        ToggleSwitchOffOutline,
        UploadNetworkOutline
    }
}
