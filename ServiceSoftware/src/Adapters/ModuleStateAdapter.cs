/*
 * Holds one module's name, command, enabled flag and status for binding, raising change
 * notifications, and turns each status change into an LED color. Setting ModuleStatus recolors
 * first and notifies second, so the LedLightColor change is announced before the status change.
 * Assigning an equal value to any notifying property is ignored and raises nothing.
 */
using CommonDataEnumTypes;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Helpers;
using ServiceSoftware.Interfaces;
using System.Windows.Media;

namespace ServiceSoftware.Adapters
{
	public class ModuleStateAdapter : NotifierBase, IModuleStateAdapter
	{
		public ModuleStateAdapter(string name, IDelegateCommandLight command)
		{
			Name = name;
			Command = command;
		}

		public string Name { get; set; }
		public ModuleStatus ModuleStatus
		{
			get { return _moduleStatus; }
			set
			{
				if (_moduleStatus == value)
				{
					return;
				}
				_moduleStatus = value;
				UpdateColor();
				Notify(nameof(ModuleStatus));
			}
		}

		public IDelegateCommandLight Command { get; set; }

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				if (_isEnabled == value)
				{
					return;
				}
				_isEnabled = value;
				Notify(nameof(IsEnabled));
			}
		}

		public Color LedLightColor
		{
			get { return _color; }
			set
			{
				if (_color == value)
				{
					return;
				}
				_color = value;
				Notify(nameof(LedLightColor));
			}
		}
		private ModuleStatus _moduleStatus;
		private bool _isEnabled;
		/// <summary>
		/// Starts light gray, the same color that Unknown and any status not listed in UpdateColor
		/// map to.
		/// </summary>
		private Color _color = Colors.LightGray;

		private void UpdateColor()
		{
			switch (_moduleStatus)
			{
				case ModuleStatus.Unknown:
					LedLightColor = Colors.LightGray;
					break;
				case ModuleStatus.READY:
					LedLightColor = Colors.Green;
					break;
				case ModuleStatus.Initialized:
					LedLightColor = Colors.OrangeRed;
					break;
				case ModuleStatus.InFault:
					LedLightColor = Colors.Red;
					break;
				default:
					LedLightColor = Colors.LightGray;
					break;
			}
		}
	}
}
