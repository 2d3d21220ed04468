/*
 * Bundles the axis product records with the unlock selector value.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class ControllerEnableSettings
{
    public ProductData ProductData { get; set; }
    public UIntData UnlockSelector { get; set; }
}
