using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommonDataEnumTypes;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;

namespace ServiceSoftware.Views.Robot
{
    /// <summary>
    /// One Ruby chamber on the tile grid of the robot screen. It holds one background brush per
    /// tile image (indexed by the RubyTileImage value) and the command that brings one of its tiles
    /// to the camera; the command parameter is the RubyTileImage of the tile.
    /// </summary>
    internal class ChipChamberDesc : NotifierBase
    {
        private RubyChamber _name;

        public ChipChamberDesc(Action<RubyChamber, RubyTileImage> moveTileToCamera, Func<RubyChamber, RubyTileImage, bool> canMoveTileToCamera)
        {
            MoveTileToCamera = new DelegateCommandLight<RubyTileImage>(
                image => moveTileToCamera(Name, image),
                image => canMoveTileToCamera(Name, image));

            // Tiles start with the not-selected colour the robot view model uses.
            Brush notSelected = Application.Current?.TryFindResource("PrimaryHueDarkBrush") as Brush;
            TileBackgroundColor = new ObservableCollection<Brush>(
                Enum.GetValues<RubyTileImage>().Select(_ => notSelected));
        }

        public RubyChamber Name
        {
            get => _name;
            set { _name = value; Notify(); }
        }

        /// <summary>
        /// Replacing an element raises the indexer change, so a binding to TileBackgroundColor[i]
        /// follows the selection.
        /// </summary>
        public ObservableCollection<Brush> TileBackgroundColor { get; }

        public IDelegateCommandLight MoveTileToCamera { get; }
    }
}
