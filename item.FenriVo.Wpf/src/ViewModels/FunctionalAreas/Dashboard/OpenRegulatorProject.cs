/*
 * Wizard page built with a null base argument that only sets its translated title and help keys
 * for the open controller project view.
 */
using item.FenriVo.Services;
using TriniDat.AFW.Wpf;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Dashboard
{
    public class OpenRegulatorProject : WizardPage
    {
        public OpenRegulatorProject() : base(null)
        {
            Title = new TranslatedString("Title_OpenRegulatorProject");
            HelpSearchKey = "Help_DashboardConnected";
            HelpResource = "DashboardOpenRegulatorHelp";
        }
    }
}
