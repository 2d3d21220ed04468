namespace item.FenriVo.Models.DataObjects;

/// <summary>
/// An integer controller value with a text for each of its values.
/// </summary>
public class EnumData : IntData
{
    public EnumData(IDictionary<int, string> translations)
    {
        Translations = translations;
    }

    public IDictionary<int, string> Translations { get; }
}
