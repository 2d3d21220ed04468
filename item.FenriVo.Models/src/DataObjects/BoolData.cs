/*
 * Boolean data object: an equal value is ignored, while a different one notifies and, outside a
 * refresh, marks HasChanged.
 */
namespace item.FenriVo.Models.DataObjects;

public class BoolData : DataObject
{
    private bool _value;

    public bool Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                OnValueChanged(nameof(Value));
            }
        }
    }
}
