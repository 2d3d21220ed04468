/*
 * Base view model for a page within a FunctionalGroup. It adds availability, visibility and a help
 * key and resource to FunctionalArea. IsVisible is never set from outside. It is recomputed from
 * IsAvailable, VisibilityMode and the Options whenever one of them changes, including god mode and
 * expert mode changes that arrive through OnOptionChanged. Changes to IsActive are turned into the
 * OnActivated and OnDeactivated hooks.
 */
using System.Linq.Expressions;

using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

using Wpf = item.FenriVo.Wpf;

namespace item.FenriVo.Wpf.ViewModels;

public abstract class FunctionalPage : FunctionalArea
{
    /// <summary>
    /// Both default to true, so a page is available and visible until a derived class restricts it.
    /// </summary>
    bool _isAvailable = true;
    bool _isVisible = true;
    private string _helpSearchKey;
    private string _helpResource;
    private VisibilityMode _visibilityMode;

    /// <summary>
    /// Assigned by FunctionalGroup when the page is added to its Pages and set back to null when it
    /// is removed.
    /// </summary>
    internal FunctionalGroup Group { get; set; }

    internal string HelpSearchKey
    {
        get => _helpSearchKey;
        set
        {
            _helpSearchKey = value;
            OnPropertyChanged(() => HelpSearchKey);
        }
    }

    internal string HelpResource
    {
        get => _helpResource;
        set
        {
            _helpResource = value;
            OnPropertyChanged(() => HelpResource);
        }
    }

    public bool IsAvailable
    {
        // God mode makes every page available, whatever _isAvailable holds.
        get => _isAvailable || Options?.IsGodModeActive == true;
        // The setter compares the old field value with the newly assigned one and notifies only on
        // a real change.
        protected set
        {
            // Property IsAvailable reacts to changes from the FunctionalArea base class
            if (_isAvailable != (_isAvailable = value))
                OnPropertyChanged(() => IsAvailable);
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        protected set
        {
            _isVisible = value;
            OnPropertyChanged(() => IsVisible);
        }
    }

    public VisibilityMode VisibilityMode
    {
        get => _visibilityMode;
        protected set
        {
            _visibilityMode = value;
            OnPropertyChanged(() => VisibilityMode);
        }
    }

    public FunctionalPage(object model) : base(model) { }

    protected virtual void OnActivated() { }
    protected virtual void OnDeactivated() { }

    protected override void OnPropertyChanged(PropertyName property)
    {
        // The base call runs first, so FunctionalArea has already subscribed to a newly injected
        // Options before visibility is recomputed from it.
        base.OnPropertyChanged(property);

        if (property.Equals(() => IsAvailable) || property.Equals(() => VisibilityMode) || property.Equals(() => Options))
        {
            // Visibility is derived from availability, the mode and the options, so it is
            // recomputed whenever one of them changes (the options are injected after construction).
            RefreshVisibility();
        }

        // Runs on every IsActive notification, including when the same value is set again, so the
        // hooks can fire more than once in a row.
        if (property.Equals(() => IsActive))
        {
            if (IsActive)
                OnActivated();
            else
                OnDeactivated();
        }
    }

    protected override void OnOptionChanged(PropertyName property)
    {
        base.OnOptionChanged(property);

        // Raising IsAvailable also reaches the visibility recomputation through OnPropertyChanged
        // above, so god mode changes update both values.
        if (property.Equals(() => Options.IsGodModeActive))
        {
            OnPropertyChanged(() => IsAvailable);
        }
        else if (property.Equals(() => Options.IsExpertModeActive))
        {
            RefreshVisibility();
        }
    }

    /// <summary>
    /// Example: available, god mode off, expert mode off and VisibilityMode Expert gives IsVisible
    /// false; switching expert mode on gives true.
    /// </summary>
    private void RefreshVisibility()
    {
        IsVisible = IsAvailable;

        // With Options null, god mode on or VisibilityMode None, visibility equals availability
        // and no mode filter is applied.
        if (Options?.IsGodModeActive == false && VisibilityMode != VisibilityMode.None)
        {
            IsVisible &= Options.IsExpertModeActive && VisibilityMode == Wpf.VisibilityMode.Expert
                      || !Options.IsExpertModeActive && VisibilityMode == Wpf.VisibilityMode.Simple;
        }
    }
}
