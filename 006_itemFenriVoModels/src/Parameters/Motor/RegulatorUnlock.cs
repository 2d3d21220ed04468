using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.IDNs;
using TriniDat.Core.Shared;

namespace item.FenriVo.Models.Parameters.Motor;

public class RegulatorUnlock
{
    public UIntData UnlockSelector { get; set; }
    public ProductData ProductData { get; set; }
}
