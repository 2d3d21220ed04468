/*
 * Tests the data objects without a drive. It covers change notification and HasChanged, taking
 * over an edited volatile value, bit access through Values, index events on array data, and
 * equality of PositionData clones.
 */
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Positioning;
using Xunit;

namespace item.Tests.Models;

public class DataObjectTests
{
    [Fact]
    public void ChangedValueMarksHasChangedAndNotifies()
    {
        var data = new DoubleData();
        var names = new List<string>();
        data.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        // A new value notifies both Value and Values. Setting the same value again raises nothing.
        data.Value = 2.5;
        Assert.True(data.HasChanged);
        Assert.Contains(nameof(DoubleData.Value), names);
        Assert.Contains(nameof(DoubleData.Values), names);

        names.Clear();
        data.Value = 2.5;
        Assert.Empty(names);
    }

    [Fact]
    public void ApplyVolatileValueTakesOverTheEditedValue()
    {
        // The edit held in VolatileValue stays out of Value until ApplyVolatileValue.
        var data = new IntData { VolatileValue = 7 };
        Assert.Equal(0, data.Value);

        data.ApplyVolatileValue();
        Assert.Equal(7, data.Value);
        Assert.True(data.HasChanged);
    }

    [Theory]
    [InlineData(0, 0x1u)]
    [InlineData(12, 0x1000u)]
    [InlineData(31, 0x80000000u)]
    public void BitsAreSetAndReadThroughValues(int bit, uint mask)
    {
        // Bit 1 stays set so each case checks that the other bits are kept. For example, bit 12
        // gives 0x1000 | 0x2 = 0x1002.
        var data = new UIntData { Value = 0x2 };
        data.Values[bit] = true;
        Assert.Equal(mask | 0x2, data.Values.GetBitmask());
        Assert.True(data.Values[bit]);

        // Clearing the bit brings the value back to 0x2 with bit 1 still set.
        data.Values[bit] = false;
        Assert.Equal(0x2u, data.Value);
        Assert.True(data.Values[1]);
    }

    [Fact]
    public void ArrayChangeRaisesIndexChangedWithItsIndex()
    {
        var data = new DoubleArrayData(new DoubleData());
        var indices = new List<int>();
        data.IndexChanged += (_, e) => indices.Add(e.Index);

        // The second write of the same 100 raises nothing, so the list holds only 261 and then
        // index 3 from RefreshValue.
        data.Values[261] = 100;
        data.RefreshValue(3, 1);
        data.Values[261] = 100;

        Assert.Equal(new[] { 261, 3 }, indices);
        Assert.Equal(100, data.Values[261]);
        Assert.True(data.HasChanged);
    }

    [Fact]
    public void PositionDataCloneEqualsItsSourceUntilChanged()
    {
        var position = new PositionData(4) { Position = 12.5, Mode = PositionMode.RelativeToTrigger, IndexNext1 = 2, IsSynchronized = true };
        var clone = position.Clone();

        Assert.NotSame(position, clone);
        // Equality compares contents, so the separate clone is equal. Changing IsSynchronized, or
        // the Name in the next test, breaks equality.
        Assert.Equal(position, clone);

        clone.IsSynchronized = false;
        Assert.NotEqual(position, clone);
    }

    [Fact]
    public void PositionDataDiffersByNameOnly()
    {
        var position = new PositionData(4) { Name = "Start" };
        var renamed = position.Clone();

        renamed.Name = "Load";
        Assert.NotEqual(position, renamed);
    }
}
