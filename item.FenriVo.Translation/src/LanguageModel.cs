/*
 * Describes one selectable language: its culture, a display name taken from the culture's native
 * name with the first letter raised to upper case, and a flag image looked up by key in the flag
 * resource dictionary.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Translation
{
    public class LanguageModel : WpfModel
    {
        private static ResourceDictionary FlagResources;
        public CultureInfo Culture { get; private set; }
        public ImageSource Image { get; private set; }
        public string Name { get; private set; }

        public LanguageModel(string cultureCode, string imageSource)
        {
            this.Culture = new CultureInfo(cultureCode);

            // For example, a native name of "français" becomes "Français", and the rest of the
            // string is left as it is.
            char[] name = this.Culture.NativeName.ToCharArray();
            name[0] = Char.ToUpper(name[0]);
            this.Name = new string(name);

            FlagResources = new ResourceDictionary();
            FlagResources.Source = new Uri(@"/item.FenriVo.Translation;Component/LanguageFlags/LanguageFlags.xaml", UriKind.RelativeOrAbsolute);

            this.Image = GetResource<ImageSource>(imageSource);
        }

        protected static R GetResource<R>(object resourceKey)
        {
            return (R)FlagResources[resourceKey];
        }
    }
}
