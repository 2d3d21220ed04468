/*
 * Holds the data objects a basic configuration binds to: product data, maximum system speed,
 * control bits and the four selected components as ints.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models;

public class BasicConfiguration
{
    public ProductData CurrentProductData { get; set; }
    public DoubleData MaximumSpeedSystem { get; set; }
    public UIntData ControlBits { get; set; }
    public IntData SelectedLinearUnit { get; set; }
    public IntData SelectedGearBox { get; set; }
    public IntData SelectedMotor { get; set; }
    public IntData SelectedLimitSwitch { get; set; }
}
