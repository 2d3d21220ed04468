/*
 * Holds the course program values: the home, start and approach positions, the Next1 and Next2
 * inputs, the digital inputs, operation mode and configuration word 224. It also holds the
 * position cache percentage, the active waypoint with its moving flag, and the current, minimum
 * and maximum position.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Positioning;

public class CourseProgram
{
    public ProductData ProductData { get; set; }
    public IntData HomePosition { get; set; }
    public IntData StartPosition { get; set; }
    public IntData ApproachPosition { get; set; }
    public IntData Next1 { get; set; }
    public IntData Next2 { get; set; }
    public UIntData DigitalInputs { get; set; }
    public UIntData OperationMode { get; set; }
    public UIntData ConfigWord224 { get; set; }
    public IntData PositionCachePercentage { get; set; }
    public UIntData ActiveWaypoint { get; set; }
    public BoolData IsMovingToWaypoint { get; set; }
    public DoubleData CurrentPosition { get; set; }
    public DoubleData MinimumPosition { get; set; }
    public DoubleData MaximumPosition { get; set; }
}
