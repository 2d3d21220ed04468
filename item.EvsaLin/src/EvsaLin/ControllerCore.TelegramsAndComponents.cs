using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using item.Products;
using item.Shared.OS;

namespace item.EvsaLin;

/// <summary iconname="ico_core">
///     Core functions to communicate with item devices. <br />
/// </summary>
public sealed partial class ControllerCore : IControllerCore, IDisposable
{
    /// <summary>
    ///     Tries to convert the binary given string to the correct data types, according the given telegram type and the  <see cref="CachedTelegramStructure" /> cache,
    ///     or <see cref="GetTelegramStructure" /> if not cached. <br />
    /// </summary>
    /// <param name="type">Telegram type. <br /></param>
    /// <param name="Data"> Telegram. <br /></param>
    /// <returns>Specialized <see cref="TelegramStructure" /> with actual values. <br /></returns>
    private TelegramStructure ConvertToTelegramStructure(ProfiBusTelegramType type, string Data)
    {
        TelegramStructure result = null;
        // GetTelegramStructure reads the layout from the controller, and its result is also stored
        // in the cache. The first conversion of a type therefore costs a device round trip, and
        // later conversions reuse that cached object.
        if (!CachedTelegramStructure.ContainsKey(type))
        {
            result = GetTelegramStructure(type);
        }
        else
        {
            result = CachedTelegramStructure[type];
        }
        if (result == null)
        {
            return null;
        }

        // The cached instance itself is changed here, so every holder of a structure returned
        // earlier for this type sees the new DataString and Values.
        result.DataString = Data;
        // Reading starts at character 2, so the first two hex digits of the telegram string are
        // never mapped to a slot. A slot's start is 2 plus twice the summed Length of the slots
        // before it.
        var i = 2;
        // The catch below swallows every exception, for example when the string is shorter than
        // the layout. The slots parsed so far keep their new values, the rest keep their old ones,
        // and the structure is still returned.
        try
        {
            // The slots are read in slot order because each one's position in the string depends
            // on the lengths of the slots before it. Iterating in dictionary order would shift
            // every value.
            foreach (var c in result.Structure.Values.OrderBy(x => x.Slot))
            {
                // A slot whose PNU is NULL ends the layout, so no later slot is read and the later
                // slots keep whatever Value they held before.
                if (c.PNU == ProfiBusPNU.NULL)
                {
                    break;
                }
                else if (c.DataType == typeof(byte))
                {
                    // Each slot's text is parsed as hexadecimal in the width its Length gives. A
                    // 2-byte ushort slot reads 4 digits, so "01F4" becomes 500.
                    c.Value = byte.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(ushort))
                {
                    c.Value = ushort.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(uint))
                {
                    c.Value = uint.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(ulong))
                {
                    c.Value = ulong.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(sbyte))
                {
                    c.Value = sbyte.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(short))
                {
                    c.Value = short.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(int))
                {
                    c.Value = int.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                else if (c.DataType == typeof(long))
                {
                    c.Value = long.Parse(Data.Substring(i, (int)c.Length * 2), System.Globalization.NumberStyles.HexNumber);
                }
                // The cursor moves on even when DataType matches none of the branches above. A
                // slot of unknown type is skipped by its length and does not shift the slots after
                // it.
                i += (int)c.Length * 2; //Telegram is hex -> 1 Byte = 2 Digits
            }
        }
        catch (Exception)
        {
        }
        return result;
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="EditTelegramStructure" />. <br />
    /// </summary>
    /// <param name="TelegramIndex">Telegram type to edit. <br /></param>
    /// <param name="DataIndex">Index of the data in the telegram to be edited. <br /></param>
    /// <param name="PNU">New pnu of data. <br /></param>
    /// <param name="SubIndex">New subIndex of data. <br /></param>
    /// <returns>Task of result. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> EditTelegramStructureAsync(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex)
    {
        return await TaskConverter.ToTaskAsync(() =>
        {
            return EditTelegramStructure(TelegramIndex, DataIndex, PNU, SubIndex);
        }).ConfigureAwait(false);
    }

    /// <summary iconname="ico_Editfunction">
    ///     Writes a new pnu and subIndex into a given slot of a given telegram. <br />
    /// </summary>
    /// <remarks>
    ///     This method is threadsafe. <br />
    /// </remarks>
    /// <param name="TelegramIndex">Telegram type to edit. <br /></param>
    /// <param name="DataIndex">Index of the data in the telegram to be edited. <br /></param>
    /// <param name="PNU">New pnu of data. <br /></param>
    /// <param name="SubIndex">New subIndex of data. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes EditTelegramStructure(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex)
    {
        // The pointer objects and the slot objects are shared controller state. This lock keeps
        // another edit or read from moving the pointer between the pointer write and the slot
        // access.
        lock (PointerAccessLocker)
        {
            LogErrorCodes result = LogErrorCodes.OK;
            // The PNU goes into the upper 16 bits and the subindex into bits 8 to 15, with the low
            // byte zero. For example, PNU 0x1234 with subindex 2 gives 0x12340200. This is the
            // same layout GetTelegramStructure masks apart.
            int value = ((int)PNU << 16) + (SubIndex << 8);
            switch (TelegramIndex)
            {
                case ProfiBusTelegramType.Receive0:
                case ProfiBusTelegramType.Receive1:
                case ProfiBusTelegramType.Receive2:
                case ProfiBusTelegramType.Receive3:
                    // The telegram pointer must be set before the slot object is written, because
                    // the slot objects address whichever telegram the pointer currently selects.
                    result = WriteComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, (uint)TelegramIndex);
                    // The receive slot objects form a contiguous block starting at 327697, so slot
                    // n is 327697 + n. If the pointer write fails, this write still runs, and its
                    // error is merged into the result.
                    ExecuteAndMergeError(ref result, WriteComObject((ComObjectType)(327697 + (int)DataIndex), value));
                    break;

                case ProfiBusTelegramType.Send0:
                case ProfiBusTelegramType.Send1:
                case ProfiBusTelegramType.Send2:
                case ProfiBusTelegramType.Send3:
                    // The send types follow the four receive types in the enum, so subtracting 4
                    // maps Send0 to Send3 onto the pointer values 0 to 3.
                    result = WriteComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, (uint)TelegramIndex - 4);
                    // The send slot objects form a contiguous block starting at 327713, sixteen
                    // object numbers above the receive block.
                    ExecuteAndMergeError(ref result, WriteComObject((ComObjectType)(327713 + (int)DataIndex), value));
                    break;
            }
            // The event is raised whatever the write results were, and it carries a fresh read
            // from the controller, which also refreshes the cache. A type other than the eight
            // handled above writes nothing and still raises the event.
            TelegramStructureChanged?.Invoke(this, GetTelegramStructure(TelegramIndex));
            return result;
        }
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="GetTelegramStructure(ProfiBusTelegramType)" />. <br />
    /// </summary>
    /// <param name="TelegramIndex">Telegram type to read. <br /></param>
    /// <returns>Task of TelegramStructure. Can be awaited. <br /></returns>
    public async Task<TelegramStructure> GetTelegramStructureAsync(ProfiBusTelegramType TelegramIndex)
    {
        return await TaskConverter.ToTaskAsync(() =>
        {
            return GetTelegramStructure(TelegramIndex);
        }).ConfigureAwait(false);
    }

    /// <summary iconname="ico_pullserverdata">
    ///     Reads the telegram structure from evsalin memory. <br />
    /// </summary>
    /// <remarks>
    ///     This method is threadsafe. <br />
    /// </remarks>
    /// <param name="TelegramIndex">Telegram type to read. <br /></param>
    /// <returns>Specialized <see cref="TelegramStructure" /> with structure and values of the given telegram. <br /></returns>
    public TelegramStructure GetTelegramStructure(ProfiBusTelegramType TelegramIndex)
    {
        // This is the same lock EditTelegramStructure takes, because reading a layout moves the
        // telegram and PNU pointers too.
        lock (PointerAccessLocker)
        {
            TelegramStructure result = new TelegramStructure
            {
                TelegramType = TelegramIndex
            };
            switch (TelegramIndex)
            {
                case ProfiBusTelegramType.Receive0:
                case ProfiBusTelegramType.Receive1:
                case ProfiBusTelegramType.Receive2:
                case ProfiBusTelegramType.Receive3:
                {
                    // If the pointer cannot be selected, null is returned and the cache is left
                    // untouched, so callers have to handle null.
                    var receiveResult = WriteComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, (uint)TelegramIndex);
                    if (receiveResult != LogErrorCodes.OK)
                    {
                        return null;
                    }
                    uint offset = 0;
                    // Exactly MaxReadErrors slots are read, with no early stop. Unused slots are
                    // read as well and show up with whatever PNU the controller reports for them.
                    for (var i = 0; i < MaxReadErrors; i++)
                    {
                        int pnuSubIndex = GetComObjectValue<int>((ComObjectType)(327697 + i));
                        // The upper 16 bits are the PNU and bits 8 to 15 are the subindex, the
                        // inverse of the packing in EditTelegramStructure. For example, 0x12340200
                        // gives PNU 0x1234 and subindex 2.
                        var pnuNum = (int)(pnuSubIndex & 4294901760) >> 16;
                        var subIndex = (pnuSubIndex & 65280) >> 8;
                        // Pointing the PNU pointer at the packed word makes the length object
                        // report this entry's byte length. A failed pointer write is ignored, so
                        // the length read next may belong to the previous entry.
                        _ = WriteComObject(ComObjectType.PROFINETRECEIVEPNUPOINTER, (uint)pnuSubIndex);
                        uint length = GetComObjectValue<uint>(ComObjectType.PROFINETRECEIVEPNULENGTH);
                        // PNUs that are not in the known list get a generic description whose type
                        // is derived from their byte length.
                        var data = GetTelegramPNUDescription((ProfiBusPNU)pnuNum, subIndex) ?? GetCustomPNUDescription((ProfiBusPNU)pnuNum, subIndex, length);
                        result.Structure.Add((ProfiBusDataSlot)i, new TelegramDataSlot
                        {
                            Slot = (ProfiBusDataSlot)i,
                            PNU = (ProfiBusPNU)pnuNum,
                            SubIndex = subIndex,
                            DataType = data.Type,
                            Name = data.DisplayName,
                            Length = length,
                            Offset = offset,
                        });
                        // Offset is the running byte total of the earlier slots. For example,
                        // lengths 2, 4 and 2 give offsets 0, 2 and 6.
                        offset += length;
                    }
                }
                break;
                case ProfiBusTelegramType.Send0:
                case ProfiBusTelegramType.Send1:
                case ProfiBusTelegramType.Send2:
                case ProfiBusTelegramType.Send3:
                {
                    // As in EditTelegramStructure, the send telegram numbers 0 to 3 are the enum
                    // values minus 4.
                    var sendResult = WriteComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, (uint)TelegramIndex - 4);
                    if (sendResult != LogErrorCodes.OK)
                    {
                        return null;
                    }
                    uint offset = 0;
                    for (var i = 0; i < MaxReadErrors; i++)
                    {
                        int pnuSubIndex = GetComObjectValue<int>((ComObjectType)(327713 + i));
                        var pnuNum = (int)(pnuSubIndex & 4294901760) >> 16;
                        var subIndex = (pnuSubIndex & 65280) >> 8;
                        _ = WriteComObject(ComObjectType.PROFINETSENDPNUPOINTER, (uint)pnuSubIndex);
                        uint length = GetComObjectValue<uint>(ComObjectType.PROFINETSENDPNULENGTH);
                        var data = GetTelegramPNUDescription((ProfiBusPNU)pnuNum, subIndex) ?? GetCustomPNUDescription((ProfiBusPNU)pnuNum, subIndex, length);
                        result.Structure.Add((ProfiBusDataSlot)i, new TelegramDataSlot
                        {
                            Slot = (ProfiBusDataSlot)i,
                            PNU = (ProfiBusPNU)pnuNum,
                            SubIndex = subIndex,
                            DataType = data.Type,
                            Name = data.DisplayName,
                            Length = length,
                            Offset = offset,
                        });
                        offset += length;
                    }
                }
                break;
            }
            // Only a successful read replaces the cache entry. A type matching neither case is
            // still cached, with an empty Structure.
            CachedTelegramStructure[TelegramIndex] = result;
            return result;
        }
    }

    /// <summary iconname="ico_pullserverdata">
    ///     Reads the name of a given PNU and subIndex according the PNU List. <br />
    /// </summary>
    /// <param name="PNU">PNU to read. <br /></param>
    /// <param name="SubIndex">SubIndex to read. <br /></param>
    /// <returns>Name of the given PNU and subIndex. <br /></returns>
    public string GetTelegramPNUName(ProfiBusPNU PNU, int SubIndex)
    {
        // FirstOrDefault returns the first match, so if the list holds duplicate PNU and subindex
        // pairs, the later entries are never found. A missing entry yields an empty string rather
        // than null.
        var result = PNUList.Values.FirstOrDefault(x => x.PNU == PNU && x.SubIndex == SubIndex);
        if (result == null)
        {
            return "";
        }

        return result.DisplayName;
    }

    /// <summary iconname="ico_pullserverdata">
    ///     Reads the description of a given PNU and subIndex according the PNU List. <br />
    /// </summary>
    /// <param name="PNU">PNU to read. <br /></param>
    /// <param name="SubIndex">SubIndex to read. <br /></param>
    /// <returns>
    ///     Description of the given PNU and subIndex.
    ///     <br />
    /// </returns>
    public PNUDescription GetTelegramPNUDescription(ProfiBusPNU PNU, int SubIndex)
    {
        // This returns null when no entry matches. GetTelegramStructure relies on that to fall
        // back to GetCustomPNUDescription.
        return PNUList.Values.FirstOrDefault(x => x.PNU == PNU && x.SubIndex == SubIndex);
    }

    /// <summary iconname="ico_createinstance">
    ///     Creates a PNU description for the given custom PNU and subIndex.<br />
    /// </summary>
    /// <param name="PNU">PNU to create description of. <br /></param>
    /// <param name="SubIndex">SubIndex to create description of. <br /></param>
    /// <param name="Length">Length of the PNU to define type. <br /></param>
    /// <returns>Description of the given custom PNU and subIndex. <br /></returns>
    public static PNUDescription GetCustomPNUDescription(ProfiBusPNU PNU, int SubIndex, uint Length)
    {
        // Any length other than 2 or 4 falls back to byte, including 0, 3 and 8, so longer values
        // are parsed as a single byte. The display name is the number followed by the subindex,
        // for example "4711.2".
        Type type = typeof(byte);
        if (Length == 2)
        {
            type = typeof(ushort);
        }
        else if (Length == 4)
        {
            type = typeof(uint);
        }
        return new PNUDescription
        {
            PNU = PNU,
            SubIndex = SubIndex,
            Type = type,
            DisplayName = $"{PNU:D}.{SubIndex}"
        };
    }

    /// <summary iconname="ico_pullserverdata">
    ///     Reads all known possible PNUs. <br />
    /// </summary>
    /// <returns>List of all known PNUs. <br /></returns>
    public List<PNUDescription> GetPossiblePNUs()
    {
        return PNUList.Values.ToList();
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="SetBasicComponentSetup" />. <br />
    /// </summary>
    /// <param name="GearboxProductNumber">ProductNumber of the new gearbox unit. <br /></param>
    /// <param name="LinearUnitProductNumber">ProductNumber of the new linear motion unit. <br /></param>
    /// <param name="MotorProductNumber">ProductNumber of the new motor. <br /></param>
    /// <param name="TempSensorProductNumber">ProductNumber of the new temp sensor unit. <br /></param>
    /// <param name="LimitSwitchProductNumber">ProductNumber of the new limit switch unit. <br /></param>
    /// <param name="OverWriteBusSettings">Whether the can and profibus factor groups should be overwritten. <br /></param>
    /// <param name="SuppressReset">Suppress the Reset after changing the safety module. <br /></param>
    /// <param name="ConvertPositions"> " true" to convert positions, else false. <br /></param>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> SetBasicComponentSetupAsync(int GearboxProductNumber, int LinearUnitProductNumber, int MotorProductNumber, int TempSensorProductNumber, int LimitSwitchProductNumber, bool OverWriteBusSettings = false, bool SuppressReset = false, bool ConvertPositions = true) =>
        await TaskConverter.ToTaskAsync(() => SetBasicComponentSetup(GearboxProductNumber, LinearUnitProductNumber, MotorProductNumber, TempSensorProductNumber, LimitSwitchProductNumber, OverWriteBusSettings, SuppressReset, ConvertPositions)).ConfigureAwait(false);

    /// <summary iconname="ico_overwritefile">
    ///     Load all configurations and do all the writing, when starting a controll circuit.<br />
    /// </summary>
    /// <param name="GearboxProductNumber">ProductNumber of the new gearbox unit. <br /></param>
    /// <param name="LinearUnitProductNumber">ProductNumber of the new linear motion unit. <br /></param>
    /// <param name="MotorProductNumber">ProductNumber of the new motor. <br /></param>
    /// <param name="TempSensorProductNumber">ProductNumber of the new temp sensor unit. <br /></param>
    /// <param name="LimitSwitchProductNumber">ProductNumber of the new limit switch unit. <br /></param>
    /// <param name="OverWriteBusSettings">Whether the can and profibus factor groups should be overwritten. <br /></param>
    /// <param name="SuppressReset">Suppress the Reset after changing the safety module. <br /></param>
    /// <param name="ConvertPositions"> " true" to convert positions, else false. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes SetBasicComponentSetup(int GearboxProductNumber, int LinearUnitProductNumber, int MotorProductNumber, int TempSensorProductNumber, int LimitSwitchProductNumber, bool OverWriteBusSettings = false, bool SuppressReset = false, bool ConvertPositions = true)
    {
        try
        {
            LogErrorCodes result = LogErrorCodes.OK;
            // A change to either the gearbox or the linear unit changes the total feed constant.
            // The positions are backed up before anything is written so they can be converted
            // afterwards.
            if (!CurrentGearbox.ProductNumbers.Contains(GearboxProductNumber) || !CurrentILMU.ProductNumbers.Contains(LinearUnitProductNumber))
            {
                BackupPositionsBeforeTotalFeedConstantChanges();
                if (!ConvertPositions)
                {
                    // Without conversion the setup still runs, but this code is returned so the
                    // caller knows the stored positions no longer match.
                    result = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }
            }
            // The gearbox and the linear unit are called with ConvertPositions false, so the
            // position backup is written back only once, at the end, after every component has
            // been applied.
            SetNewGearbox(GearboxProductNumber, false, false);
            SetNewLinearMotionUnit(LinearUnitProductNumber, false, false);
            // The motor is written with the reset suppressed so the device does not reset in the
            // middle of the setup. Save and reset are left to ApplySafetyModule below.
            SetNewMotor(MotorProductNumber, true);
            SetNewLimitSwitch(LimitSwitchProductNumber);
            WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, "item-device");
            SetDefaultBrakeValues();
            SetDefaultSchleppfehlerValues();
            SetDefaultErrorManagementValues();
            SetDefaultTippSpeed();
            SetDefaultPositionMode();
            if (OverWriteBusSettings)
            {
                SetDefaultCANFactorGroup();
                SetDefaultProfiBusFactorGroup();
            }
            DisableBusSystemsAfterReset = true;
            ForceAngleEncoderLoadAndSaveMasks();
            ForceNoPositioningWithoutReference();
            ForceTranslationalMode();
            // This runs after all the component and default writes so that the save and reset it
            // triggers, unless suppressed, persist the whole setup. The individual results are not
            // checked, so a failed step does not stop the ones after it.
            ApplySafetyModule(SuppressReset);
            ClearWarningsAndErrors();
            if (ConvertPositions)
            {
                // Positions are restored last, after the safety module and the error clear, once
                // the new feed constant is in effect.
                WritePositionBackupIntoController();
            }
            return result;
        }
        catch
        {
            // Only an exception produces this code. Failures reported by the individual write
            // calls are not merged into the result.
            return LogErrorCodes.NoWrite_UnknownError;
        }
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="SetNewLinearMotionUnit" />. <br />
    /// </summary>
    /// <param name="LinearUnitProductNumber">ProductNumber of the new linear motion unit. <br /></param>
    /// <param name="OverWriteBusSettings">Whether the can and profibus factor groups should be overwritten. <br /></param>
    /// <param name="ConvertPositions"> " true" to convert positions, else false. <br /></param>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> SetNewLinearMotionUnitAsync(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true) =>
        await TaskConverter.ToTaskAsync(() => SetNewLinearMotionUnit(LinearUnitProductNumber, OverWriteBusSettings, ConvertPositions)).ConfigureAwait(false);

    /// <summary iconname="ico_overwritefile">
    ///     Load all configurations and do all the writing, when starting a controll circuit.<br />
    /// </summary>
    /// <remarks>
    ///     Should be used, if <see cref="SetBasicComponentSetup" /> is not possible. <br />
    /// </remarks>
    /// <param name="LinearUnitProductNumber">ProductNumber of the new linear motion unit. <br /></param>
    /// <param name="OverWriteBusSettings">Whether the can and profibus factor groups should be overwritten. <br /></param>
    /// <param name="ConvertPositions"> " true" to convert positions, else false. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes SetNewLinearMotionUnit(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true)
    {
        try
        {
            LogErrorCodes result = LogErrorCodes.OK;
            // Positions are backed up only when the product actually changes, so re-applying the
            // same unit leaves the position backup alone.
            if (!CurrentILMU.ProductNumbers.Contains(LinearUnitProductNumber))
            {
                BackupPositionsBeforeTotalFeedConstantChanges();
                if (!ConvertPositions)
                {
                    result = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }
            }
            LinearUnitData lmuData = GetLinearUnitData(LinearUnitProductNumber);
            if (lmuData != null)
            {
                WriteLinearMotionUnit(lmuData);
                // The speed limit and the maximum current are rewritten after the unit, because
                // they depend on the mechanics just written.
                WriteDrehzahlGrenze(true);
                WriteMotorMaxCurrent();
                UpdateCurrentLMUObject();
                if (OverWriteBusSettings)
                {
                    SetDefaultCANFactorGroup();
                    SetDefaultProfiBusFactorGroup();
                }
            }
            else
            {
                // For an unknown product number nothing is written, and listeners are told the
                // unit is now unset.
                LMUChanged?.Invoke(this, null);
            }
            if (ConvertPositions)
            {
                // This runs even when the product number was unknown. In that case it writes back
                // whatever backup exists.
                WritePositionBackupIntoController();
            }
            SetDefaultBrakeValues();
            return result;
        }
        catch
        {
            return LogErrorCodes.NoWrite_UnknownError;
        }
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="SetNewMotor" />. <br />
    /// </summary>
    /// <param name="MotorProductNumber">ProductNumber of the new motor. <br /></param>
    /// <param name="SuppressReset">Suppress the Reset after changing the safety module. <br /></param>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> SetNewMotorAsync(int MotorProductNumber, bool SuppressReset = false) =>
        await TaskConverter.ToTaskAsync(() => SetNewMotor(MotorProductNumber, SuppressReset)).ConfigureAwait(false);

    /// <summary iconname="ico_overwritefile">
    ///     Load all configurations and do all the writing, when starting a controll circuit.<br />
    /// </summary>
    /// <remarks>
    ///     Should be used, if <see cref="SetBasicComponentSetup" /> is not possible. <br />
    /// </remarks>
    /// <param name="MotorProductNumber">ProductNumber of the new motor. <br /></param>
    /// <param name="SuppressReset">Suppress the Reset after changing the safety module. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes SetNewMotor(int MotorProductNumber, bool SuppressReset = false)
    {
        try
        {
            MotorData motorData = GetMotorData(MotorProductNumber);
            if (motorData != null)
            {
                TempSensorData sensorData = GetTempSensorData(motorData.SensorName);
                if (sensorData != null)
                {
                    WriteTempSensor(sensorData);
                    UpdateCurrentTempSensorObject();
                }
                else
                {
                    TempSensorChanged?.Invoke(this, null);
                }
                // Save and reset are sent only when WriteMotorData reports true, so re-applying an
                // identical motor skips the device reset.
                bool write = WriteMotorData(motorData);
                WriteDrehzahlGrenze(true);
                WriteMotorMaxCurrent();
                UpdateCurrentMotorObject();
                if (write && !SuppressReset)
                {
                    // Save comes before reset so that the new motor data survives the reset. The
                    // results of both commands are ignored.
                    _ = SendDeviceCommandToController(IlmuCmd.SaveData);
                    _ = SendDeviceCommandToController(IlmuCmd.DeviceReset);
                }
            }
            else
            {
                MotorChanged?.Invoke(this, null);
            }
            // OK is returned even when the product number was not found. Only an exception changes
            // the result.
            return LogErrorCodes.OK;
        }
        catch
        {
            return LogErrorCodes.NoWrite_UnknownError;
        }
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="SetNewGearbox" />. <br />
    /// </summary>
    /// <param name="GearboxProductNumber">ProductNumber of the new gearbox unit. <br /></param>
    /// <param name="OverWriteBusSettings">Whether the can and profibus factor groups should be overwritten. <br /></param>
    /// <param name="ConvertPositions"> " true" to convert positions, else false. <br /></param>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> SetNewGearboxAsync(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true) =>
        await TaskConverter.ToTaskAsync(() => SetNewGearbox(GearboxProductNumber, OverWriteBusSettings, ConvertPositions)).ConfigureAwait(false);

    /// <summary iconname="ico_overwritefile">
    ///     Load all configurations and do all the writing, when starting a controll circuit.<br />
    /// </summary>
    /// <remarks>
    ///     Should be used, if <see cref="SetBasicComponentSetup" /> is not possible. <br />
    /// </remarks>
    /// <param name="GearboxProductNumber">ProductNumber of the new gearbox unit. <br /></param>
    /// <param name="OverWriteBusSettings">Whether the can and profibus factor groups should be overwritten. <br /></param>
    /// <param name="ConvertPositions"> " true" to convert positions, else false. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes SetNewGearbox(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true)
    {
        try
        {
            LogErrorCodes result = LogErrorCodes.OK;
            // As with the linear unit, only a real change of gearbox triggers the position backup.
            if (!CurrentGearbox.ProductNumbers.Contains(GearboxProductNumber))
            {
                BackupPositionsBeforeTotalFeedConstantChanges();
                if (!ConvertPositions)
                {
                    result = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }
            }
            GearboxUnitData gearbData = GetGearboxUnitData(GearboxProductNumber);
            if (gearbData != null)
            {
                WriteGearboxUnit(gearbData);
                WriteDrehzahlGrenze(true);
                WriteMotorMaxCurrent();
                UpdateCurrentGearboxObject();
                if (OverWriteBusSettings)
                {
                    SetDefaultCANFactorGroup();
                    SetDefaultProfiBusFactorGroup();
                }
            }
            else
            {
                GearboxChanged?.Invoke(this, null);
            }
            // Unlike SetNewLinearMotionUnit, the brake defaults are written here before the
            // positions are converted.
            SetDefaultBrakeValues();
            if (ConvertPositions)
            {
                WritePositionBackupIntoController();
            }
            return result;
        }
        catch
        {
            return LogErrorCodes.NoWrite_UnknownError;
        }
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="SetNewLimitSwitch" />. <br />
    /// </summary>
    /// <param name="LimitSwitchProductNumber">ProductNumber of the new limit switch unit. <br /></param>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> SetNewLimitSwitchAsync(int LimitSwitchProductNumber) =>
        await TaskConverter.ToTaskAsync(() => SetNewLimitSwitch(LimitSwitchProductNumber)).ConfigureAwait(false);

    /// <summary iconname="ico_overwritefile">
    ///     Load all configurations and do all the writing, when starting a controll circuit.<br />
    /// </summary>
    /// <remarks>
    ///     Should be used, if <see cref="SetBasicComponentSetup" /> is not possible. <br />
    /// </remarks>
    /// <param name="LimitSwitchProductNumber">ProductNumber of the new limit switch unit. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes SetNewLimitSwitch(int LimitSwitchProductNumber)
    {
        try
        {
            LimitSwitchData limSwData = GetLimitSwitchData(LimitSwitchProductNumber);
            if (limSwData != null)
            {
                WriteLimitSwitch(limSwData);
                UpdateCurrentLimitSwitchObject();
            }
            else
            {
                // An unknown product number writes nothing, only notifies listeners that the limit
                // switch is unset, and still returns OK.
                LimitSwitchChanged?.Invoke(this, null);
            }
            return LogErrorCodes.OK;
        }
        catch
        {
            return LogErrorCodes.NoWrite_UnknownError;
        }
    }

    /// <summary iconname="ico_asynccall">
    ///     Async version of <see cref="ApplySafetyModule" />.<br />
    /// </summary>
    /// <param name="SuppressReset">Suppress the Reset after changing the safety module. <br /></param>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> ApplySafetyModuleAsync(bool SuppressReset = false) =>
        await TaskConverter.ToTaskAsync(() => ApplySafetyModule(SuppressReset)).ConfigureAwait(false);

    /// <summary iconname="ico_overwritefile">
    ///     Write changed security module into controller. <br />
    /// </summary>
    /// <param name="SuppressReset">Suppress the Reset after changing the safety module. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes ApplySafetyModule(bool SuppressReset = false)
    {
        try
        {
            // The result of this write is ignored. Save and reset still follow, and OK is returned
            // even if the write failed.
            WriteComObject(ComObjectType.FSMCONTROL, 1u);
            if (!SuppressReset)
            {
                // Save precedes the reset so that the written safety module is persisted before
                // the device restarts.
                _ = SendDeviceCommandToController(IlmuCmd.SaveData);
                _ = SendDeviceCommandToController(IlmuCmd.DeviceReset);
            }
            return LogErrorCodes.OK;
        }
        catch
        {
            return LogErrorCodes.NoWrite_UnknownError;
        }
    }

    /// <summary iconname="ico_sync">
    ///     Async version of <see cref="PrepareMotorParameterToAngleEncoder" />. <br />
    /// </summary>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> PrepareMotorParameterToAngleEncoderAsync() =>
        await TaskConverter.ToTaskAsync(() => PrepareMotorParameterToAngleEncoder()).ConfigureAwait(false);

    /// <summary iconname="ico_sync">
    ///     Prepares the current drive for writing motor parameters to the newly installed angle encoder. <br />
    /// </summary>
    /// <remarks>
    ///     Activates X2B input, sets componenets to define resolver settings, disables limit switch and linear unit components, sets security distance to 0 and allows all objects to be written to and from the angle encoder.<br />
    ///     Saves configuration to drive after done.<br />
    /// </remarks>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes PrepareMotorParameterToAngleEncoder()
    {
        LogErrorCodes result = LogErrorCodes.OK;
        // These subscriptions poll the encoder and motor objects every 250 ms so their values stay
        // current while the encoder is being prepared and written.
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.RESOLVER_ENCODERSTATUS, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.MOTOR_INFO_1, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.MOTOR_INFO_2, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.MOTOR_INFO_3, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.OFFSETMOTORPOSH, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.MOTORMAXCURRENT, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.MOTORNOMINALCURRENT, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.CURRENTGAIN, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.CURRENTTIME, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.RESOLVER_NUMERATOR_X2B, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.RESOLVER_DENOMINATOR_X2B, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.MOTOR_PHASEORDER, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.POLEPAIRS, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.RESOLVEROFFSET, IntervalInMS = 250, SendHistory = false });
        Subscribe(new SubscriptionRequest { ComObject = ComObjectType.CONFIGWORD225, IntervalInMS = 250, SendHistory = false });

        LogEvent($"Activating X2B interface", 0, Shared.Logger.LogType.info);
        // The feed constant is set to 1 so positions are handled unscaled while the encoder is
        // being set up, since the linear unit is cleared to 0 below.
        TotalFeedConstant = 1;
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_ENABLING, 6));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_SETUP, 16777361));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 2));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 2));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_RESOLUTION, 16));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2B, 1));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2B, 1));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.PRODNOLIMITSWITCH, 0));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.PRODNOLINEARUNIT, 0));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.SECURITYDISTANCE, 0));
        // Only bit 8 of the configuration word is cleared, and all other bits are kept from the
        // current value. For example, 0x0000_0301 becomes 0x0000_0101.
        uint currWordConfig = GetComObjectValue<uint>(ComObjectType.CONFIGWORD225) & ~256u; //Frequenzteiler to 1
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.CONFIGWORD225, currWordConfig));

        LogEvent($"Saving setup to controller and resetting", 0, Shared.Logger.LogType.info);
        // ApplySafetyModule is called with the default argument, so it saves and resets the device
        // before the masks below are read. The reads therefore see the values after the reset.
        ExecuteAndMergeError(ref result, ApplySafetyModule());
        // The masks are written only when they differ, which avoids needless writes. A failed
        // save-mask write is not merged into the result.
        if (GetComObjectValue<uint>(ComObjectType.MOTOR_PARAMETER_LOAD_MASK) != uint.MaxValue)
        {
            LogEvent($"Setting parameter load mask", 0, Shared.Logger.LogType.info);
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.MOTOR_PARAMETER_LOAD_MASK, uint.MaxValue));
        }
        if (GetComObjectValue<uint>(ComObjectType.MOTOR_PARAMETER_SAVE_MASK) != 15)
        {
            LogEvent($"Setting parameter save mask", 0, Shared.Logger.LogType.info);
            _ = WriteComObject(ComObjectType.MOTOR_PARAMETER_SAVE_MASK, 15);
        }
        ExecuteAndMergeError(ref result, SetClearanceSelector(ReglerFreigabeSelector.OnlyPC));
        // The software limits are widened to plus and minus 100000 so the calibration moves that
        // follow are not stopped by the old limits.
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, 100000d));
        ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -100000d));
        LogEvent($"READY", 0, Shared.Logger.LogType.info);
        ExecuteAndMergeError(ref result, ClearWarningsAndErrors());
        return result;
    }

    /// <summary iconname="ico_sync">
    ///     Async version of <see cref="WriteMotorParametersToAngleEncoder" />. <br />
    /// </summary>
    /// <returns>Task of LogErrorCode. Can be awaited. <br /></returns>
    public async Task<LogErrorCodes> WriteMotorParametersToAngleEncoderAsync(int ProductNumber) =>
        await TaskConverter.ToTaskAsync(() => WriteMotorParametersToAngleEncoder(ProductNumber)).ConfigureAwait(false);

    /// <summary iconname="ico_sync">
    ///     Writes all the motor configuration parameters to the angle encoder. <br />
    /// </summary>
    /// <remarks>
    ///     Call this method after calling <see cref="PrepareMotorParameterToAngleEncoder()" />. <br />
    /// </remarks>
    /// <param name="ProductNumber">ProductNumber of motor. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes WriteMotorParametersToAngleEncoder(int ProductNumber)
    {
        try
        {
            MotorData data = GetMotorData(ProductNumber);
            // The motor must be known before anything is sent to the device, so an unknown product
            // number changes nothing on the controller.
            if (data == null)
            {
                LogEvent($"WriteMotorParameters failed - motor not found in product list", 56, Shared.Logger.LogType.fatal);
                return LogErrorCodes.MotorParameters_MotorNotFound;
            }
            LogErrorCodes result = LogErrorCodes.OK;

            // Errors are cleared before each stage so that a fault left over from the previous
            // stage does not block the next command.
            ExecuteAndMergeError(ref result, ClearWarningsAndErrors());
            LogEvent($"Loading Current Parameters", 0, Shared.Logger.LogType.info);
            // The encoder parameters are loaded and the position is initialised before
            // calibrating, so the calibration works on the encoder's current data.
            ExecuteAndMergeError(ref result, SendEncoderCommand(EncoderCommand.LOAD_PARAMETERS_AND_INIT_POS));

            LogEvent($"Calibrating angle encoder", 0, Shared.Logger.LogType.info);
            ExecuteAndMergeError(ref result, ClearWarningsAndErrors());
            ExecuteAndMergeError(ref result, SendMovementCommandToController(item.EvsaLin.MovementMode.CalibrateAngleEncoder, 0, 0, 0, PositioningMode.NoChange, true));

            LogEvent($"Calibrating motor voltage", 0, Shared.Logger.LogType.info);
            ExecuteAndMergeError(ref result, ClearWarningsAndErrors());
            ExecuteAndMergeError(ref result, SendMovementCommandToController(item.EvsaLin.MovementMode.CalibrateMotorVoltage, 0, 0, 0, PositioningMode.NoChange, true));

            LogEvent($"Enabling controller", 0, Shared.Logger.LogType.info);
            ExecuteAndMergeError(ref result, ClearWarningsAndErrors());
            ExecuteAndMergeError(ref result, SendDeviceCommandToController(IlmuCmd.EnableController));

            LogEvent($"Setting reference to current position", 0, Shared.Logger.LogType.info);
            ExecuteAndMergeError(ref result, ClearWarningsAndErrors());
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.OFFSETREFPOSH, 0d));
            // The reference offset is set to 0 first, so referencing without a move takes the
            // current position as zero. The pause gives the controller time to finish before the
            // encoder data is written.
            ExecuteAndMergeError(ref result, SendMovementCommandToController(item.EvsaLin.MovementMode.NoDriveReferencing, 0, 0, 0, PositioningMode.NoChange, true));
            Thread.Sleep(1000);

            LogEvent($"Writing data to angle encoder", 0, Shared.Logger.LogType.info);
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.MOTOR_INFO_1, ProductNumber));
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.MOTOR_INFO_2, itemProducts.FileVersion));
            // The date is packed as a decimal YYYYMMDD, for example 2024-03-07 gives 20240307.
            int date = DateTime.Today.Year * 10000 + DateTime.Today.Month * 100 + DateTime.Today.Day;
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.MOTOR_INFO_3, date));
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.MOTORMAXCURRENT, data.MaximumCurrent_A));
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.MOTORNOMINALCURRENT, data.NominalCurrent_A));

            LogEvent($"Disabling controller", 0, Shared.Logger.LogType.info);
            // The controller is disabled before the save command, and the pause lets the encoder
            // finish saving before the method returns.
            ExecuteAndMergeError(ref result, SendDeviceCommandToController(IlmuCmd.DisableController));
            ExecuteAndMergeError(ref result, SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS));
            Thread.Sleep(1000);

            LogEvent($"DONE", 0, Shared.Logger.LogType.info);
            return result;
        }
        catch (Exception e)
        {
            LogEvent($"WriteMotorParameters failed", 55, Shared.Logger.LogType.fatal, e);
        }
        return LogErrorCodes.MotorParameters_WriteFailed;
    }

    /// <summary iconname="ico_editparameters">
    ///     Sets the <see cref="ComUnitType" /> for display, scaling and other unit dependent behaviour. <br />
    ///     Only useable with objects in the <see cref="ComObjectType.USERLISTOBJECTS" /> list. <br />
    ///     Can be written within a compound assignment. <br />
    /// </summary>
    /// <remarks>
    ///    Wont overwrite old unit type, if given <see cref="ComObjectType" /> or <see cref="ComUnitType" /> is not found. <br />
    /// </remarks>
    /// <param name="ObjectType">Type of ComObject to change unit type of. <br /></param>
    /// <param name="UnitType">New <see cref="ComUnitType" />. <br /></param>

    public void SetComObjectUnit(ComObjectType ObjectType, ComUnitType UnitType)
    {
        // An unknown object type is ignored silently, and the existing unit type is kept.
        if (ComObjects.ContainsKey(ObjectType))
        {
            ComObjects[ObjectType].SetUnitType(UnitType);
        }
    }

    /// <summary iconname="ico_writeobject">
    ///     Writes a specific value to a <see cref="ComObjectType" />. <br />
    ///     Only useable with objects in the <see cref="ComObjectType.USERLISTOBJECTS" /> list. <br />
    ///     Can be written within a compound assignment. <br />
    /// </summary>
    /// <remarks>
    ///    Will write in the unit of the previously assigned new unit, if the <see cref="ComObject" /> has a <see cref="ComUnitType" />. <br />
    /// </remarks>
    /// <param name="Object"><see cref="ComObjectValue" /> containing object type and value. <br /></param>
    /// <seealso cref="SetComObjectUnit(ComObjectType, ComUnitType)" />
    /// <seealso cref="ComObjectType.USERLISTOBJECTS" />

    public async Task<LogErrorCodes> WriteComObjectAsync(ComObjectValue Object) =>
        await TaskConverter.ToTaskAsync(() => WriteComObject(Object.ID, Object.GetValue())).ConfigureAwait(false);


    /// <summary iconname="ico_writeobject">
    ///     Writes a specific value to a <see cref="ComObjectType" />. <br />
    /// </summary>
    /// <param name="Object"><see cref="ComObjectValue" /> containing object type and value. <br /></param>
    /// <returns><see cref="LogErrorCodes.OK" /> on success. <br /></returns>
    public LogErrorCodes WriteComObject(ComObjectValue Object) =>
        WriteComObject(Object.ID, Object.GetValue());

    /// <summary iconname="ico_asynccall">
    ///     Writes a specific value to a <see cref="ComObjectType" />. <br />
    /// </summary>
    /// <remarks>
    ///     For speed critical programming use <see cref="ComObjectType.COMMAND" /> or enhance this method :D. <br />
    /// </remarks>
    /// <param name="ObjectType"><see cref="ComObjectType" /> of object. <br /></param>
    /// <param name="Value">new value to set. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public async Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectType, object Value) =>
        await TaskConverter.ToTaskAsync(() => WriteComObject(ObjectType, Value)).ConfigureAwait(false);

    /// <summary iconname="ico_writeobject">
    ///     Writes a specific value to a <see cref="ComObjectType" />. <br />
    /// </summary>
    /// <remarks>
    ///     For speed critical programming use <see cref="ComObjectType.COMMAND" /> or enhance this method :D. <br />
    /// </remarks>
    /// <param name="ObjectType"><see cref="ComObjectType" /> of object. <br /></param>
    /// <param name="Value">new value to set. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public LogErrorCodes WriteComObject(ComObjectType ObjectType, object Value)
    {
        // The AFM sensor setup objects form an enum range that is always refused here, whatever
        // value is given.
        if (ObjectType is >= ComObjectType.AFM_Setup_Sensor1 and <= ComObjectType.AFM_Setup_Sensor3)
        {
            return LogErrorCodes.NoWrite_ObjectNotWritable;
        }

        if (ComObjects.ContainsKey(ObjectType))
        {
            // Enum values are passed on as their int value, so the object receives the number and
            // not the enum type (through long, as unboxing a uint-based enum to int throws).
            if (Value is Enum)
            {
                return WriteComObject(ComObjects[ObjectType], (int)Convert.ToInt64(Value));
            }
            return WriteComObject(ComObjects[ObjectType], Value);
        }
        // An object type with no entry in ComObjects returns UnknownError rather than a
        // not-writable code.
        return LogErrorCodes.NoWrite_UnknownError;
    }

    /// <summary iconname="ico_asynccall">
    ///     Writes a specific value to a indexed <see cref="ComObjectType" />. <br />
    /// </summary>
    /// <remarks>
    ///     For speed critical programming use <see cref="ComObjectType.COMMAND" /> or enhance this method :D. <br />
    /// </remarks>
    /// <param name="ObjectIndex"><see cref="ComObjectType" /> of index object. <br /></param>
    /// <param name="index">index to set. <br /></param>
    /// <param name="ObjectType"><see cref="ComObjectType" /> of object. <br /></param>
    /// <param name="value">new value to set. <br /></param>
    /// <returns>LogErrorCode. Check with <see cref="ItemErrorLog.LogErrorCodeParser" />. <br /></returns>
    public async Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object value) =>
        await TaskConverter.ToTaskAsync(() => WriteComObject(ObjectIndex, index, ObjectType, value)).ConfigureAwait(false);
}
