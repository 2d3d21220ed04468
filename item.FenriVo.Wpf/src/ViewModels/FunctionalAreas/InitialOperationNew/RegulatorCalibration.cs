/*
 * Runs the motor calibration step of the wizard and reports its outcome. StartMotorCalibration
 * asks for movement confirmation, subscribes to the model's movement status and sends the
 * calibration command. OnMotorCalibrationMovement then follows each status change until a terminal
 * state, sets MotorCalibrationState, unsubscribes and revalidates. Failures are matched against a
 * table of known ident and firmware error codes to build ErrorPopup, both on status changes and
 * when the service reports errors. The page is validated only after SaveCommand finishes it, or
 * when Options.IsGodModeActive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperation;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using MovementStatus = item.FenriVo.Models.InitialOperation.MovementStatus;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class RegulatorCalibration : WizardPage
    {
        #region public properties

        /// <summary>
        /// Bit 0 of its status word gates the automatic regulation command.
        /// </summary>
        public DrivePrerequisites DrivePrerequisites { get; private set; }

        public CalibrationState MotorCalibrationState
        {
            get { return _motorState; }
            private set { Set(ref _motorState, value); }
        }

        public MovementStatus LastMovementStatus
        {
            get { return _lastMovementStatus; }
            private set { Set(ref _lastMovementStatus, value); }
        }

        public TranslatedString ErrorMessage
        {
            get { return _errorMessage; }
            private set { Set(ref _errorMessage, value); }
        }

        public ErrorPopupModel ErrorPopup
        {
            get { return _errorPopup; }
            private set { Set(ref _errorPopup, value); }
        }

        /// <summary>
        /// Cleared on every movement status change and set only by OnFinished; ValidateData reads
        /// it.
        /// </summary>
        public bool IsConfigurationSaved
        {
            get { return _isConfigurationSaved; }
            set { Set(ref _isConfigurationSaved, value); }
        }

        public new Models.InitialOperationNew.RegulatorCalibration Model => (Models.InitialOperationNew.RegulatorCalibration)base.Model;

        public ICommand SaveCommand { get; } = new RoutedCommand();

        #endregion

        #region private field

        private readonly IServiceInterface _service;

        private CalibrationState _motorState;
        private MovementStatus _lastMovementStatus;
        private TranslatedString _errorMessage;
        private ErrorPopupModel _errorPopup;
        private bool _isConfigurationSaved;


        /// <summary>
        /// Key for a known error: an ident status code plus an optional firmware error prefix.
        /// ShowSpeedParameters is extra data for the popup and takes no part in equality.
        /// </summary>
        public struct ErrorIdentifier
        {
            public int IMOK { get; private set; }
            public string FWERROR { get; private set; }
            public bool ShowSpeedParameters { get; set; }
            public ErrorIdentifier(int imok, string fwerror = null)
            {
                IMOK = imok;
                FWERROR = fwerror;
                ShowSpeedParameters = false;
            }

            public override bool Equals(object obj)
            {
                if (obj is ErrorIdentifier)
                {
                    var error = (ErrorIdentifier)obj;
                    return IMOK == error.IMOK && FWERROR == error.FWERROR;
                }

                return false;
            }

            /// <summary>
            /// Every identifier hashes to 0, which stays consistent with Equals because equal
            /// values always share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                return 0;
            }
        }

        /// <summary>
        /// Searched in order, and the first match wins. The 0x0200 entries also need a matching
        /// firmware prefix, while the others match on the ident code alone.
        /// </summary>
        private readonly List<ErrorIdentifier> _knownErrors = new List<ErrorIdentifier>
        {
            new ErrorIdentifier(0x0200, "14-00"),
            new ErrorIdentifier(0x0200, "14-01"),
            new ErrorIdentifier(0x0200, "52-02"),
            new ErrorIdentifier(0x0200, "43-00"),
            new ErrorIdentifier(0x0200, "43-01"),

            new ErrorIdentifier(0x0B00) {ShowSpeedParameters = true},
            new ErrorIdentifier(0x0C00),
            new ErrorIdentifier(0x0D00),
            new ErrorIdentifier(0x1100) {ShowSpeedParameters = true},
            new ErrorIdentifier(0x1800) {ShowSpeedParameters = true},
            new ErrorIdentifier(0x3100),
            new ErrorIdentifier(0x3200),
            new ErrorIdentifier(0x4000),
        };

        /// <summary>
        /// These are static, so the command objects are fetched from application resources once and
        /// shared by all instances; each page registers its own handlers.
        /// </summary>
        private static readonly ICommand AutomaticRegulationCommand = GetResource<ICommand>("ApplyAutomaticRegulationCommand");
        private static readonly ICommand CancelRegulationCommand = GetResource<ICommand>("CancelAutomaticRegulationCommand");

        public class ErrorPopupModel
        {
            public ErrorIdentifier Error { get; set; }
            public TranslatedString Title { get; set; }
            public TranslatedString Solution { get; set; }
        }
        #endregion

        #region constructor

        public RegulatorCalibration(IServiceInterface service, DrivePrerequisites prerequisites) : base(service.GetRegulatorCalibrationNew())
        {
            Title = new TranslatedString("Title_Calibration");
            HelpSearchKey = "Help_RegulatorCalibration";
            HelpResource = "InitialOperatioRegulatorCalibrationHelp";
            InitializeCommandBindings();

            _service = service;
            DrivePrerequisites = prerequisites;


            service.ErrorsReported += OnErrorsReported;
        }

        private void InitializeCommandBindings()
        {
            // Enabled only while no calibration movement is active and bit 0 of the prerequisites'
            // status word is set. It is queried again once a calibration ends.
            CommandHandler.Register(AutomaticRegulationCommand,
                canExecute: () => Model.MovementStatus.Value != (int)MovementStatus.GeneratorActive && DrivePrerequisites.Model.StatusWord.Values[0],
                execute: StartMotorCalibration);
            CommandHandler.Register(CancelRegulationCommand, CancelCalibration);
            CommandHandler.Register(SaveCommand,
                execute: () =>
                 {
                     OnFinished();
                 });
        }

        #endregion

        #region public methods

        /// <summary>
        /// The reported strings are not read; the check asks the service for the current error
        /// codes instead.
        /// </summary>
        private void OnErrorsReported(List<string> errorStrings)
        {
            CheckForKnownErrors();
        }

        /// <summary>
        /// Builds a popup only when the last movement failed. In any other state ErrorPopup is set
        /// to null, which clears an earlier popup.
        /// </summary>
        private void CheckForKnownErrors()
        {
            ErrorPopupModel errorPopupModel = null;
            if (LastMovementStatus == MovementStatus.Failed)
            {
                var code = Model.IdentMOKStatus.Value;
                var errorCodes = _service.GetCurrentErrorCodes();
                foreach (var error in _knownErrors)
                {
                    if (error.IMOK != code) continue;
                    // Firmware codes match by prefix. Example: ident 0x0200 with a current code
                    // starting with 43-01 yields title key Title_Calibration_0x0200 and solution
                    // key Text_Calibration_0x0200_43-01.
                    if (error.FWERROR != null && !errorCodes.Any(e => e.StartsWith(error.FWERROR)))
                        continue;

                    errorPopupModel = new ErrorPopupModel
                    {
                        Error = error,
                        Title = new TranslatedString($"Title_Calibration_0x{error.IMOK:X4}"),
                        Solution =
                            error.FWERROR == null
                                ? new TranslatedString($"Text_Calibration_0x{error.IMOK:X4}")
                                : new TranslatedString($"Text_Calibration_0x{error.IMOK:X4}_{error.FWERROR}")
                    };
                    break;
                }

                // A failure that matches nothing still gets a popup, carrying the raw ident code
                // and a generic title but no solution.
                if (errorPopupModel == null)
                    errorPopupModel = new ErrorPopupModel
                    {
                        Error = new ErrorIdentifier(code),
                        Title = new TranslatedString("Error_UnknownError")
                    };

            }
            ErrorPopup = errorPopupModel;
        }

        /// <summary>
        /// The handler is subscribed before the command is sent, so it catches the status changes
        /// that follow. If the send does not return OK, the state goes straight to Aborted.
        /// </summary>
        public async void StartMotorCalibration()
        {
            if (Application.ShowMovementWarning() != MessageResult.Accept) return;

            Model.MovementStatus.PropertyChanged += OnMotorCalibrationMovement;

            MotorCalibrationState = CalibrationState.InProgress;
            var result = await _service.SendMovementCommand(MovementMode.CalibrateMotor);
            if (result != LogErrorCodes.OK)
            {
                MotorCalibrationState = CalibrationState.Aborted;
            }
        }

        private async void OnMotorCalibrationMovement(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to changes of the status value itself.
            if (e.PropertyName != nameof(NumericalData<int>.Value)) return;

            // State: running
            ErrorMessage = null;
            IsConfigurationSaved = false;

            LastMovementStatus = (MovementStatus)Model.MovementStatus.Value;
            CheckForKnownErrors();

            // GeneratorActive means the movement is still running; returning here keeps the
            // handler subscribed for the next change.
            if (LastMovementStatus == MovementStatus.GeneratorActive)
            {
                MotorCalibrationState = CalibrationState.InProgress;
                return;
            }

            if (LastMovementStatus == MovementStatus.Finished)
            {
                MotorCalibrationState = CalibrationState.Finalized;
                await _service.SaveNullPointInEncoder();
            }
            else if (LastMovementStatus == MovementStatus.Aborted)
            {
                ErrorMessage = new TranslatedString("Error_Calibration_Aborted");
            }
            else if (LastMovementStatus == MovementStatus.Failed)
            {
                // Only the high byte of the ident status counts. Example: 0x2034 & 0xFF00 =
                // 0x2000, a warning that still finalizes; any other failure code shows
                // Error_Calibration_Failed.
                var code = Model.IdentMOKStatus.Value & 0xFF00;
                if (code != 0x2000)
                {
                    ErrorMessage = new TranslatedString("Error_Calibration_Failed");
                }
                else
                {
                    // Finished with Warning
                    MotorCalibrationState = CalibrationState.Finalized;
                }
            }
            else if (LastMovementStatus == MovementStatus.OperationEnabledNotReferenced
                || LastMovementStatus == MovementStatus.OperationEnabledNotHoming)
            {
                ErrorMessage = new TranslatedString("Error_Calibration_Failed");
            }
            else
            {
                ErrorMessage = new TranslatedString("Error_Calibration_Failed");
            }

            // Every terminal status other than Finished or a 0x20xx failure ends as Aborted.
            if (MotorCalibrationState != CalibrationState.Finalized)
            {
                MotorCalibrationState = CalibrationState.Aborted;
            }

            // Always unregister now, collection stays on page navigation
            Model.MovementStatus.PropertyChanged -= OnMotorCalibrationMovement;
            // Forces the canExecute of the regulation command to be evaluated again against the
            // new status.
            CommandManager.InvalidateRequerySuggested();
            // Usually leaves the page unvalidated here, since IsConfigurationSaved was cleared
            // above.
            ValidateData();
        }

        public void CancelCalibration()
        {
            // The result is discarded. While a calibration handler is subscribed, the outcome
            // arrives through OnMotorCalibrationMovement.
            _ = _service.SendMovementCommand(MovementMode.NotAus);
        }

        public override void ValidateData()
        {
            IsValidated = IsConfigurationSaved || Options.IsGodModeActive;
        }

        #endregion

        #region parent overrides

        /// <summary>
        /// Returns the page to its idle, unsaved state.
        /// </summary>
        public override void Reset()
        {
            MotorCalibrationState = CalibrationState.Idle;
            LastMovementStatus = MovementStatus.None;
            IsConfigurationSaved = false;

            ValidateData();
        }

        protected override void OnActivated()
        {
            _service.DeactivateAllBusSystems();
        }

        /// <summary>
        /// SaveCommand lands here. Marking the configuration saved before ValidateData lets the
        /// page validate before the base class finishes it.
        /// </summary>
        protected override void OnFinished()
        {
            IsConfigurationSaved = true;
            ValidateData();
            base.OnFinished();
        }
        #endregion
    }
}
