/*
 * Holds the state and public surface of one axis controller connection: events, thread-safe
 * properties over cached register values, the fieldbus parameter table and construction. The
 * constructor runs a fixed order: store the mode flags, set up logging and translation, create the
 * connection manager, load product and hardware data, build the register objects, apply their
 * ranges and start values, create the script engine and finally start the connection thread. Most
 * property accessors take DataLocker around reads of the register dictionary, while the connection
 * status has its own ComStatusLocker. Setters that change movement state raise their events only
 * when the value differs from the copy held in CurrentState, so listeners see changes rather than
 * every poll.
 */
using SimpleTcp;
using item.Logger;
using item.ControllerCore.ScriptEngine;
using item.Shared;
using item.Translation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using static item.ControllerCore.ComObject;

namespace item.ControllerCore
{
    #region Enums and SubClasses

    /// <summary>
    /// LanlaNia is the library for communicating with an JalraNo
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Events
        /// <summary>
        /// Event raised when controller register changed
        /// </summary>
        public event Action<ControllerCore, ComObjectValue> RegisterChanged;


        /// <summary>
        /// Handlers get the controller, the changed value, an unsigned number and the ComObjectType
        /// it belongs to, so one subscription can tell apart changes from several array-like
        /// registers without a separate event for each.
        /// </summary>
        public event Action<ControllerCore,ComObjectValue,uint,ComObjectType> ArrayRegisterChanged;

        /// <summary>
        /// Event raised when the subscribed register value changes
        /// </summary>
        public event Action<ControllerCore, List<SubscriptionDataPoint>> DataHistoryChanged;

        /// <summary>
        /// Event raised when motor properties changed
        /// </summary>
        public event Action<ControllerCore, itemProductsList.MotorData> MotorChanged;

        /// <summary>
        /// Event raised when LMU properties changed
        /// </summary>
        public event Action<ControllerCore, itemProductsList.LinearUnitData> LMUChanged;

        /// <summary>
        /// Event raised when gearbox properties changed
        /// </summary>
        public event Action<ControllerCore, itemProductsList.GearboxUnitData> GearboxChanged;

        /// <summary>
        /// Event raised when the temperature sensor properties changed
        /// </summary>
        public event Action<ControllerCore, itemProductsList.TempSensorData> TempSensorChanged;

        /// <summary>
        /// Event raised when Limit switch properties changed
        /// </summary>
        public event Action<ControllerCore, itemProductsList.LimitSwitchData> LimitSwitchChanged;

        /// <summary>
        /// Event raised when controller properties changed
        /// </summary>
        public event Action<ControllerCore, itemProductsList.ControllerData> ControllerChanged;

        /// <summary>
        /// Event raised when controller connection status changed
        /// </summary>
        public event Action<ControllerCore> ConnectStatusChanged;

        /// <summary>
        /// Event raised when controller movement status changed
        /// </summary>
        public event Action<ControllerCore> MovementStatusChanged;

        /// <summary>
        /// Event raised when controller connect successfully
        /// </summary>
        public event Action<ControllerCore> Connected;

        /// <summary>
        /// Event raised when controller socket close the connection
        /// </summary>
        public event Action<ControllerCore> Disconnected;

        /// <summary>
        /// Event raised when a controller is connected and not supported by this library.
        /// </summary>
        public event Action<ControllerCore> ControllerNotSupported;

        /// <summary>
        /// Event raised when error Codes reported by ILMU changed
        /// </summary>
        public event Action<ControllerCore, List<string>> ErrorsReported;

        /// <summary>
        /// Event raised when internal log messages was received
        /// </summary>
        public event Action<ControllerCore, LogMessageEventArgs> LogMessage;

        /// <summary>
        /// Event raised when Telegram was sent
        /// </summary>
        public event Action<ControllerCore, TelegramPackage> TelegramDataSend;

        /// <summary>
        /// Event raised when Telegram structure was changed
        /// </summary>
        public event Action<ControllerCore, TelegramStructure> TelegramStructureChanged;

        /// <summary>
        /// Event raised when ILMU status was changed
        /// </summary>
        public event Action<ControllerCore, ILMUStatusEventArgs> StatusChanged;

        /// <summary>
        /// Event raised when script signal was changed
        /// </summary>
        public event Action<ControllerCore, ScriptSignal> ScriptSignal;

        /// <summary>
        /// Event raised when script output information was sent
        /// </summary>
        public event Action<ControllerCore, LogMessageEventArgs> LogScriptOutput;

        /// <summary>
        /// Event raised when ILMU Cache Position changed
        /// </summary>
        public event Action<ControllerCore, int> PositionCachePercentageChanged;

        /// <summary>
        /// Event raised when ILMU Cache Position was read
        /// </summary>
        public event Action<ControllerCore, PositionInfo> PositionChanged;

        /// <summary>
        /// This event is fired just before loading connection configuration, so you can modify the data before its processed.
        /// </summary>
        public event Action<ControllerCore, object> BeforeConfigurationLoad;

        /// <summary>
        /// Event raised when ILMU RAM Cache changed
        /// </summary>
        public event Action<ControllerCore, int> RAMCachePercentageChanged;
        #endregion

        #region Public Properties

        /// <summary>
        /// List of languages supported by the LanlaNia library
        /// </summary>
        public List<LanguageModel> Languages { get; private set; }

        /// <summary>
        /// This variable show the ItemControlCore connection status to the JalraNo.
        /// </summary>
        public ComStatus ComStatus
        {
            // Reads go through ComStatusLocker rather than DataLocker, so checking the connection
            // state never waits on threads holding the data lock.
            get
            {
                lock (ComStatusLocker)
                {
                    return _ComStatus;
                }
            }
            // The field is written only when the new value differs, but ConnectStatusChanged below
            // is raised on every assignment, including one that repeats the current status.
            private set
            {
                lock (ComStatusLocker)
                {
                    if (_ComStatus != value)
                    {
                        _ComStatus = value;
                    }
                }
                // Raised after the lock is released, so handlers may read ComStatus or IsConnected
                // without re-entering the status lock while it is held.
                ConnectStatusChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Get the Device connection URL.
        /// </summary>
        public ConnectionURL ConnectInfo
        {
            get
            {
                lock (DataLocker)
                {
                    return _ConnectInfo;
                }
            }
            private set
            {
                lock (DataLocker)
                {
                    _ConnectInfo = value;
                }
            }
        }

        /// <summary>
        /// Keeps only the low byte of the IDENTMOKSTATUS register; for a raw value of 0x1203 the
        /// mask leaves 0x03, which is then cast to IdentMOKStatus.
        /// </summary>
        public item.Shared.IdentMOKStatus IdentMOKStatus
        {
            get
            {
                lock (DataLocker)
                {
                    return (item.Shared.IdentMOKStatus)(GetComObjectValue<int>(ComObjectType.IDENTMOKSTATUS) & 0x000000FF);
                }
            }
        }

        /// <summary>
        /// Keeps bits 8 to 15 in place without shifting them; for a raw value of 0x1203 the mask
        /// leaves 0x1200, and that unshifted number is what gets cast to IdentMOKError.
        /// </summary>
        public item.Shared.IdentMOKError IdentMOKError
        {
            get
            {
                lock (DataLocker)
                {
                    return (item.Shared.IdentMOKError)(GetComObjectValue<int>(ComObjectType.IDENTMOKSTATUS) & 0x0000FF00);
                }
            }
        }

        /// <summary>
        /// The current movement status of the controller
        /// </summary>
        public MovementStatus MovementStatus
        {
            get
            {
                lock (DataLocker)
                {
                    return _MovementStatus;
                }
            }
            // The backing field is always overwritten, but the change test below compares against
            // CurrentState.MovementStatus, so CurrentState is what decides whether listeners are
            // told.
            private set
            {
                lock (DataLocker)
                {
                    _MovementStatus = value;

                    // Keeps MovementStatusChanged and the status event from firing on every poll
                    // that reports the same status again.
                    if (CurrentState.MovementStatus != value)
                    {
                        CurrentState.MovementStatus = value;
                        // Both events run inside DataLocker on the setting thread, so a handler
                        // that blocks here holds up every other accessor that needs the data lock.
                        MovementStatusChanged?.Invoke(this);
                        SendStatusChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// The current movement mode of the controller
        /// </summary>
        public MovementMode MovementMode
        {
            get
            {
                lock (DataLocker)
                {
                    return _MovementMode;
                }
            }
            // Same pattern as MovementStatus: the field is always stored and the shared
            // MovementStatusChanged event plus the status event fire only when CurrentState holds
            // a different mode.
            private set
            {
                lock (DataLocker)
                {
                    _MovementMode = value;

                    if (CurrentState.MovementMode != value)
                    {
                        CurrentState.MovementMode = value;
                        // Mode changes reuse MovementStatusChanged rather than a separate event,
                        // so listeners of that event must read both MovementStatus and
                        // MovementMode to know which one changed.
                        MovementStatusChanged?.Invoke(this);
                        SendStatusChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// This object contains the current ILMU status bits responded by ILMU Controller
        /// </summary>
        public StatusWord ILMUStatus
        {
            get
            {
                lock (DataLocker)
                {
                    // The STATUSWORD register is read as an unsigned value and cast straight to
                    // the StatusWord type, so every bit the controller reports passes through
                    // unchanged.
                    return (StatusWord)Get(ComObjectType.STATUSWORD).GetValue<uint>();
                }
            }
        }

        /// <summary>
        /// Get ILMU Serial Number
        /// </summary>
        public UInt32 SerialNumber
        {
            get
            {
                lock (DataLocker)
                {
                    // Returns whatever the cached SERIALNUMBER register holds; before a connection
                    // has filled it, this is the register's initial value.
                    return Get(ComObjectType.SERIALNUMBER).GetValue<UInt32>();
                }
            }
        }

        /// <summary>
        /// Get ILMU Ethernet Controller Type
        /// </summary>
        public string ControllerType
        {
            // Fetched lazily: the connection is asked only while the cached string is null, empty
            // or whitespace, and if that request leaves it blank the next read asks again.
            get
            {
                // This lazy fetch runs without DataLocker, so two threads reading at once can both
                // trigger GetARSType.
                if (string.IsNullOrWhiteSpace(Connection.ARSType))
                {
                    Connection.GetARSType();
                }

                return Connection.ARSType;
            }
        }

        /// <summary>
        /// Get ILMU Ethernet Controller Hardware Version
        /// </summary>
        public string ControllerHardware
        {
            // Same lazy pattern as ControllerType, using HWConfig and GetHWConfig on the
            // connection object.
            get
            {
                if (string.IsNullOrWhiteSpace(Connection.HWConfig))
                {
                    Connection.GetHWConfig();
                }

                return Connection.HWConfig;
            }
        }

        /// <summary>
        /// Get ILMU Ethernet Controller Software Version
        /// </summary>
        public string ControllerSoftwareVersion
        {
            // Same lazy pattern, using ARSVersion and GetSWVersion; the value is cached on the
            // connection, not on this class.
            get
            {
                if (string.IsNullOrWhiteSpace(Connection.ARSVersion))
                {
                    Connection.GetSWVersion();
                }

                return Connection.ARSVersion;
            }
        }

        public string Name
        {
            get
            {
                lock (DataLocker)
                {
                    return _Name;
                }
            }
            // Every assignment stores the name and passes it on to WriteILMUIdentification, even
            // when it equals the current name, and that call runs while DataLocker is held.
            set
            {
                lock (DataLocker)
                {
                    _Name = value;
                    WriteILMUIdentification(value);
                }
            }
        }

        public item.Shared.BetriebsArt BetriebsArt
        {
            get
            {
                lock (DataLocker)
                {
                    // The register is read as unsigned, narrowed to int and then cast to
                    // BetriebsArt, so the enum receives the raw register number.
                    return (item.Shared.BetriebsArt)(int)GetComObjectValue<uint>(ComObjectType.BETRIEBSART);
                }
            }
        }

        /// <summary>
        /// This variable indicates wether the control is connected to the JalraNo.
        /// Depending on the <code>ComStatus</code>
        /// </summary>
        public bool IsConnected
        {
            // Only the CONNECTED state counts; any other ComStatus value, including states in the
            // middle of connecting, gives false.
            get
            {
                return (ComStatus == item.ControllerCore.ComStatus.CONNECTED);
            }
        }

        /// <summary>
        /// This property indicates wether the controller has an error or not.
        /// </summary>
        public bool HasError
        {
            // True as soon as the error list holds at least one code; an empty list means no
            // error, whatever the status word says.
            get
            {
                lock (DataLocker)
                {
                    return (_CurrentErrorCodes.Count > 0);
                }
            }
        }

        /// <summary>
        /// This property contains the List of current error codes of the controller.
        /// </summary>
        public List<string> CurrentErrorCodes
        {
            // Returns the internal list itself rather than a copy, so a caller that adds or
            // removes entries changes what HasError reports.
            get
            {
                lock (DataLocker)
                {
                    return _CurrentErrorCodes;
                }
            }
            private set
            {
                lock (DataLocker)
                {
                    _CurrentErrorCodes = value;
                }
            }
        }

        /// <summary>
        /// Variable for avoiding callback spamming when data has not changed, use this field to set the number of milliseconds the control can send an event regardless if the data has changed or not
        /// </summary>
        public double AlwaysReadInterval
        {
            // Defaults to 50 through _AlwaysReadInterval; reads and writes share DataLocker with
            // the register accessors.
            get
            {
                lock (DataLocker)
                {
                    return _AlwaysReadInterval;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _AlwaysReadInterval = value;
                }
            }
        }

        /// <summary>
        /// Activate the simulation mode for the digital inputs
        /// </summary>
        public bool IsInputSimulated
        {
            // The simulation flag is bit index 5 of the IOHCONTROLBITS2 register, tested through
            // Bit.IsSet.
            get
            {
                return Bit.IsSet(GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS2), 5);
            }
            // Read-modify-write: the current register value is fetched, only bit index 5 is set or
            // cleared, and the whole word is written back, so the other bits keep their cached
            // values.
            set
            {
                uint current = GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS2);
                if (value)
                    current = Bit.Set(current, 5);
                else
                    current = Bit.Unset(current, 5);

                // No lock spans the read and this write, so a change to IOHCONTROLBITS2 from
                // another thread in between can be overwritten by the stale copy.
                WriteComObject(ComObjectType.IOHCONTROLBITS2, current);
            }
        }

        /// <summary>
        /// Get or Set the current position cache percentage.
        /// </summary>
        public int PositionCachePercentage
        {
            // Read without a lock; the value is an int, so a read always sees a whole value even
            // while another thread writes it.
            get
            {
                return _PositionCachePercentage;
            }
            // The event fires only when the percentage actually changes, so repeated progress
            // updates with the same number stay silent.
            private set
            {
                if (value != _PositionCachePercentage)
                {
                    _PositionCachePercentage = value;
                    PositionCachePercentageChanged?.Invoke(this, _PositionCachePercentage);
                }
            }
        }

        /// <summary>
        /// Get or Set the current RAM cache percentage.
        /// </summary>
        public int RAMCachePercentage
        {
            get
            {
                return _RAMCachePercentage;
            }
            // Same change-only rule as PositionCachePercentage, raising RAMCachePercentageChanged
            // with the new value.
            private set
            {
                if (value != _RAMCachePercentage)
                {
                    _RAMCachePercentage = value;
                    RAMCachePercentageChanged?.Invoke(this, _RAMCachePercentage);
                }
            }
        }

        /// <summary>
        /// Derives the analog output scale from four register values read under one DataLocker
        /// hold, so they come from the same moment.
        /// </summary>
        public double AOUTSCALE0
        {
            get
            {
                lock (DataLocker)
                {
                    int COM = Get(ComObjectType.SCALEAOUT0).GetValue<int>();
                    double AOUTSCALE = Get(ComObjectType.AOUTRANGE).GetValue<double>();
                    double AOUTRESOLUTION = Get(ComObjectType.AOUTRESOLUTION).GetValue<double>();
                    double SCALE = Get(ComObjectType.SCALEAOUT0).GetUnitFactor();

                    // Example: with AOUTRANGE 10, resolution 1, unit factor 1 and a raw SCALEAOUT0
                    // of 65535, the result is 10 × 4294967295 / 65535 = 10 × 65537 = 655370. The
                    // int COM is promoted to double in the multiplication, so the product cannot
                    // overflow.
                    return (AOUTSCALE * 0xFFFFFFFF) / (COM * SCALE * AOUTRESOLUTION);
                }
            }
            // The given value is handed straight to WriteComObject for SCALEAOUT0 while DataLocker
            // is held.
            set
            {
                lock (DataLocker)
                {
                    WriteComObject(ComObjectType.SCALEAOUT0, value);
                }
            }
        }

        /// <summary>
        /// Same calculation as AOUTSCALE0, but it uses the SCALEAOUT1 register and its unit factor
        /// with the shared AOUTRANGE and AOUTRESOLUTION values.
        /// </summary>
        public double AOUTSCALE1
        {
            get
            {
                lock (DataLocker)
                {
                    int COM = Get(ComObjectType.SCALEAOUT1).GetValue<int>();
                    double AOUTSCALE = Get(ComObjectType.AOUTRANGE).GetValue<double>();
                    double AOUTRESOLUTION = Get(ComObjectType.AOUTRESOLUTION).GetValue<double>();
                    double SCALE = Get(ComObjectType.SCALEAOUT1).GetUnitFactor();

                    return (AOUTSCALE * 0xFFFFFFFF) / (COM * SCALE * AOUTRESOLUTION);
                }
            }
            // Mirrors the AOUTSCALE0 setter, handing the value to WriteComObject for SCALEAOUT1
            // under DataLocker.
            set
            {
                lock (DataLocker)
                {
                    WriteComObject(ComObjectType.SCALEAOUT1, value);
                }
            }
        }

        /// <summary>
        /// Get current selected language
        /// </summary>
        private LanguageModel SelectedLanguage { get; set; }

        /// <summary>
        /// Starts as a fresh ConnectionURL, so ConnectInfo never returns null before a connection
        /// has been set up.
        /// </summary>
        private ConnectionURL _ConnectInfo = new ConnectionURL();

        /// <summary>
        /// Default for AlwaysReadInterval; the public summary on that property describes it in
        /// milliseconds.
        /// </summary>
        private double _AlwaysReadInterval = 50;

        /// <summary>
        /// Starts empty, so HasError is false until error codes have been stored.
        /// </summary>
        private List<string> _CurrentErrorCodes = new List<string>();

        /// <summary>
        /// The four feed and torque constants all start at 100 and keep that value until they are
        /// set through the internal accessors below.
        /// </summary>
        private double totalFeedConstant = 100;

        private double torqueConstant = 100;

        private double canFeedConstant = 100;

        private double profibusFeedConstant = 100;

        /// <summary>
        /// Accesser of Total Feed Constant
        /// </summary>
        internal double TotalFeedConstant
        {
            // Plain field access with no lock, unlike most public properties; callers on other
            // threads get no ordering guarantee.
            get { return totalFeedConstant; }
            set { totalFeedConstant = value; }
        }

        /// <summary>
        /// Internal pass-through to torqueConstant, default 100, with no validation of the assigned
        /// value.
        /// </summary>
        internal double TorqueConstant
        {
            get { return torqueConstant; }
            set { torqueConstant = value; }
        }

        /// <summary>
        /// Internal pass-through to canFeedConstant, default 100, with no locking or range check.
        /// </summary>
        internal double CANFeedConstant
        {
            get { return canFeedConstant; }
            set { canFeedConstant = value; }
        }

        /// <summary>
        /// Internal pass-through to profibusFeedConstant, default 100, with no locking or range
        /// check.
        /// </summary>
        internal double ProfibusFeedConstant
        {
            get { return profibusFeedConstant; }
            set { profibusFeedConstant = value; }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Locker
        /// </summary>
        internal object DataLocker = new object();

        /// <summary>
        /// Locker
        /// </summary>
        internal object ComStatusLocker = new object();

        /// <summary>
        /// Update anfahrmoment interval
        /// </summary>
        private readonly double UpdateMovementInterval = 100;

        /// <summary>
        /// Wait time until next connection update is done
        /// </summary>
        private readonly int UpdateConnectionInterval = 500;

        /// <summary>
        /// Interval for getting data when subscribed
        /// </summary>
        private readonly double SubscriptionInterval = 10.0;

        /// <summary>
        /// Duration of validity of the position cache
        /// </summary>
        private readonly double CacheValidIntervalInMins = 5;

        /// <summary>
        /// Interval before doing the next work (Ethernet)
        /// </summary>
        private readonly int IdleWorkInterval = 5;

        /// <summary>
        /// This value guarantee that the read data will be different on consecutive accessing
        /// </summary>
        readonly Random rand = new Random();

        /// <summary>
        /// This variable is a list of com objects that needs to be updated along with the regular updates
        /// </summary>
        private readonly List<ComObjectType> UpdateBacklog = new List<ComObjectType>();

        /// <summary>
        /// Lock for accessing the PointerArea
        /// </summary>
        private readonly object PointerAccessLocker = new object();

        /// <summary>
        /// Holds ILMU and little current state value
        /// </summary>
        private readonly ILMUStatusEventArgs CurrentState = new ILMUStatusEventArgs();

        /// <summary>
        /// Motor data
        /// </summary>
        private itemProductsList.MotorData CurrentMotor = new itemProductsList.MotorData();

        /// <summary>
        /// Data of the Linear movement unit read from file
        /// </summary>
        private itemProductsList.LinearUnitData CurrentILMU = new itemProductsList.LinearUnitData();

        /// <summary>
        /// A copy of the temperature data from the file
        /// </summary>
        private itemProductsList.TempSensorData CurrentTempSensor = new itemProductsList.TempSensorData();

        /// <summary>
        /// Holds the current gearbox unit data
        /// </summary>
        private itemProductsList.GearboxUnitData CurrentGearbox = new itemProductsList.GearboxUnitData();

        /// <summary>
        /// Holds the current limit switch data
        /// </summary>
        private itemProductsList.LimitSwitchData CurrentLimitSwitch = new itemProductsList.LimitSwitchData();

        /// <summary>
        /// Holds the current controller data
        /// </summary>
        private itemProductsList.ControllerData CurrentController = new itemProductsList.ControllerData();

        /// <summary>
        /// Collection of registers of the controller
        /// </summary>
        private readonly Dictionary<ComObjectType, ComObject> ComObjects = new Dictionary<ComObjectType, ComObject>();

        /// <summary>
        /// Collection of position cache of the controller.
        /// </summary>
        private readonly Dictionary<int, PositionInfo> PositionData = new Dictionary<int, PositionInfo>();

        /// <summary>
        /// Collection of position cache backup.
        /// </summary>
        private readonly Dictionary<int, PositionInfo> PositionDataBackup = new Dictionary<int, PositionInfo>();

        /// <summary>
        /// Collection of register with their respective data history
        /// </summary>
        private readonly Dictionary<ComObjectType, SubscriptionRequest> SubscribedComObjects = new Dictionary<ComObjectType, SubscriptionRequest>();

        /// <summary>
        /// Queue for register that needs to be subscribed
        /// </summary>
        private readonly List<ComObjectType> SubscribedComObjectQueue = new List<ComObjectType>();

        /// <summary>
        /// Locker for subscription changes
        /// </summary>
        private readonly object SubscriptionLocker = new object();

        /// <summary>
        /// Pick up moment threshold for movements
        /// </summary>
        private readonly double MaxAnfahrmoment = 1.0;

        /// <summary>
        /// Acceleration moment for calculating pickup moment
        /// </summary>
        private readonly double AnfahrmomentAccel = 0.02;

        /// <summary>
        /// Telegram data for ProfiBus operation
        /// </summary>
        private readonly Dictionary<ProfiBusTelegramType, TelegramStructure> CachedTelegramStructure = new Dictionary<ProfiBusTelegramType, TelegramStructure>();

        /// <summary>
        /// Last index on cached Position data.
        /// </summary>
        private int LastCachedPositionIndex = -1;

        /// <summary>
        /// The last device that was tried for connection
        /// </summary>
        private ComDeviceType LastTriedDevice = ComDeviceType.AUTO;

        /// <summary>
        /// A list of the currently responding UDP end points in the connection
        /// </summary>
        private readonly List<ConnectionURL> RespondingUDPEndpoints = new List<ConnectionURL>();

        /// <summary>
        /// The Detection method locker. Prevents the detection loop from going poof
        /// </summary>
        private readonly object DetectionLocker = new object();

        /// <summary>
        /// An Array/List of RAM memory on a controller
        /// </summary>
        private uint[] RAMArea = new uint[256];

        /// <summary>
        /// Last index on RAM Byte data.
        /// </summary>
        private int LastCachedRAMIndex = -1;

        #endregion

        #region PNUDefinition



        //PNU that can be accessed on AxisControl [in decimal]
        private readonly Dictionary<string, PNUDescription> PNUList = new Dictionary<string, PNUDescription>()
        {
            { "1000.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONSET,             SubIndex = 0, DisplayName = "PositionSet",                         Type = typeof(UInt16), IsReadOnly = false } },
            { "1001.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA,            SubIndex = 0, DisplayName = "TargetPosition",                      Type = typeof(int),    IsReadOnly = false } },
            { "1001.1", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA,            SubIndex = 1, DisplayName = "ProfileVelocity",                     Type = typeof(int),    IsReadOnly = false } },
            { "1001.2", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA,            SubIndex = 2, DisplayName = "EndVelocity",                         Type = typeof(int),    IsReadOnly = false } },
            { "1001.3", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA,            SubIndex = 3, DisplayName = "AccelerationPositioning",             Type = typeof(UInt32), IsReadOnly = false } },
            { "1001.4", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA,            SubIndex = 4, DisplayName = "DecelerationPositioning",             Type = typeof(UInt32), IsReadOnly = false } },
            { "1001.5", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA,            SubIndex = 5, DisplayName = "AllAccelerationPositioning",          Type = typeof(UInt32), IsReadOnly = false } },
            { "1002.0", new PNUDescription(){PNU = ProfiBusPNU.STARTSET,                SubIndex = 0, DisplayName = "StartSetNumber",                      Type = typeof(byte),   IsReadOnly = false } },
            { "1003.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONINGPROFILE,      SubIndex = 0, DisplayName = "PositionProfileType",                 Type = typeof(Int16),  IsReadOnly = false } },
            { "1004.0", new PNUDescription(){PNU = ProfiBusPNU.OVERRIDEFACTOR,          SubIndex = 0, DisplayName = "OverrideFactor",                      Type = typeof(UInt16), IsReadOnly = false } },
            { "1005.0", new PNUDescription(){PNU = ProfiBusPNU.SWPOSITIONLIMITS,        SubIndex = 0, DisplayName = "LowerSWLimitSwitch",                  Type = typeof(int),    IsReadOnly = false } },
            { "1005.1", new PNUDescription(){PNU = ProfiBusPNU.SWPOSITIONLIMITS,        SubIndex = 1, DisplayName = "UpperSWLimitSwitch",                  Type = typeof(int),    IsReadOnly = false } },
            { "1006.0", new PNUDescription(){PNU = ProfiBusPNU.ROTARYAXIS,              SubIndex = 0, DisplayName = "RotaryAxisModus",                     Type = typeof(byte),   IsReadOnly = false } },
            { "1006.1", new PNUDescription(){PNU = ProfiBusPNU.ROTARYAXIS,              SubIndex = 1, DisplayName = "LowerRotaryLimit",                    Type = typeof(int),    IsReadOnly = false } },
            { "1006.2", new PNUDescription(){PNU = ProfiBusPNU.ROTARYAXIS,              SubIndex = 2, DisplayName = "UpperRotaryLimit",                    Type = typeof(int),    IsReadOnly = false } },
            { "1050.0", new PNUDescription(){PNU = ProfiBusPNU.HOMINGMETHOD,            SubIndex = 0, DisplayName = "HomingMethod",                        Type = typeof(SByte),  IsReadOnly = false } },
            { "1051.0", new PNUDescription(){PNU = ProfiBusPNU.HOMEOFFSET,              SubIndex = 0, DisplayName = "HomeOffset",                          Type = typeof(int),    IsReadOnly = false } },
            { "1060.0", new PNUDescription(){PNU = ProfiBusPNU.THREADSPEED,             SubIndex = 0, DisplayName = "ThreadSpeed",                         Type = typeof(int),    IsReadOnly = false } },
            { "1270.2", new PNUDescription(){PNU = ProfiBusPNU.POSITIONINGPARAMETERS,   SubIndex = 2, DisplayName = "PositionErrorTolerance",              Type = typeof(UInt32), IsReadOnly = false } },
            { "1271.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONWINDOW,          SubIndex = 0, DisplayName = "TargetWindow",                        Type = typeof(UInt32), IsReadOnly = false } },
            { "1272.0", new PNUDescription(){PNU = ProfiBusPNU.FOLLOWINGERROR,          SubIndex = 0, DisplayName = "FollowingErrorWindow",                Type = typeof(UInt32), IsReadOnly = false } },
            { "1273.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONINGERROR,        SubIndex = 0, DisplayName = "PositionErrorLimit",                  Type = typeof(UInt32), IsReadOnly = false } },
            { "1010.0", new PNUDescription(){PNU = ProfiBusPNU.TARGETVELOCITY,          SubIndex = 0, DisplayName = "TargetVelocity",                      Type = typeof(int),    IsReadOnly = false } },
            { "1011.0", new PNUDescription(){PNU = ProfiBusPNU.VELOCITYCONTROLACCEL,    SubIndex = 0, DisplayName = "AccelerationVelocityControl",         Type = typeof(UInt32), IsReadOnly = false } },
            { "1011.1", new PNUDescription(){PNU = ProfiBusPNU.VELOCITYCONTROLACCEL,    SubIndex = 1, DisplayName = "DecelerationVelocityControl",         Type = typeof(UInt32), IsReadOnly = false } },
            { "1011.2", new PNUDescription(){PNU = ProfiBusPNU.VELOCITYCONTROLACCEL,    SubIndex = 2, DisplayName = "AllAccelerationsVelocityControl",     Type = typeof(UInt32), IsReadOnly = false } },
            { "1040.0", new PNUDescription(){PNU = ProfiBusPNU.JOGGING,                 SubIndex = 0, DisplayName = "SymmetricalJoggingVelocity",          Type = typeof(int),    IsReadOnly = false } },
            { "1040.1", new PNUDescription(){PNU = ProfiBusPNU.JOGGING,                 SubIndex = 1, DisplayName = "SymmetricalJoggingAccelerations",     Type = typeof(UInt32), IsReadOnly = false } },
            { "1041.0", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE,         SubIndex = 0, DisplayName = "JoggingVelocityPositive",             Type = typeof(int),    IsReadOnly = false } },
            { "1041.1", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE,         SubIndex = 1, DisplayName = "JoggingAccelerationPositive",         Type = typeof(UInt32), IsReadOnly = false } },
            { "1041.2", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE,         SubIndex = 2, DisplayName = "JoggingDecelerationPositive",         Type = typeof(UInt32), IsReadOnly = false } },
            { "1041.3", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE,         SubIndex = 3, DisplayName = "SymmetricalJoggingAccelerationsPositive", Type = typeof(UInt32), IsReadOnly = false } },
            { "1042.0", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE,         SubIndex = 0, DisplayName = "JoggingVelocityNegative",             Type = typeof(int),    IsReadOnly = false } },
            { "1042.1", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE,         SubIndex = 1, DisplayName = "JoggingAccelerationNegative",         Type = typeof(UInt32), IsReadOnly = false } },
            { "1042.2", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE,         SubIndex = 2, DisplayName = "JoggingDecelerationNegative",         Type = typeof(UInt32), IsReadOnly = false } },
            { "1042.3", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE,         SubIndex = 3, DisplayName = "SymmetricalJoggingAccelerationsNegative", Type = typeof(UInt32), IsReadOnly = false } },
            { "1100.0", new PNUDescription(){PNU = ProfiBusPNU.ACTUALPOSITION,          SubIndex = 0, DisplayName = "PositionActualValue",                 Type = typeof(int),    IsReadOnly = true } },
            { "1101.0", new PNUDescription(){PNU = ProfiBusPNU.ACTUALVELOCITY,          SubIndex = 0, DisplayName = "VelocityActualValue",                 Type = typeof(int),    IsReadOnly = true } },
            { "1102.0", new PNUDescription(){PNU = ProfiBusPNU.ACTUALCURRENT,           SubIndex = 0, DisplayName = "CurrentActualValue",                  Type = typeof(int),    IsReadOnly = true } },
            { "1110.0", new PNUDescription(){PNU = ProfiBusPNU.SAMPLEPOSITIONS,         SubIndex = 0, DisplayName = "SamplingPositionRisingEdge",          Type = typeof(int),    IsReadOnly = true } },
            { "1110.1", new PNUDescription(){PNU = ProfiBusPNU.SAMPLEPOSITIONS,         SubIndex = 1, DisplayName = "SamplingPositionFallingEdge",         Type = typeof(int),    IsReadOnly = true } },
            { "1141.0", new PNUDescription(){PNU = ProfiBusPNU.DIGITALINPUT,            SubIndex = 0, DisplayName = "DigitalInputs",                       Type = typeof(UInt32), IsReadOnly = true } },
            { "2000.0", new PNUDescription(){PNU = ProfiBusPNU.PKWACCESS,               SubIndex = 0, DisplayName = "PKWAccess",                           Type = typeof(UInt64), IsReadOnly = false } },
            { "2010.0", new PNUDescription(){PNU = ProfiBusPNU.PLACEHOLDER,             SubIndex = 0, DisplayName = "Placeholder8bit",                     Type = typeof(sbyte),  IsReadOnly = false } },
            { "2010.1", new PNUDescription(){PNU = ProfiBusPNU.PLACEHOLDER,             SubIndex = 1, DisplayName = "Placeholder16bit",                    Type = typeof(UInt16), IsReadOnly = false } },
            { "2010.2", new PNUDescription(){PNU = ProfiBusPNU.PLACEHOLDER,             SubIndex = 2, DisplayName = "Placeholder32bit",                    Type = typeof(UInt32), IsReadOnly = false } },
            { "2011.0", new PNUDescription(){PNU = ProfiBusPNU.NULL,                    SubIndex = 0, DisplayName = "Empty",                               Type = typeof(UInt32), IsReadOnly = false } },
            { "1600.0", new PNUDescription(){PNU = ProfiBusPNU.LASTERROR,               SubIndex = 0, DisplayName = "LastErrorCode",                       Type = typeof(UInt16), IsReadOnly = true } },
            { "1510.0", new PNUDescription(){PNU = ProfiBusPNU.CAMCONTROL,              SubIndex = 0, DisplayName = "ControlCAMDisks",                     Type = typeof(UInt32), IsReadOnly = false } },
            { "1510.1", new PNUDescription(){PNU = ProfiBusPNU.CAMCONTROL,              SubIndex = 1, DisplayName = "ControlAxisErrorCompensation",        Type = typeof(UInt32), IsReadOnly = false } },
            { "1500.0", new PNUDescription(){PNU = ProfiBusPNU.OPERATINGMODE,           SubIndex = 0, DisplayName = "OperatingMode",                       Type = typeof(byte),   IsReadOnly = true } },
            { "918.0",  new PNUDescription(){PNU = ProfiBusPNU.NODEADDRESS,             SubIndex = 0, DisplayName = "NodeAdress",                          Type = typeof(UInt16), IsReadOnly = true } },
            { "963.0",  new PNUDescription(){PNU = ProfiBusPNU.BAUDRATE,                SubIndex = 0, DisplayName = "ActualBaudRate",                      Type = typeof(UInt16), IsReadOnly = true } },
            { "964.0",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID,                SubIndex = 0, DisplayName = "Manufacturer",                        Type = typeof(UInt16), IsReadOnly = true } },
            { "964.1",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID,                SubIndex = 1, DisplayName = "DeviceType",                          Type = typeof(UInt16), IsReadOnly = true } },
            { "964.2",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID,                SubIndex = 2, DisplayName = "DeviceVersion",                       Type = typeof(UInt16), IsReadOnly = true } },
            { "964.3",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID,                SubIndex = 3, DisplayName = "FirmwareYear",                        Type = typeof(UInt16), IsReadOnly = true } },
            { "964.4",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID,                SubIndex = 4, DisplayName = "FirmwareDayMonth",                    Type = typeof(UInt16), IsReadOnly = true } },
            { "971.0",  new PNUDescription(){PNU = ProfiBusPNU.SAVEDATA,                SubIndex = 0, DisplayName = "SaveData",                            Type = typeof(UInt16), IsReadOnly = false } },
            { "967.0",  new PNUDescription(){PNU = ProfiBusPNU.CONTROLWORD1,            SubIndex = 0, DisplayName = "ControlWord1",                        Type = typeof(UInt16), IsReadOnly = false } },
            { "968.0",  new PNUDescription(){PNU = ProfiBusPNU.STATUSWORD1,             SubIndex = 0, DisplayName = "StatusWord1",                         Type = typeof(UInt16), IsReadOnly = true } },
        };

        #endregion

        #region ControllerCore

        /// <summary>
        /// Constructor for ControllerCore.
        /// </summary>
        /// <param name="Mode">Set the service mode. Read Only to prevent writing to the connected controller, ToggleRegister to allow writing to a connected controller.</param>
        /// <param name="Logging">Set logging level to a specific type of log message.</param>
        /// <param name="LoadAll">Set true to load all possible com objects. Used this to load all the com objects when not connected to a controller to review possible com objects included in the library.</param>
        /// <param name="SetLanguage">Set the language of the service using two letters ISO 3166-1 alpha-2 code. (e.g. EN).</param>
        public ControllerCore(ControllerCoreMode Mode = ControllerCoreMode.JustWatching_ReadOnly,
            LoggingMode Logging = LoggingMode.Debug | LoggingMode.Info | LoggingMode.Success | LoggingMode.Warn,
            bool LoadAll = false, string SetLanguage = "EN")
        {
            // The mode, logging level and load-all flag are stored first, before anything else in
            // the constructor runs.
            ServiceMode = Mode;
            ServiceLoggingMode = Logging;
            ServiceLoadAllComObjects = LoadAll;

            // Logging is set up before the translation engine, data files and connection are
            // touched, so messages from those steps already have a configured log.
            PrepareConfigFilesAndStartLogging();

            // The language library can not created at the time of Control Creation due to (User Control Style)
            TranslationEngine.Initialize();

            // Lists the six language codes offered to callers; the requested language is resolved
            // in the next step, after this list exists.
            Languages = new List<LanguageModel>()
            {
                new LanguageModel("de"),
                new LanguageModel("en"),
                new LanguageModel("fr"),
                new LanguageModel("es"),
                new LanguageModel("it"),
                new LanguageModel("pl"),
            };

            // Runs after Languages is filled, so the requested code can be resolved against the
            // six models created just above.
            InitializeSelectedLanguage(SetLanguage);

            //Create connection Manager
            Connection = new ParametrierConnection();

            //Load data
            LoadProductDataFile();
            // Custom hardware files are read after the product data file, still ahead of
            // AddComObjects.
            ReadCustomHardwareFiles();

            //Now that we got motor and LMU data, lets instantiate Com object (This will also configure com objects)
            AddComObjects();

            // Defaults are loaded first, so the SetMinMax calls that follow are the last word on
            // the ranges of these CAN registers.
            LoadDefaultMinMaxValue();
            // Each ?. skips the call when Get returns null for that register, so construction
            // continues when a register was not created.
            Get(ComObjectType.CANANTRIEB)?.SetMinMax(1, 1000);
            Get(ComObjectType.CANABTRIEB)?.SetMinMax(1, 1000);
            // The three CAN decimal registers are limited to −6 through 0.
            Get(ComObjectType.CANPOSDECIMALS)?.SetMinMax(-6, 0);
            Get(ComObjectType.CANSPEEDDECIMALS)?.SetMinMax(-6, 0);
            Get(ComObjectType.CANACCELDECIMALS)?.SetMinMax(-6, 0);

            // Start values for speed, acceleration, torque, speed limit and motion type are placed
            // on the local objects before any connection exists; the false flag is passed to
            // SetValue for each.
            Get(ComObjectType.DREHZAHL)?.SetValue(100.0, false);
            Get(ComObjectType.DREHZAHLACCEL)?.SetValue(1000.0, false);
            Get(ComObjectType.DREHMOMENT)?.SetValue(0.5, false);
            Get(ComObjectType.DREHZAHLGRENZE)?.SetValue(100.0, false);
            Get(ComObjectType.MOTIONTYPE)?.SetValue(0x01u, false);

            //Instantiate Script Engine.
            ScriptEngine = new item.ControllerCore.ScriptEngine.ScriptEngine(this);
            // Handlers are attached right after the engine is created and before the connection
            // thread starts.
            ScriptEngine.LogMessage += ScriptEngine_LogMessage;
            ScriptEngine.ScriptSignal += ScriptEngine_ScriptSignal;

            //Prepare connection thread
            ReStartThread();
        }

        /// <summary>
        /// Prepare the configuration files then start logging.
        /// </summary>
        private static void PrepareConfigFilesAndStartLogging()
        {
            // Takes the executing assembly's simple name and removes every "item" and "DLL", both
            // case-sensitive; a name of lanlaNiaDLL becomes ControllerCore, giving
            // ControllerCoreLog.config and ControllerCore.config under CONFIG_PATH.
            ASSEMBLY_NAME = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name.Replace("item", "").Replace("DLL", "");
            LOG_CONFIG = CONFIG_PATH + ASSEMBLY_NAME + "Log.config";
            APP_CONFIG = CONFIG_PATH + ASSEMBLY_NAME + ".config";

            // The paths above are recomputed on every construction, but the log is set up only
            // once per process; later instances return here.
            if (Log.IsInitialized)
                return;

            // A basic log configuration file is written only when none exists yet, so an existing
            // file is never overwritten.
            if (!System.IO.File.Exists(LOG_CONFIG))
            {
                // Any failure to create the folder or write the file is swallowed, and
                // Log.Initialize below still runs with that path.
                try
                {
                    string configDirectory = System.IO.Path.GetDirectoryName(LOG_CONFIG);
                    System.IO.Directory.CreateDirectory(configDirectory);

                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(LOG_CONFIG))
                    {
                        sw.WriteLine(Log.GetBasicLogConfig(ASSEMBLY_NAME));
                    }
                }
                catch { }
            }

            Log.Initialize(LOG_CONFIG, false);
        }

        /// <summary>
        /// Destructor for ControllerCore.
        /// </summary>
        ~ControllerCore()
        {
            // Finalization hands off to Dispose, so Dispose must cope with being reached from the
            // finalizer thread as well as from an explicit call.
            Dispose();
        }
        #endregion
    }
    #endregion
}
