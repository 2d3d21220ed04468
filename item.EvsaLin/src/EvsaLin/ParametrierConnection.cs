/*
 * Talks to a drive controller over one of four transports (serial port, UDP, remote connection or
 * USB), exchanging short ASCII commands and replies. Connect picks the transport, and ComDevice
 * then routes every WriteToController/ReadFromController call to it. The public read/write methods
 * build commands, parse the replies, and map the outcome to a small integer code. The codes are 0
 * for no reply or no device, 1 for success, 2 for a device error kept in ErrorValue, and 3 for an
 * unparsable reply or exception. The forwarding methods send record-by-record transfers and poll
 * flash status when the device asks them to wait. All exchanges run under WriteReadLocker, so one
 * command and its reply are never interleaved with another's.
 */
using item.Shared;
using item.Shared.Logger;
using item.Shared.OS;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace item.EvsaLin
{
    internal class ParametrierConnection
    {
        /// <summary>
        /// Serialises each command/reply exchange. C# lock is re-entrant on the same thread, so
        /// nested calls such as Connect → CheckStatus → GetKOValue → WriteToController take it
        /// again without blocking.
        /// </summary>
        private readonly object WriteReadLocker = new object();


        /// <summary>
        /// Each transport is created in the constructor inside its own try block, so any of these
        /// fields can remain null if its creation threw.
        /// </summary>
        public SerialCom SerialConnection;
        public UDPCom UDPConnection;
        public UDPRemoteCom UDPRemoteConnection;
        public USBCom USBConnection;

        /// <summary>
        /// Name of the running program (entry assembly), or of this library where there is none.
        /// </summary>
        internal static string GetRunningAssemblyName => (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(ParametrierConnection).Assembly).GetName().Name;

        /// <summary>
        /// Guarded by DataLocker rather than WriteReadLocker. In Connect, the value "AUTO" or a
        /// blank name means the available COM ports are scanned.
        /// </summary>
        private string _ComPort; //no access via property outside the class!
        public string ComPort
        {
            get { lock (DataLocker) { return _ComPort; } }
            set { lock (DataLocker) { _ComPort = value; } }
        }

        /// <summary>
        /// Selects which transport WriteToController, ReadFromController, ClearConnection and
        /// Disconnect act on. It is set before each connection attempt so that the probe exchange
        /// goes over the transport being tried.
        /// </summary>
        private ComDeviceType _ComDevice; //no access via property outside the class!
        public ComDeviceType ComDevice
        {
            get { lock (DataLocker) { return _ComDevice; } }
            set { lock (DataLocker) { _ComDevice = value; } }
        }

        /// <summary>
        /// Remembered after every successful Connect, so that Connect() with NONE (as used by Reset
        /// and Init) reconnects over the same transport.
        /// </summary>
        private ComDeviceType LastSuccessfulComDevice;

        /// <summary>
        /// Identification strings filled by GetARSType, GetSWVersion and GetHWConfig, and reset to
        /// empty by Disconnect.
        /// </summary>
        public string ARSType = "";
        public string ARSVersion = "";
        public string HWConfig = "";
        /// <summary>
        /// Error code parsed from a device error reply whenever an SDO or KO exchange returns 2.
        /// WriteComObjectToController and ReadComObjectFromController reset it to 0 before each
        /// exchange.
        /// </summary>
        private int ErrorValue;

        /// <summary>
        /// Carries this object's own log events and also the remote connection's log events, which
        /// are re-raised with this object as sender.
        /// </summary>
        public event Action<Object, LogMessageEventArgs> OnLogMessage;

        /// <summary>
        /// Separate lock for the ComPort and ComDevice properties, so they can be read without
        /// waiting for a running exchange.
        /// </summary>
        private readonly Object DataLocker = new Object();

        /// <summary>
        /// Each transport is built in its own try block, so a failure to create one is logged and
        /// does not prevent the others from being created.
        /// </summary>
        public ParametrierConnection()
        {
            try
            {
                SerialConnection = new SerialCom();
                SerialConnection.InitSerialPort();
            }
            catch (Exception ex)
            {
                LogEvent("Unable to create a SerialComm connector.", 0, LogType.Error, ex);
            }

            try
            {
                UDPConnection = new UDPCom();
            }
            catch (Exception ex)
            {
                LogEvent("Unable to open an UDP socket.", 0, LogType.Error, ex);
            }

            try
            {
                UDPRemoteConnection = new UDPRemoteCom();
                UDPRemoteConnection.OnLogMessage += UDPRemoteConnection_OnLogMessage;
            }
            catch (Exception ex)
            {
                LogEvent("Unable to open a remote connection to the lab", 0, LogType.Error, ex);
            }

            try
            {
                USBConnection = new USBCom();
                USBConnection.InitUSBDriver();
            }
            catch (Exception ex)
            {
                LogEvent("Unable to create an USB connector.", 0, LogType.Error, ex);
            }
            
        }

        private void UDPRemoteConnection_OnLogMessage(object sender, LogMessageEventArgs e)
        {
            OnLogMessage?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the arguments in LogMessageEventArgs and raises OnLogMessage. Nothing happens when
        /// no handler is attached.
        /// </summary>
        private void LogEvent(string _Message, int _ErrorCode, LogType _EventType = LogType.Info, Exception ex = null)
        {
            OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = _Message, ErrorCode = _ErrorCode, EventType = _EventType, Exception = ex });
        }

        /// <summary>
        /// Tries transports in the order USB, RS232, UDP when AUTO is given; UDPRemote is tried
        /// only when requested explicitly. Each transport is accepted when reading KO R15 sub-index
        /// 1 succeeds. On success, SetComDevice closes every other transport and the chosen one is
        /// returned. If nothing answers, all transports are closed and NONE is returned.
        /// </summary>
        public ComDeviceType Connect(ComDeviceType _Device = ComDeviceType.NONE)
        {
            lock (WriteReadLocker)
            {
                int status = 0;

                // use last used communication device
                if (_Device == ComDeviceType.NONE)
                    _Device = LastSuccessfulComDevice;


                // AUTO enters this block and, if USB does not answer, falls through to the RS232
                // and UDP blocks below.
                if (_Device == ComDeviceType.USB || _Device == ComDeviceType.AUTO)
                {
                    // Set before the probe because CheckStatus sends its query through whatever
                    // ComDevice currently names.
                    ComDevice = ComDeviceType.USB;

                    USBConnection.Connect();
                    if (CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.USB);
                        LastSuccessfulComDevice = ComDeviceType.USB;
                        return ComDevice;
                    }
                }


                if (_Device == ComDeviceType.RS232 || _Device == ComDeviceType.AUTO)
                {
                    ComDevice = ComDeviceType.RS232;


                    // Scanning mode: only port names beginning with "COM" are probed, in the order
                    // the system lists them. The first port that answers is stored via SetComPort,
                    // so later calls try that port directly.
                    if (ComPort == "AUTO" || string.IsNullOrWhiteSpace(ComPort))
                    {
                        foreach (string port in SerialPort.GetPortNames())
                        {
                            if (port.StartsWith("COM") && TryRS232Port(port))
                            {
                                SetComDevice(ComDeviceType.RS232);
                                LastSuccessfulComDevice = ComDeviceType.RS232;
                                SetComPort(port);
                                return ComDevice;
                            }
                        }
                    }
                    else
                    {
                        // A fixed port name is probed alone; if it fails, the scan is not used as
                        // a fallback.
                        if (TryRS232Port(ComPort))
                        {
                            SetComDevice(ComDeviceType.RS232);
                            LastSuccessfulComDevice = ComDeviceType.RS232;
                            return ComDevice;
                        }
                    }


                    // Closes the serial port left open by the failed probes before the UDP
                    // attempt.
                    SerialConnection?.Close();
                }


                if (_Device == ComDeviceType.UDP || _Device == ComDeviceType.AUTO)
                {
                    ComDevice = ComDeviceType.UDP;

                    UDPConnection.Connect();
                    if (CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.UDP);
                        LastSuccessfulComDevice = ComDeviceType.UDP;
                        return ComDevice;
                    }
                }

                // Not part of AUTO; only an explicit UDPRemote request reaches this block.
                if (_Device == ComDeviceType.UDPRemote)
                {
                    ComDevice = ComDeviceType.UDPRemote;

                    UDPRemoteConnection.Connect();
                    if (CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.UDPRemote);
                        LastSuccessfulComDevice = ComDeviceType.UDPRemote;
                        return ComDevice;
                    }
                }

                // No transport answered. Passing NONE to SetComDevice closes all four transports,
                // and ComDevice becomes NONE.
                SetComDevice(ComDeviceType.NONE);
                return ComDevice;
            }
        }
        /// <summary>
        /// Discards pending data on the active transport. For USB and NONE nothing is done.
        /// </summary>
        public void ClearConnection()
        {
            lock (WriteReadLocker)
            {
                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        SerialConnection.ClearConnection();
                        break;
                    case ComDeviceType.UDP:
                        UDPConnection.ClearConnection();
                        break;
                    case ComDeviceType.UDPRemote:
                        UDPRemoteConnection.ClearConnection();
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Closes only the transport named by ComDevice, then clears the identification strings so
        /// stale values are not shown after a reconnect.
        /// </summary>
        public void Disconnect()
        {
            lock (WriteReadLocker)
            {
                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        SerialConnection.Close();
                        break;
                    case ComDeviceType.UDP:
                        UDPConnection.Close();
                        break;
                    case ComDeviceType.UDPRemote:
                        UDPRemoteConnection.Close();
                        break;
                    case ComDeviceType.USB:
                        USBConnection.Close();
                        break;

                    default:
                        break;
                }

                ARSType = "";
                ARSVersion = "";
                HWConfig = "";
            }
        }

        /// <summary>
        /// Parses leading hexadecimal digits (either case) and stops at the first other character,
        /// so trailing ':' or '\r' ends the number. For example, "1F:" gives 1, then
        /// (1&lt;&lt;4)|15 = 31. An empty array gives 0. Eight digits fill all 32 bits, so
        /// "FFFFFFFF" becomes -1. Any digits beyond eight shift the high bits out.
        /// </summary>
        public static int HexToInt(byte[] InputString)
        {
            try
            {
                int x;
                char Zeichen;
                int Result = 0;
                for (int i = 0; i < InputString.Length; i++)
                {
                    Zeichen =  Convert.ToChar(InputString[i]);
                    if (Zeichen >= '0' && Zeichen <= '9')
                        x = Zeichen - '0';
                    else if (Zeichen >= 'A' && Zeichen <= 'F')
                        x = Zeichen - 'A' + 0xa;
                    else if (Zeichen >= 'a' && Zeichen <= 'f')
                        x = Zeichen - 'a' + 0xa;
                    else
                        break;
                    // Each accepted digit shifts the earlier ones up by one hex place before being
                    // OR-ed into the low four bits.
                    Result <<= 4;
                    Result |= x;
                }
                return Result;
            }
            catch (Exception ex)
            {
                throw new itemException("Invalid number conversion in htoi - Wrong format", ex);
            }

        }
        //*********************************
        // Functions to set parameters
        //*********************************

        public void SetRS232Port(string portname)
        {
            // Only records the name; the port is opened by the next Connect.
            ComPort = portname;
        }
        /// <summary>
        /// The chosen index is kept by the USB connector; it takes effect when that connector
        /// connects.
        /// </summary>
        public void SetUSBIndex(int USBIndex)
        {
            if (USBConnection != null) 
                USBConnection.SetUSBIndex(USBIndex);
        }
        public void SetRemoteServerConnection(string IP, int Port, int AxisID, string UserName, string UserPass, string Token)
        {
            if (UDPRemoteConnection != null)
                UDPRemoteConnection.SetRemoteServerConnection(IP, Port, AxisID, UserName, UserPass, Token);
        }
        public void SetBluetoothIndex(int BluetoothIndex)
        {
            //Bluetooth removed
        }
        public void SetUDPIPAddress(string IP, int Port)
        {
            UDPConnection.SetUDPIPAddress(IP, Port);
        }
        public void SetUDPForwardMessageMode(bool IsFwdMode = true)
        {
            UDPConnection.SendFWDData = IsFwdMode;
        }
        /// <summary>
        /// Closes every transport except the chosen one, then records the choice. Passing NONE
        /// therefore closes all four transports.
        /// </summary>
        public void SetComDevice(ComDeviceType _ComDevice)
        {
            lock (WriteReadLocker)
            {
                if (_ComDevice != ComDeviceType.RS232) SerialConnection?.Close();
                if (_ComDevice != ComDeviceType.UDP) UDPConnection?.Close();
                if (_ComDevice != ComDeviceType.UDPRemote) UDPRemoteConnection?.Close();
                if (_ComDevice != ComDeviceType.USB) USBConnection?.Close();
            }

            // Set outside WriteReadLocker; the property setter takes DataLocker.
            ComDevice = _ComDevice;
        }
        public void SetComPort(string _ComPort)
        {
            ComPort = _ComPort;
        }
        /// <summary>
        /// Asks the device to switch rates first, and changes the local serial port only after the
        /// device replies "OK!". Otherwise both ends would run at different rates. Returns false,
        /// leaving the local rate unchanged, when the device refuses.
        /// </summary>
        public bool SetBaudrate(int Baudrate)
        {
            lock (WriteReadLocker)
            {
                if (SendBaudrate(Baudrate))
                {
                    SerialConnection.SetBaudrate(Baudrate);

                    // Buffers are cleared after the switch, so the following BOOT? reply is read
                    // at the new rate.
                    ClearConnection();
                    GetBoot(); // Get a normal start message to discard the bootstrap one on the buffer

                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Sends the command without reading a reply and without changing the local serial port
        /// rate.
        /// </summary>
        public void SetBootBaudrate()
        {
            WriteToController("B115200\r");
        }

        //*********************************
        // Functions to get parameters
        //*********************************

        public int GetErrorValue() { return ErrorValue; }
        //set sollte bereits initialisiert sein
        public bool GetBoot()
        {
            // Returns true only when the reply begins with exactly "APPLICATION\r"; any shorter or
            // different reply gives false. CheckStatusSerial relies on this to detect which baud
            // rate the device is using.
            lock (WriteReadLocker)
            {
                string Buffer = "BOOT?\r";
                WriteToController(Buffer);

                // The same string variable is reused to receive the reply.
                ReadFromController(ref Buffer); //z.B. Buffer="APPLICATION\r";
                if (Buffer.Length >= 12)
                {
                    if (Buffer.Substring(0, 12) == "APPLICATION\r")
                        return true;
                }
                return false;
            }
        }

        public bool GetARSType()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "TYP?\r";
                WriteToController(Buffer);

                int len = ReadFromController(ref Buffer);

                // Accepts only a 9-character reply beginning with "TYP:". The four characters
                // after the prefix become ARSType.
                if ((len == 9) && (Buffer.StartsWith("TYP:")))
                {
                    ARSType = Buffer.Substring(4, 4);
                    return true;
                }
                return false;
            }
        }

        public bool GetHWConfig()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "HWCFG?\r";
                WriteToController(Buffer);

                int len = ReadFromController(ref Buffer);

                // Accepts only a 15-character reply beginning with "HWCFG:". The eight characters
                // after the prefix become HWConfig.
                if ((len == 15) && (Buffer.StartsWith("HWCFG:")))
                {
                    HWConfig = Buffer.Substring(6, 8);
                    return true;
                }
                return false;
            }
        }

        public bool GetSWVersion()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "VERSSOFT?\r";
                WriteToController(Buffer);

                int len = ReadFromController(ref Buffer);

                // The length test runs first, so the 9-character prefix is compared only when
                // exactly 19 characters arrived. The nine characters after "VERSSOFT:" become
                // ARSVersion.
                if ((len == 19) && ("VERSSOFT:" == Buffer.Substring(0, 9)))
                {
                    ARSVersion = Buffer.Substring(9, 9);
                    return true;
                }
                return false;
            }

        }


        //*********************************
        // Functions to send command only
        //*********************************

        public bool SendBaudrate(int Baudrate)
        {
            lock (WriteReadLocker)
            {
                // The rate is sent in decimal, for example 9600 gives "BAUD9600\r".
                string Buffer = "BAUD" + Baudrate + "\r";
                WriteToController(Buffer);

                // OK!Baudrate!
                ReadFromController(ref Buffer);

                // Only the first three characters of the reply are checked; anything not starting
                // with "OK!" counts as refused.
                if (Buffer.Substring(0, 3) == "OK!")
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }
        public bool SaveParams()
        {

            lock (WriteReadLocker)
            {
                string Buffer = "SAVE!\r";
                WriteToController(Buffer);

                // Saving can take longer than one read, so the reply is awaited over 49 reads (i
                // runs from 1 to 49). It succeeds on the first 6-character reply starting with
                // "DONE.".
                int i = 0;
                while (++i < 50)
                {
                    //return message for SAVE! e.g. DONE.1.\r
                    if (ReadFromController(ref Buffer) == 6 && Buffer.Substring(0, 5) == "DONE.")
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// After the restart command, the device is given 3 s, then Connect() (reusing
        /// LastSuccessfulComDevice) is retried up to 19 times, 250 ms apart. That is roughly 7.75 s
        /// of waiting plus connect time before giving up and returning false.
        /// </summary>
        public bool Reset() 
        {
            lock (WriteReadLocker) 
            {
                string Buffer = "RESET!\r";
                WriteToController(Buffer);

                Thread.Sleep(3000);
                int i=0;
                while (++i < 20)
                {
                    Thread.Sleep(250);
                    // Connect re-probes the transport, so a true result also means the device
                    // answers KO reads again.
                    if (Connect() != ComDeviceType.NONE)
                    {
                        ClearConnection();
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same restart-and-reconnect sequence as Reset, but sending INIT! instead of RESET!.
        /// </summary>
        public bool Init()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "INIT!\r";
                WriteToController(Buffer);

                Thread.Sleep(3000);
                int i=0;
                while (++i < 20)
                {
                    Thread.Sleep(250);
                    if (Connect() != ComDeviceType.NONE)
                    {
                        ClearConnection();
                        return true;
                    }
                }
                return false;
            }
        }


        //*********************************
        // Functions for write & read access
        //*********************************

        public int WriteComObjectToController(RegisterType Register, int Nr, int SubIndex, int Value, byte DataSize)
        {
            // Returns 0 without sending anything when no transport is connected. CAN registers are
            // written as SDOs, with DataSize choosing the hex width (1 byte, 2 word, otherwise 32
            // bits); every other register type is written as a KO. The casts keep only the low 16
            // bits of Nr and the low 8 bits of SubIndex.
            lock (WriteReadLocker)
            {
                if (ComDevice == ComDeviceType.NONE) return 0;

                ErrorValue = 0;

                if (Register == RegisterType.CAN)
                    return SetSDOValue((UInt16)Nr, (byte)(SubIndex), Value, DataSize);
                else
                    return SetKOValue(Nr, SubIndex, Value);
            }

        }
        public int ReadComObjectFromController(RegisterType Register, char Specifier, int Nr, int SubIndex, ref int Value)
        {
            lock (WriteReadLocker)
            {
                if (ComDevice == ComDeviceType.NONE) return 0;

                ErrorValue = 0;

                if (Register == RegisterType.CAN)
                {
                    // CAN objects are only read here; any specifier other than 'R' returns 3
                    // without contacting the device.
                    if (Specifier != 'R') return 3; // Error, no write access to CAN objects on parametrier level

                    int DataType = 0;
                    // The data type detected from the reply length is discarded; only the value is
                    // passed back.
                    return GetSDOValue((UInt16)Nr, (byte)(SubIndex), ref Value, ref DataType);
                }
                else
                    return GetKOValue(Specifier, (Int16)Nr, (byte)(SubIndex), ref Value);
            }
        }
        //wegen forward, muss der String übergeben werden
        public int SendS0Record(string S0Record)
        {
            // The record text is forwarded unchanged, and only the serial transport gets a '\r'
            // terminator. A reply of "OK_WAIT_FLASH!" (-2) is resolved by polling the flash
            // status, whose code is returned instead.
            lock (WriteReadLocker)
            {
                string Buffer = "FWDS:" + S0Record;
                if (ComDevice == ComDeviceType.RS232) Buffer += '\r';

                WriteToController(Buffer);
                ReadFromController(ref Buffer);

                int Result = GetFWDError(Buffer);
                // After this, 0 means accepted, a positive value is a device or flash error code,
                // and -1 means the reply or status could not be read.
                if (Result == -2) Result = GetFlashError();

                return Result;
            }

        }

        public int SendSRecord(string SRecord)
        {
            lock (WriteReadLocker)
            {
                // The record length is sent as four uppercase hex digits. A 20-character record,
                // for example, is sent as "FWDT:0014" followed by the record.
                string Len = string.Format("{0:X4}", SRecord.Length);

                string Buffer = "FWDT:" + Len + SRecord;
                if (ComDevice == ComDeviceType.RS232) Buffer += '\r';

                WriteToController(Buffer);
                ReadFromController(ref Buffer);

                int Result = GetFWDError(Buffer);
                if (Result == -2)
                {
                    Result = GetFlashError();
                    // When the device asked to wait and the flash status then reports 0, the same
                    // record is sent again. This recursion re-enters the held lock and repeats for
                    // as long as that answer recurs.
                    if (Result == 0) Result = SendSRecord(SRecord);
                }

                return Result;
            }
        }

        /// <summary>
        /// Ends a forward transfer, resolving a wait reply through GetFlashError like the other
        /// forward commands. Returns 0 only when the transfer was accepted.
        /// </summary>
        public int SendForwardEnd()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "FWDE";
                if (ComDevice == ComDeviceType.RS232) Buffer += '\r';

                WriteToController(Buffer);
                ReadFromController(ref Buffer);

                int Result = GetFWDError(Buffer);

                if (Result == -2)
                    Result = GetFlashError();

                // Negative codes (unrecognised reply or flash error, -1) are passed on as well.
                if (Result != 0) return Result;

                return 0;
            }

        }

        /// <summary>
        /// Cancels a forward transfer. A wait reply here is returned as -2 without polling the
        /// flash status.
        /// </summary>
        public int SendForwardCancel()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "FWDC";
                if (ComDevice == ComDeviceType.RS232) Buffer += '\r';

                WriteToController(Buffer);
                ReadFromController(ref Buffer);

                return GetFWDError(Buffer);
            }
        }

        /// <summary>
        /// Returns the length reported by the active transport, or 0 when ComDevice is NONE,
        /// because no case matches.
        /// </summary>
        private int WriteToController(string Buffer)
        {
            lock (WriteReadLocker)
            {
                int length = 0;

                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        length = SerialConnection.WriteToSerialPort(Buffer);
                        break;
                    case ComDeviceType.UDP:
                        length = UDPConnection.WriteToUDPSocket(Buffer);
                        break;
                    case ComDeviceType.UDPRemote:
                        length = UDPRemoteConnection.WriteToTCPSocket(Buffer);
                        break;
                    case ComDeviceType.USB:
                        length = USBConnection.WriteToUSBPort(Buffer);
                        break;
                }

                return length;
            }
        }

        /// <summary>
        /// Replaces Buffer with the received reply and returns the length reported by the
        /// transport. Returns 0 and leaves Buffer untouched when ComDevice is NONE.
        /// </summary>
        private int ReadFromController(ref string Buffer)
        {
            lock (WriteReadLocker)
            {
                int length = 0;

                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        length = SerialConnection.ReadFromSerialPort(ref Buffer);
                        break;
                    case ComDeviceType.UDP:
                        length = UDPConnection.ReadFromUDPSocket(ref Buffer);
                        break;
                    case ComDeviceType.UDPRemote:
                        length = UDPRemoteConnection.ReadFromTCPSocket(ref Buffer);
                        break;
                    case ComDeviceType.USB:
                        length = USBConnection.ReadFromUSBPort(ref Buffer);
                        break;
                }
                return length;
            }
        }

        /// <summary>
        /// Writes an SDO with the command "=IIIISS:" plus the value in hex and '\r'. For example,
        /// Index 0x6040, SubIndex 0, DataType 2 and Value 15 give "=604000:000F\r". The reply must
        /// be exactly as long as the command without its '\r'. Returns 1 when an '=' reply echoes
        /// the sub-index and 2 on a '!' error reply. Returns 0 with no reply, and 3 for anything
        /// else.
        /// </summary>
        private int SetSDOValue(UInt16 Index, byte SubIndex, int Value, int DataType)
        {

            try
            {
                lock (WriteReadLocker)
                {

                    // The index and sub-index always use four and two hex digits, so the value
                    // always starts at position 8 of the command.
                    string Buffer = string.Format("={0:X4}{1:X2}:", Index, SubIndex);

                    if (DataType == 1) // BYTE
                    {
                        //convert value to two byte hexadecimal string
                        Buffer +=  string.Format("{0:X2}\r",(Value & 0xFF));
                    }
                    else if (DataType == 2) // WORD
                    {
                        //convert value to four byte hexadecimal string
                        Buffer += string.Format("{0:X4}\r", (Value & 0xFFFF));
                    }
                    else // all other types will be send as 32Bit
                    {
                        //convert value to eight byte hexadecimal string
                        Buffer += string.Format("{0:X8}\r",Value);
                    }

                    // UDP and TCP count their 20-character header in the sent length; reads return the payload only.
                    int WriteLength = WriteToController(Buffer) > 0 ? Buffer.Length : 0;

                    // Buffer is overwritten with the reply, so the command text is lost from here
                    // on.
                    int ReadLength = ReadFromController(ref Buffer);

                    if (ReadLength == 0)
                        return 0;
                    else
                    {
                        // The trailing '\r' is removed and not counted, so the reply is compared
                        // against the command length minus one.
                        if (Buffer.EndsWith("\r"))
                        {
                            Buffer = Buffer.Substring(0, Buffer.Length - 1);
                            ReadLength--;
                        }
                    }

                    // For the 13-character example command, only a 12-character reply is examined.
                    // A reply of any other length falls through and returns 3.
                    if (ReadLength == WriteLength - 1)
                    {//Reply properly received (no missing bytes)
                        byte[] BufArray = null;
                        switch (Buffer.Substring(0, 1))
                        {
                            case "="://OK
                                // After "=IIII" (5 characters), HexToInt reads the echoed
                                // sub-index and stops at the ':'. A mismatch leaves the switch and
                                // ends in the final return of 3.
                                BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(5));
                                try
                                {
                                    if (HexToInt(BufArray) == SubIndex)
                                        return 1;
                                }
                                catch (Exception ex)
                                {
                                    LogEvent("Invalid number conversion in HexToInt - Wrong format", 20, LogType.Warning, ex);
                                    return 3;
                                }

                                break;
                            // A '!' reply carries the device error code in hex after the marker;
                            // it is stored in ErrorValue and the method reports 2.
                            case "!"://WRITE FAULT
                                BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(1));
                                try
                                {
                                    ErrorValue = HexToInt(BufArray);
                                }
                                catch (Exception ex)
                                {
                                    LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                                    return 3;
                                }

                                return 2;
                            default:
                                // Caught by the outer handler below, logged, and turned into 3.
                                throw new itemException("SDO write reply had wrong length and was not recognized.");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogEvent("SDO Write Exception", 25, LogType.Warning, ex);
            }

            return 3;
        }

        /// <summary>
        /// Reads an SDO with "?IIII\r" for sub-index 0 or "?IIIISS\r" otherwise. The reply must
        /// echo the sub-index at positions 5–6. The value is parsed from position 8, and DataType
        /// is set from the reply length. Returns 1 on success, 2 on a '!' error reply, 0 with no
        /// reply, and 3 otherwise.
        /// </summary>
        private int GetSDOValue(UInt16 Index, byte SubIndex, ref int Value, ref int DataType)
        {

            try
            {
                lock (WriteReadLocker)
                {
                    string Buffer;
                    // The sub-index is omitted from the query when it is 0, yet the reply is still
                    // checked for sub-index 0 at position 5.
                    if (SubIndex == 0)
                        Buffer = string.Format("?{0:X4}\r", Index);
                    else
                    {
                        Buffer = string.Format("?{0:X4}{1:X2}\r", Index, SubIndex);
                    }

                    //Write the buffer to the controller 
                    WriteToController(Buffer);

                    int ReadLength = ReadFromController(ref Buffer);

                    if (ReadLength == 0)
                        return 0;
                    else
                    {
                        if (Buffer.EndsWith("\r"))
                        {
                            Buffer = Buffer.Substring(0, Buffer.Length - 1);
                            ReadLength--;
                        }
                    }
                    switch (Buffer.Substring(0, 1))
                    {
                        case "=":
                            // HexToInt reads the two echoed sub-index digits and stops at the ':'
                            // that follows.
                            byte[] BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(5));
                            try
                            {
                                if (HexToInt(BufArray) == SubIndex)
                                {
                                    // The value digits start after the 8-character "=IIIISS:"
                                    // prefix.
                                    BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(8));
                                    Value = HexToInt(BufArray);

                                    DataType = 0; //Unknown
                                    // The length of the reply (with its '\r' removed) reveals the
                                    // width: 8 prefix characters plus 2, 4 or 8 hex digits. For
                                    // example, "=604100:0237" is 12 characters, so DataType is 2
                                    // and Value is 0x237 = 567.
                                    if (ReadLength == 10)
                                        DataType = 1; //BYTE		
                                    else if (ReadLength == 12)
                                        DataType = 2; //WORD
                                    else if (ReadLength == 16)
                                        DataType = 4; //DWORD		
                                    return 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogEvent("Invalid number conversion - Wrong format", 29, LogType.Warning, ex);
                                return 3;
                            }

                            // A sub-index mismatch leaves the switch and ends in the final return
                            // of 3.
                            break;
                        case "!":
                            BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(1));

                            try
                            {
                                ErrorValue = HexToInt(BufArray);
                            }
                            catch (Exception ex)
                            {
                                LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                                return 3;
                            }

                            return 2;
                        default:
                            throw new itemException("SDO read reply had wrong length and was not recognized.");
                    }

                }
            }
            catch (Exception ex)
            {
                LogEvent("SDO Read Exception", 27, LogType.Warning, ex);
            }

            return 3;
        }

        /// <summary>
        /// Writes a KO with "OW:NNNN:VVVVVVVV\r", with the sub-index inserted as decimal
        /// "OW:S:NNNN:VVVVVVVV\r" when it is not 0. The value is written as 32-bit hex, so -1
        /// becomes "FFFFFFFF". Returns 1 on an "OK!" reply and 2 on an 11-character error reply.
        /// Returns 0 with no reply, and 3 for anything else.
        /// </summary>
        private int SetKOValue(int Nr, int SubIndex, int Value)
        {
            try
            {
                lock (WriteReadLocker)
                {

                    string Buffer;
                    if (SubIndex == 0)
                        Buffer = string.Format("OW:{0:X4}:{1:X8}\r", Nr, Value);
                    else
                        Buffer = string.Format("OW:{0:D1}:{1:X4}:{2:X8}\r", SubIndex, Nr, Value);

                    WriteToController(Buffer);

                    int ReadLength = ReadFromController(ref Buffer);

                    if (ReadLength == 0)
                        return 0;
                    else
                    {
                        if (Buffer.EndsWith("\r"))
                        {
                            Buffer = Buffer.Substring(0, Buffer.Length - 1);
                            ReadLength--;
                        }
                    }

                    // An 11-character reply with ':' at position 2 is a 2-character prefix plus
                    // ':' plus 8 error digits. Those digits are parsed into ErrorValue.
                    if (Buffer.Substring(0, 3) == "OK!")
                        return 1;
                    else if (ReadLength == 11 && Buffer.Substring(2, 1) == ":")
                    {
                        byte[] BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(3));

                        try
                        {
                            ErrorValue = HexToInt(BufArray);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                            return 3;
                        }

                        return 2;
                    }
                    else
                        throw new itemException("KO write reply had wrong length and was not recognized.");
                }
            }
            catch (Exception ex)
            {
                LogEvent("KO Write Exception", 26, LogType.Warning, ex);
            }

            return 3;
        }

        /// <summary>
        /// Reads a KO with "O&lt;Specifier&gt;:NNNN\r", or with the decimal sub-index inserted when
        /// it is not 0. A 13-character reply "NNNN:VVVVVVVV" must echo Nr in its first four
        /// characters. For example, "000F:0000002A" for Nr 15 gives Value 42. Returns 1 on success,
        /// 2 on an 11-character error reply, 0 with no reply, and 3 otherwise.
        /// </summary>
        private int GetKOValue(char Specifier, int Nr, int SubIndex, ref int Value)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string Buffer;
                    if (SubIndex == 0)
                        Buffer = string.Format("O{0}:{1:X4}\r", Specifier, Nr);
                    else
                        Buffer = string.Format("O{0}:{1:D1}:{2:X4}\r", Specifier, SubIndex, Nr);

                    WriteToController(Buffer);

                    int ReadLength = ReadFromController(ref Buffer);

                    if (ReadLength == 0)
                        return 0;
                    else
                    {
                        if (Buffer.EndsWith("\r"))
                        {
                            Buffer = Buffer.Substring(0, Buffer.Length - 1);
                            ReadLength--;
                        }
                    }

                    if (ReadLength == 13 && Buffer.Substring(4, 1) == ":")
                    {
                        // The whole reply is parsed; HexToInt stops at the ':' after the four
                        // echoed digits.
                        byte[] BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer);
                        try
                        {
                            // The SubIndex parameter is reused here to hold the echoed object
                            // number.
                            SubIndex = HexToInt(BufArray);

                            // If the echo differs from the requested number, nothing is returned
                            // inside the try. Execution then reaches the final return of 3.
                            if (SubIndex == Nr)
                            {
                                BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(5));
                                Value = HexToInt(BufArray);
                                return 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion - Wrong format", 29, LogType.Warning, ex);
                            return 3;
                        }

                    }
                    else if (ReadLength == 11 && Buffer.Substring(2, 1) == ":")
                    {
                        byte[] BufArray = System.Text.Encoding.ASCII.GetBytes(Buffer.Substring(3));
                        try
                        {
                            ErrorValue = HexToInt(BufArray);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                            return 3;
                        }

                        return 2;

                    }
                    else
                        throw new itemException("KO returned had wrong length and was not recognized.");
                }
            }
            catch (Exception ex)
            {
                LogEvent("KO Read Exception", 28, LogType.Warning, ex);
            }

            return 3;
        }


        /// <summary>
        /// Queries the send telegram ("DS:4:01") and then the receive telegram ("DR:4:01"). Returns
        /// 1 only when both replies are longer than 10 characters and do not start with the query
        /// text. In each reply, the text from position 8 up to the first '\r' is taken as the
        /// telegram. SendTelegram may already be updated when the second query fails and 0 is
        /// returned.
        /// </summary>
        public int GetTelegramData(ref string ReadTelegram, ref string SendTelegram)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string Buffer = "";
                    string Query = "DS:4:01\r";
                    WriteToController(Query);

                    // A reply that starts with the query text is treated as an echo rather than
                    // data.
                    if (ReadFromController(ref Buffer) > 10 && !Buffer.StartsWith(Query))
                    {
                        SendTelegram = Buffer.Substring(8, Buffer.IndexOf("\r") - 8);
                        Buffer = ""; Query = "DR:4:01\r";
                        WriteToController(Query);

                        if (ReadFromController(ref Buffer) > 10 && !Buffer.StartsWith(Query))
                        {
                            ReadTelegram = Buffer.Substring(8, Buffer.IndexOf("\r") - 8);
                            return 1;
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex) { LogEvent("Telegram Read Exception", 51, LogType.Warning, ex); return 0; }
        }

        /// <summary>
        /// A transport counts as connected when reading KO R15 sub-index 1 succeeds (code 1). The
        /// value read is left in status.
        /// </summary>
        private bool CheckStatus(ref int status)
        {
            if (GetKOValue('R', 15, 1, ref status) == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Steps the local serial rate down from 115200 to 9600 until BOOT? is answered. If no rate
        /// works, the port is left at 9600, the last one set, and the R15 check is still made.
        /// </summary>
        private bool CheckStatusSerial(ref int status)
        {
            // for rs232 try all baudrates and use first success
            int[] baudrates = new int[7] { 115200, 57600, 38400, 28800, 19200, 14400, 9600 };
            foreach (int baud in baudrates)
            {
                SerialConnection.SetBaudrate(baud);
                if (GetBoot())
                    break;
            }

            if (GetKOValue('R', 15, 1, ref status) == 1) // check R15
                return true;
            else
                return false;
        }

        /// <summary>
        /// Opening failures return false at once. After the status check passes, both the device
        /// and the local port are switched to 9600 through SetBaudrate. The port is reported usable
        /// even if that switch is refused.
        /// </summary>
        private bool TryRS232Port(string portname)
        {
            lock (WriteReadLocker)
            {
                int status = 0;

                try
                {
                    SerialConnection.Open(portname);
                }
                catch (Exception) { return false; }

                // Must be set before probing, because CheckStatusSerial's exchanges are routed
                // through ComDevice.
                ComDevice = ComDeviceType.RS232;

                if (CheckStatusSerial(ref status))
                {
                    SetBaudrate(9600);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        //Fwd-Funktionen
        private int GetFWDError(string buf)
        {
            // Maps a forward reply to a code, after removing one optional leading '>'. "OK!" gives
            // 0 and "OK_WAIT_FLASH!" gives -2. "FWDERR:" followed by five hex digits gives that
            // number, so "FWDERR:0001A" gives 26. Anything else gives -1.
            lock (WriteReadLocker)
            {
                int FWD_Error;
                if(buf[0] == '>')
                {
                    buf = buf.Substring(1);
                }

                // The "OK!" test also requires at least four characters in total, for example
                // "OK!\r".
                if (buf.Length >= 4)
                {
                    if (buf.Substring(0, 3) == "OK!")
                        return 0;
                }

                if (buf.Length >= 14)
                {
                    if (buf.Substring(0, 14) == "OK_WAIT_FLASH!")
                        return -2; //noch flasher überprüfen
                }

                if (buf.Length >= 12)
                {
                    if (buf.Substring(0, 7) == "FWDERR:")
                    {
                        byte[] BufArray = null;

                        // Exactly five characters after "FWDERR:" are parsed, which is why at
                        // least 12 characters are required.
                        BufArray = System.Text.Encoding.ASCII.GetBytes(buf.Substring(7, 5));
                        try
                        {
                            FWD_Error = HexToInt(BufArray);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                            return -1;
                        }

                        return FWD_Error;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Polls "FWD_GET_STATUS" until the four hex digits at position 19 read 0, waiting 1 s
        /// after each reply that reads 1; any other value gives -1. The poll count has no limit. It
        /// then returns the four hex digits at position 15. A positive value gets bit 16 set, so 5
        /// becomes 0x10005 = 65541, while 0 stays 0, which the forward methods treat as success.
        /// </summary>
        private int GetFlashError()
        {
            lock (WriteReadLocker)
            {
                string Buffer = "FWD_GET_STATUS";
                if (ComDevice == ComDeviceType.RS232) Buffer += '\r';

                int Flasherror;
                string ans = "";
                int finished = -1;
                int bg_mode = -1;

                do
                {
                    WriteToController(Buffer);
                    // The reply is collected in a separate string, so the status command in Buffer
                    // is re-sent unchanged on each pass.
                    ReadFromController(ref ans);

                    try
                    {
                        // Substring throws on a reply shorter than 23 characters; the catch turns
                        // that into -1.
                        finished = HexToInt(System.Text.Encoding.ASCII.GetBytes(ans.Substring(19, 4)));
                    }
                    catch (Exception ex)
                    {
                        LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                        return -1;
                    }

                    if (finished == 1)
                    {
                        Thread.Sleep(1000);
                    }
                    else if (finished != 0)
                    {
                        return -1;
                    }

                } while (finished == 1);


                try
                {
                    // The code at position 15 is read from the last status reply, which is the one
                    // that ended the polling.
                    bg_mode = HexToInt(System.Text.Encoding.ASCII.GetBytes(ans.Substring(15, 4)));
                }
                catch (Exception ex)
                {
                    LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Warning, ex);
                    return -1;
                }

                if (bg_mode > 0)
                { // background mode is on
                    Flasherror = bg_mode | 0x10000;   // return error code with set highest bit
                }
                else
                {
                    Flasherror = bg_mode;             // return error code
                }

                return Flasherror;
            }
        }
    }
}
