using item.Products;

namespace item.FenriVo.Models.DataObjects;

/// <summary>
/// The product records (motor, linear unit, gearbox, limit switch, controller) of the connected or
/// selected axis; each change is notified under the property's name.
/// </summary>
public class ProductData : DataObject
{
    private MotorData _motor;
    private LinearUnitData _linearUnit;
    private GearboxUnitData _gearBox;
    private LimitSwitchData _limitSwitch;
    private ControllerData _controller;

    public MotorData Motor
    {
        get => _motor;
        set => Set(ref _motor, value);
    }

    public LinearUnitData LinearUnit
    {
        get => _linearUnit;
        set => Set(ref _linearUnit, value);
    }

    public GearboxUnitData GearBox
    {
        get => _gearBox;
        set => Set(ref _gearBox, value);
    }

    public LimitSwitchData LimitSwitch
    {
        get => _limitSwitch;
        set => Set(ref _limitSwitch, value);
    }

    public ControllerData Controller
    {
        get => _controller;
        set => Set(ref _controller, value);
    }

    private void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where T : class
    {
        if (!ReferenceEquals(field, value))
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
