using System.Collections.Concurrent;
using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class ErrorAndIoTests : DriveFixture
    {
        [Fact]
        public void SimulatesInputs()
        {
            Assert.Equal(LogErrorCodes.OK, Core.SimulateDigitalInput(DigitalIn.Din2, true));
            // Din2 lands on bit 3 of register 0x424, so the register holds 8.
            Assert.Equal(1 << 3, Drive[0x424, 0]);
            WaitFor(() => Core.IsDinEnabled(2));
            Assert.Equal(LogErrorCodes.OK, Core.SimulateDigitalInput(DigitalIn.Din2, false));
            Assert.Equal(0, Drive[0x424, 0]);
            // The raw-mask overload writes its mask as given: 0x30 in, 0x30 in the register.
            Assert.Equal(LogErrorCodes.OK, Core.SimulateDigitalInput(0x30u));
            Assert.Equal(0x30, Drive[0x424, 0]);
            Assert.Equal(LogErrorCodes.OK, Core.SimulateAnalogInput(AnalogIn.Ain0, 12.5));
            // A requested 12.5 reaches register 0x425 as 10 * 65536 = 655360.
            Assert.Equal(10 * 65536, Drive[0x425, 0]);
        }

        [Fact]
        public void SubscriptionSendsHistoryUntilUnsubscribed()
        {
            var history = new ConcurrentQueue<SubscriptionDataPoint>();
            Core.DataHistoryChanged += (_, l) => { foreach (var p in l) history.Enqueue(p); };
            // At 10000 counts per ms, 30000 is the 3.0 that the history must contain.
            Drive[0x2D, 0] = 30000;
            Core.Subscribe(new SubscriptionRequest { ComObject = ComObjectType.CURRENTTIME, IntervalInMS = 20, SendHistory = true });
            // WaitFor polls up to 100 times at 50 ms each, so the point must arrive within about 5
            // s.
            WaitFor(() => history.Any(p => p.ComObject == ComObjectType.CURRENTTIME && p.Value == 3.0));
            Core.Unsubscribe(ComObjectType.CURRENTTIME);
            Assert.False(Core.IsSubscribed(ComObjectType.CURRENTTIME));
        }

        [Fact]
        public void ErrorOfTheLastGroupInAMainWordIsReported()
        {
            Drive.RaiseError(32, 2);   // bit 31 of the first main word
            // Matches on the text prefix of group 32 and error 02, as raised above.
            WaitFor(() => Core.CurrentErrorCodes.Any(e => e.StartsWith("32-02")));
        }
    }
}
