/*
 * Wraps the main window view model in a navigable user control, building the XAML layout first and
 * then binding that layout to the given view model.
 */
using GalvoTro.WPF.Core.Navigation;
using System.Windows.Controls;

namespace ServiceSoftware.Views.CommonComponents
{
    /// <summary>
    /// Interaction logic for ServiceSoftwareMainView.xaml
    /// </summary>
    internal partial class ServiceSoftwareMainView : UserControl, INavigableView
    {
        #region Constructor

        public ServiceSoftwareMainView(MainWindowViewModel dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;            
        }
        #endregion Constructor

        #region INavigableView methods
        /// <summary>
        /// All three navigation callbacks are empty, so moving to or away from this view does no
        /// extra work.
        /// </summary>
        public void NavigateFromCurrentRequested()
        {
        }

        public void NavigateToCurrentRequested()
        {
        }

        public void NavigateToItSelfRequested()
        {
        }
        #endregion INavigableView methods
    }
}
