/*
 * Carries text commands and replies between the application and a drive controller over one of
 * four transports (USB, RS232, UDP, or a remote UDP/TCP link), routing each exchange to whichever
 * transport `ComDevice` currently names. `Connect` probes the transports in a fixed order and
 * keeps the first that answers a status read, closing the others through `SetComDevice`.
 * Higher-level calls build ASCII commands for controller queries, object reads and writes, and
 * S-record forwarding, then parse the fixed-layout replies with `HexToInt`. All exchanges nest
 * inside `WriteReadLocker`, so each command is paired with its own reply even when methods call
 * one another.
 */
using System;
using System.Text;
using System.Threading;
using item.Shared;
using System.IO.Ports;
using item.Logger;

namespace item.ControllerCore
{
    internal class ParametrierConnection
    {
        #region connections

        /// <summary>
        /// Each transport field is created in its own try block in the constructor, so any one of
        /// them may stay null if its creation threw.
        /// </summary>
        public SerialCom SerialConnection;
        public UDPCom UDPConnection;
        public UDPRemoteCom UDPRemoteConnection;
        public USBCom USBConnection;

        #endregion connections

        #region status connection

        /// <summary>
        /// Filled only by `GetARSType`, and reset to an empty string by `Disconnect`, like
        /// `ARSVersion` and `HWConfig` below.
        /// </summary>
        public string ARSType = "";

        public string ARSVersion = "";

        public string HWConfig = "";

        #endregion status connection

        #region properties

        private string _ComPort;

        /// <summary>
        /// "AUTO" or a blank value makes `Connect` scan every port name that starts with "COM". Any
        /// other value is opened as the only candidate.
        /// </summary>
        public string ComPort
        {
            get { lock (DataLocker) { return _ComPort; } }
            set { lock (DataLocker) { _ComPort = value; } }
        }

        private ComDeviceType _ComDevice;

        public ComDeviceType ComDevice
        {
            get { lock (DataLocker) { return _ComDevice; } }
            set { lock (DataLocker) { _ComDevice = value; } }
        }

        /// <summary>
        /// Used by `Connect` when it is called with `NONE`, which lets `Reset` and `Init` reopen
        /// the link that worked last. It is updated only after a successful status check.
        /// </summary>
        private ComDeviceType LastSuccessfulComDevice;

        /// <summary>
        /// Holds the error code parsed from the last error reply. `WriteComObjectToController` and
        /// `ReadComObjectFromController` reset it to 0 before each exchange, so after a return of
        /// 2, `GetErrorValue` gives that call's code.
        /// </summary>
        private int ErrorValue;

        #endregion properties

        /// <summary>
        /// Serializes every write/read pair on the active transport. C# `lock` is reentrant on the
        /// same thread, so public methods such as `Reset` can call `Connect`, `GetKOValue` and
        /// `WriteToController` while already holding it.
        /// </summary>
        private readonly Object WriteReadLocker = new Object();
        /// <summary>
        /// Guards only the `ComPort` and `ComDevice` backing fields; it is separate from the
        /// command lock, so these can be read while an exchange is in progress.
        /// </summary>
        private readonly Object DataLocker = new Object();

        public event Action<object, LogMessageEventArgs> OnLogMessage;

        /// <summary>
        /// Creates all four transports up front, each in its own try block, so one failing
        /// transport does not stop the others from being created. Failures are reported only
        /// through `OnLogMessage`.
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

        /// <summary>
        /// Re-raises the remote transport's log messages with this object as sender, so subscribers
        /// need to listen to one event only.
        /// </summary>
        private void UDPRemoteConnection_OnLogMessage(object sender, LogMessageEventArgs e)
        {
            OnLogMessage?.Invoke(this, e);
        }

        private void LogEvent(string _Message, int _ErrorCode, LogType _EventType = LogType.AppDebug, Exception ex = null)
        {
            OnLogMessage?.Invoke(this,
                                new LogMessageEventArgs()
                                {
                                    Message = _Message,
                                    ErrorCode = _ErrorCode,
                                    EventType = _EventType,
                                    Exception = ex
                                }
                                );
        }

        /// <summary>
        /// Returns the device that answered, or `NONE` after closing every transport. With `AUTO`,
        /// the order is USB, then RS232, then UDP; `UDPRemote` is tried only when named explicitly.
        /// Each branch sets `ComDevice` before probing because `WriteToController` and
        /// `ReadFromController` route by that property. Success is decided by `CheckStatus` (or,
        /// for serial, `CheckStatusSerial`) reading the status object.
        /// </summary>
        public ComDeviceType Connect(ComDeviceType _Device = ComDeviceType.NONE)
        {
            lock (WriteReadLocker)
            {
                int status = 0;

                //Wurde ein leerer Parameter uebergeben
                if (_Device == ComDeviceType.NONE)
                {
                    //Setze die letzte erfolgreiche Verbindung
                    _Device = LastSuccessfulComDevice;
                }

                // On success, `SetComDevice` closes the other three transports, so only the
                // answering link stays open.
                if (_Device == ComDeviceType.USB || _Device == ComDeviceType.AUTO)
                {
                    this.ComDevice = ComDeviceType.USB;
                    USBConnection.Connect();
                    if (this.CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.USB);
                        LastSuccessfulComDevice = ComDeviceType.USB;
                        return this.ComDevice;
                    }
                }

                #region comPort handling

                if (_Device == ComDeviceType.RS232 || _Device == ComDeviceType.AUTO)
                {
                    this.ComDevice = ComDeviceType.RS232;
                    // In scan mode, the first port that passes `TryRS232Port` is stored in
                    // `ComPort`, so later calls open it directly instead of scanning again.
                    if (this.ComPort == "AUTO" || String.IsNullOrWhiteSpace(ComPort))
                    {
                        string[] ports = SerialPort.GetPortNames();
                        foreach (string port in ports)
                        {
                            if (port.StartsWith("COM"))
                            {
                                if (this.TryRS232Port(port))
                                {
                                    SetComDevice(ComDeviceType.RS232);
                                    LastSuccessfulComDevice = ComDeviceType.RS232;
                                    this.SetComPort(port);
                                    return this.ComDevice;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.TryRS232Port(this.ComPort))
                        {
                            SetComDevice(ComDeviceType.RS232);
                            LastSuccessfulComDevice = ComDeviceType.RS232;
                            return this.ComDevice;
                        }
                    }
                    // Reached only when no serial port answered; the last port opened by
                    // `TryRS232Port` is closed before UDP is tried.
                    this.SerialConnection?.Close();
                }

                #endregion comPort handling

                if (_Device == ComDeviceType.UDP || _Device == ComDeviceType.AUTO)
                {
                    this.ComDevice = ComDeviceType.UDP;
                    UDPConnection.Connect();
                    if (this.CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.UDP);
                        LastSuccessfulComDevice = ComDeviceType.UDP;
                        return this.ComDevice;
                    }
                }

                // Not part of the `AUTO` sequence: the remote link is probed only when the caller
                // asks for `UDPRemote` (directly, or through the last successful device).
                if (_Device == ComDeviceType.UDPRemote)
                {
                    this.ComDevice = ComDeviceType.UDPRemote;
                    UDPRemoteConnection.Connect();
                    if (this.CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.UDPRemote);
                        LastSuccessfulComDevice = ComDeviceType.UDPRemote;
                        return this.ComDevice;
                    }
                }

                // `NONE` differs from every transport type, so this closes all four transports and
                // leaves `ComDevice` as `NONE`, which makes later object reads and writes return 0
                // at once.
                SetComDevice(ComDeviceType.NONE);
                return this.ComDevice;
            }
        }

        /// <summary>
        /// Asks the active transport to clear its pending data. USB and `NONE` have no case here,
        /// so the call does nothing for them.
        /// </summary>
        public void ClearConnection()
        {
            lock (WriteReadLocker)
            {
                switch (this.ComDevice)
                {
                    case ComDeviceType.RS232:
                        this.SerialConnection.ClearConnection();
                        break;

                    case ComDeviceType.UDP:
                        this.UDPConnection.ClearConnection();
                        break;

                    case ComDeviceType.UDPRemote:
                        this.UDPRemoteConnection.ClearConnection();
                        break;
                }               
            }
        }

        /// <summary>
        /// Closes only the transport named by `ComDevice` and clears the cached controller
        /// identification strings. `ComDevice` itself keeps its value.
        /// </summary>
        public void Disconnect()
        {
            lock (WriteReadLocker)
            {
                switch (this.ComDevice)
                {
                    case ComDeviceType.RS232:
                        this.SerialConnection.Close();
                        break;

                    case ComDeviceType.UDP:
                        this.UDPConnection.Close();
                        break;

                    case ComDeviceType.UDPRemote:
                        this.UDPRemoteConnection.Close();
                        break;

                    case ComDeviceType.USB:
                        this.USBConnection.Close();
                        break;
                }

                ARSType = "";
                ARSVersion = "";
                HWConfig = "";
            }
        }

        /// <summary>
        /// Parses ASCII hex digits from the start of the array and stops at the first byte that is
        /// not 0-9, A-F or a-f. So "1A:..." yields 1*16+10 = 26, and an empty array yields 0.
        /// Callers rely on this stop to read a field that is followed by ':' or CR. A null array
        /// throws inside the try and is rethrown wrapped in `itemException`.
        /// </summary>
        public static int HexToInt(Byte[] InputString)
        {
            try
            {
                int rc = 0;
                int bl;
                char ch;

                for (int k = 0; k < InputString.Length; k++)
                {
                    ch = Convert.ToChar(InputString[k]);
                    if ((ch >= 48) && (ch <= 57))
                        bl = (int)(ch - 48);
                    else if ((ch >= 65) && (ch <= 70))
                        bl = (int)(ch - 65 + 10);
                    else if ((ch >= 97) && (ch <= 102))
                        bl = (int)(ch - 97 + 10);
                    else
                        break;
                    // Each digit shifts the result four bits; past eight digits, the earliest
                    // digits are shifted out of the 32-bit int. Eight digits starting with 8-F
                    // give a negative number.
                    rc <<= 4;
                    rc |= bl;
                }
                return (rc);
            }
            catch (Exception err)
            {
                throw new itemException("Invalid number conversion in htoi - Wrong format", err);
            }
        }

        /// <summary>
        /// Same effect as `SetComPort`; the value takes effect on the next `Connect`, not on an
        /// already open port.
        /// </summary>
        public void SetRS232Port(string portname)
        {
            this.ComPort = portname;
        }

        /// <summary>
        /// Passed on only if the USB transport was created; otherwise the call is ignored.
        /// </summary>
        public void SetUSBIndex(int USBIndex)
        {
            this.USBConnection?.SetUSBIndex(USBIndex);
        }

        public void SetRemoteServerConnection(string IP, int Port, int AxisID, string UserName, string UserPass, string Token)
        {
            this.UDPRemoteConnection?.SetRemoteServerConnection(IP, Port, AxisID, UserName, UserPass, Token);
        }

        public void SetBluetoothIndex(int BluetoothIndex)
        {
        }

        public void SetUDPIPAddress(String IP, int Port)
        {
            this.UDPConnection.SetUDPIPAddress(IP, Port);
        }

        /// <summary>
        /// Sets the UDP transport's `SendFWDData` flag; the argument defaults to true.
        /// </summary>
        public void SetUDPForwardMessageMode(Boolean IsFwdMode = true)
        {
            this.UDPConnection.SendFWDData = IsFwdMode;
        }        

        /// <summary>
        /// Closes every created transport except the one named, then records it as the active
        /// device. Passing `NONE` closes all of them. Later writes and reads are routed by the
        /// value stored here.
        /// </summary>
        public void SetComDevice(ComDeviceType _ComDevice)
        {
            lock (WriteReadLocker)
            {
                if (_ComDevice != ComDeviceType.RS232)
                    this.SerialConnection?.Close();

                if (_ComDevice != ComDeviceType.UDP)
                    this.UDPConnection?.Close();

                if (_ComDevice != ComDeviceType.UDPRemote)
                    this.UDPRemoteConnection?.Close();

                if (_ComDevice != ComDeviceType.USB)
                    this.USBConnection?.Close();
            }

            this.ComDevice = _ComDevice;
        }        

        public void SetComPort(string _ComPort)
        {
            this.ComPort = _ComPort;
        }

        /// <summary>
        /// Asks the controller to switch baud rate first, and changes the local serial port rate
        /// only after the controller replies "OK!". Then it clears stale input and sends one BOOT
        /// query at the new rate. It returns true once the controller has accepted, whatever that
        /// query answers.
        /// </summary>
        public bool SetBaudrate(int Baudrate)
        {
            lock (WriteReadLocker)
            {
                if (SendBaudrate(Baudrate))
                {
                    this.SerialConnection._serialPort.BaudRate = Baudrate;
                    this.ClearConnection();
                    this.GetBoot();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Sends the command without reading a reply, so any answer stays in the transport for the
        /// next read.
        /// </summary>
        public void SetBootBaudrate()
        {
            this.WriteToController("B115200\r");
        }

        /// <summary>
        /// Read without a lock; the value belongs to the most recent object read or write.
        /// </summary>
        public int GetErrorValue()
        {
            return ErrorValue;
        }

        #region ARS Parameter

        /// <summary>
        /// True only when the reply begins with the 12 characters "APPLICATION\r".
        /// `CheckStatusSerial` uses this query to test whether the current baud rate gets a
        /// readable answer.
        /// </summary>
        public bool GetBoot()
        {
            lock (WriteReadLocker)
            {
                string buf = "BOOT?\r";
                this.WriteToController(buf);

                this.ReadFromController(ref buf);
                if (buf.Length >= 12 && buf.Substring(0, 12) == "APPLICATION\r")
                    return true;

                return false;
            }
        }

        public bool GetARSType()
        {
            lock (WriteReadLocker)
            {
                string buf = "TYP?\r";
                this.WriteToController(buf);

                Int32 n = this.ReadFromController(ref buf);
                // The reply must be exactly 9 characters and start with "TYP:". The four
                // characters after the prefix are stored, e.g. "TYP:" plus 4 characters plus one
                // terminator.
                if (n == 9 && buf.StartsWith("TYP:") == true)
                {
                    ARSType = buf.Substring(4, 4);
                    return true;
                }

                return false;
            }
        }

        public bool GetHWConfig()
        {
            lock (WriteReadLocker)
            {
                string buf = "HWCFG?\r";
                this.WriteToController(buf);

                Int32 n = this.ReadFromController(ref buf);
                // Accepted only as a 15-character reply: the 6-character "HWCFG:" prefix, 8 stored
                // characters and one terminator.
                if (n == 15 && buf.StartsWith("HWCFG:"))
                {
                    HWConfig = buf.Substring(6, 8);
                    return true;
                }

                return false;
            }
        }

        public bool GetSWVersion()
        {
            lock (WriteReadLocker)
            {
                string buf = "VERSSOFT?\r";
                this.WriteToController(buf);

                int n = this.ReadFromController(ref buf);
                // Length is checked first so the 9-character substring is taken only from a
                // 19-character reply: "VERSSOFT:", 9 stored characters and one terminator.
                if (n == 19 && "VERSSOFT:" == buf.Substring(0, 9))
                {
                    ARSVersion = buf.Substring(9, 9);
                    return true;
                }

                return false;
            }
        }

        public bool SendBaudrate(int Baudrate)
        {
            lock (WriteReadLocker)
            {
                // For example, 115200 becomes "BAUD115200\r". Only the first three reply
                // characters are checked for "OK!".
                string buf = String.Format("BAUD{0}\r", Baudrate);
                this.WriteToController(buf);

                this.ReadFromController(ref buf);
                if (buf.Substring(0, 3) == "OK!")
                    return true;

                return false;
            }
        }

        public bool SaveParams()
        {
            lock (WriteReadLocker)
            {
                string buf = "SAVE!\r";
                this.WriteToController(buf);

                int n, timeOut = 0;
                // Runs at most 49 reads (the counter goes 1 through 49). Each read waits as long
                // as the transport's read allows, so the total wait depends on that timeout.
                // Success needs a 6-character reply starting with "DONE.".
                while (++timeOut < 50)
                {
                    n = this.ReadFromController(ref buf);
                    if (n == 6 && buf.Substring(0, 5) == "DONE.")
                        return true;
                }

                return false;
            }
        }

        public bool Reset()
        {
            lock (WriteReadLocker)
            {
                string buf = "RESET!\r";
                this.WriteToController(buf);

                // The controller restarts after this command, so the link is given 3 seconds
                // before reconnecting is tried.
                Thread.Sleep(3000);

                int timeout = 0;
                // Up to 19 reconnect attempts 250 ms apart. Each attempt calls `Connect` with
                // `NONE`, which reuses `LastSuccessfulComDevice`. Including the first pause, that
                // is at least about 7.75 seconds before giving up. The nested lock is the same
                // reentrant monitor.
                while (++timeout < 20)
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

        /// <summary>
        /// Same send, wait and reconnect sequence as `Reset`, but with the INIT command.
        /// </summary>
        public bool Init()
        {
            lock (WriteReadLocker)
            {
                string buf = "INIT!\r";
                this.WriteToController(buf);

                Thread.Sleep(3000);

                int timeout = 0;
                while (++timeout < 20)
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

        #endregion ARS Parameter

        #region write/read methods

        /// <summary>
        /// This is the most trivial function of the communication library, it is responsible
        /// for writing values to objects in the node operation mode. You need to send a valid
        /// value, the identification (number), a valid index and the datatype of the object.
        /// 
        /// It returns 0 if the serial communication failed.
        /// It returns 1 if the value was successfully set and the device returned an OK.
        /// It returns 2 if the device returned an ErrorValue, which can be catched using GetErrorValue().
        /// Any unexpected feature while parsing or interpreting the ARS response will cause it to return 3.
        /// </summary>
        /// <param name="Value">A valid value that you wish to send</param>
        /// <param name="Register"></param>
        /// <param name="Nr">Main index of the object that you wish to access</param>
        /// <param name="k">Subindex of the object that you wish to access</param>
        /// <param name="DataSize">1 (8bit) 2 (16bit) other (32bit)</param>
        /// <returns>int as described above</returns>
        public int WriteComObjectToController(RegisterType Register, int Nr, int k, int Value, byte DataSize)
        {
            lock (WriteReadLocker)
            {
                int res;

                // With no active transport, nothing is sent and 0 is returned, the same code as a
                // failed exchange.
                if ((int)this.ComDevice == (int)ComDeviceType.NONE)
                    return 0;

                // Cleared here so that a return of 2 always pairs with an error code from this
                // call, not an older one.
                ErrorValue = 0;

                // `DataSize` is used only on the CAN path, where it chooses the width of the hex
                // value; the other path always sends eight hex digits.
                if (Register == RegisterType.CAN)
                    res = SetSDOValue((ushort)Nr, (byte)k, Value, DataSize);
                else
                    res = SetKOValue(Nr, k, Value);

                return res;
            }
        }

        /// <summary>
        /// This is the most trivial function of the read library - read.
        /// It gets a reference of an int as its storage, along with data about the object.
        /// It requires an OK being replied by the device, otherwise it will not do anything.
        /// 
        /// It returns 0 if the serial communication failed.
        /// It returns 1 if the value was successfully read as an integer and stored successfully.
        /// It returns 2 if the device returned an ErrorValue, which can be catched using GetErrorValue().
        /// Any unexpected feature while parsing or interpreting the ARS response will cause it to return 3.
        /// </summary>
        /// <param name="Register">Node/Device - identification of the object</param>
        /// <param name="Specifier">'R' for Non-volatile Object_Set and 'r' for RAM-Object</param>
        /// <param name="Nr">Main index of the object that you wish to access</param>
        /// <param name="k">Subindex of the object that you wish to access</param>
        /// <param name="Value"></param>
        /// <returns>int as described above</returns>
        public int ReadComObjectFromController(RegisterType Register, char Specifier, int Nr, int k, ref int Value)
        {
            lock (WriteReadLocker)
            {
                if ((int)this.ComDevice == (int)ComDeviceType.NONE)
                    return 0;

                ErrorValue = 0;

                if (Register == RegisterType.CAN)
                {
                    // CAN objects are read only with 'R'; any other specifier returns 3 without
                    // sending anything.
                    if (Specifier != 'R')
                        return 3;

                    // The data size detected from the reply length is discarded here; callers get
                    // only the value.
                    int DataType = 0;
                    return GetSDOValue((ushort)Nr, (byte)k, ref Value, ref DataType);
                }
                else
                    return GetKOValue(Specifier, (short)Nr, (byte)k, ref Value);
            }
        }

        /// <summary>
        /// The record is sent after a "FWDS:" prefix. A carriage return is added only on RS232; the
        /// other transports send the bare text. A wait-for-flash reply (-2) is turned into the
        /// final flash status by polling `GetFlashError`.
        /// </summary>
        public int SendS0Record(string S0Record)
        {
            lock (WriteReadLocker)
            {
                string buf = "FWDS:" + S0Record;
                if (this.ComDevice == ComDeviceType.RS232)
                {
                    buf = buf + "\r";
                }
                this.WriteToController(buf);

                this.ReadFromController(ref buf);
                int res = GetFWDError(buf);

                if (res == -2)
                    res = GetFlashError();

                return res;
            }
        }

        public int SendSRecord(string SRecord)
        {
            lock (WriteReadLocker)
            {
                // The record length is sent as four uppercase hex digits before the data, e.g. a
                // 20-character record gives "FWDT:0014" followed by the record.
                string sLen = String.Format("{0:X4}", SRecord.Length);
                string buf = "FWDT:" + sLen + SRecord;

                if (this.ComDevice == ComDeviceType.RS232)
                {
                    buf = buf + "\r";
                }

                this.WriteToController(buf);

                this.ReadFromController(ref buf);
                int res = GetFWDError(buf);

                // When the controller asks to wait for flashing and the flash status then reports
                // no error, the same record is sent again through a recursive call, and that
                // attempt's result is returned. A flash error is returned without resending.
                if (res == -2)
                {
                    res = GetFlashError();
                    if (res == 0)
                    {
                        res = SendSRecord(SRecord);
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Ends the forwarding sequence with the same wait-for-flash handling as `SendS0Record`;
        /// the result is 0 for success, a positive error code, or -1.
        /// </summary>
        public int SendForwardEnd()
        {
            lock (WriteReadLocker)
            {
                string buf = "FWDE";
                if (this.ComDevice == ComDeviceType.RS232)
                {
                    buf = buf + "\r";
                }

                this.WriteToController(buf);

                this.ReadFromController(ref buf);
                int res = GetFWDError(buf);

                if (res == -2)
                    res = GetFlashError();

                if (res != 0)
                    return res;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Cancels forwarding. The reply is only decoded, so a wait-for-flash reply is returned as
        /// -2 without polling.
        /// </summary>
        public int SendForwardCancel()
        {
            lock (WriteReadLocker)
            {
                string buf = "FWDC";
                if (this.ComDevice == ComDeviceType.RS232)
                {
                    buf = buf + "\r";
                }

                this.WriteToController(buf);

                this.ReadFromController(ref buf);
                return GetFWDError(buf);
            }
        }

        #endregion write/read methods

        #region private methods

        /// <summary>
        /// Returns the transport's write result. With `NONE`, or any device without a case, nothing
        /// is sent and 0 is returned.
        /// </summary>
        private int WriteToController(string Buffer)
        {
            lock (WriteReadLocker)
            {
                int rc = 0;

                switch (this.ComDevice)
                {
                    case ComDeviceType.RS232:
                        rc = this.SerialConnection.WriteToSerialPort(Buffer);
                        break;

                    case ComDeviceType.UDP:
                        rc = this.UDPConnection.WriteToUDPSocket(Buffer);
                        break;

                    case ComDeviceType.UDPRemote:
                        rc = this.UDPRemoteConnection.WriteToTCPSocket(Buffer);
                        break;

                    case ComDeviceType.USB:
                        rc = this.USBConnection.WriteToUSBPort(Buffer);
                        break;
                }

                return rc;
            }
        }

        /// <summary>
        /// Replaces `Buffer` with the reply and returns the transport's result, which callers treat
        /// as the reply length (0 = nothing received). For `NONE`, the buffer is left unchanged and
        /// 0 is returned.
        /// </summary>
        private int ReadFromController(ref string Buffer)
        {
            lock (WriteReadLocker)
            {
                int rc = 0;

                switch (this.ComDevice)
                {
                    case ComDeviceType.RS232:
                        rc = this.SerialConnection.ReadFromSerialPort(ref Buffer);
                        break;

                    case ComDeviceType.UDP:
                        rc = this.UDPConnection.ReadFromUDPSocket(ref Buffer);
                        break;

                    case ComDeviceType.UDPRemote:
                        rc = this.UDPRemoteConnection.ReadFromTCPSocket(ref Buffer);
                        break;

                    case ComDeviceType.USB:
                        rc = this.USBConnection.ReadFromUSBPort(ref Buffer);
                        break;
                }
                return rc;
            }
        }

        #region canopen methods

        /// <summary>
        /// Writes a CAN object and returns 0 (nothing received), 1 (controller echoed the
        /// subindex), 2 (controller sent an error code, now in `ErrorValue`) or 3 (any other reply,
        /// or an exception, which is logged).
        /// </summary>
        private int SetSDOValue(ushort Index, byte SubIndex, int Value, int DataType)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    //Send SDO data
                    string buf = string.Format("={0:X4}{1:X2}:", Index, SubIndex);

                    string valbuf;
                    // Sizes 1 and 2 mask the value to 8 or 16 bits; any other size sends all 32
                    // bits as eight hex digits. For example, index 0x1234, subindex 2, value 5 and
                    // size 2 give "=123402:0005\r".
                    if (DataType == 1)
                        valbuf = string.Format("{0:X2}\r", Value & 0xFF);
                    else if (DataType == 2)
                        valbuf = string.Format("{0:X4}\r", Value & 0xFFFF);
                    else
                        valbuf = string.Format("{0:X8}\r", Value);

                    buf += valbuf;
                    // The request length is kept because a valid reply, with its trailing CR
                    // removed, must be exactly one character shorter than the request.
                    int len = this.WriteToController(buf);

                    //Read result
                    int reslen = 0;
                    reslen = this.ReadFromController(ref buf);

                    //Check writing
                    if (reslen == 0)
                    {
                        return 0;
                    }
                    // A trailing CR is removed from both the reply and its length, so the length
                    // comparison below counts the same characters either way.
                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        reslen--;
                    }
                    // A reply of any other length skips the checks and ends in a return of 3
                    // without a log entry.
                    if (reslen == len - 1)
                    {
                        byte[] bbuf = null;
                        // For an echo such as "=123402:0005", parsing from index 5 reads "02" and
                        // stops at ':', giving 2. Only a match with the requested subindex returns
                        // 1; a mismatch falls through to 3.
                        if (buf.Substring(0, 1) == "=")
                        {
                            //Check SubIndex
                            bbuf = Encoding.ASCII.GetBytes(buf.Substring(5));
                            try
                            {
                                if (ParametrierConnection.HexToInt(bbuf) == SubIndex)
                                {
                                    return 1;
                                }
                            }
                            catch (Exception err)
                            {
                                LogEvent("Invalid number conversion in HexToInt - Wrong format", 20, LogType.Error, err);
                                return 3;
                            }
                        }
                        else if (buf.Substring(0, 1) == "!")
                        {
                            // An error reply is '!' followed by hex digits; the parsed number
                            // becomes `ErrorValue`.
                            bbuf = Encoding.ASCII.GetBytes(buf.Substring(1));
                            try
                            {
                                ErrorValue = ParametrierConnection.HexToInt(bbuf);
                            }
                            catch (Exception err)
                            {
                                LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err);
                                return 3;
                            }

                            return 2;
                        }
                        else
                            throw new itemException("SDO write reply had wrong length and was not recognized.");
                    }
                }
            }
            catch (Exception err)
            {
                LogEvent("SDO Write Exception", 25, LogType.Error, err);
            }

            // Reached after a logged exception or any reply that was not accepted above.
            return 3;
        }

        /// <summary>
        /// Reads a CAN object and uses the same 0/1/2/3 result codes as `SetSDOValue`. On success,
        /// `Value` gets the hex value and `DataType` the width inferred from the reply length.
        /// </summary>
        private int GetSDOValue(ushort Index, byte SubIndex, ref int Value, ref int DataType)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string buf;
                    // Subindex 0 is requested with the index alone, e.g. "?1234\r"; other
                    // subindices add two hex digits, e.g. "?123402\r".
                    if (SubIndex == 0)
                        buf = string.Format("?{0:X4}\r", Index);
                    else
                        buf = string.Format("?{0:X4}{1:X2}\r", Index, SubIndex);

                    this.WriteToController(buf);
                    int reslen = this.ReadFromController(ref buf);

                    //Check writing
                    if (reslen == 0)
                    {
                        return 0;
                    }
                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        reslen--;
                    }

                    // The reply layout is '=', 4 index digits, 2 subindex digits, ':' and the
                    // value from index 8. The subindex at index 5 must match the request, or the
                    // method falls through to 3 without a log entry.
                    if (buf.Substring(0, 1) == "=")
                    {
                        //Check SubIndex and read Value
                        byte[] bbuf = Encoding.ASCII.GetBytes(buf.Substring(5));
                        try
                        {
                            if (ParametrierConnection.HexToInt(bbuf) == SubIndex)
                            {
                                bbuf = Encoding.ASCII.GetBytes(buf.Substring(8));
                                Value = ParametrierConnection.HexToInt(bbuf);

                                //Get DATATYPE
                                DataType = 0;
                                // Reply lengths without the CR: 10 means 2 value digits (8-bit),
                                // 12 means 4 digits (16-bit), 16 means 8 digits (32-bit). Any
                                // other length leaves `DataType` at 0 but still returns 1.
                                if (reslen == 10)
                                {
                                    DataType = (int)RegisterDataSize.Int8;
                                }
                                else if (reslen == 12)
                                {
                                    DataType = (int)RegisterDataSize.Int16;
                                }
                                else if (reslen == 16)
                                {
                                    DataType = (int)RegisterDataSize.Int32;
                                }
                                return 1;
                            }
                        }
                        catch (Exception err)
                        {
                            LogEvent("Invalid number conversion - Wrong format", 29, LogType.Error, err);
                            return 3;
                        }
                    }
                    else if (buf.Substring(0, 1) == "!")
                    {
                        //Check and set ErroValue
                        byte[] bbuf = Encoding.ASCII.GetBytes(buf.Substring(1));
                        try
                        {
                            ErrorValue = ParametrierConnection.HexToInt(bbuf);
                        }
                        catch (Exception err)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err);
                            return 3;
                        }

                        return 2;
                    }
                    else
                        throw new itemException("SDO read reply had wrong length and was not recognized.");
                }
            }
            catch (Exception err)
            {
                LogEvent("SDO Read Exception", 27, LogType.Error, err);
            }

            return 3;
        }

        #endregion canopen methods

        #region node operation methods

        /// <summary>
        /// Writes a node object. The result is 1 for an "OK!" reply, 2 for an error reply (code
        /// stored in `ErrorValue`), 0 when nothing arrived, and 3 for anything else or a logged
        /// exception.
        /// </summary>
        private int SetKOValue(int Nr, int k, int Value)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string buf;
                    // Without a subindex the request is "OW:" + 4 hex digits of `Nr` + ':' + 8 hex
                    // digits of the value; with one, a single decimal digit of `k` and a ':' come
                    // first, e.g. "OW:1:1234:0000000A\r".
                    if (k == 0)
                        buf = string.Format("OW:{0:X4}:{1:X8}\r", Nr, Value);
                    else
                        buf = string.Format("OW:{0:D1}:{1:X4}:{2:X8}\r", k, Nr, Value);

                    this.WriteToController(buf);
                    int len = this.ReadFromController(ref buf);

                    //Check writing
                    if (len == 0)
                    {
                        return 0;
                    }
                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        len--;
                    }

                    // An error reply is 11 characters with ':' at index 2; the hex digits from
                    // index 3 become `ErrorValue`. A reply shorter than three characters throws
                    // inside the try and ends as a logged 3.
                    if (buf.Substring(0, 3) == "OK!")
                    {
                        return 1;
                    }
                    else if (len == 11 && buf.Substring(2, 1) == ":")
                    {
                        //Init ErroValue
                        byte[] bbuf = Encoding.ASCII.GetBytes(buf.Substring(3));
                        try
                        {
                            ErrorValue = ParametrierConnection.HexToInt(bbuf);
                        }
                        catch (Exception err)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err);
                            return 3;
                        }

                        return 2;
                    }
                    else
                        throw new itemException("KO write reply had wrong length and was not recognized.");
                }
            }
            catch (Exception err)
            {
                LogEvent("KO Write Exception", 26, LogType.Error, err);
            }

            return 3;
        }

        /// <summary>
        /// Gets a variable of a node operation device
        /// </summary>
        /// <param name="Specifier">'R' for reading a saved shadow value 'r' for reading a RAM value</param>
        /// <param name="Nr">Identification number of main register</param>
        /// <param name="k">Identification number of sub register. 0 if no sub register is present.</param>
        /// <param name="Value">Return value</param>
        /// <returns>0 if nothing was received, 1 if a normal response (OK), 2 if an error occured (ErrorCode), 3 if an error occured during communicating</returns>
        private int GetKOValue(char Specifier, int Nr, int k, ref int Value)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string buf;
                    // `Specifier` goes right after 'O', giving for example "OR:1234\r", or
                    // "OR:1:1234\r" when a subindex is given.
                    if (k == 0)
                        buf = string.Format("O{0}:{1:X4}\r", Specifier, Nr);
                    else
                        buf = string.Format("O{0}:{1:D1}:{2:X4}\r", Specifier, k, Nr);

                    WriteToController(buf);
                    int len = this.ReadFromController(ref buf);

                    //Check writing
                    if (len == 0)
                    {
                        return 0;
                    }
                    // The CR is stripped so that the 13-character and 11-character layouts below
                    // are compared without it.
                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        len--;
                    }

                    // A value reply is 4 hex digits echoing `Nr`, ':' and 8 hex value digits, e.g.
                    // "000F:00000001" for object 15 gives 1.
                    if (len == 13 && buf.Substring(4, 1) == ":")
                    {
                        //Check and read Value
                        byte[] bbuf = Encoding.ASCII.GetBytes(buf);
                        try
                        {
                            // Parsing the whole reply stops at the ':' and so yields only the
                            // echoed object number; `k` is reused to hold it. A mismatch skips the
                            // value and ends in a return of 3.
                            k = ParametrierConnection.HexToInt(bbuf);
                            if (k == Nr)
                            {
                                bbuf = Encoding.ASCII.GetBytes(buf.Substring(5));
                                Value = ParametrierConnection.HexToInt(bbuf);
                                return 1;
                            }
                        }
                        catch (Exception err)
                        {
                            LogEvent("Invalid number conversion - Wrong format", 29, LogType.Error, err);
                            return 3;
                        }
                    }
                    else if (len == 11 && buf.Substring(2, 1) == ":")
                    {
                        //Init ErroValue
                        byte[] bbuf = Encoding.ASCII.GetBytes(buf.Substring(3));
                        try
                        {
                            ErrorValue = ParametrierConnection.HexToInt(bbuf);
                        }
                        catch (Exception err)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err);
                            return 3;
                        }

                        return 2;
                    }
                    else
                        throw new itemException("KO returned had wrong length and was not recognized.");
                }
            }
            catch (Exception err)
            {
                LogEvent("KO Read Exception", 28, LogType.Error, err);
            }

            return 3;
        }

        #endregion node operation methods

        /// <summary>
        /// Reads two diagnosis telegrams, send first and then receive, and returns 1 only if both
        /// were read. If the first fails, the method returns 0 and leaves `ReadTelegram` unchanged.
        /// Exceptions are logged with code 51 and also give 0.
        /// </summary>
        public int GetTelegramData(ref string ReadTelegram, ref string SendTelegram)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string buf = "";
                    string cmd = "DS:4:01\r"; // Diagnosis send mem 4 objekt 01
                    WriteToController(cmd);

                    // A reply is accepted if it is longer than 10 characters and is not just the
                    // command echoed back. The text from index 8 up to the first CR is kept. A
                    // reply without a CR gives a negative length, which throws and is caught
                    // below.
                    if (this.ReadFromController(ref buf) > 10 && buf.StartsWith(cmd) != true)
                        SendTelegram = buf.Substring(8, buf.IndexOf("\r") - 8);
                    else
                        return 0;

                    // The buffer is emptied before the second query so that the first reply is not
                    // read back.
                    buf = "";
                    cmd = "DR:4:01\r"; // Diagnosis receive mem 4 objekt 01
                    this.WriteToController(cmd);

                    if (this.ReadFromController(ref buf) > 10 && buf.StartsWith(cmd) != true)
                        ReadTelegram = buf.Substring(8, buf.IndexOf("\r") - 8);
                    else
                        return 0;

                    return 1;
                }

            }
            catch (Exception err)
            {
                LogEvent("Telegram Read Exception", 51, LogType.Error, err);
            }

            return 0;
        }       

        /// <summary>
        /// Check if the com interface is available and is accepting input
        /// by reading the actual status object of the device.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private bool CheckStatus(ref int status)
        {
            //Actual status object
            if (this.GetKOValue('R', 15, 1, ref status) == 1)
                return true;

            // Any result other than 1 (nothing received, an error reply, or a parse failure)
            // counts as "not reachable". `Connect` relies on this to move on to the next
            // transport.
            return false;
        }

        /// <summary>
        /// Searches for a baud rate at which the controller answers the BOOT query. It tries the
        /// current rate, then 115200, 57600, 38400, 28800, 19200 and 14400, and stops at the first
        /// that answers. If none does, it leaves 9600 set without a BOOT query. The status object
        /// decides the result in every case.
        /// </summary>
        private bool CheckStatusSerial(ref int status)
        {
            //Check with the current baudrate
            if (this.GetBoot() == false)
            {
                //Check with default estimation connect with 115200 baudrate
                this.SerialConnection._serialPort.BaudRate = 115200;
                if (this.GetBoot() == false)
                {
                    //Check with SZM flasher estimation connect with 57600 baudrate
                    this.SerialConnection._serialPort.BaudRate = 57600;
                    if (this.GetBoot() == false)
                    {
                        //Check with BTH flasher estimation connect with 38400 baudrate
                        this.SerialConnection._serialPort.BaudRate = 38400;
                        if (this.GetBoot() == false)
                        {
                            //Check with RPU flasher estimation connect with 28800 baudrate
                            this.SerialConnection._serialPort.BaudRate = 28800;
                            if (this.GetBoot() == false)
                            {
                                //Check with old BTH flasher estimation connect with 19200 baudrate
                                this.SerialConnection._serialPort.BaudRate = 19200;
                                if (this.GetBoot() == false)
                                {
                                    //Check with ARS2k direct mode plant config estimation connect with 14400 baudrate
                                    this.SerialConnection._serialPort.BaudRate = 14400;
                                    if (this.GetBoot() == false)
                                    {
                                        //Fall back to 9600 baudrate
                                        this.SerialConnection._serialPort.BaudRate = 9600;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs even when no rate answered the BOOT query, so the last attempt at 9600 is still
            // this status read.
            if (this.GetKOValue('R', 15, 1, ref status) == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Any exception while opening the port counts as a failure. A port that opened but did not
        /// answer stays open here; `Connect` closes it after the scan.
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
                catch (Exception)
                {
                    return false;
                }

                // Set before probing so that `WriteToController` and `ReadFromController` route
                // the BOOT and status queries to the serial port.
                this.ComDevice = ComDeviceType.RS232;

                if (this.CheckStatusSerial(ref status))
                {
                    // After the controller is found at whatever rate it answered, both sides are
                    // moved to 115200. The port counts as found even if that switch is not
                    // accepted.
                    this.SetBaudrate(115200);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Decodes a forwarding reply into 0 for "OK!", -2 for "OK_WAIT_FLASH!", the parsed code
        /// for "FWDERR:", and -1 for anything else or a parse failure.
        /// </summary>
        private int GetFWDError(string buf)
        {
            lock (WriteReadLocker)
            {
                //Only with RS232
                if (buf[0] == '>')
                {
                    // A leading '>' is dropped so that the same prefixes match on every transport.
                    buf = buf.Substring(1);
                }

                //Ok
                if (buf.Length >= 4 && buf.Substring(0, 3) == "OK!")
                {
                    // "OK!" is accepted only when the reply has at least one more character after
                    // it.
                    return 0;
                }

                //Wait for flash
                if (buf.Length >= 14 && buf.Substring(0, 14) == "OK_WAIT_FLASH!")
                {
                    return -2;
                }

                //Error
                if (buf.Length >= 12 && buf.Substring(0, 7) == "FWDERR:")
                {
                    byte[] bbuf = null;
                    int errcode;
                    // Up to 5 characters after "FWDERR:" are parsed, and parsing stops at the
                    // first non-hex character. For example, "FWDERR:001F\r" gives 31.
                    bbuf = Encoding.ASCII.GetBytes(buf.Substring(7, 5));
                    try
                    {
                        errcode = ParametrierConnection.HexToInt(bbuf);
                    }
                    catch (Exception err)
                    {
                        LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err);
                        return -1;
                    }

                    return errcode;
                }

                //Unknow
                return -1;
            }
        }

        private int GetFlashError()
        {
            lock (WriteReadLocker)
            {
                // As with the other forwarding commands, only RS232 gets a trailing carriage
                // return.
                string buf = "FWD_GET_STATUS";
                if (this.ComDevice == ComDeviceType.RS232)
                {
                    buf = buf + "\r";
                }
                string res = "";
                int stat = -1;
                int err = -1;

                //Waiting for flash to finish
                do
                {
                    this.WriteToController(buf);
                    this.ReadFromController(ref res);

                    try
                    {
                        // The status is the 4 hex digits at index 19 of the reply. A reply shorter
                        // than 23 characters makes `Substring` throw, which is logged and returns
                        // -1.
                        stat = ParametrierConnection.HexToInt(Encoding.ASCII.GetBytes(res.Substring(19, 4)));
                    }
                    catch (Exception err1)
                    {
                        LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err1);
                        return -1;
                    }
                    // Status 1 means polling continues with a one-second pause; 0 ends the loop;
                    // any other value returns -1 at once.
                    if (stat == 1) //Still Flashing
                    {
                        Thread.Sleep(1000);
                    }
                    else if (stat != 0) //FlashError
                    {
                        return -1;
                    }
                }
                while (stat == 1);

                //Check the possible error code if there is one
                try
                {
                    // The error code is the 4 hex digits at index 15 of the last status reply,
                    // read only after the status has reached 0.
                    err = ParametrierConnection.HexToInt(Encoding.ASCII.GetBytes(res.Substring(15, 4)));
                }
                catch (Exception err2)
                {
                    LogEvent("Invalid number conversion in HexToInt - Wrong format", 29, LogType.Error, err2);
                    return -1;
                }

                // A positive code gets bit 16 set, e.g. 5 becomes 5 | 65536 = 65541. A code of 0
                // is returned as 0, which tells `SendSRecord` to resend.
                if (err > 0)
                    return (err | (1 << 16));

                return err;
            }
        }

        #endregion private methods
    }
}
