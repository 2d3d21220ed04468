/*
 * A signed 32 bit controller value with NumericalData's limits and bit view.
 */
namespace item.FenriVo.Models.DataObjects;

public class IntData : NumericalData<int>
{
}
