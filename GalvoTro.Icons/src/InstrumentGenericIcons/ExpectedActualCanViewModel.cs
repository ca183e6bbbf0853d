/*
 * Holds an expected and an actual reading for a can (connection flag, liquid level and type) as
 * six independent properties that notify bound views. Each setter stores the new value and then
 * calls OnPropertyChanged. It does this on every assignment, even one that repeats the current
 * value, so bindings refresh each time. Expected and actual values are never compared or linked
 * here.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    public class ExpectedActualCanViewModel : INotifyPropertyChanged
    {
        private bool _actualConnection;
        private CanLiquidLevel _actualLevel;
        private SystemCanType _actualType;
        private bool _expectedConnection;
        private CanLiquidLevel _expectedLevel;
        private SystemCanType _expectedType;

        /// <summary>
        /// Null until a listener subscribes, so OnPropertyChanged checks for null before invoking
        /// it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool ActualConnection
        {
            get => _actualConnection;
            set
            {
                _actualConnection = value;
                OnPropertyChanged();
            }
        }

        public CanLiquidLevel ActualLevel
        {
            get => _actualLevel;
            set
            {
                _actualLevel = value;
                OnPropertyChanged();
            }
        }

        public SystemCanType ActualType
        {
            get => _actualType;
            set
            {
                _actualType = value;
                OnPropertyChanged();
            }
        }

        public bool ExpectedConnection
        {
            get => _expectedConnection;
            set
            {
                _expectedConnection = value;
                OnPropertyChanged();
            }
        }

        public CanLiquidLevel ExpectedLevel
        {
            get => _expectedLevel;
            set
            {
                _expectedLevel = value;
                OnPropertyChanged();
            }
        }

        public SystemCanType ExpectedType
        {
            get => _expectedType;
            set
            {
                _expectedType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, for example
        /// "ActualLevel", so setters pass no argument. Derived classes may override this method.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
