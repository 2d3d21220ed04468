/*
 * Holds the settings of three analog inputs as typed data wrappers beside a ProductData entry.
 * Input 0 has six settings, including position scale, filter time and a save-zero value. Inputs 1
 * and 2 have only a torque scale, a speed scale and an offset.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.IO;

public class AnalogInput
{
    public ProductData ProductData { get; set; }
    public DoubleData TorqueScaleIn0 { get; set; }
    public DoubleData SpeedScaleIn0 { get; set; }
    public DoubleData PositionScaleIn0 { get; set; }
    public DoubleData FilterTimeIn0 { get; set; }
    public DoubleData OffsetIn0 { get; set; }
    public DoubleData SaveZeroIn0 { get; set; }
    public DoubleData TorqueScaleIn1 { get; set; }
    public DoubleData SpeedScaleIn1 { get; set; }
    public DoubleData OffsetIn1 { get; set; }
    public DoubleData TorqueScaleIn2 { get; set; }
    public DoubleData SpeedScaleIn2 { get; set; }
    public DoubleData OffsetIn2 { get; set; }
}
