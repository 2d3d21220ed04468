using System.Numerics;

namespace item.FenriVo.Models.DataObjects;

/// <summary>
/// A numerical controller value with its limits, a volatile (not yet applied) value and a bit view.
/// </summary>
public abstract class NumericalData<T> : DataObject where T : struct, INumber<T>
{
    private T _value;
    private T _volatileValue;

    protected NumericalData()
    {
        Values = new BitValues(this);
    }

    public T Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                OnValueChanged(nameof(Value));
                OnPropertyChanged(nameof(Values));
            }
        }
    }

    /// <summary>
    /// A value being edited; it becomes <see cref="Value"/> with <see cref="ApplyVolatileValue"/>.
    /// </summary>
    public T VolatileValue
    {
        get => _volatileValue;
        set
        {
            if (_volatileValue != value)
            {
                _volatileValue = value;
                OnPropertyChanged();
            }
        }
    }

    public T ControllerMinimum { get; protected set; }

    public T ControllerMaximum { get; protected set; }

    /// <summary>
    /// The single bits of <see cref="Value"/>.
    /// </summary>
    public BitValues Values { get; }

    public void ApplyVolatileValue()
    {
        Value = VolatileValue;
    }

    public class BitValues
    {
        private readonly NumericalData<T> _owner;

        internal BitValues(NumericalData<T> owner)
        {
            _owner = owner;
        }

        public bool this[int bit]
        {
            get => ((long.CreateTruncating(_owner.Value) >> bit) & 1) != 0;
            set
            {
                long mask = long.CreateTruncating(_owner.Value);
                _owner.Value = T.CreateTruncating(value ? mask | (1L << bit) : mask & ~(1L << bit));
            }
        }

        public T GetBitmask()
        {
            return _owner.Value;
        }
    }
}
