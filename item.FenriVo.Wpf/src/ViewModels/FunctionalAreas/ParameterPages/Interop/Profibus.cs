/*
 * Backs a WPF parameter page for the Profibus and Profinet fieldbus settings. It mirrors values
 * between the device parameter model and bindable properties, in both directions. The constructor
 * builds the fixed combo-box lists and subscribes to model and service change events, and Dispose
 * removes each of those handlers again. Telegram editing flows from a selected telegram type
 * through the service's structure into TelegramDataSlotViewModel rows, and edits to a row go back
 * to the service. A 100 ms DispatcherTimer polls the device only while the page is active and
 * connected. During a write, the InternalUpdate flag keeps the feed-constant refresh from
 * recomputing.
 */
using item.EvsaLin;
using Ninject;
using Ninject.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using TriniDat.AFW.Wpf.Internal;
using System.Windows.Threading;
using item.FenriVo.Models.Parameters.Interop;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Translation;
using System.Text.RegularExpressions;
using item.FenriVo.Services;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Interop
{
    public class Profibus : FunctionalPage
    {
        /// <summary>
        /// Selects bits 16 to 19 of the Profinet interface parameter, the field that holds the
        /// interface choice. Example: a volatile value of 0x0001_0005 masks to 0x0001_0000, which
        /// is the Profinet entry in ProfinetInterfaces, and the low bits 0x0005 are kept
        /// separately.
        /// </summary>
        private const int PROFINET_INTERFACE_MASK = 0b1111_0000_0000_0000_0000;

        private bool _isProfibusActive;
        private int _selectedProfinetInterface;
        private int _controlWord;
        private string _TotalPNUPackageLength;
        private int _statusWord;
        private ComboBoxUnitEntry _selectedPositionUnit;
        private ComboBoxUnitEntry _selectedSpeedUnit;
        private ComboBoxUnitEntry _selectedAccelerationUnit;
        private ComboBoxUnitEntry _selectedFeedConstantUnit;
        private string _FeedConstantCalculated;
        private double _FeedConstant;
        private bool _WriteWarning;

        private bool _hasProfibus;
        private bool _hasProfinet;

        private string _profinetName;
        private bool _IsSubscribedToTelegram;
        private Telegram _readTelegram;
        private Telegram _sendTelegram;
        private IList<TelegramDataSlotViewModel> _telegramDataSlots;
        /// <summary>
        /// Points at either WritablePNU or ReadWritePNU, chosen in SetTelegramStructure. It is
        /// never a copy of either one, and it stays null until a telegram structure has been set.
        /// </summary>
        private IDictionary<long, string> _possiblePNU;
        private IEnumerable<ControlWordItem> _controlWordItems;
        private IEnumerable<ControlWordItem> _statusWordItems;

        private readonly Services.IServiceInterface _service;
        /// <summary>
        /// Created in the constructor but not started there; only UpdateRefreshTimerState and
        /// RefreshTimerElapsed start or stop it.
        /// </summary>
        private readonly DispatcherTimer _refreshTimer;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first timer tick always takes the full refresh path
        /// in RefreshTimerElapsed.
        /// </summary>
        private DateTime LastProfinetUpdate;
        /// <summary>
        /// True only while SetNewFeedConstant awaits the device write, so that numerator and
        /// divisor changes arriving meanwhile do not overwrite _FeedConstant.
        /// </summary>
        private bool InternalUpdate;

        public bool IsProfibusActive
        {
            get => _isProfibusActive;
            // A request to activate is refused while CANopen or EtherCAT is active: a message is
            // shown and both the field and the model stay unchanged. Deactivating is always
            // accepted.
            set
            {
                if (value && Model.CANOpenActive.Values[0])
                {
                    Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "CANopen");
                    return;
                }

                if (value && Model.EtherCatActive.Values[0])
                {
                    Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "EtherCAT");
                    return;
                }

                Set(ref _isProfibusActive, value);
                // The model is written after the field. Its change event comes back through
                // PROFIBusPropertyChanged, which only re-sets the same value.
                Model.PROFIBus.Values[0] = value;
            }
        }
        public int SelectedProfinetInterface
        {
            get => _selectedProfinetInterface;
            // Raises the change on every assignment, even an unchanged one, so the
            // OnPropertyChanged branch always merges the value into
            // Model.ProfinetInterface.VolatileValue.
            set
            {
                _selectedProfinetInterface = value;
                OnPropertyChanged(() => SelectedProfinetInterface);
            }
        }
        public int ControlWord
        {
            get => _controlWord;
            private set
            {
                _controlWord = value;
                OnPropertyChanged(() => ControlWord);
            }
        }
        public string TotalPNUPackageLength
        {
            get => _TotalPNUPackageLength;
            private set
            {
                _TotalPNUPackageLength = value;
                OnPropertyChanged(() => TotalPNUPackageLength);
            }
        }
        public int StatusWord
        {
            get => _statusWord;
            private set
            {
                _statusWord = value;
                OnPropertyChanged(() => StatusWord);
            }
        }
        public ComboBoxUnitEntry SelectedPositionUnit
        {
            get => _selectedPositionUnit;
            set
            {
                _selectedPositionUnit = value;
                OnPropertyChanged(() => SelectedPositionUnit);
            }
        }
        public ComboBoxUnitEntry SelectedSpeedUnit
        {
            get => _selectedSpeedUnit;
            set
            {
                _selectedSpeedUnit = value;
                OnPropertyChanged(() => SelectedSpeedUnit);
            }
        }
        public ComboBoxUnitEntry SelectedAccelerationUnit
        {
            get => _selectedAccelerationUnit;
            set
            {
                _selectedAccelerationUnit = value;
                OnPropertyChanged(() => SelectedAccelerationUnit);
            }
        }
        public ComboBoxUnitEntry SelectedFeedConstantUnit
        {
            get => _selectedFeedConstantUnit;
            set
            {
                _selectedFeedConstantUnit = value;
                OnPropertyChanged(() => SelectedFeedConstantUnit);
            }
        }
        public string FeedConstantCalculated
        {
            get => _FeedConstantCalculated;
            private set
            {
                _FeedConstantCalculated = value;
                OnPropertyChanged(() => FeedConstantCalculated);
            }
        }
        public double FeedConstant
        {
            get => _FeedConstant;
            // Starts the asynchronous device write and returns before it finishes. _FeedConstant
            // is already updated by then, so the getter shows the requested value until
            // CalculateCurrentFeedConstant replaces it with the stored ratio.
            set => SetNewFeedConstant(value);
        }
        public bool WriteWarning
        {
            get => _WriteWarning;
            private set
            {
                _WriteWarning = value;
                OnPropertyChanged(() => WriteWarning);
            }
        }

        public bool HasProfibus
        {
            get => _hasProfibus;
            private set
            {
                _hasProfibus = value;
                OnPropertyChanged(() => HasProfibus);
            }
        }

        public bool HasProfinet
        {
            get => _hasProfinet;
            private set
            {
                _hasProfinet = value;
                OnPropertyChanged(() => HasProfinet);
            }
        }

        public string ProfinetName
        {
            get => _profinetName;
            // The name must start with a lowercase letter, followed by up to 62 of a-z, 0-9 or
            // hyphen, then up to three dot-separated labels of up to 63 such characters. Example:
            // "drive-1.line2" passes; "Drive1" fails because of the capital letter, and null fails
            // too.
            set
            {
                if (value == null || !Regex.IsMatch(value, "^[a-z]([a-z0-9\\-]{0,62})?(\\.[a-z0-9\\-]{0,63}){0,3}$"))
                {
                    Message.Show("Error_InvalidProfinetName", "Title_InvalidProfinetName", MessageButton.OK);
                    // After the message the exception reaches the caller, so neither _profinetName
                    // nor Model.ProfinetName changes for a rejected name.
                    throw new ArgumentException("Invalid device name.");
                }

                Set(ref _profinetName, value);
                // Model.ProfinetName raises its change afterwards, and ProfinetNamePropertyChanged
                // writes the same value back through Set.
                Model.ProfinetName.Value = value;
            }
        }
        public bool IsSubscribedToTelegram
        {
            get => _IsSubscribedToTelegram;
            private set
            {
                _IsSubscribedToTelegram = value;
                OnPropertyChanged(() => IsSubscribedToTelegram);
            }
        }
        public Telegram ReadTelegram
        {
            get => _readTelegram;
            private set
            {
                _readTelegram = value;
                OnPropertyChanged(() => ReadTelegram);
            }
        }
        public Telegram SendTelegram
        {
            get => _sendTelegram;
            private set
            {
                _sendTelegram = value;
                OnPropertyChanged(() => SendTelegram);
            }
        }

        /// <summary>
        /// Every assignment raises the change, and the OnPropertyChanged override reacts by loading
        /// that telegram type's structure from the service.
        /// </summary>
        public ProfiBusTelegramType SelectedTelegram
        {
            get => _selectedTelegram;
            set
            {
                _selectedTelegram = value;
                OnPropertyChanged(() => SelectedTelegram);
            }
        }
        public IList<TelegramDataSlotViewModel> TelegramDataSlots
        {
            get => _telegramDataSlots;
            private set
            {
                _telegramDataSlots = value;
                OnPropertyChanged(() => TelegramDataSlots);
            }
        }
        public IEnumerable<ComboBoxEntry<int>> ProfinetInterfaces { get; private set; }
        public IEnumerable<ComboBoxUnitEntry> PositionUnits { get; private set; }
        public IEnumerable<ComboBoxUnitEntry> SpeedUnits { get; private set; }
        public IEnumerable<ComboBoxUnitEntry> AccelerationUnits { get; private set; }
        public IEnumerable<ComboBoxUnitEntry> FeedConstantUnits { get; private set; }
        public IDictionary<ProfiBusTelegramType, string> PossibleTelegrams { get; private set; }
        public IDictionary<long, string> ReadWritePNU { get; private set; }
        public IDictionary<long, string> WritablePNU { get; private set; }
        public IDictionary<long, string> PossiblePNU 
        {
            get => _possiblePNU;
            private set
            {
                _possiblePNU = value;
                OnPropertyChanged(() => PossiblePNU);
            }
        }
        public IEnumerable<ControlWordItem> ControlWordItems
        {
            get => _controlWordItems;
            private set
            {
                _controlWordItems = value;
                OnPropertyChanged(() => ControlWordItems);
            }
        }
        public IEnumerable<ControlWordItem> StatusWordItems
        {
            get => _statusWordItems;
            private set
            {
                _statusWordItems = value;
                OnPropertyChanged(() => StatusWordItems);
            }
        }
        /// <summary>
        /// One bit of the control or status word shown as a labelled indicator. Index is the bit
        /// number (0 to 15) read from the model's Values array.
        /// </summary>
        public class ControlWordItem : ViewModel
        {
            public int Index { get; private set; }
            public string Text { get; private set; }
            public TranslatedString Name { get; private set; }
            public bool IsInverted { get; set; }
            public bool IsWarning { get; set; }
            public bool IsError { get; set; }

            /// <summary>
            /// Holds the raw bit exactly as last assigned; IsInverted is applied only when reading.
            /// </summary>
            private bool _isActive;
            public bool IsActive
            {
                // XOR with IsInverted flips the displayed state. Example: bit 0 "Off" is inverted,
                // so a raw 1 reads as inactive and a raw 0 reads as active.
                get => _isActive ^ IsInverted;
                set
                {
                    _isActive = value;
                    OnPropertyChanged(() => IsActive);
                }
            }

            /// <summary>
            /// Sets only Name, leaving Text null; the other constructor does the reverse, so each
            /// item has one of the two labels.
            /// </summary>
            public ControlWordItem(int index, TranslatedString name)
            {
                Index = index;
                Name = name;
            }
            public ControlWordItem(int index, string text)
            {
                Index = index;
                Text = text;
            }

        }

        /// <summary>
        /// One row of the telegram editor, wrapping a TelegramDataSlot. It resolves display text
        /// through the owning page's PossiblePNU, and each parsed edit it receives raises Text,
        /// which the owner forwards to the service.
        /// </summary>
        public class TelegramDataSlotViewModel : ViewModel<TelegramDataSlot>
        {
            private Profibus profibus;

            public string Text
            {
                get
                {
                    // Encodes PNU and sub-index into one long key, the same way
                    // CreateProfibusTelegramEditorEntries builds the dictionary keys. Example: PNU
                    // 915 and sub-index 3 give 91500003.
                    long key = (int)Model.PNU * 100000L + Model.SubIndex;
                    string display;
                    if (profibus.PossiblePNU.TryGetValue(key, out display))
                        return display;
                    // Used when the pair is not in the current PossiblePNU, for example a
                    // read-only parameter inside a writable telegram. It shows a bare "915.3"
                    // without a name.
                    return $"{Model.PNU:D}.{Model.SubIndex}";
                }
                set
                {
                    if (value != null)
                    {
                        // The regex takes the first digits-dot-digits run anywhere in the text. A
                        // selected display string such as " 915.3 Speed" therefore parses to PNU
                        // 915 and sub-index 3, and the padding and name are ignored.
                        var match = Regex.Match(value, "(\\d{1,5})\\.(\\d{1,3})");
                        if (match.Success)
                        {
                            // With at most 5 and 3 digits these parses always fit an int, so they
                            // cannot throw once the match has succeeded.
                            int pnu = int.Parse(match.Groups[1].Value);
                            int subIndex = int.Parse(match.Groups[2].Value);

                            // Casting an int to the enum performs no check, so any number typed in
                            // is stored even if ProfiBusPNU has no member for it.
                            Model.PNU = (ProfiBusPNU)pnu;
                            Model.SubIndex = subIndex;

                            // Text is raised only after a successful parse. That event is what
                            // TelegramDataSlotPropertyChanged sends to the service; text that does
                            // not match is ignored silently.
                            OnPropertyChanged(() => Text);
                        }
                    }
                }
            }
            public ProfiBusPNU PNU => Model.PNU;
            public int SubIndex => Model.SubIndex;
            /// <summary>
            /// The control/status word row shows blank offset and length. SetTelegramStructure and
            /// Engine_CultureChanged likewise leave its length out of the package size.
            /// </summary>
            public string Offset => PNU == ProfiBusPNU.ControlStatusWord ? "" : Model.Offset.ToString();
            public string Length => PNU == ProfiBusPNU.ControlStatusWord ? "" : Model.Length.ToString();
            public string Slot => Model.Slot.ToString("D");
            public string Name => Model.Name;

            public TelegramDataSlotViewModel(TelegramDataSlot model, Profibus profibus) : base(model)
            {
                this.profibus = profibus;
            }
        }

        /// <summary>
        /// Casts the base model to the interop Profibus parameter model that the constructor
        /// obtains from service.GetProfibus().
        /// </summary>
        public new Models.Parameters.Interop.Profibus Model => (Models.Parameters.Interop.Profibus)base.Model;

        /// <summary>
        /// Starts as the enum value cast from -1. No telegram structure is loaded and PossiblePNU
        /// stays null until SelectedTelegram is assigned.
        /// </summary>
        private ProfiBusTelegramType _selectedTelegram = (ProfiBusTelegramType)(-1);

        /// <summary>
        /// The order matters: the lookup lists are built before any handler can fire, because the
        /// property-change handlers search PositionUnits and the other lists. ControlWordItems and
        /// StatusWordItems stay null until OperationMode raises a Values change.
        /// </summary>
        public Profibus(Services.IServiceInterface service) : base(service.GetProfibus())
        {
            Title = new TranslatedString("Title_ProfibusProfinet");
            HelpSearchKey = "Help_Profibus";
            HelpResource = "InterOpProfiBusHelp";
            _service = service;

            CreateProfibusTelegramEditorEntries();
            CreateProfinetInterfaceEntries();
            CreatePositionUnitEntries();
            CreateSpeedUnitEntries();
            CreateAccelerationUnitEntries();
            CreateFeedConstantUnitEntries();

            // Every subscription made here must have a matching removal in Dispose, otherwise the
            // service and the model keep this page alive and keep calling it.
            _service.TelegramUpdated += TelegramUpdated;
            _service.TelegramStructureChanged += TelegramStructureChanged;
             
            CommandHandler.Register(ApplyProfinetSettingsCommand, CanApplyProfinetSettings, ApplyProfinetSettings);
            CommandHandler.Register(SubscribeToTelegramUpdatesCommand, SubscribeToTelegramUpdates);

            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Tick += RefreshTimerElapsed;
            // Setting Interval does not start the timer; UpdateRefreshTimerState starts it once
            // the page is active and connected.
            _refreshTimer.Interval = TimeSpan.FromMilliseconds(100);

            Model.ProductData.PropertyChanged += ProductDataPropertyChanged;
            Model.PROFIBus.PropertyChanged += PROFIBusPropertyChanged;
            Model.ConnectionStatus.PropertyChanged += ConnectionStatusPropertyChanged;
            Model.OperationMode.PropertyChanged += OperationModePropertyChanged;
            Model.TechModule.PropertyChanged += TechModulePropertyChanged;

            Model.ProfinetName.PropertyChanged += ProfinetNamePropertyChanged;
            Model.ProfinetInterface.PropertyChanged += ProfinetInterfacePropertyChanged;

            Model.ProfibusControlWord.PropertyChanged += ProfibusControlWordPropertyChanged;
            Model.ProfibusStatusWord.PropertyChanged += ProfibusStatusWordPropertyChanged;

            Model.PositionBaseUnit.PropertyChanged += PositionPropertyChanged;
            Model.PositionUnitScale.PropertyChanged += PositionPropertyChanged;
            Model.SpeedBaseUnit.PropertyChanged += SpeedPropertyChanged;
            Model.SpeedUnitScale.PropertyChanged += SpeedPropertyChanged;
            Model.AccelerationBaseUnit.PropertyChanged += AccelerationPropertyChanged;
            Model.AccelerationUnitScale.PropertyChanged += AccelerationPropertyChanged;
            Model.FeedConstantBaseUnit.PropertyChanged += FeedConstantPropertyChanged;
            Model.FeedConstantUnitScale.PropertyChanged += FeedConstantPropertyChanged;
            Model.FeedConstantNumerator.PropertyChanged += FeedConstantFactor_PropertyChanged;
            Model.FeedConstantDivisor.PropertyChanged += FeedConstantFactor_PropertyChanged;

            // A culture switch only reformats TotalPNUPackageLength. The translated combo-box
            // entries are TranslatedString instances built once.
            TranslationEngine.Engine.CultureChanged += Engine_CultureChanged;
        }

        /// <summary>
        /// Repeats the size sum from SetTelegramStructure under the new culture's format string, so
        /// the two loops must count the same way. With no slots loaded the text shows size 1.
        /// </summary>
        private void Engine_CultureChanged(object sender, EventArgs e)
        {
            // The count starts at 1 and adds each slot's Length except the control/status word
            // row. Example: a control/status row plus slots of length 2 and 4 give 7.
            uint size = 1;
            if (TelegramDataSlots != null)
            {
                foreach (var slot in TelegramDataSlots)
                    if (slot.PNU != ProfiBusPNU.ControlStatusWord)
                        size += slot.Model.Length;
            }
            TotalPNUPackageLength = string.Format(TranslationEngine.Engine.TranslateString("Text_PackageLength"), size);
        }

        private void CreateProfibusTelegramEditorEntries()
        {
            PossibleTelegrams = new Dictionary<ProfiBusTelegramType, string>();
            // Only enum members whose numeric value is below 9 are offered. The dictionary value
            // is the member name, which is not translated.
            foreach (var value in Enum.GetValues(typeof(ProfiBusTelegramType)).Cast<ProfiBusTelegramType>().Where(x => (int)x < 9))
                PossibleTelegrams.Add(value, value.ToString());

            ReadWritePNU = new Dictionary<long, string>();
            WritablePNU = new Dictionary<long, string>();

            foreach (var parameter in _service.GetPossiblePNUs())
            {
                // Same key scheme as TelegramDataSlotViewModel.Text. Dictionary.Add throws if the
                // service returns the same PNU and sub-index pair twice.
                var key = (int)parameter.PNU * 100000L + parameter.SubIndex;
                // PadLeft(4) right-aligns the PNU number. Example: PNU 60, sub-index 0, name "Foo"
                // gives "  60.0 Foo", which the Text setter's regex still parses.
                string paddedPNU = ((int)parameter.PNU).ToString().PadLeft(4);
                var display = $"{paddedPNU}.{parameter.SubIndex} {parameter.DisplayName}";

                ReadWritePNU.Add(key, display);
                // WritablePNU is a subset of ReadWritePNU, and both share the same display
                // strings.
                if(!parameter.IsReadOnly)
                    WritablePNU.Add(key, display);
            }
        }
        /// <summary>
        /// Does nothing when the value is equal to the current field. Otherwise it sends the new
        /// value to the device and then re-derives the shown value from the model's numerator and
        /// divisor.
        /// </summary>
        private async Task SetNewFeedConstant(double value)
        {
            if (_FeedConstant != value)
            {
                _FeedConstant = value;
                // Set before the await so that FeedConstantFactor_PropertyChanged, firing while
                // the device applies the value, does not overwrite _FeedConstant with a
                // half-updated ratio.
                InternalUpdate = true;
                var error = await _service.SetProfibusFeedConstant(value);
                // Any error code other than OK raises the write warning. A later successful
                // write clears it again.
                WriteWarning = error != LogErrorCodes.OK;
                InternalUpdate = false;
                // Runs after the flag is cleared, so the final value shown is the device's
                // numerator/divisor ratio rather than the typed number.
                CalculateCurrentFeedConstant();
            }
        }
        private void CalculateCurrentFeedConstant()
        {
            // The numerator is converted to double before dividing. Example: 5 / 2 gives 2.5
            // instead of integer 2. A divisor of 0 gives Infinity, or NaN when the numerator is
            // also 0, rather than an exception.
            _FeedConstant = (double)Model.FeedConstantNumerator.Value / Model.FeedConstantDivisor.Value;
            OnPropertyChanged(() => FeedConstant);
        }
        /// <summary>
        /// Fires for both numerator and divisor changes. Each one recomputes the ratio unless a
        /// write from SetNewFeedConstant is in progress.
        /// </summary>
        private void FeedConstantFactor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(!InternalUpdate)
                CalculateCurrentFeedConstant();
        }
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The timer is stopped before its handler is removed, so no further tick runs a
                // refresh against a disposed page.
                _refreshTimer.Stop();
                _refreshTimer.Tick -= RefreshTimerElapsed;

                _service.TelegramUpdated -= TelegramUpdated;
                _service.TelegramStructureChanged -= TelegramStructureChanged;
                TranslationEngine.Engine.CultureChanged -= Engine_CultureChanged;

                Model.ProductData.PropertyChanged -= ProductDataPropertyChanged;
                Model.PROFIBus.PropertyChanged -= PROFIBusPropertyChanged;
                Model.ConnectionStatus.PropertyChanged -= ConnectionStatusPropertyChanged;
                Model.OperationMode.PropertyChanged -= OperationModePropertyChanged;
                Model.TechModule.PropertyChanged -= TechModulePropertyChanged;

                Model.ProfinetName.PropertyChanged -= ProfinetNamePropertyChanged;
                Model.ProfinetInterface.PropertyChanged -= ProfinetInterfacePropertyChanged;

                Model.ProfibusControlWord.PropertyChanged -= ProfibusControlWordPropertyChanged;
                Model.ProfibusStatusWord.PropertyChanged -= ProfibusStatusWordPropertyChanged;

                Model.PositionBaseUnit.PropertyChanged -= PositionPropertyChanged;
                Model.PositionUnitScale.PropertyChanged -= PositionPropertyChanged;
                Model.SpeedBaseUnit.PropertyChanged -= SpeedPropertyChanged;
                Model.SpeedUnitScale.PropertyChanged -= SpeedPropertyChanged;
                Model.AccelerationBaseUnit.PropertyChanged -= AccelerationPropertyChanged;
                Model.AccelerationUnitScale.PropertyChanged -= AccelerationPropertyChanged;
                Model.FeedConstantBaseUnit.PropertyChanged -= FeedConstantPropertyChanged;
                Model.FeedConstantUnitScale.PropertyChanged -= FeedConstantPropertyChanged;
                Model.FeedConstantNumerator.PropertyChanged -= FeedConstantFactor_PropertyChanged;
                Model.FeedConstantDivisor.PropertyChanged -= FeedConstantFactor_PropertyChanged;
            }
            base.Dispose(isDisposing);
        }
        private void CreateProfinetInterfaceEntries()
        {
            // The second value is the full masked field (bits 16 to 19) that gets merged into the
            // interface parameter. It is compared against the value masked with
            // PROFINET_INTERFACE_MASK.
            ProfinetInterfaces = new List<ComboBoxEntry<int>>()
            {
                new ComboBoxEntry<int>(new TranslatedString("ComboBox_Interface_OnBoard"), 0x0000_0000),
                new ComboBoxEntry<int>(new TranslatedString("ComboBox_Interface_Profinet"), 0x0001_0000),
            };
        }

        /// <summary>
        /// Builds the bit labels for the mode selected by OperationMode.Values[2]. The list
        /// position and Index both equal the bit number, and generic "Bit n" text marks bits
        /// without a specific meaning here.
        /// </summary>
        private void CreateTorqueRegulationControlWordEntries()
        {
            // New items start with a raw state of 0, so inverted items read as active until the
            // next control or status word change event fills them in.
            ControlWordItems = new List<ControlWordItem>()
            {
                new ControlWordItem(0, new TranslatedString("Label_Control_Off") ) { IsInverted = true },
                new ControlWordItem(1, new TranslatedString("Label_Control_CoastStop")) { IsInverted = true },
                new ControlWordItem(2, new TranslatedString("Label_Control_QuickStop")) { IsInverted = true },
                new ControlWordItem(3, new TranslatedString("Label_Control_EnableOperation")),
                new ControlWordItem(4, "Bit 4"),
                new ControlWordItem(5, "Bit 5"),
                new ControlWordItem(6, "Bit 6"),
                new ControlWordItem(7, new TranslatedString("Label_Control_ClearErrors")),
                new ControlWordItem(8, "Bit 8"),
                new ControlWordItem(9, "Bit 9"),
                new ControlWordItem(10, new TranslatedString("Label_Control_SPSControl")),
                new ControlWordItem(11, "Bit 11"),
                new ControlWordItem(12, "Bit 12"),
                new ControlWordItem(13, "Bit 13"),
                new ControlWordItem(14, new TranslatedString("Label_Control_DeviceSpecific")),
                new ControlWordItem(15, new TranslatedString("Label_Control_DeviceSpecific")),
            };

            StatusWordItems = new List<ControlWordItem>()
            {
                new ControlWordItem(0, new TranslatedString("Label_Status_ReadyToSwitchOn")),
                new ControlWordItem(1, new TranslatedString("Label_Status_ReadyToOperate")),
                new ControlWordItem(2, new TranslatedString("Label_Status_OperationEnabled")),
                new ControlWordItem(3, new TranslatedString("Label_Status_FaultPresent")) { IsError = true },
                new ControlWordItem(4, new TranslatedString("Label_Status_Off2")) { IsInverted = true },
                new ControlWordItem(5, new TranslatedString("Label_Status_Off3")) { IsInverted = true },
                new ControlWordItem(6, new TranslatedString("Label_Status_SwitchingOnInhibited")),
                new ControlWordItem(7, new TranslatedString("Label_Status_WarningPresent")) { IsWarning = true },
                new ControlWordItem(8, "Bit 8"),
                new ControlWordItem(9, new TranslatedString("Label_Status_ControlledBySPS")),
                new ControlWordItem(10, "Bit 10"),
                new ControlWordItem(11, "Bit 11"),
                new ControlWordItem(12, "Bit 12"),
                new ControlWordItem(13, "Bit 13"),
                new ControlWordItem(14, new TranslatedString("Label_Status_DeviceSpecific")),
                new ControlWordItem(15, new TranslatedString("Label_Status_DeviceSpecific"))
            };
        }
        /// <summary>
        /// Chosen by OperationMode.Values[3]. Bits 0 to 3, 7 and 10 match the torque layout, and
        /// bits 4 to 6, 8 and 9 get speed-specific labels.
        /// </summary>
        private void CreateSpeedRegulationControlWordEntries()
        {
            ControlWordItems = new List<ControlWordItem>()
            {
                new ControlWordItem(0, new TranslatedString("Label_Control_Off") ) { IsInverted = true },
                new ControlWordItem(1, new TranslatedString("Label_Control_CoastStop")) { IsInverted = true },
                new ControlWordItem(2, new TranslatedString("Label_Control_QuickStop")) { IsInverted = true },
                new ControlWordItem(3, new TranslatedString("Label_Control_EnableOperation")),
                new ControlWordItem(4, new TranslatedString("Label_Control_ActivateRampGenerator")),
                new ControlWordItem(5, new TranslatedString("Label_Control_ContinueRampGenerator")),
                new ControlWordItem(6, new TranslatedString("Label_Control_UnlockSetpoint")),
                new ControlWordItem(7, new TranslatedString("Label_Control_ClearErrors")),
                new ControlWordItem(8, new TranslatedString("Label_Control_Inching1")),
                new ControlWordItem(9, new TranslatedString("Label_Control_Inching2")),
                new ControlWordItem(10, new TranslatedString("Label_Control_SPSControl")),
                new ControlWordItem(11, new TranslatedString("Label_Control_DeviceSpecific")),
                new ControlWordItem(12, new TranslatedString("Label_Control_DeviceSpecific")),
                new ControlWordItem(13, new TranslatedString("Label_Control_DeviceSpecific")),
                new ControlWordItem(14, new TranslatedString("Label_Control_DeviceSpecific")),
                new ControlWordItem(15, new TranslatedString("Label_Control_DeviceSpecific")),
            };

            StatusWordItems = new List<ControlWordItem>()
            {
                new ControlWordItem(0, new TranslatedString("Label_Status_ReadyToSwitchOn")),
                new ControlWordItem(1, new TranslatedString("Label_Status_ReadyToOperate")),
                new ControlWordItem(2, new TranslatedString("Label_Status_OperationEnabled")),
                new ControlWordItem(3, new TranslatedString("Label_Status_FaultPresent")) { IsError = true },
                new ControlWordItem(4, new TranslatedString("Label_Status_Off2")) { IsInverted = true },
                new ControlWordItem(5, new TranslatedString("Label_Status_Off3")) { IsInverted = true },
                new ControlWordItem(6, new TranslatedString("Label_Status_SwitchingOnInhibited")),
                new ControlWordItem(7, new TranslatedString("Label_Status_WarningPresent")) { IsWarning = true },
                new ControlWordItem(8, new TranslatedString("Label_Status_SpeedErrorWithinThreshold")),
                new ControlWordItem(9, new TranslatedString("Label_Status_ControlledBySPS")),
                new ControlWordItem(10, new TranslatedString("Label_Status_SpeedReached")),
                new ControlWordItem(11, new TranslatedString("Label_Status_DeviceSpecific")),
                new ControlWordItem(12, new TranslatedString("Label_Status_DeviceSpecific")),
                new ControlWordItem(13, new TranslatedString("Label_Status_DeviceSpecific")),
                new ControlWordItem(14, new TranslatedString("Label_Status_DeviceSpecific")),
                new ControlWordItem(15, new TranslatedString("Label_Status_DeviceSpecific"))
            };
        }

        /// <summary>
        /// Chosen by OperationMode.Values[4]. Bits 4, 5 and 12 are inverted here in addition to
        /// bits 0 to 2, so their labels read active when the raw bit is 0.
        /// </summary>
        private void CreatePositioningControlWordEntries()
        {
            ControlWordItems = new List<ControlWordItem>()
            {
                new ControlWordItem(0, new TranslatedString("Label_Control_Off") ) { IsInverted = true },
                new ControlWordItem(1, new TranslatedString("Label_Control_CoastStop")) { IsInverted = true },
                new ControlWordItem(2, new TranslatedString("Label_Control_QuickStop")) { IsInverted = true },
                new ControlWordItem(3, new TranslatedString("Label_Control_EnableOperation")),
                new ControlWordItem(4, new TranslatedString("Label_Control_CancelOrder")) { IsInverted = true },
                new ControlWordItem(5, new TranslatedString("Label_Control_IntermediateStop")) { IsInverted = true },
                new ControlWordItem(6, new TranslatedString("Label_Control_ActivateDriveOrder")),
                new ControlWordItem(7, new TranslatedString("Label_Control_ClearErrors")),
                new ControlWordItem(8, new TranslatedString("Label_Control_Inching1")),
                new ControlWordItem(9, new TranslatedString("Label_Control_Inching2")),
                new ControlWordItem(10, new TranslatedString("Label_Control_SPSControl")),
                new ControlWordItem(11, new TranslatedString("Label_Control_StartReferenceDrive")),
                new ControlWordItem(12, new TranslatedString("Label_Control_AbsolutePositioning")) { IsInverted = true },
                new ControlWordItem(13, new TranslatedString("Label_Control_CancelPositioning")),
                new ControlWordItem(14, new TranslatedString("Label_Control_DeviceSpecific")),
                new ControlWordItem(15, new TranslatedString("Label_Control_DeviceSpecific")),
            };

            // The status bits 0 to 7 and 9 are shared by all three modes. Only bits 8 and 10 to 13
            // change with the operating mode.
            StatusWordItems = new List<ControlWordItem>()
            {
                new ControlWordItem(0, new TranslatedString("Label_Status_ReadyToSwitchOn")),
                new ControlWordItem(1, new TranslatedString("Label_Status_ReadyToOperate")),
                new ControlWordItem(2, new TranslatedString("Label_Status_OperationEnabled")),
                new ControlWordItem(3, new TranslatedString("Label_Status_FaultPresent")) { IsError = true },
                new ControlWordItem(4, new TranslatedString("Label_Status_Off2")) { IsInverted = true },
                new ControlWordItem(5, new TranslatedString("Label_Status_Off3")) { IsInverted = true },
                new ControlWordItem(6, new TranslatedString("Label_Status_SwitchingOnInhibited")),
                new ControlWordItem(7, new TranslatedString("Label_Status_WarningPresent")) { IsWarning = true },
                new ControlWordItem(8, new TranslatedString("Label_Status_ContouringErrorWithinThreshold")),
                new ControlWordItem(9, new TranslatedString("Label_Status_ControlledBySPS")),
                new ControlWordItem(10, new TranslatedString("Label_Status_TargetReached")),
                new ControlWordItem(11, new TranslatedString("Label_Status_ReferencePositionValid")),
                new ControlWordItem(12, new TranslatedString("Label_Status_TraversingTaskAcknowledge")),
                new ControlWordItem(13, new TranslatedString("Label_Status_DriveStopped")),
                new ControlWordItem(14, new TranslatedString("Label_Status_DeviceSpecific")),
                new ControlWordItem(15, new TranslatedString("Label_Status_DeviceSpecific"))
            };
        }

        /// <summary>
        /// Each entry pairs a unit code with a scale exponent. The model-to-view handler picks the
        /// entry whose pair equals both model values, so no two entries in one list should share a
        /// pair.
        /// </summary>
        private void CreatePositionUnitEntries()
        {
            PositionUnits = new List<ComboBoxUnitEntry>()
            {
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Increments"), 0, 0xfc, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Degrees"), 1, 0x0c, 0x50),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Radians"), 2, 0x0c, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Revolutions"), 3, 0xfd, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_MilliRevolutions"), 4, 0xfd, -3),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Meters"), 5, 1, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Millimeters"), 6, 1, -3),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Position_Micrometers"), 7, 1, -6),
            };
        }
        private void CreateSpeedUnitEntries()
        {
            SpeedUnits = new List<ComboBoxUnitEntry>()
            {
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_DegreesPerSecond"), 0, 0x22, 0x50),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_RadiansPerSecond"), 1, 0x22, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_RevolutionsPerSecond"), 2, 0x0b, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_RevolutionsPerMinute"), 3, 0x0b, 0x43),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_MetersPerSecond"), 4, 0x0d, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_MillimetersPerSecond"), 5, 0x0d, -3),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_MicrometersPerSecond"), 6, 0x0d, -6),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_IncrementsPerSecond"), 7, 0xfb, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Speed_IncrementsPerMinute"), 8, 0xfb, 0x43),
            };
        }
        private void CreateAccelerationUnitEntries()
        {
            AccelerationUnits = new List<ComboBoxUnitEntry>()
            {
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_DegreesPerSecond"), 0, 0xfa, 0x50),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_RadiansPerSecond"), 1, 0xfa, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_RevolutionsPerSecond"), 2, 0xf9, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_RevolutionsPerMinute"), 3, 0xf9, 0x43),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_MetersPerSecond"), 4, 0x1f, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_MillimetersPerSecond"), 5, 0x1f, -3),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_MicrometersPerSecond"), 6, 0x1f, -6),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_IncrementsPerSecond"), 7, 0xf8, 0),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_Acceleration_IncrementsPerMinute"), 8, 0xf8, 0x43),
            };
        }
        private void CreateFeedConstantUnitEntries()
        {
            // The last entry uses unit 0 and scale 0 to represent no feed-constant unit.
            FeedConstantUnits = new List<ComboBoxUnitEntry>()
            {
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_FeedConstant_MillimetersPerRevolution"), 0, 0x23, -3),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_FeedConstant_MicrometersPerRevolution"), 1, 0x23, -6),
                new ComboBoxUnitEntry(new TranslatedString("ComboBox_FeedConstant_None"), 2, 0, 0),
            };
        }
        /// <summary>
        /// Maps the model's unit and scale pair back to a list entry. FirstOrDefault yields null
        /// when no entry has that exact pair, and the null guard in OnPropertyChanged keeps a null
        /// from being written back.
        /// </summary>
        private void PositionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both PositionBaseUnit and PositionUnitScale route here. A view-side selection writes
            // the unit first and the scale second, so this handler sees an intermediate pair
            // between the two writes, which may match another entry or none.
            if (e.PropertyName.Equals(nameof(NumericalData<int>.Value)))
                ExclusiveRefreshLock.LockExecute(SelectedPositionUnit, () =>
                {
                    int unit = Model.PositionBaseUnit.Value;
                    int scale = Model.PositionUnitScale.Value;

                    SelectedPositionUnit = PositionUnits.FirstOrDefault(x => x.Unit == unit && x.Scale == scale);
                });
        }
        /// <summary>
        /// Same mapping as PositionPropertyChanged, for the speed unit and scale pair.
        /// </summary>
        private void SpeedPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(NumericalData<int>.Value)))
                ExclusiveRefreshLock.LockExecute(SelectedSpeedUnit, () =>
                {
                    int unit = Model.SpeedBaseUnit.Value;
                    int scale = Model.SpeedUnitScale.Value;

                    SelectedSpeedUnit = SpeedUnits.FirstOrDefault(x => x.Unit == unit && x.Scale == scale);
                });
        }
        /// <summary>
        /// Same mapping as PositionPropertyChanged, for the acceleration unit and scale pair.
        /// </summary>
        private void AccelerationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(NumericalData<int>.Value)))
                ExclusiveRefreshLock.LockExecute(SelectedAccelerationUnit, () =>
                {
                    int unit = Model.AccelerationBaseUnit.Value;
                    int scale = Model.AccelerationUnitScale.Value;

                    SelectedAccelerationUnit = AccelerationUnits.FirstOrDefault(x => x.Unit == unit && x.Scale == scale);
                });
        }
        /// <summary>
        /// Same mapping as PositionPropertyChanged, for the feed-constant unit and scale pair.
        /// </summary>
        private void FeedConstantPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(NumericalData<int>.Value)))
                ExclusiveRefreshLock.LockExecute(SelectedFeedConstantUnit, () =>
                {
                    int unit = Model.FeedConstantBaseUnit.Value;
                    int scale = Model.FeedConstantUnitScale.Value;

                    SelectedFeedConstantUnit = FeedConstantUnits.FirstOrDefault(x => x.Unit == unit && x.Scale == scale);
                });
        }

        private bool CanApplyProfinetSettings()
        {
            // The apply command is enabled only while the pending (volatile) interface or port
            // value differs from the value currently in effect.
            return Model.ProfinetInterface.VolatileValue != Model.ProfinetInterface.Value
                || Model.ProfinetPort.VolatileValue != Model.ProfinetPort.Value;
        }
        private void ApplyProfinetSettings()
        {
            Model.ProfinetInterface.ApplyVolatileValue();
            Model.ProfinetPort.ApplyVolatileValue();
            // Applying both pending values comes first, so the save-and-reset that follows stores
            // the new interface and port.
            _service.SaveAndResetController();
        }

        #region Event Handlers
        /// <summary>
        /// async void: every branch except SelectedTelegram runs synchronously up to
        /// base.OnPropertyChanged. For SelectedTelegram, the base notification is raised only after
        /// the structure has been fetched and applied.
        /// </summary>
        protected override async void OnPropertyChanged(PropertyName property)
        {
            if(property.Equals(() => IsActive))
            {
                // Page activation both gates polling and controls the telegram subscription.
                // Leaving the page unsubscribes, even if the subscription was started by the
                // toggle command.
                UpdateRefreshTimerState();

                if (IsActive)
                    _service.SubscribeTelegram();
                else
                    _service.UnsubscribeTelegram();
            }
            else if(property.Equals(() => SelectedProfinetInterface))
            {
                // The view-to-model write here and ProfinetInterfacePropertyChanged both lock on
                // Model.ProfinetInterface, the same key.
                ExclusiveRefreshLock.LockExecute(Model.ProfinetInterface, () =>
                {
                    int value = Model.ProfinetInterface.VolatileValue;

                    // Clears only bits 16 to 19 and ORs in the selection, keeping every other bit
                    // of the pending value. Example: 0x0000_0005 with Profinet selected becomes
                    // 0x0001_0005.
                    value &= ~PROFINET_INTERFACE_MASK;
                    value |= SelectedProfinetInterface;

                    Model.ProfinetInterface.VolatileValue = value;

                    // The Profinet selection additionally shows a warning each time it is chosen,
                    // including when it is re-selected.
                    if (SelectedProfinetInterface == 0x0001_0000)
                        Message.Show("Warning_ProfinetEthernetDisabled", "Title_Information", MessageButton.OK);
                });
            }
            else if (property.Equals(() => SelectedPositionUnit) && SelectedPositionUnit != null)
            {
                // Writes unit before scale. The null check above skips this when the model-to-view
                // mapping found no matching entry.
                ExclusiveRefreshLock.LockExecute(SelectedPositionUnit, () =>
                {
                    Model.PositionBaseUnit.Value = (int)SelectedPositionUnit.Unit;
                    Model.PositionUnitScale.Value = (int)SelectedPositionUnit.Scale;
                });
            }
            else if (property.Equals(() => SelectedSpeedUnit) && SelectedSpeedUnit != null)
            {
                ExclusiveRefreshLock.LockExecute(SelectedSpeedUnit, () =>
                {
                    Model.SpeedBaseUnit.Value = (int)SelectedSpeedUnit.Unit;
                    Model.SpeedUnitScale.Value = (int)SelectedSpeedUnit.Scale;
                });
            }
            else if (property.Equals(() => SelectedAccelerationUnit) && SelectedAccelerationUnit != null)
            {
                ExclusiveRefreshLock.LockExecute(SelectedAccelerationUnit, () =>
                {
                    Model.AccelerationBaseUnit.Value = (int)SelectedAccelerationUnit.Unit;
                    Model.AccelerationUnitScale.Value = (int)SelectedAccelerationUnit.Scale;
                });
            }
            else if (property.Equals(() => SelectedFeedConstantUnit) && SelectedFeedConstantUnit != null)
            {
                ExclusiveRefreshLock.LockExecute(SelectedFeedConstantUnit, () =>
                {
                    Model.FeedConstantBaseUnit.Value = (int)SelectedFeedConstantUnit.Unit;
                    Model.FeedConstantUnitScale.Value = (int)SelectedFeedConstantUnit.Scale;
                });
            }
            else if(property.Equals(() => SelectedTelegram))
            {
                // The fetched structure replaces the editor rows. If the await throws,
                // base.OnPropertyChanged below is never reached for this change.
                SetTelegramStructure(await _service.GetTelegramStructure(SelectedTelegram));
            }
            

            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Toggles the telegram subscription and tracks the state in IsSubscribedToTelegram, which
        /// the page's IsActive handling does not update.
        /// </summary>
        private void SubscribeToTelegramUpdates()
        {
            if(IsSubscribedToTelegram)
            {
                _service.UnsubscribeTelegram();
                IsSubscribedToTelegram = false;
            }
            else
            {
                _service.SubscribeTelegram();
                IsSubscribedToTelegram = true;
            }
        }
        private void TelegramUpdated(TelegramEventArgs e)
        {
            // Both telegrams are replaced from the event arguments on each update.
            ReadTelegram = e.ReadTelegram;
            SendTelegram = e.SendTelegram;
        }
        private void SetTelegramStructure(TelegramStructure telegram)
        {
            // Only telegram types within the enum range Standard to SpeedControlPVIC are treated
            // as writable and restricted to non-read-only PNUs. All other types get the full list,
            // so this depends on the enum's numeric order.
            bool isWritable = telegram.TelegramType >= ProfiBusTelegramType.Standard && telegram.TelegramType <= ProfiBusTelegramType.SpeedControlPVIC;

            // PossiblePNU is switched before the rows are rebuilt, so each new row's Text resolves
            // against the list for this telegram type.
            PossiblePNU = isWritable ? WritablePNU : ReadWritePNU;

            if (TelegramDataSlots != null)
            {
                // The old rows are detached first, so edits to rows that are no longer shown
                // cannot reach the service.
                foreach (var slot in TelegramDataSlots)
                    slot.PropertyChanged -= TelegramDataSlotPropertyChanged;
            }

            // Rows follow the iteration order of the structure's Values, and each row keeps a
            // reference to this page for PNU lookups.
            TelegramDataSlots = telegram.Structure.Values.Select(x => new TelegramDataSlotViewModel(x, this)).ToList();

            uint size = 1;
            if (TelegramDataSlots != null)
            {
                foreach (var slot in TelegramDataSlots)
                {
                    slot.PropertyChanged += TelegramDataSlotPropertyChanged;

                    if (slot.PNU != ProfiBusPNU.ControlStatusWord)
                        size += slot.Model.Length;
                }
            }
            TotalPNUPackageLength = string.Format(TranslationEngine.Engine.TranslateString("Text_PackageLength"), size);
        }

        /// <summary>
        /// Only a Text change counts as an edit. It sends the slot number and the newly parsed PNU
        /// and sub-index for the currently selected telegram type.
        /// </summary>
        private void TelegramDataSlotPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var viewmodel = sender as TelegramDataSlotViewModel;
            var value = viewmodel.Model;

            if (e.PropertyEquals((() => viewmodel.Text)))
            {
                _service.EditTelegramStructure(SelectedTelegram, value.Slot, value.PNU, value.SubIndex);
            }
        }

        /// <summary>
        /// Structure changes for other telegram types are ignored, so the editor always shows the
        /// selected type.
        /// </summary>
        private void TelegramStructureChanged(TelegramStructure obj)
        {
            if (SelectedTelegram == obj.TelegramType)
            {
                SetTelegramStructure(obj);
            }
        }

        private void ProductDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.ProductData.Controller))
            {
                // A controller of the BL series shows the Profinet-only title. A null controller
                // counts as not BL and keeps the combined title.
                Title = Model.ProductData.Controller?.IsBLSeries ?? false ? new TranslatedString("Title_Profinet") : new TranslatedString("Title_ProfibusProfinet");
                UpdateAvailability();
            }
        }
        private void PROFIBusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Set is called directly on the field, so the CANopen and EtherCAT checks in the
            // public setter are skipped for values coming from the model.
            if (e.PropertyName == nameof(Model.PROFIBus.Values))
                Set(ref _isProfibusActive, Model.PROFIBus.Values[0], nameof(IsProfibusActive));
        }
        private void ConnectionStatusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A connection change re-evaluates polling, so the timer starts once the page is
            // active and connected and stops on disconnect.
            if (e.PropertyEquals(() => Model.ConnectionStatus.Value))
            {
                UpdateRefreshTimerState();
            }
        }

        private void OperationModePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyEquals(() => Model.OperationMode.Values))
            {
                // The first true flag among indices 2, 3 and 4 wins. If none is set, the previous
                // item lists, or null, are kept.
                if (Model.OperationMode.Values[2])
                {
                    CreateTorqueRegulationControlWordEntries();
                }
                else if (Model.OperationMode.Values[3])
                {
                    CreateSpeedRegulationControlWordEntries();
                }
                else if (Model.OperationMode.Values[4])
                {
                    CreatePositioningControlWordEntries();
                }   
            }
        }

        private void TechModulePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.TechModule.Value))
            {
                UpdateAvailability();
            }
        }
        private void ProfinetNamePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.ProfinetName.Value))
                Set(ref _profinetName, Model.ProfinetName.Value, nameof(ProfinetName));
        }
        private void ProfinetInterfacePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals( () => Model.ProfinetInterface.VolatileValue))
            {
                ExclusiveRefreshLock.LockExecute(Model.ProfinetInterface, () =>
                {
                    int value = Model.ProfinetInterface.VolatileValue;
                    // Extracts only bits 16 to 19. Example: 0x0001_0005 gives 0x0001_0000, which
                    // selects the Profinet entry.
                    SelectedProfinetInterface = value & PROFINET_INTERFACE_MASK;
                });
            }
        }
        private void ProfibusControlWordPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.ProfibusControlWord.Values))
            {
                // The packed word and the per-bit items come from the same Values array. Items are
                // refreshed only when a list exists, that is once an operating mode has been seen.
                ControlWord = Model.ProfibusControlWord.Values.GetBitmask();

                if (ControlWordItems != null)
                    foreach (var item in ControlWordItems)
                        item.IsActive = Model.ProfibusControlWord.Values[item.Index];
            }
        }
        private void ProfibusStatusWordPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.ProfibusStatusWord.Values))
            {
                // Same update as the control word, for the status bits and StatusWordItems.
                StatusWord = Model.ProfibusStatusWord.Values.GetBitmask();

                if (StatusWordItems != null)
                    foreach (var item in StatusWordItems)
                        item.IsActive = Model.ProfibusStatusWord.Values[item.Index];
            }
        }

        #endregion

        private void UpdateAvailability()
        {
            // BL-series controllers offer Profinet only. Other controllers expose Profibus when
            // TechModule equals 512 and Profinet when it equals 608, and the god-mode option
            // enables both.
            if(Model.ProductData.Controller?.IsBLSeries ?? false)
            {
                HasProfibus = false;
                HasProfinet = true;
            }
            else
            {
                int module = Model.TechModule.Value;
                HasProfibus = module == 512 || Options.IsGodModeActive;
                HasProfinet = module == 608 || Options.IsGodModeActive;
            }

            // The page is disabled when neither fieldbus is available.
            IsEnabled = HasProfibus | HasProfinet;
        }

        private static readonly ICommand ApplyProfinetSettingsCommand = ViewModel<object>.GetResource<ICommand>("ApplyProfinetSettingsCommand");
        private static readonly ICommand SubscribeToTelegramUpdatesCommand = ViewModel<object>.GetResource<ICommand>("SubscribeToTelegramUpdatesCommand");

        #region Refresh Data
        private void UpdateRefreshTimerState()
        {
            // Polling runs only while the page is active and the connection status equals
            // ComStatus.CONNECTED.
            _refreshTimer.IsEnabled = IsActive && Model.ConnectionStatus.Value == (int)ComStatus.CONNECTED;
        }

        private async void RefreshTimerElapsed(object sender, EventArgs e)
        {
            try
            {
                // Stopping first keeps ticks from overlapping while the awaited refresh runs;
                // UpdateRefreshTimerState restarts the timer afterwards.
                _refreshTimer.Stop();

                // At most once per second, the refresh passes HasProfinet, so Profinet data is
                // included when available. Ticks in between request a Profibus-only refresh.
                // Example: ticks 100 ms apart give one full refresh about every eleventh tick.
                if ((DateTime.UtcNow - LastProfinetUpdate).TotalMilliseconds > 1000)
                {
                    await _service.RefreshProfibus(HasProfinet);
                    LastProfinetUpdate = DateTime.UtcNow;
                }
                else
                    await _service.RefreshProfibus(false);

                // Restarting goes through the same gate, so a page that went inactive or lost its
                // connection during the await stays stopped.
                UpdateRefreshTimerState();
            }
            catch
            {
                // After a failed refresh the timer stays stopped until IsActive or the connection
                // status changes and calls UpdateRefreshTimerState again.
                _refreshTimer.Stop();
            }
        }
        #endregion
    }
}
