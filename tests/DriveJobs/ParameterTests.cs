/*
 * Covers reading an object as value, text and unit, switching unit and language, writing array
 * entries through a pointer object, and clamping to drive limits. The constructor presets
 * CURRENTTIME to 25000 with limits 0..50000 before the core connects, so the first read already
 * gives 2.5 ms.
 */
using System.Collections.Concurrent;
using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class ParameterTests : DriveFixture
    {
        // CURRENTTIME (0x2D, TIME: 10000 per ms) has limits 0..5 ms on the Drive.
        public ParameterTests() : base((d, _) => { d[0x2D, 0] = 25000; d.SetLimits(0x2D, 0, 0, 50000); }) { }

        [Fact]
        public void ReadsObjectAsValueTextAndUnit()
        {
            // 25000 divided by 10000 per ms gives 2.5. The typed read, the untyped read and the
            // object read must all agree.
            Assert.Equal(2.5, Core.GetComObjectValue<double>(ComObjectType.CURRENTTIME));
            Assert.Equal(2.5, Core.GetComObjectValue(ComObjectType.CURRENTTIME));
            Assert.Equal(2.5, Core.GetComObject(ComObjectType.CURRENTTIME).GetValue<double>());
            Assert.Equal("ms", Core.GetComObjectUnit(ComObjectType.CURRENTTIME));
            Assert.EndsWith(" ms", Core.GetComObjectText(ComObjectType.CURRENTTIME));
            // 4096 * 60 = 245760 in the register reads back as 60.0 once the unit is set to
            // SPEEDRPM.
            Drive[0x78, 0] = 4096 * 60;
            Core.SetComObjectUnit(ComObjectType.DREHZAHLGRENZEPOSITIV, ComUnitType.SPEEDRPM);
            Assert.Equal("rpm", Core.GetComObjectUnit(ComObjectType.DREHZAHLGRENZEPOSITIV));
            Assert.Equal(60.0, Core.GetComObjectValue<double>(ComObjectType.DREHZAHLGRENZEPOSITIV));
            // German renames the rpm unit but leaves "ms" as it is. An unknown code returns false,
            // and the last call switches back to English.
            Assert.True(Core.SetLanguage("de"));
            Assert.Equal("U/min", Core.GetComObjectUnit(ComObjectType.DREHZAHLGRENZEPOSITIV));
            Assert.Equal("ms", Core.GetComObjectUnit(ComObjectType.CURRENTTIME));
            Assert.False(Core.SetLanguage("xx"));
            Assert.True(Core.SetLanguage("en"));
        }

        [Fact]
        public void WritesThroughPointerRaiseArrayChanges()
        {
            var arrays = new ConcurrentQueue<(ComObjectType, uint, ComObjectType)>();
            Core.ArrayRegisterChanged += (_, o, i, p) => arrays.Enqueue((o.ID, i, p));
            // The pointer object and its index come first, then the target object and its value.
            // This writes 2 at index 5, and the next line writes 3 at index 6.
            Assert.Equal(LogErrorCodes.OK, Core.WriteComObject(ComObjectType.ERRORACTIONINDEX, 5, ComObjectType.ERRORACTION, 2));
            Assert.Equal(LogErrorCodes.OK, Core.WriteComObject(ComObjectType.ERRORACTIONINDEX, 6, ComObjectType.ERRORACTION, 3));
            Assert.Equal(2, Core.GetComObjectValue<int>(ComObjectType.ERRORACTIONINDEX, 5, ComObjectType.ERRORACTION));
            // The event carries the target object, the index and the pointer object, in that
            // order.
            Assert.Contains((ComObjectType.ERRORACTION, 6u, ComObjectType.ERRORACTIONINDEX), arrays);
        }

        [Fact]
        public void LimitsClampWritesAndRefusedWriteReportsError()
        {
            Core.GetComObjectValue<double>(ComObjectType.CURRENTTIME);
            // 9.0 ms is over the 5 ms limit. The write still returns OK, and the register holds
            // the limit 50000.
            Assert.Equal(LogErrorCodes.OK, Core.WriteComObject(ComObjectType.CURRENTTIME, 9.0));
            Assert.Equal(50000, Drive[0x2D, 0]);
            // The raw overload sends 60000 straight to 0x2D subindex 0. The drive refuses it, so
            // the error code comes back and the register keeps 50000.
            Assert.Equal(LogErrorCodes.NoWrite_ErrorReturned, Core.WriteComObject(0x2D, 0, 4, 60000));
            Assert.Equal(50000, Drive[0x2D, 0]);
        }
    }
}
