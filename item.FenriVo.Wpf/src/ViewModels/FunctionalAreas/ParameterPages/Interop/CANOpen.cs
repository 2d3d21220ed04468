using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Enums;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System;
using System.Linq;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Interop
{
    /// <summary>
    /// Modelclass for the CANOpen view.
    /// </summary>
    public class CANOpen : FunctionalPage
    {
        #region Fields

        /// <summary>
        /// Name of the CAN module.
        /// </summary>
        private TranslatedString _moduleName;

        /// <summary>
        /// Flags if the selected TechModule supports EtherCAT.
        /// </summary>
        private bool _hasEtherCat;

        /// <summary>
        /// Representing whether the EtherCAT option is selected.
        /// </summary>
        private bool _isEtherCatActive;

        /// <summary>
        /// Representing whether the CANOpen option is selected.
        /// </summary>
        private bool _isCANOpenActive;

        /// <summary>
        /// Determines if the device has to be restarted for inputs to work properly.
        /// </summary>
        private bool _isResetRequired;

        /// <summary>
        /// Controls if the feed constant is editable for composite units.
        /// </summary>
        private bool _isFeedConstantEditable;

        /// <summary>
        /// Unit of the feed constant.
        /// </summary>
        private string _feedConstantUnit;

        /// <summary>
        /// Stores the <see cref="FeedConstant"/> value.
        /// </summary>
        private double _FeedConstant;

        /// <summary>
        /// Flags wether a warning should be shown.
        /// </summary>
        private bool _WriteWarning;

        /// <summary>
        /// Stores the service instance.
        /// </summary>
        private readonly IServiceInterface _service;

        /// <summary>
        /// Flags internal property updates in order to avoid writing to the drive when not necessary.
        /// </summary>
        private bool InternalUpdate;

        #endregion

        #region Properties

        /// <summary>
        /// Available baudrates.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ComboBoxEntryUint> Baudrate { get; private set; }

        /// <summary>
        /// Available units for the Position unit selection.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ComboBoxUnitSelectionEntry> PositionUnits { get; private set; }

        /// <summary>
        /// Available units for the Speed unit selection.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ComboBoxCompositeUnitEntry> SpeedUnits { get; private set; }

        /// <summary>
        /// Available units for the Acceleration unit selection.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ComboBoxCompositeUnitEntry> AccelerationUnits { get; private set; }

        /// <summary>
        /// Gets or sets the name of the CAN module.
        /// </summary>
        public TranslatedString ModuleName
        {
            get { return _moduleName; }
            private set
            {
                _moduleName = value;
                OnPropertyChanged(() => ModuleName);
            }
        }

        /// <summary>
        /// Gets or sets if the selected TechModule supports EtherCAT.
        /// </summary>
        public bool HasEtherCat
        {
            get { return _hasEtherCat; }
            set
            {
                _hasEtherCat = value;
                OnPropertyChanged(() => HasEtherCat);
            }
        }

        /// <summary>
        /// Gets or sets whether the EtherCAT option is selected.
        /// </summary>
        public bool IsEtherCatActive
        {
            get { return _isEtherCatActive; }
            set
            {
                // Check whether ProfiBus is active
                if (value && Model.ProfibusActive.Values[0])
                {
                    // Check for TechModule type
                    if (Model.TechModule.Value == 0x200)
                        Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "PROFIBUS");
                    else if (Model.TechModule.Value == 0x260 || Model.ProductData.Controller?.IsBLSeries == true)
                        Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "PROFINET");
                }
                else if (value && Model.CANOpenActive.Values[0])
                {
                    // Only one of CANopen and EtherCAT may be active at a time; when the other bus
                    // is already on, the request is refused and the backing field and model stay
                    // unchanged.
                    Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "CANopen");
                }
                else
                {
                    // The field and the model are only written once no other fieldbus is active,
                    // so a refused request leaves both untouched.
                    Set(ref _isEtherCatActive, value, nameof(IsEtherCatActive));
                    Model.EtherCatActive.Values[0] = value;
                    // Enabling EtherCAT requests a restart, while disabling it clears the flag
                    // again; the flag is also cleared after each completed data load.
                    IsResetRequired = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the CANOpen option is selected.
        /// </summary>
        public bool IsCANOpenActive
        {
            get { return _isCANOpenActive; }
            set
            {
                // Check whether ProfiBus is active
                if (value && Model.ProfibusActive.Values[0])
                {
                    // Check for TechModule type
                    if (Model.TechModule.Value == 0x200)
                        Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "PROFIBUS");
                    else if (Model.TechModule.Value == 0x260 || Model.ProductData.Controller?.IsBLSeries == true)
                        Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "PROFINET");
                }
                else if (value && Model.EtherCatActive.Values[0])
                {
                    Message.Show("Error_FieldBusAlreadyInUse", "Title_Information", MessageButton.OK, false, "EtherCAT");
                }
                else
                {
                    // CANopen writes the model here but leaves IsResetRequired alone, unlike the
                    // EtherCAT setter.
                    Set(ref _isCANOpenActive, value, nameof(IsCANOpenActive));
                    Model.CANOpenActive.Values[0] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the CAN-Bus part of the device has to be restarted for inputs to work properly.
        /// </summary>
        public bool IsResetRequired
        {
            get { return _isResetRequired; }
            private set { Set(ref _isResetRequired, value, nameof(IsResetRequired)); }
        }

        /// <summary>
        /// Controls if the feed constant is editable for composite units.
        /// </summary>
        public bool IsFeedConstantEditable
        {
            get { return _isFeedConstantEditable; }
            set
            {
                _isFeedConstantEditable = value;
                OnPropertyChanged(() => IsFeedConstantEditable);
            }
        }

        /// <summary>
        /// Unit of the feed constant.
        /// </summary>
        public string FeedConstantUnit
        {
            get { return _feedConstantUnit; }
            set
            {
                _feedConstantUnit = value;
                OnPropertyChanged(() => FeedConstantUnit);
            }
        }

        /// <summary>
        /// Gets or sets the feed constant.
        /// </summary>
        public double FeedConstant
        {
            get { return _FeedConstant; }
            set
            {
                _FeedConstant = value;
                OnPropertyChanged(() => FeedConstant);
            }
        }

        /// <summary>
        /// Gets if a warning should be shown.
        /// </summary>
        public bool WriteWarning
        {
            get { return _WriteWarning; }
            private set
            {
                _WriteWarning = value;
                OnPropertyChanged(() => WriteWarning);
            }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        public new Models.Parameters.Interop.CANOpen Model
        {
            get { return (Models.Parameters.Interop.CANOpen)base.Model; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CANOpen"/> class.
        /// </summary>
        public CANOpen(IServiceInterface service) : base(service.GetCANOpen())
        {
            _service = service;
            Title = new TranslatedString("Title_CANOpen");
            HelpSearchKey = "Help_CANOpen";
            HelpResource = "InterOpCANBusHelp";

            // Create entries for combo boxes
            CreateBaudrateEntries();
            CreatePositionUnitEntries();
            CreateSpeedUnitEntries();
            CreateAccelerationUnitEntries();

            // The composite units must be built after the unit lists exist, because they read
            // PositionUnits, SpeedUnits and AccelerationUnits.
            UpdateCompositeUnits();

            // Calculate feed constant based on ratio
            UpdateFeedConstant();

            // Link events
            service.DataLoaded += ServiceDataLoaded;
            Model.EtherCatActive.PropertyChanged += EtherCatActivePropertyChanged;
            Model.CANOpenActive.PropertyChanged += CANOpenActivePropertyChanged;
            Model.TechModule.PropertyChanged += TechModulePropertyChanged;
            Model.PositionUnit.PropertyChanged += PositionUnitPropertyChanged;
            Model.FeedConstantNumerator.PropertyChanged += FeedConstantFactor_PropertyChanged;
            Model.FeedConstantDivisor.PropertyChanged += FeedConstantFactor_PropertyChanged;
        }

        /// <summary>
        /// Diposes the objects and unsubscribes from events.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The subscriptions made in the constructor are undone here.
                _service.DataLoaded -= ServiceDataLoaded;
                Model.EtherCatActive.PropertyChanged -= EtherCatActivePropertyChanged;
                Model.CANOpenActive.PropertyChanged -= CANOpenActivePropertyChanged;
                Model.TechModule.PropertyChanged -= TechModulePropertyChanged;
                Model.PositionUnit.PropertyChanged -= PositionUnitPropertyChanged;
                Model.FeedConstantNumerator.PropertyChanged -= FeedConstantFactor_PropertyChanged;
                Model.FeedConstantDivisor.PropertyChanged -= FeedConstantFactor_PropertyChanged;
            }

            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Initializes entries for <see cref="Baudrate"/>.
        /// </summary>
        private void CreateBaudrateEntries()
        {
            Baudrate = new System.Collections.Generic.List<ComboBoxEntryUint>
            {
                // FieldBus_Baudrate_50_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate50000"), 50),
                
                // FieldBus_Baudrate_100_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate100000"), 100),
                
                // FieldBus_Baudrate_125_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate125000"), 125),
                
                // FieldBus_Baudrate_250_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate250000"), 250),

                // FieldBus_Baudrate_500_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate500000"), 500),

                // FieldBus_Baudrate_800_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate800000"), 800),

                // FieldBus_Baudrate_1_000_000_Bit_s
                new ComboBoxEntryUint(new TranslatedString("ComboBox_FieldBus_Baudrate1000000"), 1000)
            };
        }

        /// <summary>
        /// Initializes entries for <see cref="PositionUnits"/>.
        /// </summary>
        private void CreatePositionUnitEntries()
        {
            PositionUnits = new System.Collections.Generic.List<ComboBoxUnitSelectionEntry>
            {
                // Increments
                new ComboBoxUnitSelectionEntry(new TranslatedString("ComboBox_Position_Increments"), "Ink", (uint)PositionUnit.Increments),
                
                // Revolutions
                new ComboBoxUnitSelectionEntry(new TranslatedString("ComboBox_Position_Revolutions"), "U", (uint)PositionUnit.Revolutions),
                
                // Degrees
                new ComboBoxUnitSelectionEntry(new TranslatedString("ComboBox_Position_Degrees"), "°", (uint)PositionUnit.Degrees),
                
                // Meters
                new ComboBoxUnitSelectionEntry(new TranslatedString("ComboBox_Position_Meters"), "m", (uint)PositionUnit.Meter),
                
                // Millimeters
                new ComboBoxUnitSelectionEntry(new TranslatedString("ComboBox_Position_Millimeters"), "mm", (uint)PositionUnit.Millimeter)
            };
        }

        /// <summary>
        /// Initializes entries for <see cref="SpeedUnits"/>.
        /// </summary>
        private void CreateSpeedUnitEntries()
        {
            SpeedUnits = new System.Collections.Generic.List<ComboBoxCompositeUnitEntry>
            {
                new ComboBoxCompositeUnitEntry("min", (uint)TimeUnit.Minutes),
                new ComboBoxCompositeUnitEntry("s", (uint)TimeUnit.Seconds)
            };
        }

        /// <summary>
        /// Initializes entries for <see cref="AccelerationUnits"/>.
        /// </summary>
        private void CreateAccelerationUnitEntries()
        {
            AccelerationUnits = new System.Collections.Generic.List<ComboBoxCompositeUnitEntry>
            {
                new ComboBoxCompositeUnitEntry("min/s", (uint)AccelerationUnit.MinuteSeconds),
                new ComboBoxCompositeUnitEntry("s²", (uint)AccelerationUnit.SecondsSquared),
                new ComboBoxCompositeUnitEntry("min²", (uint)AccelerationUnit.MinutesSquared)
            };
        }

        /// <summary>
        /// Resets indicator of whether the device has to be restarted for inputs to work properly after loading data completes.
        /// </summary>
        private void ServiceDataLoaded()
        {
            IsResetRequired = false;
        }

        #region Event Handler

        /// <summary>
        /// Updates the UI when the EtherCAT active parameter has changed.
        /// </summary>
        private void EtherCatActivePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.EtherCatActive.Values))
            {
                // The backing field is set directly rather than through the property, so a change
                // coming from the drive skips the fieldbus conflict checks and is not written back
                // to the model.
                Set(ref _isEtherCatActive, Model.EtherCatActive.Values[0], nameof(IsEtherCatActive));
            }
        }

        /// <summary>
        /// Updates the UI when the CANOpen active parameter has changed.
        /// </summary>
        private void CANOpenActivePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.CANOpenActive.Values))
            {
                Set(ref _isCANOpenActive, Model.CANOpenActive.Values[0], nameof(IsCANOpenActive));
            }
        }

        /// <summary>
        /// Updates the UI when the feed constant numerator or divisor has changed.
        /// </summary>
        private void FeedConstantFactor_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Calculate new feed constant
            var feedConstant = (double)Model.FeedConstantNumerator.Value / Model.FeedConstantDivisor.Value;

            // Check whether the calculated value differs from the one shown in the page
            if (Math.Abs(FeedConstant - feedConstant) >= 0.1)
            {
                // Mark as warning so  the user is shown that FeedConstant has changed
                WriteWarning = true;

                // Update feed constant
                InternalUpdate = true;
                // InternalUpdate stays true only around this assignment, so the overridden
                // OnPropertyChanged does not send a value that came from the drive back to it.
                FeedConstant = feedConstant;
                InternalUpdate = false;
            }

            // Otherwise, no warning is needed
            else WriteWarning = false;
        }

        /// <summary>
        /// Updates the UI when the tech module parameter has changed.
        /// </summary>
        private void TechModulePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.TechModule.Value))
            {
                // EtherCAT is offered only for TechModule 0x240, or for any module while
                // Options.IsGodModeActive is set.
                HasEtherCat = Model.TechModule.Value == 0x240 || Options.IsGodModeActive;
            }
        }

        /// <summary>
        /// Updates the UI when the <see cref="ParameterInfo.PositionUnit"/> parameter has changed.
        /// </summary>
        private void PositionUnitPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.PositionUnit.Value))
            {
                UpdateCompositeUnits();
                UpdateFeedConstant();
            }
        }

        #endregion

        /// <summary>
        /// Updates the unit portion of the composite units for speed and acceleration.
        /// </summary>
        private void UpdateCompositeUnits()
        {
            // If the selected position unit has no matching entry, the composite units show "?" as
            // their numerator, for example "?/min".
            ComboBoxUnitSelectionEntry positionEntry = System.Linq.Enumerable.FirstOrDefault(PositionUnits, x => x.Value == Model.PositionUnit.Value);
            string positionUnit = positionEntry?.Unit ?? "?";
            // Speed and acceleration entries share the position unit as their numerator, so both
            // lists are updated in one pass.
            foreach (ComboBoxCompositeUnitEntry speedEntry in SpeedUnits.Concat(AccelerationUnits))
            {
                speedEntry.NumeratorUnit = positionUnit;
            }
        }

        /// <summary>
        /// Updates the feed constant for composite units.
        /// </summary>
        private void UpdateFeedConstant()
        {
            // Only Meter and Millimeter make the feed constant editable; all other position units
            // show it read-only.
            if (Model.PositionUnit.Value is (uint)PositionUnit.Meter or (uint)PositionUnit.Millimeter)
            {
                IsFeedConstantEditable = true;

                // Get position unit string
                ComboBoxUnitSelectionEntry positionUnit = System.Linq.Enumerable.FirstOrDefault(PositionUnits, x => x.Value == Model.PositionUnit.Value);
                if (positionUnit is not null)
                {
                    // With Millimeter selected the unit reads "mm/U", meaning millimetres per
                    // revolution.
                    FeedConstantUnit = positionUnit.Unit + "/U";
                }
            }
            else
            {
                IsFeedConstantEditable = false;
            }
        }

        /// <inheritdoc/>
        protected override async void OnPropertyChanged(PropertyName property)
        {
            // Only write changes when the FeedConstant was altered by the user
            if (property.Equals(() => FeedConstant) && !InternalUpdate)
            {
                try
                {
                    await _service.SetCANFeedConstant(FeedConstant);
                }
                catch (Exception)
                {
                    // The drive write did not complete; the page keeps the entered value.
                }
            }

            // The base notification is raised only after the drive write has completed, so the UI
            // is updated after that.
            base.OnPropertyChanged(property);
        }
    }
}
