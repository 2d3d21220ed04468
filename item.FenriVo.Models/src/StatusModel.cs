/*
 * Bundles the status word, digital inputs, configuration word 224, operation mode and controller
 * lock status. It also holds the movement and its status, the connection status, the clearance
 * type selector and the valid-data flag.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models;

public class StatusModel
{
    public ProductData ProductData { get; set; }
    public UIntData StatusWord { get; set; }
    public UIntData DigitalInputs { get; set; }
    public UIntData ConfigWord224 { get; set; }
    public UIntData OperationMode { get; set; }
    public UIntData ControllerLockStatus { get; set; }
    public IntData MovementStatus { get; set; }
    public IntData Movement { get; set; }
    public IntData ConnectionStatus { get; set; }
    public UIntData ClearanceTypeSelector { get; set; }
    public BoolData HasValidData { get; set; }
}
