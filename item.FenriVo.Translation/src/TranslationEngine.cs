/*
 * Central access point for translations. Initialize creates the single engine that the other
 * classes read through Engine, and Engine is null until it runs. SetCulture writes the culture to
 * the current thread and as the default for new threads, then raises CultureChanged, which the
 * weak event manager forwards to each TranslatedString so it re-reads its text.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace item.FenriVo.Translation
{
    public class TranslationEngine
    {
        private readonly ResourceManager _TranslationProvider;

        public event EventHandler CultureChanged;
        private static TranslationEngine _engine;
        public CultureInfo CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            private set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }

        private TranslationEngine()
        {
            _TranslationProvider = new ResourceManager("item.FenriVo.Translation.TextResources.Resources", Assembly.GetExecutingAssembly());
        }

        public void SetCulture(CultureInfo culture)
        {
            this.CurrentCulture = culture;

            OnCultureChanged();
        }

        public string TranslateString(string key)
        {
            return TranslateString(key, this.CurrentCulture);
        }

        /// <summary>
        /// For a non-null key this never throws, because any failure returns the key or part of it.
        /// </summary>
        public string TranslateString(string key, CultureInfo culture)
        {
            if (key == null)
                throw new ArgumentNullException("key");


            try
            {
                string res = null;

                try
                {
                    res = _TranslationProvider.GetString(key, culture);
                }
                catch
                { }

                // A missing or blank entry falls back to the part of the key after its last
                // underscore, so "Menu_File" gives "File". A key without an underscore is returned
                // whole.
                if (string.IsNullOrWhiteSpace(res))
                {
                    try
                    {
                        if (key.Contains('_'))
                            return key.Substring(key.LastIndexOf('_') + 1);
                    }
                    catch (Exception)
                    {
                    }

                    return key;
                }

                // A leading "NoT:" marker is stripped before the text is returned.
                if (res.StartsWith("NoT:"))
                {
                    res = res.Replace("NoT:", "");
                }

                // Stored text may contain the two-character sequences backslash-n, backslash-r and
                // backslash-t, and these become real newline, carriage-return and tab characters.
                return res
                        .Replace("\\n", "\n")
                        .Replace("\\r", "\r")
                        .Replace("\\t", "\t");
            }
            catch (Exception)
            {
                return key;
            }
        }

        private void OnCultureChanged()
        {
            this.CultureChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Builds the dictionary for the given code's help file, so "de" loads
        /// HelpResources.de.xaml from this assembly. Setting Source loads the file at once, so an
        /// unknown code fails here.
        /// </summary>
        public static ResourceDictionary LoadHelpResources(string languageCode)
        {
            ResourceDictionary languageDictionary = new ResourceDictionary();
            languageDictionary.Source = new Uri("/item.FenriVo.Translation;component/HelpResources/HelpResources." + languageCode + ".xaml", UriKind.RelativeOrAbsolute);

            return languageDictionary;
        }

        public static TranslationEngine Engine
        {
            get { return _engine; }
            private set { _engine = value; }
        }

        public static void Initialize()
        {
            Engine = new TranslationEngine();
        }
    }
}
