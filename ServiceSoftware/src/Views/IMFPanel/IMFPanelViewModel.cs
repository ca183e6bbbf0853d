/*
 * View model for a panel that sets colours on areas of an IMF through ICommunicationService. The
 * user picks an area and edits a steady colour and two blink colours, either as Color values or as
 * separate R, G and B bytes that are kept in sync. Two blink delays are entered as text. The
 * commands then send the selected area's colour or blink pattern, or a turn-off request. All
 * commands are enabled only while the main service is reported active: the constructor reads that
 * state once and then follows two service events, which Dispose unsubscribes.
 */
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using CommonData;
using System;
using ServiceSoftware.Interfaces;
using CommunicationPocos;
using System.ServiceProcess;
using Microsoft.Win32;
using Utility;
using System.CodeDom.Compiler;
using System.Management;
using System.Windows.Media;

using static System.Net.Mime.MediaTypeNames;

namespace ServiceSoftware.Views.IMFPanel
{
    /// <summary>
    /// Holds event subscriptions on the communication service. Call Dispose when the panel is
    /// discarded, or the service's events keep referencing and updating this instance.
    /// </summary>
    public class IMFPanelViewModel : NotifierBase, IDisposable
    {
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Both brushes are read from the application resources during construction, so an instance
        /// needs a running Application.Current whose resources define these keys.
        /// </summary>
        private System.Windows.Media.SolidColorBrush SelectedItemColor = (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["PrimaryHueLightBrush"];
        private System.Windows.Media.SolidColorBrush NotSelectedItemColor = (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["PrimaryHueDarkBrush"];
        private IInformationBar _informationBar;
        private bool _isMainServiceActived;
        public bool IsMainServiceActived
        {
            get => _isMainServiceActived;
            set
            {
                if (_isMainServiceActived == value)
                {
                    return;
                }
                _isMainServiceActived = value;
                // Every change re-queries CanExecute on all five commands before notifying,
                // because each command's enabled state is exactly this flag; without these calls
                // the buttons would keep their old enabled state.
                SetAreaColor.RaiseCanExecuteChanged();
                SetAreaColorBlink.RaiseCanExecuteChanged();
                TurnOffArea.RaiseCanExecuteChanged();
                TurnOffAllAreas.RaiseCanExecuteChanged();
                SelectArea.RaiseCanExecuteChanged();
                Notify(nameof(IsMainServiceActived));
            }
        }
        /// <summary>
        /// Three slots shared by index with the colour arrays below: 0 is the steady colour, and 1
        /// and 2 are the two blink colours. Each slot's brush is rebuilt from the matching Color
        /// whenever that colour is set.
        /// </summary>
        private Brush[] _popupButtonColor;
        public Brush PopupButtonColor
        {
            get => _popupButtonColor[0];
            set
            {
                if (_popupButtonColor[0] == value)
                {
                    return;
                }
                _popupButtonColor[0] = value;
                Notify(nameof(PopupButtonColor));
            }
        }
        public Brush PopupButtonBlink1
        {
            get => _popupButtonColor[1];
            set
            {
                if (_popupButtonColor[1] == value)
                {
                    return;
                }
                _popupButtonColor[1] = value;
                Notify(nameof(PopupButtonBlink1));
            }
        }
        public Brush PopupButtonBlink2
        {
            get => _popupButtonColor[2];
            set
            {
                if (_popupButtonColor[2] == value)
                {
                    return;
                }
                _popupButtonColor[2] = value;
                Notify(nameof(PopupButtonBlink2));
            }
        }
        /// <summary>
        /// Color values for the same three slots. The byte arrays below hold their channels
        /// separately, and the setters and ColorPickerUpdate keep the two views equal.
        /// </summary>
        private Color[] _colorPicker;
        /// <summary>
        /// While this is true, channel setters still store and notify, but ColorPickerUpdate
        /// returns early. Writing the channels of a whole colour therefore does not rebuild that
        /// colour from half-updated bytes.
        /// </summary>
        private bool _preventColorPickerUpdate = false;
        public Color ColorPickerSetColor
        {
            get => _colorPicker[0];
            set
            {
                if (_colorPicker[0] == value)
                {
                    return;
                }
                _colorPicker[0] = value;
                // Example: changing from 10,20,30 to 200,20,30 stores the new colour first.
                // Setting R to 200 then calls ColorPickerUpdate(0), which returns because of the
                // flag, and the G and B setters return because their values are equal. Finally the
                // preview brush is replaced and the flag cleared.
                _preventColorPickerUpdate = true;
                ColorPickerSetColorR = _colorPicker[0].R;
                ColorPickerSetColorG = _colorPicker[0].G;
                ColorPickerSetColorB = _colorPicker[0].B;
                // Alpha is one field for all three slots, so setting any colour overwrites the
                // alpha the other two slots will use on their next channel edit.
                ColorPickerA = _colorPicker[0].A;
                PopupButtonColor = new SolidColorBrush(_colorPicker[0]);
                _preventColorPickerUpdate = false;
                Notify(nameof(ColorPickerSetColor));

            }
        }
        public Color ColorPickerSetBlink1
        {
            get => _colorPicker[1];
            set
            {
                if (_colorPicker[1] == value)
                {
                    return;
                }
                _colorPicker[1] = value;
                _preventColorPickerUpdate = true;
                ColorPickerSetBlink1R = _colorPicker[1].R;
                ColorPickerSetBlink1G = _colorPicker[1].G;
                ColorPickerSetBlink1B = _colorPicker[1].B;
                ColorPickerA = _colorPicker[1].A;
                PopupButtonBlink1 = new SolidColorBrush(_colorPicker[1]);
                _preventColorPickerUpdate = false;
                Notify(nameof(ColorPickerSetBlink1));
            }
        }
        public Color ColorPickerSetBlink2
        {
            get => _colorPicker[2];
            set
            {
                if (_colorPicker[2] == value)
                {
                    return;
                }
                _colorPicker[2] = value;
                _preventColorPickerUpdate = true;
                ColorPickerSetBlink2R = _colorPicker[2].R;
                ColorPickerSetBlink2G = _colorPicker[2].G;
                ColorPickerSetBlink2B = _colorPicker[2].B;
                ColorPickerA = _colorPicker[2].A;
                PopupButtonBlink2 = new SolidColorBrush(_colorPicker[2]);
                _preventColorPickerUpdate = false;
                Notify(nameof(ColorPickerSetBlink2));
            }
        }

        /// <summary>
        /// Per-slot red bytes, indexed like _colorPicker; the green and blue arrays below use the
        /// same layout.
        /// </summary>
        private byte[] _colorPickerR;
        public byte ColorPickerSetColorR
        {
            get => _colorPickerR[0];
            set
            {
                if (_colorPickerR[0] == value)
                {
                    return;
                }
                _colorPickerR[0] = value;
                // Rebuilds ColorPickerSetColor from the three channel bytes and the shared alpha,
                // which in turn refreshes PopupButtonColor.
                ColorPickerUpdate(0);
                Notify(nameof(ColorPickerSetColorR));
            }
        }
        public byte ColorPickerSetBlink1R
        {
            get => _colorPickerR[1];
            set
            {
                if (_colorPickerR[1] == value)
                {
                    return;
                }
                _colorPickerR[1] = value;
                ColorPickerUpdate(1);
                Notify(nameof(ColorPickerSetBlink1R));
            }
        }
        public byte ColorPickerSetBlink2R
        {
            get => _colorPickerR[2];
            set
            {
                if (_colorPickerR[2] == value)
                {
                    return;
                }
                _colorPickerR[2] = value;
                ColorPickerUpdate(2);
                Notify(nameof(ColorPickerSetBlink2R));
            }
        }

        private byte[] _colorPickerG;
        public byte ColorPickerSetColorG
        {
            get => _colorPickerG[0];
            set
            {
                if (_colorPickerG[0] == value)
                {
                    return;
                }
                _colorPickerG[0] = value;
                ColorPickerUpdate(0);
                Notify(nameof(ColorPickerSetColorG));
            }
        }
        public byte ColorPickerSetBlink1G
        {
            get => _colorPickerG[1];
            set
            {
                if (_colorPickerG[1] == value)
                {
                    return;
                }
                _colorPickerG[1] = value;
                ColorPickerUpdate(1);
                Notify(nameof(ColorPickerSetBlink1G));
            }
        }
        public byte ColorPickerSetBlink2G
        {
            get => _colorPickerG[2];
            set
            {
                if (_colorPickerG[2] == value)
                {
                    return;
                }
                _colorPickerG[2] = value;
                ColorPickerUpdate(2);
                Notify(nameof(ColorPickerSetBlink2G));
            }
        }

        private byte[] _colorPickerB;
        public byte ColorPickerSetColorB
        {
            get => _colorPickerB[0];
            set
            {
                if (_colorPickerB[0] == value)
                {
                    return;
                }
                _colorPickerB[0] = value;
                ColorPickerUpdate(0);
                Notify(nameof(ColorPickerSetColorB));
            }
        }
        public byte ColorPickerSetBlink1B
        {
            get => _colorPickerB[1];
            set
            {
                if (_colorPickerB[1] == value)
                {
                    return;
                }
                _colorPickerB[1] = value;
                ColorPickerUpdate(1);
                Notify(nameof(ColorPickerSetBlink1B));
            }
        }
        public byte ColorPickerSetBlink2B
        {
            get => _colorPickerB[2];
            set
            {
                if (_colorPickerB[2] == value)
                {
                    return;
                }
                _colorPickerB[2] = value;
                ColorPickerUpdate(2);
                Notify(nameof(ColorPickerSetBlink2B));
            }
        }
        
        /// <summary>
        /// Changing alpha alone only notifies and does not call ColorPickerUpdate. The Color values
        /// and brushes take the new alpha when a channel of that slot is next edited.
        /// </summary>
        private byte _colorPickerA;
        public byte ColorPickerA
        {
            get => _colorPickerA;
            set
            {
                if (_colorPickerA == value)
                {
                    return;
                }
                _colorPickerA = value;
                Notify(nameof(ColorPickerA));
            }
        }



        /// <summary>
        /// Builds a new array from the enum, in value order, on every read.
        /// </summary>
        public CommonDataEnumTypes.ImfArea[] ImfAreaList => (CommonDataEnumTypes.ImfArea[])Enum.GetValues(typeof(CommonDataEnumTypes.ImfArea));
        /// <summary>
        /// Compared with the requested area in ExecuteSelectArea; the constructor seeds it with an
        /// out-of-range value.
        /// </summary>
        private CommonDataEnumTypes.ImfArea _selectedArea { get; set; }

        /// <summary>
        /// One brush per ImfArea, indexed by the area's integer value: the selected area holds
        /// SelectedItemColor and every other area holds NotSelectedItemColor.
        /// </summary>
        private Brush[] _imfAreaBackgroundColorList;
        public Brush[] ImfAreaBackgroundColorList
        {
            get { return _imfAreaBackgroundColorList; }
            set
            {
                // Reference comparison: ExecuteSelectArea assigns a freshly built array each time
                // it rebuilds, so each selection change notifies, while reassigning the same array
                // instance does not.
                if (_imfAreaBackgroundColorList == value) { return; }
                _imfAreaBackgroundColorList = value;
                Notify(nameof(ImfAreaBackgroundColorList));                 //If class Changes, then it will update everywhere.
            }
        }

        /// <summary>
        /// Two delay strings, each initialised to "500" and kept as text so any input can be typed;
        /// they are parsed only when the blink command runs.
        /// </summary>
        private string[] _blinkDelay;
        public string BlinkDelay1
        {
            get => _blinkDelay[0];
            set
            {
                if (_blinkDelay[0] == value)
                {
                    return;
                }
                // Only stores the text and raises no notification; ExecuteSetBlink reads the field
                // directly at execute time.
                _blinkDelay[0] = value;
            }
        }
        public string BlinkDelay2
        {
            get => _blinkDelay[1];
            set
            {
                if (_blinkDelay[1] == value)
                {
                    return;
                }
                _blinkDelay[1] = value;
            }
        }

        /// <summary>
        /// All five commands share CanExecuteSetColor, so they are enabled and disabled together.
        /// </summary>
        public IDelegateCommandLight SetAreaColor { get; }
        public IDelegateCommandLight SetAreaColorBlink { get; }
        public IDelegateCommandLight TurnOffArea { get; }
        public IDelegateCommandLight TurnOffAllAreas { get; }
        public IDelegateCommandLight SelectArea { get; }

        public IMFPanelViewModel(ICommunicationService communicationService, IInformationBar informationBar)
        {
            _communicationService = communicationService;
            _informationBar = informationBar;

            SetAreaColor = new DelegateCommandLight(() => ExecuteSetColor(), () => CanExecuteSetColor());
            SetAreaColorBlink = new DelegateCommandLight(() => ExecuteSetBlink(), () => CanExecuteSetColor());
            TurnOffArea = new DelegateCommandLight(() => ExecuteTurnOffArea(), () => CanExecuteSetColor());
            TurnOffAllAreas = new DelegateCommandLight(() => ExecuteTurnOffAllAreas(), () => CanExecuteSetColor());
            // SelectArea receives its command parameter as object and passes it to
            // ExecuteSelectArea, which unboxes it to ImfArea.
            SelectArea = new DelegateCommandLight<object>((selectedArea) => ExecuteSelectArea(selectedArea), (selectedArea) => CanExecuteSetColor());

            // All these arrays must exist before ExecuteSelectArea and the colour setters run. new
            // Color[3] leaves each slot at A=R=G=B=0, and the alpha field also starts at 0.
            _popupButtonColor = new Brush[3];
            _colorPicker = new Color[3];
            _colorPickerR = new byte[3];
            _colorPickerG = new byte[3];
            _colorPickerB = new byte[3];
            _blinkDelay = new string[2] { "500", "500" };
            _imfAreaBackgroundColorList = new Brush[Enum.GetValues(typeof(CommonDataEnumTypes.ImfArea)).Length];

            // Out-of-range sentinel, so Logo never equals the current area and the first
            // selection builds the background array rather than returning early.
            _selectedArea = (CommonDataEnumTypes.ImfArea)(-1);
            // Selecting Logo here fills the background array before the view first binds to it.
            ExecuteSelectArea(CommonDataEnumTypes.ImfArea.Logo);

            // Reads the current status once so the commands start in the right enabled state; the
            // two events below then deliver later changes.
            OnConnectionChanged(_communicationService.IsMainServiceActive());

            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
        }
        /// <summary>
        /// Rebuilds one slot's Color (0 steady, 1 and 2 blink) from its channel bytes plus the
        /// shared alpha and assigns it through the property setter. That setter rewrites the same
        /// bytes, which are no-ops because they are equal, and updates the preview brush. Any other
        /// colorNum does nothing.
        /// </summary>
        private void ColorPickerUpdate(int colorNum)
        {
            if (_preventColorPickerUpdate == true) { return; }
            if (colorNum == 0)
            {
                ColorPickerSetColor = new Color() { R = ColorPickerSetColorR, G = ColorPickerSetColorG, B = ColorPickerSetColorB, A = ColorPickerA };
            }
            if (colorNum == 1)
            {
                ColorPickerSetBlink1 = new Color() { R = ColorPickerSetBlink1R, G = ColorPickerSetBlink1G, B = ColorPickerSetBlink1B, A = ColorPickerA };
            }
            if (colorNum == 2)
            {
                ColorPickerSetBlink2 = new Color() { R = ColorPickerSetBlink2R, G = ColorPickerSetBlink2G, B = ColorPickerSetBlink2B, A = ColorPickerA };
            }
        }
        /// <summary>
        /// Sends only the red, green and blue bytes of the steady colour for the selected area; the
        /// alpha edited in the picker is not part of the message.
        /// </summary>
        private void ExecuteSetColor()
        {
            ColorPoco color = new ColorPoco()
            {
                Red = ColorPickerSetColorR,
                Green = ColorPickerSetColorG,
                Blue = ColorPickerSetColorB,
            };

            _communicationService.SetColor(_selectedArea, color);
        }

        private void ExecuteSetBlink()
        {       
            ushort value1, value2;
            // Uses & rather than &&, so both conversions always run, which also leaves both out
            // values definitely assigned for the call below.
            var isSucessful = Conversions.TryParseStrToUshort(_blinkDelay[0], out value1) &
                            Conversions.TryParseStrToUshort(_blinkDelay[1], out value2);

            // If either conversion reports failure, the user sees a message on the information bar
            // and nothing is sent.
            if (!isSucessful)
            {
                _informationBar.Enqueue("Format is incorrect");
                return;
            }

            ColorPoco color1 = new ColorPoco() { Red = ColorPickerSetBlink1R, Green = ColorPickerSetBlink1G, Blue = ColorPickerSetBlink1B };
            ColorPoco color2 = new ColorPoco() { Red = ColorPickerSetBlink2R, Green = ColorPickerSetBlink2G, Blue = ColorPickerSetBlink2B };

            // Both blink colours go without alpha, and the delays go in field order:
            // _blinkDelay[0] as value1 and _blinkDelay[1] as value2.
            _communicationService.SetBlink(_selectedArea, color1, color2, value1, value2);
        }

        private bool CanExecuteSetColor()
        {
            return _isMainServiceActived;
        }
        private void ExecuteTurnOffArea()
        {
            _communicationService.TurnOffArea(_selectedArea);
        }
        /// <summary>
        /// Calls TurnOffIMF regardless of which area is selected.
        /// </summary>
        private void ExecuteTurnOffAllAreas()
        {
            _communicationService.TurnOffIMF();
        }
        private void ExecuteSelectArea(object selectedArea)
        {
            // The parameter is unboxed straight to ImfArea, so null or an unrelated type throws.
            // Later indexing by (int)area also requires the enum values to run from 0 to count
            // minus 1.
            var selectedAreaTyped = (CommonDataEnumTypes.ImfArea)selectedArea;
            // Example: with Logo selected, choosing Logo again changes nothing. Choosing another
            // area gives that area SelectedItemColor, turns Logo to NotSelectedItemColor and
            // notifies once.
            if (selectedAreaTyped == _selectedArea)
            {
                return;
            }

            var newBackgroundColorArray = new Brush[Enum.GetValues(typeof(CommonDataEnumTypes.ImfArea)).Length];
            foreach (var area in Enum.GetValues<CommonDataEnumTypes.ImfArea>())
            {
                newBackgroundColorArray[(int)area] = (area == selectedAreaTyped) ?
                    SelectedItemColor : NotSelectedItemColor;
            }
            // The field is set before the property notifies, so any handler reacting to the new
            // background array already sees the new area.
            _selectedArea = selectedAreaTyped;
            ImfAreaBackgroundColorList = newBackgroundColorArray;
        }
        /// <summary>
        /// Only Running counts as active; every other status, such as StartPending or Stopped,
        /// disables the commands.
        /// </summary>
        private void OnMainServiceStatusChanged(ServiceControllerStatus status)
        {
            IsMainServiceActived = status == ServiceControllerStatus.Running;
        }
        /// <summary>
        /// Connection changes and service status changes write the same flag, so whichever event
        /// arrives last decides whether the commands are enabled.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;
        }
        /// <summary>
        /// Detaches both handlers added in the constructor and leaves the commands and colours as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
        }
    }
}
