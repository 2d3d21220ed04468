/*
 * Groups the settings of analog outputs 0 and 1, each with one unsigned value, a scale and a fixed
 * voltage, beside a ProductData entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.IO;

public class AnalogOutput
{
    public ProductData ProductData { get; set; }
    public UIntData AnalogOut0 { get; set; }
    public UIntData AnalogOut1 { get; set; }
    public DoubleData ScaleOut0 { get; set; }
    public DoubleData ScaleOut1 { get; set; }
    public DoubleData FixedVoltage0 { get; set; }
    public DoubleData FixedVoltage1 { get; set; }
}
