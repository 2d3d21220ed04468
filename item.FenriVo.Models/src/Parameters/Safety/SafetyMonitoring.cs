/*
 * Holds unsigned control bits plus warning-temperature, over-temperature and undervoltage values
 * as doubles, with no ProductData entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Safety;

public class SafetyMonitoring
{
    public UIntData ControlBits { get; set; }
    public DoubleData WarnTemperature { get; set; }
    public DoubleData OverTemperature { get; set; }
    public DoubleData Undervoltage { get; set; }
}
