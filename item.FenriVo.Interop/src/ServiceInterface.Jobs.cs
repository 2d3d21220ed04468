/*
 * Exposes the controller core's remaining jobs to the service's callers; most methods forward
 * straight to _core. Others translate between core and GUI types: register values into
 * CommandLineResult, table entries into PositionData and back, telegram structures into Telegram.
 * Core events are relayed through Raise once ConnectJobEvents has subscribed to them. Jobs
 * returning LogErrorCodes pass through Report, which raises TransmissionError with a job name for
 * every code other than OK. Some outcomes get their own events: movement refusals, file loading
 * and saving results, SD card actions, and the loading start and end around OpenFromFile.
 */
using item.EvsaLin;
using item.FenriVo.Interop.DataWrapper;
using item.FenriVo.Models;
using item.FenriVo.Models.CommandLine;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Parameters.Interop;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Services;
using item.Products;
using System.Xml;

namespace item.FenriVo.Interop;

/// <summary>
/// The service's jobs beside the models: subscriptions and fieldbus, movement and referencing,
/// component setup, the position table, errors, files and the firmware update.
/// </summary>
public partial class ServiceInterface
{
    public event Action<RegisterChangedInfo> RegisterUpdated;
    public event Action<TelegramEventArgs> TelegramUpdated;
    public event Action<TelegramStructure> TelegramStructureChanged;
    public event Action ClearanceError;
    public event Action ClearanceNeeded;
    public event Action ReferenceNeeded;
    public event Action<PositionInfo> PositionChanged;
    public event Action<List<string>> ErrorsReported;
    public event Action FileLoadingError;
    public event Action FileSavingError;
    public event Action UnsupportedFileVersion;

    /// <summary>
    /// Joins the core's events of these jobs to the service's (called by the constructor).
    /// </summary>
    private void ConnectJobEvents()
    {
        _core.RegisterChanged += (_, value) =>
        {
            // The result is built only when someone listens, since each changed register is
            // converted.
            if (RegisterUpdated != null)
            {
                var info = new RegisterChangedInfo { Index = value.Index, SubIndex = value.SubIndex, Data = ToCommandLineResult(value, value.UValue) };
                Raise(() => RegisterUpdated?.Invoke(info));
            }
        };
        // Each update carries both directions: TelegramFromSPS as ReadTelegram and
        // TelegramFromController as SendTelegram.
        _core.TelegramDataSend += (_, package) => Raise(() => TelegramUpdated?.Invoke(new TelegramEventArgs
        {
            ReadTelegram = ToTelegram(package.TelegramFromSPS), SendTelegram = ToTelegram(package.TelegramFromController)
        }));
        _core.TelegramStructureChanged += (_, structure) => Raise(() => TelegramStructureChanged?.Invoke(structure));
        _core.PositionChanged += (_, position) => Raise(() => PositionChanged?.Invoke(position));
        _core.ErrorsReported += (_, errors) => Raise(() => ErrorsReported?.Invoke(errors));
    }

    #region Parameters, subscriptions and fieldbus

    /// <summary>
    /// The cast throws InvalidCastException for a DataObject that is not an IDataWrapper; the same
    /// holds for Unsubscribe and the oscilloscope reads.
    /// </summary>
    public void Subscribe(DataObject dataObject, int intervalMs, bool sendHistory) => Subscribe(((IDataWrapper)dataObject).ObjectId, intervalMs, sendHistory);

    public void Subscribe(ComObjectType id, int intervalMs, bool sendHistory) =>
        _core.Subscribe(new SubscriptionRequest { ComObject = id, IntervalInMS = intervalMs, SendHistory = sendHistory });

    public void Unsubscribe(DataObject dataObject) => Unsubscribe(((IDataWrapper)dataObject).ObjectId);

    public void Unsubscribe(ComObjectType id) => _core.Unsubscribe(id);

    /// <summary>
    /// Reads a controller register by index and subindex; the core's object at that address (if
    /// any) gives the id, the text and the limits.
    /// </summary>
    public async Task<CommandLineResult> ReadVariableObject(short index, byte subIndex)
    {
        // The raw number is read first; the known object, if any, is then asked of the core by its
        // id for the text and limits.
        var raw = await _core.GetComObjectValueAsync(index, subIndex);
        var known = FindObject(index, subIndex);
        // An unknown address yields a result with no id, the raw number as text, null integer
        // limits and zero double limits.
        return ToCommandLineResult(known == null ? null : await _core.GetComObjectAsync(known.ID), raw);
    }

    /// <summary>
    /// Writes a register: directly as the raw controller number, or converted through the core's
    /// object at that address (in its unit). The value read back reaches <see cref="RegisterUpdated"/>.
    /// </summary>
    public async Task WriteVariableObject(CommandLineInput input)
    {
        var known = FindObject(input.Index, input.SubIndex);
        // The job name gives the register in hex, so index 8208 subindex 3 becomes "0x2010:3";
        // Convert.ChangeType throws before anything is written if the value cannot take the
        // object's type.
        await Report($"0x{input.Index:X4}:{input.SubIndex}", input.WriteDirectly || known == null
            ? _core.WriteComObjectAsync(input.Index, input.SubIndex, (int)input.Size, (int)input.Value)
            : _core.WriteComObjectAsync(known.ID, Convert.ChangeType(input.Value, known.VariableType)), known?.ID);

        // The register is read back and announced whatever the write returned, so listeners see
        // the value the controller holds.
        var info = new RegisterChangedInfo { Index = input.Index, SubIndex = input.SubIndex, Data = await ReadVariableObject(input.Index, input.SubIndex) };
        Raise(() => RegisterUpdated?.Invoke(info));
    }

    /// <summary>
    /// Index 0 never matches, so every address with index 0 is treated as unknown; with duplicate
    /// addresses the first object in the list wins.
    /// </summary>
    private ComObjectValue FindObject(short index, byte subIndex) =>
        _core.GetComObjectList().FirstOrDefault(o => o.Index == index && o.SubIndex == subIndex && o.Index != 0);

    private static CommandLineResult ToCommandLineResult(ComObjectValue value, int raw) => new()
    {
        ObjectId = value?.ID,
        ValueInt = raw,
        StringRepresentation = value?.ToString() ?? raw.ToString(),
        MinimumInt = value == null ? null : (int)value.iMinValue,
        MaximumInt = value == null ? null : (int)value.iMaxValue,
        MinimumDouble = value?.MinValue ?? 0,
        MaximumDouble = value?.MaxValue ?? 0,
        ValueType = value?.VariableType?.Name
    };

    /// <summary>
    /// Started on the thread pool and not awaited, so the call returns at once and the core's
    /// result is not observed; SimulateDigitalInput works the same way.
    /// </summary>
    public void SimulateAnalogInput(AnalogIn input, double voltage) => Task.Run(() => _core.SimulateAnalogInputAsync(input, voltage));

    public void SimulateDigitalInput(uint bitmask) => Task.Run(() => _core.SimulateDigitalInputAsync(bitmask));

    public Task DeactivateAllBusSystems() => _core.DeactivateAllBusSystemsAsync();

    public Task<LogErrorCodes> SetCANFeedConstant(double feedConstant) => _core.SetCANFeedConstantAsync(feedConstant);

    public Task<LogErrorCodes> SetProfibusFeedConstant(double feedConstant) => _core.SetProfibusFeedConstantAsync(feedConstant);

    /// <summary>
    /// Reads the fieldbus words again (and the Profinet settings); the models follow through RegisterChanged.
    /// </summary>
    public Task RefreshProfibus(bool hasProfinet) => Task.Run(() =>
    {
        // The control and status words are always read; the three Profinet objects only when the
        // device has Profinet.
        var ids = new List<ComObjectType> { ComObjectType.PROFIBUSCONTROLWORD, ComObjectType.PROFIBUSSTATUSWORD };
        if (hasProfinet)
        {
            ids.AddRange(new[] { ComObjectType.PROFINETPROTOCOLL, ComObjectType.PROFINETPROFIENERGY, ComObjectType.PROFINETDEVICENAME });
        }

        // Return values are discarded; the reads run one after another on a pool thread.
        ids.ForEach(id => _core.GetComObject(id));
    });

    public void SubscribeTelegram() => _core.SubscribeToTelegram();

    public void UnsubscribeTelegram() => _core.UnsubscribeFromTelegram();

    public Task<TelegramStructure> GetTelegramStructure(ProfiBusTelegramType telegram) => _core.GetTelegramStructureAsync(telegram);

    public Task EditTelegramStructure(ProfiBusTelegramType telegram, ProfiBusDataSlot slot, ProfiBusPNU pnu, int subIndex) =>
        _core.EditTelegramStructureAsync(telegram, slot, pnu, subIndex);

    public IEnumerable<PNUDescription> GetPossiblePNUs() => _core.GetPossiblePNUs();

    /// <summary>
    /// Slots come from the structure's dictionary values in their enumeration order; a null
    /// structure gives a null telegram.
    /// </summary>
    private static Telegram ToTelegram(TelegramStructure structure) =>
        structure == null ? null : new Telegram { Slots = structure.Structure.Values.ToList(), Data = structure.DataString };

    #endregion

    #region Movement and referencing

    /// <summary>
    /// Sends a movement command. Any of the three flags lets the core switch the operating mode
    /// the command needs; a refusal for a missing clearance or reference is reported by its event.
    /// </summary>
    public async Task<LogErrorCodes> SendMovementCommand(MovementMode mode, double position = 0, double speed = 0, double acceleration = 0,
        bool sendAlways = false, bool sendWithBreak = false, bool run = false)
    {
        // PositioningMode.NoChange is passed for every command, and the three flags collapse into
        // one switch, so which of them is set makes no difference here.
        var result = await _core.SendMovementCommandToControllerAsync(mode, position, speed, acceleration, PositioningMode.NoChange, sendAlways || sendWithBreak || run);
        // Codes other than these three are only returned; each of the three raises its event and
        // is still returned to the caller.
        switch (result)
        {
            case LogErrorCodes.NoPowerOrNotEnabled:
                Raise(() => ClearanceError?.Invoke());
                break;
            case LogErrorCodes.ControllerNotEnabled:
                Raise(() => ClearanceNeeded?.Invoke());
                break;
            case LogErrorCodes.NoReferencePosition:
                Raise(() => ReferenceNeeded?.Invoke());
                break;
        }

        return result;
    }

    public Task SetZeroPoint(double offset, ReferenceMethod method, bool correctWaypoints) => _core.SetZeroPointAsync(offset, method, correctWaypoints);

    public Task StartReferencingCurrentlySelected() => _core.StartReferencingAsync(ReferenceDirection.CURRENTLY_SET);

    public Task SaveNullPointInEncoder() => _core.SendEncoderCommandAsync(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS);

    public Task LoadNullPointFromEncoder() => _core.SendEncoderCommandAsync(EncoderCommand.LOAD_PARAMETERS_AND_INIT_POS);

    /// <summary>
    /// Clears the parameters the encoder holds, its null point among them.
    /// </summary>
    public Task DeleteNullPointFromEncoder() => _core.SendEncoderCommandAsync(EncoderCommand.FORMAT_RESOLVER_MEMORY);

    public MotorData GetCurrentMotor() => _core.GetCurrentMotorData();

    #endregion

    #region Setup and initial operation

    /// <summary>
    /// Applies the components of the wizard: from the chosen iMD file, else the selected product numbers.
    /// </summary>
    public async Task ApplySelectedComponents(string imdFile, bool isCantilever)
    {
        if (!string.IsNullOrEmpty(imdFile))
        {
            // Only product information is taken from the file, not controller settings or
            // positions; the application type is written afterwards.
            await OpenFromFile(imdFile, true, false, false);
            await WriteAxisApplicationType(isCantilever);
        }
        else
        {
            // Product numbers come from the wizard's selection fields, passed in the order linear
            // unit, gearbox, motor, limit switch.
            await ApplyChangedComponents(_selectedLinearUnit.Value, _selectedGearBox.Value, _selectedMotor.Value, _selectedLimitSwitch.Value, isCantilever);
        }
    }

    public async Task ApplyChangedComponents(int linearUnit, int gearBox, int motor, int limitSwitch, bool isCantilever)
    {
        // The temperature sensor is read from the controller and written back unchanged, because
        // the core's setup call takes all five numbers.
        var tempSensor = await _core.GetComObjectValueAsync<int>(ComObjectType.PRODNOTEMPSENSOR);
        // The core takes the gearbox before the linear unit, unlike this method's parameters.
        await Report("ApplyComponents", _core.SetBasicComponentSetupAsync(gearBox, linearUnit, motor, tempSensor, limitSwitch));
        // Runs even when the component setup returned an error, since Report only raises
        // TransmissionError.
        await WriteAxisApplicationType(isCantilever);
    }

    /// <summary>
    /// The axis application type: 1 for a cantilever axis, 0 for the default one.
    /// </summary>
    private Task WriteAxisApplicationType(bool isCantilever) =>
        Report("AxisApplicationType", _core.WriteComObjectAsync(ComObjectType.AXISAPPLICATIONTYPE, isCantilever ? 1 : 0));

    public Task ApplyLimitSwitch(int productNumber) => Report("ApplyLimitSwitch", _core.SetNewLimitSwitchAsync(productNumber));

    /// <summary>
    /// Writes the application type and the motor position; the direction is kept by the service
    /// (no controller object holds it) and shown by the test and reference drive.
    /// </summary>
    public async Task SetMotorConfiguration(ApplicationType type, int motorSpot, bool isDirectionInverted)
    {
        // Writes the same object as WriteAxisApplicationType, here with the enum's numeric value
        // instead of 0 or 1.
        await Report("AxisApplicationType", _core.WriteComObjectAsync(ComObjectType.AXISAPPLICATIONTYPE, (int)type));
        await Report("TransmissionPosition", _core.WriteComObjectAsync(ComObjectType.TRANSMISSIONPOSITION, motorSpot));
        // Only the service's model changes; nothing is written to the controller for the
        // direction.
        Raise(() => _motorConfiguration.IsDirectionInverted.Value = isDirectionInverted);
    }

    public Task ApplySafetyModule() => Report("ApplySafetyModule", _core.ApplySafetyModuleAsync());

    /// <summary>
    /// Writes 1 to the initialization-state object as an unsigned value; ResetInitialization writes
    /// 0 to the same object.
    /// </summary>
    public Task CompleteInitialization() => Report("InitializationState", _core.WriteComObjectAsync(ComObjectType.INBETRIEBNAHMESTATUS, 1u));

    public Task ResetInitialization() => Report("InitializationState", _core.WriteComObjectAsync(ComObjectType.INBETRIEBNAHMESTATUS, 0u));

    public async Task ResetAndOpenImdFile(string path)
    {
        // The file is loaded only if the factory-reset command succeeded, and then with product
        // information, controller settings and positions.
        if (await Command(IlmuCmd.DeviceSetFactoryValuesAndReset))
        {
            await OpenFromFile(path, true, true, true);
        }
    }

    /// <summary>
    /// Awaits a core job; a failure is reported as a transmission error (with the object, if one).
    /// </summary>
    private async Task<LogErrorCodes> Report(string job, Task<LogErrorCodes> task, ComObjectType? objectType = null)
    {
        // Exceptions from the task propagate unchanged; only returned codes are checked.
        var result = await task;
        if (result != LogErrorCodes.OK)
        {
            Raise(() => TransmissionError?.Invoke(job, result, null, objectType));
        }

        return result;
    }

    #endregion

    #region Positions

    public async Task<PositionData> GetPositionData(int index)
    {
        var info = await _core.ReadPositionIfValidAsync(index);
        // Null means the core did not return the entry as valid.
        if (info == null)
        {
            return null;
        }

        var position = new PositionData(index);
        MapPositionInfo(info, position);
        return position;
    }

    /// <summary>
    /// Converted with ToPositionInfo; MapPositionInfo is its reverse for reading.
    /// </summary>
    public Task SetPositionData(PositionData position) => Report("Position", _core.WritePositionDataAsync(position.Index, ToPositionInfo(position)));

    public Task DeletePosition(int index) => Report("DeletePosition", _core.DeletePositionAsync(index));

    public Task DeleteAllPositions() => Report("DeleteAllPositions", _core.DeleteAllPositionsAsync());

    public Task ResetPosition(int index) => Report("ResetPosition", _core.ResetPositionAsync(index));

    /// <summary>
    /// Copies a position of the table into the GUI's position. The controlword bits: 0/1 start
    /// signal, 2..4 successor mode, 5 stop ignored, 6/7 relative position, 11 stop appended,
    /// 10 synchronous sampling, 12 target at the end switch, 14, 15, 17 and 24 as named.
    /// </summary>
    public void MapPositionInfo(PositionInfo info, PositionData position)
    {
        var word = info.Controlword;
        position.SetIndex(info.Index);
        position.Name = info.Name;
        position.Position = info.Endpos;
        // PositioningType2 wins over PositioningType1; with neither bit set the mode is absolute.
        position.Mode = word.HasFlag(PositionControlword.PositioningType2) ? PositionMode.RelativeToTrigger
            : word.HasFlag(PositionControlword.PositioningType1) ? PositionMode.RelativeToLastPosition : PositionMode.Absolute;
        position.StartDelay = info.StartDelay;
        position.Acceleration = info.Accel;
        position.Deceleration = info.Decel;
        position.DrivingSpeed = info.Speed;
        position.FinalVelocity = info.Endspeed;
        position.PositionTime = info.JerkFree;
        position.TorqueControl = info.CurrentGain;
        // A threshold of 0 means unlimited, matching ToPositionInfo, which writes 0 when torque is
        // not limited.
        position.HasLimitedTorque = info.TorqueThreshold != 0;
        position.MaximumTorque = info.TorqueThreshold;
        position.ToleranceTime = info.ToleranceTime;
        position.RouteTrigger = info.TriggerRemainingDistance;
        position.TimeTrigger = info.TriggerRemainingTime;
        // Successor1 is kept for static and dynamic modes, Successor2 only for dynamic; static
        // mode with Successor1 4 gives IndexNext1 4 and IndexNext2 null.
        position.IndexNext1 = info.SuccessorMode == SuccessorMode.None ? null : (int)info.Successor1;
        position.IndexNext2 = info.SuccessorMode == SuccessorMode.Dynamic ? (int)info.Successor2 : null;
        // The start signal comes from PosMode, not from the controlword's start bits; any other
        // mode maps to Ignore.
        position.SignalModeStart = info.PosMode switch
        {
            PositioningMode.PosAppend => SignalMode.Append,
            PositioningMode.PosReplace => SignalMode.Execute,
            _ => SignalMode.Ignore
        };
        // CantStopAfterSet wins over AutoStopOn; with neither bit set the stop signal is executed.
        position.SignalModeStop = word.HasFlag(PositionControlword.CantStopAfterSet) ? SignalMode.Ignore
            : word.HasFlag(PositionControlword.AutoStopOn) ? SignalMode.Append : SignalMode.Execute;
        position.IsTargetPositionFromAIN0 = word.HasFlag(PositionControlword.TargetPositionAIN0);
        position.IsStartingContinuously = word.HasFlag(PositionControlword.IsStartingContinuously);
        position.IsSamplingSynchronously = word.HasFlag(PositionControlword.SynchronizationFlyingSawOn);
        position.IsBackwardMovementForbidden = word.HasFlag(PositionControlword.IsBackwardMovementForbidden);
        position.IsEndSwitchPosition = word.HasFlag(PositionControlword.TargetSWEndswitch);
        position.IsEndSwitchIgnored = word.HasFlag(PositionControlword.IsEndSwitchIgnored);
    }

    private static PositionInfo ToPositionInfo(PositionData position)
    {
        PositionControlword word = 0;
        // Only sets bits; since the word starts at 0, every flag that is false stays clear.
        void Set(PositionControlword bit, bool on) => word = on ? word | bit : word;

        Set(PositionControlword.PositioningType1, position.Mode == PositionMode.RelativeToLastPosition);
        Set(PositionControlword.PositioningType2, position.Mode == PositionMode.RelativeToTrigger);
        // A start signal of Ignore sets neither start bit, and a stop signal of Execute sets
        // neither stop bit.
        Set(PositionControlword.StartPositioningMode1, position.SignalModeStart == SignalMode.Execute);
        Set(PositionControlword.StartPositioningMode2, position.SignalModeStart == SignalMode.Append);
        Set(PositionControlword.CantStopAfterSet, position.SignalModeStop == SignalMode.Ignore);
        Set(PositionControlword.AutoStopOn, position.SignalModeStop == SignalMode.Append);
        Set(PositionControlword.TargetPositionAIN0, position.IsTargetPositionFromAIN0);
        Set(PositionControlword.IsStartingContinuously, position.IsStartingContinuously);
        Set(PositionControlword.SynchronizationFlyingSawOn, position.IsSamplingSynchronously);
        Set(PositionControlword.IsBackwardMovementForbidden, position.IsBackwardMovementForbidden);
        Set(PositionControlword.TargetSWEndswitch, position.IsEndSwitchPosition);
        Set(PositionControlword.IsEndSwitchIgnored, position.IsEndSwitchIgnored);

        // A null name is written as empty text. SuccessorMode is dynamic whenever IndexNext2 is
        // set, even without IndexNext1, static with only IndexNext1, and none otherwise.
        var info = new PositionInfo
        {
            Index = position.Index, Name = position.Name ?? "", Controlword = word, Endpos = position.Position,
            StartDelay = position.StartDelay, Accel = position.Acceleration, Decel = position.Deceleration, Speed = position.DrivingSpeed,
            Endspeed = position.FinalVelocity, JerkFree = position.PositionTime, CurrentGain = position.TorqueControl,
            TorqueThreshold = position.HasLimitedTorque ? position.MaximumTorque : 0, ToleranceTime = position.ToleranceTime,
            TriggerRemainingDistance = position.RouteTrigger, TriggerRemainingTime = position.TimeTrigger,
            SuccessorMode = position.IndexNext2 != null ? SuccessorMode.Dynamic : position.IndexNext1 != null ? SuccessorMode.Static : SuccessorMode.None
        };
        // Packs both successors into one value, IndexNext2 in the upper 16 bits and IndexNext1 in
        // the lower; 5 and 3 give (5 << 16) + 3 = 327683, and a missing index counts as 0.
        info.Successor = ((uint)(position.IndexNext2 ?? 0) << 16) + (uint)(position.IndexNext1 ?? 0);
        return info;
    }

    #endregion

    #region Oscilloscope

    public Task<double> GetDoubleValueForOscilloscope(DataObject dataObject) => _core.GetComObjectValueAsync<double>(((IDataWrapper)dataObject).ObjectId);

    public Task<uint> GetUintValueForOscilloscope(DataObject dataObject) => _core.GetComObjectValueAsync<uint>(((IDataWrapper)dataObject).ObjectId);

    #endregion

    #region Errors and files

    /// <summary>
    /// Reads the controller's error buffer, with the operating time as its system time.
    /// </summary>
    public async Task<ErrorBufferModel> GetErrors()
    {
        var dump = await _core.ReadErrorDumpAsync();
        // Errors and warnings come from one dump read, so they belong together.
        return new ErrorBufferModel { SystemTime = WrapUInt(ComObjectType.BETRIEBSDAUER), Errors = dump.Errors, Warnings = dump.Warnings };
    }

    public Task ClearAllErrors() => Report("ClearErrors", _core.ClearWarningsAndErrorsAsync());

    public Task DumpErrors() => Report("DumpErrors", _core.DumpErrorsAsync());

    public IEnumerable<string> GetCurrentErrorCodes() => _core.CurrentErrorCodes;

    /// <summary>
    /// Loads an iMS/iMD file into the controller (or, offline, into the core) and reports a file
    /// the core cannot open or read.
    /// </summary>
    public async Task OpenFromFile(string path, bool productInfo, bool controllerSettings, bool positions)
    {
        // Raised before the load starts; LoadingEnded follows in the Raise below for every outcome
        // the catch handles.
        Raise(() => LoadingStarted?.Invoke(null));
        LogErrorCodes result;
        try
        {
            result = await _core.LoadiMSiMDFileAsync(path, productInfo, controllerSettings, positions);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or XmlException)
        {
            // File access and XML errors are reported like a badly formatted file; other
            // exceptions propagate, and LoadingEnded is then not raised.
            result = LogErrorCodes.IMD_IMS_Read_BadFormat;
        }
        Raise(() =>
        {
            LoadingEnded?.Invoke();
            // Version problems get their own event instead of the general loading error.
            if (result == LogErrorCodes.IMD_IMS_Read_UnsupportedVersion || result == LogErrorCodes.IMD_IMS_Read_VersionNotDetected)
            {
                UnsupportedFileVersion?.Invoke();
            }
            else if (result != LogErrorCodes.OK)
            {
                FileLoadingError?.Invoke();
            }
            else
            {
                // On success the controller data is refreshed from the core and the data marked
                // valid before DataLoaded fires.
                _productData.Controller = _core.GetCurrentControllerData();
                _hasValidData.Value = true;
                DataLoaded?.Invoke();
            }
        });
    }

    public async Task SaveToFile(string path)
    {
        // Only a failure is signalled; a successful save raises nothing.
        if (await _core.SaveiMSiMDFileAsync(path) != LogErrorCodes.OK)
        {
            Raise(() => FileSavingError?.Invoke());
        }
    }

    public async Task ReadFromSDCard()
    {
        // Success is the dedicated completion code, not OK; every other code, OK included, reports
        // the failure action.
        var ok = await _core.ReadFromSDCardAsync() == LogErrorCodes.LoadFromSDCompleted;
        Raise(() => ActionCompleted?.Invoke(new ActionEventArgs(ok ? ControllerAction.LoadFromSD : ControllerAction.LoadSDCardParameterFail)));
    }

    public async Task SaveToSDCard()
    {
        // As with reading, only SaveToSDCompleted counts as success.
        var ok = await _core.SaveToSDCardAsync() == LogErrorCodes.SaveToSDCompleted;
        Raise(() => ActionCompleted?.Invoke(new ActionEventArgs(ok ? ControllerAction.SaveSDCard : ControllerAction.SaveSDCardParameterFail)));
    }

    #endregion

    #region Firmware

    /// <summary>
    /// Sends the firmware file (S-records) to the controller; the result is 0 on success.
    /// </summary>
    public Task<int> StartFirmwareUpdate(string fileName) => Task.Run(() => _core.FirmwareDownload(fileName));

    /// <summary>
    /// The number of records sent so far (-1 once the controller flashes).
    /// </summary>
    public int GetFirmwareUpdateProgress() => _core.FirmwareDownloadControl(0);

    /// <summary>
    /// The same control call as the progress query, with -1 instead of 0 as its argument.
    /// </summary>
    public void CancelFirmwareUpdate() => _core.FirmwareDownloadControl(-1);

    #endregion
}
