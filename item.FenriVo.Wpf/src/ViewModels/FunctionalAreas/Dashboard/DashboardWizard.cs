/*
 * Drives the dashboard wizard, switching between an overview page, an initial-operation connection
 * page, a controller project page and a connection page according to the model's connection
 * status. Its commands connect to the controller and load its parameters, disconnect, or open a
 * project file and work offline. It listens for Value changes on the model's InitializationState
 * and ConnectionStatus and refreshes the matching flags and selected page. It also restarts and
 * refreshes when IsActive changes.
 */
using System;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Models.Dashboard;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Services;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;
using Microsoft.Win32;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Dashboard
{
    public class DashboardWizard : WizardGroup
    {
        /// <summary>
        /// Command instances are looked up once from resources by key and bound to handlers in
        /// InitializeCommandBindings.
        /// </summary>
        private static readonly ICommand OpenRegulatorProjectCommand = GetResource<ICommand>("OpenRegulatorProjectCommand");
        private static readonly ICommand DisconnectFromRegulatorCommand = GetResource<ICommand>("DisconnectFromRegulatorCommand");
        private static readonly ICommand LoadFromFileCommand = GetResource<ICommand>("LoadFromFileCommand");

        private FunctionalPage OverviewPage;
        private FunctionalPage InitialOperationConnectionPage;
        private FunctionalPage OpenRegulatorProjectPage;
        private FunctionalPage ConnectionPage;

        private bool _isInitializationState;
        public bool IsInitializationState
        {
            get => _isInitializationState;
            set { _isInitializationState = value; OnPropertyChanged(() => IsInitializationState); }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get => _isConnected;
            set { _isConnected = value; OnPropertyChanged(() => IsConnected); }
        }

        private bool _isConnecting;
        public bool IsConnecting
        {
            get => _isConnecting;
            set { _isConnecting = value; OnPropertyChanged(() => IsConnecting); }
        }

        public new Models.Dashboard.DashboardWizard Model => (Models.Dashboard.DashboardWizard)base.Model;

        private OpenFileDialog OpenFileDialog;
        private IServiceInterface _service;

        public DashboardWizard(IServiceInterface service) : base(service.GetDashboardWizard())
        {
            _service = service;

            SelectedPage = OverviewPage;
            OverviewPage = Application.Create<Overview>();
            InitialOperationConnectionPage = Application.Create<InitialOperationNew.Connection>();
            OpenRegulatorProjectPage = Application.Create<OpenRegulatorProject>();
            ConnectionPage = Application.Create<Connection>();

            Pages.Add(OverviewPage);
            Pages.Add(InitialOperationConnectionPage);
            Pages.Add(OpenRegulatorProjectPage);
            Pages.Add(ConnectionPage);

            // These two refreshes set the flags and page from the current model values before the
            // change handlers are attached.
            RefreshInitializationState();
            RefreshConnectionStatus();
            Model.InitializationState.PropertyChanged += OnModelChanged;
            Model.ConnectionStatus.PropertyChanged += OnModelChanged;

            InitializeCommandBindings();
        }

        private void InitializeCommandBindings()
        {
            CommandHandler.Register(OpenRegulatorProjectCommand, OpenRegulatorProject);
            CommandHandler.Register(DisconnectFromRegulatorCommand, DisconnectFromRegulator);
            CommandHandler.Register(LoadFromFileCommand, OpenFromFile);
        }

        /// <summary>
        /// When connected, the status is set to 1 and the project page is shown after the load.
        /// When the status is 0, a UDP connection is started instead. Any other status, such as 2
        /// while connecting, does nothing.
        /// </summary>
        private void OpenRegulatorProject()
        {
            if (IsConnected)
            {
                Model.ConnectionStatus.Value = 1;

                // Load all parameters from the controller.
                _service.LoadFromController();
                SelectedPage = OpenRegulatorProjectPage;
            }
            else if (Model.ConnectionStatus.Value == 0)
            {
                // Use UDP conncetion per default
                _service.Connect(ComDeviceType.UDP, false);
            }
        }

        /// <summary>
        /// Acts only when connected, then returns to the overview page.
        /// </summary>
        private void DisconnectFromRegulator()
        {
            if (IsConnected)
            {
                _service.Disconnect();
                SelectedPage = OverviewPage;
            }
        }

        private void OpenFromFile()
        {
            // The filter offers .ims and .imd files or all files, with the first preselected.
            OpenFileDialog = new OpenFileDialog()
            {
                FileName = "",
                DefaultExt = ".ims",
                Filter = "ims/imd Datei (*.ims;*.imd)|*.ims;*.imd|Alle Dateien (*.*)|*.*",
                FilterIndex = 1
            };

            // Display OpenFileDialog by calling ShowDialog method
            var result = OpenFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // changes nothing.
            if (result == true)
            {
                // The three true flags are passed as given to the service's file load. Afterwards
                // the service is switched to offline work and the project page is shown.
                _service.OpenFromFile(OpenFileDialog.FileName, true, true, true);
                _service.WorkOffline();
                SelectedPage = OpenRegulatorProjectPage;
            }
        }

        protected override void OnPropertyChanged(PropertyName property)
        {
            // Each activation change restarts the wizard and reapplies the page for the current
            // connection status.
            if (property.Equals(() => IsActive))
            {
                Restart();
                RefreshConnectionStatus();
            }
            base.OnPropertyChanged(property);
        }

        private void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the Value property count; other notifications from these data
            // objects are ignored.
            if (e.PropertyName != "Value")
                return;

            if (sender == Model.InitializationState)
                RefreshInitializationState();

            if (sender == Model.ConnectionStatus)
                RefreshConnectionStatus();
        }

        /// <summary>
        /// Every page added to this wizard gets a vertical scroll bar and no horizontal one.
        /// </summary>
        protected override void OnPageAdded(FunctionalPage page)
        {
            page.HasHorizontalScrollBar = false;
            page.HasVerticalScrollBar = true;
        }

        private void RefreshInitializationState()
        {
            // Initialization state 0 sets the flag; any other value clears it.
            if (Model.InitializationState.Value == 0)
                IsInitializationState = true;

            else
                IsInitializationState = false;
        }

        /// <summary>
        /// Status 1 is checked first: connected, project page. A 0 right after a connecting phase
        /// keeps the connection page, so 2 followed by 0 shows the connection page rather than the
        /// overview. Status 2 means connecting, and any other value returns to the overview.
        /// </summary>
        private void RefreshConnectionStatus()
        {
            if (Model.ConnectionStatus.Value == 1)
            {
                SelectedPage = OpenRegulatorProjectPage;
                IsConnected = true;
                IsConnecting = false;
            }
            else if (_isConnecting && Model.ConnectionStatus.Value == 0)
            {
                IsConnected = false;
                IsConnecting = false;
                SelectedPage = ConnectionPage;
            }
            else if (Model.ConnectionStatus.Value == 2)
            {
                IsConnected = false;
                IsConnecting = true;
                SelectedPage = ConnectionPage;
            }
            else
            {
                IsConnected = false;
                IsConnecting = false;
                SelectedPage = OverviewPage;
            }
        }
    }
}
