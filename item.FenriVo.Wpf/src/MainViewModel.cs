/*
 * Acts as the main window's view model: it builds the dashboard, the initialization wizard, the
 * parameter and positioning areas, the file and download pages and the sidebar tools, binds
 * commands from the resources to them, and tracks which area and page are shown. Navigation goes
 * through ShowArea, which resolves a page to its group and sets SelectedArea. The overridden
 * OnPropertyChanged then refreshes the selected page, contextual help, active-area flags and
 * focus, and events from the selected area keep page and help in step. Service events drive the
 * loading overlay, post-load checks and the return to the dashboard on disconnect, while
 * status-model events drive calibration lockout and regulator locking at shutdown. Closing the
 * main window is cancelled until TryShutdownApplication has handled an active controller and
 * unsaved data and calls CloseApplication(true).
 */
using Ninject;

using item.EvsaLin;
using item.Shared.OS;
using item.FenriVo.Models;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels;
using item.FenriVo.Wpf.ViewModels.DialogModels;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.Dashboard;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.Downloads;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.FileWizard;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Interop;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning;
using item.FenriVo.Wpf.ViewModels.SidebarItems;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using TriniDat.AFW.Wpf.Windows;

namespace item.FenriVo.Wpf
{
    public class MainViewModel : ViewModel<object>
    {
        /// <summary>
        /// Commands are looked up from application resources by key once, when the class is first
        /// initialized, so every instance shares them; InitializeCommandBindings attaches this
        /// instance's handlers and can-execute checks to them.
        /// </summary>
        private static readonly ICommand ShowDashboardPageCommand = GetResource<ICommand>("ShowDashboardPageCommand");
        private static readonly ICommand ShowInitializationWizardCommand = GetResource<ICommand>("ShowInitializationWizardCommand");
        private static readonly ICommand RestartInitiationCommand = GetResource<ICommand>("RestartInitiationCommand");
        private static readonly ICommand ShowParametersPageCommand = GetResource<ICommand>("ShowParametersPageCommand");
        private static readonly ICommand ShowPositioningPageCommand = GetResource<ICommand>("ShowPositioningPageCommand");
        private static readonly ICommand ShowCourseProgramCommand = GetResource<ICommand>("ShowCourseProgramCommand");
        private static readonly ICommand ShowFileWizardCommand = GetResource<ICommand>("ShowFileWizardCommand");
        private static readonly ICommand ShowDownloadsCommand = GetResource<ICommand>("ShowDownloadsCommand");
        private static readonly ICommand ShowCANOpenPageCommand = GetResource<ICommand>("ShowCANOpenPageCommand");
        private static readonly ICommand ShowPROFIBUSPageCommand = GetResource<ICommand>("ShowPROFIBUSPageCommand");
        private static readonly ICommand UnlockExpertPageCommand = GetResource<ICommand>("UnlockExpertPageCommand");

        private static readonly ICommand CloseApplicationCommand = GetResource<ICommand>("CloseApplicationCommand");
        private static readonly ICommand MinimizeApplicationCommand = GetResource<ICommand>("MinimizeApplicationCommand");
        private static readonly ICommand MaximizeApplicationCommand = GetResource<ICommand>("MaximizeApplicationCommand");

        private static readonly ICommand UndockSidebarItemCommand = GetResource<ICommand>("UndockSidebarItemCommand");
        private static readonly ICommand DragSidebarItemCommand = GetResource<ICommand>("DragSidebarItemCommand");

        private static readonly ICommand ShowOscilloscopeCommand = GetResource<ICommand>("ShowOscilloscopeCommand");
        private static readonly ICommand ToggleClearanceCommand = GetResource<ICommand>("ToggleClearanceCommand");

        private static readonly ICommand ClearAllErrorsCommand = GetResource<ICommand>("ClearAllErrorsCommand");
        private static readonly ICommand DumpErrorsCommand = GetResource<ICommand>("DumpErrorsCommand");
        private static readonly ICommand ShowErrorsCommand = GetResource<ICommand>("ShowErrorsCommand");

        private static readonly ICommand ConnectRegulatorCommandUSB = GetResource<ICommand>("ConnectRegulatorCommandUSB");
        private static readonly ICommand ConnectRegulatorCommandCOM = GetResource<ICommand>("ConnectRegulatorCommandCOM");
        private static readonly ICommand ConnectRegulatorCommandUDP = GetResource<ICommand>("ConnectRegulatorCommandUDP");
        private static readonly ICommand ConnectRegulatorCommandAUTO = GetResource<ICommand>("ConnectRegulatorCommandAUTO");
        private static readonly ICommand ConnectRegulatorCommandLAB = GetResource<ICommand>("ConnectRegulatorCommandLAB");
        private static readonly ICommand OpenUdpConnectionCommand = GetResource<ICommand>("OpenUdpConnectionCommand");
        private static readonly ICommand DisconnectRegulatorCommand = GetResource<ICommand>("DisconnectRegulatorCommand");

        private static readonly ICommand ApplySettingsCommand = GetResource<ICommand>("ApplySettingsCommand");

        private static readonly ICommand OpenDriveConfigurationCommand = GetResource<ICommand>("OpenDriveConfigurationCommand");

        private LanguageModel _selectedLanguage;
        private bool _isParameterAreaActive;
        private bool _isPositioningAreaActive;
        private FunctionalArea _selectedSidebarItem;
        private FunctionalArea _selectedArea;
        private FunctionalArea _selectedParameterArea;
        private FunctionalArea _selectedPositioningArea;
        private FunctionalPage _selectedPage;
        private bool _isGuiDisabled;
        private bool _isLoading;
        private TranslatedString _loadingMessage;
        private bool _isCalibrating;
        /// <summary>
        /// Set to true only by CloseApplication(true); while it is false, MainWindowClosing cancels
        /// every close request and runs the shutdown flow instead.
        /// </summary>
        private bool _isApplicationClosing;
        /// <summary>
        /// Set when the user chose to lock the regulator during shutdown; StatusWordChanged then
        /// closes the application once bit 12 of the status word clears, and
        /// CloseApplication(false) resets it.
        /// </summary>
        private bool _isLockingRegulator;
        private IServiceInterface _service;

        public AssemblyHelper VersionInfo { get; private set; }

        public DashboardWizard Dashboard { get; private set; }
        public InitializationWizard InitializationWizard { get; private set; }

        public CourseProgram CourseProgram { get; private set; }

        /// <summary>
        /// Searched by ShowArea&lt;T&gt; and SetActiveArea; matching is by reference, so a page
        /// inside one of these groups is not an entry itself.
        /// </summary>
        public List<FunctionalArea> ParameterAreas { get; private set; }
        public List<FunctionalArea> PositioningAreas { get; private set; }

        public FileWizard FileWizardPage { get; private set; }
        public Downloads DownloadsPage { get; private set; }

        public List<FunctionalArea> SidebarItems { get; private set; }
        /// <summary>
        /// Sidebar items shown docked: it starts as a copy of SidebarItems, loses an item when that
        /// item is undocked into its own window, and gets it back at its old relative position in
        /// OnChildWindowClosed.
        /// </summary>
        public ObservableCollection<FunctionalArea> DockedSidebarItems { get; private set; }

        public IEnumerable<LanguageModel> Languages { get; private set; }

        public LanguageModel SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            // Requires a non-null value, since its culture is read at once. Switches the
            // translation culture, help resources and the service's object language to the
            // two-letter name, reloads the help document only once a page is selected, and stores
            // the name under the "Language" setting that InitializeSelectedLanguage reads on the
            // next start.
            set
            {
                _selectedLanguage = value;
                string twoLetterLanguageName = _selectedLanguage.Culture.TwoLetterISOLanguageName;
                TranslationEngine.Engine.SetCulture(_selectedLanguage.Culture);

                Application.LoadHelpResources(twoLetterLanguageName);

                _service.SetObjectServiceLanguage(twoLetterLanguageName);
                if (SelectedPage != null)
                {
                    SetContextualHelp();
                }

                AppSettings.Set("Language", twoLetterLanguageName);

                OnPropertyChanged(() => SelectedLanguage);
            }
        }

        /// <summary>
        /// The getter always returns the same fixed text; the setter keeps nothing and only raises
        /// change notification.
        /// </summary>
        public string LABAddress
        {
            get
            {
                return "itemLab Axis 1";
            }
            set
            {
                OnPropertyChanged(() => LABAddress);
            }
        }

        public ViewModels.StatusItems.ErrorStatusModel ErrorModel { get; private set; }
        public ViewModels.StatusItems.OperationStatus ModeModel { get; private set; }
        public ContextualHelp ContextualHelp { get; private set; }
        public MessageModel MessageModel { get; private set; }

        /// <summary>
        /// Hides the base Model; the cast holds because the base was given service.GetStatusModel()
        /// in the constructor.
        /// </summary>
        public new StatusModel Model
        {
            get { return (StatusModel)base.Model; }
        }

        /// <summary>
        /// Filled by Ninject property injection after the constructor has run, so the constructor
        /// must not read it; the can-execute checks read it only when WPF queries them.
        /// </summary>
        [Inject]
        public Options Options { get; set; }

        /// <summary>
        /// Computed on each read; InitiationWizard_PropertyChanged raises its change notification
        /// whenever the wizard's IsActive or IsFinished changes.
        /// </summary>
        public bool IsInitiationWizardActiveAndNotFinished
        {
            get
            {
                return InitializationWizard.IsActive && !InitializationWizard.IsFinished;
            }
        }

        /// <summary>
        /// This flag and IsPositioningAreaActive are recomputed by SetActiveArea every time
        /// SelectedArea changes.
        /// </summary>
        public bool IsParameterAreaActive
        {
            get
            {
                return _isParameterAreaActive;
            }
            set
            {
                _isParameterAreaActive = value;
                OnPropertyChanged(() => IsParameterAreaActive);
            }
        }

        public bool IsPositioningAreaActive
        {
            get
            {
                return _isPositioningAreaActive;
            }
            set
            {
                _isPositioningAreaActive = value;
                OnPropertyChanged(() => IsPositioningAreaActive);
            }
        }

        public FunctionalArea SelectedSidebarItem
        {
            get
            {
                return _selectedSidebarItem;
            }
            set
            {
                _selectedSidebarItem = value;
                OnPropertyChanged(() => SelectedSidebarItem);
            }
        }

        public FunctionalArea SelectedArea
        {
            get
            {
                return _selectedArea;
            }
            // Only the selected area is subscribed to: the old area is unhooked before the new one
            // is hooked, so assigning the same area again neither doubles nor drops the handler.
            // The old area is deactivated only when it differs from the new one, so reselecting
            // keeps it active; null is accepted and leaves no area active. The OnPropertyChanged
            // override then refreshes page, help, flags and focus.
            set
            {
                UnhookAreaEvents(_selectedArea);

                if (_selectedArea != null && _selectedArea != value)
                {
                    _selectedArea.IsActive = false;
                }

                _selectedArea = value;

                HookAreaEvents(_selectedArea);

                if (_selectedArea != null && _selectedArea.IsActive == false)
                {
                    _selectedArea.IsActive = true;
                }

                OnPropertyChanged(() => SelectedArea);
            }
        }

        public FunctionalArea SelectedParameterArea
        {
            get
            {
                return _selectedParameterArea;
            }
            set
            {
                _selectedParameterArea = value;
                OnPropertyChanged(() => SelectedParameterArea);
            }
        }

        public FunctionalArea SelectedPositioningArea
        {
            get
            {
                return _selectedPositioningArea;
            }
            set
            {
                _selectedPositioningArea = value;
                OnPropertyChanged(() => SelectedPositioningArea);
            }
        }

        public FunctionalPage SelectedPage
        {
            get
            {
                return _selectedPage;
            }
            set
            {
                _selectedPage = value;
                OnPropertyChanged(() => SelectedPage);
            }
        }

        /// <summary>
        /// Mirrors IsCalibrating; the OnPropertyChanged override copies the value over whenever
        /// IsCalibrating changes.
        /// </summary>
        public bool IsGuiDisabled
        {
            get
            {
                return _isGuiDisabled;
            }
            private set
            {
                _isGuiDisabled = value;
                OnPropertyChanged(() => IsGuiDisabled);
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            private set
            {
                _isLoading = value;
                OnPropertyChanged(() => IsLoading);
            }
        }

        public TranslatedString LoadingMessage
        {
            get
            {
                return _loadingMessage;
            }
            private set
            {
                _loadingMessage = value;
                OnPropertyChanged(() => LoadingMessage);
            }
        }

        public bool IsCalibrating
        {
            get
            {
                return _isCalibrating;
            }
            private set
            {
                _isCalibrating = value;
                OnPropertyChanged(() => IsCalibrating);
            }
        }

        /// <summary>
        /// Command bindings are registered first; their handlers read the areas only when invoked,
        /// so the areas created afterwards are in place before any command can run.
        /// </summary>
        public MainViewModel(IServiceInterface service)
            : base(service.GetStatusModel())
        {
            _service = service;

            InitializeCommandBindings();
            VersionInfo = Application.VersionInfo;
            Dashboard = Application.Create<DashboardWizard>();
            InitializationWizard = Application.Create<InitializationWizard>();
            InitializationWizard.PropertyChanged += InitiationWizard_PropertyChanged;
            // Mixes one configuration area created here with four shared groups from
            // ParameterGroups; ShowArea<T> searches both the entries and the pages of these
            // groups.
            ParameterAreas = new List<FunctionalArea>
            {
                Application.Create<ViewModels.FunctionalAreas.BasicConfiguration>(),
                ParameterGroups.SafetyParameters,
                ParameterGroups.DeviceParameters,
                ParameterGroups.InOutParameters,
                ParameterGroups.CommunicationParameters
            };
            CourseProgram = Application.Create<CourseProgram>();
            CourseProgram.PropertyChanged += CourseProgramPropertyChanged;
            PositioningAreas = new List<FunctionalArea>
            {
                Application.Create<ReferenceDrive>(),
                Application.Create<TestDrive>()
            };
            FileWizardPage = Application.Create<FileWizard>();
            DownloadsPage = Application.Create<Downloads>();
            ContextualHelp = Application.Create<ContextualHelp>();
            SidebarItems = new List<FunctionalArea>
            {
                Application.Create<ActualValues>(),
                Application.Create<IOMonitor>(),
                Application.Create<AnalogMonitor>(),
                Application.Create<Oscilloscope>(),
                ContextualHelp
            };
            // Every sidebar item starts docked.
            DockedSidebarItems = new ObservableCollection<FunctionalArea>(SidebarItems);
            Languages = new List<LanguageModel>
            {
                new LanguageModel("de", "flagGerman"),
                new LanguageModel("en", "flagEnglish"),
                new LanguageModel("fr", "flagFrench"),
                new LanguageModel("es", "flagSpanish"),
                new LanguageModel("it", "flagItalian"),
                new LanguageModel("pl", "flagPolish"),
            };
            // Runs after Languages is filled and after ContextualHelp exists; SelectedPage is
            // still null here, so the setter skips reloading the help document.
            InitializeSelectedLanguage();
            MessageModel = Application.Create<MessageModel>();
            ErrorModel = new ViewModels.StatusItems.ErrorStatusModel(Model, service);
            ModeModel = new ViewModels.StatusItems.OperationStatus(Model);

            // These service and status-model subscriptions are made once here and are not removed
            // anywhere in this class.
            _service.LoadingStarted += OnLoadingStarted;
            _service.LoadingEnded += OnLoadingEnded;
            _service.DataLoaded += OnDataLoaded;
            _service.Disconnected += OnDisconnected;
            Model.StatusWord.PropertyChanged += StatusWordChanged;
            Model.MovementStatus.PropertyChanged += OnMovementStatusChanged;

            // Main window closing is routed through MainWindowClosing, and closed child windows
            // are checked in OnChildWindowClosed so undocked sidebar items can return to the dock.
            WindowManager.WindowClosed += OnChildWindowClosed;
            WindowManager.MainWindow.Closing += MainWindowClosing;
            // Each selection below navigates through the OnPropertyChanged override: the first
            // positioning area is shown, then the first page of the in/out parameter group, and
            // SelectedArea = Dashboard comes last so the dashboard is what the user sees.
            SelectedPositioningArea = PositioningAreas.First();
            SelectedParameterArea = ParameterGroups.InOutParameters;
            SelectedSidebarItem = SidebarItems.First();
            SelectedArea = Dashboard;
        }

        private void InitiationWizard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsActive" || e.PropertyName == "IsFinished")
            {
                OnPropertyChanged(() => IsInitiationWizardActiveAndNotFinished);
            }
        }

        /// <summary>
        /// When the course program's help resource changes, the help document is reloaded from
        /// SelectedPage, which keeps the shown help current while the course program is the
        /// selected page.
        /// </summary>
        private void CourseProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => ((CourseProgram)sender).HelpResource))
            {
                SetContextualHelp();
            }
        }

        /// <summary>
        /// Parameter, positioning and course program pages need valid data, applying settings needs
        /// a connected controller, and the clearance toggle follows CanToggleAmplifierClearance;
        /// IsGodModeActive bypasses each of these checks. The undock and drag commands share one
        /// handler and one check, so a drag undocks an item just as the undock command does.
        /// </summary>
        private void InitializeCommandBindings()
        {
            CommandHandler.Register(ShowDashboardPageCommand, () => { ShowArea(Dashboard); });
            CommandHandler.Register(ShowInitializationWizardCommand, () => { ShowArea(InitializationWizard); });
            CommandHandler.Register(RestartInitiationCommand, () => { ResetInitiationWizard(); });
            CommandHandler.Register<FunctionalArea>(ShowParametersPageCommand,
                                                    (x) => { return Model.HasValidData.Value == true || Options.IsGodModeActive == true; },
                                                    ShowArea);
            CommandHandler.Register<FunctionalArea>(ShowPositioningPageCommand,
                                                    (x) => { return Model.HasValidData.Value == true || Options.IsGodModeActive == true; },
                                                    ShowArea);
            CommandHandler.Register<FunctionalArea>(UnlockExpertPageCommand, UnlockArea);
            CommandHandler.Register(ShowCourseProgramCommand,
                                    () => { return Model.HasValidData.Value == true || Options.IsGodModeActive == true; },
                                    () => { ShowArea(CourseProgram); });
            CommandHandler.Register(ShowFileWizardCommand, () => { ShowArea(FileWizardPage); });
            CommandHandler.Register(ShowDownloadsCommand, () => { ShowArea(DownloadsPage); });
            CommandHandler.Register(ShowCANOpenPageCommand, () => { ShowArea<CANOpen>(); });
            CommandHandler.Register(ShowPROFIBUSPageCommand, () => { ShowArea<Profibus>(); });
            CommandHandler.Register(CloseApplicationCommand, () => { CloseApplication(false); });
            CommandHandler.Register(MinimizeApplicationCommand, () => { MinimizeApplication(); });
            CommandHandler.Register(MaximizeApplicationCommand, () => { MaximizeApplication(); });
            CommandHandler.Register<FunctionalArea>(UndockSidebarItemCommand, UndockSidebarWindowCanExecute, UndockSidebarWindow);
            CommandHandler.Register<FunctionalArea>(DragSidebarItemCommand, UndockSidebarWindowCanExecute, UndockSidebarWindow);
            CommandHandler.Register(ShowOscilloscopeCommand, () => { ShowOscilloscope(); });
            CommandHandler.Register(ClearAllErrorsCommand, () => { ClearAllErrors(); });
            CommandHandler.Register(DumpErrorsCommand, () => { DumpErrors(); });
            CommandHandler.Register(ShowErrorsCommand, () => { ShowErrors(); });
            CommandHandler.Register(ToggleClearanceCommand,
                                    () => { return CanToggleAmplifierClearance() || Options.IsGodModeActive; },
                                    () => { ToggleAmplifierClearance(); });
            CommandHandler.Register(ApplySettingsCommand,
                                    () => { return Model.ConnectionStatus.Value == (int)ComStatus.CONNECTED || Options.IsGodModeActive; },
                                    () => { _service.SaveAndResetController(); });
            CommandHandler.Register(ConnectRegulatorCommandUSB, () => { _service.Connect(ComDeviceType.USB); });
            CommandHandler.Register(ConnectRegulatorCommandCOM, () => { _service.Connect(ComDeviceType.RS232); });
            CommandHandler.Register(ConnectRegulatorCommandUDP, () => { _service.Connect(ComDeviceType.UDP); });
            CommandHandler.Register(ConnectRegulatorCommandAUTO, () => { _service.Connect(ComDeviceType.AUTO); });
            CommandHandler.Register(ConnectRegulatorCommandLAB, () => { ConnectToRegulatorLAB(); });
            CommandHandler.Register(OpenUdpConnectionCommand, () => { OpenUdpConnectionDialog(); });
            CommandHandler.Register(DisconnectRegulatorCommand, () => { _service.Disconnect(); });
            CommandHandler.Register(OpenDriveConfigurationCommand, () => { OpenDriveConfiguration(); });
        }

        /// <summary>
        /// Picks the first language that matches, in this order: the saved "Language" setting, the
        /// translation engine's current culture, then the entry whose culture name is "en". Only
        /// the first lookup is guarded, so a failure while reading the setting falls through to the
        /// next check instead of stopping construction.
        /// </summary>
        private void InitializeSelectedLanguage()
        {
            LanguageModel language = null;

            try
            {
                language = Languages.FirstOrDefault((x) => x.Culture.TwoLetterISOLanguageName == AppSettings.Get("Language"));
                if (language != null)
                {
                    SelectedLanguage = language;
                    return;
                }
            }
            catch
            {
                // Go to next language check
            }

            language = Languages.FirstOrDefault((x) => x.Culture.TwoLetterISOLanguageName == TranslationEngine.Engine.CurrentCulture.TwoLetterISOLanguageName);
            if (language != null)
            {
                SelectedLanguage = language;
                return;
            }

            SelectedLanguage = Languages.FirstOrDefault((x) => x.Culture.Name == "en");
        }

        private void ConnectToRegulatorLAB()
        {
            _service.ConnectLab(1, "TestUser", "TestPass", "someToken1");
        }

        private void OpenUdpConnectionDialog()
        {
            WindowManager.ShowDialog(Application.Create<UdpConnectionDialog>());
        }

        /// <summary>
        /// Disabled or locked areas are ignored; a locked area opens only through UnlockArea. A
        /// page in a group is shown by selecting it inside the group and showing the group, so
        /// SelectedArea becomes the group, not the page. A group whose selected page is missing or
        /// hidden switches to its first visible page, which may be null; anything else, null
        /// included, becomes SelectedArea as given.
        /// </summary>
        private void ShowArea(FunctionalArea area)
        {
            if (area != null && area.IsEnabled == false)
            {
                return;
            }

            if (area != null && area.IsLocked)
            {
                return;
            }

            FunctionalPage page = area as FunctionalPage;
            FunctionalGroup group = area as FunctionalGroup;

            if (page != null && page.Group != null)
            {
                page.Group.SelectedPage = page;
                SelectedArea = page.Group;
            }
            else if (group != null && group.SelectedPage?.IsVisible != true)
            {
                group.SelectedPage = group.Pages.FirstOrDefault(x => x.IsVisible);
                SelectedArea = group;
            }
            else
            {
                SelectedArea = area;
            }
        }

        /// <summary>
        /// Finds the first area of type T, searching the parameter areas, then the pages of the
        /// parameter groups, then the positioning areas; when none matches, ShowArea(null) clears
        /// SelectedArea. Setting SelectedParameterArea to a group first shows that group's first
        /// page through ShowLeftSidebarItem, and the following ShowArea(page) then switches to the
        /// requested page, so for a type found inside a group the first page is selected before the
        /// target replaces it.
        /// </summary>
        private void ShowArea<T>() where T : FunctionalArea
        {
            List<FunctionalArea> areas = ParameterAreas;
            T page = ParameterAreas.OfType<T>().FirstOrDefault();

            if (page != null)
            {
                SelectedParameterArea = page;
                ShowArea(page);
                return;
            }

            foreach (FunctionalGroup group in areas.OfType<FunctionalGroup>())
            {
                page = group.Pages.OfType<T>().FirstOrDefault();

                if (page != null)
                {
                    SelectedParameterArea = group;
                    ShowArea(page);
                    return;
                }
            }

            areas = PositioningAreas;
            page = PositioningAreas.OfType<T>().FirstOrDefault();

            if (page != null)
            {
                SelectedPositioningArea = page;
                ShowArea(page);
                return;
            }

            ShowArea(null);
        }

        /// <summary>
        /// Does nothing for null or unlocked areas. The confirmation uses Yes as the accept button
        /// and No as the retry button, so only Yes unlocks the area and opens it; any other result
        /// leaves it locked.
        /// </summary>
        private void UnlockArea(FunctionalArea area)
        {
            if (area != null && area.IsLocked)
            {
                ErrorMessage message = new ErrorMessage("Title_Caution", "Warning_UnlockCommandLine")
                {
                    Icon = MessageIcon.Warning,
                    AcceptKey = "Button_Yes",
                    RetryKey = "Button_No",
                    HasRetryButton = true,
                };

                if (message.RunOnce() == MessageResult.Accept)
                {
                    area.IsLocked = false;
                    ShowArea(area);
                }
            }
        }

        private void ShowInitiationWizard(bool useNewWizard)
        {
            ShowArea(InitializationWizard);
        }

        /// <summary>
        /// Reset runs before ShowArea, so the wizard is shown only after it has been reset.
        /// </summary>
        private void ResetInitiationWizard()
        {
            InitializationWizard.Reset();
            ShowArea(InitializationWizard);
        }

        /// <summary>
        /// Side effects run before the base raises the event, so listeners see the refreshed page,
        /// help and flags. For SelectedArea, RefreshSelectedPage must come before SetContextualHelp
        /// because the help is looked up from SelectedPage. Changes of SelectedParameterArea or
        /// SelectedPositioningArea navigate at once via ShowLeftSidebarItem, which can set
        /// SelectedArea and re-enter this method.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            if (property.Equals(() => IsCalibrating))
            {
                IsGuiDisabled = IsCalibrating;
            }
            if (property.Equals(() => SelectedArea))
            {
                RefreshSelectedPage();
                SetContextualHelp();
                SetActiveArea();
                ResetFocus();
            }
            if (property.Equals(() => SelectedParameterArea))
            {
                ShowLeftSidebarItem(SelectedParameterArea);
            }
            if (property.Equals(() => SelectedPositioningArea))
            {
                ShowLeftSidebarItem(SelectedPositioningArea);
            }

            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// A plain area is shown as it is; a group is shown at its first page without checking that
        /// page's visibility, and an empty group shows nothing.
        /// </summary>
        private void ShowLeftSidebarItem(FunctionalArea area)
        {
            FunctionalGroup group = area as FunctionalGroup;

            if (group == null)
            {
                ShowArea(area);
                return;
            }

            FunctionalPage page = group.Pages.FirstOrDefault();

            if (page != null)
            {
                ShowArea(page);
            }
        }

        /// <summary>
        /// Subscribed only on the selected area; when that area switches its own page, the shown
        /// page, help and focus follow without SelectedArea changing.
        /// </summary>
        private void OnAreaPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedPage")
            {
                RefreshSelectedPage();
                SetContextualHelp();
                ResetFocus();
            }
        }        

        /// <summary>
        /// A null message key falls back to "Text_PleaseWait".
        /// </summary>
        private void OnLoadingStarted(string messageKey)
        {
            IsLoading = true;
            LoadingMessage = new TranslatedString(messageKey ?? "Text_PleaseWait");
        }

        /// <summary>
        /// Requery makes WPF re-run the can-execute checks, which depend on values such as
        /// HasValidData that the load may have changed.
        /// </summary>
        private void OnLoadingEnded()
        {
            IsLoading = false;
            LoadingMessage = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnDataLoaded()
        {
            // An unsupported controller is disconnected at once, before any clearance question is
            // asked. Data from a file with no controller connected has no controller to check.
            if (_service.IsConnected && Model.ProductData.Controller.IsNotSupported)
            {
                _service.Disconnect();
                Message.Show("Error_ControllerNotSupported", "Title_Information", MessageButton.OK, false);
                return;
            }

            // Ask for "Clearance by PC" only if clearance is needed and not using logical invert
            if (Model.ClearanceTypeSelector.Value != (uint)ReglerFreigabeSelector.NoNeedForClearance &&
                Model.ClearanceTypeSelector.Value != (uint)ReglerFreigabeSelector.OnlyPC)
            {
                // PC-controlled enabling is offered only on an idle connection. Accepting writes
                // OnlyPC to the controller model, and later loads then skip this question.
                if (Model.ConnectionStatus.Value == (int)ComStatus.CONNECTED &&
                    Message.Show("Confirm_UsePcControllerEnable", "Title_Information", MessageButton.YesNo) == MessageResult.Accept)
                {
                    Model.ClearanceTypeSelector.Value = (uint)ReglerFreigabeSelector.OnlyPC;
                }
            }
        }

        /// <summary>
        /// The dashboard, file wizard and initialization wizard stay shown after a disconnect; any
        /// other area is replaced by the dashboard. Requery then re-evaluates commands that need a
        /// connection.
        /// </summary>
        private void OnDisconnected()
        {
            if (SelectedArea != Dashboard && SelectedArea != FileWizardPage && SelectedArea != InitializationWizard)
            {
                SelectedArea = Dashboard;
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// A close request is cancelled and handed to TryShutdownApplication until
        /// CloseApplication(true) sets _isApplicationClosing; only then does the next Close go
        /// through.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (_isApplicationClosing == false)
            {
                e.Cancel = true;
                TryShutdownApplication();
            }
        }

        /// <summary>
        /// When the user chose to lock the regulator on shutdown, a status update with bit 12 clear
        /// closes the window again. CloseApplication(false) resets the locking flag, so that close
        /// returns through MainWindowClosing and TryShutdownApplication, which now skips the
        /// regulator warning because bit 12 is clear.
        /// </summary>
        private void StatusWordChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Values")
            {
                if (!Model.StatusWord.Values[12] && _isLockingRegulator)
                {
                    CloseApplication(false);
                }
            }
        }

        /// <summary>
        /// Only changes of Value matter. Calibrating means the generator is active and the movement
        /// mode is one of the four calibration modes; any other mode, or an inactive generator,
        /// clears the flag, and the OnPropertyChanged override passes it on to IsGuiDisabled.
        /// </summary>
        private void OnMovementStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
            {
                return;
            }

            var isMoving = Model.MovementStatus.Value == (int)Models.InitialOperation.MovementStatus.GeneratorActive;
            IsCalibrating = isMoving && (Model.Movement.Value == (int)MovementMode.CalibrateMotor ||
                                         Model.Movement.Value == (int)MovementMode.CalibrateMotorVoltage ||
                                         Model.Movement.Value == (int)MovementMode.CalibrateAngleEncoder ||
                                         Model.Movement.Value == (int)MovementMode.CalibrateExtents);
        }

        /// <summary>
        /// Only docked items can be undocked, and undocking removes the item from the dock, so an
        /// item cannot be undocked twice before it is docked again.
        /// </summary>
        private bool UndockSidebarWindowCanExecute(FunctionalArea viewModel)
        {
            return DockedSidebarItems.Contains(viewModel);
        }

        /// <summary>
        /// The window is placed so the pointer, in screen coordinates, sits 100 units from its left
        /// edge and 15 below its top: with the pointer at (800, 400) it opens at left 700, top 385,
        /// 300 wide and 500 high.
        /// </summary>
        private void UndockSidebarWindow(FunctionalArea viewModel)
        {
            DockedSidebarItems.Remove(viewModel);
      
            var window = WindowManager.MainWindow;
            var screenPoint = window.PointToScreen(Mouse.GetPosition(null));
            var windowPosition = new WindowPosition
            {
                Left = screenPoint.X - 100,
                Top = screenPoint.Y - 15,
                Width = 300,
                Height = 500
            };

            WindowManager.ShowWindow(viewModel, windowPosition);
        }

        /// <summary>
        /// Re-docks a closed sidebar window before the next item, in SidebarItems order, that is
        /// still docked, or at the end when none is. With SidebarItems A, B, C, D, E and docked A,
        /// D, closing C finds D at docked index 1 and gives A, C, D. The item then becomes the
        /// selected sidebar item; closed windows of other view models are ignored.
        /// </summary>
        private void OnChildWindowClosed(object sender, WindowEventArgs e)
        {
            if (SidebarItems.Any(x => ReferenceEquals(x, e.ViewModel)))
            {
                var viewModel = (FunctionalArea)e.ViewModel;
                int originalIndex = SidebarItems.IndexOf(viewModel);
                int indexToInsert = DockedSidebarItems.Count;

                var nextDockedViewModel = SidebarItems.Where((x, i) => i > originalIndex)
                                                      .FirstOrDefault((x) => DockedSidebarItems.Contains(x));

                if (nextDockedViewModel != null)
                {
                    indexToInsert = DockedSidebarItems.IndexOf(nextDockedViewModel);
                }

                DockedSidebarItems.Insert(indexToInsert, viewModel);
                SelectedSidebarItem = viewModel;
            }
        }

        private void HookAreaEvents(FunctionalArea area)
        {
            if (area != null)
            {
                area.PropertyChanged += OnAreaPropertyChanged;
            }
        }

        private void UnhookAreaEvents(FunctionalArea area)
        {
            if (area != null)
            {
                area.PropertyChanged -= OnAreaPropertyChanged;
            }
        }

        /// <summary>
        /// A group contributes its own selected page, a page stands for itself, and any other area
        /// gives null.
        /// </summary>
        private void RefreshSelectedPage()
        {
            FunctionalGroup group = SelectedArea as FunctionalGroup;

            if (group != null)
            {
                SelectedPage = group.SelectedPage;
            }
            else
            {
                SelectedPage = SelectedArea as FunctionalPage;
            }
        }

        /// <summary>
        /// Passes null when there is no page or no help resource, so the help panel is given no
        /// document.
        /// </summary>
        private void SetContextualHelp()
        {
            FlowDocument helpDocument = null;

            if (SelectedPage?.HelpResource != null)
            {
                helpDocument = GetResource<FlowDocument>(SelectedPage.HelpResource);
            }

            ContextualHelp.SetHelpDocument(helpDocument);
        }

        /// <summary>
        /// Matching is by reference against the two lists; since ShowArea selects a group rather
        /// than its page, a page shown through its group counts by that group.
        /// </summary>
        private void SetActiveArea()
        {
            IsPositioningAreaActive = PositioningAreas.Contains(SelectedArea);
            IsParameterAreaActive = ParameterAreas.Contains(SelectedArea);
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and clears the main window's focused
        /// element, so no control of the previous area keeps focus.
        /// </summary>
        private void ResetFocus()
        {
            Application.Dispatcher.Invoke(() =>
            {
                FocusManager.SetFocusedElement(System.Windows.Application.Current.MainWindow, null);
            });
        }

        private void OpenDriveConfiguration()
        {
            DriveConfigurationDialog dialog = Application.Create<DriveConfigurationDialog>();
            dialog.RunOnce();
        }

        /// <summary>
        /// Allowed only while connected and when the clearance selector is NoNeedForClearance or
        /// OnlyPC. An active error blocks only the case where bit 12 of the status word is clear;
        /// with bit 12 set the toggle disables the controller, and that stays possible despite
        /// errors.
        /// </summary>
        private bool CanToggleAmplifierClearance()
        {
            if (Model.ConnectionStatus.Value == (int)ComStatus.CONNECTED)
            {
                if (Model.ClearanceTypeSelector.Value == (uint)ReglerFreigabeSelector.NoNeedForClearance ||
                    Model.ClearanceTypeSelector.Value == (uint)ReglerFreigabeSelector.OnlyPC)
                {
                    return !ErrorModel.HasError || Model.StatusWord.Values[12];
                }
            }

            return false;
        }

        /// <summary>
        /// A non-zero controller lock bitmask shows the lock message and nothing else. With bit 12
        /// clear the toggle enables: after the movement warning is accepted, the controller is
        /// enabled only when product data names a controller and each digital input it requires is
        /// set, otherwise the clearance error is shown; declining the warning does nothing. With
        /// bit 12 set it disables at once.
        /// </summary>
        private void ToggleAmplifierClearance()
        {
            if (Model.ControllerLockStatus.Values.GetBitmask() > 0)
            {
                MessageModel.ShowControllerLockedMessage(Model.ControllerLockStatus);
            }
            else if (Model.StatusWord.Values[12] == false)
            {
                if (Application.ShowMovementWarning() == MessageResult.Accept)
                {
                    if (Model.ProductData.Controller != null)
                    {
                        if (Model.ProductData.Controller.RequiresDin4 == false || Model.DigitalInputs.Values[5])
                        {
                            if (Model.ProductData.Controller.RequiresDin5 == false || Model.DigitalInputs.Values[6])
                            {
                                _service.EnableController();
                                return;
                            }
                        }
                    }
                    
                    MessageModel.ShowClearanceErrorMessage();
                }
            }
            else
            {
                _service.DisableController();
            }
        }

        /// <summary>
        /// With bit 12 set and clearance by NoNeedForClearance or OnlyPC, the warning has three
        /// outcomes: Cancel keeps the application open; Accept, while bit 12 is still set, starts
        /// locking and returns, leaving StatusWordChanged to close later; the close-anyway button
        /// continues. A connected controller with valid data then gets the save dialog: DoNotSave
        /// and a finished save to the controller continue to close, while a failed file save or any
        /// other result returns with the window still open.
        /// </summary>
        private async Task TryShutdownApplication()
        {
            if (Model.StatusWord.Values[12])
            {
                if (Model.ClearanceTypeSelector.Value == (uint)ReglerFreigabeSelector.NoNeedForClearance ||
                    Model.ClearanceTypeSelector.Value == (uint)ReglerFreigabeSelector.OnlyPC)
                {
                    ErrorMessage warning = new ErrorMessage("Title_Information", "Warning_RegulatorStillActive")
                    {
                        HasRetryButton = true,
                        RetryKey = "Button_CloseAnyway",
                        AcceptKey = "Button_LockRegulator",
                    };

                    warning.RunOnce();

                    if (warning.Result == MessageResult.Cancel)
                    {
                        return;
                    }

                    if (warning.Result == MessageResult.Accept && Model.StatusWord.Values[12])
                    {
                        _isLockingRegulator = true;
                        _service.DisableController();
                        return;
                    }
                }
            }

            if (Model.HasValidData.Value && Model.ConnectionStatus.Value == (int)ComStatus.CONNECTED)
            {
                var shutdownDialog = Application.Create<SaveProjectDialog>();
                var result = shutdownDialog.RunOnce();

                switch (result)
                {
                    case SaveProjectDialog.DialogResult.DoNotSave:
                        // Nothing to do here
                        break;
                    case SaveProjectDialog.DialogResult.Save:
                        await _service.SaveToController();
                        break;
                    case SaveProjectDialog.DialogResult.SaveFile:
                        bool success = await FileWizardPage.SaveToFile();
                        if (!success)
                        {
                            // Abort and show application main window.
                            return;
                        }
                        break;
                    default:
                        return;
                }
            }

            CloseApplication(true);
        }

        /// <summary>
        /// With isClosing false both flags are cleared, so the Close below is cancelled by
        /// MainWindowClosing and runs the shutdown flow; with true the flag lets the window close.
        /// Task.Yield lets the current handler, which may be the window's own Closing handler,
        /// return before Close is called.
        /// </summary>
        private async Task CloseApplication(bool isClosing = false)
        {
            if (isClosing)
            {
                _isApplicationClosing = true;
            }
            else
            {
                _isApplicationClosing = false;
                _isLockingRegulator = false;
            }

            await Task.Yield();
            WindowManager.MainWindow.Close();
        }

        private void MinimizeApplication()
        {
            WindowManager.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between maximized and normal; a minimized window is maximized.
        /// </summary>
        private void MaximizeApplication()
        {
            if (WindowManager.MainWindow.WindowState != WindowState.Maximized)
            {
                WindowManager.MainWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                WindowManager.MainWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Selects the oscilloscope in the sidebar; nothing happens when the list holds none.
        /// </summary>
        private void ShowOscilloscope()
        {
            Oscilloscope oscilloscope = SidebarItems.OfType<Oscilloscope>().FirstOrDefault();

            if (oscilloscope != null)
            {
                SelectedSidebarItem = oscilloscope;
            }
        }

        private void ClearAllErrors()
        {
            _service.ClearAllErrors();
        }

        private void DumpErrors()
        {
            _service.DumpErrors();
        }

        /// <summary>
        /// The busy cursor is reset in finally, so a failing fetch restores it and then propagates
        /// before any window opens; on success the error buffer opens in an 800 by 600 window.
        /// </summary>
        private async Task ShowErrors()
        {
            Mouse.OverrideCursor = Cursors.AppStarting;
            ErrorBufferModel errorBuffer;
            try
            {
                errorBuffer = await _service.GetErrors();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            var size = new Size(800, 600);
            WindowManager.ShowWindow(new ErrorBufferDialog(errorBuffer, _service), size);
        }
    }
}
