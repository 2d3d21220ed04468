/*
 * Builds the page models once and hands them out through plain getters. CreateModels fills each
 * model with wrappers from WrapInt, WrapUInt, WrapDouble, WrapString, WrapIntArray, WrapUIntArray
 * and WrapDoubleArray, keyed by ComObjectType values. It also passes service-level values such as
 * _productData, _connectionStatus, _movement and _movementStatus to many models. Several keys, for
 * example REFERENZMETHODE, POSACTUAL and USABLEDISTANCE, are wrapped again for each model that
 * shows them, so changing a key means changing every place it appears. CreateModels has to run
 * before the getters return anything useful, and inside it _motorConfiguration must be built
 * before the reference and test drive models, which read its IsDirectionInverted.
 */
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Models.CommandLine;
using item.FenriVo.Models.Dashboard;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Models.Parameters.Interop;
using item.FenriVo.Models.Parameters.IO;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Models.Parameters.Safety;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Models.SidebarItems;
using static item.EvsaLin.ComObjectType;

namespace item.FenriVo.Interop;

/// <summary>
/// The models the pages show: each made once at start-up, each property bound to the wrapper of
/// its controller object (or to a value the service keeps).
/// </summary>
public partial class ServiceInterface
{
    /// <summary>
    /// The special position slots (256..267) behind the position-table arrays of the test and reference drives.
    /// </summary>
    private static readonly int[] SpecialPositions = Enumerable.Range(256, 12).ToArray();

    /// <summary>
    /// The error numbers behind the error-action arrays.
    /// </summary>
    private static readonly int[] ErrorNumbers = Enumerable.Range(0, 96).ToArray();

    // Component numbers chosen but not yet applied (shared by the component selection and the basic configuration).
    private readonly IntData _selectedLinearUnit = new();
    /// <summary>
    /// Like _selectedLinearUnit, CreateModels assigns this field to the matching Selected property
    /// of both _basicConfiguration and _componentSelection.
    /// </summary>
    private readonly IntData _selectedGearBox = new();
    private readonly IntData _selectedMotor = new();
    /// <summary>
    /// None of the four selection fields is tied to a controller key; they hold only what is stored
    /// into them.
    /// </summary>
    private readonly IntData _selectedLimitSwitch = new();

    /// <summary>
    /// Each model field keeps its default until CreateModels assigns it, and the getters below
    /// return the field as it stands, so a getter called before CreateModels gets that default.
    /// </summary>
    private StatusModel _statusModel;
    private DriveConfiguration _driveConfiguration;
    private Models.BasicConfiguration _basicConfiguration;
    private ComponentSelection _componentSelection;
    private DashboardWizard _dashboardWizard;
    private Models.FileWizard.FileWizard _fileWizard;
    private Models.FileWizard.SystemReport _systemReport;
    private Connection _connection;
    private ControllerEnableSettings _controllerEnableSettings;
    private DrivePrerequisites _drivePrerequisites;
    private FinalizeWizard _finalizeWizard;
    private InitializationWizard _initializationWizard;
    private LimitSwitchConfiguration _limitSwitchConfiguration;
    /// <summary>
    /// Besides its own bindings, this model supplies the IsDirectionInverted value that
    /// CreateModels passes on to _referenceDrive and _testDrive.
    /// </summary>
    private MotorConfiguration _motorConfiguration;
    private NullPointSelection _nullPointSelection;
    private ReferenceDriveSettings _referenceDriveSettings;
    private Models.InitialOperationNew.RegulatorCalibration _regulatorCalibration;
    private DigitalInput _digitalInput;
    private DigitalOutput _digitalOutput;
    private AnalogInput _analogInput;
    private AnalogOutput _analogOutput;
    private CANOpen _canOpen;
    private Ethernet _ethernet;
    private Profibus _profibus;
    private AngleTransmitter _angleTransmitter;
    private BrakingResistance _brakingResistance;
    /// <summary>
    /// Bound to no controller key; CreateModels gives it only an empty Objects list.
    /// </summary>
    private CommandLine _commandLine;
    private MotorBrake _motorBrake;
    private Platform _platform;
    private PowerFactorControl _powerFactorControl;
    private Regulator _regulator;
    private RegulatorUnlock _regulatorUnlock;
    private ErrorManagement _errorManagement;
    private SafetyModule _safetyModule;
    private SafetyMonitoring _safetyMonitoring;
    private SafetyParameters _safetyParameters;
    private Models.Positioning.ReferenceDrive _referenceDrive;
    private TestDrive _testDrive;
    private CourseProgram _courseProgram;
    private Oscilloscope _oscilloscope;
    private IOMonitor _ioMonitor;
    private AnalogMonitor _analogMonitor;
    private ActualValues _actualValues;

    /// <summary>
    /// Each getter returns the stored field without rebuilding it, so repeated calls give whatever
    /// CreateModels last assigned.
    /// </summary>
    public StatusModel GetStatusModel() => _statusModel;
    public DriveConfiguration GetDriveConfiguration() => _driveConfiguration;
    public Models.BasicConfiguration GetBasicConfiguration() => _basicConfiguration;
    public ComponentSelection GetComponentSelectionModel() => _componentSelection;
    public DashboardWizard GetDashboardWizard() => _dashboardWizard;
    public Models.FileWizard.FileWizard GetFileWizard() => _fileWizard;
    public Models.FileWizard.SystemReport GetSystemReport() => _systemReport;
    public Connection GetConnectionNew() => _connection;
    public ControllerEnableSettings GetControllerEnableSettings() => _controllerEnableSettings;
    public DrivePrerequisites GetDrivePrerequisites() => _drivePrerequisites;
    public FinalizeWizard GetFinalizeNew() => _finalizeWizard;
    public InitializationWizard GetInitializationWizardNew() => _initializationWizard;
    public LimitSwitchConfiguration GetLimitSwitchConfiguration() => _limitSwitchConfiguration;
    public MotorConfiguration GetMotorConfiguration() => _motorConfiguration;
    public NullPointSelection GetNullPointSelection() => _nullPointSelection;
    public ReferenceDriveSettings GetReferenceDriveSettings() => _referenceDriveSettings;
    public Models.InitialOperationNew.RegulatorCalibration GetRegulatorCalibrationNew() => _regulatorCalibration;
    public DigitalInput GetDigitalInput() => _digitalInput;
    public DigitalOutput GetDigitalOutput() => _digitalOutput;
    public AnalogInput GetAnalogInput() => _analogInput;
    public AnalogOutput GetAnalogOutput() => _analogOutput;
    public CANOpen GetCANOpen() => _canOpen;
    public Ethernet GetEthernet() => _ethernet;
    public Profibus GetProfibus() => _profibus;
    public AngleTransmitter GetAngleTransmitter() => _angleTransmitter;
    public BrakingResistance GetBrakingResistance() => _brakingResistance;
    public CommandLine GetCommandLine() => _commandLine;
    public MotorBrake GetMotorBrake() => _motorBrake;
    public Platform GetPlatform() => _platform;
    public PowerFactorControl GetPowerFactorControl() => _powerFactorControl;
    public Regulator GetRegulator() => _regulator;
    public RegulatorUnlock GetRegulatorUnlock() => _regulatorUnlock;
    public ErrorManagement GetErrorManagement() => _errorManagement;
    public SafetyModule GetSafetyModule() => _safetyModule;
    public SafetyMonitoring GetSafetyMonitoring() => _safetyMonitoring;
    public SafetyParameters GetSafetyParameters() => _safetyParameters;
    public Models.Positioning.ReferenceDrive GetReferenceDrive() => _referenceDrive;
    public TestDrive GetTestDrive() => _testDrive;
    public CourseProgram GetCourseProgram() => _courseProgram;
    public Oscilloscope GetOscilloscope() => _oscilloscope;
    public IOMonitor GetIOMonitor() => _ioMonitor;
    public AnalogMonitor GetAnalogMonitor() => _analogMonitor;
    public ActualValues GetActualValues() => _actualValues;

    /// <summary>
    /// Assigns every model field in one pass. Order matters only where one model reads another:
    /// _motorConfiguration is built before _referenceDrive and _testDrive, because both
    /// initializers read _motorConfiguration.IsDirectionInverted. Moving either of them above it
    /// would make them read the field before it is assigned.
    /// </summary>
    private void CreateModels()
    {
        // Combines the shared _productData, _movement, _movementStatus, _connectionStatus and
        // _hasValidData with status and configuration words. ClearanceTypeSelector reads
        // REGLERFREIGABESELECTOR, the same key that ControllerEnableSettings, RegulatorUnlock and
        // IOMonitor wrap as UnlockSelector.
        _statusModel = new StatusModel
        {
            ProductData = _productData, StatusWord = WrapUInt(STATUSWORD), DigitalInputs = WrapUInt(DIGITALINPUTS),
            ConfigWord224 = WrapUInt(CONFIGWORD224), OperationMode = WrapUInt(BETRIEBSART),
            ControllerLockStatus = WrapUInt(CONTROLLERLOCKSTATUS),
            MovementStatus = _movementStatus, Movement = _movement, ConnectionStatus = _connectionStatus,
            ClearanceTypeSelector = WrapUInt(REGLERFREIGABESELECTOR), HasValidData = _hasValidData
        };
        // SECURITYDISTANCE, USABLEDISTANCE and OFFSETREFPOSH are wrapped again by FinalizeWizard,
        // NullPointSelection and ReferenceDrive, and TOTALDISTANCE again by ReferenceDrive.
        // PRODNOLIMITSWITCH is also bound as CurrentLimitSwitch in FinalizeWizard,
        // LimitSwitchConfiguration, NullPointSelection and ReferenceDriveSettings.
        _driveConfiguration = new DriveConfiguration
        {
            SecurityDistance = WrapDouble(SECURITYDISTANCE), TotalDistance = WrapDouble(TOTALDISTANCE),
            UsableDistance = WrapDouble(USABLEDISTANCE),
            OffsetPosition = WrapDouble(OFFSETREFPOSH), ReferenceMethod = WrapInt(REFERENZMETHODE),
            CurrentLimitSwitch = WrapInt(PRODNOLIMITSWITCH)
        };
        // MaximumSpeedSystem reads DREHZAHLGRENZEPOSITIV, the same key as Regulator.MaximumSpeed,
        // SafetyParameters.DriveLimitPositive and TestDrive.MaximumSpeed. The four Selected values
        // come from the fields above rather than from controller keys.
        _basicConfiguration = new Models.BasicConfiguration
        {
            CurrentProductData = _productData, MaximumSpeedSystem = WrapDouble(DREHZAHLGRENZEPOSITIV),
            ControlBits = WrapUInt(IOHCONTROLBITS),
            SelectedLinearUnit = _selectedLinearUnit, SelectedGearBox = _selectedGearBox, SelectedMotor = _selectedMotor,
            SelectedLimitSwitch = _selectedLimitSwitch
        };
        // ProductData and CurrentProductData are both set from _productData. ProdnosNotSaved
        // starts as a fresh BoolData with no controller key, and FsmType and AxisApplicationType
        // reuse keys that DrivePrerequisites and MotorConfiguration also wrap.
        _componentSelection = new ComponentSelection
        {
            ProductData = _productData, CurrentProductData = _productData,
            SelectedLinearUnit = _selectedLinearUnit, SelectedGearBox = _selectedGearBox, SelectedMotor = _selectedMotor,
            SelectedLimitSwitch = _selectedLimitSwitch, TechModule = WrapUInt(TYPTECHMODUL1), FsmType = WrapInt(FSMTYP),
            AxisApplicationType = WrapInt(AXISAPPLICATIONTYPE), ProdnosNotSaved = new BoolData()
        };
        // Holds only the INBETRIEBNAHMESTATUS word, which InitializationWizard wraps as well, plus
        // the shared connection status.
        _dashboardWizard = new DashboardWizard { InitializationState = WrapUInt(INBETRIEBNAHMESTATUS), ConnectionStatus = _connectionStatus };
        // Gets the same two inputs that StatusModel receives as HasValidData and StatusWord.
        _fileWizard = new Models.FileWizard.FileWizard { HasValidData = _hasValidData, StatusWord = WrapUInt(STATUSWORD) };
        // Firmware version, revision, sub-revision and serial number, each wrapped as an unsigned
        // value.
        _systemReport = new Models.FileWizard.SystemReport
        {
            FirmwareVersion = WrapUInt(FWVERSION), FirmwareRevision = WrapUInt(FWREVISION), FirmwareSubRevision = WrapUInt(FWSUBREVISION),
            SerialNumber = WrapUInt(SERIALNUMBER)
        };
        // Bound to no controller key, only to the service's _connectionStatus and
        // _connectionDevice.
        _connection = new Connection { ConnectionStatus = _connectionStatus, ConnectionDevice = _connectionDevice };
        // Built with the same two bindings as RegulatorUnlock further down.
        _controllerEnableSettings = new ControllerEnableSettings { ProductData = _productData, UnlockSelector = WrapUInt(REGLERFREIGABESELECTOR) };
        // Combines drive status words with FSMSTATUS, FSMINPUTS and FSMTYP, which SafetyModule
        // also wraps as Status, Inputs and Type.
        _drivePrerequisites = new DrivePrerequisites
        {
            ProductData = _productData, StatusWord = WrapUInt(STATUSWORD), ControllerLockStatus = WrapUInt(CONTROLLERLOCKSTATUS),
            DigitalInputs = WrapUInt(DIGITALINPUTS), FsmStatus = WrapUInt(FSMSTATUS), FsmInputs = WrapInt(FSMINPUTS),
            FsmType = WrapInt(FSMTYP)
        };
        // Carries all six bindings of NullPointSelection: reference method, limit switch, offset,
        // actual position, security distance and usable distance. On top of those it adds the
        // connection status, tech module, FSM type and the REFERENZFLAGS trigger.
        _finalizeWizard = new FinalizeWizard
        {
            ConnectionStatus = _connectionStatus, ReferenceMethod = WrapInt(REFERENZMETHODE), TechModule = WrapUInt(TYPTECHMODUL1),
            FsmType = WrapInt(FSMTYP), ReferenceTrigger = WrapInt(REFERENZFLAGS), CurrentLimitSwitch = WrapInt(PRODNOLIMITSWITCH),
            OffsetPosition = WrapDouble(OFFSETREFPOSH), ActualPosition = WrapDouble(POSACTUAL),
            SecurityDistance = WrapDouble(SECURITYDISTANCE),
            UsableDistance = WrapDouble(USABLEDISTANCE)
        };
        // Two state words, INBETRIEBNAHMESTATUS and INBETRIEBNAHMESTATUSITEM, both read as
        // unsigned.
        _initializationWizard = new InitializationWizard
        {
            InitializationState = WrapUInt(INBETRIEBNAHMESTATUS), MetronixInitializationState = WrapUInt(INBETRIEBNAHMESTATUSITEM)
        };
        // ErrorHandling is built with the same arguments as ErrorManagement.ImportantErrors:
        // ERRORACTIONINDEX, ERRORACTION and ErrorNumbers. It therefore spans the 96 error numbers
        // from 0 to 95.
        _limitSwitchConfiguration = new LimitSwitchConfiguration
        {
            ConnectionStatus = _connectionStatus, CurrentLimitSwitch = WrapInt(PRODNOLIMITSWITCH), DigitalInputs = WrapUInt(DIGITALINPUTS),
            ControlBits = WrapUInt(IOHCONTROLBITS), StatusWord = WrapUInt(STATUSWORD),
            ErrorHandling = WrapIntArray(ERRORACTIONINDEX, ERRORACTION, ErrorNumbers)
        };
        // IsDirectionInverted is a fresh BoolData with no controller key, and ReferenceDrive and
        // TestDrive are later given this property's value. PossibleTransmissionPositions reads
        // AXISTYPE, while TransmissionPosition reads TRANSMISSIONPOSITION.
        _motorConfiguration = new MotorConfiguration
        {
            PossibleTransmissionPositions = WrapInt(AXISTYPE), TransmissionPosition = WrapInt(TRANSMISSIONPOSITION),
            AxisApplicationType = WrapInt(AXISAPPLICATIONTYPE), IsDirectionInverted = new BoolData()
        };
        // ActualPosition reads POSACTUAL, the key that ReferenceDrive, TestDrive, CourseProgram,
        // Oscilloscope and ActualValues bind as CurrentPosition.
        _nullPointSelection = new NullPointSelection
        {
            ReferenceMethod = WrapInt(REFERENZMETHODE), CurrentLimitSwitch = WrapInt(PRODNOLIMITSWITCH),
            OffsetPosition = WrapDouble(OFFSETREFPOSH),
            ActualPosition = WrapDouble(POSACTUAL), SecurityDistance = WrapDouble(SECURITYDISTANCE),
            UsableDistance = WrapDouble(USABLEDISTANCE)
        };
        // IOPinUsed reads IOPINSUSED. ConfigWord224 uses the same key that StatusModel,
        // ReferenceDrive and CourseProgram wrap.
        _referenceDriveSettings = new ReferenceDriveSettings
        {
            ProductData = _productData, ReferenceTrigger = WrapInt(REFERENZFLAGS), ReferenceMethod = WrapInt(REFERENZMETHODE),
            CurrentLimitSwitch = WrapInt(PRODNOLIMITSWITCH), ConfigWord224 = WrapUInt(CONFIGWORD224), IOPinUsed = WrapInt(IOPINSUSED)
        };
        // Only three bindings: the usable distance, the shared _movementStatus and IDENTMOKSTATUS
        // read as an int.
        _regulatorCalibration = new Models.InitialOperationNew.RegulatorCalibration
        {
            UsableDistance = WrapDouble(USABLEDISTANCE), MovementStatus = _movementStatus, IdentMOKStatus = WrapInt(IDENTMOKSTATUS)
        };
        // One int wrapper for each of 14 DIGIN keys, plus the DIGITALINPUTS word. IOMonitor wraps
        // the same 14 keys, naming DIGINSTARTPOS Positioning instead of StartPositioning, so a key
        // change here needs the same change there.
        _digitalInput = new DigitalInput
        {
            ProductData = _productData, DigitalInputs = WrapUInt(DIGITALINPUTS), Start = WrapInt(DIGINSTART), Stop = WrapInt(DIGINSTOP),
            StartStop = WrapInt(DIGINSTARTSTOP), Next1 = WrapInt(DIGINNEXT1), Next2 = WrapInt(DIGINNEXT2), Home = WrapInt(DIGINHOME),
            ReferenceSwitch = WrapInt(DIGINREFSWITCH), ReferenceStart = WrapInt(DIGINREFSTART), StartPositioning = WrapInt(DIGINSTARTPOS),
            DigitalSample = WrapInt(DIGINSAMPLE), DigitalHalt = WrapInt(DIGINDIGITALHALT), Forward = WrapInt(DIGINTIPPVOR),
            Backward = WrapInt(DIGINTIPPZURUECK), OperationSettingMode = WrapInt(DIGINEINRICHTEN)
        };
        // DIGITALOUTFUNCTIONS is also wrapped by IOMonitor as DigitalOutputUsage.
        _digitalOutput = new DigitalOutput { ProductData = _productData, DigitalOutputs = WrapUInt(DIGITALOUTPUTS), DigitalOutputUsage = WrapUInt(DIGITALOUTFUNCTIONS) };
        // Input 0 gets six settings: torque, speed and position scale, filter time, offset and
        // SaveZero. Inputs 1 and 2 get only torque scale, speed scale and offset.
        _analogInput = new AnalogInput
        {
            ProductData = _productData, TorqueScaleIn0 = WrapDouble(TORQUESCALEAIN0), SpeedScaleIn0 = WrapDouble(SPEEDSCALEAIN0),
            PositionScaleIn0 = WrapDouble(POSITIONSCALEAIN0), FilterTimeIn0 = WrapDouble(FILTERTIMEAIN0),
            OffsetIn0 = WrapDouble(OFFSETAIN0),
            SaveZeroIn0 = WrapDouble(SAVEZEROAIN0), TorqueScaleIn1 = WrapDouble(TORQUESCALEAIN1),
            SpeedScaleIn1 = WrapDouble(SPEEDSCALEAIN1),
            OffsetIn1 = WrapDouble(OFFSETAIN1), TorqueScaleIn2 = WrapDouble(TORQUESCALEAIN2), SpeedScaleIn2 = WrapDouble(SPEEDSCALEAIN2),
            OffsetIn2 = WrapDouble(OFFSETAIN2)
        };
        // Two outputs, each with an unsigned function word, a scale and a fixed voltage.
        _analogOutput = new AnalogOutput
        {
            ProductData = _productData, AnalogOut0 = WrapUInt(FUNCTIONAOUT0), AnalogOut1 = WrapUInt(FUNCTIONAOUT1),
            ScaleOut0 = WrapDouble(SCALEAOUT0),
            ScaleOut1 = WrapDouble(SCALEAOUT1), FixedVoltage0 = WrapDouble(FIXEDVOLTAGEAOUT0), FixedVoltage1 = WrapDouble(FIXEDVOLTAGEAOUT1)
        };
        // Reads the CANOPENCOMM, ACTIVATEETHERCAT and PROFICOMM switches, which Profibus also
        // wraps. Here TYPTECHMODUL1 is wrapped with WrapUInt, while Profibus wraps the same key
        // with WrapInt.
        _canOpen = new CANOpen
        {
            ProductData = _productData, CANOpenActive = WrapUInt(CANOPENCOMM), EtherCatActive = WrapUInt(ACTIVATEETHERCAT),
            ProfibusActive = WrapUInt(PROFICOMM),
            TechModule = WrapUInt(TYPTECHMODUL1), BaudRate = WrapUInt(CANOPENBAUDRATE), PositionUnit = WrapUInt(CANPOSUNITS),
            SpeedUnit = WrapUInt(CANSPEEDUNITS), AccelerationUnit = WrapUInt(CANACCELUNITS),
            FeedConstantNumerator = WrapUInt(CANFEEDCONSTANTNUMERATOR),
            FeedConstantDivisor = WrapUInt(CANFEEDCONSTANTDIVISOR)
        };
        // Holds only ETHCONFIG, read as an int.
        _ethernet = new Ethernet { EthernetConfig = WrapInt(ETHCONFIG) };
        // Besides the three fieldbus switches, it binds the control and status words and the
        // Profinet interface, port and device name, the name as a string. Position, speed,
        // acceleration and feed constant each get a base-unit key and a conversion key, plus a
        // feed numerator and divisor.
        _profibus = new Profibus
        {
            ProductData = _productData, ConnectionStatus = _connectionStatus, TechModule = WrapInt(TYPTECHMODUL1),
            PROFIBus = WrapUInt(PROFICOMM),
            CANOpenActive = WrapUInt(CANOPENCOMM), EtherCatActive = WrapUInt(ACTIVATEETHERCAT), OperationMode = WrapUInt(BETRIEBSART),
            ProfibusControlWord = WrapInt(PROFIBUSCONTROLWORD), ProfibusStatusWord = WrapInt(PROFIBUSSTATUSWORD),
            ProfinetInterface = WrapInt(PROFINETPROTOCOLL), ProfinetPort = WrapInt(PROFINETPROFIENERGY),
            ProfinetName = WrapString(PROFINETDEVICENAME),
            PositionBaseUnit = WrapInt(PROFIBUSPOSITIONINDEX), PositionUnitScale = WrapInt(PROFIBUSPOSITIONCONVERTINDEX),
            SpeedBaseUnit = WrapInt(PROFIBUSSPEEDINDEX), SpeedUnitScale = WrapInt(PROFIBUSSPEEDCONVERTINDEX),
            AccelerationBaseUnit = WrapInt(PROFIBUSACCELINDEX), AccelerationUnitScale = WrapInt(PROFIBUSACCELCONVERTINDEX),
            FeedConstantBaseUnit = WrapInt(PROFIBUSFEEDCONSTANTINDEX), FeedConstantUnitScale = WrapInt(PROFIBUSFEEDCONSTANTCONVERTINDEX),
            FeedConstantNumerator = WrapInt(PROFIBUSFEEDCONSTANTNUMERATOR), FeedConstantDivisor = WrapInt(PROFIBUSFEEDCONSTANTDIVISOR)
        };
        // The resolver inputs X2A, X2B and X10 each get a signed numerator and an unsigned
        // denominator. The EMU keys feed X1Modus, OutputResolution and OutputOffset.
        _angleTransmitter = new AngleTransmitter
        {
            ProductData = _productData, AngleEncoderOffset = WrapDouble(RESOLVEROFFSET), SyncModus = WrapUInt(SYNCMODE),
            EncoderLines = WrapUInt(RESOLVER_RESOLUTION_X10),
            ResolverNumerator_X2A = WrapInt(RESOLVER_NUMERATOR_X2A), ResolverDenominator_X2A = WrapUInt(RESOLVER_DENOMINATOR_X2A),
            ResolverNumerator_X2B = WrapInt(RESOLVER_NUMERATOR_X2B), ResolverDenominator_X2B = WrapUInt(RESOLVER_DENOMINATOR_X2B),
            ResolverNumerator_X10 = WrapInt(RESOLVER_NUMERATOR_X10), ResolverDenominator_X10 = WrapUInt(RESOLVER_DENOMINATOR_X10),
            X10Modus = WrapUInt(RESOLVER_SETUP_X10), TimeConstantSynchronousFilter = WrapDouble(TIMECONSTANTSYNCHRONFILTER),
            X1Modus = WrapUInt(RESOLVER_MODUS_EMU),
            OutputResolution = WrapUInt(RESOLVER_RESOLUTION_EMU), OutputOffset = WrapDouble(RESOLVER_OFFSET_EMU),
            ActualPosition = WrapUInt(RESOLVER_SELECTION_ACTUALPOSITION), SyncSource = WrapUInt(RESOLVER_SYNCHRONIZATION_SOURCE),
            SynchronousPosition = WrapDouble(SYNCHRONOUSPOS)
        };
        // ExternalBrakingResistance reads BREMSWIDERSTAND as an int.
        _brakingResistance = new BrakingResistance { ProductData = _productData, ExternalBrakingResistance = WrapInt(BREMSWIDERSTAND) };
        _commandLine = new CommandLine { Objects = new List<CommandLineObject>() };
        // Three timing values, each read as a double from its BREAK key.
        _motorBrake = new MotorBrake
        {
            ProductData = _productData, DelayBrakeUnlocked = WrapDouble(BREAKUNLOCKTIME), DelayBrakeLocked = WrapDouble(BREAKLOCKTIME),
            AutomaticBrake = WrapDouble(BREAKAUTOTIME)
        };
        // Four torque ramps and four speed ramps, covering positive and negative direction, rise
        // and fall.
        _platform = new Platform
        {
            TorqueRise = WrapDouble(TORQUEACCELPOS), TorqueNegativeRise = WrapDouble(TORQUEACCELNEG),
            TorqueReduction = WrapDouble(TORQUEDECELPOS),
            TorqueNegativeReduction = WrapDouble(TORQUEDECELNEG), SpeedRegulationAcceleration = WrapDouble(DREHZAHLACCELPOS),
            SpeedRegulationDeceleration = WrapDouble(DREHZAHLDECELPOS), SpeedRegulationNegativeAcceleration = WrapDouble(DREHZAHLACCELNEG),
            SpeedRegulationNegativeDeceleration = WrapDouble(DREHZAHLDECELNEG)
        };
        // IsPfcActive is an int wrapper of PFCOPERATION, not a BoolData.
        _powerFactorControl = new PowerFactorControl { ProductData = _productData, IsPfcActive = WrapInt(PFCOPERATION) };
        // PositionSpeed, PositionAcceleration and PositionDeceleration are WrapDoubleArray
        // wrappers built from POSITIONPOINTER, a value key and the 12 SpecialPositions slots 256
        // to 267. TestDrive and ReferenceDrive build their own wrappers with the same arguments.
        // CurrentCycleFactor is a fresh UIntData with no key, while the speed, position and
        // interpolator cycle factors each read a controller key.
        _regulator = new Regulator
        {
            ProductData = _productData, CurrentGain = WrapDouble(CURRENTGAIN), CurrentTime = WrapDouble(CURRENTTIME),
            SpeedControlGain = WrapDouble(SPEEDCONTROLGAIN),
            SpeedControlTime = WrapDouble(SPEEDCONTROLTIME), SpeedActualFilter = WrapDouble(SPEEDACTUALFILTER),
            PositionControlGain = WrapDouble(POSCONTROLGAIN),
            DeadRangePositive = WrapDouble(POSCONTROLDEADRANGEPOSH), DeadRangeNegative = WrapDouble(POSCONTROLDEADRANGENEGH),
            MaxCorrectionSpeed = WrapDouble(POSCONTROLPOSSPEED), MaximumAcceleration = WrapDouble(DREHZAHLACCEL), Movement = _movement,
            MovementStatus = _movementStatus, MaximumSpeed = WrapDouble(DREHZAHLGRENZEPOSITIV),
            PositionSpeed = WrapDoubleArray(POSITIONPOINTER, POSITIONSPEED, SpecialPositions),
            PositionAcceleration = WrapDoubleArray(POSITIONPOINTER, POSITIONACCEL, SpecialPositions),
            PositionDeceleration = WrapDoubleArray(POSITIONPOINTER, POSITIONDECEL, SpecialPositions),
            MaximumDistance = WrapDouble(USABLEDISTANCE),
            CurrentCycleTime = WrapDouble(CURRENTCYCLETIME), CurrentCycleFactor = new UIntData(),
            SpeedCycleTime = WrapDouble(SPEEDCYCLETIME),
            SpeedCycleFactor = WrapUInt(SPEEDCYCLEFACTOR), PositionCycleTime = WrapDouble(POSCYCLETIME),
            PositionCycleFactor = WrapUInt(POSCYCLEFACTOR),
            InterpolatorCycleTime = WrapDouble(INTERPOLATORCYCLETIME), InterpolatorCycleFactor = WrapUInt(INTERPOLATORCYCLEFACTOR)
        };
        // Same two bindings as ControllerEnableSettings.
        _regulatorUnlock = new RegulatorUnlock { ProductData = _productData, UnlockSelector = WrapUInt(REGLERFREIGABESELECTOR) };
        // ImportantErrors uses the same arguments as LimitSwitchConfiguration.ErrorHandling.
        // MinimalActions uses ERRORMINACTIONINDEX and ERRORMINACTION over the same 96 error
        // numbers.
        _errorManagement = new ErrorManagement
        {
            ImportantErrors = WrapIntArray(ERRORACTIONINDEX, ERRORACTION, ErrorNumbers),
            MinimalActions = WrapIntArray(ERRORMINACTIONINDEX, ERRORMINACTION, ErrorNumbers)
        };
        // Serial is a string wrapper of FSMSERIALNR, and Tolerance reads FSMDISKREPANZZEIT as a
        // double.
        _safetyModule = new SafetyModule
        {
            ProductData = _productData, ConnectionStatus = _connectionStatus, Type = WrapInt(FSMTYP), Revision = WrapInt(FSMSWREVISION),
            Serial = WrapString(FSMSERIALNR), Status = WrapUInt(FSMSTATUS), Inputs = WrapInt(FSMINPUTS),
            Tolerance = WrapDouble(FSMDISKREPANZZEIT)
        };
        // ControlBits is the IOHCONTROLBITS word that BasicConfiguration and
        // LimitSwitchConfiguration also get, and that ReferenceDrive binds as ReferenceSwitchType.
        _safetyMonitoring = new SafetyMonitoring
        {
            ControlBits = WrapUInt(IOHCONTROLBITS), WarnTemperature = WrapDouble(TEMPWARNSCHWELLE),
            OverTemperature = WrapDouble(TEMPSCHWELLE), Undervoltage = WrapDouble(UNDERVOLTAGE)
        };
        // PositionAreaMinimum and PositionAreaMaximum use SWENDSWITCHMINIMUMH and
        // SWENDSWITCHMAXIMUMH, which ReferenceDrive, TestDrive and CourseProgram bind as
        // MinimumPosition and MaximumPosition. TorqueSetup reads DREHMOMENTBEGRENZUNG, which
        // TestDrive binds as TorqueLimit.
        _safetyParameters = new SafetyParameters
        {
            EmergencyDeceleration = WrapDouble(NOTHALTDECEL), EndSwitchDeceleration = WrapDouble(HWENDSWITCHDECEL),
            PositionAreaDeceleration = WrapDouble(SWENDSWITCHMINDECEL),
            DriveLimitPositive = WrapDouble(DREHZAHLGRENZEPOSITIV), DriveLimitNegative = WrapDouble(DREHZAHLGRENZENEGATIV),
            OverrunProtectionLimit = WrapDouble(DURCHDREHSCHUTZ),
            ContouringErrorLimit = WrapDouble(SCHLEPPFEHLERGRENZEH), PositionAreaMinimum = WrapDouble(SWENDSWITCHMINIMUMH),
            PositionAreaMaximum = WrapDouble(SWENDSWITCHMAXIMUMH),
            TorqueSetup = WrapDouble(DREHMOMENTBEGRENZUNG), TorqueOverride = WrapDouble(OVERRIDE), MovementStatus = _movementStatus,
            Movement = _movement
        };
        // Reads _motorConfiguration.IsDirectionInverted, so it must stay after _motorConfiguration
        // is assigned. ThresholdActive, built from POSITIONCONTROLWORD2, is the only WrapUIntArray
        // wrapper in CreateModels. The other arrays here use the same POSITIONPOINTER and
        // SpecialPositions arguments as Regulator and TestDrive.
        _referenceDrive = new Models.Positioning.ReferenceDrive
        {
            ProductData = _productData, ConnectionStatus = _connectionStatus,
            PositionSpeed = WrapDoubleArray(POSITIONPOINTER, POSITIONSPEED, SpecialPositions),
            PositionAcceleration = WrapDoubleArray(POSITIONPOINTER, POSITIONACCEL, SpecialPositions),
            PositionJoltFree = WrapDoubleArray(POSITIONPOINTER, POSITIONRUCKFREI, SpecialPositions),
            MaximalSearchSection = WrapDouble(REFSUCHBEREICHH),
            OffsetPosition = WrapDouble(OFFSETREFPOSH),
            TorqueThreshold = WrapDoubleArray(POSITIONPOINTER, POSITIONDREHMOMENTSCHWELLE, SpecialPositions),
            ToleranceTime = WrapDoubleArray(POSITIONPOINTER, POSITIONTOLERANZZEIT, SpecialPositions),
            ZeroPulseDistance = WrapDouble(NULLIMPULSDISTANCE),
            ZeroPulseMinimumDistance = WrapDouble(NULLIMPULSMINDISTANCE), ReferenceMethod = WrapInt(REFERENZMETHODE),
            ReferenceSwitchType = WrapUInt(IOHCONTROLBITS),
            ThresholdActive = WrapUIntArray(POSITIONPOINTER, POSITIONCONTROLWORD2, SpecialPositions),
            ConfigWord224 = WrapUInt(CONFIGWORD224),
            EncoderStatus = WrapUInt(RESOLVER_ENCODERSTATUS), Movement = _movement, TotalDistance = WrapDouble(TOTALDISTANCE),
            UsableDistance = WrapDouble(USABLEDISTANCE),
            SecurityDistance = WrapDouble(SECURITYDISTANCE), MinimumPosition = WrapDouble(SWENDSWITCHMINIMUMH),
            MaximumPosition = WrapDouble(SWENDSWITCHMAXIMUMH),
            CurrentPosition = WrapDouble(POSACTUAL), IsDirectionInverted = _motorConfiguration.IsDirectionInverted
        };
        // Also reads _motorConfiguration.IsDirectionInverted. TargetPosition and the speed,
        // acceleration, deceleration and jerk-free arrays cover the 12 special slots.
        // PositionSpeedMaximum is POSCONTROLPOSSPEED, which Regulator binds as MaxCorrectionSpeed.
        // MaximumSpeed and MaximalSpeed read two different keys, DREHZAHLGRENZEPOSITIV and
        // EINRICHTDREHZAHL.
        _testDrive = new TestDrive
        {
            ConnectionStatus = _connectionStatus, ProductData = _productData, RevDistance = WrapDouble(REVDISTANCE),
            MaximumSpeed = WrapDouble(DREHZAHLGRENZEPOSITIV),
            MaximumDistance = WrapDouble(USABLEDISTANCE), MaximalSpeed = WrapDouble(EINRICHTDREHZAHL), Speed = WrapDouble(DREHZAHL),
            SpeedAcceleration = WrapDouble(DREHZAHLACCEL),
            StartingTorque = WrapDouble(ANFAHRMOMENT), Torque = WrapDouble(DREHMOMENT), TorqueLimit = WrapDouble(DREHMOMENTBEGRENZUNG),
            ActualTorque = WrapDouble(TORQUEACTUAL),
            TargetPosition = WrapDoubleArray(POSITIONPOINTER, POSITIONENDH, SpecialPositions),
            PositionSpeed = WrapDoubleArray(POSITIONPOINTER, POSITIONSPEED, SpecialPositions),
            PositionSpeedMaximum = WrapDouble(POSCONTROLPOSSPEED), PositionControlword = WrapUInt(POSITIONCONTROLWORD),
            PositionEndSpeed = WrapDouble(POSITIONENDSPEED),
            PositionAcceleration = WrapDoubleArray(POSITIONPOINTER, POSITIONACCEL, SpecialPositions),
            PositionDeceleration = WrapDoubleArray(POSITIONPOINTER, POSITIONDECEL, SpecialPositions),
            PositionJerkFree = WrapDoubleArray(POSITIONPOINTER, POSITIONRUCKFREI, SpecialPositions), Movement = _movement,
            MovementStatus = _movementStatus,
            MinimumPosition = WrapDouble(SWENDSWITCHMINIMUMH), MaximumPosition = WrapDouble(SWENDSWITCHMAXIMUMH),
            CurrentPosition = WrapDouble(POSACTUAL),
            IsDirectionInverted = _motorConfiguration.IsDirectionInverted
        };
        // Mixes controller keys with the service values _positionCachePercentage and
        // _isMovingToWaypoint. ApproachPosition reads DIGINPOSSEL0, and ActiveWaypoint is an
        // unsigned wrapper of ACTIVEWAYPOINT.
        _courseProgram = new CourseProgram
        {
            ProductData = _productData, HomePosition = WrapInt(HOMEPOSITIONDATA), StartPosition = WrapInt(STARTPOSITIONDATA),
            ApproachPosition = WrapInt(DIGINPOSSEL0),
            Next1 = WrapInt(DIGINNEXT1), Next2 = WrapInt(DIGINNEXT2), DigitalInputs = WrapUInt(DIGITALINPUTS),
            OperationMode = WrapUInt(BETRIEBSART),
            ConfigWord224 = WrapUInt(CONFIGWORD224), PositionCachePercentage = _positionCachePercentage,
            ActiveWaypoint = WrapUInt(ACTIVEWAYPOINT),
            IsMovingToWaypoint = _isMovingToWaypoint, CurrentPosition = WrapDouble(POSACTUAL), MinimumPosition = WrapDouble(SWENDSWITCHMINIMUMH),
            MaximumPosition = WrapDouble(SWENDSWITCHMAXIMUMH)
        };
        // Target and actual pairs for rotation, torque and position, plus contouring error, the
        // three analog inputs, nominal current, the upper position limit and the digital inputs.
        // All are read as doubles except DigitalInputs.
        _oscilloscope = new Oscilloscope
        {
            ProductData = _productData, TargetRotation = WrapDouble(DREHZAHLSOLLWERT), CurrentRotation = WrapDouble(SPEEDACTUAL),
            TargetTorque = WrapDouble(DREHMOMENTSOLLWERT),
            CurrentTorque = WrapDouble(TORQUEACTUAL), TargetPosition = WrapDouble(LAGESOLLWERT), CurrentPosition = WrapDouble(POSACTUAL),
            ContouringError = WrapDouble(DREHZAHLSCHLEPPFEHLER), AnalogIn0 = WrapDouble(AIN0ACTUALVALUE),
            AnalogIn1 = WrapDouble(AIN1ACTUALVALUE),
            AnalogIn2 = WrapDouble(AIN2ACTUALVALUE), NominalCurrent = WrapDouble(MOTORNOMINALCURRENT),
            PositionAreaMaximum = WrapDouble(SWENDSWITCHMAXIMUMH),
            DigitalInputs = WrapUInt(DIGITALINPUTS)
        };
        // The same 14 DIGIN keys as DigitalInput, plus the unlock selector and the output usage
        // word.
        _ioMonitor = new IOMonitor
        {
            ProductData = _productData, UnlockSelector = WrapUInt(REGLERFREIGABESELECTOR), Positioning = WrapInt(DIGINSTARTPOS),
            Home = WrapInt(DIGINHOME),
            Start = WrapInt(DIGINSTART), Next1 = WrapInt(DIGINNEXT1), Next2 = WrapInt(DIGINNEXT2), Stop = WrapInt(DIGINSTOP),
            StartStop = WrapInt(DIGINSTARTSTOP),
            ReferenceSwitch = WrapInt(DIGINREFSWITCH), ReferenceStart = WrapInt(DIGINREFSTART),
            OperationSettingMode = WrapInt(DIGINEINRICHTEN),
            DigitalHalt = WrapInt(DIGINDIGITALHALT), Forward = WrapInt(DIGINTIPPVOR), Backward = WrapInt(DIGINTIPPZURUECK),
            DigitalSample = WrapInt(DIGINSAMPLE),
            DigitalOutputUsage = WrapUInt(DIGITALOUTFUNCTIONS)
        };
        // Reads the same three AIN actual-value keys that Oscilloscope binds as AnalogIn0,
        // AnalogIn1 and AnalogIn2.
        _analogMonitor = new AnalogMonitor { AnalogIn0 = WrapDouble(AIN0ACTUALVALUE), AnalogIn1 = WrapDouble(AIN1ACTUALVALUE), AnalogIn2 = WrapDouble(AIN2ACTUALVALUE) };
        // POSACTUAL, SPEEDACTUAL and TORQUEACTUAL, the keys Oscilloscope binds as CurrentPosition,
        // CurrentRotation and CurrentTorque.
        _actualValues = new ActualValues { CurrentPosition = WrapDouble(POSACTUAL), CurrentRotation = WrapDouble(SPEEDACTUAL), CurrentTorque = WrapDouble(TORQUEACTUAL) };
    }
}
