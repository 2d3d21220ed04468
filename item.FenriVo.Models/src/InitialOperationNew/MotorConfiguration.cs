/*
 * Holds the possible and selected transmission positions, the axis application type and the
 * direction inversion flag.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class MotorConfiguration
{
    public IntData PossibleTransmissionPositions { get; set; }
    public IntData TransmissionPosition { get; set; }
    public IntData AxisApplicationType { get; set; }
    public BoolData IsDirectionInverted { get; set; }
}
