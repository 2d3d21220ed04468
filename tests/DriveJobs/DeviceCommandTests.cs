using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class DeviceCommandTests : DriveCore
    {
        double Time() => core.GetComObjectValue<double>(ComObjectType.CURRENTTIME);

        [Fact]
        public void SaveResetAndFactoryReset()
        {
            core.WriteComObject(ComObjectType.CURRENTTIME, 1.0);
            Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.SaveData));
            core.WriteComObject(ComObjectType.CURRENTTIME, 2.0);
            Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.DeviceReset));
            Assert.Equal(1.0, Time());
            Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset));
            Assert.True(core.IsConnected);
            Assert.Equal(0.0, Time());
        }

        [Fact]
        public void SavesToAndLoadsFromSDCard()
        {
            core.WriteComObject(ComObjectType.CURRENTTIME, 1.0);
            Assert.Equal(LogErrorCodes.SaveToSDCompleted, core.SaveToSDCard());
            core.WriteComObject(ComObjectType.CURRENTTIME, 2.0);
            Assert.Equal(LogErrorCodes.LoadFromSDCompleted, core.ReadFromSDCard());
            Assert.Equal(1.0, Time());
        }
    }
}
