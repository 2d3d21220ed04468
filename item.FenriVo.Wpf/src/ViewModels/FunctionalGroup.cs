using System;
using System.Collections.Specialized;
using System.Linq;
using jtLib;
using System.Collections.ObjectModel;

using item.FenriVo.Translation;

using TriniDat.AFW.Shared;
using System.Linq.Expressions;

namespace item.FenriVo.Wpf.ViewModels;

/// <summary>
/// Describes a group of pages that are contained together on one tab item with breadcrumb pages.
/// </summary>
public class FunctionalGroup : FunctionalArea
{
    FunctionalPage _selectedPage;

    /// <summary>
    /// Gets the pages of this group.
    /// </summary>
    public ObservableCollection<FunctionalPage> Pages { get; private set; }

    /// <summary>
    /// Gets the selected page.
    /// </summary>
    public FunctionalPage SelectedPage
    {
        get => _selectedPage;
        set
        {
            // Only the newly selected page takes over the group's active state. The page that lost
            // selection is always deactivated first, so at most one page of the group is active at
            // a time.
            if (value != _selectedPage)
            {
                if (_selectedPage != null)
                    _selectedPage.IsActive = false;

                _selectedPage = value;

                if (_selectedPage != null)
                    _selectedPage.IsActive = IsActive;

                OnPropertyChanged(() => SelectedPage);
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionalGroup"/> class.
    /// </summary>
    /// <param name="pages">The pages.</param>
    public FunctionalGroup(TranslatedString title, params FunctionalPage[] pages)
        : this()
    {
        foreach (var page in pages)
            Pages.Add(page);

        Title = title;
    }

    public FunctionalGroup()
        : base(null)
    {
        Pages = new ObservableCollection<FunctionalPage>();
        Pages.CollectionChanged += OnPagesChanged;
    }

    public FunctionalGroup(object model)
        : base(model)
    {
        Pages = new ObservableCollection<FunctionalPage>();
        Pages.CollectionChanged += OnPagesChanged;
    }

    /// <summary>
    /// Called when the pages of the group changed.
    /// </summary>
    void OnPagesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            // OnPageAdded runs before Group is assigned, so an override cannot reach the owning
            // group through page.Group yet.
            foreach (FunctionalPage page in e.NewItems)
            {
                OnPageAdded(page);
                page.Group = this;
            }
        }

        if (e.OldItems != null)
            e.OldItems.OfType<FunctionalPage>().Do(x => x.Group = null);
    }

    protected override void OnPropertyChanged(PropertyName property)
    {
        // Keeps the selected page's active state in step with the group's, such as when its tab is
        // switched.
        if (property.Equals(() => IsActive))
        {
            if (SelectedPage != null)
                SelectedPage.IsActive = IsActive;
        }

        base.OnPropertyChanged(property);
    }

    protected virtual void OnPageAdded(FunctionalPage page) { }
}
