using System.Windows;
using System.Windows.Input;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    /// <summary>
    /// ViewModel class for the parameter page "Motor -> Platform".
    /// </summary>
    public class Platform : FunctionalPage
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Platform"/> class.
        /// </summary>
        /// <param name="service">Access to the service layer.</param>
        public Platform(IServiceInterface service)
            : base(service.GetPlatform())
        {
            // Only shown when the user interface runs in expert visibility mode.
            VisibilityMode = VisibilityMode.Expert;

            Title = new TranslatedString("Title_Platform");
            HelpSearchKey = "Help_Platform";
            HelpResource = "MotorPlatformHelp";

            // Commands are registered after the base constructor has set the model, because the
            // copy handlers read and write Model.
            InitializeCommandBindings();
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The model containing the parameter data for the platform page.
        /// </summary>
        public new item.FenriVo.Models.Parameters.Motor.Platform Model => (item.FenriVo.Models.Parameters.Motor.Platform)base.Model;

        #endregion Properties

        /// <summary>
        /// Initialize the ICommand bindings for the UI actions.
        /// </summary>
        private void InitializeCommandBindings()
        {
            //Register commands
            this.CommandHandler.Register(CopyRise, CopyTorqueRise);
            // Each copy command writes the positive ramp value into its negative counterpart, so
            // both directions end up with the same ramp. The copy runs one way only and never
            // touches the positive value.
            this.CommandHandler.Register(CopyReduction, CopyTorqueReduction);
            this.CommandHandler.Register(CopyAcceleration, CopySpeedAcceleration);
            this.CommandHandler.Register(CopyDeceleration, CopySpeedDeceleration);
        }

        /// <summary>Copies the torque rise value over to the negative torque rise value.</summary>
        private void CopyTorqueRise()
        {
            // Plain assignment overwrites whatever negative rise was set before, with no check
            // against it.
            Model.TorqueNegativeRise.Value = Model.TorqueRise.Value;
        }

        /// <summary>Copies the torque reduction value over to the negative torque reduction value.</summary>
        private void CopyTorqueReduction()
        {
            Model.TorqueNegativeReduction.Value = Model.TorqueReduction.Value;
        }

        /// <summary>Copies the speed acceleration value over to the negative speed acceleration value.</summary>
        private void CopySpeedAcceleration()
        {
            Model.SpeedRegulationNegativeAcceleration.Value = Model.SpeedRegulationAcceleration.Value;
        }

        /// <summary>Copies the speed deceleration value over to the negative speed deceleration value.</summary>
        private void CopySpeedDeceleration()
        {
            Model.SpeedRegulationNegativeDeceleration.Value = Model.SpeedRegulationDeceleration.Value;
        }

        #region Commands

        /// <summary>
        /// The command objects come from resources by key and are static, so all page instances
        /// share them. A key that doesn't match a resource breaks the registration in
        /// InitializeCommandBindings.
        /// </summary>
        private static readonly ICommand CopyRise = GetResource<ICommand>("CopyTorqueRise");
        private static readonly ICommand CopyReduction = GetResource<ICommand>("CopyTorqueReduction");
        private static readonly ICommand CopyAcceleration = GetResource<ICommand>("CopySpeedAcceleration");
        private static readonly ICommand CopyDeceleration = GetResource<ICommand>("CopySpeedDeceleration");

        #endregion Commands
    }
}
