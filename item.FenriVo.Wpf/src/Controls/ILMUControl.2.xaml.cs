/*
 * Shows a linear-axis diagram on which the user picks one motor position and toggles the drive
 * direction. The XAML sets the grid's DataContext to the control itself. Each motor ToggleButton
 * binds one-way to a read-only IsXSelected flag derived from ChosenMotorSpot, and the direction
 * labels bind to IsLeftForward. A click writes ChosenMotorSpot, and its change callback raises
 * PropertyChanged for every derived flag so the IsChecked bindings refresh. The ShowMotor_* and
 * ShowDirectionSelection flags control the visibility of each button and of the direction bar
 * through a BooleanToVisibilityConverter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
    public partial class ILMUControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Each value other than None matches exactly one ToggleButton in the layout. None is the
        /// default of ChosenMotorSpot and leaves every button unchecked.
        /// </summary>
        public enum MotorSpot {
            None = 0,
            UpperLeft = 1,
            UpperRight = 2,
            LowerLeft = 3,
            LowerRight = 4,
            Left = 5,
            Right = 6,
            MiddleTop = 7,
            MiddleBottom = 8
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Dependency Properties

        /// <summary>
        /// Registered under the name ChosenMotorSpot, so bindings and notifications use that name,
        /// not the field name. It binds two-way by default, so a bound source receives the user's
        /// choice without setting Mode.
        /// </summary>
        public static readonly DependencyProperty MotorSpotProperty = DependencyProperty.Register("ChosenMotorSpot",
            typeof(MotorSpot), typeof(ILMUControl), new FrameworkPropertyMetadata(MotorSpot.None,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMotorSpotPropertyChanged));

        /// <summary>
        /// True by default. It is two-way, so a toggle from an arrow or a label reaches a bound
        /// source.
        /// </summary>
        public static readonly DependencyProperty IsLeftForwardProperty = DependencyProperty.Register("IsLeftForward",
            typeof(bool), typeof(ILMUControl), new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsLeftForwardChanged));

        /// <summary>
        /// Has no change callback, so a change here raises no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsParallelDriveProperty = DependencyProperty.Register("IsParallelDrive",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(false));

        /// <summary>
        /// The same text appears in all four direction labels; only the bold copy on the active
        /// side is shown together with the plain labels.
        /// </summary>
        public static readonly DependencyProperty ForwardTextProperty = DependencyProperty.Register("ForwardText",
            typeof(string), typeof(ILMUControl), new PropertyMetadata("vorwärts"));

            

        public MotorSpot ChosenMotorSpot
        {
            get { return (MotorSpot)GetValue(MotorSpotProperty); }
            set { SetValue(MotorSpotProperty, value); }
        }

        public bool IsLeftForward
        {
            get { return (bool)GetValue(IsLeftForwardProperty); }
            set { SetValue(IsLeftForwardProperty, value); }
        }

        public bool IsParallelDrive
        {
            get { return (bool)GetValue(IsParallelDriveProperty); }
            set { SetValue(IsParallelDriveProperty, value); }
        }

        public string ForwardText
        {
            get { return (string)GetValue(ForwardTextProperty); }
            set { SetValue(ForwardTextProperty, value); }
        }

        #endregion

        /// <summary>
        /// These flags drive the toggle buttons. At most one is true at a time, and all are false
        /// for None. They store nothing, so bindings only see new values through the notifications
        /// raised in OnMotorSpotPropertyChanged.
        /// </summary>
        public bool IsLowerLeftSelected
        {
            get { return ChosenMotorSpot == MotorSpot.LowerLeft; }
        }

        public bool IsUpperLeftSelected
        {
            get { return ChosenMotorSpot == MotorSpot.UpperLeft; }
        }

        public bool IsLowerRightSelected
        {
            get { return ChosenMotorSpot == MotorSpot.LowerRight; }
        }


        public bool IsUpperRightSelected
        {
            get { return ChosenMotorSpot == MotorSpot.UpperRight; }
        }

        public bool IsRightSelected
        {
            get { return ChosenMotorSpot == MotorSpot.Right; }
        }

        public bool IsMiddleTopSelected
        {
            get { return ChosenMotorSpot == MotorSpot.MiddleTop; }
        }

        public bool IsMiddleBottomSelected
        {
            get { return ChosenMotorSpot == MotorSpot.MiddleBottom; }
        }

        public bool IsLeftSelected
        {
            get { return ChosenMotorSpot == MotorSpot.Left; }
        }

        #region Show Motor properties DependencyProperties

        /// <summary>
        /// Every motor spot and the direction bar are visible by default; setting a flag to false
        /// collapses that element.
        /// </summary>
        public static readonly DependencyProperty ShowMotor_UpperLeftProperty = DependencyProperty.Register("ShowMotor_UpperLeft",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_UpperRightProperty = DependencyProperty.Register("ShowMotor_UpperRight",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_LowerLeftProperty = DependencyProperty.Register("ShowMotor_LowerLeft",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_LowerRightProperty = DependencyProperty.Register("ShowMotor_LowerRight",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_LeftProperty = DependencyProperty.Register("ShowMotor_Left",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_RightProperty = DependencyProperty.Register("ShowMotor_Right",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_MiddleTopProperty = DependencyProperty.Register("ShowMotor_MiddleTop",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMotor_MiddleBottomProperty = DependencyProperty.Register("ShowMotor_MiddleBottom",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowDirectionSelectionProperty = DependencyProperty.Register("ShowDirectionSelection",
            typeof(bool), typeof(ILMUControl), new PropertyMetadata(true));



        /// <summary>
        /// The XAML bindings watch the dependency property itself. The extra PropertyChanged fires
        /// only when the value is assigned through this setter, not when a binding or style sets
        /// it.
        /// </summary>
        public bool ShowMotor_UpperLeft
        {
            get { return (bool)GetValue(ShowMotor_UpperLeftProperty); }
            set 
            { 
                SetValue(ShowMotor_UpperLeftProperty, value);
                OnPropertyChanged("ShowMotor_UpperLeft");
            }
        }

        public bool ShowMotor_UpperRight
        {
            get { return (bool)GetValue(ShowMotor_UpperRightProperty); }
            set 
            { 
                SetValue(ShowMotor_UpperRightProperty, value);
                OnPropertyChanged("ShowMotor_UpperRight");
            }
        }

        public bool ShowMotor_LowerLeft
        {
            get { return (bool)GetValue(ShowMotor_LowerLeftProperty); }
            set 
            { 
                SetValue(ShowMotor_LowerLeftProperty, value);
                OnPropertyChanged("ShowMotor_LowerLeft");
            }
        }

        public bool ShowMotor_LowerRight
        {
            get { return (bool)GetValue(ShowMotor_LowerRightProperty); }
            set 
            { 
                SetValue(ShowMotor_LowerRightProperty, value);
                OnPropertyChanged("ShowMotor_LowerRight");
            }
        }

        public bool ShowMotor_Left
        {
            get { return (bool)GetValue(ShowMotor_LeftProperty); }
            set 
            {
                SetValue(ShowMotor_LeftProperty, value);
                OnPropertyChanged("ShowMotor_Left");
            }
        }

        public bool ShowMotor_Right
        {
            get { return (bool)GetValue(ShowMotor_RightProperty); }
            set 
            {
                SetValue(ShowMotor_RightProperty, value);
                OnPropertyChanged("ShowMotor_Right");
            }
        }

        public bool ShowMotor_MiddleTop
        {
            get { return (bool)GetValue(ShowMotor_MiddleTopProperty); }
            set 
            {
                SetValue(ShowMotor_MiddleTopProperty, value);
                OnPropertyChanged("ShowMotor_MiddleTop");
            }
        }

        public bool ShowMotor_MiddleBottom
        {
            get { return (bool)GetValue(ShowMotor_MiddleBottomProperty); }
            set 
            {
                SetValue(ShowMotor_MiddleBottomProperty, value);
                OnPropertyChanged("ShowMotor_MiddleBottom");
            }
        }

        public bool ShowDirectionSelection
        {
            get { return (bool)GetValue(ShowDirectionSelectionProperty); }
            set 
            {
                SetValue(ShowDirectionSelectionProperty, value);
                OnPropertyChanged("ShowDirectionSelection");
            }
        }
        #endregion

        public ILMUControl()
        {
            // Must run before anything else so that the named elements and the self-referencing
            // DataContext exist.
            InitializeComponent();
        }

        private void OnPropertyChanged(string prop)
        {
            // Raises the event only when a handler is attached. The name string has to match the
            // property name exactly, since nothing here checks it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #region DependencyProperties Callbacks

        private static void OnMotorSpotPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered only on this type, so d is always an ILMUControl. A
            // change flips up to two flags: the old spot goes from true to false and the new one
            // from false to true, for example LowerLeft to Right. The old value is not inspected,
            // so all eight flags are raised, followed by ChosenMotorSpot.
            var ctrl = d as ILMUControl;
            ctrl.OnPropertyChanged("IsLowerLeftSelected");
            ctrl.OnPropertyChanged("IsUpperLeftSelected");
            ctrl.OnPropertyChanged("IsLowerRightSelected");
            ctrl.OnPropertyChanged("IsUpperRightSelected");
            ctrl.OnPropertyChanged("IsRightSelected");
            ctrl.OnPropertyChanged("IsMiddleTopSelected");
            ctrl.OnPropertyChanged("IsMiddleBottomSelected");
            ctrl.OnPropertyChanged("IsLeftSelected");
            ctrl.OnPropertyChanged("ChosenMotorSpot");
        }

        private static void OnIsLeftForwardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ILMUControl;
            // Forwards every change, whether it came from a click, a binding or code, to listeners
            // of the plain event; the DataTrigger and the visibility binding in the XAML react to
            // the dependency property directly.
            ctrl.OnPropertyChanged("IsLeftForward");
        }

        #endregion

        #region Button click handler

        private void MotorLowerRight_Inaktiv_Click(object sender, RoutedEventArgs e)
        {
            // The motor handlers write ChosenMotorSpot and keep the clicked button checked, since
            // choosing the spot that is already set runs no change callback. Other checked states
            // come back through the one-way IsChecked binding after the change callback runs.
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

        private void Direction_Click(object sender, RoutedEventArgs e)
        {
            // Both arrow buttons toggle rather than choose a side, so pressing the same arrow
            // twice restores the original direction.
            IsLeftForward = !IsLeftForward;
        }

        private void Direction_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This is the same toggle as the arrows, triggered by a mouse press on either plain
            // direction label. The bold label then moves to the other side through its visibility
            // binding or the DataTrigger.
            IsLeftForward = !IsLeftForward;
        }

        #endregion

    }
}
