/*
 * Runs motion scripts through the controller core from DriveFixture against its drive and checks
 * what they did. The constructor collects every script output message under a lock, because
 * messages arrive on the script thread while the test thread polls. The line COMPLETED marks the
 * end of a run. Each test loads CRLF-separated lines, expects LoadScript to return no errors,
 * starts the script, then checks position, the output register or the signals raised.
 */
using item.EvsaLin;
using item.EvsaLin.ScriptEngine;
using Xunit;

namespace item.Tests.Motion;

public class ScriptTests : DriveFixture
{
    readonly List<string> log = new();

    public ScriptTests() => Core.LogScriptOutput += (_, e) => { lock (log) log.Add(e.Message); };

    bool Completed() { lock (log) return log.Contains("COMPLETED"); }
    double Pos => Core.GetComObjectValue<double>(ComObjectType.POSACTUAL);

    [Fact]
    public void ScriptOfDriveCommandsRuns()
    {
        var signals = new List<ScriptSignal>();
        Core.ScriptSignal += (_, s) => signals.Add(s);
        Assert.Empty(Core.LoadScript("ENABLE\r\nREF\r\nPAUSE 0,5 S\r\nMOVE 2 MM 100 MM/S 1000 MM/S2\r\nSETDOUT 2 TRUE\r\nSIGNAL 7 5"));
        Assert.True(Core.StartScript());
        Assert.True(SpinWait.SpinUntil(Completed, 5000));
        Assert.Equal(2, Pos, 2);
        Assert.Equal(4, Drive[0x438, 0] & 4);    // DIGITALOUTPUTS bit 2
        // The drive's serial becomes the signal source, and SIGNAL 7 5 yields destination 7 and
        // value 5.
        Assert.Equal((Drive.Serial, 7u, 5), (signals[0].Source, signals[0].Destination, (int)signals[0].Value));
        // Only the COMPLETED line was logged, so no command reported an error.
        Assert.Single(log);
    }

    [Fact]
    public void FailedCommandIsReportedAndTheScriptRunsOn()
    {
        Assert.Empty(Core.LoadScript("MOVE 2 MM 100 MM/S 1000 MM/S2"));
        Assert.True(Core.StartScript());
        Assert.True(SpinWait.SpinUntil(Completed, 5000));
        // Without ENABLE and REF the move fails. The error names the zero-based line and the
        // command as expanded, and COMPLETED still follows.
        Assert.Equal("Script Error Line 0: 'MOVE 2 MM 100 MM/S 1000 MM/S2 PosAppend' returned: NoReferencePosition", log[0]);
        Assert.Equal(0, Pos, 2);
    }

    // Unit words without their number leave speed, acceleration and successors at their defaults.
    [Fact]
    public void MissingNumbersKeepTheirDefaults()
    {
        Assert.Empty(Core.LoadScript("MOVE 2 MM MM/S\r\nSETWP 3 5 MM MM/S MM/S2\r\nSETWP 4 5 MM 50 MM/S 200 MM/S2 A S1:"));
        Assert.True(Core.StartScript());
        Assert.True(SpinWait.SpinUntil(Completed, 5000));
        Assert.Equal("Script Error Line 0: 'MOVE 2 MM 100 MM/S 3000 MM/S2 PosAppend' returned: NoReferencePosition", log[0]);
        var p = Core.ReadPosition(3);
        Assert.Equal((100, 3000), (Math.Round(p.Speed), Math.Round(p.Accel)));
        Assert.Equal(SuccessorMode.None, Core.ReadPosition(4).SuccessorMode);
    }

    [Fact]
    public void StopEndsTheScriptDuringAPause()
    {
        Thread script = null;
        Core.ScriptSignal += (_, _) => script = Thread.CurrentThread;
        Assert.Empty(Core.LoadScript("SIGNAL 1 1\r\nPAUSE 1 MIN\r\nSETDOUT 2 TRUE"));
        Assert.True(Core.StartScript());
        Assert.True(SpinWait.SpinUntil(() => script != null, 5000));
        // StopScript has ended the script thread by the time it returns, even during the
        // minute-long pause, so SETDOUT never runs.
        Core.StopScript();
        Assert.False(script.IsAlive);
        Assert.Equal(0, Drive[0x438, 0] & 4);
    }
}
