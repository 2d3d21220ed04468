// Stand-in for TriniDat.AFW.Wpf.DialogModel<T> and DialogResult (TriniDat application framework): a view
// model shown as a modal window with confirm and cancel commands. Only the members 004 calls.
using System.Windows.Input;

namespace TriniDat.AFW.Wpf
{
    public enum DialogResult
    {
        None,
        Yes
    }

    public class DialogModel<T> : ViewModel<T>
    {
        public DialogModel(T model) : base(model)
        {
            CommandHandler.Register(ConfirmCommand, OnInputValidated, OnDialogConfirmed);
            CommandHandler.Register(CancelCommand, OnDialogCanceled);
            InitializeCommandBindings();
        }

        /// <summary>
        /// The view's OK button; it is enabled while OnInputValidated holds.
        /// </summary>
        public ICommand ConfirmCommand { get; } = new RoutedCommand();

        /// <summary>
        /// The view's cancel button.
        /// </summary>
        public ICommand CancelCommand { get; } = new RoutedCommand();

        public DialogResult Result { get; protected set; }

        /// <summary>
        /// Shows the dialog modally and returns when it is closed.
        /// </summary>
        public void Run()
        {
            WindowManager.ShowDialog(this);
        }

        /// <summary>
        /// Runs the dialog a single time and disposes it afterwards.
        /// </summary>
        public void RunOnce()
        {
            Run();
            Dispose();
        }

        protected virtual void InitializeCommandBindings()
        {
        }

        protected virtual bool OnInputValidated()
        {
            return true;
        }

        protected virtual void OnDialogConfirmed()
        {
            Result = DialogResult.Yes;
            OnCloseRequested();
        }

        protected virtual void OnDialogCanceled()
        {
            Result = DialogResult.None;
            OnCloseRequested();
        }

        protected virtual void OnDialogClosed()
        {
        }

        /// <summary>
        /// A dialog's window closed, shown modally or not: its close handling runs.
        /// </summary>
        internal override void OnWindowClosed()
        {
            OnDialogClosed();
        }
    }
}
