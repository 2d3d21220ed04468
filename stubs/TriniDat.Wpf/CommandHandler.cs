// Stand-in for TriniDat.AFW.Wpf.CommandHandler (TriniDat application framework): binds routed commands to
// a view model's methods. A command runs on the view that shows the view model: while a routed command
// bubbles up from its source, the first element whose DataContext is a view model that registered the
// command handles it. Global registrations answer for any view, after the view models on the route.
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace TriniDat.AFW.Wpf
{
    public class CommandHandler
    {
        private static readonly Dictionary<ICommand, Binding> GlobalBindings = new Dictionary<ICommand, Binding>();

        private readonly Dictionary<ICommand, Binding> _bindings = new Dictionary<ICommand, Binding>();

        static CommandHandler()
        {
            EventManager.RegisterClassHandler(typeof(FrameworkElement), CommandManager.CanExecuteEvent, new CanExecuteRoutedEventHandler(OnCanExecute));
            EventManager.RegisterClassHandler(typeof(FrameworkElement), CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(OnExecuted));
        }

        public void Register(ICommand command, Action execute) => Add(_bindings, command, null, x => execute());
        public void Register(ICommand command, Func<bool> canExecute, Action execute) => Add(_bindings, command, x => canExecute(), x => execute());
        public void Register<T>(ICommand command, Action<T> execute) => Add(_bindings, command, null, x => execute(Convert<T>(x)));
        public void Register<T>(ICommand command, Func<T, bool> canExecute, Action<T> execute) => Add(_bindings, command, x => canExecute(Convert<T>(x)), x => execute(Convert<T>(x)));

        public void RegisterGlobal(ICommand command, Action execute) => Add(GlobalBindings, command, null, x => execute());
        public void RegisterGlobal(ICommand command, Func<bool> canExecute, Action execute) => Add(GlobalBindings, command, x => canExecute(), x => execute());
        public void RegisterGlobal<T>(ICommand command, Action<T> execute) => Add(GlobalBindings, command, null, x => execute(Convert<T>(x)));

        public void DeregisterGlobal(ICommand command)
        {
            GlobalBindings.Remove(command);
        }

        private static void Add(Dictionary<ICommand, Binding> bindings, ICommand command, Func<object, bool> canExecute, Action<object> execute)
        {
            // A command left out of the app resources arrives as null; it can never be raised.
            if (command != null)
            {
                bindings[command] = new Binding(canExecute, execute);
            }
        }

        private static T Convert<T>(object parameter)
        {
            if (parameter is T value)
            {
                return value;
            }
            if (parameter == null)
            {
                return default;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, parameter.ToString());
            }
            return (T)TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.InvariantCulture, parameter.ToString());
        }

        private static Binding Find(object sender, ICommand command)
        {
            Binding binding = null;
            if ((sender as FrameworkElement)?.DataContext is ViewModel viewModel)
            {
                viewModel.CommandHandler._bindings.TryGetValue(command, out binding);
            }
            if (binding == null && sender is Window)
            {
                GlobalBindings.TryGetValue(command, out binding);
            }
            return binding;
        }

        private static void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Binding binding = Find(sender, e.Command);
            if (binding != null)
            {
                e.CanExecute = binding.CanExecute == null || binding.CanExecute(e.Parameter);
                e.Handled = true;
            }
        }

        private static void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Binding binding = Find(sender, e.Command);
            if (binding != null && (binding.CanExecute == null || binding.CanExecute(e.Parameter)))
            {
                binding.Execute(e.Parameter);
                e.Handled = true;
            }
        }

        private sealed class Binding
        {
            public Binding(Func<object, bool> canExecute, Action<object> execute)
            {
                CanExecute = canExecute;
                Execute = execute;
            }

            public Func<object, bool> CanExecute { get; }
            public Action<object> Execute { get; }
        }
    }
}
