/*
 * Backs the file-wizard page by binding resource-defined commands to handlers that move controller
 * data between files, SD card and the connected controller, reset it, load firmware and open a
 * system report. Most commands need a live connection, and god mode lifts that condition. File
 * commands show a Windows file dialog first and pass the chosen path to the service. Two toggle
 * commands share one timestamp and two counters to flip god mode.
 */
using item.FenriVo.Services;
using item.FenriVo.Translation;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TriniDat.AFW.Wpf;
using item.FenriVo.Wpf.ViewModels.DialogModels;
using item.EvsaLin;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.FileWizard
{
    /// <summary>
    /// Static command fields are looked up from resources once, when the class is first used, so
    /// all instances share the same command objects and each instance registers its handlers
    /// against them in the constructor.
    /// </summary>
    public class FileWizard : FunctionalPage
    {
        /// <summary>
        /// Casts the base model, which the constructor sets from service.GetFileWizard(); a model
        /// of another type would make this cast throw.
        /// </summary>
        public new Models.FileWizard.FileWizard Model => (Models.FileWizard.FileWizard)base.Model;

        // commands
        private static readonly ICommand SaveToFileCommand = GetResource<ICommand>("SaveToFileCommand");
        private static readonly ICommand LoadFromFileCommand = GetResource<ICommand>("LoadFromFileCommand");
        private static readonly ICommand LoadPositionsFromFileCommand = GetResource<ICommand>("LoadPositionsFromFileCommand");
        private static readonly ICommand SaveToControllerCommand = GetResource<ICommand>("SaveToControllerCommand");
        private static readonly ICommand LoadFromControllerCommand = GetResource<ICommand>("LoadFromControllerCommand");
        private static readonly ICommand SaveToSDCommand = GetResource<ICommand>("SaveToSDCommand");
        private static readonly ICommand ReadFromSDCommand = GetResource<ICommand>("ReadFromSDCommand");
        private static readonly ICommand ResetControllerDefaultsCommand = GetResource<ICommand>("ResetControllerDefaultsCommand");
        private static readonly ICommand ResetControllerCommand = GetResource<ICommand>("ResetControllerCommand");
        private static readonly ICommand SystemReportCommand = GetResource<ICommand>("SystemReportCommand");
        private static readonly ICommand ToggleExpertModeCommand = GetResource<ICommand>("ToggleExpertModeCommand");
        private static readonly ICommand ToggleGodMode1Command = GetResource<ICommand>("ToggleGodMode1Command");
        private static readonly ICommand ToggleGodMode2Command = GetResource<ICommand>("ToggleGodMode2Command");
        private static readonly ICommand LoadFirmwareCommand = GetResource<ICommand>("LoadFirmwareCommand");

        private OpenFileDialog OpenFileDialog;
        private SaveFileDialog SaveFileDialog;
        private IServiceInterface _service;
        private MessageModel _messageModel;
        /// <summary>
        /// Time of the latest click on either god-mode toggle; its default DateTime value makes the
        /// first click always count as more than three seconds later, which clears both counters.
        /// </summary>
        private DateTime LastGodClick;
        /// <summary>
        /// Click counts for the two toggles; god mode flips only when they are exactly 6 and 9 at
        /// the same moment.
        /// </summary>
        private int God1Counter;
        private int God2Counter;

        /// <summary>
        /// _service is assigned before InitializeCommandBindings, so every condition lambda
        /// registered there reads a set field.
        /// </summary>
        public FileWizard(IServiceInterface service, MessageModel messageModel) : base(service.GetFileWizard())
        {
            _service = service;
            _messageModel = messageModel;
            Title = new TranslatedString("Title_FileWizard");
            HelpSearchKey = "Help_FileWizard";
            HelpResource = "FileWizardHelp";
            HasHorizontalScrollBar = false;
            HasVerticalScrollBar = true;
            InitializeCommandBindings();
        }

        private void InitializeCommandBindings()
        {
            // The async lambda awaits the save and shows any exception text in an error message
            // rather than letting it escape the command.
            CommandHandler.Register(
                SaveToFileCommand,
                () => (_service.IsConnected && Model.HasValidData.Value) || Options.IsGodModeActive,
                async () => { try { await SaveToFile(); } catch (Exception ex) { ErrorMessage.ShowRaw("Title_FileWizard", ex.Message); } }
            );

            CommandHandler.Register(
                LoadFromFileCommand,
                () => _service.IsConnected || Options.IsGodModeActive,
                () => { OpenFromFile(); }
            );

            CommandHandler.Register(
                LoadPositionsFromFileCommand,
                () => _service.IsConnected || Options.IsGodModeActive,
                () => { OpenPositionsFromFile(); }
            );

            // Uses the same connected-and-valid-data check as saving to file, but calls
            // SaveToController(false) directly, without a dialog.
            CommandHandler.Register(
                SaveToControllerCommand,
                () => SaveToControllerCanExecute() || Options.IsGodModeActive,
                () => { _service.SaveToController(false); }
            );

            // Registered without a condition; the handler itself chooses between loading and
            // starting a connection.
            CommandHandler.Register(
                LoadFromControllerCommand,
                () => { LoadFromController(); }
            );

            CommandHandler.Register(
                SaveToSDCommand,
                () => (_service.IsConnected || Options.IsGodModeActive),
                () => { _service.SaveToSDCard(); }
            );

            CommandHandler.Register(
                ReadFromSDCommand,
                () => (_service.IsConnected || Options.IsGodModeActive),
                () => { _service.ReadFromSDCard(); }
            );

            // The registered action awaits the returned task and shows any exception from the
            // reset to the user.
            CommandHandler.Register(
                ResetControllerDefaultsCommand,
                () => (_service.IsConnected || Options.IsGodModeActive),
                async () => { try { await ResetControllerDefaults(); } catch (Exception ex) { ErrorMessage.ShowRaw("Title_FileWizard", ex.Message); } }
            );

            CommandHandler.Register(
                ResetControllerCommand,
                () => (_service.IsConnected || Options.IsGodModeActive),
                () => { _service.ResetController(); }
            );

            CommandHandler.Register(
                SystemReportCommand,
                () => { ShowSystemReport(); }
            );

            CommandHandler.Register(
                ToggleExpertModeCommand,
                () => { ToggleExpertMode(); }
            );

            CommandHandler.Register(
                ToggleGodMode1Command,
                () => { ToggleGodMode1(); }
            );

            CommandHandler.Register(
                ToggleGodMode2Command,
                () => { ToggleGodMode2(); }
            );

            CommandHandler.Register(
                LoadFirmwareCommand,
                () => LoadFirmwareCanExecute() || Options.IsGodModeActive,
                () => { LoadFirmware(); }
            );
        }

        /// <summary>
        /// When offline, the task from Connect is discarded, so the command returns at once and
        /// this handler does not load anything afterwards.
        /// </summary>
        private void LoadFromController()
        {
            if (_service.IsConnected)
            {
                _service.LoadFromController();
            }
            else
            {
                _ = _service.Connect(ComDeviceType.AUTO, true);
            }
        }

        /// <summary>
        /// Accepts .ims or .imd files, and WorkOffline is called after the service loads the chosen
        /// file; a cancelled dialog does nothing.
        /// </summary>
        private void OpenFromFile()
        {
            OpenFileDialog = new OpenFileDialog() { FileName = "", DefaultExt = ".ims", Filter = "ims/imd Datei (*.ims;*.imd)|*.ims;*.imd|Alle Dateien (*.*)|*.*", FilterIndex = 1 };

            bool? result = OpenFileDialog.ShowDialog();
            if (result is true)
            {
                _service.OpenFromFile(OpenFileDialog.FileName, true, true, true);
                _service.WorkOffline();
            }
        }

        /// <summary>
        /// Returns true only when a path is confirmed and the awaited save completes, and false on
        /// cancel; save exceptions propagate to the caller, which for the command is the wrapper
        /// that displays them.
        /// </summary>
        public async Task<bool> SaveToFile()
        {
            SaveFileDialog = new SaveFileDialog { FileName = "", DefaultExt = ".ims", Filter = "ims Datei (*.ims)|*.ims|Alle Dateien (*.*)|*.*", FilterIndex = 1 };

            bool? result = SaveFileDialog.ShowDialog();
            if (result is true)
            {
                await _service.SaveToFile(SaveFileDialog.FileName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same flow as OpenFromFile, but only .ims files are offered and the service
        /// gets false instead of true for its first two flags.
        /// </summary>
        private void OpenPositionsFromFile()
        {
            OpenFileDialog = new OpenFileDialog() { FileName = "", DefaultExt = ".ims", Filter = "ims Datei v2.0 only (*.ims)|*.ims|Alle Dateien (*.*)|*.*", FilterIndex = 1 };

            bool? result = OpenFileDialog.ShowDialog();
            if (result is true)
            {
                _service.OpenFromFile(OpenFileDialog.FileName, false, false, true);
                _service.WorkOffline();
            }
        }

        private bool SaveToControllerCanExecute()
        {
            return _service.IsConnected && Model.HasValidData.Value;
        }

        private void ShowSystemReport()
        {
            Application.Create<SystemReport>().RunOnce();
        }

        private void ToggleExpertMode()
        {
            Options.IsExpertModeActive = !Options.IsExpertModeActive;
        }

        /// <summary>
        /// Counting restarts when more than three seconds pass between clicks on either toggle.
        /// Example: nine clicks on the second toggle, then six here, each within three seconds of
        /// the last, reach 6 and 9 and flip god mode; one more click here makes 7 and 9, and
        /// nothing flips until a pause resets both counters.
        /// </summary>
        private void ToggleGodMode1()
        {
            if ((DateTime.UtcNow - LastGodClick).TotalSeconds > 3)
            {
                God1Counter = 0;
                God2Counter = 0;
            }
            God1Counter++;
            LastGodClick = DateTime.UtcNow;

            if (God1Counter == 6 && God2Counter == 9)
            {
                Options.IsGodModeActive = !Options.IsGodModeActive;
            }
        }

        /// <summary>
        /// Mirrors ToggleGodMode1 and shares its timestamp and counters, so clicks on either toggle
        /// keep the sequence alive, and the check fires on whichever click completes 6 and 9.
        /// </summary>
        private void ToggleGodMode2()
        {
            if ((DateTime.UtcNow - LastGodClick).TotalSeconds > 3)
            {
                God1Counter = 0;
                God2Counter = 0;
            }
            God2Counter++;
            LastGodClick = DateTime.UtcNow;

            if (God1Counter == 6 && God2Counter == 9)
            {
                Options.IsGodModeActive = !Options.IsGodModeActive;
            }
        }

        /// <summary>
        /// Runs only after the warning is accepted and a .mot file is chosen. The update dialog's
        /// return code picks the message: 0 reports success, a cancelled update reports an abort,
        /// and any other code shows the generic error with a code-specific line appended unless the
        /// code is -1.
        /// </summary>
        private void LoadFirmware()
        {
            if (ShowFirmwareWarning() == MessageResult.Accept)
            {
                OpenFileDialog oFD = new OpenFileDialog() { FileName = "", DefaultExt = ".mot", Filter = "mot Datei (*.mot)|*.mot|Alle Dateien (*.*)|*.*", FilterIndex = 1 };
                bool? hasResult = oFD.ShowDialog();

                if (hasResult is true)
                {
                    FirmwareUpdate fUD = Application.Create<FirmwareUpdate>();
                    fUD.FileName = oFD.FileName;
                    var returnCode = fUD.RunOnce();

                    if (returnCode == 0)
                    {
                        new ErrorMessage("Title_LoadFirmware", "Info_FirmwareUpdated").RunOnce();
                    }
                    else if (fUD.IsCancelled)
                    {
                        new ErrorMessage("Title_LoadFirmware", "Error_FirmwareUpdateAborted").RunOnce();
                    }
                    else
                    {
                        string text = new TranslatedString("Error_FirmwareUpdateError").Text;
                        if (returnCode != -1)
                        {
                            text += Environment.NewLine + Environment.NewLine;
                            text += GetFirmwareErrorMessage(returnCode).Text;
                        }
                        ErrorMessage.ShowRaw("Title_LoadFirmware", text);
                    }
                }
            }
        }

        /// <summary>
        /// Requires a connection and a false value at index 12 of the model's status word values.
        /// </summary>
        private bool LoadFirmwareCanExecute()
        {
            return _service.IsConnected && !Model.StatusWord.Values[12];
        }

        /// <summary>
        /// The retry button is relabelled with the cancel text, and LoadFirmware stops on any
        /// result other than Accept.
        /// </summary>
        private MessageResult ShowFirmwareWarning()
        {
            ErrorMessage errorMessage = new("Title_LoadFirmware", "Warning_FirmwareBackupParameters")
            {
                HasRetryButton = true,
                RetryKey = "Button_Cancel"
            };
            return errorMessage.RunOnce();
        }

        /// <summary>
        /// Builds the translation key from the code: code 3 gives Error_Firmware3, while a code
        /// with bit 0x10000 set drops that bit and uses the flash prefix, so 0x10005 (65541) gives
        /// Error_FirmwareFlash5.
        /// </summary>
        private TranslatedString GetFirmwareErrorMessage(int code)
        {
            string key = "Error_Firmware" + code;

            if ((code & 0x10000) > 0)
            {
                key = $"Error_FirmwareFlash{code & ~0x10000}";
            }

            TranslatedString message = new TranslatedString(key);

            // A missing translation comes back as the part of the key after its last underscore,
            // so that text means no message exists for this code and the generic unknown-error
            // text is used instead.
            if (message.Text == key.Substring(key.LastIndexOf('_') + 1))
            {
                message = new TranslatedString("Error_UnknownError");
            }
            return message;
        }

        /// <summary>
        /// Two confirmations must pass in order, first the OK/Cancel message and then the clearance
        /// warning; declining either returns without calling the service.
        /// </summary>
        private async Task ResetControllerDefaults()
        {
            if (Message.Show("Confirm_ResetControllerDefaults", "Title_Information", MessageButton.OKCancel, false) != MessageResult.Accept)
            {
                return;
            }

            bool result = await _messageModel.ShowClearanceWarningMessage();
            if (result == false)
            {
                return;
            }

            await _service.ResetControllerDefaults();
        }
    }
}
