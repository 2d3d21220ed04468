/*
 * Checks that device commands change what the drive keeps. A value that was saved survives a
 * reset. A factory reset brings it back to zero. A value saved to the SD card comes back after a
 * load. Each test writes CURRENTTIME, sends the command and reads the value back through Time().
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class DeviceCommandTests : DriveFixture
    {
        double Time() => Core.GetComObjectValue<double>(ComObjectType.CURRENTTIME);

        [Fact]
        public void SaveResetAndFactoryReset()
        {
            // 1.0 is saved and 2.0 is left unsaved, so after the reset the read must give 1.0.
            Core.WriteComObject(ComObjectType.CURRENTTIME, 1.0);
            Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.SaveData));
            Core.WriteComObject(ComObjectType.CURRENTTIME, 2.0);
            Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.DeviceReset));
            Assert.Equal(1.0, Time());
            Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset));
            // The connection is checked right after the factory reset so that the next read goes
            // over a live link.
            Assert.True(Core.IsConnected);
            Assert.Equal(0.0, Time());
        }

        [Fact]
        public void SavesToAndLoadsFromSDCard()
        {
            Core.WriteComObject(ComObjectType.CURRENTTIME, 1.0);
            // SD save and load report their own completion codes, not OK.
            Assert.Equal(LogErrorCodes.SaveToSDCompleted, Core.SaveToSDCard());
            Core.WriteComObject(ComObjectType.CURRENTTIME, 2.0);
            Assert.Equal(LogErrorCodes.LoadFromSDCompleted, Core.ReadFromSDCard());
            Assert.Equal(1.0, Time());
        }
    }
}
