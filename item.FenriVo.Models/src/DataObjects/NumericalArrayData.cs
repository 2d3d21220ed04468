/*
 * Holds the per-index values of one indexed controller object and reports which index changed.
 * Values read from the controller come in through RefreshValue, and values the user sets come in
 * through the Values indexer, which also records them in Changes and sets HasChanged. Both paths
 * go through Store, so an unchanged value raises nothing. The value table and Changes each have
 * their own lock. IndexChangedEventArgs carries the changed index to IndexChanged handlers.
 */
using System.Numerics;

namespace item.FenriVo.Models.DataObjects;

public class IndexChangedEventArgs : EventArgs
{
    public IndexChangedEventArgs(int index)
    {
        Index = index;
    }

    public int Index { get; }
}

/// <summary>
/// An indexed controller value (one object, many indices). Values the user sets are kept in
/// <see cref="Changes"/> until they are written.
/// </summary>
public abstract class NumericalArrayData<T> : DataObject where T : struct, INumber<T>
{
    /// <summary>
    /// Maps index to value; an index never stored reads as default, e.g. 0 for IntArrayData.
    /// </summary>
    private readonly Dictionary<int, T> _values = new();

    protected NumericalArrayData(NumericalData<T> template)
    {
        Template = template;
        Values = new IndexedValues(this);
    }

    public event EventHandler<IndexChangedEventArgs> IndexChanged;

    /// <summary>
    /// The single value the indices are read through.
    /// </summary>
    protected NumericalData<T> Template { get; }

    /// <summary>
    /// Holds the user-set values still to be written, keyed by index; a second set of the same
    /// index overwrites the first.
    /// </summary>
    protected Dictionary<int, T> Changes { get; } = new();

    public IndexedValues Values { get; }

    /// <summary>
    /// Takes over a value read from the controller.
    /// </summary>
    public void RefreshValue(int index, T value)
    {
        // A refreshed value never enters Changes, so reading from the controller does not mark the
        // object changed.
        if (Store(index, value))
        {
            OnIndexChanged(index);
        }
    }

    /// <summary>
    /// Returns true for a new index even when the value is default, e.g. storing 0 at index 5 of an
    /// empty table.
    /// </summary>
    private bool Store(int index, T value)
    {
        lock (_values)
        {
            if (_values.TryGetValue(index, out var old) && old == value)
            {
                return false;
            }

            _values[index] = value;
            return true;
        }
    }

    private void OnIndexChanged(int index)
    {
        // These events run after Store has released its lock: first IndexChanged, then
        // PropertyChanged for Values.
        IndexChanged?.Invoke(this, new IndexChangedEventArgs(index));
        OnPropertyChanged(nameof(Values));
    }

    public class IndexedValues
    {
        private readonly NumericalArrayData<T> _owner;

        internal IndexedValues(NumericalArrayData<T> owner)
        {
            _owner = owner;
        }

        public T this[int index]
        {
            get
            {
                lock (_owner._values)
                {
                    return _owner._values.TryGetValue(index, out var value) ? value : default;
                }
            }
            set
            {
                // Setting an index to the value it already holds leaves Changes and HasChanged as
                // they were.
                if (_owner.Store(index, value))
                {
                    lock (_owner.Changes)
                    {
                        _owner.Changes[index] = value;
                    }

                    _owner.HasChanged = true;
                    _owner.OnIndexChanged(index);
                }
            }
        }
    }
}

/// <summary>
/// Each concrete type takes the matching single-value type as its Template.
/// </summary>
public class IntArrayData : NumericalArrayData<int>
{
    public IntArrayData(IntData template) : base(template)
    {
    }
}

public class UIntArrayData : NumericalArrayData<uint>
{
    public UIntArrayData(UIntData template) : base(template)
    {
    }
}

public class DoubleArrayData : NumericalArrayData<double>
{
    public DoubleArrayData(DoubleData template) : base(template)
    {
    }
}
