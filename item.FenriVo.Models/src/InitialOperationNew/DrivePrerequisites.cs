/*
 * Gathers the product records with the status word, controller lock status, digital inputs and the
 * FSM status, inputs and type.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class DrivePrerequisites
{
    public ProductData ProductData { get; set; }
    public UIntData StatusWord { get; set; }
    public UIntData ControllerLockStatus { get; set; }
    public UIntData DigitalInputs { get; set; }
    public UIntData FsmStatus { get; set; }
    public IntData FsmInputs { get; set; }
    public IntData FsmType { get; set; }
}
