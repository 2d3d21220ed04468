using DriveStandIn;
using item.EvsaLin;
using item.FenriVo.Interop;
using item.FenriVo.Models.CommandLine;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Services;
using Xunit;
using static item.Tests.Service.ServiceInterfaceTests;

namespace item.Tests.Service;

/// <summary>
/// The service's jobs through the ServiceModule kernel against the drive stand-in.
/// </summary>
public class ServiceJobsTests : IDisposable
{
    private readonly Drive _drive = new();
    private readonly List<IServiceInterface> _services = new();

    public ServiceJobsTests()
    {
        _drive.Start();
    }

    public void Dispose()
    {
        _services.ForEach(s => s.Disconnect().Wait());
        _drive.Dispose();
    }

    private async Task<IServiceInterface> Connected()
    {
        var service = CreateService();
        _services.Add(service);
        await service.Connect($"udp://127.0.0.1:{_drive.Port}", true);
        Assert.True(service.IsConnected);
        return service;
    }

    [Fact]
    public async Task JogNeedsClearanceThenMovesAndStops()
    {
        var service = await Connected();
        int clearanceNeeded = 0;
        service.ClearanceNeeded += () => clearanceNeeded++;
        var position = service.GetTestDrive().CurrentPosition;

        Assert.Equal(LogErrorCodes.ControllerNotEnabled, await service.SendMovementCommand(MovementMode.JogForward, sendAlways: true));
        Assert.Equal(1, clearanceNeeded);

        await service.EnableController();
        Assert.Equal(LogErrorCodes.OK, await service.SendMovementCommand(MovementMode.JogForward, sendAlways: true));
        service.Subscribe(position, 50, false);
        WaitFor(() => position.Value > 0.2);
        Assert.Equal(LogErrorCodes.OK, await service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true));
        var stopped = _drive[(int)ComObjectType.POSACTUAL, 0];
        Thread.Sleep(100);
        Assert.Equal(stopped, _drive[(int)ComObjectType.POSACTUAL, 0]);
    }

    [Fact]
    public async Task ReferenceDriveMakesReferenceValid()
    {
        var service = await Connected();
        await service.EnableController();

        Assert.Equal(LogErrorCodes.OK, await service.SendMovementCommand(MovementMode.StartReferencingProcess, 0, 0, 0, true));

        Assert.NotEqual(0u, (uint)_drive[(int)ComObjectType.STATUSWORD, 0] & Drive.ReferenceIsValid);
    }

    [Fact]
    public async Task PositionWrittenIsReadBackAsPositionData()
    {
        var service = await Connected();
        var changed = new List<PositionInfo>();
        service.PositionChanged += changed.Add;
        var written = new PositionData(3)
        {
            Position = 12.5, Mode = PositionMode.RelativeToLastPosition, DrivingSpeed = 50, Acceleration = 250,
            Deceleration = 500, IndexNext1 = 4, SignalModeStart = SignalMode.Append, SignalModeStop = SignalMode.Ignore,
            IsEndSwitchIgnored = true, HasLimitedTorque = true, MaximumTorque = 1.5
        };

        await service.SetPositionData(written);

        Assert.Contains(changed, p => p.Index == 3);
        var read = await (await Connected()).GetPositionData(3);
        Assert.Equal(written, read);
        Assert.Null(await service.GetPositionData(5));
    }

    [Fact]
    public async Task FileSavedIsOpenedAgainIntoTheModels()
    {
        var service = await Connected();
        var file = Path.GetTempFileName();
        int loaded = 0;
        service.DataLoaded += () => loaded++;
        var revDistance = service.GetTestDrive().RevDistance;
        revDistance.Value = 3;
        WaitFor(() => _drive[(int)ComObjectType.REVDISTANCE, 0] == 1966);

        await service.SaveToFile(file);
        _drive[(int)ComObjectType.REVDISTANCE, 0] = 4587;
        await service.LoadFromController();
        Assert.True(revDistance.Value > 6.99);
        loaded = 0;
        await service.OpenFromFile(file, true, true, true);

        Assert.True(loaded > 0);
        WaitFor(() => Math.Abs(revDistance.Value - 3) < 0.001 && _drive[(int)ComObjectType.REVDISTANCE, 0] == 1966);
        File.Delete(file);
    }

    [Fact]
    public async Task FileOpenedOfflineLoadsWithControllerAndFileNotXmlReportsError()
    {
        var service = CreateService();
        _services.Add(service);
        var file = Path.GetTempFileName();
        int failed = 0, ended = 0;
        object controller = null;
        service.FileLoadingError += () => failed++;
        service.LoadingEnded += () => ended++;
        service.DataLoaded += () => controller = service.GetStatusModel().ProductData.Controller;

        await service.OpenFromFile(file, false, false, true);
        Assert.Equal((1, 1), (failed, ended));

        File.WriteAllText(file, "<iMDFile FileVersion=\"2\"/>");
        await service.OpenFromFile(file, false, false, true);

        Assert.NotNull(controller);
        Assert.Equal((1, 2), (failed, ended));
        File.Delete(file);
    }

    [Fact]
    public async Task ErrorBufferHoldsTheErrorTheDriveRaised()
    {
        var service = await Connected();
        var reported = new List<List<string>>();
        service.ErrorsReported += reported.Add;

        _drive.RaiseError(3, 2);

        WaitFor(() => reported.Any(r => r.Count > 0));
        Assert.NotEmpty(service.GetCurrentErrorCodes());
        var buffer = await service.GetErrors();
        Assert.Equal(0x03020000u, buffer.Errors[0].ErrorValue);
        await service.ClearAllErrors();
        Assert.Equal(0, _drive[0x25C, 0]);
    }

    [Fact]
    public async Task CommandLineReadsAndWritesARegister()
    {
        var service = await Connected();
        var updates = new List<RegisterChangedInfo>();
        service.RegisterUpdated += updates.Add;
        _drive[(int)ComObjectType.DIGINSTART, 0] = 7;

        var result = await service.ReadVariableObject((short)ComObjectType.DIGINSTART, 0);
        Assert.Equal(ComObjectType.DIGINSTART, result.ObjectId);
        Assert.Equal(7, result.ValueInt);

        await service.WriteVariableObject(new CommandLineInput
        {
            Index = (short)ComObjectType.DIGINSTART, Size = CommandLineObject.DataSize.DWord, Value = 9, WriteDirectly = true
        });
        Assert.Equal(9, _drive[(int)ComObjectType.DIGINSTART, 0]);
        Assert.Contains(updates, u => u.Index == (int)ComObjectType.DIGINSTART && u.Data.ValueInt == 9);
    }

    [Fact]
    public async Task FirmwareFileIsSent()
    {
        var service = await Connected();
        var file = Path.GetTempFileName();
        File.WriteAllLines(file, new[] { "S00600004844521B", "S1130000000102030405060708090A0B0C0D0E0F74", "S9030000FC" });

        Assert.Equal(0, await service.StartFirmwareUpdate(file));

        Assert.Equal(2, _drive.FirmwareRecords);
        File.Delete(file);
    }

    [Fact]
    public async Task OscilloscopeSamplesItsChannels()
    {
        var service = await Connected();
        var oscilloscope = service.GetOscilloscope();
        _drive.Inputs = 0x6;
        _drive[(int)ComObjectType.AIN0ACTUALVALUE, 0] = 1000;

        service.Subscribe(oscilloscope.DigitalInputs, 50, true);
        Assert.Equal(0x6u, await service.GetUintValueForOscilloscope(oscilloscope.DigitalInputs));
        Assert.NotEqual(0, await service.GetDoubleValueForOscilloscope(oscilloscope.AnalogIn0));
        service.Unsubscribe(oscilloscope.DigitalInputs);
    }
}
