namespace item.FenriVo.Models.Positioning;

/// <summary>
/// How a position of the course program is meant: absolute or relative.
/// </summary>
public enum PositionMode
{
    Absolute,
    RelativeToLastPosition,
    RelativeToTrigger
}

/// <summary>
/// What a start, next or stop signal does while a position is driven.
/// </summary>
public enum SignalMode
{
    Ignore,
    Execute,
    Append
}
