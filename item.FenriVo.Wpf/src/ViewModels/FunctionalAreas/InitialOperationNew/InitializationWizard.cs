/*
 * Runs the initial-operation wizard. It creates every page in a fixed order, shows the available
 * ones and groups them by title key for navigation. A page becomes selectable only after all
 * earlier pages are validated. Page property events rebuild either the page list or the selectable
 * flags, and model state events jump straight to the last page or reset the wizard. Reaching the
 * last page sets IsFinished, which asks the device service to complete initialization, while Reset
 * asks it to reset; a disconnect restarts the pages without that service call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using TriniDat.AFW.Wpf.Internal;
using InitializationWizardModel = item.FenriVo.Models.InitialOperationNew.InitializationWizard;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class InitializationWizard : WizardGroup
    {
        /// <summary>
        /// Shared by all instances; OnPropertyChanged switches ContinueText between these two.
        /// </summary>
        private static TranslatedString _translatedContinueText = new TranslatedString("Button_Forward");

        private static TranslatedString _translatedFinishText = new TranslatedString("Button_Complete");

        private IServiceInterface _service;

        /// <summary>
        /// Every page in wizard order, available or not; Pages holds only the available subset and
        /// is rebuilt from this list.
        /// </summary>
        private List<FunctionalPage> _allPages = new List<FunctionalPage>();

        /// <summary>
        /// One entry per distinct title key: the first available page that carries that key.
        /// </summary>
        private List<WizardPage> _groupedPages = new List<WizardPage>();

        private static readonly ICommand RestartInitiationCommand = GetResource<ICommand>("RestartInitiationCommand");

        /// <summary>
        /// Last InitializationState applied, so repeated notifications with the same value do not
        /// reset the wizard again.
        /// </summary>
        private uint _previousInitializationState;

        private WizardPage _currentGroup;

        private bool _isFinished;

        private TranslatedString _continueText;

        public List<WizardPage> GroupedPages
        {
            get
            {
                return _groupedPages;
            }
            private set
            {
                _groupedPages = value;
                OnPropertyChanged(() => GroupedPages);
            }
        }

        public WizardPage CurrentGroup
        {
            get
            {
                return _currentGroup;
            }
            set
            {
                // The field is assigned before the comparison, so the old value is compared with
                // the new one and the field is updated either way.
                if (_currentGroup != (_currentGroup = value))
                {
                    // Selecting a group jumps to that group's first page; a null group is ignored.
                    SetCurrentGroup(value);
                    OnPropertyChanged(() => CurrentGroup);
                }
            }
        }

        protected new InitializationWizardModel Model => (InitializationWizardModel)base.Model;

        public bool IsFinished
        {
            get
            {
                return _isFinished;
            }
            private set
            {
                if (_isFinished != (_isFinished = value))
                {
                    OnPropertyChanged(() => IsFinished);
                }
            }
        }

        public TranslatedString ContinueText
        {
            get
            {
                return _continueText;
            }
            set
            {
                _continueText = value;
                OnPropertyChanged(() => ContinueText);
            }
        }

        public InitializationWizard(IServiceInterface service)
            : base(service.GetInitializationWizardNew())
        {
            _service = service;
            _service.Disconnected += OnDisconnected;
            CommandHandler.Register(RestartInitiationCommand, Reset);
            // The order of these adds is the wizard order; it decides which pages PageFinished
            // resets and which page is last.
            _allPages.Add(Application.Create<Connection>());
            _allPages.Add(Application.Create<WelcomePage>());
            _allPages.Add(Application.Create<ComponentSelection>());
            _allPages.Add(Application.Create<MotorConfiguration>());
            _allPages.Add(Application.Create<LimitSwitchConfiguration>());
            _allPages.Add(Application.Create<RegulatorCalibration>());
            _allPages.Add(Application.Create<ExtentCalibration>());
            _allPages.Add(Application.Create<NullPointSelection>());
            _allPages.Add(Application.Create<ReferenceDriveSettings>());
            _allPages.Add(Application.Create<ControllerEnableSettings>());
            _allPages.Add(Application.Create<FinalizeWizard>());
            foreach (FunctionalPage item in _allPages)
            {
                item.PropertyChanged += PagePropertyChanged;
            }
            // The page list is built before the model state is read, because
            // ApplyInitializationState selects from Pages.
            RefreshPages();
            Model.InitializationState.PropertyChanged += InitializationStateChanged;
            Model.MetronixInitializationState.PropertyChanged += InitializationStateChanged;
            HasHorizontalScrollBar = false;
            HasVerticalScrollBar = false;
            ApplyInitializationState();
        }

        private void ApplyInitializationState()
        {
            ExclusiveRefreshLock.LockExecute(Model.InitializationState, delegate
            {
                // A state of 1 selects the last page. Any other value runs Reset, which also calls
                // ResetInitialization on the service.
                if (Model.InitializationState.Value == 1)
                {
                    SelectedPage = Pages.Last();
                }
                else
                {
                    Reset();
                }
                // Stored after handling, so InitializationStateChanged can skip notifications that
                // carry the same value.
                _previousInitializationState = Model.InitializationState.Value;
            });
        }

        private void SetInitializationState()
        {
            ExclusiveRefreshLock.LockExecute(Model.InitializationState, async delegate
            {
                // Reset clears IsFinished before calling this, so calls from Reset always take the
                // reset branch.
                if (IsFinished)
                {
                    await _service.CompleteInitialization();
                }
                else
                {
                    await _service.ResetInitialization();
                }
            });
        }

        private void RefreshPages()
        {
            // Pages is rebuilt from scratch, so its order always follows _allPages.
            Pages.Clear();
            foreach (FunctionalPage item in _allPages.Where((FunctionalPage x) => x.IsAvailable))
            {
                Pages.Add(item);
            }
            List<WizardPage> list = new List<WizardPage>();
            // Grouping keeps the first page of each title key; later pages with the same key
            // appear only in Pages.
            foreach (WizardPage groupFirstPage in from WizardPage x in Pages
                    group x by x.Title.Key into x
                    select x.First())
            {
                list.Add(groupFirstPage);
                groupFirstPage.IsLastItem = false;
            }
            // IsLastItem goes to the last group that is not a FinalizeWizard; all other groups
            // were cleared just above.
            list.Last((WizardPage x) => !(x is FinalizeWizard)).IsLastItem = true;
            GroupedPages = list;
            // Keeps the selection while it is still available; otherwise moves to the first
            // available page.
            if (SelectedPage == null || !SelectedPage.IsAvailable)
            {
                SelectedPage = Pages.First((FunctionalPage x) => x.IsAvailable);
            }
        }

        private void RefreshSelectableState()
        {
            bool previousPagesValidated = true;
            try
            {
                // A page is selectable only if every earlier page is validated, and the first page
                // always is. Example: A validated, B not, C validated gives A and B selectable, C
                // not.
                foreach (WizardPage item in Pages.Cast<WizardPage>())
                {
                    item.IsSelectable = previousPagesValidated;
                    if (!item.IsValidated)
                    {
                        previousPagesValidated = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override bool NextWizardPageCanExecute()
        {
            // God mode marks the current page validated and always allows the step.
            if (Options.IsGodModeActive)
            {
                return CurrentPage.IsValidated = true;
            }
            WizardPage nextWizardPage = GetNextWizardPage();
            // Validation runs on each can-execute query, so the result reflects the page's current
            // data.
            CurrentPage.ValidateData();
            // Also blocked on the last page and whenever the next page is not yet selectable.
            return nextWizardPage != null && nextWizardPage.IsSelectable && CurrentPage != Pages.Last() && CurrentPage.IsValidated;
        }

        private void SetCurrentGroup(WizardPage group)
        {
            if (group != null)
            {
                SelectedPage = group;
            }
        }

        protected override void OnPropertyChanged(PropertyName property)
        {
            // Activating the wizard connects automatically when no connection exists.
            if (property.Equals(() => IsActive) && IsActive && !_service.IsConnected)
            {
                _service.Connect(ComDeviceType.AUTO, false);
            }
            // Becoming finished reports completion to the device service through
            // SetInitializationState.
            if (property.Equals(() => IsFinished) && IsFinished)
            {
                SetInitializationState();
            }
            if (property.Equals(() => SelectedPage))
            {
                // The second-to-last page shows the finish text because stepping from it reaches
                // the last page, which sets IsFinished. This indexing needs at least two pages.
                if (SelectedPage == Pages[Pages.Count - 2])
                {
                    ContinueText = _translatedFinishText;
                }
                else
                {
                    ContinueText = _translatedContinueText;
                }
                IsFinished = SelectedPage == Pages.Last();
            }
            if (property.Equals(() => SelectedPage) || property.Equals(() => GroupedPages))
            {
                if (SelectedPage != null)
                {
                    // Writes the field rather than CurrentGroup, so SetCurrentGroup is not called
                    // and the selection is not moved to the group's first page.
                    _currentGroup = GroupedPages.FirstOrDefault((WizardPage x) => x.Title.Key == SelectedPage.Title.Key);
                    OnPropertyChanged(() => CurrentGroup);
                }
            }
            base.OnPropertyChanged(property);
        }

        private void InitializationStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from InitializationState and MetronixInitializationState reach the same
            // check, which compares only InitializationState with the last applied value.
            if (e.PropertyEquals(() => Model.InitializationState.Value) && Model.InitializationState.Value != _previousInitializationState)
            {
                ApplyInitializationState();
            }
        }

        protected override void PageFinished(object sender, EventArgs e)
        {
            WelcomePage welcomePage = sender as WelcomePage;
            // Skips the Connection page, then every page up to and including the current one, and
            // resets the rest. Example: finishing MotorConfiguration resets
            // LimitSwitchConfiguration through FinalizeWizard. If the current page is Connection,
            // nothing is left and nothing is reset.
            foreach (WizardPage item in _allPages.Skip(1).SkipWhile((FunctionalPage x) => x != CurrentPage).Skip(1))
            {
                item.Reset();
            }
            if (welcomePage != null)
            {
                // The file name chosen on the welcome page is handed to the component selection
                // page.
                _allPages.OfType<ComponentSelection>().First().ImdFileName = welcomePage.ImdFileName;
            }
            NextWizardPage();
        }

        protected override void OnPageAdded(FunctionalPage page)
        {
            page.HasHorizontalScrollBar = false;
            page.HasVerticalScrollBar = false;
            page.HasInternalMargin = false;
        }

        private void PagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WizardPage page = sender as WizardPage;
            // Availability changes rebuild the page and group lists; validation changes only
            // refresh selectability.
            if (e.PropertyEquals(() => page.IsAvailable))
            {
                RefreshPages();
            }
            else if (e.PropertyEquals(() => page.IsValidated))
            {
                RefreshSelectableState();
            }
        }

        private void OnDisconnected()
        {
            // Unlike Reset, this sends no reset call to the device service.
            Restart();
            IsFinished = false;
            SelectedPage = Pages.First();
        }

        /// <summary>
        /// Triggered by RestartInitiationCommand and by any initialization state other than 1. It
        /// resets the pages, clears IsFinished, asks the service to reset initialization, and then
        /// selects the first page.
        /// </summary>
        public void Reset()
        {
            Restart();
            IsFinished = false;
            SetInitializationState();
            SelectedPage = Pages.First();
        }

        protected override void Restart()
        {
            // Resets every page, including unavailable ones, before the lists and selectable flags
            // are rebuilt from their new state.
            foreach (WizardPage item in _allPages)
            {
                item.Reset();
            }
            RefreshPages();
            RefreshSelectableState();
        }
    }
}
