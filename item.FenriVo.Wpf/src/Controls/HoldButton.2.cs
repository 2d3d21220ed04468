/*
 * A button that runs one command when the left mouse button goes down over it and another when the
 * button is released, so a press can start an action and the release can end it.
 */
using item.FenriVo.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
    public class HoldButton : Button
    {
        public static readonly DependencyProperty ButtonHoldCommandProperty =
            DependencyProperty.Register("ButtonHoldCommand", typeof(ICommand), typeof(HoldButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ButtonReleaseCommandProperty =
            DependencyProperty.Register("ButtonReleaseCommand", typeof(ICommand), typeof(HoldButton), new UIPropertyMetadata(null));

        public ICommand ButtonHoldCommand
        {
            get { return (ICommand)GetValue(ButtonHoldCommandProperty); }
            set { SetValue(ButtonHoldCommandProperty, value); }
        }

        public ICommand ButtonReleaseCommand
        {
            get { return (ICommand)GetValue(ButtonReleaseCommandProperty); }
            set { SetValue(ButtonReleaseCommandProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The base Button handling runs before the command. A null command is skipped. The
            // command gets null as its parameter and this button as the second argument.
            base.OnMouseLeftButtonUp(e);
            if (ButtonReleaseCommand == null) return;

            ButtonReleaseCommand.Execute(null, this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // This runs once per press; nothing here repeats while the button stays down.
            base.OnMouseLeftButtonDown(e);
            if (ButtonHoldCommand == null) return;

            ButtonHoldCommand.Execute(null, this);
        }
    }
}
