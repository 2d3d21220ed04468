/*
 * A Button that runs one command when the left mouse button goes down on it and another when it
 * comes up, so an action can start on press and stop on release. The base class handling runs
 * first in both overrides, so normal button behaviour is kept.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
   public class HoldButton : Button
   {
      #region Constructor

      public HoldButton()
      {
      }

      #endregion
      #region Properties

      /// <summary>
      /// Executed with a null parameter on every left press. CanExecute is not consulted, and when
      /// no command is set nothing runs.
      /// </summary>
      public ICommand ButtonHoldCommand
      {
         get => (ICommand)GetValue(ButtonHoldCommandProperty);
         set => SetValue(ButtonHoldCommandProperty, value);
      }

      /// <summary>
      /// Executed the same way, with a null parameter, on every left release that reaches this
      /// button.
      /// </summary>
      public ICommand ButtonReleaseCommand
      {
         get => (ICommand)GetValue(ButtonReleaseCommandProperty);
         set => SetValue(ButtonReleaseCommandProperty, value);
      }

      public static readonly DependencyProperty ButtonHoldCommandProperty = 
         DependencyProperty.Register("ButtonHoldCommand", typeof(ICommand), typeof(HoldButton), new UIPropertyMetadata(null));


      public static readonly DependencyProperty ButtonReleaseCommandProperty =
         DependencyProperty.Register("ButtonReleaseCommand", typeof(ICommand), typeof(HoldButton), new UIPropertyMetadata(null));

      #endregion
      #region Override

      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonUp(e);
         ICommand command = ButtonReleaseCommand;
         command?.Execute(null);
         
      }

      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonDown(e);
         ICommand command = ButtonHoldCommand;
         command?.Execute(null);
      }
      #endregion
   }
}
