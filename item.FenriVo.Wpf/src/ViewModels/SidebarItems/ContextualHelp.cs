/*
 * Sidebar help item with no model of its own; its content arrives later through SetHelpDocument.
 * From construction on, it listens for culture changes and window closings. When the culture name
 * becomes "de" its window is closed, and when its own window closes the reported position is
 * stored in WindowPosition.
 */
using item.FenriVo.Models.SidebarItems;
using item.FenriVo.Translation;
using System;
using System.Windows;
using System.Windows.Documents;

//indirect dependency
using TriniDat.AFW.Wpf.Windows;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems
{
    public class ContextualHelp : SidebarItem
    {
        #region Constructor

        public ContextualHelp() : base(null)
        {
            Title = new TranslatedString(nameof(Strings.Title_Help));

            TranslationEngine.Engine.CultureChanged += OnCultureChanged;
            WindowManager.WindowClosed += OnWindowClosed;
        }

        #endregion // Constructor

        #region Properties

        public WindowPosition WindowPosition { get; private set; }

        #endregion // Properties

        #region Methods
        #region Internal

        internal void SetHelpDocument(FlowDocument document)
        {
            ResetModel(document);
        }

        #endregion // Internal
        #region Private

        #region Event Methods

        private void OnCultureChanged(object? sender, EventArgs e)
        {
            if(TranslationEngine.Engine.CurrentCulture.Name == "de")
                WindowManager.Close(this);
        }

        /// <summary>
        /// Every closed window raises this event, so the view model is compared with this item and
        /// only this item's position is kept.
        /// </summary>
        private void OnWindowClosed(object? sender, WindowEventArgs e)
        {
            if (e.ViewModel == this)
                WindowPosition = e.Position;
        }

        #endregion // Event Methods

        #endregion // Private
        #endregion // Methods
    }
}
