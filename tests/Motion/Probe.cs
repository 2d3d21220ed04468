using item.EvsaLin;
using Xunit;
using Xunit.Abstractions;
namespace item.Tests.Motion;
public class Probe : IDisposable
{
    readonly DriveFixture f = new();
    readonly ITestOutputHelper o;
    public Probe(ITestOutputHelper o) { this.o = o; }
    public void Dispose() => f.Dispose();
    [Fact]
    public void P()
    {
        var c = f.Core;
        c.LogMessage += (_, m) => { if (m.Exception != null) o.WriteLine(m.Message + " " + m.Exception); };
        o.WriteLine(c.SaveiMSiMDFile("/tmp/mt/v1.xml", 1).ToString());
    }
}
