/*
 * Runs the first wizard step, which connects to a controller over USB or RS232 and shows the
 * connection status on two selectable device tiles. The constructor subscribes to the service's
 * Connected and Disconnected events and to the model's ConnectionStatus. Status changes repaint
 * the tiles through SetDeviceStatus, while connect and disconnect events revalidate the page. Once
 * connected, the page finishes itself and becomes unavailable; on disconnect, ValidateData makes
 * it available again. The connect command can only run while the service reports no connection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class Connection : WizardPage
    {

        #region Static Members

        #region Resources

        /// <summary>
        /// A shared routed command resolved once from application resources; the view passes the
        /// chosen ComDeviceType as its parameter.
        /// </summary>
        private static readonly ICommand WizardPageConnectCommand = GetResource<ICommand>("ConnectCommand");

        #endregion

        #endregion

        #region Attributes

        /// <summary>
        /// Provides access to global communication services.
        /// </summary>
        private IServiceInterface _service;

        #endregion

        #region Properties

        /// <summary>
        /// A list of available communication devices.
        /// </summary>
        public ObservableCollection<ConnectionDevice> ConnectionDevices { get; private set; }

        /// <summary>
        /// The underlying connection specific data model.
        /// </summary>
        public Models.InitialOperationNew.Connection Model => (Models.InitialOperationNew.Connection) base.Model;

        #endregion

        #region Constructor
        public Connection(IServiceInterface service) : base(service.GetConnectionNew())
        {
            _service = service;
            // Both events use one handler because validation reads _service.IsConnected, which
            // covers either direction.
            _service.Connected +=ConnectionChanged;
            _service.Disconnected +=ConnectionChanged;

            Title = new TranslatedString("Title_Start");
            HelpSearchKey = "Help_Connection";
            HelpResource = "InitialOperationConnectionHelp";

            ConnectionDevices = new ObservableCollection<ConnectionDevice>();
            ConnectionDevices.Add(new ConnectionDevice(new TranslatedString("Text_USB"), ComDeviceType.USB, GetResource<object>("UsbGeometry")));
            ConnectionDevices.Add(new ConnectionDevice(new TranslatedString("Text_RS232"),ComDeviceType.RS232, GetResource<object>("Rs232Geometry")));


            // Subscribed before SetDeviceStatus runs, so the tiles show the status at construction
            // and then follow every later change.
            Model.ConnectionStatus.PropertyChanged += ConnectionStatusChanged;
            SetDeviceStatus();

            InitializeCommandBindings();
            IsSelectable = true;
        }

        #endregion


        #region Methods

        private void InitializeCommandBindings()
        {
            // The command parameter is the device type of the clicked tile, and it is handed
            // straight to the service.
            CommandHandler.Register<ComDeviceType>(WizardPageConnectCommand, ConnectCanExecute, device => _service.Connect(device, true));
        }

        private bool ConnectCanExecute(ComDeviceType parameter)
        {
            return !_service.IsConnected;
        }

        /// <summary>
        ///     This function is called automatically if a property of the connection status changes.
        ///     If its value changed, the status of the <see cref="ConnectionDevices" /> is refreshed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the status value itself repaint the tiles; other property
            // notifications are ignored.
            if (e.PropertyName.Equals("Value"))
            {
                SetDeviceStatus();
            }
        }

        private void ConnectionChanged()
        {
            ValidateData();
            // When connected, the step completes and IsAvailable is cleared, so the page cannot be
            // entered again while the connection holds.
            if (IsValidated)
            {
                OnFinished();
                IsAvailable = false;
            }
            // Makes WPF ask ConnectCanExecute again, so the tiles become disabled after connecting
            // and enabled again after disconnecting.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only the tile whose type matches Model.ConnectionDevice takes the model status; every
        /// other tile stays OFFLINE and unselected. For example, with device USB and status
        /// TRYCONNECTION, the USB tile is selected but not marked connected, while the RS232 tile
        /// stays offline.
        /// </summary>
        private void SetDeviceStatus()
        {
            // Set all states to default first
            foreach (var entry in ConnectionDevices)
            {
                entry.ConnectionStatus = ComStatus.OFFLINE;
                entry.IsConnected = false;
                entry.IsSelected = false;

                // apply according device type state
                if ((ComDeviceType) Model.ConnectionDevice.Value == entry.Type)
                {
                    entry.ConnectionStatus = (ComStatus) Model.ConnectionStatus.Value;

                    if (entry.ConnectionStatus == ComStatus.TRYCONNECTION)
                    {
                        // User Feedback (pulsating selection etc.)
                        entry.IsSelected = true;
                    }
                    else if (entry.ConnectionStatus == ComStatus.CONNECTED)
                    {
                        entry.IsConnected = true;
                        entry.IsSelected = true;
                    }
                }
            }
        }

        public override void ValidateData()
        {
            IsValidated = _service.IsConnected;
            // IsAvailable is set only here and cleared only in ConnectionChanged, which keeps the
            // page reachable whenever no connection exists.
            if (!IsValidated)
            {
                IsAvailable = true;
            }
        }

        public override void Reset()
        {
            ValidateData();
        }

        protected override void OnActivated()
        {
            ValidateData();
        }
        #endregion
    }
}
