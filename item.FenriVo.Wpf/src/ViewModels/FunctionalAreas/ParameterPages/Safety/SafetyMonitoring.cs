/*
 * Sets up the monitoring page over the model the service returns, giving it a title and help keys
 * but no commands or event handling of its own.
 */
using item.FenriVo.Models.Parameters.Safety;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Safety
{
    public class SafetyMonitoring : FunctionalPage
    {
        public SafetyMonitoring(IServiceInterface service)
            : base(service.GetSafetyMonitoring())
        {
            Title = new TranslatedString("Title_Monitoring");
            HelpSearchKey = "Help_Monitoring";
            HelpResource = "SafetyMonitoringHelp";
        }
    }    
}
