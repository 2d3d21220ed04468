/*
 * View model for the basic configuration page that keeps a temperature-switch selector and a
 * limit-switch selector in step with the model's control bits. A selection change goes through the
 * OnPropertyChanged override into ControlBits.Values and, for limit switches, into service calls.
 * Model change events come back through SetSelectedTempSwitch and SetSelectedLimitSwitch. Both
 * directions run inside ExclusiveRefreshLock.LockExecute on this instance. The page also offers
 * combo box lists, a maximum-speed text that is rebuilt on model or culture changes, and a command
 * that applies the chosen components through the service.
 */
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using TriniDat.AFW.Wpf.Internal;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas {
    public class BasicConfiguration : FunctionalPage {
        /// <summary>
        /// The numeric values matter: the bit mapping treats SelectedTemperatureSwitch &gt; 0 as "a
        /// switch is present", so None has to stay 0.
        /// </summary>
        public enum TempSwitchType {
            None = 0,
            Opener = 1,
            Closer = 2
        }

        readonly IServiceInterface _service;

        TempSwitchType _selectedTempSwitch;
        LimitSwitchType _selectedLimitSwitchType;

        /// <summary>
        /// Resolved by the name ApplyComponentsCommand when the type initializes, and shared by
        /// every instance because it is static.
        /// </summary>
        static readonly ICommand ApplyComponentsCommand = GetResource<ICommand>(nameof(ApplyComponentsCommand));

        public ComponentSelection ComponentSelection { get; private set; }

        /// <summary>
        /// Hides the base Model with a typed view of the object passed from
        /// service.GetBasicConfiguration(); the cast throws InvalidCastException if that object has
        /// another type.
        /// </summary>
        new public Models.BasicConfiguration Model => (Models.BasicConfiguration)base.Model;

        public IEnumerable<ComboBoxEntry<TempSwitchType>> TemperatureSwitchTypes { get; private set; }
        public IEnumerable<ComboBoxEntry<LimitSwitchType>> LimitSwitchTypes { get; private set; }

        public IEnumerable<ComboBoxEntry<int>> AvailableAxisType { get; private set; }

        public TempSwitchType SelectedTemperatureSwitch {
            get => _selectedTempSwitch;
            set {
                // The left operand is read before the assignment runs, so the old value is
                // compared with the new one and notification fires only on a real change.
                if ( _selectedTempSwitch != (_selectedTempSwitch = value) )
                    OnPropertyChanged(() => SelectedTemperatureSwitch);
            }
        }

        public LimitSwitchType SelectedLimitSwitchType {
            get => _selectedLimitSwitchType;
            set {
                if ( _selectedLimitSwitchType != (_selectedLimitSwitchType = value) )
                    OnPropertyChanged(() => SelectedLimitSwitchType);
            }
        }

        public String MaximumSpeedText {
            // Rebuilt on every read. For example, a system speed of 12.34 gives "12.3 mm/s" and a
            // linear unit speed of 3000 gives "3000.0 mm/s". A missing motor or linear unit shows
            // "N/A".
            get => $"{Model.MaximumSpeedSystem.Value.ToString("0.# mm/s")} ({TranslationEngine.Engine.TranslateString("Label_Motor")}: {(Model.CurrentProductData.Motor != null ? Model.CurrentProductData.Motor.MaximumSpeed.ToString("0.# ") + TranslationEngine.Engine.TranslateString("ComboBox_Speed_RevolutionsPerMinute") : "N/A")} / {TranslationEngine.Engine.TranslateString("Label_LinearUnit")}: {(Model.CurrentProductData.LinearUnit != null ? Model.CurrentProductData.LinearUnit.MaximumSpeed.ToString("0.0 mm/s") : "N/A")})";
            // The assigned value is discarded, so assigning any string only raises change
            // notification and makes bindings read the getter again.
            set => OnPropertyChanged(()=> MaximumSpeedText);
        }

        public BasicConfiguration(IServiceInterface service) : base(service.GetBasicConfiguration()) {
            _service = service;
            ComponentSelection = new ComponentSelection(service);
            Title = new TranslatedString("Title_BasicConfiguration");
            HelpSearchKey = "Help_BasicConfiguration";
            HelpResource = "BaseConfigurationHelp";

            TemperatureSwitchTypes = new List<ComboBoxEntry<TempSwitchType>> {
                new ComboBoxEntry<TempSwitchType>(new TranslatedString("Label_DigitalTemperatureType_None"), TempSwitchType.None),
                new ComboBoxEntry<TempSwitchType>(new TranslatedString("Label_DigitalTemperatureType_Opener"), TempSwitchType.Opener),
                new ComboBoxEntry<TempSwitchType>(new TranslatedString("Label_DigitalTemperatureType_Closer"), TempSwitchType.Closer)
            };
            LimitSwitchTypes = new List<ComboBoxEntry<LimitSwitchType>> {
                new ComboBoxEntry<LimitSwitchType>(new TranslatedString("Label_EndswitchType_None"),      LimitSwitchType.None),
                new ComboBoxEntry<LimitSwitchType>(new TranslatedString("Label_EndswitchType_Opener"),    LimitSwitchType.Opener),
                new ComboBoxEntry<LimitSwitchType>(new TranslatedString("Label_EndswitchType_Closer"),    LimitSwitchType.Closer)
            };

            // The integer values 0 to 6 are what the selection binds to; the labels are only for
            // display.
            AvailableAxisType = new List<ComboBoxEntry<int>> {
                new ComboBoxEntry<int>(new TranslatedString("Label_Axis_Generic"),    0),
                new ComboBoxEntry<int>(new TranslatedString("Label_X_Axis"),          1),
                new ComboBoxEntry<int>(new TranslatedString("Label_Y_Axis"),          2),
                new ComboBoxEntry<int>(new TranslatedString("Label_Z_Axis"),          3),
                new ComboBoxEntry<int>(new TranslatedString("Label_A_Rotation"),      4),
                new ComboBoxEntry<int>(new TranslatedString("Label_B_Rotation"),      5),
                new ComboBoxEntry<int>(new TranslatedString("Label_C_Rotation"),      6)
            };

            // These handlers keep the speed text and both selectors current when the model changes
            // after construction.
            Model.MaximumSpeedSystem.PropertyChanged += MaximumSpeedChanged;
            Model.CurrentProductData.PropertyChanged += ProductDataChanged;
            Model.ControlBits.PropertyChanged += ControlBitsChanged;

            TranslationEngine.Engine.CultureChanged += Engine_CultureChanged;

            InitializeCommandBindings();

            // Sets the starting selections from the current bits and limit-switch item once the
            // handlers are attached.
            SetSelectedTempSwitch();
            SetSelectedLimitSwitch();
        }

        /// <summary>
        /// A culture change alters the translated labels inside MaximumSpeedText, so the text is
        /// refreshed through its notifying setter.
        /// </summary>
        private void Engine_CultureChanged(object sender, EventArgs e) {
            MaximumSpeedText = "Yeah!";
        }

        void MaximumSpeedChanged(object sender, PropertyChangedEventArgs e) {
            MaximumSpeedText = "Yeah!";
        }

        private void InitializeCommandBindings() {
            // The command can run only while ComponentSelection reports no applied components.
            CommandHandler.Register( ApplyComponentsCommand, () => !ComponentSelection.HasAppliedComponents, ApplyComponents);
        }
        protected override void OnPropertyChanged(PropertyName property) {
            // Maps the temperature selection onto two bits. None clears bits 7 and 4, Opener sets
            // bit 7 and clears bit 4, and Closer sets both. SetSelectedTempSwitch reverses this
            // mapping.
            if ( property.Equals(() => SelectedTemperatureSwitch) ) {
                ExclusiveRefreshLock.LockExecute(this, () => {
                    Model.ControlBits.Values[7] = SelectedTemperatureSwitch > 0;
                    Model.ControlBits.Values[4] = SelectedTemperatureSwitch == TempSwitchType.Closer;
                });
            }
            else if ( property.Equals(() => SelectedLimitSwitchType) ) {
                ExclusiveRefreshLock.LockExecute(this, () => {
                    // Closer clears bit 2 and Opener sets it. The -1 and -2 service calls are made
                    // only when no limit-switch item is set (null or item number 0).
                    if ( SelectedLimitSwitchType == LimitSwitchType.Closer ) {
                        Model.ControlBits.Values[2] = false;

                        if ( (Model.CurrentProductData.LimitSwitch?.ItemNumber ?? 0) == 0 )
                            _service.ApplyLimitSwitch(-1);
                    }
                    else if ( SelectedLimitSwitchType == LimitSwitchType.Opener ) {
                        Model.ControlBits.Values[2] = true;

                        if ( (Model.CurrentProductData.LimitSwitch?.ItemNumber ?? 0) == 0 )
                            _service.ApplyLimitSwitch(-2);
                    }
                    else if ( SelectedLimitSwitchType == LimitSwitchType.None ) {
                        Model.ControlBits.Values[2] = false;
                        // None always clears the limit switch, even when an item is set.
                        _service.ApplyLimitSwitch(0);
                    }
                });
            }

            // The base notification runs after the bits are written, so listeners see the updated
            // model.
            base.OnPropertyChanged(property);
        }
        void ProductDataChanged(object sender, PropertyChangedEventArgs e) {
            // Only a change to the limit-switch item re-derives the limit selection; other product
            // data changes are ignored.
            if ( e.PropertyEquals(() => Model.CurrentProductData.LimitSwitch) ) {
                SetSelectedLimitSwitch();
            }
        }
        void ControlBitsChanged(object sender, PropertyChangedEventArgs e) {
            if ( e.PropertyEquals(() => Model.ControlBits.Values) ) {
                SetSelectedTempSwitch();
                SetSelectedLimitSwitch();
            }
        }
        private void SetSelectedTempSwitch() {
            ExclusiveRefreshLock.LockExecute(this, () => {
                // Bit 7 decides whether any switch exists, and only then does bit 4 choose between
                // Closer and Opener.
                if( !Model.ControlBits.Values[7] )
                    SelectedTemperatureSwitch = TempSwitchType.None;
                else if ( Model.ControlBits.Values[4] )
                    SelectedTemperatureSwitch = TempSwitchType.Closer;
                else
                    SelectedTemperatureSwitch = TempSwitchType.Opener;
            });
        }
        private void SetSelectedLimitSwitch() {
            ExclusiveRefreshLock.LockExecute(this, () => {
                // With no item set (null or item number 0), the result is None regardless of
                // bit 2.
                if( (Model.CurrentProductData.LimitSwitch?.ItemNumber ?? 0) == 0 )
                    SelectedLimitSwitchType = LimitSwitchType.None;
                else if ( Model.ControlBits.Values[2] )
                    SelectedLimitSwitchType = LimitSwitchType.Opener;
                else if ( !Model.ControlBits.Values[2] )
                    SelectedLimitSwitchType = LimitSwitchType.Closer;
            });
        }

        /// <summary>
        /// Passes the current selections and the cantilever flag to the service in one call.
        /// </summary>
        private void ApplyComponents() {
            _service.ApplyChangedComponents(
                Model.SelectedLinearUnit.Value,
                Model.SelectedGearBox.Value,
                Model.SelectedMotor.Value,
                Model.SelectedLimitSwitch.Value,
                ComponentSelection.IsCantileverAxis
            );
        }
    }
}
