/*
 * Collects angle-encoder parameters as typed data wrappers, with no logic of its own. Resolver
 * scaling comes in three pairs, for X2A, X2B and X10. Mode selectors, line count and output
 * resolution are unsigned, while offsets, the filter time constant and the synchronous position
 * are doubles.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Motor;

public class AngleTransmitter
{
    public ProductData ProductData { get; set; }
    public DoubleData AngleEncoderOffset { get; set; }
    public UIntData SyncModus { get; set; }
    public UIntData EncoderLines { get; set; }
    public UIntData X10Modus { get; set; }
    /// <summary>
    /// In each resolver pair the numerator is a signed IntData and the denominator an unsigned
    /// UIntData, so only the numerator can carry a negative sign.
    /// </summary>
    public IntData ResolverNumerator_X2A { get; set; }
    public UIntData ResolverDenominator_X2A { get; set; }
    public IntData ResolverNumerator_X2B { get; set; }
    public UIntData ResolverDenominator_X2B { get; set; }
    public IntData ResolverNumerator_X10 { get; set; }
    public UIntData ResolverDenominator_X10 { get; set; }
    public DoubleData TimeConstantSynchronousFilter { get; set; }
    public UIntData X1Modus { get; set; }
    public UIntData OutputResolution { get; set; }
    public DoubleData OutputOffset { get; set; }
    public UIntData ActualPosition { get; set; }
    public UIntData SyncSource { get; set; }
    public DoubleData SynchronousPosition { get; set; }
}
