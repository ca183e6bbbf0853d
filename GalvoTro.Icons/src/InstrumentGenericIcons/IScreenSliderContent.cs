/*
 * Gives slider content a read-write position index and a selection flag.
 */
namespace GalvoTro.Icons.InstrumentGenericIcons
{
    public interface IScreenSliderContent
    {
        int Index { get; set; }
        bool Selected { get; set; }
    }
}
