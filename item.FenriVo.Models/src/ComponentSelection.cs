/*
 * Groups the data objects for choosing components: two product data sets, the four selected
 * components, tech module, FsmType, application type and a ProdnosNotSaved flag.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models;

public class ComponentSelection
{
    public ProductData ProductData { get; set; }
    public ProductData CurrentProductData { get; set; }
    public IntData SelectedLinearUnit { get; set; }
    public IntData SelectedMotor { get; set; }
    public IntData SelectedGearBox { get; set; }
    public IntData SelectedLimitSwitch { get; set; }
    public UIntData TechModule { get; set; }
    public IntData FsmType { get; set; }
    public IntData AxisApplicationType { get; set; }
    public BoolData ProdnosNotSaved { get; set; }
}
