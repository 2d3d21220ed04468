/*
 * Shows the last step of the initial-operation wizard. It mirrors values from the finalize model
 * into display properties: offset, usable and security distance, actual position, reference method
 * and trigger, tech module, safety module type and limit switch. It also offers commands to jog
 * the drive, stop it and start a referencing run. The constructor hooks model change events to
 * handlers, and each handler recomputes only the values that depend on the changed item. Positions
 * are shifted by the offset and distances according to the reference direction, so IsPositive must
 * be current before CalculateNullPosition runs. UsableText is stored as a plain string, so it is
 * translated again whenever the culture changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using FinalizeWizardModel = item.FenriVo.Models.InitialOperationNew.FinalizeWizard;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class FinalizeWizard : WizardPage
    {
        /// <summary>
        /// Display value of the zero point, in the same units as the model's offset and distances;
        /// it is written only through NullPosition so the 0.1 dead band applies.
        /// </summary>
        private double _NullPosition;

        private double _ActualPosition;

        private string _UsableText;

        private bool _ShowEndswitchView;

        private bool _isPositive;

        /// <summary>
        /// These commands come from application resources and are shared by every instance; each
        /// instance registers its own handlers for them in InitializeCommandBindings.
        /// </summary>
        private static readonly ICommand TestDriveJogForwardCommand = GetResource<ICommand>("TestDriveJogForwardCommand");

        private static readonly ICommand TestDriveJogBackwardCommand = GetResource<ICommand>("TestDriveJogBackwardCommand");

        private static readonly ICommand TestDriveStopCommand = GetResource<ICommand>("TestDriveStopCommand");

        private TranslatedString _direction;

        private TranslatedString _referenceMethod;

        private bool _isZeroPulse;

        private TranslatedString _referenceTrigger;

        private TranslatedString _setupTechModuleText;

        private bool _isProfibusOrProfinet;

        private string _safetyModule;

        /// <summary>
        /// Device service used for movement and referencing; the same service supplies this page's
        /// model through GetFinalizeNew in the constructor.
        /// </summary>
        private IServiceInterface _service;

        public MotorSettings MotorSettings { get; private set; }

        public double NullPosition
        {
            get
            {
                return _NullPosition;
            }
            set
            {
                // Changes of 0.1 or less are dropped without notification: from 10.0, setting
                // 10.05 keeps 10.0, while setting 10.2 stores it and raises the change. The field
                // starts at 0, so a first computed value within 0.1 of zero raises nothing.
                if (Math.Abs(_NullPosition - value) > 0.1)
                {
                    _NullPosition = value;
                    OnPropertyChanged(() => NullPosition);
                }
            }
        }

        public double ActualPosition
        {
            get
            {
                return _ActualPosition;
            }
            set
            {
                // Same 0.1 dead band as NullPosition, so small variations in the reported drive
                // position do not refresh the view.
                if (Math.Abs(_ActualPosition - value) > 0.1)
                {
                    _ActualPosition = value;
                    OnPropertyChanged(() => ActualPosition);
                }
            }
        }

        public string UsableText
        {
            get
            {
                return _UsableText;
            }
            private set
            {
                if (_UsableText != value)
                {
                    _UsableText = value;
                    OnPropertyChanged(() => UsableText);
                }
            }
        }

        public bool ShowEndswitchView
        {
            get
            {
                return _ShowEndswitchView;
            }
            private set
            {
                // Raises a change on every set, even when the value is unchanged.
                _ShowEndswitchView = value;
                OnPropertyChanged(() => ShowEndswitchView);
            }
        }

        public bool IsPositive
        {
            get
            {
                return _isPositive;
            }
            private set
            {
                _isPositive = value;
                OnPropertyChanged(() => IsPositive);
            }
        }

        public TranslatedString Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
                OnPropertyChanged(() => Direction);
            }
        }

        public TranslatedString ReferenceMethod
        {
            get
            {
                return _referenceMethod;
            }
            set
            {
                _referenceMethod = value;
                OnPropertyChanged(() => ReferenceMethod);
            }
        }

        public bool IsZeroPulse
        {
            get
            {
                return _isZeroPulse;
            }
            set
            {
                _isZeroPulse = value;
                OnPropertyChanged(() => IsZeroPulse);
            }
        }

        public TranslatedString ReferenceTrigger
        {
            get
            {
                return _referenceTrigger;
            }
            set
            {
                _referenceTrigger = value;
                OnPropertyChanged(() => ReferenceTrigger);
            }
        }

        /// <summary>
        /// Maps the raw trigger value from the model to its combo box text; ModelPropertyChanged
        /// looks values up here by exact key.
        /// </summary>
        public Dictionary<int, TranslatedString> ReferenceTriggers { get; private set; }

        public TranslatedString SetupTechModuleText
        {
            get
            {
                return _setupTechModuleText;
            }
            set
            {
                _setupTechModuleText = value;
                OnPropertyChanged(() => SetupTechModuleText);
            }
        }

        public bool IsProfibusOrProfinet
        {
            get
            {
                return _isProfibusOrProfinet;
            }
            set
            {
                _isProfibusOrProfinet = value;
                OnPropertyChanged(() => IsProfibusOrProfinet);
            }
        }

        public string SafetyModule
        {
            get
            {
                return _safetyModule;
            }
            set
            {
                _safetyModule = value;
                OnPropertyChanged(() => SafetyModule);
            }
        }

        /// <summary>
        /// Hides the base Model with the finalize model type; the cast relies on the base having
        /// been built from GetFinalizeNew.
        /// </summary>
        public new FinalizeWizardModel Model => (FinalizeWizardModel)base.Model;

        /// <summary>
        /// Hides a base member of the same name; it is handled by TestReferencing with no
        /// can-execute condition, unlike the jog and stop commands.
        /// </summary>
        public new ICommand TestReferencingCommand { get; } = new RoutedCommand();

        public FinalizeWizard(IServiceInterface service, MotorSettings motorSettings)
            : base(service.GetFinalizeNew())
        {
            _service = service;
            MotorSettings = motorSettings;
            IsVisibleTabItem = false;
            Title = new TranslatedString("Title_InitializationWizardFinalized");
            HelpSearchKey = "Help_InitializationFinished";
            HelpResource = "InitialOperationFinalizeWizardHelp";
            InitializeCommandBindings();
            // Key 0 is the empty entry, and every other key is a single power of two, so a model
            // value that combines several of these keys finds no entry.
            ReferenceTriggers = new Dictionary<int, TranslatedString>
            {
                { 0, new TranslatedString("ComboBox_DigitalInputEmpty") },
                { 2, new TranslatedString("ComboBox_DigitalInput_Din0") },
                { 4, new TranslatedString("ComboBox_DigitalInput_Din1") },
                { 8, new TranslatedString("ComboBox_DigitalInput_Din2") },
                { 16, new TranslatedString("ComboBox_DigitalInput_Din3") },
                { 512, new TranslatedString("ComboBox_DigitalInput_Din8") },
                { 1024, new TranslatedString("ComboBox_DigitalInput_Din9") },
                { 2048, new TranslatedString("ComboBox_DigitalInput_Din10") },
                { 4096, new TranslatedString("ComboBox_DigitalInput_Din11") },
                { 2097152, new TranslatedString("ComboBox_DigitalInput_Din_Ain1") },
                { 4194304, new TranslatedString("ComboBox_DigitalInput_Din_Ain2") }
            };
            Model.ReferenceMethod.PropertyChanged += ReferenceMethodChanged;
            Model.OffsetPosition.PropertyChanged += NullPositionChanged;
            // TechModule, FsmType and ReferenceTrigger share ModelPropertyChanged, which tells
            // them apart by sender; the other model values have their own handlers.
            Model.TechModule.PropertyChanged += ModelPropertyChanged;
            Model.FsmType.PropertyChanged += ModelPropertyChanged;
            Model.ReferenceTrigger.PropertyChanged += ModelPropertyChanged;
            Model.ActualPosition.PropertyChanged += ActualPositionChanged;
            Model.CurrentLimitSwitch.PropertyChanged += CurrentLimitSwitchChanged;
            Model.SecurityDistance.PropertyChanged += SecurityDistance_PropertyChanged;
            Model.UsableDistance.PropertyChanged += UsableDistance_PropertyChanged;
            // UsableText is a plain translated string rather than a TranslatedString, so it has to
            // be rebuilt when the language changes.
            TranslationEngine.Engine.CultureChanged += Engine_CultureChanged;
            // Sets the initial usable text and end-switch visibility from the current limit switch
            // value.
            SetCurrentLimitSwitch();
            // IsPositive is taken from the current reference method before CalculateNullPosition reads it.
            IsPositive = ((ReferenceMethod)Model.ReferenceMethod.Value).IsPositive();
            // ActualPosition is not computed here; it is first set when the offset, the actual
            // position, a distance or the reference method changes.
            CalculateNullPosition();
        }

        private void Engine_CultureChanged(object sender, EventArgs e)
        {
            SetCurrentLimitSwitch();
        }

        private void InitializeCommandBindings()
        {
            CommandHandler.Register(TestReferencingCommand, TestReferencing);
            // Jog and stop are enabled only while ConnectionStatus is 1.
            CommandHandler.Register(TestDriveJogForwardCommand, () => Model.ConnectionStatus.Value == 1, TestDriveJogForward);
            CommandHandler.Register(TestDriveJogBackwardCommand, () => Model.ConnectionStatus.Value == 1, TestDriveJogBackward);
            CommandHandler.Register(TestDriveStopCommand, () => Model.ConnectionStatus.Value == 1, TestDriveStop);
        }

        private void NullPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            // The offset enters both the zero point and the shifted actual position, so both are
            // recomputed.
            if (e.PropertyEquals(() => Model.OffsetPosition.Value))
            {
                CalculateNullPosition();
                CalculateActualPosition();
            }
        }

        private void ActualPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.ActualPosition.Value))
            {
                CalculateActualPosition();
            }
        }

        private void UsableDistance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // No property name filter here: any change notification from the usable distance
            // object triggers both recalculations.
            CalculateActualPosition();
            CalculateNullPosition();
        }

        private void SecurityDistance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same as for the usable distance: any notification from the security distance object
            // recomputes both positions.
            CalculateActualPosition();
            CalculateNullPosition();
        }

        /// <summary>
        /// Positive example: offset 5 + usable 300 + security 10 = 315; negative: 5 - 10 = -5. With
        /// the example in CalculateActualPosition, ActualPosition equals NullPosition plus the raw
        /// position (20 + 315 = 335) as long as IsPositive matches the model's method.
        /// </summary>
        private void CalculateNullPosition()
        {
            if (IsPositive)
            {
                NullPosition = Model.OffsetPosition.Value + Model.UsableDistance.Value + Model.SecurityDistance.Value;
            }
            else
            {
                NullPosition = Model.OffsetPosition.Value - Model.SecurityDistance.Value;
            }
        }

        /// <summary>
        /// Reads the direction from the model directly rather than from IsPositive. Example
        /// positive: actual 20 + offset 5 + usable 300 + security 10 = 335.
        /// </summary>
        private void CalculateActualPosition()
        {
            ReferenceMethod method = (ReferenceMethod)Model.ReferenceMethod.Value;
            if (method.IsPositive())
            {
                ActualPosition = Model.ActualPosition.Value + Model.OffsetPosition.Value + Model.UsableDistance.Value + Model.SecurityDistance.Value;
            }
            else
            {
                // Negative example: actual 20 + offset 5 - security 10 = 15, which is 20 above the
                // negative zero point of -5.
                ActualPosition = Model.ActualPosition.Value + Model.OffsetPosition.Value - Model.SecurityDistance.Value;
            }
        }

        /// <summary>
        /// Always leaves the page unvalidated. InitializationWizard.NextWizardPageCanExecute
        /// requires IsValidated, so no forward step from this page is enabled outside god mode.
        /// </summary>
        public override void ValidateData()
        {
            IsValidated = false;
        }

        /// <summary>
        /// Nothing is refreshed on activation; the model event handlers keep the displayed values
        /// current instead.
        /// </summary>
        protected override void OnActivated()
        {
        }

        private void CurrentLimitSwitchChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.CurrentLimitSwitch.Value))
            {
                SetCurrentLimitSwitch();
            }
        }

        private void SetCurrentLimitSwitch()
        {
            // Any nonzero limit switch value selects the switch text and shows the end-switch
            // view; 0 selects the no-switch text and hides the view.
            if (Model.CurrentLimitSwitch.Value != 0)
            {
                UsableText = TranslationEngine.Engine.TranslateString("Label_UsableSwitch");
                ShowEndswitchView = true;
            }
            else
            {
                UsableText = TranslationEngine.Engine.TranslateString("Label_UsableNoSwitch");
                ShowEndswitchView = false;
            }
        }

        /// <summary>
        /// async void: an exception from the service call is caught here and ends the test run.
        /// </summary>
        public async void TestReferencing()
        {
            try
            {
                // Starts referencing with the method the device currently has selected; the page
                // passes none of its own settings.
                await _service.StartReferencingCurrentlySelected();
            }
            catch (Exception)
            {
            }
        }

        private void ReferenceMethodChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.ReferenceMethod.Value))
            {
                // The method is read once and used for both the texts and the direction.
                // IsPositive is set before CalculateNullPosition, which reads it.
                ReferenceMethod method = (ReferenceMethod)Model.ReferenceMethod.Value;
                RefreshReferenceMethod();
                IsPositive = method.IsPositive();
                CalculateNullPosition();
                CalculateActualPosition();
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the model object's Value matter; other property notifications are
            // ignored.
            if (e.PropertyName != "Value")
            {
                return;
            }
            if (sender == Model.TechModule)
            {
                // Codes 576, 512 and 608 select the EtherCAT, Profibus and Profinet button texts,
                // and any other value falls back to the CANopen text. Only the Profibus and
                // Profinet cases set IsProfibusOrProfinet.
                switch (Model.TechModule.Value)
                {
                    case 576:
                        SetupTechModuleText = new TranslatedString("Button_SetupEthercat");
                        IsProfibusOrProfinet = false;
                        break;
                    case 512:
                        SetupTechModuleText = new TranslatedString("Button_SetupProfibus");
                        IsProfibusOrProfinet = true;
                        break;
                    case 608:
                        SetupTechModuleText = new TranslatedString("Button_SetupProfinet");
                        IsProfibusOrProfinet = true;
                        break;
                    default:
                        SetupTechModuleText = new TranslatedString("Button_SetupCanopen");
                        IsProfibusOrProfinet = false;
                        break;
                }
            }
            else if (sender == Model.FsmType)
            {
                FsmType fsm = (FsmType)Model.FsmType.Value;
                // Shows the enum member name; a value with no defined member shows as its number.
                SafetyModule = fsm.ToString();
            }
            else
            {
                if (!(sender == Model.ReferenceTrigger))
                {
                    return;
                }
                int value = Model.ReferenceTrigger.Value;
                // A value missing from the map leaves the previous ReferenceTrigger text in place.
                if (ReferenceTriggers.TryGetValue(value, out var referenceTrigger))
                {
                    ReferenceTrigger = referenceTrigger;
                }
            }
        }

        /// <summary>
        /// Called only from ReferenceMethodChanged; it fills the label, direction text and zero
        /// pulse flag from the same method value.
        /// </summary>
        private void RefreshReferenceMethod()
        {
            ReferenceMethod method = (ReferenceMethod)Model.ReferenceMethod.Value;
            ReferenceMethod = new TranslatedString(method.GetTranslationKey());
            Direction = new TranslatedString(method.IsPositive() ? "Text_Positive" : "Text_Negative");
            IsZeroPulse = method.IsZeroPulse();
        }

        private void TestDriveJogForward()
        {
            // All three test-drive commands pass zero for the numeric arguments and set
            // sendWithBreak; only the movement mode differs.
            _service.SendMovementCommand(MovementMode.JogForward, 0.0, 0.0, 0.0, sendWithBreak: true);
        }

        private void TestDriveJogBackward()
        {
            _service.SendMovementCommand(MovementMode.JogBackwards, 0.0, 0.0, 0.0, sendWithBreak: true);
        }

        private void TestDriveStop()
        {
            _service.SendMovementCommand(MovementMode.NormalStop, 0.0, 0.0, 0.0, sendWithBreak: true);
        }

        public enum ReferenceMethods
        {
            LimitStop,
            EndSwitch,
            ReferenceSwitch,
            NoDrive
        }

        public enum ReferenceTypes
        {
            Negative,
            Positive
        }
    }
}
