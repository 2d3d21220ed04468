/*
 * Looks up localized strings from embedded resources for a chosen culture and raises
 * CultureChanged when that culture is switched. Initialize must run first, since Engine stays null
 * until then.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;


namespace item.Translation
{
	internal class TranslationEngine
	{
		public event EventHandler? CultureChanged;

		private ResourceManager _TranslationProvider;

		public CultureInfo CurrentCulture { get; private set; }

		private static TranslationEngine _engine;

		private TranslationEngine()
		{
			Assembly.GetExecutingAssembly().GetManifestResourceNames();
			this._TranslationProvider = new ResourceManager("lanlaNia.Translation.TextResources.Resources", System.Reflection.Assembly.GetExecutingAssembly());
			// Starts from the UI culture of the thread that calls Initialize.
			this.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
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

		public string TranslateString(string key, CultureInfo culture)
		{
			if (string.IsNullOrWhiteSpace(key))
				return "";
			try
			{
				string value = null;
				try
				{
					// Lookup errors are swallowed so a missing resource falls through to the key
					// fallback.
					value = this._TranslationProvider.GetString(key, culture);
				}
				catch { }

				if (string.IsNullOrWhiteSpace(value))
				{
					try 
					{
						// Falls back to the text after the last underscore, e.g. "Menu_File_Open"
						// gives "Open"; a key ending in "_" gives an empty string.
						if (key.Contains('_'))
							return key.Substring(key.LastIndexOf('_')+1);
						else
							return key;
					}
					catch(Exception)
					{
					}
					return key;
				}

				// Turns literal backslash escapes stored in resources into real newline, return
				// and tab characters.
				return value.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t");
			}
			catch
			{
				return key;
			}
		}

		private void OnCultureChanged()
		{
			CultureChanged?.Invoke(this, new EventArgs());
		}

		#region Static Engine Functions

		public static TranslationEngine Engine { get { return _engine; } private set { _engine = value; } }

		public static void Initialize()
		{
			Engine = new TranslationEngine();
		}

	
		#endregion
	}
}
