using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveConnection
{
    // Runs alone: the 500 ms answer timeouts and the unframed LAB stream fail under the load of parallel classes.
    [CollectionDefinition(nameof(ConnectionTests), DisableParallelization = true)]
    public class ConnectionCollection { }

    // ControllerCore connection jobs against the drive stand-in on a free loopback port.
    [Collection(nameof(ConnectionTests))]
    public class ConnectionTests : IDisposable
    {
        private readonly DriveStandIn.Drive drive = new DriveStandIn.Drive();
        private readonly ControllerCore core = new ControllerCore();
        /// <summary>
        /// Starts at zero, so Wait blocks until a Connected event releases it. Each release is used
        /// up by one successful Wait.
        /// </summary>
        private readonly SemaphoreSlim connected = new SemaphoreSlim(0);

        public ConnectionTests()
        {
            drive.Start();
            // Subscribed before any test calls Connect, so no Connected event is missed.
            core.Connected += _ => connected.Release();
        }

        public void Dispose() { core.Dispose(); drive.Dispose(); }

        [Fact]
        public void ConnectByUrlReadsIdentificationAndDisconnects()
        {
            int changed = 0, disconnected = 0;
            // Counts every status change during connect and disconnect, so the check below only
            // needs at least one.
            core.ConnectStatusChanged += _ => changed++;
            core.Disconnected += _ => disconnected++;
            Assert.Equal(LogErrorCodes.OK, core.Connect($"udp://127.0.0.1:{drive.Port}"));
            Assert.True(connected.Wait(5000));
            Assert.True(changed > 0);
            Assert.Equal((drive.Serial, drive.Type, drive.Version), (core.SerialNumber, core.ControllerType, core.ControllerSoftwareVersion));
            Assert.Equal(LogErrorCodes.OK, core.Disconnect());
            Assert.False(core.IsConnected);
            // A single Disconnect call must raise Disconnected exactly once.
            Assert.Equal(1, disconnected);
        }

        [Fact]
        public void ReconnectsAfterDriveReset()
        {
            Assert.Equal(LogErrorCodes.OK, core.Connect(ComDeviceType.UDP, "127.0.0.1", drive.Port));
            Assert.True(connected.Wait(5000));
            Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.DeviceReset));
            Assert.True(core.IsConnected && connected.Wait(0));
        }

        [Fact]
        public void ConnectAgainWithUnchangedSettingsKeepsTheLink()
        {
            Assert.Equal(LogErrorCodes.OK, core.Connect(ComDeviceType.UDP, "127.0.0.1", drive.Port));
            Assert.True(connected.Wait(5000));
            bool dropped = false;
            // Attached after the first link is up, so it sees only changes caused by the repeated
            // Connect. Any status other than CONNECTED sets the flag.
            core.ConnectStatusChanged += c => dropped |= c.ComStatus != ComStatus.CONNECTED;
            Assert.Equal(LogErrorCodes.OK, core.Connect(ComDeviceType.UDP, "127.0.0.1", drive.Port));
            Assert.False(dropped);
        }

        [Fact]
        public void AutoFallsThroughUsbAndSerialToUdp()
        {
            Assert.Equal(LogErrorCodes.OK, core.Connect(ComDeviceType.AUTO, "127.0.0.1", drive.Port));
            Assert.Equal(ComDeviceType.UDP, core.ConnectInfo.ConnectMethod);
        }

        [Fact]
        public void UnsupportedControllerTypeGoesOffline()
        {
            int refused = 0;
            core.ControllerNotSupported += _ => refused++;
            // Set before Connect, so the drive reports this type during the connection reads.
            drive.Type = "9999";
            Assert.Equal(LogErrorCodes.ConnectionAttemptFailed, core.Connect($"udp://127.0.0.1:{drive.Port}"));
            Assert.Equal(1, refused);
        }

        [Fact]
        public void CanWriteOverUdpIsAcknowledged()
        {
            Assert.Equal(LogErrorCodes.OK, core.Connect($"udp://127.0.0.1:{drive.Port}"));
            Assert.Equal(LogErrorCodes.OK, core.WriteComObject(0x6040, 0, 2, 15));
            // The value 15 written above must read back unchanged.
            Assert.Equal(15, core.GetComObjectValue(0x6040, 0));
        }

        [Fact]
        public void DetectionFindsTheDriveOnLoopbackOnly()
        {
            var ip = new List<string> { "127.0.0.1" };
            var ports = new List<int> { drive.Port };
            // Detection keys are "UDP" followed by the serial number.
            Assert.Contains("UDP" + drive.Serial, core.DetectILMUHardware(ip, ports).Keys);
            Assert.Equal(drive.Serial.ToString(), core.FindILMUHardware(ip, ports, drive.Serial)?.Serial);
            Assert.True(core.ExistsSerialAtURL($"udp://127.0.0.1:{drive.Port}", drive.Serial));
            Assert.False(core.ExistsSerialAtURL($"udp://127.0.0.1:{drive.Port}", drive.Serial + 1));
        }

        [Theory]
        [InlineData("lab", LogErrorCodes.OK)]
        [InlineData("wrong", LogErrorCodes.ConnectionAttemptFailed)]
        public void ConnectRemoteLogsInOverTcp(string password, LogErrorCodes expected)
        {
            Assert.Equal(expected, core.ConnectRemote("127.0.0.1", drive.LabPort, drive.LabAxis, drive.LabUser, password, drive.LabToken));
            // The controller type is compared only after a successful login.
            if (expected == LogErrorCodes.OK) Assert.Equal(drive.Type, core.ControllerType);
        }
    }
}
