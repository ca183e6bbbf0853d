/*
 * Declares the settable name, command and icon string of a button.
 */
using GalvoTro.WPF.Core.Commands;

namespace ServiceSoftware.Interfaces
{
	public interface IButtonCommandAdapter
	{
		string Name { get; set; }
		IDelegateCommandLight Command { get; set; }
		string Kind { get; set; }
	}
}
