/*
 * Maps a view's runtime type to the first instance added with that type. Later additions of the
 * same type are ignored, and a null or unknown type returns null.
 */
using System;
using System.Collections.Generic;
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Interfaces;

namespace ServiceSoftware.Navigation;

internal class ViewCollector : IViewCollector
{
    private Dictionary<Type, INavigableView> _views = new();

    public void Add(INavigableView view) => _views.TryAdd(view.GetType(), view);

    public INavigableView GetNavigableView(Type registeredType)
    {
        return registeredType != null ? _views.GetValueOrDefault(registeredType) : null;
    }
}
