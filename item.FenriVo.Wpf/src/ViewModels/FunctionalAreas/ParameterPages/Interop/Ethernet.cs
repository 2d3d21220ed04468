/*
 * Backs the Ethernet settings page by keeping IsDHCP and IsFixedIP in step with element 1 of the
 * model's EthernetConfig values, in both directions. Changes from the model set both flags, and a
 * change to either flag writes IsDHCP back into that element. The IP configuration is read from
 * the service on each page activation and on each Connected event.
 */
using System.Threading.Tasks;
using item.EvsaLin;
using item.FenriVo.Models.Parameters.Interop;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Interop
{
    public class Ethernet : FunctionalPage
    {
        private bool _isDHCP;
        private bool _isFixedIP;
        private IPConfig _ipConfig;

        private readonly IServiceInterface _service;

        public bool IsDHCP
        {
            get { return _isDHCP; }
            set { Set(ref _isDHCP, value, nameof(IsDHCP)); }
        }

        public bool IsFixedIP
        {
            get { return _isFixedIP; }
            set { Set(ref _isFixedIP, value, nameof(IsFixedIP)); }
        }

        public IPConfig IPConfig
        {
            get { return _ipConfig; }
            set { Set(ref _ipConfig, value, nameof(IPConfig)); }
        }

        public new Models.Parameters.Interop.Ethernet Model
        {
            get { return (Models.Parameters.Interop.Ethernet)base.Model; }
        }

        public Ethernet(IServiceInterface service) : base(service.GetEthernet())
        {
            _service = service;
            Title = new TranslatedString("Title_Ethernet");
            HelpSearchKey = "Help_Ethernet";
            HelpResource = "InterOpEthernetHelp";

            // The handler is a lambda, so it is never unsubscribed from the service.
            _service.Connected += async () => await RefreshIPConfig();
            Model.EthernetConfig.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Model.EthernetConfig.Value))
                {
                    // Both flags come from the same element with opposite values, so exactly one
                    // of the two options is set after each model update.
                    IsDHCP = Model.EthernetConfig.Values[1];
                    IsFixedIP = !Model.EthernetConfig.Values[1];
                }
            };
        }

        protected override async void OnActivated()
        {
            IPConfig = await _service.GetIPConfig();
        }

        protected override void OnPropertyChanged(PropertyName property)
        {
            // Check if data changed
            if (property.Equals(() => IsDHCP) || property.Equals(() => IsFixedIP))
            {
                // Only IsDHCP is written, so a change to IsFixedIP alone stores the current IsDHCP
                // value.
                Model.EthernetConfig.Values[1] = IsDHCP;
            }

            base.OnPropertyChanged(property);
        }
        private async Task RefreshIPConfig()
        {
            IPConfig = await _service.GetIPConfig();
            // The first read updates the page at once; a second read two seconds later replaces
            // it.
            await Task.Delay(2000);
            IPConfig = await _service.GetIPConfig();
        }
    }
}
