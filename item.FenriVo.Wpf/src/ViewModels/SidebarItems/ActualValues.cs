using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems
{
    /// <summary>
    /// ViewModel for the Torque values sidebar item
    /// </summary>
    public class ActualValues : SidebarItem
    {
        public ActualValues(IServiceInterface service)
            : base(service.GetActualValues())
        {
            // The sidebar item takes its data from the values the service returns at construction.
            Title = new TranslatedString("Title_IsValues");
        }
    }
}
