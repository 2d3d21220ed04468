/*
 * Describes a safety module beside a ProductData entry. The serial is text, the status is
 * unsigned, the tolerance is a double, and connection status, type, revision and inputs are signed
 * integers.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Safety;

public class SafetyModule
{
    public ProductData ProductData { get; set; }
    public IntData ConnectionStatus { get; set; }
    public IntData Type { get; set; }
    public IntData Revision { get; set; }
    public StringData Serial { get; set; }
    public UIntData Status { get; set; }
    public IntData Inputs { get; set; }
    public DoubleData Tolerance { get; set; }
}
