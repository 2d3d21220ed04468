// Stand-in for the drive controller (ILMU), a device these machines lack. It answers the text
// protocol the controller core writes and parses (item.EvsaLin/src/EvsaLin: ParametrierConnection.cs,
// UDPCOM.cs, UDPRemoteCom.cs) on UDP 127.0.0.1, and for ILMU LAB on TCP 127.0.0.1 with the
// login and the Encryptor. Every value it answers is what was written or what its state
// computed: a register store with a saved copy, a limits table, error words, I/O, a status
// word and a small timer-driven movement model, and the firmware download steps.
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using item.Shared;

namespace DriveStandIn
{
    public class Drive : IDisposable
    {
        public const string DefaultType = "2045";

        // Register numbers (index) from ComObjectType and AddComObjects (ControllerCore.ComObjectTable.cs).
        const int STATUSWORD = 0x0F, REGLERFREIGABE = 0x10, DREHZAHLSOLLWERT = 0x152, SPEEDACTUAL = 0x179,
            POSACTUAL = 0x1AB, BETRIEBSART = 0x234, CLEARERRORS = 0x252, ERRORS_MAIN_1_32 = 0x25C,
            ERRORINDEX = 0x270, ERRORBUFFER_NR = 0x271, ERRORBUFFER_TIME = 0x273, ERRORS_SUB_ERROR_INDEX = 0x274,
            ERRORS_SUB_ERROR_0_9 = 0x275, BETRIEBSDAUER = 0x2C0, AUTOPARAM = 0x2C8, SERIALNUMBER = 0x2D8,
            SIMULATEDDIN = 0x424, DIGITALOUTPUTS = 0x438, DIGITALOUTFUNCTIONS = 0x444, DIGITALINPUTS = 0x44C,
            ACTIVEWAYPOINT = 0x540, POSITIONPOINTER = 0x555, POSITIONENDH = 0x594, POSITIONENDL = 0x595,
            POSITIONSPEED = 0x596, REVDISTANCE = 0x560, SDCARDCOMMAND = 0x6F0, IDENTCONTROL = 0x7E0, IDENTMOKSTATUS = 0x7E2,
            OFFSETREFPOSH = 0x19D, REFERENZMETHODE = 0x23E;

        // Status word bits, as ControllerCore.DeviceCommands/.MovementCommands/.ComponentsAndMovement/.Messfahrt test them.
        public const uint Betriebsbereit = 0x1, EndstufeAktiv = 0x2, ReferenceFahrtAktiv = 0x800, Reglerfreigabe = 0x1000,
            ReversierenAktiv = 0x8000, IstPositionErreicht = 0x10000, ReferenceIsValid = 0x40000;

        // BetriebsArt.Positioning / ControlledByRPM; SDCardCommand SAVE_TO_SD / LOAD_FROM_SD.
        const int Positioning = 0x10, ControlledByRPM = 0x08, SaveToSD = 1, LoadFromSD = 2;

        // Set 257 holds the jog speed (SetDefaultTippSpeed, ControllerCore.ComponentsAndMovement.cs).
        const int JogSet = 257;

        // Speeds are in the SPEED unit of SPEEDACTUAL (rpm * 4096); positions in revolutions.
        const double SpeedUnit = 245760.0;

        // Array objects and the pointer register that selects their entry (the PointerID column).
        static readonly Dictionary<int, int> ArrayPointer = new()
        {
            [0xC4] = 0xC2, [0xC5] = 0xC2, [0xC6] = 0xC3, [0xC7] = 0xC3, [0x269] = 0x268, [0x26B] = 0x26A,
            [0x271] = ERRORINDEX, [0x272] = ERRORINDEX, [0x273] = ERRORINDEX, [0x276] = ERRORINDEX,
            [ERRORS_SUB_ERROR_0_9] = ERRORS_SUB_ERROR_INDEX, [0x389] = 0x388, [0x38B] = 0x38A,
            [0x4A1] = 0x4A0, [0x4A2] = 0x4A0, [0x4A5] = 0x4A4, [0x4A6] = 0x4A4, [0x5DF] = 0x5DE,
        };

        static readonly HashSet<int> ReadOnly = new() { STATUSWORD, SPEEDACTUAL, POSACTUAL, ERRORS_MAIN_1_32, ERRORS_MAIN_1_32 + 1,
            ERRORS_MAIN_1_32 + 2, ERRORBUFFER_NR, ERRORBUFFER_TIME, ERRORS_SUB_ERROR_0_9, BETRIEBSDAUER, SERIALNUMBER,
            DIGITALINPUTS, ACTIVEWAYPOINT, IDENTMOKSTATUS };

        enum Motion { None, Positioning, Jog, Homing, Reversing, Timed }

        // TYP? answers 4 characters, HWCFG? 8 and VERSSOFT? 9, as ParametrierConnection checks them.
        public string Type, HwConfig = "00000001", Version = "3.5.01.00";
        public uint Serial = 1001;
        public int LabAxis = 1;
        public string LabUser = "lab", LabPassword = "lab", LabToken = "token";
        /// <summary>Wired digital inputs (bit n+1 = DIN n, as DIGITALINPUTS reports them).</summary>
        public uint Inputs;
        /// <summary>Profibus telegrams (hex) of the bus master; empty: the drive echoes the query.</summary>
        public string SendTelegram = "", ReadTelegram = "";
        public double JogSpeed = 1.0;   // revolutions per second, for sets without a speed and for homing
        /// <summary>Revolutions between the two ends of the axis; the axis starts in the middle.</summary>
        public double Stroke = 0.3;
        public int Port { get; private set; }
        public int LabPort { get; private set; }
        public int FirmwareRecords { get; private set; }

        // Factory state: POSNUMERATOR/POSDIVISOR = 1/100 (feed constant 100), as the core defaults them.
        static readonly Dictionary<(int, int, int), int> Factory = new() { [(0x33A, 0, 0)] = 1, [(0x33B, 0, 0)] = 100 };

        readonly object gate = new();
        readonly Stopwatch clock = Stopwatch.StartNew();
        Dictionary<(int, int, int), int> ram = new(Factory), flash = new(Factory), sd;
        readonly Dictionary<(int, int), int> canDigits = new();
        readonly Dictionary<(int, int), (int Min, int Max)> limits = new();
        readonly Dictionary<int, int> activeErrors = new();
        readonly List<(uint Code, uint Time)> errorHistory = new();

        bool powerStage, referenced, firmwareStarted;
        Motion motion;
        double position, speed, target, reversingStart, lastTick, timedEnd, flashEnd, origin;   // origin: the axis place of position 0
        int activeSet, identStatus, identDone;

        UdpClient udp;
        TcpListener lab;
        Timer timer;

        public Drive(string type = DefaultType) { Type = type; }

        public void Start(int port = 0, int labPort = 0)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            lab = new TcpListener(IPAddress.Loopback, labPort);
            lab.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            lab.Start();
            LabPort = ((IPEndPoint)lab.LocalEndpoint).Port;
            lastTick = Now;
            origin = Stroke / 2;
            timer = new Timer(_ => Tick(), null, 10, 10);
            new Thread(ServeUdp) { IsBackground = true }.Start(udp);
            new Thread(ServeLab) { IsBackground = true }.Start(lab);
        }

        public void Stop()
        {
            timer?.Dispose();
            udp?.Close();
            lab?.Stop();
        }

        public void Dispose() => Stop();

        /// <summary>A register as the core reads it ('R'); the setter presets a stored value.</summary>
        public int this[int index, int sub]
        {
            get { lock (gate) return Read(index, sub); }
            set { lock (gate) ram[Key(index, sub)] = value; }
        }

        /// <summary>Limits answered to 'N'/'X' reads; writes outside them are refused.</summary>
        public void SetLimits(int index, int sub, int min, int max) { lock (gate) limits[(index, sub)] = (min, max); }

        /// <summary>Raises error bit (0..9) of error group (1..96), as the drive does on a fault.</summary>
        public void RaiseError(int group, int bit)
        {
            lock (gate)
            {
                activeErrors[group] = activeErrors.GetValueOrDefault(group) | (1 << bit);
                errorHistory.Insert(0, ((uint)group << 24 | (uint)bit << 16, (uint)(Now / 1000)));
                Disable();
            }
        }

        double Now => clock.Elapsed.TotalMilliseconds;

        void ServeUdp(object state)
        {
            var socket = (UdpClient)state;
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    string reply = Message(Encoding.ASCII.GetString(socket.Receive(ref from)));
                    if (reply != null) socket.Send(Encoding.ASCII.GetBytes(reply), reply.Length, from);
                }
                catch (ObjectDisposedException) { return; }
                catch (Exception) { }
            }
        }

        void ServeLab(object state)
        {
            var listener = (TcpListener)state;
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => ServeLabClient(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        // One read is one message (UDPRemoteCom has no framing): the plain login first, then every
        // message in both directions through the Encryptor with the token.
        void ServeLabClient(TcpClient client)
        {
            using (client)
            {
                client.NoDelay = true;
                var stream = client.GetStream();
                var buffer = new byte[4096];
                var key = Encoding.ASCII.GetBytes(LabToken);
                bool loggedIn = false;
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var data = buffer.AsSpan(0, n).ToArray();
                        if (!loggedIn)
                        {
                            loggedIn = Encoding.ASCII.GetString(data) == $"!LOGIN {LabAxis}:{LabUser}:{LabPassword}";
                            stream.Write(Encoding.ASCII.GetBytes(loggedIn ? "!CRYPT" : "!DENIED"));
                            if (!loggedIn) return;
                            continue;
                        }
                        string reply = Message(Encoding.ASCII.GetString(Encryptor.DeobfuscateDataStream(data, key)));
                        if (reply != null) stream.Write(Encryptor.ObfuscateDataStream(Encoding.ASCII.GetBytes(reply), key));
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>One datagram: the 20-character header is echoed before the answer; a shorter
        /// datagram (the raw BOOT? of the detection) is answered without one.</summary>
        string Message(string datagram)
        {
            if (datagram.Length < 20) return Command(datagram);
            string answer = Command(datagram.Substring(20));
            return answer == null ? null : datagram.Substring(0, 20) + answer;
        }

        string Command(string request)
        {
            string cmd = request.TrimEnd('\r');
            lock (gate)
            {
                Tick();     // the movement model also advances on every message, so a late timer does not stall it
                switch (cmd)
                {
                    case "BOOT?": return "APPLICATION\r";
                    case "TYP?": return $"TYP:{Type}\r";
                    case "HWCFG?": return $"HWCFG:{HwConfig}\r";
                    case "VERSSOFT?": return $"VERSSOFT:{Version}\r";
                    case "SAVE!": flash = new(ram); return "DONE.\r";
                    case "RESET!": Restart(); return null;
                    case "INIT!": flash = new(Factory); canDigits.Clear(); Restart(); return null;
                    case "DS:4:01": return SendTelegram == "" ? request : $"DS:4:01:{SendTelegram}\r";
                    case "DR:4:01": return ReadTelegram == "" ? request : $"DR:4:01:{ReadTelegram}\r";
                    case "FWDC": firmwareStarted = false; FirmwareRecords = 0; return "OK!\r";
                    case "FWDE":
                        if (!firmwareStarted) return "FWDERR:00002\r";
                        firmwareStarted = false; flashEnd = Now + 1200; return "OK_WAIT_FLASH!\r";
                    case "FWD_GET_STATUS": return $"FWD_GET_STATUS:0000{(Now < flashEnd ? 1 : 0):X4}\r";
                }
                if (cmd.StartsWith("BAUD")) return "OK!\r";
                if (cmd.StartsWith("FWDS:"))
                {
                    firmwareStarted = ValidRecord(cmd.Substring(5));
                    FirmwareRecords = 0;
                    return firmwareStarted ? "OK!\r" : "FWDERR:00001\r";
                }
                if (cmd.StartsWith("FWDT:") && cmd.Length > 9)
                {
                    string record = cmd.Substring(9);
                    if (!firmwareStarted || Hex(cmd.Substring(5, 4)) != record.Length || !ValidRecord(record)) return "FWDERR:00001\r";
                    FirmwareRecords++;
                    return "OK!\r";
                }
                if (cmd.StartsWith("?")) return CanRead(cmd);
                if (cmd.StartsWith("=")) return CanWrite(cmd) ? request : null;
                if (cmd.Length > 3 && cmd[0] == 'O' && cmd[2] == ':') return ObjectCommand(cmd);
                return null;
            }
        }

        // KO commands: O<spec>:NNNN or O<spec>:<sub dec>:NNNN, OW:[<sub>:]NNNN:VVVVVVVV.
        string ObjectCommand(string cmd)
        {
            var p = cmd.Split(':');
            char spec = cmd[1];
            int valueParts = spec == 'W' ? 1 : 0;
            int sub = p.Length == 3 + valueParts ? int.Parse(p[1]) : 0;
            int index = Hex(p[p.Length - 1 - valueParts]);
            string answer(int v) => $"{index:X4}:{v:X8}\r";
            switch (spec)
            {
                case 'W': return Write(index, sub, Hex(p[p.Length - 1]));
                case 'N': return limits.TryGetValue((index, sub), out var n) ? answer(n.Min) : Error(0x20000);
                case 'X': return limits.TryGetValue((index, sub), out var x) ? answer(x.Max) : Error(0x30000);
                default: return answer(Read(index, sub));
            }
        }

        static string Error(int code) => $"ER:{code:X8}\r";

        string Write(int index, int sub, int value)
        {
            if (ReadOnly.Contains(index)) return Error(0x50000);
            if (limits.TryGetValue((index, sub), out var l))
            {
                if (value < l.Min) return Error(2);
                if (value > l.Max) return Error(3);
            }
            ram[Key(index, sub)] = value;
            switch (index)
            {
                case REGLERFREIGABE: ControlWord(value); break;
                case CLEARERRORS: activeErrors.Clear(); break;
                case IDENTCONTROL: StartTimed(value == 16, 0x01, 0x02); break;
                case AUTOPARAM: StartTimed(value != 0, 0, 0); break;
                case SDCARDCOMMAND:
                    if (value == SaveToSD) sd = new(ram);
                    else if (value == LoadFromSD && sd != null) { flash = new(sd); Restart(); }
                    else if (value == LoadFromSD) return Error(8);
                    break;
            }
            return "OK!\r";
        }

        // Array objects are stored per entry of their pointer register; the position table
        // 0x590..0x5AA goes through POSITIONPOINTER.
        static int Pointer(int index) =>
            ArrayPointer.TryGetValue(index, out int p) ? p : index >= 0x590 && index <= 0x5AA ? POSITIONPOINTER : 0;

        // Profibus telegram slots (subindex 4) go through the telegram pointers: receive
        // 0x11..0x1A by 0x380, send 0x21..0x2A by 0x381.
        static int SlotPointer(int index, int sub) =>
            sub != 4 ? 0 : index >= 0x11 && index <= 0x1A ? 0x380 : index >= 0x21 && index <= 0x2A ? 0x381 : 0;

        (int, int, int) Key(int index, int sub)
        {
            int p = SlotPointer(index, sub) != 0 ? SlotPointer(index, sub) : Pointer(index);
            return (index, sub, p != 0 ? Stored(p, 0) : 0);
        }

        int Stored(int index, int sub) => ram.GetValueOrDefault(Key(index, sub));

        int Read(int index, int sub)
        {
            int ptr = Pointer(index) != 0 ? Stored(Pointer(index), 0) : 0;
            switch (index)
            {
                case STATUSWORD: return (int)Status();
                case POSACTUAL: return (int)Math.Round(position * 65536);
                case SPEEDACTUAL: return (int)Math.Round(speed * SpeedUnit);
                case >= ERRORS_MAIN_1_32 and <= ERRORS_MAIN_1_32 + 2:
                    int word = 0;
                    foreach (var e in activeErrors)
                        if (e.Value != 0 && (e.Key - 1) / 32 == index - ERRORS_MAIN_1_32) word |= 1 << ((e.Key - 1) % 32);
                    return word;
                case ERRORS_SUB_ERROR_0_9: return activeErrors.GetValueOrDefault(ptr);
                case ERRORBUFFER_NR: return ptr >= 0 && ptr < errorHistory.Count ? (int)errorHistory[ptr].Code : 0;
                case ERRORBUFFER_TIME: return ptr >= 0 && ptr < errorHistory.Count ? (int)errorHistory[ptr].Time : 0;
                case BETRIEBSDAUER: return (int)(Now / 1000);
                case SERIALNUMBER: return (int)Serial;
                case DIGITALINPUTS: return (int)Inputs | Stored(SIMULATEDDIN, 0);
                case DIGITALOUTPUTS:
                    int outputs = Stored(DIGITALOUTPUTS, 0);
                    for (int k = 0; k < 20; k++)
                        if (((Stored(DIGITALOUTFUNCTIONS + k / 4, 0) >> (k % 4 * 8)) & 0xFF) == 12) outputs |= 1 << k;
                    return outputs;
                case ACTIVEWAYPOINT: return activeSet;
                case IDENTMOKSTATUS: return identStatus;
                default: return Stored(index, sub);
            }
        }

        uint Status()
        {
            uint s = activeErrors.Values.Any(v => v != 0) ? 0 : Betriebsbereit;
            if (powerStage) s |= Reglerfreigabe | EndstufeAktiv;
            if (powerStage && motion == Motion.None) s |= IstPositionErreicht;
            if (motion == Motion.Homing) s |= ReferenceFahrtAktiv;
            if (motion == Motion.Reversing) s |= ReversierenAktiv;
            if (referenced) s |= ReferenceIsValid;
            return s;
        }

        // The command word REGLERFREIGABE: low 16 bits the command, the high 16 bits the set.
        void ControlWord(int value)
        {
            int command = value & 0xFFFF;
            bool positioning = powerStage && Stored(BETRIEBSART, 0) == Positioning;
            switch (command)
            {
                case 0: case 2: Disable(); break;
                case 1: powerStage = activeErrors.Values.All(v => v == 0); break;
                case 33 when positioning:
                    activeSet = value >> 16;
                    target = ((long)Entry(POSITIONENDH, activeSet) << 32 | (uint)Entry(POSITIONENDL, activeSet)) / 4294967296.0;
                    speed = SetSpeed(activeSet);
                    motion = Motion.Positioning;
                    break;
                // Homing runs to the negative (methods 17, -17) or positive end (18, -18), or stays
                // (other methods); the place found becomes the position OFFSETREFPOSH.
                case 34 when positioning:
                    int method = Math.Abs(Stored(REFERENZMETHODE, 0));
                    target = method == 17 ? -origin : method == 18 ? Stroke - origin : position;
                    motion = Motion.Homing; timedEnd = Now + 200; speed = 0; break;
                case 35 when positioning && referenced:
                    reversingStart = position;
                    target = position + Stored(REVDISTANCE, 0) / 65536.0;
                    speed = SetSpeed(JogSet);
                    motion = Motion.Reversing;
                    break;
                case 36: case 37: case 38: Halt(); break;
                case 39 when positioning: motion = Motion.Jog; speed = SetSpeed(JogSet); break;
                case 40 when positioning: motion = Motion.Jog; speed = -SetSpeed(JogSet); break;
            }
        }

        int Entry(int index, int set) => ram.GetValueOrDefault((index, 0, set));

        // A set without a speed moves at JogSpeed.
        double SetSpeed(int set) => Entry(POSITIONSPEED, set) > 0 ? Entry(POSITIONSPEED, set) / SpeedUnit : JogSpeed;

        // Identification (IDENTCONTROL 16) and auto parametrisation (AUTOPARAM 1/2) run the power
        // stage for a moment on their own.
        void StartTimed(bool start, int runningStatus, int doneStatus)
        {
            if (!start) { identStatus = 0; Disable(); return; }
            identStatus = runningStatus;
            identDone = doneStatus;
            powerStage = true;
            motion = Motion.Timed;
            timedEnd = Now + 500;
        }

        void Halt()
        {
            if (motion == Motion.Homing) referenced = false;
            motion = Motion.None;
            speed = 0;
        }

        void Disable()
        {
            Halt();
            powerStage = false;
        }

        void Restart()
        {
            ram = new(flash);
            activeErrors.Clear();
            referenced = false;
            identStatus = activeSet = 0;
            Disable();
        }

        void Tick()
        {
            lock (gate)
            {
                double now = Now, dt = (now - lastTick) / 1000;
                lastTick = now;
                switch (motion)
                {
                    case Motion.None:
                        speed = 0;
                        if (powerStage && Stored(BETRIEBSART, 0) == ControlledByRPM) speed = Stored(DREHZAHLSOLLWERT, 0) / SpeedUnit;
                        position += speed * dt;
                        break;
                    case Motion.Jog: position += speed * dt; break;
                    case Motion.Positioning:
                    case Motion.Reversing:
                        double step = Math.Abs(speed) * dt;
                        if (Math.Abs(target - position) > step) { position += Math.Sign(target - position) * step; break; }
                        position = target;
                        if (motion == Motion.Reversing) (target, reversingStart) = (reversingStart, target);
                        else Halt();
                        break;
                    case Motion.Homing when Math.Abs(target - position) > JogSpeed * dt:
                        speed = Math.Sign(target - position) * JogSpeed;
                        position += speed * dt;
                        break;
                    case Motion.Homing when now >= timedEnd:
                        double offset = ((long)Stored(OFFSETREFPOSH, 0) << 32 | (uint)Stored(OFFSETREFPOSH + 1, 0)) / 4294967296.0;
                        origin += target - offset;
                        position = offset;
                        speed = 0;
                        motion = Motion.None;
                        referenced = true;
                        break;
                    case Motion.Timed when now >= timedEnd:
                        identStatus = identDone;
                        Disable();
                        break;
                }
            }
        }

        // FWDS/FWDT carry S-records: "S", type, then hex byte pairs (count, address, data,
        // checksum) whose sum is 0xFF.
        static bool ValidRecord(string record)
        {
            if (record.Length < 6 || record[0] != 'S' || record.Length != 4 + 2 * Hex(record.Substring(2, 2))) return false;
            int sum = 0;
            for (int i = 2; i < record.Length; i += 2) sum += Hex(record.Substring(i, 2));
            return (sum & 0xFF) == 0xFF;
        }

        static int Hex(string s) => int.TryParse(s, NumberStyles.HexNumber, null, out int v) ? v : -1;

        // CAN objects: ?IIII[SS] reads, =IIIISS:<2, 4 or 8 hex digits> writes (echoed). A read
        // answers in the width last written, 8 digits before that.
        string CanRead(string cmd)
        {
            int index = Hex(cmd.Substring(1, 4)), sub = cmd.Length >= 7 ? Hex(cmd.Substring(5, 2)) : 0;
            int digits = canDigits.GetValueOrDefault((index, sub), 8);
            long value = (uint)Stored(index, sub) & (digits == 8 ? 0xFFFFFFFFL : (1L << digits * 4) - 1);
            return $"={index:X4}{sub:X2}:{value.ToString("X" + digits)}\r";
        }

        bool CanWrite(string cmd)
        {
            if (cmd.Length < 10 || cmd[7] != ':') return false;
            int index = Hex(cmd.Substring(1, 4)), sub = Hex(cmd.Substring(5, 2));
            string value = cmd.Substring(8);
            ram[(index, sub, 0)] = (int)uint.Parse(value, NumberStyles.HexNumber);
            canDigits[(index, sub)] = value.Length;
            return true;
        }
    }
}
