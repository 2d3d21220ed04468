using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using item.Logger;
using item.Shared;
using item.Shared.DHCP;
using item.Translation;
using obraVelsList;
using static item.Shared.Bit;

namespace item.ControllerCore
{
    /// <summary>
    /// This is the evsalin class. This class contains all the functions needed to communicate with the item controller and
    /// read and write objects and retrieve information like the operating mode, the product name or sales number.
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Local and Remote Connection Functions

        /// <summary>
        /// Establish a connection with the currently selected remote server. NOTE: 
        /// This operation may take several seconds.
        /// </summary>
        /// <param name="IPAddress">The IPAddress of the remote server</param>
        /// <param name="Port">The UDP Port of the server</param>
        /// <param name="AxisID">Successful connection will claim the given axis for this user only</param>
        /// <param name="UserName">Your username if authentication is enabled, may be null</param>
        /// <param name="UserPass">Your password if authentication is enabled, may be null</param>
        /// <param name="Token">Your API-Token if authentication is enabled, may be null</param>
        /// <returns>LogErrorCodes.OK on success. Error code otherwise.</returns>
        public async Task<LogErrorCodes> ConnectRemoteAsync(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token
           )
        {
            return await Shared.TaskConverter.ToTaskAsync(() => ConnectRemote(IPAddress, Port, AxisID, UserName, UserPass, Token)).ConfigureAwait(false);
        }

        /// <summary>
        /// Establish a connection with the currently selected remote server. NOTE: 
        /// This operation may block for up to 5 seconds.
        /// </summary>
        /// <param name="IPAddress">The IPAddress of the remote server</param>
        /// <param name="Port">The UDP Port of the server</param>
        /// <param name="AxisID">Successful connection will claim the given axis for this user only</param>
        /// <param name="UserName">Your username if authentication is enabled, may be null</param>
        /// <param name="UserPass">Your password if authentication is enabled, may be null</param>
        /// <param name="Token">Your API-Token if authentication is enabled, may be null</param>
        /// <returns>LogErrorCodes.OK on success. Error code otherwise.</returns>
        public LogErrorCodes ConnectRemote(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token)
        {
            if (IsDisposed) return LogErrorCodes.CommandFailed;

            ReStartThread();
            if (ComStatus == ComStatus.CONNECTED)
            {
                if ((ConnectInfo.ConnectMethod != ComDeviceType.UDPRemote) || (ConnectInfo.IP != IPAddress) || (ConnectInfo.Port != Port)
                    || (ConnectInfo.Token != Token) || (ConnectInfo.UserName != UserName)
                    || (ConnectInfo.UserPass != UserPass) || (ConnectInfo.AxisID != AxisID)
                    )
                {
                    ComStatus = ComStatus.OFFLINE;
                    Connection.Disconnect();
                }            
            }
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
            if (ComStatus == ComStatus.OFFLINE)
            {
                ComStatus = ComStatus.TRYCONNECTION;
            }

            string Message = "Connecting to remote axis [" + AxisID + "] on: " + IPAddress + ":" + Port + ", Login: " + UserName + ":***:***";
            LogEvent(Message, 40, LogType.INFO, null);

            //Wait until Connection is finished with max 5s, cancel if connection is refused or timeout
            DateTime lastTime = DateTime.UtcNow;
            while (ComStatus == ComStatus.TRYCONNECTION && (DateTime.UtcNow - lastTime).TotalMilliseconds < 5000) { Thread.Sleep(50); }

            //Function return success if connection was successfull, error if not
            if (ComStatus == ComStatus.CONNECTED) return LogErrorCodes.OK;
            if (ComStatus == ComStatus.TRYCONNECTION) return LogErrorCodes.CommandTimeout;
            return LogErrorCodes.ConnectionAttemptFailed;
        }

        /// <summary>
        /// Disconnect from the remote server
        /// </summary>
        public async Task<LogErrorCodes> DisconnectAsync()
        {
            return await Shared.TaskConverter.ToTaskAsync(() => Disconnect()).ConfigureAwait(false);
        }

        /// <summary>
        /// Disconnect from the remote server
        /// </summary>
        public LogErrorCodes Disconnect()
        {
            RestoreObjects();
            OnStopConnection(true);


            try
            {
                StopThread = true;
                if (ParametrierThread != null)
                {
                    if (!ParametrierThread.Join(500))
                    {
                        throw new talbeRix("ParametrierThread.Join timed out.");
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

        #region Support Functions

        /// <summary>
        /// This function gets the file version of the product list.
        /// </summary>
        /// <returns></returns>
        public int GetProductXMLVersion()
        {
            return obraVels.FileVersion;
        }

        /// <summary>
        /// Returns a list of motors from the internal product list.
        /// </summary>
        public List<MotorData> GetMotorList()
        {
            List<MotorData> Temp = new List<MotorData>();
            foreach (var Item in obraVels.MotorList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns a list of temperature sensors from the internal product list.
        /// </summary>
        public List<TempSensorData> GetTempSensorList()
        {
            List<TempSensorData> Temp = new List<TempSensorData>();
            foreach (var Item in obraVels.SensorList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns a list of limit switches from the internal product list.
        /// </summary>
        public List<LimitSwitchData> GetLimitSwitchList()
        {
            List<LimitSwitchData> Temp = new List<LimitSwitchData>();
            foreach (var Item in obraVels.LimitSwitchList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns a list of modules from the internal product list.
        /// </summary>
        public List<ModuleData> GetModuleList()
        {
            List<ModuleData> Temp = new List<ModuleData>();
            foreach (var Item in obraVels.ModuleList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns a list of controllers from the internal product list.
        /// </summary>
        public List<ControllerData> GetControllerList()
        {
            List<ControllerData> Temp = new List<ControllerData>();
            foreach (var Item in obraVels.ControllerList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns a list of linear units from the internal product list.
        /// </summary>
        public List<LinearUnitData> GetLinearUnitList()
        {
            List<LinearUnitData> Temp = new List<LinearUnitData>();
            foreach (var Item in obraVels.LinearUnitList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns a list of the planetary gears from the internal product list.
        /// </summary>
        public List<GearboxUnitData> GetGearboxList()
        {
            List<GearboxUnitData> Temp = new List<GearboxUnitData>();
            foreach (var Item in obraVels.GearboxUnitList)
            {
                Temp.Add(Item.Clone());
            }
            return Temp;
        }

        /// <summary>
        /// Returns the object for a specific motor number. 
        /// </summary>
        /// <param name="MotorNr">Requested Number</param>
        /// <returns>Returns NULL if motor number was not found.</returns>
        public MotorData GetMotorData(int MotorNr)
        {
            try
            {
                var TempItem = obraVels.MotorList.Where(x => x.ProductNumbers.Contains(MotorNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific temperature sensor number. 
        /// </summary>
        /// <param name="SensorNr">Requested Number</param>
        /// <returns>Returns NULL if temperature sensor number was not found.</returns>
        public TempSensorData GetTempSensorData(int SensorNr)
        {
            try
            {
                var TempItem = obraVels.SensorList.Where(x => x.ProductNumbers.Contains(SensorNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private TempSensorData GetTempSensorData(string SensorName)
        {
            try
            {
                var TempItem = obraVels.SensorList.Where(x => x.Name == SensorName);
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific limit switch number. 
        /// </summary>
        /// <param name="LimitSwitchNr">Requested Number</param>
        /// <returns>Returns NULL if limit switch number was not found.</returns>
        public LimitSwitchData GetLimitSwitchData(int LimitSwitchNr)
        {
            try
            {
                var TempItem = obraVels.LimitSwitchList.Where(x => x.ProductNumbers.Contains(LimitSwitchNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific module number. 
        /// </summary>
        /// <param name="ModuleNr">Requested Number</param>
        /// <returns>Returns NULL if module number was not found.</returns>
        public ModuleData GetModuleData(int ModuleNr)
        {
            try
            {
                var TempItem = obraVels.ModuleList.Where(x => x.ProductNumbers.Contains(ModuleNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific controller number. 
        /// </summary>
        /// <param name="ControllerNr">Requested Number</param>
        /// <returns>Returns NULL if controller number was not found.</returns>
        public ControllerData GetControllerData(int ControllerNr)
        {
            try
            {
                var TempItem = obraVels.ControllerList.Where(x => x.ProductNumbers.Contains(ControllerNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific linear unit number. 
        /// </summary>
        /// <param name="LinearUnitNr">Requested Number</param>
        /// <returns>Returns NULL if linear unit number was not found.</returns>
        public LinearUnitData GetLinearUnitData(int LinearUnitNr)
        {
            try
            {
                var TempItem = obraVels.LinearUnitList.Where(x => x.ProductNumbers.Contains(LinearUnitNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific gearbox unit number. 
        /// </summary>
        /// <param name="GearboxUnitNr">Requested Number</param>
        /// <returns>Returns NULL if gearbox unit number was not found.</returns>
        public GearboxUnitData GetGearboxUnitData(int GearboxUnitNr)
        {
            try
            {
                var TempItem = obraVels.GearboxUnitList.Where(x => x.ProductNumbers.Contains(GearboxUnitNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the object for a specific drive set number. 
        /// </summary>
        /// <param name="DriveSetNr">Requested Number</param>
        /// <returns>Returns NULL if drive set number was not found.</returns>
        public DriveSetData GetDriveSetData(int DriveSetNr)
        {
            try
            {
                var TempItem = obraVels.DriveSetList.Where(x => x.ProductNumbers.Contains(DriveSetNr));
                if (TempItem.Count() > 0)
                {
                    return TempItem.First().Clone();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region DHCP Server Functions

        /// <summary>
        /// This function starts the DHCP server inside a seperate thread
        /// </summary>
        public void StartDHCPServer()
        {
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

        /// <summary>
        /// This function stops the DHCP server thread
        /// </summary>
        public void StopDHCPServer()
        {
            if (DHCPServer != null)
            {
                DHCPServer.StopDHCPServer();
            }
        }
        #endregion

        #region Misc Functions

        /// <summary>
        /// This function checks if a digital input is enabled
        /// </summary>
        public bool IsDinEnabled(int din)
        {
            uint? DIN = Get(ComObjectType.DIGITALINPUTS)?.GetValue<uint>();
            return DIN.HasValue && (((uint)DIN >> 1) & (1 << din)) != 0;
        }


        /// <summary>
        /// This function copies the position/feed array stored inside this program in the README report backup function into the current controllers memory.
        /// This function ist not working when there is no backup available stored inside this programm
        /// </summary>
        public async Task<LogErrorCodes> WritePositionBackupIntoControllerAsync()
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WritePositionBackupIntoController()).ConfigureAwait(false);
        }

        /// <summary>
        /// This function copies the position/feed array stored inside this program in the README report backup function into the current controllers memory.
        /// This function ist not working when there is no backup available stored inside this programm
        /// </summary>
        public LogErrorCodes WritePositionBackupIntoController()
        {
            LogErrorCodes Temp = LogErrorCodes.OK;
            if (BackupControllerSerial != SerialNumber)
            {
                return LogErrorCodes.NoWrite_BackupNoValidSerial;
            }
           
            for (int x = 0; x < 255; x++)
            {
                WritePositionTotalFeedConstantDependables(x);
            }

            return Temp;
        }

        /// <summary>
        /// This function gets the driver info for the USB controller.
        /// </summary>
        public string GetDeviceDriverInfo()
        {
            return USBCom.GetDriverInfo();
        }

        public bool SetLanguage(String LanguageID)
        {
            LanguageModel Item = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == LanguageID);
            if (Item != null)
            {
                SetSelectedLanguage(Item);
                GetAllErrors();
                return true;
            }
            return false;
        }

        #endregion

        //Public Functions
        #region Get Internal Values by Events

        /// <summary>
        /// Gets a list of all Com_Objects with their Names, IDs etc.
        /// </summary>
        /// <returns></returns>
        public List<ComObjectValue> GetComObjectList()
        {
            List<ComObjectValue> Values = new List<ComObjectValue>();
            foreach (var item in ComObjects.Values)
            {
                Values.Add(item.Clone());
            }
            return Values;
        }

        /// <summary>
        /// Gets a list of all positions stored in the controller.
        /// </summary>
        /// <returns></returns>
        public List<PositionInfo> GetPositionDataList()
        {
            List<PositionInfo> Values = new List<PositionInfo>();
            foreach (var item in PositionData.Values)
            {
                Values.Add(item.Clone());
            }
            return Values;
        }

        /// <summary>
        /// Returns the currently connected motor
        /// </summary>
        /// <returns></returns>
        public MotorData GetCurrentMotorData()
        {
            return CurrentMotor.Clone();
        }

        /// <summary>
        /// Returns the currently connected LMU.
        /// </summary>
        /// <returns></returns>
        public LinearUnitData GetCurrentLMUData()
        {           
            return CurrentILMU.Clone();
        }

        /// <summary>
        /// Returns the currently connected GEARBOX.
        /// </summary>
        /// <returns></returns>
        public GearboxUnitData GetCurrentGearboxData()
        {
            return CurrentGearbox.Clone();
        }

        /// <summary>
        /// Returns the currently connected temperature sensor.
        /// </summary>
        /// <returns></returns>
        public TempSensorData GetCurrentTempSensorData()
        {
            return CurrentTempSensor.Clone();
        }

        /// <summary>
        /// Returns the currently connected Limit Switch.
        /// </summary>
        /// <returns></returns>
        public LimitSwitchData GetCurrentLimitSwitchData()
        {
            return CurrentLimitSwitch.Clone();
        }

        /// <summary>
        /// Returns the currently connected Modules
        /// </summary>
        /// <returns></returns>
        public async Task<List<ModuleData>> GetCurrentModuleDataAsync()
        {
            return await Shared.TaskConverter.ToTaskAsync(() => GetCurrentModuleData()).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the currently connected Modules
        /// </summary>
        /// <returns></returns>
        public List<ModuleData> GetCurrentModuleData()
        {
            List<ModuleData> Temp = new List<ModuleData>();

            FsmType Fsm = (FsmType)GetComObjectValue<int>(ComObjectType.FSMTYP);
            string FsmSerial = ReadASCIIObject(ComObjectType.FSMSERIALNRHI);

            TechModuleType Tech1 = (TechModuleType)(int)GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL1);
            string Tech1Serial = ReadASCIIObject(ComObjectType.TM1SERIALNRHI);

            TechModuleType Tech2 = (TechModuleType)(int)GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL2);
            string Tech2Serial = ReadASCIIObject(ComObjectType.TM2SERIALNRHI);

            ModuleData TempFsm = obraVels.ModuleList.Find(x => x.Name.ToUpper().Contains("- " + Fsm.ToString().ToUpper()))?.Clone();
            if (TempFsm != null)
            {
                TempFsm.Slot = ModuleSlot.FSM;
                TempFsm.SerialNumber = FsmSerial;
                Temp.Add(TempFsm);
            }

            ModuleData TempTech1 = obraVels.ModuleList.Find(x => x.Name.ToUpper().Contains(Tech1.ToString().ToUpper()))?.Clone();
            if (TempTech1 != null)
            {
                TempTech1.Slot = ModuleSlot.Tech1;
                TempTech1.SerialNumber = Tech1Serial;
                Temp.Add(TempTech1);
            }

            ModuleData TempTech2 = obraVels.ModuleList.Find(x => x.Name.ToUpper().Contains(Tech2.ToString().ToUpper()))?.Clone();
            if (TempTech2 != null)
            {
                TempTech2.Slot = ModuleSlot.Tech2;
                TempTech2.SerialNumber = Tech2Serial;
                Temp.Add(TempTech2);
            }
            return Temp;
        }

        /// <summary>
        /// Returns the currently connected Controller.
        /// </summary>
        /// <returns></returns>
        public ControllerData GetCurrentControllerData()
        {
            return CurrentController.Clone();
        }

        #endregion

        #region Wait For Functions

        /// <summary>
        /// Deactivates all bus systems (CAN, PROFI) to avoid that these busses are overruling the local IOs. This function is only sensible when all drives in your system are controlled by this computer.
        /// </summary>
        public async Task<LogErrorCodes> DeactivateAllBusSystemsAsync()
        {
            return await Shared.TaskConverter.ToTaskAsync(() => DeactivateAllBusSystems()).ConfigureAwait(false);

        }

        /// <summary>
        /// Deactivates all bus systems (CAN, PROFI) to avoid that these busses are overruling the local IOs. This function is only sensible when all drives in your system are controlled by this computer.
        /// </summary>
        public LogErrorCodes DeactivateAllBusSystems()
        {
            uint BitWords = GetComObjectValue<uint>(ComObjectType.PROFICOMM);
            LogErrorCodes Error = WriteComObject(ComObjectType.PROFICOMM, Unset(BitWords, 0));
            ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.CANOPENCOMM, 0));

            return Error;
        }

        /// <summary>
        /// Set the remote clearance selector of the drive. 
        /// </summary>
        /// <param name="NewSelector">New clearance selector.</param>
        public async Task<LogErrorCodes> SetClearanceSelectorAsync(ReglerFreigabeSelector NewSelector)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => SetClearanceSelector(NewSelector)).ConfigureAwait(false);

        }

        /// <summary>
        /// Set the remote clearance selector of the drive. 
        /// </summary>
        /// <param name="NewSelector">New clearance selector.</param>
        public LogErrorCodes SetClearanceSelector(ReglerFreigabeSelector NewSelector)
        {
            return WriteComObject(ComObjectType.REGLERFREIGABESELECTOR, NewSelector);
        }

        /// <summary>
        /// Waits till the referencing is turned on and then off again.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForReferencingOnAndThenOffAsync(int TimeoutMS)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForReferencingOnAndThenOff(TimeoutMS)).ConfigureAwait(false);

        }

        /// <summary>
        /// Waits till the referencing is turned on and then off again.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public LogErrorCodes WaitForReferencingOnAndThenOff(int TimeoutMS)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            StatusWord CurrentStatus;
            bool RunningDetected = false;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;
                CurrentStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>();

                //Wait till references is turned on
                if (CurrentStatus.HasFlag(StatusWord.ReferenceFahrtAktiv)) { RunningDetected = true; }

                //Break if referencing was turned on for some reason and we haven't detected it
                if (!RunningDetected && (RunTime > 1000)) { break; }

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till finished
                if (RunningDetected && (!CurrentStatus.HasFlag(StatusWord.ReferenceFahrtAktiv) || !CurrentStatus.HasFlag(StatusWord.EndstufeAktiv))) { break; }

            } while (RunTime < TimeoutMS);

            if (!RunningDetected) { return LogErrorCodes.CommandFailed; }

            if (RunTime < TimeoutMS)
            {
                //Success
                if (CurrentStatus.HasFlag(StatusWord.ReferenceIsValid)) { return LogErrorCodes.OK; }

                //No Reference Found
                return LogErrorCodes.NoReferencePosition;
            }

            //Timeout
            return LogErrorCodes.CommandTimeout;
        }

        /// <summary>
        /// Waits till the Power Stage is turned on to then turn it off again.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForPowerStageToggleOnAndThenOffAsync(int TimeoutMS)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForPowerStageToggleOnAndThenOff(TimeoutMS)).ConfigureAwait(false);

        }

        /// <summary>
        /// Waits till the Power Stage is turned on to then turn it off again.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public LogErrorCodes WaitForPowerStageToggleOnAndThenOff(int TimeoutMS)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            StatusWord CurrentStatus;
            bool RunningDetected = false;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;
                CurrentStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>();

                //Wait till power stage is turned on
                if (CurrentStatus.HasFlag(StatusWord.EndstufeAktiv)) { RunningDetected = true; }

                //Break if the power stage was not turned on in time
                if (!RunningDetected && (RunTime > 1000)) { break; }

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till finished
                if (RunningDetected && !CurrentStatus.HasFlag(StatusWord.EndstufeAktiv)) { break; }

            } while (RunTime < TimeoutMS);

            if (!RunningDetected) { return LogErrorCodes.CommandFailed; }

            if (RunTime < TimeoutMS)
            {
                //Success
                return LogErrorCodes.OK;
            }
            //Timeout
            return LogErrorCodes.CommandTimeout;
        }

        /// <summary>
        /// Waits till the Power Stage is turned on.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForPowerStageToggleOnAsync(int TimeoutMS)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForPowerStageToggleOn(TimeoutMS)).ConfigureAwait(false);

        }

        /// <summary>
        /// Waits till the Power Stage is turned on.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public LogErrorCodes WaitForPowerStageToggleOn(int TimeoutMS)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            StatusWord CurrentStatus;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;
                CurrentStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>();

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till power stage is turned on
                if (CurrentStatus.HasFlag(StatusWord.EndstufeAktiv)) { break; }

            } while (RunTime < TimeoutMS);

            if (RunTime < TimeoutMS)
            {
                //Success
                return LogErrorCodes.OK;
            }
            //Timeout
            return LogErrorCodes.CommandTimeout;
        }

        /// <summary>
        /// Waits till the Operating mode toggles to the new mode.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <param name="DesiredOperatingMode">The desired new operating mode</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForOperatingModeToggleAsync(int TimeoutMS, BetriebsArt DesiredOperatingMode)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForOperatingModeToggle(TimeoutMS, DesiredOperatingMode)).ConfigureAwait(false);

        }

        /// <summary>
        /// Waits till the Operating mode toggles to the new mode.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <param name="DesiredOperatingMode">The desired new operating mode</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public LogErrorCodes WaitForOperatingModeToggle(int TimeoutMS, BetriebsArt DesiredOperatingMode)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            BetriebsArt CurrentMode;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;
                CurrentMode = (BetriebsArt)ReadComObjectFromController_Internal(ComObjectType.BETRIEBSART).GetValue<uint>();

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till the desired operating mode is active
                if (CurrentMode == DesiredOperatingMode) { break; }

            } while (RunTime < TimeoutMS);

            if (RunTime < TimeoutMS)
            {
                //Success
                return LogErrorCodes.OK;
            }
            //Timeout
            return LogErrorCodes.CommandTimeout;
        }


        /// <summary>
        /// Waits till the Power Stage is turned off.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForPowerStageToggleOffAsync(int TimeoutMS)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForPowerStageToggleOff(TimeoutMS)).ConfigureAwait(false);

        }

        /// <summary>
        /// Waits till the Power Stage is turned off.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public LogErrorCodes WaitForPowerStageToggleOff(int TimeoutMS)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            StatusWord CurrentStatus;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;
                CurrentStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>();

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till power stage is turned off
                if (!CurrentStatus.HasFlag(StatusWord.EndstufeAktiv)) { break; }

            } while (RunTime < TimeoutMS);

            if (RunTime < TimeoutMS)
            {
                //Success
                return LogErrorCodes.OK;
            }
            //Timeout
            return LogErrorCodes.CommandTimeout;
        }

        /// <summary>
        /// Waits till a movement has started and ended.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <param name="Endpos">endposition</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForMovementStartAndEndAsync(int TimeoutMS, double Endpos)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForMovementStartAndEnd(TimeoutMS, Endpos)).ConfigureAwait(false);

        }

        /// <summary>
        /// Waits till a movement has started and ended.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        /// <param name="Endpos">endposition</param>
        public LogErrorCodes WaitForMovementStartAndEnd(int TimeoutMS, double Endpos)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            StatusWord CurrentStatus;
            bool RunningDetected = false;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;

                //Calc position magnitude
                double CalcPos = Math.Abs(ReadComObjectFromController_Internal(ComObjectType.POSACTUAL).GetValue<double>());

                if (Math.Abs(CalcPos - Endpos) < 0.01)
                {
                    RunningDetected = true;
                    break;
                }

                CurrentStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>();

                //Calc speed magnitude
                double CalcSpeed = Math.Abs(ReadComObjectFromController_Internal(ComObjectType.SPEEDACTUAL).GetValue<double>());

                //Detect the start of the movement
                if (!CurrentStatus.HasFlag(StatusWord.IstPositionErreicht) && (CalcSpeed > 0.25)) { RunningDetected = true; }

                //Break if no movement was detected in time
                if (!RunningDetected && (RunTime > 1000)) { break; }


                //Stop waiting when the drive has come to a standstill again
                if (RunningDetected && (CalcSpeed < 0.1)) { break; }

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till finished.
                //As the PositionReached flag is NOT set when there is an error we need to check the error status as well.
                if (RunningDetected && (CurrentStatus.HasFlag(StatusWord.IstPositionErreicht) || !CurrentStatus.HasFlag(StatusWord.EndstufeAktiv))) { break; }

            } while (RunTime < TimeoutMS);

            if (!RunningDetected) { return LogErrorCodes.CommandFailed; }

            if (RunTime < TimeoutMS)
            {
                //Success
                return LogErrorCodes.OK;
            }
            //Timeout
            return LogErrorCodes.CommandTimeout;
        }

        /// <summary>
        /// Waits till the identStatus is finished.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public async Task<LogErrorCodes> WaitForIdentStartAndEndAsync(int TimeoutMS)
        {
            return await Shared.TaskConverter.ToTaskAsync(() => WaitForIdentStartAndEnd(TimeoutMS)).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits till the identStatus is finished.
        /// </summary>
        /// <param name="TimeoutMS">Timeout time in ms</param>
        /// <returns>LogErrorCodes.Ok, if command was successful, LogErrorCodes.CommandTimeout</returns>
        public LogErrorCodes WaitForIdentStartAndEnd(int TimeoutMS)
        {
            DateTime StartTime = DateTime.UtcNow;
            double RunTime = 0;
            IdentMOKStatus IdentStatustemp;
            bool RunningDetected = false;

            do
            {
                RunTime = (DateTime.UtcNow - StartTime).TotalMilliseconds;
                IdentStatustemp = IdentMOKStatus;

                //Wait till mok identification is running
                if (IdentStatustemp.HasFlag(item.ControllerCore.IdentMOKStatus.IdentRunning)) { RunningDetected = true; }

                //Break if mok identification was turned on for some reason before we have detected it
                if (!RunningDetected && (RunTime > 1000)) { break; }

                //Wait a little
                System.Threading.Thread.Sleep(50);

                //Wait till the mok identification is finished
                if (RunningDetected && !IdentStatustemp.HasFlag(item.ControllerCore.IdentMOKStatus.IdentRunning)) { break; }
                
            } while (RunTime < TimeoutMS);

            if (!RunningDetected) { return LogErrorCodes.CommandFailed; }

            if (RunTime < TimeoutMS)
            {
                //Success
                return LogErrorCodes.OK;
            }
            //Timeout
            return LogErrorCodes.CommandTimeout;
        }

        #endregion

    }
}
