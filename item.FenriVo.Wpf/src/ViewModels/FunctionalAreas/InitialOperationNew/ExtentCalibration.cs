/*
 * Runs the extent calibration step. After the user accepts a movement warning, it sends a
 * calibrate-extents movement command and follows the device's movement status until the run ends.
 * Progress is exposed through ExtentCalibrationState (Idle, InProgress, Finalized or Aborted),
 * ErrorMessage for failed runs and CompleteMessage for the measured usable distance. Each movement
 * status update during a run clears IsConfigurationSaved. Only the save command, through the
 * OnFinished override, sets it again and validates the page. The start command also depends on the
 * shared DrivePrerequisites view model.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models.InitialOperation;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class ExtentCalibration : WizardPage
    {
        #region Enums
        /// <summary>
        /// Indexes 0 to 3 run from the left limit switch to the right one, with the usable distance
        /// bounds between them.
        /// </summary>
        private enum PosSwitchIndexes
        {
            LimitSwitchLeft = 0,
            UsableDistanceLeft = 1,
            UsableDistanceRight = 2,
            LimitSwitchRight = 3
        };
        #endregion

        #region Static Members

        #region Resources

        /// <summary>
        /// Resolved once from application resources and shared by every instance;
        /// InitializeCommandBindings attaches this page's handlers to them.
        /// </summary>
        private static readonly ICommand CancelRegulationCommand = GetResource<ICommand>("CancelAutomaticRegulationCommand");
        private static readonly ICommand StartDeviceCalibrationCommand = GetResource<ICommand>("StartDeviceCalibrationCommand");

        #endregion

        #endregion

        #region Attributes
        /// <summary>
        /// Provides access to global communication services.
        /// </summary>
        private readonly IServiceInterface _service;
        private CalibrationState _extentState;
        private string _errorMessage;
        private string _CompleteMessage;
        private bool _isConfigurationSaved;
        #endregion

        #region Properties

        /// <summary>
        /// Access to ViewModels of various elements.
        /// </summary>
        public DrivePrerequisites DrivePrerequisites { get; private set; }

        /// <summary>
        /// Contains the current state/status of the extent calibration.
        /// User interface components may bind to this property.
        /// </summary>
        public CalibrationState ExtentCalibrationState
        {
            get { return _extentState; }
            private set { Set(ref _extentState, value); }
        }

        /// <summary>
        /// Error messages to display in the user interface.
        /// </summary>
        
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            private set
            {
                Set(ref _errorMessage, value);
            }
        }

        /// <summary>
        /// Message describing the usable distance, set in <see cref="OnUsableDistanceChanged"/>.
        /// </summary>
        public string CompleteMessage
        {
            get { return _CompleteMessage; }
            private set { Set(ref _CompleteMessage, value); }
        }

        /// <summary>
        /// Returns whether the user has saved his configuration
        /// </summary>
        public bool IsConfigurationSaved
        {
            get
            {
                return _isConfigurationSaved;
            }
            set
            {
                Set(ref _isConfigurationSaved, value);
            }
        }

        /// <summary>
        /// All extent calibration related properties.
        /// </summary>
        public Models.InitialOperationNew.RegulatorCalibration Model => (Models.InitialOperationNew.RegulatorCalibration)base.Model;
        #endregion

        #region Commands

        public ICommand SaveCommand { get; } = new RoutedCommand();
        #endregion


        #region Constructor
        public ExtentCalibration(IServiceInterface service, DrivePrerequisites prerequisites) : base(service.GetRegulatorCalibrationNew())
        {
            Title = new TranslatedString("Title_ExtentCalibration");
            HelpSearchKey = "Help_ExtentCalibration";

            InitializeCommandBindings();

            _service = service;
            DrivePrerequisites = prerequisites;

            Model.UsableDistance.PropertyChanged += OnUsableDistanceChanged;            
        }

        

        #endregion


        #region Methods

        private void InitializeCommandBindings()
        {
            // Start is allowed only while the movement status is not 1, the value the movement
            // handler treats as a run in progress, and while bit 0 of the DrivePrerequisites
            // status word is set.
            CommandHandler.Register(StartDeviceCalibrationCommand, () => Model.MovementStatus.Value != 1 && DrivePrerequisites.Model.StatusWord.Values[0], StartExtentsCalibration);
            CommandHandler.Register(CancelRegulationCommand, CancelCalibration);
            // The save command goes through the OnFinished override, which marks the configuration
            // saved before finishing.
            CommandHandler.Register(SaveCommand, () => OnFinished());


        }

        private async void StartExtentsCalibration()
        {
            if (FenriVo.Application.ShowMovementWarning() == MessageResult.Accept)
            {
                // The handler is attached for each run and detaches itself once a status other
                // than 1 arrives, so status changes outside a run are not followed.
                Model.MovementStatus.PropertyChanged += OnExtentCalibrationMovement;
                ExtentCalibrationState = CalibrationState.InProgress;
                var result = await _service.SendMovementCommand(MovementMode.CalibrateExtents, 0, 0, 0, sendAlways: true);
                
                // A rejected command is marked Aborted right here, since the state is otherwise
                // changed only by the movement handler.
                if (result != LogErrorCodes.OK)
                {
                    ExtentCalibrationState = CalibrationState.Aborted;
                }

            }
        }

        public void CancelCalibration()
        {
            // The result is not awaited; the end of the run is left to the movement status
            // handler.
            _service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0,sendAlways:true);
        }

        private void OnExtentCalibrationMovement(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
            {
                return;
            }

            // Every status update first clears the message and the saved flag, so a new run
            // discards an earlier save and a successful run leaves ErrorMessage empty.
            ErrorMessage = string.Empty;
            IsConfigurationSaved = false;

            // Status 1 keeps the run going, and the handler stays subscribed for the next update.
            if (Model.MovementStatus.Value == 1)
            {
                ExtentCalibrationState = CalibrationState.InProgress;
                return;
            }

            if (Model.MovementStatus.Value == 2)
            {
                ExtentCalibrationState = CalibrationState.Finalized;

            }
            else if (Model.MovementStatus.Value == 3)
            {
                string lastErrorLabel = TranslationEngine.Engine.TranslateString("Label_LastError");
                var stoppedByUser = TranslationEngine.Engine.TranslateString("Title_StoppedByUser");
                ErrorMessage = $"{lastErrorLabel}: {stoppedByUser} [MOVS={Model.MovementStatus.Value}]";
            }
            else if (Model.MovementStatus.Value == 4)
            {
                string unknownError = TranslationEngine.Engine.TranslateString("Error_UnknownError");
                ErrorMessage = $"{unknownError} [MOVS={Model.MovementStatus.Value}]";
            }
            else if (Model.MovementStatus.Value == 7 || Model.MovementStatus.Value == 8 || Model.MovementStatus.Value == 9)
            {
                string lastErrorLabel = TranslationEngine.Engine.TranslateString("Label_LastError");
                var clearanceError = TranslationEngine.Engine.TranslateString("Title_ClearanceError");
                ErrorMessage = $"{lastErrorLabel}: {clearanceError} [MOVS={Model.MovementStatus.Value}]";
            }
            else
            {
                string unknownError = TranslationEngine.Engine.TranslateString("Error_UnknownError");
                ErrorMessage = $"{unknownError} [MOVS={Model.MovementStatus.Value}]";
            }

            // Only status 2 reaches Finalized; every other status that gets this far ends as
            // Aborted.
            if (ExtentCalibrationState != CalibrationState.Finalized)
            {
                ExtentCalibrationState = CalibrationState.Aborted;
            }

            // Detached before revalidating. Because the saved flag was just cleared, ValidateData
            // leaves the page invalid unless god mode is active.
            Model.MovementStatus.PropertyChanged -= OnExtentCalibrationMovement;
            CommandManager.InvalidateRequerySuggested();
            ValidateData();
        }


        private void OnUsableDistanceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
            {
                return;
            }

            try
            {
                // Formats with one decimal in the invariant culture, so 1234.56 becomes "1234.6"
                // with a dot whatever the UI language, and inserts it into the translated
                // Label_UsableSwitch pattern.
                CompleteMessage = string.Format(TranslationEngine.Engine.TranslateString("Label_UsableSwitch"), Model.UsableDistance.Value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch
            {
                // Any failure while translating or formatting leaves an empty message instead of
                // an exception escaping the event handler.
                CompleteMessage = string.Empty;
            }
        }

        /// <summary>
        ///     Method implemented for abstract base
        /// </summary>
        public override void ValidateData()
        {
            IsValidated = IsConfigurationSaved || Options.IsGodModeActive;
        }

        public override void Reset()
        {
            // Returns to Idle and drops the saved flag, so the page stays invalid until the save
            // command runs again or god mode is active.
            ExtentCalibrationState = CalibrationState.Idle;
            IsConfigurationSaved = false;
            ValidateData();
        }

        protected override void OnActivated()
        {
            // Each activation deactivates all bus systems through the service.
            _service.DeactivateAllBusSystems();
        }

        protected override void OnFinished()
        {
            // The flag is set before validating, so IsValidated is already true when
            // base.OnFinished runs.
            IsConfigurationSaved = true;
            ValidateData();
            base.OnFinished();
        }
        #endregion
    }
}
