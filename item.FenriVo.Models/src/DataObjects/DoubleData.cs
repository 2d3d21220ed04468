namespace item.FenriVo.Models.DataObjects;

public class DoubleData : NumericalData<double>
{
    private string _unit;

    /// <summary>
    /// Limits the frontend sets on top of the controller limits; null when there are none.
    /// </summary>
    public double? FrontendMinimum { get; protected set; }

    public double? FrontendMaximum { get; protected set; }

    public string Unit
    {
        get => _unit;
        set
        {
            if (_unit != value)
            {
                _unit = value;
                OnPropertyChanged();
            }
        }
    }
}
