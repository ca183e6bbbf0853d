using System.Windows.Media;
using CommonDataEnumTypes;
using GalvoTro.WPF.Core;

namespace ServiceSoftware.Views.Robot
{
    /// <summary>
    /// One robot location shown on the robot screen: the location, its stored X/Y/Z in mm and the
    /// colours of its selection state. The view model refreshes the positions and colours in
    /// place, so every setter notifies the bound view.
    /// </summary>
    internal class RobotLocationSs : NotifierBase
    {
        private RoboticLocation _location;
        private bool _adjustable;
        private Brush _backgroundColor;
        private Brush _textColor;
        private float _xPositionMm;
        private float _yPositionMm;
        private float _zPositionMm;

        public RoboticLocation Location
        {
            get => _location;
            set { _location = value; Notify(); }
        }

        /// <summary>
        /// True when the location's stored position may be adjusted and saved from the screen.
        /// </summary>
        public bool Adjustable
        {
            get => _adjustable;
            set { _adjustable = value; Notify(); }
        }

        public Brush BackgroundColor
        {
            get => _backgroundColor;
            set { _backgroundColor = value; Notify(); }
        }

        public Brush TextColor
        {
            get => _textColor;
            set { _textColor = value; Notify(); }
        }

        public float XPositionMm
        {
            get => _xPositionMm;
            set { _xPositionMm = value; Notify(); }
        }

        public float YPositionMm
        {
            get => _yPositionMm;
            set { _yPositionMm = value; Notify(); }
        }

        public float ZPositionMm
        {
            get => _zPositionMm;
            set { _zPositionMm = value; Notify(); }
        }
    }
}
