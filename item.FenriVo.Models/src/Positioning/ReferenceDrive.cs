/*
 * Holds the reference drive values: search section, offset and zero pulse distances, reference
 * method and switch type, configuration word, encoder status and movement. It also holds the
 * total, usable and security distances, the position range with the current position, and the
 * direction inversion flag.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Positioning;


public class ReferenceDrive
{
    public ProductData ProductData { get; set; }
    public IntData ConnectionStatus { get; set; }
    /// <summary>
    /// Speed, acceleration, jolt-free settings, torque thresholds and tolerance times are indexed
    /// values, read and set per index through Values.
    /// </summary>
    public DoubleArrayData PositionSpeed { get; set; }
    public DoubleArrayData PositionAcceleration { get; set; }
    public DoubleArrayData PositionJoltFree { get; set; }
    public DoubleData MaximalSearchSection { get; set; }
    public DoubleData OffsetPosition { get; set; }
    public DoubleArrayData TorqueThreshold { get; set; }
    public DoubleArrayData ToleranceTime { get; set; }
    public DoubleData ZeroPulseDistance { get; set; }
    public DoubleData ZeroPulseMinimumDistance { get; set; }
    public IntData ReferenceMethod { get; set; }
    public UIntData ReferenceSwitchType { get; set; }
    /// <summary>
    /// ThresholdActive is the one unsigned indexed value here, handled per index like the double
    /// ones.
    /// </summary>
    public UIntArrayData ThresholdActive { get; set; }
    public UIntData ConfigWord224 { get; set; }
    public UIntData EncoderStatus { get; set; }
    public IntData Movement { get; set; }
    public DoubleData TotalDistance { get; set; }
    public DoubleData UsableDistance { get; set; }
    public DoubleData SecurityDistance { get; set; }
    public DoubleData MinimumPosition { get; set; }
    public DoubleData MaximumPosition { get; set; }
    public DoubleData CurrentPosition { get; set; }
    public BoolData IsDirectionInverted { get; set; }
}
