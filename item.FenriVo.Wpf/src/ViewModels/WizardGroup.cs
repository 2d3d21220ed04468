using System;
using System.Linq;
using System.Windows.Input;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels;

/// <summary>
/// Describes a <see cref="FunctionalGroup"/> that is split up in a wizard with pages that require validation and data application.
/// </summary>
public class WizardGroup : FunctionalGroup
{
    static readonly ICommand NextPageCommand = GetResource<ICommand>("NextWizardPageCommand");
    static readonly ICommand PreviousPageCommand = GetResource<ICommand>("PreviousWizardPageCommand");

    /// <summary>
    /// Gets the current page.
    /// </summary>
    protected WizardPage CurrentPage { get; private set; }
    
    public WizardGroup(object model)
        : base(model)
    {
        InitializeCommandBindings();
    }
    
    private void InitializeCommandBindings()
    {
        CommandHandler.Register(NextPageCommand, NextWizardPageCanExecute, NextWizardPage);
        CommandHandler.Register(PreviousPageCommand, PreviousWizardPageCanExecute, PreviousWizardPage);
    }

    /// <summary>
    /// Gets the wizard page before the current wizard page.
    /// </summary>
    /// <returns></returns>
    protected WizardPage GetPreviousWizardPage()
    {
        int pageIndex = Pages.IndexOf(SelectedPage);
        // The index is clamped at 0, so on the first page this returns the first page itself. If
        // SelectedPage is not in Pages, IndexOf gives -1 and this also returns the first page.
        return (WizardPage)Pages[Math.Max(0, --pageIndex)];
    }

    /// <summary>
    /// Gets the wizard page after the current wizard page.
    /// </summary>
    /// <returns></returns>
    protected WizardPage GetNextWizardPage()
    {
        int pageIndex = Pages.IndexOf(SelectedPage);
        // The index is clamped to the last page, so on the last page this returns the last page
        // itself.
        return (WizardPage)Pages[Math.Min(Pages.Count - 1, ++pageIndex)];
    }

    protected override void OnPropertyChanged(PropertyName property)
    {
        // This block runs before the base raises the SelectedPage event, so handlers of that event
        // already see the new CurrentPage.
        if (property.Equals(() => SelectedPage))
        {
            // When another page is selected, unregister the event handler from the previous chosen page
            if (CurrentPage != null)
                CurrentPage.Finished -= PageFinished;

            // Apply data from the previous selected page when navigating forwards
            if (CurrentPage != null && CurrentPage.IsValidated)
                CurrentPage.ApplyData();

            // Update the current selected page
            CurrentPage = SelectedPage as WizardPage;

            // Register the event handler to the current chosen page
            if (CurrentPage != null)
                CurrentPage.Finished += PageFinished;
        }

        base.OnPropertyChanged(property);
    }

    protected virtual void PageFinished(object sender, System.EventArgs e)
    {
    }

    private bool PreviousWizardPageCanExecute()
        => SelectedPage != Pages.First();

    protected void PreviousWizardPage()
    {
        WizardPage previousPage = GetPreviousWizardPage();

        SelectedPage = previousPage;
    }

    protected virtual bool NextWizardPageCanExecute()
    {
        WizardPage nextPage = GetNextWizardPage();

        // ValidateData runs every time the command system queries CanExecute, so validation must
        // be cheap and free of side effects beyond setting IsValidated.
        CurrentPage.ValidateData();

        // Disables everything that comes after an invalid page
        if (!CurrentPage.IsValidated)
        {
            // Every page after an invalid one is locked, not just the next one. Only the page
            // directly after a valid page is unlocked again.
            int currentIndex = Pages.IndexOf(CurrentPage);
            var x = Pages.Skip(currentIndex + 1);

            foreach (var page in x)
            {
                ((WizardPage)page).IsSelectable = false;
            }
        }
        else
        {
            nextPage.IsSelectable = true;
        }

        return nextPage is not null && CurrentPage != Pages.Last() && CurrentPage.IsValidated;
    }

    protected void NextWizardPage()
    {
        SelectedPage = GetNextWizardPage();
    }

    protected virtual void Restart()
    {
        foreach (WizardPage page in Pages)
            page.Reset();

        WizardPage previousPage = (WizardPage)Pages.First();

        foreach (WizardPage page in Pages.Skip(1))
        {
            // Each page is selectable only if the page before it is validated. Right after Reset
            // this usually makes every page except the first unselectable.
            page.IsSelectable = previousPage.IsValidated;
            previousPage = page;
        }

        // Selecting the first page applies the old current page's data only if it is still
        // validated after Reset.
        SelectedPage = Pages.First();
    }
}
