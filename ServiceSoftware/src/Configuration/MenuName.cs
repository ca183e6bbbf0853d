/*
 * Names the menu sections as enum values, Firmware through IMF_Panel, plus Empty.
 */
namespace ServiceSoftware.Configuration
{
	public enum MenuName 
	{
		Firmware,
		Pressure,
		Robot,
		Thermocyclers,
		Optical,
		Loading,
		Shutdown,
		Tools,
		Features,
		IMF_Panel,
		Empty
	}
}
