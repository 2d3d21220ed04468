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
    private readonly IntData _selectedGearBox = new();
    private readonly IntData _selectedMotor = new();
    private readonly IntData _selectedLimitSwitch = new();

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

    private void CreateModels()
    {
        _statusModel = new StatusModel
        {
            ProductData = _productData, StatusWord = U(STATUSWORD), DigitalInputs = U(DIGITALINPUTS),
            ConfigWord224 = U(CONFIGWORD224), OperationMode = U(BETRIEBSART), ControllerLockStatus = U(CONTROLLERLOCKSTATUS),
            MovementStatus = _movementStatus, Movement = _movement, ConnectionStatus = _connectionStatus,
            ClearanceTypeSelector = U(REGLERFREIGABESELECTOR), HasValidData = _hasValidData
        };
        _driveConfiguration = new DriveConfiguration
        {
            SecurityDistance = D(SECURITYDISTANCE), TotalDistance = D(TOTALDISTANCE), UsableDistance = D(USABLEDISTANCE),
            OffsetPosition = D(OFFSETREFPOSH), ReferenceMethod = I(REFERENZMETHODE), CurrentLimitSwitch = I(PRODNOLIMITSWITCH)
        };
        _basicConfiguration = new Models.BasicConfiguration
        {
            CurrentProductData = _productData, MaximumSpeedSystem = D(DREHZAHLGRENZEPOSITIV), ControlBits = U(IOHCONTROLBITS),
            SelectedLinearUnit = _selectedLinearUnit, SelectedGearBox = _selectedGearBox, SelectedMotor = _selectedMotor,
            SelectedLimitSwitch = _selectedLimitSwitch
        };
        _componentSelection = new ComponentSelection
        {
            ProductData = new ProductData(), CurrentProductData = _productData,
            SelectedLinearUnit = _selectedLinearUnit, SelectedGearBox = _selectedGearBox, SelectedMotor = _selectedMotor,
            SelectedLimitSwitch = _selectedLimitSwitch, TechModule = I(TYPTECHMODUL1), FsmType = I(FSMTYP),
            AxisApplicationType = I(AXISAPPLICATIONTYPE), ProdnosNotSaved = new BoolData()
        };
        _dashboardWizard = new DashboardWizard { InitializationState = U(INBETRIEBNAHMESTATUS), ConnectionStatus = _connectionStatus };
        _fileWizard = new Models.FileWizard.FileWizard { HasValidData = _hasValidData, StatusWord = U(STATUSWORD) };
        _systemReport = new Models.FileWizard.SystemReport
        {
            FirmwareVersion = I(FWVERSION), FirmwareRevision = I(FWREVISION), FirmwareSubRevision = I(FWSUBREVISION), SerialNumber = I(SERIALNUMBER)
        };
        _connection = new Connection { ConnectionStatus = _connectionStatus, ConnectionDevice = _connectionDevice };
        _controllerEnableSettings = new ControllerEnableSettings { ProductData = _productData, UnlockSelector = U(REGLERFREIGABESELECTOR) };
        _drivePrerequisites = new DrivePrerequisites
        {
            ProductData = _productData, StatusWord = U(STATUSWORD), ControllerLockStatus = U(CONTROLLERLOCKSTATUS),
            DigitalInputs = U(DIGITALINPUTS), FsmStatus = U(FSMSTATUS), FsmInputs = U(FSMINPUTS), FsmType = I(FSMTYP)
        };
        _finalizeWizard = new FinalizeWizard
        {
            ConnectionStatus = _connectionStatus, ReferenceMethod = I(REFERENZMETHODE), TechModule = I(TYPTECHMODUL1),
            FsmType = I(FSMTYP), ReferenceTrigger = I(REFERENZFLAGS), CurrentLimitSwitch = I(PRODNOLIMITSWITCH),
            OffsetPosition = D(OFFSETREFPOSH), ActualPosition = D(POSACTUAL), SecurityDistance = D(SECURITYDISTANCE),
            UsableDistance = D(USABLEDISTANCE)
        };
        _initializationWizard = new InitializationWizard
        {
            InitializationState = U(INBETRIEBNAHMESTATUS), MetronixInitializationState = U(INBETRIEBNAHMESTATUSITEM)
        };
        _limitSwitchConfiguration = new LimitSwitchConfiguration
        {
            ConnectionStatus = _connectionStatus, CurrentLimitSwitch = I(PRODNOLIMITSWITCH), DigitalInputs = U(DIGITALINPUTS),
            ControlBits = U(IOHCONTROLBITS), StatusWord = U(STATUSWORD), ErrorHandling = IA(ERRORACTIONINDEX, ERRORACTION, ErrorNumbers)
        };
        _motorConfiguration = new MotorConfiguration
        {
            PossibleTransmissionPositions = I(AXISTYPE), TransmissionPosition = I(TRANSMISSIONPOSITION),
            AxisApplicationType = I(AXISAPPLICATIONTYPE), IsDirectionInverted = new BoolData()
        };
        _nullPointSelection = new NullPointSelection
        {
            ReferenceMethod = I(REFERENZMETHODE), CurrentLimitSwitch = I(PRODNOLIMITSWITCH), OffsetPosition = D(OFFSETREFPOSH),
            ActualPosition = D(POSACTUAL), SecurityDistance = D(SECURITYDISTANCE), UsableDistance = D(USABLEDISTANCE)
        };
        _referenceDriveSettings = new ReferenceDriveSettings
        {
            ProductData = _productData, ReferenceTrigger = I(REFERENZFLAGS), ReferenceMethod = I(REFERENZMETHODE),
            CurrentLimitSwitch = I(PRODNOLIMITSWITCH), ConfigWord224 = U(CONFIGWORD224), IOPinUsed = U(IOPINSUSED)
        };
        _regulatorCalibration = new Models.InitialOperationNew.RegulatorCalibration
        {
            UsableDistance = D(USABLEDISTANCE), MovementStatus = _movementStatus, IdentMOKStatus = I(IDENTMOKSTATUS)
        };
        _digitalInput = new DigitalInput
        {
            ProductData = _productData, DigitalInputs = U(DIGITALINPUTS), Start = I(DIGINSTART), Stop = I(DIGINSTOP),
            StartStop = I(DIGINSTARTSTOP), Next1 = I(DIGINNEXT1), Next2 = I(DIGINNEXT2), Home = I(DIGINHOME),
            ReferenceSwitch = I(DIGINREFSWITCH), ReferenceStart = I(DIGINREFSTART), StartPositioning = I(DIGINSTARTPOS),
            DigitalSample = I(DIGINSAMPLE), DigitalHalt = I(DIGINDIGITALHALT), Forward = I(DIGINTIPPVOR),
            Backward = I(DIGINTIPPZURUECK), OperationSettingMode = I(DIGINEINRICHTEN)
        };
        _digitalOutput = new DigitalOutput { ProductData = _productData, DigitalOutputs = U(DIGITALOUTPUTS), DigitalOutputUsage = U(DIGITALOUTFUNCTIONS) };
        _analogInput = new AnalogInput
        {
            ProductData = _productData, TorqueScaleIn0 = D(TORQUESCALEAIN0), SpeedScaleIn0 = D(SPEEDSCALEAIN0),
            PositionScaleIn0 = D(POSITIONSCALEAIN0), FilterTimeIn0 = D(FILTERTIMEAIN0), OffsetIn0 = D(OFFSETAIN0),
            SaveZeroIn0 = D(SAVEZEROAIN0), TorqueScaleIn1 = D(TORQUESCALEAIN1), SpeedScaleIn1 = D(SPEEDSCALEAIN1),
            OffsetIn1 = D(OFFSETAIN1), TorqueScaleIn2 = D(TORQUESCALEAIN2), SpeedScaleIn2 = D(SPEEDSCALEAIN2), OffsetIn2 = D(OFFSETAIN2)
        };
        _analogOutput = new AnalogOutput
        {
            ProductData = _productData, AnalogOut0 = U(FUNCTIONAOUT0), AnalogOut1 = U(FUNCTIONAOUT1), ScaleOut0 = D(SCALEAOUT0),
            ScaleOut1 = D(SCALEAOUT1), FixedVoltage0 = D(FIXEDVOLTAGEAOUT0), FixedVoltage1 = D(FIXEDVOLTAGEAOUT1)
        };
        _canOpen = new CANOpen
        {
            ProductData = _productData, CANOpenActive = U(CANOPENCOMM), EtherCatActive = U(ACTIVATEETHERCAT), ProfibusActive = U(PROFICOMM),
            TechModule = I(TYPTECHMODUL1), PositionUnit = U(CANPOSUNITS), FeedConstantNumerator = I(CANFEEDCONSTANTNUMERATOR),
            FeedConstantDivisor = I(CANFEEDCONSTANTDIVISOR)
        };
        _ethernet = new Ethernet { EthernetConfig = U(ETHCONFIG) };
        _profibus = new Profibus
        {
            ProductData = _productData, ConnectionStatus = _connectionStatus, TechModule = I(TYPTECHMODUL1), PROFIBus = U(PROFICOMM),
            CANOpenActive = U(CANOPENCOMM), EtherCatActive = U(ACTIVATEETHERCAT), OperationMode = U(BETRIEBSART),
            ProfibusControlWord = I(PROFIBUSCONTROLWORD), ProfibusStatusWord = I(PROFIBUSSTATUSWORD),
            ProfinetInterface = I(PROFINETPROTOCOLL), ProfinetPort = I(PROFINETPROFIENERGY), ProfinetName = S(PROFINETDEVICENAME),
            PositionBaseUnit = I(PROFIBUSPOSITIONINDEX), PositionUnitScale = I(PROFIBUSPOSITIONCONVERTINDEX),
            SpeedBaseUnit = I(PROFIBUSSPEEDINDEX), SpeedUnitScale = I(PROFIBUSSPEEDCONVERTINDEX),
            AccelerationBaseUnit = I(PROFIBUSACCELINDEX), AccelerationUnitScale = I(PROFIBUSACCELCONVERTINDEX),
            FeedConstantBaseUnit = I(PROFIBUSFEEDCONSTANTINDEX), FeedConstantUnitScale = I(PROFIBUSFEEDCONSTANTCONVERTINDEX),
            FeedConstantNumerator = I(PROFIBUSFEEDCONSTANTNUMERATOR), FeedConstantDivisor = I(PROFIBUSFEEDCONSTANTDIVISOR)
        };
        _angleTransmitter = new AngleTransmitter
        {
            ProductData = _productData, AngleEncoderOffset = D(RESOLVEROFFSET), SyncModus = U(SYNCMODE), EncoderLines = U(RESOLVER_RESOLUTION_X10),
            X10Modus = U(RESOLVER_SETUP_X10), TimeConstantSynchronousFilter = D(TIMECONSTANTSYNCHRONFILTER), X1Modus = U(RESOLVER_MODUS_EMU),
            OutputResolution = U(RESOLVER_RESOLUTION_EMU), OutputOffset = D(RESOLVER_OFFSET_EMU),
            ActualPosition = U(RESOLVER_SELECTION_ACTUALPOSITION), SyncSource = U(RESOLVER_SYNCHRONIZATION_SOURCE),
            SynchronousPosition = D(SYNCHRONOUSPOS)
        };
        _brakingResistance = new BrakingResistance { ProductData = _productData, ExternalBrakingResistance = I(BREMSWIDERSTAND) };
        _commandLine = new CommandLine { Objects = new List<CommandLineObject>() };
        _motorBrake = new MotorBrake
        {
            ProductData = _productData, DelayBrakeUnlocked = D(BREAKUNLOCKTIME), DelayBrakeLocked = D(BREAKLOCKTIME), AutomaticBrake = D(BREAKAUTOTIME)
        };
        _platform = new Platform
        {
            TorqueRise = D(TORQUEACCELPOS), TorqueNegativeRise = D(TORQUEACCELNEG), TorqueReduction = D(TORQUEDECELPOS),
            TorqueNegativeReduction = D(TORQUEDECELNEG), SpeedRegulationAcceleration = D(DREHZAHLACCELPOS),
            SpeedRegulationDeceleration = D(DREHZAHLDECELPOS), SpeedRegulationNegativeAcceleration = D(DREHZAHLACCELNEG),
            SpeedRegulationNegativeDeceleration = D(DREHZAHLDECELNEG)
        };
        _powerFactorControl = new PowerFactorControl { ProductData = _productData, IsPfcActive = I(PFCOPERATION) };
        _regulator = new Regulator
        {
            ProductData = _productData, CurrentGain = D(CURRENTGAIN), CurrentTime = D(CURRENTTIME), SpeedControlGain = D(SPEEDCONTROLGAIN),
            SpeedControlTime = D(SPEEDCONTROLTIME), SpeedActualFilter = D(SPEEDACTUALFILTER), PositionControlGain = D(POSCONTROLGAIN),
            DeadRangePositive = D(POSCONTROLDEADRANGEPOSH), DeadRangeNegative = D(POSCONTROLDEADRANGENEGH),
            MaxCorrectionSpeed = D(POSCONTROLPOSSPEED), MaximumAcceleration = D(DREHZAHLACCEL), Movement = _movement,
            MovementStatus = _movementStatus, MaximumSpeed = D(DREHZAHLGRENZEPOSITIV),
            PositionSpeed = DA(POSITIONPOINTER, POSITIONSPEED, SpecialPositions),
            PositionAcceleration = DA(POSITIONPOINTER, POSITIONACCEL, SpecialPositions),
            PositionDeceleration = DA(POSITIONPOINTER, POSITIONDECEL, SpecialPositions), MaximumDistance = D(USABLEDISTANCE),
            CurrentCycleTime = D(CURRENTCYCLETIME), CurrentCycleFactor = new UIntData(), SpeedCycleTime = D(SPEEDCYCLETIME),
            SpeedCycleFactor = U(SPEEDCYCLEFACTOR), PositionCycleTime = D(POSCYCLETIME), PositionCycleFactor = U(POSCYCLEFACTOR),
            InterpolatorCycleTime = D(INTERPOLATORCYCLETIME), InterpolatorCycleFactor = U(INTERPOLATORCYCLEFACTOR)
        };
        _regulatorUnlock = new RegulatorUnlock { ProductData = _productData, UnlockSelector = U(REGLERFREIGABESELECTOR) };
        _errorManagement = new ErrorManagement
        {
            ImportantErrors = IA(ERRORACTIONINDEX, ERRORACTION, ErrorNumbers), MinimalActions = IA(ERRORMINACTIONINDEX, ERRORMINACTION, ErrorNumbers)
        };
        _safetyModule = new SafetyModule
        {
            ProductData = _productData, ConnectionStatus = _connectionStatus, Type = I(FSMTYP), Revision = I(FSMSWREVISION),
            Serial = S(FSMSERIALNR), Status = U(FSMSTATUS), Inputs = I(FSMINPUTS), Tolerance = D(FSMDISKREPANZZEIT)
        };
        _safetyMonitoring = new SafetyMonitoring
        {
            ControlBits = U(IOHCONTROLBITS), WarnTemperature = D(TEMPWARNSCHWELLE), OverTemperature = D(TEMPSCHWELLE), Undervoltage = D(UNDERVOLTAGE)
        };
        _safetyParameters = new SafetyParameters
        {
            EmergencyDeceleration = D(NOTHALTDECEL), EndSwitchDeceleration = D(HWENDSWITCHDECEL), PositionAreaDeceleration = D(SWENDSWITCHMINDECEL),
            DriveLimitPositive = D(DREHZAHLGRENZEPOSITIV), DriveLimitNegative = D(DREHZAHLGRENZENEGATIV), OverrunProtectionLimit = D(DURCHDREHSCHUTZ),
            ContouringErrorLimit = D(SCHLEPPFEHLERGRENZEH), PositionAreaMinimum = D(SWENDSWITCHMINIMUMH), PositionAreaMaximum = D(SWENDSWITCHMAXIMUMH),
            TorqueSetup = D(DREHMOMENTBEGRENZUNG), TorqueOverride = D(OVERRIDE), MovementStatus = _movementStatus, Movement = _movement
        };
        _referenceDrive = new Models.Positioning.ReferenceDrive
        {
            ProductData = _productData, ConnectionStatus = _connectionStatus,
            PositionSpeed = DA(POSITIONPOINTER, POSITIONSPEED, SpecialPositions),
            PositionAcceleration = DA(POSITIONPOINTER, POSITIONACCEL, SpecialPositions),
            PositionJoltFree = DA(POSITIONPOINTER, POSITIONRUCKFREI, SpecialPositions), MaximalSearchSection = D(REFSUCHBEREICHH),
            OffsetPosition = D(OFFSETREFPOSH), TorqueThreshold = DA(POSITIONPOINTER, POSITIONDREHMOMENTSCHWELLE, SpecialPositions),
            ToleranceTime = DA(POSITIONPOINTER, POSITIONTOLERANZZEIT, SpecialPositions), ZeroPulseDistance = D(NULLIMPULSDISTANCE),
            ZeroPulseMinimumDistance = D(NULLIMPULSMINDISTANCE), ReferenceMethod = I(REFERENZMETHODE), ReferenceSwitchType = U(HWREFSWITCH),
            ThresholdActive = UA(POSITIONPOINTER, POSITIONCONTROLWORD2, SpecialPositions), ConfigWord224 = U(CONFIGWORD224),
            EncoderStatus = U(RESOLVER_ENCODERSTATUS), Movement = _movement, TotalDistance = D(TOTALDISTANCE), UsableDistance = D(USABLEDISTANCE),
            SecurityDistance = D(SECURITYDISTANCE), MinimumPosition = D(SWENDSWITCHMINIMUMH), MaximumPosition = D(SWENDSWITCHMAXIMUMH),
            CurrentPosition = D(POSACTUAL), IsDirectionInverted = _motorConfiguration.IsDirectionInverted
        };
        _testDrive = new TestDrive
        {
            ConnectionStatus = _connectionStatus, ProductData = _productData, RevDistance = D(REVDISTANCE), MaximumSpeed = D(DREHZAHLGRENZEPOSITIV),
            MaximumDistance = D(USABLEDISTANCE), MaximalSpeed = D(EINRICHTDREHZAHL), Speed = D(DREHZAHL), SpeedAcceleration = D(DREHZAHLACCEL),
            StartingTorque = D(ANFAHRMOMENT), Torque = D(DREHMOMENT), TorqueLimit = D(DREHMOMENTBEGRENZUNG), ActualTorque = D(TORQUEACTUAL),
            TargetPosition = DA(POSITIONPOINTER, POSITIONENDH, SpecialPositions), PositionSpeed = DA(POSITIONPOINTER, POSITIONSPEED, SpecialPositions),
            PositionSpeedMaximum = D(POSCONTROLPOSSPEED), PositionControlword = U(POSITIONCONTROLWORD), PositionEndSpeed = D(POSITIONENDSPEED),
            PositionAcceleration = DA(POSITIONPOINTER, POSITIONACCEL, SpecialPositions),
            PositionDeceleration = DA(POSITIONPOINTER, POSITIONDECEL, SpecialPositions),
            PositionJerkFree = DA(POSITIONPOINTER, POSITIONRUCKFREI, SpecialPositions), Movement = _movement, MovementStatus = _movementStatus,
            MinimumPosition = D(SWENDSWITCHMINIMUMH), MaximumPosition = D(SWENDSWITCHMAXIMUMH), CurrentPosition = D(POSACTUAL),
            IsDirectionInverted = _motorConfiguration.IsDirectionInverted
        };
        _courseProgram = new CourseProgram
        {
            ProductData = _productData, HomePosition = I(HOMEPOSITIONDATA), StartPosition = I(STARTPOSITIONDATA), ApproachPosition = I(DIGINPOSSEL0),
            Next1 = I(DIGINNEXT1), Next2 = I(DIGINNEXT2), DigitalInputs = U(DIGITALINPUTS), OperationMode = U(BETRIEBSART),
            ConfigWord224 = U(CONFIGWORD224), PositionCachePercentage = _positionCachePercentage, ActiveWaypoint = U(ACTIVEWAYPOINT),
            IsMovingToWaypoint = new BoolData(), CurrentPosition = D(POSACTUAL), MinimumPosition = D(SWENDSWITCHMINIMUMH),
            MaximumPosition = D(SWENDSWITCHMAXIMUMH)
        };
        _oscilloscope = new Oscilloscope
        {
            ProductData = _productData, TargetRotation = D(DREHZAHLSOLLWERT), CurrentRotation = D(SPEEDACTUAL), TargetTorque = D(DREHMOMENTSOLLWERT),
            CurrentTorque = D(TORQUEACTUAL), TargetPosition = D(LAGESOLLWERT), CurrentPosition = D(POSACTUAL),
            ContouringError = D(DREHZAHLSCHLEPPFEHLER), AnalogIn0 = D(AIN0ACTUALVALUE), AnalogIn1 = D(AIN1ACTUALVALUE),
            AnalogIn2 = D(AIN2ACTUALVALUE), NominalCurrent = D(MOTORNOMINALCURRENT), PositionAreaMaximum = D(SWENDSWITCHMAXIMUMH),
            DigitalInputs = U(DIGITALINPUTS)
        };
        _ioMonitor = new IOMonitor
        {
            ProductData = _productData, UnlockSelector = U(REGLERFREIGABESELECTOR), Positioning = I(DIGINSTARTPOS), Home = I(DIGINHOME),
            Start = I(DIGINSTART), Next1 = I(DIGINNEXT1), Next2 = I(DIGINNEXT2), Stop = I(DIGINSTOP), StartStop = I(DIGINSTARTSTOP),
            ReferenceSwitch = I(DIGINREFSWITCH), ReferenceStart = I(DIGINREFSTART), OperationSettingMode = I(DIGINEINRICHTEN),
            DigitalHalt = I(DIGINDIGITALHALT), Forward = I(DIGINTIPPVOR), Backward = I(DIGINTIPPZURUECK), DigitalSample = I(DIGINSAMPLE),
            DigitalOutputUsage = U(DIGITALOUTFUNCTIONS)
        };
        _analogMonitor = new AnalogMonitor { AnalogIn0 = D(AIN0ACTUALVALUE), AnalogIn1 = D(AIN1ACTUALVALUE), AnalogIn2 = D(AIN2ACTUALVALUE) };
        _actualValues = new ActualValues { CurrentPosition = D(POSACTUAL), CurrentRotation = D(SPEEDACTUAL), CurrentTorque = D(TORQUEACTUAL) };
    }
}
