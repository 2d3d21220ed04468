/*
 * Three routed commands drive the control: the toggle command flips SwitchedOn, and the hold and
 * release commands set or clear a private pressed flag. Each handler then calls Update, which
 * recomputes IsActive from those two values. IsActive is written only there, never by the commands
 * directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
    public class SwitchButton : ContentControl
    {
        /// <summary>
        /// A plain field rather than a dependency property, so it cannot be bound or styled; Update
        /// is its only reader.
        /// </summary>
        private bool _isPressed;

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof (bool), typeof (SwitchButton),
                                                                                                 new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Two-way by default, so a bound source receives each toggle without the binding needing
        /// Mode set.
        /// </summary>
        public static readonly DependencyProperty SwitchedOnProperty = DependencyProperty.Register("SwitchedOn", typeof (bool), typeof (SwitchButton),
                                                                                                   new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                                 (d, e) => ((SwitchButton) d).Update()));

        public bool IsActive
        {
            get { return (bool) GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public bool SwitchedOn
        {
            get { return (bool) GetValue(SwitchedOnProperty); }
            set { SetValue(SwitchedOnProperty, value); }
        }

        public static RoutedCommand ToggleCommand { get; private set; }
        public static RoutedCommand HoldCommand { get; private set; }
        public static RoutedCommand ReleaseCommand { get; private set; }

        /// <summary>
        /// The commands are created once for the type, and each instance attaches its own handlers
        /// in the constructor, so a command routed to one switch changes only that switch.
        /// </summary>
        static SwitchButton()
        {
            ToggleCommand = new RoutedCommand("ToggleCommand", typeof (SwitchButton));
            HoldCommand = new RoutedCommand("HoldCommand", typeof (SwitchButton));
            ReleaseCommand = new RoutedCommand("ReleaseCommand", typeof (SwitchButton));
        }

        public SwitchButton()
        {
            // SwitchedOn is written before Update runs, so the recomputation reads the new value.
            CommandBindings.Add(new CommandBinding(ToggleCommand, ((sender, e) =>
                                                                   {
                                                                       SwitchedOn = !SwitchedOn;
                                                                       Update();
                                                                   })));
            CommandBindings.Add(new CommandBinding(HoldCommand, ((sender, e) =>
                                                                 {
                                                                     _isPressed = true;
                                                                     Update();
                                                                 })));
            CommandBindings.Add(new CommandBinding(ReleaseCommand, ((sender, e) =>
                                                                    {
                                                                        _isPressed = false;
                                                                        Update();
                                                                    })));
        }

        private void Update()
        {
            // Exclusive-or: when the switch is on and held, the result is false; when it is off
            // and held, the result is true. Holding therefore inverts the shown state until
            // release.
            IsActive = SwitchedOn ^ _isPressed;
        }
    }
}
