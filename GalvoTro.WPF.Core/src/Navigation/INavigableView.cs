/*
 * Three hooks a view implements for navigation requests involving it.
 */
namespace GalvoTro.WPF.Core.Navigation {
    public interface INavigableView {
        void NavigateToCurrentRequested();
        void NavigateFromCurrentRequested();
        void NavigateToItSelfRequested();
    }
}
