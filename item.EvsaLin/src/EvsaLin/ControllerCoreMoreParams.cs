/*
 * Provides the connection, catalog lookup, DHCP, helper, current-hardware and polling parts of the
 * ControllerCore partial class. Connect and ConnectRemote store the target in ConnectInfo and hand
 * it to Connection. They then move ComStatus to TRYCONNECTION when it holds its default value, and
 * block for up to five seconds while other code advances ComStatus. Disconnect stops that work by
 * raising StopThread and joining ParametrierThread. Catalog methods search the itemProducts lists
 * and return Clone results. The WaitFor methods poll the controller's status word or operating
 * mode every 50 ms until a flag pattern appears or the timeout passes, and each Async variant runs
 * its synchronous twin through TaskConverter.ToTaskAsync.
 */
namespace item.EvsaLin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using item.Products;
    using item.Translation;

    using item.Shared;
    using item.Shared.Network.DHCP;
    using item.Shared.Logger;
    using item.Shared.Science;
    using item.Shared.OS;

    using SInt16 = System.Int16;
    using UInt16 = System.UInt16;
    using SInt32 = System.Int32;
    using UInt32 = System.UInt32;

    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        ///////////////////////////////////////////////////////////////
        ///                    Connection Members                   ///
        ///////////////////////////////////////////////////////////////

        #region Connection

        public LogErrorCodes Connect(ComDeviceType ConnectMethod = ComDeviceType.AUTO, string UDP_IPAddress = "192.168.0.82", int UDP_Port = 8802, string COMPort = "AUTO", int USBIndex = 0)
        {
            // Refuses to run when disposed, and also while ConnectInfo holds a UDPRemote target,
            // so a remote session set up by ConnectRemote is never replaced through this method.
            if (IsDisposed || ConnectInfo.ConnectMethod == ComDeviceType.UDPRemote)
            {
                return LogErrorCodes.CommandFailed;
            }

            ReStartThread();

            // Reconnect when the method changes while connected, or when the stored target differs
            // from the requested one. A call with unchanged settings keeps a working link.
            bool reconnect = (this.ComStatus == ComStatus.CONNECTED && ConnectInfo.ConnectMethod != ConnectMethod)
                || ConnectInfo.ConnectMethod == default(ComDeviceType)
                || (ConnectInfo.ConnectMethod == ComDeviceType.UDP && (ConnectInfo.IP != UDP_IPAddress || ConnectInfo.Port != UDP_Port))
                || (ConnectInfo.ConnectMethod == ComDeviceType.RS232 && ConnectInfo.COMPort != COMPort)
                || (ConnectInfo.ConnectMethod == ComDeviceType.USB && ConnectInfo.USBIndex != USBIndex)
                || (ConnectInfo.ConnectMethod == ComDeviceType.AUTO && (ConnectInfo.IP != UDP_IPAddress || ConnectInfo.Port != UDP_Port || ConnectInfo.USBIndex != USBIndex || ConnectInfo.COMPort != COMPort));

            // Setting OFFLINE first means the status no longer reads CONNECTED while the old link
            // is taken down; with reconnect false the existing link and status stay as they are.
            if (reconnect)
            {
                this.ComStatus = ComStatus.OFFLINE;
                Connection.Disconnect();
            }

            // Passing default(ComDeviceType) reuses LastTriedDevice and leaves the stored IP,
            // port, COM port and USB index untouched, although the Connection setters below still
            // receive this call's arguments.
            if (ConnectMethod != default(ComDeviceType))
            {
                LastTriedDevice = ConnectMethod;
                ConnectInfo.ConnectMethod = ConnectMethod;
                ConnectInfo.IP = UDP_IPAddress;
                ConnectInfo.Port = UDP_Port;
                ConnectInfo.COMPort = COMPort;
                ConnectInfo.USBIndex = USBIndex;
            }
            else
            {
                ConnectInfo.ConnectMethod = LastTriedDevice;
            }

            // Reached when the caller passed the default value and no earlier call ever recorded a
            // device, so there is no method to connect with.
            if (ConnectInfo.ConnectMethod == default(ComDeviceType))
            {
                return LogErrorCodes.ConnectionAttemptFailed;
            }

            // All three transports get their targets from this call's arguments regardless of the
            // chosen method, and ConnectionAttempts starts again from zero for the new attempt.
            Connection.SetRS232Port(COMPort);
            Connection.SetUDPIPAddress(UDP_IPAddress, UDP_Port);
            Connection.SetUSBIndex(USBIndex);
            ConnectionAttempts = 0;

            // ComStatus is moved to TRYCONNECTION only from its default value; any other value is
            // left as is and judged by the wait loop and result checks below.
            if (this.ComStatus == default(ComStatus))
            {
                this.ComStatus = ComStatus.TRYCONNECTION;
            }

            string connectionText;
            // The text is chosen by the stored method but built from this call's arguments; AUTO
            // falls to the default branch and lists all three targets, e.g. "USB: 0|Serial:
            // AUTO|UDP: …" with the default arguments.
            switch (ConnectInfo.ConnectMethod)
            {
                case ComDeviceType.RS232:
                    connectionText = "Serial: " + COMPort;
                    break;
                case ComDeviceType.UDP:
                    connectionText = "UDP: " + UDP_IPAddress + ":" + UDP_Port.ToString();
                    break;
                case ComDeviceType.USB:
                    connectionText = "USB: " + USBIndex.ToString();
                    break;
                default:
                    connectionText = "USB: " + USBIndex.ToString() + "|Serial: " + COMPort + "|UDP: " + UDP_IPAddress + ":" + UDP_Port.ToString();
                    break;
            }

            LogEvent("Connecting to ILMU via: " + connectionText, 40, (LogType)20, null);

            DateTime start = DateTime.UtcNow;
            // Blocks the calling thread for at most about 5000 ms, checking every 50 ms (roughly
            // 100 checks); this loop never changes ComStatus itself, so it ends early only when
            // other code moves the status off TRYCONNECTION.
            while (this.ComStatus == ComStatus.TRYCONNECTION && (DateTime.UtcNow - start).TotalMilliseconds < 5000d)
            {
                Thread.Sleep(50);
            }

            // Three outcomes: CONNECTED gives OK, a status still at TRYCONNECTION after the 5 s
            // budget gives CommandTimeout, and any other status, such as OFFLINE, gives
            // ConnectionAttemptFailed.
            if (this.ComStatus == ComStatus.CONNECTED)
            {
                return LogErrorCodes.OK;
            }
            if (this.ComStatus == ComStatus.TRYCONNECTION)
            {
                return LogErrorCodes.CommandTimeout;
            }
            return LogErrorCodes.ConnectionAttemptFailed;
        }

        public async Task<LogErrorCodes> ConnectRemoteAsync(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token)
        {
            // Runs the blocking ConnectRemote through TaskConverter.ToTaskAsync;
            // ConfigureAwait(false) lets the continuation resume without the caller's
            // synchronization context. The other Async methods in this class follow the same
            // pattern.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => ConnectRemote(IPAddress, Port, AxisID, UserName, UserPass, Token)).ConfigureAwait(false);
        }

        public LogErrorCodes ConnectRemote(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token)
        {
            if (IsDisposed)
            {
                return LogErrorCodes.CommandFailed;
            }

            ReStartThread();

            // Unlike Connect, an existing link is dropped only when it is CONNECTED and at least
            // one of the seven stored remote settings differs; an identical call while connected
            // keeps the link.
            if (this.ComStatus == ComStatus.CONNECTED)
            {
                if (ConnectInfo.ConnectMethod != ComDeviceType.UDPRemote
                    || ConnectInfo.IP != IPAddress
                    || ConnectInfo.Port != Port
                    || ConnectInfo.Token != Token
                    || ConnectInfo.UserName != UserName
                    || ConnectInfo.UserPass != UserPass
                    || ConnectInfo.AxisID != AxisID)
                {
                    this.ComStatus = ComStatus.OFFLINE;
                    Connection.Disconnect();
                }
            }

            // The remote settings, including user name, password and token, are stored on every
            // call and handed to Connection in a single call.
            LastTriedDevice = ComDeviceType.UDPRemote;
            ConnectInfo.ConnectMethod = ComDeviceType.UDPRemote;
            ConnectInfo.IP = IPAddress;
            ConnectInfo.Port = Port;
            ConnectInfo.UserName = UserName;
            ConnectInfo.UserPass = UserPass;
            ConnectInfo.AxisID = AxisID;
            ConnectInfo.Token = Token;
            Connection.SetRemoteServerConnection(IPAddress, Port, AxisID, UserName, UserPass, Token);
            ConnectionAttempts = 0;

            if (this.ComStatus == default(ComStatus))
            {
                this.ComStatus = ComStatus.TRYCONNECTION;
            }

            // The log line carries axis, address, port and user name; the password and token are
            // left out of it.
            string message = "Connecting to remote axis [" + AxisID.ToString() + "] on: " + IPAddress + ":" + Port.ToString() + ", Login: " + UserName;
            LogEvent(message, 40, (LogType)20, null);

            // Same wait and result rules as in Connect: up to 5000 ms, checked in 50 ms steps.
            DateTime start = DateTime.UtcNow;
            while (this.ComStatus == ComStatus.TRYCONNECTION && (DateTime.UtcNow - start).TotalMilliseconds < 5000d)
            {
                Thread.Sleep(50);
            }

            if (this.ComStatus == ComStatus.CONNECTED)
            {
                return LogErrorCodes.OK;
            }
            if (this.ComStatus == ComStatus.TRYCONNECTION)
            {
                return LogErrorCodes.CommandTimeout;
            }
            return LogErrorCodes.ConnectionAttemptFailed;
        }

        public async Task<LogErrorCodes> DisconnectAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => Disconnect()).ConfigureAwait(false);
        }

        public LogErrorCodes Disconnect()
        {
            // Teardown order: RestoreObjects and OnStopConnection(true) run first, then StopThread
            // is raised and ParametrierThread is joined.
            RestoreObjects();
            OnStopConnection(true);
            try
            {
                StopThread = true;
                if (ParametrierThread != null)
                {
                    // Waits up to TRANSMISSION_TIMEOUT for the thread to end. On timeout the throw
                    // is caught just below, so ParametrierThread keeps its reference and the call
                    // returns CommandTimeout; any other exception inside the try block gives the
                    // same result.
                    if (!ParametrierThread.Join(TRANSMISSION_TIMEOUT))
                    {
                        throw new itemException("ParametrierThread.Join timed out.");
                    }
                    ParametrierThread = null;
                }
            }
            catch
            {
                return LogErrorCodes.CommandTimeout;
            }
            return LogErrorCodes.OK;
        }

        #endregion

        #region ProductData

        public int GetProductXMLVersion()
        {
            return itemProducts.FileVersion;
        }

        public List<MotorData> GetMotorList()
        {
            // The returned list is a new List filled with the Clone result of each catalog entry;
            // the other Get…List methods below build theirs the same way.
            List<MotorData> list = new List<MotorData>();
            foreach (MotorData motor in itemProducts.MotorList)
            {
                list.Add(motor.Clone());
            }
            return list;
        }

        public List<TempSensorData> GetTempSensorList()
        {
            List<TempSensorData> list = new List<TempSensorData>();
            foreach (TempSensorData sensor in itemProducts.SensorList)
            {
                list.Add(sensor.Clone());
            }
            return list;
        }

        public List<LimitSwitchData> GetLimitSwitchList()
        {
            List<LimitSwitchData> list = new List<LimitSwitchData>();
            foreach (LimitSwitchData limitSwitch in itemProducts.LimitSwitchList)
            {
                list.Add(limitSwitch.Clone());
            }
            return list;
        }

        public List<ModuleData> GetModuleList()
        {
            List<ModuleData> list = new List<ModuleData>();
            foreach (ModuleData module in itemProducts.ModuleList)
            {
                list.Add(module.Clone());
            }
            return list;
        }

        public List<ControllerData> GetControllerList()
        {
            List<ControllerData> list = new List<ControllerData>();
            foreach (ControllerData controller in itemProducts.ControllerList)
            {
                list.Add(controller.Clone());
            }
            return list;
        }

        public List<LinearUnitData> GetLinearUnitList()
        {
            List<LinearUnitData> list = new List<LinearUnitData>();
            foreach (LinearUnitData linearUnit in itemProducts.LinearUnitList)
            {
                list.Add(linearUnit.Clone());
            }
            return list;
        }

        public List<GearboxUnitData> GetGearboxList()
        {
            List<GearboxUnitData> list = new List<GearboxUnitData>();
            foreach (GearboxUnitData gearbox in itemProducts.GearboxUnitList)
            {
                list.Add(gearbox.Clone());
            }
            return list;
        }

        public MotorData GetMotorData(int MotorNr)
        {
            try
            {
                // Picks the first catalog motor whose ProductNumbers contains MotorNr, in list
                // order; several matches yield only the first, and no match yields null. Any
                // exception during the search, such as one from an entry whose ProductNumbers is
                // null, also gives null. The other Get…Data(int) lookups below use the same
                // pattern.
                IEnumerable<MotorData> motors = from x in itemProducts.MotorList
                                                where x.ProductNumbers.Contains(MotorNr)
                                                select x;
                if (motors.Count() > 0)
                {
                    return motors.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public TempSensorData GetTempSensorData(int SensorNr)
        {
            try
            {
                IEnumerable<TempSensorData> sensors = from x in itemProducts.SensorList
                                                      where x.ProductNumbers.Contains(SensorNr)
                                                      select x;
                if (sensors.Count() > 0)
                {
                    return sensors.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Private lookup by name instead of product number; string == is exact and case-sensitive,
        /// so "abc" would not find an entry named "ABC".
        /// </summary>
        private TempSensorData GetTempSensorData(string SensorName)
        {
            try
            {
                IEnumerable<TempSensorData> sensors = from x in itemProducts.SensorList
                                                      where x.Name == SensorName
                                                      select x;
                if (sensors.Count() > 0)
                {
                    return sensors.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public LimitSwitchData GetLimitSwitchData(int LimitSwitchNr)
        {
            try
            {
                IEnumerable<LimitSwitchData> limitSwitches = from x in itemProducts.LimitSwitchList
                                                             where x.ProductNumbers.Contains(LimitSwitchNr)
                                                             select x;
                if (limitSwitches.Count() > 0)
                {
                    return limitSwitches.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ModuleData GetModuleData(int ModuleNr)
        {
            try
            {
                IEnumerable<ModuleData> modules = from x in itemProducts.ModuleList
                                                  where x.ProductNumbers.Contains(ModuleNr)
                                                  select x;
                if (modules.Count() > 0)
                {
                    return modules.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ControllerData GetControllerData(int ControllerNr)
        {
            try
            {
                IEnumerable<ControllerData> controllers = from x in itemProducts.ControllerList
                                                          where x.ProductNumbers.Contains(ControllerNr)
                                                          select x;
                if (controllers.Count() > 0)
                {
                    return controllers.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public LinearUnitData GetLinearUnitData(int LinearUnitNr)
        {
            try
            {
                IEnumerable<LinearUnitData> linearUnits = from x in itemProducts.LinearUnitList
                                                          where x.ProductNumbers.Contains(LinearUnitNr)
                                                          select x;
                if (linearUnits.Count() > 0)
                {
                    return linearUnits.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public GearboxUnitData GetGearboxUnitData(int GearboxUnitNr)
        {
            try
            {
                IEnumerable<GearboxUnitData> gearboxes = from x in itemProducts.GearboxUnitList
                                                         where x.ProductNumbers.Contains(GearboxUnitNr)
                                                         select x;
                if (gearboxes.Count() > 0)
                {
                    return gearboxes.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DriveSetData GetDriveSetData(int DriveSetNr)
        {
            try
            {
                IEnumerable<DriveSetData> driveSets = from x in itemProducts.DriveSetList
                                                      where x.ProductNumbers.Contains(DriveSetNr)
                                                      select x;
                if (driveSets.Count() > 0)
                {
                    return driveSets.First().Clone();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region DHCP

        public void StartDHCPServer()
        {
            // The server and its four event subscriptions are created once; later calls reuse the
            // same instance, so handlers are not attached twice and only StartDHCPServer runs
            // again.
            if (DHCPServer == null)
            {
                DHCPServer = new DHCPServer();
                DHCPServer.LogMessage += DHCPServer_OnLogMessage;
                DHCPServer.DiscoverReceived += DHCPServer_OnDiscover;
                DHCPServer.RequestReceived += DHCPServer_OnRequest;
                DHCPServer.OfferReceived += DHCPServer_OnOffer;
            }
            DHCPServer.StartDHCPServer();
        }

        public void StopDHCPServer()
        {
            // Stopping keeps the instance, so a later StartDHCPServer restarts the same object
            // with its handlers already attached.
            if (DHCPServer != null)
            {
                DHCPServer.StopDHCPServer();
            }
        }

        #endregion

        #region Misc

        public bool IsDinEnabled(int din)
        {
            // If Get returns null, the ?. chain leaves inputs null, and inputs.Value on the next
            // line then throws InvalidOperationException.
            uint? inputs = Get(ComObjectType.DIGITALINPUTS)?.GetValue<uint>(-1);
            // The raw word is shifted right by one before testing, so input din is raw bit din+1.
            // With inputs = 6 (binary 110), din 0 tests 11 & 1 and returns true, while din 2 tests
            // 11 & 100 and returns false. 1 << din is an int shift, so din is taken modulo 32.
            return ((inputs.Value >> 1) & (1 << din)) != 0;
        }

        public async Task<LogErrorCodes> WritePositionBackupIntoControllerAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WritePositionBackupIntoController()).ConfigureAwait(false);
        }

        public LogErrorCodes WritePositionBackupIntoController()
        {
            LogErrorCodes result = LogErrorCodes.OK;
            // The backup is written only when BackupControllerSerial equals the SerialNumber of
            // the connected controller.
            if (BackupControllerSerial != SerialNumber)
            {
                return LogErrorCodes.NoWrite_BackupNoValidSerial;
            }
            // Covers positions 0 through 254, which is 255 calls; result is not reassigned in the
            // loop.
            for (int position = 0; position < 255; position++)
            {
                WritePositionTotalFeedConstantDependables(position);
            }
            return result;
        }

        public string GetDeviceDriverInfo()
        {
            return USBCom.GetDriverInfo();
        }

        public bool SetLanguage(string LanguageID)
        {
            // Matches the two-letter ISO name with exact, case-sensitive ==, e.g. "en" finds an
            // English culture but "EN" does not; the first match in Languages wins.
            LanguageModel language = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == LanguageID);
            if (language != null)
            {
                // GetAllErrors is called after the switch; when nothing matches, the current
                // language stays and false is returned.
                SetSelectedLanguage(language);
                GetAllErrors();
                return true;
            }
            return false;
        }

        public List<ComObjectValue> GetComObjectList()
        {
            List<ComObjectValue> list = new List<ComObjectValue>();
            // Each ComObject in the ComObjects dictionary becomes a ComObjectValue through Clone;
            // list order follows the dictionary's enumeration order.
            foreach (ComObject comObject in ComObjects.Values)
            {
                list.Add(comObject.Clone());
            }
            return list;
        }

        public List<PositionInfo> GetPositionDataList()
        {
            List<PositionInfo> list = new List<PositionInfo>();
            // The idle work fills PositionData under this lock while the list is taken.
            lock (PointerAccessLocker)
            foreach (PositionInfo position in PositionData.Values)
            {
                list.Add(position.Clone());
            }
            // Without braces the lock covers exactly the foreach, and it is released before the
            // list of clones is returned.
            return list;
        }

        #endregion

        #region CurrentData

        public MotorData GetCurrentMotorData()
        {
            // Like the other GetCurrent…Data methods here, this returns Clone of the stored
            // current object; a null current object makes the call throw NullReferenceException.
            return CurrentMotor.Clone();
        }

        public LinearUnitData GetCurrentLMUData()
        {
            return CurrentILMU.Clone();
        }

        public GearboxUnitData GetCurrentGearboxData()
        {
            return CurrentGearbox.Clone();
        }

        public TempSensorData GetCurrentTempSensorData()
        {
            return CurrentTempSensor.Clone();
        }

        public LimitSwitchData GetCurrentLimitSwitchData()
        {
            return CurrentLimitSwitch.Clone();
        }

        public async Task<List<ModuleData>> GetCurrentModuleDataAsync()
        {
            return await TaskConverter.ToTaskAsync<List<ModuleData>>(() => GetCurrentModuleData()).ConfigureAwait(false);
        }

        public List<ModuleData> GetCurrentModuleData()
        {
            List<ModuleData> modules = new List<ModuleData>();

            // Reads the FSM type and both tech module types plus their serial numbers; the enum
            // names are then used to search the module catalog.
            FsmType Fsm = (FsmType)this.GetComObjectValue<int>(ComObjectType.FSMTYP);
            string fsmSerial = ReadASCIIObject(ComObjectType.FSMSERIALNRHI);
            TechModuleType Tech1 = (TechModuleType)this.GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL1);
            string tech1Serial = ReadASCIIObject(ComObjectType.TM1SERIALNRHI);
            TechModuleType Tech2 = (TechModuleType)this.GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL2);
            string tech2Serial = ReadASCIIObject(ComObjectType.TM2SERIALNRHI);

            // The FSM match needs "- " followed by the enum name, compared after ToUpper on both
            // sides: for an enum name ABC, a module named "Unit - Abc" matches while "UnitAbc"
            // does not. Find returns the first matching entry in list order.
            ModuleData fsmModule = itemProducts.ModuleList.Find(x => x.Name.ToUpper().Contains(("- " + Fsm.ToString()).ToUpper()))?.Clone();
            if (fsmModule != null)
            {
                // Slots are set by cast: the FSM gets 2, tech module 1 gets 0 and tech module 2
                // gets 1.
                fsmModule.Slot = (ModuleSlot)2;
                fsmModule.SerialNumber = fsmSerial;
                modules.Add(fsmModule);
            }

            // Tech module names are matched without the "- " prefix, and an enum value with no
            // defined name becomes its number through ToString, which is then searched as text.
            // Modules with no catalog match are skipped, so the list holds zero to three entries,
            // in the order FSM, tech 1, tech 2.
            ModuleData tech1Module = itemProducts.ModuleList.Find(x => x.Name.ToUpper().Contains(Tech1.ToString().ToUpper()))?.Clone();
            if (tech1Module != null)
            {
                tech1Module.Slot = (ModuleSlot)0;
                tech1Module.SerialNumber = tech1Serial;
                modules.Add(tech1Module);
            }

            ModuleData tech2Module = itemProducts.ModuleList.Find(x => x.Name.ToUpper().Contains(Tech2.ToString().ToUpper()))?.Clone();
            if (tech2Module != null)
            {
                tech2Module.Slot = (ModuleSlot)1;
                tech2Module.SerialNumber = tech2Serial;
                modules.Add(tech2Module);
            }

            return modules;
        }

        public ControllerData GetCurrentControllerData()
        {
            return CurrentController.Clone();
        }

        #endregion

        #region Commands

        public async Task<LogErrorCodes> DeactivateAllBusSystemsAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => DeactivateAllBusSystems()).ConfigureAwait(false);
        }

        public LogErrorCodes DeactivateAllBusSystems()
        {
            // Read-modify-write of PROFICOMM: the value read is passed through Bit.Unset for bit 0
            // and written back.
            uint profiComm = this.GetComObjectValue<uint>(ComObjectType.PROFICOMM);
            LogErrorCodes result = WriteComObject(ComObjectType.PROFICOMM, Bit.Unset(profiComm, 0));
            // The CANOPENCOMM write is evaluated as an argument, so it runs even when the
            // PROFICOMM write failed; ExecuteAndMergeError then merges its code into result.
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.CANOPENCOMM, 0));
            return result;
        }

        public async Task<LogErrorCodes> SetClearanceSelectorAsync(ReglerFreigabeSelector NewSelector)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetClearanceSelector(NewSelector)).ConfigureAwait(false);
        }

        public LogErrorCodes SetClearanceSelector(ReglerFreigabeSelector NewSelector)
        {
            // Writes the selector as given; no comparison with the current value or connection
            // check happens here.
            return WriteComObject(ComObjectType.REGLERFREIGABESELECTOR, NewSelector);
        }

        #endregion

        #region WaitFor

        public async Task<LogErrorCodes> WaitForReferencingOnAndThenOffAsync(int TimeoutMS)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WaitForReferencingOnAndThenOff(TimeoutMS)).ConfigureAwait(false);
        }

        public LogErrorCodes WaitForReferencingOnAndThenOff(int TimeoutMS)
        {
            // Two phases: the referencing flag must appear in a status read that starts within the
            // first 1000 ms, otherwise the loop breaks and CommandFailed is returned. Once it has
            // been seen, the loop ends when referencing stops or the power stage drops, and the
            // outcome then depends on ReferenceIsValid.
            StatusWord status;
            DateTime start = DateTime.UtcNow;
            double elapsed;
            bool wasActive = false;
            do
            {
                // elapsed is taken before the status read, so the timeout and result checks use
                // the time at the start of the last iteration, not after it.
                elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
                status = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                if (status.HasFlag(StatusWord.ReferenceFahrtAktiv))
                {
                    wasActive = true;
                }
                if (!wasActive && elapsed > 1000d)
                {
                    break;
                }
                Thread.Sleep(50);
                // The exit test runs after the sleep but uses the status read before it, so the
                // loop ends about 50 ms after the end is seen.
                if (wasActive && (!status.HasFlag(StatusWord.ReferenceFahrtAktiv) || !status.HasFlag(StatusWord.EndstufeAktiv)))
                {
                    break;
                }
            } while (elapsed < TimeoutMS);

            // Worked cases: with TimeoutMS 500 and no referencing seen, the loop stops at the
            // timeout and returns CommandFailed because wasActive is still false. With TimeoutMS 0
            // or less the body runs once; if referencing was active then, elapsed < TimeoutMS
            // fails and CommandTimeout is returned.
            if (!wasActive)
            {
                return LogErrorCodes.CommandFailed;
            }
            if (elapsed < TimeoutMS)
            {
                // A finished run still returns NoReferencePosition when the status word does not
                // carry ReferenceIsValid.
                if (status.HasFlag(StatusWord.ReferenceIsValid))
                {
                    return LogErrorCodes.OK;
                }
                return LogErrorCodes.NoReferencePosition;
            }
            return LogErrorCodes.CommandTimeout;
        }

        public async Task<LogErrorCodes> WaitForPowerStageToggleOnAndThenOffAsync(int TimeoutMS)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WaitForPowerStageToggleOnAndThenOff(TimeoutMS)).ConfigureAwait(false);
        }

        public LogErrorCodes WaitForPowerStageToggleOnAndThenOff(int TimeoutMS)
        {
            StatusWord status;
            DateTime start = DateTime.UtcNow;
            double elapsed;
            // Same two-phase scheme as the referencing wait: the power stage must come on within
            // about the first 1000 ms, then the loop waits for it to go off, and success needs no
            // further status check.
            bool wasActive = false;
            do
            {
                elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
                status = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                if (status.HasFlag(StatusWord.EndstufeAktiv))
                {
                    wasActive = true;
                }
                if (!wasActive && elapsed > 1000d)
                {
                    break;
                }
                Thread.Sleep(50);
                if (wasActive && !status.HasFlag(StatusWord.EndstufeAktiv))
                {
                    break;
                }
            } while (elapsed < TimeoutMS);

            if (!wasActive)
            {
                return LogErrorCodes.CommandFailed;
            }
            if (elapsed < TimeoutMS)
            {
                return LogErrorCodes.OK;
            }
            return LogErrorCodes.CommandTimeout;
        }

        public async Task<LogErrorCodes> WaitForPowerStageToggleOnAsync(int TimeoutMS)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WaitForPowerStageToggleOn(TimeoutMS)).ConfigureAwait(false);
        }

        public LogErrorCodes WaitForPowerStageToggleOn(int TimeoutMS)
        {
            StatusWord status;
            DateTime start = DateTime.UtcNow;
            double elapsed;
            do
            {
                // Polls until EndstufeAktiv is set; the sleep follows every read, even the one
                // that sees the flag, so success adds about 50 ms.
                elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
                status = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                Thread.Sleep(50);
            } while (!status.HasFlag(StatusWord.EndstufeAktiv) && elapsed < TimeoutMS);

            // The loop can only end with elapsed below TimeoutMS when the flag was seen, so this
            // test matches the flag state; with TimeoutMS 0 or less, CommandTimeout is returned
            // even if the first read shows the flag.
            if (elapsed < TimeoutMS)
            {
                return LogErrorCodes.OK;
            }
            return LogErrorCodes.CommandTimeout;
        }

        public async Task<LogErrorCodes> WaitForOperatingModeToggleAsync(int TimeoutMS, BetriebsArt DesiredOperatingMode)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WaitForOperatingModeToggle(TimeoutMS, DesiredOperatingMode)).ConfigureAwait(false);
        }

        public LogErrorCodes WaitForOperatingModeToggle(int TimeoutMS, BetriebsArt DesiredOperatingMode)
        {
            BetriebsArt mode;
            DateTime start = DateTime.UtcNow;
            double elapsed;
            do
            {
                elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
                // Compares the cast BETRIEBSART value with DesiredOperatingMode; reaching the mode
                // in a read started before the deadline returns OK.
                mode = (BetriebsArt)ReadComObjectFromController_Internal(ComObjectType.BETRIEBSART).GetValue<uint>(-1);
                Thread.Sleep(50);
            } while (mode != DesiredOperatingMode && elapsed < TimeoutMS);

            if (elapsed < TimeoutMS)
            {
                return LogErrorCodes.OK;
            }
            return LogErrorCodes.CommandTimeout;
        }

        public async Task<LogErrorCodes> WaitForPowerStageToggleOffAsync(int TimeoutMS)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WaitForPowerStageToggleOff(TimeoutMS)).ConfigureAwait(false);
        }

        public LogErrorCodes WaitForPowerStageToggleOff(int TimeoutMS)
        {
            StatusWord status;
            DateTime start = DateTime.UtcNow;
            double elapsed;
            do
            {
                elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
                // Mirror of WaitForPowerStageToggleOn: waits for EndstufeAktiv to clear, and for a
                // positive TimeoutMS a power stage that is already off returns OK after one read
                // and one 50 ms sleep.
                status = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                Thread.Sleep(50);
            } while (status.HasFlag(StatusWord.EndstufeAktiv) && elapsed < TimeoutMS);

            if (elapsed < TimeoutMS)
            {
                return LogErrorCodes.OK;
            }
            return LogErrorCodes.CommandTimeout;
        }

        #endregion
    }
}
