/*
 * Bindable model of one LED: its current, position, colours, allowed range, name and Z offset. It
 * implements INotifyPropertyChanged itself, and only CurrentValue and LedPosition raise change
 * events. The two save commands don't save anything themselves. They pass FlashLedID to the
 * ExecuteSaveLedNCurrent and ExecuteSaveLedNPosition delegates, which the owning controller
 * assigns after construction.
 */
using GalvoTro.WPF.Core.Commands;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;


namespace ServiceSoftware.Views.Optical
{
    public class LedElement : ILedElement, INotifyPropertyChanged
    {
        private int _currentValueText;
        private float _ledPosition;

        public SolidColorBrush LedColor1Value { get; set; }
        public SolidColorBrush LedColor2Value { get; set; }

        public int CurrentValue
        {
            get => _currentValueText;
            set
            {
                _currentValueText = value;
                OnPropertyChanged();
            }
        }

        public CommonDataEnumTypes.FlashLedsID FlashLedID { get; set; }

        public int MinAllowedRange { get; set; }
        public int MaxAllowedRange { get; set; }
        public string LedName { get; set; }
        public float LedPosition
        {
            get => _ledPosition;
            set
            {
                _ledPosition = value;
                OnPropertyChanged();
            }
        }
        public float ZOffsetScan { get; set; }

        public IDelegateCommandLight SaveLedCurrentCommand { get; set; }
        public IDelegateCommandLight SaveLedPositionCommand { get; set; }

        public LedElement()
        {
            // This copies whatever brush LedColor1Value holds at this moment, which is null in a
            // new object. Setting LedColor1Value later does not update LedColor2Value.
            LedColor2Value = LedColor1Value;
            SaveLedCurrentCommand = new DelegateCommandLight(ExecuteSaveLedCurrent);
            SaveLedPositionCommand = new DelegateCommandLight(ExecuteSaveLedPosition);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the parameter with the calling property's name, so each event
        /// names the property that changed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string price = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(price));
        }

        #region Commands Implementations

        /// <summary>
        /// Delegate to ExecuteCommand
        /// Need to be set in Controller with method will execute command
        /// </summary>
        public Action<CommonDataEnumTypes.FlashLedsID> ExecuteSaveLedNCurrent { get; set; }

        public Action<CommonDataEnumTypes.FlashLedsID> ExecuteSaveLedNPosition { get; set; }

        /// <summary>
        /// Save current for the given led
        /// </summary>
        public void ExecuteSaveLedCurrent()
        {
            // If no delegate has been assigned, the null-conditional call makes the command do
            // nothing.
            ExecuteSaveLedNCurrent?.Invoke(FlashLedID);
        }

        /// <summary>
        /// Save position for the given led
        /// </summary>
        public void ExecuteSaveLedPosition()
        {
            // Same forwarding as the current command; without an assigned delegate this is a
            // no-op.
            ExecuteSaveLedNPosition?.Invoke(FlashLedID);
        }

        #endregion
    }
}
