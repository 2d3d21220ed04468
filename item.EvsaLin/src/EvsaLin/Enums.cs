namespace item.EvsaLin;

/// <summary>
/// Analog-Inputs
/// </summary>
public enum AnalogIn {
    Ain0 = 0,
    Ain1 = 1,
    Ain2 = 2
}

/// <summary>
/// Analog-Monitor-Outputs
/// </summary>
public enum AnalogOut {
    Amon0 = 0,
    Amon1 = 1
}

public enum AxisType
{
    Unknown    = 0,
    X_Axis     = 1,
    Y_Axis     = 2,
    Z_Axis     = 3,
    A_Rotation = 4,
    B_Rotation = 5,
    C_Rotation = 6,
    Axis7 = 7,
    Axis8 = 8,
    Axis9 = 9,
    Axis10 = 10,
    Axis11 = 11,
    Axis12 = 12,
    Axis13 = 13,
    Axis14 = 14,
    Axis15 = 15,
    Axis16 = 16,
    Axis17 = 17,
    Axis18 = 18,
    Axis19 = 19,
    Axis20 = 20,
}

/// <summary>
/// Welchen Operationsmodus soll der Controller betreiben?
/// (Welche Sensoren sind aktiv?)
/// </summary>
public enum BetriebsArt // int32
{
    /// <summary>
    /// Values are distinct bit flags as sent to the controller, not a 0-based sequence.
    /// </summary>
    ControlledByTorque = 0x04, // following error is controlled
    ControlledByRPM    = 0x08, // movement is controlled
    Positioning        = 0x10, // positioning
}

/// <summary>
/// Welche Verbindunsmöglichkeiten bietet der Controller an?
/// </summary>
public enum ComDeviceType
{
    /// <summary>
    /// Numeric values are fixed identifiers; adding types must not renumber the existing ones.
    /// </summary>
    NONE      = 0,           // non-Physical Device
    RS232     = 1,           // Serieller Kanal
    UDP       = 2,           // Ethernet/UDP-Kommunikation
    USB       = 3,           // USB
    AUTO      = 4,           // Broadcast-Discovery-Unit
    BLE       = 5,           // Bluetooth LowE
    UDPRemote = 6,           // Remote Controlled
}


/// <summary>
/// Values are protocol package codes and leave gaps; do not renumber.
/// </summary>
public enum AutoIPPackageType : int {
	UploadNetinfo = 1,
	DownloadNetinfo = 2,
	DownloadNetinfoReboot = 3,
	Identify = 6,
	GetFirmware = 9,
	GetSupportedCmds = 10,
	GetCustomerID = 1000
};

public enum AutoParam2C8 : int {
	STOP_AUTO_PARAM = 0,
	MOTOR_ID_I = 1,
	MOTOR_ID_W = 2,
};

public enum ComError : int
{
        /// <summary>
        /// Values 4 and 5 mean the write happened with clamping, unlike the NoWrite codes; check
        /// for both OK and those when treating a write as done.
        /// </summary>
        OK = 0,
        NoWrite_ValueTooSmall = 2,
        NoWrite_ValueTooLarge = 3,
        ValueWritten_ClampedToMinValue = 4,
        ValueWritten_ClampedToMaxValue = 5,
        NoWrite_ValuesOutsideValidRange = 8,
        NoWrite_ValuesTemporaryOutsideValidRange = 9,
        /// <summary>
        /// Object-level errors use the upper 16 bits, while value-range errors sit in the low
        /// range.
        /// </summary>
        ComObjectHasNoMinValue = 0x20000,
        ComObjectHasNoMaxValue = 0x30000,
        ComObjectDoesNotExist = 0x040000,
        ComObjectIsReadOnly = 0x050000,
}
