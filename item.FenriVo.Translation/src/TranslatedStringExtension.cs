/*
 * Lets XAML name a translation key and receive text that follows the current language. When the
 * target has a FrameworkElement in its logical tree, a TranslatedString is created, stored in that
 * element's resources and returned as a one-way binding to its Text, so a culture change updates
 * the target. Otherwise the text is translated only once. If the target is not a dependency
 * object, the extension itself is returned.
 */
using System;
using System.Windows.Markup;
using System.Xaml;
using System.Windows;
using System.Windows.Data;

namespace item.FenriVo.Translation
{
    public class TranslatedStringExtension : MarkupExtension
    {
        [ConstructorArgument("key")]
        public string Key { get; private set; }

        public TranslatedStringExtension(string key)
        {
            this.Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (!(provideValueTarget.TargetObject is DependencyObject))
                return this;

            DependencyObject dependencyObject = (DependencyObject)provideValueTarget.TargetObject;
            // Walks up the logical tree; reaching a null parent ends the loop with no element
            // found.
            while (!(dependencyObject is FrameworkElement) && dependencyObject != null)
            {
                dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
            }

            if (dependencyObject is FrameworkElement parentFrameworkElement)
            {
                Binding bindingToResource = new Binding(TranslatedString.TextProperty.Name)
                {
                    Source = this.CreateRessource(parentFrameworkElement),
                    Mode = BindingMode.OneWay,
                };

                return bindingToResource.ProvideValue(serviceProvider);
            }

            return TranslationEngine.Engine.TranslateString(this.Key);
        }

        private TranslatedString CreateRessource(FrameworkElement target)
        {
            TranslatedString translation = new TranslatedString(this.Key);
            target.Resources[this.Key + "TranslatedString"] = translation;

            return translation;
        }
    }
}
