using System;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels;

/// <summary>
/// Describes a page containing a wizard, which requires validation and data application.
/// </summary>
public abstract class WizardPage : FunctionalPage
{
    /// <summary>
    /// This event is always called when the current wizard is finished.
    /// It allows a parent <see cref="WizardGroup"/> to switch to the next logical wizard.
    /// </summary>
    public event EventHandler Finished;

    bool _isValidated;
    bool _isSelectable;
    bool _isVisibleTabItem;

    /// <summary>
    /// Gets whether or not this page has been validated.
    /// Determines if the current wizard can proceed.
    /// </summary>
    public bool IsValidated
    {
        get => _isValidated;
        // Setting the flag does not refresh the navigation commands by itself; the next CanExecute
        // query decides the result.
        set
        {
            _isValidated = value;
            OnPropertyChanged(() => IsValidated);
        }
    }

    public bool IsLastItem { get; set; }
    
    /// <summary>
    /// Gets whether or not the page has been validated (first page is always <c>true</c>).
    /// Determines if the current page is selectable for previewing in the wizard.
    /// </summary>
    public virtual bool IsSelectable
    {
        get => _isSelectable;
        set
        {
            _isSelectable = value;
            OnPropertyChanged(() => IsSelectable);
        }
    }

    public virtual bool IsVisibleTabItem
    {
        get => _isVisibleTabItem;
        set
        {
            _isVisibleTabItem = value;
            OnPropertyChanged(() => IsVisibleTabItem);
        }
    }

    /// <summary>
    /// Pages start with their tab item visible and are not selectable until the group enables them.
    /// </summary>
    public WizardPage(object model) : base(model)
    {
        IsVisibleTabItem = true;
    }
    
    /// <summary>
    /// Checks whether or not the current page has been validated.
    /// </summary>
    /// <remarks>
    /// This method also determines the logic for <see cref="IsValidated"/>.
    /// All checks to validate the current wizard-page belong in this method.
    /// </remarks>
    public virtual void ValidateData()
    {
    }

    /// <summary>
    /// Applies the data from the current page to the wizard.
    /// </summary>
    public virtual void ApplyData()
    {
    }

    /// <summary>
    /// Resets the wizard page to its initial state and reinitializes all data.
    /// </summary>
    public virtual void Reset()
    {
        // Overrides that extend Reset should call the base so the page counts as unvalidated
        // again.
        IsValidated = false;
    }

    protected virtual void OnFinished()
    {
        // The group subscribes only for the page it currently holds, so this reaches the group
        // only while the page is selected.
        Finished?.Invoke(this, EventArgs.Empty);
    }
}
