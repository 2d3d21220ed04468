using System;

namespace item.ControllerCore
{



    #region Enums





    public enum IlmuCmd
    {
        /// <summary>
        /// Reboot des Controllers
        /// </summary>
        DeviceReset,

        /// <summary>
        /// Parameter im Nichtflüchtigen Speicher speichern
        /// </summary>
        SaveData,

        /// <summary>
        /// Controller auf Werkseinstellungen zurückstellen
        /// </summary>
        DeviceSetFactoryValuesAndReset,

        /// <summary>
        /// Alle parameter in den RAM schreiben vom PQ
        /// </summary>
        SendAllValuesToController,

        /// <summary>
        /// Alle parameter vom Controller in das PQ lesen
        /// </summary>
        ReadAllValuesFromController,

        /// <summary>
        /// Wiederherstellen des Quell-Objekts, Datenrückspielung der Objekte im RAM auf die RAM/ROM-Adressen
        ///  die dem ursprünglichen Objekt gehört, danach Trennung
        /// </summary>
        RestoreTempObjectsAndDisconnect,

        /// <summary>
        /// Controller auf Werkseinstellungen zurückstellen
        /// </summary>
        DeviceSetFactoryValuesWithoutCommParas,

        /// <summary>
        /// Controller aktivieren
        /// </summary>
        EnableController,

        /// <summary>
        /// Controller deaktivieren
        /// </summary>
        DisableController,

        /// <summary>
        /// Controllerdaten von SD-Karte in den Controller übertragen.
        /// </summary>
        ReadFromSD,

        /// <summary>
        /// Controllerdaten vom Controller auf SD-Karte kopieren
        /// </summary>
        SaveToSD

    }

    public enum LimitSwitchType
    {
        /// <summary>
        /// Schließer
        /// </summary>
        Closer = 0,
        /// <summary>
        /// Öffner
        /// </summary>
        Opener = 1,
        /// <summary>
        /// kein Sensor definiert, für beide Typen kein Fehlercode generieren
        /// </summary>
        None = -1
    }

    [Flags]
    public enum EncoderStatus
    {

        // Parameter für alle Encodertypen
        VALID = 0x00000001,
        Bit1 = 0x00000002,
        Bit2 = 0x00000004,
        Bit3 = 0x00000008,
        Bit4 = 0x00000010,
        Bit5 = 0x00000020,
        Bit6 = 0x00000040,
        Bit7 = 0x00000080,
        Bit8 = 0x00000100,
        Bit9 = 0x00000200,
        Bit10 = 0x00000400,
        Bit11 = 0x00000800,
        Bit12 = 0x00001000,
        Bit13 = 0x00002000,
        Bit14 = 0x00004000,
        Bit15 = 0x00008000,
        SOME_ERROR = 0x00010000,
        SOME_WARNING = 0x00020000,
        SERIAL_ERRORS = 0x00040000,
        ENCODER_NOT_SUPPORTED = 0x00080000,
        NOT_ALL_PARAMETERS_SAVED = 0x00100000,
        NO_VALID_CHECKSUM = 0x00200000,
        PARAMETERS_INCONSISTENT = 0x00400000,
        EEPROM_NOT_WRITABLE = 0x00800000,
        EEPROM_TOO_SMALL = 0x01000000,
        INTERNAL_ERROR = 0x02000000,
        PARAMETERS_UNKNOWN_VERSION = 0x04000000,
        RUNTIME_ENCODER_ERROR = 0x08000000,
        NO_PARAMETERS_FOUND = 0x10000000,
        OLD_PARAMETERS_FOUND = 0x20000000,
        ALIEN_PARAMETERS_FOUND = 0x40000000,
        Bit31 = unchecked((int)0x80000000)
    }

    [Flags]
    public enum IdentMOKStatus
    {
        /// <summary>
        /// 0 - idle, no error
        /// </summary>
        IdleNoError = 0,
        /// <summary>
        /// 1 - Ident runs
        /// </summary>
        IdentRunning = 1,
        /// <summary>
        /// 2 - Ident has completed successfully
        /// </summary>
        IdentSuccess = 2,
        /// <summary>
        /// 4 - MOK was started because of a 0x11 0x05 0x01 command (run later)
        /// </summary>
        MOKStartedWith0x11 = 4,
        /// <summary>
        /// 8 - MOK was started because of a 0x12 0x05 0x01 command (run immediately)
        /// </summary>
        MOKStartedWith0x12 = 8,
        /// <summary>
        /// 16 - MOK runs
        /// </summary>
        MOKRunning = 0x10,
        /// <summary>
        /// 32 - SpeedGovernor Optimizer runs
        /// </summary>
        SpeedGovernorOptimizerRunning = 0x20
    }

    public enum IdentMOKError
    {
        NoError = 0,
        /// <summary>
        /// 1 - user canceled
        /// </summary>
        UserCanceled = 0x100,
        /// <summary>
        /// 2 - servo error (no axis found)
        /// </summary>
        ServoError = 0x200,
        /// <summary>
        /// 3 - lock bits set
        /// </summary>
        LockBitsSet = 0x300,
        /// <summary>
        /// 4 - master slave mode not supported
        /// </summary>
        MasterSlaveNotSupported = 0x400,
        /// <summary>
        /// 5 - dual encoder not supported
        /// </summary>
        DualEncoderNotSupported = 0x500,
        Reserved = 0x600,
        /// <summary>
        /// 7 - error in MOT_ID measurement
        /// </summary>
        MOTID_IError = 0x700,
        /// <summary>
        /// 8 - Power not enabled
        /// </summary>
        PowerNotEnabled = 0x800,
        /// <summary>
        /// 9 - Axis movement timeout
        /// </summary>
        AxisMoveTimeout = 0x900,
        /// <summary>
        /// 10 - error in MOT_ID measurement
        /// </summary>
        MOTID_WError = 0xA00,
        /// <summary>
        /// 11 - speed is dropping suddenly
        /// </summary>
        SuddenDrop = 0xB00,
        /// <summary>
        /// 12 - moving in wrong direction
        /// </summary>
        WrongMoveDirection = 0xC00,
        /// <summary>
        /// 13 - no start move possible in both directions
        /// </summary>
        AxisBlockedBoth = 0xD00,
        /// <summary>
        /// 14 - no start move possible in pos. dir
        /// </summary>
        AxisBlockedPos = 0xE00,
        /// <summary>
        /// 15 - no start move possible in neg. dir
        /// </summary>
        AxisBlockedNeg = 0xF00,
        /// <summary>
        /// 16 - unexpected drive status
        /// </summary>
        InternalSequenceError = 0x1000,
        /// <summary>
        /// 17 - servo drive not in standstill
        /// </summary>
        NoServoStandstill = 0x1100,
        /// <summary>
        /// 18 - Error setting drive control type
        /// </summary>
        NoDriveControl = 0x1200,
        /// <summary>
        /// 19 - no dirac data captured
        /// </summary>
        DiracNoData = 0x1300,
        /// <summary>
        /// 20 - dirac data format is wrong
        /// </summary>
        DiracCorruptPos = 0x1400,
        DiracCorruptNeg = 0x1500,
        /// <summary>
        /// 22 - dirac data too big
        /// </summary>
        DiracAreaTooBigPos = 0x1600,
        DiracAreaTooBigNeg = 0x1700,
        /// <summary>
        /// 24 - the drive is instable
        /// </summary>
        DiracDriveUnstablePos = 0x1800,
        DiracDriveUnstableNeg = 0x1900,
        /// <summary>
        /// 32 - no valid coalculation possible
        /// </summary>
        NoBetterParaFound = 0x2000,
        /// <summary>
        /// 33 - no element intersection of curve A and B
        /// </summary>
        NoIntersection = 0x2100,
        /// <summary>
        /// 34 - more than 2 intersections of A and B
        /// </summary>
        TooManyIntersections = 0x2200,
        /// <summary>
        /// 35 - overshoot too big
        /// </summary>
        OvershootTooBig = 0x2300,
        /// <summary>
        /// 36 - speed governor level is higher than 24%
        /// </summary>
        RPMTooHigh = 0x2400,
        /// <summary>
        /// 37 - rise time too small
        /// </summary>
        RiseTimeTooSmall = 0x2500,
        /// <summary>
        /// 38 - rise time too big
        /// </summary>
        RiseTimeTooBig = 0x2600,
        /// <summary>
        /// 39 - settling time too big
        /// </summary>
        SettlingTimeTooBig = 0x2700,
        /// <summary>
        /// 40 - to many MOKDIRAC calls
        /// </summary>
        GainTooManyRetries = 0x2800,
        /// <summary>
        /// 41
        /// </summary>
        TimeTooManyRetries = 0x2900,
        /// <summary>
        /// 42 UZK ist in den Controller geladen, aber es wurde kein Antrieb detektiert
        /// </summary>
        NoAxisFound = 0x2A00,
        /// <summary>
        /// 48 - MOKDIRAC removed UDK module 
        /// </summary>
        UZKWasUnloaded = 0x3000,
        /// <summary>
        /// 49 - MOKDIRAC removed power enable (temporary)
        /// </summary>
        PowerWasDisabled = 0x3100,
        /// <summary>
        /// 50 - MOKDIRAC removed controller enable
        /// </summary>
        ControlWasDisabled = 0x3200,
        /// <summary>
        /// 64 - init not possible, UZK not loaded
        /// </summary>
        InitUZKNotLoaded = 0x4000,
        /// <summary>
        /// 65 - init not possible, Din4 not set
        /// </summary>
        InitDin4NotSet = 0x4100,
        /// <summary>
        /// 66 - init not possible, Din5 not set
        /// </summary>
        InitDin5NotSet = 0x4200
    }

    /// <summary>
    /// Das FSMTYPE gibt an, welche Art von Module im Profibustelegramm erkannt wurde
    /// </summary>
    public enum FsmType
    {
        None = 0,
        STO = 18448,    //STO_S_720 = 0x4810
        MOV = 18480,    //MOV_S_720 = 0x4830
        FBA = 18687,     //FBA_3 = 0x48FF

    }

    /// <summary>
    /// Die FSM Statusworte zeigen an, wie der Zustand des Safety Moduls ist (Hardware-Safety-Module/FSM_Modul_Typen_und_Anschluesse.pdf)
    /// </summary>
    [Flags]
    public enum FsmStatusWord
    {
        None = 0,
        StateMachine1               = 0x0001,
        StateMachine2               = 0x0002,
        StateMachine3               = 0x0004,
        StateMachine4               = 0x0008,
        Bit4                        = 0x0010,
        Bit5                        = 0x0020,
        Bit6                        = 0x0040,
        Bit7                        = 0x0080,
        Bit8                        = 0x0100,
        Bit9                        = 0x0200,
        Warning                     = 0x0400,
        GeneralError                = 0x0800,
        SafetyReached               = 0x1000,
        SafetyRequested             = 0x2000,
        ServiceMode                 = 0x4000,
        NormalMode                  = 0x8000
    }

    public enum ErrorAction : int
    {
        NoAction = 0x00,
        BufferEntry = 0x01,
        Warning = 0x04,
        DisableController = 0x10,
        StopMaximalCurrent = 0x40,
        DisablePowerStage = 0x80
    }
    #endregion

    public enum FsmControl
    {
        None        = 0x00,
        SAVE_MODULE = 0x01,
        CYCLE_DIP_READ = 0x02,
        ALWAYS_READ_DIP = 0x04
    }

}
