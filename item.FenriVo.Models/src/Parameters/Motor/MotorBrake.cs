/*
 * Holds the brake unlock delay, lock delay and automatic-brake value as doubles, with a
 * ProductData entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Motor;

public class MotorBrake
{
    public ProductData ProductData { get; set; }
    public DoubleData DelayBrakeUnlocked { get; set; }
    public DoubleData DelayBrakeLocked { get; set; }
    public DoubleData AutomaticBrake { get; set; }
}
