/*
 * Small bindable wrappers for a loading screen, one each for loader slots, lifts, baskets and
 * forks, each carrying an enum location and Brush colours. Only the Brush properties and
 * IsNctOnSlot raise notifications, and they do so on every set, even when the value is unchanged.
 * The plain auto-properties do not notify, so the UI sees them only when first bound or when the
 * whole object is replaced.
 */
using GalvoTro.WPF.Core;
using CommonData;
using System.Windows.Media;

namespace ServiceSoftware.Views.Loading
{
    //Wrapper class for showing the nct counters on loaders
    public class LoaderLocationDisplay : NotifierBase
    {
        public string Title { get; set; }

        public CommonDataEnumTypes.LoaderLocation Location { get; set; }

        private Brush _color;
        public Brush color
        {
            get { return _color; }
            // The string passed to Notify must match the property name exactly, lowercase
            // included, or bindings to color will not refresh.
            set { _color = value; Notify("color"); }
        }

        private float _isNctOnSlot;
        public float IsNctOnSlot
        {
            get { return _isNctOnSlot; }
            set
            {
                // Declared as float, so a binding or trigger reading it receives a number rather
                // than a bool.
                _isNctOnSlot = value; Notify("IsNctOnSlot");
            }
        }
    }

    // Wrapper class for showing elevator positions
    public class LiftLocationTuple : NotifierBase
    {
            public CommonDataEnumTypes.LiftLocation Location { get; set; }
            public float PositionMm { get; set; }

            /// <summary>
            /// The down and up positions sit beside PositionMm with their own colorDown and colorUp
            /// brushes; nothing here keeps them ordered or tied to PositionMm.
            /// </summary>
            public float PositionMmDown { get; set; }
            public float PositionMmUp { get; set; }
            public bool Adjustable { get; set; }

            private Brush _color;
            public Brush color
            {
                get { return _color; }
                set { _color = value; Notify("color"); }
            }

            private Brush _colorUp;
            public Brush colorUp
            {
                get { return _colorUp; }
                set { _colorUp = value; Notify("colorUp"); }
            }

        private Brush _colorDown;
        public Brush colorDown
            {
                get { return _colorDown; }
                set { _colorDown = value; Notify("colorDown"); }
            }
        }

    // Wrapper class for showing basket positions
    public class BasketLocationTuple : NotifierBase
    {
        public CommonDataEnumTypes.BasketLocation Location { get; set; }
        public float PositionMm { get; set; }
        public bool Adjustable { get; set; }

        private Brush _color;
        public Brush color
        {
            get { return _color; }
            set { _color = value; Notify("color"); }
        }
    }

    // Wrapper class for showing forks positions
    public class ForkLocationTuple : NotifierBase
    {
        public CommonDataEnumTypes.ForkLocation Location { get; set; }
        public float PositionMm { get; set; }
        public bool Adjustable { get; set; }

        private Brush _color;
        public Brush color
        {
            get { return _color; }
            set { _color = value; Notify("color"); }
        }
    }
}
