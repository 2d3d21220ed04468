/*
 * Extension helpers that run a command against an explicit target and climb the element trees to
 * the first ancestor of an exact type.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace item.FenriVo.Wpf.Controls
{
    internal static class WpfExtensions
    {
        /// <summary>
        /// A routed command is queried with the given target so that routing starts there; any
        /// other ICommand ignores the target.
        /// </summary>
        public static bool CanExecute(this ICommand command, object parameter, IInputElement target)
        {
            var cmd = command as RoutedCommand;
            if (cmd != null)
                return cmd.CanExecute(parameter, target);
            else
                return command.CanExecute(parameter);
        }

        public static void Execute(this ICommand command, object parameter, IInputElement target)
        {
            var cmd = command as RoutedCommand;
            if (cmd != null)
                cmd.Execute(parameter, target);
            else
                command.Execute(parameter);
        }

        /// <summary>
        /// Walks visual parents upward, starting with target itself, and stops at the first node
        /// whose runtime type equals type exactly, so derived types do not match. Returns null at
        /// the root or when VisualTreeHelper rejects a node that is not visual.
        /// </summary>
        public static DependencyObject GetVisual(this DependencyObject target, Type type)
        {
            while (target != null && target.GetType() != type)
                try
                {
                    target = VisualTreeHelper.GetParent(target);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }

            return target;
        }

        public static T GetVisual<T>(this DependencyObject target) where T : DependencyObject
        {
            return (T)target.GetVisual(typeof(T));
        }

        /// <summary>
        /// Same climb as GetVisual, but it prefers the logical parent and falls back to the visual
        /// parent only when there is no logical one.
        /// </summary>
        public static DependencyObject GetParent(this DependencyObject target, Type type)
        {
            while (target != null && target.GetType() != type)
                try
                {
                    target = LogicalTreeHelper.GetParent(target) ?? VisualTreeHelper.GetParent(target);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }

            return target;
        }
        public static T GetParent<T>(this DependencyObject target) where T : DependencyObject
        {
            return (T)target.GetParent(typeof(T));
        }
    }
}
