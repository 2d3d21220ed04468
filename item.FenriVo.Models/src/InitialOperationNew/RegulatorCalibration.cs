/*
 * Holds the usable distance, the movement status and the IdentMOKStatus value.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class RegulatorCalibration
{
    public DoubleData UsableDistance { get; set; }
    public IntData MovementStatus { get; set; }
    public IntData IdentMOKStatus { get; set; }
}
