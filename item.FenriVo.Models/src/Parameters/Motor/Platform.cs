/*
 * Holds torque rise and reduction values and speed acceleration and deceleration values as
 * DoubleData, each with a separate negative-direction counterpart. Unlike its sibling parameter
 * groups, it has no ProductData entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Motor;

public class Platform
{
    public DoubleData TorqueRise { get; set; }
    public DoubleData TorqueNegativeRise { get; set; }
    public DoubleData TorqueReduction { get; set; }
    public DoubleData TorqueNegativeReduction { get; set; }
    public DoubleData SpeedRegulationAcceleration { get; set; }
    public DoubleData SpeedRegulationDeceleration { get; set; }
    public DoubleData SpeedRegulationNegativeAcceleration { get; set; }
    public DoubleData SpeedRegulationNegativeDeceleration { get; set; }
}
