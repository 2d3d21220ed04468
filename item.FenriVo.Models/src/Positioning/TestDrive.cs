/*
 * Holds the test drive values for speed, torque and positioning moves. It also has the movement
 * command and status, the minimum, maximum and current position, and the direction inversion flag.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Positioning;


public class TestDrive
{
    public IntData ConnectionStatus { get; set; }
    public ProductData ProductData { get; set; }
    public DoubleData RevDistance { get; set; }
    public DoubleData MaximumSpeed { get; set; }
    public DoubleData MaximumDistance { get; set; }
    public DoubleData MaximalSpeed { get; set; }
    public DoubleData Speed { get; set; }
    public DoubleData SpeedAcceleration { get; set; }
    public DoubleData StartingTorque { get; set; }
    public DoubleData Torque { get; set; }
    public DoubleData TorqueLimit { get; set; }
    public DoubleData ActualTorque { get; set; }
    /// <summary>
    /// The target position and the positioning speed, acceleration, deceleration and jerk-free
    /// values are indexed, with user-set entries kept in Changes until written.
    /// </summary>
    public DoubleArrayData TargetPosition { get; set; }
    public DoubleArrayData PositionSpeed { get; set; }
    public DoubleData PositionSpeedMaximum { get; set; }
    /// <summary>
    /// The position control word is the only unsigned value of this class.
    /// </summary>
    public UIntData PositionControlword { get; set; }
    public DoubleData PositionEndSpeed { get; set; }
    public DoubleArrayData PositionAcceleration { get; set; }
    public DoubleArrayData PositionDeceleration { get; set; }
    public DoubleArrayData PositionJerkFree { get; set; }
    public IntData Movement { get; set; }
    public IntData MovementStatus { get; set; }
    public DoubleData MinimumPosition { get; set; }
    public DoubleData MaximumPosition { get; set; }
    public DoubleData CurrentPosition { get; set; }
    public BoolData IsDirectionInverted { get; set; }
}
