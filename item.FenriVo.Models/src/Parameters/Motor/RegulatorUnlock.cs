/*
 * Pairs the unlock selector value with the axis product records.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Motor;

public class RegulatorUnlock
{
    public UIntData UnlockSelector { get; set; }
    public ProductData ProductData { get; set; }
}
