/*
 * Single overlay Border that PopupButton fills in full-screen mode; its constructor records it in
 * Instance, a second construction throws, and it shows itself only while it has a child.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class PopupContainer : Border
    {
        public static PopupContainer Instance
        {
            get;
            private set;
        }

        public PopupContainer()
        {
            if (Instance != null)
            {
                throw new InvalidOperationException();
            }

            Instance = this;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            Visibility = visualAdded != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
