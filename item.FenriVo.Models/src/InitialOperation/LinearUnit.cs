namespace item.FenriVo.Models.InitialOperation;

/// <summary>
/// A linear unit as the regulator page selects it.
/// </summary>
public class LinearUnit
{
}
