using item.EvsaLin.ScriptEngine;
using item.Products;
using item.Shared.Logger;
using item.Translation;
using SimpleTcp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace item.EvsaLin
{
	/// <summary>
	/// Most operations come as an async and a sync pair with the same parameters and the same
	/// LogErrorCodes or data result, so a change to one overload must be made to its twin.
	/// </summary>
	public interface IControllerCore : IDisposable
	{
		string Name { get; set; }					//< Returns the module name
		uint SerialNumber { get; }					//< Returns the module serialnumber
		string ControllerType { get; }				//< Returns the driver type
		string ControllerHardware { get; }			//< Returns the current hardware version
		string ControllerSoftwareVersion { get; }		//< Returns the current software version
		BetriebsArt BetriebsArt { get; }			//< Returns the BetriebsArt (that is the RAM status bit)
		ConnectionURL ConnectInfo { get; }			//< Returns the current serial connection status
		ComStatus ComStatus { get; }					//< Returns the current serial connection status
		bool IsConnected { get; }					//< Returns whether the driver is connected
		MovementMode MovementMode { get; }			//< Returns the actual movement mode of the drive
		MovementStatus MovementStatus { get; }		//< Returns the movement status of the drive
		List<string> CurrentErrorCodes { get; }			//< Returns all currently pending error codes
		bool HasError { get; }						//< Returns whether the driver currently has an error
		List<LanguageModel> Languages { get; }		//< Returns a list of the available languages
		IdentMOKStatus IdentMOKStatus { get; }		//< Returns the status about identification and MOK run
		IdentMOKError IdentMOKError { get; }		//< Returns the error which occured after an identification / MOK run
		StatusWord ILMUStatus { get; }

		double AlwaysReadInterval { get; set; }					//< Polling rate
		int PositionCachePercentage { get; }
		bool IsInputSimulated { get; set; }
		double AOUTSCALE0 { get; set; }
		double AOUTSCALE1 { get; set; }

		bool IsUSBIOCOMMissing { get; }	//< Returns True if the device driver USBIOCOM64.dll is missing (for USB connection)


		/// <summary>
		/// Every event passes the concrete ControllerCore as the sender, not this interface.
		/// </summary>
		event Action<ControllerCore> ControllerNotSupported;
		event Action<ControllerCore> Connected;
		event Action<ControllerCore> Disconnected;
		event Action<ControllerCore> ConnectStatusChanged;

		/// <summary>
		/// Change events report values read from the controller; each handler gets the list or
		/// value object supplied by the raiser.
		/// </summary>
		event Action<ControllerCore, List<SubscriptionDataPoint>> DataHistoryChanged;
		event Action<ControllerCore, List<string>> ErrorsReported;

		event Action<ControllerCore, ComObjectValue, uint, ComObjectType> ArrayRegisterChanged;

		event Action<ControllerCore, ComObjectValue> RegisterChanged;
		event Action<ControllerCore> MovementStatusChanged;
		event Action<ControllerCore, TelegramPackage> TelegramDataSend;
		event Action<ControllerCore, TelegramStructure> TelegramStructureChanged;

		event Action<ControllerCore, ILMUStatusEventArgs> StatusChanged;


		event Action<ControllerCore, GearboxUnitData> GearboxChanged;
		event Action<ControllerCore, LinearUnitData> LMUChanged;
		event Action<ControllerCore, MotorData> MotorChanged;
		event Action<ControllerCore, TempSensorData> TempSensorChanged;
		event Action<ControllerCore, LimitSwitchData> LimitSwitchChanged;
		event Action<ControllerCore, ControllerData> ControllerChanged;


		event Action<ControllerCore, LogMessageEventArgs> LogMessage;           // Zentrale Logfunktion

		/// <summary>
		/// ScriptSignal fires when the script changes the ScriptPosition register; LogScriptOutput
		/// fires when the ScriptMessage register name cannot be resolved.
		/// </summary>
		event Action<ControllerCore, ScriptSignal> ScriptSignal;			//< Triggered when the value of the register ScriptPosition is changed by the script
		event Action<ControllerCore, LogMessageEventArgs> LogScriptOutput;		//< Triggered when the driver can't resolve the register name of ScriptMessage

		event Action<ControllerCore, int> PositionCachePercentageChanged;
		event Action<ControllerCore, PositionInfo> PositionChanged;			//< Triggered when the value of the register PositionTableRead is changed

		event Action<ControllerCore, object> BeforeConfigurationLoad;
		event Action<ControllerCore> InvalidPositionTriggerMap;

		// Find all iMD800s at their AutoIP addresses
		Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareByAutoIPAsync();
		/// <summary>
		/// Results are keyed by a string, so two devices reporting the same key are stored only
		/// once.
		/// </summary>
		Dictionary<string, ConnectionInfo> DetectILMUHardwareByAutoIP();

		// Find all ILMUsZ90s at the specified power on IP addresses and port
		Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareAsync(List<string> IP, List<int> Port);
		/// <summary>
		/// IP and Port are separate lists, and the signature does not say how the two lists are
		/// paired.
		/// </summary>
		Dictionary<string, ConnectionInfo> DetectILMUHardware(List<string> IP, List<int> Port);

		// Find the device with the given serial number at the given IP addresses and ports
		Task<ConnectionInfo> FindILMUHardwareAsync(List<string> IP, List<int> Port, uint Serial);
		/// <summary>
		/// Returns a single ConnectionInfo for the matching serial number.
		/// </summary>
		ConnectionInfo FindILMUHardware(List<string> IP, List<int> Port, uint Serial);
		Task<bool> ExistsSerialAtURLAsync(string URL, uint Serial);
		bool ExistsSerialAtURL(string URL, uint Serial);

		Task<LogErrorCodes> ConnectAsync(ComDeviceType ConnectMethod = ComDeviceType.AUTO, string UDP_IPAddress = "192.168.0.82", int UDP_Port = 8802, string COMPort = "AUTO", int USBIndex = 0);
		LogErrorCodes Connect(ComDeviceType ConnectMethod = ComDeviceType.AUTO, string UDP_IPAddress = "192.168.0.82", int UDP_Port = 8802, string COMPort = "AUTO", int USBIndex = 0);

		Task<LogErrorCodes> ConnectRemoteAsync(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token);
		/// <summary>
		/// Remote connection also takes an AxisID, user name, password and token; keep these values
		/// out of logs.
		/// </summary>
		LogErrorCodes ConnectRemote(string IPAddress, int Port, int AxisID, string UserName, string UserPass, string Token);

		Task<LogErrorCodes> ConnectAsync(string ConnectURL);
		LogErrorCodes Connect(string ConnectURL);
		Task<LogErrorCodes> DisconnectAsync();	//< Disconnects an established connection

		LogErrorCodes Disconnect();

		/// <summary>
		/// Starts a DHCP server so a device in AUTO-IP mode can be reached without another
		/// controller serving DHCP; StopDHCPServer should be called once no device is connected.
		/// </summary>
		void StartDHCPServer();			//< Forcing start of a DHCP server (queries UDP for longer time) enables connection to a device in AUTO-IP mode without a started DHCP server of at least another iLMU-Controller.
		void StopDHCPServer();          //< Stop the DHCP server (Use this to disable the server when no iLMUs are connected anymore)

		string GetDeviceDriverInfo();

		Task<LogErrorCodes> ClearWarningsAndErrorsAsync();
		LogErrorCodes ClearWarningsAndErrors();

		Task<LogErrorCodes> DumpErrorsAsync();
		LogErrorCodes DumpErrors();

		Task<ErrorDump> ReadErrorDumpAsync();
		ErrorDump ReadErrorDump();

		bool SetLanguage(string LanguageID);

		// Cached functions (available with IMS/IMD controller subscription)
		List<ComObjectValue> GetComObjectList();
		/// <summary>
		/// GetComObjectList and GetPositionDataList return cached values that are filled through
		/// subscriptions, so they can be stale or empty without one.
		/// </summary>
		List<PositionInfo> GetPositionDataList();

		void SetComObjectUnit(ComObjectType ObjectType, ComUnitType UnitType);

		Task<ComObjectValue> GetComObjectAsync(ComObjectType ObjectType);
		ComObjectValue GetComObject(ComObjectType ObjectType);

		Task<string> GetComObjectTextAsync(ComObjectType ObjectType);

		string GetComObjectText(ComObjectType ObjectType);

		string GetComObjectUnit(ComObjectType ObjectType);

		Task<object> GetComObjectValueAsync(ComObjectType ObjectType);

		object GetComObjectValue(ComObjectType ObjectType);

		Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectType);

		T GetComObjectValue<T>(ComObjectType ObjectType);

		/// <summary>
		/// ObjectIndex selects the indexed register, index is its entry, and ObjectType names the
		/// field read at that entry; PositionTableWrite with TargetPosition is one example.
		/// </summary>
		Task<string> GetComObjectTextAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

		string GetComObjectText(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

		Task<object> GetComObjectValueAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

		object GetComObjectValue(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

		Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

		T GetComObjectValue<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType);

		/// <summary>
		/// Generic serial port data reader
		/// Methods GetComObjectValue*Async() use such a one this one is publicly accesible
		/// </summary>
		/// <param name="index">serial port index</param>
		/// <param name="subindex">serial port subindex</param>
		/// <returns>int containing the RecievedDataText at the requested address, 0 if the value is invalid</returns>
		Task<int> GetComObjectValueAsync(int index, int subindex);

		/// <summary>
		/// Generic serial port data reader
		/// Methods GetComObjectValue*Async() use such a one this one is publicly accesible
		/// </summary>
		/// <param name="index">serial port index</param>
		/// <param name="subindex">serial port subindex</param>
		/// <returns>int containing the RecievedDataText at the requested address, 0 if the value is invalid</returns>
		int GetComObjectValue( int index, int subindex);


		/// <summary>
		/// din is a raw input number; the enum-based SimulateDigitalInput overloads take a
		/// DigitalIn value instead.
		/// </summary>
		bool IsDinEnabled(int din);
		Task<LogErrorCodes> SimulateDigitalInputAsync(DigitalIn Which, bool Value); // EVO style digital input, bit number
		LogErrorCodes SimulateDigitalInput(DigitalIn Which, bool Value); // EVO style digital input, bit number
		/// <summary>
		/// The bitmask overload sets all simulated inputs in one write, with each input at its own
		/// bit.
		/// </summary>
		Task<LogErrorCodes> SimulateDigitalInputAsync(uint Bitmask); // EVO style digital input, directly ORed
		LogErrorCodes SimulateDigitalInput(uint Bitmask); // EVO style digital input, directly ORed
		Task<LogErrorCodes> SimulateAnalogInputAsync(AnalogIn Which, double Voltage); // Write MPTS analog input
		LogErrorCodes SimulateAnalogInput(AnalogIn Which, double Voltage); // Write MPTS analog input


		// Autonomous functions
		// SBasic functions
		Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectType, object Value);        //< Autonomous function to write a speficic value

		/// <summary>
		/// Value is passed as object, so the runtime type must match what the register expects.
		/// </summary>
		LogErrorCodes WriteComObject(ComObjectType ObjectType, object Value);                   //< Autonomous function to write a speficic value
		Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object Value);

		/// <summary>
		/// Writes a specific value at a register with an index value
		/// </summary>
		/// <param name="ObjectIndex">Type of register with index, eg. PositionTableWrite</param>
		/// <param name="index">Value of the register</param>
		/// <param name="ObjectType">Type of register without index, eg. TargetPosition</param>
		/// <param name="Value">Value to write in the registers</param>
		/// <returns></returns>
		LogErrorCodes WriteComObject(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object Value);

		/// <summary>
		/// Generic serial port data setter
		/// Methods GetComObjectValue*Async() use such a one this one is publicly accesible
		/// </summary>
		Task<LogErrorCodes> WriteComObjectAsync(int index, int subindex, int  DataSize, int Value);

		/// <summary>
		/// Generic serial port data setter
		/// Methods GetComObjectValue*Async() use such a one this one is publicly accesible
		/// </summary>
		/// <param name="index">serial index</param>
		/// <param name="subindex">serial subindex</param>
		/// <param name="DataSize">amount of bytes to write</param>
		/// <param name="Value">value to write</param>
		/// <returns></returns>
		LogErrorCodes WriteComObject(int index, int subindex, int DataSize, int Value);


		// SRAM access functions

		// Clears the whole RAM cache
		LogErrorCodes DeleteRAMCache();

		/// <summary>
		/// Read one instance of index of the RAM cache
		/// </summary>
		/// <param name="Index">The address</param>
		/// <returns>doubleWord value read out or null</returns>
		Task<uint?> ReadRAMCacheAsync(int Index);

		/// <summary>
		/// Read one instance of index of the RAM cache
		/// </summary>
		/// <param name="Index">The address</param>
		/// <returns>doubleWord value read out or null</returns>
		uint? ReadRAMCache(int Index);

		/// <summary>
		/// Read the whole RAM cache
		/// </summary>
		/// <returns>array of 32 bit integers or null</returns>
		uint[] ReadRAMCache();

		/// <summary>
		/// Read one or multiple instances of index of the RAM cache
		/// </summary>
		/// <param name="Index">The address</param>
		/// <param name="Count">The number of values to read</param>
		/// <returns>array of doubleWord values or null</returns>
		uint[] ReadRAMCache(int Index, int Count);

		/// <summary>
		/// Writes one or multiple double word values from the source buffer to the RAM cache
		/// </summary>
		/// <param name="SrcBuffer">The source buffer with values to be written</param>
		/// <param name="TgtIndex">The target index address in the RAM cache</param>
		/// <param name="Count">The number of values to transfer</param>
		/// <param name="SrcIndex">The source index within the source buffer</param>
		/// <returns>0 - ok , 1 - error</returns>
		Task<LogErrorCodes> WriteRAMCacheAsync(uint[] SrcBuffer, int TgtIndex, int Count, int SrcIndex = 0);

		/// <summary>
		/// Writes one or multiple double word values from the source buffer to the RAM cache
		/// </summary>
		/// <param name="SrcBuffer">The source buffer with values to be written</param>
		/// <param name="TgtIndex">The target index address in the RAM cache</param>
		/// <param name="Count">The number of values to transfer</param>
		/// <param name="SrcIndex">The source index within the source buffer</param>
		/// <returns>0 - ok , 1 - error</returns>
		LogErrorCodes WriteRAMCache(uint[] SrcBuffer, int TgtIndex, int Count, int SrcIndex = 0);


		// Position table access functions
		Task<LogErrorCodes> WritePositionDataAsync(int Index, PositionInfo PositionData, bool sic = false);
		/// <summary>
		/// The meaning of the sic flag is not given by this signature; it defaults to false.
		/// </summary>
		LogErrorCodes WritePositionData(int Index, PositionInfo PositionData, bool sic = false);

		Task<PositionInfo> ReadPositionAsync(int Index);
		PositionInfo ReadPosition(int Index);

		/// <summary>
		/// Returns position data if valid and Null otherwise
		/// </summary>
		/// <param name="Index">The position index</param>
		/// <returns>PositionInfo or Null</returns>
		Task<PositionInfo> ReadPositionIfValidAsync(int Index);
		/// <summary>
		/// Returns position data if valid and Null otherwise
		/// </summary>
		/// <param name="Index">The position index</param>
		/// <returns>PositionInfo or Null</returns>
		PositionInfo ReadPositionIfValid(int Index);

		Task<LogErrorCodes> DeletePositionAsync(int Index);
		LogErrorCodes DeletePosition(int Index);

		Task<LogErrorCodes> DeleteAllPositionsAsync();
		LogErrorCodes DeleteAllPositions();

		Task<LogErrorCodes> OffsetAllPositionsAsync(double Offset);
		LogErrorCodes OffsetAllPositions(double Offset);

		Task<LogErrorCodes> ResetPositionAsync(int Index);
		LogErrorCodes ResetPosition(int Index);
		Task<LogErrorCodes> ResetPositionTriggerMapAsync();
		LogErrorCodes ResetPositionTriggerMap();

		Task<bool> IsPositionValidAsync(int Index);
		/// <summary>
		/// Position methods take a table index; ReadPositionIfValid returns null for an invalid
		/// entry instead of failing.
		/// </summary>
		bool IsPositionValid(int Index);
		// Write all data to one position
		Task<LogErrorCodes> SetPositionAsync(
			int PositionIndex,
			PositioningMode Modus,
			double Ziel,
			double Speed,
			double Accel,
			double Ruck = 5.0,
			int Successor1 = -1,
			int Successor2 = -1,
			double EndSpeed = 0.0);

		/// <summary>
		/// Successor1 and Successor2 default to -1, which is the value used when no successor is
		/// passed. Ruck defaults to 5.0 and EndSpeed to 0.0.
		/// </summary>
		LogErrorCodes SetPosition(
			int PositionIndex,
			PositioningMode Modus,
			double Ziel,
			double Speed,
			double Accel,
			double Ruck = 5.0,
			int Successor1 = -1,
			int Successor2 = -1,
			double EndSpeed = 0.0);

		// Get positions referencing the PositionIndex
		Task<List<int>> GetReferencingPositionsAsync(int PositionIndex, bool IncludeInvalidPositions = false);

		/// <summary>
		/// By default only valid positions are searched; pass true to include invalid entries.
		/// </summary>
		List<int> GetReferencingPositions(int PositionIndex, bool IncludeInvalidPositions = false);

		Task<Tuple<uint, uint>> GetPositionSuccessorsAsync(int PositionIndex);

		/// <summary>
		/// Successors are returned as unsigned values even though SetPositionSuccessors takes
		/// signed ints with -1 as its default.
		/// </summary>
		Tuple<uint, uint> GetPositionSuccessors(int PositionIndex);

		Task<LogErrorCodes> SetPositionSuccessorsAsync(int PositionIndex, int Successor1 = -1, int Successor2 = -1);

		LogErrorCodes SetPositionSuccessors(int PositionIndex, int Successor1 = -1, int Successor2 = -1);

		Task<LogErrorCodes> SetPositionControlwordBitAsync(int PositionIndex, PositionControlword Bit, bool IsSet);

		LogErrorCodes SetPositionControlwordBit(int PositionIndex, PositionControlword Bit, bool IsSet);

		Task<LogErrorCodes> SetPositionControlword2BitAsync(int PositionIndex, PositionControlword2 Bit, bool IsSet);

		LogErrorCodes SetPositionControlword2Bit(int PositionIndex, PositionControlword2 Bit, bool IsSet);

		Task<LogErrorCodes> SetPositionSuccessorModeAsync(int PositionIndex, SuccessorMode mode);

		LogErrorCodes SetPositionSuccessorMode(int PositionIndex, SuccessorMode mode);

		Task<LogErrorCodes> OffsetPositionPositionAsync(int PositionIndex, double Offset);

		LogErrorCodes OffsetPositionPosition(int PositionIndex, double Offset);

		// Telegramm manipulation functions
		Task<LogErrorCodes> EditTelegramStructureAsync(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex);

		/// <summary>
		/// Edits one data slot of a PROFIBUS telegram so that it carries the given PNU and
		/// subindex.
		/// </summary>
		LogErrorCodes EditTelegramStructure(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex);

		Task<TelegramStructure> GetTelegramStructureAsync(ProfiBusTelegramType TelegramIndex);

		TelegramStructure GetTelegramStructure(ProfiBusTelegramType TelegramIndex);

		string GetTelegramPNUName(ProfiBusPNU PNU, int SubIndex);

		List<PNUDescription> GetPossiblePNUs();

		PNUDescription GetTelegramPNUDescription(ProfiBusPNU PNU, int SubIndex);

		// Device component data functions
		GearboxUnitData GetCurrentGearboxData();

		LinearUnitData GetCurrentLMUData();

		MotorData GetCurrentMotorData();

		TempSensorData GetCurrentTempSensorData();

		LimitSwitchData GetCurrentLimitSwitchData();

		Task<List<ModuleData>> GetCurrentModuleDataAsync();

		List<ModuleData> GetCurrentModuleData();

		ControllerData GetCurrentControllerData();


		// Drive Set query functions
		GearboxUnitData GetGearboxUnitData(int UnitNr);
		LinearUnitData GetLinearUnitData(int UnitNr);
		MotorData GetMotorData(int MotorNr);
		TempSensorData GetTempSensorData(int SensorNr);
		LimitSwitchData GetLimitSwitchData(int SwitchNr);
		ModuleData GetModuleData(int ModuleNr);
		ControllerData GetControllerData(int ControllerNr);
		DriveSetData GetDriveSetData(int DriveSetNr);


		// Returns the component package list with all available motors
		List<MotorData> GetMotorList();

		// Returns the component package list with all available temperature sensors
		List<TempSensorData> GetTempSensorList();

		// Returns the component package list with all available linear units
		List<LinearUnitData> GetLinearUnitList();

		// Returns the component package list with all available gearboxes
		List<GearboxUnitData> GetGearboxList();

		// Returns the component package list with all available limit switches
		List<LimitSwitchData> GetLimitSwitchList();

		// Returns the component package list with all available modules
		List<ModuleData> GetModuleList();

		// Returns the component package list with all available controllers
		List<ControllerData> GetControllerList();


		// Device configuration functions
		Task<LogErrorCodes> LoadiMSiMDFileAsync(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true);
		/// <summary>
		/// The three flags choose which parts of the file are applied; all of them default to true.
		/// </summary>
		LogErrorCodes LoadiMSiMDFile(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true);
		Task<LogErrorCodes> SaveiMSiMDFileAsync(string Filename, int Version = 2);
		/// <summary>
		/// Files are saved in format version 2 unless another version is given.
		/// </summary>
		LogErrorCodes SaveiMSiMDFile(string Filename, int Version = 2);

		Task<LogErrorCodes> ReadFromSDCardAsync();
		LogErrorCodes ReadFromSDCard();
		Task<LogErrorCodes> SaveToSDCardAsync();
		LogErrorCodes SaveToSDCard();

		Task<LogErrorCodes> SendDeviceCommandToControllerAsync(IlmuCmd Command);
		LogErrorCodes SendDeviceCommandToController(IlmuCmd Command);

		Task<LogErrorCodes> SendMovementCommandToControllerAsync(MovementMode Movement, double Position = 0.0, double Speed = 0.0, double Acceleration = 0.0, PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true);
		/// <summary>
		/// With ForceMode true the movement mode may be changed before the command is sent;
		/// PositioningMode.NoChange keeps the current positioning mode.
		/// </summary>
		LogErrorCodes SendMovementCommandToController(MovementMode Movement, double Position = 0.0, double Speed = 0.0, double Acceleration = 0.0, PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true);

		Task<LogErrorCodes> StopMotorAsync();
		LogErrorCodes StopMotor();

		Task<LogErrorCodes> SendEncoderCommandAsync(EncoderCommand cmd);
		LogErrorCodes SendEncoderCommand(EncoderCommand cmd);

		Task<LogErrorCodes> StartReferencingAsync(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, bool ForceMode = true);
		/// <summary>
		/// CURRENTLY_SET references in the direction already configured on the controller.
		/// </summary>
		LogErrorCodes StartReferencing(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, bool ForceMode = true);

		Task<LogErrorCodes> SetAnalogOutputAsync(AnalogOut Which, double Voltage);
		LogErrorCodes SetAnalogOutput(AnalogOut Which, double Voltage);

		Task<LogErrorCodes> SetDigitalOutputAsync(DigitalOut Which, bool Value);
		LogErrorCodes SetDigitalOutput(DigitalOut Which, bool Value);

		Task<LogErrorCodes> WaitForMovementStartAndEndAsync(int TimeoutMS, double Endpos);
		/// <summary>
		/// Waits for a movement to begin and then finish near Endpos, and reports a LogErrorCodes
		/// result when TimeoutMS runs out.
		/// </summary>
		LogErrorCodes WaitForMovementStartAndEnd(int TimeoutMS, double Endpos);

		Task<LogErrorCodes> WaitForPowerStageToggleOffAsync(int TimeoutMS);
		LogErrorCodes WaitForPowerStageToggleOff(int TimeoutMS);

		Task<LogErrorCodes> WaitForPowerStageToggleOnAsync(int TimeoutMS);
		LogErrorCodes WaitForPowerStageToggleOn(int TimeoutMS);

		Task<LogErrorCodes> WaitForPowerStageToggleOnAndThenOffAsync(int TimeoutMS);
		/// <summary>
		/// Returns only after the power stage has switched on and then off again within TimeoutMS.
		/// </summary>
		LogErrorCodes WaitForPowerStageToggleOnAndThenOff(int TimeoutMS);

		Task<LogErrorCodes> WaitForReferencingOnAndThenOffAsync(int TimeoutMS);
		LogErrorCodes WaitForReferencingOnAndThenOff(int TimeoutMS);

		Task<LogErrorCodes> WaitForOperatingModeToggleAsync(int TimeoutMS, BetriebsArt DesiredOperatingMode);
		LogErrorCodes WaitForOperatingModeToggle(int TimeoutMS, BetriebsArt DesiredOperatingMode);

		Task<LogErrorCodes> SetBasicComponentSetupAsync(
				int GearboxProductNumber,
				int LinearUnitProductNumber,
				int MotorProductNumber,
				int TempSensorProductNumber,
				int LimitSwitchProductNumber,
				bool OverWriteBusSettings = false,
				bool SuppressReset = false,
				bool ConvertPositions = true);
		/// <summary>
		/// Replaces all five components in one call; OverWriteBusSettings and SuppressReset default
		/// to false and ConvertPositions defaults to true.
		/// </summary>
		LogErrorCodes SetBasicComponentSetup(
				int GearboxProductNumber,
				int LinearUnitProductNumber,
				int MotorProductNumber,
				int TempSensorProductNumber,
				int LimitSwitchProductNumber,
				bool OverWriteBusSettings = false,
				bool SuppressReset = false,
				bool ConvertPositions = true);

		Task<LogErrorCodes> SetNewGearboxAsync(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);
		/// <summary>
		/// ConvertPositions defaults to true, so stored positions are converted for the new gearbox
		/// unless false is passed.
		/// </summary>
		LogErrorCodes SetNewGearbox(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);

		Task<LogErrorCodes> SetNewLinearMotionUnitAsync(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);
		LogErrorCodes SetNewLinearMotionUnit(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true);

		Task<LogErrorCodes> SetNewMotorAsync(int MotorProductNumber, bool SuppressReset = false);
		/// <summary>
		/// Set SuppressReset to true to skip the reset that otherwise follows a motor change.
		/// </summary>
		LogErrorCodes SetNewMotor(int MotorProductNumber, bool SuppressReset = false);

		Task<LogErrorCodes> SetNewLimitSwitchAsync(int LimitSwitchProductNumber);
		LogErrorCodes SetNewLimitSwitch(int LimitSwitchProductNumber);

		Task<LogErrorCodes> ApplySafetyModuleAsync(bool SuppressReset = false);
		LogErrorCodes ApplySafetyModule(bool SuppressReset = false);

		// Deactivates PROFIBUS, CAN and Servolink (They are then disabled on power up)
		Task<LogErrorCodes> DeactivateAllBusSystemsAsync();
		/// <summary>
		/// The deactivated buses stay disabled after the next power up, not only for this session.
		/// </summary>
		LogErrorCodes DeactivateAllBusSystems();

		Task<LogErrorCodes> SetClearanceSelectorAsync(ReglerFreigabeSelector NewSelector);
		LogErrorCodes SetClearanceSelector(ReglerFreigabeSelector NewSelector);

		Task<LogErrorCodes> SetZeroPointAsync(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true);
		/// <summary>
		/// CorrectWaypoints defaults to false, so stored waypoints are not shifted by the new zero
		/// point unless requested.
		/// </summary>
		LogErrorCodes SetZeroPoint(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true);

		Task<LogErrorCodes> PrepareMotorParameterToAngleEncoderAsync();
		LogErrorCodes PrepareMotorParameterToAngleEncoder();

		Task<LogErrorCodes> WriteMotorParametersToAngleEncoderAsync(int ProductNumber);
		/// <summary>
		/// Call PrepareMotorParameterToAngleEncoder before this method.
		/// </summary>
		LogErrorCodes WriteMotorParametersToAngleEncoder(int ProductNumber);

		Task<LogErrorCodes> SetCANFeedConstantAsync(double FeedConstant);
		LogErrorCodes SetCANFeedConstant(double FeedConstant);

		Task<LogErrorCodes> SetProfibusFeedConstantAsync(double FeedConstant);
		LogErrorCodes SetProfibusFeedConstant(double FeedConstant);

		Task<IPConfig> GetIPConfigAsync();
		IPConfig GetIPConfig();


		/// <summary>
		/// Subscribes the given fields
		/// </summary>
		/// <param name="RequestedSubscriptions">List with fieldnames which shall be subscribed</param>
		void Subscribe(List<SubscriptionRequest> RequestedSubscriptions);

		/// <summary>
		/// Unsubscribe all fieldnames provided with the list (and prevents OneTime fieldnames from completely unsubscribing when not polled)
		/// </summary>
		/// <param name="ComObjectList">List of fields to unsubscribe</param>
		void Unsubscribe(List<ComObjectType> ComObjectList);

		/// <summary>
		/// Adds a specific register to observe in certain rates
		/// </summary>
		/// <param name="RequestedSubscription">Object containing the field identifier and the rate</param>
		void Subscribe(SubscriptionRequest RequestedSubscription);

		/// <summary>
		/// Removes one specified field from observation
		/// </summary>
		/// <param name="ComObject"></param>
		void Unsubscribe(ComObjectType ComObject);


		void SubscribeToTelegram();
		void UnsubscribeFromTelegram();


		/// <summary>
		/// Upgrade the firmware on the current device
		/// </summary>
		/// <param name="Filename">The I32 file</param>
		/// <returns></returns>
		int FirmwareDownload(string Filename);


		/// <summary>
		/// Download a firmware (iDx8) control file which will want something from you
		/// </summary>
		/// <param name="Control">One of FsmControl</param>
		/// <returns>Error code, but probably more important: It must be called until it returns 0 if the controller wants another thing.</returns>
		int FirmwareDownloadControl(int Control);


		// scripting 
		Dictionary<int, string> LoadScript(string rawScript);
		/// <summary>
		/// LoadScript returns a dictionary keyed by int; StartScript returns a bool success result.
		/// </summary>
		bool StartScript();
		void StopScript();
		string  GetScript();
		void SendScriptSignal(ScriptSignal signal);


	}
}
