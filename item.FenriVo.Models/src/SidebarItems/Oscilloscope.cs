/*
 * Holds the oscilloscope signals: target and current rotation, torque and position, the contouring
 * error, the three analog inputs, the nominal current and the position area maximum. It also has
 * the digital input word and the product records.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.SidebarItems;

public class Oscilloscope
{
    public ProductData ProductData { get; set; }
    public DoubleData TargetRotation { get; set; }
    public DoubleData CurrentRotation { get; set; }
    public DoubleData TargetTorque { get; set; }
    public DoubleData CurrentTorque { get; set; }
    public DoubleData TargetPosition { get; set; }
    public DoubleData CurrentPosition { get; set; }
    public DoubleData ContouringError { get; set; }
    public DoubleData AnalogIn0 { get; set; }
    public DoubleData AnalogIn1 { get; set; }
    public DoubleData AnalogIn2 { get; set; }
    public DoubleData NominalCurrent { get; set; }
    public DoubleData PositionAreaMaximum { get; set; }
    public UIntData DigitalInputs { get; set; }
}
