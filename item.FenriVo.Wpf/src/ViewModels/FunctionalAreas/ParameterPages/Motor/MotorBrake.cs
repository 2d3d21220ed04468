/*
 * Shows the motor brake parameters in expert mode and offers the automatic brake value as an
 * on/off flag that is true whenever the value is above zero.
 */
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    public class MotorBrake : FunctionalPage
    {
        private bool _hasAutomaticBrake;

        public bool HasAutomaticBrake
        {
            get { return _hasAutomaticBrake; }
            set { if (_hasAutomaticBrake != (_hasAutomaticBrake = value)) OnPropertyChanged(() => HasAutomaticBrake); }
        }

        public new Models.Parameters.Motor.MotorBrake Model => (Models.Parameters.Motor.MotorBrake)base.Model;

        public MotorBrake(IServiceInterface service) : base(service.GetMotorBrake())
        {
            VisibilityMode = VisibilityMode.Expert;

            Title = new TranslatedString("Title_MotorBrake");
            HelpSearchKey = "Help_MotorBrake";
            HelpResource = "MotorMotorBrakeHelp";

            // Setting the flag here can raise OnPropertyChanged, but the value already agrees with
            // it, so nothing is written back.
            HasAutomaticBrake = Model.AutomaticBrake.Value > 0;

            Model.AutomaticBrake.PropertyChanged += AutomaticBrakePropertyChanged;
        }

        private void AutomaticBrakePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                HasAutomaticBrake = Model.AutomaticBrake.Value > 0;
            }
        }

        protected override void OnPropertyChanged(TriniDat.AFW.Shared.PropertyName property)
        {
            if (property.Equals(() => HasAutomaticBrake))
            {
                // Switching on writes 1000; a value that already matches the flag is kept.
                if ((Model.AutomaticBrake.Value > 0) != HasAutomaticBrake)
                    Model.AutomaticBrake.Value = HasAutomaticBrake ? 1000 : 0;
            }

            base.OnPropertyChanged(property);
        }
    }
}
