/*
 * Base view model for the tabs and pages of the main window, holding layout flags (scroll bars,
 * margin, sidebar) and the enabled, locked and active state. Options is supplied by Ninject
 * property injection after construction; once it is set, this class subscribes to the options'
 * PropertyChanged event and forwards each change to the virtual OnOptionChanged. God mode in the
 * options overrides IsEnabled, so a change of that option is turned into an IsEnabled notification
 * for bindings.
 */
using System.ComponentModel;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

using item.FenriVo.Translation;

using Ninject;

namespace item.FenriVo.Wpf.ViewModels;

public abstract class FunctionalArea : ViewModel<object>
{
    /// <summary>
    /// Defaults to true, so an area is enabled unless a derived class turns it off.
    /// </summary>
    bool _isEnabled = true;

    private Options _options;
    private TranslatedString _title;
    private bool _isSidebarActive;
    private bool _hasHorizontalScrollBar;
    private bool _hasVerticalScrollBar;
    private bool _hasInternalMargin;
    private bool _isLocked;
    private bool _isActive;

    /// <summary>
    /// Property injection runs after the constructor, so Options is still null during construction
    /// and the getters below guard it with ?. checks.
    /// </summary>
    [Inject]
    public Options Options
    {
        get => _options;
        set
        {
            _options = value;
            OnPropertyChanged(() => Options);
        }
    }

    public TranslatedString Title
    {
        get => _title;
        protected set => Set(ref _title, value);
    }

    public bool IsSidebarActive
    {
        get => _isSidebarActive;
        protected set
        {
            _isSidebarActive = value;
            OnPropertyChanged(() => IsSidebarActive);
        }
    }

    public bool HasHorizontalScrollBar
    {
        get => _hasHorizontalScrollBar;
        set
        {
            _hasHorizontalScrollBar = value;
            OnPropertyChanged(() => HasHorizontalScrollBar);
        }
    }

    public bool HasVerticalScrollBar
    {
        get => _hasVerticalScrollBar;
        set
        {
            _hasVerticalScrollBar = value;
            OnPropertyChanged(() => HasVerticalScrollBar);
        }
    }

    public bool HasInternalMargin
    {
        get => _hasInternalMargin;
        set
        {
            _hasInternalMargin = value;
            OnPropertyChanged(() => HasInternalMargin);
        }
    }

    public bool IsEnabled
    {
        // Example: with _isEnabled false and IsGodModeActive true this returns true; with Options
        // still null it returns just _isEnabled.
        get => _isEnabled || Options?.IsGodModeActive == true;
        set
        {
            _isEnabled = value;
            OnPropertyChanged(() => IsEnabled);
        }
    }

    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            OnPropertyChanged(() => IsLocked);
        }
    }

    public bool IsActive
    {
        get => _isActive;
        set
        {
            _isActive = value;
            OnPropertyChanged(() => IsActive);
        }
    }

    public FunctionalArea(object model)
        : base(model)
    {
        HasHorizontalScrollBar = true;
        HasVerticalScrollBar = true;
        HasInternalMargin = true;
        IsSidebarActive = true;
    }

    protected override void OnPropertyChanged(PropertyName property)
    {
        // The base notification goes out first; the options subscription is added afterwards.
        base.OnPropertyChanged(property);

        if (property.Equals(() => Options) && Options != null)
        {
            // A handler is attached every time a non-null Options is notified, which is how later
            // option changes reach OnOptionChanged.
            Options.PropertyChanged += OptionPropertyChanged;
        }
    }

    /// <summary>
    /// IsEnabled depends on IsGodModeActive, so a change of that option has to raise IsEnabled for
    /// bindings to read the new value.
    /// </summary>
    protected virtual void OnOptionChanged(PropertyName property)
    {
        if (property.Equals(() => Options.IsGodModeActive))
        {
            OnPropertyChanged(() => IsEnabled);
        }
    }

    /// <summary>
    /// Wraps the raw property name string so that derived OnOptionChanged overrides can compare it
    /// with the same expression-based checks.
    /// </summary>
    private void OptionPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnOptionChanged(new PropertyName(e.PropertyName));
    }
}
