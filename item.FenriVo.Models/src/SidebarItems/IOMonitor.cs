/*
 * Holds the sidebar I/O monitor values: the product records, the unlock selector, the
 * input-function values and the digital output usage. Unlike DigitalInput, it has Positioning
 * instead of StartPositioning. It also has no digital input word and no GetInputs sequence.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.SidebarItems;

public class IOMonitor
{
    public ProductData ProductData { get; set; }
    public UIntData UnlockSelector { get; set; }
    public IntData Positioning { get; set; }
    public IntData Home { get; set; }
    public IntData Start { get; set; }
    public IntData Next1 { get; set; }
    public IntData Next2 { get; set; }
    public IntData Stop { get; set; }
    public IntData StartStop { get; set; }
    public IntData ReferenceSwitch { get; set; }
    public IntData ReferenceStart { get; set; }
    public IntData OperationSettingMode { get; set; }
    public IntData DigitalHalt { get; set; }
    public IntData Forward { get; set; }
    public IntData Backward { get; set; }
    public IntData DigitalSample { get; set; }
    public UIntData DigitalOutputUsage { get; set; }
}
