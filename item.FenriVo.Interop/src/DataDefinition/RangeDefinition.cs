/*
 * Holds one target's bound calculations and the objects they read; a null calculation leaves that
 * bound untouched.
 */
using item.EvsaLin;

namespace item.FenriVo.Interop.DataDefinition;

public class RangeDefinition
{
    public ISet<ComObjectType> Dependencies { get; } = new HashSet<ComObjectType>();

    public ComObjectType TargetId { get; set; }
    public Func<double>? MinimumCalculation { get; set; }
    public Func<double>? MaximumCalculation { get; set; }
}
