using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    // Drive stand-in on a free loopback port and a core in Parametrier_ReadWrite connected to it.
    // One collection: the core's translation engine is process-wide.
    [Collection("DriveJobs")]
    public class DriveCore : IDisposable
    {
        protected readonly DriveStandIn.Drive drive = new DriveStandIn.Drive();
        protected readonly ControllerCore core;

        public DriveCore(Action<DriveStandIn.Drive, ControllerCore> before = null)
        {
            core = new ControllerCore(ControllerCoreMode.Parametrier_ReadWrite);
            before?.Invoke(drive, core);
            drive.Start();
            // Connect returns once connected; the start-up reads run on until ControllerChanged.
            var started = new ManualResetEventSlim();
            core.ControllerChanged += (_, _) => started.Set();
            Assert.Equal(LogErrorCodes.OK, core.Connect($"udp://127.0.0.1:{drive.Port}"));
            Assert.True(started.Wait(10000));
        }

        public void Dispose() { core.Dispose(); drive.Dispose(); }

        protected static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }
    }
}
