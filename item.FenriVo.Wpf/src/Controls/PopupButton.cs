/*
 * Shows templated content either in the template's Popup or, when IsFullScreen is set, by moving
 * the Popup's Border child into the single PopupContainer overlay. OnApplyTemplate looks up the
 * template parts and wires the button, the Enter key, the CloseCommand binding and visibility
 * changes, so Open and Close work only after the template has been applied. Close decides which
 * mode is active from whether full-screen content has been moved out. AutoOpen opens the content
 * whenever the control is visible and the template is ready, and hiding the control closes it.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class PopupButton : ContentControl
    {
        Popup _popup;
        Button _button;
        /// <summary>
        /// Holds the element moved out of the Popup's Border while it is shown full screen; null
        /// otherwise.
        /// </summary>
        UIElement _content;
        UIElement _container;

        /// <summary>
        /// Shared between this control and PopupContainer so CloseCommand raised from content in
        /// either place reaches Close.
        /// </summary>
        CommandBinding _closeBinding;

        public static readonly DependencyProperty IsFullScreenProperty;
        public static readonly DependencyProperty AutoOpenProperty;

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        public bool AutoOpen
        {
            get { return (bool)GetValue(AutoOpenProperty); }
            set { SetValue(AutoOpenProperty, value); }
        }

        public static RoutedCommand CloseCommand
        {
            get;
            private set;
        }

        static PopupButton()
        {
            IsFullScreenProperty = DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(PopupButton));
            AutoOpenProperty = DependencyProperty.Register(nameof(AutoOpen), typeof(bool), typeof(PopupButton), new PropertyMetadata(OnAutoOpenChanged));

            // The coerce callback returns the value unchanged, so IsEnabled stays whatever it was
            // set to.
            IsEnabledProperty.OverrideMetadata(typeof(PopupButton), new UIPropertyMetadata(
                defaultValue: true,
                propertyChangedCallback: null,
                coerceValueCallback: (prop, value) => { return value; }
            ));

            CloseCommand = new RoutedCommand("CloseCommand", typeof(PopupButton));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // CloseCommand is a static RoutedCommand, so any element whose command route reaches
            // this control can close it.
            if (_closeBinding == null)
            {
                _closeBinding = new CommandBinding(CloseCommand, (sender, e) => Close());
                CommandBindings.Add(_closeBinding);
            }

            _popup = Template.FindName("PART_Popup", this) as Popup;
            _button = Template.FindName("PART_Button", this) as Button;
            _container = Template.FindName("Container", this) as UIElement;

            // Both open with StaysOpen false, so in popup mode a click outside dismisses it.
            _button.Click += (sender, e) => Open(false);
            _button.TouchDown += (sender, e) => Open(false);

            _container.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Close();
                }

            };

            // Marks mouse-up inside the container handled so it stops bubbling, which keeps a
            // click within the content from reaching handlers further up such as
            // ClickedOutsideHandler on PopupContainer.
            _container.MouseUp += (sender, e) =>
            {
                e.Handled = true;
            };

            IsVisibleChanged -= OnIsVisibleChanged;
            IsVisibleChanged += OnIsVisibleChanged;

            if (IsVisible && AutoOpen)
            {
                Open(false);
            }
        }

        protected void Open(bool keepOpen)
        {
            if (IsFullScreen)
            {
                OpenFullScreen();
            }
            else
            {
                _popup.StaysOpen = keepOpen;
                _popup.IsOpen = true;
            }

            // Focus goes to the container so the Enter key handler can close the content without a
            // click first.
            _container.Focus();
        }

        protected void Close()
        {
            // Full-screen mode is detected by the moved content rather than by IsFullScreen, so
            // toggling IsFullScreen while open still closes the right way.
            if (_content != null)
            {
                CloseFullScreen();
            }
            else
            {
                _popup.IsOpen = false;
            }
        }

        void OpenFullScreen()
        {
            // Does nothing when another element already occupies the overlay or when the Popup's
            // child is not a Border.
            if (PopupContainer.Instance.Child == null)
            {
                if (_popup.Child is Border border)
                {
                    _content = border.Child;

                    // The element must leave the Border before it can become the overlay's child,
                    // since an element has only one parent.
                    border.Child = null;

                    // The content no longer inherits DataContext from this control, so it is
                    // copied to the overlay.
                    PopupContainer.Instance.DataContext = DataContext;
                    PopupContainer.Instance.Child = _content;

                    PopupContainer.Instance.CommandBindings.Add(_closeBinding);
                    PopupContainer.Instance.MouseUp += ClickedOutsideHandler;
                }
            }
        }

        /// <summary>
        /// Undoes OpenFullScreen: handlers are detached first, then the content returns to the
        /// Border and _content is cleared.
        /// </summary>
        void CloseFullScreen()
        {
            PopupContainer.Instance.CommandBindings.Remove(_closeBinding);

            PopupContainer.Instance.MouseUp -= ClickedOutsideHandler;

            PopupContainer.Instance.Child = null;
            PopupContainer.Instance.DataContext = null;

            if (_popup.Child is Border border)
            {
                border.Child = _content;
                _content = null;
            }
        }

        void ClickedOutsideHandler(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Nothing happens before the template is applied, because _popup is still null then.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender is PopupButton popupButton) &&
                (popupButton._popup != null))
            {
                if ((bool)e.NewValue == false)
                {
                    popupButton.Close();
                }
                else if (AutoOpen)
                {
                    popupButton.Open(false);
                }
            }
        }

        public static void OnAutoOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender is PopupButton popupButton) &&
                (popupButton._popup != null) &&
                (popupButton.IsVisible == true) &&
                ((bool)e.NewValue == true))
            {
                popupButton.Open(false);
            }
        }
    }
}
