// Stand-in for TriniDat.AFW.Wpf.ViewModel and ViewModel<T> (TriniDat application framework): the view
// model base with change notification by expression, Set(ref field, value), a command handler, the
// window manager, a close request and app-resource lookup. Only the members 004 calls.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using TriniDat.AFW.Shared;

namespace TriniDat.AFW.Wpf
{
    public class ViewModel : INotifyPropertyChanged, IDisposable
    {
        public ViewModel()
        {
            CommandHandler = new CommandHandler();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the view model asks the window that shows it to close.
        /// </summary>
        public event EventHandler CloseRequested;

        public CommandHandler CommandHandler { get; private set; }

        public WindowManager WindowManager => WindowManager.Instance;

        /// <summary>
        /// Looks the key up in the application resources; a missing key (or another type) gives default.
        /// </summary>
        public static T GetResource<T>(object key)
        {
            return System.Windows.Application.Current?.TryFindResource(key) is T resource ? resource : default;
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(new PropertyName(LinqAnalyzer.ResolveMember(property).Name));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyName(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyName property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnCloseRequested()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called by the window manager when the window that shows this view model has closed.
        /// </summary>
        internal virtual void OnWindowClosed()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    public class ViewModel<T> : ViewModel
    {
        private T _model;

        public ViewModel(T model)
        {
            _model = model;
            Hook(_model);
        }

        public T Model => _model;

        /// <summary>
        /// Swaps the model: change notifications follow the new one.
        /// </summary>
        protected void ResetModel(T model)
        {
            Unhook(_model);
            _model = model;
            Hook(_model);
            OnPropertyChanged(nameof(Model));
        }

        /// <summary>
        /// Called for each change the model reports.
        /// </summary>
        protected virtual void OnModelPropertyChanged(PropertyName property)
        {
        }

        private void Hook(T model)
        {
            if (model is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += ModelPropertyChanged;
            }
        }

        private void Unhook(T model)
        {
            if (model is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= ModelPropertyChanged;
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnModelPropertyChanged(new PropertyName(e.PropertyName));
        }

        protected override void Dispose(bool isDisposing)
        {
            Unhook(_model);
            base.Dispose(isDisposing);
        }
    }
}
