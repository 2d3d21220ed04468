using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace item.FenriVo.Models.DataObjects;

/// <summary>
/// Base of every value a page shows: it notifies its changes and knows whether the user changed it
/// since the last read from the controller.
/// </summary>
public abstract class DataObject : INotifyPropertyChanged
{
    private bool _hasChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// True when the value was changed outside a refresh and is not yet written to the controller.
    /// </summary>
    public bool HasChanged
    {
        get => _hasChanged;
        protected set
        {
            if (_hasChanged != value)
            {
                _hasChanged = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True while the value is taken over from the controller; such changes do not mark HasChanged.
    /// </summary>
    public bool IsRefreshing { get; protected set; }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A changed value: marks HasChanged unless refreshing, then notifies.
    /// </summary>
    protected void OnValueChanged(string propertyName)
    {
        if (!IsRefreshing)
        {
            HasChanged = true;
        }

        OnPropertyChanged(propertyName);
    }
}
