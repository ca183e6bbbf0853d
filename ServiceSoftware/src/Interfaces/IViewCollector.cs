/*
 * Registers navigable views and looks one up by its registered type.
 */
using GalvoTro.WPF.Core.Navigation;
using System;

namespace ServiceSoftware.Interfaces
{
    public interface IViewCollector
	{
		void Add(INavigableView view);
		INavigableView GetNavigableView(Type registeredType);
	}
}
