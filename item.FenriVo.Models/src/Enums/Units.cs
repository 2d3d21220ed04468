namespace item.FenriVo.Models.Enums;

// Units of the fieldbus unit selections (CANopen factor group).

public enum PositionUnit
{
    Increments,
    Revolutions,
    Degrees,
    Meter,
    Millimeter
}

public enum TimeUnit
{
    Minutes,
    Seconds
}

public enum AccelerationUnit
{
    MinuteSeconds,
    SecondsSquared,
    MinutesSquared
}
