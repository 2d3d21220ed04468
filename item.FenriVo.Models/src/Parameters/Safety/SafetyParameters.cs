/*
 * Groups safety values as typed wrappers with no logic. It holds three decelerations, positive and
 * negative drive limits, overrun and contouring error limits, a position area minimum and maximum,
 * torque setup and override, and two integer movement fields. Nothing here checks that a minimum
 * stays below its maximum.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Safety;

public class SafetyParameters
{
    public DoubleData EmergencyDeceleration { get; set; }
    public DoubleData EndSwitchDeceleration { get; set; }
    public DoubleData PositionAreaDeceleration { get; set; }
    public DoubleData DriveLimitPositive { get; set; }
    public DoubleData DriveLimitNegative { get; set; }
    public DoubleData OverrunProtectionLimit { get; set; }
    public DoubleData ContouringErrorLimit { get; set; }
    public DoubleData PositionAreaMinimum { get; set; }
    public DoubleData PositionAreaMaximum { get; set; }
    public DoubleData TorqueSetup { get; set; }
    public DoubleData TorqueOverride { get; set; }
    public IntData MovementStatus { get; set; }
    public IntData Movement { get; set; }
}
