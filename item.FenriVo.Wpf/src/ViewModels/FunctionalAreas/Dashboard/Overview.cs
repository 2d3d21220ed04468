/*
 * Dashboard start page built with a null base argument; it only sets its translated title and help
 * keys.
 */
using item.FenriVo.Services;
using TriniDat.AFW.Wpf;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Dashboard
{
    public class Overview : WizardPage
    {
        public Overview() : base(null)
        {
            Title = new TranslatedString("Title_Dashboard");
            HelpSearchKey = "Help_Dashboard";
            HelpResource = "DashboardOverviewHelp";
        }
    }
}
