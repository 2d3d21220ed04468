using item.Logger;
using System;
using System.Collections.Generic;

namespace item.ControllerCore
{
    /// <summary>
    /// Interface zur Kommunikation mit einem item Elektronik Endstufelementcontroller
    /// </summary>
    public interface IControllerCore : IDisposable
    {
        #region Porperties

        /// <summary>
        /// Der Controllername
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Die Seriennummer des Controllers
        /// </summary>
        uint SerialNumber { get; }

        /// <summary>
        /// Der Controllertyp (z.B. item iMS 6A)
        /// </summary>
        string ControllerType { get; }

        /// <summary>
        /// Die Hardwareversion des Controllers
        /// </summary>
        string ControllerHardware { get; }

        /// <summary>
        /// Die Firmwareversion des Controllers
        /// </summary>
        string ControllerSoftwareVersion { get; }

        /// <summary>
        /// The currently active mode of operation of the controller
        /// </summary>
        BetriebsArt BetriebsArt { get; }


        /// <summary>
        /// Informationen zur aktuellen Verbindung des Controllers
        /// </summary>
        ConnectionURL ConnectInfo { get; }

        /// <summary>
        /// Der aktuelle Verbindungsstatus
        /// </summary>
        ComStatus ComStatus { get; }

        /// <summary>
        /// Gibt an ob der Controller verbunden ist
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Die aktuelle Bewegungsart des Antriebs
        /// </summary>
        MovementMode MovementMode { get; }

        /// <summary>
        /// Der Statuscode den ein Bewegungsbefehl zurückmelden kann (Info im System Status Wort)
        /// </summary>
        MovementStatus MovementStatus { get; }

        /// <summary>
        /// Die Fehlercodes im Lesbaren String Format
        /// </summary>
        List<string> CurrentErrorCodes { get; }

        /// <summary>
        /// Gibt an ob der Controller einen Fehler hat
        /// </summary>
        bool HasError { get; }

        /// <summary>
        /// Die Liste der verfügbaren Sprachen
        /// </summary>
        List<Translation.LanguageModel> Languages { get; }

        /// <summary>
        /// Der MOK Status Code
        /// </summary>
        IdentMOKStatus IdentMOKStatus { get; }

        /// <summary>
        /// Der MOK Error Code
        /// </summary>
        IdentMOKError IdentMOKError { get; }

        /// <summary>
        /// Answer from ilmu51 (readStatus) to be read by the GUI
        /// </summary>
        StatusWord ILMUStatus { get; }


        /// <summary>
        /// Erfragt die Abfrague-Intervall und Setzen auf erfragtes Intervall.
        /// </summary>
        double AlwaysReadInterval { get; set; }

        /// <summary>
        /// Prozentsatz der positionscache gefüllt
        /// </summary>
        int PositionCachePercentage { get; }

        /// <summary>
        /// Is set when task has started an input simulation
        /// </summary>
        bool IsInputSimulated { get; set; }

        /// <summary>
        /// Scaling of analog channel 0 settable for older controllers where this isn't part of the calibration...
        /// </summary>
        double AOUTSCALE0 { get; set; }

        /// <summary>
        /// Scaling of analog channel 1 settable for older controllers where this isn't part of the calibration...
        /// </summary>
        double AOUTSCALE1 { get; set; }
        #endregion Porperties

        #region Events

        /// <summary>
        /// Gibt an, dass die Geräteart: ItmIf_GeraeteartenCode_MOTORSTEUERUNGMIT_MESSFAHRT_BREMSE
        /// </summary>
        event Action<ControllerCore> ControllerNotSupported;

        /// <summary>
        /// Wird ausgelöst wenn der Controller verbunden wurde
        /// </summary>
        event Action<ControllerCore> Connected;

        /// <summary>
        /// Wird ausgelöst sobald die Verbindung des Controllers abbricht
        /// </summary>
        event Action<ControllerCore> Disconnected;

        /// <summary>
        /// Wird ausgelöst sobald der Status der Verbindung des Controllers verändert wurde
        /// </summary>
        event Action<ControllerCore> ConnectStatusChanged;

        event Action<ControllerCore, List<SubscriptionDataPoint>> DataHistoryChanged;

        /// <summary>
        /// Wird ausgelöst wenn der Controller Fehler an den PC meldet.
        /// </summary>
        event Action<ControllerCore, List<string>> ErrorsReported;

        /// <summary>
        /// Diese Methode überträgt die Werte, die von der Abo-Klasse angefordert werden vom Comport(eine neue Anfrage)
        /// </summary>
        event Action<ControllerCore, ComObjectValue, uint, ComObjectType> ArrayRegisterChanged;



        /// <summary>
        /// Wird ausgelöst wenn ein Register im Geraet sich veraendert hat.
        /// </summary>
        event Action<ControllerCore, ComObjectValue> RegisterChanged;


        /// <summary>
        /// Wird ausgelöst wenn der Controller einen neuenBewegungsstatus vom Status Wort mitteilt
        /// </summary>
        event Action<ControllerCore> MovementStatusChanged;


        /// <summary>
        /// Wird ausgelöst wenn ein Profi-Bustelegramm versendet wurde
        /// </summary>
        event Action<ControllerCore, TelegramPackage> TelegramDataSend;

        /// <summary>
        /// Wird ausgelöst wenn ein Telegrammstruktur geändert wurde.
        /// </summary>
        event Action<ControllerCore, TelegramStructure> TelegramStructureChanged;

        /// <summary>
        /// Gibt nach jedem Config-Adapter-Read Abschluss den aktuellen Status zurück.
        /// </summary>
        event Action<ControllerCore, ILMUStatusEventArgs> StatusChanged;

        /// <summary>
        /// Wird ausgelöst wenn der Antrieb oder das Getriebe geändert wurde
        /// </summary>
        event Action<ControllerCore, itemProductsList.GearboxUnitData> GearboxChanged;

        /// <summary>
        /// Wird ausgelöst wenn die Spindel geändert wurde
        /// </summary>
        event Action<ControllerCore, itemProductsList.LinearUnitData> LMUChanged;

        /// <summary>
        /// Wird ausgelöst wenn der Motor geändert wurde
        /// </summary>
        event Action<ControllerCore, itemProductsList.MotorData> MotorChanged;

        /// <summary>
        /// Wird ausgelöst wenn der Temperatursensor geändert wurde
        /// </summary>
        event Action<ControllerCore, itemProductsList.TempSensorData> TempSensorChanged;

        /// <summary>
        /// Wird ausgelöst wenn der Endlagenschalter geändert wurde
        /// </summary>

        event Action<ControllerCore, itemProductsList.LimitSwitchData> LimitSwitchChanged;

        /// <summary>
        /// Wird ausgelöst wenn der Controller geändert wurde
        /// </summary>
        event Action<ControllerCore, itemProductsList.ControllerData> ControllerChanged;

        /// <summary>
        /// Wird ausgelöst wenn eine neue Meldung im Programm loggen soll
        /// </summary>
        event Action<ControllerCore, LogMessageEventArgs> LogMessage;


        /// <summary>
        /// Called from within the script engine
        /// </summary>
        event Action<ControllerCore, ScriptEngine.ScriptSignal> ScriptSignal;

        /// <summary>
        /// Called from within the script engine
        /// </summary>
        event Action<ControllerCore, LogMessageEventArgs> LogScriptOutput;

        event Action<ControllerCore, int> PositionCachePercentageChanged;

        event Action<ControllerCore, PositionInfo> PositionChanged;

        event Action<ControllerCore, object> BeforeConfigurationLoad;

        #endregion Events

        #region DHCP
        /// <summary>
        /// Die verfügbaren Geräte anhand des automatisch generierten IPs datenbankabgleich
        /// </summary>
        /// <returns></returns>

        System.Threading.Tasks.Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareByAutoIPAsync();

        /// <summary>
        /// Die verfügbaren Geräte anhand des automatisch generierten IPs datenbankabgleich
        /// </summary>
        /// <returns></returns>
        Dictionary<string, ConnectionInfo> DetectILMUHardwareByAutoIP();

        ///<summary>
        ///Ermittelt verfügbaren iLMU Hardware
        ///</summary>
        ///<returns></returns>
        System.Threading.Tasks.Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareAsync(List<string> IP, List<int> Port);

        /// <summary>
        /// Die verfügbaren Geräte anhand eines IP-Ranges und einer Portnumber
        /// </summary>
        /// <returns></returns>
        Dictionary<string, ConnectionInfo> DetectILMUHardware(List<string> IP, List<int> Port);

        /// <summary>
        /// Öffnet ein Auswahlfenster nach Controller wo mind. eine der Verbindungsart (IP, Seriell, USB) zur Auswahl steht.
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<ConnectionInfo> FindILMUHardwareAsync(List<string> IP, List<int> Port, uint Serial);

        /// <summary>
        /// Öffnet ein Auswahlfenster nach Controller wo mind. eine der Verbindungsart (IP, Seriell, USB) zur Auswahl steht.
        /// </summary>
        /// <returns></returns>
        ConnectionInfo FindILMUHardware(List<string> IP, List<int> Port, uint Serial);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="URL">Die URL zum checken</param>
        /// <param name="Serial">Die Seriennummer vom zu suchenden Device</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<bool> ExistsSerialAtURLAsync(string URL, uint Serial);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="URL">Die URL zum checken</param>
        /// <param name="Serial">Die Seriennummer vom zu suchenden Device</param>
        /// <returns></returns>
        bool ExistsSerialAtURL(string URL, uint Serial);

        #endregion

        #region Controller Verbindung herstellen

        /// <summary>
        /// Verbindet den Controller mit dem PC
        /// </summary>
        /// <param name="ConnectMethod"></param>
        /// <param name="UDP_IPAddress"></param>
        /// <param name="UDP_Port"></param>
        /// <param name="COMPort"></param>
        /// <param name="USBIndex"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> ConnectAsync(ComDeviceType ConnectMethod = ComDeviceType.AUTO, string UDP_IPAddress = "192.168.0.82", int UDP_Port = 8802, string COMPort = "AUTO", int USBIndex = 0);

        /// <summary>
        /// Verbindet den Controller mit dem PC
        /// </summary>
        /// <param name="ConnectMethod"></param>
        /// <param name="UDP_IPAddress"></param>
        /// <param name="UDP_Port"></param>
        /// <param name="COMPort"></param>
        /// <param name="USBIndex"></param>
        /// <returns></returns>
        LogErrorCodes Connect(ComDeviceType ConnectMethod = ComDeviceType.AUTO, string UDP_IPAddress = "192.168.0.82", int UDP_Port = 8802, string COMPort = "AUTO", int USBIndex = 0);

        /// <summary>
        /// Öffnet eine Verbindung zu einem Remotecontroller
        /// </summary>
        /// <param name="IPAddress"></param>
        /// <param name="Port"></param>
        /// <param name="AxisID"></param>
        /// <param name="UserName"></param>
        /// <param name="UserPass"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> ConnectRemoteAsync(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token);

        /// <summary>
        /// Öffnet eine Verbindung zu einem Remotecontroller
        /// </summary>
        /// <param name="IPAddress"></param>
        /// <param name="Port"></param>
        /// <param name="AxisID"></param>
        /// <param name="UserName"></param>
        /// <param name="UserPass"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        LogErrorCodes ConnectRemote(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token);

        /// <summary>
        /// Verbindet den Controller mit dem PC
        /// </summary>
        /// <param name="ConnectURL"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> ConnectAsync(string ConnectURL);

        /// <summary>
        /// Verbindet den Controller mit dem PC
        /// </summary>
        /// <param name="ConnectURL"></param>
        /// <returns></returns>
        LogErrorCodes Connect(string ConnectURL);

        /// <summary>
        /// Trennt die Verbindung zum Controller
        /// </summary>
        System.Threading.Tasks.Task<LogErrorCodes> DisconnectAsync();

        /// <summary>
        /// Trennt die Verbindung zum Controller
        /// </summary>
        LogErrorCodes Disconnect();

        /// <summary>
        /// Starte den DHCP Server und erlaubt IP Zuweisung vom Controller
        /// </summary>
        void StartDHCPServer();

        /// <summary>
        /// Stoppe den DHCP Server
        /// </summary>
        void StopDHCPServer();

        /// <summary>
        /// Gibt alle wichtigen Informationen über den verwendeten Treiber zurück
        /// </summary>
        /// <returns></returns>
        string GetDeviceDriverInfo();
        #endregion Controller Verbindung herstellen

        #region Fehler verwalten

        /// <summary>
        /// Löscht alle Warnungen und Fehler im Controller
        /// </summary>
        System.Threading.Tasks.Task<LogErrorCodes> ClearWarningsAndErrorsAsync();

        /// <summary>
        /// Löscht alle Warnungen und Fehler im Controller
        /// </summary>
        LogErrorCodes ClearWarningsAndErrors();

        /// <summary>
        /// Sicherung der Fehler im iMLC16 
        /// </summary>
        System.Threading.Tasks.Task<LogErrorCodes> DumpErrorsAsync();

        /// <summary>
        /// Sicherung der Fehler im iMLC16 
        /// </summary>
        LogErrorCodes DumpErrors();

        /// <summary>
        /// Auslesen der Fehler im iMLC16 
        /// </summary>
        System.Threading.Tasks.Task<ErrorDump> ReadErrorDumpAsync();

        /// <summary>
        /// Auslesen der Fehler im iMLC16 
        /// </summary>
        ErrorDump ReadErrorDump();



        #endregion Fehler verwalten

        #region language functions


        bool SetLanguage(string LanguageID);

        #endregion language functions

        #region Com Objekt informationen

        List<ComObjectValue> GetComObjectList();
        List<PositionInfo> GetPositionDataList();

        /// <summary>
        /// Setzt die Einheit für ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <param name="UnitType"></param>
        void SetComObjectUnit(ComObjectType ObjectType, ComUnitType UnitType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<ComObjectValue> GetComObjectAsync(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        ComObjectValue GetComObject(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<string> GetComObjectTextAsync(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        string GetComObjectText(ComObjectType ObjectType);

        /// <summary>
        /// Gibt die aktuell verwendete Einheit im Com Objekt am Controller zurück
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        string GetComObjectUnit(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<object> GetComObjectValueAsync(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        object GetComObjectValue(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        T GetComObjectValue<T>(ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="index"></param>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<string> GetComObjectTextAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="index"></param>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        string GetComObjectText(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="index"></param>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<object> GetComObjectValueAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="index"></param>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        object GetComObjectValue(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="index"></param>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="index"></param>
        /// <param name="ObjectType"></param>
        /// <returns></returns>
        T GetComObjectValue<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="index"></param>
        /// <param name="subindex"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<int> GetComObjectValueAsync(int index, int subindex);

        /// <summary>
        /// Liest ein Registerobjekt
        /// </summary>
        /// <param name="index"></param>
        /// <param name="subindex"></param>
        /// <returns></returns>
        int GetComObjectValue(int index, int subindex);

        bool IsDinEnabled(int din);

        #endregion Com Objekt informationen

        #region Com Objekt aktionen

        /// <summary>
        /// Simulate a digital input. this is done by writing into a special register...
        /// </summary>
        /// <param name="Which"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> SimulateDigitalInputAsync(DigitalIn Which, bool Value);

        /// <summary>
        /// Simulate a digital input. this is done by writing into a special register...
        /// </summary>
        /// <param name="Which"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        LogErrorCodes SimulateDigitalInput(DigitalIn Which, bool Value);

        /// <summary>
        /// Simulate a digital input. this is done by writing into a special register...
        /// </summary>
        /// <param name="Bitmask"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> SimulateDigitalInputAsync(uint Bitmask);

        /// <summary>
        /// Simulate a digital input. this is done by writing into a special register...
        /// </summary>
        /// <param name="Bitmask"></param>
        /// <returns></returns>
        LogErrorCodes SimulateDigitalInput(uint Bitmask);

        /// <summary>
        /// Simulate an analog input. this is done by writing into a special register...
        /// </summary>
        /// <param name="Which"></param>
        /// <param name="Voltage"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> SimulateAnalogInputAsync(AnalogIn Which, double Voltage);

        /// <summary>
        /// Simulate an analog input. this is done by writing into a special register...
        /// </summary>
        /// <param name="Which"></param>
        /// <param name="Voltage"></param>
        /// <returns></returns>
        LogErrorCodes SimulateAnalogInput(AnalogIn Which, double Voltage);

        /// <summary>
        /// Schreibt einen Wert in einen Register- oder Com-Objekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <param name="Value"></param>
        System.Threading.Tasks.Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectType, object Value);

        /// <summary>
        /// Schreibt einen Wert in einen Register- oder Com-Objekt
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <param name="Value"></param>
        LogErrorCodes WriteComObject(ComObjectType ObjectType, object Value);

        System.Threading.Tasks.Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object Value);

        LogErrorCodes WriteComObject(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object Value);

        System.Threading.Tasks.Task<LogErrorCodes> WriteComObjectAsync(int index, int subindex, int DataSize, int Value);

        LogErrorCodes WriteComObject(int index, int subindex, int DataSize, int Value);

        #endregion Com Objekt aktionen

        #region RAM Caching

        /// <summary>
        /// Deletes the ram position cache array situated on the controller 
        /// </summary>
        /// <returns></returns>
        LogErrorCodes DeleteRAMCache();

        /// <summary>
        /// Reads out the RAM position cache array situated on the controller 
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<uint?> ReadRAMCacheAsync(int Index);

        /// <summary>
        /// Reads out the RAM position cache array situated on the controller 
        /// </summary>
        /// <returns></returns>
        uint? ReadRAMCache(int Index);

        /// <summary>
        /// Reads out the RAM position cache array situated on the controller 
        /// </summary>
        /// <returns></returns>
        uint[] ReadRAMCache();

        /// <summary>
        /// Reads out certain parts of the RAM position cache array situated on the controller 
        /// </summary>
        /// <returns></returns>
        uint[] ReadRAMCache(int Index, int Count);

        /// <summary>
        /// Writes back the RAM position cache array 
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> WriteRAMCacheAsync(uint[] SrcBuffer, int TgtIndex, int Count, int SrcIndex = 0);

        /// <summary>
        /// Writes back the RAM position cache array 
        /// </summary>
        /// <returns></returns>
        LogErrorCodes WriteRAMCache(uint[] SrcBuffer, int TgtIndex, int Count, int SrcIndex = 0);

        #endregion RAM Caching

        #region Teach-In Positionsverwaltung

        /// <summary>
        /// Schreibt einen Teach-In Satz in den Controller
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="PositionData"></param>
        /// <param name="sic">Speichert die Position auf dem Controller sofort</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> WritePositionDataAsync(int Index, PositionInfo PositionData, bool sic = false);

        /// <summary>
        /// Schreibt einen Teach-In Satz in den Controller
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="PositionData"></param>
        /// <param name="sic">Speichert die Position auf dem Controller sofort</param>
        /// <returns></returns>
        LogErrorCodes WritePositionData(int Index, PositionInfo PositionData, bool sic = false);

        System.Threading.Tasks.Task<PositionInfo> ReadPositionAsync(int Index);

        PositionInfo ReadPosition(int Index);


        System.Threading.Tasks.Task<PositionInfo> ReadPositionIfValidAsync(int Index);

        PositionInfo ReadPositionIfValid(int Index);

        /// <summary>
        /// Löscht eine Position aus dem Controller
        /// </summary>
        /// <param name="Index"></param>
        System.Threading.Tasks.Task<LogErrorCodes> DeletePositionAsync(int Index);

        /// <summary>
        /// Löscht eine Position aus dem Controller
        /// </summary>
        /// <param name="Index"></param>
        LogErrorCodes DeletePosition(int Index);

        /// <summary>
        /// Löscht alle Positionen
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> DeleteAllPositionsAsync();

        /// <summary>
        /// Löscht alle Positionen
        /// </summary>
        /// <returns></returns>
        LogErrorCodes DeleteAllPositions();

        /// <summary>
        /// Alle Positionen werden um ein angegebenen Wert verschoben
        /// </summary>
        /// <param name="Offset"></param>
        System.Threading.Tasks.Task<LogErrorCodes> OffsetAllPositionsAsync(double Offset);

        /// <summary>
        /// Alle Positionen werden um ein angegebenen Wert verschoben
        /// </summary>
        /// <param name="Offset"></param>
        LogErrorCodes OffsetAllPositions(double Offset);

        System.Threading.Tasks.Task<LogErrorCodes> ResetPositionAsync(int Index);

        LogErrorCodes ResetPosition(int Index);

        System.Threading.Tasks.Task<LogErrorCodes> SetPositionAsync(int PositionIndex, PositioningMode Modus, double Ziel, double Speed, double Accel, double Ruck = 5.0f, int Successor1 = -1, int Successor2 = -1, double EndSpeed = 0.0f);

        LogErrorCodes SetPosition(int PositionIndex, PositioningMode Modus, double Ziel, double Speed, double Accel, double Ruck = 5.0f, int Successor1 = -1, int Successor2 = -1, double EndSpeed = 0.0f);

        System.Threading.Tasks.Task<bool> IsPositionValidAsync(int Index);

        bool IsPositionValid(int Index);

        System.Threading.Tasks.Task<List<int>> GetReferencingPositionsAsync(int PositionIndex, bool IncludeInvalidPositions = false);

        List<int> GetReferencingPositions(int PositionIndex, bool IncludeInvalidPositions = false);

        System.Threading.Tasks.Task<Tuple<UInt32, UInt32>> GetPositionSuccessorsAsync(int PositionIndex);

        Tuple<UInt32, UInt32> GetPositionSuccessors(int PositionIndex);

        System.Threading.Tasks.Task<LogErrorCodes> SetPositionSuccessorsAsync(int PositionIndex, int Successor1 = -1, int Successor2 = -1);

        LogErrorCodes SetPositionSuccessors(int PositionIndex, int Successor1 = -1, int Successor2 = -1);

        System.Threading.Tasks.Task<LogErrorCodes> SetPositionControlwordBitAsync(int PositionIndex, PositionControlword Bit, bool IsSet);

        LogErrorCodes SetPositionControlwordBit(int PositionIndex, PositionControlword Bit, bool IsSet);

        System.Threading.Tasks.Task<LogErrorCodes> SetPositionControlword2BitAsync(int PositionIndex, PositionControlword2 Bit, bool IsSet);

        LogErrorCodes SetPositionControlword2Bit(int PositionIndex, PositionControlword2 Bit, bool IsSet);

        System.Threading.Tasks.Task<LogErrorCodes> SetPositionSuccessorModeAsync(int PositionIndex, SuccessorMode mode);

        LogErrorCodes SetPositionSuccessorMode(int PositionIndex, SuccessorMode mode);

        System.Threading.Tasks.Task<LogErrorCodes> OffsetPositionPositionAsync(int PositionIndex, double Offset);

        LogErrorCodes OffsetPositionPosition(int PositionIndex, double Offset);

        #endregion Teach-In Positionsverwaltung

        #region Telegramme bearbeiten

        System.Threading.Tasks.Task<LogErrorCodes> EditTelegramStructureAsync(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex);

        LogErrorCodes EditTelegramStructure(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex);

        System.Threading.Tasks.Task<TelegramStructure> GetTelegramStructureAsync(ProfiBusTelegramType TelegramIndex);

        TelegramStructure GetTelegramStructure(ProfiBusTelegramType TelegramIndex);

        string GetTelegramPNUName(ProfiBusPNU PNU, int SubIndex);

        List<PNUDescription> GetPossiblePNUs();

        PNUDescription GetTelegramPNUDescription(ProfiBusPNU PNU, int SubIndex);

        #endregion Telegramme bearbeiten

        #region Konfigurationsdaten

        itemProductsList.GearboxUnitData GetCurrentGearboxData();

        itemProductsList.LinearUnitData GetCurrentLMUData();

        itemProductsList.MotorData GetCurrentMotorData();

        itemProductsList.TempSensorData GetCurrentTempSensorData();

        itemProductsList.LimitSwitchData GetCurrentLimitSwitchData();


        System.Threading.Tasks.Task<List<itemProductsList.ModuleData>> GetCurrentModuleDataAsync();

        List<itemProductsList.ModuleData> GetCurrentModuleData();

        itemProductsList.ControllerData GetCurrentControllerData();

        itemProductsList.GearboxUnitData GetGearboxUnitData(int UnitNr);

        itemProductsList.LinearUnitData GetLinearUnitData(int UnitNr);

        itemProductsList.MotorData GetMotorData(int MotorNr);

        itemProductsList.TempSensorData GetTempSensorData(int SensorNr);

        itemProductsList.LimitSwitchData GetLimitSwitchData(int SwitchNr);

        itemProductsList.ModuleData GetModuleData(int ModuleNr);

        itemProductsList.ControllerData GetControllerData(int ControllerNr);

        itemProductsList.DriveSetData GetDriveSetData(int DriveSetNr);

        List<itemProductsList.MotorData> GetMotorList();

        List<itemProductsList.TempSensorData> GetTempSensorList();

        List<itemProductsList.LinearUnitData> GetLinearUnitList();

        List<itemProductsList.GearboxUnitData> GetGearboxList();

        List<itemProductsList.LimitSwitchData> GetLimitSwitchList();

        List<itemProductsList.ModuleData> GetModuleList();

        List<itemProductsList.ControllerData> GetControllerList();

        #endregion Konfigurationsdaten

        #region Funktionen ausführen

        System.Threading.Tasks.Task<LogErrorCodes> LoadiMSiMDFileAsync(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true);

        LogErrorCodes LoadiMSiMDFile(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true);

        System.Threading.Tasks.Task<LogErrorCodes> SaveiMSiMDFileAsync(string Filename, int Version = 2);

        LogErrorCodes SaveiMSiMDFile(string Filename, int Version = 2);

        /// <summary>
        /// Daten lesen von SD-Karte in den Controller uebertragen
        /// </summary>
        System.Threading.Tasks.Task<LogErrorCodes> ReadFromSDCardAsync();

        /// <summary>
        /// Daten lesen von SD-Karte in den Controller uebertragen
        /// </summary>
        LogErrorCodes ReadFromSDCard();

        /// <summary>
        /// Daten schreiben von Controller auf SD-Karte
        /// </summary>
        System.Threading.Tasks.Task<LogErrorCodes> SaveToSDCardAsync();

        /// <summary>
        /// Daten schreiben von Controller auf SD-Karte
        /// </summary>
        LogErrorCodes SaveToSDCard();

        /// <summary>
        /// Befehle an den Controller schicken
        /// </summary>
        /// <param name="Command"></param>
        System.Threading.Tasks.Task<LogErrorCodes> SendDeviceCommandToControllerAsync(IlmuCmd Command);

        /// <summary>
        /// Befehle an den Controller schicken
        /// </summary>
        /// <param name="Command"></param>
        LogErrorCodes SendDeviceCommandToController(IlmuCmd Command);

        /// <summary>
        /// Fährt eine bestimmte Bewegungsart am Controller an, die beim Controller erst einmal falsch ist, keine Werte im SSW !!!
        /// </summary>
        /// <param name="Movement"></param>
        /// <param name="Position"></param>
        /// <param name="Speed"></param>
        /// <param name="Acceleration"></param>
        /// <param name="Mode"></param>
        /// <param name="ForceMode"></param>
        System.Threading.Tasks.Task<LogErrorCodes> SendMovementCommandToControllerAsync(MovementMode Movement, double Position = 0, double Speed = 0, double Acceleration = 0, PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true);

        /// <summary>
        /// Fährt eine bestimmte Bewegungsart am Controller an, die beim Controller erst einmal falsch ist, keine Werte im SSW !!!
        /// </summary>
        /// <param name="Movement"></param>
        /// <param name="Position"></param>
        /// <param name="Speed"></param>
        /// <param name="Acceleration"></param>
        /// <param name="Mode"></param>
        /// <param name="ForceMode"></param>
        LogErrorCodes SendMovementCommandToController(MovementMode Movement, double Position = 0, double Speed = 0, double Acceleration = 0, PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true);

        /// <summary>
        /// Stoppt die Motorbewegung unabhängig von der anderen Stopdefinition mit einer idealen Rampe
        /// </summary>
        System.Threading.Tasks.Task<LogErrorCodes> SendMovementStopToControllerAsync();

        /// <summary>
        /// Stoppt die Motorbewegung unabhängig von der anderen Stopdefinition mit einer idealen Rampe
        /// </summary>
        LogErrorCodes SendMovementStopToController();

        /// <summary>
        /// Sendet ein Kommando an den Encoder
        /// </summary>
        /// <param name="cmd"></param>
        System.Threading.Tasks.Task<LogErrorCodes> SendEncoderCommandAsync(EncoderCommand cmd);

        /// <summary>
        /// Sendet ein Kommando an den Encoder
        /// </summary>
        /// <param name="cmd"></param>
        LogErrorCodes SendEncoderCommand(EncoderCommand cmd);

        /// <summary>
        /// Startet die Bahnplanung oder die Messfahrt am Controller die durch false beendet wird
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<LogErrorCodes> StartReferencingAsync(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, bool ForceMode = true);

        /// <summary>
        /// Startet die Bahnplanung oder die Messfahrt am Controller die durch false beendet wird
        /// </summary>
        /// <returns></returns>
        LogErrorCodes StartReferencing(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, bool ForceMode = true);


        System.Threading.Tasks.Task<LogErrorCodes> SetAnalogOutputAsync(AnalogOut Which, double Voltage);

        LogErrorCodes SetAnalogOutput(AnalogOut Which, double Voltage);

        System.Threading.Tasks.Task<LogErrorCodes> SetDigitalOutputAsync(DigitalOut Which, bool Value);

        LogErrorCodes SetDigitalOutput(DigitalOut Which, bool Value);

        #endregion Funktionen ausführen

        #region WaitFor

        System.Threading.Tasks.Task<LogErrorCodes> WaitForMovementStartAndEndAsync(int TimeoutMS, double Endpos);

        LogErrorCodes WaitForMovementStartAndEnd(int TimeoutMS, double Endpos);


        System.Threading.Tasks.Task<LogErrorCodes> WaitForPowerStageToggleOffAsync(int TimeoutMS);

        LogErrorCodes WaitForPowerStageToggleOff(int TimeoutMS);

        System.Threading.Tasks.Task<LogErrorCodes> WaitForPowerStageToggleOnAsync(int TimeoutMS);

        LogErrorCodes WaitForPowerStageToggleOn(int TimeoutMS);

        System.Threading.Tasks.Task<LogErrorCodes> WaitForPowerStageToggleOnAndThenOffAsync(int TimeoutMS);

        LogErrorCodes WaitForPowerStageToggleOnAndThenOff(int TimeoutMS);

        System.Threading.Tasks.Task<LogErrorCodes> WaitForReferencingOnAndThenOffAsync(int TimeoutMS);

        LogErrorCodes WaitForReferencingOnAndThenOff(int TimeoutMS);

        System.Threading.Tasks.Task<LogErrorCodes> WaitForOperatingModeToggleAsync(int TimeoutMS, BetriebsArt DesiredOperatingMode);

        LogErrorCodes WaitForOperatingModeToggle(int TimeoutMS, BetriebsArt DesiredOperatingMode);

        #endregion WaitFor

        #region BasicSetup

        //Basic Setup

        System.Threading.Tasks.Task<LogErrorCodes> SetBasicComponentSetupAsync(int GearboxProductNumber, int LinearUnitProductNumber, int MotorProductNumber, int TempSensorProductNumber, int LimitSwitchProductNumber, bool OverWriteBusSettings = false, bool SuppressReset = false, bool ConvertPositions = true);
        LogErrorCodes SetBasicComponentSetup(int GearboxProductNumber, int LinearUnitProductNumber, int MotorProductNumber, int TempSensorProductNumber, int LimitSwitchProductNumber, bool OverWriteBusSettings = false, bool SuppressReset = false, bool ConvertPositions = true);

        System.Threading.Tasks.Task<LogErrorCodes> SetNewGearboxAsync(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);
        LogErrorCodes SetNewGearbox(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);
        System.Threading.Tasks.Task<LogErrorCodes> SetNewLinearMotionUnitAsync(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);
        LogErrorCodes SetNewLinearMotionUnit(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);
        System.Threading.Tasks.Task<LogErrorCodes> SetNewMotorAsync(int MotorProductNumber, bool SuppressReset = false);
        LogErrorCodes SetNewMotor(int MotorProductNumber, bool SuppressReset = false);
        System.Threading.Tasks.Task<LogErrorCodes> SetNewLimitSwitchAsync(int LimitSwitchProductNumber);
        LogErrorCodes SetNewLimitSwitch(int LimitSwitchProductNumber);
        System.Threading.Tasks.Task<LogErrorCodes> ApplySafetyModuleAsync(bool SuppressReset = false);
        LogErrorCodes ApplySafetyModule(bool SuppressReset = false);
        System.Threading.Tasks.Task<LogErrorCodes> DeactivateAllBusSystemsAsync();
        LogErrorCodes DeactivateAllBusSystems();
        System.Threading.Tasks.Task<LogErrorCodes> SetClearanceSelectorAsync(ReglerFreigabeSelector NewSelector);
        LogErrorCodes SetClearanceSelector(ReglerFreigabeSelector NewSelector);
        System.Threading.Tasks.Task<LogErrorCodes> SetZeroPointAsync(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true);
        LogErrorCodes SetZeroPoint(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true);

        //MD
        System.Threading.Tasks.Task<LogErrorCodes> PrepareMotorParameterToAngleEncoderAsync();
        LogErrorCodes PrepareMotorParameterToAngleEncoder();
        System.Threading.Tasks.Task<LogErrorCodes> WriteMotorParametersToAngleEncoderAsync(int ProductNumber);
        LogErrorCodes WriteMotorParametersToAngleEncoder(int ProductNumber);
        System.Threading.Tasks.Task<LogErrorCodes> SetCANFeedConstantAsync(double FeedConstant);
        LogErrorCodes SetCANFeedConstant(double FeedConstant);
        System.Threading.Tasks.Task<LogErrorCodes> SetProfibusFeedConstantAsync(double FeedConstant);
        LogErrorCodes SetProfibusFeedConstant(double FeedConstant);


        #endregion BasicSetup

        #region Subscriptions - OLD

        /// <summary>
        /// Abonniert eine Liste Objekten bei der Anfrage um Anfragen in der Schleife an den Comport oder die Netzwerkverbindung zu stellen
        /// </summary>
        /// <param name="RequestedSubscriptions"></param>
        void Subscribe(List<SubscriptionRequest> RequestedSubscriptions);

        /// <summary>
        /// Beendet Anfragen an den Comport oder die Netzwerkverbindung zu stellen.
        /// </summary>
        /// <param name="ComObjectList"></param>
        void Unsubscribe(List<ComObjectType> ComObjectList);

        /// <summary>
        /// Abonniert eine Liste Objekten bei der Anfrage um Anfragen in der Schleife an den Comport oder die Netzwerkverbindung zu stellen
        /// </summary>
        /// <param name="RequestedSubscription"></param>
        void Subscribe(SubscriptionRequest RequestedSubscription);

        /// <summary>
        /// Beendet Anfragen an den Comport oder die Netzwerkverbindung zu stellen.
        /// </summary>
        /// <param name="ComObject"></param>
        void Unsubscribe(ComObjectType ComObject);

        /// <summary>
        /// Anfrage der Telegramm-Bytes in bestimmten Intervallen. Wenn ein überspringen stattfindet wird der 5 Byte Intervall angenommen. Über ein Unsubscribe wird die Anfrage beendet und muss immer aktiv beendet werden
        /// </summary>
        void SubscribeToTelegram();

        /// <summary>
        /// Beendet die Profibus-Telegramm anfrage
        /// </summary>
        void UnsubscribeFromTelegram();

        #endregion Subscriptions

        #region Firmware Download

        /// <summary>
        /// Diese Methode aktualisiert die Firmware des Controllers
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        int FirmwareDownload(string Filename);


        int FirmwareDownloadControl(int Control);


        #endregion Firmware Download

        #region Scripting

        /// <summary>
        /// Compiles and verifies scripts written in the Lua Language
        /// </summary>
        /// <param name="rawScript">Raw Lua-Script string</param>
        /// <returns>Current running script</returns>
        Dictionary<int, string> LoadScript(string rawScript);


        /// <summary>
        /// Starts the background task with the loaded script. All data is deleted and events are removed if the script
        /// ends or an unhandled exception occurs. If a script is already up running this method will NEVER overwrite the
        /// current script! Instead the user has to call StopScript() beforehands.
        /// </summary>
        /// <returns>false if a script is already running and true if the background task was started successfully</returns>
        bool StartScript();

        void StopScript();

        /// <summary>
        /// Resends script to script engine
        /// </summary>
        /// <returns> The current Lua-Script as string</returns>
        string GetScript();

        /// <summary>
        /// Send a user signal to a running script. 
        /// </summary>
        /// <param name="signal">User specified open class inside the primary script</param>
        void SendScriptSignal(item.ControllerCore.ScriptEngine.ScriptSignal signal);

        #endregion Scripting
    }
}
