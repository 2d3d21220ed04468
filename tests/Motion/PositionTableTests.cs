using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class PositionTableTests : IDisposable
{
    readonly DriveFixture f = new();
    ControllerCore Core => f.Core;
    public void Dispose() => f.Dispose();

    [Fact]
    public void WrittenPositionReadsBackFromTheDrive()
    {
        bool changed = false;    // the idle work raises PositionChanged too, on its own thread
        Core.PositionChanged += (_, p) => changed |= p?.Index == 5 && p.Name == "Five";
        Assert.Equal(LogErrorCodes.OK, Core.WritePositionData(5, new PositionInfo { Endpos = 12.5, Speed = 50, Name = "Five", Successor = 7 }));
        Assert.True(changed);

        var other = f.Connect();
        var p = other.ReadPosition(5);
        Assert.Equal((12.5, 50.0, "Five", 7u), (Math.Round(p.Endpos, 3), Math.Round(p.Speed, 3), p.Name, p.Successor));
        Assert.True(other.IsPositionValid(5));
        Assert.False(other.IsPositionValid(6));
        Assert.Null(other.ReadPositionIfValid(6));
        Assert.Equal(12.5, other.ReadPositionIfValid(5).Endpos, 3);
        Assert.Contains(other.GetPositionDataList(), x => x.Index == 5 && x.Name == "Five");
    }

    [Fact]
    public void OffsetDeleteAndResetChangeTheDriveTable()
    {
        Core.WritePositionData(1, new PositionInfo { Endpos = 10, Name = "One" });
        Core.WritePositionData(2, new PositionInfo { Endpos = 20, Controlword = (PositionControlword)0x1FF });
        Core.WritePositionData(3, new PositionInfo { Endpos = 30 });
        Assert.Equal(LogErrorCodes.OK, Core.OffsetAllPositions(1.5));
        Assert.Equal(LogErrorCodes.OK, Core.DeletePosition(1));
        Assert.Equal(LogErrorCodes.OK, Core.ResetPosition(2));

        var other = f.Connect();
        Assert.False(other.IsPositionValid(1));
        Assert.Equal("", other.ReadPosition(1).Name);
        var reset = other.ReadPosition(2);
        Assert.Equal((0.001, 0x3Fu), (Math.Round(reset.Endpos, 3), (uint)reset.Controlword));
        Assert.Equal(31.5, other.ReadPosition(3).Endpos, 3);

        Assert.Equal(LogErrorCodes.OK, other.DeleteAllPositions());
        Assert.False(f.Connect().IsPositionValid(3));
    }

    [Fact]
    public void ResetPositionTriggerMapRepairsTheMap()
    {
        int invalid = 0;
        Core.InvalidPositionTriggerMap += _ => invalid++;
        Core.CheckPositionTriggerMap();
        Assert.Equal(1, invalid);
        Assert.Equal(LogErrorCodes.OK, Core.ResetPositionTriggerMap());
        Core.CheckPositionTriggerMap();
        Assert.Equal(1, invalid);
    }
}
