using item.EvsaLin;
using Xunit;

namespace item.Tests;

// A drive stand-in on a free loopback port and a read/write core connected to it; before() presets
// the drive and the core ahead of the connection. Connect() adds a further core (with empty caches)
// and disconnects the earlier ones, which would move the drive's shared pointer registers in the
// background.
public class DriveFixture : IDisposable
{
    protected readonly DriveStandIn.Drive Drive = new();
    protected readonly ControllerCore Core = new(ControllerCoreMode.Parametrier_ReadWrite);
    readonly List<ControllerCore> cores = new();

    public DriveFixture(Action<DriveStandIn.Drive, ControllerCore> before = null)
    {
        before?.Invoke(Drive, Core);
        Drive.Start();
        Connect(Drive, Core);
    }

    protected ControllerCore Connect(DriveStandIn.Drive drive = null, ControllerCore core = null)
    {
        cores.ForEach(c => c.Disconnect());
        core ??= new ControllerCore(ControllerCoreMode.Parametrier_ReadWrite);
        cores.Add(core);
        // Connect returns once connected; the start-up reads run on until ControllerChanged.
        var started = new ManualResetEventSlim();
        core.ControllerChanged += (_, _) => started.Set();
        Assert.Equal(LogErrorCodes.OK, core.Connect($"udp://127.0.0.1:{(drive ?? Drive).Port}"));
        Assert.True(started.Wait(10000));
        return core;
    }

    public virtual void Dispose() { cores.ForEach(c => c.Dispose()); Drive.Dispose(); }

    protected static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
        Assert.True(done());
    }
}
