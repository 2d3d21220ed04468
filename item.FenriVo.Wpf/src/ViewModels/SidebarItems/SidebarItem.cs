/*
 * Sidebar area with a tooltip that closes itself through WindowManager whenever CloseRequested is
 * raised.
 */
using System;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems {
    public class SidebarItem : FunctionalArea {
        public bool HasToolTip { get; } = true;
        public SidebarItem(object model) : base(model) {
            CloseRequested += OnCloseRequested;
        }
        void OnCloseRequested(object sender, EventArgs e) {
            WindowManager.Close(this);
        }
    }
}
