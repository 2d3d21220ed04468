/*
 * Collects the connection status, the reference method and trigger, the tech module, the FSM type
 * and the current limit switch. Alongside these it holds the offset, actual position, security
 * distance and usable distance values. Integer values are IntData or UIntData, and positions and
 * distances are DoubleData.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class FinalizeWizard
{
    public IntData ConnectionStatus { get; set; }
    public IntData ReferenceMethod { get; set; }
    public UIntData TechModule { get; set; }
    public IntData FsmType { get; set; }
    public IntData ReferenceTrigger { get; set; }
    public IntData CurrentLimitSwitch { get; set; }
    public DoubleData OffsetPosition { get; set; }
    public DoubleData ActualPosition { get; set; }
    public DoubleData SecurityDistance { get; set; }
    public DoubleData UsableDistance { get; set; }
}
