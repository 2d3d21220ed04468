/*
 * Holds the product records, the digital input word and the fourteen input-function values of the
 * I/O page. GetInputs hands the function values out as one sequence, so callers can loop over
 * them.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.IO;

public class DigitalInput
{
    public ProductData ProductData { get; set; }
    public UIntData DigitalInputs { get; set; }
    public IntData Start { get; set; }
    public IntData Stop { get; set; }
    public IntData StartStop { get; set; }
    public IntData Next1 { get; set; }
    public IntData Next2 { get; set; }
    public IntData Home { get; set; }
    public IntData ReferenceSwitch { get; set; }
    public IntData ReferenceStart { get; set; }
    public IntData StartPositioning { get; set; }
    public IntData DigitalSample { get; set; }
    public IntData DigitalHalt { get; set; }
    public IntData Forward { get; set; }
    public IntData Backward { get; set; }
    public IntData OperationSettingMode { get; set; }

    /// <summary>
    /// The input functions; each holds the input bit it is assigned to (0 = none).
    /// </summary>
    public IEnumerable<IntData> GetInputs()
    {
        // The array is built anew on each call from the current properties, so a property replaced
        // later shows in the next call, and an unset property appears as a null entry.
        return new[] { Start, Stop, StartStop, Next1, Next2, Home, ReferenceSwitch, ReferenceStart, StartPositioning, DigitalSample, DigitalHalt, Forward, Backward, OperationSettingMode };
    }
}
