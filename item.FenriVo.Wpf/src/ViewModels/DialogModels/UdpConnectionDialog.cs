/*
 * Lets the user connect over Ethernet, either by choosing a device found by an automatic IP search
 * on tab 0 or with a plain UDP connection on tab 1. The search runs when the dialog opens and on
 * the refresh command, filling FoundDevices. Input is valid only when tab 1 is selected or tab 0
 * has a device chosen. Confirming connects through the service before the base confirmation.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class UdpConnectionDialog : DialogModel<StatusModel>
    {
        private bool _IsRefreshing;
        private int _SelectedTabIndex;
        private ConnectionInfo _SelectedDevice;

        private readonly IServiceInterface _service;

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { Set(ref _IsRefreshing, value); }
        }

        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set { Set(ref _SelectedTabIndex, value); }
        }

        public ConnectionInfo SelectedDevice
        {
            get { return _SelectedDevice; }
            set { Set(ref _SelectedDevice, value); }
        }

        public Collection<ConnectionInfo> FoundDevices { get; } = new ObservableCollection<ConnectionInfo>();

        public ICommand RefreshCommand { get; } = new RoutedCommand();

        public UdpConnectionDialog(IServiceInterface service) : base(service.GetStatusModel())
        {
            Title = new TranslatedString("Title_Ethernet");
            _service = service;
            // The refresh task is started without awaiting, here and for the first search below,
            // so the constructor can return while a search is still pending.
            CommandHandler.Register(RefreshCommand, () => RefreshDevices());
            RefreshDevices();
        }

        protected override void OnDialogConfirmed()
        {
            // Connect over UDP
            if (SelectedTabIndex == 1)
            {
                _service.Connect(ComDeviceType.UDP, true);
            }
            // Connect directly to the UDP device
            else if (SelectedTabIndex == 0 && SelectedDevice != null)
            {
                _service.Connect(SelectedDevice.URL, true);
            }
            base.OnDialogConfirmed();
        }

        protected override bool OnInputValidated()
        {
            return SelectedTabIndex == 0 && (SelectedDevice != null)
                || SelectedTabIndex == 1;
        }

        private async Task RefreshDevices()
        {
            // A second refresh while one is pending does nothing.
            if (IsRefreshing)
                return;

            try
            {
                IsRefreshing = true;
                // The selection and list are cleared before the await, so a stale device can't
                // stay selected while the new results arrive.
                SelectedDevice = null;
                FoundDevices.Clear();

                foreach (var device in await _service.FindILMUByAutoIP())
                    FoundDevices.Add(device);
            }
            finally
            {
                IsRefreshing = false;
            }
        }
    }
}
