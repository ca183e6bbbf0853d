/*
 * Window navigator contract exposing a menu collection view, a settable name, and adjustment-mode
 * flags.
 */
using GalvoTro.WPF.Core.Navigation;
using System;
using System.ComponentModel;

namespace ServiceSoftware.Interfaces
{
    /// <summary>
    /// Interface for menu navigation
    /// </summary>
    internal interface IMenuAdapterHolder : IWindowNavigator
	{
		ICollectionView Menu { get; }
		bool ShouldDisplayDetailledPanel { get; }
		string Name { get; set; }
		/// <summary>
		/// Settable, unlike AdjustmentVisibility, which is read-only.
		/// </summary>
		bool AdjustmentMode { get; set; }
		bool AdjustmentVisibility { get; }

		event EventHandler<bool> ShouldDisplayDetailledPanelChanged;
	}
}
