/*
 * Moves ComObject values between in-memory objects and the connected controller, with per-object
 * preparation and follow-up hooks. A write runs under the object's DataLocker:
 * BeforeSettingComObjectValue adjusts the value, CheckBounds and SetValue/SetValue64 store it, and
 * AfterSettingComObjectValue updates dependent objects. The value is then sent by
 * SendComObjectToController_Internal, which calls WriteSingleRegisterInController_Internal once
 * per register, and AfterWritingComObjectValueToController raises events. A read goes through
 * ReadComObjectFromController_Internal and ReadSingleRegisterFromController_Internal, which
 * fetches min/max limits the first time. It ends in AfterReadingComObjectFromController. Change
 * notifications pass through RaiseComObjectChangedEvent, which queues IDs in UpdateBacklog while
 * updates are inhibited and otherwise fires RegisterChanged, ArrayRegisterChanged and
 * StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;

using item.Products;
using item.Shared;
using item.Shared.Logger;

namespace item.EvsaLin
{
    /// <summary>
    /// Main LanlaNia. Common interface for clients.
    /// 
    /// Aka: com.cs
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {

        #region Internal Methods

        /// <summary>
        /// Writes a ComObject value including conversion and checking upper and lower bounds
        /// </summary>
        /// <returns>Status bool indicating if writing ComObject to controller was successful</returns>
        private LogErrorCodes WriteComObject(ComObject Object, object Value)
        {
            // The lock covers preparing, storing, the follow-up hook and sending for this one
            // object. Hooks run inside it also set and send other objects, such as POSITIONDECEL,
            // while the lock is held.
            lock (Object.DataLocker)
            {
                // The hook may replace the value: for example, a TORQUECONSTANT of 0.0 becomes 1,
                // and SCALEAOUT values come back as an int. The returned value is what every later
                // step sees.
                Value = BeforeSettingComObjectValue(Object, ref Value);

                // Whatever CheckBounds returns replaces the value before it is stored.
                Value = Object.CheckBounds(Value);
                // POSH/POSL objects form a high/low pair with adjacent IDs. Their numeric values
                // go through SetValue64, while strings and other types fall back to SetValue.
                if (Object.OutUnitType == ComUnitType.POSH || Object.OutUnitType == ComUnitType.POSL)
                {
                    if (Value.GetType() != typeof(string))
                    {
                        if (Value.GetType() == typeof(int))
                        {
                            // Each branch unboxes with the exact boxed type, because C# unboxing
                            // fails when the cast type differs from the boxed type. A boxed int
                            // cannot be cast straight to double.
                            if (!Object.SetValue64((int)Value, false))
                            {
                                // Any failed store returns NoWrite_UnknownError before the
                                // follow-up hook runs and before anything is sent.
                                return LogErrorCodes.NoWrite_UnknownError;
                            }
                        }
                        else if (Value.GetType() == typeof(uint))
                        {
                            if (!Object.SetValue64((uint)Value, false))
                            {
                                return LogErrorCodes.NoWrite_UnknownError;
                            }
                        }
                        else if (Value.GetType() == typeof(double))
                        {
                            if (!Object.SetValue64((double)Value, false))
                            {
                                return LogErrorCodes.NoWrite_UnknownError;
                            }
                        }
                        else if (!Object.SetValue(Value))
                        {
                            return LogErrorCodes.NoWrite_UnknownError;
                        }
                    }
                    else if (!Object.SetValue(Value))
                    {
                        return LogErrorCodes.NoWrite_UnknownError;
                    }
                }
                else if (!Object.SetValue(Value))
                {
                    return LogErrorCodes.NoWrite_UnknownError;
                }

                // Runs after the local store and before sending, so dependent objects (for example
                // POSITIONDECEL) are updated and sent before this object itself.
                AfterSettingComObjectValue(Object);

                // IDs up to this bound are register-backed and go to the controller; the read path
                // uses the same bound. Above it, only PROFINETDEVICENAME is sent, and the rest are
                // stored locally and announced.
                if (Object.ID <= (ComObjectType)16711679)
                {
                    return WriteComObject(Object);
                }
                else if (Object.ID == ComObjectType.PROFINETDEVICENAME)
                {
                    // The device name is written through the pointer and data objects. No result
                    // is checked here, so this branch returns OK.
                    WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, Object.GetValue<string>(-1));
                    return LogErrorCodes.OK;
                }

                // Reached only for IDs above the register bound other than the device name:
                // nothing is sent, and listeners are told of the local change.
                RaiseComObjectChangedEvent(Object.ID);
                return LogErrorCodes.OK;
            }
        }

        /// <summary>
        /// Sends the value already stored, with no hooks or bounds checks before it. The
        /// after-writing hook runs whether or not the send succeeded, and the send result is
        /// returned.
        /// </summary>
        private LogErrorCodes WriteComObject(ComObject Object)
        {
            LogErrorCodes ret = SendComObjectToController_Internal(Object);

            AfterWritingComObjectValueToController(Object);

            return ret;
        }

        /// <summary>
        /// Some ComObjects need handling right before writing values to internal variables in preparation for a later request to write the values to the controller.
        /// PLEASE always call super version when overriding
        /// </summary>
        /// <param name="Object"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private object BeforeSettingComObjectValue(ComObject Object, ref object Value)
        {
            // Only Controller registers get adjustments; CAN, Profibus and other register types
            // pass through unchanged.
            if (Object.RegisterType == RegisterType.Controller)
            {
                switch (Object.ID)
                {
                    case ComObjectType.TORQUECONSTANT:
                        // This cast requires the boxed value to be a double.
                        if ((double)Value == 0.0)
                        {
                            Value = 1;
                        }
                        break;
                    case ComObjectType.ERRORACTIONINDEX:
                        // Once the index object changes, the VALID flag on the value it selects is
                        // cleared.
                        ClearFlag(ComObjectType.ERRORACTION, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.ERRORMINACTIONINDEX:
                        ClearFlag(ComObjectType.ERRORMINACTION, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.POSTRIGGERINDEX:
                        ClearFlag(ComObjectType.POSTRIGGERLEFT, ComStatusFlags.VALID);
                        ClearFlag(ComObjectType.POSTRIGGERRIGHT, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.ROTORTRIGGERINDEX:
                        ClearFlag(ComObjectType.ROTORTRIGGERLEFT, ComStatusFlags.VALID);
                        ClearFlag(ComObjectType.ROTORTRIGGERRIGHT, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.REFERENZFLAGS:
                        // The flags are converted with GetReferenzMethode and written to
                        // REFERENZMETHODE first, through the write-by-type overload. The flags
                        // themselves are stored afterwards. The read path rebuilds the flags from
                        // that method value.
                        WriteComObject(ComObjectType.REFERENZMETHODE, GetReferenzMethode((int)Value));
                        break;
                    case ComObjectType.REGLERFREIGABESELECTOR:
                        // On a series other than "BL", values of 17 and up are shifted down by 16,
                        // and anything still above 6 becomes 1: 18 becomes 2, and 23 becomes 7 and
                        // then 1. On "BL", 5 and 6 become 17, and other values pass unchanged.
                        if (CurrentController.Series != "BL")
                        {
                            // The dynamic cast converts whatever numeric type is boxed, unlike a
                            // direct unboxing cast to int.
                            if ((int)(dynamic)Value >= 17)
                            {
                                Value = (int)(dynamic)Value - 16;
                            }
                            if ((int)(dynamic)Value > 6)
                            {
                                Value = 1;
                            }
                        }
                        else
                        {
                            if ((int)(dynamic)Value == 5 || (int)(dynamic)Value == 6)
                            {
                                Value = 17;
                            }
                        }
                        break;
                    case ComObjectType.SCALEAOUT0:
                    case ComObjectType.SCALEAOUT1:
                        double unitFactor = Object.GetUnitFactor();
                        double currentRange = GetComObjectValue<double>(ComObjectType.AOUTRANGE);
                        double currentResolution = GetComObjectValue<double>(ComObjectType.AOUTRESOLUTION);
                        // The scale is range / (value × unitFactor × resolution) × uint.MaxValue.
                        // For range 1, value 4, factor 1 and resolution 1 this gives 0.25 ×
                        // 4294967295 ≈ 1073741823.75, which the int cast truncates to 1073741823.
                        double num = (currentRange / ((double)(dynamic)Value * unitFactor * currentResolution)) * uint.MaxValue;
                        // Results above int.MaxValue are capped. With range 10, value 20, factor 1
                        // and resolution 1, the result 2147483647.5 becomes 2147483647. A value of
                        // 0 with a positive range divides to +Infinity, which is also capped.
                        if (num > int.MaxValue)
                        {
                            num = int.MaxValue;
                        }
                        // Returns directly with the int scale, so the final return is skipped. The
                        // caller uses this return value, not the ref parameter.
                        return (int)num;
                }
            }

            return Value;
        }

        /// <summary>
        /// Some ComObjects need handling right after internal variables storing the new values were updated.
        /// PLEASE always call super version when overriding
        /// </summary>
        /// <param name="Object"></param>
        private void AfterSettingComObjectValue(ComObject Object)
        {
            if (Object.RegisterType == RegisterType.Controller)
            {
                switch (Object.ID)
                {
                    // The total feed constant is recalculated before the motion objects are
                    // updated.
                    case ComObjectType.MOTIONTYPE:
                        CalculateTotalFeedConstant();
                        UpdateMotionObjects();
                        break;
                    case ComObjectType.FUNCTIONAOUT0:
                    case ComObjectType.FUNCTIONAOUT1:
                        // The FUNCTIONAOUT value, read as uint, sets the analog unit type of the
                        // matching SCALEAOUT object.
                        Get(Object.ID == ComObjectType.FUNCTIONAOUT0 ? ComObjectType.SCALEAOUT0 : ComObjectType.SCALEAOUT1).SetAnalogUnitType(Object.GetValue<uint>(-1));
                        break;
                    case ComObjectType.POSITIONACCEL:
                        // Deceleration is set from the acceleration value and sent directly,
                        // without bounds checks or hooks. It reaches the controller before the
                        // acceleration itself, because this hook runs before the send in
                        // WriteComObject.
                        ComObjects[ComObjectType.POSITIONDECEL].SetValue(Object.GetValue<double>(-1), false);
                        SendComObjectToController_Internal(ComObjects[ComObjectType.POSITIONDECEL]);
                        RaiseComObjectChangedEvent(ComObjectType.POSITIONDECEL);
                        break;
                    case ComObjectType.MOTORMAXCURRENT:
                    case ComObjectType.DREHZAHLGRENZEPOSITIV:
                    case ComObjectType.DREHZAHLGRENZENEGATIV:
                    case ComObjectType.DURCHDREHSCHUTZ:
                        // Any of these four limits changes the derived current-motor object.
                        UpdateCurrentMotorObject();
                        break;
                    case ComObjectType.TORQUECONSTANT:
                        UpdateTorqueObjects();
                        break;
                    case ComObjectType.POSCONTROLPOSSPEED:
                        {
                            // The negative speed mirrors the positive one as a negative magnitude:
                            // 300 gives -300, and -300 also gives -300. It is sent without bounds
                            // checks or hooks.
                            ComObjects[ComObjectType.POSCONTROLNEGSPEED].SetValue(-Math.Abs(Object.GetValue<double>(-1)), false);
                            SendComObjectToController_Internal(ComObjects[ComObjectType.POSCONTROLNEGSPEED]);
                            RaiseComObjectChangedEvent(ComObjectType.POSCONTROLNEGSPEED);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Some ComObjects need handling right after values were written to controller.
        /// PLEASE always call super version when overriding
        /// </summary>
        /// <param name="Object"></param>
        private void AfterWritingComObjectValueToController(ComObject Object)
        {
            // Controller, CAN and Profibus objects get a change event after every write attempt;
            // other register types get none.
            if (Object.RegisterType == RegisterType.Controller)
            {
                // The subtraction cast to uint is at most 1 only for FUNCTIONAOUT0 and the ID
                // right after it, since IDs below FUNCTIONAOUT0 wrap to large unsigned numbers.
                if ((uint)(Object.ID - ComObjectType.FUNCTIONAOUT0) <= 1u)
                {
                    ComObject comObject = Get((Object.ID == ComObjectType.FUNCTIONAOUT0) ? ComObjectType.SCALEAOUT0 : ComObjectType.SCALEAOUT1);
                    // The scale's unit type was changed in the after-setting hook, so its VALID
                    // flag is cleared and listeners are told.
                    comObject.ClearFlag(ComStatusFlags.VALID);
                    RaiseComObjectChangedEvent(comObject.ID);
                }

                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.CAN)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.Profibus)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
        }

        /// <summary>
        /// Some ComObjects need after handling right after values were read from the controller.
        /// PLEASE always call super version when overriding
        /// </summary>
        /// <param name="Object"></param>
        private void AfterReadingComObjectFromController(ComObject Object)
        {
            if (Object.RegisterType == RegisterType.Controller)
            {
                switch (Object.ID)
                {
                    case ComObjectType.REFERENZFLAGS:
                        {
                            // If REFERENZMETHODE is not VALID, it is read first; that nested read
                            // runs its own hook and event. The flags are then rebuilt from it with
                            // GetReferenzFlags.
                            ComObject comObject = ComObjects[ComObjectType.REFERENZMETHODE];
                            if (!comObject.HasFlag(ComStatusFlags.VALID))
                            {
                                ReadComObjectFromController_Internal(comObject.ID);
                            }
                            ComObjects[ComObjectType.REFERENZFLAGS].SetValue(GetReferenzFlags(comObject.GetValue<int>(-1)), false);
                            break;
                        }
                    case (ComObjectType.MOTORMAXCURRENT):
                    case (ComObjectType.DREHZAHLGRENZEPOSITIV):
                    case (ComObjectType.DREHZAHLGRENZENEGATIV):
                    case (ComObjectType.DURCHDREHSCHUTZ):
                        UpdateCurrentMotorObject();
                        break;
                    case ComObjectType.TORQUECONSTANT:
                        // Keeps the TorqueConstant property in step with the value just read.
                        TorqueConstant = Object.GetValue<double>(-1);
                        break;
                }
                // Every Controller read that reaches this hook ends with a change event, whichever
                // case ran.
                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.CAN)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.Profibus)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
        }

        /// <summary>
        /// Internal part of the write routine. Does not apply checks nor calculations to the linear ComObject. Merely sends the value to controller / can / etc.
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        private LogErrorCodes SendComObjectToController_Internal(ComObject Object)
        {
            // A null object returns NoWrite_ObjectNotFound before any other check.
            if (Object == null)
            {
                return LogErrorCodes.NoWrite_ObjectNotFound;
            }

            // Objects with Index 0 or below have no register and keep this default, so they return
            // NoWrite_UnknownError without sending.
            LogErrorCodes success = LogErrorCodes.NoWrite_UnknownError;

            if (Object.Index > 0)
            {
                // For a high half, the low half at ID+1 is written only if the high write
                // succeeded. If the low object is missing, nothing is written and
                // NoWrite_ObjectNotFound is returned.
                if (Object.OutUnitType == ComUnitType.POSH)
                {
                    ComObjectType posl = Object.ID + 1;
                    if (ComObjects.ContainsKey(posl))
                    {
                        // Temporarily fix Poszonedellimit_h bitte berücksichtigen--------
                        if (Object.ID == ComObjectType.POSCONTROLDEADRANGENEGH && Object.GetValue<double>(-1) == 0.0 && ComObjects[posl].GetValue<double>(-1) == 0.0)
                        {
                            // When both halves of this object hold 0.0, both are reset through
                            // SetValueFromController(-1, false) before the two register writes.
                            Object.SetValueFromController(-1, false);
                            ComObjects[posl].SetValueFromController(-1, false);
                        }
                        //-----------------------------------------
                        success = WriteSingleRegisterInController_Internal(Object);
                        if (success == LogErrorCodes.OK)
                        {
                            success = WriteSingleRegisterInController_Internal(ComObjects[posl]);
                        }
                    }
                    else
                    {
                        return LogErrorCodes.NoWrite_ObjectNotFound;
                    }
                }
                else
                {
                    // Every other object, including a low half on its own, is a single register
                    // write.
                    success = WriteSingleRegisterInController_Internal(Object);
                }
            }
            return success;
        }

        /// <summary>
        /// Internal part of the read routine. Does not apply checks nor calculations to the linear ComObject. Merely reads the value from controller / can / etc.
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        private ComObject ReadComObjectFromController_Internal(ComObjectType ObjectType)
        {
            // Unknown types return null, and no event is raised.
            if (!ComObjects.ContainsKey(ObjectType))
            {
                return null;
            }

            ComObject Object = ComObjects[ObjectType];
            LogErrorCodes success = LogErrorCodes.NoRead_UnknownError;

            // Register IDs are read only while connected. Otherwise success stays
            // NoRead_UnknownError, and listeners just get the cached value again.
            if (Object.ID > 0 && Object.ID <= (ComObjectType)16711679)
            {
                if (IsConnected)
                {
                    success = ReadSingleRegisterFromController_Internal(Object);

                    if (success == LogErrorCodes.OK)
                    {
                        // After a successful read, a high half also reads its low partner at ID+1,
                        // and a low half its high partner at ID-1. Either request refreshes both,
                        // and the partner's result becomes the overall result.
                        if (Object.OutUnitType == ComUnitType.POSH)
                        {
                            ComObjectType posl = ObjectType + 1;
                            if (ComObjects.ContainsKey(posl))
                            {
                                success = ReadSingleRegisterFromController_Internal(ComObjects[posl]);
                            }
                        }
                        else if (Object.OutUnitType == ComUnitType.POSL)
                        {
                            ComObjectType posh = ObjectType - 1;
                            if (ComObjects.ContainsKey(posh))
                            {
                                success = ReadSingleRegisterFromController_Internal(ComObjects[posh]);
                            }
                        }
                    }
                }
            }
            else if (Object.ID == ComObjectType.PROFINETDEVICENAME)
            {
                if (IsConnected)
                {
                    // The device name is read while connected and marked VALID. success stays at
                    // its error default, so the after-reading hook is skipped and the event comes
                    // from the else branch.
                    Object.SetValue(ReadProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA), false);
                    Object.SetFlag(ComStatusFlags.VALID);
                }
            }

            if (success == LogErrorCodes.OK)
            {
                // On success, the hook raises the event for Controller, CAN and Profibus objects.
                AfterReadingComObjectFromController(Object);
            }
            else
            {
                // On any failure, listeners are still notified so they see the current cached
                // value.
                RaiseComObjectChangedEvent(Object.ID);
            }

            return Object;
        }

        /// <summary>
        ///  Retrieves the VCI connectoin error code value if an error occoured during Connection
        /// </summary>
        /// <returns></returns>
        private int GetConnectionErrorValue()
        {
            // Returns the connection's error code. Callers ask for it right after the connection
            // returns 2 or 3.
            return Connection.GetErrorValue();
        }

        /// <summary>
        /// Returns true for IDs that the current series lacks. On "BL" these are CUSTOMERID,
        /// 917–920, 922 and 923; on any other series, the two Bluetooth objects. With no controller
        /// or a blank series, nothing is excluded.
        /// </summary>
        private bool CheckComObjectDoesNotExistOnController(ComObjectType id)
        {
            if (CurrentController != null && !string.IsNullOrWhiteSpace(CurrentController.Series))
            {
                if (CurrentController.Series == "BL")
                {
                    if (id == ComObjectType.CUSTOMERID || ((int)id >= 917 && (int)id <= 920) || (int)id == 922 || (int)id == 923)
                    {
                        return true;
                    }
                }
                else
                {
                    if (id == ComObjectType.BLUETOOTHENABLE || id == ComObjectType.BLUETOOTHPARAM)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private LogErrorCodes WriteSingleRegisterInController_Internal(ComObject Object)
        {
            // Objects absent on this series count as written, and the connection is not touched.
            if (CheckComObjectDoesNotExistOnController(Object.ID))
            {
                return LogErrorCodes.OK;
            }
            
            // Permissions depend on ServiceMode: read-only watching needs OBSERVERALLOWED, and
            // movement-only needs CONTROLLERALLOWED. Other modes skip both checks.
            if (ServiceMode == ControllerCoreMode.JustWatching_ReadOnly && !Object.HasFlag(ComStatusFlags.OBSERVERALLOWED))
            {
                return LogErrorCodes.NoWrite_NoPermission;
            }
            if (ServiceMode == ControllerCoreMode.OnlyMovement_ReadWrite && !Object.HasFlag(ComStatusFlags.CONTROLLERALLOWED))
            {
                return LogErrorCodes.NoWrite_NoPermission;
            }

            // Writing requires a connection, a nonzero Index and no READONLY flag.
            if (!IsConnected || Object.Index == 0 || Object.HasFlag(ComStatusFlags.READONLY))
            {
                return LogErrorCodes.NoWrite_ObjectNotWritable;
            }

            // Size in bytes is 4 by default, 1 with DATASIZEBYTE and 2 with DATASIZEWORD. WORD is
            // checked last, so it wins if both flags are set.
            byte valueSize = 4;
            if (Object.HasFlag(ComStatusFlags.DATASIZEBYTE))
            {
                valueSize = 1;
            }
            if (Object.HasFlag(ComStatusFlags.DATASIZEWORD))
            {
                valueSize = 2;
            }

            int value = Object.GetValueForController();
            // Return codes handled: 1 success, 0 connection failure, 2 an error reported with a
            // code, 3 an unknown error. Any other code falls through to the final log.
            int ret = Connection.WriteComObjectToController(Object.RegisterType, Object.Index, Object.SubIndex, value, valueSize);

            switch (ret)
            {
                case 1:
                    // PARAMCHANGED is cleared only after a confirmed write.
                    Object.ClearFlag(ComStatusFlags.PARAMCHANGED);
                    return LogErrorCodes.OK;
                case 0:
                    {
                        if (IsConnected && Object.RegisterType == RegisterType.Controller)
                        {
                            // A single failed write to a Controller register while connected
                            // switches ComStatus to TRYCONNECTION; failed reads are counted first.
                            ComStatus = ComStatus.TRYCONNECTION;
                            LogEvent($"ComObject: {Object.ID} = {value} - Unable to write - Connection failed", 17, LogType.ReportMessage);
                        }
                        return LogErrorCodes.NoWrite_ConnectionFailed;
                    }
                case 2:
                    {
                        var error = (ComError)GetConnectionErrorValue();
                        // A device answer that the object does not exist is treated as a
                        // successful write.
                        if (error == ComError.ComObjectDoesNotExist)
                        {
                            return LogErrorCodes.OK;
                        }
                        LogEvent($"ComObject: {Object.ID} = {value} - Unable to write - Error: {error}", 18, LogType.Error);
                        return LogErrorCodes.NoWrite_ErrorReturned;
                    }
                case 3:
                    {
                        var error = (ComError)GetConnectionErrorValue();
                        LogEvent($"ComObject: {Object.ID} = {value} - Unable to write - Unknown error: {error}", 19, LogType.ReportMessage);
                        return LogErrorCodes.NoWrite_UnknownError;
                    }
            }

            // Reached for return codes other than 0 to 3.
            LogEvent($"ComObject: {Object.ID} = {value} - Unable to write - Unknown error.", 19, LogType.ReportMessage);
            return LogErrorCodes.NoWrite_UnknownError;
        }

        private LogErrorCodes ReadSingleRegisterFromController_Internal(ComObject Object)
        {
            if (Object == null)
            {
                return LogErrorCodes.NoRead_ObjectNotFound;
            }

            // Objects absent on this series count as read, and their stored value is left as it
            // was.
            if (CheckComObjectDoesNotExistOnController(Object.ID))
            {
                return LogErrorCodes.OK;
            }
            if (!IsConnected)
            {
                return LogErrorCodes.NoRead_ConnectionFailed;
            }
            // Index 0 objects and WRITEONLY objects cannot be read.
            if (Object.Index == 0 || Object.HasFlag(ComStatusFlags.WRITEONLY))
            {
                return LogErrorCodes.NoRead_ObjectNotReadable;
            }
            // Limits are fetched once per Controller object. ReadMinMaxFromController_Internal
            // sets MINMAXVALID at its end whatever its reads returned.
            if (Object.RegisterType == RegisterType.Controller && !Object.HasFlag(ComStatusFlags.MINMAXVALID))
            {
                ReadMinMaxFromController_Internal(Object);
            }

            int value = 0;
            // 'R' requests the value, while ReadMinMaxFromController_Internal uses 'N' for the
            // minimum and 'X' for the maximum.
            int ret = Connection.ReadComObjectFromController(Object.RegisterType, 'R', Object.Index, Object.SubIndex, ref value);

            // The raw int is narrowed to the declared input type so sign and width match. Raw 255
            // as sbyte gives -1, 65535 as short gives -1, and -1 as byte gives 255 or as ushort
            // 65535.
            if (Object.InVariableType == typeof(sbyte))
            {
                value = (sbyte)value;
            }
            else if (Object.InVariableType == typeof(byte))
            {
                value = (byte)value;
            }
            else if (Object.InVariableType == typeof(uint))
            {
                value = (int)value;
            }
            else if (Object.InVariableType == typeof(short))
            {
                value = (short)value;
            }
            else if (Object.InVariableType == typeof(ushort))
            {
                value = (ushort)value;
            }

            if (ret == 1)
            {
                // A successful read stores the value, then clears PARAMCHANGED and NOTREADABLE.
                Object.SetValueFromController(value, false);
                Object.ClearFlag(ComStatusFlags.PARAMCHANGED);
                Object.ClearFlag(ComStatusFlags.NOTREADABLE);
                // ------------------- durch backgroundupdater -------------------
                if (SubscribedComObjectQueue.Contains(Object.ID) || Object.ID == ComObjectType.STATUSWORD || Object.HasFlag(ComStatusFlags.CHANGED) || !Object.HasFlag(ComStatusFlags.VALID))
                {
                    // Only subscribed objects, STATUSWORD, objects flagged CHANGED and objects not
                    // yet VALID raise an event here. Other successful polls update silently.
                    Object.ClearFlag(ComStatusFlags.CHANGED);
                    Object.SetFlag(ComStatusFlags.VALID);
                    RaiseComObjectChangedEvent(Object.ID);
                }
                // --------------------------------------------------------------
                Object.SetFlag(ComStatusFlags.VALID);
                // A successful read of any object resets the failed-read counter.
                ReadErrors = 0;
                return LogErrorCodes.OK;
            }
            else if (ret == 0)
            {
                // Failed Controller reads while connected are counted. ComStatus switches to
                // TRYCONNECTION once the count reaches MaxReadErrors.
                Object.SetFlag(ComStatusFlags.NOTREADABLE);
                if (IsConnected && Object.RegisterType == RegisterType.Controller)
                {
                    ReadErrors++;
                    if (ReadErrors >= MaxReadErrors)
                    {
                        ComStatus = ComStatus.TRYCONNECTION;
                    }
                    LogEvent($"ComObject: {Object.ID} = {Object.GetValueForController()} - Unable to read - Connection failed", 20, LogType.ReportMessage);
                }
                return LogErrorCodes.NoRead_ConnectionFailed;
            }
            else if (ret == 2)
            {
                var error = (ComError)GetConnectionErrorValue();
                // A missing object counts as read, but its value is not changed and VALID is not
                // set.
                if (error == ComError.ComObjectDoesNotExist)
                {
                    return LogErrorCodes.OK;
                }
                LogEvent($"ComObject: {Object.ID} = {Object.GetValueForController()} - Unable to read - Connection error: {error}", 21, LogType.Error);
                return LogErrorCodes.NoRead_ErrorReturned;
            }
            else if (ret == 3)
            {
                var error = (ComError)GetConnectionErrorValue();
                LogEvent($"ComObject: {Object.ID} = {Object.GetValueForController()} - Unable to read - Unknown error: {error}", 22, LogType.ReportMessage);
                return LogErrorCodes.NoRead_UnknownError;
            }
            LogEvent($"ComObject: {Object.ID} = {Object.GetValueForController()} - Unable to read - Unknown error.", 22, LogType.ReportMessage);
            return LogErrorCodes.NoRead_UnknownError;
        }

        private bool ReadMinMaxFromController_Internal(ComObject Object)
        {
            bool ret = false;

            // Both limits start as not readable and are cleared only when their read succeeds.
            // An unread min keeps the object's own min, an unread max the full int range.
            Object.SetFlag(ComStatusFlags.MINNOTREADABLE);
            Object.SetFlag(ComStatusFlags.MAXNOTREADABLE);
            int min = Object.iMinValue;
            int max = int.MaxValue;

            // Reads the minimum into min. A device answer of ComObjectHasNoMinValue is expected
            // and not logged, and a success from either read sets ret.
            int returnvalue = Connection.ReadComObjectFromController(Object.RegisterType, 'N', Object.Index, Object.SubIndex, ref min);
            if (returnvalue == 1)
            {
                Object.ClearFlag(ComStatusFlags.MINNOTREADABLE);
                ret = true;
            }
            else if (returnvalue == 0)
            {
                if (IsConnected)
                {
                    LogEvent($"ReadMinFromController: {Object.ID} - Unable to read - Connection failed", 20, LogType.ReportMessage);
                }
            }
            else if (returnvalue == 2)
            {
                var error = (ComError)GetConnectionErrorValue();
                if (error != ComError.ComObjectHasNoMinValue)
                {
                    LogEvent($"Min: {Object.ID} = {Object.ToString()} - Unable to read - Connection error: {error.ToString()}", 21, LogType.ReportMessage);
                }
            }

            // Reads the maximum into max, with the same handling: ComObjectHasNoMaxValue is not
            // logged.
            returnvalue = Connection.ReadComObjectFromController(Object.RegisterType, 'X', Object.Index, Object.SubIndex, ref max);
            if (returnvalue == 1)
            {
                Object.ClearFlag(ComStatusFlags.MAXNOTREADABLE);
                ret = true;
            }
            else if (returnvalue == 0)
            {
                if (IsConnected)
                {
                    LogEvent($"ReadMaxFromController: {Object.ID} - Unable to read - Connection failed", 20, LogType.ReportMessage);
                }
            }
            else if (returnvalue == 2)
            {
                var error = (ComError)GetConnectionErrorValue();
                if (error != ComError.ComObjectHasNoMaxValue)
                {
                    LogEvent($"Max: {Object.ID} = {Object.ToString()} - Unable to read - Connection error: {error.ToString()}", 21, LogType.ReportMessage);
                }
            }
            // Limits are applied only if at least one read succeeded; an unread side keeps its
            // starting value. POSITIONCONTROLWORD always gets a max of -1.
            if (ret)
            {
                if (Object.ID == ComObjectType.POSITIONCONTROLWORD)
                {
                    max = -1;
                }
                Object.SetMinMax(min, max);
            }
            // MINMAXVALID is set and true returned even when both reads failed, so the value read
            // does not retry the limits.
            Object.SetFlag(ComStatusFlags.MINMAXVALID);
            return true;
        }

        /// <summary>
        /// Used for subclasses
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        internal ComObject Get(ComObjectType ObjectType)
        {
            // Returns null for types not in ComObjects.
            if (ComObjects.ContainsKey(ObjectType))
            {
                return ComObjects[ObjectType];
            }
            return null;
        }

        /// <summary>
        /// Used for subclasses
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <param name="Value"></param>
        internal void Set(ComObjectType ObjectType, object Value)
        {
            // Stores locally only, with no hooks, bounds checks or sending. Unknown types are
            // ignored.
            if (ComObjects.ContainsKey(ObjectType))
            {
                ComObjects[ObjectType].SetValue(Value);
            }
        }

        internal void Set64(ComObjectType ObjectType, double Value)
        {
            if (ComObjects.ContainsKey(ObjectType))
            {
                // Same as Set, but through SetValue64. Unknown types are ignored.
                ComObjects[ObjectType].SetValue64(Value, false);
            }
        }

        /// <summary>
        /// Returns false and does nothing for a null object.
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

        /// <summary>
        /// Returns false and does nothing for a null object.
        /// </summary>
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
            // Returns false for unknown types; && skips the lookup-based call in that case.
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
            // Double-limit overload; returns false when the type is unknown.
            return ComObjects.ContainsKey(ObjectType) && SetMinMax(ComObjects[ObjectType], min, max);
        }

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
            // Int-limit overload; returns false when the type is unknown.
            return ComObjects.ContainsKey(ObjectType) && SetMinMax(ComObjects[ObjectType], min, max);
        }

        private void RaiseEventForAllComObjects()
        {
            foreach (ComObject comObject in ComObjects.Values)
            {
                // Raises an event for every object except IDs 1424 through 1445 inclusive.
                if ((int)comObject.ID < 1424 || (int)comObject.ID > 1445)
                {
                    RaiseComObjectChangedEvent(comObject);
                }
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Internal use, non-blocking
        /// </summary>
        /// <param name="ObjectOriginal"></param>
        private void RaiseComObjectChangedEvent(ComObject ObjectOriginal)
        {
            // While updates are inhibited, the ID is queued in UpdateBacklog once and nothing else
            // happens. The CHANGED and UNITCHANGED flags stay set until a later raise.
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
            // Listeners receive the result of Clone, not the object held in ComObjects.
            ComObjectValue Sender = ObjectOriginal.Clone();

            // Array objects report through ArrayRegisterChanged, with the pointer object's current
            // value as the index. They skip RegisterChanged and the state update.
            if (ObjectOriginal.HasFlag(ComStatusFlags.ISARRAY))
            {
                uint ArrayIndex = Get(ObjectOriginal.PointerID).GetValue<uint>(-1);
                ArrayRegisterChanged?.Invoke(this, Sender, ArrayIndex, ObjectOriginal.PointerID);
                return;
            }

            RegisterChanged?.Invoke(this, Sender);
            // StatusChanged fires only when the value differs from a tracked CurrentState field.
            if (UpdateCurrentStateFromComObject(Sender))
            {
                SendStatusChangedEvent();
            }
        }

        private void SendStatusChangedEvent()
        {
            // Refreshes CurrentState from the current objects before firing. IDENTMOKSTATUS is
            // split into its low byte as status and its second byte, unshifted, as error: 0x0302
            // gives status 0x02 and error 0x0300.
            CurrentState.IlmuErrorCount = CurrentErrorCodes.Count;
            CurrentState.BetriebsArt = (BetriebsArt)(int)Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1);
            CurrentState.MinPosition = Get(ComObjectType.SWENDSWITCHMINIMUMH).GetValue<double>(-1);
            CurrentState.MaxPosition = Get(ComObjectType.SWENDSWITCHMAXIMUMH).GetValue<double>(-1);
            int IdentMOK = Get(ComObjectType.IDENTMOKSTATUS).GetValue<int>(-1);
            CurrentState.IdentMOKStatus = (IdentMOKStatus)(IdentMOK & 0xFF);
            CurrentState.IdentMOKError = (IdentMOKError)(IdentMOK & 0xFF00);
            StatusChanged?.Invoke(this, CurrentState);
        }

        private bool UpdateCurrentStateFromComObject(ComObjectValue c)
        {
            // STATUSWORD and POSACTUAL are stored into CurrentState here. The other tracked fields
            // are only compared, and SendStatusChangedEvent stores them. Untracked IDs return
            // false.
            bool changed = false;
            switch (c.ID)
            {
                case ComObjectType.STATUSWORD:
                    {
                        var value = (StatusWord)(int)c.GetValue<uint>();
                        if (CurrentState.StatusWord != value)
                        {
                            CurrentState.StatusWord = value;
                            changed = true;
                        }
                        break;
                    }
                case ComObjectType.BETRIEBSART:
                    {
                        var value = (BetriebsArt)(int)c.GetValue<uint>();
                        if (CurrentState.BetriebsArt != value)
                        {
                            changed = true;
                        }
                        break;
                    }
                case ComObjectType.SWENDSWITCHMINIMUMH:
                    {
                        double value = c.GetValue<double>();
                        if (CurrentState.MinPosition != value)
                        {
                            changed = true;
                        }
                        break;
                    }
                case ComObjectType.SWENDSWITCHMAXIMUMH:
                    {
                        double value = c.GetValue<double>();
                        if (CurrentState.MaxPosition != value)
                        {
                            changed = true;
                        }
                    }
                    break;
                case ComObjectType.POSACTUAL:
                    {
                        double value = c.GetValue<double>();
                        if (CurrentState.CurrentPosition != value)
                        {
                            CurrentState.CurrentPosition = value;
                            changed = true;
                        }
                        break;
                    }

                case ComObjectType.IDENTMOKSTATUS:
                    {
                        IdentMOKStatus newStatus = (IdentMOKStatus)(c.GetValue<int>() & 0xFF);
                        IdentMOKError newError = (IdentMOKError)(c.GetValue<int>() & 0xFF00);
                        if (CurrentState.IdentMOKStatus != newStatus)
                        {
                            changed = true;
                        }
                        if (CurrentState.IdentMOKError != newError)
                        {
                            changed = true;
                        }
                        break;
                    }
            }
            return changed;
        }

        private void RaiseComObjectChangedEvent(ComObjectType ID)
        {
            // Unknown IDs are ignored.
            if (ComObjects.ContainsKey(ID))
            {
                RaiseComObjectChangedEvent(ComObjects[ID]);
            }
        }

        private void BackupPositionsBeforeTotalFeedConstantChanges()
        {
            // Records the serial number and rebuilds the backup from scratch for positions 0 to
            // 254. Each entry is keyed by the position's own Index and stored as a clone.
            BackupControllerSerial = SerialNumber;
            PositionDataBackup.Clear();
            for (int i = 0; i < 255; i++)
            {
                PositionInfo position = ReadPositionTotalFeedConstantDependables(i);
                PositionDataBackup[position.Index] = position.Clone();
            }
        }

        private void ExecuteAndMergeError(ref LogErrorCodes e, LogErrorCodes newe)
        {
            // The error stays unless the new code is not OK, so the last failure wins: OK, A, OK,
            // B gives B.
            if (newe != LogErrorCodes.OK)
            {
                e = newe;
            }
        }

        private double CalculateAndSetSecurityDistance()
        {
            // A nonzero PRODNOLIMITSWITCH selects the limit-switch distance. Otherwise the current
            // LMU data's distance is used, falling back to the limit-switch constant when there is
            // no data. The value is written and returned, and the write result is not checked.
            if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
            {
                WriteComObject(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
                return SECURITYDISTANCE_LIMITSWITCH;
            }

            var data = GetCurrentLMUData();
            if (data != null)
            {
                WriteComObject(ComObjectType.SECURITYDISTANCE, data.SecurityDistance);
                return data.SecurityDistance;
            }

            WriteComObject(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
            return SECURITYDISTANCE_LIMITSWITCH;
        }

        internal List<ComObject> GetComObjectListInternal()
        {
            // Returns a new list of all objects sorted by ascending ID.
            return ComObjects.Values.OrderBy(x => x.ID).ToList();
        }

        #endregion

    }

}
