using item.EvsaLin;
using Xunit;

namespace item.Tests.Core;

public class CoreTests
{
    // One offline core for all tests: it never connects, so nothing is sent anywhere.
    static readonly ControllerCore Core = new(ControllerCoreMode.Parametrier_ReadWrite);

    [Theory]
    [InlineData("udp://127.0.0.1:9000", "udp://127.0.0.1:9000")]
    [InlineData("UDP://127.0.0.1", "udp://127.0.0.1:8802")]
    [InlineData("udp://127.0.0.1:9000/x", "udp://127.0.0.1:9000")]
    [InlineData("udp://[::1]:23", "udp://[::1]:23")]
    [InlineData("udp://127.0.0.1:abc", "udp://192.168.0.82:8802")]
    [InlineData("serial://COM3", "serial://COM3")]
    [InlineData("usb://x", "usb://0")]
    [InlineData("lab://127.0.0.1:9000:3:u:p:t", "lab://127.0.0.1:9000:3:u:p:t")]
    [InlineData("lab://127.0.0.1:9000", "lab://127.0.0.1:8802:1:User:Pass:invalid")]
    [InlineData("auto://127.0.0.1:9000|COM2|1", "auto://127.0.0.1:9000|COM2|1")]
    public void ConnectionUrl_Parse(string url, string expected) => Assert.Equal(expected, ConnectionURL.Parse(url).ToString());

    [Fact]
    public void ConnectionUrl_EqualityComparesOnlyFieldsOfTheMethod()
    {
        var a = ConnectionURL.Parse("udp://127.0.0.1:9000");
        var b = new ConnectionURL { IP = "127.0.0.1", Port = 9000, COMPort = "COM9" };
        Assert.True(a == b && a.Equals(b) && a.GetHashCode() == b.GetHashCode());
        Assert.NotEqual(a, ConnectionURL.Parse("serial://COM9"));
    }

    [Theory]
    [InlineData(ComUnitType.SPEED, ComUnitType.SPEEDRPM, 1, 1, 60)]          // 1 mm/s at 1 mm/rev
    [InlineData(ComUnitType.POS, ComUnitType.POS, 10, 2, 10)]
    [InlineData(ComUnitType.PERCENT, ComUnitType.PERCENT, 50, 1, 50)]
    [InlineData(ComUnitType.TIME, ComUnitType.TIME, 500000, 1, 429496.7295)] // saturates at uint max
    [InlineData(ComUnitType.SPEED, ComUnitType.SPEED, 10000, 1, 8333.333)]   // capped speed
    public void ComObjectValue_Convert(ComUnitType from, ComUnitType to, double value, double feed, double expected)
        => Assert.Equal(expected, ComObjectValue.ConvertValue(from, to, value, feed, 1), 3);

    [Theory]
    [InlineData(5000u, 1000u)]
    [InlineData(0u, 1u)]
    [InlineData(500u, 500u)]
    public void ComObjectValue_WriteIsClampedToLimits(uint written, uint expected)
    {
        Core.WriteComObject(ComObjectType.CANANTRIEB, written);
        var value = Core.GetComObject(ComObjectType.CANANTRIEB);
        Assert.Equal((1d, 1000d, expected), (value.MinValue, value.MaxValue, value.GetValue<uint>()));
    }

    [Fact]
    public void ScriptParser_LoadsScriptAndReportsBadLines()
    {
        var errors = Core.LoadScript("GEHE 100 MM 50 MM/S 2000 MM/S2 R\r\nWARTE 3 2 SEKUNDEN\r\nPAUSE 1,5 S\r\n\r\nLOOP:\r\nSETDOUT 2 WAHR\r\ngoto loop\r\nPAUSE X\r\nSIGNAL X 1");
        Assert.Equal("STARTSCRIPT\r\n0 MOVE 100 MM 50 MM/S 2000 MM/S2 PosReplace\r\n1 WAITSIGNAL 3 2000 MS\r\n2 PAUSE 1500 MS\r\n3 LOOP:\r\n4 SETDOUT 2 TRUE\r\n5 GOTO LOOP:\r\n6 PAUSE 1000 MS\r\n7 SIGNAL <0> 0\r\nENDSCRIPT\r\n", Core.GetScript());
        Assert.Equal(new[] { 6, 7 }, errors.Keys.Order());
        Assert.Equal("SIGNAL X 1 -> Error: Parsing ILMUSerial failed", errors[7]);
    }

    [Theory]
    [InlineData(SuccessorMode.None)]
    [InlineData(SuccessorMode.Static)]
    [InlineData(SuccessorMode.Dynamic)]
    public void PositionInfo_SuccessorModeKeepsOtherBits(SuccessorMode mode)
    {
        var keep = PositionControlword.StartPositioningMode1 | PositionControlword.AutoStopOn;
        var p = new PositionInfo { Controlword = keep | PositionControlword.StartWPPositioningMode1 };
        p.SuccessorMode = mode;
        Assert.Equal((mode, keep), (p.SuccessorMode, p.Controlword & keep));
        Assert.Equal(PositioningMode.PosReplace, p.PosMode);
    }

    [Theory]
    [InlineData(PositionControlword.StartWPPositioningMode1 | PositionControlword.StartWPPositioningMode2 | PositionControlword.StartWPPositioningMode3, PositioningMode.WPAppendAfterSet)]
    [InlineData(PositionControlword.StartWPPositioningMode3, PositioningMode.WPIgnore)]
    [InlineData(PositionControlword.StartWPPositioningMode1 | PositionControlword.StartWPPositioningMode3, PositioningMode.WPReplace)]
    [InlineData(PositionControlword.StartWPPositioningMode2 | PositionControlword.StartWPPositioningMode3, PositioningMode.WPAppendAfterWP)]
    [InlineData(PositionControlword.StartPositioningMode2, PositioningMode.WPEndAfterSet)]
    public void PositionInfo_WPModeFromControlword(PositionControlword cw, PositioningMode expected)
        => Assert.Equal(expected, new PositionInfo { Controlword = cw }.WPMode);

    [Fact]
    public void PositionInfo_SuccessorsShareOneWord()
    {
        var p = new PositionInfo { Successor1 = 5, Successor2 = 7, Name = "ABCDEFGHIJKLMNOP" };
        Assert.Equal((0x070005u, 5u, 7u, "ABCDEFGHIJKL"), (p.Successor, p.Successor1, p.Successor2, p.Name));
    }
}
