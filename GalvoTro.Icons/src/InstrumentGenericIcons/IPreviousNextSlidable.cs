/*
 * Defines events for requesting the next, previous or a numbered page; only the page request
 * carries data.
 */
namespace GalvoTro.Icons.InstrumentGenericIcons
{
    public delegate void NextRequestedEventHandler();
    public delegate void PreviousRequestedEventHandler();
    /// <summary>
    /// The page number is passed as given; nothing here checks its range.
    /// </summary>
    public delegate void PageRequestedEventHandler(int page);

    public interface IPreviousNextSlidable
    {
        event NextRequestedEventHandler? NextRequested;
        event PreviousRequestedEventHandler? PreviousRequested;
        event PageRequestedEventHandler? PageRequested;
    }
}
