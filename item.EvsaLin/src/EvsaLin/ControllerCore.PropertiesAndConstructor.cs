/*
 * Holds the central state of one drive session: connection status, movement status and mode, error
 * codes, cached positions and RAM words, subscriptions, and the fieldbus parameter map. Most
 * properties read register values through Get or GetComObjectValue while holding DataLocker, and
 * their setters raise events such as ConnectStatusChanged, MovementStatusChanged or a percentage
 * event when a value changes. The constructor runs in a fixed order: logging, translations and the
 * language list, the connection, product and custom hardware data, creating the com objects, then
 * min/max limits and default values, wiring the script engine, and finally ReStartThread.
 * Background work therefore starts only after every register and handler exists. ComStatus has its
 * own lock, ComStatusLocker, separate from DataLocker.
 */
using item.Products;
using item.Shared.Logger;
using item.Translation;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using self = item.Shared;

namespace item.EvsaLin
{
    /// <summary>
    /// Controllerkern (System)
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        private readonly double UpdateMovementInterval = 100;           // Zeitintervall in ms
        private readonly int UpdateConnectionInterval = 500;            // Zeitintervall in ms
        private readonly int IdleWorkInterval = 5;                      // Zeitintervall in ms

        private readonly double SubscriptionInterval = 10;
        private readonly double CacheValidIntervalInMins = 5;           // Wie lange sind Positionscaches gültig?
        /// <summary>
        /// Starts as a new ConnectionURL, so ConnectInfo has an object to return before any
        /// connection is made; only the private setter replaces it.
        /// </summary>
        private ConnectionURL _ConnectInfo = new ConnectionURL();
        /// <summary>
        /// Starts empty, so HasError is false until the private CurrentErrorCodes setter stores a
        /// list with entries.
        /// </summary>
        private List<string> _CurrentErrorCodes = new();
        /// <summary>
        /// Read and written only through AlwaysReadInterval under DataLocker, with no range check
        /// on the value.
        /// </summary>
        private double _AlwaysReadInterval = 50; // Standard zum Testen 50ms

        /// <summary>
        /// Each of the four constants starts at 100 and is exposed through an internal property
        /// with no lock and no validation, so any assembly code can overwrite it.
        /// </summary>
        private double totalFeedConstant = 100;
        private double torqueConstant = 100;
        private double canFeedConstant = 100;
        private double profibusFeedConstant = 100;

        private readonly Random rand = new Random();
        private readonly List<ComObjectType> UpdateBacklog = new List<ComObjectType>();
        private readonly object PointerAccessLocker = new object();
        /// <summary>
        /// Keeps the last movement status and mode that were reported; the MovementStatus and
        /// MovementMode setters compare against it so their events fire only on a real change.
        /// </summary>
        private readonly ILMUStatusEventArgs CurrentState = new ILMUStatusEventArgs();

        /// <summary>
        /// Each data object starts as a default instance, so code that reads it before product data
        /// is loaded gets an object rather than null.
        /// </summary>
        private MotorData CurrentMotor = new MotorData();
        private LinearUnitData CurrentILMU = new LinearUnitData();
        private TempSensorData CurrentTempSensor = new TempSensorData();
        private GearboxUnitData CurrentGearbox = new GearboxUnitData();
        private LimitSwitchData CurrentLimitSwitch = new LimitSwitchData();
        private ControllerData CurrentController = new ControllerData();

        /// <summary>
        /// Guards most property reads and writes; it is internal so other code in the assembly can
        /// share the same lock object.
        /// </summary>
        internal object DataLocker = new object();
        /// <summary>
        /// Guards only _ComStatus, so ComStatus can be read or set while another thread holds
        /// DataLocker.
        /// </summary>
        internal object ComStatusLocker = new object();

        /// <summary>
        /// Magische Register für Schreib- und Leseoperationen
        /// </summary>
        private readonly Dictionary<ComObjectType, ComObject> ComObjects = new Dictionary<ComObjectType, ComObject>();

        /// <summary>
        /// Keyed by position index; the backup dictionary has the same key type and starts empty as
        /// well.
        /// </summary>
        private readonly Dictionary<int, PositionInfo> PositionData = new();
        private readonly Dictionary<int, PositionInfo> PositionDataBackup = new();
        /// <summary>
        /// Keyed by ComObjectType, so each register can hold only one subscription request at a
        /// time; the queue below keeps the order, which this dictionary does not.
        /// </summary>
        private readonly Dictionary<ComObjectType, SubscriptionRequest> SubscribedComObjects = new();
        private readonly List<ComObjectType> SubscribedComObjectQueue = new List<ComObjectType>();                               // Objekt, die angefragt werden sollen. Reihenfolge ist wichtig hier für die Antworten. Darf nur maximal 100 Objekte haben wegen dem Melden
        private readonly object SubscriptionLocker = new object();
        private readonly double MaxAnfahrmoment = 1d;                                   // Wenn der Antrieb im OL gestartet wird, so ist das der höchste Wert, bis zu dem regelgelt wird bis ILMU3 korrekt initialisiert ist. Eigenschaft Profibus steuert dies, startet aber immer mit 1» wenn Profibus Pläne vorhanden sind.
        private readonly double AnfahrmomentAccel = 0.02;                               // Intervall, mit dem der Hochlauf des Antriebs gemacht wird. Eigenschaft Profibus steuert dies, startet aber immer mit 1» wenn Profibus Pläne vorhanden sind. 200fach pro sec ergibt somit 4 sec von 0% auf 100% Momentenbegrenzung

        // Für die Positionscache Anzeige
        private int LastCachedPositionIndex = -1;

        // Für ProfiBus Telegramme
        private readonly Dictionary<ProfiBusTelegramType, TelegramStructure> CachedTelegramStructure = new Dictionary<ProfiBusTelegramType, TelegramStructure>();

        // Für die Erkennung von Geräten
        private ComDeviceType LastTriedDevice = ComDeviceType.AUTO;
        private readonly object DetectionLocker = new object();

        private readonly List<ConnectionURL> RespondingUDPEndpoints = new List<ConnectionURL>();  // Server, die sich auf ClientRequest bei einem UDP-Broadcast melden
        /// <summary>
        /// Holds 256 words; LastCachedRAMIndex starting at -1 marks that none of them has been
        /// cached yet.
        /// </summary>
        private uint[] RAMArea = new uint[MAXRAMCACHE];
        private int LastCachedRAMIndex = -1;
        /// <summary>
        /// Each key is the PNU number and the SubIndex joined by a dot, for example "1001.3" maps
        /// to POSITIONDATA with SubIndex 3. Entries are not in numeric order, but lookups go by
        /// key, so order does not matter. Type gives the data width of the value, and IsReadOnly
        /// marks actual values, identification and status words. Because a collection initializer
        /// calls Add, a duplicate key would throw ArgumentException when the instance is
        /// constructed.
        /// </summary>
        private readonly Dictionary<string, PNUDescription> PNUList = new Dictionary<string, PNUDescription>()
        {
            { "1000.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONSET, SubIndex = 0 ,  DisplayName= "PositionSet", Type = typeof(UInt16), IsReadOnly = false }},
            { "1001.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 0 , DisplayName= "TargetPosition", Type = typeof(Int32), IsReadOnly = false }},
            { "1001.1", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 1 , DisplayName= "ProfileVelocity", Type = typeof(Int32), IsReadOnly = false }},
            { "1001.2", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 2 , DisplayName= "EndVelocity", Type = typeof(Int32), IsReadOnly = false }},
            { "1001.3", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 3 , DisplayName= "AccelerationPositioning", Type = typeof(UInt32), IsReadOnly = false }},
            { "1001.4", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 4 , DisplayName= "DecelerationPositioning", Type = typeof(UInt32), IsReadOnly = false }},
            { "1001.5", new PNUDescription(){PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 5 , DisplayName= "AllAccelerationPositioning", Type = typeof(UInt32), IsReadOnly = false }},
            { "1002.0", new PNUDescription(){PNU = ProfiBusPNU.STARTSET, SubIndex = 0 , DisplayName= "StartSetNumber", Type = typeof(byte), IsReadOnly = false }},
            { "1003.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONINGPROFILE, SubIndex = 0 , DisplayName= "PositionProfileType", Type = typeof(Int16), IsReadOnly = false }},
            { "1004.0", new PNUDescription(){PNU = ProfiBusPNU.OVERRIDEFACTOR, SubIndex = 0 , DisplayName= "OverrideFactor", Type = typeof(UInt16), IsReadOnly = false }},
            { "1005.0", new PNUDescription(){PNU = ProfiBusPNU.SWPOSITIONLIMITS, SubIndex = 0 , DisplayName= "LowerSWLimitSwitch", Type = typeof(Int32), IsReadOnly = false }},
            { "1005.1", new PNUDescription(){PNU = ProfiBusPNU.SWPOSITIONLIMITS, SubIndex = 1 , DisplayName= "UpperSWLimitSwitch", Type = typeof(Int32), IsReadOnly = false }},
            { "1006.0", new PNUDescription(){PNU = ProfiBusPNU.ROTARYAXIS, SubIndex = 0  , DisplayName= "RotaryAxisModus", Type = typeof(byte), IsReadOnly = false }},
            { "1006.1", new PNUDescription(){PNU = ProfiBusPNU.ROTARYAXIS, SubIndex = 1  , DisplayName= "LowerRotaryLimit", Type = typeof(Int32), IsReadOnly = false }},
            { "1006.2", new PNUDescription(){PNU = ProfiBusPNU.ROTARYAXIS, SubIndex = 2  , DisplayName= "UpperRotaryLimit", Type = typeof(Int32), IsReadOnly = false }},
            { "1050.0", new PNUDescription(){PNU = ProfiBusPNU.HOMINGMETHOD, SubIndex = 0 , DisplayName= "HomingMethod", Type = typeof(SByte), IsReadOnly = false }},
            { "1051.0", new PNUDescription(){PNU = ProfiBusPNU.HOMEOFFSET, SubIndex = 0 , DisplayName= "HomeOffset", Type = typeof(Int32), IsReadOnly = false }},
            { "1060.0", new PNUDescription(){PNU = ProfiBusPNU.THREADSPEED, SubIndex = 0 , DisplayName= "ThreadSpeed", Type = typeof(Int32), IsReadOnly = false }},
            { "1270.2", new PNUDescription(){PNU = ProfiBusPNU.POSITIONINGPARAMETERS, SubIndex = 2 , DisplayName= "PositionErrorTolerance", Type = typeof(UInt32), IsReadOnly = false }},
            { "1271.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONWINDOW, SubIndex = 0 , DisplayName= "TargetWindow", Type = typeof(UInt32), IsReadOnly = false }},
            { "1272.0", new PNUDescription(){PNU = ProfiBusPNU.FOLLOWINGERROR, SubIndex = 0 , DisplayName= "FollowingErrorWindow", Type = typeof(UInt32), IsReadOnly = false }},
            { "1273.0", new PNUDescription(){PNU = ProfiBusPNU.POSITIONINGERROR, SubIndex = 0 , DisplayName= "PositionErrorLimit", Type = typeof(UInt32), IsReadOnly = false }},
            { "1010.0", new PNUDescription(){PNU = ProfiBusPNU.TARGETVELOCITY, SubIndex = 0 , DisplayName= "TargetVelocity", Type = typeof(Int32), IsReadOnly = false }},
            { "1011.0", new PNUDescription(){PNU = ProfiBusPNU.VELOCITYCONTROLACCEL, SubIndex = 0 , DisplayName= "AccelerationVelocityControl", Type = typeof(UInt32), IsReadOnly = false }},
            { "1011.1", new PNUDescription(){PNU = ProfiBusPNU.VELOCITYCONTROLACCEL, SubIndex = 1 , DisplayName= "DecelerationVelocityControl", Type = typeof(UInt32), IsReadOnly = false }},
            { "1011.2", new PNUDescription(){PNU = ProfiBusPNU.VELOCITYCONTROLACCEL, SubIndex = 2 , DisplayName= "AllAccelerationsVelocityControl", Type = typeof(UInt32), IsReadOnly = false }},
            { "1040.0", new PNUDescription(){PNU = ProfiBusPNU.JOGGING, SubIndex = 0 , DisplayName= "SymmetricalJoggingVelocity", Type = typeof(Int32), IsReadOnly = false }},
            { "1040.1", new PNUDescription(){PNU = ProfiBusPNU.JOGGING, SubIndex = 1 , DisplayName= "SymmetricalJoggingAccelerations", Type = typeof(UInt32), IsReadOnly = false }},
            { "1041.0", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 0 , DisplayName= "JoggingVelocityPositive", Type = typeof(Int32), IsReadOnly = false }},
            { "1041.1", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 1 , DisplayName= "JoggingAccelerationPositive", Type = typeof(UInt32), IsReadOnly = false }},
            { "1041.2", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 2 , DisplayName= "JoggingDecelerationPositive", Type = typeof(UInt32), IsReadOnly = false }},
            { "1041.3", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 3 , DisplayName= "SymmetricalJoggingAccelerationsPositive", Type = typeof(UInt32), IsReadOnly = false }},
            { "1042.0", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 0 , DisplayName= "JoggingVelocityNegative", Type = typeof(Int32), IsReadOnly = false }},
            { "1042.1", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 1 , DisplayName= "JoggingAccelerationNegative", Type = typeof(UInt32), IsReadOnly = false }},
            { "1042.2", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 2 , DisplayName= "JoggingDecelerationNegative", Type = typeof(UInt32), IsReadOnly = false }},
            { "1042.3", new PNUDescription(){PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 3 , DisplayName= "SymmetricalJoggingAccelerationsNegative", Type = typeof(UInt32), IsReadOnly = false }},
            { "1100.0", new PNUDescription(){PNU = ProfiBusPNU.ACTUALPOSITION, SubIndex = 0 , DisplayName= "PositionActualValue", Type = typeof(Int32), IsReadOnly = true }},
            { "1101.0", new PNUDescription(){PNU = ProfiBusPNU.ACTUALVELOCITY, SubIndex = 0 , DisplayName= "VelocityActualValue", Type = typeof(Int32), IsReadOnly = true }},
            { "1102.0", new PNUDescription(){PNU = ProfiBusPNU.ACTUALCURRENT, SubIndex = 0 , DisplayName= "CurrentActualValue", Type = typeof(Int32), IsReadOnly = true }},
            { "1110.0", new PNUDescription(){PNU = ProfiBusPNU.SAMPLEPOSITIONS, SubIndex = 0 , DisplayName= "SamplingPositionRisingEdge", Type = typeof(Int32), IsReadOnly = true }},
            { "1110.1", new PNUDescription(){PNU = ProfiBusPNU.SAMPLEPOSITIONS, SubIndex = 1 , DisplayName= "SamplingPositionFallingEdge", Type = typeof(Int32), IsReadOnly = true }},
            { "1141.0", new PNUDescription(){PNU = ProfiBusPNU.DIGITALINPUT, SubIndex = 0 , DisplayName= "DigitalInputs", Type = typeof(UInt32), IsReadOnly = true }},
            { "2000.0", new PNUDescription(){PNU = ProfiBusPNU.PKWACCESS, SubIndex = 0 , DisplayName= "PKWAccess", Type = typeof(UInt64), IsReadOnly = false }},
            { "2010.0", new PNUDescription(){PNU = ProfiBusPNU.PLACEHOLDER, SubIndex = 0 , DisplayName= "Placeholder8bit", Type = typeof(SByte), IsReadOnly = false }},
            { "2010.1", new PNUDescription(){PNU = ProfiBusPNU.PLACEHOLDER, SubIndex = 1 , DisplayName= "Placeholder16bit", Type = typeof(UInt16), IsReadOnly = false }},
            { "2010.2", new PNUDescription(){PNU = ProfiBusPNU.PLACEHOLDER, SubIndex = 2 , DisplayName= "Placeholder32bit", Type = typeof(UInt32), IsReadOnly = false }},
            { "2011.0", new PNUDescription(){PNU = ProfiBusPNU.NULL, SubIndex = 0 , DisplayName= "Empty", Type = typeof(UInt32), IsReadOnly = false }},
            { "1600.0", new PNUDescription(){PNU = ProfiBusPNU.LASTERROR, SubIndex = 0 , DisplayName= "LastErrorCode", Type = typeof(UInt16), IsReadOnly = true }},
            { "1510.0", new PNUDescription(){PNU = ProfiBusPNU.CAMCONTROL, SubIndex = 0 , DisplayName= "ControlCAMDisks", Type = typeof(UInt32), IsReadOnly = false }},
            { "1510.1", new PNUDescription(){PNU = ProfiBusPNU.CAMCONTROL, SubIndex = 1 , DisplayName= "ControlAxisErrorCompensation", Type = typeof(UInt32), IsReadOnly = false }},
            { "1500.0", new PNUDescription(){PNU = ProfiBusPNU.OPERATINGMODE, SubIndex = 0 , DisplayName= "OperatingMode", Type = typeof(byte), IsReadOnly = true }},
            { "918.0",  new PNUDescription(){PNU = ProfiBusPNU.NODEADDRESS, SubIndex = 0 , DisplayName= "NodeAdress", Type = typeof(UInt16), IsReadOnly = true }},
            { "963.0",  new PNUDescription(){PNU = ProfiBusPNU.BAUDRATE, SubIndex = 0 , DisplayName= "ActualBaudRate", Type = typeof(UInt16), IsReadOnly = true }},
            { "964.0",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID, SubIndex = 0 , DisplayName= "Manufacturer", Type = typeof(UInt16), IsReadOnly = true }},
            { "964.1",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID, SubIndex = 1 , DisplayName= "DeviceType", Type = typeof(UInt16), IsReadOnly = true }},
            { "964.2",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID, SubIndex = 2 , DisplayName= "DeviceVersion", Type = typeof(UInt16), IsReadOnly = true }},
            { "964.3",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID, SubIndex = 3 , DisplayName= "FirmwareYear", Type = typeof(UInt16), IsReadOnly = true }},
            { "964.4",  new PNUDescription(){PNU = ProfiBusPNU.DEVICEID, SubIndex = 4 , DisplayName= "FirmwareDayMonth", Type = typeof(UInt16), IsReadOnly = true }},
            { "971.0",  new PNUDescription(){PNU = ProfiBusPNU.SAVEDATA, SubIndex = 0 , DisplayName= "SaveData", Type = typeof(UInt16), IsReadOnly = false }},
            { "967.0",  new PNUDescription(){PNU = ProfiBusPNU.CONTROLWORD1, SubIndex = 0 , DisplayName= "ControlWord1", Type = typeof(UInt16), IsReadOnly = false }},
            { "968.0",  new PNUDescription(){PNU = ProfiBusPNU.STATUSWORD1, SubIndex = 0 , DisplayName= "StatusWord1", Type = typeof(UInt16), IsReadOnly = true }},
        };

        /// <summary>
        /// Every entry is a single bit, 1, 2, 4 and 8, so index 0 to 3 selects bit 0 to 3; for
        /// example index 2 gives 4, which is binary 100.
        /// </summary>
        private readonly int[] positionTriggerMap = new int[]
        {
            1,
            2,
            4,
            8,
        };

        /// <summary>
        /// Raised with the changed register value; ArrayRegisterChanged also passes a uint and the
        /// ComObjectType of the register.
        /// </summary>
        public event Action<ControllerCore, ComObjectValue> RegisterChanged;
        public event Action<ControllerCore, ComObjectValue, uint, ComObjectType> ArrayRegisterChanged;
        public event Action<ControllerCore, List<SubscriptionDataPoint>> DataHistoryChanged;
        public event Action<ControllerCore, MotorData> MotorChanged;
        public event Action<ControllerCore, LinearUnitData> LMUChanged;
        public event Action<ControllerCore, GearboxUnitData> GearboxChanged;
        public event Action<ControllerCore, TempSensorData> TempSensorChanged;
        public event Action<ControllerCore, LimitSwitchData> LimitSwitchChanged;
        public event Action<ControllerCore, ControllerData> ControllerChanged;
        /// <summary>
        /// Raised by the ComStatus setter on every assignment, even when the status did not change.
        /// </summary>
        public event Action<ControllerCore> ConnectStatusChanged;
        /// <summary>
        /// Raised by both the MovementStatus and the MovementMode setters, so a handler must read
        /// both properties to learn which one changed.
        /// </summary>
        public event Action<ControllerCore> MovementStatusChanged;
        public event Action<ControllerCore> Connected;
        public event Action<ControllerCore> Disconnected;
        public event Action<ControllerCore> ControllerNotSupported;
        public event Action<ControllerCore, List<string>> ErrorsReported;
        public event Action<ControllerCore, LogMessageEventArgs> LogMessage;
        public event Action<ControllerCore, TelegramPackage> TelegramDataSend;
        public event Action<ControllerCore, TelegramStructure> TelegramStructureChanged;
        public event Action<ControllerCore, ILMUStatusEventArgs> StatusChanged;
        public event Action<ControllerCore, ScriptEngine.ScriptSignal> ScriptSignal;
        public event Action<ControllerCore, LogMessageEventArgs> LogScriptOutput;
        /// <summary>
        /// Raised only when the percentage actually changes; RAMCachePercentageChanged follows the
        /// same rule.
        /// </summary>
        public event Action<ControllerCore, int> PositionCachePercentageChanged;
        public event Action<ControllerCore, PositionInfo> PositionChanged;
        public event Action<ControllerCore, object> BeforeConfigurationLoad;
        public event Action<ControllerCore, int> RAMCachePercentageChanged;
        public event Action<ControllerCore> InvalidPositionTriggerMap;

        /// <summary>
        /// Filled in the constructor with six language codes before the selected language is set.
        /// </summary>
        public List<LanguageModel> Languages { get; private set; }

        public ComStatus ComStatus
        {
            get
            {
                lock (ComStatusLocker)
                {
                    return _ComStatus;
                }
            }
            // The comparison only skips a redundant assignment; the event below is raised
            // regardless.
            private set
            {
                lock (ComStatusLocker)
                {
                    if (_ComStatus != value)
                        _ComStatus = value;
                }

                // Invoked after the lock is released, so handlers do not run while ComStatusLocker
                // is held; they may see the event several times for the same status.
                ConnectStatusChanged?.Invoke(this);
            }
        }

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

        public IdentMOKStatus IdentMOKStatus
        {
            get
            {
                lock (DataLocker)
                {
                    // Keeps only the low byte of the register; for example a raw value of 0x0305
                    // gives a status of 0x05.
                    return (IdentMOKStatus)(this.GetComObjectValue<int>(ComObjectType.IDENTMOKSTATUS) & 0x00FF);
                }
            }
        }

        public IdentMOKError IdentMOKError
        {
            get
            {
                lock (DataLocker)
                {
                    // Keeps the high byte in place without shifting it, so 0x0305 gives 0x0300;
                    // the error enum values must therefore lie in the high byte.
                    return (IdentMOKError)(this.GetComObjectValue<int>(ComObjectType.IDENTMOKSTATUS) & 0xFF00);
                }
            }
        }

        /// <summary>
        /// The backing field is always assigned, but events fire only when the value differs from
        /// CurrentState, and they fire while DataLocker is held, so handlers run inside that lock.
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
            private set
            {
                lock (DataLocker)
                {
                    _MovementStatus = value;
                    // Comparing with CurrentState rather than with the old field value keeps the
                    // reported state and the event sequence in step.
                    if (CurrentState.MovementStatus != value)
                    {
                        CurrentState.MovementStatus = value;
                        MovementStatusChanged?.Invoke(this);
                        // Sent after MovementStatusChanged, so StatusChanged handlers see the
                        // updated CurrentState.
                        SendStatusChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rule as MovementStatus: events fire only on change and inside
        /// DataLocker.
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
            private set
            {
                lock (DataLocker)
                {
                    _MovementMode = value;
                    if (CurrentState.MovementMode != value)
                    {
                        CurrentState.MovementMode = value;
                        MovementStatusChanged?.Invoke(this);
                        SendStatusChangedEvent();
                    }
                }
            }
        }

        public StatusWord ILMUStatus
        {
            get
            {
                lock (DataLocker)
                {
                    // Reads the cached status word register as an unsigned value and casts it to
                    // the StatusWord enum.
                    return (StatusWord)Get(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                }
            }
        }

        public uint SerialNumber
        {
            get
            {
                lock (DataLocker)
                {
                    // Returns the cached register value; the lock keeps the read consistent with
                    // other DataLocker users.
                    return Get(ComObjectType.SERIALNUMBER).GetValue<uint>(-1);
                }
            }
        }

        /// <summary>
        /// Queries the drive only when the cached ARSType is null or blank, so if the query leaves
        /// it blank, every access queries again. No lock is taken here; the two properties below
        /// follow the same pattern.
        /// </summary>
        public string ControllerType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Connection.ARSType))
                    Connection.GetARSType();

                return Connection.ARSType;
            }
        }

        public string ControllerHardware
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Connection.HWConfig))
                    Connection.GetHWConfig();

                return Connection.HWConfig;
            }
        }

        public string ControllerSoftwareVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Connection.ARSVersion))
                    Connection.GetSWVersion();

                return Connection.ARSVersion;
            }
        }

        /// <summary>
        /// Reading returns the locally stored name and does not read it back from the drive.
        /// </summary>
        public string Name
        {
            get
            {
                lock (DataLocker)
                {
                    return _Name;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _Name = value;
                    // Writes the new name to the drive while DataLocker is still held, so other
                    // DataLocker users wait until that write returns.
                    WriteILMUIdentification(value);
                }
            }
        }

        public BetriebsArt BetriebsArt
        {
            get
            {
                lock (DataLocker)
                {
                    // Casts the cached unsigned register value straight to the BetriebsArt enum,
                    // with no range check.
                    return (BetriebsArt)this.GetComObjectValue<uint>(ComObjectType.BETRIEBSART);
                }
            }
        }

        /// <summary>
        /// True only while ComStatus is CONNECTED; every other status counts as not connected.
        /// </summary>
        public bool IsConnected => this.ComStatus == ComStatus.CONNECTED;

        public bool HasError
        {
            get
            {
                lock (DataLocker)
                {
                    return _CurrentErrorCodes.Count > 0;
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so the lock covers only fetching the
        /// reference; a caller that changes the list also changes what HasError reports.
        /// </summary>
        public List<string> CurrentErrorCodes
        {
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

        public double AlwaysReadInterval
        {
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
        /// Uses bit 5 of the IOHCONTROLBITS2 register. Neither accessor takes a lock.
        /// </summary>
        public bool IsInputSimulated
        {
            get
            {
                return self.Science.Bit.IsSet(this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS2), 5);
            }
            set
            {
                // Read-modify-write on the cached value: only bit 5 changes and the other bits are
                // written back as cached, for example 0x01 becomes 0x21 when the flag is set.
                uint controlBits = this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS2);
                if (value)
                    controlBits = self.Science.Bit.Set(controlBits, 5);
                else
                    controlBits = self.Science.Bit.Unset(controlBits, 5);

                // Writes the whole control word, not just the changed bit.
                WriteComObject(ComObjectType.IOHCONTROLBITS2, controlBits);
            }
        }

        /// <summary>
        /// The event fires only when the percentage differs from the stored one, so setting the
        /// same value twice raises it once.
        /// </summary>
        public int PositionCachePercentage
        {
            get => _PositionCachePercentage;
            private set
            {
                if (value != _PositionCachePercentage)
                {
                    _PositionCachePercentage = value;
                    PositionCachePercentageChanged?.Invoke(this, _PositionCachePercentage);
                }
            }
        }

        public int RAMCachePercentage
        {
            get => _RAMCachePercentage;
            private set
            {
                if (value != _RAMCachePercentage)
                {
                    _RAMCachePercentage = value;
                    RAMCachePercentageChanged?.Invoke(this, _RAMCachePercentage);
                }
            }
        }

        public double AOUTSCALE0
        {
            get
            {
                lock (DataLocker)
                {
                    int scale = Get(ComObjectType.SCALEAOUT0).GetValue<int>(-1);
                    double range = Get(ComObjectType.AOUTRANGE).GetValue<double>(-1);
                    double resolution = Get(ComObjectType.AOUTRESOLUTION).GetValue<double>(-1);
                    double unitFactor = Get(ComObjectType.SCALEAOUT0).GetUnitFactor();
                    // Returns range times uint.MaxValue divided by scale times unit factor times
                    // resolution; for example range 10, resolution 1, unit factor 1 and scale
                    // 4294967295 give 10. The arithmetic is in double, so a scale of 0 yields
                    // infinity or NaN instead of throwing.
                    return range * uint.MaxValue / (scale * unitFactor * resolution);
                }
            }
            set
            {
                lock (DataLocker)
                {
                    // Passes the value to WriteComObject unchanged; any conversion is left to that
                    // method.
                    WriteComObject(ComObjectType.SCALEAOUT0, value);
                }
            }
        }

        /// <summary>
        /// Same calculation as AOUTSCALE0 but on SCALEAOUT1, sharing AOUTRANGE and AOUTRESOLUTION
        /// with channel 0.
        /// </summary>
        public double AOUTSCALE1
        {
            get
            {
                lock (DataLocker)
                {
                    int scale = Get(ComObjectType.SCALEAOUT1).GetValue<int>(-1);
                    double range = Get(ComObjectType.AOUTRANGE).GetValue<double>(-1);
                    double resolution = Get(ComObjectType.AOUTRESOLUTION).GetValue<double>(-1);
                    double unitFactor = Get(ComObjectType.SCALEAOUT1).GetUnitFactor();
                    return range * uint.MaxValue / (scale * unitFactor * resolution);
                }
            }
            set
            {
                lock (DataLocker)
                {
                    WriteComObject(ComObjectType.SCALEAOUT1, value);
                }
            }
        }

        /// <summary>
        /// Set once in the constructor from the USB connection's Active flag.
        /// </summary>
        public bool IsUSBIOCOMMissing { get; private set; }

        private LanguageModel SelectedLanguage { get; set; }

        internal double TotalFeedConstant
        {
            get => totalFeedConstant;
            set => totalFeedConstant = value;
        }

        internal double TorqueConstant
        {
            get => torqueConstant;
            set => torqueConstant = value;
        }

        internal double CANFeedConstant
        {
            get => canFeedConstant;
            set => canFeedConstant = value;
        }

        internal double ProfibusFeedConstant
        {
            get => profibusFeedConstant;
            set => profibusFeedConstant = value;
        }

        /// <summary>
        /// Initialisiert den ControllerCore mit diversen Vorlagen (z.B. Comobjects)
        /// </summary>
        public ControllerCore(ControllerCoreMode Mode = ControllerCoreMode.JustWatching_ReadOnly, LoggingMode Logging = LoggingMode.Debug | LoggingMode.Info | LoggingMode.Success | LoggingMode.Warn, bool LoadAll = false, string SetLanguage = "EN")
        {
            // The mode, logging flags and load-all flag are stored before anything else so later
            // setup steps can read them.
            this.ServiceMode = Mode;
            this.ServiceLoggingMode = Logging;
            this.ServiceLoadAllComObjects = LoadAll;

            // Logging aktiviert?
            PrepareConfigFilesAndStartLogging();

            // Initialisiere die Sprachen aus der App.json
            TranslationEngine.Initialize();
            // Six fixed language codes; the requested language is set only after this list exists.
            Languages = new List<LanguageModel>
            {
                new LanguageModel("de"),
                new LanguageModel("en"),
                new LanguageModel("fr"),
                new LanguageModel("es"),
                new LanguageModel("it"),
                new LanguageModel("pl"),
            };

            InitializeSelectedLanguage(SetLanguage);
            // The connection must exist before the next statement reads its USB state.
            this.Connection = new ParametrierConnection();
            this.Connection.OnLogMessage += (sender, e) => LogMessage?.Invoke(this, e);
            this.IsUSBIOCOMMissing = !this.Connection.USBConnection.Active;

            // Liest ProduktDaten aus neuer Json-Datei ein
            LoadProductDataFile();

            // Liest Individuelle Hardware aus neuer Json-Datei ein
            ReadCustomHardwareFiles();
            AddComObjects();                // Dieser Aufruf liest die Daten aus dem Objekt products.json ein
            LoadDefaultMinMaxValue();       // Unuschöne Methode, für die Daten, die keine PNU haben

            // Unuschöne Methode, alle bisher übrigen berechtigten MinMaxwerte händisch setzen
            
            Get(ComObjectType.CANANTRIEB)?.SetMinMax(1, 1000);
            // The null-conditional calls skip any com object that was not created, so a product
            // file without these registers does not throw here.
            Get(ComObjectType.CANABTRIEB)?.SetMinMax(1, 1000);
            // The three decimal settings are limited to -6 through 0.
            Get(ComObjectType.CANPOSDECIMALS)?.SetMinMax(-6, 0);
            Get(ComObjectType.CANSPEEDDECIMALS)?.SetMinMax(-6, 0);
            Get(ComObjectType.CANACCELDECIMALS)?.SetMinMax(-6, 0);

            // Unsschöne Methode, bei den Com-Objekten, die nicht mit einem Ident auskommen alle bisher unbekannten prüfen.
            // ComObjekte, welche einen MinMax Range Fehler besitzen wird der Defaultwert auf 100 gesetzt
            Get(ComObjectType.DREHZAHL)?.SetValue(100d, false);
            // The defaults are assigned with false as the second argument, unlike a plain write.
            Get(ComObjectType.DREHZAHLACCEL)?.SetValue(1000d, false);
            Get(ComObjectType.DREHMOMENT)?.SetValue(0.5, false);
            Get(ComObjectType.DREHZAHLGRENZE)?.SetValue(100d, false);
            Get(ComObjectType.MOTIONTYPE)?.SetValue(1u, false);

            // Created after all com objects exist, and its handlers are attached before the
            // background thread starts, so early script messages are not lost.
            this.ScriptEngine = new ScriptEngine.ScriptEngine(this);
            this.ScriptEngine.LogMessage += ScriptEngine_LogMessage;
            this.ScriptEngine.ScriptSignal += ScriptEngine_ScriptSignal;

            // Runs last, so the background thread starts only once registers, limits, defaults and
            // the script engine are ready.
            ReStartThread();
        }

        ~ControllerCore()
        {
            // The finalizer calls Dispose, so Dispose must tolerate being called both explicitly
            // and again from finalization.
            this.Dispose();
        }

        /// <summary>
        /// Bereitet die Konfigurationsdaten vor und startet das Logging
        /// </summary>
        private static void PrepareConfigFilesAndStartLogging()
        {
            // Logging is static and shared, so only the first ControllerCore instance initializes
            // it; later instances return here.
            if (Log.IsInitialized == true)
                return;

            Log.Initialize(false);
        }
    }
}
