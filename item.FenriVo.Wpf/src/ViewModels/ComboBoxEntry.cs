/*
 * Combo box items that pair a translated display name with a struct value; both are fixed at
 * construction. The int, double and uint subclasses only close the generic type, and the
 * non-generic ComboBoxEntry is the int variant used as a base elsewhere.
 */
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels
{
    public class ComboBoxEntry<T> : ViewModel where T : struct
    {
        public TranslatedString Name { get; private set; }

        public T Value { get; private set; }

        public ComboBoxEntry(TranslatedString name, T value)
        {
            Name = name;
            Value = value;
        }
    }

    public class ComboBoxEntryDouble : ComboBoxEntry<double>
    {
        public ComboBoxEntryDouble(TranslatedString name, double value) : base(name, value) { }
    }

    public class ComboBoxEntry : ComboBoxEntry<int>
    {
        public ComboBoxEntry(TranslatedString name, int value) : base(name, value) { }
    }

    public class ComboBoxEntryUint : ComboBoxEntry<uint>
    {
        public ComboBoxEntryUint(TranslatedString name, uint value) : base(name, value) { }
    }
}
