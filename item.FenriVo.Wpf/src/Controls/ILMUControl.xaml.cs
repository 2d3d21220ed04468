/*
 * Draws a linear unit with clickable motor positions and a direction switch, and exposes the
 * user's choice as two-way bindable properties. Each motor toggle button sets ChosenMotorSpot to
 * its position. The property's change callback then raises PropertyChanged for the eight
 * Is…Selected flags, which are computed from ChosenMotorSpot and have no storage of their own. The
 * direction button and labels all flip IsLeftForward, while the Show… properties are dependency
 * properties defaulting to true whose CLR setters also raise PropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
    /// <summary>
    /// Interaktionslogik für ILMUControl.xaml
    /// </summary>
    public partial class ILMUControl : INotifyPropertyChanged
    {
        /// <summary>
        /// InitializeComponent builds the XAML tree and wires the Click and MouseDown handlers
        /// below. Those handlers are the only code in this class that changes ChosenMotorSpot or
        /// IsLeftForward.
        /// </summary>
        public ILMUControl()
        {
            InitializeComponent();
        }

        #region Enummeration

        /// <summary>
        /// None is the default of ChosenMotorSpot, no click handler sets it, and it has no
        /// Is…Selected flag.
        /// </summary>
        public enum MotorSpot
        {
            None,
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight,
            Left,
            Right,
            MiddleTop,
            MiddleBottom
        }
        #endregion

        #region Dependency Properties

        //MotorSpot 
        public static readonly DependencyProperty MotorSpotProperty =
            DependencyProperty.Register("ChosenMotorSpot", typeof(MotorSpot), typeof(ILMUControl),
            new FrameworkPropertyMetadata(MotorSpot.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMotorSpotPropertyChanged));

        /// <summary>
        /// Two-way by default, so a click on the direction selector writes straight back to a bound
        /// source; it starts as true.
        /// </summary>
        public static readonly DependencyProperty IsLeftForwardProperty =
            DependencyProperty.Register("IsLeftForward", typeof(bool), typeof(ILMUControl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsLeftForwardChanged));

        /// <summary>
        /// Has no change callback, so unlike IsLeftForward it raises no PropertyChanged event; it
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsParallelDriveProperty =
            DependencyProperty.Register("IsParallelDrive", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty ForwardTextProperty =
            DependencyProperty.Register("ForwardText", typeof(string), typeof(ILMUControl),
            new PropertyMetadata("vorwärts"));

        /// <summary>
        /// The property is registered under the name ChosenMotorSpot rather than the field's name,
        /// so XAML and bindings must use ChosenMotorSpot.
        /// </summary>
        public MotorSpot ChosenMotorSpot
        {
            get => (MotorSpot)GetValue(MotorSpotProperty);
            set => SetValue(MotorSpotProperty, value);
        }

        public bool IsLeftForward
        {
            get => (bool)GetValue(IsLeftForwardProperty);
            set => SetValue(IsLeftForwardProperty, value);
        }

        public bool IsParallelDrive
        {
            get => (bool)GetValue(IsParallelDriveProperty);
            set => SetValue(IsParallelDriveProperty, value);
        }

        public string ForwardText
        {
            get => (string)GetValue(ForwardTextProperty);
            set => SetValue(ForwardTextProperty, value);
        }

        /// <summary>
        /// Each of these eight flags is true for exactly one non-None value of ChosenMotorSpot;
        /// when ChosenMotorSpot is None, all of them are false.
        /// </summary>
        public bool IsLowerLeftSelected
        {
            get => ChosenMotorSpot == MotorSpot.LowerLeft;
        }

        public bool IsUpperLeftSelected
        {
            get => ChosenMotorSpot == MotorSpot.UpperLeft;
        }

        public bool IsLowerRightSelected
        {
            get => ChosenMotorSpot == MotorSpot.LowerRight;
        }

        public bool IsUpperRightSelected
        {
            get => ChosenMotorSpot == MotorSpot.UpperRight;
        }

        public bool IsRightSelected
        {
            get => ChosenMotorSpot == MotorSpot.Right;
        }

        public bool IsMiddleTopSelected
        {
            get => ChosenMotorSpot == MotorSpot.MiddleTop;
        }

        public bool IsMiddleBottomSelected
        {
            get => ChosenMotorSpot == MotorSpot.MiddleBottom;
        }

        public bool IsLeftSelected
        {
            get => ChosenMotorSpot == MotorSpot.Left;
        }

        // Motor_UpperLeft
        public bool ShowMotor_UpperLeft
        {
            get => (bool)GetValue(ShowMotor_UpperLeftProperty);
            // Raises PropertyChanged only when the value is set through this wrapper. A value that
            // arrives by binding, style or SetValue changes the dependency property without this
            // event, and the other ShowMotor setters and ShowDirectionSelection work the same way.
            set
            {
                SetValue(ShowMotor_UpperLeftProperty, value);
                OnPropertyChanged("ShowMotor_UpperLeft");
            }
        }

        // Motor_UpperRight
        public bool ShowMotor_UpperRight
        {
            get => (bool)GetValue(ShowMotor_UpperRightProperty);
            set
            {
                SetValue(ShowMotor_UpperRightProperty, value);
                OnPropertyChanged("ShowMotor_UpperRight");
            }
        }

        // Motor_LowerLeft
        public bool ShowMotor_LowerLeft
        {
            get => (bool)GetValue(ShowMotor_LowerLeftProperty);
            set
            {
                SetValue(ShowMotor_LowerLeftProperty, value);
                OnPropertyChanged("ShowMotor_LowerLeft");
            }
        }

        // Motor_LowerRight
        public bool ShowMotor_LowerRight
        {
            get => (bool)GetValue(ShowMotor_LowerRightProperty);
            set
            {
                SetValue(ShowMotor_LowerRightProperty, value);
                OnPropertyChanged("ShowMotor_LowerRight");
            }
        }

        // Motor_Left
        public bool ShowMotor_Left
        {
            get => (bool)GetValue(ShowMotor_LeftProperty);
            set
            {
                SetValue(ShowMotor_LeftProperty, value);
                OnPropertyChanged("ShowMotor_Left");
            }
        }

        // Motor_Right
        public bool ShowMotor_Right
        {
            get => (bool)GetValue(ShowMotor_RightProperty);
            set
            {
                SetValue(ShowMotor_RightProperty, value);
                OnPropertyChanged("ShowMotor_Right");
            }
        }

        // Motor_MiddleTop
        public bool ShowMotor_MiddleTop
        {
            get => (bool)GetValue(ShowMotor_MiddleTopProperty);
            set
            {
                SetValue(ShowMotor_MiddleTopProperty, value);
                OnPropertyChanged("ShowMotor_MiddleTop");
            }
        }

        // Motor_MiddleBottom
        public bool ShowMotor_MiddleBottom
        {
            get => (bool)GetValue(ShowMotor_MiddleBottomProperty);
            set
            {
                SetValue(ShowMotor_MiddleBottomProperty, value);
                OnPropertyChanged("ShowMotor_MiddleBottom");
            }
        }

        // Show DirectionSelection-Stackpanel
        public bool ShowDirectionSelection
        {
            get => (bool)GetValue(ShowDirectionSelectionProperty);
            set
            {
                SetValue(ShowDirectionSelectionProperty, value);
                OnPropertyChanged("ShowDirectionSelection");
            }
        }

        /// <summary>
        /// All nine Show… properties default to true and have no change callbacks.
        /// </summary>
        public static readonly DependencyProperty ShowMotor_UpperLeftProperty =
            DependencyProperty.Register("ShowMotor_UpperLeft", typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_UpperRightProperty =
        DependencyProperty.Register("ShowMotor_UpperRight", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_LowerLeftProperty =
        DependencyProperty.Register("ShowMotor_LowerLeft", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_LowerRightProperty =
        DependencyProperty.Register("ShowMotor_LowerRight", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_LeftProperty =
        DependencyProperty.Register("ShowMotor_Left", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_RightProperty =
        DependencyProperty.Register("ShowMotor_Right", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_MiddleTopProperty =
        DependencyProperty.Register("ShowMotor_MiddleTop", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_MiddleBottomProperty =
        DependencyProperty.Register("ShowMotor_MiddleBottom", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowDirectionSelectionProperty =
        DependencyProperty.Register("ShowDirectionSelection", typeof(bool), typeof(ILMUControl),
            new PropertyMetadata(true));

        #endregion Dependency Properties

        #region INotifyPropertyChanged

        /// <summary>
        /// Raises PropertyChanged for the given name; the null-conditional call does nothing when
        /// no handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Dependency Property Changed

        /// <summary>
        /// Runs on every real change of ChosenMotorSpot, whatever set it, and announces all eight
        /// flags rather than only the old and new one. Going from UpperLeft to LowerRight,
        /// IsUpperLeftSelected turns false, IsLowerRightSelected turns true, and the other six are
        /// re-read unchanged.
        /// </summary>
        private static void OnMotorSpotPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ILMUControl;
            control.OnPropertyChanged("IsLowerLeftSelected");
            control.OnPropertyChanged("IsUpperLeftSelected");
            control.OnPropertyChanged("IsLowerRightSelected");
            control.OnPropertyChanged("IsUpperRightSelected");
            control.OnPropertyChanged("IsRightSelected");
            control.OnPropertyChanged("IsMiddleTopSelected");
            control.OnPropertyChanged("IsMiddleBottomSelected");
            control.OnPropertyChanged("IsLeftSelected");
            // ChosenMotorSpot is announced last, after the flags that derive from it.
            control.OnPropertyChanged("ChosenMotorSpot");
        }

        /// <summary>
        /// Mirrors IsLeftForward changes as a PropertyChanged event for listeners that use
        /// INotifyPropertyChanged instead of the dependency property.
        /// </summary>
        private static void OnIsLeftForwardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ILMUControl;
            control.OnPropertyChanged("IsLeftForward");
        }

        #endregion Dependency Property Changed

        #region Events

        /// <summary>
        /// Each motor handler assigns its position and keeps the clicked button checked, since
        /// clicking the position that is already chosen leaves the value unchanged and runs no
        /// change callback.
        /// </summary>
        private void MotorLowerRight_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.LowerRight;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorUpperRight_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.UpperRight;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorLowerLeft_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.LowerLeft;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorUpperLeft_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.UpperLeft;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorRight_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.Right;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorMiddleTop_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.MiddleTop;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorMiddleBottom_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.MiddleBottom;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        private void MotorLeft_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            ChosenMotorSpot = MotorSpot.Left;
            ((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        }

        /// <summary>
        /// Both direction buttons toggle the same flag, so either one reverses the direction
        /// whichever side it is on; two presses return to the starting value.
        /// </summary>
        private void Direction_Click(object sender, RoutedEventArgs e)
        {
            IsLeftForward = !IsLeftForward;
        }

        /// <summary>
        /// The direction labels react to any mouse button going down, and each press flips
        /// IsLeftForward once, just like the buttons.
        /// </summary>
        private void Direction_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsLeftForward = !IsLeftForward;
        }

        #endregion Events
    }
}
