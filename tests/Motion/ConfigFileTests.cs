using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class ConfigFileTests : DriveFixture
{
    readonly DriveStandIn.Drive second = new();
    readonly string file = Path.GetTempFileName();
    public override void Dispose() { base.Dispose(); second.Dispose(); File.Delete(file); }

    // The service saves version 2 (ServiceJobsTests); version 1 has its own writer and reader.
    [Fact]
    public void Version1FileSavedFromOneDriveLoadsIntoAnother()
    {
        Core.WriteComObject(ComObjectType.REVDISTANCE, 2.5);
        Core.WritePositionData(4, new PositionInfo { Endpos = 7.5, Name = "Four" });
        Assert.Equal(LogErrorCodes.OK, Core.SaveiMSiMDFile(file, 1));

        second.Start();
        Assert.Equal(LogErrorCodes.OK, Connect(second).LoadiMSiMDFile(file, ProductInfo: false));   // product info resets the drive twice (~10 s)
        Assert.Equal(Drive[0x560, 0], second[0x560, 0]);     // REVDISTANCE
        var p = Connect(second).ReadPosition(4);
        Assert.Equal((7.5, ""), (Math.Round(p.Endpos, 3), p.Name));   // V1 has no names
    }

    [Fact]
    public void UnknownVersionIsRefused()
    {
        Assert.Equal(LogErrorCodes.IMD_IMS_Write_UnsupportedVersion, Core.SaveiMSiMDFile(file, 3));
        File.WriteAllText(file, "<other/>");
        Assert.NotEqual(LogErrorCodes.OK, Core.LoadiMSiMDFile(file));
    }
}
