namespace item.EvsaLin;

// Enums of the core: movement modes and status, measuring-run steps, the bits of the status word and
// the position controlwords, position merge and successor modes, homing methods and directions, and
// the codes of registers, drive commands, Profibus, XML categories, logging, SD card, tech modules
// and CAN units. Values follow how the code reads and writes them (bit tests, casts, register
// values); names the GUI spells differently are aliases.

/// <summary>
/// How a new position or waypoint is merged into the position table (bits 0-4 of the position controlword).
/// </summary>
public enum PositioningMode
{
    NoChange,
    PosAppend,
    PosReplace,
    PosIgnore,
    WPReplace,
    WPIgnore,
    WPEndAfterSet,
    WPAppendAfterWP,
    WPAppendAfterSet
}

public enum MovementMode
{
    NormalStop,
    NotAus,
    CalibrateMotor,
    MoveToWaypoint,
    MoveToPosition,
    CalibrateAngleEncoder,
    CalibrateMotorVoltage,
    CalibrateExtents,
    StartReferencingProcess,
    NoDriveReferencing,
    MoveBackwards,
    MoveForward,
    MoveTorqueBackwards,
    MoveTorqueForward,
    MoveRPMBackwards,
    MoveRPMForward,
    StartReversingProcess,
    JogBackwards,
    JogForward,
    NotDocumented
}

public enum MovementStatus
{
    IDLE,
    OFFLINE,
    NOSWITCH,
    ERROR,
    NOREFERENCE,
    NOENABLE,
    STARTED,
    NORMALEND,
    STOPPED,
    EXCEPTION
}

/// <summary>
/// Bits of the STATUSWORD register (bit 1 power stage, bit 11 homing active, bit 12 controller enabled,
/// bit 18 reference valid, as the core tests them by number).
/// </summary>
[Flags]
public enum StatusWord : uint
{
    Betriebsbereit      = 0x00000001,
    EndstufeAktiv       = 0x00000002,
    ReferenceFahrtAktiv = 0x00000800,
    Reglerfreigabe      = 0x00001000,
    IstPositionErreicht = 0x00010000,
    ReferenceIsValid    = 0x00040000
}

/// <summary>
/// Bits of the position controlword; bits 0-1 start mode, 2-4 waypoint mode (see SetPosition), bit 5
/// the last bit kept by a position reset (mask 0x3F).
/// </summary>
[Flags]
public enum PositionControlword : uint
{
    StartPositioningMode1 = 1u << 0,
    StartPositioningMode2 = 1u << 1,
    StartWPPositioningMode1 = 1u << 2,
    StartWPPositioningMode2 = 1u << 3,
    StartWPPositioningMode3 = 1u << 4,
    CantStopAfterSet = 1u << 5,
    PositioningType1 = 1u << 6,
    PositioningType2 = 1u << 7,
    TurnDirection1 = 1u << 8,
    TurnDirection2 = 1u << 9,
    SynchronizationFlyingSawOn = 1u << 10,
    AutoStopOn = 1u << 11,
    TargetSWEndswitch = 1u << 12,
    ReservedProfileSpeed = 1u << 13,
    IsBackwardMovementForbidden = 1u << 14,
    IsEndSwitchIgnored = 1u << 15,
    TargetPositionFIFO = 1u << 16,
    TargetPositionAIN0 = 1u << 17,
    TargetPositionReserved1 = 1u << 18,
    TargetPositionReserved2 = 1u << 19,
    Reserved1 = 1u << 20,
    Reserved2 = 1u << 21,
    Reserved3 = 1u << 22,
    CalculateJerkfreeOnStart = 1u << 23,
    IsStartingContinuously = 1u << 24,
    ClampToLimitSwitches = 1u << 25,
    DisablePositioningErrorCheck = 1u << 26,
    Reserved4 = 1u << 27,
    Reserved5 = 1u << 28,
    Reserved6 = 1u << 29,
    Reserved7 = 1u << 30,
    Reserved8 = 1u << 31
}

[Flags]
public enum PositionControlword2 : uint
{
}

public enum SuccessorMode
{
    None,
    Static,
    Dynamic
}

/// <summary>
/// Homing method number written to REFERENZMETHODE: 1/2/17/18 end switch, -1/-2/-17/-18 limit stop
/// (block), 7/11/23/27 reference switch (see GetReferenzMethode / GetReferenzFlags).
/// </summary>
public enum ReferenceMethod
{
    None = 0,
    NegativeEndSwitchWithZeroPulse = 1,
    PositiveEndSwitchWithZeroPulse = 2,
    NegativeEndSwitchWithoutZeroPulse = 17,
    PositiveEndSwitchWithoutZeroPulse = 18,
    NegativeLimitStopWithZeroPulse = -1,
    PositiveLimitStopWithZeroPulse = -2,
    NegativeLimitStopWithoutZeroPulse = -17,
    PositiveLimitStopWithoutZeroPulse = -18,
    PositiveReferenceSwitchWithZeroPulse = 7,
    NegativeReferenceSwitchWithZeroPulse = 11,
    PositiveReferenceSwitchWithoutZeroPulse = 23,
    NegativeReferenceSwitchWithoutZeroPulse = 27,

    // Spelling of the core
    EndSwitchPos = PositiveEndSwitchWithoutZeroPulse,
    EndSwitchZeroPulsePos = PositiveEndSwitchWithZeroPulse,
    LimitStopPos = PositiveLimitStopWithoutZeroPulse,
    LimitStopZeroPulsePos = PositiveLimitStopWithZeroPulse,
    RefSwitchPos = PositiveReferenceSwitchWithoutZeroPulse,
    RefSwitchZeroPulsePos = PositiveReferenceSwitchWithZeroPulse,

    // Spellings of the GUI (limit switch = end switch present, block = limit stop)
    PositiveLimitSwitch = PositiveEndSwitchWithoutZeroPulse,
    NegativeLimitSwitch = NegativeEndSwitchWithoutZeroPulse,
    PositiveLimitSwitchWithZeroPulse = PositiveEndSwitchWithZeroPulse,
    NegativeLimitSwitchWithZeroPulse = NegativeEndSwitchWithZeroPulse,
    CurrentLimitSwitchPositive = PositiveEndSwitchWithoutZeroPulse,
    CurrentLimitSwitchNegative = NegativeEndSwitchWithoutZeroPulse,
    CurrentLimitSwitchZeroPulsePositive = PositiveEndSwitchWithZeroPulse,
    CurrentLimitSwitchZeroPulseNegative = NegativeEndSwitchWithZeroPulse,
    PositiveEndSwitchWithoutHeader = PositiveEndSwitchWithoutZeroPulse,
    NegativeEndSwitchWithoutHeader = NegativeEndSwitchWithoutZeroPulse,
    PositiveEndSwitchWithHeader = PositiveEndSwitchWithZeroPulse,
    NegativeEndSwitchWithHeader = NegativeEndSwitchWithZeroPulse,
    PositiveBlock = PositiveLimitStopWithoutZeroPulse,
    NegativeBlock = NegativeLimitStopWithoutZeroPulse,
    PositiveBlockWithZeroPulse = PositiveLimitStopWithZeroPulse,
    NegativeBlockWithZeroPulse = NegativeLimitStopWithZeroPulse,
    PositivePositive = PositiveLimitStopWithoutZeroPulse,
    NegativeNegative = NegativeLimitStopWithoutZeroPulse,
    ZeroPulsePositive = PositiveLimitStopWithZeroPulse,
    ZeroPulseNegative = NegativeLimitStopWithZeroPulse,
    LimitSwitchPositiveNoPulse = PositiveLimitStopWithoutZeroPulse,
    LimitSwitchNegativeNoPulse = NegativeLimitStopWithoutZeroPulse,
    LimitSwitchPositiveWithPulse = PositiveLimitStopWithZeroPulse,
    LimitSwitchNegativeWithPulse = NegativeLimitStopWithZeroPulse,
    PositiveReferenceSwitchWithPulse = PositiveReferenceSwitchWithZeroPulse,
    NegativeReferenceSwitchWithPulse = NegativeReferenceSwitchWithZeroPulse,
    PositiveReferenceSwitchWithoutPulse = PositiveReferenceSwitchWithoutZeroPulse,
    NegativeReferenceSwitchWithoutPulse = NegativeReferenceSwitchWithoutZeroPulse
}

public enum ReferenceDirection
{
    CURRENTLY_SET,
    NO_MOVEMENT,
    POSITIVE,
    NEGATIVE
}

/// <summary>
/// Value of REGLERFREIGABESELECTOR; 17 enables by software alone.
/// </summary>
public enum ReglerFreigabeSelector
{
    NoNeedForClearance = 0,
    OnlyPC = 17
}

public enum RegisterType
{
    None,
    Controller,
    CAN,
    Profibus
}

/// <summary>
/// Receive0-3 and Send0-3 are the telegram pointer values (Send minus 4); the selector offers values below 9.
/// </summary>
public enum ProfiBusTelegramType
{
    Receive0,
    Receive1,
    Receive2,
    Receive3,
    Send0,
    Send1,
    Send2,
    Send3,
    Unknown,
    Standard,
    SpeedControlPVIC
}

/// <summary>
/// PNU numbers as in the PNU list (ControllerCore.PNUList).
/// </summary>
public enum ProfiBusPNU
{
    NODEADDRESS = 918,
    BAUDRATE = 963,
    DEVICEID = 964,
    CONTROLWORD1 = 967,
    STATUSWORD1 = 968,
    SAVEDATA = 971,
    POSITIONSET = 1000,
    POSITIONDATA = 1001,
    STARTSET = 1002,
    POSITIONINGPROFILE = 1003,
    OVERRIDEFACTOR = 1004,
    SWPOSITIONLIMITS = 1005,
    ROTARYAXIS = 1006,
    TARGETVELOCITY = 1010,
    VELOCITYCONTROLACCEL = 1011,
    JOGGING = 1040,
    JOGGINGPOSITIVE = 1041,
    JOGGINGNEGATIVE = 1042,
    HOMINGMETHOD = 1050,
    HOMEOFFSET = 1051,
    THREADSPEED = 1060,
    ACTUALPOSITION = 1100,
    ACTUALVELOCITY = 1101,
    ACTUALCURRENT = 1102,
    SAMPLEPOSITIONS = 1110,
    DIGITALINPUT = 1141,
    POSITIONINGPARAMETERS = 1270,
    POSITIONWINDOW = 1271,
    FOLLOWINGERROR = 1272,
    POSITIONINGERROR = 1273,
    OPERATINGMODE = 1500,
    CAMCONTROL = 1510,
    LASTERROR = 1600,
    PKWACCESS = 2000,
    PLACEHOLDER = 2010,
    NULL = 2011,
    ControlStatusWord = CONTROLWORD1
}

/// <summary>
/// Slot number within a telegram.
/// </summary>
public enum ProfiBusDataSlot
{
}

public enum XMLCategory
{
    NOCATEGORY,
    DEVICEPARAMETERS,
    IOCONFIGURATION,
    PROFIBUS,
    APPLICATIONPARAMETERS,
    POSITIONING,
    CANOPEN,
    SAFETYPARAMETERS,
    CONTROLLERPARAMETERS,
    MOTORIDENT,
    RAMPPARAMETERS,
    COMMPARAMETERS,
    SIGNALS,
    REFERENCE,
    ERRORMANAGEMENT
}

[Flags]
public enum LoggingMode
{
    Debug = 1,
    Info = 2,
    Success = 4,
    Warn = 8
}

public enum MessfahrtStep
{
    None,
    RequestedStart,
    Preparation,
    StartRefPass,
    WaitForRefCompletion,
    StartReturnToNegativeLimit,
    WaitForNegativeLimitAndCleanup
}

/// <summary>
/// Value of TYPTECHMODUL1/2; the name is matched against the module names of the product list.
/// </summary>
public enum TechModuleType : uint
{
    None = 0,
    PROFIBUS = 0x200,
    ETHERCAT = 0x240,
    PROFINET = 0x260
}

public enum SDCardCommand
{
    SAVE_TO_SD = 1,
    LOAD_FROM_SD = 2
}

/// <summary>
/// Commands written to REGLERFREIGABE.
/// </summary>
public enum PositioningModeCode : uint
{
    SetRegFreigabe = 1,
    DeactivateFreigabe = 2
}

/// <summary>
/// CANSPEEDUNITS codes (time base of the speed unit).
/// </summary>
public enum AppCanSpeedUnit : byte
{
    DIVRPM = 0
}

/// <summary>
/// CANACCELUNITS codes (time base of the acceleration unit).
/// </summary>
public enum AppCanAccUnit : byte
{
    DIVRPMS = 0,
    DIVRPMMIN = 2
}
