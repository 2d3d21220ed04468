/*
 * Holds one translation key and exposes its current text as a read-only dependency property that
 * bindings can follow. The text is never set directly. The coerce callback produces it by asking
 * the engine, and coercion runs again on construction and on every culture change received through
 * the weak event manager.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace item.FenriVo.Translation
{
    public class TranslatedString : DependencyObject
    {
        readonly EventHandler _cultureChangedEventHandler;

        public string Key { get; private set; }
        public string Text 
        { 
            get
            {
                return (string)GetValue(TextProperty); 
            }
        }

        private static readonly DependencyPropertyKey TextPropertyKey =
            DependencyProperty.RegisterReadOnly("Text", typeof(string), typeof(TranslatedString),
            new FrameworkPropertyMetadata(string.Empty, null, new CoerceValueCallback(CoerceText)));
        public static readonly DependencyProperty TextProperty = TextPropertyKey.DependencyProperty;

        /// <summary>
        /// The incoming value is ignored. The result is the engine's translation of Key, or Key
        /// itself while no engine exists, for example before Initialize has run.
        /// </summary>
        private static object CoerceText(DependencyObject sender, object value)
        {
            TranslatedString translation = (TranslatedString)sender;
            if (TranslationEngine.Engine != null)
                return TranslationEngine.Engine.TranslateString(translation.Key);

            return translation.Key;
        }

        public TranslatedString(string key)
        {
            this.Key = key;

            _cultureChangedEventHandler = OnCultureChanged;
            CultureEventManager.Add(_cultureChangedEventHandler);

            this.CoerceValue(TextProperty);
        }

        void OnCultureChanged(object sender, EventArgs e)
        {
            try
            {
                this.CoerceValue(TextProperty);
            }
            catch
            {

            }
        }
    }
}
