/*
 * Turns events raised by the service into modal message boxes. The constructor subscribes one
 * handler per event, and each handler runs its dialog through one of two Throttle guards.
 * Connection, controller, transmission and reception problems go through _ErrorBoxes; clearance,
 * reference, file and action-completed notices go through _InfoBoxes. While a dialog of one group
 * is still running, further events of that group are dropped, not queued. Some dialogs act back on
 * the service: retry reconnects, declining the connection-lost prompt switches to offline work,
 * and the clearance warning can disable the controller first.
 */
using item.FenriVo.Interop;
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels.DialogModels;
using TriniDat.AFW.Wpf;
using System.Threading.Tasks;
using item.EvsaLin;

namespace item.FenriVo.Wpf
{
    public class MessageModel : ViewModel<StatusModel>
    {
        #region Fields

        private readonly IServiceInterface _service;
        /// <summary>
        /// Two separate guards, so an open info box never suppresses an error box and an open error
        /// box never suppresses an info box.
        /// </summary>
        private readonly Throttle _ErrorBoxes = new Throttle();
        private readonly Throttle _InfoBoxes = new Throttle();

        #endregion Fields

        #region Methods

        /// <summary>
        /// The base receives the service's status model, which ShowClearanceWarningMessage reads
        /// through Model.
        /// </summary>
        public MessageModel(IServiceInterface service) : base(service.GetStatusModel())
        {
            service.ClearanceError += OnClearanceError;
            service.ClearanceNeeded += OnClearanceNeeded;
            service.ReferenceNeeded += OnReferenceNeeded;
            service.ConnectionFailed += OnConnectionFailed;
            service.UnsupportedController += OnUnsupportedController;
            service.TransmissionError += OnTransmissionError;
            service.InvalidReception += OnInvalidReception;
            service.UnsupportedFileVersion += OnUnsupportedFileVersion;
            service.FileLoadingError += OnFileLoadingError;
            service.FileSavingError += OnFileSavingError;
            service.ActionCompleted += OnActionCompleted;

            _service = service;
        }

        private void ShowConnectionAttemptMessage()
        {
            ErrorMessage message = new ErrorMessage(nameof(Translations.Resources.Title_NoHardwareError),
                                                    nameof(Translations.Resources.Error_HardwareNotFound))
            {
                HasRetryButton = true,
                RetryKey = nameof(Translations.Resources.Button_Retry),
                AcceptKey = nameof(Translations.Resources.Button_ChangeDevice)
            };

            // Only Retry acts here. The accept button, relabeled to change the device, and any
            // other result leave the connection untouched.
            if (message.RunOnce() == MessageResult.Retry)
            {
                _service.Connect(ComDeviceType.NONE, true); // Try connecting again.
            }
        }

        private void ShowConnectionLostMessage()
        {
            ErrorMessage message = new ErrorMessage(nameof(Translations.Resources.Title_ConnectionLostError),
                                                    nameof(Translations.Resources.Error_ConnectionLost))
            {
                HasRetryButton = true,
                RetryKey = nameof(Translations.Resources.Button_Reconnect),
                AcceptKey = nameof(Translations.Resources.Button_WorkOffline)
            };

            // Any result other than Retry, including the accept button labeled for offline work,
            // switches the service to offline mode.
            if (message.RunOnce() == MessageResult.Retry)
            {
                _service.Connect(ComDeviceType.NONE, true); // Reconnect.
            }
            else
            {
                _service.WorkOffline(); // Work in offline mode.
            }
        }

        private void ShowReferenceNeededMessage()
        {
            new ErrorMessage(nameof(Translations.Resources.Title_ReferenceNeeded),
                             nameof(Translations.Resources.Error_ReferenceNeeded)).RunOnce();
        }

        private void ShowClearanceNeededMessage()
        {
            new ErrorMessage(nameof(Translations.Resources.Title_ClearanceNeeded),
                             nameof(Translations.Resources.Error_ClearanceNeeded)).RunOnce();
        }


        /// <summary>
        /// Public and not routed through a throttle, so each call opens its own dialog.
        /// </summary>
        public void ShowControllerLockedMessage(UIntData status)
        {
            new ControllerLockedDialog(status).RunOnce();
        }

        /// <summary>
        /// This is also the dialog that OnClearanceError runs through the info throttle.
        /// </summary>
        public void ShowClearanceErrorMessage()
        {
            new ErrorMessage("Title_ClearanceError", "Error_ClearanceError").RunOnce();
        }

        /// <summary>
        /// Returns whether the caller may go on. If the regulator is inactive, it returns true
        /// without a dialog. If it is active and the selector is 1 or 17, the user can lock the
        /// regulator, and Accept awaits DisableController and returns true. For any other selector,
        /// an informational box is shown and false is returned.
        /// </summary>
        public async Task<bool> ShowClearanceWarningMessage()
        {
            if (Model.StatusWord.Values[(int)EStatusWord.RegulatorActive])
            {
                ErrorMessage message = new ErrorMessage(nameof(Translations.Resources.Title_Information), nameof(Translations.Resources.Warning_RegulatorStillActive));
                if (Model.ClearanceTypeSelector.Value == 1 // Axis Clearance
                    || Model.ClearanceTypeSelector.Value == 17) // AVV Clearance
                {
                    // The retry slot is relabeled as Cancel, so every result other than Accept
                    // leads to returning false.
                    message.HasRetryButton = true;
                    message.RetryKey = "Button_Cancel";
                    message.AcceptKey = "Button_LockRegulator";
                    // If continued, disable the regulator beforehand
                    if (message.RunOnce() == MessageResult.Accept)
                    {
                        // Awaited before returning true, so the caller proceeds only after the
                        // controller has been disabled.
                        await _service.DisableController();
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    message.RunOnce();
                    return false;
                }
            }
            return true;
        }

        private void ShowLoadingErrorMessage()
        {
            new ErrorMessage(nameof(Translations.Resources.Title_LoadingError),
                             nameof(Translations.Resources.Error_FileLoadingError)).RunOnce();
        }

        private void ShowSavingErrorMessage()
        {
            new ErrorMessage(nameof(Translations.Resources.Title_SavingError),
                             nameof(Translations.Resources.Error_FileSavingError)).RunOnce();
        }

        private void ShowWriteError(ComObjectType type, ComError error, string message)
        {
            // A refused write to the read-only digital outputs adds an extra translated text and
            // an empty string ahead of the raw message. Every other write error shows just the raw
            // message.
            if (type == ComObjectType.DIGITALOUTPUTS && error == ComError.ComObjectIsReadOnly)
            {
                new ErrorMessage(nameof(Translations.Resources.Title_WriteError),
                             nameof(Translations.Resources.Error_WriteError),
                             TranslationEngine.Engine.TranslateString("Error_WriteError_DigitalHalt"), string.Empty, message).RunOnce();
            }
            else
            {
                new ErrorMessage(nameof(Translations.Resources.Title_WriteError),
                                nameof(Translations.Resources.Error_WriteError),
                                message).RunOnce();
            }
        }

        private void ShowTransmissionError(string ErrorMessage)
        {
            new ErrorMessage(nameof(Translations.Resources.Title_TransmissionError),
                             nameof(Translations.Resources.Error_TransmissionError),
                             ErrorMessage).RunOnce();
        }

        private void ShowInvalidReceptionError()
        {
            new ErrorMessage(nameof(Translations.Resources.Title_InvalidReception),
                             nameof(Translations.Resources.Error_InvalidReception)).RunOnce();
        }

        /// <summary>
        /// Static because it touches no instance state.
        /// </summary>
        private static void ShowUnsupportedFileVersion()
        {
            new ErrorMessage(nameof(Translations.Resources.Title_LoadingError),
                             nameof(Translations.Resources.Error_UnsupportedFileVersion)).RunOnce();
        }

        private void ShowActionCompletedMessage(ControllerAction action)
        {
            // Do not show info messages in headless mode (= no main window)
            if (!WindowManager.MainWindow.IsVisible)
            {
                return;
            }

            switch (action)
            {
                case ControllerAction.Save:
                case ControllerAction.SaveToTable:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                             nameof(Translations.Resources.Info_SaveSuccessful)).RunOnce();
                    break;
                case ControllerAction.SaveAndReset:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                             nameof(Translations.Resources.Info_SaveAndResetSuccessful)).RunOnce();
                    break;
                case ControllerAction.Reset:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                             nameof(Translations.Resources.Info_ResetSuccessful)).RunOnce();
                    break;
                case ControllerAction.ResetToDefaults:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                             nameof(Translations.Resources.Info_ResetDefaultsSuccessful)).RunOnce();
                    break;
                case ControllerAction.LoadFromTable:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                                     nameof(Translations.Resources.Info_LoadSuccessful)).RunOnce();
                    break;
                case ControllerAction.LoadFromSD:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                                     nameof(Translations.Resources.Info_LoadSDSuccessful)).RunOnce();
                    break;
                case ControllerAction.SaveSDCard:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                                     nameof(Translations.Resources.Info_SaveSDSuccessful)).RunOnce();
                    break;
                case ControllerAction.LoadSDCardParameterFail:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                                     nameof(Translations.Resources.Info_LoadSDFailed)).RunOnce();
                    break;
                case ControllerAction.SaveSDCardParameterFail:
                    new ErrorMessage(nameof(Translations.Resources.Title_Information),
                                     nameof(Translations.Resources.Info_SaveSDFailed)).RunOnce();
                    break;
            }
        }

        private void OnClearanceError()
        {
            _InfoBoxes.Execute(ShowClearanceErrorMessage);
        }

        private void OnClearanceNeeded()
        {
            _InfoBoxes.Execute(ShowClearanceNeededMessage);
        }

        private void OnReferenceNeeded()
        {
            _InfoBoxes.Execute(ShowReferenceNeededMessage);
        }

        private void OnConnectionFailed()
        {
            // No error box open -> try reconnecting.
            _ErrorBoxes.Execute(ShowConnectionAttemptMessage);
        }

        private void OnUnsupportedController()
        {
            _ErrorBoxes.Execute(() =>
            {
                // Goes through Message.Show with its defaults: an OK button only and no disable
                // checkbox.
                Message.Show(nameof(Translations.Resources.Error_ControllerNotSupported), nameof(Translations.Resources.Title_NoHardwareError));
            });
        }

        private void OnUnsupportedFileVersion()
        {
            _InfoBoxes.Execute(ShowUnsupportedFileVersion);
        }

        private void OnFileLoadingError()
        {
            _InfoBoxes.Execute(ShowLoadingErrorMessage);
        }

        private void OnFileSavingError()
        {
            _InfoBoxes.Execute(ShowSavingErrorMessage);
        }

        private void OnTransmissionError(string ErrorMessage, LogErrorCodes errorCode, ComError? comError, ComObjectType? objectType)
        {
            // Write errors are only specialized when the drive refused the write and both details
            // are present; otherwise the generic transmission error is shown.
            if (errorCode == LogErrorCodes.NoWrite_ErrorReturned && comError != null && objectType != null)
            {
                // The .Value reads are inside the lambda but after the null checks. The return
                // keeps the generic transmission box from being offered for the same event.
                _ErrorBoxes.Execute(() => ShowWriteError(objectType.Value, comError.Value, ErrorMessage));
                return;
            }

            _ErrorBoxes.Execute(() => ShowTransmissionError(ErrorMessage));
        }

        private void OnInvalidReception()
        {
            _ErrorBoxes.Execute(ShowInvalidReceptionError);
        }

        private void OnActionCompleted(ActionEventArgs e)
        {
            _InfoBoxes.Execute(() => ShowActionCompletedMessage(e.Action));
        }

        #endregion Methods

        #region Inner classes

        /// <summary>
        /// A reentrancy guard, not a timer. An action requested while an earlier one has not yet
        /// returned is discarded.
        /// </summary>
        private class Throttle
        {
            private bool _isExecuting;

            public void Execute(System.Action action)
            {
                if (_isExecuting)
                {
                    return;
                }

                _isExecuting = true;
                try
                {
                    action();
                }
                finally
                {
                    // The flag is reset in finally, so an exception thrown by a dialog does not
                    // block its group from then on.
                    _isExecuting = false;
                }
            }
        }

        #endregion Inner classes
    }
}
