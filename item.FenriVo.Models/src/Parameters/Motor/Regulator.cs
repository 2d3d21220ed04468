/*
 * Holds the regulator tuning values. These are the current, speed and position controller gains
 * and times, the speed filter, the dead ranges, the maximum correction speed, and the
 * acceleration, speed and distance limits, plus the movement command and its status.
 */
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperation;

namespace item.FenriVo.Models.Parameters.Motor;

public class Regulator
{
    public ProductData ProductData { get; set; }
    public DoubleData CurrentGain { get; set; }
    public DoubleData CurrentTime { get; set; }
    public DoubleData SpeedControlGain { get; set; }
    public DoubleData SpeedControlTime { get; set; }
    public DoubleData SpeedActualFilter { get; set; }
    public DoubleData PositionControlGain { get; set; }
    public DoubleData DeadRangePositive { get; set; }
    public DoubleData DeadRangeNegative { get; set; }
    public DoubleData MaxCorrectionSpeed { get; set; }
    public DoubleData MaximumAcceleration { get; set; }
    public IntData Movement { get; set; }
    public IntData MovementStatus { get; set; }
    /// <summary>
    /// The selected linear unit is a plain object, not a controller value, so it raises no change
    /// notifications.
    /// </summary>
    public LinearUnit SelectedLinearUnit { get; set; }
    public DoubleData MaximumSpeed { get; set; }
    /// <summary>
    /// The positioning speed, acceleration and deceleration are indexed values, read and set per
    /// index through Values, with user changes kept until written.
    /// </summary>
    public DoubleArrayData PositionSpeed { get; set; }
    public DoubleArrayData PositionAcceleration { get; set; }
    public DoubleArrayData PositionDeceleration { get; set; }
    public DoubleData MaximumDistance { get; set; }
    /// <summary>
    /// Each control loop has a floating-point cycle time paired with an unsigned cycle factor.
    /// </summary>
    public DoubleData CurrentCycleTime { get; set; }
    public UIntData CurrentCycleFactor { get; set; }
    public DoubleData SpeedCycleTime { get; set; }
    public UIntData SpeedCycleFactor { get; set; }
    public DoubleData PositionCycleTime { get; set; }
    public UIntData PositionCycleFactor { get; set; }
    public DoubleData InterpolatorCycleTime { get; set; }
    public UIntData InterpolatorCycleFactor { get; set; }
}
