/*
 * A view model for a positioning page where the user picks a reference method, a direction, a
 * zero-pulse option, a reference switch type, a threshold flag and an offset, all kept in step
 * with the page's Models.Positioning.ReferenceDrive model. When a view-model property changes, the
 * overridden OnPropertyChanged encodes the value into the model. When the model raises
 * PropertyChanged, OnModelChanged decodes it back into the properties. ReferenceSettings converts
 * between the controller's single ReferenceMethod value and the three separate UI choices. Encoder
 * status bits become readiness flags, motor data decides HasAbsoluteEncoder, and commands forward
 * start, stop and null-point requests to the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperation;
using item.FenriVo.Models.Positioning;
using item.Products;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using WpfModel = TriniDat.AFW.Shared.WpfModel;
using ControllerReferenceMethod = item.EvsaLin.ReferenceMethod;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
    /// <summary>
    /// The constructor hands the base page the model from service.GetReferenceDrive(). The Model
    /// property at the bottom casts that model back to the positioning type.
    /// </summary>
    public class ReferenceDrive : FunctionalPage
    {
        #region Shared Commands

        /// <summary>
        /// These are resolved once per type through GetResource and shared by every instance. Five
        /// of them get handlers in InitializeCommandBindings.
        /// </summary>
        private static readonly ICommand ReferenceDriveSaveNullPointCommand = GetResource<ICommand>("ReferenceDriveSaveNullPointCommand");
        private static readonly ICommand ReferenceDriveLoadNullPointCommand = GetResource<ICommand>("ReferenceDriveLoadNullPointCommand");
        private static readonly ICommand ReferenceDriveDeleteNullPointCommand = GetResource<ICommand>("ReferenceDriveDeleteNullPointCommand");
        private static readonly ICommand ReferenceDriveStartCommand = GetResource<ICommand>("ReferenceDriveStartCommand");
        private static readonly ICommand ReferenceDriveStopCommand = GetResource<ICommand>("ReferenceDriveStopCommand");
        private static readonly ICommand SaveZeroPointCommand = GetResource<ICommand>("SaveZeroPointCommand");

        #endregion

        #region Nested Types

        /// <summary>
        /// Splits a controller ReferenceMethod into a method group, a direction and a zero-pulse
        /// flag, and rebuilds a controller value from those three. Of the twelve controller values
        /// matched below, each maps back to itself.
        /// </summary>
        public class ReferenceSettings
        {
            #region Public Properties

            public ReferenceMethods Method { get; set; }
            public bool IsPositive { get; set; }
            public bool IsZeroPulse { get; set; }

            #endregion

            #region Constructors and Destructor

            /// <summary>
            /// The twelve named controller values fall into three groups of four. Any other value,
            /// including None, lands in NoDrive.
            /// </summary>
            public ReferenceSettings(ReferenceMethod method)
            {
                switch (method)
                {
                    case ControllerReferenceMethod.LimitSwitchNegativeNoPulse:
                    case ControllerReferenceMethod.LimitSwitchPositiveNoPulse:
                    case ControllerReferenceMethod.LimitSwitchNegativeWithPulse:
                    case ControllerReferenceMethod.LimitSwitchPositiveWithPulse:
                        Method = ReferenceMethods.LimitStop;
                        break;
                    case ControllerReferenceMethod.NegativeEndSwitchWithoutHeader:
                    case ControllerReferenceMethod.PositiveEndSwitchWithoutHeader:
                    case ControllerReferenceMethod.NegativeEndSwitchWithHeader:
                    case ControllerReferenceMethod.PositiveEndSwitchWithHeader:
                        Method = ReferenceMethods.EndSwitch;
                        break;
                    case ControllerReferenceMethod.NegativeReferenceSwitchWithPulse:
                    case ControllerReferenceMethod.PositiveReferenceSwitchWithPulse:
                    case ControllerReferenceMethod.NegativeReferenceSwitchWithoutPulse:
                    case ControllerReferenceMethod.PositiveReferenceSwitchWithoutPulse:
                        Method = ReferenceMethods.ReferenceSwitch;
                        break;
                    default:
                        Method = ReferenceMethods.NoDrive;
                        break;
                }

                // Direction and pulse come from extension methods on the controller value,
                // whatever the group, so a NoDrive entry still carries both flags.
                IsPositive = method.IsPositive();
                IsZeroPulse = method.IsZeroPulse();
            }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// The result is picked by the method group first and then by the two flags. For
            /// example, EndSwitch with IsPositive true and IsZeroPulse true returns
            /// PositiveEndSwitchWithHeader.
            /// </summary>
            public ReferenceMethod ToControllerReferenceMethod()
            {
                if (Method == ReferenceMethods.LimitStop && !IsZeroPulse)
                {
                    if (!IsPositive)
                    {
                        return ControllerReferenceMethod.LimitSwitchNegativeNoPulse;
                    }
                    return ControllerReferenceMethod.LimitSwitchPositiveNoPulse;
                }

                if (Method == ReferenceMethods.LimitStop && IsZeroPulse)
                {
                    if (!IsPositive)
                    {
                        return ControllerReferenceMethod.LimitSwitchNegativeWithPulse;
                    }
                    return ControllerReferenceMethod.LimitSwitchPositiveWithPulse;
                }

                if (Method == ReferenceMethods.EndSwitch && !IsZeroPulse)
                {
                    if (!IsPositive)
                    {
                        return ControllerReferenceMethod.NegativeEndSwitchWithoutHeader;
                    }
                    return ControllerReferenceMethod.PositiveEndSwitchWithoutHeader;
                }

                if (Method == ReferenceMethods.EndSwitch && IsZeroPulse)
                {
                    if (!IsPositive)
                    {
                        return ControllerReferenceMethod.NegativeEndSwitchWithHeader;
                    }
                    return ControllerReferenceMethod.PositiveEndSwitchWithHeader;
                }

                if (Method == ReferenceMethods.ReferenceSwitch && !IsZeroPulse)
                {
                    if (!IsPositive)
                    {
                        return ControllerReferenceMethod.NegativeReferenceSwitchWithoutPulse;
                    }
                    return ControllerReferenceMethod.PositiveReferenceSwitchWithoutPulse;
                }

                if (Method == ReferenceMethods.ReferenceSwitch && IsZeroPulse)
                {
                    if (!IsPositive)
                    {
                        return ControllerReferenceMethod.NegativeReferenceSwitchWithPulse;
                    }
                    return ControllerReferenceMethod.PositiveReferenceSwitchWithPulse;
                }

                // NoDrive returns None whatever the two flags hold, so direction and pulse are
                // lost on this path.
                if (Method == ReferenceMethods.NoDrive)
                {
                    return ControllerReferenceMethod.None;
                }

                // Reached only when Method holds a value outside the four named members, for
                // example an integer cast into the enum.
                throw new InvalidOperationException();
            }

            #endregion
        }

        /// <summary>
        /// The method groups shown in the AvailableMethods combo box, bound to the ReferenceMethod
        /// property.
        /// </summary>
        public enum ReferenceMethods
        {
            LimitStop,
            EndSwitch,
            ReferenceSwitch,
            NoDrive,
        }

        /// <summary>
        /// Stored in the model as bit 3 of ReferenceSwitchType: set means Opener, clear means
        /// Closer.
        /// </summary>
        public enum ReferenceSwitchTypes
        {
            Opener,
            Closer,
        }

        /// <summary>
        /// Stands in for ReferenceSettings.IsPositive in the UI: Positive maps to true and Negative
        /// to false.
        /// </summary>
        public enum ReferenceTypes
        {
            Negative,
            Positive,
        }
        #endregion

        #region Properties

        /// <summary>
        /// Combo box sources, each pairing a translation key with an enum value. They are filled
        /// once in the constructor and never replaced.
        /// </summary>
        public IEnumerable<ComboBoxEntry<ReferenceMethods>> AvailableMethods { get; private set; }
        public IEnumerable<ComboBoxEntry<ReferenceSwitchTypes>> AvailableSwitchTypes { get; private set; }
        public IEnumerable<ComboBoxEntry<ReferenceTypes>> AvailableTypes { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// The backing fields start at their enum defaults, LimitStop and Negative, until
        /// RefreshReferenceMethod reads the model in the constructor.
        /// </summary>
        private ReferenceTypes _referenceType;
        public ReferenceTypes ReferenceType
        {
            get { return _referenceType; }
            set
            {
                // Equals receives the old value first and then the result of the assignment, so
                // the field is always overwritten. Notification goes out only when the new value
                // differs from the old, and that equality check is what ends the
                // model-to-view-model round trip.
                if (Equals(_referenceType, _referenceType = value))
                {
                    return;
                }

                // This goes through the overridden OnPropertyChanged, so changing this property
                // also writes the controller value back to the model.
                OnPropertyChanged(() => ReferenceType);
            }
        }

        private ReferenceMethods _referenceMethod;
        public ReferenceMethods ReferenceMethod
        {
            get { return _referenceMethod; }
            set
            {
                if (Equals(_referenceMethod, _referenceMethod = value))
                {
                    return;
                }

                OnPropertyChanged(() => ReferenceMethod);
            }
        }

        private ReferenceSwitchTypes _referenceSwitchType;
        public ReferenceSwitchTypes ReferenceSwitchType
        {
            get { return _referenceSwitchType; }
            set
            {
                if (Equals(_referenceSwitchType, _referenceSwitchType = value))
                {
                    return;
                }

                OnPropertyChanged(() => ReferenceSwitchType);
            }
        }

        /// <summary>
        /// Mirrors bit 8 of entry 256 in Model.ThresholdActive. Changing it goes through
        /// SetThresholdStatus, and model updates come back through ReadThresholdStatus.
        /// </summary>
        private bool _isThresholdActive;
        public bool IsThresholdActive
        {
            get { return _isThresholdActive; }
            set
            {
                if (Equals(_isThresholdActive, _isThresholdActive = value))
                {
                    return;
                }

                OnPropertyChanged(() => IsThresholdActive);
            }
        }

        private bool _isZeroPulse;
        public bool IsZeroPulse
        {
            get { return _isZeroPulse; }
            set
            {
                if (Equals(_isZeroPulse, _isZeroPulse = value))
                {
                    return;
                }

                OnPropertyChanged(() => IsZeroPulse);
            }
        }

        /// <summary>
        /// These two are derived in SetReferenceMethod and RefreshReferenceMethod and never written
        /// back to the model. They let the view show the settings that belong only to the LimitStop
        /// or ReferenceSwitch method.
        /// </summary>
        private bool _isMethodLimitStop;
        public bool IsMethodLimitStop
        {
            get { return _isMethodLimitStop; }
            set
            {
                if (Equals(_isMethodLimitStop, _isMethodLimitStop = value))
                {
                    return;
                }

                OnPropertyChanged(() => IsMethodLimitStop);
            }
        }

        private bool _isMethodReferenceSwitch;
        public bool IsMethodReferenceSwitch
        {
            get { return _isMethodReferenceSwitch; }
            set
            {
                if (Equals(_isMethodReferenceSwitch, _isMethodReferenceSwitch = value))
                {
                    return;
                }

                OnPropertyChanged(() => IsMethodReferenceSwitch);
            }
        }

        /// <summary>
        /// Set from motor data in OnDataLoaded and OnMotorChanged, and also when
        /// Options.IsGodModeActive is set.
        /// </summary>
        private bool _hasAbsoluteEncoder;
        public bool HasAbsoluteEncoder
        {
            get { return _hasAbsoluteEncoder; }
            set
            {
                if (Equals(_hasAbsoluteEncoder, _hasAbsoluteEncoder = value))
                {
                    return;
                }

                OnPropertyChanged(() => HasAbsoluteEncoder);
            }
        }

        /// <summary>
        /// These four flags come only from EncoderStatus_PropertyChanged. They stay false until the
        /// encoder status first raises a change.
        /// </summary>
        private bool _ParameterLoaded = false;
        public bool ParameterLoaded
        {
            get { return _ParameterLoaded; }
            set
            {
                if (Equals(_ParameterLoaded, _ParameterLoaded = value))
                {
                    return;
                }

                OnPropertyChanged(() => ParameterLoaded);
            }
        }

        private bool _EncoderInitialized = false;
        public bool EncoderInitialized
        {
            get { return _EncoderInitialized; }
            set
            {
                if (Equals(_EncoderInitialized, _EncoderInitialized = value))
                {
                    return;
                }

                OnPropertyChanged(() => EncoderInitialized);
            }
        }

        private bool _EncoderEEPROMExists = false;
        public bool EncoderEEPROMExists
        {
            get { return _EncoderEEPROMExists; }
            set
            {
                if (Equals(_EncoderEEPROMExists, _EncoderEEPROMExists = value))
                {
                    return;
                }

                OnPropertyChanged(() => EncoderEEPROMExists);
            }
        }

        private bool _ParametersExist = false;
        public bool ParametersExist
        {
            get { return _ParametersExist; }
            set
            {
                if (Equals(_ParametersExist, _ParametersExist = value))
                {
                    return;
                }

                OnPropertyChanged(() => ParametersExist);
            }
        }

        private double _OffsetPosition;
        public double OffsetPosition
        {
            get { return _OffsetPosition; }
            set
            {
                // Runs the model write and the message only when Set reports a change. Model-side
                // updates come through OffsetPositionChanged, which skips this setter.
                if (Set(ref _OffsetPosition, value))
                {
                    Model.OffsetPosition.Value = value;
                    Message.Show("Info_ZeroPointChanged", "Title_Information", MessageButton.OK);
                }
            }
        }

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// The order matters. Commands are registered, the combo lists are built, and then
        /// RefreshReferenceMethod sets _referenceMethod before ReadReferenceSwitchType tests it.
        /// Both read the model before any model handlers are attached, so these first reads do not
        /// loop back through OnModelChanged.
        /// </summary>
        public ReferenceDrive(IServiceInterface service, MessageModel messageModel) : base(service.GetReferenceDrive())
        {
            _messageModel = messageModel;
            Title = new TranslatedString("Title_ReferenceDrive");
            HelpSearchKey = "Help_ReferenceDrive";
            HelpResource = "PositioningReferenceDriveHelp";
            InitializeCommandBindings();

            _service = service;
            // OnDataLoaded fires on each load, not just once, and keeps HasAbsoluteEncoder up to
            // date.
            _service.DataLoaded += OnDataLoaded;

            AvailableMethods = new List<ComboBoxEntry<ReferenceMethods>>
            {
                new ComboBoxEntry<ReferenceMethods>(new TranslatedString("Text_LimitStop"), ReferenceMethods.LimitStop),
                new ComboBoxEntry<ReferenceMethods>(new TranslatedString("Text_EndSwitch"), ReferenceMethods.EndSwitch),
                new ComboBoxEntry<ReferenceMethods>(new TranslatedString("Text_ReferenceSwitch"), ReferenceMethods.ReferenceSwitch),
                new ComboBoxEntry<ReferenceMethods>(new TranslatedString("Text_NoDrive"), ReferenceMethods.NoDrive),
            };

            AvailableSwitchTypes = new List<ComboBoxEntry<ReferenceSwitchTypes>>
            {
                new ComboBoxEntry<ReferenceSwitchTypes>(new TranslatedString("Text_ReferenceSwitch_Opener"), ReferenceSwitchTypes.Opener),
                new ComboBoxEntry<ReferenceSwitchTypes>(new TranslatedString("Text_ReferenceSwitch_Closer"), ReferenceSwitchTypes.Closer),
            };

            AvailableTypes = new List<ComboBoxEntry<ReferenceTypes>>
            {
                new ComboBoxEntry<ReferenceTypes>(new TranslatedString("Text_Negative"), ReferenceTypes.Negative),
                new ComboBoxEntry<ReferenceTypes>(new TranslatedString("Text_Positive"), ReferenceTypes.Positive),
            };


            // Setting the properties here already triggers the overridden OnPropertyChanged. That
            // can write a normalized controller value back to the model, for instance None for any
            // value that is not in the three groups.
            RefreshReferenceMethod();
            ReadReferenceSwitchType();
            Model.ReferenceMethod.PropertyChanged += OnModelChanged;
            Model.ThresholdActive.PropertyChanged += OnModelChanged;
            Model.ReferenceSwitchType.PropertyChanged += OnModelChanged;
            Model.EncoderStatus.PropertyChanged += EncoderStatus_PropertyChanged;
            Model.ProductData.PropertyChanged += ProductDataChanged;
            Model.OffsetPosition.PropertyChanged += OffsetPositionChanged;
        }

        #endregion

        #region Public Methods and Operators

        private void InitializeCommandBindings()
        {
            // All five commands share one condition: they are available only while
            // Model.ConnectionStatus.Value equals 1.
            CommandHandler.Register(ReferenceDriveStartCommand, () => Model.ConnectionStatus.Value == 1, ReferenceDriveStart);
            CommandHandler.Register(ReferenceDriveStopCommand, () => Model.ConnectionStatus.Value == 1, ReferenceDriveStop);
            CommandHandler.Register(ReferenceDriveSaveNullPointCommand, () => Model.ConnectionStatus.Value == 1, SaveNullPointInEncoder);
            CommandHandler.Register(ReferenceDriveLoadNullPointCommand, () => Model.ConnectionStatus.Value == 1, LoadNullPointFromEncoder);
            CommandHandler.Register(ReferenceDriveDeleteNullPointCommand, () => Model.ConnectionStatus.Value == 1, DeleteNullPointFromEncoder);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Builds the settings from the current model value and then overwrites all three fields in
        /// the initializer. The result therefore depends only on ReferenceMethod, ReferenceType and
        /// IsZeroPulse. For example, ReferenceSwitch, Negative and no pulse give
        /// NegativeReferenceSwitchWithoutPulse.
        /// </summary>
        private void SetReferenceMethod()
        {
            var refSettings = new ReferenceSettings((ReferenceMethod)Model.ReferenceMethod.Value)
            {
                Method = ReferenceMethod,
                IsPositive = ReferenceType == ReferenceTypes.Positive,
                IsZeroPulse = IsZeroPulse
            };

            // If the model raises a Value change, RefreshReferenceMethod reassigns the same three
            // values, and the equality checks in the setters keep that from cycling.
            Model.ReferenceMethod.Value = (int)refSettings.ToControllerReferenceMethod();

            IsMethodLimitStop = (ReferenceMethod == ReferenceMethods.LimitStop);
            IsMethodReferenceSwitch = (ReferenceMethod == ReferenceMethods.ReferenceSwitch);
        }

        /// <summary>
        /// The reverse of SetReferenceMethod: it decodes the model's controller value into the UI
        /// properties. Each assignment that actually changes a value calls SetReferenceMethod
        /// again, which re-encodes the same combination.
        /// </summary>
        private void RefreshReferenceMethod()
        {
            var info = new ReferenceSettings((ReferenceMethod)Model.ReferenceMethod.Value);
            ReferenceMethod = info.Method;
            ReferenceType = info.IsPositive ? ReferenceTypes.Positive : ReferenceTypes.Negative;
            IsZeroPulse = info.IsZeroPulse;

            IsMethodLimitStop = (ReferenceMethod == ReferenceMethods.LimitStop);
            IsMethodReferenceSwitch = (ReferenceMethod == ReferenceMethods.ReferenceSwitch);
        }

        private void SetReferenceSwitchType()
        {
            // Writes only bit 3 of the switch-type values. The other bits are left as they are.
            Model.ReferenceSwitchType.Values[3] = ReferenceSwitchType == ReferenceSwitchTypes.Opener;
        }

        /// <summary>
        /// The switch type is refreshed from the model only while the method is ReferenceSwitch.
        /// Otherwise the last value stays. Closer is assigned first so that a clear bit 3 yields
        /// Closer.
        /// </summary>
        private void ReadReferenceSwitchType()
        {
            if (_referenceMethod == ReferenceMethods.ReferenceSwitch)
            {
                ReferenceSwitchType = ReferenceSwitchTypes.Closer;
                if (Model.ReferenceSwitchType.Values[3])
                {
                    ReferenceSwitchType = ReferenceSwitchTypes.Opener;
                }
            }
        }

        private void SetThresholdStatus()
        {
            // Reads, changes and writes back the entry at index 256, so the other bits in it
            // survive. Only bit 8, whose value is 256, is toggled.
            var values = Model.ThresholdActive.Values[256];

            if (IsThresholdActive)
            {
                values |= (1 << 8);
            }
            else
            {
                // The clear uses an unsigned mask, which fits the uint type of values that the
                // compound operators keep.
                values &= ~(1u << 8);
            }

            Model.ThresholdActive.Values[256] = values;
        }

        private void ReadThresholdStatus()
        {
            var values = Model.ThresholdActive.Values[256];
            IsThresholdActive = (values & (1 << 8)) != 0;
        }

        /// <summary>
        /// The same confirm-then-call pattern is used by all three null-point actions. The service
        /// is called only when the clearance warning returns true, and cancelling does nothing.
        /// </summary>
        private async void SaveNullPointInEncoder()
        {
            var result = await _messageModel.ShowClearanceWarningMessage();
            if (!result)
            {
                return;
            }

            _service.SaveNullPointInEncoder();
        }

        private async void LoadNullPointFromEncoder()
        {
            var result = await _messageModel.ShowClearanceWarningMessage();
            if (!result)
            {
                return;
            }

            _service.LoadNullPointFromEncoder();
        }

        private async void DeleteNullPointFromEncoder()
        {
            var result = await _messageModel.ShowClearanceWarningMessage();
            if (!result)
            {
                return;
            }

            _service.DeleteNullPointFromEncoder();
        }

        /// <summary>
        /// Runs for every property raised by the setters. The three reference-method inputs share
        /// one encode step. The model write happens before the base class raises the notification.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            if (property.Equals(() => ReferenceMethod) || property.Equals(() => ReferenceType) || property.Equals(() => IsZeroPulse))
            {
                SetReferenceMethod();
            }

            if (property.Equals(() => ReferenceSwitchType))
            {
                SetReferenceSwitchType();
            }

            if (property.Equals(() => IsThresholdActive))
            {
                SetThresholdStatus();
            }

            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Each model part is handled only for the property name it raises: Value for the reference
        /// method and Values for the two bit sets. Other notifications from these objects are
        /// ignored.
        /// </summary>
        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Model.ReferenceMethod && e.PropertyName == "Value")
            {
                RefreshReferenceMethod();
            }
            if (sender == Model.ThresholdActive && e.PropertyName == "Values")
            {
                ReadThresholdStatus();
            }
            if (sender == Model.ReferenceSwitchType && e.PropertyName == "Values")
            {
                ReadReferenceSwitchType();
            }
        }

        /// <summary>
        /// Starts the referencing process through the service's general movement call. The three
        /// numeric arguments are zero, and the final flag is true.
        /// </summary>
        private void ReferenceDriveStart()
        {
            _service.SendMovementCommand(MovementMode.StartReferencingProcess, 0, 0, 0, true);
        }

        private void ReferenceDriveStop()
        {
            // Stopping sends NormalStop through the same call used for starting.
            _service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
        }

        /// <summary>
        /// Ignores which property changed and recomputes all four flags from the current bits on
        /// every notification.
        /// </summary>
        private void EncoderStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ParameterLoaded is true only when the whole bitmask equals 32769 exactly, so any
            // other combination of set bits counts as not loaded.
            if (Model.EncoderStatus.Values.GetBitmask() == 32769)
            {
                ParameterLoaded = true; // 1 = geladen
            }
            else
            {
                ParameterLoaded = false;
            }


            if (Model.EncoderStatus.Values[28])
            {
                ParametersExist = false; // 1 = Parameters not configured
            }
            else
            {
                ParametersExist = true;
            }


            // The encoder counts as initialized only when none of bits 18, 19, 25 and 27 is set.
            if (Model.EncoderStatus.Values[18] || Model.EncoderStatus.Values[27] || Model.EncoderStatus.Values[25] || Model.EncoderStatus.Values[19])
            {
                EncoderInitialized = false;
            }
            else
            {
                EncoderInitialized = true;
            }


            if (!Model.EncoderStatus.Values[0])
            {
                EncoderEEPROMExists = false; // EEPROM missing
            }
            else
            {
                EncoderEEPROMExists = true;
            }
        }

        /// <summary>
        /// Only a change to Motor matters here. The motor is then re-read from the model rather
        /// than taken from the event.
        /// </summary>
        private void ProductDataChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Motor")
            {
                OnMotorChanged(Model.ProductData.Motor);
            }
        }

        /// <summary>
        /// Assigns the backing field through Set with the public property name. The view is
        /// notified, but the model write-back and the info message in the OffsetPosition setter are
        /// skipped.
        /// </summary>
        private void OffsetPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                Set(ref _OffsetPosition, Model.OffsetPosition.Value, nameof(OffsetPosition));
            }
        }

        /// <summary>
        /// With no current motor, this path sets HasAbsoluteEncoder to Options.IsGodModeActive,
        /// while OnMotorChanged sets it to false in the same case.
        /// </summary>
        private void OnDataLoaded()
        {
            var motorData = _service.GetCurrentMotor();
            if (motorData == null)
            {
                HasAbsoluteEncoder = Options.IsGodModeActive;
                return;
            }

            HasAbsoluteEncoder = motorData.HasAbsoluteEncoder || Options.IsGodModeActive;
        }

        private void OnMotorChanged(MotorData motorData)
        {
            if (motorData == null)
            {
                HasAbsoluteEncoder = false;
                return;
            }

            HasAbsoluteEncoder = motorData.HasAbsoluteEncoder || Options.IsGodModeActive;
        }

        private IServiceInterface _service;
        private MessageModel _messageModel;
        /// <summary>
        /// Hides the base Model with the positioning model type. The cast relies on the base model
        /// being the one passed in from service.GetReferenceDrive().
        /// </summary>
        public new Models.Positioning.ReferenceDrive Model => (Models.Positioning.ReferenceDrive)base.Model;

        #endregion
    }
}
