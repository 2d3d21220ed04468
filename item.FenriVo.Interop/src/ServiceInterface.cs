/*
 * Bridges the GUI to a single ControllerCore. The constructor hooks the core's events, and each
 * handler hands its work to the GUI dispatcher through Raise, where it updates the service's own
 * data objects and raises the service's events. Connection and command methods await the core and
 * turn its LogErrorCodes into loading, failure and completion events. Controller values reach the
 * pages through wrappers kept in a dictionary by object id. Wrap creates each wrapper once per id
 * and type, and writes a user change back to the controller off the GUI thread. Register changes
 * the core reports are routed by id to the matching plain or array wrappers.
 */
using item.EvsaLin;
using item.FenriVo.Interop.DataWrapper;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Services;
using item.Shared.Logger;
using PageMovementStatus = item.FenriVo.Models.InitialOperation.MovementStatus;

namespace item.FenriVo.Interop;

/// <summary>
/// The service between the GUI and the controller core. It owns the <see cref="ControllerCore"/>,
/// keeps one wrapper per controller object (shared by every model that shows it) and raises its
/// events through the GUI dispatcher.
/// </summary>
public partial class ServiceInterface : IServiceInterface
{
    /// <summary>
    /// The core event handlers in this class pass their work through Raise to this dispatcher, so
    /// service state and events are changed on the GUI side, not on the thread the core raises
    /// from.
    /// </summary>
    private readonly IGuiDispatcher _dispatcher;
    /// <summary>
    /// Created in the constructor in read/write parametrization mode with LoadAll set, and kept for
    /// the service's lifetime; connection, commands and wrapper writes all go to this one instance.
    /// </summary>
    private readonly ControllerCore _core;

    /// <summary>
    /// The wrappers of each controller object; an object shown as two data types has two wrappers.
    /// </summary>
    private readonly Dictionary<ComObjectType, List<IDataWrapper>> _wrappers = new();

    // Values the service keeps itself (no controller object behind them).
    private readonly ProductData _productData = new();
    /// <summary>
    /// Connection status and connect method are stored as the int values of the core's enums,
    /// refreshed on every connect-status change.
    /// </summary>
    private readonly IntData _connectionStatus = new();
    private readonly IntData _connectionDevice = new();
    /// <summary>
    /// Holds the page numbering produced by ToPageStatus, not the core's MovementStatus value;
    /// _movement holds the raw MovementMode as an int.
    /// </summary>
    private readonly IntData _movementStatus = new();
    private readonly IntData _movement = new();
    private readonly IntData _positionCachePercentage = new();
    /// <summary>
    /// Set true when a connect completes or WorkOffline is called, and false again when the core
    /// reports a disconnect.
    /// </summary>
    private readonly BoolData _hasValidData = new();
    /// <summary>
    /// True only while the core reports mode MoveToWaypoint together with status STARTED; any other
    /// combination sets it false.
    /// </summary>
    private readonly BoolData _isMovingToWaypoint = new();

    public event Action Connected;
    public event Action Disconnected;
    public event Action UnsupportedController;
    public event Action ConnectionFailed;
    public event Action DataLoaded;
    public event Action<string> LoadingStarted;
    public event Action LoadingEnded;
    /// <summary>
    /// Arguments are message, error code, optional ComError and optional object id; OnLogMessage
    /// passes CommandFailed with both optional arguments null.
    /// </summary>
    public event Action<string, LogErrorCodes, ComError?, ComObjectType?> TransmissionError;
    public event Action InvalidReception;
    public event Action<ActionEventArgs> ActionCompleted;

    public ServiceInterface(IGuiDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
        // The core must exist before the hookups below, and CreateModels runs only after every
        // core handler is in place.
        _core = new ControllerCore(ControllerCoreMode.Parametrier_ReadWrite, LoadAll: true);

        _core.RegisterChanged += OnRegisterChanged;
        _core.ArrayRegisterChanged += OnArrayRegisterChanged;
        _core.Connected += OnConnected;
        // Clears _hasValidData in the same dispatched action, before raising Disconnected, so
        // handlers of that event already see the data marked invalid.
        _core.Disconnected += _ => Raise(() => { _hasValidData.Value = false; Disconnected?.Invoke(); });
        _core.ControllerNotSupported += _ => Raise(() => UnsupportedController?.Invoke());
        _core.ConnectStatusChanged += core => Raise(() =>
        {
            // Status and connect method are cast to int because they are kept in IntData objects.
            _connectionStatus.Value = (int)core.ComStatus;
            _connectionDevice.Value = (int)core.ConnectInfo.ConnectMethod;
        });
        _core.MovementStatusChanged += core => Raise(() =>
        {
            // Translated to the page numbering first; for example STOPPED becomes Aborted, and
            // NOSWITCH, ERROR and EXCEPTION all become Failed.
            _movementStatus.Value = (int)ToPageStatus(core.MovementStatus);
            _movement.Value = (int)core.MovementMode;
            _isMovingToWaypoint.Value = core.MovementMode == MovementMode.MoveToWaypoint && core.MovementStatus == MovementStatus.STARTED;
        });
        _core.PositionCachePercentageChanged += (_, percentage) => Raise(() => _positionCachePercentage.Value = percentage);
        // Each product part the core reports replaces the matching part of _productData on the
        // dispatcher; the following four lines do the same for the linear unit, gearbox, limit
        // switch and controller.
        _core.MotorChanged += (_, motor) => Raise(() => _productData.Motor = motor);
        _core.LMUChanged += (_, unit) => Raise(() => _productData.LinearUnit = unit);
        _core.GearboxChanged += (_, gearbox) => Raise(() => _productData.GearBox = gearbox);
        _core.LimitSwitchChanged += (_, limitSwitch) => Raise(() => _productData.LimitSwitch = limitSwitch);
        _core.ControllerChanged += (_, controller) => Raise(() => _productData.Controller = controller);
        _core.LogMessage += OnLogMessage;
        ConnectJobEvents();

        CreateModels();
    }

    #region Connection

    public bool IsConnected => _core.IsConnected;

    /// <summary>
    /// Connects with the core's device type; the address comes from the settings ControllerIP and
    /// ControllerPort (else the core's default). <see cref="ComDeviceType.NONE"/> retries the last device.
    /// Only a connection the user asked for reports its failure.
    /// </summary>
    public async Task Connect(ComDeviceType device, bool userInitiated = true)
    {
        var target = new ConnectionURL();
        var port = AppSettings.Get<int>("ControllerPort");
        // A null ControllerIP falls back to the default IP of a new ConnectionURL. A
        // ControllerPort of 0 or below falls back to its default port, so a setting of 0 connects
        // on target.Port.
        await Connect(() => _core.ConnectAsync(device, AppSettings.Get("ControllerIP") ?? target.IP, port > 0 ? port : target.Port), userInitiated);
    }

    /// <summary>
    /// The URL goes to the core unchanged; unlike the device overload, the caller must state
    /// whether the attempt was user-initiated.
    /// </summary>
    public Task Connect(string url, bool userInitiated) => Connect(() => _core.ConnectAsync(url), userInitiated);

    public Task ConnectLab(int axisId, string user, string pass, string token)
    {
        var target = new ConnectionURL();
        var port = AppSettings.Get<int>("LabPort");
        // Uses LabIP and LabPort with the same fallbacks as Connect, and always counts as
        // user-initiated, so a failed lab connection raises ConnectionFailed.
        return Connect(() => _core.ConnectRemoteAsync(AppSettings.Get("LabIP") ?? target.IP, port > 0 ? port : target.Port, axisId, user, pass, token), true);
    }

    private async Task Connect(Func<Task<LogErrorCodes>> connect, bool userInitiated)
    {
        // LoadingStarted gets no message here. LoadingEnded is raised once the core's task
        // completes, whatever the result, so a loading indicator closes on failure too.
        Raise(() => LoadingStarted?.Invoke(null));
        var result = await connect();
        Raise(() => LoadingEnded?.Invoke());

        // Any result other than OK counts as a failure, but an attempt with userInitiated false
        // fails without raising an event.
        if (result != LogErrorCodes.OK && userInitiated)
        {
            Raise(() => ConnectionFailed?.Invoke());
        }
    }

    /// <summary>
    /// Only asks the core to disconnect; clearing _hasValidData and raising Disconnected wait for
    /// the core's Disconnected event.
    /// </summary>
    public Task Disconnect() => _core.DisconnectAsync();

    /// <summary>
    /// Goes on without a controller: what the models hold (from a file or the last read) counts as valid.
    /// </summary>
    public void WorkOffline()
    {
        // No connection check is made; the flag is set through the dispatcher like every other
        // state change.
        Raise(() => _hasValidData.Value = true);
    }

    /// <summary>
    /// Returns only the values of the core's detection result, dropping its keys.
    /// </summary>
    public async Task<IEnumerable<ConnectionInfo>> FindILMUByAutoIP() => (await _core.DetectILMUHardwareByAutoIPAsync()).Values;

    public Task<IPConfig> GetIPConfig() => _core.GetIPConfigAsync();

    public string GetDriverInfo() => _core.GetDeviceDriverInfo();

    public void SetObjectServiceLanguage(string twoLetterIsoName) => _core.SetLanguage(twoLetterIsoName);

    /// <summary>
    /// The core has read every object on connecting (or on <see cref="LoadFromController"/>).
    /// </summary>
    private void OnConnected(ControllerCore core)
    {
        Raise(() =>
        {
            // Product data is refreshed and the data marked valid before Connected and then
            // DataLoaded fire, all in one dispatched action, so both events' handlers see the new
            // state.
            _productData.Controller = core.GetCurrentControllerData();
            _hasValidData.Value = true;
            Connected?.Invoke();
            DataLoaded?.Invoke();
        });
    }

    private void OnLogMessage(ControllerCore core, LogMessageEventArgs e)
    {
        // A failed write maps to TransmissionError with CommandFailed and no ComError or object
        // id. Failed reads and hex conversion errors raise InvalidReception, and any other code is
        // ignored here.
        if (e.ErrorCode == (int)LogErrorCodes.NoWrite_ConnectionFailed)
        {
            Raise(() => TransmissionError?.Invoke(e.Message, LogErrorCodes.CommandFailed, null, null));
        }
        else if (e.ErrorCode == (int)LogErrorCodes.NoRead_ConnectionFailed || e.ErrorCode == (int)LogErrorCodes.InvalidHexConversion)
        {
            Raise(() => InvalidReception?.Invoke());
        }
    }

    #endregion

    #region Controller commands

    public async Task LoadFromController()
    {
        Raise(() => LoadingStarted?.Invoke(null));
        // LoadingStarted and LoadingEnded frame the read even when the command fails; Command
        // reports the failure itself.
        await Command(IlmuCmd.ReadAllValuesFromController);
        Raise(() => LoadingEnded?.Invoke());
    }

    public async Task SaveToController(bool notify = true)
    {
        // With notify false the save is still sent; only the ActionCompleted event is left out.
        if (await Command(IlmuCmd.SaveData) && notify)
        {
            Raise(() => ActionCompleted?.Invoke(new ActionEventArgs(ControllerAction.Save)));
        }
    }

    public async Task SaveAndResetController()
    {
        // Because && short-circuits, the reset is sent only after a successful save, and
        // ActionCompleted needs both commands to return OK.
        if (await Command(IlmuCmd.SaveData) && await Command(IlmuCmd.DeviceReset))
        {
            Raise(() => ActionCompleted?.Invoke(new ActionEventArgs(ControllerAction.SaveAndReset)));
        }
    }

    public async Task ResetController()
    {
        if (await Command(IlmuCmd.DeviceReset))
        {
            Raise(() => ActionCompleted?.Invoke(new ActionEventArgs(ControllerAction.Reset)));
        }
    }

    public async Task ResetControllerDefaults()
    {
        // Factory values and reset are a single device command, so one OK result is enough for
        // ResetToDefaults.
        if (await Command(IlmuCmd.DeviceSetFactoryValuesAndReset))
        {
            Raise(() => ActionCompleted?.Invoke(new ActionEventArgs(ControllerAction.ResetToDefaults)));
        }
    }

    public Task EnableController() => Command(IlmuCmd.EnableController);

    public Task DisableController() => Command(IlmuCmd.DisableController);

    /// <summary>
    /// Sends the same SaveData command as SaveToController but never raises ActionCompleted.
    /// </summary>
    public Task ApplyPermanently() => Command(IlmuCmd.SaveData);

    /// <summary>
    /// Sends a device command; a failure is reported as a transmission error.
    /// </summary>
    private async Task<bool> Command(IlmuCmd command) =>
        await Report(command.ToString(), _core.SendDeviceCommandToControllerAsync(command)) == LogErrorCodes.OK;

    #endregion

    #region Wrappers

    /// <summary>
    /// Returns the shared wrapper of the object, made on first use. A value the user changes is
    /// written to the controller.
    /// </summary>
    private T Wrap<T>(ComObjectType id, Func<T> create) where T : DataObject, IDataWrapper
    {
        // One list per object id, created on the first request; it can hold several wrappers of
        // different types for the same id.
        if (!_wrappers.TryGetValue(id, out var list))
        {
            _wrappers.Add(id, list = new List<IDataWrapper>());
        }

        // OfType<T> matches by wrapper type, so WrapDouble and WrapDoubleArray for the same id
        // give two separate wrappers in one list, while repeated calls with the same type return
        // the first one.
        var wrapper = list.OfType<T>().FirstOrDefault();
        if (wrapper == null)
        {
            list.Add(wrapper = create());
            // Array wrappers notify on Values and plain ones on Value; other notifications, such
            // as HasChanged, are ignored by the handler below.
            var changedProperty = wrapper is IArrayWrapper ? "Values" : "Value";
            wrapper.PropertyChanged += (_, e) =>
            {
                // Only user edits are written: a change made while IsRefreshing, or one that
                // leaves HasChanged false, is skipped. The write runs on the thread pool, so the
                // setter on the GUI thread does not wait for the controller.
                if (e.PropertyName == changedProperty && wrapper.HasChanged && !wrapper.IsRefreshing)
                {
                    // A drive refresh that lands first clears HasChanged: its value is not sent back.
                    Task.Run(() => { if (wrapper.HasChanged) wrapper.WriteChanges(_core); });
                }
            };
        }

        return wrapper;
    }

    private DoubleData WrapDouble(ComObjectType id) => Wrap(id, () => new DoubleWrapper(id));

    private IntData WrapInt(ComObjectType id) => Wrap(id, () => new IntWrapper(id));

    private UIntData WrapUInt(ComObjectType id) => Wrap(id, () => new UIntWrapper(id));

    private StringData WrapString(ComObjectType id) => Wrap(id, () => new StringWrapper(id));

    /// <summary>
    /// The index object is itself wrapped and shared through WrapUInt. The element wrapper is
    /// created fresh inside the array wrapper and is not stored in _wrappers; only the array
    /// wrapper is stored, under id.
    /// </summary>
    private DoubleArrayData WrapDoubleArray(ComObjectType index, ComObjectType id, params int[] indices) =>
        Wrap(id, () => new DoubleArrayWrapper(WrapUInt(index), new DoubleWrapper(id), indices));

    private IntArrayData WrapIntArray(ComObjectType index, ComObjectType id, params int[] indices) =>
        Wrap(id, () => new IntArrayWrapper(WrapUInt(index), new IntWrapper(id), indices));

    private UIntArrayData WrapUIntArray(ComObjectType index, ComObjectType id, params int[] indices) =>
        Wrap(id, () => new UIntArrayWrapper(WrapUInt(index), new UIntWrapper(id), indices));

    private void OnRegisterChanged(ControllerCore core, ComObjectValue value)
    {
        if (_wrappers.TryGetValue(value.ID, out var list))
        {
            // Only non-array wrappers take the whole value, from a ToList copy of the list. An
            // object that has no wrapper yet is not read at all.
            Raise(() => list.Where(w => w is not IArrayWrapper).ToList().ForEach(w => w.ReadValues(value)));
        }
    }

    private void OnArrayRegisterChanged(ControllerCore core, ComObjectValue value, uint index, ComObjectType indexId)
    {
        if (_wrappers.TryGetValue(value.ID, out var list))
        {
            Raise(() =>
            {
                foreach (var wrapper in list.OfType<IArrayWrapper>())
                {
                    // The element value is read in the type the array wrapper holds: double, int,
                    // or uint for any other kind. The uint index from the core is cast to int.
                    wrapper.SetValue((int)index, wrapper switch
                    {
                        DoubleArrayWrapper => value.GetValue<double>(),
                        IntArrayWrapper => value.GetValue<int>(),
                        _ => (object)value.GetValue<uint>()
                    });
                }
            });
        }
    }

    #endregion

    /// <summary>
    /// The core's movement status in the numbering the pages test: 1 running, 2 finished, 3 stopped,
    /// 4 failed, 7 no reference, 8 not enabled; idle and offline are 0.
    /// </summary>
    private static PageMovementStatus ToPageStatus(MovementStatus status) => status switch
    {
        MovementStatus.STARTED => PageMovementStatus.GeneratorActive,
        MovementStatus.NORMALEND => PageMovementStatus.Finished,
        MovementStatus.STOPPED => PageMovementStatus.Aborted,
        MovementStatus.NOREFERENCE => PageMovementStatus.OperationEnabledNotReferenced,
        MovementStatus.NOENABLE => PageMovementStatus.OperationEnabledNotHoming,
        MovementStatus.NOSWITCH or MovementStatus.ERROR or MovementStatus.EXCEPTION => PageMovementStatus.Failed,
        _ => PageMovementStatus.None
    };

    /// <summary>
    /// Hands the action to the GUI dispatcher's BeginInvoke; the core callbacks and the connect and
    /// command methods of this class pass their state changes and events through here.
    /// </summary>
    private void Raise(Action action) => _dispatcher.BeginInvoke(action);
}
