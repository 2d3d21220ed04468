/*
 * Holds two unsigned 32 bit initialization state values of the controller.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class InitializationWizard
{
    public UIntData InitializationState { get; set; }
    public UIntData MetronixInitializationState { get; set; }
}
