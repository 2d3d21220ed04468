namespace item.FenriVo.Models;

/// <summary>
/// The encoder modes the angle transmitter page offers for X2B (sync) and X10.
/// </summary>
public enum SyncModus
{
    SineCosine,
    HighSpeedEncoder,
    EncoderEmulation
}

public enum X10Modus
{
    Generic,
    Standard,
    Sine
}

/// <summary>
/// Bits of the controller status word.
/// </summary>
public enum EStatusWord
{
    RegulatorActive = 12
}
