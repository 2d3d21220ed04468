/*
 * Holds the three analog input values, numbered 0 to 2.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.SidebarItems;

public class AnalogMonitor
{
    public DoubleData AnalogIn0 { get; set; }
    public DoubleData AnalogIn1 { get; set; }
    public DoubleData AnalogIn2 { get; set; }
}
