/*
 * Gives one fixed, ordered array of menu entries for the main view, ending with two MenuName.Empty
 * entries.
 */
using ServiceSoftware.Views;

namespace ServiceSoftware.Configuration
{
    public static class MenuNameInMainProvider
    {        
        /// <summary>
        /// Every read returns this same array instance, so changing an element changes it for all
        /// readers.
        /// </summary>
        public static MenuName[] GetMenuWanted { get; } = new[]
        {
            MenuName.Pressure,
            MenuName.Robot,
            MenuName.Thermocyclers,           
            MenuName.Optical,
            MenuName.Loading,
            MenuName.Firmware,
            MenuName.IMF_Panel,
            MenuName.Tools,
            MenuName.Features,
            MenuName.Empty,
            MenuName.Empty,
        };
    }
}
