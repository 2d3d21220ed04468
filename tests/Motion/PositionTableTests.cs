/*
 * Changes the drive's position table through Core, then checks it through newly connected cores.
 * Their caches start empty, so they read what the drive holds. Also tests that resetting the
 * trigger map makes its check pass.
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class PositionTableTests : DriveFixture
{
    [Fact]
    public void OffsetDeleteAndResetChangeTheDriveTable()
    {
        Core.WritePositionData(1, new PositionInfo { Endpos = 10, Name = "One" });
        // Controlword 0x1FF is set so the reset can be seen bringing it down to 0x3F.
        Core.WritePositionData(2, new PositionInfo { Endpos = 20, Controlword = (PositionControlword)0x1FF });
        Core.WritePositionData(3, new PositionInfo { Endpos = 30 });
        Assert.Equal(LogErrorCodes.OK, Core.OffsetAllPositions(1.5));
        Assert.Equal(LogErrorCodes.OK, Core.DeletePosition(1));
        Assert.Equal(LogErrorCodes.OK, Core.ResetPosition(2));

        // Connect disconnects Core and returns a core with empty caches.
        var other = Connect();
        Assert.False(other.IsPositionValid(1));
        Assert.Equal("", other.ReadPosition(1).Name);
        var reset = other.ReadPosition(2);
        // The reset gives endpos 0.001 and controlword 0x3F. Entry 3 moved from 30 to 31.5 through
        // the 1.5 offset.
        Assert.Equal((0.001, 0x3Fu), (Math.Round(reset.Endpos, 3), (uint)reset.Controlword));
        Assert.Equal(31.5, other.ReadPosition(3).Endpos, 3);

        Assert.Equal(LogErrorCodes.OK, other.DeleteAllPositions());
        // Another fresh core confirms that DeleteAllPositions reached the drive.
        Assert.False(Connect().IsPositionValid(3));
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
