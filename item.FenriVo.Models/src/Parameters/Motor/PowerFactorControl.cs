/*
 * Holds the IsPfcActive flag as a signed IntData rather than a boolean, beside a ProductData
 * entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Motor;

public class PowerFactorControl
{
    public ProductData ProductData { get; set; }
    public IntData IsPfcActive { get; set; }
}
