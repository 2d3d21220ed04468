/*
 * Asks whether to save the project before continuing, offering save, save to file or don't save.
 * Each command stores its choice in Result and requests closing, and RunOnce returns that choice.
 */
using System.Windows.Input;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class SaveProjectDialog : DialogModel
    {
        /// <summary>
        /// Cancel is 0, the enum default, so a new dialog closed without any of the three commands
        /// reports Cancel.
        /// </summary>
        public enum DialogResult
        {
            Cancel = 0,
            Save = 1,
            SaveFile = 2,
            DoNotSave = 3
        }

        public DialogResult Result { get; private set; }


        public ICommand SaveCommand { get; } = new RoutedCommand();
        public ICommand SaveFileCommand { get; } = new RoutedCommand();
        public ICommand DoNotSaveCommand { get; } = new RoutedCommand();

        public SaveProjectDialog()
        {
            Title = new TranslatedString("Title_SaveProject");
        }

        public DialogResult RunOnce()
        {
            base.RunOnce();
            return Result;
        }

        /// <summary>
        /// Binds each button command to a handler that records one result; the dialog's own close
        /// path records nothing.
        /// </summary>
        protected override void InitializeCommandBindings()
        {
            CommandHandler.Register(SaveCommand, Save);
            CommandHandler.Register(SaveFileCommand, SaveFile);
            CommandHandler.Register(DoNotSaveCommand, DoNotSave);
        }

        protected void Save()
        {
            Result = DialogResult.Save;
            OnCloseRequested();
        }

        protected void SaveFile()
        {
            Result = DialogResult.SaveFile;
            OnCloseRequested();
        }

        protected void DoNotSave()
        {
            Result = DialogResult.DoNotSave;
            OnCloseRequested();
        }
    }
}
