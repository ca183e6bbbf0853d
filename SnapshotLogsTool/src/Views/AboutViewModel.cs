/*
 * View model that shows the program's file version. It reads the version once, in the constructor,
 * from the entry assembly's file version attribute.
 */
using System;
using System.IO.Compression;
using System.Reflection;
using CommonData.Managers.EnvironmentHelpers;
using GalvoTro.CoreComponents.Extensions;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Browsers;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.UiWorkerThread;
using Microsoft.Win32;

namespace SnapshotLogsTool.Views
{
    internal class AboutViewModel:NotifierBase
    {
        public string Version
        {
            get => _version;
            set
            {
                if (_version == value) return;
                _version = value;
                Notify();
            }
        }

        private string _version = string.Empty;
        /// <summary>
        /// Version keeps its empty default when there is no entry assembly (as under an unmanaged
        /// host) or the attribute is absent. The field is set directly because nothing is bound to
        /// it yet.
        /// </summary>
        public AboutViewModel()
        {
            Assembly? entry = Assembly.GetEntryAssembly();
            if (entry == null) return;
            var attribute = Attribute.GetCustomAttribute(entry, typeof(AssemblyFileVersionAttribute));
            if (attribute == null) return;
            _version = ((AssemblyFileVersionAttribute)attribute).Version;
        }
    }
}
