/*
 * A uint combo entry that also carries a unit text. Note that the unit comes before the value
 * among the constructor's parameters.
 */
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels
{
    public class ComboBoxUnitSelectionEntry : ComboBoxEntryUint
    {
        public string Unit { get; private set; }

        public ComboBoxUnitSelectionEntry(TranslatedString name, string unit, uint value) : base(name, value)
        {
            Unit = unit;
        }
    }
}
