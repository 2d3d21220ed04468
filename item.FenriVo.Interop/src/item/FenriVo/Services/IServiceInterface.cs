/*
 * Declares the service the GUI uses to reach the controller, grouped by region: connection, device
 * commands, one getter per page model, parameter subscriptions and fieldbus, movement and
 * referencing, setup, positions, oscilloscope reads, errors and files, and firmware update.
 * Results come back two ways: awaited Tasks for requests, and events for what the controller
 * reports or for a request's outcome. In ServiceInterface, these events are raised through the GUI
 * dispatcher.
 */
using item.EvsaLin;
using item.FenriVo.Interop;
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
using item.Products;

namespace item.FenriVo.Services;

/// <summary>
/// The one service between the GUI and the controller core: connection, controller commands and
/// the models the pages show (one shared instance each, bound to the controller objects).
/// </summary>
public interface IServiceInterface
{
    #region Connection

    /// <summary>
    /// In ServiceInterface, raised together with DataLoaded, Connected first, once the core has
    /// read the controller after connecting.
    /// </summary>
    event Action Connected;
    event Action Disconnected;
    event Action UnsupportedController;
    /// <summary>
    /// Raised only when a user-initiated connect attempt does not return OK.
    /// </summary>
    event Action ConnectionFailed;
    event Action DataLoaded;
    /// <summary>
    /// The string is a loading message; ServiceInterface passes null for connecting and for a full
    /// read.
    /// </summary>
    event Action<string> LoadingStarted;
    event Action LoadingEnded;
    event Action<string, LogErrorCodes, ComError?, ComObjectType?> TransmissionError;
    event Action InvalidReception;

    bool IsConnected { get; }

    /// <summary>
    /// userInitiated defaults to true only in this overload; the URL overload requires it.
    /// </summary>
    Task Connect(ComDeviceType device, bool userInitiated = true);
    Task Connect(string url, bool userInitiated);
    /// <summary>
    /// Remote connection by axis id with credentials and token; ServiceInterface always treats it
    /// as user-initiated.
    /// </summary>
    Task ConnectLab(int axisId, string user, string pass, string token);
    Task Disconnect();
    /// <summary>
    /// Marks the models' current values valid without connecting.
    /// </summary>
    void WorkOffline();
    Task<IEnumerable<ConnectionInfo>> FindILMUByAutoIP();
    Task<IPConfig> GetIPConfig();
    string GetDriverInfo();
    void SetObjectServiceLanguage(string twoLetterIsoName);

    #endregion

    #region Controller commands

    /// <summary>
    /// In ServiceInterface, raised after a successful save, save-and-reset, reset or factory reset;
    /// SaveToController with notify false and ApplyPermanently do not raise it.
    /// </summary>
    event Action<ActionEventArgs> ActionCompleted;

    Task LoadFromController();
    Task SaveToController(bool notify = true);
    Task SaveAndResetController();
    Task ResetController();
    Task ResetControllerDefaults();
    Task EnableController();
    Task DisableController();
    Task ApplyPermanently();

    #endregion

    #region Models

    StatusModel GetStatusModel();
    DriveConfiguration GetDriveConfiguration();
    Models.BasicConfiguration GetBasicConfiguration();
    ComponentSelection GetComponentSelectionModel();
    DashboardWizard GetDashboardWizard();
    Models.FileWizard.FileWizard GetFileWizard();
    Models.FileWizard.SystemReport GetSystemReport();
    Connection GetConnectionNew();
    ControllerEnableSettings GetControllerEnableSettings();
    DrivePrerequisites GetDrivePrerequisites();
    FinalizeWizard GetFinalizeNew();
    InitializationWizard GetInitializationWizardNew();
    LimitSwitchConfiguration GetLimitSwitchConfiguration();
    MotorConfiguration GetMotorConfiguration();
    NullPointSelection GetNullPointSelection();
    ReferenceDriveSettings GetReferenceDriveSettings();
    Models.InitialOperationNew.RegulatorCalibration GetRegulatorCalibrationNew();
    DigitalInput GetDigitalInput();
    DigitalOutput GetDigitalOutput();
    AnalogInput GetAnalogInput();
    AnalogOutput GetAnalogOutput();
    CANOpen GetCANOpen();
    Ethernet GetEthernet();
    Profibus GetProfibus();
    AngleTransmitter GetAngleTransmitter();
    BrakingResistance GetBrakingResistance();
    CommandLine GetCommandLine();
    MotorBrake GetMotorBrake();
    Platform GetPlatform();
    PowerFactorControl GetPowerFactorControl();
    Regulator GetRegulator();
    RegulatorUnlock GetRegulatorUnlock();
    ErrorManagement GetErrorManagement();
    SafetyModule GetSafetyModule();
    SafetyMonitoring GetSafetyMonitoring();
    SafetyParameters GetSafetyParameters();
    Models.Positioning.ReferenceDrive GetReferenceDrive();
    TestDrive GetTestDrive();
    CourseProgram GetCourseProgram();
    Oscilloscope GetOscilloscope();
    IOMonitor GetIOMonitor();
    AnalogMonitor GetAnalogMonitor();
    ActualValues GetActualValues();

    #endregion

    #region Parameters, subscriptions and fieldbus

    /// <summary>
    /// Carries the index, subindex and read data of a changed register.
    /// </summary>
    event Action<RegisterChangedInfo> RegisterUpdated;
    event Action<TelegramEventArgs> TelegramUpdated;
    event Action<TelegramStructure> TelegramStructureChanged;

    /// <summary>
    /// A subscription can be made through a page's data object or by raw object id, each with an
    /// interval in milliseconds and a history flag; Unsubscribe takes the same two forms.
    /// </summary>
    void Subscribe(DataObject dataObject, int intervalMs, bool sendHistory);
    void Subscribe(ComObjectType id, int intervalMs, bool sendHistory);
    void Unsubscribe(DataObject dataObject);
    void Unsubscribe(ComObjectType id);
    /// <summary>
    /// Command-line access goes by raw index and subindex; the write input also carries the data
    /// size and a WriteDirectly flag.
    /// </summary>
    Task<CommandLineResult> ReadVariableObject(short index, byte subIndex);
    Task WriteVariableObject(CommandLineInput input);
    void SimulateAnalogInput(AnalogIn input, double voltage);
    void SimulateDigitalInput(uint bitmask);
    Task DeactivateAllBusSystems();
    /// <summary>
    /// Both feed-constant setters return a LogErrorCodes result for the caller to check.
    /// </summary>
    Task<LogErrorCodes> SetCANFeedConstant(double feedConstant);
    Task<LogErrorCodes> SetProfibusFeedConstant(double feedConstant);
    Task RefreshProfibus(bool hasProfinet);
    void SubscribeTelegram();
    void UnsubscribeTelegram();
    Task<TelegramStructure> GetTelegramStructure(ProfiBusTelegramType telegram);
    Task EditTelegramStructure(ProfiBusTelegramType telegram, ProfiBusDataSlot slot, ProfiBusPNU pnu, int subIndex);
    IEnumerable<PNUDescription> GetPossiblePNUs();

    #endregion

    #region Movement and referencing

    event Action ClearanceError;
    event Action ClearanceNeeded;
    event Action ReferenceNeeded;

    /// <summary>
    /// Only the mode is required; position, speed and acceleration default to 0 and the three flags
    /// to false, and the result is a LogErrorCodes value.
    /// </summary>
    Task<LogErrorCodes> SendMovementCommand(MovementMode mode, double position = 0, double speed = 0, double acceleration = 0,
        bool sendAlways = false, bool sendWithBreak = false, bool run = false);
    Task SetZeroPoint(double offset, ReferenceMethod method, bool correctWaypoints);
    Task StartReferencingCurrentlySelected();
    Task SaveNullPointInEncoder();
    Task LoadNullPointFromEncoder();
    Task DeleteNullPointFromEncoder();
    MotorData GetCurrentMotor();

    #endregion

    #region Setup and initial operation

    Task ApplySelectedComponents(string imdFile, bool isCantilever);
    Task ApplyChangedComponents(int linearUnit, int gearBox, int motor, int limitSwitch, bool isCantilever);
    Task ApplyLimitSwitch(int productNumber);
    Task SetMotorConfiguration(ApplicationType type, int motorSpot, bool isDirectionInverted);
    Task ApplySafetyModule();
    Task CompleteInitialization();
    Task ResetInitialization();
    Task ResetAndOpenImdFile(string path);

    #endregion

    #region Positions

    event Action<PositionInfo> PositionChanged;

    Task<PositionData> GetPositionData(int index);
    Task SetPositionData(PositionData position);
    void MapPositionInfo(PositionInfo info, PositionData position);
    Task DeletePosition(int index);
    Task DeleteAllPositions();
    Task ResetPosition(int index);

    #endregion

    #region Oscilloscope

    /// <summary>
    /// The oscilloscope reads a data object's value in one of two forms, double or uint, once per
    /// call.
    /// </summary>
    Task<double> GetDoubleValueForOscilloscope(DataObject dataObject);
    Task<uint> GetUintValueForOscilloscope(DataObject dataObject);

    #endregion

    #region Errors and files

    event Action<List<string>> ErrorsReported;
    event Action FileLoadingError;
    event Action FileSavingError;
    event Action UnsupportedFileVersion;

    Task<ErrorBufferModel> GetErrors();
    Task ClearAllErrors();
    Task DumpErrors();
    IEnumerable<string> GetCurrentErrorCodes();
    /// <summary>
    /// The three flags name the parts of the file to load: product info, controller settings and
    /// positions.
    /// </summary>
    Task OpenFromFile(string path, bool productInfo, bool controllerSettings, bool positions);
    Task SaveToFile(string path);
    Task ReadFromSDCard();
    Task SaveToSDCard();

    #endregion

    #region Firmware

    /// <summary>
    /// Starting returns an int; progress is read through a separate getter, and cancelling returns
    /// nothing to await.
    /// </summary>
    Task<int> StartFirmwareUpdate(string fileName);
    int GetFirmwareUpdateProgress();
    void CancelFirmwareUpdate();

    #endregion
}
