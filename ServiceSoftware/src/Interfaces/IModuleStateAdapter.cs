/*
 * Describes one module's display state: name, status, command, enabled flag and LED colour.
 */
using CommonData.Data;
using GalvoTro.WPF.Core.Commands;
using System.Windows.Media;

namespace ServiceSoftware.Interfaces
{
    public interface IModuleStateAdapter
	{
		string Name { get; set; }
		CommonDataEnumTypes.ModuleStatus ModuleStatus { get; set; }
		IDelegateCommandLight Command { get; set; }
		bool IsEnabled { get; set; }
		/// <summary>
		/// A System.Windows.Media colour struct, not a brush.
		/// </summary>
		Color LedLightColor { get; set; }
	}
}
