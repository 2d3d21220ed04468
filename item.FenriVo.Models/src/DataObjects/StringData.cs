/*
 * A text controller value; it notifies only when the new string differs under ordinal comparison.
 */
namespace item.FenriVo.Models.DataObjects;

public class StringData : DataObject
{
    private string _value;

    public string Value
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
