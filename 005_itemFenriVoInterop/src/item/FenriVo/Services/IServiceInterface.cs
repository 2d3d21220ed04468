using item.EvsaLin;
using item.FenriVo.Interop;
using item.FenriVo.Models;
using item.FenriVo.Models.Dashboard;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Models.Parameters.Interop;
using item.FenriVo.Models.Parameters.IO;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Models.Parameters.Safety;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Models.SidebarItems;

namespace item.FenriVo.Services;

/// <summary>
/// The one service between the GUI and the controller core: connection, controller commands and
/// the models the pages show (one shared instance each, bound to the controller objects).
/// </summary>
public interface IServiceInterface
{
    #region Connection

    event Action Connected;
    event Action Disconnected;
    event Action UnsupportedController;
    event Action ConnectionFailed;
    event Action DataLoaded;
    event Action<string> LoadingStarted;
    event Action LoadingEnded;
    event Action<string, LogErrorCodes, ComError?, ComObjectType?> TransmissionError;
    event Action InvalidReception;

    bool IsConnected { get; }

    Task Connect(ComDeviceType device, bool userInitiated = true);
    Task Connect(string url, bool userInitiated);
    Task ConnectLab(int axisId, string user, string pass, string token);
    Task Disconnect();
    void WorkOffline();
    Task<IEnumerable<ConnectionInfo>> FindILMUByAutoIP();
    Task<IPConfig> GetIPConfig();
    string GetDriverInfo();
    void SetObjectServiceLanguage(string twoLetterIsoName);

    #endregion

    #region Controller commands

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
}
