/*
 * Sidebar area with no model, carrying only the given title.
 */
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems {
    public class SidebarTestItem : FunctionalArea {
        public SidebarTestItem(TranslatedString title) : base(null) {
            Title = title;
        }
    }
}
