/*
 * Extends window navigation with collection views of panel views and module states.
 */
using GalvoTro.WPF.Core.Navigation;
using System.ComponentModel;


namespace ServiceSoftware.Interfaces
{
    public interface ILeftDrawerNavigator : IWindowNavigator
	{
		ICollectionView PanelViews { get; }
		ICollectionView ModulesStatesPanel { get; }
	}
}
