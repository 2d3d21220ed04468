/*
 * Shows the braking resistance parameters in expert mode and marks the page unavailable whenever
 * the product's controller changes to one in the BL series.
 */
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    public class BrakingResistance : FunctionalPage
    {
        public BrakingResistance(IServiceInterface service)
            : base(service.GetBrakingResistance())
        {
            VisibilityMode = VisibilityMode.Expert;

            Title = new TranslatedString("Title_BrakingResistance");
            HelpSearchKey = "Help_BrakingResistance";
            HelpResource = "MotorBrakingResistenceHelp";

            Model.ProductData.PropertyChanged += ProductDataPropertyChanged;
        }

        public new Models.Parameters.Motor.BrakingResistance Model => (Models.Parameters.Motor.BrakingResistance)base.Model;

        private void ProductDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the Controller property is handled, so IsAvailable keeps its base
            // value until such a change arrives; a null controller leaves the page available.
            if (e.PropertyName == "Controller")
            {
                // braking resistance is invalid for BLSeries
                IsAvailable = Model.ProductData.Controller?.IsBLSeries != true;
            }
        }
    }
}
