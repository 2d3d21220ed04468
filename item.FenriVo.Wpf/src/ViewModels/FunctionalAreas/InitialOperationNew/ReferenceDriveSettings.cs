/*
 * Edits the reference settings of a drive: which input starts the reference run, and in which
 * direction it moves. The constructor builds fixed dropdown lists. It also subscribes to the
 * model's product data, trigger, config word and method, so the page's Trigger and IsPositive
 * follow the controller's values, and a product data change picks the BL or C series trigger list.
 * Saving runs the reverse path. It writes Trigger into the reference trigger value and bit 8 of
 * config word 224, rebuilds the reference method from the current method and IsPositive, then
 * marks the page validated and finishes it.
 */
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class ReferenceDriveSettings : WizardPage
    {
        #region public properties

        /// <summary>
        /// Value of the selected trigger entry. -1 stands for the automatic (C series) or reset (BL
        /// series) entry, which the model stores as trigger 0 with config word 224 bit 8 set.
        /// </summary>
        public int Trigger
        {
            get { return _trigger; }
            set
            {
                if (_trigger == value) return;
                _trigger = value;
                OnPropertyChanged(() => Trigger);
            }
        }
        /// <summary>
        /// Derived from the model's reference method in ReferenceMethodChanged; only this class
        /// sets it.
        /// </summary>
        public bool IsPositive
        {
            get { return _isPositive; }
            private set
            {
                if (_isPositive == value) return;
                _isPositive = value;
                OnPropertyChanged(() => IsPositive);
            }
        }
        public new Models.InitialOperationNew.ReferenceDriveSettings Model => (Models.InitialOperationNew.ReferenceDriveSettings)base.Model;

        /// <summary>
        /// Null until the first product data change calls SwitchDropdownList; from then on it is
        /// one of the two series lists.
        /// </summary>
        public IEnumerable<ComboBoxEntry> Triggers { get; private set; }
        public IEnumerable<ComboBoxEntry<bool>> Directions { get; private set; }
        public ICommand SaveCommand { get; } = new RoutedCommand();

        #endregion

        #region private properties

        private int _trigger;
        private bool _isPositive;

        private readonly IServiceInterface _service;

        /// <summary>
        /// Both lists are built once in the constructor, and SwitchDropdownList only swaps which
        /// one Triggers points to.
        /// </summary>
        private List<ComboBoxEntry> TriggersCSeries;
        private List<ComboBoxEntry> TriggersBLSeries;

        #endregion

        #region constructor

        public ReferenceDriveSettings(IServiceInterface service) : base(service.GetReferenceDriveSettings())
        {
            _service = service;
            Title = new TranslatedString("Title_Settings");
            HelpSearchKey = "Help_ReferenceDriveSetup";
            // The lists are built before the model handlers are subscribed, so a product data
            // change can already swap Triggers.
            CreateDropdownLists();

            CommandHandler.Register(SaveCommand, SaveSettings);

            // Model-to-page sync: the trigger, config word and method handlers filter by property
            // name, while ProductDataChanged reacts to every notification.
            Model.ProductData.PropertyChanged += ProductDataChanged;
            Model.ReferenceTrigger.PropertyChanged += ReferenceTriggerChanged;
            Model.ConfigWord224.PropertyChanged += ConfigWord224Changed;
            Model.ReferenceMethod.PropertyChanged += ReferenceMethodChanged;
        }

        #endregion

        #region private methods

        private void CreateDropdownLists()
        {
            TriggersCSeries = new List<ComboBoxEntry>
            {
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInputEmpty"), 0),
                new ComboBoxEntry(new TranslatedString("ComboBox_ReferenceStart_Auto"), -1),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din9"), 1024),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din_Ain2"), 4194304)
            };

            TriggersBLSeries = new List<ComboBoxEntry>
            {
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInputEmpty"), 0),
                new ComboBoxEntry(new TranslatedString("ComboBox_ReferenceStart_Reset"), -1),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din0"), 2),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din1"), 4),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din2"), 8),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din3"), 16),
                new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din4"), 32)
            };

            Directions = new List<ComboBoxEntry<bool>>
            {
                new ComboBoxEntry<bool>(new TranslatedString("ComboBox_ReferenceDirection_Positive"), true),
                new ComboBoxEntry<bool>(new TranslatedString("ComboBox_ReferenceDirection_Negative"), false)
            };
        }

        /// <summary>
        /// Falls back to the C series list when no controller is known. Trigger is announced again
        /// too, so the bound selection is looked up in the new list.
        /// </summary>
        private void SwitchDropdownList()
        {
            if (Model.ProductData.Controller?.IsBLSeries ?? false)
            {
                Triggers = TriggersBLSeries;
            }
            else
            {
                Triggers = TriggersCSeries;
            }

            OnPropertyChanged(() => Triggers);
            OnPropertyChanged(() => Trigger);
        }

        /// <summary>
        /// The trigger is applied before the method, and both only write the model; OnFinished runs
        /// after IsValidated is set.
        /// </summary>
        private void SaveSettings()
        {
            ApplyReferenceTrigger();
            ApplyReferenceMethod();

            IsValidated = true;
            OnFinished();
        }

        private void ApplyReferenceTrigger()
        {
            // A negative trigger (the -1 entry) is stored as trigger 0 with bit 8 set, and any
            // other value is written as is with bit 8 cleared. Example: Din9 gives trigger 1024
            // with bit 8 false.
            if (Trigger < 0)
            {
                Model.ReferenceTrigger.Value = 0;
                Model.ConfigWord224.Values[8] = true;
            }
            else
            {
                Model.ReferenceTrigger.Value = Trigger;
                Model.ConfigWord224.Values[8] = false;
            }

            // Choosing the Din_Ain2 entry also sets IOPinUsed flag 22; other triggers leave that
            // flag as it is.
            if (Trigger == 4194304)
            {
                Model.IOPinUsed.Values[22] = true;
            }
        }

        /// <summary>
        /// Maps the stored trigger back to a list entry. 0 with bit 8 set picks -1, a value present
        /// in the current list is taken as is, and anything else falls back to the list's first
        /// entry, the empty one with value 0.
        /// </summary>
        private void ReferenceTriggerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyEquals(() => Model.ReferenceTrigger.Value)) return;

            // ReSharper disable once PossibleNullReferenceException | null wouldn't be wrong
            if (Model.ReferenceTrigger.Value == 0 && Model.ConfigWord224.Values[8])
            {
                Trigger = -1;
            }
            else if (Triggers.Any(x => x.Value == Model.ReferenceTrigger.Value))
            {
                Trigger = Model.ReferenceTrigger.Value;
            }
            else
            {
                Trigger = Triggers.First().Value;
            }
        }

        private void ConfigWord224Changed(object sender, PropertyChangedEventArgs e)
        {
            // A trigger that stays 0 raises no change, so with trigger 0 bit 8 alone picks the
            // automatic or reset entry (-1) or the empty one.
            if (e.PropertyEquals(() => Model.ConfigWord224.Value) && Model.ReferenceTrigger.Value == 0)
            {
                Trigger = Model.ConfigWord224.Values[8] ? -1 : 0;
            }
        }

        private void ApplyReferenceMethod()
        {
            // Keeps whether the current method uses a zero pulse, then rebuilds the method from
            // two inputs: a nonzero CurrentLimitSwitch and IsPositive. Example: a zero-pulse
            // method with CurrentLimitSwitch 0 and IsPositive false gives ZeroPulseNegative.
            var baseMethod = (ReferenceMethod)Model.ReferenceMethod.Value;
            var zeroPulse = baseMethod.IsZeroPulse();

            if (Model.CurrentLimitSwitch.Value != 0)
            {
                // CalibrationMethod LimitSwitch or ZeroPulse only
                if (zeroPulse)
                {
                    baseMethod = IsPositive ? ReferenceMethod.CurrentLimitSwitchZeroPulsePositive : ReferenceMethod.CurrentLimitSwitchZeroPulseNegative;
                }
                else
                {
                    baseMethod = IsPositive ? ReferenceMethod.CurrentLimitSwitchPositive : ReferenceMethod.CurrentLimitSwitchNegative;
                }
            }
            else
            {
                if (zeroPulse)
                {
                    baseMethod = IsPositive ? ReferenceMethod.ZeroPulsePositive : ReferenceMethod.ZeroPulseNegative;
                }
                else
                {
                    baseMethod = IsPositive ? ReferenceMethod.PositivePositive : ReferenceMethod.NegativeNegative;
                }
            }

            // Writing the value raises ReferenceMethodChanged, which derives IsPositive again from
            // the new method.
            Model.ReferenceMethod.Value = (int)baseMethod;
        }

        private void ReferenceMethodChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyEquals(() => Model.ReferenceMethod.Value)) return;

            var newDirection = (ReferenceMethod)Model.ReferenceMethod.Value;
            IsPositive = newDirection.IsPositive();
        }

        /// <summary>
        /// Every product data change swaps the trigger list. Only a motor change updates
        /// IsAvailable, making the page unavailable when the motor has an absolute encoder.
        /// </summary>
        private void ProductDataChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.ProductData.Motor))
            {
                IsAvailable = !(Model.ProductData.Motor?.HasAbsoluteEncoder ?? false);
            }

            SwitchDropdownList();
        }

        #endregion

        #region parent overrides

        /// <summary>
        /// Every activation deactivates all bus systems. With Options.IsGodModeActive the page
        /// counts as validated at once.
        /// </summary>
        protected override void OnActivated()
        {
            _service.DeactivateAllBusSystems();

            // Skip to Start. The Settings have no influences.
            if (Options.IsGodModeActive)
            {
                IsValidated = true;
            }
        }


        /// <summary>
        /// After a reset the page is unvalidated unless Options.IsGodModeActive; the trigger and
        /// direction selections are left as they are.
        /// </summary>
        public override void Reset()
        {
            IsValidated = Options.IsGodModeActive;
        }

        #endregion
    }
}
