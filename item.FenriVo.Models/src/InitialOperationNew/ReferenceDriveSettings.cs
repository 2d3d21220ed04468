/*
 * Holds the product records with the reference trigger and method, the current limit switch,
 * configuration word 224 and the used I/O pin.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class ReferenceDriveSettings
{
    public ProductData ProductData { get; set; }
    public IntData ReferenceTrigger { get; set; }
    public IntData ReferenceMethod { get; set; }
    public IntData CurrentLimitSwitch { get; set; }
    public UIntData ConfigWord224 { get; set; }
    public IntData IOPinUsed { get; set; }
}
