using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

// A drive stand-in on a free loopback port and a read/write core connected to it; Connect()
// adds a further core (with empty caches) and disconnects the earlier ones, which would move
// the drive's shared pointer registers in the background.
public class DriveFixture : IDisposable
{
    public readonly DriveStandIn.Drive Drive = new();
    public readonly ControllerCore Core;
    readonly List<ControllerCore> cores = new();

    public DriveFixture()
    {
        Drive.Start();
        Core = Connect(Drive);
    }

    public ControllerCore Connect(DriveStandIn.Drive drive = null)
    {
        cores.ForEach(c => c.Disconnect());
        var core = new ControllerCore(ControllerCoreMode.Parametrier_ReadWrite);
        cores.Add(core);
        var started = new ManualResetEventSlim();    // Connect returns before OnStartConnection ends
        core.Connected += _ => started.Set();
        Assert.Equal(LogErrorCodes.OK, core.Connect($"udp://127.0.0.1:{(drive ?? Drive).Port}"));
        Assert.True(started.Wait(5000));
        return core;
    }

    public void Dispose() { cores.ForEach(c => c.Dispose()); Drive.Dispose(); }
}
