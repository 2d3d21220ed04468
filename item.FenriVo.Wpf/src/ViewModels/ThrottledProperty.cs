/*
 * Holds a value that updates at once but runs its async change callback only one call at a time.
 * While a callback runs, new values update only Value. When it finishes, SetValue runs again with
 * the latest value and calls back again only if that value differs from ThrottledValue.
 */
using System;
using System.Threading.Tasks;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Wpf.ViewModels;

public class ThrottledProperty<T> : WpfModel
{
    private T _currentValue;
    private T _throttledValue;
    private bool _isChanging;
    private Func<Task> _changeCallback;

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public T Value
    {
        get => _currentValue;
        set => ObserveErrors(SetValue(value));
    }

    /// <summary>
    /// Gets the throttled value.
    /// This property is set before the change callback is called.
    /// </summary>
    public T ThrottledValue
    {
        get => _throttledValue;
        private set => _throttledValue = value;
    }

    /// <summary>
    /// async void here lets the property setter start the task without awaiting it.
    /// </summary>
    private static async void ObserveErrors(Task task) => await task;

    public ThrottledProperty(Func<Task> changeCallback)
    {
        _changeCallback = changeCallback;
    }

    private async Task SetValue(T value)
    {
        Set(ref _currentValue, value, nameof(Value));

        // Example: Value set to 1 starts the callback; values 2 and 3 arrive during it; afterwards
        // ThrottledValue becomes 3 and the callback runs once more.
        if (!_isChanging && Set(ref _throttledValue, value, nameof(ThrottledValue)))
        {
            try
            {
                _isChanging = true;
                await _changeCallback();
            }
            finally
            {
                _isChanging = false;
            }

            // The recursion ends once the current value equals ThrottledValue, because Set then
            // reports no change.
            await SetValue(_currentValue);
        }
    }
}
