/*
 * An int combo entry that also carries a Unit and a Scale number, both fixed at construction; no
 * conversion happens here.
 */
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels
{
    public class ComboBoxUnitEntry : ComboBoxEntry
    {
        public double Unit { get; private set; }
        public double Scale { get; private set; }

        public ComboBoxUnitEntry(TranslatedString name, int value, double unit, double scale) : base(name, value)
        {
            Unit = unit;
            Scale = scale;
        }
    }
}
