using System.Collections.Concurrent;
using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class ParameterTests : DriveCore
    {
        // CURRENTTIME (0x2D, TIME: 10000 per ms) has limits 0..5 ms on the drive.
        public ParameterTests() : base((d, _) => { d[0x2D, 0] = 25000; d.SetLimits(0x2D, 0, 0, 50000); }) { }

        [Fact]
        public void ReadsObjectAsValueTextAndUnit()
        {
            Assert.Equal(2.5, core.GetComObjectValue<double>(ComObjectType.CURRENTTIME));
            Assert.Equal(2.5, core.GetComObjectValue(ComObjectType.CURRENTTIME));
            Assert.Equal(2.5, core.GetComObject(ComObjectType.CURRENTTIME).GetValue<double>());
            Assert.Equal("ms", core.GetComObjectUnit(ComObjectType.CURRENTTIME));
            Assert.EndsWith(" ms", core.GetComObjectText(ComObjectType.CURRENTTIME));
            drive[0x78, 0] = 4096 * 60;
            core.SetComObjectUnit(ComObjectType.DREHZAHLGRENZEPOSITIV, ComUnitType.SPEEDRPM);
            Assert.Equal("rpm", core.GetComObjectUnit(ComObjectType.DREHZAHLGRENZEPOSITIV));
            Assert.Equal(60.0, core.GetComObjectValue<double>(ComObjectType.DREHZAHLGRENZEPOSITIV));
            Assert.True(core.SetLanguage("de"));
            Assert.Equal("U/min", core.GetComObjectUnit(ComObjectType.DREHZAHLGRENZEPOSITIV));
            Assert.Equal("ms", core.GetComObjectUnit(ComObjectType.CURRENTTIME));
            Assert.False(core.SetLanguage("xx"));
            Assert.True(core.SetLanguage("en"));
        }

        [Fact]
        public void WritesThroughPointerRaiseArrayChanges()
        {
            var arrays = new ConcurrentQueue<(ComObjectType, uint, ComObjectType)>();
            core.ArrayRegisterChanged += (_, o, i, p) => arrays.Enqueue((o.ID, i, p));
            Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.ERRORACTIONINDEX, 5, ComObjectType.ERRORACTION, 2));
            Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.ERRORACTIONINDEX, 6, ComObjectType.ERRORACTION, 3));
            Assert.Equal(2, core.GetComObjectValue<int>(ComObjectType.ERRORACTIONINDEX, 5, ComObjectType.ERRORACTION));
            Assert.Contains((ComObjectType.ERRORACTION, 6u, ComObjectType.ERRORACTIONINDEX), arrays);
        }

        [Fact]
        public void LimitsClampWritesAndRefusedWriteReportsError()
        {
            core.GetComObjectValue<double>(ComObjectType.CURRENTTIME);
            Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.CURRENTTIME, 9.0));
            Assert.Equal(50000, drive[0x2D, 0]);
            Assert.Equal(LogErrorCodes.NoWrite_ErrorReturned, core.WriteComObject(0x2D, 0, 4, 60000));
            Assert.Equal(50000, drive[0x2D, 0]);
        }
    }
}
