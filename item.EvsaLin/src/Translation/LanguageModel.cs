/*
 * Wraps a culture built from a code with its native display name.
 */
using System.Globalization;
using System.Text.Json.Serialization;


namespace item.Translation
{
	public class LanguageModel
	{
		public CultureInfo Culture { get; private set; }
		public string Name { get ; private set; }

		public LanguageModel(string cultureCode) 
		{
			// Unknown culture codes make this constructor throw.
			Culture = new CultureInfo(cultureCode);
			Name = Culture.NativeName;
		}

	}
}
