using System.Reflection;
using DriveStandIn;
using item.EvsaLin;
using item.FenriVo.Interop;
using item.FenriVo.Models.CommandLine;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Services;
using Xunit;
using static item.Tests.Service.ServiceInterfaceTests;
using PageMovementStatus = item.FenriVo.Models.InitialOperation.MovementStatus;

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
        // Services are disconnected before the drive is disposed, including services that never
        // connected.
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

        // Before EnableController the jog is refused with ControllerNotEnabled, and
        // ClearanceNeeded fires exactly once.
        Assert.Equal(LogErrorCodes.ControllerNotEnabled, await service.SendMovementCommand(MovementMode.JogForward, sendAlways: true));
        Assert.Equal(1, clearanceNeeded);

        await service.EnableController();
        Assert.Equal(LogErrorCodes.OK, await service.SendMovementCommand(MovementMode.JogForward, sendAlways: true));
        // The wait below reads the model, not the register, so the position is subscribed first.
        service.Subscribe(position, 50, false);
        WaitFor(() => position.Value > 0.2);
        Assert.Equal(LogErrorCodes.OK, await service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true));
        // The register is sampled right after the stop and again 100 ms later. Equal values show
        // the axis stands still rather than still jogging.
        var stopped = _drive[(int)ComObjectType.POSACTUAL, 0];
        Thread.Sleep(100);
        Assert.Equal(stopped, _drive[(int)ComObjectType.POSACTUAL, 0]);
    }

    [Fact]
    public async Task ReferenceDriveMakesReferenceValid()
    {
        _drive[(int)ComObjectType.IOHCONTROLBITS, 0] = 4;
        var service = await Connected();
        var switchPosition = _drive[(int)ComObjectType.HWREFSWITCH, 0];
        var switchType = service.GetReferenceDrive().ReferenceSwitchType;
        WaitFor(() => switchType.Value == 4);
        switchType.Values[3] = true;   // the page's "Opener"
        // Setting the flag at index 3 adds 8 to the register, so 4 becomes 12 and the preset bit
        // is kept.
        WaitFor(() => _drive[(int)ComObjectType.IOHCONTROLBITS, 0] == 12);
        Assert.Equal(switchPosition, _drive[(int)ComObjectType.HWREFSWITCH, 0]);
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
        // The read goes through a second connected service, so the values come from the drive
        // rather than from anything the writing service kept. The whole record must compare equal.
        var read = await (await Connected()).GetPositionData(3);
        Assert.Equal(written, read);
        // A position that was never written reads as null, not as an empty record.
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
        // The model value 3 shows up in the drive register as 1966, and later checks compare
        // against that raw value.
        WaitFor(() => _drive[(int)ComObjectType.REVDISTANCE, 0] == 1966);

        await service.SaveToFile(file);
        // Changing the register and reloading moves the model away from 3, so only the file can
        // bring 3 back.
        _drive[(int)ComObjectType.REVDISTANCE, 0] = 4587;
        await service.LoadFromController();
        Assert.True(revDistance.Value > 6.99);
        loaded = 0;
        // With all three flags set as here, opening the file both refills the model and writes the
        // value back to the drive.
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

        // GetTempFileName leaves an empty file, which is not XML, so FileLoadingError and
        // LoadingEnded each fire once.
        await service.OpenFromFile(file, false, false, true);
        Assert.Equal((1, 1), (failed, ended));

        // A bare root element with a file version is enough to load offline, and DataLoaded then
        // finds a controller in the product data. LoadingEnded fires on success as well as on
        // failure.
        File.WriteAllText(file, "<iMDFile FileVersion=\"2\"/>");
        await service.OpenFromFile(file, false, false, true);

        Assert.NotNull(controller);
        Assert.Equal((1, 2), (failed, ended));
        File.Delete(file);
    }

    [Fact]
    public async Task ErrorBufferHoldsAndDumpsTheErrorTheDriveRaised()
    {
        var service = await Connected();
        var reported = new List<List<string>>();
        service.ErrorsReported += reported.Add;

        _drive.RaiseError(3, 2);

        WaitFor(() => reported.Any(r => r.Count > 0));
        Assert.NotEmpty(service.GetCurrentErrorCodes());
        var buffer = await service.GetErrors();
        Assert.Equal(0x03020000u, buffer.Errors[0].ErrorValue);
        // DumpErrors writes ErrorDumpLog.xml into the working directory. Deleting it first makes
        // the check read this run's dump.
        File.Delete("ErrorDumpLog.xml");
        await service.DumpErrors();
        Assert.Equal("03-02", Assert.Single(ErrorDump.DeserializeFromXML("ErrorDumpLog.xml").Errors).Code);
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

        // With WriteDirectly set, the register already holds 9 when the write returns, and
        // RegisterUpdated echoes the new value.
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

    [Fact]
    public async Task EveryModelValueIsSetAndReadsItsObject()
    {
        var service = CreateService();
        _services.Add(service);
        // Collects every DataObject property of every model that a parameterless Get method in the
        // models namespace returns. Each is named by method and property so a failure message
        // shows which one.
        var values = typeof(IServiceInterface).GetMethods()
            .Where(m => m.Name.StartsWith("Get") && m.GetParameters().Length == 0 && m.ReturnType.Namespace.StartsWith("item.FenriVo.Models"))
            .SelectMany(m => m.ReturnType.GetProperties().Where(p => typeof(DataObject).IsAssignableFrom(p.PropertyType))
                .Select(p => (Name: $"{m.Name}().{p.Name}", Value: (DataObject)p.GetValue(m.Invoke(service, null)))))
            .ToList();
        Assert.Empty(values.Where(v => v.Value == null).Select(v => v.Name));

        // A value shown as another type than its object's must still read the object: the drive holds one.
        using var core = new ControllerCore(ControllerCoreMode.Parametrier_ReadWrite);
        var objects = core.GetComObjectList().ToDictionary(o => o.ID);
        // Keeps values that carry a non-public ObjectId and whose data type (double, int or uint)
        // differs from the object's variable type. Any other DataObject kind maps to the object's
        // own type and so drops out.
        var others = values
            .Select(v => (v.Name, v.Value, Id: v.Value.GetType().GetProperty("ObjectId", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(v.Value)))
            .Where(v => v.Id != null && v.Value switch
            {
                DoubleData => typeof(double), IntData => typeof(int), UIntData => typeof(uint), _ => objects[(ComObjectType)v.Id].VariableType
            } != objects[(ComObjectType)v.Id].VariableType)
            .ToList();
        // Each such object gets the same nonzero raw value, so a conversion that loses the value
        // would read 0.
        others.ForEach(v => _drive[objects[(ComObjectType)v.Id].Index, objects[(ComObjectType)v.Id].SubIndex] = 0x10000000);

        int loaded = 0;
        service.DataLoaded += () => loaded++;
        await service.Connect($"udp://127.0.0.1:{_drive.Port}", true);

        WaitFor(() => loaded > 0);
        // Read at run time through dynamic, each such value must be nonzero once loading has
        // finished.
        Assert.Empty(others.Where(v => (double)((dynamic)v.Value).Value == 0).Select(v => v.Name));
        Assert.All(values.Where(v => v.Value is ProductData), v => Assert.NotNull(((ProductData)v.Value).Controller));
    }

    [Fact]
    public async Task MovementStatusReadsInThePagesNumbering()
    {
        var service = await Connected();
        var status = service.GetStatusModel().MovementStatus;
        var programRunning = service.GetCourseProgram().IsMovingToWaypoint;
        await service.EnableController();

        await service.SendMovementCommand(MovementMode.StartReferencingProcess, 0, 0, 0, true);
        // Status values use the page's own MovementStatus numbering. Referencing ends Finished, a
        // waypoint run reads GeneratorActive, and a normal stop reads Aborted.
        Assert.Equal((int)PageMovementStatus.Finished, status.Value);

        await service.SendMovementCommand(MovementMode.MoveToWaypoint, 0, 0, 0, false);
        Assert.Equal((int)PageMovementStatus.GeneratorActive, status.Value);
        Assert.True(programRunning.Value);

        await service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
        Assert.Equal((int)PageMovementStatus.Aborted, status.Value);
        Assert.False(programRunning.Value);
    }

    [Fact]
    public async Task SaveToSDCardReportsSuccess()
    {
        var service = await Connected();
        var actions = new List<ControllerAction>();
        service.ActionCompleted += e => actions.Add(e.Action);

        await service.SaveToSDCard();

        // The save must be followed by exactly one ActionCompleted, for SaveSDCard.
        Assert.Equal(new[] { ControllerAction.SaveSDCard }, actions);
    }
}
