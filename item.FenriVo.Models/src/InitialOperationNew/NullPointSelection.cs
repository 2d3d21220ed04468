/*
 * Holds the reference method and current limit switch with the offset, actual position, security
 * distance and usable distance values.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class NullPointSelection
{
    public IntData ReferenceMethod { get; set; }
    public IntData CurrentLimitSwitch { get; set; }
    public DoubleData OffsetPosition { get; set; }
    public DoubleData ActualPosition { get; set; }
    public DoubleData SecurityDistance { get; set; }
    public DoubleData UsableDistance { get; set; }
}
