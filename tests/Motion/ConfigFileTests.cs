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
        var loader = Connect(second);
        IMDFile_V1 read = null;
        loader.BeforeConfigurationLoad += (_, doc) => read = (IMDFile_V1)doc;
        Assert.Equal(LogErrorCodes.OK, loader.LoadiMSiMDFile(file, ProductInfo: false));   // product info resets the drive twice (~10 s)
        Assert.NotEqual(0, read.iMS.ApplicationParameters.TotalFeedConstant);   // the application parameters are read back
        Assert.Equal(Drive[0x560, 0], second[0x560, 0]);     // REVDISTANCE
        var p = Connect(second).ReadPosition(4);
        Assert.Equal((7.5, ""), (Math.Round(p.Endpos, 3), p.Name));   // V1 has no names
    }

    // A value that does not convert is skipped, and the reading goes on.
    [Fact]
    public void Version1FileWithAnUnreadableValueLoads()
    {
        Assert.Equal(LogErrorCodes.OK, Core.SaveiMSiMDFile(file, 1));
        File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "<TotalFeedConstant>[^<]*", "<TotalFeedConstant>12,5"));
        var load = Task.Run(() => Core.LoadiMSiMDFile(file, ProductInfo: false));
        Assert.True(load.Wait(10000));
        Assert.Equal(LogErrorCodes.OK, load.Result);
    }

    [Fact]
    public void UnknownVersionIsRefused()
    {
        Assert.Equal(LogErrorCodes.IMD_IMS_Write_UnsupportedVersion, Core.SaveiMSiMDFile(file, 3));
        File.WriteAllText(file, "<other/>");
        Assert.NotEqual(LogErrorCodes.OK, Core.LoadiMSiMDFile(file));
    }
}
