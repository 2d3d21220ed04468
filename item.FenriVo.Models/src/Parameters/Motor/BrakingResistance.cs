/*
 * Holds one signed external braking resistance value beside a ProductData entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Motor;

public class BrakingResistance
{
    public ProductData ProductData { get; set; }
    public IntData ExternalBrakingResistance { get; set; }
}
