/*
 * Device-level commands for a controller reached over USB, serial or UDP. The file covers polling
 * waits for a move or an ident run to start and finish, hardware detection and lookup by serial
 * number, clearing and dumping the error and warning buffers, and a dispatcher for enable,
 * disable, reset, save, SD-card and factory-default commands. Most operations come as a
 * synchronous method plus an Async twin that wraps it through TaskConverter.ToTaskAsync.
 * Detection, lookup and the serial check share DetectionLocker, drop the current link and switch
 * ServiceMode to read-only while probing, then put the saved mode back. The error dump reads
 * indexed buffers under PointerAccessLocker, because the index written to ERRORINDEX selects what
 * the following ERRORBUFFER reads return.
 */
using item.Products;
using item.Shared;
using item.Shared.OS;
using Microsoft.Win32;
using SimpleTcp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Runtime.Intrinsics.X86;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Schema;
using static item.Products.ControllerData;

namespace item.EvsaLin
{
    public sealed partial class ControllerCore : IControllerCore
    {
        /// <summary>
        /// Runs WaitForMovementStartAndEnd through TaskConverter.ToTaskAsync and awaits it with
        /// ConfigureAwait(false), so the continuation does not need the caller's synchronization
        /// context; the result code is passed through unchanged.
        /// </summary>
        public async Task<LogErrorCodes> WaitForMovementStartAndEndAsync(int TimeoutMS, double Endpos)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(()=>{ return (WaitForMovementStartAndEnd(TimeoutMS, Endpos));}).ConfigureAwait(false);

        }


        /// <summary>
        /// Polls the controller every 50 ms to see a move start and then finish. The start counts
        /// when the position-reached flag is clear and the absolute speed exceeds 0.25. Without a
        /// start inside the first 1000 ms it returns CommandFailed. After the start it stops when
        /// speed falls below 0.1, when the position-reached flag is set, or when the output stage
        /// is no longer active. It returns OK if the last measured elapsed time is under TimeoutMS,
        /// otherwise CommandTimeout.
        /// </summary>
        public LogErrorCodes WaitForMovementStartAndEnd(int TimeoutMS, double Endpos)
        {
            DateTime starttime = DateTime.UtcNow;            
            double dt;
            bool startok = false;
            StatusWord stat;

            do
            {
                // dt is taken at the top of each pass, so the value used for the final OK/timeout
                // decision is the time at the start of the last pass, not at the moment of exit.
                dt = (DateTime.UtcNow - starttime).TotalMilliseconds;

                // A move that is already at the target counts as done right away. The actual
                // position is compared against Endpos within 0.01.
                if (Math.Abs(this.ReadComObjectFromController_Internal(ComObjectType.POSACTUAL).GetValue<double>(-1) - Endpos) < 0.01)
                {
                    startok = true;
                    break;
                }

                stat = (StatusWord)this.ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                double speed = Math.Abs(this.ReadComObjectFromController_Internal(ComObjectType.SPEEDACTUAL).GetValue<double>(-1));
                // Example: with the position-reached flag clear and a speed of -0.4, the absolute
                // value 0.4 is above 0.25, so the move counts as started; a speed of 0.2 does not.
                // Once startok is set it stays true for the rest of the loop.
                if (!stat.HasFlag(StatusWord.IstPositionErreicht) && speed > 0.25) startok = true;

                if (!startok)
                {
                    // Example with TimeoutMS 5000: if neither start condition is met by the pass
                    // that begins after 1000 ms, the loop ends and CommandFailed is returned
                    // instead of waiting the full 5000 ms.
                    if (dt > 1000) break;
                }
                else
                {
                    // A started move only ends here once speed falls below 0.1; speeds between 0.1
                    // and 0.25 neither count as a new start nor end the wait.
                    if (speed < 0.1) break;
                }

                Thread.Sleep(50);
                // This test uses the status read before the 50 ms sleep. A drop of the output
                // stage also counts as finished, so a drive that is disabled mid-move ends the
                // wait with OK rather than CommandTimeout if it happens in time.
                if (startok && (stat.HasFlag(StatusWord.IstPositionErreicht) || !stat.HasFlag(StatusWord.EndstufeAktiv))) break;

            } while (dt < TimeoutMS);

            // Example: the move starts at 300 ms and speed drops under 0.1 in the pass that begins
            // at 2100 ms; with TimeoutMS 5000, dt 2100 is below 5000 and OK is returned. A move
            // still running in the pass that starts at 5045 ms fails the loop condition and gives
            // CommandTimeout.
            if (!startok) return LogErrorCodes.CommandFailed;
            if (dt < TimeoutMS) return LogErrorCodes.OK;
            return LogErrorCodes.CommandTimeout;
        }

        /// <summary>
        /// query of ident procedur start and end
        /// </summary>
        /// <param name="TimeoutMS">timeout</param>
        /// <returns>CommandTimeout, wenn in der Zeit nicht fertig</returns>
        public async Task<LogErrorCodes> WaitForIdentStartAndEndAsync(int TimeoutMS)
        {
            // Async twin of WaitForIdentStartAndEnd, run through TaskConverter.ToTaskAsync with
            // ConfigureAwait(false).
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return (WaitForIdentStartAndEnd(TimeoutMS)); }).ConfigureAwait(false);

        }

        /// <summary>
        /// Uses the same polling pattern as the movement wait, driven by the IdentRunning flag of
        /// the IdentMOKStatus property. The run counts as started once the flag is seen; if it is
        /// not seen within the first 1000 ms, CommandFailed is returned. The run counts as finished
        /// once the flag is clear again. The result is OK if it finished while elapsed time was
        /// below TimeoutMS, otherwise CommandTimeout.
        /// </summary>
        public LogErrorCodes WaitForIdentStartAndEnd(int TimeoutMS)
        {
            DateTime starttime = DateTime.UtcNow;
            double dt;
            bool startok = false;
            IdentMOKStatus stat;

            do
            {
                dt = (DateTime.UtcNow - starttime).TotalMilliseconds;

                stat = this.IdentMOKStatus;
                if (stat.HasFlag(IdentMOKStatus.IdentRunning))
                {
                    startok = true;
                }
                if (!startok)
                {
                    if (dt > 1000) break;
                }

                Thread.Sleep(50);
                // The flag read at the top of the pass is tested only after the 50 ms sleep, so
                // every exit costs one extra poll interval.
                if (startok && !stat.HasFlag(IdentMOKStatus.IdentRunning)) break;

            } while (dt < TimeoutMS);

            if (!startok) return LogErrorCodes.CommandFailed;
            if (dt < TimeoutMS) return LogErrorCodes.OK;
            return LogErrorCodes.CommandTimeout;
        }

        #region hardware detection
                /// <summary>
                /// all connected ILMU devices
                /// </summary>
                /// <returns></returns>
                public async Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareAsync(List<string> IP, List<int> Port)
        {
            // Async twin of DetectILMUHardware; a null result means another operation held
            // DetectionLocker.
            return await TaskConverter.ToTaskAsync<Dictionary<string, ConnectionInfo>>(() => { return (DetectILMUHardware(IP, Port)); }).ConfigureAwait(false);

        }
        /// <summary>
        /// Scans USB, serial ports and UDP targets for devices and collects them into one
        /// dictionary keyed by string. Monitor.TryEnter does not wait: if detection,
        /// FindILMUHardware or ExistsSerialAtURL holds DetectionLocker, null is returned at once.
        /// Callers must therefore tell null (busy) apart from an empty dictionary (nothing found).
        /// IP and Port are forwarded unchanged to the UDP probe.
        /// </summary>
        public Dictionary<string, ConnectionInfo> DetectILMUHardware(List<string> IP, List<int> Port)
        {
            if (!Monitor.TryEnter(DetectionLocker))
            {
                return null;
            }
            // The mode is saved before the try so the finally block has it; exceptions are not
            // caught here and reach the caller after the restore and unlock.
            ControllerCoreMode sm = this.ServiceMode;
            try
            {
                // The current link is dropped and the mode is forced to read-only while probing.
                // If a probe throws, the earlier ServiceMode is still restored before the lock is
                // released.
                Disconnect();
                this.ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;

                Dictionary<string, ConnectionInfo> DeviceNames = new Dictionary<string, ConnectionInfo>();                
                // The probes run in a fixed order, USB, then serial, then UDP, and all of them add
                // to the same dictionary.
                DetectILMUDevices_USB(DeviceNames);
                DetectILMUDevices_Serial(DeviceNames);
                DetectILMUDevices_UDP(IP, Port, DeviceNames);
                
                this.ServiceMode = sm;
                return DeviceNames;                
            }
            finally
            {
                this.ServiceMode = sm;
                Monitor.Exit(DetectionLocker);
            }
        }
        
        /// <summary>
        /// all connected ILMU devices (USB, RS232, UDP-Autoip)
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareByAutoIPAsync()
        {
            return await TaskConverter.ToTaskAsync<Dictionary<string, ConnectionInfo>>(() => { return (DetectILMUHardwareByAutoIP()); }).ConfigureAwait(false);

        }
        /// <summary>
        /// Uses the same non-waiting lock, disconnect and read-only handling as DetectILMUHardware,
        /// but only the AutoIP probe fills the dictionary; null again signals that DetectionLocker
        /// was busy.
        /// </summary>
        public Dictionary<string, ConnectionInfo> DetectILMUHardwareByAutoIP()
        {
            if (!Monitor.TryEnter(DetectionLocker))
            {
                return null;
            }
            ControllerCoreMode sm = this.ServiceMode;
            try
            {
                Disconnect();
                this.ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;

                Dictionary<string, ConnectionInfo> DeviceNames = new Dictionary<string, ConnectionInfo>();                
                DetectILMUDevices_AutoIP(DeviceNames);
                
                this.ServiceMode = sm;
                return DeviceNames;
               
            }
            finally
            {
                this.ServiceMode = sm;
                Monitor.Exit(DetectionLocker);
            }
        }

        /// <summary>
        /// ConnectionInfo for SerialAdress, appr. ConnectionURL (USB, RS232, UDP-IPAddress/Autoip)
        /// </summary>
        /// <param name="IP">list with ip for beeing detected, e.g. null or {"169.254.254.254", "192.168.0.254"} with null for autoip</param>
        /// <param name="Port">list with ip ports for beeing detected, e.g. null or {502, 50000}</param>
        /// <param name="Serial">SN</param>
        /// <returns></returns>
        public async Task<ConnectionInfo> FindILMUHardwareAsync(List<string> IP, List<int> Port, uint Serial)
        {
            return await TaskConverter.ToTaskAsync<ConnectionInfo>(() => { return (FindILMUHardware(IP, Port, Serial)); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Looks for one device by serial number, trying USB, then serial ports, then the UDP
        /// targets in IP and Port. It returns the first non-null ConnectionInfo without trying the
        /// later transports. Unlike detection it uses lock, so it waits for a running detection
        /// instead of returning null. Any exception is swallowed, the saved ServiceMode is put back
        /// and null is returned, the same value as "not found".
        /// </summary>
        public ConnectionInfo FindILMUHardware(List<string> IP, List<int> Port,  uint Serial)
        {
            lock (DetectionLocker)
            {
                ControllerCoreMode sm = this.ServiceMode;
                try
                {
                    this.Disconnect();
                    ConnectionInfo usb = null;
                    this.ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
                    usb = FindILMUDevice_USB(Serial);
                    if (usb != null)
                    {

                        // ServiceMode is restored by hand on each exit path, because this method
                        // has no finally block.
                        this.ServiceMode = sm;
                        return usb;
                    }

                    usb = FindILMUDevice_Serial(Serial);
                    if (usb != null)
                    {
                        this.ServiceMode = sm;
                        return usb;
                    }
                    usb = FindILMUDevice_UDP(IP, Port, Serial);
                    this.ServiceMode = sm;
                    
                    return usb;
                }
                catch (Exception)
                {
                    this.ServiceMode = sm;
                }
            }
            return null;
        }

        /// <summary>
        /// Async twin of ExistsSerialAtURL, run through TaskConverter.ToTaskAsync.
        /// </summary>
        public async Task<bool> ExistsSerialAtURLAsync(string URL, uint Serial)
        {
            return await TaskConverter.ToTaskAsync<bool>(() => { return (ExistsSerialAtURL(URL, Serial)); }).ConfigureAwait(false);
        }

        /// <summary>
        /// has the controller the same serial?
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="Serial"></param>
        /// <returns></returns>
        public bool ExistsSerialAtURL(string URL, uint Serial)
        {
            // Waits for DetectionLocker, drops the current link and switches to read-only. It then
            // points the connection at the COM port and the IP and port parsed from URL and
            // connects with the parsed method. It returns true only when the serial read back
            // equals Serial.
            lock (DetectionLocker)
            {
                ControllerCoreMode sm = this.ServiceMode;
                try
                {
                    bool exists = false;
                    this.Disconnect();
                    this.ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
                    // If ConnectionURL.Parse throws for a URL it cannot read, the catch below
                    // turns that into false.
                    ConnectionURL url = ConnectionURL.Parse(URL);
                    this.Connection.SetRS232Port(url.COMPort);
                    this.Connection.SetUDPIPAddress(url.IP, url.Port);
                    // The serial number is only compared when Connect returns a device other than
                    // NONE. Any exception makes the result false.
                    if (ComDeviceType.NONE != this.Connection.Connect(url.ConnectMethod))
                    {   
                        exists = this.GetConnectionSerial() == Serial;
                    }

                    this.ServiceMode = sm;
                    return exists;
                }
                catch (Exception)
                {
                    this.ServiceMode = sm;
                }
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Async twin of ClearWarningsAndErrors.
        /// </summary>
        public async Task<LogErrorCodes> ClearWarningsAndErrorsAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return (ClearWarningsAndErrors()); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Empties the local error list and notifies ErrorsReported subscribers with the new empty
        /// list before anything is sent, so listeners see the cleared state even if the device
        /// writes fail. It then writes 1 to CLEARWARNINGS and to CLEARERRORS. The second result is
        /// folded into err by ExecuteAndMergeError, and the merged code is returned.
        /// </summary>
        public LogErrorCodes ClearWarningsAndErrors()
        {
                this.CurrentErrorCodes = new List<string>();
                this.ErrorsReported?.Invoke(this, this.CurrentErrorCodes);

                LogErrorCodes err = this.WriteComObject(ComObjectType.CLEARWARNINGS, ((object)1));
                ExecuteAndMergeError(ref err, WriteComObject(ComObjectType.CLEARERRORS, ((object)1)));
                return err;
               
        }
        /// <summary>
        /// Async twin of DumpErrors.
        /// </summary>
        public async Task<LogErrorCodes> DumpErrorsAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return (DumpErrors()); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Reads the full error dump and writes it with SerializeToXML under the name
        /// ErrorDumpLog.xml. The returned code is always OK; exceptions from reading or writing are
        /// not caught here.
        /// </summary>
        public LogErrorCodes DumpErrors()
        {
            int err = (int)LogErrorCodes.OK;
            this.ReadErrorDump().SerializeToXML("ErrorDumpLog.xml");
            return (LogErrorCodes)err;
        }


        /// <summary>
        /// Async twin of ReadErrorDump.
        /// </summary>
        public async Task<ErrorDump> ReadErrorDumpAsync()
        {
            return await TaskConverter.ToTaskAsync<ErrorDump>(() => { return (ReadErrorDump()); }).ConfigureAwait(false);

        }
        /// <summary>
        /// Reads the controller's error buffer (up to 32 entries, index 0 to 31) and then its
        /// warning buffer (up to 16 entries, index 0 to 15) into one ErrorDump. Each entry is
        /// selected by writing its index to ERRORINDEX and then read field by field from the
        /// ERRORBUFFER objects. Each list stops early at the first slot whose ErrorValue is 0, or
        /// when the index write does not return OK.
        /// </summary>
        public ErrorDump ReadErrorDump()
        {
            ErrorDump TextDump = new ErrorDump();
            // Operating time is read once before both loops, so the absolute time of every entry
            // is computed from the same reference.
            uint op_time = this.GetComObjectValue<uint>(ComObjectType.BETRIEBSDAUER);

            // The ERRORINDEX write and the ERRORBUFFER reads that follow it must stay together.
            // Any other writer of the index that also takes PointerAccessLocker cannot move it in
            // between, which would make the fields come from a different slot.
            lock (PointerAccessLocker)
            {
                //errors:
                int index = 0;
                do
                {
                    ErrorDescription dump = new ErrorDescription();
                    if ((int)LogErrorCodes.OK != (int)this.WriteComObject(ComObjectType.ERRORINDEX, (object)index)) break;

                    dump.Index = index;
                    dump.ErrorValue = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_NR);
                    dump.Info = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO);

                    dump.Betriebsdauer = op_time;
                    dump.ErrorTime = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_TIME);
                    // Entry time is now minus the seconds between the current operating time and
                    // the error's operating-time stamp. Example: Betriebsdauer 10000 and ErrorTime
                    // 9400 place the error 600 seconds before now.
                    dump.TimeValue = DateTime.UtcNow - TimeSpan.FromSeconds(dump.Betriebsdauer - dump.ErrorTime);
                    // The pattern gives day.month.year hour.minute.second with a literal Z
                    // appended; the value is UTC because it is based on DateTime.UtcNow.
                    dump.Time = dump.TimeValue.ToString("dd.MM.yyyy HH.mm.ssZ");

                    dump.Info2 = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO2);
                    // Example: ErrorValue 0x05030012 gives Const 0x0012 (18) from the low 16 bits.
                    // Code becomes "05-03" from bits 24 to 31 and bits 16 to 19, so Msg is the
                    // translation of "Error_05-03". Bits 20 to 23 are part of neither Code nor
                    // Const.
                    dump.Const = dump.ErrorValue & 0x000FFFF;
                    dump.Code = ((dump.ErrorValue & 0xFF000000) >> 24).ToString("00") + "-" + ((dump.ErrorValue & 0x000F0000) >> 16).ToString("00");
                    dump.Msg = this.Translate("Error_" + dump.Code);

                    // The zero test comes after all reads, so an empty slot still costs a full set
                    // of reads before the loop ends.
                    if (dump.ErrorValue == 0) break; //no error
                    TextDump.Add(dump);
                    index++;

                } while (index <= 31);

                //warnings:
                index = 0;
                do
                {
                    WarningDescription dump = new WarningDescription();
                    // The warning pass writes the same index object with the sign bit set: index 3
                    // is sent as int.MinValue + 3, bit pattern 0x80000003. The fields read after
                    // it go into WarningDescription entries.
                    if ((int)LogErrorCodes.OK != (int)this.WriteComObject(ComObjectType.ERRORINDEX, (object)(int.MinValue + index))) break;

                    dump.Index = index;
                    dump.ErrorValue = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_NR);
                    dump.Info = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO);

                    dump.Betriebsdauer = op_time;
                    dump.ErrorTime = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_TIME);
                    dump.TimeValue = DateTime.UtcNow - TimeSpan.FromSeconds(dump.Betriebsdauer - dump.ErrorTime);
                    dump.Time = dump.TimeValue.ToString("dd.MM.yyyy HH.mm.ssZ");

                    dump.Info2 = this.GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO2);
                    dump.Const = dump.ErrorValue & 0x000FFFF;
                    dump.Code = ((dump.ErrorValue & 0xFF000000) >> 24).ToString("00") + "-" + ((dump.ErrorValue & 0x000F0000) >> 16).ToString("00");
                    dump.Msg = this.Translate("Error_" + dump.Code);

                    if (dump.ErrorValue == 0) break; //no error
                    TextDump.Add(dump);
                    index++;

                } while (index <= 15);

            }

            return TextDump;
        }


        /// <summary>
        /// Async twin of SendDeviceCommandToController.
        /// </summary>
        public async Task<LogErrorCodes> SendDeviceCommandToControllerAsync(IlmuCmd Command)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return (SendDeviceCommandToController(Command)); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Logs the command, then runs the matching device command. Several cases return their own
        /// result code; the cases that break, and any value the switch does not list, end at the
        /// final return of OK.
        /// </summary>
        public LogErrorCodes SendDeviceCommandToController(IlmuCmd Command)
        {
            
            this.LogEvent("Send Controller Command: " + Command.ToString(), 48, item.Shared.Logger.LogType.Information_TxCmdSend);
            switch (Command)
            {
                // Reads the status word and, while the output stage is inactive, writes
                // SetRegFreigabe to REGLERFREIGABE and waits TRANSMISSION_TIMEOUT. It retries for
                // up to 2000 ms and returns OK once a read shows the stage active, otherwise
                // CommandTimeout.
                case IlmuCmd.EnableController:
                    {
                        StatusWord status;
                        DateTime starttime = DateTime.UtcNow;
                        TimeSpan dt;

                        do
                        {
                            //status check:
                            status = (StatusWord)this.ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

                            if (!status.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                this.WriteComObject(ComObjectType.REGLERFREIGABE, (uint)PositioningModeCode.SetRegFreigabe);
                                System.Threading.Thread.Sleep(TRANSMISSION_TIMEOUT);
                            }

                            // The break tests the status read at the top of this pass, so the
                            // effect of a write is only seen on the next pass's read; the final
                            // result also comes from the last status read.
                            if(status.HasFlag(StatusWord.EndstufeAktiv)) break;
                            dt = (DateTime.UtcNow - starttime);
                        } while (dt.TotalMilliseconds < 2000);

                        if (!status.HasFlag(StatusWord.EndstufeAktiv)) return LogErrorCodes.CommandTimeout;
                        return LogErrorCodes.OK;
                    }

                // Disable mirrors Enable: it writes DeactivateFreigabe while the stage is active
                // and returns CommandTimeout if the last read, after up to 2000 ms, still shows it
                // active.
                case IlmuCmd.DisableController:
                    {
                        StatusWord status;
                        DateTime starttime = DateTime.UtcNow;
                        TimeSpan dt;

                        do
                        {
                            //status check:
                            status = (StatusWord)this.ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);       

                            if(status.HasFlag(StatusWord.EndstufeAktiv))
                            {                                
                                this.WriteComObject(ComObjectType.REGLERFREIGABE, (uint)PositioningModeCode.DeactivateFreigabe);
                                System.Threading.Thread.Sleep(TRANSMISSION_TIMEOUT);
                            }

                            if(!status.HasFlag(StatusWord.EndstufeAktiv)) break;
                            dt = (DateTime.UtcNow - starttime);
                        } while (dt.TotalMilliseconds < 2000);

                        if (status.HasFlag(StatusWord.EndstufeAktiv)) return LogErrorCodes.CommandTimeout;
                        return LogErrorCodes.OK;
                    }
               
                // The link is marked OFFLINE and position data is cleared before Connection.Reset.
                // On success the link is marked CONNECTED and OnStartConnection runs. On failure
                // OnStopConnection(false) runs, the status becomes TRYCONNECTION and
                // CommandTimeout is returned. The completion line is logged in both cases.
                case IlmuCmd.DeviceReset:
                    {
                        Thread.Sleep(250);
                        this.ComStatus = ComStatus.OFFLINE;
                        LogErrorCodes ret = LogErrorCodes.OK;
                        this.ClearPositionData();
                        if (this.Connection.Reset())
                        {
                            this.ComStatus = ComStatus.CONNECTED;
                            this.OnStartConnection();
                            // The flag acts once: after a successful reset it turns off all bus
                            // systems, limits clearance to the PC and clears itself, so later
                            // resets skip this step unless it is set again. It stays set when the
                            // reset fails.
                            if (this.DisableBusSystemsAfterReset)
                            {
                                this.DeactivateAllBusSystems();
                                this.SetClearanceSelector(ReglerFreigabeSelector.OnlyPC);
                                this.DisableBusSystemsAfterReset = false;
                            }
                        }
                        else
                        {
                            this.OnStopConnection(false);
                            this.ComStatus = ComStatus.TRYCONNECTION;
                            ret = LogErrorCodes.CommandTimeout;
                        }
                        
                        this.LogEvent("DeviceReset completed", 36, item.Shared.Logger.LogType.Information_TxCmdSend);
                        return ret;
                    }
                // Returns SaveParamsFailed when Connection.SaveParams reports false, OK otherwise.
                case IlmuCmd.SaveData:
                    {
                        Thread.Sleep(250);
                        if (!this.Connection.SaveParams())
                        {
                            this.LogEvent("SaveParams failed", 35, item.Shared.Logger.LogType.Information_TxCmdFailure);
                            return LogErrorCodes.SaveParamsFailed;
                        }
                        this.LogEvent("SaveParams completed", 34, item.Shared.Logger.LogType.Information_TxCmdSend);
                        return LogErrorCodes.OK;
                    }
                case IlmuCmd.SaveToSD:
                    {
                        Thread.Sleep(250);
                        LogErrorCodes err = this.WriteComObject(ComObjectType.SDCARDCOMMAND, SDCardCommand.SAVE_TO_SD);
                        // Success returns SaveToSDCompleted rather than OK, so callers testing for
                        // OK see a successful save as a different code; a failing write returns
                        // its own error code.
                        if (err == LogErrorCodes.OK)
                        {
                            this.LogEvent("SaveToSD completed", 38, item.Shared.Logger.LogType.Information_TxCmdSend);
                            return LogErrorCodes.SaveToSDCompleted;
                        }
                        return err;
                    }
                case IlmuCmd.ReadFromSD:
                    {
                        Thread.Sleep(250);
                        LogErrorCodes err = this.WriteComObject(ComObjectType.SDCARDCOMMAND, SDCardCommand.LOAD_FROM_SD);
                        
                        //needs time to navigate to the startup-ILMU-menu:
                        this.ComStatus = ComStatus.OFFLINE;
                        // OFFLINE and the cleared position data apply whether or not the load
                        // command was accepted.
                        this.ClearPositionData();
                        if (err == LogErrorCodes.OK)
                        {
                            Thread.Sleep(10000);
                            // After a 10 s pause, reconnection is tried 19 times, because the
                            // pre-increment runs cnt from 1 to 19, with 250 ms between tries. The
                            // wait therefore exceeds 14.75 s before CommandTimeout is returned.
                            int cnt = 0;
                            while(++cnt < 20)
                            {
                                Thread.Sleep(250);
                                // A successful connect clears the connection, marks CONNECTED,
                                // reruns OnStartConnection and returns LoadFromSDCompleted rather
                                // than OK.
                                if(ComDeviceType.NONE != Connection.Connect(ComDeviceType.NONE))                               
                                {
                                    Connection.ClearConnection();
                                    this.ComStatus = ComStatus.CONNECTED;
                                    OnStartConnection();
                                    this.LogEvent("ReadFromSD completed", 37, item.Shared.Logger.LogType.Information_TxCmdSend);
                                    return LogErrorCodes.LoadFromSDCompleted;
                                }                                
                            } 
                            this.OnStopConnection(false);
                            this.ComStatus = ComStatus.TRYCONNECTION;
                            err = LogErrorCodes.CommandTimeout;
                        }
                        else
                        {
                            // If the load command write failed, the status goes back to CONNECTED
                            // and CommandFailed is returned; position data stays cleared.
                            this.ComStatus = ComStatus.CONNECTED;
                            err = LogErrorCodes.CommandFailed;
                        }
                        return err;

                    }
                // Follows the same OFFLINE, clear, reconnect and failure handling as DeviceReset,
                // but calls Connection.Init instead of Reset.
                case IlmuCmd.DeviceSetFactoryValuesAndReset:
                    {
                        Thread.Sleep(250);
                        this.ComStatus = ComStatus.OFFLINE;
                        LogErrorCodes ret = LogErrorCodes.OK;
                        this.ClearPositionData();
                        if (this.Connection.Init())
                        {
                            this.ComStatus = ComStatus.CONNECTED;

                            this.OnStartConnection();
                            // With CurrentController null, the null-conditional yields null, which
                            // is not "BL", so the trigger-map reset and save are skipped.
                            if(this.CurrentController?.Series == "BL")
                            {
                                //on BL-Series we need to reset the id-trigger-mappings:
                                this.ResetPositionTriggerMap();
                                this.Connection.SaveParams();
                            }

                        }
                        else
                        {
                            this.OnStopConnection(false);
                            this.ComStatus = ComStatus.TRYCONNECTION;
                            ret = LogErrorCodes.CommandTimeout;
                        }
                        this.LogEvent("DeviceSetFactoryValuesAndReset completed", 39, item.Shared.Logger.LogType.Information_TxCmdSend);
                        return ret;
                    }
                
                case IlmuCmd.SendAllValuesToController:
                    {
                        // Returns the result of writing all objects with default ComStatusFlags
                        // directly.
                        return this.WriteAllComObjectsToController(default(ComStatusFlags));
                    }
                case IlmuCmd.ReadAllValuesFromController:
                    {
                        //on every connect this command is sent after success and 
                        //  the process image is updated
                        this.OnStartConnection();

                        break;
                    }
                case IlmuCmd.RestoreTempObjectsAndDisconnect:
                    {
                        // RestoreObjects is called before Connection.Disconnect; this case then
                        // falls through to the final OK.
                        this.RestoreObjects();
                        this.Connection.Disconnect();
                        break;
                    }

                case IlmuCmd.DeviceSetFactoryValuesWithoutCommParas:
                    {               
                        Thread.Sleep(250);
                        this.ClearPositionData();
                        // The value 222 is passed to SETDEFAULT as given; the write's result is
                        // discarded and the method returns OK.
                        this.WriteComObject(ComObjectType.SETDEFAULT, 222);
                        break;
                    }
            }

            return LogErrorCodes.OK; 
        }

        /// <summary>
        /// Async twin of SendMovementCommandToController; the defaults (zero position, speed and
        /// acceleration, Mode NoChange, ForceMode true) are passed through unchanged.
        /// </summary>
        public async Task<LogErrorCodes> SendMovementCommandToControllerAsync(MovementMode Movement, double Position = 0, double Speed = 0, double Acceleration = 0, PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return (SendMovementCommandToController(Movement, Position, Speed, Acceleration, Mode, ForceMode)); }).ConfigureAwait(false);
        }
    }
}
