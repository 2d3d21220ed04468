/*
 * Holds the product records, the digital output word and the output usage value.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.IO;

public class DigitalOutput
{
    public ProductData ProductData { get; set; }
    public UIntData DigitalOutputs { get; set; }
    public UIntData DigitalOutputUsage { get; set; }
}
