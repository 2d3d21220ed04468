namespace item.FenriVo.Models.DataObjects;

/// <summary>
/// A 64 bit value made of two 32 bit controller values.
/// </summary>
public class LongData : DataObject
{
    private long _value;

    public LongData(IntData high, IntData low)
    {
        High = high;
        Low = low;
    }

    public IntData High { get; }

    public IntData Low { get; }

    public long Value
    {
        get => _value;
        protected set
        {
            if (_value != value)
            {
                _value = value;
                OnPropertyChanged();
            }
        }
    }
}
