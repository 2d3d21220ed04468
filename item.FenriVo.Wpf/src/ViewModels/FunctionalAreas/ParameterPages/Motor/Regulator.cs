using System.ComponentModel;
using System.Windows.Input;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.EvsaLin;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    /// <summary>
    /// ViewModel class for the parameter page "Motor -> Controller".
    /// </summary>
    public class Regulator : FunctionalPage
    {
        #region Private Fields

        /// <summary>
        /// Kept so the commands can send movement commands to the controller after construction.
        /// </summary>
        private IServiceInterface _service;
        private item.FenriVo.Models.InitialOperation.LinearUnit _selectedLinearUnit;
        private bool _isRegulationInProgress;

        #endregion Private Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Regulator"/> class.
        /// </summary>
        /// <param name="service">Access to the service layer.</param>
        public Regulator(IServiceInterface service)
            : base(service.GetRegulator())
        {
            Title = new TranslatedString("Title_Regulator");
            HelpSearchKey = "Help_Regulator";
            HelpResource = "MotorRegulatorHelp";

            _service = service;

            InitializeCommandBindings();

            // Both mode and status feed IsRegulationInProgress, so one handler listens to both.
            // Either of them changing re-evaluates the combined condition.
            Model.Movement.PropertyChanged += OnMovementStatusChanged;
            Model.MovementStatus.PropertyChanged += OnMovementStatusChanged;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>The currently selected linear unit to display in the linear curve diagram.</summary>
        public item.FenriVo.Models.InitialOperation.LinearUnit SelectedLinearUnit
        {
            get => _selectedLinearUnit;
            set
            {
                _selectedLinearUnit = value;
                OnPropertyChanged(() => SelectedLinearUnit);
            }
        }

        /// <summary>Indicates whether the automatic regulation is currently running or not.</summary>
        public bool IsRegulationInProgress
        {
            get => _isRegulationInProgress;
            set
            {
                _isRegulationInProgress = value;
                OnPropertyChanged(() => IsRegulationInProgress);
            }
        }

        /// <summary>
        /// The model containing the parameter data for the Regulator screen.
        /// </summary>
        public new item.FenriVo.Models.Parameters.Motor.Regulator Model => (item.FenriVo.Models.Parameters.Motor.Regulator)base.Model;

        #endregion Properties

        /// <summary>
        /// Initialize the ICommand bindings for the UI actions.
        /// </summary>
        private void InitializeCommandBindings()
        {
            //Register commands
            this.CommandHandler.Register(AutomaticRegulationCommand, ApplyAutomaticRegulation);
            this.CommandHandler.Register(CancelRegulationCommand, CancelAutomaticRegulation);
        }

        /// <summary>Starts the automatic regulation.</summary>
        private void ApplyAutomaticRegulation()
        {
            // Regulation moves the motor, so it is only started after the user accepts the
            // movement warning. Any other answer does nothing.
            if (Application.ShowMovementWarning() == MessageResult.Accept)
            {
                // The three zero arguments are passed unchanged for this mode. The trailing true
                // is the same as in the cancel command.
                _service.SendMovementCommand(MovementMode.CalibrateMotor, 0, 0, 0, true);
            }
        }

        /// <summary>Stops the currently running algorithm.</summary>
        private void CancelAutomaticRegulation()
        {
            // A NormalStop ends the regulation. It is sent without a warning, because stopping
            // should not need confirmation.
            _service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
        }

        /// <summary>
        /// Event handler for changes of the movement mode and the movement status.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnMovementStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of Value count. Notifications about other properties of these parameter
            // objects are ignored.
            if (e.PropertyName.Equals("Value"))
            {
                // Regulation counts as running only when the mode is CalibrateMotor and the status
                // is GeneratorActive at the same time. Any other mode or status clears the flag.
                IsRegulationInProgress = Model.Movement.Value == (int)MovementMode.CalibrateMotor && Model.MovementStatus.Value == (int)Models.InitialOperation.MovementStatus.GeneratorActive;
            }
        }

        #region Commands

        private static readonly ICommand AutomaticRegulationCommand = GetResource<ICommand>("ApplyAutomaticRegulationCommand");
        private static readonly ICommand CancelRegulationCommand = GetResource<ICommand>("CancelAutomaticRegulationCommand");

        #endregion Commands
    }
}
