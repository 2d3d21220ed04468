/*
 * Combines the connection status and current limit switch with the digital inputs, control bits
 * and status word. Error handling is an indexed value read per index.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class LimitSwitchConfiguration
{
    public IntData ConnectionStatus { get; set; }
    public IntData CurrentLimitSwitch { get; set; }
    public UIntData DigitalInputs { get; set; }
    public UIntData ControlBits { get; set; }
    public UIntData StatusWord { get; set; }
    public IntArrayData ErrorHandling { get; set; }
}
