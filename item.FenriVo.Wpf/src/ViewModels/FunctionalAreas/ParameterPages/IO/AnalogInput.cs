using item.FenriVo.Models.Parameters.IO;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO
{
    /// <summary>
    /// ViewModel class for the parameter page "IO -> Analog Input".
    /// </summary>
    public class AnalogInput : FunctionalPage
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogInput"/> class.
        /// </summary>
        /// <param name="service">Access to the service layer.</param>
        public AnalogInput(IServiceInterface service)
            : base(service.GetAnalogInput())
        {
            // This page only sets its title and help keys. All parameters are bound directly from
            // the model.
            Title = new TranslatedString("Title_AnalogInput");
            HelpSearchKey = "Help_AnalogInput";
            HelpResource = "IoAnalogInputHelp";
        }

        #endregion Constructors and Destructors
    }
}
