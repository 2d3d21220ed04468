/*
 * Groups the security, total and usable distance, the offset position, the reference method and
 * the current limit switch of an axis.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models;

public class DriveConfiguration
{
    public DoubleData SecurityDistance { get; set; }
    public DoubleData TotalDistance { get; set; }
    public DoubleData UsableDistance { get; set; }
    public DoubleData OffsetPosition { get; set; }
    public IntData ReferenceMethod { get; set; }
    public IntData CurrentLimitSwitch { get; set; }
}
