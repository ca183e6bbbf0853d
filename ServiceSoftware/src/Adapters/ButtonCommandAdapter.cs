/*
 * Bundles a button's label, command and icon string, with the constructor storing its packIcon
 * argument as Kind; all three stay settable later.
 */
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;



namespace ServiceSoftware.Adapters
{
	public class ButtonCommandAdapter : IButtonCommandAdapter
	{
		public ButtonCommandAdapter(string name, IDelegateCommandLight command, string packIcon)
		{
			Name = name;
			Command = command;
			Kind = packIcon;
		}

		public string Name { get; set; }
		public IDelegateCommandLight Command { get; set; }
		public string Kind { get; set; }
	}
}
