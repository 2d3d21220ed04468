/*
 * Wizard start page offering three paths: continue without a reset, reset the controller to
 * defaults, or reset and load an .imd file picked in a file dialog. Each path that succeeds
 * records the chosen file name (null if none), marks the page validated and finishes it. Both
 * reset paths first need a confirmed clearance warning.
 */
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System;
using System.Windows.Input;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class WelcomePage : WizardPage
    {
        #region public properties

        public string ImdFileName { get; private set; }

        public ICommand NoResetCommand { get; } = new RoutedCommand();

        public ICommand ResetOnlyCommand { get; } = new RoutedCommand();

        public ICommand ResetAndFileCommand { get; } = new RoutedCommand();

        #endregion

        #region private fields
        private IServiceInterface _service; private MessageModel _messageModel;
        #endregion

        #region constructor
        /// <summary>
        /// Passes no model to the base class; the page holds only its commands and ImdFileName.
        /// </summary>
        public WelcomePage(IServiceInterface service, MessageModel messageModel) : base(null)
        {
            _service = service; _messageModel = messageModel;
            Title = new TranslatedString("Title_Start");
            HelpSearchKey = "Help_Initialization";
            HelpResource = "InitialOperationConnectionHelp";
            InitializeCommandBindings();
        }

        private void InitializeCommandBindings()
        {
            CommandHandler.Register(NoResetCommand, ContinueWithoutReset);
            CommandHandler.Register(ResetOnlyCommand, ResetController);
            CommandHandler.Register(ResetAndFileCommand, OpenMotionDesignerFile);
        }

        #endregion

        #region public methods
        private void ContinueWithoutReset()
        {
            ImdFileName = null;
            IsValidated = true;
            OnFinished();
        }

        private async void ResetController()
        {
            var confirmed = await _messageModel.ShowClearanceWarningMessage();
            if (!confirmed) return;

            // A failed reset shows the exception text and returns, leaving the page unvalidated
            // and unfinished.
            try
            {
                await _service.ResetControllerDefaults();
            }
            catch (Exception ex)
            {
                ErrorMessage.ShowRaw("Title_Start", ex.Message);
                return;
            }
            ImdFileName = null;
            IsValidated = true;
            OnFinished();
        }

        private async void OpenMotionDesignerFile()
        {
            var confirmed = await _messageModel.ShowClearanceWarningMessage();
            if (!confirmed) return;

            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "item MotionDesigner®-Datei (*.imd)|*.imd",
                FileName = ""
            };

            // Cancelling the dialog leaves the page unchanged. The file name is stored only after
            // the service has reset the controller and opened the file.
            if (fileDialog.ShowDialog() == true)
            {
                await _service.ResetAndOpenImdFile(fileDialog.FileName);
                ImdFileName = fileDialog.FileName;
                IsValidated = true;
                OnFinished();
            }
        }

        #endregion

        #region overrides
        /// <summary>
        /// Clears the chosen file name after the base reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ImdFileName = null;
        }
        #endregion
    }
}
