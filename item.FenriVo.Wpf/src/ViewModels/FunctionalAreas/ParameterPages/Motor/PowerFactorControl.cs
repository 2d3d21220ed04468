using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    using System.ComponentModel;

    /// <summary>
    /// ViewModel class for the parameter screen "Motor -> Power Factor Control".
    /// </summary>
    public class PowerFactorControl : FunctionalPage
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerFactorControl" /> class.
        /// </summary>
        /// <param name="service">Access to the service layer.</param>
        public PowerFactorControl(IServiceInterface service)
            : base(service.GetPowerFactorControl())
        {
            // Expert-only page. Whether it is available also depends on the controller type, see
            // ControllerTypeChanged.
            this.VisibilityMode = VisibilityMode.Expert;

            Title = new TranslatedString("Title_PowerFactorControl");
            HelpSearchKey = "Help_PowerFactorControl";
            HelpResource = "MotorPfcHelp";

            // The page only becomes available once a controller is reported. Until ProductData
            // raises a change for Controller, IsAvailable keeps the value set by the base class.
            Model.ProductData.PropertyChanged += ControllerTypeChanged;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The model containing the parameter data for the Power Factor Control screen.
        /// </summary>
        public new item.FenriVo.Models.Parameters.Motor.PowerFactorControl Model => (item.FenriVo.Models.Parameters.Motor.PowerFactorControl)base.Model;

        #endregion Properties
        
        /// <summary>
        /// Property changed event handler for the product data model.
        /// </summary>
        /// <param name="sender">Sender of the property changed event.</param>
        /// <param name="e">Event arguments.</param>
        private void ControllerTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other ProductData properties are ignored here, so only a change of controller can
            // change availability.
            if (e.PropertyEquals(() => Model.ProductData.Controller))
            {
                // Only the controller types "2045" and "2046" offer this page. A missing
                // controller makes both comparisons false, so the page is hidden.
                IsAvailable = Model.ProductData.Controller?.ArsType == "2045" || Model.ProductData.Controller?.ArsType == "2046";
            }
        }
    }
}
