/*
 * Internal helpers of a controller class that mirrors a dictionary of ComObjects, keyed by
 * ComObjectType, to and from a device through Connection.ReadComObjectFromController. A single
 * read fetches limits once, narrows the raw int to the declared type, maintains the VALID, CHANGED
 * and NOTREADABLE flags and counts failures toward TRYCONNECTION. Notification either queues IDs
 * in UpdateBacklog or raises RegisterChanged, ArrayRegisterChanged and, for tracked IDs,
 * StatusChanged. Also bulk load and save, ASCII packing of four bytes per int, CAN scaling ratios
 * and product XML loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using item.Logger;
using itemProductsList;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Item to ComObjects Handling
        /// <summary>
        /// Null gives NoRead_ObjectNotFound. Otherwise an 'R' read is issued, and its return code
        /// 1, 0, 2 or 3 selects success, connection failure, device error or unknown error.
        /// </summary>
        private LogErrorCodes ReadSingleRegisterFromController_Internal(ComObject Object)
        {
            if (Object == null)
            {
                return LogErrorCodes.NoRead_ObjectNotFound;
            }
            // Tested before the connection, so this returns OK even while disconnected.
            if (CheckComObjectDoesNotExistOnController(Object.ID)) { return LogErrorCodes.OK; }
            if (!IsConnected) { return LogErrorCodes.NoRead_ConnectionFailed; }
            // Index 0 or WRITEONLY means there is nothing to read.
            if (Object.Index == 0 || Object.HasFlag(ComStatusFlags.WRITEONLY)) { return LogErrorCodes.NoRead_ObjectNotReadable; }
            // Limits are fetched once per controller register, because
            // ReadMinMaxFromController_Internal sets MINMAXVALID even when both limit reads fail.
            if (Object.RegisterType == RegisterType.Controller && !Object.HasFlag(ComStatusFlags.MINMAXVALID))
            {
                ReadMinMaxFromController_Internal(Object);
            }

            int Value = 0;
            int Error = Connection.ReadComObjectFromController(Object.RegisterType, 'R', Object.Index, Object.SubIndex, ref Value);
            // The device value arrives as an int, and these casts sign-extend or truncate it to
            // the declared type. Raw 255 as SByte gives -1, raw -1 as Byte gives 255, raw 0x12345
            // as UInt16 gives 0x2345; UInt32 keeps the bit pattern.
            if (Object.InVariableType == typeof(SByte))
            {
                Value = (sbyte)Value;
            }
            else if (Object.InVariableType == typeof(Byte))
            {
                Value = (byte)Value;
            }
            else if (Object.InVariableType == typeof(UInt32))
            {
                Value = (int)(uint)Value;
            }
            else if (Object.InVariableType == typeof(Int16))
            {
                Value = (short)Value;
            }
            else if (Object.InVariableType == typeof(UInt16))
            {
                Value = (ushort)Value;
            }

            if (Error == 1)
            {
                Object.SetValueFromController(Value);
                Object.ClearFlag(ComStatusFlags.PARAMCHANGED);
                Object.ClearFlag(ComStatusFlags.NOTREADABLE);
                // An event is raised only for subscribed objects, the status word, objects marked
                // CHANGED, or a read into a not-yet-VALID object. An unchanged, unsubscribed value
                // is stored without an event.
                if (SubscribedComObjectQueue.Contains(Object.ID) || Object.ID == ComObjectType.STATUSWORD || Object.HasFlag(ComStatusFlags.CHANGED) || !Object.HasFlag(ComStatusFlags.VALID))
                {
                    Object.ClearFlag(ComStatusFlags.CHANGED);
                    Object.SetFlag(ComStatusFlags.VALID);
                    RaiseComObjectChangedEvent(Object.ID);
                }
                // Repeated here for the path that raised no event.
                Object.SetFlag(ComStatusFlags.VALID);
                // Any success resets the counter, so only consecutive failures count: with
                // MaxReadErrors 3, the sequence fail, fail, success, fail leaves ReadErrors at 1.
                ReadErrors = 0;
                return LogErrorCodes.OK;
            }
            if (Error == 0)
            {
                // Only failures on controller registers while connected are counted and logged,
                // and the status turns to TRYCONNECTION once the count reaches MaxReadErrors.
                Object.SetFlag(ComStatusFlags.NOTREADABLE);
                if (IsConnected && Object.RegisterType == RegisterType.Controller)
                {
                    ReadErrors++;
                    if (ReadErrors >= MaxReadErrors)
                    {
                        ComStatus = ComStatus.TRYCONNECTION;
                    }
                    LogEvent(string.Format("ComObject: {0} = {1} - Unable to read - Connection failed", Object.ID, Object.GetValueForController()), 20, LogType.Error);
                }
                return LogErrorCodes.NoRead_ConnectionFailed;
            }
            if (Error == 2)
            {
                ComError error = (ComError)GetConnectionErrorValue();
                // ComObjectDoesNotExist returns OK without marking the object NOTREADABLE.
                if (error == ComError.ComObjectDoesNotExist)
                {
                    return LogErrorCodes.OK;
                }
                LogEvent(string.Format("ComObject: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.GetValueForController(), error.ToString()), 21, LogType.Warning);
                return LogErrorCodes.NoRead_ErrorReturned;
            }
            // Code 3 and any unlisted code both return NoRead_UnknownError with event id 22.
            if (Error == 3)
            {
                ComError error = (ComError)GetConnectionErrorValue();
                LogEvent(string.Format("ComObject: {0} = {1} - Unable to read - Unknown error: {2}", Object.ID, Object.GetValueForController(), error.ToString()), 22, LogType.Error);
                return LogErrorCodes.NoRead_UnknownError;
            }
            LogEvent(string.Format("ComObject: {0} = {1} - Unable to read - Unknown error.", Object.ID, Object.GetValueForController()), 22, LogType.Error);
            return LogErrorCodes.NoRead_UnknownError;
        }
        /// <summary>
        /// Marks both limits unreadable, then reads the minimum ('N') and maximum ('X'), clearing
        /// each flag on success. A failed read keeps the int.MinValue or int.MaxValue default, so
        /// reading only the minimum stores (min, int.MaxValue). Limits are stored only if at least
        /// one read succeeded, while MINMAXVALID is set and true returned in every case.
        /// </summary>
        private bool ReadMinMaxFromController_Internal(ComObject Object)
        {
            bool found = false;
            Object.SetFlag(ComStatusFlags.MINNOTREADABLE);
            Object.SetFlag(ComStatusFlags.MAXNOTREADABLE);

            int Min = Int32.MinValue;
            int Max = Int32.MaxValue;

            int Error = Connection.ReadComObjectFromController(Object.RegisterType, 'N', Object.Index, Object.SubIndex, ref Min);
            if (Error == 1)
            {
                Object.ClearFlag(ComStatusFlags.MINNOTREADABLE);
                found = true;
            }
            else if (Error == 0)
            {
                if (IsConnected)
                {
                    LogEvent(string.Format("ReadMinFromController: {0} - Unable to read - Connection failed", Object.ID), 20, LogType.Error);
                }
            }
            else if (Error == 2)
            {
                ComError error = (ComError)GetConnectionErrorValue();
                // ComObjectHasNoMinValue is an expected answer and goes unlogged; the maximum read
                // treats ComObjectHasNoMaxValue the same way.
                if (error != ComError.ComObjectHasNoMinValue)
                {
                    LogEvent(string.Format("Min: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.ToString(), error.ToString()), 21, LogType.Error);
                }
            }
            Error = Connection.ReadComObjectFromController(Object.RegisterType, 'X', Object.Index, Object.SubIndex, ref Max);
            if (Error == 1)
            {
                Object.ClearFlag(ComStatusFlags.MAXNOTREADABLE);
                found = true;
            }
            else if (Error == 0)
            {
                if (IsConnected)
                {
                    LogEvent(string.Format("ReadMaxFromController: {0} - Unable to read - Connection failed", Object.ID), 20, LogType.Error);
                }
            }
            else if (Error == 2)
            {
                ComError error = (ComError)GetConnectionErrorValue();
                if (error != ComError.ComObjectHasNoMaxValue)
                {
                    LogEvent(string.Format("Max: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.ToString(), error.ToString()), 21, LogType.Error);
                }
            }

            if (found)
            {
                // The maximum of POSITIONCONTROLWORD becomes -1 whatever the device reported.
                if (Object.ID == ComObjectType.POSITIONCONTROLWORD)
                {
                    Max = -1;
                }
                Object.SetMinMax(Min, Max);
            }

            Object.SetFlag(ComStatusFlags.MINMAXVALID);

            return true;
        }
        /// <summary>
        /// Null for a type not in the dictionary. Callers that chain GetValue on the result rely on
        /// the type being present.
        /// </summary>
        internal ComObject Get(ComObjectType ObjectType)
        {
            return ComObjects.ContainsKey(ObjectType) ? ComObjects[ObjectType] : null;
        }
        /// <summary>
        /// Set and Set64 do nothing for an unknown type.
        /// </summary>
        internal void Set(ComObjectType ObjectType, object Value)
        {
            if (ComObjects.ContainsKey(ObjectType))
            {
                ComObjects[ObjectType].SetValue(Value);
            }
        }
        internal void Set64(ComObjectType ObjectType, double Value)
        {
            if (ComObjects.ContainsKey(ObjectType))
            {
                ComObjects[ObjectType].SetValue64(Value);
            }
        }

        /// <summary>
        /// The flag and limit wrappers return false when the object is null or its type is absent.
        /// In the type overloads, &amp;&amp; skips the indexer for a missing key.
        /// </summary>
        internal bool SetFlag(ComObject Object, ComStatusFlags Flag)
        {
            if (Object != null)
            {
                Object.SetFlag(Flag);
                return true;
            }
            return false;
        }
        internal bool ClearFlag(ComObject Object, ComStatusFlags Flag)
        {
            if (Object != null)
            {
                Object.ClearFlag(Flag);
                return true;
            }
            return false;
        }
        internal bool SetFlag(ComObjectType ObjectType, ComStatusFlags Flag)
        {
            return ComObjects.ContainsKey(ObjectType) && SetFlag(ComObjects[ObjectType], Flag);
        }
        internal bool ClearFlag(ComObjectType ObjectType, ComStatusFlags Flag)
        {
            return ComObjects.ContainsKey(ObjectType) && ClearFlag(ComObjects[ObjectType], Flag);
        }

        internal bool SetMinMax(ComObject Object, double min, double max)
        {
            if (Object != null)
            {
                Object.SetMinMax(min, max);
                return true;
            }
            return false;
        }
        internal bool SetMinMax(ComObjectType ObjectType, double min, double max)
        {
            return ComObjects.ContainsKey(ObjectType) && SetMinMax(ComObjects[ObjectType], min, max);
        }
        /// <summary>
        /// The compiler picks this overload when both limits are ints, as in SetMinMax(obj, 0,
        /// 100); doubles select the one above.
        /// </summary>
        internal bool SetMinMax(ComObject Object, int min, int max)
        {
            if (Object != null)
            {
                Object.SetMinMax(min, max);
                return true;
            }
            return false;
        }
        internal bool SetMinMax(ComObjectType ObjectType, int min, int max)
        {
            return ComObjects.ContainsKey(ObjectType) && SetMinMax(ComObjects[ObjectType], min, max);
        }


        /// <summary>
        /// Skips the position table, POSITIONTABLEENTRY to POSITIONTABLEPARAMETER inclusive. The
        /// range test depends on the declaration order of ComObjectType.
        /// </summary>
        private void RaiseEventForAllComObjects()
        {
            foreach (ComObject item in ComObjects.Values)
            {
                if (item.ID < ComObjectType.POSITIONTABLEENTRY || item.ID > ComObjectType.POSITIONTABLEPARAMETER)
                {
                    RaiseComObjectChangedEvent(item);
                }
            }
        }
        /// <summary>
        /// While updating is inhibited, the ID is queued once in UpdateBacklog and nothing else
        /// happens, flags included. Otherwise CHANGED and UNITCHANGED are cleared, and handlers
        /// receive the ComObjectValue from Clone rather than the ComObject.
        /// </summary>
        private void RaiseComObjectChangedEvent(ComObject ObjectOriginal)
        {
            if (IsUpdatingInhibited)
            {
                if (!UpdateBacklog.Contains(ObjectOriginal.ID))
                {
                    UpdateBacklog.Add(ObjectOriginal.ID);
                }
                return;
            }
            ObjectOriginal.ClearFlag(ComStatusFlags.CHANGED);
            ObjectOriginal.ClearFlag(ComStatusFlags.UNITCHANGED);
            ComObjectValue item = ObjectOriginal.Clone();
            // Array objects report through ArrayRegisterChanged with their pointer object's
            // current value and return early. They never raise RegisterChanged or touch
            // CurrentState, and their PointerID must exist in the dictionary.
            if (ObjectOriginal.HasFlag(ComStatusFlags.ISARRAY))
            {
                uint Pointer = Get(ObjectOriginal.PointerID).GetValue<uint>(-1);
                ArrayRegisterChanged?.Invoke(this, item, Pointer, ObjectOriginal.PointerID);
                return;
            }
            RegisterChanged?.Invoke(this, item);

            // StatusChanged follows only when a tracked ID's value differs from CurrentState.
            if (UpdateCurrentStateFromComObject(item))
            {
                SendStatusChangedEvent();
            }
        }
        /// <summary>
        /// Refreshes the error count, mode, position limits and IdentMOK fields from the current
        /// objects before invoking. IdentMOK keeps the low byte as status and the second byte,
        /// unshifted, as error: 0x0312 gives status 0x12 and error 0x0300.
        /// </summary>
        private void SendStatusChangedEvent()
        {
            CurrentState.IlmuErrorCount = CurrentErrorCodes.Count;
            CurrentState.BetriebsArt = (BetriebsArt)(int)Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1);
            CurrentState.MinPosition = Get(ComObjectType.SWENDSWITCHMINIMUMH).GetValue<double>(-1);
            CurrentState.MaxPosition = Get(ComObjectType.SWENDSWITCHMAXIMUMH).GetValue<double>(-1);
            int IdentMOK = Get(ComObjectType.IDENTMOKSTATUS).GetValue<int>(-1);
            CurrentState.IdentMOKStatus = (IdentMOKStatus)(IdentMOK & 0x000000FF);
            CurrentState.IdentMOKError = (IdentMOKError)(IdentMOK & 0x0000FF00);
            StatusChanged?.Invoke(this, CurrentState);
        }
        /// <summary>
        /// Only STATUSWORD and POSACTUAL are stored here; the other tracked IDs just report a
        /// difference and are stored by SendStatusChangedEvent. Positions are compared with !=, so
        /// any change, however small, counts.
        /// </summary>
        private bool UpdateCurrentStateFromComObject(ComObjectValue item)
        {
            bool significant = false;
            switch (item.ID)
            {
                case ComObjectType.STATUSWORD:
                    StatusWord statusWord = (StatusWord)(int)item.GetValue<uint>();
                    if (CurrentState.StatusWord != statusWord)
                    {
                        CurrentState.StatusWord = statusWord;
                        significant = true;
                    }
                    break;
                case ComObjectType.BETRIEBSART:
                    BetriebsArt betriebsArt = (BetriebsArt)(int)item.GetValue<uint>();
                    if (CurrentState.BetriebsArt != betriebsArt)
                    {
                        significant = true;
                    }
                    break;
                case ComObjectType.SWENDSWITCHMINIMUMH:
                    double minPosition = item.GetValue<double>();
                    if (CurrentState.MinPosition != minPosition)
                    {
                        significant = true;
                    }
                    break;
                case ComObjectType.SWENDSWITCHMAXIMUMH:
                    double maxPosition = item.GetValue<double>();
                    if (CurrentState.MaxPosition != maxPosition)
                    {
                        significant = true;
                    }
                    break;
                case ComObjectType.POSACTUAL:
                    double currentPosition = item.GetValue<double>();
                    if (CurrentState.CurrentPosition != currentPosition)
                    {
                        CurrentState.CurrentPosition = currentPosition;
                        significant = true;
                    }
                    break;
                case ComObjectType.IDENTMOKSTATUS:
                    IdentMOKStatus identMOKStatus = (IdentMOKStatus)(item.GetValue<int>() & 0x000000FF);
                    IdentMOKError identMOKError = (IdentMOKError)(item.GetValue<int>() & 0x0000FF00);
                    if (CurrentState.IdentMOKStatus != identMOKStatus)
                    {
                        significant = true;
                    }
                    if (CurrentState.IdentMOKError != identMOKError)
                    {
                        significant = true;
                    }
                    break;
                default:
                    break;
            }

            return significant;
        }
        /// <summary>
        /// IDs without an object are ignored.
        /// </summary>
        private void RaiseComObjectChangedEvent(ComObjectType ID)
        {
            if (ComObjects.ContainsKey(ID))
            {
                RaiseComObjectChangedEvent(ComObjects[ID]);
            }
        }



        /// <summary>
        /// Clears PositionDataBackup, records the serial number and reads position indices 0 to
        /// 254. Entries are keyed by each returned PositionInfo's Index, not by the loop counter.
        /// </summary>
        private void BackupPositionsBeforeTotalFeedConstantChanges()
        {
            BackupControllerSerial = SerialNumber;
            PositionDataBackup.Clear();
            for (int i = 0; i < 255; i++)
            {
                PositionInfo Position = ReadPositionTotalFeedConstantDependables(i);
                PositionDataBackup[Position.Index] = Position.Clone();
            }
        }
        /// <summary>
        /// A zero code never overwrites e, so after several calls e holds the last nonzero code.
        /// </summary>
        private void ExecuteAndMergeError(ref LogErrorCodes e, LogErrorCodes newe)
        {
            if (newe != 0)
            {
                e = newe;
            }
        }
        /// <summary>
        /// Writes and returns the same distance: the limit-switch constant when PRODNOLIMITSWITCH
        /// is nonzero, otherwise the current linear unit's value. It falls back to the constant
        /// when no unit data is found.
        /// </summary>
        private double CalculateAndSetSecurityDistance()
        {
            int LimitSwitchType = Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1);
            if (LimitSwitchType != 0)
            {
                WriteComObject(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
                return SECURITYDISTANCE_LIMITSWITCH;
            }
            else
            {
                LinearUnitData linearUnit = GetCurrentLMUData();
                if (linearUnit != null)
                {
                    WriteComObject(ComObjectType.SECURITYDISTANCE, linearUnit.SecurityDistance);
                    return linearUnit.SecurityDistance;
                }
            }
            WriteComObject(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
            return SECURITYDISTANCE_LIMITSWITCH;
        }
        /// <summary>
        /// Returns a new list ordered by enum value, so callers cannot change which objects the
        /// dictionary holds.
        /// </summary>
        internal List<ComObject> GetComObjectListInternal()
        {
            return ComObjects.Values.OrderBy(x => x.ID).ToList();
        }
        /// <summary>
        /// Flags 0 selects every eligible object; positions 0 to MAXPOSITIONS - 1 are added on
        /// request. An exception is logged and returned as NoRead_UnknownError. ResumeUpdating sits
        /// after the catch, so it pairs with PauseUpdating on both outcomes.
        /// </summary>
        private LogErrorCodes LoadAllComObjectsFromController(bool includePositions = false)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            PauseUpdating();
            try
            {
                ReadAllComObjectsFromController(0);
                if (includePositions)
                {
                    for (int i = 0; i < MAXPOSITIONS; i++)
                    {
                        ReadPosition(i);
                    }
                }
                CheckObjects();
                RaiseEventForAllComObjects();
            }
            catch (Exception ex)
            {
                LogEvent("Loading all objects from the controller failed", (int)LogErrorCodes.NoRead_UnknownError, LogType.Error, ex);
                ret = LogErrorCodes.NoRead_UnknownError;
            }

            ResumeUpdating();
            return ret;
        }
        /// <summary>
        /// Each RESTORE-flagged object gets its backup back and is then sent; send results are
        /// ignored.
        /// </summary>
        private void RestoreObjects()
        {
            foreach (ComObject Object in ComObjects.Values)
            {
                if (Object.HasFlag(ComStatusFlags.RESTORE))
                {
                    Object.RestoreBackup();
                    SendComObjectToController_Internal(Object);
                }
            }
        }
        /// <summary>
        /// First sends 0x00010000 to PROFICOMM, then restores the earlier value in the local object
        /// only. Objects with a nonzero index and category and none of NOWRITE, VOLATILE or
        /// READONLY are sent when Flags is 0 or HasFlag(Flags) holds. Index-0 STRING objects go
        /// through WriteComObject. The last nonzero code wins, starting from the PROFICOMM result.
        /// </summary>
        private LogErrorCodes WriteAllComObjectsToController(ComStatusFlags Flags)
        {
            LogErrorCodes return_error = LogErrorCodes.OK;
            ComObject PC = ComObjects[ComObjectType.PROFICOMM];
            int currentComm = PC.GetValue<int>(-1);
            return_error = WriteComObject(PC, 0x00010000);
            PC.SetValue(currentComm);
            foreach (ComObject Object in ComObjects.Values)
            {
                if (Object.Index != 0 && Object.Category != 0 && !Object.HasFlag(ComStatusFlags.NOWRITE) && !Object.HasFlag(ComStatusFlags.VOLATILE) && !Object.HasFlag(ComStatusFlags.READONLY))
                {
                    if (Object.HasFlag(Flags) || Flags == 0)
                    {
                        // DataLocker is held across the adjustment below and the send.
                        lock (Object.DataLocker)
                        {
                            // When this object and the next ComObjectType member are both 0, both
                            // become -1 before sending. This relies on the two members being
                            // adjacent.
                            if (Object.ID == ComObjectType.POSCONTROLDEADRANGENEGH)
                            {
                                if (Object.GetValue<int>(-1) == 0 && ComObjects[(ComObjectType)((int)Object.ID + 1)].GetValue<int>(-1) == 0)
                                {
                                    Object.SetValue(-1);
                                    ComObjects[(ComObjectType)((int)Object.ID + 1)].SetValue(-1);
                                }
                            }
                            LogErrorCodes e = SendComObjectToController_Internal(Object);
                            if (e != 0)
                            {
                                return_error = e;
                            }
                        }
                    }
                }
                else if (Object.Index == 0 && Object.OutUnitType == ComUnitType.STRING)
                {
                    LogErrorCodes e = WriteComObject(Object);
                    if (e != 0)
                    {
                        return_error = e;
                    }
                }
            }
            return return_error;
        }
        /// <summary>
        /// Reads every object except the position table range and INBETRIEBNAHMESTATUSITEM, which
        /// is read last. Nonzero-index objects are read unless WRITEONLY or NOREAD. Each serial
        /// number is built from three consecutive registers starting at its HI object and raises an
        /// event even when the result is null. PROFINETDEVICENAME loses VALID before its read and
        /// then gets an explicit event.
        /// </summary>
        private void ReadAllComObjectsFromController(ComStatusFlags Flags)
        {
            foreach (ComObject Object in ComObjects.Values)
            {
                if (Object.ID != ComObjectType.INBETRIEBNAHMESTATUSITEM)
                {
                    if (Object.ID < ComObjectType.POSITIONTABLEENTRY || Object.ID > ComObjectType.POSITIONTABLEPARAMETER)
                    {
                        if (Object.HasFlag(Flags) || Flags == 0)
                        {
                            if (Object.Index != 0 && !Object.HasFlag(ComStatusFlags.WRITEONLY) && !Object.HasFlag(ComStatusFlags.NOREAD))
                            {
                                ReadComObjectFromController_Internal(Object.ID);
                            }
                            else if (Object.ID == ComObjectType.FSMSERIALNR)
                            {
                                Object.SetValue(ReadASCIIObject(ComObjectType.FSMSERIALNRHI));
                                RaiseComObjectChangedEvent(Object);
                            }
                            else if (Object.ID == ComObjectType.TM1SERIALNR)
                            {
                                Object.SetValue(ReadASCIIObject(ComObjectType.TM1SERIALNRHI));
                                RaiseComObjectChangedEvent(Object);
                            }
                            else if (Object.ID == ComObjectType.TM2SERIALNR)
                            {
                                Object.SetValue(ReadASCIIObject(ComObjectType.TM2SERIALNRHI));
                                RaiseComObjectChangedEvent(Object);
                            }
                            else if(Object.ID == ComObjectType.PROFINETDEVICENAME)
                            {
                                Object.ClearFlag(ComStatusFlags.VALID);
                                ReadComObjectFromController_Internal(Object.ID);
                                RaiseComObjectChangedEvent(Object);
                            }
                        }
                    }
                }
            }
            ReadComObjectFromController_Internal(ComObjectType.INBETRIEBNAHMESTATUSITEM);
        }
        /// <summary>
        /// If either half of a numerator/divisor pair is zero, both halves get defaults: position
        /// 1/100, speed and acceleration 60/100, torque constant 1.0. When connected they are
        /// written to the controller, otherwise only local objects change. POSNUMERATOR 5 with
        /// POSDIVISOR 0 becomes 1/100.
        /// </summary>
        private void CheckObjects()
        {
            if (ComObjects[ComObjectType.POSDIVISOR].GetValue<uint>(-1) == 0 || ComObjects[ComObjectType.POSNUMERATOR].GetValue<int>(-1) == 0)
            {
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.POSNUMERATOR, 1);
                    WriteComObject(ComObjectType.POSDIVISOR, 100);
                }
                else
                {
                    ComObjects[ComObjectType.POSNUMERATOR].SetValue(1);
                    ComObjects[ComObjectType.POSDIVISOR].SetValue(100);
                }
            }
            if (ComObjects[ComObjectType.SPEEDDIVISOR].GetValue<uint>(-1) == 0 || ComObjects[ComObjectType.SPEEDNUMERATOR].GetValue<int>(-1) == 0)
            {
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.SPEEDNUMERATOR, 60);
                    WriteComObject(ComObjectType.SPEEDDIVISOR, 100);
                }
                else
                {
                    ComObjects[ComObjectType.SPEEDNUMERATOR].SetValue(60);
                    ComObjects[ComObjectType.SPEEDDIVISOR].SetValue(100);
                }
            }
            if (ComObjects[ComObjectType.ACCELDIVISOR].GetValue<uint>(-1) == 0 || ComObjects[ComObjectType.ACCELNUMERATOR].GetValue<int>(-1) == 0)
            {
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.ACCELNUMERATOR, 60);
                    WriteComObject(ComObjectType.ACCELDIVISOR, 100);
                }
                else
                {
                    ComObjects[ComObjectType.ACCELNUMERATOR].SetValue(60);
                    ComObjects[ComObjectType.ACCELDIVISOR].SetValue(100);
                }
            }
            if (ComObjects[ComObjectType.TORQUECONSTANT].GetValue<double>(-1) == 0)
            {
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.TORQUECONSTANT, 1.0);
                }
                else
                {
                    ComObjects[ComObjectType.TORQUECONSTANT].SetValue(1.0);
                }
            }
            // Only when connected, each analog output rereads its scale and function, and the
            // function sets the scale's unit type.
            if (IsConnected)
            {
                ComObject ScaleAOut0 = ReadComObjectFromController_Internal(ComObjectType.SCALEAOUT0);
                uint FunctionAOut0 = ReadComObjectFromController_Internal(ComObjectType.FUNCTIONAOUT0).GetValue<uint>(-1);
                ScaleAOut0.SetAnalogUnitType(FunctionAOut0);

                ComObject ScaleAOut1 = ReadComObjectFromController_Internal(ComObjectType.SCALEAOUT1);
                uint FunctionAOut1 = ReadComObjectFromController_Internal(ComObjectType.FUNCTIONAOUT1).GetValue<uint>(-1);
                ScaleAOut1.SetAnalogUnitType(FunctionAOut1);
            }
        }
        /// <summary>
        /// Unpacks three 32-bit registers, most significant byte first, into 12 ASCII bytes and
        /// drops NULs, so 0x41424344 reads "ABCD". All three objects and _Name get the decoded
        /// name; nothing changes if any read returns null.
        /// </summary>
        private void ReadILMUIdentification()
        {
            ComObject ILMUNameObject1 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME1);
            ComObject ILMUNameObject2 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME2);
            ComObject ILMUNameObject3 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME3);
            if (ILMUNameObject1 != null && ILMUNameObject2 != null && ILMUNameObject3 != null)
            {
                byte[] data = new byte[12];
                int var = ILMUNameObject1.GetValue<int>(-1);
                data[0] = (byte)(var >> 0x18);
                data[1] = (byte)(var >> 0x10);
                data[2] = (byte)(var >> 0x8);
                data[3] = (byte)(var);
                var = ILMUNameObject2.GetValue<int>(-1);
                data[4] = (byte)(var >> 0x18);
                data[5] = (byte)(var >> 0x10);
                data[6] = (byte)(var >> 0x8);
                data[7] = (byte)(var);
                var = ILMUNameObject3.GetValue<int>(-1);
                data[8] = (byte)(var >> 0x18);
                data[9] = (byte)(var >> 0x10);
                data[10] = (byte)(var >> 0x8);
                data[11] = (byte)(var);
                string name = new System.Text.ASCIIEncoding().GetString(data).Replace("\0", "");
                ILMUNameObject1.SetValue(name);
                ILMUNameObject2.SetValue(name);
                ILMUNameObject3.SetValue(name);
                _Name = name;
            }
        }
        /// <summary>
        /// Does nothing for null or whitespace. At most 12 characters are packed into up to three
        /// ints, and registers without data get 0: "Axis1" fills ILMUNAME1 and ILMUNAME2 and writes
        /// 0 to ILMUNAME3. The local objects then take Name, and one event is raised for ILMUNAME1.
        /// </summary>
        private void WriteILMUIdentification(string Name)
        {
            if (String.IsNullOrWhiteSpace(Name))
            {
                return;
            }
            int[] name;
            if (Name.Length > 12)
                name = ConvertToIntegerArray(Name.Substring(0, 12));
            else
                name = ConvertToIntegerArray(Name);
            if (name.Length >= 1)
                WriteComObject(ComObjects[ComObjectType.ILMUNAME1], name[0]);
            else
                WriteComObject(ComObjects[ComObjectType.ILMUNAME1], 0);
            if (name.Length >= 2)
                WriteComObject(ComObjects[ComObjectType.ILMUNAME2], name[1]);
            else
                WriteComObject(ComObjects[ComObjectType.ILMUNAME2], 0);
            if (name.Length >= 3)
                WriteComObject(ComObjects[ComObjectType.ILMUNAME3], name[2]);
            else
                WriteComObject(ComObjects[ComObjectType.ILMUNAME3], 0);
            Get(ComObjectType.ILMUNAME1).SetValue(Name);
            Get(ComObjectType.ILMUNAME2).SetValue(Name);
            Get(ComObjectType.ILMUNAME3).SetValue(Name);

            RaiseComObjectChangedEvent(ComObjectType.ILMUNAME1);
        }

        /// <summary>
        /// Reverses each 4-byte group so that, on a little-endian machine, each int holds its first
        /// character in the top byte. "ABCDE" becomes 0x41424344 and 0x45000000. An empty string
        /// gives an empty array, and non-ASCII characters encode as '?'.
        /// </summary>
        private int[] ConvertToIntegerArray(string value)
        {
            byte[] array = System.Text.Encoding.ASCII.GetBytes(value);
            // Rounds up to a multiple of four, so 5 bytes become 8, zero-padded.
            int resizeInt = (int)Math.Ceiling(array.Length / 4.0) * 4;
            Array.Resize(ref array, resizeInt);
            ReverseByteOrder(array);
            int[] result = new int[array.Length / 4];
            Buffer.BlockCopy(array, 0, result, 0, array.Length);
            return result;
        }
        /// <summary>
        /// Reverses each 4-byte group in place. The length must be a multiple of four, which both
        /// callers ensure, or Array.Reverse throws on the last group.
        /// </summary>
        private void ReverseByteOrder(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 4)
            {
                Array.Reverse(bytes, i, 4);
            }
        }
        /// <summary>
        /// Reads ObjectHigh and the next two ComObjectType members. The first two supply four bytes
        /// each and the third only its low two, giving 10 ASCII bytes. NULs are kept here, and null
        /// is returned when any read returns null.
        /// </summary>
        private string ReadASCIIObject(ComObjectType ObjectHigh)
        {
            ComObject ILMUNameObject1 = ReadComObjectFromController_Internal(ObjectHigh);
            ComObject ILMUNameObject2 = ReadComObjectFromController_Internal(ObjectHigh + 1);
            ComObject ILMUNameObject3 = ReadComObjectFromController_Internal(ObjectHigh + 2);
            if (ILMUNameObject1 != null && ILMUNameObject2 != null && ILMUNameObject3 != null)
            {
                byte[] data = new byte[10];
                uint var = ILMUNameObject1.GetValue<uint>(-1);
                data[0] = (byte)(var >> 0x18);
                data[1] = (byte)(var >> 0x10);
                data[2] = (byte)(var >> 0x8);
                data[3] = (byte)(var);
                var = ILMUNameObject2.GetValue<uint>(-1);
                data[4] = (byte)(var >> 0x18);
                data[5] = (byte)(var >> 0x10);
                data[6] = (byte)(var >> 0x8);
                data[7] = (byte)(var);
                var = ILMUNameObject3.GetValue<uint>(-1);
                data[8] = (byte)(var >> 0x8);
                data[9] = (byte)(var);
                return new System.Text.ASCIIEncoding().GetString(data);
            }
            return null;
        }
        /// <summary>
        /// Inverse of ConvertToIntegerArray that stops at the first zero byte: 0x41424344 and
        /// 0x45000000 give "ABCDE".
        /// </summary>
        private string ConvertToString(int[] data)
        {
            int byteLength = Buffer.ByteLength(data);
            byte[] result = new byte[byteLength];
            Buffer.BlockCopy(data, 0, result, 0, byteLength);
            ReverseByteOrder(result);

            result = result.TakeWhile(x => x != 0).ToArray();
            return System.Text.Encoding.ASCII.GetString(result);
        }

        /// <summary>
        /// Writes at most min(pointer MaxValue, 60) ints through the pointer/data pair and stops
        /// right after the first 0. "dev" is written as 0x64657600 at index 0 and 0 at index 1. A
        /// name filling every slot gets no 0, and characters beyond the slots are dropped.
        /// </summary>
        private void WriteProfinetDevicename(ComObjectType pointerId, ComObjectType dataId, string value)
        {
            int maxLen = Math.Min((int)ReadComObjectFromController_Internal(pointerId).MaxValue, 60);
            int[] data = ConvertToIntegerArray(value);
            for (int i = 0; i < maxLen; i++)
            {
                int current = i < data.Length ? data[i] : 0;
                WriteComObject(pointerId, i, dataId, current);
                if (current == 0) { break; }
            }
            Get(ComObjectType.PROFINETDEVICENAME).SetValue(value);
            RaiseComObjectChangedEvent(ComObjectType.PROFINETDEVICENAME);
            RaiseComObjectChangedEvent(dataId);
        }

        /// <summary>
        /// Reads indices from 0 up to min(pointer MaxValue, 60) - 1 and stops at the first zero
        /// int. Unread entries stay 0, and ConvertToString cuts at the first zero byte.
        /// </summary>
        private string ReadProfinetDevicename(ComObjectType pointerId, ComObjectType dataId)
        {
            int maxIndex = (int)ReadComObjectFromController_Internal(pointerId).MaxValue;
            int[] data = new int[Math.Min(maxIndex, 60)];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = GetComObjectValue<int>(pointerId, i, dataId);
                if (data[i] == 0) { break; }
            }
            return ConvertToString(data);
        }

        /// <summary>
        /// Shifts out shared factors of two, then tries odd factors i from 3 while i is below a
        /// third of the smaller value, which shrinks as factors come out. 250/1000 becomes 125/500,
        /// then 25/100, 5/20 and 1/4.
        /// </summary>
        private static void Reduce(ref int Num, ref uint Div)
        {
            while (((Num & 1) == 0) && ((Div & 1) == 0))
            {
                Num >>= 1;
                Div >>= 1;
            }
            int i;
            int n = (int)Math.Min((long)Num, (long)Div);
            for (i = 3; i < (n / 3.0); i += 2)
            {
                while ((Num % i == 0) && (Div % i == 0))
                {
                    Num /= i;
                    Div /= (uint)i;
                    n = (int)(n / (double)i);
                }
            }
        }
        /// <summary>
        /// Multiplies CANAbtrieb times Decimals by 65536 for 0xC0, by 1 for 0xC1, by 360 for 0x41,
        /// and by FeedConstant, truncated to int, for 1 or 2. Any other PositionUnits returns 1.
        /// 0x41 with CANAbtrieb 1 and Decimals 100 gives 36000. The final uint cast wraps larger
        /// results.
        /// </summary>
        private static uint GetCANDivisor(int PositionUnits, uint CANAbtrieb, int Decimals, double FeedConstant)
        {
            long Erg = 1;
            switch (PositionUnits)
            {
                case 0xC0:
                    Erg = Erg * 65536 * CANAbtrieb * Decimals;
                    break;
                case 0xC1:
                    Erg = Erg * CANAbtrieb * Decimals;
                    break;
                case 0x41:
                    Erg = Erg * 360 * CANAbtrieb * Decimals;
                    break;
                case 1:
                    Erg = (int)((Erg * FeedConstant) * CANAbtrieb * Decimals);
                    break;
                case 2:
                    Erg = (int)((Erg * FeedConstant) * CANAbtrieb * Decimals);
                    break;
            }
            return (uint)Erg;
        }
        /// <summary>
        /// divFactor is 10^decimalPlaces; below three places, numFactor scales divFactor up to
        /// 1000. One place gives 100/1000, three give 1/1000 and four give 1/10000.
        /// </summary>
        private static void GetCANFactors(int decimalPlaces, out int numFactor, out int divFactor)
        {
            numFactor = 1;
            divFactor = (int)Math.Pow(10, decimalPlaces);
            int f = 3 - decimalPlaces;
            if (f > 0)
            {
                numFactor = (int)Math.Pow(10, f);
                divFactor = divFactor * numFactor;
            }
        }
        /// <summary>
        /// Multiplies by ten until the value is whole or decimals reaches 10^8, then reduces: 0.75
        /// becomes 75/100 and then 3/4. If the cap is reached, the int cast cuts off any remaining
        /// fraction.
        /// </summary>
        private static void GetNumDivfromFeedConstant(double FeedConstant, ref int Num, ref uint Div)
        {
            uint decimals = 1;
            while (FeedConstant != (int)FeedConstant && decimals < 100000000)
            {
                decimals *= 10;
                FeedConstant *= 10;
            }
            int Zahler = (int)FeedConstant;
            Reduce(ref Zahler, ref decimals);
            Num = Zahler;
            Div = decimals;
        }
        /// <summary>
        /// Applies the embedded DefaultMinMax limits to each listed ID present in the dictionary
        /// and skips the rest. Any exception is logged as event 12, and entries applied before it
        /// stay applied.
        /// </summary>
        private void LoadDefaultMinMaxValue()
        {
            System.Reflection.Assembly assembly = GetType().Assembly;
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream("lanlaNia.DefaultMinMax.xml"))
                {
                    ComObjectMinMax comobjectMinMax = ComObjectMinMax.DeserializeFromXML(stream);
                    foreach (var minMax in comobjectMinMax.ComObjects)
                    {
                        if (ComObjects.ContainsKey(minMax.ID))
                        {
                            ComObject comObject = ComObjects[minMax.ID];
                            comObject?.SetMinMax(minMax.Min, minMax.Max);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent($"Loading default Min/Max file failed", 12, LogType.Error, ex);
            }
        }
        /// <summary>
        /// Replaces itemProducts with the embedded list. On an exception, itemProducts keeps its
        /// earlier value and event 13 is logged.
        /// </summary>
        private void ReadDefaultProductDataFile()
        {
            System.Reflection.Assembly assembly = GetType().Assembly;
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream("lanlaNia.itemProductList.xml"))
                {
                    itemProducts = itemProductData.DeserializeFromXML(stream);
                }
            }
            catch (Exception ex)
            {
                LogEvent($"Loading default ProductData file failed", 13, LogType.Error, ex);
            }
        }
        private void LoadProductDataFile()
        {
            itemProducts = itemProductsLoader.Load();
        }

        /// <summary>
        /// Appends to the loaded product lists; each file contributes only its matching list, such
        /// as LinearUnitList from CustomLinearUnit.xml. A null result skips that file, and
        /// itemProducts must already be loaded.
        /// </summary>
        private void ReadCustomHardwareFiles()
        {
            itemProductData tmpProducts = itemProductData.DeserializeFromXML("CustomLinearUnit.xml");
            if (tmpProducts != null)
            {
                itemProducts.LinearUnitList.AddRange(tmpProducts.LinearUnitList);
            }
            tmpProducts = itemProductData.DeserializeFromXML("CustomMotor.xml");
            if (tmpProducts != null)
            {
                itemProducts.MotorList.AddRange(tmpProducts.MotorList);
            }
            tmpProducts = itemProductData.DeserializeFromXML("CustomGearbox.xml");
            if (tmpProducts != null)
            {
                itemProducts.GearboxUnitList.AddRange(tmpProducts.GearboxUnitList);
            }
            tmpProducts = itemProductData.DeserializeFromXML("CustomTempSensor.xml");
            if (tmpProducts != null)
            {
                itemProducts.SensorList.AddRange(tmpProducts.SensorList);
            }
            tmpProducts = itemProductData.DeserializeFromXML("CustomLimitSwitch.xml");
            if (tmpProducts != null)
            {
                itemProducts.LimitSwitchList.AddRange(tmpProducts.LimitSwitchList);
            }
        }
        #endregion
    }
}
