using item.Shared;
using itemProductsList;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore
    {
        #region Public methods
        #region Detection and Connection related methods
        /// <summary>
        /// Attempts to detect what kind of controllers are connected 
        /// to the host computer - this is done by looking for configuration ports (for the serial ones)
        /// or by emitting battery operated mode requests (for the UDP versions...). If a controller is in
        /// battery operated mode it will report the serial number, if not, we MIGHT detect MORE 
        /// than one device...
        /// </summary>
        public async Task<Dictionary<String, ConnectionInfo>> DetectILMUHardwareAsync(List<String> IP, List<int> Port)
        {
            return await TaskConverter.ToTaskAsync<Dictionary<String, ConnectionInfo>>(() => { return DetectILMUHardware(IP, Port); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Attempts to detect what kind of controllers are connected 
        /// to the host computer - this is done by looking for configuration ports (for the serial ones)
        /// or by emitting battery operated mode requests (for the UDP versions...). If a controller is in
        /// battery operated mode it will report the serial number, if not, we MIGHT detect MORE 
        /// than one device...
        /// </summary>
        public Dictionary<string, ConnectionInfo> DetectILMUHardware(List<string> IP, List<int> Port)
        {
            if (Monitor.TryEnter(DetectionLocker))
            {
                try
                {
                    // Always disconnect!
                    Disconnect();
                    // Switch to only watch mode...
                    ControllerCoreMode OldMode = ServiceMode; ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
                    // Create the return dictionary
                    Dictionary<string, ConnectionInfo> Result = new Dictionary<string, ConnectionInfo>();
                    // Detect USB FIRST this is the best performing one...
                    DetectILMUDevices_USB(Result);
                    // Detect Serial SECOND this has the longest timeout in general...
                    DetectILMUDevices_Serial(Result);
                    // Detect UDP LAST, this has the shortest timeout...
                    DetectILMUDevices_UDP(IP, Port, Result);
                    // Switch back to previous mode...
                    ServiceMode = OldMode;
                    // All done.
                    return Result;
                }
                finally
                {
                    Monitor.Exit(DetectionLocker);
                }
            }
            return null;
        }
        /// <summary>
        /// Attempts to detect what kind of controllers are connected 
        /// to the host computer - this is done by looking for UDP controllers which
        /// use Auto-IP addresses only. UDP controllers are only detected if they are
        /// reporting a serial number and they have a fixed IP address of 169.254.x.y...
        /// </summary>
        public async Task<Dictionary<String, ConnectionInfo>> DetectILMUHardwareByAutoIPAsync()
        {
            return await TaskConverter.ToTaskAsync<Dictionary<String, ConnectionInfo>>(() => { return DetectILMUHardwareByAutoIP(); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Attempts to detect what kind of controllers are connected 
        /// to the host computer - this is done by looking for UDP controllers which
        /// use Auto-IP addresses only. UDP controllers are only detected if they are
        /// reporting a serial number and they have a fixed IP address of 169.254.x.y...
        /// </summary>
        public Dictionary<string, ConnectionInfo> DetectILMUHardwareByAutoIP()
        {
            if (Monitor.TryEnter(DetectionLocker))
            {
                try
                {
                    // Always disconnect!
                    Disconnect();
                    // Switch to only watch mode...
                    ControllerCoreMode OldMode = ServiceMode; ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
                    // Create the return dictionary
                    Dictionary<string, ConnectionInfo> Result = new Dictionary<string, ConnectionInfo>();
                    // Detect the Auto-IP addresses only...
                    DetectILMUDevices_AutoIP(Result);
                    // Switch back to previous mode...
                    ServiceMode = OldMode;
                    // All done.
                    return Result;
                }
                finally
                {
                    Monitor.Exit(DetectionLocker);
                }
            }
            return null;
        }

        /// <summary>
        /// Handles the situation where we are looking for a specific controller. The
        /// controller with the given serial number is looked for via USB, serial and UDP...
        /// </summary>
        public async Task<ConnectionInfo> FindILMUHardwareAsync(List<string> IP, List<int> Port, uint Serial)
        {
            return await TaskConverter.ToTaskAsync<ConnectionInfo>(() => { return FindILMUHardware(IP, Port, Serial); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Handles the situation where we are looking for a specific controller. The
        /// controller with the given serial number is looked for via USB, serial and UDP...
        /// </summary>
        public ConnectionInfo FindILMUHardware(List<string> IP, List<int> Port, uint Serial)
        {
            lock (DetectionLocker)
            {
                ControllerCoreMode OldMode = ServiceMode;
                try
                {
                    // Always disconnect!
                    Disconnect();
                    // Switch to only watch mode...
                    OldMode = ServiceMode; ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
                    // Detect USB FIRST this is the best performing one...
                    {
                        ConnectionInfo cf = FindILMUDevice_USB(Serial);
                        if (cf != null)
                        {
                            ServiceMode = OldMode;
                            return cf;
                        }
                    }
                    // Detect Serial SECOND this has the longest timeout in general...
                    {
                        ConnectionInfo cf = FindILMUDevice_Serial(Serial);
                        if (cf != null)
                        {
                            ServiceMode = OldMode;
                            return cf;
                        }
                    }
                    // Detect UDP LAST, this has the shortest timeout...
                    ConnectionInfo ci = FindILMUDevice_UDP(IP, Port, Serial);
                    ServiceMode = OldMode;
                    return ci;
                }
                catch (Exception) { /* absorb a pending connection request */ ServiceMode = OldMode; }
            }
            return null;
        }
        /// <summary>
        /// Checks whether the controller reachable via the given connection URL
        /// has the given serial number...
        /// </summary>
        public async Task<bool> ExistsSerialAtURLAsync(string URL, uint Serial)
        {
            return await TaskConverter.ToTaskAsync<bool>(() => { return ExistsSerialAtURL(URL, Serial); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Checks whether the controller reachable via the given connection URL
        /// has the given serial number...
        /// </summary>
        public bool ExistsSerialAtURL(string URL, uint Serial)
        {
            lock (DetectionLocker)
            {
                ControllerCoreMode OldMode = ServiceMode;
                try
                {
                    bool ret = false;
                    // Always disconnect!
                    Disconnect();
                    // Switch to only watch mode...
                    OldMode = ServiceMode; ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
                    ConnectionURL URI = ConnectionURL.Parse(URL);
                    {
                        Connection.SetRS232Port(URI.COMPort);
                        Connection.SetUDPIPAddress(URI.IP, URI.Port);
                        if (Connection.Connect(URI.ConnectMethod) != ComStatus.OFFLINE)
                            ret = GetConnectionSerial() == Serial;
                    }

                    ServiceMode = OldMode;
                    return ret;
                }
                catch (Exception) { /* absorb a pending connection request */ ServiceMode = OldMode; }
            }
            return false;
        }
        #endregion

        #region Error related methods
        /// <summary>
        /// Clears all warnings and errors...
        /// </summary>
        public async Task<LogErrorCodes> ClearWarningsAndErrorsAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return ClearWarningsAndErrors(); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Clears all warnings and errors...
        /// </summary>
        public LogErrorCodes ClearWarningsAndErrors()
        {
            // Clear local copy...
            CurrentErrorCodes = new List<string>();
            ErrorsReported?.Invoke(this, CurrentErrorCodes);
            // Clear remote copy...
            LogErrorCodes lec = WriteComObject(ComObjectType.CLEARWARNINGS,
                (object)(int)1);
            ExecuteAndMergeError(ref lec, WriteComObject(ComObjectType.CLEARERRORS,
                (object)(int)1));
            // Exit OK...
            return lec;
        }
        /// <summary>
        /// Reads the ErrorDump from the currently connected ILMU...
        /// </summary>
        public async Task<LogErrorCodes> DumpErrorsAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return DumpErrors(); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Reads the ErrorDump from the currently connected ILMU...
        /// </summary>
        public LogErrorCodes DumpErrors()
        {
            // Write the error dump into a file, which will contain the last error mirror - that is
            // useful for debugging purposes (SERVICE)...
            int RetCode = 0;
            ErrorDump Dump = ReadErrorDump();
            Dump.SerializeToXML("ErrorDumpLog.xml");
            // Done...
            return (LogErrorCodes)RetCode;
        }
        /// <summary>
        /// Reads the ErrorDump from the currently connected ILMU...
        /// </summary>
        public async Task<ErrorDump> ReadErrorDumpAsync()
        {
            return await TaskConverter.ToTaskAsync<ErrorDump>(() => { return ReadErrorDump(); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Reads the ErrorDump from the currently connected ILMU...
        /// </summary>
        public ErrorDump ReadErrorDump()
        {
            ErrorDump Dump = new ErrorDump();
            uint OperatingTime = GetComObjectValue<uint>(ComObjectType.BETRIEBSDAUER);
            // Now read all defined errors from the device error object, we handle errors and warnings
            // separately, since those are stored in separate buffers...
            // Errors come first...
            lock (PointerAccessLocker)
            {
                int IDX = 0;
                do
                {
                    ErrorDescription ED = new ErrorDescription();
                    if (WriteComObject(ComObjectType.ERRORINDEX, (object)IDX) != LogErrorCodes.OK)
                        break;
                    ED.Index = IDX;
                    ED.ErrorValue = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_NR);
                    ED.Info = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_INFO);
                    ED.Betriebsdauer = OperatingTime;
                    ED.ErrorTime = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_TIME);
                    ED.TimeValue = DateTime.UtcNow - TimeSpan.FromSeconds(ED.Betriebsdauer - ED.ErrorTime);
                    ED.Time = ED.TimeValue.ToString("dd.MM.yyyy HH.mm.ssZ");
                    ED.Info2 = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_INFO2);
                    // Generate the fields needed for showing data in the client data grid...
                    ED.Const = ED.ErrorValue & 0xFFFF;
                    ED.Code =
                        (((ED.ErrorValue & 0xFF000000) >> 24).ToString("00") + "-" +
                             ((ED.ErrorValue & 0x000F0000) >> 16).ToString("00"));
                    ED.Msg = Translate("Error_" + ED.Code);
                    // Don't add errors with empty values...
                    if (ED.ErrorValue == 0)
                        break;
                    Dump.Add(ED);
                    IDX++;
                } while (IDX <= 31);
                // Then we read all defined warnings from the device error object...
                IDX = 0;
                do
                {
                    WarningDescription WD = new WarningDescription();
                    if (WriteComObject(ComObjectType.ERRORINDEX, (object)(IDX | int.MinValue)) != LogErrorCodes.OK)
                        break;
                    WD.Index = IDX;
                    WD.ErrorValue = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_NR);
                    WD.Info = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_INFO);
                    WD.Betriebsdauer = OperatingTime;
                    WD.ErrorTime = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_TIME);
                    WD.TimeValue = DateTime.UtcNow - TimeSpan.FromSeconds(WD.Betriebsdauer - WD.ErrorTime);
                    WD.Time = WD.TimeValue.ToString("dd.MM.yyyy HH.mm.ssZ");
                    WD.Info2 = GetComObjectValue<UInt32>(ComObjectType.ERRORBUFFER_INFO2);
                    // Generate the fields needed for showing data in the client data grid...
                    WD.Const = WD.ErrorValue & 0xFFFF;
                    WD.Code =
                        (((WD.ErrorValue & 0xFF000000) >> 24).ToString("00") + "-" +
                             ((WD.ErrorValue & 0x000F0000) >> 16).ToString("00"));
                    WD.Msg = Translate("Error_" + WD.Code);
                    // Don't add errors with empty values...
                    if (WD.ErrorValue == 0)
                        break;
                    Dump.Add(WD);
                    IDX++;
                } while (IDX <= 15);
            }
            return Dump;
        }
        #endregion

        #region Communication methods
        /// <summary>
        /// Asynchronous function for <see cref="SendDeviceCommandToController"/>!
        /// See also <see cref="IlmuCmd"/>.
        /// </summary>
        public async Task<LogErrorCodes> SendDeviceCommandToControllerAsync(IlmuCmd Command)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SendDeviceCommandToController(Command); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends commands dealing with the ILMU itself, not the task, to the controller,
        /// e.g. Reset, etc... See also <see cref="IlmuCmd"/>.
        /// </summary>
        public LogErrorCodes SendDeviceCommandToController(IlmuCmd Command)
        {
            LogEvent("Send Controller Command: " + Command.ToString(), 48);
            // Checking for the command string...
            switch (Command)
            {
                case IlmuCmd.EnableController:
                    {
                        // New behavior, since it was indicated that the registers may
                        // take some time to increase the setup, we wait for 2 second 
                        // and retry every 500 ms in this case...
                        StatusWord StatusWord;
                        DateTime StartTime = DateTime.UtcNow;
                        do
                        {
                            StatusWord = (StatusWord)ReadComObjectFromController_Internal(
                                ComObjectType.STATUSWORD).GetValue<UInt32>();
                            if (!StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                WriteComObject(ComObjectType.REGLERFREIGABE,
                                    (object)(UInt32)1);
                                Thread.Sleep(500);
                            }
                            if (StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                                break;
                            if ((DateTime.UtcNow - StartTime).TotalMilliseconds >=
                                    (double)2000)
                                break;
                        } while (true);
                        if (!StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                            return LogErrorCodes.CommandTimeout;
                        else
                            return LogErrorCodes.OK;
                    }
                case IlmuCmd.DisableController:
                    {
                        // New behavior, since it was indicated that the registers may
                        // take some time to increase the setup, we wait for 2 second 
                        // and retry every 500 ms in this case...
                        StatusWord StatusWord;
                        DateTime StartTime = DateTime.UtcNow;
                        do
                        {
                            StatusWord = (StatusWord)ReadComObjectFromController_Internal(
                                ComObjectType.STATUSWORD).GetValue<UInt32>();
                            if (StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                WriteComObject(ComObjectType.REGLERFREIGABE,
                                    (object)(UInt32)2);
                                Thread.Sleep(500);
                            }
                            if (!StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                                break;
                            if ((DateTime.UtcNow - StartTime).TotalMilliseconds >=
                                    (double)2000)
                                break;
                        } while (true);
                        if (StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                            return LogErrorCodes.CommandTimeout;
                        else
                            return LogErrorCodes.OK;
                    }
                case IlmuCmd.DeviceReset:
                    {
                        // First, we need to wait, since some bus systems are pretty slow, or 
                        // to be more precise LIN as well as CAN are pretty slow...
                        Thread.Sleep(250);
                        // Set the communication status...
                        ComStatus = ComStatus.OFFLINE;
                        // Do the reset - no movement mode reset occurs here, since the controller
                        // is not 100% reset yet...
                        LogErrorCodes lec = LogErrorCodes.OK;
                        ClearPositionData();
                        if (Connection.Reset())
                        {
                            ComStatus = ComStatus.CONNECTED;
                            // If the reset worked, reestablish the connection...
                            OnStartConnection(createevent: false);
                            // Check for the flag that needs to be processed...
                            if (DisableBusSystemsAfterReset)
                            {
                                DeactivateAllBusSystems();
                                // We also need to set controller enable to PC only
                                SetClearanceSelector(ReglerFreigabeSelector.OnlyPC);
                                DisableBusSystemsAfterReset = false;
                            }
                        }
                        else
                        {
                            // Otherwise set the communication status...
                            OnStopConnection(createevent: false);
                            ComStatus = ComStatus.TRYCONNECTION;
                            lec = LogErrorCodes.CommandTimeout;
                        }
                        LogEvent("DeviceReset completed", 36, Logger.LogType.Information);
                        return lec;
                    }
                case IlmuCmd.SaveData:
                    // NOTE: Command only works when the motor is not operated in battery mode!
                    // At the same time, registers are not to be sent when the motor is moving...
                    Thread.Sleep(250);
                    if (!Connection.SaveParams())
                    {
                        LogEvent("SaveParams failed", 35, Logger.LogType.Error);
                        return LogErrorCodes.SaveParamsFailed;
                    }
                    else
                    {
                        LogEvent("SaveParams completed", 34, Logger.LogType.Information);
                        return LogErrorCodes.OK;
                    }
                case IlmuCmd.SaveToSD:
                    // First, we need to wait, since some bus systems are pretty slow, or 
                    // to be more precise LIN as well as CAN are pretty slow...
                    Thread.Sleep(250);
                    {
                        LogErrorCodes lec = WriteComObject(ComObjectType.SDCARDCOMMAND,
                            (object)SDCardCommand.SAVE_TO_SD);
                        if (lec == LogErrorCodes.OK)
                        {
                            LogEvent("SaveToSD completed", 38, Logger.LogType.Information);
                            return LogErrorCodes.SaveToSDCompleted;
                        }
                        return lec;
                    }
                case IlmuCmd.ReadFromSD:
                    {
                        // First, we need to wait, since some bus systems are pretty slow, or 
                        // to be more precise LIN as well as CAN are pretty slow...
                        Thread.Sleep(250);
                        // If we load from SD, everything might change -> reset position
                        // & co...
                        LogErrorCodes lec = WriteComObject(ComObjectType.SDCARDCOMMAND,
                            (object)SDCardCommand.LOAD_FROM_SD);
                        // Set the communication status...
                        ComStatus = ComStatus.OFFLINE;
                        ClearPositionData();
                        if (lec == LogErrorCodes.OK)
                        {
                            // SPECIAL CASE: If the reset worked, reestablish the connection...
                            Thread.Sleep(10 * 1000);
                            int i = 0;
                            while ((++i) < 20)
                            {
                                Thread.Sleep(250);
                                if (Connection.Connect(ComDeviceType.NONE) != ComStatus.OFFLINE)
                                {
                                    // Clear any cooked up connection...
                                    Connection.ClearConnection();
                                    ComStatus = ComStatus.CONNECTED;
                                    // Setup the connection again...
                                    OnStartConnection(createevent: false);
                                    // And OK...
                                    LogEvent("ReadFromSD completed", 37, Logger.LogType.Information);
                                    return LogErrorCodes.LoadFromSDCompleted;
                                }
                            }
                            // Otherwise set the communication status...
                            OnStopConnection(createevent: false);
                            ComStatus = ComStatus.TRYCONNECTION;
                            lec = LogErrorCodes.CommandTimeout;
                        }
                        else
                        {
                            ComStatus = ComStatus.CONNECTED;
                            lec = LogErrorCodes.CommandFailed;
                        }
                        return lec;
                    }
                case IlmuCmd.DeviceSetFactoryValuesAndReset:
                    {
                        // First, we need to wait, since some bus systems are pretty slow, or 
                        // to be more precise LIN as well as CAN are pretty slow...
                        Thread.Sleep(250);
                        // We need to reset everything, since a factory reset might change object
                        // values in all ways possible...
                        ComStatus = ComStatus.OFFLINE;
                        LogErrorCodes lec = LogErrorCodes.OK;
                        ClearPositionData();
                        // Init actually does the reconnection, but only if
                        // no ComPort is set...
                        if (Connection.Init())
                        {
                            ComStatus = ComStatus.CONNECTED;
                            // Start the connection...
                            OnStartConnection(createevent: false);
                        }
                        else
                        {
                            // Otherwise set the communication status...
                            OnStopConnection(createevent: false);
                            ComStatus = ComStatus.TRYCONNECTION;
                            lec = LogErrorCodes.CommandTimeout;
                        }
                        LogEvent("DeviceSetFactoryValuesAndReset completed", 39, Logger.LogType.Information);
                        return lec;
                    }
                case IlmuCmd.SendAllValuesToController:
                    ComStatusFlags Flags = 0;
                    return WriteAllComObjectsToController(Flags);
                case IlmuCmd.ReadAllValuesFromController:
                    OnStartConnection(createevent: false);
                    break;
                case IlmuCmd.RestoreTempObjectsAndDisconnect:
                    RestoreObjects();
                    Connection.Disconnect();
                    break;
                case IlmuCmd.DeviceSetFactoryValuesWithoutCommParas:
                    // First, we need to wait, since some bus systems are pretty slow, or 
                    // to be more precise LIN as well as CAN are pretty slow...
                    Thread.Sleep(250);
                    // Setting the factory values might change everything -> reset position
                    // & co...
                    ClearPositionData();
                    WriteComObject(ComObjectType.SETDEFAULT, 222);
                    break;
            }
            // Return without an error
            return LogErrorCodes.OK;
        }
        /// <summary>
        /// Asynchronous function for <see cref="SendMovementCommandToController"/>!
        /// See also <see cref="MovementMode"/>.
        /// </summary>
        public async Task<LogErrorCodes> SendMovementCommandToControllerAsync(
            MovementMode Movement, double Position = 0, double Speed = 0, double Acceleration = 0,
            PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SendMovementCommandToController(Movement, Position, Speed, Acceleration, Mode, ForceMode); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends commands that let ILMU move to the controller, e.g. MoveForward, etc... 
        /// See also <see cref="MovementMode"/>.
        /// </summary>
        public LogErrorCodes SendMovementCommandToController(
            MovementMode Movement, double Position = 0, double Speed = 0, double Acceleration = 0,
            PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true)
        {
            // Refuse to handle a request if we are not connected...
            if (ComStatus != ComStatus.CONNECTED)
            {
                MovementStatus = MovementStatus.OFFLINE;
                LogEvent("SendMovementCommandToController - Not connected to controller", 1, Logger.LogType.Warning);
                return LogErrorCodes.NotConnected;
            }
            // Make sure that the source has the right type...
            LogEvent("SendMovementCommandToController(" + Movement.ToString() +
                ", " + Position.ToString("0.0") +
                ", " + Speed.ToString("0.0") +
                ", " + Acceleration.ToString("0.0") +
                ", " + Mode.ToString() +
                ", " + ForceMode.ToString(), 0);
            LogErrorCodes Result = LogErrorCodes.OK;
            // Execute NotAus before anything else, this has by any means priority...
            if (Movement == MovementMode.NotAus)
            {
                // Executing NotAus...
                WriteComObject(ComObjectType.REGLERFREIGABE,
                    (object)(UInt32)2);
                Result = SendMovementStopToController();
            }
            // Second set of commands we can execute in the absence of an enabled controller...
            else if (Movement == MovementMode.NormalStop)
            {
                // Executing NormalStop...
                Result = SendMovementStopToController();
            }
            // Then check if the controller is enabled...
            if (Movement != MovementMode.NormalStop && Movement != MovementMode.NotAus)
            {
                // We read the statusword direct, to check for anything else first...
                UInt32 StatusWord = GetComObjectValue<UInt32>(ComObjectType.STATUSWORD);
                // Refuse to start if a required digital input is not enabled...
                if ((!IsDinEnabled(4) && CurrentController.RequiresDin4) ||
                        (!IsDinEnabled(5) && CurrentController.RequiresDin5))
                {
                    MovementStatus = MovementStatus.NOSWITCH;
                    LogEvent("SendMovementCommandToController - Controller or power not enabled.", 2, Logger.LogType.Warning);
                    return LogErrorCodes.NoPowerOrNotEnabled;
                }
                // Check for errors, refuse to execute if an error occured...
                if(HasError)
                {
                    MovementStatus = MovementStatus.ERROR;
                    LogEvent("SendMovementCommandToController - controller errors.", 3, Logger.LogType.Warning);
                    return LogErrorCodes.ControllerErrorsPresent;
                }
                // Protect agains movements that need a reference position, if there is
                // no position identified
                if (Movement == MovementMode.MoveToWaypoint ||
                        Movement == MovementMode.MoveToPosition)
                    if ((StatusWord & 0x00040000u) == 0)
                    {
                        MovementStatus = MovementStatus.NOREFERENCE;
                        LogEvent("SendMovementCommandToController - No reference position.", 4, Logger.LogType.Warning);
                        return LogErrorCodes.NoReferencePosition;
                    }
                // Protect agains movements that need an enabled controller...
                bool IsIdent1 = (Movement == MovementMode.CalibrateMotor);
                bool IsIdent2 = (Movement == MovementMode.CalibrateAngleEncoder);
                if (!IsIdent1 && !IsIdent2)
                    if (Movement != MovementMode.CalibrateMotorVoltage &&
                            Movement != MovementMode.CalibrateExtents)
                        if ((StatusWord & 0x00001000u) == 0)
                        {
                            MovementStatus = MovementStatus.NOENABLE;
                            LogEvent("SendMovementCommandToController - Controller not enabled.", 5, Logger.LogType.Warning);
                            return LogErrorCodes.ControllerNotEnabled;
                        }
            }
            #region Switch to Calibration Mode
            // Check if we have to switch to Current Mode, this is basically
            // Current Mode 1 which takes a lot time...
            // NOTE: We do minimum and maximum position switch off here, when
            // we calibrate the motor, the ranges change - since we don't really
            // want these values changed, we need to store them now and then
            // change the magic numbers (for the full area around, eg. 
            // -100000 <-> 100000) into them again at the end of the identification
            // process
            switch (Movement)
            {
                case MovementMode.CalibrateMotor:
                    {
                        double SW_Min = GetComObjectValue<Double>(ComObjectType.SWENDSWITCHMINIMUMH);
                        double SW_Max = GetComObjectValue<Double>(ComObjectType.SWENDSWITCHMAXIMUMH);
                        Result = Movement_CalibrateMotorStart();
                        LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                        MovementMode = Movement;
                        LastMovementSwitch = DateTime.UtcNow;
                        SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                        ExecuteAndMergeError(ref Result, WaitForIdentStartAndEnd(2 * 60 * 1000));
                        LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + item.ControllerCore.MovementMode.NormalStop.ToString(), 47);
                        MovementMode = item.ControllerCore.MovementMode.NormalStop;
                        // Refresh all of the following parameters...
                        ReadComObjectFromController_Internal(
                            ComObjectType.IDENTSTATUS);
                        ReadComObjectFromController_Internal(
                            ComObjectType.CURRENTGAIN);
                        ReadComObjectFromController_Internal(
                            ComObjectType.CURRENTTIME);
                        ReadComObjectFromController_Internal(
                            ComObjectType.SPEEDCONTROLGAIN);
                        ReadComObjectFromController_Internal(
                            ComObjectType.SPEEDCONTROLTIME);
                        ReadComObjectFromController_Internal(
                            ComObjectType.SPEEDACTUALFILTER);
                        ReadComObjectFromController_Internal(
                            ComObjectType.POSCONTROLGAIN);
                        ReadComObjectFromController_Internal(
                            ComObjectType.POLEPAIRS);
                        ReadComObjectFromController_Internal(
                            ComObjectType.RESOLVEROFFSET);
                        ReadComObjectFromController_Internal(
                            ComObjectType.MOTOR_PHASEORDER);
                        // Calculate the new status...
                        SetMovementStatus((IdentMOKStatus.HasFlag(item.ControllerCore.IdentMOKStatus.IdentSuccess)) ? MovementStatus.NORMALEND : MovementStatus.ERROR);
                        // Restore the end switch position magic numbers into a more
                        // valid range again...
                        WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH,
                            Math.Max(-100000, SW_Min));
                        WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH,
                            Math.Min(100000, SW_Max));
                    }
                    return Result;
                case MovementMode.CalibrateExtents:
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                    Result = Movement_DoMessfahrt(ForceMode);
                    LogEvent("Switching Movement: " + Movement.ToString() +
                            " -> " + MovementMode.ToString(), 47);
                    return Result;
                case MovementMode.MoveToPosition:
                    // Set all of the basic parameters like mode, position, speed and acceleration...
                    SetPosition(264, Mode, Position, Speed, Acceleration);
                    // Start the movement...
                    Result = Movement_PositionierenStart(264, ForceMode);
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                    ExecuteAndMergeError(ref Result, WaitForMovementStartAndEnd(2 * 60 * 1000, Position));
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + item.ControllerCore.MovementMode.NormalStop.ToString(), 47);
                    // And lastly make sure we disable everything since we
                    // are getting out of this mode...
                    MovementMode = item.ControllerCore.MovementMode.NormalStop;
                    SetMovementStatus(item.ControllerCore.MovementStatus.NORMALEND);
                    return Result;
                case MovementMode.CalibrateMotorVoltage:
                    Result = WriteComObject(ComObjectType.AUTOPARAM,
                        (object)1);
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                    // First wait 5 seconds to give the termination task time to complete...
                    ExecuteAndMergeError(ref Result, WaitForPowerStageToggleOnAndThenOff(CONNECT_TIMEOUT));
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + item.ControllerCore.MovementMode.NormalStop.ToString(), 47);
                    MovementMode = item.ControllerCore.MovementMode.NormalStop;
                    SetMovementStatus(item.ControllerCore.MovementStatus.NORMALEND);
                    // When the operation finished, we need to read back some
                    // values...
                    ReadComObjectFromController_Internal(
                        ComObjectType.CURRENTGAIN);
                    ReadComObjectFromController_Internal(
                        ComObjectType.CURRENTTIME);
                    return Result;
                case MovementMode.CalibrateAngleEncoder:
                    Result = WriteComObject(ComObjectType.AUTOPARAM,
                        (object)2);
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                    // First wait 5 seconds to give the termination task time to complete...
                    ExecuteAndMergeError(ref Result, WaitForPowerStageToggleOnAndThenOff(CONNECT_TIMEOUT));
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + item.ControllerCore.MovementMode.NormalStop.ToString(), 47);
                    MovementMode = item.ControllerCore.MovementMode.NormalStop;
                    SetMovementStatus(item.ControllerCore.MovementStatus.NORMALEND);
                    // When the operation finished, we need to read back some
                    // values...
                    ReadComObjectFromController_Internal(
                        ComObjectType.POLEPAIRS);
                    ReadComObjectFromController_Internal(
                        ComObjectType.RESOLVEROFFSET);
                    ReadComObjectFromController_Internal(
                        ComObjectType.MOTOR_PHASEORDER);
                    return Result;
                case MovementMode.StartReferencingProcess:
                    Result = Movement_ReferenzfahrtStart(ForceMode);
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                    ExecuteAndMergeError(ref Result, WaitForReferencingOnAndThenOff(2 * 60 * 1000));
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + item.ControllerCore.MovementMode.NormalStop.ToString(), 47);
                    // Done...
                    MovementMode = item.ControllerCore.MovementMode.NormalStop;
                    SetMovementStatus(item.ControllerCore.MovementStatus.NORMALEND);
                    // When the operation finished, we need to read back some
                    // values...
                    ReadComObjectFromController_Internal(
                        ComObjectType.NULLIMPULSDISTANCE);
                    return Result;
                case MovementMode.NoDriveReferencing:
                    Result = StartReferencing(ReferenceDirection.NO_MOVEMENT, ForceMode);
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + Movement.ToString(), 47);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(item.ControllerCore.MovementStatus.STARTED);
                    ExecuteAndMergeError(ref Result, WaitForReferencingOnAndThenOff(2 * 60 * 1000));
                    LogEvent("Switching Movement: " + MovementMode.ToString() +
                            " -> " + item.ControllerCore.MovementMode.NormalStop.ToString(), 47);
                    // Done...
                    MovementMode = item.ControllerCore.MovementMode.NormalStop;
                    SetMovementStatus(item.ControllerCore.MovementStatus.NORMALEND);
                    // When the operation finished, we need to read back some
                    // values...
                    ReadComObjectFromController_Internal(
                        ComObjectType.NULLIMPULSDISTANCE);
                    return Result;
                case MovementMode.MoveToWaypoint:
                    // Start the movement to the given waypoint...
                    Result = Movement_PositionierenStart((int)Position, ForceMode);
                    break;
                case MovementMode.MoveBackwards:
                    Result = Movement_AnfahrenStart(ForceMode);
                    break;
                case MovementMode.MoveForward:
                    Result = Movement_AnfahrenStart(ForceMode);
                    break;
                case MovementMode.MoveTorqueBackwards:
                    SollDrehmoment = -GetComObjectValue<double>(ComObjectType.DREHMOMENT);
                    Result = Movement_DrehmomentStart(ForceMode);
                    break;
                case MovementMode.MoveTorqueForward:
                    SollDrehmoment = GetComObjectValue<double>(ComObjectType.DREHMOMENT);
                    Result = Movement_DrehmomentStart(ForceMode);
                    break;
                case MovementMode.MoveRPMBackwards:
                    Result = Movement_DrehzahlStart(-GetComObjectValue<double>(ComObjectType.DREHZAHL), ForceMode);
                    break;
                case MovementMode.MoveRPMForward:
                    Result = Movement_DrehzahlStart(GetComObjectValue<double>(ComObjectType.DREHZAHL), ForceMode);
                    break;
                case MovementMode.StartReversingProcess:
                    Result = Movement_ReversierenStart();
                    break;
                case MovementMode.JogBackwards:
                    Result = Movement_JogBackward(ForceMode);
                    break;
                case MovementMode.JogForward:
                    Result = Movement_JogForward(ForceMode);
                    break;
            }
            #endregion
            // We switch to the new movement mode no matter what -> at least
            // we are learning why it did go wrong if it fails...
            LogEvent("Switching Movement: " + 
                    MovementMode.ToString() + " -> " + Movement.ToString(), 
                    47);
            MovementMode = Movement;
            if (Movement != item.ControllerCore.MovementMode.NormalStop &&
                    Movement != item.ControllerCore.MovementMode.NotAus)
            {
                // Set the movement status...
                MovementStatus = MovementStatus.STARTED;
                // Set the status flag...
                MovementActive = true;
                // Reset the movement timer...
                LastMovementSwitch = DateTime.UtcNow;
            }
            return Result;
        }
        /// <summary>
        /// Asynchronous function for <see cref="SendMovementStopToController"/>!
        /// See also <see cref="MovementMode.NormalStop"/>.
        /// </summary>
        public async Task<LogErrorCodes> SendMovementStopToControllerAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SendMovementStopToController(); }).ConfigureAwait(false);
        }
        #endregion
        #endregion
    }
}
