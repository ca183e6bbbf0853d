/*
 * Shows a module's name, a status text in a configurable brush and an LED whose colour comes from
 * a Color property. The constructor binds the two text blocks to the name, status and status-brush
 * properties, while the LED is updated only by the colour property's callback, which builds a
 * SolidColorBrush for ledCircle. The CLR setters of those four properties also raise
 * PropertyChanged; InitCommand and IsInitEnabled have neither a callback nor notification.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ServiceSoftware.UserControls
{
    /// <summary>
    /// Lógica de interacción para StateModule.xaml
    /// </summary>
    public partial class StateModule : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {            
        //LED
        public static readonly DependencyProperty LedColorProperty =
         DependencyProperty.Register("LedColorValue", typeof(Color), typeof(StateModule), 
         new FrameworkPropertyMetadata(Colors.Gray, new PropertyChangedCallback(OnColorChanged)));

        //TEXTO MODULO
        public static readonly DependencyProperty ModuleNameTextProperty =
         DependencyProperty.Register("ModuleNameText", typeof(string), typeof(StateModule),
         new FrameworkPropertyMetadata("module name",null));

        //TEXTO ESTATUS
        public static readonly DependencyProperty ModuleStatusTextProperty =
        DependencyProperty.Register("ModuleStatusText", typeof(string), typeof(StateModule),
        new FrameworkPropertyMetadata("status module", null));

        //COLOR TEXTO ESTATUS
        public static readonly DependencyProperty ModuleStatusTextColorProperty =
        DependencyProperty.Register("ModuleStatusTextColorValue", typeof(SolidColorBrush), typeof(StateModule),
        new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Gray), new PropertyChangedCallback(OnColorStatusChanged)));

        //COMMAND INIT
        public static readonly DependencyProperty InitCommandProperty =
        DependencyProperty.Register("InitCommand", typeof(ICommand), typeof(StateModule),
        new UIPropertyMetadata());

        // INIT ENABLED
        public static readonly DependencyProperty IsInitEnabledProperty =
        DependencyProperty.Register("IsInitEnabled", typeof(bool), typeof(StateModule),
        new UIPropertyMetadata());
        public StateModule()
        {
            // Must run first because the bindings target moduleText and moduleStatusText; the
            // inner braces only scope the binding variables.
            InitializeComponent();
           {
               // With this control as source, the text blocks follow the dependency properties
               // even when XAML or bindings set them without the CLR setters.
               var mttin = new Binding("ModuleNameText") { Mode = BindingMode.TwoWay, Source = this };
               moduleText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, mttin); // text mdule name
               var msttin = new Binding("ModuleStatusText") { Mode = BindingMode.TwoWay, Source = this };
               moduleStatusText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, msttin); // text mdule name
               var mssctin= new Binding("ModuleStatusTextColorValue") { Mode = BindingMode.TwoWay, Source = this };
               // The status colour reaches the text only through this Foreground binding.
               moduleStatusText.SetBinding(System.Windows.Controls.TextBlock.ForegroundProperty, mssctin); // text mdule name
            }
        }
        // Event CAMBIO PROPIEDADES HANDLER +
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the setters after SetValue, even when the value is unchanged; values set by a
        /// binding or XAML skip it.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //COLOR LED CAMBIO
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The registration names StateModule as owner, so the callback only runs for
            // StateModule instances and the cast does not yield null.
            StateModule c = d as StateModule;
            // A new SolidColorBrush is built on each change because Foreground takes a brush, not
            // a colour.
            Color? col = e.NewValue as Color?;
            // This block allows usage in a XAML binding or without binging, but initialized in code, i.e. direct call.        
            c.ledCircle.Foreground = col != null ? new SolidColorBrush(col.Value) : new SolidColorBrush(Colors.Gray);

        }

      /// <summary>
      /// Led color value
      /// </summary>
        public System.Windows.Media.Color LedColorValue
        {
            // The registered name is "LedColorValue", matching this property rather than the
            // LedColorProperty field, so bindings must use that name; the default is gray.
            get
            {
                return (System.Windows.Media.Color)(GetValue(LedColorProperty));
            }

            set
            {
                SetValue(LedColorProperty, value);
                OnPropertyChanged("LedColorValue");
            }
         }
        /// <summary>
        /// Module name text
        /// </summary>
        public string ModuleNameText
        {
            // Defaults to the placeholder "module name"; with no callback registered, the text
            // block changes only through the constructor's binding.
            get { return (string)(GetValue(ModuleNameTextProperty)); }

            set
            {
                SetValue(ModuleNameTextProperty, value);
                OnPropertyChanged("ModuleNameText");
            }
        }
        /// <summary>
        /// Module status text
        /// </summary>
        public string ModuleStatusText
        {
            // Defaults to the placeholder "status module" and reaches the text block only through
            // the constructor's binding.
            get { return (string)(GetValue(ModuleStatusTextProperty)); }

            set
            {
                SetValue(ModuleStatusTextProperty, value);
                OnPropertyChanged("ModuleStatusText");
            }
        }

        private static void OnColorStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
 
        }

        /// <summary>
        /// Module Status color
        /// </summary>
        public SolidColorBrush ModuleStatusTextColorValue
        {
            // Registered as "ModuleStatusTextColorValue", the name the constructor's Foreground
            // binding uses; the default is a gray brush.
            get
            {
                return (SolidColorBrush)(GetValue(ModuleStatusTextColorProperty));
            }

            set
            {
                SetValue(ModuleStatusTextColorProperty, value);
                OnPropertyChanged("ModuleStatusTextColorValue");
            }
        }
        /// <summary>
        /// InitCommand and IsInitEnabled default to null and false, and their setters raise no
        /// PropertyChanged.
        /// </summary>
        public ICommand InitCommand
        {
            get { return (ICommand)(GetValue(InitCommandProperty)); }
            set { SetValue(InitCommandProperty, value); }
        }
        public bool IsInitEnabled
        {
            get { return (bool)(GetValue(IsInitEnabledProperty)); }
            set { SetValue(IsInitEnabledProperty, value); }
        }
    }   
}
