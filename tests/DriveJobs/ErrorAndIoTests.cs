using System.Collections.Concurrent;
using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class ErrorAndIoTests : DriveCore
    {
        [Fact]
        public void SimulatesInputs()
        {
            Assert.Equal(LogErrorCodes.OK, core.SimulateDigitalInput(DigitalIn.Din2, true));
            Assert.Equal(1 << 3, drive[0x424, 0]);
            WaitFor(() => core.IsDinEnabled(2));
            Assert.Equal(LogErrorCodes.OK, core.SimulateDigitalInput(DigitalIn.Din2, false));
            Assert.Equal(0, drive[0x424, 0]);
            Assert.Equal(LogErrorCodes.OK, core.SimulateDigitalInput(0x30u));
            Assert.Equal(0x30, drive[0x424, 0]);
            Assert.Equal(LogErrorCodes.OK, core.SimulateAnalogInput(AnalogIn.Ain0, 12.5));
            Assert.Equal(10 * 65536, drive[0x425, 0]);
        }

        [Fact]
        public void SubscriptionSendsHistoryUntilUnsubscribed()
        {
            var history = new ConcurrentQueue<SubscriptionDataPoint>();
            core.DataHistoryChanged += (_, l) => { foreach (var p in l) history.Enqueue(p); };
            drive[0x2D, 0] = 30000;
            core.Subscribe(new SubscriptionRequest { ComObject = ComObjectType.CURRENTTIME, IntervalInMS = 20, SendHistory = true });
            WaitFor(() => history.Any(p => p.ComObject == ComObjectType.CURRENTTIME && p.Value == 3.0));
            core.Unsubscribe(ComObjectType.CURRENTTIME);
            Assert.False(core.IsSubscribed(ComObjectType.CURRENTTIME));
        }
    }
}
