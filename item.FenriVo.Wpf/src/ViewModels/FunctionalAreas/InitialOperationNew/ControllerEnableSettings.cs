/*
 * Lets the user pick the condition under which the controller may be enabled, and writes that
 * choice to the model only on save. The choice list depends on the connected controller: a BL
 * series controller gets a nine-entry list, and any other or missing controller gets a four-entry
 * list. Each product data change swaps the list and restores a default selection. UnlockSelection
 * is a staged value: SaveSettings copies it into Model.UnlockSelector, marks the page valid and
 * finishes it. A later model value that differs from the staged one invalidates the page again.
 */
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using item.FenriVo.Services;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class ControllerEnableSettings : WizardPage
    {
        #region Properties

        public Models.InitialOperationNew.ControllerEnableSettings Model => (Models.InitialOperationNew.ControllerEnableSettings)base.Model;
        
        /// <summary>
        /// A nice looking string representation of the unlocking condition. 
        /// </summary>
        public IEnumerable<ComboBoxEntry<uint>> UnlockSelector { get; private set; }

        private uint _UnlockSelection;
        /// <summary>
        /// The currently selected controller unlocking condition.
        /// Remains not yet applied until Save() is called.
        /// </summary>
        public uint UnlockSelection
        {
            get { return _UnlockSelection; }
            set
            {
                _UnlockSelection = value;
                OnPropertyChanged(() => UnlockSelection);
            }
        }

        /// <summary>
        /// Command to apply the selected unlocking condition.
        /// </summary>
        public ICommand SaveCommand { get; } = new RoutedCommand();
        #endregion

        private readonly IServiceInterface _service;

        /// <summary>
        /// Both lists are built once in the constructor and only swapped into UnlockSelector, so
        /// their entries stay the same instances across switches.
        /// </summary>
        private List<ComboBoxEntryUint> ListCSeries;
        private List<ComboBoxEntryUint> ListBLSeries;

        public ControllerEnableSettings(IServiceInterface service) : base(service.GetControllerEnableSettings())
        {
            _service = service;
            Title = new TranslatedString("Title_Settings");
            HelpSearchKey = "Help_RegulatorUnlockSetup";

            CreateDropdownLists();

            // Routed commands.
            CommandHandler.Register(SaveCommand, SaveSettings);
            Model.UnlockSelector.PropertyChanged += UnlockSelector_PropertyChanged;
            Model.ProductData.PropertyChanged += ProductData_PropertyChanged;

            SwitchDropdownList();
            SetDefaultValue();
        }

        /// <summary>
        /// Each default is a value present in the matching list: 17 (Text_OnlyPC) for BL series and
        /// 1 (Text_Din5AndPC) otherwise. A missing controller counts as not BL series.
        /// </summary>
        private void SetDefaultValue()
        {
            if (Model.ProductData.Controller?.IsBLSeries ?? false)
            {
                // Assigned through the property so the view is notified of the new default.
                UnlockSelection = 17;
            }
            else
            {
                UnlockSelection = 1;
            }
        }

        private void CreateDropdownLists()
        {
            ListBLSeries = new List<ComboBoxEntryUint>() {
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyDin5"), 0),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndPC"), 1),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndCANBUS"), 2),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndProfinet"), 3),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndEtherCAT"), 8),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyPC"), 17),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyCANBUS"), 18),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyProfinet"), 19),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyEtherCAT"), 24),
            };
            ListCSeries = new List<ComboBoxEntryUint>() {
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyDin5"), 0),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndPC"), 1),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndCANBUS"), 2),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndProfibusProfinet"), 3),
            };
        }

        private void SaveSettings()
        {
            // This is the only place the staged selection reaches the model. If the write raises
            // the selector change handler, the two values already match, so the handler does not
            // clear validation before it is set here.
            Model.UnlockSelector.Value = UnlockSelection;
            IsValidated = true;
            OnFinished();
        }

        private void UnlockSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every notification from the model's selector is checked, not only Value. The page is
            // invalidated when the device value no longer matches the staged choice, for example
            // model 3 against a staged 17.
            if (Model.UnlockSelector.Value != UnlockSelection)
            {
                IsValidated = false;
            }
        }

        /// <summary>
        /// Only validation is cleared; the staged selection and the model value are left as they
        /// are.
        /// </summary>
        public override void Reset()
        {
            IsValidated = false;
        }

        protected override void OnActivated()
        {
            // Each activation switches off all bus systems through the service.
            _service.DeactivateAllBusSystems();
        }

        /// <summary>
        /// Any product data notification picks the list again and resets the selection, so an
        /// unsaved choice is discarded.
        /// </summary>
        private void ProductData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        { 
            SwitchDropdownList();
            SetDefaultValue();
        }
        
        private void SwitchDropdownList()
        {
            if (Model.ProductData.Controller?.IsBLSeries ?? false)
            {
                UnlockSelector = ListBLSeries;
            }
            else
            {
                UnlockSelector = ListCSeries;
            }
            // UnlockSelector has a plain setter, so its change is raised here. UnlockSelection is
            // raised as well, so the combo box reselects its value from the newly bound list.
            OnPropertyChanged(() => UnlockSelector);
            OnPropertyChanged(() => UnlockSelection);
        }
    }
}
