/*
 * Exposes the entry assembly's file version for display and notifies bindings when it changes.
 */
using System;
using System.Reflection;
using GalvoTro.WPF.Core;

namespace LogExplorer.Views;

internal class AboutViewModel : NotifierBase
{
    public string Version
    {
        get => _version;
        set
        {
            if (_version == value) return;
            _version = value;
            Notify(nameof(Version));
        }
    }

    private string _version = string.Empty;

    /// <summary>
    /// Reads the version once at construction. If the entry assembly or its file version attribute
    /// is missing, Version stays empty. The field is set directly, so no change notification fires
    /// here.
    /// </summary>
    public AboutViewModel()
    {
        var assembly = Assembly.GetEntryAssembly();
        if (assembly == null) return;

        var attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
        if (attribute == null) return;

        _version = ((AssemblyFileVersionAttribute)attribute).Version;
    }
}
