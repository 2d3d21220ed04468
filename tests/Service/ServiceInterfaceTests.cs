using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DriveStandIn;
using item.FenriVo.Interop;
using item.FenriVo.Services;
using Ninject;
using Xunit;

namespace item.Tests.Service;

public class ServiceInterfaceTests
{
    private class InlineDispatcher : IGuiDispatcher
    {
        public void BeginInvoke(Action action) => action();
        public void Invoke(Action action) => action();
    }

    internal static IServiceInterface CreateService()
    {
        var kernel = new StandardKernel(new ServiceModule());
        kernel.Bind<IGuiDispatcher>().To<InlineDispatcher>();
        // Each call builds its own kernel, so services from separate calls share no instances held
        // by a kernel.
        return kernel.Get<IServiceInterface>();
    }

    internal static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition() && watch.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(20);
        }

        // Checking once more after the 5 s loop turns a timeout into a failed assertion instead of
        // a silent return.
        Assert.True(condition());
    }

    [Fact]
    public async Task ConnectFillsModelsWritesEditsFollowsDriveAndDisconnects()
    {
        const int DIGINSTART = 1132;
        using var drive = new Drive();
        drive.Start();
        drive[DIGINSTART, 0] = 3;
        var service = CreateService();
        int connected = 0, loaded = 0, disconnected = 0;
        service.Connected += () => connected++;
        service.DataLoaded += () => loaded++;
        service.Disconnected += () => disconnected++;
        var status = service.GetStatusModel();
        var inputs = service.GetDigitalInput();
        // Models exist before connecting and come back as the same instances, so the digital
        // inputs value is one object shared by both models.
        Assert.Same(status, service.GetStatusModel());
        Assert.Same(status.DigitalInputs, inputs.DigitalInputs);

        await service.Connect($"udp://127.0.0.1:{drive.Port}", true);

        Assert.True(service.IsConnected);
        WaitFor(() => loaded > 0 && status.ConnectionStatus.Value == 1);
        Assert.True(connected > 0 && status.HasValidData.Value);
        Assert.NotNull(status.ProductData.Controller);
        WaitFor(() => inputs.Start.Value == 3);

        inputs.Start.Value = 5;
        WaitFor(() => drive[DIGINSTART, 0] == 5);

        drive.Inputs = 0x6;
        WaitFor(() => status.DigitalInputs.Value == 0x6);

        await service.Disconnect();
        Assert.False(service.IsConnected);
        Assert.Equal(1, disconnected);
    }

    [Fact]
    public async Task ConnectWithoutDriveRaisesConnectionFailed()
    {
        var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        socket.Close();
        var service = CreateService();
        int failed = 0;
        service.ConnectionFailed += () => failed++;

        await service.Connect($"udp://127.0.0.1:{port}", true);

        Assert.Equal(1, failed);
        Assert.False(service.IsConnected);
        await service.Disconnect();
    }
}
